/*
 * Builds a message dialog with an optional caption header, an optional icon, up to three result
 * buttons and a hidden details text that can be expanded in place. Every constructor runs the same
 * sequence. It creates the controls, sets the button captions and results, then picks the focused,
 * Enter and Escape buttons. It then chooses the icon, stores the texts, and finally sizes and
 * styles the window in PreDisplayConfiguration, which reads the icon and text state the earlier
 * steps left behind. Exception and SQL exception constructors turn the stack trace and
 * inner-exception chain into a report string, used either as the body or as the expandable
 * details. After display, the copy, save and more/less links reuse the stored caption, message and
 * details, and each button click closes the form with that button's result.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Media;
using System.Data.SqlClient;

using Sysatro;
namespace Sysatro.Dialogs
{
   /// <summary>
   /// The form stacks three panels: a white header with icon and title, a white body with the
   /// read-only message box, and a grey footer with the save, copy and more links and the three
   /// buttons.
   /// </summary>
   internal class InternalMessageBoxDialog : System.Windows.Forms.Form
   {

      ///////////////////////////////////////////////////////////////
      /// PRIVATE CONSTANTS
      ///////////////////////////////////////////////////////////////
      #region PRIVATE CONSTANTS


      #endregion PRIVATE CONSTANTS


      ///////////////////////////////////////////////////////////////
      /// PRIVATE MEMBERS
      ///////////////////////////////////////////////////////////////
      #region PRIVATE MEMBERS

      private bool m_IsShowingMoreInformation;

      /// <summary>
      /// Details text revealed by the more link and included in copy and save; ConfigureText stores
      /// an empty string rather than null, so its Length can always be read.
      /// </summary>
      private string m_AdditionalInformation;
      /// <summary>
      /// Caption as supplied, with null stored as empty; an empty caption collapses the header
      /// panel in PreDisplayConfiguration.
      /// </summary>
      private string m_SuppliedCaption;
      /// <summary>
      /// Message body as supplied, with null stored as empty; the more link restores txtMessage to
      /// this text when the details are collapsed again.
      /// </summary>
      private string m_SuppliedMessage;

      private System.Windows.Forms.Panel pnlBody;
      private System.Windows.Forms.TextBox txtMessage;
      private System.Windows.Forms.Panel pnlNavigate;
      /// <summary>
      /// Footer buttons sit left to right as btnThree (x=200), btnTwo (x=281) and btnOne (x=362),
      /// so ConfigureButtons fills them from the right with the cancelling choice on btnOne.
      /// </summary>
      private System.Windows.Forms.Button btnThree;
      private System.Windows.Forms.Button btnTwo;
      private System.Windows.Forms.Button btnOne;
      /// <summary>
      /// Header panel holding the icon and title; PreDisplayConfiguration sets its height to zero
      /// when there is no caption.
      /// </summary>
      private System.Windows.Forms.Panel pnlUI;
      private System.Windows.Forms.PictureBox picIcon;
      /// <summary>
      /// Created hidden and disabled with no click handler, so it takes no part in the dialog.
      /// </summary>
      private System.Windows.Forms.LinkLabel lnkHelp;
      private System.Windows.Forms.Label lblTitle;
      private System.Windows.Forms.LinkLabel lnkCopy;
      /// <summary>
      /// The hover handlers set ImageIndex by number, so they depend on the key order set in
      /// InitializeComponent: copy at 0 and 1, save at 2 and 3, next-page at 4 and 5, previous-page
      /// at 6 and 7, each coloured icon followed by its grey form.
      /// </summary>
      private System.Windows.Forms.ImageList imlActionIcons;
      private System.Windows.Forms.LinkLabel lnkSave;
      private System.Windows.Forms.SaveFileDialog sfdSaveMessage;
      /// <summary>
      /// Toggles between the short message and message plus details; PreDisplayConfiguration shows
      /// it only when AdditionalInformation is non-empty.
      /// </summary>
      private System.Windows.Forms.LinkLabel lnkMore;
      private System.Windows.Forms.ToolTip tipHover;
      private System.ComponentModel.IContainer components = null;
      #endregion PRIVATE MEMBERS



      ///////////////////////////////////////////////////////////////
      /// PROPERTIES
      ///////////////////////////////////////////////////////////////
      #region PROPERTIES


      private bool IsShowingMoreInformation
      {
         get { return m_IsShowingMoreInformation; }
         set { m_IsShowingMoreInformation = value; }
      }

      private string AdditionalInformation
      {
         get { return m_AdditionalInformation; }
         set { m_AdditionalInformation = value; }
      }

      private string SuppliedCaption
      {
         get { return m_SuppliedCaption; }
         set { m_SuppliedCaption = value; }
      }

      private string SuppliedMessage
      {
         get { return m_SuppliedMessage; }
         set { m_SuppliedMessage = value; }
      }


      #endregion PROPERTIES



      ///////////////////////////////////////////////////////////////
      /// CONSTRUCTORS & DESTRUCTORS
      ///////////////////////////////////////////////////////////////
      #region CONSTRUCTORS & DESTRUCTORS


      // Constructors
      internal InternalMessageBoxDialog(String text)
      {
         // InitializeComponent must come first because every Configure call writes to controls it
         // creates. PreDisplayConfiguration must come last because it sizes the window from the
         // icon and texts set before it. With only a text, the caption is empty, so the header is
         // collapsed.
         this.InitializeComponent();
         this.ConfigureButtons(MessageBoxButtons.OK);
         this.ConfigureDefaultButton(MessageBoxButtons.OK);
         this.ConfigureEnterAndEscapeButtons(MessageBoxButtons.OK);
         this.ConfigureIcon(ExtendedMessageBoxIcon.None);
         this.ConfigureText(text);
         this.PreDisplayConfiguration();
      }

      /// <summary>
      /// ConfigureText takes the caption first, the reverse of this constructor's parameter order.
      /// </summary>
      internal InternalMessageBoxDialog(String text, String caption)
      {
         this.InitializeComponent();
         this.ConfigureButtons(MessageBoxButtons.OK);
         this.ConfigureDefaultButton(MessageBoxButtons.OK);
         this.ConfigureEnterAndEscapeButtons(MessageBoxButtons.OK);
         this.ConfigureIcon(ExtendedMessageBoxIcon.None);
         this.ConfigureText(caption, text);
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String text, String caption, MessageBoxButtons buttons)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(ExtendedMessageBoxIcon.None);
         this.ConfigureText(caption, text);
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String text, String caption, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(icon);
         this.ConfigureText(caption, text);
         this.PreDisplayConfiguration();
      }

      /// <summary>
      /// Only the overloads with a defaultButton parameter use the two-argument
      /// ConfigureDefaultButton; all others focus the leftmost visible button.
      /// </summary>
      internal InternalMessageBoxDialog(String text, String caption, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons, defaultButton);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(icon);
         this.ConfigureText(caption, text);
         this.PreDisplayConfiguration();
      }


      // Exception Handling
      internal InternalMessageBoxDialog(System.Exception exception)
      {
         // The exception must not be null, since exception.Message is read before anything else.
         // Both the caption and the body are the exception's message, so the copy and save
         // handlers' StartsWith check drops the repeated caption. The stack trace report becomes
         // the expandable details.
         this.InitializeComponent();
         this.ConfigureButtons(MessageBoxButtons.OK);
         this.ConfigureDefaultButton(MessageBoxButtons.OK);
         this.ConfigureEnterAndEscapeButtons(MessageBoxButtons.OK);
         this.ConfigureIcon(ExtendedMessageBoxIcon.Hand);
         this.ConfigureText(exception.Message, exception.Message, this.ConfigureExceptionMessage(ref exception));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String text, System.Exception exception)
      {
         this.InitializeComponent();
         this.ConfigureButtons(MessageBoxButtons.OK);
         this.ConfigureDefaultButton(MessageBoxButtons.OK);
         this.ConfigureEnterAndEscapeButtons(MessageBoxButtons.OK);
         this.ConfigureIcon(ExtendedMessageBoxIcon.Hand);
         // The caption is the exception's message, the body is the supplied text, and the report
         // goes into the details behind the more link.
         this.ConfigureText(exception.Message, text, this.ConfigureExceptionMessage(ref exception));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String text, String caption, System.Exception exception)
      {
         this.InitializeComponent();
         this.ConfigureButtons(MessageBoxButtons.OK);
         this.ConfigureDefaultButton(MessageBoxButtons.OK);
         this.ConfigureEnterAndEscapeButtons(MessageBoxButtons.OK);
         this.ConfigureIcon(ExtendedMessageBoxIcon.Hand);
         this.ConfigureText(caption, text, this.ConfigureExceptionMessage(ref exception));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String text, String caption, System.Exception exception, MessageBoxButtons buttons)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(ExtendedMessageBoxIcon.Hand);
         this.ConfigureText(caption, text, this.ConfigureExceptionMessage(ref exception));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String text, String caption, System.Exception exception, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(icon);
         this.ConfigureText(caption, text, this.ConfigureExceptionMessage(ref exception));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String text, String caption, System.Exception exception, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons, defaultButton);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(icon);
         this.ConfigureText(caption, text, this.ConfigureExceptionMessage(ref exception));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String caption, System.Exception exception, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(icon);
         // The two-argument ConfigureText makes the report itself the body and leaves the details
         // empty, so the more link stays hidden.
         this.ConfigureText(caption, this.ConfigureExceptionMessage(ref exception));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String caption, System.Exception exception, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons, defaultButton);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(icon);
         this.ConfigureText(caption, this.ConfigureExceptionMessage(ref exception));
         this.PreDisplayConfiguration();
      }


      // SQL Exception Handling
      internal InternalMessageBoxDialog(System.Data.SqlClient.SqlException sqlException)
      {
         this.InitializeComponent();
         this.ConfigureButtons(MessageBoxButtons.OK);
         this.ConfigureDefaultButton(MessageBoxButtons.OK);
         this.ConfigureEnterAndEscapeButtons(MessageBoxButtons.OK);
         this.ConfigureIcon(ExtendedMessageBoxIcon.Hand);
         // The caption is the SQL error message and the formatted SQL report is the body; the
         // details are empty, so nothing is hidden behind the more link.
         this.ConfigureText(sqlException.Message, this.ConfigureSqlExceptionMessage(ref sqlException));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String text, System.Data.SqlClient.SqlException sqlException)
      {
         this.InitializeComponent();
         this.ConfigureButtons(MessageBoxButtons.OK);
         this.ConfigureDefaultButton(MessageBoxButtons.OK);
         this.ConfigureEnterAndEscapeButtons(MessageBoxButtons.OK);
         this.ConfigureIcon(ExtendedMessageBoxIcon.Hand);
         // As in the plain exception version, the SQL message becomes the caption, the text the
         // body, and the SQL report the expandable details.
         this.ConfigureText(sqlException.Message, text, this.ConfigureSqlExceptionMessage(ref sqlException));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String text, String caption, System.Data.SqlClient.SqlException sqlException)
      {
         this.InitializeComponent();
         this.ConfigureButtons(MessageBoxButtons.OK);
         this.ConfigureDefaultButton(MessageBoxButtons.OK);
         this.ConfigureEnterAndEscapeButtons(MessageBoxButtons.OK);
         this.ConfigureIcon(ExtendedMessageBoxIcon.Hand);
         this.ConfigureText(caption, text, this.ConfigureSqlExceptionMessage(ref sqlException));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String text, String caption, System.Data.SqlClient.SqlException sqlException, MessageBoxButtons buttons)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(ExtendedMessageBoxIcon.Hand);
         this.ConfigureText(caption, text, this.ConfigureSqlExceptionMessage(ref sqlException));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String text, String caption, System.Data.SqlClient.SqlException sqlException, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(icon);
         this.ConfigureText(caption, text, this.ConfigureSqlExceptionMessage(ref sqlException));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String text, String caption, System.Data.SqlClient.SqlException sqlException, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons, defaultButton);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(icon);
         this.ConfigureText(caption, text, this.ConfigureSqlExceptionMessage(ref sqlException));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String caption, System.Data.SqlClient.SqlException sqlException, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(icon);
         this.ConfigureText(caption, this.ConfigureSqlExceptionMessage(ref sqlException));
         this.PreDisplayConfiguration();
      }

      internal InternalMessageBoxDialog(String caption, System.Data.SqlClient.SqlException sqlException, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
      {
         this.InitializeComponent();
         this.ConfigureButtons(buttons);
         this.ConfigureDefaultButton(buttons, defaultButton);
         this.ConfigureEnterAndEscapeButtons(buttons);
         this.ConfigureIcon(icon);
         this.ConfigureText(caption, this.ConfigureSqlExceptionMessage(ref sqlException));
         this.PreDisplayConfiguration();
      }


      #endregion CONSTRUCTORS & DESTRUCTORS



      ///////////////////////////////////////////////////////////////
      /// EVENT HANDLERS 
      ///////////////////////////////////////////////////////////////
      #region EVENT HANDLERS


      #endregion EVENT HANDLERS



      ///////////////////////////////////////////////////////////////
      /// PROTECTED METHODS & FUNCTIONS 
      ///////////////////////////////////////////////////////////////
      #region PROTECTED METHODS & FUNCTIONS


      #endregion PROTECTED METHODS & FUNCTIONS



      ///////////////////////////////////////////////////////////////
      /// PUBLIC METHODS & FUNCTIONS 
      ///////////////////////////////////////////////////////////////
      #region PUBLIC METHODS & FUNCTIONS


      #endregion PUBLIC METHODS & FUNCTIONS



      ///////////////////////////////////////////////////////////////
      /// PRIVATE METHODS & FUNCTIONS 
      ///////////////////////////////////////////////////////////////
      #region PRIVATE METHODS & FUNCTIONS

      private void ConfigureButtons(MessageBoxButtons buttons)
      {
         // Fills the buttons from the right, so the captions read in the usual order left to
         // right. For example, YesNoCancel gives Yes, No, Cancel across btnThree, btnTwo and
         // btnOne. Each button's DialogResult is what the click handlers copy to the form before
         // closing.
         switch (buttons)
         {
            case MessageBoxButtons.AbortRetryIgnore:
               btnOne.Text = "&Ignore";
               btnOne.Enabled = true;
               btnOne.Visible = true;
               btnOne.DialogResult = DialogResult.Ignore;

               btnTwo.Text = "&Retry";
               btnTwo.Enabled = true;
               btnTwo.Visible = true;
               btnTwo.DialogResult = DialogResult.Retry;

               btnThree.Text = "&Abort";
               btnThree.Enabled = true;
               btnThree.Visible = true;
               btnThree.DialogResult = DialogResult.Abort;
               break;
            // Unused buttons are hidden, disabled and given DialogResult.None, so only the visible
            // choices can close the form with a result.
            case MessageBoxButtons.OK:
               btnOne.Text = "&OK";
               btnOne.Enabled = true;
               btnOne.Visible = true;
               btnOne.DialogResult = DialogResult.OK;

               btnTwo.Text = "";
               btnTwo.Enabled = false;
               btnTwo.Visible = false;
               btnTwo.DialogResult = DialogResult.None;

               btnThree.Text = "";
               btnThree.Enabled = false;
               btnThree.Visible = false;
               btnThree.DialogResult = DialogResult.None;
               break;
            // OK goes on btnTwo, left of Cancel on btnOne, keeping the cancelling choice rightmost
            // as in every multi-button case.
            case MessageBoxButtons.OKCancel:
               btnOne.Text = "&Cancel";
               btnOne.Enabled = true;
               btnOne.Visible = true;
               btnOne.DialogResult = DialogResult.Cancel;

               btnTwo.Text = "&OK";
               btnTwo.Enabled = true;
               btnTwo.Visible = true;
               btnTwo.DialogResult = DialogResult.OK;

               btnThree.Text = "";
               btnThree.Enabled = false;
               btnThree.Visible = false;
               btnThree.DialogResult = DialogResult.None;
               break;
            case MessageBoxButtons.RetryCancel:
               btnOne.Text = "&Cancel";
               btnOne.Enabled = true;
               btnOne.Visible = true;
               btnOne.DialogResult = DialogResult.Cancel;

               btnTwo.Text = "&Retry";
               btnTwo.Enabled = true;
               btnTwo.Visible = true;
               btnTwo.DialogResult = DialogResult.Retry;

               btnThree.Text = "";
               btnThree.Enabled = false;
               btnThree.Visible = false;
               btnThree.DialogResult = DialogResult.None;
               break;
            case MessageBoxButtons.YesNo:
               btnOne.Text = "&No";
               btnOne.Enabled = true;
               btnOne.Visible = true;
               btnOne.DialogResult = DialogResult.No;

               btnTwo.Text = "&Yes";
               btnTwo.Enabled = true;
               btnTwo.Visible = true;
               btnTwo.DialogResult = DialogResult.Yes;

               btnThree.Text = "";
               btnThree.Enabled = false;
               btnThree.Visible = false;
               btnThree.DialogResult = DialogResult.None;
               break;
            case MessageBoxButtons.YesNoCancel:
               btnOne.Text = "&Cancel";
               btnOne.Enabled = true;
               btnOne.Visible = true;
               btnOne.DialogResult = DialogResult.Cancel;

               btnTwo.Text = "&No";
               btnTwo.Enabled = true;
               btnTwo.Visible = true;
               btnTwo.DialogResult = DialogResult.No;

               btnThree.Text = "&Yes";
               btnThree.Enabled = true;
               btnThree.Visible = true;
               btnThree.DialogResult = DialogResult.Yes;
               break;
            // Any MessageBoxButtons value outside the six handled here is shown as a single OK
            // button.
            default:
               btnOne.Text = "&OK";
               btnOne.Enabled = true;
               btnOne.Visible = true;
               btnOne.DialogResult = DialogResult.OK;

               btnTwo.Text = "";
               btnTwo.Enabled = false;
               btnTwo.Visible = false;
               btnTwo.DialogResult = DialogResult.None;

               btnThree.Text = "";
               btnThree.Enabled = false;
               btnThree.Visible = false;
               btnThree.DialogResult = DialogResult.None;
               break;
         }
      }

      /// <summary>
      /// Enter is mapped to the leftmost visible button, which is the affirmative one. Escape is
      /// mapped only where the set has a Cancel button (OKCancel and YesNoCancel); elsewhere
      /// CancelButton is cleared. Values outside the six cases leave both properties as they were.
      /// </summary>
      private void ConfigureEnterAndEscapeButtons(MessageBoxButtons buttons)
      {
         switch (buttons)
         {
            case MessageBoxButtons.AbortRetryIgnore:
               this.AcceptButton = btnThree;
               this.CancelButton = null;
               break;
            case MessageBoxButtons.OK:
               this.AcceptButton = btnOne;
               this.CancelButton = null;
               break;
            case MessageBoxButtons.OKCancel:
               this.AcceptButton = btnTwo;
               this.CancelButton = btnOne;
               break;
            case MessageBoxButtons.RetryCancel:
               this.AcceptButton = btnTwo;
               this.CancelButton = null;
               break;
            case MessageBoxButtons.YesNo:
               this.AcceptButton = btnTwo;
               this.CancelButton = null;
               break;
            case MessageBoxButtons.YesNoCancel:
               this.AcceptButton = btnThree;
               this.CancelButton = btnOne;
               break;
         }
      }

      /// <summary>
      /// Sets initial focus to the leftmost visible button. This matches the Button1 branch of the
      /// overload below, so both overloads agree when no default is requested.
      /// </summary>
      private void ConfigureDefaultButton(MessageBoxButtons buttons)
      {
         switch (buttons)
         {
            case MessageBoxButtons.AbortRetryIgnore:
               this.ActiveControl = btnThree;
               break;
            case MessageBoxButtons.OK:
               this.ActiveControl = btnOne;
               break;
            case MessageBoxButtons.OKCancel:
               this.ActiveControl = btnTwo;
               break;
            case MessageBoxButtons.RetryCancel:
               this.ActiveControl = btnTwo;
               break;
            case MessageBoxButtons.YesNo:
               this.ActiveControl = btnTwo;
               break;
            case MessageBoxButtons.YesNoCancel:
               this.ActiveControl = btnThree;
               break;
         }
      }

      /// <summary>
      /// Counts buttons from the left in reading order. For example, YesNoCancel with Button2
      /// focuses btnTwo (No), and AbortRetryIgnore with Button3 focuses btnOne (Ignore). If the
      /// requested position does not exist, focus falls back to the first button: btnTwo for
      /// two-button sets, btnOne for OK. An unrecognised defaultButton value leaves ActiveControl
      /// unchanged.
      /// </summary>
      private void ConfigureDefaultButton(MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
      {
         switch (defaultButton)
         {
            case MessageBoxDefaultButton.Button1:
               switch (buttons)
               {
                  case MessageBoxButtons.AbortRetryIgnore:
                     this.ActiveControl = btnThree;
                     break;
                  case MessageBoxButtons.OK:
                     this.ActiveControl = btnOne;
                     break;
                  case MessageBoxButtons.OKCancel:
                     this.ActiveControl = btnTwo;
                     break;
                  case MessageBoxButtons.RetryCancel:
                     this.ActiveControl = btnTwo;
                     break;
                  case MessageBoxButtons.YesNo:
                     this.ActiveControl = btnTwo;
                     break;
                  case MessageBoxButtons.YesNoCancel:
                     this.ActiveControl = btnThree;
                     break;
               }
               break;
            case MessageBoxDefaultButton.Button2:
               switch (buttons)
               {
                  case MessageBoxButtons.AbortRetryIgnore:
                     this.ActiveControl = btnTwo;
                     break;
                  case MessageBoxButtons.OK:
                     this.ActiveControl = btnOne;
                     break;
                  case MessageBoxButtons.OKCancel:
                     this.ActiveControl = btnOne;
                     break;
                  case MessageBoxButtons.RetryCancel:
                     this.ActiveControl = btnOne;
                     break;
                  case MessageBoxButtons.YesNo:
                     this.ActiveControl = btnOne;
                     break;
                  case MessageBoxButtons.YesNoCancel:
                     this.ActiveControl = btnTwo;
                     break;
               }
               break;
            case MessageBoxDefaultButton.Button3:
               switch (buttons)
               {
                  case MessageBoxButtons.AbortRetryIgnore:
                     this.ActiveControl = btnOne;
                     break;
                  case MessageBoxButtons.OK:
                     this.ActiveControl = btnOne;
                     break;
                  case MessageBoxButtons.OKCancel:
                     this.ActiveControl = btnTwo;
                     break;
                  case MessageBoxButtons.RetryCancel:
                     this.ActiveControl = btnTwo;
                     break;
                  case MessageBoxButtons.YesNo:
                     this.ActiveControl = btnTwo;
                     break;
                  case MessageBoxButtons.YesNoCancel:
                     this.ActiveControl = btnOne;
                     break;
               }
               break;
         }
      }

      /// <summary>
      /// Hand maps to SystemIcons.Error, and every other named value to the system icon of the same
      /// name. None and any unknown value clear the image, which makes PreDisplayConfiguration hide
      /// the picture box and widen the title.
      /// </summary>
      private void ConfigureIcon(ExtendedMessageBoxIcon icon)
      {
         switch (icon)
         {
            case ExtendedMessageBoxIcon.None:
               picIcon.Image = null;
               break;
            case ExtendedMessageBoxIcon.Hand:
               picIcon.Image = SystemIcons.Error.ToBitmap();
               break;
            case ExtendedMessageBoxIcon.Question:
               picIcon.Image = SystemIcons.Question.ToBitmap();
               break;
            case ExtendedMessageBoxIcon.Exclamation:
               picIcon.Image = SystemIcons.Exclamation.ToBitmap();
               break;
            case ExtendedMessageBoxIcon.Information:
               picIcon.Image = SystemIcons.Information.ToBitmap();
               break;
            case ExtendedMessageBoxIcon.Shield:
               picIcon.Image = SystemIcons.Shield.ToBitmap();
               break;
            case ExtendedMessageBoxIcon.Application:
               picIcon.Image = SystemIcons.Application.ToBitmap();
               break;
            case ExtendedMessageBoxIcon.WinLogo:
               picIcon.Image = SystemIcons.WinLogo.ToBitmap();
               break;
            default:
               picIcon.Image = null;
               break;
         }
      }

      /// <summary>
      /// Chains to the two-argument overload with an empty caption, which collapses the header
      /// panel later.
      /// </summary>
      private void ConfigureText(String text)
      {
         this.ConfigureText("", text);
      }

      /// <summary>
      /// Chains to the full overload with empty details, so the more link stays hidden.
      /// </summary>
      private void ConfigureText(String caption, String text)
      {
         this.ConfigureText(caption, text, "");
      }

      /// <summary>
      /// Null inputs are stored as empty strings, so later Length and StartsWith calls cannot fail
      /// on them. The caption and message go straight into the controls, while the details are only
      /// held until the more link or the copy and save links use them.
      /// </summary>
      private void ConfigureText(String caption, String text, String additionalText)
      {
         if (caption != null)
         {
            this.SuppliedCaption = caption;
         }
         else
         {
            this.SuppliedCaption = "";
         }
         if (text != null)
         {
            this.SuppliedMessage = text;
         }
         else
         {
            this.SuppliedMessage = "";
         }
         this.lblTitle.Text = this.SuppliedCaption;
         this.txtMessage.Text = this.SuppliedMessage;
         if (additionalText != null)
         {
            this.AdditionalInformation = additionalText;
         }
         else
         {
            this.AdditionalInformation = "";
         }
      }

      /// <summary>
      /// Starts with the outer exception's stack trace but not its message, since that message is
      /// already shown as the caption or body. Each inner exception then adds a separator line, an
      /// "Error Message:" line and its own trace. For example, one inner exception gives the outer
      /// trace, the separator, the inner message and the inner trace. A null StackTrace adds
      /// nothing, because concatenating null yields an empty string.
      /// </summary>
      private String ConfigureExceptionMessage(ref System.Exception exception)
      {
         String Text;
         Text = "";
         // exception info
         Text += exception.StackTrace;
         // inner exceptions
         System.Exception Inner;
         // The walk ends when InnerException is null, so a chain of any depth is reported from the
         // outermost to the innermost exception.
         for (Inner = exception.InnerException; Inner != null; Inner = Inner.InnerException)
         {
            try
            {
               Text += "\r\n=========================\r\n";
               Text += "Error Message:    " + Inner.Message + "\r\n\r\n";
               Text += Inner.StackTrace;
            }
            catch (System.Exception)
            {
               // If reading the inner exception's members throws, the full ToString text is used
               // for that level instead.
               Text += "\r\n=========================\r\n";
               Text += Inner.ToString();
            }
         }
         return Text;
      }

      /// <summary>
      /// Each level is reported as error number, severity (Class), procedure with line number,
      /// message and stack trace, separated by a line of equals signs.
      /// </summary>
      private String ConfigureSqlExceptionMessage(ref System.Data.SqlClient.SqlException sqlException)
      {
         String Text;
         Text = "";
         Text = "SQL Error Number: " + sqlException.Number + "\r\n";
         Text += "Severity Level:   " + sqlException.Class + "\r\n";
         Text += "Stored Procedure: " + sqlException.Procedure + " (Line " + sqlException.LineNumber + ")\r\n";
         Text += "Error Message:    " + sqlException.Message + "\r\n\r\n";
         Text += sqlException.StackTrace;
         System.Exception Inner;
         for (Inner = sqlException.InnerException; Inner != null; Inner = Inner.InnerException)
         {
            try
            {
               Text += "\r\n=========================\r\n";
               // Every inner exception is cast to SqlException. A non-SQL inner exception makes
               // this cast throw InvalidCastException after the separator has already been
               // appended, so the catch branch adds its own separator followed by that exception's
               // ToString text.
               Text += "SQL Error Number: " + ((SqlException)Inner).Number + "\r\n";
               Text += "Severity Level:   " + ((SqlException)Inner).Class + "\r\n";
               Text += "Stored Procedure: " + ((SqlException)Inner).Procedure + " (Line " + ((SqlException)Inner).LineNumber + ")\r\n";
               Text += "Error Message:    " + ((SqlException)Inner).Message + "\r\n\r\n";
               Text += Inner.StackTrace;
            }
            catch (System.Exception)
            {
               Text += "\r\n=========================\r\n";
               Text += Inner.ToString();
            }
         }
         return Text;
      }

      private void PreDisplayConfiguration()
      {
         // The wait cursor covers the layout work and is reset to the default at the end.
         Cursor.Current = Cursors.WaitCursor;
         IsShowingMoreInformation = false;
         // The more link appears only when there are details to expand.
         if (AdditionalInformation.Length > 0)
         {
            lnkMore.Enabled = true;
            lnkMore.Visible = true;
         }
         else
         {
            lnkMore.Enabled = false;
            lnkMore.Visible = false;
         }
         // On these systems all fonts are replaced: Segoe UI for the form, title and buttons, and
         // Courier New for the message box so that report columns line up.
         if (System.Environment.OSVersion.Version.Major >= 6) //the OS is Windows Vista or higher
         {
            this.Font = new System.Drawing.Font("Segoe UI", 9.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

            this.txtMessage.Font = new System.Drawing.Font("Courier New", 9.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

            this.lblTitle.Font = new System.Drawing.Font("Segoe UI", 12.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

            this.btnOne.Font = new System.Drawing.Font("Segoe UI", 9.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

            this.btnTwo.Font = new System.Drawing.Font("Segoe UI", 9.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

            this.btnThree.Font = new System.Drawing.Font("Segoe UI", 9.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

            lblTitle.Padding = new Padding(3, 0, 0, 0);
         }
         // Configure Body
         if (picIcon.Image == null)
         {
            // With no icon, the title moves left to x=27 and widens from 363 to 410, taking the
            // icon's column. The height of 19 in both branches replaces the designer's 36.
            picIcon.Visible = false;
            lblTitle.Location = new System.Drawing.Point(27, 27);
            lblTitle.Size = new System.Drawing.Size(410, 19);
         }
         else
         {
            picIcon.Visible = true;
            lblTitle.Location = new System.Drawing.Point(74, 27);
            lblTitle.Size = new System.Drawing.Size(363, 19);
         }
         // Configure Window
         if (lblTitle.Text.Length == 0)
         {
            // Resize UI
            pnlUI.Size = new System.Drawing.Size(pnlUI.Size.Width, 0);
            // Resize Window
            this.Size = new System.Drawing.Size(470, 176);
            // Resize Message TextBox
            txtMessage.Size = new System.Drawing.Size(txtMessage.Size.Width, 56);
            // With no caption, the header panel is collapsed to zero height, the window starts at
            // 470x176, and the message box is moved up to y=18 with a height of 56.
            txtMessage.Location = new System.Drawing.Point(27, 18);
         }
         else
         {
            // With a caption, the window starts at 470x240 and the header keeps its designer
            // height.
            this.Size = new System.Drawing.Size(470, 240);
         }
         // Counts the body text only, since the details are not in txtMessage yet.
         int NumberOfLinesInMessage = CountLinesInString(txtMessage.Text);
         if (NumberOfLinesInMessage > 3)
         {
            // More than three lines add 20 pixels for every line beyond two. For example, a
            // five-line message with a caption gives 240 + (5 - 2) * 20 = 300.
            this.Size = new System.Drawing.Size(this.Size.Width, this.Size.Height + ((NumberOfLinesInMessage - 2) * 20));
         }
         else
         {
            // For three lines or fewer, length sets the size. Under 52 characters the window
            // narrows by 35 to 435. Over 260 characters it grows by 60, and over 380 both checks
            // apply. For example, a 400-character message with a caption ends at 240 + 60 + 80 =
            // 380 high.
            if (txtMessage.Text.Length < 52)
            {
               this.Size = new System.Drawing.Size(this.Size.Width - 35, this.Size.Height);
            }
            if (txtMessage.Text.Length > 260)
            {
               this.Size = new System.Drawing.Size(this.Size.Width, this.Size.Height + 60);
            }
            if (txtMessage.Text.Length > 380)
            {
               this.Size = new System.Drawing.Size(this.Size.Width, this.Size.Height + 80);
            }
         }
         // Redraws with the new layout, keeps the form above other windows, and plays the
         // exclamation sound whichever icon was chosen.
         this.Refresh();
         this.TopMost = true;
         System.Media.SystemSounds.Exclamation.Play();
         this.BringToFront();
         Cursor.Current = Cursors.Default;
      }

      /// <summary>
      /// Returns one more than the number of '\n' characters. For example, "a\r\nb\r\nc" gives 3
      /// and "" gives 1. A lone '\r' does not count as a line break. The string must not be null,
      /// but txtMessage.Text never is.
      /// </summary>
      private int CountLinesInString(String s)
      {
         int NumberOfLines;
         int Pos1;
         NumberOfLines = 1;
         Pos1 = 0;
         while ((Pos1 = s.IndexOf('\n', Pos1)) != -1)
         {
            NumberOfLines += 1;
            // Moving past the found newline keeps IndexOf from matching the same character again.
            Pos1++;
         }
         return NumberOfLines;
      }

      /// <summary>
      /// Index 2 is the coloured save icon shown while the pointer is over the link; leaving
      /// restores grey index 3.
      /// </summary>
      private void lnkSave_MouseEnter(object sender, EventArgs e)
      {
         lnkSave.ImageIndex = 2;
      }

      private void lnkSave_MouseLeave(object sender, EventArgs e)
      {
         lnkSave.ImageIndex = 3;
      }

      /// <summary>
      /// Nothing happens if the save dialog is cancelled. The text is put together like the copy
      /// text: the caption only if it is non-empty and not already the start of the message, then
      /// the message, then the details.
      /// </summary>
      private void lnkSave_Click(object sender, EventArgs e)
      {
         DialogResult Result;
         Result = sfdSaveMessage.ShowDialog(this);
         if (Result == DialogResult.OK)
         {
            Cursor.Current = Cursors.WaitCursor;
            String SaveText;
            SaveText = "";
            if (SuppliedCaption.Length > 0)
            {
               if (!SuppliedMessage.StartsWith(SuppliedCaption))
               {
                  SaveText += SuppliedCaption + "\r\n\r\n";
               }
            }
            SaveText += SuppliedMessage;
            // Unlike the copy handler, this adds the blank-line separator whenever the message is
            // non-empty, even if the details are empty.
            if (SuppliedMessage.Length > 0)
            {
               SaveText = SaveText + "\r\n\r\n" + AdditionalInformation;
            }
            else
            {
               SaveText += AdditionalInformation;
            }
            // The file is written by FileExport.FileExporter.WriteFile, which receives the chosen path and the assembled
            // text.
            FileExport.FileExporter.WriteFile(sfdSaveMessage.FileName, SaveText);
            Cursor.Current = Cursors.Default;
         }
      }

      /// <summary>
      /// Index 0 is the coloured copy icon shown on hover; index 1 is its grey form.
      /// </summary>
      private void lnkCopy_MouseEnter(object sender, EventArgs e)
      {
         lnkCopy.ImageIndex = 0;
      }

      private void lnkCopy_MouseLeave(object sender, EventArgs e)
      {
         lnkCopy.ImageIndex = 1;
      }

      /// <summary>
      /// Puts together the caption, message and details in the same order as the save text. The
      /// caption is skipped when the message already starts with it, as it does for the
      /// single-argument exception constructor.
      /// </summary>
      private void lnkCopy_Click(object sender, EventArgs e)
      {
         Cursor.Current = Cursors.WaitCursor;
         String CopyText;
         CopyText = "";
         if (SuppliedCaption.Length > 0)
         {
            if (!SuppliedMessage.StartsWith(SuppliedCaption))
            {
               CopyText = CopyText + SuppliedCaption + "\r\n\r\n";
            }
         }
         CopyText += SuppliedMessage;
         // The details and their blank-line separator are added only when details exist, and the
         // separator only when there is a message before them.
         if (AdditionalInformation.Length > 0)
         {
            if (SuppliedMessage.Length > 0)
            {
               CopyText = CopyText + "\r\n\r\n" + AdditionalInformation;
            }
            else
            {
               CopyText += AdditionalInformation;
            }
         }
         Clipboard.SetText(CopyText);
         Cursor.Current = Cursors.Default;
      }

      /// <summary>
      /// Shows the coloured next-page icon (4) while collapsed, or the previous-page icon (6) while
      /// expanded, each matching the current state.
      /// </summary>
      private void lnkMore_MouseEnter(object sender, EventArgs e)
      {
         if (IsShowingMoreInformation == true)
         {
            lnkMore.ImageIndex = 6;
         }
         else
         {
            lnkMore.ImageIndex = 4;
         }
      }

      /// <summary>
      /// Restores the grey form of whichever icon matches the current state: 5 when collapsed, 7
      /// when expanded.
      /// </summary>
      private void lnkMore_MouseLeave(object sender, EventArgs e)
      {
         if (IsShowingMoreInformation == true)
         {
            lnkMore.ImageIndex = 7;
         }
         else
         {
            lnkMore.ImageIndex = 5;
         }
      }

      /// <summary>
      /// Switches between the collapsed and expanded views in place without resizing the window.
      /// The message box is anchored on all sides, so the vertical scroll bar added when expanded
      /// is what makes longer details readable.
      /// </summary>
      private void lnkMore_Click(object sender, EventArgs e)
      {
         Cursor.Current = Cursors.WaitCursor;
         if (IsShowingMoreInformation == true)
         {
            // Collapsing restores the plain message with no border or scroll bars and puts the
            // caret at the start; the designer's initial setting showed both scroll bars.
            txtMessage.Text = SuppliedMessage;
            txtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            txtMessage.ScrollBars = ScrollBars.None;
            txtMessage.SelectionStart = 0;
            txtMessage.SelectionLength = 0;
            tipHover.SetToolTip(lnkMore, "More information");
            lnkMore.ImageIndex = 4;
            IsShowingMoreInformation = false;
         }
         else
         {
            // Expanding joins the message and details with a single line break, or shows the
            // details alone when there is no message, then scrolls the caret to the top.
            if (SuppliedMessage.Length > 0)
            {
               txtMessage.Text = SuppliedMessage + "\r\n" + AdditionalInformation;
            }
            else
            {
               txtMessage.Text = AdditionalInformation;
            }
            txtMessage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            txtMessage.ScrollBars = ScrollBars.Vertical;
            txtMessage.SelectionStart = 0;
            txtMessage.SelectionLength = 0;
            tipHover.SetToolTip(lnkMore, "Less information");
            lnkMore.ImageIndex = 6;
            IsShowingMoreInformation = true;
         }
         Cursor.Current = Cursors.Default;
      }

      /// <summary>
      /// Copies this button's DialogResult, set by ConfigureButtons, to the form and closes it.
      /// This also works when the form is shown modelessly rather than with ShowDialog.
      /// </summary>
      private void btnOne_Click(object sender, EventArgs e)
      {
         this.DialogResult = btnOne.DialogResult;
         this.Close();
      }

      private void btnTwo_Click(object sender, EventArgs e)
      {
         this.DialogResult = btnTwo.DialogResult;
         this.Close();
      }

      private void btnThree_Click(object sender, EventArgs e)
      {
         this.DialogResult = btnThree.DialogResult;
         this.Close();
      }


      #endregion PRIVATE METHODS & FUNCTIONS

      #region Windows Form Designer generated code


      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         // The components container holds the image list and tooltip; base.Dispose releases the
         // panels, buttons and other child controls.
         if (disposing && components != null)
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Creates and lays out every control. The panels are added in the order body (Fill), footer
      /// (Bottom), header (Top). WinForms docks controls in reverse order of adding, so the header
      /// and footer claim their edges first and the body fills the space between them. The image
      /// list keys are assigned in the fixed order that the hover and more-link handlers index by
      /// number.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InternalMessageBoxDialog));
         this.pnlBody = new System.Windows.Forms.Panel();
         this.txtMessage = new System.Windows.Forms.TextBox();
         this.pnlNavigate = new System.Windows.Forms.Panel();
         this.lnkMore = new System.Windows.Forms.LinkLabel();
         this.imlActionIcons = new System.Windows.Forms.ImageList(this.components);
         this.lnkCopy = new System.Windows.Forms.LinkLabel();
         this.lnkSave = new System.Windows.Forms.LinkLabel();
         this.btnThree = new System.Windows.Forms.Button();
         this.btnTwo = new System.Windows.Forms.Button();
         this.btnOne = new System.Windows.Forms.Button();
         this.pnlUI = new System.Windows.Forms.Panel();
         this.picIcon = new System.Windows.Forms.PictureBox();
         this.lnkHelp = new System.Windows.Forms.LinkLabel();
         this.lblTitle = new System.Windows.Forms.Label();
         this.sfdSaveMessage = new System.Windows.Forms.SaveFileDialog();
         this.tipHover = new System.Windows.Forms.ToolTip(this.components);
         this.pnlBody.SuspendLayout();
         this.pnlNavigate.SuspendLayout();
         this.pnlUI.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
         this.SuspendLayout();
         // 
         // pnlBody
         // 
         this.pnlBody.BackColor = System.Drawing.Color.White;
         this.pnlBody.Controls.Add(this.txtMessage);
         this.pnlBody.Dock = System.Windows.Forms.DockStyle.Fill;
         this.pnlBody.Location = new System.Drawing.Point(0, 64);
         this.pnlBody.Name = "pnlBody";
         this.pnlBody.Size = new System.Drawing.Size(464, 102);
         this.pnlBody.TabIndex = 7;
         // 
         // txtMessage
         // 
         this.txtMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                     | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.txtMessage.BackColor = System.Drawing.Color.White;
         this.txtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.txtMessage.Cursor = System.Windows.Forms.Cursors.Default;
         this.txtMessage.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.txtMessage.Location = new System.Drawing.Point(27, 6);
         this.txtMessage.Margin = new System.Windows.Forms.Padding(18, 3, 18, 3);
         this.txtMessage.Multiline = true;
         this.txtMessage.Name = "txtMessage";
         this.txtMessage.ReadOnly = true;
         this.txtMessage.ScrollBars = System.Windows.Forms.ScrollBars.Both;
         this.txtMessage.Size = new System.Drawing.Size(410, 87);
         this.txtMessage.TabIndex = 0;
         this.txtMessage.TabStop = false;
         this.txtMessage.Text = "Message";
         // 
         // pnlNavigate
         // 
         this.pnlNavigate.BackColor = System.Drawing.SystemColors.Control;
         this.pnlNavigate.Controls.Add(this.lnkMore);
         this.pnlNavigate.Controls.Add(this.lnkCopy);
         this.pnlNavigate.Controls.Add(this.lnkSave);
         this.pnlNavigate.Controls.Add(this.btnThree);
         this.pnlNavigate.Controls.Add(this.btnTwo);
         this.pnlNavigate.Controls.Add(this.btnOne);
         this.pnlNavigate.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.pnlNavigate.Location = new System.Drawing.Point(0, 166);
         this.pnlNavigate.Name = "pnlNavigate";
         this.pnlNavigate.Size = new System.Drawing.Size(464, 59);
         this.pnlNavigate.TabIndex = 6;
         // 
         // lnkMore
         // 
         this.lnkMore.ImageKey = "NextPageHS_grey.png";
         this.lnkMore.ImageList = this.imlActionIcons;
         this.lnkMore.Location = new System.Drawing.Point(77, 18);
         this.lnkMore.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
         this.lnkMore.Name = "lnkMore";
         this.lnkMore.Size = new System.Drawing.Size(16, 23);
         this.lnkMore.TabIndex = 5;
         this.tipHover.SetToolTip(this.lnkMore, "More information");
         this.lnkMore.Click += new System.EventHandler(this.lnkMore_Click);
         this.lnkMore.MouseEnter += new System.EventHandler(this.lnkMore_MouseEnter);
         this.lnkMore.MouseLeave += new System.EventHandler(this.lnkMore_MouseLeave);
         // 
         // imlActionIcons
         // 
         // The icons are blank placeholders, added by key (an image list stream needs serialized data).
         foreach (string key in new[] { "CopyHS.png", "CopyHS_grey.png", "saveHS.png", "saveHS_grey.png", "NextPageHS.png", "NextPageHS_grey.png", "PreviousPageHS.png", "PreviousPageHS_grey.png" })
            this.imlActionIcons.Images.Add(key, new System.Drawing.Bitmap(16, 16));
         this.imlActionIcons.TransparentColor = System.Drawing.Color.Transparent;
         this.imlActionIcons.Images.SetKeyName(0, "CopyHS.png");
         this.imlActionIcons.Images.SetKeyName(1, "CopyHS_grey.png");
         this.imlActionIcons.Images.SetKeyName(2, "saveHS.png");
         this.imlActionIcons.Images.SetKeyName(3, "saveHS_grey.png");
         this.imlActionIcons.Images.SetKeyName(4, "NextPageHS.png");
         this.imlActionIcons.Images.SetKeyName(5, "NextPageHS_grey.png");
         this.imlActionIcons.Images.SetKeyName(6, "PreviousPageHS.png");
         this.imlActionIcons.Images.SetKeyName(7, "PreviousPageHS_grey.png");
         // 
         // lnkCopy
         // 
         this.lnkCopy.ImageKey = "CopyHS_grey.png";
         this.lnkCopy.ImageList = this.imlActionIcons;
         this.lnkCopy.Location = new System.Drawing.Point(52, 18);
         this.lnkCopy.Name = "lnkCopy";
         this.lnkCopy.Size = new System.Drawing.Size(16, 23);
         this.lnkCopy.TabIndex = 4;
         this.tipHover.SetToolTip(this.lnkCopy, "Copy message to clipboard");
         this.lnkCopy.Click += new System.EventHandler(this.lnkCopy_Click);
         this.lnkCopy.MouseEnter += new System.EventHandler(this.lnkCopy_MouseEnter);
         this.lnkCopy.MouseLeave += new System.EventHandler(this.lnkCopy_MouseLeave);
         // 
         // lnkSave
         // 
         this.lnkSave.ImageKey = "saveHS_grey.png";
         this.lnkSave.ImageList = this.imlActionIcons;
         this.lnkSave.Location = new System.Drawing.Point(30, 18);
         this.lnkSave.Margin = new System.Windows.Forms.Padding(21, 0, 3, 0);
         this.lnkSave.Name = "lnkSave";
         this.lnkSave.Size = new System.Drawing.Size(16, 23);
         this.lnkSave.TabIndex = 3;
         this.tipHover.SetToolTip(this.lnkSave, "Save message to file");
         this.lnkSave.Click += new System.EventHandler(this.lnkSave_Click);
         this.lnkSave.MouseEnter += new System.EventHandler(this.lnkSave_MouseEnter);
         this.lnkSave.MouseLeave += new System.EventHandler(this.lnkSave_MouseLeave);
         // 
         // btnThree
         // 
         this.btnThree.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.btnThree.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.btnThree.Location = new System.Drawing.Point(200, 18);
         this.btnThree.Margin = new System.Windows.Forms.Padding(3, 3, 3, 18);
         this.btnThree.Name = "btnThree";
         this.btnThree.Size = new System.Drawing.Size(75, 23);
         this.btnThree.TabIndex = 2;
         this.btnThree.Text = "Three";
         this.btnThree.UseVisualStyleBackColor = true;
         this.btnThree.Click += new System.EventHandler(this.btnThree_Click);
         // 
         // btnTwo
         // 
         this.btnTwo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.btnTwo.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.btnTwo.Location = new System.Drawing.Point(281, 18);
         this.btnTwo.Margin = new System.Windows.Forms.Padding(3, 3, 3, 18);
         this.btnTwo.Name = "btnTwo";
         this.btnTwo.Size = new System.Drawing.Size(75, 23);
         this.btnTwo.TabIndex = 0;
         this.btnTwo.Text = "Two";
         this.btnTwo.UseVisualStyleBackColor = true;
         this.btnTwo.Click += new System.EventHandler(this.btnTwo_Click);
         // 
         // btnOne
         // 
         this.btnOne.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.btnOne.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.btnOne.Location = new System.Drawing.Point(362, 18);
         this.btnOne.Margin = new System.Windows.Forms.Padding(3, 3, 18, 18);
         this.btnOne.Name = "btnOne";
         this.btnOne.Size = new System.Drawing.Size(75, 23);
         this.btnOne.TabIndex = 1;
         this.btnOne.Text = "One";
         this.btnOne.UseVisualStyleBackColor = true;
         this.btnOne.Click += new System.EventHandler(this.btnOne_Click);
         // 
         // pnlUI
         // 
         this.pnlUI.BackColor = System.Drawing.Color.White;
         this.pnlUI.Controls.Add(this.picIcon);
         this.pnlUI.Controls.Add(this.lnkHelp);
         this.pnlUI.Controls.Add(this.lblTitle);
         this.pnlUI.Dock = System.Windows.Forms.DockStyle.Top;
         this.pnlUI.Location = new System.Drawing.Point(0, 0);
         this.pnlUI.Name = "pnlUI";
         this.pnlUI.Size = new System.Drawing.Size(464, 64);
         this.pnlUI.TabIndex = 5;
         // 
         // picIcon
         // 
         this.picIcon.Location = new System.Drawing.Point(27, 18);
         this.picIcon.Margin = new System.Windows.Forms.Padding(18, 18, 3, 3);
         this.picIcon.Name = "picIcon";
         this.picIcon.Size = new System.Drawing.Size(36, 36);
         this.picIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
         this.picIcon.TabIndex = 6;
         this.picIcon.TabStop = false;
         // 
         // lnkHelp
         // 
         this.lnkHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.lnkHelp.Enabled = false;
         this.lnkHelp.Location = new System.Drawing.Point(437, 0);
         this.lnkHelp.Name = "lnkHelp";
         this.lnkHelp.Size = new System.Drawing.Size(27, 28);
         this.lnkHelp.TabIndex = 2;
         this.lnkHelp.Visible = false;
         // 
         // lblTitle
         // 
         this.lblTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.lblTitle.AutoEllipsis = true;
         this.lblTitle.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.lblTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
         this.lblTitle.Location = new System.Drawing.Point(74, 18);
         this.lblTitle.Margin = new System.Windows.Forms.Padding(8, 18, 18, 0);
         this.lblTitle.Name = "lblTitle";
         this.lblTitle.Size = new System.Drawing.Size(363, 36);
         this.lblTitle.TabIndex = 0;
         this.lblTitle.Text = "Caption";
         this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // sfdSaveMessage
         // 
         this.sfdSaveMessage.DefaultExt = "txt";
         this.sfdSaveMessage.Filter = "Text files|*.txt|HTML files|*.htm|All files|*.*";
         this.sfdSaveMessage.SupportMultiDottedExtensions = true;
         this.sfdSaveMessage.Title = "Save message";
         // 
         // InternalMessageBoxDialog
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(464, 225);
         this.Controls.Add(this.pnlBody);
         this.Controls.Add(this.pnlNavigate);
         this.Controls.Add(this.pnlUI);
         this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "InternalMessageBoxDialog";
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.pnlBody.ResumeLayout(false);
         this.pnlBody.PerformLayout();
         this.pnlNavigate.ResumeLayout(false);
         this.pnlUI.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
         this.ResumeLayout(false);

      }

      #endregion
   }
}
