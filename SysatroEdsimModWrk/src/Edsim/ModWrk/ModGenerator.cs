/*
 * Builds a TWorkModel from an XML model description. The constructor parses the XML, and Generate
 * then reads fixed sections of the document in a set order: Objects, Properties, Link, Event,
 * Correlations, Observation, Plot, Slider/Output, Simulator, Fitter, Notes and Applications.
 * Objects are created by reflection from their type names. Dotted element names are resolved to an
 * object or symbol, and SetProperty converts each textual value according to its declared type
 * before assigning it. Properties are applied in two passes around linking, and simulator and
 * fitter settings are applied only after both have been created and built.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;

using Sysatro.Edsim.FileLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.NumLib.Fitting;

namespace Sysatro.Edsim.ModWrk
{
  /// <summary>
  /// Generate is meant to run once per instance; ClassName stays null until it has run, while Model
  /// exists from construction onward.
  /// </summary>
  public class ModGenerator
  {
    /// <summary>
    /// Parsed once in the constructor and then read by every Generate step.
    /// </summary>
    private XDocument doc;
    private TWorkModel model;
    private string className;

    public TWorkModel Model { get { return model; } }

    public string ClassName { get { return className; } }

    public ModGenerator(string xml)
    {
      // A malformed string throws here, before any model object is created.
      doc = XDocument.Parse(xml);
      model = new TWorkModel();
    }
    
    public void Generate()
    {
      // The root element's tag becomes the class name, so a document rooted at <MyModel> yields
      // "MyModel".
      className = doc.Root.Name.ToString();

      GenerateObjects();
      // Objects must already be added before PreLinkBuild, and the first property pass runs before
      // linking so that references, units and constant values are in place when objects are
      // connected.
      model.PreLinkBuild(true);
      GenerateProperties(false); 
      GenerateLinks();                // Link objects
      model.PostLinkBuild();
      GenerateEvents();
      GenerateCorrelations();
      GenerateObservations();
      // Together with the first pass, every property is assigned exactly once: this pass sets only
      // Double values on targets that are not TOptConstant, after events and observations exist.
      GenerateProperties(true);       // Set (override) initial values
      GeneratePlotSettings();         // Generate default plot settings
      GenerateReportSettings();       // Generate default report settings

      // The simulator is built before the fitter because Fitter.Build receives it; the Simulator
      // and Fitter setting sections below need both to exist.
      model.Simulator = new Simulator();            // Create model simulator
      model.Fitter = new Fitter();                  // Create parameter fitter
      model.Simulator.Build(model);                 // Build simulator
      model.Fitter.Build(model, model.Simulator);   // Build fitter

      GenerateSimulatorProperties();  // Generate default simulator properties 
      GenerateFitterProperties();     // Generate default fitter properties 

      GenerateNotes();
      GenerateAppXML();
      ValidateUnits();
    }

    // Generate model objects

    private void GenerateObjects()
    {
      // Generate system object

      model.AddObject("Sys", new TSystem());

      // Build list of model objects

      string name, type, asmb;
      Type objType;

      // Every element nested at any depth under Objects is one object, whose tag is its name; for
      // example, type="X" resolves to the class Sysatro.Edsim.ModObj.X in the ModObj assembly.
      foreach (XElement item in doc.Descendants("Objects").Descendants())
      {
        // Get object attributes

        name = item.Name.ToString();
        type = item.Attribute("type").Value;
        asmb = "Sysatro.Edsim.ModObj." + type + ",ModObj";
        // Type.GetType returns null when either the class or the assembly cannot be found, which
        // leads to the exception below.
        objType = Type.GetType(asmb);
        TObject obj = null;

        // Create object

        if (objType != null) {
          // The class needs a public parameterless constructor and must derive from TObject for
          // this cast to succeed.
          obj = (TObject)Activator.CreateInstance(objType);
        } else {
          throw new Exception(string.Format("Type {0} is not defined in the PKPD-Library.", type));
        }

        // Add object to model

        model.AddObject(name, obj);
      }
    }

    // Link model objects

    private void GenerateLinks()
    {
      string source;  // Source link point
      string target;  // Target link point

      TObject src;
      TObject dst;

      // Source and target are object names exactly as registered by GenerateObjects, including
      // "Sys".
      foreach (XElement item in doc.Descendants("Link"))
      {
        // Get link attributes

        source = item.Attribute("source").Value;
        target = item.Attribute("target").Value;

        // Connect objects

        src = model.Objects[source];
        dst = model.Objects[target];
        model.Link(src, dst);
      }
    }

    // Create correlations

    private void GenerateCorrelations()
    {
      // Generate inter-parameter correlations

      XElement cors = doc.Root.Element("Correlations");
      // The section is optional and is looked up only as a direct child of the root element.
      if (cors != null) {
        foreach (XElement cor in cors.Descendants("Correlation")) {
          string parm1 = cor.Attribute("parm1").Value;
          string parm2 = cor.Attribute("parm2").Value;
          double val = double.Parse(cor.Attribute("value").Value);
          model.SetCorrelation(parm1, parm2, val);
        }
      } 

      // Generate inter-partition correlations

      cors = doc.Root.Element("Porrelations");
      if (cors != null) {
        foreach (XElement cor in cors.Descendants("Porrelation")) {
          string parm1 = cor.Attribute("parm1").Value;
          string parm2 = cor.Attribute("parm2").Value;
          double val = double.Parse(cor.Attribute("value").Value);
          model.SetCorrelation(parm1, parm2, val, true);
        }
      } 
    }

    // Create observations

    private void GenerateObservations()
    {
      // The variable attribute must name a key in model.Variables; the exclude attribute is
      // optional, and without it the flag is left as AddObservation set it.
      foreach (XElement item in doc.Descendants("Observation"))
      {
        string var = item.Attribute("variable").Value;
        double tobs = double.Parse(item.Attribute("time").Value);
        double val = double.Parse(item.Attribute("value").Value);
        var obs = model.Variables[var].AddObservation(tobs, val, true);
        if (item.Attribute("exclude") != null) {
          obs.Exclude = bool.Parse(item.Attribute("exclude").Value);
        }
      }
    }

    // Create custom events

    private void GenerateEvents()
    {
      // Each event is attached to the object with the given name; as with observations, exclude is
      // applied only when present.
      foreach (XElement item in doc.Descendants("Event"))
      {
        string obj = item.Attribute("object").Value;
        double eval = double.Parse(item.Attribute("eval").Value);
        double tnul = double.Parse(item.Attribute("tnul").Value);
        double tdur = double.Parse(item.Attribute("tdur").Value);
        double tint = double.Parse(item.Attribute("tint").Value);
        int nevt = int.Parse(item.Attribute("nevt").Value);
        double udat = double.Parse(item.Attribute("udat").Value);
        var evt = model.Objects[obj].AddUnitEvent(eval, tnul, tdur, tint, nevt, udat);
        if (item.Attribute("exclude") != null) {
          evt.Exclude = bool.Parse(item.Attribute("exclude").Value);
        }
      }
    }

    // Generate property values

    private void GenerateProperties(bool values = false)
    {
      // Build list of model properties 

      string name, value, type;
      string[] tokens;

      // Element names take the form Object.Property (two parts) or Object.Symbol.Property (three
      // parts); the type attribute selects the conversion used in SetProperty.
      foreach (XElement item in doc.Descendants("Properties").Descendants())
      {
        // Get property attributes 

        name = item.Name.ToString();
        value = item.Attribute("value").Value;
        type = item.Attribute("type").Value;

        // Parse property symbol tokens 

        tokens = name.Split('.');

        // Get property reference

        object obj = null;
        string sname = "";
        string pname = "";

        // Example: <Sys.Name> gives sname "Sys" and pname "Name", looked up in model.Objects.
        if (tokens.Length == 2)
        {
          // Name of the object or the symbol 

          sname = tokens[0]; 

          // Name of the property 

          pname = tokens[1];

          // Get object or symbol 

          if (model.Objects.ContainsKey(sname))
          {
            obj = model.Objects[sname];
          }
          else
          {
            throw new UnknownObjectException(sname);
          }
        }
        else if (tokens.Length == 3)
        {
          // Name of the symbol

          sname = tokens[0] + "." + tokens[1];

          // Name of the symbol property

          pname = tokens[2];

          // Get symbol 

          if (model.Symbols.ContainsKey(sname))
          {
            // Example: <A.B.Value> gives symbol key "A.B" and property "Value"; regular symbols
            // take precedence over externals.
            obj = model.Symbols[sname];
          }
          else if (model.Externals.ContainsKey(sname))
          {
            obj = model.Externals[sname];
          }
          else
          {
            throw new UnknownSymbolException(sname);
          }
        }

        // Set or override the initial value

        if (values && type != "Double") continue;
        if (values && obj is TOptConstant) continue;
        if (!values && type == "Double" && !(obj is TOptConstant)) continue;

        SetProperty(obj, pname, value, type, item);
      }
    }

    // Generate plotting variables

    private void GeneratePlotSettings()
    {
      // Build list of model properties 

      string name, value, type;

      // Each tag is used whole as a property name on model.PlotSet, without any dot splitting.
      foreach (XElement item in doc.Descendants("Plot").Descendants())
      {
        // Get property attributes 

        name = item.Name.ToString();
        value = item.Attribute("value").Value;
        type = item.Attribute("type").Value;

        // Set object property

        SetProperty(model.PlotSet, name, value, type, item);
      }
    }

    // Generate Reporting variables

    private void GenerateReportSettings()
    {
      // Existing sliders and outputs are dropped, so the report lists only what the XML defines.
      model.ReportSet.Sliders.Clear();
      model.ReportSet.Outputs.Clear();


      // Generate sliders

      TSlider sli;
      foreach (XElement item in doc.Descendants("Slider"))
      {
        sli = new TSlider();
        string sym = item.Attribute("symbol").Value;
        // Only model.Symbols is searched here, not Externals.
        sli.Symbol = model.Symbols[sym];
        // The XML stores a 1-based event number, so evt="1" becomes index 0.
        sli.Evt = int.Parse(item.Attribute("evt").Value) - 1;
        sli.Log = bool.Parse(item.Attribute("log").Value);
        sli.Min = double.Parse(item.Attribute("min").Value);
        sli.Max = double.Parse(item.Attribute("max").Value);
        model.ReportSet.Sliders.Add(sli);
      }

      // Generate output evaluations

      TOutval outv;
      foreach (XElement item in doc.Descendants("Output"))
      {
        outv = new TOutval();
        string sib = item.Attribute("symbol").Value;
        outv.Symbol = model.Symbols[sib];
        model.ReportSet.Outputs.Add(outv);
      }
    }

    // Create simulator settings

    private void GenerateSimulatorProperties()
    {
      // Build list of model properties 

      string name, value, type;
      string[] tokens;

      // Tag forms: "Preset" sets Settings.Preset itself, "Preset.X" sets X on Settings.Preset,
      // "Profile.X" sets X on Settings.Profile, and any other name is set directly on Settings.
      foreach (XElement item in doc.Descendants("Simulator").Descendants())
      {
        // Get property attributes 

        name = item.Name.ToString();
        value = item.Attribute("value").Value;
        type = item.Attribute("type").Value;

        // Parse property symbol tokens 

        tokens = name.Split('.');

        // Get property reference 

        object obj = null;
        string pname = "";

        if (tokens[0] == "Preset")
        {
          if (tokens.Length == 1) {
            obj = model.Simulator.Settings;
            pname = tokens[0];
          } else {
            obj = model.Simulator.Settings.Preset;
            pname = tokens[1];
          }
        }
        else if (tokens[0] == "Profile")
        {
          obj = model.Simulator.Settings.Profile;
          pname = tokens[1];
        }
        else
        {
          obj = model.Simulator.Settings;
          pname = tokens[0];
        }

        // Set simulator property

        SetProperty(obj, pname, value, type, item);
      }

      // Runs after the loop, so any Xend value read from the XML is replaced by 0.
      model.Simulator.Settings.Xend = 0;
    }

    // Create fitter settings

    private void GenerateFitterProperties()
    {
      // Build list of model properties 

      string name, value, type;

      // Each tag is used whole as a property name on Fitter.Settings.
      foreach (XElement item in doc.Descendants("Fitter").Descendants())
      {
        // Get property attributes 

        name = item.Name.ToString();
        value = item.Attribute("value").Value;
        type = item.Attribute("type").Value;

        // Set object property

        SetProperty(model.Fitter.Settings, name, value, type, item);
      }
    }

    // Add notes to objects

    private void GenerateNotes()
    {
      // Generate object notes

      string name;
      string text;

      // An element with an empty name attribute holds the model's own notes; otherwise the name
      // selects the object that receives them.
      foreach (XElement item in doc.Descendants("Notes").Descendants())
      {
        name = item.Attribute("name").Value;
        // XML parsing normalizes line breaks to "\n", so Windows-style "\r\n" breaks are restored
        // here.
        text = item.Value.Replace("\n", "\r\n");  // Recover text lines

        if (name == null || name == "") {
          Model.Notes = text;
        } else {
          Model.Objects[name].Notes = text;
        }
      }
    }

    // Get application definitions

    private void GenerateAppXML()
    {
      // Generate application XML data

      Model.AppXML = new Dictionary<string, string>();
      
      // Only direct children count, and each is keyed by its local name; Dictionary.Add throws if
      // two children share a name.
      foreach (XElement item in doc.Descendants("Applications").Elements())
      {
        // MoveToContent positions the reader on the element, so ReadInnerXml returns only its
        // child markup, without the element's own tags.
        var app = item.CreateReader();
        app.MoveToContent();
        Model.AppXML.Add(item.Name.LocalName, app.ReadInnerXml());
      }
    }

    // Validate unit

    private void ValidateUnits()
    {
      TUnit unit;
      TQuantity quant;

      // Makes every unit used by a symbol available in the process-wide TQuantity.Quantities
      // table, which is shared by every model loaded in the process.
      foreach (TSymbol sym in model.Symbols.Values)
      {
        unit = null;

        if (sym is TParameter) {
          // For parameters, the base unit is registered rather than the displayed unit.
          unit = ((TParameter)sym).BaseUnit; // use base unit
        } else {
          unit = sym.Unit; 
        }

        // Expand quantity if not found 

        quant = sym.Quantity;

        if (!TQuantity.Quantities.ContainsKey(quant.Name)) {
          TQuantity.Quantities.Add(quant.Name, quant);
        }

        // Expand unit if not found 

        if (!quant.Units.ContainsKey(unit.Name)) {
          // The unit is added under its quantity only when no unit with that name exists, so an
          // existing entry is never replaced.
          quant.Add(new TUnit(unit));
        }

        // Set default unit if not set

        if (quant.DefUnit == null) {
          // The first unit seen for a quantity without a default becomes its default.
          quant.DefUnit = unit;
        }
      }
    }

    // Set object property

    private void SetProperty(object obj, string propname, string propvalue, string typename, XElement item)
    {
      object objval = null;

      // The typename comes from the element's type attribute; TUnit and TSubstance read extra
      // attributes from the same element, and any unlisted type name is resolved as a reference to
      // a model object or symbol.
      switch (typename) {
        case "String":
          objval = propvalue;
          break;
        case "Boolean":
          objval = bool.Parse(propvalue);
          break;
        case "Int32":
          objval = int.Parse(propvalue);
          break;
        case "Double":
          objval = double.Parse(propvalue);
          break;
        case "DateTime":
          objval = TimeUtils.ParseDate(propvalue);
          break;
        case "TUnit":
          double factor = double.Parse(item.Attribute("factor").Value);
          bool ismolar = bool.Parse(item.Attribute("ismolar").Value);
          string quant = item.Attribute("quantity").Value;
          string desc = item.Attribute("description").Value;
          TQuantity q;
          // An existing quantity is reused so that units share one instance; a newly created
          // quantity is not registered here, because ValidateUnits adds symbols' quantities later.
          if (TQuantity.Quantities.ContainsKey(quant)) {
            q = TQuantity.Quantities[quant];
          } else {
            q = new TQuantity(quant, desc);
          }
          objval = new TUnit(q, propvalue, factor, ismolar);
          break;
        case "TSubstance":
          double molweight = double.Parse(item.Attribute("molweight").Value);
          objval = new TSubstance(propvalue, molweight);
          break;
        case "Preset":
          // Text other than these three names leaves objval null.
          switch (propvalue) {
            case "Standard": objval = Preset.Standard; break;
            case "Profiling": objval = Preset.Profiling; break;
            case "Fitting": objval = Preset.Fitting; break;
          }
          break;
        case "LevelDetect":
          // Enum.Parse matches names case-sensitively, also accepts numeric text, and throws on an
          // unknown name.
          objval = Enum.Parse(typeof(LevelDetect), propvalue);
          break;
        case "PeakDetect":
          objval = Enum.Parse(typeof(PeakDetect), propvalue);
          break;
        case "IntMethod":
          objval = Enum.Parse(typeof(IntMethod), propvalue);
          break;
        case "FitMethod":
          objval = Enum.Parse(typeof(FitMethod), propvalue);
          break;
        case "EWeighting":
          objval = Enum.Parse(typeof(EWeighting), propvalue);
          break;
        case "EGradient":
          objval = Enum.Parse(typeof(EGradient), propvalue);
          break;
        default:
          objval = TModelObjectRef(typename, propvalue);
          break;
      }

      // Set property value 

      ReflectionHelper.SetMember(obj, propname, objval);
    }

    // Reference a model object

    private object TModelObjectRef(string typename, string propvalue)
    {
      // Handle system object 
      
      if (typeof(TSystem).Name == typename) {
        // The system object is returned directly rather than being looked up by the value text.
        return model.Sys;
      }

      // Get type of identifier

      string asmb = "Sysatro.Edsim.ModObj." + typename + ",ModObj";
      // When the class is not in ModObj, t is null and IsAssignableFrom(null) returns false, so
      // resolution falls through to the ModLib symbol check.
      Type t = Type.GetType(asmb);

      // Handle object

      if (typeof(TObject).IsAssignableFrom(t))
      {
        if (model.Objects.ContainsKey(propvalue)) {
          return model.Objects[propvalue];
        }
        throw new UnknownObjectException(propvalue);
      }

      // Handle symbol

      asmb = "Sysatro.Edsim.ModLib." + typename + ",ModLib";
      t = Type.GetType(asmb);

      // Symbol names are resolved in Symbols first and then in Externals, matching the three-part
      // property names.
      if (typeof(TSymbol).IsAssignableFrom(t))
      {
        if (model.Symbols.ContainsKey(propvalue))
        {
          return model.Symbols[propvalue];
        }
        if (model.Externals.ContainsKey(propvalue))
        {
          return model.Externals[propvalue];
        }
        throw new UnknownSymbolException(propvalue);
      }

      // A type that is neither a TObject nor a TSymbol yields a null value for the property.
      return null;
  
    }

  }
}
