/*
 * Holds a simulation model: named objects, their symbols gathered into model-wide dictionaries by
 * kind, links between objects, and time-sorted lists of events and observations. Build wires
 * everything in a fixed order: it collects objects (from the subclass's fields unless objects were
 * added beforehand) and sorts them by Order. PreLinkBuild then subscribes each object's overridden
 * hooks to the multicast events, runs Init and builds the dictionaries. Connect and Validate
 * follow, resolving each object's external symbols through the links, and PostLinkBuild expands
 * events and observations. For a run, Reset prepares state. CalcNorm, CalcDiff, CalcEvts and
 * CalcObs are the stepping entry points; the last two advance EventIndex and ObservationIndex
 * while entries match Sys.Time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Reflection;
using System.Collections.Concurrent;
using System.ComponentModel;
using Microsoft.Win32;

namespace Sysatro.Edsim.ModLib {
    // EdSim model class

public class TModel : MarshalByRefObject {

    // event sequencing

    public event ObjectProcHandler InitProc;
    /// <summary>
    /// HotwireFixedProcs clears and refills these events on every build, subscribing only objects
    /// that override the matching TObject method, in the enumeration order of Objects.
    /// </summary>
    public event ObjectProcHandler ConnectProc;
    public event ObjectProcHandler FinalProc;
    public event ObjectProcHandler ResetProc;
    public event ObjectProcHandler PreSimProc;
    public event ObjectProcHandler PreStepProc;
    public event ObjectProcHandler CalcNormProc;
    public event ObjectProcHandler CalcDiffProc;
    public event OutputProcHandler OutputProc;

    // debug event

    public event DebugProcHandler DebugProc;

    // task attributes

    public string Name { get; set; }
    /// <summary>
    /// AddObject replaces this whenever a TSystem is added, and every added object gets its Sys
    /// pointed here.
    /// </summary>
    public TSystem Sys = new TSystem();
    /// <summary>
    /// Index of the next unexecuted entry in Events; the Bak copies are the snapshot kept by
    /// StoreState and put back by RestoreState.
    /// </summary>
    public int EventIndex { get; set; }
    public int ObservationIndex { get; set; }
    private int EventIndexBak;
    private int ObservationIndexBak;

    public List<TEvent> Events { get; private set; }
    /// <summary>
    /// Cleared by ResetEvents; on every CalcDiff call each entry is set on its object and its Proc
    /// is run.
    /// </summary>
    public List<TEvent> ActiveEvents { get; private set; }
    public List<TObservation> Observations { get; private set; }
    public List<Link> Links { get; private set; }

    /// <summary>
    /// Every dictionary here compares keys case-insensitively; the symbol dictionaries are keyed by
    /// FullName. BuildLists rebuilds the per-kind ones, but not Symbols or Externals.
    /// </summary>
    public Dictionary<string, TObject> Objects { get; private set; }
    public Dictionary<string, TVariable> Variables { get; private set; }
    public Dictionary<string, TDifVariable> DifVariables { get; private set; }
    public Dictionary<string, TIntVariable> IntVariables { get; private set; }
    public Dictionary<string, TParameter> Parameters { get; private set; }
    public Dictionary<string, TConstant> Constants { get; private set; }
    public Dictionary<string, TOptConstant> OptConstants { get; private set; }
    public Dictionary<string, TEvtConstant> EvtConstants { get; private set; }
    public Dictionary<string, TSymbol> Externals { get; private set; }
    public Dictionary<string, TSymbol> Symbols { get; private set; }

    public TPlotSet PlotSet { get; private set; }
    public TReportSet ReportSet { get; private set; }

    public string Notes { get; set; }

    /// <summary>
    /// Keys are ordered pairs compared case-sensitively, so ("a","b") and ("b","a") are separate
    /// entries; Porr holds the pop=true values.
    /// </summary>
    public Dictionary<Tuple<string, string>, double> Corr { get; private set; }
    public Dictionary<Tuple<string, string>, double> Porr { get; private set; }
    public bool Bayes { get; set; }

    /// <summary>
    /// Snapshot of DifVariables taken by Reset, which must run before CalcDiff because the array is
    /// null until then; later changes to DifVariables are not seen until the next Reset.
    /// </summary>
    public TDifVariable[] DifVariablesArray;

    /// <summary>
    /// Set by ExpandEvents when any expanded event has a DelaySymbol, letting ResetEvents skip
    /// recomputing times.
    /// </summary>
    private bool HasDelays;

    /// <summary>
    /// Running number passed with each Debug message; Reset sets it back to 0.
    /// </summary>
    private int debugIndex;

    /// <summary>
    /// Set by Build: true when objects were already present, in which case Reflect and the model's
    /// own Init, Connect and Final are skipped.
    /// </summary>
    private bool dynamicMode;

    public bool DynamicMode {
        get { return dynamicMode; }
    }

    /// <summary>
    /// True only when every writable parameter's UnitValue exactly equals its UnitPopValue; also
    /// true when there are no writable parameters.
    /// </summary>
    public bool IsPopulation {
        get {
            foreach (TParameter parm in Parameters.Values.Where(p => !p.ReadOnly))
                if (parm.UnitValue != parm.UnitPopValue) return false;
            return true;
        }
    }

    // constructor

    public TModel() {
        // Lookups by name ignore case, so "Dose" and "dose" refer to the same object.
        Objects = new Dictionary<string, TObject>(StringComparer.InvariantCultureIgnoreCase);
        Externals = new Dictionary<string, TSymbol>(StringComparer.InvariantCultureIgnoreCase);
        Symbols = new Dictionary<string, TSymbol>(StringComparer.InvariantCultureIgnoreCase);
        Variables = new Dictionary<string, TVariable>(StringComparer.InvariantCultureIgnoreCase);
        DifVariables = new Dictionary<string, TDifVariable>(StringComparer.InvariantCultureIgnoreCase);
        IntVariables = new Dictionary<string, TIntVariable>(StringComparer.InvariantCultureIgnoreCase);
        Parameters = new Dictionary<string, TParameter>(StringComparer.InvariantCultureIgnoreCase);
        Constants = new Dictionary<string, TConstant>(StringComparer.InvariantCultureIgnoreCase);
        EvtConstants = new Dictionary<string, TEvtConstant>(StringComparer.InvariantCultureIgnoreCase);
        OptConstants = new Dictionary<string, TOptConstant>(StringComparer.InvariantCultureIgnoreCase);
        Events = new List<TEvent>();
        ActiveEvents = new List<TEvent>();
        Observations = new List<TObservation>();
        Links = new List<Link>();
        Corr = new Dictionary<Tuple<string, string>, double>();
        Porr = new Dictionary<Tuple<string, string>, double>();
        PlotSet = new TPlotSet();
        ReportSet = new TReportSet();
    }

    // object proc sequencing

    public virtual void Init() {
    }
    public virtual void Final() {
    }
    public virtual void Connect() {
    }
    public virtual void Build(bool initObjects = true) {
        // Order matters: Reflect fills Objects, ReOrder sorts them before handlers are subscribed,
        // Connect adds links that Validate then resolves and checks, and PostLinkBuild depends on
        // resolved symbols.
        dynamicMode = (Objects.Count > 0);
        if (!DynamicMode) Reflect();
        ReOrder();
        PreLinkBuild(initObjects);
        if (!DynamicMode) Connect();
        Validate();
        PostLinkBuild();
    }

    /// <summary>
    /// RestoreExternals runs first so each external field holds its own placeholder again before
    /// resolution; hooks are subscribed before InitObjects because that call raises InitProc.
    /// </summary>
    public void PreLinkBuild(bool initObjects = true) {
        RestoreExternals();
        HotwireFixedProcs();
        if (initObjects) InitObjects();
        if (!DynamicMode) Init();
        BuildLists();
    }

    /// <summary>
    /// ExpandObservations reads Variables filled by the earlier BuildLists; the final BuildLists
    /// picks up symbols that Connect or Final handlers may have changed.
    /// </summary>
    public void PostLinkBuild() {
        ConnectedObjects();
        FinalObjects();
        if (!DynamicMode) Final();
        ExpandEvents();
        ExpandObservations();
        HotwireDynamicProcs();
        Patches();
        BuildLists();
    }

    /// <summary>
    /// Adding a TSystem makes it the model's Sys. Adding anything else first adds a new TSystem
    /// named "Sys" when none is present, which also replaces Sys. A name already in Objects keeps
    /// its old entry, though obj is still renamed and bound to this model. Every call re-sorts
    /// Objects.
    /// </summary>
    public TObject AddObject(string name, TObject obj) {
        if (obj is TSystem) Sys = (TSystem) obj;
        else {
            if (!Objects.Values.Any(sys => sys is TSystem)) AddObject("Sys", new TSystem());
        }
        obj.Model = this;
        obj.Sys = Sys;
        obj.Name = name;
        if (!Objects.ContainsKey(name)) Objects.Add(name, obj);
        ReOrder();
        obj.Reflect();
        return obj;
    }

    public void ReplaceObject(string name1, string name2) {
        if (Objects.ContainsKey(name1) && Objects.ContainsKey(name2)) ReplaceObject(Objects[name1], Objects[name2]);
    }

    /// <summary>
    /// Links are rewired to obj2 before the removal, so RemoveObject, which drops every link
    /// touching obj1's name, no longer finds them unless both objects share a name.
    /// </summary>
    public void ReplaceObject(TObject obj1, TObject obj2) {
        foreach (Link link in Links) {
            if (link.source.Name == obj1.Name) link.source = obj2;
            if (link.target.Name == obj1.Name) link.target = obj2;
        }
        RemoveObject(obj1);
    }

    /// <summary>
    /// Matches are collected first because removing from Objects while enumerating it would throw.
    /// </summary>
    public void RemoveObject(bool inherit = false, params Type[] types) {
        List<TObject> objs = new List<TObject>();
        foreach (TObject obj in Objects.Values) if (obj.TypeOf(inherit, types)) objs.Add(obj);
        foreach (TObject obj in objs) RemoveObject(obj);
    }

    public void RemoveObject(params string[] names) {
        foreach (string name in names) if (Objects.ContainsKey(name)) RemoveObject(Objects[name]);
    }

    public void RemoveObject(params TObject[] objs) {
        foreach (TObject obj in objs) RemoveObject(obj);
    }

    /// <summary>
    /// Removes the object, its entries in the model-wide Symbols and Externals, and every link
    /// whose end has its name. The per-kind dictionaries such as Variables are only refreshed by
    /// BuildLists. Links is copied before removal because changing a list during foreach throws.
    /// </summary>
    public void RemoveObject(TObject obj) {
        if (Objects.ContainsKey(obj.Name)) Objects.Remove(obj.Name);
        foreach (TSymbol symbol in obj.Symbols.Values) if (Symbols.ContainsKey(symbol.FullName)) Symbols.Remove(symbol.FullName);
        foreach (TSymbol symbol in obj.Externals.Values) if (Externals.ContainsKey(symbol.FullName)) Externals.Remove(symbol.FullName);
        List<Link> temp = new List<Link>();
        foreach (Link link in Links) temp.Add(link);
        foreach (Link link in temp) {
            if (link.source.Name == obj.Name || link.target.Name == obj.Name)
                Links.Remove(link);
        }
    }

    /// <summary>
    /// Both bounds are inclusive: from 2 to 4 removes three symbols.
    /// </summary>
    public void RemoveSymbol(TSymbol[] symbols, int from, int to) {
        for (int i = from; i <= to; i++) RemoveSymbol(symbols[i]);
    }

    /// <summary>
    /// Removes the symbol from every model dictionary except Externals, then from its owning
    /// object.
    /// </summary>
    public void RemoveSymbol(TSymbol symbol) {
        if (Symbols.ContainsKey(symbol.FullName)) Symbols.Remove(symbol.FullName);
        if (Variables.ContainsKey(symbol.FullName)) Variables.Remove(symbol.FullName);
        if (DifVariables.ContainsKey(symbol.FullName)) DifVariables.Remove(symbol.FullName);
        if (IntVariables.ContainsKey(symbol.FullName)) IntVariables.Remove(symbol.FullName);
        if (Parameters.ContainsKey(symbol.FullName)) Parameters.Remove(symbol.FullName);
        if (Constants.ContainsKey(symbol.FullName)) Constants.Remove(symbol.FullName);
        if (EvtConstants.ContainsKey(symbol.FullName)) EvtConstants.Remove(symbol.FullName);
        if (OptConstants.ContainsKey(symbol.FullName)) OptConstants.Remove(symbol.FullName);
        symbol.Object.RemoveSymbol(symbol);
    }

    public void RemoveObjectLinkedTo(string name, bool source, bool inherit = false, params Type[] types) {
        if (Objects.ContainsKey(name)) RemoveObjectLinkedTo(Objects[name], source, inherit, types);
    }

    /// <summary>
    /// With source true, removes objects of the given types that link into lobj; with false,
    /// removes those lobj links to. Targets are collected first because RemoveObject edits Links.
    /// </summary>
    public void RemoveObjectLinkedTo(TObject lobj, bool source, bool inherit = false, params Type[] types) {
        List<TObject> objs = new List<TObject>();
        foreach (Link link in Links) {
            if (source) {
                if (link.target.Name == lobj.Name && link.source.TypeOf(inherit, types)) objs.Add(link.source);
            }
            else {
                if (link.source.Name == lobj.Name && link.target.TypeOf(inherit, types)) objs.Add(link.target);
            }
        }
        foreach (TObject obj in objs) RemoveObject(obj);
    }

    /// <summary>
    /// A pair absent from the map reads as 0 in GetCorrelation, so after
    /// SetCorrelation("a","b",0.5) a call to GetCorrelation("b","a") still returns 0.
    /// </summary>
    public void SetCorrelation(string parm1, string parm2, double corr, bool pop = false) {
        Tuple<string, string> parms = new Tuple<string, string>(parm1, parm2);
        if (pop) {
            if (!Porr.ContainsKey(parms)) Porr.Add(parms, corr);
            else Porr[parms] = corr;
        }
        else {
            if (!Corr.ContainsKey(parms)) Corr.Add(parms, corr);
            else Corr[parms] = corr;
        }
    }

    public double GetCorrelation(string parm1, string parm2, bool pop = false) {
        Tuple<string, string> parms = new Tuple<string, string>(parm1, parm2);
        if (pop) {
            if (Porr.ContainsKey(parms)) return Porr[parms];
            else return 0d;
        }
        else {
            if (Corr.ContainsKey(parms)) return Corr[parms];
            else return 0d;
        }
    }

    /// <summary>
    /// Each object rebuilds its own lists first, then the model copies them by FullName. Add throws
    /// on a duplicate name, ignoring case, so two objects must not produce the same FullName. Each
    /// variable resolves its dependency as it is added.
    /// </summary>
    public void BuildLists() {
        Variables.Clear();
        DifVariables.Clear();
        IntVariables.Clear();
        Parameters.Clear();
        OptConstants.Clear();
        EvtConstants.Clear();
        Constants.Clear();
        foreach (TObject obj in Objects.Values) obj.BuildLists();
        foreach (TObject obj in Objects.Values) {
            foreach (TVariable v in obj.Variables.Values) {
                Variables.Add(v.FullName, v);
                v.ResolveDependency();
            }
            foreach (TDifVariable v in obj.DifVariables.Values) DifVariables.Add(v.FullName, v);
            foreach (TIntVariable v in obj.IntVariables.Values) IntVariables.Add(v.FullName, v);
            foreach (TParameter v in obj.Parameters.Values) Parameters.Add(v.FullName, v);
            foreach (TConstant c in obj.Constants.Values) Constants.Add(c.FullName, c);
            foreach (TEvtConstant c in obj.EvtConstants.Values) EvtConstants.Add(c.FullName, c);
            foreach (TOptConstant c in obj.OptConstants.Values) OptConstants.Add(c.FullName, c);
        }
    }

    /// <summary>
    /// Undoes Resolve: each external drops its link and its placeholder is written back into the
    /// object's field of the same name. All symbols are then marked unresolved so they can be bound
    /// again.
    /// </summary>
    public void RestoreExternals() {
        foreach (TSymbol symbol in Externals.Values) {
            symbol.ExtSymbol = null;
            ReflectionHelper.SetField(symbol.Object, symbol.Name, symbol);
        }
        foreach (TSymbol symbol in Symbols.Values) {
            symbol.IsResolved = false;
        }
    }

    public void InitObjects() {
        if (InitProc != null) InitProc();
    }

    public void ConnectedObjects() {
        if (ConnectProc != null) ConnectProc();
    }

    public void FinalObjects() {
        if (FinalProc != null) FinalProc();
    }

    /// <summary>
    /// ResetEvents runs after ResetObjects, so a delay held in a variable is read at its reset
    /// value. The dif-variable array is taken last, from the current dictionary.
    /// </summary>
    public void Reset() {
        debugIndex = 0;
        ResetObjects();
        ResetEvents();
        ResetObservations();
        DifVariablesArray = DifVariables.Values.ToArray();
    }

    public void PreSim() {
        if (PreSimProc != null) PreSimProc();
    }

    public void CalcNorm() {
        // PreStep handlers always run before CalcNorm handlers.
        if (PreStepProc != null) PreStepProc();
        if (CalcNormProc != null) CalcNormProc();
    }

    public void CalcDiff() {
        // Every Delta starts from zero on each call, before events and CalcDiff handlers
        // contribute.
        for (int i = 0; i < DifVariablesArray.Length; i++) DifVariablesArray[i].Delta = 0d;
        foreach (TEvent evt in ActiveEvents) {
            evt.Object.SetEvent(evt, true);
            if (evt.Proc != null) evt.Proc();
        }
        if (CalcDiffProc != null) CalcDiffProc();
    }

    public void Output(OutType outtype, TDifVariable difvar) {
        OutputProc?.Invoke(outtype, difvar);
    }

    public void CalcEvts() {
        // The loop stops at the first event whose Time differs from Sys.Time. This requires Events
        // to be sorted and the clock to land exactly on each event time. All events sharing that
        // time run in list order.
        while (EventIndex < Events.Count && Events[EventIndex].Time == Sys.Time) {
            TEvent evt = Events[EventIndex];
            evt.Execute();
            EventIndex++;
        }
    }

    public void CalcObs() {
        // Same rule as CalcEvts: consecutive observations whose Time equals Sys.Time are executed
        // and the index moves past them.
        while (ObservationIndex < Observations.Count && Observations[ObservationIndex].Time == Sys.Time) {
            TObservation obs = Observations[ObservationIndex];
            obs.Execute();
            ObservationIndex++;
        }
    }

    public void Debug(string msg) { 
        if (DebugProc != null) DebugProc(debugIndex++, msg); 
    }

    public void Link(TObject source, TObject target) {
        string types;
        // The source's TargetAttribute must list a type the target is assignable to, and the
        // target's SourceAttribute must list one for the source. The exception carries the allowed
        // type names. The link is stored only after both checks and both resolution passes.
        if (!isCompatible(source, target, typeof(TargetAttribute), out types)) throw new LinkTargetException(source, target, types);
        if (!isCompatible(target, source, typeof(SourceAttribute), out types)) throw new LinkSourceException(source, target, types);
        Resolve(source, target, ExtLocation.Target);
        Resolve(target, source, ExtLocation.Source);
        Links.Add(new Link(source, target));
    }

    public void Link(string source, string target) {
        // An unknown name makes the dictionary indexer throw KeyNotFoundException.
        Link(Objects[source], Objects[target]);
    }

    /// <summary>
    /// Resolves symbols in whichever directions the link attributes allow, without recording a
    /// Link; a null object makes it do nothing.
    /// </summary>
    public void AutoResolve(TObject obj1, TObject obj2) {
        if (obj1 == null || obj2 == null) return;
        if (isCompatible(obj1, obj2)) {
            Resolve(obj1, obj2, ExtLocation.Target);
            Resolve(obj2, obj1, ExtLocation.Source);
        }
        if (isCompatible(obj2, obj1)) {
            Resolve(obj2, obj1, ExtLocation.Target);
            Resolve(obj1, obj2, ExtLocation.Source);
        }
    }

    /// <summary>
    /// Only variable values and the two indexes are saved; with roundTime, Tsim is first set from
    /// TimeUtils.FloatTime of the current time.
    /// </summary>
    public void StoreState(bool roundTime = false) {
        EventIndexBak = EventIndex;
        ObservationIndexBak = ObservationIndex;
        if (roundTime) Sys.Tsim.Value = TimeUtils.FloatTime(Sys.Time);
        Variables.Values.ToList().ForEach(v => v.Vbak = v.Value);
    }

    public void RestoreState() {
        EventIndex = EventIndexBak;
        ObservationIndex = ObservationIndexBak;
        Variables.Values.ToList().ForEach(v => v.Value = v.Vbak);
    }

    public TObject FindFirst(Type objType) {
        return Objects.Values.FirstOrDefault(obj => objType.IsAssignableFrom(obj.GetType()));
    }

    /// <summary>
    /// Matches the symbol's short Name with ordinal, case-sensitive equality, unlike the dictionary
    /// lookups.
    /// </summary>
    public TSymbol FindFirst(Type objType, string name) {
        TSymbol symb = null;
        TObject obj = FindFirst(objType);
        if (obj != null) symb = obj.Symbols.Values.FirstOrDefault(symbol => symbol.Name == name);
        return symb;
    }

    public TSymbol FindFirst(string name) {
        return Symbols.Values.FirstOrDefault(symbol => symbol.Name == name);
    }

    public T FindObject<T>(string name, bool alt=false) where T : TObject {
        // The name is compared case-sensitively; with alt, a miss returns the first object of type
        // T. Validate relies on this, passing a null name to get any BPatient.
        T obj = Objects.Where(kv => kv.Value is T && kv.Value.Name == name).Select(kv => kv.Value).FirstOrDefault() as T;
        if (obj == null) if (alt) obj = Objects.Where(kv => kv.Value is T).Select(kv => kv.Value).FirstOrDefault() as T;
        return obj;
    }

    public T FindSymbol<T>(string name, bool alt = true) where T : TSymbol {
        // alt defaults to true, so a FullName miss returns the first symbol of type T, which may
        // be an unrelated symbol.
        T obj = Symbols.Where(sym => sym.Value is T && sym.Value.FullName == name).Select(sym => sym.Value).FirstOrDefault() as T;
        if (obj == null) if (alt) obj = Symbols.Where(sym => sym.Value is T).Select(sym => sym.Value).FirstOrDefault() as T;
        return obj;
    }

    /// <summary>
    /// Returns defval when fullName, matched ignoring case, is not a known symbol.
    /// </summary>
    public double GetValue(string fullName, double defval=0d) {
        double value = defval;
        if (Symbols.ContainsKey(fullName)) value = Symbols[fullName].Value;
        return value;
    }

    public void SetValue(string fullName,  double value) {
        if (Symbols.ContainsKey(fullName)) Symbols[fullName].Value = value;
    }

    public object GetProp(object obj, string name) {
        return ReflectionHelper.GetProperty(obj, name);
    }

    public void SetProp(object obj, string name, object value) {
        ReflectionHelper.SetProperty(obj, name, value);
    }

    public static bool isCompatible(TObject source, TObject target) {
        string types;
        if (!isCompatible(source, target, typeof(TargetAttribute), out types)) return false;
        if (!isCompatible(target, source, typeof(SourceAttribute), out types)) return false;
        return true;
    }

    public static bool isCompatible(TObject source, TObject target, Type linkType, out string types) {
        bool match = false;
        types = "";
        // GetAttribute is asked to search inherited attributes. Without the attribute or its Types
        // list, the result is false and types stays empty.
        LinkAttribute att = (LinkAttribute)(ReflectionHelper.GetAttribute(source.GetType(), linkType, true));
        if (att == null || att.Types == null) return false;
        foreach (Type type in att.Types) {
            types = types + "," + type.Name;
            if (type.IsAssignableFrom(target.GetType())) match = true;
        }
        // Names are gathered with a leading comma that is dropped here: types A and B give ",A,B",
        // then "A,B".
        if (types != "") types = types.Substring(1);
        return match;
    }

    public bool Merge(TModel model) {
        // The prefix is empty when this model has no objects, otherwise the first free "Mnn_".
        // Merged objects are renamed and rebound to this model, and their Link objects are shared,
        // not copied. The result is always true.
        string prefix = NextModelPrefix();
        foreach (TObject obj in model.Objects.Values) {
            AddObject(prefix+obj.Name, obj);
        }
        foreach (Link link in model.Links) {
            Links.Add(link);
        }
        return true;
    }

    private void Resolve(TObject source, TObject target, ExtLocation extloc) {
        TSymbol symbol1;
        // Only externals for this side of the link are considered, and only those whose
        // interactant is unset or equals the target's.
        List<TSymbol> Externals = source.Externals.Values.Where(symbol => symbol.ExtLoc == extloc && (symbol.ExtInt == null || symbol.ExtInt == target.Interactant)).ToList();       
        foreach (TSymbol ext in Externals) {
            if (ext.ExtSymbol == null) {
                // The name is looked up among the target's own symbols, then its externals. A
                // match that is itself an external is followed to its bound symbol, or skipped
                // while still unbound, which is why AutoReLink repeats passes.
                if (target.Symbols.TryGetValue(ext.ExtName, out symbol1) || target.Externals.TryGetValue(ext.ExtName, out symbol1)) {
                    if (symbol1.ExtName != "") {
                        if (symbol1.ExtSymbol == null) continue;
                        symbol1 = symbol1.ExtSymbol;
                    }
                        // The found symbol must be of the external's type or a subtype. IsResolved
                        // stops a second external in the same pass from taking the same symbol.
                        // The binding is written into the source object's field by reflection.
                        if (!symbol1.IsResolved && ext.GetType().IsAssignableFrom(symbol1.GetType())) {
                        ext.ExtSymbol = symbol1;
                        symbol1.IsResolved = true;
                            ext.Field.SetValue(source, symbol1);
                        }
                    }
                }
         }
        // Clears the marks on the target's own symbols so later Resolve calls can bind them again.
        foreach (TSymbol symbol in target.Symbols.Values) symbol.IsResolved = false;
    }

    private int ReLink() {
        foreach (Link link in Links) {
            Resolve(link.source, link.target, ExtLocation.Target);
            Resolve(link.target, link.source, ExtLocation.Source);
        }

        // Returns how many model-wide externals are still unbound after one pass over all links.
        return Externals.Values.Count(symbol => symbol.ExtSymbol == null);
    }

    /// <summary>
    /// Repeats ReLink while the count keeps falling, since a chained external binds only after the
    /// symbol it points to. For example, counts 5, 2, 2 stop after the third pass and return 2.
    /// </summary>
    private int AutoReLink() {
        int unresolvedCount = Externals.Values.Count(symbol => symbol.ExtSymbol == null);
        if (unresolvedCount > 0) {
            int next = unresolvedCount;
            do {
                unresolvedCount = next;
                next = ReLink();
            } while (next < unresolvedCount);
        }
        return unresolvedCount;
    }

    /// <summary>
    /// Rebuilds Objects from the fields of the concrete model type, adding Sys first. A TObject
    /// field is added under its field name unless its type is exactly TSystem. An array field
    /// becomes one object per element, so a two-element field "Dose" gives "Dose_1" and "Dose_2".
    /// Null fields match neither test and are skipped.
    /// </summary>
    private void Reflect() {
        Objects.Clear();
        BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        FieldInfo[] fields = this.GetType().GetFields(flags);
        AddObject("Sys", this.Sys);
        foreach (FieldInfo field in fields) {
            Object prop = field.GetValue(this);
            if (prop is TObject && prop.GetType() != typeof(TSystem)) {
                AddObject(field.Name, (TObject) prop);
            }
            else if (prop is TObject[]) {
                for (int i = 0; i < ((TObject[]) prop).Length; i++) {
                    AddObject(field.Name + "_" + (i + 1), ((TObject[]) prop)[i]);
                }
            }
        }
    }

    private void ReOrder() {
        Dictionary<string, TObject> newObjects = new Dictionary<string, TObject>(StringComparer.InvariantCultureIgnoreCase);
        // OrderBy is stable, so objects with equal Order keep their previous relative order; each
        // variable's observations are sorted on the way.
        foreach (TObject obj in Objects.Values.OrderBy(ob => ob.Order)) {
            newObjects.Add(obj.Name, obj);
            foreach (TSymbol symbol in obj.Symbols.Values.Where(s => s is TVariable)) {
                TVariable var = symbol as TVariable;
                if (var != null) var.Observations.Sort();
            }
        }
        Objects = newObjects;
    }

    public void Validate() {
        // Falls back only when symbols stay unbound after relinking. A NoInstance type throws
        // here, and only on this path. Otherwise each unbound external is tried against its
        // object's LinkObject and then against the first BPatient, which may be null; AutoResolve
        // ignores null.
        if (AutoReLink() > 0) {
            // if unresolved external symbols, link to the background object
            BPatient bpatient = FindObject<BPatient>(null, true);
            foreach (TObject obj in Objects.Values) {
                if (ReflectionHelper.HasAttribute(obj.GetType(), typeof(NoInstanceAttribute), false)) 
                    throw new InstanceNotAllowedException(obj);
                foreach (TSymbol symb in obj.Externals.Values) {
                    if (symb.ExtSymbol == null) {
                        AutoResolve(obj.LinkObject, obj);
                        if (symb.ExtSymbol == null) AutoResolve(bpatient, obj);
                    }
                }
            }
        }            
        // check for failed auto connect
        if (AutoReLink() > 0) {
            // A second relink decides; any external still unbound throws, naming the first one
            // found.
            foreach (TObject obj in Objects.Values)
                foreach (TSymbol symb in obj.Externals.Values)
                    if (symb.ExtSymbol == null) throw new UnresolvedSymbolException(obj, symb);
        }
        // More than one object of a OneInstance type throws, naming the first such object.
        if (Objects.Values.Where(obj => ReflectionHelper.HasAttribute(obj.GetType(), typeof(OneInstanceAttribute), false)).ToList().Count > 1) 
            throw new OneInstanceAllowedException(Objects.Values.Where(obj => ReflectionHelper.HasAttribute(obj.GetType(), typeof(OneInstanceAttribute), false)).ToList()[0]);
        foreach (TObject obj in Objects.Values) {
            // A MaxOut or MaxIn of 0 means no limit; links are counted by reference to the object
            // itself, not by name.
            if (obj.MaxOut != 0 && Links.Where(link => (object) link.source == (object) obj).Count() > obj.MaxOut) throw new LinkOutCountException(obj);
            if (obj.MaxIn != 0 && Links.Where(link => (object) link.target == (object) obj).Count() > obj.MaxIn) throw new LinkInCountException(obj);
        }
    }

    private void HotwireFixedProcs() {
        // Handlers are cleared before they are attached again, so rebuilding does not add
        // duplicates.
        InitProc = null;
        ConnectProc = null;
        FinalProc = null;
        ResetProc = null;
        PreSimProc = null;
        PreStepProc = null;
        CalcNormProc = null;
        CalcDiffProc = null;
        OutputProc = null;
        // An object using the base TObject method is not subscribed for that hook. Final maps to
        // PreFinal, not Final.
        foreach (TObject obj in Objects.Values) {
            if (ReflectionHelper.IsOverride(obj, "Init", "TObject")) InitProc += obj.Init;
            if (ReflectionHelper.IsOverride(obj, "Connect", "TObject")) ConnectProc += obj.Connect;
            if (ReflectionHelper.IsOverride(obj, "Final", "TObject")) FinalProc += obj.PreFinal;
            if (ReflectionHelper.IsOverride(obj, "Reset", "TObject")) ResetProc += obj.Reset;
            if (ReflectionHelper.IsOverride(obj, "PreSim", "TObject")) PreSimProc += obj.PreSim;
            if (ReflectionHelper.IsOverride(obj, "PreStep", "TObject")) PreStepProc += obj.PreStep;
            if (ReflectionHelper.IsOverride(obj, "CalcNorm", "TObject")) CalcNormProc += obj.CalcNorm;
            if (ReflectionHelper.IsOverride(obj, "CalcDiff", "TObject")) CalcDiffProc += obj.CalcDiff;
            if (ReflectionHelper.IsOverride(obj, "Output", "TObject")) OutputProc += obj.Output;
        }
    }

    private void HotwireDynamicProcs() {
        // Event and Level handlers are cleared first so a rebuild does not subscribe them twice.
        // Event hooks attach to the object's EventObject, and Level hooks to the system's
        // LevelVariable.
        if (Sys.LevelVariable != null) Sys.LevelVariable.ClearLevelProc();
        foreach (TObject obj in Objects.Values) obj.ClearEventProc();
        foreach (TObject obj in Objects.Values) {
            if (ReflectionHelper.IsOverride(obj, "Event", "TObject") && obj.EventObject != null) obj.EventObject.EventProc += obj.Event;
            if (ReflectionHelper.IsOverride(obj, "Level", "TObject") && Sys.LevelVariable != null) Sys.LevelVariable.LevelProc += obj.Level;
        }
     }

    private void Patches() {
        // The x axis defaults to simulated time. When a y variable is chosen, it becomes the only
        // variable marked observed.
        if (PlotSet.Xvar == null) PlotSet.Xvar = Sys.Tsim;
        if (PlotSet.Yvar != null) {
            Variables.Values.ToList().ForEach(v => v.Observed = false);
            PlotSet.Yvar.Observed = true;
        }
    }

    /// <summary>
    /// Each non-excluded event template is repeated Nevt times. EventOn adds an On entry plus an
    /// Off entry when EventOff exists and Tdur &gt; 0; EventRun adds RunOn plus a proc-less RunOff
    /// when Tdur &gt; 0. For example, Nevt = 3, Tdur = 1 and both EventOn and EventOff give 6
    /// entries. The list is then time-sorted.
    /// </summary>
    public void ExpandEvents() {
        Events.Clear();
        HasDelays = false;
        foreach (TObject obj in Objects.Values) {
            foreach (TEvent evt in obj.Events.Where(e => !e.Exclude)) {
                for (int i = 0; i < evt.Nevt; i++) {
                    if (evt.DelaySymbol != null) HasDelays = true;
                    if (obj.hasMethod("EventOn")) {
                        TEvent e1 = evt.Expand(i, 0.0, null, obj.EventOn, EventType.On);
                        Events.Add(e1);
                        if (obj.hasMethod("EventOff") && evt.Tdur > 0)  {
                            TEvent e2 = evt.Expand(i, evt.Tdur, e1, obj.EventOff, EventType.Off);
                            Events.Add(e2);
                        }
                    }
                    if (obj.hasMethod("EventRun")) {
                        TEvent e1 = evt.Expand(i, 0.0, null, obj.EventRun, EventType.RunOn);
                        Events.Add(e1);
                        if (evt.Tdur > 0) {
                            TEvent e2 = evt.Expand(i, evt.Tdur, e1, null, EventType.RunOff);
                            Events.Add(e2);
                        }
                    }
                }
            }
        }
        Events.Sort();
    }

    public void ExpandObservations() {
        Observations.Clear();
        foreach (TVariable var in Variables.Values) {
            // Variables owned by the object named exactly "Sys" contribute no observations.
            if (var.Object.Name == "Sys") continue;
            foreach (TObservation obs in var.Observations.Where(o => !o.Exclude)) {
                Observations.Add(obs);
            }
        }
        Observations.Sort();
    }

        /// <summary>
        /// Rebuilds the list from the variables, replacing a list made by ProfileObservations.
        /// </summary>
        public void RestoreObservations() {
            ExpandObservations();
        }

        /// <summary>
        /// Replaces Observations with peak and trough times on Tsim for each repetition of obj's
        /// events; a last trough moves to the next event's Tnul plus Ttrough when that Tnul is
        /// positive, and negative times are dropped. Example: Tnul 0, Tint 12, Tdur 1, Tpeak 0.5,
        /// Ttrough -0.5, Nevt 2 give peaks 1.5 and 13.5, troughs 11.5 and 23.5.
        /// </summary>
        public void ProfileObservations(TObject obj, TDifVariable var, double Tpeak, double Ttrough) {
            Observations.Clear();
            for (int i = 0; i < obj.Events.Count; i++) {
                TEvent evt = obj.Events[i];

                double tnext;
                if (i < (obj.Events.Count - 1)) tnext = obj.Events[i + 1].Tnul;
                else tnext = 0.0;
                for (int e = 0; e < evt.Nevt; e++)  {
                    TObservation o1 = new TObservation(Sys.Tsim); 
                    TObservation o2 = new TObservation(Sys.Tsim);
                    o1.Tobs = evt.Tnul + e * evt.Tint + Tpeak + evt.Tdur;
                    o2.Tobs = evt.Tnul + (e + 1) * evt.Tint + Ttrough;
                    if (e == evt.Nevt -1 && tnext > 0) o2.Tobs = tnext +  Ttrough;
                    if (o1.Tobs >= 0) Observations.Add(o1);
                    if (o2.Tobs >= 0) Observations.Add(o2);
                }
            }
            Observations.Sort();
        }

        /// <summary>
        /// Every variable returns to Vini and dif variables clear pSS. Reset handlers then run,
        /// followed by one CalcNorm pass without PreStep handlers.
        /// </summary>
        private void ResetObjects() {
            foreach (TSymbol symb in Variables.Values) {
                symb.Value = symb.Vini;
                if (symb is TDifVariable) ((TDifVariable) symb).pSS = 0;
            }
            if (ResetProc != null) ResetProc();
            if (CalcNormProc != null) CalcNormProc();
        }

        /// <summary>
        /// Without delayed events the expanded order is kept. Otherwise each delayed event's
        /// execution time becomes Tnul plus the delay's current value. The list is re-sorted only
        /// if those delayed events are no longer in time order among themselves.
        /// </summary>
        private void ResetEvents() {
            EventIndex = 0;
            ActiveEvents.Clear();
            if (!HasDelays) return;
            bool sorted = true;
            Int64 seqTime = 0;
            foreach (TEvent evt in Events) {
                if (evt.DelaySymbol != null) {
                    evt.Texe = evt.Tnul + evt.DelaySymbol.Value;
                    if (evt.Time < seqTime) sorted = false;
                    seqTime = evt.Time;
                }
            }
            if (!sorted) Events.Sort();
        }

        public void ResetObservations() {
            ObservationIndex = 0;
            // Rewinds to the first observation and resets every integral variable's observations.
            foreach (TIntVariable ivar in IntVariables.Values) ivar.ResetObservations(false);
        }

        /// <summary>
        /// Call with false first: it saves current values in UnitPini and switches to population
        /// values; true puts the saved values back. Read-only parameters are left alone.
        /// </summary>
        public void SwapPopParm(bool restore) {
            foreach (TParameter parm in Parameters.Values.Where(parm => !parm.ReadOnly)) {
                if (restore) {
                    parm.UnitValue = parm.UnitPini;
                }
                else {
                    parm.UnitPini = parm.UnitValue;
                    parm.UnitValue = parm.UnitPopValue;
                }
            }
        }

        /// <summary>
        /// Overwrites writable values and deviations with population ones without saving them,
        /// unlike SwapPopParm.
        /// </summary>
        public void SetPopParm() {
            foreach (TParameter parm in Parameters.Values.Where(parm => !parm.ReadOnly)) {
                parm.UnitValue = parm.UnitPopValue;
                parm.UnitSdev = parm.UnitPopSdev;
            }
        }

    /// <summary>
    /// Returns "" for an empty model, otherwise the first "M01_", "M02_" and so on that no object
    /// name starts with; with an object named "M01_A" present, the result is "M02_".
    /// </summary>
    private string NextModelPrefix() {
        string prefix = "";
        if (Objects.Count > 0) {
                        int index = 0;
                        TObject found = null;
                        do {
                            index++;
                            prefix = "M" + index.ToString("00") + "_";
                            found = Objects.Values.FirstOrDefault((ob) => ob.Name.StartsWith(prefix));
                        } while (found != null);
                    }
        return prefix;
    }

}

}
