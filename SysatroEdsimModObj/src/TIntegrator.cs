/*
 * Integrates a monitored variable M over time in two ways. The per-interval area AUC and its
 * elapsed time Tin are reset on each pre event; the cumulative area AUCC is never reset here.
 * CalcDiff supplies the rates and CalcNorm turns the integrals into averages. Connect fixes the
 * output units from M's unit and the chosen time-unit option.
 */
namespace Sysatro.Edsim.ModObj {
  using Sysatro.Edsim.ModLib;
  
  [Description("Tool class for integrating and time averaging a monitored variable.")]
  public class TIntegrator : TTool {

    [Description("Average value.")]
    public TVariable AVE = new TVariable(readOnly: true);

    [Description("Average value (cumulative).")]
    public TVariable AVEC = new TVariable(readOnly: true);

    [Description("Area Under the Curve.")]
    public TDifVariable AUC = new TDifVariable(readOnly: true);

    [Description("Area Under the Curve (cumulative).")]
    public TDifVariable AUCC = new TDifVariable(readOnly: true);

    [Description("Current time of integration.")]
    public TDifVariable Tin = new TDifVariable(TQuantity.Time.DefUnit, 0, true);

    [Description("Auc time unit.")]
    public TOptConstant Unit = new TOptConstant();


    public TIntegrator() : base() {
      // Time unit
      Unit.AddOption(0, "hours (h)");
      Unit.AddOption(1, "minutes (min)");
      Unit.AddOption(2, "days (day)");
      Unit.AddOption(3, "weeks (week)");
      // No error estimation for AUC
      AUC.NoErr = true;
      AUCC.NoErr = true;
    }


    public override void Init() {
      // Interact with system object only  
      base.EventObject = Model.Sys;
    }

    public override void Connect() {
      base.Connect();
      SetUnits(M);
    }

    public override void Event(bool pre) {
      // Reset counters before/after output dump
      if (pre) {
        Tin.Value = 0;
        AUC.Value = 0;
      }
    }

    public override void CalcNorm() {
      // Calculate average if obtained
      if (Tin.Value > 0) AVE.Value = AUC.Value / Tin.Value;
      else AVE.Value = M.Value;
      // Calculate average so far
      if (Sys.Tsim.Value > 0) AVEC.Value = AUCC.Value / Sys.Tsim.Value;
      else AVEC.Value = M.Value;
    }

    public override void CalcDiff() {
      // Increment integrals
      Tin.Delta = 1;
      AUC.Delta = M.Value;
      AUCC.Delta = M.Value;
    }


    /// <summary>Set units of  variables to match monitored variable units.</summary>
    /// <param name="S">Monitored variable.</param>
    private void SetUnits(TSymbol S) {
      if (S != null && S.Unit != null) {
        // Factors are scaled relative to hours. For minutes the factor is divided by 60, for days
        // it is multiplied by 24, and for weeks by 168 (24*7). A value outside 0 to 3 leaves
        // AUC.Unit unchanged.
        switch ((int)Unit.Value) {
          case 0:
            AUC.Unit = new TUnit(TQuantity.Auc, S.Unit.Name + ".h", S.Unit.Factor);
            break;
          case 1:
            AUC.Unit = new TUnit(TQuantity.Auc, S.Unit.Name + ".min", S.Unit.Factor / 60);
            break;
          case 2:
            AUC.Unit = new TUnit(TQuantity.Auc, S.Unit.Name + ".day", S.Unit.Factor * 24);
            break;
          case 3:
            AUC.Unit = new TUnit(TQuantity.Auc, S.Unit.Name + ".week", S.Unit.Factor * 24 * 7);
            break;
        }
        AVE.Unit = new TUnit(S.Unit);
        AVEC.Unit = new TUnit(AVE.Unit);
        // AUCC copies AUC's unit only after the switch has run, so it gets the scaled time unit.
        AUCC.Unit = new TUnit(AUC.Unit);
        AVE.Unit.IsFixed = true;
        AVEC.Unit.IsFixed = true;
        AUC.Unit.IsFixed = true;
        AUCC.Unit.IsFixed = true;
      }
    }
  }
}
