#region Using directives
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.MatLib;
#endregion
namespace Sysatro.Edsim.DosLib
{
	/// <summary>
	/// Drug Dosing Regimen calculations with average value for minimum value target.
	/// </summary>
	public class RegAveMin : Regimen
	{
		/// <summary>
		/// Regimen that fits the dose to the average target VTave and the dosing interval to the
		/// minimum target VTmin; the level variable is set before any simulation runs.
		/// </summary>
		public RegAveMin(TWorkModel model, TInput input, TVariable myvar) : base(model, input, myvar)
		{
			Init();
		}
		public RegAveMin(Regimen reg) : base(reg)
		{
			Init();
		}
		private void Init()
		{
			MTarget = Sysatro.Edsim.PolExp.EMTarget.AVE_MIN;
			STarget = Sysatro.Edsim.PolExp.EMTarget.AVE_MIN;
			Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;
			Model.Sys.LevelVariable = MyVar;
			// The level threshold is the minimum target, so a level output means the trough has
			// reached VTmin.
			MyVar.Level = VTmin;
		}
		public override bool CalcReg()
		{
			InitRegimen(false);
			// Evaluates the dose for the regimen.
			CalcTmax();
			// A Tmax of zero means the first simulation never reported a drug output, so Tlag
			// stays at its previous value.
			if (Tmax > 0.0)
			{
				CalcTlag();
			}
			// Dose and interval must be settled before the load is sized, since the load
			// simulations start the regular dose one Tint later.
			CalcDoseTint();
			StoreIrregular();
			CalcLoad();
			CalcNdos();
			// Verr is set only by CalcNdos when the load target is OPTIMAL and the peak running
			// average misses VTave by more than Eps.
			if (Verr > 0.0)
			{
				// Try improving the start-up with a load-dose to cope with the drug-dose-interval period.
				ReCalcLoadVave();
				CalcNdos();
			}
			ExitRegimen();
			// Success means the simulated peak stayed below the maximum target.
			return ProfileN.Vmax < VTmax;
		}
		private double CalcTmax()
		{
			// Call simulation to evaluate the time until drug elimination is reaching its maximum rate.
			PrepareModel(TmaxSimOutput);
			Input.AddEvent(false, Dose, 0.0, Tdur, 0.0, 1, 0.0);	// Drug dosing event.
			RunSim(TintMax, false);
			// A peak later than the interval would overlap the next dose, so the interval is
			// widened to twice the peak time.
			if (Tmax > Tint)
			{
				Tint = 2.0 * Tmax;
			}
			return Tmax;
		}
		private double CalcTlag()
		{
			// Call simulation to evaluate the time until drug elimination is reaching its maximum rate.
			PrepareModel(TlagSimOutput);
			Input.AddEvent(false, Dose, 0.0, Tdur, Tint, 2, 0.0);	// Drug dosing event.
			RunSim(2.0 * Tint, false);
			return Tlag;
		}
		private void CalcDoseTint()
		{
			// Performs the combined dose/interval iteration process.
			int divertion = 0;
			double ddif1 = 0.0, ddif2 = 0.0;
			PrepareModel(DoseSimOutput);
			// Each pass advances the simulation by one interval from the stored state, so Tnul
			// grows with Ndos.
			for (Ndos = 1; Ndos <= Nmax; Ndos++)
			{
				Model.StoreState(true);		// Store model state for backups.
				Tnul = Model.Sys.Tsim.Value;
				pevt = cevt;
				cevt = Input.AddEvent(false, Dose, Tnul, Tdur, Tint, 2, 0.0);	// Drug dosing event.
				CalcDose();		// Optimizes the drug dose.
				CalcTint();		// Optimizes the drug dosing interval.
				// The event is cut to one dose so the run that advances by Tint applies only this
				// interval's dose.
				cevt.Nevt = 1;
				bool converged = false;
				if (pevt != null)
				{
					ddif2 = ddif1;
					ddif1 = cevt.Tint - pevt.Tint;
					double error = Math.Abs((pevt.Eval - cevt.Eval) / cevt.Eval);
					double erri = Math.Abs((pevt.Tint - cevt.Tint) / cevt.Tint);
					if (error < Eps && erri < Eps)
					{
						converged = true;
					}
					// A sign change in successive interval steps counts as an oscillation; Omax of
					// them in a row are accepted as convergence.
					if (ddif1 * ddif2 < 0.0)
					{
						divertion++;
					}
					else
					{
						divertion = 0;
					}
					if (divertion >= Omax)
					{
						converged = true;
					}
				}
				if (converged)
				{
					break;
				}
				RunSim(Tnul + Tint, true);	// Restore drug event remainders.
			}
			// Rate is the dose per unit time; for example 500 over an interval of 12 gives about
			// 41.7.
			Rate = Dose / Tint;
			// When the loop ends without a break, Ndos is Nmax + 1, so it is clamped back.
			Ndos = Math.Min(Ndos, Nmax);
		}
		private double CalcDose()
		{
			// Perform the 'summed furthest error' iteration of the drug dose.
			double dose_min = 0.0, v_min = 0.0;
			double d0 = 0.0, d1 = 0.0;
			for (int it = 0; it < ITmax; it++)
			{
				cevt.Eval = Dose;
				RunSim(Tnul + 2.0 * Tint, true);	// Restore drug event remainders.
				// The best dose starts with v_min at 0, so the first run always replaces it unless
				// Vave is at least twice VTave.
				if (Math.Abs(VTave - Vave) / VTave < Math.Abs(VTave - v_min) / VTave)
				{
					dose_min = Dose;
					v_min = Vave;
				}
				double delta = 0.0;
				if (d0 != 0.0)
					delta = LinEqu.CalcParms(d0, d1, Dose, Vave).X(VTave);
				// Before a secant line exists, or when it points to a non-positive dose, a
				// proportional step is used: dose 100 with Vave 8 and VTave 10 gives 125.
				if (delta <= 0.0)
					delta = Dose * VTave / Vave;
				if (double.IsInfinity(delta))
					delta = Dose;
				d0 = Dose;
				d1 = Vave;
				Dose = delta;
				if (Math.Abs(VTave - Vave) / VTave < Eps || Math.Abs(cevt.Eval - Dose) / Dose < Eps)
					break;
			}
			// The last trial dose may not be the best one, so the best dose is rerun to leave the
			// model in its matching state.
			if (Dose != dose_min)
			{
				Dose = dose_min;
				cevt.Eval = Dose;
				RunSim(Tnul + 2.0 * Tint, true);	// Restore drug event remainders.
			}
			return Dose;
		}
		private double CalcTint()
		{
			// Perform the 'summed furthest error' or 'best threshold jump result' iteration of the drug dose interval.
			Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.Both;
			double tint_min = Tint, v_min = Vmin;
			double t0 = Tint, t1 = Vmin;
			Tint = 1.10 * t0;        // Makes sure the first itration takes a little larger Tint to find out about the drug dynamics.
			for (int it = 0; it < ITmax; it++)
			{
				cevt.Tint = Tint;
				// A run that reaches its end time means the level was met inside the interval, so
				// the elapsed time since this event's start becomes the interval.
				if (RunSim(Tnul + 2.0 * Tint, true))  // Restore drug event remainders.
				{
					// This run to the end of the simulation, means that the drug dosing interval is 'level' and can be used.
					// Still it is possible that this value is not that optimal, but using a fixed value for Tint may solve this.
					tint_min = Model.Sys.Tsim.Value - cevt.Tnul;
					break;
				}
				if (Math.Abs(VTmin - Vmin) / VTmin < Math.Abs(VTmin - v_min) / VTmin)
				{
					tint_min = Tint;
					v_min = Vmin;
				}
				// The secant is taken on the log of the minimum, since the trough falls off
				// roughly exponentially with time; it falls back to a linear secant and then to a
				// proportional step when the result is not positive.
				double delta = LinEqu.CalcParms(t0, Math.Log(t1), Tint, Math.Log(Vmin)).X(Math.Log(VTmin));
				if (delta <= 0.0)
				{
					delta = LinEqu.CalcParms(t0, t1, Tint, Vmin).X(VTmin);
					if (delta <= 0.0)
						delta = Tint * Vmin / VTmin;
				}
				if (double.IsInfinity(delta))
					delta = Tint;
				// For an infusion the interval may not be shorter than the infusion time, so it is
				// kept 1% above Tdur.
				if (Input is TInfusion && delta < Tdur)
					delta = 1.01 * Tdur;
				t0 = Tint;
				t1 = Vmin;
				Tint = delta;
				if (Math.Abs(VTmin - Vmin) / VTmin < Eps || Math.Abs(cevt.Tint - Tint) / Tint < Eps)
					break;
			}
			Tint = tint_min;
			Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;
			return Tint;
		}
		private double CalcLoad()
		{
			// Perform the 'preliminary' iteration of the drug dose (take -start) to find a value for Load.
			Load = Input.Events[0].Eval;
			PrepareModel(DoseSimOutput);
			cevt = Input.AddEvent(false, Load, 0.0, Tdur, Tint, 1, 0.0);	// Drug Load-Start event.
			Input.AddEvent(false, Dose, Tint, Tdur, Tint, 1, 0.0);	// Drug regular event.
			double load_max = CalcDLmax(Load);
			double load_min = CalcDLmin(Load);
			switch (LTarget)
			{
				default:
				case PolExp.ELTarget.AUTO:
					{
						// The safe choice takes the smaller of the loads that meet the average
						// target and the minimum target.
						Load = Math.Min(load_min, load_max);
						break;
					}
				case PolExp.ELTarget.MAX:
					{
						Load = load_max;
						break;
					}
				case PolExp.ELTarget.MIN:
					{
						Load = load_min;
						break;
					}
			}
			return Load;
		}

