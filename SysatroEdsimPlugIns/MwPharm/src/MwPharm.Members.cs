using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using SpreadsheetGear;
using Sysatro.Edsim.DatLib;
using Sysatro.Edsim.DosLib;
using Sysatro.Edsim.ModFit;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PluLib;
using Patient = Sysatro.Edsim.PatLib.Patient;

namespace Sysatro.Edsim.PlugIns
{
  /// <summary>
  /// Members of the plug-in that its other parts use and that no part declares, written from
  /// their callers.
  /// </summary>
  public partial class MwPharm : PlugInGear
  {
    /// <summary>User access levels (MwpUser.AccessLevel): 1 single, 2 multiple, 3 administrator.</summary>
    private enum EUserLevel { ulANOMYMOUS, ulSINGLE, ulMULTIPLE, ulADMIN }

    /// <summary>Names of the access levels, indexed by EUserLevel (the Users sheet's list).</summary>
    private static readonly string[] Levels = { "Anonymous", "Single", "Multiple", "Administrator" };

    /// <summary>The sheets shown only after a login (the History sheet's name ends in a space).</summary>
    private static readonly string[] screens = { "Patient", "Status", "Case", "History ", "Simulation", "Fitting", "Dosing", "Users", "Settings", "Help" };

    // Display texts of the patient's enumerations (the names the model's TPatient options carry).
    private static readonly Dictionary<Patient.ESex, string> Sex = new Dictionary<Patient.ESex, string> {
      { Patient.ESex.MALE, "Male" }, { Patient.ESex.FEMALE, "Female" } };
    private static readonly Dictionary<Patient.ERace, string> Race = new Dictionary<Patient.ERace, string> {
      { Patient.ERace.CAUCASIAN, "Caucasian" }, { Patient.ERace.NEGROID, "Negroid" }, { Patient.ERace.MONGOLOID, "Mongoloid" } };
    private static readonly Dictionary<Patient.ERFuncW, string> RFuncW = new Dictionary<Patient.ERFuncW, string> {
      { Patient.ERFuncW.LBM, "Lbm" }, { Patient.ERFuncW.BW, "Bw" }, { Patient.ERFuncW.FFM, "Ffm" } };
    /// <summary>Every renal function formula, UNKNOWN included (a patient stored without one).</summary>
    private static readonly Dictionary<Patient.ERFunc, string> RFunc = new Dictionary<Patient.ERFunc, string> {
      { Patient.ERFunc.COCKCROFT, "Cockcroft" }, { Patient.ERFunc.JELLIFFE1, "Jelliffe 1" },
      { Patient.ERFunc.JELLIFFE21, "Jelliffe 21" }, { Patient.ERFunc.JELLIFFE22, "Jelliffe 22" },
      { Patient.ERFunc.MDRD, "MDRD" }, { Patient.ERFunc.MDRD_IDMS, "MDRD IDMS" }, { Patient.ERFunc.CKD_EPI, "CKD-EPI" },
      { Patient.ERFunc.LM_R, "LM-R" }, { Patient.ERFunc.LM_LBM_R, "LM-LBM-R" }, { Patient.ERFunc.SCHWARTZ, "Schwartz" },
      { Patient.ERFunc.USER, "User defined" }, { Patient.ERFunc.UNKNOWN, "Unknown" } };

    /// <summary>The fitting algorithms offered on the Fitting sheet.</summary>
    private static readonly Dictionary<FitMethod, string> FitAlgo = new Dictionary<FitMethod, string> {
      { FitMethod.Marquardt, "Marquardt" }, { FitMethod.Simplex, "Simplex" }, { FitMethod.Nelder, "Nelder-Mead" }, { FitMethod.Rosenbrock, "Rosenbrock" } };

    // A parameter's fit choices, as TParameter.FitType(.., mwpStyle: true) names them: fixed, fitted, Bayesian.
    private static readonly List<string> Bayes = new List<string> { "Fixed", "Non-Bayesian", "Bayesian" };
    private static readonly List<string> NonBayes = new List<string> { "Fixed", "Non-Bayesian" };

