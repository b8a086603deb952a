using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using Sysatro.Edsim.PolExp;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.DosLib;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.MwpLib;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;
using Range = SpreadsheetGear.IRange;

using Text = System.String;

using MathExt = Sysatro.Edsim.MatLib.MathExt;
using Profile = Sysatro.Edsim.DosLib.Profile;

namespace Sysatro.Edsim.PlugIns
{
  // DoseCalc plugin class:
  public class DoseCalc : PlugInGear
  {
    // Data
    MwpData mwp;
    Regimen reg;
    Regimen simreg;
    TInput input;
    TReference robj;
    TVariable myvar;
    Int64 Ndat;
    Int32 Offset;
    Int32 perc;

    // Colors
    Color green = Color.FromArgb(144, 238, 144);
    Color blue = Color.FromArgb(220, 230, 241);
    Color black = Color.FromArgb(0, 0, 0);

    // Stopwatch
    private Stopwatch timer = new Stopwatch();
    private Int64 ticks;

    // Worksheets
    IWorkbook wbPlugin;
    IWorksheet wsMain;
    IWorksheet wsSettings;
    IWorksheet wsHelp;
    IWorksheet wsAbout;
    IWorksheet wsBar;
    IWorksheet wsLine;
    IWorksheet wsError;

    // Charts
    IChart chtBar;
    IChart chtLine;

    // Known ranges
    IRange txtError;
    IRange txtDrug;

    IRange txtInput;
    IRange txtTdur;
    IRange txtRef;
    IRange txtVar;
    IRange txtMode;
    IRange txtTnul;

    IRange txtLoad;
    IRange txtDose;
    IRange txtTint;
    IRange txtNdos;
    IRange txtpSS;
    IRange txtTmin;
    IRange txtTmax;
    IRange labTmin;
    IRange labTmax;
    IRange labMin;
    IRange labMax;

    IRange txtMin;
    IRange txtMax;
    IRange txtAve;

    IRange txtVmin;
    IRange txtVmax;
    IRange txtVave;
    IRange txtFTint;

    IRange txtLTarget;
    IRange txtMTarget;
    IRange txtTarget;
    IRange txtAlgo;
    IRange txtSpeed;
    IRange txtpSST;
    IRange txtTinf;
    IRange txtTtop;
    IRange txtTdal;
    IRange txtDoseUnit;
    IRange txtTimeUnit;

    IRange txtTimeOut;
    IRange txtTintMax;
    IRange txtEps;
    IRange txtNmax;
    IRange txtOmax;
    IRange txtITmax;

    IRange DoseUnits;
    IRange TimeUnits;
    IRange Output;

    // Shapes checkboxes
    ShapeCheckBox chxUser;
    ShapeCheckBox chxExact;
    ShapeCheckBox chxP1;
    ShapeCheckBox chxP2;
    ShapeCheckBox chxP3;
    ShapeCheckBox chxP4;
    ShapeCheckBox chxMin;
    ShapeCheckBox chxMax;
    ShapeCheckBox chxAve;

    ShapeCheckBox chxSS;
    ShapeCheckBox chxTmax;
    ShapeCheckBox chxTmin;

    ShapeCheckBox chxSingle;
    ShapeCheckBox chxForced;
    ShapeCheckBox chxOptimized;
    ShapeCheckBox chxLog;

    ShapeCheckBox chxEVTmax;

    // Shapes buttons
    IShape butExact;
    IShape butUser;

    // Chart info
    IShape txtChartTitle;

    // Plugin Name (used for plugin selection):
    public override Text Name { get { return "DoseCalc"; } }

    // Plugin Version (to 4 digits):
    public override Text Version
    {
      get {
        // Get version from plugin assembly:
        return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
      }
    }

    // Plugin Author (appears in help list):
    public override Text Author { get { return "Sysatro Development Team"; } }

    // Plugin Build Date (appears in GUI and help list):
    public override Text Date {
      get {
        // Get date from plugin assembly DLL:
        return new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime.ToShortDateString();
      }
    }

    // Plugin copyright (appears in help list):
    public override Text Copyright { get { return "Sysatro a.s."; } }

