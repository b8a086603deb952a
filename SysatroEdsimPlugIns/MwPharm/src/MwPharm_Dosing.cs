using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Sysatro.Edsim.DosLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.PatLib;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.PolExp;
using Profile = Sysatro.Edsim.DosLib.Profile;

namespace Sysatro.Edsim.PlugIns
{
  public partial class MwPharm : PlugInGear
  {
    #region Workbook_Edit

    private bool WriteDoseSettings(bool newinput = false)
    {
      if (!AnalyzeModel(newinput)) return false;

      txtDrug.Value = mwp.Drug.Name == null ? null : mwp.Drug.Name.ToUpper();
      txtInput.Value = mwp.Drug.Roa;
      txtRef.Value = mwp.Drug.Ref;
      txtVar.Value = ((TTool)robj).M.FullName;

      txtTdur.Value = mwp.Drug.Tdur;
      txtTinf.Value = mwp.Drug.Tinf;

      txtLTarget.Value = Enum.GetName(typeof(ELTarget), mwp.Drug.LTarget);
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

      txtVmin.Value = robj.Min.UnitValue;
      txtVmax.Value = robj.Max.UnitValue;
      txtVave.Value = robj.Ave.UnitValue;
      txtFTint.Value = robj.Tint.Value;
      
      txtSimScaleX.Value = mwp.Drug.ScaleX;
      txtSimScaleY.Value = mwp.Drug.ScaleY;

      chxSingle.Checked = (mwp.Drug.MTarget == EMTarget.AVE);

      // Make lists of doses and times and write them to the sheet
      List<double> du = new List<double>();
      List<double> tu = new List<double>();
      if (mwp.Drug.DoseUnits != null) du.AddRange(mwp.Drug.DoseUnits);
      if (mwp.Drug.TimeUnits != null) tu.AddRange(mwp.Drug.TimeUnits);
      // Dose units are stored in standard units and are converted to the input's display unit for
      // the sheet. ReadDoseSettings applies the reverse conversion when reading them back.
      if (input != null)
        for (int i = 0; i < du.Count; i++)
          du[i] = TSymbol.UsrUnitValue(input.Dose, du[i]);
      SpecialCells.WriteVector<double>(DoseUnits, du);
      SpecialCells.WriteVector<double>(TimeUnits, tu);
      
      // Unit labels sit 12 columns right of each value cell. Rate is shown per hour only in single
      // mode.
      if (input != null)
      {
        txtLoad.Offset(0, 12).Value = input.Dose.Unit.Name;
        if (!chxSingle.Checked)
          txtDose.Offset(0, 12).Value = input.Dose.Unit.Name;
        else
          txtDose.Offset(0, 12).Value = input.Dose.Unit.Name + "/h";
      }
      txtMin.Offset(0, 12).Value = ((TTool)robj).M.Unit.Name;
      txtMax.Offset(0, 12).Value = ((TTool)robj).M.Unit.Name;
      txtAve.Offset(0, 12).Value = ((TTool)robj).M.Unit.Name;

      SpecialCells.AddListbox(txtInput,
        model.Objects.Where(obj => obj.Value is TInput).Select(obj => obj.Value.Name).ToList(), "");
      SpecialCells.AddListbox(txtRef,
        model.Objects.Where(obj => obj.Value is TReference).Select(obj => obj.Value.Name).ToList(), "");

      txtChartTitle.TextFrame.Characters.Text = ((TTool)robj).M.FullName + " (" + ((TTool)robj).M.Unit.Name + ")";

      return true;
    }

