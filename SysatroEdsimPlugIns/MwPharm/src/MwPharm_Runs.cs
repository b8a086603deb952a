/*
 * Runs the model simulation and parameter fit from the History sheet's data. Sim and Fit share one
 * preparation: clear the status, sort and re-read the history, load it with Mwp2Eds, build the
 * model and attach progress handlers. Both reset the model and restore its end time afterwards
 * even when a run fails. Fit also stores the pre-fit simulation to a file, fits, reloads it and
 * shows statistics that Iteration refreshes at each step.
 */
using System;
using System.IO;
using System.Windows.Forms;

using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.NumLib.Fitting;
using Sysatro.Edsim.OutSsg;
using Sysatro.Edsim.PluLib;

namespace Sysatro.Edsim.PlugIns
{
  public partial class MwPharm : PlugInGear
  {
    private void Sim(string chart)
    {
      // SortHistory re-reads the sheet so the simulation uses the rows as currently entered.
      pman.DoStatus(null); SortHistory();

      Mwp2Eds(mwp.Patient.Hsd);

      pman.DoBuild(ref model, true);
      
      model.Simulator.SmartXend(); PreSet(); // must be after DoBuild
      model.Variables["C01.C"].Color = txtSimConc.Offset(0, -3).GetColorPicker();

      var run = new SsgOutput(model, view, chart);
      model.Simulator.ClearEvents(true); model.Fitter.ClearEvents();
      model.Simulator.OutputEvent  += new SimOutput(Progress);
      model.Simulator.MonitorEvent += new Monitor  (Monitor);
      try
      {
        run.Run();
      }
      catch (Exception x)
      {
        // A failing run is reported in the status line rather than thrown.
        pman.DoStatus(x.Message);
      }
      finally
      {
        // The model is reset and its end time restored from Vbak whether or not the run succeeded,
        // then His2Pat runs.
        model.Reset(); model.Sys.Tend.Value = model.Sys.Tend.Vbak;
        His2Pat();
      }
    }

    private void Fit(string chart)
    {
      pman.DoStatus(null); if (!ValidateFitModel()) return;
      chxFitFilter.Checked = true; ListParms(true);
      SortHistory(); 

      Mwp2Eds(mwp.Patient.Hsd);

      pman.DoBuild(ref model, true);

      model.Simulator.SmartXend();
      var ssg = new SsgOutput(model, view, chart);
      model.Simulator.ClearEvents(true); model.Fitter.ClearEvents();
      model.Simulator.OutputEvent += new SimOutput(Progress);
      model.Simulator.MonitorEvent += new Monitor(Monitor);
      model.Fitter.OutputEvent += new FitOutput(Iteration);

      try
      {
        // The file sits in the startup folder and is deleted first so no earlier run's curve is
        // loaded back.
        string file = Application.StartupPath + "\\MwPharm++.ecx";
        if (File.Exists(file)) File.Delete(file);
        ssg.Run();
        // The pre-fit run is stored with a long-dash line style before fitting and loaded back
        // afterwards.
        ssg.StoreECX(file, null, "", "_ini", LineDashStyle.DashLongDash);
        ssg.Fit();
        ssg.LoadECX(file, false);
        ShowFitResults();
      }
      catch (Exception x)
      {
        pman.DoStatus(x.Message);
      }
      finally
      {
        model.Reset(); model.Sys.Tend.Value = model.Sys.Tend.Vbak;
        // Forces the user regimen to be recalculated on the next dose insertion.
        resetUserRegimen = true;
      }
      // Runs even when the fit failed.
      ListParms(false); CalcStatus();
    }

    private void Iteration(FitAlgorithm algo, ref bool abort)
    {
      // Pressing Escape during a fit sets abort; results are refreshed on every iteration.
      if (Keyboard.IsKeyDown(Keys.Escape))
        abort = true;
      ShowFitResults();
    }

    private void ShowFitResults()
    {
      txtFitNitr.Value = model.Fitter.Algo.Iterations;
      txtFitWSS.Value = model.Fitter.Algo.Fmod.WSS;
      txtFitRMS.Value = model.Fitter.Algo.Fmod.RMS;
      txtFitR2.Value = model.Fitter.Algo.Fmod.RR;
      txtFitAkaike.Value = model.Fitter.Algo.Fmod.Akaike;

      // Column 10 of each parameter row receives its fitted value and column 12 is cleared.
      for (int i = 0; i < Parms.Length; i++)
      {
        tabFitParms.Offset(i, 10).Value = Parms[i].UnitValue;
        tabFitParms.Offset(i, 12).Value = null;
      }
    }
  }
}
