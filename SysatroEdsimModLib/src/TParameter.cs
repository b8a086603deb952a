using System;
using System.Linq;
using Sysatro.Edsim.NumLib;
using Sysatro.Edsim.MatLib;

namespace Sysatro.Edsim.ModLib
{
	/// <summary>
	/// Parameter information
	/// </summary>
	public class TParameter: TSymbol
	{
		/// <summary>
		/// Initial parameter value
		/// </summary>
		public double Pini { get; set; }
		/// <summary>
		/// Sdev value
		/// </summary>
		public double Sdev { get; set; }
		/// <summary>
		/// Sdev backup value (in case of toggle between standard and Bayes mode)
		/// </summary>
		public double SdevBak { get; set; }
		/// <summary>
		/// Population sdev value
		/// </summary>
		public double PopSdev { get; set; }
		/// <summary>
		/// Covar symbol
		/// </summary>
		private TVariable covarSymbol;
		public TVariable CovarSymbol
		{
			get
			{
				return covarSymbol;
			}
			set
			{
				// Check circular reference
				if (value != null)
				{
					// A covariate whose object already leads back to this object is refused, and
					// the symbol is cleared rather than an exception thrown.
					if (!CircularReference(Object, value.Object))
						covarSymbol = value;
					else
						covarSymbol = null;
				}
				else
					covarSymbol = null;
			}
		}

		/// <summary>
		/// Scaler symbol
		/// </summary>
		private TVariable scalerSymbol;
		public TVariable ScalerSymbol
		{
			get 
			{ 
				return scalerSymbol;
			}
			set
			{
				// Adjust parameter values
				if (Unit != null && UnitValue != UnitPopValue)
				{
					if (scalerSymbol != null)
					{
						// Example: with ScalerFactor 1 and weight 70 against a population of 70,
						// Scale is 1; with weight 35 it is 0.5, and the stored value is halved in
						// the setter below.
						base.Value *= Scale(scalerSymbol);
						Sdev *= Scale(scalerSymbol);
					}
					if (value != null)
					{
						base.Value /= Scale(value);
						Sdev /= Scale(value);			
					}
					else
					{
						// Clearing the scaler resets the exponent and the display format to the
						// defaults from Init.
						ScalerFactor = 1;
						ScalerFormat = 3;
					} 
				}
				// Assigned last, because Scale above must still see the old scaler.
				scalerSymbol = value;
			}
		}
		/// <summary>
		/// Scaler factor
		/// </summary>
		public double ScalerFactor { get; set; }
		/// <summary>
		/// Scaler format
		/// 0: population value
		/// 1: symbol name
		/// 2: population value + unit of variable
		/// 3: population value + unit of variable + symbol name
		/// </summary>
		public int ScalerFormat { get; set; }
		/// <summary>
		/// Parameter is estimated
		/// </summary>
		public bool Fitted { get; set; }
		/// <summary>
		/// Parameter uses Bayes estimation
		/// </summary>
		public bool Bayes { get; set; }
        /// <summary>
        /// Parameter used in weighting
        /// </summary>
        public bool Weight { get; set; }

		// Base properties
		public override bool ReadOnly
		{
			get { return base.ReadOnly; }
			set
			{
				base.ReadOnly = value;
				// A read-only parameter cannot be fitted, scaled, or linked to a covariate.
				if (ReadOnly)
				{
					Fitted = false;
					ScalerSymbol = null;
					CovarSymbol = null;
				}
			}
		}
		public override double Value
		{
			// The effective value is the base value times (scaler/pop)^ScalerFactor times the
			// covariate value.
			get { return base.Value * Scale(ScalerSymbol) * Covar(CovarSymbol); }
			set { base.Value = value;	}
		}
		public override double UnitValue
		{
			get
			{
				if (ScalerSymbol == null && CovarSymbol == null)
					return base.UnitValue;
				else
					return UsrUnitValue(this, base.Value);
			}
			set { base.UnitValue = value; }
		}
		public override TUnit Unit
		{
			get
			{
				TUnit unit;
	
				if (ScalerSymbol == null)
					unit = base.Unit;
				else
					unit = ScalerUnit(ScalerSymbol);
				if (CovarSymbol != null)
					unit = new TUnit(unit.Name + "*", unit.Factor, unit.IsMolar);

				return unit;
			}
			set { base.Unit = value; }
		}

