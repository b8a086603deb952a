/*
 * Defines constant symbols on top of TSymbol: a plain constant with only constructors, an option
 * constant whose numeric Value is a key into a table of option texts, and an event constant whose
 * value can be read or written in standard or user units. Every constructor forwards its arguments
 * to the base.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Sysatro.Edsim.ModLib
{
    public class TConstant : TSymbol
    {
        #region Constructors

        public TConstant()
        {
        }

        public TConstant(bool readOnly = false) : base(readOnly)
        {
        }

        public TConstant(TUnit unit, double value, bool readOnly = false) : base(unit, value, readOnly)
        {
        }

        public TConstant(string extname, ExtLocation extloc = ExtLocation.Source, bool extfix = true, bool? extint = null)
            : base(extname, extloc, extfix, extint)
        {
        }
        #endregion
    }

    public class TOptConstant : TConstant
    {
        Dictionary<int, string> options = new Dictionary<int, string>();

        public List<string> Options
        {
            get { return options.Values.ToList(); }
        }

        public string Option
        {
            get {
                // Value is truncated to int first, so 2.7 selects key 2. A Value that is not a key
                // throws KeyNotFoundException, and an empty table yields an empty string.
                if (options.Count > 0)
                    return options[(int)Value];
                else
                    return "";
            }
            set
            {
                // Matching ignores case. If no option matches, the default pair's Key of 0 is
                // stored. Two options that are equal apart from case make SingleOrDefault throw.
                Value = options.Where((option) =>
                    option.Value.ToUpper() == value.ToUpper()).SingleOrDefault().Key;
            }
        }

        #region Constructors

        public TOptConstant()
        {
        }

        public TOptConstant(bool readOnly = false)
            : base(readOnly)
        {
        }

        public TOptConstant(TUnit unit, double value, bool readOnly = false) 
            : base(unit, value, readOnly)
        {
        }

        public TOptConstant(string extname, ExtLocation extloc = ExtLocation.Source, bool extfix = true, bool? extint = null)
            : base(extname, extloc, extfix, extint)
        {
        }
        #endregion

        public void AddOption(int key, string description)
        {
            // Add throws on a duplicate key, while DelOption ignores a missing one.
            options.Add(key, description);
        }

        public void DelOption(int key)
        {
            options.Remove(key);
        }
    }

    public class TEvtConstant : TConstant
    {
        public EvtConstantType ConType { get; set; }


        #region Constructors

        public TEvtConstant() { }

        public TEvtConstant(TUnit unit, double value) : base(unit, value, false)
        { }

        public TEvtConstant(string extname, ExtLocation extloc = ExtLocation.Source, 
            bool extfix = true, bool? extint = null)
            : base(extname, extloc, extfix, extint)
        { }

        public TEvtConstant(TUnit unit, double value, EvtConstantType conType)
            : base(unit, value, false)
        {
            ConType = conType;
        }
        #endregion

        public void SetValue(double value, bool stdUnit)
        {
            // The user-unit path goes through the UnitValue setter, which also overwrites Vini.
            if (stdUnit)
                Value = value;
            else
                UnitValue = value;
        }

        public double GetValue(bool stdUnit)
        {
            if (stdUnit)
                return Value;
            else
                return UnitValue;
        }


        public override string[] Props
        {
            get {
                // A local event constant lists only Unit. An external one uses the base list,
                // which holds just ExtName.
                if (ExtName == "") {
                    return new string[] { "Unit" };
                }
                else {
                    return base.Props;
                }
            }
        }

    }

}
