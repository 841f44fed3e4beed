/*
 * Serves list box data over AJAX: ProcessRequest writes the string built by Process into the
 * response. Process reads the SmartObject, method, join and template settings from request
 * parameters. It runs a list either on one SmartObject or on a join with a second display
 * SmartObject, then turns each returned row into a pair of key and display text. BuildValue builds
 * that text by walking the parsed template, and the pairs are returned as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Controls.Web.SDK.Utilities; 
using System.Web.Script.Serialization;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Forms.Controls.Web
{
    [ClientAjaxHandlerAttribute("ListBoxHandler.sdk")]
    public class ListBoxHandler : IHttpHandler
    {
        /// <summary>
        /// The handler keeps no instance fields, so a single instance can serve many requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.Write(Process(context));
        }

        string Process(HttpContext context)
        {
            string Content = string.Empty;

            // A missing smartobject parameter leaves smoID empty, and new Guid then throws
            // FormatException, so this parameter is required.
            string smoID = (string.IsNullOrWhiteSpace(context.Request.Params["smartobject"])) ?
                string.Empty
                : context.Request.Params["smartobject"];

            // Blank parameters fall back to defaults: the value property becomes "ID", and both
            // method names become "GetList".
            string valueProp = (string.IsNullOrWhiteSpace(context.Request.Params["valueProperty"])) ?
                 "ID"
                : context.Request.Params["valueProperty"];

            string displayTemp = (string.IsNullOrWhiteSpace(context.Request.Params["displayTemplate"])) ?
                string.Empty
                : context.Request.Params["displayTemplate"];

            string assocMethod = (string.IsNullOrWhiteSpace(context.Request.Params["associationMethod"])) ?
                 "GetList"
                : context.Request.Params["associationMethod"];

            string assocProp = (string.IsNullOrWhiteSpace(context.Request.Params["associatedJoinProperty"])) ?
                string.Empty
                : context.Request.Params["associatedJoinProperty"];

            string displaySO = (string.IsNullOrWhiteSpace(context.Request.Params["displaySO"])) ?
                string.Empty
                : context.Request.Params["displaySO"];

            string displayProp = (string.IsNullOrWhiteSpace(context.Request.Params["displayJoinProperty"])) ?
                string.Empty
                : context.Request.Params["displayJoinProperty"];

            string displayMethod = (string.IsNullOrWhiteSpace(context.Request.Params["displayMethod"])) ? "GetList"
                : context.Request.Params["displayMethod"];

            var tempClient = ConnectionClass.GetSmartObjectClient();
            Guid smoGuid = new Guid(smoID);
            SourceCode.SmartObjects.Client.SmartObject smo = tempClient.GetSmartObject(smoGuid);
            smo.MethodToExecute = assocMethod;

            SourceCode.SmartObjects.Client.SmartObjectList retList = new SmartObjectList();
            // With no displaySO, only the association method runs. Otherwise a join pairs the
            // display SmartObject's displayJoinProperty with the association SmartObject's
            // associatedJoinProperty, and both names must exist in their Properties collections.
            if (string.IsNullOrEmpty(displaySO))
            {
                retList = tempClient.ExecuteList(smo);
            }
            else
            {
                SourceCode.SmartObjects.Client.SmartObject smo2 = tempClient.GetSmartObject(new Guid(displaySO));
                smo2.MethodToExecute = displayMethod;

                SourceCode.SmartObjects.Client.JoinDetails Jp1 = new SourceCode.SmartObjects.Client.JoinDetails(smo2, smo2.Properties[displayProp], smo, smo.Properties[assocProp]);
                retList = tempClient.ExecuteList(Jp1);
            }

            //Load Template
            List<DisplayTemplateObject> parsedTemp = new List<DisplayTemplateObject>();
            // A display template is required: an empty parameter makes XDocument.Parse throw. Each
            // child of the root needs a SourceType attribute, plus either a SourceValue child
            // element (for "Value") or a SourceID attribute.
            XDocument xTemplate = XDocument.Parse(displayTemp);


            foreach (var item in xTemplate.Root.Elements())
            {
                var otemp = new DisplayTemplateObject();
                otemp.SourceType = item.Attribute("SourceType").Value;
                // Only the exact, case-sensitive string "Value" marks a literal; any other
                // SourceType is treated as a property reference through SourceID.
                if (otemp.SourceType == "Value")
                {
                    otemp.Value = item.Element("SourceValue").Value;
                }
                else
                {
                    otemp.SourceID = item.Attribute("SourceID").Value;
                }
                parsedTemp.Add(otemp);
            }
            //End Template

            List<KeyValuePair<string, string>> myReturn = new List<KeyValuePair<string, string>>();
            foreach (SourceCode.SmartObjects.Client.SmartObject item in retList.SmartObjectsList)
            {
                string display = BuildValue(item, parsedTemp);
                // The key is each row's value property, ID by default; the pairs are serialized as
                // objects with Key and Value members.
                myReturn.Add(new KeyValuePair<string, string>(item.Properties[valueProp].Value, display));
            }

            var ret = new JavaScriptSerializer();
            Content = ret.Serialize(myReturn);
            return Content;
        }

        string BuildValue(SourceCode.SmartObjects.Client.SmartObject smo, List<DisplayTemplateObject> ParsedTemplate)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var item in ParsedTemplate)
            {
                // Parts are concatenated in template order, so a template [property Code, literal
                // " - ", property Name] applied to a row with Code "7" and Name "Red" yields "7 -
                // Red".
                if (item.SourceType == "Value")
                {
                    sb.Append(item.Value);
                }
                else
                {
                    sb.Append(smo.Properties[item.SourceID].Value);
                }
            }
            return sb.ToString();
        }
    }
}
