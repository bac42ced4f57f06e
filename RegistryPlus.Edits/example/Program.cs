/*
 * A command-line driver for EditsEngine. It opens the metafile, prints its layouts and edit sets,
 * and turns the chosen names (or the first listed) into tags. It then loads that edit set and runs
 * it on each line of the record file, printing each returned error with its fields. Last, it asks
 * for a run summary and prints error and skip totals, overall and per edit name.
 */
namespace RegistryPlus.Edits.Example
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Runs an edit set of a metafile on each line of a record file:
    /// EditsExample metafile.smf records.txt [edit set name] [layout name]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both the metafile and the record file are required; exit code 1 marks a usage error,
            // 0 a finished run.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: EditsExample metafile.smf records.txt [edit set name] [layout name]");
                return 1;
            }
            EditsEngine engine = new EditsEngine();
            engine.Initialize(args[0]);

            List<string> layouts = engine.GetRecordLayouts();
            List<string> editsets = engine.GetEditsets();
            Console.WriteLine("Layouts: " + string.Join(", ", layouts));
            Console.WriteLine("Edit sets: " + string.Join(", ", editsets));

            // Without the third and fourth arguments, the first listed edit set and layout are
            // used; names become tags, which the later engine calls take.
            string editsetTag = engine.GetEditsetTagByName(args.Length > 2 ? args[2] : editsets[0]);
            string layoutTag = engine.GetLayoutTagByName(args.Length > 3 ? args[3] : layouts[0]);
            // The edit set is loaded once, with the same tags that RunEditset and RunEditsSummary
            // are given below.
            engine.LoadEditset(editsetTag, layoutTag);

            int line = 0;
            foreach (string record in File.ReadLines(args[1]))
            {
                // line counts from 1, so the file's first line is reported as Record 1.
                line++;
                foreach (EditError error in engine.RunEditset(editsetTag, layoutTag, record, 0))
                {
                    Console.WriteLine("Record " + line + ": " + error.EditName + ": " + error.Message);
                    foreach (ErrorField field in error.ErrorFields)
                        Console.WriteLine("    " + field.FieldName + " [" + field.FieldNumber + "] at " + field.StartPos + ": '" + field.Value + "'");
                }
            }

            int errors = 0, warnings = 0, skips = 0, messages = 0, warningMessages = 0;
            engine.RunEditsSummary(editsetTag, layoutTag, 0, ref errors, ref warnings, ref skips, ref messages, ref warningMessages);
            Console.WriteLine("Summary: " + errors + " errors, " + skips + " skips");
            // Per edit name, the counts that engine.dctEditName_vs_ErrorCount holds after the
            // summary call.
            foreach (KeyValuePair<string, EditsEngine.ErrorCount> count in engine.dctEditName_vs_ErrorCount)
                Console.WriteLine("    " + count.Key + ": " + count.Value.iErrorRecords + " errors, " + count.Value.iSkips + " skips");
            return 0;
        }
    }
}
