/*
 * Keeps up to 10 recently used file paths, newest first, shows them in a menu's drop-down, and
 * saves them to an XML file. Load sets File and Menu, which Update and Save need, and prunes paths
 * to files that no longer exist. Clicking an entry raises Click, with the menu item as sender and
 * its Text holding the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Sysatro.Edsim.FileLib;
using Sysatro.Edsim.XmlLib;
namespace Sysatro.Edsim
{
		public class MruList
		{
				// XmlSerializer requires a public parameterless constructor, so we'll use XmlIgnore on non ser fields
				[XmlArray("MruItems")]
				[XmlArrayItem("MruItem")]
				public List<string> MruItems;
				[XmlIgnore]
				public string File;
				[XmlIgnore]
				public ToolStripMenuItem Menu;
				public event EventHandler Click;
				
				public MruList()
				{
						MruItems = new List<string>();
				}
				private void menuItem_Click(object sender, EventArgs e){
						if (Click!=null) Click(sender, e);
				}
				private void clear_Click(object sender, EventArgs e)
				{
						MruItems.Clear();
						Update();
						Save();
				}
				/// <summary>
				/// Moves an existing entry to the front instead of duplicating it. E.g. adding b to
				/// [a, b, c] gives [b, a, c]; an eleventh entry drops the oldest. Matching is exact
				/// and case-sensitive.
				/// </summary>
				public void Add(string item, bool update = true, bool save = true)
				{
						if (MruItems.Contains(item)){
								MruItems.Remove(item);
						}
						MruItems.Insert(0, item);
						if (MruItems.Count > 10){
								MruItems.RemoveAt(MruItems.Count - 1);
						}
						if (update){
								Update();
						}
						if (save){
								Save();
						}
				}
				/// <summary>
				/// Lists only paths whose files exist, then refills MruItems from the menu so
				/// missing files are dropped for good.
				/// </summary>
				public void Update()
				{
						Menu.DropDownItems.Clear();
						foreach (var path in MruItems){
								if (System.IO.File.Exists(path)){
										Menu.DropDownItems.Add(path, null, menuItem_Click);
								}
						}
						MruItems.Clear();
						foreach (var item in Menu.DropDownItems){
								MruItems.Add( ((ToolStripMenuItem)item).Text );
						}
						// "Clear" is added after MruItems is refilled, so it never becomes a list
						// entry.
						if (Menu.DropDownItems.Count > 0){
								Menu.DropDownItems.Add("Clear", null, clear_Click);
						}
				}
				public void Save()
				{
						FileExt.WriteFile(File, XmlTools.Serialize(this));
				}
				/// <summary>
				/// A missing file gives an empty list.
				/// </summary>
				public static MruList Load(string file, ToolStripMenuItem menu)
				{
						MruList list;
						if (System.IO.File.Exists(file)){
								list = XmlTools.DeSerialize<MruList>(FileExt.ReadFile(file));
						} else {
								list = new MruList();
						}
						list.File = file;
						list.Menu = menu;
						list.Update();
						return list;
				}
		}
}
