/*
 * Drives a native edits engine for one loaded metafile, and also writes to the metafile's SQLite
 * tables directly. Initialize must run first, because it fills MetafileIndex and every engine call
 * passes that index. Engine results come back through callbacks. A callback-based method builds a
 * delegate, keeps it alive with a GCHandle and passes its function pointer to APIWrapper. The
 * private handlers then fill shared fields such as currenttable, currentrow, columns, tables,
 * PKeys, EditErrors and the summary dictionary, and the method returns them. Because those fields
 * are shared, several of these methods hold lock(this) while the engine runs. AddLayout works
 * apart from the engine: it writes a layout and its field start positions straight into the
 * metafile through sql_con.
 */
namespace RegistryPlus.Edits
{
    using EDITS50Wrapper;
    using RegistryPlus.NAACCRLayout;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Holds one engine session: the metafile index, the SQLite connection used by AddLayout, and
    /// the scratch state the callback handlers write into during each call.
    /// </summary>
    public class EditsEngine
    {
        #region Member Variables

        /// <summary>
        /// Our index to the engine
        /// </summary>
        public int MetafileIndex = 0;

        /// <summary>
        /// Database Connection
        /// </summary>
        private SQLiteConnection sql_con;

        /// <summary>
        /// Columns returned from GetTableStructure
        /// </summary>
        List<TableColumn> columns = new List<TableColumn>();

        /// <summary>
        /// The table used internally by GetCursorData
        /// </summary>
        System.Data.DataTable currenttable = null;

        /// <summary>
        /// The row used internally by GetCursorData
        /// </summary>
        System.Data.DataRow currentrow = null;

        /// <summary>
        /// Internal object used by GetTableStructure
        /// </summary>
        TableHelper structure = new TableHelper();

        /// <summary>
        /// Table names
        /// </summary>
        List<string> tables = new List<string>();

        /// <summary>
        /// Primary keys of the records
        /// </summary>
        List<int> PKeys = new List<int>();

        /// <summary>
        /// The last error built by MyEditResults, which also appends it to EditErrors.
        /// </summary>
        EditError currentError = null;

        /// <summary>
        /// Internal list of error messages
        /// </summary>
        List<EditError> EditErrors = null;

        /// <summary>
        /// Internal list of error fields
        /// </summary>
        List<ErrorField> ErrorFields = null;

        /// <summary>
        /// Per-edit counts keyed by edit name, filled by RunEditsSummaryHandler. Nothing here
        /// clears it, so Dictionary.Add throws when an edit name already present is reported again,
        /// for example by a second summary over the same edits.
        /// </summary>
        private Dictionary<string, ErrorCount> m_dctEditName_vs_ErrorCount = new Dictionary<string, ErrorCount>();

        /// <summary>
        /// Holds one edit's totals from the summary callback: error and warning counts, each by
        /// record and by message, plus skips.
        /// </summary>
        public class ErrorCount
        {
            public int iErrorRecords { get; set; }
            public int iErrorMessages { get; set; }
            public int iWarningRecords { get; set; }
            public int iWarningMessages { get; set; }
            public int iSkips { get; set; }
        }

        //Some flags
        private int IncludeEditsWithZeroCountsInSummary = 0;



        #endregion

        #region Properties

        public Dictionary<int, NAACCRDictionaryItem> NAACCRDictionary { get; set; }
        public List<Editset> Editsets { get; set; }
        /// <summary>
        /// When this is not null, RunEditset passes its ExecuteOption to the engine in place of the
        /// ExecuteOption argument.
        /// </summary>
        public Editset CurrentEditset { get; set; }

        /// <summary>
        /// Exposes the dictionary RunEditsSummaryHandler fills. Assigning a new dictionary here
        /// gives later summary runs an empty one, because the handler writes to the backing field.
        /// </summary>
        public Dictionary<string, ErrorCount> dctEditName_vs_ErrorCount
        {
            get
            {
                return m_dctEditName_vs_ErrorCount;
            }
            set
            {
                m_dctEditName_vs_ErrorCount = value;
            }
        }


        #endregion

        #region API Methods

        /// <summary>
        /// Initializes the engine, loading a metafile, and finding a Metafile Index
        /// </summary>
        /// <param name="FileName">Metafile Name, usually XXXXX.smf</param>
        public int Initialize(string FileName, ref int Version, StringBuilder ErrBuffer)
        {
            //Initialize the engine
            int ret = APIWrapper.Edit_Initialize(ref this.MetafileIndex, FileName, ErrBuffer, 500, ref Version);
            // An index of -1 with text in the caller's buffer means the metafile was not opened,
            // and that text becomes the exception message.
            if (this.MetafileIndex == -1 & ErrBuffer.ToString() != "")
            {
                throw new Exception(ErrBuffer.ToString());
            }

            // Any other nonzero result throws with the engine's own error list, so this method
            // only ever returns 0.
            if (ret != 0)
            {
                string sErrors = Common.GetEngineErrors(MetafileIndex);
                throw new Exception(sErrors);
            }

            return ret;
        }

        /// <summary>
        /// Same start-up as the overload above, but the version is discarded. Failures are reported
        /// only from the engine's error list, never from the buffer text.
        /// </summary>
        public void Initialize(string FileName)
        {
            //Initialize the engine
            int ret = -1;
            int version = 0;
            // Prefilled with 1000 spaces so the buffer already has room when it is marshalled to
            // the engine.
            StringBuilder errBuffer = new StringBuilder(new string(' ', 1000));


            ret = APIWrapper.Edit_Initialize(ref this.MetafileIndex, FileName, errBuffer, 500, ref version);
                        
            if (ret != 0)
            {
                string sErrors = Common.GetEngineErrors(MetafileIndex);
                throw new Exception(sErrors);
            }

        }

