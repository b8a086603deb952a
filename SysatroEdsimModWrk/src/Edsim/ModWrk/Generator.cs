/*
 * Generates C# source for a TWorkModel subclass that rebuilds a given model. Construction resets
 * the model and builds a default model of the same shape, with fresh instances of each object's
 * type, the same links and a new Simulator and Fitter. CshGenerator.Generate then writes using
 * lines, one field per model object, Connect with the links, and Init, InitSim and InitFit methods
 * into the shared StringBuilder, which Code reads back. Each member value is compared with its
 * counterpart in the default model by CompareValues, and only differing values become assignment
 * lines. CompareValues also records each value as attributes on an XmlElement, which the
 * string-only callers discard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using Sysatro.Edsim.FileLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.ModWrk
{
    public class Generator
    {
        /// <summary>
        /// The live model being turned into source; it is compared against defmodel, which
        /// DefaultModel builds once in the constructor.
        /// </summary>
        protected TWorkModel  model;
        protected TWorkModel  defmodel;
        /// <summary>
        /// Used as the name of the generated class declaration.
        /// </summary>
        protected string      className;

        /// <summary>
        /// Returns whatever has been appended so far, so it is only complete after Generate has
        /// run.
        /// </summary>
        public string Code { get { return sb.ToString(); } }
        protected StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Serves as the factory for the XmlElements that CompareValues fills; WriteXML serializes
        /// it into the same buffer as the code.
        /// </summary>
        protected XmlDocument doc = new XmlDocument();

        public Generator(TWorkModel model, string className)
        {
            this.model     = model;
            this.className = className;

            // Reset runs before the default model is built, so later comparisons see the model's
            // values as they stand after Reset.
            model.Reset();
            defmodel = DefaultModel(model);
        }

        /// <summary>
        /// Passes a throwaway element from doc, so the XML attributes CompareValues writes are
        /// discarded and only the source text is kept.
        /// </summary>
        protected bool CompareValues(object value, object defval, out string strval)
        {
            XmlElement dummy = doc.CreateElement("dummy");           
            return CompareValues(value, defval, out strval, dummy);
        }

        /// <summary>
        /// Keeps the XML attributes written to elem and discards the source text.
        /// </summary>
        protected bool CompareValues(object value, object defval, XmlElement elem)
        {
            string strval = "";
            return CompareValues(value, defval, out strval, elem);
        }

        /// <summary>
        /// Indents by four spaces per level, so level 3 gives twelve spaces and level 0 none; each
        /// call ends with a newline.
        /// </summary>
        protected void Append(int level, string text)
        {
            sb.AppendLine("".PadLeft(level*4) + text);
        }

        protected void Remove(int length)
        {
            sb.Remove(sb.Length - 1 - length, length);
        }

        protected void WriteXML()
        {
            // The StringWriter wraps sb itself, so the XML is appended after any code already in
            // the buffer.
            StringWriter sw = new StringWriter(sb);
            
            XmlTextWriter xw = new XmlTextWriter(sw);
            xw.Formatting = Formatting.Indented;
            doc.WriteTo(xw);
        }

        //------------------------------------------------------------------------
        // DefaultModel
        //------------------------------------------------------------------------

        private TWorkModel DefaultModel(TWorkModel model)
        {
            // Mirrors the model's objects and links with default-constructed instances, giving a
            // baseline for each property comparison.
            TWorkModel defmodel = new TWorkModel();

            // create objects
            TObject obj;
            foreach (TObject oldobj in model.Objects.Values)
            {
                // Needs a public parameterless constructor on each object type; only Interactant
                // is carried over, so every other member keeps its constructor default.
                obj = (TObject)Activator.CreateInstance(oldobj.GetType());
                obj.Interactant = oldobj.Interactant;
                // Objects are registered under the original names, which lets the link loop and
                // the generator look up counterparts by name.
                defmodel.AddObject(oldobj.Name, obj);
            }

            // create links
            defmodel.PreLinkBuild(true);
            TObject  source;
            TObject  target;
            foreach (Link link in model.Links)
            {
                // Link endpoints are resolved by name into the new model, so the default objects
                // are linked the same way as the originals.
                source = defmodel.Objects[link.source.Name];
                target = defmodel.Objects[link.target.Name];
                defmodel.Link(source, target);
            }
            defmodel.PostLinkBuild();

            // construct simulator and fitter objects
            // (default settings values)
            defmodel.Simulator = new Simulator();
            // Fresh Simulator and Fitter instances supply the default settings that
            // GenerateSimSettings and GenerateFitSettings compare against.
            defmodel.Fitter    = new Fitter();

            defmodel.Simulator.Build(defmodel);
            // The fitter is built with the original model's simulator rather than the default one.
            defmodel.Fitter.Build(defmodel, model.Simulator);

            defmodel.Reset();

            return defmodel;
        }

        //------------------------------------------------------------------------
        // CompareValues
        //------------------------------------------------------------------------

        private bool CompareValues(object value, object defval, out string strval, XmlElement elem)
        {
            // Returns true when value matches defval, sets strval to a C# expression for value,
            // and writes value and type attributes to elem.
            strval = "";
            bool same = false;

            //------------------------------------------------
            // determine value type
            //------------------------------------------------

            Type type = null;
            // type stays null only for a null value, which the first branch handles before type is
            // used.
            if (value != null) type = value.GetType();

            //------------------------------------------------
            // null
            //------------------------------------------------

            if (value == null)
            {
                // Null equals only a null default; the emitted text is the literal null.
                same   = (defval == null);
                strval = "null";
            }

            //------------------------------------------------
            // simple types
            //------------------------------------------------

            else if (type.IsValueType || type == typeof(string))
            {
                // Simple values are compared through their ToString text, and a null default never
                // matches.
                same = (defval != null && value.ToString() == defval.ToString());
                
                if (type == typeof(DateTime))
                {
                    DateTime dt = (DateTime)value;
                    // A value with no time part is written as a date only; any time of day adds
                    // hours and minutes, and the text is wrapped in a TimeUtils.ParseDate call.
                    if (dt == dt.Date)
                         strval = dt.ToString("dd-MM-yyyy");
                    else strval = dt.ToString("dd-MM-yyyy HH:mm");
                    elem.SetAttribute("value", strval);
                    elem.SetAttribute("type", type.Name);
                    strval = "TimeUtils.ParseDate(\"" + strval + "\")";
                }
                else if (type == typeof(bool))
                {
                    // bool.ToString gives True or False, so it is lowercased to form a C# literal.
                    elem.SetAttribute("value", value.ToString().ToLower());
                    elem.SetAttribute("type", type.Name);
                    strval = value.ToString().ToLower();
                }
                else
                {
                    elem.SetAttribute("value", value.ToString());
                    elem.SetAttribute("type", type.Name);
                    // The invariant culture keeps a decimal point in numbers, so 1.5 stays 1.5
                    // under any locale; an enum value such as Fast of enum Mode becomes Mode.Fast.
                    strval = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                    if (type.IsEnum) strval = type.Name + "." + strval;
                }
            }

            //------------------------------------------------
            // unit
            //------------------------------------------------

            else if (type == typeof(TUnit))
            {
                // Units are compared with IsEquivalent instead of by text, and their source form
                // comes from ToSource.
                same   = (defval != null && ((TUnit)value).IsEquivalent((TUnit)defval));
                ((TUnit)value).ToXML(elem);
                strval = ((TUnit)value).ToSource();
            }

            //------------------------------------------------
            // substance
            //------------------------------------------------

            else if (type == typeof(TSubstance))
            {
                same   = (defval != null && ((TSubstance)value).IsEquivalent((TSubstance)defval));
                ((TSubstance)value).ToXML(elem);
                strval = ((TSubstance)value).ToSource();
            }

            //------------------------------------------------
            // model object or symbol
            //------------------------------------------------

            else if (value is TObject)
            {
                // Model objects are compared and written by name, so the generated line refers to
                // the field of that name in the generated class.
                same = (defval != null && ((TObject)value).Name == ((TObject)defval).Name);
                elem.SetAttribute("value", ((TObject)value).Name);
                elem.SetAttribute("type", type.Name);
                strval = ((TObject)value).Name;
            }
            else if (value is TSymbol)
            {
                // Symbols are compared and written by their FullName.
                same = (defval != null && ((TSymbol)value).FullName == ((TSymbol)defval).FullName);
                elem.SetAttribute("value", ((TSymbol)value).FullName);
                elem.SetAttribute("type", type.Name);
                strval = ((TSymbol)value).FullName;
            }
            // A value of any type no branch handles leaves same false and strval empty.
            return same;
        }
    }

    public class CshGenerator : Generator
    {
        /// <summary>
        /// Without an explicit name, the generated class takes the runtime type name of the model.
        /// </summary>
        public CshGenerator(TWorkModel model) : base(model, model.GetType().Name) {}
        public CshGenerator(TWorkModel model, string className) : base(model, className) {}

        public void Generate()
        {
            // Clearing first lets Generate run again on the same instance and produce one class,
            // not two.
            sb.Clear();
            Append(0, "using System;");
            Append(0, "using System.Linq;");
            Append(0, "using Sysatro.Edsim.ModLib;");
            Append(0, "using Sysatro.Edsim.ModObj;");
            Append(0, "using Sysatro.Edsim.ModSim;");
            Append(0, "using Sysatro.Edsim.ModFit;");
            Append(0, "using Sysatro.Edsim.ModWrk;");
            Append(0, "using Sysatro.Edsim.NumLib.Fitting;");
            Append(0, "");
            Append(0, "namespace Sysatro.Edsim.Model");
            Append(0, "{");
            Append(1, "public class " + className + " : TWorkModel");
            Append(1, "{");

            // fields
            GenerateFields<BInput>("Inputs");
            GenerateFields<BOutput>("Outputs");
            GenerateFields<BCompartment>("Compartments");
            GenerateFields<BTransfer>("Transfers");
            GenerateFields<BEffect>("Effects");
            GenerateFields<BTool>("Tools");
            GenerateFields<BPatient>("Patients");

            // model
            GenerateConnectProc("Connect objects");
            GenerateInitProc("Pre-connect initialization");
            GenerateFinalProc("Post-connect initialization");
            GenerateInitSimProc("Simulator settings initialization");
            GenerateInitFitProc("Fitter settings initialization");

            Append(1, "}");
            Append(0, "}");
        }

        private void GenerateFields<T>(string comment)
        {
            // The is check also matches subclasses, and each field uses the object's own runtime
            // type, so an object Central of a type TCentral becomes public TCentral Central = new
            // TCentral();.
            List<TObject> list = model.Objects.Values.Where(b => b is T).ToList();
            if (list.Count == 0) return;

            Append(2, "// " + comment);
            foreach (TObject obj in model.Objects.Values.Where(c => c is T))
            {
                Append(2, "public " + obj.GetType().Name + " " + obj.Name + " = new " + obj.GetType().Name + "();");
            }
            Append(0, "");
        }

        private void GenerateConnectProc(string comment)
        {
            // Without links no Connect override is generated.
            if (model.Links.Count == 0) return;
            
            Append(2, "// " + comment);
            Append(2, "public override void Connect()");
            Append(2, "{");
            foreach (Link link in model.Links)
            {
                Append(3, "Link(" + link.source.Name + "," + link.target.Name + ");");
            }
            Append(2, "}");
            Append(0, "");
        }

        private void GenerateInitProc(string comment)
        {
            Append(2, "// " + comment);
            Append(2, "public override void Init()");
            Append(2, "{");

            // Object properties come first, then symbols grouped by exact type, then externals,
            // then correlations, observations, events, plot settings and notes.
            GenerateObjectProperties();
            GenerateSymbolProperties<TEvtConstant>();
            GenerateSymbolProperties<TConstant>();
            GenerateSymbolProperties<TParameter>();
            GenerateSymbolProperties<TVariable>();
            GenerateSymbolProperties<TIntVariable>();
            GenerateSymbolProperties<TTabVariable>();
            GenerateSymbolProperties<TDifVariable>();
            GenerateSymbolProperties<TSymbol>();

            GenerateCorrelations();
            GenerateObservations();
            GenerateEvents();
            GeneratePlotSettings();
            GenerateNotes();

            Append(2, "}");
        }

        private void GenerateObjectProperties()
        {
            // Tracks whether the section heading has been written, so the heading appears only
            // above the first differing property.
            bool event1 = false;

            TObject defobj;
            object  value;
            object  defval;
            string  strval;
            bool    same;

            foreach (TObject obj in model.Objects.Values)
            {
                // Every model object has a counterpart of the same name, because DefaultModel
                // created one for each.
                defobj = defmodel.Objects[obj.Name];
                foreach (string prop in obj.Props)
                {
                    value   = ReflectionHelper.GetProperty(obj,    prop);
                    defval  = ReflectionHelper.GetProperty(defobj, prop);
                    strval  = "";
                    same    = CompareValues(value, defval, out strval);
                    // An Interactant value of true is always written, even when the default object
                    // matches it, since DefaultModel copies Interactant from the original.
                    if (prop == "Interactant" && (bool)value)  same = false;
                    if (!same)
                    {
                        if (!event1)
                        {
                            Append(3, "// Objects");
                            event1 = true;
                        }
                        Append(3, obj.Name + "." + prop + " = " + strval + ";");
                    }
                }
            }
            if (event1) Append(3, "");
        }

        private void GenerateSymbolProperties<T>()
        {
            string prefix = "";
            bool   event1 = false;

            List<TSymbol> list;
            Dictionary<string, TSymbol> defsyms;

            // TSymbol selects the externals; every other type selects symbols whose runtime type
            // equals T exactly, so subclasses are not picked up by a base type.
            if (typeof(T) == typeof(TSymbol))
            {
                list    = model.Externals.Values.ToList();
                defsyms = defmodel.Externals;
                prefix  = "// Externals";
            }
            else
            {
                list = model.Symbols.Values.Where(d => d.GetType() == typeof(T)).ToList();
                defsyms = defmodel.Symbols;
                // The heading drops the first letter of the type name and adds an s, so TConstant
                // gives // Constants.
                prefix  = "// " + typeof(T).Name.Remove(0, 1) + "s";
            }

            TSymbol def;
            object  value;
            object  defval;
            string  strval;
            bool    same;

            foreach (TSymbol sym in list)
            {
                def = sym;
                // A symbol missing from the defaults is compared with itself, so nulls, simple
                // values, objects and symbols all count as unchanged and are skipped.
                if (defsyms.ContainsKey(sym.FullName)) def = defsyms[sym.FullName];
                foreach (string prop in sym.Props)
                {
                    // The value properties of read-only symbols are never written.
                    if (sym.ReadOnly && (prop == "UnitValue" || prop == "UnitPopValue")) continue;

                    value   = ReflectionHelper.GetProperty(sym, prop);
                    defval  = ReflectionHelper.GetProperty(def, prop);
                    // For parameters, the Unit line is built from BaseUnit on both sides, while
                    // the generated assignment still names Unit.
                    if (sym is TParameter && prop == "Unit")
                    {
                        value  = ReflectionHelper.GetProperty(sym, "BaseUnit");
                        defval = ReflectionHelper.GetProperty(def, "BaseUnit");
                    }
                    strval  = "";
                    same    = CompareValues(value, defval, out strval);
                    if (!same)
                    {
                        if (!event1)
                        {
                            Append(3, prefix);
                            event1 = true;
                        }
                        Append(3, sym.CastName + "." + prop + " = " + strval + ";");
                    }
                }
            }
            if (event1) Append(3, "");
        }

        private void GenerateCorrelations()
        {
            //--------------------------------------------
            // parameter correlations
            //--------------------------------------------

            if (model.Corr.Count > 0)
            {
                Append(3, "// Parameter Correlations");
                foreach (KeyValuePair<Tuple<string, string>, double> item in model.Corr)
                {
                    // Correlation values are written with the invariant culture, as C# literals.
                    Append(3, "SetCorrelation(\"" + item.Key.Item1 + "\", \"" + item.Key.Item2 + "\", " + item.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ");");
                }
                Append(0, "");
            }

            //--------------------------------------------
            // population correlations
            //--------------------------------------------

            if (model.Porr.Count > 0)
            {
                Append(3, "// Population Correlations");
                foreach (KeyValuePair<Tuple<string, string>, double> item in model.Porr)
                {
                    // The extra true argument marks population correlations, as distinct from the
                    // parameter correlations above.
                    Append(3, "SetCorrelation(\"" + item.Key.Item1 + "\", \"" + item.Key.Item2 + "\", " + item.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", true);");
                }
                Append(0, "");
            }
        }

        private void GenerateObservations()
        {
            string cs;
            // Only variables that have observations produce a block, each headed by the variable's
            // full name.
            foreach (TVariable sym in model.Variables.Values)
            {
                if (sym.Observations.Count > 0)
                {
                    Append(3, "// " + sym.FullName + " Observations");
                    foreach (TObservation obs in sym.Observations)
                    {
                        // Times and values come from UnitTobs and UnitValue; an excluded point
                        // sets Exclude on the result of AddObservation in the same statement.
                        cs = sym.FullName + ".AddObservation(" + obs.UnitTobs + ", " + obs.UnitValue + ")";
                        if (obs.Exclude)
                             cs += ".Exclude = true;";
                        else cs += ";";
                        Append(3, cs);
                    }
                    Append(0, "");
                }
            }
        }

        private void GenerateEvents()
        {
            string cs;

            foreach (TObject obj in model.Objects.Values)
            {
                if (obj.Events.Count > 0)
                {
                    Append(3, "// " + obj.Name + " Events");
                    foreach (TEvent ue in obj.Events)
                    {
                        // These calls bracket reading the event's fields, and the final GetEvent
                        // with true runs after its source line has been appended.
                        obj.SetEvent(ue, true);
                        obj.GetEvent(ue, false);

                        cs = obj.Name + ".AddUnitEvent(" + ue.Eval + ", " +
                                                           ue.Tnul + ", " +
                                                           ue.Tdur + ", " +
                                                           ue.Tint + ", " +
                                                           ue.Nevt;
                        // Udat is added as a sixth argument only when it is nonzero; otherwise the
                        // call has five arguments.
                        if (ue.Udat != 0)
                            cs += ", " + ue.Udat + ")";
                        else cs += ")";

                        if (ue.Exclude)
                             cs += ".Exclude = true;";
                        else cs += ";";
                        Append(3, cs);

                        obj.GetEvent(ue, true);
                    }
                    Append(0, "");
                }
            }

            // Trims the blank line that the event blocks leave behind. This runs even when no events
            // were written.
            Remove(Environment.NewLine.Length);
        }

        private void GeneratePlotSettings()
        {
            Append(0, "");
            Append(3, "// Plot settings");
            TPlotSet plotset    = model.PlotSet;
            TPlotSet defplotset = defmodel.PlotSet;
            
            // Plot settings are compared member by member, including reference-typed members, and
            // each differing line is prefixed PlotSet.
            GenerateObjectProperties(plotset, defplotset, "PlotSet.", false);
            Append(0, "");
        }

        private void GenerateNotes()
        {
            Append(3, "// Notes");
            // A model note is written only when it is non-empty.
            if (model.Notes != null && model.Notes != "")
            {
                // Notes become verbatim strings, so each quote is doubled: the note say "hi"
                // becomes @"say ""hi""".
                Append(3, "Notes = @\"" + model.Notes.Replace("\"", "\"\"") + "\";");
            }

            foreach (TObject obj in model.Objects.Values)
            {
                if (obj.Notes != null && obj.Notes != "")
                {
                    Append(3, obj.Name + ".Notes = @\"" + obj.Notes.Replace("\"", "\"\"") + "\";");
                }
            }
        }

        private void GenerateFinalProc(string comment)
        {
        }

        private void GenerateInitSimProc(string comment)
        {
            Append(0, "");
            Append(2, "// " + comment);
            Append(2, "public override void InitSim(SimSet settings)");
            Append(2, "{");

            // Top-level settings come first, then the preset, then the profile.
            GenerateSimSettings();
            GenerateSimPresetSettings();
            GenerateSimProfileSettings();

            Append(2, "}");
        }

        private void GenerateInitFitProc(string comment)
        {
            Append(0, "");
            Append(2, "// " + comment);
            Append(2, "public override void InitFit(FitSet settings)");
            Append(2, "{");

            GenerateFitSettings();

            Append(2, "}");
        }

        private void GenerateSimSettings()
        {
            SimSet settings    = model.Simulator.Settings;
            SimSet defsettings = defmodel.Simulator.Settings;

            // Xend is zeroed on the model's own settings before comparison, so it is written only
            // when the default is nonzero, and the model keeps the zero afterwards.
            settings.Xend = 0;
            // Only value-typed members are compared here, so reference-typed members such as
            // Preset and Profile are left to their own passes.
            GenerateObjectProperties(settings, defsettings, "settings.", true);
        }

        private void GenerateSimProfileSettings()
        {
            Profile profile    = model.Simulator.Settings.Profile;
            Profile defprofile = defmodel.Simulator.Settings.Profile;
            
            GenerateObjectProperties(profile, defprofile, "settings.Profile.", false);
        }

        private void GenerateSimPresetSettings()
        {
            Preset pre = model.Simulator.Settings.Preset;
            // The three named presets are written as one assignment, and Standard writes nothing;
            // any other preset falls through to a member-by-member comparison with the default
            // preset.
            if (pre.IsEquivalent(Preset.Standard)) return;
            if (pre.IsEquivalent(Preset.Profiling))
            {
                Append(3, "settings.Preset = Preset.Profiling;");
                return;
            }
            if (pre.IsEquivalent(Preset.Fitting))
            {
                Append(3, "settings.Preset = Preset.Fitting;");
                return;
            }

            Preset preset    = model.Simulator.Settings.Preset;
            Preset defpreset = defmodel.Simulator.Settings.Preset;
            GenerateObjectProperties(preset, defpreset, "settings.Preset.", false);
        }

        private void GenerateFitSettings()
        {
            FitSet settings    = model.Fitter.Settings;
            FitSet defsettings = defmodel.Fitter.Settings;

            // Only value-typed fit settings are compared and written.
            GenerateObjectProperties(settings, defsettings, "settings.", true);
        }

        /// <summary>
        /// Compares obj with defobj through obj's public instance fields and then its properties,
        /// appending prefix, member name and value for each difference; defobj must have obj's
        /// runtime type or a derived one, since the same reflection info reads both.
        /// </summary>
        private void GenerateObjectProperties(Object obj, Object defobj, string prefix, bool valueTypeOnly)
        {
            Type type = obj.GetType();
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
            PropertyInfo[] props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            object value;
            object defval;
            string strval;
            bool   same;

            //--------------------------------------------
            // Fields
            //--------------------------------------------

            foreach (FieldInfo field in fields)
            {
                // When valueTypeOnly is set, members of reference type are skipped; otherwise
                // every public member is compared.
                if (field.FieldType.IsValueType || (!valueTypeOnly))
                {
                    value  = field.GetValue(obj);
                    defval = field.GetValue(defobj);
                    strval = "";
                    same   = CompareValues(value, defval, out strval);
                    if (!same)
                    {
                        Append(3, prefix + field.Name + " = " + strval + ";");
                    }
                }
            }

            //--------------------------------------------
            // Properties
            //--------------------------------------------

            foreach (PropertyInfo prop in props)
            {
                if (prop.PropertyType.IsValueType || (!valueTypeOnly))
                {
                    // Properties are read with no index arguments.
                    value  = prop.GetValue(obj, null);
                    defval = prop.GetValue(defobj, null);
                    strval = "";
                    same   = CompareValues(value, defval, out strval);
                    if (!same)
                    {
                        Append(3, prefix + prop.Name + " = " + strval + ";");
                    }
                }
            }
        }
    }
}
