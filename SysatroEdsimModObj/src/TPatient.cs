/*
 * Models a patient's creatinine kinetics. PatLib.Patient derives body-size and renal values from
 * age, weight, height and creatinine levels. Those values are tabulated over the simulation span,
 * and creatinine amount A is integrated as production Pcr minus clearance CLcr times concentration
 * C. Connect clears the tables and computes population and individual values; PreSim then builds
 * the tables once, because a null Age.Table marks them as missing. PreSim can also precompute
 * clearance observations and run an iterative prefit that rescales the clearance or production
 * tables until predicted creatinine matches the observed levels.
 */
using System;
using System.Linq;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.PatLib;

namespace Sysatro.Edsim.ModObj
{
	/// <summary>
	/// Patient class describing several physiological parameters (table based).
	/// </summary>
	[Source(typeof(TScaler))]
	[Description("Patient class describing several physiological parameters (table based).")]                  
	[MaxInOut(0, 0)]
	[Sysatro.Edsim.ModLib.Target(typeof(TDialysis), typeof(XCovariate), typeof(TRecovery))]
  public class TPatient : BPatient
	{
    // public constants
    public const int    INT_OBS_CCR          = 0;               // Interpolate observed Ccr
    public const int    INT_OBS_CLCR         = 1;               // Interpolate observed CLcr
    public const int    INT_CALC_CLCRN       = 2;               // Interpolate calculated CLcrN
    public const int    INT_CALC_PCLCRN      = 3;               // Interpolate calculated PCLcrN

	  /// <summary>
	  /// Values match the Sex options added in the constructor and are cast directly to
	  /// PatLib.Patient.ESex.
	  /// </summary>
	  public const int    MALE                 = 0;
    public const int    FEMALE               = 1;
    
    
    /// <summary>
    /// Option numbers added to RFunc in the constructor. RFUNC_USER (6) makes Connect force Mode to
    /// 1 and makes CalcPatient feed the entered CLcr into the calculation.
    /// </summary>
    public const int    RFUNC_MDRD           = 0;               // Choose renal function calculation method
    public const int    RFUNC_COCKCROFT      = 1;
    public const int    RFUNC_JELLIFFE1      = 2;
    public const int    RFUNC_JELLIFFE21     = 3;
    public const int    RFUNC_JELLIFFE22     = 4;
    public const int    RFUNC_SCHWARTZ       = 5;
    public const int    RFUNC_USER           = 6;
    public const int    RFUNC_MDRD_IDMS      = 7;
    public const int    RFUNC_CKD_EPI        = 8;
		public const int    RFUNC_LM_R		    	= 9;
		public const int	  RFUNC_LM_LBM_R		   = 10;  

    /// <summary>
    /// Option numbers for RFuncW, cast directly to PatLib.Patient.ERFuncW when a patient is
    /// calculated.
    /// </summary>
    public const int    RFUNCW_LBM           = 0;               // Choose weight type used in renal function calculation method
    public const int    RFUNCW_BW            = 1;
    public const int    RFUNCW_FFM		     	  = 2;
    
    
    /// <summary>
    /// Option numbers for Race, cast directly to PatLib.Patient.ERace.
    /// </summary>
    public const int    RACE_CAUCASIAN       = 0;
    public const int    RACE_NEGROID         = 1;
    public const int    RACE_MONGOLOID       = 2;
    
	  /// <summary>
	  /// Registers the normalized quantities RateN and FlowN, which the constructor looks up by
	  /// name for the PcrN and CLcrN units. Each per-area unit reuses the base unit's factor
	  /// divided by the reference area. For example, the factor of mL/min/1.73m² is the mL/min
	  /// factor divided by 1.73, and the /m² units keep the base factor unchanged.
	  /// </summary>
	  static TPatient()
	  { 
      var Ra = new TQuantity("RateN", "Normalized Rate");
      var Flow = new TQuantity("FlowN", "Normalized Flow");
      Ra.Add(new TUnit(Ra, "mmol/h/m²", TQuantity.Rate.Units["mmol/h"].Factor, true), true, false);
      Ra.Add(new TUnit(Ra, "µmol/min/1.73m²", TQuantity.Rate.Units["µmol/min"].Factor / 1.73, true), false, true);
      Ra.Add(new TUnit(Ra, "µmol/min/1.85m²", TQuantity.Rate.Units["µmol/min"].Factor / 1.85, true));
      Flow.Add(new TUnit(Flow, "L/h/m²", TQuantity.Flow.Units["L/h"].Factor, false), true, false);
      Flow.Add(new TUnit(Flow, "mL/min/1.73m²", TQuantity.Flow.Units["mL/min"].Factor / 1.73, false), false, true);
      Flow.Add(new TUnit(Flow, "mL/min/1.85m²", TQuantity.Flow.Units["mL/min"].Factor / 1.85, false));
      TQuantity.Add(Ra);
      TQuantity.Add(Flow);
    }
    
