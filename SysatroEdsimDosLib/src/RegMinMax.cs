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
	/// Drug Dosing Regimen calculations with minimum value target.
	/// </summary>
	public class RegMinMax : Regimen
	{
		/// <summary>
		/// Regimen that fits the dose to the maximum target VTmax and the interval to the minimum
		/// target VTmin.
		/// </summary>
		public RegMinMax(TWorkModel model, TInput input, TVariable myvar) : base(model, input, myvar)
		{
			Init();
		}
		public RegMinMax(Regimen reg) : base(reg)
		{
			Init();
		}
		private void Init()
		{
			MTarget = Sysatro.Edsim.PolExp.EMTarget.MIN_MAX;
			STarget = Sysatro.Edsim.PolExp.EMTarget.MIN_MAX;
			Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;
			Model.Sys.LevelVariable = MyVar;
			// The level threshold is the minimum target, so the level output marks the trough at
			// VTmin.
			MyVar.Level = VTmin;
		}
		public override bool CalcReg()
		{
			InitRegimen(false);
			// Evaluates the dose for the regimen.
			CalcTmax();
			if (Tmax > 0.0)
			{
				CalcTlag();
			}
			CalcDoseTint();
			StoreIrregular();
			CalcLoad();
			CalcNdos();
			if (Verr > 0.0)
			{
				// Try improving the start-up with a load-dose to cope with the drug-dose-interval period.
				ReCalcLoadVmax();
				CalcNdos();
			}
			ExitRegimen();
			// This variant always reports success, unlike the average target, which checks the
			// peak.
			return true;
		}
		private double CalcTmax()
		{
			// Call simulation to evaluate the time until drug elimination is reaching its maximum rate.
			PrepareModel(TmaxSimOutput);
			Input.AddEvent(false, Dose, 0.0, Tdur, 0.0, 1, 0.0);	// Drug dosing event.
			RunSim(TintMax, false);
			// A peak later than the interval would overlap the next dose, so the interval becomes
			// twice the peak time.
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
			// Each pass advances by one interval from the stored state; convergence needs both
			// dose and interval to change by less than Eps.
			for (Ndos = 1; Ndos <= Nmax; Ndos++)
			{
				Model.StoreState(true);		// Store model state for backups.
				Tnul = Model.Sys.Tsim.Value;
				pevt = cevt;
				cevt = Input.AddEvent(false, Dose, Tnul, Tdur, Tint, 2, 0.0);	// Drug dosing event.
				CalcDose();		// Optimizes the drug dose.
				CalcTint();		// Optimizes the drug dosing interval.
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
					// Alternating interval steps count as oscillation, and Omax of them in a row
					// stop the loop.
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
			Rate = Dose / Tint;
			// Without a break the loop ends at Nmax + 1, hence the clamp.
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
				// The best dose is the one whose peak lies nearest VTmax; the initial v_min of 0
				// makes the first run count unless Vmax is at least twice VTmax.
				if (Math.Abs(VTmax - Vmax) / VTmax < Math.Abs(VTmax - v_min) / VTmax)
				{
					dose_min = Dose;
					v_min = Vmax;
				}
				double delta = 0.0;
				if (d0 != 0.0)
					delta = LinEqu.CalcParms(d0, d1, Dose, Vmax).X(VTmax);
				// Proportional fallback: dose 100 giving a peak of 20 against VTmax 16 gives 80.
				if (delta <= 0.0)
					delta = Dose * VTmax / Vmax;
				if (double.IsInfinity(delta))
					delta = Dose;
				d0 = Dose;
				d1 = Vmax;
				Dose = delta;
				if (Math.Abs(VTmax - Vmax) / VTmax < Eps || Math.Abs(cevt.Eval - Dose) / Dose < Eps)
					break;
			}
			// The best dose is rerun so the model state matches the dose that is kept.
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
				// Reaching the end time means the level was hit, and the elapsed time since the
				// event start becomes the interval.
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
				// A log-linear secant on the trough, falling back to a linear secant and then to a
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
				// For an infusion the interval is kept 1% longer than the infusion time.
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
			double load_def = Input.Events[0].Eval;
			double load = load_def;
			PrepareModel(DoseSimOutput);
			// The load search simulates the load at time zero followed by one regular dose at
			// Tint.
			cevt = Input.AddEvent(false, load, 0.0, Tdur, Tint, 1, 0.0);	// Drug Load-Start event.
			Input.AddEvent(false, Dose, Tint, Tdur, Tint, 1, 0.0);	// Drug regular event.
			double load_def_min = 0.0, v_def_min = 0.0;
			double d0 = 0.0, d1 = 0.0;
			for (int it = 0; it < ITmax; it++)
			{
				cevt.Eval = load;
				RunSim(2.0 * Tint, false);
				if (Math.Abs(VTmin - Vmin) / VTmin < Math.Abs(VTmin - v_def_min) / VTmin)
				{
					load_def_min = load;
					v_def_min = Vmin;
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
			// load_def_min stays 0 if no run came closer to VTmin than a level of 0.
			load = load_def_min;
			switch (LTarget)
			{
				default:
				case PolExp.ELTarget.AUTO:
					{
						// The safe choice is the smaller of the fitted load and the default
						// first-event dose; MAX uses the default unfitted.
						Load = Math.Min(load, load_def);
						break;
					}
				case PolExp.ELTarget.MAX:
					{
						Load = load_def;
						break;
					}
				case PolExp.ELTarget.MIN:
					{
						Load = load;
						break;
					}
			}
			return Load;
		}
		public override int CalcNdos()
		{
			// Call to simulation to evaluate the average drug level Vave for the drug regimen using both doses.
			PrepareModel(NdosSimOutput);
			Input.AddEvent(false, Load, 0.0, Tdur, Tint, 1, 0.0);	// Drug Load-Start event.
			Input.AddEvent(false, Dose, Tint, Tdur, Tint, Nmax - 1, 0.0);	// Drug regular event.
			RunSim(Nmax * Tint, false);
			Ndos = Idos;
			// Verr is the excess of the highest level over VTmax and is set only for the OPTIMAL
			// load target.
			if (LTarget == PolExp.ELTarget.OPTIMAL && Math.Abs(VTmax - Vtop) / VTmax > Eps)
				Verr = Vtop - VTmax;
			ProfileN.Vmin = Vmin;
			ProfileN.Vmax = Vmax;
			ProfileN.Vave = Vave;
			// Trough as a percentage of target: Vmin 9 against VTmin 10 gives 90.
			ProfileN.pSS = Vmin / VTmin * 100.0;
			ProfileS.Vmin = VTmin;
			ProfileS.Vmax = VTmax;
			ProfileS.Vave = 0.0;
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
			// Vmin takes the latest value, so at an abort it is the level at that instant.
			Vmin = MyVar.Value;
			switch (outtype)
			{
				case OutType.PreOn:         // Interval simulation output. Records Drug Maximum.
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
			// Vtop is never reset after index 0, so it keeps the overall peak while Vmax is reset
			// at each progress output.
			if (MyVar.Value > Vtop)
				Vtop = MyVar.Value;
			switch (outtype)
			{
				case OutType.Min:       // The threshold output (maximum or minimum).
					Vmin = MyVar.Value;
					// The run stops once, after more than two doses, the trough lies within (100 -
					// pSS)% of VTmin.
					if (Idos > 2 && Math.Abs(Vmin - VTmin) / VTmin < (100.0 - pSS) / 100.0)
						abort = true;
					break;
				case OutType.PreOn:         // Interval simulation output. Records Drug Minimum.
					Vmin = MyVar.Value;
					Vave = MyAve.Value;
					if (Idos > 1 && Tlag == 0.0 && Math.Abs(Vmin - VTmin) / VTmin < (100.0 - pSS) / 100.0)
						abort = true;
					Vmax = 0.0;         // Reset the Vmax for startup calculation.
					break;
				case OutType.PostOn:       // The specific event point output. Counts the events Idos.
					Idos++;
					break;
			}
		}
	}
}
