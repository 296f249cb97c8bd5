using System.Windows.Forms;

namespace FenraNex
{
    partial class FenraNexForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FenraNexForm));
            this._btnCancel = new System.Windows.Forms.Button();
            this._btnSave = new System.Windows.Forms.Button();
            this._tabExportOptions = new System.Windows.Forms.TabControl();
            this.tabOptions = new System.Windows.Forms.TabPage();
            this._grpExportScope = new System.Windows.Forms.GroupBox();
            this._pnlWait = new System.Windows.Forms.Panel();
            this._lbWait = new System.Windows.Forms.Label();
            this._chkExportSelection = new System.Windows.Forms.RadioButton();
            this._chkIncludeLinked = new System.Windows.Forms.CheckBox();
            this._chkExportScene = new System.Windows.Forms.RadioButton();
            this._grpExportOptions = new System.Windows.Forms.GroupBox();
            this._chkMergeAssembly = new System.Windows.Forms.CheckBox();
            this._chkExportElementID = new System.Windows.Forms.CheckBox();
            this._chkExportPoc = new System.Windows.Forms.CheckBox();
            this._chkForceGenericToEquipment = new System.Windows.Forms.CheckBox();
            this._chkLabelsFromDisplayName = new System.Windows.Forms.CheckBox();
            this._chkTemplateFromDisplayName = new System.Windows.Forms.CheckBox();
            this._chkExportAsGeometry = new System.Windows.Forms.CheckBox();
            this._grpPropOverride = new System.Windows.Forms.GroupBox();
            this._lblMetaDataKeys = new System.Windows.Forms.Label();
            this._txtMetaDataKeys = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this._txtDisplaynamePattern = new System.Windows.Forms.TextBox();
            this._lblMaterialPattern = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._lblUtilityPattern = new System.Windows.Forms.Label();
            this._lblPatternInfo = new System.Windows.Forms.Label();
            this._txtMaterialPattern = new System.Windows.Forms.TextBox();
            this._txtUtilityPattern = new System.Windows.Forms.TextBox();
            this.cbPasswordShowChars = new System.Windows.Forms.CheckBox();
            this._chkFilterByCategory = new System.Windows.Forms.CheckBox();
            this.cbPassword = new System.Windows.Forms.CheckBox();
            this._chkExportGrid = new System.Windows.Forms.CheckBox();
            this._lblPassword = new System.Windows.Forms.Label();
            this._txtPassword = new System.Windows.Forms.TextBox();
            this.tabCategories = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this._txtCatFilter = new System.Windows.Forms.TextBox();
            this.lbCategories = new System.Windows.Forms.CheckedListBox();
            this.btnCheckNone = new System.Windows.Forms.Button();
            this.btnCheckAll = new System.Windows.Forms.Button();
            this._btnAbout = new System.Windows.Forms.Button();
            this._btnHelp = new System.Windows.Forms.Button();
            this._btnConfig = new System.Windows.Forms.Button();
            this._ctxMenuConfig = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._ctxItemConfigLoad = new System.Windows.Forms.ToolStripMenuItem();
            this._ctxItemConfigSave = new System.Windows.Forms.ToolStripMenuItem();
            this._grpMappingTable = new System.Windows.Forms.GroupBox();
            this._lblMappingTable = new System.Windows.Forms.Label();
            this._txtMappingTablePath = new System.Windows.Forms.TextBox();
            this._btnBrowseMappingTableFile = new System.Windows.Forms.Button();
            this._tabExportOptions.SuspendLayout();
            this.tabOptions.SuspendLayout();
            this._grpExportScope.SuspendLayout();
            this._pnlWait.SuspendLayout();
            this._grpExportOptions.SuspendLayout();
            this._grpPropOverride.SuspendLayout();
            this.tabCategories.SuspendLayout();
            this._ctxMenuConfig.SuspendLayout();
            this._grpMappingTable.SuspendLayout();
            this.SuspendLayout();
            // 
            // _btnCancel
            // 
            this._btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(331, 617);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 23);
            this._btnCancel.TabIndex = 4;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            this._btnCancel.Click += new System.EventHandler(this.OnButtonCancelClick);
            // 
            // _btnSave
            // 
            this._btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnSave.Location = new System.Drawing.Point(250, 617);
            this._btnSave.Name = "_btnSave";
            this._btnSave.Size = new System.Drawing.Size(75, 23);
            this._btnSave.TabIndex = 3;
            this._btnSave.Text = "Export";
            this._btnSave.UseVisualStyleBackColor = true;
            this._btnSave.Click += new System.EventHandler(this.OnButtonSaveClick);
            // 
            // _tabExportOptions
            // 
            this._tabExportOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._tabExportOptions.Controls.Add(this.tabOptions);
            this._tabExportOptions.Controls.Add(this.tabCategories);
            this._tabExportOptions.Location = new System.Drawing.Point(12, 12);
            this._tabExportOptions.Name = "_tabExportOptions";
            this._tabExportOptions.SelectedIndex = 0;
            this._tabExportOptions.Size = new System.Drawing.Size(398, 596);
            this._tabExportOptions.TabIndex = 2;
            // 
            // tabOptions
            // 
            this.tabOptions.BackColor = System.Drawing.SystemColors.Control;
            this.tabOptions.Controls.Add(this._grpExportScope);
            this.tabOptions.Controls.Add(this._grpExportOptions);
            this.tabOptions.Location = new System.Drawing.Point(4, 22);
            this.tabOptions.Name = "tabOptions";
            this.tabOptions.Size = new System.Drawing.Size(390, 570);
            this.tabOptions.TabIndex = 0;
            this.tabOptions.Text = "Options";
            // 
            // _grpExportScope
            // 
            this._grpExportScope.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._grpExportScope.Controls.Add(this._pnlWait);
            this._grpExportScope.Controls.Add(this._chkExportSelection);
            this._grpExportScope.Controls.Add(this._chkIncludeLinked);
            this._grpExportScope.Controls.Add(this._chkExportScene);
            this._grpExportScope.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._grpExportScope.Location = new System.Drawing.Point(12, 8);
            this._grpExportScope.Name = "_grpExportScope";
            this._grpExportScope.Size = new System.Drawing.Size(363, 112);
            this._grpExportScope.TabIndex = 1;
            this._grpExportScope.TabStop = false;
            this._grpExportScope.Text = "Export scope";
            // 
            // _pnlWait
            // 
            this._pnlWait.BackColor = System.Drawing.Color.WhiteSmoke;
            this._pnlWait.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._pnlWait.Controls.Add(this._lbWait);
            this._pnlWait.Location = new System.Drawing.Point(59, 83);
            this._pnlWait.Name = "_pnlWait";
            this._pnlWait.Size = new System.Drawing.Size(210, 49);
            this._pnlWait.TabIndex = 0;
            // 
            // _lbWait
            // 
            this._lbWait.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lbWait.Location = new System.Drawing.Point(13, 16);
            this._lbWait.Name = "_lbWait";
            this._lbWait.Size = new System.Drawing.Size(188, 23);
            this._lbWait.TabIndex = 0;
            this._lbWait.Text = "Collecting categories. Please wait...";
            // 
            // _chkExportSelection
            // 
            this._chkExportSelection.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._chkExportSelection.Location = new System.Drawing.Point(6, 79);
            this._chkExportSelection.Name = "_chkExportSelection";
            this._chkExportSelection.Size = new System.Drawing.Size(104, 24);
            this._chkExportSelection.TabIndex = 0;
            this._chkExportSelection.Text = "Export selection";
            this._chkExportSelection.UseVisualStyleBackColor = true;
            this._chkExportSelection.CheckedChanged += new System.EventHandler(this.OnExportScopeChanged);
            // 
            // _chkIncludeLinked
            // 
            this._chkIncludeLinked.Checked = true;
            this._chkIncludeLinked.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkIncludeLinked.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._chkIncludeLinked.Location = new System.Drawing.Point(25, 49);
            this._chkIncludeLinked.Name = "_chkIncludeLinked";
            this._chkIncludeLinked.Size = new System.Drawing.Size(221, 24);
            this._chkIncludeLinked.TabIndex = 1;
            this._chkIncludeLinked.Tag = "INCLUDELINKED";
            this._chkIncludeLinked.Text = "Include linked Revit files";
            this._chkIncludeLinked.UseVisualStyleBackColor = true;
            this._chkIncludeLinked.CheckedChanged += new System.EventHandler(this.OnIncludeLinkedModelsChanged);
            // 
            // _chkExportScene
            // 
            this._chkExportScene.Checked = true;
            this._chkExportScene.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._chkExportScene.Location = new System.Drawing.Point(6, 19);
            this._chkExportScene.Name = "_chkExportScene";
            this._chkExportScene.Size = new System.Drawing.Size(104, 24);
            this._chkExportScene.TabIndex = 2;
            this._chkExportScene.TabStop = true;
            this._chkExportScene.Text = "Export scene";
            this._chkExportScene.UseVisualStyleBackColor = true;
            this._chkExportScene.CheckedChanged += new System.EventHandler(this.OnExportScopeChanged);
            // 
            // _grpExportOptions
            // 
            this._grpExportOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._grpExportOptions.Controls.Add(this._chkMergeAssembly);
            this._grpExportOptions.Controls.Add(this._chkExportElementID);
            this._grpExportOptions.Controls.Add(this._chkExportPoc);
            this._grpExportOptions.Controls.Add(this._chkForceGenericToEquipment);
            this._grpExportOptions.Controls.Add(this._chkLabelsFromDisplayName);
            this._grpExportOptions.Controls.Add(this._chkTemplateFromDisplayName);
            this._grpExportOptions.Controls.Add(this._chkExportAsGeometry);
            this._grpExportOptions.Controls.Add(this._grpPropOverride);
            this._grpExportOptions.Controls.Add(this.cbPasswordShowChars);
            this._grpExportOptions.Controls.Add(this._chkFilterByCategory);
            this._grpExportOptions.Controls.Add(this.cbPassword);
            this._grpExportOptions.Controls.Add(this._chkExportGrid);
            this._grpExportOptions.Controls.Add(this._lblPassword);
            this._grpExportOptions.Controls.Add(this._txtPassword);
            this._grpExportOptions.Location = new System.Drawing.Point(12, 127);
            this._grpExportOptions.Name = "_grpExportOptions";
            this._grpExportOptions.Size = new System.Drawing.Size(363, 433);
            this._grpExportOptions.TabIndex = 0;
            this._grpExportOptions.TabStop = false;
            this._grpExportOptions.Text = "Export options";
            // 
            // _chkMergeAssembly
            // 
            this._chkMergeAssembly.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._chkMergeAssembly.Location = new System.Drawing.Point(161, 118);
            this._chkMergeAssembly.Name = "_chkMergeAssembly";
            this._chkMergeAssembly.Size = new System.Drawing.Size(173, 24);
            this._chkMergeAssembly.TabIndex = 20;
            this._chkMergeAssembly.Tag = "MERGEASSEMBLYFAMILIES";
            this._chkMergeAssembly.Text = "Merge Assembly Families";
            this._chkMergeAssembly.UseVisualStyleBackColor = true;
            // 
            // _chkExportElementID
            // 
            this._chkExportElementID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._chkExportElementID.Location = new System.Drawing.Point(6, 91);
            this._chkExportElementID.Name = "_chkExportElementID";
            this._chkExportElementID.Size = new System.Drawing.Size(146, 24);
            this._chkExportElementID.TabIndex = 19;
            this._chkExportElementID.Tag = "EXPORTELEMENTID";
            this._chkExportElementID.Text = "Export element ID";
            this._chkExportElementID.UseVisualStyleBackColor = true;
            // 
            // _chkExportPoc
            // 
            this._chkExportPoc.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._chkExportPoc.Location = new System.Drawing.Point(6, 67);
            this._chkExportPoc.Name = "_chkExportPoc";
            this._chkExportPoc.Size = new System.Drawing.Size(146, 24);
            this._chkExportPoc.TabIndex = 18;
            this._chkExportPoc.Tag = "EXPORTPOC";
            this._chkExportPoc.Text = "Export POC";
            this._chkExportPoc.UseVisualStyleBackColor = true;
            // 
            // _chkForceGenericToEquipment
            // 
            this._chkForceGenericToEquipment.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._chkForceGenericToEquipment.Location = new System.Drawing.Point(161, 43);
            this._chkForceGenericToEquipment.Name = "_chkForceGenericToEquipment";
            this._chkForceGenericToEquipment.Size = new System.Drawing.Size(173, 24);
            this._chkForceGenericToEquipment.TabIndex = 17;
            this._chkForceGenericToEquipment.Tag = "GENERICMODELASEQUIPMENT";
            this._chkForceGenericToEquipment.Text = "Generic Model as equipment";
            this._chkForceGenericToEquipment.UseVisualStyleBackColor = true;
            // 
            // _chkLabelsFromDisplayName
            // 
            this._chkLabelsFromDisplayName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._chkLabelsFromDisplayName.Location = new System.Drawing.Point(161, 91);
            this._chkLabelsFromDisplayName.Name = "_chkLabelsFromDisplayName";
            this._chkLabelsFromDisplayName.Size = new System.Drawing.Size(173, 24);
            this._chkLabelsFromDisplayName.TabIndex = 16;
            this._chkLabelsFromDisplayName.Tag = "LABELSFROMDISPLAYNAME";
            this._chkLabelsFromDisplayName.Text = "Labels from display name";
            this._chkLabelsFromDisplayName.UseVisualStyleBackColor = true;
            this._chkLabelsFromDisplayName.CheckedChanged += new System.EventHandler(this._chkLabelsFromDisplayName_CheckedChanged);
            // 
            // _chkTemplateFromDisplayName
            // 
            this._chkTemplateFromDisplayName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._chkTemplateFromDisplayName.Location = new System.Drawing.Point(161, 67);
            this._chkTemplateFromDisplayName.Name = "_chkTemplateFromDisplayName";
            this._chkTemplateFromDisplayName.Size = new System.Drawing.Size(173, 24);
            this._chkTemplateFromDisplayName.TabIndex = 15;
            this._chkTemplateFromDisplayName.Tag = "TEMPLATEFROMDISPLAYNAME";
            this._chkTemplateFromDisplayName.Text = "Template from display name";
            this._chkTemplateFromDisplayName.UseVisualStyleBackColor = true;
            this._chkTemplateFromDisplayName.CheckedChanged += new System.EventHandler(this._chkTemplateFromDisplayName_CheckedChanged);
            // 
            // _chkExportAsGeometry
            // 
            this._chkExportAsGeometry.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._chkExportAsGeometry.Location = new System.Drawing.Point(161, 19);
            this._chkExportAsGeometry.Name = "_chkExportAsGeometry";
            this._chkExportAsGeometry.Size = new System.Drawing.Size(173, 24);
            this._chkExportAsGeometry.TabIndex = 14;
            this._chkExportAsGeometry.Tag = "EXPORTASGEOMETRY";
            this._chkExportAsGeometry.Text = "Export as geometry";
            this._chkExportAsGeometry.UseVisualStyleBackColor = true;
            this._chkExportAsGeometry.CheckedChanged += new System.EventHandler(this._chkExportAsGeometry_CheckedChanged);
            // 
            // _grpPropOverride
            // 
            this._grpPropOverride.Controls.Add(this._grpMappingTable);
            this._grpPropOverride.Controls.Add(this._lblMetaDataKeys);
            this._grpPropOverride.Controls.Add(this._txtMetaDataKeys);
            this._grpPropOverride.Controls.Add(this.label3);
            this._grpPropOverride.Controls.Add(this._txtDisplaynamePattern);
            this._grpPropOverride.Controls.Add(this._lblMaterialPattern);
            this._grpPropOverride.Controls.Add(this.label2);
            this._grpPropOverride.Controls.Add(this._lblUtilityPattern);
            this._grpPropOverride.Controls.Add(this._lblPatternInfo);
            this._grpPropOverride.Controls.Add(this._txtMaterialPattern);
            this._grpPropOverride.Controls.Add(this._txtUtilityPattern);
            this._grpPropOverride.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._grpPropOverride.Location = new System.Drawing.Point(6, 147);
            this._grpPropOverride.Margin = new System.Windows.Forms.Padding(2);
            this._grpPropOverride.Name = "_grpPropOverride";
            this._grpPropOverride.Padding = new System.Windows.Forms.Padding(2);
            this._grpPropOverride.Size = new System.Drawing.Size(352, 197);
            this._grpPropOverride.TabIndex = 13;
            this._grpPropOverride.TabStop = false;
            this._grpPropOverride.Text = "Override properties";
            // 
            // _lblMetaDataKeys
            // 
            this._lblMetaDataKeys.AutoSize = true;
            this._lblMetaDataKeys.Location = new System.Drawing.Point(15, 93);
            this._lblMetaDataKeys.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._lblMetaDataKeys.Name = "_lblMetaDataKeys";
            this._lblMetaDataKeys.Size = new System.Drawing.Size(55, 13);
            this._lblMetaDataKeys.TabIndex = 15;
            this._lblMetaDataKeys.Text = "Metadata:";
            // 
            // _txtMetaDataKeys
            // 
            this._txtMetaDataKeys.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._txtMetaDataKeys.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._txtMetaDataKeys.Location = new System.Drawing.Point(80, 90);
            this._txtMetaDataKeys.Margin = new System.Windows.Forms.Padding(2);
            this._txtMetaDataKeys.Name = "_txtMetaDataKeys";
            this._txtMetaDataKeys.Size = new System.Drawing.Size(268, 20);
            this._txtMetaDataKeys.TabIndex = 16;
            this._txtMetaDataKeys.Tag = "METADATAKEYS";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(-1, 69);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "Display name:";
            // 
            // _txtDisplaynamePattern
            // 
            this._txtDisplaynamePattern.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._txtDisplaynamePattern.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._txtDisplaynamePattern.Location = new System.Drawing.Point(80, 66);
            this._txtDisplaynamePattern.Margin = new System.Windows.Forms.Padding(2);
            this._txtDisplaynamePattern.Name = "_txtDisplaynamePattern";
            this._txtDisplaynamePattern.Size = new System.Drawing.Size(268, 20);
            this._txtDisplaynamePattern.TabIndex = 14;
            this._txtDisplaynamePattern.Tag = "DISPLAYNAMEOVERRIDE";
            this._txtDisplaynamePattern.Text = "*NOZZLE NO";
            // 
            // _lblMaterialPattern
            // 
            this._lblMaterialPattern.AutoSize = true;
            this._lblMaterialPattern.Location = new System.Drawing.Point(25, 20);
            this._lblMaterialPattern.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._lblMaterialPattern.Name = "_lblMaterialPattern";
            this._lblMaterialPattern.Size = new System.Drawing.Size(47, 13);
            this._lblMaterialPattern.TabIndex = 7;
            this._lblMaterialPattern.Text = "Material:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(81, 128);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(116, 13);
            this.label2.TabIndex = 12;
            this.label2.Text = "Leave blank for default";
            // 
            // _lblUtilityPattern
            // 
            this._lblUtilityPattern.AutoSize = true;
            this._lblUtilityPattern.Location = new System.Drawing.Point(37, 44);
            this._lblUtilityPattern.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._lblUtilityPattern.Name = "_lblUtilityPattern";
            this._lblUtilityPattern.Size = new System.Drawing.Size(35, 13);
            this._lblUtilityPattern.TabIndex = 8;
            this._lblUtilityPattern.Text = "Utility:";
            // 
            // _lblPatternInfo
            // 
            this._lblPatternInfo.AutoSize = true;
            this._lblPatternInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblPatternInfo.Location = new System.Drawing.Point(81, 115);
            this._lblPatternInfo.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._lblPatternInfo.Name = "_lblPatternInfo";
            this._lblPatternInfo.Size = new System.Drawing.Size(178, 13);
            this._lblPatternInfo.TabIndex = 11;
            this._lblPatternInfo.Text = "Wildcards like ? and * are supported";
            // 
            // _txtMaterialPattern
            // 
            this._txtMaterialPattern.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._txtMaterialPattern.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._txtMaterialPattern.Location = new System.Drawing.Point(80, 17);
            this._txtMaterialPattern.Margin = new System.Windows.Forms.Padding(2);
            this._txtMaterialPattern.Name = "_txtMaterialPattern";
            this._txtMaterialPattern.Size = new System.Drawing.Size(268, 20);
            this._txtMaterialPattern.TabIndex = 9;
            this._txtMaterialPattern.Tag = "MATERIALOVERRIDE";
            this._txtMaterialPattern.Text = "??MATERIAL";
            // 
            // _txtUtilityPattern
            // 
            this._txtUtilityPattern.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._txtUtilityPattern.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._txtUtilityPattern.Location = new System.Drawing.Point(80, 42);
            this._txtUtilityPattern.Margin = new System.Windows.Forms.Padding(2);
            this._txtUtilityPattern.Name = "_txtUtilityPattern";
            this._txtUtilityPattern.Size = new System.Drawing.Size(268, 20);
            this._txtUtilityPattern.TabIndex = 10;
            this._txtUtilityPattern.Tag = "UTILITYOVERRIDE";
            this._txtUtilityPattern.Text = "??UTILITY";
            // 
            // cbPasswordShowChars
            // 
            this.cbPasswordShowChars.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbPasswordShowChars.Location = new System.Drawing.Point(80, 402);
            this.cbPasswordShowChars.Name = "cbPasswordShowChars";
            this.cbPasswordShowChars.Size = new System.Drawing.Size(119, 24);
            this.cbPasswordShowChars.TabIndex = 2;
            this.cbPasswordShowChars.Text = "Show characters";
            this.cbPasswordShowChars.UseVisualStyleBackColor = true;
            this.cbPasswordShowChars.CheckedChanged += new System.EventHandler(this.OnPasswordShowCharsCheckChanged);
            // 
            // _chkFilterByCategory
            // 
            this._chkFilterByCategory.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._chkFilterByCategory.Location = new System.Drawing.Point(6, 19);
            this._chkFilterByCategory.Name = "_chkFilterByCategory";
            this._chkFilterByCategory.Size = new System.Drawing.Size(146, 24);
            this._chkFilterByCategory.TabIndex = 1;
            this._chkFilterByCategory.Tag = "USECATEGORY";
            this._chkFilterByCategory.Text = "Use category filter";
            this._chkFilterByCategory.UseVisualStyleBackColor = true;
            this._chkFilterByCategory.CheckedChanged += new System.EventHandler(this.OnFilterByCategoryCheckChanged);
            // 
            // cbPassword
            // 
            this.cbPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbPassword.Location = new System.Drawing.Point(10, 355);
            this.cbPassword.Name = "cbPassword";
            this.cbPassword.Size = new System.Drawing.Size(272, 24);
            this.cbPassword.TabIndex = 6;
            this.cbPassword.Text = "Password-protect export file";
            this.cbPassword.UseVisualStyleBackColor = true;
            this.cbPassword.CheckedChanged += new System.EventHandler(this.OnPasswordCheckChanged);
            // 
            // _chkExportGrid
            // 
            this._chkExportGrid.Checked = true;
            this._chkExportGrid.CheckState = System.Windows.Forms.CheckState.Checked;
            this._chkExportGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._chkExportGrid.Location = new System.Drawing.Point(6, 41);
            this._chkExportGrid.Name = "_chkExportGrid";
            this._chkExportGrid.Size = new System.Drawing.Size(146, 24);
            this._chkExportGrid.TabIndex = 3;
            this._chkExportGrid.Tag = "EXPORTBUILDINGGRID";
            this._chkExportGrid.Text = "Export building grid";
            this._chkExportGrid.UseVisualStyleBackColor = true;
            // 
            // _lblPassword
            // 
            this._lblPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblPassword.Location = new System.Drawing.Point(6, 383);
            this._lblPassword.Name = "_lblPassword";
            this._lblPassword.Size = new System.Drawing.Size(67, 17);
            this._lblPassword.TabIndex = 4;
            this._lblPassword.Text = "Password:";
            // 
            // _txtPassword
            // 
            this._txtPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._txtPassword.Location = new System.Drawing.Point(80, 381);
            this._txtPassword.Name = "_txtPassword";
            this._txtPassword.Size = new System.Drawing.Size(274, 20);
            this._txtPassword.TabIndex = 5;
            this._txtPassword.UseSystemPasswordChar = true;
            // 
            // tabCategories
            // 
            this.tabCategories.BackColor = System.Drawing.SystemColors.Control;
            this.tabCategories.Controls.Add(this.label1);
            this.tabCategories.Controls.Add(this._txtCatFilter);
            this.tabCategories.Controls.Add(this.lbCategories);
            this.tabCategories.Controls.Add(this.btnCheckNone);
            this.tabCategories.Controls.Add(this.btnCheckAll);
            this.tabCategories.Location = new System.Drawing.Point(4, 22);
            this.tabCategories.Name = "tabCategories";
            this.tabCategories.Size = new System.Drawing.Size(390, 508);
            this.tabCategories.TabIndex = 1;
            this.tabCategories.Text = "Category Filter";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "Filter by name:";
            // 
            // _txtCatFilter
            // 
            this._txtCatFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._txtCatFilter.Location = new System.Drawing.Point(103, 11);
            this._txtCatFilter.Name = "_txtCatFilter";
            this._txtCatFilter.Size = new System.Drawing.Size(267, 20);
            this._txtCatFilter.TabIndex = 1;
            this._txtCatFilter.Tag = "CATEGORYFILTER";
            this._txtCatFilter.TextChanged += new System.EventHandler(this.OnCategoryFilterChanged);
            // 
            // lbCategories
            // 
            this.lbCategories.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbCategories.CheckOnClick = true;
            this.lbCategories.FormattingEnabled = true;
            this.lbCategories.Location = new System.Drawing.Point(13, 39);
            this.lbCategories.Name = "lbCategories";
            this.lbCategories.Size = new System.Drawing.Size(357, 274);
            this.lbCategories.Sorted = true;
            this.lbCategories.TabIndex = 2;
            this.lbCategories.Tag = "CATEGORYLIST";
            this.lbCategories.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnCategoryItemCheckChanged);
            // 
            // btnCheckNone
            // 
            this.btnCheckNone.Location = new System.Drawing.Point(192, 334);
            this.btnCheckNone.Name = "btnCheckNone";
            this.btnCheckNone.Size = new System.Drawing.Size(75, 23);
            this.btnCheckNone.TabIndex = 3;
            this.btnCheckNone.Text = "Select none";
            this.btnCheckNone.UseVisualStyleBackColor = false;
            this.btnCheckNone.Click += new System.EventHandler(this.OnButtonNoneClicked);
            // 
            // btnCheckAll
            // 
            this.btnCheckAll.Location = new System.Drawing.Point(111, 334);
            this.btnCheckAll.Name = "btnCheckAll";
            this.btnCheckAll.Size = new System.Drawing.Size(75, 23);
            this.btnCheckAll.TabIndex = 4;
            this.btnCheckAll.Text = "Select all";
            this.btnCheckAll.UseVisualStyleBackColor = false;
            this.btnCheckAll.Click += new System.EventHandler(this.OnButtonAllClicked);
            // 
            // _btnAbout
            // 
            this._btnAbout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._btnAbout.Location = new System.Drawing.Point(18, 617);
            this._btnAbout.Name = "_btnAbout";
            this._btnAbout.Size = new System.Drawing.Size(55, 23);
            this._btnAbout.TabIndex = 1;
            this._btnAbout.Text = "About";
            this._btnAbout.UseVisualStyleBackColor = false;
            this._btnAbout.Click += new System.EventHandler(this.OnButtonAboutClick);
            // 
            // _btnHelp
            // 
            this._btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._btnHelp.Location = new System.Drawing.Point(79, 617);
            this._btnHelp.Name = "_btnHelp";
            this._btnHelp.Size = new System.Drawing.Size(55, 23);
            this._btnHelp.TabIndex = 0;
            this._btnHelp.Text = "Help";
            this._btnHelp.UseVisualStyleBackColor = false;
            this._btnHelp.Click += new System.EventHandler(this.OnButtonHelpClick);
            // 
            // _btnConfig
            // 
            this._btnConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._btnConfig.Location = new System.Drawing.Point(147, 617);
            this._btnConfig.Name = "_btnConfig";
            this._btnConfig.Size = new System.Drawing.Size(55, 23);
            this._btnConfig.TabIndex = 5;
            this._btnConfig.Text = "Config...";
            this._btnConfig.UseVisualStyleBackColor = false;
            this._btnConfig.Click += new System.EventHandler(this._btnConfig_Click);
            // 
            // _ctxMenuConfig
            // 
            this._ctxMenuConfig.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._ctxItemConfigLoad,
            this._ctxItemConfigSave});
            this._ctxMenuConfig.Name = "_ctxMenuConfig";
            this._ctxMenuConfig.Size = new System.Drawing.Size(101, 48);
            // 
            // _ctxItemConfigLoad
            // 
            this._ctxItemConfigLoad.Name = "_ctxItemConfigLoad";
            this._ctxItemConfigLoad.Size = new System.Drawing.Size(100, 22);
            this._ctxItemConfigLoad.Text = "Load";
            this._ctxItemConfigLoad.Click += new System.EventHandler(this._ctxItemConfigLoad_Click);
            // 
            // _ctxItemConfigSave
            // 
            this._ctxItemConfigSave.Name = "_ctxItemConfigSave";
            this._ctxItemConfigSave.Size = new System.Drawing.Size(100, 22);
            this._ctxItemConfigSave.Text = "Save";
            this._ctxItemConfigSave.Click += new System.EventHandler(this._ctxItemConfigSave_Click);
            // 
            // _grpMappingTable
            // 
            this._grpMappingTable.Controls.Add(this._btnBrowseMappingTableFile);
            this._grpMappingTable.Controls.Add(this._lblMappingTable);
            this._grpMappingTable.Controls.Add(this._txtMappingTablePath);
            this._grpMappingTable.Location = new System.Drawing.Point(5, 144);
            this._grpMappingTable.Name = "_grpMappingTable";
            this._grpMappingTable.Size = new System.Drawing.Size(342, 48);
            this._grpMappingTable.TabIndex = 17;
            this._grpMappingTable.TabStop = false;
            this._grpMappingTable.Text = "Import table file";
            // 
            // _lblMappingTable
            // 
            this._lblMappingTable.AutoSize = true;
            this._lblMappingTable.Location = new System.Drawing.Point(4, 21);
            this._lblMappingTable.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this._lblMappingTable.Name = "_lblMappingTable";
            this._lblMappingTable.Size = new System.Drawing.Size(26, 13);
            this._lblMappingTable.TabIndex = 17;
            this._lblMappingTable.Text = "File:";
            // 
            // _txtMappingTablePath
            // 
            this._txtMappingTablePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._txtMappingTablePath.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._txtMappingTablePath.Location = new System.Drawing.Point(34, 18);
            this._txtMappingTablePath.Margin = new System.Windows.Forms.Padding(2);
            this._txtMappingTablePath.Name = "_txtMappingTablePath";
            this._txtMappingTablePath.Size = new System.Drawing.Size(224, 20);
            this._txtMappingTablePath.TabIndex = 18;
            this._txtMappingTablePath.Tag = "MAPPINGTABLEPATH";
            // 
            // _btnBrowseMappingTableFile
            // 
            this._btnBrowseMappingTableFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._btnBrowseMappingTableFile.Location = new System.Drawing.Point(263, 16);
            this._btnBrowseMappingTableFile.Name = "_btnBrowseMappingTableFile";
            this._btnBrowseMappingTableFile.Size = new System.Drawing.Size(73, 23);
            this._btnBrowseMappingTableFile.TabIndex = 19;
            this._btnBrowseMappingTableFile.Text = "Browse";
            this._btnBrowseMappingTableFile.UseVisualStyleBackColor = false;
            this._btnBrowseMappingTableFile.Click += new System.EventHandler(this._btnBrowseMappingTableFile_Click);
            // 
            // FenraNexForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(422, 652);
            this.Controls.Add(this._btnConfig);
            this.Controls.Add(this._btnHelp);
            this.Controls.Add(this._btnAbout);
            this.Controls.Add(this._tabExportOptions);
            this.Controls.Add(this._btnSave);
            this.Controls.Add(this._btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FenraNexForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Crystal 5D Export Options";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FenraNexForm_FormClosing);
            this.Load += new System.EventHandler(this.FenraNexForm_Load);
            this._tabExportOptions.ResumeLayout(false);
            this.tabOptions.ResumeLayout(false);
            this._grpExportScope.ResumeLayout(false);
            this._pnlWait.ResumeLayout(false);
            this._grpExportOptions.ResumeLayout(false);
            this._grpExportOptions.PerformLayout();
            this._grpPropOverride.ResumeLayout(false);
            this._grpPropOverride.PerformLayout();
            this.tabCategories.ResumeLayout(false);
            this.tabCategories.PerformLayout();
            this._ctxMenuConfig.ResumeLayout(false);
            this._grpMappingTable.ResumeLayout(false);
            this._grpMappingTable.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private Button _btnCancel;
        private Button _btnSave;
        private TabControl _tabExportOptions;
        private TabPage tabOptions;
        private TabPage tabCategories;
        private GroupBox _grpExportOptions;
        private CheckBox _chkExportGrid;
        private GroupBox _grpExportScope;
        private RadioButton _chkExportSelection;
        private CheckBox _chkIncludeLinked;
        private RadioButton _chkExportScene;
        private CheckedListBox lbCategories;
        private Label label1;
        private TextBox _txtCatFilter;
        private Button btnCheckNone;
        private Button btnCheckAll;
        private CheckBox _chkFilterByCategory;
        private Panel _pnlWait;
        private Label _lbWait;
        private Button _btnAbout;
        private Button _btnHelp;
        private TextBox _txtUtilityPattern;
        private TextBox _txtMaterialPattern;
        private Label _lblUtilityPattern;
        private Label _lblMaterialPattern;
        private CheckBox cbPasswordShowChars;
        private Label _lblPassword;
        private CheckBox cbPassword;
        private TextBox _txtPassword;
        private Label label2;
        private Label _lblPatternInfo;
        private GroupBox _grpPropOverride;
        private Label label3;
        private TextBox _txtDisplaynamePattern;
        private CheckBox _chkExportAsGeometry;
        private CheckBox _chkTemplateFromDisplayName;
        private CheckBox _chkLabelsFromDisplayName;
        private CheckBox _chkForceGenericToEquipment;
        private CheckBox _chkMergeAssembly;
        private CheckBox _chkExportElementID;
        private CheckBox _chkExportPoc;
        private Label _lblMetaDataKeys;
        private TextBox _txtMetaDataKeys;
        private Button _btnConfig;
        private ContextMenuStrip _ctxMenuConfig;
        private ToolStripMenuItem _ctxItemConfigLoad;
        private ToolStripMenuItem _ctxItemConfigSave;
        private GroupBox _grpMappingTable;
        private Button _btnBrowseMappingTableFile;
        private Label _lblMappingTable;
        private TextBox _txtMappingTablePath;
    }
}
