/*
 * Runs the editor and the converter through Program.Main and checks both the windows they show and
 * the files they write. The constructor resets the dictionary folder beside the host executable
 * before each test, so every test begins as a first start with no user dictionaries. StartEditor
 * and Dialogs.Run take actions that receive the program's forms and act on them as a user would.
 * UserItem then reloads the saved XML from disk, so assertions see what was written, not what the
 * grid holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace Northcon.Tests
{
    /// <summary>
    /// Starts the program as a user does and drives its windows. The program works beside its
    /// executable, which under the test host is the host's folder: each test lays the base
    /// dictionaries and the Manual_Review folder there, as the build does beside Northcon.exe.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The NAACCR XML namespace. ItemDef elements are only matched when qualified with it.
        /// </summary>
        static readonly XNamespace N = "http://naaccr.org/naaccrxml";
        readonly string m_dictionaries;
        readonly string m_reviewFolder;

        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one.
        /// CreateDirectory does nothing if the folder exists, and the copy overwrites, so leftovers
        /// from earlier runs are replaced.
        /// </summary>
        public ProgramTests()
        {
            // Under the test host, Application.ExecutablePath is the host's executable, so these
            // folders are where the program looks for its files.
            string folder = Path.GetDirectoryName(Application.ExecutablePath);
            m_dictionaries = Path.Combine(folder, "Data Dictionary");
            m_reviewFolder = Path.Combine(folder, "Manual_Review");
            Directory.CreateDirectory(m_dictionaries);
            Directory.CreateDirectory(m_reviewFolder);
            // The base dictionaries come from the test assembly's own output folder, which need
            // not be the host's folder.
            string output = Path.Combine(Path.GetDirectoryName(typeof(ProgramTests).Assembly.Location), "Data Dictionary");
            foreach (string name in new[] { "naaccr_18_base.xml", "naaccr_21_base.xml" })
                File.Copy(Path.Combine(output, name), Path.Combine(m_dictionaries, name), true);
            // Removing both user dictionaries makes the next start create them again. File.Delete
            // does not throw when the file is absent.
            foreach (string name in new[] { "UserDefined_V18.xml", "UserDefined_V21.xml" })
                File.Delete(Path.Combine(m_dictionaries, name));
        }

        /// <summary>
        /// An empty argument list makes Main open the dictionary editor. Tests that pass a file
        /// name instead get the conversion and the ManualReview form.
        /// </summary>
        static Dialogs StartEditor(params Action<Form>[] steps)
        {
            return Dialogs.Run(() => Program.Main(new string[0]), steps);
        }

        static DataGridView Grid(Form form)
        {
            return Dialogs.Find<DataGridView>(form, "grdLayout");
        }

        static void Click(Form form, string button)
        {
            Dialogs.Find<Button>(form, button).PerformClick();
        }

        /// <summary>Add, then fill the boxes as a user types them, leaving the name box last.</summary>
        static void AddItem(Form form, string number, string name, string length = "8", string column = "1700")
        {
            Click(form, "btnAdd");
            Dialogs.Find<TextBox>(form, "txtNAACCRNumber").Text = number;
            TextBox nameBox = Dialogs.Find<TextBox>(form, "txtNAACCRName");
            nameBox.Text = name;
            // Setting Text does not raise Leave. Invoking the protected OnLeave raises it as if
            // focus had moved on, which is what fills txtNAACCRId from the name, as
            // AddsAnItemAndSavesBothDictionaries checks.
            typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(nameBox, new object[] { EventArgs.Empty });
            Dialogs.Find<TextBox>(form, "txtFieldLength").Text = length;
            Dialogs.Find<TextBox>(form, "txtColumnStart").Text = column;
            // Index 0 is the parent element that is saved as "Patient".
            Dialogs.Find<ComboBox>(form, "cmbParentElement").SelectedIndex = 0;
        }

        static XElement UserItem(string file, string number)
        {
            // The file is loaded fresh on every call. SingleOrDefault yields null when no item has
            // that number and throws if more than one has.
            return XDocument.Load(file).Descendants(N + "ItemDef").SingleOrDefault(e => (string)e.Attribute("naaccrNum") == number);
        }

        string User18 { get { return Path.Combine(m_dictionaries, "UserDefined_V18.xml"); } }
        string User21 { get { return Path.Combine(m_dictionaries, "UserDefined_V21.xml"); } }

        [Fact]
        public void FirstStartCreatesBothUserDictionariesAndShowsTheirItems()
        {
            List<string> rows = null;
            // Each row is read as "number id", so "9961 weight" means item 9961 with naaccrId
            // weight.
            Dialogs dialogs = StartEditor(f => rows = Grid(f).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["naaccrNum"].Value + " " + r.Cells["naaccrId"].Value).ToList());
            Assert.Equal(new[] { "User Defined Dictionaries for V18 and V21 have been created." }, dialogs.Messages);
            Assert.Equal(12, rows.Count);
            Assert.Contains("9961 weight", rows);
            // Only the V18 dictionary carries startColumn. The V21 copy of the same item has none,
            // and its root is marked version 210.
            Assert.Equal("1658", (string)UserItem(User18, "9961").Attribute("startColumn"));
            Assert.Null(UserItem(User21, "9961").Attribute("startColumn"));
            Assert.Equal("210", (string)XDocument.Load(User21).Root.Attribute("naaccrVersion"));

            // A second start finds both and says nothing.
            Assert.Empty(StartEditor().Messages);
        }

        [Fact]
        public void AddsAnItemAndSavesBothDictionaries()
        {
            int rowsAfterSave = 0;
            Dialogs dialogs = StartEditor(f =>
            {
                AddItem(f, "9600", "Date of Last Contact II (local)");
                Assert.Equal("dateOfLastContact2", Dialogs.Find<TextBox>(f, "txtNAACCRId").Text);
                Click(f, "btnSaveItem");
                Click(f, "btnSave");
                rowsAfterSave = Grid(f).Rows.Count;
            });
            // The single message is the creation notice from this first start, because the
            // constructor deleted both dictionaries.
            Assert.Single(dialogs.Messages);
            // 13 is the 12 items shown on a first start plus the one added.
            Assert.Equal(13, rowsAfterSave);
            XElement item18 = UserItem(User18, "9600");
            Assert.Equal("dateOfLastContact2", (string)item18.Attribute("naaccrId"));
            Assert.Equal("Date of Last Contact II (local)", (string)item18.Attribute("naaccrName"));
            Assert.Equal("1700", (string)item18.Attribute("startColumn"));
            Assert.Equal("8", (string)item18.Attribute("length"));
            Assert.Equal("Patient", (string)item18.Attribute("parentXmlElement"));
            XElement item21 = UserItem(User21, "9600");
            Assert.Equal("dateOfLastContact2", (string)item21.Attribute("naaccrId"));
            Assert.Null(item21.Attribute("startColumn"));
        }

        [Fact]
        public void UpdateGridValidatesTheItem()
        {
            List<string> messages = new List<string>();
            // Fills every box for one attempt and clicks Save Item. It records the newest message,
            // or "" when the click showed none. The Id is the name with spaces removed, so the
            // name "weight" also gives the Id weight, which already exists.
            Action<Form, string, string, string, string> check = (f, number, name, length, column) =>
            {
                int before = Dialogs.Current.Messages.Count;
                Dialogs.Find<TextBox>(f, "txtNAACCRNumber").Text = number;
                Dialogs.Find<TextBox>(f, "txtNAACCRName").Text = name;
                Dialogs.Find<TextBox>(f, "txtNAACCRId").Text = name == "" ? "" : name.Replace(" ", "");
                Dialogs.Find<TextBox>(f, "txtFieldLength").Text = length;
                Dialogs.Find<TextBox>(f, "txtColumnStart").Text = column;
                Click(f, "btnSaveItem");
                messages.Add(Dialogs.Current.Messages.Count > before ? Dialogs.Current.Messages.Last() : "");
            };
            string selected = null;
            StartEditor(f =>
            {
                // The row selected before Add is checked for duplicates too.
                selected = Grid(f).SelectedRows[0].Cells["naaccrNum"].Value.ToString();
                Click(f, "btnAdd");
                Dialogs.Find<ComboBox>(f, "cmbParentElement").SelectedIndex = 0;
                // The attempts in order are: empty number, non-numeric number, 9400 (below 9500),
                // 10000 (above 9999), non-numeric column, empty name, zero length, the selected
                // row's number, the Id weight, a 51-character name, and finally a valid item. Each
                // maps to the message at the same position below.
                check(f, "", "Local", "1", "1700");
                check(f, "abc", "Local", "1", "1700");
                check(f, "9400", "Local", "1", "1700");
                check(f, "10000", "Local", "1", "1700");
                check(f, "9600", "Local", "1", "x");
                check(f, "9600", "", "1", "1700");
                check(f, "9600", "Local", "0", "1700");
                check(f, selected, "Local", "1", "1700");
                check(f, "9600", "weight", "1", "1700");
                check(f, "9600", new string('x', 51), "1", "1700");
                check(f, "9600", "Local", "1", "1700");
            });
            Assert.Equal(new[]
            {
                "NAACCR Item number must be supplied",
                "NAACCR Number must be numeric > 0 ",
                "NAACCR Item number must be supplied and has to be greater than or equal to 9500",
                "NAACCR Item number must be 9999 or less",
                "Column Start must be numeric > 0 ",
                "NAACCR Name must be supplied",
                "Data item length must numeric > 0 ",
                "Duplicate NAACCR Number: " + selected + " is not allowed.",
                "Duplicate NAACCR Id weight is not allowed.",
                "NAACCR Name must be 50 characters or less",
                "",
            }, messages);
        }

        /// <summary>
        /// The first run never saves and only checks row counts. The second run saves item 9600,
        /// then deletes it.
        /// </summary>
        [Fact]
        public void CancelsAnAddedItemAndDeletesAnItem()
        {
            List<int> counts = new List<int>();
            StartEditor(f =>
            {
                AddItem(f, "9600", "Local One");
                // The pending row raises the count from 12 to 13. Cancel Update brings it back to
                // 12.
                counts.Add(Grid(f).Rows.Count);
                Click(f, "btnCancelUpdate");
                counts.Add(Grid(f).Rows.Count);
                // While a new row is pending, Delete cancels it.
                AddItem(f, "9600", "Local One");
                Assert.Equal("Cancel", Dialogs.Find<Button>(f, "btnDelete").Text);
                Click(f, "btnDelete");
                counts.Add(Grid(f).Rows.Count);
                // Cancel Update goes with the cancelled row: no other row is removed.
                Click(f, "btnCancelUpdate");
                counts.Add(Grid(f).Rows.Count);
            });
            Dialogs dialogs = StartEditor(f =>
            {
                AddItem(f, "9600", "Local One");
                Click(f, "btnSaveItem");
                Click(f, "btnSave");
                counts.Add(Grid(f).Rows.Count);
                DataGridView grid = Grid(f);
                DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().Single(r => r.Cells["naaccrNum"].Value.ToString() == "9600");
                grid.ClearSelection();
                row.Selected = true;
                // The Yes answer applies to the delete confirmation and also to the save offer
                // shown on closing. That is why 9600 is missing from the V18 file afterwards.
                Dialogs.Current.Button = "Yes";
                Click(f, "btnDelete");
                counts.Add(Grid(f).Rows.Count);
                // Closing then offers to save, and Yes writes the dictionary without the item.
            });
            // The counts are, in order: pending add, after Cancel Update, after Delete-as-Cancel,
            // after a second Cancel Update, after saving, and after deleting.
            Assert.Equal(new[] { 13, 12, 12, 12, 13, 12 }, counts);
            Assert.Contains("Delete Local One(9600)?", dialogs.Messages);
            Assert.Null(UserItem(User18, "9600"));
        }

        [Fact]
        public void ClosingWithUnsavedChangesOffersToSave()
        {
            // The two answers run in one test instance. The second start finds the dictionaries
            // the first one created, and 9601 is only on disk if Yes saved it.
            foreach (string answer in new[] { "No", "Yes" })
            {
                Dialogs dialogs = StartEditor(f =>
                {
                    AddItem(f, "9601", "Local Two");
                    Click(f, "btnSaveItem");
                    // A row added and cancelled after it leaves that change unsaved.
                    Click(f, "btnAdd");
                    Click(f, "btnDelete");
                    // Set last so it answers the prompt raised when the program closes after this
                    // step.
                    Dialogs.Current.Button = answer;
                });
                Assert.Equal("There are unsaved changes to the grid data. Do you want to save?", dialogs.Messages.Last());
                // Both the V18 and the V21 dictionaries must agree with the answer.
                Assert.Equal(answer == "Yes", UserItem(User18, "9601") != null);
                Assert.Equal(answer == "Yes", UserItem(User21, "9601") != null);
            }
        }

        [Fact]
        public void BrowseFillsTheRecordLayoutsOfAMetafile()
        {
            string metafile = EditsEngineTests.MakeMetafile();
            string[] layouts = null, agencies = null;
            // Three steps: click Browse, work the Open dialog, then read the main form once the
            // dialog has closed.
            StartEditor(
                f => Click(f, "btnSelectMetafile"),
                open =>
                {
                    Assert.Equal("Open", open.Text);
                    List<Control> controls = Dialogs.All(open).ToList();
                    // The second control whose type is exactly ComboBox is used as the file-name
                    // entry. Typing the path there and clicking Open selects the metafile.
                    controls.Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = metafile;
                    controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                },
                f =>
                {
                    layouts = Dialogs.Find<ComboBox>(f, "cmbRecordLayouts").Items.Cast<object>().Select(i => i.ToString()).ToArray();
                    agencies = Dialogs.Find<ComboBox>(f, "cmbAgency").Items.Cast<object>().Select(i => i.ToString()).ToArray();
                    Assert.Equal(metafile, Dialogs.Find<TextBox>(f, "txtMetafile").Text);
                });
            Assert.Equal(new[] { "Sample Layout (L1)" }, layouts);
            Assert.Equal(new[] { "Test Registry" }, agencies);
        }

        static string FlaggedFile()
        {
            // Each record is built from number=value pairs. Records 1 and 3 have 772=800 with
            // schemas 00112 and 00118. Record 2 has 772=050 with schema 00190. Record 4 sets only
            // site C509, and it appears in neither of the grids checked below.
            return ConverterTests.WriteFile("flagged.txt",
                ConverterTests.Record("20=00000001;390=20190101;400=C020;3800=00112;772=800"),
                ConverterTests.Record("20=00000002;390=20190101;3800=00190;772=050"),
                ConverterTests.Record("20=00000003;390=20190101;400=C021;3800=00118;772=800"),
                ConverterTests.Record("20=00000004;390=20190101;400=C509"));
        }

        [Fact]
        public void ConvertsAFileAndListsItsFlaggedCasesBySection()
        {
            string file = FlaggedFile();
            string[] labels = null;
            string[][] grids = null;
            // Passing the file as the argument runs the conversion instead of the editor. The step
            // receives the listing form.
            Dialogs dialogs = Dialogs.Run(() => Program.Main(new[] { file }), f =>
            {
                Assert.IsType<ManualReview>(f);
                Panel panel = Dialogs.Find<Panel>(f, "Panel");
                labels = panel.Controls.OfType<Label>().Select(l => l.Text).ToArray();
                // Each section's grid is bound to a DataTable. Rows are reduced to "PatientID
                // SchemaID" so grouping can be compared as plain strings.
                grids = panel.Controls.OfType<DataGridView>().Select(g => ((System.Data.DataTable)g.DataSource).Rows.Cast<System.Data.DataRow>()
                    .Select(r => r["PatientID"] + " " + r["SchemaID"]).ToArray()).ToArray();
                Assert.Equal("PatientID", ((System.Data.DataTable)panel.Controls.OfType<DataGridView>().First().DataSource).Columns[0].ColumnName);
            });
            Assert.Empty(dialogs.Messages);
            // The converted output is written beside the input, named "flagged" without an
            // extension, with root NaaccrData.
            Assert.Equal("NaaccrData", XDocument.Load(Path.Combine(Path.GetDirectoryName(file), "flagged")).Root.Name.LocalName);
            Assert.Equal("NorthCon 210 Manual Review Listing", labels[0]);
            Assert.Equal("EOD Primary Tumor[772] and Oral Cavity, Head and Neck", labels[1]);
            Assert.Equal("EOD Primary Tumor [772] and Appendix", labels[4]);
            // Records 1 and 3 fall in the first section and record 2 in the Appendix section.
            Assert.Equal(new[] { new[] { "00000001 00112", "00000003 00118" }, new[] { "00000002 00190" } }, grids);
        }

        [Fact]
        public void SavesTheListingToExcel()
        {
            string report = Path.Combine(m_reviewFolder, "Manual_Review_Report.xls");
            // Deleting first ensures the lines read below come from this run.
            File.Delete(report);
            string file = FlaggedFile();
            Dialogs.Run(() => Program.Main(new[] { file }), f => f.MainMenuStrip.Items["saveToExcelToolStripMenuItem"].PerformClick());
            string[] lines = File.ReadAllLines(report);
            // Trim lets title and heading lines match regardless of surrounding whitespace.
            Assert.Equal("NorthCon 210 Manual Review Listing", lines[0].Trim());
            Assert.Equal("EOD Primary Tumor[772] and Oral Cavity, Head and Neck", lines[2].Trim());
            Assert.StartsWith("Primary Site Converted to C760", lines[3]);
            // Rows are tab-separated. Only the first three header names are compared.
            Assert.Equal("PatientID\tSequenceNumberCentral\tReportingFacility", string.Join("\t", lines[4].Split('\t').Take(3)));
            Assert.StartsWith("00000001\t", lines[5]);
            Assert.StartsWith("00000003\t", lines[6]);
            Assert.Equal("EOD Primary Tumor [772] and Appendix", lines[9].Trim());
            Assert.StartsWith("00000002\t", lines[12]);
        }
    }
}
