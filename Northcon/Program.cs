using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using nconv21;

namespace Northcon
{
    /// <summary>
    /// The program's start. With no argument it opens the user-defined dictionary editor; with a
    /// version 18 flat file it converts the file to version 21 XML and lists the cases that need
    /// manual review.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The same file names that NorthCon21.Initialize uses.
            Global.BaseDictionaryName_18 = "naaccr_18_base.xml";
            Global.UserDefinedDictionaryName_18 = "UserDefined_V18.xml";
            Global.BaseDictionaryName_21 = "naaccr_21_base.xml";
            Global.UserDefinedDictionaryName_21 = "UserDefined_V21.xml";

            if (args.Length == 0)
            {
                Application.Run(new NAACCRDictionaryForm());
                return;
            }

            NorthCon21 converter = new NorthCon21();
            if (!converter.Initialize() || !converter.VerifyDataFile(args[0]) || converter.ConvertTo21(args[0]) == "")
                return;

            // One column per field of ManualReviewItems, named without its "s" prefix:
            // SectionNumber, Title and Description, and the fields that identify the case.
            ManualReview review = new ManualReview();
            FieldInfo[] fields = typeof(NorthCon21.ManualReviewItems).GetFields();
            foreach (FieldInfo field in fields)
                review.dtManualReview.Columns.Add(field.Name.Substring(1));
            foreach (NorthCon21.ManualReviewItems item in converter.ManualReviewList)
            {
                DataRow row = review.dtManualReview.NewRow();
                foreach (FieldInfo field in fields)
                    row[field.Name.Substring(1)] = field.GetValue(item);
                review.dtManualReview.Rows.Add(row);
            }
            Application.Run(review);
        }

        /// <summary>
        /// The folder of the executable.
        /// </summary>
        public static string GetAppFolder()
        {
            return Path.GetDirectoryName(Application.ExecutablePath);
        }
    }
}
