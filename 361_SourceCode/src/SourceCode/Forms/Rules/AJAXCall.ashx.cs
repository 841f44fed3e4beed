/*
 * Handles AJAX calls from the rule designer and always writes the result as an XML response.
 * ProcessRequest reads the method name and its parameters, then dispatches to SaveRule or
 * GetRuleDefinition. GetRuleDefinition turns a list of rule GUIDs and definitions into one Rules
 * document through RuleHelper. SaveRule merges a posted rule into a posted view or form
 * definition. It then rebuilds rule friendly names, locations and expression previews, and returns
 * the updated definition XML. Exceptions thrown inside the dispatch are turned into error text by
 * ExceptionHandler and written out in the same way.
 */
using System;
using System.Xml;
using System.Security.Principal;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.SessionState;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Authoring;
using System.DirectoryServices;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using State = SourceCode.Forms.Authoring.Eventing.State;

namespace SourceCode.Forms.Rules
{
    /// <summary>
    /// Summary description for AJAXCall
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ValidateAntiXSRFToken]
    public class AJAXCall : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            // Stays empty when method is missing or unrecognised, so the response is then an empty
            // XML-typed body.
            string html = "";

            // Each value is taken from the posted form and falls back to the query string only
            // when the form field is absent (null), not when it is empty.
            string method = context.Request.Form["method"] != null ? context.Request.Form["method"] : context.Request.QueryString["method"];
            // ruleDef and contextDefinition arrive URL-encoded and are decoded here, while method
            // and context are used as sent.
            string ruleDefinition = context.Request.Form["ruleDef"] != null ? HttpUtility.UrlDecode(context.Request.Form["ruleDef"]) : HttpUtility.UrlDecode(context.Request.QueryString["ruleDef"]);
            string contextDefinition = context.Request.Form["contextDefinition"] != null ? HttpUtility.UrlDecode(context.Request.Form["contextDefinition"]) : HttpUtility.UrlDecode(context.Request.QueryString["contextDefinition"]);
            string parentContext = context.Request.Form["context"] != null ? context.Request.Form["context"] : context.Request.QueryString["context"];

            // ruleID is read only from the form; an empty or missing value gives Guid.Empty. The
            // parsing runs before the try block, so a value that is not a GUID is not turned into
            // error XML.
            Guid ruleGuid = !string.IsNullOrEmpty(context.Request.Form["ruleID"]) ? new Guid(context.Request.Form["ruleID"]) : Guid.Empty;
            string ruleGuidArray = context.Request.Form["ruleGuidArray"];

            try
            {
                switch (method)
                {
                    case "SaveRule":
                        html = SaveRule(parentContext, ruleDefinition, contextDefinition, ruleGuid);
                        break;
                    case "GetRuleDefinition":
                        html = GetRuleDefinition(parentContext, contextDefinition, ruleGuidArray);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error text replaces any partial result and is written with the same
                // application/xml content type.
                html = ExceptionHandler.BuildError(ex, null, LoggingCategoryType.Forms, true, LogType.Event);
            }
            context.Response.ContentType = "application/xml";
            context.Response.Write(html);
        }

        /// <summary>
        /// Each entry of ruleGuidArray is split at its first underscore. For example, "G_def" gives
        /// ruleGuid G and ruleDefinition "def". A null ruleGuidArray makes Split throw, and an
        /// entry without an underscore makes Substring(0, -1) throw. Both exceptions reach the
        /// catch in ProcessRequest.
        /// </summary>
        string GetRuleDefinition(string parentContext, string contextDefinition, string ruleGuidArray)
        {
            RuleHelper ruleHelper = ConnectionClass.GetRuleHelper(Global.EnabledFeatures);

            XmlDocument xDoc = XmlHelper.CreateXmlDocument("<Rules/>");
            XmlNode rules = xDoc.SelectSingleNode("Rules");

            string[] strGuids = ruleGuidArray.Split(',');

            foreach (string strGuid in strGuids)
            {
                Guid ruleGuid = new Guid(strGuid.Substring(0, strGuid.IndexOf('_')));
                string ruleDefinition = strGuid.Substring(strGuid.IndexOf('_') + 1, strGuid.Length - strGuid.IndexOf('_') - 1);
                XmlDocument xDocument = new XmlDocument();

                // An empty or null result skips the entry, so the Rules element can hold fewer
                // Rule children than there were entries.
                var result = ruleHelper.TransformAuthoringDefinitionToRuleDefinition(parentContext, contextDefinition, ruleDefinition, ruleGuid, false);
                if (!string.IsNullOrEmpty(result))
                {
                    XmlHelper.LoadXmlDocument(xDocument, result);

                    // ImportNode copies the first Rules/Rule of the result into xDoc, because
                    // XmlDocument will not append a node owned by another document.
                    XmlNode rule = xDoc.ImportNode(xDocument.SelectSingleNode("Rules/Rule"), true);

                    rules.AppendChild(rule);
                }

            }
            return xDoc.OuterXml;
        }

        /// <summary>
        /// Returns the updated view or form XML for the "Control", "View" and "Form" contexts, and
        /// null for any other parentContext.
        /// </summary>
        string SaveRule(string parentContext, string ruleDefinition, string contextDefinition, Guid ruleGuid)
        {
            XmlDocument xDocument = new XmlDocument();
            // PreserveWhitespace keeps the posted rule XML's whitespace as loaded.
            xDocument.PreserveWhitespace = true;
            XmlHelper.LoadXmlDocument(xDocument, ruleDefinition);

            // The thrown exception is caught by ProcessRequest and returned as error XML.
            ExpressionHelper expressionHelper = ConnectionClass.GetExpressionHelper() ?? throw new NullReferenceException("unable to initialize ExpressionHelper");
            EnvironmentFieldCollection envFields = ConnectionClass.GetEnvironmentSettingsManagerInstance().CurrentEnvironment.EnvironmentFields;
            // Environment fields are assigned only when present; otherwise the helper keeps its
            // current EnvironmentFields.
            if (envFields != null)
                expressionHelper.EnvironmentFields = envFields;

            RuleHelper ruleHelper = ConnectionClass.GetRuleHelper(Global.EnabledFeatures);

            switch (parentContext)
            {
                case "Control":
                case "View":
                    View views = new View();
                    views.FromXml(contextDefinition);

                    ruleHelper.TransformRuleDefinitionToAuthoringDefinition(
                        parentContext,
                        xDocument,
                        views.Events,
                        views,
                        null,
                        ruleGuid);

                    // Friendly names and locations are rebuilt for every rule event,
                    // not just the saved one.
                    foreach (Event @event in views.Events)
                    {
                        if (@event.EventType == EventType.Rule)
                        {
                            RuleHelper.Context ruleContext = ruleHelper.BuildContext(@event);
                            @event.Properties["RuleFriendlyName"] = ruleContext.RuleFriendlyName;
                            @event.Properties["Location"] = ruleContext.Location;
                        }
                    }

                    expressionHelper.GenerateDisplayPreviewForExpressions(views.Expressions);
                    return views.ToXml();

                case "Form":
                    Form form = new Form();
                    form.FromXml(contextDefinition);
                    EventCollection events;
                    // Finds the saved rule by ID in the posted XML. A StateID attribute selects
                    // that state's events, and without it the form-level events are used. If no
                    // Rule carries that ID, SelectSingleNode returns null and the attribute access
                    // throws.
                    if (xDocument.SelectSingleNode("Rules/Rule[@ID='" + ruleGuid + "']").Attributes["StateID"] != null)
                    {
                        Guid stateID = new Guid(xDocument.SelectSingleNode("Rules/Rule[@ID='" + ruleGuid + "']").Attributes["StateID"].Value);
                        events = form.States[stateID].Events;
                    }
                    else
                    {
                        events = form.Events;
                    }
                    StateEventLookup lookup = new StateEventLookup();
                    EventStubHelper eventStubHelper = new EventStubHelper(lookup, true);
                    eventStubHelper.DeStub(form);

                    ruleHelper.TransformRuleDefinitionToAuthoringDefinition(parentContext, xDocument, events, null, form, ruleGuid);

                    // Retrieves the transformed event by the rule GUID from the collection chosen
                    // above.
                    var theEvent = events[ruleGuid];
                    if (!lookup.Contains(theEvent))
                    {
                        lookup.Add(theEvent);
                    }

                    foreach (State state in form.States)
                    {
                        foreach (Event @event in state.Events)
                        {
                            if (@event.EventType == EventType.Rule)
                            {
                                RuleHelper.Context ruleContext = ruleHelper.BuildContext(@event);
                                @event.Properties["RuleFriendlyName"] = ruleContext.RuleFriendlyName;
                                @event.Properties["Location"] = ruleContext.Location;
                            }
                        }
                    }

                    eventStubHelper.Stub(form);
                    expressionHelper.GenerateDisplayPreviewForExpressions(form.Expressions);
                    return form.ToXml();

            }
            return null;
        }

        /// <summary>
        /// false makes ASP.NET create a new handler instance for each request.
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
