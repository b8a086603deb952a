/*
 * Divides the value of the inherited monitored variable M by a second monitored variable M2 and
 * publishes the ratio in DIV, which takes its unit from M on connect.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    [Description("Tool class for substracting 2 monitored variables.")]
    [MaxInOut(2, 0)]
    public class TDivision : TTool
    {
        [Description("Monitored variable acting as denominator (in interactant object).")]
        public TVariable M2 = new TVariable("C", default(ExtLocation), false, true);

        [Description("The ratio of the monitored variables.")]
        public TVariable DIV = new TVariable(TQuantity.None.DefUnit, 0, true);

        public override void Connect()
        {
            base.Connect();

            // After the base adopts the substance, DIV gets its own copy of M's unit, marked
            // fixed; if M or its unit is null, DIV keeps its dimensionless default.
            if (M != null && M.Unit != null)
            {
                DIV.Unit = new TUnit(M.Unit);
                DIV.Unit.IsFixed = true;
            }
        }

        public override void CalcNorm()
        {
            // A zero denominator gives 0 instead of a division, e.g. M=5 and M2=0 give DIV=0.
            if (M2.Value != 0)
                DIV.Value = M.Value / M2.Value;
            else
                DIV.Value = 0;
        }
    }
}
