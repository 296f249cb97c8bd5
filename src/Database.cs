/*
 * Writes one export package for a Revit model. Design-object data is first gathered with
 * CollectLibraryData and the public instance maps. WriteDbase then streams a content.xml file with
 * a library section (textures, geometries, utilities, materials, pipe classes, conceptual
 * templates, categories and templates) and a design section (an optional building grid and areas,
 * then the instances and their pocs), and zips the data folder. Every written element takes the
 * next number from _luid, and _luidsMap records it under a prefixed key so later elements can
 * refer back to it by id. The library must therefore be written before the design, and within the
 * library each section must follow the sections it refers to. Progress is reported to a form, and
 * a cancel request ends the run with an exception whose message is "CANCEL".
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using static FenraNex.Exporter;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace FenraNex
{
    /// <summary>
    /// Holds the state of one export. _luid and _luidsMap are set up only in the constructor, so a
    /// second WriteDbase on the same object would continue the numbering and could collide with
    /// keys already added.
    /// </summary>
    public class Database : IDisposable
    {
        /// <summary>
        /// Key prefixes for _luidsMap. Each prefix is joined to a name, or to an index and a unique
        /// id, so that items of different kinds with the same name get separate entries in the one
        /// map.
        /// </summary>
        private const string TEXTUREID = "~#E";
        private const string GEOMETRYID = "~#G";
        private const string UTILITYID = "~#U";
        private const string MATERIALID = "~#M";
        private const string PIPECLASSID = "~#P";
        private const string CONCEPTUALID = "~#X";
        /// <summary>
        /// Poc keys are formatted as prefix, poc index, owner unique id. TPOCID is used for
        /// template pocs, IPOCID for an instance's end-connector pocs and SDPOCID for its
        /// instance-connector pocs.
        /// </summary>
        private const string TPOCID = "~#tp";
        private const string IPOCID = "~#ip";
        private const string SDPOCID = "~#sd";
        private const string CATEGORYID = "~#C";
        private const string TEMPLATEID = "~#T";
        private const string INSTANCEID = "~#I";
        private const string ROOMID = "~#Rm";
        private const string SPACEID = "~#Sp";

        /// <summary>
        /// Marker id for the label pseudo-category. CollectLibraryData stores it in the category
        /// list, and XmlWriteLibrary recognises it by equality and writes a root category named
        /// LABELCATEGORYNAME instead of looking up a Revit category.
        /// </summary>
        private const int LABELCATEGORYID = int.MaxValue - 1;
        private const string LABELCATEGORYNAME = "[LABELS]";
        private readonly ElementId LABELCATEGORY = new ElementId(LABELCATEGORYID);

        /// <summary>
        /// Maps each prefixed key to the id written for that element. Entries are added with
        /// Dictionary.Add, which throws on a repeated key, so writers that can meet a repeat either
        /// check ContainsKey first or make the name unique first.
        /// </summary>
        Dictionary<string, long> _luidsMap;
        /// <summary>
        /// Next id to hand out. It starts at 0, is only ever incremented, and is shared by every
        /// kind of element, so ids are unique across the whole content.xml.
        /// </summary>
        long _luid;

        /// <summary>
        /// Template name to its instances. Writers read the first entry of each list as the
        /// reference that describes the template, so each list needs at least one entry.
        /// </summary>
        Dictionary<string, List<DesignObjectInfo>> _templateInstanceMap;
        /// <summary>
        /// Conceptual template name to its instances, read the same way as _templateInstanceMap
        /// with the first entry as the reference.
        /// </summary>
        Dictionary<string, List<ConceptualDesignObjectInfo>> _conceptualInstanceMap;

        Dictionary<string, string> _templateMD5NameMap;

        /// <summary>
        /// Library items without duplicates. The order in which items are inserted is the order in
        /// which they are written and numbered.
        /// </summary>
        List<string> _libraryDataTextures;
        List<string> _libraryDataGeometries;
        List<MyUtility> _libraryDataUtilities;
        List<MyMaterial> _libraryDataMaterials;
        /// <summary>
        /// Material id to the pipe standard name written for it, such as "[Steel]". It is filled
        /// while the pipeclasses section is written, and XmlAddInstance reads it to write
        /// pipeclassstandards.
        /// </summary>
        Dictionary<long, string> _libraryDataPipeStandardMaterialMap;

        /// <summary>
        /// Category ids to write, which may include LABELCATEGORY. Ids are kept without duplicates
        /// by the Contains checks in CollectLibraryData.
        /// </summary>
        List<ElementId> _libraryDataCategoryIds;

        /// <summary>
        /// Caller's log. Failed lookups are appended here, and the attribute is left out, so a
        /// missing item does not stop the export.
        /// </summary>
        StringBuilder _logInfo;

        FenraNexProgressBarForm _fenraNexProgressBar;

        public Database()
        {
            InitializeExportDatabase();
        }

        public Dictionary<string, List<DesignObjectInfo>> TemplateInstanceMap
        {
            get { return _templateInstanceMap; }
        }

        public Dictionary<string, List<ConceptualDesignObjectInfo>> ConceptualInstanceMap
        {
            get { return _conceptualInstanceMap; }
        }

        public Dictionary<string, string> TemplateMD5NameMap
        {
            get { return _templateMD5NameMap; }
        }

        /// <summary>
        /// Records the library items a design object needs. It is meant to be called for each
        /// object before WriteDbase. Duplicates are filtered with List.Contains, so items that
        /// compare equal are written once, and each add costs a linear scan.
        /// </summary>
        public void CollectLibraryData(DesignObjectInfo referenceInfo)
        {
            // Conceptual objects add no category or geometry here. Their templates come from
            // _conceptualInstanceMap and are written by XmlWriteConceptual.
            if (!(referenceInfo is ConceptualDesignObjectInfo))
            {
                // A label goes under the pseudo-category even when it also has a CategoryId, and
                // the same rule is applied when XmlWriteTemplate picks the categoryids attribute.
                if (referenceInfo.LabelTextSize != null)
                {
                    if (!_libraryDataCategoryIds.Contains(LABELCATEGORY))
                    {
                        _libraryDataCategoryIds.Add(LABELCATEGORY);
                    }
                }
                else if (referenceInfo.CategoryId != null && !_libraryDataCategoryIds.Contains(referenceInfo.CategoryId))
                {
                    _libraryDataCategoryIds.Add(referenceInfo.CategoryId);
                }

                if (!string.IsNullOrEmpty(referenceInfo.GeometryName) && !_libraryDataGeometries.Contains(referenceInfo.GeometryName))
                {
                    _libraryDataGeometries.Add(referenceInfo.GeometryName);
                }
            }

            // Utilities and materials are taken from both end and instance connectors, for
            // conceptual objects too, because XmlAddPocAttributes and XmlAddInstancePoc look up
            // ids for both kinds of connector.
            foreach (ConnectorInfo connInfo in referenceInfo.EndConnectors)
            {
                if (connInfo.Utility != null && !_libraryDataUtilities.Contains(connInfo.Utility))
                {
                    _libraryDataUtilities.Add(connInfo.Utility);
                }

                if (connInfo.Material != null && !_libraryDataMaterials.Contains(connInfo.Material))
                {
                    _libraryDataMaterials.Add(connInfo.Material);
                }
            }

            foreach (ConnectorInfo connInfo in referenceInfo.InstanceConnectors)
            {
                if (connInfo.Utility != null && !_libraryDataUtilities.Contains(connInfo.Utility))
                {
                    _libraryDataUtilities.Add(connInfo.Utility);
                }

                if (connInfo.Material != null && !_libraryDataMaterials.Contains(connInfo.Material))
                {
                    _libraryDataMaterials.Add(connInfo.Material);
                }
            }
        }


        /// <summary>
        /// Writes content.xml into dataFolder and then packs the whole folder into filePath. Linked
        /// documents are used only to resolve categories, and only when IncludeLinkedModels is set.
        /// A cancel raises an exception inside the using block, so no zip is created.
        /// </summary>
        public void WriteDbase(Document doc, List<Document> linkedDocs, string filePath, string dataFolder,
            Settings settings, StringBuilder logInfo, FenraNexProgressBarForm fenraNexProgressBar)
        {
            _logInfo = logInfo;
            _fenraNexProgressBar = fenraNexProgressBar;

            // The form is updated directly and later pumped with Application.DoEvents, so this
            // method is expected to run on the thread that owns the form.
            _fenraNexProgressBar.Message = "Writing database...";
            _fenraNexProgressBar.ProgressValue = 0;

            string contentFile = System.IO.Path.Combine(dataFolder, "content.xml");

            var wrapperSetting = new XmlWriterSettings();
            wrapperSetting.Indent = true;
            wrapperSetting.Encoding = System.Text.Encoding.UTF8;

            // The using block disposes the writer, which flushes and closes content.xml before
            // FastZip reads the folder from disk.
            using (XmlWriter w = XmlWriter.Create(contentFile, wrapperSetting))
            {
                w.WriteStartDocument();
                w.WriteStartElement("project");

                // The library has to be written first because the design section looks up
                // template, material and poc ids that the library adds to _luidsMap.
                XmlWriteLibrary(doc, settings.IncludeLinkedModels ? linkedDocs : new List<Document>(), w);

                // For example, a filePath ending in "Plant.zip" gives the design name "Plant",
                // which also names the design template and the building.
                string designName = System.IO.Path.GetFileNameWithoutExtension(filePath);

                XmlWriteDesign(doc, designName, settings, w);

                _fenraNexProgressBar.Message = "Saving...";
                _fenraNexProgressBar.ProgressValue = 100;
                // Lets the progress form repaint before the closing tags and the zip step.
                Application.DoEvents();

                w.WriteEndElement();
                w.WriteEndDocument();
            }

            // CreateZip(zip file, source folder, recurse, file filter) takes every file under
            // dataFolder, subfolders included, because the filter is null. A password is set only
            // when one is given, and then the archive is encrypted.
            FastZip zip = new FastZip();
            if (!string.IsNullOrEmpty(settings.Password))
            {
                zip.Password = settings.Password;
            }
            zip.CreateZip(filePath, dataFolder, true, null);
        }

        /// <summary>
        /// Only drops the references to the maps and lists. _luid and _luidsMap are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            _templateInstanceMap = null;
            _templateMD5NameMap = null;
            _conceptualInstanceMap = null;

            _libraryDataTextures = null;
            _libraryDataGeometries = null;
            _libraryDataUtilities = null;
            _libraryDataMaterials = null;
            _libraryDataPipeStandardMaterialMap = null;

            _libraryDataCategoryIds = null;
        }

        /// <summary>
        /// Creates the empty maps and lists and starts numbering at 0. It is called only from the
        /// constructor.
        /// </summary>
        private void InitializeExportDatabase()
        {
            _luidsMap = new Dictionary<string, long>();
            _luid = 0;

            _templateInstanceMap = new Dictionary<string, List<DesignObjectInfo>>();
            _templateMD5NameMap = new Dictionary<string, string>();
            _conceptualInstanceMap = new Dictionary<string, List<ConceptualDesignObjectInfo>>();

            _libraryDataTextures = new List<string>();
            _libraryDataGeometries = new List<string>();
            _libraryDataUtilities = new List<MyUtility>();
            _libraryDataMaterials = new List<MyMaterial>();
            _libraryDataPipeStandardMaterialMap = new Dictionary<long, string>();

            _libraryDataCategoryIds = new List<ElementId>();
        }

        /// <summary>
        /// Writes the library in a fixed order that the id lookups depend on. Materials come before
        /// pipe classes and conceptual templates, which read material ids, and categories come
        /// before templates, which read category ids. Sections with nothing to write are left out.
        /// The cancel flag is checked once, after the library element is closed.
        /// </summary>
        private void XmlWriteLibrary(Document doc, List<Document> linkedDocs, XmlWriter w)
        {
            w.WriteStartElement("library");

            if (_libraryDataTextures.Count > 0)
            {
                w.WriteStartElement("textures");
                foreach (string name in _libraryDataTextures)
                {
                    XmlWriteTexture(w, name);
                }
                w.WriteEndElement();
            }

            if (_libraryDataGeometries.Count > 0)
            {
                w.WriteStartElement("geometries");
                foreach (string name in _libraryDataGeometries)
                {
                    XmlWriteGeometry(w, name);
                }
                w.WriteEndElement();
            }

            if (_libraryDataUtilities.Count > 0)
            {
                w.WriteStartElement("utilities");
                foreach (MyUtility util in _libraryDataUtilities)
                {
                    XmlWriteUtility(w, util);
                }
                w.WriteEndElement();
            }

            if (_libraryDataMaterials.Count > 0)
            {
                w.WriteStartElement("materials");
                foreach (MyMaterial material in _libraryDataMaterials)
                {
                    XmlWriteMaterial(w, material);
                }
                w.WriteEndElement();
            }

            // One pipestandard is written for each material in the shared PipeClassTable, but only
            // for materials already written to _luidsMap, and only once for each material id. The
            // table is cleared afterwards, so its contents are used by one export.
            if (DesignInfoUtils.PipeClassTable.Count > 0)
            {
                w.WriteStartElement("pipeclasses");
                foreach (var standardPair in DesignInfoUtils.PipeClassTable)
                {
                    string material = standardPair.Key;
                    string materialId = MATERIALID + material;
                    if (_luidsMap.ContainsKey(materialId))
                    {
                        long materialLuid = _luidsMap[materialId];
                        if (!_libraryDataPipeStandardMaterialMap.ContainsKey(materialLuid))
                        {
                            // For example, material "Steel" gives the standard name "[Steel]", and
                            // that name is stored under the material's id for XmlAddInstance.
                            string standardName = string.Format("[{0}]", material);
                            _libraryDataPipeStandardMaterialMap.Add(materialLuid, standardName);
                            w.WriteStartElement("pipestandard");
                            w.WriteAttributeString("name", standardName);
                            foreach (var classPair in standardPair.Value)
                            {
                                // Each class entry is keyed by nominal size, and its value holds
                                // the outer diameter at index 0 and the inner diameter at index 1.
                                // All three values are in feet and are converted to millimetres by
                                // XmlWritePipeClass.
                                double nominalSize = classPair.Key;
                                double od = (double)classPair.Value[0];
                                double id = (double)classPair.Value[1];
                                XmlWritePipeClass(w, nominalSize, od, id, materialLuid);
                            }
                            w.WriteEndElement();
                        }
                    }
                }
                w.WriteEndElement();
                DesignInfoUtils.PipeClassTable.Clear();
            }

            if (DesignInfoUtils.MetaDatasTable.Count > 0)
            {
                w.WriteStartElement("metadatas");
                foreach (var standardPair in DesignInfoUtils.MetaDatasTable)
                {
                }
                w.WriteEndElement();
                DesignInfoUtils.MetaDatasTable.Clear();
            }

            // Conceptual templates are written here, before categories and templates, so their ids
            // exist when nested or top-level conceptual instances look them up.
            if (_conceptualInstanceMap.Count > 0)
            {
                w.WriteStartElement("conceptuals");
                foreach (var pair in _conceptualInstanceMap)
                {
                    XmlWriteConceptual(w, pair.Key, pair.Value);
                }
                w.WriteEndElement();
            }

            // Each id is resolved in the host document first and then in the linked documents in
            // order, and the first match wins. An id found nowhere is skipped with no log entry,
            // and the templates that refer to it later log a missing category.
            if (_libraryDataCategoryIds.Count > 0)
            {
                w.WriteStartElement("categories");
                foreach (ElementId categoryId in _libraryDataCategoryIds)
                {
                    if (categoryId.Equals(LABELCATEGORY))
                    {
                        XmlAddPseudoCategory(w, LABELCATEGORYNAME);
                    }
                    else
                    {
                        Category cat = DesignInfoUtils.FindCategoryById(doc, categoryId);
                        if (cat == null && linkedDocs.Count > 0)
                        {
                            foreach (Document linkDoc in linkedDocs)
                            {
                                cat = DesignInfoUtils.FindCategoryById(linkDoc, categoryId);
                                if (cat != null)
                                {
                                    break;
                                }
                            }
                        }
                        if (cat != null)
                        {
                            // The path is built from the category up through its parents and then
                            // reversed to run from the root. For example, child C of parent P
                            // gives [P, C], so the parent is written or found first.
                            var path = new List<Category>();
                            path.Add(cat);
                            var current = cat;
                            while (current.Parent != null)
                            {
                                current = current.Parent;
                                path.Add(current);
                            }
                            path.Reverse();
                            XmlAddCategoryBranch(w, path);
                        }
                    }
                }
                w.WriteEndElement();
            }
            
            // The progress value uses ii before it is incremented, so with 4 templates it shows 0,
            // 25, 50 and 75, and WriteDbase sets 100 at the end.
            if (_templateInstanceMap.Count > 0)
            {
                int ii = 0;
                int totalCount = _templateInstanceMap.Count;
                float fTotalCount = totalCount;

                _fenraNexProgressBar.Message = string.Format("Writing database (library, {0} objects). Please wait...", totalCount);
                _fenraNexProgressBar.ProgressValue = 0;

                w.WriteStartElement("templates");
                foreach (KeyValuePair<string, List<DesignObjectInfo>> pair in _templateInstanceMap)
                {
                    // The first instance of each group is the reference whose geometry, category,
                    // box and connectors describe the template.
                    XmlWriteTemplate(w, pair.Key, pair.Value[0]);
                    _fenraNexProgressBar.ProgressValue = (int)((ii++ / fTotalCount) * 100.0f);
                    Application.DoEvents();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement(); // library

            if (_fenraNexProgressBar.CancelProcess)
            {
                throw new Exception("CANCEL");
            }
        }

        /// <summary>
        /// Writes the design as one root template with a new GUID and the next id, optionally adds
        /// the building and its areas, and then writes the instances of every template group
        /// followed by every conceptual group. It must run after XmlWriteLibrary, because instances
        /// look up template and poc ids from the library.
        /// </summary>
        private void XmlWriteDesign(Document doc, string designName, Settings settings, XmlWriter w)
        {
            string designGuid = Guid.NewGuid().ToString();

            w.WriteStartElement("design");

            w.WriteStartElement("template");
            w.WriteAttributeString("id", _luid.ToString());
            w.WriteAttributeString("guid", designGuid);
            w.WriteAttributeString("name", designName);
            // The design template is keyed by its GUID string, with no prefix.
            _luidsMap.Add(designGuid, _luid);
            _luid++;

            if (settings.ExportBuildingGrid)
            {
                XmlAddBuilding(doc, designName, w);
                XmlAddRoomsAndSpaces(doc, designName, w);
            }

            // The total counts every entry in both maps, nested ones included, and is shared with
            // XmlAddInstances through instanceCount so that progress runs on across the groups.
            float totalInstances = 0;
            foreach (var instancePair in _templateInstanceMap.Values)
            {
                totalInstances += instancePair.Count;
            }
            foreach (var conceptualInstancePair in _conceptualInstanceMap.Values)
            {
                totalInstances += conceptualInstancePair.Count;
            }

            int instanceCount = 0;

            _fenraNexProgressBar.Message = string.Format("Writing database (design, {0} objects). Please wait...", totalInstances);
            _fenraNexProgressBar.ProgressValue = 0;

            foreach (var instancePair in _templateInstanceMap)
            {
                XmlAddInstances<DesignObjectInfo>(w, instancePair.Value, ref instanceCount, totalInstances);
            }
            foreach (var conceptualInstancePair in _conceptualInstanceMap)
            {
                XmlAddInstances<ConceptualDesignObjectInfo>(w, conceptualInstancePair.Value, ref instanceCount, totalInstances);
            }

            w.WriteEndElement(); // template
            w.WriteEndElement(); // design
        }

        /// <summary>
        /// Writes an area for each room and then each space whose model bounding box exists and is
        /// not zero-sized. The area's position is the box's minimum corner and its dimension is max
        /// minus min, in metres with four decimals. For example, a box from (0,0,0) to (10,20,10)
        /// ft gives the dimension "3.048 6.096 3.048".
        /// </summary>
        private void XmlAddRoomsAndSpaces(Document doc, string designName, XmlWriter w)
        {
            var roomFilter = new RoomFilter();
            var roomCollector = new FilteredElementCollector(doc);
            List<Room> allRooms = roomCollector.WherePasses(roomFilter).ToElements().Cast<Room>().ToList();

            var spaceFilter = new SpaceFilter();
            var spaceCollector = new FilteredElementCollector(doc);
            List<Space> allSpaces = spaceCollector.WherePasses(spaceFilter).ToElements().Cast<Space>().ToList();

            // The collectors run even when the building grid is the only part wanted. An empty
            // model just returns here and uses no ids.
            if (allRooms.Count == 0 && allSpaces.Count == 0)
            {
                return;
            }

            foreach (var room in allRooms)
            {
                // A null view asks for the model bounding box, and a null result means the element
                // has no box, so it is skipped.
                BoundingBoxXYZ box = room.get_BoundingBox(null);
                if (box != null)
                {
                    XYZ min = box.Min;
                    XYZ dimm = box.Max - box.Min;
                    // A zero-size box is skipped and takes no id.
                    if (!dimm.IsAlmostEqualTo(XYZ.Zero))
                    {
                        string areaName = room.Name;
                        w.WriteStartElement("area");
                        w.WriteAttributeString("id", _luid.ToString());
                        w.WriteAttributeString("name", areaName);
                        w.WriteAttributeString("position", string.Format("{0:0.####} {1:0.####} {2:0.####}",
                            MathUtils.FeetToMeters(min.X), MathUtils.FeetToMeters(min.Y), MathUtils.FeetToMeters(min.Z)));
                        w.WriteAttributeString("dimension", string.Format("{0:0.####} {1:0.####} {2:0.####}",
                            MathUtils.FeetToMeters(dimm.X), MathUtils.FeetToMeters(dimm.Y), MathUtils.FeetToMeters(dimm.Z)));
                        // Keys are by name; a later room of the same name takes the key over.
                        _luidsMap[ROOMID + areaName] = _luid;
                        _luid++;
                        w.WriteEndElement();
                    }
                }
            }

            // Spaces are written the same way as rooms, but under SPACEID keys, so a room and a
            // space with the same name keep separate entries.
            foreach (var space in allSpaces)
            {
                BoundingBoxXYZ box = space.get_BoundingBox(null);
                if (box != null)
                {
                    XYZ min = box.Min;
                    XYZ dimm = box.Max - box.Min;
                    if (!dimm.IsAlmostEqualTo(XYZ.Zero))
                    {
                        string areaName = space.Name;
                        w.WriteStartElement("area");
                        w.WriteAttributeString("id", _luid.ToString());
                        w.WriteAttributeString("name", areaName);
                        w.WriteAttributeString("position", string.Format("{0:0.####} {1:0.####} {2:0.####}",
                            MathUtils.FeetToMeters(min.X), MathUtils.FeetToMeters(min.Y), MathUtils.FeetToMeters(min.Z)));
                        w.WriteAttributeString("dimension", string.Format("{0:0.####} {1:0.####} {2:0.####}",
                            MathUtils.FeetToMeters(dimm.X), MathUtils.FeetToMeters(dimm.Y), MathUtils.FeetToMeters(dimm.Z)));
                        _luidsMap[SPACEID + areaName] = _luid;
                        _luid++;
                        w.WriteEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the building only when DesignInfoUtils.GetLevelsGrids succeeds. The grids come in
        /// direction groups, and the first and last groups are the two axes. The origin is set by
        /// the lowest sorted grid of each axis at Z 0, and the box runs from 1 m below the origin
        /// on each axis to the last grids and the last level plus 1 m. Grid and level offsets are
        /// written relative to that origin.
        /// </summary>
        private void XmlAddBuilding(Document doc, string designName, XmlWriter w)
        {
            List<Level> levels;
            Dictionary<XYZ, List<Grid>> grids;
            bool ok = DesignInfoUtils.GetLevelsGrids(doc, out levels, out grids);
            if (ok)
            {
                string buildingName = designName;
                w.WriteStartElement("building");
                w.WriteAttributeString("id", _luid.ToString());
                w.WriteAttributeString("name", buildingName);

                // The group whose direction has the larger Y component holds lines that run along
                // Y, so their origins give X offsets and they become xGrids. For example, a first
                // key of (0,1,0) gives 1 and a last key of (1,0,0) gives 0, so the first group is
                // taken as xGrids.
                double firstDirectionY = grids.Keys.First().DotProduct(XYZ.BasisY);
                double lastDirectionY = grids.Keys.Last().DotProduct(XYZ.BasisY);

                List<Grid> xGrids;
                List<Grid> yGrids;
                if (Math.Abs(firstDirectionY) > Math.Abs(lastDirectionY))
                {
                    xGrids = grids.Values.First();
                    yGrids = grids.Values.Last();
                }
                else
                {
                    yGrids = grids.Values.First();
                    xGrids = grids.Values.Last();
                }
                // After sorting with the grid comparers, the first and last entries of each list
                // give the origin and the far edge of the box.
                xGrids.Sort(new DesignInfoUtils.GridXComparer());
                yGrids.Sort(new DesignInfoUtils.GridYComparer());

                Line xMinLine = xGrids[0].Curve as Line;
                Line yMinLine = yGrids[0].Curve as Line;
                Line xMaxLine = xGrids[xGrids.Count - 1].Curve as Line;
                Line yMaxLine = yGrids[yGrids.Count - 1].Curve as Line;

                var origin = new XYZ(xMinLine.Origin.X, yMinLine.Origin.Y, 0);

                // The 1 m padding is converted to feet, about 3.2808, because Revit coordinates
                // are in feet. minposition is therefore -1 m on every axis, relative to the
                // origin.
                double padding = MathUtils.MetersToFeet(1f);
                var bboxDimm = new XYZ(padding, padding, padding);
                var minBox = -bboxDimm;
                // For example, an origin of (10,5,0) ft, last grid origins at X 110 and Y 85, and
                // a last level at 30 ft give maxBox = (103.2808, 83.2808, 33.2808) ft before the
                // conversion to metres.
                var maxBox = new XYZ(xMaxLine.Origin.X, yMaxLine.Origin.Y, levels[levels.Count - 1].Elevation) + bboxDimm - origin;

                w.WriteAttributeString("position", string.Format("{0:0.####} {1:0.####} {2:0.####}",
                    MathUtils.FeetToMeters(origin.X), MathUtils.FeetToMeters(origin.Y), MathUtils.FeetToMeters(origin.Z)));

                w.WriteAttributeString("minposition", string.Format("{0:0.####} {1:0.####} {2:0.####}",
                    MathUtils.FeetToMeters(minBox.X), MathUtils.FeetToMeters(minBox.Y), MathUtils.FeetToMeters(minBox.Z)));

                w.WriteAttributeString("maxposition", string.Format("{0:0.####} {1:0.####} {2:0.####}",
                    MathUtils.FeetToMeters(maxBox.X), MathUtils.FeetToMeters(maxBox.Y), MathUtils.FeetToMeters(maxBox.Z)));

                // Offsets are measured from the origin along the matching axis, so the first grid
                // of each axis gets offset 0.
                w.WriteStartElement("xgrids");
                foreach (Grid grid in xGrids)
                {
                    w.WriteStartElement("grid");
                    w.WriteAttributeString("name", grid.Name);
                    w.WriteAttributeString("offset", string.Format("{0:0.####}",
                        MathUtils.FeetToMeters((grid.Curve as Line).Origin.X - origin.X)));
                    w.WriteEndElement(); // grid
                }
                w.WriteEndElement(); // xgrids

                w.WriteStartElement("ygrids");
                foreach (Grid grid in yGrids)
                {
                    w.WriteStartElement("grid");
                    w.WriteAttributeString("name", grid.Name);
                    w.WriteAttributeString("offset", string.Format("{0:0.####}",
                        MathUtils.FeetToMeters((grid.Curve as Line).Origin.Y - origin.Y)));
                    w.WriteEndElement(); // grid
                }
                w.WriteEndElement(); // ygrids

                // Levels are written as grid elements under levels, with an offset equal to their
                // elevation minus the origin's Z, which is 0.
                w.WriteStartElement("levels");
                foreach (Level level in levels)
                {
                    w.WriteStartElement("grid");
                    w.WriteAttributeString("name", level.Name);
                    w.WriteAttributeString("offset", string.Format("{0:0.####}",
                        MathUtils.FeetToMeters(level.Elevation - origin.Z)));
                    w.WriteEndElement(); // grid
                }
                w.WriteEndElement(); // levels

                // The building is keyed by the plain design name with no prefix, so Add would
                // throw if that name were already a key.
                _luidsMap.Add(buildingName, _luid);
                _luid++;
                w.WriteEndElement(); // building
            }
        }

        /// <summary>
        /// Writes one texture entry, using the name as the file, and keys it under TEXTUREID plus
        /// the name. Add would throw on a repeated name.
        /// </summary>
        private void XmlWriteTexture(XmlWriter w, string name)
        {
            w.WriteStartElement("texture");

            w.WriteAttributeString("id", _luid.ToString());
            w.WriteAttributeString("file", name);

            w.WriteEndElement();

            _luidsMap.Add(TEXTUREID + name, _luid);
            _luid++;
        }

        /// <summary>
        /// Geometry entries declare millimetre units. The key is GEOMETRYID plus the name, and the
        /// names are unique because CollectLibraryData adds each one once.
        /// </summary>
        private void XmlWriteGeometry(XmlWriter w, string name)
        {
            w.WriteStartElement("geometry");

            w.WriteAttributeString("id", _luid.ToString());
            w.WriteAttributeString("file", name);
            w.WriteAttributeString("unit", "mm");

            w.WriteEndElement();

            _luidsMap.Add(GEOMETRYID + name, _luid);
            _luid++;
        }

        /// <summary>
        /// Different utilities may share a Name, so later ones get a numbered suffix until the key
        /// is free. For example, a second "Water" becomes "Water[1]" and a third becomes
        /// "Water[2]". Lookups by UTILITYID plus Utility.Name elsewhere reach the entry that kept
        /// the plain name.
        /// </summary>
        private void XmlWriteUtility(XmlWriter w, MyUtility util)
        {
            string utilName = util.Name;
            string tempId = UTILITYID + utilName;
            int labelNumber = 0;
            while (_luidsMap.ContainsKey(tempId))
            {
                utilName = string.Format("{0}[{1}]", util.Name, ++labelNumber);
                tempId = UTILITYID + utilName;
            }

            w.WriteStartElement("utility");

            w.WriteAttributeString("id", _luid.ToString());
            w.WriteAttributeString("name", utilName);
            if (!string.IsNullOrEmpty(util.DisplayName))
            {
                w.WriteAttributeString("displayname", util.DisplayName);
            }

            w.WriteEndElement();

            _luidsMap.Add(tempId, _luid);
            _luid++;
        }

        /// <summary>
        /// Writes one size of a pipe standard. The sizes arrive in feet and are written in
        /// millimetres with up to two decimals. For example, a nominal size of 0.5 ft gives "152.4
        /// mm" and the class name "[152.4 mm]". No id is taken and no key is registered.
        /// </summary>
        private void XmlWritePipeClass(XmlWriter w, double nominalsize, double od, double id, long materialLuid)
        {
            string strNomSize = string.Format("{0:0.##} mm", MathUtils.FeetToMillimeters(nominalsize, 2));
            string className = string.Format("[{0}]", strNomSize);
            w.WriteStartElement("pipeclass");
            w.WriteAttributeString("name", className);
            w.WriteAttributeString("materialid", materialLuid.ToString());
            w.WriteAttributeString("nominalsize", strNomSize);
            w.WriteAttributeString("outerdiameter", string.Format("{0:0.##} mm", MathUtils.FeetToMillimeters(od, 2)));
            w.WriteAttributeString("innerdiameter", string.Format("{0:0.##} mm", MathUtils.FeetToMillimeters(id, 2)));
            w.WriteEndElement();
        }

        /// <summary>
        /// Materials are renamed with the same numbered-suffix scheme as utilities, for example
        /// "Steel[1]". Alpha and each colour channel are written with one decimal, and flexible is
        /// written as 1 or 0.
        /// </summary>
        private void XmlWriteMaterial(XmlWriter w, MyMaterial material)
        {
            string matName = material.Name;
            string tempId = MATERIALID + matName;
            int labelNumber = 0;
            while (_luidsMap.ContainsKey(tempId))
            {
                matName = string.Format("{0}[{1}]", material.Name, ++labelNumber);
                tempId = MATERIALID + matName;
            }

            w.WriteStartElement("material");

            w.WriteAttributeString("id", _luid.ToString());
            w.WriteAttributeString("name", matName);
            if (!string.IsNullOrEmpty(material.DisplayName))
            {
                w.WriteAttributeString("displayname", material.DisplayName);
            }
            w.WriteAttributeString("flexible", material.Flexible ? "1" : "0");
            w.WriteAttributeString("alpha", string.Format("{0:0.#}", material.Alpha));
            w.WriteAttributeString("color",
                string.Format("{0:0.#} {1:0.#} {2:0.#}",
                material.ColorRgb.X, material.ColorRgb.Y, material.ColorRgb.Z));

            w.WriteEndElement();

            _luidsMap.Add(tempId, _luid);
            _luid++;
        }

        /// <summary>
        /// Writes a conceptual template from its first instance: type codes, the ids of its
        /// associated materials, and a poc for each end connector in the template's local space.
        /// Its key is added with Add, and nested instances use ContainsKey to reuse it, so it must
        /// not already exist.
        /// </summary>
        private void XmlWriteConceptual(XmlWriter w, string name, List<ConceptualDesignObjectInfo> instances)
        {
            var info = instances[0];

            w.WriteStartElement("template");
            w.WriteAttributeString("id", _luid.ToString());
            w.WriteAttributeString("name", name);

            // The value -1 means that the attribute is left out. Union sets neither code, and any
            // other type keeps both at -1.
            int stretchType = -1;
            int traceableType = -1;

            // 0 - stretchable pipe, 1 - traceable pipe, 2 - 90 elbow, 3 - reducer, 4 - tee, 5 - adapter, 6 - cap, 7 - flex connector, 8 - cross
            switch (info.ConceptualType)
            {
                case ConceptualType.Pipe:
                    {
                        stretchType = 0;
                        traceableType = 1;
                        break;
                    }
                case ConceptualType.Flex:
                    {
                        stretchType = 3;
                        traceableType = 7;
                        break;
                    }
                case ConceptualType.Cable:
                    {
                        stretchType = 4;
                        traceableType = 7;
                        break;
                    }
                case ConceptualType.Adapter:
                    {
                        traceableType = 5;
                        break;
                    }
                case ConceptualType.Cap:
                    {
                        traceableType = 6;
                        break;
                    }
                case ConceptualType.Cross:
                    {
                        traceableType = 8;
                        break;
                    }
                case ConceptualType.Elbow:
                    {
                        traceableType = 2;
                        break;
                    }
                case ConceptualType.Reducer:
                    {
                        traceableType = 3;
                        break;
                    }
                case ConceptualType.Tee:
                    {
                        traceableType = 4;
                        break;
                    }
                case ConceptualType.Union:
                    {
                        break;
                    }
            }

            if (stretchType != -1)
            {
                w.WriteAttributeString("stretchtype", stretchType.ToString());
            }
            if (traceableType != -1)
            {
                w.WriteAttributeString("traceabletype", traceableType.ToString());
            }

            // The material ids are joined with spaces, and Trim drops the trailing space. For
            // example, ids 12 and 15 give "12 15".
            string materialIds = string.Empty;

            var materials = DesignInfoUtils.CollectConceptualMaterials(instances);
            foreach (var material in materials)
            {
                long luid = -1;
                // A material that was not written makes the dictionary indexer throw, and the
                // catch logs it and leaves it out of the list.
                try
                {
                    luid = _luidsMap[MATERIALID + material.Name];
                    materialIds = materialIds + luid.ToString() + " ";
                }
                catch
                {
                    _logInfo.AppendLine(string.Format("{2}\tmissing material {0} for conceptual {1}", material.ToString(), DesignInfoUtils.ElementDescription(info.Element), _luid));
                }
            }

            materialIds = materialIds.Trim();
            if (!string.IsNullOrEmpty(materialIds))
                w.WriteAttributeString("associatedmaterials", materialIds);

            // The template's key is registered after its own id is written and before its pocs, so
            // with a template id of 40 its two pocs get 41 and 42.
            _luidsMap.Add(CONCEPTUALID + name, _luid);
            _luid++;

            // The inverse of the reference instance's transform maps model coordinates into the
            // template's local frame.
            var transform = info.InstanceTransform.Inverse;
            if (info.EndConnectors.Count > 0)
            {
                w.WriteStartElement("pocs");
                for (int pocIndex = 0; pocIndex < info.EndConnectors.Count; pocIndex++)
                {
                    ConnectorInfo connInfo = info.EndConnectors[pocIndex];

                    w.WriteStartElement("poc");
                    w.WriteAttributeString("id", _luid.ToString());
                    w.WriteAttributeString("nominalsize", connInfo.NominalSize);

                    // A NaN diameter marks a connector that is not round, so width and height are
                    // written instead.
                    if (double.IsNaN(connInfo.DiameterInMeters))
                    {
                        w.WriteAttributeString("width", string.Format("{0:0.####}", connInfo.WidthInMeters));
                        w.WriteAttributeString("height", string.Format("{0:0.####}", connInfo.HeightInMeters));
                    }
                    else
                    {
                        w.WriteAttributeString("diameter", string.Format("{0:0.####}", connInfo.DiameterInMeters));
                    }

                    var localXYZ = transform.OfPoint(connInfo.Connector.Origin);
                    w.WriteAttributeString("position", string.Format("{0:0.####} {1:0.####} {2:0.####}",
                        MathUtils.FeetToMeters(localXYZ.X),
                        MathUtils.FeetToMeters(localXYZ.Y),
                        MathUtils.FeetToMeters(localXYZ.Z)));

                    // The connector's BasisZ gives its facing direction. It is mapped into local
                    // space, normalized and written with five decimals.
                    var localDirectionXYZ = transform.OfVector(connInfo.Connector.CoordinateSystem.BasisZ).Normalize();
                    w.WriteAttributeString("direction",
                    string.Format("{0:0.#####} {1:0.#####} {2:0.#####}",
                        localDirectionXYZ.X, localDirectionXYZ.Y, localDirectionXYZ.Z));

                    w.WriteEndElement();

                    // The poc key uses the reference instance's UniqueId, and XmlAddInstancePoc
                    // builds the same key from the group's first instance to find templatepocid.
                    _luidsMap.Add(string.Format("{0}{1}{2}", TPOCID, pocIndex, info.UniqueId), _luid);
                    _luid++;
                }
                w.WriteEndElement();
            }

            w.WriteEndElement();
        }

        /// <summary>
        /// Writes one template from its first instance. The TEMPLATEID and TPOCID keys may already
        /// exist because WriteNestedInstances reserves luids for nested templates and their pocs
        /// before their own template is written.
        /// </summary>
        private void XmlWriteTemplate(XmlWriter w, string name, DesignObjectInfo info)
        {
            // The template's id may already have been reserved by WriteNestedInstances, when
            // another template containing this one was written first. Otherwise the next id is
            // taken here.
            string tempId = TEMPLATEID + name;
            long luid;
            if (_luidsMap.ContainsKey(tempId))
            {
                luid = _luidsMap[tempId];
            }
            else
            {
                luid = _luid;
                _luidsMap.Add(tempId, _luid);
                _luid++;
            }

            w.WriteStartElement("template");
            w.WriteAttributeString("id", luid.ToString());
            w.WriteAttributeString("guid", Utils.GuidFromString(name).ToString());
            w.WriteAttributeString("name", name);

            // componenttype is 1 for components and 0 otherwise. nestedcomponent is 1 when the
            // reference instance has a parent.
            int componentType = info.IsComponent ? 1 : 0;
            w.WriteAttributeString("componenttype", componentType.ToString());
            w.WriteAttributeString("nestedcomponent", info.ParentId != null ? "1" : "0");

            // The geometry id is looked up from the key that XmlWriteGeometry added. A miss is
            // logged and the attribute is left out.
            if (!string.IsNullOrEmpty(info.GeometryName))
            {
                try
                {
                    w.WriteAttributeString("geometryid", _luidsMap[GEOMETRYID + info.GeometryName].ToString());
                }
                catch
                {
                    _logInfo.AppendLine(string.Format("missing template geometry {0} for {1}", info.GeometryName, DesignInfoUtils.ElementDescription(info.Element), luid));
                }
            }

            // A label template points to the pseudo-category, and any other template uses
            // CategoryKey. The lookup succeeds only when CategoryKey equals the concatenated
            // category names from the root, as XmlAddCategoryBranch builds them.
            if (info.LabelTextSize != null)
            {
                try
                {
                    w.WriteAttributeString("categoryids", _luidsMap[CATEGORYID + LABELCATEGORYNAME].ToString());
                }
                catch
                {
                    _logInfo.AppendLine(string.Format("missing category {0} for {1}", LABELCATEGORYNAME, DesignInfoUtils.ElementDescription(info.Element), luid));
                }
            }
            else if (info.CategoryKey != null)
            {
                try
                {
                    w.WriteAttributeString("categoryids", _luidsMap[CATEGORYID + info.CategoryKey].ToString());
                }
                catch
                {
                    _logInfo.AppendLine(string.Format("missing category {0} for {1}", info.CategoryKey, DesignInfoUtils.ElementDescription(info.Element), luid));
                }
            }

            if (info.LabelTextSize != null)
            {
                try
                {
                    w.WriteAttributeString("labelsize", string.Format("{0:0.##}", info.LabelTextSize.Value));
                }
                catch
                {
                    _logInfo.AppendLine(string.Format("missing template geometry {0} for {1}", info.GeometryName, DesignInfoUtils.ElementDescription(info.Element), luid));
                }
            }

            // The bounding box corners are mapped into local space and written as min xyz then max
            // xyz in metres, as the BoxVisual prop.
            var transform = info.InstanceTransform.Inverse;
            var box = info.Box;
            if (box != null)
            {
                var min = transform.OfPoint(box.Min);
                var max = transform.OfPoint(box.Max);

                w.WriteStartElement("prop");
                w.WriteAttributeString("name", "BoxVisual");
                w.WriteAttributeString("value", string.Format("{0:0.####} {1:0.####} {2:0.####} {3:0.####} {4:0.####} {5:0.####}",
                    MathUtils.FeetToMeters(min.X), MathUtils.FeetToMeters(min.Y), MathUtils.FeetToMeters(min.Z),
                    MathUtils.FeetToMeters(max.X), MathUtils.FeetToMeters(max.Y), MathUtils.FeetToMeters(max.Z)));
                w.WriteEndElement(); // prop
            }

            // With MergeAssembly, the instances nested in this element are written inside the
            // template element, before its pocs.
            if (ExportOptions.MergeAssembly)
            {
                WriteNestedInstances(w, info);
            }

            // W0086894: written poc for all end connectors (even unconnected ones), since ahu branches require well-ordered poc
            if (info.EndConnectors.Count > 0)
            {
                w.WriteStartElement("pocs");

                // W0086480: formerly used GetAllMepElements, but this method iterate through Transaction's many times and is extremely slow in large model. Instead use Connectors
                List<int> systemTypeIds = DesignInfoUtils.GetConnectorMepSystems(info);

                // The poc's id is reused if WriteNestedInstances reserved it, and is taken fresh
                // otherwise, so instances that were written earlier keep pointing at the right
                // template poc.
                for (int pocIndex = 0; pocIndex < info.EndConnectors.Count; pocIndex++)
                {
                    ConnectorInfo connInfo = info.EndConnectors[pocIndex];
                    string pocId = string.Format("{0}{1}{2}", TPOCID, pocIndex, info.UniqueId);
                    long pocLuid;
                    if (_luidsMap.ContainsKey(pocId))
                    {
                        pocLuid = _luidsMap[pocId];
                    }
                    else
                    {
                        pocLuid = _luid;
                        _luidsMap.Add(pocId, _luid);
                        _luid++;
                    }

                    w.WriteStartElement("poc");
                    w.WriteAttributeString("id", pocLuid.ToString());
                    XmlAddPocAttributes(w, pocLuid, pocIndex, systemTypeIds, info, transform, connInfo);
                    w.WriteEndElement(); // poc
                }
                w.WriteEndElement(); // pocs
            }

            w.WriteEndElement(); // template
        }

        /// <summary>
        /// For each template group, it finds the first instance whose ParentId is this element's id
        /// and writes it inside the current template with the group's first instance as reference,
        /// so at most one nested instance is written for each group. Ids for the group's template
        /// and its pocs are reserved here when they are not yet in _luidsMap. Only
        /// _templateInstanceMap is scanned.
        /// </summary>
        private void WriteNestedInstances(XmlWriter w, DesignObjectInfo info)
        {
            foreach (KeyValuePair<string, List<DesignObjectInfo>> pair in _templateInstanceMap)
            {
                DesignObjectInfo nestedInfo = null;
                foreach (DesignObjectInfo dObjInfo in pair.Value)
                {
                    if (dObjInfo.ParentId == info.ElementId)
                    {
                        nestedInfo = dObjInfo;
                        break;
                    }
                }
                if (nestedInfo != null)
                {
                    bool conceptual = false;
                    // luid stays -1 if no id could be found or reserved, and XmlAddInstance then
                    // writes a templateid of -1.
                    long luid = -1;
                    if (nestedInfo is ConceptualDesignObjectInfo)
                    {
                        try
                        {
                            string tempId = CONCEPTUALID + nestedInfo.TemplateName;
                            if (_luidsMap.ContainsKey(tempId))
                            {
                                luid = _luidsMap[tempId];
                            }
                            else
                            {
                                luid = _luid;
                                _luidsMap.Add(tempId, _luid);
                                _luid++;
                            }
                        }
                        catch
                        {
                            _logInfo.AppendLine(string.Format("{2}\tmissing conceptual template {0} for {1}", nestedInfo.TemplateName, DesignInfoUtils.ElementDescription(nestedInfo.Element), _luid));
                        }
                        conceptual = true;
                    }
                    else
                    {
                        try
                        {
                            string tempId = TEMPLATEID + nestedInfo.TemplateName;
                            if (_luidsMap.ContainsKey(tempId))
                            {
                                luid = _luidsMap[tempId];
                            }
                            else
                            {
                                luid = _luid;
                                _luidsMap.Add(tempId, _luid);
                                _luid++;
                                // The template's pocs are reserved with it, so the instance pocs
                                // below find them; XmlWriteTemplate reuses these keys too.
                                for (int pocIndex = 0; pocIndex < pair.Value[0].EndConnectors.Count; pocIndex++)
                                {
                                    // The reserved poc ids follow the template's id, for example
                                    // template 50 and pocs 51 and 52, and they use the same TPOCID
                                    // key that XmlWriteTemplate checks later.
                                    _luidsMap.Add(string.Format("{0}{1}{2}", TPOCID, pocIndex, pair.Value[0].UniqueId), _luid);
                                    _luid++;
                                }
                            }
                        }
                        catch
                        {
                            _logInfo.AppendLine(string.Format("{2}\tmissing template {0} for {1}", nestedInfo.TemplateName, DesignInfoUtils.ElementDescription(nestedInfo.Element), _luid));
                        }
                    }
                    // The group's first instance describes the template, as in XmlAddInstances,
                    // so its pocs are the template pocs.
                    XmlAddInstance(w, pair.Value[0], conceptual, luid, nestedInfo, info);
                }
            }
        }

        /// <summary>
        /// Writes the full attribute set of a poc. It is used for template pocs and for
        /// instance-connector pocs. The luid argument is used only in log lines, because the caller
        /// has already written the id.
        /// </summary>
        private void XmlAddPocAttributes(XmlWriter w, long luid, int pocIndex, List<int> systemTypeIds, DesignObjectInfo info,
            Transform toLocalSpace, ConnectorInfo connInfo)
        {
            w.WriteAttributeString("nominalsize", connInfo.NominalSize);

            if (double.IsNaN(connInfo.DiameterInMeters))
            {
                w.WriteAttributeString("width", string.Format("{0:0.####}", connInfo.WidthInMeters));
                w.WriteAttributeString("height", string.Format("{0:0.####}", connInfo.HeightInMeters));
            }
            else
            {
                w.WriteAttributeString("diameter", string.Format("{0:0.####}", connInfo.DiameterInMeters));
            }

            if (connInfo.Material != null)
            {
                try
                {
                    w.WriteAttributeString("materialid", _luidsMap[MATERIALID + connInfo.Material.Name].ToString());
                }
                catch
                {
                    _logInfo.AppendLine(string.Format("{2}\tmissing material {0} for {1}", connInfo.Material.Name, DesignInfoUtils.ElementDescription(info.Element), luid));
                }
            }

            if (connInfo.Utility != null)
            {
                try
                {
                    w.WriteAttributeString("utilityid", _luidsMap[UTILITYID + connInfo.Utility.Name].ToString());
                }
                catch
                {
                    _logInfo.AppendLine(string.Format("{2}\tmissing utility {0} for {1}", connInfo.Utility.Name, DesignInfoUtils.ElementDescription(info.Element), luid));
                }
            }

            // Flow direction is written only for HVAC and piping connectors, and directions other
            // than In and Out write nothing. supplyuse is added only for non-components: In gives
            // "use" and Out gives "supply".
            if (connInfo.Connector.Domain == Domain.DomainHvac || connInfo.Connector.Domain == Domain.DomainPiping)
            {
                switch (connInfo.Connector.Direction)
                {
                    case FlowDirectionType.In:
                        {
                            w.WriteAttributeString("inout", "in");
                            if (!info.IsComponent) w.WriteAttributeString("supplyuse", "use");
                            break;
                        }
                    case FlowDirectionType.Out:
                        {
                            w.WriteAttributeString("inout", "out");
                            if (!info.IsComponent) w.WriteAttributeString("supplyuse", "supply");
                            break;
                        }
                }
            }

            // A non-component takes its 1-based poc index as the flow group, so its third poc gets
            // 3. A component uses the 1-based position of the connector's system filter id in
            // systemTypeIds, and an id that is not found becomes 999 and is written as 1000.
            if (!info.IsComponent)
            {
                w.WriteAttributeString("flowgroup", (pocIndex + 1).ToString());
            }
            else
            {
                int systemTypeId = DesignInfoUtils.GetConnectorSystemFilterId(connInfo.Connector);
                int systemId = systemTypeIds.IndexOf(systemTypeId);
                if (systemId == -1)
                {
                    systemId = 999;
                }
                w.WriteAttributeString("flowgroup", (systemId + 1).ToString());
            }

            XYZ local;
            XYZ lDir;

            // An End connector, or one that is not connected, uses its own origin and BasisZ. Any
            // other connector uses its partner's origin and reversed BasisZ, so the poc sits at
            // the partner and faces it.
            if (connInfo.Connector.ConnectorType == ConnectorType.End || connInfo.ConnectedTo == null)
            {
                local = toLocalSpace.OfPoint(connInfo.Connector.Origin);
                lDir = toLocalSpace.OfVector(connInfo.Connector.CoordinateSystem.BasisZ).Normalize();
            }
            else
            {
                local = toLocalSpace.OfPoint(connInfo.ConnectedTo.Origin);
                lDir = toLocalSpace.OfVector(-connInfo.ConnectedTo.CoordinateSystem.BasisZ).Normalize();
            }

            w.WriteAttributeString("position", string.Format("{0:0.####} {1:0.####} {2:0.####}",
                MathUtils.FeetToMeters(local.X), MathUtils.FeetToMeters(local.Y), MathUtils.FeetToMeters(local.Z)));

            w.WriteAttributeString("direction",
                string.Format("{0:0.#####} {1:0.#####} {2:0.#####}",
                lDir.X, lDir.Y, lDir.Z));
        
            // The name attribute takes Connector.Description, but only when ExportPoc is on and
            // the connector has an InstanceDisplayName.
            if (ExportOptions.ExportPoc && !string.IsNullOrEmpty(connInfo.InstanceDisplayName))
            {
                w.WriteAttributeString("name", connInfo.Connector.Description);
            }
        }

        /// <summary>
        /// Writes one group of instances against the template id of its first entry. A missing
        /// template is logged and -1 is written. Only instances without a parent are written here,
        /// and nested ones are written by WriteNestedInstances. The cancel flag is checked before
        /// each instance.
        /// </summary>
        private void XmlAddInstances<T>(XmlWriter w, List<T> instances, ref int instanceCount, float totalInstances) where T : DesignObjectInfo
        {
            DesignObjectInfo refInfo = instances[0];
            bool conceptual = false;
            long templateId = -1;
            if (refInfo is ConceptualDesignObjectInfo)
            {
                try
                {
                    templateId = _luidsMap[CONCEPTUALID + refInfo.TemplateName];
                }
                catch
                {
                    _logInfo.AppendLine(string.Format("{2}\tmissing conceptual template {0} for {1}", refInfo.TemplateName, DesignInfoUtils.ElementDescription(refInfo.Element), _luid));
                }
                conceptual = true;
            }
            else
            {
                try
                {
                    templateId = _luidsMap[TEMPLATEID + refInfo.TemplateName];
                }
                catch
                {
                    _logInfo.AppendLine(string.Format("{2}\tmissing template {0} for {1}", refInfo.TemplateName, DesignInfoUtils.ElementDescription(refInfo.Element), _luid));
                }
            }
            foreach (DesignObjectInfo info in instances)
            {
                if (_fenraNexProgressBar.CancelProcess)
                {
                    throw new Exception("CANCEL");
                }
                if (info.ParentId == null)
                {
                    XmlAddInstance(w, refInfo, conceptual, templateId, info, null);

                    // instanceCount is shared across groups by ref. For example, with a total of
                    // 200, the 50th instance writes (49/200)*100 = 24.
                    _fenraNexProgressBar.ProgressValue = (int)((instanceCount++ / totalInstances) * 100.0f);
                    Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// The instance takes the current _luid, which is incremented after the group attributes.
        /// Its pocs then take the following ids, for example instance 100 with pocs 101 and 102.
        /// When parentInfo is given, the position and rotation are relative to the parent.
        /// </summary>
        private void XmlAddInstance(XmlWriter w, DesignObjectInfo referenceInfo, bool isConceptual, long templateId, DesignObjectInfo info, DesignObjectInfo parentInfo = null)
        {
            w.WriteStartElement("instance");
            // An instance without a name gets an empty name attribute, so the attribute is present
            // on every instance.
            w.WriteAttributeString("name", string.IsNullOrEmpty(info.InstanceName) ? string.Empty : info.InstanceName);
            w.WriteAttributeString("id", _luid.ToString());
            w.WriteAttributeString("templateid", templateId.ToString());

            string stretchPoints = string.Empty;
            if (isConceptual)
            {
                var conInfo = info as ConceptualDesignObjectInfo;
                // The length of a conceptual pipe is the distance between its first two end
                // connectors in metres. For example, ends 10 ft apart give "3.048".
                if (conInfo.ConceptualType == ConceptualType.Pipe)
                {
                    double stretchLength = conInfo.EndConnectors[0].Connector.Origin.DistanceTo(conInfo.EndConnectors[1].Connector.Origin);
                    w.WriteAttributeString("length", string.Format("{0:0.####}", MathUtils.FeetToMeters(stretchLength)));
                }
                else if (conInfo.ConceptualType == ConceptualType.Flex || conInfo.ConceptualType == ConceptualType.Cable)
                {
                    // FlexPoints holds six numbers for each point: a position in metres and a
                    // direction. The first and last points come from the end connectors with their
                    // BasisZ. The interior points come from the flex element's Points with the
                    // direction 0 0 0.
                    var pos = info.EndConnectors[0].Connector.Origin;
                    var dir = info.EndConnectors[0].Connector.CoordinateSystem.BasisZ.Normalize();

                    stretchPoints += string.Format("{0:0.####} {1:0.####} {2:0.####} {3:0.#####} {4:0.#####} {5:0.#####} ",
                        MathUtils.FeetToMeters(pos.X), MathUtils.FeetToMeters(pos.Y), MathUtils.FeetToMeters(pos.Z),
                        dir.X, dir.Y, dir.Z);

                    IList<XYZ> points = null;
                    if (conInfo.Element is FlexDuct)
                        points = (conInfo.Element as FlexDuct).Points;
                    else if (conInfo.Element is FlexPipe)
                        points = (conInfo.Element as FlexPipe).Points;

                    if (points != null && points.Count > 1)
                    {
                        // The first and last entries of Points are dropped because the end
                        // connectors already supply those two ends.
                        points.RemoveAt(0);
                        points.RemoveAt(points.Count - 1);
                        foreach (XYZ item in points)
                        {
                            stretchPoints += string.Format("{0:0.####} {1:0.####} {2:0.####} 0 0 0 ",
                                MathUtils.FeetToMeters(item.X), MathUtils.FeetToMeters(item.Y), MathUtils.FeetToMeters(item.Z));
                        }
                    }

                    pos = info.EndConnectors[1].Connector.Origin;
                    dir = info.EndConnectors[1].Connector.CoordinateSystem.BasisZ.Normalize();

                    stretchPoints += string.Format("{0:0.####} {1:0.####} {2:0.####} {3:0.#####} {4:0.#####} {5:0.#####} ",
                        MathUtils.FeetToMeters(pos.X), MathUtils.FeetToMeters(pos.Y), MathUtils.FeetToMeters(pos.Z),
                        dir.X, dir.Y, dir.Z);

                    stretchPoints = stretchPoints.Trim();
                }
            }

            // For a nested instance, the parent's inverse is applied first, so the transform is
            // expressed in the parent template's local frame.
            var transform = info.InstanceTransform;
            if (parentInfo != null)
            {
                transform = parentInfo.InstanceTransform.Inverse.Multiply(transform);
            }

            XYZ pos1 = transform.Origin;
            XYZ euler = MathUtils.ExtractEuler(transform);

            w.WriteAttributeString("position", string.Format("{0:0.####} {1:0.####} {2:0.####}", MathUtils.FeetToMeters(pos1.X), MathUtils.FeetToMeters(pos1.Y), MathUtils.FeetToMeters(pos1.Z)));
            w.WriteAttributeString("rotation", string.Format("{0:0.####} {1:0.####} {2:0.####}", euler.X, euler.Y, euler.Z));

            // Group names are joined with "#". Group type names come first, then groups prefixed
            // with "General ", and an unnamed group becomes "NoName". For example, the type name
            // "A" and one unnamed group give "A#General NoName".
            string groups = string.Empty;
            // W0078860 Tekla Export - With Elements in Groups
            // Changed to use GroupTypeNames along with Groups
            if (info.GroupTypeNames != null)
            {
                foreach (var groupName in info.GroupTypeNames)
                {
                    if (!string.IsNullOrEmpty(groups)) groups += "#";
                    groups += groupName;
                }
            }

            if (info.Groups != null)
            {
                foreach (var group in info.Groups)
                {
                    string groupName = group.Name;
                    if (string.IsNullOrEmpty(groupName))
                    {
                        groupName = "NoName";
                    }

                    if (!string.IsNullOrEmpty(groups)) groups += "#";
                    groups += "General " + groupName;
                }
            }

            if (!string.IsNullOrEmpty(groups)) w.WriteAttributeString("groups", groups);

            // The end connectors' material ids are collected without duplicates, and each one that
            // has a pipe standard adds its name. For example, the result could be
            // "[Steel]#[Copper]".
            if (info.EndConnectors.Count > 0)
            {
                HashSet<long> materialIdSet = new HashSet<long>();
                for (int i = 0; i < info.EndConnectors.Count; i++)
                {
                    if (info.EndConnectors[i].Material != null)
                    {
                        long materialLuid = _luidsMap[MATERIALID + info.EndConnectors[i].Material.Name];
                        materialIdSet.Add(materialLuid);
                    }
                }

                if (materialIdSet.Count > 0)
                {
                    List<string> pipeClassStandardNames = new List<string>();
                    foreach (long materialLuid in materialIdSet)
                    {
                        if (_libraryDataPipeStandardMaterialMap.ContainsKey(materialLuid))
                        {
                            pipeClassStandardNames.Add(_libraryDataPipeStandardMaterialMap[materialLuid]);
                        }
                    }

                    if (pipeClassStandardNames.Count > 0)
                    {
                        w.WriteAttributeString("pipeclassstandards", string.Join("#", pipeClassStandardNames.ToArray()));
                    }
                }
            }

            // The instance's id is used up here, before its meta, props and pocs are written, so
            // the pocs take the ids that follow it.
            _luid++;

            if (ExportOptions.ExportElementIds)
            {
                w.WriteStartElement("meta");
                w.WriteAttributeString("name", "Element ID");
                w.WriteAttributeString("value", info.ElementId.ToString());
                w.WriteEndElement();
            }

            if (info.MetaDatas != null)
            {
                foreach (var metaData in info.MetaDatas)
                {
                    w.WriteStartElement("meta");
                    w.WriteAttributeString("name", metaData.Key);
                    w.WriteAttributeString("value", metaData.Value);
                    w.WriteEndElement();
                }
            }
            
            if (!string.IsNullOrEmpty(stretchPoints))
            {
                w.WriteStartElement("prop");
                w.WriteAttributeString("name", "FlexPoints");
                w.WriteAttributeString("value", stretchPoints);
                w.WriteEndElement();
            }

            // End connectors are written as pocs that point back to the template's pocs, and
            // instance connectors are written with full attributes. Both use the reference's
            // system list and the instance's inverse transform for local coordinates.
            if (info.EndConnectors.Count > 0 || info.InstanceConnectors.Count > 0)
            {
                List<int> systemTypeIds = DesignInfoUtils.GetConnectorMepSystems(referenceInfo);
                Transform toLocalSpace = transform.Inverse;

                w.WriteStartElement("pocs");
                for (int pocIndex = 0; pocIndex < info.EndConnectors.Count; pocIndex++)
                {
                    XmlAddInstancePoc(w, true, referenceInfo, info, systemTypeIds, toLocalSpace, pocIndex, info.EndConnectors[pocIndex]);
                }
                for (int pocIndex = 0; pocIndex < info.InstanceConnectors.Count; pocIndex++)
                {
                    XmlAddInstancePoc(w, false, referenceInfo, info, systemTypeIds, toLocalSpace, pocIndex, info.InstanceConnectors[pocIndex]);
                }
                w.WriteEndElement();
            }

            w.WriteEndElement(); // instance
        }

        /// <summary>
        /// Writes one instance poc under the current _luid and then registers it under an IPOCID or
        /// SDPOCID key. A connection is written only if the partner poc's key already exists, so a
        /// link between two pocs appears on whichever poc is written second. For example, if A is
        /// written before B, only B gets connectedtoid.
        /// </summary>
        private void XmlAddInstancePoc(XmlWriter w, bool isInstancedPoc, DesignObjectInfo referenceInfo, DesignObjectInfo info, List<int> systemTypeIds, Transform toLocalSpace, int pocIndex, ConnectorInfo connInfo)
        {
            w.WriteStartElement("poc");
            w.WriteAttributeString("id", _luid.ToString());

            string templateKey = string.Format("{0}{1}{2}", TPOCID, pocIndex, referenceInfo.UniqueId);

            string key;
            if (isInstancedPoc)
            {
                long templatePocLuid = -1;
                try
                {
                    // The template poc key uses the reference's UniqueId. A miss is logged and
                    // templatepocid is written as -1.
                    templatePocLuid = _luidsMap[templateKey];
                }
                catch
                {
                    _logInfo.AppendLine(string.Format("{2}\tmissing template poc id {0} for {1}", templateKey, DesignInfoUtils.ElementDescription(info.Element), _luid));
                }

                w.WriteAttributeString("templatepocid", templatePocLuid.ToString());

                // When pipes or ducts are drawn rotated 90 degrees, V inOut gets exported as 0, OPP-4673
                if (connInfo.Connector.Domain == Domain.DomainHvac || connInfo.Connector.Domain == Domain.DomainPiping)
                {
                    // Flow direction is written only when it differs from the template poc at the
                    // same index. This relies on the reference having at least as many end
                    // connectors as this instance.
                    if (referenceInfo.EndConnectors[pocIndex].Connector.Direction != connInfo.Connector.Direction)
                    {
                        switch (connInfo.Connector.Direction)
                        {
                            case FlowDirectionType.In:
                                {
                                    w.WriteAttributeString("inout", "in");
                                    break;
                                }
                            case FlowDirectionType.Out:
                                {
                                    w.WriteAttributeString("inout", "out");
                                    break;
                                }
                        }
                    }
                }

                if (connInfo.Material != null)
                {
                    try
                    {
                        w.WriteAttributeString("materialid", _luidsMap[MATERIALID + connInfo.Material.Name].ToString());
                    }
                    catch
                    {
                        _logInfo.AppendLine(string.Format("{2}\tmissing material {0} for {1}", connInfo.Material.Name, DesignInfoUtils.ElementDescription(info.Element), templatePocLuid));
                    }
                }

                if (ExportOptions.ExportPoc && !string.IsNullOrEmpty(connInfo.InstanceDisplayName))
                {
                    w.WriteAttributeString("displayname", connInfo.InstanceDisplayName);
                }

            }
            else
            {
                XmlAddPocAttributes(w, _luid, pocIndex, systemTypeIds, info, toLocalSpace, connInfo);
            }

            if (connInfo.ConnectedTo != null)
            {
                // GetPocIndex is given the partner connector first and this poc's connector
                // second, and finds which end connector of the partner's element this link uses.
                int connectedPocIndex = GetPocIndex(connInfo.ConnectedTo, connInfo.Connector);
                if (connectedPocIndex != -1)
                {
                    // The partner may have been written as an end-connector poc or as an
                    // instance-connector poc, so both keys are tried, IPOCID first.
                    string keyIndex = string.Format("{0}{1}{2}", IPOCID, connectedPocIndex, connInfo.ConnectedTo.Owner.UniqueId);
                    string sdKeyIndex = string.Format("{0}{1}{2}", SDPOCID, connectedPocIndex, connInfo.ConnectedTo.Owner.UniqueId);
                    long luid;
                    if (_luidsMap.TryGetValue(keyIndex, out luid))
                    {
                        w.WriteAttributeString("connectedtoid", luid.ToString());
                    }
                    else if (_luidsMap.TryGetValue(sdKeyIndex, out luid))
                    {
                        w.WriteAttributeString("connectedtoid", luid.ToString());
                    }
                }
            }

            w.WriteEndElement(); // poc

            if (isInstancedPoc)
            {
                key = string.Format("{0}{1}{2}", IPOCID, pocIndex, info.UniqueId);
            }
            else
            {
                key = string.Format("{0}{1}{2}", SDPOCID, pocIndex, info.UniqueId);
            }

            // The key is added after the element is closed. A second poc with the same index and
            // owner UniqueId and the same kind would make Add throw.
            _luidsMap.Add(key, _luid);
            _luid++;
        }

        /// <summary>
        /// Writes each category on the path that is not yet registered, keyed by the names
        /// concatenated from the root without a separator. For example, [Pipes, Fittings] registers
        /// CATEGORYID plus "Pipes" and CATEGORYID plus "PipesFittings", and a later path through
        /// "Pipes" reuses the first.
        /// </summary>
        private void XmlAddCategoryBranch(XmlWriter w, List<Category> categoryPath)
        {
            string partialPath = string.Empty;
            // parentCatLuid follows the path, so a new child gets the id of its parent, whether
            // that was written now or earlier, or 0 at the root.
            long parentCatLuid = 0;
            for (int i = 0; i < categoryPath.Count; i++)
            {
                var cat = categoryPath[i];
                partialPath = partialPath + cat.Name;
                if (!_luidsMap.ContainsKey(CATEGORYID + partialPath))
                {
                    w.WriteStartElement("category");
                    w.WriteAttributeString("id", _luid.ToString());
                    w.WriteAttributeString("name", cat.Name);
                    w.WriteAttributeString("parentid", parentCatLuid.ToString());
                    w.WriteEndElement();

                    parentCatLuid = _luid;
                    _luidsMap.Add(CATEGORYID + partialPath, _luid);
                    _luid++;
                }
                else
                {
                    parentCatLuid = _luidsMap[CATEGORYID + partialPath];
                }
            }
        }

        /// <summary>
        /// Writes a category once under its own name, with parent 0 unless another is given, and
        /// registers it so XmlWriteTemplate can find it by CATEGORYID plus the name.
        /// </summary>
        private void XmlAddPseudoCategory(XmlWriter w, string catName, int parentCatLuid = 0)
        {
            if (!_luidsMap.ContainsKey(CATEGORYID + catName))
            {
                w.WriteStartElement("category");
                w.WriteAttributeString("id", _luid.ToString());
                w.WriteAttributeString("name", catName);
                w.WriteAttributeString("parentid", parentCatLuid.ToString());
                w.WriteEndElement();

                _luidsMap.Add(CATEGORYID + catName, _luid);
                _luid++;
            }
        }

        /// <summary>
        /// Looks for the owner element's info in the conceptual map first and then the template
        /// map, and returns the index of the matching end connector, or -1. When the owner's
        /// connector is not an End connector and a partner is given, the end connector's stored
        /// ConnectedTo is compared with the partner. Otherwise the end connector itself is compared
        /// with the connector.
        /// </summary>
        private int GetPocIndex(Connector connector, Connector connectedTo)
        {
            var ownElement = connector.Owner;
            foreach (var pair in _conceptualInstanceMap)
            {
                foreach (ConceptualDesignObjectInfo con in pair.Value)
                {
                    if (con.ElementId == ownElement.Id)
                    {
                        for (int i = 0; i < con.EndConnectors.Count; i++)
                        {
                            // If the owner's connector is not an End connector and this end
                            // connector has no stored partner, the check falls through to
                            // comparing the connector itself.
                            if (connector.ConnectorType != ConnectorType.End && connectedTo != null && con.EndConnectors[i].ConnectedTo != null)
                            {
                                if (!DesignInfoUtils.ConnectorEquals(con.EndConnectors[i].ConnectedTo, connectedTo)) continue;
                                return i;
                            }
                            else
                            {
                                if (DesignInfoUtils.ConnectorEquals(con.EndConnectors[i].Connector, connector))
                                {
                                    return i;
                                }
                            }
                        }
                    }
                }
            }
            // The template map is searched only when the owner was not found with a matching
            // connector in the conceptual map.
            foreach (var pair in _templateInstanceMap)
            {
                foreach (var con in pair.Value)
                {
                    if (con.ElementId == ownElement.Id)
                    {
                        for (int i = 0; i < con.EndConnectors.Count; i++)
                        {
                            if (connector.ConnectorType != ConnectorType.End && connectedTo != null && con.EndConnectors[i].ConnectedTo != null)
                            {
                                if (!DesignInfoUtils.ConnectorEquals(con.EndConnectors[i].ConnectedTo, connectedTo)) continue;
                                return i;
                            }
                            else
                            {
                                if (DesignInfoUtils.ConnectorEquals(con.EndConnectors[i].Connector, connector))
                                {
                                    return i;
                                }
                            }
                        }
                    }
                }
            }
            return -1;
        }
    }
}
