/*
 * Starts the desktop application: it checks the license, reads command-line switches into static
 * flags, installs crash handlers, copies default files, optionally shows a splash screen and then
 * runs the main form. Main parses the arguments first, because RunApplication, ShowSplash and
 * other code read the flags it sets. Outside a debugger, any exception from startup, from the UI
 * thread or from any other thread ends in ShowFatalError, which logs it, shows it and exits. The
 * texts for switches, paths, resource names and messages come from
 * AssemblyLoader.ReadBootstrapText at fixed offsets and are not in the source.
 */
namespace Launcher
{
    using Licensing;
    using Sysatro.Dialogs;
    using Sysatro.Edsim;
    using Sysatro.Edsim.FileLib;
    using SecureLoader;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// LicenseManager.Validate checks this type with the provider named here and throws when no
    /// valid license is granted.
    /// </summary>
    [LicenseProvider(typeof(ActivationLicenseProvider))]
    internal static class ProgramStarter
    {
        /// <summary>
        /// These flags are public and static so that the rest of the program can read the switches
        /// once Main has parsed them.
        /// </summary>
        public static bool ExtendedMode;
        public static bool AlternateEdition;
        public static bool SuppressSplash;
        /// <summary>
        /// Stays 1.0 unless a scale argument carries a number that can be parsed.
        /// </summary>
        public static double ScaleFactor;
        private static SplashScreen splashScreen;
        private static string startupFile;
        
        /// <summary>
        /// The license is checked before any static member is used; a throw here leaves the type
        /// uninitialized, so nothing in the class can run.
        /// </summary>
        static ProgramStarter()
        {
            LicenseManager.Validate(typeof(ProgramStarter));
            ExtendedMode = false;
            AlternateEdition = false;
            SuppressSplash = false;
            ScaleFactor = 1.0;
        }

        public static string StartupFile
        {
            get
            {
                return startupFile;
            }
            set
            {
                startupFile = value;
            }
        }

        [STAThread]
        private static void Main()
        {
            LicenseManager.Validate(typeof(ProgramStarter));
            Application.AddMessageFilter(new MsgFilter());
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            // Element 0 is the program path, so the edition can come from the executable's name as
            // well as from a switch.
            AlternateEdition = commandLineArgs[0].ToUpper().Contains(AssemblyLoader.ReadBootstrapText(43710));
            if (commandLineArgs.Length > 1)
            {
                // Each argument is upper-cased and tested against every check with no else, so one
                // argument can set several things, and a later startup-file match replaces an
                // earlier one.
                for (int i = 1; i < commandLineArgs.Length; i++)
                {
                    if (commandLineArgs[i].ToUpper().Contains(AssemblyLoader.ReadBootstrapText(43740)))
                    {
                        StartupFile = commandLineArgs[i];
                    }
                    if (commandLineArgs[i].ToUpper() == AssemblyLoader.ReadBootstrapText(43752))
                    {
                        AlternateEdition = true;
                    }
                    if (commandLineArgs[i].ToUpper() == AssemblyLoader.ReadBootstrapText(43762))
                    {
                        SuppressSplash = true;
                    }
                    if (commandLineArgs[i].ToUpper() == AssemblyLoader.ReadBootstrapText(43778))
                    {
                        ExtendedMode = true;
                    }
                    if (commandLineArgs[i].ToUpper().Contains(AssemblyLoader.ReadBootstrapText(43794)))
                    {
                        // Only the text between the first and second '=' is used; for example
                        // "X=1.5" gives 1.5, and "X=" gives an empty string, which fails to parse.
                        string[] strArray2 = commandLineArgs[i].Split('=');
                        if (strArray2.Length > 1)
                        {
                            string s = strArray2[1].Trim();
                            // TryParse uses the current culture and writes 0 on failure, so the
                            // value is set back to 1.0.
                            if (!double.TryParse(s, out ScaleFactor))
                            {
                                ScaleFactor = 1.0;
                            }
                        }
                    }
                }
            }
            // With a debugger attached, exceptions are not caught, so the debugger stops where
            // they are thrown.
            if (Debugger.IsAttached)
            {
                RunApplication();
            }
            else
            {
                try
                {
                    RunApplication();
                }
                catch (Exception exception)
                {
                    ShowFatalError(exception, AssemblyLoader.ReadBootstrapText(43806));
                }
            }
        }

        private static void RunApplication()
        {
            // The three crash hooks are skipped under a debugger for the same reason as in Main.
            if (!Debugger.IsAttached)
            {
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
            }
            if (!Debugger.IsAttached)
            {
                Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
            }
            if (!Debugger.IsAttached)
            {
                // CatchException sends UI-thread exceptions to OnThreadException; WinForms only
                // accepts this call before the first window is created.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The copies run before any window exists, and a failing copy reaches the catch in
            // Main.
            CopyDefaultFiles();
            if (!SuppressSplash)
            {
                ShowSplash();
            }
            // Blocks until the main form closes.
            Application.Run(new MainForm());
        }

        /// <summary>
        /// Builds the path again on every read under the user's local application data folder; it
        /// does not create the folder.
        /// </summary>
        internal static string AppDataFolder
        {
            get
            {
                string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AssemblyLoader.ReadBootstrapText(43828)), AssemblyLoader.ReadBootstrapText(43848));
                return path;
            }
        }

