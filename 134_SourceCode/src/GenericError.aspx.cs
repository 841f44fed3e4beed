/*
 * Error page code-behind that reads an optional heading and message from the query string and
 * decodes them with EncodeText.Decode64. Each value is HTML-encoded and backslash-escaped, then
 * exposed through read-only properties.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SourceCode.WorkSpace.Utilities;

public partial class GenericError : Page
{
    private string _headerMessage = string.Empty;
    private string _errorMessage = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Backslashes are escaped first so the escapes added for quotes and tildes are not
            // doubled, e.g. "C:\x" becomes "C:\\x". With no heading, the resource text exError is
            // used.
            if (Request.QueryString["ErrorHeading"] != null)
                _headerMessage = HttpUtility.HtmlEncode(EncodeText.Decode64(Request.QueryString["ErrorHeading"].ToString())).Replace(@"\", @"\\").Replace("'", @"\'").Replace(@"~", @"\~");
            else
                _headerMessage = Resources.Management.exError;

            if (Request.QueryString["ErrorMessage"] != null)
                _errorMessage = HttpUtility.HtmlEncode(EncodeText.Decode64(Request.QueryString["ErrorMessage"].ToString())).Replace(@"\", @"\\").Replace("'", @"\'").Replace(@"~", @"\~");
        }
        catch
        {
            // Any failure, such as a decode error, replaces only the message; the heading keeps
            // whatever was set before, possibly empty.
            _errorMessage = "A generic error occured.";
        }
    }

    public string HeaderMessage
    {
        get { return _headerMessage; }
    }

    public string ErrorMessage
    {
        get { return _errorMessage; }
    }
}
