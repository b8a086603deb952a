/*
 * Models a patient's creatinine kinetics: the predicted amount A changes at production Pcr minus
 * clearance CLcr times concentration C, while body measures, clearance and production come from a
 * Patient calculator. Init fills missing population values and Connect restores initial values,
 * computes population and individual results, configures the shared patient field and resets
 * observation series. PreSim builds Ccr0, dt, Fcor and C series from the Ccr observations, and can
 * precompute clearance series and iteratively fit Fcor. During the run CalcNorm feeds the current
 * inputs to the shared patient and sets clearance and production according to Mode, and CalcDiff
 * accumulates the derivative of A.
 */
using System;
using System.Linq;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.PatLib;

namespace Sysatro.Edsim.ModObj
{
	[ Description("Patient class describing several physiological parameters."), MaxInOut(0, 0), Source(typeof(TScaler)), Target(typeof(TDialysis), typeof(XCovariate), typeof(TRecovery)) ]
	public class TPatientEx : BPatient
	{
		/// <summary>
		/// Values of Mode, which decide what drives clearance and production: observed Ccr or CLcr,
		/// or CLcrN (and PcrN) series precomputed in PreCalc. CalcNorm, PreSim, PreFit and PreCalc
		/// all branch on them.
		/// </summary>
		public const int INT_OBS_CCR = 0;
		public const int INT_OBS_CLCR = 1;
		public const int INT_CALC_CLCRN = 2;
		public const int INT_CALC_PCLCRN = 3;

		/// <summary>
		/// Sex values are cast straight to Patient.ESex in Connect and CalcPatient, so each must be
		/// a valid value of that enum.
		/// </summary>
		public const int MALE = 0;
		public const int FEMALE = 1;

		/// <summary>
		/// RFunc values are cast to Patient.ERFunc, and the code tests RFUNC_USER against
		/// RFunc.Value but ERFunc.USER and JELLIFFE22 against the cast value, so both numberings
		/// must agree.
		/// </summary>
		public const int RFUNC_MDRD = 0;
		public const int RFUNC_COCKCROFT = 1;
		public const int RFUNC_JELLIFFE1 = 2;
		public const int RFUNC_JELLIFFE21 = 3;
		public const int RFUNC_JELLIFFE22 = 4;
		public const int RFUNC_SCHWARTZ = 5;
		public const int RFUNC_USER = 6;
		public const int RFUNC_MDRD_IDMS = 7;
		public const int RFUNC_CKD_EPI = 8;
		public const int RFUNC_LM_R = 9;
		public const int RFUNC_LM_LBM_R = 10;
		/// <summary>
		/// RFuncW values are cast to Patient.ERFuncW the same way.
		/// </summary>
		public const int RFUNCW_LBM = 0;
		public const int RFUNCW_BW = 1;
		public const int RFUNCW_FFM = 2;

		public const int RACE_CAUCASIAN = 0;
		public const int RACE_NEGROID = 1;
		public const int RACE_MONGOLOID = 2;

		[ Description("Drug fat distribution ratio.") ]
		public TParameter Fd;
		[ Description("Gender.") ]
		public TOptConstant Sex;
		[ Description("Race.") ]
		public TOptConstant Race;
		[ Description("Renal function calculation method.") ]
		public TOptConstant RFunc;
		[ Description("Weight type used in renal function calculation method.") ]
		public TOptConstant RFuncW;
		[ Description("Calculation interpolation mode.") ]
		public TOptConstant Mode;
		[ Description("Presimulation fit of observed creatinine levels and predicted creatinine levels.") ]
		public TOptConstant Prefit;
		[ Description("Factor k in Schwartz childeren formula.") ]
		public TConstant KChild;
		[ Description("Maximum number of prefit iterations.") ]
		public TConstant MaxIT;
		[ Description("Prefit stop criterion (sum of squared devivations).") ]
		public TConstant StopIT;
		[ Description("Age.") ]
		public TVariable Age;
		[ Description("Body weight.") ]
		public TIntVariable Bw;
		[ Description("Body height.") ]
		public TIntVariable Bh;
		[ Description("Observed creatinine levels.") ]
		public TIntVariable Ccr;
		[ Description("Previous observed creatinine levels.") ]
		public TIntVariable Ccr0;
		[ Description("Time interval between 2 successive creatinine levels.") ]
		public TIntVariable dt;
		[ Description("Renal function.") ]
		public TIntVariable RF;
		[ Description("Liver function.") ]
		public TIntVariable LF;
		[ Description("Volume factor.") ]
		public TIntVariable VF;
		[ Description("Creatinine clearance/production correction factor.") ]
		public TIntVariable Fcor;
		[ Description("Normalized creatinine production rate.") ]
		public TIntVariable PcrN;
		[ Description("Normalized creatinine clearance.") ]
		public TIntVariable CLcrN;
		[ Description("Absolute creatinine clearance.") ]
		public TIntVariable CLcr;
		[ Description("Lean body mass.") ]
		public TVariable Lbm;
		[ Description("Lean body mass corrected for drug fat distribution.") ]
		public TVariable Lbmc;
		[ Description("Fat free mass.") ]
		public TVariable Ffm;
		[ Description("Body surface area.") ]
		public TVariable Bsa;
		[ Description("Body mass index.") ]
		public TVariable Bmi;
		[ Description("Absolute creatinine production rate.") ]
		public TVariable Pcr;
		[ Description("Volume of distribution of creatinine.") ]
		public TVariable V;
		[ Description("Predicted creatinine concentration.") ]
		public TVariable C;
		[ Description("Predicted creatinine amount.") ]
		public TDifVariable A;

