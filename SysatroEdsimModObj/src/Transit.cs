using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
  /// <summary>
  /// Chain of N transit compartments S[0..N-1] that delays a signal, each passing it on with rate
  /// ktr; the delay is given as transit time ttr = 1/ktr, rate ktr or mean transit time MTT = N/ktr.
  /// </summary>
  public class Transit
  {
    const int Nmax = 20;
    TOptConstant ncomp, dparm;
    TParameter ttr, ktr, mtt;
    TDifVariable[] s;

    public int N { get; private set; }

    public Transit(TOptConstant ncomp, TOptConstant dparm, TParameter ttr, TParameter ktr, TParameter mtt, TDifVariable[] s)
    {
      this.ncomp = ncomp; this.dparm = dparm;
      this.ttr = ttr; this.ktr = ktr; this.mtt = mtt;
      this.s = s;
      for (int i = 0; i < Nmax; i++)
      {
        s[i] = new TDifVariable(TQuantity.None.DefUnit, 0, false);
        ncomp.AddOption(i, (i + 1).ToString());
      }
      dparm.AddOption(0, "Transit time (ttr)");
      dparm.AddOption(1, "Transit rate constant (ktr)");
      dparm.AddOption(2, "Mean transit time (MTT)");
      N = 1;
    }

    public void Connect()
    {
      N = Math.Min(Math.Max(0, (int)ncomp.Value), Nmax - 1) + 1;
    }

    public void Final()
    {
      ttr.ReadOnly = dparm.Value != 0;
      ktr.ReadOnly = dparm.Value != 1;
      mtt.ReadOnly = dparm.Value != 2;
      Convert();
    }

    /// <summary>
    /// Derives the two read-only delay parameters from the editable one.
    /// </summary>
    void Convert()
    {
      if (dparm.Value == 0) ktr.Value = 1 / ttr.Value;
      else if (dparm.Value == 2) ktr.Value = N / mtt.Value;
      ttr.Value = 1 / ktr.Value;
      mtt.Value = N / ktr.Value;
    }

    public void CalcDiff(double input)
    {
      Convert();
      s[0].Delta += ktr.Value * (input - s[0].Value);
      for (int i = 1; i < N; i++)
        s[i].Delta += ktr.Value * (s[i - 1].Value - s[i].Value);
    }
  }
}
