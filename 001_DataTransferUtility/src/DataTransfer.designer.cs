using System;

namespace DataTransferUtility
{
    partial class DataTransfer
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
            if (disposing && (components != null))
            {
                components.Dispose();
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataTransfer));
            this.groupBoxdataTransfer = new System.Windows.Forms.GroupBox();
            this.checkBoxRemoveTables = new System.Windows.Forms.CheckBox();
            this.linkLabelViewLog = new System.Windows.Forms.LinkLabel();
            this.groupBoxTableSummary = new System.Windows.Forms.GroupBox();
            this.labelStatusBar = new System.Windows.Forms.Label();
            this.labelTables = new System.Windows.Forms.Label();
            this.labelFailedNumber = new System.Windows.Forms.Label();
            this.labelTransferedNumber = new System.Windows.Forms.Label();
            this.labelTotalNumber = new System.Windows.Forms.Label();
            this.labelTotalTables = new System.Windows.Forms.Label();
            this.labelTransferedTables = new System.Windows.Forms.Label();
            this.labelFailedTables = new System.Windows.Forms.Label();
            this.groupBoxReconstructedDatabase = new System.Windows.Forms.GroupBox();
            this.textBoxLdfBrowse = new System.Windows.Forms.TextBox();
            this.buttonLdfBrowse = new System.Windows.Forms.Button();
            this.labelMdfFilePath = new System.Windows.Forms.Label();
            this.labelLDFFilePath = new System.Windows.Forms.Label();
            this.buttonMdfBrowse = new System.Windows.Forms.Button();
            this.textBoxMdfBrowse = new System.Windows.Forms.TextBox();
            this.groupBoxTables = new System.Windows.Forms.GroupBox();
            this.dataGridViewForTables = new System.Windows.Forms.DataGridView();
            this.buttonExit = new System.Windows.Forms.Button();
            this.buttonTransfer = new System.Windows.Forms.Button();
            this.groupBoxDatabaseDetails = new System.Windows.Forms.GroupBox();
            this.labelProduct = new System.Windows.Forms.Label();
            this.labelDatabases = new System.Windows.Forms.Label();
            this.comboBoxPOSHO = new System.Windows.Forms.ComboBox();
            this.comboBoxDatabase = new System.Windows.Forms.ComboBox();
            this.groupBoxSQLDatabases = new System.Windows.Forms.GroupBox();
            this.comboBoxSQLServer = new System.Windows.Forms.ComboBox();
            this.labelSQLDatabases = new System.Windows.Forms.Label();
            this.labelSQLPassword = new System.Windows.Forms.Label();
            this.labelUserId = new System.Windows.Forms.Label();
            this.labelServerName = new System.Windows.Forms.Label();
            this.comboBoxSQLDatabases = new System.Windows.Forms.ComboBox();
            this.buttonFindSQLDatabases = new System.Windows.Forms.Button();
            this.textBoxSQLPassword = new System.Windows.Forms.TextBox();
            this.textBoxSQLUserId = new System.Windows.Forms.TextBox();
            this.progressBarTransfer = new System.Windows.Forms.ProgressBar();
            this.labelDescription = new System.Windows.Forms.Label();
            this.toolTipDatabase = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxSelectDatabases = new System.Windows.Forms.GroupBox();
            this.radioButtonSQLServerDatabases = new System.Windows.Forms.RadioButton();
            this.radioButtonShoperDatabases = new System.Windows.Forms.RadioButton();
            this.groupBoxdataTransfer.SuspendLayout();
            this.groupBoxTableSummary.SuspendLayout();
            this.groupBoxReconstructedDatabase.SuspendLayout();
            this.groupBoxTables.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewForTables)).BeginInit();
            this.groupBoxDatabaseDetails.SuspendLayout();
            this.groupBoxSQLDatabases.SuspendLayout();
            this.groupBoxSelectDatabases.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxdataTransfer
            // 
            this.groupBoxdataTransfer.Controls.Add(this.checkBoxRemoveTables);
            this.groupBoxdataTransfer.Controls.Add(this.linkLabelViewLog);
            this.groupBoxdataTransfer.Controls.Add(this.groupBoxTableSummary);
            this.groupBoxdataTransfer.Controls.Add(this.groupBoxReconstructedDatabase);
            this.groupBoxdataTransfer.Controls.Add(this.groupBoxTables);
            this.groupBoxdataTransfer.Controls.Add(this.buttonExit);
            this.groupBoxdataTransfer.Controls.Add(this.buttonTransfer);
            this.groupBoxdataTransfer.Controls.Add(this.groupBoxDatabaseDetails);
            this.groupBoxdataTransfer.Controls.Add(this.groupBoxSQLDatabases);
            this.groupBoxdataTransfer.Location = new System.Drawing.Point(8, 83);
            this.groupBoxdataTransfer.Name = "groupBoxdataTransfer";
            this.groupBoxdataTransfer.Size = new System.Drawing.Size(519, 363);
            this.groupBoxdataTransfer.TabIndex = 0;
            this.groupBoxdataTransfer.TabStop = false;
            // 
            // checkBoxRemoveTables
            // 
            this.checkBoxRemoveTables.AutoSize = true;
            this.checkBoxRemoveTables.Checked = true;
            this.checkBoxRemoveTables.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxRemoveTables.Location = new System.Drawing.Point(10, 169);
            this.checkBoxRemoveTables.Name = "checkBoxRemoveTables";
            this.checkBoxRemoveTables.Size = new System.Drawing.Size(171, 17);
            this.checkBoxRemoveTables.TabIndex = 3;
            this.checkBoxRemoveTables.Text = "Remove tmp , bak , etc. tables";
            this.checkBoxRemoveTables.UseVisualStyleBackColor = true;
            this.checkBoxRemoveTables.Visible = false;
            this.checkBoxRemoveTables.CheckedChanged += new System.EventHandler(this.checkBoxRemoveTables_CheckedChanged);
            // 
            // linkLabelViewLog
            // 
            this.linkLabelViewLog.AutoSize = true;
            this.linkLabelViewLog.Location = new System.Drawing.Point(435, 314);
            this.linkLabelViewLog.Name = "linkLabelViewLog";
            this.linkLabelViewLog.Size = new System.Drawing.Size(51, 13);
            this.linkLabelViewLog.TabIndex = 8;
            this.linkLabelViewLog.TabStop = true;
            this.linkLabelViewLog.Text = "View Log";
            this.linkLabelViewLog.Visible = false;
            this.linkLabelViewLog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelViewLog_LinkClicked);
            // 
            // groupBoxTableSummary
            // 
            this.groupBoxTableSummary.Controls.Add(this.labelStatusBar);
            this.groupBoxTableSummary.Controls.Add(this.labelTables);
            this.groupBoxTableSummary.Controls.Add(this.labelFailedNumber);
            this.groupBoxTableSummary.Controls.Add(this.labelTransferedNumber);
            this.groupBoxTableSummary.Controls.Add(this.labelTotalNumber);
            this.groupBoxTableSummary.Controls.Add(this.labelTotalTables);
            this.groupBoxTableSummary.Controls.Add(this.labelTransferedTables);
            this.groupBoxTableSummary.Controls.Add(this.labelFailedTables);
            this.groupBoxTableSummary.Location = new System.Drawing.Point(10, 300);
            this.groupBoxTableSummary.Name = "groupBoxTableSummary";
            this.groupBoxTableSummary.Size = new System.Drawing.Size(282, 54);
            this.groupBoxTableSummary.TabIndex = 0;
            this.groupBoxTableSummary.TabStop = false;
            // 
            // labelStatusBar
            // 
            this.labelStatusBar.AutoSize = true;
            this.labelStatusBar.Location = new System.Drawing.Point(6, 38);
            this.labelStatusBar.Name = "labelStatusBar";
            this.labelStatusBar.Size = new System.Drawing.Size(167, 13);
            this.labelStatusBar.TabIndex = 0;
            this.labelStatusBar.Text = "Select Database to be Transfered";
            // 
            // labelTables
            // 
            this.labelTables.AutoSize = true;
            this.labelTables.Location = new System.Drawing.Point(6, 0);
            this.labelTables.Name = "labelTables";
            this.labelTables.Size = new System.Drawing.Size(78, 13);
            this.labelTables.TabIndex = 0;
            this.labelTables.Text = "Table summary";
            this.labelTables.Visible = false;
            // 
            // labelFailedNumber
            // 
            this.labelFailedNumber.AutoSize = true;
            this.labelFailedNumber.Location = new System.Drawing.Point(251, 16);
            this.labelFailedNumber.Name = "labelFailedNumber";
            this.labelFailedNumber.Size = new System.Drawing.Size(13, 13);
            this.labelFailedNumber.TabIndex = 0;
            this.labelFailedNumber.Text = "0";
            this.labelFailedNumber.Visible = false;
            // 
            // labelTransferedNumber
            // 
            this.labelTransferedNumber.AutoSize = true;
            this.labelTransferedNumber.Location = new System.Drawing.Point(165, 16);
            this.labelTransferedNumber.Name = "labelTransferedNumber";
            this.labelTransferedNumber.Size = new System.Drawing.Size(13, 13);
            this.labelTransferedNumber.TabIndex = 0;
            this.labelTransferedNumber.Text = "0";
            this.labelTransferedNumber.Visible = false;
            // 
            // labelTotalNumber
            // 
            this.labelTotalNumber.AutoSize = true;
            this.labelTotalNumber.Location = new System.Drawing.Point(56, 16);
            this.labelTotalNumber.Name = "labelTotalNumber";
            this.labelTotalNumber.Size = new System.Drawing.Size(13, 13);
            this.labelTotalNumber.TabIndex = 0;
            this.labelTotalNumber.Text = "0";
            this.labelTotalNumber.Visible = false;
            // 
            // labelTotalTables
            // 
            this.labelTotalTables.AutoSize = true;
            this.labelTotalTables.Location = new System.Drawing.Point(6, 16);
            this.labelTotalTables.Name = "labelTotalTables";
            this.labelTotalTables.Size = new System.Drawing.Size(31, 13);
            this.labelTotalTables.TabIndex = 0;
            this.labelTotalTables.Text = "Total";
            this.labelTotalTables.Visible = false;
            // 
            // labelTransferedTables
            // 
            this.labelTransferedTables.AutoSize = true;
            this.labelTransferedTables.Location = new System.Drawing.Point(88, 16);
            this.labelTransferedTables.Name = "labelTransferedTables";
            this.labelTransferedTables.Size = new System.Drawing.Size(58, 13);
            this.labelTransferedTables.TabIndex = 0;
            this.labelTransferedTables.Text = "Transfered";
            this.labelTransferedTables.Visible = false;
            // 
            // labelFailedTables
            // 
            this.labelFailedTables.AutoSize = true;
            this.labelFailedTables.Location = new System.Drawing.Point(197, 16);
            this.labelFailedTables.Name = "labelFailedTables";
            this.labelFailedTables.Size = new System.Drawing.Size(35, 13);
            this.labelFailedTables.TabIndex = 0;
            this.labelFailedTables.Text = "Failed";
            this.labelFailedTables.Visible = false;
            // 
            // groupBoxReconstructedDatabase
            // 
            this.groupBoxReconstructedDatabase.Controls.Add(this.textBoxLdfBrowse);
            this.groupBoxReconstructedDatabase.Controls.Add(this.buttonLdfBrowse);
            this.groupBoxReconstructedDatabase.Controls.Add(this.labelMdfFilePath);
            this.groupBoxReconstructedDatabase.Controls.Add(this.labelLDFFilePath);
            this.groupBoxReconstructedDatabase.Controls.Add(this.buttonMdfBrowse);
            this.groupBoxReconstructedDatabase.Controls.Add(this.textBoxMdfBrowse);
            this.groupBoxReconstructedDatabase.Location = new System.Drawing.Point(10, 190);
            this.groupBoxReconstructedDatabase.Name = "groupBoxReconstructedDatabase";
            this.groupBoxReconstructedDatabase.Size = new System.Drawing.Size(282, 110);
            this.groupBoxReconstructedDatabase.TabIndex = 4;
            this.groupBoxReconstructedDatabase.TabStop = false;
            this.groupBoxReconstructedDatabase.Text = "Reconstructed Database";
            // 
            // textBoxLdfBrowse
            // 
            this.textBoxLdfBrowse.Location = new System.Drawing.Point(90, 77);
            this.textBoxLdfBrowse.Name = "textBoxLdfBrowse";
            this.textBoxLdfBrowse.Size = new System.Drawing.Size(140, 20);
            this.textBoxLdfBrowse.TabIndex = 11;
            // 
            // buttonLdfBrowse
            // 
            this.buttonLdfBrowse.Location = new System.Drawing.Point(242, 76);
            this.buttonLdfBrowse.Name = "buttonLdfBrowse";
            this.buttonLdfBrowse.Size = new System.Drawing.Size(22, 23);
            this.buttonLdfBrowse.TabIndex = 12;
            this.buttonLdfBrowse.Text = "---";
            this.buttonLdfBrowse.UseVisualStyleBackColor = true;
            this.buttonLdfBrowse.Click += new System.EventHandler(this.buttonLdfBrowse_Click);
            // 
            // labelMdfFilePath
            // 
            this.labelMdfFilePath.AutoSize = true;
            this.labelMdfFilePath.Location = new System.Drawing.Point(6, 35);
            this.labelMdfFilePath.Name = "labelMdfFilePath";
            this.labelMdfFilePath.Size = new System.Drawing.Size(71, 13);
            this.labelMdfFilePath.TabIndex = 0;
            this.labelMdfFilePath.Text = "MDF file Path";
            // 
            // labelLDFFilePath
            // 
            this.labelLDFFilePath.AutoSize = true;
            this.labelLDFFilePath.Location = new System.Drawing.Point(6, 81);
            this.labelLDFFilePath.Name = "labelLDFFilePath";
            this.labelLDFFilePath.Size = new System.Drawing.Size(71, 13);
            this.labelLDFFilePath.TabIndex = 0;
            this.labelLDFFilePath.Text = "LDF File Path";
            // 
            // buttonMdfBrowse
            // 
            this.buttonMdfBrowse.Location = new System.Drawing.Point(242, 30);
            this.buttonMdfBrowse.Name = "buttonMdfBrowse";
            this.buttonMdfBrowse.Size = new System.Drawing.Size(22, 23);
            this.buttonMdfBrowse.TabIndex = 10;
            this.buttonMdfBrowse.Text = "---";
            this.buttonMdfBrowse.UseVisualStyleBackColor = true;
            this.buttonMdfBrowse.Click += new System.EventHandler(this.buttonMdfBrowse_Click);
            // 
            // textBoxMdfBrowse
            // 
            this.textBoxMdfBrowse.Location = new System.Drawing.Point(90, 31);
            this.textBoxMdfBrowse.Name = "textBoxMdfBrowse";
            this.textBoxMdfBrowse.Size = new System.Drawing.Size(140, 20);
            this.textBoxMdfBrowse.TabIndex = 9;
            this.textBoxMdfBrowse.Leave += new System.EventHandler(this.textBoxMdfBrowse_Leave);
            // 
            // groupBoxTables
            // 
            this.groupBoxTables.Controls.Add(this.dataGridViewForTables);
            this.groupBoxTables.Location = new System.Drawing.Point(298, 11);
            this.groupBoxTables.Name = "groupBoxTables";
            this.groupBoxTables.Size = new System.Drawing.Size(211, 262);
            this.groupBoxTables.TabIndex = 5;
            this.groupBoxTables.TabStop = false;
            this.groupBoxTables.Text = "Tables in the Selected Database";
            // 
            // dataGridViewForTables
            // 
            this.dataGridViewForTables.AllowUserToResizeColumns = false;
            this.dataGridViewForTables.AllowUserToResizeRows = false;
            this.dataGridViewForTables.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewForTables.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridViewForTables.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewForTables.DefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridViewForTables.Location = new System.Drawing.Point(11, 17);
            this.dataGridViewForTables.Name = "dataGridViewForTables";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewForTables.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridViewForTables.RowHeadersVisible = false;
            this.dataGridViewForTables.Size = new System.Drawing.Size(189, 232);
            this.dataGridViewForTables.TabIndex = 0;
            this.dataGridViewForTables.TabStop = false;
            this.dataGridViewForTables.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dataGridViewForTables_RowsAdded);
            this.dataGridViewForTables.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dataGridViewForTables_RowsRemoved);
            // 
            // buttonExit
            // 
            this.buttonExit.Location = new System.Drawing.Point(423, 284);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(75, 23);
            this.buttonExit.TabIndex = 7;
            this.buttonExit.Text = "Exit";
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
            // 
            // buttonTransfer
            // 
            this.buttonTransfer.Enabled = false;
            this.buttonTransfer.Location = new System.Drawing.Point(336, 284);
            this.buttonTransfer.Name = "buttonTransfer";
            this.buttonTransfer.Size = new System.Drawing.Size(75, 23);
            this.buttonTransfer.TabIndex = 6;
            this.buttonTransfer.Text = "Transfer";
            this.buttonTransfer.UseVisualStyleBackColor = true;
            this.buttonTransfer.Click += new System.EventHandler(this.buttonTransfer_Click);
            // 
            // groupBoxDatabaseDetails
            // 
            this.groupBoxDatabaseDetails.Controls.Add(this.labelProduct);
            this.groupBoxDatabaseDetails.Controls.Add(this.labelDatabases);
            this.groupBoxDatabaseDetails.Controls.Add(this.comboBoxPOSHO);
            this.groupBoxDatabaseDetails.Controls.Add(this.comboBoxDatabase);
            this.groupBoxDatabaseDetails.Location = new System.Drawing.Point(10, 11);
            this.groupBoxDatabaseDetails.Name = "groupBoxDatabaseDetails";
            this.groupBoxDatabaseDetails.Size = new System.Drawing.Size(282, 153);
            this.groupBoxDatabaseDetails.TabIndex = 2;
            this.groupBoxDatabaseDetails.TabStop = false;
            this.groupBoxDatabaseDetails.Text = "Shoper Database Details";
            // 
            // labelProduct
            // 
            this.labelProduct.AutoSize = true;
            this.labelProduct.Location = new System.Drawing.Point(6, 40);
            this.labelProduct.Name = "labelProduct";
            this.labelProduct.Size = new System.Drawing.Size(44, 13);
            this.labelProduct.TabIndex = 0;
            this.labelProduct.Text = "Product";
            // 
            // labelDatabases
            // 
            this.labelDatabases.AutoSize = true;
            this.labelDatabases.Location = new System.Drawing.Point(6, 96);
            this.labelDatabases.Name = "labelDatabases";
            this.labelDatabases.Size = new System.Drawing.Size(58, 13);
            this.labelDatabases.TabIndex = 0;
            this.labelDatabases.Text = "Databases";
            // 
            // comboBoxPOSHO
            // 
            this.comboBoxPOSHO.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxPOSHO.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPOSHO.FormattingEnabled = true;
            this.comboBoxPOSHO.Location = new System.Drawing.Point(81, 36);
            this.comboBoxPOSHO.Name = "comboBoxPOSHO";
            this.comboBoxPOSHO.Size = new System.Drawing.Size(140, 21);
            this.comboBoxPOSHO.TabIndex = 3;
            this.comboBoxPOSHO.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxPOSHO_DrawItem);
            this.comboBoxPOSHO.SelectedIndexChanged += new System.EventHandler(this.comboBoxPOSHO_SelectedIndexChanged);
            // 
            // comboBoxDatabase
            // 
            this.comboBoxDatabase.BackColor = System.Drawing.SystemColors.Window;
            this.comboBoxDatabase.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxDatabase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDatabase.FormattingEnabled = true;
            this.comboBoxDatabase.Location = new System.Drawing.Point(81, 92);
            this.comboBoxDatabase.Name = "comboBoxDatabase";
            this.comboBoxDatabase.Size = new System.Drawing.Size(140, 21);
            this.comboBoxDatabase.TabIndex = 4;
            this.comboBoxDatabase.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxDatabase_DrawItem);
            this.comboBoxDatabase.SelectedIndexChanged += new System.EventHandler(this.comboBoxDatabase_SelectedIndexChanged);
            this.comboBoxDatabase.DropDownClosed += new System.EventHandler(this.comboBoxDatabase_DropDownClosed);
            this.comboBoxDatabase.Leave += new System.EventHandler(this.comboBoxDatabase_Leave);
            // 
            // groupBoxSQLDatabases
            // 
            this.groupBoxSQLDatabases.Controls.Add(this.comboBoxSQLServer);
            this.groupBoxSQLDatabases.Controls.Add(this.labelSQLDatabases);
            this.groupBoxSQLDatabases.Controls.Add(this.labelSQLPassword);
            this.groupBoxSQLDatabases.Controls.Add(this.labelUserId);
            this.groupBoxSQLDatabases.Controls.Add(this.labelServerName);
            this.groupBoxSQLDatabases.Controls.Add(this.comboBoxSQLDatabases);
            this.groupBoxSQLDatabases.Controls.Add(this.buttonFindSQLDatabases);
            this.groupBoxSQLDatabases.Controls.Add(this.textBoxSQLPassword);
            this.groupBoxSQLDatabases.Controls.Add(this.textBoxSQLUserId);
            this.groupBoxSQLDatabases.Location = new System.Drawing.Point(10, 11);
            this.groupBoxSQLDatabases.Name = "groupBoxSQLDatabases";
            this.groupBoxSQLDatabases.Size = new System.Drawing.Size(282, 153);
            this.groupBoxSQLDatabases.TabIndex = 2;
            this.groupBoxSQLDatabases.TabStop = false;
            this.groupBoxSQLDatabases.Text = "SQL Database Details";
            // 
            // comboBoxSQLServer
            // 
            this.comboBoxSQLServer.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxSQLServer.FormattingEnabled = true;
            this.comboBoxSQLServer.Location = new System.Drawing.Point(90, 20);
            this.comboBoxSQLServer.Name = "comboBoxSQLServer";
            this.comboBoxSQLServer.Size = new System.Drawing.Size(140, 21);
            this.comboBoxSQLServer.TabIndex = 3;
            this.comboBoxSQLServer.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxSQLServer_DrawItem);
            this.comboBoxSQLServer.SelectedIndexChanged += new System.EventHandler(this.comboBoxSQLServer_SelectedIndexChanged);
            this.comboBoxSQLServer.DropDown += new System.EventHandler(this.comboBoxSQLServer_DropDown);
            this.comboBoxSQLServer.Leave += new System.EventHandler(this.comboBoxSQLServer_Leave);
            // 
            // labelSQLDatabases
            // 
            this.labelSQLDatabases.AutoSize = true;
            this.labelSQLDatabases.Location = new System.Drawing.Point(6, 124);
            this.labelSQLDatabases.Name = "labelSQLDatabases";
            this.labelSQLDatabases.Size = new System.Drawing.Size(58, 13);
            this.labelSQLDatabases.TabIndex = 0;
            this.labelSQLDatabases.Text = "Databases";
            this.labelSQLDatabases.Visible = false;
            // 
            // labelSQLPassword
            // 
            this.labelSQLPassword.AutoSize = true;
            this.labelSQLPassword.Location = new System.Drawing.Point(6, 90);
            this.labelSQLPassword.Name = "labelSQLPassword";
            this.labelSQLPassword.Size = new System.Drawing.Size(53, 13);
            this.labelSQLPassword.TabIndex = 0;
            this.labelSQLPassword.Text = "Password";
            // 
            // labelUserId
            // 
            this.labelUserId.AutoSize = true;
            this.labelUserId.Location = new System.Drawing.Point(6, 56);
            this.labelUserId.Name = "labelUserId";
            this.labelUserId.Size = new System.Drawing.Size(41, 13);
            this.labelUserId.TabIndex = 0;
            this.labelUserId.Text = "User Id";
            // 
            // labelServerName
            // 
            this.labelServerName.AutoSize = true;
            this.labelServerName.Location = new System.Drawing.Point(6, 23);
            this.labelServerName.Name = "labelServerName";
            this.labelServerName.Size = new System.Drawing.Size(67, 13);
            this.labelServerName.TabIndex = 0;
            this.labelServerName.Text = "Server name";
            // 
            // comboBoxSQLDatabases
            // 
            this.comboBoxSQLDatabases.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxSQLDatabases.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSQLDatabases.FormattingEnabled = true;
            this.comboBoxSQLDatabases.Location = new System.Drawing.Point(90, 120);
            this.comboBoxSQLDatabases.Name = "comboBoxSQLDatabases";
            this.comboBoxSQLDatabases.Size = new System.Drawing.Size(140, 21);
            this.comboBoxSQLDatabases.TabIndex = 7;
            this.comboBoxSQLDatabases.Visible = false;
            this.comboBoxSQLDatabases.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxSQLDatabases_DrawItem);
            this.comboBoxSQLDatabases.SelectedIndexChanged += new System.EventHandler(this.comboBoxSQLDatabases_SelectedIndexChanged);
            this.comboBoxSQLDatabases.DropDownClosed += new System.EventHandler(this.comboBoxSQLDatabases_DropDownClosed);
            this.comboBoxSQLDatabases.Leave += new System.EventHandler(this.comboBoxSQLDatabases_Leave);
            // 
            // buttonFindSQLDatabases
            // 
            this.buttonFindSQLDatabases.Location = new System.Drawing.Point(236, 82);
            this.buttonFindSQLDatabases.Name = "buttonFindSQLDatabases";
            this.buttonFindSQLDatabases.Size = new System.Drawing.Size(38, 23);
            this.buttonFindSQLDatabases.TabIndex = 6;
            this.buttonFindSQLDatabases.Text = "Find Databases";
            this.buttonFindSQLDatabases.UseVisualStyleBackColor = true;
            this.buttonFindSQLDatabases.Click += new System.EventHandler(this.buttonFindSQLDatabases_Click);
            // 
            // textBoxSQLPassword
            // 
            this.textBoxSQLPassword.Location = new System.Drawing.Point(90, 87);
            this.textBoxSQLPassword.Name = "textBoxSQLPassword";
            this.textBoxSQLPassword.PasswordChar = '*';
            this.textBoxSQLPassword.Size = new System.Drawing.Size(140, 20);
            this.textBoxSQLPassword.TabIndex = 5;
            // 
            // textBoxSQLUserId
            // 
            this.textBoxSQLUserId.Location = new System.Drawing.Point(90, 54);
            this.textBoxSQLUserId.Name = "textBoxSQLUserId";
            this.textBoxSQLUserId.Size = new System.Drawing.Size(140, 20);
            this.textBoxSQLUserId.TabIndex = 4;
            // 
            // progressBarTransfer
            // 
            this.progressBarTransfer.Location = new System.Drawing.Point(8, 455);
            this.progressBarTransfer.Name = "progressBarTransfer";
            this.progressBarTransfer.Size = new System.Drawing.Size(519, 23);
            this.progressBarTransfer.TabIndex = 0;
            // 
            // labelDescription
            // 
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new System.Drawing.Point(8, 9);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(471, 26);
            this.labelDescription.TabIndex = 0;
            this.labelDescription.Text = "Use this utility to reconstruct the database when there are database issues like " +
    "collation mismatch, \r\nsystem table corruption, etc.";
            // 
            // groupBoxSelectDatabases
            // 
            this.groupBoxSelectDatabases.Controls.Add(this.radioButtonSQLServerDatabases);
            this.groupBoxSelectDatabases.Controls.Add(this.radioButtonShoperDatabases);
            this.groupBoxSelectDatabases.Location = new System.Drawing.Point(8, 43);
            this.groupBoxSelectDatabases.Name = "groupBoxSelectDatabases";
            this.groupBoxSelectDatabases.Size = new System.Drawing.Size(519, 40);
            this.groupBoxSelectDatabases.TabIndex = 1;
            this.groupBoxSelectDatabases.TabStop = false;
            this.groupBoxSelectDatabases.Text = "Select Databases";
            // 
            // radioButtonSQLServerDatabases
            // 
            this.radioButtonSQLServerDatabases.AutoSize = true;
            this.radioButtonSQLServerDatabases.Location = new System.Drawing.Point(316, 16);
            this.radioButtonSQLServerDatabases.Name = "radioButtonSQLServerDatabases";
            this.radioButtonSQLServerDatabases.Size = new System.Drawing.Size(134, 17);
            this.radioButtonSQLServerDatabases.TabIndex = 1;
            this.radioButtonSQLServerDatabases.Text = "SQL Server Databases";
            this.radioButtonSQLServerDatabases.UseVisualStyleBackColor = true;
            this.radioButtonSQLServerDatabases.CheckedChanged += new System.EventHandler(this.radioButtonSQLServerDatabases_CheckedChanged);
            // 
            // radioButtonShoperDatabases
            // 
            this.radioButtonShoperDatabases.AutoSize = true;
            this.radioButtonShoperDatabases.Location = new System.Drawing.Point(54, 16);
            this.radioButtonShoperDatabases.Name = "radioButtonShoperDatabases";
            this.radioButtonShoperDatabases.Size = new System.Drawing.Size(113, 17);
            this.radioButtonShoperDatabases.TabIndex = 2;
            this.radioButtonShoperDatabases.Text = "Shoper Databases";
            this.radioButtonShoperDatabases.UseVisualStyleBackColor = true;
            this.radioButtonShoperDatabases.CheckedChanged += new System.EventHandler(this.radioButtonShoperDatabases_CheckedChanged);
            // 
            // DataTransfer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(534, 489);
            this.Controls.Add(this.groupBoxSelectDatabases);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.groupBoxdataTransfer);
            this.Controls.Add(this.progressBarTransfer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "DataTransfer";
            this.Text = "Data Transfer";
            this.Load += new System.EventHandler(this.DataTransfer_Load);
            this.groupBoxdataTransfer.ResumeLayout(false);
            this.groupBoxdataTransfer.PerformLayout();
            this.groupBoxTableSummary.ResumeLayout(false);
            this.groupBoxTableSummary.PerformLayout();
            this.groupBoxReconstructedDatabase.ResumeLayout(false);
            this.groupBoxReconstructedDatabase.PerformLayout();
            this.groupBoxTables.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewForTables)).EndInit();
            this.groupBoxDatabaseDetails.ResumeLayout(false);
            this.groupBoxDatabaseDetails.PerformLayout();
            this.groupBoxSQLDatabases.ResumeLayout(false);
            this.groupBoxSQLDatabases.PerformLayout();
            this.groupBoxSelectDatabases.ResumeLayout(false);
            this.groupBoxSelectDatabases.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.GroupBox groupBoxdataTransfer;
        private System.Windows.Forms.CheckBox checkBoxRemoveTables;
        private System.Windows.Forms.GroupBox groupBoxTables;
        private System.Windows.Forms.DataGridView dataGridViewForTables;
        private System.Windows.Forms.GroupBox groupBoxTableSummary;
        private System.Windows.Forms.Label labelTables;
        private System.Windows.Forms.Label labelFailedNumber;
        private System.Windows.Forms.Label labelTransferedNumber;
        private System.Windows.Forms.Label labelTotalNumber;
        private System.Windows.Forms.Label labelTotalTables;
        private System.Windows.Forms.Label labelTransferedTables;
        private System.Windows.Forms.Label labelFailedTables;
        private System.Windows.Forms.ProgressBar progressBarTransfer;
        private System.Windows.Forms.Button buttonExit;
        private System.Windows.Forms.Button buttonTransfer;
        private System.Windows.Forms.GroupBox groupBoxReconstructedDatabase;
        private System.Windows.Forms.TextBox textBoxLdfBrowse;
        private System.Windows.Forms.Button buttonLdfBrowse;
        private System.Windows.Forms.Label labelMdfFilePath;
        private System.Windows.Forms.Label labelLDFFilePath;
        private System.Windows.Forms.Button buttonMdfBrowse;
        private System.Windows.Forms.TextBox textBoxMdfBrowse;
        private System.Windows.Forms.LinkLabel linkLabelViewLog;
        private System.Windows.Forms.Label labelStatusBar;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.ToolTip toolTipDatabase;
        private System.Windows.Forms.GroupBox groupBoxSelectDatabases;
        private System.Windows.Forms.RadioButton radioButtonSQLServerDatabases;
        private System.Windows.Forms.RadioButton radioButtonShoperDatabases;
        private System.Windows.Forms.GroupBox groupBoxDatabaseDetails;
        private System.Windows.Forms.Label labelProduct;
        private System.Windows.Forms.Label labelDatabases;
        private System.Windows.Forms.ComboBox comboBoxPOSHO;
        private System.Windows.Forms.ComboBox comboBoxDatabase;
        private System.Windows.Forms.GroupBox groupBoxSQLDatabases;
        private System.Windows.Forms.Label labelSQLDatabases;
        private System.Windows.Forms.Label labelSQLPassword;
        private System.Windows.Forms.Label labelUserId;
        private System.Windows.Forms.Label labelServerName;
        private System.Windows.Forms.ComboBox comboBoxSQLDatabases;
        private System.Windows.Forms.Button buttonFindSQLDatabases;
        private System.Windows.Forms.TextBox textBoxSQLPassword;
        private System.Windows.Forms.TextBox textBoxSQLUserId;
        private System.Windows.Forms.ComboBox comboBoxSQLServer;
    }
}
