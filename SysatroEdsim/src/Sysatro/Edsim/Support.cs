using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace Sysatro.Edsim
{
    /// <summary>
    /// Command manager of the inputs workbook, through which the sheet's copy and paste run.
    /// </summary>
    public class EdsimCommandManager : CommandManager
    {
        public EdsimCommandManager(IWorkbookSet workbookSet) : base(workbookSet) { }
    }

    /// <summary>
    /// Pictures for the clipboard: a chart drawn into a metafile file, and a metafile put on the
    /// clipboard.
    /// </summary>
    public static class ClipboardMetafileHelper
    {
        /// <summary>
        /// Records the image as an enhanced metafile; where GDI+ cannot record one, or records one it
        /// cannot read back (libgdiplus under Mono), the file holds the image as a PNG.
        /// </summary>
        public static void CreateMetafile(SpreadsheetGear.Drawing.Image image, string file)
        {
            using (Bitmap bitmap = image.GetBitmap())
            {
                if (Type.GetType("Mono.Runtime") != null) bitmap.Save(file, ImageFormat.Png);
                else try
                {
                    using (var reference = Graphics.FromImage(bitmap))
                    {
                        IntPtr hdc = reference.GetHdc();
                        using (var metafile = new Metafile(file, hdc, EmfType.EmfPlusDual))
                        using (var g = Graphics.FromImage(metafile))
                            g.DrawImage(bitmap, 0, 0);
                        reference.ReleaseHdc(hdc);
                    }
                }
                catch (Exception e) when (e is NotImplementedException || e is ArgumentException || e is ExternalException)
                {
                    bitmap.Save(file, ImageFormat.Png);
                }
            }
        }

        public static bool PutEnhMetafileOnClipboard(IntPtr hwnd, Image metafile)
        {
            Clipboard.SetImage(metafile);
            return true;
        }
    }

    /// <summary>
    /// The program's name and the suffix of its edition, as captions and messages show them.
    /// </summary>
    public static class Release
    {
        public const string PROGRAMEXT = "++";
        public const string PROGRAMNAME = "Edsim" + PROGRAMEXT;
    }

    /// <summary>
    /// Constants of the program.
    /// </summary>
    public static class ConstLib
    {
        /// <summary>
        /// File extensions, lower case with the dot, as compared with Path.GetExtension.
        /// </summary>
        public static class FileExt
        {
            public const string Csh = ".csh", Dll = ".dll", Xml = ".xml", Txt = ".txt", Log = ".log", Wmf = ".wmf", Zip = ".zip", Xlsx = ".xlsx";
            /// <summary>The macro script: a C# model script.</summary>
            public const string Macro = Csh;
        }
    }
}

namespace Sysatro.Edsim.Classes
{
    /// <summary>
    /// Namespace prefix and assembly suffix of the object library's types.
    /// </summary>
    public static class Get
    {
        public const string fullName = "Sysatro.Edsim.ModObj.";
        public const string nameSpace = ",ModObj";
    }
}