        /// <summary>
        /// This is a utility function that adds a Registry Plus Layout to a metafile
        /// </summary>
        /// <param name="FileName">The metafile, XXXX.smf</param>
        /// <param name="Layout">The layout, such as "Layout20"</param>
        public void AddLayout(string FileName, string Layout, XMLExchangePlus.NAACCRDictionary dictionary)
        {
            // ret is reused for each field below to hold its start position, with -1 meaning no
            // dictionary match.
            int ret = 1;

            // create a new database connection:
            sql_con = new SQLiteConnection("Data Source=" + FileName + ";Version=3;New=False;");
            

            //Open the connection:
            try
            {
                // Opened once here. ExecuteScalar and ExecuteQuery close it after each statement
                // and reopen it on their next call.
                sql_con.Open();
            }
            catch (Exception ex)
            {
                throw new Exception("Error while setting connection to metafile. " + ex.Message);
            }


            //It exists, so delete all the fields in it
            int layout_pkey = 0;
            // A missing layout gives an empty scalar, which TryParse turns into 0. So 0 means
            // there is no existing layout to remove.
            int.TryParse(this.ExecuteScalar("select pkey from ee_layouts where layoutname='" + EscapeSql(Layout) + "'"), out layout_pkey);
            if (layout_pkey != 0)
            {
                // Both the layout row and all of its field rows go, so the layout is rebuilt under
                // a new key rather than updated.
                this.ExecuteQuery("delete from ee_layouts where pkey=" + layout_pkey.ToString());
                this.ExecuteQuery("delete from ee_layoutfieldspivot where layoutpkey=" + layout_pkey.ToString());
            }

            //Get the Max pkey
            string tquery = "select max(pkey) from ee_layouts";

            // The new layout key is one past the highest existing key. For example, a max of 12
            // gives pkey 13 and layouttag 'RP_13'. An empty table has no max and gives pkey 1.
            int pkey;
            int.TryParse(this.ExecuteScalar(tquery), out pkey);
            pkey++;
            // layoutTag holds the same number as the new key. It feeds the 'RP_' tag text and the
            // layoutpkey of every field row below.
            int layoutTag = pkey;

            //Save the Layout
            tquery = "insert into ee_layouts (pkey, agencypkey, layouttag, layoutname," +
                "lastmoddate, description) values (" + pkey.ToString() + ",7,'RP_" + layoutTag.ToString() + "','" +
                EscapeSql(Layout) + "','" + DateTime.Now.ToString("yyyyMMdd") + "', 'Registry Plus Layout')";

            this.ExecuteQuery(tquery);

            //get the max pkey; an empty table gives 0
            int.TryParse(this.ExecuteScalar("select max(pkey) from ee_layoutfieldspivot"), out pkey);

            //Save all the fields in the input data
            string tquery4 = "";

            // Returns one row per metafile field, in field-number order. This call leaves the
            // connection open, which BeginTransaction below needs.
            DataTable tdt = this.LoadDatainTable("select pkey, fieldnumber, fieldname, localname, fieldlength, datatype from ee_fields order by fieldnumber");

            // Field rows are numbered on from the highest existing pivot key. With a max of 40,
            // the first inserted row gets 41 and the next 42, and skipped fields use no number.
            int ipkey = pkey + 1;
            // All field inserts share one transaction and are committed together after the loop.
            using (SQLiteTransaction tran = sql_con.BeginTransaction())
            {
                foreach (DataRow drow1 in tdt.Rows)
                {
                    int efkey = int.Parse(drow1["pkey"].ToString());
                    int fieldNumber = int.Parse(drow1["fieldnumber"].ToString());
                    string fieldName = drow1["fieldname"].ToString();
                    int fieldLength = int.Parse(drow1["fieldlength"].ToString());
                    string localname = drow1["localname"].ToString();

                    ret = -1;
                    //Get the dictionary row
                    if (dictionary._dictionaryItems.FirstOrDefault((x) => x.Value.ItemNumber == fieldNumber).Key != null) ret = dictionary._dictionaryItems.FirstOrDefault((x) => x.Value.ItemNumber == fieldNumber).Value.ColumnStart;
                    // Fields with no dictionary entry, or with a negative ColumnStart, get no
                    // pivot row.
                    if (ret >= 0)
                    {
                        // Values are bound as positional parameters in this order: pivot key,
                        // layout key, metafile field key, start position.
                        tquery4 = "insert into ee_layoutfieldspivot (pkey, layoutpkey, fieldpkey, startpos) values (?,?,?,?)";
                        SQLiteCommand cmd = sql_con.CreateCommand();
                        cmd.Connection = sql_con;
                        cmd.CommandText = tquery4;
                        SQLiteParameter param1 = new SQLiteParameter();
                        SQLiteParameter param2 = new SQLiteParameter();
                        SQLiteParameter param3 = new SQLiteParameter();
                        SQLiteParameter param4 = new SQLiteParameter();

                        cmd.Parameters.Add(param1);
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);
                        cmd.Parameters.Add(param4);

                        param1.Value = ipkey;
                        param2.Value = layoutTag;
                        param3.Value = efkey;
                        param4.Value = ret;

                        cmd.ExecuteNonQuery();

                        //Increment the pkey 
                        ipkey++;
                    }
                }
                // Nothing is written until this commit. If an exception leaves the using block
                // first, the uncommitted transaction is rolled back when it is disposed.
                tran.Commit();
            }
            // Releases the connection; each AddLayout call creates its own.
            sql_con.Dispose();

            return;

        }

        /// <summary>
        /// Escapes a value for use inside a quoted SQL string literal
        /// </summary>
        /// <param name="value">The value to escape</param>
        /// <returns>The escaped value, or an empty string for null</returns>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value stays inside one quoted literal: O'Brien
            // becomes O''Brien.
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Executes the given SQL Query
        /// </summary>
        /// <param name="txtQuery">The statement to get executed</param>
        private void ExecuteQuery(string txtQuery)
        {
            //What to do if the connection was closed.
            if (sql_con.State != ConnectionState.Open) sql_con.Open();
            // After the statement runs, the connection is closed, and the next helper call reopens
            // it.
            SQLiteCommand cmd = sql_con.CreateCommand();
            cmd.CommandText = txtQuery;
            cmd.ExecuteNonQuery();
            sql_con.Close();
        }