		/// <summary>
		/// Shared calculator: Connect sets its method options, CalcNorm and PreCalc(double) write
		/// its per-time inputs, and PreCalc reads its Pcr and CLcr right after PreCalc(double).
		/// </summary>
		Patient patient;

		/// <summary>
		/// Registers the normalized RateN and FlowN quantities, looked up by name in the
		/// constructor, so the names must match. Each unit's factor is the matching absolute unit's
		/// factor divided by the area in its name, e.g. the µmol/min/1.73m² factor is the µmol/min
		/// factor / 1.73.
		/// </summary>
		static TPatientEx()
		{
			TQuantity rate = new TQuantity("RateN", "Normalized Rate");
			TQuantity flow = new TQuantity("FlowN", "Normalized Flow");
			rate.Add(new TUnit(rate, "mmol/h/m²", TQuantity.Rate.Units["mmol/h"].Factor, true), true, false);
			rate.Add(new TUnit(rate, "µmol/min/1.73m²", TQuantity.Rate.Units["µmol/min"].Factor / 1.73, true), false, true);
			rate.Add(new TUnit(rate, "µmol/min/1.85m²", TQuantity.Rate.Units["µmol/min"].Factor / 1.85, true));
			flow.Add(new TUnit(flow, "L/h/m²", TQuantity.Flow.Units["L/h"].Factor, false), true, false);
			flow.Add(new TUnit(flow, "mL/min/1.73m²", TQuantity.Flow.Units["mL/min"].Factor / 1.73, false), false, true);
			flow.Add(new TUnit(flow, "mL/min/1.85m²", TQuantity.Flow.Units["mL/min"].Factor / 1.85, false));
			TQuantity.Add(rate);
			TQuantity.Add(flow);
		}

