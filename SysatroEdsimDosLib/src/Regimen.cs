/*
 * Computes a dosing regimen (loading dose, maintenance dose, interval, infusion duration and
 * number of doses) that keeps one model variable near target values, and the profiles that regimen
 * produces. The constructor clones the reference model into a working copy, zeroes its initial
 * amounts and inputs, attaches an integrator for AUC and average, and configures the simulator.
 * CalcReg picks a target-specific calculator assigned to a Regimen variable. It uses the
 * polynomial expansion when MakePoly succeeds and that calculator's simulation otherwise.
 * CalcProf, CalcNdos, CalcPrac and the load searches each call PrepareModel, add events and then
 * call RunSim. The simulator callbacks they register write shared fields (Vmin, Vmax, Vave, Idos,
 * the profiles) that the caller reads once the run ends. UpdateInput and UpdateModel write the
 * resulting dose events back to the working or reference input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModObj;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.MatLib;

using Sysatro.Edsim.PolExp;

namespace Sysatro.Edsim.DosLib
{
/// <summary>
/// The first constructor refuses derived types, so derived calculators must use the copy
/// constructor, which shares the working model of the instance it copies.
/// </summary>
public class Regimen : Object
{
	/// <summary>
	/// Alive is raised from every simulation output callback, once per simulator output step.
	/// </summary>
	public delegate void AliveHandler();
	public event AliveHandler Alive;
	protected void IsAlive() { if (Alive != null) Alive(); }

// INTERNAL VARIABLES
//
// SModel = reference model
// SInput = reference input
// SMyVar = reference variable
// Model  = working model
// Input  = working input
// MyVar  = working variable
// MyAuc  = integrator variable
// MyAve  = integrator variable
//
// Poly   = polynomial expansion (adptative)
// MTarget= regimen type (for Poly)

	public TWorkModel	SModel;
	/// <summary>
	/// Reference input in the caller's model; UpdateModel writes the final events to it, and the
	/// Unit properties read its symbols.
	/// </summary>
	public TInput 		SInput;
	public TVariable	SMyVar;

	public TWorkModel	Model;
	public TInput 		Input;
	/// <summary>
	/// MyVar is the working-model variable whose values the callbacks sample; MyAuc and MyAve are
	/// the integrator's AUC and AVE variables set by AttachIntegrator.
	/// </summary>
	public TVariable	MyVar;
	public TVariable	MyAuc;
	public TVariable	MyAve;

	/// <summary>
	/// MakePoly rebuilds this on each call, and leaves it set even when it then returns false.
	/// </summary>
	public PolyExp	Poly = null;
	public EMTarget	MTarget = EMTarget.MIN_MAX;
	/// <summary>
	/// When true, MakePoly returns false, so the simulation calculators are always used.
	/// </summary>
	public bool		ForceDifferential = false;

// CALCULATION PARAMETERS

	public double	Eps    = 1e-4;
	/// <summary>
	/// Percentage of steady state used by NdosSimOutput: 99 gives a relative tolerance of (100 -
	/// 99)/100 = 0.01 on the trough.
	/// </summary>
	public double	pSS    = 99;
	public double	TintMax= 1000;
	/// <summary>
	/// Maximum number of doses simulated; profile and dose-count runs end at Nmax * Tint unless a
	/// callback aborts first.
	/// </summary>
	public int		Nmax   = 200;
	public int		Omax   = 10;
	/// <summary>
	/// Iteration limit of ReCalcLoadVmax and ReCalcLoadVave.
	/// </summary>
	public int		ITmax  = 5;
	/// <summary>
	/// Monitor throws TimeOutException once the stopwatch sw exceeds this many milliseconds.
	/// </summary>
	public int      TimeOut = 10000; // milliseconds
	public ELTarget	LTarget= ELTarget.MIN;
	public EMTarget STarget= EMTarget.AVE_MIN;

// TARGETS

	public double	VTmin = 0.0;
	public double	VTmax = 0.0;
	public double	VTave = 0.0;
	public double FTint = 12.0;

// RESULTING REGIMEN

	public bool	EVTmax = true;
	/// <summary>
	/// Results are kept in standard units; the Unit properties below convert them to and from the
	/// user units of SInput.
	/// </summary>
	public int	Ndos = 0;
	public double Load = 0.0;
	public double Dose = 0.0;
	public double Tint = 0.0;
	public double Tnul = 0.0;
	public double Tdur = 0.0;
	public double Rate = 0.0;

	/// <summary>
	/// Copies of input events taken by StoreIrregular; UpdateModel replays them when regular is
	/// false, and the polynomial path sets this to null.
	/// </summary>
	public List<TEvent> Events;

// RESULTING PROFILE

	public Profile	ProfileN;
	public Profile	ProfileS;

	/// <summary>
	/// Empty after success; otherwise holds the message of the exception that stopped the last
	/// public calculation.
	/// </summary>
	public string	Status = "";
	public string	Algo   = "";

	/// <summary>
	/// Set by MakePoly from the last digit of the variable's object name and from whether the
	/// variable is C or Cu, then passed to Poly.
	/// </summary>
	private int idx  = 1;
	private bool free = true;

	public Regimen User = null;
	public Regimen[] Practical = null;

	/// <summary>
	/// Milliseconds spent on the last CalcReg, read from the stopwatch.
	/// </summary>
	public long CPUtime;

	// INTERNAL VARIABLES FOR SIMULATION
	//
	// only used during simulation
	protected int		Idos = 0;		// current regimen
	/// <summary>
	/// Scratch values written by the simulation callbacks and read by the method that started the
	/// run.
	/// </summary>
	protected double 	Tmax = 0.0;
	protected double	Tmin = 0.0;
	public double Tlag = 0.0;		// absorption lag
	protected double 	Vmin = 0.0;
	protected double	Vmax = 0.0;
	protected double	Vave = 0.0;
	protected double	Verr = 0.0;
	protected double	Vtop = 0.0;
	protected double	Vdal = 0.0;
	protected double	Vdap = 0.0;
	protected long		Ttop = 0;
	protected long		Tdal = 0;

	// only used for epoch 2
	protected	bool level    = false;			// level achieved.

	// required events
	protected TEvent cevt = null;
	/// <summary>
	/// cevt is the loading-dose event whose Eval the load searches change between runs.
	/// </summary>
	protected TEvent pevt = null;

	// internal integrator
	protected LinearEquation	LinEqu = null;
	protected TIntegrator integrator = null;

	// timing problems
	private	Stopwatch sw = null;

	/// <summary>
	/// Load and Dose both convert with the Dose symbol of the reference input.
	/// </summary>
	public double UnitLoad { get { return TSymbol.UsrUnitValue(SInput.Dose, Load); } set { Load = TSymbol.StdUnitValue(SInput.Dose, value); } }
	public double UnitDose { get { return TSymbol.UsrUnitValue(SInput.Dose, Dose); } set { Dose = TSymbol.StdUnitValue(SInput.Dose, value); } }
	public double UnitTnul { get { return TSymbol.UsrUnitValue(SInput.Tnul, Tnul); } set { Tnul = TSymbol.StdUnitValue(SInput.Tnul, value); } }
	public double UnitTdur { get { return TSymbol.UsrUnitValue(SInput.Tdur, Tdur); } set { Tdur = TSymbol.StdUnitValue(SInput.Tdur, value); } }
	public double UnitTint { get { return TSymbol.UsrUnitValue(SInput.Tint, Tint); } set { Tint = TSymbol.StdUnitValue(SInput.Tint, value); } }

	/// <summary>
	/// Tsim and abort are not used; the run is stopped by the exception, which the public methods'
	/// catch blocks turn into Status.
	/// </summary>
	private void Monitor(double Tsim, ref bool abort)
	{
		if (sw != null && sw.ElapsedMilliseconds > TimeOut)
			throw new TimeOutException();
	}

	/// <summary>
	/// Builds a working copy from the reference model and strips its doses, initial amounts and
	/// observations, so simulated profiles come only from the events added here.
	/// </summary>
	public Regimen(TWorkModel model, TInput input, TVariable myvar)
	{
		// enforce class

		if (this.GetType() != typeof(Regimen))
			throw new Exception("Constructor only valid for class Regimen");

		// save parameters

		SModel = model;
		SInput = input;
		SMyVar = myvar;

		// clone model

		Model = TWorkModel.CreateFromXMLString(model.GetXML());

		// make input and variable references

		Input = (TInput)Model.Objects[input.Name];
		MyVar = Model.Variables[myvar.FullName];

		// create default profiles

		ProfileN = new Profile(this, 0.0, 0.5);
		ProfileS = new Profile(this, 0.0, 0.5);

		// add monitor

		if (!System.Diagnostics.Debugger.IsAttached)
			Model.Simulator.MonitorEvent += new Monitor(Monitor);

		// remove polynomial objects

		List<TObject> polyobjs = new List<TObject>();
		foreach (TObject obj in Model.Objects.Values.Where(o => o is TPolyMon))
			polyobjs.Add(obj);
		foreach (TObject obj in polyobjs)
			Model.RemoveObject(obj);

		// set all event inputs to zero

		foreach (TObject obj in Model.Objects.Values.Where(o => o is TInputEV))
			((TInputEV)obj).D0.Value = 0;

		// set all distribution inputs to zero

		foreach (TObject obj in Model.Objects.Values.Where(o => o is TInputDist))
			((TInputDist)obj).D0.Value = 0.0;

		// set all compartment inputs to zero

		foreach (TObject obj in Model.Objects.Values.Where(o => o is TCompartment))
			((TCompartment)obj).C0.Value = 0.0;

		// clear events of user defined inputs

		foreach (TObject obj in Model.Objects.Values.Where(o => o is BInput))
			obj.Events.Clear();

		// clear observations of all variables

		foreach (TVariable var in Model.Variables.Values)
			var.Observations.Clear();

		// attach integrator

		AttachIntegrator();

		// disable peak and SS detection for all differential variables

		foreach (TDifVariable var in Model.DifVariables.Values)
		{
			var.DetectPeak = false;
			var.DetectSS   = false;
		}

		// enable peak detection for my variable

		if (MyVar is TDifVariable)
			(MyVar as TDifVariable).DetectPeak = true;
		else if (MyVar.DependVar != null)
			MyVar.DependVar.DetectPeak = true;

		// override global simulation settings

		Model.Simulator.Settings.Preset = Preset.Profiling;
		Model.Simulator.Settings.Preset.UseProfile = false;
		Model.Simulator.Settings.Preset.AbortOnSS  = false;

		Model.Simulator.Settings.Profile.EventObject = Input;
		Model.Simulator.Settings.Profile.ProfileVar  = MyVar;

		// clear simulator event list

		Model.Simulator.ClearEvents(true);

		// create list of user defined events

		Events = new List<TEvent>();

		// create equation object

		LinEqu = new LinearEquation();
	}

	/// <summary>
	/// Shares the working model, inputs, variables, event list and LinEqu with reg, so runs made
	/// through a copy change the same model state; only the profiles are new objects. TimeOut, Omax
	/// and ForceDifferential are not copied.
	/// </summary>
	public Regimen(Regimen reg)
	{
		this.Alive  = reg.Alive;
		SModel	= reg.SModel;
		SInput	= reg.SInput;
		SMyVar	= reg.SMyVar;
		Model	= reg.Model;
		Input	= reg.Input;
		MyVar	= reg.MyVar;
		MyAuc	= reg.MyAuc;
		MyAve	= reg.MyAve;
		Events  = reg.Events;
		ProfileN = new Profile(reg.ProfileN);
		ProfileS = new Profile(reg.ProfileS);
		LinEqu	= reg.LinEqu;

		Tdur	= reg.Tdur;
		Tlag    = reg.Tlag;
		Eps		= reg.Eps;
		pSS		= reg.pSS;
		TintMax	= reg.TintMax;
		Nmax	= reg.Nmax;
		ITmax	= reg.ITmax;

		MTarget	= reg.MTarget;
		LTarget	= reg.LTarget;
		STarget	= reg.STarget;
		VTmin	= reg.VTmin;
		VTmax	= reg.VTmax;
		VTave	= reg.VTave;
		FTint	= reg.FTint;

		Load	= reg.Load;
		Dose	= reg.Dose;
		Tnul	= reg.Tnul;
		Tdur	= reg.Tdur;
		Tint	= reg.Tint;
		Ndos	= reg.Ndos;
	}

	// INTERFACE METHODS

	public virtual bool CalcReg()
	{
		// get appropriate regimen calculator

		Regimen rcalc = null;

		// Any exception, including a baseline above VTmin or a timeout, ends in Status and a false
		// result.
		try
		{
			// verify target value is not exceeded by initial conditions

			if (MyVar.Object is TCompartment)
			{
				TCompartment comp = MyVar.Object as TCompartment;

				// A baseline above the minimum target makes the lower bound unreachable.
				if (comp != null && comp.Cb.Value > VTmin)
					throw new Exception(string.Format("Baseline parameter {0} exceeds minimum target value.", comp.Cb.FullName));
			}

			// check targets

			switch (MTarget)
			{
				case EMTarget.MIN_MAX:
				// Unknown target types fall through to the min/max calculator.
				default:					rcalc = new RegMinMax(this);	break;
				case EMTarget.AVE_MAX:		rcalc = new RegAveMax(this);	break;
				case EMTarget.AVE_MIN:		rcalc = new RegAveMin(this);	break;
				case EMTarget.AVE_AUTO:		rcalc = new RegAveAuto(this);	break;
				case EMTarget.AVE_INT:		rcalc = new RegAveInt(this);	break;
                case EMTarget.AVE:   rcalc = new RegAve(this);       break;
			}

			// calculate regimen

			if (MakePoly())
			{
				Algo = "EXP";
				sw = new Stopwatch();
				sw.Start();
				Poly.CalcReg(idx, free);
				Load = Poly.LDose;
				Dose = Poly.Dose;
				Tnul = Poly.Tnul;
				Tdur = Poly.Tinf;
				Tint = Poly.Tint;
				Ndos = Poly.Ndos;
				Tlag = 0.0;
				// Otherwise the rate spreads the dose over the interval, e.g. Dose 500 with Tint
				// 12 gives about 41.7 per time unit.
				if ((int)Poly.Roa == -2)
					Rate = Poly.Dose/Poly.Tinf;
				else
					Rate = Poly.Dose/Poly.Tint;
				ProfileN = CnvProfile(Poly.ProfileN, Poly.Cb);
				ProfileS = CnvProfile(Poly.ProfileS, Poly.Cb);
				STarget = Poly.STarget;
				CPUtime = sw.ElapsedMilliseconds;
				// Null events make UpdateModel write regular events for the polynomial result.
				Events = null;
			}
			else
			{
				Algo = "DIF";
				rcalc.CalcReg();
				Load = rcalc.Load;
				Dose = rcalc.Dose;
				Tnul = rcalc.Tnul;
				Tdur = rcalc.Tdur;
				Tint = rcalc.Tint;
				Ndos = rcalc.Ndos;
				Rate = rcalc.Rate;
				Tlag = rcalc.Tlag;
				STarget = rcalc.STarget;
				CPUtime = rcalc.CPUtime;

			}
		}
		catch (Exception e)
		{
			Status = e.Message;
			return false;
		}

		Status = "";
		return true;
	}

	/// <summary>
	/// ttop and tdal are the sample times, relative to each dose, stored as Ttop and Tdal in both
	/// profiles; values larger than Tint in magnitude are reset to 0.
	/// </summary>
	public virtual bool CalcProf(double ttop = 0.5, double tdal = 0.0)
	{
        TEvent obsEvt = null;

		try
		{
			if (MakePoly())
			{
				Poly.CalcProf(ttop, tdal, idx, free);
				ProfileN = CnvProfile(Poly.ProfileN, Poly.Cb);
				ProfileS = CnvProfile(Poly.ProfileS, Poly.Cb);
          }
            else if (MTarget != EMTarget.AVE)
            {

                // For an infusion the stored peak time counts from the start of the dose, e.g.
                // ttop 0.5 with Tdur 1 stores 1.5, while the simulator receives 0.5.
                if (Input is TInfusion)
                    ttop += Tdur;

                if (Math.Abs(ttop) > Tint)
                    ttop = 0;

                if (Math.Abs(tdal) > Tint)
                    tdal = 0;

                Model.Simulator.Settings.Preset.UseProfile = true;
                // The simulator measures the peak sample from the end of each dose itself.
                Model.Simulator.Settings.Profile.Ttop = ttop - Tdur;
                Model.Simulator.Settings.Profile.Tdal = tdal;

                ProfileN.Ttop = ProfileS.Ttop = ttop;
                ProfileN.Tdal = ProfileS.Tdal = tdal;

                PrepareModel(new SimOutput(ProfSimOutput));

                // A load at time 0 and Nmax - 1 maintenance doses from Tint on; ProfSimOutput
                // aborts the run once steady state is reached.
                obsEvt = Input.AddEvent(false, Load, 0.0, Tdur, Tint, 1, 0.0);
                Input.AddEvent(false, Dose, Tint, Tdur, Tint, Nmax - 1, 0.0);
                RunSim(Nmax * Tint);

                // With a single dose the trough before it is taken from the steady-state run.
                if (Ndos == 1)
                    ProfileN.Vdap = ProfileS.Vdal;
            }
            else
            {
                // The average target is profiled by a RegAve copy that shares this model.
                Regimen profile = new RegAve(this);
                profile.CalcProf(0.5, 0.0);
                ProfileN = profile.ProfileN;
                ProfileS = profile.ProfileS;
            }

            if (!(Input is TInjection) && !(Input is TInfusion))
            {
                // force output events for maximun concentration

                if (EVTmax)
                {
                    ProfileN.Ttop = ProfileN.Tmax;
                    ProfileS.Ttop = ProfileS.Tmax;

                    ProfileN.Vtop = ProfileN.Vmax;
                    ProfileS.Vtop = ProfileS.Vmax;
                }

                // add delay of observation events to profile (oral input only)

                if (obsEvt != null)
                {
                    TEvent pseEvt = new TEvent(obsEvt);

                    Input.SetEvent(pseEvt);
                    Input.GetEvent(pseEvt);

                    if (pseEvt.DelaySymbol != null)
                    {
                        double delay = pseEvt.DelaySymbol.Value;

                        ProfileS.Tmax += delay;
                        ProfileS.Tmin += delay;
                        ProfileN.Tmax += delay;
                        ProfileN.Tmin += delay;

                        ProfileS.Ttop += delay;
                        ProfileS.Tdal += delay;
                        ProfileN.Ttop += delay;
                        ProfileN.Tdal += delay;
                    }
                }
            }
        }
		catch (Exception e)
		{
			Status = e.Message;
			return false;
		}

		Status = "";
		return true;
	}

	public virtual int CalcNdos()
	{
		// The average target keeps its dose count and runs no simulation.
		if (MTarget == EMTarget.AVE)
			return Ndos;

		try
		{
			// Two doses are assumed for the profile run below and remain the result if the
			// expansion reports failure.
			Ndos = 2;

			if (MakePoly())
			{
				if (Poly.CalcNdos(idx))
					Ndos = Poly.Ndos;
			}
			else
			{
				// The profile run supplies ProfileS.Vmin, the steady-state trough that
				// NdosSimOutput compares against.
				CalcProf();

				PrepareModel(new SimOutput(NdosSimOutput));

				Input.AddEvent(false, Load, 0.0, Tdur, Tint, 1, 0.0);
				Input.AddEvent(false, Dose, Tint, Tdur, Tint, Nmax - 1, 0.0);
				RunSim(Nmax * Tint);

				// Idos is the number of doses started before the trough came within tolerance, or
				// every dose if the run never aborted.
				Ndos = Idos;
			}
		}
		catch (Exception e)
		{
			Status = e.Message;
			return -1;
		}

		Status = "";
		return Ndos;
	}

	/// <summary>
	/// Rounds the calculated regimen to practical intervals and dose amounts and builds four
	/// candidate regimens, each simulated for dose count and profile.
	/// </summary>
	public virtual bool CalcPrac(double[] doses = null, double[] times = null, double ttop = 0.5, double tdal = 0.0)
	{
		if (MTarget == EMTarget.AVE)
			return false;

		try
		{
			if (times == null || times.Length == 0)
				times = new double[] { 1, 2, 3, 4, 6, 8, 12, 24, 48, 72, 96, 120, 144, 168 };

			if (doses == null || doses.Length == 0)
			{
				// Default doses scale with the calculated dose, e.g. Dose 350 gives log10 2.54,
				// floor 2, unit 1000, so doses 100, 500 and 1000.
				double unit = Math.Pow(10.0, 1.0 + Math.Floor(Math.Log10(Dose))); //same unit as user-defined dose
				doses = new double[] { unit / 10, unit / 2, unit };
			}

			List<double> units = new List<double>();

			// Each dose and each sum of two doses is a candidate amount, e.g. 100, 500 and 1000
			// give 100, 200, 500, 600, 1000, 1100, 1500 and 2000 after Distinct and sorting.
			for (int ix = 0; ix < doses.Length; ix++)
			{
				units.Add(doses[ix]);
                for (int jx = 0; jx < doses.Length; jx++)
                    units.Add(doses[ix] + doses[jx]);
            }

			var uds = units.Distinct().OrderBy(unit => unit).ToArray();

			// The interval is bracketed by listed times, e.g. Tint 10 gives 8 and 12.
			var pTint = PTint(Tint, times);
			var fTint = pTint.Item1;
			var cTint = pTint.Item2;

			// Keeps the dosing rate: Dose 350 over Tint 10 is 35 per hour, so 280 for 8 hours,
			// bracketed by the amounts 200 and 500.
			var pDosef = PDose( (Dose/Tint) * fTint, uds);
			var Dosef = pDosef.Item1;
			var fDosef = pDosef.Item2;

			var pDosec = PDose( (Dose/Tint) * cTint, uds);
			var Dosec = pDosec.Item1;
			var cDosec = pDosec.Item2;
        
			// Largest amount not above the load; DefaultIfEmpty yields 0 when none exists, and the
			// upper dose of the longer interval is used instead.
			var sLoad = uds.Where(unit => unit <= Load).DefaultIfEmpty().Max();

			if(sLoad == 0)
				sLoad = cDosec;

			Practical = new Regimen[4];

			// Candidates are lower and upper dose on the shorter interval, then on the longer one,
			// each with a load at least as large as its dose.
			for(int ix=0; ix < 4; ix++)
				Practical[ix] = new Regimen(this);

			Practical[0].Tint = fTint;
			Practical[0].Dose = Dosef;
			Practical[0].Load = Math.Max(sLoad, Dosef);
			Practical[0].Ndos = 1;

			Practical[1].Tint = fTint;
			Practical[1].Dose = fDosef;
			Practical[1].Load = Math.Max(sLoad, fDosef);
			Practical[1].Ndos = 1;

			Practical[2].Tint = cTint;
			Practical[2].Dose = Dosec;
			Practical[2].Load = Math.Max(sLoad, Dosec);
			Practical[2].Ndos = 1;

			Practical[3].Tint = cTint;
			Practical[3].Dose = cDosec;
			Practical[3].Load = Math.Max(sLoad, cDosec);
			Practical[3].Ndos = 1;

			// The copies share one working model, so each is calculated in turn.
			foreach (Regimen reg in Practical)
			{
				reg.ForceDifferential = ForceDifferential;
				reg.Alive = Alive;
				reg.CalcNdos();
				reg.CalcProf(ttop, tdal);
			}
		}
		catch (Exception e)
		{
			Status = e.Message;
			return false;
		}

		Status = "";
		return true;
	}

	/// <summary>
	/// Returns the listed times just below and just above tint. When none is below, half the upper
	/// one is used, e.g. 0.5 for tint 0.5. When none is above, twice the lower one is used, e.g.
	/// 168 and 336 for tint 200.
	/// </summary>
	private Tuple<double, double> PTint(double tint, double[] times)
	{
		double sTime = times.Where(time => time <= tint).DefaultIfEmpty().Max();
		double iTime = times.Where(time => time > tint).DefaultIfEmpty().Min();

		if (sTime == 0)
			sTime = iTime / 2;
		if (iTime == 0)
			iTime = sTime * 2;

		return new Tuple<double, double>(sTime, iTime);
	}

	/// <summary>
	/// Returns the amounts bracketing dose; below the smallest it returns the first two amounts,
	/// and above the largest the last two, so units needs at least two entries.
	/// </summary>
	private Tuple<double, double> PDose(double dose, double[] units)
	{
		double dUnit = units.Where(unit => unit <= dose).DefaultIfEmpty().Max();
		double uUnit = units.Where(unit => unit >  dose).DefaultIfEmpty().Min();

		if (dUnit == 0)
		{
			dUnit = units[0];
			uUnit = units[1];
		}
		else if (uUnit == 0)
		{
			dUnit = units[units.Length - 2];
			uUnit = units[units.Length - 1];
		}
        return new Tuple<double, double>(dUnit, uUnit);
	}

	public void UpdateInput()
	{
		// Writes the regimen into the working input: a load at 0 and Ndos - 1 doses from Tint on,
		// or for the average target a bolus load and one infusion both at 0.
		Input.Events.Clear();

		if (MTarget != EMTarget.AVE)
		{
			if (Ndos > 0)
				Input.AddEvent(Load, 0.0, Tdur, Tint, 1, 0.0);

			if (Ndos > 1)
				Input.AddEvent(Dose, Tint, Tdur, Tint, Ndos - 1, 0.0);
		}
		else
		{
			Input.AddEvent(Load, 0.0, 0.0, 0.0, 1, 0.0);
			Input.AddEvent(Dose, 0.0, Tdur, 0.0, 1, 0.0);
		}
	}

	/// <summary>
	/// The Tnul parameter hides the field, so events are shifted by the argument and not by the
	/// regimen's own Tnul. replace clears the events of every input of the reference model first.
	/// </summary>
	public void UpdateModel(bool regular = true, bool replace = true, double Tnul = 0)
	{
		if (replace)
			foreach (KeyValuePair<String, TObject> kvp in SModel.Objects.Where(obj => obj.Value is TInput))
				kvp.Value.Events.Clear();

		if (MTarget != EMTarget.AVE)
		{
			if (regular || Events == null)
			{
				if (Ndos > 0)
					SInput.AddEvent(Load, Tnul, Tdur, Tint, 1, 0.0);

				if (Ndos > 1)
					SInput.AddEvent(Dose, Tnul + Tint, Tdur, Tint, Ndos - 1, 0.0);
			}
			else
			{
				foreach (TEvent evt in Events)
				{
					// Only the added copies are shifted, so a repeated call gives the same events.
					SInput.AddEvent(evt.Eval, evt.Tnul + Tnul, evt.Tdur, evt.Tint, evt.Nevt, 0.0);
				}
			}
		}
		else
		{
			SInput.AddEvent(Load, Tnul, 0.0, 0.0, 1, 0.0);
			SInput.AddEvent(Dose, Tnul, Tdur, 0.0, 1, 0.0);
		}
	}

	/// <summary>
	/// With a negative Tins, computes a time after the last event and observation and returns
	/// false. With a given Tins, returns true when an event or observation lies at or after it.
	/// </summary>
	public bool CalcTins(ref double Tins)
	{
		SModel.ExpandEvents();
		SModel.ExpandObservations();

		TEvent		lastEvt = SModel.Events.LastOrDefault();
		TObservation	lastObs = SModel.Observations.LastOrDefault();

		if (Tins < 0)
		{
			Tins = 0.0;

			if (lastEvt != null)
			{
				Tins = lastEvt.Tnul;

				// For repeated doses the last event is a bolus (On) or an infusion's end (Off); the
				// duration is subtracted before an interval is added.
				if (lastEvt.Type == EventType.On || lastEvt.Type == EventType.Off)
				{
					if (lastEvt.Tint > 0)
						Tins += -lastEvt.Tdur;
				}

				// Example: last bolus at 48 with interval 12 and User.Tint 8 gives 48 + 8 = 56; an
				// observation at 60 then moves it to 61. User must be set whenever an event
				// exists.
				if (lastEvt.Tint > 0 && User.Tint > 0)
					Tins += Math.Min(User.Tint, lastEvt.Tint);
				else if (lastEvt.Tint > 0)
					Tins += lastEvt.Tint;
				else if (User.Tint > 0 && MTarget != EMTarget.AVE)
					Tins += User.Tint;
				else
					Tins += 8.0; // default to 8 hours

				if (lastObs != null && lastObs.Tobs >= Tins)
					Tins = lastObs.Tobs + 1;
			}
			else if (lastObs != null)
				Tins = lastObs.Tobs + 1;
		}
		else if ((lastEvt != null && lastEvt.Tnul >= Tins) || (lastObs != null && lastObs.Tobs >= Tins))
			return true;

		return false;
	}

	/// <summary>
	/// Keeps the infusion rate while changing its duration, e.g. Dose 600 over 2 gives rate 300, so
	/// tinf 3 yields Dose 900.
	/// </summary>
	public double DoseInf(double tinf)
	{
		double rate = Dose/Tdur;
		Tdur = tinf;
		Dose = rate*tinf;
		return Dose;
	}

	/// <summary>
	/// Returns true only when an expansion exists and the target, compartment digit, variable name,
	/// quantity and route are all supported; the Poly fields are set before these checks.
	/// </summary>
	public bool MakePoly()
	{
		if (MTarget == EMTarget.AVE)
			return false;

        // create polynomia expansion (only if available)

        var missObjs = new List<TObject>();
        Poly = PolCnv.MakePolyExp(Model, missObjs, Input);

		if (ForceDifferential || Poly == null)
			return false;

		// set targets as known

		Poly.LTarget  = LTarget;
		Poly.MTarget  = MTarget;

		// The expansion works on concentrations above baseline, so Cb is subtracted from the
		// targets and added back in CnvProfile.
		Poly.CminT = VTmin - Poly.Cb;
		Poly.CmaxT = VTmax - Poly.Cb;
		Poly.CaveT = VTave - Poly.Cb;
		Poly.TintT = FTint;

		Poly.LDose = Load;
		Poly.Dose = Dose;
		Poly.Tnul = Tnul;
		Poly.Tinf = Tdur;
		Poly.Tint = Tint;
		Poly.Ndos = Ndos;

		// set variable idx and free

		switch (MyVar.Object.Name.Last())
		{
			case '1': idx = 1; break;
			case '2': idx = 2; break;
			case '3': idx = 3; break;
			case '4': idx = 4; break;
			default : return false;
		}

		switch (MyVar.Name)
		{
			case "C":  free = false; break;
			case "Cu": free = true;  break;
			default: return false;
		}

		// if target is a concentration, check whether monitored by poly object

		bool fdefined = false;

		// missObjs is filled by MakePolyExp; a concentration target is accepted only if its object
		// appears in that list.
		if (MyVar.Quantity == TQuantity.Conc)
			foreach(TObject obj in missObjs)
			{
				if (obj.Name == MyVar.Object.Name)
				{
					fdefined = true;
					break;
				}
			}

		if (!fdefined)
			return false;

		// set roa

		if (Input is TInjection || (Input is TInfusion && Tdur == 0.0))
			Poly.Roa = Poly.LRoa = ERoa.IN;
		else if (Input is TInfusion && MTarget == EMTarget.AVE)
		{ 
			Poly.Roa = (ERoa)(-2);
			Poly.LRoa = ERoa.IN;
		}
		else if (Input is TInfusion && Tdur > 0.0)
			Poly.Roa = Poly.LRoa = ERoa.IF;
		else if (Input is TAbsorption && Tdur == 0.0)
			Poly.Roa = Poly.LRoa = ERoa.EV;
		else
			return false;

		// in place checking of resulting model

		Poly.UpdateModel();

		return true;
	}

	/// <summary>
	/// Adds the baseline back to every concentration; times and pSS are copied unchanged.
	/// </summary>
	protected Profile CnvProfile(Sysatro.Edsim.PolExp.Profile polyProfile, double Cb = 0.0)
	{
		Profile prf = new Profile(this, 0.0, 0.5);

		prf.Vmin = polyProfile.Cmin + Cb;
		prf.Vmax = polyProfile.Cmax + Cb;
		prf.Vave = polyProfile.Cave + Cb;
		prf.Vdap = polyProfile.Cdap + Cb;
		prf.Vdal = polyProfile.Cdal + Cb;
		prf.Vtop = polyProfile.Ctop + Cb;
		prf.Tmin = polyProfile.Tmin;
		prf.Tmax = polyProfile.Tmax;
		prf.Tdal = polyProfile.Tdal;
		prf.Ttop = polyProfile.Ttop;
		prf.pSS  = polyProfile.pSS;

		return prf;
	}

	// INTERNAL METHODS

	protected void InitRegimen(bool isRate = false)
	{
		// Starts the timeout clock for the derived calculators; ExitRegimen reads it, so it must
		// be called first.
		sw = new Stopwatch();
		sw.Start();

		Model.Reset();

		// remove events
		Input.Events.Clear();

		// prepare load

		Ndos = 1;
		Dose = 100;
		Tint = 24;
		Tnul = 0;

		Model.Simulator.Settings.Preset.UseProfile = false;

		// verify targets

		if (VTmin > VTmax)
			MathExt.Swap(ref VTmin, ref VTmax);

		// An average outside the open target range becomes the midpoint, e.g. VTmin 2 and VTmax 10
		// give 6.
		if (VTave <= VTmin || VTave >= VTmax)
			VTave = (VTmin + VTmax)/2;

		if (VTmin == VTmax)
			throw new TargetException();

		// set initial load

		TCompartment comp = Input.Ay.Object as TCompartment;

		// When the input doses straight into the compartment whose concentration is targeted, the
		// first guess is target times volume, e.g. VTmax 10 with V 50 gives 500.
		if (comp != null && Input.Ay.Object == MyVar.Object && MyVar.Quantity == TQuantity.Conc)
		{
			if (isRate)
				Dose = VTave*comp.V.Value;
			else
				Dose = VTmax*comp.V.Value;
		}

		Load = Dose;
	}

	protected void ExitRegimen()
	{
		CPUtime = sw.ElapsedMilliseconds;
	}

	/// <summary>
	/// Events must be expanded after Xend is set and before the run; restore is passed to the
	/// simulator.
	/// </summary>
	protected bool RunSim(double Tend, bool restore=false)
	{
		Model.Simulator.Settings.Xend = Tend;
		Model.ExpandEvents();

		level = false;
        Model.Simulator.Run(SimMode.Standard, restore);

		return level;
	}

	/// <summary>
	/// Resets and stores the model state, clears input and simulator events, then registers simProc
	/// so the next RunSim reports to it.
	/// </summary>
	protected void PrepareModel(SimOutput simProc = null)
	{
		Model.Reset();
		Model.StoreState();

		Input.Events.Clear();

		Model.Simulator.ClearEvents(true);

		if (simProc != null)
			Model.Simulator.OutputEvent += simProc;

		Model.Simulator.Reset();
	}

	protected void AttachIntegrator()
	{
		double n = 1.0;
		string s = "";

		// Finds the first unused name Integrator01, Integrator02 and so on.
		do
			s =	"Integrator" + (n++).ToString("00");
		while(Model.Objects.ContainsKey(s));

		integrator = new TIntegrator();

		Model.AddObject(s, integrator);
		// The integrator reads the variable named after MyVar from the linked object and takes its
		// dose times from Input.
		integrator.Externals["M"].ExtName = MyVar.Name;
		integrator.EventObject = Input;

		Model.Link(MyVar.Object, integrator);
		Model.Build(false);

		// get integrator variables

		MyAuc = integrator.Variables["AUC"];
		MyAve = integrator.Variables["AVE"];
	}

	protected void StoreIrregular()
	{
		// get events

		Events.Clear();

		foreach (TEvent evt in Input.Events)
			Events.Add(new TEvent(evt));
	}


	/// <summary>
	/// Searches the loading dose that makes the peak over Ndos + 1 doses reach VTmax. The first
	/// step scales the load proportionally, e.g. load 500 with peak 12.5 and target 10 gives 400.
	/// Later steps pass the previous and current load/peak pairs to LinEqu and take X at VTmax.
	/// </summary>
	protected void ReCalcLoadVmax()
	{
		PrepareModel(new SimOutput(LoadSimOutput));

		// add events to dose

		cevt = Input.AddEvent(false, Load, 0.0, Tdur, Tint, 1, 0.0);
		Input.AddEvent(false, Dose, Tint, Tdur, Tint, Ndos, 0.0);

		// solve non-linear equation

		double X0 = 0.0;
		double Y0 = 0.0;
		double Yr = 0.0;

		for (int iter = 0; iter < ITmax; iter++)
		{
			cevt.Eval = Load;

			RunSim(Ndos*Tint);

			X0 = 0.0;
			if (Y0 != 0)
				X0 = LinEqu.CalcParms(
					Y0, Yr, Load, Vmax)
					.X(VTmax);

			// A non-positive estimate falls back to proportional scaling.
			if (X0 <= 0)
				X0 = Load*VTmax/Vmax;

			Y0 = Load;
			Yr = Vmax;
			Load = X0;

			// Load already holds the next estimate here, so on convergence it is one step past the
			// simulated value.
			if (Math.Abs(VTmax - Vmax)/VTmax < Eps)
				break;
		}
	}

	/// <summary>
	/// Same search as ReCalcLoadVmax, with the largest pre-dose average from the integrator in
	/// place of the peak.
	/// </summary>
	protected void ReCalcLoadVave()
	{
		PrepareModel(new SimOutput(LoadSimOutput));

		// add events to dose

		cevt = Input.AddEvent(false, Load, 0.0, Tdur, Tint, 1, 0.0);
		Input.AddEvent(false, Dose, Tint, Tdur, Tint, Ndos, 0.0);

		// solve non-linear equation

		double X0 = 0.0;
		double Y0 = 0.0;
		double Yr = 0.0;

		for (int iter = 0; iter < ITmax; iter++)
		{
			cevt.Eval = Load;

			RunSim(Ndos*Tint);

			X0 = 0.0;
			if (Y0 != 0)
				X0 = LinEqu.CalcParms(
					Y0, Yr, Load, Vave)
					.X(VTave);

			if (X0 <= 0)
				X0 = Load*VTave/Vave;

			Y0 = Load;
			Yr = Vave;
			Load = X0;

			if (Math.Abs(VTave - Vave)/VTave < Eps)
				break;
		}
	}

	// callbacks for simulation outputs

	private void LoadSimOutput(long index, OutType outtype, ref bool abort)
	{
		IsAlive();

		// Index 0 marks a new run, so the tracked maximum and average restart.
		if (index == 0)
			Vmax = Vave = 0;

		if (MyVar.Value > Vmax)
			Vmax = MyVar.Value;

		// The average is sampled just before each dose, when the integrator holds a full interval.
		if (outtype == OutType.PreOn && MyAve.Value > Vave)
			Vave = MyAve.Value;
	}

	/// <summary>
	/// Tracks peak, trough, average and sample values per dosing interval. It copies them into
	/// ProfileN at dose Ndos and into ProfileS at steady state, then aborts the run.
	/// </summary>
	private void ProfSimOutput(long index, OutType outtype, ref bool abort)
	{
		IsAlive();

		if (index == 0)
		{
			Vmax = Vmin = Vave = Vtop = Vdal = Idos = 0;

			Ttop = TimeUtils.DiscreteTime(ProfileN.Ttop);
			// The first trough sample lies one interval after the load, at Tint + Tdal; the
			// targets serve as values until samples are taken.
			Tdal = TimeUtils.DiscreteTime(ProfileN.Tdal + Tint);

			Vtop = VTmax;
			Vdal = VTmin;
		}

		if (Ttop == Model.Sys.Time)
			Vtop = MyVar.Value;
		if (Tdal == Model.Sys.Time)
		{
			// Vdap keeps the previous trough whenever a new one is sampled.
			Vdap = Vdal;
			Vdal = MyVar.Value;
		}

		switch (outtype)
		{
			case OutType.Min:
				Vmin = MyVar.Value;
				// Idos counts started doses, so the current dose began at (Idos - 1) * Tint and
				// the time is relative to it.
				Tmin = Model.Sys.Tsim.Value - (Idos - 1)*Tint;
				break;
			case OutType.PreOn:
				// ProfileS.Vave temporarily holds the previous interval's average for the
				// convergence test below.
				ProfileS.Vave  = Vave;
				Vave = MyAve.Value;

				// get minimum concentration

				if (Vmin > MyVar.Value || Vmin == 0)
				{
					Vmin = MyVar.Value;
					Tmin = Tint;
				}

				if (Vmax < MyVar.Value || Vmax == 0)
				{
					Vmax = MyVar.Value;
					Tmax = Tint;
				}

                if (Idos > 0) {
                    if (Idos == Ndos)
                    {
                        ProfileN.Tmax = Tmax;
                        ProfileN.Tmin = Tmin;
                        ProfileN.Vmax = Vmax;
                        ProfileN.Vmin = Vmin;
                        ProfileN.Vave = Vave;
                        ProfileN.Vtop = Vtop;
                        ProfileN.Vdal = Vdal;
                        ProfileN.Vdap = Vdap;
                    }
                    else if (Idos >= Ndos)
                    {
                        // Steady state when the average changes by less than Eps/10 (1e-5 for the
                        // default Eps) between intervals, or at dose Nmax - 1.
                        if (Math.Abs(Vave - ProfileS.Vave) / Vave < Eps/10 || Idos == Nmax - 1)
                        {
                            ProfileS.Tmax = Tmax;
                            ProfileS.Tmin = Tmin;
                            ProfileS.Vmax = Vmax;
                            ProfileS.Vmin = Vmin;
                            ProfileS.Vave = Vave;
                            ProfileS.Vtop = Vtop;
                            ProfileS.Vdal = Vdal;
                            ProfileS.Vdap = Vdap;
                            ProfileS.pSS = 100;
                            ProfileN.pSS = ProfileN.Vmin / ProfileS.Vmin * 100;
                            abort = true;
                        }
                    }

				// Sample times move to the interval that starts with the next dose.
				Ttop = TimeUtils.DiscreteTime(Idos*Tint + ProfileN.Ttop);
				Tdal = TimeUtils.DiscreteTime((Idos + 1)*Tint + ProfileN.Tdal);
                }
	
				break;
			case OutType.PostOn:
				// After each dose the peak restarts at the current value at time 0 and the trough
				// is cleared.
				Vmax = MyVar.Value;
				Tmax = 0.0;

				Vmin = 0.0;
				Tmin = 0.0;

				Idos += 1;
				break;
			case OutType.PostOff:
			case OutType.Max:
				if (Vmax < MyVar.Value || Vmax == 0)
				{
					Vmax = MyVar.Value;
					Tmax = Model.Sys.Tsim.Value - (Idos - 1)*Tint;
				}
				break;
		}
	}

	/// <summary>
	/// Counts doses until a trough lies within (100 - pSS)% of ProfileS.Vmin, e.g. pSS 99 and Vmin
	/// 4 allow 0.04. Min outputs count after more than two doses, and pre-dose values only after
	/// more than one dose and without lag.
	/// </summary>
	private void NdosSimOutput(long index, OutType outtype, ref bool abort)
	{
		IsAlive();


		if (index == 0)
			Vmin = Idos = 0;

		switch (outtype)
		{
			case OutType.Min:
				Vmin = MyVar.Value;
				if (Idos > 2 && Math.Abs(Vmin - ProfileS.Vmin)/ProfileS.Vmin < (100 - pSS)/100)
				{
					abort = true;
					return;
				}
				break;
			case OutType.PreOn:
				Vmin = MyVar.Value;
				if (Idos > 1 && Tlag == 0 && Math.Abs(Vmin - ProfileS.Vmin)/ProfileS.Vmin < (100 - pSS)/100)
				{
					abort = true;
					return;
				}
				break;
			case OutType.PostOn:
				Idos += 1;
				break;
		}
	}

}
}
