/*
 * Simulates testosterone concentration E under a GnRH agonist concentration C through receptor
 * occupancy and receptor down-regulation. The model has two differential states, E and the
 * receptor total RT. PreSim sets both states to their baselines and derives kST so that E starts
 * at steady state. CalcNorm computes the occupancy fraction FRAC, the activated receptors RAC and
 * the down-regulation factor DR from C and RT. CalcDiff then uses these values for the rates of
 * change, so CalcNorm has to run before CalcDiff.
 */
using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
  [Description("GnRH dependent testosterone class.")]
  [Source(typeof(IConcentration), typeof(ICovariate), typeof(IMonitor))]
  [Target(typeof(IMonitor), typeof(ICovariate))]
  public class XTestosterone : BEffect, IMonitor, ICovariate
  {
    [Description("Concentration of GnRH in attached compartment.")]
    public TVariable C = new TVariable("Cu", ExtLocation.Source);
    [Description("Testosterone concentration (the effect).")]
    public TDifVariable E = new TDifVariable(TQuantity.Conc.Units["ng/mL"], 0, false);
    [Description("Testosterone baseline concentration.")]
    public TParameter E0 = new TParameter(TQuantity.Conc.Units["ng/mL"], 3.896, false);
    [Description("GnRH-receptor total amount.")]
    public TDifVariable RT = new TDifVariable(TQuantity.None.DefUnit, 0, false);
    [Description("GnRH-receptor baseline total amount.")]
    public TParameter RT0 = new TParameter(TQuantity.None.DefUnit, 1, false);
    [Description("Receptor equilibrium dissociation constant of GnRH agonist.")]
    public TParameter Kd = new TParameter(TQuantity.Conc.Units["ng/mL"], 3.020E-01, false);
    [Description("Change in fraction of activated GnRH receptor for 50% maximal down regulation.")]
    public TParameter DR50 = new TParameter(TQuantity.Fraction.DefUnit, 0.013, false);
    [Description("First-order total GnRH receptor degradation rate constant.")]
    public TParameter kDR = new TParameter(TQuantity.FRate.Units["1/day"], 0.234, false);
    [Description("First-order testosterone degradation rate constant.")]
    public TParameter kDT = new TParameter(TQuantity.FRate.Units["1/day"], 0.233, false);
    [Description("Zero-order non-LH/FSH-dependent testosterone production.")]
    public TParameter kin = new TParameter(TQuantity.SRate.Units["ng/mL/day"], 0.018, false);
    [Description("Endogenous GnRH concentration normalized by its receptor equilibrium dissociation constant.")]
    public TParameter AGN = new TParameter(TQuantity.None.DefUnit, 0.222, false);
    [Description("Hill-coefficient.")]
    public TParameter j = new TParameter(TQuantity.None.DefUnit, 3.838, false);
    [Description("Zero order rate constant for production of GnRH-receptor.")]
    public TParameter kSR = new TParameter(TQuantity.FRate.Units["1/day"], 0, true);
    [Description("Zero order rate constant for production of testosterone.")]
    public TParameter kST = new TParameter(TQuantity.SRate.Units["ng/mL/day"], 0.0, true);
    [Description("Baseline fraction of activated GnRH-receptors.")]
    public TVariable FRAC0 = new TVariable(TQuantity.Fraction.DefUnit, 0, true);
    [Description("Baseline amount of activated GnRH receptors.")]
    public TParameter RAC0 = new TParameter(TQuantity.None.DefUnit, 0, true);
    [Description("GnRH agonist concentration normalized to Kd.")]
    public TVariable BGN = new TVariable(TQuantity.None.DefUnit, 0, true);
    [Description("Fraction of activated GnRH-receptors.")]
    public TVariable FRAC = new TVariable(TQuantity.Fraction.DefUnit, 0, true);
    [Description("Amount of activated GnRH receptors.")]
    public TVariable RAC = new TVariable(TQuantity.None.DefUnit, 0, true);
    [Description("Down regulation factor.")]
    public TVariable DR = new TVariable(TQuantity.None.DefUnit, 0, true);

    public XTestosterone()
    {
      // The substance is fixed as testosterone with molar mass 288.42, so the source's substance
      // does not replace it.
      Substance = new TSubstance("Testosterone", 288.42);
      FixedSubstance = true;
      E.Covar = true;
    }

#region free methods

    public override void PreSim()
    {
      E.Value = E0.Value;
      RT.Value = RT0.Value;
      // With the default AGN of 0.222, FRAC0 = 0.222/1.222 ≈ 0.1817, and with RT0 = 1, RAC0 ≈
      // 0.1817.
      FRAC0.Value = AGN.Value / (1.0 + AGN.Value);
      RAC0.Value = FRAC0.Value * RT0.Value;
      // Solves kST*RAC0 + kin - kDT*E0 = 0 for kST. With the defaults: (3.896*0.233 -
      // 0.018)/0.1817 ≈ 4.90.
      kST.Value = (E0.Value * kDT.Value - kin.Value) / RAC0.Value;
    }

    public override void CalcNorm()
    {
      // With kSR = kDR*RT0 and DR = 1, the rate of change of RT is zero at RT = RT0, so the
      // receptors stay at baseline while no agonist is present.
      kSR.Value = kDR.Value * RT0.Value;
      BGN.Value = C.Value / Kd.Value;
      // Occupancy by the endogenous signal plus the agonist, both normalized to Kd. For example, C
      // = Kd gives BGN = 1 and FRAC = 1.222/2.222 ≈ 0.55.
      FRAC.Value = (AGN.Value + BGN.Value) / (1.0 + AGN.Value + BGN.Value);
      RAC.Value = FRAC.Value * RT.Value;
      // DR = DR50^j/(DR50^j + (FRAC-FRAC0)^j). DR is 1 at baseline occupancy and 0.5 when FRAC
      // exceeds FRAC0 by DR50, and it falls toward 0 as occupancy rises further.
      double sprj0 = Math.Pow(DR50.Value, j.Value);
      double sprj1 = Math.Pow(FRAC.Value - FRAC0.Value, j.Value);
      DR.Value = sprj0 / (sprj0 + sprj1);
    }

    public override void CalcDiff()
    {
      // Production follows the activated receptors plus the zero-order kin, and elimination is
      // first order in E.
      E.Delta += kST.Value * RAC.Value + kin.Value - kDT.Value * E.Value;
      // Receptor production is scaled by DR, so sustained agonist exposure lowers RT. This reduces
      // RAC and, through it, testosterone.
      RT.Delta += kSR.Value * DR.Value - kDR.Value * RT.Value;
    }

#endregion
  }
}
