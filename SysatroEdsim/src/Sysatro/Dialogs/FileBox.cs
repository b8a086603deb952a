using System;
using System.IO;
using System.Windows.Forms;

namespace Sysatro.Dialogs
{
    /// <summary>
    /// Icons of the message dialog; the first five equal those of MessageBoxIcon.
    /// </summary>
    public enum ExtendedMessageBoxIcon
    {
        None = 0, Hand = 16, Question = 32, Exclamation = 48, Information = 64, Shield = 128, Application = 256, WinLogo = 512
    }

    /// <summary>
    /// File dialogs as the program asks for them: a title or a bare extension, and a filter or a
    /// description of the files.
    /// </summary>
    public static class FileBox
    {
        /// <summary>
        /// file changes only when the user confirms; on cancel it keeps its old value.
        /// CheckFileExists makes the dialog refuse names that do not exist.
        /// </summary>
        public static bool OpenFile(ref string file, string folder, string extOrTitle, string filterOrDescription)
        {
            using (var dialog = new OpenFileDialog())
            {
                Prepare(dialog, file, folder, extOrTitle, filterOrDescription);
                dialog.CheckFileExists = true;
                return Show(dialog, ref file);
            }
        }

        public static bool SaveFile(ref string file, string folder, string ext, string filterOrDescription, bool overwritePrompt = true)
        {
            using (var dialog = new SaveFileDialog())
            {
                Prepare(dialog, file, folder, ext, filterOrDescription);
                dialog.OverwritePrompt = overwritePrompt;
                return Show(dialog, ref file);
            }
        }

        /// <summary>
        /// Offers filter followed by extraFilters; on return filter holds the extension of the chosen
        /// file and ext the description of the chosen filter entry.
        /// </summary>
        public static bool SaveFile(ref string file, string folder, ref string ext, ref string filter, string extraFilters, bool overwritePrompt)
        {
            string filters = string.IsNullOrEmpty(extraFilters) ? filter : filter + "|" + extraFilters;
            using (var dialog = new SaveFileDialog())
            {
                Prepare(dialog, file, folder, ext, filters);
                dialog.OverwritePrompt = overwritePrompt;
                if (!Show(dialog, ref file)) return false;
                string[] parts = dialog.Filter.Split('|');
                // FilterIndex is 1-based and each entry takes two '|' parts, description then
                // pattern. Example: "Text (*.txt)|*.txt|CSV (*.csv)|*.csv" with index 2 gives
                // parts[2], "CSV (*.csv)", cut at '(' to "CSV".
                int entry = 2 * (dialog.FilterIndex - 1);
                ext = entry < parts.Length ? parts[entry].Split('(')[0].Trim() : "";
                // Path.GetExtension keeps the dot, so this is ".csv", or "" for a name without
                // one.
                filter = Path.GetExtension(file).ToLower();
                return true;
            }
        }

        static void Prepare(FileDialog dialog, string file, string folder, string extOrTitle, string filterOrDescription)
        {
            // A leading dot is dropped. 1 to 4 characters without a space count as an extension,
            // anything else as a title: ".txt" becomes DefaultExt "txt", "Open model" becomes the
            // title.
            string ext = (extOrTitle ?? "").TrimStart('.');
            bool bareExt = ext.Length > 0 && ext.Length <= 4 && !ext.Contains(" ");
            if (bareExt) dialog.DefaultExt = ext;
            else if (!string.IsNullOrEmpty(extOrTitle)) dialog.Title = extOrTitle;
            string filter = filterOrDescription ?? "";
            // A string without '|' is a description: "Text" with ext "txt" gives "Text
            // (*.txt)|*.txt|All files|*.*".
            if (!filter.Contains("|"))
                filter = bareExt ? string.Format("{0} (*.{1})|*.{1}|All files|*.*", filter, ext) : "All files|*.*";
            // The Filter setter throws ArgumentException on a malformed string, such as an odd
            // number of parts; the dialog then offers all files.
            try { dialog.Filter = filter; }
            catch (ArgumentException) { dialog.Filter = "All files|*.*"; }
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder)) dialog.InitialDirectory = folder;
            if (!string.IsNullOrEmpty(file)) dialog.FileName = Path.GetFileName(file);
        }

        static bool Show(FileDialog dialog, ref string file)
        {
            if (dialog.ShowDialog() != DialogResult.OK) return false;
            file = dialog.FileName;
            return true;
        }
    }

    /// <summary>
    /// A question in the program's message dialog.
    /// </summary>
    public static class MsgBox
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBoxEx.Show(owner, text, caption, buttons);
        }
    }

    /// <summary>
    /// A small modal prompt for one line of text.
    /// </summary>
    public static class InputBox
    {
        public static DialogResult Show(string title, string prompt, ref string value)
        {
            using (var form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false, MaximizeBox = false, ClientSize = new System.Drawing.Size(320, 96) })
            {
                var label = new Label { Text = prompt, Left = 8, Top = 8, Width = 304 };
                var box = new TextBox { Text = value, Left = 8, Top = 32, Width = 304 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 152, Top = 64 };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 236, Top = 64 };
                form.Controls.AddRange(new Control[] { label, box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                DialogResult result = form.ShowDialog();
                // value changes only on OK. Enter and Escape reach OK and Cancel through
                // AcceptButton and CancelButton, and the close box also returns Cancel.
                if (result == DialogResult.OK) value = box.Text;
                return result;
            }
        }
    }
}
