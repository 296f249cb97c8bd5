/*
 * Static helpers that turn Revit elements and their MEP connectors into export data: visibility
 * tests, material, size and system lookups, conceptual fitting classification and naming,
 * placement transforms, hash fingerprints, and level, grid and group labels. DetectConceptualInfo
 * picks a conceptual type and POC count from the element class, the fitting part type or the
 * category. GetConceptualName then checks the connector geometry for that type, builds a name and
 * reorders the connector list it receives by reference. GetPipingComponentTransform reads
 * connectors by index under the same ordering, such as the tee branch at index 2. Settings come
 * from the shared Exporter.ExportOptions, and pipe-class sizes collect in the static
 * PipeClassTable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;

namespace FenraNex
{
    public static class DesignInfoUtils
    {
        public const string MD5NAMEPREFIX = "##MD5##";

        /// <summary>
        /// Cache keyed by pipe-class material name. Each inner table maps a nominal diameter in
        /// feet to a two-item array holding the outer diameter and then the inner diameter.
        /// GetPipeClassDiameter fills it.
        /// </summary>
        private static Dictionary<string, Dictionary<double, object[]>> _pipeClassTable;

        /// <summary>
        /// Created on first read and then shared by every caller for as long as the static class
        /// lives, so entries added during one export stay for later ones.
        /// </summary>
        public static Dictionary<string, Dictionary<double, object[]>> PipeClassTable
        {
            get
            {
                if (_pipeClassTable == null)
                {
                    _pipeClassTable = new Dictionary<string, Dictionary<double, object[]>>();
                }
                return _pipeClassTable;
            }
        }

        /// <summary>
        /// Created on first read in the same way as PipeClassTable, with the same shape: a string
        /// key mapping to numeric keys and value arrays.
        /// </summary>
        private static Dictionary<string, Dictionary<double, object[]>> _metaDatasTable;

        public static Dictionary<string, Dictionary<double, object[]>> MetaDatasTable
        {
            get
            {
                if (_metaDatasTable == null)
                {
                    _metaDatasTable = new Dictionary<string, Dictionary<double, object[]>>();
                }
                return _metaDatasTable;
            }
        }

        /// <summary>
        /// Returns true for elements that a view-based export should leave out. That covers
        /// elements with no category, elements hidden directly in options.View, elements hidden
        /// through their category or any parent category, and elements without a model bounding
        /// box. The bounding-box test runs only when the earlier tests found the element visible.
        /// </summary>
        public static bool IsHiddenElementOrCategory(Element e, Options options)
        {
            if (null == e.Category)
            {
                return true;
            }

            bool isHidden = e.IsHidden(options.View);
            if (!isHidden)
            {
                isHidden = IsHiddenCategory(e.Category, options.View);
            }
            // get_BoundingBox(null) asks for the model-space box, so an element with no extent
            // counts as hidden even when it is visible in the view.
            if (!isHidden && null == e.get_BoundingBox(null))
            {
                return true;
            }

            return isHidden;
        }

        /// <summary>
        /// Walks from the given category up the Parent chain and stops at the first level the view
        /// hides. A subcategory therefore counts as hidden whenever any ancestor is hidden. A null
        /// category gives false.
        /// </summary>
        public static bool IsHiddenCategory(Category category, View view)
        {
            bool hidden = false;
            while (null != category && !hidden)
            {
                try
                {
                    // GetCategoryHidden can throw for categories that have no visibility control.
                    // The catch below then ends the walk and reports the category as hidden.
                    hidden = view.GetCategoryHidden(category.Id);
                }
                catch // This throws an exception if the category can't handle visibility settings (see Family Categories and Parameters documentation)
                {
                    // Assumption here is that since this category doesn't handle visibility settings, we just assume that it will be appropriately handled by the element visibility
                    return true;
                }
                // Climbing to the parent lets a visible subcategory still pick up the hidden state
                // of its parent. The loop ends once Parent is null at the root.
                category = category.Parent;
            }
            return hidden;
        }

        /// <summary>
        /// Builds a one-line diagnostic text. The category and family names carry a trailing space,
        /// and the symbol is shown only when it differs from the element's own name. For example, a
        /// family instance named like its symbol on Level 1 gives
        /// "Type:FamilyInstance|Category:Pipe Fittings |Family:Elbow |Symbol:|Level:Level 1". A
        /// null element gives "null element".
        /// </summary>
        public static string ElementDescription(Element e)
        {
            if (null == e)
            {
                return "null element";
            }

            FamilyInstance fi = e as FamilyInstance;
            string typeName = e.GetType().Name;
            string categoryName = (null == e.Category) ? string.Empty : e.Category.Name + " ";
            string familyName = (null == fi) ? string.Empty : fi.Symbol.Family.Name + " ";
            string symbolName = (null == fi || e.Name.Equals(fi.Symbol.Name)) ? string.Empty : fi.Symbol.Name + " ";

            // An element without a level has an invalid LevelId. GetElement then yields null, and
            // the text falls back to "no level".
            Level level = e.Document.GetElement(e.LevelId) as Level;
            string levelName = (null != level) ? level.Name : "no level";

            return string.Format("Type:{0}|Category:{1}|Family:{2}|Symbol:{3}|Level:{4}",
                typeName, categoryName, familyName, symbolName, levelName);
        }

        /// <summary>
        /// Treats two connectors as the same point of connection when shape, connector type, size,
        /// origin and facing direction all match. Round connectors are compared by radius, and
        /// every other shape by width and height. Origins and BasisZ directions use Revit's
        /// IsAlmostEqualTo, so two connectors at one spot that face different ways are not equal. A
        /// null argument on either side gives false. GetNearestMepCurveType uses this to skip the
        /// connector it started from.
        /// </summary>
        public static bool ConnectorEquals(Connector connector1, Connector connector2)
        {
            if (null == connector1)
            {
                return false;
            }
            if (null == connector2)
            {
                return false;
            }
            if (connector1.Shape != connector2.Shape)
            {
                return false;
            }
            if (connector1.ConnectorType != connector2.ConnectorType)
            {
                return false;
            }
            if (connector1.Shape == ConnectorProfileType.Round)
            {
                if (!MathUtils.Eq(connector1.Radius, connector2.Radius))
                {
                    return false;
                }
            }
            else // RECTANGULAR & OVAL
            {
                // assume 'Width' and 'Height' also covers Oval connector types.

                if (!MathUtils.Eq(connector1.Width, connector2.Width) || !MathUtils.Eq(connector1.Height, connector2.Height))
                {
                    return false;
                }
            }
            if (!connector1.Origin.IsAlmostEqualTo(connector2.Origin))
            {
                return false;
            }
            if (!connector1.CoordinateSystem.BasisZ.IsAlmostEqualTo(connector2.CoordinateSystem.BasisZ))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an integer that groups connectors by system. A connector in an MEP system gets
        /// that system's element id. Otherwise the id is a string hash of a fixed prefix plus the
        /// domain name, so all unassigned piping connectors share one id and all unassigned duct
        /// connectors share another. GetElementPhysicalConnectors compares against this value, with
        /// -1 meaning no filter.
        /// </summary>
        public static int GetConnectorSystemFilterId(Connector connector)
        {
            int domainHashCode = ("~#@" + connector.Domain.ToString()).GetHashCode();
            int systemId = domainHashCode; // use domain hash code as default
            // Reading MEPSystem can throw. The catch keeps the domain-based id, so callers always
            // get a value.
            try
            {
                if (null != connector.MEPSystem)
                {
                    systemId = connector.MEPSystem.Id.IntegerValue;
                }
            }
            catch
            {
                systemId = domainHashCode; // use domain hash code as default
            }
            return systemId;
        }

        /// <summary>
        /// Collects every Material element in the document through a class filter. The cast is
        /// applied lazily over the collected list.
        /// </summary>
        public static IEnumerable<Material> GetAllMaterials(Document document)
        {
            FilteredElementCollector collector = new FilteredElementCollector(document);
            collector.OfClass(typeof(Material));
            return collector.ToElements().Cast<Material>();
        }

        /// <summary>
        /// Searches each top-level category of the document and its subcategories depth-first. It
        /// returns the first category whose id equals categoryId, or null when none does.
        /// </summary>
        public static Category FindCategoryById(Document doc, ElementId categoryId)
        {
            foreach (Category rootCat in doc.Settings.Categories)
            {
                Category category = FindNestedCategoryById(categoryId, rootCat);
                if (null != category)
                {
                    return category;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a readable path from the root category down, joined by " / ". For a subcategory
        /// "Hidden Lines" under "Doors", the loop prepends the parent once and yields "Doors /
        /// Hidden Lines". A root category returns just its name.
        /// </summary>
        public static string GetCategoryPath(Category category)
        {
            string path = category.Name;
            Category cursor = category.Parent;
            while (null != cursor)
            {
                path = cursor.Name + " / " + path;
                cursor = cursor.Parent;
            }
            return path;
        }

        /// <summary>
        /// Gathers into one set every material the element names through three sources: the
        /// category's default material, the element's non-paint material ids from
        /// GetMaterialIds(false), and its "Material" parameter. Ids that do not resolve to a
        /// Material are skipped. An element with none of these returns an empty set.
        /// </summary>
        public static HashSet<Material> GetElementMaterials(Element e)
        {
            HashSet<Material> materials = new HashSet<Material>();
            if (null != e.Category)
            {
                if (null != e.Category.Material)
                {
                    materials.Add(e.Category.Material);
                }
            }
            ICollection<ElementId> ids = e.GetMaterialIds(false);
            if (null != ids)
            {
                if (0 != ids.Count)
                {
                    foreach (ElementId id in ids)
                    {
                        Material material = e.Document.GetElement(id) as Material;
                        if (null != material)
                        {
                            materials.Add(material);
                        }
                    }
                }
            }

            Material parameterMaterial = GetParameterMaterial(e);
            if (null != parameterMaterial)
            {
                materials.Add(parameterMaterial);
            }

            return materials;
        }

        /// <summary>
        /// Produces the display name of a connector's system. With an assigned MEPSystem, its name
        /// is used unchanged. Otherwise the name is the nearest MEP curve type name, or the domain
        /// name when no curve type is found, followed by the level in brackets. For example,
        /// "Default [Level 1]" for a connector on an unassigned pipe on Level 1, which keeps
        /// unassigned runs on different levels apart.
        /// </summary>
        public static string GetSystemNameFromConnector(Connector connector)
        {
            string systemName;

            if (null != connector.MEPSystem)
            {
                systemName = connector.MEPSystem.Name;
            }
            else
            {
                // pick by closest curvetype

                MEPCurveType curveType = DesignInfoUtils.GetNearestMepCurveType(connector);
                if (null != curveType)
                {
                    systemName = curveType.Name;
                }
                else
                {
                    systemName = connector.Domain.ToString();
                }

                // fall back
                Level level = connector.Owner.Document.GetElement(connector.Owner.LevelId) as Level;
                if (connector.Owner is MEPCurve)
                {
                    level = (connector.Owner as MEPCurve).ReferenceLevel;
                }

                if (null != level)
                {
                    systemName = string.Format("{0} [{1}]", systemName, level.Name);
                }
            }
            return systemName;
        }

        /// <summary>
        /// Lists the distinct system filter ids of the object's end connectors and then its
        /// instance connectors, in first-seen order with no repeats. An id shared by an end
        /// connector and an instance connector appears once.
        /// </summary>
        public static List<int> GetConnectorMepSystems(Exporter.DesignObjectInfo info)
        {
            List<int> mepSystems = new List<int>();
            foreach (Exporter.ConnectorInfo connectorInfo in info.EndConnectors)
            {
                int systemId = DesignInfoUtils.GetConnectorSystemFilterId(connectorInfo.Connector);
                if (!mepSystems.Contains(systemId))
                {
                    mepSystems.Add(systemId);
                }
            }
            foreach (Exporter.ConnectorInfo connectorInfo in info.InstanceConnectors)
            {
                int systemId = DesignInfoUtils.GetConnectorSystemFilterId(connectorInfo.Connector);
                if (!mepSystems.Contains(systemId))
                {
                    mepSystems.Add(systemId);
                }
            }
            return mepSystems;
        }

        /// <summary>
        /// Collects the distinct materials found on the end connectors of all given conceptual
        /// objects. Instance connectors and connectors without a material add nothing.
        /// </summary>
        public static HashSet<Exporter.MyMaterial> CollectConceptualMaterials(List<Exporter.ConceptualDesignObjectInfo> instances)
        {
            HashSet<Exporter.MyMaterial> materials = new HashSet<Exporter.MyMaterial>();
            foreach (Exporter.ConceptualDesignObjectInfo designObjectInfo in instances)
            {
                foreach (Exporter.ConnectorInfo connectorInfo in designObjectInfo.EndConnectors)
                {
                    if (connectorInfo.Material != null)
                    {
                        materials.Add(connectorInfo.Material);
                    }
                }
            }
            return materials;
        }

        /// <summary>
        /// Uses the type of the element and the attached connectors to detect some kind of conceptual object.
        /// </summary>
        /// <param name="e">The element to be processed.</param>
        /// <param name="endConnectors">The buffered list of ALL connectors.</param>
        /// <param name="conceptualType">The conceptual type, if IsConceptual is true.</param>
        /// <param name="sameSize">True if the conceptual object is assumed to be of same size.</param>
        /// <param name="numPocs">How many POCs need to be supplied for this conceptual type.</param>
        /// <param name="isComponent">True if the element is generally considered to be a segment or fitting.</param>
        public static void DetectConceptualInfo(Element e, List<Connector> endConnectors,
            out Exporter.ConceptualType conceptualType, out bool sameSize, out int numPocs, out bool isComponent, out bool isCableTrayOrConduit)
        {
            // Every output starts at a neutral value: Unknown type, same size, no POCs, not a
            // component and not tray or conduit. Any early return below leaves these defaults for
            // each output not yet assigned.
            isComponent = false;
            isCableTrayOrConduit = false;
            conceptualType = Exporter.ConceptualType.Unknown;
            sameSize = true;
            numPocs = 0;

            // In geometry-only export mode no classification is done, so isComponent stays false
            // even for pipes and fittings.
            if (Exporter.ExportOptions.ExportAsGeometry)
            {
                // for converting to GEOMETRY.
                return;
            }

            // Straight MEP curves always have two ends. Pipes, ducts and cable tray or conduit
            // runs map to Pipe, and flexible pipes and ducts map to Flex. Any other MEPCurve keeps
            // Unknown but is still flagged as a two-POC component.
            MEPCurve mepCurve = e as MEPCurve;
            if (null != mepCurve)
            {
                isComponent = true;
                numPocs = 2;

                if (mepCurve is Pipe)
                {
                    conceptualType = Exporter.ConceptualType.Pipe;
                }
                else if (mepCurve is FlexPipe)
                {
                    conceptualType = Exporter.ConceptualType.Flex;
                }
                else if (mepCurve is Duct)
                {
                    conceptualType = Exporter.ConceptualType.Pipe;
                }
                else if (mepCurve is FlexDuct)
                {
                    conceptualType = Exporter.ConceptualType.Flex;
                }
                else if (mepCurve is CableTrayConduitBase)
                {
                    conceptualType = Exporter.ConceptualType.Pipe;
                    isCableTrayOrConduit = true;
                }
            }
            // Wire derives from MEPCurve in the Revit API. A wire therefore first passes through
            // the block above with an Unknown type and is then set to Cable here.
            if (e is Wire)
            {
                isComponent = true;
                numPocs = 2;
                conceptualType = Exporter.ConceptualType.Cable;
            }
            FamilyInstance fi = e as FamilyInstance;
            if (null != fi)
            {
                MEPModel model = fi.MEPModel;
                if (null != model)
                {
                    // Fittings are always components. When conceptual export is off they keep an
                    // Unknown type; otherwise the part type sets the conceptual shape and POC
                    // count. Tees and crosses are marked as having ends of different sizes, and
                    // the numeric PartType values are grouped with the named cases exactly as
                    // listed. Unlisted part types are logged and stay Unknown with zero POCs.
                    if (model is MechanicalFitting)
                    {
                        isComponent = true;
                        if (!Exporter.ExportOptions.ExportAsConceptual)
                        {
                            return;
                        }
                        MechanicalFitting mechanicalFitting = model as MechanicalFitting;
                        switch (mechanicalFitting.PartType)
                        {
                            case PartType.Elbow:
                                conceptualType = Exporter.ConceptualType.Elbow;
                                numPocs = 2;
                                sameSize = true;
                                break;
                            case PartType.Tee:
                            case (PartType)25:
                                conceptualType = Exporter.ConceptualType.Tee;
                                numPocs = 3;
                                sameSize = false;
                                break;
                            case PartType.Transition:
                                conceptualType = Exporter.ConceptualType.Reducer;
                                numPocs = 2;
                                sameSize = false;
                                break;
                            case PartType.Cross:
                            case (PartType)26:
                                conceptualType = Exporter.ConceptualType.Cross;
                                numPocs = 4;
                                sameSize = false;
                                break;
                            case PartType.Cap:
                            case (PartType)53:
                                // sameSize is not assigned for caps and adapters, so it keeps its
                                // initial true.
                                conceptualType = Exporter.ConceptualType.Cap;
                                numPocs = 1;
                                break;
                            case (PartType)60:
                                conceptualType = Exporter.ConceptualType.Adapter;
                                numPocs = 2;
                                break;
                            default:
                                Exporter.LogInfo.AppendFormat("[WARNING] Unhandled part type {0}\n", mechanicalFitting.PartType);
                                break;
                        }
                        return;
                    }
                    // Mechanical equipment, electrical equipment and lighting devices are reported
                    // as non-components, while lighting fixtures are reported as components. All
                    // of them keep an Unknown type and zero POCs.
                    if (model is MechanicalEquipment)
                    {
                        isComponent = false; // fabrication parts have POCs, but this isn't one of them.
                        return;
                    }
                    if (model is MechanicalFitting)
                    {
                        isComponent = true;
                        return;
                    }
                    if (model is ElectricalEquipment)
                    {
                        isComponent = false;
                        return;
                    }
                    if (model is LightingDevice)
                    {
                        isComponent = false;
                        return;
                    }
                    if (model is LightingFixture)
                    {
                        isComponent = true;
                        return;
                    }
                    // Other MEP family instances are classified by category. A null category
                    // throws on access, and the catch turns that into INVALID. INVALID skips every
                    // name test below and leaves isComponent false.
                    BuiltInCategory categoryId = BuiltInCategory.INVALID;
                    try
                    {
                        categoryId = (BuiltInCategory)fi.Category.Id.IntegerValue;
                    }
                    catch
                    {
                        categoryId = BuiltInCategory.INVALID;
                    }
                    if (BuiltInCategory.INVALID != categoryId)
                    {
                        // The tests use lowercase substrings of the category name in this order:
                        // "duct" or "pipe" first, then "conduit", then "cabletray". For example,
                        // "Pipe Accessories" becomes "pipe accessories", matches the first test,
                        // and is returned as a component with an Unknown type.
                        string lowerInvariant = fi.Category.Name.ToLowerInvariant();
                        if (lowerInvariant.Contains("duct") || lowerInvariant.Contains("pipe"))
                        {
                            isComponent = true;
                            return;
                        }
                        if (lowerInvariant.Contains("conduit"))
                        {
                            isComponent = true;
                            // Conduit fittings get a type from their connector count, and the
                            // element is flagged as conduit only when a type was found.
                            DetectConduitCableTrayComponent(fi, endConnectors, ref conceptualType, ref numPocs);
                            isCableTrayOrConduit = (conceptualType != Exporter.ConceptualType.Unknown);
                            return;
                        }
                        if (lowerInvariant.Contains("cabletray"))
                        {
                            isComponent = true;
                            // The count-based detection also runs for cable tray and may set
                            // numPocs, but the type is reset to Unknown straight afterwards.
                            DetectConduitCableTrayComponent(fi, endConnectors, ref conceptualType, ref numPocs);
                            conceptualType = Exporter.ConceptualType.Unknown; // cable tray may only be exported as geometry for now.
                            isCableTrayOrConduit = false;
                            return;
                        }
                        // Remaining categories with at least one end connector are logged.
                        // ForceGenericModelToEquipment then decides whether they become equipment
                        // or a component. With no end connectors, nothing more is set.
                        if (endConnectors.Count > 0)
                        {
                            if (Exporter.ExportOptions.ForceGenericModelToEquipment)
                            {
                                Exporter.LogInfo.AppendFormat("[WARNING] Unhandled category type {0} - assuming EQUIPMENT WITH POCS due to setting\n", fi.Category.Name);
                                isComponent = false;
                                return;
                            }
                            else
                            {
                                Exporter.LogInfo.AppendFormat("[WARNING] Unhandled category type {0} - assuming COMPONENT WITH JOINTS due to setting\n", fi.Category.Name);
                                isComponent = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the type of the element and the attached connectors to detect a conceptual object.
        /// </summary>
        /// <param name="element">The element to be processed.</param>
        /// <param name="endConnectors">The buffered list of ALL connectors. Takes only relevant connectors back out.</param>
        /// <param name="type">The conceptual type, if IsConceptual is true.</param>
        /// <param name="sameSize">True if the conceptual object is assumed to be of same size.</param>
        /// <param name="numPocs">How many POCs need to be supplied for this conceptual type.</param>
        /// <param name="componentName">The generated name for this component.</param>
        /// <returns>True if the component name could be generated</returns>
        public static bool GetConceptualName(Element element, ref List<Connector> endConnectors, Exporter.ConceptualType type, bool sameSize, int numPocs, out string componentName)
        {
            // componentName stays null on every false return, because each case assigns it only as
            // its final step.
            componentName = null;
            if (null == element)
            {
                return false;
            }
            if (Exporter.ConceptualType.Unknown == type)
            {
                return false;
            }
            if (numPocs <= 0)
            {
                return false;
            }
            if (null == endConnectors)
            {
                return false;
            }
            // The connector count must equal the POC count chosen for the type, for example
            // exactly 3 for a Tee. A fitting whose list holds one connector more or less gets no
            // name.
            if (endConnectors.Count != numPocs)
            {
                return false;
            }

            // parallelEnds receives index pairs from the tee and cross checks. The three poc
            // variables hold the connectors in the order that the name and the rewritten list use.
            Dictionary<int, int> parallelEnds = null;
            Connector pocMain = null; Connector pocSecond = null; Connector pocThird = null;

            switch (type)
            {
                // Cap, pipe, flex and cable names take the size of the first connector only and
                // join it to a fixed label.
                case Exporter.ConceptualType.Cap:
                    {
                        pocMain = endConnectors[0];
                        componentName = string.Format("Cap [D]{0}", GetConnectorNominalSize(pocMain));
                    }
                    break;
                case Exporter.ConceptualType.Pipe:
                    {
                        pocMain = endConnectors[0];
                        componentName = string.Format("Pipe {0}", GetConnectorNominalSize(pocMain));
                    }
                    break;
                case Exporter.ConceptualType.Flex:
                    {
                        pocMain = endConnectors[0];
                        componentName = string.Format("Flexible {0}", GetConnectorNominalSize(pocMain));
                    }
                    break;
                case Exporter.ConceptualType.Cable:
                    {
                        pocMain = endConnectors[0];
                        componentName = string.Format("Cable {0}", GetConnectorNominalSize(pocMain));
                    }
                    break;
                case Exporter.ConceptualType.Reducer:
                    {
                        if (!ValidateConceptualReducerPocs(endConnectors))
                        {
                            return false;
                        }
                        pocMain = endConnectors[0];
                        pocSecond = endConnectors[1];
                        // Connector sizes are compared by their largest extent, so a round
                        // connector (diameter) can be weighed against a rectangular one (width or
                        // height). After this swap, index 0 holds the smaller end, and the
                        // reordered list is handed back through the ref parameter.
                        if (GetConnectorMaxSize(pocMain) > GetConnectorMaxSize(pocSecond))
                        {
                            // swap around; convention is that pocMain is always smaller than pocSecond
                            endConnectors.Clear();
                            endConnectors.Add(pocSecond); endConnectors.Add(pocMain);
                        }
                        pocMain = endConnectors[0]; pocSecond = endConnectors[1];
                        // centerDistance is the straight-line distance between the two end origins
                        // and becomes the [L] value.
                        double centerDistance = pocMain.Origin.DistanceTo(pocSecond.Origin);

                        XYZ poc1Dir = pocMain.CoordinateSystem.BasisZ.Normalize();
                        XYZ poc2Dir = pocSecond.CoordinateSystem.BasisZ.Normalize();
                        string variableZ = string.Empty;
                        // When the two end axes are not on one line, the offset between their
                        // closest points is added after the diameters as X, Y and Z millimetre
                        // parts. Aligned ends get no suffix. If ClosestPoints fails, no name is
                        // produced.
                        if (!MathUtils.AreAligned(pocMain.Origin, poc1Dir, pocSecond.Origin, poc2Dir))
                        {
                            XYZ p1 = null, p2 = null; ;
                            if (!MathUtils.ClosestPoints(pocMain.Origin, poc1Dir, pocSecond.Origin, poc2Dir, out p1, out p2))
                            {
                                return false;
                            }
                            XYZ distance = p2 - p1;
                            if (!MathUtils.Eq(distance.GetLength(), 0))
                            {
                                variableZ = string.Format("{0}mm{1}mm{2}mm", MathUtils.FeetToMillimeters(distance.X, 0),
                                    MathUtils.FeetToMillimeters(distance.Y, 0), MathUtils.FeetToMillimeters(distance.Z, 0));
                            }
                        }

                        // Resulting form: "Reducer [L]<length>mm[D1]<smaller size>[D2]<larger
                        // size>" plus the optional offset text. The smaller end comes first
                        // because of the swap above.
                        componentName = string.Format("Reducer [L]{0}mm[D1]{1}[D2]{2}{3}",
                            MathUtils.FeetToMillimeters(centerDistance, 0),
                            GetConnectorNominalSize(pocMain),
                            GetConnectorNominalSize(pocSecond),
                            variableZ
                            );
                        break;
                    }
                case Exporter.ConceptualType.Adapter:
                    {
                        // An adapter needs two ends whose materials both resolve and differ, on
                        // aligned axes. The name holds the length, the first end's size and then
                        // both material objects formatted into the string.
                        if (!ValidateConceptualAdapterPocs(endConnectors))
                        {
                            return false;
                        }
                        pocMain = endConnectors[0];
                        pocSecond = endConnectors[1];
                        // The adapter length is the straight distance between its two end origins.
                        double centerDistance = pocMain.Origin.DistanceTo(pocSecond.Origin);
                        XYZ pocMainNormalized = pocMain.CoordinateSystem.BasisZ.Normalize();
                        XYZ pocSecondNormalized = pocSecond.CoordinateSystem.BasisZ.Normalize();

                        componentName = string.Format("Adapter [L]{0}mm[D]{1}{2}{3}",
                            MathUtils.FeetToMillimeters(centerDistance, 0),
                            GetConnectorNominalSize(pocMain),
                            GetConnectorMaterial(pocMain, type, null),
                            GetConnectorMaterial(pocSecond, type, null)
                            );
                        break;
                    }
                case Exporter.ConceptualType.Elbow:
                    {
                        // The elbow check requires two ends of equal shape and size whose axes are
                        // not aligned.
                        if (!ValidateConceptualElbowPocs(endConnectors))
                        {
                            return false;
                        }
                        pocMain = endConnectors[0];
                        pocSecond = pocThird = endConnectors[1];

                        XYZ poc1Dir = pocMain.CoordinateSystem.BasisZ.Normalize(),
                            poc2Dir = pocSecond.CoordinateSystem.BasisZ.Normalize();
                        // The bend angle is the angle between the two facing directions, rounded
                        // to whole degrees. AngleTo gives values from 0 to π, so ends facing −X
                        // and +Y yield 90.
                        double rads = poc1Dir.AngleTo(poc2Dir);
                        int angleDegrees = (int)Math.Round(MathUtils.RadToDeg(rads), 0);
                        // ok, this wasn't documented well, but what we do here is a parallel project instead of a triangle side calc.
                        // if you need to make troubelshoot this, don't try it on paper, but do this:
                        // 1) check test.rvt in C 2012 project with aligned 2Pocs (is there a situation that this formula doesn't apply?)
                        // 2) check similar case with not aligned 2Pocs (does it apply, or do you need triangle side calc?)
                        XYZ path1 = null, path2 = null; ;
                        // centerDistance runs from the first end's origin to the point on its own
                        // axis closest to the second axis. For a planar elbow, that point is where
                        // the two axes cross.
                        if (!MathUtils.ClosestPoints(pocMain.Origin, poc1Dir, pocSecond.Origin, poc2Dir, out path1, out path2))
                        {
                            return false;
                        }
                        double centerDistance = pocMain.Origin.DistanceTo(path1);

                        // Round elbows give their bend radius in multiples of the diameter via
                        // GetRoundElbowRadiusInD, formatted with at most one decimal, for example
                        // "[R]1.5D" or "[R]1D". Other shapes give the centre distance in
                        // millimetres as [L] instead.
                        if (ConnectorProfileType.Round == pocMain.Shape)
                        {
                            double radD = GetRoundElbowRadiusInD(pocMain.Radius * 2, rads, centerDistance);
                            string radiusD = string.Format("{0:0.#}", radD);
                            componentName = string.Format("Elbow [D]{0}[R]{1}D[A]{2}°",
                                GetConnectorNominalSize(pocMain),
                                radiusD,
                                angleDegrees
                                );
                        }
                        else
                        {
                            componentName = string.Format("Elbow [D]{0}[L]{1}[A]{2}°",
                                GetConnectorNominalSize(pocMain),
                                MathUtils.FeetToMillimeters(centerDistance, 0),
                                angleDegrees
                                );
                        }
                        break;
                    }
                case Exporter.ConceptualType.Tee:
                    {
                        // For a tee, the checked opposite-facing aligned pair forms the run. It is
                        // taken from the first dictionary entry, and Keys and Values of an
                        // unmodified Dictionary enumerate in matching order. The single index
                        // outside that pair is the branch.
                        if (!ValidateConceptualTeePocs(endConnectors, out parallelEnds))
                        {
                            return false;
                        }
                        pocMain = endConnectors[parallelEnds.Keys.First()];
                        pocSecond = endConnectors[parallelEnds.Values.First()];
                        for (int ix = 0; ix < endConnectors.Count; ix++)
                        {
                            if (!(parallelEnds.ContainsKey(ix) || parallelEnds.ContainsValue(ix)))
                            {
                                pocThird = endConnectors[ix];
                                break;
                            }
                        }
                        if (null == pocThird)
                        {
                            return false;
                        }
                        // change so that pocThird is always at end of list.
                        endConnectors.Clear();
                        // Rewriting the list puts the run ends at indices 0 and 1 and the branch
                        // at 2, and the reordered list is handed back through the ref parameter.
                        endConnectors.Add(pocMain); endConnectors.Add(pocSecond);
                        endConnectors.Add(pocThird);

                        XYZ poc1Dir = pocMain.CoordinateSystem.BasisZ.Normalize(),
                            poc3Dir = pocThird.CoordinateSystem.BasisZ.Normalize();
                        // The angle is measured between the first run direction and the branch
                        // direction, rounded to whole degrees, so a square tee yields 90.
                        int angle = (int)Math.Round(MathUtils.RadToDeg(poc1Dir.AngleTo(poc3Dir)), 0);

                        double centerDistance = pocMain.Origin.DistanceTo(pocSecond.Origin);
                        XYZ path1 = null, path3 = null;
                        if (!MathUtils.ClosestPoints(pocMain.Origin, poc1Dir, pocThird.Origin, poc3Dir, out path1, out path3))
                        {
                            return false;
                        }
                        // [L3] is the branch length from the branch origin to its axis point
                        // nearest the run axis. The anchor is "Center" when the branch axis meets
                        // the run axis, because the closest points coincide, and "Top" when it
                        // passes beside it.
                        double poc3Distance = pocThird.Origin.DistanceTo(path3);
                        XYZ distance = path3 - path1;

                        string anchor = "[A]";
                        if (MathUtils.Eq(distance.GetLength(), 0))
                        {
                            anchor += "Center";
                        }
                        else
                        {
                            anchor += "Top";
                        }
                        // Lengths are in millimetres. D1/D2 takes the first run end's size and D3
                        // the branch size; the trailing "[W]false" is fixed text.
                        componentName = string.Format("Tee [L1]{0}mm[L3]{1}mm[D1/D2]{2}[D3]{3}[A]{4}°{5}[W]false",
                            MathUtils.FeetToMillimeters(centerDistance, 0),
                            MathUtils.FeetToMillimeters(poc3Distance, 0),
                            GetConnectorNominalSize(pocMain),
                            GetConnectorNominalSize(pocThird),
                            angle,
                            anchor
                            );
                        break;
                    }
                case Exporter.ConceptualType.Cross:
                    {
                        if (!ValidateConceptualCrossPocs(endConnectors, out parallelEnds))
                        {
                            return false;
                        }
                        // For a cross with two opposite pairs, the pair whose first connector is
                        // larger becomes run 1–2. With only one pair, the two indices outside it
                        // become 3 and 4 in index order.
                        Connector poc1 = endConnectors[parallelEnds.Keys.First()];
                        Connector poc2 = endConnectors[parallelEnds.Values.First()];
                        Connector poc3 = null, poc4 = null;
                        if (parallelEnds.Count > 1)
                        {
                            poc3 = endConnectors[parallelEnds.Keys.Last()];
                            poc4 = endConnectors[parallelEnds.Values.Last()];
                            // For example, if the first pair found is 100 mm and the second is 200
                            // mm, both pairs are exchanged together, so poc1 and poc2 are the 200
                            // mm ends.
                            if (GetConnectorMaxSize(poc1) < GetConnectorMaxSize(poc3)) // make sure we have the larger branch as 1 and 2
                            {
                                Connector temp = poc1; poc1 = poc3; poc3 = temp;
                                temp = poc2; poc2 = poc4; poc4 = temp;
                            }
                        }
                        else
                        {
                            for (int ix = 0; ix < endConnectors.Count; ix++)
                            {
                                if (!(parallelEnds.ContainsKey(ix) || parallelEnds.ContainsValue(ix)))
                                {
                                    if (null == poc3)
                                    {
                                        poc3 = endConnectors[ix];
                                    }
                                    else
                                    {
                                        poc4 = endConnectors[ix];
                                        break;
                                    }
                                }
                            }
                        }
                        if (null == poc4)
                        {
                            return false;
                        }
                        pocMain = poc1; pocSecond = poc2; pocThird = poc3;
                        // The list is rewritten as 1, 2, 3, 4, so later index-based code sees the
                        // main run first and the branches last.
                        endConnectors.Clear();
                        endConnectors.Add(pocMain); endConnectors.Add(pocSecond);
                        endConnectors.Add(pocThird); endConnectors.Add(poc4);

                        double centerDistance12 = poc1.Origin.DistanceTo(poc2.Origin);
                        XYZ poc1Dir = poc1.CoordinateSystem.BasisZ.Normalize(), poc3Dir = poc3.CoordinateSystem.BasisZ.Normalize();
                        int angle13 = (int)Math.Round(MathUtils.RadToDeg(poc1Dir.AngleTo(poc3Dir)), 0);

                        XYZ pPath1 = null, pPath3 = null;
                        if (!MathUtils.ClosestPoints(poc1.Origin, poc1Dir, poc3.Origin, poc3Dir, out pPath1, out pPath3))
                        {
                            return false;
                        }
                        // Both branches are measured against the main axis, and L2 is branch 3's
                        // distance to its closest point on that axis. The offsets of branch 3 and
                        // branch 4 from the main axis must be equal vectors, or no name is
                        // produced.
                        double centerDistance23 = poc3.Origin.DistanceTo(pPath3);
                        XYZ distance13 = pPath3 - pPath1;

                        XYZ poc4Dir = poc4.CoordinateSystem.BasisZ.Normalize();
                        int angle14 = (int)Math.Round(MathUtils.RadToDeg(poc1Dir.AngleTo(poc4Dir)), 0);

                        XYZ pPath4 = null;
                        if (!MathUtils.ClosestPoints(poc1.Origin, poc1Dir, poc4.Origin, poc4Dir, out pPath1, out pPath4))
                        {
                            return false;
                        }
                        // this should have been checked before in ValidateConceptualCrossPocs, but just to be sure.
                        double centerDistance24 = poc4.Origin.DistanceTo(pPath4);
                        XYZ distance14 = pPath4 - pPath1;
                        if (!MathUtils.Eq(distance13.DistanceTo(distance14), 0))
                        {
                            return false;
                        }

                        string anchor = "[A]";
                        if (MathUtils.Eq(distance13.GetLength(), 0))
                        {
                            anchor += "Center";
                        }
                        else
                        {
                            anchor += "Top";
                        }
                        // Form: "Cross [L1]…[L2]…[D1/D2]…[D3/D4]…[A1]…°[A2]…°[A]Center or
                        // Top[W]false". L1 is the main run length, and here both lengths are
                        // written without the "mm" suffix that the tee name uses.
                        componentName = string.Format("Cross [L1]{0}[L2]{1}[D1/D2]{2}[D3/D4]{3}[A1]{4}°[A2]{5}°{6}[W]false",
                            MathUtils.FeetToMillimeters(centerDistance12, 0),
                            MathUtils.FeetToMillimeters(centerDistance23, 0),
                            GetConnectorNominalSize(poc1),
                            GetConnectorNominalSize(poc3),
                            angle13, angle14,
                            anchor);
                        break;
                    }
                // Any type not handled above produces no name.
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the display name from the first element parameter whose name matches the
        /// configured DisplaynamePropertyKeyPattern. It returns null when no pattern is set or
        /// nothing matches.
        /// </summary>
        internal static string GetInstanceName(Element e)
        {
            return GetParameterValueFromTextProperty(e, Exporter.ExportOptions.DisplaynamePropertyKeyPattern);
        }

        /// <summary>
        /// Gets the element's connector infos regardless of whether they're physical (FabricationComponents)
        /// or conceptual (FamilyInstances with connectors).
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="connectors">The resulting ConnectorSet(all) or null</param>
        /// <returns>True if there is any connector in this element.</returns>
        public static bool GetElementConnectorSet(Element element, out ConnectorSet connectors)
        {
            // connectors stays null for element kinds other than family instances and MEP curves,
            // and for family instances without an MEPModel or connector manager. The method then
            // returns false, as it also does for an empty set.
            connectors = null;
            try
            {
                if (element is FamilyInstance)
                {
                    MEPModel model = ((FamilyInstance)element).MEPModel;
                    if ((null != model) && (null != model.ConnectorManager))
                    {
                        connectors = model.ConnectorManager.Connectors;
                    }
                }
                else if (element is Wire)
                {
                    connectors = ((MEPCurve)element).ConnectorManager.Connectors;
                }
                else if (element is MEPCurve)
                {
                    connectors = ((MEPCurve)element).ConnectorManager.Connectors;
                }
            }
            catch
            {
                // this may happen for elements that can exist both standalone and hosted in other elements.
                // Those that don't have a host should still be handled by the linked rvt classes.
            }

            if (null == connectors)
            {
                return false;
            }
            if (connectors.IsEmpty)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sorts connectors by size, then by transformed position, then by direction.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="toLocalSpace">The Transform into local space.</param>
        public static void SortConnectorsBySizePositionDirection(ref List<Connector> list, Transform toLocalSpace)
        {
            // Each connector's sort key is its nominal size text, then its local origin X, Y, Z
            // and its direction X, Y, Z, each to two decimals, joined with no separators. The
            // comparison is textual, so a "150 mm" connector sorts before a "50 mm" one. A null
            // entry compares equal to anything.
            Comparison<Connector> compareSize = delegate (Connector conn1, Connector conn2)
            {
                if (null == conn1 || null == conn2)
                {
                    return 0;
                }
                // Origins go into local space through toLocalSpace, so the order follows the
                // element's own axes rather than its placement in the model.
                XYZ position1Local = toLocalSpace.OfPoint(conn1.Origin),
                    position2Local = toLocalSpace.OfPoint(conn2.Origin),
                    direction1Local = toLocalSpace.OfPoint(conn1.CoordinateSystem.BasisZ),
                    direction2Local = toLocalSpace.OfPoint(conn2.CoordinateSystem.BasisZ);
                string sort1 = string.Format("{0}{1:0.##}{2:0.##}{3:0.##}{4:0.##}{5:0.##}{6:0.##}", GetConnectorNominalSize(conn1), position1Local.X, position1Local.Y, position1Local.Z,
                    direction1Local.X, direction1Local.Y, direction1Local.Z);
                string sort2 = string.Format("{0}{1:0.##}{2:0.##}{3:0.##}{4:0.##}{5:0.##}{6:0.##}", GetConnectorNominalSize(conn2), position2Local.X, position2Local.Y, position2Local.Z,
                    direction2Local.X, direction2Local.Y, direction2Local.Z);
                return sort1.CompareTo(sort2);
            };
            // List.Sort is unstable, so connectors with identical keys may end up in either order.
            list.Sort(compareSize);
        }

        /// <summary>
        /// Get the transform for the element. This is to determine the 'center' of a connector set rather than for finding the position and orientation of the whole object including connector.
        /// </summary>
        /// <param name="e">The element.</param>
        /// <param name="endConnectors">The considered Connectors.</param>
        /// <param name="conceptualType">The type of the conceptual object</param>
        /// <param name="transform">The output transform</param>
        /// <returns></returns>
        public static bool GetElementTransform(Element e, List<Connector> endConnectors, Exporter.ConceptualType conceptualType, bool isCableTray, out Transform transform, out XYZ scale)
        {
            // transform starts as identity and scale as (1,1,1). scale is not changed later in
            // this method, and transform stays identity when every source fails.
            transform = Transform.Identity;
            scale = new XYZ(1, 1, 1);

            if (!isCableTray) // for cable tray, we use the regular element transform
            {
                // For other elements, the connector-based frame wins whenever
                // GetPipingComponentTransform succeeds. That needs at least one connector and
                // either a handled type, an MEP curve or a wire.
                if (GetPipingComponentTransform(e, endConnectors, conceptualType, ref transform))
                {
                    return true;
                }
            }

            // Family instances and other Instance elements fall back to their full placement
            // transform.
            Instance instance = e as Instance;
            if (null != instance)
            {
                transform = instance.GetTotalTransform();
                return true;
            }

            try
            {
                // Otherwise only the origin moves to the bounding box minimum and the world axes
                // are kept. A null box throws on Min, the exception is caught, and the method
                // returns false.
                BoundingBoxXYZ boundingBoxXYZ = e.get_BoundingBox(null);
                transform.Origin = boundingBoxXYZ.Min;
                return true;
            }
            catch
            {
                // some Fabrication parts give no boundings.
            }

            return false;
        }

        /// <summary>
        /// Builds one ConnectorInfo per connector in list order. Null or empty input gives an empty
        /// list, and a null entry is skipped because GetConnectorInfo returns null for it.
        /// </summary>
        public static List<Exporter.ConnectorInfo> CollectConnectorInfos(Document doc, List<Connector> connectors, Exporter.ConceptualType conceptualType)
        {
            List<Exporter.ConnectorInfo> result = new List<Exporter.ConnectorInfo>();
            if (null == connectors)
            {
                return result;
            }
            if (0 == connectors.Count)
            {
                return result;
            }

            foreach (Connector poc in connectors)
            {
                Exporter.ConnectorInfo info = GetConnectorInfo(doc, poc, conceptualType);
                if (null != info)
                {
                    result.Add(info);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the physical connectors of a connector set, filtered by connector type and system.
        /// </summary>
        /// <param name="connectorSet">The connectors of the element.</param>
        /// <param name="endOnly">True to keep only end connectors, false to keep only non-end connectors.</param>
        /// <param name="systemIdFilter">The system filter id, or -1 for all systems.</param>
        /// <returns>The matching connectors.</returns>
        public static List<Connector> GetElementPhysicalConnectors(ConnectorSet connectorSet, bool endOnly, int systemIdFilter)
        {
            // Connectors pass through filters in this order: those whose IsConnected throws are
            // skipped, then invalid and oval profiles, then the end or non-end type test, and
            // finally the system id. With systemIdFilter -1 every system passes.
            List<Connector> result = new List<Connector>();
            foreach (Connector connector in connectorSet)
            {
                // Line shape-driven walls with "RACK" connectors cause a crash when queried, so skip connectors that can't be queried.
                try
                {
                    // The value is read only to trigger a possible exception and is not used.
                    bool isConnected = connector.IsConnected;
                }
                catch
                {
                    continue;
                }
                // Oval connectors are dropped here, so code that takes its connectors from this
                // list only sees round and rectangular profiles.
                if (connector.Shape == ConnectorProfileType.Invalid || connector.Shape == ConnectorProfileType.Oval)
                {
                    continue;
                }
                else if (endOnly && (connector.ConnectorType != ConnectorType.End))
                {
                    continue;
                }
                else if (!endOnly && (connector.ConnectorType == ConnectorType.End))
                {
                    continue;
                }
                if ((-1 == systemIdFilter) || (DesignInfoUtils.GetConnectorSystemFilterId(connector) == systemIdFilter))
                {
                    result.Add(connector);
                }
            }

            return result;
        }

        #region Helpers

        /// <summary>
        /// Returns a diameter in feet: the outer diameter when getOD is true, otherwise the inner
        /// one. It takes this from the pipe segment sizes whose material matches the connector's
        /// material. Without a material, or with no matching size, the connector's own diameter (2
        /// × radius) is returned. Each call rescans every Segment in the document and refreshes the
        /// cache before the lookup.
        /// </summary>
        private static double GetPipeClassDiameter(Document doc, Exporter.ConnectorInfo info, bool getOD)
        {
            double resultInFeet = info.Connector.Radius * 2;
            if (null == info.Material)
            {
                return resultInFeet;
            }
            if (null == info.Material.Material)
            {
                return resultInFeet;
            }

            Material pipeClass = info.Material.Material;
            ElementId pipeClassId = pipeClass.Id;
            foreach (Element e in new FilteredElementCollector(doc).OfClass(typeof(Segment)))
            {
                Segment segment = (Segment)e;
                if (segment.MaterialId != pipeClassId)
                {
                    continue;
                }
                IList<MEPSize> segmentSizes = segment.GetSizes();
                if (null != segmentSizes)
                {
                    foreach (MEPSize size in segmentSizes)
                    {
                        if (!size.UsedInSizeLists)
                        {
                            continue;
                        }
                        // Only sizes whose nominal diameter differs from the outer or inner
                        // diameter are cached. A class where all three agree gets no table, and
                        // the lookup below then falls back to the connector diameter.
                        if (!MathUtils.Eq(size.NominalDiameter, size.OuterDiameter) || !MathUtils.Eq(size.NominalDiameter, size.InnerDiameter))
                        {
                            Dictionary<double, object[]> sizeTable;
                            if (!PipeClassTable.TryGetValue(pipeClass.Name, out sizeTable))
                            {
                                // add for later reuse
                                sizeTable = new Dictionary<double, object[]>();
                                PipeClassTable.Add(pipeClass.Name, sizeTable);
                            }
                            // may override existing values here
                            sizeTable[size.NominalDiameter] = new object[] { size.OuterDiameter, size.InnerDiameter };
                        }
                    }
                }
            }
            // The lookup uses the cache even when this scan added nothing, so entries stored
            // earlier under the same class name still apply.
            Dictionary<double, object[]> SizeTable;
            if (!PipeClassTable.TryGetValue(pipeClass.Name, out SizeTable))
            {
                return resultInFeet;
            }
            // The connector diameter is matched against the nominal keys with MathUtils.Eq, and
            // the first match wins. For example, with diameter 0.5 ft and an entry 0.5 → {0.55,
            // 0.45}, the method returns 0.55 when getOD is true and 0.45 otherwise.
            foreach (KeyValuePair<double, object[]> pair in SizeTable)
            {
                if (MathUtils.Eq(resultInFeet, pair.Key))
                {
                    // there may be more than one, but we take the first possibility only.
                    return getOD ? (double)pair.Value[0] : (double)pair.Value[1];
                }
            }
            return resultInFeet;
        }

        /// <summary>
        /// Fills info.MetaDatas from element parameters whose names match any of the ';'-separated
        /// patterns in ExportOptions.MetaDataPropertyKeys. The dictionary is always replaced first,
        /// so an empty setting leaves it empty. Empty values are skipped, and when several patterns
        /// match the same parameter name the first value found is kept.
        /// </summary>
        internal static void CollectElementMetaDatas(Exporter.DesignObjectInfo info, string metaDataPropertyKeys)
        {
            info.MetaDatas = new Dictionary<string, string>();
            if (String.IsNullOrEmpty(Exporter.ExportOptions.MetaDataPropertyKeys))
            {
                return;
            }

            ParameterSet eParameters = info.Element.Parameters;
            foreach (string eachKeyPattern in Exporter.ExportOptions.MetaDataPropertyKeys.Split(';'))
            {
                string keyPattern = eachKeyPattern.Trim();
                // Patterns are trimmed but not otherwise checked. An empty pattern, such as after
                // a trailing ';', makes GetPropertyValueByKeyMatches return null and is skipped.
                Dictionary<string, string> values = GetPropertyValueByKeyMatches(eParameters, keyPattern);
                if (null == values)
                {
                    continue;
                }
                foreach (KeyValuePair<string, string> pair in values)
                {
                    string key = pair.Key;
                    string value = pair.Value;

                    if (!string.IsNullOrEmpty(value))
                    {
                        if (!info.MetaDatas.ContainsKey(key))
                        {
                            info.MetaDatas.Add(key, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the set of labels "System &lt;name&gt;" over both connector lists. Repeats
        /// collapse, so two connectors on the same system give one label.
        /// </summary>
        public static HashSet<string> CollectSystemsFromConnectors(List<Connector> endConnectors, List<Connector> instanceConnectors)
        {
            HashSet<string> systemNames = new HashSet<string>();
            foreach (Connector connector in endConnectors)
            {
                string systemName = DesignInfoUtils.GetSystemNameFromConnector(connector);
                systemNames.Add(@"System " + systemName);
            }

            foreach (Connector connector in instanceConnectors)
            {
                string systemName = DesignInfoUtils.GetSystemNameFromConnector(connector);
                systemNames.Add(@"System " + systemName);
            }
            return systemNames;
        }

        /// <summary>
        /// Assigns an element to display groups. Known host and structural classes set a group and
        /// a specialty; the else-if chain tests them in order and stops at the first match. Labels
        /// combine the specialty or "General", the level name and a group or category name.
        /// Creation and demolition phase labels follow, and then the document name when one is
        /// given.
        /// </summary>
        public static HashSet<string> GetElementGroupTypeNames(Element element, string currentDocName)
        {
            // 1. collect category to work out group name. Otherwise keep 'null'
            string groupName = null;
            string specialtyName = null;
            if (element is ContinuousRail)
            {
                groupName = "Stairs and Rails";
                specialtyName = "Architectural";
            }
            else if (element is Railing)
            {
                groupName = "Stairs and Rails";
                specialtyName = "Architectural";
            }
            else if (element is Stairs)
            {
                groupName = "Stairs and Rails";
                specialtyName = "Architectural";
            }
            else if (element is StairsLanding)
            {
                groupName = "Stairs and Rails";
                specialtyName = "Architectural";
            }
            else if (element is StairsPath)
            {
                groupName = "Stairs and Rails";
                specialtyName = "Architectural";
            }
            else if (element is StairsRun)
            {
                groupName = "Stairs and Rails";
                specialtyName = "Architectural";
            }
            else if (element is BeamSystem)
            {
                groupName = "Beams";
                specialtyName = "BuildingStructure";
            }
            else if (element is Opening)
            {
                groupName = "Walls and doors";
                specialtyName = "Architectural";
            }
            else if (element is AreaReinforcement)
            {
                groupName = "Structure";
                specialtyName = "BuildingStructure";
            }
            else if (element is FabricArea)
            {
                groupName = "Structure";
                specialtyName = "BuildingStructure";
            }
            else if (element is FabricSheet)
            {
                groupName = "Structure";
                specialtyName = "BuildingStructure";
            }
            else if (element is Hub)
            {
                groupName = "Structure";
                specialtyName = "BuildingStructure";
            }
            else if (element is Rebar)
            {
                groupName = "Structure";
                specialtyName = "BuildingStructure";
            }
            else if (element is RebarInSystem)
            {
                groupName = "Structure";
                specialtyName = "BuildingStructure";
            }
            else if (element is Truss)
            {
                groupName = "Truss";
                specialtyName = "BuildingStructure";
            }
            else if (element is Ceiling)
            {
                groupName = "Ceilings";
                specialtyName = "BuildingStructure";
            }
            else if (element is Floor)
            {
                groupName = "Floors";
                specialtyName = "BuildingStructure";
            }
            else if (element is CurtainSystemBase)
            {
                groupName = "Curtain Walls";
                specialtyName = "Architectural";
            }
            else if (element is FaceWall)
            {
                groupName = "Walls";
                specialtyName = "Architectural";
            }
            else if (element is Fascia)
            {
                groupName = "Roofs";
                specialtyName = "BuildingStructure";
            }
            else if (element is Gutter)
            {
                groupName = "Roofs";
                specialtyName = "BuildingStructure";
            }
            else if (element is SlabEdge)
            {
                groupName = "Floors";
                specialtyName = "BuildingStructure";
            }
            else if (element is RoofBase)
            {
                groupName = "Roofs";
                specialtyName = "Architectural";
            }
            else if (element is Wall)
            {
                groupName = "Walls";
                specialtyName = "Architectural";
            }
            else if (element is WallSweep)
            {
                groupName = "Walls";
                specialtyName = "Architectural";
            }

            // 2. process the element as specialty and category to add the group's name
            HashSet<String> groupTypeNames = new HashSet<string>();
            // The level label defaults to "Exterior", and MEP curves use their ReferenceLevel
            // instead of the element's LevelId.
            string levelName = "Exterior";
            Level level = element.Document.GetElement(element.LevelId) as Level;
            if (element is MEPCurve)
            {
                level = (element as MEPCurve).ReferenceLevel;
            }
            if (null != level)
            {
                levelName = level.Name;
            }
            if (null != element.Category)
            {
                // The category label is skipped when the category name equals the group name. For
                // example, a wall in category "Walls" on Level 1 only adds "Architectural [Level
                // 1] Walls", while a duct on Level 2 adds "General [Level 2] Ducts".
                if (element.Category.Name != groupName)
                {
                    string categoryName = element.Category.Name;
                    groupTypeNames.Add(string.Format("{0} [{1}] {2}", "General", levelName, categoryName));
                }
            }
            if (!string.IsNullOrEmpty(specialtyName))
            {
                groupTypeNames.Add(string.Format("{0} [{1}] {2}", specialtyName, levelName, groupName));
            }
            // Elements with neither a known class nor a category still get a level-only label,
            // such as "General [Level 1]".
            if (string.IsNullOrEmpty(specialtyName) && null == element.Category)
            {
                groupTypeNames.Add(string.Format("{0} [{1}]", "General", levelName));
            }

            // 3. add potential phasing information (added in Rev.1.0.0.9)
            try
            {
                // added creation phase (Rev.1.0.0.9)
                Phase createdPhase = element.Document.GetElement(element.CreatedPhaseId) as Phase;
                // An exception while reading a phase id or name skips the remaining phase labels
                // but keeps the ones already added.
                if ((null != createdPhase) && !String.IsNullOrEmpty(createdPhase.Name))
                {
                    groupTypeNames.Add(string.Format("{0} [{1}]", "General", createdPhase.Name));
                }
                // added demolish phase (Rev.1.0.0.9)
                Phase demolishedPhase = element.Document.GetElement(element.DemolishedPhaseId) as Phase;
                if ((null != demolishedPhase) && !String.IsNullOrEmpty(demolishedPhase.Name))
                {
                    groupTypeNames.Add(string.Format("{0} [{1}]", "General", demolishedPhase.Name));
                }
            }
            catch
            {
            }

            // 4. add document instance information
            if (!string.IsNullOrEmpty(currentDocName))
            {
                groupTypeNames.Add(string.Format("{0} [{1}]", "General", currentDocName));
            }
            return groupTypeNames;
        }

        /// <summary>
        /// Labels always get the fixed "General [LABELS]" group, plus the document group when a
        /// name is given.
        /// </summary>
        public static HashSet<string> GetLabelGroupTypeNames(string currentDocName)
        {
            HashSet<string> groupTypeNames = new HashSet<string>();
            groupTypeNames.Add(string.Format("{0} [{1}]", "General", "LABELS"));
            if (!string.IsNullOrEmpty(currentDocName))
            {
                groupTypeNames.Add(string.Format("{0} [{1}]", "General", currentDocName));
            }
            return groupTypeNames;
        }

        /// <summary>
        /// Orders levels by elevation and places null first. Ties in elevation are broken by
        /// element id, so distinct levels never compare equal, while the same id always gives 0.
        /// For example, two levels at 3.0 ft with ids 100 and 200 sort 100 first.
        /// </summary>
        public class LevelElevationComparer : IComparer<Level>
        {
            #region IComparer<Level> Members

            public int Compare(Level x, Level y)
            {
                // always smaller, if null.
                if (null == x || null == y)
                {
                    if (x == y)
                    {
                        return 0;
                    }
                    if (null == x)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                // same, if pointing to same id.
                if (x.Id == y.Id)
                {
                    return 0;
                }
                if (x.Elevation == y.Elevation)
                {
                    return x.Id > y.Id ? 1 : -1;
                }
                return x.Elevation > y.Elevation ? 1 : -1;
            }

            #endregion
        }

        #region GridsImpl

        /// <summary>
        /// Orders grids by the X coordinate of their line origin, with nulls first. Both grids must
        /// have Line curves, since the curve is read as a Line. Different grids with equal X
        /// compare as 0.
        /// </summary>
        public class GridXComparer : IComparer<Grid>
        {
            #region IComparer<Grid> Members

            public int Compare(Grid x, Grid y)
            {
                // always smaller, if null.
                if (null == x || null == y)
                {
                    if (x == y)
                    {
                        return 0;
                    }
                    if (null == x)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                if (x.Id == y.Id)
                {
                    return 0;
                }
                return (x.Curve as Line).Origin.X.CompareTo((y.Curve as Line).Origin.X);
            }

            #endregion
        }

        /// <summary>
        /// Orders grids like GridXComparer, but by the Y coordinate of the line origin.
        /// </summary>
        public class GridYComparer : IComparer<Grid>
        {
            #region IComparer<Grid> Members

            public int Compare(Grid x, Grid y)
            {
                // always smaller, if null.
                if (null == x || null == y)
                {
                    if (x == y)
                    {
                        return 0;
                    }
                    if (null == x)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                if (x.Id == y.Id)
                {
                    return 0;
                }
                return (x.Curve as Line).Origin.Y.CompareTo((y.Curve as Line).Origin.Y);
            }

            #endregion
        }

        /// <summary>
        /// Groups straight grids by line direction, using XYZDirectionComparer as the key comparer,
        /// so each entry holds the grids sharing one direction as that comparer judges it. Grids
        /// with curved geometry are left out.
        /// </summary>
        public static void SortGridsByDirection(List<Grid> gridsOneLevel, out IDictionary<XYZ, List<Grid>> linearGrids)
        {
            // detect the grid distribution per level.
            linearGrids = new Dictionary<XYZ, List<Grid>>(new MathUtils.XYZDirectionComparer());
            foreach (Grid grid in gridsOneLevel)
            {
                if (grid.Curve is Line)
                {
                    XYZ direction = (grid.Curve as Line).Direction;
                    List<Grid> existingOnDirection;
                    // The first grid seen for a direction creates that direction's list, and later
                    // grids with a matching key join it.
                    if (!linearGrids.TryGetValue(direction, out existingOnDirection))
                    {
                        existingOnDirection = new List<Grid>();
                        linearGrids.Add(direction, existingOnDirection);
                    }
                    existingOnDirection.Add(grid);
                }
            }
        }

        /// <summary>
        /// Finds building-story levels crossed by straight grids and groups those grids by
        /// direction. It succeeds only when at least one level has a grid and the grids form
        /// exactly two non-empty direction groups at right angles, for example one set along X and
        /// one along Y. On false, levels is empty, but linearGrids may already hold the groups
        /// found.
        /// </summary>
        public static bool GetLevelsGrids(Document document, out List<Level> levels, out Dictionary<XYZ, List<Grid>> linearGrids)
        {
            levels = new List<Level>();
            linearGrids = new Dictionary<XYZ, List<Grid>>(new MathUtils.XYZDirectionComparer());

            // first round. detect the levels from the project
            Dictionary<ElementId, double> levelIdToElevation = new Dictionary<ElementId, double>(); // to help find grids that are related to this level
            foreach (Level level in FindSortedFilteredLevels(document))
            {
                if (!levelIdToElevation.ContainsKey(level.Id))
                {
                    levelIdToElevation.Add(level.Id, level.Elevation);
                }
            }

            // second round. detect the grids related to levels
            List<ElementId> levelsWithGridRelations = new List<ElementId>();
            foreach (Grid grid in FindFilteredGrids(document))
            {
                XYZ minPoint = grid.GetExtents().MinimumPoint;
                XYZ maxPoint = grid.GetExtents().MaximumPoint;
                foreach (ElementId id in levelIdToElevation.Keys)
                {
                    // A grid relates to a level when the level elevation lies within the grid's
                    // vertical extent widened by MathUtils.Epsilon on each side. For example, a
                    // grid spanning Z 0 to 30 ft matches levels at 0, 10 and 30 ft.
                    if (minPoint.Z <= levelIdToElevation[id] + MathUtils.Epsilon
                        && levelIdToElevation[id] - MathUtils.Epsilon <= maxPoint.Z)
                    {
                        // detect the grid distribution per level. can't do vertical grids, so be safe.
                        XYZ direction = ((Line)grid.Curve).Direction.Normalize();
                        List<Grid> existingOnDirection;
                        if (!linearGrids.TryGetValue(direction, out existingOnDirection))
                        {
                            existingOnDirection = new List<Grid>();
                            linearGrids.Add(direction, existingOnDirection);
                        }
                        // A grid spanning several levels is visited once per level, so the
                        // Contains checks keep each grid and each level listed only once.
                        if (!existingOnDirection.Contains(grid))
                        {
                            existingOnDirection.Add(grid);
                        }
                        if (!levelsWithGridRelations.Contains(id))
                        {
                            levelsWithGridRelations.Add(id);
                        }
                    }
                }
            }

            if (0 == levelsWithGridRelations.Count)
            {
                return false;
            }
            if (2 != linearGrids.Count)
            {
                return false;
            }
            if (0 == linearGrids.Values.First().Count || 0 == linearGrids.Values.Last().Count)
            {
                return false;
            }
            // The dot product of the two group directions must be zero, so the two sets of grids
            // must be perpendicular.
            if (!MathUtils.Eq(linearGrids.Keys.First().DotProduct(linearGrids.Keys.Last()), 0))
            {
                return false;
            }

            foreach (ElementId id in levelsWithGridRelations)
            {
                Level level = document.GetElement(id) as Level;
                if (null != level)
                {
                    levels.Add(level);
                }
            }

            return true;
        }

        /// <summary>
        /// Yields only grids drawn as straight lines, one at a time. The Line casts in
        /// GetLevelsGrids depend on this.
        /// </summary>
        private static IEnumerable<Grid> FindFilteredGrids(Document document)
        {
            ElementFilter filter = new ElementClassFilter(typeof(Grid));
            FilteredElementCollector collector = new FilteredElementCollector(document);
            foreach (Grid grid in collector.WherePasses(filter).Cast<Grid>())
            {
                if (grid.Curve is Line)
                {
                    yield return grid;
                }
            }
        }

        #endregion


        /// <summary>
        /// Builds a text report of the active project location and shows it in a Revit task dialog.
        /// It lists the position at the internal origin (angle, east-west, elevation and
        /// north-south values), the number of project locations, and the site's latitude, longitude
        /// and time zone. It throws when no position exists at the origin.
        /// </summary>
        public static void GetProjectLocationInfo(Document doc)
        {
            int locationCount = doc.ProjectLocations.Size;

            ProjectLocation projectLocation = doc.ActiveProjectLocation;

            // test just for error message - find position at site origin position Z=0
            XYZ originPoint = new XYZ(0, 0, 0);
            ProjectPosition projectPositionAtOrigin = projectLocation.GetProjectPosition(originPoint);
            if (null == projectPositionAtOrigin)
            {
                throw new Exception("No project position in origin point.");
            }

            string info = "Current project location information:" + "\n";
            {
                info += "\n" + "\tOrigin point position:";

                // Get the project angle of this project position
                info += "\n" + "\t\tAngle: " + projectPositionAtOrigin.Angle.ToString();
                // Get the east to west offset of this project position
                info += "\n" + "\t\tEast to West offset: " + projectPositionAtOrigin.EastWest.ToString();
                // Get the elevation of this project position
                info += "\n" + "\t\tElevation: " + projectPositionAtOrigin.Elevation.ToString();
                // Get the north to south offset of this project position
                info += "\n" + "\t\tNorth to South offset: " + projectPositionAtOrigin.NorthSouth.ToString();
                info += "\n" + "\t\tTotasl # locations: " + locationCount.ToString();
            }

            // ACTIVE LOCATION - just query these for documentation
            SiteLocation siteLocation = projectLocation.GetSiteLocation();
            {
                info += "\n" + "\t" + "Site location:";
                // Latitude and longitude are stored in radians, and dividing by π/180 gives
                // degrees. For example, 0.9 rad becomes about 51.57 deg.
                info += "\n" + "\t\t" + "Latitude: " + (siteLocation.Latitude / (Math.PI/180)).ToString() + "deg";
                info += "\n" + "\t\t" + "Longitude: " + (siteLocation.Longitude / (Math.PI/180)).ToString() + "deg";
                info += "\n" + "\t\t" + "TimeZone: " + siteLocation.TimeZone.ToString();
            }

            TaskDialog.Show("Revit", info);
        }

        /// <summary>
        /// Builds a fingerprint by joining MD5 hex digests of 32 characters each. The parts are one
        /// digest for the exported geometry (only for non-family elements with no end connectors),
        /// one for the bounding-box volume, and one per end connector from its size, local origin
        /// and direction. A family instance with a box and two connectors yields 96 characters.
        /// </summary>
        public static bool GetMD5Hash(Element e, List<Connector> endConnectors, Transform tolocal, Options opt, out string md5Result)
        {
            md5Result = null;
            StringBuilder sb = new StringBuilder();
            MD5 md5Managed = MD5.Create();
            if (null != e)
            {
                // first, write the geometry as a byte array derived from a memory stream
                if (0 == endConnectors.Count && !(e is FamilyInstance))
                {
                    // Geometry is written as text into memory. Flushing and rewinding are both
                    // needed before hashing; otherwise buffered text would be missed or reading
                    // would start at the end.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (StreamWriter sw = new StreamWriter(ms))
                        {
                            // A failed geometry export returns false with md5Result still null,
                            // and nothing else is hashed.
                            if (!GeometryUtils.ExportElementGeometryToStream(sw, e, tolocal, opt))
                            {
                                return false;
                            }
                            sw.Flush();
                            ms.Position = 0;
                            byte[] retVal = md5Managed.ComputeHash(ms);
                            foreach (byte b in retVal)
                            {
                                sb.Append(b.ToString("x2").ToLower());
                            }
                        }
                    }
                }

                // second - if we have XA objects or any kind, check for the bounding boxes.
                BoundingBoxXYZ boundingBox = e.get_BoundingBox(null);
                if (null != boundingBox)
                {
                    // OfVector applies only the rotation part of tolocal to the box extent. The
                    // volume is scaled by 1000 and rounded to a whole number before hashing, so
                    // small size changes leave this part unchanged.
                    XYZ boundsSize = tolocal.OfVector(boundingBox.Max - boundingBox.Min);
                    double volume = (boundsSize.X) * (boundsSize.Y) * (boundsSize.Z);
                    string volumeString = string.Format("{0}", Math.Round(1000 * MathUtils.FeetToMeters(volume)));
                    foreach (byte b in md5Managed.ComputeHash(Encoding.Default.GetBytes(volumeString)))
                    {
                        sb.Append(b.ToString("x2").ToLower());
                    }
                }
            }
            foreach (Connector connector in endConnectors)
            {
                string sizeString = string.Empty;
                // Only rectangular and round connectors add a size. Other shapes hash with an
                // empty size and are told apart by position and direction alone.
                switch (connector.Shape)
                {
                    case ConnectorProfileType.Rectangular:
                        sizeString = string.Format("{0:0}{1:0}", MathUtils.FeetToMillimeters(connector.Width, 2), MathUtils.FeetToMillimeters(connector.Height, 2));
                        break;
                    case ConnectorProfileType.Round:
                        sizeString = string.Format("{0:0}", MathUtils.FeetToMillimeters(connector.Radius * 2, 2));
                        break;
                }

                XYZ localOrigin = tolocal.OfPoint(connector.Origin);
                XYZ localDirection = tolocal.OfVector(connector.CoordinateSystem.BasisZ).Normalize();
                // The key is the size text followed by local X, Y, Z and direction X, Y, Z, each
                // formatted to two decimals. Differences smaller than that rounding do not change
                // the digest.
                string pocMD5ShortString = string.Format("{0}{1:0.##}{2:0.##}{3:0.##}{4:0.##}{5:0.##}{6:0.##}", sizeString, localOrigin.X, localOrigin.Y, localOrigin.Z,
                     localDirection.X, localDirection.Y, localDirection.Z);
                foreach (byte b in md5Managed.ComputeHash(Encoding.Default.GetBytes(pocMD5ShortString)))
                {
                    sb.Append(b.ToString("x2").ToLower());
                }
            }
            md5Result = sb.ToString();
            return true;
        }

        /// <summary>
        /// Infers a fitting type from the number of connectors on a conduit or cable tray instance:
        /// 4 is a cross, 3 a tee, 1 a cap, and 2 is tested as elbow, then reducer, then straight
        /// pipe. Counts of 0 or above 4, and two-connector sets that pass none of the tests, leave
        /// the type and POC count unchanged.
        /// </summary>
        private static void DetectConduitCableTrayComponent(FamilyInstance fi, List<Connector> connectors, ref Exporter.ConceptualType conceptualType, ref int numPocs)
        {
            if (0 == connectors.Count)
            {
                return;
            }
            if (4 == connectors.Count)
            {
                conceptualType = Exporter.ConceptualType.Cross;
                numPocs = 4;
                return;
            }
            if (3 == connectors.Count)
            {
                conceptualType = Exporter.ConceptualType.Tee;
                numPocs = 3;
                return;
            }
            if (2 == connectors.Count)
            {
                if (ValidateConceptualElbowPocs(connectors))
                {
                    conceptualType = Exporter.ConceptualType.Elbow;
                    numPocs = 2;
                }
                else if (ValidateConceptualReducerPocs(connectors))
                {
                    conceptualType = Exporter.ConceptualType.Reducer;
                    numPocs = 2;
                }
                else if (ValidateConceptualPipePocs(connectors))
                {
                    conceptualType = Exporter.ConceptualType.Pipe;
                    numPocs = 2;
                }
                return;
            }
            if (1 == connectors.Count)
            {
                conceptualType = Exporter.ConceptualType.Cap;
                numPocs = 1;
            }
        }

        /// <summary>
        /// Turns the centre distance of a round elbow into a bend radius in diameters. It divides
        /// the distance by diameter × tan(angle/2), rounds down to a multiple of 0.5, and never
        /// goes below 0.5. For example, a 0.5 ft diameter at 90° with 0.75 ft gives 0.75 / (0.5 ×
        /// 1) = 1.5. A distance of 0.1 ft gives 0.2, which rounds down to 0 and is raised to 0.5.
        /// </summary>
        private static double GetRoundElbowRadiusInD(double pipeSize, double angleRadians, double pocDistance)
        {
            // Use Revit default measures ~>0.5D - Valid as of Revit 2012
            double radiusD = pocDistance / (pipeSize * Math.Tan(0.5 * angleRadians));
            return Math.Max(0.5, 0.5 * (int)(radiusD / 0.5));
        }

        /// <summary>
        /// Returns the largest cross-section extent, used to compare ends of different shapes: the
        /// diameter for round, the larger side for rectangular, and double.MinValue for oval and
        /// invalid profiles so they always rank smallest.
        /// </summary>
        private static double GetConnectorMaxSize(Connector connector)
        {
            switch (connector.Shape)
            {
                case ConnectorProfileType.Round:
                    return connector.Radius * 2;
                case ConnectorProfileType.Rectangular:
                    return Math.Max(connector.Width, connector.Height);
                default:
                    return double.MinValue;
            }
        }

        /// <summary>
        /// Returns the smallest cross-section extent: the diameter for round, the smaller side for
        /// rectangular, and double.MinValue for every other profile.
        /// </summary>
        private static double GetConnectorMinSize(Connector connector)
        {
            switch (connector.Shape)
            {
                case ConnectorProfileType.Round:
                    return connector.Radius * 2;
                case ConnectorProfileType.Rectangular:
                    return Math.Min(connector.Width, connector.Height);
                default:
                    return double.MinValue;
            }
        }

        /// <summary>
        /// 2 POCs that are (geometrically) parallel but differ in width or height
        /// </summary>
        /// <param name="endConnectors"></param>
        /// <returns></returns>
        private static bool ValidateConceptualReducerPocs(List<Connector> endConnectors)
        {
            if (endConnectors.Count != 2)
            {
                return false;
            }
            // A reducer needs parallel end directions and ends that differ in shape or size, which
            // is the opposite of ConnectorIsSameShape.
            if (!MathUtils.AreParallel(endConnectors[0].CoordinateSystem.BasisZ, endConnectors[1].CoordinateSystem.BasisZ))
            {
                return false;
            }
            if (ConnectorIsSameShape(endConnectors[0], endConnectors[1]))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An adapter needs two ends whose materials both resolve through GetConnectorMaterial and
        /// are not Equal. The end axes must also be aligned. Resolving the materials may walk
        /// through connected elements.
        /// </summary>
        private static bool ValidateConceptualAdapterPocs(List<Connector> endConnectors)
        {
            if (endConnectors.Count != 2)
            {
                return false;
            }
            Exporter.MyMaterial materialA = GetConnectorMaterial(endConnectors[0], Exporter.ConceptualType.Adapter, null);
            if (null == materialA)
            {
                return false;
            }
            Exporter.MyMaterial materialB = GetConnectorMaterial(endConnectors[1], Exporter.ConceptualType.Adapter, null);
            if (null == materialB)
            {
                return false;
            }
            if (materialA.Equals(materialB))
            {
                return false;
            }
            return MathUtils.AreAligned(endConnectors[0].Origin, endConnectors[0].CoordinateSystem.BasisZ, endConnectors[1].Origin, endConnectors[1].CoordinateSystem.BasisZ);
        }

        /// <summary>
        /// A straight piece needs aligned axes and ends with identical shape and size.
        /// </summary>
        private static bool ValidateConceptualPipePocs(List<Connector> endConnectors)
        {
            if (endConnectors.Count != 2)
            {
                return false;
            }
            if (!MathUtils.AreAligned(endConnectors[0].Origin, endConnectors[0].CoordinateSystem.BasisZ, endConnectors[1].Origin, endConnectors[1].CoordinateSystem.BasisZ))
            {
                return false;
            }
            return ConnectorIsSameShape(endConnectors[0], endConnectors[1]);
        }

        /// <summary>
        /// An elbow needs ends with identical shape and size on axes that are not aligned. Together
        /// with the pipe check, this splits same-size two-connector pieces by alignment.
        /// </summary>
        private static bool ValidateConceptualElbowPocs(List<Connector> endConnectors)
        {
            if (endConnectors.Count != 2)
            {
                return false;
            }
            if (MathUtils.AreAligned(endConnectors[0].Origin, endConnectors[0].CoordinateSystem.BasisZ, endConnectors[1].Origin, endConnectors[1].CoordinateSystem.BasisZ))
            {
                return false;
            }
            return ConnectorIsSameShape(endConnectors[0], endConnectors[1]);
        }

        /// <summary>
        /// 4 POCs - at least 2 of which are 'parallel' pairs and 2 pipes are aligned.
        /// If additional diagonals, their directions must be the same.
        /// Mandatory constraints are: At least 2 pairs must be same size, and 2 pipes must be aligned.
        /// </summary>
        /// <param name="endConnectors">Connectors from the cross-like element</param>
        /// <param name="parallelPocs">the indices of the known parallel POCs that point in same direction.</param>
        /// <returns></returns>
        private static bool ValidateConceptualCrossPocs(List<Connector> endConnectors, out Dictionary<int, int> parallelPocs)
        {
            // parallelPocs is created before the count check, so callers get an empty dictionary
            // rather than null on every return.
            parallelPocs = new Dictionary<int, int>();
            if (endConnectors.Count != 4)
            {
                return false;
            }

            // data is now cleaned so that
            // - all connectors are connected to pipes or similar
            // - some of them are parallel opposing
            CollectAlignedOppDirectionPocs(endConnectors, parallelPocs);
            if (0 == parallelPocs.Count)
            {
                return false;
            }

            // at this point, parallelPocs must always contain at least 1 pair
            Connector poc1 = null;
            Connector pocBend3 = null, pocBend4 = null;
            // Pairs are scanned in dictionary order. The first equal-size pair supplies poc1. A
            // later equal-size pair, or the first unequal pair when no branch has been set yet,
            // supplies the branches. For example, pairs {0:1} at 200 mm and {2:3} at 100 mm take
            // poc1 from index 0 and the branches from indices 2 and 3.
            foreach (KeyValuePair<int, int> pair in parallelPocs)
            {
                if (ConnectorIsSameShape(endConnectors[pair.Key], endConnectors[pair.Value])) // prefer equivalent sizes here
                {
                    if (null == poc1)
                    {
                        poc1 = endConnectors[pair.Key];
                    }
                    else // may not be anymore undefined
                    {
                        pocBend3 = endConnectors[pair.Key];
                        pocBend4 = endConnectors[pair.Value];
                    }
                }
                else
                {
                    if (null == pocBend3)
                    {
                        pocBend3 = endConnectors[pair.Key];
                        pocBend4 = endConnectors[pair.Value];
                    }
                }
            }
            if (null == poc1)
            {
                return false; // we must have a size equivalent pair;
            }
            // With only one pair, the branches are the two indices outside it. With four
            // connectors and one pair, exactly two such indices remain.
            if (null == pocBend3)
            {
                // pick another pair (guaranteed to exist).
                for (int ix = 0; ix < endConnectors.Count; ix++)
                {
                    if (!(parallelPocs.ContainsKey(ix) || parallelPocs.ContainsValue(ix)))
                    {
                        if (null == pocBend3)
                        {
                            pocBend3 = endConnectors[ix];
                        }
                        else
                        {
                            pocBend4 = endConnectors[ix];
                            break;
                        }
                    }
                }
            }
            if (null == pocBend4)
            {
                return false;
            }
            if (!ConnectorIsSameShape(pocBend3, pocBend4))
            {
                return false;
            }

            // Crossing the main direction with each branch direction gives the normals of the
            // planes they span. Requiring those normals to be parallel keeps both branches in one
            // plane with the main run.
            XYZ crossProduct = poc1.CoordinateSystem.BasisZ.Normalize().CrossProduct(pocBend3.CoordinateSystem.BasisZ.Normalize());
            XYZ crossProduct2 = poc1.CoordinateSystem.BasisZ.Normalize().CrossProduct(pocBend4.CoordinateSystem.BasisZ.Normalize());
            if (!MathUtils.AreParallel(crossProduct, crossProduct2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 3 POCs - at least 2 of which are 'parallel' pairs and causing one element to be evaluated as tee.
        /// Mandatory constraint is the 2 pipes must be aligned.
        /// </summary>
        /// <param name="endConnectors"></param>
        /// <returns></returns>
        private static bool ValidateConceptualTeePocs(List<Connector> endConnectors, out Dictionary<int, int> parallelPocs)
        {
            // Accepts three connectors only when some opposite-facing aligned pair has equal shape
            // and size. The third, branch end may have a different size.
            parallelPocs = new Dictionary<int, int>();
            if (endConnectors.Count != 3)
            {
                return false;
            }
            // there are at least two POCs that are pointing in the same direction but opposite
            // -> before calling this function, a cleanup must have determined that all POCs are connected or something like it (to make sure it's not a cap)
            CollectAlignedOppDirectionPocs(endConnectors, parallelPocs);
            if (0 == parallelPocs.Count)
            {
                return false;
            }
            foreach (KeyValuePair<int, int> pair in parallelPocs)
            {
                if (ConnectorIsSameShape(endConnectors[pair.Key], endConnectors[pair.Value])) // prefer equivalent sizes here
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks through the available connectors and put the indices of anti-parallel ones into 
        /// the list of pairs.
        /// </summary>
        /// <param name="endConnectors">The connectors on the element.</param>
        /// <param name="parallelPocs">the list of pairs to detect, e.g. in ValidateConceptualTeePocs.</param>
        private static void CollectAlignedOppDirectionPocs(List<Connector> endConnectors, Dictionary<int, int> parallelPocs)
        {
            // Pairs connectors whose axes are aligned and whose directions are exact opposites.
            // The first index of a pair becomes the key and its partner the value, and an index
            // already used on either side is not paired again. For example, cross ends facing +X,
            // −X, +Y and −Y at indices 0–3 give {0:1, 2:3}.
            for (int ix = 0; ix < endConnectors.Count; ix++)
            {
                if (!parallelPocs.ContainsKey(ix) && !parallelPocs.ContainsValue(ix))
                {
                    Connector connA = endConnectors[ix];
                    for (int iy = 0; iy < endConnectors.Count; iy++)
                    {
                        if (ix != iy && !parallelPocs.ContainsKey(iy) && !parallelPocs.ContainsValue(iy))
                        {
                            Connector connB = endConnectors[iy];
                            if (MathUtils.AreAligned(connA.Origin, connA.CoordinateSystem.BasisZ, connB.Origin, connB.CoordinateSystem.BasisZ) &&
                                connA.CoordinateSystem.BasisZ.Normalize().IsAlmostEqualTo(-connB.CoordinateSystem.BasisZ.Normalize()))
                            {
                                parallelPocs.Add(ix, iy);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares profile shape and size: round ends by radius, and every other shape by both
        /// width and height.
        /// </summary>
        private static bool ConnectorIsSameShape(Connector pocA, Connector pocB)
        {
            if (pocA.Shape != pocB.Shape)
            {
                return false;
            }
            if (pocA.Shape == ConnectorProfileType.Round)
            {
                if (!MathUtils.Eq(pocA.Radius, pocB.Radius))
                {
                    return false;
                }
            }
            else
            {
                if (!MathUtils.Eq(pocA.Width, pocB.Width))
                {
                    return false;
                }
                if (!MathUtils.Eq(pocA.Height, pocB.Height))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a size label from the "Overall Size" parameter, or from "Size" when that is
        /// absent, as plain text or as a formatted value. An element with neither falls back to its
        /// id, for example "ID12345".
        /// </summary>
        private static string GetElementSizeParameterAsString(Element element)
        {
            Parameter sizePara = element.LookupParameter("Overall Size");
            if (null == sizePara)
            {
                sizePara = element.LookupParameter("Size");
            }
            if (null != sizePara)
            {
                if (sizePara.StorageType == StorageType.String)
                {
                    return sizePara.AsString();
                }
                return sizePara.AsValueString();
            }
            return string.Format("ID{0}", element.Id.IntegerValue);
        }

        /// <summary>
        /// Builds a placement frame from the connectors whose local Y axis follows the first
        /// connector's direction. The origin depends on the type: the midpoint of the first two
        /// ends for pipes, reducers, adapters, tees and crosses; the first end for caps, flex and
        /// cables; and the point where the axes meet for elbows. Unknown types use an MEP curve's
        /// box centre or a wire's first connector, and any other element returns false.
        /// </summary>
        private static bool GetPipingComponentTransform(Element e, List<Connector> endConnectors, Exporter.ConceptualType conceptualType, ref Transform transform)
        {
            if (null == endConnectors)
            {
                return false;
            }
            if (0 == endConnectors.Count)
            {
                return false;
            }
            Connector poc1 = endConnectors[0];
            XYZ transformOrigin = XYZ.Zero;
            XYZ transformDirection = poc1.CoordinateSystem.BasisZ;
            Connector poc2 = null;
            switch (conceptualType)
            {
                case Exporter.ConceptualType.Pipe:
                case Exporter.ConceptualType.Reducer:
                case Exporter.ConceptualType.Adapter:
                    // These types read endConnectors[1], so the list must hold at least two
                    // connectors here.
                    transformOrigin = (poc1.Origin + endConnectors[1].Origin) / 2;
                    break;
                case Exporter.ConceptualType.Cap:
                case Exporter.ConceptualType.Flex:
                case Exporter.ConceptualType.Cable:
                    transformOrigin = poc1.Origin;
                    break;
                case Exporter.ConceptualType.Tee:
                case Exporter.ConceptualType.Cross:
                    // middle between first couple
                    transformOrigin = (poc1.Origin + endConnectors[1].Origin) / 2;
                    // For tees and crosses, index 2 is taken as the branch, matching the order
                    // GetConceptualName writes into the list.
                    poc2 = endConnectors[2];
                    break;
                case Exporter.ConceptualType.Elbow:
                    XYZ C1 = null, C2 = null;
                    // If ClosestPoints fails, the origin stays at XYZ.Zero while the first
                    // connector's direction is still used.
                    if (MathUtils.ClosestPoints(poc1.Origin, transformDirection, endConnectors[1].Origin, endConnectors[1].CoordinateSystem.BasisZ.Normalize(), out C1, out C2))
                    {
                        transformOrigin = C1;
                    }
                    poc2 = endConnectors[1];
                    break;
                default:
                    MEPCurve mepCurve = e as MEPCurve;
                    Wire wire = e as Wire;
                    if (null != mepCurve)
                    {
                        BoundingBoxXYZ bb = mepCurve.get_BoundingBox(null);
                        transformOrigin = (bb.Max + bb.Min) / 2;
                    }
                    else if (wire != null)
                    {
                        transformOrigin = poc1.CoordinateSystem.Origin;
                    }
                    else
                    {
                        return false;
                    }
                    break;
            }
            transform = MathUtils.GetTransformFromToPositionDirection(XYZ.Zero, XYZ.BasisY, transformOrigin, transformDirection);

            // The frame is then rolled about local Y so the branch points along local −X. The
            // branch is projected onto the local XZ plane and its angle to −X is measured. AngleTo
            // only returns 0 to π, so the roll is tried, and if the branch lands on the +X side
            // the angle becomes 2π minus it, for example 90° becomes 270°. A branch parallel to
            // the main direction needs no roll.
            if (null != poc2)
            {
                XYZ poc2Direction = poc2.CoordinateSystem.BasisZ.Normalize();
                if (!MathUtils.AreParallel(transformDirection, poc2Direction))
                {
                    XYZ localDirection = transform.Inverse.OfVector(poc2Direction).Normalize();
                    XYZ aligned = new XYZ(localDirection.X, 0, localDirection.Z).Normalize();
                    double angleAroundY = (-(XYZ.BasisX)).AngleTo(aligned);
                    if (!MathUtils.Eq(angleAroundY, 0))
                    {
                        Transform rotation = Transform.CreateRotation(XYZ.BasisY, angleAroundY);
                        Transform preview = transform.Multiply(rotation);
                        localDirection = preview.Inverse.OfVector(poc2Direction).Normalize();
                        if (localDirection.X > 0)
                        {
                            angleAroundY = 2 * Math.PI - angleAroundY;
                            rotation = Transform.CreateRotation(XYZ.BasisY, angleAroundY);
                            preview = transform.Multiply(rotation);
                        }
                        transform = preview;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Creates the ConnectorInfo for one connector, holding its partner, utility, material,
        /// metre sizes and nominal size. A non-end connector that has a partner takes its utility,
        /// material and nominal size from that partner. A configured mapping table can override the
        /// material and size; otherwise values come from parameters matched by the configured key
        /// patterns.
        /// </summary>
        private static Exporter.ConnectorInfo GetConnectorInfo(Document doc, Connector connector, Exporter.ConceptualType conceptualType)
        {
            if (null == connector)
            {
                return null;
            }

            Exporter.ConnectorInfo info = new Exporter.ConnectorInfo(connector);
            if (connector.IsConnected)
            {
                info.ConnectedTo = GetConnectedConnector(connector);
            }

            Connector connectorForUtilities = connector;
            // Only the domain, system type, material and nominal size are read through
            // connectorForUtilities. The geometric sizes below still come from the original
            // connector.
            if ((connector.ConnectorType != ConnectorType.End) && (null != info.ConnectedTo))
            {
                connectorForUtilities = info.ConnectedTo;
            }

            // look up utility values
            string override_MaterialName = null;
            string override_NominalSizeName = null;
            string override_UtilityName = null;

            // Mapping runs only when a table is configured; otherwise all three overrides stay
            // null.
            if (Exporter.ExportOptions.MappingTableData != null)
            {
                GetConnectorDataFromOwnerMapping(info.Connector, out override_MaterialName, out override_NominalSizeName, out override_UtilityName);
            }

            // A mapped utility name takes precedence. Otherwise the first parameter matching
            // UtilityPropertyKeyPattern on the owner of connectorForUtilities supplies the value.
            string utilityValue = override_UtilityName ?? GetParameterValueFromTextProperty(connectorForUtilities.Owner, Exporter.ExportOptions.UtilityPropertyKeyPattern);

            // switch-case on Connections to detect details in connectors.
            Domain domain = connectorForUtilities.Domain;
            // An undefined domain leaves both utility and material null. Cable tray and conduit
            // connectors get a material but no utility object.
            switch (domain)
            {
                case Domain.DomainUndefined:
                    break;
                case Domain.DomainHvac:
                    // The system type is passed as its enum text, or null when undefined. For
                    // example, DuctSystemType.SupplyAir passes "SupplyAir".
                    info.Utility = new Exporter.MyUtility(utilityValue, connectorForUtilities.DuctSystemType == DuctSystemType.UndefinedSystemType ? null : connectorForUtilities.DuctSystemType.ToString());
                    info.Material = GetConnectorMaterial(connectorForUtilities, conceptualType, override_MaterialName);
                    break;
                case Domain.DomainElectrical:
                    info.Utility = new Exporter.MyUtility(utilityValue, connectorForUtilities.ElectricalSystemType == ElectricalSystemType.UndefinedSystemType ? null : connectorForUtilities.ElectricalSystemType.ToString());
                    info.Material = GetConnectorMaterial(connectorForUtilities, conceptualType, override_MaterialName);
                    break;
                case Domain.DomainPiping:
                    info.Utility = new Exporter.MyUtility(utilityValue, connectorForUtilities.PipeSystemType == PipeSystemType.UndefinedSystemType ? null : connectorForUtilities.PipeSystemType.ToString());
                    info.Material = GetConnectorMaterial(connectorForUtilities, conceptualType, override_MaterialName);
                    break;
                case Domain.DomainCableTrayConduit:
                    info.Material = GetConnectorMaterial(connectorForUtilities, conceptualType, override_MaterialName);
                    break;
            }
            switch (info.Connector.Shape)
            {
                case ConnectorProfileType.Invalid:
                    break;
                case ConnectorProfileType.Round:
                    // Round diameters come from GetPipeClassDiameter with getOD true, so a matched
                    // pipe class reports its outer diameter rather than the connector's own
                    // diameter.
                    info.DiameterInMeters = MathUtils.FeetToMeters(GetPipeClassDiameter(doc, info, true));
                    break;
                case ConnectorProfileType.Rectangular:
                    info.WidthInMeters = MathUtils.FeetToMeters(info.Connector.Width);
                    info.HeightInMeters = MathUtils.FeetToMeters(info.Connector.Height);
                    break;
                case ConnectorProfileType.Oval:
                    break;
            }
            // A mapped size string replaces both the nominal size text and the diameter. If it
            // cannot be parsed, the string is kept as given and the diameter keeps its current
            // value.
            if (null != override_NominalSizeName)
            {
                string sizeString;
                double sizeInFeet, sizeInMeters;
                GetSizeDataFromSizeString(override_NominalSizeName, info.DiameterInMeters, out sizeString, out sizeInFeet, out sizeInMeters);
                info.NominalSize = sizeString;
                info.DiameterInMeters = sizeInMeters;
            }
            else
            {
                info.NominalSize = GetConnectorNominalSize(connectorForUtilities);
            }

            // 5 - keep Connector Instance Detection in the way it used to be (Ticket 16110)
            {
                // With POC export on, the connector's Description is used as a parameter-name
                // pattern on its owner to read the display name.
                if (Exporter.ExportOptions.ExportPoc)
                {
                    info.InstanceDisplayName = GetConnectorParameterValueFromOwnerProperty(connector);
                }
            }

            return info;
        }

        /// <summary>
        /// Parses a size label from the mapping table. Text containing "mm" is read as millimetres,
        /// so "25mm" gives 0.025 m and the label "25 mm". Otherwise text containing "m" is read as
        /// metres, so "1.5 m" gives 1.5 m. Any other text goes to the inch conversion, whose
        /// centimetre result is divided by 100. Every failure keeps the default size and the
        /// original text, and numbers are parsed with the current culture.
        /// </summary>
        private static void GetSizeDataFromSizeString(string dirtyName, double defaultSizeInMeters, out string fixedName, out double sizeInFeet, out double sizeInMeters)
        {
            fixedName = dirtyName;
            sizeInMeters = defaultSizeInMeters;
            sizeInFeet = MathUtils.MetersToFeet(sizeInMeters);

            if (dirtyName.Contains("mm"))
            {
                string sizeString = dirtyName.Replace("mm", String.Empty).Trim();
                // try to convert
                double parsed;
                if (!double.TryParse(sizeString, out parsed))
                {
                    return;
                }
                sizeInMeters = parsed / 1000.0;
                sizeInFeet = MathUtils.MetersToFeet(sizeInMeters);
                fixedName = string.Format("{0} mm", sizeString);
                return;
            }
            // Any remaining "m" selects this branch. A label containing an "m" that then fails to
            // parse returns the defaults and never reaches the inch conversion.
            if (dirtyName.Contains("m"))
            {
                string sizeString = dirtyName.Replace("m", String.Empty).Trim();
                // try to convert
                double parsed;
                if (!double.TryParse(sizeString, out parsed))
                {
                    return;
                }
                sizeInMeters = parsed;
                sizeInFeet = MathUtils.MetersToFeet(sizeInMeters);
                fixedName = string.Format("{0} m", sizeString);
                return;
            }

            // 3rd option - Inch(es)
            double? convertedInCm;
            MathUtils.UnitConversion.ConvertSize(dirtyName, out convertedInCm);
            if (null == convertedInCm)
            {
                return;
            }
            sizeInMeters = convertedInCm.Value / 100.0;
            sizeInFeet = MathUtils.MetersToFeet(sizeInMeters);
            fixedName = dirtyName;
        }

        /// <summary>
        /// Fills the material and size overrides from ExportOptions.MappingTableData. Row 0 is a
        /// header, so fewer than two rows means there is no data. Only mapping mode 0 is handled,
        /// and the utility override stays null on every path here.
        /// </summary>
        private static void GetConnectorDataFromOwnerMapping(Connector connector, out string override_MaterialName, out string override_NominalSizeName, out string override_UtilityName)
        {
            override_MaterialName = override_NominalSizeName = override_UtilityName = null;

            // don't try to map if there aren't any rows
            if (Exporter.ExportOptions.MappingTableData.Count < 2)
            {
                return;
            }

            Element owner = connector.Owner;
            if (Exporter.ExportOptions.MappingMode == 0)
            {
                GetConnectorDataFromMapping_Mode0(connector, ref override_MaterialName, ref override_NominalSizeName, owner);
                return;
            }
        }

        /// <summary>
        /// Detect connector data based on table from Mapping mode 0:
        /// Discipline => Major Category => Minor Category
        /// </summary>
        /// <param name="connector">The connector for which to detect the info, if any</param>
        /// <param name="override_MaterialName">If a match exists, the material override</param>
        /// <param name="override_NominalSizeName">If a match exists, the nominal size override</param>
        /// <param name="owner">The element owning the connector</param>
        private static void GetConnectorDataFromMapping_Mode0(Connector connector, ref string override_MaterialName, ref string override_NominalSizeName, Element owner)
        {
            if (connector.IsConnected)
            {
                return; // these tables cover unconnected POCs only.
            }

            // Column layout of each data row: 0 is the source parameter name, 1 the utility value,
            // 2 the category value, 3 the material override and 4 the size override. In the header
            // row, column 1 instead names the owner parameter that holds the utility.
            int sourceLibValue = 0;
            int utilityLibValue = 1;
            int catLibValue = 2;
            int fromConnMaterialLibValue = 3;
            int fromConnSizeLibValue = 4;
            int MapTableLength = 5;
            List<string> headerList = Exporter.ExportOptions.MappingTableData[0];
            if (headerList.Count < MapTableLength)
            {
                // Header too short
                return;
            }

            string utilityParameter = headerList[utilityLibValue];
            string utilityValue = GetParameterValueFromTextProperty(owner, utilityParameter);
            if (string.IsNullOrEmpty(utilityValue))
            {
                return;
            }

            for (int ix = 1; ix < Exporter.ExportOptions.MappingTableData.Count; ix++)
            {
                List<string> rowList = Exporter.ExportOptions.MappingTableData[ix];
                if (rowList.Count >= MapTableLength)
                {
                    string sourceParameter = rowList[sourceLibValue];
                    string sourceValue = GetParameterValueFromTextProperty(owner, sourceParameter);
                    if (!string.IsNullOrEmpty(sourceValue))
                    {
                        // A row matches when the owner's utility equals column 1 and the text
                        // before the first '-' of the row's source parameter value equals column
                        // 2. For example, the value "Kitchen - 1200" is compared as "Kitchen". The
                        // first matching row wins.
                        string categoryValue = sourceValue.Split(new char[] { '-' })[0].Trim(); // remove trailing height if any
                        if (rowList[utilityLibValue] == utilityValue && rowList[catLibValue] == categoryValue)
                        {
                            override_MaterialName = rowList[fromConnMaterialLibValue];
                            override_NominalSizeName = rowList[fromConnSizeLibValue];
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Formats a connector size as millimetre text: "&lt;d&gt; mm" for round, "&lt;w&gt; mm x
        /// &lt;h&gt; mm" for rectangular, and an empty string for oval and invalid profiles. A
        /// non-end connector uses its connected partner's size when it has one.
        /// </summary>
        private static string GetConnectorNominalSize(Connector connector)
        {
            Connector cursor = connector;
            if (connector.ConnectorType != ConnectorType.End)
            {
                cursor = GetConnectedConnector(connector);
                if (null == cursor)
                {
                    cursor = connector;
                }
            }

            switch (cursor.Shape)
            {
                case ConnectorProfileType.Round:
                    return string.Format("{0:0.##} mm", MathUtils.FeetToMillimeters(cursor.Radius * 2, 2));
                case ConnectorProfileType.Rectangular:
                    return string.Format("{0:0.##} mm x {1:0.##} mm", MathUtils.FeetToMillimeters(cursor.Width, 2), MathUtils.FeetToMillimeters(cursor.Height, 2));
                case ConnectorProfileType.Oval:
                case ConnectorProfileType.Invalid:
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Resolves a connector's material in this order. First comes a material found by walking
        /// connected MEP curves on the same system, then the system type's material, then the owner
        /// category's material. Failing all of these, it uses a key such as "DomainPiping Round" or
        /// "&lt;curve type name&gt; Round [FLEX]" with the default colour. The property value,
        /// taken from the override or the owner's material pattern, is attached in every case.
        /// </summary>
        private static Exporter.MyMaterial GetConnectorMaterial(Connector connector, Exporter.ConceptualType conceptualType, string override_MaterialName)
        {
            if (null == connector)
            {
                return null;
            }

            bool isFlex = (conceptualType == Exporter.ConceptualType.Flex) || (conceptualType == Exporter.ConceptualType.Cable);
            // For Unknown types, the flex flag comes from the connected element: a partner on a
            // flexible duct, flexible pipe or wire marks this connector as flex.
            if (conceptualType == Exporter.ConceptualType.Unknown)
            {
                Connector connectedConnector = DesignInfoUtils.GetConnectedConnector(connector);
                if (null != connectedConnector)
                {
                    isFlex = ((connectedConnector.Owner is FlexDuct) || (connectedConnector.Owner is FlexPipe) || (connectedConnector.Owner is Wire));
                }
            }

            HashSet<Exporter.MyConnector> visitedConnectors = new HashSet<Exporter.MyConnector>();
            // The walk starts with a fresh visited set and filters by this connector's system id,
            // so it only takes materials from the same system.
            Material materialFromConnection = GetMaterialFromConnection(connector, DesignInfoUtils.GetConnectorSystemFilterId(connector), visitedConnectors);
            string propertyValue = (null == override_MaterialName) ? GetParameterValueFromTextProperty(connector.Owner, Exporter.ExportOptions.MaterialPropertyKeyPattern) : override_MaterialName;
            if (null != materialFromConnection)
            {
                return new Exporter.MyMaterial(propertyValue, materialFromConnection, isFlex);
            }
            string name = connector.Domain.ToString();
            // Any exception in these lookups is swallowed, and the fallback key uses whichever
            // name was found before it.
            try
            {
                MEPCurveType curveType = DesignInfoUtils.GetNearestMepCurveType(connector);
                if (null != curveType)
                {
                    name = curveType.Name;
                }
                if (null != connector.MEPSystem)
                {
                    Element systemType = connector.Owner.Document.GetElement(connector.MEPSystem.GetTypeId());
                    if (null != systemType)
                    {
                        name = systemType.Name;
                        materialFromConnection = GetParameterMaterial(systemType);
                        if (null != materialFromConnection)
                        {
                            return new Exporter.MyMaterial(propertyValue, materialFromConnection, isFlex);
                        }
                    }
                }
                if (null != connector.Owner.Category && null != connector.Owner.Category.Material)
                {
                    return new Exporter.MyMaterial(propertyValue, connector.Owner.Category.Material, isFlex);
                }
            }
            catch
            {
            }
            string key = string.Format("{0} {1}{2}", name, connector.Shape, isFlex ? " [FLEX]" : string.Empty);
            return new Exporter.MyMaterial(propertyValue, key, GeometryUtils.DefaultColor, 0, isFlex);
        }

        /// <summary>
        /// Looks for an MEP curve type in three steps: the connector's own curve, then the curve it
        /// connects to, and, outside geometry-only mode, the curve on another end connector of the
        /// same owner and system. It returns null when none applies, for example for an unconnected
        /// fitting.
        /// </summary>
        private static MEPCurveType GetNearestMepCurveType(Connector connector)
        {
            MEPCurve owner = connector.Owner as MEPCurve;
            if (null != owner)
            {
                return owner.Document.GetElement(owner.GetTypeId()) as MEPCurveType;
            }
            Connector connectedConnector = DesignInfoUtils.GetConnectedConnector(connector);
            if (null != connectedConnector)
            {
                owner = connectedConnector.Owner as MEPCurve;
                if (null != owner)
                {
                    return owner.Document.GetElement(owner.GetTypeId()) as MEPCurveType;
                }
            }

            // don't bother to do this for regular run.
            if (!Exporter.ExportOptions.ExportAsGeometry)
            {
                // third attempt: find best neighbor's mep curve type (which as owner must be a pipe of course) and name that's it!
                ConnectorSet connectors;
                if (DesignInfoUtils.GetElementConnectorSet(connector.Owner, out connectors))
                {
                    List<Connector> physicalConnectors = DesignInfoUtils.GetElementPhysicalConnectors(connectors, true, DesignInfoUtils.GetConnectorSystemFilterId(connector));
                    foreach (Connector neighborConnector in physicalConnectors)
                    {
                        // The starting connector itself is skipped through ConnectorEquals, so
                        // only its sibling ends can lead to a curve type.
                        if (!ConnectorEquals(neighborConnector, connector))
                        {
                            Connector connected = DesignInfoUtils.GetConnectedConnector(neighborConnector);
                            if (null != connected && connected.Owner is MEPCurve)
                            {
                                return ((connected.Owner as MEPCurve).Document.GetElement(connected.Owner.GetTypeId()) as MEPCurveType);
                            }
                        }
                    }
                }
            }

            return null; // fallback.
        }

        /// <summary>
        /// Runs a depth-first search for a material. An MEP curve owner with a "Material" parameter
        /// ends the search; otherwise the walk crosses to the connected element and continues
        /// through its end connectors on the same system. The visited set, judged by MyConnector
        /// equality, stops repeat visits so loops in a network end. In geometry-only mode the walk
        /// stops at the first element.
        /// </summary>
        private static Material GetMaterialFromConnection(Connector connector, int systemIdFilter, HashSet<Exporter.MyConnector> visited)
        {
            if (!visited.Add(new Exporter.MyConnector(connector)))
            {
                return null;
            }
            Element owner = connector.Owner;
            if (owner is MEPCurve)
            {
                Material parameterMaterial = DesignInfoUtils.GetParameterMaterial(owner);
                if (null != parameterMaterial)
                {
                    return parameterMaterial;
                }
            }
            if (connector.IsConnected)
            {
                Connector connected = DesignInfoUtils.GetConnectedConnector(connector);
                if (null != connected)
                {
                    ConnectorSet connectors;
                    if (!Exporter.ExportOptions.ExportAsGeometry && DesignInfoUtils.GetElementConnectorSet(connected.Owner, out connectors))
                    {
                        // Only the neighbour's end connectors on the same system are followed,
                        // which keeps the search inside one system.
                        IEnumerable<Connector> physicalConnectors = DesignInfoUtils.GetElementPhysicalConnectors(connectors, true, systemIdFilter);
                        if (null != physicalConnectors)
                        {
                            foreach (Connector connection in physicalConnectors)
                            {
                                Material materialFromConnection = DesignInfoUtils.GetMaterialFromConnection(connection, systemIdFilter, visited);
                                if (null != materialFromConnection)
                                {
                                    return materialFromConnection;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the instance's family for editing, collects its ConnectorElement definitions, and
        /// closes the family document without saving. Elements that are not family instances return
        /// null.
        /// </summary>
        private static List<ConnectorElement> GetSymbolConnectors(Element element)
        {
            FamilyInstance fi = element as FamilyInstance;
            if (null == fi)
            {
                return null;
            }
            FamilySymbol fs = fi.Symbol;
            if (null == fs)
            {
                return null;
            }
            Family family = fs.Family;
            Document editor = element.Document.EditFamily(family);
            FilteredElementCollector fec = new FilteredElementCollector(editor);
            fec.OfClass(typeof(ConnectorElement));

            List<ConnectorElement> resultList = new List<ConnectorElement>();
            foreach (Element e in fec)
            {
                ConnectorElement ce = e as ConnectorElement;
                if (null != ce)
                {
                    resultList.Add(ce);
                }
            }
            editor.Close(false);

            return resultList;
        }

        // connectors must be end or curve type and must be connected to another design object.
        // A connector is connected two ways: An MEP Connector is 
        // connected to another MEP Connector where the ConnectorType for both connectors is 
        // the same. E.g. Usually Curve (MEPCurve) type connector is connected to another Curve
        // Type connector thru AllRefs property. Another way to connect is via an End type 
        // connector connection while non-End (Curve or Physical or Logical connectors 
        // participate in the other case. This method iterates over all connector refs and 
        // checks the connected element id is not the same as the passed in connector's Owner
        // id.

        private static Connector GetConnectedConnector(Connector connector)
        {
            // Takes the first End or Curve reference whose owner differs from the connector's own
            // owner, so references back to the same element are ignored. It returns null when
            // there is none.
            Connector connectedConnector = null;
            foreach (Connector refConnector in connector.AllRefs)
            {
                if (refConnector.ConnectorType == ConnectorType.End || refConnector.ConnectorType == ConnectorType.Curve)
                {
                    if (!refConnector.Owner.Id.IntegerValue.Equals(connector.Owner.Id.IntegerValue))
                    {
                        connectedConnector = refConnector;
                        break;
                    }
                }
            }
            return connectedConnector;
        }

        /// <summary>
        /// Keeps levels marked as building stories, and levels without that parameter, then sorts
        /// them by elevation with LevelElevationComparer.
        /// </summary>
        private static List<Level> FindSortedFilteredLevels(Document document)
        {
            ElementFilter filter = new ElementClassFilter(typeof(Level));
            FilteredElementCollector namedElements = new FilteredElementCollector(document);
            List<Level> levels = new List<Level>();
            foreach (Level level in namedElements.WherePasses(filter).Cast<Level>())
            {
                Parameter isBuildingStory = level.get_Parameter(BuiltInParameter.LEVEL_IS_BUILDING_STORY);
                if (null == isBuildingStory || 0 != isBuildingStory.AsInteger())
                {
                    levels.Add(level);
                }
            }
            LevelElevationComparer comparer = new LevelElevationComparer();
            levels.Sort(comparer);
            return levels;
        }

        /// <summary>
        /// Reads the element's "Material" parameter and resolves its id to a Material. Another
        /// storage type, an absent parameter, or an id that is not a material gives null.
        /// </summary>
        private static Material GetParameterMaterial(Element e)
        {
            if (null == e)
            {
                return null;
            }
            Parameter materialPara = e.LookupParameter("Material");
            if (null != materialPara)
            {
                if (materialPara.StorageType == StorageType.ElementId)
                {
                    // The id is rebuilt from its integer value before the lookup, which refers to
                    // the same element.
                    ElementId id = new ElementId(materialPara.AsElementId().IntegerValue);
                    return e.Document.GetElement(id) as Material;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries each ';'-separated regex pattern in turn and returns the first non-null parameter
        /// value, so "Utility;System Name" checks "Utility" first. Any exception, including one
        /// from an invalid pattern, ends the search with null.
        /// </summary>
        private static string GetParameterValueFromTextProperty(Element e, string keyPattern)
        {
            try
            {
                if (string.IsNullOrEmpty(keyPattern))
                {
                    return null;
                }
                if (null == e)
                {
                    return null;
                }
                ParameterSet parameters = e.Parameters;
                if (null == parameters)
                {
                    return null;
                }
                string[] splitPatterns = keyPattern.Split(';');
                foreach (string eachPattern in splitPatterns)
                {
                    string pattern = eachPattern.Trim();
                    if (!string.IsNullOrEmpty(pattern))
                    {
                        string value = GetPropertyValueByKeyMatch(parameters, pattern);
                        if (null != value)
                        {
                            return value;
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        private static string GetConnectorParameterValueFromOwnerProperty(Connector connector)
        {
            try
            {
                if (null == connector)
                {
                    return null;
                }
                Element element = connector.Owner;
                if (null == element)
                {
                    return null;
                }
                // The connector's Description serves as the name pattern, and a leading '#' is
                // removed, so "#Tag" searches for "Tag".
                string keyPattern = connector.Description;

                if (string.IsNullOrEmpty(keyPattern))
                {
                    return null;
                }
                if (keyPattern.StartsWith("#"))
                {
                    keyPattern = keyPattern.Substring(1);
                }

                return GetPropertyValueByKey(element.Parameters, keyPattern);
            }
            catch
            {
            }
            return null;
        }

        /*
		 * Returns null if it hasn't found anything
		 */
        private static string GetPropertyValueByKey(ParameterSet pSet, string keyPattern)
        {
            // Returns the value of the first parameter, in ParameterSet order, whose name contains
            // a regex match, so "Size" also matches "Overall Size". A matching parameter with an
            // empty value ends the search with null. A matching parameter whose value cannot be
            // read, such as a null AsString, is skipped by the catch and the search continues.
            if (null == pSet)
            {
                return null;
            }
            if (string.IsNullOrEmpty(keyPattern))
            {
                return null;
            }
            // The @ before keyPattern is the verbatim-identifier form, not a string prefix, so the
            // pattern text is used unchanged.
            Regex regex = new Regex(@keyPattern, RegexOptions.CultureInvariant); // any pattern could be given so we query is a match is possible.
            foreach (Parameter para in pSet)
            {
                if (null == para)
                {
                    continue;
                }
                if (!para.HasValue)
                {
                    continue;
                }
                try
                {
                    string name = para.Definition.Name;
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }

                    Match match = regex.Match(name);
                    if (!match.Success)
                    {
                        continue;
                    }

                    string result;
                    if (StorageType.String == para.StorageType)
                    {
                        result = para.AsString().Trim();
                    }
                    else
                    {
                        result = para.AsValueString().Trim();
                    }
                    if (string.IsNullOrEmpty(result))
                    {
                        return null;
                    }

                    return result;
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the value of the first property whose name matches the given pattern.
        /// </summary>
        /// <param name="pSet">The unfiltered list of properties</param>
        /// <param name="keyPattern">The regex-based matching expression</param>
        /// <returns>null or the value of the first matched property.</returns>
        private static string GetPropertyValueByKeyMatch(ParameterSet pSet, string keyPattern)
        {
            if (null == pSet)
            {
                return null;
            }
            if (string.IsNullOrEmpty(keyPattern))
            {
                return null;
            }
            // Uses the same matching rules as GetPropertyValueByKey: the first name match wins, an
            // empty value gives null, and unreadable values are skipped.
            Regex regex = new Regex(@keyPattern, RegexOptions.CultureInvariant);
            foreach (Parameter para in pSet)
            {
                if (null == para || !para.HasValue)
                {
                    continue;
                }
                try
                {
                    string name = para.Definition.Name;
                    if (string.IsNullOrEmpty(name) || !regex.IsMatch(name))
                    {
                        continue;
                    }

                    string value = (StorageType.String == para.StorageType)
                        ? para.AsString().Trim()
                        : para.AsValueString().Trim();
                    return string.IsNullOrEmpty(value) ? null : value;
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all properties that match the given parameter, but at most once per alias.
        /// </summary>
        /// <param name="pSet">The unfiltered list of properties</param>
        /// <param name="keyPattern">The regex-based matching expression</param>
        /// <returns>null or the matched properties.</returns>
        private static Dictionary<string, string> GetPropertyValueByKeyMatches(ParameterSet pSet, string keyPattern)
        {
            if (null == pSet)
            {
                return null;
            }
            if (string.IsNullOrEmpty(keyPattern))
            {
                return null;
            }
            // Unlike the single-value lookups, this one skips empty values and keeps searching.
            // For parameters that share a name, only the first non-empty value is kept.
            Dictionary<string, string> resultDictionary = new Dictionary<string, string>();
            Regex regex = new Regex(@keyPattern, RegexOptions.CultureInvariant); // any pattern could be given so we query if a match is possible.
            foreach (Parameter para in pSet)
            {
                if (null == para)
                {
                    continue;
                }
                if (!para.HasValue)
                {
                    continue;
                }
                try
                {
                    string name = para.Definition.Name;
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }

                    Match match = regex.Match(name);
                    if (!match.Success)
                    {
                        continue;
                    }

                    string valueInBase;
                    if (StorageType.String == para.StorageType)
                    {
                        valueInBase = para.AsString().Trim();
                    }
                    else
                    {
                        valueInBase = para.AsValueString().Trim();
                    }
                    if (string.IsNullOrEmpty(valueInBase))
                    {
                        continue;
                    }
                    if (!resultDictionary.ContainsKey(name))
                    {
                        resultDictionary.Add(name, valueInBase);
                    }
                }
                catch
                {
                }
            }
            return resultDictionary;
        }

        /// <summary>
        /// Runs a recursive depth-first search: first the category itself, then each subcategory
        /// subtree in turn, returning the first match.
        /// </summary>
        private static Category FindNestedCategoryById(ElementId categoryId, Category cat)
        {
            if (cat.Id.Equals(categoryId))
            {
                return cat;
            }
            foreach (Category child in cat.SubCategories)
            {
                Category category = FindNestedCategoryById(categoryId, child);
                if (null != category)
                {
                    return category;
                }
            }
            return null;
        }
        #endregion
    }
}
