/*
 * Serves the view designer's AJAX calls by reading the posted "tofire" field and dispatching to
 * one ViewFramework or forms-helper call, each of which returns a string that becomes the response
 * body. Each case pulls its own form fields and may switch the content type from the default
 * "application/xml" to "text/plain". Any exception thrown while a case runs is turned into error
 * text by ExceptionHandler.BuildError. The finally block then writes whatever string is held, so
 * every request gets exactly one write. An unknown or missing "tofire" matches no case and
 * produces an empty body.
 */
using System;
using System.Web;
using System.Text;
using System.Web.SessionState;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Views
{
    /// <summary>
    /// Handler that reads session state but doesn't write it, via IReadOnlySessionState, and is
    /// created fresh for each request.
    /// </summary>
    [ValidateAntiXSRFToken]
    public class AJAXCall : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        /// <summary>
        /// Set at the top of ProcessRequest and used for the rest of that request; only one request
        /// uses each instance because IsReusable is false.
        /// </summary>
        private HttpContext thisContext;

        public void ProcessRequest(HttpContext context)
        {
            thisContext = context;

            // No-cache headers stop the browser from reusing an older answer to the same lookup.
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            thisContext.Response.ContentType = "application/xml";
            // Starts empty so that a request whose "tofire" matches no case still writes an empty
            // body in the finally block.
            var sTempString = "";

            try
            {
                String firetype = thisContext.Request.Form["tofire"];

                // A null "tofire" (field not posted) is valid in a string switch and matches no
                // case.
                switch (firetype)
                {
                    case "getFormImageName":
                        sTempString = ViewFramework.GetFormsImageName(thisContext.Request.Form["imageid"]);
                        thisContext.Response.ContentType = "text/plain";
                        break;

                    case "getSmartObjectProperties":
                        String methodsso = thisContext.Request.Form["soguid"];
                        String methodslist = thisContext.Request.Form["islisting"];

                        sTempString = ViewFramework.getSOPropertiesMethodsToolbox(methodsso, methodslist, thisContext);

                        break;

                    case "getSmartObjectPropertiesAndMethods":
                        String methodssoGuid = thisContext.Request.Form["soguid"];
                        String methodslist1 = thisContext.Request.Form["islisting"];

                        // Wraps the fragment in an SOData root and passes an empty second
                        // argument, unlike the "List"/"Single" calls in the next case.
                        sTempString = "<SOData>";
                        sTempString += ViewFramework.GetSmartObjectPropertiesAndMethods(methodssoGuid, "", thisContext);
                        sTempString += "</SOData>";

                        break;
                    case "getSmartObjectPropertiesAndListMethods":
                        String methodssoGuidList = thisContext.Request.Form["soguid"];
                        String methodslist1List = thisContext.Request.Form["islisting"];

                        // Builds SOData with a list section and a single section, each from the
                        // same SmartObject with a different second argument; AppendLine puts a
                        // newline after every part.
                        var builder = new StringBuilder("<SOData>");

                        builder.AppendLine("<list>");
                        builder.AppendLine(ViewFramework.GetSmartObjectPropertiesAndMethods(methodssoGuidList, "List", thisContext));
                        builder.AppendLine("</list>");
                        builder.AppendLine("<single>");
                        builder.AppendLine(ViewFramework.GetSmartObjectPropertiesAndMethods(methodssoGuidList, "Single", thisContext));
                        builder.AppendLine("</single>");
                        builder.AppendLine("</SOData>");

                        sTempString = builder.ToString();

                        break;
                    case "getSmartObjectDetail":
                        String sodetailsguid = thisContext.Request.Form["soid"];
                        sTempString = ViewFramework.GetSmartObjectDetail(sodetailsguid);
                        break;

                    case "setControlProperties":
                        var controlid = thisContext.Request.Form["controlid"];
                        var controlname = thisContext.Request.Form["controlname"];

                        var properties = thisContext.Request.Form["properties"];
                        var style = thisContext.Request.Form["style"];

                        sTempString = ViewFramework.setControlProperties(controlid, controlname, properties, style);

                        break;

                    case "saveView":
                        var checkin = thisContext.Request.Form["checkin"];
                        var category = thisContext.Request.Form["category"];
                        var checkIncomment = thisContext.Request.Form["xml"];

                        sTempString = ViewFramework.saveView(checkin, category, checkIncomment);

                        thisContext.Response.ContentType = "application/xml";
                        break;

                    case "checkOutView":
                        sTempString = ViewFramework.CheckOutView(thisContext.Request.Form["viewid"]);
                        break;

                    case "viewCheckedOutBy":
                        // new Guid throws on a missing or malformed "viewid"; the catch below
                        // turns that into error text instead of a checked-out user name.
                        sTempString = ViewFramework.GetViewInfo(new Guid(thisContext.Request.Form["viewid"])).CheckedOutBy;

                        thisContext.Response.ContentType = "text/plain";

                        break;

                    case "getDataTypeControls":
                        String sTypes = thisContext.Request.Form["type"];

                        sTempString = ViewFramework.GetSupportedTypes(sTypes);
                        break;

                    case "getUniqueViewSystemName":
                        var viewName = thisContext.Request.Form["viewname"];

                        sTempString = ConnectionClass.GetFormsHelper(Global.EnabledFeatures).GetUniqueViewSystemName(viewName);
                        thisContext.Response.ContentType = "text/plain";

                        break;

                    case "checkViewNameExists":

                        sTempString = ViewFramework.CheckViewNameExists(thisContext.Request.Form["viewname"]);

                        thisContext.Response.ContentType = "text/plain";

                        break;

                    case "getSubformsDetails":
                        // Both ID lists are comma-separated and are parsed separately, so their
                        // counts may differ.
                        var splitChar = ",".ToCharArray();
                        // RemoveEmptyEntries drops blanks, so "a,,b," gives two entries; a missing
                        // field is null and the Split call throws into the catch below.
                        var tempformIDs = thisContext.Request.Form["subformIDs"].Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
                        var tempFormFormIDs = thisContext.Request.Form["subformFormIDs"].Split(splitChar, StringSplitOptions.RemoveEmptyEntries);

                        var itemsCount = tempformIDs.GetLength(0);
                        var itemFormCount = tempFormFormIDs.GetLength(0);

                        var formIDGuids = new Guid[itemsCount];
                        var formFormIDGuids = new Guid[itemFormCount];

                        for (var start = 0; start < itemsCount; start++)
                        {
                            // Any entry that isn't a valid GUID throws here and stops the whole
                            // request, so no partial result is returned.
                            formIDGuids[start] = new Guid(tempformIDs[start]);
                        }

                        for (var start = 0; start < itemFormCount; start++)
                        {
                            formFormIDGuids[start] = new Guid(tempFormFormIDs[start]);
                        }

                        sTempString = ViewFramework.GetSubformDetails(formIDGuids, formFormIDGuids);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Replaces any partial result. The content type is whatever was last set before
                // the throw, so a "text/plain" case can return error text under that type.
                sTempString = ExceptionHandler.BuildError(ex, category: LoggingCategoryType.Web);
            }
            finally
            {
                // Runs on success and on error, so the client always receives either the result or
                // the built error string.
                thisContext.Response.Write(sTempString);
            }
        }

        /// <summary>
        /// False makes ASP.NET create a new handler per request, which keeps the per-request
        /// thisContext field from being shared.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
