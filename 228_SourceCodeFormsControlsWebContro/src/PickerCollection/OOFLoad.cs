/*
 * Serves two AJAX requests for out-of-office settings. When the posted Method is
 * GetDisplayNameByFQN, it returns a user's display name as plain text, looked up through the
 * UMUser SmartObject. Any other request loads the out-of-office shares from the internal worklist
 * service and hand-builds a JSON object from the first share.
 */
using System;
using System.Linq;
using System.Web;
using System.ServiceModel;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.ControlPack.Service;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Controls.Web.ControlPack.PickerCollection
{
    using SourceCode.Workflow.Client;

	[ClientAjaxHandler("OOFLoad.sdk")]
	class OOFLoad: IHttpHandler
    {
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            WorklistShares worklistShares;

            if (!string.IsNullOrEmpty(context.Request.Form["Method"]) && context.Request.Form["Method"] == "GetDisplayNameByFQN")
            {

                string FQN = context.Request.Form["FQN"];

                string displayName = GetUser(FQN).Properties["DisplayName"].Value;

                context.Response.SetNoCaching();
                context.Response.ContentType = "text/plain";
                // nosniff keeps browsers from treating the plain-text name as some other content
                // type.
                context.Response.AppendHeader("X-Content-Type-Options", "nosniff");
                context.Response.Write(displayName);

            }
            else
            {
                InternalWorklistService worklistService = new InternalWorklistService();
                worklistShares = worklistService.LoadOOF();

                // With no shares, or a first share with no work types, nothing is written to the
                // response body.
                if (worklistShares.Count > 0)
                {

                    // Only the first share is read; any others are ignored.
                    WorklistShare worklistShare = worklistShares[0];

                    var jSearializer = new System.Web.Script.Serialization.JavaScriptSerializer();

                    System.Text.StringBuilder sbResponse = new System.Text.StringBuilder();
                    WorkTypes workTypes = (WorkTypes)worklistShare.WorkTypes;

                    if (workTypes.Count > 0)
                    {
                        DateTime startDate = (DateTime)worklistShare.StartDate;
                        string strStartDate = startDate.ToString("yyyy/MM/dd");

                        // 0001/01/01 is how DateTime.MinValue formats, so an unset date is sent as
                        // an empty string rather than as that date.
                        if (strStartDate == "0001/01/01")
                        {
                            strStartDate = string.Empty;
                        }

                        sbResponse.Append("\"startDate\":").Append(jSearializer.Serialize(strStartDate)).Append(",");

                        DateTime endDate = (DateTime)worklistShare.EndDate;
                        string strEndDate = endDate.ToString("yyyy/MM/dd");

                        if (strEndDate == "0001/01/01")
                        {
                            strEndDate = string.Empty;
                        }

                        sbResponse.Append("\"endDate\":").Append(jSearializer.Serialize(strEndDate)).Append(",");

                        // Each work type appends a delegatedUsers entry followed by a comma, so
                        // the builder ends in a comma after this loop.
                        foreach (WorkType workType in workTypes)
                        {
                            Destinations destinations = workType.Destinations;

                            sbResponse.Append("\"delegatedUsers\":").Append(jSearializer.Serialize(destinations)).Append(",");
                        }

                        foreach (WorkType workType in workTypes)
                        {
                            WorkTypeExceptions workTypeExceptions = workType.WorkTypeExceptions;

                            // The first exceptions entry reuses the trailing comma left by the
                            // loop above, and each later one gets its own separator; with one work
                            // type the result is
                            // {"startDate":...,"endDate":...,"delegatedUsers":...,"exceptions":...}.
                            if (sbResponse[sbResponse.Length - 1] != ',') sbResponse.Append(",");

                            sbResponse.Append("\"exceptions\":").Append(jSearializer.Serialize(workTypeExceptions));
                        }

                        // The braces are added last because the members were appended without
                        // them.
                        sbResponse.Insert(0, "{").Append("}");

                        context.Response.SetNoCaching();
                        context.Response.Write(sbResponse.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Gets the UMUser SmartObject, sets the FQN input of its Get_User_Details method, selects
        /// that method and runs it with ExecuteScalar, returning the populated object whose
        /// properties the caller reads.
        /// </summary>
        private SmartObject GetUser(string FQN)
        {
            SmartObjectClientServer smoClient = ConnectionClass.GetSmartObjectClient();
            SmartObject result = smoClient.GetSmartObject("UMUser");

            result.Methods["Get_User_Details"].InputProperties["FQN"].Value = FQN;
            result.MethodToExecute = "Get_User_Details";

            result = smoClient.ExecuteScalar(result);

            return result;
        }
    }
}
