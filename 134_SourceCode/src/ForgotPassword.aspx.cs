/*
 * Sets the recovery mail subject and success text from the Profile resources. When sending the
 * recovery mail fails, the page handles the error itself and shows the exception's message as both
 * the success and failure text.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;

public partial class Profile_ForgotPassword : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        PasswordRecovery1.MailDefinition.Subject = GetGlobalResourceObject("Profile", "PasswordRecoveryMailSubject").ToString();
        PasswordRecovery1.SuccessText = GetGlobalResourceObject("Profile", "PasswordRecoverySuccessText").ToString();
    }
    protected void PasswordRecovery1_SendMailError(object sender, SendMailErrorEventArgs e)
    {
        // Marking the event handled keeps the mail exception from propagating out of the
        // PasswordRecovery control.
        e.Handled = true;
        try
        {
            PasswordRecovery1.SuccessText = e.Exception.Message;
            PasswordRecovery1.GeneralFailureText = e.Exception.Message;
        }
        catch
        {
            // A fixed message is used if reading the exception details throws.
            this.PasswordRecovery1.SuccessText = "Your password was changed, but it couldn't be sent.  Please contact your system administrator";
            this.PasswordRecovery1.GeneralFailureText = "Your password was changed, but it couldn't be sent.  Please contact your system administrator";
        }
    }
}