    /// <summary>
    /// Sets every parameter from the PatLib standard patient, then adds option labels, display
    /// units, value ranges and covariate flags.
    /// </summary>
    public TPatient()
    {
      Fd         = new TParameter(TQuantity.None.DefUnit, PatLib.Patient.Standard.Fd, false);
      Sex        = new TOptConstant(TQuantity.None.DefUnit, (double) PatLib.Patient.Standard.Sex, false);
      Race       = new TOptConstant(TQuantity.None.DefUnit, (double) PatLib.Patient.Standard.Race, false);
      RFunc      = new TOptConstant(TQuantity.None.DefUnit, (double) PatLib.Patient.Standard.RFunc, false);
      RFuncW     = new TOptConstant(TQuantity.None.DefUnit, (double) PatLib.Patient.Standard.RFuncW, false);
      Mode       = new TOptConstant(TQuantity.None.DefUnit, 0.0, false);
      Prefit     = new TOptConstant(TQuantity.None.DefUnit, 0.0, false);
      KChild     = new TConstant(TQuantity.None.DefUnit, PatLib.Patient.Standard.KChild, false);
      MaxIT      = new TConstant(TQuantity.None.DefUnit, 20.0, false);
      StopIT     = new TConstant(TQuantity.None.DefUnit, 1e-6, false);
      HistSize   = new TConstant(TQuantity.None.DefUnit, 1000.0, false);
      // Starts at 1.0, a neutral correction factor; PreFit replaces its observations with clamped
      // ratios of predicted to observed creatinine.
      Fcor       = new TTabVariable(TQuantity.None.DefUnit, 1.0, true);
      // Forty weeks expressed in the Age unit, 40/52 ≈ 0.77.
      Term       = new TConstant(TQuantity.Age.DefUnit, 40.0 / 52, false);

      Age        = new TTabVariable(TQuantity.Age.DefUnit, PatLib.Patient.Standard.Age, false);
      Bw         = new TTabVariable(TQuantity.Weight.DefUnit, PatLib.Patient.Standard.Bw, false);
      Bh         = new TTabVariable(TQuantity.Length.DefUnit, PatLib.Patient.Standard.Bh, false);
      Ccr        = new TTabVariable(TQuantity.Conc.DefUnit, PatLib.Patient.Standard.Ccr1, false);
      Ccr0       = new TTabVariable(TQuantity.Conc.DefUnit, PatLib.Patient.Standard.Ccr0, false);
      dt         = new TTabVariable(TQuantity.Time.DefUnit, PatLib.Patient.Standard.dt, false);
      RF         = new TTabVariable(TQuantity.None.DefUnit, PatLib.Patient.Standard.LF, false);
      LF         = new TTabVariable(TQuantity.None.DefUnit, PatLib.Patient.Standard.LF, false);
      VF         = new TTabVariable(TQuantity.None.DefUnit, PatLib.Patient.Standard.VF, false);
      Ccy        = new TTabVariable(TQuantity.Conc.DefUnit, 0.8, false);
      CO         = new TTabVariable(TQuantity.Flow.DefUnit, 0.0, false);
      // The normalized values PcrN and CLcrN are per body surface area; the absolute Pcr and CLcr
      // are these times Bsa, as in CalcPatient.
      PcrN        = new TTabVariable(TQuantity.Rate.DefUnit, PatLib.Patient.Standard.Pcr, true);
      CLcrN        = new TTabVariable(TQuantity.Flow.DefUnit, PatLib.Patient.Standard.CLcr, true);
      CLcr        = new TTabVariable(TQuantity.Flow.DefUnit, PatLib.Patient.Standard.CLcr * PatLib.Patient.Standard.Bsa, true);

      Lbm        = new TTabVariable(TQuantity.Weight.DefUnit, PatLib.Patient.Standard.Lbm, true);
      Lbmc       = new TTabVariable(TQuantity.Weight.DefUnit, PatLib.Patient.Standard.Lbmc, true);
      Ffm        = new TTabVariable(TQuantity.Weight.DefUnit, PatLib.Patient.Standard.Ffm, true);
      Bsa        = new TTabVariable(TQuantity.Area.DefUnit, PatLib.Patient.Standard.Bsa, true);
      Bmi        = new TTabVariable(TQuantity.Bmi.DefUnit, PatLib.Patient.Standard.Bmi, true);

      Pcr        = new TTabVariable(TQuantity.Rate.DefUnit, PatLib.Patient.Standard.Pcr * PatLib.Patient.Standard.Bsa, true);
      V          = new TTabVariable(TQuantity.Volume.DefUnit, PatLib.Patient.Standard.Vcr, true);
      C          = new TVariable(TQuantity.Conc.DefUnit, PatLib.Patient.Standard.Ccr1, true);
      // Initial amount is volume times the starting concentration, so C = A / V starts at the
      // standard Ccr1.
      A          = new TDifVariable(TQuantity.Amount.DefUnit, PatLib.Patient.Standard.Vcr * PatLib.Patient.Standard.Ccr1, true);
      
      Sex.AddOption(0, "Male");
      Sex.AddOption(1, "Female");
      Race.AddOption(0, "Caucasian");
      Race.AddOption(1, "Negroid");
      Race.AddOption(2, "Mongoloid");
      // Labels can be added in any order; the number given is the value stored and later cast to
      // the PatLib enums.
      RFunc.AddOption(1, "Cockcroft");
      RFunc.AddOption(2, "Jelliffe 1");
      RFunc.AddOption(3, "Jelliffe 21");
      RFunc.AddOption(4, "Jelliffe 22");
      RFunc.AddOption(0, "MDRD");
      RFunc.AddOption(7, "MDRD IDMS");
      RFunc.AddOption(8, "CKD-EPI");
      RFunc.AddOption(9, "LM-R");
			RFunc.AddOption(RFUNC_LM_LBM_R, "LM-LBM-R");
      RFunc.AddOption(5, "Schwartz");
      RFunc.AddOption(6, "User defined");
      RFuncW.AddOption(0, "Lbm");
      RFuncW.AddOption(1, "Bw");
      RFuncW.AddOption(2, "Ffm");
      Mode.AddOption(0, "Interpolate observed Ccr");
      Mode.AddOption(1, "Interpolate observed CLcr");
      Mode.AddOption(2, "Interpolate calculated CLcrN");
      Mode.AddOption(3, "Interpolate calculated PCLcrN");
      Prefit.AddOption(0, "No");
      Prefit.AddOption(1, "Yes");
      
      Interactant  = true;
      Bh.Unit      = new TUnit(TQuantity.Length.Units["cm"]);
      Ccr.Unit     = new TUnit(TQuantity.Conc.Units["µmol/L"]);
      Ccr0.Unit    = new TUnit(TQuantity.Conc.Units["µmol/L"]);
      C.Unit       = new TUnit(TQuantity.Conc.Units["µmol/L"]);
      A.Unit       = new TUnit(TQuantity.Amount.Units["mmol"]);
      Pcr.Unit     = new TUnit(TQuantity.Rate.Units["µmol/min"]);
      CLcr.Unit    = new TUnit(TQuantity.Flow.Units["mL/min"]);
      // Works only because the static constructor has already registered RateN and FlowN.
      PcrN.Unit    = new TUnit(TQuantity.Quantities["RateN"].Units["µmol/min/1.73m²"]);
      CLcrN.Unit   = new TUnit(TQuantity.Quantities["FlowN"].Units["mL/min/1.73m²"]);

      Bsa.UnitFormat = "0.00";
      

      Fd.MaxValue      = 1.0;
      Age.MaxValue     = 120.0;
      Bw.MaxValue      = 750.0;
      Bh.MaxValue      = 3.0;
      Ccr.MaxValue     = 904.96;
      Ccr0.MaxValue    = 904.96;
      dt.MaxValue      = 1000.0;
      Bw.MinValue      = 0.1;
      Bh.MinValue      = 0.1;
      Ccr.MinValue     = 1.1312;
      Ccr0.MinValue    = 1.1312;
      dt.MinValue      = 1.0;
      Bw.LogDist       = Bh.LogDist = Ccr.LogDist
                                    = Ccr0.LogDist = dt.LogDist
                                    = false;
      // Renal, liver and volume factors are marked as covariates.
      RF.Covar = LF.Covar = VF.Covar = true;
    }


