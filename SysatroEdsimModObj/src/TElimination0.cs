/*
 * Eliminates at a constant rate v while the source holds any amount, and at zero rate once it is
 * empty.
 */
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.ModObj {
    // 
    // Generic elimination output class (0-order).
    //
    [Target(typeof(BTool), typeof(TMetabolism), typeof(TExcretion))]
    [Source(typeof(TCompartment))]
    [Description("Generic elimination output class (0-order).")]
    public class TElimination0 : TOutput {

        [Description("Zero order elimination rate.")]
        public TParameter v = new TParameter(TQuantity.Rate.DefUnit, 1, false); // [mmol/min]

        public override void CalcNorm() {
            // An amount below TObject.small counts as empty, so a tiny residue does not keep the
            // constant outflow running.
            if (Ax.Value < TObject.small) Ax.Value = 0;
            if (Ax.Value == 0) {
                R.Value = 0;
            }
            else {
                R.Value = v.Value;
            }
        }

        public override double Rate(TObject obj) {
            // Returns 0 for any object passed; the elimination rate is carried only by R.
            return 0;
        }

    } //TElimination0

} //Sysatro.Edsim.ModObj