    // OnInit is called once when the plugin is instantiated
    public override void OnInit(PlugEventArgs e)
    {
      // Write the about sheet
      WriteAbout();

      // Link to the plugin workbook
      wbPlugin = view.ActiveWorkbook;
      wsMain = wbPlugin.Worksheets["Main"];
      wsSettings = wbPlugin.Worksheets["Settings"];
      wsHelp = wbPlugin.Worksheets["Help"];
      wsAbout = wbPlugin.Worksheets["About"];
      wsBar = wbPlugin.Worksheets["Bar"];
      wsLine = wbPlugin.Worksheets["Line"];
      wsError = wbPlugin.Worksheets["Error"];

      // Link the charts
      chtBar = wsMain.Shapes["chtBar"].Chart;
      chtLine = wsMain.Shapes["chtLine"].Chart;

      // Link the Error field
      txtError = wsMain.Range["txtError"];

      // Link the drug cells
      txtDrug = wsMain.Range["txtDrug"];
      txtInput = wsMain.Range["txtInput"];
      txtTdur = wsMain.Range["txtTdur"];
      txtRef = wsMain.Range["txtRef"];
      txtVar = wsMain.Range["txtVar"];
      txtMode = wsMain.Range["txtMode"];
      txtTnul = wsMain.Range["txtTnul"];

      // Link the profile cells
      txtLoad = wsMain.Range["txtLoad"];
      txtDose = wsMain.Range["txtDose"];
      txtTint = wsMain.Range["txtTint"];
      txtNdos = wsMain.Range["txtNdos"];
      txtpSS = wsMain.Range["txtpSS"];
      txtTmin = wsMain.Range["txtTmin"];
      txtTmax = wsMain.Range["txtTmax"];
      labTmin = wsMain.Range["labTmin"];
      labTmax = wsMain.Range["labTmax"];
      labMin = wsMain.Range["labMin"];
      labMax = wsMain.Range["labMax"];

      txtMin = wsMain.Range["txtMin"];
      txtMax = wsMain.Range["txtMax"];
      txtAve = wsMain.Range["txtAve"];

      txtVmin = wsBar.Range["txtVmin"];
      txtVmax = wsBar.Range["txtVmax"];
      txtVave = wsBar.Range["txtVave"];
      txtFTint = wsBar.Range["txtFTint"];

      txtLTarget = wsSettings.Range["txtLTarget"];
      txtMTarget = wsSettings.Range["txtMTarget"];
      txtTarget = wsSettings.Range["txtTarget"];
      txtAlgo = wsSettings.Range["txtAlgo"];
      txtSpeed = wsSettings.Range["txtSpeed"];
      txtpSST = wsSettings.Range["txtpSST"];
      txtTinf = wsSettings.Range["txtTinf"];
      txtTtop = wsSettings.Range["txtTtop"];
      txtTdal = wsSettings.Range["txtTdal"];
      txtDoseUnit = wsSettings.Range["DoseUnits"].Cells[0, 0];
      txtTimeUnit = wsSettings.Range["TimeUnits"].Cells[0, 0];

      txtTimeOut = wsSettings.Range["txtTimeOut"];
      txtTintMax = wsSettings.Range["txtTintMax"];
      txtEps = wsSettings.Range["txtEps"];
      txtNmax = wsSettings.Range["txtNmax"];
      txtOmax = wsSettings.Range["txtOmax"];
      txtITmax = wsSettings.Range["txtITmax"];

      Output = wsLine.Range["Output"];
      DoseUnits = wsSettings.Range["DoseUnits"];
      TimeUnits = wsSettings.Range["TimeUnits"];

      // Link the checkboxes
      chxUser = new ShapeCheckBox(wsMain.Shapes["chxUser"]);
      chxExact = new ShapeCheckBox(wsMain.Shapes["chxExact"]);
      chxP1 = new ShapeCheckBox(wsMain.Shapes["chxP1"]);
      chxP2 = new ShapeCheckBox(wsMain.Shapes["chxP2"]);
      chxP3 = new ShapeCheckBox(wsMain.Shapes["chxP3"]);
      chxP4 = new ShapeCheckBox(wsMain.Shapes["chxP4"]);

      chxMin = new ShapeCheckBox(wsMain.Shapes["chxMin"]);
      chxMax = new ShapeCheckBox(wsMain.Shapes["chxMax"]);
      chxAve = new ShapeCheckBox(wsMain.Shapes["chxAve"]);
      chxSS = new ShapeCheckBox(wsMain.Shapes["chxSS"]);
      chxTmax = new ShapeCheckBox(wsMain.Shapes["chxTmax"]);
      chxTmin = new ShapeCheckBox(wsMain.Shapes["chxTmin"]);

      chxSingle = new ShapeCheckBox(wsMain.Shapes["chxSingle"]);
      chxForced = new ShapeCheckBox(wsMain.Shapes["chxForced"]);
      chxOptimized = new ShapeCheckBox(wsMain.Shapes["chxOptimized"]);
      chxLog = new ShapeCheckBox(wsMain.Shapes["chxLog"]);

      chxEVTmax = new ShapeCheckBox(wsSettings.Shapes["chxEVTmax"]);

      // Link the buttons
      butExact = wsMain.Shapes["butExact"];
      butUser = wsMain.Shapes["butUser"];

      // Link the chart text fields
      txtChartTitle = wsMain.Shapes["txtChartTitle"];

      // Hide the data sheets
      wsBar.Visible = SheetVisibility.VeryHidden;
      wsLine.Visible = SheetVisibility.VeryHidden;

      // Adjust series visibility
      ShowHideSeries(chxUser, 0);
      ShowHideSeries(chxExact, 1);
      ShowHideSeries(chxP1, 2);
      ShowHideSeries(chxP2, 3);
      ShowHideSeries(chxP3, 4);
      ShowHideSeries(chxP4, 5);
      ShowHideSeries(chxMin, 6);
      ShowHideSeries(chxMax, 7);
      ShowHideSeries(chxAve, 8);

      // Lock the main sheet
      wsMain.Protect("");
      wsSettings.Protect("");
      wsHelp.Protect("");
      wsAbout.Protect("");

      // Select first worksheet
      wsMain.Select();

      // Hide the control until the first update
      view.Visible = false;
    }

    // OnEnter is called after OnInit when the plugin is instantiated
    public override void OnEnter(PlugEventArgs e)
    {
      // If sheet is opened directly after instantiating, then the OnUpdate event should be handled
      OnUpdate(e);
    }

    // OnUpdate is called every time the plugin view is opened
    public override void OnUpdate(PlugEventArgs e)
    {
      // Save worksheet information
      IWorksheet ws = view.ActiveWorksheet;

      // Hide unnecessary display elements
      UpdateWindow(ws);

      // Get data from platform
      mwp = pman.GetData<MwpData>("MwPharm");

      // Get the data from the model
      if (!AnalyzeModel())
      {
        // On failure only the Error sheet stays visible, and it shows the last platform status.
        txtError.Value = pman.LastStatus;
        wsError.Visible = SheetVisibility.Visible;
        wsMain.Visible = wsSettings.Visible = wsHelp.Visible = wsAbout.Visible = SheetVisibility.Hidden;

        // Display the control
        if (!view.Visible)
        {
          view.Visible = true;
        }
        return;
      }

      // Display
      wsMain.Visible = wsSettings.Visible = wsHelp.Visible = wsAbout.Visible = SheetVisibility.Visible;
      wsError.Visible = SheetVisibility.Hidden;

      // Display the control
      if (!view.Visible)
      {
        view.Visible = true;
      }
      // Don't do anything when the sheet is hidden
      if (ws != wsMain)
        return;

      // Set data to platform
      pman.SetData<MwpData>("MwPharm", mwp);

      // Update the controls with model info
      Model2Gui();

      // Calculate the regimens
      CalcRegimens();

      // Update the chart scaling
      UpdateChartScaling();

      // Add cells
      cells = new List<IRange> { txtLoad, txtDose, txtTint, txtNdos, txtVmax, txtVmin, txtVave, txtFTint, txtInput, txtTdur, txtRef, txtMode, txtTnul };
    }

    // OnShapeAction is called every time a cell is activated
    public override void OnShapeAction(object sender, ShapeActionEventArgs e)
    {
      // First update the regimen
      Gui2Model();
      if (!AnalyzeModel()) return;

      // Store data in platform
      pman.SetData<MwpData>("MwPharm", mwp);

      // Lets update stuff
      switch (e.Shape.Name)
      {
        case "chxLog":
          break;
        case "butCopyExact":
          CopyRegimen(1);
          break;
        case "butCopyP1":
          CopyRegimen(2);
          break;
        case "butCopyP2":
          CopyRegimen(3);
          break;
        case "butCopyP3":
          CopyRegimen(4);
          break;
        case "butCopyP4":
          CopyRegimen(5);
          break;
        case "chxUser":
          ShowHideSeries(chxUser, 0);
          break;
        case "chxExact":
          ShowHideSeries(chxExact, 1);
          break;
        case "chxP1":
          ShowHideSeries(chxP1, 2);
          break;
        case "chxP2":
          ShowHideSeries(chxP2, 3);
          break;
        case "chxP3":
          ShowHideSeries(chxP3, 4);
          break;
        case "chxP4":
          ShowHideSeries(chxP4, 5);
          break;
        case "chxMin":
          ShowHideSeries(chxMin, 6);
          break;
        case "chxMax":
          ShowHideSeries(chxMax, 7);
          break;
        case "chxAve":
          ShowHideSeries(chxAve, 8);
          break;
        case "chxTmax":
        case "chxTmin":
        case "chxSS":
          DisplayReg(reg);
          break;
        case "chxSingle":
        case "chxForced":
          CalcRegimens();
          break;
        case "chxOptimized":
          UpdateGUI();
          break;
        case "butExact":
          ApplyExactRegimen();
          break;
        case "butUser":
          ApplyUserRegimen();
          break;
      }

      // Update the chart scaling
      UpdateChartScaling();
    }