    // Published properties
    [Description("Drug fat distribution ratio.")]
    public TParameter        Fd;
    [Description("Gender.")]
    public TOptConstant      Sex;
    [Description("Race.")]
    public TOptConstant      Race;
    [Description("Renal function calculation method.")]
    public TOptConstant      RFunc;              
    [Description("Weight type used in renal function calculation method.")]
    public TOptConstant      RFuncW;              
    [Description("Calculation interpolation mode.")]
    public TOptConstant      Mode;
    [Description("Presimulation fit of observed creatinine levels and predicted creatinine levels.")]
    public TOptConstant      Prefit;
    [Description("Factor k in Schwartz childeren formula.")]
    public TConstant         KChild;
    [Description("Maximum number of prefit iterations.")]
    public TConstant         MaxIT;              
    [Description("Prefit stop criterion (sum of squared devivations).")]
    public TConstant         StopIT;              
    [Description("Size of history table.")] 
    public TConstant         HistSize;            
    /// <summary>
    /// Scales clearance or production during PreFit; its observations are filled only there.
    /// </summary>
    [Description("Creatinine clearance/production correction factor.")]
    public TIntVariable      Fcor;                
    [Description("Gestational age at birth (term).")]
    public TConstant         Term;
                           
    // To be written (only for observations)
    [Description("Age.")]
    public TTabVariable      Age;
    [Description("Body weight.")]
    public TTabVariable      Bw;
    [Description("Body height.")]
    public TTabVariable      Bh;
    [Description("Observed creatinine levels.")]
    public TTabVariable      Ccr;                 
    [Description("Previous observed creatinine levels.")]
    public TTabVariable      Ccr0;                
    [Description("Time interval between 2 successive creatinine levels.")]               
    public TTabVariable      dt;                  
    [Description("Renal function.")]
    public TTabVariable      RF;                  
    [Description("Liver function.")]
    public TTabVariable      LF;                  
    [Description("Volume factor.")]
    public TTabVariable      VF;                  
    [Description("Observed cystatin C levels.")]
    public TTabVariable      Ccy;
    [Description("Cardiac output.")]
    public TTabVariable      CO;
    [Description("Normalized creatinine production rate.")]
    public TTabVariable      PcrN;                  
    [Description("Normalized creatinine clearance.")]
    public TTabVariable      CLcrN;                  
    [Description("Absolute creatinine clearance.")]
    public TTabVariable      CLcr;                  
    [Description("Lean body mass.")]
    public TTabVariable      Lbm;                 
    [Description("Lean body mass corrected for drug fat distribution.")]
    public TTabVariable      Lbmc;                
    [Description("Fat free mass.")]
    public TTabVariable      Ffm;                 
    [Description("Body surface area.")]
    public TTabVariable      Bsa;                 
    [Description("Body mass index.")]
    public TTabVariable      Bmi;                 

