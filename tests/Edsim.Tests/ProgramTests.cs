using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sysatro.Edsim;
using Sysatro.Edsim.ModObj;
using Xunit;

namespace Edsim.Tests {

   // Edsim.exe started as a user starts it, with a model file on its command line; the recent-files
   // list and the log in its data folder show what it did.
   public class ProgramTests : IClassFixture<MwPharmTests.AppFolder> {

      readonly MwPharmTests.AppFolder app;
      public ProgramTests(MwPharmTests.AppFolder app) { this.app = app; }

      [Fact] public void AnErrorInACommandGoesToTheLogAndTheWindowStays() => app.Run(nameof(WindowJobs.ErrorInACommand), typeof(WindowJobs));
      [Fact] public void AboutShowsTheLicenceViewOfAnUnlicensedCopy() => app.Run(nameof(WindowJobs.About), typeof(WindowJobs));
      [Fact] public void ClosingAnUnlicensedCopyAsksFirstAndEndsOnOK() => app.Run(nameof(WindowJobs.Closing), typeof(WindowJobs));
      [Fact] public void AFitWithNoObservationsEndsInTheCodesOwnError() => app.Run(nameof(WindowJobs.FitWithoutObservations), typeof(WindowJobs));
      [Fact] public void TheSplashShowsUntilTheMainWindowIsUp() => app.Run(nameof(WindowJobs.StartWithSplash), typeof(WindowJobs));
      [Fact] public void NologoSkipsTheSplashAndZoomScalesThePlugIns() => app.Run(nameof(WindowJobs.StartZoomed), typeof(WindowJobs), "NOLOGO zoom=1.5");
      [Fact] public void AZoomThatIsNoNumberLeavesTheScaleAtOne() => app.Run(nameof(WindowJobs.StartUnzoomed), typeof(WindowJobs), "NOLOGO zoom=x");
      [Fact] public void AFatalErrorAtTheStartShowsTheErrorDialogAndEnds() => app.Run(nameof(WindowJobs.FatalStart), typeof(WindowJobs), "NOLOGO");

      // Runs the program on the file until the data file named shows holds expect, or 90 s pass.
      static string Start(string data, string file, string shows, string expect) {
         string exe = Path.Combine(MwPharmTests.AppFolder.Bin, "Edsim.exe");
         var psi = new ProcessStartInfo("mono", "\"" + exe + "\" NOLOGO \"" + file + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) };
         psi.EnvironmentVariables["XDG_DATA_HOME"] = data;
         psi.EnvironmentVariables["MONO_IOMAP"] = "all";
         string found = Path.Combine(data, "Sysatro", shows);
         using (var p = Process.Start(psi)) {
            try {
               for (int i = 0; i < 900 && !(File.Exists(found) && File.ReadAllText(found).Contains(expect)); i++) Thread.Sleep(100);
               return File.Exists(found) ? File.ReadAllText(found) : "";
            } finally { p.Kill(); }
         }
      }

      static string Temp(string name) {
         return Path.Combine(Path.GetTempPath(), "edsim-" + Guid.NewGuid().ToString("N") + name);
      }

      static string ModelFile() {
         string edx = Temp(".edx");
         File.WriteAllText(edx, "<Edsim>" + DatManTests.Model("Amikacin") + "<Diagram/></Edsim>");
         return edx;
      }

      // The recent-files list records the opened model; once its file is gone, it drops out.
      [Fact]
      public void OpensTheModelFileGivenAtTheStart() {
         string data = Temp(""), first = ModelFile(), second = ModelFile();
         Assert.Contains(first, Start(data, first, "Edsim.mru", first));
         File.Delete(first);
         string mru = Start(data, second, "Edsim.mru", second);
         Assert.Contains(second, mru);
         Assert.DoesNotContain(first, mru);
      }

