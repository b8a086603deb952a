/*
 * Loads plug-ins and connects them to a shared tab control. PlugMan scans a folder for .dlx
 * assemblies and creates every exported type whose direct base type is named PlugInGear or
 * PlugInUser. Each instance receives its own tab page through PlugIn.Init. PlugMan forwards load,
 * build, status, progress and comm requests to whatever handlers the application attached to its
 * events, and it stores plug-in data as XML strings keyed by name. On entering its tab a plug-in
 * resizes, clears the status, builds without update and then runs its enter logic; on leaving it
 * runs exit logic, clears the status and builds with update.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Collections.Generic;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.XmlLib;

namespace Sysatro.Edsim.PluLib
{
  // Delegate handlers
  public delegate string LoadEventHandler(string xml, ref TWorkModel model);
  /// <summary>
  /// PlugIn passes update as true when its tab is left and false when it is entered.
  /// </summary>
  public delegate string BuildEventHandler(ref TWorkModel model, bool update);
  public delegate void CommEventHandler(PlugEventArgs e);
  public delegate string StatusEventHandler(PlugEventArgs e);
  public delegate void ProgressEventHandler(PlugEventArgs e);


  /// <summary>
  /// Carries one untyped payload, which may be null, a range, a number or tab event args, so
  /// receivers must cast Data to what the sender used.
  /// </summary>
  public class PlugEventArgs : EventArgs
  {
    public object Data;

    public PlugEventArgs(object data)
    {
      Data = data;
    }
  }


  // PlugIn collection manager class
  public class PlugMan
  {
    public List<PlugIn> Plugins;
    public TabControl Tabs;
    public VirtualKeyboard Keyboard;
    public Dictionary<string, string> AppXML;
    public bool EnterAsTab;
    public string LastStatus;
    /// <summary>
    /// Zoom is a percentage: Resize stores the factor times 100, truncated, so 1.25 becomes 125 and
    /// 0.999 becomes 99.
    /// </summary>
    public int Zoom = 100;

    public PlugMan(TabControl tabs)
    {
      Tabs = tabs;
      Keyboard = null;

      Plugins = new List<PlugIn>();
      AppXML = new Dictionary<string, string>();

      Form f = tabs.FindForm();
    }


    public PlugMan(TabControl tabs, VirtualKeyboard keyboard) : this(tabs)
    {
      Keyboard = keyboard;
    }

    
    #region Core Traps


    /// <summary>
    /// A null or empty path falls back to the PlugIns folder under the startup path, searched
    /// recursively. Only failures while creating or initialising a type are caught and reported
    /// through DoStatus; errors from listing files or loading an assembly propagate.
    /// </summary>
    public void LoadPlugIns(string path = null)
    {
      if(path == null || path == "")
        path = Application.StartupPath + @"\PlugIns";

      string[] files = Directory.GetFiles(path, "*.dlx", SearchOption.AllDirectories);
      foreach(string file in files)
      {
        Assembly a = Assembly.LoadFrom(file);

        // Matching is by the direct base type's name only, so a class two levels below PlugInGear
        // is not picked up, and PlugInGear itself (base PlugIn) is skipped.
        foreach(Type t in a.GetExportedTypes())
          if(t.BaseType != null && (t.BaseType.Name == "PlugInGear" || t.BaseType.Name == "PlugInUser"))
            try
            {
              PlugIn p = (PlugIn)Activator.CreateInstance(t);
              p.Init(this, Tabs);
              Plugins.Add(p);
            }
            catch(Exception e)
            {
              DoStatus(String.Format("ERROR: Plugin {0} could not be loaded [{1}].", file, e.Message));
            }
      }
    }


    public void Resize(double zoom)
    {
      // Every loaded plug-in is then asked to reapply its zoom.
      Zoom = (int)(zoom * 100);

      foreach(PlugIn p in Plugins)
        p.Resize();
    }


    // System events
    public string DoLoad(string xml, ref TWorkModel model)
    {
      // With several handlers attached, each receives the model by ref in turn and only the last
      // handler's returned string comes back; null means no handler is attached.
      if(Load != null)
        return Load(xml, ref model);

      return null;
    }


    public string DoBuild(ref TWorkModel model, bool update)
    {
      if(Build != null)
        return Build(ref model, update);

      return null;
    }


    // PlugIn related alerts. Could be extended if plugins talk back to each other.
    public void DoComm(object data = null)
    {
      if(Comm != null)
      {
        PlugEventArgs e = new PlugEventArgs(data);
        Comm(e);
      }
    }


    public void DoStatus(object data = null)
    {
      if(Status != null)
      {
        PlugEventArgs e = new PlugEventArgs(data);
        // LastStatus keeps the text returned by the status handler and is left unchanged when none
        // is attached.
        LastStatus = Status(e);
      }
    }


    public void DoProgress(object data = null)
    {
      if(Progress != null)
      {
        PlugEventArgs e = new PlugEventArgs(data);
        Progress(e);
      }
    }


    // Data Storage class
    public T GetData<T>(string key) where T : new()
    {
      // A stored key is deserialized from its XML. Otherwise a value type returns its default (0
      // for int), and a reference type returns a fresh instance from its parameterless
      // constructor.
      if(AppXML.ContainsKey(key))
      {
        string xml = AppXML[key];
        return XmlTools.DeSerialize<T>(xml);
      }
        
      if(default(T) != null)
        return default(T);

      return (T)Activator.CreateInstance(typeof(T));
    }


    public void SetData<T>(string key, T data)
    {
      // An existing key is overwritten, so the last SetData for a key wins.
      string xml = XmlTools.Serialize(data);
      if(AppXML.ContainsKey(key))
        AppXML[key] = xml;
      else
        AppXML.Add(key, xml);
    }


    #endregion
    #region Pass Through Events


    #region Core Events


    // System events
    public event LoadEventHandler Load;
    public event BuildEventHandler Build;


    // PlugIn related events
    public event CommEventHandler Comm;
    public event StatusEventHandler Status;
    public event ProgressEventHandler Progress;
    

    #endregion
    #endregion
  }


  /// <summary>
  /// Subclasses supply the metadata properties and the three wrapper hooks; Init wires the tab
  /// events that drive them.
  /// </summary>
  public abstract class PlugIn
  {
    protected PlugMan pman;
    protected Form form;
    protected TabControl tabs;
    protected TabPage page;
    protected TWorkModel model;
    /// <summary>
    /// While false, OnDeselecting refuses to leave this plug-in's tab and calls Edit instead.
    /// </summary>
    protected bool isValidChange = true;


    public abstract string Name { get; }


    public abstract string Version { get; }


    public abstract string Author { get; }


    public abstract string Date { get; }


    public abstract string Copyright { get; }


    #region Native Traps


    // Plugin Control
    protected virtual void Edit()
    {
      // Allows the parent form to call plugin edits if needed.
    }


    public virtual void Resize() 
    { 
      // Allows the parent form to increase or decrease the zoom of the view.
    }


    public virtual void WriteAbout()
    {
    }

    
    // System events
    public virtual void OnInit(PlugEventArgs e) { }


    public virtual void OnRead(PlugEventArgs e) { }


    public virtual void OnWrite(PlugEventArgs e) { }


    // Plugin Manager activities
    public virtual void OnUpdate(PlugEventArgs e) { }


    public virtual void OnEnter(PlugEventArgs e) { }


    public virtual void OnExit(PlugEventArgs e) { }

    #endregion

    #region PlugIn Manager Support


    // Native events
    protected abstract void OnEnterWrapper(PlugEventArgs e);


    protected abstract void OnLeaveWrapper(object sender, EventArgs e);


    protected abstract void OnUpdateWrapper(PlugEventArgs e);


    // PlugIn wrapper traps
    // Implemented by the PlugIn class and visible by the plug-in manager only.
    public virtual void Init(PlugMan pman, TabControl tabs)
    {
      this.pman = pman;
      this.model = null;
      this.tabs = tabs;
      form = tabs.FindForm();

      // Name is read here, so a subclass must be able to return it before any of its own
      // initialisation has run.
      page = new TabPage(Name);
      page.Name = "tab" + Name;
      page.Text = Name;
      page.Tag = true;
      page.ToolTipText = "Plugin";

      tabs.TabPages.Add(page);

      // Every plug-in subscribes to the same TabControl, so each handler fires for all tab changes
      // and must compare e.TabPage with its own page.
      tabs.Deselecting += OnDeselecting;
      tabs.Deselected += OnDeselected;
      tabs.Selected += OnSelected;
    }


    // Tabpage activity
    private void OnDeselecting(object sender, TabControlCancelEventArgs e)
    {
      if(e.TabPage == page && !isValidChange)
      {
        Edit();
        e.Cancel = true;
      }
    }


    private void OnDeselected(object sender, TabControlEventArgs e)
    {
      if(e.TabPage == page)
      {
        // Exit logic runs before the build, and the build receives this plug-in's model by ref so
        // handlers may replace it; model starts as null.
        OnLeaveWrapper(sender, new PlugEventArgs(e));
        pman.DoStatus();
        pman.DoBuild(ref model, true);
      }
    }


    private void OnSelected(object sender, TabControlEventArgs e)
    {
      if(e.TabPage == page)
      {
        // The zoom is applied and the build done before the enter logic runs, so OnEnter sees a
        // rebuilt model.
        Resize();
        pman.DoStatus();
        pman.DoBuild(ref model, false);
        OnEnterWrapper(new PlugEventArgs(e));      
      }
    }


    #endregion
  }
}
