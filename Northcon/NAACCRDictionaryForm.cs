/*
 * Lets the user edit user-defined NAACCR data items (numbers 9500 to 9999, plus 12010) in a grid
 * and writes them back to the version 18 and version 21 user dictionary XML files in the "Data
 * Dictionary" folder beside the executable. On load it creates any missing user dictionary, then
 * LoadLocalDictionary reads the version 18 user dictionary with its matching base dictionary
 * through NAACCRDictionary, and LoadGrid fills the grid. Selecting a row copies its cells into the
 * edit group. Add inserts a blank row at the top, and Update Grid validates the boxes with
 * ValidateDataItems and writes them into the selected row. Save Dictionary rewrites the ItemDefs
 * of each user dictionary from the grid and reloads it, and m_basedictionaryVersion decides
 * whether start columns are shown, checked and saved. m_isDirty records unsaved grid edits and is
 * checked on closing and before a load, and the metafile group reads record layouts and agencies
 * from an EDITS metafile.
 */
using EDITS50Wrapper;

using RegistryPlus.Edits;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

using XMLExchangePlus;

namespace Northcon
{
    public partial class NAACCRDictionaryForm : Form
    {
        /// <summary>
        /// Connection to the chosen EDITS metafile. SetConnection replaces it, and LoadDatainTable
        /// opens it when needed and leaves it open.
        /// </summary>
        private SQLiteConnection m_sql_con;
        private BindingList<KeyValuePair<string, string>> parentGroups = new BindingList<KeyValuePair<string, string>>();
        /// <summary>
        /// Set by Update Grid, by deleting a named row and by cell edits, and cleared by Save
        /// Dictionary. FormClosing offers to save while it is set, and LoadLocalDictionary refuses
        /// to reload.
        /// </summary>
        private bool m_isDirty = false;
        /// <summary>
        /// The naaccrVersion that NAACCRDictionary reports after LoadLocalDictionary. Only the
        /// value "180" enables the start column box, its validation and its saving in the version
        /// 18 file.
        /// </summary>
        string m_basedictionaryVersion = "";
        /// <summary>
        /// The naaccrVersion attribute on the root of the loaded user dictionary. It must equal the
        /// base version, and once they match it is set to that value.
        /// </summary>
        string m_localDictionaryVersion = "";
        string m_metafile = "";
        /// <summary>
        /// Folder of the running executable, from which m_dictdir is built. Every dictionary path
        /// is that folder plus a backslash plus a file name from Global.
        /// </summary>
        string m_exedir = "";
        string m_dictdir = "";
        /// <summary>
        /// Base dictionary picked by LoadLocalDictionary from its version argument.
        /// SaveBaseDictionary reads this file and writes it back.
        /// </summary>
        string m_basedictionaryFile = "";
        public NAACCRDictionaryForm()
        {
            InitializeComponent();
            // Both paths are fixed at construction, so every later read or write uses the same
            // folder for this form's lifetime.
            m_exedir = Path.GetDirectoryName(Application.ExecutablePath);
            m_dictdir = Path.Combine(m_exedir, "Data Dictionary");
        }

