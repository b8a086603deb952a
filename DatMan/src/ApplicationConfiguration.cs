using System.Drawing.Drawing2D;
using System.Security.Cryptography;
using System.Windows.Forms;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.PatLib;
using OfficeOpenXml;
#pragma warning disable CA1416
namespace DatMan
{
  static class ApplicationConfiguration
  {
    /// <summary>
    ///  Define any high-DPI settings and call methods required when your application starts.
    /// </summary>
    public static void Initialize()
    {
      // To customize application configuration such as set high DPI settings or default font,
      // see https://aka.ms/applicationconfiguration.
      Application.EnableVisualStyles();
      // Uses GDI+ text rendering as the default for controls that support both renderers.
      Application.SetCompatibleTextRenderingDefault(false);
    }
  }

  /// <summary>
  /// Reports status text, with an optional percentage when the progress is known.
  /// </summary>
  public delegate void ProgressProc(string status, int? percent = null);
}
