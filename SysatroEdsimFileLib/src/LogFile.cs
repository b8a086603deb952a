using System;
using System.IO;
using System.Windows.Forms;

namespace Sysatro.Edsim.FileLib
{
    /// <summary>
    /// The program's log file beside the user's data: one time-stamped line per entry.
    /// </summary>
    public static class LogFile
    {
        public static void Write(string line)
        {
            try
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sysatro");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "Edsim.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + line + Environment.NewLine);
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// The program's message filter: it lets every message through.
    /// </summary>
    public class MsgFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            return false;
        }
    }
}
