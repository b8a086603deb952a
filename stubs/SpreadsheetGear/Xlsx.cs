// Stand-in for SpreadsheetGear, written for this project: .xlsx files and bytes read into the
// in-memory model and written from it through EPPlus 4.5.3.3.
// Sheet and defined names that Excel does not allow (the program's "id:<n>" placeholders) are
// stored under a legal stand-in name, listed on a very hidden sheet "StandInNames" (column A the
// stored name, column B the name the program uses); reading maps them back and drops that sheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using OfficeOpenXml;
using OfficeOpenXml.DataValidation;
using OfficeOpenXml.DataValidation.Contracts;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
    internal static class Xlsx
    {
        const string NameTable = "StandInNames";
        const double EmuPerPoint = 12700;
        const string C = "http://schemas.openxmlformats.org/drawingml/2006/chart";
        const string A = "http://schemas.openxmlformats.org/drawingml/2006/main";
        const string Xdr = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";

        internal static string LegalSheetName(string name)
        {
            string s = Regex.Replace(name, @"[:\\/?*\[\]]", "_");
            return s.Length > 31 ? s.Substring(0, 31) : s;
        }

        static string LegalName(string name)
        {
            string s = Regex.Replace(name, @"[^A-Za-z0-9_.\\]", "_");
            return Regex.IsMatch(s, "^[A-Za-z_\\\\]") ? s : "_" + s;
        }

        // ---------------------------------------------------------------- reading

        internal static IWorkbook Read(IWorkbookSet set, Stream stream)
        {
            using (var package = new ExcelPackage(stream))
            {
                var xb = package.Workbook;
                var book = new IWorkbook(set);
                var table = xb.Worksheets[NameTable];
                var realName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (table?.Dimension != null)
                    for (int r = 1; r <= table.Dimension.End.Row; r++)
                        if (table.Cells[r, 1].Value != null) realName[table.Cells[r, 1].Text] = table.Cells[r, 2].Text;
                string Real(string n) => realName.TryGetValue(n, out var real) ? real : n;

                foreach (var ns in xb.Styles.NamedStyles)
                {
                    var style = ns.Name == "Normal" ? book.Styles.Normal : new IStyle(ns.Name);
                    ReadFont(ns.Style.Font, style.font);
                    style.fill = FillOf(ns.Style.Fill);
                    style.format = ns.Style.Numberformat.Format;
                    style.includeNumber = (xb.StylesXml.DocumentElement.SelectSingleNode($"*[local-name()='cellStyleXfs']/*[{ns.StyleXfId + 1}]") as XmlElement)?.GetAttribute("applyNumberFormat") != "0";
                    style.locked = ns.Style.Locked;
                    if (style != book.Styles.Normal) book.Styles.list.Add(style);
                }

                var sheets = new List<(ExcelWorksheet x, ISheet s)>();
                foreach (var xs in xb.Worksheets)
                {
                    if (xs == table) continue;
                    ISheet sheet = xs is ExcelChartsheet ? (ISheet)new IChartSheet(book, Real(xs.Name)) : ReadCells(book, xs, Real(xs.Name));
                    sheet.Visible = xs.Hidden == eWorkSheetHidden.Visible ? SheetVisibility.Visible : xs.Hidden == eWorkSheetHidden.Hidden ? SheetVisibility.Hidden : SheetVisibility.VeryHidden;
                    sheet.ProtectContents = xs.Protection.IsProtected;
                    book.sheets.Add(sheet);
                    sheets.Add((xs, sheet));
                }

                var first = book.sheets.OfType<IWorksheet>().FirstOrDefault();
                foreach (var (xs, sheet) in sheets)
                    if (sheet is IWorksheet ws)
                        foreach (var n in xs.Names) AddName(ws.names, Real(n.Name), ws, n.Address);
                foreach (var n in xb.Names)
                    if (n.Worksheet != null && book.Worksheets[Real(n.Worksheet.Name)] is IWorksheet ws) AddName(book.names, Real(n.Name), ws, n.Address);

                foreach (var (xs, sheet) in sheets)
                {
                    // EPPlus 4.5 cannot open an XY chart without series: such a chart stays empty
                    try
                    {
                        if (xs is ExcelChartsheet xc) ReadChart(xc.Chart.ChartXml, ((IChartSheet)sheet).Chart, first);
                        else ReadDrawings(xs, (IWorksheet)sheet);
                    }
                    catch (ArgumentOutOfRangeException) { }
                }

                var tabs = xb.Worksheets.ToList();
                if (xb.View.ActiveTab >= 0 && xb.View.ActiveTab < tabs.Count) book.active = book.Sheets[Real(tabs[xb.View.ActiveTab].Name)];
                book.dirty = book.sheets.OfType<IWorksheet>().Any(ws => ws.cells.Values.Any(c => c.Formula != null && c.Value == null));
                return book;
            }
        }

        static void AddName(Dictionary<string, IName> names, string name, IWorksheet ws, string address)
        {
            var range = ws.Resolve(string.Join(",", address.Split(',').Select(a => a.Substring(a.LastIndexOf('!') + 1))));
            if (range != null) names[name] = new IName(name, range.ws, range.areas);
        }

        static IWorksheet ReadCells(IWorkbook book, ExcelWorksheet xs, string name)
        {
            var ws = new IWorksheet(book, name);
            if (xs.Dimension == null) return ws;
            foreach (var xc in xs.Cells[xs.Dimension.Address])
            {
                var cell = ws.Cell(xc.Start.Row - 1, xc.Start.Column - 1, true);
                if (!string.IsNullOrEmpty(xc.Formula)) cell.Formula = xc.Formula;
                // Error cells are kept as their text, such as "#DIV/0!", not as SpreadsheetGear's
                // ValueError values.
                cell.Value = xc.Value is ExcelErrorValue e ? e.ToString() : IRange.Normalize(xc.Value);
                var style = book.Styles[xc.StyleName] ?? book.Styles.Normal;
                if (style != book.Styles.Normal) cell.Style = style;
                var font = new FontData();
                ReadFont(xc.Style.Font, font);
                var own = new FontData();
                if (font.Name != style.font.Name) own.Name = font.Name;
                if (font.Size != style.font.Size) own.Size = font.Size;
                if (font.Bold != style.font.Bold) own.Bold = font.Bold;
                if (font.Italic != style.font.Italic) own.Italic = font.Italic;
                if (font.Strike != style.font.Strike) own.Strike = font.Strike;
                if (font.Underline != style.font.Underline) own.Underline = font.Underline;
                if (font.Color != style.font.Color) own.Color = font.Color;
                if (own.Name != null || own.Size != null || own.Bold != null || own.Italic != null || own.Strike != null || own.Underline != null || own.Color != null) cell.Font = own;
                int? fill = FillOf(xc.Style.Fill);
                if (fill != style.fill) cell.Fill = fill;
                if (xc.Style.Numberformat.Format != style.format) cell.Format = xc.Style.Numberformat.Format;
                if (xc.Style.Locked != style.locked) cell.Locked = xc.Style.Locked;
                var h = xc.Style.HorizontalAlignment;
                if (h != ExcelHorizontalAlignment.General) cell.HAlign = h == ExcelHorizontalAlignment.Center || h == ExcelHorizontalAlignment.CenterContinuous ? HAlign.Center : h == ExcelHorizontalAlignment.Right ? HAlign.Right : HAlign.Left;
                var v = xc.Style.VerticalAlignment;
                if (v != ExcelVerticalAlignment.Bottom) cell.VAlign = v == ExcelVerticalAlignment.Top ? VAlign.Top : VAlign.Center;
                cell.Wrap = xc.Style.WrapText;
            }
            for (int r = 1; r <= xs.Dimension.End.Row; r++)
            {
                var row = xs.Row(r);
                if (row.Hidden) ws.hiddenRows.Add(r - 1);
                if (row.CustomHeight) ws.rowHeights[r - 1] = row.Height;
            }
            for (int c = 1; c <= xs.Dimension.End.Column; c++)
            {
                var col = xs.Column(c);
                if (col.Hidden) ws.hiddenColumns.Add(c - 1);
                if (Math.Abs(col.Width - xs.DefaultColWidth) > 0.01) ws.columnWidths[c - 1] = col.Width;
            }
            foreach (string m in xs.MergedCells) if (m != null && Area.TryParse(m, out var area)) ws.merges.Add(area);
            foreach (ExcelComment comment in xs.Comments)
                if (Area.TryParse(comment.Address, out var at)) ws.Cell(at.R1, at.C1, true).Comment = new IComment(comment.Text);
            foreach (var dv in xs.DataValidations)
            {
                var rule = ReadValidation(dv);
                if (rule == null) continue;
                var range = ws.Resolve(dv.Address.Address.Replace(' ', ','));
                if (range != null) foreach (var cell in range.Each(true)) cell.Validation = rule;
            }
            return ws;
        }

        static Validation ReadValidation(IExcelDataValidation dv)
        {
            var v = new Validation
            {
                ShowError = dv.ShowErrorMessage ?? true, IgnoreBlank = dv.AllowBlank ?? true, ErrorMessage = dv.Error, ErrorTitle = dv.ErrorTitle,
                InputMessage = dv.Prompt, InputTitle = dv.PromptTitle
            };
            if (dv is IExcelDataValidationList list)
            {
                v.Type = ValidationType.List;
                v.Formula1 = list.Formula.ExcelFormula != null ? "=" + list.Formula.ExcelFormula : string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, list.Formula.Values);
                return v;
            }
            if (dv is ExcelDataValidation basic) v.Operator = Operator(basic.Operator);
            if (dv is IExcelDataValidationDecimal dec)
            {
                v.Formula1 = dec.Formula.Value?.ToString() ?? "=" + dec.Formula.ExcelFormula;
                v.Formula2 = dec.Formula2.Value?.ToString() ?? "=" + dec.Formula2.ExcelFormula;
                return v;
            }
            if (dv is IExcelDataValidationInt whole)
            {
                v.Formula1 = whole.Formula.Value?.ToString() ?? "=" + whole.Formula.ExcelFormula;
                v.Formula2 = whole.Formula2.Value?.ToString() ?? "=" + whole.Formula2.ExcelFormula;
                return v;
            }
            // Date, time, text length and custom rules give null, so ReadCells drops them;
            // SpreadsheetGear keeps every validation type.
            return null;
        }

        static ValidationOperator Operator(ExcelDataValidationOperator op)
        {
            switch (op)
            {
                case ExcelDataValidationOperator.greaterThan: return ValidationOperator.Greater;
                case ExcelDataValidationOperator.greaterThanOrEqual: return ValidationOperator.GreaterEqual;
                case ExcelDataValidationOperator.lessThan: return ValidationOperator.Less;
                case ExcelDataValidationOperator.lessThanOrEqual: return ValidationOperator.LessEqual;
                default: return ValidationOperator.Between;
            }
        }

        static void ReadFont(ExcelFont f, FontData into)
        {
            into.Name = f.Name;
            into.Size = f.Size;
            into.Bold = f.Bold;
            into.Italic = f.Italic;
            into.Strike = f.Strike;
            // Double and accounting underlines are read as Single; SpreadsheetGear keeps the
            // underline style.
            into.Underline = f.UnderLine ? UnderlineStyle.Single : UnderlineStyle.None;
            into.Color = ColorOf(f.Color) ?? unchecked((int)0xFF000000);
        }

        static int? FillOf(ExcelFill fill) => fill.PatternType == ExcelFillStyle.Solid ? ColorOf(fill.BackgroundColor) : null;

        static int? ColorOf(ExcelColor color)
        {
            // Only explicit RGB and indexed colors are read. A theme color gives null, so a font
            // falls back to black and a fill to none; SpreadsheetGear resolves theme colors.
            string rgb = color.Rgb;
            if (string.IsNullOrEmpty(rgb) && color.Indexed > 0) rgb = color.LookupColor()?.TrimStart('#');
            if (string.IsNullOrEmpty(rgb) || !int.TryParse(rgb, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int argb)) return null;
            return rgb.Length <= 6 ? argb | unchecked((int)0xFF000000) : argb;
        }

        static void ReadDrawings(ExcelWorksheet xs, IWorksheet ws)
        {
            if (xs.Drawings.Count == 0) return;
            var first = ws.Workbook.sheets.OfType<IWorksheet>().First();
            var ns = new XmlNamespaceManager(new NameTable());
            ns.AddNamespace("xdr", Xdr);
            ns.AddNamespace("a", A);
            var xml = xs.Drawings.DrawingXml;
            foreach (ExcelDrawing d in xs.Drawings)
            {
                var shape = new IShape(ws, d is ExcelChart ? ShapeType.Chart : d is ExcelPicture ? ShapeType.Picture : ShapeType.AutoShape) { name = d.Name };
                shape.left = ws.WindowInfo.ColumnToPoints(d.From.Column) + d.From.ColumnOff / EmuPerPoint;
                shape.top = ws.WindowInfo.RowToPoints(d.From.Row) + d.From.RowOff / EmuPerPoint;
                shape.width = Math.Max(0, ws.WindowInfo.ColumnToPoints(d.To.Column) + d.To.ColumnOff / EmuPerPoint - shape.left);
                shape.height = Math.Max(0, ws.WindowInfo.RowToPoints(d.To.Row) + d.To.RowOff / EmuPerPoint - shape.top);
                var props = xml.SelectSingleNode("//xdr:cNvPr[@name=" + XPathLiteral(d.Name) + "]", ns) as XmlElement;
                shape.visible = props?.GetAttribute("hidden") != "1";
                shape.lockAspectRatio = props?.ParentNode?.ParentNode?.SelectSingleNode(".//a:*[@noChangeAspect='1']", ns) != null;
                if (d is ExcelChart chart)
                {
                    shape.chart = new IChart(shape);
                    ReadChart(chart.ChartXml, shape.chart, first);
                }
                else if (d is ExcelPicture picture) shape.image = picture.Image;
                else if (d is ExcelShape sp)
                {
                    if ((props?.ParentNode?.SelectSingleNode("xdr:cNvSpPr", ns) as XmlElement)?.GetAttribute("txBox") == "1") shape.type = ShapeType.TextBox;
                    shape.text = sp.Text ?? "";
                    var f = sp.Font;
                    shape.font.Name = string.IsNullOrEmpty(f.LatinFont) ? "Calibri" : f.LatinFont;
                    shape.font.Size = f.Size > 0 ? f.Size : 11;
                    shape.font.Bold = f.Bold;
                    shape.font.Italic = f.Italic;
                    if (!f.Color.IsEmpty) shape.font.Color = f.Color.ToArgb();
                }
                ws.Shapes.list.Add(shape);
            }
        }

        static string XPathLiteral(string s) => s.Contains("'") ? "\"" + s + "\"" : "'" + s + "'";

        static void ReadChart(XmlDocument xml, IChart chart, IWorksheet sheet)
        {
            var ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("c", C);
            ns.AddNamespace("a", A);
            string Val(XmlNode n, string path) => (n.SelectSingleNode(path, ns) as XmlElement)?.GetAttribute("val");
            var plot = xml.SelectSingleNode("//c:plotArea", ns);
            if (plot == null) return;
            chart.HasLegend = xml.SelectSingleNode("//c:chart/c:legend", ns) != null;
            chart.HasTitle = xml.SelectSingleNode("//c:chart/c:title", ns) != null && Val(xml, "//c:chart/c:autoTitleDeleted") != "1";
            chart.plotVisibleOnly = Val(xml, "//c:chart/c:plotVisOnly") != "0";
            var axes = new Dictionary<string, XmlElement>();
            foreach (XmlElement ax in plot.SelectNodes("c:valAx|c:catAx|c:dateAx", ns)) axes[Val(ax, "c:axId")] = ax;
            string primaryIds = null;
            foreach (XmlElement group in plot.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName.EndsWith("Chart")))
            {
                var ids = group.SelectNodes("c:axId", ns).OfType<XmlElement>().Select(e => e.GetAttribute("val")).ToList();
                string key = string.Join(",", ids);
                if (primaryIds == null) primaryIds = key;
                var axisGroup = key == primaryIds ? AxisGroup.Primary : AxisGroup.Secondary;
                chart.kind = group.LocalName;
                foreach (string id in ids)
                {
                    if (!axes.TryGetValue(id, out var ax)) continue;
                    string pos = Val(ax, "c:axPos");
                    var axis = chart.Axes[pos == "l" || pos == "r" ? AxisType.Value : AxisType.Category, axisGroup];
                    chart.HasAxis[axis.type, axisGroup] = Val(ax, "c:delete") != "1";
                    if (Val(ax, "c:scaling/c:logBase") != null) axis.ScaleType = ScaleType.Logarithmic;
                    if (double.TryParse(Val(ax, "c:scaling/c:min"), NumberStyles.Float, CultureInfo.InvariantCulture, out double min)) axis.MinimumScale = min;
                    if (double.TryParse(Val(ax, "c:scaling/c:max"), NumberStyles.Float, CultureInfo.InvariantCulture, out double max)) axis.MaximumScale = max;
                    axis.HasMajorGridlines = ax.SelectSingleNode("c:majorGridlines", ns) != null;
                    axis.HasTitle = ax.SelectSingleNode("c:title", ns) != null;
                    if (axis.HasTitle) axis.AxisTitle.Text = string.Concat(ax.SelectNodes("c:title//a:t", ns).OfType<XmlElement>().Select(t => t.InnerText));
                }
                foreach (XmlElement ser in group.SelectNodes("c:ser", ns))
                {
                    var s = chart.SeriesCollection.Add();
                    s.AxisGroup = axisGroup;
                    string nameRef = ser.SelectSingleNode("c:tx/c:strRef/c:f", ns)?.InnerText;
                    s.Name = nameRef != null ? sheet?.Resolve(nameRef)?.Text ?? nameRef : ser.SelectSingleNode("c:tx//c:v", ns)?.InnerText ?? s.Name;
                    s.xvalues.Read(ser.SelectSingleNode("c:xVal|c:cat", ns), ns, sheet);
                    s.values.Read(ser.SelectSingleNode("c:yVal|c:val", ns), ns, sheet);
                    var line = ser.SelectSingleNode("c:spPr/a:ln", ns) as XmlElement;
                    if (line != null)
                    {
                        if (line.SelectSingleNode("a:noFill", ns) != null) s.Format.Line.Visible = false;
                        if (int.TryParse(line.GetAttribute("w"), out int w)) s.Format.Line.Weight = w / EmuPerPoint;
                        string rgb = Val(line, "a:solidFill/a:srgbClr");
                        if (rgb != null) s.Format.Line.ForeColor.RGB = Color.FromArgb(int.Parse(rgb, NumberStyles.HexNumber) | unchecked((int)0xFF000000));
                        string dash = Val(line, "a:prstDash");
                        if (dash != null && dash != "solid") s.Format.Line.DashStyle = dash == "sysDot" ? LineDashStyle.SystemDot : dash == "sysDash" ? LineDashStyle.SystemDash : dash == "lgDash" ? LineDashStyle.DashLongDash : LineDashStyle.Dash;
                    }
                    string symbol = Val(ser, "c:marker/c:symbol");
                    if (symbol != null) s.MarkerStyle = symbol == "none" ? MarkerStyle.None : symbol == "circle" ? MarkerStyle.Circle : symbol == "square" ? MarkerStyle.Square : symbol == "dash" ? MarkerStyle.Dash : MarkerStyle.Automatic;
                    else if (group.LocalName == "scatterChart" && Val(group, "c:scatterStyle") == "lineMarker" && ser.SelectSingleNode("c:marker", ns) == null) s.MarkerStyle = MarkerStyle.Automatic;
                    if (int.TryParse(Val(ser, "c:marker/c:size"), out int size)) s.MarkerSize = size;
                }
            }
        }

        // ---------------------------------------------------------------- writing

        internal static void Write(IWorkbook book, string file)
        {
            using (var package = new ExcelPackage())
            {
                var xb = package.Workbook;
                var renamed = new Dictionary<string, string>();
                string Stored(string name, Func<string, string> legal)
                {
                    string s = legal(name);
                    if (s != name) renamed[s] = name;
                    return s;
                }

                foreach (var style in book.Styles.list.Skip(1))
                {
                    var ns = xb.Styles.CreateNamedStyle(style.Name);
                    WriteFont(ns.Style.Font, style.font);
                    if (style.fill is int fill) { ns.Style.Fill.PatternType = ExcelFillStyle.Solid; ns.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.FromArgb(fill)); }
                    ns.Style.Numberformat.Format = style.format;
                    ns.Style.Locked = style.locked;
                }

                var map = new Dictionary<IWorksheet, ExcelWorksheet>();
                var charts = new List<(IChart chart, ExcelChart x)>();
                foreach (var sheet in book.sheets)
                {
                    string name = Stored(sheet.Name, LegalSheetName);
                    ExcelWorksheet xs;
                    if (sheet is IChartSheet cs)
                    {
                        // Every chart is written as an XY scatter with lines, whatever its kind.
                        // Only series ranges and names, primary axis scales and the legend follow
                        // (see WriteChart), unlike SpreadsheetGear, which saves the chart as it
                        // is.
                        var x = xb.Worksheets.AddChart(name, eChartType.XYScatterLinesNoMarkers);
                        charts.Add((cs.Chart, x.Chart));
                        xs = x;
                    }
                    else
                    {
                        var ws = (IWorksheet)sheet;
                        xs = map[ws] = xb.Worksheets.Add(name);
                        WriteCells(ws, xs);
                    }
                    xs.Hidden = sheet.Visible == SheetVisibility.Visible ? eWorkSheetHidden.Visible : sheet.Visible == SheetVisibility.Hidden ? eWorkSheetHidden.Hidden : eWorkSheetHidden.VeryHidden;
                    xs.Protection.IsProtected = sheet.ProtectContents;
                }
                WriteNames(book, package, map, n => Stored(n, LegalName));
                foreach (var kv in map)
                    foreach (var shape in kv.Key.Shapes.list)
                    {
                        ExcelDrawing d = null;
                        if (shape.chart != null) { var x = kv.Value.Drawings.AddChart(Stored(shape.Name, LegalName), eChartType.XYScatterLinesNoMarkers); charts.Add((shape.chart, x)); d = x; }
                        else if (shape.image != null) d = kv.Value.Drawings.AddPicture(shape.Name, shape.image);
                        else if (shape.type == ShapeType.TextBox || shape.type == ShapeType.AutoShape)
                        {
                            // Text boxes and auto shapes are all saved as rectangles that carry
                            // only their text; their font is not written.
                            var sp = kv.Value.Drawings.AddShape(shape.Name, eShapeStyle.Rect);
                            sp.Text = shape.text;
                            d = sp;
                        }
                        if (d == null) continue;
                        d.SetPosition((int)(shape.top * 4 / 3), (int)(shape.left * 4 / 3));
                        d.SetSize((int)(shape.width * 4 / 3), (int)(shape.height * 4 / 3));
                    }
                foreach (var (chart, x) in charts) WriteChart(chart, x);
                if (renamed.Count > 0)
                {
                    var table = xb.Worksheets.Add(NameTable);
                    int r = 1;
                    foreach (var kv in renamed) { table.Cells[r, 1].Value = kv.Key; table.Cells[r++, 2].Value = kv.Value; }
                    table.Hidden = eWorkSheetHidden.VeryHidden;
                }
                if (File.Exists(file)) File.Delete(file);
                package.SaveAs(new FileInfo(file));
            }
        }

        static void WriteCells(IWorksheet ws, ExcelWorksheet xs)
        {
            foreach (var kv in ws.rowHeights) xs.Row(kv.Key + 1).Height = kv.Value;
            foreach (int r in ws.hiddenRows) xs.Row(r + 1).Hidden = true;
            foreach (var kv in ws.columnWidths) xs.Column(kv.Key + 1).Width = kv.Value;
            foreach (int c in ws.hiddenColumns) xs.Column(c + 1).Hidden = true;
            var rules = new Dictionary<Validation, List<string>>();
            foreach (var kv in ws.cells)
            {
                int r = IWorksheet.Row(kv.Key), c = IWorksheet.Col(kv.Key);
                var cell = kv.Value;
                var x = xs.Cells[r + 1, c + 1];
                if (cell.Style != null) x.StyleName = cell.Style.Name;
                if (cell.Formula != null) x.Formula = cell.Formula;
                else x.Value = cell.Value;
                if (cell.Font != null) WriteFont(x.Style.Font, cell.Font);
                if (cell.Fill is int fill) { x.Style.Fill.PatternType = ExcelFillStyle.Solid; x.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.FromArgb(fill)); }
                if (cell.Format != null) x.Style.Numberformat.Format = cell.Format;
                if (cell.Locked is bool locked) x.Style.Locked = locked;
                if (cell.HAlign is HAlign h) x.Style.HorizontalAlignment = h == HAlign.Center ? ExcelHorizontalAlignment.Center : h == HAlign.Right ? ExcelHorizontalAlignment.Right : h == HAlign.Left ? ExcelHorizontalAlignment.Left : ExcelHorizontalAlignment.General;
                if (cell.VAlign is VAlign v) x.Style.VerticalAlignment = v == VAlign.Center ? ExcelVerticalAlignment.Center : v == VAlign.Top ? ExcelVerticalAlignment.Top : ExcelVerticalAlignment.Bottom;
                if (cell.Wrap) x.Style.WrapText = true;
                if (cell.Comment != null) xs.Comments.Add(x, cell.Comment.Shape.TextFrame.Characters.Text, "");
                if (cell.Validation != null)
                {
                    if (!rules.TryGetValue(cell.Validation, out var list)) rules[cell.Validation] = list = new List<string>();
                    list.Add(x.Address);
                }
            }
            foreach (var m in ws.merges) xs.Cells[m.R1 + 1, m.C1 + 1, m.R2 + 1, m.C2 + 1].Merge = true;
            foreach (var kv in rules)
            {
                var v = kv.Key;
                string address = string.Join(" ", kv.Value);
                IExcelDataValidation dv;
                if (v.Type == ValidationType.List)
                {
                    var list = xs.DataValidations.AddListValidation(address);
                    if ((v.Formula1 ?? "").StartsWith("=")) list.Formula.ExcelFormula = v.Formula1.Substring(1);
                    else foreach (string item in v.Items(ws)) list.Formula.Values.Add(item);
                    dv = list;
                }
                else
                {
                    // Every non-list rule is written as a decimal validation, so a whole-number
                    // rule reads back as decimal. A bound that starts with "=" is not written.
                    var dec = xs.DataValidations.AddDecimalValidation(address);
                    dec.Operator = v.Operator == ValidationOperator.Greater ? ExcelDataValidationOperator.greaterThan : v.Operator == ValidationOperator.GreaterEqual ? ExcelDataValidationOperator.greaterThanOrEqual
                        : v.Operator == ValidationOperator.Less ? ExcelDataValidationOperator.lessThan : v.Operator == ValidationOperator.LessEqual ? ExcelDataValidationOperator.lessThanOrEqual : ExcelDataValidationOperator.between;
                    if (double.TryParse(v.Formula1, NumberStyles.Float, CultureInfo.CurrentCulture, out double f1)) dec.Formula.Value = f1;
                    if (double.TryParse(v.Formula2, NumberStyles.Float, CultureInfo.CurrentCulture, out double f2)) dec.Formula2.Value = f2;
                    else if (dec.Operator == ExcelDataValidationOperator.between) dec.Formula2.Value = double.MaxValue;
                    dv = dec;
                }
                dv.ShowErrorMessage = v.ShowError;
                dv.AllowBlank = v.IgnoreBlank;
                dv.Error = v.ErrorMessage; dv.ErrorTitle = v.ErrorTitle; dv.Prompt = v.InputMessage; dv.PromptTitle = v.InputTitle;
            }
        }

        /// <summary>Defined names of both scopes; names that cannot be stored as they are get a legal name (or are left out when 'stored' is not given).</summary>
        internal static void WriteNames(IWorkbook book, ExcelPackage package, Dictionary<IWorksheet, ExcelWorksheet> map, Func<string, string> stored = null)
        {
            void add(ExcelNamedRangeCollection target, IName n)
            {
                if (!map.TryGetValue(n.sheet, out var xs)) return;
                string name = stored?.Invoke(n.Name) ?? n.Name;
                if (LegalName(name) != name || target.ContainsKey(name)) return;
                try { target.Add(name, xs.Cells[string.Join(",", n.areas.Select(a => a.ToA1(false, false)))]); }
                catch (Exception) { }
            }
            foreach (var n in book.names.Values) add(package.Workbook.Names, n);
            foreach (var kv in map)
                foreach (var n in kv.Key.names.Values) add(kv.Value.Names, n);
        }

        static void WriteFont(ExcelFont f, FontData d)
        {
            if (d.Name != null) f.Name = d.Name;
            if (d.Size is double size) f.Size = (float)size;
            if (d.Bold is bool b) f.Bold = b;
            if (d.Italic is bool i) f.Italic = i;
            if (d.Strike is bool s) f.Strike = s;
            if (d.Underline is UnderlineStyle u) f.UnderLine = u == UnderlineStyle.Single;
            if (d.Color is int c) f.Color.SetColor(System.Drawing.Color.FromArgb(c));
        }

        static void WriteChart(IChart chart, ExcelChart x)
        {
            foreach (ISeries s in chart.SeriesCollection)
            {
                string y = s.values.range?.GetAddress(true, true, ReferenceStyle.A1, true, null), xs = s.xvalues.range?.GetAddress(true, true, ReferenceStyle.A1, true, null);
                if (y == null || xs == null) continue;
                var serie = x.Series.Add(y, xs);
                serie.Header = s.Name;
            }
            void axis(ExcelChartAxis target, IAxis source)
            {
                if (!source.MinimumScaleIsAuto) target.MinValue = source.MinimumScale;
                if (!source.MaximumScaleIsAuto) target.MaxValue = source.MaximumScale;
                if (source.scaleType == ScaleType.Logarithmic) target.LogBase = 10;
            }
            axis(x.XAxis, chart.Axes[AxisType.Category, AxisGroup.Primary]);
            axis(x.YAxis, chart.Axes[AxisType.Value, AxisGroup.Primary]);
            if (!chart.HasLegend) x.Legend.Remove();
        }
    }
}
