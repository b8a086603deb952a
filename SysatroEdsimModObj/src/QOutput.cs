/*
 * Applies a first-order offset to a generic response, with no target receiving what is removed.
 * The offset is set either as a rate constant Kout or as a clearance CLout. Final decides which of
 * the two the user may edit. CalcNorm derives the other one through the source volume, and
 * CalcDiff subtracts Kout·Kmod·E from the response.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
	[Description("Output class for defining the offset of a generic response.")]
	[Source(typeof(QResponse))]
	[Target(null)]
	[MaxInOut(1, 0)]
	internal class QOutput : BOutput
	{
		[Description("Response in source compartment.")]
		public TDifVariable Ex = new TDifVariable("E", ExtLocation.Source, true);

		[Description("Volume of source compartment.")]
		public TSymbol Vx = new TSymbol("V", ExtLocation.Source, true);

		[Description("First order response offset rate.")]
		public TParameter Kout = new TParameter(TQuantity.FRate.DefUnit, 1, false);

		[Description("Offset cearance.")]
		public TParameter CLout = new TParameter(new TUnit(TQuantity.Flow.DefUnit), 1, true);

		[Description("Operational mode.")]
		public TOptConstant Mode = new TOptConstant();

		[Description("External Kout-modulator.")]
		public TParameter Kmod = new TParameter(TQuantity.None.DefUnit, 1, false);

		public QOutput()
		{
			Mode.AddOption(0, "Rate");
			Mode.AddOption(1, "Clearance");

			Kmod.Unit.IsFixed = true;
		}

		public override void Connect()
		{
			CopySubstance(Ex.Object, this);
		}

		/// <summary>
		/// Kmod is reset to 1 so it does not scale the offset unless something sets it later.
		/// Clearance mode is offered only when the response is an amount and its source's Mode is
		/// not 3. Otherwise Mode is hidden and forced to rate (0).
		/// </summary>
		public override void Final()
		{
			Kmod.Value = 1;

			bool isAmount = Ex != null && Ex.Quantity == TQuantity.Amount;
			bool isFixObs = Ex != null && ((Ex.Object as QResponse).Mode).Value == 3;

			CLout.Hidden = Mode.Hidden = isFixObs || !isAmount;
			if (isFixObs || !isAmount)
			{
				Mode.Value = 0;
			}
			Kout.ReadOnly = Mode.Value != 0 || isFixObs;
			CLout.ReadOnly = Mode.Value != 1 || isFixObs;

			ConvertParameters(Kout, CLout);
		}

		/// <summary>
		/// In rate mode, Kout 0.2, Kmod 1 and V 5 give CLout = 1. In clearance mode the same
		/// numbers run backwards, so CLout 1 gives Kout = 1 / 1 / 5 = 0.2. Kmod and V must be
		/// nonzero.
		/// </summary>
		public override void CalcNorm()
		{
			if (Mode.Value == 0)
			{
				CLout.Value = Kout.Value * Kmod.Value * Vx.Value;
			}
			else
			{
				Kout.Value = CLout.Value / Kmod.Value / Vx.Value;
			}
		}

		public override void CalcDiff()
		{
			Ex.Delta = Ex.Delta - Kout.Value * Kmod.Value * Ex.Value;
		}
	}
}