      [Fact]
      public void AModelFileThatDoesNotExistEndsInTheLog() {
         Assert.Contains("Could not find file", Start(Temp(""), Temp(".edx"), "Edsim.log", "Could not find file"));
      }
   }

   /// <summary>Jobs on the main window that Program.Start created, each run by the host program in a folder laid out as bin/.</summary>
   public static partial class WindowJobs {

      internal static MainForm Window() {
         Program.GetField("NOLOGO").SetValue(null, true);
         Run("Start");
         return (MainForm)Shown(nameof(MainForm));
      }

      // Program.Main, as the program starts, on the host's command line.
      static Thread Main() => Run("Main");

      // The Program method on a window thread of its own.
      static Thread Run(string method) {
         var ui = new Thread(() => Program.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null)) { IsBackground = true };
         ui.SetApartmentState(ApartmentState.STA);
         ui.Start();
         return ui;
      }

      static Type Program => typeof(MainForm).Assembly.GetType("Sysatro.Edsim.Program");

      static double StartAndScale() {
         Main();
         var form = (MainForm)Shown(nameof(MainForm));
         Assert.Null(Program.GetField("splash", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
         var plugIns = Field<Sysatro.Edsim.PluLib.PlugMan>(form, "plugManager");
         double zoom = (double)Program.GetField("ZOOM").GetValue(null);
         // the window's own scale, while it settles at the start, multiplies in first
         Wait(() => Ui(form, () => plugIns.Zoom) == (int)(zoom * 100) ? "" : null);
         return zoom;
      }

      // Started as a new user starts it: the splash, then the main window, and the splash goes.
      public static void StartWithSplash() {
         Main();
         Form splash = Shown("SplashScreen");
         Shown(nameof(MainForm));
         Wait(() => splash.IsDisposed ? splash : null);
      }

      public static void StartZoomed() => Assert.Equal(1.5, StartAndScale());
      public static void StartUnzoomed() => Assert.Equal(1, StartAndScale());

      // A new object library with nowhere to go (no Lib folder) fails the start's library update
      // twice: the error dialog, and no window.
      public static void FatalStart() {
         string lib = Path.Combine(Application.StartupPath, "Lib"), library = Path.Combine(Application.StartupPath, "Objects", "ModObj.dll");
         Directory.Delete(lib, true);
         File.Copy(Path.Combine(Application.StartupPath, "ModObj.dll"), library, true);
         try {
            Thread ui = Main();
            Form box = Shown("InternalMessageBoxDialog");
            Assert.Contains("Lib", Ui(box, () => Field<TextBox>(box, "txtMessage").Text));
            box.Invoke(new Action(() => box.DialogResult = DialogResult.OK));
            Assert.True(ui.Join(10000));
            Assert.Empty(Application.OpenForms.OfType<MainForm>());
         } finally {
            // the other jobs start from the same folder
            File.Delete(library);
            Directory.CreateDirectory(lib);
         }
      }

      // The visible form of the type named, once it shows.
      static Form Shown(string type) => Wait(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == type && f.Visible));

      static T Wait<T>(Func<T> find) where T : class {
         for (int i = 0; i < 600; i++) {
            T found = null;
            try { found = find(); } catch (InvalidOperationException) { }
            if (found != null) return found;
            Thread.Sleep(100);
         }
         throw new TimeoutException();
      }

      static T Ui<T>(Control c, Func<T> f) { return (T)c.Invoke(f); }

      internal static T Field<T>(object o, string name) {
         return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
      }

      static string Log(MainForm form) {
         var log = Field<RichTextBox>(form, "errorTextBox");
         return Ui(form, () => log.Text);
      }

      public static void ErrorInACommand() {
         var form = Window();
         form.Invoke(new Action(() => Call(form, "Process", "NoSuchCommand", "test")));
         Assert.Contains("NoSuchCommand is not implemented.", Log(form));
         Assert.True(Ui(form, () => form.Visible));
      }

      public static void About() {
         var form = Window();
         form.BeginInvoke(new Action(form.HelpAbout));
         Form about = Shown("AboutForm");
         string hardwareId = Ui(about, () => Field<Label>(about, "textBoxDescription").Text);
         string licType = Ui(about, () => Field<Label>(about, "licType").Text);
         about.Invoke(new Action(about.Close));
         Assert.False(string.IsNullOrEmpty(hardwareId));
         Assert.Equal(Protection.LicType, licType);
         Assert.ThrowsAny<Exception>(() => LicenseCore.LicenseInstaller.InstallLicense("licence.lic"));
      }

      // The unlicensed copy's notice: Cancel keeps the window, OK lets it close.
      public static void Closing() {
         var form = Window();
         foreach (var answer in new[] { DialogResult.Cancel, DialogResult.OK }) {
            form.BeginInvoke(new Action(form.Close));
            Form box = Shown("InternalMessageBoxDialog");
            Assert.Contains("license", Ui(box, () => Field<TextBox>(box, "txtMessage").Text));
            box.Invoke(new Action(() => box.DialogResult = answer));
            Thread.Sleep(1000);
            Assert.Equal(answer == DialogResult.Cancel, !form.IsDisposed && form.IsHandleCreated && Ui(form, () => form.Visible));
         }
      }

      // The model drawn on the diagram, as the plug-ins' Create and Link messages draw it.
      static void DrawModel(MainForm form) {
         var create = typeof(MainForm).GetMethod("CreateObjectAt", BindingFlags.NonPublic | BindingFlags.Instance);
         var link = typeof(MainForm).GetMethod("LinkNodes", BindingFlags.NonPublic | BindingFlags.Instance);
         form.Invoke(new Action(() => {
            create.Invoke(form, new object[] { "IV", "TInjection", 50f, 50f });
            create.Invoke(form, new object[] { "C01", "TCompartment", 150f, 50f });
            create.Invoke(form, new object[] { "E", "TElimination", 250f, 50f });
            link.Invoke(form, new object[] { "IV", "C01" });
            link.Invoke(form, new object[] { "C01", "E" });
         }));
      }

      public static void FitWithoutObservations() {
         var form = Window();
         DrawModel(form);
         form.Invoke(new Action(() => {
            Object<TCompartment>(form, "C01").V.Fitted = true;
            form.ModelFit();
         }));
         Assert.Contains("There aren't any observations in the fitting data set.", Log(form));
      }

   }
}
