/*
 * Computes, for each observed variable, assay standard deviations, finite-difference derivatives
 * with respect to fitted parameters, or confidence bands. The constructor picks observed non-BTool
 * variables and fitted parameters, both sorted by full name, and sizes the arrays from a predicted
 * output count. Analyze runs in Standard mode, hooks Output to collect values, and dispatches on
 * the saved mode. UpdateModel then copies the results at the current output index into each
 * variable's AuxVars.
 */
using System;
using System.Linq;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.ModSim {

	/// <summary>
	/// Simulator sensitivity analysis.
	/// </summary>
	public class Sensitivity {

		readonly Simulator simulator;
		readonly TModel model;
		readonly SimMode mode;

		readonly TVariable[] variables;
		readonly TParameter[] parameters;

		/// <summary>
		/// When Ipar is -1, Output writes reference values to Y and counts Ndat. Otherwise it
		/// writes the perturbed run for parameter Ipar into dY.
		/// </summary>
		int Ipar; // Parameter (0..Npar-1) or error (-1)
		readonly int Nvar; // Size of Variables array.
		readonly int Npar; // Size of Parameters array.
		readonly int Nbay; // No. of Bayesian parameters.

		readonly int Nobs; // Observation count.
		readonly long Nest; // Estimated output count.
		long Ndat; // Actual output count.

		/// <summary>
		/// At first dY holds raw perturbed outputs, and PartialDerivatives overwrites it in place
		/// with derivative quotients.
		/// </summary>
		readonly double[,,] dY; // Variables x Parameters x Time
		readonly double[,] Y; // Variables x Parameters
		readonly double[,] Ylo; // Variables x Parameters
		readonly double[,] Yup; // Variables x Parameters

		public Sensitivity(Simulator simulator) {
			this.simulator = simulator;
			model = simulator.Model;
			mode = simulator.Mode;

			variables = model.Variables.Values.Where(v => v.Observed && !(v.Object is BTool)).
				OrderBy(v => v.FullName).ToArray();

			parameters = model.Parameters.Values.Where(p => p.Fitted).OrderBy(p => p.FullName).ToArray();
			Nobs = model.Observations.Count;

			Nvar = variables.Length;
			Npar = parameters.Length;
			Nbay = parameters.Where(p => p.Bayes).Count();

			Nest = PredictOutputCount();
			Ndat = 0;

			// The last dimension is Nest, so every output index Output receives must stay below
			// PredictOutputCount's estimate.
			Y = new double[Nvar, Nest];
			dY = new double[Nvar, Npar, Nest];
			Ylo = new double[Nvar, Nest];
			Yup = new double[Nvar, Nest];
		}

		public void Analyze() {
			// The mode and events are restored in finally, even if a run throws.
			simulator.Mode = SimMode.Standard;
			simulator.ClearEvents(true);
			simulator.OutputEvent += Output;
			try {
				switch (mode) {
					case SimMode.Deviation: CalcSdev(); break;
					case SimMode.Derivative: CalcSens(); break;
					case SimMode.Confidence: CalcConf(); break;
				}
			}
			finally {
				simulator.Mode = mode;
				simulator.RestoreEvents(true);
			}
		}

		public static void ResetModel(TModel model) {
			// Remove analysis variables from auxiliary lists (doesn't remove the lists themselves).
			foreach (TVariable variable in model.Variables.Values) variable.AuxVars.Clear();
		}

		public void UpdateModel() {
			// AuxVars[j] lines up with dY[i, j] because CalcSens adds one auxiliary variable per
			// parameter, in parameter order.
			long index = simulator.State.OutIndex;

			for (int i = 0; i < Nvar; i++) {
				switch (mode) {
					case SimMode.Deviation: {
						// This computes the value from the variable's live Value, not from stored
						// arrays.
						variables[i].AuxVars[0].Value = AssaySD(variables[i]);
						break;
					}
					case SimMode.Derivative: {
						for (int j = 0; j < Npar; j++) variables[i].AuxVars[j].Value = dY[i, j, index];
						break;
					}
					case SimMode.Confidence: {
						// Index 0 is the lower bound and index 1 the upper, matching the order in
						// which CalcConf adds them.
						variables[i].AuxVars[0].Value = Ylo[i, index];
						variables[i].AuxVars[1].Value = Yup[i, index];
						break;
					}
				}
			}
		}

		void CalcSdev() {
			for (int i = 0; i < Nvar; i++) {
				variables[i].AuxVars.Clear();

				TVariable v = new TVariable();
				v.Name = variables[i].Name + "_sd";
				v.Object = variables[i].Object;
				v.Observed = variables[i].Observed;
				v.Hidden = variables[i].Hidden;
				v.Unit = new TUnit(variables[i].Unit);
				v.Line = 1;
				v.Tag = null;

				variables[i].AuxVars.Add(v);
			}
		}

		void CalcConf() {
			for (int i = 0; i < Nvar; i++) {
				variables[i].AuxVars.Clear(); // Should be guaranteed clean at this point

				TVariable v0 = new TVariable(), v1 = new TVariable();
				v0.Name = variables[i].Name + "_lo"; v1.Name = variables[i].Name + "_up";
				v0.Object = variables[i].Object; v1.Object = variables[i].Object;
				v0.Observed = variables[i].Observed; v1.Observed = variables[i].Observed;
				v0.Hidden = variables[i].Hidden; v1.Hidden = variables[i].Hidden;
				v0.Unit = new TUnit(variables[i].Unit); v1.Unit = new TUnit(variables[i].Unit);
				v0.Line = 1; v1.Line = 1;
				v0.Tag = null; v1.Tag = null;

				variables[i].AuxVars.Add(v0); variables[i].AuxVars.Add(v1);
			}
			PartialDerivatives();
			ConfidenceInterval();
		}

		void CalcSens() {
			for (int i = 0; i < Nvar; i++) {
				variables[i].AuxVars.Clear(); // Should be guaranteed clean at this point.

				for (int j = 0; j < Npar; j++) {
					TObject o = new TObject();
					string name = string.Format("∆({0})/∆({1})", variables[i].FullName, parameters[j].FullName);
					string uname = string.Format("{0}/({1})", variables[i].Unit.Name, parameters[j].Unit.Name);

					// Example: a variable factor of 1e-3 and a parameter factor of 1 give 1e-3.
					// The result is multiplied by the molar weight when the variable is molar and
					// divided by it when the parameter is molar.
					double factor = variables[i].Unit.Factor / parameters[j].Unit.Factor;
					if (variables[i].Unit.IsMolar) factor *= variables[i].Object.Substance.MolWeight;
					if (parameters[j].Unit.IsMolar) factor /= parameters[j].Object.Substance.MolWeight;
					TUnit unit = new TUnit(TQuantity.None, uname, factor);

					TVariable v = new TVariable();
					v.Name = name;
					v.Object = o;
					v.Observed = variables[i].Observed;
					v.Hidden = variables[i].Hidden;
					v.Unit = unit;
					v.Line = 1;
					v.Tag = true;

					variables[i].AuxVars.Add(v);
				}
			}
			PartialDerivatives();
		}

		void PartialDerivatives() {
			// The reference run must come first so that Y and Ndat are filled. Each later run
			// raises one parameter by a relative 1e-4.
			Ipar = -1; // First run for reference.
			simulator.Run(SimMode.Standard, false);

			const double diff = 1e-4;
			for (int i = 0; i < Npar; i++) {
				Ipar = i; // Other runs for derivatives..
				double p0 = parameters[i].UnitValue;
				parameters[i].UnitValue *= 1 + diff;
				simulator.Run(SimMode.Standard, false);
				// Restoring the value keeps only one parameter changed in each run.
				parameters[i].UnitValue = p0;
			}

			// Finishing off...
			for (int i = 0; i < Ndat; i++) {
				for (int j = 0; j < Nvar; j++) {
					for (int k = 0; k < Npar; k++) {
						// This is a forward difference. Example: p=2, Y=10, perturbed 10.001 gives
						// dp=2e-4 and a derivative of 5. If p is zero, dp is zero and the cell
						// keeps the raw output.
						double dy = dY[j, k, i] - Y[j, i];
						double dp = diff * parameters[k].UnitValue;
						if (dp != 0) dY[j, k, i] = dy / dp;
					}
				}
			}
		}

		void ConfidenceInterval() {
			double[] dP = new double[Npar];
			double[,] Corr = new double[Npar, Npar];
			double[,] Sig = new double[Npar, Npar];

			int dof;
			if (model.Bayes) {
				// Example: Nobs=20, Npar=3, Nbay=1 gives 18, while the non-Bayesian case gives 17.
				// If every parameter is Bayesian, dof is 0.
				dof = Math.Max(Nobs - Npar + Nbay, 1);
				if (Npar == Nbay) dof = 0;
			}
			else {
				dof = Math.Max(Nobs - Npar, 1);
			}
			double T = Distributions.TableT(dof);

			for (int i = 0; i < Npar; i++) {
				dP[i] = parameters[i].UnitSdev;
				Corr[i, i] = 1;
			}
			for (int i = 0; i < Npar - 1; i++) {
				for (int j = i + 1; j < Npar; j++) {
					string name0 = parameters[i].FullName;
					string name1 = parameters[j].FullName;
					Corr[i, j] = model.GetCorrelation(name0, name1, false);
					Corr[j, i] = Corr[i, j];
				}
			}

			for (int i = 0; i < Npar; i++) {
				// Covariance is the correlation scaled by both standard deviations.
				for (int j = 0; j < Npar; j++) Sig[i, j] = Corr[i, j] * dP[i] * dP[j];
			}

			for (int i = 0; i < Ndat; i++) {
				for (int j = 0; j < Nvar; j++) {
					double var = 0;
					for (int k = 0; k < Npar; k++) {
						// The variance is Jacobian × covariance × Jacobian for variable j at
						// output i. The half-width is T·sqrt(var).
						for (int l = 0; l < Npar; l++) var += Sig[k, l] * dY[j, k, i] * dY[j, l, i];
					}

					double dy = 0;
					if (var > 0) dy = T * Math.Sqrt(var);

					if (!variables[j].LogDist) {
						Ylo[j, i] = Y[j, i] - dy;
						Yup[j, i] = Y[j, i] + dy;
					}
					else {
						// This applies a relative half-width on a log scale. Example: Y=10, dy=1
						// gives about 9.05 and 11.05. A finite log needs Y>0.
						Ylo[j, i] = Math.Exp(Math.Log(Y[j, i]) - dy/Y[j, i]);
						Yup[j, i] = Math.Exp(Math.Log(Y[j, i]) + dy/Y[j, i]);
					}
				}
			}
		}

		double AssaySD(TVariable v) {
			// The result is the cubic Sd0 + Sd1·v + Sd2·v² + Sd3·v³ in the current value.
			double sd = v.Sd0;
			sd += v.Sd1 * v.Value;
			sd += v.Sd2 * v.Value * v.Value;
			sd += v.Sd3 * v.Value * v.Value * v.Value;
			return sd;
		}

		void Output(long index, OutType outType, ref bool abort) {
			if (Ipar < 0) {
				for (int i = 0; i < Nvar; i++) Y[i, index] = variables[i].Value;
				// Only reference outputs are counted, and this count bounds the later loops.
				Ndat++;
			}
			else {
				for (int i = 0; i < Nvar; i++) dY[i, Ipar, index] = variables[i].Value;
			}
		}

		/// <summary>
		/// Example: Xres=1000, 2 events, 3 differential variables and 5 observations give
		/// 1000+1+8+6+5+10 = 1030.
		/// </summary>
		long PredictOutputCount() {
			int ne = model.Events.Count;
			int nw = model.Observations.Count;
			int nr = model.DifVariables.Count;
			int nx = simulator.Settings.Xres;
			// Assuming max. 4 output modes, start and end output plus padding.
			long n = nx + 1 + 4 * ne + nr * ne + nw + 10;
			return n;
		}

	}
}
