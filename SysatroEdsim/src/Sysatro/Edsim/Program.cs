/*
 * Starts the simulator desktop application by reading command-line switches into static flags,
 * copying the object library into place, optionally showing a splash screen and then running the
 * main form. Main must parse the arguments before Start runs, because Start checks NOLOGO and
 * Splash checks MWPHARM. Exceptions that escape startup or the UI thread go to ShowErrorAndExit,
 * which logs them, shows a message box and exits. Under an attached debugger none of these
 * handlers is installed, so exceptions surface in the debugger instead.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Drawing;

using Sysatro.Dialogs;
using Sysatro.Edsim.FileLib;
using System.Diagnostics;

namespace Sysatro.Edsim
{
    static class Program
    {
        /// <summary>
        /// Each flag starts off and only Main's argument scan switches it on. Switch names are
        /// compared after upper-casing, so "tablet" and "TABLET" both count.
        /// </summary>
        public static bool TABLET = false;
        public static bool MWPHARM = false;
        public static bool NOLOGO = false;
        /// <summary>
        /// Holds the last argument whose upper-cased text contains ".EDX", kept in its original
        /// case. It stays null when no argument matches.
        /// </summary>
        public static string FileEDX { get; set; }
        /// <summary>
        /// Set from a ZOOM=value argument. It stays 1 when the argument is absent and is reset to 1
        /// when the value does not parse.
        /// </summary>
        public static double ZOOM = 1d;
        /// <summary>
        /// Kept in a field so asmLoadHandler can write status text to the same splash screen after
        /// Splash returns.
        /// </summary>
        static SplashScreen splash;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.AddMessageFilter(new MsgFilter());
            string[] arg = Environment.GetCommandLineArgs();
            // arg[0] is the executable path, so starting the program under that file name sets the
            // flag even without the MWP switch.
            MWPHARM = arg[0].ToUpper().Contains("MWPHARM++.EXE");
            if (arg.Length > 1)
            {
                for (int i = 1; i < arg.Length; i++)
                {
                    // The checks are independent and one argument can match several of them.
                    // Because this uses Contains, any argument with ".EDX" anywhere qualifies, and
                    // a later match overwrites an earlier one.
                    if (arg[i].ToUpper().Contains(".EDX"))
                    {
                        FileEDX = arg[i];
                    }
                    if (arg[i].ToUpper() == "MWP")
                    {
                        MWPHARM = true;
                    }
                    if (arg[i].ToUpper() == "NOLOGO")
                    {
                        NOLOGO = true;
                    }
                    if (arg[i].ToUpper() == "TABLET")
                    {
                        TABLET = true;
                    }
                    // Example: "zoom=1.5" splits into "zoom" and "1.5" and gives 1.5. "ZOOM" with
                    // no '=' leaves the current value unchanged. Parsing uses the current culture,
                    // so the decimal separator follows system settings.
                    if (arg[i].ToUpper().Contains("ZOOM"))
                    {
                        string[] zoom = arg[i].Split('=');
                        if (zoom.Length > 1)
                        {
                            string val = zoom[1].Trim();
                            // TryParse writes 0 to ZOOM on failure, so the value must be reset to
                            // 1 here.
                            if (double.TryParse(val, out ZOOM) == false)
                                ZOOM = 1d;
                        }
                    }
                }

            }

            // With a debugger attached, Start runs without the catch, so the debugger breaks at
            // the throwing line.
            if (Debugger.IsAttached)
            {
                Start();
                return;
            }
            try
            {
                Start();
            }
            catch (Exception fatalException)
            {
                ShowErrorAndExit(fatalException, "Exception");
            }

        }
        static void Start()
        {
            // The handlers are installed only when no debugger is attached, matching the choice
            // made in Main.
            if (!Debugger.IsAttached)
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ProcessAppException);
            if (!Debugger.IsAttached)
                Application.ThreadException += new ThreadExceptionEventHandler(ProcessThreadException);
            // CatchException sends UI-thread exceptions to ThreadException instead of ending the
            // process. This mode must be set before any window is created, which is why it comes
            // before Splash and MainForm.
            if (!Debugger.IsAttached)
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // On any failure, the copy is retried once after a one-second pause. A second failure
            // propagates to Main's catch and ends the program.
            try
            {
                UpdateLibrary();
            }
            catch
            {
                System.Threading.Thread.Sleep(1000);
                UpdateLibrary();
            }


            if (!NOLOGO)
                Splash();

            // Blocks until the main form closes.
            Application.Run(new MainForm());
        }



        
        /// <summary>
        /// The path is rebuilt on every read, and nothing here creates the folder.
        /// </summary>
        internal static string SyntaxEditorCachePath
        {
            get
            {

                // Example: under the local application data folder this gives ...\Sysatro\Edsim
                // Assembly Repository.
                string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sysatro"),
                    "Edsim Assembly Repository");

                return path;
            }

        }
        /// <summary>
        /// Copy the updated object library from the Objects directory to the Lib directory.
        /// </summary>
        public static void UpdateLibrary()
        {
            // When Objects has no ModObj.dll nothing happens. Otherwise the copy in Lib is
            // overwritten.
            string obj = Application.StartupPath + "\\Objects\\ModObj.dll";
            string lib = Application.StartupPath + "\\Lib\\ModObj.dll";
            string bin = Application.StartupPath + "\\Bin\\Modobj.dll";
            if (File.Exists(obj))
            {
                File.Copy(obj, lib, true);
                File.Copy(obj, lib, true);
            }
        }
        /// <summary>
        /// Restore object library from backup
        /// </summary>
        public static void RestoreLibrary()
        {
            // Copies in the opposite direction, from Bak into Objects. The restored file reaches
            // Lib only on the next UpdateLibrary call.
            string src = Application.StartupPath + "\\Bak\\ModObj.dll";
            string dst = Application.StartupPath + "\\Objects\\ModObj.dll";
            if (File.Exists(src))
            {
                File.Copy(src, dst, true);
            }
        }

        private static void ProcessAppException(object sender, UnhandledExceptionEventArgs e)
        {
            ShowErrorAndExit(e.ExceptionObject, "AppException");
        }

        private static void ProcessThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ShowErrorAndExit(e.Exception, "ThreadException");
        }
        private static void HandleUnhandledException(object o)
        {
            ShowErrorAndExit(o, "UnhandledException");
        }

        /// <summary>
        /// Only Exception objects are logged and shown. Any other object goes straight to
        /// Application.Exit with no message.
        /// </summary>
        private static void ShowErrorAndExit(object obj, string context)
        {
            string msg = null;
            Exception e = obj as Exception;
            if (e != null)
            {
                msg = "Error      : " + e.Message +
                    " (" + context + ")\r\n";

                if (e.InnerException != null)
                    msg += "Details    : " + e.InnerException.Message + "\r\n";
                if (e.Source != null)
                    msg += "Source     : " + e.Source.ToString() + "\r\n";
                if (e.StackTrace != null)
                {
                    msg += "Stacktrace :\r\n";
                    msg += e.StackTrace.ToString();
                }
                // Line breaks become "-" so the whole report fits on a single log line.
                LogFile.Write(msg.Replace("\r\n","-"));

                MessageBoxEx.Show(msg, "An error occurred",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Application.Exit();
        }
        /// <summary>
        /// Show application Splash screen
        /// and report loaded assemblies
        /// </summary>
        private static void Splash()
        {
            splash = SplashScreen.Current;

            string resource = "";
            // The splash image depends on whether the program runs as MWPHARM.
            if (!MWPHARM)
            {
                resource = "Edsim2.png";
            }
            else
            {
                resource = "MwPharm2.png";

            }
            // Resources are matched by name ending, so namespace prefixes in manifest names don't
            // matter.
            Stream stream = GetResourceStream(resource);
            splash.SetBackgroundImage = new Bitmap(stream);
            splash.SetFade = true;


            splash.ShowSplashScreen();



            // Shows the file version read from the executing assembly's file on disk.
            splash.SetInfo = "Version " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Subscribed only after the splash is shown, so only assemblies loaded from now on
            // appear in the status. The one-second sleep keeps the splash visible before MainForm
            // is built.
            currentDomain.AssemblyLoad += new AssemblyLoadEventHandler(asmLoadHandler);
            System.Threading.Thread.Sleep(1000);
        }
        public static Stream GetResourceStream(string resource)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            string[] names = assembly.GetManifestResourceNames();
            foreach (string name in names)
            {
                // The first manifest name that ends with the requested name wins.
                if (name.EndsWith(resource))
                {
                    return assembly.GetManifestResourceStream(name);
                }
            }
            // Null means no embedded resource ends with that name.
            return null;
        }

        static void asmLoadHandler(object sender, AssemblyLoadEventArgs args)
        {
            splash.SetStatus = "Loading Assembly: " + args.LoadedAssembly.GetName().Name + " ...";

        }
        private static void PreLoad()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                LoadReferencedAssembly(assembly);
            }

        }
        /// <summary>
        /// Recursively loads each referenced assembly whose full name is not yet loaded in the
        /// domain, then walks that assembly's own references.
        /// </summary>
        private static void LoadReferencedAssembly(Assembly assembly)
        {
            AssemblyName[] names = assembly.GetReferencedAssemblies();
            foreach (AssemblyName name in names)
            {
                // Check if loaded
                if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName == name.FullName))
                {
                    LoadReferencedAssembly(Assembly.Load(name));
                }
            }
        }

    }
}
