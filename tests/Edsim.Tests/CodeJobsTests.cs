using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using Sysatro.Edsim;
using Xunit;

namespace Edsim.Tests {

   // The main window's code, library, batch, export and print jobs (tests in ModelJobsTests).
   public static partial class WindowJobs {

      static string Text(MainForm form, string box) => Ui(form, () => Field<Control>(form, box).Text);
      static SyntaxEditor Editor(MainForm form, string name) => Field<SyntaxEditor>(form, name);

      // Accepts the folder the folder dialog offers.
      static void AcceptFolder() {
         Form box = Shown("DialogForm");
         box.Invoke(new Action(() => {
            var dialog = Field<FolderBrowserDialog>(box, "owner");
            ((Button)typeof(FolderBrowserDialog).GetField("okButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
         }));
      }

      public static void ModelScript() {
         var form = WindowWithModel();
         form.Invoke(new Action(form.FileNewMacro));
         Assert.Contains("class %Name% : TWorkModel", Ui(form, () => Editor(form, "codeEditor").Document.Text));
         // the model as a script, saved under a class name, compiled and run into the charts
         form.Invoke(new Action(form.FileCloseMacro));
         form.Invoke(new Action(form.ModelMacro));
         string file = Path.Combine(Path.GetDirectoryName(Temp("")), "Script" + Guid.NewGuid().ToString("N") + ".csh");
         form.BeginInvoke(new Action(form.FileSaveAsMacro));
         Answer(file);
         Thread.Sleep(500);
         Assert.Contains("class " + Path.GetFileNameWithoutExtension(file) + " : TWorkModel", File.ReadAllText(file));
         form.Invoke(new Action(form.MacroRun));
         Assert.Equal("10.61355835", Sim(form, 50)[3]);
         // the script built into the diagram, and opened as a model file
         foreach (Action build in new Action[] { form.MacroModel, () => form.OpenModelFile(file, null, true) }) {
            form.BeginInvoke(new Action(form.FileNewModel));
            Reply(DialogResult.OK);
            form.Invoke(build);
            Assert.Equal(3, Objects(form));
         }
         // a script that does not compile shows the compiler's errors in the code log
         form.Invoke(new Action(() => Editor(form, "codeEditor").Document.Text = File.ReadAllText(file).Replace("C01.V.Fitted", "C01.W.Fitted")));
         form.Invoke(new Action(form.MacroBuild));
         Assert.Contains("Errors:", Text(form, "codeNotesBox"));
         Assert.Contains("`W'", Text(form, "codeNotesBox"));
      }

      public static void ObjectLibrary() {
         var form = Window();
         form.Invoke(new Action(form.FileNewObject));
         Assert.Contains(": TOutput", Ui(form, () => Editor(form, "SecondSyntaxEditor").Document.Text));
         string source = Path.Combine(Path.GetDirectoryName(Temp("")), "Object" + Guid.NewGuid().ToString("N") + ".CPL");
         form.BeginInvoke(new Action(form.FileSaveAsObject));
         Answer(source);
         Thread.Sleep(500);
         form.Invoke(new Action(form.ObjectBuild));
         Assert.True(File.Exists(Path.ChangeExtension(source, "dll")));
         form.Invoke(new Action(() => Editor(form, "SecondSyntaxEditor").Document.Text = File.ReadAllText(source).Replace("R.Value =", "R.Valu =")));
         form.Invoke(new Action(form.ObjectBuild));
         Assert.Contains("`Valu'", Text(form, "secondNotesBox"));
         // the library: its sources compiled into Objects\ModObj.dll, then the restart is offered
         string objects = Path.Combine(Application.StartupPath, "Objects", "ModObj.dll");
         form.BeginInvoke(new Action(form.ObjectBuildLibrary));
         Reply(DialogResult.Cancel);
         Assert.True(File.Exists(objects));
         // the next start copies it to Lib
         Program.GetMethod("UpdateLibrary").Invoke(null, null);
         Assert.Equal(File.ReadAllBytes(objects), File.ReadAllBytes(Path.Combine(Application.StartupPath, "Lib", "ModObj.dll")));
         // restore puts the backup copy back
         string backup = Path.Combine(Application.StartupPath, "Bak", "ModObj.dll");
         Directory.CreateDirectory(Path.GetDirectoryName(backup));
         File.Copy(Path.Combine(Application.StartupPath, "ModObj.dll"), backup, true);
         form.BeginInvoke(new Action(form.ObjectRestoreLibrary));
         Reply(DialogResult.Cancel);
         Assert.Equal(File.ReadAllBytes(backup), File.ReadAllBytes(objects));
      }

      public static void BatchRuns() {
         var form = WindowWithModel();
         // the batch folder (Models beside the program): the model as a script, and as a fitted
         // reference (.xml) beside its unfitted copy (.log); the window keeps the fitted model
         string models = Path.Combine(Application.StartupPath, "Models");
         var save = typeof(MainForm).GetMethod("SaveDiagramFile", BindingFlags.NonPublic | BindingFlags.Instance);
         form.Invoke(new Action(form.ModelMacro));
         File.WriteAllText(Path.Combine(models, "Fit1.csh"), Ui(form, () => Editor(form, "codeEditor").Document.Text.Replace("%Name%", "Fit1")));
         form.Invoke(new Action(() => save.Invoke(form, new object[] { Path.Combine(models, "Fit2.log") })));
         form.Invoke(new Action(form.ModelFit));
         form.Invoke(new Action(() => save.Invoke(form, new object[] { Path.Combine(models, "Fit2.xml") })));
         form.BeginInvoke(new Action(form.FileBatchSim));
         AcceptFolder();
         Wait(() => Log(form).Contains("Duration") ? "" : null);
         Assert.Contains("Fit1.csh\"  ok", Log(form));
         // the script's own model, not the window's: 100 into V 5 with k 0.2, C01.C at the end (72 h)
         string txt = File.ReadAllText(Path.Combine(models, "Fit1.txt"));
         double c = double.Parse(txt.Split(new[] { "(C01.C)_" }, StringSplitOptions.None)[1].Split('_')[0]);
         Assert.Equal(1, c / (20 * Math.Exp(-0.2 * 72)), 3);
         // fitting the unfitted copy finds the reference's estimates
         form.BeginInvoke(new Action(form.FileBatchFit));
         AcceptFolder();
         Wait(() => Log(form).Contains("Sum of Iterations") ? "" : null);
         Assert.Contains("Fit2.xml\"  ok", Log(form));
         // rewrite loads and saves every work file under Output, then clears the model
         string work = Path.Combine(Application.StartupPath, "Output", "Work.wrkx");
         form.Invoke(new Action(() => save.Invoke(form, new object[] { work })));
         File.SetLastWriteTime(work, new DateTime(2020, 1, 1));
         form.BeginInvoke(new Action(form.FileRewrite));
         AcceptFolder();
         Wait(() => File.GetLastWriteTime(work).Year > 2020 ? "" : null);
         Thread.Sleep(500);
         Assert.Equal(0, Objects(form));
      }

      public static void ExportAndPrint() {
         var form = WindowWithModel();
         form.Invoke(new Action(form.ModelRunNorm));
         string folder = Temp("");
         Directory.CreateDirectory(folder);
         // each format by the extension typed in the save dialog
         foreach (string ext in new[] { ".bmp", ".emf", ".pdf", ".svg", ".xlsx", ".xml", ".cs" }) {
            string file = Path.Combine(folder, "Model1" + ext);
            form.BeginInvoke(new Action(form.FileSaveAsModel));
            Answer(file);
            Wait(() => File.Exists(file) ? file : null);
         }
         Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(folder, "Model1.pdf")));
         Assert.Contains("<svg", File.ReadAllText(Path.Combine(folder, "Model1.svg")));
         Assert.Contains("class Model1 : TWorkModel", File.ReadAllText(Path.Combine(folder, "Model1.cs")));
         Assert.StartsWith("<Model1>", File.ReadAllText(Path.Combine(folder, "Model1.xml")));
         using (var book = new OfficeOpenXml.ExcelPackage(new FileInfo(Path.Combine(folder, "Model1.xlsx"))))
            Assert.Equal(1, book.Workbook.Worksheets["Model"].Drawings.Count);
         // the diagram's and the results' print previews
         foreach (Action print in new Action[] { form.FilePrintModel, form.FilePrintResults }) {
            form.BeginInvoke(print);
            Form preview = Wait(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => (f is PrintPreviewDialog || f.Text == "Print Preview") && f.Visible));
            preview.Invoke(new Action(preview.Close));
         }
      }
   }
}
