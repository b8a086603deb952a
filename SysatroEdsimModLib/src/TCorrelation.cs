/*
 * Holds a correlation value between two parameters, with a flag telling whether it was fitted.
 */
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.ModLib {
  public class TCorrelation {
    public TParameter Parm1;
    public TParameter Parm2;
    public double Value;
    public bool Fitted;

    /// <summary>
    /// Value defaults to 0.0 and Fitted to false; arguments are stored as given, without checks.
    /// </summary>
    public TCorrelation(TParameter parm1, TParameter parm2, double value = 0.0, 
        bool fitted = false) {
      Parm1 = parm1;
      Parm2 = parm2;
      Value = value;
      Fitted = fitted; } // TCorrelation

    } // TCorrelation
  } // Sysatro.Edsim.ModLib
