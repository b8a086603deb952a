namespace Sysatro.Edsim.ModObj {
	using System;
	using System.Linq;
	using ModLib;
	using Edsim.PolExp;

	///-------------------------------------------------------------------------
	/// <summary>Tool class representing a poly exponential model summary (like 'Patient Box').</summary>
	///-------------------------------------------------------------------------
	[Target()]
	[Description("Tool class representing a poly exponential model summary (like 'Patient Box').")]
	[ModLib.Source()]
	public class TPolyMon : BTool {
		///<summary>Automatic initialization of the polyexponential model.</summary>
		[Description("Automatic initialization of the polyexponential model.")]
		public TOptConstant AutoInit = new TOptConstant(TQuantity.None.DefUnit, 1, false);

		///<summary>Volume of distribution of the central compartment.</summary>
		[Description("Volume of distribution of the central compartment.")]
		public TParameter V1 = new TParameter(TQuantity.Volume.DefUnit, 1, false);

		///<summary>Fraction excreted unchanged.</summary>
		[Description("Fraction excreted unchanged.")]
		public TParameter fe = new TParameter(TQuantity.Fraction.DefUnit, 0, true);

		///<summary>Total body clearance.</summary>
		[Description("Total body clearance.")]
		public TParameter CL = new TParameter(TQuantity.Flow.DefUnit, 0, true);

		///<summary>Volume of distribution at terminal phase.</summary>
		[Description("Volume of distribution at terminal phase.")]
		public TParameter Vb = new TParameter(TQuantity.Volume.DefUnit, 0, true);

		///<summary>Volume of distribution at steady state.</summary>
		[Description("Volume of distribution at steady state.")]
		public TParameter Vss = new TParameter(TQuantity.Volume.DefUnit, 0, true);

		///<summary>Half-life phase i.</summary>
		[Description("Half-life phase i.")]
		public TParameter[] Thalf = new TParameter[4];

		///<summary>Calculation status.</summary>
		[Description("Calculation status.")]
		public TOptConstant Status = new TOptConstant(TQuantity.None.DefUnit, 0, true);

		///<summary>Number of compartments.</summary>
		[Description("Number of compartments.")]
		public TConstant Ncomp = new TConstant(TQuantity.None.DefUnit, 1, true);

		/// <summary>Constructor</summary>
		public TPolyMon() {
			// The array elements start out null, so each of the four half-life parameters must be
			// created before use.
			for (var i = 0; i < 4; ++i)
				Thalf[i] = new TParameter(TQuantity.Time.DefUnit, 0, true);

			AutoInit.AddOption(0, "No");
			AutoInit.AddOption(1, "Yes");
			Status.AddOption(0, "OK: Independent mode.");
			Status.AddOption(1, "OK: Supported Edsim++ model.");
			Status.AddOption(2, "ERR: Unsupported Edsim++ model.");
			fe.MaxValue = 1.0;
		}

		///<summary>Computes the summary parameters.</summary>
		override public void Final() {
			// Takes the first compartment whose name ends in "1" as the central one, so "11" or
			// "21" would match too if listed earlier.
			var Comp1 = Model.Objects.Values.FirstOrDefault(obj => obj.TypeOf(typeof(TCompartment)) && obj.Name.EndsWith("1")) as TCompartment;
			// Copy substance properties (prop. names must match between both)
			if (Comp1 != null)
				CopySubstance(Comp1, this);
			// Sets independent mode only for read
			AutoInit.ReadOnly = true;
			// V1 is an output here, filled from the polyexponential model.
			V1.ReadOnly = true;
			// Initializes and evaluates the model
			AutoInit.Value = 1;
			// A null result marks the model as unsupported, and then none of the summary
			// parameters below are updated.
			var pe = PolCnv.MakePolyExp(Model);
			if (pe != null) {
				Status.Value = 1;
				Ncomp.Value = pe.Nc;
				CL.Value = pe.CL;
				V1.Value = pe.V1;
				Vb.Value = pe.Vb;
				Vss.Value = pe.Vss;
				// Share of the total elimination rate constant that goes through the kelr route,
				// e.g. kelr 0.3 and k 0.5 give 0.6; MaxValue set in the constructor caps it at 1.
				fe.Value = pe.kelr / pe.k;
				// Only the first Nc slots are written, so Nc must not exceed the four allocated
				// half-lives; the remaining slots keep their previous values.
				for (var i = 0; i < pe.Nc; ++i) Thalf[i].Value = pe.Thalf(i + 1);
			} else
				Status.Value = 2;
		}
	}
}
