/*
 * Builds spreadsheet reports with the OfficeOpenXml package. The constructor first closes any
 * window showing the target file, can delete the file, and then opens a package from disk or from
 * a matching embedded resource. Use picks or creates the worksheet kept in ws, and every cell
 * method after it writes to that sheet, so Use must come before any write. The Write overloads
 * return the next free row so calls can step down a sheet. Save writes the package to the file and
 * Show opens it through the shell.
 */
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Diagnostics;
using System.Reflection;

namespace DatMan;

public class Excel
{
    private readonly String    file;
    private readonly ExcelPackage pk;
    private ExcelWorksheet ws;

    public String XLFile
    {
        get { return file; }
    }

    public ExcelWorksheet WS
    {
        get { return ws; }
    }

    /// <summary>
    /// Kill runs before the delete so that a window holding the file is closed first. With embedded
    /// set, the package is read from a resource whose name ends with file, and setting File makes
    /// Save write to the disk path.
    /// </summary>
    public Excel(String file, bool delete = true, bool embedded = false)
    {
        this.file = file;

        Kill();

        if (delete && File.Exists(file))
            File.Delete(file);

        if (! embedded)
            pk = new ExcelPackage(new FileInfo(file));
        else
        {
            var name = FindResourceName(file);
            var str  = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            pk = new ExcelPackage(str) { File = new FileInfo(file) };
        }
    }

    /// <summary>
    /// Returns the first resource name that ends with partialName, or an empty string when none
    /// does; for example "Report.xlsx" matches "DatMan.Templates.Report.xlsx".
    /// </summary>
    private static String FindResourceName(String partialName)
    {
        var rns = Assembly.GetExecutingAssembly().GetManifestResourceNames();

        foreach (var str in rns)
            if (str.EndsWith(partialName))
                return str;

        return "";
    }

    /// <summary>
    /// Matches the sheet name exactly and adds the sheet when it is absent, so repeated calls with
    /// the same name return the same sheet.
    /// </summary>
    public ExcelWorksheet Use(String name, bool select = false, bool landscape = false)
    {
        ws = pk.Workbook.Worksheets.FirstOrDefault(s => s.Name == name);

        if (ws == null)
            ws = pk.Workbook.Worksheets.Add(name);

        if (ws != null && select)
            ws.Select();

        if (landscape)
            ws.PrinterSettings.Orientation = eOrientation.Landscape;

        return ws;
    }

    public void Fit()
    {
        Fit(ws.Cells);
    }

    public void Fit(String address)
    {
        Fit(ws.Cells[address]);
    }

    public static void Fit(ExcelRange cells)
    {
        cells.AutoFitColumns();
    }

    /// <summary>
    /// address must end just before a row number, because the row count of the used range is
    /// appended to it: "A1:F" on a sheet with 20 rows becomes "A1:F20". On an empty sheet Dimension
    /// is null and no filter is set.
    /// </summary>
    public void Filter(String address)
    {
        if (ws.Dimension != null)
        {
            address = address + ws.Dimension.Rows.ToString();

            ws.Cells[address].AutoFilter = true;
        }
    }

    public String Format(int row, int col)
    {
        return ws.Cells[row, col].Style.Numberformat.Format;
    }

    /// <summary>
    /// Each letter is tested on its own, so when several of C, L and R are present the last check
    /// wins and "CR" right-aligns. A format that starts with "0", such as "0.00", is also used as
    /// the number format, and a null format leaves the cell as it is.
    /// </summary>
    public void Format(int row, int col, String format)
    {
        if (format != null)
        {
            if (format.Contains('C'))
                ws.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            if (format.Contains('L'))
                ws.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;

            if (format.Contains('R'))
                ws.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;

            if (format.Contains('B'))
                ws.Cells[row, col].Style.Font.Bold = true;

            if (format.Contains('I'))
                ws.Cells[row, col].Style.Font.Italic = true;

            if (format.StartsWith("0"))
                ws.Cells[row, col].Style.Numberformat.Format = format;
        }
    }

