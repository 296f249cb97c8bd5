// Stand-in for the Revit API (MEP: connectors, curves, fittings, systems): a plain replacement
// written from FenraNex's calls, since Revit cannot run on these machines. Connecting two
// connectors links them both ways.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ConnectorProfileType { Invalid, Round, Rectangular, Oval }
    public enum ConnectorType { Invalid, End, Curve, Physical, Logical }
    public enum Domain { DomainUndefined, DomainHvac, DomainElectrical, DomainPiping, DomainCableTrayConduit }
    public enum FlowDirectionType { Bidirectional, In, Out }
    public enum PartType { Undefined, Normal, Elbow, Tee, Transition, Cross, Cap, Union }

    public class Connector
    {
        public Connector(Element owner, Domain domain, ConnectorProfileType shape, Transform coordinateSystem)
        {
            Owner = owner; Domain = domain; Shape = shape; CoordinateSystem = coordinateSystem;
        }

        public Element Owner { get; }
        public Domain Domain { get; }
        public ConnectorProfileType Shape { get; }
        /// <summary>Its origin is the connector's; BasisZ points out of the owner.</summary>
        public Transform CoordinateSystem { get; set; }
        public XYZ Origin { get { return CoordinateSystem.Origin; } }
        public ConnectorType ConnectorType { get; set; } = ConnectorType.End;
        /// <summary>
        /// Any profile reads here: a rectangular connector gives Radius 0 and a round one Width and
        /// Height 0, where Revit throws for a dimension the profile does not have.
        /// </summary>
        public double Radius { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public FlowDirectionType Direction { get; set; }
        public Mechanical.DuctSystemType DuctSystemType { get; set; }
        public Plumbing.PipeSystemType PipeSystemType { get; set; }
        public Electrical.ElectricalSystemType ElectricalSystemType { get; set; }
        public MEPSystem MEPSystem { get; set; }
        public string Description { get; set; }
        public ConnectorSet AllRefs { get; } = new ConnectorSet();
        public bool IsConnected { get { return !AllRefs.IsEmpty; } }

        public void ConnectTo(Connector other)
        {
            AllRefs.Insert(other);
            other.AllRefs.Insert(this);
        }
    }

    public class ConnectorSet : IEnumerable<Connector>
    {
        private readonly List<Connector> _connectors = new List<Connector>();
        public bool IsEmpty { get { return _connectors.Count == 0; } }
        public void Insert(Connector connector) { _connectors.Add(connector); }
        public IEnumerator<Connector> GetEnumerator() { return _connectors.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ConnectorManager
    {
        public ConnectorSet Connectors { get; } = new ConnectorSet();
    }

    public class MEPSystem : Element { }

    public abstract class MEPCurve : Element
    {
        public ConnectorManager ConnectorManager { get; } = new ConnectorManager();
        public Level ReferenceLevel { get; set; }
    }

    public class MEPCurveType : ElementType { }

    public class MEPModel
    {
        public ConnectorManager ConnectorManager { get; } = new ConnectorManager();
    }

    public class MechanicalFitting : MEPModel
    {
        public PartType PartType { get; set; }
    }

    public class MechanicalEquipment : MEPModel { }

    public class MEPSize
    {
        public MEPSize(double nominalDiameter, double innerDiameter, double outerDiameter, bool usedInSizeLists)
        {
            NominalDiameter = nominalDiameter; InnerDiameter = innerDiameter; OuterDiameter = outerDiameter; UsedInSizeLists = usedInSizeLists;
        }
        public double NominalDiameter { get; }
        public double InnerDiameter { get; }
        public double OuterDiameter { get; }
        public bool UsedInSizeLists { get; }
    }

    /// <summary>A pipe segment: a material with its sizes.</summary>
    public class Segment : Element
    {
        public ElementId MaterialId { get; set; }
        public List<MEPSize> Sizes { get; } = new List<MEPSize>();
        public IList<MEPSize> GetSizes() { return Sizes.ToList(); }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public enum DuctSystemType { UndefinedSystemType, SupplyAir, ReturnAir, ExhaustAir }
    public class Duct : MEPCurve { }
    public class FlexDuct : MEPCurve
    {
        private List<XYZ> _points = new List<XYZ>();
        /// <summary>A fresh copy of the points on every get.</summary>
        public IList<XYZ> Points { get { return _points.ToList(); } set { _points = value.ToList(); } }
    }
    public class Space : Element { }
    public class SpaceFilter : ElementFilter
    {
        internal override bool Passes(Element element) { return element is Space; }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public enum PipeSystemType { UndefinedSystemType, SupplyHydronic, ReturnHydronic, DomesticHotWater, DomesticColdWater, Sanitary }
    public class Pipe : MEPCurve { }
    public class FlexPipe : MEPCurve
    {
        private List<XYZ> _points = new List<XYZ>();
        /// <summary>A fresh copy of the points on every get.</summary>
        public IList<XYZ> Points { get { return _points.ToList(); } set { _points = value.ToList(); } }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public enum ElectricalSystemType { UndefinedSystemType, PowerCircuit, Data }
    public class Wire : MEPCurve { }
    public class CableTrayConduitBase : MEPCurve { }
    public class ElectricalEquipment : MEPModel { }
    public class LightingDevice : MEPModel { }
    public class LightingFixture : MEPModel { }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class RoomFilter : ElementFilter
    {
        internal override bool Passes(Element element) { return element is Room; }
    }
}
