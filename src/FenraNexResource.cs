namespace FenraNex
{
    /// <summary>
    /// The texts and file types of the add-in's dialogs. Extensions carry the dot, as callers
    /// append them to a file name.
    /// </summary>
    public static class FenraNexResource
    {
        public const string MESSAGE_BOX_TITLE = "FenraNex Export";

        public const string SAVE_DIALOG_DEFAULT_FILE_EXTEND = ".garnolix";
        public const string SAVE_DIALOG_FILE_FILTER = "GARNOLIX files (*.garnolix)|*.garnolix";

        public const string CONFIG_DIALOG_DEFAULT_FILE_EXTEND = ".cfg";
        public const string CONFIG_DIALOG_FILE_FILTER = "Config files (*.cfg)|*.cfg";

        public const string EXCEL_DIALOG_DEFAULT_FILE_EXTEND = ".xlsx";
        public const string EXCEL_DIALOG_FILE_FILTER = "Excel files (*.xlsx;*.xls)|*.xlsx;*.xls";

        public const string ERR_SAVE_FILE_FAILED = "The export file could not be saved. See the log file for details.";
        public const string CANCEL_FILE_NOT_SAVED = "The export was cancelled. No file was saved.";
        public const string ERR_SECURITY_EXCEPTION = "The export file could not be written: access was denied.";
        public const string ERR_EXCEPTION = "An error occurred during the export. See the log file for details.";
    }
}
