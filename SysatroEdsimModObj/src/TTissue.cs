using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Compartment of a tissue whose concentration stands to the plasma concentration as Kp.
    /// </summary>
    [Description("Tissue compartment object (defines A, V, C, Kp).")]
    public class TTissue : TCompartment, ITissue
    {
        [Description("Tissue to plasma partition coefficient.")]
        public TParameter Kp = new TParameter(TQuantity.None.DefUnit, 1);
    }
}
