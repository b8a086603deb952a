// Stand-in written for this project (Edsim), not the vendor's code. It stands for the editor
// control of ActiproSoftware SyntaxEditor, an outside library that no package registry serves.
// Only what the main window calls: a plain multiline text box showing a Document (text, Modified
// set by user edits, load/save, find/replace all), text inserted at the caret, and the context
// menu inherited from Control. No colouring, no IntelliPrompt, no parsing.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor
{
    /// <summary>Line ends written by <see cref="Document.SaveFile"/>; both give "\r\n".</summary>
    public enum LineTerminator { CarriageReturnNewline, Crlf }

    public enum FindReplaceSearchType { Normal, RegularExpression }

    /// <summary>A language set on a document; kept, not used.</summary>
    public class SyntaxLanguage { }

    /// <summary>The text an editor shows.</summary>
    public class Document
    {
        private string text = "";

        public Document() { FindReplace = new FindReplace(this); }

        /// <summary>Raised when code replaces the text, so that the editor shows it.</summary>
        internal event EventHandler TextReplaced;

        /// <summary>Setting it from code does not set <see cref="Modified"/>.</summary>
        public string Text
        {
            get { return text; }
            set { text = value ?? ""; TextReplaced?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>Set when the user edits the text; cleared by the caller after a save.</summary>
        public bool Modified { get; set; }

        public FindReplace FindReplace { get; }
        public SyntaxLanguage Language { get; set; }
        public object LanguageData { get; set; }

        public void LoadFile(string path)
        {
            Text = File.ReadAllText(path);
            Modified = false;
        }

        public void SaveFile(string path, LineTerminator terminator)
        {
            File.WriteAllText(path, Regex.Replace(text, "\r\n|\r|\n", "\r\n"));
        }

        /// <summary>A user edit in the editor.</summary>
        internal void Edit(string newText)
        {
            text = newText ?? "";
            Modified = true;
        }
    }

    public class FindReplaceOptions
    {
        public string FindText { get; set; } = "";
        public string ReplaceText { get; set; } = "";
        public FindReplaceSearchType SearchType { get; set; }
    }

    public class FindReplaceResultSet { }

    public class FindReplace
    {
        private readonly Document document;

        internal FindReplace(Document document) { this.document = document; }

        /// <summary>Replaces every match in the document. With a regular expression the
        /// replacement text is a regular-expression replacement ("$1", "$$").</summary>
        public FindReplaceResultSet ReplaceAll(FindReplaceOptions options)
        {
            if (string.IsNullOrEmpty(options.FindText)) return new FindReplaceResultSet();
            string find = options.SearchType == FindReplaceSearchType.RegularExpression
                ? options.FindText : Regex.Escape(options.FindText);
            string replace = options.SearchType == FindReplaceSearchType.RegularExpression
                ? options.ReplaceText ?? "" : (options.ReplaceText ?? "").Replace("$", "$$");
            document.Text = Regex.Replace(document.Text, find, replace, RegexOptions.Multiline);
            return new FindReplaceResultSet();
        }
    }

    /// <summary>The editor's view of its text box.</summary>
    public class EditorView
    {
        private readonly TextBox box;

        internal EditorView(TextBox box) { this.box = box; }

        /// <summary>Setting it replaces the selection, or inserts at the caret.</summary>
        public string SelectedText
        {
            get { return box.SelectedText; }
            set { box.SelectedText = value ?? ""; }
        }
    }

    /// <summary>The editor control: a multiline text box over a <see cref="Document"/>.</summary>
    public class SyntaxEditor : Control
    {
        private readonly TextBox box = new TextBox
        {
            Multiline = true, AcceptsReturn = true, AcceptsTab = true, WordWrap = false,
            ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, MaxLength = 0, HideSelection = false
        };
        private Document document;
        private bool showing;

        public SyntaxEditor()
        {
            try { box.Font = new Font(FontFamily.GenericMonospace, 9.75f); } catch (ArgumentException) { }
            box.TextChanged += (s, e) => { if (!showing) document.Edit(box.Text); };
            Controls.Add(box);
            SelectedView = new EditorView(box);
            Document = new Document();
        }

        public Document Document
        {
            get { return document; }
            set
            {
                if (document != null) document.TextReplaced -= ShowDocument;
                document = value ?? new Document();
                document.TextReplaced += ShowDocument;
                ShowDocument(document, EventArgs.Empty);
            }
        }

        public EditorView SelectedView { get; }

        /// <summary>Kept; the text box draws no line numbers.</summary>
        public bool LineNumberMarginVisible { get; set; }

        private void ShowDocument(object sender, EventArgs e)
        {
            showing = true;
            try { box.Text = document.Text; } finally { showing = false; }
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            base.OnContextMenuStripChanged(e);
            box.ContextMenuStrip = ContextMenuStrip;
        }
    }

    /// <summary>The background parser; nothing to start or stop here.</summary>
    public static class SemanticParserService
    {
        public static void Start() { }
        public static void Stop() { }
    }

    public class ContextMenuRequestEventArgs : EventArgs { }

    public class IntelliPromptMemberListItemHashtable : Hashtable { }

    public class IntelliPromptMemberListPreFilterEventArgs : EventArgs
    {
        public IntelliPromptMemberListItemHashtable Items { get; } = new IntelliPromptMemberListItemHashtable();
    }

    public delegate void IntelliPromptMemberListPreFilterEventHandler(object sender, IntelliPromptMemberListPreFilterEventArgs e);
}
