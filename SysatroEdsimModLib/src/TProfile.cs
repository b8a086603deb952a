/*
 * Object holding an integer Factor, initialised to 1 in the default unit of TQuantity.None.
 */
using System.ComponentModel;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.ModLib
{
  public class TProfile : TObject
  {
    [Description("Factor.")]
    public TIntVariable Factor = new TIntVariable(TQuantity.None.DefUnit, 1, false);

    public TProfile() { }
  } // TProfile
} // Sysatro.Edsim.ModLib
