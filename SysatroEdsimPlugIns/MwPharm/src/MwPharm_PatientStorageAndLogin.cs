/*
 * Moves patient data between the patient worksheet's input cells and the database's Patient table,
 * and handles the login screen, the About screen and database warm-up. UpdatePatient reads the
 * cells into a record and stores it, and LoadPatient fills the cells from a row of the current
 * search list; both use ActiveState to share the current patient, case and user. The patient
 * filter methods keep at most one filter active and refresh the list through ListPatients. Login
 * checks the entered credentials, and ApplyPermissions decides which worksheets are shown for the
 * resulting access level. After a successful login, CacheDatabase runs one background query while
 * it animates the progress bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using Sysatro.Edsim.MatLib;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.ModWrk;
using Sysatro.Edsim.OutSsg;
using Sysatro.Edsim.PatLib;
using Sysatro.Edsim.PluLib;
using Sysatro.Edsim.TheLib;
using Sysatro.Edsim.XmlLib;
using Sysatro.Edsim.DatLib;
using Sysatro.Dialogs;

using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using System.Windows.Forms;
using System.Threading;

namespace Sysatro.Edsim.PlugIns {
  public partial class MwPharm : PlugInGear {
    /// <summary>
    /// Saves the patient cells and stamps the record with the current time as its last change. In
    /// Insert mode the patient ID is left out so that Store can assign a new one. If a case is
    /// open, an update re-saves that case, while an insert copies the open case into a new case row
    /// that belongs to the new patient and then loads it.
    /// </summary>
    void UpdatePatient(EStoreMode mode, bool warn = true) {
      txtPatDoc.Value = DateTime.Now; // versus LastModified

      // Each fallback below is the matching value of Patient.Standard, scaled into the units shown
      // in the cells. LoadPatient uses the same fallbacks, so an empty cell saves and reloads as
      // the standard value.
      double bw, bh, ccr, ccr0, dt, clcr, kchild;
      double vol = 0.11312;

      TRecord patREC;

      Patient pat = Patient.Standard;
      string patDob = DateExt.ToISO(txtPatDob.Value, false);
      string patDoc = DateExt.ToISO(txtPatDoc.Value, false);
      
      // First() throws InvalidOperationException when the cell text matches none of the lookup
      // values, for example after a manual edit to an unlisted label.
      int sex = (int)Sex.Where(dict => dict.Value == txtPatSex.Text).First().Key;
      int race = (int)Race.Where(dict => dict.Value == txtPatRace.Text).First().Key;
      int rfuncw = (int)RFuncW.Where(dict => dict.Value == txtPatRFuncW.Text).First().Key;
      int rfunc = (int)RFunc.Where(dict => dict.Value == txtPatRFunc.Text).First().Key;

      bw = MathExt.Convert<double>(txtPatBw.Value, null, pat.Bw);
      bh = MathExt.Convert<double>(txtPatBh.Value, null, pat.Bh * 100.0);
      ccr = MathExt.Convert<double>(txtPatCcr1.Value, null, pat.Ccr1 / vol);
      ccr0 = MathExt.Convert<double>(txtPatCcr0.Value, null, pat.Ccr0 / vol);
      dt = MathExt.Convert<double>(txtPatDt.Value, null, pat.dt);
      clcr = MathExt.Convert<double>(txtPatCLcr.Value, null, pat.CLcr * 1000.0 / 60.0 * pat.Bsa);
      kchild = MathExt.Convert<double>(txtPatKChild.Value, null, pat.KChild);

      patREC = new TRecord() {
            {"PatID",ActiveState.patID},
            {"PatNUM",txtPatNum.Text},
            {"PatName",txtPatName.Value},

            {"BirthDate",patDob},
            {"Sex",sex},
            {"Race",race},

            {"Address",txtPatAddress.Value},
            {"ZipCode",txtPatZip.Value},
            {"City",txtPatCity.Value},

            {"Doctor",txtPatDoctor.Value},
            {"Physician",txtPatPhysician.Value},
            {"Ward",txtPatWard.Value},
            {"RoomNUM",txtPatRoom.Value},

            {"PatDesc",txtPatDesc.Value},
            {"Pathology", txtPatPatho.Value},

            {"Bw",bw}, 
            {"Bh",bh}, 
            {"Ccr",ccr}, 
            {"Ccr0",ccr0}, 
            {"Dt",dt}, 
            {"CLcr",clcr},
            {"KChild",kchild},
            {"RFuncW", rfuncw},
            {"RFunc", rfunc},

            {"LastModified",patDoc}
          };

      // Without this removal, Insert would try to write the current patient's ID into the new row.
      if(mode == EStoreMode.Insert)
        patREC.Remove("PatID");
      
      // A null result means the store failed; the else branch reports the error and returns before
      // the patient list is refreshed.
      patREC = dbMwPharm.Store("Patient",patREC,"PatID",mode);
      if(patREC != null) {
        ActiveState.patREC = patREC;
        ActiveState.patID = MathExt.Convert<int>(patREC["PatID"]);
        if(warn) {
          DBUpdateInsertMessage("Patient",patREC["PatName"],patREC["PatNUM"]);
        }

        if(ActiveState.caseREC != null) {
          if(mode != EStoreMode.Insert) {
            UpdateCase(ActiveState.caseID,false);
          }
          else {
            TRecord tmpREC;

            tmpREC = new TRecord() { {"CaseID",ActiveState.caseID} };
            // The case is read back in full so that its copy keeps every field except its ID. Only
            // RefPatID is changed, to point at the newly inserted patient.
            patREC = dbMwPharm.Select("Casus",tmpREC);
            patREC.Remove("CaseID");
            patREC["RefPatID"] = ActiveState.patID;
            patREC = dbMwPharm.Store("Casus",patREC,"CaseID",EStoreMode.Insert);
            if(patREC != null) {
              int caseID = MathExt.Convert<int>(patREC["CaseID"]);
              LoadCase(caseID,false);
            }
          }
        }
      }
      else {
        DBErrorMessage();
        return;
      }
      ListPatients(false);
    }

    /// <summary>
    /// Fills the patient cells from the selected entry of SearchState.patLIST and then loads the
    /// chosen case. It returns early if the user cancels the warning, nothing is selected, or the
    /// list entry is null.
    /// </summary>
    void LoadPatient(bool warn = false) {
      // Text[0] throws on an empty mode cell. Any first character other than '1' counts as the
      // all-cases listing.
      bool list = this.txtListMode.Text[0] != '1';
      if(warn) {
        string strMsg = "You will lose any edited values (if not saved). Continue?";
        if(MsgBox.Show(form,strMsg,"Load Patient.",MessageBoxButtons.OKCancel) != DialogResult.OK)
          return;
      }

      if(lstPatient.ListIndex == -1) {
        return;
      }
      ClearRange(rngPatFields);

      TRecord patREC;

      Patient pat = Patient.Standard;
      double vol = 0.11312;

      patREC = SearchState.patLIST[lstPatient.ListIndex];
      if(patREC == null) {
        return;
      }

      // The state is cleared before the new IDs are set so that no user, case or patient data from
      // the previous selection remains.
      ActiveState.Clear();
      ActiveState.patREC = patREC;
      ActiveState.patID = MathExt.Convert<int>(patREC["PatID"]);
      ActiveState.caseID = MathExt.Convert<int>(patREC["DefCaseID"]);
      // In the all-cases listing each row is a single case, so its own CaseID is used instead of
      // the patient's default case.
      if(list){ // all cases
        ActiveState.caseID = MathExt.Convert<int>(patREC["CaseID"]);
      }

      UpdatePatientGUI();

      txtPatNum.Value = patREC["PatNUM"];
      txtPatName.Value = patREC["PatName"];

      txtPatAddress.Value = patREC["Address"];
      txtPatZip.Value = patREC["ZipCode"];
      txtPatCity.Value = patREC["City"];

      txtPatDoctor.Value = patREC["Doctor"];
      txtPatPhysician.Value = patREC["Physician"];

      txtPatWard.Value = patREC["Ward"];
      txtPatRoom.Value = patREC["RoomNUM"];

      txtPatDesc.Value = patREC["PatDesc"];
      txtPatPatho.Value = patREC["Pathology"];

      txtPatBw.Value = MathExt.Convert<double>(patREC["Bw"],null,pat.Bw);
      txtPatBh.Value = MathExt.Convert<double>(patREC["Bh"],null,pat.Bh * 100.0);

      txtPatCcr1.Value = MathExt.Convert<double>(patREC["Ccr"],null,pat.Ccr1 / vol);
      txtPatCcr0.Value = MathExt.Convert<double>(patREC["Ccr0"],null,pat.Ccr0 / vol);
      txtPatDt.Value = MathExt.Convert<double>(patREC["Dt"],null,pat.dt);

      txtPatCLcr.Value = MathExt.Convert<double>(patREC["CLcr"],null,pat.CLcr * 1000.0 / 60.0 * pat.Bsa);

      txtPatKChild.Value = MathExt.Convert<double>(patREC["KChild"],null,pat.KChild);
      
      txtPatDob.Value = DateExt.FromISO(patREC["BirthDate"], false);
      txtPatDom.Value = DateTime.Now.Date;
      txtPatDoc.Value = DateExt.FromISO(patREC["LastModified"], false);
      // When the stored text equals this value, the last-modified cell is left empty instead of
      // showing a date.
      if(patREC["LastModified"].ToString() == "00010101") {
        txtPatDoc.Value = null;
      }

      txtPatSex.Value = Sex[MathExt.Convert<Patient.ESex>(patREC["Sex"],null,Patient.ESex.MALE)];
      txtPatRace.Value = Race[MathExt.Convert<Patient.ERace>(patREC["Race"],null,Patient.ERace.CAUCASIAN)];
      txtPatRFuncW.Value = RFuncW[MathExt.Convert<Patient.ERFuncW>(patREC["RFuncW"],null,Patient.ERFuncW.LBM)];
      txtPatRFunc.Value = RFunc[MathExt.Convert<Patient.ERFunc>(patREC["RFunc"],null,Patient.ERFunc.UNKNOWN)];

      // The Sync calls run after the raw values are set, because they work from the cells that
      // were just filled.
      SyncSex(txtPatSex);
      SyncCcr(txtPatCcr1);
      SyncCLcr(txtPatCLcr);

      MarkField(txtPatBw,false);
      MarkField(txtPatBh,false);
      MarkField(txtPatCcr1,false);
      MarkField(txtPatCcr0,false);
      MarkField(txtPatCcr1A,false);
      MarkField(txtPatCcr0A,false);

      LoadCase(ActiveState.caseID,false);
      CalcStatus();

      // The list is refreshed only while a filter is checked, presumably so that it reflects the
      // loaded patient.
      if(chxPatNum.Checked || chxPatName.Checked || chxPatDob.Checked) {
        ListPatients(false);
      }
    }

    /// <summary>
    /// Stores the given case as the patient's default case, then copies it into the cached patient
    /// record so that later reads need no reload.
    /// </summary>
    void SetDefaultCase(object caseID) {
      TRecord dict;

      dict = new TRecord() {
        {"PatID",ActiveState.patID},
        {"DefCaseID",caseID}
      };
      dbMwPharm.Store("Patient",dict,null,EStoreMode.Update);
      ActiveState.patREC["DefCaseID"] = caseID;
    }

    /// <summary>
    /// Computes the age in years from the birth-date cell to the measurement-date cell, both read
    /// as OLE automation dates, and writes it formatted into the age cell. An empty date cell
    /// unboxes null and throws.
    /// </summary>
    double CalcAge() {
      DateTime borndate = DateTime.FromOADate((double)txtPatDob.Value);
      DateTime today = DateTime.FromOADate((double)txtPatDom.Value).Date;
      double age = Patient.CalcAge(borndate,today,DateExt.EDateDiffUnit.Years);
      // A protected sheet is unprotected just for the write and then protected again with an empty
      // password.
      if(!wsPatient.ProtectContents)
        txtPatAge.Value =  Patient.FormatAge(age);
      else {
        wsPatient.Unprotect(null);
        txtPatAge.Value =  Patient.FormatAge(age);
        wsPatient.Protect("");
      }
      return age;
    }

    /// <summary>
    /// Fills the body and creatinine cells with defaults computed from age, sex and race. Only
    /// cells that still have the "mwpInput" style are overwritten, so fields styled otherwise keep
    /// their values.
    /// </summary>
    void PatDefs() {
      double age = CalcAge();

      // The sex here is read from txtPatSex2, not txtPatSex.
      Patient.ESex sex = Sex.Where(dict => dict.Value == txtPatSex2.Text).First().Key;
      Patient.ERace race = Race.Where(dict => dict.Value == txtPatRace.Text).First().Key;

      // DefBw takes the height as DefBh returns it; only the displayed height is multiplied by
      // 100.
      double bh = Patient.DefBh(age);
      if(txtPatBw.Style.Name == "mwpInput") {
        txtPatBw.Value = Patient.DefBw(bh,sex);
      }

      if(txtPatBh.Style.Name == "mwpInput") {
        txtPatBh.Value = bh * 100.0;
      }

      if(txtPatCcr1.Style.Name == "mwpInput") {
        txtPatCcr1.Value = Patient.DefCcr(age,sex,race);
      }

      // Both creatinine cells receive the same DefCcr value.
      if(txtPatCcr0.Style.Name == "mwpInput") {
        txtPatCcr0.Value = Patient.DefCcr(age,sex,race);
      }
    }

    /// <summary>
    /// Keeps the number, name and birth-date filters mutually exclusive. Checking one filter
    /// unchecks the other two and clears their texts, and a filter with empty text is unchecked
    /// again. The list is refreshed in every case.
    /// </summary>
    void TogglePatFilterState(ShapeCheckBox checkBox) {
      if(checkBox == chxPatNum) {
        if(chxPatNum.Checked) {
          chxPatName.Checked = chxPatDob.Checked = false;
          this.filPatName.Value = this.filPatDob.Value = null;
          if(this.filPatNum.Text == "") {
            chxPatNum.Checked = false;
          }
        }
      }
      else if(checkBox == chxPatName) {
        if(chxPatName.Checked) {
          chxPatNum.Checked = chxPatDob.Checked = false;
          this.filPatNum.Value = this.filPatDob.Value = null;
          if(this.filPatName.Text == "") {
            chxPatName.Checked = false;
          }
        }
      }
      else {
        if(chxPatDob.Checked) {
          chxPatNum.Checked = chxPatName.Checked = false;
          this.filPatNum.Value = this.filPatName.Value = null;
          if(this.filPatDob.Text == "") {
            chxPatDob.Checked = false;
          }
        }
      }
      ListPatients(false);
    }

    /// <summary>
    /// Puts a percent sign on each side of a non-empty filter text that has none, so "smi" becomes
    /// "%smi%". It then checks the matching box only when the text is non-empty and applies the
    /// exclusivity rules.
    /// </summary>
    void TogglePatFilterText(IRange range) {
      if(range.Text != "" && !range.Text.Contains("%")) {
        range.Value = "%" + range.Value + "%";
      }

      // The edited range is matched to its filter by cell address.
      if(range.Address == filPatDob.Address){
        chxPatDob.Checked = range.Text != "";
        TogglePatFilterState(chxPatDob);
      }
      else if(range.Address == filPatNum.Address) {
        chxPatNum.Checked = range.Text != "";
        TogglePatFilterState(chxPatNum);
      }
      else if(range.Address == filPatName.Address) {
        chxPatName.Checked = range.Text != "";
        TogglePatFilterState(chxPatName);
      }
    }

    void AboutInit() {
    }

    bool AboutUpdate() {
      UpdateWindow(wsAbout);
      return true;
    }

    /// <summary>
    /// Opens the documentation file for the clicked button through a plug-in manager command; other
    /// shapes are ignored.
    /// </summary>
    void AboutAction(IShape shape) {
      switch(shape.Name) {
        case "butReleaseNotes":
          pman.DoComm("Start,\\PlugIns\\MwPharm\\Doc\\History.txt");
          break;
        case "butUserManual":
          pman.DoComm("Start,\\PlugIns\\MwPharm\\Doc\\MwPharm++Manual.pdf");
          break;
      }
    }

    /// <summary>
    /// Binds the login cells and button before calling ApplyPermissions, which uses all three, so
    /// the screen starts in the logged-out state.
    /// </summary>
    void LoginInit() {
      txtUserName = wsLogin.Range["txtUserName"];
      txtPassWord = wsLogin.Range["txtPassWord"];

      butLogin = wsLogin.Shapes["butLogin"];

      txtPassWord.Select();

      ApplyPermissions(0);
    }

    bool LoginUpdate() {
      UpdateWindow(wsLogin);
      return true; // button
    }

    void LoginAction(IShape shape) {
      switch(shape.Name) {
        case "butLogin":
          Login();
          break;
      }
      // button behaviours
    }

    void LoginChange(IRange range) {
      // edit behaviours // optional
    }

    /// <summary>
    /// The button caption that ApplyPermissions sets decides the action: "Login" checks the
    /// credentials, and any other caption logs off. Screen updates are suspended until the finally
    /// block.
    /// </summary>
    void Login() {
      try {
        view.BeginUpdate();
        ((Control)view).Refresh();

        if(butLogin.TextFrame.Characters.Text == "Login") {
          TRecord filREC, userDict;
          // The password is taken from the cell's validation input message, not from the cell
          // value.
          filREC = new TRecord() {
            {"UserName",txtUserName.Value},
            {"PassWord",txtPassWord.Validation.InputMessage}
          };
          userDict = ActiveState.userREC = dbMwPharm.Select("MwpUser",filREC);

          // The password is compared again in code after the select; a missing user or a mismatch
          // resets to level 0. DBNull values on either side become empty strings before the
          // comparison.
          if(userDict == null || MathExt.Convert<String>(userDict["PassWord"],DBNull.Value,"") != MathExt.Convert<String>(filREC["PassWord"],DBNull.Value,"")) {
            ApplyPermissions(0);
            pman.DoStatus("Invalid user name or password.");
            ActiveState.userREC = null;
          }
          else {
            // A user without a stored access level gets ulSINGLE.
            ActiveState.accessLevel = MathExt.Convert<int>(userDict["AccessLevel"],DBNull.Value,(int)EUserLevel.ulSINGLE);
            ApplyPermissions(ActiveState.accessLevel);

            CacheDatabase();
          }
        }
        else {
          ApplyPermissions(0);
          pman.DoStatus(MathExt.Convert<String>(ActiveState.userREC["FullName"],DBNull.Value,"") + " logged off.");
          ActiveState.userREC = null;
        }
      }
      finally {
        view.EndUpdate();
      }
    }

    /// <summary>
    /// Reloads the model and hides every screen, then reopens screens level by level: ulSINGLE
    /// shows patient, status, case and help, ulMULTIPLE adds settings, and ulADMIN adds users. The
    /// login fields are reset to editable inputs with the password cleared each time, and are
    /// locked again only at ulSINGLE or higher.
    /// </summary>
    void ApplyPermissions(int accessLevel) {
      pman.DoLoad(null,ref model);
      foreach(string screen in screens) {
        wbPlugin.Worksheets[screen].Visible = SheetVisibility.Hidden;
      }

      // Login reads this caption later to choose between logging in and logging off.
      butLogin.TextFrame.Characters.Text = accessLevel == (int)EUserLevel.ulANOMYMOUS ? "Login" : "Logout";

      txtUserName.Style = txtPassWord.Style = wbPlugin.Styles["mwpInput"];
      txtUserName.Locked = txtPassWord.Locked = false;
      cells = Navigation.BuildFieldList(wsLogin.UsedRange,true);

      txtPassWord.Value = null;
      txtPassWord.Validation.InputMessage = "";

      if(accessLevel >= (int)EUserLevel.ulSINGLE) {
        try {
          // Protection is lifted only while the standard patient is written, and the finally block
          // restores it even if that write fails.
          wsPatient.ProtectContents = false;
          wsStatus.ProtectContents = false;
          StandardPatient(false);
        }
        finally {
          wsStatus.ProtectContents = true;
          wsPatient.ProtectContents = true;
        }
        txtUserName.Style = txtPassWord.Style = wbPlugin.Styles["mwpOutput"];
        txtUserName.Locked = txtPassWord.Locked = true;
        // The navigation field list is rebuilt after the lock change, as it was after the unlock
        // above.
        cells = Navigation.BuildFieldList(wsLogin.UsedRange,true);

        wsPatient.Visible = SheetVisibility.Visible;
        wsStatus.Visible = SheetVisibility.Visible;
        wsCase.Visible = SheetVisibility.Visible;
        wsHelp.Visible = SheetVisibility.Visible;

        if(accessLevel >= (int)EUserLevel.ulMULTIPLE) {
          wsSettings.Visible = SheetVisibility.Visible;
          if(accessLevel >= (int)EUserLevel.ulADMIN) {
            wsUsers.Visible = SheetVisibility.Visible;
          }
        }
        wsPatient.Select();
      }
      // At ulSINGLE or lower, and only while the form title ends with "MwPharm++", the plug-in is
      // locked and the page is enabled; otherwise the plug-in is unlocked.
      if(accessLevel <= (int)EUserLevel.ulSINGLE && form.Text.EndsWith("MwPharm++")) {
        pman.DoComm("Lock,MwPharm");
        page.Enabled = true;
      }
      else {
        pman.DoComm("UnLock,MwPharm");
      }
      ((Control)view).Select();
    }

    public override string Name {
      get { return "MwPharm"; }
    }

    public override string Version {
      // Reports the version of the executing assembly.
      get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
    }

    public override string Author {
      get { return "Sysatro Development Team"; }
    }

    public override string Date {
      get { return "29-09-2014"; }
    }

    public override string Copyright {
      get { return "Sysatro a.s."; }
    }

    /// <summary>
    /// Only connection texts containing "SQLITE", in any case, start the query. While it runs, the
    /// UI thread waits in 100 ms steps for at most 600 ticks, about one minute. The progress value
    /// cycles 10, 20, ..., 90, 0 and is reset to 0 afterwards. The thread is not stopped when the
    /// wait ends.
    /// </summary>
    void CacheDatabase() {
      if(!txtConnection.Text.ToUpper().Contains("SQLITE")) {
        return;
      }

      Thread thread = new Thread(CacheThread);
      thread.Start();
      int progress = 0;
      int ticks = 0;
      while(thread.IsAlive && ticks < 600) { // 1 minute
        ticks++;
        progress = (progress + 10) % 100;
        pman.DoProgress(progress);
        Thread.Sleep(100);
      }
      pman.DoProgress(0);
    }

    /// <summary>
    /// Runs a single case query for RefPatID 1 that joins the case, model and drug tables. It is
    /// sorted newest first and then by model name, with 1000 passed as the last argument.
    /// </summary>
    void CacheThread() {
      TRecord filREC = new TRecord() { { "RefPatID", 1 } };
      string strFrom = "Casus INNER JOIN Model ON Casus.RefModelID = Model.ModelID INNER JOIN Drug ON Model.RefDrugID = Drug.DrugID";
      string strOrder = "CaseDate DESC, Lower(ModelName) ASC";
      dbMwPharm.List(strFrom,filREC,strOrder,true,1000);
    }
  }
}