		/// <summary>
		/// Defaults come from Patient.Standard; absolute CLcr and Pcr start as the normalized
		/// standard values times the standard Bsa, and A starts as V times C.
		/// </summary>
		public TPatientEx()
		{
			Fd = new TParameter(TQuantity.None.DefUnit, Patient.Standard.Fd);
			Sex = new TOptConstant(TQuantity.None.DefUnit, ( double ) Patient.Standard.Sex);
			Race = new TOptConstant(TQuantity.None.DefUnit, ( double ) Patient.Standard.Race);
			RFunc = new TOptConstant(TQuantity.None.DefUnit, ( double ) Patient.Standard.RFunc);
			RFuncW = new TOptConstant(TQuantity.None.DefUnit, ( double ) Patient.Standard.RFuncW);
			Mode = new TOptConstant(TQuantity.None.DefUnit, ( double ) INT_OBS_CCR);
			Prefit = new TOptConstant(TQuantity.None.DefUnit, ( double ) 0);
			KChild = new TConstant(TQuantity.None.DefUnit, Patient.Standard.KChild);
			MaxIT = new TConstant(TQuantity.None.DefUnit, 20);
			StopIT = new TConstant(TQuantity.None.DefUnit, 1.0e-6);
			Age = new TVariable(TQuantity.Age.DefUnit, Patient.Standard.Age);
			Bw = new TIntVariable(TQuantity.Weight.DefUnit, Patient.Standard.Bw);
			Bh = new TIntVariable(TQuantity.Length.DefUnit, Patient.Standard.Bh);
			Ccr = new TIntVariable(TQuantity.Conc.DefUnit, Patient.Standard.Ccr1);
			Ccr0 = new TIntVariable(TQuantity.Conc.DefUnit, Patient.Standard.Ccr0);
			dt = new TIntVariable(TQuantity.Time.DefUnit, Patient.Standard.dt);
			RF = new TIntVariable(TQuantity.Fraction.DefUnit, Patient.Standard.LF);
			LF = new TIntVariable(TQuantity.Fraction.DefUnit, Patient.Standard.LF);
			VF = new TIntVariable(TQuantity.Fraction.DefUnit, Patient.Standard.VF);
			Fcor = new TIntVariable(TQuantity.None.DefUnit, 1.0, true);
			PcrN = new TIntVariable(TQuantity.Rate.DefUnit, Patient.Standard.Pcr, true);
			CLcrN = new TIntVariable(TQuantity.Flow.DefUnit, Patient.Standard.CLcr, true);
			CLcr = new TIntVariable(TQuantity.Flow.DefUnit, Patient.Standard.CLcr * Patient.Standard.Bsa, true);
			Lbm = new TVariable(TQuantity.Weight.DefUnit, Patient.Standard.Lbm, true);
			Lbmc = new TVariable(TQuantity.Weight.DefUnit, Patient.Standard.Lbmc, true);
			Ffm = new TVariable(TQuantity.Weight.DefUnit, Patient.Standard.Ffm, true);
			Bsa = new TVariable(TQuantity.Area.DefUnit, Patient.Standard.Bsa, true);
			Bmi = new TVariable(TQuantity.Bmi.DefUnit, Patient.Standard.Bmi, true);
			Pcr = new TVariable(TQuantity.Rate.DefUnit, Patient.Standard.Pcr * Patient.Standard.Bsa, true);
			V = new TVariable(TQuantity.Volume.DefUnit, Patient.Standard.Vcr, true);
			C = new TVariable(TQuantity.Conc.DefUnit, Patient.Standard.Ccr1, true);
			A = new TDifVariable(TQuantity.Amount.DefUnit, Patient.Standard.Vcr * Patient.Standard.Ccr1, true);

			patient = new Patient(true);

			Sex.AddOption(MALE, "Male");
			Sex.AddOption(FEMALE, "Female");

			Race.AddOption(RACE_CAUCASIAN, "Caucasian");
			Race.AddOption(RACE_NEGROID, "Negroid");
			Race.AddOption(RACE_MONGOLOID, "Mongoloid");

			RFunc.AddOption(RFUNC_COCKCROFT, "Cockcroft");
			RFunc.AddOption(RFUNC_JELLIFFE1, "Jelliffe 1");
			RFunc.AddOption(RFUNC_JELLIFFE21, "Jelliffe 21");
			RFunc.AddOption(RFUNC_JELLIFFE22, "Jelliffe 22");
			RFunc.AddOption(RFUNC_MDRD, "MDRD");
			RFunc.AddOption(RFUNC_MDRD_IDMS, "MDRD IDMS");
			RFunc.AddOption(RFUNC_CKD_EPI, "CKD-EPI");
			RFunc.AddOption(RFUNC_LM_R, "LM-R");
			RFunc.AddOption(RFUNC_LM_LBM_R, "LM-LBM-R");
			RFunc.AddOption(RFUNC_SCHWARTZ, "Schwartz");
			RFunc.AddOption(RFUNC_USER, "User defined");

			RFuncW.AddOption(RFUNCW_LBM, "Lbm");
			RFuncW.AddOption(RFUNCW_BW, "Bw");
			RFuncW.AddOption(RFUNCW_FFM, "Ffm");

			Mode.AddOption(INT_OBS_CCR, "Interpolate observed Ccr");
			Mode.AddOption(INT_OBS_CLCR, "Interpolate observed CLcr");
			Mode.AddOption(INT_CALC_CLCRN, "Interpolate calculated CLcrN");
			Mode.AddOption(INT_CALC_PCLCRN, "Interpolate calculated PCLcrN");

			Prefit.AddOption(0, "No");
			Prefit.AddOption(1, "Yes");

			Interactant = true;

			// PcrN and CLcrN display in normalized units registered by the static constructor,
			// found by quantity and unit name.
			Bh.Unit = new TUnit(TQuantity.Length.Units["cm"]);
			Ccr.Unit = new TUnit(TQuantity.Conc.Units["µmol/L"]);
			Ccr0.Unit = new TUnit(TQuantity.Conc.Units["µmol/L"]);
			C.Unit = new TUnit(TQuantity.Conc.Units["µmol/L"]);
			A.Unit = new TUnit(TQuantity.Amount.Units["mmol"]);
			Pcr.Unit = new TUnit(TQuantity.Rate.Units["µmol/min"]);
			CLcr.Unit = new TUnit(TQuantity.Flow.Units["mL/min"]);
			PcrN.Unit = new TUnit(TQuantity.Quantities["RateN"].Units["µmol/min/1.73m²"]);
			CLcrN.Unit = new TUnit(TQuantity.Quantities["FlowN"].Units["mL/min/1.73m²"]);
			Bsa.UnitFormat = "0.00";

			Fd.MaxValue = 1.0;
			Age.MaxValue = 120.0;
			Bw.MaxValue = 750.0;
			Bh.MaxValue = 3.0;
			Ccr.MaxValue = 904.96;
			Ccr0.MaxValue = 904.96;
			dt.MaxValue = 1000.0;
			Bw.MinValue = 0.1;
			Bh.MinValue = 0.1;
			Ccr.MinValue = 1.1312;
			Ccr0.MinValue = 1.1312;
			dt.MinValue = 1.0;
			Bw.LogDist = Bh.LogDist = Ccr.LogDist = Ccr0.LogDist = dt.LogDist = false;
			RF.Covar = LF.Covar = VF.Covar = true;
		}

