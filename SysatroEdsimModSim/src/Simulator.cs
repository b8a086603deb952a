/*
 * Runs a time simulation of a TModel. Build creates the settings and state, Reset prepares the
 * model, the statistics and the chosen stepper, and Run walks the output targets through SimStep.
 * SimStep asks State.CalcStep for the next stopping point (observation, profile observation,
 * on/off event or abort), advances to it with the stepper delegate, and reports through
 * OutputEvent. The RK4 steppers share the State arrays (X0/Y0, X1/Y1, X2/Y2, dY, dY0, dY1) with
 * peak and level detection, which step back to a turning point or crossing, report it, then
 * restore the saved state. A 100 ms timer raises MonitorEvent on the timer's own thread, and every
 * loop polls the shared Abort flag.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Timers;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.ModSim
{
    /// <summary>
    /// Approx reports a turning point at the start of the step in which the increment changed sign;
    /// Exact first narrows the turning point down to Settings.Xerr with extra RK4 steps.
    /// </summary>
    public enum PeakDetect { None, Approx, Exact }
    /// <summary>
    /// Selects which crossings of State.Ytrg through its Level are reported; ExecDetectTrig shows
    /// how each value maps to a crossing direction.
    /// </summary>
    public enum LevelDetect { None, Down, Up, Both }

    /// <summary>
    /// Reset turns this choice into the stepper delegate.
    /// </summary>
    public enum IntMethod { NONInt, RK4Fixed, RK4Adaptive }
    public enum SimMode { Standard, Deviation, Derivative, Confidence }
    
    public delegate void Stepper(double X);
    /// <summary>
    /// Receives the current simulation time; a handler may set abort to stop the run.
    /// </summary>
    public delegate void Monitor(double Tsim, ref bool abort);
    /// <summary>
    /// Receives a running output index taken from State.OutIndex, the kind of output, and an abort
    /// flag the handler may set.
    /// </summary>
    public delegate void SimOutput(long index, OutType outtype, ref bool abort);
    /// <summary>
    /// Returned by State.CalcStep to say why the step target was shortened; SimStep handles
    /// Obs/Pro, On/Off and Abort, and gives no special treatment to any other value.
    /// </summary>
    public enum SimStop { Not = 0, Obs = 1, Pro = 2, On = 3, Off = 4, Abort = 5 }

    public class Simulator
    {
        public TModel Model = null;
        public SimSet Settings = null;
        public Stats Stats = null;
        /// <summary>
        /// Model, Settings and State stay null until Build is called, so Reset and Run need Build
        /// first.
        /// </summary>
        public State State = null;
        
        public SimMode Mode = SimMode.Standard;

        /// <summary>
        /// Set by output or monitor handlers, or by SimStep on a CalcStep abort; each stepping loop
        /// checks it and stops early.
        /// </summary>
        public bool Abort = false;

        public event SimOutput OutputEvent;
        /// <summary>
        /// Holds the OutputEvent handlers while ClearEvents has removed them.
        /// </summary>
        private event SimOutput _OutputEvent;
        public event Monitor MonitorEvent;
        private event Monitor _MonitorEvent;

        private System.Timers.Timer timer;

        private Stepper stepper;
        
        /// <summary>
        /// Fractions of the step size at which the three later RK4 stages are evaluated: half,
        /// half, full.
        /// </summary>
        double[] rkf = { 0, 0.5, 0.5, 1 };

        /// <summary>
        /// Used by ExecDetectTrig to interpolate linearly to the time of a level crossing.
        /// </summary>
        private LinearEquation LinEqu;

        /// <summary>
        /// Only exists during a non-Standard Run; SimOutput refreshes it before each output.
        /// </summary>
        private Sensitivity Sensi = null;

        public Simulator()
        {
            Stats = new Stats();
            LinEqu = new LinearEquation();

            // The timer fires every 100 ms, but Run only starts it when MonitorEvent has
            // subscribers.
            timer = new System.Timers.Timer(100);
            timer.Elapsed += new ElapsedEventHandler(Monitor);
        }
        
        /// <summary>
        /// Moves the output handlers (or, with output false, the monitor handlers) into the private
        /// stash so the simulator raises nothing. Calls must alternate with RestoreEvents, since a
        /// second ClearEvents stashes the event that is by then empty.
        /// </summary>
        public void ClearEvents(bool output = true)
        {
            if (output)
            {
                _OutputEvent = null;
                if (OutputEvent != null)
                    foreach (SimOutput d in OutputEvent.GetInvocationList())
                        this._OutputEvent += d;
                OutputEvent = null;
            }
            else
            {
                _MonitorEvent = null;
                if (MonitorEvent != null)
                    foreach (Monitor d in MonitorEvent.GetInvocationList())
                        this._MonitorEvent += d;
                MonitorEvent = null;
            }
        }

        /// <summary>
        /// Puts the stashed handlers back; any handler subscribed between ClearEvents and this call
        /// is discarded, because the public event is set to null first.
        /// </summary>
        public void RestoreEvents(bool output = true)
        {
            if (output)
            {
                OutputEvent = null;
                if (_OutputEvent != null)
                    foreach (SimOutput d in _OutputEvent.GetInvocationList())
                        OutputEvent += d;
                _OutputEvent = null;
            }
            else
            {
                MonitorEvent = null;
                if (_MonitorEvent != null)
                    foreach (Monitor d in _MonitorEvent.GetInvocationList())
                        MonitorEvent += d;
                _MonitorEvent = null;
            }
        }

        /// <summary>
        /// Creates a new SimSet and State from the model, which replaces any earlier settings.
        /// </summary>
        public void Build(TModel model)
        {
            this.Model = model;
            this.Settings = new SimSet(model);
            this.State = new State(model, Settings);
        }

        /// <summary>
        /// Derives the end time when the model's Tend is 0. Example: last event at Texe 10, last
        /// event with Tint &gt; 0 has Tint 2, last observation at 20, so Xend = 10 + 3·2 = 16 and
        /// then max(16, 1.1·20) = 22. With no events and no observations it falls back to 24.
        /// </summary>
        public void SmartXend()
        {
            Settings.Xend = Model.Sys.Tend.Value;
            
            if (Settings.Xend == 0)
            {
                TObservation obs = Model.Observations.LastOrDefault();
                TEvent evt = Model.Events.LastOrDefault();
                // This can be a different event from evt: evt is the very last event, evt2 the
                // last one that has a positive interval.
                TEvent evt2 = Model.Events.LastOrDefault(e => e.Tint > 0);
                if (evt != null)
                    if (evt2 != null)
                        Settings.Xend = evt.Texe + 3 * evt2.Tint;
                    else
                        Settings.Xend = 1.1 * evt.Texe;
                if (obs != null)
                    Settings.Xend = Math.Max(Settings.Xend, 1.1 * obs.Tobs);
                if (Settings.Xend == 0)
                    Settings.Xend = 24;
            }
        }
        
        /// <summary>
        /// Must run before stepping, because it sets the end time, resets and presimulates the
        /// model, clears Stats, and chooses the stepper.
        /// </summary>
        public void Reset()
        {
            if (Settings.Xend == 0)
                Settings.Xend = 24;

            // Tend is written before Model.Reset so that the model sees the end time in use.
            Model.Sys.Tend.Value = Settings.Xend;

            Model.Reset();
            Model.PreSim();

            Stats.Initialize(Settings);
            State.Initialize();
            // X1/Y1 is the state at the start of the next step; steppers and detectors return to
            // it.
            State.Copy(ref State.X1, ref State.Y1);

            switch (Settings.IntMethod)
            {
                case IntMethod.NONInt:
                    stepper = NONInt;
                    break;
                case IntMethod.RK4Fixed:
                    stepper = RK4Fixed;
                    break;
                case IntMethod.RK4Adaptive:
                    stepper = RK4Adaptive;
                    break;
            }

            // Observation cursors start from the first observation again on each run.
            Model.IntVariables.Values.ToList().ForEach(v => v.ObservationIndex = 0);

            // Set up profile observations if profile model is used

            if (Settings.Preset.UseProfile && Settings.Profile.ProfileVar != null)
            {
                // A plain TVariable is replaced by its DependVar; the type check is exact, so a
                // subclass such as a TDifVariable is kept unchanged. If no usable variable
                // remains, profiling is turned off for this and later runs.
                TObject evtObj = Settings.Profile.EventObject;
                TVariable profileVar = Settings.Profile.ProfileVar;
                double Ttop = Settings.Profile.Ttop;
                double Tdal = Settings.Profile.Tdal;
                if (profileVar.GetType() == typeof(TVariable))
                    profileVar = Settings.Profile.ProfileVar.DependVar;
                if (profileVar != null)
                {
                    Model.ProfileObservations(evtObj, (TDifVariable)profileVar, Ttop, Tdal);
                    Settings.Profile.ProfileVar = profileVar;
                }
                else
                    Settings.Preset.UseProfile = false;
            }
        }
        
        /// <summary>
        /// With restore false, Run simulates from the reset state; with restore true, it continues
        /// from a state saved in the model.
        /// </summary>
        public void Run( SimMode mode = SimMode.Standard, bool restore = false)
        {
            Mode = mode;

            Abort = false;

            // The monitor timer runs only when a handler exists, so no timer work is done
            // otherwise.
            if (MonitorEvent != null)
                timer.Start();
            else
                timer.Stop();

            Stopwatch stopWatch = Stopwatch.StartNew();

            // A non-Standard mode builds and analyzes a Sensitivity for this run. In Standard mode
            // the model is reset through Sensitivity.ResetModel unless a Sensitivity object still
            // exists.
            if (Mode != SimMode.Standard)
            {
                Sensi = new Sensitivity(this);
                Sensi.Analyze();
            }
            else if (Sensi == null)
                Sensitivity.ResetModel(Model);
            
            try
            {
                Reset();

                // Example: Xend 24 and Xres 48 give dX 0.5, so NormOutput targets 0, 0.5, …, 24,
                // which is Xres + 1 points.
                double dX = Settings.Xend / Settings.Xres;

                if (Settings.Preset.NormOutput)
                    for (int i = 0; i <= Settings.Xres; i++)
                    {
                        SimStep(i * dX);
                        if (Abort) break;
                    }
                else
                {
                    if (restore)
                    {
                        // Resumes from the saved model state, copies it into X1/Y1 as the step
                        // start, and re-executes the RunOn/RunOff events that come before
                        // EventIndex.
                        Model.RestoreState();
                        State.Copy(ref State.X1, ref State.Y1);
                        // Restore input events

                        Model.CalcNorm();
                        
                        for (int i = 0; i < Model.EventIndex; i++)
                        {
                            TEvent e = Model.Events[i];
                            if (e.Type == EventType.RunOn || e.Type == EventType.RunOff)
                                e.Execute();
                        }
                    }

                    // Reset for derivative simulation 

                    LevelDetect ltmp = Settings.Preset.DetectLevel;

                    // Level detection is off for the four short steps and is restored afterwards.
                    // Each step moves 1/60 of a time unit beyond the current X1, and then one
                    // SimStep runs to Xend.
                    Settings.Preset.DetectLevel = LevelDetect.None;

                    dX = 1.0 / 60.0;

                    for (int i = 1; i <= 4; i++)
                    {
                        SimStep(State.X1 + i * dX);
                        if (Abort) break;
                    }

                    Settings.Preset.DetectLevel = ltmp;

                    if (!Abort)
                        SimStep(Settings.Xend);
                }
            }
            finally
            {
                // After an abort, Tend is cut back to the time actually reached, so later code
                // sees the shortened run.
                if (Abort)
                {
                    Model.Sys.Tend.Value = Model.Sys.Tsim.Value;
                }

                if (Mode != SimMode.Standard)
                {
                    Sensi = null;
                }

                // Removes the profile observations that Reset added.
                if (Settings.Preset.UseProfile)
                    Model.RestoreObservations();

                Stats.CPUtime = stopWatch.ElapsedMilliseconds;
                timer.Stop();
            }
        }

        /// <summary>
        /// The model output is always produced; the event gets the current OutIndex, which then
        /// increases, so indices count only the outputs that had a subscriber. The result is false
        /// once Abort is set, which callers use to stop.
        /// </summary>
        public bool SimOutput(OutType outType)
        {
            Model.Output(outType, null);
            if (OutputEvent != null)
            {
                if (Mode != SimMode.Standard)
                    if (Sensi != null)
                        Sensi.UpdateModel();
                OutputEvent(State.OutIndex++, outType, ref Abort);
            }
            return !Abort;
        }

        /// <summary>
        /// Runs on the timer thread, alongside the stepping; when a handler sets Abort, the timer
        /// stops and the simulation loops exit at their next check.
        /// </summary>
        private void Monitor(object source, ElapsedEventArgs e)
        {
            if (MonitorEvent != null)
                MonitorEvent(Model.Sys.Tsim.Value, ref Abort);
            if (Abort)
                timer.Stop();
        }

        /// <summary>
        /// Simulate system to given time X
        /// </summary>
        /// <param name="X">Given time</param>
        private void SimStep(double X)
        {
            // Repeats until Xvar reaches X; each pass may stop early at an observation or an event
            // and then continues.
            double Xt;
            SimStop simStop;
            do
            {
                // Xt is reset on each pass because CalcStep may shorten it to the next stopping
                // point.
                Xt = X;
                
                simStop = State.CalcStep(ref Xt);

                if (simStop == SimStop.Abort)
                {
                    Abort = true;
                    return;
                }
                
                // The stepper may cover less than the remaining distance per call (fixed step
                // size, adaptive rejection), so it is called until Xt is reached.
                if (State.Xvar.Value < Xt)
                    do
                    {
                        this.stepper(Xt);
                        if (Abort) return;
                    }
                    while (State.Xvar.Value < Xt);

                // With profiles in use, only Pro stops are output; the observation itself is still
                // processed either way.
                if (simStop == SimStop.Obs ||  simStop == SimStop.Pro)                    // process observation
                {
                    if (this.Settings.Preset.ObsOutput)
                        if (simStop == SimStop.Pro || !this.Settings.Preset.UseProfile)
                            if (!this.SimOutput(OutType.Obs))
                                return;
                    this.Model.CalcObs();
                }
                else if (simStop == SimStop.On || simStop == SimStop.Off)     // process event
                {
                    if (this.Settings.Preset.EventOutput)
                    {
                        if (simStop == SimStop.On)
                        {
                            if (!this.SimOutput(OutType.PreOn))
                                return;
                        }
                        else
                            if (!this.SimOutput(OutType.PreOff))
                                return;
                    }
                    // Events are applied, then dependent values and observations are recomputed,
                    // so that the post-event output shows the new state.
                    this.Model.CalcEvts();
                    this.Model.CalcNorm();
                    this.Model.CalcObs();
                    if (this.Settings.Preset.EventOutput)
                    {
                        if (simStop == SimStop.On)
                        {
                            if (!this.SimOutput(OutType.PostOn))
                                return;
                        }
                        else
                            if (!this.SimOutput(OutType.PostOff))
                                return;
                    }
                    // Saving the post-event state as the step start keeps the next step from
                    // restarting at the pre-event values; WasEvent makes peak detection discard
                    // the old increment.
                    this.State.Copy(ref this.State.X1, ref this.State.Y1);    // update state in case step was cut off
                    this.State.WasEvent = true;
                }
            } while (State.Xvar.Value < X);

            // One normal output is produced per SimStep target, after every stop on the way has
            // been handled.
            if (this.Settings.Preset.NormOutput)
                this.SimOutput(OutType.Norm);
        }
        
        /// <summary>
        /// NON-integrated simulation step
        /// </summary>
        /// <param name="X"></param>
        private void NONInt(double X)
        {
            // No integration: time is set directly and dependent values are recalculated.
            State.Xvar.Value = X;
            Model.CalcNorm();
        }

        /// <summary>
        /// Fixed step RK4 simulation step
        /// </summary>
        /// <param name="X"></param>
        private void RK4Fixed(double X)
        {
            // The last step is clipped to land exactly on X. Example: dXint 0.1, Xvar 0.95, X 1.0
            // gives dX 0.05.
            State.dX = Settings.dXint;
            if (State.Xvar.Value + State.dX > X)
                State.dX = X - State.Xvar.Value;

            if (Settings.Preset.DetectPeak != PeakDetect.None)
                InitDetectPeak();
            if (Settings.Preset.DetectLevel != LevelDetect.None)
                InitDetectTrig();

            // Detection setup must come before the step, because it records the pre-step increment
            // and trigger value.
            RK4Step(State.dX);

            if (Settings.Preset.DetectPeak != PeakDetect.None)
                ExecDetectPeak();
            if (Settings.Preset.DetectLevel != LevelDetect.None)
                ExecDetectTrig();

            // Only accepted steps are counted, so dXmin/dXmax include clipped final steps.
            Stats.dXnum ++;
            Stats.dXmax = Math.Max(Stats.dXmax, State.dX);
            Stats.dXmin = Math.Min(Stats.dXmin, State.dX);

            State.Copy(ref State.X1, ref State.Y1);
        }

        /// <summary>
        /// Adaptive step RK4 simulation step
        /// </summary>
        /// <param name="X"></param>
        private void RK4Adaptive(double X)
        {
            // Uses step doubling: two half steps and one full step from the same start, with their
            // difference used as the error estimate. dX carries over from the previous call; the
            // first call tries the whole remaining interval.
            double Ye;
            if (State.dX == 0)
                State.dX = X - State.Xvar.Value;
            // A step enlarged by the previous call is clipped here to the remaining distance to X.
            if (State.dX > X - State.Xvar.Value)
                State.dX = X - State.Xvar.Value;
            
            Model.CalcNorm();
            Model.CalcDiff();
            if (Settings.Preset.DetectLevel != LevelDetect.None)
                InitDetectTrig();

            for (int i = 0; i < State.Nvar; i++)
            {
                // The error scale is |y| + |h·y'| per variable, and is only refreshed where the
                // derivative is nonzero. The 1e-30 keeps it from being exactly zero.
                if (State.Yvar[i].Delta != 0)
                    State.Ys[i] = Math.Abs(State.Yvar[i].Value) + Math.Abs(State.dX * State.Yvar[i].Delta) + 1e-30;

                // This repeats InitDetectPeak inline; it must happen before the trial steps
                // overwrite dY0.
                if (Settings.Preset.DetectPeak != PeakDetect.None)
                    if (State.WasEvent)
                        State.dY1[i] = 0;
                    else
                        State.dY1[i] = State.dY0[i];
            }
            State.WasEvent = false;

            double  error;
            do
            {
                if (Abort) return;

                // calculate fine step
                RK4Step(State.dX / 2);
                RK4Step(State.dX / 2);
                // The fine result is kept in Xe/Ye, and the state goes back to the step start
                // before the coarse step.
                State.Copy(ref State.Xe, ref State.Ye);
                State.Init(ref State.X1, ref State.Y1);

                // calculate coarse step
                RK4Step(State.dX);

                // determine error and step size
                error = 0;
                // The error is the largest fine-minus-coarse difference relative to Ys, over
                // variables not marked NoErr, and is then scaled by Settings.Yerr, so an error of
                // 1 means exactly at tolerance.
                for (int i = 0; i < State.Nvar; i++)
                {
                    State.Ye[i] = State.Ye[i] - State.Yvar[i].Value;
                    if (State.Ys[i] != 0 && !State.Yvar[i].NoErr)
                        Ye = Math.Abs(State.Ye[i] / State.Ys[i]);
                    else
                        Ye = 0;
                    error = Math.Max(Ye, error);
                }
                error /= Settings.Yerr;
                if (error > 1)
                {
                    Stats.dXdec ++;

                    // Rejected steps shrink by 0.9·error^-0.25 (error 16 gives 0.45) and are
                    // retried from X1/Y1. The exception fires once half a step no longer changes
                    // Xvar in double precision.
                    State.dX = State.dX * 0.9 * Math.Pow(error, -0.25);
                    State.Init(ref State.X1, ref State.Y1);
                    if (State.Xvar.Value + State.dX / 2 == State.Xvar.Value)
                        throw new SmallStepException(State.dX, State.Xvar.Value);
                }
                else
                {
                    Stats.dXnum ++;
                    Stats.dXmax = Math.Max(Stats.dXmax, State.dX);
                    Stats.dXmin = Math.Min(Stats.dXmin, State.dX);
                    // Accepted steps grow by 0.9·error^-0.2, capped at ×4. The 0.0006 threshold is
                    // where the formula itself gives about 4 (0.9·0.0006^-0.2 ≈ 3.97); error 0.5
                    // gives about 1.03.
                    if (error > 0.0006)
                        State.dX = State.dX * 0.9 * Math.Pow(error, -0.2);
                    else
                        State.dX = State.dX * 4;
                    for (int i = 0; i < State.Nvar; i++)
                        State.Yvar[i].Value += State.Ye[i] * 0;
                    // The accepted state is the coarse step's result, and detection runs from it.
                    if (Settings.Preset.DetectPeak != PeakDetect.None)
                        ExecDetectPeak();
                    if (Settings.Preset.DetectLevel != LevelDetect.None)
                        ExecDetectTrig();

                    State.Copy(ref State.X1, ref State.Y1);
                }
            }
            while (error > 1);
        }

        /// <summary>
        /// Single RK4 step
        /// </summary>
        /// <param name="dXX1">Step size</param>
        private void RK4Step(double dXX1)
        {
            // Classical fourth-order Runge–Kutta from X0/Y0. Each later stage evaluates at Y0 plus
            // the previous stage derivative times rkf·h, and the result weights the stages 1, 2,
            // 2, 1.
            double Xt;

            // initialize step

            State.Copy(ref State.X0, ref State.Y0);

            // dY0 ends up holding the increment over the step (already multiplied by h), not a
            // derivative, and peak detection compares these increments.
            double dXX1_6 = dXX1 / 6;

            // calculate function at four points

            for (int i = 0; i < 4; i++)
            {
                // Except for the first point, initialize the x and y coordinates

                if (i > 0)
                {
                    // dXX1 may be negative; peak and level detection use this to step backwards.
                    Xt = rkf[i] * dXX1;                               // forward difference
                    State.Xvar.Value = State.X0 + Xt;
                    for (int j = 0; j < State.Nvar; j++)
                        State.Yvar[j].Value = State.Y0[j] + State.dY[i-1,j] * Xt;
                }
                Model.CalcNorm();
                Model.CalcDiff();
                for (int j = 0; j < State.Nvar; j++)
                    State.dY[i,j] = State.Yvar[j].Delta;             // calculate derivatives
            }

            // calculate the differential

            State.Xvar.Value = State.X0 + dXX1;
            for (int i = 0; i < State.Nvar; i++)     // addition of four samples, central ones weighted twice
            {
                State.dY0[i] = (State.dY[0,i] + 2 * (State.dY[1,i] + State.dY[2,i]) + State.dY[3,i]) * (dXX1_6);
                State.Yvar[i].Value = State.Y0[i] + State.dY0[i];
            }

            Model.CalcNorm();
        }

        /// <summary>
        /// Initialize peak detection
        /// </summary>
        private void InitDetectPeak()
        {
            // An event breaks continuity, so the previous increment is zeroed and no sign change
            // can be seen across it.
            if (State.WasEvent)                       // Reinitialize on events
                for (int i = 0; i < State.Nvar; i++)
                    State.dY1[i] = 0;
            else
                for (int i = 0; i < State.Nvar; i++)
                    State.dY1[i] = State.dY0[i];
            State.WasEvent = false;
        }

        /// <summary>
        /// Execute peak detection
        /// </summary>
        private void ExecDetectPeak()
        {
            // Compares the previous increment dY1 with the current dY0; a positive-to-negative
            // change is a Max and negative-to-positive a Min.
            double dXM;
            
            if (this.Settings.Preset.DetectPeak == PeakDetect.Approx)
            {
                // Approx checks flagged variables when profiles are off, and only the profile
                // variable when they are on. It outputs at the step-start state X1/Y1, restores
                // the end state X2/Y2, and reports at most one variable per step.
                for (int i = 0; i < this.State.Nvar; i++)
                {
                    bool detect = this.State.Yvar[i].DetectPeak && !this.Settings.Preset.UseProfile;
                    bool profile = this.Settings.Preset.UseProfile && this.Settings.Profile.ProfileVar == this.State.Yvar[i];
                    if (detect || profile)
                    {
                        OutType oType = OutType.Norm;
                        
                        if ((this.State.dY1[i] > 0 && this.State.dY0[i] < 0))
                            oType = OutType.Max;
                        if ((this.State.dY1[i] < 0 && this.State.dY0[i] > 0))
                            oType = OutType.Min;
                        
                        if (oType == OutType.Min || oType == OutType.Max)
                        {
                            this.State.Copy(ref this.State.X2, ref this.State.Y2);
                            this.State.Init(ref this.State.X1, ref this.State.Y1);
                            this.SimOutput(oType);
                            this.State.Init(ref this.State.X2, ref this.State.Y2);
                            return;
                        }
                    }
                }
            }
            else
            {
                // Exact saves the end state with derivatives, then searches with a step dXM that
                // halves and reverses each outer pass, stepping until the increment sign changes
                // again, until |dXM| falls below Settings.Xerr.
                for (int i = 0; i < this.State.Nvar; i++)
                    if (this.State.Yvar[i].DetectPeak && Math.Sign(this.State.dY1[i]) * Math.Sign(this.State.dY0[i]) < 0)          // diverging signs
                    {
                        OutType oType = OutType.Norm;
                        if (this.State.dY1[i] > 0 && this.State.dY0[i] < 0)          // concave
                            oType = OutType.Max;
                        if (this.State.dY1[i] < 0 && this.State.dY0[i] > 0)          // convex
                            oType = OutType.Min;
                        
                        this.State.CopyD(ref this.State.X2, ref this.State.Y2, ref this.State.dY2);
                        
                        dXM = this.State.dX;
                        do
                        {
                            dXM /= 2;
                            RK4Step(dXM);
                            dXM = -dXM;
                            RK4Step(dXM);
                            do
                            {
                                InitDetectPeak();
                                RK4Step(dXM);                                // search local minimum
                                // An infinite increment means the search has diverged, so it is
                                // stopped with an exception instead of looping on.
                                if(Double.IsInfinity(this.State.dY1[i]))
                                    throw new OverflowException("Overflow in simulator peak detection loop.");
                            }
                            while (this.State.dY1[i] * this.State.dY0[i] >= 0);    // no zero-crossing yet
                        }
                        while (Math.Abs(dXM) >= Settings.Xerr);
                        
                        RK4Step(-dXM);                                             // minimum found, step back
                        this.State.ResetD(ref this.State.dY1);
                        
                        this.SimOutput(oType);                                     // process output
                        // Returns to the saved end of the step, so the next step continues from
                        // where integration stopped.
                        this.State.InitD(ref this.State.X2, ref this.State.Y2, ref this.State.dY2);
                    }
            }
        }

        /// <summary>
        /// Initialize trigger level detection
        /// </summary>
        private void InitDetectTrig()
        {
            // Records the point before the step; ExecDetectTrig interpolates between it and the
            // point after.
            State.Xt = State.Xvar.Value;
            State.Yt = State.Ytrg.Value;
        }

        /// <summary>
        /// Execute trigger level detection
        /// </summary>
        private void ExecDetectTrig()
        {
            // Recomputes dependent values so Ytrg.Value matches the current state. A crossing from
            // below to above Level counts when DetectLevel is Up or Both and is output as Up with
            // Trigger(true); from above to below it counts for Down or Both and is output as Down
            // with Trigger(false).
            double dXT;

            Model.CalcNorm();

            bool Dn = (State.Yt < State.Ytrg.Level && State.Ytrg.Value > State.Ytrg.Level);
            bool Up = (State.Yt > State.Ytrg.Level && State.Ytrg.Value < State.Ytrg.Level);
            Dn = Dn && (Settings.Preset.DetectLevel == LevelDetect.Up || Settings.Preset.DetectLevel == LevelDetect.Both);
            Up = Up && (Settings.Preset.DetectLevel == LevelDetect.Down || Settings.Preset.DetectLevel == LevelDetect.Both);

            if (Dn || Up)
            {
                State.CopyD(ref State.X2, ref State.Y2, ref State.dY2);
                do
                {
                    // Secant step to the level. Example: (1, 2) before, (2, 4) now, Level 3 gives
                    // X = 1.5, so dXT = −0.5 and the state steps back half a unit; this repeats
                    // until |dXT| < Settings.Xerr.
                    dXT = LinEqu.CalcParms(State.Xt, State.Yt, State.Xvar.Value, State.Ytrg.Value).X(State.Ytrg.Level) - State.Xvar.Value;
                    InitDetectTrig();
                    RK4Step(dXT);
                }
                while (Math.Abs(dXT) >= Settings.Xerr);

                State.ResetD(ref State.dY1);
                // If output aborts, the method returns at the crossing without restoring X2/Y2 or
                // calling Trigger.
                if (Dn)
                {
                    if (!SimOutput(OutType.Up))
                        return;
                    State.Ytrg.Trigger(true);
                }
                else
                {
                    if (!SimOutput(OutType.Down))
                        return;
                    State.Ytrg.Trigger(false);
                }
                // Restores the saved end state and derivatives, so integration resumes after the
                // crossing.
                State.InitD(ref State.X2, ref State.Y2, ref State.dY2);
            }
        }

    }
}
