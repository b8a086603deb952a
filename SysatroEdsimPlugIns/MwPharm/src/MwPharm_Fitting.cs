/*
 * Drives the fitting sheet: it binds named cells and shapes once, fills a parameter table from the
 * model, routes cell edits and button clicks to model and fitter settings, and checks that a fit
 * can run. Table rows map one-to-one to the Parms array built by ListParms, so UpdateParm relies
 * on ListParms having run after the last model change. Column offsets are fixed: 0 name, 2 unit, 4
 * population value, 6 population deviation, 8 editable value, 10 and 12 fitted value and
 * deviation, 14 fit type. Bayes mode is kept in step between the checkbox, the fitter settings and
 * each parameter's Bayes flag.
 */
using System;
using System.Text;
using System.Linq;

using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.PluLib;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.NumLib.Fitting;

using SpreadsheetGear;

namespace Sysatro.Edsim.PlugIns {
partial class MwPharm {

    /// <summary>
    /// Must run before the other fitting methods, which all use these handles; the algorithm cell
    /// gets a dropdown of the FitAlgo display names.
    /// </summary>
    private void FittingInit() {
        chtFit           = wsFitting.Shapes["chtFit"].Chart;
        txtFitAlgo       = wsFitting.Range["txtFitAlgo"];
        txtFitNitr       = wsFitting.Range["txtFitNitr"];
        txtFitWSS        = wsFitting.Range["txtFitWSS"];
        txtFitRMS        = wsFitting.Range["txtFitRMS"];
        txtFitR2         = wsFitting.Range["txtFitR2"];
        txtFitAkaike     = wsFitting.Range["txtFitAkaike"];
        txtFitParErr     = wsFitting.Range["txtFitParErr"];
        txtFitVarErr     = wsFitting.Range["txtFitVarErr"];
        rngFitStats      = wsFitting.Range["rngFitStats"];
        tabFitParms      = wsFitting.Range["tabFitParms"];
        butFit           = wsFitting.Shapes["butFit"];
        chxFitBayes      = new ShapeCheckBox(wsFitting.Shapes["chxFitBayes"]);
        chxFitFilter     = new ShapeCheckBox(wsFitting.Shapes["chxFitFilter"]);
        SpecialCells.AddListbox(txtFitAlgo, FitAlgo.Values.ToList());
        ClearFit();
    }

    /// <summary>
    /// Loads the fitter's Bayes flag and method into the controls, forces the filter on so only
    /// fitted parameters are listed, rebuilds the table and redraws the fit chart.
    /// </summary>
    private Boolean FittingUpdate() {
        UpdateWindow(wsFitting);
        chxFitBayes.Checked = model.Fitter.Settings.Bayes;
        txtFitAlgo.Value    = FitAlgo[model.Fitter.Settings.Method];
        chxFitFilter.Checked = true;
        ListParms();
        Sim("Fitting.chtFit");
        return true;
    }

    private void FittingChange(IRange range) {
        // Unnamed cells get an empty name and fall to the default branch, which treats them as
        // cells of the parameter table.
        var name = range.Name == null ? "" : range.Name.Name;
        switch (name) {
            case "txtFitAlgo": UpdateFitAlgo(range); break;
            default: UpdateParm(range); break;
        }
        UpdateParm(range);
    }

    private void FittingAction(SpreadsheetGear.Shapes.IShape shape) {
        // Shapes not listed here are ignored.
        switch (shape.Name) {
            case "butFit": Fit("Fitting.chtFit"); break;
            case "butFitReport": PrintReport(); break;
            case "butFitGenBayes": GenBayes(); break;
            case "chxFitFilter": ListParms(); break;
            case "chxFitBayes": ApplyBayes(); break;
        }
    }

// Subroutines -------------------------------------

