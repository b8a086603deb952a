/*
 * Models removal of a substance from a tissue compartment at a rate set by clearance, unbound
 * fraction, concentration and partition coefficient. CalcNorm computes the rate, and CalcDiff
 * moves that same amount from the source amount Ax into the eliminated amount Ae.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
	[Description("Elimination from a tissue compartment.")]
	[Source(typeof(ITissue))]
	[Target(typeof(IMonitor))]
	public class PElimination : BOutput, IOutput, IInput, IRate
	{
		[Description("Amount in Source compartment.")]
		public TDifVariable Ax = new TDifVariable("A", ExtLocation.Source, true);

		[Description("Concentration in source tissue compartment.")]
		public TVariable Cx = new TVariable("C", ExtLocation.Source, true);

		public TParameter Kpx = new TParameter("Kp", ExtLocation.Source, true);

		[Description("Fraction unbound.")]
		public TParameter fux = new TParameter("fu", ExtLocation.Source, true);

		[Description("Intrinsic clearance.")]
		public TParameter CL = new TParameter(new TUnit(TQuantity.Flow.DefUnit), 1, false);

		[Description("Amount eliminated.")]
		public TDifVariable Ae = new TDifVariable(TQuantity.Amount.DefUnit, 0, false);

		[Description("Transport rate.")]
		public TVariable R = new TVariable(TQuantity.Rate.DefUnit, 0, true);

		public override void Connect()
		{
			CopySubstance(Ax.Object, this);
		}

		/// <summary>
		/// Example: CL 1, fu 0.5, C 4 and Kp 2 give R = 1 × 0.5 × 4 / 2 = 1. Kp must be nonzero.
		/// </summary>
		public override void CalcNorm()
		{
			R.Value = CL.Value * fux.Value * Cx.Value / Kpx.Value;
		}

		/// <summary>
		/// Uses the R computed in CalcNorm. The loss from Ax equals the gain in Ae, so the total
		/// amount is conserved.
		/// </summary>
		public override void CalcDiff()
		{
			Ax.Delta = Ax.Delta - R.Value;
			Ae.Delta = Ae.Delta + R.Value;
		}

		/// <summary>
		/// Returns the same rate whichever object is asked for.
		/// </summary>
		public override double Rate(TObject obj)
		{
			return R.Value;
		}
	}
}
