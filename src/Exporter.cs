/*
 * Exports elements of the active Revit document, and optionally its linked documents, into a file
 * built by a Database object, while a WinForms progress form shows progress and can cancel.
 * ExportToFile stores the settings and a fresh log in static fields and creates a temporary data
 * folder. ExportScope then walks each document's filtered elements, and ExportElements and
 * ExportElement filter each one and flatten groups. GetDesignObjectInfo turns each remaining
 * element into a DesignObjectInfo or ConceptualDesignObjectInfo, which is merged into database
 * maps keyed by template name; the first instance of a template writes the shared geometry file.
 * The nested MyConnector, MyUtility and MyMaterial types give value equality for hashing. After
 * the scan the database writes the output, the log is saved next to it and the temp folder is
 * removed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Security;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using ApplicationServices = Autodesk.Revit.ApplicationServices;
using View = Autodesk.Revit.DB.View;

namespace FenraNex
{
    /// <summary>
    /// Keeps per-export state in instance fields but shares settings, log text and the temp folder
    /// path through static fields, so ExportToFile must run before anything that reads
    /// ExportOptions.
    /// </summary>
    public class Exporter : IDisposable
    {
        /// <summary>
        /// Result of ExportToFile; CANCEL covers both the progress form's cancel flag and an
        /// exception whose message is exactly "CANCEL".
        /// </summary>
        public enum ExportStatus
        {
            SUCCESS,
            FAILURE,
            CANCEL
        }

        #region MyConnector Class
        /// <summary>
        /// Wraps a Revit connector so it can be a key in hashed collections: the hash uses shape,
        /// size, origin and the Z axis of the connector's coordinate system, while equality is left
        /// to DesignInfoUtils.ConnectorEquals.
        /// </summary>
        public class MyConnector
        {
            private Autodesk.Revit.DB.Connector _connector;

            public MyConnector(Autodesk.Revit.DB.Connector connector)
            {
                _connector = connector;
            }

            /// <summary>
            /// Round connectors hash on radius, other shapes on width and height; values go through
            /// RealString and PointString first, so the hash is built from their formatted text
            /// rather than raw doubles.
            /// </summary>
            public override int GetHashCode()
            {
                if (_connector.Shape == ConnectorProfileType.Round)
                {
                    return Utils.GetHashCode(
                        _connector.Shape,
                        Utils.RealString(_connector.Radius),
                        Utils.PointString(_connector.Origin),
                        Utils.PointString(_connector.CoordinateSystem.BasisZ)
                    );
                }

              return Utils.GetHashCode(
                    _connector.Shape,
                    Utils.RealString(_connector.Width),
                    Utils.RealString(_connector.Height),
                    Utils.PointString(_connector.Origin),
                    Utils.PointString(_connector.CoordinateSystem.BasisZ)
                );
            }

            public override bool Equals(object obj)
            {
                MyConnector other = obj as MyConnector;
                if (null == other) { return false; }
                return DesignInfoUtils.ConnectorEquals(_connector, other._connector);
            }

            /// <summary>
            /// Sizes print with at most three decimals, e.g. a radius of 0.0833333 on an owner
            /// named Pipe gives "Radius 0.083 on Pipe".
            /// </summary>
            public override string ToString()
            {
                if (_connector.Shape == ConnectorProfileType.Round)
                {
                    return string.Format("Radius {0:0.###} on {1}", _connector.Radius, _connector.Owner.Name);
                }
                else
                {
                    return string.Format("WxH {0:0.###}x{1:0.###} on {2}", _connector.Width, _connector.Height, _connector.Owner.Name);
                }
            }
        }
        #endregion // MyConnector Class

        #region MyUtility Class
        /// <summary>
        /// Names a utility from a parameter value, with the system name as fallback; Equals
        /// compares Name only.
        /// </summary>
        public class MyUtility
        {
            private string _name;
            private string _displayName;

            /// <summary>
            /// Trace: a non-empty parameter name leaves _displayName null and becomes Name. With an
            /// empty one, a differing systemName such as "Chilled Water" becomes the candidate
            /// display name, and DetermineNameAndDisplayName moves it into Name. With both empty,
            /// Name becomes "undefined". Checked case by case, every path leaves DisplayName null.
            /// </summary>
            public MyUtility(string utilityParameterName, string systemName)
            {
                _name = utilityParameterName;

                if (string.IsNullOrEmpty(_name))
                {
                    _displayName = utilityParameterName != systemName ? systemName : null;
                }

                DetermineNameAndDisplayName(ref _name, ref _displayName);
            }

            public string Name
            {
                get
                {
                    return _name;
                }
            }

            public string DisplayName
            {
                get
                {
                    return _displayName;
                }
            }

            public override int GetHashCode()
            {
                return Utils.GetHashCode(
                    _name,
                    _displayName
                );
            }

            public override bool Equals(object obj)
            {
                MyUtility other = obj as MyUtility;
                if (null == other)
                {
                    return false;
                }

                if (_name != other._name)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Returns Name alone when there is no separate display name, otherwise "Display
            /// [Name]".
            /// </summary>
            public override string ToString()
            {
                if (string.IsNullOrEmpty(_displayName) || _displayName == _name)
                {
                    return _name;
                }

                return string.Format("{0} [{1}]", _displayName, _name);
            }

            /// <summary>
            /// Normalises the pair: both empty gives "undefined" and no display name; an empty
            /// display name becomes null; an empty name takes the display name's value. When both
            /// are set, both stay unchanged.
            /// </summary>
            private void DetermineNameAndDisplayName(ref string nameA, ref string nameB)
            {
                string a = nameA;
                string b = nameB;

                if (string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b))
                {
                    nameA = "undefined";
                    nameB = null;
                    return;
                }

                if (string.IsNullOrEmpty(b))
                {
                    nameB = null;
                    return;
                }

                if (string.IsNullOrEmpty(a))
                {
                    nameA = b;
                    nameB = null;
                    return;
                }
            }
        }
        #endregion // MyUtility Class

        #region MyMaterial Class
        /// <summary>
        /// Describes a material for export by name, colour, transparency and a flexible flag; it
        /// either wraps a Revit Material or is built from raw values without one.
        /// </summary>
        public class MyMaterial
        {
            private string _name;
            private string _displayName;
            /// <summary>
            /// Default colour until a constructor assigns one; both constructors overwrite it.
            /// </summary>
            private Color _color = GeometryUtils.DefaultColor;
            private int _transparency;
            private bool _flexible;
            private Material _material;

            /// <summary>
            /// dbName is the preferred name; the Revit material's own name is kept as display name
            /// only when it differs. Colour and transparency are read from the material once, here.
            /// </summary>
            public MyMaterial(string dbName, Material material, bool flexible)
            {
                _material = material;
                _name = dbName;
                _displayName = material.Name != _name ? material.Name : null;

                DetermineNameAndDisplayName(ref _name, ref _displayName);

                _color = material.Color;
                _transparency = material.Transparency;
                _flexible = flexible;
            }
        
            /// <summary>
            /// Builds a material without a Revit Material, so the Material property returns null
            /// for these instances.
            /// </summary>
            public MyMaterial(string dbName, string name, Color color, int transparency, bool flexible)
            {
                _material = null;
                _name = dbName;
                _displayName = name != _name ? name : null;

                DetermineNameAndDisplayName(ref _name, ref _displayName);

                _color = color;
                _transparency = transparency;
                _flexible = flexible;
            }

            public Material Material
            {
                get
                {
                    return _material;
                }
            }

            public string Name
            {
                get
                {
                    return _name;
                }
            }

            public string DisplayName
            {
                get
                { 
                    return _displayName;
                }
            }

            /// <summary>
            /// Example: a Red channel of 128 gives 128 / 255, about 0.502; the cast to double keeps
            /// this from being integer division, which would yield 0.
            /// </summary>
            public XYZ ColorRgb
            {
                get
                { 
                    // Colour channels are scaled by 255, so 255 maps to 1.
                    return new XYZ(
                        (double)_color.Red / 255,
                        (double)_color.Green / 255,
                        (double)_color.Blue / 255);
                }
            }

            /// <summary>
            /// Transparency is a percentage, so a value of 30 gives (100 - 30) / 100 = 0.7, and 0
            /// gives a fully opaque 1.0.
            /// </summary>
            public double Alpha
            { 
                get
                {
                    return (100.0 - _transparency) / 100;
                }
            }

            /// <summary>
            /// The integer percentage is compared with 0.1, so any transparency of 1 or more counts
            /// as having alpha.
            /// </summary>
            public bool HasAlpha
            {
                get
                {
                    return _transparency > 0.1;
                }
            }

            public bool Flexible
            {
                get
                {
                    return _flexible;
                }

                set
                {
                    _flexible = value;
                }
            }

            /// <summary>
            /// Hashes a subset of the fields that Equals compares, leaving colour out, so materials
            /// differing only in colour share a hash bucket and are told apart by Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return Utils.GetHashCode(
                    _name,
                    _transparency,
                    _flexible
                );
            }

            /// <summary>
            /// Equal only when name, flexible flag, transparency (compared by MathUtils.Eq) and all
            /// three colour channels match; the wrapped Revit Material and the display name play no
            /// part.
            /// </summary>
            public override bool Equals(object obj)
            {
                MyMaterial other = obj as MyMaterial;
                if (null == other)
                {
                    return false;
                }

                if (_name != other._name)
                {
                    return false;
                }

                if (_flexible != other._flexible)
                {
                    return false;
                }

                if (!MathUtils.Eq(_transparency, other._transparency))
                { 
                    return false;
                }

                if (_color.Red != other._color.Red)
                { 
                    return false;
                }

                if (_color.Blue != other._color.Blue)
                { 
                    return false;
                }

                if (_color.Green != other._color.Green)
                { 
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Example: name "Copper", flexible, transparency 40 gives "Copper(flex)(transp)"; Trim
            /// removes the trailing space in the format string.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}{1}{2} ", _name, _flexible ? "(flex)" : string.Empty, HasAlpha ? "(transp)" : string.Empty).Trim();
            }

            /// <summary>
            /// Same normalisation as in MyUtility, plus one rule: when both names are set and the
            /// name is "default" in any letter case, the display name replaces it. E.g. dbName
            /// "Default" with material name "Steel" gives Name "Steel"; dbName "Pipe Steel" with
            /// material name "Steel" keeps both.
            /// </summary>
            private void DetermineNameAndDisplayName(ref string nameA, ref string nameB)
            {
                string a = nameA;
                string b = nameB;

                if (string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b))
                {
                    nameA = "undefined";
                    nameB = null;
                    return;
                }

                if (string.IsNullOrEmpty(b))
                {
                    nameB = null;
                    return;
                }

                if (string.IsNullOrEmpty(a))
                {
                    nameA = b;
                    nameB = null;
                    return;
                }

                if (a.ToLowerInvariant() == "default")
                {
                    nameA = b;
                    nameB = null;
                    return;
                }
            }
        }
        #endregion // MyMaterial Class

        #region DesignObjectInfo Class
        /// <summary>
        /// Kind of generic component recognised from connectors; Unknown (-1) means the element is
        /// exported through its own geometry, and the named kinds count up from 0 in declaration
        /// order.
        /// </summary>
        public enum ConceptualType
        {
            Unknown = -1,
            Cap = 0,
            Pipe,
            Flex,
            Cable,
            Elbow,
            Reducer,
            Adapter,
            Tee,
            Cross,
            Union
        }

        /// <summary>
        /// Per-connector data collected for export. Sizes start as NaN and references as null, so
        /// readers must treat these as unset when the collector did not fill them.
        /// </summary>
        public class ConnectorInfo
        {
          public ConnectorInfo(Connector connector)
          {
            Connector = connector;
            Utility = null;
            Material = null;
            NominalSize = null;
            DiameterInMeters = double.NaN;
            WidthInMeters = double.NaN;
            HeightInMeters = double.NaN;
            ConnectedTo = null;
            InstanceDisplayName = null;
          }

          public Connector Connector
          {
            get;
            private set;
          }

          public MyUtility Utility
          {
            get;
            set;
          }

          public MyMaterial Material
          {
            get;
            set;
          }

          public string NominalSize
          {
            get;
            set;
          }

          public double DiameterInMeters
          {
            get;
            set;
          }

          public double WidthInMeters
          {
            get;
            set;
          }

          public double HeightInMeters
          {
            get;
            set;
          }

          public Connector ConnectedTo
          {
            get;
            set;
          }

          public string InstanceDisplayName
          {
            get;
            set;
          }
        }

        /// <summary>
        /// Everything recorded about one element: identifiers, the naming used for template
        /// merging, placement, connectors, group names and metadata. Instances sharing a
        /// TemplateName are stored together in the database maps.
        /// </summary>
        public class DesignObjectInfo
        {
          /// <summary>
          /// Starts with the identity transform and unit scale, so an element whose placement is
          /// never set is placed as-is.
          /// </summary>
          public DesignObjectInfo(Element e)
          {
            Element = e;
            IsComponent = false;
            InstanceName = null;
            TemplateName = null;
            GeometryName = null;
            CategoryKey = null;
            GroupTypeNames = null;
            Groups = null;
            InstanceTransform = Transform.Identity;
            InstanceScale = new XYZ(1, 1, 1);
            EndConnectors = null;
            InstanceConnectors = null;
            Box = null;
            UniqueId = null;
            ElementId = null;
            MetaDatas = null;
            ParentId = null;
          }

          public Element Element
          {
            get;
            private set;
          }

          public ElementId ElementId
          {
            get;
            set;
          }

          public string UniqueId
          {
            get;
            set;
          }

          public ElementId CategoryId
          {
            get;
            set;
          }

          public string CategoryKey
          {
            get;
            set;
          }

          public BoundingBoxXYZ Box
          {
            get;
            set;
          }

          public bool IsComponent
          {
            get;
            set;
          }

          /// <summary>
          /// Set only for elements exported as labels; a value here makes ExportElement skip
          /// geometry export and GetDesignObjectInfo use label group names.
          /// </summary>
          public double? LabelTextSize
          {
            get;
            set;
          }

          public string InstanceName
          {
            get;
            set;
          }

          /// <summary>
          /// The merge key: ExportElement groups instances by it and writes geometry only for the
          /// first instance of each name.
          /// </summary>
          public string TemplateName
          {
            get;
            set;
          }

          public string GeometryName
          {
            get;
            set;
          }

          public HashSet<string> GroupTypeNames
          {
            get;
            set;
          }

          public List<Group> Groups
          {
            get;
            set;
          }

          public Transform InstanceTransform
          {
            get;
            set;
          }

          public XYZ InstanceScale
          {
            get;
            set;
          }

          public List<ConnectorInfo> EndConnectors
          {
            get;
            set;
          }

          public List<ConnectorInfo> InstanceConnectors
          {
            get;
            set;
          }

          // MetaDatas is a dictionary that contains the meta-data information of the element. For example:
          // <MetaDatas>
          //     <item key="2002081" value="4"/>
          //     <item key="2002153" value="myComments"/>
          //     <item key="2002019" value="myMark"/>
          //     <item key="2002188" value="myDescription"/>
          //     <item key="2002197" value="myAssemblyDescription"/>
          // </MetaDatas>
          public Dictionary<string, string> MetaDatas
          {
            get;
            set;
          }

          /// <summary>
          /// Set to the SuperComponent id of a nested family instance when MergeAssembly is on;
          /// otherwise it stays null.
          /// </summary>
          public ElementId ParentId
          {
            get;
            set;
          }
        }

        /// <summary>
        /// Marks an element recognised as a generic kind; ExportElement puts these into
        /// ConceptualInstanceMap and writes no geometry file for them.
        /// </summary>
        public class ConceptualDesignObjectInfo : DesignObjectInfo
        {
            public ConceptualDesignObjectInfo(Element e, ConceptualType type)
            : base(e)
            {
                // GetDesignObjectInfo later overwrites this true with the value reported by
                // DetectConceptualInfo.
                IsComponent = true;
                ConceptualType = type;
            }

            public ConceptualType ConceptualType
            {
                get;
                private set;
            }
        }
        #endregion // DesignObjectInfo Class

        #region Constructor
        /// <summary>
        /// With a null revitApp every field keeps its default and no linked documents are looked
        /// up; otherwise uidoc must be non-null because its Document is read straight away.
        /// </summary>
        public Exporter(ApplicationServices.Application revitApp, UIDocument uidoc, View view)
        {
            if (revitApp != null)
            {
                m_RevitApp = revitApp;
                m_ActiveUIDocument = uidoc;
                m_ActiveDocument = uidoc.Document;
                m_ActiveView = view;
                // Create a new GeometryOptions object, which is needed to retrieve geometry from elements.
                m_ViewOptions = m_RevitApp.Create.NewGeometryOptions();
                // Tying the options to the view makes retrieved geometry come out as that view
                // shows it, without objects it hides.
                m_ViewOptions.View = m_ActiveView;
                m_ViewOptions.IncludeNonVisibleObjects = false;

                // Linked documents are resolved once here, and ScanCategories and ExportScope
                // reuse this list.
                _linkedDocuments = GetLinkedDocuments();
            }
        }
        #endregion // Constructor

        #region IDisposable Members
        /// <summary>
        /// Releases only the progress form; the database is disposed at the end of each
        /// ExportToFile call.
        /// </summary>
        public void Dispose()
        {
            if (null != _fenraNexProgressBar)
            {
                _fenraNexProgressBar.Dispose();
                _fenraNexProgressBar = null;
            }
        }
        #endregion

        #region ExportOptions
        /// <summary>
        /// Returns the settings of the most recent ExportToFile call, or null before the first one;
        /// GetPhysicalConnectors and GetDesignObjectInfo read it.
        /// </summary>
        public static Settings ExportOptions
        {
            get
            {
                return _settings;
            }
        }
        #endregion // ExportOptions

        #region LogInfo
        /// <summary>
        /// Holds the log of the most recent export; each ExportToFile call replaces it with a new
        /// builder.
        /// </summary>
        public static StringBuilder LogInfo
        {
            get
            {
                return _logInfo;
            }
        }
        #endregion // LogInfo

        #region HasLinkedDocuments
        /// <summary>
        /// False both when the constructor skipped the lookup (null list) and when no open document
        /// matched a link.
        /// </summary>
        public bool HasLinkedDocuments
        {
            get
            {
                return (null != _linkedDocuments && _linkedDocuments.Count > 0);
            }
        }
        #endregion // HasLinkedDocuments

        #region ExportToFile
        /// <summary>
        /// Runs one full export: records the settings and a fresh log, creates a temp folder, shows
        /// the progress form, collects elements through ExportScope, and lets the database write
        /// the output unless cancelled. Failures become a status and a message box instead of an
        /// exception; the finally block closes the form, disposes the database, finishes and writes
        /// the log, and deletes the temp folder.
        /// </summary>
        public ExportStatus ExportToFile(string fileName, Settings settings)
        {
            ExportStatus exportResult = ExportStatus.SUCCESS;

            _settings = settings;
            _destinationFileName = fileName;
            _logInfo = new StringBuilder();
            _logInfo.AppendFormat("Export to file {0} started at {1}\n", fileName, System.DateTime.Now);
            _logInfo.AppendFormat("User: {0}\n", System.Environment.UserName);
            _logInfo.AppendLine("--------------------");
            _logInfo.AppendLine("Warnings and errors:");

            // A new GUID per call gives each export its own scratch folder for geometry files, so
            // separate runs do not collide.
            _dataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            
            int countElementsExported = 0;

            try
            {
                // Create temp folder
                if (!System.IO.Directory.Exists(_dataFolder))
                {
                    System.IO.Directory.CreateDirectory(_dataFolder);
                }

                // reset the dbase data 
                _dbase = new Database();

                // The form must exist before ExportScope, which writes progress and reads the
                // cancel flag for every element.
                _fenraNexProgressBar = new FenraNexProgressBarForm();
                _fenraNexProgressBar.ProgressValue = 0;

                _fenraNexProgressBar.Show();

                // now start exporting the model
                countElementsExported = ExportScope();

                // Pumps pending window messages so a cancel click made during the last element is
                // seen before deciding whether to write.
                Application.DoEvents();

                if (_fenraNexProgressBar.CancelProcess == true)
                {
                    _fenraNexProgressBar.Close();
                    exportResult = ExportStatus.CANCEL;
                }
                else
                {
                    // Writing happens only when the scan was not cancelled; the database receives
                    // the temp folder that holds the geometry files written by ExportElement.
                    _dbase.WriteDbase(
                        m_ActiveDocument,
                        _linkedDocuments,
                        _destinationFileName,
                        _dataFolder,
                        _settings,
                        _logInfo,
                        _fenraNexProgressBar);
                }
            }
            catch (SecurityException)
            {
                MessageBox.Show(FenraNexResource.ERR_SECURITY_EXCEPTION, FenraNexResource.MESSAGE_BOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                exportResult = ExportStatus.FAILURE;
                _logInfo.AppendLine("Error:" + FenraNexResource.ERR_SECURITY_EXCEPTION);
            }
            catch (Exception e)
            {
                // An exception whose message is exactly "CANCEL" is reported as a user cancel
                // rather than an error and adds nothing to the log here; the finally block adds
                // the cancel line.
                if (e.Message == "CANCEL")
                {
                    MessageBox.Show("Export cancelled by user", FenraNexResource.MESSAGE_BOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    exportResult = ExportStatus.CANCEL;
                }
                else
                {
                    MessageBox.Show(FenraNexResource.ERR_EXCEPTION, FenraNexResource.MESSAGE_BOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    exportResult = ExportStatus.FAILURE;
                    _logInfo.AppendLine("Unknow error occured during export");
                    _logInfo.AppendLine("Error details:");
                    _logInfo.AppendLine(e.Message);
                    _logInfo.AppendLine(e.StackTrace);
                }
            }
            finally
            {
                // Runs on every path, including the cancel path, where Close was already called
                // inside the try.
                _fenraNexProgressBar.Close();
                _dbase.Dispose();
                _dbase = null;

                _logInfo.AppendLine("--------------------");

                if (exportResult == ExportStatus.SUCCESS)
                {
                    _logInfo.AppendFormat("Exported {0} objects\n", countElementsExported);
                }
                else if (exportResult == ExportStatus.CANCEL)
                {
                    _logInfo.AppendLine("Export was cancelled by user");
                }

                _logInfo.AppendFormat("Export ended at {0}\n", System.DateTime.Now);

                // The log is written before the temp folder is deleted, and WriteLogFile reports
                // its own failure in a message box, so the cleanup below still runs.
                WriteLogFile();

                // Delete temp folder
                if (System.IO.Directory.Exists(_dataFolder))
                {
                    // The recursive delete removes every geometry file written during the export.
                    System.IO.Directory.Delete(_dataFolder, true);
                }
            }
            return exportResult;
        }
        #endregion // ExportToFile

        #region ScanCategories
        /// <summary>
        /// Collects the distinct category paths found in the given scope, sorted by path. Linked
        /// documents are scanned after the active one, so when a path appears in both, the active
        /// document's Category object is the one kept.
        /// </summary>
        public SortedDictionary<string, Category> ScanCategories(ElementsExportScope scope, bool includeLinkedDocuments)
        {
            SortedDictionary<string, Category> sortedCategories = new SortedDictionary<string, Category>();

            GetCategoryFromElements(m_ActiveDocument, scope, sortedCategories);

            if (includeLinkedDocuments)
            {
                foreach (Document linkedDoc in _linkedDocuments)
                {
                    GetCategoryFromElements(linkedDoc, scope, sortedCategories);
                }
            }

            return sortedCategories;
        }
        #endregion // ScanCategories

        #region GetCategoryFromElements
        /// <summary>
        /// A null collector, as for an empty selection, contributes nothing.
        /// </summary>
        private void GetCategoryFromElements(Document document, ElementsExportScope range, SortedDictionary<string, Category> sortedCategories)
        {
            FilteredElementCollector collector = GetFilteredElementCollector(range, document);
            if (null == collector)
            {
                return;
            }

            foreach (Element element in collector)
            {
                AddElementCategory(sortedCategories, element);
            }
        }
        #endregion // GetCategoryFromElements

        #region AddElementCategory
        /// <summary>
        /// A group contributes the categories of its members, recursing through nested groups; the
        /// group's own category is not added.
        /// </summary>
        private void AddElementCategory(SortedDictionary<string, Category> sortedCategories, Element element)
        {
            if (null == element)
            {
                return;
            }

            if (element is Group)
            {
                Group group = element as Group;
                foreach (ElementId memberId in group.GetMemberIds())
                {
		            Element member = element.Document.GetElement(memberId);
                    AddElementCategory(sortedCategories, member);
                }
            }
            else // !Group
            {
                if (null == element.Category)
                {
                    return;
                }

                string path = DesignInfoUtils.GetCategoryPath(element.Category);
                // check if already exist (from other document)

                if (sortedCategories.ContainsKey(path))
	            {
                    return;
	            }

                // Hidden elements are skipped without recording the path, so a later visible
                // element of the same category can still add it; e.g. if the first wall met is
                // hidden and the second is visible, the wall path is added on the second.
                if (DesignInfoUtils.IsHiddenElementOrCategory(element, m_ViewOptions))
	            {
                    return;
	            }

                sortedCategories.Add(path, element.Category);
            } // !Group
		}
        #endregion // AddElementCategory

        #region ExportScope
        /// <summary>
        /// Builds the document list (linked ones only for EntireScene with IncludeLinkedModels),
        /// exports each in turn and returns the total count. The loop stops after a document whose
        /// export was cancelled.
        /// </summary>
        private int ExportScope()
        {
            List<Document> docs = new List<Document>();
            docs.Add(m_ActiveDocument);
            if (ElementsExportScope.EntireScene == _settings.ExportScope)
            {
                if (_settings.IncludeLinkedModels)
                {
                    docs.AddRange(_linkedDocuments);
                }
            }
            int docCount = docs.Count;
            int docCounter = 0;
            int totalExportedCount = 0;

            foreach (Document doc in docs)
            {
                FilteredElementCollector collector = GetFilteredElementCollector(_settings.ExportScope, doc);
                if (null == collector)
                {
                    continue;
                }
                int totalCounter = collector.Count();
                
                // CurrentDocName must be set before ExportElements, because GetDesignObjectInfo
                // reads it for group type names; unsaved documents get an empty name.
                if (!string.IsNullOrEmpty(doc.PathName))
                {
                    _settings.CurrentDocName = System.IO.Path.GetFileName(doc.PathName);
                }
                else
                {
                    _settings.CurrentDocName = string.Empty;
                }

                string progressMessageFormat = string.Empty;
                
                if (ElementsExportScope.SelectedElements == _settings.ExportScope)
                {
                    progressMessageFormat = "Exporting selection (exported {0} objects)";
                }
                else
                {
                    if (0 == docCounter)
                    {
                        if (docCount > 1)
                        {
                            // Double braces survive this first Format as a literal {0}
                            // placeholder, later filled with the running count. With three
                            // documents the first message is "Exporting design (exported {0}
                            // objects | 2 linked files pending)".
                            progressMessageFormat = string.Format(
                                "Exporting design (exported {{0}} objects | {0} linked file{1} pending)",
                                (docCount - 1), ((docCount - 1) == 1 ? string.Empty : "s"));
                        }
                        else
                        {
                            progressMessageFormat = "Exporting design (exported {0} objects)";
                        }
                    }
                    else
                    {
                        // Linked files still waiting after this one. With three documents,
                        // docCounter 1 gives 1 and the singular "file"; docCounter 2 gives 0, so
                        // the pending part is left out.
                        int left1Count = docCount - 1 - docCounter;
                        if (0 == left1Count)
                        {
                            progressMessageFormat = string.Format(
                                "Exporting linked file '{0}' (exported {{0}} objects)",
                                _settings.CurrentDocName);
                        }
                        else
                        {
                            progressMessageFormat = string.Format(
                                "Exporting linked file '{0}' (exported {{0}} objects | {1} file{2} pending)",
                                _settings.CurrentDocName, left1Count, (left1Count == 1 ? string.Empty : "s"));
                        }
                    }
                }

                _fenraNexProgressBar.Message = string.Format(progressMessageFormat, totalExportedCount);

                // totalExportedCount is passed in so that per-element messages show the running
                // total across documents, not only this document's count.
                totalExportedCount += ExportElements(doc, collector, progressMessageFormat, totalExportedCount);

                Application.DoEvents();

                if (_fenraNexProgressBar.CancelProcess == true)
                {
                    break;
                }

                // continue with next linked file
                ++docCounter;
            } // !foreach
            return totalExportedCount;
        }
        #endregion // ExportScope

        #region GetFilteredElementCollector
        /// <summary>
        /// Chooses the element source by scope: for EntireScene, a view in doc named like the
        /// active view limits collection to that view, otherwise the whole document is used;
        /// SelectedElements uses the current selection; any other scope uses the whole document.
        /// Element types and view-specific elements are then excluded.
        /// </summary>
        private FilteredElementCollector GetFilteredElementCollector(ElementsExportScope exportRange, Document doc)
        {
            FilteredElementCollector elementsToExport = null;

            if (ElementsExportScope.EntireScene == exportRange)
            {
                // Views are matched by name, so in a linked document this finds a view only if one
                // has the same name as the host's active view.
                ElementId viewElementId = FindView(doc, m_ActiveView.Name);
                if (viewElementId != ElementId.InvalidElementId)
                {
                    elementsToExport = new FilteredElementCollector(doc, viewElementId);
                }
                else
                {
                    elementsToExport = new FilteredElementCollector(doc);
                }
            }
            else if (ElementsExportScope.SelectedElements == exportRange)
            {
                ICollection<ElementId> selectedIds = m_ActiveUIDocument.Selection.GetElementIds();
                // With an empty selection no collector is created, since Revit refuses an empty id
                // list, and null is returned: there is nothing to export.
                if (selectedIds.Count > 0)
                {
                    elementsToExport = new FilteredElementCollector(doc, selectedIds);
                }
            }
            else
            {
                elementsToExport = new FilteredElementCollector(doc);
            }

            // These Revit filter calls narrow the collector in place, so their return value need
            // not be kept; the null-conditional skips them in the empty-selection case.
            elementsToExport?.WhereElementIsNotElementType().WhereElementIsViewIndependent();
            return elementsToExport;
        }
        #endregion // GetFilteredElementCollector

        #region ExportElements
        /// <summary>
        /// Exports each collected element, updating progress and checking for cancel before each
        /// one, and returns how many objects this document added. An exception from one element is
        /// logged and the loop carries on with the next.
        /// </summary>
        private int ExportElements(Document doc, FilteredElementCollector collector, string progressMessageFormat, int totalPrevious)
        {
            int nSolids = 0;
            int count = 0;
            int totalCounter = collector.Count();
            int counter = 0;

            // main loop
            foreach (Element e in collector)
            {
                counter++;
                // Percent done within this document, e.g. element 25 of 200 gives 12; the float
                // cast keeps integer division from giving 0 until the last element.
                _fenraNexProgressBar.ProgressValue = (int)((float)counter / totalCounter * 100);

                // Lets the progress form repaint and register a cancel click, so the check below
                // can stop before this element is exported.
                Application.DoEvents();

                if (_fenraNexProgressBar.CancelProcess == true)
                {
                    break;
                }

                try
                {
                    // A group returns the number of its exported members, so count can rise by
                    // more than one per element.
                    count += ExportElement(doc, e, null, ref nSolids);
                    _fenraNexProgressBar.Message = string.Format(progressMessageFormat, (count + totalPrevious));
                }
                catch (Exception ex)
                {
                    _logInfo.AppendLine("Error occured while exporting object " + DesignInfoUtils.ElementDescription(e));
                    _logInfo.AppendLine("Error details:");
                    _logInfo.AppendLine(ex.Message);
                    _logInfo.AppendLine(ex.StackTrace);
                }
            }

            return count;
        }
        #endregion // ExportElements

        #region ExportElement
        /// <summary>
        /// Returns the number of objects exported for e: groups recurse into their members and sum
        /// the results; other elements pass a chain of filters and are either skipped (0) or merged
        /// into the database maps (1).
        /// </summary>
        private int ExportElement(Document doc, Element e, Group parentgroup, ref int nSolids, DesignObjectInfo parentInfo = null)
        {
            if (e is Group)
            {
                int subobjectscount = 0;
                Group g = e as Group;
                foreach (ElementId memberId in g.GetMemberIds())
                {
                    Element member = e.Document.GetElement(memberId);
                    // Members are read from the group's own document and exported with this group
                    // as parentgroup.
                    subobjectscount += ExportElement(doc, member, g, ref nSolids, null);
                }
                return subobjectscount;
            }

            if (null == e.Category)
            {
                return 0;
            }

            // check .visible before .bbox as .bbox makes the revit api "real" slow on big models
            if (!e.Category.get_Visible(m_ActiveView))
            {
                return 0;
            }

            // Elements without a model bounding box have nothing to place and are skipped.
            if (null == e.get_BoundingBox(null))
            {
                return 0;
            }

            // filter category
            if (_settings.SelectedCategories !=null && _settings.SelectedCategories.Where(cat => cat.Value.Id == e.Category.Id).Select(cat => cat.Value).Count() == 0)
            {
                // A non-null SelectedCategories works as a whitelist: elements whose category id
                // is not among its values are skipped, while null lets every category through.
                return 0;
            }

            // filter some familiy types
            if (e is Room)
            {
                // Rooms and spaces are skipped silently, as are elements in the "Pads" category;
                // insulation below is skipped with a logged warning.
                return 0;
            }

            if (e is Space)
            {
                return 0;
            }

            if ((e.Category.Name == "Pads"))
            {
                return 0;
            }

            if (e.Category.Name.Contains("Insulation"))
            {
                _logInfo.AppendLine("WARNING\tSkipped object\t" + DesignInfoUtils.ElementDescription(e));
                return 0;
            }

            // GetDesignObjectInfo returns null when no transform can be derived for the element.
            DesignObjectInfo info = GetDesignObjectInfo(e, doc);

            if (null == info)
            {
                _logInfo.AppendLine("WARNING\tSkipped object\t" + DesignInfoUtils.ElementDescription(e));
                return 0;
            }

            // MERGE <ConceptualDesignObjectInfo>
            if (true == (info is ConceptualDesignObjectInfo))
            {
                // we use ConceptualInstanceMap for generic component
                List<ConceptualDesignObjectInfo> listConceptualInstances;
                // Conceptual instances are grouped by template name without a geometry file, and
                // each one still feeds the library data.
                if (!_dbase.ConceptualInstanceMap.TryGetValue(info.TemplateName, out listConceptualInstances))
                {

                    listConceptualInstances = new List<ConceptualDesignObjectInfo>();
                    _dbase.ConceptualInstanceMap.Add(info.TemplateName, listConceptualInstances);
                }
                listConceptualInstances.Add(info as ConceptualDesignObjectInfo);
                
                // collect library from merged item
                _dbase.CollectLibraryData(info);
            }
            else
            {
                // Template names produced with a hash start with "##MD5##<hash> <display name>".
                // The hash part is dropped, and each distinct hashed name gets a readable name
                // that is unique in TemplateMD5NameMap.
                if (info.TemplateName.StartsWith(DesignInfoUtils.MD5NAMEPREFIX))
                {
                    string oriName = info.TemplateName;
                    // Keeps the text after the first space, e.g. a hashed name "<prefix><hash>
                    // Bend [Fam][Type]" becomes "Bend [Fam][Type]".
                    string templateName = info.TemplateName.Substring(info.TemplateName.IndexOf(' ')).Trim();

                    // With an empty map the readable name cannot clash, so it is stored directly.
                    if (0 == _dbase.TemplateMD5NameMap.Count)
                    {
                        _dbase.TemplateMD5NameMap[oriName] = templateName;
                    }
                    else
                    {
                        if (_dbase.TemplateMD5NameMap.ContainsKey(oriName))
                        {
                            templateName = _dbase.TemplateMD5NameMap[oriName];
                        }
                        else
                        {
                            // A readable name already used by another hash gets a counter: "Bend"
                            // becomes "Bend[1]", then "Bend[2]" if that is taken too. Different
                            // hashes thus never share a template, and the same hash always maps
                            // back to the same readable name.
                            int counter = 1;
                            string subName = templateName;
                            while (_dbase.TemplateMD5NameMap.ContainsValue(templateName))
                            {
                                templateName = string.Format("{0}[{1}]", subName, counter++);
                            }
                            _dbase.TemplateMD5NameMap[oriName] = templateName;
                        }
                    }
                    info.TemplateName = templateName;
                }

                // belows are for items being merged
                List<DesignObjectInfo> listDesignInstances;
                // The first instance of a template writes its geometry file; later instances with
                // the same name only join the list and reuse that file.
                if (!_dbase.TemplateInstanceMap.TryGetValue(info.TemplateName, out listDesignInstances))
                {
                    // new item
                    if (null == info.LabelTextSize)
                    {
                        string geometryName = null;
                        // Geometry is written in the element's local frame by applying the inverse
                        // instance transform, so every instance can place the shared file with its
                        // own transform. If writing fails, the element is dropped and no list is
                        // created, so the next instance of this template tries again.
                        if (!GeometryUtils.ExportElementGeometryToFile(e, info.TemplateName, info.InstanceTransform.Inverse, m_ViewOptions, _dataFolder, true, out geometryName))
                        {
                            return 0;
                        }
                        info.GeometryName = geometryName;
                    }
                    // Labels also reach this point, getting a list but no geometry name.
                    listDesignInstances = new List<DesignObjectInfo>();
                    _dbase.TemplateInstanceMap.Add(info.TemplateName, listDesignInstances);
                }
                listDesignInstances.Add(info);

                // collect library from merged item
                _dbase.CollectLibraryData(info);
            }
            // MERGE </ConceptualDesignObjectInfo>

            // Parent/Child id
            if (_settings.MergeAssembly)
            {
                // info is already stored in a map list by reference, so setting ParentId now still
                // reaches the stored entry.
                FamilyInstance element = e as FamilyInstance;
                if ((null != element) && (null != element.SuperComponent))
                {
                    info.ParentId = element.SuperComponent.Id;
                }
            }

            return 1;
        }
        #endregion // ExportElement

        /// <summary>
        /// Opens the family of a family instance as a separate document, exports each of its
        /// non-type, view-independent elements through ExportElement with parentInfo attached, adds
        /// their results to count, and closes the family document without saving.
        /// </summary>
        private void ConvertElementsInFamily(Document doc, DesignObjectInfo parentInfo, ref int count, ref int nSolids, Group parentgroup)
        {
            FamilyInstance fi = parentInfo.Element as FamilyInstance;

            if (null != fi)
            {
                Family family = fi.Symbol.Family;
                Document famDoc = doc.EditFamily(family);

                FilteredElementCollector collector = new FilteredElementCollector(famDoc);
                collector.WhereElementIsNotElementType().WhereElementIsViewIndependent();

                foreach (Element nestedElem in collector)
                {
                    count += ExportElement(doc, nestedElem, parentgroup, ref nSolids, parentInfo);
                }

                //We don't save the family simply because it is unnecessary 
                //but we still need to call Document.close()
                famDoc.Close(false);
            }
        }

        #region GetDesignObjectInfo
        /// <summary>
        /// Turns an element into export data: finds its physical connectors, detects whether it is
        /// a generic kind, derives its transform, settles the conceptual type from the settings,
        /// builds the template name used for merging, and fills in connectors, group names and
        /// metadata. Returns null when e is null or no transform can be derived.
        /// </summary>
        private DesignObjectInfo GetDesignObjectInfo(Element e, Document doc)
        {
            if (null == e)
            {
                return null;
            }

            List<Connector> endConnectors = new List<Connector>();
            List<Connector> instanceConnectors = new List<Connector>();

            // The lists stay empty when connectors are not read, as under ExportAsGeometry.
            GetPhysicalConnectors(e, ref endConnectors, ref instanceConnectors);

            ConceptualType conceptualType;
            bool sameSize, conceptualIsComponent, isCableTrayOrConduit;
            int numPocs;
            DesignInfoUtils.DetectConceptualInfo(e, endConnectors,
                out conceptualType, out sameSize, out numPocs, out conceptualIsComponent, out isCableTrayOrConduit);

            // isCableTrayOrConduit implies endConnectors has at least one element. It is only set
            // by DetectConceptualInfo, which was given this list, so indexing [0] depends on that.
            bool isConduit = isCableTrayOrConduit && ConnectorProfileType.Round == endConnectors[0].Shape;
            bool isCableTray = isCableTrayOrConduit && ConnectorProfileType.Rectangular == endConnectors[0].Shape;

            string conceptualName = null;
            // When a generic kind is detected but no name can be made for it, the element falls
            // back to Unknown.
            if ((conceptualType != ConceptualType.Unknown) &&
                !DesignInfoUtils.GetConceptualName(e, ref endConnectors, conceptualType, sameSize, numPocs, out conceptualName))
            {
                conceptualType = ConceptualType.Unknown;
                conceptualName = null;
            }

            // The generic name computed by GetConceptualName() is for instance label.
            string displayName = conceptualName;

            // The instance's own display name, stored as InstanceName and, depending on the
            // settings, used in the template name or as a label.
            string elemDisplayName = DesignInfoUtils.GetInstanceName(e);

            // Stays null unless the element becomes a label in the fallback naming below.
            double? labelTextSize = new double?();

            Transform elementTransform;
            XYZ elementScale;
            // A failure to derive the transform drops the element entirely.
            if (!DesignInfoUtils.GetElementTransform(e, endConnectors, conceptualType, isCableTray, out elementTransform, out elementScale))
            {
                return null;
            }

            // Conceptual connectors need no sorting.
            // Simply make sure they follow the local coordinates.
            if (conceptualType == ConceptualType.Unknown)
            {
                // Sorting by size, position and direction in local coordinates lists the
                // connectors of equal elements in the same order.
                if (1 < endConnectors.Count)
                {
                    DesignInfoUtils.SortConnectorsBySizePositionDirection(ref endConnectors, elementTransform.Inverse);
                }
                if (1 < instanceConnectors.Count)
                {
                    DesignInfoUtils.SortConnectorsBySizePositionDirection(ref instanceConnectors, elementTransform.Inverse);
                }
            }
            else
            {
                // Conceptual object must not have instance connectors.
                if (0 < instanceConnectors.Count)
                {
                    // Connectors beyond the ends mean this is not a plain generic piece: it is
                    // demoted to Unknown and all connectors are treated as end connectors.
                    conceptualType = ConceptualType.Unknown;
                    endConnectors.AddRange(instanceConnectors);
                    instanceConnectors.Clear();
                }

                // Without ExportAsConceptual only some kinds stay generic: pipes, flex and cables
                // that are not cable trays, and conduit elbows; every other kind is demoted to
                // Unknown.
                if (!_settings.ExportAsConceptual)
                {
                    if (conceptualType == ConceptualType.Pipe || conceptualType == ConceptualType.Flex || conceptualType == ConceptualType.Cable)
                    {
                        if (isCableTray)
                        {
                            // A cable tray rolled about its axis keeps the roll in its name
                            // instead of its transform: Euler angles of (0, 0, 90) degrees append
                            // "R0 0 90", and the transform is reset to identity at the same
                            // origin, so differently rolled trays get different templates.
                            XYZ euler = MathUtils.ExtractEuler(elementTransform);
                            if (!MathUtils.Eq(euler.Z, 0))
                            {
                                XYZ savedOriginal = elementTransform.Origin;
                                string rString = string.Format("{0:0.###} {1:0.###} {2:0.###}", euler.X, euler.Y, euler.Z);
                                conceptualName += "R" + rString;
                                elementTransform = Transform.Identity;
                                elementTransform.Origin = savedOriginal;
                            }

                            conceptualType = ConceptualType.Unknown;
                        }
                    }
                    else if (conceptualType == ConceptualType.Elbow)
                    {
                        if (!isConduit)
                        {
                            conceptualType = ConceptualType.Unknown;
                        }
                    }
                    else
                    {
                        conceptualType = ConceptualType.Unknown;
                    }
                }
            }

            // Unknown elements get a descriptive name from family and type (or category and
            // element name), which then receives either an MD5 prefix or a fallback suffix, so
            // only matching elements share a template.
            if (ConceptualType.Unknown == conceptualType)
            {
                string instanceNameModifiers = string.Empty;
                BoundingBoxXYZ bbox = null;
                if (string.IsNullOrEmpty(conceptualName))
                {
                    bbox = e.get_BoundingBox(null);
                    if (null != bbox)
                    {
                        // OfVector applies only the rotation, giving the box diagonal in the
                        // element's local axes; Abs removes signs flipped by that rotation. bbox
                        // stays null whenever a conceptual name exists.
                        XYZ dim = elementTransform.Inverse.OfVector(bbox.Max - bbox.Min);
                        instanceNameModifiers =
                            string.Format("[W:{0}mm L:{1}mm H:{2}mm]",
                                MathUtils.FeetToMillimeters(Math.Abs(dim.X)),
                                MathUtils.FeetToMillimeters(Math.Abs(dim.Y)),
                                MathUtils.FeetToMillimeters(Math.Abs(dim.Z)));
                    }
                }
                else
                {
                    // Strips the "Conceptual " prefix so demoted generic names read like ordinary
                    // ones.
                    conceptualName = conceptualName.Replace("Conceptual ", "");
                }

                FamilyInstance fi = e as FamilyInstance;
                if (null != fi)
                {
                    // I don't want these appended on __every__ object, only if we have to
                    if(string.IsNullOrEmpty(conceptualName))
                    {
                        // Example: family "Valve", type "DN50" and no conceptual name give
                        // "[Valve][DN50][W:..mm L:..mm H:..mm]".
                        displayName = String.Format("[{0}][{1}]{2}", fi.Symbol.Family.Name, fi.Symbol.Name, instanceNameModifiers);
                    }
                    else
                    {
                        displayName = String.Format("{0} [{1}][{2}]", conceptualName, fi.Symbol.Family.Name, fi.Symbol.Name);
                    }
                }
                else
                {
                    // I don't want these appended on __every__ object, only if we have to
                    if(string.IsNullOrEmpty(conceptualName))
                    {
                        displayName = String.Format("[{0}][{1}]{2}", e.Category.Name, e.Name, instanceNameModifiers);
                    }
                    else
                    {
                        displayName = String.Format("{0} [{1}][{2}]", conceptualName, e.Category.Name, e.Name);
                    }
                }

                bool generatedMD5 = false;

                // Names taken from the instance display name take precedence over the MD5 naming
                if ((!_settings.TemplateFromDisplayName && !_settings.LabelsFromDisplayName) || string.IsNullOrEmpty(elemDisplayName))
                {
                    // Hashing runs when neither display-name option is on, or when the element has
                    // no display name to use. Any exception inside is swallowed and leaves
                    // generatedMD5 false, which sends the element to the fallback naming.
                    try
                    {
                        if (!string.IsNullOrEmpty(conceptualName))
                        {
                            // Conceptual object we can always generate
                            string md5Value;
                            // Generic names are hashed from connectors alone (null element), in
                            // local coordinates through the inverse transform.
                            if (DesignInfoUtils.GetMD5Hash(null, endConnectors, elementTransform.Inverse, m_ViewOptions, out md5Value))
                            {
                                displayName = string.Format("{0}{1} {2}", DesignInfoUtils.MD5NAMEPREFIX, md5Value, displayName);
                                generatedMD5 = true;
                            }
                        }
                        else
                        {
                            // Unknown object we may need to use geometry
                            List<Connector> geoConnectors = new List<Connector>(endConnectors);
                            // Under ExportAsGeometry the connector lists were left empty, so
                            // connectors are read again with force set before hashing the
                            // element's geometry.
                            if (_settings.ExportAsGeometry && geoConnectors.Count == 0)
                            {
                                // items represented by geometry need MD5 by geometry instead of connectors
                                List<Connector> endConnectors1 = new List<Connector>();
                                List<Connector> instanceConnectors1 = new List<Connector>();
                                GetPhysicalConnectors(e, ref endConnectors1, ref instanceConnectors1, true);
                                geoConnectors.AddRange(endConnectors1);
                                geoConnectors.AddRange(instanceConnectors1);
                            }

                            string md5Value;

                            if (DesignInfoUtils.GetMD5Hash(e, geoConnectors, elementTransform.Inverse, m_ViewOptions, out md5Value))
                            {
                                displayName = string.Format("{0}{1} {2}", DesignInfoUtils.MD5NAMEPREFIX, md5Value, displayName);
                                generatedMD5 = true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // Fallback naming. Appending the element id makes the template unique to this
                // element, so it gets its own geometry and merges with nothing.
                if (!generatedMD5)
                {
                    // Can't generate md5, fallback to older handling
                    string instanceId = e.Id.IntegerValue.ToString();
                    if (_settings.TemplateFromDisplayName || _settings.LabelsFromDisplayName)
                    {
                        if (!string.IsNullOrEmpty(elemDisplayName))
                        {
                            if (_settings.TemplateFromDisplayName)
                            {
                                // Example: "[Valve][DN50][W:..]" with display name "V-12" becomes
                                // "[Valve][DN50][W:..][V-12]", so elements with equal base names
                                // and display names share a template.
                                displayName = String.Format("{0}[{1}]", displayName, elemDisplayName);
                            }
                            else
                            {
                                // Labels default to 0.1; when a bounding box was measured, the
                                // local Y extent in metres is used instead. The template name then
                                // carries the size, e.g. "LABEL [0.25m]", so labels of equal size
                                // share one template.
                                labelTextSize = 0.1f;
                                if (null != bbox)
                                {
                                    XYZ dim = elementTransform.Inverse.OfVector(bbox.Max - bbox.Min);
                                    labelTextSize = MathUtils.FeetToMeters(Math.Abs(dim.Y));
                                }
                                displayName = string.Format("LABEL [{0:0.##}m]", labelTextSize.Value);
                            }
                        }
                        else
                        {
                            displayName = String.Format("{0}[{1}]", displayName, instanceId);
                        }
                    }
                    else
                    {
                        displayName = String.Format("{0}[{1}]", displayName, instanceId);
                    }
                }
            }
            else if (ConceptualType.Pipe == conceptualType)
            {
                // Rectangular pipes get their roll about the pipe axis corrected by
                // FixRectangularRotation.
                elementTransform = FixRectangularRotation(endConnectors, elementTransform);
            }

            // The class of the result records whether the element ended up as a generic kind.
            DesignObjectInfo info = null;
            if (conceptualType == ConceptualType.Unknown)
            {
                info = new DesignObjectInfo(e);
            }
            else
            {
                info = new ConceptualDesignObjectInfo(e, conceptualType);
            }

            info.UniqueId = info.Element.UniqueId;
            info.ElementId = info.Element.Id;
            info.Box = info.Element.get_BoundingBox(null);
            info.CategoryKey = GetCategoryKey(info);
            info.CategoryId = info.Element.Category.Id;
            info.InstanceName = elemDisplayName;
            info.TemplateName = displayName;
            // Overwrites the true set by the ConceptualDesignObjectInfo constructor with the
            // detected value.
            info.IsComponent = conceptualIsComponent;
            info.LabelTextSize = labelTextSize;
            info.InstanceTransform = elementTransform;
            info.InstanceScale = elementScale;

            info.EndConnectors = DesignInfoUtils.CollectConnectorInfos(doc, endConnectors, conceptualType);
            info.InstanceConnectors = DesignInfoUtils.CollectConnectorInfos(doc, instanceConnectors, conceptualType);

            // Labels use the label group type names of the current document
            if (info.LabelTextSize.HasValue)
            {
                // Labels take the label group names of the document being exported.
                info.GroupTypeNames = DesignInfoUtils.GetLabelGroupTypeNames(_settings.CurrentDocName);
            }
            else
            {
                // Try to get it from pipe/accessory/fitting system name
                info.GroupTypeNames = DesignInfoUtils.CollectSystemsFromConnectors(endConnectors, instanceConnectors);

                // We will fall back to revit visibility/graphics groups/attributes when we are not able to find the
                // proper group names from pipes, general items will look up revit visibility /graphics group/attributes

                if (0 == info.GroupTypeNames.Count)
                {
                    // Used only when no system names were found on the connectors.
                    info.GroupTypeNames = DesignInfoUtils.GetElementGroupTypeNames(e, _settings.CurrentDocName);
                }
            }

            // append selected metadata
            if (!String.IsNullOrEmpty(ExportOptions.MetaDataPropertyKeys))
            {
                // Metadata is read only when the settings name keys to collect.
                DesignInfoUtils.CollectElementMetaDatas(info, ExportOptions.MetaDataPropertyKeys);
            }

            return info;
        }
        #endregion // GetDesignObjectInfo

        #region GetCategoryKey
        /// <summary>
        /// Builds a key from category names joined without separators, parents first: a category
        /// "Core" under "Walls" gives "WallsCore". Returns null for elements without a category.
        /// </summary>
        private static string GetCategoryKey(DesignObjectInfo info)
        {
          Category category = info.Element.Category;
          if(null == category)
          {
            return null;
          }
          string text = category.Name;
          for(Category parentCategory = category.Parent; null != parentCategory; parentCategory = parentCategory.Parent)
          {
            text = parentCategory.Name + text;
          }
          return text;
        }
        #endregion // GetCategoryKey

        #region GetPhysicalConnectors
        /// <summary>
        /// Replaces both lists only when connectors may be read (force set, or ExportAsGeometry
        /// off) and the element has a connector set; otherwise the caller's lists stay as passed.
        /// The true/false argument separates end connectors from the others.
        /// </summary>
        private static void GetPhysicalConnectors(Element e, ref List<Autodesk.Revit.DB.Connector> endConnectors,
            ref List<Autodesk.Revit.DB.Connector> instanceConnectors, bool force = false)
        {
            ConnectorSet connSet;
            if ((force || !ExportOptions.ExportAsGeometry) && DesignInfoUtils.GetElementConnectorSet(e, out connSet))
            {
                endConnectors = DesignInfoUtils.GetElementPhysicalConnectors(connSet, true, -1);
                instanceConnectors = DesignInfoUtils.GetElementPhysicalConnectors(connSet, false, -1);
            }
        }
        #endregion // GetPhysicalConnectors

        #region FixRectangularRotation
        /// <summary>
        /// Fix some pipe object rotation about its local axis. 
        /// </summary>
        /// <param name="endConnectors"></param>
        /// <param name="elementTransform"></param>
        /// <returns></returns>
        private static Transform FixRectangularRotation(List<Connector> endConnectors, Transform elementTransform)
        {
            // Only rectangular pipes need correcting; an empty list or a non-rectangular first
            // connector leaves the transform as it is.
            if (endConnectors.Count == 0)
            {
                return elementTransform;
            }

            Connector connector = endConnectors[0];
            if (connector.Shape != ConnectorProfileType.Rectangular)
            {
                return elementTransform;
            }

            // Expresses the first connector's frame in the element's local frame; a nonzero Z
            // angle there, in degrees and hence converted with DegToRad, is the leftover roll that
            // gets applied to the transform.
            XYZ euler = MathUtils.ExtractEuler(elementTransform.Inverse.Multiply(connector.CoordinateSystem));
            if (!MathUtils.Eq(euler.Z, 0))
            {
                // It is a pipe, so rotate about the Y axis
                elementTransform = elementTransform.Multiply(Transform.CreateRotation(XYZ.BasisY, MathUtils.DegToRad(euler.Z)));
            }
            return elementTransform;
        }
        #endregion // FixRectangularRotation

        #region FindView
        /// <summary>
        /// Returns the id of the first view in doc whose name equals activeViewName, or
        /// InvalidElementId when none does. All views are loaded before the name filter runs.
        /// </summary>
        private ElementId FindView(Document doc, string activeViewName)
        {
            FilteredElementCollector fec = new FilteredElementCollector(doc);

            //set a filter on it not to collect views slowly!
            fec.OfClass(typeof(View));

            //run the collection
            IEnumerable<Element> views = fec.ToList<Element>()
                                 .Where<Element>(view => view.Name == activeViewName);

            if (views.Count() > 0)
            {
                View firstView = views.First() as View;
                return firstView.Id;
            }
            return ElementId.InvalidElementId;
        }
        #endregion // FindView

        #region GetLinkedDocuments
        /// <summary>
        /// Matches each link type's name against the titles of the documents open in Revit,
        /// ignoring case, and adds every open document whose title matches. Any exception ends the
        /// search and returns what was found so far.
        /// </summary>
        private List<Document> GetLinkedDocuments()
        {
            List<Document> docs = new List<Document>();

            try
            {
                List<Element> eles = FindLinkedModelElements();

                foreach (Element item in eles)
                {
                    // Only RevitLinkType elements pass; link instances and the family symbols from
                    // FindLinkedModelElements are skipped here.
                    RevitLinkType link = item as RevitLinkType;
                    if (null != link)
                    {
                        foreach (Document doc in m_RevitApp.Documents)
                        {
                            if (doc.Title.ToUpper() == link.Name.ToUpper())
                            {
                                docs.Add(doc);
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
            }

            return docs;
        }
        #endregion // GetLinkedDocuments

        #region FindLinkedModelElements
        /// <summary>
        /// Returns every element in the Revit links category of the active document, followed by
        /// all family symbols.
        /// </summary>
        private List<Element> FindLinkedModelElements()
        {
            Document myDoc = m_ActiveDocument;

            // get all the linked model elements
            ElementCategoryFilter elementType1 = new ElementCategoryFilter(BuiltInCategory.OST_RvtLinks);
            FilteredElementCollector collector1 = new FilteredElementCollector(myDoc);
            List<Element> eles = collector1.WherePasses(elementType1).ToElements().ToList();

            // catpure types for dynamic families
            FilteredElementCollector collector2 = new FilteredElementCollector(myDoc);
            eles.AddRange(collector2.OfClass(typeof(FamilySymbol)).ToElements().ToList());

            return eles;
        }
        #endregion // FindLinkedModelElements

        #region StartCancelForm
        /// <summary>
        /// Shows a separate progress form that is not stored in _fenraNexProgressBar.
        /// </summary>
        private void StartCancelForm()
        {
            FenraNexProgressBarForm form = new FenraNexProgressBarForm();
            form.Show();
        }
        #endregion // StartCancelForm

        #region WriteLogFile
        /// <summary>
        /// Writes the log beside the output, e.g. "out.dat" gives "out.dat.log", replacing any
        /// existing file. ExportToFile always adds header lines first, so there is always something
        /// to write.
        /// </summary>
        private void WriteLogFile()
        {
            if (_logInfo.Length > 0)
            {
                try
                {
                    using (StreamWriter logFile = new StreamWriter(_destinationFileName + ".log"))
                    {
                        logFile.Write(_logInfo.ToString());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Warning: failed to write log file to " + _destinationFileName + ".log. Reason: " + ex.Message);
                }
            }
        }
        #endregion // WriteLogFile

        #region Private Data Members
        /// <summary>
        /// Set only when the constructor received a non-null application.
        /// </summary>
        private readonly Autodesk.Revit.ApplicationServices.Application m_RevitApp;
        private readonly Document m_ActiveDocument;
        private readonly UIDocument m_ActiveUIDocument;
        private readonly View m_ActiveView;
        /// <summary>
        /// Geometry options tied to the active view, used for geometry export, hashing and the
        /// hidden-element checks.
        /// </summary>
        private Autodesk.Revit.DB.Options m_ViewOptions;

        private FenraNexProgressBarForm _fenraNexProgressBar;
        /// <summary>
        /// Static: the temp folder of the current export, into which geometry files are written.
        /// </summary>
        private static string _dataFolder;
        private string _destinationFileName;
        private static StringBuilder _logInfo;

        //Database class
        private Database _dbase;

        /// <summary>
        /// Open documents matched to links at construction; null when no application was given.
        /// </summary>
        private List<Document> _linkedDocuments;

        /// <summary>
        /// Static: shared by every instance and read through ExportOptions; ExportScope changes its
        /// CurrentDocName for each document.
        /// </summary>
        private static Settings _settings;
        #endregion // Private Data Members
    }
}
