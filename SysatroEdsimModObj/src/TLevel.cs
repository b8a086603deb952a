namespace Sysatro.Edsim.ModObj {
  using Sysatro.Edsim.ModLib;

  [Description("Tool class for establishing the time above a certian level (e.g. MIC).")]
  public class TLevel : TTool {

    private double Tint;


    [Description("Level value.")]
    public TVariable LEVEL = new TVariable(TQuantity.None.DefUnit, 0, false);

    [Description("Time Above Level.")]
    public TDifVariable TAL = new TDifVariable(TQuantity.Time.DefUnit, 0, true);

    [Description("Relative Time Above Level.")]
    public TVariable RTAL = new TVariable(TQuantity.Fraction.Units["%"], 0, true);


    public TLevel() : base() {
      LEVEL.Observed = true;
    }


    public override void Init() {
      // Default event is the model system object
      if (EventObject == null) EventObject = Model.Sys;
    }

    public override void Connect() {
      base.Connect();
      // Correct for partial timestep in event-triggered input
      if (EventObject != null && EventObject is TInput) 
        Tint = ((TInput)EventObject).Tint.Value;
      else 
        Tint = 1;
      // Runs after base.Connect so the monitored variable M is already resolved.
      SetUnits(M);
    }

    public override void Event(bool pre) {
      // Reset counters before/after output dump
      if (pre) TAL.Value = 0;
    }

    public override void CalcNorm() {
      // RTAL is TAL divided by Tint, so with Tint 1 a TAL of 0.25 after reset reads as 25 %; Tint
      // comes from the event input when there is one.
      RTAL.Value = TAL.Value / Tint;
    }

    public override void CalcDiff() {
      // Adds one time unit per unit of time while M is at or above LEVEL, so equality counts as
      // above the level.
      if (M.Value < LEVEL.Value) TAL.Delta = 0;
      else TAL.Delta = 1;
    }


    /// <summary>Set units of optional output variables to match monitored variable units.</summary>
    /// <param name="S">Monitored variable.</param>
    private void SetUnits(TSymbol S) {
      // With no monitored unit, LEVEL keeps its dimensionless default unit.
      if (S != null && S.Unit != null) {
        LEVEL.Unit = new TUnit(S.Unit);
        LEVEL.Unit.IsFixed = true;
      }
    }
  }
}
