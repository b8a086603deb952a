/*
 * Starts a Windows Forms desktop application. Launcher checks a license, reads command-line
 * switches into public static flags, then calls RunApplication. RunApplication installs global
 * exception handlers, installs a pending copy of the executable if one exists, optionally shows a
 * splash screen and runs MainForm. Failures on these paths reach DisplayException, which logs,
 * shows a message box and exits. ApplyPendingUpdate stages the file that CopyNewEdsim installs on
 * the next start.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using Sysatro.Edsim;
using Sysatro.Edsim.FileLib;
using System.ComponentModel;
using Licensing;
using Sysatro.Dialogs;


namespace Bootstrap
{
    /// <summary>
    /// LicenseManager.Validate asks this provider about the type and throws LicenseException when
    /// no valid license is granted.
    /// </summary>
    [LicenseProvider(typeof(AppLicenseProvider))]
    static class Launcher
    {

        /// <summary>
        /// Set to true by the -DEV switch.
        /// </summary>
        public static bool SilentMode = false;
        /// <summary>
        /// True when the program path contains POSSIM or -DEBUG is passed; ShowSplashScreen then
        /// loads the second embedded image.
        /// </summary>
        public static bool UseAlternateSplash = false;
        /// <summary>
        /// Set by -NOSPLASH; ShowSplashScreen is then skipped, so splashScreen stays null and no
        /// assembly-load handler is attached.
        /// </summary>
        public static bool SkipSplash = false;
        /// <summary>
        /// Parsed from a -THREADFACTOR=value argument under the current culture's number format,
        /// e.g. "-threadfactor=2" gives 2.0.
        /// </summary>
        public static double ScaleFactor = 1.0;
        /// <summary>
        /// Last command-line argument that looks like an absolute path, or null if none was given.
        /// </summary>
        private static string startupFile;
        /// <summary>
        /// Assigned in ShowSplashScreen and used by AssemblyLoadEventHandlerMethod to show status
        /// text.
        /// </summary>
        private static SplashScreen splashScreen;

        /// <summary>
        /// Runs before Main is entered, so this check precedes the one at the start of Main.
        /// </summary>
        static Launcher()
        {
            LicenseManager.Validate(typeof(Launcher));
        }

        public static string GetStartupFile()
        {
            return startupFile;
        }

        public static void SetStartupFile(string value)
        {
            startupFile = value;
        }


        [STAThread]
        static void Main()
        {
            LicenseManager.Validate(typeof(Launcher));

            // add message filter
            Application.AddMessageFilter(new MsgFilter());

            // Interpret command line
            string[] aArgs = System.Environment.GetCommandLineArgs();
            // Element 0 of GetCommandLineArgs is the program's own path, so the test matches the
            // executable name or folder, in any case.
            UseAlternateSplash = aArgs[0].ToUpper().Contains("POSSIM");
            if (aArgs.Length > 1)
            {
                // Starts at 1 to skip the program path; every switch test runs on each argument,
                // so one argument can match several.
                for (int aa = 1; aa < aArgs.Length; aa++)
                {
                    // Any argument containing a drive separator like "C:\" counts as a startup
                    // file; with several, the last one wins.
                    if (aArgs[aa].ToUpper().Contains(":\\"))
                    {
                        SetStartupFile(aArgs[aa]);
                    }

                    if (aArgs[aa].ToUpper() == "-DEBUG")
                    {
                        UseAlternateSplash = true;
                    }
                    if (aArgs[aa].ToUpper() == "-NOSPLASH")
                    {
                        SkipSplash = true;
                    }
                    if (aArgs[aa].ToUpper() == "-DEV")
                    {
                        SilentMode = true;
                    }
                    // Matched as a substring, so an argument without '=' leaves ScaleFactor
                    // unchanged.
                    if (aArgs[aa].ToUpper().Contains("-THREADFACTOR"))
                    {
                        string[] split = aArgs[aa].Split('=');
                        if (split.Length > 1)
                        {
                            string param = split[1].Trim();
                            // TryParse sets the out value to 0 on failure, so the reset is needed,
                            // e.g. "-threadfactor=abc" ends as 1.0.
                            if (!double.TryParse(param, out ScaleFactor)) ScaleFactor = 1.0;
                        }
                    }
                }
            }

            // Under a debugger, exceptions escape Main so the debugger stops where they are
            // thrown; otherwise DisplayException reports them.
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
                catch (Exception ex)
                {
                    DisplayException(ex, "[Main]");
                }
            }
        }

        private static void RunApplication()
        {
            // Catch all exceptions
            if (!Debugger.IsAttached)
            {
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                // Sends UI-thread exceptions to Application.ThreadException; it must be set before
                // any window is created.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            }

            // enable visualstyles
            Application.EnableVisualStyles();
            // Must also run before the first window is created, or it throws
            // InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);

            // the copy can fail (e.g. file still in use), so take a 2nd try
            try
            {
                // A failure here is retried once after one second; a second failure propagates to
                // the catch in Main.
                CopyNewEdsim();
            }
            catch
            {
                Thread.Sleep(1000);
                CopyNewEdsim();
            }
            // The splash is shown before MainForm is constructed, so assemblies loaded during
            // construction appear in its status text.
            if (!SkipSplash) ShowSplashScreen();
            Application.Run(new MainForm());
        }

        internal static string GetUserDataFilePath()
        {
            // Resolves to the Edsim++ folder under the local application data folder, e.g.
            // ...\AppData\Local\Edsim++\UserSetting.json; the folder is not created here.
            string aFileName = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Edsim++"), "UserSetting.json");
            return aFileName;
        }



        /// <summary>
        /// copy a pending new version of the program over the executable in the startup directory
        /// </summary>
        static public void CopyNewEdsim()
        {
            string fileoldname = Application.StartupPath + @"\Edsim++_vNext.exe";
            string filenewname = Application.StartupPath + @"\Edsim++.exe";
            // Does nothing when no pending copy exists; the pending file stays in place after
            // copying.
            if (File.Exists(fileoldname))
            {
                File.Copy(fileoldname, filenewname, true);
                File.Copy(fileoldname, filenewname, true);
            }
        }

        /// <summary>
        /// copy "EdsimPP_Extra.msi" as the pending new version in the startup directory.
        /// </summary>
        static public void ApplyPendingUpdate()
        {
            string fileoldname = Application.StartupPath + @"\EdsimPP_Extra.msi";
            string filenewname = Application.StartupPath + @"\Edsim++_vNext.exe";
            // The source is copied, not moved, and the existing pending copy is overwritten.
            if (File.Exists(fileoldname))
            {
                File.Copy(fileoldname, filenewname, true);
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; DisplayException then skips the report and
            // only exits.
            DisplayException(e.ExceptionObject, "[CurrentDomain_UnhandledException]");
        }


        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            DisplayException(e.Exception, "[Application_ThreadException]");
        }

        /// <summary>
        /// Builds a report from message, inner message, source and stack trace, logs it with
        /// Environment.NewLine line breaks, shows it, then calls Application.Exit in every case.
        /// </summary>
        private static void DisplayException(object sender, string strTask)
        {
            Exception ex = sender as Exception;
            if (ex != null)
            {
                string strR = "An unhandled exception occurred:" + ex.Message + " during action:" + strTask + "\n";
                if (ex.InnerException != null) strR += "Inner exception: " + ex.InnerException.Message + "\n";
                if (ex.Source != null) strR += "Source: " + ex.Source.ToString() + "\n";
                if (ex.StackTrace != null)
                {
                    strR += "Stack Trace:";
                    strR += ex.StackTrace.ToString();
                }
                LogFile.Write(strR.Replace("\n", Environment.NewLine));
                MessageBoxEx.Show(strR, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
            Application.Exit();
        }

        private static void ShowSplashScreen()
        {
            // create splashscreen info
            splashScreen = SplashScreen.Current;

            String fileName;
            if (!UseAlternateSplash)
            {
                // A resource name suffix; GetEmbeddedResource returns the first resource whose
                // full name ends with it.
                fileName = @"Edsim.Dialogs.SplashScreen.png";
            }
            else
            {
                fileName = @"Edsim.Dialogs.SplashScreen_Possim.png";
            }
            Stream strm = GetEmbeddedResource(fileName);
            splashScreen.SetBackgroundImage = new Bitmap(strm);
            splashScreen.SetFade = true;


            // Show splashscreen information.
            splashScreen.ShowSplashScreen();
            // Set after ShowSplashScreen, using the file version of the running assembly.
            splashScreen.SetInfo = " V" + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

            // Assembly loading event handler.
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // This class never removes the handler, so every later assembly load updates the
            // status text.
            currentDomain.AssemblyLoad += new AssemblyLoadEventHandler(AssemblyLoadEventHandlerMethod);
            // Keeps the splash visible for one second before RunApplication constructs MainForm.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Returns a stream for an embedded resource in this assembly.
        /// </summary>
        public static Stream GetEmbeddedResource(string resourceName)
        {
            // Get executing assembly.
            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            // Go through all resources in assembly.
            foreach (string name in currentAssembly.GetManifestResourceNames())
            {
                // If the resources ends in the specified name.
                if (name.EndsWith(resourceName))
                {
                    // Return stream.
                    return currentAssembly.GetManifestResourceStream(name);
                }
            }
            // Else return null.
            return null;
        }


        /// <summary>
        /// Event occurs when assembly is loaded.
        /// </summary>
        static void AssemblyLoadEventHandlerMethod(object sender, AssemblyLoadEventArgs args)
        {
            // Set splash screen status information.
            splashScreen.SetStatus = "Verifying " + args.LoadedAssembly.GetName().Name + "\r\nPlease wait . . .";
        }
    }
}