    private void ClearFit(Boolean init = true) {
        // With init false only the table is wiped, keeping the statistics, Bayes checkbox and
        // algorithm choice; ListParms uses that form.
        if (init) {
            ClearRange(rngFitStats);
            chxFitBayes.Checked = false;
            txtFitAlgo.Value = FitAlgo[default(FitMethod)];
        }
        // Clears from the table corner across to relative column 15 and down to the last used row,
        // then restores the normal style and removes dropdown validation left by earlier listings.
        int nc = 15;
        int nr = wsFitting.UsedRange.RowCount - tabFitParms.Row;
        SpreadsheetGear.IRange table = tabFitParms.Range[0, 0, nr, nc];
        table.Clear();
        table.Style = wbPlugin.Styles["mwpNormal"];
        if (table.HasValidation) table.Validation.Delete();
    }

    private void UpdateFitAlgo(IRange range) {
        // Maps the displayed name back to its FitMethod key; First throws if the text matches no
        // entry.
        model.Fitter.Settings.Method = FitAlgo.First(dict => dict.Value == txtFitAlgo.Text).Key;
    }

    /// <summary>
    /// Row and column are taken relative to the table corner, so row r is Parms[r]. Column 8 is the
    /// editable value and unparsable input becomes 0. Other cells are read as the fit type:
    /// Bayes[0] turns fitting off, Bayes[1] fits without a prior, Bayes[2] fits with one; other
    /// text leaves the parameter as it was.
    /// </summary>
    private void UpdateParm(IRange range) {
        int r = range.Row - tabFitParms.Row;
        int c = range.Column - tabFitParms.Column;
        if (c == 8) {
            double value = MathExt.Convert<double>(range.Value, null, 0d);
            Parms[r].UnitValue = value;
        } else {
            string text = range.Value == null ? "" : range.Value.ToString();
            if (text == Bayes[0]) {
                Parms[r].Fitted = false;
            } else if (text == Bayes[1]) {
                Parms[r].Fitted = true;
                Parms[r].Bayes = false;
            } else if (text == Bayes[2]) {
                Parms[r].Fitted = true;
                Parms[r].Bayes = true;
            }
            // Bayes mode stays on while at least one fitted parameter carries a Bayes flag, and
            // the checkbox mirrors it.
            model.Fitter.Settings.Bayes = model.Parameters.Values.Count(parm => parm.Fitted && parm.Bayes) > 0;
            chxFitBayes.Checked = model.Fitter.Settings.Bayes;
        }
    }

    /// <summary>
    /// Parms is rebuilt on each call. With prefit true column 8 shows the current value and columns
    /// 10 and 12 are blank; with prefit false column 8 shows the initial value and columns 10 and
    /// 12 show the fitted value and its deviation.
    /// </summary>
    private void ListParms(Boolean prefit = true) {
        ClearFit(false);
        tabFitParms.Select();
        wsFitting.WindowInfo.ScrollRow = 0;
    // Omit ReadOnly parameters    
        if (chxFitFilter.Checked)
            Parms = model.Parameters.Values
                .Where(parm => parm.Fitted && !parm.ReadOnly)
                .OrderBy(parm => parm.FullName).ToArray();
        else
            Parms = model.Parameters.Values
                .Where(parm => !parm.ReadOnly)
                .OrderBy(parm => parm.FullName).ToArray();
    // Print parameters ordered by fullname
        for (int r = 0; r < Parms.Length; r++) {
            DisplayValue(tabFitParms.Offset(r,  0), Parms[r].FullName,            true, Parms[r].Fitted);
            DisplayValue(tabFitParms.Offset(r,  2), Parms[r].Unit.Name,           true, Parms[r].Fitted);
            DisplayValue(tabFitParms.Offset(r,  4), Parms[r].UnitPopValue,        true, Parms[r].Fitted);
            DisplayValue(tabFitParms.Offset(r,  6), Parms[r].UnitPopSdev,         true, Parms[r].Fitted);
            // The fit type cell stays unlocked so the user can pick from the dropdown added below.
            DisplayValue(tabFitParms.Offset(r, 14), Parms[r].FitType(chxFitBayes.Checked, true), false, Parms[r].Fitted);
            if (prefit) {
            DisplayValue(tabFitParms.Offset(r,  8), Parms[r].UnitValue,           false, Parms[r].Fitted);
            DisplayValue(tabFitParms.Offset(r, 10), null,                         true, Parms[r].Fitted);
            DisplayValue(tabFitParms.Offset(r, 12), null,                         true, Parms[r].Fitted);
            } else {
            DisplayValue(tabFitParms.Offset(r,  8), Parms[r].UnitPini,            false, Parms[r].Fitted);
            DisplayValue(tabFitParms.Offset(r, 10), Parms[r].UnitValue,           true, Parms[r].Fitted);
            DisplayValue(tabFitParms.Offset(r, 12), Parms[r].UnitSdev,            true, Parms[r].Fitted);
            }
            // Offer only non-bayesian choices if population value or deviation is missing
            if (Parms[r].UnitPopValue == 0d || Parms[r].UnitPopSdev == 0d)
            SpecialCells.AddListbox(tabFitParms.Offset(r,  14), NonBayes);
            else
            SpecialCells.AddListbox(tabFitParms.Offset(r,  14), Bayes);
        }
    }

