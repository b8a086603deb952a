using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim;
using Sysatro.Edsim.PluLib;
using Xunit;

namespace Edsim.Tests {

   // The MwPharm plug-in (bin/PlugIns/MwPharm/MwPharm.dlx), loaded as the program loads it, driven
   // through its workbook as a user would. The plug-in finds its files beside Application.StartupPath
   // (the executable), so every job runs in a program of its own, MwPharmHost.exe, in a folder laid
   // out like bin/ with a fresh database; the job's asserts run there.
   public class MwPharmTests : IClassFixture<MwPharmTests.AppFolder> {

      readonly AppFolder app;
      public MwPharmTests(AppFolder app) { this.app = app; }

      [Fact] public void PlugInTabShowsItsWorkbook() => app.Run(nameof(MwPharmJobs.TabAndWorkbook));
      [Fact] public void LoginRefusesAWrongPasswordAndShowsTheSheetsOfTheLevel() => app.Run(nameof(MwPharmJobs.LoginAndLogout));
      [Fact] public void AdministratorAddsChangesAndRemovesAUser() => app.Run(nameof(MwPharmJobs.Users));
      [Fact] public void PatientIsInsertedAndFound() => app.Run(nameof(MwPharmJobs.Patient));
      [Fact] public void DrugAndModelFromAnEdxFile() => app.Run(nameof(MwPharmJobs.DrugAndModel));
      [Fact] public void CaseIsCreatedOpenedAndStored() => app.Run(nameof(MwPharmJobs.Case));
      [Fact] public void SettingsAreSavedAndReadBack() => app.Run(nameof(MwPharmJobs.Settings));
      [Fact] public void AboutButtonsAskTheHostToOpenTheDocuments() => app.Run(nameof(MwPharmJobs.About));
      [Fact] public void HistoryAdvicesDosesByTheTargetsAndTheSimulationShowsIt() => app.Run(nameof(MwPharmJobs.HistoryDosingAndSimulation));
      [Fact] public void HistoryIsStoredWithTheCaseAndCleared() => app.Run(nameof(MwPharmJobs.HistoryStoredAndCleared));
      [Fact] public void BayesianFittingNeedsAnErrorModelAndThenEstimates() => app.Run(nameof(MwPharmJobs.BayesianFitting));
      [Fact] public void FittingRunsInTheProgramsWindowWithTheChosenAlgorithm() => app.Run(nameof(MwPharmJobs.FittingInTheProgram));
      [Fact] public void StatusWorksOutBodyMeasuresAndRenalFunction() => app.Run(nameof(MwPharmJobs.StatusMeasures));
      [Fact] public void EachMaintenanceTargetGivesTheRegimenWorkedOutByHand() => app.Run(nameof(MwPharmJobs.DosingTargets));

      /// <summary>A folder laid out as bin/ (libraries, PlugIns/MwPharm, Models), with the job runner.</summary>
      public class AppFolder : IDisposable {
         public readonly string Dir = Path.Combine(Path.GetTempPath(), "mwpharm-" + Guid.NewGuid().ToString("N"));
         internal static string Bin => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin"));
         string Plug => Path.Combine(Dir, "PlugIns", "MwPharm");

