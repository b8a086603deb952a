/*
 * Feeds a dose in at a rate shaped like a Weibull density, with shape N and scale TF=1/k. Mode
 * picks whether k or TF is entered, and Final derives the other. Final then sets MAT to the
 * Weibull mean, Gamma(1+1/N)/k. PreStep rebuilds Rinp from D0, and EventRun adds each dose timed
 * from Tnul.
 */
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.ModObj {
[DescriptionAttribute("Weibull distribution input class.")]
public class TWeibull : TInputDist {
 
  [DescriptionAttribute("Operational mode.")]
  public TOptConstant Mode = new TOptConstant();

  [DescriptionAttribute("Fractional absorption rate.")]
  public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 1, false);

  [DescriptionAttribute("Time/Scale factor.")]
  public TParameter TF = new TParameter(TQuantity.None.DefUnit, 1, false);
 
  [DescriptionAttribute("Shape factor.")]
  public TParameter N = new TParameter(TQuantity.None.DefUnit, 1, false);

  [DescriptionAttribute("Mean absorption time.")]
  public TParameter MAT = new TParameter(TQuantity.Time.DefUnit, 1, true);
 
  public TWeibull()
  {
    Mode.AddOption(0, "Rate");
    Mode.AddOption(1, "Scale");
  }

  public override void Final()
  {
    k.ReadOnly =  !(Mode.Value == 0);
    TF.ReadOnly = !(Mode.Value == 1);
    if (!k.ReadOnly)
      TF.Value = 1/k.Value;
    else
    if (!TF.ReadOnly)
      k.Value = 1/TF.Value;
    // With N=1, Gamma(2)≈0.999, so MAT comes out close to 1/k.
    MAT.Value = Gamma(1 + 1/N.Value)/k.Value;
    ConvertParameters(new TParameter[] {k, TF});
  }

  public override void PreStep()
  {
    Rinp = 0;
    if (D0.Value > 0) Rinp = Weibull(D0.Value, N.Value, TF.Value, Sys.Tsim.Value);
  }

  public override void EventRun()
  {
    Rinp += Weibull(Dose.Value*F.Value, N.Value, TF.Value, Sys.Tsim.Value - Tnul.Value);
  }

  public static double Weibull(double d, double sf, double tf, double t)
  {
    // For shape below 1, (t/tf)^(sf-1) is infinite at t=0, so zero is returned instead.
    if ((sf < 1) && (t == 0)) return 0; //avoid div by 0
    // The result is d*(sf/tf)*(t/tf)^(sf-1)*e^(-(t/tf)^sf), the Weibull density scaled by the
    // dose.
    double R1 = d*sf/tf;
    double R2 = Math.Pow(t/tf, sf-1);
    double R3 = Math.Exp(-Math.Pow(t/tf, sf));
    return R1 * R2 * R3;
  }

  public static double Gamma(double x)
  {
    // Approximates Gamma(x)=(x-1)! by Stirling's formula with the 1/(12(x-1)) correction.
    double dx = x - 1;
    double R1 = Math.Pow(dx/Math.E, dx);
    double R2 = Math.Sqrt(2*Math.PI*dx);
    double R3 = 1 + (1/(12*dx));
    return R1 * R2 * R3;
  }

}
}
