using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.PolExp;

namespace Sysatro.Edsim.DosLib
{
    /// <summary>Creates a dosage regimen and event to be added to existing Model</summary>
    /// <remarks>IMPORTANT! If existing Model still has active event, please update the model 
    /// befoore using Analyzer.</remarks>
    public class Analyzer
    {
        public Regimen MyReg;               // the current regimen
        public double Tinsert;              // the insert time

        public EMTarget MTarget;            // sets method to minmax or average

        public ELTarget LTarget = ELTarget.OPTIMAL;  // sets method to optimize error
        public EMTarget STarget = EMTarget.AVE_MAX;    // sets assesment target

        protected TEvent evtLoad;           // identifies the target load event 
        protected TEvent evtDose;           // identifies the target maintenance event 
        protected TEvent SevtLoad;          // identifies the target load event 
        protected TEvent SevtDose;          // identifies the target maintenance event 

        protected double Vmax;              // the max value of a simulation run
        protected double Vave;              // the ave value of a simulation run
        protected bool level;               // is set when the required level is reached

        public double Tlag;                 // the apparent absorption lag

        protected TIntegrator integrator;   // the integrator to model
        protected LinearEquation LinEqu;    // used to calculate optimum load (to attain Vmax = Prof.Vmax)
        private Stopwatch sw;                   // used to monitor time

        public double Eps = 0.0001;         // maximum discrepancy between target and calculated
        public int ITmax = 5;               // maximum number of iterations

        public int TimeOut = 10000;         // the maximum time before aborting

        public TWorkModel Model; 
        public TInput Input;
        public TVariable MyVar;
        public TVariable MyAuc;
        public TVariable MyAve;

