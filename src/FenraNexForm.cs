/*
 * Drives the export options dialog for a Revit document: it builds an Exporter for the active
 * document and view, restores the user's saved options, and lets the user choose scope, options,
 * an optional category filter and an optional spreadsheet mapping table before writing the export
 * file. Category names for each pairing of scope and linked-file inclusion are scanned once
 * through the Exporter and cached. The set of checked names is kept apart from the list box, so
 * checks survive the name filter rebuilding the list. Options are persisted two ways: to the
 * application's user settings on Export and on config Save, and to a KEY=VALUE text file whose
 * keys are the controls' Tag strings. Export validates the options, asks for a target path, reads
 * the mapping table if one is given, packs everything into a Settings object for the Exporter and
 * then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using FenraNex.Properties;
using System.Reflection;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.Formula;

namespace FenraNex
{
  public partial class FenraNexForm : System.Windows.Forms.Form
  {
    /// <summary>
    /// Built in the constructor and used for linked-document checks, category scans and the export;
    /// after a successful export it is disposed and set to null.
    /// </summary>
    private Exporter _exporter;

    /// <summary>
    /// Cache of scanned category names, keyed by the index computed in
    /// GetCategoriesForCurrentScope, so each scope and linked-file pairing is scanned at most once
    /// per dialog.
    /// </summary>
    readonly Dictionary<int, SortedDictionary<string, Autodesk.Revit.DB.Category>> _categoriesByScope = new Dictionary<int, SortedDictionary<string, Autodesk.Revit.DB.Category>>();
    /// <summary>
    /// Names of the checked categories, held apart from lbCategories so checks on items hidden by
    /// the name filter are not lost when the list is rebuilt; the items are the category name
    /// strings added to the list box.
    /// </summary>
    readonly HashSet<Object> _checkedCategories = new HashSet<Object>();

    private readonly Autodesk.Revit.UI.UIApplication m_Revit;

    /// <summary>
    /// The order matters: controls must exist before settings are applied, and ApplyLocale runs
    /// after ApplyFormSettings so its choices for scope, building grid and linked files override
    /// the saved ones.
    /// </summary>
    public FenraNexForm(Autodesk.Revit.UI.UIApplication revit)
    {
        InitializeComponent();
        m_Revit = revit;
        // Requires an active UI document; the exporter is bound to that document and its active
        // view for the life of the dialog.
        _exporter = new Exporter(m_Revit.Application, m_Revit.ActiveUIDocument, m_Revit.ActiveUIDocument.Document.ActiveView);        
        // Assigning Checked here raises the controls' CheckedChanged handlers, so a saved 'Export
        // as geometry' shows its confirmation box and a saved category filter triggers a category
        // scan. If both display-name options were saved as true, template is assigned last and its
        // handler clears labels.
        ApplyFormSettings();
        ApplyLocale(revit);
    }

    /// <summary>
    /// Opens the Load/Save config menu under the button, or above it when its bottom edge would
    /// pass the height of the primary screen's working area.
    /// </summary>
    private void _btnConfig_Click(object sender, EventArgs e)
    {
        // check if Showing the _ctxMenuConfig at the current position would have it displayed outside of the screens working
        // area. In that case Show the Menu above the button.
        //
        if ((_btnConfig.PointToScreen(new System.Drawing.Point(_btnConfig.Left, _btnConfig.Bottom)).Y + _ctxMenuConfig.Size.Height) > Screen.PrimaryScreen.WorkingArea.Height)
        {
            _ctxMenuConfig.Show(_btnConfig, new System.Drawing.Point(0, -_ctxMenuConfig.Size.Height));
        }
        else
        {
            _ctxMenuConfig.Show(_btnConfig, new System.Drawing.Point(0, _btnConfig.Height));
        }

    }


    private void OnButtonHelpClick(object sender, EventArgs e)
    {
        // The help file is looked up in the folder that holds this assembly.
        string helpFile = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        helpFile = System.IO.Path.Combine(helpFile, "Crystal 5D Exporter for Revit.chm");
        
        // A missing file shows its full path and returns without opening help.
        if (!File.Exists(helpFile))
        {
            MessageBox.Show(String.Format("Help File {0} not found!", helpFile));
            return;
        }

        Help.ShowHelp(this, @"file://" + helpFile);
    }

    private void _ctxItemConfigLoad_Click(object sender, EventArgs e)
    {
        LoadConfigFile();
    }
    private void _ctxItemConfigSave_Click(object sender, EventArgs e)
    {
        // Form settings are saved to the user settings first, so a config save also persists the
        // current options there.
        SaveFormSettings();
        SaveConfigFile();
    }

    private void _btnBrowseMappingTableFile_Click(object sender, EventArgs e)
    {
        // The dialog starts from the current path; a cancelled dialog returns an empty value and
        // the text box keeps its old path.
        string excelFilePath = GARNOLIXDialogManager.SelectExcelFileDialog(_txtMappingTablePath.Text);
        if (!String.IsNullOrEmpty(excelFilePath))
        {
            _txtMappingTablePath.Text = excelFilePath;
        }
    }

    private void OnButtonAboutClick(object sender, EventArgs e)
    {
        FenraNexAboutForm form = new FenraNexAboutForm();
        form.ShowDialog(this);
    }

    /// <summary>
    /// Present a SaveFileDialog to the user and write the Revit 
    /// document file according to the UI Settings.
    /// </summary>
    private void OnButtonSaveClick(object sender, EventArgs e)
    {
      // The whole form is disabled while exporting so no option can change mid-export. Any
      // exception from saving settings or exporting is shown as a message, and the finally block
      // re-enables the form even when StartExport has already closed it.
      this.Enabled = false;
    
      try
      {
        SaveFormSettings();
        StartExport();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Error exporting. Message:\r\n\r\n " + ex.Message);
      }
      finally
      {
        this.Enabled = true;
      }
    }

    private void OnButtonCancelClick(object sender, EventArgs e)
    {
        // Pressing Escape also ends here, because this button is the form's CancelButton.
        DialogResult = DialogResult.Cancel;
        Close();
    }

    private void OnIncludeLinkedModelsChanged(object sender, EventArgs e)
    {
      ShowHideCategoryList();
    }

    /// <summary>
    /// Both radio buttons share this handler. Setting the other button to the opposite state keeps
    /// exactly one checked; when it already holds that state the assignment raises no further
    /// event, so the re-entry stops. Linked files are offered only for the whole scene and only if
    /// the document has links.
    /// </summary>
    private void OnExportScopeChanged(object sender, EventArgs e)
    {
      if (sender == _chkExportScene)
      {
        _chkExportSelection.Checked = !_chkExportScene.Checked;
      }
      else
      {
        _chkExportScene.Checked = !_chkExportSelection.Checked;
      }

      _chkIncludeLinked.Enabled = _chkExportScene.Checked && _exporter.HasLinkedDocuments;

      // Changing scope repopulates the category list, which re-checks every category of the new
      // scope.
      ShowHideCategoryList();
    }

    private void OnFilterByCategoryCheckChanged(object sender, EventArgs e)
    {
        ShowHideCategoryList();
    }

    private void OnPasswordCheckChanged(object sender, EventArgs e)
    {
      // The password box and its show-characters option are usable only while password protection
      // is checked.
      cbPasswordShowChars.Enabled = _txtPassword.Enabled = cbPassword.Checked;
    }

    private void OnPasswordShowCharsCheckChanged(object sender, EventArgs e)
    {
      _txtPassword.UseSystemPasswordChar = !cbPasswordShowChars.Checked;
    }

    /// <summary>
    /// Rebuilds the visible list from the cached categories of the current scope, keeping names
    /// that contain the filter text as a case-sensitive substring. Check marks come from
    /// _checkedCategories, not from the items being removed.
    /// </summary>
    private void OnCategoryFilterChanged(object sender, EventArgs e)
    {
      String filterText = _txtCatFilter.Text;

      lbCategories.SuspendLayout();
      lbCategories.Items.Clear();

      foreach (string catName in GetCategoriesForCurrentScope().Keys)
        if (string.IsNullOrEmpty(filterText) || catName.Contains(_txtCatFilter.Text))
          lbCategories.Items.Add(catName, _checkedCategories.Contains(catName));

      lbCategories.ResumeLayout();
    }

    /// <summary>
    /// ItemCheck fires before the item's state changes, so NewValue is used; an Indeterminate value
    /// leaves the set unchanged.
    /// </summary>
    private void OnCategoryItemCheckChanged(object sender, ItemCheckEventArgs e)
    {
      if (e.NewValue == CheckState.Checked)
        _checkedCategories.Add(lbCategories.Items[e.Index]);
      else if (e.NewValue == CheckState.Unchecked)
        _checkedCategories.Remove(lbCategories.Items[e.Index]);
    }

    /// <summary>
    /// Checks only the items currently listed, so names hidden by the name filter keep their state.
    /// </summary>
    private void OnButtonAllClicked(object sender, EventArgs e)
    {
        for (int i = 0; i < lbCategories.Items.Count; i++)
            lbCategories.SetItemChecked(i, true);
    }

    private void OnButtonNoneClicked(object sender, EventArgs e)
    {
        // The checked indices are copied first because unchecking an item changes the
        // CheckedIndices collection being enumerated.
        foreach (int index in lbCategories.CheckedIndices.Cast<int>().ToList())
            lbCategories.SetItemChecked(index, false);
    }

    /// <summary>
    /// Declining the warning unchecks the box again, which re-enters this handler with Checked
    /// false and skips the prompt. Generic-model-as-equipment is disabled while geometry export is
    /// on.
    /// </summary>
    private void _chkExportAsGeometry_CheckedChanged(object sender, EventArgs e)
    {
        if (_chkExportAsGeometry.Checked == true)
        {
            if (MessageBox.Show("You enabled option 'Export as Geometry'.\r\n\r\nThis option will not optimize the model and must only be used in exceptional cases.\r\n\r\nAre you sure you want this?", FenraNexResource.MESSAGE_BOX_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                _chkExportAsGeometry.Checked = false;
            }
        }

        _chkForceGenericToEquipment.Enabled = !_chkExportAsGeometry.Checked;
    }

    /// <summary>
    /// Template and labels from display name exclude each other: checking one clears the other, and
    /// the cleared box's handler then does nothing because it is unchecked.
    /// </summary>
    private void _chkTemplateFromDisplayName_CheckedChanged(object sender, EventArgs e)
    {
        if (_chkTemplateFromDisplayName.Checked == true)
        {
            _chkLabelsFromDisplayName.Checked = false;
        }
    }

    private void _chkLabelsFromDisplayName_CheckedChanged(object sender, EventArgs e)
    {
        if (_chkLabelsFromDisplayName.Checked == true)
        {
            _chkTemplateFromDisplayName.Checked = false;
        }
    }

    private void _btnAddMetaDataKeys_Click(object sender, EventArgs e)
    {

    }

    private void FenraNexForm_FormClosing(object sender, FormClosingEventArgs e)
    {

    }

    private void FenraNexForm_Load(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Reads a UTF-8 config file of KEY=VALUE lines and applies each value to the tagged TextBox,
    /// CheckBox or CheckedListBox whose Tag equals the key; unknown keys change nothing.
    /// </summary>
    private void LoadConfigFile() 
    {
        string initDir = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
        string documentPath = m_Revit.ActiveUIDocument.Document.PathName;
        if (!string.IsNullOrEmpty(documentPath))
        {
            // With a saved document, the dialog is seeded with the document's file name plus the
            // config extension instead of the Recent folder path.
            initDir = Path.GetFileNameWithoutExtension(documentPath) + FenraNexResource.CONFIG_DIALOG_DEFAULT_FILE_EXTEND;
        }

        String configFilePath = GARNOLIXDialogManager.LoadConfigDialog(initDir);
        if (string.IsNullOrEmpty(configFilePath))
        {
            return;
        }

        // The whole file is read at once and lines are applied in file order, so a later line with
        // the same key wins.
        foreach (String line in File.ReadAllLines(configFilePath, Encoding.UTF8))
        {
            String[] parts = line.Split('=');
            // A line with no '=' or with more than one, such as a value that itself contains '=',
            // is skipped entirely.
            if (parts.Length == 2)
            {
                if (parts[0].StartsWith("#"))
                {  // Commentline
                    continue;
                }

                string key = parts[0];
                string value = parts[1];

                foreach (Control ctrl in GARNOLIXDialogManager.GetAllTaggedControls(this, typeof(System.Windows.Forms.TextBox)))
                {
                    if (ctrl.Tag.ToString() == key)
                    {
                        ((System.Windows.Forms.TextBox)ctrl).Text = value;
                        break;
                    }
                }

                // Any value other than "1", including "true", unchecks the box.
                foreach (Control ctrl in GARNOLIXDialogManager.GetAllTaggedControls(this, typeof(System.Windows.Forms.CheckBox)))
                {
                    if (ctrl.Tag.ToString() == key)
                    {
                        ((System.Windows.Forms.CheckBox)ctrl).Checked = (value == "1" ? true : false);
                        break;
                    }
                }

                foreach (Control ctrl in GARNOLIXDialogManager.GetAllTaggedControls(this, typeof(System.Windows.Forms.CheckedListBox)))
                {
                    if (ctrl.Tag.ToString() == key)
                    {
                        System.Windows.Forms.CheckedListBox ctrl1 = ctrl as System.Windows.Forms.CheckedListBox;
                        // Unchecking everything first makes the loaded list replace the current
                        // checks instead of adding to them. SetItemChecked raises ItemCheck, so
                        // _checkedCategories follows; the names hidden by the name filter are
                        // set there directly.
                        for (int i=0; i < ctrl1.Items.Count; i++) {
                            ctrl1.SetItemChecked(i, false);
                        }
                        _checkedCategories.Clear();

                        // Names not in the current scope's categories, and the empty part after
                        // the trailing ';', match no item and are ignored.
                        foreach (String st in value.Split(';')) {
                            // This lookup may trigger a category scan if the current scope has not
                            // been scanned yet.
                            if (GetCategoriesForCurrentScope().ContainsKey(st))
                                _checkedCategories.Add(st);
                            for (int i = 0; i < ctrl1.Items.Count; i++)
                            {
                                if (ctrl1.Items[i].ToString() == st)
                                {
                                    ctrl1.SetItemChecked(i, true);
                                }
                            }
                        }
                    }
                }
            }

        }


    }

    /// <summary>
    /// Writes every tagged control's value to a UTF-8 file as KEY=VALUE lines: text trimmed, check
    /// boxes as 1 or 0, and the category list as names each followed by ';'. For example, checked
    /// Doors and Walls give a line such as CATEGORYLIST=Doors;Walls; in the set's enumeration
    /// order. An existing file at the chosen path is overwritten.
    /// </summary>
    private void SaveConfigFile() {
        string initDir = Environment.GetFolderPath(Environment.SpecialFolder.Recent);

        string documentPath = m_Revit.ActiveUIDocument.Document.PathName;
        if (!string.IsNullOrEmpty(documentPath))
        {
            initDir = Path.GetFileNameWithoutExtension(documentPath) + FenraNexResource.CONFIG_DIALOG_DEFAULT_FILE_EXTEND;
        }

        String configFilePath = GARNOLIXDialogManager.SaveConfigDialog(initDir);
        if (string.IsNullOrEmpty(configFilePath))
        {
            return;
        }

        StringBuilder sb = new StringBuilder();

        foreach (Control ctrl in GARNOLIXDialogManager.GetAllTaggedControls(this, typeof(System.Windows.Forms.TextBox)))
        {
            sb.AppendLine(ctrl.Tag.ToString() + "=" + ((System.Windows.Forms.TextBox)ctrl).Text.Trim());
        }

        foreach (Control ctrl in GARNOLIXDialogManager.GetAllTaggedControls(this, typeof(System.Windows.Forms.CheckBox)))
        {
            sb.AppendLine(ctrl.Tag.ToString() + "=" + (((System.Windows.Forms.CheckBox)ctrl).Checked ? "1" : "0"));
        }

        foreach (Control ctrl in GARNOLIXDialogManager.GetAllTaggedControls(this, typeof(System.Windows.Forms.CheckedListBox)))
        {
            String tmpVal = string.Empty;
            // The checked names are taken from _checkedCategories, so those hidden by the name
            // filter are kept as well.
            foreach (Object checkedName in _checkedCategories)
            {
                tmpVal += checkedName.ToString() + ";";
            }

            sb.AppendLine(ctrl.Tag.ToString() + "=" + tmpVal);
        }

        File.WriteAllText(configFilePath, sb.ToString(), Encoding.UTF8);
    }


    /// <summary>
    /// The wait panel is hidden first. With the filter off, the Category Filter tab is removed but
    /// _checkedCategories is kept; validation and export ignore it while the filter is off.
    /// </summary>
    private void ShowHideCategoryList()
    {
      _pnlWait.Hide();
      if (_chkFilterByCategory.Checked)
        PopulateCategoryList();
      else
      {
          if (_tabExportOptions.TabPages.Contains(tabCategories))
          {
              _tabExportOptions.TabPages.Remove(tabCategories);
          }
       }
    }

    /// <summary>
    /// Resets the filter to all categories of the current scope checked, discarding earlier
    /// choices, and lists them without applying the name filter text; the tab is added back only if
    /// it is missing.
    /// </summary>
    private void PopulateCategoryList()
    {
        _checkedCategories.Clear();
        SortedDictionary<string, Autodesk.Revit.DB.Category> scopeCategories = GetCategoriesForCurrentScope();

        lbCategories.SuspendLayout();
        lbCategories.Items.Clear();
        foreach (string category in scopeCategories.Keys)
        {
            lbCategories.Items.Add(category, true);
            _checkedCategories.Add(category);
        }

        lbCategories.ResumeLayout();
        if (!_tabExportOptions.TabPages.Contains(tabCategories))
        {
            _tabExportOptions.TabPages.Add(tabCategories);            
        }
    }

    private SortedDictionary<string, Autodesk.Revit.DB.Category> GetCategoriesForCurrentScope()
    {
      ElementsExportScope currentScope = _chkExportScene.Checked ? ElementsExportScope.EntireScene : ElementsExportScope.SelectedElements;
      bool includeLinked = _chkIncludeLinked.Checked;
      // Keys with and without linked files are 100 apart; for example, a scope value s maps to s
      // with linked files and s + 100 without.
      int index = (int)currentScope + (includeLinked ? 0 : 100);

      SortedDictionary<string, Autodesk.Revit.DB.Category> result;
      if (!_categoriesByScope.TryGetValue(index, out result))
      {
        // On a cache miss the wait panel is shown and the form is disabled and repainted before
        // the scan, which runs on the UI thread. If the scan throws, the finally block restores
        // the form, nothing is cached, and the exception reaches the caller.
        _pnlWait.Show();
        this.Enabled = false;
        this.Refresh();
        this.Invalidate();
        try
        {
          result = _exporter.ScanCategories(currentScope, _chkIncludeLinked.Checked);
          _categoriesByScope.Add(index, result);
        }
        finally
        {
          _pnlWait.Hide();
          this.Enabled = true;
        }
      }
      return result;
    }


    /// <summary>
    /// Validate the UI settings before proceeding to export, and 
    /// return the reason if any problem is encountered.
    /// </summary>
    private bool ValidateOptions(out string reason)
    {
      reason = string.Empty;
      // A password of only whitespace is rejected, but the untrimmed text is what gets exported.
      if (cbPassword.Checked && string.IsNullOrEmpty(_txtPassword.Text.Trim()))
      {
        reason = "Please specify a valid password.";
        return false;
      }

      // Checked names count here even when the name filter currently hides them.
      if (_chkFilterByCategory.Checked && _checkedCategories.Count == 0)
      {
        reason = "Zero categories have been selected in the category filter.";
        return false;
      }

      return true;
    }


    /// <summary>
    /// Export the document.
    /// </summary>
    private void StartExport()
    {
      string error;
      if (!ValidateOptions(out error))
      {
        MessageBox.Show(error, FenraNexResource.MESSAGE_BOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      string initFileName = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
      string filepath = m_Revit.ActiveUIDocument.Document.PathName;
      if (!string.IsNullOrEmpty(filepath))
      {
          // A saved document seeds the file name, with a "_selection" suffix when only the
          // selection is exported; otherwise the dialog gets the Recent folder path.
          initFileName = Path.GetFileNameWithoutExtension(filepath) + (_chkExportScene.Checked ? string.Empty:"_selection") + FenraNexResource.SAVE_DIALOG_DEFAULT_FILE_EXTEND;
      }

      String exportFilePath = GARNOLIXDialogManager.SaveDialog(initFileName);
      // A cancelled save dialog returns empty, and the form stays open with nothing exported.
      if (!String.IsNullOrEmpty(exportFilePath))
      {
        ElementsExportScope currentScope = _chkExportScene.Checked ? ElementsExportScope.EntireScene : ElementsExportScope.SelectedElements;
        Dictionary<String, Autodesk.Revit.DB.Category> selectedCategories = null;

        // Family documents never get a category filter, so selectedCategories stays null for them,
        // as it does with the filter off.
        if (!m_Revit.ActiveUIDocument.Document.IsFamilyDocument && _chkFilterByCategory.Checked)
        {
          selectedCategories = new Dictionary<String, Autodesk.Revit.DB.Category>();
          SortedDictionary<string, Autodesk.Revit.DB.Category> allCategories = GetCategoriesForCurrentScope();
          foreach (Object chosenCat in _checkedCategories)
          {
            Autodesk.Revit.DB.Category category = null;
            // Checked names not found in the current scope's categories are dropped silently.
            if (allCategories.TryGetValue(chosenCat.ToString(), out category))
              selectedCategories.Add(chosenCat.ToString(), category);
          }
        }
        bool includeLinkedDocuments = _chkIncludeLinked.Checked;
        bool exportGrid = _chkExportGrid.Checked;

        // Read excel data
        List<List<string>> mappingTableData = null;
        // The mode is always 0 here.
        int mappingMode = 0;

        // A blank path skips the table and leaves mappingTableData null. A read failure shows the
        // reason and returns without exporting or closing the form.
        if (!String.IsNullOrEmpty(_txtMappingTablePath.Text.Trim())) {
            string reason = null;
            if (!ReadExcel(_txtMappingTablePath.Text.Trim(), out mappingTableData, out reason))
            {
                MessageBox.Show(reason, FenraNexResource.MESSAGE_BOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
        }

        // The password is passed only when protection is checked and is null otherwise; the text
        // patterns are trimmed.
        Settings settings = new Settings( currentScope, exportGrid, _chkExportAsGeometry.Checked,
            includeLinkedDocuments, false, cbPassword.Checked ? _txtPassword.Text : null, _txtMaterialPattern.Text.Trim(), _txtUtilityPattern.Text.Trim(),_txtDisplaynamePattern.Text.Trim(), _txtMetaDataKeys.Text.Trim(),
            _chkTemplateFromDisplayName.Checked,_chkLabelsFromDisplayName.Checked,_chkForceGenericToEquipment.Checked, _chkExportPoc.Checked, _chkExportElementID.Checked, _chkMergeAssembly.Checked, mappingTableData, mappingMode, selectedCategories
        );

        // FAILURE and CANCEL both set DialogResult to Cancel and show a warning; only success sets
        // OK and disposes the exporter. The form closes in all three cases.
        Exporter.ExportStatus exportStatus = _exporter.ExportToFile(exportFilePath, settings);
        if (Exporter.ExportStatus.FAILURE == exportStatus)
        {
          DialogResult = DialogResult.Cancel;
          MessageBox.Show(FenraNexResource.ERR_SAVE_FILE_FAILED, FenraNexResource.MESSAGE_BOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        else if (Exporter.ExportStatus.CANCEL == exportStatus)
        {
          DialogResult = DialogResult.Cancel;
          MessageBox.Show(FenraNexResource.CANCEL_FILE_NOT_SAVED, FenraNexResource.MESSAGE_BOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        else
        {
          DialogResult = DialogResult.OK;

          _exporter.Dispose();
          _exporter = null;
        }

        Close();
      }
    }

    /// <summary>
    /// Sets the title and picks defaults from the current selection. With no selected elements, the
    /// scene is exported with the building grid and the selection option is disabled; otherwise the
    /// selection is chosen and the grid is off. These overwrite the saved grid setting.
    /// </summary>
    private void ApplyLocale(Autodesk.Revit.UI.UIApplication revit)
    {
      Text = FenraNexResource.MESSAGE_BOX_TITLE;
      // Use any selected elements as the default value when the dialog appears (extra logic for wanting only selection).
      ICollection<ElementId> selected = revit.ActiveUIDocument.Selection.GetElementIds();
      if( selected.Count == 0)
      {
        _chkExportScene.Checked = true;
        _chkExportSelection.Enabled = false;
        _chkExportGrid.Checked = true;
      }
      else
      {
        _chkExportSelection.Checked = true;
        _chkExportSelection.Enabled = true;
        _chkExportGrid.Checked = false;
      }

      // Include linked is checked exactly when the document has linked files, overriding the saved
      // value.
      _chkIncludeLinked.Checked = _exporter.HasLinkedDocuments;
      _chkIncludeLinked.Enabled = _chkExportScene.Checked && _exporter.HasLinkedDocuments;
      cbPasswordShowChars.Enabled = _txtPassword.Enabled = cbPassword.Checked;

      // Called last so the category tab reflects the final scope and linked state.
      ShowHideCategoryList();
    }

    /// <summary>
    /// Copies saved user settings into the controls; SaveFormSettings writes back the same values.
    /// The password and the export scope are not among them.
    /// </summary>
    private void ApplyFormSettings()
    {
        _chkExportElementID.Checked = global::FenraNex.Properties.Settings.Default.ExportElementID;
        _chkExportGrid.Checked = global::FenraNex.Properties.Settings.Default.ExportGrid;
        _chkExportPoc.Checked = global::FenraNex.Properties.Settings.Default.ExportPoc;
        _chkMergeAssembly.Checked = global::FenraNex.Properties.Settings.Default.MergeAssembly;
        _chkExportAsGeometry.Checked = global::FenraNex.Properties.Settings.Default.ExportAsGeometry;
        _chkForceGenericToEquipment.Checked = global::FenraNex.Properties.Settings.Default.ForceGenericToEquipment;
        _chkLabelsFromDisplayName.Checked = global::FenraNex.Properties.Settings.Default.LabelsFromDisplayName;
        _chkTemplateFromDisplayName.Checked = global::FenraNex.Properties.Settings.Default.TemplateFromDisplayName;

        _chkFilterByCategory.Checked = global::FenraNex.Properties.Settings.Default.FilterByCategory;
        _chkIncludeLinked.Checked = global::FenraNex.Properties.Settings.Default.IncludeLinked;
        _txtCatFilter.Text = global::FenraNex.Properties.Settings.Default.CatFilter;
        _txtDisplaynamePattern.Text = global::FenraNex.Properties.Settings.Default.DisplaynamePattern;
        _txtMaterialPattern.Text = global::FenraNex.Properties.Settings.Default.MaterialPattern;
        _txtMetaDataKeys.Text = global::FenraNex.Properties.Settings.Default.MetaDataKeys;
        _txtUtilityPattern.Text = global::FenraNex.Properties.Settings.Default.UtilityPattern;
        _txtMappingTablePath.Text = global::FenraNex.Properties.Settings.Default.MappingTableFilePath;
    }

    private void SaveFormSettings()
    {
        global::FenraNex.Properties.Settings.Default.ExportElementID = _chkExportElementID.Checked;
        global::FenraNex.Properties.Settings.Default.ExportGrid = _chkExportGrid.Checked;
        global::FenraNex.Properties.Settings.Default.ExportPoc = _chkExportPoc.Checked;
        global::FenraNex.Properties.Settings.Default.MergeAssembly = _chkMergeAssembly.Checked;
        global::FenraNex.Properties.Settings.Default.ExportAsGeometry = _chkExportAsGeometry.Checked;
        global::FenraNex.Properties.Settings.Default.ForceGenericToEquipment = _chkForceGenericToEquipment.Checked;
        global::FenraNex.Properties.Settings.Default.LabelsFromDisplayName = _chkLabelsFromDisplayName.Checked;
        global::FenraNex.Properties.Settings.Default.TemplateFromDisplayName = _chkTemplateFromDisplayName.Checked;

        global::FenraNex.Properties.Settings.Default.FilterByCategory = _chkFilterByCategory.Checked;
        global::FenraNex.Properties.Settings.Default.IncludeLinked = _chkIncludeLinked.Checked;
        global::FenraNex.Properties.Settings.Default.CatFilter = _txtCatFilter.Text;
        global::FenraNex.Properties.Settings.Default.DisplaynamePattern = _txtDisplaynamePattern.Text;
        global::FenraNex.Properties.Settings.Default.MaterialPattern = _txtMaterialPattern.Text;
        global::FenraNex.Properties.Settings.Default.MetaDataKeys = _txtMetaDataKeys.Text;
        global::FenraNex.Properties.Settings.Default.UtilityPattern = _txtUtilityPattern.Text;
        global::FenraNex.Properties.Settings.Default.MappingTableFilePath = _txtMappingTablePath.Text;
        // Persists the user settings so the next dialog opened starts from them.
        global::FenraNex.Properties.Settings.Default.Save();

    }

    /// <summary>
    /// Reads the first sheet of an .xls or .xlsx workbook into rows of trimmed cell strings and
    /// requires every row to have the same cell count as the first row.
    /// </summary>
    private Boolean ReadExcel(String fileName, out List<List<string>> mappingTableData, out String reason) {
        reason = null;
        mappingTableData = new List<List<string>>();

        try
        {
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                IWorkbook workbook;
                // The workbook type is chosen by the extension text in the name: an occurrence of
                // ".xlsx" selects XSSF, otherwise ".xls" selects HSSF. Other names throw, and the
                // message becomes the returned reason.
                if (fileName.IndexOf(".xlsx") > 0) // 2007 version
                    workbook = new XSSFWorkbook(file);
                else if (fileName.IndexOf(".xls") > 0) // 2003 version
                    workbook = new HSSFWorkbook(file);
                else
                    throw new Exception("Unsupported file extension");

                ISheet sheet = workbook.GetSheetAt(0);

                if (sheet != null)
                {
                    for (int rowIndex = 0, lastRowIndex = sheet.LastRowNum; rowIndex <= lastRowIndex; rowIndex++)
                    {
                        IRow row = sheet.GetRow(rowIndex);
                        if (row == null)
                        {
                            // Lowering the bound below the current index ends the loop, so reading
                            // stops at the first missing row and any later rows are ignored.
                            lastRowIndex = rowIndex - 1;
                        }
                        else
                        {

                            List<string> rowLine = new List<string>();

                            for (int cellIndex = 0, lastCellIndex = row.LastCellNum; cellIndex <= lastCellIndex; cellIndex++)
                            {
                                ICell cell = row.GetCell(cellIndex);
                                if (cell == null)
                                {
                                    // Likewise, reading a row stops at its first missing cell, so
                                    // a gap in a row shortens it.
                                    lastCellIndex = cellIndex - 1;
                                }
                                else
                                {
                                    // Any exception here, such as failing to open the file or to
                                    // read a cell as text, is caught below and returned as the
                                    // reason with null data.
                                    rowLine.Add(cell.StringCellValue.Trim());
                                }
                            }
                            mappingTableData.Add(rowLine);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            mappingTableData = null;
            reason = ex.Message;
            return false;
        }

        // Consistency check
        int len = -1;
        // For example, a first row of three cells followed by a row of two gives "Mismatch in cell
        // counts: 2 vs 3". An empty sheet passes with an empty list.
        foreach (List<string> line in mappingTableData) 
        {
            if (len == -1) 
            {
                len = line.Count;
            } 
            else if (len != line.Count ) 
            {
                reason = String.Format("Mismatch in cell counts: {0} vs {1}", line.Count, len);
                return false;
            }
        }

        return true;
    }
    }
}
