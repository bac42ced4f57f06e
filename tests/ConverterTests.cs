/*
 * Tests the NorthCon21 version 18 to 21 converter, both end to end and one recoding rule at a
 * time. The base 18 dictionary is loaded once in the static constructor, and Record uses its
 * column starts to build fixed-width input lines, which WriteFile saves in a new temporary folder.
 * The file tests call Initialize, VerifyDataFile and ConvertTo21 inside Dialogs.Run, so every
 * message box is answered and its text kept, and then read the written XML back through Item. The
 * rule tests skip the file step: they call InitializeBuffers and PopulateOutputBuffer on one
 * record and check the output values by item number and the ManualReviewList sections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using nconv21;
using XMLExchangePlus;
using Xunit;

namespace Northcon.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// Every element of the written document is in the NAACCR XML namespace, so element names
        /// must be built from N or they will not match.
        /// </summary>
        static readonly XNamespace N = "http://naaccr.org/naaccrxml";
        /// <summary>
        /// The converter's assembly folder, which holds the "Data Dictionary" folder; the second
        /// file test also writes user dictionaries into it.
        /// </summary>
        static readonly string Folder = Path.GetDirectoryName(typeof(NorthCon21).Assembly.Location);

        /// <summary>The version 18 base dictionary, loaded once: it places the items of a record.</summary>
        internal static readonly NAACCRDictionary Base18 = new NAACCRDictionary();

        static ConverterTests()
        {
            // An empty user file means only the base file is read, and false leaves items without
            // a startColumn at column 0.
            Base18.LoadDictionary(Path.Combine(Folder, "Data Dictionary", "naaccr_18_base.xml"), "", false);
        }

        /// <summary>
        /// A version 18 record: "num=value;..." placed at the version 18 columns, after the record
        /// type I, registry type 1, version 180 and registry id.
        /// </summary>
        internal static string Record(string items, int length = 3339, char recordType = 'I')
        {
            // The line starts as all blanks, so every column that no pair names stays blank; 3339
            // with 'I' is the default, and 5564 with 'C' is used for the other record type.
            char[] line = new string(' ', length).ToCharArray();
            // The fixed header pairs come first, so a caller pair with the same item number is
            // written later and overwrites them.
            string all = "10=" + recordType + ";30=1;50=180;40=0000012345;" + items;
            foreach (string pair in all.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A value cannot contain '='; an empty value such as "1060=" copies nothing and
                // leaves the item blank.
                string[] kv = pair.Split('=');
                // Single throws unless exactly one dictionary item has that number, so every
                // number used must exist in the base 18 dictionary.
                NAACCRItem item = Base18._dictionaryItems.Values.Single(i => i.ItemNumber == int.Parse(kv[0]));
                // ColumnStart counts from 1 and array indexes from 0: an item starting at column
                // 42 is copied from index 41. An item left at column 0 gives index -1, and a value
                // that runs past the end of the line, also makes CopyTo throw.
                kv[1].CopyTo(0, line, item.ColumnStart - 1, kv[1].Length);
            }
            return new string(line);
        }

        internal static string WriteFile(string name, params string[] lines)
        {
            // Each call gets its own folder, so tests never share or overwrite an input file; the
            // name may include a subfolder, which is why the file's own folder is created next.
            string dir = Path.Combine(Path.GetTempPath(), "nconv" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, lines);
            return file;
        }

        [Fact]
        public void ConvertsAVersion18FileToVersion21Xml()
        {
            // The first record has a 2019 diagnosis with 3836=32, 1506=99 and 1430=0; the second
            // has site C020 with 3800=00112 and 772=800; the third is the first with a 2017 date
            // and 1430=1.
            string file = WriteFile("cases.txt",
                Record("20=00000001;390=20190315;400=C510;3800=00500;3836=32;1506=99;1430=0;540=0000001234"),
                Record("20=00000002;390=20190101;400=C020;3800=00112;772=800"),
                Record("20=00000003;390=20170101;400=C510;3800=00500;3836=32;1506=99;1430=1"));
            NorthCon21 converter = new NorthCon21();
            string result = null, second = null;
            Dialogs dialogs = Dialogs.Run(() =>
            {
                Assert.True(converter.Initialize());
                Assert.True(converter.VerifyDataFile(file));
                // ConvertTo21 returns the path of the document it wrote, and that path is checked
                // below.
                result = converter.ConvertTo21(file);
                // A second conversion on the same instance works as the first.
                second = converter.ConvertTo21(file);
            });
            Assert.Empty(dialogs.Messages);
            // Both runs return the same path, so the second run writes over the first document.
            Assert.Equal(result, second);

            // The document is written, and returned, at the input's path without its extension.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(file), "cases"), result);
            XDocument xml = XDocument.Load(result);
            XElement root = xml.Root;
            Assert.Equal(N + "NaaccrData", root.Name);
            // The base dictionary URI carries version 210, not the 180 of the input.
            Assert.Equal("http://naaccr.org/naaccrxml/naaccr-dictionary-210.xml", (string)root.Attribute("baseDictionaryUri"));
            Assert.Equal("I", (string)root.Attribute("recordType"));
            // The header items come from the first record: item 40 gives the registry id and item
            // 30 gives the registry type.
            Assert.Equal("0000012345", Item(root, "registryId"));
            Assert.Equal("1", Item(root, "registryType"));
            XElement[] patients = root.Elements(N + "Patient").ToArray();
            Assert.Equal(3, patients.Length);
            Assert.Equal("00000001", Item(patients[0], "patientIdNumber"));

            XElement tumor = patients[0].Element(N + "Tumor");
            Assert.Equal("C510", Item(tumor, "primarySite"));
            Assert.Equal("0000001234", Item(tumor, "reportingFacility"));
            // In the 2019 record, 3836=32 becomes 3A1, and 1506=99 with 1430=0 becomes 98; the
            // version items are filled only because the diagnosis is recent enough.
            Assert.Equal("3A1", Item(tumor, "figoStage"));
            Assert.Equal("98", Item(tumor, "phase1RadiationTreatmentModality"));
            Assert.Equal("2.0", Item(tumor, "schemaIdVersionCurrent"));
            Assert.Equal("1.99", Item(tumor, "schemaIdVersionOriginal"));
            Assert.Equal("09.00.00", Item(tumor, "ajccApiVersionCurrent"));
            Assert.Equal("08.XX.XX", Item(tumor, "ajccApiVersionOriginal"));
            Assert.Equal("09.00.00.0000", Item(tumor, "ajccCancerSurvApiVersionCurrent"));
            Assert.Equal("08.XX.XX.XXXX", Item(tumor, "ajccCancerSurvApiVersionOriginal"));
            // Empty items are left out.
            Assert.Null(Item(tumor, "eodMets"));

            // The C020 site with 3800=00112 and 772=800 is recoded to C760, and this is also the
            // record that adds the one review entry below.
            Assert.Equal("C760", Item(patients[1].Element(N + "Tumor"), "primarySite"));

            // A 2017 diagnosis keeps its values and gets no version items.
            XElement old = patients[2].Element(N + "Tumor");
            Assert.Equal("32", Item(old, "figoStage"));
            Assert.Equal("99", Item(old, "phase1RadiationTreatmentModality"));
            Assert.Null(Item(old, "schemaIdVersionCurrent"));

            // Assert.Single fails if any other record also added a review entry, so only patient
            // 00000002 may be sent to section 2.2.
            NorthCon21.ManualReviewItems review = Assert.Single(converter.ManualReviewList);
            Assert.Equal("2.2", review.sSectionNumber);
            Assert.Equal("00000002", review.sPatientID);
        }

        /// <summary>
        /// A file named through "./" in a folder with a dot converts beside itself, and a user item
        /// that ends in the last column of the record reaches the XML.
        /// </summary>
        [Fact]
        public void ConvertsARelativePathAndAFieldInTheLastColumns()
        {
            string dictionaries = Path.Combine(Folder, "Data Dictionary");
            // {0} is the dictionary version and {1} an optional startColumn attribute; the version
            // 18 copy places stateItemB at columns 3338 and 3339, the last two of a 3339 record,
            // while the version 21 copy gives it no column.
            string user = "<NaaccrDictionary naaccrVersion=\"{0}\" xmlns=\"http://naaccr.org/naaccrxml\"><ItemDefs><ItemDef naaccrNum=\"9701\" "
                + "naaccrId=\"stateItemB\" naaccrName=\"State Item B\" {1}length=\"2\" parentXmlElement=\"Tumor\" /></ItemDefs></NaaccrDictionary>";
            File.WriteAllText(Path.Combine(dictionaries, "UserDefined_V18.xml"), string.Format(user, "180", "startColumn=\"3338\" "));
            File.WriteAllText(Path.Combine(dictionaries, "UserDefined_V21.xml"), string.Format(user, "210", ""));
            // 3337 characters plus "ZZ" make a full 3339 record with ZZ in the last two columns;
            // the "v1.2" folder puts a dot in the path, and the output must still be "cases"
            // beside the input.
            string file = WriteFile(Path.Combine("v1.2", "cases.txt"), Record("20=00000001").Substring(0, 3337) + "ZZ");
            string current = Environment.CurrentDirectory;
            try
            {
                // The relative "./cases.txt" resolves against this directory. The finally block
                // restores it and deletes both user dictionaries, so later tests, which run one at
                // a time in this assembly, load no user items.
                Environment.CurrentDirectory = Path.GetDirectoryName(file);
                NorthCon21 converter = new NorthCon21();
                Dialogs dialogs = Dialogs.Run(() =>
                {
                    Assert.True(converter.Initialize());
                    Assert.True(converter.VerifyDataFile("./cases.txt"));
                    Assert.NotEqual("", converter.ConvertTo21("./cases.txt"));
                });
                Assert.Empty(dialogs.Messages);
            }
            finally
            {
                Environment.CurrentDirectory = current;
                File.Delete(Path.Combine(dictionaries, "UserDefined_V18.xml"));
                File.Delete(Path.Combine(dictionaries, "UserDefined_V21.xml"));
            }
            XElement tumor = XDocument.Load(Path.Combine(Path.GetDirectoryName(file), "cases")).Root.Element(N + "Patient").Element(N + "Tumor");
            Assert.Equal("ZZ", Item(tumor, "stateItemB"));
        }

        static string Item(XElement parent, string naaccrId)
        {
            // Gives null when no Item has that naaccrId, which is how missing items are asserted;
            // SingleOrDefault throws if the id appears twice under the same parent.
            return parent.Elements(N + "Item").Where(e => (string)e.Attribute("naaccrId") == naaccrId).Select(e => e.Value).SingleOrDefault();
        }

        /// <summary>
        /// Each recoding rule: the version 18 items given, the version 21 items expected, and the
        /// review sections added.
        /// </summary>
        [Theory]
        [InlineData("3800=00421;400=C473", "3927=8", "")]
        [InlineData("3800=00112;772=800;400=C020", "400=C760;772=800", "2.2")]
        [InlineData("3800=00190;772=050", "772=050", "2.3")]
        [InlineData("3800=00382;772=600", "772=750", "")]
        [InlineData("3800=00530;522=8380;523=2;772=100", "995=53", "2.5A")]
        [InlineData("400=C541;522=8380;523=2", "995=53;1060=", "")]
        [InlineData("400=C541;522=8380;523=2;1060=08;1001=cT1", "995=53;1060=08;1001= ;1004=99", "5.00")]
        [InlineData("3800=00551;522=8441;523=2;772=100", "772=050;995=55", "")]
        [InlineData("3800=00553;522=8441;523=2;772=200", "995=;772=200", "2.7A,2.7B")]
        [InlineData("400=C569;522=8441;523=2;1060=08", "995=55;1060=08;1014=99", "6.0")]
        [InlineData("3800=00822;772=500;522=9734", "522=9732", "2.9")]
        [InlineData("3800=00060;774=000", "3926=1;774=000", "2.A")]
        [InlineData("3800=00671;774=400", "774=300", "2.B")]
        [InlineData("3800=00671;774=500", "774=300", "")]
        [InlineData("3800=00672;774=500", "774=300", "")]
        [InlineData("3800=00290;776=20", "776=30", "")]
        [InlineData("3800=00290;776=30", "776=20", "")]
        [InlineData("3800=00360;3937=2", "3937=4", "")]
        [InlineData("3800=00360;3937=3", "3937=5", "")]
        [InlineData("3800=00500;3836=32", "3836=3A1", "")]
        [InlineData("3800=00510;3836=99", "3836=99", "")]
        [InlineData("3800=00552;3921=40", "3921=60", "")]
        [InlineData("3800=00553;3921=91", "3921=70", "")]
        [InlineData("3800=00551;3921=93", "3921=80", "")]
        [InlineData("3800=00690;3843=a;3844=D;3845=9", "3843=1;3844=4;3845=9", "")]
        [InlineData("3800=00710;3843=4;3844=5;3845=L", "3843=3;3844=4;3845=9", "")]
        [InlineData("400=C500;522=8540;523=2;995=XX", "995=48.1", "")]
        [InlineData("400=C509;522=8543;523=2;995=XX;1060=07", "995=48.1;1060=08;1001= ", "7.0")]
        [InlineData("390=20170101;3800=00500;3836=32", "3836=32;2117=", "")]
        [InlineData("390=20210101;3800=00500;3836=32", "3836=3A1;2117=;2159=", "")]
        [InlineData("390=20170101;1506=99;1430=0", "1506=98", "")]
        [InlineData("1506=99;1430=1", "1506=99", "")]
        public void AppliesEachRecodingRule(string input, string expected, string sections)
        {
            // A new converter for each case, so ManualReviewList holds only the sections that this
            // one record adds.
            NorthCon21 converter = new NorthCon21();
            Assert.True(converter.Initialize());
            // InitializeBuffers comes before PopulateOutputBuffer, as in the other buffer test.
            converter.InitializeBuffers();
            // A 2019 diagnosis date is added unless the case starts with its own date, as in
            // "390=20170101;1506=99;1430=0", which keeps its 2017 date.
            string items = input.StartsWith("390=") ? input : "390=20190101;" + input;
            Dictionary<int, NAACCRItem> output = converter.PopulateOutputBuffer(Record(items));
            // Output values are keyed by item number and both sides are trimmed, so "995=" and
            // "1001= " both expect a blank item.
            foreach (string pair in expected.Split(';'))
            {
                string[] kv = pair.Split('=');
                Assert.Equal(kv[1].Trim(), output[int.Parse(kv[0])].DataValue.Trim());
            }
            // Sections are joined in the order they were added, with "" for none: "995=;772=200"
            // with 3800=00553 and 8441/2 must add exactly "2.7A,2.7B".
            Assert.Equal(sections, string.Join(",", converter.ManualReviewList.Select(m => m.sSectionNumber)));
        }

        [Fact]
        public void MovesMaidenNameToBirthSurname()
        {
            NorthCon21 converter = new NorthCon21();
            Assert.True(converter.Initialize());
            converter.InitializeBuffers();
            // A 'C' record of length 5564, whose 2390 value must move to 2232.
            Dictionary<int, NAACCRItem> output = converter.PopulateOutputBuffer(Record("390=20150101;2390=SMITH", 5564, 'C'));
            Assert.Equal("SMITH", output[2232].DataValue.Trim());
            // This is compared without trimming, so item 2390 must be emptied to "" and not filled
            // with blanks.
            Assert.Equal("", output[2390].DataValue);
        }

        [Fact]
        public void VerifyDataFileReportsEachFileProblem()
        {
            // One converter is reused for every case, so a failed check must leave nothing behind
            // that affects the next file.
            NorthCon21 converter = new NorthCon21();
            string good = Record("20=00000001");
            Dictionary<string, string> cases = new Dictionary<string, string>
            {
                { Path.Combine(Path.GetTempPath(), "missing" + Guid.NewGuid().ToString("N") + ".txt"), "Input file is not found" },
                { WriteFile("v16.txt", good.Substring(0, 16) + "160" + good.Substring(19)), "Input file must be of version 180" },
                { WriteFile("cases.xml", good, good), "File cannot be of the xml file type" },
                { WriteFile("types.txt", good, good, Record("20=00000001", 5564, 'C')), "Record Type Mismatch: I and C" },
                { WriteFile("short.txt", good, good, good.Substring(0, 3000)), "Length Mismatch: 3339 and 3000" },
                { WriteFile("version.txt", good, good.Substring(0, 16) + "170" + good.Substring(19), good), "Record version Must Be 180, but is 170" },
            };
            foreach (KeyValuePair<string, string> c in cases)
            {
                bool ok = true;
                Dialogs dialogs = Dialogs.Run(() => ok = converter.VerifyDataFile(c.Key));
                Assert.False(ok);
                // Each bad file must show exactly one message box, and its text must contain the
                // expected phrase.
                Assert.Contains(c.Value, Assert.Single(dialogs.Messages));
            }
            // Three matching version 180 records pass the check.
            Assert.True(converter.VerifyDataFile(WriteFile("good.txt", good, good, good)));
        }
    }
}
