/*
 * Adapts a Fitter's chosen parameters and observations to the arrays of a FitModel and evaluates
 * the model by running the simulator. The constructor copies observation times, values, log and
 * weighting flags, and parameter starting values, population priors and flags, then builds a prior
 * correlation matrix before calling Initialize. Calc_Yest writes the current estimates into the
 * shared parameter objects, runs a standard simulation and reads the predictions back. Calc_SD
 * takes each observation's standard deviation either from the observation or from its assay model.
 */
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.NumLib.Fitting;

namespace Sysatro.Edsim.ModFit
{
	public class FitModelEx : FitModel
	{
		private Fitter fitter;
		private Simulator simulator;

		/// <summary>
		/// True only when every observation has a nonzero UnitSdev; Calc_SD uses it to choose
		/// between the given Sdev and AssaySD.
		/// </summary>
		private bool userSD;

		public FitModelEx(Fitter fitter, Simulator simulator)
		{
			this.fitter = fitter;
			this.simulator = simulator;

			Npar = fitter.Parameters.Length;
			Nobs = fitter.Observations.Length;

			Bayes = fitter.Settings.Bayes;
			PorrBayes = fitter.Settings.PorrBayes;

			Ylog = new bool[Nobs];
			Plog = new bool[Npar];
			Pwss = new bool[Npar];
			Pder = new double[Npar];
			Pde2 = new double[Npar,Npar];
			Pbay = new bool[Npar];

			Pest = new double[Npar];
			Ppop = new double[Npar];
			Spop = new double[Npar];

			Xobs = new double[Nobs];
			Yobs = new double[Nobs];
			Ywme = new EWeighting[Nobs];

			Porr = new double[Npar,Npar];

			userSD = true;

			for (int i = 0; i < Nobs; i++)
			{
				Xobs[i] = fitter.Observations[i].Tobs;
				Yobs[i] = fitter.Observations[i].Value;
				Ylog[i] = ((TObservation)fitter.Observations[i]).Variable.LogDist;
				Ywme[i] = fitter.Observations[i].Variable.Weighting;
				// A single zero UnitSdev switches every observation to assay-based SDs, not just
				// this one.
				if (fitter.Observations[i].UnitSdev == 0.0)
					userSD = false;
			}

			for (int i = 0; i < Npar; i++)
			{
				Pest[i] = ((TParameter)fitter.Parameters[i]).UnitValue;
				Ppop[i] = ((TParameter)fitter.Parameters[i]).UnitPopValue;
				Spop[i] = fitter.Parameters[i].UnitPopSdev;
				Pbay[i] = fitter.Parameters[i].Bayes;
				Plog[i] = ((TParameter)fitter.Parameters[i]).LogDist;
				Pwss[i] = fitter.Parameters[i].Weight;

				// Porr starts as the identity, so parameters without a stored correlation count as
				// uncorrelated.
				Porr[i,i] = 1.0;
			}

			// Only pairs where both parameters carry a Bayesian prior get correlations, filled
			// from the upper triangle and mirrored.
			if (Bayes && PorrBayes)
			{
				for (int i = 0; i < Npar - 1; i++)
				{
					if (Pbay[i])
					{
						for (int j = i + 1; j < Npar; j++)
						{
							if (Pbay[j])
							{
								Porr[i,j] = fitter.Model.GetCorrelation(fitter.Parameters[i].FullName, fitter.Parameters[j].FullName, false);
								Porr[j,i] = Porr[i,j];

								// A zero correlation for any pair turns correlated priors off both
								// here and in the shared settings, so later fits also see it off.
								if (Porr[i,j] == 0.0)
								{
									PorrBayes = false;
									fitter.Settings.PorrBayes = false;
								}
							}
						}
					}
				}
			}

			Initialize(false);
		}

		public override void Calc_Yest()
		{
			// Estimates go into the parameter objects before the run so the simulation uses them;
			// Yest then holds the predictions for each observation.
			for (int i = 0; i < Npar; i++)
				((TParameter)fitter.Parameters[i]).UnitValue = Pest[i];

			simulator.Run(SimMode.Standard, false);

			for (int i = 0; i < Nobs; i++)
				Yest[i] = fitter.Observations[i].Vpred;
		}

		public override double Calc_SD(int i, double Y)
		{
			if (userSD)
				return fitter.Observations[i].Sdev;
			else
				return fitter.Observations[i].AssaySD(Y);
		}

		public override double Get_FactorSD(int i)
		{
			return fitter.Observations[i].FactorSD;
		}
	}
}
