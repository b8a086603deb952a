/*
 * Adds the tool's inherited monitored variable M and a second input M2 into SUM on each normal
 * calculation step. On connection, SUM takes a fixed copy of M's unit.
 */
namespace Sysatro.Edsim.ModObj {
  using Sysatro.Edsim.ModLib;

  [MaxInOut(2, 0)]
  [Description("Tool class for adding 2 monitored variables.")]
  public class TAddition : TTool {

    [Description("Monitored variable to be added.")]
    public TVariable M2 = new TVariable("C", ExtLocation.Source, false);

    [Description("The sum of the monitored variables.")]
    public TVariable SUM = new TVariable(TQuantity.None.DefUnit, 0, true);


    public TAddition() : base() {
    }


    public override void Connect() {
      base.Connect();
      // This check runs after base.Connect so that M is resolved first. If M or its unit is null,
      // SUM keeps its default unit from TQuantity.None.
      if (M != null && M.Unit != null) {
        SUM.Unit = new TUnit(M.Unit);
        SUM.Unit.IsFixed = true;
      }
    }

    public override void CalcNorm() {
      // M2 is added without any unit conversion.
      SUM.Value = M.Value + M2.Value;
    }
  }
}
