/*
 * Shows a modal message dialog and returns the button the user chose, putting static Show,
 * ShowException and ShowSqlException calls in front of InternalMessageBoxDialog. Each call passes
 * its arguments unchanged to the InternalMessageBoxDialog constructor whose parameter list
 * matches. Layout, defaults and how an exception is turned into visible text are therefore decided
 * in that dialog class, not here. Overloads that take a MessageBoxIcon first cast it to
 * ExtendedMessageBoxIcon and then reach the same constructors as the ExtendedMessageBoxIcon
 * overloads. The class has no fields, so calls need no particular order.
 */
using System;
using System.Windows.Forms;

namespace Sysatro.Dialogs
{
    /// <summary>
    /// This is a static front over InternalMessageBoxDialog that follows the overload shapes of
    /// MessageBox.Show. Every method runs the same steps in the same order: build a fresh dialog,
    /// show it modally, copy its DialogResult into a local, dispose the form, and return the copy.
    /// A new instance per call means no state from one message reaches the next. Each overload
    /// exists twice, once without an owner and once with an IWin32Window owner. A new parameter has
    /// to be added to both members of a pair and needs a matching InternalMessageBoxDialog constructor.
    /// </summary>
    public static class MessageBoxEx
    {
        /// <summary>
        /// Only text is given; the caption, buttons, icon and default button are left to the
        /// InternalMessageBoxDialog constructor taking one string.
        /// </summary>
        public static DialogResult Show(string text)
        {
            // result starts as None and is always overwritten before any return. If the
            // constructor or ShowDialog throws, the exception reaches the caller and no value is
            // returned.
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text);
            // ShowDialog with no owner blocks this thread until the form closes, and makes the
            // application's currently active window its owner. It throws InvalidOperationException
            // when the process is not in user-interactive mode, so these methods need a desktop
            // session.
            messageBoxEx.ShowDialog();
            // If the user closes the form by its close box while DialogResult is still None,
            // WinForms reports Cancel. DialogResult is an enum, so result holds its own copy of
            // the value once the form is gone.
            result = messageBoxEx.DialogResult;
            // A form shown with ShowDialog is only hidden when it closes, not disposed. This
            // explicit Dispose is what releases its window handle and controls. DialogResult is
            // read before this call so the answer does not come from a disposed object.
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// Show(null, "Saved") does not compile. A null literal converts to both IWin32Window and
        /// string, and neither overload is better, so a null owner must be cast, as in
        /// Show((IWin32Window)null, "Saved").
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text);
            // With an owner, the dialog is an owned window and stays above that window while it is
            // open. Any Form or Control can be passed here, since both implement IWin32Window.
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// Both parameters are strings, so swapping text and caption at a call site still compiles,
        /// and the constructor then receives each string in the other's role.
        /// </summary>
        public static DialogResult Show(string text, string caption)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// Show(null, "Body", "Title") binds here without a cast. Its third argument is a string
        /// and cannot convert to MessageBoxButtons, which rules out Show(string, string,
        /// MessageBoxButtons).
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// buttons is forwarded unchanged. Which buttons appear, and which DialogResult each one
        /// produces, are set by the InternalMessageBoxDialog constructor, not here.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, buttons);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, buttons);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// This overload and the MessageBoxIcon one below differ only in the enum type of the icon.
        /// A constant 0 converts implicitly to any enum, so Show("a", "b", MessageBoxButtons.OK, 0)
        /// matches both and does not compile. A named member or a typed variable picks one of them.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, buttons, icon);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// With ExtendedMessageBoxIcon as the parameter type, no conversion runs, and the icon
        /// reaches the constructor exactly as the caller passed it.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, buttons, icon);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// The parameter list matches MessageBox.Show(string, string, MessageBoxButtons,
        /// MessageBoxIcon), so calls written for the framework message box compile unchanged
        /// against this class.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            // The explicit enum cast keeps the underlying integer and does not check that the
            // result names an ExtendedMessageBoxIcon member. For example, MessageBoxIcon.Question
            // has the value 32, so the constructor receives (ExtendedMessageBoxIcon)32, whatever
            // member, if any, carries that number.
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, buttons, (ExtendedMessageBoxIcon)icon);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, buttons, (ExtendedMessageBoxIcon)icon);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// This is the longest plain-message form. The shorter Show overloads leave the omitted
        /// values to whichever InternalMessageBoxDialog constructor their argument list selects.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            // defaultButton is forwarded as given. What happens when it points past the last
            // button shown, such as Button3 with OKCancel, is decided by the constructor.
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, buttons, icon, defaultButton);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, buttons, icon, defaultButton);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            // MessageBoxIcon.Warning and MessageBoxIcon.Exclamation share the value 48, so after
            // this cast the dialog cannot tell which name the caller used. The same holds for
            // Error, Hand and Stop, which all share 16.
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, buttons, (ExtendedMessageBoxIcon)icon, defaultButton);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// This is the widest Show overload. Its parameter list matches
        /// MessageBox.Show(IWin32Window, string, string, MessageBoxButtons, MessageBoxIcon,
        /// MessageBoxDefaultButton).
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, buttons, (ExtendedMessageBoxIcon)icon, defaultButton);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// No text or caption of its own is passed. What is taken from error, and what happens when
        /// error is null, is decided by the InternalMessageBoxDialog constructor.
        /// </summary>
        public static DialogResult ShowException(Exception error)
        {
            DialogResult result = DialogResult.None;
            // error is typed Exception here, so overload resolution picks the InternalMessageBoxDialog
            // constructor for Exception even when the object at run time is a SqlException. Only
            // the ShowSqlException methods reach constructors chosen by the SqlException type.
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(error);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// ShowException(null, ex) does not compile, because the null literal fits both
        /// IWin32Window here and string in ShowException(string, Exception). Cast the null to
        /// IWin32Window to choose this overload.
        /// </summary>
        public static DialogResult ShowException(IWin32Window owner, Exception error)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(error);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowException(string text, Exception error)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, error);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// ShowException(null, "Text", ex) is ambiguous between this overload and
        /// ShowException(string, string, Exception), since null converts to both IWin32Window and
        /// string. A cast on the null picks one.
        /// </summary>
        public static DialogResult ShowException(IWin32Window owner, string text, Exception error)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, error);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// ShowException("Text", null, ex) binds here with a null caption: "Text" is not an
        /// IWin32Window, so the owner overload is ruled out. The null is handed on to the
        /// constructor as it is.
        /// </summary>
        public static DialogResult ShowException(string text, string caption, Exception error)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, error);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// ShowException(form, "Text", "Title", ex) binds here. So does the same call with a null
        /// owner, because no other four-argument ShowException has two strings followed by an
        /// Exception.
        /// </summary>
        public static DialogResult ShowException(IWin32Window owner, string text, string caption, Exception error)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, error);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// The error sits between caption and buttons, while in Show the buttons follow the caption
        /// directly. Turning Show(text, caption, buttons) into an error call therefore means
        /// inserting the error before buttons, not appending it.
        /// </summary>
        public static DialogResult ShowException(string text, string caption, Exception error, MessageBoxButtons buttons)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, error, buttons);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowException(IWin32Window owner, string text, string caption, Exception error, MessageBoxButtons buttons)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, error, buttons);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// An ExtendedMessageBoxIcon variable or member selects this overload and a MessageBoxIcon
        /// selects the one after it. A bare 0 for the icon matches both and will not compile.
        /// </summary>
        public static DialogResult ShowException(string text, string caption, Exception error, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, error, buttons, icon);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowException(IWin32Window owner, string text, string caption, Exception error, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, error, buttons, icon);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowException(string text, string caption, Exception error, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            // This is the same integer-preserving cast as in Show. MessageBoxIcon.Information and
            // MessageBoxIcon.Asterisk, both 64, reach the dialog as one value.
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, error, buttons, (ExtendedMessageBoxIcon)icon);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowException(IWin32Window owner, string text, string caption, Exception error, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, error, buttons, (ExtendedMessageBoxIcon)icon);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// This is the longest plain Exception form. Shorter ShowException overloads leave the
        /// buttons, icon or default button they omit to whichever constructor their argument list
        /// selects.
        /// </summary>
        public static DialogResult ShowException(string text, string caption, Exception error, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, error, buttons, icon, defaultButton);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowException(IWin32Window owner, string text, string caption, Exception error, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, error, buttons, icon, defaultButton);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowException(string text, string caption, Exception error, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, error, buttons, (ExtendedMessageBoxIcon)icon, defaultButton);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowException(IWin32Window owner, string text, string caption, Exception error, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, error, buttons, (ExtendedMessageBoxIcon)icon, defaultButton);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// Here the only string is named caption and no text is passed. In ShowException(string
        /// text, Exception error) the lone string is named text. The argument list decides which
        /// InternalMessageBoxDialog constructor receives the string and under which name. Adding buttons and an
        /// icon to an existing two-argument call therefore moves the string from the text position
        /// to the caption position.
        /// </summary>
        public static DialogResult ShowException(string caption, Exception error, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, error, buttons, icon);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// ShowException(owner, "Title", ex) does not reach this overload. With no buttons or icon,
        /// it binds to ShowException(IWin32Window, string, Exception), where the string is text.
        /// </summary>
        public static DialogResult ShowException(IWin32Window owner, string caption, Exception error, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, error, buttons, icon);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// The icon is converted by the same integer-preserving cast, and the lone string still
        /// goes to the constructor in the caption position.
        /// </summary>
        public static DialogResult ShowException(string caption, Exception error, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, error, buttons, (ExtendedMessageBoxIcon)icon);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowException(IWin32Window owner, string caption, Exception error, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, error, buttons, (ExtendedMessageBoxIcon)icon);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// No caption-first overload exists without an icon, so a default button can only be given
        /// here together with buttons and an icon.
        /// </summary>
        public static DialogResult ShowException(string caption, Exception error, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, error, buttons, icon, defaultButton);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowException(IWin32Window owner, string caption, Exception error, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, error, buttons, icon, defaultButton);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowException(string caption, Exception error, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, error, buttons, (ExtendedMessageBoxIcon)icon, defaultButton);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowException(IWin32Window owner, string caption, Exception error, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, error, buttons, (ExtendedMessageBoxIcon)icon, defaultButton);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        #region Sql Errors
        /// <summary>
        /// The SqlException overloads repeat the ShowException shapes one for one, with
        /// SqlException in the error position. The type is written with its full namespace because
        /// this file imports only System and System.Windows.Forms.
        /// </summary>
        public static DialogResult ShowSqlException(System.Data.SqlClient.SqlException sqlError)
        {
            DialogResult result = DialogResult.None;
            // sqlError's static type is SqlException, so overload resolution chooses the most
            // specific InternalMessageBoxDialog constructor available for it. ShowException, whose parameter
            // is typed Exception, cannot make that choice.
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(sqlError);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// ShowSqlException(null, sqlError) is ambiguous between this overload and
        /// ShowSqlException(string, SqlException), because null converts to both IWin32Window and
        /// string. Cast the null to choose.
        /// </summary>
        public static DialogResult ShowSqlException(IWin32Window owner, System.Data.SqlClient.SqlException sqlError)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(sqlError);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(string text, System.Data.SqlClient.SqlException sqlError)
        {
            DialogResult result = DialogResult.None;
            // A variable typed Exception that holds a SqlException cannot be passed here without
            // an explicit cast, because there is no implicit conversion from Exception down to
            // SqlException.
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, sqlError);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(IWin32Window owner, string text, System.Data.SqlClient.SqlException sqlError)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, sqlError);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(string text, string caption, System.Data.SqlClient.SqlException sqlError)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, sqlError);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(IWin32Window owner, string text, string caption, System.Data.SqlClient.SqlException sqlError)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, sqlError);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// As in ShowException, buttons follow the error rather than the caption. Moving a call
        /// between the two families keeps the argument order.
        /// </summary>
        public static DialogResult ShowSqlException(string text, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, sqlError, buttons);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(IWin32Window owner, string text, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, sqlError, buttons);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(string text, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, sqlError, buttons, icon);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(IWin32Window owner, string text, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, sqlError, buttons, icon);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(string text, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            // MessageBoxIcon.None, whose value is 0, becomes the ExtendedMessageBoxIcon value 0.
            // Any enum can hold 0 as its default, even when no member is named for it.
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, sqlError, buttons, (ExtendedMessageBoxIcon)icon);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(IWin32Window owner, string text, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, sqlError, buttons, (ExtendedMessageBoxIcon)icon);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// This is the longest SqlException form. With the ExtendedMessageBoxIcon parameter,
        /// nothing is converted before the constructor call.
        /// </summary>
        public static DialogResult ShowSqlException(string text, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, sqlError, buttons, icon, defaultButton);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(IWin32Window owner, string text, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, sqlError, buttons, icon, defaultButton);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(string text, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, sqlError, buttons, (ExtendedMessageBoxIcon)icon, defaultButton);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(IWin32Window owner, string text, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(text, caption, sqlError, buttons, (ExtendedMessageBoxIcon)icon, defaultButton);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// As in the matching ShowException form, the lone string goes in as the caption.
        /// ShowSqlException("Title", sqlError) with only two arguments binds to (string text,
        /// SqlException) instead.
        /// </summary>
        public static DialogResult ShowSqlException(string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, sqlError, buttons, icon);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(IWin32Window owner, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, sqlError, buttons, icon);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, sqlError, buttons, (ExtendedMessageBoxIcon)icon);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(IWin32Window owner, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, sqlError, buttons, (ExtendedMessageBoxIcon)icon);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, sqlError, buttons, icon, defaultButton);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        public static DialogResult ShowSqlException(IWin32Window owner, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, ExtendedMessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, sqlError, buttons, icon, defaultButton);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// The icon is cast before forwarding. For example, MessageBoxIcon.Question, value 32,
        /// arrives as (ExtendedMessageBoxIcon)32.
        /// </summary>
        public static DialogResult ShowSqlException(string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, sqlError, buttons, (ExtendedMessageBoxIcon)icon, defaultButton);
            messageBoxEx.ShowDialog();
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        /// <summary>
        /// After the cast, the argument list is (string, SqlException, MessageBoxButtons,
        /// ExtendedMessageBoxIcon, MessageBoxDefaultButton). InternalMessageBoxDialog must keep a
        /// constructor with exactly that order for both this overload and the one above.
        /// </summary>
        public static DialogResult ShowSqlException(IWin32Window owner, string caption, System.Data.SqlClient.SqlException sqlError, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult result = DialogResult.None;
            InternalMessageBoxDialog messageBoxEx = new InternalMessageBoxDialog(caption, sqlError, buttons, (ExtendedMessageBoxIcon)icon, defaultButton);
            messageBoxEx.ShowDialog(owner);
            result = messageBoxEx.DialogResult;
            messageBoxEx.Dispose();
            return result;
        }
        #endregion
    }
}
