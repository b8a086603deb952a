using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MindFusion.Diagramming;
using MindFusion.Diagramming.WinForms;
using SpreadsheetGear;
using Sysatro.Edsim;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Xunit;

namespace Edsim.Tests {

   // The main window's model jobs, each on the window that Program.Start opened, through the public
   // command the menu dispatcher calls or the control events a user causes.
   public class ModelJobsTests : IClassFixture<MwPharmTests.AppFolder> {

      readonly MwPharmTests.AppFolder app;
      public ModelJobsTests(MwPharmTests.AppFolder app) { this.app = app; }

      [Fact] public void DoseCalcWorksOutTheRegimenOfTheModelOpened() => app.Run(nameof(WindowJobs.DoseCalcInTheProgram), typeof(WindowJobs));
      [Fact] public void ModelFilesAreSavedOpenedMergedAndClosed() => app.Run(nameof(WindowJobs.ModelFiles), typeof(WindowJobs));
      [Fact] public void PatientsOfAWorkbookEachBecomeAModelFile() => app.Run(nameof(WindowJobs.MergePatients), typeof(WindowJobs));
      [Fact] public void TheDiagramMakesObjectsFromTheToolBarAndKeepsTheLinkRules() => app.Run(nameof(WindowJobs.DiagramEditing), typeof(WindowJobs));
      [Fact] public void EachRunModeFillsTheChartWorkbookAndASliderRunsAgain() => app.Run(nameof(WindowJobs.RunModes), typeof(WindowJobs));
      [Fact] public void AFitToTheModelsObservationsFindsItsParameters() => app.Run(nameof(WindowJobs.FitToObservations), typeof(WindowJobs));
      [Fact] public void ChartsAreCopiedAndTheirCurvesStoredAndLoaded() => app.Run(nameof(WindowJobs.Charts), typeof(WindowJobs));
      [Fact] public void ThePropertySheetsShowTheSelectedObjectAndRefuseABadNumber() => app.Run(nameof(WindowJobs.PropertySheets), typeof(WindowJobs));
      [Fact] public void EverySheetOfThePaneIsReachedAndViewingItKeepsTheModel() => app.Run(nameof(WindowJobs.EverySheetViewedAndLeft), typeof(WindowJobs));
      [Fact] public void EachSymbolSheetHoldsOnlyTheSelectedObjectsRows() => app.Run(nameof(WindowJobs.SymbolSheetsOfOneObject), typeof(WindowJobs));
      [Fact] public void ObservationsAndUnitsTypedOnTheirSheetsAreTheModels() => app.Run(nameof(WindowJobs.ObservationsAndUnitsTyped), typeof(WindowJobs));
      [Fact] public void AModelScriptIsWrittenSavedAndRunAndItsErrorsShown() => app.Run(nameof(WindowJobs.ModelScript), typeof(WindowJobs));
      [Fact] public void ObjectSourcesAndTheObjectLibraryAreBuiltAndRestored() => app.Run(nameof(WindowJobs.ObjectLibrary), typeof(WindowJobs));
      [Fact] public void BatchRunsCheckAFolderOfModelsAndRewriteSavesThemAgain() => app.Run(nameof(WindowJobs.BatchRuns), typeof(WindowJobs));
      [Fact] public void TheModelIsExportedInEachFormatAndPrintPreviewed() => app.Run(nameof(WindowJobs.ExportAndPrint), typeof(WindowJobs));
   }

   public static partial class WindowJobs {

      static void Call(Control c, string name, params object[] args) {
         c.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, args);
      }

      // Answers the file dialog that the command opened with the path, as a user types it.
      static void Answer(string path) {
         Form box = Shown("DialogForm");
         box.Invoke(new Action(() => {
            var dialog = Field<FileDialog>(box, "owner");
            Func<string, object> part = name => typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
            ((ComboBox)part("fileNameComboBox")).Text = path;
            ((Button)part("openSaveButton")).PerformClick();
         }));
      }

      static void Reply(DialogResult answer) {
         Form box = Shown("InternalMessageBoxDialog");
         box.Invoke(new Action(() => box.DialogResult = answer));
         Thread.Sleep(500);
      }