    // OnRangeChanged is called every time a cell is changed by formatting or editing
    public override void OnRangeChanged(object sender, RangeChangedEventArgs e)
    {
      // Variables
      Text RangeName = e.Range.Name == null ? "" : e.Range.Name.Name;
      // A new input choice triggers a reset of Tdur to that input's default inside AnalyzeModel.
      // The cell is then refreshed from the model.
      bool NewInput = RangeName == "txtInput";

      // First update the regimen
      Gui2Model();
      if (!AnalyzeModel(NewInput)) return;
      Model2Gui();

      // Store data in platform
      pman.SetData<MwpData>("MwPharm", mwp);

      // Set the duration of the selected input
      if (NewInput)
        txtTdur.Value = mwp.Drug.Tdur;

      // Lets update stuff
      switch (RangeName)
      {
        case "Regimen":
        case "txtLoad":
        case "txtDose":
        case "txtTint":
        case "txtNdos":
          UpdateRegimen();
          break;
        case "txtVmax":
        case "txtVmin":
        case "txtVave":
        case "txtFTint":
        case "txtInput":
        case "txtRef":
        case "txtTdur":
          CalcRegimens();
          break;
        case "txtMode":
          UpdateGUI();
          break;
      }

      // Update the chart scaling
      UpdateChartScaling();
    }

    // OnKeyPress is called every time a key is pressed
    public override void OnKeyPress(object sender, KeyPressEventArgs e)
    {
      // We catch all space keystrokes.
      // If the cell is a ListBox then we simply cycle it.
      if (e.KeyChar == ' ')
      {
        // Space is taken over here so that it cycles list-box cells instead of starting an edit.
        e.Handled = true; // Don't pass it on to Excel, because otherwise we also get a message that a cell will overwrite the sheet.

        // Get current cell
        IRange cell = view.ActiveCell;

        if (SpecialCells.IsListBox(cell))
        {
          // Toggle the cell if its a ListBox
          cell.UndoValue(view, SpecialCells.CycleListBox(cell));
        }
      }
    }

    // OnCellBeginEdit is called every time a cell is double-clicked or F2 is pressed
    public override void OnCellBeginEdit(object sender, CellBeginEditEventArgs e)
    {
      // Get current cell
      IRange cell = view.ActiveCell;

      if (SpecialCells.IsListBox(cell))
      {
        // List-box cells open a selection list instead of text editing.
        e.Cancel = true; // Don't pass it on to Excel.
        SpecialCells.AutoListBox(view, cell, e.Entry);
        return;
      }
    }

    // Analyze the model
    bool AnalyzeModel(bool newInput = false)
    {
      // Variables
      input = null;
      robj = null;
      myvar = null;

      // Return if there is no model or no objects
      if (model == null || model.Objects.Count <= 2)
      {
        if (model == null)
          txtError.Value = "No model defined. Dose calculation not possible.";
        else
          txtError.Value = "Invalid model. Dose calculation not possible.";
        pman.DoStatus("ERROR: Invalid model.");
        return false;
      }

      // Get the (injector) and (response)
      if (string.IsNullOrEmpty(mwp.Drug.Roa)) mwp.Drug.Roa = "IN";
      if (string.IsNullOrEmpty(mwp.Drug.Ref)) mwp.Drug.Ref = "R01";

      // Don't allow automatic changes to an imported model - if the model was imported (in the middle of a scenario) then the selected input is likely not present
      input  = model.FindObject<TInput>(mwp.Drug.Roa);
      if (input != null)
      {
        mwp.Drug.Roa = input.Name;

        // Find the injector substance
        if (input.Substance != null && input.Substance.Name != "None")
          mwp.Drug.Name = input.Substance.Name;
        else
          input.Substance = new TSubstance(mwp.Drug.Name);

        // This solves an erroneous condition when an infusion becomes an input, by using the Tdur to store the Tinf and leaving the MTarget undefined
        if (!(input is TInfusion) && mwp.Drug.MTarget == EMTarget.AVE)
          mwp.Drug.MTarget = (EMTarget)Enum.Parse(typeof(EMTarget), txtMTarget.Text, true);

        // New input, set the duration to the default
        if (newInput)
          mwp.Drug.Tdur = (input is TInfusion) ? mwp.Drug.Tinf : 0.0;
        
        // Preload message for missing k
        if (input is TAbsorption)
        {
          var abs = input as TAbsorption;
          if (abs.k.Value == 0)
            pman.DoStatus(string.Format("Warning: Absorption rate constant {0} is zero.",abs.k.FullName));
          else if (abs.F.Value == 0)
            pman.DoStatus(string.Format("Warning: Bioavailability {0} is zero.",abs.F.FullName));
        }
      }
      else
      {
        pman.DoStatus("ERROR: DoseCalc requires a model with at least one input object.");
        return false;
      }
      robj = model.FindObject<TReference>(mwp.Drug.Ref);
      if (robj != null)
      {
        mwp.Drug.Ref = robj.Name;
        // Determine the target variable
        myvar = model.FindSymbol<TVariable>(robj.M.FullName);
        // The target variable is looked up by the reference's M symbol name. Without it nothing
        // can be simulated, so the analysis fails.
        if (myvar == null)
        {
          pman.DoStatus("ERROR: Missing target variable.");
          return false;
        }
        // Set and/or estimate the (confidence interval) settings when they're undefined
        if (robj.Min.Value == 0) robj.Min.Value = robj.Max.Value / 2.0;
        if (robj.Max.Value == 0) robj.Max.Value = robj.Min.Value * 2.0;
        if (robj.Min.Value == 0 || robj.Max.Value == 0)
        {
          robj.Max.Value = 60;
          robj.Min.Value = 40;
        }
        if (robj.Ave.Value < robj.Min.Value || robj.Ave.Value > robj.Max.Value)
          robj.Ave.Value = (robj.Min.Value + robj.Max.Value) / 2.0;
        // Fix the order if modified externally
        double[] MinAveMax = { robj.Min.Value, robj.Ave.Value, robj.Max.Value };
        Array.Sort(MinAveMax);
        robj.Min.Value = MinAveMax[0];
        robj.Ave.Value = MinAveMax[1];
        robj.Max.Value = MinAveMax[2];
      }
      else
      {
        pman.DoStatus("ERROR: DoseCalc requires a model with at least one reference object.");
        return false;
      }
      return true;
    }

