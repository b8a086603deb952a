/*
 * Lets the user choose a data source, build a filter report of models or cases into an Excel
 * workbook, and then extract data using a chosen report. The data source is kept in an INI file
 * under the user's application data folder. All three actions read it back from that file, because
 * the text box may hold a shortened path. Progress updates the status box and progress bar and
 * pumps window messages, so the form stays responsive while the work runs on the UI thread.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace DatMan
{
  public partial class Main : Form
  {
    /// <summary>
    /// Workbook used by the most recent button action; each click replaces it.
    /// </summary>
    private Excel report;
    /// <summary>
    /// File name of the last filter report built, offered as the default in the Extract dialog; it
    /// stays null until a filter button has been clicked.
    /// </summary>
    private string filter;
    /// <summary>
    /// Last percentage shown, so that repeated calls with the same value can be skipped.
    /// </summary>
    private int percent;

    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "PathCompactPathEx")]
    private static extern bool PathCompactPathEx([Out] StringBuilder pszOut, string szPath, int cchMax, int dwFlags);

    public Main()
    {
      // The culture is cloned so it can be edited. Only the decimal, group and list separators
      // become invariant, so a value such as 1,5 in a German culture is written as 1.5, while the
      // other settings stay local.
      var ci = (CultureInfo) CultureInfo.CurrentCulture.Clone();

      ci.NumberFormat.NumberDecimalSeparator = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
      ci.NumberFormat.NumberGroupSeparator = CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator;
      ci.TextInfo.ListSeparator = CultureInfo.InvariantCulture.TextInfo.ListSeparator;

      Thread.CurrentThread.CurrentCulture = ci;

      InitializeComponent();
    }

    private void Main_Load(object sender, EventArgs e)
    {
      // Load last data source
      var ds = LoadSourceFromINI();

      // DSN connection strings are shown unchanged; only file paths are shortened for display.
      if (!ds.ToLower().StartsWith("dsn="))
      {
        ds = CompactPath(ds, 80);
      }

      uiDataSource.Text = ds;

      // Add version info
      var version = ((AssemblyFileVersionAttribute)
                     Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),
                                                  typeof(AssemblyFileVersionAttribute), false)).Version;
      Text = Text + " [" + version + "]";
    }

    private void uiDataSource_TextChanged(object sender, EventArgs e)
    {
      // Only DSN strings are saved here. File paths are saved by uiFile_Click before the compacted
      // text is set, so the shortened form never reaches the INI file.
      if (uiDataSource.Text.ToLower().StartsWith("dsn="))
      {
        WriteSourceToINI(uiDataSource.Text);
      }
    }

    private void uiFile_Click(object sender, EventArgs e)
    {
      var dialog = new OpenFileDialog { CheckFileExists = true, Filter = "SQLite Database (*.db3)|*.db3", FileName = "MwPharm.db3" };

      if (dialog.ShowDialog() == DialogResult.OK)
      {
        WriteSourceToINI(dialog.FileName);

        uiDataSource.Text = CompactPath(dialog.FileName, 80);
      }
    }

    private void uiFilterModels_Click(object sender, EventArgs e)
    {
      Progress("Creating model filter report ..");

      report = new Excel("Models.xlsx", true, true);

      try
      {
        MwPharm.FilterModels(LoadSourceFromINI(), uiDrugFilter.Text, report, Progress);
      }
      catch (Exception ex)
      {
        Progress(ex.Message);
      }

      // Set even when the report failed, so Extract still proposes this name.
      filter = "Models.xlsx";
    }

    private void uiFilterCases_Click(object sender, EventArgs e)
    {
      Progress("Creating case filter report ..");

      report = new Excel("Cases.xlsx", true, true);

      try
      {
        MwPharm.FilterCases(LoadSourceFromINI(), uiDrugFilter.Text, report, uiAnonymize.Checked, Progress);
      }
      catch (Exception ex)
      {
        Progress(ex.Message);
      }

      filter = "Cases.xlsx";
    }

    private void uiExtract_Click(object sender, EventArgs e)
    {
      var dialog = new OpenFileDialog { CheckFileExists = true, Filter = "Excel Filter (*.xlsx)|*.xlsx", FileName = filter };

      if (dialog.ShowDialog() == DialogResult.OK)
      {
        Progress("Opening filter report ..");

        report = new Excel(dialog.FileName, false, false);

        try
        {
          MwPharm.Extract(LoadSourceFromINI(), report, uiAnonymize.Checked, Progress);
        }
        catch (Exception ex)
        {
          Progress(ex.Message);
        }
      }
    }

    public void Progress(string status, int? percent = null)
    {
      // A call carrying the same percent as the last one is ignored, status text included; calls
      // without a percent always update the status.
      if (percent == null || percent != this.percent)
      {
        if (percent != null)
        {
          this.percent = (int)percent;
          uiProgress.Value = (int)percent;
        }

        uiStatus.Text = status;

        Application.DoEvents();
      }
    }

    public static string CompactPath(string longPathName, int wantedLength)
    {
      // One extra character for the terminating null; cchMax counts it, so the result has at most
      // wantedLength characters.
      var sb = new StringBuilder(wantedLength + 1);

      try
      {
        PathCompactPathEx(sb, longPathName, wantedLength + 1, 0);
      }
      // Without shlwapi (Mono) the path is shown as it is.
      catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
      {
        return longPathName;
      }

      return sb.ToString();
    }

    private static string LoadSourceFromINI()
    {
      var defaultFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sysatro", "MwPharm++", "MwPharm.db3");
      var iniFilename = GetIniPath();

      // Default for new installations
      if (!File.Exists(iniFilename))
      {
        // On first run the default path is written out and also returned.
        File.WriteAllText(iniFilename, defaultFilename);
      }
      else
      {
        defaultFilename = File.ReadAllText(iniFilename);
      }

      return defaultFilename;
    }

    private static void WriteSourceToINI(string ds)
    {
      File.WriteAllText(GetIniPath(), ds);
    }

    /// <summary>
    /// Creates each missing folder level, so the later file writes and reads find the folder.
    /// </summary>
    private static string GetIniPath()
    {
      var iniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Sysatro");
      if (!Directory.Exists(iniPath))
      {
        Directory.CreateDirectory(iniPath);
      }
      iniPath = Path.Combine(iniPath, "MwPharm++");
      if (!Directory.Exists(iniPath))
      {
        Directory.CreateDirectory(iniPath);
      }
      iniPath = Path.Combine(iniPath, "DatMan.ini");
      return iniPath;
    }
  }
}
