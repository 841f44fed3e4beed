/*
 * Gives derived pages two helpers. The first turns named resource files into JavaScript variable
 * declarations registered on the page. TransformResourceToJSVar splits a pipe-separated list of
 * resource names and loads each from the App_GlobalResources assembly, in the culture of the
 * browser's first language. It appends one var Name_Key='value'; for each selected entry into a
 * single script block. The second helper, ShowError, wraps an HTML-encoded message in a fixed
 * table layout and ends the response, so nothing the page renders afterwards reaches the client.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Resources;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Methods wrappers for the generic pages functionallity
/// </summary>
public class BaseForm : Page
{
    /// <summary>
    /// Convert the resources per a language selection to JS variables
    /// The resources must contain JS_ as the prefix for the resource key!
    /// </summary>
    protected void TransformResourceToJSVar(string ResourcesToTransform)
    {
        // Same as the two-argument overload with forceAll false, so only keys starting with JS_,
        // in any letter case, are emitted.
        TransformResourceToJSVar(ResourcesToTransform, false);
    }

    /// <summary>
    /// Convert the resources per a language selection to JS variables
    /// </summary>
    /// <param name="forceAll">If true, the JS_ prefix is ignored and all resources are transformed.
    /// If flase, only reosources with the JS_ prefix in the key will be transformed</param>
    protected void TransformResourceToJSVar(string ResourcesToTransform, bool forceAll)
    {
        try
        {
            string[] arrayOfResources;
            ClientScriptManager cs;
            StringBuilder strJS = new StringBuilder();

            //add the dilimeter so we can process the last item
            ResourcesToTransform = ResourcesToTransform + "|";

            // The added pipe means the split always ends with an empty element, which the loop
            // bound skips; for example "Common|Errors" becomes ["Common","Errors",""] and the loop
            // visits only indexes 0 and 1.
            arrayOfResources = ResourcesToTransform.Split("|".ToCharArray());

            //Loop each of the resources
            for (int p = 0; p < arrayOfResources.Length - 1; p++)
            {
                // Empty names, as produced by doubled pipes such as "A||B", are skipped.
                if (arrayOfResources[p] != "")
                {
                    // The assembly is loaded by name on every pass, and each name is looked up
                    // under the base name resources.<name>, so every entry must match a global
                    // resource file name.
                    Assembly assembly = Assembly.Load("App_GlobalResources");
                    ResourceManager rm = new ResourceManager(@"resources." + arrayOfResources[p], assembly);
                    string userLanguage = "en";
                    if (Request.UserLanguages != null)
                    {
                        // Only the first browser language is used. A value that carries a quality
                        // suffix, or an unknown tag, keeps the "en" culture.
                        userLanguage = Request.UserLanguages[0];
                    }
                    // Built before the try, so that when the browser language is rejected the en
                    // culture is still in place.
                    CultureInfo culture = CultureInfo.CreateSpecificCulture("en");
                    try
                    {
                        // A neutral tag such as fr is turned into a specific culture of that
                        // language.
                        culture = CultureInfo.CreateSpecificCulture(userLanguage);
                    }
                    catch (ArgumentException)
                    {
                        // unknown culture name: keep the default culture
                    }

                    //create java variables for all the resource keys
                    ResourceSet resourceSet = rm.GetResourceSet(culture, true, true);
                    // The two true flags let GetResourceSet load the set when needed and fall back
                    // through parent cultures. Declarations follow the enumerator's order, not the
                    // order in the resource file.
                    System.Collections.IDictionaryEnumerator enumerator = resourceSet.GetEnumerator();

                    try
                    {
                        // forceAll only chooses between the filtered and the unfiltered loop; the
                        // text emitted per entry is the same in both.
                        if (!forceAll)
                        {
                            while (enumerator.MoveNext())
                            {
                                // The prefix test ignores case, and the key keeps its prefix in
                                // the variable name: resource Common, key JS_Title and value It's
                                // give var Common_JS_Title='It\'s';
                                if (enumerator.Key.ToString().ToUpper().StartsWith("JS_"))
                                {
                                    // Values go between single quotes, so backslashes, quotes and
                                    // line breaks in a value are escaped.
                                    strJS.Append(string.Format("var {0}_{1}='{2}';",
                                        arrayOfResources[p],
                                        enumerator.Key.ToString(),
                                        System.Web.HttpUtility.JavaScriptStringEncode(enumerator.Value.ToString())));
                                }
                            }
                        }
                        else
                        {
                            while (enumerator.MoveNext())
                            {
                                // Every key is emitted as written, so key Title of resource Common
                                // becomes var Common_Title='...'; with no check that the key forms
                                // a valid JavaScript identifier.
                                strJS.Append(string.Format("var {0}_{1}='{2}';",
                                    arrayOfResources[p],
                                    enumerator.Key.ToString(),
                                    System.Web.HttpUtility.JavaScriptStringEncode(enumerator.Value.ToString())));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Enumeration errors go on to the caller; the finally block below runs
                        // first.
                        throw ex;
                    }
                    finally
                    {
                        // The set is closed and the manager's cached sets are released on every
                        // pass, because a new ResourceManager is created for each name.
                        resourceSet.Close();
                        rm.ReleaseAllResources();
                    }
                }
            }

            //register the client script if it has not yet been registered
            cs = this.Page.ClientScript;
            // The key is built from the whole input, including the added trailing pipe. For
            // example ResourceToJSVar_Common|Errors|, so the same names in a different order form
            // a separate key.
            if (!cs.IsClientScriptBlockRegistered("ResourceToJSVar_" + ResourcesToTransform))
            {
                // The final true makes ASP.NET wrap the text in script tags; the block is
                // registered under the derived page's runtime type.
                cs.RegisterClientScriptBlock(this.GetType(),
                    "ResourceToJSVar_" + ResourcesToTransform, strJS.ToString(), true);
            }
        }
        catch (Exception ex)
        {
            // Failures while loading resources, setting up cultures or registering the script all
            // reach the caller as exceptions.
            throw ex;
        }
    }

    /// <summary>
    /// Replaces the whole response with a boxed error panel around Message and stops the request,
    /// so the caller's remaining page code and rendering do not run.
    /// </summary>
    protected void ShowError(string Message)
    {
        StringBuilder strHTML = new StringBuilder();

        // Image and stylesheet paths climb two folders, so they resolve as intended only for pages
        // two folders below the site root.
        strHTML.Append(@"<link href=""../../Styles/Default.css"" rel=""stylesheet"" type=""text/css"" />
                        <table style=""width:100%;height:80%"">
                            <tr align=""center"">
                                <td valign=""middle"">
                                    <table style=""width:70%"" cellspacing=""0"" cellpadding=""0"">
                                        <TR>
                                            <TD vAlign=""top"">
                                                <IMG src=""../../images/popup_top_left.gif"" /></TD>
                                            <TD class=""toptab_repeat  "" width=""100%"">
                                                <TABLE cellSpacing=""0"" cellPadding=""0"" width=""100%"">
                                                    <TR>
                                                        <TD colSpan=""2"">
                                                            <IMG height=""3"" src=""../../images/spacer.gif"" /></TD>
                                                    </TR>
                                                        <TR>
                                                            <TD>
                                                                <TABLE width=""100%"">
                                                                    <TR>
                                                                        <TD class=""white_heading"">&nbsp;Error
                                                                        </TD>
                                                                    </TR>
                                                                </TABLE>
                                                            </TD>
                                                        </TR>
                                                </TABLE>
                                            </TD>
                                            <TD vAlign=""top"" align=""right"">
                                                <IMG src=""../../images/popup_top_right.gif"" /></TD>
                                        </TR>
                                        <tr>
                                            <TD class=""tabs_left_plain_repeat"" width=""3"">
                                                <IMG src=""../..s/images/spacer.gif"" width=""3"" /></TD>
                                            <td>
                                                <table cellSpacing=""5"" cellPadding=""0"">
                                                    <tr>
                                                        <td valign=""middle"">
                                                            <img src=""../../images/error48x48.gif""/></td>
                                                        <td  class=""black_bdtxt""><b>An unexpected error occurred, please review the following information:</b></td>
                                                    </tr>
                                                    <tr>
                                                        <td></td>
                                                        <td align=""left"" class=""black_bdtxt"">");
        // HtmlEncode makes any markup or script in the message display as plain text; the Format
        // call adds nothing beyond the encoded string.
        strHTML.Append(string.Format("{0}", Server.HtmlEncode(Message)));
        strHTML.Append(@"                     </td>
                                                    </tr>
                                                </table>
                                            </td>
                                            <TD class=""tabs_right_plain_repeat"" width=""3"">
                                                <IMG src=""../../images/spacer.gif"" width=""3"" /></TD>
                                        </tr>
                                        <TR>
                                            <TD colSpan=""3"">
                                                <TABLE cellSpacing=""0"" cellPadding=""0"" width=""100%"" border=""0"">
                                                    <TR>
                                                        <TD rowSpan=""2"">
                                                            <IMG src=""../../images/bottom_left_clear.gif"" /></TD>
                                                        <td width=100% style=""background:white;""></td>
                                                        <TD rowSpan=""2"">
                                                            <IMG src=""../../images/buttonbar_right_clear.gif"" /></TD>
                                                    </TR>
                                                    <TR>
                                                        <TD class=""button_bar_bottom_repeat"" width=""100%"">
                                                            <IMG src=""../../images/spacer.gif"" /></TD>
                                                    </TR>
                                                </TABLE>
                                            </TD>
                                        </TR>
                                    </table>
                                </td>
                            </tr>
                        </table>");

        // Clear drops any output already buffered, so the panel replaces what the page had written
        // so far.
        Response.Clear();
        Response.Write(strHTML.ToString());
        // End finishes the request at once; later page events and rendering do not run.
        Response.End();
    }
}
