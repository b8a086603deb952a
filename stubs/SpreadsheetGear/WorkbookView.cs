// Stand-in for SpreadsheetGear, written for this project: WorkbookView, a plain grid control over
// the active sheet of its workbook set (sheet tabs, scrolling, selection, in-cell editing, list
// drop-downs, clipboard, shapes and charts drawn), and the explorer dialogs, which only show values.
// Its events are raised for user actions only; an ISheet.Select() raises the tab events as a tab click does,
// and an IRange.Select() or Activate() on the sheet shown the selection's change.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;

namespace SpreadsheetGear.Windows.Forms
{
    public enum CellBeginEditReason { Clicked, F2, QuickEntry }
    public enum ChartExplorerCategoryFlags { All }
    public enum ShapeExplorerCategoryFlags { All }

    public class RangeChangedEventArgs : EventArgs { internal RangeChangedEventArgs(IRange range) { Range = range; } public IRange Range { get; } }
    public class CellBeginEditEventArgs : EventArgs
    {
        internal CellBeginEditEventArgs(CellBeginEditReason reason, string entry) { Reason = reason; Entry = entry; }
        public bool Cancel { get; set; }
        public string Entry { get; }
        public CellBeginEditReason Reason { get; }
    }
    public class CellEndEditEventArgs : EventArgs { internal CellEndEditEventArgs(string entry) { Entry = entry; } public string Entry { get; set; } }
    public class CellCancelEditEventArgs : EventArgs { }
    public class RangeSelectionChangingEventArgs : EventArgs
    {
        internal RangeSelectionChangingEventArgs(IRange range) { RangeSelection = range; }
        public IRange RangeSelection { get; }
        public bool Cancel { get; set; }
    }
    public class RangeSelectionChangedEventArgs : EventArgs { internal RangeSelectionChangedEventArgs(IRange range) { RangeSelection = range; } public IRange RangeSelection { get; } }
    public class ActiveTabChangingEventArgs : EventArgs { public bool Cancel { get; set; } }
    public class ActiveTabChangedEventArgs : EventArgs { }
    public class ShapeActionEventArgs : EventArgs
    {
        internal ShapeActionEventArgs(IShape shape, object control) { Shape = shape; Control = control; }
        public IShape Shape { get; }
        public object Control { get; }
    }
    public class ShowErrorEventArgs : EventArgs { public bool Handled { get; set; } }
    public class ScrollPositionChangedEventArgs : EventArgs { }
    public class CalculateEventArgs : EventArgs { }