    private void ReadDoseSettings()
    {
      mwp.Drug.Roa = txtInput.Text;
      mwp.Drug.Ref = txtRef.Text;
      mwp.Drug.Tdur = txtTdur.Value.Convert<double>(null, 0);
      mwp.Drug.Tinf = txtTinf.Value.Convert<double>(null, 0);

      mwp.Drug.LTarget = (ELTarget)Enum.Parse(typeof(ELTarget), txtLTarget.Text, true);
      // Enum.Parse throws if the MTarget cell is empty or holds no known name. That cell is left
      // unwritten when MTarget is AVE.
      if (!chxSingle.Checked)
        mwp.Drug.MTarget = (EMTarget)Enum.Parse(typeof(EMTarget), txtMTarget.Text, true);
      mwp.Drug.pSS = txtpSST.Value.Convert<double>(null, 0);

      mwp.Drug.Ttop = txtTtop.Value.Convert<double>(null, 0);
      mwp.Drug.Tdal = txtTdal.Value.Convert<double>(null, 0);
      mwp.Drug.EVTmax = chxEVTmax.Checked;

      mwp.Drug.TimeOut = (int)txtTimeOut.Value.Convert<double>(null, 0);
      mwp.Drug.TintMax = txtTintMax.Value.Convert<double>(null, 0);

      mwp.Drug.Eps = txtEps.Value.Convert<double>(null, 0);
      mwp.Drug.Nmax = (int)txtNmax.Value.Convert<double>(null, 0);
      mwp.Drug.Omax = (int)txtOmax.Value.Convert<double>(null, 0);
      mwp.Drug.ITmax = (int)txtITmax.Value.Convert<double>(null, 0);
      
      mwp.Drug.ScaleX = txtSimScaleX.Text;
      mwp.Drug.ScaleY = txtSimScaleY.Text;

      // The Single box overrides the parsed MTarget, so single mode always reads back as AVE.
      if (chxSingle.Checked)
        mwp.Drug.MTarget = EMTarget.AVE;

      // Read doses in a List
      List<double> du = new List<double>();
      List<double> tu = new List<double>();
      SpecialCells.ReadVector<double>(DoseUnits, du);
      SpecialCells.ReadVector<double>(TimeUnits, tu);
      if (input != null)
        for (int i = 0; i < du.Count; i++)
          du[i] = TSymbol.StdUnitValue(input.Dose, du[i]);
      mwp.Drug.DoseUnits = new List<double>(du);
      mwp.Drug.TimeUnits = new List<double>(tu);

      if (robj != null)
      {
        robj.Min.UnitValue = txtVmin.Value.Convert<double>(null, 0);
        robj.Max.UnitValue = txtVmax.Value.Convert<double>(null, 0);
        robj.Ave.UnitValue = txtVave.Value.Convert<double>(null, 0);
        robj.Tint.Value = txtFTint.Value.Convert<double>(null, 0);
      }
    }

    private void ShowHideSeries(ShapeCheckBox chx, int series)
    {
      chtLine.SeriesCollection[series].Format.Line.Visible = chx.Checked;
      // Line series above 5 have a bar counterpart four indices lower. Bars are not used in single
      // mode.
      if (series > 5 && !chxSingle.Checked)
        chtBar.SeriesCollection[series - 4].Format.Line.Visible = chx.Checked;
      // Series 0 to 5 are regimen curves. Ticking one re-runs the simulation, because SimReg only
      // charts ticked regimens.
      if (reg != null && series < 6 && chx.Checked)
        SimReg(reg);
    }

    private void UpdateChartScaling()
    {
      chtBar.Axes[SpreadsheetGear.Charts.AxisType.Value].MaximumScaleIsAuto = true;
      chtLine.Axes[SpreadsheetGear.Charts.AxisType.Value].MaximumScaleIsAuto = true;

      chtBar.Axes[SpreadsheetGear.Charts.AxisType.Value].ScaleType =
        chtLine.Axes[SpreadsheetGear.Charts.AxisType.Value].ScaleType = SpreadsheetGear.Charts.ScaleType.Linear;
      if (chxLog.Checked)
        chtBar.Axes[SpreadsheetGear.Charts.AxisType.Value].ScaleType =
          chtLine.Axes[SpreadsheetGear.Charts.AxisType.Value].ScaleType = SpreadsheetGear.Charts.ScaleType.Logarithmic;

      double max1 = chtBar.Axes[SpreadsheetGear.Charts.AxisType.Value].MaximumScale;
      double max2 = chtLine.Axes[SpreadsheetGear.Charts.AxisType.Value].MaximumScale;

      // Both charts are given the larger of the two automatic maxima so bar and line values can be
      // compared on one scale. This only works because auto scaling was turned on again above.
      if (max1 > max2)
      {
        chtLine.Axes[SpreadsheetGear.Charts.AxisType.Value].MaximumScaleIsAuto = false;
        chtLine.Axes[SpreadsheetGear.Charts.AxisType.Value].MaximumScale = max1;
      }
      else
      {
        chtBar.Axes[SpreadsheetGear.Charts.AxisType.Value].MaximumScaleIsAuto = false;
        chtBar.Axes[SpreadsheetGear.Charts.AxisType.Value].MaximumScale = max2;
      }
    }