    // Calculated
    [Description("Absolute creatinine production rate.")]
    public TTabVariable      Pcr;
    [Description("Volume of distribution of creatinine.")]
    public TTabVariable      V;                   
    [Description("Predicted creatinine concentration.")]
    public TVariable         C;                   
    [Description("Predicted creatinine amount.")]
    public TDifVariable      A;                   
                
    /// <summary>
    /// Sets creatinine with molar mass 113.12 as the substance. Any variable whose PopValue is
    /// exactly 0 gets its current value as population value, so a deliberately zero population
    /// value is overwritten.
    /// </summary>
    public override void Init()
    {
      Substance = new TSubstance("Creatinine", 113.12);  
      foreach (var s in Symbols.Values)
        if (s is TVariable && (s as TVariable).PopValue == 0.0)
          (s as TVariable).PopValue = s.Value;
    }

    /// <summary>
    /// Restores every variable to its initial value first, so repeated connects start from the same
    /// state.
    /// </summary>
    public override void Connect()
    { foreach (var s in Symbols.Values.Where(s => s is TVariable)) (s as TVariable).Value = (s as TVariable).Vini; 
      // In user mode, Mode is forced to 1 so the entered CLcr is interpolated. Otherwise, choosing
      // Mode 1 treats rf as user only for the read-only flags below; RFunc itself is left
      // unchanged.
      PatLib.Patient.ERFunc rf = (PatLib.Patient.ERFunc) RFunc.Value;
      if (rf == PatLib.Patient.ERFunc.USER)
        Mode.Value = 1.0;  // always interpolate CLcr 
      else
      if (Mode.Value == 1)
        rf = PatLib.Patient.ERFunc.USER;
      // Dropping all tables makes PreSim rebuild them, since it checks Age.Table for null.
      Age.Table = Bw.Table = Bh.Table = Ccr.Table = Ccr0.Table = dt.Table = RF.Table = LF.Table= VF.Table = null;
      Lbm.Table = Lbmc.Table = Bsa.Table = Bmi.Table = Ffm.Table = V.Table = null;
      CLcr.Table = Pcr.Table = CLcrN.Table = PcrN.Table= null;
      // Population values are computed before individual ones. A is then set so that C starts at
      // the observed Ccr, and CalcNorm converts it back.
      ResetInterpolation();
      CalcPopulation();
      CalcPatient();
      A.Value = V.Value * Ccr.Value;
      CalcNorm();
      
      // CLcr is editable only in user mode and Ccr0 only for Jelliffe 22. Ccr is editable exactly
      // when CLcr is not.
      CLcr.ReadOnly = !(rf == PatLib.Patient.ERFunc.USER);
      Ccr0.ReadOnly = !(rf == PatLib.Patient.ERFunc.JELLIFFE22);
      Ccr.ReadOnly = !CLcr.ReadOnly;
      
      // Stores the freshly derived values as the new initial values, so the next Connect restores
      // to them.
      foreach (var s in Symbols.Values.Where(s => s is TVariable))
        (s as TVariable).Vini = (s as TVariable).Value;
    }
    
