// Stand-in for Microsoft.Office.Interop.Excel: Excel and COM don't run here. It holds only the
// members that ManualReview.WriteToexcel calls; SaveAs writes the cells it was given to the path,
// a row a line, the cells tab-separated.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131 }

    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public interface _Application
    {
        ErrorCheckingOptions ErrorCheckingOptions { get; }
        Workbooks Workbooks { get; }
        bool Visible { get; set; }
        void Quit();
    }

    public class Application : _Application
    {
        public ErrorCheckingOptions ErrorCheckingOptions { get; } = new ErrorCheckingOptions();
        public Workbooks Workbooks { get; } = new Workbooks();
        public bool Visible { get; set; }
        /// <summary>
        /// Quit does nothing in this stub; in Excel it closes the application.
        /// </summary>
        public void Quit() { }
    }

    public class ErrorCheckingOptions
    {
        public bool BackgroundChecking { get; set; }
    }

    public class Workbooks
    {
        public _Workbook Add(object template)
        {
            return new Workbook();
        }
    }

    public interface _Workbook
    {
        Sheets Sheets { get; }
        dynamic ActiveSheet { get; }
        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru,
            object TextCodepage, object TextVisualLayout, object Local);
    }

    public class Workbook : _Workbook
    {
        public Sheets Sheets { get; } = new Sheets();
        public dynamic ActiveSheet { get { return Sheets["Sheet1"]; } }

        /// <summary>
        /// FileFormat is ignored here; Excel saves in the format that FileFormat names.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru,
            object TextCodepage, object TextVisualLayout, object Local)
        {
            Worksheet sheet = Sheets.First;
            int rows = sheet.Values.Keys.Select(k => k.Key).DefaultIfEmpty(0).Max();
            int columns = sheet.Values.Keys.Select(k => k.Value).DefaultIfEmpty(0).Max();
            IEnumerable<string> lines = Enumerable.Range(1, rows).Select(r => string.Join("\t",
                Enumerable.Range(1, columns).Select(c => sheet.Get(r, c))));
            File.WriteAllLines((string)Filename, lines);
        }
    }

    public class Sheets
    {
        internal readonly Worksheet First = new Worksheet { Name = "Sheet1" };

        /// <summary>
        /// Any index gives the one sheet here; in Excel, a name or number with no sheet behind it
        /// throws.
        /// </summary>
        public dynamic this[object index] { get { return First; } }
    }

    public interface _Worksheet
    {
        string Name { get; set; }
        Range Cells { get; }
        Range Columns { get; }
    }

    public class Worksheet : _Worksheet
    {
        internal readonly Dictionary<KeyValuePair<int, int>, string> Values = new Dictionary<KeyValuePair<int, int>, string>();

        public string Name { get; set; }
        public Range Cells { get { return new Range(this); } }
        public Range Columns { get { return new Range(this); } }

        internal string Get(int row, int column)
        {
            string value;
            return Values.TryGetValue(new KeyValuePair<int, int>(row, column), out value) ? value : "";
        }
    }

    /// <summary>
    /// The cells of a sheet, or one cell or column of it. Formatting is kept but not written.
    /// </summary>
    public class Range
    {
        private readonly Worksheet m_sheet;

        public Range(Worksheet sheet)
        {
            m_sheet = sheet;
        }

        public dynamic this[object row, object column]
        {
            // Reading a cell gives a Range over the whole sheet, not that one cell as in Excel.
            get { return new Range(m_sheet); }
            set { m_sheet.Values[new KeyValuePair<int, int>((int)row, (int)column)] = value == null ? "" : value.ToString(); }
        }

        public Font Font { get; } = new Font();
        public object HorizontalAlignment { get; set; }
        public object NumberFormat { get; set; }
        public double ColumnWidth { get; set; }
    }

    public class Font
    {
        public double Size { get; set; }
        public bool Bold { get; set; }
    }
}
