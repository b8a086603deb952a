using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModSim {

    // Event profile settings.

    public sealed class Profile {

        public TObject EventObject;
        public TVariable ProfileVar;

        /// <summary>
        /// Defaults straddle the top level: positive before it, negative after it.
        /// </summary>
        public double Ttop = 0.5; // Time to top level.

        public double Tdal = -0.5; // Time from top level.
    }

}
