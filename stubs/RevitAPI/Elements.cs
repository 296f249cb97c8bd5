// Stand-in for the Revit API (elements, categories, parameters): a plain replacement written from
// FenraNex's calls, since Revit cannot run on these machines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_RvtLinks = -2000100,
        /// <summary>
        /// These count up by one from OST_RvtLinks, unlike Revit, where each category has its own
        /// fixed value.
        /// </summary>
        OST_Walls, OST_Floors, OST_Levels, OST_Grids, OST_Rooms, OST_MEPSpaces, OST_GenericModel,
        OST_PipeCurves, OST_PipeFitting, OST_FlexPipeCurves, OST_DuctCurves, OST_MechanicalEquipment
    }

    public enum BuiltInParameter { INVALID = -1, LEVEL_IS_BUILDING_STORY = -1007100 }

    public enum StorageType { None, Integer, Double, String, ElementId }

    /// <summary>Compares by value.</summary>
    public class ElementId : IComparable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) : this((int)category) { }

        public int IntegerValue { get; }

        public static ElementId InvalidElementId { get { return new ElementId(-1); } }

        public static bool operator ==(ElementId a, ElementId b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }
        public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
        public static bool operator <(ElementId a, ElementId b) { return a.CompareTo(b) < 0; }
        public static bool operator >(ElementId a, ElementId b) { return a.CompareTo(b) > 0; }

        public int CompareTo(ElementId other) { return IntegerValue.CompareTo(other.IntegerValue); }
        public override bool Equals(object obj) { return obj is ElementId && ((ElementId)obj).IntegerValue == IntegerValue; }
        public override int GetHashCode() { return IntegerValue; }
        public override string ToString() { return IntegerValue.ToString(CultureInfo.InvariantCulture); }
    }

    public class Category
    {
        public Category(BuiltInCategory id, string name, Category parent = null) : this(new ElementId(id), name, parent) { }

        public Category(ElementId id, string name, Category parent = null)
        {
            Id = id; Name = name; Parent = parent;
            if (parent != null)
            {
                parent.SubCategories.Add(this);
            }
        }

        public ElementId Id { get; }
        public string Name { get; }
        public Category Parent { get; }
        public IList<Category> SubCategories { get; } = new List<Category>();
        public Material Material { get; set; }

        public bool get_Visible(View view) { return view == null || !view.GetCategoryHidden(Id); }
    }

    /// <summary>The document's top-level categories.</summary>
    public class Categories : List<Category> { }

    public class DocumentSettings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class Definition
    {
        public Definition(string name) { Name = name; }
        public string Name { get; }
    }

    public class Parameter
    {
        private readonly object _value;

        /// <summary>The value is a string, int, double or ElementId, or null for none.</summary>
        public Parameter(string name, object value, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
        {
            Definition = new Definition(name);
            _value = value;
            BuiltInParameter = builtInParameter;
            StorageType = value is string ? StorageType.String : value is int ? StorageType.Integer
                : value is double ? StorageType.Double : value is ElementId ? StorageType.ElementId : StorageType.None;
        }

        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public BuiltInParameter BuiltInParameter { get; }
        public bool HasValue { get { return _value != null; } }

        public string AsString() { return _value as string; }
        /// <summary>
        /// Formats the raw value with the current culture and no units, unlike Revit, which formats
        /// it in the document's display units.
        /// </summary>
        public string AsValueString() { return Convert.ToString(_value, CultureInfo.CurrentCulture); }
        public int AsInteger() { return _value is int ? (int)_value : 0; }
        public ElementId AsElementId() { return _value as ElementId ?? ElementId.InvalidElementId; }
    }

    public class ParameterSet : List<Parameter> { }

    public class Element
    {
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        /// <summary>
        /// A random Guid here, and settable; in Revit, UniqueId is read-only and ends with the
        /// element id in hexadecimal after a Guid.
        /// </summary>
        public string UniqueId { get; set; } = Guid.NewGuid().ToString();
        public virtual string Name { get; set; } = string.Empty;
        public Category Category { get; set; }
        public Document Document { get; internal set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;
        public ElementId DemolishedPhaseId { get; set; } = ElementId.InvalidElementId;
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ParameterSet Parameters { get; } = new ParameterSet();
        public bool ViewSpecific { get; set; }
        public GeometryElement Geometry { get; set; }

        /// <summary>When null, the box is worked out from the geometry.</summary>
        public BoundingBoxXYZ BoundingBox { get; set; }

        public ElementId GetTypeId() { return TypeId; }

        public Parameter LookupParameter(string name) { return Parameters.FirstOrDefault(p => p.Definition.Name == name); }

        public Parameter get_Parameter(BuiltInParameter parameterId) { return Parameters.FirstOrDefault(p => p.BuiltInParameter == parameterId); }

        /// <summary>
        /// Ignores the options and returns the stored geometry; in Revit, the options choose things
        /// such as the detail level and the view of the geometry built.
        /// </summary>
        public GeometryElement get_Geometry(Options options) { return Geometry; }

        /// <summary>
        /// The view is ignored here; in Revit, a view gives the element's box in that view, and
        /// null gives the model box.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (BoundingBox != null || Geometry == null)
            {
                return BoundingBox;
            }
            List<XYZ> points = Geometry.Points().ToList();
            if (points.Count == 0)
            {
                return null;
            }
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
            };
        }

        /// <summary>
        /// returnPaintMaterials is ignored and the geometry's materials are returned; in Revit,
        /// true asks for the paint materials instead.
        /// </summary>
        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials)
        {
            if (Geometry == null)
            {
                return new List<ElementId>();
            }
            return Geometry.MaterialIds().Where(id => id != ElementId.InvalidElementId).Distinct().ToList();
        }

        public bool IsHidden(View view) { return view != null && view.HiddenElementIds.Contains(Id); }
    }

    public class ElementType : Element { }

    public class View : Element
    {
        private readonly HashSet<ElementId> _hiddenCategories = new HashSet<ElementId>();

        public HashSet<ElementId> HiddenElementIds { get; } = new HashSet<ElementId>();

        public bool GetCategoryHidden(ElementId categoryId) { return _hiddenCategories.Contains(categoryId); }

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            if (hide) _hiddenCategories.Add(categoryId); else _hiddenCategories.Remove(categoryId);
        }
    }

    public class Material : Element
    {
        public Color Color { get; set; }
        public int Transparency { get; set; }
    }

    public class GraphicsStyle : Element
    {
        public Category GraphicsStyleCategory { get; set; }
    }

    public class Phase : Element { }
    public class Family : Element { }
    public class RevitLinkType : ElementType { }
    public class ConnectorElement : Element { }

    public class FamilySymbol : ElementType
    {
        public Family Family { get; set; }
    }

    public class Instance : Element
    {
        public Transform Transform { get; set; } = Transform.Identity;
        public Transform GetTotalTransform() { return Transform; }
    }

    public class FamilyInstance : Instance
    {
        public FamilySymbol Symbol { get; set; }
        public MEPModel MEPModel { get; set; }
        public Element SuperComponent { get; set; }
    }

    public class Group : Element
    {
        public List<ElementId> MemberIds { get; } = new List<ElementId>();
        public ICollection<ElementId> GetMemberIds() { return new List<ElementId>(MemberIds); }
    }

    public class Level : Element
    {
        public double Elevation { get; set; }
    }

    public class Grid : Element
    {
        public Curve Curve { get; set; }
        public Outline Extents { get; set; }
        public Outline GetExtents() { return Extents; }
    }

    // Kinds that FenraNex only tells apart by their type.
    public class Wall : Element { }
    public class Floor : Element { }
    public class Ceiling : Element { }
    public class RoofBase : Element { }
    public class FaceWall : Element { }
    public class Fascia : Element { }
    public class Gutter : Element { }
    public class SlabEdge : Element { }
    public class WallSweep : Element { }
    public class CurtainSystemBase : Element { }
    public class Opening : Element { }
    public class BeamSystem : Element { }
}

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>
    /// Derives straight from Element here; in Revit, Room derives from SpatialElement.
    /// </summary>
    public class Room : Element { }
    public class ContinuousRail : Element { }
    public class Railing : Element { }
    public class Stairs : Element { }
    public class StairsLanding : Element { }
    public class StairsPath : Element { }
    public class StairsRun : Element { }
}

namespace Autodesk.Revit.DB.Structure
{
    public class AreaReinforcement : Element { }
    public class FabricArea : Element { }
    public class FabricSheet : Element { }
    public class Hub : Element { }
    public class Rebar : Element { }
    public class RebarInSystem : Element { }
    public class Truss : Element { }
}