		/// <summary>
		/// Same secant search as CalcDose, but it runs from time zero without restoring state and
		/// fits the load to VTave; it returns 0 if no run improved on the initial v_min of 0.
		/// </summary>
		private double CalcDLmax(double load)
		{
			// Perform the 'preliminary' iteration of the maximum drug value (take -start) to find a value for Load.
			double dose_min = 0.0;
			double v_min = 0.0;
			double d0 = 0.0, d1 = 0.0;
			for (int it = 0; it < ITmax; it++)
			{
				cevt.Eval = load;
				RunSim(2.0 * Tint, false);
				if (Math.Abs(VTave - Vave) / VTave < Math.Abs(VTave - v_min) / VTave)
				{
					dose_min = load;
					v_min = Vave;
				}
				double delta = 0.0;
				if (d0 != 0.0)
					delta = LinEqu.CalcParms(d0, d1, load, Vave).X(VTave);
				if (delta <= 0.0)
					delta = load * VTave / Vave;
				d0 = load;
				d1 = Vave;
				load = delta;
				if (Math.Abs(VTave - Vave) / VTave < Eps || Math.Abs(cevt.Eval - load) / load < Eps)
					break;
			}
			load = dose_min;
			return load;
		}
		/// <summary>
		/// Mirror of CalcDLmax that fits the load to the minimum target VTmin.
		/// </summary>
		private double CalcDLmin(double load)
		{
			// Perform the 'preliminary' iteration of the minimum drug value (take -start) to find a value for Load.
			double dose_min = 0.0;
			double v_min = 0.0;
			double d0 = 0.0, d1 = 0.0;
			for (int it = 0; it < ITmax; it++)
			{
				cevt.Eval = load;
				RunSim(2.0 * Tint, false);
				if (Math.Abs(VTmin - Vmin) / VTmin < Math.Abs(VTmin - v_min) / VTmin)
				{
					dose_min = load;
					v_min = Vmin;
				}
				double delta = 0.0;
				if (d0 != 0.0)
					delta = LinEqu.CalcParms(d0, d1, load, Vmin).X(VTmin);
				if (delta <= 0.0)
					delta = load * VTmin / Vmin;
				d0 = load;
				d1 = Vmin;
				load = delta;
				if (Math.Abs(VTmin - Vmin) / VTmin < Eps || Math.Abs(cevt.Eval - load) / load < Eps)
					break;
			}
			load = dose_min;
			return load;
		}

