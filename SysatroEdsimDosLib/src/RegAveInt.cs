  /*
   * Computes an intermittent regimen with the fixed interval FTint whose average level over an
   * interval reaches VTave. CalcDoseTint advances dose by dose, fitting each dose by simulation
   * until successive doses agree. The first input event then becomes the load, and CalcNdos
   * simulates load plus maintenance doses to count how many are needed to reach pSS percent of the
   * target. DoseSimOutput and NdosSimOutput are the callbacks that record levels and stop each
   * run, sharing Vmin, Vmax, Vave, Vtop and Idos with the fitting methods.
   */
  #region

  using System;
  using System.Linq;
  using Sysatro.Edsim.ModObj;
  using Sysatro.Edsim.ModLib;
  using Sysatro.Edsim.PolExp;
  using Sysatro.Edsim.ModWrk;
  using Sysatro.Edsim.ModSim;

  #endregion

  namespace Sysatro.Edsim.DosLib {
    public class RegAveInt : Regimen {

        #region CTORS

        public RegAveInt(TWorkModel model, TInput input, TVariable myvar)
            : base(model, input, myvar) {
            Init();
        }
        public RegAveInt(Regimen reg)
            : base(reg) {
            Init();
        }
        #endregion CTORS

        #region Methods

        private void Init() {
            MTarget = STarget = EMTarget.AVE_INT;
        }
        public override bool CalcReg() {
            InitRegimen(false);

            CalcDoseTint();
            StoreIrregular();
            CalcLoad();
            CalcNdos();

            // With the optimal load target, a positive Verr means the level overshot the target,
            // so the load is recomputed and the doses are counted again.
            if (Verr > 0) {
                ReCalcLoadVave();
                CalcNdos();
            }

            ExitRegimen();
            return true;
        }
        void CalcDoseTint() {

          PrepareModel(DoseSimOutput);

          Tint = FTint;
          Ndos = 1;

          // Each pass stores the model state and places a two-dose trial at the current time Tnul.
          // It fits that trial's amount, trims it to one dose and simulates one interval, so the
          // next pass starts where this dose ends.
          while (Ndos <= Nmax) {

            Model.StoreState(true);
            Tnul = Model.Sys.Tsim.Value;
            pevt = cevt;

            cevt = Input.AddEvent(false, Dose, Tnul, Tdur, Tint, 2);

            CalcDose();

            cevt.Nevt = 1;

            bool done = false;

            if (pevt != null) {
              double dif = Math.Abs((pevt.Eval - cevt.Eval)/cevt.Eval);
              if (dif < Eps)
                done = true;
            }
            if (done) {
              break;
            }

            RunSim(Tnul + Tint, true);
            Ndos++;
          }
          Rate = Dose/Tint;
          // The loop can leave Ndos at Nmax + 1, hence the cap.
          Ndos = Math.Min(Ndos, Nmax);
        }

        double CalcDose() {

          double dose = 0.0;
          double test = 0.0;
          double dlast = 0.0;
          double vlast = 0.0;
          double dnext = 0.0;

          // dose and test keep the trial whose Vave came closest to VTave. Because test starts at
          // 0, a first trial is taken when its Vave lies between 0 and twice VTave.
          for (int i = 0; i < ITmax; i++) {
            cevt.Eval = Dose;

            RunSim(Tnul + 2.0*Tint, true);

            if (Math.Abs(VTave - Vave)/VTave < Math.Abs(VTave - test)/VTave) {
              dose = Dose;
              test = Vave;
            }

            dnext = 0.0;
            if (vlast != 0.0)
              dnext = LinEqu.CalcParms(dlast, vlast, Dose, Vave).X(VTave);
            if (dnext <= 0.0)
              dnext = Dose*VTave/Vave;
            if (Double.IsInfinity(dnext))
              dnext = Dose;

            dlast = Dose;
            vlast = Vave;
            Dose = dnext;

            if (Math.Abs(VTave - Vave)/VTave < Eps || Math.Abs(cevt.Eval - Dose)/Dose < Eps)
              break;
          }

          // The loop ends with Dose set to an untried next estimate, so the best trial is
          // simulated again to leave the model in its state.
          if (Dose != dose) {
            Dose = dose;

            cevt.Eval = Dose;

            RunSim(Tnul + 2.0*Tint, true);
          }

          return Dose;
        }

        double CalcLoad() {
          // The amount of the first input event becomes the load.
          Load = Input.Events[0].Eval;
          return Load;
        }

        public override int CalcNdos() {

          PrepareModel(NdosSimOutput);

          // The load goes at time 0, then up to Nmax - 1 maintenance doses at Tint spacing.
          // NdosSimOutput stops the run once, after the first dose, an interval average is within
          // (100 - pSS) percent of VTave, and Idos then counts the doses given.
          Input.AddEvent(false, Load, 0, Tdur, Tint, 1);
          Input.AddEvent(false, Dose, Tint, Tdur, Tint, Nmax - 1);

          RunSim(Nmax*Tint);

          Ndos = Idos;

          // Vtop is the highest interval average seen, and for the optimal load target a gap of
          // more than Eps from VTave sets Verr.
          if (LTarget == ELTarget.OPTIMAL && Math.Abs(VTave - Vtop)/VTave > Eps) {
            Verr = Vtop - VTave;

          }

          ProfileN.Vmin = Vmin;
          ProfileN.Vmax = Vmax;
          ProfileN.Vave = Vave;
          ProfileN.pSS = Vave/VTave*100.0;

          ProfileS.Vmin = 0.0;
          ProfileS.Vmax = 0.0;
          ProfileS.Vave = VTave;
          ProfileS.pSS = 100.0;

          return Ndos;
        }

        private void DoseSimOutput(long index, OutType outtype, ref bool abort) {
          IsAlive();

          // Idos counts dose onsets. Without lag, the run stops just before the second dose, where
          // Vave is the average over the first interval. Otherwise it stops at the first minimum
          // after the second dose.
          if (index == 0)
            Vmin = Vmax = Idos = 0;
          if (MyVar.Value > Vmax)
            Vmax = MyVar.Value;
          Vmin = MyVar.Value;

          switch (outtype) {

            case OutType.Min:
              if (Idos == 2)
                abort = true;
              break;

            case OutType.PreOn:
              Vave = MyAve.Value;
              if (Idos == 1 && Tlag == 0)
                abort = true;
              break;

            case OutType.PostOn:
              Idos++;
              break;
          }
        }

        private void NdosSimOutput(long index, OutType outtype, ref bool abort) {
          IsAlive();

          // Vmax is zeroed at each PreOn so that it is the peak of the current interval, and Vmin
          // takes the level just before each dose.
          if (index == 0)
            Vmin = Vmax = Vave = Vtop = Idos = 0;
          if (MyVar.Value > Vmax)
            Vmax = MyVar.Value;

          switch (outtype) {

            case OutType.Min:
              Vmin = MyVar.Value;
              break;

            case OutType.PreOn:
              Vmin = MyVar.Value;
              Vave = MyAve.Value;
              if (Vave > Vtop)
                Vtop = Vave;
              if (Idos > 1 && Math.Abs(MyAve.Value - VTave)/VTave < (100.0 - pSS)/100.0)
                abort = true;
              Vmax = 0.0;
              break;

            case OutType.PostOn:
              Idos++;
              break;
          }
        }
    #endregion Methods

  }
}