      static Diagram Diagram(MainForm form) => Field<Diagram>(form, "diagram");
      static int Objects(MainForm form) => Ui(form, () => Diagram(form).Nodes.Count(n => n.Tag is TObject));
      static T Object<T>(MainForm form, string name) where T : TObject => Ui(form, () => (T)Diagram(form).FindNodeById(name).Tag);
      static string Temp(string name) => Path.Combine(Path.GetTempPath(), "edsim-" + Guid.NewGuid().ToString("N") + name);

      // The model of the fitting tests (a dose of 100 into C01, six observations of C01.C), opened
      // as a model file that the window lays out itself.
      static MainForm WindowWithModel() {
         var form = Window();
         string file = Temp(".xml");
         File.WriteAllText(file, FittingTests.Model(FittingTests.T, FittingTests.Noise).GetXML());
         form.Invoke(new Action(() => form.OpenModelFile(file, null, true)));
         return form;
      }

      static IWorkbook Results(MainForm form) => Field<SpreadsheetGear.Windows.Forms.WorkbookView>(form, "chartWorkbookView").ActiveWorkbook;

      // The Sim sheet's row: its headers and the values at the row given.
      static string[] Sim(MainForm form, int row) {
         return Ui(form, () => {
            IWorksheet sim = Results(form).Worksheets["Sim"];
            return Enumerable.Range(0, sim.UsedRange.ColumnCount).Select(c => sim.Cells[row, c].Text).ToArray();
         });
      }

      public static void ModelFiles() {
         var form = Window();
         DrawModel(form);
         // a folder of its own: the open dialog lists the folder of the model last saved
         string file = Path.Combine(Directory.CreateDirectory(Temp("")).FullName, "Model.wrkx");
         form.BeginInvoke(new Action(form.FileSaveAsModel));
         Answer(file);
         Thread.Sleep(500);
         Assert.Contains("TCompartment", File.ReadAllText(file));
         // a new model asks first: Cancel keeps the objects, OK clears them
         form.BeginInvoke(new Action(form.FileNewModel));
         Reply(DialogResult.Cancel);
         Assert.Equal(3, Objects(form));
         form.BeginInvoke(new Action(form.FileNewModel));
         Reply(DialogResult.OK);
         Assert.Equal(0, Objects(form));
         form.BeginInvoke(new Action(form.FileOpenModel));
         Answer(file);
         Thread.Sleep(1000);
         Assert.Equal(3, Objects(form));
         // another file merged in: saving writes the model to the file opened, the other stays
         string other = Path.Combine(Path.GetDirectoryName(file), "Other.wrkx");
         File.Copy(file, other);
         string three = File.ReadAllText(other);
         form.BeginInvoke(new Action(form.FileMergeModel));
         Answer(other);
         Thread.Sleep(1000);
         Assert.Equal(6, Objects(form));
         form.Invoke(new Action(form.FileSaveModel));
         Assert.Equal(three, File.ReadAllText(other));
         form.BeginInvoke(new Action(form.FileCloseModel));
         Reply(DialogResult.OK);
         Assert.Equal(0, Objects(form));
         form.Invoke(new Action(() => form.OpenModelFile(file, null, true)));
         Assert.Equal(6, Objects(form));
      }

      // The cases workbook DatMan exports, merged into the model: one model file per patient, in a
      // folder named after the workbook.
      public static void MergePatients() {
         var form = Window();
         string file = Temp(".xml");
         File.WriteAllText(file, DatManTests.Model("Amikacin"));
         form.Invoke(new Action(() => form.OpenModelFile(file, null, true)));
         string book = ImpXlsTests.Workbook();
         form.BeginInvoke(new Action(form.FileMergePats));
         Answer(book);
         string folder = Path.ChangeExtension(book, null);
         Wait(() => File.Exists(Path.Combine(folder, "B2.xml")) ? folder : null);
         Thread.Sleep(500);
         Assert.Contains("<Observation variable=\"C01.C\" time=\"11.5\" value=\"12.5\" />", File.ReadAllText(Path.Combine(folder, "A1.xml")));
         Assert.Equal("", Log(form));
      }

