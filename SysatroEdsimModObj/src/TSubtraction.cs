/*
 * Subtracts a second monitored variable M2 from the tool's M and stores M - M2 in SUB on each
 * normal calculation step. On connection, SUB takes a fixed copy of M's unit.
 */
namespace Sysatro.Edsim.ModObj {
  using Sysatro.Edsim.ModLib;

  [MaxInOut(2, 0)]
  [Description("Tool class for substracting 2 monitored variables.")]
  public class TSubtraction : TTool {

    [Description("Monitored variable to be substracted (in interactant object).")]
    public TVariable M2 = new TVariable("C", ExtLocation.Source, false, true);

    [Description("The difference of the monitored variables.")]
    public TVariable SUB = new TVariable(TQuantity.None.DefUnit, 0, true);


    public TSubtraction() : base() {
    }


    public override void Connect() {
      base.Connect();
      // This check runs after base.Connect so that M is resolved first. If M or its unit is null,
      // SUB keeps its dimensionless default unit.
      if (M != null && M.Unit != null) {
        SUB.Unit = new TUnit(M.Unit);
        SUB.Unit.IsFixed = true;
      }
    }

    public override void CalcNorm() {
      // M2 is subtracted without any unit conversion.
      SUB.Value = M.Value - M2.Value;
    }

  }
}
