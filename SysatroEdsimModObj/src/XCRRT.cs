using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;

namespace Sysatro.Edsim.ModObj
{
    /// <summary>
    /// Hemodiafiltration slave object (shares Hct, Quf, Qrep and Qd with connected master object).
    /// </summary>
    [Description("Hemodiafiltration slave object (shares Hct, Quf, Qrep and Qd with connected master object).")]
    [Source(typeof(IAmountVolume), typeof(TCRRT))]
    [Target(typeof(IMonitor))]
    [MaxInOut(2)]
    public class XCRRT : TCRRT, IMonitor
    {
        /// <summary>
        /// Construct a XCRRT object.
        /// </summary>
        public XCRRT()
        {
            // Hematocrit and the three flows are replaced by references to the master's values, so
            // the master alone sets them.
            Ht = new TIntVariable("Ht", ExtLocation.Source, true);
            Quf = new TIntVariable("Quf", ExtLocation.Source, true);
            Qrep = new TIntVariable("Qrep", ExtLocation.Source, true);
            Qd = new TIntVariable("Qd", ExtLocation.Source, true);
            // The external names are redirected to the master's own names for mode and unbound
            // fraction.
            PKModex.ExtName = "PKModex";
            fux.ExtName = "fux";
        }

        /// <summary>
        /// Copy the substance of the connected master object and connect this object.
        /// </summary>
        public override void Connect()
        {
            // The substance has to be copied from the master before the base connect, which may
            // depend on it.
            CopySubstance(Ht.Object, this);
            base.Connect();
        }
    }
}
