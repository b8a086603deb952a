/*
 * Keeps lookup tables of ribbon tab pages and of menu, toolbar and status-bar items, keyed by
 * control name, and switches them on or off by a short name to which it adds the prefix "tab",
 * "menu", "btn" or "pnl". Tab visibility is only recorded in each page's Tag as a bool, and
 * rebuildTab later re-adds just the pages flagged true. It also builds the window caption from the
 * open document's file name, shortened to fit the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
namespace Sysatro.Edsim
{
	public class GuiState
	{
		private Form mainForm;
		private TabControl ribbonTabs;
		/// <summary>
		/// Keyed by TabPage.Name and holds every page, hidden ones included, because rebuildTab
		/// reads pages from here rather than from the control.
		/// </summary>
		private Dictionary<string,TabPage> ribbonTabList;
		private Dictionary<string,ToolStripItem> mainMenus;
		private Dictionary<string,ToolStripItem> mainToolBtns;
		private Dictionary<string,ToolStripItem> mainStatusPanels;
		/// <summary>
		/// Reads the pages currently on the control, so it should run while all pages are still
		/// attached; after a rebuild, hidden pages are no longer on the control and would drop out
		/// of the list.
		/// </summary>
		public void ReEnumerateTabs()
		{
			rebuildTabList(ribbonTabs, ribbonTabList);
		}
		/// <summary>
		/// For example, "Model" looks up "tabModel"; unknown names are ignored. Passing rebuild
		/// false lets a caller set several flags and rebuild once.
		/// </summary>
		public void TabState(string name, bool visible, bool rebuild = false)
		{
			if (ribbonTabList.ContainsKey("tab" + name)){
				ribbonTabList["tab" + name].Tag = visible;
			}
			
			if (rebuild){
				rebuildTab();
			}
		}
		/// <summary>
		/// One name drives all three kinds of control, e.g. "Save" affects menuSave, btnSave and
		/// pnlSave where they exist; with setVisibility, disabled items are also hidden.
		/// </summary>
		public void MenuState(string name, bool enabled, bool setVisibility = false)
		{
			if (mainMenus.ContainsKey("menu" + name)){
				mainMenus["menu" + name].Enabled = enabled;
				if (setVisibility){
					mainMenus["menu" + name].Visible = enabled;
				}
			}
			if (mainToolBtns.ContainsKey("btn" + name)){
				mainToolBtns["btn" + name].Enabled = enabled;
				if (setVisibility){
					mainToolBtns["btn" + name].Visible = enabled;
				}
			}
			if (mainStatusPanels.ContainsKey("pnl" + name)){
				mainStatusPanels["pnl" + name].Enabled = enabled;
				if (setVisibility){
					mainStatusPanels["pnl" + name].Visible = enabled;
				}
			}
		}
		/// <summary>
		/// Only the first true flag in the order model, macro, object is used, and a null or empty
		/// file gives a placeholder. E.g. hasModel with "a.mdl" gives "a.mdl - Macro Editor &amp;
		/// Simulator"; with no flags set, only the product name remains.
		/// </summary>
		public void SetCaption(string modelFile, bool hasModel, string macroFile, bool hasMacro, string objectFile, bool hasObject, bool isMwPharm = false)
		{
			string newTitle = "";
			if (hasModel){
				if (modelFile==null || modelFile==""){
					newTitle = "( new model )";
				}
				else{
					newTitle = modelFile;
				}
			}
			else if (hasMacro){
				if (macroFile==null || macroFile==""){
					newTitle = "( new macro )";
				}
				else{
					newTitle = macroFile;
				}
			}
			else if (hasObject){
				if (objectFile==null || objectFile==""){
					newTitle = "( new object )";
				}
				else{
					newTitle = objectFile;
				}
			}
			if (newTitle!=""){
				newTitle = newTitle + " - ";
			}
			if (isMwPharm){
				newTitle = newTitle + "MEL Pharmacy Simulation";
			}
			else{
				newTitle = newTitle + "Macro Editor & Simulator";
			}
			// Shortened to three quarters of the form width in the caption font, with an ellipsis
			// in the middle of the path.
			mainForm.Text = CompactName(newTitle, (int)(mainForm.Width * 0.75));
		}
		/// <summary>
		/// Pads the caption with leading spaces. E.g. a form 800 wide, text 200 wide and a space 4
		/// wide give capWidth 300, so 74 spaces are added. Trimming first keeps repeated calls from
		/// piling up padding.
		/// </summary>
		public void CenterCaption()
		{
			Graphics g = mainForm.CreateGraphics();
			double capWidth = mainForm.Width / 2 - g.MeasureString(mainForm.Text.Trim(), mainForm.Font).Width / 2;
			double spWidth = g.MeasureString(" ", mainForm.Font).Width;
			string cap = "";
			for (double i = 0; i+spWidth < capWidth; i += spWidth){
				cap += " ";
			}
			mainForm.Text = cap + mainForm.Text.Trim();
		}
		/// <summary>
		/// Flattens a menu tree recursively and skips separators; Dictionary.Add throws if two
		/// items share a name.
		/// </summary>
		private void enumListMenu(ToolStripItemCollection menuItemCol, Dictionary<string,ToolStripItem> list)
		{
			foreach (ToolStripItem item in menuItemCol){
				if (item.GetType() != typeof(ToolStripSeparator)){
					if (item.GetType() == typeof(ToolStripMenuItem)){
						ToolStripMenuItem hItem = item as ToolStripMenuItem;
						if (hItem!=null){
							list.Add(hItem.Name, item);
							enumListMenu(hItem.DropDownItems, list);
						}
					}
					else{
						list.Add(item.Name, item);
					}
				}
			}
		}
		/// <summary>
		/// If two pages share a name, the first one is kept.
		/// </summary>
		private void rebuildTabList(TabControl tabCol, Dictionary<string,TabPage> list)
		{
			list.Clear();
			foreach (TabPage tab in tabCol.TabPages){
				if (!list.ContainsKey(tab.Name)){
					list.Add(tab.Name, tab);
				}
			}
		}
		private void rebuildTab()
		{
			// The control stays hidden while pages are removed and re-added, then is shown again.
			// Pages with a null Tag count as hidden.
			ribbonTabs.Visible = false;
			TabPage curTab = ribbonTabs.SelectedTab;
			ribbonTabs.TabPages.Clear();
			foreach (TabPage tab in ribbonTabList.Values){
				if (tab.Tag != null && (bool)tab.Tag){
					ribbonTabs.TabPages.Add(tab);
					// The previous selection is restored only if that page is still visible.
					if (tab==curTab){
						ribbonTabs.SelectedTab = tab;
					}
				}
			}
			if (ribbonTabs.SelectedTab != null){
				// Moves focus to the first tab-stop control on the selected page.
				ribbonTabs.SelectedTab.SelectNextControl(ribbonTabs.SelectedTab, true, false, true, false);
			}
			ribbonTabs.Visible = true;
		}
		private string CompactName(string text, int maxWidth)
		{
			return CompactName(text, maxWidth, SystemFonts.CaptionFont, TextFormatFlags.PathEllipsis);
		}
		private string CompactName(string text, int maxWidth, Font font, TextFormatFlags flags)
		{
			// ModifyString makes MeasureText write the shortened text back into the string it was
			// given, so a copy is passed in to leave the caller's text unchanged.
			string name = string.Copy(text);
			TextRenderer.MeasureText(
				name, font, // text and font
				new Size(maxWidth, 0), //width constraint
				flags | TextFormatFlags.ModifyString); // ModifyString modifies text by removing chars
			return name;
		}
		/// <summary>
		/// Event-handler form of the focus step in rebuildTab; tabControl must be set before it is
		/// attached.
		/// </summary>
		private sealed class TabFocusHandler
		{
			public TabControl tabControl;
			public void FocusSelectedTab(object sender, EventArgs e)
			{
				TabPage tab = tabControl.SelectedTab;
				if (tab != null){
					tab.SelectNextControl(tab, true, false, true, false);
				}
			}
		}
	}
}
