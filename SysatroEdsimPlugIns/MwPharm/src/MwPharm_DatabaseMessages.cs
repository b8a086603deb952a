/*
 * Builds the plug-in's user-facing database messages: a delete confirmation dialog that returns
 * the user's choice, and status-bar notices after a store or a failed database operation. The
 * store notice reads the last SQL text held by dbMwPharm to tell an insert from an update, so it
 * must be called right after the store it reports on.
 */
using System;
using System.Linq;
using Sysatro.Dialogs;


using System.Windows.Forms;

using SpreadsheetGear;
using Sysatro.Edsim.XmlLib;
using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModSim;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.TheLib;

namespace Sysatro.Edsim.PlugIns {
partial class MwPharm {

    private Boolean DBDeleteMessage(String table, object field, object field2 = null, String text = "") {
        String key = DBItemID(table, field, field2);
        key = "Are you sure you want to delete " + key + "\n" + text;
        // Returns true only when the user answers OK; any other dialog result gives false.
        if (Dialogs.MsgBox.Show(form, key, "Delete "+table, MessageBoxButtons.OKCancel) == DialogResult.OK)
            return true;
        else return false;
    }

    private void DBUpdateInsertMessage(String table, object field, object field2 = null) {
        String text;
        if (field2 == null) {
            text = string.Format(table + " <{0}>", field);
        } else {
            text = string.Format(table + " <{0} [{1}]>", field, field2);
        }
        // Any SQL containing INSERT counts as an add; everything else is reported as an update.
        Boolean insert = dbMwPharm.SQL.Contains("INSERT");
        if (insert) text += " has been added to the database.";
        else text += " has been updated in the database.";
        pman.DoStatus(text.Replace("\n", ""));
    }

    private void DBErrorMessage() {
        String text;
        if (dbMwPharm.Error != null) text = "Database error: \n\n" + dbMwPharm.Error;
        else text = "Database error: \n\nUnknown error";
        pman.DoStatus(text.Replace("\n", ""));
    }
}
} // Namespace end
