using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Compartment of the liver: the source of THepatic, which reads fux and Qhp and writes Eh.
    /// </summary>
    [Description("Liver compartment object (defines A, V, C, fux, Qhp, Eh).")]
    public class TLiver : TCompartment
    {
        [Description("Fraction unbound in plasma.")]
        public TParameter fux = new TParameter(TQuantity.Fraction.DefUnit, 1);

        [Description("Hepatic plasma flow.")]
        public TParameter Qhp = new TParameter(new TUnit(TQuantity.Flow.DefUnit), 45);

        [Description("Hepatic extraction ratio.")]
        public TParameter Eh = new TParameter(TQuantity.Fraction.DefUnit, 0, true);
    }
}