		/// <summary>
		/// Any variable whose population value is exactly 0.0 takes its current value, so
		/// CalcPopulation gets nonzero inputs; a population value deliberately set to 0 is
		/// overwritten too.
		/// </summary>
		public override void Init()
		{
			Substance = new TSubstance("Creatinine", 113.12);
			foreach (TSymbol s in Symbols.Values)
			{
				if (s is TVariable && s.PopValue == 0.0)
				{
					s.PopValue = s.Value;
				}
			}
		}

		/// <summary>
		/// Restoring every variable to Vini first makes repeated Connect calls start from the same
		/// state; population values are computed before individual ones.
		/// </summary>
		public override void Connect()
		{
			foreach (TSymbol s in Symbols.Values.Where(s => s is TVariable))
			{
				s.Value = s.Vini;
			}
			ResetInterpolation();
			CalcPopulation();
			CalcPatient();
			patient.Sex = ( Patient.ESex ) ( int ) Sex.Value;
			patient.Race = ( Patient.ERace ) ( int ) Race.Value;
			patient.RFunc = ( Patient.ERFunc ) ( int ) RFunc.Value;
			patient.RFuncW = ( Patient.ERFuncW ) ( int ) RFuncW.Value;
			patient.KChild = KChild.Value;
			patient.Fd = Fd.Value;
			// With a user-defined method CLcr is the input, so Mode is forced to interpolate
			// observed CLcr.
			if ( patient.RFunc == Patient.ERFunc.USER )
			{
				Mode.Value = INT_OBS_CLCR;
			}
			// CLcr keeps its observations only when it drives the model; otherwise its series is
			// reset like the derived ones below, which PreSim rebuilds.
			if (Mode.Value != INT_OBS_CLCR)
			{
				CLcr.ResetObservations(true);
			}
			Ccr0.ResetObservations(true);
			dt.ResetObservations(true);
			PcrN.ResetObservations(true);
			CLcrN.ResetObservations(true);
			Fcor.ResetObservations(true);
			// Emptying C lets PreSim's count check pass and rebuild all derived series for this
			// connection.
			C.Observations.Clear();
			Bw.ResetObservations(false);
			Bh.ResetObservations(false);
			Ccr.ResetObservations(false);
			RF.ResetObservations(false);
			LF.ResetObservations(false);
			VF.ResetObservations(false);
			// Starting A at V times Ccr makes the predicted C equal the observed Ccr at the start.
			CalcNorm();
			A.Value = V.Value * Ccr.Value;
			// CLcr is editable only for the user-defined method, Ccr0 only for Jelliffe 22, and
			// Ccr exactly when CLcr is not.
			CLcr.ReadOnly = ! ( patient.RFunc == Patient.ERFunc.USER );
			Ccr0.ReadOnly = ! ( patient.RFunc == Patient.ERFunc.JELLIFFE22 );
			Ccr.ReadOnly = ! CLcr.ReadOnly;
			// Storing the computed values as Vini means the next Connect restores these results
			// rather than the raw defaults.
			foreach (TSymbol s in Symbols.Values.Where(s => s is TVariable))
			{
				s.Vini = s.Value;
			}
		}

