// Stand-in for EDITS50Wrapper, the wrapper over the native edits engine, which can't be had here.
// It takes exactly what EditsEngine passes and works on the metafile with System.Data.SQLite; all
// that it reports comes from the metafile and the record it is given.
// It does not interpret edit logic. Instead, an edit fails when a field that it checks
// (EE_EditFieldsPivot) is blank in the record, a field's value being cut from the record by the
// layout (EE_LayoutFieldsPivot.StartPos, 1-based, and EE_Fields.FieldLength). A suppressed edit does
// not run; with skip-if-empty such an edit counts as skipped; with skip-if-failed an edit is skipped
// once an earlier edit of the run failed.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace EDITS50Wrapper
{
    public static class APIWrapper
    {
        #region Callbacks

        public delegate void CallbackGetTableNames(IntPtr ptr2object, string table);

        public delegate void CallbackTableStructure(IntPtr ptr2object, string table, int column_order, string FieldName,
            string DataType, string Nullability, int is_trigger_field, string default_value, string check_limit_to_list,
            string check_between);

        public delegate void CallbackPKeys(IntPtr ptr2object, string table, int pkey);

        public delegate void CallbackReadData(IntPtr ptr2object, string table, int pkey, int colOrder, string FieldName,
            string DataType, string DataValue);

        public delegate void CallbackRunEdits(IntPtr ptr2object, string edit_tag, string edit_name, string admin_code,
            string error_type, string message);

        public delegate void CallbackDisplayDataRecord(IntPtr ptr2object, int pkey, int start_pos, int field_number,
            int field_macro_order, string field_name, string display_name, int field_length, string data_type, string value);

        public delegate void CallbackDebugFunction(IntPtr ptr2object, int line_number, int line_executed, string AString);

        public delegate void CallbackDebugVarsFunction(IntPtr ptr2object, int line_number, int iteration, string variable,
            string var_value, int is_string_var);

        public delegate void CallbackDebugFieldsFunction(IntPtr ptr2Object, string fieldName);

        public delegate void CallbackRunEditsSummary(IntPtr ptr2object, string sEditTag, string sEditName, string sAdminCode,
            int total_errors, int total_warnings, int total_skips, int total_messages, int total_warning_messages,
            int edit_skipped_silently, int edit_is_suppressed, int edit_logic_has_syntax_error);

        #endregion

        #region State

        private class Metafile
        {
            public SQLiteConnection Connection;
            public Dictionary<string, Cursor> Cursors = new Dictionary<string, Cursor>();
            public Dictionary<string, Dictionary<string, EditState>> EditSets = new Dictionary<string, Dictionary<string, EditState>>();
            public string LayoutTag = "";
            public string Record = "";
        }

        private class Cursor
        {
            public DataTable Table;
            public int Row;
        }

        private class EditState
        {
            public string Name;
            public bool Suppress, SkipEmpty, SkipFailed;
            public int Errors, Skips;
        }

        private class Field
        {
            public int PKey, Number, Start, Length;
            public string Name, DisplayName, DataType, Value;
        }

        private static readonly List<Metafile> s_metafiles = new List<Metafile>();
        private static readonly Dictionary<int, List<string>> s_errors = new Dictionary<int, List<string>>();

        /// <summary>
        /// Starts a call on an index: its errors are cleared, and null is returned (with an engine
        /// error) when no metafile has that index.
        /// </summary>
        private static Metafile Open(int index)
        {
            s_errors.Remove(index);
            if (index >= 0 && index < s_metafiles.Count)
                return s_metafiles[index];
            Fail(index, "No metafile is open with index " + index);
            return null;
        }

        private static int Fail(int index, string message)
        {
            if (!s_errors.ContainsKey(index))
                s_errors[index] = new List<string>();
            s_errors[index].Add(message);
            return 1;
        }

        private static void Put(StringBuilder buffer, string text, int size)
        {
            buffer.Clear();
            buffer.Append(text.Length < size ? text : text.Substring(0, Math.Max(0, size - 1)));
        }

        private static DataTable Query(Metafile m, string sql, params object[] values)
        {
            SQLiteCommand cmd = m.Connection.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            DataTable table = new DataTable();
            new SQLiteDataAdapter(cmd).Fill(table);
            return table;
        }

        private static string Text(object value)
        {
            return value == DBNull.Value ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string Identifier(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static T Callback<T>(IntPtr pointer)
        {
            return Marshal.GetDelegateForFunctionPointer<T>(pointer);
        }

        #endregion

        #region Metafile

        public static int Edit_Initialize(ref int index, string fileName, StringBuilder errBuffer, int bufSize, ref int version)
        {
            index = -1;
            s_errors.Remove(-1);
            Metafile m = new Metafile();
            string error = null;
            if (!File.Exists(fileName))
                error = "Metafile not found: " + fileName;
            else
            {
                try
                {
                    m.Connection = new SQLiteConnection("Data Source=" + fileName);
                    m.Connection.Open();
                    DataTable tables = Query(m, "select name from sqlite_master where type = 'table' and name in ('EE_Layouts', 'EE_Fields', 'EE_Edits', 'EE_EditSets')");
                    if (tables.Rows.Count < 4)
                        error = "Not an edits metafile: " + fileName;
                    else
                        version = Convert.ToInt32(Query(m, "PRAGMA user_version").Rows[0][0]);
                }
                catch (Exception ex)
                {
                    error = "Cannot open metafile " + fileName + ": " + ex.Message;
                }
            }
            if (error != null)
            {
                if (m.Connection != null)
                    m.Connection.Close();
                Put(errBuffer, error, bufSize);
                return Fail(-1, error);
            }
            s_metafiles.Add(m);
            index = s_metafiles.Count - 1;
            s_errors.Remove(index);
            return 0;
        }

        public static int Edit_GetEngineErrorsCount(int index, ref int count)
        {
            List<string> errors;
            count = s_errors.TryGetValue(index, out errors) ? errors.Count : 0;
            return 0;
        }

        public static int Edit_GetEngineErrorByIndex(int index, int errorIndex, StringBuilder errBuffer, int bufSize)
        {
            List<string> errors;
            if (!s_errors.TryGetValue(index, out errors) || errorIndex < 1 || errorIndex > errors.Count)
                return 1;
            Put(errBuffer, errors[errorIndex - 1], bufSize);
            return 0;
        }

        public static int Edit_GetTableNames(int index, IntPtr ptr2object, IntPtr callback)
        {
            Metafile m = Open(index);
            if (m == null) return 1;
            CallbackGetTableNames report = Callback<CallbackGetTableNames>(callback);
            foreach (DataRow row in Query(m, "select name from sqlite_master where type = 'table' order by name").Rows)
                report(ptr2object, Text(row[0]));
            return 0;
        }

        public static int Edit_GetTableStructure(int index, string table, IntPtr ptr2object, IntPtr callback)
        {
            Metafile m = Open(index);
            if (m == null) return 1;
            CallbackTableStructure report = Callback<CallbackTableStructure>(callback);
            foreach (DataRow row in Query(m, "PRAGMA table_info(" + Identifier(table) + ")").Rows)
            {
                report(ptr2object, table, Convert.ToInt32(row["cid"]) + 1, Text(row["name"]), Text(row["type"]),
                    Convert.ToInt32(row["notnull"]) == 1 ? "NOT NULL" : "NULLABLE", 0, Text(row["dflt_value"]), "", "");
            }
            return 0;
        }

        public static int Edit_GetPKeys(int index, string table, string where, IntPtr ptr2object, IntPtr callback)
        {
            Metafile m = Open(index);
            if (m == null) return 1;
            CallbackPKeys report = Callback<CallbackPKeys>(callback);
            string sql = "select PKey from " + Identifier(table) + (string.IsNullOrEmpty(where) ? "" : " where " + where) + " order by PKey";
            foreach (DataRow row in Query(m, sql).Rows)
                report(ptr2object, table, Convert.ToInt32(row[0]));
            return 0;
        }

        public static int Edit_ReadData(int index, string table, int pkey, IntPtr ptr2object, IntPtr callback)
        {
            Metafile m = Open(index);
            if (m == null) return 1;
            DataTable data = Query(m, "select * from " + Identifier(table) + " where PKey = @p0", pkey);
            if (data.Rows.Count == 0)
                return Fail(index, "No row " + pkey + " in " + table);
            ReportRow(data, 0, table, pkey, ptr2object, Callback<CallbackReadData>(callback));
            return 0;
        }

        /// <summary>
        /// One callback per column; past the last row, each column comes with an empty value.
        /// </summary>
        private static void ReportRow(DataTable data, int row, string table, int pkey, IntPtr ptr2object, CallbackReadData report)
        {
            foreach (DataColumn column in data.Columns)
            {
                string value = row < data.Rows.Count ? Text(data.Rows[row][column]) : "";
                report(ptr2object, table, pkey, column.Ordinal + 1, column.ColumnName, column.DataType.Name, value);
            }
        }

        #endregion

        #region Cursors

        public static int Edit_OpenCursor(int index, string cursorName, string sql)
        {
            Metafile m = Open(index);
            if (m == null) return 1;
            try
            {
                m.Cursors[cursorName] = new Cursor { Table = Query(m, sql) };
                return 0;
            }
            catch (Exception ex)
            {
                return Fail(index, "Cannot open cursor " + cursorName + ": " + ex.Message);
            }
        }

        private static Cursor GetCursor(int index, string cursorName)
        {
            Metafile m = Open(index);
            Cursor cursor = null;
            if (m != null && !m.Cursors.TryGetValue(cursorName, out cursor))
                Fail(index, "No cursor " + cursorName);
            return cursor;
        }

        public static int Edit_CursorRowCount(int index, string cursorName, ref int count)
        {
            Cursor cursor = GetCursor(index, cursorName);
            if (cursor == null) return 1;
            count = cursor.Table.Rows.Count;
            return 0;
        }

        public static int Edit_CursorColCount(int index, string cursorName, ref int count)
        {
            Cursor cursor = GetCursor(index, cursorName);
            if (cursor == null) return 1;
            count = cursor.Table.Columns.Count;
            return 0;
        }

        public static int Edit_ReadCursorData(int index, string cursorName, IntPtr ptr2object, IntPtr callback)
        {
            Cursor cursor = GetCursor(index, cursorName);
            if (cursor == null) return 1;
            ReportRow(cursor.Table, cursor.Row, cursorName, cursor.Row, ptr2object, Callback<CallbackReadData>(callback));
            return 0;
        }

        public static int Edit_CursorNext(int index, string cursorName)
        {
            Cursor cursor = GetCursor(index, cursorName);
            if (cursor == null) return 1;
            cursor.Row++;
            return 0;
        }

        public static int Edit_CloseCursor(int index, string cursorName)
        {
            Cursor cursor = GetCursor(index, cursorName);
            if (cursor == null) return 1;
            s_metafiles[index].Cursors.Remove(cursorName);
            return 0;
        }

        #endregion

        #region Edit sets

        public static int Edit_LoadEditSet(int index, string editSetTag, string layoutTag)
        {
            Metafile m = Open(index);
            if (m == null) return 1;
            if (Query(m, "select PKey from EE_Layouts where LayoutTag = @p0", layoutTag).Rows.Count == 0)
                return Fail(index, "Layout not found: " + layoutTag);
            if (Query(m, "select PKey from EE_EditSets where EditSetTag = @p0", editSetTag).Rows.Count == 0)
                return Fail(index, "Edit set not found: " + editSetTag);
            Dictionary<string, EditState> edits = new Dictionary<string, EditState>();
            DataTable rows = Query(m, @"select e.EditTag, e.EditName from EE_Edits e
                join EE_EditSetEditsPivot p on p.EditPKey = e.PKey join EE_EditSets s on s.PKey = p.EditSetPKey
                where s.EditSetTag = @p0 order by e.PKey", editSetTag);
            foreach (DataRow row in rows.Rows)
                edits[Text(row[0])] = new EditState { Name = Text(row[1]) };
            m.EditSets[editSetTag] = edits;
            return 0;
        }

        public static int Edit_UnloadEditSet(int index, string editSetTag, string layoutTag)
        {
            Metafile m = Open(index);
            if (m == null) return 1;
            return m.EditSets.Remove(editSetTag) ? 0 : Fail(index, "Edit set not loaded: " + editSetTag);
        }

        private static Dictionary<string, EditState> LoadedSet(Metafile m, int index, string editSetTag)
        {
            Dictionary<string, EditState> edits = null;
            if (m != null && !m.EditSets.TryGetValue(editSetTag, out edits))
                Fail(index, "Edit set not loaded: " + editSetTag);
            return edits;
        }

        public static int Edit_SetEditOptions(int index, string editSetTag, string editTag, int suppress, int skipEmpty,
            int skipFailed, int noSkipsOverride)
        {
            Dictionary<string, EditState> edits = LoadedSet(Open(index), index, editSetTag);
            if (edits == null) return 1;
            EditState edit;
            if (!edits.TryGetValue(editTag, out edit))
                return Fail(index, "Edit " + editTag + " is not in edit set " + editSetTag);
            edit.Suppress = suppress != 0;
            edit.SkipEmpty = skipEmpty != 0;
            edit.SkipFailed = skipFailed != 0;
            return 0;
        }

        #endregion

        #region Running edits

        public static int Edit_UpdateRecordByTag(int index, string layoutTag, string data)
        {
            Metafile m = Open(index);
            if (m == null) return 1;
            m.LayoutTag = layoutTag;
            m.Record = data ?? "";
            return 0;
        }

        /// <summary>
        /// The fields that an edit checks, with their values cut from the record by the layout.
        /// </summary>
        private static List<Field> Fields(Metafile m, string editTag)
        {
            DataTable rows = Query(m, @"select f.PKey, f.FieldNumber, f.FieldName, f.LocalName, f.FieldLength, f.DataType, l.StartPos
                from EE_EditFieldsPivot a join EE_Edits e on e.PKey = a.EditPKey join EE_Fields f on f.PKey = a.FieldPKey
                left join (select p.FieldPKey, p.StartPos from EE_LayoutFieldsPivot p join EE_Layouts y on y.PKey = p.LayoutPKey
                    where y.LayoutTag = @p1) l on l.FieldPKey = f.PKey
                where e.EditTag = @p0 order by a.PKey", editTag, m.LayoutTag);
            List<Field> fields = new List<Field>();
            foreach (DataRow row in rows.Rows)
            {
                Field field = new Field();
                field.PKey = Convert.ToInt32(row[0]);
                field.Number = Convert.ToInt32(row[1]);
                field.Name = Text(row[2]);
                field.DisplayName = Text(row[3]) == "" ? field.Name : Text(row[3]);
                field.Length = Convert.ToInt32(row[4]);
                field.DataType = Text(row[5]);
                field.Start = row[6] == DBNull.Value ? 0 : Convert.ToInt32(row[6]);
                field.Value = field.Start < 1 || field.Start > m.Record.Length ? ""
                    : m.Record.Substring(field.Start - 1, Math.Min(field.Length, m.Record.Length - field.Start + 1));
                fields.Add(field);
            }
            return fields;
        }

        private static string BlankMessage(List<Field> fields)
        {
            List<string> blank = fields.Where(f => f.Value.Trim() == "").Select(f => f.DisplayName).ToList();
            return blank.Count == 0 ? null : "Blank field(s): " + string.Join(", ", blank);
        }

        public static int Edit_RunEdits(int index, string editSetTag, string layoutTag, string record, int executeOption,
            ref int totalErrors, IntPtr ptr2object, IntPtr callback)
        {
            Metafile m = Open(index);
            Dictionary<string, EditState> edits = LoadedSet(m, index, editSetTag);
            if (edits == null) return 1;
            m.LayoutTag = layoutTag;
            m.Record = record ?? "";
            CallbackRunEdits report = Callback<CallbackRunEdits>(callback);
            totalErrors = 0;
            foreach (KeyValuePair<string, EditState> edit in edits)
            {
                EditState state = edit.Value;
                if (state.Suppress)
                    continue;
                if (state.SkipFailed && totalErrors > 0)
                {
                    state.Skips++;
                    continue;
                }
                string message = BlankMessage(Fields(m, edit.Key));
                if (message == null)
                    continue;
                if (state.SkipEmpty)
                {
                    state.Skips++;
                    continue;
                }
                state.Errors++;
                totalErrors++;
                report(ptr2object, edit.Key, state.Name, "", "ERROR", message);
            }
            return 0;
        }

        public static int Edit_GetEditDetails(int index, string editTag, IntPtr ptr2object, IntPtr callback)
        {
            Metafile m = Open(index);
            if (m == null) return 1;
            CallbackDisplayDataRecord report = Callback<CallbackDisplayDataRecord>(callback);
            List<Field> fields = Fields(m, editTag);
            for (int i = 0; i < fields.Count; i++)
            {
                Field f = fields[i];
                report(ptr2object, f.PKey, f.Start, f.Number, i + 1, f.Name, f.DisplayName, f.Length, f.DataType, f.Value);
            }
            return 0;
        }

        public static int Edit_DebugEdit(int index, string editTag, string layoutTag, string data, IntPtr ptr2object,
            IntPtr debugCallback, IntPtr variablesCallback, IntPtr fieldsCallback, IntPtr errorCallback)
        {
            Metafile m = Open(index);
            if (m == null) return 1;
            DataTable edit = Query(m, "select EditName from EE_Edits where EditTag = @p0", editTag);
            if (edit.Rows.Count == 0)
                return Fail(index, "Edit not found: " + editTag);
            m.LayoutTag = layoutTag;
            m.Record = data ?? "";
            List<Field> fields = Fields(m, editTag);
            CallbackDebugFunction reportLine = Callback<CallbackDebugFunction>(debugCallback);
            CallbackDebugVarsFunction reportVariable = Callback<CallbackDebugVarsFunction>(variablesCallback);
            CallbackDebugFieldsFunction reportField = Callback<CallbackDebugFieldsFunction>(fieldsCallback);
            for (int i = 0; i < fields.Count; i++)
            {
                reportLine(ptr2object, i + 1, 1, "check that " + fields[i].Name + " is not blank");
                reportVariable(ptr2object, i + 1, 1, fields[i].Name, fields[i].Value, 1);
                reportField(ptr2object, fields[i].Name);
            }
            string message = BlankMessage(fields);
            if (message != null)
                Callback<CallbackRunEdits>(errorCallback)(ptr2object, editTag, Text(edit.Rows[0][0]), "", "ERROR", message);
            return 0;
        }

        /// <summary>
        /// Per edit of the loaded set, the errors and skips counted since the set was loaded.
        /// </summary>
        public static int Edit_GetRunEditsSummary(int index, string editSetTag, string layoutTag, int includeZeroCounts,
            ref int totalErrors, ref int totalWarnings, ref int totalSkips, ref int totalMessages, ref int totalWarningMessages,
            IntPtr ptr2object, IntPtr callback)
        {
            Dictionary<string, EditState> edits = LoadedSet(Open(index), index, editSetTag);
            if (edits == null) return 1;
            CallbackRunEditsSummary report = Callback<CallbackRunEditsSummary>(callback);
            totalErrors = totalWarnings = totalSkips = totalMessages = totalWarningMessages = 0;
            foreach (KeyValuePair<string, EditState> edit in edits)
            {
                EditState s = edit.Value;
                totalErrors += s.Errors;
                totalMessages += s.Errors;
                totalSkips += s.Skips;
                report(ptr2object, edit.Key, s.Name, "", s.Errors, 0, s.Skips, s.Errors, 0, 0, s.Suppress ? 1 : 0, 0);
            }
            return 0;
        }

        #endregion
    }
}
