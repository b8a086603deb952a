/*
 * Models extravascular absorption in which bioavailability rises with dose and the absorption rate
 * rises with time since dosing. At each dose event, F is set from the dose by a saturating
 * Fmax·D/(D50+D) curve. During the run, k follows a Hill-type curve in elapsed time with steepness
 * j. Both results are copied into variables.
 */
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PolExp;
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.ModObj {
  [Description("EV absorption input class (dose and time dependent).")]
  public class QAbsDT: TAbsorption {
    [Description("Maximal fractional absorption rate.")]
    public TParameter kmax = new TParameter(TQuantity.FRate.DefUnit, 1.0, false);
    [Description("Maximal bioavailability.")]
    public TParameter Fmax = new TParameter(TQuantity.Fraction.DefUnit, 1.0, false);
    [Description("Dose at which bioavailability F is 50% Fmax.")]
    public TParameter D50 = new TParameter(TQuantity.Amount.DefUnit, 0.0, false);
    [Description("Time at which absorption rate k is 50% kmax.")]
    public TParameter T50 = new TParameter(TQuantity.Time.DefUnit, 0.0, false);
    [Description("Shape steepness of k.")]
    public TParameter j = new TParameter(TQuantity.None.DefUnit, 1.0, false);

    [Description("Variable fractional absorption rate.")]
    public TVariable kvar = new TVariable(TQuantity.FRate.DefUnit, 1.0, true);
    [Description("Maximal bioavailability.")]
    public TVariable Fvar = new TVariable(TQuantity.Fraction.DefUnit, 1.0, true);

    /// <summary>
    /// k and F are computed here, so they are made read-only, and so is Mode.
    /// </summary>
    public QAbsDT() {
      k.ReadOnly      = true;
      F.ReadOnly      = true;
      Mode.ReadOnly   = true;
    }

    public override void Final() { }

    public override void Reset() { evtVis.Reset(); }

    public override void EventOn() {
      double D  = Dose.Value;
      double d  = D50.Value + D;
      // When D50 plus the dose is zero, F falls back to Fmax instead of dividing by zero. For
      // example, D50 10 and dose 10 give F = Fmax/2.
      if(d==0) F.Value = Fmax.Value;
      else     F.Value = Fmax.Value * D / d;
      Fvar.Value = F.Value;
      base.EventOn();
    }

    public override void EventRun() {
      // This is the time elapsed past Tnul plus t0, raised to j. With T50 zero, k equals kmax at
      // every nonzero time.
      double T = Math.Pow(Sys.Tsim.Value-Tnul.Value-t0.Value, j.Value);
      double t = Math.Pow(T50.Value, j.Value) + T;
      if(t==0) k.Value = kmax.Value;
      else     k.Value = kmax.Value * T / t;
      kvar.Value = k.Value;
    }
  }
}
