/*
 * Static helpers for Windows Forms dialogs and control lookup, with no shared state. Each of the
 * four file pickers builds a save or open dialog, seeds its folder and name from an optional
 * default path, sets its extension and filter from resources, and shows it modally. Each returns
 * the chosen path when the user clicks OK. Otherwise the Excel picker returns null and the other
 * three return an empty string. The class also gives a recursive search for tagged controls and a
 * message box that exists only in debug builds.
 */
namespace FenraNex
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.IO;
    using System;
    using System.Diagnostics;

    public class GARNOLIXDialogManager
    {
        public static string SaveDialog(string defaultFilePath)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                // A null or empty default path leaves the dialog's own starting folder and blank
                // name in place.
                if (!string.IsNullOrEmpty(defaultFilePath))
                {
                    // The default path is split in two: "C:\out\model.ext" yields folder "C:\out"
                    // and name "model.ext".
                    dialog.InitialDirectory = Path.GetDirectoryName(defaultFilePath);
                    dialog.FileName = Path.GetFileName(defaultFilePath);
                }
                // Asks the user before an existing file is replaced.
                dialog.OverwritePrompt = true;
                // When a typed name lacks an extension, DefaultExt is appended to it.
                dialog.AddExtension = true;
                dialog.DefaultExt = FenraNexResource.SAVE_DIALOG_DEFAULT_FILE_EXTEND;
                dialog.Filter = FenraNexResource.SAVE_DIALOG_FILE_FILTER;
                // Restores the process's current directory after the dialog closes, so browsing
                // does not change relative path resolution.
                dialog.RestoreDirectory = true;

                // Any result other than OK, such as Cancel or closing the window, counts as no
                // choice.
                if (DialogResult.OK != dialog.ShowDialog())
                {
                    return string.Empty;
                }

                return (dialog.FileName);
            }
        }

        public static string SaveConfigDialog(string defaultFilePath)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                if (!string.IsNullOrEmpty(defaultFilePath))
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(defaultFilePath);
                    dialog.FileName = Path.GetFileName(defaultFilePath);
                }
                dialog.OverwritePrompt = true;
                dialog.AddExtension = true;
                dialog.DefaultExt = FenraNexResource.CONFIG_DIALOG_DEFAULT_FILE_EXTEND;
                dialog.Filter = FenraNexResource.CONFIG_DIALOG_FILE_FILTER;
                dialog.RestoreDirectory = true;

                if (DialogResult.OK != dialog.ShowDialog())
                {
                    return string.Empty;
                }

                return (dialog.FileName);
            }
        }

        public static string LoadConfigDialog(string defaultFilePath)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (!string.IsNullOrEmpty(defaultFilePath))
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(defaultFilePath);
                    dialog.FileName = Path.GetFileName(defaultFilePath);
                }
                dialog.AddExtension = true;
                dialog.DefaultExt = FenraNexResource.CONFIG_DIALOG_DEFAULT_FILE_EXTEND;
                dialog.Filter = FenraNexResource.CONFIG_DIALOG_FILE_FILTER;
                dialog.RestoreDirectory = true;

                if (DialogResult.OK != dialog.ShowDialog())
                {
                    return string.Empty;
                }

                return (dialog.FileName);
            }
        }

        public static string SelectExcelFileDialog(string defaultFilePath)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (!string.IsNullOrEmpty(defaultFilePath))
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(defaultFilePath);
                    dialog.FileName = Path.GetFileName(defaultFilePath);
                }
                dialog.AddExtension = true;
                dialog.DefaultExt = FenraNexResource.EXCEL_DIALOG_DEFAULT_FILE_EXTEND;
                dialog.Filter = FenraNexResource.EXCEL_DIALOG_FILE_FILTER;
                dialog.RestoreDirectory = true;

                if (DialogResult.OK != dialog.ShowDialog())
                {
                    // Unlike the other three pickers, a cancel here yields null rather than an
                    // empty string, so callers must test for null.
                    return null;
                }

                return (dialog.FileName);
            }
        }

        /// <summary>
        /// Returns descendants first, then direct children, keeping only controls whose runtime
        /// type equals type exactly (subclasses are excluded) and whose Tag is set. The root
        /// control is never returned. The query is deferred, so the tree is walked each time the
        /// result is enumerated.
        /// </summary>
        public static IEnumerable<Control> GetAllTaggedControls(Control control, Type type)
        {
            var controls = control.Controls.Cast<Control>();
            return controls.SelectMany(ctrl => GetAllTaggedControls(ctrl, type))
                .Concat(controls)
                .Where(c => c.GetType() == type && c.Tag != null);
        }

        /// <summary>
        /// Without the DEBUG symbol, calls to this method are removed at compile time, and their
        /// arguments are not evaluated.
        /// </summary>
        [Conditional("DEBUG")]
        public static void ShowDebug(string exception)
        {
            MessageBox.Show(exception, FenraNexResource.MESSAGE_BOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
