/*
 * Serializes a work model into an XML document by writing, under a root element named after the
 * model class, the model's parts and the settings that differ from their counterparts in defmodel.
 * Generate is the single entry point: it appends fixed branches in order (objects, links,
 * properties, correlations, observations, events, plot, report, simulator, fitter, notes,
 * applications) and then calls WriteXML. Every branch is built on the shared doc, model and
 * defmodel held by the base Generator. Property branches are sparse: an element built for each
 * property is handed to CompareValues and appended only when that call reports the value unequal
 * to the defmodel value, so properties left at their default are not written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Sysatro.Edsim.FileLib;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.NumLib;

namespace Sysatro.Edsim.ModWrk
{
    public class XmlGenerator : Generator
    {
        /// <summary>
        /// Uses the runtime type name of the model as the root element name, so a subclass of
        /// TWorkModel produces a root named after that subclass.
        /// </summary>
        public XmlGenerator( TWorkModel model )
            : base( model, model.GetType().Name )
        { }

        public XmlGenerator( TWorkModel model, string className )
            : base( model, className )
        { }

        /// <summary>
        /// Builds the whole tree and writes it once at the end; the order of the calls below fixes
        /// the order of the child elements under the root.
        /// </summary>
        public void Generate()
        {
            XmlElement root = (XmlElement)doc.AppendChild( doc.CreateElement( className ) );

            #region // Objects
            GenerateObjects( root );
            #endregion

            #region // Links
            GenerateLinks( root );
            #endregion

            #region // Properties et al.
            GenerateProperties( root );
            GenerateCorrelations( root );
            GenerateObservations( root );
            #endregion

            #region // Event trees
            GenerateEvents( root );
            #endregion

            #region // Plot definitions
            XmlElement plots = (XmlElement)root.AppendChild( doc.CreateElement( "Plot" ) );
            GeneratePlotSettings( plots );
            #endregion

            #region // Report sliders / outputs
            GenerateReportSettings( root );
            #endregion

            #region // Simulator
            XmlElement sim = (XmlElement)root.AppendChild( doc.CreateElement( "Simulator" ) );
            GenerateSimSettings( sim );
            GenerateSimPresetSettings( sim );
            GenerateSimProfileSettings( sim );
            #endregion

            #region // Fitter
            XmlElement fit = (XmlElement)root.AppendChild( doc.CreateElement( "Fitter" ) );
            GenerateFitSettings( fit );
            #endregion

            #region // Notes
            GenerateNotes( root );
            #endregion

            #region // Application stuff
            GenerateAppXML( root );
            #endregion

            // Runs only after every branch is attached, so the written output is the finished
            // tree.
            WriteXML();
        }

        /// <summary>
        /// Lists each object as an element named by the object's own name, with its runtime type as
        /// the "type" attribute, so object names must be valid XML element names or CreateElement
        /// throws.
        /// </summary>
        private void GenerateObjects( XmlElement root )
        {
            XmlElement branch = (XmlElement)root.AppendChild( doc.CreateElement( "Objects" ) );

            // The test below compares exact runtime types, so only objects whose type is TSystem
            // itself are skipped, not objects of a type derived from it.
            foreach (TObject obj in model.Objects.Values)
                // no need to explicitly instantiate the system object
                if ( obj.GetType() != typeof( TSystem ) )
                {
                    var o = doc.CreateElement( obj.Name );
                    o.SetAttribute( "type", obj.GetType().Name );
                    branch.AppendChild( o );
                }
        }

        /// <summary>
        /// Writes one Link element per link, naming its source and target objects by name and not
        /// by position.
        /// </summary>
        private void GenerateLinks( XmlElement root )
        {
            XmlElement branch = (XmlElement)root.AppendChild( doc.CreateElement( "Links" ) );

            foreach (Link link in model.Links)
            {
                var l = doc.CreateElement( "Link" );
                l.SetAttribute( "source", link.source.Name );
                l.SetAttribute( "target", link.target.Name );
                branch.AppendChild( l );
            }
        }

        /// <summary>
        /// Writes object properties first and then symbol properties, one pass per symbol type;
        /// each pass matches the exact runtime type, so a symbol is written only in the pass for
        /// its own type, and the final TSymbol pass covers the model's Externals instead.
        /// </summary>
        private void GenerateProperties( XmlElement root )
        {
            XmlElement branch = (XmlElement)root.AppendChild( doc.CreateElement( "Properties" ) );

            GenerateObjectProperties( branch );
            GenerateSymbolProperties<TOptConstant>( branch );
            GenerateSymbolProperties<TEvtConstant>( branch );
            GenerateSymbolProperties<TConstant>( branch );
            GenerateSymbolProperties<TParameter>( branch );
            GenerateSymbolProperties<TVariable>( branch );
            GenerateSymbolProperties<TIntVariable>( branch );
            GenerateSymbolProperties<TTabVariable>( branch );
            GenerateSymbolProperties<TDifVariable>( branch );
            GenerateSymbolProperties<TSymbol>( branch );
        }

        /// <summary>
        /// For each object, reads every property listed in its Props by reflection from both the
        /// object and the defmodel object of the same name, and writes it as an element named
        /// "Object.Property" only when CompareValues reports a difference.
        /// </summary>
        private void GenerateObjectProperties( XmlElement objectProps )
        {
            foreach (TObject obj in model.Objects.Values)
            {
                TObject defobj = defmodel.Objects[obj.Name];
                foreach (string prop in obj.Props)
                {
                    object value = ReflectionHelper.GetProperty( obj, prop );
                    object defvalue = ReflectionHelper.GetProperty( defobj, prop );
                    XmlElement element = doc.CreateElement( obj.Name + "." + prop );
                    var equal = CompareValues( value, defvalue, element );
                    // When Interactant is true the element is written even if it matches the
                    // default; the cast assumes Interactant holds a bool.
                    if (prop == "Interactant" && (bool)value )
                        // forcibly set for Connector objects; useless to save
                        equal = false;
                    if ( !equal )
                        objectProps.AppendChild( element );

                }
            }
        }

        /// <summary>
        /// Collects the entries for type T, then for each one writes its differing properties as
        /// elements named "Key.Property"; the four Unit* values in initProps are left out for
        /// read-only symbols.
        /// </summary>
        private void GenerateSymbolProperties<T>( XmlElement symbolProps )
        {
            Dictionary<string, TSymbol> en, defen; // entries
            string[] initProps = new string[] 
            {
                "UnitValue", "UnitPopValue", "UnitSdev", "UnitPopSdev"
            };
            // Externals are compared against defmodel's Externals, while typed symbols are
            // filtered from model.Symbols and compared against all of defmodel.Symbols by key.
            if (typeof( T ) == typeof( TSymbol ))
            {
                en = model.Externals;
                defen = defmodel.Externals;
            }
            else
            {
                en = new Dictionary<string, TSymbol>();
                foreach (var kvp in model.Symbols)
                    if (kvp.Value.GetType() == typeof( T ))
                        en.Add( kvp.Key, kvp.Value);
                defen = defmodel.Symbols;
            }
            foreach (var kvp in en)
            {
                // When defmodel has no entry with the same key, the symbol is compared with
                // itself.
                TSymbol sym = kvp.Value, defsym = kvp.Value;
                if (defen.ContainsKey( kvp.Key ))
                    defsym = defen[kvp.Key];
                // Despite its name, this is true only when the symbol has a unit and that unit is
                // not equivalent to the default symbol's unit.
                bool sameUnit = sym.Unit != null && !sym.Unit.IsEquivalent( defsym.Unit );
                foreach (string prop in sym.Props)
                    if ( !(sym.ReadOnly && initProps.Contains( prop )) )
                    {
                        object value = ReflectionHelper.GetProperty( sym, prop );
                        object defvalue = ReflectionHelper.GetProperty( defsym, prop );

                        // For parameters the Unit property is compared through BaseUnit on both
                        // sides, while the element keeps the name "Key.Unit".
                        if (sym is TParameter && prop == "Unit")
                        {
                        value = ReflectionHelper.GetProperty( sym, "BaseUnit" );
                        defvalue = ReflectionHelper.GetProperty( defsym, "BaseUnit" );
                        }

                        XmlElement element = doc.CreateElement( kvp.Key + "." + prop );
                        bool equal = CompareValues( value, defvalue, element );
                        // For Unit-prefixed numeric properties such as UnitValue, a difference in
                        // unit forces the value to be written: with UnitValue 5 on both sides but
                        // units not equivalent, equal becomes false and the element is kept; if
                        // both values are 0 the normal comparison stands.
                        if (prop != "Unit" && prop.Substring( 0, 4 ) == "Unit")  // unit value vs unit string
                            if ( sameUnit && ((double)value != 0 || (double)defvalue != 0) )
                                equal = false;
                        if ( !equal )
                            symbolProps.AppendChild( element );
                    }
            }
        }

        /// <summary>
        /// Generates correlations and porrelations
        /// </summary>
        /// <param name="root"></param>
        private void GenerateCorrelations( XmlElement root )
        {
            // Each entry's key is a pair of parameter names, written as parm1 and parm2 with the
            // entry's value; correlations and porrelations go into sibling branches with the same
            // layout.
            XmlElement branch = (XmlElement)root.AppendChild( doc.CreateElement( "Correlations" ) );

            foreach (var kvp in model.Corr)
            {
                var corr = doc.CreateElement( "Correlation" );
                corr.SetAttribute( "parm1", kvp.Key.Item1 );
                corr.SetAttribute( "parm2", kvp.Key.Item2 );
                corr.SetAttribute( "value", kvp.Value.ToString() );
                branch.AppendChild( corr );
            }

            branch = (XmlElement)root.AppendChild( doc.CreateElement( "Porrelations" ) );

            foreach (var kvp in model.Porr)
            {
                var corr = doc.CreateElement( "Porrelation" );
                corr.SetAttribute( "parm1", kvp.Key.Item1 );
                corr.SetAttribute( "parm2", kvp.Key.Item2 );
                corr.SetAttribute( "value", kvp.Value.ToString() );
                branch.AppendChild( corr );
            }
        }

        /// <summary>
        /// Writes one Observation per observation of every variable, identified by the variable's
        /// FullName and holding the time and value from UnitTobs and UnitValue.
        /// </summary>
        private void GenerateObservations( XmlElement root )
        {
            XmlElement branch = (XmlElement)root.AppendChild( doc.CreateElement( "Observations" ) );

            foreach (TVariable var in model.Variables.Values)
                foreach (TObservation obs in var.Observations)
                {
                    var o = doc.CreateElement( "Observation" );
                    o.SetAttribute( "variable", var.FullName );
                    o.SetAttribute( "time", obs.UnitTobs.ToString() );
                    o.SetAttribute( "value", obs.UnitValue.ToString() );
                    // The exclude attribute is written only when true, so a missing attribute
                    // stands for false.
                    if ( obs.Exclude )
                        o.SetAttribute( "exclude", obs.Exclude.ToString() );
                    branch.AppendChild( o );
                }
        }

        /// <summary>
        /// Generates Event tree settings
        /// </summary>
        private void GenerateEvents( XmlElement root )
        {
            XmlElement branch = (XmlElement)root.AppendChild( doc.CreateElement( "Events" ) );

            // Each event is written with its owning object's name and its Eval, Tnul, Tdur, Tint,
            // Nevt and Udat values; exclude again appears only when true.
            foreach (TObject obj in model.Objects.Values)
                foreach (TEvent evt in obj.Events)
                {
                    // The object's SetEvent and GetEvent calls wrap the reads of evt, with
                    // GetEvent called again with true after the element is appended, so the order
                    // of these calls around the attribute reads is kept.
                    obj.SetEvent( evt, true ); obj.GetEvent( evt, false );
                    var e = doc.CreateElement( "Event" );
                    e.SetAttribute( "object", obj.Name );
                    e.SetAttribute( "eval", evt.Eval.ToString() );
                    e.SetAttribute( "tnul", evt.Tnul.ToString() );
                    e.SetAttribute( "tdur", evt.Tdur.ToString() ); 
                    e.SetAttribute( "tint", evt.Tint.ToString() ); 
                    e.SetAttribute( "nevt", evt.Nevt.ToString() ); 
                    e.SetAttribute( "udat", evt.Udat.ToString() ); 
                    if ( evt.Exclude )
                        e.SetAttribute( "exclude", evt.Exclude.ToString() );
                    branch.AppendChild( e );
                    obj.GetEvent( evt, true );
                }
        }

        /// <summary>
        /// Generates plot definitions
        /// </summary>
        private void GeneratePlotSettings( XmlElement parent )
        {
            // Writes all public members of the plot set that differ from defmodel's, unprefixed,
            // into the Plot element created by Generate.
            TPlotSet obj = model.PlotSet, defobj = defmodel.PlotSet;
            GenerateObjectProperties( obj, defobj, parent, "", false );
        }

        /// <summary>
        /// Generates report sliders and outputs
        /// </summary>
        private void GenerateReportSettings( XmlElement root )
        {
            // Writes every report slider and output, identifying each by its symbol's FullName.
            XmlElement report = (XmlElement)root.AppendChild( doc.CreateElement( "Report" ) );

            XmlElement sliders = (XmlElement)report.AppendChild( doc.CreateElement( "Sliders" ) );
            foreach (TSlider s in model.ReportSet.Sliders)
            {
                var branch = doc.CreateElement( "Slider" );
                branch.SetAttribute( "symbol", s.Symbol.FullName );
                // The slider's Evt is written one higher than it is held, so an Evt of 0 is
                // written as "1".
                branch.SetAttribute( "evt", (s.Evt + 1).ToString() );
                branch.SetAttribute( "log", s.Log.ToString() );
                branch.SetAttribute( "min", s.Min.ToString() );
                branch.SetAttribute( "max", s.Max.ToString() );
                sliders.AppendChild( branch );
            }

            XmlElement outputs = (XmlElement)report.AppendChild( doc.CreateElement( "Outputs" ) );
            foreach (TOutval o in model.ReportSet.Outputs)
            {
                var branch = doc.CreateElement( "Output" );
                branch.SetAttribute( "symbol", o.Symbol.FullName );
                outputs.AppendChild( branch );
            }
        }

        /// <summary>
        /// The model-level note is written with an empty name, which keeps it apart from object
        /// notes, each named by its object; empty or null notes produce no element.
        /// </summary>
        private void GenerateNotes( XmlElement root )
        {
            XmlElement notes = (XmlElement)root.AppendChild( doc.CreateElement( "Notes" ) );

            if ( model.Notes != null && model.Notes != "" )
            {
                var branch = doc.CreateElement( "Note" );
                branch.SetAttribute( "name", "" );
                // Setting InnerXml parses the text as markup, so the note is wrapped in a CDATA
                // section and kept as text.
                branch.InnerXml = @"<![CDATA[" + model.Notes + @"]]>";
                notes.AppendChild( branch );
            }

            foreach (TObject obj in model.Objects.Values)
                if ( obj.Notes != null && obj.Notes != "" )
                {
                    var branch = doc.CreateElement( "Note" );
                    branch.SetAttribute( "name", obj.Name );
                    branch.InnerXml = @"<![CDATA[" + obj.Notes + @"]]>";
                    notes.AppendChild( branch );
                }
        }

        /// <summary>
        /// Unlike the other branches, Applications is created only when AppXML has entries; each
        /// key becomes an element name and its value is parsed as that element's inner XML.
        /// </summary>
        private void GenerateAppXML( XmlElement root )
        {
            if (model.AppXML.Count > 0)
            {
                XmlElement apps = (XmlElement)root.AppendChild( doc.CreateElement( "Applications" ) );
                foreach (var pair in model.AppXML)
                {
                    var branch = doc.CreateElement( pair.Key );
                    branch.InnerXml = pair.Value;
                    apps.AppendChild( branch );
                }
            }
        }

        /// <summary>
        /// Generates simulator settings
        /// </summary>
        private void GenerateSimSettings( XmlElement parent )
        {
            // Only value-typed members of the simulator settings are compared, so strings and
            // other reference-typed members are not written here.
            SimSet obj = model.Simulator.Settings, defobj = defmodel.Simulator.Settings;
            // Xend on the live model settings is set to 0 before the comparison, and the change
            // remains on the model after generation.
            obj.Xend = 0;  // force default
            GenerateObjectProperties( obj, defobj, parent, "", true );
        }

        /// <summary>
        /// Generates simulator profile settings
        /// </summary>
        private void GenerateSimProfileSettings( XmlElement parent )
        {
            // Profile members are written straight under Simulator with a "Profile." prefix in
            // their element names.
            Profile obj = model.Simulator.Settings.Profile, defobj = defmodel.Simulator.Settings.Profile;
            GenerateObjectProperties( obj, defobj, parent, "Profile.", false );
        }

        /// <summary>
        /// Generates simulator preset settings
        /// </summary>
        private void GenerateSimPresetSettings( XmlElement parent )
        {
            // A preset equivalent to one of the named presets is written as a single Preset
            // element whose value attribute holds the name, with no member detail.
            XmlElement preset = doc.CreateElement("Preset");

            Preset thePreset = model.Simulator.Settings.Preset;
            bool setPreset = false;

            if(thePreset.IsEquivalent(Preset.Standard) )
            {
                    preset.SetAttribute("value", "Standard");
                    preset.SetAttribute("type", "Preset");
                    setPreset = true;
                    return;
            }
            else if(thePreset.IsEquivalent(Preset.Profiling) )
            {
                    preset.SetAttribute("value", "Profiling");
                    preset.SetAttribute("type", "Preset");
                    setPreset = true;
            }
            else if(thePreset.IsEquivalent(Preset.Fitting))
            {
                    preset.SetAttribute( "value", "Fitting" );
                    preset.SetAttribute( "type", "Preset" );
                    setPreset = true;
            }

            // For a preset that matches none of the named ones, its differing members are written
            // one by one under Simulator with a "Preset." prefix instead.
            if(setPreset)
                parent.AppendChild(preset);
            else
            {
                    // create preset branch
                    Preset obj = model.Simulator.Settings.Preset, defobj = defmodel.Simulator.Settings.Preset;
                    GenerateObjectProperties( obj, defobj, parent, "Preset.", false );
            }
        }

        /// <summary>
        /// Generates fitting settings
        /// </summary>
        private void GenerateFitSettings( XmlElement parent )
        {
            // Like the simulator settings, only value-typed members of the fitter settings are
            // compared.
            FitSet obj = model.Fitter.Settings, defobj = defmodel.Fitter.Settings;
            GenerateObjectProperties( obj, defobj, parent, "", true );
        }

        /// <summary>
        /// Generates the public fields and properties of obj that differ from defobj
        /// </summary>
        private void GenerateObjectProperties( object obj, object defobj, XmlElement parent, string prefix, bool valueTypeOnly )
        {
            // Both objects are read through the members of obj's runtime type, so defobj must be
            // of that type or one derived from it for GetValue to succeed.
            Type type = obj.GetType();
            FieldInfo[] fields = type.GetFields( BindingFlags.Instance | BindingFlags.Public );
            PropertyInfo[] props = type.GetProperties( BindingFlags.Instance | BindingFlags.Public );

            // Fields are handled before properties, so in the output all differing fields come
            // before all differing properties; with valueTypeOnly set, any member whose declared
            // type is a reference type, string included, is skipped.
            foreach (FieldInfo field in fields)
                if ( field.FieldType.IsValueType || !valueTypeOnly )
                {
                    object value = field.GetValue( obj );
                    object defvalue = field.GetValue( defobj );
                    // The element name is the prefix followed by the member name, for example
                    // "Profile." plus a member name, and the element is attached only when
                    // CompareValues reports the two values unequal.
                    XmlElement element = doc.CreateElement( prefix + field.Name );
                    bool equal = CompareValues( value, defvalue, element );
                    if ( !equal )
                        parent.AppendChild( element );
                }

            foreach (PropertyInfo prop in props)
                if ( prop.PropertyType.IsValueType || !valueTypeOnly )
                {
                    object value = prop.GetValue( obj, null );
                    object defvalue = prop.GetValue( defobj, null );
                    XmlElement element = doc.CreateElement( prefix + prop.Name );
                    bool equal = CompareValues( value, defvalue, element );
                    if ( !equal )
                        parent.AppendChild( element );
                }
        }
    }
}
