/*
 * Computes a sigmoidal drug inhibition E from the source concentration C and writes it into the
 * target's growth-inhibition variable Ig on every evaluation. Connect gives IC50 the fixed unit of
 * C and computes E once. Disconnect clears Ig when the target is removed. Only option 0 of EModel
 * computes E; for any other value, E keeps its current value, and Imax, IC50 and j become
 * read-only.
 */
using System;
using Sysatro.Edsim.ModLib;

namespace Sysatro.Edsim.ModObj
{
  [Description("Tumor growth inhibition drug effect model.")]
  [Source(typeof(IConcentration), typeof(ICovariate), typeof(IMonitor))]
  [Target(typeof(ZGrowth))]
  public class ZCytostatic : BEffect, IMonitor
  {
    [Description("Effect.")]
    public TVariable E = new TVariable(TQuantity.None.DefUnit, 1, false);
    [Description("Concentration in drug source compartment.")]
    public TVariable C = new TVariable("Cu", ExtLocation.Source);
    [Description("Growth inhibition in target object.")]
    public TVariable Ig = new TVariable("Ig", ExtLocation.Target, true);
    [Description("Maximum inhibitory effect.")]
    public TParameter Imax = new TParameter(TQuantity.Fraction.DefUnit, 1.0, false);
    [Description(" Concentration of drug inhibiting 50% of Imax.")]
    public TParameter IC50 = new TParameter(TQuantity.Conc.DefUnit, 50.0, false);
    [Description("Hill-coefficient.")]
    public TParameter j = new TParameter(TQuantity.None.DefUnit, 1.0, false);
    [Description("Drug effect model.")]
    public TOptConstant EModel = new TOptConstant(TQuantity.None.DefUnit, 0, false);

    public ZCytostatic()
    {
      EModel.AddOption(0, "Sigmoidal growth inhibition");
    }

    public override void Connect()
    {
      // Copies the unit only when the source supplies one, so that C and IC50 are compared in the
      // same unit.
      if (C.Unit != null)
      {
        IC50.Unit = new TUnit(C.Unit);
        IC50.Unit.IsFixed = true;
      }
      CalcNorm();
    }

    public override void Disconnect(TObject obj)
    {
      // The target is recognized by name, and clearing Ig leaves no inhibition behind on it.
      if (obj.Name == Ig.Object.Name)
        Ig.Value = 0;
    }

    public override void Final()
    {
      Imax.ReadOnly = (EModel.Value != 0);
      IC50.ReadOnly = (EModel.Value != 0);
      j.ReadOnly = (EModel.Value != 0);
    }

    public override void CalcNorm()
    {
      if ((int) EModel.Value == 0)
      {
        // E = Imax*C^j/(IC50^j + C^j). For example, C = IC50 gives Imax/2, and C = 0 gives 0 for a
        // positive j.
        double s = Math.Pow(C.Value, j.Value);
        double sprj = Math.Pow(IC50.Value, j.Value);
        E.Value = Imax.Value * s  / (sprj + s);
      }
      // Ig takes E even when E was not recomputed, so its initial value of 1 passes through in
      // that case.
      Ig.Value = E.Value;
    }
  }
}