    // Update the window
    void UpdateWindow(IWorksheet ws)
    {
      // Hide unnecessary display elements
      ws.WindowInfo.DisplayHeadings = false;
      ws.WindowInfo.DisplayGridlines = false;
      ws.WindowInfo.ScrollRow = 0;
      ws.WindowInfo.ScrollColumn = 0;
      // Scrollbars are hidden only on the fixed-layout Main sheet.
      wbPlugin.WindowInfo.DisplayHorizontalScrollBar = (view.ActiveWorksheet != wsMain);
      wbPlugin.WindowInfo.DisplayVerticalScrollBar = (view.ActiveWorksheet != wsMain);

      // Adjust checkbox options
      txtNdos.Interior.Color = green;  // for the forced label
      // Forced differential is cleared on every view update, so it applies only to the current
      // session on this sheet.
      chxForced.Checked = false;  // remove the forcing mark when not applicable
    }

    // Copy the model data to the GUI
    void Model2Gui()
    {
      // Fill in the Drug frame
      txtDrug.Value = mwp.Drug.Name == null ? null : mwp.Drug.Name.ToUpper();
      txtInput.Value = mwp.Drug.Roa;
      txtRef.Value = mwp.Drug.Ref;
      txtVar.Value = robj.M.FullName;
      txtTdur.Value = mwp.Drug.Tdur;
      txtTinf.Value = mwp.Drug.Tinf;
      txtLTarget.Value = Enum.GetName(typeof(ELTarget), mwp.Drug.LTarget);
      // If we do not have a target then it is a single eval so we leave the drop down, otherwise we can update it
      if (mwp.Drug.MTarget != EMTarget.AVE)
        txtMTarget.Value = Enum.GetName(typeof(EMTarget), mwp.Drug.MTarget);
      txtpSST.Value = mwp.Drug.pSS;
      txtTtop.Value = mwp.Drug.Ttop;
      txtTdal.Value = mwp.Drug.Tdal;
      chxEVTmax.Checked = mwp.Drug.EVTmax;
      txtTimeOut.Value = mwp.Drug.TimeOut;
      txtTintMax.Value = mwp.Drug.TintMax;
      txtEps.Value = mwp.Drug.Eps;
      txtNmax.Value = mwp.Drug.Nmax;
      txtOmax.Value = mwp.Drug.Omax;
      txtITmax.Value = mwp.Drug.ITmax;

      // Fill in the Profile frame: limits
      txtVmin.Value = robj.Min.UnitValue;
      txtVmax.Value = robj.Max.UnitValue;
      txtVave.Value = robj.Ave.UnitValue;
      txtFTint.Value = robj.Tint.Value;

      // Alter profile frame depending on the target
      chxSingle.Checked = (mwp.Drug.MTarget == EMTarget.AVE);

      // Make a local copy
      List<double> DU = new List<double>();
      List<double> TU = new List<double>();
      if (mwp.Drug.DoseUnits != null) DU.AddRange(mwp.Drug.DoseUnits);
      if (mwp.Drug.TimeUnits != null) TU.AddRange(mwp.Drug.TimeUnits);

      // Convert data in standard units to user units
      if (input != null)
        for (int i = 0; i < DU.Count; i++)
          DU[i] = TSymbol.UsrUnitValue(input.Dose, DU[i]);

      // Write the custom units
      DoseUnits.WriteVector(DU);
      TimeUnits.WriteVector(TU);

      // Fill in the Profile frame: units
      txtLoad.Offset(0, 12).Value = input.Dose.Unit.Name;
      if (!chxSingle.Checked)
        txtDose.Offset(0, 12).Value = input.Dose.Unit.Name;
      else
        txtDose.Offset(0, 12).Value = input.Dose.Unit.Name + "/h";
      txtMin.Offset(0, 12).Value = robj.M.Unit.Name;
      txtMax.Offset(0, 12).Value = robj.M.Unit.Name;
      txtAve.Offset(0, 12).Value = robj.M.Unit.Name;

      //Add the listboxes
      List<Text> injector_objs = model.Objects.Where(obj => obj.Value is TInput).Select(obj => obj.Value.Name).ToList<Text>();
      SpecialCells.AddListbox(txtInput, injector_objs);

      List<Text> response_objs = model.Objects.Where(obj => obj.Value is TReference).Select(obj => obj.Value.Name).ToList<Text>();
      SpecialCells.AddListbox(txtRef, response_objs);

      // Update the chart title
      txtChartTitle.TextFrame.Characters.Text = robj.M.FullName + " (" + robj.M.Unit.Name + ")";
    }

    // Copy the GUI data to the model
    void Gui2Model()
    {
      // Read the drug frame
      mwp.Drug.Roa = txtInput.Text;
      mwp.Drug.Ref = txtRef.Text;
      mwp.Drug.Tdur = txtTdur.Value.Convert<double>(0.0);
      mwp.Drug.Tinf = txtTinf.Value.Convert<double>(0.0);
      mwp.Drug.LTarget = (ELTarget)Enum.Parse(typeof(ELTarget), txtLTarget.Text, true);
      if (!chxSingle.Checked)
        mwp.Drug.MTarget = (EMTarget)Enum.Parse(typeof(EMTarget), txtMTarget.Text, true);
      mwp.Drug.pSS = txtpSST.Value.Convert<double>(0.0);
      mwp.Drug.Ttop = txtTtop.Value.Convert<double>(0.0);
      mwp.Drug.Tdal = txtTdal.Value.Convert<double>(0.0);
      mwp.Drug.EVTmax = chxEVTmax.Checked;
      mwp.Drug.TimeOut = (Int32)txtTimeOut.Value.Convert<double>(0.0);
      mwp.Drug.TintMax = txtTintMax.Value.Convert<double>(0.0);
      mwp.Drug.Eps = txtEps.Value.Convert<double>(0.0);
      mwp.Drug.Nmax = (Int32)txtNmax.Value.Convert<double>(0.0);
      mwp.Drug.Omax = (Int32)txtOmax.Value.Convert<double>(0.0);
      mwp.Drug.ITmax = (Int32)txtITmax.Value.Convert<double>(0.0);
      // The Single checkbox overrides the drop-down. The stored target therefore reflects the
      // checkbox and not the list.
      if (chxSingle.Checked)
        mwp.Drug.MTarget = EMTarget.AVE;

      // Read the profile frame: alletjes
      List<double> DU = new List<double>();
      List<double> TU = new List<double>();
      DoseUnits.ReadVector(DU);
      TimeUnits.ReadVector(TU);

      // Convert user dose units to standard dose units
      if (input != null)
        for (int i = 0; i < DU.Count; i++)
          DU[i] = TSymbol.StdUnitValue(input.Dose, DU[i]);
      mwp.Drug.DoseUnits = new List<double>(DU);
      mwp.Drug.TimeUnits = new List<double>(TU);

      // Read the target limits
      if (robj != null)
      {
        robj.Min.UnitValue = txtVmin.Value.Convert<double>(0.0);
        robj.Max.UnitValue = txtVmax.Value.Convert<double>(0.0);
        robj.Ave.UnitValue = txtVave.Value.Convert<double>(0.0);
        robj.Tint.Value = txtFTint.Value.Convert<double>(0.0);
      }
    }

