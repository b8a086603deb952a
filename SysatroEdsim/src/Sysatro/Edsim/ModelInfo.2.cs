/*
 * Holds one shared set of editor-side settings for plotting, reports, simulation and fitting, kept
 * beside a working model, and copies them in both directions. The Apply methods push the stored
 * settings into Model. Before they do, they rebind each stored symbol or object reference by its
 * name to the instance Model now holds, and reset or drop it if that name is gone. The Extract
 * methods copy Model's current settings back. Parameter correlations are kept in two dictionaries
 * keyed by an ordered pair of full symbol names, with helpers that rename or delete keys when an
 * object's name changes or it is removed. Model, PlotSet, ReportSet, SimSet, FitSet, Corr and Porr
 * start out null and must be assigned before these methods run.
 */
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModWrk;
using MindFusion.Diagramming;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sysatro.Edsim
{
    public class ModelInfo
    {
        #region Members

        // system properties
        public TSystem SystemInfo;

        // model properties
        public TObject Object;
        /// <summary>
        /// Target of every Apply method and source of every Extract method; symbol references are
        /// resolved against its Symbols and Objects tables.
        /// </summary>
        public TWorkModel Model;
        public TPlotSet PlotSet;
        public TReportSet ReportSet;

        // simulation properties
        public SimSet SimSet;

        // fitting properties
        public FitSet FitSet;
        /// <summary>
        /// Correlations stored with pop false, keyed by full parameter names in ascending
        /// String.Compare order so each unordered pair has one entry.
        /// </summary>
        public Dictionary<Tuple<string, string>, TCorrelation> Corr;
        /// <summary>
        /// Correlations stored with pop true, keyed the same way as Corr.
        /// </summary>
        public Dictionary<Tuple<string, string>, TCorrelation> Porr;

        // diagram nodes
        public DiagramNodeCollection Nodes;

        // singleton accessor
        public static readonly ModelInfo Instance = new ModelInfo();

        /// <summary>
        /// Observed variables captured at the end of ApplyPlotSettings; stays null until that
        /// method has run once.
        /// </summary>
        List<TSymbol> plotPickerVariables;
        #endregion

        #region Construction
        /// <summary>
        /// Private, so Instance is the only object; everything except SystemInfo stays null here
        /// and is filled in by callers.
        /// </summary>
        private ModelInfo()
        {
            // system properties
            SystemInfo = new TSystem();

            // model properties
            Object = null;
            Model = null;
            PlotSet = null;
            ReportSet = null;

            // simulation properties
            SimSet = null;

            // fitting properties
            FitSet = null;

            // diagram nodes
            Nodes = null;
        }
        #endregion

        #region Utility methods
        public void RestoreObservedVariables()
        {
            // Requires an earlier ApplyPlotSettings, since the list is built only there; it sets
            // Observed back to true on each captured variable.
            foreach (TVariable v in plotPickerVariables)
                v.Observed = true;
        }

        #endregion

        #region Apply methods

        public void ApplyPlotSettings()
        {
            // A stored X variable is swapped for the model's own instance with the same full name;
            // if it is missing or unset, the simulation time variable Tsim of SystemInfo is used,
            // so the X axis is never left empty.
            if (PlotSet.Xvar != null)
            {
                // The cast assumes the symbol under that name in the current model is still a
                // TVariable.
                if (Model.Symbols.ContainsKey(PlotSet.Xvar.FullName))
                    PlotSet.Xvar = (TVariable)Model.Symbols[PlotSet.Xvar.FullName];
                else
                    PlotSet.Xvar = SystemInfo.Tsim;
            }
            else
                PlotSet.Xvar = SystemInfo.Tsim;

            // Unlike X, a missing Y variable becomes null and an unset one stays null, so no Y
            // default is chosen.
            if (PlotSet.Yvar != null)
            {
                if (Model.Symbols.ContainsKey(PlotSet.Yvar.FullName))
                    PlotSet.Yvar = (TVariable)Model.Symbols[PlotSet.Yvar.FullName];
                else
                    PlotSet.Yvar = null;
            }

            // plotting settings
            Model.PlotSet.Xvar = PlotSet.Xvar;
            Model.PlotSet.Yvar = PlotSet.Yvar;
            Model.PlotSet.Xlog = PlotSet.Xlog;
            Model.PlotSet.Ylog = PlotSet.Ylog;
            Model.PlotSet.Xgrid = PlotSet.Xgrid;
            Model.PlotSet.Ygrid = PlotSet.Ygrid;
            Model.PlotSet.Xfont = PlotSet.Xfont;
            Model.PlotSet.Yfont = PlotSet.Yfont;
            Model.PlotSet.CIRange = PlotSet.CIRange;
            Model.PlotSet.CIBrightness = PlotSet.CIBrightness;
            Model.PlotSet.CIWeight = PlotSet.CIWeight;

            // Snapshot of the variables observed at this point, so RestoreObservedVariables can
            // mark them observed again later.
            plotPickerVariables =
                (from TSymbol s in Model.Symbols.Values
                 where s is TVariable && ((TVariable)s).Observed == true
                 select s).ToList();
        }

        /// <summary>
        /// Copies the same eleven plot fields that ApplyPlotSettings writes, in the reverse
        /// direction; references are taken as they are, with no rebinding.
        /// </summary>
        public void ExtractPlotSettings()
        {
            PlotSet.Xvar = Model.PlotSet.Xvar;
            PlotSet.Yvar = Model.PlotSet.Yvar;
            PlotSet.Xlog = Model.PlotSet.Xlog;
            PlotSet.Ylog = Model.PlotSet.Ylog;
            PlotSet.Xgrid = Model.PlotSet.Xgrid;
            PlotSet.Ygrid = Model.PlotSet.Ygrid;
            PlotSet.Xfont = Model.PlotSet.Xfont;
            PlotSet.Yfont = Model.PlotSet.Yfont;
            PlotSet.CIRange = Model.PlotSet.CIRange;
            PlotSet.CIBrightness = Model.PlotSet.CIBrightness;
            PlotSet.CIWeight = Model.PlotSet.CIWeight;
        }

        /// <summary>
        /// Rebuilds the model's slider and output lists from the stored ones, keeping only entries
        /// whose symbol name still exists in the model and is allowed in that list.
        /// </summary>
        public void ApplyReportSettings()
        {
            Model.ReportSet.Sliders.Clear();
            Model.ReportSet.Outputs.Clear();

            foreach (TSlider s in ReportSet.Sliders)
            {
                // The new slider is only used if all checks below pass; a skipped entry is simply
                // discarded.
                TSlider slider = new TSlider();
                if (s.Symbol != null)
                {
                    if (Model.Symbols.ContainsKey(s.Symbol.FullName))
                    {
                        // Sliders are limited to writable symbols that are neither variables nor
                        // TOptConstant and do not belong to the system object; for example, a
                        // writable parameter passes while a read-only one is skipped.
                        if (s.Symbol.ReadOnly) continue;
                        if (s.Symbol is TVariable) continue;
                        if (s.Symbol is TOptConstant) continue;
                        if (s.Symbol.Object is TSystem) continue;

                        // The slider points at the model's instance of the symbol, while range,
                        // log scale and Evt are copied from the stored slider.
                        slider.Symbol = Model.Symbols[s.Symbol.FullName];
                        slider.Min = s.Min;
                        slider.Max = s.Max;
                        slider.Log = s.Log;
                        slider.Evt = s.Evt;
                        Model.ReportSet.Sliders.Add(slider);
                    }
                }
            }

            foreach (TOutval o in ReportSet.Outputs)
            {
                TOutval outval = new TOutval();
                if (o.Symbol != null)
                {
                    if (Model.Symbols.ContainsKey(o.Symbol.FullName))
                    {
                        // Outputs keep only symbols outside the system object that are read-only
                        // or variables, the opposite of the slider rule; a writable non-variable
                        // symbol goes to sliders, not outputs.
                        if (o.Symbol.Object is TSystem) continue;
                        if (!o.Symbol.ReadOnly && !(o.Symbol is TVariable)) continue;

                        outval.Symbol = Model.Symbols[o.Symbol.FullName];
                        Model.ReportSet.Outputs.Add(outval);
                    }
                }
            }
        }

        public void ExtractReportSettings()
        {
            // The stored lists are cleared and refilled from the model, so slider entries hold the
            // model's symbol references directly.
            ReportSet.Sliders.Clear();
            ReportSet.Outputs.Clear();

            foreach (TSlider s in Model.ReportSet.Sliders)
            {
                TSlider slider = new TSlider();
                slider.Symbol = s.Symbol;
                slider.Min = s.Min;
                slider.Max = s.Max;
                slider.Log = s.Log;
                slider.Evt = s.Evt;
                ReportSet.Sliders.Add(slider);
            }

            foreach (TOutval o in Model.ReportSet.Outputs)
            {
                TOutval outval = new TOutval();
                outval.Symbol = o.Symbol;
                ReportSet.Outputs.Add(o);
            }
        }

        public void ApplySimFitSettings()
        {
            // The profile event object is rebound by Name through Model.Objects and the profile
            // variable by FullName through Model.Symbols; either becomes null if the model no
            // longer has it.
            if (SimSet.Profile.EventObject != null)
            {
                if (Model.Objects.ContainsKey(SimSet.Profile.EventObject.Name))
                    SimSet.Profile.EventObject = Model.Objects[SimSet.Profile.EventObject.Name];
                else
                    SimSet.Profile.EventObject = null;
            }

            if (SimSet.Profile.ProfileVar != null)
            {
                if (Model.Symbols.ContainsKey(SimSet.Profile.ProfileVar.FullName))
                    SimSet.Profile.ProfileVar = (TVariable)Model.Symbols[SimSet.Profile.ProfileVar.FullName];
                else
                    SimSet.Profile.ProfileVar = null;
            }

            // The model takes the stored system settings before the simulator settings are copied.
            Model.Sys = SystemInfo;

            Model.Simulator.Settings.IntMethod = SimSet.IntMethod;
            Model.Simulator.Settings.Xres = SimSet.Xres;
            Model.Simulator.Settings.dXint = SimSet.dXint;
            Model.Simulator.Settings.dXfac = SimSet.dXfac;
            Model.Simulator.Settings.Yerr = SimSet.Yerr;
            Model.Simulator.Settings.Xerr = SimSet.Xerr;
            // Called after the step and tolerance fields are set and before the presets;
            // SimSet.Xend is not copied, so the simulator's end point comes from this call.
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
            Model.Fitter.Settings.Mode = FitSet.Mode;
            Model.Fitter.Settings.Mods = FitSet.Mods;
            Model.Fitter.Settings.Bayes = FitSet.Bayes;
            Model.Fitter.Settings.PorrBayes = FitSet.PorrBayes;
            Model.Fitter.Settings.Stop = FitSet.Stop;
            Model.Fitter.Settings.MaxIter = FitSet.MaxIter;
            Model.Fitter.Settings.OutIter = FitSet.OutIter;
            Model.Fitter.Settings.PFactor = FitSet.PFactor;

            // Both model correlation tables are rebuilt from scratch; only the numeric values are
            // passed on, with the fourth argument choosing the population table for Porr entries.
            Model.Corr.Clear();
            Model.Porr.Clear();

            // sync correlation with Corr and Porr
            foreach (KeyValuePair<Tuple<string, string>, TCorrelation> pair in Corr)
                Model.SetCorrelation(pair.Key.Item1, pair.Key.Item2, pair.Value.Value);

            foreach (KeyValuePair<Tuple<string, string>, TCorrelation> pair in Porr)
                Model.SetCorrelation(pair.Key.Item1, pair.Key.Item2, pair.Value.Value, true);
        }

        public void ExtractSimFitSettings()
        {
            // SystemInfo is replaced by the model's system object, and the end time's current
            // value is saved into Vbak.
            SystemInfo = Model.Sys;
            SystemInfo.Tend.Vbak = SystemInfo.Tend.Value;

            SimSet.IntMethod = Model.Simulator.Settings.IntMethod;
            SimSet.Xres = Model.Simulator.Settings.Xres;
            SimSet.dXint = Model.Simulator.Settings.dXint;
            SimSet.dXfac = Model.Simulator.Settings.dXfac;
            SimSet.Yerr = Model.Simulator.Settings.Yerr;
            SimSet.Xerr = Model.Simulator.Settings.Xerr;
            // Set to zero instead of being read back, which matches ApplySimFitSettings leaving
            // the end point to SmartXend.
            SimSet.Xend = 0.0;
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
            FitSet.Mode = Model.Fitter.Settings.Mode;
            FitSet.Mods = Model.Fitter.Settings.Mods;
            FitSet.Bayes = Model.Fitter.Settings.Bayes;
            FitSet.PorrBayes = Model.Fitter.Settings.PorrBayes;
            FitSet.Stop = Model.Fitter.Settings.Stop;
            FitSet.MaxIter = Model.Fitter.Settings.MaxIter;
            FitSet.OutIter = Model.Fitter.Settings.OutIter;
            FitSet.PFactor = Model.Fitter.Settings.PFactor;

            // The model keeps plain doubles per name pair; each one is wrapped again in a
            // TCorrelation through SetCorrelation, with Fitted left false.
            Corr.Clear();
            Porr.Clear();

            // sync Corr and Porr with correlation
            foreach (KeyValuePair<Tuple<string, string>, double> pair in Model.Corr)
                SetCorrelation(pair.Key.Item1, pair.Key.Item2, pair.Value);

            foreach (KeyValuePair<Tuple<string, string>, double> pair in Model.Porr)
                SetCorrelation(pair.Key.Item1, pair.Key.Item2, pair.Value, true);
        }

        /// <summary>
        /// Rebinds cross-references inside the model itself: each object's event object by Name,
        /// and each parameter's ScalerSymbol by FullName, setting them to null when the target no
        /// longer exists.
        /// </summary>
        public void Validate()
        {
            foreach (TObject o in Model.Objects.Values)
            {
                if (o.EventObject != null)
                {
                    if (Model.Objects.ContainsKey(o.EventObject.Name))
                        o.EventObject = Model.Objects[o.EventObject.Name];
                    else
                        o.EventObject = null;
                }

                // Materialised with ToList before the loop, so the loop works on a fixed list of
                // the object's parameters.
                List<TSymbol> parmList = (from TSymbol s in o.Symbols.Values where s is TParameter select s).ToList();

                foreach (TSymbol s in parmList)
                {
                    TParameter p = (TParameter)s;
                    if (p.ScalerSymbol != null)
                    {
                        if (Model.Symbols.ContainsKey(p.ScalerSymbol.FullName))
                            p.ScalerSymbol = (TVariable)Model.Symbols[p.ScalerSymbol.FullName];
                        else
                            p.ScalerSymbol = null;
                    }
                }
            }
        }

        /// <summary>
        /// Orders the two names so that (k2, k1) and (k1, k2) share the key (k1, k2), then either
        /// adds a new TCorrelation or updates the existing one in place; pop picks Porr over Corr.
        /// </summary>
        public void SetCorrelation(string parm1, string parm2, double corr, bool pop = false, bool fitted = false)
        {
            if (String.Compare(parm1, parm2) > 0) MathExt.Swap(ref parm1, ref parm2);
            var key = new Tuple<string, string>(parm1, parm2);

            // Built on every call but stored only when the key is new; a symbol that is not a
            // TParameter becomes a null parameter through the as cast.
            TCorrelation c = new TCorrelation(Model.Symbols[parm1] as TParameter, Model.Symbols[parm2] as TParameter, corr, fitted);

            if (pop)
            {
                if (!Porr.ContainsKey(key))
                {
                    Porr.Add(key, c);
                }
                else
                {
                    // Updating in place keeps the same TCorrelation object, so any other holder of
                    // it sees the new value.
                    Porr[key].Value = corr;
                    Porr[key].Fitted = fitted;
                }
            }
            else
            {
                if (!Corr.ContainsKey(key))
                {
                    Corr.Add(key, c);
                }
                else
                {
                    Corr[key].Value = corr;
                    Corr[key].Fitted = false;
                }
            }
        }

        /// <summary>
        /// Uses the same name ordering as SetCorrelation, so argument order does not matter;
        /// returns null when the pair has no entry in the chosen table.
        /// </summary>
        public TCorrelation GetCorrelation(string parm1, string parm2, bool pop = false)
        {
            if (String.Compare(parm1, parm2) > 0) MathExt.Swap(ref parm1, ref parm2);
            var key = new Tuple<string, string>(parm1, parm2);

            if (pop)
            {
                if (Porr.ContainsKey(key))
                    return Porr[key];
            }
            else
            {
                if (Corr.ContainsKey(key))
                    return Corr[key];
            }
            return null;
        }

        public void DeleteCorrelationKey(string objName, Dictionary<Tuple<string, string>, TCorrelation> cors)
        {
            // Matches on the object name plus a dot, so for object A the name A.k matches but AB.k
            // does not. Keys are copied to a list first because removing entries while enumerating
            // the dictionary's keys would throw.
            List<Tuple<string, string>> keys = cors.Keys.Where(key => key.Item1.StartsWith(objName + ".") || key.Item2.StartsWith(objName + ".")).ToList();

            foreach (Tuple<string, string> key in keys)
            {
                cors.Remove(key);
            }
        }

        public void UpdateCorrelationKey(string oldObjName, string newObjName, Dictionary<Tuple<string, string>, TCorrelation> cors)
        {
            // Selects the same keys as DeleteCorrelationKey, then moves each value to a renamed
            // key; Dictionary.Add throws if the renamed key already exists.
            List<Tuple<string, string>> keys = cors.Keys.Where(key => key.Item1.StartsWith(oldObjName + ".") || key.Item2.StartsWith(oldObjName + ".")).ToList();

            foreach (Tuple<string, string> key in keys)
            {
                TCorrelation c = cors[key];
                cors.Remove(key);
                Tuple<string, string> newkey = UpdateKeyName(oldObjName, newObjName, key);

                cors.Add(newkey, c);
            }
        }

        /// <summary>
        /// Replaces the old object prefix in whichever names carry it, then reorders the pair. For
        /// example, renaming A to Z turns (A.k, B.m) into (Z.k, B.m), and since Z.k sorts after B.m
        /// the result is (B.m, Z.k).
        /// </summary>
        private Tuple<string, string> UpdateKeyName(string oldObjName, string newObjName, Tuple<string, string> key)
        {
            Tuple<string, string> newkey;

            if (key.Item1.StartsWith(oldObjName + "."))
            {
                string item1 = key.Item1.Replace(oldObjName + ".", newObjName + ".");
                string item2 = key.Item2.StartsWith(oldObjName + ".") ? key.Item2.Replace(oldObjName + ".", newObjName + ".") : key.Item2;

                if (String.Compare(item1, item2) > 0)
                    newkey = new Tuple<string, string>(item2, item1);
                else
                    newkey = new Tuple<string, string>(item1, item2);
            }
            else if (key.Item2.StartsWith(oldObjName + "."))
            {
                string item2 = key.Item2.Replace(oldObjName + ".", newObjName + ".");

                // Only the second name changed, so it is compared with the untouched first name to
                // restore ascending order.
                if (String.Compare(item2, key.Item1) > 0)
                    newkey = new Tuple<string, string>(key.Item1, item2);
                else
                    newkey = new Tuple<string, string>(item2, key.Item1);
            }
            else
                throw new Exception("Key name error!");

            // The else branch throws for a key that names neither object; UpdateCorrelationKey
            // never reaches it, because it passes only keys that matched the old prefix.
            return newkey;
        }
        #endregion
    }
}