		/// <summary>
		/// Access to base unit
		/// </summary>
		public TUnit BaseUnit
		{
			get { return base.Unit; }
		}

		// Base unit properties

		public double UnitPini
		{
			get { return UsrUnitValue(this, Pini); }
			set { Pini = StdUnitValue(this, value); }
		}
		public double UnitSdev
		{
			get { return UsrUnitValue(this, Sdev); }
			// Standard deviations are clamped to zero or above before they are stored.
			set { Sdev = StdUnitValue(this, Math.Max(value, 0)); }
		}
		public double UnitSdevBak
		{
			get { return UsrUnitValue(this, SdevBak); }
			set { SdevBak = StdUnitValue(this, value); }
		}

		public double UnitPopSdev
		{
			get { return UsrUnitValue(this, PopSdev); }
			set { PopSdev = StdUnitValue(this, Math.Max(value, 0)); }
		}

		public override string[] Props
		{
			get
			{
				// Parameters with an external name only expose the base properties.
				if (ExtName == "")
				{
					string[] props = new string[] {"Fitted", "Bayes", "CovarSymbol",
						"ScalerSymbol", "ScalerFactor", "ScalerFormat",
						"LogDist", "UnitPopSdev", "UnitSdev"};

					return MathExt.Concat(props, base.Props);
				}
				else
					return base.Props;
			}
		}

		// Constructors
		public TParameter()
		{
			Init();
		}
		public TParameter(bool readOnly = false)
			: base(readOnly)
		{
			Init();
		}
		public TParameter(TUnit unit, double value, bool readOnly = false)
			: base(unit, value, readOnly)
		{
			Init();
		}
		public TParameter(string extname, ExtLocation extloc = ExtLocation.Source, bool extfix = true, bool? extint = null)
			: base(extname, extloc, extfix, extint)
		{
			Init();
		}

		/// <summary>
		/// Initialize all attributes
		/// </summary>
		private void Init()
		{
			LogDist = true;
			// This goes through the ScalerSymbol setter, which touches the Unit and UnitValue
			// overrides during construction.
			ScalerSymbol = null;
			ScalerFactor = 1;
			ScalerFormat = 3;
			Fitted = false;
			Bayes = false;
		} // Init

		/// <summary>
		/// Calculate scaling factor
		/// </summary>
		/// <param name="scaler">Scaling symbol</param>
		/// <returns>Scaling factor</returns>
		private double Scale(TSymbol scaler)
		{
			if (scaler != null)
			{
				// A population value of zero is replaced by the current value, so the first ratio
				// is 1; this writes to the scaler.
				if (scaler.PopValue == 0)
					scaler.PopValue = scaler.Value;
				return Math.Pow(scaler.Value / scaler.PopValue, ScalerFactor);
			}
			else
				return 1;
		} // Scale

		/// <summary>
		/// Calculate covariate factor
		/// </summary>
		/// <param name="covar">Covariate symbol</param>
		/// <returns>Covariate factor</returns>
		private double Covar(TSymbol covar)
		{
			if (covar != null)
			{
				// A BTool covariate is normalised before its value is read.
				if (covar.Object is BTool)
					covar.Object.CalcNorm();
				return covar.Value;
			}
			else
				return 1;
		} // Covar