		public override int CalcNdos()
		{
			// Call to simulation to evaluate the average drug level Vave for the drug regimen using both doses.
			PrepareModel(NdosSimOutput);
			Input.AddEvent(false, Load, 0.0, Tdur, Tint, 1, 0.0);	// Drug Load-Start event.
			Input.AddEvent(false, Dose, Tint, Tdur, Tint, Nmax - 1, 0.0);	// Drug regular event.
			RunSim(Nmax * Tint, false);
			// Ndos becomes the number of dose events simulated before the run stopped at steady
			// state.
			Ndos = Idos;
			if (LTarget == PolExp.ELTarget.OPTIMAL && Math.Abs(VTave - Vtop) / VTave > Eps)
				Verr = Vtop - VTave;
			ProfileN.Vmin = Vmin;
			ProfileN.Vmax = Vmax;
			ProfileN.Vave = Vave;
			// pSS gives the reached trough as a percentage of its target, for example Vmin 8
			// against VTmin 10 gives 80.
			ProfileN.pSS = Vmin / VTmin * 100.0;
			ProfileS.Vmin = VTmin;
			ProfileS.Vmax = 0.0;
			ProfileS.Vave = VTave;
			ProfileS.pSS = 100.0;
			return Ndos;
		}
		private void DoseSimOutput(long index, OutType outtype, ref bool abort)
		{
			IsAlive();
			if (index == 0)
				Vmin = Vmax = Idos = 0;
			if (MyVar.Value > Vmax)
				Vmax = MyVar.Value;
			// Vmin keeps the most recent value, so at an abort it holds the level at that point.
			Vmin = MyVar.Value;
			switch (outtype)
			{
				case OutType.PreOn:         // Interval simulation output. Records Drug Maximum.
					Vave = MyAve.Value;
					// Without a lag the first progress output after the first dose ends the run.
					if (Idos == 1 && Tlag == 0.0)
						abort = true;
					break;
				case OutType.PostOn:       // The specific event point output. Counts the events Ndos.
					Idos++;			// Counts the number of events simulated so far.
					break;
				case OutType.Min:       // The interval threshold output (maximum or minimum).
					if (Idos == 2)
						abort = true;
					break;
				case OutType.Down:       // The variable level output (start or level arrived).
					if (Tlag == 0.0)
					{
						abort = true;
						level = true;
					}
					break;
			}
		}
		private void TmaxSimOutput(long index, OutType outtype, ref bool abort)
		{
			IsAlive();
			if (index == 0)
				Tmax = 0.0;
			switch (outtype)
			{
				default:
					break;
				case OutType.PostOn:       // The specific event point output. Counts the events Idos.
					if (MyVar.Value > 0.0)
					{
						abort = true;
					}
					break;
				case OutType.Max:        // Additive drug dosing simulation output.
				case OutType.PostOff:         // Drug event simulation output.
					Tmax = Model.Sys.Tsim.Value;
					abort = true;
					break;
			}
		}
		private void TlagSimOutput(long index, OutType outtype, ref bool abort)
		{
			IsAlive();
			if (index == 0)
			{
				Idos = 0;
				Tlag = 0.0;
			}
			switch (outtype)
			{
				case OutType.Min:       // The interval threshold output (start or level).
					if (Idos == 1)
					{
						Tlag = 0.0;
						abort = true;
					}
					else
					{
						Tlag = Model.Sys.Tsim.Value - Tint;
						abort = true;
					}
					break;
				case OutType.PostOn:       // The specific event point output. Counts the events Idos.
					Idos++;
					break;
			}
		}
		private void NdosSimOutput(long index, OutType outtype, ref bool abort)
		{
			IsAlive();
			if (index == 0)
				Vmin = Vmax = Vtop = Vave = Idos = 0;
			if (MyVar.Value > Vmax)
				Vmax = MyVar.Value;
			switch (outtype)
			{
				case OutType.Min:       // The threshold output (maximum or minimum).
					Vmin = MyVar.Value;
					// The run stops once the trough is within (100 - pSS)% of VTmin after more
					// than two doses; pSS 95 allows a 5% deviation.
					if (Idos > 2 && Math.Abs(Vmin - VTmin) / VTmin < (100.0 - pSS) / 100.0)
						abort = true;
					break;
				case OutType.PreOn:         // Interval simulation output. Records Drug Minimum.
					Vmin = MyVar.Value;
					Vave = MyAve.Value;
					if (Vave > Vtop)
						Vtop = Vave;
					if (Idos > 1 && Tlag == 0.0 && Math.Abs(Vmin - VTmin) / VTmin < (100.0 - pSS) / 100.0)
						abort = true;
					// Vmax is reset at each progress output so it holds the peak of the latest
					// interval only; not when the run stops here, as CalcReg checks that peak.
					if (!abort) Vmax = 0.0;         // Reset the Vmax for startup calculation.
					break;
				case OutType.PostOn:       // The specific event point output. Counts the events Idos.
					Idos++;
					break;
			}
		}
	}
}