		public override void Final()
		{
			CalcNorm();
		}

		/// <summary>
		/// A is set from Ccr interpolated at time 0, since V comes from the CalcNorm just before.
		/// </summary>
		public override void PreSim()
		{
			ResetInterpolation();
			CalcNorm();
			A.Value = V.Value * Ccr.ValueEx(0.0);
			// Runs only when Ccr has observations and C has none, so once after each Connect.
			if (Ccr.IntObservations.Count > 0 && C.Observations.Count == 0)
			{
				// C copies the observed Ccr values; PreFit compares them with the predictions.
				foreach (TObservation o in Ccr.IntObservations)
				{
					C.AddObservation(o.Tobs, o.Value, false);
				}
				// Fcor starts at 1.0 at every observation time, leaving clearance and production
				// uncorrected.
				foreach (TObservation o in Ccr.IntObservations)
				{
					Fcor.AddObservation(o.Tobs, 1.0, false);
				}
				// Ccr0 gets the previous observation and dt the gap; the first point pairs with
				// itself. For (0, 80) and (24, 100): Ccr0 is (0, 80), (24, 80) and dt is (0, 0),
				// (24, 24).
				for (int i = 0; i < Ccr.IntObservations.Count; i++)
				{
					TObservation o = Ccr.IntObservations[i];
					TObservation pre;
					if (i > 0)
					{
						pre = Ccr.IntObservations[i - 1];
					}
					else
					{
						pre = Ccr.IntObservations[i];
					}
					Ccr0.AddObservation(o.Tobs, pre.Value, false);
					dt.AddObservation(o.Tobs, o.Tobs - pre.Tobs, false);
				}

				// Calculated modes need CLcrN (and PcrN) series before the run, and PreFit
				// rebuilds them with updated Fcor.
				if (Mode.Value == INT_CALC_CLCRN || Mode.Value == INT_CALC_PCLCRN)
				{
					PreCalc();
				}

				if (Prefit.Value == 1)
				{
					PreFit();
				}
			}
		}

		/// <summary>
		/// Age grows from its initial value by simulation time divided by 8760.0, then all inputs
		/// go to the shared patient.
		/// </summary>
		public override void CalcNorm()
		{
			Age.Value = Age.Vini + Sys.Tsim.Value / 8760.0;
			patient.Age = Age.Value;
			patient.Bw = Bw.Value;
			patient.Bh = Bh.Value;
			patient.Ccr1 = Ccr.Value;
			patient.Ccr0 = Ccr0.Value;
			patient.dt = dt.Value;
			patient.RF = RF.Value;
			patient.LF = LF.Value;
			patient.VF = VF.Value;
			// Observed CLcr is absolute, so it is divided by the BSA from the current weight and
			// height to get the normalized input.
			if (Mode.Value == INT_OBS_CLCR)
			{
				patient.CLcr = CLcr.Value / Patient.CalcBsa(Bw.Value, Bh.Value);
			}
			patient.Calculate();
			Lbm.Value = patient.Lbm;
			Lbmc.Value = patient.Lbmc;
			Bsa.Value = patient.Bsa;
			Bmi.Value = patient.Bmi;
			Ffm.Value = patient.Ffm;
			V.Value = patient.Vcr;
			// In both observed modes a larger Fcor lowers the steady level Pcr/CLcr: it multiplies
			// clearance for Ccr and divides production for CLcr. In the calculated modes CLcrN,
			// and for PCLcrN also PcrN, are left as held from their series.
			switch (( int ) Mode.Value)
			{
				case INT_OBS_CCR:
					CLcrN.Value = patient.CLcr * Fcor.Value;
					PcrN.Value = patient.Pcr;
					break;
				case INT_OBS_CLCR:
					CLcrN.Value = patient.CLcr;
					PcrN.Value = patient.Pcr / Fcor.Value;
					break;
				case INT_CALC_CLCRN:
					PcrN.Value = patient.Pcr;
					break;
				case INT_CALC_PCLCRN:
					break;
			}
			// Absolute values are normalized values times current Bsa; C is derived from the
			// integrated amount.
			CLcr.Value = CLcrN.Value * Bsa.Value;
			Pcr.Value = PcrN.Value * Bsa.Value;
			C.Value = A.Value / V.Value;
		}