         public AppFolder() {
            Directory.CreateDirectory(Dir);
            foreach (string src in new[] { Bin, AppDomain.CurrentDomain.BaseDirectory })
               foreach (string f in Directory.GetFiles(src).Where(f => !f.EndsWith(".pdb")))
                  File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)), true);
            foreach (string folder in new[] { "Views", "Templates", "Output", "Macros", "Objects", "Lib", "EdsimObjectLib.CPM", "Curves" }) Copy(Path.Combine(Bin, folder), Path.Combine(Dir, folder));
            // the window reads its unit definitions under the running program's name
            File.Copy(Path.Combine(Dir, "Edsim.unt.xml"), Path.Combine(Dir, "MwPharmHost.unt.xml"), true);
            Copy(Path.Combine(Bin, "PlugIns"), Path.Combine(Dir, "PlugIns"));
            // the shipped settings: a start of the program from bin/ writes its own connection there
            File.Copy(Path.Combine(Bin, "..", "SysatroEdsimPlugIns/MwPharm", "data", "MwPharm.xml"), Path.Combine(Plug, "MwPharm.xml"), true);
            Copy(Path.Combine(Bin, "Models", "EDX", "MwPharm"), Path.Combine(Dir, "Models", "EDX", "MwPharm"));
            // a fresh database from the shipped schema and seed
            string db = Path.Combine(Dir, "MwPharm.db3");
            using (var c = new OdbcConnection(MwPharmJobs.Connect(db))) {
               c.Open();
               string sql = File.ReadAllText(Path.Combine(Dir, "MwPharm.sql"));
               foreach (string s in sql.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0 && !s.StartsWith("--")))
                  new OdbcCommand(s, c).ExecuteNonQuery();
            }
            File.Copy(Path.Combine(Plug, "MwPharm.xml"), Path.Combine(Dir, "MwPharm.xml"), true);
            const string host = @"using System; using System.IO; using System.Reflection;
               static class MwPharmHost {
                  [STAThread]
                  static void Main(string[] a) {
                     try {
                        var t = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ""Edsim.Tests.dll"")).GetType(a[0], true);
                        t.GetMethod(a[1]).Invoke(null, null);
                        Console.WriteLine(""JOB PASSED"");
                     }
                     catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
                     catch (Exception e) { Console.WriteLine(e); }
                     // a window the job opened may keep the process alive
                     Console.Out.Flush();
                     System.Diagnostics.Process.GetCurrentProcess().Kill();
                  }
               }";
            var options = new CompilerParameters(new[] { "System.dll" }) { GenerateExecutable = true, OutputAssembly = Path.Combine(Dir, "MwPharmHost.exe") };
            var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, host);
            Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));
         }

         static void Copy(string from, string to) {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) {
               string target = Path.Combine(to, f.Substring(from.Length + 1));
               Directory.CreateDirectory(Path.GetDirectoryName(target));
               File.Copy(f, target, true);
            }
         }

         /// <summary>Runs one job of MwPharmJobs (or of the given class) on a fresh database and the shipped settings;
         /// the arguments follow on the host's command line, where Program.Main reads them.</summary>
         public void Run(string job, Type jobs = null, string arguments = "", bool retry = true) {
            File.Copy(Path.Combine(Dir, "MwPharm.db3"), Path.Combine(Plug, "MwPharm.db3"), true);
            File.Copy(Path.Combine(Dir, "MwPharm.xml"), Path.Combine(Plug, "MwPharm.xml"), true);
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(Dir, "MwPharmHost.exe")}\" {(jobs ?? typeof(MwPharmJobs)).FullName} {job} {arguments}") {
               UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(info)) {
               var err = p.StandardError.ReadToEndAsync();
               string output = p.StandardOutput.ReadToEnd();
               if (!p.WaitForExit(300000)) { p.Kill(); Assert.True(false, job + " timed out:\n" + output); }
               // a window's thread may still be painting when the host ends, so the line decides, not the exit code;
               // Mono's runtime or libgdiplus failing underneath (rarely, under load) gets one more run
               if (retry && !output.Contains("JOB PASSED") && new[] { "Native Crash Reporting", "[GDI+ status:" }.Any((output + err.Result).Contains)) { Run(job, jobs, arguments, false); return; }
               Assert.True(output.Contains("JOB PASSED"), job + " failed:\n" + output + err.Result);
            }
         }

         public void Dispose() {
            if (Environment.GetEnvironmentVariable("MWPHARM_KEEP") == null) try { Directory.Delete(Dir, true); } catch (Exception) { }
         }
      }
   }

   /// <summary>The jobs, each run by MwPharmHost.exe in the application folder.</summary>
   public static partial class MwPharmJobs {

      public static string Connect(string db) => "Driver=SQLite3 ODBC Driver;Database=" + db + ";FKSupport=True;";
      static string Db => Path.Combine(Application.StartupPath, "PlugIns", "MwPharm", "MwPharm.db3");

      public static void TabAndWorkbook() {
         using (var s = new Session()) {
            Assert.Equal(new[] { "Model", "DoseCalc", "MwPharm" }, s.Tabs.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray());
            Assert.Same(s.Page, s.Tabs.SelectedTab);
            Assert.True(s.View.Visible);
            Assert.DoesNotContain(s.Status, m => m.StartsWith("ERROR"));
            var book = s.View.ActiveWorkbook;
            foreach (string sheet in new[] { "Login", "Patient", "Status", "Case", "History ", "Simulation", "Fitting", "Dosing", "Users", "Settings", "Help", "About", "Error" })
               Assert.NotNull(book.Worksheets[sheet]);
            // before a login only the login and about sheets are shown
            Assert.Equal(new[] { "Login", "About" }, s.VisibleSheets());
            Assert.Equal("Login", s.View.ActiveWorksheet.Name);
            Assert.Equal("Login", s.Shape("butLogin").TextFrame.Characters.Text);
            Assert.Equal("MwPharm", book.Worksheets["About"].Range["PluginName"].Text);
         }
      }

      public static void LoginAndLogout() {
         using (var s = new Session()) {
            s.Login("admin", "wrong");
            Assert.Equal("Login", s.View.ActiveWorksheet.Name);
            Assert.Contains("Invalid user name or password.", s.Status);
            Assert.Equal("Login", s.Shape("butLogin").TextFrame.Characters.Text);
            Assert.Equal(new[] { "Login", "About" }, s.VisibleSheets());

            s.Login("admin", "admin");
            Assert.Equal("Logout", s.Shape("butLogin").TextFrame.Characters.Text);
            Assert.Equal(new[] { "Login", "Patient", "Status", "Case", "Users", "Settings", "Help", "About" }, s.VisibleSheets());
            Assert.Equal("Patient", s.View.ActiveWorksheet.Name);
            // the standard patient is shown
            Assert.Equal("MW", s.Cell("Patient", "txtPatName").Text);
            Assert.Contains("UnLock,MwPharm", s.Comm);

            s.Go("Login");
            s.Click("butLogin");
            Assert.Contains("Administrator logged off.", s.Status);
            Assert.Equal(new[] { "Login", "About" }, s.VisibleSheets());
         }
      }

      public static void Users() {
         using (var s = new Session()) {
            s.Login("admin", "admin");
            s.Go("Users");
            Assert.Equal(new[] { "Administrator" }, s.ListItems("lstUser"));
            s.Type("txtUsrFullName", "Jan Jansen");
            s.Type("txtUsrUserName", "jan");
            // a password that a spreadsheet would not read as a date stays as typed
            s.Type("txtUsrPassWord", "nov2024");
            s.Type("txtUsrAccessLevel", "Single");
            s.Click("butUsrInsert");
            Assert.Contains("User <Jan Jansen> has been added to the database.", s.Status);
            var row = new TDatabase(Connect(Db)).Select("MwpUser", new TRecord { { "UserName", "jan" } });
            Assert.Equal("Jan Jansen", row["FullName"]);
            Assert.Equal(1, row["AccessLevel"]);
            Assert.Equal(new[] { "Administrator", "Jan Jansen" }, s.ListItems("lstUser"));

            s.Type("txtUsrFullName", "Jan de Vries");
            s.Click("butUsrUpdate");
            Assert.Contains("User <Jan de Vries> has been updated in the database.", s.Status);
            Assert.Equal("Jan de Vries", new TDatabase(Connect(Db)).Select("MwpUser", new TRecord { { "UserName", "jan" } })["FullName"]);

            // the new user (single level) logs in: no users or settings sheet
            s.Go("Login");
            s.Click("butLogin");
            s.Login("jan", "nov2024");
            Assert.Equal(new[] { "Login", "Patient", "Status", "Case", "Help", "About" }, s.VisibleSheets());
            s.Go("Login");
            s.Click("butLogin");

            s.Login("admin", "admin");
            s.Go("Users");
            s.Select("lstUser", 1);
            Assert.Equal("jan", s.Cell("Users", "txtUsrUserName").Text);
            s.Click("butUsrDelete");
            Assert.Null(new TDatabase(Connect(Db)).Select("MwpUser", new TRecord { { "UserName", "jan" } }));
            Assert.Equal(new[] { "Administrator" }, s.ListItems("lstUser"));
            // the administrator (user 1) cannot be removed
            s.Select("lstUser", 0);
            Assert.False(s.Shape("butUsrDelete").Visible);
         }
      }

      public static void Patient() {
         using (var s = new Session()) {
            s.Login("admin", "admin");
            s.InsertPatient("P-0001", "Jansen, Jan");
            var db = new TDatabase(Connect(Db));
            var row = db.Select("Patient", new TRecord { { "PatNUM", "P-0001" } });
            Assert.Equal("Jansen, Jan", row["PatName"]);
            Assert.Equal(0, row["Sex"]);
            Assert.True((double)row["Bw"] > 0);
            Assert.Contains(s.ListItems("lstPatient"), i => i.Contains("P-0001") && i.Contains("Jansen, Jan"));
            Assert.True(s.Shape("butPatUpdate").Visible);

            // a second patient, a woman
            s.Answer(DialogResult.OK);
            s.Click("butPatStandard");
            s.Type("txtPatSex", "Female");
            s.InsertPatient("P-0002", "de Vries, Anna");
            Assert.Equal(1, new TDatabase(Connect(Db)).Select("Patient", new TRecord { { "PatNUM", "P-0002" } })["Sex"]);
            Assert.Equal(2, s.ListItems("lstPatient").Length);

            // a search by name finds only the first; loaded, it shows as stored
            s.Type("filPatName", "Jansen");
            Assert.Equal("%Jansen%", s.Cell("Patient", "filPatName").Text);
            Assert.Single(s.ListItems("lstPatient"), i => i.Contains("P-0001"));
            s.Type("filPatName", "Vries");
            Assert.Single(s.ListItems("lstPatient"), i => i.Contains("P-0002"));
            s.Select("lstPatient", 0);
            s.Click("butPatLoad");
            Assert.Equal("de Vries, Anna", s.Cell("Patient", "txtPatName").Text);
            Assert.Equal("Female", s.Cell("Patient", "txtPatSex").Text);
            Assert.Equal("Female", s.Cell("Status", "txtPatSex2").Text);
         }
      }

      public static void DrugAndModel() {
         using (var s = new Session()) {
            s.Login("admin", "admin");
            s.InsertPatient("P-0001", "Jansen, Jan");
            s.InsertDrugAndModel();
            var db = new TDatabase(Connect(Db));
            var drug = db.Select("Drug", new TRecord { { "DrugName", "Amikacin" } });
            Assert.Equal("J01GB06", drug["ATCode"]);
            var model = db.Select("Model", new TRecord { { "ModelName", "Amikacin adult" } });
            Assert.Equal(drug["DrugID"], model["RefDrugID"]);
            Assert.Contains("TPolyMon", (string)model["PopulationXML"]);
            // the model's diagram is kept (zipped) and found again by its hash
            var dia = db.Select("Diagram", new TRecord { { "DiagramID", model["RefModDiaID"] } });
            Assert.Contains("<Diagram", Compress.UnZip((string)dia["DiagramXML"]));
            Assert.Equal(new[] { "Amikacin adult" }, s.ListItems("lstModel"));
            Assert.Equal("Amikacin adult", s.Cell("Case", "txtModelName").Text);
         }
      }

      public static void Case() {
         using (var s = new Session()) {
            s.InsertCase();
            // the case is open: its model is loaded and the work sheets are shown
            Assert.NotNull(s.Model);
            Assert.Contains("C01", s.Model.Objects.Keys);
            Assert.Equal("History", s.View.ActiveWorksheet.Name.Trim());
            Assert.Contains("History ", s.VisibleSheets());
            Assert.Contains("Dosing", s.VisibleSheets());
            Assert.Equal("Amikacin", s.Cell("Patient", "txtPatLastMed").Text);
            var db = new TDatabase(Connect(Db));
            var pat = db.Select("Patient", new TRecord { { "PatNUM", "P-0001" } });
            var row = db.Select("Casus", new TRecord { { "RefPatID", pat["PatID"] } });
            Assert.Equal("first course", row["CaseDesc"]);
            Assert.Equal(row["CaseID"], pat["DefCaseID"]);

            // store: the case gets the model as the host builds it, with the patient in its MwPharm data
            s.Go("Case");
            Assert.Single(s.ListItems("lstCase"));
            s.Type("txtCaseDesc", "second course");
            s.Click("butCaseUpdate");
            row = db.Select("Casus", new TRecord { { "CaseID", row["CaseID"] } });
            Assert.Equal("second course", row["CaseDesc"]);
            Assert.Contains("TPolyMon", (string)row["ModelXML"]);
            Assert.Contains("Jansen, Jan", (string)row["ModelXML"]);

            // open it again from the list
            s.Model = null;
            s.Select("lstCase", 0);
            s.Click("butCaseLoad");
            Assert.NotNull(s.Model);
            Assert.Equal("History", s.View.ActiveWorksheet.Name.Trim());

            // copied, and the copy deleted again (after the question)
            s.Go("Case");
            s.Click("butCaseCopy");
            s.Go("Case");
            Assert.Equal(2, s.ListItems("lstCase").Length);
            s.Select("lstCase", 1);
            s.Answer(DialogResult.OK);
            s.Click("butCaseDelete");
            Assert.Single(s.ListItems("lstCase"));
            Assert.Single(db.List("Casus", new TRecord { { "RefPatID", pat["PatID"] } }));

            // listed by patient and drug, two courses of one drug show as one line; the active patient's
            // line is selected, and deleting it ends the active patient
            s.Select("lstCase", 0);
            s.Click("butCaseCopy");
            s.Go("Patient");
            s.Answer(DialogResult.OK);
            s.Click("butPatStandard");
            s.InsertPatient("P-0002", "de Vries, Anna");
            s.Go("Case");
            s.Select("lstDrug", 0);
            s.Select("lstModel", 0);
            s.Type("txtCaseDesc", "first course");
            s.Click("butCaseInsert");
            s.Go("Patient");
            s.Type("txtListMode", "2 Patients and drugs");
            Assert.Equal(2, s.ListItems("lstPatient").Length);
            s.Answer(DialogResult.OK);
            s.Click("butPatDelete");
            Assert.False(s.Shape("butPatUpdate").Visible);
         }
      }

      public static void Settings() {
         string other = Path.Combine(Application.StartupPath, "Other.db3");
         File.Copy(Db, other, true);
         string xml = Path.Combine(Application.StartupPath, "PlugIns", "MwPharm", "MwPharm.xml");
         using (var s = new Session()) {
            // with no connection in the settings file the database beside the plug-in is used
            Assert.Equal(Connect(Db), s.Cell("Settings", "txtConnection").Text);
            Assert.Equal("Light", s.Cell("Settings", "txtTheme").Text);
            s.Login("admin", "admin");
            s.Go("Settings");
            s.Answer(DialogResult.OK);
            s.Type("txtConnection", Connect(other));
            // a new connection logs the user out
            Assert.Equal("Login", s.Shape("butLogin").TextFrame.Characters.Text);
            var doc = new XmlDocument();
            doc.Load(xml);
            Assert.Equal(Connect(other), doc.SelectSingleNode("Settings/Connect").InnerText);
            Assert.Equal("Light", doc.SelectSingleNode("Settings/Theme").InnerText);
         }
         // read back by the next start
         using (var s = new Session()) {
            Assert.Equal(Connect(other), s.Cell("Settings", "txtConnection").Text);
            s.Login("admin", "admin");
            s.Go("Settings");
            s.Answer(DialogResult.OK);
            s.Click("butResetConnection");
            Assert.Equal(Connect(Db), s.Cell("Settings", "txtConnection").Text);
            var doc = new XmlDocument();
            doc.Load(xml);
            Assert.Equal(Connect(Db), doc.SelectSingleNode("Settings/Connect").InnerText);
         }
      }

      public static void About() {
         using (var s = new Session()) {
            s.Go("About");
            s.Click("butReleaseNotes");
            string start = @"Start,\PlugIns\MwPharm\Doc\History.txt";
            Assert.Contains(start, s.Comm);
            // the host opens the file it names, under the program's folder
            Assert.True(File.Exists(Application.StartupPath + start.Substring("Start,".Length).Replace('\\', Path.DirectorySeparatorChar)));
            s.Click("butUserManual");
            Assert.Contains(@"Start,\PlugIns\MwPharm\Doc\MwPharm++Manual.pdf", s.Comm);
         }
      }

      /// <summary>
      /// A window with the program's tab control and plug-in manager, answering the plug-in's Load
      /// and Build as the program does: the document &lt;Edsim&gt;&lt;TWorkModel/&gt;&lt;Diagram/&gt;&lt;/Edsim&gt;,
      /// the model's application data shared with the manager. Or the program's own window, which
      /// answers them itself.
      /// </summary>
      sealed class Session : IDisposable {
         public readonly Form Form;
         public readonly TabControl Tabs;
         public readonly PlugMan Man;
         public readonly TabPage Page;
         public readonly WorkbookView View;
         public readonly List<string> Status = new List<string>(), Comm = new List<string>();
         readonly MainForm program;
         TWorkModel model;
         public TWorkModel Model { get => program == null ? model : ModelInfo.Instance.Model; set => model = value; }
         string diagram;
         internal readonly Timer answer = new Timer { Interval = 100 };
         DialogResult? reply;
         string file;

         public Session(MainForm program = null) {
            this.program = program;
            if (program == null) {
               Form = new Form { Text = "Edsim", ClientSize = new Size(1500, 1000) };
               Tabs = new TabControl { Dock = DockStyle.Fill };
               Form.Controls.Add(Tabs);
               Tabs.TabPages.Add(new TabPage("Model") { Name = "tabModel" });
               Man = new PlugMan(Tabs, null);
               Man.Load += Load;
               Man.Build += Build;
            } else {
               Form = program;
               Tabs = WindowJobs.Field<TabControl>(program, "mainTabs");
               Man = WindowJobs.Field<PlugMan>(program, "plugManager");
            }
            Man.Comm += e => Comm.Add(e.Data?.ToString());
            Man.Status += e => { if (e.Data is string m) Status.Add(m); return e.Data as string; };
            answer.Tick += Answering;
            answer.Start();
            if (program == null) {
               Form.Show();
               Pump();
               Man.LoadPlugIns(null);
            }
            Page = Tabs.TabPages["tabMwPharm"];
            Assert.NotNull(Page);
            View = Page.Controls.OfType<WorkbookView>().Single();
            Tabs.SelectedTab = Page;
            Pump();
         }

         string Load(string xml, ref TWorkModel model) {
            if (string.IsNullOrEmpty(xml)) {
               // a new, empty model
               Model = new TWorkModel();
               Model.Build();
               diagram = "<Diagram />";
               Man.AppXML = Model.AppXML;
               model = Model;
               return Document();
            }
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            Model = TWorkModel.CreateFromXMLString(doc.SelectSingleNode("Edsim/TWorkModel").OuterXml);
            Model.Build();
            diagram = doc.SelectSingleNode("Edsim/Diagram").OuterXml;
            Man.AppXML = Model.AppXML;
            model = Model;
            return Document();
         }

         string Build(ref TWorkModel model, bool update) {
            if (Model == null) return null;
            Model.AppXML = Man.AppXML;
            Model.Build();
            model = Model;
            return Document();
         }

         string Document() => "<Edsim>" + Model.GetXML() + diagram + "</Edsim>";

         public void Dispose() {
            answer.Stop();
            if (program != null) return;
            Form.Close();
            Form.Dispose();
            Pump();
         }

         static void Pump() {
            for (int i = 0; i < 5; i++) Application.DoEvents();
         }

         // ------------------------------------------------------------ dialogs

         /// <summary>Answers the next message box with the result (an open-file dialog with the file).</summary>
         public void Answer(DialogResult result, string fileName = null) {
            reply = result;
            file = fileName;
         }

         void Answering(object sender, EventArgs e) {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) {
               if (f == Form || !f.Visible || !f.Modal) continue;
               var buttons = All(f).OfType<Button>().ToList();
               // Mono's file dialog: the file name box, then Open (or Save); another dialog before it
               // takes the reply
               var box = All(f).OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList);
               if (file != null && box != null) {
                  box.Text = file;
                  file = null;
                  buttons.First(b => b.Text.Replace("&", "") == "Open" || b.Text.Replace("&", "") == "Save").PerformClick();
                  return;
               }
               var button = buttons.FirstOrDefault(b => b.DialogResult == (reply ?? DialogResult.OK));
               if (button != null) button.PerformClick();
               else { f.DialogResult = reply ?? DialogResult.OK; }
               reply = null;
               return;
            }
         }

         static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

         // ------------------------------------------------------------ the workbook, as a user uses it

         public IWorksheet Sheet(string name) => View.ActiveWorkbook.Worksheets[name];
         public IRange Cell(string sheet, string name) => Sheet(sheet).Range[name];
         /// <summary>The named shape of the active sheet, or else of the sheet that holds it.</summary>
         public IShape Shape(string name) =>
            View.ActiveWorksheet.Shapes[name] ?? View.ActiveWorkbook.Worksheets.Cast<IWorksheet>().Select(w => w.Shapes[name]).FirstOrDefault(x => x != null);
         public string[] ListItems(string name) => Shape(name).ControlFormat.List;

         public string[] VisibleSheets() =>
            View.ActiveWorkbook.Worksheets.Cast<IWorksheet>().Where(w => w.Visible == SheetVisibility.Visible).Select(w => w.Name).ToArray();

         internal static object Call(object target, Type type, string method, params object[] args) =>
            type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

         /// <summary>A click on the sheet's tab.</summary>
         public void Go(string sheet) {
            Call(View, typeof(WorkbookView), "SelectSheet", Sheet(sheet));
            Pump();
            Assert.Equal(sheet, View.ActiveWorksheet.Name);
         }

         /// <summary>A click on the named cell of the active sheet.</summary>
         public IRange Pick(string name) {
            IRange cell = View.ActiveWorksheet.Range[name];
            Assert.NotNull(cell);
            View.RangeToLocation(cell.Row, cell.Column, out double x, out double y);
            var at = new MouseEventArgs(MouseButtons.Left, 1, (int)x + 3, (int)y + 3, 0);
            Call(View, typeof(Control), "OnMouseDown", at);
            Call(View, typeof(Control), "OnMouseUp", at);
            Pump();
            Assert.Equal(cell.Address, View.ActiveCell.Address);
            return cell;
         }

         /// <summary>Types the text into the named cell of the active sheet and presses Enter.</summary>
         public void Type(string name, string text) {
            IRange cell = Pick(name);
            Call(View, typeof(Control), "OnKeyPress", new KeyPressEventArgs(text[0]));
            if (cell.HasValidation && cell.Validation.Type == SpreadsheetGear.ValidationType.List) {
               // a list cell takes the first entry that starts with the typed letter
               Pump();
               Assert.Equal(text, cell.Text);
               return;
            }
            var editor = View.Controls.OfType<TextBox>().Single();
            Assert.True(editor.Visible, "no edit started in " + name);
            editor.Text = text;
            Call(editor, typeof(Control), "OnKeyDown", new KeyEventArgs(Keys.Enter));
            Pump();
         }

         /// <summary>A key pressed on the workbook.</summary>
         public void Press(Keys key) {
            Call(View, typeof(Control), "OnKeyDown", new KeyEventArgs(key));
            Pump();
         }

         /// <summary>A click on the named shape (button, check box, list box) of the active sheet.</summary>
         public void Click(string name) {
            IShape shape = View.ActiveWorksheet.Shapes[name];
            Assert.NotNull(shape);
            Assert.True(shape.Visible, name + " is hidden");
            Call(View, typeof(WorkbookView), "ClickShape", shape, RectangleF.Empty, new Point(0, -1000));
            Pump();
         }

         /// <summary>A click on an entry of a list box.</summary>
         public void Select(string name, int index) {
            Shape(name).ControlFormat.ListIndex = index;
            Click(name);
         }

         public void Login(string user, string password) {
            Go("Login");
            Type("txtUserName", user);
            Pick("txtPassWord");
            // the keys go to the control that holds the focus, the sheet itself after the user name's edit
            Control focused = All(Form).Single(c => c.Focused);
            foreach (char c in password) Call(focused, typeof(Control), "OnKeyPress", new KeyPressEventArgs(c));
            Assert.Equal(new string('*', password.Length), Cell("Login", "txtPassWord").Text);
            Call(View, typeof(Control), "OnKeyDown", new KeyEventArgs(Keys.Enter));
            Pump();
         }

         public void InsertPatient(string number, string name) {
            Go("Patient");
            Type("txtPatNum", number);
            Type("txtPatName", name);
            Click("butPatInsert");
            Assert.Contains($"Patient <{name} [{number}]> has been added to the database.", Status);
         }

         /// <summary>As the administrator: a patient, the drug and its model, and a case "first course" of them, opened.</summary>
         public void InsertCase() {
            Login("admin", "admin");
            InsertPatient("P-0001", "Jansen, Jan");
            InsertDrugAndModel();
            Type("txtCaseDesc", "first course");
            Click("butCaseInsert");
         }

         /// <summary>Case: a new drug, and its model from the shipped .edx file (Insert Model).</summary>
         public void InsertDrugAndModel() {
            Go("Case");
            Type("txtDrugName", "Amikacin");
            Type("txtDrugATC", "J01GB06");
            Click("butDrugInsert");
            Assert.Contains("Drug <Amikacin> has been added to the database.", Status);
            Assert.Equal(new[] { "Amikacin" }, ListItems("lstDrug"));
            Answer(DialogResult.OK, Path.Combine(Application.StartupPath, "Models", "EDX", "MwPharm", "Amikacin adult.edx"));
            Click("butModelInsert");
            Assert.Contains("Model <Amikacin adult> has been added to the database.", Status);
         }
      }
   }
}