        /// <summary>
        /// Copies one source file from the program folder over two destination files there,
        /// replacing them; when the source is missing, nothing happens.
        /// </summary>
        public static void CopyDefaultFiles()
        {
            string str = Application.StartupPath + AssemblyLoader.ReadBootstrapText(43902);
            string destFileName = Application.StartupPath + AssemblyLoader.ReadBootstrapText(43944);
            string str3 = Application.StartupPath + AssemblyLoader.ReadBootstrapText(43978);
            if (File.Exists(str))
            {
                File.Copy(str, destFileName, true);
                File.Copy(str, str3, true);
            }
        }

        /// <summary>
        /// Copies a single file inside the program folder, replacing the target; nothing happens
        /// when the source is missing.
        /// </summary>
        public static void CopyTemplateFile()
        {
            string str = Application.StartupPath + AssemblyLoader.ReadBootstrapText(44012);
            string destFileName = Application.StartupPath + AssemblyLoader.ReadBootstrapText(44046);
            if (File.Exists(str))
            {
                File.Copy(str, destFileName, true);
            }
        }

        private static void OnUnhandledException(object a, UnhandledExceptionEventArgs e)
        {
            ShowFatalError(e.ExceptionObject, AssemblyLoader.ReadBootstrapText(44088));
        }

        private static void OnThreadException(object a, ThreadExceptionEventArgs e)
        {
            ShowFatalError(e.Exception, AssemblyLoader.ReadBootstrapText(44116));
        }

        /// <summary>
        /// When a is not an Exception, nothing is logged or shown and the application still exits.
        /// Otherwise the report holds the message and context, then the inner exception's message,
        /// the source and the stack trace, each only when present.
        /// </summary>
        private static void ShowFatalError(object a, string e)
        {
            Exception exception = a as Exception;
            if (exception != null)
            {
                string str = AssemblyLoader.ReadBootstrapText(44190) + exception.Message + AssemblyLoader.ReadBootstrapText(44220) + e + AssemblyLoader.ReadBootstrapText(44228);
                if (exception.InnerException != null)
                {
                    str = str + AssemblyLoader.ReadBootstrapText(44238) + exception.InnerException.Message + AssemblyLoader.ReadBootstrapText(44268);
                }
                if (exception.Source != null)
                {
                    str = str + AssemblyLoader.ReadBootstrapText(44276) + exception.Source.ToString() + AssemblyLoader.ReadBootstrapText(44306);
                }
                if (exception.StackTrace != null)
                {
                    str = str + AssemblyLoader.ReadBootstrapText(44314);
                    str = str + exception.StackTrace.ToString();
                }
                // The log gets a copy with one substring replaced, while the message box shows the
                // text unchanged.
                LogFile.Write(str.Replace(AssemblyLoader.ReadBootstrapText(44346), AssemblyLoader.ReadBootstrapText(44354)));
                MessageBoxEx.Show(str, AssemblyLoader.ReadBootstrapText(44360), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            Application.Exit();
        }

        private static void ShowSplash()
        {
            splashScreen = SplashScreen.Current;
            // AlternateEdition picks which embedded image serves as the splash background.
            string path = !AlternateEdition ? AssemblyLoader.ReadBootstrapText(44420) : AssemblyLoader.ReadBootstrapText(44444);
            Stream stream = GetResourceStream(path);
            splashScreen.SetBackgroundImage = new Bitmap(stream);
            // Fade must be set before ShowSplashScreen, because the form's Load handler reads it
            // to start fading in from opacity 0.
            splashScreen.SetFade = true;
            splashScreen.ShowSplashScreen();
            // Set after the window is shown; SetInfo moves the update onto the splash thread when
            // needed.
            splashScreen.SetInfo = AssemblyLoader.ReadBootstrapText(44472) + Application.ProductVersion;
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // From here on, each assembly that loads updates the splash status line.
            currentDomain.AssemblyLoad += new AssemblyLoadEventHandler(OnAssemblyLoad);
            // Keeps startup on hold for one second while the splash is visible.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Returns the stream of the first manifest resource whose name ends with a, so a bare file
        /// name finds a resource under any namespace prefix; returns null when none ends with it.
        /// </summary>
        public static Stream GetResourceStream(string a)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string[] manifestResourceNames = executingAssembly.GetManifestResourceNames();
            foreach (string str in manifestResourceNames)
            {
                if (str.EndsWith(a))
                {
                    return executingAssembly.GetManifestResourceStream(str);
                }
            }
            return null;
        }

        /// <summary>
        /// Runs on whichever thread loaded the assembly; SetStatus moves the label update onto the
        /// splash thread.
        /// </summary>
        private static void OnAssemblyLoad(object a, AssemblyLoadEventArgs e)
        {
            splashScreen.SetStatus = AssemblyLoader.ReadBootstrapText(44492) + e.LoadedAssembly.GetName().Name + AssemblyLoader.ReadBootstrapText(44532);
        }
    }
}
