/*
 * Holds a value tied to a TVariable plus a second CoValue, converts Value through TSymbol for that
 * variable, and sorts by Value.
 */
using Sysatro.Edsim.NumLib;
using System;

namespace Sysatro.Edsim.ModLib
{
  public class TCoFactor : IComparable
  {
    //--------------------------------------------------------------------------
    public Double Value { get; set; }
    public Double CoValue { get; set; }
		public TVariable Variable { get; set; }
		/// <summary>
		/// Only Value is stored; this property converts it on read and converts back on write,
		/// using Variable.
		/// </summary>
		public Double UnitValue
		{
			get { return TSymbol.UsrUnitValue(Variable, Value); }
			set { Value = TSymbol.StdUnitValue(Variable, value); }
		}
		//--------------------------------------------------------------------------
		public TCoFactor(TVariable var) : base()
		{
			Variable = var;
      Value = 0;
      CoValue = 0;
		}
    public Int32 CompareTo( Object obj)
    {
      // Ordering uses Value alone, so entries with equal Value compare as 0 whatever their
      // CoValue.
      TCoFactor o = (TCoFactor)obj;
      if( Value > o.Value) return 1;
      if (Value < o.Value) return -1;
      return 0;
    }
	}
}