    /// <summary>
    /// Recomputes the derived patient values from the final variable values.
    /// </summary>
    public override void Final()
    { CalcPatient();
    }
    
    /// <summary>
    /// Runs only while the tables are missing, so it runs once after each Connect.
    /// </summary>
    public override void PreSim()
    { if (Age.Table == null)
      { if (Mode.Value == 2 || Mode.Value == 3)
          PreCalc();
        BuildTable();
        // Prefit runs only when enabled and at least one observed creatinine level exists.
        if (Prefit.Value == 1 && Ccr.IntObservations.Count > 0)
          PreFit();        
        // Resets the helper observations made by PreCalc and PreFit, and clears C's copies of the
        // observed levels, before the observations are expanded again.
        Ccr0.ResetObservations(true);        
        dt.ResetObservations(true);
        PcrN.ResetObservations(true);
        CLcrN.ResetObservations(true);
        Fcor.ResetObservations(true);
        C.Observations.Clear();        
        Model.ExpandObservations();
      }
    }

    /// <summary>
    /// Concentration is amount over volume; for example, A = 9 and V = 100 give C = 0.09.
    /// </summary>
    public override void CalcNorm()
    { C.Value = A.Value / V.Value;
    }

    /// <summary>
    /// Adds rather than assigns, so other contributions to A.Delta accumulate. For example, Pcr =
    /// 1.0, CLcr = 6 and C = 0.1 add 1.0 − 0.6 = 0.4.
    /// </summary>
    public override void CalcDiff()
    { A.Delta += Pcr.Value - CLcr.Value * C.Value;
    }
        
    /// <summary>
    /// Feeds the current values into a fresh PatLib patient and copies the results back. In user
    /// mode, the entered absolute CLcr is divided by the BSA from weight and height before the
    /// calculation.
    /// </summary>
    public void CalcPatient()
    { var pat = new PatLib.Patient(true);
      pat.Sex = (PatLib.Patient.ESex) Sex.Value;
      pat.Race = (PatLib.Patient.ERace) Race.Value;
      pat.RFunc = (PatLib.Patient.ERFunc) RFunc.Value;
			pat.RFuncW = (PatLib.Patient.ERFuncW)RFuncW.Value;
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
        pat.CLcr = CLcr.Value / PatLib.Patient.CalcBsa(Bw.Value, Bh.Value);
      pat.Calculate();
      Lbm.Value = pat.Lbm;
      Lbmc.Value = pat.Lbmc;
      Bsa.Value = pat.Bsa;
      Bmi.Value = pat.Bmi;
      Ffm.Value = pat.Ffm;
      V.Value = pat.Vcr;
      CLcrN.Value = pat.CLcr;
      PcrN.Value = pat.Pcr;
      // Normalized results are scaled back to absolute ones; for example, CLcrN 3.6 times Bsa 1.8
      // gives CLcr 6.48.
      CLcr.Value = CLcrN.Value * Bsa.Value;
      Pcr.Value = PcrN.Value * Bsa.Value;
    }

