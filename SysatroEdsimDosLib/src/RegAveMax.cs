  /*
   * Computes an intermittent regimen whose peaks reach VTmax while the average over an interval
   * reaches VTave, fitting dose and interval together. CalcTmax first widens Tint if a single dose
   * peaks late. CalcDoseTint then advances dose by dose, fitting each dose to the peak target and
   * each interval to the average target until both settle. CalcLoad fits a first dose to the
   * average and picks the load by LTarget, and CalcNdos counts doses up to pSS percent of the peak
   * target. MyAve is the level-detection variable, so CalcTint can stop a run where the average
   * crosses VTave.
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
    using System;

    public class RegAveMax : Regimen {

        #region CTORS

        public RegAveMax(TWorkModel model, TInput input, TVariable myvar)
            : base(model, input, myvar) {
            Init();
        }
        public RegAveMax(Regimen reg)
            : base(reg) {
            Init();
        }
        #endregion CTORS

        #region Methods
        private void Init() {
            MTarget = STarget = EMTarget.AVE_MAX;
            // Level detection is off by default, and CalcTint switches it on only while it runs.
            Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;
            Model.Sys.LevelVariable = MyAve;
        }
        public override bool CalcReg() {
            InitRegimen(false);

            CalcTmax();
            CalcDoseTint();
            StoreIrregular();
            CalcLoad();
            CalcNdos();

            // A positive Verr from CalcNdos means the highest level overshot VTmax, so the load is
            // recomputed and the doses are counted again.
            if (Verr > 0) {
                ReCalcLoadVmax();
                CalcNdos();
            }
            ExitRegimen();
            return true;
        }

        double CalcTmax() {

          PrepareModel(TmaxSimOutput);

          Input.AddEvent(false, Dose, 0, Tdur, 0.0, 1);

          RunSim(TintMax);

          // A single dose is run up to TintMax. If its first peak comes after the current
          // interval, the interval becomes twice the peak time: Tmax 8 with Tint 6 gives 16. A run
          // stopped at PostOn leaves Tmax at 0.
          if (Tmax > Tint)
            Tint = 2*Tmax;

          return Tmax;
        }

        void CalcDoseTint() {

          int ido = 0;
          double toff = 0.0, tlast = 0.0;

          PrepareModel(DoseSimOutput);

          Ndos = 1;
          // Each pass fits the dose to VTmax and then Tint to VTave on a two-dose trial at Tnul,
          // keeps one dose and advances one interval.
          while (Ndos <= Nmax) {

            Model.StoreState(true);
            Tnul = Model.Sys.Tsim.Value;
            pevt = cevt;

            cevt = Input.AddEvent(false, Dose, Tnul, Tdur, Tint, 2);

            CalcDose();
            CalcTint();

            cevt.Nevt = 1;

            bool done = false;

            // toff is this pass's change in Tint and tlast the previous one, so a sign flip means
            // Tint swung back, as in 5, 6, 5.5, 6. Omax flips in a row end the search, as does a
            // change of less than Eps in both dose and interval.
            if (pevt != null) {
              tlast = toff;
              toff = cevt.Tint - pevt.Tint;
              double dv = Math.Abs((pevt.Eval - cevt.Eval)/cevt.Eval);
              double dt = Math.Abs((pevt.Tint - cevt.Tint)/cevt.Tint);
              if (dv < Eps && dt < Eps)
                done = true;
              if (toff*tlast < 0)
                ido++;
              else ido = 0;
              if (ido >= Omax)
                done = true;
            }
            if (done) {
              break;
            }
            RunSim(Tnul + Tint, true);
            Ndos++;
          }
          Rate = Dose/Tint;
          Ndos = Math.Min(Ndos, Nmax);
        }

        double CalcDose() {

          double dose = 0.0;
          double test = 0.0;
          double dlast = 0.0;
          double vlast = 0.0;
          double dnext = 0.0;

          for (int i = 0; i < ITmax; i++) {
            cevt.Eval = Dose;

            RunSim(Tnul + 2.0*Tint, true);

            // The same best-trial search as in RegAveInt.CalcDose, but fitted on the peak Vmax
            // against VTmax.
            if (Math.Abs(VTmax - Vmax)/VTmax < Math.Abs(VTmax - test)/VTmax) {
              dose = Dose;
              test = Vmax;
            }

            dnext = 0.0;
            if (vlast != 0.0)
              dnext = LinEqu.CalcParms(dlast, vlast, Dose, Vmax).X(VTmax);
            if (dnext <= 0.0)
              dnext = Dose*VTmax/Vmax;
            if (Double.IsInfinity(dnext))
              dnext = Dose;

            dlast = Dose;
            vlast = Vmax;
            Dose = dnext;

            if (Math.Abs(VTmax - Vmax)/VTmax < Eps || Math.Abs(cevt.Eval - Dose)/Dose < Eps)
              break;
          }

          if (Dose != dose) {
            Dose = dose;

            cevt.Eval = Dose;

            RunSim(Tnul + 2.0*Tint, true);
          }

          return Dose;
        }

        double CalcTint() {

          // With MyAve.Level at VTave and detection on in both directions, DoseSimOutput aborts at
          // a Down crossing, when the average falls to the target.
          MyAve.Level = VTave;

          Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.Both;

          // The run left by CalcDose gives the first (Tint, Vave) point, and the first trial is
          // 10% longer.
          double testt = Tint, tores = Vave;
          double tlast = Tint, vlast = Vave;
          Tint = 1.1*tlast;

          for (int i = 0; i < ITmax; i++) {
            cevt.Tint = Tint;

            // A run ending in a level crossing gives the interval directly, as the time from this
            // dose's start to the crossing.
            if (RunSim(Tnul + 2.0*Tint, true)) {
              testt = Model.Sys.Tsim.Value - cevt.Tnul;
              break;
            }

            if (Math.Abs(VTave - Vave)/VTave < Math.Abs(VTave - tores)/VTave) {
              testt = Tint;
              tores = Vave;
            }

            // The interval is fitted first against log Vave, then against Vave itself, and
            // otherwise scaled by Vave/VTave. For example, 10 with Vave 3 and VTave 2 becomes 15,
            // since a longer interval lowers the average.
            double tnext = LinEqu.CalcParms(tlast, Math.Log(vlast), Tint, Math.Log(Vave)).X(Math.Log(VTave));
            if (tnext <= 0.0) {
              tnext = LinEqu.CalcParms(tlast, vlast, Tint, Vave).X(VTave);
              if (tnext <= 0.0)
                tnext = Tint*Vave/VTave;

            }
            if (Double.IsInfinity(tnext))
              tnext = Tint;
            // An infusion interval must exceed the infusion duration, so it is held at 1% above
            // Tdur.
            if (Input is TInfusion && tnext < Tdur)
              tnext = 1.01*Tdur;

            tlast = Tint;
            vlast = Vave;
            Tint = tnext;

            if (Math.Abs(VTave - Vave)/VTave < Eps || Math.Abs(cevt.Tint - Tint)/Tint < Eps)
              break;
          }

          // The method ends with the best interval found rather than the last estimate, and
          // switches level detection off again.
          Tint = testt;

          Model.Simulator.Settings.Preset.DetectLevel = LevelDetect.None;

          return Tint;
        }

        private double CalcLoad() {

          // input is the first event's amount. test is refitted on a two-dose run so that the
          // average over the first interval, Vave taken just before the second dose, meets VTave.
          double input = Input.Events[0].Eval;
          double test = input;

          PrepareModel(DoseSimOutput);

          cevt = Input.AddEvent(false, test, 0, Tdur, Tint, 1);
          Input.AddEvent(false, Dose, Tint, Tdur, Tint, 1);

          double dose = 0.0;
          double vres = 0.0;
          double dlast = 0.0;
          double vlast = 0.0;
          double dnext = 0.0;

          for (int i = 0; i < ITmax; i++) {

            cevt.Eval = test;

            RunSim(2.0*Tint);

            if (Math.Abs(VTave - Vave)/VTave < Math.Abs(VTave - vres)/VTave) {
              dose = test;
              vres = Vave;
            }

            dnext = 0.0;
            if (vlast != 0.0)
              dnext = LinEqu.CalcParms(dlast, vlast, test, Vave).X(VTave);
            if (dnext <= 0.0)
              dnext = test*VTave/Vave;

            dlast = test;
            vlast = Vave;
            test = dnext;

            if (Math.Abs(VTave - Vave)/VTave < Eps || Math.Abs(cevt.Eval - test)/test < Eps)
              break;
          }
          test = dose;
          // MAX keeps the first fitted dose (its peak meets VTmax), MIN takes the load fitted to
          // the average, and the others take the smaller of the two.
          switch (LTarget) {
            case ELTarget.MAX:
              Load = input;
              break;

            case ELTarget.MIN:
              Load = test;
              break;

            default:
              Load = Math.Min(test, input);
              break;
          }
          return Load;
        }

        public override int CalcNdos() {

          PrepareModel(NdosSimOutput);

          Input.AddEvent(false, Load, 0, Tdur, Tint, 1);
          Input.AddEvent(false, Dose, Tint, Tdur, Tint, Nmax - 1);

          RunSim(Nmax*Tint);

          Ndos = Idos;

          // Vtop is the highest level of the whole run. Under the optimal load target, a gap of
          // more than Eps from VTmax sets Verr.
          if (LTarget == ELTarget.OPTIMAL && Math.Abs(VTmax - Vtop)/VTmax > Eps) {
            Verr = Vtop - VTmax;
          }

          ProfileN.Vmin = Vmin;
          ProfileN.Vmax = Vmax;
          ProfileN.Vave = Vave;
          // ProfileN.pSS compares the peak of the last interval with VTmax.
          ProfileN.pSS = Vmax/VTmax*100.0;

          ProfileS.Vmin = 0.0;
          ProfileS.Vmax = VTmax;
          ProfileS.Vave = VTave;
          ProfileS.pSS = 100.0;

          return Ndos;
        }

        private void DoseSimOutput(long index, OutType outtype, ref bool abort) {
          IsAlive();

          // Idos counts dose onsets, and the run stops just before the second dose with Vave read
          // from MyAve.
          if (index == 0)
            Vave = Vmax = Idos = 0;
          if (MyVar.Value > Vmax)
            Vmax = MyVar.Value;

          switch (outtype) {

            case OutType.Min:
              break;

            case OutType.PreOn:
              Vave = MyAve.Value;
              if (Idos == 1)
                abort = true;
              break;

            case OutType.PostOn:
              Idos++;
              break;

            // A Down crossing of the level set by CalcTint ends the run and flags it in level.
            case OutType.Down:
              abort = true;
              level = true;
              break;
          }
        }

        private void TmaxSimOutput(long index, OutType outtype, ref bool abort) {
          IsAlive();

          if (index == 0)
            Tmax = 0.0;

          switch (outtype) {

            case OutType.Min:
              return;

            case OutType.PostOn:
              if (MyVar.Value > 0.0)
                abort = true;
              return;

            case OutType.Max:
              break;

            default:
              return;
          }
          // Reached only on a peak, so Tmax is the time of the first peak.
          Tmax = Model.Sys.Tsim.Value;
          abort = true;
        }

        private void NdosSimOutput(long index, OutType outtype, ref bool abort) {
          IsAlive();

          // Vmax is zeroed at each PreOn so that it is the peak of the current interval, while
          // Vtop is never reset. The run stops after the first dose once an interval peak is
          // within (100 - pSS) percent of VTmax.
          if (index == 0)
            Vmax = Vtop = Vave = Idos = 0;
          if (MyVar.Value > Vmax)
            Vmax = MyVar.Value;
          if (MyVar.Value > Vtop)
            Vtop = MyVar.Value;

          switch (outtype) {

            case OutType.Min:
              Vmin = MyVar.Value;
              break;

            case OutType.PreOn:
              Vmin = MyVar.Value;
              Vave = MyAve.Value;
              if (Idos > 1 && Math.Abs(Vmax - VTmax)/VTmax < (100.0 - pSS)/100.0)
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