    private void CopyRegimen(int r)
    {
      SpreadsheetGear.IRange FirstCell = wsDosing.Range["Regimen"];
      // Single mode has no practical regimens, so only columns 0 and 2 (user and exact) can be
      // copied. Practical columns 4 and up are ignored.
      if (chxSingle.Checked && r > 1) return;
      // Each regimen fills 10 rows in every second column, so regimen r sits 2*r columns right of
      // the user regimen at column 0.
      for (int y = 0; y < 10; y++)
        FirstCell.Offset(y, 0).Value = FirstCell.Offset(y, 2 * r).Value;
      UpdateRegimen();
    }

    #endregion

    #region Calculation

    private void UpdateRegimen()
    {
      // Avoid problems when reg is not yet created yet
      if (reg == null || reg.User == null) return;

      Tick(true);
      // It's necessary to manually read the cells and apply all settings.
      // Otherwise you will see the last calculated values or the default
      // values on the screen.
      
      ReadReg();

      ApplyRegSettings();

      if (!chxSingle.Checked)
      {
        // Is Ndos an odd value when calculated, either manually or automatically?
        int oddndos1 = reg.User.Ndos;
        // CalcNdos replaces Ndos with its computed value. The user's entry is saved beforehand so
        // it can be compared and then restored.
        try { reg.User.CalcNdos(); }
        catch (Exception e) { pman.DoStatus("ERROR: " + e.Message); }

        // Format the report cells accordingly
        txtNdos.Style = wbPlugin.Styles["mwpInput"];
        // A computed Ndos larger than the user's entry flags the Ndos cell with the highlight
        // style. The user's value is kept either way.
        if (oddndos1 < reg.User.Ndos) // Is Ndos an odd value when calculated?
          txtNdos.Style = wbPlugin.Styles["mwpHighlight"];
        // Stick to the user value
        reg.User.Ndos = oddndos1;
      }

      // Recalculate profiles of the user regimen
      reg.User.CalcProf(mwp.Drug.Ttop, mwp.Drug.Tdal);

      Tick(false);

      DisplayReg(reg);

      // Always simulate the user regimen, default regimens are simulated on user action
      SimReg(reg);
    }

    private void CalcRegimens()
    {
      Tick(true);

      reg = new Regimen(model, input, myvar);
      reg.Alive += Activity;

      reg.VTmin = robj.Min.Value;
      reg.VTmax = robj.Max.Value;
      reg.VTave = robj.Ave.Value;
      reg.FTint = robj.Tint.Value;

      reg.LTarget = mwp.Drug.LTarget;
      reg.MTarget = mwp.Drug.MTarget;
      reg.pSS = mwp.Drug.pSS;
      reg.Tdur = mwp.Drug.Tdur; // dose infusion duration

      ApplyRegSettings();

      if (!reg.CalcReg())
      {
        pman.DoStatus("ERROR: " + reg.Status);
        Tick(false);
        return;
      }

      if (!reg.CalcProf(mwp.Drug.Ttop, mwp.Drug.Tdal))
      {
        pman.DoStatus("ERROR: " + reg.Status);
        Tick(false);
        return;
      }

      // Calculate practical regimens (not needed when only one regimen is possible mathematically)
      if (!chxSingle.Checked)
      {
        txtNdos.Style = wbPlugin.Styles["mwpInput"];
        // When the DLL parameter is not an embedded resource,
        // the doseUnits may be null and the DoseUnits range is empty.
        double[] doseUnits = null;
        if (mwp.Drug.DoseUnits != null) doseUnits = mwp.Drug.DoseUnits.ToArray();
        double[] timeUnits = null;
        if (mwp.Drug.TimeUnits != null) timeUnits = mwp.Drug.TimeUnits.ToArray();
        // Practical regimens are only computed when at least one dose unit exists. Otherwise
        // Practical may stay null, which the display and simulation code both allow.
        if (doseUnits != null && doseUnits.Length > 0 && !reg.CalcPrac(doseUnits, timeUnits, mwp.Drug.Ttop, mwp.Drug.Tdal))
        {
          pman.DoStatus("ERROR: " + reg.Status);
          Tick(false);
          return;
        }
      }

      // Create and initialize UserRegimen always from the default Regimen (reg)
      reg.User = new Regimen(reg);

      // Do not read from the sheet if regimens are recalculated on save
      if (!resetUserRegimen) { ReadReg(); reg.User.CalcProf(mwp.Drug.Ttop, mwp.Drug.Tdal); }
      // The reset flag holds for one calculation only.
      resetUserRegimen = false;

      Tick(false);

      DisplayReg(reg);

      SimReg(reg);
    }

