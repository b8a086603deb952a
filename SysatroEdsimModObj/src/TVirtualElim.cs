/*
 * Models first-order elimination from the source compartment: Mode picks whether the rate constant
 * or the half-life is entered, the other is derived through ln2, and each derivative step
 * subtracts k times the concentration.
 */
using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj {
[	Description("Output class for elimination from a virtual compartment."),
	Target(null),
	Source(typeof(TVirtual))
]
public class TVirtualElim : BOutput {

	[Description("Operational mode.")]
	public TOptConstant Mode = new TOptConstant();
	[Description("Concentration in Source compartment.")]
	public TDifVariable Cx = new TDifVariable("C", ExtLocation.Source);
	[Description("Elimination rate constant.")]
	public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 1);
	[Description("Half-Life.")]
	public TParameter th = new TParameter(TQuantity.Time.DefUnit, ln2/0.1, true);

	public TVirtualElim() {
//--- Elimination:
		Mode.AddOption(0, "Rate");
		Mode.AddOption(1, "Half-Life");
	}

	public override void Final() {
		// Only the parameter chosen by Mode stays editable; any other Mode value leaves both
		// read-only, so CalcNorm derives neither.
		k.ReadOnly  = !(Mode.Value == 0);
		th.ReadOnly = !(Mode.Value == 1);
		ConvertParameters(k, th);
	}

	public override void CalcNorm() {
		// For example k = 0.1 gives th = ln2/0.1, about 6.93.
		if (!k.ReadOnly)
			th.Value = ln2 / k.Value;
		else if (!th.ReadOnly)
			k.Value  = ln2 / th.Value;
	}

	public override void CalcDiff() {
		Cx.Delta += -k.Value * Cx.Value;
	}
}
}
