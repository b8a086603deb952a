using Sysatro.Edsim.ModLib;
using System;
using System.Linq;

namespace Sysatro.Edsim.ModSim {

	/// <summary>
	/// Container for simulation state and variables.
	/// </summary>
	public sealed class State {

		// Shortcuts to model variables
		public TVariable Xvar; // Timing variable, e.g. system time.
		public TDifVariable[] Yvar; // Independent variables to be integrated, e.g. volumes.
        public TVariable[] Avar; // All algebraic variables.
        public TVariable Ytrg; // Pacing trigger, e.g. ventricular pressure.

        // Current state. Do not reset.
		public double Xt, Yt; // Current val
		public long OutIndex;
		public bool WasEvent; // Whether we ended with a time event.
		public int Nvar; // Number of variables in Y.

		// Equation initial values. Reset in Calculate and Integrate:
		public double X0; // Previous X.
		public double[] Y0; // Previous Y.
		public double X1; // Current X.
		public double[] Y1; // Current Y.
		public double X2; // Next X.
		public double[] Y2; // Next Y.
		public double Xe; // X at event.
		public double[] Ye; // Y at event.
		public double[] Ys; // Y at (local) steady state.
		public double dX;

		// Sensitivity derivatives
		public double[] dY0, dY1, dY2, dY3;
		public double[,] dY; // RK4 extra space.

		readonly TModel model;
		readonly SimSet settings;

		public State(TModel model, SimSet settings) {
			this.model = model;
			this.settings = settings;
		}

		/// <summary>
		/// Initializes computation state. Do not call when using RunNext.
		/// </summary>
		public void Initialize() {
            Xvar = model.Sys.Tsim;
            Yvar = model.DifVariables.Values.ToArray();
            Ytrg = model.Sys.LevelVariable;
            Avar = model.Variables.Values.ToArray();
            Nvar = Yvar.Length;

            WasEvent = false;
            OutIndex = 0;

            // With no integrated variables the integration method is switched off for the shared
            // settings object, which also affects later runs.
            if (Yvar.Length == 0) settings.IntMethod = IntMethod.NONInt;

            // These must start at zero so each run begins at time zero with no carried-over step.
            X0 = 0; X1 = 0; X2 = 0; Xe = 0; dX = 0; // Vital to reset those...
            Xt = 0; Yt = 0; dX = 0; // Don't care about those.

            Y0 = new double[Nvar]; Y1 = new double[Nvar]; Y2 = new double[Nvar];
            Ye = new double[Nvar]; Ys = new double[Nvar];

            // Four rows of intermediate slopes, one per RK4 stage.
            dY = new double[4, Nvar];
            dY0 = new double[Nvar]; dY1 = new double[Nvar]; dY2 = new double[Nvar]; dY3 = new double[Nvar];

            // Checked after the arrays are allocated; level detection needs the trigger variable
            // from the model.
            if (settings.Preset.DetectLevel != LevelDetect.None && Ytrg == null) {
                throw new LevelDetectException();
            }
        }

        #region Misc methods

        public void Init(ref double X, ref double[] Y) {
			model.Sys.Tsim.Value = X;
			for (int i = 0; i < Nvar; i++) Yvar[i].Value = Y[i];
			// Writing time and Y into the model and then recomputing keeps algebraic variables
			// consistent with the new state.
			model.CalcNorm();
		}

		public void InitD(ref double X, ref double[] Y, ref double[] dY) {
			model.Sys.Tsim.Value = X;
			for (int i = 0; i < Nvar; i++) {
				Yvar[i].Value = Y[i];
				// The derivative buffer is copied into dY0, not referenced, so later changes to
				// the caller's array do not leak in.
				dY0[i] = dY[i];
			}
			model.CalcNorm();
		}

		public void Copy(ref double X, ref double[] Y) {
			X = model.Sys.Tsim.Value;
			for (int i = 0; i < Nvar; i++) Y[i] = Yvar[i].Value;
		}

		public void CopyD(ref double X, ref double[] Y, ref double[] dY) {
			X = model.Sys.Tsim.Value;
			for (int i = 0; i < Nvar; i++) {
				Y[i] = Yvar[i].Value;
				dY[i] = dY0[i];
			}
		}

		public void ResetD(ref double[] dY) {
			for (int i = 0; i < Nvar; i++) dY[i] = 0;
		}

		/// <summary>
		/// Calculates the next eventful time of the simulation.
		/// </summary>
		/// <param name="X">Suggested timestep. Valid on return.</param>
		/// <returns>What the final timestep is on.</returns>
		public SimStop CalcStep(ref double X) {
            SimStop s = SimStop.Not;

			// Picking first of the next events.
			long T = TimeUtils.DiscreteTime(X);

            if (model.EventIndex < model.Events.Count) {
                TEvent e = model.Events[model.EventIndex];
                // An event at or before the suggested time shortens the step to it; On and RunOn
                // mean On, others Off.
                if (T >= e.Time) {
                    T = e.Time;
                    if (e.Type == EventType.On || e.Type == EventType.RunOn) 
                        s = SimStop.On;
                    else
                        s = SimStop.Off;
                }
			}
			if (model.ObservationIndex < model.Observations.Count) {
                TObservation w = model.Observations[model.ObservationIndex];
                // Strict comparison: an observation at the same time as an event leaves the
                // event's stop kind in place.
                if (T > w.Time) { 
                    T = w.Time;
                    // An observation of the time variable itself is a profile point rather than a
                    // data observation.
                    if (w.Variable.FullName=="Sys.Tsim") s = SimStop.Pro; else s = SimStop.Obs;
				}
			}

			if (settings.Preset.AbortOnSS) {
                bool s1 = true;
	            for (int i = 0; i < Nvar; i++) {
                    // Only variables flagged DetectSS take part; with none flagged the run aborts
                    // at once.
                    if (Yvar[i].DetectSS && Yvar[i].pSS < settings.pSS) { s1 = false; break; } // Not steady yet.
		        }
	            if (s1) {
	                // Break off simulation.
		            double Tend = model.Sys.Tsim.Value;
		            // Aborting records the current time as the end time; X is left unchanged.
		            model.Sys.Tend.Value = Tend;
		            return SimStop.Abort;
                }
            }

            // X is changed only when an event or observation cut the step short.
            if (s != SimStop.Not) X = TimeUtils.FloatTime(T);
            return s;
		}
		
		#endregion

	}
}
