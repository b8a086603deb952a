/*
 * Removes substance at a first-order rate: R = CL × Cx, e.g. 0.1 × 20 = 2.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
	[Description("Generic clearance output class (1st-order).")]
	public class TClearance : TOutput
	{
		[Description("Total or free Concentration in Source compartment.")]
		public TVariable Cx = new TVariable("Cu", ExtLocation.Source, false);

		[Description("Clearance.")]
		public TParameter CL = new TParameter(new TUnit(TQuantity.Flow.DefUnit), 0.1, false);

		public override void CalcNorm()
		{
			R.Value = CL.Value * Cx.Value;
		}
	}
}
