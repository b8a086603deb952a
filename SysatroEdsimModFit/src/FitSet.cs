/*
 * Holds the options for one fit: algorithm, Bayesian priors, stop tolerance, iteration limits and
 * the Marquardt factor.
 */
using Sysatro.Edsim.NumLib.Fitting;

namespace Sysatro.Edsim.ModFit
{
	public enum FitMethod
	{
		Marquardt,
		Simplex,
		Nelder,
		Rosenbrock
	}

	public class FitSet
	{
		public FitMethod Method { get; set; }
		public bool Bayes { get; set; }
		public bool PorrBayes { get; set; }
		public double Stop { get; set; }
		public int MaxIter { get; set; }
		public int OutIter { get; set; }
		public double PFactor { get; set; }
		public EGradient Mode { get; set; }
		public EGradient Mods { get; set; }

		public FitSet()
		{
			Method = FitMethod.Marquardt;
			Bayes = false;
			PorrBayes = false;
			Stop = 0.000001;
			// 0 means no limit; Fitter maps it to int.MaxValue.
			MaxIter = 0;
			// 1 reports every iteration; 0 turns reporting off.
			OutIter = 1;
			PFactor = 10.0;
		}
	}
}