    private void Activity()
    {
      ticks++;
      // Progress is pulsed on the 1st, 51st, 101st... activity callback to limit UI updates.
      if (ticks % 50 == 1) pman.DoProgress(-1);
    }

    private void ApplyRegSettings()
    {
      ApplyRegSettings(reg);
      if (reg.User != null) ApplyRegSettings(reg.User);
      if (reg.Practical != null)
      {
        // Exactly four practical regimens are expected whenever Practical is not null.
        ApplyRegSettings(reg.Practical[0]);
        ApplyRegSettings(reg.Practical[1]);
        ApplyRegSettings(reg.Practical[2]);
        ApplyRegSettings(reg.Practical[3]);
      }
    }

    private void ApplyRegSettings(Regimen reg)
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

    #endregion

    #region GUI

    private void UpdateGUI()
    {
      // Update single dosing regimen target values
      txtTarget.Value = Enum.GetName(typeof(EMTarget), reg.MTarget);
      txtAlgo.Value = reg.Algo;

      txtSpeed.Value = timer.ElapsedMilliseconds;

      // Format all cells that don't contain target values
      txtVmax.Font.Bold = txtMax.Offset(0, 2).Font.Bold = false;
      txtVmin.Font.Bold = txtMin.Offset(0, 2).Font.Bold = false;
      txtVave.Font.Bold = txtAve.Offset(0, 2).Font.Bold = false;
      txtFTint.Font.Bold = txtTint.Offset(0, 2).Font.Bold = false;

      // Format and highlight targeted values
      bool b1 = false, b2 = false, b3 = false, b4 = false;
      switch (reg.MTarget)
      {
        // b1 to b4 mark which of Vmax, Vmin, Vave and Tint are targets and are shown bold. For
        // AUTO, the target actually chosen (STarget) decides.
        case EMTarget.MIN_MAX: b2 = b1 = true; break;
        case EMTarget.AVE_MAX: b3 = b1 = true; break;
        case EMTarget.AVE_MIN: b3 = b2 = true; break;
        case EMTarget.AVE_INT: b3 = b4 = true; break;
        case EMTarget.AVE: b3 = true; break;
        case EMTarget.AVE_AUTO:
          switch (reg.STarget)
          {
            case EMTarget.AVE_MAX: b3 = b1 = true; break;
            case EMTarget.AVE_MIN: b3 = b2 = true; break;
          }
          break;
      }
      txtVmax.Font.Bold = b1;
      txtVmin.Font.Bold = b2;
      txtVave.Font.Bold = b3;
      txtFTint.Font.Bold = txtTint.Offset(0, 2).Font.Bold = b4;

      // Steady-state values are marked only when the plain Max/Min columns are shown, not
      // Peak/Trough.
      if (!chxTmax.Checked && chxSS.Checked) // colour peaks in steady state
        txtMax.Offset(0, 2).Font.Bold = b1;

      if (!chxTmin.Checked && chxSS.Checked) // colour troughs in steady state
        txtMin.Offset(0, 2).Font.Bold = b2;

      if (chxSingle.Checked || chxSS.Checked) // colour averages in steady state
        txtAve.Offset(0, 2).Font.Bold = b3;

      // Single dosing is only offered for infusion inputs. For any other input it is forced off.
      chxSingle.Visible = (reg.Input is TInfusion);

      if (!chxSingle.Visible)
        chxSingle.Checked = false; // Prevents a single dosing regimen
      if (chxSingle.Checked)
      {
        chxAve.Checked = true; // Display target average for single doseses as well
        chtBar.SeriesCollection[4].Format.Line.Visible = true;
        chtLine.SeriesCollection[8].Format.Line.Visible = true;
      }

      if (!chxSingle.Checked)
      {
        txtLoad.Offset(0, -2).Value = "Load";
        txtDose.Offset(0, -2).Value = "Dose";
        txtTint.Offset(0, -2).Value = "Tint";
        txtNdos.Offset(0, -2).Value = "Ndos";
        txtMax.Offset(0, -2).Value = (!chxTmax.Checked) ? "Max" : "Peak";
        txtMin.Offset(0, -2).Value = (!chxTmin.Checked) ? "Min" : "Trough";
        txtTmax.Offset(0, -2).Value = (!chxTmax.Checked) ? "Tmax" : "Tpeak";
        txtTmin.Offset(0, -2).Value = (!chxTmin.Checked) ? "Tmin" : "Ttrough";
        txtAve.Offset(0, -2).Value = "Ave";
        txtpSS.Offset(0, -2).Value = "pSS";

        txtNdos.Locked = false;

        chxTmax.Visible = true;
        chxTmin.Visible = true;
        chxSS.Visible = true;
      }
      else
      {
        txtLoad.Offset(0, -2).Value = "Load";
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
        txtNdos.Style = wbPlugin.Styles["mwpOutputHidden"];

        chxTmax.Visible = false;
        chxTmax.Checked = false;
        chxTmin.Visible = false;
        chxTmin.Checked = false;
        chxSS.Visible = false;
        chxSS.Checked = false;
      }

      // When hidden, the label text takes the background colour so it disappears.
      if (chxSingle.Visible)
        chxSingle.Cell.Offset(0, 1).Font.Color = wbPlugin.Styles["mwpNormal"].Font.Color;
      else
        chxSingle.Cell.Offset(0, 1).Font.Color = wbPlugin.Styles["mwpNormal"].Interior.Color;

      chtLine.SeriesCollection[9].MarkerStyle = SpreadsheetGear.Charts.MarkerStyle.Automatic;
      chtLine.SeriesCollection[10].MarkerStyle = SpreadsheetGear.Charts.MarkerStyle.Automatic;

      // Square markers show peak and trough points in the non-steady-state view.
      if (chxTmax.Checked && !chxSS.Checked)
        chtLine.SeriesCollection[9].MarkerStyle = SpreadsheetGear.Charts.MarkerStyle.Square;
      if (chxTmin.Checked && !chxSS.Checked)
        chtLine.SeriesCollection[10].MarkerStyle = SpreadsheetGear.Charts.MarkerStyle.Square;
    }

