/*
 * Tests the EditsEngine of RegistryPlus.Edits on a small SQLite metafile that MakeMetafile builds
 * for each test. The engine is opened on that file and then used to list and look up layouts, edit
 * sets and edits and to read the metafile tables. It also adds a layout from the version 18
 * dictionary that ConverterTests loads, and it loads, tunes and runs edit sets on fixed-width
 * records. The last tests check the run summary and the single-edit calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using RegistryPlus.Edits;
using Xunit;

namespace Northcon.Tests
{
    public class EditsEngineTests
    {
        /// <summary>
        /// A metafile made from metafile.sql: one layout L1 (patient id at 1, site at 9, date at 13),
        /// edit E1 checks the site, E2 the date and the site, E3 the patient id; set S1 holds E1
        /// and E2, set S2 holds E3.
        /// </summary>
        internal static string MakeMetafile()
        {
            // A new file name on each call, so no test sees layouts or counts that another test
            // added.
            string file = Path.Combine(Path.GetTempPath(), "meta" + Guid.NewGuid().ToString("N") + ".smf");
            string folder = Path.GetDirectoryName(typeof(EditsEngineTests).Assembly.Location);
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                SQLiteCommand cmd = connection.CreateCommand();
                // The schema comes from metafile.sql and the rows follow it. Field 9999 sits in no
                // layout and no edit, E2's pivot rows list the date before the site, and
                // user_version 5 is the version that Initialize reports.
                cmd.CommandText = File.ReadAllText(Path.Combine(folder, "metafile.sql")) + @"
                    insert into EE_Agencies values (1, 'Test Registry');
                    insert into EE_Layouts values (1, 1, 'L1', 'Sample Layout', '20260101', 'sample');
                    insert into EE_Fields values (1, 20, 'Patient ID Number', '', 8, 'A'), (2, 400, 'Primary Site', '', 4, 'A'),
                        (3, 390, 'Date of Diagnosis', 'Dx Date', 8, 'A'), (4, 9999, 'Not In Dictionary', '', 2, 'A');
                    insert into EE_LayoutFieldsPivot values (1, 1, 1, 1), (2, 1, 2, 9), (3, 1, 3, 13);
                    insert into EE_Edits values (1, 'E1', 'Primary Site (SEER)', 'Site must be present', 0),
                        (2, 'E2', 'Dx Date, Site (NAACCR)', 'Both needed', 1), (3, 'E3', 'Patient ID (NAACCR)', 'Id needed', 0);
                    insert into EE_EditFieldsPivot values (1, 1, 2), (2, 2, 3), (3, 2, 2), (4, 3, 1);
                    insert into EE_EditSets values (1, 'S1', 'Sample Edit Set'), (2, 'S2', 'Id Edit Set');
                    insert into EE_EditSetEditsPivot values (1, 1, 1), (2, 1, 2), (3, 2, 3);
                    PRAGMA user_version = 5;";
                cmd.ExecuteNonQuery();
            }
            return file;
        }

        /// <summary>
        /// In layout L1, a 20-character record holds the patient id in columns 1 to 8, the site in
        /// columns 9 to 12 and the date in columns 13 to 20; Good fills all three.
        /// </summary>
        const string Good = "00000001C50920190101";
        /// <summary>
        /// NoSite has blank columns 9 to 12, so E1 fails on it and E2 fails on the site alone.
        /// </summary>
        const string NoSite = "00000002    20190101";
        /// <summary>
        /// Empty has both the site and the date blank, so E1 and E2 both fail on it.
        /// </summary>
        const string Empty = "00000003            ";

        static EditsEngine Open()
        {
            EditsEngine engine = new EditsEngine();
            engine.Initialize(MakeMetafile());
            return engine;
        }

        [Fact]
        public void OpensAMetafileAndRefusesABadOne()
        {
            EditsEngine engine = new EditsEngine();
            int version = 0;
            // 0 means the metafile opened; the version argument is set from the file's
            // user_version.
            Assert.Equal(0, engine.Initialize(MakeMetafile(), ref version, new StringBuilder(500)));
            Assert.Equal(5, version);
            Assert.True(engine.MetafileIndex >= 0);

            string missing = Path.Combine(Path.GetTempPath(), "none.smf");
            // A missing file throws a plain Exception and not an error code.
            Exception ex = Assert.Throws<Exception>(() => new EditsEngine().Initialize(missing, ref version, new StringBuilder(500)));
            Assert.Contains("Metafile not found", ex.Message);
            string notMetafile = Path.GetTempFileName();
            // GetTempFileName creates an empty file, which is not a metafile, and the error
            // message must name its path.
            ex = Assert.Throws<Exception>(() => new EditsEngine().Initialize(notMetafile));
            Assert.Contains(notMetafile, ex.Message);
        }

        [Fact]
        public void ListsLayoutsEditSetsAndEditsAndLooksNamesUp()
        {
            EditsEngine engine = Open();
            Assert.Equal(new[] { "Sample Layout" }, engine.GetRecordLayouts());
            // Sets come in their inserted order, and S1's edits are E1 and E2 only, since E3 is in
            // S2.
            Assert.Equal(new[] { "Sample Edit Set", "Id Edit Set" }, engine.GetEditsets());
            Assert.Equal(new[] { "Primary Site (SEER)", "Dx Date, Site (NAACCR)" }, engine.GetEdits("S1"));
            Assert.Equal("E2", engine.GetEditTagByName("Dx Date, Site (NAACCR)"));
            Assert.Equal("Dx Date, Site (NAACCR)", engine.GetEditNameByTag("E2"));
            Assert.Equal("L1", engine.GetLayoutTagByName("Sample Layout"));
            Assert.Equal("Sample Layout", engine.GetLayoutNameByTag("L1"));
            Assert.Equal("S2", engine.GetEditsetTagByName("Id Edit Set"));
            Assert.Equal("Id Edit Set", engine.GetEditsetNameByTag("S2"));
            Assert.Equal("Both needed", engine.GetEditDescriptionByName("Dx Date, Site (NAACCR)"));
            // An unknown name gives "" instead of throwing, even when it contains an apostrophe.
            Assert.Equal("", engine.GetEditTagByName("it's not there"));
        }

        [Fact]
        public void FindsTheEditsOfAField()
        {
            EditsEngine engine = Open();
            // The site is used by both E1 and E2; the order is not fixed, so it is sorted before
            // the comparison.
            Assert.Equal(new[] { "E1", "E2" }, engine.GetEditTagsByFieldName("Primary Site").OrderBy(t => t));
            Assert.Equal(new[] { "E2" }, engine.GetEditTagsByFieldNumber(390));
            // Field 9999 exists in EE_Fields but no edit uses it, so the list is empty.
            Assert.Empty(engine.GetEditTagsByFieldNumber(9999));
        }

        [Fact]
        public void ReadsTheMetafileTables()
        {
            EditsEngine engine = Open();
            Assert.Contains("EE_Edits", engine.GetTableNames());
            // The count matches the tables that metafile.sql creates.
            Assert.Equal(8, engine.GetTableNames().Count);

            List<TableColumn> columns = engine.GetTableStructure("EE_Fields");
            Assert.Equal(new[] { "PKey", "FieldNumber", "FieldName", "LocalName", "FieldLength", "DataType" }, columns.Select(c => c.FieldName));
            Assert.False(columns[2].Nullable);
            Assert.True(columns[3].Nullable);
            // A default comes back as the stored SQL text, quotes included.
            Assert.Equal("'A'", columns[5].Default);

            DataTable edits = engine.GetTableData("EE_Edits");
            Assert.Equal(3, edits.Rows.Count);
            Assert.Equal("Patient ID (NAACCR)", edits.Rows[2]["EditName"]);

            DataTable data = engine.GetCursorData("select FieldNumber, FieldName from EE_Fields where FieldLength = 8 order by FieldNumber");
            Assert.Equal(new[] { "FieldNumber", "FieldName" }, data.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Every value comes back as a string, numbers included, which is why the cast to
            // string works.
            Assert.Equal(new[] { "20", "390" }, data.Rows.Cast<DataRow>().Select(r => (string)r[0]));
            // An empty result still has its columns.
            Assert.Single(engine.GetCursorData("select EditName from EE_Edits where PKey = 42").Columns);
            Exception ex = Assert.Throws<Exception>(() => engine.GetCursorData("select nothing from nowhere"));
            // Bad SQL is reported as an Exception with this text rather than as the provider's own
            // error.
            Assert.Contains("Cannot open cursor", ex.Message);
        }

        [Fact]
        public void AddsALayoutFromANaaccrDictionary()
        {
            string metafile = MakeMetafile();
            EditsEngine engine = new EditsEngine();
            engine.Initialize(metafile);

            // The second AddLayout with the same name must replace the first rather than add a
            // second layout.
            engine.AddLayout(metafile, "NAACCR 18", ConverterTests.Base18);
            engine.AddLayout(metafile, "NAACCR 18", ConverterTests.Base18);

            // The second call replaces the first layout of that name.
            Assert.Equal("RP_2", engine.GetLayoutTagByName("NAACCR 18"));
            Assert.Single(engine.GetRecordLayouts(), "NAACCR 18");
            DataTable starts = engine.GetCursorData("select f.FieldNumber, p.StartPos from EE_LayoutFieldsPivot p join EE_Fields f on f.PKey = p.FieldPKey where p.LayoutPKey = 2 order by f.FieldNumber");
            // The start positions come from the dictionary's column starts; field 9999 is not in
            // the dictionary and gets no row.
            Assert.Equal(new[] { "20:42", "390:544", "400:554" }, starts.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]));

            // The edits run on a record laid out by the new layout.
            char[] record = new string(' ', 600).ToCharArray();
            "20190101".CopyTo(0, record, 543, 8);
            "C509".CopyTo(0, record, 553, 4);
            // In the 600-character record, index 543 is column 544 and index 553 is column 554, so
            // RP_2 finds a date and a site there.
            engine.LoadEditset("S1", "RP_2");
            Assert.Empty(engine.RunEditset("S1", "RP_2", new string(record), 0));
            // Under L1, columns 9 and 13 of the same record are blank, so both edits fail.
            Assert.Equal(2, engine.RunEditset("S1", "L1", new string(record), 0).Count);
        }

        [Fact]
        public void LoadsEditSetsAndSetsEditOptions()
        {
            EditsEngine engine = Open();
            // Options can be set only on a loaded set, and E3 is not part of S1.
            Exception ex = Assert.Throws<Exception>(() => engine.SetEditOptions("S1", "E1", 1, 0, 0));
            Assert.Contains("not loaded", ex.Message);

            engine.LoadEditset("S1", "L1");
            ex = Assert.Throws<Exception>(() => engine.SetEditOptions("S1", "E3", 1, 0, 0));
            Assert.Contains("E3", ex.Message);

            // Skip-if-empty turns E1's failure into a skip; skip-if-failed skips E2 once E1 failed.
            engine.SetEditOptions("S1", "E1", 0, 1, 0);
            Assert.Equal(new[] { "Dx Date, Site (NAACCR)" }, engine.RunEditset("S1", "L1", NoSite, 0).Select(e => e.EditName));
            engine.SetEditOptions("S1", "E1", 0, 0, 0);
            engine.SetEditOptions("S1", "E2", 0, 0, 1);
            Assert.Equal(new[] { "Primary Site (SEER)" }, engine.RunEditset("S1", "L1", NoSite, 0).Select(e => e.EditName));

            // Suppressing the site's edits leaves nothing to fail.
            Assert.Equal("", engine.SuppressEditsByFieldNumber(400, "S1", "L1"));
            Assert.Empty(engine.RunEditset("S1", "L1", Empty, 0));
            // Field 20 is used only by E3, which is not in S1, so the returned text names E3.
            Assert.Contains("E3", engine.SuppressEditsByFieldNumber(20, "S1", "L1"));

            engine.UnLoadEditset("S1", "L1");
            // Running a set after UnLoadEditset throws, just like running one that was never
            // loaded.
            Assert.Throws<Exception>(() => engine.RunEditset("S1", "L1", Good, 0));
        }

        [Fact]
        public void RunsAnEditSetOnARecord()
        {
            EditsEngine engine = Open();
            engine.LoadEditset("S1", "L1");
            Assert.Empty(engine.RunEditset("S1", "L1", Good, 0));

            List<EditError> errors = engine.RunEditset("S1", "L1", Empty, 0);
            // Errors come in edit order, E1 then E2.
            Assert.Equal(2, errors.Count);
            EditError error = errors[1];
            Assert.Equal("Dx Date, Site (NAACCR)", error.EditName);
            Assert.Equal("ERROR", error.MsgType);
            // Blank fields are named by LocalName when it is set ("Dx Date") and by FieldName
            // otherwise ("Primary Site").
            Assert.Equal("Blank field(s): Dx Date, Primary Site", error.Message);
            Assert.Equal(new[] { "Date of Diagnosis:390:Dx Date:13", "Primary Site:400:Primary Site:9" },
                error.ErrorFields.Select(f => f.FieldName + ":" + f.FieldNumber + ":" + f.DisplayName + ":" + f.StartPos));
            // The value is the raw slice of the record, blanks kept.
            Assert.Equal("    ", error.ErrorFields[1].Value);

            // A record shorter than the layout has its missing fields blank.
            Assert.Equal("Blank field(s): Dx Date", Assert.Single(engine.RunEditset("S1", "L1", "00000004C509", 0)).Message);
        }

        [Fact]
        public void SummarisesTheRunsSinceTheSetWasLoaded()
        {
            EditsEngine engine = Open();
            engine.LoadEditset("S1", "L1");
            engine.SetEditOptions("S1", "E2", 0, 1, 0);
            // With E2 set to skip-if-empty, Good passes, while NoSite and Empty each fail E1 and
            // skip E2: 2 errors and 2 skips.
            foreach (string record in new[] { Good, NoSite, Empty })
                engine.RunEditset("S1", "L1", record, 0);

            int errors = 0, warnings = 0, skips = 0, messages = 0, warningMessages = 0;
            engine.RunEditsSummary("S1", "L1", 0, ref errors, ref warnings, ref skips, ref messages, ref warningMessages);
            Assert.Equal(2, errors);
            Assert.Equal(2, skips);
            // E2 has only skips, so without zero counts it is left out.
            Assert.Equal(2, Assert.Single(engine.dctEditName_vs_ErrorCount, p => p.Key == "Primary Site (SEER)").Value.iErrorRecords);
            Assert.Single(engine.dctEditName_vs_ErrorCount);

            // The dictionary is replaced first, so the entries checked below come only from the
            // next call.
            engine.dctEditName_vs_ErrorCount = new Dictionary<string, EditsEngine.ErrorCount>();
            // The 1 keeps edits whose counts are all zero, so E2, which has only skips, is listed
            // this time.
            engine.RunEditsSummary("S1", "L1", 1, ref errors, ref warnings, ref skips, ref messages, ref warningMessages);
            Assert.Equal(2, engine.dctEditName_vs_ErrorCount["Dx Date, Site (NAACCR)"].iSkips);

            // A reload starts the counts again.
            engine.LoadEditset("S1", "L1");
            engine.RunEditsSummary("S1", "L1", 0, ref errors, ref warnings, ref skips, ref messages, ref warningMessages);
            Assert.Equal(0, errors);
        }

        [Fact]
        public void DebugsOneEditAndRunsTheSingleFieldEditOfAField()
        {
            EditsEngine engine = Open();
            // Debug runs one edit by its tag without a loaded set, and only the blank site is
            // reported.
            EditError error = Assert.Single(engine.Debug("E2", "L1", NoSite));
            Assert.Equal("Dx Date, Site (NAACCR)", error.EditName);
            Assert.Equal("Blank field(s): Primary Site", error.Message);
            Assert.Empty(engine.Debug("E2", "L1", Good));
            // An unknown edit tag throws, and the message names the tag.
            Assert.Contains("Edit not found: E9", Assert.Throws<Exception>(() => engine.Debug("E9", "L1", Good)).Message);

            // E1 is the one single-field edit of S1 that checks the site; E2 is multi-field, so the
            // date has no single-field edit to run, which is an error and not a clean run.
            Assert.Equal("Primary Site (SEER)", Assert.Single(engine.RunSingleFieldEdit("S1", "L1", NoSite, "Primary Site")).EditName);
            Assert.Contains("Edit not found", Assert.Throws<Exception>(() => engine.RunSingleFieldEdit("S1", "L1", NoSite, "Date of Diagnosis")).Message);
        }
    }
}
