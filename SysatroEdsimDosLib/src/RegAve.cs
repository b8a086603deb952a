  /*
   * Computes a constant-rate infusion regimen plus a loading bolus that brings a variable's
   * average level to the target VTave, by repeated simulation of the work model. CalcReg runs
   * three fits in order. CalcRate finds the steady-state rate, CalcTinf finds how long that rate
   * takes to reach pSS percent of the target, and CalcLoad sizes a bolus so that the level right
   * after it meets the target. Each step installs its own output callback through PrepareModel,
   * and that callback sets Vave, Vmax or abort to steer and stop the run. Rate, Tdur and Load are
   * shared fields, so each step depends on the ones before it.
   */
  #region

  using System;
  using Sysatro.Edsim.ModObj;
  using Sysatro.Edsim.ModLib;
  using Sysatro.Edsim.PolExp;
  using Sysatro.Edsim.ModWrk;
  using Sysatro.Edsim.ModSim;

  #endregion

  namespace Sysatro.Edsim.DosLib {

    public class RegAve : Regimen {

        #region CTORS

        public RegAve(TWorkModel model, TInput input, TVariable myvar)
    : base(model, input, myvar) {
      Init();
      // Only infusion inputs are accepted. Any other input type raises RoaException after Init has
      // set the target.
      if (!(input is TInfusion))
        throw new RoaException(input, MTarget, typeof(TInfusion));
    }

        public RegAve(Regimen reg)
            : base(reg) {
            Init();
        }
    #endregion CTORS

    #region Methods

    private void Init() {
      MTarget = STarget = EMTarget.AVE;
    }

    public override bool CalcReg() {
      // Peak and level detection are switched off for these runs, and the captured Preset is
      // assigned back in finally even if a step throws.
      Preset p = Model.Simulator.Settings.Preset;
      Model.Simulator.Settings.Preset.DetectPeak = PeakDetect.None;
      Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;
      try {
        // The order matters: CalcTinf spans the Tdur that CalcRate leaves and uses its Rate, and
        // BuildReg in CalcLoad uses both.
        InitRegimen(true);
        CalcRate();
        CalcTinf();
        CalcLoad();
        ExitRegimen();
      } finally {
        Model.Simulator.Settings.Preset = p;
      }
      return true;
    }

    public override bool CalcProf(double tpeak = 0.5, double ttrough = 0.0) {
      Preset p = Model.Simulator.Settings.Preset;
      Model.Simulator.Settings.Preset.DetectPeak = PeakDetect.None;
      Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;
      try {
        // The steady-state run gives the load at time 0, then Dose/Tdur per unit time as
        // back-to-back unit pieces, which is Rate once CalcReg has set Dose = Rate*Tdur.
        // RateSimOutput stops the run once the level settles.
        PrepareModel(RateSimOutput);
        Input.AddEvent(false, Load, 0, 0.0, 0.0, 1);
        Input.AddEvent(false, Dose / Tdur, 0, 1.0, 1.0, Nmax);

        RunSim(Nmax);

        ProfileS.Tmax = ProfileS.Tmin = ProfileS.Ttop = ProfileS.Tdal = Tdur;
        ProfileS.Vmax = ProfileS.Vmin = ProfileS.Vave = ProfileS.Vtop = ProfileS.Vdal = MyVar.Value;
        ProfileS.pSS = 100.0;

        // Events are cleared before the second run, which gives the same load and the whole Dose
        // as one infusion ending at Tdur. The ratio of its final level to the steady one gives
        // pSS.
        Model.Simulator.ClearEvents(true);

        Input.Events.Clear();

        Input.AddEvent(false, Load, 0, 0.0, 0.0, 1);
        Input.AddEvent(false, Dose, 0, Tdur, 0.0, 1);

        RunSim(Tdur);

        ProfileN.Tmax = ProfileN.Tmin = ProfileN.Ttop = ProfileN.Tdal = Tdur;
        ProfileN.Vmax = ProfileN.Vmin = ProfileN.Vave = ProfileN.Vtop = ProfileN.Vdal = MyVar.Value;
        ProfileN.pSS = ProfileN.Vmax/ProfileS.Vmax*100.0;
      } finally {
        Model.Simulator.Settings.Preset = p;
      }
      return true;
    }

    private double CalcRate() {
      PrepareModel(RateSimOutput);

      // Unit-length pieces at unit intervals form a continuous infusion, so the amount per piece,
      // Dose, is the rate being fitted.
      cevt = Input.AddEvent(false, Dose, 0, 1.0, 1.0, Nmax);

      double dlast = 0.0;
      double vlast = 0.0;
      
      for (int i = 0; i < Nmax; i++) {
        cevt.Eval = Dose;

        RunSim(Nmax);

        double dnext = 0.0;
        // Each step works from the previous and current (dose, level) pairs. On the first pass, or
        // when that gives no positive dose, the dose is scaled by target over result: 10 giving
        // Vave 4 with VTave 6 becomes 15. A zero Vave makes that infinite, and the dose is then
        // kept.
        if (vlast != 0.0)
          dnext = LinEqu.CalcParms(dlast, vlast, Dose, Vave).X(VTave);
        if (dnext <= 0.0)
          dnext = Dose*VTave/Vave;
        if (Double.IsInfinity(dnext))
          dnext = Dose;

        dlast = Dose;
        vlast = Vave;
        Dose = dnext;
        
        // cevt.Eval still holds the dose just simulated, so the second test stops once the next
        // dose barely differs from it.
        if (Math.Abs(VTave - Vave)/VTave < Eps || Math.Abs(cevt.Eval - Dose)/Dose < Eps)
          break;

      }
      // Tdur takes the simulation time at which the settling run ended, and CalcTinf uses it as
      // its span.
      Tdur = Model.Sys.Tsim.Value;
      Rate = Dose;
      return Rate;
    }

    private double CalcTinf() {
      PrepareModel(TdurSimOutput);

      // Rate*Tdur is split into Nmax equal back-to-back pieces covering Tdur. TdurSimOutput aborts
      // once the level is within (100 - pSS) percent of VTave (within 10% for pSS 90), so Tsim
      // becomes the time needed to reach it.
      Input.AddEvent(false, Rate*Tdur/Nmax, 0, Tdur/Nmax, Tdur/Nmax, Nmax);

      RunSim(Tdur);

      Tdur = Tint = Model.Sys.Tsim.Value;
      Dose = Rate*Tdur;

      ProfileN.Vmin = Vave;
      ProfileN.Vmax = Vave;
      ProfileN.Vave = Vave;
      ProfileN.pSS = Vave/VTave*100;

      ProfileS.Vmin = VTave;
      ProfileS.Vmax = VTave;
      ProfileS.Vave = VTave;
      ProfileS.pSS = 100;

      return Tdur;
    }

    private double CalcLoad() {
      PrepareModel(DoseSimOutput);

      cevt = BuildReg();

      double dlast = 0.0;
      double vlast = 0.0;

      // At most ten trials are run, each fitting the level right after the bolus, Vmax from
      // DoseSimOutput, to VTave.
      for (int i = 0; i < 10; i++) {

        cevt.Eval = Load;

        RunSim(Tdur);

        double dnext = 0.0;
        if (vlast != 0.0)
          dnext = LinEqu.CalcParms(dlast, vlast, Load, Vmax).X(VTave);
        if (dnext <= 0.0)
          dnext = Load*VTave/Vmax;

        dlast = Load;
        vlast = Vmax;
        Load = dnext;

        if (Math.Abs(VTave - Vmax)/VTave < Eps || Math.Abs(cevt.Eval - Load)/Load < Eps)
          break;

      }
      return Load;
    }

    private TEvent BuildReg() {
      // Tdur is split into whole unit pieces plus a remainder. For example, 3.4 gives three pieces
      // of Rate and one of Rate*0.4 starting at 3 and lasting 0.4. The load bolus comes first and
      // is returned so that CalcLoad can vary its amount.
      double dint = Math.Floor(Tdur);
      double rest = Tdur - dint;

      Input.Events.Clear();

      cevt = Input.AddEvent(false, Load, 0, 0.0, 0.0, 1);

      Input.AddEvent(false, Rate, 0, 1.0, 1.0, (int) dint);
      Input.AddEvent(false, Rate*rest, dint, rest, 0.0, 1);

      StoreIrregular();

      return cevt;
    }

    private void RateSimOutput(long index, OutType outtype, ref bool abort) {
      IsAlive();

      // Vave is reset at the first output of each run, and it then holds the level stored at the
      // latest PostOn.
      if (index == 0)
        Vave = 0.0;

      switch (outtype) {

        case OutType.Min:
          break;

        case OutType.PreOn:
          // Compares with the level stored at the previous PostOn. The relative change is divided
          // by Vave, so the first PreOn, where Vave is still 0, divides by zero.
          if (Math.Abs(MyVar.Value - Vave)/Vave < Eps/10.0)
            abort = true;
          break;

        case OutType.PostOn:
          Vave = MyVar.Value;
          break;
      }
    }

    private void TdurSimOutput(long index, OutType outtype, ref bool abort) {
      IsAlive();

      Vave = MyVar.Value;

      if (Math.Abs(Vave - VTave)/VTave < (100.0 - pSS)/100.0)
        abort = true;
    }

    private void DoseSimOutput(long index, OutType outtype, ref bool abort) {
      IsAlive();

      if (index == 0)
        Vmax = 0.0;
      if (MyVar.Value > Vmax)
        Vmax = MyVar.Value;

      switch (outtype) {

        case OutType.Min:
          break;

        case OutType.PreOn:
          break;

        case OutType.PostOn:
          // Stops after the first dose once anything is measurable, so Vmax is the level right
          // after the loading bolus.
          if (MyVar.Value > 0.0)
            abort = true;
          break;
      }
    }
    #endregion Methods

  }
}
