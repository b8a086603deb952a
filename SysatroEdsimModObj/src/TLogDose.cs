/*
 * Sets Ay from a dose entered either as a base-10 logarithm or as a plain value. Negative doses
 * are allowed for this reason.
 */
using System;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;

namespace Sysatro.Edsim.ModObj {
[DescriptionAttribute("Log-Dose input class.")]
public class TLogDose : TInput {

  [DescriptionAttribute("Dose Mode.")]
  public TOptConstant Mode = new TOptConstant();

  [DescriptionAttribute("Dose Transform.")]
  public TOptConstant Transform = new TOptConstant();

  public TLogDose()
  {
    Mode.AddOption(0, "Replace");
    Mode.AddOption(1, "Add");
    Transform.AddOption(0, "Log");
    Transform.AddOption(1, "Linear");
    Dose.LogDist = false;
    Dose.MinValue = -Dose.MaxValue;
  }

  public override void EventOn()
  {
    double d = Dose.Value;
    // In Log mode a dose of 2 becomes 10^2=100. In Linear mode only the magnitude is kept.
    if (Transform.Option == "Log")
      d = Math.Pow(10, d);
    else
      d = Math.Abs(d);
    // Replace overwrites Ay. Add increases it.
    if (Mode.Option == "Replace") 
      Ay.Value = d * MWR;
    else
      Ay.Value = Ay.Value + d * MWR;
  }

}
}