    // Apply the exact regimen as new input
    void ApplyExactRegimen()
    {
      if (reg == null)
        return;

      // Actually change the injector settings
      Boolean NewMode = (txtMode.Text == "Replace");
      Double NewTnul = txtTnul.Value.Convert<Double>(0.0);
      reg.UpdateModel(false, NewMode, NewTnul);

      // Run a simulation
      pman.DoComm("Simulate");
    }

    // Apply the user regimen as new input
    void ApplyUserRegimen()
    {
      if (reg == null || reg.User == null)
        return;

      // First sync with the GUI
      ReadReg();

      // Actually change the injector settings
      Boolean NewMode = (txtMode.Text == "Replace");
      Boolean NewOpt = chxOptimized.Checked;
      // A default of -1 acts as a "no start time" marker passed to CalcTins, which may adjust it.
      // Replace mode, or an event returned by CalcTins, rules out optimization, and the checkbox
      // is cleared to match.
      Double NewTnul = txtTnul.Value.Convert<Double>(-1.0);
      Boolean CalcEv = reg.CalcTins(ref NewTnul);
      if (NewMode || CalcEv)
        NewOpt = chxOptimized.Checked = false;

      // Apply
      reg.User.UpdateModel(true, NewMode, NewTnul);

      // Optimize
      if (NewOpt)
        new Analyzer(reg).Optimize(mwp.Drug.DoseUnits.ToArray(), 0);

      // Run a simulation
      pman.DoComm("Simulate");
    }

    // Function to show and hide series
    void ShowHideSeries(ShapeCheckBox chx, Int32 series)
    {
      // Show/hide
      chtLine.SeriesCollection[series].Format.Line.Visible = chx.Checked;
      // Line series 6..8 (Min, Max, Ave) map to bar series 2..4. The bar chart is not touched in
      // single mode.
      if (series > 5 && !chxSingle.Checked)
        chtBar.SeriesCollection[series - 4].Format.Line.Visible = chx.Checked;

      // Update sim
      if (reg != null)
      {
        // Only regimen series (0..5) need a new simulation when they are switched on. The limit
        // lines 6..8 need no simulation data.
        if (series < 6 && chx.Checked)
          SimReg(reg);
      }
    }

    // Update the chart scaling
    void UpdateChartScaling()
    {
      // We cannot ensure a good match between the EV (bar) and the SS (line) chart scaling
      // because auto scaling was set earlier and is now fixed.
      // Therefore, we temporarily enable auto-scaling again to find the larger of the two scales.
      // Set them both equal so that they are scaled identically.
      chtBar.Axes[AxisType.Value].MaximumScaleIsAuto = true;
      chtLine.Axes[AxisType.Value].MaximumScaleIsAuto = true;
      // The scale type is reset to linear before the log option is applied, so that clearing the
      // log box takes effect.
      chtBar.Axes[AxisType.Value].ScaleType = chtLine.Axes[AxisType.Value].ScaleType = ScaleType.Linear;
      if (chxLog.Checked)
        chtBar.Axes[AxisType.Value].ScaleType = chtLine.Axes[AxisType.Value].ScaleType = ScaleType.Logarithmic;

      Double BarMax = chtBar.Axes[AxisType.Value].MaximumScale;
      Double LineMax = chtLine.Axes[AxisType.Value].MaximumScale;
      if (BarMax > LineMax)
      {
        // Find the extrema
        chtLine.Axes[AxisType.Value].MaximumScaleIsAuto = false;
        chtLine.Axes[AxisType.Value].MaximumScale = BarMax;
      }
      else
      {
        chtBar.Axes[AxisType.Value].MaximumScaleIsAuto = false;
        chtBar.Axes[AxisType.Value].MaximumScale = LineMax;
      }
    }

    // Copy a specific regimen to the User regimen
    void CopyRegimen(Int32 idx)
    {
      // Copy data
      IRange Prof = wsMain.Range["Regimen"];
      // Practical regimens are not computed in single mode, so only Exact (idx 1) can be copied.
      // The loop copies the 11 profile rows from column 2·idx into the User column.
      if (chxSingle.Checked && idx > 1)
        return;
      for (Int32 i = 0; i < 11; i++)
        Prof.Offset(i, 0).Value = Prof.Offset(i, 2 * idx).Value;

      // Update the user profile
      UpdateRegimen();
    }

    // Update the regimen only for user changes
    void UpdateRegimen()
    {
      if (reg == null || reg.User == null)
        return;

      // Start timer
      Tick(true);

      // Copy the data to the model
      ReadReg();

      // Apply various settings
      ApplyRegSettings();

      // Calculate a new regimen
      if (!chxSingle.Checked)
      {
        // CalcNdos is used only to test whether more doses are needed. The cell turns yellow if
        // the computed count exceeds the user's count, and the user's value is then put back, so
        // the displayed Ndos is never changed here.
        Int32 origNdos = reg.User.Ndos;
        try
        {
          reg.User.CalcNdos();
        }
        catch (Exception e)
        {
          pman.DoStatus("ERROR: " + e.Message);
        }
        // Give visual feeback about the recalculated Ndos
        txtNdos.Interior.Color = green;
        if (origNdos < reg.User.Ndos)
          txtNdos.Interior.Color = Colors.Yellow;
        // Revert to original Ndos value
        reg.User.Ndos = origNdos;
      }

      // Calculate the profile
      reg.User.CalcProf(mwp.Drug.Ttop, mwp.Drug.Tdal);

      // Stop timer
      Tick(false);

      // Update the display
      DisplayReg(reg);
      SimReg(reg);
    }

