// Stand-in for SpreadsheetGear, written for this project: commands that a command manager runs
// (copy to the clipboard as tab and line separated text, paste of that text, clear).
using System;
using System.Linq;
using System.Windows.Forms;

namespace SpreadsheetGear.Commands
{
    public abstract class Command
    {
        internal abstract void Run();
    }

    /// <summary>Runs commands; the one created last for a workbook set is the one its view uses.</summary>
    public class CommandManager
    {
        public CommandManager(IWorkbookSet workbookSet) { workbookSet.commandManager = this; }
        /// <summary>
        /// This stub runs the command at once and keeps no undo history, unlike SpreadsheetGear's
        /// command manager, which records commands for undo and redo.
        /// </summary>
        public void Execute(Command command) => command.Run();
        public virtual Command CreateCommandPaste(IRange range) => new CommandRange.PasteSpecial(range, PasteType.Formulas, PasteOperation.None, false, false);
    }

    public static class CommandRange
    {
        public class Copy : Command
        {
            readonly IRange range;
            public Copy(IRange range) { this.range = range; }
            internal override void Run()
            {
                var rows = Enumerable.Range(0, range.RowCount).Select(r => string.Join("\t", Enumerable.Range(0, range.ColumnCount).Select(c => range[r, c].Text)));
                Clipboard.SetText(string.Join("\r\n", rows) + "\r\n");
            }
        }

        /// <summary>Clipboard text into the range: entries parsed as typed (formulas too), formats of the target kept.</summary>
        public class PasteSpecial : Command
        {
            readonly IRange range;
            readonly PasteType type;
            readonly bool skipBlanks, transpose;
            /// <summary>
            /// This stub ignores the operation argument; in SpreadsheetGear it combines the pasted
            /// values with the existing ones.
            /// </summary>
            public PasteSpecial(IRange range, PasteType type, PasteOperation operation, bool skipBlanks, bool transpose)
            {
                this.range = range; this.type = type; this.skipBlanks = skipBlanks; this.transpose = transpose;
            }

            internal override void Run()
            {
                string text = Clipboard.ContainsText() ? Clipboard.GetText() : "";
                if (text.EndsWith("\n")) text = text.TrimEnd('\r', '\n');
                var grid = text.Split('\n').Select(l => l.TrimEnd('\r').Split('\t')).ToArray();
                int rows = grid.Length, cols = grid.Max(l => l.Length);
                if (transpose) (rows, cols) = (cols, rows);
                bool single = rows == 1 && cols == 1;
                int height = single ? range.RowCount : rows, width = single ? range.ColumnCount : cols;
                var culture = range.WorkbookSet.Culture;
                for (int r = 0; r < height; r++)
                    for (int c = 0; c < width; c++)
                    {
                        int gr = single ? 0 : transpose ? c : r, gc = single ? 0 : transpose ? r : c;
                        string entry = gc < grid[gr].Length ? grid[gr][gc] : "";
                        if (skipBlanks && entry == "") continue;
                        if (type == PasteType.Formulas) range[r, c].Formula = entry;
                        else range[r, c].Value = entry.StartsWith("=") ? entry : NumberFormats.ParseEntry(entry, culture);
                    }
            }
        }

        public class ClearContents : Command
        {
            readonly IRange range;
            public ClearContents(IRange range) { this.range = range; }
            internal override void Run() => range.ClearContents();
        }
    }
}
