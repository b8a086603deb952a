/*
 * Models hemodiafiltration as amounts moving between a source compartment Ax, a filter compartment
 * Af, an effluent compartment A and an eliminated amount Ae. Final fills any empty labels and
 * aliases, then ties the sieving coefficient to the unbound fraction when FuMode is 1. CalcNorm
 * derives the transfer rate constants, the extraction ratio and the clearance from the flows and
 * concentrations. CalcDiff then applies them as first-order exchanges. With zero blood flow the
 * source is cut off, but the filter still drains into the effluent.
 */
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
	[Description("Hemodiafiltration.")]
	public class TCRRT : TCRRTBase
	{
		[Description("Volume of source compartment.")]
		public TVariable Cx = new TVariable("C", ExtLocation.Source, true);

		[Description("Use fu for Sc.")]
		public TOptConstant FuMode = new TOptConstant();

		[Description("Sieving coefficient.")]
		public TParameter Sc = new TParameter(TQuantity.None.StdUnit, 1, false);

		[Description("Extraction ratio.")]
		public TVariable Eec = new TVariable(TQuantity.None.DefUnit, 0, false);

		[Description("Fractional rate constant f → x.")]
		public TParameter kfx = new TParameter(TQuantity.FRate.DefUnit, 0.1, true);

		/// <summary>
		/// FuMode defaults to 1, so Sc follows fu unless the user changes it.
		/// </summary>
		public TCRRT()
		{
			FuMode.AddOption(0, "No");
			FuMode.AddOption(1, "Yes");
			FuMode.Value = 1;
			Quf.NoInt = true;
		}

		/// <summary>
		/// Each label and alias is set only when it is empty, so values the user has already
		/// entered are kept. CalcNorm runs at the end so derived values reflect the settings
		/// straight away.
		/// </summary>
		public override void Final()
		{
			if (string.IsNullOrEmpty(Qb.Label)) Qb.Label = "#Blood flow";
			if (string.IsNullOrEmpty(Qp.Label)) Qp.Label = "#Plasma flow (Qp = Qb * (1 - Hct))";
			if (string.IsNullOrEmpty(Qef.Label)) Qef.Label = "#Effluent flow (Qef = Quf + Qrep + Qd)";
			if (string.IsNullOrEmpty(Quf.Label)) Quf.Label = "Lab#Ultrafiltrate flow";
			if (string.IsNullOrEmpty(Qrep.Label)) Qrep.Label = "Lab#Replacement flow";
			if (string.IsNullOrEmpty(Qd.Label)) Qd.Label = "Lab#Dialysate flow";
			if (string.IsNullOrEmpty(Ht.Label)) Ht.Label = "Lab#Hematocrit";
			if (string.IsNullOrEmpty(C.Label)) C.Label = "Lab#Effluent concentration";
			if (string.IsNullOrEmpty(Cf.Label)) Cf.Label = "Lab#Filter concentration";

			if (string.IsNullOrEmpty(Qb.Alias)) Qb.Alias = "Qb";
			if (string.IsNullOrEmpty(Qp.Alias)) Qp.Alias = "Qp";
			if (string.IsNullOrEmpty(Qef.Alias)) Qef.Alias = "Qef";
			if (string.IsNullOrEmpty(Quf.Alias)) Quf.Alias = "Quf";
			if (string.IsNullOrEmpty(Qrep.Alias)) Qrep.Alias = "Qrep";
			if (string.IsNullOrEmpty(Qd.Alias)) Qd.Alias = "Qd";
			if (string.IsNullOrEmpty(Ht.Alias)) Ht.Alias = "Hct";
			if (string.IsNullOrEmpty(C.Alias)) C.Alias = "Ceff";
			if (string.IsNullOrEmpty(Cf.Alias)) Cf.Alias = "Cfil";
			if (string.IsNullOrEmpty(Vf.Alias)) Vf.Alias = "Vfil";
			if (string.IsNullOrEmpty(V.Alias)) V.Alias = "Veff";

			Sc.ReadOnly = FuMode.Value == 1;
			if (FuMode.Value == 1)
			{
				Sc.PopValue = fux.PopValue;
			}

			CalcNorm();
		}

		/// <summary>
		/// The base calculation runs first, before the flows are used here. kfe is set before the
		/// zero-blood-flow check, so the filter keeps draining to the effluent even without flow.
		/// Example: Qef 2, Vf 0.5 and Sc 0.5 give kfe = 2.
		/// </summary>
		public override void CalcNorm()
		{
			base.CalcNorm();

			if (FuMode.Value == 1)
			{
				Sc.Value = fux.Value;
			}

			kfe.Value = Qef.Value / Vf.Value * Sc.Value;

			if (Qb.Value == 0)
			{
				kxf.Value = 0;
				kfx.Value = 0;
				CL.Value = 0;
				Eec.Value = 0;
				return;
			}

			kxf.Value = Qp.Value / Vtx.Value;
			kfx.Value = (Qp.Value - Quf.Value) / Vf.Value;

			// A zero Cx would divide by zero. A zero Cf also gives zero here rather than CL = Qp.
			// Example: Cx 10, Cf 6, Qp 5 and Quf 1 give Eec 0.4 and CL = 5 − 0.6 × 4 = 2.6.
			if (Cx.Value == 0 || Cf.Value == 0)
			{
				Eec.Value = 0;
				CL.Value = 0;
			}
			else
			{
				Eec.Value = (Cx.Value - Cf.Value) / Cx.Value;
				CL.Value = Qp.Value - (Cf.Value / Cx.Value) * (Qp.Value - Quf.Value);
			}
		}

		/// <summary>
		/// The filter loses to the source at kfx and to the effluent at kfe, and gains from the
		/// source at kxf. The effluent loses at k into Ae.
		/// </summary>
		public override void CalcDiff()
		{
			if (Qb.Value > 0)
			{
				Ax.Delta = Ax.Delta + kfx.Value * Af.Value - kxf.Value * Ax.Value;
				A.Delta = A.Delta + kfe.Value * Af.Value - k.Value * A.Value;
				Af.Delta = Af.Delta + kxf.Value * Ax.Value - (kfx.Value + kfe.Value) * Af.Value;
				Ae.Delta = Ae.Delta + k.Value * A.Value;
			}
			else
			{
				Ax.Delta = Ax.Delta + 0;
				A.Delta = A.Delta + kfe.Value * Af.Value - k.Value * A.Value;
				Af.Delta = Af.Delta - kfe.Value * Af.Value;
				Ae.Delta = Ae.Delta + k.Value * A.Value;
			}
		}
	}
}
