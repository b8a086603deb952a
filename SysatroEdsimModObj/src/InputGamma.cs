/*
 * Feeds a dose into the model at a rate shaped like a gamma density, with shape N+1 and rate k.
 * The Mode option decides whether k or MAT is entered, and Final derives the other one from it.
 * PreStep rebuilds the rate Rinp from the initial amount D0 at the current simulation time.
 * EventRun then adds each dose's contribution, timed from Tnul. Gamma approximates n! by
 * Stirling's formula, so N need not be an integer.
 */
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.ModObj {
[DescriptionAttribute("Gamma distribution input class.")]
public class TGamma : TInputDist {
 
  [DescriptionAttribute("Operational mode.")]
  public TOptConstant Mode = new TOptConstant();

  [DescriptionAttribute("Fractional absorption rate.")]
  public TParameter k = new TParameter(TQuantity.FRate.DefUnit, 1, false);
 
  [DescriptionAttribute("Number of transit compartments.")]
  public TParameter N = new TParameter(TQuantity.None.DefUnit, 1, false);

  [DescriptionAttribute("Mean absorption time.")]
  public TParameter MAT = new TParameter(TQuantity.Time.DefUnit, 1, true);
 
  public TGamma()
  {
    Mode.AddOption(0, "Rate");
    Mode.AddOption(1, "Mean Absorption Time (MAT)");
  }

  public override void Final()
  {
    // Only the parameter picked by Mode stays editable. The other one is recomputed here.
    k.ReadOnly =  !(Mode.Value == 0);
    MAT.ReadOnly = !(Mode.Value == 1);
    // Mean of a gamma with shape N+1 and rate k is (N+1)/k. For example, N=1 and k=2 give MAT=1.
    if (!k.ReadOnly)
      MAT.Value = (N.Value + 1) / k.Value;
    else
    if (!MAT.ReadOnly)
      k.Value = (N.Value + 1) / MAT.Value;
    ConvertParameters(new TParameter[] {k, MAT});
  }

  public override void PreStep()
  {
    // Rinp is rebuilt from zero here because EventRun adds onto it with +=.
    Rinp = 0;
    if (D0.Value > 0) Rinp = Gamma(D0.Value, k.Value, N.Value, Sys.Tsim.Value);
  }

  public override void EventRun()
  {
    Rinp += Gamma(Dose.Value*F.Value, k.Value, N.Value, Sys.Tsim.Value - Tnul.Value);
  }
    
  /// <summary>
  /// Returns d*k*(k*t)^n*e^(-k*t)/n!, with n! approximated by Stirling's series including the
  /// 1/(12n) term.
  /// </summary>
  public virtual double Gamma(double d, double k, double n, double t)
  {
    if (n <= 20) //small number
    {
      double R1 = d*k*Math.Pow(k*t, n);
      double R2 = Math.Exp(-k*t);
      double R3 = Math.Sqrt(2*Math.PI)*Math.Pow(n, n + 0.5)*Math.Exp(-n)*(1 + (1/(12*n)));
      return R1 * R2 / R3;
      } 
    else //large number
    {
      // The same ratio is regrouped as (k*t*e/n)^n/sqrt(2*pi*n). Large n never has to be raised to
      // n+0.5 on its own, and the 1/(12n) correction is dropped.
      double R1 = d*k*Math.Pow(k*t*Math.Exp(1)/n, n);
      double R2 = Math.Exp(-k*t);
      double R3 = Math.Sqrt(2*Math.PI)*Math.Pow(n, 0.5);
      return R1 * R2 / R3;
    }  
  }
}

[NoInstance, DescriptionAttribute("Gamma distribution input class (alternative implementation).")]
public class TGammaA : TGamma {

  /// <summary>
  /// Up to n=20 this defers to the base formula. Above that it uses the regrouped Stirling form.
  /// </summary>
  public override double Gamma(double d, double k, double n, double t)
  {
    if (n <= 20)
      return base.Gamma(d, k, n, t); //use base class
    else //use large number implemenation
    {
      double R1 = d*k*Math.Pow(k*t*Math.Exp(1)/n, n);
      double R2 = Math.Exp(-k*t);
      double R3 = Math.Sqrt(2*Math.PI)*Math.Pow(n, 0.5);
      return R1 * R2 / R3;
    }  
  }
}

}