    public int WriteF(int row, int col, Object data, String format = null)
    {
        Format(row, col, format);

        return Write(row, col, data);
    }

    /// <summary>
    /// col is a workbook defined name, and the column of its first cell is the target column.
    /// </summary>
    public int Write(int row, String col, Object data)
    {
        return Write(row, pk.Workbook.Names[col].Start.Column, data);
    }

    /// <summary>
    /// A string that starts with "=" is stored as a formula and not as text.
    /// </summary>
    public int Write(int row, int col, Object data)
    {
        if (data is String && (data as String).StartsWith("="))
            ws.Cells[row, col].Formula = data as String;
        else
            ws.Cells[row, col].Value = data;

        return row + 1;
    }

    /// <summary>
    /// Writes the label in col and the value in the next column of the same row.
    /// </summary>
    public int Write(int row, int col, String name, String data)
    {
        ws.Cells[row    , col].Value = name;
        ws.Cells[row    , col + 1].Value = data;
        
        return row + 1;
    }

    public int Write(int row, int col, String name, double data)
    {
        ws.Cells[row    , col].Value = name;
        ws.Cells[row    , col + 1].Value = data;
        
        return row + 1;
    }

    /// <summary>
    /// The label goes above the values, which run down col: with three values from row 5, the label
    /// is in row 5, the values fill rows 6 to 8, and 9 is returned.
    /// </summary>
    public int Write(int row, int col, String name, double[] data)
    {
        ws.Cells[row    , col].Value = name;

        var h = data.Length;

        for (int i = 0; i < h; i++)
            ws.Cells[row + 1 + i, col].Value = data[i];

        return row + h + 1;
    }

    public int Write(int row, int col, String name, double[,] data)
    {
        ws.Cells[row    , col].Value = name;

        var h = data.GetLength(0);
        var w = data.GetLength(1);

        for (int i = 0; i < h; i++)
            for (int j = 0; j < w; j++)
                ws.Cells[row + 1 + i, col + j].Value = data[i, j];

        return row + h + 1;
    }

    /// <summary>
    /// The width comes from the first inner array, so every row is written across that many
    /// columns.
    /// </summary>
    public int Write(int row, int col, String name, double[][] data)
    {
        ws.Cells[row    , col].Value = name;

        var h = data.Length;
        var w = data[0].Length;

        for (int i = 0; i < h; i++)
            for (int j = 0; j < w; j++)
                ws.Cells[row + 1 + i, col + j].Value = data[i][j];

        return row + h + 1;
    }

    public void Comment(int row, int col, String text)
    {
        ws.Cells[row, col].AddComment(text, "KinPop++");
    }

    public void Formula(int row, int col, String formula, String format = null)
    {
        ws.Cells[row, col].Formula = formula;

        Format(row, col, format);
    }

    public String Address(String name)
    {
        return pk.Workbook.Names[name].Start.Address;
    }

    public String Address(int row1, int col1, int row2, int col2)
    {
        return ws.Cells[row1, col1, row2, col2].Address;
    }

    public int Column(String address)
    {
        return ws.Cells[address].Start.Column;
    }

    public void HideColumn(int col)
    {
        var column = ws.Column(col);

        column.Hidden = true;
    }

    public bool ContainsName(String name)
    {
        return pk.Workbook.Names.ContainsKey(name);
    }

    public void Save()
    {
        pk.Save();
    }

    public void Show()
    {
        // Without a program that opens the report (no desktop) the saved report is left as it is.
        try { _ = new Process { StartInfo = new ProcessStartInfo { FileName = file, UseShellExecute = true } }.Start(); }
        catch (System.ComponentModel.Win32Exception) { }
    }

    /// <summary>
    /// Closes each process named Excel whose main window title contains the file's name, and waits
    /// for it to exit before going on to the next one.
    /// </summary>
    private void Kill()
    {
        var processes = Process.GetProcessesByName("Excel");

        foreach (var process in processes)
        {
            if (process.MainWindowTitle.Contains(Path.GetFileName(file)))
            {
                _ = process.CloseMainWindow();
                process.WaitForExit();
                process.Close();
            }
        }
    }
}