    private void ReadReg()
    {
      if (reg == null || reg.User == null) return;

      reg.User.UnitLoad = txtLoad.Value.Convert<double>(null, 0);
      reg.User.UnitDose = txtDose.Value.Convert<double>(null, 0);
      reg.User.Tint = txtTint.Value.Convert<double>(null, 0);

      if (!chxSingle.Checked)
        reg.User.Ndos = (int)txtNdos.Value.Convert<double>(null, 0);
      else
      {
        reg.User.Tdur = reg.User.Tint;
        // In single (continuous infusion) mode the Dose cell holds a rate per hour and the Tint
        // cell holds the infusion duration. The rate is turned into a total dose here: a rate of
        // 10 over Tint 8 gives UnitDose 80.
        reg.User.UnitDose *= reg.User.Tdur; // Unit dose in ratio per time unit!
        reg.User.Ndos = 1;
      }
    }

    private void DisplayReg(Regimen Reg)
    {
      // Just prevents application from crashing if reg is not initialized.
      // Controls should be disabled anyway.
      if (reg == null) return;

      UpdateGUI();

      // NB: Regimen 0 = User regimen
      DisplayReg(reg.User, 0);
      DisplayReg(reg, 1);
      if (reg.Practical != null)
      {
        DisplayReg(reg.Practical[0], 2);
        DisplayReg(reg.Practical[1], 3);
        DisplayReg(reg.Practical[2], 4);
        DisplayReg(reg.Practical[3], 5);
      }
      else
        for (int i = 2; i < 6; i++)
          DisplayReg((Regimen)null, i);
    }

