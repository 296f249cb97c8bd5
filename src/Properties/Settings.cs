/*
 * Keeps the export options as user-scoped settings through ApplicationSettingsBase, which stores
 * each value under its property name. Every caller shares the one synchronized instance from
 * Default, and changes outlast the session only once Save is called on it. The boolean options
 * start false; the category filter, metadata keys and mapping table path start empty; and the
 * three pattern options start with wildcard text.
 */
namespace FenraNex.Properties
{
    /// <summary>
    /// The export options window's choices, kept per user between sessions.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are locked
        /// against each other.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Gives the same instance on every call, so a change made by one caller is seen by all.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// UserScopedSetting keeps a separate value for each user; the default text "False" is
        /// converted to the bool false while no saved value exists.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ExportElementID
        {
            // The indexer key must match the property name exactly; a wrong key compiles but
            // throws SettingsPropertyNotFoundException when read or written.
            get { return (bool)this["ExportElementID"]; }
            set { this["ExportElementID"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ExportGrid
        {
            get { return (bool)this["ExportGrid"]; }
            set { this["ExportGrid"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ExportPoc
        {
            get { return (bool)this["ExportPoc"]; }
            set { this["ExportPoc"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool MergeAssembly
        {
            get { return (bool)this["MergeAssembly"]; }
            set { this["MergeAssembly"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ExportAsGeometry
        {
            get { return (bool)this["ExportAsGeometry"]; }
            set { this["ExportAsGeometry"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ForceGenericToEquipment
        {
            get { return (bool)this["ForceGenericToEquipment"]; }
            set { this["ForceGenericToEquipment"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool LabelsFromDisplayName
        {
            get { return (bool)this["LabelsFromDisplayName"]; }
            set { this["LabelsFromDisplayName"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool TemplateFromDisplayName
        {
            get { return (bool)this["TemplateFromDisplayName"]; }
            set { this["TemplateFromDisplayName"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool FilterByCategory
        {
            get { return (bool)this["FilterByCategory"]; }
            set { this["FilterByCategory"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool IncludeLinked
        {
            get { return (bool)this["IncludeLinked"]; }
            set { this["IncludeLinked"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string CatFilter
        {
            get { return (string)this["CatFilter"]; }
            set { this["CatFilter"] = value; }
        }

        /// <summary>
        /// Example: given to Utils.WildcardToRegex, this default becomes ^.*NOZZLE\ NO$, because
        /// Regex.Escape also escapes the space.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("*NOZZLE NO")]
        public string DisplaynamePattern
        {
            get { return (string)this["DisplaynamePattern"]; }
            set { this["DisplaynamePattern"] = value; }
        }

        /// <summary>
        /// Example: through Utils.WildcardToRegex, this default becomes ^..MATERIAL$, one dot for
        /// each question mark.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("??MATERIAL")]
        public string MaterialPattern
        {
            get { return (string)this["MaterialPattern"]; }
            set { this["MaterialPattern"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string MetaDataKeys
        {
            get { return (string)this["MetaDataKeys"]; }
            set { this["MetaDataKeys"] = value; }
        }

        /// <summary>
        /// Example: through Utils.WildcardToRegex, this default becomes ^..UTILITY$, the same shape
        /// as MaterialPattern.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("??UTILITY")]
        public string UtilityPattern
        {
            get { return (string)this["UtilityPattern"]; }
            set { this["UtilityPattern"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string MappingTableFilePath
        {
            get { return (string)this["MappingTableFilePath"]; }
            set { this["MappingTableFilePath"] = value; }
        }
    }
}