    /// <summary>
    /// Uses population values with a fixed reference of male, Caucasian, Jelliffe 21 and lean body
    /// mass, whatever the options chosen. KChild still takes its individual value.
    /// </summary>
    public void CalcPopulation()
    { var pat = new PatLib.Patient(true);
      pat.Sex = PatLib.Patient.ESex.MALE;
      pat.Race = PatLib.Patient.ERace.CAUCASIAN;
      pat.RFunc = PatLib.Patient.ERFunc.JELLIFFE21;
      pat.RFuncW = PatLib.Patient.ERFuncW.LBM;
      pat.KChild = KChild.Value;
      pat.Fd = Fd.PopValue;
      pat.Age = Age.PopValue;
      pat.Bw = Bw.PopValue;
      pat.Bh = Bh.PopValue;
      pat.Ccr1 = Ccr.PopValue;
      pat.Ccr0 = Ccr0.PopValue;
      pat.dt = dt.PopValue;
      pat.RF = RF.PopValue;
      pat.LF = LF.PopValue;
      pat.VF = VF.PopValue;
      if (RFunc.PopValue == RFUNC_USER)
        pat.CLcr = CLcr.PopValue / PatLib.Patient.CalcBsa(Bw.PopValue, Bh.PopValue);
      pat.Calculate();
      Lbm.PopValue = pat.Lbm;
      Lbmc.PopValue = pat.Lbmc;
      Bsa.PopValue = pat.Bsa;
      Bmi.PopValue = pat.Bmi;
      Ffm.PopValue = pat.Ffm;
      V.PopValue = pat.Vcr;
      CLcrN.PopValue = pat.CLcr;
      PcrN.PopValue = pat.Pcr;
      CLcr.PopValue = CLcrN.PopValue * Bsa.PopValue;
      Pcr.PopValue = PcrN.PopValue * Bsa.PopValue;
    }

