/*
 * Keeps one shared copy of the settings that the plot, report, simulator and fitter dialogs edit,
 * and copies them between that copy and the working model in Model. Each Apply method runs only
 * while its dialog form is visible. It first rebinds stored symbols and objects to the current
 * model's entries by name, dropping or defaulting any that no longer exist, and then writes the
 * values into the model. The Extract methods copy the model's values back into this copy, and two
 * of them return early in Editsim mode. ApplyPlotSettings also remembers the observed variables so
 * that RestoreObservedVariables can set that flag again later.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using MindFusion.Diagramming;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModFit;

namespace Sysatro.Edsim
{
    public class ModelInfo
    {
        public TSystem Sys;                                                     // Model operating system
        public TObject Object;                                                  // Current object
        public TWorkModel Model;                                                // Equations and definitions
        public TPlotSet PlotSet;                                                // Plot Setting (Plot dialog box)
        public TReportSet ReportSet;                                            // Report Setting (Report dialog box)
        public SimSet SimSet;                                                   // Simulator setting (Simulator dialog box)
        public FitSet FitSet;                                                   // Fitter Setting (Fitter dialog box)

        /// <summary>
        /// Keys are ordered name pairs, so (a, b) and (b, a) are separate entries; a pair with no
        /// entry reads as 0 through GetCorrelation.
        /// </summary>
        public Dictionary<Tuple<string, string>, double> Corr;                  // Correlation matrix for fitter
        public Dictionary<Tuple<string, string>, double> Porr;                  // Prior correlation matrix for fitter

        public DiagramNodeCollection Nodes;                                     // Graph nodes

        /// <summary>
        /// The constructor is private, so this is the only instance. Only Sys is created here, so
        /// Object, Model, the settings objects and both dictionaries must be assigned before the
        /// Apply and Extract methods use them.
        /// </summary>
        public static readonly ModelInfo Instance = new ModelInfo();             // Single instance for everybody

        /// <summary>
        /// Stays null until ApplyPlotSettings has run with the plot form visible, so
        /// RestoreObservedVariables needs that call to have happened first.
        /// </summary>
        private List<TSymbol> VarOut;

        private ModelInfo()
        {
            // ExtractSimFitSettings may later replace this clock with the model's own system
            // object.
            Sys = new TSystem();                                                // Create the model system clock (t)
        } // Constructor ()

        //=======================================================================================================

        public void RestoreObservedVariables()
        {
            foreach (TSymbol s in VarOut)
                ((TVariable)s).Observed = true;
        } // RestoreObservedVariables ()

        //=======================================================================================================

        public void ApplyPlotSettings()
        {
            // While the plot form is hidden, the model keeps its previous plot settings and VarOut
            // is not refreshed.
            if (GUI.Static.View.Form.Plot.Visible)
            {
                if (PlotSet.Xvar != null)
                {
                    // The stored variable may belong to an earlier build of the model, so it is
                    // looked up again by FullName to get the current instance. A missing X
                    // variable falls back to the simulation time Sys.Tsim.
                    if (Model.Symbols.ContainsKey(PlotSet.Xvar.FullName))
                        PlotSet.Xvar = (TVariable)Model.Symbols[PlotSet.Xvar.FullName];
                    else
                        PlotSet.Xvar = Sys.Tsim;
                } // if
                else
                    PlotSet.Xvar = Sys.Tsim;

                // Unlike X, a Y variable that is missing gets no fallback and becomes null. A null
                // Y stays null.
                if (PlotSet.Yvar != null)
                {
                    if (Model.Symbols.ContainsKey(PlotSet.Yvar.FullName))
                        PlotSet.Yvar = (TVariable)Model.Symbols[PlotSet.Yvar.FullName];
                    else
                        PlotSet.Yvar = null;
                } // if

                Model.PlotSet.Xvar = PlotSet.Xvar;
                Model.PlotSet.Yvar = PlotSet.Yvar;

                Model.PlotSet.Xlog = PlotSet.Xlog;
                Model.PlotSet.Ylog = PlotSet.Ylog;

                Model.PlotSet.Xgrid = PlotSet.Xgrid;
                Model.PlotSet.Ygrid = PlotSet.Ygrid;

                // Takes a snapshot of every variable currently marked Observed, for
                // RestoreObservedVariables.
                VarOut = Model.Symbols.Values.Where(a => a is TVariable && ((TVariable)a).Observed).ToList();
            } // if
        } // ApplyPlotSettings

        //=======================================================================================================

        public void ExtractPlotSettings()
        {
            // Runs without any mode or visibility check and copies references, so both plot
            // settings objects end up pointing at the same variable objects.
            PlotSet.Xvar = Model.PlotSet.Xvar;
            PlotSet.Yvar = Model.PlotSet.Yvar;

            PlotSet.Xlog = Model.PlotSet.Xlog;
            PlotSet.Ylog = Model.PlotSet.Ylog;

            PlotSet.Xgrid = Model.PlotSet.Xgrid;
            PlotSet.Ygrid = Model.PlotSet.Ygrid;
        } // ExtractPlotSettings

        //=======================================================================================================

        public void ApplyReportSettings()
        {
            if (GUI.Static.View.Form.Report.Visible)
            {
                // The model's lists are cleared and rebuilt with new TSlider and TOutval objects,
                // so the model and the dialog copy never share slider or output instances.
                Model.ReportSet.Sliders.Clear();
                Model.ReportSet.Outputs.Clear();

                TSlider slider;
                foreach (TSlider s in ReportSet.Sliders)
                {
                    slider = new TSlider();
                    // A slider is kept only if its symbol still exists in the model, is writable,
                    // is neither a TVariable nor a TOptConstant, and is not owned by the TSystem
                    // object. Any other slider is dropped without notice; for example, a slider on
                    // a variable is discarded.
                    if (s.Symbol != null && Model.Symbols.ContainsKey(s.Symbol.FullName) &&
                        !s.Symbol.ReadOnly && !(s.Symbol is TVariable) && !(s.Symbol is TOptConstant) &&
                        !(s.Symbol.Object is TSystem))
                    {
                        // The model's current symbol is used rather than the stored one, which may
                        // come from an earlier model.
                        slider.Symbol = Model.Symbols[s.Symbol.FullName];
                        slider.Min = s.Min;
                        slider.Max = s.Max;
                        slider.Log = s.Log;
                        slider.Evt = s.Evt;
                        Model.ReportSet.Sliders.Add(slider);
                    } // if
                } // foreach

                TOutval outval;
                foreach (TOutval o in ReportSet.Outputs)
                {
                    outval = new TOutval();
                    // An output is kept only if its symbol exists in the model and is not owned by
                    // the system object, and only if it is read-only or a variable. This is
                    // roughly the opposite of the slider rule, so a writable constant can be a
                    // slider but never an output.
                    if (o.Symbol != null && Model.Symbols.ContainsKey(o.Symbol.FullName) &&
                        !(o.Symbol.Object is TSystem))
                        if (o.Symbol.ReadOnly || o.Symbol is TVariable)
                        {
                            outval.Symbol = Model.Symbols[o.Symbol.FullName];
                            Model.ReportSet.Outputs.Add(outval);
                        } // if
                } // foreach
            } // if
        } // ApplyReportSettings

        //=======================================================================================================

        public void ExtractReportSettings()
        {
            // In Editsim mode the dialog copy keeps its own lists and is not overwritten from the
            // model.
            if ((TMode.IsEditsim))
                return;

            ReportSet.Sliders.Clear();
            ReportSet.Outputs.Clear();

            TSlider slider;
            foreach (TSlider s in Model.ReportSet.Sliders)
            {
                slider = new TSlider();
                // Each slider is copied field by field into a new object, but the symbol is shared
                // by reference.
                slider.Symbol = s.Symbol;
                slider.Min = s.Min;
                slider.Max = s.Max;
                slider.Log = s.Log;
                slider.Evt = s.Evt;
                ReportSet.Sliders.Add(slider);
            } // foreach

            TOutval outval;
            foreach (TOutval o in Model.ReportSet.Outputs)
            {
                outval = new TOutval();
                outval.Symbol = o.Symbol;
                ReportSet.Outputs.Add(outval);
            } // foreach
        } // ExtractReportSettings

        //=======================================================================================================

        public void ApplySimFitSettings()
        {
            // One shared check covers both dialogs, because simulator and fitter settings are
            // always applied together.
            if (GUI.Static.View.Form.SimEdit.Visible || GUI.Static.View.Form.Fitter.Visible)
            {
                // Objects are looked up by Name, while symbols are looked up by FullName. An event
                // object that no longer exists becomes null.
                if (SimSet.Profile.EventObject != null)
                {
                    if (Model.Objects.ContainsKey(SimSet.Profile.EventObject.Name))
                        SimSet.Profile.EventObject = Model.Objects[SimSet.Profile.EventObject.Name];
                    else
                        SimSet.Profile.EventObject = null;
                } // if

                if (SimSet.Profile.ProfileVar != null)
                {
                    if (Model.Symbols.ContainsKey(SimSet.Profile.ProfileVar.FullName))
                        SimSet.Profile.ProfileVar = (TVariable)Model.Symbols[SimSet.Profile.ProfileVar.FullName];
                    else
                        SimSet.Profile.ProfileVar = null;
                } // if

                // The model is given this same clock instance, so later changes to Sys are visible
                // to the model as well.
                Model.Sys = Sys;

                Model.Simulator.Settings.IntMethod = SimSet.IntMethod;
                Model.Simulator.Settings.Xres = SimSet.Xres;
                Model.Simulator.Settings.dXint = SimSet.dXint;
                Model.Simulator.Settings.dXfac = SimSet.dXfac;
                Model.Simulator.Settings.Yerr = SimSet.Yerr;
                Model.Simulator.Settings.Xerr = SimSet.Xerr;

                // SmartXend is called after the integration settings above are in place and before
                // the preset and profile settings are copied. Keep new fields on the correct side
                // of this call. No Xend value is copied into the model.
                Model.Simulator.SmartXend();

                Model.Simulator.Settings.Preset.DetectPeak = SimSet.Preset.DetectPeak;
                Model.Simulator.Settings.Preset.DetectLevel = SimSet.Preset.DetectLevel;

                Model.Simulator.Settings.Preset.NormOutput = SimSet.Preset.NormOutput;
                Model.Simulator.Settings.Preset.ObsOutput = SimSet.Preset.ObsOutput;
                Model.Simulator.Settings.Preset.EventOutput = SimSet.Preset.EventOutput;

                Model.Simulator.Settings.Preset.UseProfile = SimSet.Preset.UseProfile;

                Model.Simulator.Settings.Profile.EventObject = SimSet.Profile.EventObject;
                Model.Simulator.Settings.Profile.ProfileVar = SimSet.Profile.ProfileVar;
                Model.Simulator.Settings.Profile.Tdal = SimSet.Profile.Tdal;
                Model.Simulator.Settings.Profile.Ttop = SimSet.Profile.Ttop;

                Model.Fitter.Settings.Method = FitSet.Method;
                Model.Fitter.Settings.Bayes = FitSet.Bayes;
                Model.Fitter.Settings.PorrBayes = FitSet.PorrBayes;
                Model.Fitter.Settings.Stop = FitSet.Stop;
                Model.Fitter.Settings.MaxIter = FitSet.MaxIter;
                Model.Fitter.Settings.OutIter = FitSet.OutIter;
                Model.Fitter.Settings.PFactor = FitSet.PFactor;

                // Both model matrices are emptied first so that pairs removed in the dialog do not
                // remain. The Porr entries are passed with true, the same flag that selects Porr
                // in this class's SetCorrelation.
                Model.Corr.Clear();
                Model.Porr.Clear();

                foreach (KeyValuePair<Tuple<string, string>, double> kvp in Corr)
                    Model.SetCorrelation(kvp.Key.Item1, kvp.Key.Item2, kvp.Value);

                foreach (KeyValuePair<Tuple<string, string>, double> kvp in Porr)
                    Model.SetCorrelation(kvp.Key.Item1, kvp.Key.Item2, kvp.Value, true);
            } // if
        } // ApplySimFitSettings ()

        //=======================================================================================================

        public void ExtractSimFitSettings()
        {
            if (TMode.IsEditsim)
                return;

            // Takes the model's system object as this clock; the cast expects the model's Sys to
            // be a TSystem. Tend's current value is then copied into its Vbak field.
            Sys = (TSystem)Model.Sys;
            Sys.Tend.Vbak = Sys.Tend.Value;

            SimSet.IntMethod = Model.Simulator.Settings.IntMethod;
            SimSet.Xres = Model.Simulator.Settings.Xres;
            SimSet.dXint = Model.Simulator.Settings.dXint;
            SimSet.dXfac = Model.Simulator.Settings.dXfac;
            SimSet.Yerr = Model.Simulator.Settings.Yerr;
            SimSet.Xerr = Model.Simulator.Settings.Xerr;
            // Xend is reset to 0 and is not read back from the model.
            SimSet.Xend = 0;

            SimSet.Preset.DetectPeak = Model.Simulator.Settings.Preset.DetectPeak;
            SimSet.Preset.DetectLevel = Model.Simulator.Settings.Preset.DetectLevel;

            SimSet.Preset.NormOutput = Model.Simulator.Settings.Preset.NormOutput;
            SimSet.Preset.ObsOutput = Model.Simulator.Settings.Preset.ObsOutput;
            SimSet.Preset.EventOutput = Model.Simulator.Settings.Preset.EventOutput;

            SimSet.Preset.UseProfile = Model.Simulator.Settings.Preset.UseProfile;

            SimSet.Profile.EventObject = Model.Simulator.Settings.Profile.EventObject;
            SimSet.Profile.ProfileVar = Model.Simulator.Settings.Profile.ProfileVar;
            SimSet.Profile.Tdal = Model.Simulator.Settings.Profile.Tdal;
            SimSet.Profile.Ttop = Model.Simulator.Settings.Profile.Ttop;

            FitSet.Method = Model.Fitter.Settings.Method;
            FitSet.Bayes = Model.Fitter.Settings.Bayes;
            FitSet.PorrBayes = Model.Fitter.Settings.PorrBayes;
            FitSet.Stop = Model.Fitter.Settings.Stop;
            FitSet.MaxIter = Model.Fitter.Settings.MaxIter;
            FitSet.OutIter = Model.Fitter.Settings.OutIter;
            FitSet.PFactor = Model.Fitter.Settings.PFactor;

            Corr.Clear();
            Porr.Clear();

            // Both dictionaries are rebuilt through SetCorrelation, where pop set to true routes
            // the pair into Porr.
            foreach (KeyValuePair<Tuple<string, string>, double> kvp in Model.Corr)
                SetCorrelation(kvp.Key.Item1, kvp.Key.Item2, kvp.Value);

            foreach (KeyValuePair<Tuple<string, string>, double> kvp in Model.Porr)
                SetCorrelation(kvp.Key.Item1, kvp.Key.Item2, kvp.Value, true);
        } // ExtractSimFitSettings ()

        //=======================================================================================================

        public void Validate()
        {
            // Rebinds the references that each model object holds after the model has been
            // rebuilt, except in Editsim mode.
            if (TMode.IsEditsim)
                return;

            foreach (TObject o in Model.Objects.Values)
            {
                if (o.EventObject != null)
                {
                    // An event object that is missing from the current model is set to null rather
                    // than kept stale.
                    if (Model.Objects.ContainsKey(o.EventObject.Name))
                        o.EventObject = Model.Objects[o.EventObject.Name];
                    else
                        o.EventObject = null;
                } // if

                // ToList takes a snapshot of the symbols. A scaler symbol is rebound by FullName
                // or set to null, and the cast expects the symbol found under that name to be a
                // TVariable.
                foreach (TParameter p in o.Symbols.Values.Where(a=>a is TParameter).ToList())
                {
                    if (p.ScalerSymbol != null)
                    {
                        if (Model.Symbols.ContainsKey(p.ScalerSymbol.FullName))
                            p.ScalerSymbol = (TVariable)Model.Symbols[p.ScalerSymbol.FullName];
                        else
                            p.ScalerSymbol = null;
                    } // if
                } // foreach p
            } // foreach o
        } // Validate

        //=======================================================================================================

        public void SetCorrelation(string parm1, string parm2, double corr, bool pop = false)
        {
            // Tuple compares by value, so equal name pairs reach the same entry. For example,
            // setting ("k1","k2") to 0.5 and then to 0.7 leaves 0.7, while ("k2","k1") is a
            // separate entry.
            Tuple<string, string> index = new Tuple<string, string>(parm1, parm2);
            if (pop)
            {
                if (!Porr.ContainsKey(index))
                    Porr.Add(index, corr);
                else
                    Porr[index] = corr;
            }
            else
            {
                if (!Corr.ContainsKey(index))
                    Corr.Add(index, corr);
                else
                    Corr[index] = corr;
            } // if
        } // SetCorrelation

        //=======================================================================================================

        public double GetCorrelation(string parm1, string parm2, bool pop = false)
        {
            // A pair that is absent returns 0, so parameters count as uncorrelated by default. For
            // example, after setting only ("k1","k2"), reading ("k2","k1") returns 0. Passing pop
            // as true reads the prior matrix Porr.
            Tuple<string, string> index = new Tuple<string, string>(parm1, parm2);

            if (pop)
            {
                if (Porr.ContainsKey(index))
                    return (Porr[index]);
                else
                    return (0);
            }
            else
            {
                if (Corr.ContainsKey(index))
                    return (Corr[index]);
                else
                    return (0);
            } // if
        } // GetCorrelation
    } // ModelInfo Object
} // Edsim namespace
