/*
 * Produces A as M divided by a patient variable, which defaults to the one named Bw. Connect
 * builds a fixed unit for A named "M unit/PV unit", with a factor equal to the ratio of the two
 * unit factors. CalcNorm recomputes the quotient each step, e.g. M = 700 and PV = 70 give A = 10.
 */
using Sysatro.Edsim.ModLib;
namespace Sysatro.Edsim.ModObj
{
    [Description("Tool class for scaling variable.")]
    public class TScaler : TTool
    {
        [Description("Patient variable (default Bw).")]
        public TVariable PV = new TVariable("Bw", ExtLocation.Target);
        [Description("Scaled variable (usually amount).")]
        public TVariable A = new TVariable(true);

        public TScaler() : base()
        {
            M.ExtName = "A";
        }

        public override void Connect()
        {
            base.Connect();
            // The unit is built only when both variables and both units exist; otherwise A keeps
            // the unit it was constructed with.
            if (M != null && PV != null &&
               M.Unit != null && PV.Unit != null)
            {  // scale unit
                string UName = M.Unit.Name + "/" + PV.Unit.Name;
                double UFactor = M.Unit.Factor / PV.Unit.Factor;
                // Only M's molar flag carries over to the quotient unit.
                bool UIsMolar = M.Unit.IsMolar;
                A.Unit = new TUnit(UName, UFactor, UIsMolar);
                A.Unit.IsFixed = true;
            }
        }

        public override void CalcNorm()
        {
            A.Value = M.Value / PV.Value;
        }
    }
}
