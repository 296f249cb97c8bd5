/*
 * Holds the export options, fixed when the struct is built, and derives a few values from them.
 * The constructor stores its arguments and turns the optional wildcard property keys into regex
 * patterns. It also keeps the two display-name flags from both being true. The linked-model and
 * grid flags are stored raw and only read as true when the scope is the entire scene.
 * CurrentDocName is the only publicly settable value and starts as null.
 */
namespace FenraNex
{
    using System.Collections.Generic;

    using Autodesk.Revit.DB;

    public struct Settings
    {
        /// <summary>
        /// Raw flag; read only through IncludeLinkedModels, which also checks the scope.
        /// </summary>
        private bool _includeLinkedModels;
        /// <summary>
        /// Raw flag; read only through ExportBuildingGrid, which also checks the scope.
        /// </summary>
        private bool _exportGrid;

        /// <summary>
        /// Calling this() zeroes every field first, so the auto-property setters can run inside a
        /// struct constructor.
        /// </summary>
        public Settings(ElementsExportScope exportRange, bool exportGrid, bool exportAsGeometry, bool includeLinkedModels, bool exportConceptuals, string password, string materialTextPropertyKey, string utilityTextPropertyKey, string displaynameTextPropertyKey, string metaDataPropertyKeys, bool templateFromDisplayName, bool labelsFromDisplayName, bool forceGenericModelToEquipment, bool exportPoc, bool exportElementIds, bool mergeAssembly, List<List<string>> mappingTableData, int mappingMode, Dictionary<string, Category> selectedCategories)
            : this()
        {
            ExportScope = exportRange;
            _exportGrid = exportGrid;
            ExportAsGeometry = exportAsGeometry;
            _includeLinkedModels = includeLinkedModels;
            ExportAsConceptual = exportConceptuals;
            MetaDataPropertyKeys = metaDataPropertyKeys;
            ExportPoc = exportPoc;
            ExportElementIds = exportElementIds;
            MergeAssembly = mergeAssembly;
            MappingTableData = mappingTableData;
            MappingMode = mappingMode;
            TemplateFromDisplayName = templateFromDisplayName;
            LabelsFromDisplayName = labelsFromDisplayName;
            // If both flags are requested, labels win: this check clears TemplateFromDisplayName,
            // so the next check sees it false and leaves LabelsFromDisplayName true.
            if (LabelsFromDisplayName)
            {
                TemplateFromDisplayName = false;
            }
            if (TemplateFromDisplayName)
            {
                LabelsFromDisplayName = false;
            }
            ForceGenericModelToEquipment = forceGenericModelToEquipment;
            Password = password;
            SelectedCategories = selectedCategories;
            CurrentDocName = null;
            // A null or empty key leaves the pattern null. Otherwise the wildcard text is passed
            // through Utils.WildcardToRegex, and the same rule applies to the next two patterns.
            MaterialPropertyKeyPattern = string.IsNullOrEmpty(materialTextPropertyKey) ? null : Utils.WildcardToRegex(materialTextPropertyKey);
            UtilityPropertyKeyPattern = string.IsNullOrEmpty(utilityTextPropertyKey) ? null : Utils.WildcardToRegex(utilityTextPropertyKey);
            DisplaynamePropertyKeyPattern = string.IsNullOrEmpty(displaynameTextPropertyKey) ? null : Utils.WildcardToRegex(displaynameTextPropertyKey);
        }

        public ElementsExportScope ExportScope { get; private set; }

        public Dictionary<string, Category> SelectedCategories { get; private set; }

        public bool ExportAsGeometry { get; private set; }

        public bool TemplateFromDisplayName { get; private set; }

        public bool LabelsFromDisplayName { get; private set; }

        /// <summary>
        /// True means Generic Model's Category is Equipment for GARNOLIX format
        /// </summary>
        public bool ForceGenericModelToEquipment { get; private set; }

        public bool ExportAsConceptual { get; private set; }

        public string Password { get; private set; }

        /// <summary>
        /// Because Settings is a struct, setting this on a copy leaves the original unchanged.
        /// </summary>
        public string CurrentDocName { get; set; }

        public string MaterialPropertyKeyPattern { get; private set; }

        public string UtilityPropertyKeyPattern { get; private set; }

        public string DisplaynamePropertyKeyPattern { get; private set; }

        public bool ExportPoc { get; private set; }

        public bool ExportElementIds { get; private set; }

        public bool MergeAssembly { get; private set; }

        public string MetaDataPropertyKeys { get; private set; }

        public int MappingMode { get; private set; }

        /// <summary>
        /// The caller's list reference is stored as is, so later changes to that list show through
        /// here.
        /// </summary>
        public List<List<string>> MappingTableData { get; private set; }

        public bool IncludeLinkedModels
        {
            get
            {
                // Example: includeLinkedModels passed as true with any scope other than
                // EntireScene reads as false.
                return _includeLinkedModels && ExportScope == ElementsExportScope.EntireScene;
            }
        }

        public bool ExportBuildingGrid
        {
            get
            {
                // A requested grid export is ignored unless the scope is EntireScene.
                return _exportGrid && ExportScope == ElementsExportScope.EntireScene;
            }
        }
    }
}
