using System.IO;
using System.Text;

namespace Sysatro.Edsim.FileLib
{
    /// <summary>
    /// Whole-file text reading and writing.
    /// </summary>
    public static class FileExt
    {
        /// <summary>
        /// The whole text of the file with its line ends as they are; null when the file is missing
        /// or cannot be read.
        /// </summary>
        public static string ReadFile(this string file)
        {
            try
            {
                return File.ReadAllText(file);
            }
            catch (IOException) { return null; }
            catch (System.UnauthorizedAccessException) { return null; }
        }

        /// <summary>
        /// Creates or overwrites the file with the text as given (UTF-8).
        /// </summary>
        public static void WriteFile(string file, string text)
        {
            File.WriteAllText(file, text, new UTF8Encoding(false));
        }
    }
}