    // Calculate the regimen after a general update (apply, opend from Demo)
    private void CalcRegimens()
    {
      // Start timer
      Tick(true);

      // From the controls, retrieve the regimen
      reg = new Regimen(model, input, myvar);

      // Add event handler to the regimen
      reg.Alive += Activity;

      // Copy the limits
      reg.VTmin = robj.Min.Value;
      reg.VTmax = robj.Max.Value;
      reg.VTave = robj.Ave.Value;
      reg.FTint = robj.Tint.Value;
      reg.LTarget = mwp.Drug.LTarget;
      reg.MTarget = mwp.Drug.MTarget;
      reg.pSS = mwp.Drug.pSS;
      reg.Tdur = mwp.Drug.Tdur;

      // Apply various settings
      ApplyRegSettings();

      // Calculate the exact dosage regimen
      if (!reg.CalcReg())
      {
        // Stopping everything because some calculations need the exact regimen
        pman.DoStatus("ERROR: " + reg.Status);
        Tick(false);
        return;
      }

      // Calculate the exact regimen profile
      if (!reg.CalcProf(mwp.Drug.Ttop, mwp.Drug.Tdal))
      {
        pman.DoStatus("ERROR: " + reg.Status);
        Tick(false);
        return;
      }

      // Calculate the practical regimen profile
      if (!chxSingle.Checked)
      {
        Double[] DU = null;
        if (mwp.Drug.DoseUnits != null)
          DU = mwp.Drug.DoseUnits.ToArray();
        Double[] TU = null;
        if (mwp.Drug.TimeUnits != null)
          TU = mwp.Drug.TimeUnits.ToArray();
        // Practical regimens are computed only when at least one dose unit is defined. Otherwise
        // reg.Practical is left for DisplayReg to blank.
        if (DU != null && DU.Length > 0)
          if (!reg.CalcPrac(DU, TU, mwp.Drug.Ttop, mwp.Drug.Tdal))
          {
            pman.DoStatus("ERROR: " + reg.Status);
            Tick(false);
            return;
          }
      }

      // Copy the exact regimen as starting point for the custom regimen
      reg.User = new Regimen(reg);

      // Stop timer
      Tick(false);

      // Update the display
      DisplayReg(reg);
      SimReg(reg);
    }

    // Event caught from regimen function; manage GUI activity
    void Activity()
    {
      ticks++;
      // Progress is pulsed on the 1st, 51st, 101st... callback. Tick resets the count at each
      // start and stop.
      if (ticks % 50 == 1)
        pman.DoProgress(-1);
    }

    // Apply settings from GUI to the regimen
    void ApplyRegSettings()
    {
      // All regimens
      ApplyRegSettings(reg);
      ApplyRegSettings(reg.User);

      // Practical regimens only
      if (reg.Practical != null)
      {
        ApplyRegSettings(reg.Practical[0]);
        ApplyRegSettings(reg.Practical[1]);
        ApplyRegSettings(reg.Practical[2]);
        ApplyRegSettings(reg.Practical[3]);
      }
    }

    // Apply the (hidden) options to a regimen
    void ApplyRegSettings(Regimen reg)
    {
      if (reg != null)
      {
        reg.TimeOut = mwp.Drug.TimeOut;
        reg.TintMax = mwp.Drug.TintMax;
        reg.Eps = mwp.Drug.Eps;
        reg.Nmax = mwp.Drug.Nmax;
        reg.Omax = mwp.Drug.Omax;
        reg.ITmax = mwp.Drug.ITmax;
        reg.ForceDifferential = chxForced.Checked;
      }
    }

