/*
 * Drives FenraNexCommand from end to end against the sample model, with TestBase's Dialogs
 * answering each window it opens, and then checks the files left in the emptied test folder: the
 * exported zip's content.xml and geometry entries, the log written beside it, and the .cfg config.
 * Each test's lambda plays the user in the options window. The messages collected from message
 * boxes and the About window are compared once the command returns. Relative names such as
 * Exported resolve in that folder because TestBase makes it current. Content and Names are shared
 * with RuleTests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ICSharpCode.SharpZipLib.Zip;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace FenraNex.Tests
{
    /// <summary>
    /// One test a job, run as Revit runs the command.
    /// </summary>
    public class JobTests : TestBase
    {
        /// <summary>
        /// The name the save dialog offers for the sample model, which Dialogs accepts in the
        /// current folder; the command's log goes to this name plus ".log".
        /// </summary>
        private const string Exported = "Sample Tower.garnolix";

        /// <summary>
        /// Opens the zip with the given password (null for an unprotected file) and parses its
        /// content.xml entry. Reading a protected file without its password throws ZipException, as
        /// the password test expects.
        /// </summary>
        public static XDocument Content(string zipPath, string password = null)
        {
            using (var zip = new ZipFile(zipPath) { Password = password })
            {
                return XDocument.Load(zip.GetInputStream(zip.GetEntry("content.xml")));
            }
        }

        /// <summary>
        /// Yields the name attribute of every descendant with the given tag, in document order, or
        /// null where an element has no name.
        /// </summary>
        public static IEnumerable<string> Names(XDocument content, string element)
        {
            return content.Descendants(element).Select(e => (string)e.Attribute("name"));
        }

        [Fact]
        public void Start_RefusesFamilyDocumentsAndCancelReturnsCancelled()
        {
            // Open(true) gives a family document, which the command refuses before any options
            // window. Had that window opened, calling the null action would be caught as
            // Dialogs.Error and RunCommand would throw.
            Assert.Equal(Result.Cancelled, RunCommand(RevitHost.SampleModel.Open(true), null));
            Assert.Equal("Exporting a family document is not support", Dialogs.Messages.Single());

            // Cancelling the options window returns Cancelled and leaves no export behind.
            Assert.Equal(Result.Cancelled, RunCommand(Sample(), form => Dialogs.Click(form, "_btnCancel")));
            Assert.False(File.Exists(Exported));
        }

        [Fact]
        public void Export_WritesContentGeometryAndLog()
        {
            // Saves with every option at its default, since TestBase reset the settings.
            Assert.Equal(Result.Succeeded, RunCommand(Sample(), form => Dialogs.Click(form, "_btnSave")));

            XDocument content = Content(Exported);
            XElement library = content.Root.Element("library");
            // Each of these seven library sections must be present.
            foreach (string part in new[] { "geometries", "utilities", "materials", "pipeclasses", "conceptuals", "categories", "templates" })
            {
                Assert.NotNull(library.Element(part));
            }
            Assert.Contains("Pipe 152.4 mm", Names(content, "template"));
            Assert.Contains("Carbon Steel", Names(content, "material"));
            XElement design = content.Root.Element("design").Element("template");
            // Grid names come first, then level names, in this exact order.
            Assert.Equal(new[] { "A", "B", "1", "2", "Level 1", "Level 2" }, Names(content, "grid"));
            Assert.Equal(new[] { "Office", "Plant Room" }, Names(content, "area"));
            // Only connected points of connection carry connectedtoid; the sample model has three
            // of them among the design's instances.
            Assert.Equal(3, design.Elements("instance").Descendants("poc").Count(p => p.Attribute("connectedtoid") != null));
            using (var zip = new ZipFile(Exported))
            {
                // Every geometry listed in the library must name an entry stored in the same zip.
                foreach (XElement geometry in library.Element("geometries").Elements())
                {
                    Assert.NotNull(zip.GetEntry((string)geometry.Attribute("file")));
                }
            }
            // The log's count covers the objects of the whole sample scene.
            Assert.Contains("Exported 13 objects", File.ReadAllText(Exported + ".log"));
        }

        [Fact]
        public void Export_SelectionScopeTakesOnlyTheSelection()
        {
            // With an element selected, the options window opens with the selection scope chosen.
            // The offered file name then carries a "_selection" suffix, and the content holds one
            // instance and no building.
            UIApplication revit = Sample("Brick Wall");
            Assert.Equal(Result.Succeeded, RunCommand(revit, form =>
            {
                Assert.True(Dialogs.Find<RadioButton>(form, "_chkExportSelection").Checked);
                Dialogs.Click(form, "_btnSave");
            }));

            XDocument content = Content("Sample Tower_selection.garnolix");
            Assert.Single(content.Descendants("instance"));
            Assert.Empty(content.Descendants("building"));
        }

        [Fact]
        public void Export_CancelFromProgressWindowWritesNoFileAndReturnsCancelled()
        {
            // Dialogs presses the progress window's Cancel button and records whether the whole
            // button lay inside the window's client area. The last message must report that
            // nothing was saved, while the log is still written.
            Dialogs.CancelProgress = true;
            Assert.Equal(Result.Cancelled, RunCommand(Sample(), form => Dialogs.Click(form, "_btnSave")));

            Assert.True(Dialogs.ProgressCancelShown);
            Assert.Equal(FenraNexResource.CANCEL_FILE_NOT_SAVED, Dialogs.Messages.Last());
            Assert.False(File.Exists(Exported));
            Assert.Contains("Export was cancelled by user", File.ReadAllText(Exported + ".log"));
        }

        [Fact]
        public void Export_FailureIsReportedAndReturnsCancelled()
        {
            // A folder of the same name stands where the file would go, so saving fails. Both
            // error messages must appear, in this order, and the log holds the details.
            Directory.CreateDirectory(Exported);
            Assert.Equal(Result.Cancelled, RunCommand(Sample(), form => Dialogs.Click(form, "_btnSave")));

            Assert.Equal(new[] { FenraNexResource.ERR_EXCEPTION, FenraNexResource.ERR_SAVE_FILE_FAILED }, Dialogs.Messages);
            Assert.Contains("Error details:", File.ReadAllText(Exported + ".log"));
        }

        [Fact]
        public void Export_ValidationRefusesEmptyPasswordAndNoCategories()
        {
            // A password of blanks counts as no password, so the first Save is refused. The second
            // Save, with the category filter on and every category unchecked on the second tab, is
            // refused too. Each refusal leaves the window open, so Cancel closes it, and no file
            // is written.
            RunCommand(Sample(), form =>
            {
                Dialogs.Find<CheckBox>(form, "cbPassword").Checked = true;
                Dialogs.Find<TextBox>(form, "_txtPassword").Text = "  ";
                Dialogs.Click(form, "_btnSave");
                Dialogs.Find<CheckBox>(form, "cbPassword").Checked = false;
                Dialogs.Find<CheckBox>(form, "_chkFilterByCategory").Checked = true;
                Dialogs.Find<TabControl>(form, "_tabExportOptions").SelectedIndex = 1;
                Dialogs.Click(form, "btnCheckNone");
                Dialogs.Click(form, "_btnSave");
                Dialogs.Click(form, "_btnCancel");
            });

            Assert.Equal(new[] { "Please specify a valid password.", "Zero categories have been selected in the category filter." }, Dialogs.Messages);
            Assert.False(File.Exists(Exported));
        }

        [Fact]
        public void Export_PasswordProtectedZipOpensOnlyWithItsPassword()
        {
            // The exported zip must open with this password and must fail to open without one.
            RunCommand(Sample(), form =>
            {
                Dialogs.Find<CheckBox>(form, "cbPassword").Checked = true;
                Dialogs.Find<TextBox>(form, "_txtPassword").Text = "s3cret";
                Dialogs.Click(form, "_btnSave");
            });

            Assert.NotNull(Content(Exported, "s3cret").Root.Element("design"));
            Assert.ThrowsAny<ZipException>(() => Content(Exported));
        }

        [Fact]
        public void CategoryFilter_ExportsOnlyCheckedCategories()
        {
            // Captured inside the callback because the list is gone once the window closes.
            string[] listed = null;
            RunCommand(Sample(), form =>
            {
                Dialogs.Find<CheckBox>(form, "_chkFilterByCategory").Checked = true;
                Dialogs.Find<TabControl>(form, "_tabExportOptions").SelectedIndex = 1;
                var list = Dialogs.Find<CheckedListBox>(form, "lbCategories");
                listed = list.Items.Cast<string>().ToArray();
                Dialogs.Click(form, "btnCheckNone");
                // Narrowing the list to names containing "Wa" lets Check All tick only the items
                // still shown, so Walls is the only category exported, with two instances.
                Dialogs.Find<TextBox>(form, "_txtCatFilter").Text = "Wa";
                Dialogs.Click(form, "btnCheckAll");
                Dialogs.Click(form, "_btnSave");
            });

            Assert.Contains("PipeCurves", listed);
            Assert.Equal(new[] { "Walls" }, Names(Content(Exported), "category"));
            Assert.Equal(2, Content(Exported).Descendants("instance").Count());
        }

        [Fact]
        public void Config_SaveAndLoadRoundTripTheTaggedControls()
        {
            string pattern = null;
            bool exportPoc = false;
            string[] checkedCategories = null;
            // "X?MAT" contains a wildcard character to check that the pattern is saved and loaded
            // as written. Between Save and Load every tagged control is changed: the filter is
            // cleared before Check None so that every category is unchecked. Load must bring each
            // one back.
            RunCommand(Sample(), form =>
            {
                Dialogs.Find<TextBox>(form, "_txtMaterialPattern").Text = "X?MAT";
                Dialogs.Find<CheckBox>(form, "_chkExportPoc").Checked = true;
                // Only Walls shows under the name filter; the other checked categories are hidden.
                Dialogs.Find<CheckBox>(form, "_chkFilterByCategory").Checked = true;
                var filter = Dialogs.Find<TextBox>(form, "_txtCatFilter");
                filter.Text = "Wa";
                Dialogs.ClickMenu(form, "_ctxItemConfigSave");
                Dialogs.Find<TextBox>(form, "_txtMaterialPattern").Text = "changed";
                Dialogs.Find<CheckBox>(form, "_chkExportPoc").Checked = false;
                filter.Text = string.Empty;
                Dialogs.Find<TabControl>(form, "_tabExportOptions").SelectedIndex = 1;
                Dialogs.Click(form, "btnCheckNone");
                Dialogs.ClickMenu(form, "_ctxItemConfigLoad");
                pattern = Dialogs.Find<TextBox>(form, "_txtMaterialPattern").Text;
                exportPoc = Dialogs.Find<CheckBox>(form, "_chkExportPoc").Checked;
                // Clearing the filter again shows every category, so CheckedItems reflects all
                // that Load restored and not only the matches of a filter.
                filter.Text = string.Empty;
                checkedCategories = Dialogs.Find<CheckedListBox>(form, "lbCategories").CheckedItems.Cast<string>().ToArray();
                Dialogs.Click(form, "_btnCancel");
            });

            // Each saved setting is a KEY=value line. PipeCurves appears in the category list
            // although the filter hid it at save time.
            string[] saved = File.ReadAllLines("Sample Tower.cfg");
            Assert.Contains("MATERIALOVERRIDE=X?MAT", saved);
            Assert.Contains("EXPORTPOC=1", saved);
            Assert.Contains("PipeCurves;", saved.Single(line => line.StartsWith("CATEGORYLIST=")));
            Assert.Equal("X?MAT", pattern);
            Assert.True(exportPoc);
            Assert.Contains("PipeCurves", checkedCategories);
            Assert.Contains("Walls", checkedCategories);
        }

        /// <summary>
        /// Writes one sheet named "Mapping" with a row for each array and a string cell for each
        /// value. File.Create replaces any earlier file at the path.
        /// </summary>
        private static void WriteTable(IWorkbook book, string path, params string[][] rows)
        {
            ISheet sheet = book.CreateSheet("Mapping");
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    row.CreateCell(c).SetCellValue(rows[r][c]);
                }
            }
            using (FileStream file = File.Create(path))
            {
                book.Write(file);
            }
        }

        [Theory]
        [InlineData("mapping.xlsx")]
        [InlineData("mapping.xls")]
        public void MappingTable_OverridesMaterialAndSizeOfUnconnectedPocs(string table)
        {
            // An extension ending in "x" picks the .xlsx workbook type, otherwise .xls. The first
            // row is the header, and the second maps the Cooling Water service of a Tank to PVC at
            // 50 mm. The nozzle's diameter is expected in metres: 50 mm gives 0.05.
            WriteTable(table.EndsWith("x") ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook(), table,
                new[] { "Source", "CWUTILITY", "Category", "Material", "Size" },
                new[] { "Service", "Cooling Water", "Tank", "PVC", "50 mm" });
            RunCommand(Sample(), form =>
            {
                Dialogs.Find<TextBox>(form, "_txtMappingTablePath").Text = Path.GetFullPath(table);
                Dialogs.Click(form, "_btnSave");
            });

            XDocument content = Content(Exported);
            Assert.Contains("PVC", Names(content, "material"));
            XElement nozzle = content.Descendants("template").Single(t => ((string)t.Attribute("name")).StartsWith("[Process Tank]")).Descendants("poc").Single();
            Assert.Equal("50 mm", (string)nozzle.Attribute("nominalsize"));
            Assert.Equal("0.05", (string)nozzle.Attribute("diameter"));
        }

        [Fact]
        public void MappingTable_RowOfAnotherLengthIsRefused()
        {
            // The data row has 2 cells against the header's 5, which the message reports as "2 vs
            // 5". The refusal keeps the options window open, so Cancel ends the run without an
            // export.
            WriteTable(new XSSFWorkbook(), "mapping.xlsx", new[] { "Source", "CWUTILITY", "Category", "Material", "Size" }, new[] { "Service", "Cooling Water" });
            RunCommand(Sample(), form =>
            {
                Dialogs.Find<TextBox>(form, "_txtMappingTablePath").Text = Path.GetFullPath("mapping.xlsx");
                Dialogs.Click(form, "_btnSave");
                Dialogs.Click(form, "_btnCancel");
            });

            Assert.Equal("Mismatch in cell counts: 2 vs 5", Dialogs.Messages.Single());
            Assert.False(File.Exists(Exported));
        }

        [Fact]
        public void Settings_AreRestoredNextTime()
        {
            // Settings reach the second run through the application settings that TestBase reset
            // at the start of the test. The second run only reads the two values inside its own
            // options window and then cancels.
            RunCommand(Sample(), form =>
            {
                Dialogs.Find<CheckBox>(form, "_chkMergeAssembly").Checked = true;
                Dialogs.Find<TextBox>(form, "_txtMetaDataKeys").Text = "Mark";
                Dialogs.Find<CheckBox>(form, "cbPassword").Checked = true;
                Dialogs.Click(form, "_btnSave");
                Dialogs.Click(form, "_btnCancel");
            });
            bool merge = false;
            string keys = null;
            RunCommand(Sample(), form =>
            {
                merge = Dialogs.Find<CheckBox>(form, "_chkMergeAssembly").Checked;
                keys = Dialogs.Find<TextBox>(form, "_txtMetaDataKeys").Text;
                Dialogs.Click(form, "_btnCancel");
            });

            Assert.True(merge);
            Assert.Equal("Mark", keys);
        }

        [Fact]
        public void About_ShowsTitleAndVersion()
        {
            // Dialogs records the About window by joining its label texts with "|".
            RunCommand(Sample(), form =>
            {
                Dialogs.Click(form, "_btnAbout");
                Dialogs.Click(form, "_btnCancel");
            });

            Assert.Equal("FenraNex Export|Version 1.0.0.0", Dialogs.Messages.Single());
        }

        [Fact]
        public void Help_SaysWhenTheHelpFileIsMissing()
        {
            // The help file is looked up in a place the test folder does not provide, so only the
            // not-found message appears.
            RunCommand(Sample(), form =>
            {
                Dialogs.Click(form, "_btnHelp");
                Dialogs.Click(form, "_btnCancel");
            });

            Assert.EndsWith(".chm not found!", Dialogs.Messages.Single());
        }

        [Fact]
        public void ProjectLocationInfo_ShowsThePositionAndSite()
        {
            // Called directly, without the command. The expected latitude is 0.9 radians turned
            // into degrees (0.9 × 180 / π, about 51.566), formatted just as the code under test
            // does it.
            DesignInfoUtils.GetProjectLocationInfo(Sample().ActiveUIDocument.Document);

            string shown = Dialogs.Messages.Single();
            Assert.Contains("East to West offset: 120", shown);
            Assert.Contains("Latitude: " + (0.9 / (System.Math.PI / 180)), shown);
        }
    }
}