      // A shape dragged from the shape tool bar and dropped on the diagram at the point.
      static DiagramNode Drop(MainForm form, int button, int x, int y) {
         var bar = Field<ShapeToolBar>(form, "shapeToolBar");
         var view = Field<DiagramView>(form, "diagramView");
         return Ui(form, () => {
            Type dragType = bar.GetType().Assembly.GetType("MindFusion.Diagramming.WinForms.ShapeDragData");
            object data = Activator.CreateInstance(dragType, true);
            dragType.GetField("ShapeId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, bar.Buttons[button].Tag);
            dragType.GetField("Size", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, bar.DefaultNodeSize);
            var p = view.PointToScreen(new System.Drawing.Point(x, y));
            Call(view, "OnDragDrop", new DragEventArgs(new DataObject(data), 0, p.X, p.Y, DragDropEffects.Copy, DragDropEffects.Copy));
            return Diagram(form).Nodes.Last(n => n.Tag is TObject);
         });
      }

      // The mouse pressed on one node, moved and released on the other; the number of links after.
      static int Drag(MainForm form, DiagramNode from, DiagramNode to) {
         var view = Field<DiagramView>(form, "diagramView");
         return Ui(form, () => {
            Func<DiagramNode, System.Drawing.Point> at = n => {
               var r = n.GetBounds();
               var origin = view.ClientToDoc(System.Drawing.Point.Empty);
               var step = view.ClientToDoc(new System.Drawing.Point(100, 100));
               return new System.Drawing.Point((int)((r.X + r.Width / 2 - origin.X) * 100 / (step.X - origin.X)), (int)((r.Y + r.Height / 2 - origin.Y) * 100 / (step.Y - origin.Y)));
            };
            System.Drawing.Point a = at(from), b = at(to);
            Call(view, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, a.X, a.Y, 0));
            Call(view, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, (a.X + b.X) / 2 + 5, (a.Y + b.Y) / 2 + 5, 0));
            Call(view, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, b.X, b.Y, 0));
            return Diagram(form).Links.Count;
         });
      }

      public static void DiagramEditing() {
         var form = Window();
         // the tool bar's shapes carry hidden ids, so each becomes the default: the first a
         // compartment, the others peripherals
         var nodes = Enumerable.Range(0, 3).Select(i => Drop(form, i, 60 + 100 * i, 80)).ToList();
         Assert.Equal(new[] { "TCompartment", "TPeripheral", "TPeripheral" }, nodes.Select(n => n.Tag.GetType().Name));
         Assert.Equal(1, Drag(form, nodes[0], nodes[1]));
         Assert.Equal(1, Drag(form, nodes[0], nodes[1]));   // no repeats
         Assert.Equal(1, Drag(form, nodes[1], nodes[0]));   // nor the way back
         Assert.Equal(1, Drag(form, nodes[2], nodes[2]));   // nor to itself
         Assert.Equal(1, Drag(form, nodes[2], nodes[0]));   // a compartment takes no peripheral as its source
         // selecting a node shows it and marks the nodes it may link to
         form.Invoke(new Action(() => { Diagram(form).Selection.Clear(); nodes[0].Selected = true; }));
         Assert.NotNull(Ui(form, () => nodes[2].Pen));
         Assert.Equal(nodes[0].Id, Ui(form, () => Field<ToolStripTextBox>(form, "nameBox").Text));
         // rename from the name box, as leaving it does
         var nameBox = Field<ToolStripTextBox>(form, "nameBox");
         form.Invoke(new Action(() => {
            nameBox.Text = "Tissue";
            Call(form, "OnNameChanged", nameBox, EventArgs.Empty);
         }));
         Assert.Equal("Tissue Tissue", Ui(form, () => nodes[0].Id + " " + ((TObject)nodes[0].Tag).Name));
         // the type box (every compartment type once the filter is switched) changes the object's type
         var typeBox = Field<ToolStripComboBox>(form, "shapeTypeBox");
         form.Invoke(new Action(form.FilterType));
         form.Invoke(new Action(() => typeBox.SelectedItem = "TPeripheral"));
         Assert.Equal("TPeripheral Tissue", Ui(form, () => nodes[0].Tag.GetType().Name + " " + ((TObject)nodes[0].Tag).Name));
         form.Invoke(new Action(() => { Diagram(form).Selection.Clear(); nodes[1].Selected = true; form.DeleteItem(); }));
         Assert.Equal(2, Objects(form));
         Assert.Equal(0, Ui(form, () => Diagram(form).Links.Count));
         form.Invoke(new Action(() => { form.LayoutDiagram(); form.ZoomIn(); form.ZoomFit(); form.ZoomNot(); }));
         Assert.Equal(100f, Ui(form, () => Field<DiagramView>(form, "diagramView").ZoomFactor));
         foreach (Action copy in new Action[] { form.ModelCopyBitmap, form.ModelCopyPicture }) {
            form.Invoke(new Action(Clipboard.Clear));
            form.Invoke(copy);
            Assert.True(Ui(form, () => Clipboard.ContainsImage()));
         }
      }

      public static void RunModes() {
         var form = WindowWithModel();
         // each mode writes the Sim sheet with the columns it adds to C01.C (row 50: t = 3.168 h)
         var modes = new[] {
            ("ModelRunNorm", "C01.C"), ("ModelRunSdev", "C01.C_sd"), ("ModelRunSens", "∆(C01.C)/∆(E.k)"),
            ("ModelRunConf", "C01.C_up"), ("ModelRunPop", "C01.C") };
         foreach (var (command, column) in modes) {
            form.Invoke(new Action(() => typeof(MainForm).GetMethod(command, Type.EmptyTypes).Invoke(form, null)));
            Assert.Contains(column, Sim(form, 0));
         }
         form.Invoke(new Action(form.ModelRunSens));
         string[] head = Sim(form, 0), row = Sim(form, 50);
         double t = double.Parse(row[2]), c = double.Parse(row[3]);
         Assert.Equal(20 * Math.Exp(-0.2 * t), c, 2);                                         // C = 100 / 5 · e^(−0.2 t)
         Assert.Equal(-t * c, double.Parse(row[Array.IndexOf(head, "∆(C01.C)/∆(E.k)")]), 2);   // ∂C/∂k = −t·C
         // the slider panel: a parameter chosen and its track bar moved runs the model again
         form.Invoke(new Action(form.ShowSliders));
         var symbol = Field<ComboBox>(form, "sliderSymbolBox1");
         var track = Field<TrackBar>(form, "sliderTrack1");
         form.Invoke(new Action(() => symbol.SelectedItem = "E.k"));
         Assert.Equal("0.2", Ui(form, () => Field<TextBox>(form, "valueBox1").Text));
         form.Invoke(new Action(() => { track.Value = track.Maximum / 2; Call(track, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)); }));
         double k = double.Parse(Ui(form, () => Field<TextBox>(form, "valueBox1").Text));
         Assert.NotEqual(0.2, k);
         Assert.Equal(20 * Math.Exp(-k * t), double.Parse(Sim(form, 50)[3]), 2);
      }

      public static void FitToObservations() {
         var form = WindowWithModel();
         form.Invoke(new Action(form.ModelFit));
         Assert.Equal(0.1, Object<TElimination>(form, "E").k.Value, 2);
         Assert.Equal(10, Object<TCompartment>(form, "C01").V.Value, 0);
         IWorksheet fit = Results(form).Worksheets["Fit"];
         Assert.Equal("6", Ui(form, () => fit.Range["Nobs"].Text));
         Assert.Equal("Marquardt", Ui(form, () => fit.Range["Algo"].Text));
         Assert.Equal("", Log(form));
         // the correlation view: with the Units sheet shown, a selected object lists the fitted
         // parameters with their estimates and the correlation between them
         Tab(form, "Units");
         Pick(form, "C01");
         IRange corner = Ui(form, () => Sheet(form, "Units").Range["g6"]);
         Assert.Equal(new[] { "C01.V", "E.k" }, Ui(form, () => new[] { corner.Offset(2, 0).Text, corner.Offset(3, 0).Text }));
         Assert.Equal(Object<TElimination>(form, "E").k.Value, Ui(form, () => (double)corner.Offset(3, 1).Value), 8);
         Assert.InRange(Ui(form, () => (double)corner.Offset(3, 5).Value), -1, -0.5);   // a larger volume goes with a slower elimination
      }

      public static void Charts() {
         var form = WindowWithModel();
         form.Invoke(new Action(form.ModelRunNorm));
         foreach (Action copy in new Action[] { form.ChartCopyBitmap, form.ChartCopyPicture }) {
            form.Invoke(new Action(Clipboard.Clear));
            form.Invoke(copy);
            Assert.True(Ui(form, () => Clipboard.ContainsImage()));
         }
         // the store dialog starts in ..\Docs beside the program
         Directory.CreateDirectory(Path.Combine(Application.StartupPath, "..", "Docs"));
         string curves = Temp(".ecx");
         form.BeginInvoke(new Action(form.ChartStore));
         Answer(curves);
         Form pick = Shown("SeriesForm");
         var list = (ListView)pick.GetType().GetField("listSeries").GetValue(pick);
         // the simulated curve is offered (checked), the observations are not
         Assert.Equal(new[] { "C01.C (mg/L)" }, Ui(pick, () => list.CheckedItems.Cast<ListViewItem>().Select(i => i.Text).ToArray()));
         pick.Invoke(new Action(() => Field<Button>(pick, "butOk").PerformClick()));
         Thread.Sleep(1000);
         Assert.Contains("C01.C (mg/L)", File.ReadAllText(curves));
         var chart = ((IChartSheet)Results(form).Sheets["Chart"]).Chart;
         int before = Ui(form, () => chart.SeriesCollection.Count);
         form.BeginInvoke(new Action(form.ChartLoad));
         Answer(curves);
         Thread.Sleep(1000);
         Assert.Equal(before + 1, Ui(form, () => chart.SeriesCollection.Count));
         // mini charts: the observed compartment's node shows its curve, and loses it again
         form.Invoke(new Action(form.MiniCharts));
         Assert.NotNull(Ui(form, () => ((ShapeNode)Diagram(form).FindNodeById("C01")).Image));
         form.Invoke(new Action(form.MiniCharts));
         Assert.Null(Ui(form, () => ((ShapeNode)Diagram(form).FindNodeById("C01")).Image));
         form.BeginInvoke(new Action(form.ChartEdit));
         Form editor = Shown("ChartExplorer");
         editor.Invoke(new Action(editor.Close));
      }

      static SpreadsheetGear.Windows.Forms.WorkbookView Pane(MainForm form) => Field<SpreadsheetGear.Windows.Forms.WorkbookView>(form, "workbookView");
      static IWorksheet Sheet(MainForm form, string name) => Ui(form, () => Pane(form).ActiveWorkbook.Worksheets[name]);

      // A click on the pane's tab, and on a node of the diagram.
      static void Tab(MainForm form, string sheet) => form.Invoke(new Action(() => Call(Pane(form), "SelectSheet", Sheet(form, sheet))));
      static void Pick(MainForm form, string node) => form.Invoke(new Action(() => { Diagram(form).Selection.Clear(); Diagram(form).FindNodeById(node).Selected = true; }));

      // Typed into the cell and ended with Return.
      static void Enter(MainForm form, IRange cell, string text) => form.Invoke(new Action(() => {
         cell.Select();
         Pane(form).BeginEdit();
         Field<TextBox>(Pane(form), "editor").Text = text;
         Call(Pane(form), "StopEdit", true);
      }));

      public static void PropertySheets() {
         var form = WindowWithModel();
         Tab(form, "Parameters");
         Pick(form, "I");
         IWorksheet sheet = Sheet(form, "Parameters");
         Assert.Equal("I TInjection", Ui(form, () => sheet.Range["ItemObject"].Text + " " + sheet.Range["ItemClass"].Text));
         // the sheets' unit function: a symbol's full name gives its unit, a name without a dot that no symbol has gives Unknown
         IRange unit = Ui(form, () => sheet.Range["AZ1"]);
         form.Invoke(new Action(() => unit.Formula = "=GetUnit(\"I.Dose\")"));
         Assert.Equal(Object<TInjection>(form, "I").Dose.Unit.Name, Ui(form, () => unit.Text));
         form.Invoke(new Action(() => unit.Formula = "=GetUnit(\"Dose\")"));
         Assert.Equal("Unknown", Ui(form, () => unit.Text));
         // the input's dose table: leaving the sheet keeps the dose, an edited dose is the next run's
         IRange dose = Ui(form, () => sheet.Range["ItemPlaceholder"].Cells[0, 0]);
         Assert.Equal("100", Ui(form, () => dose.Text));
         Tab(form, "Units");
         Assert.Equal(100, Object<TInjection>(form, "I").Events[0].Eval);
         form.Invoke(new Action(form.ModelRunNorm));
         int column = Array.IndexOf(Sim(form, 0), "C01.C");
         double level = double.Parse(Sim(form, 50)[column]);
         Tab(form, "Parameters");
         Enter(form, dose, "200");
         Assert.Equal(200, Object<TInjection>(form, "I").Events[0].Eval);
         form.Invoke(new Action(form.ModelRunNorm));
         Assert.Equal(2 * level, double.Parse(Sim(form, 50)[column]), 6);
         // a word typed for the molar weight breaks the cell's rule: the status line shows it (a
         // message box only when the settings ask for one), the model keeps its dose
         Enter(form, Ui(form, () => sheet.Range["ItemMolWeight"]), "abc");
         Assert.StartsWith("  #:   abc", Ui(form, () => Field<ToolStripStatusLabel>(form, "StatusLabel").Text));
         Assert.Equal(200, Object<TInjection>(form, "I").Events[0].Eval);
      }

      // Every sheet that the pane's switch names has its tab; viewed and left in turn, each keeps the model.
      public static void EverySheetViewedAndLeft() {
         var form = WindowWithModel();
         Assert.Equal(new[] { "Guide", "Settings", "Methods", "Processes", "Parameters", "Variables", "Units", "States", "Estimates", "Constants", "Links", "Symbols" },
            Ui(form, () => Pane(form).ActiveWorkbook.Worksheets.Cast<IWorksheet>().Where(w => w.Visible == SheetVisibility.Visible).Select(w => w.Name).ToArray()));
         Pick(form, "C01");
         // the model's symbols with their units, observations and events, its settings
         Func<string> model = () => Ui(form, () => {
            var m = ModelInfo.Instance.Model;
            return string.Join("\n", m.Symbols.Values.Select(x => x.FullName + " " + x.Value + " " + x.PopValue + " " + x.Unit.Name + " " + (x as TParameter)?.Sdev
                  + string.Concat((x as TVariable)?.Observations.Select(o => " " + o.Tobs + ":" + o.Value) ?? new string[0]))
               .Concat(m.Objects.Values.SelectMany(o => o.Events.Select(e => o.Name + " " + e.Eval + " " + e.Tnul + " " + e.Tint + " " + e.Nevt))))
               + string.Concat(new object[] { ModelInfo.Instance.SimSet, ModelInfo.Instance.SimSet.Preset, ModelInfo.Instance.SimSet.Profile, ModelInfo.Instance.FitSet, ModelInfo.Instance.PlotSet }
                  .SelectMany(o => o.GetType().GetFields().Where(f => f.FieldType.IsValueType || f.FieldType == typeof(string) || typeof(TSymbol).IsAssignableFrom(f.FieldType))
                  .Select(f => " " + f.Name + "=" + ((f.GetValue(o) as TSymbol)?.FullName ?? f.GetValue(o)))));
         });
         string before = model();
         foreach (string sheet in new[] { "Settings", "Methods", "Processes", "Parameters", "Variables", "Units", "States", "Estimates", "Constants", "Links", "Symbols", "Guide" }) Tab(form, sheet);
         Assert.Equal(before, model());
      }

      // Each symbol sheet, shown with C01, E, the input and C01 again, holds no row of the object shown
      // before, and none when no object is selected.
      public static void SymbolSheetsOfOneObject() {
         var form = WindowWithModel();
         // the names in the sheet's first column of symbol rows
         Func<string, string, string[]> names = (sheet, first) =>
            Ui(form, () => Enumerable.Range(0, 20).Select(i => Sheet(form, sheet).Range[first].Offset(i, 0).Text).Where(t => t != "").ToArray());
         foreach (string[] sheet in new[] { new[] { "States", "g6" }, new[] { "Estimates", "FirstSymbol" }, new[] { "Constants", "FirstSymbol" }, new[] { "Links", "FirstSymbol" }, new[] { "Symbols", "FirstSymbol" } }) {
            Tab(form, sheet[0]);
            foreach (string node in new[] { "C01", "E", "I", "C01" }) {
               Pick(form, node);
               Assert.All(names(sheet[0], sheet[1]), name => Assert.StartsWith(node + ".", name));
            }
            form.Invoke(new Action(Diagram(form).Selection.Clear));
            Assert.Empty(names(sheet[0], sheet[1]));
         }
         // a fit while E is shown changes C01.V, and the next run keeps the fitted value
         Tab(form, "Estimates");
         Pick(form, "C01");
         Pick(form, "E");
         form.Invoke(new Action(form.ModelFit));
         double fitted = Object<TCompartment>(form, "C01").V.Value;
         Assert.NotEqual(5, fitted);
         form.Invoke(new Action(form.ModelRunNorm));
         Assert.Equal(fitted, Object<TCompartment>(form, "C01").V.Value);
         // the boxes of full names and population means, each ticked and cleared with Space: the
         // model's parameters, then C01's alone, and no value changes when the sheet is left
         Pick(form, "C01");
         var e = Object<TElimination>(form, "E");
         var v = Object<TCompartment>(form, "C01").V;
         double k = e.k.Value, th = e.th.Value, pop = v.UnitPopValue;
         foreach (var box in new[] { ("ShowFullNames", 7), ("ShowFullNames", 4), ("ShowPopMeans", 4), ("ShowPopMeans", 4) }) {
            Tab(form, "Estimates");
            form.Invoke(new Action(() => { Sheet(form, "Estimates").Range[box.Item1].Select(); Call(Pane(form), "OnKeyDown", new KeyEventArgs(Keys.Space)); }));
            Tab(form, "Constants");
            Assert.Equal(new[] { k, th, fitted, pop }, new[] { e.k.Value, e.th.Value, v.Value, v.UnitPopValue });
            Assert.Equal(box.Item2, names("Estimates", "FirstSymbol").Length);
         }
      }

      // Observations and a fitted parameter typed on their sheets are the model's.
      public static void ObservationsAndUnitsTyped() {
         var form = WindowWithModel();
         Pick(form, "C01");
         Tab(form, "Variables");
         IWorksheet data = Sheet(form, "Variables");
         IRange first = Ui(form, () => data.Range["DATAROW0"].Cells[0, 1]);
         Assert.Equal("C01.C", Ui(form, () => first.Offset(-2, 0).Text));
         Enter(form, first, "9.5");
         Tab(form, "Units");
         var c = Object<TCompartment>(form, "C01");
         Assert.Equal(6, c.C.Observations.Count);
         Assert.Equal(9.5, c.C.Observations[0].UnitValue);
         IWorksheet units = Sheet(form, "Units");
         int row = Ui(form, () => Enumerable.Range(0, 4).First(i => units.Range["var_o"].Offset(i + 2, 0).Text == "C01.V"));
         Enter(form, Ui(form, () => units.Range["var_o"].Offset(row + 2, 1)), "22.5");
         Tab(form, "Guide");
         Assert.Equal(22.5, Object<TCompartment>(form, "C01").V.UnitValue);
      }
   }
}