		/// <summary>
		/// Calculate name and unit of scaled parameter
		/// </summary>
		/// <param name="scaler">Scaling symbol</param>
		/// <returns>Unit of scaled parameter</returns>
		private TUnit ScalerUnit(TSymbol scaler)
		{
			TUnit unit;
			string scalName;
			double scalFactor;

			if (scaler.PopValue == 0)
				scaler.PopValue = scaler.Value;

			// Scaling by the same quantity gives a dimensionless unit whose factor is the scaler's
			// population value.
			if (base.Unit.Quantity.Name == scaler.Unit.Quantity.Name)
			{
				scalName = "-";
				scalFactor = scaler.PopValue;
			}
			else
			{
				scalName = scaler.Unit.Name;
				scalFactor = base.Unit.Factor;
			
				switch (ScalerFormat)
				{
					case 0:
						scalFactor *= scaler.UnitPopValue;
						ScalerFactor = 1;
						break;
					case 1:
						scalName = scalName + scaler.Name;
						// This reads the ScalerSymbol property, not the scaler argument; the two
						// are the same only when called from Unit.
						scalFactor *= ScalerSymbol.UnitPopValue;
						ScalerFactor = 1;
						break;
					case 2:
						string sval = scaler.UnitPopValue.ToString(scaler.UnitFormat);
						scalName = sval + scalName;
						break;
					case 3:
						sval = scaler.UnitPopValue.ToString(scaler.UnitFormat);
						scalName = sval + scalName + scaler.Name;
						break;
				}
				if (ScalerFactor != 1)
					scalName = scalName + "^" + ScalerFactor;
			
				// A compound name is put in parentheses so that the division stays unambiguous,
				// for example "mg/(70kg)".
				if (scalName.Contains("/") || scalName.Contains("\\"))
					scalName = "(" + scalName + ")";
				scalName = base.Unit.Name + "/" + scalName;
			}
			unit = new TUnit(scalName, scalFactor, base.Unit.IsMolar);

			return unit;
		} // ScalerUnit

		/// <summary>
		/// Convert parameter to string
		/// </summary>
		/// <returns>Result string</returns>
		public override string ToString()
		{
			return string.Format(fmt, 
				FullName, UnitValue, Unit.Name, Value, Quantity.StdUnit.Name, Quantity.Name, GetType().Name);
		}

		/// <summary>
		/// Check parameter bayesian type
		/// </summary>
		/// <param name="Bayes">Check Bayes type</param>
		/// <returns></returns>
		public string FitType(bool Bayes, bool mwpStyle = false)
		{
		    // not fitted
            if (!Fitted)
                return "Fixed";
            // fitted
            if (this.Bayes)
            {
                // Reports Bayes only when the parameter is Bayesian and the caller asks for Bayes
                // mode; otherwise a fitted parameter reads as plain fitted.
                if (Bayes)
                    return mwpStyle ? "Bayesian" : "Bayes";
            }
            return mwpStyle ? "Non-Bayesian" : "Fitted";
		}

        /// <summary>
        /// Check symbol for circular reference
        /// </summary>
        /// <param name="obj">Object containing the symbol</param>
        /// <returns>true if circular reference detected</returns>
        public static bool CircularReference(TObject obj0, TObject obj)
        {
            // Check simple recursive scaling
            if (obj0.Name == obj.Name)
                return true;
            else
            {
            	// Iterate through symbols
				foreach (TSymbol symbol in obj.Symbols.Values.Where(s => s is TParameter))
				{
					TParameter param = symbol as TParameter;
					
					// Check covariate referencing
					if (param != null && param.CovarSymbol != null)
					{
						// Every parameter that has a covariate is followed; the search stops at
						// the first circular reference found.
						if (obj0.Name == param.CovarSymbol.Object.Name)
							return true;
						else if (CircularReference(obj0, param.CovarSymbol.Object))
							// Recursive call to check deeper covariate referencing
							return true;
					}
				} // foreach
			}
			
			return false;
		} // CircularReference

	} // End TParameter
}