    /// <summary>
    /// Locked cells are display only, styled as output when the parameter is fitted and highlighted
    /// otherwise; unlocked cells get the input style whatever their fit state.
    /// </summary>
    private void DisplayValue(SpreadsheetGear.IRange range, Object value, Boolean locked, Boolean fitted) {
        range.Value = value;
        range.Locked = locked;
        if (locked) {
            range.Style = fitted ? wbPlugin.Styles["mwpOutput"] : wbPlugin.Styles["mwpHighlight"];
        } else {
            range.Style = wbPlugin.Styles["mwpInput"];
        }
    }

    /// <summary>
    /// The observation counts skip TIntVariable variables; nFitObd keeps only observations with a
    /// positive deviation. ValidateFitModel relies on all four counts.
    /// </summary>
    private void GetModelStats() {
        nFitPar = model.Parameters.Values.Count(parm => parm.Fitted);
        nFitBay = model.Parameters.Values.Count(parm => parm.Fitted && parm.Bayes);
        nFitObs = model.Observations.Count(obs => obs.Variable.Observed && !(obs.Variable is TIntVariable));
        nFitObd = model.Observations.Count(obs => obs.Variable.Observed && !(obs.Variable is TIntVariable) && obs.Sdev > 0d);
    }

    /// <summary>
    /// Turning Bayes on flags each fitted parameter that has both a positive population value and
    /// deviation. If none qualifies, Bayes is switched back off and all fitted flags are cleared.
    /// Example: two fitted parameters, one with population deviation 0, gives nFitBay 1 and Bayes
    /// stays on.
    /// </summary>
    private void ApplyBayes() {        
        pman.DoStatus();
        Boolean bayes = chxFitBayes.Checked;
        if (bayes) {
            model.Parameters.Values.Where(p => p.Fitted).ToList().
                ForEach(p => p.Bayes = (p.UnitPopValue > 0d) && (p.UnitPopSdev > 0d));
            nFitBay = model.Parameters.Values.Count(p => p.Bayes && p.Fitted);
            if (nFitBay == 0) {
                pman.DoStatus("No Bayesian parameters found (Bayes switched off).");
                bayes = false;
                model.Parameters.Values.Where(p => p.Fitted).ToList().
                    ForEach(p => p.Bayes = false);
            }
        }
        chxFitBayes.Checked = bayes;
        model.Fitter.Settings.Bayes = bayes;
        ListParms();
    }

