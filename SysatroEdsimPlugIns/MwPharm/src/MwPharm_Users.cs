/*
 * Manages the users sheet: a list box shows every MwpUser record sorted by lower-case user name,
 * selecting an entry copies its fields into the input cells, and buttons insert, update or delete
 * the record. userID, userREC and userLIST hold the current selection; userID 0 means none, and
 * then the update and delete buttons are hidden. ListUsers reselects the current user after each
 * change, so the cells stay in step with the database.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PluLib;

using SpreadsheetGear;

namespace Sysatro.Edsim.PlugIns {

partial class MwPharm {

    private void UsersInit() {
        txtUsrFullName    = wsUsers.Range["txtUsrFullName"];
        txtUsrUserName    = wsUsers.Range["txtUsrUserName"];
        txtUsrPassWord    = wsUsers.Range["txtUsrPassWord"];
        txtUsrAccessLevel = wsUsers.Range["txtUsrAccessLevel"];
        rngUsrFields      = wsUsers.Range["rngUsrFields"];
        butUsrDelete      = wsUsers.Shapes["butUsrDelete"];
        butUsrUpdate      = wsUsers.Shapes["butUsrUpdate"];
        butUsrInsert      = wsUsers.Shapes["butUsrInsert"];
        shpUser           = wsUsers.Shapes["lstUser"];
        lstUser           = shpUser.ControlFormat;
        shpUser.TextFrame.Characters.Font.Name = "Consolas";
        shpUser.TextFrame.Characters.Font.Size =  10;
        UpdateUserGUI();
        ClearUser();
    }

    private Boolean UsersUpdate() {
        UpdateWindow(wsUsers);
        ListUsers();
        UpdateUserGUI();
        return true;    
    }

    private void UsersAction(SpreadsheetGear.Shapes.IShape shape) {
        switch (shape.Name) {
            case "lstUser": SelectUser(); break;
            case "butUsrDelete": DeleteUser(); break;
            case "butUsrUpdate": UpdateUser(EStoreMode.Update); break;
            case "butUsrInsert": UpdateUser(EStoreMode.Insert); break;
        }
        UpdateUserGUI();
    }

    private void UserChange(IRange range) {
    }

    private void UpdateUserGUI() {
        // The delete button is also hidden for userID 1, so that user cannot be deleted from this
        // sheet.
        butUsrDelete.Visible = butUsrUpdate.Visible = !(userID == 0);
        if (userID == 1) butUsrDelete.Visible = false;
    }
    
// Subroutines -------------------------------------

    private void ClearUser() {
        userID = 0;
        userREC = null;
        ClearRange(rngUsrFields);
    } 

    private void DeleteUser(Boolean warn = true) {
        if (userID == 0) return;
        dbMwPharm.Delete("MwpUser", userREC);
        ListUsers();
    }

    private void UpdateUser(EStoreMode mode, Boolean warn = true) {
        if (mode == EStoreMode.Update && userID == 0) return;
        // The level is the index of the chosen text in Levels, raised to at least 1, so the entry
        // at index 0, unknown text or a blank cell all give 1.
        int iLevel = Math.Max(1, Array.IndexOf(Levels, txtUsrAccessLevel.Value));
        TRecord defRecord, record = new TRecord {
            {"UserID",         userID},
            {"FullName",       txtUsrFullName.Value},
            {"UserName",       txtUsrUserName.Value},
            {"PassWord",       txtUsrPassWord.Value},
            {"AccessLevel",    iLevel}};
        // Insert drops UserID so the database assigns it; the returned record carries the new key,
        // which becomes the selection.
        if (mode == EStoreMode.Insert) record.Remove("UserID");
        defRecord = dbMwPharm.Store("MwpUser", record, "UserID", mode);
        if (defRecord != null) {
            userID     = (int)defRecord["UserID"];
            userREC    = defRecord;
            if (warn)   DBUpdateInsertMessage("User", defRecord["FullName"]);
        } else {
            DBErrorMessage();
        }
        ListUsers();
    }

    /// <summary>
    /// Leaves the list empty when no database is open. While filling, the row matching userID is
    /// selected and its fields reloaded; if none matches, for example after a delete, the selection
    /// and cells are cleared.
    /// </summary>
    private void ListUsers() {
        lstUser.RemoveAllItems();
        if (dbMwPharm == null) return;
        userLIST = dbMwPharm.List("MwpUser", null, "lower(UserName)");
        foreach (TRecord rec in userLIST) {
            lstUser.AddItem(rec["FullName"].ToString());
            if ((int)rec["UserID"] == userID) {
                lstUser.ListIndex = lstUser.ListCount - 1;
                SelectUser();
            }
        }
        if (lstUser.ListIndex == -1)
            ClearUser();
    }

    private void SelectUser() {
        if (lstUser.ListIndex == -1) return;
        TRecord rec = userREC = userLIST[lstUser.ListIndex];
        userID = (int)rec["UserID"];
        // A missing or unreadable level falls back to 1 before Levels is indexed.
        int iLevel = MathExt.Convert<int>(rec["AccessLevel"], null, 1);
        txtUsrFullName    .Value = rec["FullName"];
        txtUsrUserName    .Value = rec["UserName"];
        txtUsrPassWord    .Value = rec["PassWord"];
        txtUsrAccessLevel .Value = Levels[iLevel];
    }

}
} // Namespace end
