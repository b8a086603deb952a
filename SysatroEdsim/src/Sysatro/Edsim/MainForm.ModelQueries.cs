/*
 * Builds name and symbol lists for pickers and editors by scanning the diagram's nodes, whose tags
 * hold the model objects. The object filters read each node's object directly, while the "all"
 * symbol getters first rebuild the model with BuildModelFromDiagram and store it in
 * modelInfo.Model, so each such call replaces the shared model before reading its symbol table.
 * GetFittedParameters builds on GetParameters, and GetVariableNames builds on GetVariables. The
 * lookup helpers match names against the ToString() of the value passed in, and ResolveUnit and
 * ConfigureChartSeries support unit choice and chart display.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using static Sysatro.Edsim.ModLib.TSymbol;

namespace Sysatro.Edsim
{
    public partial class MainForm : Form
    {
        #region Private methods
        /// <summary>
        /// Get the names of the objects compatible with the provided object
        /// </summary>
        private List<String> FindCompatibleObjects(ModLib.TObject o)
        {
            List<String> parameters = new List<String>();
            // Compatibility is tested in both directions, so an object is listed if either call
            // accepts the pair. The object o itself is not skipped, so it appears whenever
            // isCompatible accepts it against itself.
            foreach (MindFusion.Diagramming.DiagramNode node in diagram.Nodes.Where(node => node.Tag is ModLib.TObject)) {
                var p = (ModLib.TObject)(node.Tag);
                if (ModLib.TModel.isCompatible(o, p) || ModLib.TModel.isCompatible(p, o))
                    parameters.Add(p.Name);
            }
            return parameters;
        }
        /// <summary>
        /// Gets the names of the objects that have one of the methods, followed by "All"
        /// </summary>
        private List<String> GetMethodObjectNames()
        {
            List<String> symbols = new List<String>();
            foreach (MindFusion.Diagramming.DiagramNode node in diagram.Nodes.Where(node => node.Tag is ModLib.TObject)) {
                var o = (ModLib.TObject)(node.Tag);
                // Having any one of the three methods is enough for the object to be listed.
                var check = ((o.hasMethod("Left") || o.hasMethod("Derivs"))
                    || o.hasMethod("Right"));
                if (check)
                    symbols.Add(o.Name);
            }
            // "All" is appended after the object names, so the list has at least this entry even
            // when no object qualifies.
            symbols.Add("All");
            return symbols;
        }
        /// <summary>
        /// Gets the sorted full names of the variables of all patient objects
        /// </summary>
        private List<String> GetPatientVariableNames()
        {
            List<String> names = new List<String>();
            foreach (MindFusion.Diagramming.DiagramNode node in diagram.Nodes.Where(node => node.Tag is ModLib.BPatient)) {
                var o = (ModLib.TObject)(node.Tag);
                foreach (ModLib.TSymbol symbol in o.Symbols.Values.Where(symbol => symbol is ModLib.TVariable))
                    names.Add(symbol.FullName);
            }
            // Names are gathered from every patient node first and then sorted together, so
            // variables of different patients interleave by full name.
            names.Sort();
            return names;
        }
        /// <summary>
        /// Gets the sorted full names of the covariant variables that do not make a circular reference
        /// </summary>
        private List<String> GetCovariantVariableNames(ModLib.TObject o)
        {
            List<String> names = new List<String>();
            foreach (MindFusion.Diagramming.DiagramNode node in diagram.Nodes.Where(node => node.Tag is ModLib.TObject)) {
                var p = (ModLib.TObject)(node.Tag);
                // When CircularReference reports true for o and p, all of p's variables are
                // skipped; otherwise only those with Covar set are added.
                if (!ModLib.TParameter.CircularReference(o, p)) {
                    foreach (ModLib.TSymbol v in p.Symbols.Values.Where(symbol => symbol is ModLib.TVariable && (symbol as ModLib.TVariable).Covar))
                        names.Add(v.FullName);
                }
            }
            names.Sort();
            return names;
        }
        /// <summary>
        /// Gets the names of the units the symbol may be shown in
        /// </summary>
        private List<String> GetUnitNames(ModLib.TSymbol symbol)
        {
            List<String> names = new List<String>();
            // OrderBy on a bool puts false first, so non-molar units come before molar ones, each
            // group sorted by name; for example mol, g, mmol, kg becomes g, kg, mmol, mol.
            foreach (ModLib.TUnit unit in symbol.Unit.Quantity.Units.Values.OrderBy(unit => unit.IsMolar).ThenBy(unit => unit.Name)) {
                // Only Amount-based quantities are filtered: molar units drop out when the symbol
                // has ForceNonMolar, and non-molar units drop out when its object has ForceMolar.
                // If both flags are set, the list comes back empty.
                if (symbol.Unit.Quantity.BaseQuantity != ModLib.TQuantity.Amount) {
                    names.Add(unit.Name);
                } else if (unit.IsMolar) {
                    if (!symbol.ForceNonMolar)
                        names.Add(unit.Name);
                } else {
                    if (!symbol.Object.ForceMolar)
                        names.Add(unit.Name);
                }
            }
            return names;
        }
        private ModLib.TSymbol FindSymbolByName(object symbol)
        {
            // A null argument returns null at once. Otherwise its ToString() is compared with each
            // symbol's FullName, and the first match in node order is returned.
            if (symbol == null)
                return null;

            foreach (MindFusion.Diagramming.DiagramNode node in diagram.Nodes) {
                ModLib.TObject o = node.Tag as ModLib.TObject;
                if (o != null) {
                    foreach (ModLib.TSymbol s in o.Symbols.Values) {
                        if (s.FullName == symbol.ToString())
                            return s;
                    }
                }
            }
            // The simulation time symbol of the system info is checked only after the diagram, so
            // a diagram symbol with the same full name takes precedence over it.
            if (modelInfo.SystemInfo.Tsim.FullName == symbol.ToString())
                return modelInfo.SystemInfo.Tsim;
            return null;
        }
        private ModLib.TObject FindObjectByName(object o)
        {
            if (o == null)
                return null;
            // Unlike FindSymbolByName, the system info is checked before the diagram, so it wins
            // over a diagram object with the same name.
            if (modelInfo.SystemInfo.Name == o.ToString())
                return modelInfo.SystemInfo;
            foreach (MindFusion.Diagramming.DiagramNode node in diagram.Nodes) {
                ModLib.TObject p = node.Tag as ModLib.TObject;
                if (p != null) {
                    if (p.Name == o.ToString())
                        return p;
                }
            }
            return null;
        }
        private List<string> GetFullNames(List<ModLib.TSymbol> symbols, bool incR = false)
        {
            List<string> a = new List<string>();
            foreach (ModLib.TSymbol symbol in symbols) {
                a.Add(symbol.FullName);
                // With incR each name is followed by its ".R" form; for example A.x and B.y give
                // A.x, A.x.R, B.y, B.y.R.
                if (incR)
                    a.Add(symbol.FullName + ".R");
            }
            return a;
        }
        /// <summary>
        /// Get the list of variable names
        /// </summary>
        private List<string> GetVariableNames(bool incR = true)
        {
            List<string> parameters = new List<string>();
            // "Diagonal" goes first. The variables that follow come from the whole rebuilt model,
            // writable ones before read-only ones.
            if (incR)
                parameters.Add("Diagonal");
            foreach (ModLib.TSymbol symbol in GetVariables(null, true, true))
                parameters.Add(symbol.FullName);
            return parameters;
        }
        private List<ModLib.TSymbol> GetVariables(ModLib.TObject o, bool all = false, bool sort = true)
        {
            List<ModLib.TSymbol> symbols;
            // With all set, o is ignored and the model is rebuilt from the diagram. Variables
            // owned by the system object are excluded, and sorting uses FullName because names
            // from different objects can repeat.
            if (all == true) {
                modelInfo.Model = BuildModelFromDiagram();
                var mod = (ModLib.TModel)modelInfo.Model;
                if (sort) {
                    symbols = mod.Symbols.Values.Where(symbol => symbol is ModLib.TVariable && !symbol.Hidden && !(symbol.Object is ModLib.TSystem))
                    .OrderBy(symbol => symbol.ReadOnly).ThenBy(symbol => symbol.FullName).ToList();
                } else {
                    symbols = mod.Symbols.Values.Where(symbol => symbol is ModLib.TVariable && !symbol.Hidden && !(symbol.Object is ModLib.TSystem))
                    .OrderBy(symbol => symbol.FullName).ToList();
                }
            } else if (sort) {
                symbols = (o.Symbols.Values).Where(symbol => symbol is ModLib.TVariable && !symbol.Hidden)
               .OrderBy(symbol => symbol.ReadOnly).ThenBy(symbol => symbol.Name).ToList();
            } else {
                symbols = (o.Symbols.Values).Where(symbol => symbol is ModLib.TVariable && !symbol.Hidden)
                    .OrderBy(symbol => symbol.Name).ToList();
            }
            return symbols;
        }
        /// <summary>
        /// Get the list of symbols used as parameters in the object
        /// </summary>
        private List<ModLib.TSymbol> GetParameters(ModLib.TObject o, bool all = false)
        {
            List<ModLib.TSymbol> symbols;
            // Unlike the variable and constant getters, the all branch here does not exclude
            // symbols owned by the system object.
            if (all == true) {
                modelInfo.Model = BuildModelFromDiagram();
                var mod = (ModLib.TModel)modelInfo.Model;
                symbols = mod.Symbols.Values.Where(symbol => symbol is ModLib.TParameter && !symbol.Hidden)
                    .OrderBy(symbol => symbol.ReadOnly).ThenBy(symbol => symbol.FullName).ToList();
            } else {
                symbols = o.Symbols.Values.Where(symbol => symbol is ModLib.TParameter && !symbol.Hidden)
                    .OrderBy(symbol => symbol.ReadOnly).ThenBy(symbol => symbol.Name).ToList();
            }
            return symbols;
        }

        private List<ModLib.TSymbol> GetFittedParameters(bool ext = false)
        {
            // By default only writable parameters flagged Fitted are returned; with ext set, every
            // writable parameter is returned whatever its Fitted flag. Both paths rebuild the
            // model through GetParameters.
            if (ext == false)
                return GetParameters(null, true).Where(symbol => ((symbol is ModLib.TParameter) && !symbol.ReadOnly
                    && (symbol as ModLib.TParameter).Fitted)).ToList();
            else
                return GetParameters(null, true).Where(symbol => ((symbol is ModLib.TParameter) && !symbol.ReadOnly)).ToList();
        }
        private List<ModLib.TSymbol> GetConstants(ModLib.TObject o, bool all = false)
        {
            List<ModLib.TSymbol> symbols;
            if (all == true) {
                modelInfo.Model = BuildModelFromDiagram();
                var mod = (ModLib.TModel)modelInfo.Model;
                // Event constants and optional constants are excluded here because
                // GetEventConstants and GetOptionalConstants return them.
                symbols = mod.Symbols.Values.Where(symbol => symbol is ModLib.TConstant && !symbol.Hidden && !(symbol is ModLib.TEvtConstant)
                    && !(symbol is ModLib.TOptConstant) && !(symbol.Object is ModLib.TSystem)).OrderBy(symbol => symbol.ReadOnly).ThenBy(symbol => symbol.FullName).ToList();
            } else {
                symbols = o.Symbols.Values.Where(symbol => symbol is ModLib.TConstant && !symbol.Hidden && !(symbol is ModLib.TEvtConstant)
                    && !(symbol is ModLib.TOptConstant)).OrderBy(symbol => symbol.ReadOnly).ThenBy(symbol => symbol.Name).ToList();
            }
            return symbols;
        }
        private List<ModLib.TSymbol> GetOptionalConstants(ModLib.TObject o, bool all = false)
        {
            List<ModLib.TSymbol> symbols;
            if (all == true) {
                modelInfo.Model = BuildModelFromDiagram();
                var mod = (ModLib.TModel)modelInfo.Model;
                // Unlike the other getters, hidden optional constants are not filtered out.
                symbols = mod.Symbols.Values.Where(symbol => symbol is ModLib.TOptConstant)
                    .OrderBy(symbol => symbol.ReadOnly).ThenBy(symbol => symbol.FullName).ToList();
            } else {
                symbols = o.Symbols.Values.Where(symbol => symbol is ModLib.TOptConstant)
                    .OrderBy(symbol => symbol.ReadOnly).ThenBy(symbol => symbol.Name).ToList();
            }
            return symbols;
        }
        private List<ModLib.TSymbol> GetExternals(ModLib.TObject o, bool all = false)
        {
            // Externals of a single object come from its own Externals table sorted by Name; the
            // all path rebuilds the model and sorts by FullName.
            if (all == false)
                return o.Externals.Values.OrderBy(symbol => symbol.Name).ToList();
            modelInfo.Model = BuildModelFromDiagram();
            var mod = (ModLib.TModel)modelInfo.Model;
            return mod.Externals.Values.OrderBy(symbol => symbol.FullName).ToList();
        }
        /// <summary>
        /// Return the writable event constants of the object in a fixed order
        /// </summary>
        private List<ModLib.TSymbol> GetEventConstants(ModLib.TObject o)
        {
            List<ModLib.TSymbol> package = new List<ModLib.TSymbol>();
            List<ModLib.TSymbol> symbols;
            symbols = o.Symbols.Values.Where(symbol => symbol is ModLib.TEvtConstant && !symbol.ReadOnly).ToList();
            Dictionary<string, ModLib.TSymbol> rs = new Dictionary<string, ModLib.TSymbol>();
            // Each writable event constant is keyed by its ConType text, so Dictionary.Add throws
            // ArgumentException if two share a type.
            foreach (ModLib.TSymbol symbol in symbols)
                rs.Add((symbol as ModLib.TEvtConstant).ConType.ToString(), symbol as ModLib.TEvtConstant);
            package.Add(rs["Eval"]);
            package.Add(rs["Tnul"]);
            package.Add(rs["Tdur"]);
            package.Add(rs["Tint"]);
            package.Add(rs["Nevt"]);
            return package;
        }

        #endregion
        #region Utility Methods
        private ModLib.TUnit ResolveUnit(ModLib.TUnit exUnit, object symbol, ModLib.TUnit altUnit = null)
        {
            if (symbol != null) {
                // When the requested name equals exUnit's own, exUnit itself is returned. Any
                // other unit of the same quantity with that name comes back as a new TUnit built
                // from it.
                if (exUnit.Name == symbol.ToString())
                    return exUnit;
                if (exUnit.Quantity.Units.ContainsKey(symbol.ToString()))
                    return new ModLib.TUnit(exUnit.Quantity.Units[symbol.ToString()]);
            }
            // With a null or unknown name, a new unit built from altUnit is returned if given,
            // else one built from the quantity's default unit.
            if (altUnit != null)
                return new ModLib.TUnit(altUnit);
            return new ModLib.TUnit(exUnit.Quantity.DefUnit);
        }
        /// <summary>
        /// Set the line and marker visibility of the chart series for the selected variables
        /// </summary>
        private void ConfigureChartSeries(SpreadsheetGear.Charts.IChart chart, List<ModLib.TVariable> selvars, bool ab)
        {
            // First pass: every series loses its line, and its marker is hidden when ab is true or
            // left automatic otherwise.
            for (int i = 0; i < chart.SeriesCollection.Count; i++) {
                chart.SeriesCollection[i].Format.Line.Visible = false;
                if (ab)
                    chart.SeriesCollection[i].MarkerStyle = MarkerStyle.None;
                else
                    chart.SeriesCollection[i].MarkerStyle = MarkerStyle.Automatic;
            }
            foreach (ModLib.TVariable var in selvars) {
                ISeries series = FindSeries(chart, var);
                if (series != null) {
                    // For each selected variable with a matching series, the line shows only when
                    // the variable is Observed, and the marker is set back to automatic even when
                    // ab is true. Variables without a series are skipped.
                    series.Format.Line.Visible = var.Observed;
                    series.MarkerStyle = MarkerStyle.Automatic;
                }
            }
        }
        #endregion
    }
}