    /// <summary>
    /// Returns false with a status message at the first failed check. With Bayes, only non-Bayes
    /// parameters need observations: 3 fitted with 2 Bayes needs at least 1 observation; without
    /// Bayes, 3 are needed.
    /// </summary>
    private Boolean ValidateFitModel() {
        GetModelStats();
        if (nFitPar == 0) {
            pman.DoStatus("No fittable parameters defined (Fit cancelled).");
            return false;
        }
        if (nFitObs == 0) {
            pman.DoStatus("No observations defined (Fit cancelled).");
            return false;
        }
        if (model.Fitter.Settings.Bayes) {
            if (nFitObs < (nFitPar - nFitBay)) {
                pman.DoStatus(string.Format("No enough observations ({0}) to fit non-bayesian parameters ({1}).",
                                           nFitObs, nFitPar - nFitBay));
                return false;
            }
        }
        else {
            if (nFitObs < nFitPar) {
                pman.DoStatus(string.Format("No enough observations ({0}) to fit parameters ({1}).",
                                           nFitObs, nFitPar));
                return false;
            }
        }
        foreach (TVariable variable in model.Variables.Values
            .Where(var=> var.Observed && var.Observations.Count > 0)) {
            // Sum of the four assay error coefficients; zero means the variable has no polynomial
            // error model.
            double err = variable.UnitSd0 + variable.UnitSd1 + variable.UnitSd2 + variable.UnitSd3;
            // Fix parameter/observation collision if Bayesian fit
            if (model.Fitter.Settings.Bayes && err > 0d)
                    variable.Weighting = EWeighting.WLSS;
            // A weighted method with no error model is accepted only when every counted
            // observation has its own deviation, that is when nFitObd equals nFitObs.
            if (variable.Weighting == EWeighting.WLSD || variable.Weighting == EWeighting.WLSS) {
                if (err == 0 && nFitObs != 0 && nFitObs != nFitObd) {
                    pman.DoStatus(string.Format("WLS requires an assay error (polynomial or user) for variable {0}.", variable.FullName));
                    return false;
                }
            } else if (model.Fitter.Settings.Bayes) {
                pman.DoStatus(string.Format("Bayes requires WLS weighting method for variable {0}.", variable.FullName));
                return false;
            } else if (variable.Weighting == EWeighting.OLSR) {
                // Any observation equal to zero stops the fit for this relative weighting.
                foreach (TObservation observation in variable.Observations) {
                    if (observation.Value == 0d) {
                        pman.DoStatus(string.Format(
                            "Observations with value 0 detected for OLS_R weighted variable {0}. Remove 0 values or use OLS_A instead.",
                            variable.FullName));
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// After confirmation, gives each parameter with zero population deviation a deviation of
    /// parErr percent of its population value; value 20 at 10 percent gives 2. Blank or invalid
    /// percent cells count as 0. If variable C01.C exists, its error becomes a pure proportional
    /// term of varErr percent with WLSS weighting, and Bayes is turned on through ApplyBayes.
    /// </summary>
    private void GenBayes() {
        String text = "This will apply a simple universal error model to all population parameters\n";
               text+= "having a zero standard deviation. Existing standard deviations are untouched.\n";
               text+= "The user should be aware that this may yield inaccurate results!";
        if (Dialogs.MsgBox.Show(form, text, "Bayesian Estimation", System.Windows.Forms.MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.Cancel) return;
        double parErr = MathExt.Convert<double>(txtFitParErr.Value, null, 0d);
        double varErr = MathExt.Convert<double>(txtFitVarErr.Value, null, 0d);
        foreach (TParameter parameter in model.Parameters.Values) {
            if (parameter.PopSdev == 0d) parameter.PopSdev = parameter.PopValue * parErr / 100d;
        }
        if (model.Variables.ContainsKey("C01.C")) {
            TVariable variable = model.Variables["C01.C"];
                    variable.Sd0 = 0d;
                    variable.Sd1 = varErr / 100d;
                    variable.Sd2 = 0d;
                    variable.Sd3 = 0d;
                    variable.Weighting = EWeighting.WLSS;
            chxFitBayes.Checked = true;
            ApplyBayes();
        }
    }
}
} // Namespace end
