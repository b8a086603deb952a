using System;

using Sysatro.Edsim.ModWrk; // Eg. TWorkModel
using Sysatro.Edsim.ModLib; // Eg. TModel, TOptConstant
using Sysatro.Edsim.ModObj; // Eg. TAbsorption, TElimination

namespace Sysatro.Edsim.MwpLib
{
	/// <summary>
	/// optimize model by only including Roa for which the dose is > 0
	/// </summary>
	public class Optimizer
	{
		TWorkModel model;

		/// <summary>
		/// Construct optimizer with new model from string
		/// </summary>
		public Optimizer (TWorkModel model)
		{
			// Protect against modifying source model, since unable to clone model.
			string xmlstr = model.GetXML();
			// The model is copied through its XML so Optimize can remove objects without changing
			// the caller's model.
			this.model = TWorkModel.CreateFromXMLString (xmlstr);
		}

		/// <summary>
		/// by default everthing is optimized
		/// </summary>
		/// <returns>Optimized model</returns>
		public TWorkModel Optimize (bool _iv = false, bool _po = true, bool _im = true, bool _hd = true)
		{
			// Remove objects with no significant events
			if (_iv && !HasEvents ("IV")) model.RemoveObject ("IV");
			// With the default flags, IV is kept even when it has no events; PO, IM and HD are
			// removed when they have none.
			if (_po && !HasEvents ("PO")) model.RemoveObject ("PO");
			if (_im && !HasEvents ("IM")) model.RemoveObject ("IM");
			if (_hd && !HasEvents ("HD")) model.RemoveObject ("HD");

			// Remove objects with no significant value
			// Ignore Iv, since should exist for all formulations?
			if (!HasValue ("PO")) model.RemoveObject ("PO");
			if (!HasValue ("IM")) model.RemoveObject ("IM");
			if (!HasValue ("RE")) model.RemoveObject ("RE");
			if (!HasValue ("NL")) model.RemoveObject ("NL");
			// Removing ME also removes M and M01; if ME has values, M and M01 are removed only
			// when M has none.
			if (!HasValue ("ME")) model.RemoveObject ("ME", "M", "M01");
			else if (!HasValue ("M")) model.RemoveObject ("M", "M01");

			// Rebuild model
			model.Build (false);

			return model;
		}

		/// <summary>
		/// Check whether events of object are significant
		/// </summary>
		private bool HasEvents (string objname)
		{
			if (model.Objects.ContainsKey (objname) && model.Objects [objname].Events.Count > 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Check wether an modelobject has significant values
		/// </summary>
		private bool HasValue (string objname)
		{
			if (model.Objects.ContainsKey (objname)) {
				if (model.Objects [objname] is TAbsorption) {
					var absmode = (TOptConstant)model.Objects [objname].Symbols ["Mode"];
					switch (absmode.Option) {
					case "Rate" : return HasValue (objname, "k", "F");
					case "Half-Life" : return HasValue (objname, "th", "F");
					// An absorption or elimination mode not listed here counts as having no value,
					// so the object is removed.
					default : return false;
					}
				} else if (model.Objects [objname] is TElimination) {
					var elimode = (TOptConstant)model.Objects [objname].Symbols ["Mode"];
					switch (elimode.Option) {
					case "Rate" : return HasValue (objname, "k");
					case "Clearance" : return HasValue (objname, "CL");
					case "Half-Life" : return HasValue (objname, "th");
					default : return false;
					}
				} else if (model.Objects [objname] is TTransformation) {
					return HasValue (objname, "Vmax", "Km");
				} else if (model.Objects [objname] is THemoDialysis) {
					return HasValue (objname, "Eec");
				} else if (model.Objects [objname] is TMetabolism) {
					return HasValue (objname, "fm");
				}
			}

			// A missing object, or a type not tested above, returns false.
			return false;
		}

		/// <summary>
		/// Check wether the object has any significant values among the constants of names
		/// </summary>
		private bool HasValue (string objname, params string[] names)
		{
			foreach (string name in names) {
				// Any exact nonzero value counts as significant; the lookup assumes every named
				// symbol exists on the object.
				if (model.Objects [objname].Symbols [name].Value != 0)
					return true;
			}

			return false;
		}
	}
}