		/// <summary>
		/// Adds Pcr minus CLcr times C to A's derivative.
		/// </summary>
		public override void CalcDiff()
		{
			A.Delta += Pcr.Value - CLcr.Value * C.Value;
		}

		/// <summary>
		/// Uses a new Patient so the shared field is untouched, and writes current values rather
		/// than population values.
		/// </summary>
		public void CalcPatient()
		{
			Patient pat = new Patient(true);
			pat.Sex = ( Patient.ESex ) ( int ) Sex.Value;
			pat.Race = ( Patient.ERace ) ( int ) Race.Value;
			pat.RFunc = ( Patient.ERFunc ) ( int ) RFunc.Value;
			pat.RFuncW = ( Patient.ERFuncW ) ( int ) RFuncW.Value;
			pat.KChild = KChild.Value;
			pat.Fd = Fd.Value;
			pat.Age = Age.Value;
			pat.Bw = Bw.Value;
			pat.Bh = Bh.Value;
			pat.Ccr1 = Ccr.Value;
			pat.Ccr0 = Ccr0.Value;
			pat.dt = dt.Value;
			pat.RF = RF.Value;
			pat.LF = LF.Value;
			pat.VF = VF.Value;
			if (RFunc.Value == RFUNC_USER)
			{
				pat.CLcr = CLcr.Value / Patient.CalcBsa(Bw.Value, Bh.Value);
			}
			pat.Calculate();
			Lbm.Value = pat.Lbm;
			Lbmc.Value = pat.Lbmc;
			Bsa.Value = pat.Bsa;
			Bmi.Value = pat.Bmi;
			Ffm.Value = pat.Ffm;
			V.Value = pat.Vcr;
			CLcrN.Value = pat.CLcr;
			PcrN.Value = pat.Pcr;
			CLcr.Value = CLcrN.Value * Bsa.Value;
			Pcr.Value = PcrN.Value * Bsa.Value;
		}

		/// <summary>
		/// The local patient shadows the field; the reference uses fixed sex, race, method and
		/// weight type with the population values of the other inputs.
		/// </summary>
		public void CalcPopulation()
		{
			Patient patient = new Patient(true);
			patient.Sex = Patient.ESex.MALE;
			patient.Race = Patient.ERace.CAUCASIAN;
			patient.RFunc = Patient.ERFunc.JELLIFFE21;
			patient.RFuncW = Patient.ERFuncW.LBM;
			patient.KChild = KChild.Value;
			patient.Fd = Fd.PopValue;
			patient.Age = Age.PopValue;
			patient.Bw = Bw.PopValue;
			patient.Bh = Bh.PopValue;
			patient.Ccr1 = Ccr.PopValue;
			patient.Ccr0 = Ccr0.PopValue;
			patient.dt = dt.PopValue;
			patient.RF = RF.PopValue;
			patient.LF = LF.PopValue;
			patient.VF = VF.PopValue;
			if (RFunc.PopValue == RFUNC_USER)
			{
				patient.CLcr = CLcr.PopValue / Patient.CalcBsa(Bw.PopValue, Bh.PopValue);
			}
			patient.Calculate();
			Lbm.PopValue = patient.Lbm;
			Lbmc.PopValue = patient.Lbmc;
			Bsa.PopValue = patient.Bsa;
			Bmi.PopValue = patient.Bmi;
			Ffm.PopValue = patient.Ffm;
			V.PopValue = patient.Vcr;
			CLcrN.PopValue = patient.CLcr;
			PcrN.PopValue = patient.Pcr;
			CLcr.PopValue = CLcrN.PopValue * Bsa.PopValue;
			Pcr.PopValue = PcrN.PopValue * Bsa.PopValue;
		}

