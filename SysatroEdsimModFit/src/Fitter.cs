/*
 * Runs a parameter fit on a model; Build must come first to set the model, simulator and default
 * settings. Run picks fitted, writable parameters and observed non-integer observations, extends
 * the simulation end time past the last observation, wraps them in FitModelEx and runs the chosen
 * algorithm. Whether or not the algorithm throws, observation SDs and weights, parameter SDs and
 * pairwise correlations are copied back to the model and the simulator preset is restored.
 * Progress reaches subscribers through Output, thinned by OutIter.
 */
using System.Linq;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.NumLib.Fitting;

namespace Sysatro.Edsim.ModFit
{
	public class Fitter
	{
		public TModel Model;
		public Simulator Simulator;
		public FitSet Settings;

		public TParameter[] Parameters;
		public TObservation[] Observations;

		public FitAlgorithm Algo;

		private FitOutput OutputEventHandler;

		public event FitOutput OutputEvent
		{
			add { OutputEventHandler += value; }
			remove { OutputEventHandler -= value; }
		}

		public void ClearEvents()
		{
			OutputEventHandler = null;
		}

		public void Run()
		{
			Preset savePreset = Simulator.Settings.Preset;
			Simulator.Settings.Preset = Preset.Fitting;

			// Records the starting value of every parameter, fitted or not, before fitting changes
			// it.
			foreach (TParameter parm in Model.Parameters.Values)
				parm.UnitPini = parm.UnitValue;

			// Sorting by FullName fixes the index order shared by FitModelEx's arrays and the
			// correlation write-back.
			Parameters = Model.Parameters.Values.Where(parm => parm.Fitted && !parm.ReadOnly).OrderBy(parm => parm.FullName).ToArray();
			Observations = Model.Observations.Where(obs => (obs.Variable.Observed == true) && !(obs.Variable is TIntVariable)).ToArray();

			ValidateSimulatorSettings();

			FitModelEx fm = new FitModelEx(this, Simulator);

			// Any weighted parameter forces Simplex over the chosen method, and the change stays
			// in Settings.
			if (Parameters.Where(item => item.Weight == true).ToList().Count > 0)
				Settings.Method = FitMethod.Simplex;
			switch (Settings.Method)
			{
				case FitMethod.Marquardt:
					Algo = new Marquardt(fm);
					break;
				case FitMethod.Simplex:
					Algo = new Simplex(fm);
					break;
				case FitMethod.Nelder:
					Algo = new Nelder(fm);
					break;
				case FitMethod.Rosenbrock:
					Algo = new Rosenbrock(fm);
					break;
			}

			Algo.Epsilon = Settings.Stop;
			Algo.Itmax = (Settings.MaxIter == 0) ? int.MaxValue : Settings.MaxIter;
			if (Algo is Marquardt) ((Marquardt)Algo).PFactor = Settings.PFactor;

			// Progress is forwarded only if someone subscribed before Run.
			if (OutputEventHandler != null)
				Algo.OutputEvent += new FitOutput(Output);

			try
			{
				Algo.Run();
			}
			finally
			{
				// The finally block copies back whatever FitModelEx holds at that point, even when
				// Algo.Run throws.
				for (int i = 0; i < Observations.Length; i++)
				{
					Observations[i].Sfit = fm.Ystd[i];
					Observations[i].Weight = fm.Ywht[i];
				}

				for (int i = 0; i < Parameters.Length; i++)
				{
					Parameters[i].UnitSdev = fm.Sest[i];
				}

				// Each unordered pair is written once, from the upper triangle of Corr.
				for (int i = 0; i < Parameters.Length - 1; i++)
				{
					for (int j = i + 1; j < Parameters.Length; j++)
						Model.SetCorrelation(Parameters[i].FullName, Parameters[j].FullName, fm.Corr[i,j], false);
				}

				Simulator.Settings.Preset = savePreset;
			}
		}

		public void Build(TModel model, Simulator simulator)
		{
			Model = model;
			Settings = new FitSet();
			Simulator = simulator;
		}

		public void Output(FitAlgorithm algo, ref bool abort)
		{
			// With OutIter 3, subscribers are called at iterations 3, 6, 9 and so on.
			if ((OutputEventHandler != null) && (Settings.OutIter != 0) && ((algo.Iterations % Settings.OutIter) == 0))
				OutputEventHandler(algo, ref abort);
		}

		private void ValidateSimulatorSettings()
		{
			Simulator.Reset();

			double maxTime = 0.0;

			for (int i = 0; i < Observations.Length; i++)
			{
				if (Observations[i].Tobs > maxTime)
					maxTime = Observations[i].Tobs;
			}

			// For example, a last observation at 24 with Xend 20 gives an Xend of 26.4; an Xend
			// equal to the last time is extended too.
			if (Simulator.Settings.Xend <= maxTime)
				Simulator.Settings.Xend = maxTime * 1.1;
		}
	}
}