    private void DisplayReg(Regimen reg, int idx)
    {
      // Nullfy the display if regimen is not calculated
      if (reg == null)
      {
        // Clears the 11 rows of this regimen's column, from the Load row downward.
        txtLoad.Range[0, 2 * idx, 10, 2 * idx].Value = null;
        return;
      }

      txtLoad.Offset(0, 2 * idx).Value = reg.UnitLoad;
      txtTint.Offset(0, 2 * idx).Value = reg.Tint;
      // This reverses ReadReg for single mode: the stored total dose is shown as a rate, so 80
      // over Tint 8 shows 10.
      txtDose.Offset(0, 2 * idx).Value =
        (!chxSingle.Checked) ? reg.UnitDose : reg.UnitDose / reg.Tint;
      txtNdos.Offset(0, 2 * idx).Value = (!chxSingle.Checked) ? (int?)reg.Ndos : null;

      Profile local = (!chxSS.Checked) ? reg.ProfileN : reg.ProfileS;

      if (!chxSingle.Checked)
      {
        // Display profile
        txtMax.Offset(0, 2 * idx).Value = (!chxTmax.Checked) ? local.UnitVmax : local.UnitVtop;
        txtMin.Offset(0, 2 * idx).Value = (!chxTmin.Checked) ? local.UnitVmin : local.UnitVdap;
        txtTmax.Offset(0, 2 * idx).Value = (!chxTmax.Checked) ? local.Tmax : local.Ttop;
        txtTmin.Offset(0, 2 * idx).Value = (!chxTmin.Checked) ? local.Tmin : local.Tdal;
        txtAve.Offset(0, 2 * idx).Value = local.UnitVave;
        txtpSS.Offset(0, 2 * idx).Value = local.pSS;
      }
      else
      {
        // Single dosing has no troughs
        txtMax.Offset(0, 2 * idx).Value = reg.ProfileN.Vmax; // Vmax of ProfileN, NOT ProfileS
        txtMin.Offset(0, 2 * idx).Value = null;
        txtTmax.Offset(0, 2 * idx).Value = reg.ProfileS.Tmax; // Tmax of ProfileS, NOT ProfileN
        txtTmin.Offset(0, 2 * idx).Value = null;
        txtAve.Offset(0, 2 * idx).Value = reg.ProfileS.Vmax; // equals maxSS plateau value
        txtpSS.Offset(0, 2 * idx).Value = reg.ProfileN.pSS; // pSS of ProfileN, NOT ProfileS
      }
    }

    private void SimReg(Regimen reg)
    {
      // Reg is nullified when reference time is unlinked
      if (reg == null) return;

      // Clear all series by clearing the sheet with record data
      int n = wsLine.UsedRange.RowCount;
      // Old curves are removed by clearing the first 16 columns of Output up to the used row count
      // of wsLine.
      Output.Range[0, 0, n, 16].ClearContents();

      // Synchronize the simulation on a common end time
      double tsim = GetMaxSimEndTime(reg);

      // Schedule the user-defined dosing regimen first
      if (chxUser.Checked)
        SimReg(reg.User, 0, tsim);

      if (chxExact.Checked)
        SimReg(reg, 1, tsim);

      if (reg.Practical != null)
      {
        if (chxP1.Checked)
          SimReg(reg.Practical[0], 2, tsim);
        if (chxP2.Checked)
          SimReg(reg.Practical[1], 3, tsim);
        if (chxP3.Checked)
          SimReg(reg.Practical[2], 4, tsim);
        if (chxP4.Checked)
          SimReg(reg.Practical[3], 5, tsim);
      }
    }

