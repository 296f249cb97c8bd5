/*
 * Rejects family documents with a warning; otherwise it shows a modal export form for the active
 * Revit session and reports Cancelled or Succeeded from how that form closes.
 */
#region Namespaces
using System.Windows.Forms;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using NPOI.HPSF;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using Autodesk.Revit.UI.Selection;
using NPOI.XWPF.UserModel;
using NPOI.OpenXmlFormats.Dml.WordProcessing;
using NPOI.OpenXmlFormats.Dml;
using NPOI.OpenXmlFormats.Dml.Diagram;
using NPOI.OpenXmlFormats.Dml.ChartDrawing;
using NPOI.OpenXmlFormats.Dml.Chart;
using NPOI.POIFS.FileSystem;
using NPOI.XSSF.UserModel;
using NPOI.OpenXmlFormats;
using NPOI.XSSF.UserModel.Charts;
using NPOI.OpenXmlFormats.Dml.Spreadsheet;
using System.Runtime.CompilerServices;

#endregion
namespace FenraNex
{
    /// <summary>
    /// ReadOnly mode means Revit will not let this command open transactions, so anything done
    /// through the form cannot modify the document.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    [Regeneration(RegenerationOption.Manual)]
    public class FenraNexCommand : IExternalCommand
    {
        private UIApplication m_Revit;
        public Autodesk.Revit.UI.Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            // Stored so the form receives the running UI application rather than a copy of the
            // command data.
            m_Revit = commandData.Application;
            // Checked before the form is created, so family documents never reach the form.
            if (m_Revit.ActiveUIDocument.Document.IsFamilyDocument)
            {
                MessageBox.Show("Exporting a family document is not support", FenraNexResource.MESSAGE_BOX_TITLE,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return Result.Cancelled;
            }

            using (var form = new FenraNexForm(m_Revit))
            {
                // Only a Cancel result counts as cancellation; any other dialog result falls
                // through to Succeeded after the using block disposes the form.
                if (DialogResult.Cancel == form.ShowDialog())
                {
                    return Result.Cancelled;
                }
            }

            return Result.Succeeded;
        }
    }
}
