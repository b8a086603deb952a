/*
 * Contract for error models: two calculations from a value y, a validity flag, and parameter
 * fixing.
 */
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.ModLib
{
  public interface IErrorModel {
    double CalcSD(double y);
    double CalcSDD(double y);
    bool IsValid { get; }
    /// <summary>
    /// Called without an argument, all is false.
    /// </summary>
    void FixParm(bool all = false);
    } // IErrorModel
  } // Sysatro.Edsim.ModLib