    /// <summary>Set when the user regimen must be built anew from the exact regimen.</summary>
    private bool resetUserRegimen = true;

    /// <summary>Times a regimen calculation (shown on the Settings sheet).</summary>
    private readonly Stopwatch timer = new Stopwatch();

    private readonly TSearchState SearchState = new TSearchState();
    private readonly TActiveState ActiveState = new TActiveState();

    /// <summary>The simulation end time of a regimen.</summary>
    private double GetSimEndTime(Regimen reg)
    {
      if (!chxSingle.Checked)
        return (reg.Ndos + 1) * reg.Tint;
      else
        // the infusion time plus half of it, to show what happens after the infusion stops
        return reg.Tdur * 1.5;
    }

    /// <summary>What the Patient and Case sheets' lists show and select.</summary>
    private class TSearchState
    {
      public int patID, caseID, drugID, modelID;
      public TRecord patREC, caseREC, drugREC, modelREC;
      public List<TRecord> patLIST, caseLIST, drugLIST, modelLIST;

      public void Clear()
      {
        patID = caseID = drugID = modelID = 0;
        patREC = caseREC = drugREC = modelREC = null;
        patLIST = caseLIST = drugLIST = modelLIST = null;
      }
    }

    /// <summary>The active patient and case, and the logged-in user (kept by Clear).</summary>
    private class TActiveState
    {
      public int patID, caseID, drugID, modID, diaID, accessLevel;
      public TRecord patREC, caseREC, userREC;
      public string modXML, diaXML;

      public void Clear()
      {
        patID = caseID = drugID = modID = diaID = 0;
        patREC = caseREC = null;
        modXML = diaXML = null;
      }
    }

    /// <summary>One time point of the history: a dose event, or observations taken at that time.</summary>
    private class TimeLine
    {
      public double Time;
      public string Name;
      public int Index;
      public TEvent Event;
      public TObservation Conc, Bw, Ccr, LF;
    }

    /// <summary>
    /// The plug-in's settings file (PlugIns\MwPharm\MwPharm.xml): the database connection and the
    /// theme. A missing file or connection gives the default connection to the database beside the
    /// plug-in.
    /// </summary>
    private class Settings
    {
      private readonly string file;
      public string Connect;
      public string Theme = "Light";

      public Settings(string xmlPath)
      {
        file = xmlPath;
        ResetConnect();
      }

      public void ResetConnect()
      {
        string db = Path.Combine(Application.StartupPath, "PlugIns", "MwPharm", "MwPharm.db3");
        Connect = "Driver=SQLite3 ODBC Driver;Database=" + db + ";FKSupport=True;";
      }

      public void Load()
      {
        if (!File.Exists(file)) return;
        var doc = new XmlDocument { XmlResolver = null };
        doc.Load(file);
        string connect = doc.SelectSingleNode("Settings/Connect")?.InnerText;
        string theme = doc.SelectSingleNode("Settings/Theme")?.InnerText;
        if (string.IsNullOrWhiteSpace(connect)) ResetConnect(); else Connect = connect;
        if (!string.IsNullOrWhiteSpace(theme)) Theme = theme;
      }

      public void Save()
      {
        var doc = new XmlDocument();
        XmlElement root = doc.CreateElement("Settings");
        doc.AppendChild(root);
        root.AppendChild(doc.CreateElement("Connect")).InnerText = Connect ?? "";
        root.AppendChild(doc.CreateElement("Theme")).InnerText = Theme ?? "";
        doc.Save(file);
      }
    }

    /// <summary>The print preview of a report: the sheet shown and the workbook file it is kept in.</summary>
    private class CustomPrintPreviewDialog : PrintPreviewDialog
    {
      public IWorksheet Sheet { get; }
      public string XlsxPath { get; }

      public CustomPrintPreviewDialog(IWorksheet sheet, string xlsxPath)
      {
        Sheet = sheet;
        XlsxPath = xlsxPath;
      }
    }
  }
}