    private void SimReg(Regimen reg, int idx, double tend)
    {
      if (reg == null) return;

      // Set regimen parameters
      simreg = reg;
      reg.UpdateInput();

      // Store current settings first
      Preset preset = reg.Model.Simulator.Settings.Preset;
      reg.Model.Simulator.Settings.Preset = Preset.Standard;
      reg.Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;
      if (chxSingle.Checked)
        reg.Model.Simulator.Settings.Preset.DetectPeak = PeakDetect.None;

      // Set simulation time
      reg.Model.Simulator.Settings.Xend = tend;
      reg.Model.Simulator.Settings.Xres = 500;

      // Make sure simulation events are still loaded at this point!
      reg.Model.Simulator.ClearEvents(true);

      // Start simulation
      reg.Model.Simulator.OutputEvent += SimOutput;
      reg.Model.ExpandEvents();

      // InputRange is cleared on each regimen change,
      // so only Ndat needs to be set to zero!
      Ndat = 0;
      // Each regimen writes into its own three-column block of Output. User is 0, exact is 3,
      // practical regimens are 6 to 15, matching the 16 columns cleared in SimReg.
      Offset = 3 * idx;

      // Avoids decreasing progress bar when having more than one simulation
      // and we have to subtract 1 when updating progress.
      perc = 0;
      try
      {
        reg.Model.Simulator.Run(SimMode.Standard, false);
      }
      finally
      {
        reg.Model.Simulator.OutputEvent -= SimOutput;
        // Restore current settings
        reg.Model.Simulator.Settings.Preset = preset;

        // Only update series when simulations were made
        SpreadsheetGear.Charts.ISeries line = chtLine.SeriesCollection[idx];
        // If the run produced no output, keep Ndat at 1 so the range end Ndat - 1 stays at row 0
        // rather than -1.
        if (Ndat == 0) Ndat = 1; // avoids x[0...-1] range
        line.XValues = Output.Range[0, Offset, (int)Ndat - 1, Offset];
        // Output holds three columns per regimen (time, value, spare), so regimen idx reads
        // columns 3*idx and 3*idx+1. With Ndat forced to at least 1, an empty run still gives a
        // valid one-row range.
        line.Values = Output.Range[0, Offset + 1, (int)Ndat - 1, Offset + 1];
        // Updating chart series does not update the axes unless the worksheet is recalculated
        chtLine.Axes[SpreadsheetGear.Charts.AxisType.Category].MaximumScale = tend;
        chtLine.Axes[SpreadsheetGear.Charts.AxisType.Category].MinimumScale = 0;
      }
    }

    private void SimOutput(long index, OutType outtype, ref bool abort)
    {
      // Ndat is the row count, not the last index: output index 0 gives Ndat = 1, so the chart
      // range ends at row Ndat - 1.
      Ndat = index + 1; // Stores the index to read the data
      Output.Offset((int)index, Offset).Value = simreg.Model.Sys.Tsim.Value;
      Output.Offset((int)index, Offset + 1).Value = simreg.MyVar.UnitValue;

      // Update progress bar when progress is changed
      int newProgress = (int)(simreg.Model.Sys.Tsim.Value / simreg.Model.Sys.Tend.Value * 100.0);
      if (newProgress != perc)
      {
        pman.DoProgress(newProgress);
        perc = newProgress;
      }
    }

    /// <summary>
    /// Gets the maximum simulation time of all simulated regimens.
    /// </summary>
    /// <param name="reg">Regimen </param>
    /// <returns>Maximum simulation time from among all regimens.</returns>
    private double GetMaxSimEndTime(Regimen reg)
    {
      double[] tend = new double[6];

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

      // Unticked or missing regimens leave 0 in their slot, so they never lower the maximum. With
      // nothing ticked the result is 0.
      return tend.Max();
    }

    #endregion
  }
}