    // Update the display according to the settings
    void UpdateGUI()
    {
      // Buttons
      butExact.Visible = (reg.Algo == "DIF" && !chxSingle.Checked);

      // Identify where on the header the algorithm taken up
      txtTarget.Value = Enum.GetName(typeof(EMTarget), reg.MTarget);
      txtAlgo.Value = reg.Algo;
      txtSpeed.Value = timer.ElapsedMilliseconds;

      // Turn off target-specific bold
      txtVmax.Font.Bold = txtMax.Offset(0, 2).Font.Bold = false;
      txtVmin.Font.Bold = txtMin.Offset(0, 2).Font.Bold = false;
      txtVave.Font.Bold = txtAve.Offset(0, 2).Font.Bold = false;
      txtFTint.Font.Bold = txtTint.Offset(0, 2).Font.Bold = false;

      // Identify bold target cells
      Boolean UseMax = false, UseMin = false, UseFTint = false, UseAve = false;
      // Bold marks the quantities that the chosen target method uses as its limits.
      switch (reg.MTarget)
      {
        case EMTarget.MIN_MAX: UseMin = UseMax = true; break;
        case EMTarget.AVE_MAX: UseAve = UseMax = true; break;
        case EMTarget.AVE_MIN: UseAve = UseMin = true; break;
        case EMTarget.AVE_INT: UseAve = UseFTint = true; break;
        case EMTarget.AVE: UseAve = true; break;
        case EMTarget.AVE_AUTO:
          switch (reg.STarget)
          {
            case EMTarget.AVE_MIN: UseAve = UseMin = true; break;
            case EMTarget.AVE_MAX: UseAve = UseMax = true; break;
          }
          break;
      }
      txtVmax.Font.Bold = UseMax;
      txtVmin.Font.Bold = UseMin;
      txtVave.Font.Bold = UseAve;
      txtFTint.Font.Bold = txtTint.Offset(0, 2).Font.Bold = UseFTint;

      // Also match the bold cells to the steady state option
      if (!chxTmax.Checked && chxSS.Checked) txtMax.Offset(0, 2).Font.Bold = UseMax;
      if (!chxTmin.Checked && chxSS.Checked) txtMin.Offset(0, 2).Font.Bold = UseMin;
      // Use bold for the average on any target in the single case and SS
      if (chxSingle.Checked || chxSS.Checked) txtAve.Offset(0, 2).Font.Bold = UseAve;

      // Hide single checkbox for non-infusions
      chxSingle.Visible = (reg.Input is TInfusion);
      if (!chxSingle.Visible)
        chxSingle.Checked = false;

      // Automatically select average for the single case
      if (chxSingle.Checked)
      {
        chxAve.Checked = true;
        chtBar.SeriesCollection[4].Format.Line.Visible = true;
        chtLine.SeriesCollection[8].Format.Line.Visible = true;
      }

      // Multiple vs single case
      if (!chxSingle.Checked)
      {
        txtDose.Offset(0, -2).Value = "Load";
        txtDose.Offset(0, -2).Value = "Dose";
        txtTint.Offset(0, -2).Value = "Tint";
        txtNdos.Offset(0, -2).Value = "Ndos";
        txtMax.Offset(0, -2).Value = !chxTmax.Checked ? "Max" : "Peak";
        txtMin.Offset(0, -2).Value = !chxTmin.Checked ? "Min" : "Trough";
        txtTmax.Offset(0, -2).Value = !chxTmax.Checked ? "Tmax" : "Tpeak";
        txtTmin.Offset(0, -2).Value = !chxTmin.Checked ? "Tmin" : "Ttrough";
        txtAve.Offset(0, -2).Value = "Ave";
        txtpSS.Offset(0, -2).Value = "pSS";
        txtNdos.Locked = false;
        chxTmax.Visible = true;
        chxTmin.Visible = true;
        chxSS.Visible = true;
      }
      else
      {
        txtDose.Offset(0, -2).Value = "Load";
        txtDose.Offset(0, -2).Value = "Rate";
        txtTint.Offset(0, -2).Value = "Tinf";
        txtNdos.Offset(0, -2).Value = "";
        txtMax.Offset(0, -2).Value = "Max";
        txtMin.Offset(0, -2).Value = "";
        txtTmax.Offset(0, -2).Value = "Tmax";
        txtTmin.Offset(0, -2).Value = "";
        txtAve.Offset(0, -2).Value = "MaxSS";
        txtpSS.Offset(0, -2).Value = "pSS";
        txtNdos.Locked = true;
        txtNdos.Interior.Color = blue; // background color
        chxTmax.Visible = false;
        chxTmax.Checked = false;
        chxTmin.Visible = false;
        chxTmin.Checked = false;
        chxSS.Visible = false;
        chxSS.Checked = false;
      }

      // Single option only if the input is an infusion, else gray out and deactivate
      if (chxSingle.Visible)
        chxSingle.Cell.Offset(0, 1).Font.Color = Colors.Black;
      else
        chxSingle.Cell.Offset(0, 1).Font.Color = chxSingle.Cell.Offset(0, 1).Interior.Color;

      // Option Single
      if (chxSingle.Checked)
        chxSingle.Cell.Offset(1, -3).Font.Color = Colors.Black;
      else
        chxSingle.Cell.Offset(1, -3).Font.Color = chxSingle.Cell.Offset(1, -3).Interior.Color;

      // Option Forced
      if (chxForced.Checked)
        chxForced.Cell.Offset(0, -3).Font.Color = Colors.Black;
      else
        chxForced.Cell.Offset(0, -3).Font.Color = chxForced.Cell.Offset(1, -3).Interior.Color;

      // Option Optimized
      chxOptimized.Visible = txtMode.Text != "Replace";
      if (!chxOptimized.Visible)
        chxOptimized.Checked = false;
      if (chxOptimized.Visible)
        chxOptimized.Cell.Offset(0, 1).Font.Color = Colors.Black;
      else
        chxOptimized.Cell.Offset(0, 1).Font.Color = chxOptimized.Cell.Offset(1, -3).Interior.Color;
      if (chxOptimized.Checked)
        chxOptimized.Cell.Offset(0, -3).Font.Color = Colors.Black;
      else
        chxOptimized.Cell.Offset(0, -3).Font.Color = chxOptimized.Cell.Offset(1, -3).Interior.Color;

      // Toggle the marker for Tmax and Tmin
      chtLine.SeriesCollection[9].MarkerStyle = MarkerStyle.None;
      chtLine.SeriesCollection[10].MarkerStyle = MarkerStyle.None;
      // The dash markers for peak and trough appear only on the non-steady-state profile.
      if (chxTmax.Checked && !chxSS.Checked)
        chtLine.SeriesCollection[9].MarkerStyle = MarkerStyle.Dash;
      if (chxTmin.Checked && !chxSS.Checked)
        chtLine.SeriesCollection[10].MarkerStyle = MarkerStyle.Dash;
    }

    // Copy the regimen form the GUI to the user defined calculated regimen
    void ReadReg()
    {
      if (reg == null || reg.User == null)
        return;
      reg.User.UnitLoad = txtLoad.Value.Convert<double>(0.0);
      reg.User.UnitDose = txtDose.Value.Convert<double>(0.0);
      reg.User.Tint = txtTint.Value.Convert<double>(0.0);
      if (!chxSingle.Checked)
        reg.User.Ndos = (Int32)txtNdos.Value.Convert<double>(0.0);
      else
      {
        // In the single case we need to calculate the dose ourself
        // Note that currently only one infusion is supported, so its using the first input only
        reg.User.Tdur = reg.User.Tint;
        reg.User.UnitDose *= reg.User.Tdur;
        reg.User.Ndos = 1;
      }
    }

    // Update the values corresponding to the exact and user defined regimens
    void DisplayReg(Regimen Reg)
    {
      if (reg == null)
        return;

      // Update target options
      UpdateGUI();

      // Custom regimen values
      DisplayReg(reg.User, 0);

      // Calculated values
      DisplayReg(reg, 1);

      // Practical calculated values
      if (reg.Practical != null)
      {
        DisplayReg(reg.Practical[0], 2);
        DisplayReg(reg.Practical[1], 3);
        DisplayReg(reg.Practical[2], 4);
        DisplayReg(reg.Practical[3], 5);
      }
      else
        for (int i = 2; i < 6; i++)
          DisplayReg(null, i);
    }

    // Display the regimen values
    void DisplayReg(Regimen reg, Int32 idx)
    {
      // Zero case
      if (reg == null)
      {
        // Clears column 2·idx over the 11 rows starting at txtLoad. Each regimen's column is two
        // apart from the next, the same layout CopyRegimen relies on.
        txtLoad.Range[0, 2 * idx, 10, 2 * idx].Value = null;
        return;
      }

      // General
      txtLoad.Offset(0, 2 * idx).Value = reg.UnitLoad;
      txtTint.Offset(0, 2 * idx).Value = reg.Tint;
      // The single-mode Dose column shows a rate, UnitDose / Tint. This is the inverse of the
      // product formed in ReadReg.
      txtDose.Offset(0, 2 * idx).Value = !chxSingle.Checked ? reg.UnitDose : reg.UnitDose / reg.Tint;

      // Ndos
      txtNdos.Offset(0, 2 * idx).Value = !chxSingle.Checked ? reg.Ndos : (Int32?)null;

      // Profile
      Profile P = chxSS.Checked ? reg.ProfileS : reg.ProfileN;
      if (!chxSingle.Checked)
      {
        txtMax.Offset(0, 2 * idx).Value = !chxTmax.Checked ? P.UnitVmax : P.UnitVtop;
        txtMin.Offset(0, 2 * idx).Value = !chxTmin.Checked ? P.UnitVmin : P.UnitVdap;
        txtTmax.Offset(0, 2 * idx).Value = !chxTmax.Checked ? P.Tmax : P.Ttop;
        txtTmin.Offset(0, 2 * idx).Value = !chxTmin.Checked ? P.Tmin : P.Tdal;
        txtAve.Offset(0, 2 * idx).Value = P.UnitVave;
        txtpSS.Offset(0, 2 * idx).Value = P.pSS;
      }
      else
      {
        // In single mode the Max row shows the N-dose maximum and the Ave row shows the
        // steady-state maximum (MaxSS).
        txtMax.Offset(0, 2 * idx).Value = reg.ProfileN.Vmax;
        txtMin.Offset(0, 2 * idx).Value = null; // Otherwise its the same as Vmax
        txtTmax.Offset(0, 2 * idx).Value = reg.ProfileS.Tmax;
        txtTmin.Offset(0, 2 * idx).Value = null; // There is no Tmin
        txtAve.Offset(0, 2 * idx).Value = reg.ProfileS.Vmax; // Otherwise its in the wrong location
        txtpSS.Offset(0, 2 * idx).Value = reg.ProfileN.pSS; // For comparison
      }
    }

