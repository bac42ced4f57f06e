/*
 * Converts a NAACCR version 18 fixed-width flat file into a version 21 XML document and records
 * the cases that need manual review. Initialize loads both data dictionaries. VerifyDataFile
 * checks the file and stores its version, record type and registry type in fields. ConvertTo21
 * then reads each line, fills the version 18 buffer by column positions, copies shared item
 * numbers into the version 21 buffer and hands that buffer to FlatToXmlConverter. The calls run in
 * that order on one instance, since each reads state the previous one set. The conversion rules
 * read version 18 values and change only the version 21 buffer and the review list.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Text;
using XMLExchangePlus;

namespace nconv21
{
    /// <summary>
    /// Every conversion on an instance reuses the same dictionaries, buffers and review list, so
    /// the state left by one call is what the next call starts from.
    /// </summary>
    public class NorthCon21
    {
        /// <summary>
        /// Version 18 dictionary, loaded by Initialize. It supplies each item's number, 1-based
        /// start column and length, which PopulateOutputBuffer uses to slice input lines.
        /// </summary>
        private NAACCRDictionary m_dictionary18 = new NAACCRDictionary();
        /// <summary>
        /// Version 21 dictionary. Its items are both handed to FlatToXmlConverter and held in
        /// m_naaccrDataBuffer21, so a value written through the buffer is a value of these same
        /// item objects.
        /// </summary>
        private NAACCRDictionary m_dictionary21 = new NAACCRDictionary();
        /// <summary>
        /// Filled by the review rules during PopulateOutputBuffer and cleared at the start of each
        /// ConvertTo21, so it holds entries for the last conversion only.
        /// </summary>
        private List<ManualReviewItems> m_lstManReview = new List<ManualReviewItems>();
        /// <summary>
        /// Keyed by NAACCR item number. The values are the version 18 dictionary's own item
        /// objects, and their values persist from one record to the next.
        /// </summary>
        private Dictionary<int, NAACCRItem> m_naaccrDataBuffer18 = new Dictionary<int, NAACCRItem>();
        /// <summary>
        /// Keyed by item number. Every value is emptied for each record, then filled with shared
        /// items and rule outputs. PopulateOutputBuffer returns this same dictionary each time.
        /// </summary>
        private Dictionary<int, NAACCRItem> m_naaccrDataBuffer21 = new Dictionary<int, NAACCRItem>();
        /// <summary>
        /// Three characters at columns 17 to 19 of the first input line, set by VerifyDataFile. It
        /// must equal "180" for the file to pass.
        /// </summary>
        private string m_sVersion = "";
        /// <summary>
        /// Column 2 of the first input line, set by VerifyDataFile. ConvertTo21 passes it to the
        /// converter's RegistryType.
        /// </summary>
        private string m_registryType = "";
        /// <summary>
        /// Column 1 of the first input line, set by VerifyDataFile. It is passed to the
        /// FlatToXmlConverter constructor and to its RecordType.
        /// </summary>
        private string m_recordType = "";
        /// <summary>
        /// Folder of the running assembly, set by Initialize. The dictionary files are looked up in
        /// its "Data Dictionary" subfolder.
        /// </summary>
        private string m_sDefaultdir = "";
        private string m_sOutputFile = "";
        public NorthCon21()
        {
        }
        /// <summary>
        /// The cases that the last ConvertTo21 flagged for manual review.
        /// </summary>
        public List<ManualReviewItems> ManualReviewList
        {
            get { return m_lstManReview; }
        }
        /// <summary>
        /// One manual-review entry for a record. The identifying fields are copied from the version
        /// 18 input. The section number, title and description come from whichever rule flagged the
        /// record. A struct, so that each rule adds its own copy and a later rule that flags the
        /// same record keeps the earlier entry's section, title and description.
        /// </summary>
        public struct ManualReviewItems
        {
            /// <summary>
            /// These identifying fields are filled from version 18 items 20, 380, 540, 550, 560,
            /// 3800, 995, 400, 522, 523, 772 and 774, in that order.
            /// </summary>
            public string sPatientID;
            public string sSequenceNumberCentral;
            public string sReportingFacility;
            public string sAccessionNumberHosp;
            public string sSequenceNumberHospital;
            public string sSchemaID;
            public string sAJCCID;
            public string sPrimarySite;
            public string sHistology;
            public string sBehavior;
            public string sEODPrimaryTumor;
            public string sEODRegionalNodes;
            /// <summary>
            /// The section number, title and description start empty. They are set only by the rule
            /// that adds the entry.
            /// </summary>
            public string sSectionNumber;
            public string sTitle;
            public string sDescription;

        }
        /// <summary>
        /// Initialize naacr21 directory and load 180 and 210 base dictionaries.
        /// </summary>
        public bool Initialize()
        {
            // Uses the executing assembly's location, so the dictionary lookup does not depend on
            // the current working directory.
            m_sDefaultdir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string sDataDictionary = Path.Combine(m_sDefaultdir, "Data Dictionary");
            // Both base dictionaries are required. The first missing one is reported, and
            // Initialize returns false without loading either dictionary.
            if (!File.Exists(sDataDictionary + @"\naaccr_18_base.xml"))
            {
                MessageBox.Show("You must have naaccr_18_base.xml file the Data Dictionary folder to convert to NAACCR21 format");
                return false;
            }
            else if (!File.Exists(sDataDictionary + @"\naaccr_21_base.xml"))
            {
                MessageBox.Show("You must have naaccr_21_base.xml file the Data Dictionary folder to convert to NAACCR21 format");
                return false;
            }
            else
            {
                // A user-defined dictionary file is optional for each version. When it is absent,
                // an empty string is passed in its place.
                if (File.Exists(sDataDictionary + @"\UserDefined_V18.xml"))
                    m_dictionary18.LoadDictionary(sDataDictionary + @"\naaccr_18_base.xml", sDataDictionary + @"\UserDefined_V18.xml", false);
                else
                    m_dictionary18.LoadDictionary(sDataDictionary + @"\naaccr_18_base.xml", "", false);

                if (File.Exists(sDataDictionary + @"\UserDefined_V21.xml"))
                    m_dictionary21.LoadDictionary(sDataDictionary + @"\naaccr_21_base.xml", sDataDictionary + @"\UserDefined_V21.xml", false);
                else
                    m_dictionary21.LoadDictionary(sDataDictionary + @"\naaccr_21_base.xml", "", false);

                // Marks every version 21 item as Selected. InitializeBuffers repeats this for both
                // dictionaries at each conversion.
                foreach (KeyValuePair<string, NAACCRItem> pair in m_dictionary21._dictionaryItems)
                {
                    pair.Value.Selected = true;
                }
                return true;
            }
        }
        /// <summary>
        /// Checks that sDataFile exists, starts with a version 180 record, does not have an .xml
        /// extension, and has a consistent record type, length and version across its lines. It
        /// shows a message and returns false at the first failed structural check, or lists every
        /// kind of inconsistency found at once. It also stores the first line's version, record
        /// type and registry type for ConvertTo21.
        /// </summary>
        public bool VerifyDataFile(string sDataFile)
        {
            bool bLengthMisMatch = false;
            bool bRecordTypeMisMatch = false;
            bool bVersionMisMatch = false;
            char cRecType = ' ';
            int iRecLength = 0;
            string sRecVersion = string.Empty;
            int iCount = 0;
            if (!File.Exists(sDataFile))
            {
                MessageBox.Show("Input file is not found. Please make sure the name of your file and path are correct");
                return false;
            }
            else
            {
                // The reader is closed on every return below. A line shorter than 19 characters
                // throws and leaves it open.
                StreamReader reader = new StreamReader(sDataFile);
                // Reads only the first line, because the break ends the loop. The version is
                // columns 17 to 19, the record type column 1 and the registry type column 2. An
                // empty file leaves the three fields as they were.
                while (!reader.EndOfStream)
                {
                    string sFlatData = reader.ReadLine();
                    m_sVersion = sFlatData.Substring(16, 3);
                    m_recordType = sFlatData.Substring(0, 1);
                    m_registryType = sFlatData.Substring(1, 1);
                    break;
                }
                if (m_sVersion != "180")
                {
                    reader.Close();
                    MessageBox.Show("Input file must be of version 180");
                    return false;
                }
                else
                {
                    //
                    // Check for XML file
                    //
                    string ext = Path.GetExtension(sDataFile);
                    // The extension is tested only after the first line has been read. An XML file
                    // whose columns 17 to 19 are not "180" is therefore reported as the wrong
                    // version instead.
                    if (ext.ToUpper().Trim() == ".XML")
                    {
                        reader.Close();
                        MessageBox.Show("File cannot be of the xml file type. File must be a valid NAACCR 180 fixed width file.");
                        return false;
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        // This loop continues from the second line, because the first was consumed
                        // above. The baseline for record type, length and version is therefore the
                        // second line, and line one is checked only by the version test above.
                        while (!reader.EndOfStream)
                        {
                            string sFlatData = reader.ReadLine();
                            if (iCount == 0)
                            {
                                cRecType = sFlatData[0];
                                iRecLength = sFlatData.Length;
                                sRecVersion = sFlatData.Substring(16, 3);
                                if (string.Compare(sRecVersion, "180", true) != 0)
                                {
                                    sb.AppendLine("Record version Must Be 180, but is " + sRecVersion);
                                    bVersionMisMatch = true;
                                }
                            }
                            else
                            {
                                if (!bVersionMisMatch && string.Compare(sRecVersion, "180", true) != 0)
                                {
                                    sb.AppendLine("Record Version Must Be 180, but is " + sRecVersion);
                                    bVersionMisMatch = true;
                                }
                                // Each kind of mismatch is reported once, because its flag stops
                                // further checks of that kind. Later differing lines add nothing
                                // more.
                                if (!bRecordTypeMisMatch && cRecType != sFlatData[0])
                                {
                                    bRecordTypeMisMatch = true;
                                    sb.AppendLine(string.Format("Record Type Mismatch: {0} and {1}", cRecType, sFlatData[0]));
                                }
                                // Example: a baseline line of 100 characters and a later line of
                                // 98 give "Length Mismatch: 100 and 98".
                                if (!bLengthMisMatch && iRecLength != sFlatData.Length)
                                {
                                    bLengthMisMatch = true;
                                    sb.AppendLine(string.Format("Length Mismatch: {0} and {1}", iRecLength, sFlatData.Length));
                                }
                                if (!bVersionMisMatch && sRecVersion != sFlatData.Substring(16, 3))
                                {
                                    bVersionMisMatch = true;
                                    sb.AppendLine("Version Mismatch: " + sRecVersion + " and " + sFlatData.Substring(16, 3));
                                }
                            }
                            ++iCount;
                            // Get next record
                        }
                        reader.Close();
                        var sErrors = sb.ToString();
                        // A file with a single data line, or with no inconsistencies, returns
                        // true.
                        if (!string.IsNullOrWhiteSpace(sErrors))
                        {
                            //Process any file structure errors:
                            System.Windows.Forms.MessageBox.Show("Inconsistencies detected in file:\n" + sErrors, "Inconsistent File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            return false;
                        }
                        else return true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the version 21 XML and returns its path without the extension, or an empty string
        /// after any error, which is shown in a message box. It clears the review list, rebuilds
        /// the buffers and then converts one input line at a time.
        /// </summary>
        public string ConvertTo21(string sDataFile)
        {
            try
            {
                string sInputFile = sDataFile;
                // The output name is the input without its extension: the last dot after the last
                // folder separator, so that a dot in a folder name or in "./" is kept.
                int iDot = sDataFile.LastIndexOf(".");
                if (iDot > sDataFile.LastIndexOfAny(new char[] { '/', '\\' }))
                    sDataFile = sDataFile.Substring(0, iDot);
                // Example: for input "cases.txt" the output is "cases", beside the input. This is
                // the name given to StartDocument, and the path returned.

                FlatToXmlConverter xmlConverter = new FlatToXmlConverter(m_dictionary21, m_recordType, "210");
                xmlConverter.WriteEmptyElement = false;
                // Emptied for each conversion, so ManualReviewList reports only this file's cases.
                m_lstManReview.Clear();
                int iRecordCount = 0;

                InitializeBuffers();
                Cursor.Current = Cursors.WaitCursor;
                StreamReader reader = new StreamReader(sInputFile);
                while (!reader.EndOfStream)
                {
                    // A failure on any record shows the error and returns an empty string. The
                    // document and the reader are closed and the remaining records are skipped.
                    try
                    {
                        iRecordCount++;
                        string sFlatData = reader.ReadLine();
                        // The registry ID is columns 30 to 39. A line shorter than 39 characters
                        // throws here.
                        string sRegID = sFlatData.Substring(29, 10);
                        // The document header is set from the first line only. The registry IDs of
                        // later lines are read but not compared.
                        if (iRecordCount == 1)
                        {
                            xmlConverter.RegistryId = sRegID;
                            xmlConverter.RegistryType = m_registryType;
                            xmlConverter.RecordType = m_recordType;
                            xmlConverter.NAACCRVersion = "210";
                            xmlConverter.StartDocument(sDataFile);
                        }
                        Dictionary<int, NAACCRItem> itemBuffer;
                        // The returned dictionary is the shared version 21 buffer, which the next
                        // call overwrites. Both writes therefore use it before the next line is
                        // read.
                        itemBuffer = PopulateOutputBuffer(sFlatData);
                        xmlConverter.WritePatient(itemBuffer);
                        xmlConverter.WriteTumor(itemBuffer);
                    }
                    catch (Exception ex)
                    {
                        reader.Close();
                        xmlConverter.CloseDocument();
                        MessageBox.Show(ex.Message + " in " + ex.StackTrace);
                        return "";
                    }
                }
                xmlConverter.CloseDocument();
                reader.Close();
                reader.Dispose();

                return sDataFile;
            }
            catch (Exception ex)
            {
                // Reached for errors outside the per-line loop, such as opening the input file or
                // building the buffers.
                MessageBox.Show(ex.Message + " in " + ex.StackTrace);
                return "";
            }
        }
        /// <summary>
        /// Initialize Buffers for data conversion.
        /// </summary>
        public void InitializeBuffers()
        {
            // Emptied first, so that a second conversion on the same instance builds them again.
            m_naaccrDataBuffer18.Clear();
            m_naaccrDataBuffer21.Clear();
            //
            // Populate 18 data buffer
            //
            foreach (KeyValuePair<string, NAACCRItem> pair in m_dictionary18._dictionaryItems)
            {
                NAACCRItem item = pair.Value;
                // Selected is set on each version 18 item as well.
                item.Selected = true;
                // A second item with the same number throws. The empty handler drops it, so the
                // first one enumerated stays in the buffer.
                try
                {
                    m_naaccrDataBuffer18.Add(item.ItemNumber, item);
                }
                catch (Exception)
                {
                }
            }
            //
            // Populate 21 data buffer
            //
            foreach (KeyValuePair<string, NAACCRItem> pair in m_dictionary21._dictionaryItems)
            {
                NAACCRItem item = pair.Value;
                item.Selected = true;
                // There is no handler here. A duplicate version 21 item number throws out of this
                // method, and ConvertTo21 then returns an empty string.
                m_naaccrDataBuffer21.Add(item.ItemNumber, item);
            }
        }

        /// <summary>
        /// Fills both buffers from one fixed-width line, applies the version 18 to 21 rules, adds
        /// review entries and returns the version 21 buffer. Items are looked up by fixed numbers,
        /// so a dictionary that lacks any of them throws KeyNotFoundException, which ConvertTo21
        /// reports.
        /// </summary>
        public Dictionary<int, NAACCRItem> PopulateOutputBuffer(string flatBuffer)
        {
            //
            // Populate 18 Buffer
            //
            foreach (KeyValuePair<string, NAACCRItem> pair in m_dictionary18._dictionaryItems)
            {
                var item = pair.Value;
                // ColumnStart is 1-based. Example: ColumnStart 17 and Length 3 give Substring(16,
                // 3). A field that ends past the end of the line is not overwritten and keeps its
                // previous value.
                if (item.ColumnStart - 1 + item.Length <= flatBuffer.Length)
                    m_naaccrDataBuffer18[item.ItemNumber].DataValue = flatBuffer.Substring(item.ColumnStart - 1, item.Length);
            }
            // Every version 21 value is emptied first. Items that exist only in version 21 and are
            // not set by a rule are then written empty, and no value carries over from the
            // previous record.
            foreach (KeyValuePair<int, NAACCRItem> pair in m_naaccrDataBuffer21)
            {
                pair.Value.DataValue = "";
            }
            // Copies by item number. An item present in both versions carries its version 18 value
            // unchanged unless a rule below overwrites it.
            foreach (KeyValuePair<int, NAACCRItem> pair in m_naaccrDataBuffer18)
            {
                if (m_naaccrDataBuffer21.ContainsKey(pair.Key))
                    m_naaccrDataBuffer21[pair.Key].DataValue = m_naaccrDataBuffer18[pair.Key].DataValue;
            }
            //
            // Manual Review Information
            //
            ManualReviewItems mr = new ManualReviewItems();
            // The identifying values are taken before any rule runs, so every review entry shows
            // the input data.
            mr.sPatientID = m_naaccrDataBuffer18[20].DataValue;
            mr.sSequenceNumberCentral = m_naaccrDataBuffer18[380].DataValue;
            mr.sReportingFacility = m_naaccrDataBuffer18[540].DataValue;
            mr.sAccessionNumberHosp = m_naaccrDataBuffer18[550].DataValue;
            mr.sSequenceNumberHospital = m_naaccrDataBuffer18[560].DataValue;
            mr.sSchemaID = m_naaccrDataBuffer18[3800].DataValue;
            mr.sAJCCID = m_naaccrDataBuffer18[995].DataValue;
            mr.sPrimarySite = m_naaccrDataBuffer18[400].DataValue;
            mr.sHistology = m_naaccrDataBuffer18[522].DataValue;
            mr.sBehavior = m_naaccrDataBuffer18[523].DataValue;
            mr.sEODPrimaryTumor = m_naaccrDataBuffer18[772].DataValue;
            mr.sEODRegionalNodes = m_naaccrDataBuffer18[774].DataValue;
            mr.sSectionNumber = "";
            mr.sTitle = "";
            mr.sDescription = "";
            // s1_V21 and s2_V21 are reused by many rules. Before each call they are seeded again
            // from version 18, so no earlier rule's output carries into the next one.
            bool bChanged = false;
            string sSchemaDiscriminator2_V21 = "";
            string s1_V21 = "";
            string s2_V21 = "";

            // The diagnosis year is the first four characters of item 390. Example: "20190415"
            // gives 2019. A non-numeric value leaves 0, which skips the whole year block below,
            // and a value shorter than four characters throws.
            string sDx = m_naaccrDataBuffer18[390].DataValue.Substring(0, 4);
            int iDx;
            int iDxYear = 0;
            bool b4 = int.TryParse(sDx, out iDx);
            if (b4)
            {
                iDxYear = Convert.ToInt32(sDx);
            }
            //
            // Item 2232; Process before any other changes due to changes to <=2017 AJCC_ID
            m_naaccrDataBuffer21[2232].DataValue = m_naaccrDataBuffer18[2390].DataValue;
            // This runs for every diagnosis year, before the year test. The version 18 value of
            // item 2390 now lives only in item 2232.
            m_naaccrDataBuffer21[2390].DataValue = "";
            string sAJCC_ID_V21 = "";
            // Only records with a diagnosis year of 2018 or later get the rules below, and several
            // of those rules also require a year no later than 2020. The radiation modality rule
            // after this block runs for every record.
            if (iDxYear >= 2018)
            {

                //
                // Item 3927; Process before EOD changes that affect recStageCond
                //
                sSchemaDiscriminator2_V21 = m_naaccrDataBuffer18[3927].DataValue;
                // Example: schema 00421, site C493 and year 2019 set item 3927 to "8". Otherwise
                // the copied version 18 value stays.
                bChanged = Schema_Discriminator_2_Soft_Tissue_Abdomen_Thoracic_A(m_naaccrDataBuffer18[3800].DataValue, m_naaccrDataBuffer18[400].DataValue,
                    m_naaccrDataBuffer18[390].DataValue, m_naaccrDataBuffer18[3927].DataValue, ref sSchemaDiscriminator2_V21);
                if (bChanged) m_naaccrDataBuffer21[3927].DataValue = sSchemaDiscriminator2_V21;

                //
                // *** CHANGING Primary_Site V18(400) in EOD V21 (772)
                //
                s1_V21 = m_naaccrDataBuffer18[772].DataValue;
                s2_V21 = m_naaccrDataBuffer18[400].DataValue;
                //
                // Review EOD_Primary_Tumor and Oral Cavity Head and Neck
                //
                bChanged = EOD_Primary_Tumor_and_Oral_Cavity_Head_and_Neck(m_naaccrDataBuffer18[772].DataValue, m_naaccrDataBuffer18[3800].DataValue,
                    m_naaccrDataBuffer18[400].DataValue, ref s1_V21, ref s2_V21, mr);
                // When the oral cavity rule fires it changes only the site to C760. Item 772 is
                // still written, with its seeded version 18 value.
                if (bChanged)
                {
                    m_naaccrDataBuffer21[772].DataValue = s1_V21;
                    m_naaccrDataBuffer21[400].DataValue = s2_V21;
                }
                //
                // Review EOD_Primary_Tumor and Appendix
                //
                s1_V21 = m_naaccrDataBuffer18[772].DataValue;
                // When the appendix rule flags a record it only adds a review entry. Item 772
                // receives its unchanged version 18 value.
                bChanged = EOD_Primary_Tumor_Appendix(m_naaccrDataBuffer18[3800].DataValue, m_naaccrDataBuffer18[772].DataValue, ref s1_V21, mr);
                if (bChanged) m_naaccrDataBuffer21[772].DataValue = s1_V21;
                //
                // Review EOD Primary Tumor Bone Spine
                //
                s1_V21 = m_naaccrDataBuffer18[772].DataValue;
                // Example: schema 00382 with item 772 "600" becomes "750". No review entry is
                // added.
                bChanged = EOD_Primary_Tumor_Bone_Spine(m_naaccrDataBuffer18[3800].DataValue, m_naaccrDataBuffer18[772].DataValue, ref s1_V21);
                if (bChanged) m_naaccrDataBuffer21[772].DataValue = s1_V21;
                //
                // EOD Primary Tumor - Corpus Carcinoma and Carcinosarcoma
                //
                string sTNM_Edition_V21 = "";
                // Rule A runs only when item 772 is not blank. With schema 00530, histology 8380
                // and behavior 2, it sets item 995 to "53".
                if (m_naaccrDataBuffer18[772].DataValue.Trim() != "")
                {
                    sAJCC_ID_V21 = m_naaccrDataBuffer18[995].DataValue;
                    bChanged = EOD_Primary_Tumor_Corpus_Carcinoma_Carcinosarcoma_A(m_naaccrDataBuffer18[3800].DataValue,
                        m_naaccrDataBuffer18[522].DataValue, m_naaccrDataBuffer18[523].DataValue, ref sAJCC_ID_V21, mr);
                    if (bChanged) m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V21;
                }
                // Rule B matches on year, primary site, histology, behavior and TNM edition rather
                // than on schema.
                string sPrimarySite_V18 = m_naaccrDataBuffer18[400].DataValue;
                string sHistology_V18 = m_naaccrDataBuffer18[522].DataValue;
                string sBehavior_V18 = m_naaccrDataBuffer18[523].DataValue;
                string sTNM_Edition_V18 = m_naaccrDataBuffer18[1060].DataValue;
                sTNM_Edition_V21 = "";
                // The return value is 0 for no change, 1 when the AJCC ID is set, and 2 when the
                // AJCC ID is set and a TNM edition was present. With 2, the TNM items are reset
                // and the edition becomes "08". sAJCC_ID_V21 can carry a value left by the rule
                // above when this one does not set it.
                int iResult = EOD_Primary_Tumor_Corpus_Carcinoma_Carcinosarcoma_B(iDxYear, sPrimarySite_V18, sHistology_V18, sBehavior_V18, sTNM_Edition_V18, ref sAJCC_ID_V21, ref sTNM_Edition_V21, mr);
                if (iResult == 1)
                {
                    m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V21;
                }
                if (iResult == 2)
                {
                    // The same reset list is repeated for the ovary and Paget rules below: "99" in
                    // items 1004 and 1014, and a blank in the other TNM items.
                    m_naaccrDataBuffer21[1001].DataValue = " ";
                    m_naaccrDataBuffer21[1002].DataValue = " ";
                    m_naaccrDataBuffer21[1003].DataValue = " ";
                    m_naaccrDataBuffer21[1004].DataValue = "99";
                    m_naaccrDataBuffer21[1011].DataValue = " ";
                    m_naaccrDataBuffer21[1012].DataValue = " ";
                    m_naaccrDataBuffer21[1013].DataValue = " ";
                    m_naaccrDataBuffer21[1014].DataValue = "99";
                    m_naaccrDataBuffer21[1021].DataValue = " ";
                    m_naaccrDataBuffer21[1022].DataValue = " ";
                    m_naaccrDataBuffer21[1023].DataValue = " ";
                    m_naaccrDataBuffer21[1024].DataValue = " ";
                    m_naaccrDataBuffer21[1031].DataValue = " ";
                    m_naaccrDataBuffer21[1032].DataValue = " ";
                    m_naaccrDataBuffer21[1033].DataValue = " ";
                    m_naaccrDataBuffer21[1034].DataValue = " ";
                    m_naaccrDataBuffer21[1035].DataValue = " ";
                    m_naaccrDataBuffer21[1036].DataValue = " ";
                    m_naaccrDataBuffer21[1060].DataValue = sTNM_Edition_V21;
                    m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V21;
                }
                //
                // EOD Primary Tumor - OVARY and FALLOPIAN TUBE
                //
                if (m_naaccrDataBuffer18[772].DataValue.Trim() != "")
                {
                    // Item 995 is seeded again from version 18 here, so the AJCC ID output of the
                    // corpus rules does not reach this rule.
                    sAJCC_ID_V21 = m_naaccrDataBuffer18[995].DataValue;
                    s1_V21 = m_naaccrDataBuffer18[772].DataValue;
                    // Example: schema 00551, histology 8441 and behavior 2 set item 772 to "050"
                    // and item 995 to "55", with no review entry.
                    bChanged = EOD_Primary_Tumor_Ovary(m_naaccrDataBuffer18[3800].DataValue, m_naaccrDataBuffer18[522].DataValue,
                        m_naaccrDataBuffer18[523].DataValue, ref sAJCC_ID_V21, ref s1_V21);
                    if (bChanged)
                    {
                        m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V21;
                        m_naaccrDataBuffer21[772].DataValue = s1_V21;
                    }
                }
                if (m_naaccrDataBuffer18[772].DataValue.Trim() != "")
                {
                    // The fallopian rule sets no AJCC ID. When case A flags a record, the version
                    // 18 item 995 is written back. Case B adds a review entry but returns false,
                    // so nothing is written.
                    sAJCC_ID_V21 = m_naaccrDataBuffer18[995].DataValue;
                    bChanged = EOD_Primary_Tumor_Fallopian_Tubes(m_naaccrDataBuffer18[3800].DataValue, m_naaccrDataBuffer18[522].DataValue,
                        m_naaccrDataBuffer18[523].DataValue, m_naaccrDataBuffer18[772].DataValue, ref sAJCC_ID_V21, mr);
                    if (bChanged) m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V21;
                }
                //
                // EOD Primary Tumour and Ovary/Fallopian Tube 
                //
                sPrimarySite_V18 = m_naaccrDataBuffer18[400].DataValue;
                // The rules above wrote only to the version 21 buffer, so these values read again
                // from version 18 are the same as before.
                sHistology_V18 = m_naaccrDataBuffer18[522].DataValue;
                sBehavior_V18 = m_naaccrDataBuffer18[523].DataValue;
                sTNM_Edition_V18 = m_naaccrDataBuffer18[1060].DataValue;
                sTNM_Edition_V21 = "";
                // The results 0, 1 and 2 mean the same here as for corpus rule B, with "55" as the
                // AJCC ID.
                int iResult2 = TNM_Edition_AJCC_Staging_Ovary_Fallopian_Tube(iDxYear, sPrimarySite_V18, sHistology_V18, sBehavior_V18, sTNM_Edition_V18, ref sAJCC_ID_V21, ref sTNM_Edition_V21, mr);
                if (iResult2 == 1)
                {
                    m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V21;
                }
                if (iResult2 == 2)
                {
                    m_naaccrDataBuffer21[1001].DataValue = " ";
                    m_naaccrDataBuffer21[1002].DataValue = " ";
                    m_naaccrDataBuffer21[1003].DataValue = " ";
                    m_naaccrDataBuffer21[1004].DataValue = "99";
                    m_naaccrDataBuffer21[1011].DataValue = " ";
                    m_naaccrDataBuffer21[1012].DataValue = " ";
                    m_naaccrDataBuffer21[1013].DataValue = " ";
                    m_naaccrDataBuffer21[1014].DataValue = "99";
                    m_naaccrDataBuffer21[1021].DataValue = " ";
                    m_naaccrDataBuffer21[1022].DataValue = " ";
                    m_naaccrDataBuffer21[1023].DataValue = " ";
                    m_naaccrDataBuffer21[1024].DataValue = " ";
                    m_naaccrDataBuffer21[1031].DataValue = " ";
                    m_naaccrDataBuffer21[1032].DataValue = " ";
                    m_naaccrDataBuffer21[1033].DataValue = " ";
                    m_naaccrDataBuffer21[1034].DataValue = " ";
                    m_naaccrDataBuffer21[1035].DataValue = " ";
                    m_naaccrDataBuffer21[1036].DataValue = " ";
                    m_naaccrDataBuffer21[1060].DataValue = sTNM_Edition_V21;
                    m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V21;
                }
                //
                // EOD Primary Tumor - PLASMA CELL DISORDERS
                //
                s1_V21 = m_naaccrDataBuffer18[772].DataValue;
                s2_V21 = m_naaccrDataBuffer18[522].DataValue;
                // Example: schema 00822, item 772 "500" and histology 9734 write histology 9732,
                // and item 772 keeps its seeded value.
                bChanged = EOD_Primary_Tumor_Plasma_Cell_Disorders(m_naaccrDataBuffer18[3800].DataValue, m_naaccrDataBuffer18[522].DataValue,
                        m_naaccrDataBuffer18[772].DataValue, ref s1_V21, ref s2_V21, mr);
                if (bChanged)
                {
                    m_naaccrDataBuffer21[772].DataValue = s1_V21;
                    m_naaccrDataBuffer21[522].DataValue = s2_V21;
                }
                //
                // *** CHANGING EOD_Regional_Nodes V18(774) in V21 (774,3926)
                //
                s1_V21 = m_naaccrDataBuffer18[774].DataValue;
                s2_V21 = m_naaccrDataBuffer18[3926].DataValue;
                // When this rule fires it sets Schema Discriminator 1, item 3926, to "1", and item
                // 774 is written back unchanged.
                bChanged = EOD_Regional_Nodes_Cervical_Primary_Head(m_naaccrDataBuffer18[3800].DataValue, m_naaccrDataBuffer18[774].DataValue,
                    ref s1_V21, ref s2_V21, mr);
                if (bChanged)
                {
                    m_naaccrDataBuffer21[774].DataValue = s1_V21;
                    m_naaccrDataBuffer21[3926].DataValue = s2_V21;
                }
                // For schema 00671, nodes code 400 becomes 300 with a review entry and 500 becomes
                // 300 without one. The choroid rule that follows maps 500 to 300 for schema 00672.
                s1_V21 = m_naaccrDataBuffer18[774].DataValue;
                bChanged = EOD_Regional_Nodes_Melanoma_Iris(m_naaccrDataBuffer18[3800].DataValue, m_naaccrDataBuffer18[774].DataValue, ref s1_V21, mr);
                if (bChanged) m_naaccrDataBuffer21[774].DataValue = s1_V21;
                s1_V21 = m_naaccrDataBuffer18[774].DataValue;
                bChanged = EOD_Regional_Melanoma_Choroid_Ciliary_Body(m_naaccrDataBuffer18[3800].DataValue, m_naaccrDataBuffer18[774].DataValue, ref s1_V21);
                if (bChanged) m_naaccrDataBuffer21[774].DataValue = s1_V21;
                // For schema 00290, mets codes 20 and 30 are swapped.
                string EOD_Mets_V21 = m_naaccrDataBuffer18[776].DataValue;
                bChanged = EOD_Mets_NET_Stomach(m_naaccrDataBuffer18[3800].DataValue, m_naaccrDataBuffer18[776].DataValue, ref EOD_Mets_V21);
                if (bChanged) m_naaccrDataBuffer21[776].DataValue = EOD_Mets_V21;
                //
                // VisceralPleuralInvasion
                //
                string Visceral_Parietal_Invasion_V21 = m_naaccrDataBuffer18[3937].DataValue;
                // Only schema 00360 changes: codes 1 and 2 become 4, and code 3 becomes 5.
                bChanged = Visceral_Parietal_Pleural_Invasion_Lung(m_naaccrDataBuffer18[3800].DataValue,
                    m_naaccrDataBuffer18[3937].DataValue, ref Visceral_Parietal_Invasion_V21);
                if (bChanged) m_naaccrDataBuffer21[3937].DataValue = Visceral_Parietal_Invasion_V21;
                //
                // FIGO Stage Female Genital Schemas
                //
                string FigoStage_V21 = m_naaccrDataBuffer18[3836].DataValue;
                // Only the ten schemas listed in the rule are mapped. A code outside the rule's
                // table keeps its version 18 value.
                bChanged = FIGO_Stage_Female_Genital_Schemas(
                    m_naaccrDataBuffer18[3800].DataValue,
                    m_naaccrDataBuffer18[3836].DataValue,
                    ref FigoStage_V21);
                if (bChanged) m_naaccrDataBuffer21[3836].DataValue = FigoStage_V21;
                //
                // Residual Tumor Volume Post Cytoreduction
                //
                string Volume_Post_Cytoreduction_V21 = m_naaccrDataBuffer18[3921].DataValue;
                // Only schemas 00551, 00552 and 00553 are mapped. Unlisted codes keep their
                // version 18 value.
                bChanged = Residual_Tumor_Volume_Post_Cytoreduction(
                    m_naaccrDataBuffer18[3800].DataValue,
                    m_naaccrDataBuffer18[3921].DataValue,
                    ref Volume_Post_Cytoreduction_V21);
                if (bChanged) m_naaccrDataBuffer21[3921].DataValue = Volume_Post_Cytoreduction_V21;
                //
                // Grade Clinical, Pathologic, Post Therapy - Lacrimal Gland
                //
                string Grade_Clin_V21 = m_naaccrDataBuffer18[3843].DataValue;
                // The three grade items are written together whenever any one of them maps. The
                // others keep the values seeded here from version 18.
                string Grade_Path_V21 = m_naaccrDataBuffer18[3844].DataValue;
                string Grade_Post_V21 = m_naaccrDataBuffer18[3845].DataValue;
                bChanged = Grade_Clinical_Pathological_Post_Therapy_Lacrimal_Gland(
                    m_naaccrDataBuffer18[3800].DataValue,
                    m_naaccrDataBuffer18[3843].DataValue,
                    ref Grade_Clin_V21,
                    m_naaccrDataBuffer18[3844].DataValue,
                    ref Grade_Path_V21,
                    m_naaccrDataBuffer18[3845].DataValue,
                    ref Grade_Post_V21);
                if (bChanged)
                {
                    m_naaccrDataBuffer21[3843].DataValue = Grade_Clin_V21;
                    m_naaccrDataBuffer21[3844].DataValue = Grade_Path_V21;
                    m_naaccrDataBuffer21[3845].DataValue = Grade_Post_V21;
                }
                //
                // Grade Clinical, Pathologic, Post Therapy - Lymphoma Ocular Adnexa
                //
                Grade_Clin_V21 = m_naaccrDataBuffer18[3843].DataValue;
                // Seeded again from version 18, so the ocular adnexa rule starts from input
                // values. The two grade rules apply to different schemas.
                Grade_Path_V21 = m_naaccrDataBuffer18[3844].DataValue;
                Grade_Post_V21 = m_naaccrDataBuffer18[3845].DataValue;
                bChanged = Grade_Clinical_Pathological_Post_Therapy_Lymphoma_Ocular_Adnexa(
                    m_naaccrDataBuffer18[3800].DataValue,
                    m_naaccrDataBuffer18[3843].DataValue,
                    ref Grade_Clin_V21,
                    m_naaccrDataBuffer18[3844].DataValue,
                    ref Grade_Path_V21,
                    m_naaccrDataBuffer18[3845].DataValue,
                    ref Grade_Post_V21);
                if (bChanged)
                {
                    m_naaccrDataBuffer21[3843].DataValue = Grade_Clin_V21;
                    m_naaccrDataBuffer21[3844].DataValue = Grade_Path_V21;
                    m_naaccrDataBuffer21[3845].DataValue = Grade_Post_V21;
                }

                //
                // EOD Primary Tumor and Paget Disease of Breast - Behavior in Situ
                //
                sPrimarySite_V18 = m_naaccrDataBuffer18[400].DataValue;
                // Read again from version 18, because only the version 21 buffer has been changed
                // so far.
                sHistology_V18 = m_naaccrDataBuffer18[522].DataValue;
                sBehavior_V18 = m_naaccrDataBuffer18[523].DataValue;
                sTNM_Edition_V18 = m_naaccrDataBuffer18[1060].DataValue;
                string sAJCC_ID_V18 = m_naaccrDataBuffer18[995].DataValue;
                sTNM_Edition_V21 = "";
                // Reset so that the AJCC ID written in the "AJCC,TNM" case comes only from this
                // rule.
                sAJCC_ID_V21 = "";
                string sMessage = TNM_Edition_AJCC_Staging_Paget_Disease_Breast_Behavior_In_Situ(iDxYear,sPrimarySite_V18, sHistology_V18, sBehavior_V18, sAJCC_ID_V18, sTNM_Edition_V18, ref sAJCC_ID_V21, ref sTNM_Edition_V21, mr);
                // "AJCC" alone writes only item 995. Any result containing "TNM", which is either
                // "AJCC,TNM" or ",TNM", runs the reset below.
                if (sMessage == "AJCC")
                {
                    m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V21;
                }
                if (sMessage.IndexOf("TNM") > -1)
                {
                    m_naaccrDataBuffer21[1001].DataValue = " ";
                    m_naaccrDataBuffer21[1002].DataValue = " ";
                    m_naaccrDataBuffer21[1003].DataValue = " ";
                    m_naaccrDataBuffer21[1004].DataValue = "99";
                    m_naaccrDataBuffer21[1011].DataValue = " ";
                    m_naaccrDataBuffer21[1012].DataValue = " ";
                    m_naaccrDataBuffer21[1013].DataValue = " ";
                    m_naaccrDataBuffer21[1014].DataValue = "99";
                    m_naaccrDataBuffer21[1021].DataValue = " ";
                    m_naaccrDataBuffer21[1022].DataValue = " ";
                    m_naaccrDataBuffer21[1023].DataValue = " ";
                    m_naaccrDataBuffer21[1024].DataValue = " ";
                    m_naaccrDataBuffer21[1031].DataValue = " ";
                    m_naaccrDataBuffer21[1032].DataValue = " ";
                    m_naaccrDataBuffer21[1033].DataValue = " ";
                    m_naaccrDataBuffer21[1034].DataValue = " ";
                    m_naaccrDataBuffer21[1035].DataValue = " ";
                    m_naaccrDataBuffer21[1036].DataValue = " ";
                    m_naaccrDataBuffer21[1060].DataValue = sTNM_Edition_V21;
                    // The AJCC ID is written only when the rule set it. For the "TNM" case,
                    // sAJCC_ID_V21 is the empty string set above.
                    if (sMessage == "AJCC,TNM") m_naaccrDataBuffer21[995].DataValue = sAJCC_ID_V21;
                }
                //
                // Versions
                //
                string sV_V21_2117 = "";
                string sV_V21_2118 = "";
                string sV_V21_2156 = "";
                string sV_V21_2157 = "";
                string sV_V21_2158 = "";
                string sV_V21_2159 = "";
                // This repeats the outer year test. SetVersions fills values only for 2018 to
                // 2020, so later years write empty strings to all six items.
                if (iDxYear >= 2018)
                {
                    SetVersions(iDxYear, ref sV_V21_2117, ref sV_V21_2118, ref sV_V21_2156, ref sV_V21_2157, ref sV_V21_2158, ref sV_V21_2159);
                    m_naaccrDataBuffer21[2117].DataValue = sV_V21_2117;
                    m_naaccrDataBuffer21[2118].DataValue = sV_V21_2118;
                    m_naaccrDataBuffer21[2156].DataValue = sV_V21_2156;
                    m_naaccrDataBuffer21[2157].DataValue = sV_V21_2157;
                    m_naaccrDataBuffer21[2158].DataValue = sV_V21_2158;
                    m_naaccrDataBuffer21[2159].DataValue = sV_V21_2159;
                }
            }
            //
            // Phase1_Radiation_Treatment_Modality
            //
            string sModality_V21 = m_naaccrDataBuffer18[1506].DataValue;
            // Runs for every record, whatever the diagnosis year.
            bChanged = Phase1_Radiation_Treatment_Modality(
                m_naaccrDataBuffer18[1506].DataValue,
                ref sModality_V21,
                m_naaccrDataBuffer18[1430].DataValue);
            if (bChanged) m_naaccrDataBuffer21[1506].DataValue = sModality_V21;

            // The shared buffer itself is returned, and the next call refills it.
            return m_naaccrDataBuffer21;
        }


        /// <summary>
        /// Returns true and sets the discriminator to "8" only for schema 00421, sites C473, C475,
        /// C493, C494 or C495, and a diagnosis year from 2018 to 2020. It parses the year from the
        /// date itself. A null date skips the test, and a non-numeric year counts as 1900, which
        /// never matches.
        /// </summary>
        private bool Schema_Discriminator_2_Soft_Tissue_Abdomen_Thoracic_A(string sSchemaID, string sPSite, string sDxDate, string sSchemaDiscriminator2_V18, ref string sSchemaDiscriminator2_V21)
        {
            bool bReturn = false;
            int iDxYear = 0;
            if (sDxDate == null)
            {
                iDxYear = 1900;
            }
            else
            {
                string sDx = sDxDate.Substring(0, 4);
                int iDx;
                bool b4 = int.TryParse(sDx, out iDx);
                if (b4)
                {
                    iDxYear = Convert.ToInt32(sDx);
                }
                else iDxYear = 1900;
                if (sSchemaID == "00421" && (
                        sPSite == "C473" || sPSite == "C475" || sPSite == "C493" || sPSite == "C494" || sPSite == "C495")
                       && (iDxYear >= 2018 && iDxYear <= 2020))
                {
                    sSchemaDiscriminator2_V21 = "8";
                    bReturn = true;
                }
            }
            return bReturn;
        }
        /// <summary>
        /// EOD Primary Tumor - Oral Cavity, Head and Neck
        /// </summary>
        private bool EOD_Primary_Tumor_and_Oral_Cavity_Head_and_Neck(string sEODPrimaryTumor_V18, string sSchemaID, string sPSite, ref string sEODPrimaryTumor_V21, ref string sPrimarySite_V21, ManualReviewItems mr)
        {
            // Only schemas in the oral cavity group with item 772 "800" match. The site becomes
            // C760, the EOD output stays as seeded, and review entry 2.2 is added. Example: schema
            // 00118 with "800" matches, while "700" does not.
            bool bReturn = false;
            string sOralCavity = "00112 00118 00119 00121 00122 00128";
            if (IsInGroup(sOralCavity, sSchemaID) && sEODPrimaryTumor_V18 == "800")
            {
                sPrimarySite_V21 = "C760";
                mr.sTitle = "EOD Primary Tumor[772] and Oral Cavity, Head and Neck";
                mr.sDescription = "Primary Site Converted to C760; Review Primary Site and all staging data items";
                mr.sSectionNumber = "2.2";
                m_lstManReview.Add(mr);
                bReturn = true;
            }
            return bReturn;
        }
        /// <summary>
        /// Flags schema 00190 with item 772 "050" for review 2.3. It returns true but changes no
        /// value.
        /// </summary>
        private bool EOD_Primary_Tumor_Appendix(string sSchemaID, string sEODPrimaryTumor_V18, ref string sEODPrimaryTumor_V21, ManualReviewItems mr)
        {
            bool bReturn = false;
            if (sSchemaID == "00190" && sEODPrimaryTumor_V18 == "050")
            {
                mr.sTitle = "EOD Primary Tumor [772] and Appendix";
                mr.sDescription = "If Schema ID [3800] = 00190 (Appendix) and EOD Primary Tumor is 050, Review Behavior and EOD Primary Tumor since code 050 removed from EOD Primary Tumor for Appendix";
                mr.sSectionNumber = "2.3";
                m_lstManReview.Add(mr);
                bReturn = true;
            }
            return bReturn;
        }
        /// <summary>
        /// The only change is 600 to 750 for schema 00382. No review entry is added.
        /// </summary>
        private bool EOD_Primary_Tumor_Bone_Spine(string sSchemaID, string sEODPrimaryTumor_V18, ref string sEODPrimaryTumor_V21)
        {
            bool bReturn = false;
            if (sSchemaID == "00382" && sEODPrimaryTumor_V18 == "600")
            {
                sEODPrimaryTumor_V21 = "750";
                bReturn = true;
            }
            return bReturn;
        }
        /// <summary>
        /// Matches on schema, histology and behavior only. The caller has already required item 772
        /// to be non-blank.
        /// </summary>
        private bool EOD_Primary_Tumor_Corpus_Carcinoma_Carcinosarcoma_A(string sSchemaID, string sHistology, string sBehavior, ref string sAJCC_ID_V21, ManualReviewItems mr)
        {
            bool bReturn = false;
            if (sSchemaID == "00530" && sHistology == "8380" && sBehavior == "2")
            {
                mr.sTitle = "EOD Primary Tumor [772] and Corpus Carcinoma and Carcinosarcoma";
                mr.sDescription = "If Schema ID [3800] = 00530 (Corpus Carcinoma and Carcinosarcoma) and Histology ICDO3 [522] = 8380 and Behavior ICDO3 [523] = 2, review EOD Primary Tumor (Codes 050, 070 and 080 added)";
                mr.sSectionNumber = "2.5A";
                m_lstManReview.Add(mr);
                sAJCC_ID_V21 = "53";
                bReturn = true;
            }
            return bReturn;
        }
        private int EOD_Primary_Tumor_Corpus_Carcinoma_Carcinosarcoma_B(
            int iDxYear, 
            string sPrimarySite, 
            string sHistology, 
            string sBehavior,
            string sTNM_Edition_V18, 
            ref string sAJCC_ID_V21, 
            ref string sTNM_Edition_V21, 
            ManualReviewItems mr)
        {
            int iReturn = 0;
            if (iDxYear >= 2018 && iDxYear <= 2020)
            {
                // The site is parsed by GetIntegerPrimarySite. Example: "C559" gives 559 and
                // matches, while "C550" gives 550 and does not.
                int iPrimarySite = GetIntegerPrimarySite(sPrimarySite);
                if ((iPrimarySite >= 540 && iPrimarySite <= 549 || iPrimarySite == 559)
                    && sHistology == "8380" && sBehavior == "2")
                {
                    sAJCC_ID_V21 = "53";
                    iReturn = 1;
                    //
                    // Manual Review
                    //
                    if (sTNM_Edition_V18.Trim() != "")
                    {
                        // A blank TNM edition keeps the result at 1, with no review entry and no
                        // edition.
                        mr.sTitle = "TNM Edition, AJCC Staging and Corpus Carcinoma and Carcinosarcoma";
                        mr.sDescription = "If Primary Site [400] = C540-C549, C559 and Histology ICDO3 [522] = 8380 and Behavior ICDO3 [523] = 2, AJCC ID converted from XX to 53 and now stageable; OPTIONAL review of TNM for those collecting/requiring AJCC TNM 8th Ed. (related to EOD Primary Tumor [772] and Corpus Carcinoma and Carcinosarcoma above)";
                        mr.sSectionNumber = "5.00";
                        m_lstManReview.Add(mr);
                        sTNM_Edition_V21 = "08";
                        iReturn = 2;
                    }
                }
            }
            return iReturn;
        }
        /// <summary>
        /// Returns true only for schema 00551 with histology 8441 and behavior 2. It adds no review
        /// entry.
        /// </summary>
        private bool EOD_Primary_Tumor_Ovary(string sSchemaID, string sHistology, string sBehavior, ref string AJCC_ID_V21, ref string sEODPrimaryTumor_V21)
        {
            bool bReturn = false;
            if (sSchemaID == "00551" && sHistology == "8441" && sBehavior == "2")
            {
                sEODPrimaryTumor_V21 = "050";
                AJCC_ID_V21 = "55";
                bReturn = true;
            }
            return bReturn;
        }
        private bool EOD_Primary_Tumor_Fallopian_Tubes(string sSchemaID, string sHistology, string sBehavior, string sEODPrimaryTumor, ref string sAJCC_ID_V21, ManualReviewItems mr)
        {
            bool bReturn = false;
            if (sSchemaID == "00553" && sHistology == "8441" && sBehavior == "2" && sEODPrimaryTumor.Trim() != "")
            {
                mr.sTitle = "EOD Primary Tumor [772] and Fallopian Tube A";
                mr.sDescription = "If Schema ID [3800] = 00553 (Fallopian Tube) and Histology ICDO3 [522] = 8441 and Behavior ICDO3 [523] = 2, review EOD Primary Tumor (Codes 050, 070 and 080 added)";
                mr.sSectionNumber = "2.7A";
                m_lstManReview.Add(mr);
                bReturn = true;
            }
            // This check is independent of the one above. A schema 00553 record with item 772
            // "200" gets a 2.7B entry, and gets both entries when both checks match. This check
            // leaves the return value unchanged.
            if (sSchemaID == "00553" && sEODPrimaryTumor == "200")
            {
                mr.sTitle = "EOD Primary Tumor [772] and Fallopian Tube B";
                mr.sDescription = "If Schema ID [3800] = 00553 (Fallopian Tube) and EOD Primary Tumor = 200, review EOD Primary Tumor and Primary Site ";
                mr.sSectionNumber = "2.7B";
                m_lstManReview.Add(mr);
            }
            return bReturn;
        }
        private int TNM_Edition_AJCC_Staging_Ovary_Fallopian_Tube(
            int iDxYear, 
            string sPrimarySite, 
            string sHistology, 
            string sBehavior,
            string sTNM_Edition_V18, 
            ref string sAJCC_ID_V21, 
            ref string sTNM_Edition_V21, 
            ManualReviewItems mr)
        {
            int iReturn = 0;
            if (iDxYear >= 2018 && iDxYear <= 2020)
            {
                // Same structure as corpus rule B. Example: "C570" gives 570 and matches, while
                // "C480" gives 480 and does not.
                int iPrimarySite = GetIntegerPrimarySite(sPrimarySite);
                // C569, C570 and C481-C488, as the review description says.
                if ((iPrimarySite == 569 || iPrimarySite == 570 || (iPrimarySite >= 481 && iPrimarySite <= 488))
                    && sHistology == "8441" && sBehavior == "2")
                {
                    sAJCC_ID_V21 = "55";
                    iReturn = 1;
                    //
                    // Manual Review
                    //
                    if (sTNM_Edition_V18.Trim() != "")
                    {
                        mr.sTitle = "TNM Edition, AJCC Staging and Ovary and Fallopian Tube";
                        mr.sDescription = "If Primary Site [400] = C569, C570, C481-C488 and Histology ICDO3 [522] = 8441 and Behavior ICDO3 [523] = 2, AJCC ID converted from XX to 55 and now stageable; OPTIONAL review of TNM for those collecting/requiring AJCC TNM 8th Ed.  (related to EOD Primary Tumor [772] and Fallopian Tube A above)";
                        mr.sSectionNumber = "6.0";
                        m_lstManReview.Add(mr);
                        sTNM_Edition_V21 = "08";
                        iReturn = 2;
                    }
                }
            }
            return iReturn;
        }
        /// <summary>
        /// Only the histology changes, to 9732. The EOD output is left as the caller seeded it.
        /// </summary>
        private bool EOD_Primary_Tumor_Plasma_Cell_Disorders(string sSchemaID, string sHistology_V18, string sEODPrimaryTumor, ref string sEODPrimaryTumor_V21, ref string sHistology_V21, ManualReviewItems mr)
        {
            bool bReturn = false;
            if (sSchemaID == "00822" && sEODPrimaryTumor == "500" &&
                (sHistology_V18 == "9731" || sHistology_V18 == "9734"))
            {
                mr.sTitle = "EOD Primary Tumor [772] and Plasma Cell Disorders";
                mr.sDescription = "If Schema ID [3800] = 00822 (Plasma Cell Disorders) and EOD Primary Tumor [772] = 500 and Histology ICDO3 [522] = 9731 or 9734, Histology ICDO3 converted to 9732; Review EOD Primary Tumor, EOD Regional Nodes, Histology, and appropriate SSDIs";
                mr.sSectionNumber = "2.9";
                m_lstManReview.Add(mr);
                sHistology_V21 = "9732";
                bReturn = true;
            }
            return bReturn;
        }
        /// <summary>
        /// The second ref output is the caller's item 3926. The nodes output is never changed here.
        /// </summary>
        private bool EOD_Regional_Nodes_Cervical_Primary_Head(
            string sSchemaID, 
            string sEODRegionalNodes_V18, 
            ref string sEODRegionalNodes_21, 
            ref string sSchemaDiscriminator1_V21, 
            ManualReviewItems mr)
        {
            bool bReturn = false;
            if (sSchemaID == "00060" && sEODRegionalNodes_V18 == "000")
            {
                mr.sTitle = "EOD Regional Nodes [774] and Cervical Lymph Nodes, Unknown Primary of Head and Neck ";
                mr.sDescription = "If Schema ID [3800] is 00060 (Cervical Lymph Nodes, Unknown Primary of Head and Neck) and EOD Regional Nodes = 000, Schema Discriminator 1 is converted to 1; Review Primary Site and all staging data items ";
                mr.sSectionNumber = "2.A";
                m_lstManReview.Add(mr);
                sSchemaDiscriminator1_V21 = "1";
                bReturn = true;
            }
            return bReturn;
        }
        /// <summary>
        /// EOD Regional Nodes = 400 and Schema ID = Melanoma, Iris
        /// </summary>
        private bool EOD_Regional_Nodes_Melanoma_Iris(string sSchemaID, string sEODRegionalNodes_V18, ref string sEODRegional_V21, ManualReviewItems mr)
        {
            // The 400 and 500 tests cannot both match one value, so at most one assignment runs.
            bool bReturn = false;
            if (sSchemaID == "00671" && sEODRegionalNodes_V18 == "400")
            {
                mr.sTitle = "EOD Regional Nodes [774] and Melanoma Iris";
                mr.sDescription = "If Schema ID [3800] = 00671 (Melanoma Iris) and EOD Regional Nodes is 400, convert EOD Regional Nodes to 300, review since discrete tumor deposits does not typically apply to Melanoma Iris";
                mr.sSectionNumber = "2.B";
                m_lstManReview.Add(mr);
                sEODRegional_V21 = "300";
                bReturn = true;
            }
            if (sSchemaID == "00671" && sEODRegionalNodes_V18 == "500")
            {
                sEODRegional_V21 = "300";
                bReturn = true;
            }
            return bReturn;
        }
        /// <summary>
        /// Applies to schema 00672 only and adds no review entry.
        /// </summary>
        private bool EOD_Regional_Melanoma_Choroid_Ciliary_Body(string sSchemaID, string sEODRegionalNodes_V18, ref string sEODRegionalNodes_V21)
        {
            bool bReturn = false;
            if (sSchemaID == "00672" && sEODRegionalNodes_V18 == "500")
            {
                sEODRegionalNodes_V21 = "300";
                bReturn = true;
            }

            return bReturn;
        }
        /// <summary>
        /// Both tests read the version 18 value, so the swap does not undo itself. Example: "20"
        /// gives "30", and the second test, still seeing "20", does nothing.
        /// </summary>
        private bool EOD_Mets_NET_Stomach(string sSchemaID, string sEODMets_V18, ref string sEODMets_V21)
        {
            bool bReturn = false;
            if (sSchemaID == "00290" && sEODMets_V18 == "20")
            {
                sEODMets_V21 = "30";
                bReturn = true;
            }
            if (sSchemaID == "00290" && sEODMets_V18 == "30")
            {
                sEODMets_V21 = "20";
                bReturn = true;
            }
            return bReturn;
        }
        /// <summary>
        /// Other codes, and every code of other schemas, return false and leave the output as
        /// seeded.
        /// </summary>
        private bool Visceral_Parietal_Pleural_Invasion_Lung(string sSchemaID, string sVisceral_Parietal_V18, ref string sVisceral_Parietal_V21)
        {
            bool bReturn = false;
            if (sSchemaID == "00360")
            {
                if (sVisceral_Parietal_V18 == "1" || sVisceral_Parietal_V18 == "2")
                {
                    sVisceral_Parietal_V21 = "4";
                    bReturn = true;
                }
                if (sVisceral_Parietal_V18 == "3")
                {
                    sVisceral_Parietal_V21 = "5";
                    bReturn = true;
                }
            }
            return bReturn;
        }
        /// <summary>
        /// The table is rebuilt on every call. Example: "21" maps to "2A" and "33" to "3A11". A
        /// code missing from the table, such as a blank, returns false.
        /// </summary>
        private bool FIGO_Stage_Female_Genital_Schemas(string sSchemaID, string sFigoStage_V18, ref string sFigoStage_V21)
        {
            bool bReturn = false;
            string sSchemaFigo = "00500 00510 00520 00530 00541 00542 00551 00552 00553 00560";
            bool b = IsInGroup(sSchemaFigo, sSchemaID);
            if (b)
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("01", "1");
                dictionary.Add("02", "1A");
                dictionary.Add("03", "1A1");
                dictionary.Add("04", "1A2");
                dictionary.Add("05", "1B");
                dictionary.Add("06", "1B1");
                dictionary.Add("07", "1B2");
                dictionary.Add("08", "1C");
                dictionary.Add("09", "1C1");
                dictionary.Add("10", "1C2");
                dictionary.Add("11", "1C3");
                dictionary.Add("20", "2");
                dictionary.Add("21", "2A");
                dictionary.Add("22", "2A1");
                dictionary.Add("23", "2A2");
                dictionary.Add("24", "2B");
                dictionary.Add("30", "3");
                dictionary.Add("31", "3A");
                dictionary.Add("32", "3A1");
                dictionary.Add("33", "3A11");
                dictionary.Add("34", "3A12");
                dictionary.Add("35", "3A2");
                dictionary.Add("36", "3B");
                dictionary.Add("37", "3C");
                dictionary.Add("38", "3C1");
                dictionary.Add("39", "3C2");
                dictionary.Add("40", "4");
                dictionary.Add("41", "4A");
                dictionary.Add("42", "4B");
                if (dictionary.ContainsKey(sFigoStage_V18))
                {
                    sFigoStage_V21 = dictionary[sFigoStage_V18];
                    bReturn = true;
                }
            }
            return bReturn;
        }
        /// <summary>
        /// Pairs of codes collapse: 10 or 20 to 50, 30 or 40 to 60, 90 or 91 to 70, and 92 or 93 to
        /// 80. Any other code returns false.
        /// </summary>
        private bool Residual_Tumor_Volume_Post_Cytoreduction(
            string sSchemaID,
            string Volume_Post_Cytoreduction_V18,
            ref string Volume_Post_Cytoreduction_V21)
        {
            bool bReturn = false;
            if (sSchemaID == "00551" || sSchemaID == "00552" || sSchemaID == "00553")
            {
                if (Volume_Post_Cytoreduction_V18 == "10" || Volume_Post_Cytoreduction_V18 == "20")
                {
                    Volume_Post_Cytoreduction_V21 = "50";
                    bReturn = true;
                }
                if (Volume_Post_Cytoreduction_V18 == "30" || Volume_Post_Cytoreduction_V18 == "40")
                {
                    Volume_Post_Cytoreduction_V21 = "60";
                    bReturn = true;
                }
                if (Volume_Post_Cytoreduction_V18 == "90" || Volume_Post_Cytoreduction_V18 == "91")
                {
                    Volume_Post_Cytoreduction_V21 = "70";
                    bReturn = true;
                }
                if (Volume_Post_Cytoreduction_V18 == "92" || Volume_Post_Cytoreduction_V18 == "93")
                {
                    Volume_Post_Cytoreduction_V21 = "80";
                    bReturn = true;
                }
            }
            return bReturn;
        }
        /// <summary>
        /// Schema 00690 only. Each of the three grades is mapped on its own through A to D, which
        /// become 1 to 4, without regard to case, so "b" gives "2". A grade outside the table keeps
        /// its seeded value while the others change.
        /// </summary>
        private bool Grade_Clinical_Pathological_Post_Therapy_Lacrimal_Gland(
            string sSchemaID, 
            string sGrade_Clin_V18, 
            ref string sGrade_Clin_V21, 
            string sGrade_Path_V18, 
            ref string sGrade_Path_V21, 
            string sGrade_Post_V18, 
            ref string sGrade_Post_V21
            )
        {
            bool bReturn = false;
            if (sSchemaID == "00690")
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("A", "1");
                dictionary.Add("B", "2");
                dictionary.Add("C", "3");
                dictionary.Add("D", "4");
                if (dictionary.ContainsKey(sGrade_Clin_V18.ToUpper()))
                {
                    sGrade_Clin_V21 = dictionary[sGrade_Clin_V18.ToUpper()];
                    bReturn = true;
                }
                if (dictionary.ContainsKey(sGrade_Path_V18.ToUpper()))
                {
                    sGrade_Path_V21 = dictionary[sGrade_Path_V18.ToUpper()];
                    bReturn = true;
                }
                if (dictionary.ContainsKey(sGrade_Post_V18.ToUpper()))
                {
                    sGrade_Post_V21 = dictionary[sGrade_Post_V18.ToUpper()];
                    bReturn = true;
                }
            }
            return bReturn;
        }
        /// <summary>
        /// Schema 00710 only: 4 becomes 3, 5 becomes 4, and L or l becomes 9. Each grade is looked
        /// up from its version 18 value, so a clinical "5" becomes "4" and is not mapped again to
        /// "3".
        /// </summary>
        private bool Grade_Clinical_Pathological_Post_Therapy_Lymphoma_Ocular_Adnexa(
            string sSchemaID,
            string sGrade_Clin_V18,
            ref string sGrade_Clin_V21,
            string sGrade_Path_V18,
            ref string sGrade_Path_V21,
            string sGrade_Post_V18,
            ref string sGrade_Post_V21
            )
        {
            bool bReturn = false;
            if (sSchemaID == "00710")
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("4", "3");
                dictionary.Add("5", "4");
                dictionary.Add("L", "9");
                if (dictionary.ContainsKey(sGrade_Clin_V18.ToUpper()))
                {
                    sGrade_Clin_V21 = dictionary[sGrade_Clin_V18.ToUpper()];
                    bReturn = true;
                }
                if (dictionary.ContainsKey(sGrade_Path_V18.ToUpper()))
                {
                    sGrade_Path_V21 = dictionary[sGrade_Path_V18.ToUpper()];
                    bReturn = true;
                }
                if (dictionary.ContainsKey(sGrade_Post_V18.ToUpper()))
                {
                    sGrade_Post_V21 = dictionary[sGrade_Post_V18.ToUpper()];
                    bReturn = true;
                }
            }
            return bReturn;
        }
        /// <summary>
        /// Returns an empty string when nothing applies, "AJCC" when the version 18 AJCC ID is XX,
        /// ",TNM" when only a TNM edition is present, and "AJCC,TNM" for both. A match needs a year
        /// from 2018 to 2020, site C500 to C509, histology 8540 or 8543, and behavior 2.
        /// </summary>
        private string TNM_Edition_AJCC_Staging_Paget_Disease_Breast_Behavior_In_Situ(
            int iDxYear,
            string sPrimarySite_V18,
            string sHistology_V18,
            string sBehavior_V18,
            string sAJCC_ID_V18,
            string sTNM_Edition_V18,
            ref string sAJCC_ID_V21,
            ref string sTNM_Edition_V21,
            ManualReviewItems mr
            )
        {
            string sReturn = "";
            // Example: "C504" gives 504, which is inside 500 to 509.
            int iPrimarySite = GetIntegerPrimarySite(sPrimarySite_V18);
            if (iDxYear >= 2018 && iDxYear <= 2020 && iPrimarySite >= 500 && iPrimarySite <= 509 && (sHistology_V18 == "8540" || sHistology_V18 == "8543")
                && sBehavior_V18 == "2")
            {
                // The value is trimmed before the comparison, so "XX" with trailing spaces also
                // counts.
                if (sAJCC_ID_V18.Trim() == "XX")
                {
                    sAJCC_ID_V21 = "48.1";
                    sReturn = "AJCC";
                }
                //
                // Manual Review
                //
                if (sTNM_Edition_V18.Trim() != "")
                {
                    // This review entry depends on the TNM edition alone, not on the AJCC ID test
                    // above.
                    mr.sTitle = "TNM Edition, AJCC Staging and Paget Disease of Breast, Behavior In Situ";
                    mr.sDescription = "If Primary Site [400] = C500-C509 and Histology ICDO3 [522] = 8540 or 8543 and Behavior ICDO3 [523] = 2, AJCC ID converted from XX to 48.1 and now stageable; OPTIONAL review of TNM for those collecting/requiring AJCC TNM 8th Ed. ";
                    mr.sSectionNumber = "7.0";
                    m_lstManReview.Add(mr);
                    sTNM_Edition_V21 = "08";
                    sReturn += ",TNM";
                }
            }
            return sReturn;
        }
        /// <summary>
        /// Each output is set only for years from 2018 to 2020. For other years all six stay as
        /// passed and false is returned, and the caller does not read the return value.
        /// </summary>
        private bool SetVersions(int iDxYear, ref string s2117, ref string s2118, ref string s2156, ref string s2157, ref string s2158, ref string s2159)
        {
            bool bReturn = false;
            if (iDxYear >= 2018 && iDxYear <= 2020)
            {
                s2117 = "2.0";
                bReturn = true;
            }
            if (iDxYear >= 2018 && iDxYear <= 2020)
            {
                s2118 = "1.99";
                bReturn = true;
            }
            if (iDxYear >= 2018 && iDxYear <= 2020)
            {
                s2156 = "09.00.00";
                bReturn = true;
            }
            if (iDxYear >= 2018 && iDxYear <= 2020)
            {
                s2157 = "08.XX.XX";
                bReturn = true;
            }
            if (iDxYear >= 2018 && iDxYear <= 2020)
            {
                s2158 = "09.00.00.0000";
                bReturn = true;
            }
            if (iDxYear >= 2018 && iDxYear <= 2020)
            {
                s2159 = "08.XX.XX.XXXX";
                bReturn = true;
            }
            return bReturn;
        }
        /// <summary>
        /// Code 99 becomes 98 only when item 1430 is "0". Any other pairing returns false.
        /// </summary>
        private bool Phase1_Radiation_Treatment_Modality(string PhaseI_Radiation_Treatment_Modality_V18, ref string PhaseI_Radiation_Treatment_Modality_V21,
            string Reason_For_No_Radiation)
        {
            bool bReturn = false;
            if (PhaseI_Radiation_Treatment_Modality_V18 == "99" && Reason_For_No_Radiation == "0")
            {
                PhaseI_Radiation_Treatment_Modality_V21 = "98";
                bReturn = true;
            }
            return bReturn;
        }
        /// <summary>
        /// Returns true if the item number specified is in the item group specified. Item group is passed
        /// as a string of item numbers. Ex.) "00750 00760 02180"
        /// </summary>
        private bool IsInGroup(string sGroup, string sComparator)
        {
            // Tokens are split on single spaces and compared whole and case-sensitively. Example:
            // "00118" is found in "00112 00118", while "0011" is not.
            string[] arrGroups = sGroup.Split(' ');
            bool bInGroup = false;
            foreach (var item in arrGroups)
            {
                if (sComparator == item)
                {
                    bInGroup = true;
                    break;
                }
            }
            return bInGroup;
        }
        /// <summary>
        /// Drops the first character and parses the next three, so "C541" gives 541. A non-numeric
        /// remainder gives 0, which matches none of the site ranges used above, and a value shorter
        /// than four characters throws.
        /// </summary>
        private int GetIntegerPrimarySite(string sPrimarySite)
        {
            string sPSite = sPrimarySite.Substring(1, 3);
            int iPSite;
            int iPS = 0;
            bool b = int.TryParse(sPSite, out iPSite);
            if (b)
            {
                iPS = Convert.ToInt32(sPSite);
            }
            return iPS;
        }
    }

}
