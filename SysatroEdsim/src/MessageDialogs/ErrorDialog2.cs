/*
 * A modal Windows Forms message box shows a heading, a message and optional detail text, built
 * from plain strings, an Exception or a SqlException whose inner-exception chain is flattened into
 * text. Every constructor runs the same pipeline: InitializeComponent creates the controls,
 * SetupButtons and the focus and accept/cancel methods configure up to three buttons, SetupIcon
 * picks a system icon, SetContent stores the strings, and AdjustLayout sizes the form from what
 * was stored. The heading, message, details and detailsShown fields are shared with the link-label
 * handlers, which copy the text to the clipboard, save it to a file, or fold the details into the
 * message box. Clicking a visible button copies its DialogResult to the form and closes it.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using Sysatro.Dialogs;
namespace MessageDialogs
{
    /// <summary>
    /// Apart from the internal constructors, every member is private or an override, so content,
    /// buttons and icon are fixed by the constructor chosen; only the details toggle changes what
    /// is shown afterwards.
    /// </summary>
    internal class ErrorDialog2 : System.Windows.Forms.Form
    {
        #region Data Members
        /// <summary>
        /// True while messageTextBox shows message plus details; AdjustLayout resets it to false,
        /// DetailsLinkLabel_Click flips it, and the details link's hover handlers use it to pick
        /// between image pairs 4/5 and 6/7.
        /// </summary>
        private bool detailsShown;
        /// <summary>
        /// Extra text, usually a flattened stack trace; SetContent turns null into "", and
        /// AdjustLayout hides the details link when this is empty.
        /// </summary>
        private string details;
        /// <summary>
        /// Heading text mirrored into headingLabel; the copy and save handlers prefix it to their
        /// output unless the message already starts with it.
        /// </summary>
        private string heading;
        /// <summary>
        /// Message text mirrored into messageTextBox; DetailsLinkLabel_Click restores the box to
        /// exactly this value when the details are collapsed.
        /// </summary>
        private string message;
        /// <summary>
        /// Set to a new Container in InitializeComponent, which passes it to imageList and toolTip
        /// so Dispose releases both through it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel messagePanel;
        private System.Windows.Forms.TextBox messageTextBox;
        private System.Windows.Forms.Panel buttonPanel;
        private System.Windows.Forms.Button leftButton;
        private System.Windows.Forms.Button middleButton;
        private System.Windows.Forms.Button rightButton;
        private System.Windows.Forms.Panel headerPanel;
        private System.Windows.Forms.PictureBox iconPictureBox;
        private System.Windows.Forms.LinkLabel cornerLinkLabel;
        private System.Windows.Forms.Label headingLabel;
        private System.Windows.Forms.LinkLabel copyLinkLabel;
        /// <summary>
        /// Holds eight images: indices 0/1 are the copy link's hover/rest images, 2/3 the save
        /// link's, 4/5 the collapsed details link's and 6/7 the expanded details link's.
        /// </summary>
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.LinkLabel saveLinkLabel;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.LinkLabel detailsLinkLabel;
        private System.Windows.Forms.ToolTip toolTip;

        #endregion
        private bool GetDetailsShown()
        {
            return detailsShown;
        }
        private void SetDetailsShown(bool value)
        {
            detailsShown = value;
        }
        private string GetDetails()
        {
            return details;
        }
        private void SetDetails(string value)
        {
            details = value;
        }
        private string GetHeading()
        {
            return heading;
        }
        private void SetHeading(string value)
        {
            heading = value;
        }
        private string GetMessage()
        {
            return message;
        }
        private void SetMessage(string value)
        {
            message = value;
        }

        #region Constructors

        /// <summary>
        /// Message-only form: SetContent(message) leaves the heading empty, so AdjustLayout
        /// collapses the header panel and uses the short 470x176 form.
        /// </summary>
        internal ErrorDialog2(string message)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            // Must run before the setup calls below, since each of them dereferences controls
            // created here.
            InitializeComponent();
            SetupButtons(MessageBoxButtons.OK);
            FocusDefaultButton(MessageBoxButtons.OK);
            // Runs after SetupButtons so the AcceptButton it picks is already the visible, enabled
            // button with the right DialogResult.
            SetupAcceptCancelButtons(MessageBoxButtons.OK);
            SetupIcon(ExtendedMessageBoxIcon.None);
            SetContent(message);
            // Called last because it reads iconPictureBox.Image, headingLabel.Text,
            // messageTextBox.Text and the stored details, all set by the calls above.
            AdjustLayout();
        }

        /// <summary>
        /// The parameters come in the order message, heading, but SetContent takes heading first,
        /// so they are swapped at the call below.
        /// </summary>
        internal ErrorDialog2(string message, string heading)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(MessageBoxButtons.OK);
            FocusDefaultButton(MessageBoxButtons.OK);
            SetupAcceptCancelButtons(MessageBoxButtons.OK);
            SetupIcon(ExtendedMessageBoxIcon.None);
            SetContent(heading, message);
            AdjustLayout();
        }

        internal ErrorDialog2(string message, string heading, MessageBoxButtons buttons)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusDefaultButton(buttons);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(ExtendedMessageBoxIcon.None);
            SetContent(heading, message);
            AdjustLayout();
        }

        internal ErrorDialog2(string message, string heading, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusDefaultButton(buttons);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(icon);
            SetContent(heading, message);
            AdjustLayout();
        }

        /// <summary>
        /// Only the overloads taking a MessageBoxDefaultButton use FocusButton; the others always
        /// focus the first visible button through FocusDefaultButton.
        /// </summary>
        internal ErrorDialog2(string message, string heading, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusButton(buttons, defaultButton);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(icon);
            SetContent(heading, message);
            AdjustLayout();
        }

        /// <summary>
        /// Both heading and message are exception.Message; copy and save detect that the message
        /// starts with the heading and write it once. A null exception fails with
        /// NullReferenceException at exception.Message.
        /// </summary>
        internal ErrorDialog2(Exception exception)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(MessageBoxButtons.OK);
            FocusDefaultButton(MessageBoxButtons.OK);
            SetupAcceptCancelButtons(MessageBoxButtons.OK);
            SetupIcon(ExtendedMessageBoxIcon.Hand);
            // The details come from BuildStackTrace: the outer stack trace followed by each inner
            // exception's message and trace.
            SetContent(exception.Message, exception.Message, BuildStackTrace(ref exception));
            AdjustLayout();
        }

        /// <summary>
        /// The exception's message becomes the heading and the caller's message the body text.
        /// </summary>
        internal ErrorDialog2(string message, Exception exception)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(MessageBoxButtons.OK);
            FocusDefaultButton(MessageBoxButtons.OK);
            SetupAcceptCancelButtons(MessageBoxButtons.OK);
            SetupIcon(ExtendedMessageBoxIcon.Hand);
            SetContent(exception.Message, message, BuildStackTrace(ref exception));
            AdjustLayout();
        }

        /// <summary>
        /// Caller supplies heading and body; the exception contributes only the details text.
        /// </summary>
        internal ErrorDialog2(string message, string heading, Exception exception)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(MessageBoxButtons.OK);
            FocusDefaultButton(MessageBoxButtons.OK);
            SetupAcceptCancelButtons(MessageBoxButtons.OK);
            SetupIcon(ExtendedMessageBoxIcon.Hand);
            SetContent(heading, message, BuildStackTrace(ref exception));
            AdjustLayout();
        }

        internal ErrorDialog2(string message, string heading, Exception exception, MessageBoxButtons buttons)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusDefaultButton(buttons);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(ExtendedMessageBoxIcon.Hand);
            SetContent(heading, message, BuildStackTrace(ref exception));
            AdjustLayout();
        }

        internal ErrorDialog2(string message, string heading, Exception exception, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusDefaultButton(buttons);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(icon);
            SetContent(heading, message, BuildStackTrace(ref exception));
            AdjustLayout();
        }

        internal ErrorDialog2(string message, string heading, Exception exception, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusButton(buttons, defaultButton);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(icon);
            SetContent(heading, message, BuildStackTrace(ref exception));
            AdjustLayout();
        }

        /// <summary>
        /// With the two-argument SetContent, the message parameter lands in the heading and the
        /// built trace becomes the body text, while details stay empty, so the details link is
        /// hidden.
        /// </summary>
        internal ErrorDialog2(string message, Exception exception, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusDefaultButton(buttons);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(icon);
            SetContent(message, BuildStackTrace(ref exception));
            AdjustLayout();
        }

        internal ErrorDialog2(string message, Exception exception, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusButton(buttons, defaultButton);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(icon);
            SetContent(message, BuildStackTrace(ref exception));
            AdjustLayout();
        }

        /// <summary>
        /// As with the message-plus-exception overloads, the trace is shown directly as body text
        /// under the exception's message as heading, with no separate details.
        /// </summary>
        internal ErrorDialog2(SqlException exception)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(MessageBoxButtons.OK);
            FocusDefaultButton(MessageBoxButtons.OK);
            SetupAcceptCancelButtons(MessageBoxButtons.OK);
            SetupIcon(ExtendedMessageBoxIcon.Hand);
            SetContent(exception.Message, BuildSqlStackTrace(ref exception));
            AdjustLayout();
        }

        /// <summary>
        /// The SQL error's message becomes the heading, the caller's message the body, and the SQL
        /// trace the collapsible details.
        /// </summary>
        internal ErrorDialog2(string message, SqlException exception)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(MessageBoxButtons.OK);
            FocusDefaultButton(MessageBoxButtons.OK);
            SetupAcceptCancelButtons(MessageBoxButtons.OK);
            SetupIcon(ExtendedMessageBoxIcon.Hand);
            SetContent(exception.Message, message, BuildSqlStackTrace(ref exception));
            AdjustLayout();
        }

        /// <summary>
        /// Caller supplies heading and body; the SqlException contributes only the details text.
        /// </summary>
        internal ErrorDialog2(string message, string heading, SqlException exception)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(MessageBoxButtons.OK);
            FocusDefaultButton(MessageBoxButtons.OK);
            SetupAcceptCancelButtons(MessageBoxButtons.OK);
            SetupIcon(ExtendedMessageBoxIcon.Hand);
            SetContent(heading, message, BuildSqlStackTrace(ref exception));
            AdjustLayout();
        }

        internal ErrorDialog2(string message, string heading, SqlException exception, MessageBoxButtons buttons)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusDefaultButton(buttons);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(ExtendedMessageBoxIcon.Hand);
            SetContent(heading, message, BuildSqlStackTrace(ref exception));
            AdjustLayout();
        }

        internal ErrorDialog2(string message, string heading, SqlException exception, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusDefaultButton(buttons);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(icon);
            SetContent(heading, message, BuildSqlStackTrace(ref exception));
            AdjustLayout();
        }

        internal ErrorDialog2(string message, string heading, SqlException exception, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusButton(buttons, defaultButton);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(icon);
            SetContent(heading, message, BuildSqlStackTrace(ref exception));
            AdjustLayout();
        }

        /// <summary>
        /// Like its Exception counterpart, the message parameter becomes the heading and the SQL
        /// trace the body text, with empty details.
        /// </summary>
        internal ErrorDialog2(string message, SqlException exception, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusDefaultButton(buttons);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(icon);
            SetContent(message, BuildSqlStackTrace(ref exception));
            AdjustLayout();
        }

        internal ErrorDialog2(string message, SqlException exception, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            : base()
        {
            Startup.AppInitializer.SLV0fFIsptsZtjvFft17();
            components = null;

            InitializeComponent();
            SetupButtons(buttons);
            FocusButton(buttons, defaultButton);
            SetupAcceptCancelButtons(buttons);
            SetupIcon(icon);
            SetContent(message, BuildSqlStackTrace(ref exception));
            AdjustLayout();
        }

        #endregion
    
        /// <summary>
        /// Buttons fill from the right: one-button layouts use rightButton, two-button layouts use
        /// middleButton and rightButton, and AbortRetryIgnore and YesNoCancel use all three,
        /// reading left to right.
        /// </summary>
        private void SetupButtons(MessageBoxButtons buttons)
        {
            // When sQfF0mVKXS(16) returns true the method returns early, leaving the texts,
            // visibility and DialogResult values that InitializeComponent set.
            if (Localization.StringLookup.sQfF0mVKXS(16)) return;
            switch (buttons)
            {
                // Abort on the left, Retry in the middle, Ignore on the right; each button's
                // DialogResult is what the click handlers report.
                case MessageBoxButtons.AbortRetryIgnore:
                    rightButton.Text = Localization.StringLookup.iCLF7NRJcZ(1022);
                    rightButton.Enabled = true; rightButton.Visible = true; rightButton.DialogResult = DialogResult.Ignore;
                    middleButton.Text = Localization.StringLookup.iCLF7NRJcZ(1040); middleButton.Enabled = true;
                    middleButton.Visible = true; middleButton.DialogResult = DialogResult.Retry;
                    leftButton.Text = Localization.StringLookup.iCLF7NRJcZ(1056);
                    leftButton.Enabled = true; leftButton.Visible = true; leftButton.DialogResult = DialogResult.Abort;
                    break;
                case MessageBoxButtons.OK:
                    rightButton.Text = Localization.StringLookup.iCLF7NRJcZ(1072); rightButton.Enabled = true;
                    rightButton.Visible = true; rightButton.DialogResult = DialogResult.OK;
                    // Unused buttons are hidden, disabled and given DialogResult.None, so even a
                    // stray click would report None.
                    middleButton.Text = ""; middleButton.Enabled = false; middleButton.Visible = false; middleButton.DialogResult = DialogResult.None;
                    leftButton.Text = ""; leftButton.Enabled = false; leftButton.Visible = false; leftButton.DialogResult = DialogResult.None;
                    break;
                case MessageBoxButtons.OKCancel:
                    rightButton.Text = Localization.StringLookup.iCLF7NRJcZ(1082);
                    rightButton.Enabled = true; rightButton.Visible = true; rightButton.DialogResult = DialogResult.Cancel;
                    middleButton.Text = Localization.StringLookup.iCLF7NRJcZ(1072); middleButton.Enabled = true;
                    middleButton.Visible = true; middleButton.DialogResult = DialogResult.OK;
                    leftButton.Text = ""; leftButton.Enabled = false; leftButton.Visible = false; leftButton.DialogResult = DialogResult.None;
                    break;
                case MessageBoxButtons.RetryCancel:
                    rightButton.Text = Localization.StringLookup.iCLF7NRJcZ(1082);
                    rightButton.Enabled = true; rightButton.Visible = true; rightButton.DialogResult = DialogResult.Cancel;
                    middleButton.Text = Localization.StringLookup.iCLF7NRJcZ(1040); middleButton.Enabled = true;
                    middleButton.Visible = true; middleButton.DialogResult = DialogResult.Retry;
                    leftButton.Text = ""; leftButton.Enabled = false; leftButton.Visible = false; leftButton.DialogResult = DialogResult.None;
                    break;
                // Yes sits in the middle and No on the right, leaving the left button hidden.
                case MessageBoxButtons.YesNo:
                    rightButton.Text = Localization.StringLookup.iCLF7NRJcZ(1100); rightButton.Enabled = true; rightButton.Visible = true;
                    rightButton.DialogResult = DialogResult.No;
                    middleButton.Text = Localization.StringLookup.iCLF7NRJcZ(1110); middleButton.Enabled = true; middleButton.Visible = true;
                    middleButton.DialogResult = DialogResult.Yes;
                    leftButton.Text = ""; leftButton.Enabled = false; leftButton.Visible = false; leftButton.DialogResult = DialogResult.None;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    rightButton.Text = Localization.StringLookup.iCLF7NRJcZ(1082);
                    rightButton.Enabled = true; rightButton.Visible = true; rightButton.DialogResult = DialogResult.Cancel;
                    middleButton.Text = Localization.StringLookup.iCLF7NRJcZ(1100); middleButton.Enabled = true; middleButton.Visible = true;
                    middleButton.DialogResult = DialogResult.No;
                    leftButton.Text = Localization.StringLookup.iCLF7NRJcZ(1110);
                    leftButton.Enabled = true; leftButton.Visible = true; leftButton.DialogResult = DialogResult.Yes;
                    break;
                // Any value not listed above falls back to the single OK layout.
                default:
                    rightButton.Text = Localization.StringLookup.iCLF7NRJcZ(1072);
                    rightButton.Enabled = true; rightButton.Visible = true; rightButton.DialogResult = DialogResult.OK;
                    middleButton.Text = ""; middleButton.Enabled = false; middleButton.Visible = false; middleButton.DialogResult = DialogResult.None;
                    leftButton.Text = ""; leftButton.Enabled = false; leftButton.Visible = false; leftButton.DialogResult = DialogResult.None;
                    break;
            }
        }

        /// <summary>
        /// Sets which button Enter (AcceptButton) and Esc (CancelButton) trigger; nothing changes
        /// unless sQfF0mVKXS(20) returns true.
        /// </summary>
        private void SetupAcceptCancelButtons(MessageBoxButtons buttons)
        {
            if (Localization.StringLookup.sQfF0mVKXS(20))
            {
                switch (buttons)
                {
                    // Accept is the leftmost visible button in each layout; only OKCancel and
                    // YesNoCancel get a CancelButton, so in the other layouts Esc is not bound to
                    // a button.
                    case MessageBoxButtons.AbortRetryIgnore:
                        AcceptButton = leftButton;
                        CancelButton = null;
                        break;
                    case MessageBoxButtons.OK:
                        AcceptButton = rightButton;
                        CancelButton = null;
                        break;
                    case MessageBoxButtons.OKCancel:
                        AcceptButton = middleButton;
                        CancelButton = rightButton;
                        break;
                    case MessageBoxButtons.RetryCancel:
                        AcceptButton = middleButton;
                        CancelButton = null;
                        break;
                    // Cases absent from this switch leave AcceptButton and CancelButton as they
                    // were.
                    case MessageBoxButtons.YesNo:
                        AcceptButton = middleButton;
                        CancelButton = null;
                        break;
                    case MessageBoxButtons.YesNoCancel:
                        AcceptButton = leftButton;
                        CancelButton = rightButton;
                        break;
                }
            }
        }

        /// <summary>
        /// Focuses the leftmost visible button of the layout, the same button
        /// SetupAcceptCancelButtons makes the AcceptButton.
        /// </summary>
        private void FocusDefaultButton(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    leftButton.Focus();
                    break;
                case MessageBoxButtons.OK:
                    rightButton.Focus();
                    break;
                case MessageBoxButtons.OKCancel:
                    middleButton.Focus();
                    break;
                case MessageBoxButtons.RetryCancel:
                    middleButton.Focus();
                    break;
                case MessageBoxButtons.YesNo:
                    middleButton.Focus();
                    break;
                case MessageBoxButtons.YesNoCancel:
                    leftButton.Focus();
                    break;
            }
        }

        /// <summary>
        /// Maps Button1/2/3 onto the physical buttons for each layout; returns early when
        /// sQfF0mVKXS(24) returns true, so no button is focused here.
        /// </summary>
        private void FocusButton(MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
        {
            if (Localization.StringLookup.sQfF0mVKXS(24)) return;
            switch (defaultButton)
            {
                // Button1 is the leftmost visible button: left for three-button layouts, middle
                // for two-button ones, right for OK.
                case MessageBoxDefaultButton.Button1:
                    switch (buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            leftButton.Focus();
                            break;
                        case MessageBoxButtons.OK:
                            rightButton.Focus();
                            break;
                        case MessageBoxButtons.OKCancel:
                            middleButton.Focus();
                            break;
                        case MessageBoxButtons.RetryCancel:
                            middleButton.Focus();
                            break;
                        case MessageBoxButtons.YesNo:
                            middleButton.Focus();
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            leftButton.Focus();
                            break;
                    }
                    break;
                // Button2 is the second visible button; OK has only one, so it stays on
                // rightButton. Example: YesNo with Button2 focuses rightButton, which returns No.
                case MessageBoxDefaultButton.Button2:
                    switch (buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            middleButton.Focus();
                            break;
                        case MessageBoxButtons.OK:
                            rightButton.Focus();
                            break;
                        case MessageBoxButtons.OKCancel:
                            rightButton.Focus();
                            break;
                        case MessageBoxButtons.RetryCancel:
                            rightButton.Focus();
                            break;
                        case MessageBoxButtons.YesNo:
                            rightButton.Focus();
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            middleButton.Focus();
                            break;
                    }
                    break;
                // Button3 exists only in three-button layouts, where it is rightButton; two-button
                // layouts fall back to the first button (middle) and OK to rightButton.
                case MessageBoxDefaultButton.Button3:
                    switch (buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            rightButton.Focus();
                            break;
                        case MessageBoxButtons.OK:
                            rightButton.Focus();
                            break;
                        case MessageBoxButtons.OKCancel:
                            middleButton.Focus();
                            break;
                        case MessageBoxButtons.RetryCancel:
                            middleButton.Focus();
                            break;
                        case MessageBoxButtons.YesNo:
                            middleButton.Focus();
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            rightButton.Focus();
                            break;
                    }
                    // A defaultButton outside Button1 to Button3 matches no case and focuses
                    // nothing.
                    break;
            }
        }

        /// <summary>
        /// Turns the icon choice into a bitmap from SystemIcons; returns early when sQfF0mVKXS(28)
        /// returns true, leaving the picture box as designed.
        /// </summary>
        private void SetupIcon(ExtendedMessageBoxIcon icon)
        {
            if (Localization.StringLookup.sQfF0mVKXS(28)) return;
            switch (icon)
            {
                case ExtendedMessageBoxIcon.None:
                    // A null image is the signal AdjustLayout uses to hide the picture box and
                    // widen the heading.
                    iconPictureBox.Image = null;
                    break;
                case ExtendedMessageBoxIcon.Hand:
                    iconPictureBox.Image = SystemIcons.Error.ToBitmap();
                    break;
                case ExtendedMessageBoxIcon.Question:
                    iconPictureBox.Image = SystemIcons.Question.ToBitmap();
                    break;
                case ExtendedMessageBoxIcon.Exclamation:
                    iconPictureBox.Image = SystemIcons.Exclamation.ToBitmap();
                    break;
                case ExtendedMessageBoxIcon.Information:
                    iconPictureBox.Image = SystemIcons.Information.ToBitmap();
                    break;
                case ExtendedMessageBoxIcon.Shield:
                    iconPictureBox.Image = SystemIcons.Shield.ToBitmap();
                    break;
                case ExtendedMessageBoxIcon.Application:
                    iconPictureBox.Image = SystemIcons.Application.ToBitmap();
                    break;
                case ExtendedMessageBoxIcon.WinLogo:
                    iconPictureBox.Image = SystemIcons.WinLogo.ToBitmap();
                    break;
                // Unlisted icon values are treated like None.
                default:
                    iconPictureBox.Image = null;
                    break;
            }
        }

        /// <summary>
        /// No heading: the header panel is collapsed later by AdjustLayout.
        /// </summary>
        private void SetContent(string message)
        {
            SetContent("", message);
        }

        /// <summary>
        /// No details: AdjustLayout hides the details link.
        /// </summary>
        private void SetContent(string heading, string message)
        {
            SetContent(heading, message, "");
        }

        /// <summary>
        /// Normalises each null argument to "" so later Length and StartsWith calls on the stored
        /// fields do not meet null; the work only happens when sQfF0mVKXS(32) returns true.
        /// </summary>
        private void SetContent(string heading, string message, string details)
        {
            if (Localization.StringLookup.sQfF0mVKXS(32))
            {
                if (!(heading == null))
                {
                    SetHeading(heading);
                }
                else
                {
                    SetHeading("");
                }
                if (!(message == null))
                {
                    SetMessage(message);
                }
                else
                {
                    SetMessage("");
                }
                // Labels are filled from the stored fields rather than the parameters, so they
                // show "" where a null was passed.
                headingLabel.Text = GetHeading();
                messageTextBox.Text = GetMessage();
                // Details are only stored, not displayed; DetailsLinkLabel_Click puts them into
                // the message box on demand.
                if (!(details == null))
                {
                    SetDetails(details);
                }
                else
                {
                    SetDetails("");
                }
            }
        }

        /// <summary>
        /// Starts with the outer exception's stack trace (a null trace concatenates as empty) and
        /// then, for each InnerException down the chain, appends a separator, the inner message
        /// wrapped in fixed strings, and the inner stack trace. The outer exception's own message
        /// is not included, as it is already shown as heading or message.
        /// </summary>
        private string BuildStackTrace(ref Exception exception)
        {
            string trace = "";
            trace += exception.StackTrace;
            Exception inner = exception.InnerException;
            // The loop ends at the first null InnerException, so a chain of n inner exceptions
            // adds n sections.
            for (; inner != null; inner = inner.InnerException)
            {
                try
                {
                    trace += Localization.StringLookup.iCLF7NRJcZ(1122);
                    trace += Localization.StringLookup.iCLF7NRJcZ(1184) + inner.Message + Localization.StringLookup.iCLF7NRJcZ(1224);
                    trace += inner.StackTrace;
                }
                catch (Exception)
                {
                    // If building a section throws, the separator is written and the inner
                    // exception's ToString output is used instead.
                    trace += Localization.StringLookup.iCLF7NRJcZ(1122); trace += inner.ToString();
                }
            }
            return trace;
        }

        /// <summary>
        /// Builds a header from the SQL error number, severity class, procedure name with line
        /// number, and message, each framed by fixed strings, then the stack trace, then the same
        /// block for every inner exception.
        /// </summary>
        private string BuildSqlStackTrace(ref SqlException exception)
        {
            string trace = "";
            // The plain assignment here overwrites the empty start value; the later lines extend
            // it with trace = trace + ...
            trace = Localization.StringLookup.iCLF7NRJcZ(1236) + exception.Number.ToString() + Localization.StringLookup.iCLF7NRJcZ(1276);
            trace = trace + Localization.StringLookup.iCLF7NRJcZ(1284) + exception.Class.ToString() +
                Localization.StringLookup.iCLF7NRJcZ(1276);
            trace = trace + Localization.StringLookup.iCLF7NRJcZ(1324) + exception.Procedure +
                Localization.StringLookup.iCLF7NRJcZ(1364) + exception.LineNumber.ToString() +
                Localization.StringLookup.iCLF7NRJcZ(1382);
            trace = trace + Localization.StringLookup.iCLF7NRJcZ(1184) + exception.Message +
                Localization.StringLookup.iCLF7NRJcZ(1224);
            trace += exception.StackTrace;
            // Inner exceptions are assumed to be SqlException; any other type makes the cast
            // throw, and the catch below records the separator and that exception's ToString
            // output instead.
            Exception inner = exception.InnerException;
            for (; inner != null; inner = inner.InnerException)
            {
                try
                {
                    trace += Localization.StringLookup.iCLF7NRJcZ(1122);
                    trace = trace + Localization.StringLookup.iCLF7NRJcZ(1236) + ((SqlException)inner).Number.ToString() +
                        Localization.StringLookup.iCLF7NRJcZ(1276);
                    trace = trace + Localization.StringLookup.iCLF7NRJcZ(1284) + ((SqlException)inner).Class.ToString() +
                        Localization.StringLookup.iCLF7NRJcZ(1276);
                    trace = trace + Localization.StringLookup.iCLF7NRJcZ(1324) + ((SqlException)inner).Procedure +
                        Localization.StringLookup.iCLF7NRJcZ(1364) + ((SqlException)inner).LineNumber.ToString() +
                        Localization.StringLookup.iCLF7NRJcZ(1382);
                    trace = trace + Localization.StringLookup.iCLF7NRJcZ(1184) + ((SqlException)inner).Message +
                        Localization.StringLookup.iCLF7NRJcZ(1224);
                    // Reached only when the cast succeeded, so this section carries the full SQL
                    // header and then the stack trace.
                    trace += inner.StackTrace;
                }
                catch (Exception)
                {
                    // Runs for a non-SqlException inner exception, or any other failure while
                    // building that section; the loop then carries on with the next
                    // InnerException.
                    trace += Localization.StringLookup.iCLF7NRJcZ(1122);
                    trace += inner.ToString();
                }
            }
            return trace;
        }

        /// <summary>
        /// Sizes and places the controls from the stored content, then raises the form; nothing
        /// happens unless sQfF0mVKXS(36) returns true.
        /// </summary>
        private void AdjustLayout()
        {
            if (Localization.StringLookup.sQfF0mVKXS(36))
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                // The dialog always opens collapsed, with only the message visible.
                SetDetailsShown(false);
                // The details link is offered only when there is detail text to show.
                if (GetDetails().Length > 0) { detailsLinkLabel.Enabled = true; detailsLinkLabel.Visible = true; }
                else { detailsLinkLabel.Enabled = false; detailsLinkLabel.Visible = false; }
                // On Windows major version 6 or later, the designer fonts are replaced with named
                // fonts from the lookup at 9 and 12 points.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    Font = new Font(Localization.StringLookup.iCLF7NRJcZ(1392), 9, FontStyle.Regular, GraphicsUnit.Point, 0);
                    messageTextBox.Font = new Font(Localization.StringLookup.iCLF7NRJcZ(1412), 9, FontStyle.Regular, GraphicsUnit.Point, 0);
                    headingLabel.Font = new Font(Localization.StringLookup.iCLF7NRJcZ(1392), 12, FontStyle.Regular, GraphicsUnit.Point, 0);
                    rightButton.Font = new Font(Localization.StringLookup.iCLF7NRJcZ(1392), 9, FontStyle.Regular, GraphicsUnit.Point, 0);
                    middleButton.Font = new Font(Localization.StringLookup.iCLF7NRJcZ(1392), 9, FontStyle.Regular, GraphicsUnit.Point, 0);
                    leftButton.Font = new Font(Localization.StringLookup.iCLF7NRJcZ(1392), 9, FontStyle.Regular, GraphicsUnit.Point, 0);
                    headingLabel.Padding = new Padding(3, 0, 0, 0);
                }
                // Both branches keep the heading's right edge at x=437: 27+410 without an icon,
                // 74+363 with one.
                if (iconPictureBox.Image == null)
                { iconPictureBox.Visible = false; headingLabel.Location = new Point(27, 27); headingLabel.Size = new Size(410, 19); }
                else
                { iconPictureBox.Visible = true; headingLabel.Location = new Point(74, 27); headingLabel.Size = new Size(363, 19); }
                // Without a heading the header panel shrinks to height 0 and the form to 470x176
                // with a 56-pixel message box; with one the form is 470x240.
                if (headingLabel.Text.Length == 0)
                { headerPanel.Size = new Size(headerPanel.Size.Width, 0); Size = new Size(470, 176); messageTextBox.Size = new Size(messageTextBox.Size.Width, 56); messageTextBox.Location = new Point(27, 18); }
                else
                { Size = new Size(470, 240); }
                // Line count comes from newline characters, so a long single line counts as one
                // and is covered by the length checks below.
                int lineCount = CountLines(messageTextBox.Text);
                // More than three lines add 20 pixels per line beyond two: 5 lines with a heading
                // give 240 + (5-2)*20 = 300.
                if (lineCount > 3)
                { Size = new Size(Size.Width, Size.Height + ((lineCount - 2) * 20)); }
                else
                {
                    // Three or fewer lines: text under 52 characters narrows the form to 435; both
                    // length checks can apply, so 400 characters add 60 + 80 = 140 pixels.
                    if (messageTextBox.Text.Length < 52) { Size = new Size(Size.Width - 35, Size.Height); }
                    if (messageTextBox.Text.Length > 260) { Size = new Size(Size.Width, Size.Height + 60); }
                    if (messageTextBox.Text.Length > 380) { Size = new Size(Size.Width, Size.Height + 80); }
                }
                // Sets TopMost and plays the system exclamation sound before bringing the form to
                // the front.
                Refresh(); TopMost = true;
                System.Media.SystemSounds.Exclamation.Play();
                BringToFront(); System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns newline count plus one: "" gives 1, "a\nb" gives 2, and "\r\n" counts once
        /// because only '\n' is searched.
        /// </summary>
        private int CountLines(string text)
        {
            int count = 1;
            int index = 0;
            // Advancing index past each hit keeps IndexOf from finding the same newline again.
            while ((index = text.IndexOf('\n', index)) != -1)
            { count++; index++; }
            return count;
        }

        /// <summary>
        /// Hover image 2, with 3 restored on leave; InitializeComponent sets the save link's
        /// ImageKey to the name of image 3, so the resting image matches.
        /// </summary>
        private void SaveLinkLabel_MouseEnter(object sender, System.EventArgs e)
        {
            saveLinkLabel.ImageIndex = 2;
        }

        private void SaveLinkLabel_MouseLeave(object sender, System.EventArgs e)
        {
            saveLinkLabel.ImageIndex = 3;
        }

        /// <summary>
        /// Writes heading, message and details to the file chosen in saveFileDialog; runs only when
        /// sQfF0mVKXS(40) returns true and the user confirms with OK.
        /// </summary>
        private void SaveLinkLabel_Click(object sender, System.EventArgs e)
        {
            if (Localization.StringLookup.sQfF0mVKXS(40))
            {
                if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                    string text = "";
                    // The heading is written only when non-empty and not already the start of the
                    // message, so a dialog built from one exception (heading equal to message)
                    // writes it once.
                    if (GetHeading().Length > 0)
                    {
                        if (!GetMessage().StartsWith(GetHeading()))
                        { text += GetHeading() + Localization.StringLookup.iCLF7NRJcZ(1224); }
                    }
                    text += GetMessage();
                    // Unlike the copy handler, the separator before details is added whenever the
                    // message is non-empty, even if the details are empty.
                    if (GetMessage().Length > 0)
                    { text += Localization.StringLookup.iCLF7NRJcZ(1224) + GetDetails(); }
                    else
                    { text += GetDetails(); }
                    // The chosen path and assembled text are handed to dfx6uHmZJi, which does the
                    // file write.
                    bmtvVtKuFCTKM71WYM.FileSaver.dfx6uHmZJi(saveFileDialog.FileName, text);
                    System.Windows.Forms.Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Hover image 0, with 1 on leave; the designer's initial ImageKey names image 1.
        /// </summary>
        private void CopyLinkLabel_MouseEnter(object sender, System.EventArgs e)
        {
            copyLinkLabel.ImageIndex = 0;
        }

        private void CopyLinkLabel_MouseLeave(object sender, System.EventArgs e)
        {
            copyLinkLabel.ImageIndex = 1;
        }

        /// <summary>
        /// Puts the same composition as the save handler on the clipboard; returns early when
        /// sQfF0mVKXS(44) returns true.
        /// </summary>
        private void CopyLinkLabel_Click(object sender, System.EventArgs e)
        {
            if (Localization.StringLookup.sQfF0mVKXS(44)) return;
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            string text = "";
            if (GetHeading().Length > 0)
            {
                if (!GetMessage().StartsWith(GetHeading()))
                { text += GetHeading() + Localization.StringLookup.iCLF7NRJcZ(1224); }
            }
            text += GetMessage();
            // Details and their separator are added only when details exist, so a message-only
            // dialog copies just heading and message.
            if (GetDetails().Length > 0)
            {
                if (GetMessage().Length > 0)
                { text += Localization.StringLookup.iCLF7NRJcZ(1224) + GetDetails(); }
                else
                { text += GetDetails(); }
            }
            System.Windows.Forms.Clipboard.SetText(text);
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Uses the expanded pair (6 hover, 7 rest) while details are shown and the collapsed pair
        /// (4 hover, 5 rest) otherwise; the designer's initial ImageKey names image 5.
        /// </summary>
        private void DetailsLinkLabel_MouseEnter(object sender, System.EventArgs e)
        {
            if (GetDetailsShown()) { detailsLinkLabel.ImageIndex = 6; }
            else { detailsLinkLabel.ImageIndex = 4; }
        }

        private void DetailsLinkLabel_MouseLeave(object sender, System.EventArgs e)
        {
            if (GetDetailsShown()) { detailsLinkLabel.ImageIndex = 7; }
            else { detailsLinkLabel.ImageIndex = 5; }
        }

        /// <summary>
        /// Toggles between message-only and message-plus-details views of messageTextBox; runs only
        /// when sQfF0mVKXS(48) returns true.
        /// </summary>
        private void DetailsLinkLabel_Click(object sender, System.EventArgs e)
        {
            if (Localization.StringLookup.sQfF0mVKXS(48))
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                if (GetDetailsShown())
                {
                    // Collapsing restores the plain message with no border or scroll bars and
                    // clears the selection, so no text appears highlighted.
                    messageTextBox.Text = GetMessage(); messageTextBox.BorderStyle = BorderStyle.None;
                    messageTextBox.ScrollBars = ScrollBars.None; messageTextBox.SelectionStart = 0; messageTextBox.SelectionLength = 0;
                    toolTip.SetToolTip(detailsLinkLabel, Localization.StringLookup.iCLF7NRJcZ(1438));
                    // Image 4 is the collapsed hover image, used because the pointer is still over
                    // the link when it is clicked.
                    detailsLinkLabel.ImageIndex = 4; SetDetailsShown(false);
                }
                else
                {
                    // With an empty message the details are shown alone, without a leading
                    // separator.
                    if (GetMessage().Length > 0)
                    { messageTextBox.Text = GetMessage() + Localization.StringLookup.iCLF7NRJcZ(1276) + GetDetails(); }
                    else
                    { messageTextBox.Text = GetDetails(); }
                    // The expanded view gets a sunken border and a vertical scroll bar, since
                    // stack traces are usually longer than the box.
                    messageTextBox.BorderStyle = BorderStyle.Fixed3D; messageTextBox.ScrollBars = ScrollBars.Vertical;
                    messageTextBox.SelectionStart = 0; messageTextBox.SelectionLength = 0;
                    toolTip.SetToolTip(detailsLinkLabel, Localization.StringLookup.iCLF7NRJcZ(1474));
                    // Image 6 is the expanded hover image; detailsShown is updated last so the
                    // MouseLeave handler then picks image 7.
                    detailsLinkLabel.ImageIndex = 6; SetDetailsShown(true);
                }
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// The form's DialogResult becomes the one SetupButtons gave this button, which is what the
        /// caller of ShowDialog receives.
        /// </summary>
        private void RightButton_Click(object sender, System.EventArgs e)
        {
            DialogResult = rightButton.DialogResult;
            Close();
        }

        private void MiddleButton_Click(object sender, System.EventArgs e)
        {
            DialogResult = middleButton.DialogResult;
            Close();
        }

        private void LeftButton_Click(object sender, System.EventArgs e)
        {
            DialogResult = leftButton.DialogResult;
            Close();
        }

        /// <summary>
        /// components is null when InitializeComponent did not run its body, hence the null check
        /// before disposing the container with imageList and toolTip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            { components.Dispose(); }
            base.Dispose(disposing);
        }
    
        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        private void InitializeComponent()
        {
            if (Localization.StringLookup.sQfF0mVKXS(52))
            {
                components = new System.ComponentModel.Container();
                System.ComponentModel.ComponentResourceManager resources = new
                    System.ComponentModel.ComponentResourceManager(typeof(ErrorDialog2));
                this.messagePanel = new System.Windows.Forms.Panel();
                this.messageTextBox = new System.Windows.Forms.TextBox();
                this.buttonPanel = new System.Windows.Forms.Panel();
                this.detailsLinkLabel = new System.Windows.Forms.LinkLabel();
                this.imageList = new System.Windows.Forms.ImageList(this.components);
                this.copyLinkLabel = new System.Windows.Forms.LinkLabel();
                this.saveLinkLabel = new System.Windows.Forms.LinkLabel();
                this.leftButton = new System.Windows.Forms.Button();
                this.middleButton = new System.Windows.Forms.Button();
                this.rightButton = new System.Windows.Forms.Button();
                this.headerPanel = new System.Windows.Forms.Panel();
                this.iconPictureBox = new System.Windows.Forms.PictureBox();
                this.cornerLinkLabel = new System.Windows.Forms.LinkLabel();
                this.headingLabel = new System.Windows.Forms.Label();
                this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                this.toolTip = new System.Windows.Forms.ToolTip(this.components);
                this.messagePanel.SuspendLayout();
                this.buttonPanel.SuspendLayout();
                this.headerPanel.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
                this.SuspendLayout();
                //
                // messagePanel
                //
                this.messagePanel.BackColor = System.Drawing.Color.White;
                this.messagePanel.Controls.Add(this.messageTextBox);
                this.messagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
                this.messagePanel.Location = new System.Drawing.Point(0, 64);
                this.messagePanel.Name = Localization.StringLookup.iCLF7NRJcZ(1510);
                this.messagePanel.Size = new System.Drawing.Size(464, 102);
                this.messagePanel.TabIndex = 7;
                //
                // messageTextBox
                //
                this.messageTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top |
                    System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
                this.messageTextBox.BackColor = System.Drawing.Color.White;
                this.messageTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.messageTextBox.Cursor = System.Windows.Forms.Cursors.Default;
                this.messageTextBox.Font = new System.Drawing.Font(Localization.StringLookup.iCLF7NRJcZ(1528), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                    (byte)(0));
                this.messageTextBox.Location = new System.Drawing.Point(27, 6);
                this.messageTextBox.Margin = new System.Windows.Forms.Padding(18, 3, 18, 3);
                this.messageTextBox.Multiline = true;
                this.messageTextBox.Name = Localization.StringLookup.iCLF7NRJcZ(1544);
                this.messageTextBox.ReadOnly = true;
                this.messageTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
                this.messageTextBox.Size = new System.Drawing.Size(410, 87);
                this.messageTextBox.TabIndex = 0;
                this.messageTextBox.TabStop = false;
                this.messageTextBox.Text = Localization.StringLookup.iCLF7NRJcZ(1568);
                //
                // buttonPanel
                //
                this.buttonPanel.BackColor = System.Drawing.SystemColors.Control;
                this.buttonPanel.Controls.Add(this.detailsLinkLabel);
                this.buttonPanel.Controls.Add(this.copyLinkLabel);
                this.buttonPanel.Controls.Add(this.saveLinkLabel);
                this.buttonPanel.Controls.Add(this.leftButton);
                this.buttonPanel.Controls.Add(this.middleButton);
                this.buttonPanel.Controls.Add(this.rightButton);
                this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
                this.buttonPanel.Location = new System.Drawing.Point(0, 166);
                this.buttonPanel.Name = Localization.StringLookup.iCLF7NRJcZ(1586);
                this.buttonPanel.Size = new System.Drawing.Size(464, 59);
                this.buttonPanel.TabIndex = 6;
                //
                // detailsLinkLabel
                //
                this.detailsLinkLabel.ImageKey =
                Localization.StringLookup.iCLF7NRJcZ(1612);
                this.detailsLinkLabel.ImageList = this.imageList;
                this.detailsLinkLabel.Location = new System.Drawing.Point(77, 18);
                this.detailsLinkLabel.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
                this.detailsLinkLabel.Name = Localization.StringLookup.iCLF7NRJcZ(1654);
                this.detailsLinkLabel.Size = new System.Drawing.Size(16, 23);
                this.detailsLinkLabel.TabIndex = 5;
                this.toolTip.SetToolTip(this.detailsLinkLabel, Localization.StringLookup.iCLF7NRJcZ(1438));
                this.detailsLinkLabel.Click += new System.EventHandler(this.DetailsLinkLabel_Click);
                this.detailsLinkLabel.MouseEnter += new System.EventHandler(this.DetailsLinkLabel_MouseEnter);
                this.detailsLinkLabel.MouseLeave += new System.EventHandler(this.DetailsLinkLabel_MouseLeave);
                //
                // imageList
                //
                this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject(Localization.StringLookup.iCLF7NRJcZ(1672))));
                this.imageList.TransparentColor = System.Drawing.Color.Transparent;
                this.imageList.Images.SetKeyName(0, Localization.StringLookup.iCLF7NRJcZ(1728));
                this.imageList.Images.SetKeyName(1, Localization.StringLookup.iCLF7NRJcZ(1752));
                this.imageList.Images.SetKeyName(2, Localization.StringLookup.iCLF7NRJcZ(1786));
                this.imageList.Images.SetKeyName(3, Localization.StringLookup.iCLF7NRJcZ(1810));
                this.imageList.Images.SetKeyName(4, Localization.StringLookup.iCLF7NRJcZ(1844));
                this.imageList.Images.SetKeyName(5, Localization.StringLookup.iCLF7NRJcZ(1612));
                this.imageList.Images.SetKeyName(6, Localization.StringLookup.iCLF7NRJcZ(1876));
                this.imageList.Images.SetKeyName(7, Localization.StringLookup.iCLF7NRJcZ(1916));
                //
                // copyLinkLabel
                //
                this.copyLinkLabel.ImageKey = Localization.StringLookup.iCLF7NRJcZ(1752);
                this.copyLinkLabel.ImageList = this.imageList;
                this.copyLinkLabel.Location = new System.Drawing.Point(52, 18);
                this.copyLinkLabel.Name = Localization.StringLookup.iCLF7NRJcZ(1966);
                this.copyLinkLabel.Size = new System.Drawing.Size(16, 23);
                this.copyLinkLabel.TabIndex = 4;
                this.toolTip.SetToolTip(this.copyLinkLabel, Localization.StringLookup.iCLF7NRJcZ(1984));
                this.copyLinkLabel.Click += new System.EventHandler(this.CopyLinkLabel_Click);
                this.copyLinkLabel.MouseEnter += new System.EventHandler(this.CopyLinkLabel_MouseEnter);
                this.copyLinkLabel.MouseLeave += new System.EventHandler(this.CopyLinkLabel_MouseLeave);
                //
                // saveLinkLabel
                //
                this.saveLinkLabel.ImageKey = Localization.StringLookup.iCLF7NRJcZ(1810);
                this.saveLinkLabel.ImageList = this.imageList;
                this.saveLinkLabel.Location = new System.Drawing.Point(30, 18);
                this.saveLinkLabel.Margin = new System.Windows.Forms.Padding(21, 0, 3, 0);
                this.saveLinkLabel.Name = Localization.StringLookup.iCLF7NRJcZ(2038);
                this.saveLinkLabel.Size = new System.Drawing.Size(16, 23);
                this.saveLinkLabel.TabIndex = 3;
                this.toolTip.SetToolTip(this.saveLinkLabel, Localization.StringLookup.iCLF7NRJcZ(2056));
                this.saveLinkLabel.Click += new System.EventHandler(this.SaveLinkLabel_Click);
                this.saveLinkLabel.MouseEnter += new System.EventHandler(this.SaveLinkLabel_MouseEnter);
                this.saveLinkLabel.MouseLeave += new System.EventHandler(this.SaveLinkLabel_MouseLeave);
                //
                // leftButton
                //
                this.leftButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top
                    | System.Windows.Forms.AnchorStyles.Right)));
                this.leftButton.Font = new System.Drawing.Font(Localization.StringLookup.iCLF7NRJcZ(1528), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                    (byte)(0));
                this.leftButton.Location = new System.Drawing.Point(200, 18);
                this.leftButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 18);
                this.leftButton.Name = Localization.StringLookup.iCLF7NRJcZ(2100);
                this.leftButton.Size = new System.Drawing.Size(75, 23);
                this.leftButton.TabIndex = 2;
                this.leftButton.Text = Localization.StringLookup.iCLF7NRJcZ(2120);
                this.leftButton.UseVisualStyleBackColor = true;
                this.leftButton.Click += new System.EventHandler(this.LeftButton_Click);
                //
                // middleButton
                //
                this.middleButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top
                    | System.Windows.Forms.AnchorStyles.Right)));
                this.middleButton.Font = new System.Drawing.Font(Localization.StringLookup.iCLF7NRJcZ(1528), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                    (byte)(0));
                this.middleButton.Location = new System.Drawing.Point(281, 18);
                this.middleButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 18);
                this.middleButton.Name = Localization.StringLookup.iCLF7NRJcZ(2134);
                this.middleButton.Size = new System.Drawing.Size(75, 23);
                this.middleButton.TabIndex = 0;
                this.middleButton.Text = Localization.StringLookup.iCLF7NRJcZ(2150);
                this.middleButton.UseVisualStyleBackColor = true;
                this.middleButton.Click += new System.EventHandler(this.MiddleButton_Click);
                //
                // rightButton
                //
                this.rightButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top
                    | System.Windows.Forms.AnchorStyles.Right)));
                this.rightButton.Font = new System.Drawing.Font(Localization.StringLookup.iCLF7NRJcZ(1528), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                    (byte)(0));
                this.rightButton.Location = new System.Drawing.Point(362, 18);
                this.rightButton.Margin = new System.Windows.Forms.Padding(3, 3, 18, 18);
                this.rightButton.Name = Localization.StringLookup.iCLF7NRJcZ(2160);
                this.rightButton.Size = new System.Drawing.Size(75, 23);
                this.rightButton.TabIndex = 1;
                this.rightButton.Text = Localization.StringLookup.iCLF7NRJcZ(2176);
                this.rightButton.UseVisualStyleBackColor = true;
                this.rightButton.Click += new System.EventHandler(this.RightButton_Click);
                //
                // headerPanel
                //
                this.headerPanel.BackColor = System.Drawing.Color.White;
                this.headerPanel.Controls.Add(this.iconPictureBox);
                this.headerPanel.Controls.Add(this.cornerLinkLabel);
                this.headerPanel.Controls.Add(this.headingLabel);
                this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
                this.headerPanel.Location = new System.Drawing.Point(0, 0);
                this.headerPanel.Name = Localization.StringLookup.iCLF7NRJcZ(2186);
                this.headerPanel.Size = new System.Drawing.Size(464, 64);
                this.headerPanel.TabIndex = 5;
                //
                // iconPictureBox
                //
                this.iconPictureBox.Location = new System.Drawing.Point(27, 18);
                this.iconPictureBox.Margin = new System.Windows.Forms.Padding(18, 18, 3, 3);
                this.iconPictureBox.Name = Localization.StringLookup.iCLF7NRJcZ(2200);
                this.iconPictureBox.Size = new System.Drawing.Size(36, 36);
                this.iconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
                this.iconPictureBox.TabIndex = 6;
                this.iconPictureBox.TabStop = false;
                //
                // cornerLinkLabel
                //
                this.cornerLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top
                    | System.Windows.Forms.AnchorStyles.Right)));
                this.cornerLinkLabel.Enabled = false;
                this.cornerLinkLabel.Location = new System.Drawing.Point(437, 0);
                this.cornerLinkLabel.Name = Localization.StringLookup.iCLF7NRJcZ(2218);
                this.cornerLinkLabel.Size = new System.Drawing.Size(27, 28);
                this.cornerLinkLabel.TabIndex = 2;
                this.cornerLinkLabel.Visible = false;
                //
                // headingLabel
                //
                this.headingLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
                this.headingLabel.AutoEllipsis = true;
                this.headingLabel.Font = new System.Drawing.Font(Localization.StringLookup.iCLF7NRJcZ(1528), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                    (byte)(0));
                this.headingLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
                this.headingLabel.Location = new System.Drawing.Point(74, 18);
                this.headingLabel.Margin = new System.Windows.Forms.Padding(8, 18, 18, 0);
                this.headingLabel.Name = Localization.StringLookup.iCLF7NRJcZ(2236);
                this.headingLabel.Size = new System.Drawing.Size(363, 36);
                this.headingLabel.TabIndex = 0;
                this.headingLabel.Text = Localization.StringLookup.iCLF7NRJcZ(2256);
                this.headingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                //
                // saveFileDialog
                //
                this.saveFileDialog.DefaultExt = Localization.StringLookup.iCLF7NRJcZ(2274);
                this.saveFileDialog.Filter = Localization.StringLookup.iCLF7NRJcZ(2284);
                this.saveFileDialog.SupportMultiDottedExtensions = true;
                this.saveFileDialog.Title = Localization.StringLookup.iCLF7NRJcZ(2382);
                //
                // ErrorDialog2
                //
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(464, 225);
                this.Controls.Add(this.messagePanel);
                this.Controls.Add(this.buttonPanel);
                this.Controls.Add(this.headerPanel);
                this.Font = new System.Drawing.Font(Localization.StringLookup.iCLF7NRJcZ(1528), 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                    (byte)(0));
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.Name = Localization.StringLookup.iCLF7NRJcZ(2410);
                this.ShowIcon = false;
                this.ShowInTaskbar = false;
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                this.messagePanel.ResumeLayout(false);
                this.messagePanel.PerformLayout();
                this.buttonPanel.ResumeLayout(false);
                this.headerPanel.ResumeLayout(false);
                ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
                this.ResumeLayout(false);
            }
        }
    }
}
