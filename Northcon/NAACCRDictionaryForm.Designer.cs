namespace Northcon
{
    partial class NAACCRDictionaryForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NAACCRDictionaryForm));
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnSaveItem = new System.Windows.Forms.Button();
            this.grdLayout = new System.Windows.Forms.DataGridView();
            this.btnSave = new System.Windows.Forms.Button();
            this.grpEditsMetafile = new System.Windows.Forms.GroupBox();
            this.label12 = new System.Windows.Forms.Label();
            this.cmbRecordLayouts = new System.Windows.Forms.ComboBox();
            this.btnSelectMetafile = new System.Windows.Forms.Button();
            this.txtMetafile = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.cmbAgency = new System.Windows.Forms.ComboBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txtNAACCRId = new System.Windows.Forms.TextBox();
            this.txtNAACCRNumber = new System.Windows.Forms.TextBox();
            this.txtColumnStart = new System.Windows.Forms.TextBox();
            this.txtFieldLength = new System.Windows.Forms.TextBox();
            this.cmbParentElement = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtNAACCRName = new System.Windows.Forms.TextBox();
            this.gbUpdate = new System.Windows.Forms.GroupBox();
            this.cmbPadding = new System.Windows.Forms.ComboBox();
            this.lblPadding = new System.Windows.Forms.Label();
            this.lblColumnStart = new System.Windows.Forms.Label();
            this.lstContains = new System.Windows.Forms.ListBox();
            this.cmbParentGroup = new System.Windows.Forms.ComboBox();
            this.label17 = new System.Windows.Forms.Label();
            this.btnCancelUpdate = new System.Windows.Forms.Button();
            this.lblTitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.grdLayout)).BeginInit();
            this.grpEditsMetafile.SuspendLayout();
            this.gbUpdate.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.Enabled = false;
            this.btnAdd.Location = new System.Drawing.Point(986, 369);
            this.btnAdd.Margin = new System.Windows.Forms.Padding(2);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(65, 30);
            this.btnAdd.TabIndex = 14;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.BtnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.Enabled = false;
            this.btnDelete.Location = new System.Drawing.Point(1162, 369);
            this.btnDelete.Margin = new System.Windows.Forms.Padding(2);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(65, 30);
            this.btnDelete.TabIndex = 13;
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnSaveItem
            // 
            this.btnSaveItem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSaveItem.Enabled = false;
            this.btnSaveItem.Location = new System.Drawing.Point(1060, 369);
            this.btnSaveItem.Margin = new System.Windows.Forms.Padding(2);
            this.btnSaveItem.Name = "btnSaveItem";
            this.btnSaveItem.Size = new System.Drawing.Size(89, 30);
            this.btnSaveItem.TabIndex = 12;
            this.btnSaveItem.Text = "Update Grid";
            this.btnSaveItem.UseVisualStyleBackColor = true;
            this.btnSaveItem.Click += new System.EventHandler(this.BtnSaveItem_Click);
            // 
            // grdLayout
            // 
            this.grdLayout.AllowUserToAddRows = false;
            this.grdLayout.AllowUserToDeleteRows = false;
            this.grdLayout.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.grdLayout.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.grdLayout.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdLayout.Location = new System.Drawing.Point(12, 48);
            this.grdLayout.MultiSelect = false;
            this.grdLayout.Name = "grdLayout";
            this.grdLayout.ReadOnly = true;
            this.grdLayout.RowHeadersVisible = false;
            this.grdLayout.RowHeadersWidth = 51;
            this.grdLayout.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grdLayout.Size = new System.Drawing.Size(882, 377);
            this.grdLayout.TabIndex = 9;
            this.grdLayout.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.grdLayout_CellContentClick_1);
            this.grdLayout.SelectionChanged += new System.EventHandler(this.grdLayout_SelectionChanged);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSave.Enabled = false;
            this.btnSave.Location = new System.Drawing.Point(12, 434);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(120, 30);
            this.btnSave.TabIndex = 15;
            this.btnSave.Text = "Save Dictionary";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);
            // 
            // grpEditsMetafile
            // 
            this.grpEditsMetafile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.grpEditsMetafile.BackColor = System.Drawing.Color.Silver;
            this.grpEditsMetafile.Controls.Add(this.label12);
            this.grpEditsMetafile.Controls.Add(this.cmbRecordLayouts);
            this.grpEditsMetafile.Controls.Add(this.btnSelectMetafile);
            this.grpEditsMetafile.Controls.Add(this.txtMetafile);
            this.grpEditsMetafile.Controls.Add(this.label11);
            this.grpEditsMetafile.Location = new System.Drawing.Point(30, 544);
            this.grpEditsMetafile.Margin = new System.Windows.Forms.Padding(2);
            this.grpEditsMetafile.Name = "grpEditsMetafile";
            this.grpEditsMetafile.Padding = new System.Windows.Forms.Padding(2);
            this.grpEditsMetafile.Size = new System.Drawing.Size(785, 121);
            this.grpEditsMetafile.TabIndex = 21;
            this.grpEditsMetafile.TabStop = false;
            this.grpEditsMetafile.Text = "Update EDITS Record Layout (for NAACCR only)";
            this.grpEditsMetafile.Enter += new System.EventHandler(this.groupBox2_Enter);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(12, 76);
            this.label12.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(86, 15);
            this.label12.TabIndex = 25;
            this.label12.Text = "Record Layout";
            // 
            // cmbRecordLayouts
            // 
            this.cmbRecordLayouts.FormattingEnabled = true;
            this.cmbRecordLayouts.Location = new System.Drawing.Point(149, 73);
            this.cmbRecordLayouts.Margin = new System.Windows.Forms.Padding(2);
            this.cmbRecordLayouts.Name = "cmbRecordLayouts";
            this.cmbRecordLayouts.Size = new System.Drawing.Size(332, 23);
            this.cmbRecordLayouts.TabIndex = 24;
            // 
            // btnSelectMetafile
            // 
            this.btnSelectMetafile.Location = new System.Drawing.Point(660, 37);
            this.btnSelectMetafile.Name = "btnSelectMetafile";
            this.btnSelectMetafile.Size = new System.Drawing.Size(106, 27);
            this.btnSelectMetafile.TabIndex = 23;
            this.btnSelectMetafile.Text = "Browse ...";
            this.btnSelectMetafile.UseVisualStyleBackColor = true;
            this.btnSelectMetafile.Click += new System.EventHandler(this.BtnSelectMetafile_Click);
            // 
            // txtMetafile
            // 
            this.txtMetafile.Location = new System.Drawing.Point(149, 37);
            this.txtMetafile.Margin = new System.Windows.Forms.Padding(2);
            this.txtMetafile.Name = "txtMetafile";
            this.txtMetafile.Size = new System.Drawing.Size(493, 21);
            this.txtMetafile.TabIndex = 22;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(12, 37);
            this.label11.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(89, 15);
            this.label11.TabIndex = 21;
            this.label11.Text = "EDITS Metafile";
            // 
            // cmbAgency
            // 
            this.cmbAgency.FormattingEnabled = true;
            this.cmbAgency.Location = new System.Drawing.Point(1010, 812);
            this.cmbAgency.Margin = new System.Windows.Forms.Padding(2);
            this.cmbAgency.Name = "cmbAgency";
            this.cmbAgency.Size = new System.Drawing.Size(335, 23);
            this.cmbAgency.TabIndex = 27;
            this.cmbAgency.Visible = false;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(875, 815);
            this.label14.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(83, 15);
            this.label14.TabIndex = 26;
            this.label14.Text = "Select Agency";
            this.label14.Visible = false;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(36, 103);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(79, 32);
            this.label2.TabIndex = 0;
            this.label2.Text = "NAACCR Id (XML Tag)";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(36, 185);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(92, 15);
            this.label3.TabIndex = 1;
            this.label3.Text = "Parent Element";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(36, 146);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(75, 15);
            this.label4.TabIndex = 2;
            this.label4.Text = "Field Length";
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(36, 13);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(121, 45);
            this.label6.TabIndex = 4;
            this.label6.Text = "NAACCR Number (Field Number)";
            // 
            // txtNAACCRId
            // 
            this.txtNAACCRId.Location = new System.Drawing.Point(161, 103);
            this.txtNAACCRId.Margin = new System.Windows.Forms.Padding(2);
            this.txtNAACCRId.Name = "txtNAACCRId";
            this.txtNAACCRId.Size = new System.Drawing.Size(205, 21);
            this.txtNAACCRId.TabIndex = 2;
            // 
            // txtNAACCRNumber
            // 
            this.txtNAACCRNumber.Location = new System.Drawing.Point(161, 17);
            this.txtNAACCRNumber.Margin = new System.Windows.Forms.Padding(2);
            this.txtNAACCRNumber.Name = "txtNAACCRNumber";
            this.txtNAACCRNumber.Size = new System.Drawing.Size(205, 21);
            this.txtNAACCRNumber.TabIndex = 0;
            // 
            // txtColumnStart
            // 
            this.txtColumnStart.Enabled = false;
            this.txtColumnStart.Location = new System.Drawing.Point(1060, 308);
            this.txtColumnStart.Margin = new System.Windows.Forms.Padding(2);
            this.txtColumnStart.Name = "txtColumnStart";
            this.txtColumnStart.Size = new System.Drawing.Size(205, 21);
            this.txtColumnStart.TabIndex = 9;
            // 
            // txtFieldLength
            // 
            this.txtFieldLength.Location = new System.Drawing.Point(161, 146);
            this.txtFieldLength.Margin = new System.Windows.Forms.Padding(2);
            this.txtFieldLength.Name = "txtFieldLength";
            this.txtFieldLength.Size = new System.Drawing.Size(205, 21);
            this.txtFieldLength.TabIndex = 3;
            // 
            // cmbParentElement
            // 
            this.cmbParentElement.FormattingEnabled = true;
            this.cmbParentElement.Items.AddRange(new object[] {
            "NaaccrData",
            "Patient",
            "Tumor"});
            this.cmbParentElement.Location = new System.Drawing.Point(161, 185);
            this.cmbParentElement.Margin = new System.Windows.Forms.Padding(2);
            this.cmbParentElement.Name = "cmbParentElement";
            this.cmbParentElement.Size = new System.Drawing.Size(205, 23);
            this.cmbParentElement.TabIndex = 4;
            // 
            // label8
            // 
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(36, 58);
            this.label8.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(121, 36);
            this.label8.TabIndex = 15;
            this.label8.Text = "NAACCR Name (Field Name)";
            // 
            // txtNAACCRName
            // 
            this.txtNAACCRName.Location = new System.Drawing.Point(161, 58);
            this.txtNAACCRName.Margin = new System.Windows.Forms.Padding(2);
            this.txtNAACCRName.MaxLength = 50;
            this.txtNAACCRName.Name = "txtNAACCRName";
            this.txtNAACCRName.Size = new System.Drawing.Size(205, 21);
            this.txtNAACCRName.TabIndex = 1;
            this.txtNAACCRName.Leave += new System.EventHandler(this.txtNAACCRName_Leave);
            // 
            // gbUpdate
            // 
            this.gbUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.gbUpdate.Controls.Add(this.cmbPadding);
            this.gbUpdate.Controls.Add(this.lblPadding);
            this.gbUpdate.Controls.Add(this.txtNAACCRName);
            this.gbUpdate.Controls.Add(this.label8);
            this.gbUpdate.Controls.Add(this.cmbParentElement);
            this.gbUpdate.Controls.Add(this.txtFieldLength);
            this.gbUpdate.Controls.Add(this.txtNAACCRNumber);
            this.gbUpdate.Controls.Add(this.txtNAACCRId);
            this.gbUpdate.Controls.Add(this.label6);
            this.gbUpdate.Controls.Add(this.label4);
            this.gbUpdate.Controls.Add(this.label3);
            this.gbUpdate.Controls.Add(this.label2);
            this.gbUpdate.Enabled = false;
            this.gbUpdate.Location = new System.Drawing.Point(899, 48);
            this.gbUpdate.Margin = new System.Windows.Forms.Padding(2);
            this.gbUpdate.Name = "gbUpdate";
            this.gbUpdate.Padding = new System.Windows.Forms.Padding(2);
            this.gbUpdate.Size = new System.Drawing.Size(381, 256);
            this.gbUpdate.TabIndex = 16;
            this.gbUpdate.TabStop = false;
            // 
            // cmbPadding
            // 
            this.cmbPadding.FormattingEnabled = true;
            this.cmbPadding.Items.AddRange(new object[] {
            "NaaccrData",
            "Patient",
            "Tumor"});
            this.cmbPadding.Location = new System.Drawing.Point(161, 223);
            this.cmbPadding.Margin = new System.Windows.Forms.Padding(2);
            this.cmbPadding.Name = "cmbPadding";
            this.cmbPadding.Size = new System.Drawing.Size(205, 23);
            this.cmbPadding.TabIndex = 17;
            // 
            // lblPadding
            // 
            this.lblPadding.AutoSize = true;
            this.lblPadding.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPadding.Location = new System.Drawing.Point(36, 226);
            this.lblPadding.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblPadding.Name = "lblPadding";
            this.lblPadding.Size = new System.Drawing.Size(53, 15);
            this.lblPadding.TabIndex = 16;
            this.lblPadding.Text = "Padding";
            // 
            // lblColumnStart
            // 
            this.lblColumnStart.Enabled = false;
            this.lblColumnStart.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblColumnStart.Location = new System.Drawing.Point(934, 311);
            this.lblColumnStart.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblColumnStart.Name = "lblColumnStart";
            this.lblColumnStart.Size = new System.Drawing.Size(122, 40);
            this.lblColumnStart.TabIndex = 24;
            this.lblColumnStart.Text = "Column Start (NAACCR V18 only)";
            // 
            // lstContains
            // 
            this.lstContains.FormattingEnabled = true;
            this.lstContains.ItemHeight = 15;
            this.lstContains.Location = new System.Drawing.Point(838, 855);
            this.lstContains.Margin = new System.Windows.Forms.Padding(2);
            this.lstContains.Name = "lstContains";
            this.lstContains.Size = new System.Drawing.Size(250, 94);
            this.lstContains.TabIndex = 33;
            this.lstContains.Visible = false;
            // 
            // cmbParentGroup
            // 
            this.cmbParentGroup.FormattingEnabled = true;
            this.cmbParentGroup.Location = new System.Drawing.Point(1141, 785);
            this.cmbParentGroup.Margin = new System.Windows.Forms.Padding(2);
            this.cmbParentGroup.Name = "cmbParentGroup";
            this.cmbParentGroup.Size = new System.Drawing.Size(205, 23);
            this.cmbParentGroup.TabIndex = 32;
            this.cmbParentGroup.Visible = false;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(989, 787);
            this.label17.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(80, 15);
            this.label17.TabIndex = 31;
            this.label17.Text = "Parent Group";
            this.label17.Visible = false;
            // 
            // btnCancelUpdate
            // 
            this.btnCancelUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancelUpdate.Enabled = false;
            this.btnCancelUpdate.Location = new System.Drawing.Point(1345, 582);
            this.btnCancelUpdate.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancelUpdate.Name = "btnCancelUpdate";
            this.btnCancelUpdate.Size = new System.Drawing.Size(65, 22);
            this.btnCancelUpdate.TabIndex = 26;
            this.btnCancelUpdate.Text = "Cancel";
            this.btnCancelUpdate.UseVisualStyleBackColor = true;
            this.btnCancelUpdate.Click += new System.EventHandler(this.btnCancelUpdate_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.ForeColor = System.Drawing.Color.MidnightBlue;
            this.lblTitle.Location = new System.Drawing.Point(392, 18);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(215, 20);
            this.lblTitle.TabIndex = 34;
            this.lblTitle.Text = "Edit your User Defined Fields";
            // 
            // NAACCRDictionaryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1291, 476);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblColumnStart);
            this.Controls.Add(this.lstContains);
            this.Controls.Add(this.cmbAgency);
            this.Controls.Add(this.txtColumnStart);
            this.Controls.Add(this.cmbParentGroup);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnSaveItem);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnCancelUpdate);
            this.Controls.Add(this.grpEditsMetafile);
            this.Controls.Add(this.grdLayout);
            this.Controls.Add(this.gbUpdate);
            this.Controls.Add(this.btnSave);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MinimizeBox = false;
            this.Name = "NAACCRDictionaryForm";
            this.Text = "NAACCR User Defined Dictionary file";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NAACCRDictionaryForm_FormClosing);
            this.Load += new System.EventHandler(this.NAACCRDictionaryForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.grdLayout)).EndInit();
            this.grpEditsMetafile.ResumeLayout(false);
            this.grpEditsMetafile.PerformLayout();
            this.gbUpdate.ResumeLayout(false);
            this.gbUpdate.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnSaveItem;
        private System.Windows.Forms.DataGridView grdLayout;
        private System.Windows.Forms.Button btnResequence;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnUpdateMetafile;
        private System.Windows.Forms.GroupBox grpEditsMetafile;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ComboBox cmbRecordLayouts;
        private System.Windows.Forms.Button btnSelectMetafile;
        private System.Windows.Forms.TextBox txtMetafile;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtNAACCRId;
        private System.Windows.Forms.TextBox txtNAACCRNumber;
        private System.Windows.Forms.TextBox txtColumnStart;
        private System.Windows.Forms.TextBox txtFieldLength;
        private System.Windows.Forms.ComboBox cmbParentElement;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtNAACCRName;
        private System.Windows.Forms.GroupBox gbUpdate;
        private System.Windows.Forms.Button btnCancelUpdate;
        private System.Windows.Forms.ComboBox cmbAgency;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label lblColumnStart;
        private System.Windows.Forms.ComboBox cmbParentGroup;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.ListBox lstContains;
        private System.Windows.Forms.ComboBox cmbPadding;
        private System.Windows.Forms.Label lblPadding;
        private System.Windows.Forms.Label lblTitle;
    }
}
