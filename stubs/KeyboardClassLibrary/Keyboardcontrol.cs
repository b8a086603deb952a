// Stand-in written for this project (Edsim), not the vendor's code. It stands for
// KeyboardClassLibrary, an outside on-screen keyboard control that no package registry serves.
// Only what SysatroEdsimPluLib/src/VirtualKeyboard.cs uses: a grid of buttons that raises
// UserKeyPressed with the key as a SendKeys string ("a", "A", "{BACKSPACE}", "{ENTER}", "+{TAB}").
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace KeyboardClassLibrary
{
    public enum BoW { Full }

    public class KeyboardEventArgs : EventArgs
    {
        public KeyboardEventArgs(string key) { KeyboardKeyPressed = key; }

        /// <summary>The key as a <see cref="SendKeys"/> string.</summary>
        public string KeyboardKeyPressed { get; }
    }

    public delegate void KeyboardDelegate(object sender, KeyboardEventArgs e);

    public class Keyboardcontrol : UserControl
    {
        // A two-character key is "plain shifted"; a longer one is a named key.
        private static readonly string[][] Rows =
        {
            new[] { "`~", "1!", "2@", "3#", "4$", "5%", "6^", "7&", "8*", "9(", "0)", "-_", "=+", "Back" },
            new[] { "Tab", "qQ", "wW", "eE", "rR", "tT", "yY", "uU", "iI", "oO", "pP", "[{", "]}", "\\|" },
            new[] { "Caps", "aA", "sS", "dD", "fF", "gG", "hH", "jJ", "kK", "lL", ";:", "'\"", "Enter" },
            new[] { "Shift", "zZ", "xX", "cC", "vV", "bB", "nN", "mM", ",<", ".>", "/?", "Del" },
            new[] { "Esc", "Home", "End", "Space", "Left", "Up", "Down", "Right" },
        };

        // Widths in key units; every row is 15 units wide.
        private static readonly Dictionary<string, float> Widths = new Dictionary<string, float>
        {
            { "Back", 2f }, { "Tab", 1.5f }, { "\\|", 1.5f }, { "Caps", 1.75f }, { "Enter", 2.25f },
            { "Shift", 2.25f }, { "Del", 2.75f }, { "Space", 8f },
        };

        private static readonly Dictionary<string, string> Named = new Dictionary<string, string>
        {
            { "Back", "{BACKSPACE}" }, { "Tab", "{TAB}" }, { "Enter", "{ENTER}" }, { "Del", "{DEL}" },
            { "Esc", "{ESC}" }, { "Home", "{HOME}" }, { "End", "{END}" }, { "Space", " " },
            { "Left", "{LEFT}" }, { "Up", "{UP}" }, { "Down", "{DOWN}" }, { "Right", "{RIGHT}" },
        };

        private readonly List<KeyButton> keys = new List<KeyButton>();
        private bool shift, caps;

        public Keyboardcontrol()
        {
            SetStyle(ControlStyles.Selectable, false);
            for (int r = 0; r < Rows.Length; r++)
            {
                float x = 0;
                foreach (string key in Rows[r])
                {
                    float w = Widths.TryGetValue(key, out float u) ? u : 1f;
                    KeyButton b = new KeyButton { Key = key, Row = r, X = x, W = w };
                    b.Click += (s, e) => Press(((KeyButton)s).Key);
                    keys.Add(b);
                    Controls.Add(b);
                    x += w;
                }
            }
            Size = new Size(600, 200);
            ShowState();
        }

        /// <summary>Kept; there is one layout.</summary>
        public BoW KeyboardType { get; set; }

        public event KeyboardDelegate UserKeyPressed;

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            float uw = ClientSize.Width / 15f, uh = ClientSize.Height / (float)Rows.Length;
            foreach (KeyButton b in keys)
                b.Bounds = Rectangle.Round(new RectangleF(b.X * uw, b.Row * uh, b.W * uw, uh));
        }

        private void Press(string key)
        {
            if (key == "Shift") { shift = !shift; ShowState(); return; }
            if (key == "Caps") { caps = !caps; ShowState(); return; }
            string send;
            if (key.Length == 2)
            {
                bool upper = char.IsLetter(key[0]) ? shift != caps : shift;
                send = Escape(key[upper ? 1 : 0]);
            }
            else
                send = (shift && key != "Space" ? "+" : "") + Named[key];
            if (shift) { shift = false; ShowState(); }
            UserKeyPressed?.Invoke(this, new KeyboardEventArgs(send));
        }

        // Characters that SendKeys reads as commands are sent in braces.
        private static string Escape(char c)
        {
            return "+^%~(){}[]".IndexOf(c) >= 0 ? "{" + c + "}" : c.ToString();
        }

        private void ShowState()
        {
            foreach (KeyButton b in keys)
            {
                if (b.Key.Length == 2)
                    b.Text = (char.IsLetter(b.Key[0]) ? shift != caps : shift) ? b.Key.Substring(1, 1) : b.Key.Substring(0, 1);
                else
                    b.Text = b.Key;
                bool on = (b.Key == "Shift" && shift) || (b.Key == "Caps" && caps);
                b.BackColor = on ? SystemColors.Highlight : SystemColors.Control;
                b.ForeColor = on ? SystemColors.HighlightText : SystemColors.ControlText;
            }
        }

        // A key never takes the focus, so SendKeys goes to the control that has it.
        private class KeyButton : Button
        {
            public KeyButton() { SetStyle(ControlStyles.Selectable, false); UseMnemonic = false; }
            public string Key;
            public int Row;
            public float X, W;
        }
    }
}
