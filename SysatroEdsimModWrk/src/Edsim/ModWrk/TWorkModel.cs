using System.Collections.Generic;
using System.Linq;

using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.FileLib;
using Sysatro.Edsim.ModFit;

namespace Sysatro.Edsim.ModWrk
{
  /// <summary>
  /// A model together with its simulator, fitter and per-application XML, plus factory methods that
  /// create models from XML, DLLs or C# source.
  /// </summary>
  public class TWorkModel : TModel
  {
    public Simulator Simulator; 
    public Fitter Fitter; 
    public Dictionary<string, string> AppXML;

    // Initialize simulation

    public virtual void InitSim(SimSet settings) 
    {
    }

    // Initialize fitting

    public virtual void InitFit(FitSet settings) 
    {
    }

    // Run simulation

    public void Run(SimMode mode = SimMode.Standard)
    {
      // Bayes is copied from the fitter settings before every run, so changes to those settings
      // take effect on the next Run or Fit.
      Bayes = Fitter.Settings.Bayes;
      Simulator.Run(mode, false);
    }

    // Fit model

    public void Fit()
    {
      Bayes = Fitter.Settings.Bayes;
      Fitter.Run();
    }

    // Constructor

    public TWorkModel() { }

    // Build model

    public override void Build(bool initObjects = true)
    {
      base.Build(initObjects);

      // Subclasses' InitSim and InitFit run here on every Build, but an existing simulator and
      // fitter are kept.
      CreateSimfit();
      // Application data already loaded is kept.
      if (AppXML == null) AppXML = new Dictionary<string, string>();
    }
    
    // Rebuild model (keeps the objects created)

    public void Rebuild(bool initObjects = true)
    {
      // Save objects 

      List<TObject> cache = new List<TObject>();
      // Objects are copied out before the clear, because clearing empties the dictionary being
      // iterated.
      cache.AddRange(Objects.Values);

      // Clean the model

      Objects.Clear();
      Symbols.Clear();
      Externals.Clear();

      // Restore the objects

      foreach (TObject obj in cache) {
        // Objects are re-added under their own Name, which may differ from the key they had
        // before.
        AddObject(obj.Name, obj);
      }

      // Rebuild the model

      Build(initObjects);
    }


    // Create simulator and fitter

    public void CreateSimfit()
    {
      // Set model simulator

      if (Simulator == null) {
        Simulator = new Simulator();            // Create model simulator
        Simulator.Build(this);                  // Build simulator
      }

      // Set model fitter

      if (Fitter == null) {
        Fitter = new Fitter();                  // Create parameter fitter
        Fitter.Build(this, Simulator);          // Build fitter
      }

      // Initialize simulation

      InitSim(Simulator.Settings);

      // Initialize fitting

      InitFit(Fitter.Settings);
    }
    
    // Predict size of output matrix to avoid excessive memory allocations

    public long PredictOutputCount() 
    {
      // Example: Xres 100, 2 events, 5 observations and 3 differential variables give
      // 100+1+8+6+5+10 = 130.
      int ne = Events.Count;
      int no = Observations.Count;
      int np = DifVariables.Count;
      int n = Simulator.Settings.Xres;
      return n + 1 + 4 * ne + np * ne + no + 10;
    }

    // Generate XML output

    public string GetXML()
    {
      return GetXML(GetType().Name);
    }

    public string GetXML(bool reset)
    {
      return GetXML(GetType().Name, reset);
    }

    // Generate model XML with user output

    public string GetXML(string className, bool reset = true)
    {
      // Unless told otherwise, Reset runs before export, so the model's current state is reset by
      // this call.
      if (reset) Reset();

      XmlGenerator gen = new XmlGenerator(this, className);
      gen.Generate();

      return gen.Code;
    }

    // Generate C# code 

    public string GetCSH()
    {
      return GetCSH(GetType().Name);
    }
    
    // Generate model C# code

