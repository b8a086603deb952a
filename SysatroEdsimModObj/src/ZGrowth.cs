/*
 * Adds tumor growth to a target tumor size R using one of four selectable growth laws. Each law is
 * scaled by an inhibition term (1 − Ig) and a feedback factor Fg. Final sets which parameters are
 * editable for the chosen law and collects the model's non-interactant tumors. CalcNorm sums those
 * tumors into a total size W, which the unperturbed law uses to slow growth. CalcDiff adds the
 * chosen rate to R.Delta.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
	[Description("Tumor growth input.")]
	[Source(typeof(ZCytostatic), typeof(ZFeedback))]
	[Target(typeof(ZTumor))]
	public class ZGrowth : BInput
	{
		[Description("Tumor size in target compartment.")]
		public TDifVariable R = new TDifVariable("R", ExtLocation.Target, true);
		
		[Description("Total tumor size.")]
		public TVariable W = new TVariable(TQuantity.None.DefUnit, 0, true);

		[Description("Maximum tumor size.")]
		public TParameter Rss = new TParameter(TQuantity.None.DefUnit, 100, false);

		[Description("Tumor size associated with half maximal growth rate.")]
		public TParameter R50 = new TParameter(TQuantity.None.DefUnit, 50, false);

		[Description("Net growth first order rate constant.")]
		public TParameter kng = new TParameter(TQuantity.FRate.DefUnit, 0.1, false);

		[Description("Unpertubed growth first order rate constant.")]
		public TParameter kngo = new TParameter(TQuantity.FRate.DefUnit, 0.1, false);

		[Description("Growth first order rate constant K(g,max).")]
		public TParameter kg = new TParameter(TQuantity.FRate.DefUnit, 0.1, false);

		[Description("Death first order rate constant.")]
		public TParameter kd = new TParameter(TQuantity.FRate.DefUnit, 0.1, false);

		[Description("Unpertubed growth exponent.")]
		public TParameter psi = new TParameter(TQuantity.None.DefUnit, 20, false);

		[Description("Growth inhibition effect.")]
		public TVariable Ig = new TVariable(TQuantity.None.DefUnit, 0, true);

		[Description("Growth feedback effect.")]
		public TVariable Fg = new TVariable(TQuantity.None.DefUnit, 1, true);

		[Description("Growth model.")]
		public TOptConstant Growth = new TOptConstant(TQuantity.None.DefUnit, 0, false);

		/// <summary>
		/// Filled in Final and read by CalcNorm, so Final must run before CalcNorm.
		/// </summary>
		List<ZTumor> tumors;

		public ZGrowth()
		{
			Growth.AddOption(0, "Exponential growth");
			Growth.AddOption(1, "Logistic growth");
			Growth.AddOption(2, "Non-linear growth");
			Growth.AddOption(3, "Unpertubed growth");

			Rss.MinValue = 1;
		}

		/// <summary>
		/// Ig 0 and Fg 1 leave growth unchanged until they are altered.
		/// </summary>
		public override void Init()
		{
			Ig.Value = 0;
			Fg.Value = 1;
		}

		public override void Final()
		{
			// kng can be edited for the exponential, logistic and unperturbed laws. For the
			// non-linear law it is derived from kg and kd instead.
			kng.ReadOnly = Growth.Value != 0 && Growth.Value != 1 && Growth.Value != 3;
			Rss.ReadOnly = Growth.Value != 1;
			kg.ReadOnly = Growth.Value != 2;
			kd.ReadOnly = Growth.Value != 2;
			R50.ReadOnly = Growth.Value != 2;
			kngo.ReadOnly = Growth.Value != 3;
			psi.ReadOnly = Growth.Value != 3;

			tumors = Model.Objects.Values.Where(obj => obj is ZTumor && !obj.Interactant).Select(obj => obj as ZTumor).ToList();
		}

		/// <summary>
		/// Example: kg 0.3 and kd 0.1 give kng = 0.2.
		/// </summary>
		public override void PreSim()
		{
			if (Growth.Value == 2)
			{
				kng.Value = kg.Value - kd.Value;
			}
		}

		public override void CalcNorm()
		{
			W.Value = 0;
			foreach (ZTumor tumor in tumors)
			{
				W.Value += tumor.R.Value;
			}
		}

		/// <summary>
		/// With Ig = 1 every law adds nothing. A Growth value outside 0 to 3 also adds nothing.
		/// </summary>
		public override void CalcDiff()
		{
			switch ((int)Growth.Value)
			{
				case 0:
					{
						R.Delta = R.Delta + kng.Value * R.Value * (1 - Ig.Value) * Fg.Value;
						break;
					}
				// Example: kng 0.1, R 50 and Rss 100 give 0.1 × 50 × 0.5 = 2.5 before inhibition
				// and feedback.
				case 1:
					{
						R.Delta = R.Delta + kng.Value * R.Value * (1 - R.Value / Rss.Value) * (1 - Ig.Value) * Fg.Value;
						break;
					}
				// Example: kg 0.1, R 50, R50 50 and kd 0.1 give 0.05 − 5 = −4.95, so this law can
				// shrink the tumor.
				case 2:
					{
						R.Delta = R.Delta + (kg.Value * R.Value / (R50.Value + R.Value) - kd.Value * R.Value) * (1 - Ig.Value) * Fg.Value;
						break;
					}
				// When W·kng/kngo is much smaller than 1, rterm is about 1 and growth is
				// exponential at kng. When it is much larger, rterm is about W·kng/kngo and growth
				// tends to kngo·R/W. Because W totals all tumors, each tumor's growth is limited
				// by the combined size. A larger psi makes the switch between these regimes
				// sharper.
				case 3:
					{
						double lterm = Math.Pow(W.Value * kng.Value / (kngo.Value), psi.Value);
						double rterm = Math.Pow(1 + lterm, 1 / psi.Value);
						R.Delta = R.Delta + kng.Value * R.Value / rterm * (1 - Ig.Value) * Fg.Value;
						break;
					}
			}
		}
	}
}