    /// <summary>
    /// Tabulates n + 1 rows at ti = i · Tend / n, so both ends are included. With HistSize 1000 and
    /// Tend 100, rows are 0.1 apart and row 1000 falls at 100. The remaining steps read these
    /// tables instead of recalculating.
    /// </summary>
    private void BuildTable()
    { int n = (int) HistSize.Value;
      Age.Table = new double[n + 1];
      Bw.Table = new double[n + 1];
      Bh.Table = new double[n + 1];
      Ccr.Table = new double[n + 1];
      Ccr0.Table = new double[n + 1];
      dt.Table = new double[n + 1];
      RF.Table = new double[n + 1];
      LF.Table = new double[n + 1];
      VF.Table = new double[n + 1];
      Lbm.Table = new double[n + 1];
      Lbmc.Table = new double[n + 1];
      Bsa.Table = new double[n + 1];
      Bmi.Table = new double[n + 1];
      Ffm.Table = new double[n + 1];
      V.Table = new double[n + 1];
      CLcr.Table = new double[n + 1];
      Pcr.Table = new double[n + 1];
      CLcrN.Table = new double[n + 1];
      PcrN.Table = new double[n + 1];
          
      var pat = new PatLib.Patient(true);
      pat.Sex = (PatLib.Patient.ESex) Sex.Value;
      pat.Race = (PatLib.Patient.ERace) Race.Value;
      pat.RFunc = (PatLib.Patient.ERFunc) RFunc.Value;
			pat.RFuncW = (PatLib.Patient.ERFuncW)RFuncW.Value;
      pat.KChild = KChild.Value;
      pat.Fd = Fd.Value;

      for (int i = 0; i < n + 1; i++)
      { double ti = i * Sys.Tend.Value / n;
        // Age advances by ti / 8760, the hours in a year, so 8760 time units add one year to the
        // initial age.
        Age.Table[i] = Age.Vini + ti / 8760.0;
        Bw.Table[i] = Bw.ValueEx(ti);
        Bh.Table[i] = Bh.ValueEx(ti);
        Ccr.Table[i] = Ccr.ValueEx(ti);
        Ccr0.Table[i] = Ccr0.ValueEx(ti);
        dt.Table[i] = dt.ValueEx(ti);
        RF.Table[i] = RF.ValueEx(ti);
	      LF.Table[i] = LF.ValueEx(ti);
        VF.Table[i] = VF.ValueEx(ti);
        
        pat.Age = Age.Table[i];
        pat.Bw = Bw.Table[i];
        pat.Bh = Bh.Table[i];
        pat.Ccr1 = Ccr.Table[i];
        pat.Ccr0 = Ccr0.Table[i];
        pat.dt = dt.Table[i];
        pat.RF = RF.Table[i];
	      pat.LF = LF.Table[i];
        pat.VF = VF.Table[i];
        // In Mode 1, the interpolated absolute CLcr is normalized by the BSA from the tabulated
        // weight and height and passed to the calculation.
        if (Mode.Value == INT_OBS_CLCR)
          pat.CLcr = CLcr.ValueEx(ti) / PatLib.Patient.CalcBsa(Bw.Table[i], Bh.Table[i]);
        pat.Calculate();
        
        Lbm.Table[i] = pat.Lbm;
        Lbmc.Table[i] = pat.Lbmc;
        Bsa.Table[i] = pat.Bsa;
        Bmi.Table[i] = pat.Bmi;
        Ffm.Table[i] = pat.Ffm;
        V.Table[i] = pat.Vcr;
        
        // Mode 0 takes clearance and production from the formula. Mode 1 takes the observed CLcr
        // divided by the computed BSA, with production from the formula. Mode 2 interpolates the
        // precomputed CLcrN, and Mode 3 also the precomputed PcrN. A Mode outside 0 to 3 leaves
        // both entries at zero.
        switch ((int) Mode.Value)
        { case INT_OBS_CCR: CLcrN.Table[i] = pat.CLcr;
                            PcrN.Table[i] = pat.Pcr;
                            break;
          case INT_OBS_CLCR: CLcrN.Table[i] = CLcr.ValueEx(ti) / pat.Bsa;
                             PcrN.Table[i] = pat.Pcr;
                             break;
          case INT_CALC_CLCRN: CLcrN.Table[i] = CLcrN.ValueEx(ti);
                               PcrN.Table[i] = pat.Pcr;
                               break;
          case INT_CALC_PCLCRN: CLcrN.Table[i] = CLcrN.ValueEx(ti);
                                PcrN.Table[i] = PcrN.ValueEx(ti);
                                break;
        }
        // Absolute values are always derived from the normalized ones and the row's BSA.
        CLcr.Table[i] = CLcrN.Table[i] * pat.Bsa;
        Pcr.Table[i] = PcrN.Table[i] * pat.Bsa;
      }

      // Init Renal Excretion
      A.Vini = V.Table[0] * Ccr.Table[0];
      A.Value = A.Vini;
      CalcNorm(); 
    }

    /// <summary>
    /// Turns consecutive observed creatinine levels into Ccr0 and dt observations. With levels 80
    /// at 0 h and 100 at 24 h, Ccr0 at 24 h is 80 and dt is 24. The first observation pairs with
    /// itself, giving dt 0 and Ccr0 equal to its own value.
    /// </summary>
    private void PreCalc()
    { Ccr0.ResetObservations(true);
      dt.ResetObservations(true);
      PcrN.ResetObservations(true);
      CLcrN.ResetObservations(true);

      for (int i = 0; i < Ccr.IntObservations.Count; i++)
      { TObservation curr = Ccr.IntObservations[i], prev;
        if (i > 0)
          prev = Ccr.IntObservations[i - 1];
        else
          prev = Ccr.IntObservations[i];
        Ccr0.AddObservation(curr.Tobs, prev.Value, false);
        dt.AddObservation(curr.Tobs, curr.Tobs - prev.Tobs, false);
      }

      PatLib.Patient pat = new PatLib.Patient(true);
      pat.Sex = (PatLib.Patient.ESex) Sex.Value;
      pat.Race = (PatLib.Patient.ERace) Race.Value;
      pat.RFunc = (PatLib.Patient.ERFunc) RFunc.Value;
			pat.RFuncW = (PatLib.Patient.ERFuncW)RFuncW.Value;
      pat.KChild = KChild.Value;
      pat.Fd = Fd.PopValue;
      // The patient is evaluated at each observation time, or once at time 0 when none exist.
      if (Ccr.IntObservations.Count > 0)
        foreach (TObservation obs in Ccr.IntObservations)
          PreCalc(pat, obs.Tobs);
      else 
        PreCalc(pat, 0);
    }
    