		/// <summary>
		/// Runs a separate simulator on the model with the fitting preset, up to MaxIT times,
		/// refining Fcor after each run.
		/// </summary>
		private void PreFit()
		{
			Model.ExpandObservations();
			Simulator s = new Simulator();
			s.Build(Model);
			s.Settings.Preset = Preset.Fitting;
			s.SmartXend();
			for (int n = 0; n < MaxIT.Value; n++)
			{
				s.Run(SimMode.Standard, false);

				double SUMSQERR = 0;
				// C and Fcor observations share indices because both were built from Ccr in the
				// same order. Fcor is scaled by predicted over observed and clamped to [0.5, 2.0]:
				// 1.0 with observed 100 and predicted 120 becomes 1.2, lowering the next
				// prediction; 2.5 becomes 2.0.
				for (int i = 0; i < C.Observations.Count; i++)
				{
					TObservation o = C.Observations[i];
					TObservation fo = Fcor.Observations[i];
					fo.Value = fo.Value * o.Vpred / o.Value;
					fo.Value = Math.Max(Math.Min(fo.Value, 2.0), 0.5);
					SUMSQERR += (o.Value - o.Vpred) * (o.Value - o.Vpred);
				}
				// CLcrN observations include Fcor, so they must be rebuilt after each update.
				if (Mode.Value == INT_CALC_CLCRN || Mode.Value == INT_CALC_PCLCRN)
				{
					PreCalc();
				}

				// The error sum comes from this run's predictions, before Fcor was changed.
				if (SUMSQERR < StopIT.Value)
				{
					break;
				}
			}

			s.Reset();
		}

		/// <summary>
		/// Rebuilds the precomputed series at each Ccr observation time; PcrN is filled only in
		/// PCLcrN mode, otherwise it stays reset and CalcNorm sets it.
		/// </summary>
		private void PreCalc()
		{
			PcrN.ResetObservations(true);
			CLcrN.ResetObservations(true);
			foreach (TObservation o in Ccr.IntObservations)
			{
				PreCalc(o.Tobs);
				if (Mode.Value == INT_CALC_PCLCRN)
				{
					PcrN.AddObservation(o.Tobs, patient.Pcr, false);
				}
				if (Mode.Value == INT_CALC_CLCRN || Mode.Value == INT_CALC_PCLCRN)
				{
					CLcrN.AddObservation(o.Tobs, patient.CLcr * Fcor.ValueEx(o.Tobs), false);
				}
			}
			// Without observations a single point at time 0 keeps the series from being empty.
			if (Ccr.IntObservations.Count == 0)
			{
				PreCalc(0.0);
				if (Mode.Value == INT_CALC_PCLCRN)
				{
					PcrN.AddObservation(0.0, patient.Pcr, false);
				}
				if (Mode.Value == INT_CALC_CLCRN || Mode.Value == INT_CALC_PCLCRN)
				{
					CLcrN.AddObservation(0.0, patient.CLcr * Fcor.ValueEx(0.0), false);
				}
			}
		}

		/// <summary>
		/// Evaluates the shared patient at a given time from interpolated inputs without changing
		/// the variables' current values; options stay as Connect set them.
		/// </summary>
		private void PreCalc(double time)
		{
			patient.Age = Age.Vini + time / 8760.0;
			patient.Bw = Bw.ValueEx(time);
			patient.Bh = Bh.ValueEx(time);
			patient.Ccr1 = Ccr.ValueEx(time);
			patient.Ccr0 = Ccr0.ValueEx(time);
			patient.dt = dt.ValueEx(time);
			patient.RF = RF.ValueEx(time);
			patient.LF = LF.ValueEx(time);
			patient.VF = VF.ValueEx(time);
			patient.Calculate();
		}

		/// <summary>
		/// Puts each interpolated variable's ObservationIndex back to -1 so the next pass starts
		/// from the start of its series.
		/// </summary>
		private void ResetInterpolation()
		{
			Bw.ObservationIndex = -1;
			Bh.ObservationIndex = -1;
			Ccr.ObservationIndex = -1;
			Ccr0.ObservationIndex = -1;
			dt.ObservationIndex = -1;
			RF.ObservationIndex = -1;
			LF.ObservationIndex = -1;
			VF.ObservationIndex = -1;
			Fcor.ObservationIndex = -1;
			PcrN.ObservationIndex = -1;
			CLcrN.ObservationIndex = -1;
			CLcr.ObservationIndex = -1;
		}

	}
}
