using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModSim {

	/// <summary>
	/// All numerical simulation settings
	/// </summary>
	public sealed class SimSet {

		// Simulation timing:
		public int Xres = 1000; // Integration count between events.
		public double Xend; // Time span of simulation. Milliseconds.
		public double Xerr; // Event timing error.

		public double Yerr = 1e-6; // Integration error.

		// Integration settings:
		public double dXfac = 0.15; // Magnitude factor for adjusting dX.
		/// <summary>
		/// Above: dXfac scales step adjustment; dXint is the extra-output interval described below.
		/// </summary>
		public double dXint = 0.1;
		// Minimum interval for extra output in special modes. 0 = no extra output. Milliseconds.

		// Peak and level detect settings:
		public double pSS = 99; // Perc. of SS levels at which to abort.

		public IntMethod IntMethod = IntMethod.RK4Adaptive;
		public Profile Profile;
		/// <summary>
		/// Standard is a new instance, so each SimSet owns its own preset.
		/// </summary>
		public Preset Preset = Preset.Standard;

		public SimSet() {
			Profile = new Profile();
			// Event timing error defaults to one unit of the discrete time resolution.
			Xerr = 1.0 / TimeUtils.Tres;
		}

		public SimSet(TModel model) : this() {
			this.model = model;
		}

		TModel model;
	}

}
