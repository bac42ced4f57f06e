/*
 * Shows the rows of a review table as one scrolling page grouped by SectionNumber, and can write
 * the same grouping to an Excel workbook. dtManualReview is public and starts empty, so rows must
 * be put into it before Load runs for anything to be listed. Both the Load handler and
 * WriteToexcel sort that table by SectionNumber, walk its rows, and open a new block only when the
 * section value differs from the row before. For each block they call GetDataTableForSectionNumber
 * for that section's rows minus the SectionNumber, Title and Description columns. The block is
 * shown as labels plus a grid on screen, or written as cells in the sheet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;


namespace Northcon
{
    public class ManualReview : Form
    {
        private IContainer components;
        private DataGridView grdManualReview;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem saveToExcelToolStripMenuItem;

        /// <summary>
        /// Source rows for both the screen and the export; Load and WriteToexcel each replace it
        /// with a sorted copy, so a reference taken before Load no longer points at the table the
        /// form uses.
        /// </summary>
        public DataTable dtManualReview;
        public ManualReview()
        {
            InitializeComponent();
            dtManualReview = new DataTable();
        }

        private void ManualReview_Load(object sender, EventArgs e)
        {
            

            // Setting the view's Sort does not reorder Rows, so ToTable is needed to get a table
            // whose Rows run in section order; the grouping loop below depends on equal sections
            // being adjacent.
            dtManualReview.DefaultView.Sort = "SectionNumber Asc";
            dtManualReview = dtManualReview.DefaultView.ToTable();


            int iLoutTopAndBottom = 20;
            int iLoutRightAndLeft = 40;

            var PnlMain = new Panel();
            PnlMain.Top = 0;
            PnlMain.Left = 0;
            // The panel is anchored on all sides so it resizes with the form, and AutoScroll lets
            // the stacked blocks run past its height.
            PnlMain.Height = this.Height - 100;
            PnlMain.Width = this.Width - iLoutTopAndBottom;
            PnlMain.Name = "Panel";
            PnlMain.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            PnlMain.AutoScroll = true;



            // iLocation is the running top edge; each control is placed at it and then pushes it
            // down by its own height.
            int iLocation = 10;
            int iHeight = 40;
            var ColorWhite = Color.White;
            var fontMediumBold = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Regular);
            var fontSmall = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);
            // Holds the section of the last block built; starting empty makes the first row open a
            // block.
            String SectionNumberTest = "";
            this.Controls.Add(PnlMain);


            var lblHeader = new Label();
            lblHeader.Text = "NorthCon 210 Manual Review Listing";
            lblHeader.Top = iLocation;
            lblHeader.Left = 10;
            lblHeader.Width = PnlMain.Width - iLoutRightAndLeft;
            lblHeader.Height = 50;
            lblHeader.AutoSize = false;
            lblHeader.Font = fontMediumBold;

            lblHeader.BorderStyle = BorderStyle.FixedSingle;
            lblHeader.TextAlign = ContentAlignment.MiddleCenter;
            lblHeader.BackColor = ColorWhite;
            
                PnlMain.Controls.Add(lblHeader);
                // Example: the header starts at 10 with height 50, so the first title label is
                // placed at 60.
                iLocation = iLocation + lblHeader.Height;

            

            // Each section gets one block. With sorted sections "1", "1", "2", the first "1" row
            // builds a block whose grid already holds both "1" rows, the second "1" row is
            // skipped, and "2" builds the next block.
            foreach(DataRow dtCurRowPerm in dtManualReview.Rows)
            {

                String SectionNumber = Convert.ToString(dtCurRowPerm["SectionNumber"]);

                if (SectionNumber != SectionNumberTest)
                {
                    var lblTitle = new Label();
                    lblTitle.Text = Convert.ToString(dtCurRowPerm["Title"]);
                    lblTitle.Top = iLocation;
                    lblTitle.Left = 10;
                    lblTitle.Width = PnlMain.Width - iLoutRightAndLeft;
                    lblTitle.Height = iHeight;
                    lblTitle.AutoSize = false;
                    lblTitle.Font = fontSmall;
                    lblTitle.BorderStyle = BorderStyle.FixedSingle;
                    lblTitle.BackColor = ColorWhite;

                        PnlMain.Controls.Add(lblTitle);
                        // Title and description each take iHeight (40), so with the header ending
                        // at 60 the grid of the first block starts at 140.
                        iLocation = iLocation + lblTitle.Height;

                    var lblDescription = new Label();
                    lblDescription.Text = Convert.ToString(dtCurRowPerm["description"]);
                    lblDescription.Top = iLocation;
                    lblDescription.Left = 10;
                    lblDescription.Width = PnlMain.Width - iLoutRightAndLeft;
                    lblDescription.Height = iHeight;
                    lblDescription.AutoSize = false;
                    lblDescription.BorderStyle = BorderStyle.FixedSingle;
                    lblDescription.BackColor = ColorWhite;
                       
                            PnlMain.Controls.Add(lblDescription);
                            iLocation = iLocation + lblDescription.Height;


                    // The grid's height is never set, so it keeps the control's default height;
                    // extra rows scroll inside the grid rather than stretching the page.
                    var grdSection = new DataGridView();
                    grdSection.Top = iLocation;
                    grdSection.Left = 10;
                    grdSection.Width = PnlMain.Width - iLoutRightAndLeft;
                    grdSection.AutoGenerateColumns = true;
                    grdSection.RowHeadersVisible = false;

                    // Every title, description and grid in a block comes from rows of this one
                    // section.
                    DataTable dt = GetDataTableForSectionNumber(SectionNumber);
                    grdSection.DataSource = dt;


                    grdSection.BackgroundColor = Color.White;

                        PnlMain.Controls.Add(grdSection);
                        // Set once the grid is bound and shown: Mono fails to bind again a grid
                        // that already sizes its columns to all cells.
                        grdSection.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                        iLocation = iLocation + grdSection.Height;



                    var lblSingleQuote = new Label();
                    lblSingleQuote.Text = "'";
                    lblSingleQuote.Top = iLocation;
                    lblSingleQuote.Left = 10;
                    lblSingleQuote.Width = PnlMain.Width - iLoutRightAndLeft;
                    lblSingleQuote.Height = iHeight;
                    lblSingleQuote.BorderStyle = BorderStyle.FixedSingle;
                    lblSingleQuote.BackColor = ColorWhite;
                        PnlMain.Controls.Add(lblSingleQuote);
                        iLocation = iLocation + lblSingleQuote.Height;




                    // Recording the section here is what stops later rows of the same section from
                    // building a second block.
                    SectionNumberTest = SectionNumber;


                }

                
            }

        }

        private DataTable GetDataTableForSectionNumber(String sSectionNumber)
        {
            // Single quotes are doubled so the value stays one string literal in the Select
            // expression; section 3'A becomes SectionNumber = '3''A'.
            String filter = "SectionNumber = '" + sSectionNumber.Replace("'", "''") + "'";
            DataRow[] filteredRows = dtManualReview.Select(filter);

            // create a new DataTable to hold the filtered rows
            DataTable dtSection = new DataTable();

            // add the columns to the new DataTable
            foreach (DataColumn dtCurCol in dtManualReview.Columns)
            {
                // Columns are added by name only, so each has the default string type whatever the
                // source column's type.
                if (dtCurCol.ColumnName != "SectionNumber" && dtCurCol.ColumnName != "Title" && dtCurCol.ColumnName != "Description")
                {
                    dtSection.Columns.Add(dtCurCol.ColumnName);
                }
            }

            // add the filtered rows to the new DataTable
            for (int i = 0; i < filteredRows.Length; i++)
            {
                // Each filtered row is copied column by column into the new table, leaving out the
                // same three columns skipped above.
                DataRow newRow = dtSection.NewRow();

                foreach (DataColumn dtCurCol in dtManualReview.Columns)
                {
                    if (dtCurCol.ColumnName != "SectionNumber" && dtCurCol.ColumnName != "Title" && dtCurCol.ColumnName != "Description")
                    {
                        newRow[dtCurCol.ColumnName] = filteredRows[i][dtCurCol.ColumnName];
                    }
                }

                dtSection.Rows.Add(newRow);
            }

            return dtSection;
        }

        /// <summary>
        /// Writes the manual review listing to an excel spreadsheet.
        /// </summary>
        private void WriteToexcel()
        {
            
            // The export sorts on its own, so its section order does not depend on Load having
            // run.
            dtManualReview.DefaultView.Sort = "SectionNumber Asc";
            dtManualReview = dtManualReview.DefaultView.ToTable();


            Microsoft.Office.Interop.Excel._Application excel = new Microsoft.Office.Interop.Excel.Application();
            // Turning off background checking keeps Excel from flagging the text-formatted number
            // cells written below.
            excel.ErrorCheckingOptions.BackgroundChecking = false;

            Microsoft.Office.Interop.Excel._Workbook wb = excel.Workbooks.Add(System.Reflection.Missing.Value);
            Microsoft.Office.Interop.Excel._Worksheet worksheet = null;
            excel.Visible = true;
            worksheet = wb.Sheets["Sheet1"];
            worksheet = wb.ActiveSheet;
            worksheet.Name = "NorthCon 210 Manual Review";


            String SectionNumberTest = "";


            // Row trace: the title goes in row 1, and row 2 stays blank. A first section with two
            // data rows then fills rows 3 to 7: title, description, column names, data. Rows 8 and
            // 9 stay blank, so the next title lands in row 10.
            int iRowLoc = 1;
            
            string worksheetName = "NorthCon 210 Manual Review Listing";
            worksheet.Cells[iRowLoc, 1] = worksheetName;
            worksheet.Cells[iRowLoc, 1].Font.Size = 20;
            worksheet.Cells[iRowLoc, 1].HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            iRowLoc++;



            foreach (DataRow dtCurRowPerm in dtManualReview.Rows)
            {

                String SectionNumber = Convert.ToString(dtCurRowPerm["SectionNumber"]);
                // Runs for every row, including rows inside an already written section; it only
                // blanks the current gap cell.
                worksheet.Cells[iRowLoc, 1] = "";

                if (SectionNumber != SectionNumberTest)
                {
                    iRowLoc++;
                    worksheet.Cells[iRowLoc, 1] = Convert.ToString(dtCurRowPerm["Title"]);
                    worksheet.Cells[iRowLoc, 1].Font.Size = 16;
                    worksheet.Cells[iRowLoc, 1].Font.Bold = true;
                    iRowLoc++;
                    worksheet.Cells[iRowLoc, 1] = Convert.ToString(dtCurRowPerm["description"]);
                    iRowLoc++;
                    DataTable dt = GetDataTableForSectionNumber(SectionNumber);
                    int iColLoc = 1;

                    foreach (DataColumn column in dt.Columns)
                    {
                        worksheet.Cells[iRowLoc, iColLoc] = column.ColumnName;
                        worksheet.Cells[iRowLoc, iColLoc].HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;

                        // Widths are set per header column and set again for each section, so
                        // every used column ends at 20 characters.
                        worksheet.Columns[iColLoc, Type.Missing].ColumnWidth = 20; // optional - sets the column width to 20 characters

                        iColLoc = iColLoc + 1;
                    }
                    iRowLoc++;


                    foreach (DataRow row in dt.Rows)
                    {
                        iColLoc = 1;
                        foreach (DataColumn column in dt.Columns)
                        {
                            // The text format is applied before the value so Excel keeps the
                            // string as written instead of converting it to a number or date.
                            worksheet.Cells[iRowLoc, iColLoc].NumberFormat = "@"; //Changes the column to text
                            worksheet.Cells[iRowLoc, iColLoc] = Convert.ToString(row[column.ColumnName]);
                            worksheet.Cells[iRowLoc, iColLoc].HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignLeft;
                            iColLoc = iColLoc + 1;

                        }
                        iRowLoc++;
                    }

                    // Leaves a blank row after the data; with the increment at the next section's
                    // start this gives two blank rows between sections.
                    iRowLoc++;

                    SectionNumberTest = SectionNumber;
                }

            }


            //Create string of the path of the excel spreadsheet
            string sPath = "";
            try
            {

                // The workbook is saved into the Manual_Review folder beside the executable. Any
                // failure in SaveAs is shown and closes Excel. On success, Excel stays open and
                // visible.
                sPath = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "Manual_Review") + "\\Manual_Review_Report.xls";
                // Missing arguments leave Excel's defaults for file format and the other save
                // options.
                wb.SaveAs(sPath, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                // If building the path itself threw, sPath is still empty and the message shows no
                // path.
                MessageBox.Show("The report was not written to " + sPath + ": " + ex.Message);
                excel.Quit();
            }

        }



        /// <summary>
        /// The wait cursor covers the whole export; the reset afterwards also runs when SaveAs
        /// failed and Excel was closed.
        /// </summary>
        private void saveToExcelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            WriteToexcel();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Disposes the designer container only when called from Dispose() rather than a finalizer,
        /// then lets the base form release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer grid is hidden and never filled; the visible content is all built in
        /// ManualReview_Load. The menu item's Click and the form's Load are wired here, so this
        /// must run in the constructor before the table is created.
        /// </summary>
        private void InitializeComponent()
        {
            this.grdManualReview = new System.Windows.Forms.DataGridView();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.saveToExcelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.grdManualReview)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // grdManualReview
            // 
            this.grdManualReview.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdManualReview.Location = new System.Drawing.Point(1058, 291);
            this.grdManualReview.Name = "grdManualReview";
            this.grdManualReview.Size = new System.Drawing.Size(53, 48);
            this.grdManualReview.TabIndex = 0;
            this.grdManualReview.Visible = false;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToExcelToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1122, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // saveToExcelToolStripMenuItem
            // 
            this.saveToExcelToolStripMenuItem.Name = "saveToExcelToolStripMenuItem";
            this.saveToExcelToolStripMenuItem.Size = new System.Drawing.Size(88, 20);
            this.saveToExcelToolStripMenuItem.Text = "Save To Excel";
            this.saveToExcelToolStripMenuItem.Click += new System.EventHandler(this.saveToExcelToolStripMenuItem_Click);
            // 
            // ManualReview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1122, 450);
            this.Controls.Add(this.grdManualReview);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "ManualReview";
            this.Text = "Manual Review";
            this.Load += new System.EventHandler(this.ManualReview_Load);
            ((System.ComponentModel.ISupportInitialize)(this.grdManualReview)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