    // Simulate the selected regimens
    void SimReg(Regimen reg)
    {
      // No regimen
      if (reg == null)
        return;

      // Clear data
      Int32 used = wsLine.UsedRange.RowCount;
      // Clears every used row before new output is written, so a shorter run leaves no stale
      // points behind.
      this.Output.Range[0, 0, used, 16].ClearContents();

      // Simulation endtime
      Double tend = GetMaxSimEndTime(reg);

      // Perform simulations
      if (chxUser.Checked)
        SimReg(reg.User, 0, tend);
      if (chxExact.Checked)
        SimReg(reg, 1, tend);
      if (reg.Practical != null)
      {
        if (chxP1.Checked)
          SimReg(reg.Practical[0], 2, tend);
        if (chxP2.Checked)
          SimReg(reg.Practical[1], 3, tend);
        if (chxP3.Checked)
          SimReg(reg.Practical[2], 4, tend);
        if (chxP4.Checked)
          SimReg(reg.Practical[3], 5, tend);
      }
    }

    // Simulate a single regimens
    void SimReg(Regimen reg, Int32 idx, Double tend)
    {
      // No regimen
      if (reg == null)
        return;

      // Update the simulator with the final settings
      simreg = reg;
      reg.UpdateInput();

      // Set the simulation mode
      Preset PresetBak = reg.Model.Simulator.Settings.Preset;
      reg.Model.Simulator.Settings.Preset = Preset.Standard;
      reg.Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;
      if(chxSingle.Checked)
        reg.Model.Simulator.Settings.Preset.DetectPeak = PeakDetect.None;

      // Set the simulation time
      reg.Model.Simulator.Settings.Xend = tend;
      // Each simulation produces 500 output steps across 0..tend.
      reg.Model.Simulator.Settings.Xres = 500;
      reg.Model.Simulator.ClearEvents(true);

      // Set the output event(s)
      reg.Model.Simulator.OutputEvent += SimOutput;

      // Expand model events
      reg.Model.ExpandEvents();

      // Simulate
      Ndat = 0;
      // Each regimen owns three Output columns: time at idx*3 and value at idx*3+1. The User
      // regimen (idx 0) writes columns 0 and 1, Practical[3] (idx 5) writes columns 15 and 16,
      // which is why SimReg clears 17 columns.
      Offset = idx * 3;
      perc = 0;
      try
      {
        reg.Model.Simulator.Run(SimMode.Standard);
      }
      finally
      {
        // Restore the original preset
        reg.Model.Simulator.Settings.Preset = PresetBak;

        // Update the chart source data
        ISeries series = chtLine.SeriesCollection[idx];
        if (Ndat == 0) Ndat = 1; // So we don't break the formula when Ndat=0
        // Ndat was raised to at least 1 just above, so the range spans rows 0..Ndat-1; with zero
        // samples it still names one row and keeps the series formula valid.
        series.XValues = Output.Range[0, Offset, (Int32)Ndat - 1, Offset];
        series.Values = Output.Range[0, Offset + 1, (Int32)Ndat - 1, Offset + 1];
        chtLine.Axes[AxisType.Category].MaximumScale = (tend);
        chtLine.Axes[AxisType.Category].MinimumScale = 0;
      }
    }

    // Receive simulation output
    void SimOutput(Int64 index, OutType outtype, ref Boolean abort)
    {
      // Output
      Ndat = index + 1;
      // The SimOutput callback has no regimen argument, so it reads the one stored in simreg. That
      // field must be set before Run and must not change during a simulation.
      Output.Offset((Int32)index, this.Offset).Value = simreg.Model.Sys.Tsim.Value;
      Output.Offset((Int32)index, this.Offset + 1).Value = simreg.MyVar.UnitValue;

      // Update progress bar
      Int32 perc = (Int32)(simreg.Model.Sys.Tsim.Value / simreg.Model.Sys.Tend.Value * 100);
      if (perc != this.perc)
      {
        pman.DoProgress(perc);
        this.perc = perc;
      }
    }

    // Get the maximum simulation end time
    Double GetMaxSimEndTime(Regimen reg)
    {
      // Get the required end times
      Double[] tend = new Double[6];
      if (chxUser.Checked && reg.User != null)
        tend[0] = GetSimEndTime(reg.User);
      if (chxExact.Checked)
        tend[1] = GetSimEndTime(reg);
      if (reg.Practical != null)
      {
        if (chxP1.Checked)
          tend[2] = GetSimEndTime(reg.Practical[0]);
        if (chxP2.Checked)
          tend[3] = GetSimEndTime(reg.Practical[1]);
        if (chxP3.Checked)
          tend[4] = GetSimEndTime(reg.Practical[2]);
        if (chxP4.Checked)
          tend[5] = GetSimEndTime(reg.Practical[3]);
      }

      // Simulation endtime
      return tend.Max();
    }

    // Return the simulation end time
    Double GetSimEndTime(Regimen reg)
    {
      if(!chxSingle.Checked)
        return (reg.Ndos + 1) * reg.Tint;
      else
        // return input infusion time plus 50% infusion time (so we can see what happens after infusion stops)
        return reg.Tdur * 1.5; 
    }

    // Timer simulation function
    private Int64 Tick(Boolean start)
    {
      // Returns the elapsed time before the restart or stop. UpdateGUI shows the elapsed time read
      // from timer.
      this.ticks = 0;
      Int64 ret = timer.ElapsedMilliseconds;
      if (start)
      {
        timer.Restart();
        return ret;
      }
      timer.Stop();
      return ret;
    }
  }
}