    public delegate void RangeChangedEventHandler(object sender, RangeChangedEventArgs e);
    public delegate void CellBeginEditEventHandler(object sender, CellBeginEditEventArgs e);
    public delegate void CellEndEditEventHandler(object sender, CellEndEditEventArgs e);
    public delegate void CellCancelEditEventHandler(object sender, CellCancelEditEventArgs e);
    public delegate void RangeSelectionChangingEventHandler(object sender, RangeSelectionChangingEventArgs e);
    public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);
    public delegate void ActiveTabChangingEventHandler(object sender, ActiveTabChangingEventArgs e);
    public delegate void ActiveTabChangedEventHandler(object sender, ActiveTabChangedEventArgs e);
    public delegate void ShapeActionEventHandler(object sender, ShapeActionEventArgs e);
    public delegate void ShowErrorEventHandler(object sender, ShowErrorEventArgs e);
    public delegate void ScrollPositionChangedEventHandler(object sender, ScrollPositionChangedEventArgs e);
    public delegate void CalculateEventHandler(object sender, CalculateEventArgs e);

    public class WorkbookView : Control
    {
        const int TabHeight = 22, HeaderHeight = 20, HeaderWidth = 40, BarSize = 17;
        readonly IWorkbookSet set;
        readonly VScrollBar vbar = new VScrollBar();
        readonly HScrollBar hbar = new HScrollBar();
        readonly TextBox editor = new TextBox { Visible = false, BorderStyle = BorderStyle.FixedSingle };
        readonly ListBox dropDown = new ListBox { Visible = false, IntegralHeight = true };
        readonly List<(Rectangle rect, ISheet sheet)> tabs = new List<(Rectangle, ISheet)>();
        Rectangle tabsBack, tabsOn;
        int updates, firstTab;
        internal bool Updating => updates > 0;
        bool editing, dragging, syncing;

        public WorkbookView()
        {
            set = new IWorkbookSet { view = this };
            set.Workbooks.AddEmpty();
            DoubleBuffered = true;
            SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
            BackColor = System.Drawing.Color.White;
            Controls.AddRange(new Control[] { vbar, hbar, editor, dropDown });
            vbar.Scroll += (s, e) => ScrollTo(vbar.Value, null);
            hbar.Scroll += (s, e) => ScrollTo(null, hbar.Value);
            editor.KeyDown += OnEditorKey;
            editor.PreviewKeyDown += (s, e) => e.IsInputKey |= e.KeyCode == Keys.Tab;
            dropDown.MouseClick += (s, e) => PickFromList();
            dropDown.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) PickFromList(); else if (e.KeyCode == Keys.Escape) { dropDown.Hide(); Focus(); } };
            dropDown.Leave += (s, e) => dropDown.Hide();
        }

        public IWorkbookSet ActiveWorkbookSet => set;
        public IWorkbook ActiveWorkbook => set.Workbooks.list.LastOrDefault();
        public ISheet ActiveSheet => ActiveWorkbook?.ActiveSheet;
        public IWorksheet ActiveWorksheet
        {
            get => ActiveSheet as IWorksheet;
            set { value.Workbook.active = value; Changed(true); }
        }
        public IRange ActiveCell => ActiveWorksheet is IWorksheet ws ? ws.Cells[ws.activeRow, ws.activeColumn] : null;
        public IRange RangeSelection => ActiveWorksheet is IWorksheet ws ? new IRange(ws, ws.selection) : null;
        public IWorksheetWindowInfo ActiveWorksheetWindowInfo => ActiveWorksheet?.WindowInfo;
        public CommandManager ActiveCommandManager => set.commandManager ?? new CommandManager(set);
        public bool AllowChartExplorer { get; set; } = true;
        public bool AllowRangeExplorer { get; set; } = true;
        public bool AllowShapeExplorer { get; set; } = true;
        public bool AllowWorkbookDesigner { get; set; } = true;
        public bool AllowWorkbookExplorer { get; set; } = true;
        public bool BackgroundCalculation { get; set; }
        public Control FormulaBar { get; set; }

        /// <summary>Loads the workbook the designer names: a file relative to the program (or absolute), or base64 of the .xlsx bytes.</summary>
        public string WorkbookSetState
        {
            set
            {
                byte[] data;
                string path = value.Replace('\\', Path.DirectorySeparatorChar);
                if (!Path.IsPathRooted(path)) path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
                if (value.Length < 1024 && File.Exists(path)) data = File.ReadAllBytes(path);
                else data = Convert.FromBase64String(value);
                set.Workbooks.Close();
                set.Workbooks.OpenFromMemory(data);
            }
        }

        public event RangeChangedEventHandler RangeChanged;
        public event CellBeginEditEventHandler CellBeginEdit;
        public event CellEndEditEventHandler CellEndEdit;
        public event CellCancelEditEventHandler CellCancelEdit;
        public event RangeSelectionChangingEventHandler RangeSelectionChanging;
        public event RangeSelectionChangedEventHandler RangeSelectionChanged;
        public event ActiveTabChangingEventHandler ActiveTabChanging;
        public event ActiveTabChangedEventHandler ActiveTabChanged;
        public event ShapeActionEventHandler ShapeAction;
        public event ShowErrorEventHandler ShowError;
        public event ScrollPositionChangedEventHandler ScrollPositionChanged;
        public event CalculateEventHandler Calculate;

        public void BeginUpdate() => updates++;

        public void EndUpdate()
        {
            if (updates > 0 && --updates == 0) Changed(false);
        }

        public void BeginEdit() => StartEdit(null, "");

        public void CancelEdit() => StopEdit(false);

        /// <summary>Clipboard text into the selection through the command manager's paste command.</summary>
        public void Paste()
        {
            var range = RangeSelection;
            if (range == null || !Editable(range)) return;
            ActiveCommandManager.Execute(ActiveCommandManager.CreateCommandPaste(range));
            RangeChanged?.Invoke(this, new RangeChangedEventArgs(range));
        }

        public IRange LocationToRange(Point location)
        {
            var ws = ActiveWorksheet;
            if (ws == null) return null;
            var hit = Layout(ws).Hit(location);
            return hit is var (r, c) ? ws.Cells[r, c] : null;
        }

        public void RangeToLocation(int row, int column, out double x, out double y)
        {
            var ws = ActiveWorksheet;
            var layout = Layout(ws);
            x = layout.left + (ws.WindowInfo.ColumnToPoints(column) - ws.WindowInfo.ColumnToPoints(layout.firstCol)) * layout.scale;
            y = layout.top + (ws.WindowInfo.RowToPoints(row) - ws.WindowInfo.RowToPoints(layout.firstRow)) * layout.scale;
        }

        /// <summary>
        /// The argument is ignored, so this stub always previews only the active sheet, unlike
        /// SpreadsheetGear, where PrintWhat chooses what is printed.
        /// </summary>
        public void PrintPreview(Printing.PrintWhat what)
        {
            using (var dialog = new PrintPreviewDialog { Document = new Drawing.Printing.WorkbookPrintDocument(new IPrintable[] { ActiveSheet }) })
                dialog.ShowDialog(FindForm());
        }

        // ------------------------------------------------------------ model to view

        internal void Changed(bool structure)
        {
            if (structure) StopEdit(false);
            if (updates == 0) Invalidate();
        }

        internal void RaiseCalculate() => Calculate?.Invoke(this, new CalculateEventArgs());

        internal void SelectSheet(ISheet sheet)
        {
            if (sheet == ActiveSheet) return;
            var e = new ActiveTabChangingEventArgs();
            ActiveTabChanging?.Invoke(this, e);
            if (e.Cancel) return;
            StopEdit(true);
            sheet.Workbook.active = sheet;
            Changed(false);
            ActiveTabChanged?.Invoke(this, new ActiveTabChangedEventArgs());
        }

        internal void SelectionMoved(IWorksheet ws)
        {
            if (ws == ActiveWorksheet && !Updating) RangeSelectionChanged?.Invoke(this, new RangeSelectionChangedEventArgs(RangeSelection));
        }

        GridLayout Layout(IWorksheet ws)
        {
            var info = ws.WindowInfo;
            float scale = info.Zoom / 100f * 4 / 3;
            int left = info.DisplayHeadings ? HeaderWidth : 0, top = info.DisplayHeadings ? HeaderHeight : 0;
            return new GridLayout(ws, info.ScrollRow, info.ScrollColumn, left, top, Math.Max(0, ClientSize.Width - left - BarSize), Math.Max(0, ClientSize.Height - top - TabHeight), scale);
        }

        bool Editable(IRange range) => !range.ws.ProtectContents || range.Cast<IRange>().Take(10000).All(c => !c.Locked);

        bool IsList(IWorksheet ws, int r, int c) => ws.Cell(r, c, false)?.Validation?.Type == ValidationType.List;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            var book = ActiveWorkbook;
            var sheet = ActiveSheet;
            var body = new Rectangle(0, 0, Math.Max(0, ClientSize.Width - BarSize), Math.Max(0, ClientSize.Height - TabHeight));
            if (sheet is IChartSheet cs) Painter.DrawChart(g, cs.Chart, body);
            else if (sheet is IWorksheet ws)
            {
                var layout = Layout(ws);
                var info = ws.WindowInfo;
                g.SetClip(body);
                Painter.DrawCells(g, ws, layout, info.DisplayGridlines, (r, c) => r == ws.activeRow && c == ws.activeColumn && IsList(ws, r, c));
                foreach (var a in ws.selection)
                {
                    var span = layout.Span(a);
                    if (!span.IsEmpty) using (var pen = new Pen(SystemColors.Highlight, 2)) g.DrawRectangle(pen, span.X, span.Y, span.Width, span.Height);
                }
                Painter.DrawShapes(g, ws, layout);
                if (info.DisplayHeadings)
                {
                    using (var font = new Font(FontFamily.GenericSansSerif, 8f))
                    using (var center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    {
                        g.FillRectangle(SystemBrushes.Control, 0, 0, body.Width, HeaderHeight);
                        g.FillRectangle(SystemBrushes.Control, 0, 0, HeaderWidth, body.Height);
                        foreach (var col in layout.cols)
                        {
                            var r = new RectangleF(col.pos, 0, col.size, HeaderHeight);
                            g.DrawRectangle(Pens.Silver, r.X, r.Y, r.Width, r.Height);
                            g.DrawString(Area.ColName(col.index), font, Brushes.Black, r, center);
                        }
                        foreach (var row in layout.rows)
                        {
                            var r = new RectangleF(0, row.pos, HeaderWidth, row.size);
                            g.DrawRectangle(Pens.Silver, r.X, r.Y, r.Width, r.Height);
                            g.DrawString((row.index + 1).ToString(), font, Brushes.Black, r, center);
                        }
                    }
                }
                g.ResetClip();
                SyncBars(ws, layout);
            }
            DrawTabs(g, book);
        }

        void DrawTabs(Graphics g, IWorkbook book)
        {
            tabs.Clear();
            int y = ClientSize.Height - TabHeight, x = 2 * TabHeight + 4;
            g.FillRectangle(SystemBrushes.Control, 0, y, ClientSize.Width, TabHeight);
            if (book == null) return;
            // two arrows before the tabs scroll them, as the tab row may be wider than the view
            tabsBack = new Rectangle(0, y, TabHeight, TabHeight);
            tabsOn = new Rectangle(TabHeight, y, TabHeight, TabHeight);
            g.FillPolygon(Brushes.Black, new[] { new Point(14, y + 5), new Point(14, y + 17), new Point(8, y + 11) });
            g.FillPolygon(Brushes.Black, new[] { new Point(TabHeight + 8, y + 5), new Point(TabHeight + 8, y + 17), new Point(TabHeight + 14, y + 11) });
            var shown = book.sheets.Where(s => s.Visible == SheetVisibility.Visible).ToList();
            firstTab = Math.Max(0, Math.Min(firstTab, shown.Count - 1));
            using (var font = new Font(FontFamily.GenericSansSerif, 8f))
                foreach (var sheet in shown.Skip(firstTab))
                {
                    int w = (int)g.MeasureString(sheet.Name, font).Width + 16;
                    var rect = new Rectangle(x, y, w, TabHeight - 3);
                    g.FillRectangle(sheet == book.ActiveSheet ? Brushes.White : SystemBrushes.ControlLight, rect);
                    g.DrawRectangle(Pens.Gray, rect);
                    g.DrawString(sheet.Name, font, Brushes.Black, x + 8, y + 4);
                    tabs.Add((rect, sheet));
                    x += w + 2;
                }
        }

        void SyncBars(IWorksheet ws, GridLayout layout)
        {
            syncing = true;
            var used = ws.UsedRange;
            vbar.SetBounds(ClientSize.Width - BarSize, 0, BarSize, Math.Max(0, ClientSize.Height - TabHeight));
            int hx = ClientSize.Width / 2;
            hbar.SetBounds(hx, ClientSize.Height - TabHeight, Math.Max(0, ClientSize.Width - hx - BarSize), TabHeight);
            vbar.Visible = ws.Workbook.WindowInfo.DisplayVerticalScrollBar;
            hbar.Visible = ws.Workbook.WindowInfo.DisplayHorizontalScrollBar;
            vbar.Maximum = Math.Max(used.Row + used.RowCount, ws.WindowInfo.ScrollRow + layout.rows.Count) + 20;
            hbar.Maximum = Math.Max(used.Column + used.ColumnCount, ws.WindowInfo.ScrollColumn + layout.cols.Count) + 5;
            vbar.LargeChange = Math.Max(1, layout.rows.Count - 1);
            hbar.LargeChange = Math.Max(1, layout.cols.Count - 1);
            vbar.Value = Math.Min(ws.WindowInfo.ScrollRow, vbar.Maximum);
            hbar.Value = Math.Min(ws.WindowInfo.ScrollColumn, hbar.Maximum);
            syncing = false;
        }

        void ScrollTo(int? row, int? column)
        {
            var ws = ActiveWorksheet;
            if (ws == null || syncing) return;
            StopEdit(true);
            if (row != null) ws.WindowInfo.ScrollRow = row.Value;
            if (column != null) ws.WindowInfo.ScrollColumn = column.Value;
            ScrollPositionChanged?.Invoke(this, new ScrollPositionChangedEventArgs());
        }

        void EnsureVisible(IWorksheet ws)
        {
            var layout = Layout(ws);
            int r = ws.activeRow, c = ws.activeColumn;
            int? row = null, column = null;
            if (r < ws.WindowInfo.ScrollRow) row = r;
            else if (layout.rows.Count > 1 && r >= layout.rows[layout.rows.Count - 1].index) row = ws.WindowInfo.ScrollRow + (r - layout.rows[layout.rows.Count - 1].index) + 1;
            if (c < ws.WindowInfo.ScrollColumn) column = c;
            else if (layout.cols.Count > 1 && c >= layout.cols[layout.cols.Count - 1].index) column = ws.WindowInfo.ScrollColumn + (c - layout.cols[layout.cols.Count - 1].index) + 1;
            if (row != null || column != null) ScrollTo(row, column);
        }

        // ------------------------------------------------------------ user actions

        /// <summary>A selection change the user asks for: Changing may cancel it (its handler may select elsewhere itself).</summary>
        void MoveTo(int r, int c, bool extend)
        {
            var ws = ActiveWorksheet;
            if (ws == null) return;
            r = Math.Max(0, Math.Min(IWorksheet.MaxRow, r));
            c = Math.Max(0, Math.Min(IWorksheet.MaxCol, c));
            StopEdit(true);
            var target = extend ? new IRange(ws, new Area(ws.activeRow, ws.activeColumn, r, c)) : ws.Cells[r, c];
            var e = new RangeSelectionChangingEventArgs(target);
            RangeSelectionChanging?.Invoke(this, e);
            if (!e.Cancel)
            {
                ws.selection = target.areas;
                if (!extend) { ws.activeRow = r; ws.activeColumn = c; }
                RangeSelectionChanged?.Invoke(this, new RangeSelectionChangedEventArgs(target));
            }
            EnsureVisible(ws);
            Invalidate();
        }

        void StartEdit(CellBeginEditReason? reason, string entry)
        {
            var ws = ActiveWorksheet;
            if (ws == null || editing) return;
            var cell = ActiveCell;
            if (ws.ProtectContents && cell.Locked) return;
            if (reason != null)
            {
                var e = new CellBeginEditEventArgs(reason.Value, entry);
                CellBeginEdit?.Invoke(this, e);
                if (e.Cancel) return;
            }
            EnsureVisible(ws);
            var rect = Layout(ws).Cell(ws.activeRow, ws.activeColumn) ?? new RectangleF(HeaderWidth, HeaderHeight, 80, 20);
            editing = true;
            var c = ws.Cell(ws.activeRow, ws.activeColumn, false);
            editor.Text = reason == CellBeginEditReason.QuickEntry ? entry
                : c?.Formula != null ? "=" + c.Formula : c?.Value is double d && !NumberFormats.IsDateTime(cell.NumberFormat) ? d.ToString("R", set.Culture) : cell.Text;
            editor.Font = Painter.FontOf(ws.FontAt(ws.activeRow, ws.activeColumn), ws.WindowInfo.Zoom / 100f);
            editor.SetBounds((int)rect.X, (int)rect.Y, Math.Max((int)rect.Width, 60), (int)rect.Height + 2);
            editor.Show();
            editor.Focus();
            editor.SelectionStart = editor.Text.Length;
        }

        /// <summary>Ends an edit: commits the (possibly rewritten) entry, checked against the cell's validation, or cancels it.</summary>
        bool StopEdit(bool commit)
        {
            if (!editing) return true;
            editing = false;
            editor.Hide();
            var cell = ActiveCell;
            if (!commit || cell == null) { CellCancelEdit?.Invoke(this, new CellCancelEditEventArgs()); return true; }
            var e = new CellEndEditEventArgs(editor.Text);
            CellEndEdit?.Invoke(this, e);
            return Commit(cell, e.Entry);
        }

        /// <summary>Writes an entry; one that its validation rejects (with ShowError) is undone and false returned.</summary>
        bool Commit(IRange cell, string entry)
        {
            var ws = cell.ws;
            var stored = ws.Cell(cell.Row, cell.Column, false)?.Copy();
            cell.Formula = entry;
            var rule = ws.Cell(cell.Row, cell.Column, false)?.Validation;
            if (rule != null && rule.ShowError && !cell.Validation.Value)
            {
                var error = new ShowErrorEventArgs();
                ShowError?.Invoke(this, error);
                if (!error.Handled) MessageBox.Show(rule.ErrorMessage ?? "The value you entered is not valid.", rule.ErrorTitle ?? "");
                if (stored == null) ws.cells.Remove(IWorksheet.Key(cell.Row, cell.Column));
                else { stored.Comment = ws.cells[IWorksheet.Key(cell.Row, cell.Column)].Comment; ws.cells[IWorksheet.Key(cell.Row, cell.Column)] = stored; }
                Invalidate();
                return false;
            }
            RangeChanged?.Invoke(this, new RangeChangedEventArgs(cell));
            Invalidate();
            return true;
        }

        void OnEditorKey(object sender, KeyEventArgs e)
        {
            var ws = ActiveWorksheet;
            switch (e.KeyCode)
            {
                case Keys.Escape: StopEdit(false); Focus(); break;
                case Keys.Enter: if (StopEdit(true)) MoveTo(ws.activeRow + (e.Shift ? -1 : 1), ws.activeColumn, false); Focus(); break;
                case Keys.Tab: if (StopEdit(true)) MoveTo(ws.activeRow, ws.activeColumn + (e.Shift ? -1 : 1), false); Focus(); break;
                case Keys.Up: if (StopEdit(true)) MoveTo(ws.activeRow - 1, ws.activeColumn, false); Focus(); break;
                case Keys.Down: if (StopEdit(true)) MoveTo(ws.activeRow + 1, ws.activeColumn, false); Focus(); break;
                default: return;
            }
            e.Handled = e.SuppressKeyPress = true;
        }

        void ShowDropDown()
        {
            var ws = ActiveWorksheet;
            var rule = ws?.Cell(ws.activeRow, ws.activeColumn, false)?.Validation;
            if (rule == null || rule.Type != ValidationType.List || ws.ProtectContents && ActiveCell.Locked) return;
            var rect = Layout(ws).Cell(ws.activeRow, ws.activeColumn);
            if (rect == null) return;
            dropDown.Items.Clear();
            dropDown.Items.AddRange(rule.Items(ws).Cast<object>().ToArray());
            dropDown.SetBounds((int)rect.Value.X, (int)rect.Value.Bottom, Math.Max((int)rect.Value.Width, 100), Math.Min(200, dropDown.ItemHeight * Math.Max(1, dropDown.Items.Count) + 4));
            dropDown.SelectedItem = ActiveCell.Text;
            dropDown.Show();
            dropDown.BringToFront();
            dropDown.Focus();
        }

        void PickFromList()
        {
            dropDown.Hide();
            Focus();
            if (dropDown.SelectedItem is string item) Commit(ActiveCell, item);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.Tab: case Keys.Enter: return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            var ws = ActiveWorksheet;
            if (e.Handled || ws == null) return;
            int r = ws.activeRow, c = ws.activeColumn, page = Math.Max(1, Layout(ws).rows.Count - 1);
            switch (e.KeyCode)
            {
                case Keys.Up: MoveTo(r - 1, c, e.Shift); break;
                case Keys.Down when e.Alt: ShowDropDown(); break;
                case Keys.Down: MoveTo(r + 1, c, e.Shift); break;
                case Keys.Left: MoveTo(r, c - 1, e.Shift); break;
                case Keys.Right: MoveTo(r, c + 1, e.Shift); break;
                case Keys.Tab: MoveTo(r, c + (e.Shift ? -1 : 1), false); break;
                case Keys.Enter: MoveTo(r + (e.Shift ? -1 : 1), c, false); break;
                case Keys.PageDown: ScrollTo(ws.WindowInfo.ScrollRow + page, null); MoveTo(r + page, c, false); break;
                case Keys.PageUp: ScrollTo(Math.Max(0, ws.WindowInfo.ScrollRow - page), null); MoveTo(r - page, c, false); break;
                case Keys.F2: StartEdit(CellBeginEditReason.F2, ""); break;
                case Keys.Delete: ClearSelection(); break;
                case Keys.C when e.Control: ActiveCommandManager.Execute(new CommandRange.Copy(RangeSelection)); break;
                case Keys.X when e.Control: ActiveCommandManager.Execute(new CommandRange.Copy(RangeSelection)); ClearSelection(); break;
                case Keys.V when e.Control: Paste(); break;
                default: return;
            }
            e.Handled = true;
        }

        void ClearSelection()
        {
            var range = RangeSelection;
            if (range == null || !Editable(range)) return;
            ActiveCommandManager.Execute(new CommandRange.ClearContents(range));
            RangeChanged?.Invoke(this, new RangeChangedEventArgs(range));
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!e.Handled && !char.IsControl(e.KeyChar) && !editing && ActiveWorksheet != null)
            {
                StartEdit(CellBeginEditReason.QuickEntry, e.KeyChar.ToString());
                e.Handled = true;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            if (tabsBack.Contains(e.Location) || tabsOn.Contains(e.Location)) { firstTab += tabsOn.Contains(e.Location) ? 1 : -1; Invalidate(); return; }
            foreach (var tab in tabs)
                if (tab.rect.Contains(e.Location))
                {
                    if (tab.sheet != ActiveSheet) SelectSheet(tab.sheet);
                    return;
                }
            var ws = ActiveWorksheet;
            if (ws == null) return;
            var layout = Layout(ws);
            var shape = ws.Shapes.list.Where(s => s.visible && s.chart == null && s.image == null).Reverse().FirstOrDefault(s => layout.ShapeRect(ws, s).Contains(e.Location));
            if (shape != null) { ClickShape(shape, layout.ShapeRect(ws, shape), e.Location); return; }
            var hit = layout.Hit(e.Location);
            if (hit == null) return;
            var (r, c) = hit.Value;
            var rect = layout.Cell(r, c).Value;
            if (r == ws.activeRow && c == ws.activeColumn && IsList(ws, r, c) && e.X >= rect.Right - 14) { ShowDropDown(); return; }
            MoveTo(r, c, (ModifierKeys & Keys.Shift) != 0);
            dragging = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var ws = ActiveWorksheet;
            if (!dragging || e.Button != MouseButtons.Left || ws == null) return;
            if (Layout(ws).Hit(e.Location) is var (r, c) && !ws.selection[0].Equals(new Area(ws.activeRow, ws.activeColumn, r, c)))
            {
                ws.selection = new[] { new Area(ws.activeRow, ws.activeColumn, r, c) };
                RangeSelectionChanged?.Invoke(this, new RangeSelectionChangedEventArgs(RangeSelection));
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e) { dragging = false; base.OnMouseUp(e); }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (ActiveWorksheet is IWorksheet ws && Layout(ws).Hit(e.Location) != null) StartEdit(CellBeginEditReason.Clicked, "");
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (ActiveWorksheet is IWorksheet ws) ScrollTo(Math.Max(0, ws.WindowInfo.ScrollRow - Math.Sign(e.Delta) * 3), null);
        }

        /// <summary>A click on a button, check box or list box shape; a list box first takes the clicked item.</summary>
        void ClickShape(IShape shape, RectangleF rect, Point at)
        {
            object control = null;
            if (shape.IsListBox)
            {
                using (var g = CreateGraphics())
                using (var font = Painter.FontOf(shape.font, ActiveWorksheet.WindowInfo.Zoom / 100f))
                {
                    int index = (int)((at.Y - rect.Top - 1) / font.GetHeight(g));
                    if (index >= 0 && index < shape.items.Count) shape.listIndex = index;
                }
                var list = new ListBox();
                list.Items.AddRange(shape.items.Cast<object>().ToArray());
                list.SelectedIndex = shape.listIndex;
                control = list;
            }
            Invalidate();
            ShapeAction?.Invoke(this, new ShapeActionEventArgs(shape, control));
        }
    }

    /// <summary>Shows the series of the chart that is selected (or the first) and keeps them; a stand-in for the vendor's explorer.</summary>
    public class ChartExplorer : Form
    {
        /// <summary>
        /// The flags argument is ignored here, unlike SpreadsheetGear, where the flags limit which
        /// categories the explorer offers.
        /// </summary>
        public ChartExplorer(IWorkbookSet workbookSet, ChartExplorerCategoryFlags flags) : base()
        {
            Text = "Chart Explorer";
            var ws = workbookSet.view?.ActiveWorksheet;
            var chart = ws?.WindowInfo.ShapeSelection?.shape.chart ?? (workbookSet.view?.ActiveSheet as IChartSheet)?.Chart;
            var list = new ListBox { Dock = DockStyle.Fill };
            if (chart != null) list.Items.AddRange(chart.SeriesCollection.list.Select(s => (object)s.Name).ToArray());
            Controls.Add(list);
            Controls.Add(new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom });
        }
    }

    /// <summary>Shows the name and text of the selected shape and keeps them; a stand-in for the vendor's explorer.</summary>
    public class ShapeExplorer : Form
    {
        /// <summary>
        /// The flags argument is ignored here, unlike SpreadsheetGear, where the flags limit which
        /// categories the explorer offers.
        /// </summary>
        public ShapeExplorer(IWorkbookSet workbookSet, ShapeExplorerCategoryFlags flags) : base()
        {
            Text = "Shape Explorer";
            var shape = workbookSet.view?.ActiveWorksheet?.WindowInfo.ShapeSelection?.shape;
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = shape == null ? "" : shape.Name + "\r\n" + shape.TextFrame.Characters.Text });
            Controls.Add(new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom });
        }
    }
}
