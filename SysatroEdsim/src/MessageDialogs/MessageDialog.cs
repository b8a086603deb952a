/*
 * Builds and lays out an extended message box form with a header label, a read-only body text box,
 * up to three result buttons, and link icons that expand a hidden detail text, copy it to the
 * clipboard or save it to a file. Every constructor runs InitializeComponent, then sets button
 * captions and results, focus, accept/cancel keys, the icon and the three texts. It finishes with
 * DisplayMessage, which sizes the form from those texts and the icon. The three texts live in Exc2
 * (header), Det2 (body) and Msg2 (hidden detail), reached through private Get/Set pairs that the
 * link handlers share. Exception and SqlException overloads turn the exception chain into text
 * through GetExceptionText or GetSqlExceptionText, and each button's click handler copies its
 * DialogResult to the form before closing it.
 */
namespace MessageDialogs
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;
	using System.Media;
	using Sysatro.Dialogs;
	
	/// <summary>
	/// This class is generates an extended message box.  In addition to the text of the message displayed, it can optionally display another message.  This other message is intended to be much larger and may, for example, be detailed information on a problem (such as the content of an exception).
	/// </summary>
    internal class MessageDialog : System.Windows.Forms.Form
	{

		/// <summary>
		/// Container that owns imageList1 and tip, both created with it in InitializeComponent, so
		/// Dispose releases them through it.
		/// </summary>
		System.ComponentModel.IContainer components;

		/// <summary>
		/// Leftmost button slot (x=200); only the three-button sets AbortRetryIgnore and
		/// YesNoCancel show it, and it is hidden otherwise.
		/// </summary>
		private System.Windows.Forms.Button button3;
		/// <summary>
		/// True while txtDetail shows the body plus the hidden detail; DisplayMessage resets it to
		/// false, lnkDetails_Click flips it, and the clipboard hover handlers pick their image
		/// index from it.
		/// </summary>
		private bool ShowDetails;
		/// <summary>
		/// Hidden detail text, such as a stack trace, filled through SetMessage; SetMessageText
		/// stores an empty string instead of null.
		/// </summary>
		private string Msg2;
		/// <summary>
		/// Header text shown in lblMessage, filled through SetExc; an empty value makes
		/// DisplayMessage collapse the header panel to zero height.
		/// </summary>
		private string Exc2;
		/// <summary>
		/// Body text shown in txtDetail while collapsed, filled through SetDetail; DisplayMessage
		/// sizes the form from its line count and length.
		/// </summary>
		private string Det2;
		/// <summary>
		/// Anchored on all four sides inside the Fill-docked pnlDetails, so it stretches when
		/// DisplayMessage changes the form size.
		/// </summary>
		private System.Windows.Forms.TextBox txtDetail;
		private System.Windows.Forms.Panel pnlDetails;
		private System.Windows.Forms.Panel pnlButtons;
		/// <summary>
		/// Middle button slot (x=281); it holds the first choice of each two-button set.
		/// </summary>
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// Rightmost button slot (x=362); it holds the last choice of every set and is the only
		/// button for OK.
		/// </summary>
		private System.Windows.Forms.Button btnIgnore;
		private System.Windows.Forms.Panel pnlHeader;
		private System.Windows.Forms.PictureBox pbxIcon;
		private System.Windows.Forms.LinkLabel linkLabel1;
		/// <summary>
		/// Toggles the text box between the body alone and the body plus hidden detail.
		/// </summary>
		private System.Windows.Forms.LinkLabel lnkDetails;
		private System.Windows.Forms.Label lblMessage;
		/// <summary>
		/// Eight icons keyed in InitializeComponent: 0–1 save, 2–3 details, 4–5 clipboard in the
		/// collapsed view and 6–7 clipboard in the expanded view, each pair as hover then resting
		/// image.
		/// </summary>
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.LinkLabel lnkSaveToFile;
		private System.Windows.Forms.SaveFileDialog dialogSave;
		/// <summary>
		/// Shown and enabled only when the hidden detail is non-empty, as decided in
		/// DisplayMessage.
		/// </summary>
		private System.Windows.Forms.LinkLabel lnkClipboard;
		/// <summary>
		/// Tooltips for the three link icons; lnkDetails_Click rewrites the clipboard tooltip on
		/// each toggle.
		/// </summary>
		private System.Windows.Forms.ToolTip tip;


        #region Getter/Setter Methods
        /// <summary>
        /// These pairs are the only code that touches ShowDetails, Det2, Msg2 and Exc2; they add no
        /// checks, so null handling happens in SetMessageText.
        /// </summary>
        private bool GetShowDetails()
        {
            return this.ShowDetails;
        }

        private void SetShowDetails(bool value)
        {
            this.ShowDetails = value;
        }

        private string GetDetail()
        {
            return this.Det2;
        }

        private void SetDetail(string value)
        {
            this.Det2 = value;
        }

        /// <summary>
        /// The naming crosses over: GetMessage/SetMessage carry the hidden detail (Msg2), while
        /// GetDetail/SetDetail carry the visible body (Det2).
        /// </summary>
        private string GetMessage()
        {
            return this.Msg2;
        }

        private void SetMessage(string value)
        {
            this.Msg2 = value;
        }

        /// <summary>
        /// GetExc/SetExc carry the header text that SetMessageText copies into lblMessage.
        /// </summary>
        private string GetExc()
        {
            return this.Exc2;
        }

        private void SetExc(string value)
        {
            this.Exc2 = value;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Body only: empty header, no hidden detail, a single OK button and no icon.
        /// </summary>
        internal MessageDialog(string message)
		{
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(MessageBoxButtons.OK);
            SetButtonText(MessageBoxButtons.OK);
            SetButtonAcceptCancelButtons(MessageBoxButtons.OK);
            SetMessageBoxIcon(ExtendedMessageBoxIcon.None);
            SetMessageText(message);

            // DisplayMessage must come last, since it reads pbxIcon.Image, lblMessage.Text,
            // txtDetail.Text and the hidden detail set by the calls above.
            DisplayMessage();
		}

		/// <summary>
		/// The message goes to the body and detail becomes the hidden text behind the details link;
		/// the empty header makes DisplayMessage collapse the header panel.
		/// </summary>
		internal MessageDialog(string message, string detail)
		{
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(MessageBoxButtons.OK);
            SetButtonText(MessageBoxButtons.OK);
            SetButtonAcceptCancelButtons(MessageBoxButtons.OK);
            SetMessageBoxIcon(ExtendedMessageBoxIcon.None);
            SetMessageText("", message, detail);

            DisplayMessage();
		}

		/// <summary>
		/// The header/body order is swapped when passed on: extendedMessage fills the header label
		/// and message fills the body.
		/// </summary>
		internal MessageDialog(string message, string extendedMessage, MessageBoxButtons buttons)
		{
			//This is required for Windows Form Designer support
			InitializeComponent();

            SetButtonVisibility(buttons);
            SetButtonText(buttons);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(ExtendedMessageBoxIcon.None);
            SetMessageText(extendedMessage, message);

            DisplayMessage();
		}

        /// <summary>
        /// As the previous constructor, with the chosen icon instead of none.
        /// </summary>
        internal MessageDialog(string message, string extendedMessage, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
		{
			//This is required for Windows Form Designer support
			InitializeComponent();

            SetButtonVisibility(buttons);
            SetButtonText(buttons);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(icon);
            SetMessageText(extendedMessage, message);

            DisplayMessage();
		}

        /// <summary>
        /// SetDefaultButton replaces SetButtonText here; both only move focus, so button captions
        /// still come from SetButtonVisibility.
        /// </summary>
        internal MessageDialog(string message, string extendedMessage, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(buttons);
            SetDefaultButton(buttons, defaultButton);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(icon);
            SetMessageText(extendedMessage, message);

            DisplayMessage();
        }

        /// <summary>
        /// Header and body both get error.Message, and the exception chain text becomes the hidden
        /// detail; the save and copy handlers drop the header because the body starts with it.
        /// </summary>
        internal MessageDialog(Exception error)
		{
			//This is required for Windows Form Designer support
			InitializeComponent();

            SetButtonVisibility(MessageBoxButtons.OK);
            SetButtonText(MessageBoxButtons.OK);
            SetButtonAcceptCancelButtons(MessageBoxButtons.OK);
            SetMessageBoxIcon(ExtendedMessageBoxIcon.Hand);
            SetMessageText(error.Message, error.Message, GetExceptionText(ref error));

            DisplayMessage();
		}

		/// <summary>
		/// The exception's own message fills the header, the caller's message fills the body, and
		/// the chain text is hidden.
		/// </summary>
		internal MessageDialog(string message, Exception detailedError)
		{
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(MessageBoxButtons.OK);
            SetButtonText(MessageBoxButtons.OK);
            SetButtonAcceptCancelButtons(MessageBoxButtons.OK);
            SetMessageBoxIcon(ExtendedMessageBoxIcon.Hand);
            SetMessageText(detailedError.Message, message, GetExceptionText(ref detailedError));

            DisplayMessage();
		}

        /// <summary>
        /// The exception contributes only the hidden detail; header and body come from the caller.
        /// </summary>
        internal MessageDialog(string message, string extendedMessage, Exception detailedError)
		{
			//This is required for Windows Form Designer support
			InitializeComponent();

            SetButtonVisibility(MessageBoxButtons.OK);
            SetButtonText(MessageBoxButtons.OK);
            SetButtonAcceptCancelButtons(MessageBoxButtons.OK);
            SetMessageBoxIcon(ExtendedMessageBoxIcon.Hand);
            SetMessageText(extendedMessage, message, GetExceptionText(ref detailedError));

            DisplayMessage();
		}

        /// <summary>
        /// Caller-chosen buttons with the icon fixed to Hand.
        /// </summary>
        internal MessageDialog(string message, string extendedMessage, Exception detailedError, MessageBoxButtons buttons)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(buttons);
            SetButtonText(buttons);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(ExtendedMessageBoxIcon.Hand);
            SetMessageText(extendedMessage, message, GetExceptionText(ref detailedError));

            DisplayMessage();
        }

        /// <summary>
        /// Caller-chosen buttons and icon; texts are placed as in the constructor above.
        /// </summary>
        internal MessageDialog(string message, string extendedMessage, Exception detailedError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(buttons);
            SetButtonText(buttons);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(icon);
            SetMessageText(extendedMessage, message, GetExceptionText(ref detailedError));

            DisplayMessage();
        }

        /// <summary>
        /// As above, with focus chosen by SetDefaultButton.
        /// </summary>
        internal MessageDialog(string message, string extendedMessage, Exception detailedError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(buttons);
            SetDefaultButton(buttons, defaultButton);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(icon);
            SetMessageText(extendedMessage, message, GetExceptionText(ref detailedError));

            DisplayMessage();
        }

        /// <summary>
        /// This uses the two-argument SetMessageText, so message fills the header, the exception
        /// text fills the body and no hidden detail exists, which leaves the clipboard link hidden.
        /// </summary>
        internal MessageDialog(string message, Exception detailedError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(buttons);
            SetButtonText(buttons);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(icon);
            SetMessageText(message, GetExceptionText(ref detailedError));
            DisplayMessage();
        }

        /// <summary>
        /// Same text placement as the previous constructor, with focus chosen by SetDefaultButton.
        /// </summary>
        internal MessageDialog(string message, Exception detailedError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(buttons);
            SetDefaultButton(buttons, defaultButton);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(icon);
            SetMessageText(message, GetExceptionText(ref detailedError));
            DisplayMessage();
        }

        /// <summary>
        /// The SQL error message fills the header and the formatted SQL text fills the body; there
        /// is no hidden detail.
        /// </summary>
        internal MessageDialog(System.Data.SqlClient.SqlException error)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(MessageBoxButtons.OK);
            SetButtonText(MessageBoxButtons.OK);
            SetButtonAcceptCancelButtons(MessageBoxButtons.OK);
            SetMessageBoxIcon(ExtendedMessageBoxIcon.Hand);
            SetMessageText(error.Message, GetSqlExceptionText(ref error));

            DisplayMessage();
        }

        /// <summary>
        /// The SQL error message fills the header, the caller's message the body, and the formatted
        /// SQL text is hidden.
        /// </summary>
        internal MessageDialog(string message, System.Data.SqlClient.SqlException detailedError)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(MessageBoxButtons.OK);
            SetButtonText(MessageBoxButtons.OK);
            SetButtonAcceptCancelButtons(MessageBoxButtons.OK);
            SetMessageBoxIcon(ExtendedMessageBoxIcon.Hand);
            SetMessageText(detailedError.Message, message, GetSqlExceptionText(ref detailedError));

            DisplayMessage();
        }

        /// <summary>
        /// The SQL text is hidden detail; header and body come from the caller.
        /// </summary>
        internal MessageDialog(string message, string extendedMessage, System.Data.SqlClient.SqlException detailedError)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(MessageBoxButtons.OK);
            SetButtonText(MessageBoxButtons.OK);
            SetButtonAcceptCancelButtons(MessageBoxButtons.OK);
            SetMessageBoxIcon(ExtendedMessageBoxIcon.Hand);
            SetMessageText(extendedMessage, message, GetSqlExceptionText(ref detailedError));

            DisplayMessage();
        }

        /// <summary>
        /// Caller-chosen buttons with the icon fixed to Hand.
        /// </summary>
        internal MessageDialog(string message, string extendedMessage, System.Data.SqlClient.SqlException detailedError, MessageBoxButtons buttons)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(buttons);
            SetButtonText(buttons);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(ExtendedMessageBoxIcon.Hand);
            SetMessageText(extendedMessage, message, GetSqlExceptionText(ref detailedError));

            DisplayMessage();
        }

        /// <summary>
        /// Caller-chosen buttons and icon.
        /// </summary>
        internal MessageDialog(string message, string extendedMessage, System.Data.SqlClient.SqlException detailedError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(buttons);
            SetButtonText(buttons);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(icon);
            SetMessageText(extendedMessage, message, GetSqlExceptionText(ref detailedError));

            DisplayMessage();
        }

        /// <summary>
        /// As above, with focus chosen by SetDefaultButton.
        /// </summary>
        internal MessageDialog(string message, string extendedMessage, System.Data.SqlClient.SqlException detailedError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(buttons);
            SetDefaultButton(buttons, defaultButton);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(icon);
            SetMessageText(extendedMessage, message, GetSqlExceptionText(ref detailedError));

            DisplayMessage();
        }

        /// <summary>
        /// Two-argument SetMessageText: message fills the header, the SQL text fills the body, and
        /// there is no hidden detail.
        /// </summary>
        internal MessageDialog(string message, System.Data.SqlClient.SqlException detailedError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(buttons);
            SetButtonText(buttons);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(icon);
            SetMessageText(message, GetSqlExceptionText(ref detailedError));

            DisplayMessage();
        }

        /// <summary>
        /// As the previous constructor, with focus chosen by SetDefaultButton.
        /// </summary>
        internal MessageDialog(string message, System.Data.SqlClient.SqlException detailedError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            //This is required for Windows Form Designer support
            InitializeComponent();

            SetButtonVisibility(buttons);
            SetDefaultButton(buttons, defaultButton);
            SetButtonAcceptCancelButtons(buttons);
            SetMessageBoxIcon(icon);
            SetMessageText(message, GetSqlExceptionText(ref detailedError));
            DisplayMessage();
        }

        #endregion

        #region Extended Message Box - form functions
        /// <summary>
        /// The last choice of each set goes into btnIgnore because it is the rightmost slot, and
        /// the first goes into button3 or button2. For example, YesNoCancel reads Yes, No, Cancel
        /// from left to right. Unused slots get empty text, are disabled and hidden, and return
        /// DialogResult.None.
        /// </summary>
        private void SetButtonVisibility(MessageBoxButtons buttons)
        {
            /// <summary>
            /// This private sub sets the buttons that are visible
            /// </summary>
            switch (buttons)
            {
                // The captions differ from the enum: Close returns Abort, Try Again returns Retry
                // and Cancel returns Ignore.
                case MessageBoxButtons.AbortRetryIgnore:
                    this.btnIgnore.Text = "&Cancel";
                    this.btnIgnore.Enabled = true;
                    this.btnIgnore.Visible = true;
                    this.btnIgnore.DialogResult = DialogResult.Ignore;
                    this.button2.Text = "&Try Again";
                    this.button2.Enabled = true;
                    this.button2.Visible = true;
                    this.button2.DialogResult = DialogResult.Retry;
                    this.button3.Text = "&Close";
                    this.button3.Enabled = true;
                    this.button3.Visible = true;
                    this.button3.DialogResult = DialogResult.Abort;
                    break;
                case MessageBoxButtons.OK:
                    this.btnIgnore.Text = "&OK";
                    this.btnIgnore.Enabled = true;
                    this.btnIgnore.Visible = true;
                    this.btnIgnore.DialogResult = DialogResult.OK;
                    this.button2.Text = "";
                    this.button2.Enabled = false;
                    this.button2.Visible = false;
                    this.button2.DialogResult = DialogResult.None;
                    this.button3.Text = "";
                    this.button3.Enabled = false;
                    this.button3.Visible = false;
                    this.button3.DialogResult = DialogResult.None;
                    break;
                // Cancel takes the rightmost slot and OK the one to its left, so OK reads first.
                case MessageBoxButtons.OKCancel:
                    //need to invert for some reason to get them to come out right.
                    this.btnIgnore.Text = "&Cancel";
                    this.btnIgnore.Enabled = true;
                    this.btnIgnore.Visible = true;
                    this.btnIgnore.DialogResult = DialogResult.Cancel;
                    this.button2.Text = "&OK";
                    this.button2.Enabled = true;
                    this.button2.Visible = true;
                    this.button2.DialogResult = DialogResult.OK;
                    this.button3.Text = "";
                    this.button3.Enabled = false;
                    this.button3.Visible = false;
                    this.button3.DialogResult = DialogResult.None;
                    break;
                case MessageBoxButtons.RetryCancel:
                    this.btnIgnore.Text = "&Cancel";
                    this.btnIgnore.Enabled = true;
                    this.btnIgnore.Visible = true;
                    this.btnIgnore.DialogResult = DialogResult.Cancel;
                    this.button2.Text = "&Try Again";
                    this.button2.Enabled = true;
                    this.button2.Visible = true;
                    this.button2.DialogResult = DialogResult.Retry;
                    this.button3.Text = "";
                    this.button3.Enabled = false;
                    this.button3.Visible = false;
                    this.button3.DialogResult = DialogResult.None;
                    break;
                case MessageBoxButtons.YesNo:
                    this.btnIgnore.Text = "&No";
                    this.btnIgnore.Enabled = true;
                    this.btnIgnore.Visible = true;
                    this.btnIgnore.DialogResult = DialogResult.No;
                    this.button2.Text = "&Yes";
                    this.button2.Enabled = true;
                    this.button2.Visible = true;
                    this.button2.DialogResult = DialogResult.Yes;
                    this.button3.Text = "";
                    this.button3.Enabled = false;
                    this.button3.Visible = false;
                    this.button3.DialogResult = DialogResult.None;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.btnIgnore.Text = "&Cancel";
                    this.btnIgnore.Enabled = true;
                    this.btnIgnore.Visible = true;
                    this.btnIgnore.DialogResult = DialogResult.Cancel;
                    this.button2.Text = "&No";
                    this.button2.Enabled = true;
                    this.button2.Visible = true;
                    this.button2.DialogResult = DialogResult.No;
                    this.button3.Text = "&Yes";
                    this.button3.Enabled = true;
                    this.button3.Visible = true;
                    this.button3.DialogResult = DialogResult.Yes;
                    break;
                // Any value outside the six named sets falls back to a single OK button.
                default:
                    this.btnIgnore.Text = "&OK";
                    this.btnIgnore.Enabled = true;
                    this.btnIgnore.Visible = true;
                    this.btnIgnore.DialogResult = DialogResult.OK;
                    this.button2.Text = "";
                    this.button2.Enabled = false;
                    this.button2.Visible = false;
                    this.button2.DialogResult = DialogResult.None;
                    this.button3.Text = "";
                    this.button3.Enabled = false;
                    this.button3.Visible = false;
                    this.button3.DialogResult = DialogResult.None;
                    break;
            }
        }

        /// <summary>
        /// Enter activates AcceptButton, which for each listed set is the leftmost visible button.
        /// Escape is mapped only for OKCancel and YesNoCancel, both to Cancel in btnIgnore. A value
        /// matching no case leaves both properties as they were.
        /// </summary>
        private void SetButtonAcceptCancelButtons(MessageBoxButtons buttons)
        {
            /// <summary>
            /// This private sub sets the buttons that are the accept and cancel keys
            /// </summary>
            switch (buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    this.AcceptButton = this.button3;
                    this.CancelButton = null;
                    break;
                case MessageBoxButtons.OK:
                    this.AcceptButton = this.btnIgnore;
                    this.CancelButton = null;
                    break;
                case MessageBoxButtons.OKCancel:
                    this.AcceptButton = this.button2;
                    this.CancelButton = this.btnIgnore;
                    break;
                case MessageBoxButtons.RetryCancel:
                    this.AcceptButton = this.button2;
                    this.CancelButton = null;
                    break;
                case MessageBoxButtons.YesNo:
                    this.AcceptButton = this.button2;
                    this.CancelButton = null;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.AcceptButton = this.button3;
                    this.CancelButton = this.btnIgnore;
                    break;
            }
        }

        /// <summary>
        /// This only focuses the leftmost visible button of the set, the same choice as
        /// SetDefaultButton with Button1; captions are set in SetButtonVisibility, and an unlisted
        /// set focuses nothing.
        /// </summary>
        private void SetButtonText(MessageBoxButtons buttons)
        {
            /// <summary>
            /// This private sub sets the focus on the first button of the buttons shown
            /// </summary>
            switch (buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    this.button3.Focus();
                    break;
                case MessageBoxButtons.OK:
                    this.btnIgnore.Focus();
                    break;
                case MessageBoxButtons.OKCancel:
                    this.button2.Focus();
                    break;
                case MessageBoxButtons.RetryCancel:
                    this.button2.Focus();
                    break;
                case MessageBoxButtons.YesNo:
                    this.button2.Focus();
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.button3.Focus();
                    break;
            }
        }

        /// <summary>
        /// Focuses the button at the requested position, counting visible buttons from the left.
        /// When the position exceeds the button count it falls back: OK always keeps btnIgnore, and
        /// Button3 on a two-button set returns to button2, the first. AcceptButton is not changed
        /// here, and any other default value focuses nothing.
        /// </summary>
        private void SetDefaultButton(MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
        {
            /// <summary>
            /// This private sub sets the default button on when the form is shown
            /// </summary>
            switch (defaultButton)
            {
                case MessageBoxDefaultButton.Button1:
                    switch (buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            this.button3.Focus();
                            break;
                        case MessageBoxButtons.OK:
                            this.btnIgnore.Focus();
                            break;
                        case MessageBoxButtons.OKCancel:
                            this.button2.Focus();
                            break;
                        case MessageBoxButtons.RetryCancel:
                            this.button2.Focus();
                            break;
                        case MessageBoxButtons.YesNo:
                            this.button2.Focus();
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            this.button3.Focus();
                            break;
                    }
                    break;
                // Second from the left is button2 in three-button sets but btnIgnore in two-button
                // sets; for example, OKCancel focuses Cancel.
                case MessageBoxDefaultButton.Button2:
                    switch (buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            this.button2.Focus();
                            break;
                        case MessageBoxButtons.OK:
                            this.btnIgnore.Focus();
                            break;
                        case MessageBoxButtons.OKCancel:
                            this.btnIgnore.Focus();
                            break;
                        case MessageBoxButtons.RetryCancel:
                            this.btnIgnore.Focus();
                            break;
                        case MessageBoxButtons.YesNo:
                            this.btnIgnore.Focus();
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            this.button2.Focus();
                            break;
                    }
                    break;
                // Third from the left is btnIgnore in three-button sets; for example, YesNoCancel
                // focuses Cancel.
                case MessageBoxDefaultButton.Button3:
                    switch (buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            this.btnIgnore.Focus();
                            break;
                        case MessageBoxButtons.OK:
                            this.btnIgnore.Focus();
                            break;
                        case MessageBoxButtons.OKCancel:
                            this.button2.Focus();
                            break;
                        case MessageBoxButtons.RetryCancel:
                            this.button2.Focus();
                            break;
                        case MessageBoxButtons.YesNo:
                            this.button2.Focus();
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            this.btnIgnore.Focus();
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Hand maps to SystemIcons.Error. None and any unlisted value leave no image, which
        /// DisplayMessage reads to hide the picture box and widen the header label, so this must
        /// run before DisplayMessage.
        /// </summary>
        private void SetMessageBoxIcon(ExtendedMessageBoxIcon icon)
        {
            /// <summary>
            /// This private sub sets the icon to the MessageBoxIcon choosen
            /// </summary>
            switch (icon)
            {
                case ExtendedMessageBoxIcon.None:
                    pbxIcon.Image = null;
                    break;
                case ExtendedMessageBoxIcon.Hand:
                    pbxIcon.Image = System.Drawing.SystemIcons.Error.ToBitmap();
                    break;
                case ExtendedMessageBoxIcon.Question:
                    pbxIcon.Image = System.Drawing.SystemIcons.Question.ToBitmap();
                    break;
                case ExtendedMessageBoxIcon.Exclamation:
                    pbxIcon.Image = System.Drawing.SystemIcons.Exclamation.ToBitmap();
                    break;
                case ExtendedMessageBoxIcon.Information:
                    pbxIcon.Image = System.Drawing.SystemIcons.Information.ToBitmap();
                    break;
                case ExtendedMessageBoxIcon.Shield:
                    pbxIcon.Image = System.Drawing.SystemIcons.Shield.ToBitmap();
                    break;
                case ExtendedMessageBoxIcon.Application:
                    pbxIcon.Image = System.Drawing.SystemIcons.Application.ToBitmap();
                    break;
                case ExtendedMessageBoxIcon.WinLogo:
                    pbxIcon.Image = System.Drawing.SystemIcons.WinLogo.ToBitmap();
                    break;
                default:
                    pbxIcon.Image = null;
                    break;
            }
        }

        /// <summary>
        /// Body only, with an empty header and an empty hidden detail.
        /// </summary>
        private void SetMessageText(string message)
        {
            /// <summary>
            /// This private sub sets the message text
            /// </summary>
            SetMessageText("", message);
        }

        /// <summary>
        /// The header comes first, so a call with (message, exceptionText) puts the message in the
        /// header and the exception text in the body; the hidden detail is empty.
        /// </summary>
        private void SetMessageText(string extendedMessage, string message)
        {
            /// <summary>
            /// This private sub sets the message text and the extended messsage text
            /// </summary>
            SetMessageText(extendedMessage, message, "");
        }

        /// <summary>
        /// Null arguments become empty strings, so later Length and StartsWith calls never see
        /// null. The header and body go straight into the label and text box, while the hidden
        /// detail is only stored for lnkDetails_Click and the export handlers.
        /// </summary>
        private void SetMessageText(string extendedMessage, string message, string detail)
        {
            /// <summary>
            /// This private sub sets the message text, the extended messsage text, and the details text
            /// </summary>
            if (extendedMessage != null)
            {
                this.SetExc(extendedMessage);
            }
            else
            {
                this.SetExc("");
            }
            if (message != null)
            {
                this.SetDetail(message);
            }
            else
            {
                this.SetDetail("");
            }

            this.lblMessage.Text = this.GetExc();
            this.txtDetail.Text = this.GetDetail();

            if (detail != null)
            {
                this.SetMessage(detail);
            }
            else
            {
                this.SetMessage("");
            }
        }

        /// <summary>
        /// The outer stack trace comes first, then each inner exception adds a blank line, a marker
        /// line with its message and its stack trace. The outer message is not included, because
        /// the constructors place it in the header or body. A null stack trace adds nothing, since
        /// string concatenation treats null as empty. For example, one inner exception "x" gives
        /// the outer trace, a blank line, "&gt;&gt;&gt;&gt;&gt; Additional Exception: x
        /// &gt;&gt;&gt;&gt;&gt;" and the inner trace.
        /// </summary>
        private string GetExceptionText(ref Exception error)
        {
            /// <summary>
            /// This private function gets the exception information and parses out the inner exceptions.
            /// </summary>
            string exceptiontext = "";
            exceptiontext += error.StackTrace;

            // Walks the InnerException chain outermost first until it reaches null.
            for (Exception e = error.InnerException; e != null; e = e.InnerException)
            {
                try
                {
                    exceptiontext += System.Environment.NewLine + System.Environment.NewLine;
                    exceptiontext = exceptiontext + ">>>>> Additional Exception: " + e.Message + " >>>>>" + System.Environment.NewLine;
                    exceptiontext += e.StackTrace;
                }
                catch (Exception)
                {
                    // If building an entry throws, that level falls back to the inner exception's
                    // ToString after a blank line.
                    exceptiontext += System.Environment.NewLine + System.Environment.NewLine;
                    exceptiontext += e.ToString();
                }
            }

            return exceptiontext;
        }

        /// <summary>
        /// Same layout as GetExceptionText, but each entry begins with number, class, procedure,
        /// line number and message lines before the stack trace, and the outer message is included.
        /// </summary>
        private string GetSqlExceptionText(ref System.Data.SqlClient.SqlException error)
        {
            /// <summary>
            /// This private function gets the sql exception information and parses out the inner exceptions.
            /// </summary>
            string exceptiontext = "";
            exceptiontext = exceptiontext + "Error Number: " + error.Number.ToString() + System.Environment.NewLine;
            exceptiontext = exceptiontext + "Error Class: " + error.Class.ToString() + System.Environment.NewLine;
            exceptiontext = exceptiontext + "Error Procedure: " + error.Procedure + System.Environment.NewLine;
            exceptiontext = exceptiontext + "Error Line Number: " + error.LineNumber.ToString() + System.Environment.NewLine;
            exceptiontext = exceptiontext + "Error Message: " + error.Message + System.Environment.NewLine;
            exceptiontext += error.StackTrace;

            for (Exception e = error.InnerException; e != null; e = e.InnerException)
            {
                try
                {
                    exceptiontext += System.Environment.NewLine + System.Environment.NewLine;
                    // Each inner exception is cast to SqlException, and a different type makes the
                    // cast throw, so the catch appends its ToString instead. The blank-line
                    // separator from the line above is already in the text by then.
                    exceptiontext = exceptiontext + "Error Number: " + ((System.Data.SqlClient.SqlException)e).Number.ToString() + System.Environment.NewLine;
                    exceptiontext = exceptiontext + "Error Class: " + ((System.Data.SqlClient.SqlException)e).Class.ToString() + System.Environment.NewLine;
                    exceptiontext = exceptiontext + "Error Procedure: " + ((System.Data.SqlClient.SqlException)e).Procedure + System.Environment.NewLine;
                    exceptiontext = exceptiontext + "Error Line Number: " + ((System.Data.SqlClient.SqlException)e).LineNumber.ToString() + System.Environment.NewLine;
                    exceptiontext = exceptiontext + "Error Message: " + ((System.Data.SqlClient.SqlException)e).Message + System.Environment.NewLine;
                    exceptiontext += e.StackTrace;
                }
                catch (Exception)
                {
                    exceptiontext += System.Environment.NewLine + System.Environment.NewLine;
                    exceptiontext += e.ToString();
                }
            }

            return exceptiontext;
        }

        /// <summary>
        /// Runs at the end of every constructor, before the form is shown. It sets the clipboard
        /// link, fonts and layout from the texts and icon already stored, then raises the window
        /// and plays a sound. ShowDetails starts false, so the dialog opens collapsed.
        /// </summary>
        private void DisplayMessage()
        {
            /// <summary>
            /// This private sub displays the message
            /// </summary>
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            SetShowDetails(false);
            // The clipboard link appears only when hidden detail exists, which ensures
            // lnkClipboard_Click always has text to copy.
            if (GetMessage().Length > 0)
            {
                lnkClipboard.Enabled = true;
                lnkClipboard.Visible = true;
            }
            else
            {
                lnkClipboard.Enabled = false;
                lnkClipboard.Visible = false;
            }

            // Windows reports major version 6 or higher from Vista on; there the form switches to
            // Segoe UI, with a 12-point header.
            if (System.Environment.OSVersion.Version.Major >= 6)
            {
                //this is to set the appearance of the form to be XP-metro-esque
                this.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
                this.txtDetail.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
                this.lblMessage.Font = new Font("Segoe UI", 12, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
                this.btnIgnore.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
                this.button2.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
                this.button3.Font = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
                this.lblMessage.Padding = new Padding(3, 0, 0, 0);
            }
            //this is to make the message take the full header when there is no image
            if (pbxIcon.Image == null)
            {
                // Without an icon the label starts at x=27, where the icon would sit, and is 410
                // wide. Both layouts end at x=437, matching txtDetail's right edge (27+410).
                pbxIcon.Visible = false;
                lblMessage.Location = new Point(27, 27);
                lblMessage.Size = new Size(410, 19);
            }
            else
            {
                pbxIcon.Visible = true;
                lblMessage.Location = new Point(74, 27);
                lblMessage.Size = new Size(363, 19);
            }
            //this is to set the height of the details window based on if the header is shown
            if (lblMessage.Text.Length == 0)
            {
                // With an empty header, the header panel collapses to zero height, the form starts
                // 176 high instead of 240, and txtDetail moves up to y=18 with height 56.
                pnlHeader.Size = new System.Drawing.Size(pnlHeader.Size.Width, 0);
                Size = new System.Drawing.Size(470, 176);
                txtDetail.Size = new System.Drawing.Size(txtDetail.Size.Width, 56);
                txtDetail.Location = new Point(27, 18);
            }
            else
            {
                Size = new System.Drawing.Size(470, 240);
            }
            //this is to fix the sizing issue in the screen.
            int lines = CountLines(txtDetail.Text);
            if (lines > 3)
            {
                // Once the body has more than three lines, each line beyond two adds 20 pixels;
                // for example, 6 lines under a header give 240 + 4*20 = 320.
                Size = new System.Drawing.Size(Size.Width, Size.Height + ((lines - 2) * 20));
            }
            else
            {
                // For up to three lines, length decides. Under 52 characters the width shrinks by
                // 35 to 435. Over 260 the form grows 60 taller, and over 380 another 80, since the
                // checks are independent. For example, 400 characters on two lines under a header
                // give 240 + 60 + 80 = 380.
                if (txtDetail.Text.Length < 52)
                {
                    Size = new System.Drawing.Size(Size.Width - 35, Size.Height);
                }
                if (txtDetail.Text.Length > 260)
                {
                    Size = new System.Drawing.Size(Size.Width, Size.Height + 60);
                }
                if (txtDetail.Text.Length > 380)
                {
                    Size = new System.Drawing.Size(Size.Width, Size.Height + 80);
                }
            }
            //this is to make sure it displays the correct size on the first load
            this.Refresh();

            //This is required to get the window to pop up correctly (and to play the sound correctly)
            TopMost = true;
            // The sound plays whenever a dialog is constructed, whatever icon was chosen.
            SystemSounds.Exclamation.Play();

            //Show the display
            BringToFront();

            // Restores the cursor set to waiting at the top of this method.
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Counts '\n' characters plus one, so an empty string is one line, a CR-LF pair counts
        /// once, and "a", newline, "b", newline counts three. A null argument would throw, which
        /// SetMessageText prevents for the body.
        /// </summary>
        private int CountLines(string data)
        {
            /// <summary>
            /// This private function returns the number of lines in the message
            /// </summary>
            int lineCount = 1;
            int currentIndex = 0;
            while ((currentIndex = data.IndexOf('\n', currentIndex)) != -1)
            {
                lineCount++;
                // Stepping past the found character keeps IndexOf from returning the same newline
                // again.
                currentIndex++;
            }
            return lineCount;
        }

        /// <summary>
        /// Indices 2 and 3 are the Details.ico and Details2.ico entries of imageList1; the image
        /// follows hover, not the expanded state.
        /// </summary>
        private void lnkDetails_MouseEnter(object sender, System.EventArgs e)
        {
            //load the down arrow to show that the mouse is on the link
            this.lnkDetails.ImageIndex = 2;
        }

        private void lnkDetails_MouseLeave(object sender, System.EventArgs e)
        {
            //remove the down arrow to show that the mouse is off of the link
            this.lnkDetails.ImageIndex = 3;
        }

        /// <summary>
        /// The file holds the header, the body and the hidden detail, in that order.
        /// </summary>
        private void lnkSaveToFile_Click(object sender, System.EventArgs e)
        {
            //show the save dialog
            if (this.dialogSave.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                //set wait cursor
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

                //prepare the text to save to the file
                string textForFile = "";
                // The header is skipped when empty or when the body already starts with it, as
                // with the Exception-only constructor where both hold error.Message; header and
                // body "Disk full" write "Disk full", a blank line, then the trace.
                if (GetExc().Length > 0 && !GetDetail().StartsWith(GetExc()))
                    textForFile += GetExc() + System.Environment.NewLine + System.Environment.NewLine;
                textForFile += GetDetail();
                // The hidden detail is appended in every case, after a blank line when a body
                // exists; an empty detail therefore still leaves that trailing blank line.
                if (GetDetail().Length > 0)
                    textForFile += System.Environment.NewLine + System.Environment.NewLine + GetMessage();
                else
                    textForFile += GetMessage();

                //this saves the file
                FileExport.FileExporter.WriteFile(dialogSave.FileName, textForFile);
                //set normal cursor
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Index 0 is the Save.ico hover image and index 1 the Save2.ico resting image.
        /// </summary>
        private void lnkSaveToFile_MouseEnter(object sender, System.EventArgs e)
        {
            //load the mouse over image
            this.lnkSaveToFile.ImageIndex = 0;
        }

        private void lnkSaveToFile_MouseLeave(object sender, System.EventArgs e)
        {
            //load the mouse off image
            this.lnkSaveToFile.ImageIndex = 1;
        }

        /// <summary>
        /// Clipboard.SetText throws for an empty string, so at least one of the header, body or
        /// detail must be non-empty when this runs.
        /// </summary>
        private void lnkClipboard_Click(object sender, System.EventArgs e)
        {
            //set wait cursor
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            //prepare the text to save to the clipboard
            string textForFile = "";
            // Same header rule as the save handler, so a header repeated at the start of the body
            // is copied once.
            if (GetExc().Length > 0 && !GetDetail().StartsWith(GetExc()))
                textForFile += GetExc() + System.Environment.NewLine + System.Environment.NewLine;
            textForFile += GetDetail();
            // Unlike the file export, the detail and its separator are added only when detail text
            // exists.
            if (GetMessage().Length > 0)
            {
                if (GetDetail().Length > 0)
                    textForFile += System.Environment.NewLine + System.Environment.NewLine + GetMessage();
                else
                    textForFile += GetMessage();
            }

            //place the wilting text on the clipboard
            Clipboard.SetText(textForFile);

            //set normal cursor
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Indices 6 and 7 form the expanded-view pair and 4 and 5 the collapsed pair;
        /// lnkDetails_Click sets index 4 or 6 on each toggle.
        /// </summary>
        private void lnkClipboard_MouseEnter(object sender, System.EventArgs e)
        {
            //load the mouse over image
            if (GetShowDetails())
            {
                this.lnkClipboard.ImageIndex = 6;
            }
            else
                this.lnkClipboard.ImageIndex = 4;
        }

        private void lnkClipboard_MouseLeave(object sender, System.EventArgs e)
        {
            //load the mouse off image
            if (GetShowDetails())
            {
                this.lnkClipboard.ImageIndex = 7;
            }
            else
            {
                this.lnkClipboard.ImageIndex = 5;
            }

        }

        /// <summary>
        /// Toggles between the collapsed view (body only, no border or scroll bars) and the expanded
        /// view (body, a blank line, then the hidden detail). The form size is not recomputed here;
        /// only the vertical scroll bar makes longer text readable.
        /// </summary>
        private void lnkDetails_Click(object sender, System.EventArgs e)
        {
            //this hides and shows the details window
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            // Collapsing restores the body alone with no border or scroll bars.
            if (GetShowDetails())
            {
                txtDetail.Text = this.GetDetail();
                txtDetail.BorderStyle = BorderStyle.None;
                txtDetail.ScrollBars = ScrollBars.None;
                // Resetting the selection after replacing Text leaves the caret at the start with
                // nothing highlighted.
                txtDetail.SelectionStart = 0;
                txtDetail.SelectionLength = 0;
                // The tooltip and clipboard image change with the view, but lnkClipboard_Click
                // copies the same text in both views.
                tip.SetToolTip(lnkClipboard, "Click &to copy details to clipboard.");
                lnkClipboard.ImageIndex = 4;
                this.SetShowDetails(false);
            }
            else
            {
                // Expanding joins the body and hidden detail with a blank line, or shows the
                // detail alone when the body is empty.
                if (this.GetDetail().Length > 0)
                {
                    txtDetail.Text = this.GetDetail() + System.Environment.NewLine + System.Environment.NewLine + this.GetMessage();
                }
                else
                {
                    txtDetail.Text = this.GetMessage();
                }
                txtDetail.BorderStyle = BorderStyle.Fixed3D;
                txtDetail.ScrollBars = ScrollBars.Vertical;
                txtDetail.SelectionStart = 0;
                txtDetail.SelectionLength = 0;
                tip.SetToolTip(lnkClipboard, "Click &to copy everything to clipboard.");
                lnkClipboard.ImageIndex = 6;
                this.SetShowDetails(true);
            }
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Each button handler copies its own DialogResult, assigned per set in
        /// SetButtonVisibility, to the form before closing. Hidden slots carry None but are
        /// disabled and cannot be clicked.
        /// </summary>
        private void btnIgnore_Click(object sender, System.EventArgs e)
        {
            //this makes the button we add dynamically work
            this.DialogResult = this.btnIgnore.DialogResult;
            this.Close();
        }

        private void button2_Click(object sender, System.EventArgs e)
        {
            //this makes the button we add dynamically work
            this.DialogResult = this.button2.DialogResult;
            this.Close();
        }

        private void button3_Click(object sender, System.EventArgs e)
        {
            //this makes the button we add dynamically work
            this.DialogResult = this.button3.DialogResult;
            this.Close();
        }
        #endregion

        #region Override Dispose
        /// <summary>
        /// When called with disposing true, this releases the components container (imageList1 and
        /// tip); base.Dispose then releases the form and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageDialog));
			this.pnlDetails = new System.Windows.Forms.Panel();
			this.txtDetail = new System.Windows.Forms.TextBox();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.lnkClipboard = new System.Windows.Forms.LinkLabel();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.lnkSaveToFile = new System.Windows.Forms.LinkLabel();
			this.lnkDetails = new System.Windows.Forms.LinkLabel();
			this.button3 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.btnIgnore = new System.Windows.Forms.Button();
			this.pnlHeader = new System.Windows.Forms.Panel();
			this.pbxIcon = new System.Windows.Forms.PictureBox();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.lblMessage = new System.Windows.Forms.Label();
			this.dialogSave = new System.Windows.Forms.SaveFileDialog();
			this.tip = new System.Windows.Forms.ToolTip(this.components);
			this.pnlDetails.SuspendLayout();
			this.pnlButtons.SuspendLayout();
			this.pnlHeader.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbxIcon)).BeginInit();
			this.SuspendLayout();
			//
			// pnlDetails
			//
			this.pnlDetails.BackColor = System.Drawing.Color.White;
			this.pnlDetails.Controls.Add(this.txtDetail);
			this.pnlDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlDetails.Location = new System.Drawing.Point(0, 64);
			this.pnlDetails.Name = "pnlDetails";
			this.pnlDetails.Size = new System.Drawing.Size(464, 102);
			this.pnlDetails.TabIndex = 7;
			//
			// txtDetail
			//
			this.txtDetail.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right);
			this.txtDetail.BackColor = System.Drawing.Color.White;
			this.txtDetail.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtDetail.Cursor = System.Windows.Forms.Cursors.Default;
			this.txtDetail.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtDetail.Location = new System.Drawing.Point(27, 6);
			this.txtDetail.Margin = new System.Windows.Forms.Padding(18, 3, 18, 3);
			this.txtDetail.Multiline = true;
			this.txtDetail.Name = "txtDetail";
			this.txtDetail.ReadOnly = true;
			this.txtDetail.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtDetail.Size = new System.Drawing.Size(410, 87);
			this.txtDetail.TabIndex = 0;
			this.txtDetail.TabStop = false;
			this.txtDetail.Text = "Textbox1";
			//
			// pnlButtons
			//
			this.pnlButtons.BackColor = System.Drawing.SystemColors.Control;
			this.pnlButtons.Controls.Add(this.lnkClipboard);
			this.pnlButtons.Controls.Add(this.lnkSaveToFile);
			this.pnlButtons.Controls.Add(this.lnkDetails);
			this.pnlButtons.Controls.Add(this.button3);
			this.pnlButtons.Controls.Add(this.button2);
			this.pnlButtons.Controls.Add(this.btnIgnore);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Location = new System.Drawing.Point(0, 166);
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Size = new System.Drawing.Size(464, 59);
			this.pnlButtons.TabIndex = 6;
			//
			// lnkClipboard
			//
			this.lnkClipboard.ImageKey = "";
			this.lnkClipboard.ImageList = this.imageList1;
			this.lnkClipboard.Location = new System.Drawing.Point(77, 18);
			this.lnkClipboard.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
			this.lnkClipboard.Name = "lnkClipboard";
			this.lnkClipboard.Size = new System.Drawing.Size(16, 23);
			this.lnkClipboard.TabIndex = 5;
			this.tip.SetToolTip(this.lnkClipboard, "Click to save everything to the clipboard");
			this.lnkClipboard.Click += new System.EventHandler(this.lnkClipboard_Click);
			this.lnkClipboard.MouseEnter += new System.EventHandler(this.lnkClipboard_MouseEnter);
			this.lnkClipboard.MouseLeave += new System.EventHandler(this.lnkClipboard_MouseLeave);
			//
			// imageList1
			//
			this.imageList1.ImageStream = (System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream"));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "Save.ico");
			this.imageList1.Images.SetKeyName(1, "Save2.ico");
			this.imageList1.Images.SetKeyName(2, "Details.ico");
			this.imageList1.Images.SetKeyName(3, "Details2.ico");
			this.imageList1.Images.SetKeyName(4, "ClipBoard.ico");
			this.imageList1.Images.SetKeyName(5, "ClipBoard2.ico");
			this.imageList1.Images.SetKeyName(6, "ClipBoard3.ico");
			this.imageList1.Images.SetKeyName(7, "ClipBoard4.ico");
			//
			// lnkSaveToFile
			//
			this.lnkSaveToFile.ImageKey = "Save2.ico";
			this.lnkSaveToFile.ImageList = this.imageList1;
			this.lnkSaveToFile.Location = new System.Drawing.Point(52, 18);
			this.lnkSaveToFile.Name = "lnkSaveToFile";
			this.lnkSaveToFile.Size = new System.Drawing.Size(16, 23);
			this.lnkSaveToFile.TabIndex = 4;
			this.tip.SetToolTip(this.lnkSaveToFile, "Click to save the content to a file!");
			this.lnkSaveToFile.Click += new System.EventHandler(this.lnkSaveToFile_Click);
			this.lnkSaveToFile.MouseEnter += new System.EventHandler(this.lnkSaveToFile_MouseEnter);
			this.lnkSaveToFile.MouseLeave += new System.EventHandler(this.lnkSaveToFile_MouseLeave);
			//
			// lnkDetails
			//
			this.lnkDetails.ImageKey = "Details2.ico";
			this.lnkDetails.ImageList = this.imageList1;
			this.lnkDetails.Location = new System.Drawing.Point(30, 18);
			this.lnkDetails.Margin = new System.Windows.Forms.Padding(21, 0, 3, 0);
			this.lnkDetails.Name = "lnkDetails";
			this.lnkDetails.Size = new System.Drawing.Size(16, 23);
			this.lnkDetails.TabIndex = 3;
			this.tip.SetToolTip(this.lnkDetails, "Click to show details!");
			this.lnkDetails.Click += new System.EventHandler(this.lnkDetails_Click);
			this.lnkDetails.MouseEnter += new System.EventHandler(this.lnkDetails_MouseEnter);
			this.lnkDetails.MouseLeave += new System.EventHandler(this.lnkDetails_MouseLeave);
			//
			// button3
			//
			this.button3.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.button3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button3.Location = new System.Drawing.Point(200, 18);
			this.button3.Margin = new System.Windows.Forms.Padding(3, 3, 3, 18);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(75, 23);
			this.button3.TabIndex = 2;
			this.button3.Text = "Close";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			//
			// button2
			//
			this.button2.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.button2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button2.Location = new System.Drawing.Point(281, 18);
			this.button2.Margin = new System.Windows.Forms.Padding(3, 3, 3, 18);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 0;
			this.button2.Text = "OK";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			//
			// btnIgnore
			//
			this.btnIgnore.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnIgnore.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnIgnore.Location = new System.Drawing.Point(362, 18);
			this.btnIgnore.Margin = new System.Windows.Forms.Padding(3, 3, 18, 18);
			this.btnIgnore.Name = "btnIgnore";
			this.btnIgnore.Size = new System.Drawing.Size(75, 23);
			this.btnIgnore.TabIndex = 1;
			this.btnIgnore.Text = "Ignore";
			this.btnIgnore.UseVisualStyleBackColor = true;
			this.btnIgnore.Click += new System.EventHandler(this.btnIgnore_Click);
			//
			// pnlHeader
			//
			this.pnlHeader.BackColor = System.Drawing.Color.White;
			this.pnlHeader.Controls.Add(this.pbxIcon);
			this.pnlHeader.Controls.Add(this.linkLabel1);
			this.pnlHeader.Controls.Add(this.lblMessage);
			this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlHeader.Location = new System.Drawing.Point(0, 0);
			this.pnlHeader.Name = "pnlHeader";
			this.pnlHeader.Size = new System.Drawing.Size(464, 64);
			this.pnlHeader.TabIndex = 5;
			//
			// pbxIcon
			//
			this.pbxIcon.Location = new System.Drawing.Point(27, 18);
			this.pbxIcon.Margin = new System.Windows.Forms.Padding(18, 18, 3, 3);
			this.pbxIcon.Name = "pbxIcon";
			this.pbxIcon.Size = new System.Drawing.Size(36, 36);
			this.pbxIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbxIcon.TabIndex = 6;
			this.pbxIcon.TabStop = false;
			//
			// linkLabel1
			//
			this.linkLabel1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.linkLabel1.Enabled = false;
			this.linkLabel1.Location = new System.Drawing.Point(437, 0);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(27, 28);
			this.linkLabel1.TabIndex = 2;
			this.linkLabel1.Visible = false;
			//
			// lblMessage
			//
			this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right);
			this.lblMessage.AutoEllipsis = true;
			this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblMessage.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(51)), ((System.Byte)(153)));
			this.lblMessage.Location = new System.Drawing.Point(74, 18);
			this.lblMessage.Margin = new System.Windows.Forms.Padding(8, 18, 18, 0);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(363, 36);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "This is where the message goes";
			this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// dialogSave
			//
			this.dialogSave.DefaultExt = "txt";
			this.dialogSave.Filter = "Text files(*.txt)|*.txt|Log files (*.log, *.txt,*.text,*.debug)|*.log;*.debug;*.t" +
				"xt;*.text|All Files(*.*)|*.*";
			this.dialogSave.SupportMultiDottedExtensions = true;
			this.dialogSave.Title = "Save Text ... Edsim++";
			//
			// MessageDialog
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(464, 225);
			this.Controls.Add(this.pnlDetails);
			this.Controls.Add(this.pnlButtons);
			this.Controls.Add(this.pnlHeader);
			this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExtendedMessageBox";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.pnlDetails.ResumeLayout(false);
			this.pnlDetails.PerformLayout();
			this.pnlButtons.ResumeLayout(false);
			this.pnlHeader.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbxIcon)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
