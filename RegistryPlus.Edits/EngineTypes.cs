namespace RegistryPlus.Edits
{
    using System.Collections.Generic;

    /// <summary>
    /// One column of a metafile table, as GetTableStructure reports it.
    /// </summary>
    public class TableColumn
    {
        public string FieldName { get; set; }
        public string DataType { get; set; }
        public bool Nullable { get; set; }
        public string Default { get; set; }
    }

    /// <summary>
    /// A metafile table and its columns.
    /// </summary>
    public class TableHelper
    {
        public string Name { get; set; }
        public List<TableColumn> Columns { get; set; }
    }

    /// <summary>
    /// One failed edit of a run, with the fields that the edit checks.
    /// </summary>
    public class EditError
    {
        public string Message { get; set; }
        public string MsgType { get; set; }
        public string EditName { get; set; }
        public List<ErrorField> ErrorFields { get; set; }
    }

    /// <summary>
    /// A field of a failed edit, with its value in the record.
    /// </summary>
    public class ErrorField
    {
        public string FieldName { get; set; }
        public int FieldNumber { get; set; }
        public string DisplayName { get; set; }
        public string DataType { get; set; }
        public int StartPos { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// An edit set chosen to run; its execute option overrides the one given to RunEditset.
    /// </summary>
    public class Editset
    {
        public int ExecuteOption { get; set; }
    }
}
