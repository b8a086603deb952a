/*
 * Hosts an on-screen keyboard control in a form and sends each key it reports to the focused
 * control through SendKeys. The keyboard starts hidden at the top, centred horizontally. The form
 * width and keyboard size at construction are kept as the reference for resizing. ShowKeyboard
 * focuses the workbook view, places the keyboard away from the active cell, then shows it.
 */
namespace Sysatro.Edsim
{
    using System;
    using System.Linq;
    using KeyboardClassLibrary;
    using SpreadsheetGear;
    using SpreadsheetGear.Windows.Forms;
    using System.Windows.Forms;

    public class VirtualKeyboard
    {
        private Form form;
        private int winWidth;
        private int keyWidth;
        private int keyHeight;
        private Keyboardcontrol keyboard;

        public VirtualKeyboard(Form form)
        {
            this.form = form;
            this.keyboard = new Keyboardcontrol();
            // VKeyboard
            form.SuspendLayout();
            this.keyboard.KeyboardType = BoW.Full;
            this.keyboard.Name = "keyboard";
            this.keyboard.Size = new System.Drawing.Size(993, 282);
            this.keyboard.Top = 0;
            this.keyboard.Left = form.Width / 2 - keyboard.Width / 2;
            this.keyboard.TabIndex = 1;
            this.keyboard.Visible = false;
            keyboard.UserKeyPressed += new KeyboardDelegate(UserKeyPressed);
            form.ResumeLayout();
            this.form.Controls.Add(this.keyboard);
            keyboard.BringToFront();
            this.winWidth = this.form.Width;
            this.keyWidth = this.keyboard.Width;
            this.keyHeight = this.keyboard.Height;
        }

        void UserKeyPressed(object sender, KeyboardEventArgs e)
        {
            SendKeys.Send(e.KeyboardKeyPressed);
        }

        public void HideKeyboard()
        {
            keyboard.Visible = false;
        }

        public void ShowKeyboard(WorkbookView view, bool select = false)
        {
            view.Focus();
            if (select)
                SendKeys.Send("+{HOME}");
            PositionKeyboard(view);
            keyboard.Visible = true;
        }

        public void PositionKeyboard(WorkbookView view)
        {
            double x = 0;
            double y = 0;
            int vrow = view.ActiveCell.Row;
            int frows = view.ActiveWorksheetWindowInfo.SplitRows;
            int srow = view.ActiveWorksheetWindowInfo.ActivePane.ScrollRow;
            // Rows within the frozen split are located directly. Lower rows are made relative to
            // the visible pane; for example, 2 frozen rows, scroll row 10 and active row 15 give
            // row 7.
            if (vrow <= frows)
            {
                view.RangeToLocation(vrow, 0, out x, out y);
            }
            else
            {
                view.RangeToLocation(Math.Max(vrow - srow + frows, 0), 0, out x, out y);
            }
            // The keyboard moves to the bottom only when it sits at the top and the cell lies
            // within its height, and moves back to the top only when it sits at the bottom and the
            // cell lies below that height.
            if (keyboard.Top == 0 && y < keyboard.Height)
            {
                keyboard.Top = form.ClientSize.Height - keyboard.Height;
            }
            else if (keyboard.Top != 0 && y > keyboard.Height)
            {
                keyboard.Top = 0;
            }
        }

        public void ResizeKeyboard()
        {
            // rw compares the current form width with the width at construction, and rh keeps the
            // keyboard's aspect ratio. For example, a form shrunk from 1200 to 900 gives rw 0.75,
            // so the 993-pixel keyboard becomes 744 wide.
            var rw = (double)form.Width / (double)this.winWidth;
            var rh = (double)keyHeight / (double)keyWidth;
            if (rw < 1)
            {
                keyboard.Width = (int)(rw * this.keyWidth);
                keyboard.Height = (int)(rh * keyboard.Width);
            }
            else
            {
                // The keyboard never grows beyond its size at construction.
                keyboard.Width = this.keyWidth;
                keyboard.Height = this.keyHeight;
            }
            // A keyboard placed at the bottom is moved so it stays flush with the new client
            // height.
            if (keyboard.Top > 0)
            {
                keyboard.Top = form.ClientSize.Height - keyboard.Height;
            }
            keyboard.Left = form.Width / 2 - this.keyboard.Width / 2;
        }
    }
}