        /// <summary>
        /// Executes a statement and return a value
        /// </summary>
        /// <param name="txtQuery">SQL Statement to execute</param>
        /// <returns>A String Value</returns>
        private string ExecuteScalar(string txtQuery)
        {
            //What to do if the connection was closed.
            if (sql_con.State != ConnectionState.Open) sql_con.Open();
            SQLiteCommand cmd = sql_con.CreateCommand();
            cmd.CommandText = txtQuery;
            object val = cmd.ExecuteScalar();
            sql_con.Close();

            // A SQL NULL, such as max() over an empty table, arrives as DBNull. That is not null
            // here but prints as an empty string, so both branches yield "" and callers' TryParse
            // gets 0.
            if (val != null)
            {
                return val.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Load in data. Used tables,queries, not in engine api  
        /// </summary>
        private System.Data.DataTable LoadDatainTable(string Sql)
        {
            //What to do if the connection was closed.
            if (sql_con.State != ConnectionState.Open) sql_con.Open();

            // Only the first result table is returned. Unlike the other two helpers, this one does
            // not close the connection afterwards.
            SQLiteDataAdapter DB = new SQLiteDataAdapter(Sql, sql_con);
            DataSet DS = new DataSet();
            DS.Reset();
            DB.Fill(DS);
            System.Data.DataTable DT = DS.Tables[0];
            return DT;
        }

        /// <summary>
        /// Returns a list of edits associated with a field name
        /// </summary>
        /// <param name="FieldName">False name of the field associated with the edit</param>
        /// <returns>List of edit tags</returns>
        public List<string> GetEditTagsByFieldName(string FieldName)
        {
            // Joins the edit-to-field pivot to edits and fields, giving one row per edit-field
            // link whose field name matches. Only edittag is kept.
            string sql = @"select editname, edittag, fieldpkey, fieldname, fieldnumber from EE_EditFieldsPivot A 
                        join EE_Edits B on a.EditPKey = b.pkey join ee_fields c on a.fieldpkey = c.pkey
                        where fieldname = '" + EscapeSql(FieldName) + "'";
            System.Data.DataTable d = GetCursorData(sql);
            List<string> tags = new List<string>();
            foreach (System.Data.DataRow r in d.Rows)
            {
                tags.Add(r["edittag"].ToString());
            }

            return tags;
        }

        /// <summary>
        /// Returns a list of edits associated with a field number
        /// </summary>
        /// <param name="FieldNumber">Field Number found in the dictionary or XMLExchange+ object</param>
        /// <returns>List of edit tags</returns>
        public List<string> GetEditTagsByFieldNumber(int FieldNumber)
        {
            // Same join as GetEditTagsByFieldName, matched on the numeric field number, so no
            // quoting is needed.
            string sql = @"select editname, edittag, fieldpkey, fieldname, fieldnumber from EE_EditFieldsPivot A 
                        join EE_Edits B on a.EditPKey = b.pkey join ee_fields c on a.fieldpkey = c.pkey
                        where fieldnumber = " + FieldNumber.ToString();

            System.Data.DataTable d = GetCursorData(sql);
            List<string> tags = new List<string>();
            foreach (System.Data.DataRow r in d.Rows)
            {
                tags.Add(r["edittag"].ToString());
            }

            return tags;
        }

        /// <summary>
        /// Suppresses specified edit, in a specified edit set
        /// </summary>
        /// <param name="FieldNumber">The Field Number of the field to suppress, found in the Dictionary or has XMLExchangePLUS class</param>
        /// <param name="EditsetTag">The Edit Set Tag containing the edit</param> 
        /// <returns>A message indicating whats occurred. EmptyString means everything is ok.</returns>
        public string SuppressEditsByFieldNumber(int FieldNumber, string EditsetTag, string LayoutTag)
        {
            try
            {
                // The edit set is loaded before any option is set on its edits.
                LoadEditset(EditsetTag, LayoutTag);
                // The tag list covers every edit linked to this field in the metafile; the query
                // does not limit it to EditsetTag.
                List<string> tags = GetEditTagsByFieldNumber(FieldNumber);
                foreach (string s in tags)
                {
                    // Sets Suppress to 1 and both skip options to 0.
                    SetEditOptions(EditsetTag, s, 1, 0, 0);
                }
                

            }
            catch (Exception ex)
            {
                // Any failure, whether in loading or on any single edit, stops the loop and is
                // returned as text rather than thrown. Edits already handled are not reverted
                // here.
                return ex.Message;
            }

            return "";

        }

        /// <summary>
        /// Returns layout names in the order ee_layouts yields them.
        /// </summary>
        public List<string> GetRecordLayouts()
        {
            List<string> layouts = new List<string>();
            System.Data.DataTable d = GetCursorData(@"select layoutname from ee_layouts");
            foreach(System.Data.DataRow r in d.Rows)
            {
                layouts.Add(r["layoutname"].ToString());
            }

            return layouts;
        }

        /// <summary>
        /// Returns edit set names in the order ee_editsets yields them.
        /// </summary>
        public List<string> GetEditsets()
        {
            List<string> editsets = new List<string>();
            System.Data.DataTable d = GetCursorData(@"select editsetname from ee_editsets");
            foreach (System.Data.DataRow r in d.Rows)
            {
                editsets.Add(r["editsetname"].ToString());
            }

            return editsets;
        }

        /// <summary>
        /// Gets the edits contained in a specified edit set
        /// </summary>
        /// <param name="EditsetTag">The edit set tag</param>
        public List<string> GetEdits(string EditsetTag)
        {
                List<string> e = new List<string>();
                // Joins edits through the edit-set pivot to the set with the given tag.
                System.Data.DataTable d = GetCursorData("select editname from ee_edits a join ee_editseteditspivot b on a.pkey = b.editpkey join ee_editsets c on c.pkey = b.editsetpkey where editsettag = '" + EscapeSql(EditsetTag) + "'");

                foreach (System.Data.DataRow r in d.Rows)
                {
                    e.Add(r["editname"].ToString());
                }
                return e;
        }

        /// <summary>
        /// Actually enables and disables the specified edit set
        /// </summary>
        public void LoadEditset(string EditsetTag, string LayoutTag)
        {
            // Loads the set for the given layout in the engine; UnLoadEditset takes the same tag
            // pair.
            APIWrapper.Edit_LoadEditSet(this.MetafileIndex, EditsetTag, LayoutTag);
        }

        /// <summary>
        /// Returns a list of TableColumn objects describing the columns in a specified table
        /// </summary>
        /// <param name="TableName">The name of the table to describe</param>
        /// <returns>List of TableColumn objects</returns>
        public List<TableColumn> GetTableStructure(string TableName)
        {
            // The lock keeps another call from replacing the shared columns list while the
            // engine's callbacks are filling it.
            lock (this)
            {
                structure.Name = TableName;

                APIWrapper.CallbackTableStructure d = new APIWrapper.CallbackTableStructure(this.TableStructureHandler);
                // The GCHandle keeps the delegate reachable while native code holds its function
                // pointer. It is freed once the engine call returns.
                GCHandle gch = GCHandle.Alloc(d);

                IntPtr pCbk = IntPtr.Zero;

                // A new list each call, so a list already handed to a caller is never appended to.
                columns = new List<TableColumn>();

                pCbk = Marshal.GetFunctionPointerForDelegate(d);
                APIWrapper.Edit_GetTableStructure(this.MetafileIndex, TableName, IntPtr.Zero, pCbk);
                gch.Free();

                // Assigns the list to structure.Columns and returns that same list.
                return structure.Columns = columns;
            }
        }

        /// <summary>
        /// Returns a list of tables in the metafile
        /// </summary>
        public List<string> GetTableNames()
        {
            lock (this)
            {
                tables = new List<string>();

                APIWrapper.CallbackGetTableNames d = new APIWrapper.CallbackGetTableNames(this.TableNameHandler);
                GCHandle gch = GCHandle.Alloc(d);

                IntPtr pCbk = IntPtr.Zero;

                pCbk = Marshal.GetFunctionPointerForDelegate(d);
                // TableNameHandler is called once per table during this call, appending each name
                // to tables.
                APIWrapper.Edit_GetTableNames(this.MetafileIndex, IntPtr.Zero, pCbk);
                gch.Free();

                return tables;
            }
        }

        /// <summary>
        /// Executes a SQL file against the metafile retuning the results as a data table
        /// </summary>
        /// <param name="sql">SQL statement to execute</param>
        /// <returns>A data table representing the results</returns>
        public System.Data.DataTable GetCursorData(string sql)
        {
            // Reading runs in two passes because one callback both defines columns and fills
            // values, depending on whether currentrow is null.
            lock (this)
            {

                APIWrapper.CallbackReadData d = new APIWrapper.CallbackReadData(ReadDataHandler);
                GCHandle gch = GCHandle.Alloc(d);

                IntPtr pCbk = IntPtr.Zero;

                int ret = 0;
                string Errors = "";

                currenttable = new DataTable();
                // Null here puts ReadDataHandler in column-defining mode for the first pass.
                currentrow = null;
                ret = APIWrapper.Edit_OpenCursor(this.MetafileIndex, "nullcursor", sql);
                // If the open fails, the delegate handle is freed before the method throws with
                // the engine's errors.
                if (ret != 0)
                {
                    gch.Free();
                    Errors = Common.GetEngineErrors(MetafileIndex);
                    throw new Exception(Errors);
                }

                pCbk = Marshal.GetFunctionPointerForDelegate(d);

                //Read the data, just skip it here to populate the table structure.
                APIWrapper.Edit_ReadCursorData(this.MetafileIndex, "nullcursor", IntPtr.Zero, pCbk);
                // The first cursor is closed once it has supplied the column names.
                APIWrapper.Edit_CloseCursor(this.MetafileIndex, "nullcursor");

                //Now read it again
                APIWrapper.Edit_OpenCursor(this.MetafileIndex, "mycursor", sql);
                int rowCount = 0;
                // The row count sets how many rows are read. With 3 rows, the loop reads, stores
                // and advances three times.
                APIWrapper.Edit_CursorRowCount(this.MetafileIndex, "mycursor", ref rowCount);

                int colCount = 0;
                APIWrapper.Edit_CursorColCount(this.MetafileIndex, "mycursor", ref colCount);

                for (int i = 0; i < rowCount; i++)
                {
                    // Setting currentrow switches ReadDataHandler to value mode, and each read
                    // fills this row by column name.
                    currentrow = currenttable.NewRow();

                    APIWrapper.Edit_ReadCursorData(this.MetafileIndex, "mycursor", IntPtr.Zero, pCbk);
                    currenttable.Rows.Add(currentrow);

                    // Advances only after the row is stored, so the next pass reads the following
                    // row.
                    APIWrapper.Edit_CursorNext(this.MetafileIndex, "mycursor");
                }

                APIWrapper.Edit_CloseCursor(this.MetafileIndex, "mycursor");
                gch.Free();
                // The table holds column names from the first pass and every value as a string,
                // because the columns were added without a type.
                return currenttable;
            }
        }

        /// <summary>
        /// Grabs all the data from a given table
        /// </summary>
        /// <param name="TableName">Name of the table to extract</param>
        /// <returns>Returns a datatable object</returns>
        public System.Data.DataTable GetTableData(string TableName)
        {
            // The lock covers the whole sequence: keys first, then columns, then one read per key.
            lock (this)
            {
                PKeys = new List<int>();
                currenttable = new DataTable();

                APIWrapper.CallbackPKeys d = new APIWrapper.CallbackPKeys(PKeysHandler);
                GCHandle gch = GCHandle.Alloc(d);
                IntPtr pCbk = IntPtr.Zero;
                IntPtr pCbk1 = IntPtr.Zero;

                pCbk = Marshal.GetFunctionPointerForDelegate(d);
                // PKeysHandler runs once per record and fills PKeys before any row is read.
                APIWrapper.Edit_GetPKeys(this.MetafileIndex, TableName, "", IntPtr.Zero, pCbk);

                APIWrapper.CallbackReadData d1 = new APIWrapper.CallbackReadData(ReadDataHandler);
                GCHandle gch1 = GCHandle.Alloc(d1);

                pCbk1 = Marshal.GetFunctionPointerForDelegate(d1);

                //Get the column count and names and build the table
                List<TableColumn> columns = GetTableStructure(TableName);
                // This local columns list comes from GetTableStructure. Its nested lock on this is
                // taken by the same thread, which Monitor allows.
                foreach (TableColumn c in columns)
                {
                    currenttable.Columns.Add(c.FieldName);
                }

                // currentrow is set before each read, so ReadDataHandler always writes values here
                // rather than adding columns. Three keys give three rows, in the order the engine
                // reported the keys.
                foreach (int pkey in PKeys)
                {
                    currentrow = currenttable.NewRow();
                    APIWrapper.Edit_ReadData(this.MetafileIndex, TableName, pkey, IntPtr.Zero, pCbk1);
                    currenttable.Rows.Add(currentrow);
                }

                // Both handles are freed only after the last read.
                gch.Free();
                gch1.Free();

                return currenttable;
            }
        }

        /// <summary>
        /// Returns the first match's edit name, or an empty string when no edit has this tag. The
        /// lookups below follow the same pattern on their own table and column.
        /// </summary>
        public string GetEditNameByTag(string TagName)
        {
            System.Data.DataTable d = GetCursorData("select editname from ee_edits where edittag = '" + EscapeSql(TagName) + "'");
            if (d.Rows.Count > 0)
            {
                return d.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }
        }

        public string GetLayoutNameByTag(string TagName)
        {
            System.Data.DataTable d = GetCursorData("select layoutname from ee_layouts where layouttag = '" + EscapeSql(TagName) + "'");
            if (d.Rows.Count > 0)
            {
                return d.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }
        }

        public string GetEditsetNameByTag(string TagName)
        {
            System.Data.DataTable d = GetCursorData("select editsetname from ee_editsets where editsettag = '" + EscapeSql(TagName) + "'");
            if (d.Rows.Count > 0)
            {
                return d.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }
        }

        public string GetEditTagByName(string Name)
        {
            System.Data.DataTable d = GetCursorData("select edittag from ee_edits where editname = '" + EscapeSql(Name) + "'");
            if (d.Rows.Count > 0)
            {
                return d.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }
        }

        public string GetLayoutTagByName(string Name)
        {
            System.Data.DataTable d = GetCursorData("select layouttag from ee_layouts where layoutname = '" + EscapeSql(Name) + "'");
            if (d.Rows.Count > 0)
            {
                return d.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }
        }

        public string GetEditsetTagByName(string Name)
        {
            System.Data.DataTable d = GetCursorData("select editsettag from ee_editsets where editsetname = '" + EscapeSql(Name) + "'");
            if (d.Rows.Count > 0)
            {
                return d.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the description of the first edit with this name, or an empty string.
        /// </summary>
        public string GetEditDescriptionByName(string Name)
        {
            System.Data.DataTable d = GetCursorData("select description from ee_edits where editname = '" + EscapeSql(Name) + "'");
            if (d.Rows.Count > 0)
            {
                return d.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }
        }




        #endregion


        #region Callback Handlers

        /// <summary>
        /// Called from GetTableData,this gets the record rows.
        /// </summary>
        private void PKeysHandler(IntPtr ptr2object, string table, int pkey)
        {
            // Keys accumulate in the order the engine reports them, and GetTableData reads rows in
            // that order.
            PKeys.Add(pkey);
        }

        /// <summary>
        /// Called from GetTableStructure, this function gets the table columns.
        /// </summary>
        private void TableStructureHandler(IntPtr ptr2object, string table,
int column_order, string FieldName, string DataType,
string Nullability, int is_trigger_field, string default_value,
string check_limit_to_list, string check_between)
        {
            TableColumn c = new TableColumn();
            c.FieldName = FieldName;
            c.DataType = DataType;
            // Nullable is true only for the exact text NULLABLE; the trigger and check arguments
            // are not kept.
            c.Nullable = Nullability == "NULLABLE";
            c.Default = default_value;
            columns.Add(c);
        }

        /// <summary>
        /// Handles a row request from GetCursorData
        /// </summary>
        private void ReadDataHandler(IntPtr ptr2object, string table, int pkey, int colOrder,
                    string FieldName, string DataType, string DataValue)
        {

            // A null currentrow means the schema pass, where each callback names one column.
            // Otherwise the value goes to the column with the same name, which must already exist
            // or the DataRow indexer throws.
            if (currentrow == null)
            {
                currenttable.Columns.Add(FieldName);
            }
            else
            {
                currentrow[FieldName] = DataValue;
            }

        }


        /// <summary>
        /// Gets the list of tables in the metafile
        /// </summary>
        private void TableNameHandler(IntPtr ptr2object, string table)
        {
            // Appends each name in the order the engine reports tables.
            tables.Add(table);
        }

        #endregion

        #region More API Methods

        public void SetEditOptions(string EditsetTag, string EditTag, int Suppress, int SkipEmpty, int SkipFailed, int NoSkipsOverride = 0)
        {
            // A nonzero result gathers the engine's errors and throws.
            int ret = APIWrapper.Edit_SetEditOptions(this.MetafileIndex, EditsetTag, EditTag, Suppress, SkipEmpty, SkipFailed, 0);
                if (ret != 0)
                {
                    int ecnt = 0;
                    APIWrapper.Edit_GetEngineErrorsCount(this.MetafileIndex, ref ecnt);

                    int i;
                    StringBuilder errBuffer = new StringBuilder(new string(' ', 1000));
                    // Errors are read by 1-based index into one shared 1000-character buffer, and
                    // the buffer's contents after the last read become the exception message.
                    for (i = 1; i <= ecnt; i++)
                    {
                        APIWrapper.Edit_GetEngineErrorByIndex(this.MetafileIndex, i, errBuffer, 1000);
                    }

                    throw new Exception(errBuffer.ToString());
                }
            

        }

        public List<EditError> RunEditset(string EditsetTag, string LayoutTag, string DataRecord, int ExecuteOption)
        {
            // The lock guards EditErrors, which RunEditsHandler appends to while the engine runs.
            lock (this)
            {
                //Reset the list
                EditErrors = new List<EditError>();

                int TotCnt = 0;
                APIWrapper.CallbackRunEdits d = new APIWrapper.CallbackRunEdits(RunEditsHandler);
                GCHandle gch = GCHandle.Alloc(d);

                IntPtr pCbk = IntPtr.Zero;
                GCHandle refthis;
                IntPtr ptr2this = IntPtr.Zero;

                refthis = GCHandle.Alloc(this);
                // ptr2this goes to the engine, which hands it back to each callback;
                // RunEditsHandler forwards it to Edit_GetEditDetails.
                ptr2this = GCHandle.ToIntPtr(refthis);

                int ret;

                // A non-null CurrentEditset supplies the execute option, so the ExecuteOption
                // argument only counts when it is null.
                if (CurrentEditset != null)
                {
                    pCbk = Marshal.GetFunctionPointerForDelegate(d);
                    ret = APIWrapper.Edit_RunEdits(this.MetafileIndex, EditsetTag, LayoutTag, DataRecord, CurrentEditset.ExecuteOption, ref TotCnt, ptr2this, pCbk);

                }
                else
                {
                    pCbk = Marshal.GetFunctionPointerForDelegate(d);
                    ret = APIWrapper.Edit_RunEdits(this.MetafileIndex, EditsetTag, LayoutTag, DataRecord, ExecuteOption, ref TotCnt, ptr2this, pCbk);

                }

                // Both handles are freed before a failed run throws.
                refthis.Free();
                gch.Free();
                // A nonzero engine result throws. Otherwise the method returns the errors gathered
                // by RunEditsHandler, an empty list if no callback fired.
                if (ret != 0)
                {
                    throw new Exception(Common.GetEngineErrors(MetafileIndex));
                }

                return EditErrors;
            }
        }

        /// <summary>
        /// Called by the engine for each edit message during RunEditset. It builds an EditError,
        /// asks the engine for that edit's field details, and attaches the fields GetDetailsHandler
        /// collected during that request.
        /// </summary>
        private void RunEditsHandler(IntPtr ptr2object, string edit_tag, string edit_name,
            string admin_code, string error_type, string message)
        {

            APIWrapper.CallbackDisplayDataRecord d = new APIWrapper.CallbackDisplayDataRecord(GetDetailsHandler);
            GCHandle gch = GCHandle.Alloc(d);

            IntPtr pCbk = IntPtr.Zero;

            EditError err = new EditError();
            err.Message = message;
            err.MsgType = error_type;
            err.EditName = edit_name;

            // A fresh list for each error keeps one error's fields from mixing with another's.
            ErrorFields = new List<ErrorField>();

            pCbk = Marshal.GetFunctionPointerForDelegate(d);
            APIWrapper.Edit_GetEditDetails(this.MetafileIndex, edit_tag, ptr2object, pCbk);

            err.ErrorFields = ErrorFields;
            EditErrors.Add(err);

            gch.Free();
            return;
        }

        private void GetDetailsHandler(IntPtr ptr2object,
   int pkey, int start_pos,
    int field_number, int field_macro_order,
    string field_name, string display_name, int field_length,
    string data_type, string value)
        {

            // Builds one ErrorField per field the engine reports for the edit, keeping its
            // position, number, names, type and the value passed in.
            ErrorField field = new ErrorField();
            field.FieldName = field_name;
            field.FieldNumber = field_number;
            field.DisplayName = display_name;
            field.DataType = data_type;
            field.StartPos = start_pos;
            field.Value = value;
            ErrorFields.Add(field);
        }

        /// <summary>
        /// Runs one single-field edit in debug mode. It resolves the field name to a number and
        /// finds the one non-multifield edit on that field in the set. It then loads the record and
        /// collects errors through MyEditResults.
        /// </summary>
        public List<EditError> RunSingleFieldEdit(string editset_tag, string layout_tag, string data, string field_name)
        {

            IntPtr pdbgCbk = IntPtr.Zero;
            IntPtr pvarCbk = IntPtr.Zero;
            IntPtr pfieldCbk = IntPtr.Zero;
            IntPtr pCbk = IntPtr.Zero;

            GCHandle refthis;
            IntPtr ptr2this = IntPtr.Zero;
            refthis = GCHandle.Alloc(this);
            ptr2this = GCHandle.ToIntPtr(refthis);

            APIWrapper.CallbackDebugFunction d = new APIWrapper.CallbackDebugFunction(MyDebugLogic);
            GCHandle gch = GCHandle.Alloc(d);


            APIWrapper.CallbackDebugVarsFunction cbvar = new APIWrapper.CallbackDebugVarsFunction(MyDebugVariables);
            GCHandle gchvar = GCHandle.Alloc(cbvar);

            APIWrapper.CallbackDebugFieldsFunction cbfield = new APIWrapper.CallbackDebugFieldsFunction(MyDebugFields);
            GCHandle gchfield = GCHandle.Alloc(cbfield);

            APIWrapper.CallbackRunEdits cberr = new APIWrapper.CallbackRunEdits(MyEditResults);
            GCHandle gcherr = GCHandle.Alloc(cberr);

            // The first handle to this instance is freed before a second one is allocated here,
            // and this one is freed at the end.
            refthis.Free();
            refthis = GCHandle.Alloc(this);
            ptr2this = GCHandle.ToIntPtr(refthis);
            pdbgCbk = Marshal.GetFunctionPointerForDelegate(d);
            pvarCbk = Marshal.GetFunctionPointerForDelegate(cbvar);
            pfieldCbk = Marshal.GetFunctionPointerForDelegate(cbfield);
            pCbk = Marshal.GetFunctionPointerForDelegate(cberr);


            //Reset the list
            EditErrors = new List<EditError>();


            //We have the edit, now get its edit tag to run it.
            System.Data.DataTable d1 = GetCursorData("select fieldnumber from ee_fields where fieldname = '" + EscapeSql(field_name) + "'");
            // The field number stays 0 unless exactly one field has this name.
            int num = 0;
            if (d1.Rows.Count == 1)
            {
                num = int.Parse(d1.Rows[0][0].ToString());
            }

            // Only edits flagged IsMultiField = 0 that reference the field and belong to the named
            // set qualify.
            string sql = @"SELECT b.EditTag 
            FROM EE_EditFieldsPivot a, EE_Edits b, EE_Fields c, 
            EE_EditSetEditsPivot d, EE_EditSets e
            WHERE a.EditPKey = b.PKey
            AND a.FieldPKey = c.PKey
            AND a.EditPKey = d.EditPKey
            AND d.EditSetPKey = e.PKey 
            AND b.IsMultiField = 0
            AND c.FieldNumber = " + num.ToString() + " AND e.EditSetTag = '" + EscapeSql(editset_tag) + "'";

            d1 = GetCursorData(sql);
            string edittag = "";
            // The tag is used only when exactly one edit matches. With none or several matches it
            // stays empty, and the engine is asked to debug an empty tag.
            if (d1.Rows.Count == 1)
            {
                edittag = d1.Rows[0][0].ToString();
            }


            //Update the record
            int ret = 0;
            // Each later step runs only while ret is still 0, so the first failing call decides
            // what is reported.
            ret = APIWrapper.Edit_UpdateRecordByTag(this.MetafileIndex, layout_tag, data);

            //Call the run an edit
            if (ret == 0)
                ret = APIWrapper.Edit_DebugEdit(this.MetafileIndex, edittag, layout_tag, data, ptr2this, pdbgCbk, pvarCbk, pfieldCbk, pCbk);

            //Check for errors
            int ecnt = 0;
            if (ret == 0)
                ret = APIWrapper.Edit_GetEngineErrorsCount(this.MetafileIndex, ref ecnt);
            string Errors = "";

            // All handles are released before any exception is thrown.
            refthis.Free();
            gch.Free();
            gchvar.Free();
            gchfield.Free();
            gcherr.Free();

            // A failed update, debug run (for example with no edit tag found) or error-count call
            // raises an exception when there is error text.
            if (ret != 0)
            {
                Errors = Common.GetEngineErrors(MetafileIndex);

                // A nonzero result with no engine error text returns normally, with whatever
                // errors were gathered.
                if (Errors != "") throw new Exception("Error running RunSingleFieldEdit: " + Errors);

            }

            return EditErrors;
        }

        /// <summary>
        /// Handles a call back from the debugging loop
        /// </summary>
        /// <param name="line_number">the line number being executed</param>
        private void MyDebugLogic(IntPtr ptr2object, int line_number, int line_executed, [In()][MarshalAs(UnmanagedType.LPStr)] string AString)
        {
            // Writes only the line number to the console; the executed flag and the text are not
            // kept.
            Console.WriteLine(line_number);
        }

        /// <summary>
        /// Handles a call back from the debugging loop
        /// </summary>
        private void MyDebugVariables(IntPtr ptr2object, int line_number, int iteration, [In()][MarshalAs(UnmanagedType.LPStr)] string variable, [In()][MarshalAs(UnmanagedType.LPStr)] string var_value, int is_string_var)
        {
            // Writes the line number to the console; the variable's name and value are not
            // recorded.
            Console.WriteLine(line_number);
        }

        /// <summary>
        /// This handles the error returned from the debugging loop.
        /// </summary>
        private void MyEditResults(IntPtr ptr2object,
           [In()][MarshalAs(UnmanagedType.LPStr)] string edit_tag,
                                  [In()][MarshalAs(UnmanagedType.LPStr)] string edit_name,
                                  [In()][MarshalAs(UnmanagedType.LPStr)] string admin_code,
                                  [In()][MarshalAs(UnmanagedType.LPStr)] string error_type,
                                  [In()][MarshalAs(UnmanagedType.LPStr)] string message)
        {

            // Errors from a debug run carry no field list, unlike errors from RunEditset.
            currentError = new EditError();
            currentError.Message = message;
            currentError.MsgType = error_type;
            currentError.EditName = edit_name;
            currentError.ErrorFields = null;

            EditErrors.Add(currentError);
        }

        private void MyDebugFields(IntPtr ptr2Object,
            [In()][MarshalAs(UnmanagedType.LPStr)] string fieldName)
        {
            ErrorField fd = new ErrorField();
            fd.FieldName = fieldName;
            // Writes the reported field name to the console.
            Console.WriteLine(fieldName);

        }

        public void UnLoadEditset(string EditsetTag, string LayoutTag)
        {
            // Unloads the set loaded for this tag pair by LoadEditset.
            APIWrapper.Edit_UnloadEditSet(this.MetafileIndex, EditsetTag, LayoutTag);
        }

        public void RunEditsSummary(
            string edit_set_tag,
            string layout_tag,
            int include_zero_counts,
            ref int total_errors,
            ref int total_warnings,
            ref int total_skips,
            ref int total_messages,
            ref int total_warning_messages)
        {

            try
            {
                // Set before the engine call, because the handler reads it while that call runs.
                IncludeEditsWithZeroCountsInSummary = include_zero_counts;

                APIWrapper.CallbackRunEditsSummary d = new APIWrapper.CallbackRunEditsSummary(RunEditsSummaryHandler);
                GCHandle gch = GCHandle.Alloc(d);

                IntPtr pCbk = IntPtr.Zero;
                GCHandle refthis;
                IntPtr ptr2this = IntPtr.Zero;

                refthis = GCHandle.Alloc(this);
                ptr2this = GCHandle.ToIntPtr(refthis);

                pCbk = Marshal.GetFunctionPointerForDelegate(d);

                // The engine writes the totals into the ref parameters and calls
                // RunEditsSummaryHandler once per edit.
                APIWrapper.Edit_GetRunEditsSummary(MetafileIndex, edit_set_tag, layout_tag,
                        include_zero_counts, ref total_errors, ref total_warnings, ref total_skips,
                        ref total_messages, ref total_warning_messages, ptr2this, pCbk);

                refthis.Free();
                gch.Free();
            }
            catch (Exception)
            {
                // Any exception is replaced by one carrying the engine's error list, and the
                // original message is not included.
                throw new Exception(Common.GetEngineErrors(MetafileIndex));
            }

            return;


        }

        private void RunEditsSummaryHandler(IntPtr ptr2object, string sEditTag, string sEditName,
            string sAdminCode, int total_errors, int total_warnings, int total_skips,
            int total_messages, int total_warning_messages, int edit_skipped_silently,
            int edit_is_suppressed, int edit_logic_has_syntax_error)
        {

            ErrorCount ErrorCount = new ErrorCount();

            ErrorCount.iErrorRecords = total_errors;
            ErrorCount.iErrorMessages = total_messages;
            ErrorCount.iWarningRecords = total_warnings;
            ErrorCount.iWarningMessages = total_warning_messages;
            ErrorCount.iSkips = total_skips;


            // With the flag at 0, an edit is recorded only if an error or warning count is above
            // zero. Skips alone do not count, so an edit with 5 skips and no errors is left out.
            if (IncludeEditsWithZeroCountsInSummary == 0)
            {
                if ((total_errors > 0
                            || total_messages > 0
                            || total_warnings > 0
                            || total_warning_messages > 0))

                    m_dctEditName_vs_ErrorCount.Add(sEditName, ErrorCount);
            }
            else
            {
                // Every reported edit is recorded, zero counts included.
                m_dctEditName_vs_ErrorCount.Add(sEditName, ErrorCount);
            }


            return;
        }

        /// <summary>
        /// Follows the same sequence as RunSingleFieldEdit, but debugs an edit tag supplied by the
        /// caller, with no field lookup.
        /// </summary>
        public List<EditError> Debug(string edittag, string layouttag, string data)
        {

            IntPtr pdbgCbk = IntPtr.Zero;
            IntPtr pvarCbk = IntPtr.Zero;
            IntPtr pfieldCbk = IntPtr.Zero;
            IntPtr pCbk = IntPtr.Zero;


            GCHandle refthis;
            IntPtr ptr2this = IntPtr.Zero;
            refthis = GCHandle.Alloc(this);
            ptr2this = GCHandle.ToIntPtr(refthis);

            APIWrapper.CallbackDebugFunction d = new APIWrapper.CallbackDebugFunction(MyDebugLogic);
            GCHandle gch = GCHandle.Alloc(d);

            APIWrapper.CallbackDebugVarsFunction cbvar = new APIWrapper.CallbackDebugVarsFunction(MyDebugVariables);
            GCHandle gchvar = GCHandle.Alloc(cbvar);

            APIWrapper.CallbackDebugFieldsFunction cbfield = new APIWrapper.CallbackDebugFieldsFunction(MyDebugFields);
            GCHandle gchfield = GCHandle.Alloc(cbfield);

            APIWrapper.CallbackRunEdits cberr = new APIWrapper.CallbackRunEdits(MyEditResults);
            GCHandle gcherr = GCHandle.Alloc(cberr);

            // The first handle to this instance is freed before a second one is allocated here,
            // and this one is freed at the end.
            refthis.Free();
            refthis = GCHandle.Alloc(this);
            ptr2this = GCHandle.ToIntPtr(refthis);
            pdbgCbk = Marshal.GetFunctionPointerForDelegate(d);
            pvarCbk = Marshal.GetFunctionPointerForDelegate(cbvar);
            pfieldCbk = Marshal.GetFunctionPointerForDelegate(cbfield);
            pCbk = Marshal.GetFunctionPointerForDelegate(cberr);


            //Reset the list
            EditErrors = new List<EditError>();

            int ret = 0;

            // The record is loaded for the layout before the edit is debugged against it.
            ret = APIWrapper.Edit_UpdateRecordByTag(this.MetafileIndex, layouttag, data);
            if (ret == 0)
                ret = APIWrapper.Edit_DebugEdit(this.MetafileIndex, edittag, layouttag, data, ptr2this, pdbgCbk, pvarCbk, pfieldCbk, pCbk);

            int ecnt = 0;
            if (ret == 0)
                ret = APIWrapper.Edit_GetEngineErrorsCount(this.MetafileIndex, ref ecnt);
            string Errors = "";

            refthis.Free();
            gch.Free();
            gchvar.Free();
            gchfield.Free();
            gcherr.Free();

            // As in RunSingleFieldEdit, only a failure that comes with engine error text throws.
            if (ret != 0)
            {
                Errors = Common.GetEngineErrors(MetafileIndex);

                if (Errors != "") throw new Exception("Error running RunSingleFieldEdit: " + Errors);

            }

            return EditErrors;
        }

        #endregion
    }

}
