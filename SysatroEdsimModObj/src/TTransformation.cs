/*
 * Output rate following the Michaelis-Menten form R = Vmax·Ax/(Ax + Km·Vx). The equivalent rate
 * constant is computed first and then applied to Ax.
 */
using Sysatro.Edsim.ModLib;
namespace Sysatro.Edsim.ModObj
{
    [Description("Generic transformation output class using Michaelis Menten kinetics (Vmax, Km).")]
    [Target(typeof(BTool), typeof(TMetabolism), typeof(TExcretion))]
    [Source(typeof(TCompartment))]
    public class TTransformation : TOutput
    {
        public override void CalcNorm()
        {
            // Example: Vmax 1, Km 1, Ax 2, Vx 2 give k = 1/(2 + 2) = 0.25, so R = 0.5.
            double k = Vmax.Value / (Ax.Value + Km.Value * Vx.Value);
            R.Value = k * Ax.Value;
        }

        [Description("Maximal elimination rate constant.")]
        public TParameter Vmax = new TParameter(TQuantity.Rate.DefUnit, 1);

        [Description("Michaelis-Menten constant.")]
        public TParameter Km = new TParameter(TQuantity.Conc.DefUnit, 1);
    }
}