        public delegate void AliveHandler();
        public event AliveHandler Alive;
        protected void IsAlive()
        {
            if (Alive != null) Alive();
        }
        public Analyzer(Regimen reg)
        {
            Model = TWorkModel.CreateFromXMLString(reg.SModel.GetXML());
            Input = (TInput)Model.Objects[reg.SInput.Name];
            MyVar = Model.Variables[reg.SMyVar.FullName];
            MyReg = reg;

            if (MyReg.User == null)
            {
                // calculate profile parameters
                MyReg.User = new Regimen(reg);
            }

            if (MyReg.User.ProfileS.Vmax == 0)
            {
                // calculate some profile parms if needed
                MyReg.User.CalcProf();
            }

            if (!System.Diagnostics.Debugger.IsAttached)
            {
                Model.Simulator.MonitorEvent += new Monitor(Monitor);
            }

            AttachIntegrator();

            // turn peak detection off for all vars
            foreach (TDifVariable var in Model.DifVariables.Values)
            {
                var.DetectPeak = false;
                var.DetectSS = false;
            }

            // turn peak detection on for only profile variable
            if (MyVar is TDifVariable)
            {
                (MyVar as TDifVariable).DetectPeak = true;
            }
            else if (MyVar.DependVar != null)
            {
                MyVar.DependVar.DetectPeak = true;
            }

            // set the simulator's preset type 
            Model.Simulator.Settings.Preset = Preset.Profiling;
            Model.Simulator.Settings.Preset.UseProfile = false;
            Model.Simulator.Settings.Preset.AbortOnSS = false;
            Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;
            Model.Simulator.Settings.Preset.DetectPeak = PeakDetect.None;

            Model.Simulator.Settings.Profile.EventObject = Input;
            Model.Simulator.Settings.Profile.ProfileVar = MyVar;

            // set the level variable
            Model.Sys.LevelVariable = MyVar;
            MyVar.Level = reg.User.ProfileS.Vmin;

            // set the event variables

            LinEqu = new LinearEquation();
            sw = new Stopwatch();
            evtLoad = evtDose = null;           // these are the active events
            SevtLoad = SevtDose = null;         // these are the stored events

            if (MyReg.User.Ndos == 1 && MyReg.MTarget != Sysatro.Edsim.PolExp.EMTarget.AVE)
            {
                if (Input.Events.Count > 0)
                {
                    // A single-dose regimen without an average target only sets a load event,
                    // taken as the last input event.
                    evtLoad = Input.Events[Input.Events.Count - 1];
                    SevtLoad = MyReg.SInput.Events[MyReg.SInput.Events.Count - 1];
                }
            }
            else if (Input.Events.Count > 1)
            {
                // Otherwise the last two input events are the load and maintenance events; fewer
                // than two leaves both null and Optimize does nothing.
                evtLoad = Input.Events[Input.Events.Count - 2];
                SevtLoad = MyReg.SInput.Events[MyReg.SInput.Events.Count - 2];

                evtDose = Input.Events[Input.Events.Count - 1];
                SevtDose = MyReg.SInput.Events[MyReg.SInput.Events.Count - 1];
            }

            if (evtLoad != null)
            {
                /* move events to after other events in the model
                 * leave standard regiments to preceed user specific events
                 */                                                        
                Tinsert = evtLoad.Tnul;    // store for later use
                // The insert time is pushed past the last event belonging to another object, one
                // user interval later, so the user doses follow standard regimens.
                var prev = Model.Events.LastOrDefault(e => e.Object.Name != Input.Name);
                if (prev != null && prev.Tnul > Tinsert) Tinsert = prev.Tnul + MyReg.User.Tint;

                // Both events are moved out by the maximum interval so they stay out of the
                // baseline run up to Tinsert.
                evtLoad.Tnul += MyReg.TintMax;
                if (evtDose != null) evtDose.Tnul += MyReg.TintMax;

                if (evtLoad.DelaySymbol != null)
                {
                    Tlag = evtLoad.DelaySymbol.Value;
                }
                else
                {
                    Tlag = MyReg.User.Tlag;
                }
            }
        }
        /// <summary>Optimize the dosage regiment to achive average level =  Vave, OR peak-to-trough  time interval from 
        /// MINmax time into the profile = Tmin, and Tmax + MINmax = Ttop</summary>
        public virtual void Optimize(double[] doses = null, double offset = 0)
        {
            Analyzer a = null;

            if (evtLoad == null)
            {
                return;
            }
            
            sw.Start();
            
            switch(MyReg.MTarget)
            {
                case EMTarget.AVE:
                    {
                        // The work is done on a fresh analyzer built from the same regimen, so
                        // this instance's model is never simulated; only the resulting events are
                        // copied back.
                        a = new AnaAve(MyReg);
                        break;
                    }
                default:
                    {
                        a = new AnaMinMax(MyReg);
                        break;
                    }
            }

            a.Optimize(doses, offset);

            this.Tinsert = a.Tinsert;

            // Practical rounding applies only when the user load differs from the regimen load and
            // a list of allowed amounts is given.
            if (MyReg.User.Load != MyReg.Load && doses != null)
            {
                CalcPractical(a.evtLoad, doses);
            }
            
            // move to the standard regimen later
            evtLoad.Eval = a.evtLoad.Eval;
            evtLoad.Tnul = a.evtLoad.Tnul;
            if (evtDose != null) evtDose.Tnul = a.evtDose.Tnul;
            
            // Results are written to the stored regimen events; a zero load or zero maintenance
            // amount removes that event from the stored input.
            SevtLoad.Eval = evtLoad.Eval;
            SevtLoad.Tnul = evtLoad.Tnul;
            if (SevtDose != null) SevtDose.Tnul = evtDose.Tnul;
            
            if (SevtLoad.Eval == 0)
            {
                this.MyReg.SInput.Events.Remove(this.SevtLoad);
            }
            if (SevtDose != null && SevtDose.Eval == 0)
            {
                this.MyReg.SInput.Events.Remove(this.SevtDose);
            }
        }
        public void Round()
        {
            RoundEvents(4, 4, 4, SevtLoad, SevtDose);
        }
        /// <summary>Makes a profiling run based on chosen variable</summary>
        /// <param name="simProc">Set to OutputEvent</param>
        /// <language>C#</language>
        protected void PrepareModel(SimOutput simProc = null, bool reset=true)
        {
            // Without reset, the current model state is kept and only event handlers are cleared,
            // so a search continues from the state reached by the previous run.
            if (reset)
            {
                Model.Reset();
                Model.StoreState();
            }
            Model.Simulator.ClearEvents(true);

            if (simProc != null)
                Model.Simulator.OutputEvent += simProc;

            if (reset)
                Model.Simulator.Reset();
        }
        /// <summary>Attach an integator to the input variable</summary>
        /// <remarks>Requires that the Input has an Event index 0 to get Evaluation units</remarks>
        /// <language>C#</language>
        protected void AttachIntegrator()
        {
            double i = 1;
            string s = "";
            do
            {
                // Picks the first free name Integrator01, Integrator02 and so on, so repeated
                // analyzers on one model do not clash.
                s = "Integrator" + (i++).ToString("00");
            }
            while (Model.Objects.ContainsKey(s));

            integrator = new TIntegrator();
            Model.AddObject(s, integrator);
            integrator.Externals["M"].ExtName = MyVar.Name;
            integrator.EventObject = Input;
            Model.Link(MyVar.Object, integrator);
            Model.Build(false);

            this.MyAuc = integrator.Variables["AUC"];
            this.MyAve = integrator.Variables["AVE"];
        }
        /// <summary>Simulates the model</summary>
        /// <param name="Tend">The end time of the simulation</param>
        /// <param name="restore">Restores the model to its previous model state</param>
        /// <returns>true if model state was restored</returns>
        /// <language>C#</language>
        protected bool RunSim(double Tend, bool restore = false)
        {
            // Connected objects are refreshed only when the end time changes.
            bool action = (Tend != Model.Simulator.Settings.Xend);
            Model.Simulator.Settings.Xend = Tend;
            if (action) Model.ConnectedObjects();
            Model.ExpandEvents();
            // Cleared here and set by an output handler when the level is crossed; the return
            // value reports that flag.
            level = false;
            Model.Simulator.Run(SimMode.Standard, restore);
            return level;
        }
        /// <summary>Calculates dose in preset amounts</summary>
        /// <remarks> To break strong coupling of practical dosing variables. e.g. if loading dose
        ///           is a proportion of maintenance dose, it will change if the maintenance dose changes.
        ///           To break this coupling, maintenance dose must be rounded first</remarks>
        protected void CalcPractical(TEvent evt, double[] doses = null)
        {
            // Allowed amounts are each single unit plus every pairwise sum, so units {2, 5} allow
            // 2, 4, 5, 7 and 10.
            List<double> alloweddoses = new List<double>();
            for (int i = 0; i < doses.Length; i++)
            {
                alloweddoses.Add(doses[i]);
                for (int j = 0; j < doses.Length; j++)
                {
                    alloweddoses.Add(doses[i] + doses[j]);
                }
            }
            
            double[] units = alloweddoses.Distinct().OrderBy(unit => unit).ToArray<double>();
            // Picks the largest allowed amount not above the computed dose; DefaultIfEmpty yields
            // 0 when every allowed amount is larger.
            double newdose = units.Where(unit => unit <= evt.Eval).DefaultIfEmpty().Max();
            // With no amount below the dose, the smallest amount is taken only when it overshoots
            // by less than the dose itself, e.g. dose 3 and smallest unit 5 gives 5, but dose 2
            // and smallest unit 5 stays 0.
            if (newdose == 0 && units[0] - evt.Eval < evt.Eval)
                newdose = units[0];
            evt.Eval = newdose;
        }
        /// <summary>Updates V, Vave for the target (level or power) in reg.Load</summary>
        /// <remarks>Uses a iterative procedure designed to shift closure on the target</remarks>
        protected void ReCalcLoadVmax()
        {
            PrepareModel(LoadOutput, false);
            Model.StoreState(true);                     // 05 DEC 2015

            // declares and initializes all variables and objects
            double x1 = evtLoad.Eval, x2 = 0, x3 = 0, yp = 0;

            Model.Simulator.Settings.Preset.DetectPeak = PeakDetect.Approx;
            for (int i = 0; i < ITmax; i++)
            {
                evtLoad.Eval = x1;
                RunSim(Tinsert + MyReg.User.Ndos * MyReg.User.Tint, true);

                yp = 0;
                if (x2 != 0)
                {
                    // From the second pass on, the dose is found by linear interpolation through
                    // the last two (dose, peak) pairs, solved for the target peak.
                    yp = LinEqu.CalcParms(x2, x3, x1, Vmax).X(MyReg.User.ProfileS.Vmax);
                }
                // A non-positive interpolated dose is replaced by plain proportional scaling, e.g.
                // dose 100 giving peak 8 against target 10 yields 125.
                if (yp <= 0)
                {
                    yp = (x1 * MyReg.User.ProfileS.Vmax / Vmax);
                }

                x2 = x1;
                x3 = Vmax;
                x1 = yp;

                // Stops when the relative error of the peak against the target falls under Eps;
                // otherwise runs ITmax passes and keeps the last dose tried.
                if (Math.Abs(MyReg.User.ProfileS.Vmax - Vmax) / MyReg.User.ProfileS.Vmax < Eps) break;

            }
            Model.Simulator.Settings.Preset.DetectPeak = PeakDetect.None;
        }
        protected void ReCalcLoadVave()
        {
            PrepareModel(LoadOutput, false);
            Model.StoreState(true);                     // 05 DEC 2015

            // declares and initializes all variables and objects
            double x1 = evtLoad.Eval, x2 = 0, x3 = 0, yp = 0, dtmax = MyReg.User.Ndos * MyReg.User.Tint;

            Model.Simulator.Settings.Preset.DetectPeak = PeakDetect.Approx;
            for (int i = 0; i < ITmax; i++)
            {
                evtLoad.Eval = x1;
                RunSim(Tinsert + dtmax, true);

                yp = 0;
                if (x2 != 0)
                {
                    // Same secant step as the peak search, but matched on the running average
                    // instead of the peak.
                    yp = LinEqu.CalcParms(x2, x3, x1, Vave).X(MyReg.User.ProfileS.Vave);
                }
                if (yp <= 0)
                {
                    yp = (x1 * MyReg.User.ProfileS.Vave / Vave) ;
                }

                x2 = x1;
                x3 = Vave;
                x1 = yp;

                // Divides by the target average, so a zero target gives a non-finite ratio and the
                // loop runs all ITmax passes.
                if (Math.Abs(MyReg.User.ProfileS.Vave - Vave) / MyReg.User.ProfileS.Vave < Eps) break;

            }
            Model.Simulator.Settings.Preset.DetectPeak = PeakDetect.None;
        }
        /// <summary>Rounds values for better visibility</summary>
        private void RoundEvents(int eval, int tdur, int tint, params TEvent[] args)
        {
            foreach (TEvent evt in args)
            {
                if (evt != null)
                {
                    evt.Eval = MathExt.Round(evt.Eval, eval);
                    evt.Tdur = MathExt.Round(evt.Tdur, tdur);
                    evt.Tint = MathExt.Round(evt.Tint, tint);
                }   
            }
        }
        /// <summary>Monitors the simulator</summary>
        /// <language>C#</language>
        private void Monitor(double Tsim, ref bool abort)
        {
            // Throws rather than setting abort, so a slow run unwinds the whole optimization.
            if (sw.ElapsedMilliseconds > TimeOut)
            {
                throw new TimeOutException();
            }
        }
        protected void LoadOutput(long index, OutType outtype, ref bool abort)
        {
            IsAlive();              // check for app time-outs

            // Index 0 marks a new run, so the peak and average are reset before tracking their
            // maxima.
            if (index == 0)
                Vmax = Vave = 0;
            if (MyVar.Value > Vmax)
                Vmax = MyVar.Value;
            // The average is taken only from integration outputs.
            if (outtype == OutType.PreOn && MyAve.Value > Vave)
            {
                Vave = MyAve.Value;
            }
        }
    }          // end class
    public class AnaAve : Analyzer
    {
        public AnaAve(Regimen reg) : base(reg)
        {
            Init(reg);
        }
        private void Init(Regimen reg)
        {
            // if a new target is requested but the model has run before without resetting, we need to set this again
            MTarget = EMTarget.AVE;
            STarget = EMTarget.AVE;
            Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;

            // set the level variable to the target for faster execution
            Model.Sys.LevelVariable = MyVar;
            MyVar.Level = reg.User.ProfileS.Vave;
        }
        /// <summary>Optimize to average target</summary>
        /// <remarks>Uses 3 consecutive stages to optimize out maintenance amplitude then to dampen out elimination oscillations</remarks>
        public override void Optimize(double[] doses = null, double offset = 0)
        {
            PrepareModel();
            RunSim(Tinsert);

            // if the first dose is above Vave
            if (MyVar.Value > MyReg.User.ProfileS.Vave)
            {
                CalcTint();
            }

            // adjust for change in tint
            if (MyReg.Tint != MyReg.User.Tint)
            {
                double Tsim = Model.Sys.Tsim.Value;
                // Aligns the insert time to a whole unit after shifting by offset, e.g. Tinsert
                // 7.3 with offset 0.5 becomes 7.5.
                Tinsert = Math.Round(Tinsert + offset) - offset;
                // The model is restored before rerunning only when the new insert time lies beyond
                // the current simulation time.
                bool restore = Tinsert > Tsim;
                RunSim(Tinsert, restore);
            }

            // if level was already >= Vave before dose applied, reset to No dose
            if (MyVar.Value > MyReg.User.ProfileS.Vave)
            {
                evtLoad.Eval = 0;
            }
            else
            {
                // Reduces the load in proportion to the level already present, e.g. level at 40%
                // of the target average leaves 60% of the load.
                evtLoad.Eval = evtLoad.Eval * (1 - MyVar.Value / MyReg.User.ProfileS.Vave);
            }
            evtLoad.Tnul = Tinsert;
            if (evtDose != null) evtDose.Tnul = Tinsert;

            // Final optimization stage, Recalculation of load dose for peak to equal Vave
            if (evtLoad.Eval != 0) ReCalcLoad();

        }
        private void CalcTint()
        {
            PrepareModel(TintOutput, false);
            Model.StoreState(true);                     // 05 DEC 2015
            // Runs until the level falls through Vave, within one maximum interval; if it is never
            // crossed the stored state is restored.
            Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.Down;
            level = false;
            RunSim(Tinsert + MyReg.TintMax, true);
            if (!level) Model.RestoreState();

            evtLoad.Eval = 0;
            // The insert time becomes the time the run stopped, with no load given.
            Tinsert = Model.Sys.Tsim.Value;

            Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;
        }
        private void ReCalcLoad()
        {
            PrepareModel(LoadOutput, false);
            Model.StoreState(true);                     // 05 DEC 2015

            // declares and initializes all variables and objects
            double x1 = evtLoad.Eval, yp = 0;

            Model.Simulator.Settings.Preset.DetectPeak = PeakDetect.Exact;
            for (int i = 0; i < ITmax; i++)
            {
                evtLoad.Eval = x1;
                RunSim(Tinsert + MyReg.User.Tdur, true);

                yp = 0;
                // Scales the load so the peak in the first dose duration matches the target
                // average.
                yp = (x1 * MyReg.User.ProfileS.Vave / Vmax);

                x1 = yp;

                if (Math.Abs(MyReg.User.ProfileS.Vave - Vmax) / MyReg.User.ProfileS.Vave < Eps) break;

            }

            Model.Simulator.Settings.Preset.DetectPeak = PeakDetect.None;
        }
        private void TintOutput(long index, OutType outtype, ref bool abort)
        {
            if (outtype == OutType.Down)
            {
                // A Down output means the level was crossed, so the run stops there and the
                // crossing is recorded.
                abort = true;
                level = true;
            }
        }
    }          // end class
    public class AnaMinMax : Analyzer
    {
        public AnaMinMax(Regimen reg) : base(reg)
        {
            Init(reg);
        }
        private void Init(Regimen reg)
        {
            MTarget = EMTarget.AVE_MIN;
            STarget = EMTarget.AVE_MIN;
            Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;

            // set the level variable to the target for faster execution
            Model.Sys.LevelVariable = MyVar;
            MyVar.Level = reg.User.ProfileS.Vmin;
        }
	    /// <summary>Optimize to MinMax target</summary>
        /// <remarks>First delays the regimen to include earlier dose in trough, 
        /// then optimize out iterative amplitude decay</remarks>
        public override void Optimize(double[] doses = null, double offset = 0)
        {
            PrepareModel();
            RunSim(Tinsert);

            // if the first dose is above Vmin
            if (MyVar.Value > MyReg.User.ProfileS.Vmin)
            {
                CalcTint();
            }
            
            // adjust for change in tint
            if (MyReg.Tint != MyReg.User.Tint)
            {
                double Tsim = Model.Sys.Tsim.Value;
                Tinsert = Math.Round(Tinsert + offset) - offset;
                bool restore = Tinsert > Tsim;
                RunSim(Tinsert, restore);
            }

            evtLoad.Tnul = Tinsert;
            // The first maintenance dose follows the load by one user interval.
            if (evtDose != null) evtDose.Tnul = Tinsert + MyReg.User.Tint;

            ReCalcLoadVmax();
        }
        private void CalcTint()
        {
            PrepareModel(TintOutput, false);
            Model.StoreState(true);                     // 05 DEC 2015

            Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.Down;
            level = false;
            
            double Tsim = Model.Sys.Tsim.Value;
            RunSim(Tinsert + MyReg.TintMax, true);

            // restore model state
            if (!level) Model.RestoreState();

            // When the dose is delayed, the load takes the maintenance amount.
            if (evtDose != null)
                evtLoad.Eval = evtDose.Eval;

            Tinsert = Model.Sys.Tsim.Value;

            Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;

            if (Tlag > 0)
            {
                // The insert is moved earlier by the absorption lag so the delayed dose reaches
                // the trough on time.
                Tinsert -= Tlag;
                bool restore = Tinsert > Tsim;
                RunSim(Tinsert, restore);
            }
        }
        private void TintOutput(long index, OutType outtype, ref bool abort)
        {
            if (outtype == OutType.Down)
            {
                abort = true;
                level = true;
            }
        }
    }          // end class
}
