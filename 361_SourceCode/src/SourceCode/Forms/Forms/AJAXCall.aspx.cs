/*
 * Serves the designer's AJAX requests. ProcessRequest reads a "method" parameter, calls a private
 * helper for it and writes the helper's string result, or "<success/>" when the helper returns
 * nothing. Form operations (check-out, clone, rename, save, category and view lookup) load or
 * deploy definitions through a FormsManager that is opened for each call and disposed afterwards.
 * The view-info path builds one Item XML element from design-time rendered content plus separate
 * fragments for events, data and client controls, source fields and expressions. Each fragment
 * comes from its own StringBuilder-backed writer and is spliced in raw. An exception thrown while
 * dispatching is turned into an error string by ExceptionHandler and written as the response body.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Xml;

using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Client;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Management;
using SourceCode.Forms.Rendering.Web;

using SourceCode.Forms.Utilities;
using SourceCode.Forms.Utilities.Design;
using SourceCode.Forms.Utilities.Translation;

using SourceCode.SmartObjects.Management;

using Definitions = SourceCode.Forms.Authoring.Definitions;
using Form = SourceCode.Forms.Authoring.Form;
using State = SourceCode.Forms.Authoring.Eventing.State;

namespace SourceCode.Forms.Forms
{
    /// <summary>
    ///     This class handles all ajax-calls used by the designers.
    /// </summary>
    [ValidateAntiXSRFToken]
    sealed class AJAXCall : IHttpHandler, IReadOnlySessionState
    {
        #region IHttpHandler Members

        /// <summary>
        /// Returning false tells ASP.NET not to reuse one handler instance across requests.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext httpContext)
        {
            httpContext.Response.NoCache();
            // XML is the default content type. The text and JSON cases overwrite it only after
            // their helper returns, so an exception in one of them leaves the error body labelled
            // as XML.
            httpContext.Response.ContentType = "application/xml";

            NameValueCollection request = null;
            HttpRequest httpRequest = httpContext.Request;

            // Parameters come from the posted form body on POST and from the query string on GET.
            switch (httpRequest.HttpMethod)
            {
                case "POST":
                    request = httpRequest.Form;
                    break;
                case "GET":
                    request = httpRequest.QueryString;
                    break;
            }

            // A method name that matches no case leaves result null, so the response is
            // "<success/>".
            string methodName = request["method"];
            string result = null;
            try
            {
                // These locals are declared once above the switch because all of its cases share
                // one scope and several cases reuse them.
                string categoryId;
                string formId, formName;
                string definitionXML;

                switch (methodName)
                {
                    case "checkOutForm":
                        formId = request["formId"];
                        // new Guid throws on a missing or malformed id; the outer catch turns that
                        // into the error body.
                        CheckOutForm(new Guid(formId));
                        break;
                    case "cloneForm":
                        categoryId = request["category"];
                        string checkIn = request["checkIn"];
                        formId = request["formId"];
                        formName = request["formName"];
                        string cloneViews = request["cloneViews"];
                        string viewIds = request["viewIds"];
                        string viewNames = request["viewNames"];
                        // CloneForm returns the text "true" on success, and it is sent as plain
                        // text.
                        result = CloneForm(formId, formName, categoryId, checkIn, cloneViews, viewIds, viewNames);
                        httpContext.Response.ContentType = "text/plain";
                        break;
                    case "getFormCategoryId":
                        formId = request["formId"];
                        result = GetFormCategoryID(formId);
                        httpContext.Response.ContentType = "text/plain";
                        break;
                    case "getFormViews":
                        formId = request["formId"];
                        result = GetFormViews(formId);
                        break;
                    case "getBatchViewInfo":
                        // Each batch request carries a view id, an instance id and control XML.
                        // The batch yields one JSON result per request.
                        ViewInfoRequestCollection coll = ViewInfoRequestCollection.FromJson(request["requests"]);
                        string path = httpRequest.Path;
                        // The dictionary only removes duplicates. For example, requests for views
                        // A, A and B give batchViewIds {A, B}, so GetViews fetches each view once,
                        // while the loop below still builds three results in request order.
                        Dictionary<Guid, bool> viewIdsDict = new Dictionary<Guid, bool>();
                        // This set holds the same distinct ids and is passed to the rights lookup
                        // in a single call.
                        HashSet<Guid> allViewIds = new HashSet<Guid>();

                        foreach (ViewInfoRequest resultReq in coll)
                        {
                            if (!viewIdsDict.ContainsKey(resultReq.ViewId))
                            {
                                viewIdsDict.Add(resultReq.ViewId, true);
                            }

                            allViewIds.Add(resultReq.ViewId);
                        }

                        Guid[] batchViewIds = new Guid[viewIdsDict.Keys.Count];
                        viewIdsDict.Keys.CopyTo(batchViewIds, 0);

                        ViewCollection views = null;
                        ViewInfoResultCollection results = new ViewInfoResultCollection();
                        try
                        {
                            // The forms client is disposed right after the fetch; the returned
                            // views collection is still used below.
                            using (FormsClient clnt = ConnectionClass.GetFormsClient())
                            {
                                views = clnt.GetViews(batchViewIds);
                            }
                            using (SourceCode.Authorization.Client.AuthorizationClient aclient = ConnectionClass.GetAuthorizationClient())
                            {
                                // Rights are looked up once, for the current user, for all
                                // requested view ids, and come back keyed by view Guid.
                                Dictionary<Guid, long> rights = aclient.GetObjectsRights(ConnectionClass.GetCurrentUser(), SourceCode.Hosting.Server.Interfaces.IdentityType.User, Guid.Empty, Guid.Empty, allViewIds);

                                foreach (ViewInfoRequest resultReq in coll)
                                {
                                    // A missing view yields an error result for this request only,
                                    // so the rest of the batch still gets its information.
                                    View view = views[resultReq.ViewId];
                                    ViewInfoResult res = new ViewInfoResult();

                                    if (view == null)
                                    {
                                        res.Result = ExceptionHandler.BuildError(new ViewDoesNotExistException(path), null, LoggingCategoryType.SmartObjectActions, true, LogType.FileAndEventLog);
                                    }
                                    else
                                    {
                                        // getEvents is false here, so the first Properties node of
                                        // the request's ControlXml supplies the rendering
                                        // properties, and no events or validation status are
                                        // produced.
                                        res.Result = GetViewInfo(resultReq.ControlXml, view, resultReq.ViewId, resultReq.InstanceId, path, false);

                                        // Injected note about Access denied
                                        if (!rights.ContainsKey(view.Guid) || (rights[view.Guid] & 268435456L) != 268435456L)
                                        {
                                            // A view whose rights entry is absent, or lacks any
                                            // bit of the fixed mask, still returns its
                                            // information, but the Item root is marked. The result
                                            // is parsed, its first node is reparsed as a
                                            // standalone element and given UnAuthorized="True",
                                            // then written out again. For example, <Item
                                            // ItemType="View" ...> becomes <Item ItemType="View"
                                            // ... UnAuthorized="True">.
                                            var noRightsDoc = System.Xml.Linq.XDocument.Parse(res.Result);
                                            var doc = System.Xml.Linq.XElement.Parse(noRightsDoc.FirstNode.ToString());
                                            var unAuthorizedAttrib = new System.Xml.Linq.XAttribute("UnAuthorized", "True");
                                            doc.Add(unAuthorizedAttrib);
                                            res.Result = doc.ToString();

                                        }
                                    }

                                    // Every request adds exactly one result, whether it succeeded
                                    // or failed.
                                    results.Add(res);
                                }

                                result = results.ToJson();
                                httpContext.Response.ContentType = "application/json";
                            }
                        }
                        catch (Exception ex)
                        {
                            // Get the error result first.
                            string batchError = ExceptionHandler.BuildError(ex, null, LoggingCategoryType.SmartObjectActions, true, LogType.FileAndEventLog);

                            // When the batch fetch or the rights lookup throws, every request
                            // receives the same error string, built once above.
                            foreach (ViewInfoRequest resultReq in coll)
                            {
                                ViewInfoResult res = new ViewInfoResult();
                                res.Result = batchError;
                                results.Add(res);
                            }

                            result = results.ToJson();
                            httpContext.Response.ContentType = "application/json";
                        }

                        break;
                    case "getViewInfo":
                        // bool.Parse accepts only "true" or "false", ignoring case. Any other
                        // value, or a missing one, throws and is reported through the outer catch.
                        Guid viewId = new Guid(request["viewId"]);
                        Guid instanceId = new Guid(request["instanceId"]);
                        bool getEvents = bool.Parse(request["events"]);
                        result = GetViewInfo(request["formXml"], viewId, instanceId, httpRequest.Path, getEvents);
                        break;
                    case "getUniqueFormSystemName":
                        formName = request["formName"];
                        // The unique system name is derived from the requested display name and
                        // returned as plain text.
                        result = ConnectionClass.GetFormsHelper(Global.EnabledFeatures).GetUniqueFormSystemName(formName);
                        httpContext.Response.ContentType = "text/plain";
                        break;
                    case "renameForm":
                        formId = request["formId"];
                        formName = request["formName"];
                        RenameForm(new Guid(formId), formName);
                        break;
                    case "saveForm":
                        // A missing categoryPath becomes an empty string, which SaveForm passes to
                        // deploy as null.
                        categoryId = request["categoryPath"] ?? string.Empty;
                        definitionXML = request["definitionXml"];

                        // The result is the saved form's translations XML.
                        result = SaveForm(definitionXML, categoryId);
                        break;
                    case "loadStubbedEvents":
                        // The parameter named formId is parsed as a Guid and passed to GetEvents
                        // together with the raw eventIds text.
                        string stubViewId = request["formId"];
                        string stubEventIds = request["eventIds"];

                        EventStubHelper helper = new EventStubHelper(false);

                        result = helper.GetEvents(new Guid(stubViewId), stubEventIds);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Every failure inside dispatch, including bad Guids and missing parameters, is
                // logged under the Schema category and returned as the error string.
                result = ExceptionHandler.BuildError(ex, null, LoggingCategoryType.Schema, true, LogType.FileAndEventLog);
            }

            // A null result means the operation succeeded with no payload.
            httpContext.Response.Write(result ?? "<success/>");
        }

        #endregion

        /// <summary>
        /// The using block disposes the manager whether or not the check-out throws.
        /// </summary>
        private void CheckOutForm(Guid formID)
        {
            using (FormsManager manager = ConnectionClass.GetFormsManager())
            {
                manager.CheckOutForm(formID);
            }
        }

        /// <summary>
        /// Clones a stored form and, when asked, a chosen set of its views, and deploys all of them
        /// together in one Definitions package.
        /// </summary>
        private string CloneForm(string formID, string formName, string categoryPath, string checkIn, string cloneViews, string viewIDs, string viewNames)
        {
            using (FormsManager manager = ConnectionClass.GetFormsManager())
            {
                Guid id = new Guid(formID);
                // A null or empty definition means the form was not found, and the error message
                // names the requested formName rather than the id.
                string definition = manager.GetFormDefinition(id);

                if (string.IsNullOrEmpty(definition))
                {
                    throw new Exception(string.Format(Resources.ExceptionHandler.FormNotFound, formName));
                }

                FormsHelper helper = ConnectionClass.GetFormsHelper(Global.EnabledFeatures);
                Definitions definitions = new Definitions();

                // Only the exact lowercase text "true" turns on view cloning. Any other value,
                // including "True", leaves the cloned form with its original ViewID values.
                if (cloneViews == "true")
                {
                    //Views
                    XmlDocument xml = XmlHelper.CreateXmlDocument(definition);
                    // viewIds and viewNames are parallel comma-separated lists. For example, "a,b"
                    // with "Copy A,Copy B" clones view a as "Copy A" and view b as "Copy B".
                    string[] viewIDsArray = viewIDs.Split(',');
                    string[] viewNameArray = viewNames.Split(',');
                    for (int i = 0; i < viewIDsArray.Length; i++)
                    {
                        // Ids are matched against the ViewID attributes in the definition without
                        // regard to case. Ids that are not found are skipped silently, and no view
                        // is cloned for them.
                        if (xml.SelectSingleNode("//Item[translate(@ViewID,'abcdef','ABCDEF')=" + XmlHelper.XPathParameterEncode(viewIDsArray[i].ToUpper()) + "]") is XmlElement element)
                        {
                            // The element match must succeed before a view is fetched, so an id
                            // with no matching Item never reaches the view lookup.
                            Authoring.View view = GetClonedView(manager, viewIDsArray[i], viewNameArray[i]);
                            // The Item is pointed at the cloned view's Guid, so the cloned form
                            // refers to the copy.
                            element.SetAttribute("ViewID", view.Guid.ToString());
                            definitions.Add(view);
                        }
                    }
                    // The edited XML replaces the definition, so the Form below is built with the
                    // rewritten ViewIDs.
                    definition = xml.OuterXml;
                }
                // The form is cloned through ICloneable, and the clone, not the loaded form, is
                // given the new names.
                Form clone = (Form)((ICloneable)new Form(definition)).Clone();
                clone.DisplayName = formName;
                // The display name is kept exactly as given, while the system name is made unique
                // from it.
                clone.Name = helper.GetUniqueFormSystemName(formName);
                definitions.Add(clone);
                // Cloned views are added to the package before the form. Convert.ToBoolean gives
                // false for a null string and throws for text other than "true" or "false".
                manager.Deploy(definitions.ToXml(), categoryPath, Convert.ToBoolean(checkIn));
                return "true";
            }
        }

        /// <summary>
        /// Loads a view definition by id, clones it and renames the clone. A missing view throws an
        /// error that names the requested name.
        /// </summary>
        private Authoring.View GetClonedView(FormsManager manager, string viewID, string viewName)
        {
            string definition = manager.GetViewDefinition(new Guid(viewID));

            if (string.IsNullOrEmpty(definition))
            {
                throw new Exception(string.Format(Resources.ExceptionHandler.ViewNotFound, viewName));
            }

            Authoring.View clone = (Authoring.View)((ICloneable)new Authoring.View(definition)).Clone();
            clone.Name = viewName;
            return clone;
        }

        private string GetFormCategoryID(string FormID)
        {
            // Returns the Id of the category holding the form, as text.
            return ConnectionClass.GetCategoryHelper().GetFormCategory(new Guid(FormID)).Id.ToString();
        }

        /// <summary>
        /// Produces &lt;views&gt;&lt;view id name/&gt;...&lt;/views&gt; for the form's views. The
        /// manager is closed before writing because the ViewExplorer already holds the list.
        /// </summary>
        private string GetFormViews(string FormID)
        {
            StringBuilder sb = new StringBuilder();
            ViewExplorer viewExplorer;
            using (FormsManager manager = ConnectionClass.GetFormsManager())
            {
                Guid formID = new Guid(FormID);
                viewExplorer = manager.GetViewsForForm(formID);
            }

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("views");
                foreach (ViewInfo view in viewExplorer.Views)
                {
                    writer.WriteStartElement("view");
                    writer.WriteAttributeString("id", view.Guid.ToString());
                    writer.WriteAttributeString("name", view.Name);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Renders the view in the Designer control state. properties is null when no Properties
        /// node was found for the instance.
        /// </summary>
        private string GetViewContent(View view, XmlDocument properties)
        {
            using (Renderer renderer = new Renderer())
            {
                renderer.State = SourceCode.Forms.Controls.Web.Shared.ControlState.Designer;
                return renderer.RenderDesignTime(view, properties);
            }
        }

        /// <summary>
        /// Chooses the walker for the layout type; a null layout, or a type not listed, writes
        /// nothing. The three walkers call back into this method, so nested layouts are visited
        /// depth-first and Control elements appear in visiting order.
        /// </summary>
        private void GetLayout(XmlWriter xmlWriter, View view, ILayout layout, SectionType sectionType, string template)
        {
            if (layout != null)
            {
                switch (layout.LayoutType)
                {
                    case LayoutType.Flow:
                        GetFlowLayout(xmlWriter, view, layout as FlowLayout, sectionType, template);
                        break;
                    case LayoutType.Grid:
                        GetGridLayout(xmlWriter, view, layout as GridLayout, sectionType, template);
                        break;
                    case LayoutType.Section:
                        GetSectionLayout(xmlWriter, view, layout as SectionLayout, template);
                        break;
                }
            }
        }

        /// <summary>
        /// Column controls are written first. Then each row writes its own control, followed by
        /// each cell's control and the cell's nested layout.
        /// </summary>
        private void GetGridLayout(XmlWriter xmlWriter, View view, GridLayout gridLayout, SectionType sectionType, string template)
        {
            foreach (GridColumn column in gridLayout.Columns)
            {
                GetControl(xmlWriter, view, column.Control, template);
            }

            foreach (GridRow row in gridLayout.Rows)
            {
                var templateControl = template;
                // An inherited template takes precedence. Only when none is inherited and the
                // section is a Form section does the row's Template property apply to the row and
                // everything in its cells. For example, template "" in a Form section with row
                // Template "T1" gives "T1" to the row, its cells and their nested content; in
                // other section types they keep "".
                if (string.IsNullOrEmpty(templateControl) && sectionType == SectionType.Form)
                {
                    templateControl = row.Properties["Template"];
                }
                GetControl(xmlWriter, view, row.Control, templateControl);

                foreach (GridCell cell in row.Cells)
                {
                    GetControl(xmlWriter, view, cell.Control, templateControl);
                    GetLayout(xmlWriter, view, cell.Layout, sectionType, templateControl);
                }
            }
        }

        private void GetFlowLayout(XmlWriter xmlWriter, View view, FlowLayout flowItem, SectionType sectionType, string template)
        {
            foreach (FlowItem item in flowItem.Items)
            {
                GetControl(xmlWriter, view, item.Control, template);

                //Containers can not have any templates on them.
                GetLayout(xmlWriter, view, item.Layout, sectionType, string.Empty);
            }
        }

        /// <summary>
        /// Each section's own type is passed down to its nested layouts, and the template is passed
        /// on unchanged.
        /// </summary>
        private void GetSectionLayout(XmlWriter xmlWriter, View view, SectionLayout sectionLayout, string template)
        {
            foreach (Section section in sectionLayout.Sections)
            {
                SectionType sectionType = section.SectionType;
                foreach (FlowItem item in section.Items)
                {
                    GetControl(xmlWriter, view, item.Control, template);
                    GetLayout(xmlWriter, view, item.Layout, sectionType, template);
                }
            }
        }

        /// <summary>
        /// Writes a Control element only for Data or Client category controls. The callers still
        /// walk the layouts of skipped controls, so data controls nested inside them are still
        /// reached.
        /// </summary>
        private void GetControl(XmlWriter xmlWriter, View view, Control ctrl, string template)
        {
            if (ctrl == null)
            {
                return;
            }

            if (ctrl.Type.Category != ControlTypeCategory.Data
                && ctrl.Type.Category != ControlTypeCategory.Client)
            {
                return;
            }

            // A SmartObject manager is opened for each written control and released with Cleanup
            // once the element is closed.
            SmartObjectManagementServer objMgr = ConnectionClass.GetSmartObjectManager();

            xmlWriter.WriteStartElement("Control");
            xmlWriter.WriteAttributeString("ID", ctrl.Guid.ToString());
            xmlWriter.WriteAttributeString("Type", ctrl.Type.Name);
            xmlWriter.WriteAttributeString("SubType", ctrl.Type.Name);
            xmlWriter.WriteAttributeString("Name", ctrl.Name);

            xmlWriter.WriteStartElement("ControlType");
            xmlWriter.WriteString(ctrl.Type.Name);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("Template");
            xmlWriter.WriteString(template);
            xmlWriter.WriteEndElement();

            // Sources are listed only for a control bound to a field that carries an AssociationSO
            // or DisplaySO property.
            if (ctrl.Field != null)
            {
                if (ctrl.Properties["AssociationSO"] != null || ctrl.Properties["DisplaySO"] != null)
                {
                    List<Source> sources = new List<Source>(0);

                    if (ctrl.Properties["AssociationSO"] != null)
                    {
                        // An association uses only the Designer-context source keyed by the
                        // control's Guid.
                        Source s = view.Sources.GetByContext(ViewSourceContextType.Designer, ctrl.Guid.ToString());
                        if (s != null && !sources.Contains(s))
                        {
                            sources.Add(s);
                        }
                    }

                    if (ctrl.Properties["DisplaySO"] != null)
                    {
                        // A display source is looked up in Designer, then DisplaySource, then View
                        // context, and the first one found wins. The Contains check keeps one
                        // source from being listed twice when both properties resolve to the same
                        // Designer source.
                        Source s = view.Sources.GetByContext(ViewSourceContextType.Designer, ctrl.Guid.ToString());
                        if (s == null)
                        {
                            s = view.Sources.GetByContext(ViewSourceContextType.DisplaySource, ctrl.Guid.ToString());
                        }
                        if (s == null)
                        {
                            s = view.Sources.GetByContext(ViewSourceContextType.View, ctrl.Guid.ToString());
                        }
                        if (s != null && !sources.Contains(s))
                        {
                            sources.Add(s);
                        }
                    }

                    if (sources.Count > 0)
                    {
                        xmlWriter.WriteStartElement("Sources");
                        foreach (Source source in sources)
                        {
                            xmlWriter.WriteStartElement("Source");
                            xmlWriter.WriteAttributeString("ID", source.SourceID);
                            xmlWriter.WriteAttributeString("Name", source.Name);
                            xmlWriter.WriteAttributeString("SourceType", source.SourceType.ToString());
                            xmlWriter.WriteAttributeString("ContextType", source.ContextType.ToString());
                            xmlWriter.WriteAttributeString("ContextID", source.ContextID.ToString());
                            // SourceID must parse as a Guid or Guid.Parse throws. The DisplayName
                            // element is written only when the SmartObject information is found.
                            SmartObjectInfo info = objMgr.GetSmartObjectInfo(System.Guid.Parse(source.SourceID));

                            if (info != null)
                            {
                                xmlWriter.WriteStartElement("DisplayName");
                                xmlWriter.WriteCData(info.Metadata.DisplayName);
                                xmlWriter.WriteEndElement();
                            }

                            xmlWriter.WriteStartElement("Fields");
                            foreach (Field f in source.Fields)
                            {
                                xmlWriter.WriteStartElement("Field");
                                xmlWriter.WriteAttributeString("ID", f.Guid.ToString());
                                xmlWriter.WriteAttributeString("DataType", f.DataType.ToString());
                                xmlWriter.WriteAttributeString("Name", f.FieldName);
                                // The field's FieldName goes into the Name attribute and its Name
                                // becomes the element text.
                                xmlWriter.WriteString(f.Name);
                                xmlWriter.WriteEndElement();
                            }
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();
                    }
                }
            }

            xmlWriter.WriteEndElement();

            ConnectionClass.Cleanup(objMgr);
        }

        /// <summary>
        /// Starts the walk at the view canvas, treated as a section layout with an empty template,
        /// and wraps every written Control element in one Controls root. The caller splices the
        /// result in raw.
        /// </summary>
        private string GetViewControls(View view)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("Controls");
                GetSectionLayout(writer, view, (SectionLayout)view.Canvas.Layout, string.Empty);
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }
            return sb.ToString();
        }

        /// <summary>
        /// This is a nifty method that checks the current state of the element
        /// to see if it is missing the init event.  If it is it will add the event
        /// at the correct level, determined by if it needs to be under inherited.
        /// </summary>
        internal Authoring.Eventing.Event UpdateStateInitialize(State state, Form form, Guid instanceID, Authoring.View view, AuthoringHelper authHelper, RuleHelper helper)
        {
            // addInit records that the form's Init rule event has been found. Only the first such
            // event is examined and later matches are ignored. initEvent is the event that holds
            // the init action and is returned.
            bool addInit = false;
            Authoring.Eventing.Event initEvent = null;

            foreach (Authoring.Eventing.Event e in state.Events)
            {
                // Every rule event gets fresh RuleFriendlyName and Location properties, not only
                // the Init event.
                if (e.EventType == Authoring.Eventing.EventType.Rule)
                {
                    RuleHelper.Context context = helper.GetRuleContext(e);
                    e.Properties["RuleFriendlyName"] = context.RuleFriendlyName;
                    e.Properties["Location"] = context.Location;
                }

                // To match, an event must have the form as its source, be of Rule type, carry the
                // form's Guid as source and be named "Init".
                if (!addInit
                    && e.SourceType == Authoring.Eventing.EventSourceType.Form
                    && e.EventType == Authoring.Eventing.EventType.Rule
                    && e.SourceGuid == form.Guid && e.Name == "Init")
                {
                    bool foundInit = false;

                    foreach (Authoring.Eventing.Handler handler in e.Handlers)
                    {
                        foreach (Authoring.Eventing.Action action in handler.Actions)
                        {
                            // An existing action counts only if it is a Pre Instance action for
                            // this instanceID with Method "Init" and a ViewID equal to the view
                            // Guid, ignoring case. The break below leaves only the inner loop;
                            // foundInit stays true either way.
                            if (action.ActionType == Authoring.Eventing.ActionType.Instance
                                && action.ExecutionType == Authoring.Eventing.ActionExecutionType.Pre
                                && action.InstanceGuid == instanceID
                                && action.Properties["Method"] == "Init")
                            {
                                if (action.Properties["ViewID"].ToLower() == view.Guid.ToString().ToLower())
                                {
                                    foundInit = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!foundInit)
                    {
                        Authoring.Eventing.Handler handler = null;

                        // With no handlers a new one is added. Otherwise the last handler is
                        // reused, unless it has conditions or any NavigateToURL action, in which
                        // case a new handler is appended. For example, a last handler with no
                        // conditions and no actions is reused, but one whose actions include
                        // NavigateToURL is not.
                        if (e.Handlers.Count == 0)
                        {
                            // For a non-base state, !state.IsBase makes the new handler a
                            // reference carrying the definition Guid last recorded by authHelper.
                            handler = authHelper.GetNewHandler(!state.IsBase);
                            e.Handlers.Add(handler);
                        }
                        else if (e.Handlers.Count > 0)
                        {
                            handler = e.Handlers[e.Handlers.Count - 1];

                            if (handler.Conditions.Count > 0)
                            {
                                handler = authHelper.GetNewHandler(!state.IsBase);
                                e.Handlers.Add(handler);
                            }
                            else if (handler.Actions.Count > 0)
                            {
                                foreach (Authoring.Eventing.Action existingAction in handler.Actions)
                                {
                                    if (existingAction.ActionType == Authoring.Eventing.ActionType.NavigateToURL)
                                    {
                                        handler = authHelper.GetNewHandler(!state.IsBase);
                                        e.Handlers.Add(handler);
                                        break;
                                    }
                                }
                            }
                        }

                        // The Method and ViewID properties added here are the ones the search
                        // above looks for, so a second call for the same instance and view finds
                        // this action and adds nothing.
                        Authoring.Eventing.Action init = authHelper.GetNewAction(!state.IsBase);
                        init.ActionType = Authoring.Eventing.ActionType.Instance;
                        init.ExecutionType = Authoring.Eventing.ActionExecutionType.Pre;
                        init.InstanceGuid = instanceID;
                        init.Properties.Add("Method", "Init", "Init", "Initialize");
                        init.Properties.Add("ViewID", view.Guid.ToString(), view.Name, view.DisplayName);
                        handler.Actions.Add(init);
                    }

                    initEvent = e;

                    addInit = true;
                }
            }

            // No Init event was found, so a new one is built with a handler and the init action,
            // appended to the state, and given the same rule context properties as existing rule
            // events.
            if (!addInit)
            {
                Authoring.Eventing.Event e = authHelper.GetNewEvent(!state.IsBase);

                e.SourceType = Authoring.Eventing.EventSourceType.Form;
                e.SourceGuid = form.Guid;
                e.EventType = Authoring.Eventing.EventType.Rule;
                e.Name = "Init";

                // Handlers[0] below needs at least one handler to exist.
                if (e.Handlers.Count == 0)
                {
                    e.Handlers.Add(authHelper.GetNewHandler(!state.IsBase));
                }

                Authoring.Eventing.Action init = authHelper.GetNewAction(!state.IsBase);
                init.ActionType = Authoring.Eventing.ActionType.Instance;
                init.ExecutionType = Authoring.Eventing.ActionExecutionType.Pre;
                init.InstanceGuid = instanceID;
                init.Properties.Add("Method", "Init", "Init", "Initialize");
                init.Properties.Add("ViewID", view.Guid.ToString(), view.Name, view.DisplayName);
                e.Handlers[0].Actions.Add(init);

                state.Events.Add(e);

                RuleHelper.Context context = helper.GetRuleContext(e);
                e.Properties["RuleFriendlyName"] = context.RuleFriendlyName;
                e.Properties["Location"] = context.Location;

                initEvent = e;
            }

            return initEvent;
        }

        /// <summary>
        /// Adds init actions for a view instance to every state of the form and returns only the
        /// events it touched, in stubbed form. The form is destubbed first, merged with the view's
        /// own events when the view has a base or default state, then analyzed. Its base state is
        /// updated before each non-base state, and the form is stubbed again with the init events
        /// kept.
        /// </summary>
        internal string GetViewEvents(Form form, Guid viewId, Guid instanceID)
        {
            //DE-stub the form so we can DeStub it and add the new init events
            EventStubHelper helper = new EventStubHelper(true);
            helper.DeStub(form);

            using (FormsManager manager = ConnectionClass.GetFormsManager())
            {
                // An empty definition throws an error that names the view id.
                string definition = manager.GetViewDefinition(viewId);

                if (string.IsNullOrEmpty(definition))
                {
                    throw new Exception(string.Format(Resources.ExceptionHandler.ViewNotFound, viewId));
                }

                Authoring.View view = new Authoring.View(definition);

                // The merge is skipped when the view has neither a base state nor a default state.
                if (view.BaseState != null || view.DefaultState != null)
                {
                    Authoring.Eventing.Helper.Merge(view, form, instanceID, Guid.Empty, false);
                }

                RuleHelper ruleHelper = ConnectionClass.GetRuleHelper(Global.EnabledFeatures);

                using (Analyzer analyzer = ConnectionClass.GetAnalyzer(manager.Connection, Global.EnabledFeatures))
                {
                    analyzer.Analyze(form, true, null, null, true);
                }

                AuthoringHelper authHelper = new AuthoringHelper();

                // The base state must go first. What it newly creates is non-reference, and those
                // definition Guids are what the references in later states copy. If the base state
                // already held its init action, nothing is recorded and references get Guid.Empty.
                Authoring.Eventing.Event initEvent = UpdateStateInitialize(form.BaseState, form, instanceID, view, authHelper, ruleHelper);
                // Each init event is registered with the stub helper before Stub runs below.
                helper.AddEventToKeep(initEvent);

                foreach (State state in form.States)
                {
                    if (!state.IsBase)
                    {
                        initEvent = UpdateStateInitialize(state, form, instanceID, view, authHelper, ruleHelper);
                        helper.AddEventToKeep(initEvent);
                    }
                }                

                // The manager connection is released inside the using block, after analysis and
                // updates are done.
                ConnectionClass.Cleanup(manager.Connection);
            }

            helper.Stub(form);

            // Only the events the helper reports as added are returned, not the whole form.
            return helper.GetAddedEvents(form);
        }


        /// <summary>
        /// Creates eventing objects for a chain of states. Each non-reference handler, event or
        /// action records its DefinitionGuid for its kind. Each reference object is marked
        /// IsReference and IsInherited and copies the last recorded Guid for its kind, or
        /// Guid.Empty if none has been recorded. GetViewEvents uses one instance across all states
        /// of one call.
        /// </summary>
        internal class AuthoringHelper
        {
            /// <summary>
            /// These hold the last recorded non-reference definition Guid for handlers, events and
            /// actions.
            /// </summary>
            private Guid _handlerDefinitionGuid;
            private Guid _eventDefinitionGuid;
            private Guid _actionDefinitonGuid;

            public AuthoringHelper()
            {
                _handlerDefinitionGuid = Guid.Empty;
                _eventDefinitionGuid = Guid.Empty;
                _actionDefinitonGuid = Guid.Empty;
            }

            public Authoring.Eventing.Handler GetNewHandler(bool isReference = false)
            {
                Authoring.Eventing.Handler h = new Authoring.Eventing.Handler();

                if (isReference)
                {
                    h.IsReference = true;
                    h.IsInherited = true;
                    h.DefinitionGuid = _handlerDefinitionGuid;
                }
                else
                {
                    _handlerDefinitionGuid = h.DefinitionGuid;
                }

                return h;
            }

            public Authoring.Eventing.Event GetNewEvent(bool isReference = false)
            {
                Authoring.Eventing.Event e = new Authoring.Eventing.Event();

                if (isReference)
                {
                    e.IsReference = true;
                    e.IsInherited = true;
                    e.DefinitionGuid = _eventDefinitionGuid;
                }
                else
                {
                    _eventDefinitionGuid = e.DefinitionGuid;
                }

                return e;
            }

            public Authoring.Eventing.Action GetNewAction(bool isReference = false)
            {
                Authoring.Eventing.Action a = new Authoring.Eventing.Action();

                if (isReference)
                {
                    a.IsReference = true;
                    a.IsInherited = true;
                    a.DefinitionGuid = _actionDefinitonGuid;
                }
                else
                {
                    _actionDefinitonGuid = a.DefinitionGuid;
                }

                return a;
            }
        }

        /// <summary>
        /// Writes &lt;Expressions&gt; with an ID and Name for each of the view's control
        /// expressions, as a fragment the caller splices in raw.
        /// </summary>
        private string GetViewExpressions(View view)
        {
            StringBuilder sb = new StringBuilder();

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("Expressions");
                foreach(ControlExpression controlExpression in view.Expressions)
                {
                    writer.WriteStartElement("Expression");
                    writer.WriteAttributeString("ID", controlExpression.Guid.ToString());
                    writer.WriteAttributeString("Name", controlExpression.Name);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Fetches the view and throws ViewDoesNotExistException with the request path when none is
        /// returned. The client is disposed before the overload below builds the XML.
        /// </summary>
        private string GetViewInfo(string formXml, Guid viewId, Guid instanceID, string virtualPath, bool getEvents)
        {
            View view = null;
            using (FormsClient client = ConnectionClass.GetFormsClient())
            {
                view = client.GetView(viewId);

                if (view == null)
                {
                    throw new ViewDoesNotExistException(virtualPath);
                }
            }

            return GetViewInfo(formXml, view, viewId, instanceID, virtualPath, getEvents);

        }

        /// <summary>
        /// Builds the Item XML for a view. With getEvents, formXml is a whole form definition, and
        /// the result adds a validation status and the instance's init events. Without it, formXml
        /// is control XML whose first Properties node drives rendering.
        /// </summary>
        private string GetViewInfo(string formXml, View view, Guid viewId, Guid instanceID, string virtualPath, bool getEvents)
        {
            StringBuilder sb = new StringBuilder();
            bool hasErrors = false;

            // Validation runs only when events are requested. An exception from the analyzer is
            // logged and treated as no errors.
            if (getEvents)
            {
                using (FormsManager manager = ConnectionClass.GetFormsManager())
                {
                    string definition = manager.GetViewDefinition(viewId);

                    if (string.IsNullOrEmpty(definition))
                    {
                        throw new Exception(string.Format(Resources.ExceptionHandler.ViewNotFound, viewId));
                    }

                    using (Authoring.View originalView = new Authoring.View(definition))
                    {
                        using (Analyzer analyzer = ConnectionClass.GetAnalyzer(manager.Connection, Global.EnabledFeatures))
                        {
                            try
                            {
                                hasErrors = analyzer.ContainsErrors(originalView);
                            }
                            catch (Exception ex)
                            {
                                Logging.Instance.WriteToLog(LoggingCategoryType.Schema, ex.ToString(), LogType.FileAndEventLog);
                            }
                        }
                    }

                    ConnectionClass.Cleanup(manager.Connection);
                }
            }

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("ItemType", "View");
                writer.WriteAttributeString("Guid", viewId.ToString());

                // The attribute must be written before any child element, so the ValidationStatus
                // and SubType attributes come before the XML parsing below.
                if (hasErrors)
                {
                    writer.WriteAttributeString("ValidationStatus", "Warning");
                }
                

                XmlDocument xml = null;

                Form form = null;
                if (getEvents)
                {
                    XmlDocument xmlDoc = XmlHelper.CreateXmlDocument(formXml);

                    #region OmitEmptyAreas
                    // Areas with an empty ID whose first child node has no children are removed
                    // before the Form is built from the rewritten XML.
                    XmlNodeList areaList = xmlDoc.DocumentElement.SelectNodes("//Area[@ID='']") as XmlNodeList;
                    if (areaList != null)
                    {
                        foreach (XmlNode areaNode in areaList)
                        {
                            if (areaNode.ChildNodes[0].ChildNodes.Count == 0)
                            {
                                /* Remove empty areas */
                                areaNode.ParentNode.RemoveChild(areaNode);
                            }

                        }
                    }

                    formXml = xmlDoc.OuterXml;
                    #endregion OmitEmptyAreas

                    form = new Form(formXml);

                    // The instance's Item is looked up by instance ID first, then by view ID. Its
                    // ID attribute selects the matching Control's Properties; when there is none,
                    // xml stays null.
                    XmlNode item = xmlDoc.SelectSingleNode(string.Format("//Area/Items/Item[@ID='{0}']", instanceID.ToString()));
                    if (item == null)
                    {
                        item = xmlDoc.SelectSingleNode(string.Format("//Area/Items/Item[@ViewID='{0}']", viewId.ToString()));
                    }
                    XmlNode properties = xmlDoc.SelectSingleNode(string.Format("//Controls/Control[@ID={0}]/Properties", XmlHelper.XPathParameterEncode(item.Attributes["ID"].Value)));
                    if (properties != null)
                    {
                        xml = XmlHelper.CreateXmlDocument(properties.OuterXml);
                    }
                }
                else
                {
                    // Without events, the first Properties node in document order in formXml
                    // supplies the rendering properties.
                    xml = XmlHelper.CreateXmlDocument(XmlHelper.CreateXmlDocument(formXml).SelectSingleNode("//Properties").OuterXml);
                }

                writer.WriteAttributeString("SubType", view.Type.ToString());
                writer.WriteStartElement("DisplayName");
                writer.WriteCData(view.DisplayName);
                writer.WriteEndElement();
                writer.WriteStartElement("Name");
                writer.WriteCData(view.Name);
                writer.WriteEndElement();
                writer.WriteStartElement("Description");
                writer.WriteCData(view.Description);
                writer.WriteEndElement();
                writer.WriteStartElement("Content");
                writer.WriteCData(GetViewContent(view, xml));
                writer.WriteEndElement();
                writer.WriteStartElement("IsSystem");
                writer.WriteCData(Convert.ToString(view.IsSystem));
                writer.WriteEndElement();

                // InstanceID is written only for a non-empty instance Guid.
                if (instanceID != Guid.Empty)
                {
                    writer.WriteElementString("InstanceID", instanceID.ToString());
                }

                if (view.Parameters.Count > 0)
                {
                    writer.WriteStartElement("Parameters");
                    foreach (ViewParameter param in view.Parameters)
                    {
                        writer.WriteStartElement("Parameter");
                        writer.WriteAttributeString("Name", param.Name);
                        writer.WriteAttributeString("DataType", param.DataType.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                // The event fragment comes first, followed by controls, source fields and
                // expressions. All of them are written raw, without escaping.
                if (getEvents)
                {
                    writer.WriteRaw(GetViewEvents(form, viewId, instanceID));
                }

                writer.WriteRaw(GetViewControls(view));
                writer.WriteRaw(GetViewSourceFields(view));
                writer.WriteRaw(GetViewExpressions(view));

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes a Source element with its fields for the view's main source. A view without a
        /// source writes no Source element, but the SmartObject manager is still opened and
        /// released.
        /// </summary>
        private string GetViewSourceFields(View view)
        {
            StringBuilder sb = new StringBuilder();

            var objMgr = ConnectionClass.GetSmartObjectManager();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                if (view.Source != null)
                {
                    writer.WriteStartElement("Source");
                    writer.WriteAttributeString("ID", view.Source.SourceID);
                    writer.WriteAttributeString("Name", view.Source.Name);
                    writer.WriteAttributeString("SourceType", view.Source.SourceType.ToString());
                    // The SourceID must parse as a Guid. DisplayName is written only when the
                    // SmartObject information is found.
                    SmartObjectInfo info = objMgr.GetSmartObjectInfo(System.Guid.Parse(view.Source.SourceID));
                    if (info != null)
                    {
                        writer.WriteStartElement("DisplayName");
                        writer.WriteCData(info.Metadata.DisplayName);
                        writer.WriteEndElement();
                    }
                    writer.WriteStartElement("Fields");
                    foreach (Field field in view.Source.Fields)
                    {
                        writer.WriteStartElement("Field");
                        writer.WriteAttributeString("ID", field.Guid.ToString());
                        writer.WriteAttributeString("DataType", field.DataType.ToString());
                        writer.WriteAttributeString("Name", field.FieldName);
                        writer.WriteString(field.Name);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.Flush();
                writer.Close();
            }

            ConnectionClass.Cleanup(objMgr);
            return sb.ToString();
        }

        /// <summary>
        /// Changes only the display name of a stored form, leaving its system name as it was, and
        /// redeploys it with DeployForms. A missing definition throws an error that names the form
        /// id.
        /// </summary>
        private void RenameForm(Guid formId, string formName)
        {
            using (FormsManager manager = ConnectionClass.GetFormsManager())
            {
                string definition = manager.GetFormDefinition(formId);

                if (string.IsNullOrEmpty(definition))
                {
                    throw new Exception(string.Format(Resources.ExceptionHandler.FormNotFound, formId));
                }

                using (Form form = new Form(definition))
                {
                    form.DisplayName = formName;
                    manager.DeployForms(form.ToXml());
                }
            }
        }

        /// <summary>
        /// Rebuilds a form from designer XML, destubs its events, copies flags from the Form
        /// control, sets its render version and translation keys, and deploys it without check-in.
        /// It returns the form's translations XML.
        /// </summary>
        private string SaveForm(string definitionXml, string categoryPath)
        {
            using (Form form = new Form())
            {
                form.FromXml(definitionXml);

                //destub if we are stubbed
                EventStubHelper helper = new EventStubHelper(false);
                helper.DeStub(form);

                //set extra form flags
                SetFormFlags(form);

                // Set RenderVersion
                if (form.RenderVersion < 3)
                {
                    // Only versions below 3 are changed. For example, version 1 with custom
                    // content becomes 2, version 1 without it becomes 3, and version 3 or above
                    // stays as it is.
                    bool hasCustomContent = CustomContentDetection.Instance.HasCustomContent(form);
                    form.RenderVersion = hasCustomContent ? 2 : 3;
                }

                // Keys are generated before the definition is serialized for deploy and before
                // Translations is read for the result.
                form.GenerateTranslationKeys();

                using (FormsManager manager = ConnectionClass.GetFormsManager())
                {
                    // An empty category path is deployed as null, and the form is never checked in
                    // here.
                    manager.Deploy(form.ToXml(), categoryPath == "" ? null : categoryPath, false);

                    DesignerFramework framework = new DesignerFramework();
                    // The recent-categories list is updated with the path as received, even when
                    // it is empty.
                    framework.UpdateRecentUserCategories(categoryPath);
                }

                return form.Translations.ToXml();
            }
        }

        /// <summary>
        /// Copies the IsAnonymous, IsOffline and IsApplication values from the first control whose
        /// type is "Form", ignoring case. XmlConvert.ToBoolean accepts "true", "false", "1" and "0"
        /// and throws on other text. A property that is absent leaves its flag unchanged, and
        /// IsUserModified is set even when no Form control exists.
        /// </summary>
        private static void SetFormFlags(Form form)
        {
            // Form specific settings are stored in the control properties
            // for the form control (the first control in the form definition)
            foreach (Authoring.Control control in form.Controls)
            {
                if (control.Type.Equals("Form", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (Authoring.Property property in control.Properties)
                    {
                        switch (property.Name)
                        {
                            case "IsAnonymous":
                                form.IsAnonymous = System.Xml.XmlConvert.ToBoolean(property.Value);
                                break;
                            case "IsOffline":
                                form.IsOffline = System.Xml.XmlConvert.ToBoolean(property.Value);
                                break;
                            case "IsApplication":
                                form.IsApplication = System.Xml.XmlConvert.ToBoolean(property.Value);
                                break;
                            default: break;
                        }
                    }

                    break;
                }
            }

            form.IsUserModified = true;
        }

        /// <summary>
        /// Custom Exception
        /// </summary>
        private sealed class ViewDoesNotExistException : Exception
        {
            /// <summary>
            /// The message is the "ViewDoesNotExist" local resource for the given virtual path.
            /// </summary>
            internal ViewDoesNotExistException(string virtualPath)
                : base(HttpContext.GetLocalResourceObject(virtualPath, "ViewDoesNotExist").ToString())
            { }
        }
    }
}