        /// <summary>
        /// Opening and closing right away only checks that the file can be opened. New=False stops
        /// SQLite from creating a missing file. On failure the message is shown and false is
        /// returned. The connection of an earlier metafile is released first.
        /// </summary>
        private bool SetConnection(string filename)
        {
            // The path is stored before the empty check, so a rejected empty name still replaces
            // the earlier path.
            m_metafile = filename;
            if (m_metafile == "")
            {
                System.Windows.Forms.MessageBox.Show("Please select an EDITS metafile.");
                return false;
            }

            if (m_sql_con != null)
                m_sql_con.Dispose();
            m_sql_con = new SQLiteConnection("Data Source=" + m_metafile + ";Version=3;New=False;");
            try
            {
                m_sql_con.Open();
                m_sql_con.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs a query on the metafile connection and returns the first table of its result.
        /// m_sql_con must already exist, so SetConnection has to succeed first. The connection is
        /// opened only if it is not open, and it stays open after the call.
        /// </summary>
        private DataTable LoadDatainTable(string Sql)
        {
           if(m_sql_con.State != ConnectionState.Open)
            {
                m_sql_con.Open();
            }
           
            // The adapter runs the query text as given, with no parameters.
            SQLiteDataAdapter MyAdapter = new SQLiteDataAdapter(Sql, m_sql_con);
           

            DataSet MyDataSet = new DataSet();
            MyDataSet.Reset();

            // Fill the Dataset
            MyAdapter.Fill(MyDataSet);

            // A SELECT fills one table even when it returns zero rows, so index 0 exists for the
            // queries this form sends.
            return MyDataSet.Tables[0];
        }

        private void NAACCRDictionaryForm_Load(object sender, EventArgs e)
        {
            
            // Start column editing stays off until LoadLocalDictionary and SelectionChanged find a
            // version 18 base.
            txtColumnStart.Enabled = false;
            lblColumnStart.Enabled = false;
            // Puts Save Dictionary 5 pixels below the grid, whatever the designer position was.
            btnSave.Top = grdLayout.Top + grdLayout.Height + 5;
            // A maximized window starts 50 pixels below the top of the primary screen. It is 20
            // pixels narrower and 50 pixels shorter than that screen's working area.
            this.MaximizedBounds = new System.Drawing.Rectangle(
                0,
                50,
                Screen.PrimaryScreen.WorkingArea.Width - 20,
                Screen.PrimaryScreen.WorkingArea.Height - 50);

            // Replaces the designer's items with Patient and Tumor only, so NaaccrData cannot be
            // picked. Binding with Value as ValueMember lets SelectionChanged select an entry by
            // setting SelectedValue to the grid's string.
            BindingList<KeyValuePair<string, string>> parentElements= new BindingList<KeyValuePair<string, string>>();
            parentElements.Add(new KeyValuePair<string, string>("Patient", "Patient"));
            parentElements.Add(new KeyValuePair<string, string>("Tumor", "Tumor"));
            this.cmbParentElement.Items.Clear();
            this.cmbParentElement.DisplayMember = "Key";
            this.cmbParentElement.ValueMember = "Value";
            this.cmbParentElement.DataSource = parentElements;

            // The four padding values replace the designer's list. Update Grid writes the chosen
            // text into the padding cell.
            BindingList<KeyValuePair<string, string>> paddings = new BindingList<KeyValuePair<string, string>>();
            paddings.Add(new KeyValuePair<string, string>("leftZero", "leftZero"));
            paddings.Add(new KeyValuePair<string, string>("rightZero", "rightZero"));
            paddings.Add(new KeyValuePair<string, string>("leftBlank", "leftBlank"));
            paddings.Add(new KeyValuePair<string, string>("rightBlank", "rightBlank"));
            this.cmbPadding.Items.Clear();
            this.cmbPadding.DisplayMember = "Key";
            this.cmbPadding.ValueMember = "Value";
            this.cmbPadding.DataSource = paddings;
            // Index 3 is rightBlank, the default for a new item.
            this.cmbPadding.SelectedIndex = 3;

            // These flags record which of the two user dictionaries had to be created during this
            // load. The check after both blocks compares them.
            bool userDictionary18Created = false;
            bool userDictionary21Created = false;
            // Path of the version 18 user dictionary. Its name comes from Global.
            string userDictionary = m_dictdir + @"\" + Global.UserDefinedDictionaryName_18;
            // A copy is kept because userDictionary is reused below for the version 21 path.
            string userDictionary18 = userDictionary;
            if (!File.Exists(userDictionary)) //Create it if it does not exist
            {
                userDictionary18Created = true;
                {
                    
                    {
                        // These values for version 180 are passed with the new file's path to
                        // Global.CreateDictionaryFile.
                        string dictionaryUri = "http://naaccr.org/naaccrxml/user-defined-naaccr-dictionary-180.xml";
                        string naaccrVersion = "180";
                        string specificationVersion = "1.4";
                        Global.CreateDictionaryFile(
                        userDictionary,
                        dictionaryUri,
                        naaccrVersion,
                        specificationVersion);

                    }

                }
            }
           
            userDictionary = m_dictdir + @"\" + Global.UserDefinedDictionaryName_21;
            if (!File.Exists(userDictionary)) //Create it if it does not exist
            {
                userDictionary21Created = true;
                { 
                    {
                        // These values for version 210 are passed to Global.CreateDictionaryFile
                        // in the same way as for version 18.
                        string dictionaryUri = "http://naaccr.org/naaccrxml/user-defined-naaccr-dictionary-210.xml";
                        string naaccrVersion = "210";
                        string specificationVersion = "1.4";
                        Global.CreateDictionaryFile(
                        userDictionary,
                        dictionaryUri,
                        naaccrVersion,
                        specificationVersion);

                    }

                }
            }
            // Exactly one dictionary was created just now, so the other already existed and their
            // contents can differ. The form warns and returns before LoadLocalDictionary, so the grid
            // stays empty and Add stays disabled.
            if (userDictionary18Created && !userDictionary21Created || (!userDictionary18Created &&  userDictionary21Created))
            {
                MessageBox.Show("There maybe mismatches between UserDefined V18 xml and UserDefined 210 xml. Please make sure they have the same content");
                return;
            }
            else if(userDictionary18Created && userDictionary21Created)
            {
                // When both were created, both start empty and match, so the form goes on to load
                // the version 18 one after this message.
                MessageBox.Show("User Defined Dictionaries for V18 and V21 have been created.");
            }

          
           
            // The grid always starts from the version 18 user dictionary. userDictionary18 still
            // holds the 18 path, because userDictionary was reassigned to the 21 file above.
            LoadLocalDictionary(userDictionary18, "180");
            
        }

        #region Toolstrip

        /// <summary>
        /// Rows.Insert(0, 1) adds one empty row at index 0, so every cell of the new row is null
        /// until Update Grid fills it.
        /// </summary>
        private void BtnAdd_Click(object sender, EventArgs e)
        {
            grdLayout.Rows.Insert(0,1);
            // Mono keeps the row selected before selected too, and ValidateDataItems skips it.
            grdLayout.ClearSelection();
            // Selecting the row raises SelectionChanged. There its null naaccrNum parses as 0,
            // which enables the edit group and sets the number box to "0" and the other boxes to
            // empty.
            grdLayout.Rows[0].Selected = true;
            grdLayout.FirstDisplayedScrollingRowIndex = 0;
            // Add stays disabled while the blank row is pending. Update Grid, Delete and Cancel
            // enable it again, so only one blank row can exist at a time.
            btnAdd.Enabled = false;
            btnDelete.Enabled = true;
            // On the blank row Delete removes it without confirmation, so it is labelled Cancel
            // until btnDelete_Click or Update Grid restores the label.
            btnDelete.Text = "Cancel";
            btnCancelUpdate.Enabled = true;
        }

        #endregion

        #region Update Grid

        /// <summary>
        /// Writes the edit boxes into the selected row once ValidateDataItems passes. It needs a
        /// selected row; Add, or a click on a row, supplies one.
        /// </summary>
        private void BtnSaveItem_Click(object sender, EventArgs e)
        {
            // The italic style is set before validation, so a row whose input is rejected is still
            // shown in italics.
            DataGridViewCellStyle style = new DataGridViewCellStyle();
            style.Font = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Italic);
            grdLayout.SelectedRows[0].DefaultCellStyle= style;
            
            // On failure ValidateDataItems has already shown its message, and nothing else
            // changes.
            if (ValidateDataItems())
            {

                // Update existing row    
                grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["naaccrNum"].Value = int.Parse(txtNAACCRNumber.Text);
                    // Each cell is found again through the selected row's index. The row is the
                    // one the boxes were filled from, or the blank row from Add.
                    grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["naaccrName"].Value = txtNAACCRName.Text;
                    grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["naaccrId"].Value = txtNAACCRId.Text;
                    // For any other base version the startColumn cell keeps its value: whatever
                    // LoadGrid put there, or null for a new row.
                    if (m_basedictionaryVersion == "180")
                    {
                        grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["startColumn"].Value = int.Parse(txtColumnStart.Text);
                    }
                   
                    // int.Parse here cannot fail, because ValidateDataItems has already parsed the
                    // length to a nonzero value.
                    grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["length"].Value = int.Parse(txtFieldLength.Text);
                    grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["parentXmlElement"].Value = cmbParentElement.Text;
                    // The hidden columns get fixed values. SaveLocalDictionary calls bool.Parse on
                    // extendedBaseItem and ToString on most cells, and IsGridUpdated treats a null
                    // extendedBaseItem in row 0 as a row not yet updated.
                    grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["recordTypes"].Value = "A,M,C,I";
                    grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["dataType"].Value = "text";
                    grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["padding"].Value = cmbPadding.Text;
                    grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["trim"].Value = "all";
                    grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["extendedBaseItem"].Value = false;
                    grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["allowUnlimitedText"].Value = false;
                    grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["groupItem"].Value = false;

                    // After a successful update, the form leaves the add state. Add is enabled
                    // again and Delete gets back its normal label.
                    btnAdd.Enabled = true;
                    btnDelete.Enabled = true;
                    btnCancelUpdate.Enabled = false;
                    grdLayout.Enabled = true;
                    btnDelete.Text = "Delete";
                    // Marks the grid dirty, so closing prompts to save and LoadLocalDictionary
                    // refuses to reload.
                    m_isDirty = true;
            }
        }

        /// <summary>
        /// Checks the edit boxes one rule at a time and shows the message of the first rule that
        /// fails. It returns true only when all pass. A value that is not numeric and the value 0
        /// both leave TryParse at 0, so they get the same message.
        /// </summary>
        private bool ValidateDataItems()
        {
            if (txtNAACCRNumber.Text == "")
            {
                MessageBox.Show("NAACCR Item number must be supplied");
                return false;
            }

            //naaccrNum
            int num = 0;
            // For example, "abc" and "0" both give num = 0 and are rejected by the next check.
            int.TryParse(txtNAACCRNumber.Text, out num);
            if (num == 0)
            {
                MessageBox.Show("NAACCR Number must be numeric > 0 ");
                return false;
            }
            // 50 is also the MaxLength of the name box, so typed input rarely hits this; text set
            // from code can.
            if (txtNAACCRName.Text.Length > 50)
            {
                MessageBox.Show("NAACCR Name must be 50 characters or less");
                return false;
            }
            // 32 is the same limit that ComputeNAACCRId warns about after it builds an Id.
            if (txtNAACCRId.Text.Length > 32)
            {
                MessageBox.Show("NAACCR Id must be 32 characters or less");
                return false;
            }

            //start column
            if (m_basedictionaryVersion == "180")
            {
                // The start column is required only while the base dictionary is version 18,
                // because only then is it saved from the grid.
                int col = 0;
                int.TryParse(txtColumnStart.Text, out col);
                if (col == 0)
                {
                    MessageBox.Show("Column Start must be numeric > 0 ");
                    return false;
                }
            }
         
            // User item numbers start at 9500. For example, 9499 is rejected here, while 9500,
            // 9999 and 12010 get past the range checks.
            if (num < 9500)
            {
                MessageBox.Show("NAACCR Item number must be supplied and has to be greater than or equal to 9500");
                return false;
            }
            // LoadGrid shows no number above 9999 but 12010, so such an item would be lost on
            // the next save.
            if (num > 9999 && num != 12010)
            {
                MessageBox.Show("NAACCR Item number must be 9999 or less");
                return false;
            }
            if (txtNAACCRName.Text == "")
            {
                MessageBox.Show("NAACCR Name must be supplied");
                return false;
            }
            if (txtNAACCRId.Text == "")
            {
                MessageBox.Show("NAACCR Id must be supplied.");
                return false;
            }
            // num is reused for the field length, so the item number's value is no longer needed
            // after this point.
            num = 0;
            int.TryParse(txtFieldLength.Text, out num);
            if (num == 0)
            {
                MessageBox.Show("Data item length must numeric > 0 ");
                return false;
            }
            if (txtFieldLength.Text == "" || num == 0)
            {
                MessageBox.Show("Length greater than 0 must be supplied.");
                return false;
            }
            if (cmbParentElement.Text == "")
            {
                MessageBox.Show("Parent element must be supplied.");
                return false;
            }
            // Checks number, Id and name against every other row. The selected row is skipped, so
            // saving an item over its own row does not count as a duplicate.
            foreach (DataGridViewRow row in grdLayout.Rows)
            {
                if (row.Selected)
                    continue;
                // Null checks let the comparison pass over rows whose cells are still empty. The
                // number is compared as text, so "9501" in the box matches a cell holding the
                // integer 9501.
                if (row.Cells["naaccrNum"].Value != null && 
                    row.Cells["naaccrNum"].Value.ToString() == txtNAACCRNumber.Text)
                {
                    MessageBox.Show("Duplicate NAACCR Number: " + txtNAACCRNumber.Text + " is not allowed.");
                    return false;
                }
                if (row.Cells["naaccrId"].Value != null && 
                    row.Cells["naaccrId"].Value.ToString() == txtNAACCRId.Text)
                {
                    MessageBox.Show("Duplicate NAACCR Id " + txtNAACCRId.Text + " is not allowed.");
                    return false;
                }
                if (row.Cells["naaccrName"].Value != null && row.Cells["naaccrName"].Value.ToString() == txtNAACCRName.Text)
                {
                    MessageBox.Show("Duplicate NAACCR Name " + txtNAACCRName.Text + " is not allowed.");
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Turns dictionary items into grid rows. With Reload it first rebuilds the 14 columns. The
        /// order of Columns.Add must match the order of values in Rows.Add below, because rows are
        /// added by position.
        /// </summary>
        private void LoadGrid(List<KeyValuePair<string, NAACCRItem>> dictionaryItems, bool Reload)
        {
            if (Reload)
            {
                // Rows go before columns: Mono drops the columns first, and the rows it then
                // deselects raise SelectionChanged, which reads cells by column name.
                grdLayout.Rows.Clear();
                grdLayout.Columns.Clear();
                // All columns are plain text columns. Boolean cells hold bool values and are
                // turned back with bool.Parse when saving.
                grdLayout.Columns.Add("naaccrNum", "naaccrNum");
                grdLayout.Columns.Add("naaccrName", "naaccrName");
                grdLayout.Columns.Add("NaaccrId", "NaaccrId");
                grdLayout.Columns.Add("startColumn", "startColumn");
                grdLayout.Columns.Add("length", "length");
                grdLayout.Columns.Add("parentXmlElement", "parentXmlElement");
                grdLayout.Columns.Add("recordTypes", "recordTypes");
                grdLayout.Columns.Add("dataType", "dataType");
                grdLayout.Columns.Add("padding", "padding");
                grdLayout.Columns.Add("trim", "trim");
                grdLayout.Columns.Add("allowUnlimitedText", "allowUnlimitedText");
                grdLayout.Columns.Add("groupItem", "groupItem");
                grdLayout.Columns.Add("containedItems", "containedItems");
                grdLayout.Columns.Add("extendedBaseItem", "extendedBaseItem");
                grdLayout.Columns["naaccrNum"].Width = 90;
                grdLayout.Columns["naaccrName"].Width = 230;
                grdLayout.Columns["NaaccrId"].Width = 230;
                grdLayout.Columns["startColumn"].Width = 85;
                grdLayout.Columns["length"].Width = 55;
                grdLayout.Columns["parentXmlElement"].Width = 115;
                grdLayout.Columns["recordTypes"].Width = 60;
                grdLayout.Columns["dataType"].Width = 60;
                grdLayout.Columns["padding"].Width = 68;
                grdLayout.Columns["trim"].Width = 60;
                grdLayout.Columns["allowUnlimitedText"].Width = 140;
                grdLayout.Columns["groupItem"].Width = 100;
                grdLayout.Columns["extendedBaseItem"].Width = 100;
                grdLayout.Columns["containedItems"].Width = 200;
                // The hidden columns are kept because the save methods and the export read their
                // values.
                grdLayout.Columns["allowUnlimitedText"].Visible = false;
                grdLayout.Columns["recordTypes"].Visible = false;
                grdLayout.Columns["trim"].Visible = false;
                grdLayout.Columns["dataType"].Visible = false;
                grdLayout.Columns["extendedBaseItem"].Visible = false;
                grdLayout.Columns["groupItem"].Visible = false;
                grdLayout.Columns["containedItems"].Visible = false;
            }

            // The parent group list is detached while the items load.
            cmbParentGroup.DataSource = null;
            foreach (KeyValuePair<string, NAACCRItem> item in dictionaryItems)
            {
                string name = item.Value.LongName;
                int naaccrNum = item.Value.ItemNumber;
                string naaccrId = item.Value.NaaccrId;
                // Only user numbers are shown. For example, 500 and 10000 are skipped and 9501 and
                // 12010 are shown, so base items never reach the grid.
                if (naaccrNum >= 9500)
                {
                    if (naaccrNum > 9999 && naaccrNum != 12010)
                    {
                        continue;
                    }
                    int startColumn = 0;
                    startColumn = item.Value.ColumnStart;
                    int length = item.Value.Length;
                    string parentElement = item.Value.ParentElement;
                    string recordTypes = item.Value.RecordTypes;
                    string dataType = item.Value.DataType;
                    // A null padding becomes "" so that SaveLocalDictionary can call ToString on
                    // the cell.
                    string padding = item.Value.Padding == null ? "" : item.Value.Padding;
                    bool allowUnlimitedText = item.Value.AllowUnlimitedText;
                    string trim = item.Value.TrimFunction;
                    bool extendedBaseItem = item.Value.ExtendedBaseItem;
                    bool groupItem = item.Value.GroupItem;
                    // The contained Ids are turned into numbers by searching rows already in the
                    // grid, so an Id whose item comes later in the list is left out.
                    string containedItems = GetContainedItemNumbers(item.Value.ContainedItems);

                    // The loop depends on the first match of each number; a number found again
                    // means the dictionary defines it twice.
                    if (FindGridRowByNaaccrNum(naaccrNum) >= 0)
                    {
                        // This is a substring search on the comma-joined text. A duplicate whose
                        // number appears there is skipped silently, and any other duplicate stops
                        // the load.
                        if ("9960,9961,9965,9966,9967,9968,9980,9981,9990,9991,9992,12010".Contains(naaccrNum.ToString()))
                        {
                            continue;
                        }
                        MessageBox.Show("Cannot import duplicate NAACCR Number: " + naaccrNum + ". Aborting import.");
                        // Rows added before the duplicate stay in the grid, and btnSave is not
                        // enabled by this call.
                        return;
                    }
                    else
                    {
                        grdLayout.Rows.Add(new object[] { naaccrNum, name, naaccrId, startColumn, 
                            length, parentElement,  recordTypes, dataType, padding, trim,
                            allowUnlimitedText, groupItem, containedItems, extendedBaseItem});
                    }
                }
            }
            // Save becomes available only when the whole item list was read without an aborting
            // duplicate.
            btnSave.Enabled = true;
        }

        /// <summary>
        /// Maps a comma-separated list of Ids to a comma-separated list of item numbers, using the
        /// grid rows. Ids with no row are dropped, so if only the second of two Ids has a row,
        /// numbered 9601, the result is "9601".
        /// </summary>
        private string GetContainedItemNumbers(string ContainedNaaccrIds)
        {
            if (ContainedNaaccrIds == null || ContainedNaaccrIds == "")
                return "";
            // The Ids are not trimmed, so a space after a comma makes that Id fail to match any
            // row.
            string[] naaccrIdList = ContainedNaaccrIds.Split(',');
            string itemNumberList = "";
            foreach (string naaccrId in naaccrIdList)
            {
                int rowIndex = FindGridRowByNaaccrId(naaccrId);
                if (rowIndex >= 0)
                {
                    int itemNumber = int.Parse(grdLayout.Rows[rowIndex].Cells["naaccrNum"].Value.ToString());
                    if (itemNumberList == "")
                    {
                        itemNumberList = itemNumber.ToString();
                    }
                    else
                    {
                        itemNumberList = itemNumberList + "," + itemNumber.ToString();
                    }
                }
            }
            return itemNumberList;
        }

        /// <summary>
        /// Turns a comma-separated list of numbers back into Ids for the contains attribute of a
        /// grouped item. Each number is trimmed and must parse, and each must have a row in the
        /// grid.
        /// </summary>
        private string GetContainedNaaccrIds(string ContainedNaaccrNums)
        {
            if (ContainedNaaccrNums == null || ContainedNaaccrNums == "")
                return "";
            string[] itemList = ContainedNaaccrNums.Split(',');
            string naaccrIdList = "";
            foreach (string item in itemList)
            {
                int rowIndex = FindGridRowByNaaccrNum(int.Parse(item.Trim()));
                string naaccrId = grdLayout.Rows[rowIndex].Cells["naaccrId"].Value.ToString();
                if (naaccrIdList == "")
                {
                    naaccrIdList = naaccrId;
                }
                else
                {
                    naaccrIdList = naaccrIdList + "," + naaccrId;
                }
            }
            return naaccrIdList;
        }


        #endregion

        #region Save
        /// <summary>
        /// Writes both user dictionaries from the grid and then reloads the current version, so the
        /// grid shows what was saved. IsGridUpdated first rejects a grid whose top row was never
        /// filled by Update Grid.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            if (!IsGridUpdated()) return;
            Cursor.Current = Cursors.WaitCursor;
            // This rebuilds the same folder that m_dictdir holds.
            string exedir = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            string dictionaryDir = System.IO.Path.Combine(exedir, "Data Dictionary");
            // Only user dictionaries that exist are rewritten, and each is given its own version
            // so that only the 18 file gets startColumn attributes.
            if (File.Exists(dictionaryDir + @"\" + Global.UserDefinedDictionaryName_18))
            {
                SaveLocalDictionary(dictionaryDir + @"\" + Global.UserDefinedDictionaryName_18, "180");
            }
            if (File.Exists(dictionaryDir + @"\" + Global.UserDefinedDictionaryName_21))
            {
                SaveLocalDictionary(dictionaryDir + @"\" + Global.UserDefinedDictionaryName_21, "210");
            }
            // The flag is cleared once both writes have returned, because the files now hold the
            // grid.
            m_isDirty = false;
            NAACCRDictionary dictionary = new NAACCRDictionary();
            try
            {
                // The reload pairs the base and user files of the version being edited. The third
                // argument differs between the two versions.
                if (m_basedictionaryVersion == "180")
                {
                    dictionary.LoadDictionary(
                    dictionaryDir + @"\" + Global.BaseDictionaryName_18,
                    dictionaryDir + @"\" + Global.UserDefinedDictionaryName_18, false);
                }
                else
                {
                    dictionary.LoadDictionary(
                        dictionaryDir + @"\" + Global.BaseDictionaryName_21,
                        dictionaryDir + @"\" + Global.UserDefinedDictionaryName_21, true);
                }
            }
            catch (Exception ex)
            {
                // A failed reload shows the error and stack trace. LoadGrid below still runs with
                // whatever items the dictionary object holds.
                MessageBox.Show(ex.Message + " in " + ex.StackTrace);
            }
            // Reload true rebuilds the columns, so the grid ends in the same shape as after
            // LoadLocalDictionary.
            LoadGrid(dictionary._dictionaryItems.ToList(), true);

            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Replaces the ItemDefs of one user dictionary file with the grid's user rows, writing one
        /// ItemDef for each. sVersion decides whether startColumn is written. Every row must have
        /// naaccrNum, extendedBaseItem, naaccrName, naaccrId, length, parentXmlElement and padding
        /// values, because those cells are read without null checks.
        /// </summary>
        private void SaveLocalDictionary(string sDictionary, string sVersion)
        {
            XmlDocument sDoc = new XmlDocument();
            sDoc.Load(sDictionary);
            // A second copy of the same file keeps the old ItemDefs. sDoc's ItemDefs are cleared
            // below, but the old start columns are still needed.
            XmlDocument lDoc = new XmlDocument();
            lDoc.Load(sDictionary);
            XmlNamespaceManager nm = new XmlNamespaceManager(sDoc.NameTable);
            // The def prefix maps the NAACCR XML namespace, so the XPath below finds ItemDefs in
            // that namespace.
            nm.AddNamespace("def", "http://naaccr.org/naaccrxml");

            // Update ItemDefs section
            XmlNode itemDefsNode =
                sDoc.DocumentElement.SelectSingleNode("def:ItemDefs", nm);
            // RemoveAll also drops the attributes on ItemDefs, not just its children.
            itemDefsNode.RemoveAll();

            foreach (DataGridViewRow row in grdLayout.Rows)
            {
                int i = row.Index;
                bool extendedBaseItem = bool.Parse(grdLayout.Rows[i].Cells["extendedBaseItem"].Value.ToString());
                // Only user rows go into this file. Base items and extended base items are left to
                // SaveBaseDictionary.
                if (int.Parse(grdLayout.Rows[i].Cells["naaccrNum"].Value.ToString()) >= 9500 && !extendedBaseItem)
                {
                    // The element is created in the dictionary namespace, so it matches its parent
                    // instead of getting an empty namespace. The attributes have no namespace.
                    XmlNode itemDefNode = sDoc.CreateElement("ItemDef", "http://naaccr.org/naaccrxml");

                    XmlAttribute newAttribute = sDoc.CreateAttribute("naaccrNum");
                    newAttribute.Value = grdLayout.Rows[i].Cells["naaccrNum"].Value.ToString();
                    itemDefNode.Attributes.Append(newAttribute);

                    newAttribute = sDoc.CreateAttribute("naaccrName");
                    newAttribute.Value = grdLayout.Rows[i].Cells["naaccrName"].Value.ToString();
                    itemDefNode.Attributes.Append(newAttribute);

                    newAttribute = sDoc.CreateAttribute("naaccrId");
                    newAttribute.Value = grdLayout.Rows[i].Cells["naaccrId"].Value.ToString();
                    itemDefNode.Attributes.Append(newAttribute);
                    // The Id is kept to find this item's old start column when the grid came from
                    // a version 21 base.
                    string naaccrId = newAttribute.Value;

                    // Added per NAACCR 2018
                    if (sVersion == "180")
                    {
                        // With a version 18 base the grid holds real start columns. A null cell is
                        // written as "0".
                        if (m_basedictionaryVersion == "180")
                        {
                            newAttribute = sDoc.CreateAttribute("startColumn");
                            if (grdLayout.Rows[i].Cells["startColumn"].Value == null)
                            {
                                newAttribute.Value = "0";
                            }
                            else
                            {
                                newAttribute.Value = grdLayout.Rows[i].Cells["startColumn"].Value.ToString();
                            }
                            itemDefNode.Attributes.Append(newAttribute);
                        }
                        else // Cannot be 18 if base is 21 , and this case needs to be migrated over to 21
                             // because start column is needed   
                        {
                            // With a version 21 base the grid has no start columns to use, so the
                            // value is copied from the ItemDef with the same Id in the file's
                            // previous content, or "0" if there is none. For example, an item that
                            // had startColumn 2340 keeps 2340. If several ItemDefs match, the last
                            // one wins.
                            newAttribute = sDoc.CreateAttribute("startColumn");
                            newAttribute.Value = "0";
                            XmlNodeList itemDefs =
                            lDoc.GetElementsByTagName("ItemDef");
                            for (int ii = 0; ii < itemDefs.Count; ii++)
                            {
                                if (itemDefs[ii].Attributes.GetNamedItem("naaccrId").Value == naaccrId)
                                {
                                    XmlNode aNode = itemDefs[ii].Attributes.GetNamedItem("startColumn");
                                    newAttribute.Value = aNode.Value;
                                }
                            }
                            itemDefNode.Attributes.Append(newAttribute);
                        }
                    }
                   

                    newAttribute = sDoc.CreateAttribute("length");
                    newAttribute.Value = grdLayout.Rows[i].Cells["length"].Value.ToString();
                    itemDefNode.Attributes.Append(newAttribute);

                    newAttribute = sDoc.CreateAttribute("parentXmlElement");
                    newAttribute.Value = grdLayout.Rows[i].Cells["parentXmlElement"].Value.ToString();
                    itemDefNode.Attributes.Append(newAttribute);

                    newAttribute = sDoc.CreateAttribute("recordTypes");
                    // recordTypes, dataType and trim fall back to "" when the cell is null.
                    newAttribute.Value = grdLayout.Rows[i].Cells["recordTypes"].Value != null ?
                        grdLayout.Rows[i].Cells["recordTypes"].Value.ToString() : "";
                    itemDefNode.Attributes.Append(newAttribute);

                    newAttribute = sDoc.CreateAttribute("dataType");
                    newAttribute.Value = grdLayout.Rows[i].Cells["dataType"].Value != null ? 
                        grdLayout.Rows[i].Cells["dataType"].Value.ToString() : "";
                    itemDefNode.Attributes.Append(newAttribute);

                    newAttribute = sDoc.CreateAttribute("padding");
                    newAttribute.Value = grdLayout.Rows[i].Cells["padding"].Value.ToString();
                    itemDefNode.Attributes.Append(newAttribute);

                    newAttribute = sDoc.CreateAttribute("trim");
                    newAttribute.Value = grdLayout.Rows[i].Cells["trim"].Value != null ?
                        grdLayout.Rows[i].Cells["trim"].Value.ToString() : "";
                    itemDefNode.Attributes.Append(newAttribute);

                    itemDefsNode.AppendChild(itemDefNode);
                }
            }

            // Save dictionary
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            // Each attribute goes on its own indented line.
            xmlWriterSettings.NewLineOnAttributes = true;
            xmlWriterSettings.Indent = true;
            XmlWriter xmlWriter = XmlWriter.Create(sDictionary, xmlWriterSettings);
            sDoc.Save(xmlWriter);
            // Closing the writer flushes it and releases the file. The document loaded at the
            // start is replaced completely.
            xmlWriter.Close();

        }
        /// <summary>
        /// Writes the grid's base rows (numbers below 9500, or extended base items) into the file
        /// in m_basedictionaryFile. Plain items go to ItemDefs and group items go to a rebuilt
        /// GroupedItemDefs. The root attributes are reset from the version fields first.
        /// </summary>
        private void SaveBaseDictionary()
        {
            XmlDocument document = new XmlDocument();
            document.Load(m_basedictionaryFile);
            XmlNamespaceManager nm = new XmlNamespaceManager(document.NameTable);
            nm.AddNamespace("def", "http://naaccr.org/naaccrxml");

            // A local version starting with "18" gets fixed version 180 header values. Otherwise
            // the header is built from the base version; for example "210" gives naaccrVersion 210
            // and the description "NAACCR 210 base dictionary".
            if (m_localDictionaryVersion.StartsWith("18"))
            {
                document.DocumentElement.Attributes["dictionaryUri"].Value = "http://naaccr.org/naaccrxml/naaccr-dictionary-180.xml";
                document.DocumentElement.Attributes["naaccrVersion"].Value = "180";
                document.DocumentElement.Attributes["specificationVersion"].Value = "1.4";
                document.DocumentElement.Attributes["description"].Value = "NAACCR 18 base dictionary";
            }
            else
            {
                document.DocumentElement.Attributes["dictionaryUri"].Value = "http://naaccr.org/naaccrxml/naaccr-dictionary-" + m_basedictionaryVersion + ".xml";
                document.DocumentElement.Attributes["naaccrVersion"].Value = m_basedictionaryVersion;
                document.DocumentElement.Attributes["specificationVersion"].Value = "1.4";
                document.DocumentElement.Attributes["description"].Value = "NAACCR " + m_basedictionaryVersion + " base dictionary";
            }

            // Update ItemDefs section
            XmlNode itemDefsNode =
                document.DocumentElement.SelectSingleNode("def:ItemDefs", nm);
            itemDefsNode.RemoveAll();

            foreach (DataGridViewRow row in grdLayout.Rows)
            {
                int i = row.Index;
                bool extendedBaseItem = bool.Parse(grdLayout.Rows[i].Cells["extendedBaseItem"].Value.ToString());
                // This is the opposite of the filter in SaveLocalDictionary, so each row goes to
                // exactly one of the two files.
                if (int.Parse(grdLayout.Rows[i].Cells["naaccrNum"].Value.ToString()) < 9500 || extendedBaseItem)
                {
                    // Group items are left out here and written as GroupedItemDef below.
                    if (!bool.Parse(grdLayout.Rows[i].Cells["groupItem"].Value.ToString()))
                    {
                        XmlNode itemDefNode = document.CreateElement("ItemDef", "http://naaccr.org/naaccrxml");

                        XmlAttribute newAttribute = document.CreateAttribute("naaccrNum");
                        newAttribute.Value = grdLayout.Rows[i].Cells["naaccrNum"].Value.ToString();
                        itemDefNode.Attributes.Append(newAttribute);

                        newAttribute = document.CreateAttribute("naaccrName");
                        newAttribute.Value = grdLayout.Rows[i].Cells["naaccrName"].Value.ToString();
                        itemDefNode.Attributes.Append(newAttribute);

                        newAttribute = document.CreateAttribute("naaccrId");
                        newAttribute.Value = grdLayout.Rows[i].Cells["naaccrId"].Value.ToString();
                        itemDefNode.Attributes.Append(newAttribute);

                        // Added per NAACCR 2018
                        if (m_localDictionaryVersion == "180")
                        {
                            newAttribute = document.CreateAttribute("startColumn");
                            newAttribute.Value = grdLayout.Rows[i].Cells["startColumn"].Value.ToString();
                            itemDefNode.Attributes.Append(newAttribute);
                        }

                        newAttribute = document.CreateAttribute("length");
                        newAttribute.Value = grdLayout.Rows[i].Cells["length"].Value.ToString();
                        itemDefNode.Attributes.Append(newAttribute);

                        newAttribute = document.CreateAttribute("parentXmlElement");
                        newAttribute.Value = grdLayout.Rows[i].Cells["parentXmlElement"].Value.ToString();
                        itemDefNode.Attributes.Append(newAttribute);

                        newAttribute = document.CreateAttribute("recordTypes");
                        newAttribute.Value = grdLayout.Rows[i].Cells["recordTypes"].Value != null ?
                            grdLayout.Rows[i].Cells["recordTypes"].Value.ToString() : "";
                        itemDefNode.Attributes.Append(newAttribute);

                        newAttribute = document.CreateAttribute("dataType");
                        newAttribute.Value = grdLayout.Rows[i].Cells["dataType"].Value != null ?
                            grdLayout.Rows[i].Cells["dataType"].Value.ToString() : "";
                        itemDefNode.Attributes.Append(newAttribute);

                        newAttribute = document.CreateAttribute("padding");
                        newAttribute.Value = grdLayout.Rows[i].Cells["padding"].Value.ToString();
                        itemDefNode.Attributes.Append(newAttribute);

                        newAttribute = document.CreateAttribute("trim");
                        newAttribute.Value = grdLayout.Rows[i].Cells["trim"].Value.ToString();
                        itemDefNode.Attributes.Append(newAttribute);

                        itemDefsNode.AppendChild(itemDefNode);
                    }
                }
            }
            
            // Update GroupedItemDefs section
            XmlNode groupedItemDefsNode = document.CreateElement("GroupedItemDefs", "http://naaccr.org/naaccrxml");
            foreach (DataGridViewRow row in grdLayout.Rows)
            {
                int i = row.Index;
                if (bool.Parse(grdLayout.Rows[i].Cells["groupItem"].Value.ToString()))
                {
                    bool extendedBaseItem = bool.Parse(grdLayout.Rows[i].Cells["extendedBaseItem"].Value.ToString());
                    if (int.Parse(grdLayout.Rows[i].Cells["naaccrNum"].Value.ToString()) < 9500 || extendedBaseItem)
                    {
                        XmlNode itemDefNode = document.CreateElement("GroupedItemDef", "http://naaccr.org/naaccrxml");

                        XmlAttribute newAttribute = document.CreateAttribute("naaccrNum");
                        newAttribute.Value = grdLayout.Rows[i].Cells["naaccrNum"].Value.ToString();
                        itemDefNode.Attributes.Append(newAttribute);

                        newAttribute = document.CreateAttribute("naaccrName");
                        newAttribute.Value = grdLayout.Rows[i].Cells["naaccrName"].Value.ToString();
                        itemDefNode.Attributes.Append(newAttribute);

                        newAttribute = document.CreateAttribute("naaccrId");
                        newAttribute.Value = grdLayout.Rows[i].Cells["naaccrId"].Value.ToString();
                        itemDefNode.Attributes.Append(newAttribute);

                        // Added per NAACCR 2018
                        if (m_localDictionaryVersion == "180")
                        {
                            newAttribute = document.CreateAttribute("startColumn");
                            newAttribute.Value = grdLayout.Rows[i].Cells["startColumn"].Value.ToString();
                            itemDefNode.Attributes.Append(newAttribute);
                        }

                        newAttribute = document.CreateAttribute("length");
                        newAttribute.Value = grdLayout.Rows[i].Cells["length"].Value.ToString();
                        itemDefNode.Attributes.Append(newAttribute);

                        newAttribute = document.CreateAttribute("parentXmlElement");
                        newAttribute.Value = grdLayout.Rows[i].Cells["parentXmlElement"].Value.ToString();
                        itemDefNode.Attributes.Append(newAttribute);

                        newAttribute = document.CreateAttribute("recordTypes");
                        newAttribute.Value = grdLayout.Rows[i].Cells["recordTypes"].Value != null ?
                            grdLayout.Rows[i].Cells["recordTypes"].Value.ToString() : "";
                        itemDefNode.Attributes.Append(newAttribute);

                        newAttribute = document.CreateAttribute("contains");
                        // The grid holds contained items as numbers; this turns them back into the
                        // Ids the file uses.
                        newAttribute.Value = GetContainedNaaccrIds(
                            grdLayout.Rows[i].Cells["containedItems"].Value.ToString());
                        itemDefNode.Attributes.Append(newAttribute);

                        groupedItemDefsNode.AppendChild(itemDefNode);
                    }
                }
            }

            // Remove old GroupedItemDefs-- it will be replaced in its entirety
            XmlNode oldGroupItemDefsNode = document.DocumentElement.SelectSingleNode("def:GroupedItemDefs", nm);
            // The old GroupedItemDefs is dropped whole rather than edited.
            if (oldGroupItemDefsNode != null)
            {
                oldGroupItemDefsNode.ParentNode.RemoveChild(oldGroupItemDefsNode);
            }
            // The section is added at the end of the root only when it has at least one group
            // item, so no empty section is written.
            if (groupedItemDefsNode.ChildNodes.Count > 0)
                document.DocumentElement.AppendChild(groupedItemDefsNode);

            // Save base dictionary
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.NewLineOnAttributes = true;
            xmlWriterSettings.Indent = true;
            XmlWriter xmlWriter = XmlWriter.Create(m_basedictionaryFile, xmlWriterSettings);
            document.Save(xmlWriter);
            xmlWriter.Close();
        }
        
        /// <summary>
        /// Returns the index of the first row whose number, read as text, equals the argument, or
        /// -1 if none does. Rows with a null number cell are passed over.
        /// </summary>
        private int FindNaaccrNumber(string naaccrNumber)
        {
            foreach (DataGridViewRow row in grdLayout.Rows)
            {
                if (row.Cells["naaccrNum"].Value != null)
                {
                    if (row.Cells["naaccrNum"].Value.ToString() == naaccrNumber.ToString())
                        return row.Index;
                }
            }
            return -1;
        }

        #endregion

        /// <summary>
        /// Loads the chosen metafile's record layouts into the layout list and its agencies into
        /// the hidden agency list. If the dialog is cancelled, nothing changes.
        /// </summary>
        private void BtnSelectMetafile_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "EDITS Metafile|*.smf";
            // The dialog opens in the Edits folder under the folder that Program.GetAppFolder
            // returns.
            ofd.InitialDirectory = Program.GetAppFolder() + "\\Edits";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                txtMetafile.Text = ofd.FileName;

                // The EDITS engine reads the layouts, and a separate SQLite connection to the same
                // file reads the agencies.
                EditsEngine engine = new EditsEngine();
                engine.Initialize(txtMetafile.Text);
                this.cmbRecordLayouts.Items.Clear();
                this.cmbAgency.Items.Clear();
                engine.GetRecordLayouts();
                
                // Each layout is listed as its name followed by its tag in parentheses.
                foreach (DataRow dr in engine.GetCursorData("select layouttag, layoutname from ee_layouts;").Rows)
                {
                    cmbRecordLayouts.Items.Add(dr["LayoutName"].ToString() + " (" + dr["LayoutTag"].ToString()+")");
                }

                // Get agencies
                if (!SetConnection(txtMetafile.Text))
                    return;
                DataTable dt = LoadDatainTable("select PKey, OrgName from ee_agencies;");
                foreach (DataRow dr in dt.Rows)
                {
                    // Each agency is stored with its key as Code and its organization name as
                    // Label.
                    ListItem item = new ListItem();
                    item.Code = dr["PKey"].ToString();
                    item.Label = dr["OrgName"].ToString();
                    cmbAgency.Items.Add(item);
                }
            }

        }

        /// <summary>
        /// Copies the selected row into the edit boxes and decides whether it may be edited. User
        /// items and the blank row from Add can be edited; base items and the numbers listed below
        /// cannot.
        /// </summary>
        private void grdLayout_SelectionChanged(object sender, EventArgs e)
        {
            int naaccrNumber = 0;
           
            // No row is selected while the grid is being cleared or rebuilt, and the cells must
            // not be read then.
            if (grdLayout.SelectedRows.Count == 0)
            {
                return;
            }
            // A null number cell turns into "", which parses as 0, so the blank row from Add
            // counts as number 0.
            int.TryParse(grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["naaccrNum"].Value != null ? 
                grdLayout.SelectedRows[0].Cells["naaccrNum"].Value.ToString() : "", out naaccrNumber);

            // For example, 9501 and 0 are editable and 400 is read-only.
            if (naaccrNumber >= 9500 || naaccrNumber == 0)
            {
                gbUpdate.Enabled = true;
                lblColumnStart.Enabled = true;
                btnSaveItem.Enabled = true;
                btnDelete.Enabled = true;
                // Even for an editable row, the start column box is only enabled when the base
                // dictionary is version 18.
                if (m_basedictionaryVersion != "180")
                {
                    txtColumnStart.Enabled = false;
                    lblColumnStart.Enabled = false;
                }
                else
                {
                    txtColumnStart.Enabled = true;
                    lblColumnStart.Enabled = true;
                }
            }
            else
            {
                gbUpdate.Enabled = false;
                txtColumnStart.Enabled = false;
                lblColumnStart.Enabled = false;
                btnSaveItem.Enabled = false;
                btnDelete.Enabled = false;
            }
            // These numbers are locked even though they are 9500 or more. The check runs after the
            // range test, so it overrides it.
            List<int> specialCases = new List<int>(
                new int[] { 9960, 9961, 9965, 9966, 9967, 9968, 9969, 9970, 9980, 9981, 9990, 9991, 9992, 12010});
            if (specialCases.Contains(naaccrNumber))
            {
                // Special cases
                gbUpdate.Enabled = false;
                txtColumnStart.Enabled = false;
                lblColumnStart.Enabled = false;
                btnSaveItem.Enabled = false;
                btnDelete.Enabled = false;

            }
            lstContains.Items.Clear();
            // The box shows "0" for the blank row, which the user must replace before Update Grid
            // accepts it.
            txtNAACCRNumber.Text = naaccrNumber.ToString();
            txtNAACCRName.Text = grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["naaccrName"].Value != null ?
                grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["naaccrName"].Value.ToString() : "";
            txtNAACCRId.Text = grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["naaccrId"].Value != null ?
                grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["naaccrId"].Value.ToString() : "";
            txtColumnStart.Text = grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["startColumn"].Value != null ?
                grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["startColumn"].Value.ToString() : "";
            txtFieldLength.Text = grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["length"].Value != null ?
                grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["length"].Value.ToString() : "";
            // The parent combo is bound with Value as ValueMember, so setting SelectedValue to the
            // cell text selects the matching entry.
            cmbParentElement.SelectedValue = grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["parentXmlElement"].Value != null ? 
                grdLayout.Rows[grdLayout.SelectedRows[0].Index].Cells["parentXmlElement"].Value.ToString() : "";
        }

        /// <summary>
        /// A row with no name is the blank row from Add, so it is removed without confirmation,
        /// Cancel Update is disabled with it, and the dirty flag keeps the earlier edits. A named
        /// row needs a Yes, and its removal marks the grid dirty.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (grdLayout.SelectedRows[0].Cells["naaccrName"].Value != null)
            {
                string tmpName = grdLayout.SelectedRows[0].Cells["naaccrName"].Value.ToString();
                string tmpNum = grdLayout.SelectedRows[0].Cells["naaccrNum"].Value.ToString();

                if (MessageBox.Show("Delete " + tmpName + "(" + tmpNum+ ")?", "Confirm Delete", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                        grdLayout.Rows.RemoveAt(grdLayout.SelectedRows[0].Index);
                        btnAdd.Enabled = true;
                        m_isDirty = true;
                }
            }
            else
            {
                grdLayout.Rows.RemoveAt(grdLayout.SelectedRows[0].Index);
                btnAdd.Enabled = true;
                btnCancelUpdate.Enabled = false;
            }
            // Either path restores the label that Add changed to Cancel.
            btnDelete.Text = "Delete";
        }

        /// <summary>
        /// Writes the grid to a CSV file in the temp folder and opens it with Process.Start. Rows
        /// are sorted by number, and LocalOnly keeps only numbers from 9500 up. The GUID file name
        /// means each export gets a new file.
        /// </summary>
        private void ExportLayout(bool LocalOnly)
        {
            try
            {
                // Every row must have a number that converts to an integer, because all numbers
                // are read before anything is written.
                int[] naaccrNums = grdLayout.Rows.Cast<DataGridViewRow>().Where
                    (row => !row.IsNewRow).Select
                    (row => Convert.ToInt32(row.Cells["naaccrNum"].Value.ToString())).OrderBy(x => x).ToArray();
                string Filename = Path.GetTempPath() + System.Guid.NewGuid().ToString() + ".csv";
                // columnStart keeps its last value from row to row. It changes only when a row's
                // startColumn cell is not null, and a cell that is not numeric gives 0.
                int columnStart = 1;
                int length = 0;
                string LayoutItems = "naaccrNum, naaccrName, naaccrId, columnStart, length, parentXmlElement, recordTypes, dataType, padding, trim, groupItem, containedItems";

                System.IO.StreamWriter writer = new System.IO.StreamWriter(Filename);
                writer.WriteLine(LayoutItems);

                // Build row-by-row by NAACCR Number
                foreach (int naaccrNumber in naaccrNums)
                {
                    // Each sorted number is looked up again, and the first row with that number
                    // supplies the values.
                    int rowIndex = this.FindGridRowByNaaccrNum(naaccrNumber);
                    if (rowIndex >= 0)
                    {
                        length = int.Parse(grdLayout.Rows[rowIndex].Cells["length"].Value.ToString());
                        string dataType = grdLayout.Rows[rowIndex].Cells["dataType"].Value != null ?
                            grdLayout.Rows[rowIndex].Cells["dataType"].Value.ToString() : "";
                        string parentXmlElement = grdLayout.Rows[rowIndex].Cells["parentXmlElement"].Value != null ?
                            grdLayout.Rows[rowIndex].Cells["parentXmlElement"].Value.ToString() : "";
                        string recordTypes = grdLayout.Rows[rowIndex].Cells["recordTypes"].Value != null ?
                            grdLayout.Rows[rowIndex].Cells["recordTypes"].Value.ToString() : "";
                        string padding = grdLayout.Rows[rowIndex].Cells["padding"].Value != null ?
                            grdLayout.Rows[rowIndex].Cells["padding"].Value.ToString() : "";
                        string trim = grdLayout.Rows[rowIndex].Cells["trim"].Value != null ?
                            grdLayout.Rows[rowIndex].Cells["trim"].Value.ToString() : "";
                        string groupItem = grdLayout.Rows[rowIndex].Cells["groupItem"].Value != null ?
                            grdLayout.Rows[rowIndex].Cells["groupItem"].Value.ToString() : "";
                        string containedItems = grdLayout.Rows[rowIndex].Cells["containedItems"].Value != null ?
                            grdLayout.Rows[rowIndex].Cells["containedItems"].Value.ToString() : "";
                        if (grdLayout.Rows[rowIndex].Cells["startColumn"].Value != null)
                        {
                            int startColumn;
                            if (int.TryParse(grdLayout.Rows[rowIndex].Cells["startColumn"].Value.ToString(), out startColumn))
                                columnStart = Convert.ToInt32(grdLayout.Rows[rowIndex].Cells["startColumn"].Value);
                            else columnStart = 0;
                        }
                        // Each value is wrapped in double quotes, one for each of the twelve names in
                        // the header line.
                        LayoutItems = "\"" + grdLayout.Rows[rowIndex].Cells["naaccrNum"].Value.ToString() + "\",\"" +
                            grdLayout.Rows[rowIndex].Cells["naaccrName"].Value.ToString() + "\",\"" +
                            grdLayout.Rows[rowIndex].Cells["naaccrId"].Value.ToString() + "\",\"" +
                            columnStart.ToString() + "\",\"" +
                            length.ToString() + "\",\"" +
                            parentXmlElement + "\",\"" +
                            recordTypes + "\",\"" +
                            dataType + "\",\"" +
                            padding + "\",\"" +
                            trim + "\",\"" +
                            groupItem + "\",\"" +
                            containedItems + "\"";
                        // Filtering happens only when writing, so with LocalOnly the base rows are
                        // still read but not written.
                        if (LocalOnly)
                        {
                            if (naaccrNumber >= 9500)
                                writer.WriteLine(LayoutItems);
                        }
                        else
                            writer.WriteLine(LayoutItems);
                    }
                }
                writer.Close();
                System.Diagnostics.Process.Start(Filename);
            }
            catch (Exception ex1)
            {
                MessageBox.Show("Error exporting dictionary: " + ex1.Message);
            }
        }
     
        /// <summary>
        /// Returns the index of the first row with the given number, or -1. Every row it reaches
        /// must have a numeric number cell, because int.Parse is applied to each.
        /// </summary>
        private int FindGridRowByNaaccrNum(int naaccrNum)
        {
            foreach (DataGridViewRow row in grdLayout.Rows)
            {
                if (!row.IsNewRow && int.Parse(row.Cells["naaccrNum"].Value.ToString()) == naaccrNum)
                    return row.Index;
            }
            return -1;
        }

        /// <summary>
        /// Returns the index of the first row whose Id equals the argument, compared with case, or
        /// -1.
        /// </summary>
        private int FindGridRowByNaaccrId(string naaccrId)
        {
            foreach (DataGridViewRow row in grdLayout.Rows)
            {
                if (!row.IsNewRow && row.Cells["naaccrId"].Value.ToString() == naaccrId)
                    return row.Index;
            }
            return -1;
        }
        private void groupBox2_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The rows here are added directly, so they have no DataRowView behind them, and an edit
        /// of such a row marks the grid dirty.
        /// </summary>
        private void grdLayout_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = grdLayout.Rows[e.RowIndex];
            if (!(row.DataBoundItem is DataRowView) || ((DataRowView)row.DataBoundItem).Row.RowState != DataRowState.Unchanged || this.grdLayout.IsCurrentRowDirty)
                m_isDirty = true;
        }

        /// <summary>
        /// Answering Yes saves both user dictionaries from the grid, as Save Dictionary does. The
        /// base dictionary is not written on close.
        /// </summary>
        private void NAACCRDictionaryForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_isDirty)
            {
                if (MessageBox.Show("There are unsaved changes to the grid data. Do you want to save?", "Save Layout",MessageBoxButtons.YesNo)==DialogResult.Yes)
                {
                    // Passing m_localDictionaryVersion means the version 18 file gets startColumn
                    // attributes only when that version is "180". Either answer lets the form
                    // close.
                    SaveLocalDictionary(m_dictdir + @"\" + Global.UserDefinedDictionaryName_18, m_localDictionaryVersion);
                    SaveLocalDictionary(m_dictdir + @"\" + Global.UserDefinedDictionaryName_21, "210");
                }
            }
        }

        /// <summary>
        /// Undoes Add by clearing the main boxes and removing row 0. The pending blank row must
        /// still be at the top.
        /// </summary>
        private void btnCancelUpdate_Click(object sender, EventArgs e)
        {
            txtFieldLength.Text = "";
            txtNAACCRId.Text = "";
            txtNAACCRName.Text = "";
            txtNAACCRNumber.Text = "";
            grdLayout.Rows.RemoveAt(0);
            grdLayout.Enabled = true;
            btnAdd.Enabled = true;
            btnCancelUpdate.Enabled = false;
        }
        
      
        /// <summary>
        /// Builds a camel-case Id from the name box. Certain punctuation becomes spaces,
        /// parenthesized text is removed, the first word is lowercased, and each later word is
        /// capitalized or turned from a Roman numeral into a digit. For example, "Grade Path Value
        /// II (Clinical)" becomes "gradePathValue2".
        /// </summary>
        private void ComputeNAACCRId()
        {
            string str = txtNAACCRName.Text;
            
            str = str.Replace("/", " ");
            str = str.Replace("\\", " ");
            str = str.Replace("#", " ");
            str = str.Replace("&", " ");
            str = str.Replace(".", " ");
            str = str.Replace("-", " ");
            str = str.Replace(":", " ");

            // The pattern removes every parenthesized group, including the parentheses.
            Regex rx = new Regex(@"(\([^\)]+\))");
            str = rx.Replace(str, "");
            
            string[] arr = str.Split(' ', '-');
            // The first word is only lowercased and is never checked for a Roman numeral.
            arr[0] = arr[0].ToLower();
            for (int i = 1; i < arr.Length; i++)
            {
                arr[i] = arr[i].Trim();
                // Repeated spaces produce empty pieces. They are skipped here and add nothing when
                // the pieces are joined.
                if (arr[i] == "")
                {
                    continue;
                }
                else if (isRomanNumeral(arr[i]))
                {
                    arr[i] = RomanToArabic(arr[i]);
                }
                else
                {
                    arr[i] = arr[i].Substring(0, 1).ToUpper() + arr[i].Substring(1).ToLower();
                }
            }
            str = string.Join("", arr);
            txtNAACCRId.Text = str;

            // The over-long Id is still placed in the box; ValidateDataItems rejects it later if
            // it is not shortened.
            if (str.Length > 32)
            {
                MessageBox.Show("Length of computed NAACCR Id is longer than 32 characters. Please edit the computed string to make it 32 charcaters or less.");
            }
        }

        private bool isRomanNumeral(string test)
        {
            List<string> romanNumerals = new List<string>(new string[] { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX" });
            if (romanNumerals.Contains(test))
            {
                return true;
            }
            return false;
        }

        private string RomanToArabic(string RomanNumeral)
        {
            string num = "";
            switch(RomanNumeral)
            {
                case "I":
                    num = "1";
                    break;
                case "II":
                    num = "2";
                    break;
                case "III":
                    num = "3";
                    break;
                case "IV":
                    num = "4";
                    break;
                case "V":
                    num = "5";
                    break;
                case "VI":
                    num = "6";
                    break;
                case "VII":
                    num = "7";
                    break;
                case "VIII":
                    num = "8";
                    break;
                case "IX":
                    num = "9";
                    break;
            }
            return num;
        }


        private void grdLayout_CellContentClick_1(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Save is refused while row 0 has no extendedBaseItem value. Add puts its blank row at
        /// index 0, and only LoadGrid and Update Grid fill that cell.
        /// </summary>
        private bool IsGridUpdated()
        {
            bool isUpdated = true;
            if (grdLayout.Rows[0].Cells["extendedBaseItem"].Value == null)
            {
                MessageBox.Show("Please update the grid before saving the dictionary");
                isUpdated = false;
            }
            return isUpdated;
        }


        /// <summary>
        /// The Id is rebuilt every time the name box loses focus, so an Id typed by hand is
        /// overwritten if the name box is entered and left again.
        /// </summary>
        private void txtNAACCRName_Leave(object sender, EventArgs e)
        {
            ComputeNAACCRId();
        }

        /// <summary>
        /// Loads a user dictionary with its base dictionary and fills the grid. sVersion chooses
        /// the base file. Nothing is loaded while unsaved changes exist or when the two files
        /// disagree on version.
        /// </summary>
        private void LoadLocalDictionary(string sLocalDictionary, string sVersion)
        {
            if (m_isDirty)
            {
                MessageBox.Show("Changes have not been saved. Please save changes first.");
                return;
            }

            // Determine local dictionary version
            NAACCRDictionary dictionary = new NAACCRDictionary();
            XmlDocument sDoc = new XmlDocument();
            sDoc.Load(sLocalDictionary);
            // The local version comes from the naaccrVersion attribute of the user file's root
            // element.
            m_localDictionaryVersion = sDoc.DocumentElement.Attributes["naaccrVersion"].Value;
            if (sVersion == "180")
            {
                m_basedictionaryFile = m_dictdir + @"\" + Global.BaseDictionaryName_18;
                
            }
            else
            {
                m_basedictionaryFile = m_dictdir + @"\" + Global.BaseDictionaryName_21;
            }
           
            // NAACCRDictionary reads both files, and its NAACCRVersion supplies the base version
            // compared below.
            dictionary.LoadDictionary(m_basedictionaryFile, sLocalDictionary, false);
            m_basedictionaryVersion = dictionary.NAACCRVersion;
            // For example, a local "210" against a base "180" stops the load. The grid stays as it
            // was and Add is not enabled by this call.
            if (m_localDictionaryVersion != m_basedictionaryVersion)
            {
                MessageBox.Show("Both base dictionary and local dictionary should be the same NAACCR version. " +
                    "\r\nNAACCR Version in base dictionary: " + m_basedictionaryVersion +
                    "\r\nNAACCR Version in local dictionary: " + m_localDictionaryVersion);
                return;
            }
            m_localDictionaryVersion = m_basedictionaryVersion;
            // The start column box follows the base version, as it does in SelectionChanged.
            if (m_basedictionaryVersion == "180")
            {
                txtColumnStart.Enabled = true;
            }
            else
            {
                txtColumnStart.Enabled = false;
            }
            if (m_basedictionaryVersion != "180")
            {
                dictionary.InitializeLayout();
            }
            // Add becomes available only after the versions match.
            btnAdd.Enabled = true;
            // All items are passed to LoadGrid, which keeps only the user numbers.
            LoadGrid(dictionary._dictionaryItems.ToList(), true);
         }
     
    }

}
