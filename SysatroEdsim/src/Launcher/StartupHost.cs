/*
 * Starts the Windows Forms application. It validates a license, reads command-line switches into
 * static fields, installs global exception handlers, copies a configuration file, can show a
 * splash screen, and then runs the main form. Main parses all arguments before calling Init, so
 * the flags that Init and ShowSplash read are already set. Outside a debugger, errors are routed
 * to AppErrorHandler, which logs and shows them and then exits. While the splash is up, an
 * assembly-load handler writes each newly loaded assembly's name to its status line.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Drawing;
using Sysatro.Dialogs;
using Sysatro.Edsim.FileLib;
namespace Launcher
{
    [System.ComponentModel.LicenseProvider(typeof(LicensedType))]
    static class StartupHost
    {
        public static bool IsSilentMode = false;
        public static bool UseAlternateSplash = false;
        public static bool NoSplash = false;
        /// <summary>
        /// Stays 1.0 unless an argument matches the scale test in Main. A value after '=' that does
        /// not parse also resets it to 1.
        /// </summary>
        public static double ScaleFactor = 1.0;
        static string _inputFile;
        /// <summary>
        /// Assigned only in ShowSplash. CurrentDomain_AssemblyLoad dereferences it, and it is safe
        /// to do so only because that handler is subscribed after this field is assigned.
        /// </summary>
        static SplashScreen _Splash;

        /// <summary>
        /// Runs before the first use of any member of StartupHost. LicenseManager.Validate throws a
        /// LicenseException when no valid license is granted, and Main repeats the same check.
        /// </summary>
        static StartupHost()
        {
            System.ComponentModel.LicenseManager.Validate(typeof(Sysatro.Edsim.MainDB));
        }

        public static string InputFile
        {
            get { return _inputFile; }
            set { _inputFile = value; }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            System.ComponentModel.LicenseManager.Validate(typeof(Sysatro.Edsim.MainDB));

            Application.AddMessageFilter(new MsgFilter());

            string[] args = Environment.GetCommandLineArgs();

            // args[0] is the executable path. A later switch can also set this flag, but no switch
            // clears it.
            UseAlternateSplash = args[0].ToUpper().Contains(StringLookup.ek5CqGr4w2(51820));

            if (args.Length > 1)
            {
                // Each argument is upper-cased and tested against every switch independently, so
                // one argument can set several fields. If several arguments pass the input-file
                // test, the last one wins.
                for (int i = 1; i < args.Length; i++)
                {
                    if (args[i].ToUpper().Contains(StringLookup.ek5CqGr4w2(51850)))
                    {
                        InputFile = args[i];
                    }
                    if (args[i].ToUpper() == StringLookup.ek5CqGr4w2(51862))
                    {
                        UseAlternateSplash = true;
                    }
                    if (args[i].ToUpper() == StringLookup.ek5CqGr4w2(51872))
                        NoSplash = true;
                    if (args[i].ToUpper() == StringLookup.ek5CqGr4w2(51888))
                        IsSilentMode = true;
                    if (args[i].ToUpper().Contains(StringLookup.ek5CqGr4w2(51904)))
                    {
                        // For an argument like "X=1.5", t[1] is "1.5" and ScaleFactor becomes 1.5.
                        // For "X=1=2" only "1" is parsed. Without '=', the value is left
                        // unchanged. TryParse uses the current culture's decimal separator.
                        string[] t = args[i].Split('=');
                        if (t.Length > 1)
                        {
                            if (!double.TryParse(t[1].Trim(), out ScaleFactor))
                                ScaleFactor = 1;
                        }
                    }
                }
            }

            // Under a debugger, Init runs unguarded so that exceptions break into the debugger
            // instead of ending in a message box.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                Init();
            }
            else
            {
                try
                {
                    Init();
                }
                catch (Exception ex)
                {
                    AppErrorHandler(ex, StringLookup.ek5CqGr4w2(51916));
                }
            }
        }

        private static void Init()
        {
            // The handlers and CatchException mode apply only without a debugger.
            // SetUnhandledExceptionMode must run before any window is created, so these lines stay
            // ahead of Application.Run.
            if (!System.Diagnostics.Debugger.IsAttached) AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);
            if (!System.Diagnostics.Debugger.IsAttached) Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ThreadException);
            if (!System.Diagnostics.Debugger.IsAttached) Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            // Both calls must come before the first form is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // A failed copy is retried once after one second. A second failure escapes Init and
            // reaches the catch in Main.
            try
            {
                CopyDefaultConfig();
            }
            catch
            {
                System.Threading.Thread.Sleep(1000);
                CopyDefaultConfig();
            }

            // The splash is shown before the main form is constructed, so assembly loads caused by
            // MainForm appear on its status line.
            if (!NoSplash) ShowSplash();

            // Blocks until the main form closes.
            Application.Run(new Sysatro.Edsim.MainForm());
        }

        /// <summary>
        /// Nests two fixed folder names under the user's local application data folder.
        /// </summary>
        internal static string GetAppDataPath()
        {
            return Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), StringLookup.ek5CqGr4w2(51938)), StringLookup.ek5CqGr4w2(51958));
        }
        /// <summary>
        /// Overwrites the destination file with the source file from the startup folder. If the
        /// source is absent, nothing happens.
        /// </summary>
        public static void CopyDefaultConfig()
        {
            string fromFile = Application.StartupPath + StringLookup.ek5CqGr4w2(52012);
            string toFile = Application.StartupPath + StringLookup.ek5CqGr4w2(52054);
            string log = Application.StartupPath + StringLookup.ek5CqGr4w2(52088);
            if (System.IO.File.Exists(fromFile))
            {
                System.IO.File.Copy(fromFile, toFile, true);
                System.IO.File.Copy(fromFile, toFile, true);
            }
        }
        /// <summary>
        /// Same pattern as CopyDefaultConfig, with a different source and destination pair.
        /// </summary>
        public static void RestoreConfig()
        {
            string fromFile = Application.StartupPath + StringLookup.ek5CqGr4w2(52122);
            string toFile = Application.StartupPath + StringLookup.ek5CqGr4w2(52156);
            if (System.IO.File.Exists(fromFile))
            {
                System.IO.File.Copy(fromFile, toFile, true);
            }
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            AppErrorHandler(e.ExceptionObject, StringLookup.ek5CqGr4w2(52198));
        }

        private static void ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            AppErrorHandler(e.Exception, StringLookup.ek5CqGr4w2(52226));
        }

        private static void ShowThreadExceptionDialog(object ex)
        {
            AppErrorHandler(ex, StringLookup.ek5CqGr4w2(52260));
        }

        /// <summary>
        /// With a debugger attached this does nothing. Otherwise it builds a report: the outer
        /// message and context m, then the inner exception message, source and stack trace, each
        /// only when present. It logs the report with one substring replaced and shows it
        /// unaltered. An object that is not an Exception skips logging and display but still causes
        /// an exit.
        /// </summary>
        static void AppErrorHandler(object obj, string m)
        {
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                if (obj is System.Exception)
                {
                    Exception ex = (obj) as System.Exception;
                    string msg = StringLookup.ek5CqGr4w2(52300) + ex.Message + StringLookup.ek5CqGr4w2(52330) + m +
                        StringLookup.ek5CqGr4w2(52338);
                    if (ex.InnerException != null)
                        msg += StringLookup.ek5CqGr4w2(52348) + ex.InnerException.Message + StringLookup.ek5CqGr4w2(52378);
                    if (ex.Source != null)
                        msg += StringLookup.ek5CqGr4w2(52386) + ex.Source.ToString() + StringLookup.ek5CqGr4w2(52416);
                    if (ex.StackTrace != null)
                    {
                        msg += StringLookup.ek5CqGr4w2(52424);
                        msg += ex.StackTrace.ToString();
                    }
                    LogFile.Write(msg.Replace(StringLookup.ek5CqGr4w2(52456), StringLookup.ek5CqGr4w2(52464)));
                    MessageBoxEx.Show(msg, StringLookup.ek5CqGr4w2(52470), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                }

                // Application.Exit closes all open forms. When reached from Main's catch, the
                // application ends.
                Application.Exit();
            }
        }

        private static void ShowSplash()
        {
            _Splash = Sysatro.Dialogs.SplashScreen.Current;

            string splashname;
            // The name selects which embedded image the splash uses. OpenEmbeddedResource returns
            // null when nothing matches.
            if (!UseAlternateSplash) splashname = StringLookup.ek5CqGr4w2(52508);
            else splashname = StringLookup.ek5CqGr4w2(52532);
            System.IO.Stream splashicon = OpenEmbeddedResource(splashname);
            _Splash.SetBackgroundImage = new Bitmap(splashicon);
            _Splash.SetFade = true;



            _Splash.ShowSplashScreen();
            // Appends the file version of the running executable.
            _Splash.SetInfo = StringLookup.ek5CqGr4w2(52560) + System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;

            // Only assemblies loaded after this point are reported. The handler stays subscribed
            // for the life of the process.
            AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(CurrentDomain_AssemblyLoad);
            // Keeps the splash visible for at least one second before the main form is built.
            System.Threading.Thread.Sleep(1000);
            
        }


        /// <summary>
        /// Manifest resource names carry a namespace prefix, so a suffix match is used. The first
        /// name in enumeration order wins, and null is returned when none matches.
        /// </summary>
        public static System.IO.Stream OpenEmbeddedResource(string name)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            
            var resources = assembly.GetManifestResourceNames();
            foreach (var x in resources)
            {
                if (x.EndsWith(name))
                    return assembly.GetManifestResourceStream(x);
            }
            return null;
        }

        static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs e)
        {
            _Splash.SetStatus = StringLookup.ek5CqGr4w2(52580) + e.LoadedAssembly.GetName().Name + StringLookup.ek5CqGr4w2(52620);
        }

        /// <summary>
        /// Walks every assembly currently loaded and eagerly loads their references.
        /// </summary>
        static void AssemblyLoad()
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                AssemblyLoad(a);
            }

        }

        /// <summary>
        /// Recurses into each newly loaded reference. A reference whose FullName already appears
        /// among loaded assemblies is skipped, which ends the recursion. Assembly.Load throws if a
        /// reference cannot be found.
        /// </summary>
        static void AssemblyLoad(Assembly a)
        {
            AssemblyName[] names = a.GetReferencedAssemblies();
            for (int i=0; i<names.Length; i++)
            {
                AssemblyName name = names[i];
                if (!AppDomain.CurrentDomain.GetAssemblies().Any(w => w.FullName == name.FullName))
                {
                    AssemblyLoad(Assembly.Load(name));
                }
            }
        }
    }
}