    /// <summary>
    /// Evaluates the patient at time Tsim from interpolated inputs. The results become the
    /// observations that BuildTable interpolates in Modes 2 and 3.
    /// </summary>
    private void PreCalc(PatLib.Patient pat, double Tsim)
    {
      pat.Age = Age.Vini + Tsim / 8760.0;
      pat.Bw = Bw.ValueEx(Tsim);
      pat.Bh = Bh.ValueEx(Tsim);
      pat.Ccr1 = Ccr.ValueEx(Tsim);
      pat.Ccr0 = Ccr0.ValueEx(Tsim);
      pat.dt = dt.ValueEx(Tsim);
      pat.RF = RF.ValueEx(Tsim);
	    pat.LF = LF.ValueEx(Tsim);
      pat.VF = VF.ValueEx(Tsim);
      pat.Calculate();
      if (Mode.Value == 3)
        PcrN.AddObservation(Tsim, pat.Pcr, false);
      if (Mode.Value == 2 || Mode.Value == 3)
        CLcrN.AddObservation(Tsim, pat.CLcr, false);
    }
     
    /// <summary>
    /// Fits the tables to observed creatinine by repeated simulation. Each observed Ccr becomes an
    /// observation of C, and Fcor gets a 1.0 at the same times, so both lists line up by index.
    /// </summary>
    private void PreFit()
    { int i, iter;
      double sse, corr;
      TObservation obs, obs1;
      
      C.Observations.Clear();
      Fcor.ResetObservations(true);        

      // Add observation to calculated creatinine
      foreach (TObservation obs0 in Ccr.IntObservations)
        C.AddObservation(obs0.Tobs, obs0.Value, false);

      // Add observation to Fcor table      
      foreach (TObservation obs0 in Ccr.IntObservations)
        Fcor.AddObservation(obs0.Tobs, 1.0, false);
      Model.ExpandObservations();
      
      // A separate simulator of the same model runs with fitting settings. Because Age.Table is
      // already set, a PreSim call during these runs would not rebuild and discard the scaled
      // tables.
      var sim = new Simulator();
      sim.Build(Model);
      sim.Settings.Preset = Preset.Fitting;
      sim.SmartXend();

      for (iter = 0; iter < MaxIT.Value; iter++)
      {
        sse = 0.0;
        sim.Run(SimMode.Standard, false);

        // Calculate SSE of calculated versus observed creatinine
        sse = 0;
        for (i = 0; i < C.Observations.Count; i++)
        { obs = C.Observations[i];
          obs1 = Fcor.Observations[i];
          // The correction is predicted over observed, clamped to [0.5, 2]. Predicted 120 against
          // observed 100 gives 1.2, and predicted 300 against 100 gives 3, clamped to 2.
          obs1.Value = obs.Vpred / obs.Value;  
          obs1.Value = Math.Max(Math.Min(obs1.Value, 2.0), 0.5);
          sse += (obs.Value - obs.Vpred) * (obs.Value - obs.Vpred); 
        }

        // Create corrected table for Fcor
        int n = (int) HistSize.Value;
        for (int k = 0; k < n + 1; k++)
        { double ti = k * Sys.Tend.Value / n;
          // The correction is interpolated from the Fcor observations at each table time.
          corr = Fcor.ValueEx(ti);

          // Mode 0 raises clearance where the prediction is too high, and Mode 1 lowers production
          // instead. The tables are scaled in place, so corrections compound across iterations.
          // Modes 2 and 3 only refresh the absolute values.
          switch ((int) Mode.Value) 
          { case INT_OBS_CCR: CLcrN.Table[k] = CLcrN.Table[k] * corr;
                              break;
            case INT_OBS_CLCR: PcrN.Table[k] = PcrN.Table[k] / corr;
                               break;
          }  
          CLcr.Table[k] = CLcrN.Table[k] * Bsa.Table[k];
          Pcr.Table[k] = PcrN.Table[k] * Bsa.Table[k];
        }
        
        // Stops once the sum of squared deviations falls below StopIT, or after MaxIT iterations.
        if (sse < StopIT.Value)
          break;
      }
      sim.Reset();    
    }
    
    /// <summary>
    /// Marks each listed variable's observation index as unset (-1), so interpolation restarts from
    /// the beginning. Age is not listed because BuildTable derives it from its initial value and
    /// time.
    /// </summary>
    private void ResetInterpolation()
    { Bw.ObservationIndex = -1;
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
