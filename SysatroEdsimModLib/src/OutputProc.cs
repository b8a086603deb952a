/*
 * Output event kinds, and the callback signature that receives a kind with its variable.
 */
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.ModLib
{
  public enum OutType { Norm, PreOn, PostOn, PreOff, PostOff, Max, Min, 
    Obs, Up, Down };
  public delegate void OutputProcHandler(OutType outtype, TDifVariable difvar);
  } // Sysatro.Edsim.ModLib
