/*
 * Saves an uploaded image into a subfolder of Images\Logos and reports the outcome through
 * JavaScript alerts written into the response. The subfolder is the ApplicationID query value read
 * in Page_Load or, when there is none, the session user name. IsWithinFolder confirms that both
 * the subfolder and the final file path stay under the logos folder. When an ApplicationID was
 * given, the handler also writes script that sends the file name to the parent window and closes
 * the popup.
 */
using System;
using System.IO;
using System.Resources;
using System.Web;

public partial class Administration_UploadToDB : System.Web.UI.Page
{
    /// <summary>
    /// Filled by Page_Load, which runs before cmdUpload_Click on the same request; it stays empty
    /// when no ApplicationID was given.
    /// </summary>
    string PathExtra = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["ApplicationID"] != null)
        {
            PathExtra = Request.QueryString["ApplicationID"].ToString();
        }
        cmdUpload.Text = GetGlobalResourceObject("UploadFile", "UploadButtonText").ToString();
        closeButton.Value = GetGlobalResourceObject("ApplicationAdmin", "ActionCancel").ToString();
    }

    protected void cmdUpload_Click(object sender, EventArgs e)
    {
        // logosPath keeps the unmodified root for the containment check after dirPath gains its
        // subfolder.
        string dirPath = Server.MapPath(@"..\Images\Logos");
        string logosPath = dirPath;
        string tempPath = "";
        try
        {
            if (PathExtra.Length > 0)
            {
                dirPath = Path.Combine(dirPath, PathExtra);
            }
            else
            {
                // A missing session user throws here, and the request ends in the Unsuccessful
                // alert.
                dirPath = Path.Combine(dirPath, Session["_globalUser"].ToString());
            }
            // PathExtra comes from the query string, so a value such as ..\Other resolves outside
            // Logos and is rejected before any folder is created.
            if (!IsWithinFolder(logosPath, dirPath))
            {
                throw new UnauthorizedAccessException("The upload folder must be inside the logos folder.");
            }
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            if (filImage.HasFile)
            {
                string extension = Path.GetExtension(filImage.FileName).ToLowerInvariant();
                // Only the extension is checked, in lower case, so photo.PNG passes and logo.svg
                // is refused.
                if (Array.IndexOf(new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp" }, extension) < 0)
                {
                    throw new UnauthorizedAccessException("Only image files may be uploaded.");
                }
                // Path.Combine returns the file name alone when it is rooted, so the combined path
                // is checked again.
                tempPath = Path.Combine(dirPath, filImage.FileName);
                if (!IsWithinFolder(dirPath, tempPath))
                {
                    throw new UnauthorizedAccessException("The file must be stored inside the logos folder.");
                }
                // Existing files are not overwritten; the user gets the UploadFileExists alert
                // instead.
                if (!File.Exists(tempPath))
                {
                    filImage.SaveAs(tempPath);
                    Response.Write("<script language=javascript>alert('" + GetGlobalResourceObject("UploadFile", "UploadSuccess").ToString() + "');</script>");
                }
                else
                {
                    Response.Write("<script language=javascript>alert('" + GetGlobalResourceObject("UploadFile", "UploadFileExists").ToString() + "');</script>");
                }

            }
            else
            {
                Response.Write("<script language=javascript>alert('" + GetGlobalResourceObject("UploadFile", "UploadSelectFile").ToString() + "');</script>");
            }
        }
        catch (Exception ex)
        {
            Response.Write("<script language=javascript>alert('" + GetGlobalResourceObject("UploadFile", "Unsuccessful").ToString() + " " + HttpUtility.JavaScriptStringEncode(ex.Message) + "');</script>");
        }
        // Sits outside the try, so it runs after a failed upload as well as a successful one.
        if (PathExtra.Length > 0)
        {
            Response.Write("<script language=javascript>window.parent.document.getElementById('txtLogoName').value = '" + HttpUtility.JavaScriptStringEncode(filImage.FileName) + "'; window.parent.closeSimplePopupDiv();window.parent._wizardValuesChanged = true;</script>");
        }

    }

    /// <summary>
    /// Both paths are normalized with Path.GetFullPath, which resolves .. segments, and trailing
    /// separators are trimmed. A path counts as inside when it equals the root or starts with the
    /// root plus a separator, ignoring case: for root C:\Site\Logos, C:\Site\Logos\App1\a.png
    /// passes, while C:\Site\Logos2\a.png fails because the separator is required.
    /// </summary>
    private static bool IsWithinFolder(string baseFolder, string path)
    {
        string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return string.Equals(full, root, StringComparison.OrdinalIgnoreCase)
            || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }
}