    public string GetCSH(string className)
    {
      Reset();

      CshGenerator gen = new CshGenerator(this, className);
      gen.Generate();

      return gen.Code;
    }

    // Create model from XML file

    public static TWorkModel CreateFromXML(string file)
    {
      string xml = file.ReadFile();
      // A null from ReadFile gives a null model; no exception is raised.
      if (xml != null) {
        return CreateFromXMLString(xml);
      }
      return null;
    }

    // Create model from XML string

    public static TWorkModel CreateFromXMLString(string xml)
    {
      ModGenerator gen = new ModGenerator(xml);
      gen.Generate();
      return gen.Model;
    }

    // Create model from DLL

    public static TWorkModel CreateFromDLL(string file)
    {
      DllLoader dll = new DllLoader(file);
      dll.Load();
      return dll.Model;
    }

    // Compile and create model from CSH

    public static bool CompileCSH(string file, out string errors)
    {
      DllGenerator co = new DllGenerator(file);
      co.Generate();
      errors = co.Errors;
      return co.Success;
    }

    // Transfer the state of one object to another object

    public static void CopyObjectState(TObject src, TObject dst)
    {
      // Make sure symbol access is completed
      
      if (src.Symbols.Count == 0) src.Reflect();
      if (dst.Symbols.Count == 0) dst.Reflect();

      // Copy main object properties

      dst.Interactant = src.Interactant;

      if (src.Substance != null) {
        dst.Substance = new TSubstance(src.Substance.Name, src.Substance.MolWeight);
      }

      // Copy custom events

      dst.Events.Clear();

      foreach (TEvent evt in src.Events) {
        // The last event argument is always 0, so event user data is not copied.
        dst.AddUnitEvent(evt.Eval, evt.Tnul, evt.Tdur, evt.Tint, evt.Nevt, 0);
      }

      // Copy external properties

      foreach (TSymbol sym in dst.Externals.Values) {
        // Every dst external and symbol must exist by the same name in src, or a
        // KeyNotFoundException is thrown.
        TSymbol oth = src.Externals[sym.Name];
        sym.ExtName = oth.ExtName;
      }

      // Copy symbol properties

      foreach (TSymbol sym in dst.Symbols.Values) {
        TSymbol oth = src.Symbols[sym.Name];

        sym.Axis = oth.Axis;
        sym.Color = oth.Color;
        sym.Line = oth.Line;
        // The unit is copied so the two symbols do not share one TUnit instance.
        sym.Unit = new TUnit(oth.Unit);
        sym.Value = oth.Value;
        sym.PopValue = oth.PopValue;
        sym.Vini = oth.Vini;
        sym.Vbak = oth.Vbak;
        sym.Vdef = oth.Vdef;

        // Copy parameter properties

        if (sym is TParameter) {
          TParameter par = (TParameter)sym;
          // This cast assumes the matching src symbol has the same kind as the dst symbol.
          TParameter opr = (TParameter)oth;
          par.Sdev = opr.Sdev;
          par.PopSdev = opr.PopSdev;
          par.Fitted = opr.Fitted;
          par.ReadOnly = opr.ReadOnly;
          par.LogDist = opr.LogDist;
          par.ScalerFactor = opr.ScalerFactor;
          par.ScalerFormat = opr.ScalerFormat;
          par.ScalerSymbol = opr.ScalerSymbol;
        }
        
        // Copy variable properties

        else if (sym is TVariable) {
          TVariable lev = (TVariable)sym;
          TVariable ovr = (TVariable)oth;
          lev.Observed = ovr.Observed;
          lev.PopValue = ovr.PopValue;
          lev.Observations.Clear();
          foreach (TObservation obs in ovr.Observations) {
            // Observations are re-added with the flag false, whereas loading from XML passes true.
            lev.AddObservation(obs.Tobs, obs.Value, false);
          }
        }
      }
    }


  }
}
