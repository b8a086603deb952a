  /*
   * Chooses between two intermittent regimens fitted to the average target: RegAveMin is tried
   * first, and RegAveMax is used only when RegAveMin's CalcReg returns false. The chosen regimen's
   * dose, timing, profiles and events are copied back, and STarget records which method was used.
   * CalcReg itself returns true in both cases.
   */
  #region

  using Sysatro.Edsim.ModObj;
  using Sysatro.Edsim.ModLib;
  using Sysatro.Edsim.PolExp;
  using Sysatro.Edsim.ModWrk;

  #endregion

  namespace Sysatro.Edsim.DosLib {
    public class RegAveAuto : Regimen {

        #region CTORS

        public RegAveAuto(TWorkModel model, TInput input, TVariable myvar)
            : base(model, input, myvar) {
            Init();
        }

        public RegAveAuto(Regimen reg)
            : base(reg) {
            Init();
        }
        #endregion CTORS

        private void Init() {
            MTarget = EMTarget.AVE_AUTO;
        }
        #region Methods

        public override bool CalcReg() {
            Regimen a = new RegAveMin(this);
            if (!a.CalcReg()) {
                a = new RegAveMax(this);
                a.CalcReg();
            }
            STarget = a.MTarget;
            Load = a.Load;
            Dose = a.Dose;
            Tnul = a.Tnul;
            Tdur = a.Tdur;
            Tint = a.Tint;
            Ndos = a.Ndos;
            Rate = a.Rate;
            ProfileN = a.ProfileN;
            ProfileS = a.ProfileS;
            CPUtime = a.CPUtime;
            Events = a.Events;
            return true;
        }
    #endregion Methods

  }
}
