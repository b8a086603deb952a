/*
 * Hosts a SpreadsheetGear workbook, embedded as a resource in the derived plug-in's assembly,
 * inside a WorkbookView that fills the plug-in's tab. Init builds the view, opens the workbook,
 * runs OnInit and only then wires the view and form events to virtual handlers that subclasses
 * override. Several wrappers lift protection on every worksheet, run the override and restore the
 * saved flags in a finally block, with a wait cursor shown meanwhile. A failed cell validation
 * sets isValidChange, which blocks selection moves, sheet-tab changes and leaving the plug-in tab
 * until the entry is corrected. On protected sheets, selection moves are redirected by Navigation
 * through a cached list of input cells.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Globalization;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using SpreadsheetGear.Drawing.Printing;
using SpreadsheetGear.Commands;

namespace Sysatro.Edsim.PluLib
{
  public abstract class PlugInGear : PlugIn
  {
    protected WorkbookView view;
    protected IWorkbook book;
    /// <summary>
    /// Culture of the view's workbook set, read once during Init.
    /// </summary>
    protected CultureInfo cult;
    /// <summary>
    /// Used by the context menu's Copy and Paste; its pastes bring formulas only, so cell
    /// formatting is kept.
    /// </summary>
    protected PlugInCommandManager pcom;

    protected ContextMenuStrip menu;
    /// <summary>
    /// When true, Return pressed while the view has focus acts as Tab. Subclasses set it, and
    /// OnUpdateWrapper clears it on every sheet-tab change.
    /// </summary>
    protected bool enter;
    /// <summary>
    /// Cached input cells of the active sheet, rebuilt on sheet-tab change and handed to
    /// Navigation.ValidateRangeChange. While null, Navigation builds a list from the used range on
    /// each call.
    /// </summary>
    protected List<IRange> cells;

    public override void Init(PlugMan pman, TabControl tabs)
    {
      // base.Init must run first because it sets pman, form and page, which the lines below use.
      base.Init(pman, tabs);

      view = new WorkbookView();
      page.Controls.Add(view);

      view.BeginUpdate();
      cult = view.ActiveWorkbookSet.Culture;
      view.EndUpdate();

      view.Dock = DockStyle.Fill;
      view.BackgroundCalculation = false;
      view.AllowWorkbookDesigner = false;
      view.AllowWorkbookExplorer = false;
      view.AllowRangeExplorer = false;
      view.AllowChartExplorer = false;
      view.AllowShapeExplorer = false;

      // Initialize command manager
      pcom = new PlugInCommandManager(view.ActiveWorkbookSet);

      // Change default worksheet zoom
      foreach(SpreadsheetGear.IWorksheet ws in view.ActiveWorkbook.Worksheets)
        ws.WindowInfo.Zoom = 100;

      // The workbook is loaded before OnInit so overrides can reach it. Events are subscribed
      // afterwards, so edits made in OnInit trigger none of the wrappers.
      LoadWorkbook();
      OnInit(new PlugEventArgs(null));
      SubcribeToEvents();
    }

    #region Core Traps
    

    /// <summary>
    /// Called by the base class when leaving the tab is refused; it puts the active cell back into
    /// edit mode.
    /// </summary>
    protected override void Edit()
    {
      view.BeginEdit();
    }


    /// <summary>
    /// The zoom is applied only within 10 to 400: 125 is applied, while 500 is ignored and the
    /// sheet keeps its current zoom.
    /// </summary>
    public override void Resize()
    {
      view.Select();

      if(view.ActiveWorksheet != null)
        if(pman.Zoom >= 10 && pman.Zoom <= 400)
          view.ActiveWorksheet.WindowInfo.Zoom = pman.Zoom;
    }


    /// <summary>
    /// The active worksheet must define the five named ranges used below; protection is lifted only
    /// while they are written.
    /// </summary>
    public override void WriteAbout()
    {
      SpreadsheetGear.IWorksheet ws = view.ActiveWorksheet;

      bool[] unp = UnProtect(view.ActiveSheet);
      try
      {
        ws.Range["PluginName"].Value = Name;
        ws.Range["PluginVersion"].Value = Version;
        ws.Range["PluginAuthor"].Value = Author;
        ws.Range["PluginDate"].Value = Date;
        ws.Range["PluginCopyright"].Value = Copyright;

        ws.Range["PluginName"].HorizontalAlignment = SpreadsheetGear.HAlign.Center;
        ws.Range["PluginVersion"].HorizontalAlignment = SpreadsheetGear.HAlign.Center;
        ws.Range["PluginAuthor"].HorizontalAlignment = SpreadsheetGear.HAlign.Center;
        ws.Range["PluginDate"].HorizontalAlignment = SpreadsheetGear.HAlign.Center;
        ws.Range["PluginCopyright"].HorizontalAlignment = SpreadsheetGear.HAlign.Center;
      }
      finally
      {
        ReProtect(view.ActiveSheet, unp);
      }
    }

    
    /// <summary>
    /// Replaces the system clipboard text with value and pastes it as formulas through the view's
    /// command manager, so the change goes through the command history and the cell formatting
    /// stays.
    /// </summary>
    protected void UndoValue(IRange range, string value)
    {
      System.Windows.Forms.Clipboard.SetText(value);
      view.ActiveCommandManager.Execute(new CommandRange.PasteSpecial(range, SpreadsheetGear.PasteType.Formulas, SpreadsheetGear.PasteOperation.None, false, false));
    }
    

    #endregion

    #region Aux Traps


    private void LoadWorkbook()
    {
      // All open workbooks in the set are closed, so the embedded workbook becomes the only one.
      view.ActiveWorkbookSet.Workbooks.Close();
      // Takes the first manifest resource whose name ends in "xls": "Model.xls" matches,
      // "Model.xlsx" does not.
      string resourceName = FindResourceName("xls");
      using(System.IO.Stream stream = GetType().Assembly.GetManifestResourceStream(resourceName))
      {
        byte[] b = new byte[stream.Length];
        stream.Read(b, 0, b.Length);
        view.ActiveWorkbookSet.Workbooks.OpenFromMemory(b);
      }
    }


    private string FindResourceName(string partialName)
    {
      foreach(string name in GetType().Assembly.GetManifestResourceNames())
        if(name.EndsWith(partialName))
          return name;

      return "";
    }


    /// <summary>
    /// Records each worksheet's ProtectContents by position, then clears them all for the whole
    /// workbook, not just the sheet passed in. The returned array must go to ReProtect. Pass
    /// stopEvents as false only together with startEvents false, so BeginUpdate and EndUpdate stay
    /// paired.
    /// </summary>
    private bool[] UnProtect(SpreadsheetGear.ISheet ws, bool stopEvents = true)
    {
        // Spin the progress bar
      pman.DoProgress(0);

      // Show a wait cursor
      form.Cursor = Cursors.WaitCursor;

      // Disable events for larger edits, but not for the last one
      if(stopEvents)
        view.BeginUpdate();

      bool[] cp = new bool[ws.Workbook.Worksheets.Count];
      for(int k = 0; k < cp.Length; k++)
        cp[k] = ws.Workbook.Worksheets[k].ProtectContents;
        
      for(int k = 0; k < cp.Length; k++)
        ws.Workbook.Worksheets[k].ProtectContents = false;

      return cp;
    }


    /// <summary>
    /// Flags are restored by position, so the number and order of worksheets must not change
    /// between UnProtect and this call.
    /// </summary>
    private void ReProtect(SpreadsheetGear.ISheet ws, bool[] protect, bool startEvents = true)
    {
      for(int k = 0; k < protect.Length; k++)
        ws.Workbook.Worksheets[k].ProtectContents = protect[k];

      if(startEvents)
        view.EndUpdate();

      form.Cursor = Cursors.Default;
      pman.DoProgress(0);
    }


    /// <summary>
    /// KeyPreview lets the form see keys before the view, which OnFormKeyDown needs to turn Return
    /// into Tab.
    /// </summary>
    private void SubcribeToEvents()
    {
      // Possible to interupt this events such as Return from the parent form
      form.KeyPreview = true;
      form.KeyDown += OnFormKeyDown;

      view.ActiveTabChanged += OnActiveTabChanged;
      view.ShapeAction += OnShapeActionWrapper;
      view.CellBeginEdit += OnCellBeginEdit;
      view.CellEndEdit += OnCellEndEdit;
      view.CellCancelEdit += OnCellCancelEdit;
      view.RangeChanged += OnRangeChangedWrapper;
      view.RangeSelectionChanged += OnRangeSelectionChangedWrapper;
      view.RangeSelectionChanging += OnRangeSelectionChangingWrapper;
      view.ScrollPositionChanged += OnScrollPositionChanged;
      view.ActiveTabChanging += OnActiveTabChanging;

      view.Click += OnClick;
      view.DoubleClick += OnDoubleClick;
      view.KeyDown += OnKeyDownWrapper;
      view.KeyPress += OnKeyPress;
      view.KeyUp += OnKeyUp;
      view.MouseUp += OnMouseUp;
      view.MouseDown += OnMouseDownWrapper;
      view.MouseMove += OnMouseMove;
      view.MouseClick += OnMouseClick;
      view.MouseDoubleClick += OnMouseDoubleClick;

      view.ShowError += OnShowError;

      view.Calculate += OnCalculate;
      view.Validated += OnValidated;
      view.Validating += OnValidating;

      // Add new right-click capability.
      menu = new ContextMenuStrip();
      // This menu replaces the view's own context menu, so only these four actions are offered.
      menu.Items.Add("Cut", null, OnCut);
      menu.Items.Add("Copy", null, OnCopy);
      menu.Items.Add("Paste", null, OnPaste);
      menu.Items.Add(new ToolStripSeparator());
      menu.Items.Add("Clear", null, OnClear);

      view.ContextMenuStrip = menu;
      menu.ShowImageMargin = false;
    }
    

    #endregion

    #region Main Entries


    // SpreadsheetGear config
    private string numberFormat;


    // Form activities
    private void OnFormKeyDown(object sender, KeyEventArgs e)
    {
      // SuppressKeyPress keeps the Return from reaching the view after the Tab is sent.
      if(enter && e.KeyCode == Keys.Return)
        if(view.ContainsFocus)
        {
          System.Windows.Forms.SendKeys.Send("{TAB}");
          e.SuppressKeyPress = true;
        }
    }


    // Workbook activities
    public virtual void OnCellBeginEdit(object sender, CellBeginEditEventArgs e) { }


    public virtual void OnCellEndEdit(object sender, CellEndEditEventArgs e) { }


    public virtual void OnCellCancelEdit(object sender, CellCancelEditEventArgs e) { }


    public virtual void OnRangeChanged(object sender, RangeChangedEventArgs e) { }


    /// <summary>
    /// Returning false skips the protected-sheet redirection done by
    /// Navigation.ValidateRangeChange.
    /// </summary>
    public virtual bool OnRangeSelectionChanging(object sender, RangeSelectionChangingEventArgs e) { return true; }


    public virtual void OnRangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e) { }


    public virtual void OnScrollPositionChanged(object sender, ScrollPositionChangedEventArgs e) { }


    // UI events
    public virtual void OnClick(object sender, EventArgs e) { }


    public virtual void OnDoubleClick(object sender, EventArgs e) { }


    public virtual void OnKeyDown(object sender, KeyEventArgs e) { }


    public virtual void OnKeyPress(object sender, KeyPressEventArgs e) { }


    public virtual void OnKeyUp(object sender, KeyEventArgs e) { }


    public virtual void OnMouseUp(object sender, MouseEventArgs e) { }


    public virtual void OnMouseDown(object sender, MouseEventArgs e) { }


    public virtual void OnMouseMove(object sender, MouseEventArgs e) { }


    public virtual void OnMouseClick(object sender, MouseEventArgs e) { }


    public virtual void OnMouseDoubleClick(object sender, MouseEventArgs e) { }


    // Layout related events
    public virtual void OnCalculate(object sender, CalculateEventArgs e) { }


    public virtual void OnValidated(object sender, EventArgs e) { }


    public virtual void OnValidating(object sender, CancelEventArgs e) { }


    // Model shape button activities
    public virtual void OnShapeAction(object sender, ShapeActionEventArgs e) { }


    // Plugin manager activities
    protected override void OnEnterWrapper(PlugEventArgs e)
    {
      // Reached from the base class's OnSelected after the build, so OnEnter runs with protection
      // lifted on the rebuilt model.
      bool[] unp = UnProtect(view.ActiveSheet);
      try
      {
        OnEnter(e);
      }
      finally
      {
        ReProtect(view.ActiveSheet, unp);
      }
    }


    protected override void OnLeaveWrapper(object sender, EventArgs e)
    {
      bool[] unp = UnProtect(view.ActiveSheet);
      try
      {
        OnExit(new PlugEventArgs(e));
      }
      finally
      {
        ReProtect(view.ActiveSheet, unp);
      }
    }


    protected override void OnUpdateWrapper(PlugEventArgs e)
    {
      bool[] unp = UnProtect(view.ActiveSheet);
      
      try
      {
        // If there is no active worksheet, cells keeps its previous list.
        enter = false;
        if(view.ActiveWorksheet != null)
          cells = Navigation.BuildFieldList(view.ActiveWorksheet.UsedRange);

        OnUpdate(e);
      }
      finally
      {
        ReProtect(view.ActiveSheet, unp);
      }
    }

    #endregion

    #region WORKBOOK ACTIVITIES


    /// <summary>
    /// Shape actions are ignored while an invalid cell entry is pending.
    /// </summary>
    private void OnShapeActionWrapper(object sender, ShapeActionEventArgs e)
    {
      if(isValidChange)
      {
        // For list box controls, view updates are left running around the override.
        bool ctl = (e.Control is ListBox);

        // If a checkbox is pressed simulate the action
        if(e.Shape.Name.StartsWith("chx"))
        {
          ShapeCheckBox chx = new ShapeCheckBox(e.Shape);
          chx.Checked = !chx.Checked;
        }

        // Unprotect until the shape action events are complere
        bool[] unp = UnProtect(view.ActiveSheet, !ctl);
        try
        {
          OnShapeAction(sender, e);
        }
        finally
        {
          ReProtect(view.ActiveSheet, unp, !ctl);
        }
      }
    }


    /// <summary>
    /// The active cell gets back the number format recorded at the last selection change, so an
    /// entry cannot change it.
    /// </summary>
    public virtual void OnRangeChangedWrapper(object sender, RangeChangedEventArgs e)
    {
      // Default numberformat
      if(numberFormat != null)
        view.ActiveCell.NumberFormat = numberFormat;

      // Validations of a cell
      isValidChange = true;
      // Validation.Value is false when the value breaks the range's validation rule. The range is
      // then sent as status data and the override is skipped.
      if(e.Range.HasValidation)
	      isValidChange = e.Range.Validation.Value;

      if(!isValidChange)
      {
        pman.DoStatus(e.Range);
        return;
      }

      // Normal validated change
      pman.DoStatus(null);
      bool[] unp = UnProtect(view.ActiveSheet);
      try
      {
        OnRangeChanged(sender, e);
      }
      finally
      {
        ReProtect(view.ActiveSheet, unp);
      }
    }


    /// <summary>
    /// Unlike Resize, this applies pman.Zoom without the 10 to 400 check, then rebuilds cells and
    /// runs OnUpdate through OnUpdateWrapper.
    /// </summary>
    public virtual void OnActiveTabChanged(object sender, ActiveTabChangedEventArgs e)
    {
      pman.DoStatus(null);
      view.Select();

      if(view.ActiveWorksheet != null)
        view.ActiveWorksheet.WindowInfo.Zoom = pman.Zoom;

      OnUpdateWrapper(new PlugEventArgs(e));
    }


    /// <summary>
    /// Marking the error handled suppresses SpreadsheetGear's own error display.
    /// </summary>
    public virtual void OnShowError(object sender, ShowErrorEventArgs e)
    {
      e.Handled = true;
    }


    public virtual void OnActiveTabChanging(object sender, ActiveTabChangingEventArgs e)
    {
      if(!isValidChange)
      {
        view.BeginEdit();
        e.Cancel = true;
      }
    }


    // Passthrough wrapper for events from the UI layer.
    public void OnMouseDownWrapper(object sender, MouseEventArgs e)
    {
      OnMouseDown(sender, e);
    }


    public void OnKeyDownWrapper(object sender, KeyEventArgs e)
    {
      OnKeyDown(sender, e);
    }


    public void OnRangeSelectionChangedWrapper(object sender, RangeSelectionChangedEventArgs e)
    {
      numberFormat = view.ActiveCell.NumberFormat;
      OnRangeSelectionChanged(sender, e);
    }


    /// <summary>
    /// Order matters: a pending invalid entry cancels the move first, then the override may veto,
    /// and only protected sheets are redirected.
    /// </summary>
    public void OnRangeSelectionChangingWrapper(object sender, RangeSelectionChangingEventArgs e)
    {
      // Quit early if the cell has invalid data
      if(!isValidChange)
      {
        view.BeginEdit();
        e.Cancel = true;
        return;
      }

      // Call the optional overrides
      if(OnRangeSelectionChanging(sender, e))
        if(view.ActiveWorksheet.ProtectContents)
          Navigation.ValidateRangeChange(sender, e, cells);
    }


    // Context menu options
    public virtual void OnCut(object sender, EventArgs e)
    {
      // Cut is a copy followed by clearing the contents of the selection.
      OnCopy(sender, e);
      OnClear(sender, e);
    }


    public virtual void OnCopy(object sender, EventArgs e)
    {
      CommandRange.Copy com = new CommandRange.Copy(view.RangeSelection);
      pcom.Execute(com);
    }


    public virtual void OnPaste(object sender, EventArgs e)
    {
      CommandRange.PasteSpecial com = new CommandRange.PasteSpecial(view.RangeSelection, PasteType.Formulas, PasteOperation.None, false, false);
      pcom.Execute(com);
    }


    public virtual void OnClear(object sender, EventArgs e)
    {
      // Only contents are cleared, formatting stays, and the call does not go through pcom.
      view.RangeSelection.ClearContents();
    }


    #endregion
  }
}
