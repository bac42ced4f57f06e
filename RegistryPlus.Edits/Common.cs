/*
 * Reads the engine's queued errors for one metafile index through APIWrapper and joins them into a
 * single string.
 */
namespace RegistryPlus.Edits
{
    using EDITS50Wrapper;
    using System.Text;

    public static class Common
    {
        /// <summary>
        /// The engine's error texts for a metafile index, one per line.
        /// </summary>
        public static string GetEngineErrors(int metafileIndex)
        {
            int count = 0;
            APIWrapper.Edit_GetEngineErrorsCount(metafileIndex, ref count);
            StringBuilder errors = new StringBuilder();
            // Errors are numbered from 1 to count, so a count of 0 skips the loop and gives an
            // empty string.
            for (int i = 1; i <= count; i++)
            {
                StringBuilder errBuffer = new StringBuilder(1000);
                APIWrapper.Edit_GetEngineErrorByIndex(metafileIndex, i, errBuffer, 1000);
                errors.AppendLine(errBuffer.ToString().Trim());
            }
            return errors.ToString();
        }
    }
}
