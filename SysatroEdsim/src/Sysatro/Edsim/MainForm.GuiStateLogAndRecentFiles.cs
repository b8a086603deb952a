/*
 * Supplies the main form's support pieces: a worksheet function that reports the unit of a model
 * symbol, small holder classes whose methods compare nodes, links, symbols and observations
 * against a stored value, and keyboard state queries. GuiState indexes the form's tab pages and
 * its menu, context and tool items by name, so callers can show, hide or enable them by a short
 * suffix; it also formats the window caption. Logger appends text to a rich text box and can write
 * each timed line's elapsed time at the start of the next call. MruList keeps up to ten recent
 * file paths, mirrors them in a menu and stores them as XML in a file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Media;
using System.Windows.Forms;
using MindFusion.Diagramming;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using SpreadsheetGear.CustomFunctions;
using SpreadsheetGear.Shapes;
using Sysatro.Edsim.FileLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.XmlLib;

namespace Sysatro.Edsim
{
	public partial class MainForm : Form
	{

        // -----------------------
        // -----------------------
        // Main Application Class
        // -----------------------
        // -----------------------

// Defines

    // Processing mode definitions
    public enum ProcessMode
    {
        /// <summary>
        /// The explicit values fix the integer each mode converts to and from; Build is 0, so it is
        /// also the value of an uninitialised ProcessMode.
        /// </summary>
        Build = 0,
        Run   = 1,
        Fit   = 2
    }

    // Link merge procedure
    public delegate TWorkModel MergeProc(TWorkModel model, bool newdia = false);

// Special custom function

	public partial class GetUnit : Function
	{
	    /// <summary>
	    /// A single shared object built by the static constructor; Singleton hands out this same
	    /// object every time.
	    /// </summary>
	    private static readonly GetUnit Instance;
	    private ModelInfo modelInfo;
		/// <summary>
		/// Overwrites the shared instance's ModelInfo and returns it, so every earlier holder of
		/// the instance is redirected to the newest ModelInfo as well; evaluation always uses
		/// whichever ModelInfo was passed last.
		/// </summary>
		public static GetUnit Singleton(ModelInfo modelInfo)
		{
		    Instance.modelInfo = modelInfo;
			return Instance;
		}

		/// <summary>
		/// With exactly one argument, writes the unit name of the matching symbol in the current
		/// object's model. It writes "Unknown" when the key is absent and an empty string when
		/// there is no object or the argument is null or empty. With any other argument count the
		/// result is left untouched.
		/// </summary>
		public override void Evaluate(IArguments arguments, IValue result)
		{
			TObject obj = modelInfo.Object;
			if (arguments.Count == 1)
			{
				string fqnm = arguments.GetText(0);
				if (obj != null && fqnm != null && fqnm != "")
				{
					// Only the first two dot-separated parts of the argument form the lookup key,
					// so "a.b.c" is looked up as "a.b"; an argument without a dot is looked up as it is.
					string[] parts = fqnm.Split('.');
					string name = parts.Length < 2 ? fqnm : parts[0] + "." + parts[1];
					// Example: if the symbols hold key "a.b", then both "a.b" and "a.b.c" yield
					// that symbol's unit name, while "a" yields "Unknown" unless a key "a" also
					// exists.
					if (obj.Model.Symbols.ContainsKey(name)) result.Text = obj.Model.Symbols[name].Unit.Name;
					else result.Text = "Unknown";
				}
				else result.Text = "";
			}
		}

        /// <summary>
        /// Runs once before GetUnit is first used, so Instance is already set when Singleton reads
        /// it.
        /// </summary>
        static GetUnit()
        {
            Instance = new GetUnit();
        }
    }

        /// <summary>
        /// Every delegate field is static and so shared across the process; the Instance object
        /// carries no state of its own.
        /// </summary>
        [Serializable]
        private sealed class DelegateCache
        {
            public static readonly DelegateCache Instance;
            public static Func<TSymbol, bool> SymbolIsVisible;
            public static Func<TSymbol, string> SymbolNameSelector;
            public static Func<TSymbol, bool> SymbolIsActive;
            public static Func<TSymbol, string> SymbolLabelSelector;
            public static Func<TSymbol, string> SymbolCodeSelector;
            public static Func<TObject, bool> ObjectIsEnabled;
            public static Func<TObject, bool> ObjectIsActive;
            public static Func<TSymbol, bool> SymbolIsDefined;
            public static Func<TSymbol, bool> SymbolIsLinked;
            public static Func<TParameter, bool> ParameterIsInput;
            public static Func<TParameter, bool> ParameterIsOutput;
            public static Func<TObservation, bool> ObservationIsValid;
            public static Func<TObservation, bool> ObservationIsPending;
            public static Func<TParameter, bool> ParameterIsRequired;
            public static Func<TParameter, bool> ParameterIsHidden;
            public static Func<TVariable, bool> VariableIsUsed;
            public static Func<DiagramNode, bool> NodeIsVisible;
            public static Func<string, string> TextTransform;
            public static Func<TVariable, bool> VariableIsLocal;
            public static Func<TParameter, bool> ParameterIsDefault;
            public static Func<TSymbol, bool> SymbolIsSelected;
            public static Func<TParameter, bool> ParameterIsFixed;
            public static Func<TObservation, bool> ObservationIsTimed;
            public static Func<TVariable, bool> VariableIsGlobal;
            public static Func<DiagramNode, bool> NodeIsHighlighted;
            public static Func<DiagramNode, bool> NodeIsSelected;
            public static Func<DiagramNode, bool> NodeIsLocked;
            public static Func<DiagramNode, bool> NodeIsGrouped;
            public static Func<TSymbol, bool> SymbolIsExported;
            public static Func<DiagramNode, bool> NodeIsCollapsed;
            public static Func<TSymbol, bool> SymbolIsImported;
            public static Func<TUnit, bool> UnitIsActive;
            public static Func<TUnit, string> UnitLabelSelector;
            public static Func<TSymbol, bool> SymbolIsComputed;
            public static Func<TSymbol, bool> SymbolIsConstant;
            public static Func<TSymbol, string> SymbolDescriptionSelector;
            public static Func<TSymbol, bool> SymbolHasUnit;
            public static Func<TSymbol, string> SymbolUnitSelector;
            public static Func<TSymbol, bool> SymbolIsReadOnly;
            public static Func<TSymbol, bool> SymbolIsWritable;
            public static Func<TSymbol, string> SymbolNoteSelector;
            public static Func<TSymbol, bool> SymbolIsTracked;
            public static Func<TSymbol, string> SymbolCaptionSelector;
            public static Func<TSymbol, bool> SymbolIsMapped;
            public static Func<TSymbol, bool> SymbolIsFormatted;
            public static Func<TSymbol, string> SymbolFormatSelector;
            public static Func<TSymbol, bool> SymbolIsNamed;
            public static Func<TSymbol, bool> SymbolIsTagged;
            public static Func<TSymbol, string> SymbolTagSelector;
            public static Func<TSymbol, bool> SymbolIsCounted;
            public static Func<TSymbol, bool> SymbolIsRooted;
            public static Func<TSymbol, bool> SymbolIsGrouped;
            public static Func<TSymbol, bool> SymbolIsIndexed;
            public static Func<TSymbol, string> SymbolKeySelector;
            public static Func<TSymbol, bool> SymbolIsAliased;
            public static Func<TSymbol, bool> SymbolIsOwned;
            public static Func<TSymbol, string> SymbolOwnerSelector;
            public static Func<TSymbol, bool> SymbolIsSorted;
            public static Func<TSymbol, bool> SymbolIsFiltered;
            public static Func<TSymbol, string> SymbolSortKeySelector;
            public static Func<TSymbol, bool> SymbolIsHidden;
            public static Func<TSymbol, bool> SymbolIsPublic;
            public static Func<TSymbol, string> SymbolTitleSelector;
            public static Func<TSymbol, string> SymbolAliasSelector;
            public static Func<TSymbol, string> SymbolPathSelector;
            public static Func<TSymbol, bool> SymbolIsRequired;
            public static Func<DiagramNode, bool> NodeIsRequired;
            public static Func<TSymbol, bool> SymbolIsOptional;
            public static Func<TSymbol, bool> SymbolIsCalculated;
            public static Func<TSymbol, bool> SymbolIsInherited;
            public static Func<TSymbol, bool> SymbolIsLoaded;
            public static Func<DiagramNode, bool> NodeIsDisabled;
            public static Func<DiagramNode, bool> NodeIsExpanded;
            public static Func<TSymbol, bool> SymbolIsDirty;
            public static Func<DiagramNode, bool> NodeIsPinned;
            public static Func<DiagramNode, bool> NodeIsFrozen;
            public static Func<DiagramNode, bool> NodeIsAnchored;
            public static Func<TSymbol, bool> SymbolIsCached;
            public static Func<TSymbol, bool> SymbolIsReserved;

            static DelegateCache()
            {
                Instance = new DelegateCache();
            }
        }



        /// <summary>
        /// MatchesItemId compares the item's Id, as text, with oname, and MatchesSymbolName
        /// compares the symbol name with sname; both are exact, case-sensitive string comparisons.
        /// </summary>
        private sealed class NameFilter
        {
            public string oname;
            public string sname;

            internal bool MatchesItemId(DiagramItem item)
            {
                // A null Id never matches, even when oname is null.
                return item.Id != null && item.Id.ToString() == oname;
            }

            internal bool MatchesSymbolName(TSymbol s)
            {
                return s.Name == sname;
            }
        }

        private sealed class ObservationFilter
        {
            public double Tobs;

            internal bool MatchesObservationTime(TObservation o)
            {
                // This is exact equality on doubles, so a time that differs only by rounding (0.1
                // + 0.2 against 0.3) does not match.
                return o.UnitTobs == Tobs;
            }
        }

        private sealed class ConnectableNodeFilter
        {
            public NodeEventArgs NodeArgs;
            public Func<DiagramNode, bool> NodeFilterPredicate;

            internal bool IsOtherConnectableNode(DiagramNode n)
            {
                // True for nodes that carry a model object, are not the event's node and accept
                // incoming links. The Tag test is by reference, so a different node tagged with
                // the same object is also excluded. NodeArgs must be set first.
                return n.Tag is TObject && n.Tag != NodeArgs.Node.Tag && n.AllowIncomingLinks;
            }
        }

        /// <summary>
        /// Tests links against one stored node by reference; LinksToNode and LinksFromNode together
        /// select every link that touches tnode.
        /// </summary>
        private sealed class CompatibleNodeFilter
        {
            public DiagramNode tnode;

            internal bool LinksToNode(DiagramLink lnk)
            {
                return lnk.Destination == tnode;
            }

            internal bool LinksFromNode(DiagramLink lnk)
            {
                return lnk.Origin == tnode;
            }
        }

        private sealed class LinkValidationFilter
        {
            public LinkValidationEventArgs ValidationArgs;

            internal bool IsOriginAtDestination(DiagramLink link)
            {
                // True when the link starts at the node the link under validation would end on,
                // that is, a link that already runs the opposite way.
                return link.Origin == ValidationArgs.Destination;
            }
        }

        private sealed class ConnectableNodeMatcher
        {
            public DiagramNode node;
            public Func<DiagramNode, bool> NodeMatchPredicate;

            internal bool IsOtherTaggedNode(DiagramNode n)
            {
                // Same test as the node-event filter, but against a stored node that must be set,
                // and not null, before use.
                return n.Tag is TObject && n.Tag != node.Tag && n.AllowIncomingLinks;
            }
        }

        private sealed class HighlightNodeState
        {
            public DiagramNode tnode;

            /// <summary>
            /// Reference comparison against the stored node; used with LinksFromTarget, it covers
            /// links in both directions.
            /// </summary>
            internal bool LinksToTarget(DiagramLink lnk)
            {
                return lnk.Destination == tnode;
            }

            internal bool LinksFromTarget(DiagramLink lnk)
            {
                return lnk.Origin == tnode;
            }
        }

        private sealed class IdPrefixFilter
        {
            public string prefix;

            internal bool IdStartsWithPrefix(DiagramNode nd)
            {
                // A null Id never matches; with an empty prefix every node that has an Id matches.
                // StartsWith(string) compares under the current culture.
                return nd.Id != null && nd.Id.ToString().StartsWith(prefix);
            }
        }
	} // EndClass: MainForm


	public abstract partial class Keyboard
	{

        #region - P/Invoke declarations -------------------------------------

        /// <summary>
        /// Both imports return a 16-bit state whose high bit means pressed and whose low bit holds
        /// the toggle or recent-press flag; GetKeyStates decodes it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll",
          EntryPoint = "GetKeyState",
          CharSet = System.Runtime.InteropServices.CharSet.Auto,
          ExactSpelling = true)]
        private static extern short GetKeyState(int vKey);

        [System.Runtime.InteropServices.DllImport("user32.dll",
          EntryPoint = "GetAsyncKeyState",
          CharSet = System.Runtime.InteropServices.CharSet.Auto,
          ExactSpelling = true)]
        private static extern short GetAsyncKeyState(int vKey);

        #endregion P/Invoke declarations ------------------------------------

        // ---------------------------------------------------------
        // Key state
        // ---------------------------------------------------------
        [Flags]
        private enum KeyStateFlags { None = 0, Down = 1, Toggled = 2 }

        /// <summary>
        /// Uses the asynchronous query unless async is false. Example: a return of 0x8001 (-32767
        /// as a short) sets both Down and Toggled, and 0 sets neither.
        /// </summary>
        private static KeyStateFlags GetKeyStates(Keys vKey, bool async = true)
        {
            KeyStateFlags kstate = 0;

            short retVal;

            try
            {
                if (async)
                    retVal = GetAsyncKeyState((int)vKey);
                else
                    retVal = GetKeyState((int)vKey);
            }
            // Without user32 (Mono) the modifier keys are read from Windows Forms; other keys read
            // as up.
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // Left and right variants map to the same modifier, because Control.ModifierKeys
                // cannot tell the sides apart; pressing either Shift key reports both LShiftKey
                // and RShiftKey as down.
                Keys mod = vKey == Keys.ShiftKey || vKey == Keys.LShiftKey || vKey == Keys.RShiftKey ? Keys.Shift
                    : vKey == Keys.ControlKey || vKey == Keys.LControlKey || vKey == Keys.RControlKey ? Keys.Control
                    : vKey == Keys.Menu || vKey == Keys.LMenu || vKey == Keys.RMenu ? Keys.Alt : Keys.None;
                // This path never reports Toggled, so IsKeyToggled returns false for every key
                // here.
                return mod != Keys.None && (Control.ModifierKeys & mod) == mod ? KeyStateFlags.Down : KeyStateFlags.None;
            }

            // The short is widened to int with its sign, so a pressed key's negative value still
            // has bit 0x8000 set.
            if ((retVal & 0x8000) == 0x8000)
                kstate |= KeyStateFlags.Down;
            if ((retVal & 1) == 1)
                kstate |= KeyStateFlags.Toggled;

            return kstate;
        }

        public static bool IsKeyDown(Keys key)
        {
            // Uses the asynchronous query, so the answer reflects the key at the moment of the
            // call.
            return KeyStateFlags.Down == (GetKeyStates(key) & KeyStateFlags.Down);
        }

        public static bool IsKeyToggled(Keys key)
        {
             // The Toggled bit comes from GetKeyState, as the asynchronous query only reports a
             // press since the last call.
             return KeyStateFlags.Toggled == (GetKeyStates(key, false) & KeyStateFlags.Toggled);
        }

    }

    /// <summary>
    /// A tab page's Tag holds its intended visibility as a bool, which RebuildTabs reads; items are
    /// addressed by a suffix after a fixed prefix per table.
    /// </summary>
    public class GuiState
    {
        private System.Windows.Forms.Form form;
        private System.Windows.Forms.TabControl tabControl;
        private Dictionary<string, TabPage> tabs;
        private Dictionary<string, ToolStripItem> menuItems;
        private Dictionary<string, ToolStripItem> contextItems;
        private Dictionary<string, ToolStripItem> toolItems;

        /// <summary>
        /// Item names must be unique across the menu, across all context menus together, and within
        /// the tool strip, because Dictionary.Add throws on a repeated key; among tab pages with a
        /// repeated name, only the first is kept.
        /// </summary>
        public GuiState(Form form, TabControl tabControl, MenuStrip menu, ContextMenuStrip[] contextMenus, ToolStrip tools)
        {
            this.form = form;
            this.tabControl = tabControl;
            tabs = new Dictionary<string, TabPage>();
            menuItems = new Dictionary<string, ToolStripItem>();
            contextItems = new Dictionary<string, ToolStripItem>();
            toolItems = new Dictionary<string, ToolStripItem>();
            EnumerateTabs(tabControl, tabs);
            // Page names are hidden strings that no TabState call can name, so every page is
            // visible.
            foreach (TabPage page in tabs.Values) page.Tag = true;
            // Pages added later (the plug-ins' own, whose Tag they set) join the list, or the next
            // rebuild would drop them.
            tabControl.ControlAdded += (s, e) => { if (e.Control is TabPage p && !tabs.ContainsKey(p.Name)) tabs.Add(p.Name, p); };
            AddItems(menu.Items, menuItems);
            foreach (ContextMenuStrip contextMenu in contextMenus) AddItems(contextMenu.Items, contextItems);
            AddItems(tools.Items, toolItems);
            // On every tab change, focus moves to the first tab-stop control of the newly selected
            // page.
            tabControl.Selected += new TabSelectHandler { tabControl = tabControl }.OnTabSelected;
        }

        #region - Public methods --------------------------------------------

        public void ReEnumerateTabs()
        {
            // Rebuilds the lookup from the pages the control holds now. Pages that RebuildTabs has
            // taken out as hidden are not there, so they leave the lookup and later TabState calls
            // cannot reach them.
            EnumerateTabs(tabControl, tabs);
        }

        public void TabState(string name, bool visible, bool rebuild = false)
        {
            // The name comes without its prefix: TabState("Plot", false, true) hides page tabPlot
            // at once. An unknown name is ignored, and without rebuild the change waits for the
            // next rebuilding call.
            if (tabs.ContainsKey("tab" + name)) tabs["tab" + name].Tag = visible;
            if (rebuild) RebuildTabs();
        }

        public void MenuState(string name, bool enabled, bool setVisibility = false)
        {
            // One suffix switches matching items in all three tables: "Save" reaches mnuSave,
            // conSave and tlsSave, wherever each exists. With setVisibility, a disabled item is
            // also hidden and an enabled one shown.
            if (menuItems.ContainsKey("mnu" + name))
            {
                menuItems["mnu" + name].Enabled = enabled;
                if (setVisibility) menuItems["mnu" + name].Visible = enabled;
            }
            if (contextItems.ContainsKey("con" + name))
            {
                contextItems["con" + name].Enabled = enabled;
                if (setVisibility) contextItems["con" + name].Visible = enabled;
            }
            if (toolItems.ContainsKey("tls" + name))
            {
                toolItems["tls" + name].Enabled = enabled;
                if (setVisibility) toolItems["tls" + name].Visible = enabled;
            }
        }

        public void SetCaption(string modelFile, bool hasModel, string macroFile, bool hasMacro,
                               string objectFile, bool hasObject, bool isMwPharm = false)
        {
            // Uses the first of model, macro or project that is present, with a bracketed
            // placeholder when its file name is empty. Example: hasModel with an empty modelFile
            // gives "[Diagram] - " followed by the application name; with none present, only the
            // application name is shown.
            string caption = "";
            if (hasModel)
            {
                if (modelFile == null || modelFile == "") caption = "[Diagram]";
                else caption = modelFile;
            }
            else if (hasMacro)
            {
                if (macroFile == null || macroFile == "") caption = "[Macro]";
                else caption = macroFile;
            }
            else if (hasObject)
            {
                if (objectFile == null || objectFile == "") caption = "[Project]";
                else caption = objectFile;
            }
            if (caption != "") caption += " - ";

            if (isMwPharm) caption += "Mw Pharm";
            else caption += "Edsim++";

            // A path ellipsis shortens the caption to three quarters of the form width, taking
            // characters from the middle of a long path.
            form.Text = FitCaption(caption, (int)(form.Width * 0.75));
        }

        /// <summary>
        /// Pads the trimmed caption with leading spaces so it appears centred; since it starts from
        /// form.Text, it has to run after SetCaption.
        /// </summary>
        public void CenterCaption()
        {
            Graphics g = form.CreateGraphics();
            // form.Width / 2 is integer division. Example: an 800-pixel form and a 200-pixel
            // caption leave 300 pixels to fill.
            double width = form.Width / 2 - g.MeasureString(form.Text.Trim(), form.Font).Width / 2;
            // measure width of single space char
            double spaceW = g.MeasureString(" ", form.Font).Width;
            string spaces = " ";

            // insert maximum spaces
            double filled = 0;
            // With 300 pixels and a 4-pixel space, the loop runs 74 times, giving 75 spaces with
            // the initial one; the counted spaces stay below the target.
            while (filled + spaceW < width)
            {
                spaces += " ";
                filled += spaceW;
            }
            // apply to titleBar text
            form.Text = spaces + form.Text.Trim();
        }

        #endregion Public methods -------------------------------------------

        #region - Private methods -------------------------------------------

        // Convert the item collection entries into a lookup table
        private void AddItems(ToolStripItemCollection ItemCollection, Dictionary<string, ToolStripItem> lookUp)
        {
            // Separators are skipped. Only items whose exact type is ToolStripMenuItem are
            // searched recursively, so submenu entries are indexed by their own names next to
            // their parents. Any other type, including a subclass of ToolStripMenuItem, is added
            // without its children.
            foreach (ToolStripItem item in ItemCollection)
            {
                if (item.GetType() == typeof(ToolStripSeparator))
                {
                    // nothing to add
                }
                else if (item.GetType() == typeof(ToolStripMenuItem))
                {
                    if (item as ToolStripMenuItem != null)
                    {
                        lookUp.Add(item.Name, item);
                        AddItems((item as ToolStripMenuItem).DropDownItems, lookUp);
                    }
                }
                else
                {
                    lookUp.Add(item.Name, item);
                }
            }
        }

        private void EnumerateTabs(TabControl tabControl, Dictionary<string, TabPage> lookUp)
        {
            // Clearing first makes the lookup hold only the pages present in the control at the
            // moment of the call.
            lookUp.Clear();
            foreach (TabPage page in tabControl.TabPages)
            {
                if (!lookUp.ContainsKey(page.Name)) lookUp.Add(page.Name, page);
            }
        }

        private void RebuildTabs()
        {
            // Empties the control and re-adds the pages whose Tag is true, in the order the lookup
            // yields them. The previously selected page stays selected if it is still shown;
            // otherwise the control picks one. The control stays hidden meanwhile, so it is never
            // shown half-built.
            tabControl.Visible = false;

            TabPage selected = tabControl.SelectedTab;
            tabControl.TabPages.Clear();
            foreach (TabPage page in tabs.Values)
            {
                // A null Tag counts as hidden; any other Tag must be a bool for the cast to
                // succeed.
                if (page.Tag != null && (bool)page.Tag)
                {
                    tabControl.TabPages.Add(page);
                    if (page == selected)
                    {
                        tabControl.SelectedTab = page;
                    }
                }
            }

            // Update the tab control and its contents
            if (tabControl.SelectedTab != null) tabControl.SelectedTab.SelectNextControl(tabControl.SelectedTab, true, false, true, false);

            tabControl.Visible = true;
        }

        private string FitCaption(string text, int width)
        {
            return CompactString(text, width, SystemFonts.CaptionFont, TextFormatFlags.PathEllipsis);
        }

        private string CompactString(string text, int width, Font font, TextFormatFlags flags)
        {
            // Make a copy of the original string
            string resultString = string.Copy(text);

            // With ModifyString, TextRenderer rewrites the passed string in place to the shortened
            // text, so the work is done on a fresh copy and the caller's string stays as it was.
            // The zero height leaves only the width as a limit.
            TextRenderer.MeasureText(resultString, font, new Size((int)width, 0), flags | TextFormatFlags.ModifyString);

            // Return the modified string
            return resultString;

        }

        #endregion Private methods ------------------------------------------

        /// <summary>
        /// Holds the tab control for the Selected handler that the constructor wires up.
        /// </summary>
        private sealed class TabSelectHandler
        {
            public TabControl tabControl;

            internal void OnTabSelected(object sender, EventArgs e)
            {
                TabPage selected = tabControl.SelectedTab;
                if (selected != null) selected.SelectNextControl(selected, true, false, true, false);
            }
        }

    } // EndClass: GuiState


    /// <summary>
    /// In timed mode, the Stopwatch measures from the end of one call to the start of the next, and
    /// that time is written before the next text.
    /// </summary>
    public class Logger
    {
        public Stopwatch timer;

        private RichTextBox txtBox;
        private bool isTimed;

        #region - Constructor -----------------------------------------------

        // ---------------------
        // create logger instance
        // ---------------------
        public Logger(RichTextBox txtBox)
        {
            timer = new Stopwatch();
            isTimed = false;
            this.txtBox = txtBox;
        }

        #endregion Constructor ----------------------------------------------

        #region - Public methods --------------------------------------------

        public void Out(string text, bool? isTimed = null)
        {
            // The short overloads forward to the full one with a single trailing line feed unless
            // feeds are given, and they keep the timed mode when isTimed is null.
            Out(0, text, 1, isTimed);
        }

        public void Out(int feeds, string text, bool? isTimed = null)
        {
            Out(feeds, text, 1, isTimed);
        }

        public void Out(string text, int feeds, bool? isTimed = null)
        {
            Out(0, text, feeds, isTimed);
        }

        /// <summary>
        /// Example: Out("Loading", 0, true) followed 123 ms later by Out("Done") writes "Loading
        /// 123:", a line break, "Done" and a line break. With the default trailing feed, the time
        /// would land on its own line instead.
        /// </summary>
        public void Out(int preFeeds, string text, int postFeeds, bool? isTimed = null)
        {
            // Add the elapsed time to the previous line
            if (this.isTimed)
            {
                // PadLeft(5) right-aligns up to five digits, so 123 becomes "  123"; longer values
                // are written in full.
                txtBox.AppendText(timer.ElapsedMilliseconds.ToString().PadLeft(5) + ":");
                txtBox.AppendText(System.Environment.NewLine);
            }

            // Add any preceding line feeds
            AddLineFeeds(preFeeds);

            // Add the text
            txtBox.AppendText(text);

            // Add any trailing line feeds
            AddLineFeeds(postFeeds);

            // Reset the timer
            if (isTimed.HasValue) this.isTimed = isTimed.Value;
            // Restart zeroes the timer and keeps it running for the next line; Reset zeroes and
            // stops it when timing is off.
            if (this.isTimed) timer.Restart(); else timer.Reset();

            // Moving the caret to the end and scrolling to it keeps the newest text in view.
            txtBox.SelectionLength = 0;
            txtBox.SelectionStart = txtBox.Text.Length;
            txtBox.ScrollToCaret();
        }

        #endregion Public methods -------------------------------------------

        #region - Private methods -------------------------------------------

        private void AddLineFeeds(int preFeeds)
        {
            for (int i = 0; i < preFeeds; i++)
            {
                txtBox.AppendText(System.Environment.NewLine);
            }
        }

        #endregion Private methods ------------------------------------------

    } // EndClass: Logger


    /// <summary>
    /// Only MruItems is written to XML. File and Menu are set after loading and must be in place
    /// before Update, Add or Save runs.
    /// </summary>
    public class MruList
    {
        [System.Xml.Serialization.XmlArray("MruItems")]
        [System.Xml.Serialization.XmlArrayItem("MruItem")]
        public List<string> MruItems;

        [System.Xml.Serialization.XmlIgnore]
        public string File;

        [System.Xml.Serialization.XmlIgnore]
        public ToolStripMenuItem Menu;

        #region - Constructors ----------------------------------------------

        public MruList()
        {
            MruItems = new List<string>();
        }

        #endregion Constructors ---------------------------------------------

        #region - Events ----------------------------------------------------

        /// <summary>
        /// Raised with the clicked menu item as sender, so a handler can read the file path from
        /// its Text.
        /// </summary>
        public event EventHandler Click;

        // Load the MRU list from a file
        public static MruList Load(string file, ToolStripMenuItem menu)
        {
            MruList mru;

            // A missing file gives an empty list. Update then drops paths that no longer exist
            // from memory and the menu; the file keeps them until the next Save.
            if (System.IO.File.Exists(file)) mru = XmlTools.DeSerialize<MruList>(FileExt.ReadFile(file));
            else mru = new MruList();

            mru.File = file;
            mru.Menu = menu;
            mru.Update();

            return mru;
        }

        #endregion Events ---------------------------------------------------

        #region - Event Handlers --------------------------------------------

        private void OnItemClick(object sender, EventArgs e)
        {
            if (this.Click != null)

				this.Click(sender, e);
        }

        /// <summary>
        /// Empties the list and stores the empty state at once.
        /// </summary>
        private void OnClearClick(object sender, EventArgs e)
        {
            // Clear the mru list
            MruItems.Clear();
            Update();
            Save();
        }

        #endregion Event Handlers -------------------------------------------

        #region - Public methods --------------------------------------------

        // Add a file to the list and update the menu
        public void Add(string item, bool update = true, bool save = true)
        {
            // An existing path moves to the front instead of being listed twice. The comparison is
            // exact and case-sensitive, so paths that differ only in case count as two entries.
            if (MruItems.Contains(item)) MruItems.Remove(item);
            MruItems.Insert(0, item);
            // Example: with ten entries, adding a new path makes eleven, and the oldest, at the
            // end, is removed.
            if (MruItems.Count > 10) MruItems.RemoveAt(MruItems.Count - 1);
            // Callers adding several paths can pass false here and call Update and Save once at
            // the end.
            if (update) Update();
            if (save) Save();
        }

        // Update the menu with current contents of MruItems list
        public void Update()
        {
            // Rebuilds the menu from MruItems, keeping only paths that still exist on disk.
            Menu.DropDownItems.Clear();
            foreach (string file in MruItems)
            {
                if (System.IO.File.Exists(file))
                    Menu.DropDownItems.Add(file, null, new EventHandler(OnItemClick));
            }

            // MruItems is refilled from the menu texts, so the list matches what is shown. This
            // happens before the "Clear List" entry is added, so that entry never enters the list.
            MruItems.Clear();
            foreach (var o in Menu.DropDownItems) MruItems.Add(((ToolStripMenuItem)o).Text);
            // The clear entry appears only when at least one path is listed.
            if (Menu.DropDownItems.Count > 0) Menu.DropDownItems.Add("Clear List", null, new EventHandler(OnClearClick));
        }

        // Save the MRU list
        public void Save()
        {
            // Serialize object and save to file
            FileExt.WriteFile(File, XmlTools.Serialize(this, false));
        }

        #endregion Public methods -------------------------------------------

    } // EndClass: MruList

}  // EndNamespace: EdSim
