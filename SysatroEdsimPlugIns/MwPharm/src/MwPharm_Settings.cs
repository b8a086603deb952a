/*
 * Handles the settings sheet: the theme dropdown lists the .mwx files under the plug-in's Themes
 * folder, and the settings file supplies the theme and the database connection string. A chosen
 * theme is saved, and its XML is deserialized into styles that are applied to the plug-in's sheets
 * and charts. A changed connection is tested with a fresh database object before it is saved;
 * success logs the user out, and failure restores the saved settings.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Collections.Generic;

using Sysatro.Edsim.XmlLib;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.TheLib;
using Sysatro.Edsim.PluLib;
using SpreadsheetGear;

namespace Sysatro.Edsim.PlugIns
{

partial class MwPharm {

    /// <summary>
    /// Order matters: set must exist before LoadSettings applies the stored theme. UpdateConnection
    /// without an argument only opens dbMwPharm from the stored string, with no prompt.
    /// </summary>
    private void SettingsInit() {
        txtConnection = wsSettings.Range["txtConnection"];
        txtTheme = wsSettings.Range["txtTheme"];
        // List available themes
        var path = System.Windows.Forms.Application.StartupPath + "\\PlugIns\\MwPharm\\Themes\\*.mwx";
        List<String> themes = (Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path), SearchOption.AllDirectories)).ToList();
        themes = themes.Select(item => Path.GetFileNameWithoutExtension(item)).ToList();
        SpecialCells.AddListbox(txtTheme, themes);
        // Load settings
        set = new Settings(System.Windows.Forms.Application.StartupPath + "\\PlugIns\\MwPharm\\MwPharm.xml");
        LoadSettings();
        UpdateConnection();
        if (txtTheme.Value == null) ApplyTheme("Light");
    }    

    private Boolean SettingsUpdate() {
        UpdateWindow(wsSettings);
        return true;
    }

    private void SettingsAction(SpreadsheetGear.Shapes.IShape shape) {
        switch (shape.Name) {
            case "butResetConnection": ResetConnection(); break;
        }
        // Any action on this sheet, even on an unlisted shape, sets resetUserRegimen.
        resetUserRegimen = true;
    }

    private void SettingsChange(IRange range) {
        var name = range.Name == null ? "" : range.Name.Name;
        switch (name) {
            case "txtTheme": ApplyTheme(range.Text); break;
            case "txtConnection": UpdateConnection(range.Text); break;
        }
        // Any edit on this sheet, named cell or not, sets resetUserRegimen.
        resetUserRegimen = true;
    }
            
// Subroutines -------------------------------------
    
    private void ResetConnection() {
        set.ResetConnect();
        UpdateConnection(set.Connect);
    }

    /// <summary>
    /// A new string must be confirmed, or else the cell is restored. The string is tested by
    /// opening a database: on success it is saved and, for a new string, the active and search
    /// state are cleared and the login sheet is shown; on failure the saved settings are reloaded.
    /// In both cases dbMwPharm is then reopened from whatever string remains.
    /// </summary>
    private void UpdateConnection(String connect = null) {
        if (connect != null) {
            String text = "You will be logged out after changing the connection string. Continue?";
            if (Dialogs.MsgBox.Show(form, text, "Database", System.Windows.Forms.MessageBoxButtons.OKCancel) != System.Windows.Forms.DialogResult.OK) {
                txtConnection.Value = set.Connect;
                return;
            }
            set.Connect = connect;
        }
        TDatabase db = new TDatabase(set.Connect);
        if (db.Error == null) {
            set.Save();
            if (connect != null) {
                ActiveState.Clear();
                SearchState.Clear();
                Login();
                wsLogin.Select();
            }
        } else {
            String text = string.Format("ERROR: Database connection failed.\n\n{0}", db.Error);
            Dialogs.MsgBox.Show(form, text, "Database", System.Windows.Forms.MessageBoxButtons.OK);
            set.Load();
        }
        dbMwPharm = new TDatabase(set.Connect);
        txtConnection.Value = set.Connect;
    }

    private void ApplyTheme(String name) {
        txtTheme.Value = name;
        SaveSettings();
        // Load theme settings
        var path = System.Windows.Forms.Application.StartupPath + "\\PlugIns\\MwPharm\\Themes\\" + name + ".mwx";
        var xmlDoc = new XmlDocument();
        // With no resolver, external entities and DTDs referenced by the theme file are not
        // fetched.
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(path);
        theme = XmlTools.DeSerialize<Theme>(xmlDoc.OuterXml);
    // Default styles
        theme.SetStyles(wsSimulation, null, StyleType.Range);
    // Chart styles    
        theme.SetStyles(wsSimulation, "chtSim", StyleType.Chart);
        theme.SetStyles(wsFitting, "chtFit", StyleType.Chart);
        theme.SetStyles(wsStatus, "chtStatus", StyleType.Diagram, true);
        theme.SetStyles(wsDosing, "chtLine", StyleType.Chart);
        theme.SetStyles(wsDosing, "chtBar", StyleType.Diagram);
        chtBar.Axes[SpreadsheetGear.Charts.AxisType.Category].HasMajorGridlines = false;
        chtBar.Axes[SpreadsheetGear.Charts.AxisType.Value].HasMajorGridlines = false;
    }

    /// <summary>
    /// ApplyTheme writes the name back to the cell and saves, so loading also triggers a save.
    /// </summary>
    private void LoadSettings() {
        set.Load();
        txtTheme.Value = set.Theme;
        if (txtTheme.Value == null)
            txtTheme.Value = "Light";
        ApplyTheme(set.Theme);
    }
    
    private void SaveSettings() {
        // The theme name is taken from the cell's displayed text.
        set.Theme = txtTheme.Text;
        set.Save();
    }
}
} // Namespace end
