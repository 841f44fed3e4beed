/*
 * Builds trees of Item objects that describe SmartObjects, forms, views, control types, workflow
 * processes and fixed system events, for callers that pass a ResultTypes bit mask saying which
 * kinds of detail to include. Public GetItems and Load overloads pick a target kind and hand off
 * to private Get…Results builders. Those builders read summary data from management explorers and
 * pull heavier detail objects only when a requested flag needs them. All server objects are
 * created lazily and cached on the instance through Get… accessors that share one BaseAPI
 * connection, so an instance holds live connections for as long as it is used. Separate helpers
 * resolve names and GUIDs, produce unique system names, fill in validation display values and mark
 * unresolved condition items in a form definition XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Eventing;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Management.BaseClasses;
using SourceCode.SmartObjects.Management.Criteria;
using SourceCode.Workflow.Management;
using AssociatedProperty = SourceCode.SmartObjects.Authoring.AssociatedProperty;
using ControlTypeCategory = SourceCode.Forms.Client.ControlTypeCategory;
using ControlTypeMethod = SourceCode.Forms.Management.ControlTypeMethod;
using ControlTypeMethodParameter = SourceCode.Forms.Management.ControlTypeMethodParameter;
using FormParameter = SourceCode.Forms.Management.FormParameter;
using State = SourceCode.Forms.Management.State;
using StateCollection = SourceCode.Forms.Management.StateCollection;
using ViewParameter = SourceCode.Forms.Management.ViewParameter;
using ViewType = SourceCode.Forms.Management.ViewType;

namespace SourceCode.Forms.Utilities
{
    public class FormsHelper
    {
        /// <summary>
        /// Names accepted by IsViewSystemMethod. The set is built with OrdinalIgnoreCase, so "init"
        /// and "INIT" match as well as "Init". GetViewSystemItem uses a case-sensitive switch and
        /// has no case for "ServerPreRender", so a name can pass this set and still get null from
        /// that method.
        /// </summary>
        internal static System.Collections.Generic.HashSet<string> ViewSystemMethods { get; } =
            new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
            {
                "Init", "Clear", "Collapse", "Expand", "PostInit", "OnError", "ListRefresh", "ListClick", "ListDoubleClick", "ListExportExcel", "ListItemAdded", "ListItemRemoved", "ListItemChanged", "ListRowAdded", "AddItem", "EditItem", "RemoveItem", "AcceptItem", "CancelItem", "Closed", "WorkflowActioned", "WorkflowSubmit", "ServerPreRender"
            };

        /// <summary>
        /// Server connection string kept from the string constructor. GetConnection opens a BaseAPI
        /// connection with it on first use, and GetWorkflowClient opens a workflow connection with
        /// it when no factory function was supplied.
        /// </summary>
        string _connectionString;
        /// <summary>
        /// Shared BaseAPI connection. It is either passed in by a constructor or opened lazily by
        /// GetConnection, and every lazily created manager and client below gets its Connection
        /// from it.
        /// </summary>
        SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection _connection;
        /// <summary>
        /// Lazily created server objects, each built on first call to its Get… accessor and reused
        /// afterwards. Code that reads _wsManager directly depends on GetFormsManager having run
        /// first on this instance.
        /// </summary>
        SmartObjectManagementServer _soManager;
        SmartObjectClientServer _soClient;
        FormsManager _wsManager;
        FormsClient _wsClient;
        /// <summary>
        /// Workflow client connection, cached by GetWorkflowClient after it is taken from
        /// _wfClientFunction or opened with _connectionString.
        /// </summary>
        SourceCode.Workflow.Client.Connection _wfClient;
        WorkflowManagementServer _wfManager;
        /// <summary>
        /// Optional factory that supplies the workflow client connection. It is only invoked once,
        /// on the first GetWorkflowClient call, because the result is cached in _wfClient.
        /// </summary>
        System.Func<SourceCode.Workflow.Client.Connection> _wfClientFunction;
        /// <summary>
        /// Feature names given at construction, never null after the private constructor runs.
        /// </summary>
        HashSet<string> _enabledFeatures;

        /// <summary>
        /// Shared by every public constructor through this(...), so a null enabledFeatures argument
        /// becomes an empty set.
        /// </summary>
        private FormsHelper(HashSet<string> enabledFeatures)
        {
            _enabledFeatures = enabledFeatures ?? new HashSet<string>();
        }

        /// <summary>
        /// Stores the string only. No connection is opened until the first accessor such as
        /// GetSmartObjectManagementServer or GetFormsManager calls GetConnection.
        /// </summary>
        public FormsHelper(string connectionString, HashSet<string> enabledFeatures = null) : this(enabledFeatures)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Uses an existing BaseAPI connection, so GetConnection never opens its own.
        /// </summary>
        public FormsHelper(SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection, HashSet<string> enabledFeatures = null) : this(enabledFeatures)
        {
            _connection = connection;
        }

        /// <summary>
        /// Like the connection-only constructor, but GetWorkflowClient will call
        /// workflowConnectionFunction instead of opening a workflow connection from a connection
        /// string.
        /// </summary>
        public FormsHelper(SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection, System.Func<SourceCode.Workflow.Client.Connection> workflowConnectionFunction, HashSet<string> enabledFeatures = null) : this(enabledFeatures)
        {
            _connection = connection;
            _wfClientFunction = workflowConnectionFunction;
        }
        #region Public members
        /// <summary>
        /// Replaces item.Items with the children the given resultTypes ask for, picking the builder
        /// by item.ItemType. A null item or ResultTypes.None leaves the item untouched. Any
        /// ItemType not listed in the switch still clears the existing children and adds nothing.
        /// </summary>
        public void Load(Item item, ResultTypes resultTypes)
        {
            if (item != null && resultTypes != ResultTypes.None)
            {
                var results = new ItemCollection();

                // Object, Form, View and ControlType builders return one wrapper item per target,
                // so [0].Items takes the children of that single wrapper instead of nesting the
                // wrapper under the item.
                switch (item.ItemType)
                {
                    case ItemType.Object:
                        results.AddRange(GetSmartObjectResults(item.Guid, resultTypes)[0].Items);
                        break;
                    case ItemType.Method:
                        // A method item has no GUID of its own here, so the owning SmartObject
                        // GUID comes from item.Parent and the method is found by item.Name.
                        // GetMethodResults returns the input and return property items directly,
                        // with no wrapper.
                        results.AddRange(GetMethodResults(item.Parent.Guid, item.Name, resultTypes));
                        break;
                    case ItemType.Form:
                        // includeHidden is true, so the form is fetched by GUID through
                        // FormsManager.GetForm and not through the explorer, which lists only
                        // active forms.
                        results.AddRange(GetFormResults(new Guid[] { item.Guid }, resultTypes, true)[0].Items);
                        break;
                    case ItemType.View:
                        results.AddRange(GetViewResults(new Guid[] { item.Guid }, resultTypes, true)[0].Items);
                        break;
                    case ItemType.ControlType:
                        // Control types are looked up by name, not GUID.
                        results.AddRange(GetControlTypeResults(new string[] { item.Name }, resultTypes)[0].Items);
                        break;
                }

                // Children are cleared only after all results are built, so a builder that throws
                // leaves the old children in place.
                item.Items.Clear();
                item.Items.AddRange(results);
            }
        }

        /// <summary>
        /// Looks up a localized string through SR by key.
        /// </summary>
        public string GetResource(string resourceName)
        {
            return SR.GetString(resourceName);
        }

        /// <summary>
        /// Returns only the names whose resource value is non-empty, so unknown keys are left out
        /// instead of being mapped to empty strings. A name listed twice with a value makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> GetResources(string[] resourceNames)
        {
            var resources = new System.Collections.Generic.Dictionary<string, string>();

            foreach (var resourceName in resourceNames)
            {
                var value = GetResource(resourceName);

                if (!string.IsNullOrEmpty(value))
                {
                    resources.Add(resourceName, value);
                }
            }

            return resources;
        }

        /// <summary>
        /// Collects items for every category whose flags appear in resultTypes, appending each
        /// group in a fixed order: SmartObjects, forms, views, control types, enums, workflow, then
        /// parameter events. No target is given, so each builder lists everything it can reach.
        /// resultFlags is only passed to the workflow builder, where ResultFlags.Client switches to
        /// the client connection.
        /// </summary>
        public ItemCollection GetItems(ResultTypes resultTypes, ResultFlags resultFlags = ResultFlags.None)
        {
            var results = new ItemCollection();

            if ((resultTypes & (ResultTypes.Objects | ResultTypes.ObjectProperties | ResultTypes.ObjectMethods)) != 0)
            {
                results.AddRange(GetSmartObjectResults(null, resultTypes));
            }

            // When any form-content flag is set, GetFormResults adds FormEvents per form. Only
            // when FormEvents is requested with no other form flag does the else branch add the
            // four form system events once at top level.
            if ((resultTypes & (ResultTypes.Forms | ResultTypes.FormPanels | ResultTypes.FormViews | ResultTypes.FormStates | ResultTypes.FormControls | ResultTypes.FormListingControls | ResultTypes.FormParameters)) != 0)
            {
                results.AddRange(GetFormResults(null, resultTypes, true));
            }
            else if ((resultTypes & ResultTypes.FormEvents) != 0)
            {
                results.AddRange(GetFormSystemEvents(resultTypes));
            }

            // The same pattern for views. With Views set, view system events are attached inside
            // each view item. With only ViewMethods or ViewEvents, GetViewSystemEvents(null, …)
            // adds the full set of view methods and list events once at top level, because a null
            // view type matches every type-specific group.
            if ((resultTypes & ResultTypes.Views) != 0)
            {
                results.AddRange(GetViewResults(null, resultTypes, true));
            }
            else if ((resultTypes & (ResultTypes.ViewMethods | ResultTypes.ViewEvents)) != 0)
            {
                results.AddRange(GetViewSystemEvents(null, resultTypes));
            }

            // Control types are listed without a name filter, so every registered control type is
            // returned.
            if ((resultTypes & (ResultTypes.ControlTypes | ResultTypes.ControlTypeEvents | ResultTypes.ControlMethods | ResultTypes.ControlMethodParameters)) != 0)
            {
                results.AddRange(GetControlTypeResults(null, resultTypes));
            }

            // ActionItemState values become items named after the enum member names, with no
            // localization.
            if ((resultTypes & ResultTypes.ActionItemStates) != 0)
            {
                results.AddRange(GetEnumResults(typeof(ActionItemState), ItemType.ActionItemState));
            }

            if ((resultTypes & ResultTypes.ActionExecutionTypes) != 0)
            {
                // Unlike ActionItemStates, execution types and render modes get localized display
                // names for the members those helpers know.
                results.AddRange(GetExecutionTypes());
            }

            if ((resultTypes & ResultTypes.RenderModes) != 0)
            {
                results.AddRange(GetRenderModes());
            }

            // Any workflow flag triggers the workflow builder with no path filter.
            // GetWorkflowResults itself only produces output when ProcessFolders, ProcessSets or
            // Processes is also set.
            if ((resultTypes & (ResultTypes.ProcessFolders | ResultTypes.ProcessSets | ResultTypes.Processes | ResultTypes.ProcessDataFields | ResultTypes.ProcessXmlFields | ResultTypes.ProcessProperties | ResultTypes.ActivityDataFields | ResultTypes.ActivityXmlFields)) != 0)
            {
                results.AddRange(GetWorkflowResults(null, resultTypes, resultFlags));
            }

            // Adds one standalone OnChange item. Its ItemType is FormParameterEvent if
            // FormParameterEvents is set, otherwise ViewParameterEvent.
            if ((resultTypes & (ResultTypes.ViewParameterEvents | ResultTypes.FormParameterEvents)) != 0)
            {
                results.AddRange(GetFormViewParameterResults(resultTypes));
            }

            return results;
        }

        /// <summary>
        /// A single GUID defaults includeHidden to true, so an inactive form or view can still be
        /// loaded by its GUID. The array overload below defaults to false.
        /// </summary>
        public ItemCollection GetItems(TargetType targetType, Guid targetGuid, ResultTypes resultTypes)
        {
            return GetItems(targetType, targetGuid, resultTypes, true);
        }

        /// <summary>
        /// Wraps the single GUID in an array for forms and views. SmartObjects use the single-GUID
        /// builder, which looks up one object through GetSmartObjectInfo. Any other target type
        /// throws NotSupportedException with the target type and method signature in the message.
        /// </summary>
        public ItemCollection GetItems(TargetType targetType, Guid targetGuid, ResultTypes resultTypes, bool includeHidden)
        {
            var results = new ItemCollection();

            switch (targetType)
            {
                case TargetType.Object:
                    results.AddRange(GetSmartObjectResults(targetGuid, resultTypes));
                    break;
                case TargetType.Form:
                    results.AddRange(GetFormResults(new Guid[] { targetGuid }, resultTypes, includeHidden));
                    break;
                case TargetType.View:
                    results.AddRange(GetViewResults(new Guid[] { targetGuid }, resultTypes, includeHidden));
                    break;
                default:
                    throw new NotSupportedException(string.Format(Resources.Error.NotSupportTargetType, targetType, "GetItems(TargetType, Guid, ResultTypes)"));
            }

            return results;
        }

        /// <summary>
        /// An array defaults includeHidden to false, so forms and views come from the explorer,
        /// which lists only active ones.
        /// </summary>
        public ItemCollection GetItems(TargetType targetType, Guid[] targetGuids, ResultTypes resultTypes)
        {
            return GetItems(targetType, targetGuids, resultTypes, false);
        }

        /// <summary>
        /// With a null or empty array, the SmartObject, form and view builders fall back to listing
        /// every item through their explorers.
        /// </summary>
        public ItemCollection GetItems(TargetType targetType, Guid[] targetGuids, ResultTypes resultTypes, bool includeHidden)
        {
            var results = new ItemCollection();

            switch (targetType)
            {
                case TargetType.Object:
                    results.AddRange(GetSmartObjectResults(targetGuids, resultTypes));
                    break;
                case TargetType.Form:
                    results.AddRange(GetFormResults(targetGuids, resultTypes, includeHidden));
                    break;
                case TargetType.View:
                    results.AddRange(GetViewResults(targetGuids, resultTypes, includeHidden));
                    break;
                default:
                    throw new NotSupportedException(string.Format(Resources.Error.NotSupportTargetType, targetType, "GetItems(TargetType, Guid, ResultTypes)"));
            }

            return results;
        }

        /// <summary>
        /// Only ControlType can be targeted by name; every other target type throws
        /// NotSupportedException.
        /// </summary>
        public ItemCollection GetItems(TargetType targetType, string targetName, ResultTypes resultTypes)
        {
            var results = new ItemCollection();

            if (targetType == TargetType.ControlType)
            {
                results.AddRange(GetControlTypeResults(new string[] { targetName }, resultTypes));
            }
            else
            {
                throw new NotSupportedException(string.Format(Resources.Error.NotSupportTargetType, targetType, "GetItems(TargetType, string, ResultTypes)"));
            }

            return results;
        }

        /// <summary>
        /// targetName is a backslash-separated workflow path. "Sales\Orders\Approve\Review" becomes
        /// the segments Sales, Orders, Approve, Review, which GetWorkflowResults matches against
        /// folder path segments, then the process set name, then the activity name. A null
        /// targetName makes Split throw NullReferenceException when a workflow flag is set.
        /// </summary>
        public ItemCollection GetItems(string targetName, ResultTypes resultTypes, ResultFlags resultFlags = ResultFlags.None)
        {
            var results = new ItemCollection();

            if ((resultTypes & (ResultTypes.ProcessFolders | ResultTypes.ProcessSets | ResultTypes.Processes | ResultTypes.ProcessDataFields | ResultTypes.ProcessXmlFields | ResultTypes.ProcessProperties | ResultTypes.ActivityDataFields | ResultTypes.ActivityXmlFields)) != 0)
            {
                results.AddRange(GetWorkflowResults(targetName.Split('\\'), resultTypes, resultFlags));
            }

            return results;
        }

        /// <summary>
        /// Adds a DisplayValue child to each validation property node, holding the referenced
        /// validation pattern's name. Each node must have a Value child containing a GUID string,
        /// since new Guid throws FormatException on anything else. definitionXmlDoc must own the
        /// property nodes, because XmlNode.AppendChild rejects elements created by a different
        /// document.
        /// </summary>
        public void SetValidationPropertiesDisplayValues(XmlDocument definitionXmlDoc, XmlNodeList properties)
        {
            // All validation patterns are fetched once before the loop, so each property is
            // resolved by an in-memory GUID lookup instead of a server call.
            var validationPatterns = GetFormsClient().GetValidationPatterns();

            for (int i = 0; i < properties.Count; i++)
            {
                XmlNode property = properties[i];
                Guid patternGuid = new Guid(property.SelectSingleNode("Value").InnerXml);
                string displayValue;

                // An empty GUID means no pattern was chosen, so the display text is "(None)" and
                // the stored value is kept.
                if (patternGuid == Guid.Empty)
                {
                    displayValue = "(None)";
                }
                else
                {
                    var pattern = validationPatterns[patternGuid];

                    if (pattern == null)
                    {
                        // the referenced pattern no longer exists, so reset the value
                        property.SelectSingleNode("Value").InnerXml = Guid.Empty.ToString();
                        displayValue = "(None)";
                    }
                    else
                    {
                        displayValue = pattern.Name;
                    }
                }

                // DisplayValue is appended, not replaced, so calling this twice on the same nodes
                // leaves two DisplayValue elements on each.
                XmlElement displayValueElement = definitionXmlDoc.CreateElement("DisplayValue");
                displayValueElement.InnerText = displayValue;
                property.AppendChild(displayValueElement);
            }
        }

        /// <summary>
        /// Marks condition items in a form definition whose source control, expression or view
        /// field is no longer in the given lookups. The three collections are keyed by SourceID,
        /// and a null lookup result counts as missing. Nothing is removed; unresolved items and
        /// their conditions get Resolved="False", and conditions under an Event also get an Invalid
        /// design property.
        /// </summary>
        public void CheckFormDependencies(XmlDocument defintionXmlDoc, NameValueCollection controls, NameValueCollection fields, NameValueCollection expressions)
        {
            foreach (XmlNode n in defintionXmlDoc.SelectNodes("//Condition"))
            {
                // Items that carry SourceSubFormID belong to a subform, so the parent form's
                // lookups cannot judge them and they are skipped.
                XmlNodeList conditionItems = n.SelectNodes(".//Item[not(@SourceSubFormID)]");
                // Finds the enclosing Event, if any. It decides both whether a miss counts, since
                // subform events are skipped, and whether design properties can be set.
                XmlNode parentEventNode = n.SelectSingleNode("./ancestor::Event");

                foreach (XmlNode i in conditionItems)
                {
                    bool found = true;

                    // Only Control, Expression and ViewField sources are checked. Any other
                    // SourceType keeps found = true and is never marked unresolved.
                    switch (i.Attributes["SourceType"].Value)
                    {
                        case "Control":
                            if (controls[i.Attributes["SourceID"].Value] == null) found = false;
                            break;
                        case "Expression":
                            if (expressions[i.Attributes["SourceID"].Value] == null) found = false;
                            break;
                        case "ViewField":
                            if (fields[i.Attributes["SourceID"].Value] == null) found = false;
                            break;
                    }

                    // A miss is ignored when the enclosing event carries SubFormID, because the
                    // sources then belong to a subform. Conditions with no enclosing event are
                    // still marked.
                    if (!found && (parentEventNode == null || parentEventNode.Attributes["SubFormID"] == null))
                    {
                        // It is actually useful to leave this data in the definition, but invalidate the form
                        i.Attributes.Append(i.OwnerDocument.CreateAttribute("Resolved")).Value = "False";
                        n.Attributes.Append(n.OwnerDocument.CreateAttribute("Resolved")).Value = "False";

                        // A condition outside any Event gets only the Resolved attributes, because
                        // the design flag is only set when both the condition and its event can be
                        // flagged together.
                        if (parentEventNode != null)
                        {
                            SetDesignProperty(n, "Invalid", "true");
                            SetDesignProperty(parentEventNode, "Invalid", "true");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The ItemType enum name, for example "Form", is passed as the type string the forms
        /// manager expects.
        /// </summary>
        public Guid ResolveNameToGuid(string name, ItemType itemType)
        {
            return GetFormsManager().ResolveNameToGuid(name, itemType.ToString());
        }

        /// <summary>
        /// Searches all items, not only checked-out ones; see the three-argument overload.
        /// </summary>
        public string ResolveGuidToName(Guid guid, ItemType itemType)
        {
            return GetFormsManager().ResolveGuidToName(guid, itemType.ToString(), false);
        }

        public string ResolveGuidToName(Guid guid, ItemType itemType, bool searchCheckedOutOnly)
        {
            return GetFormsManager().ResolveGuidToName(guid, itemType.ToString(), searchCheckedOutOnly);
        }

        /// <summary>
        /// Uniqueness is decided by the forms manager from ConnectionClass, not the lazily created
        /// manager on this instance.
        /// </summary>
        public string GetUniqueViewSystemName(string requestedName)
        {
            return ConnectionClass.GetFormsManager().GetUniqueViewName(requestedName);
        }

        /// <summary>
        /// Builds a SmartObject system name from a display name. Every non-word character becomes
        /// an underscore, then numeric suffixes are tried until the server reports the name unique.
        /// For example "Order Line #2" becomes "Order_Line__2", and if that is taken,
        /// "Order_Line__2_1", then "Order_Line__2_2", and so on.
        /// </summary>
        public string GetUniqueSmartObjectSystemName(string displayName)
        {
            // displayName is overwritten with the sanitized text, so the suffixes in the loop are
            // added to the cleaned name rather than the original.
            string id = displayName = Regex.Replace(displayName, @"\W", "_");

            SmartObjectManagementServer so = ConnectionClass.GetSmartObjectManager();

            int i = 0;
            // Each pass makes one server round trip through IsSystemNameUniqueSmartObject.
            while (!so.IsSystemNameUniqueSmartObject(id))
            {
                i++;
                id = String.Format("{0}_{1}", displayName, i);
            }

            return id;
        }

        /// <summary>
        /// Returns whatever name the forms manager proposes for the requested form name, using the
        /// ConnectionClass forms manager.
        /// </summary>
        public string GetUniqueFormSystemName(string requestedName)
        {
            return ConnectionClass.GetFormsManager().GetUniqueFormName(requestedName);
        }

        public string GetUniqueStyleProfileSystemName(string requestedName)
        {
            return ConnectionClass.GetFormsManager().GetUniqueStyleProfileName(requestedName);
        }

        /// <summary>
        /// Makes a form name unique both on the server and among the given designer controls,
        /// compared case-insensitively. A free name is returned unchanged; otherwise digits are
        /// appended with no separator, so "Order" becomes "Order1", then "Order2".
        /// </summary>
        public string GetUniqueFormSystemName(string requestedName, SourceCode.Forms.Authoring.ControlCollection controls)
        {
            FormsManager manager = ConnectionClass.GetFormsManager();

            // If the server's proposed name equals the request ignoring case, the name is free on
            // the server. It is still rejected when a control in the collection already uses it.
            if (manager.GetUniqueFormName(requestedName).Equals(requestedName, StringComparison.InvariantCultureIgnoreCase) && !ControlNameExistsInControlsCollection(requestedName, controls))
            {
                return requestedName;
            }
            else
            {
                int i = 0;
                string unique;
                // The first pass, with i = 0, tests the bare name again, this time through
                // CheckFormExists, before any number is appended.
                do
                {
                    // add number to end of name and test for uniqueness
                    unique = requestedName + (i == 0 ? "" : i.ToString());
                    i++;
                }
                while (ControlNameExistsInControlsCollection(unique, controls) || manager.CheckFormExists(unique));

                return unique;
            }
        }

        /// <summary>
        /// The four Does…ExistInCategory methods differ only in the category data type passed to
        /// the shared check below.
        /// </summary>
        public bool DoesViewDisplayNameExistInCategory(string displayName, int categoryId)
        {
            return DoesObjectDisplayNameExistInCategory(displayName, categoryId, SourceCode.Categories.Client.CategoryServer.dataType.View);
        }

        public bool DoesFormDisplayNameExistInCategory(string displayName, int categoryId)
        {
            return DoesObjectDisplayNameExistInCategory(displayName, categoryId, SourceCode.Categories.Client.CategoryServer.dataType.Form);
        }

        public bool DoesSmartObjectDisplayNameExistInCategory(string displayName, int categoryId)
        {
            return DoesObjectDisplayNameExistInCategory(displayName, categoryId, SourceCode.Categories.Client.CategoryServer.dataType.SmartObject);
        }

        public bool DoesStyleProfileDisplayNameExistInCategory(string displayName, int categoryId)
        {
            return DoesObjectDisplayNameExistInCategory(displayName, categoryId, SourceCode.Categories.Client.CategoryServer.dataType.StyleProfile);
        }

        bool DoesObjectDisplayNameExistInCategory(string displayName, int categoryId, SourceCode.Categories.Client.CategoryServer.dataType dataType)
        {
            // Passes fixed leading and trailing arguments to the category server's
            // ValidateCategoryData and returns its result as is.
            return ConnectionClass.GetCategoryClient().ValidateCategoryData(1, categoryId, displayName, dataType, false);
        }
        #endregion

        #region Private GetResults methods
        /// <summary>
        /// Linear, case-insensitive name search that stops at the first match. An empty collection
        /// returns false. A null controls argument makes controls.Count throw
        /// NullReferenceException.
        /// </summary>
        private bool ControlNameExistsInControlsCollection(string name, SourceCode.Forms.Authoring.ControlCollection controls)
        {
            bool nameExists = false;
            for (int i = 0; i < controls.Count && !nameExists; i++)
            {
                if (controls[i].Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    nameExists = true;
                }
            }
            return nameExists;
        }

        /// <summary>
        /// Builds at most one SmartObject item. A null info from GetSmartObjectInfo gives an empty
        /// collection. The detailed SmartObject is fetched only when method property or parameter
        /// flags are set, and the definition only when ObjectAssociations is set, so simple
        /// listings avoid those extra server calls.
        /// </summary>
        private ItemCollection GetSmartObjectResults(Guid targetGuid, ResultTypes resultTypes)
        {
            var results = new ItemCollection();
            var objectInfo = GetSmartObjectManagementServer().GetSmartObjectInfo(targetGuid);

            if (objectInfo != null)
            {
                SmartObject objectDetail = null;
                SmartObjectDefinition objectDefinition = null;

                if ((resultTypes & (ResultTypes.MethodRequiredProperties | ResultTypes.MethodOptionalProperties | ResultTypes.MethodResultProperties | ResultTypes.MethodRequiredParameters | ResultTypes.MethodOptionalParameters)) != 0)
                {
                    objectDetail = GetSmartObjectClientServer().GetSmartObject(objectInfo.Guid);
                }

                if ((resultTypes & ResultTypes.ObjectAssociations) != 0)
                {
                    var soDefX = GetSmartObjectManagementServer().GetSmartObjectDefinition(objectInfo.Guid);
                    // An empty definition string leaves objectDefinition null, and
                    // GetSmartObjectItem then skips the associations.
                    if (!string.IsNullOrEmpty(soDefX))
                    {
                        objectDefinition = SmartObjectDefinition.Create(soDefX);
                    }
                }

                results.Add(GetSmartObjectItem(objectInfo, resultTypes, objectDefinition, objectDetail));
            }

            return results;
        }

        /// <summary>
        /// Batch version of the single-GUID builder. Details and definitions for all targets are
        /// fetched in one call each and indexed by GUID, so the loop below makes no further server
        /// calls for them.
        /// </summary>
        private ItemCollection GetSmartObjectResults(Guid[] targetGuids, ResultTypes resultTypes)
        {
            var results = new ItemCollection();
            var objectExplorer = GetSmartObjectExplorer(targetGuids);

            // With no targets given, the GUID list comes from the explorer so the batch detail and
            // definition requests cover every listed object.
            if (targetGuids == null)
            {
                targetGuids = objectExplorer.SmartObjects.Select(x => x.Guid).ToArray();
            }

            System.Collections.Generic.Dictionary<Guid, SmartObject> objectDetails = null;
            // Dictionary.Add throws ArgumentException if the server returns two entries with the
            // same GUID.
            if ((resultTypes & (ResultTypes.MethodRequiredProperties | ResultTypes.MethodOptionalProperties | ResultTypes.MethodResultProperties | ResultTypes.MethodRequiredParameters | ResultTypes.MethodOptionalParameters)) != 0)
            {
                var detailsTmp = GetSmartObjectDetails(targetGuids);
                objectDetails = new System.Collections.Generic.Dictionary<Guid, SmartObject>(detailsTmp.Length);
                foreach (var d in detailsTmp)
                {
                    objectDetails.Add(d.Guid, d);
                }
            }

            System.Collections.Generic.Dictionary<Guid, SmartObjectDefinition> objectDefinitions = null;
            if ((resultTypes & ResultTypes.ObjectAssociations) != 0)
            {
                var defsTmp = GetSmartObjectDefinitions(targetGuids);
                objectDefinitions = new System.Collections.Generic.Dictionary<Guid, SmartObjectDefinition>(defsTmp.Length);
                foreach (var d in defsTmp)
                {
                    objectDefinitions.Add(d.Guid, d);
                }
            }

            // Walks the explorer's objects, not the requested GUIDs, so the result order and count
            // follow what the server listed.
            foreach (SmartObjectInfo objectInfo in objectExplorer.SmartObjects)
            {
                SmartObject objectDetail = null;
                SmartObjectDefinition objectDefinition = null;

                if ((resultTypes & (ResultTypes.MethodRequiredProperties | ResultTypes.MethodOptionalProperties | ResultTypes.MethodResultProperties | ResultTypes.MethodRequiredParameters | ResultTypes.MethodOptionalParameters)) != 0)
                {
                    // The indexer requires a detail for every listed object and throws
                    // KeyNotFoundException otherwise. Definitions below use TryGetValue, so a
                    // missing definition only leaves objectDefinition null.
                    objectDetail = objectDetails[objectInfo.Guid];
                }

                if ((resultTypes & ResultTypes.ObjectAssociations) != 0 && !objectDefinitions.TryGetValue(objectInfo.Guid, out objectDefinition))
                {
                    objectDefinition = null;
                }

                results.Add(GetSmartObjectItem(objectInfo, resultTypes, objectDefinition, objectDetail));
            }

            return results;
        }

        /// <summary>
        /// Converts a SmartObjectInfo into an Object item with optional association, property,
        /// method and view children chosen by resultTypes. Method children get input and return
        /// property items only when objectDetail is supplied.
        /// </summary>
        private Item GetSmartObjectItem(SmartObjectInfo smartObject, ResultTypes resultTypes, SmartObjectDefinition objectDefinition = null, SmartObject objectDetail = null)
        {
            var soTypes = SmartObjectTypes.None;
            // Maps the info types into SmartObjectTypes flags. An object marked both User and
            // Composite gets SubType User | Composite. Types not listed in the switch add nothing.
            if (smartObject.Types != null && smartObject.Types.Length > 0)
            {
                foreach (SmartObjectInfoType type in smartObject.Types)
                {
                    switch (type)
                    {
                        // continue applies to the foreach, so it just moves on to the next type.
                        case SmartObjectInfoType.InlineLookup:
                            // inline lookups are ignored
                            continue;
                        case SmartObjectInfoType.User:
                            soTypes |= SmartObjectTypes.User;
                            continue;
                        case SmartObjectInfoType.LookupDynamic:
                            soTypes |= SmartObjectTypes.LookUp;
                            continue;
                        case SmartObjectInfoType.System:
                            soTypes |= SmartObjectTypes.System;
                            continue;
                        case SmartObjectInfoType.Composite:
                            soTypes |= SmartObjectTypes.Composite;
                            continue;
                    }
                }
            }

            var soItem = new Item();
            soItem.Guid = smartObject.Guid;
            soItem.Name = smartObject.Name;
            soItem.DisplayName = smartObject.Metadata.DisplayName;
            soItem.Description = smartObject.Metadata.Description;
            soItem.SubType = soTypes;
            soItem.ItemType = ItemType.Object;

            // The == comparison needs every bit of ObjectAssociations present, and associations
            // are only listed when a parsed definition was supplied.
            if ((resultTypes & ResultTypes.ObjectAssociations) == ResultTypes.ObjectAssociations && objectDefinition != null)
            {
                foreach (AssociationDefinition association in objectDefinition.Associations)
                {
                    var associationItem = new Item(association.Guid, association.Version, association.SmartObjectName, association.Metadata.DisplayName, association.Metadata.Description, association.AssociationType, ItemType.ObjectAssociation);
                    // CompositeObjectGuid is recorded only when set, so consumers test for the key
                    // instead of comparing with Guid.Empty.
                    if (!Guid.Empty.Equals(association.CompositeObjectGuid)) associationItem.Properties.Add("CompositeObjectGuid", association.CompositeObjectGuid.ToString());

                    if ((resultTypes & ResultTypes.ObjectAssociationProperties) == ResultTypes.ObjectAssociationProperties)
                    {
                        foreach (AssociatedProperty associationProperty in association.AssociatedProperties)
                        {
                            // Association properties carry the owning SmartObject's version and
                            // put the MapTo target in context, which is the only link back to the
                            // mapped property.
                            associationItem.Items.Add(Guid.Empty, (int)smartObject.Version, associationProperty.Name, associationProperty.DisplayName, null, null, ItemType.ObjectAssociationProperty, context: associationProperty.MapTo);
                        }
                    }

                    soItem.Items.Add(associationItem);
                }
            }

            if ((resultTypes & ResultTypes.ObjectProperties) == ResultTypes.ObjectProperties)
            {
                foreach (SmartPropertyInfo property in smartObject.Properties)
                {
                    // The property type string is parsed case-insensitively into PropertyType;
                    // Enum.Parse throws ArgumentException if the server sends a name the enum
                    // lacks.
                    var propertyItem = new Item(Guid.Empty, (int)property.SmartObjectInfo.Version, property.Name, property.Metadata.DisplayName, property.Metadata.Description, (Enum)Enum.Parse(typeof(SourceCode.SmartObjects.Client.PropertyType), property.Type, true), ItemType.ObjectProperty);
                    // Stored as bool.ToString(), so the value is "True" or "False".
                    propertyItem.Properties.Add("IsUnique", property.IsUnique.ToString());
                    soItem.Items.Add(propertyItem);
                }
            }

            // Methods are listed for ObjectMethods and also for ViewMethods, so a view can show
            // its source object's methods.
            if ((resultTypes & (ResultTypes.ObjectMethods | ResultTypes.ViewMethods)) != 0)
            {
                foreach (SmartMethodInfo method in smartObject.Methods)
                {
                    var methodItem = new Item(Guid.Empty, (int)method.SmartObjectInfo.Version, method.Name, method.Metadata.DisplayName, method.Metadata.Description, EnumParser<MethodInfoType>.Parse(method.Type, true), ItemType.Method, context: null, value: method.Name);
                    SmartMethodBase methodDetails = null;
                    soItem.Items.Add(methodItem);

                    if (objectDetail != null)
                    {
                        // List methods and other methods live in separate collections on the
                        // detailed SmartObject, so the parsed method type decides which one to
                        // look up by name.
                        if (EnumParser<MethodInfoType>.Parse(method.Type, true) == MethodInfoType.List)
                        {
                            methodDetails = objectDetail.ListMethods[method.Name];
                        }
                        else
                        {
                            methodDetails = objectDetail.Methods[method.Name];
                        }
                    }

                    // When objectDetail was not fetched, methodDetails stays null and the method
                    // item has no children.
                    if (methodDetails != null)
                    {
                        methodItem.Items.AddRange(GetMethodResults(resultTypes, methodDetails));
                    }
                }
            }

            // Each object triggers its own GetViewsForObject call, so requesting ObjectViews over
            // many objects costs one server round trip per object.
            if ((resultTypes & ResultTypes.ObjectViews) == ResultTypes.ObjectViews)
            {
                foreach (var viewInfo in GetFormsManager().GetViewsForObject(smartObject.Guid).Views)
                {
                    var viewItem = new Item(viewInfo.Guid, viewInfo.Version, viewInfo.Name, viewInfo.Name, viewInfo.Description, viewInfo.Type, ItemType.View, context: null);
                    soItem.Items.Add(viewItem);
                }
            }

            return soItem;
        }

        /// <summary>
        /// Finds a method by exact, case-sensitive name, checking list methods first, then other
        /// methods. An unknown name gives null and, through the overload below, an empty
        /// collection.
        /// </summary>
        private ItemCollection GetMethodResults(Guid objectGuid, string methodName, ResultTypes resultTypes)
        {
            var objectDetail = GetSmartObjectDetails(objectGuid);
            SmartMethodBase methodDetails = null;

            foreach (SmartListMethod m in objectDetail.ListMethods)
            {
                if (m.Name.Equals(methodName))
                {
                    methodDetails = m;
                    break;
                }
            }

            if (methodDetails == null)
            {
                foreach (SmartMethod m in objectDetail.Methods)
                {
                    if (m.Name.Equals(methodName))
                    {
                        methodDetails = m;
                        break;
                    }
                }
            }

            return GetMethodResults(resultTypes, methodDetails);
        }

        /// <summary>
        /// Turns one method's inputs and return properties into items. Inputs need MethodInputs
        /// plus the matching required or optional flag. Return properties depend only on
        /// MethodResultProperties. A null methodDetails returns an empty collection.
        /// </summary>
        private ItemCollection GetMethodResults(ResultTypes resultTypes, SmartMethodBase methodDetails)
        {
            var results = new ItemCollection();

            if (methodDetails != null)
            {
                if ((resultTypes & ResultTypes.MethodInputs) != 0)
                {
                    foreach (SmartProperty property in methodDetails.InputProperties)
                    {
                        var inputItem = new Item();
                        inputItem.Name = property.Name;
                        inputItem.DisplayName = property.Metadata.DisplayName;
                        inputItem.Description = property.Metadata.Description;
                        inputItem.SubType = property.Type;

                        // smart object parameters
                        if (property is SmartParameter)
                        {
                            // A parameter is required when it appears in RequiredProperties. Only
                            // optional parameters get an explicit IsRequired="false", so a
                            // parameter item without that key is required.
                            if (methodDetails.RequiredProperties.Contains(property))
                            {
                                if ((resultTypes & ResultTypes.MethodRequiredParameters) != 0)
                                {
                                    inputItem.ItemType = ItemType.MethodParameter;
                                    results.Add(inputItem);
                                }
                            }
                            else
                            {
                                if ((resultTypes & ResultTypes.MethodOptionalParameters) != 0)
                                {
                                    inputItem.ItemType = ItemType.MethodParameter;
                                    inputItem.Properties.Add("IsRequired", "false");
                                    results.Add(inputItem);
                                }
                            }
                        }
                        else
                        {
                            // Plain properties are told apart by ItemType, MethodRequiredProperty
                            // or MethodOptionalProperty, rather than by an IsRequired entry.
                            if (methodDetails.RequiredProperties.Contains(property))
                            {
                                if ((resultTypes & ResultTypes.MethodRequiredProperties) != 0)
                                {
                                    inputItem.ItemType = ItemType.MethodRequiredProperty;
                                    results.Add(inputItem);
                                }
                            }
                            else
                            {
                                if ((resultTypes & ResultTypes.MethodOptionalProperties) != 0)
                                {
                                    inputItem.ItemType = ItemType.MethodOptionalProperty;
                                    results.Add(inputItem);
                                }
                            }
                        }
                    }
                }

                // Return properties are added after all inputs, so within one method the inputs
                // always come first.
                if ((resultTypes & ResultTypes.MethodResultProperties) != 0)
                {
                    foreach (SmartProperty property in methodDetails.ReturnProperties)
                    {
                        var resultItem = new Item();
                        resultItem.Name = property.Name;
                        resultItem.DisplayName = property.Metadata.DisplayName;
                        resultItem.Description = property.Metadata.Description;
                        resultItem.SubType = property.Type;
                        resultItem.ItemType = ItemType.MethodReturnedProperty;
                        results.Add(resultItem);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Lists ActionExecutionType member names and swaps in localized display names for the four
        /// known names. Any other member keeps its raw enum name.
        /// </summary>
        private ItemCollection GetExecutionTypes()
        {
            var results = new ItemCollection();
            results.AddRange(GetEnumResults(typeof(ActionExecutionType), ItemType.ActionExecutionType));

            for (int i = 0; i < results.Count; i++)
            {
                switch (results[i].DisplayName)
                {
                    case "Synchronous":
                        results[i].DisplayName = Resources.FormsHelper.Synchronous;
                        break;
                    case "Asynchronous":
                        results[i].DisplayName = Resources.FormsHelper.Asynchronous;
                        break;
                    case "Single":
                        results[i].DisplayName = Resources.FormsHelper.Single;
                        break;
                    case "Parallel":
                        results[i].DisplayName = Resources.FormsHelper.Parallel;
                        break;
                }
            }

            return results;
        }

        /// <summary>
        /// Same approach as GetExecutionTypes, for RenderMode; only Normal and Offline get
        /// localized names.
        /// </summary>
        private ItemCollection GetRenderModes()
        {
            var results = new ItemCollection();
            results.AddRange(GetEnumResults(typeof(RenderMode), ItemType.RenderMode));

            for (int i = 0; i < results.Count; i++)
            {
                switch (results[i].DisplayName)
                {
                    case "Normal":
                        results[i].DisplayName = Resources.FormsHelper.RenderModeNormal;
                        break;
                    case "Offline":
                        results[i].DisplayName = Resources.FormsHelper.RenderModeOffline;
                        break;
                }
            }

            return results;
        }

        /// <summary>
        /// Builds one item per form. Nothing is returned unless some form-related flag is present.
        /// The control type explorer and the detailed Form objects are fetched only when the flags
        /// need them; otherwise each form is built from FormInfo alone.
        /// </summary>
        private ItemCollection GetFormResults(Guid[] targetGuids, ResultTypes resultTypes, bool includeHidden)
        {
            var results = new ItemCollection();

            if ((resultTypes & (ResultTypes.Forms | ResultTypes.FormPanels | ResultTypes.FormViews | ResultTypes.FormEvents | ResultTypes.FormStates | ResultTypes.FormControls | ResultTypes.FormListingControls | ResultTypes.FormParameters | ResultTypes.FormExpressions | ResultTypes.SubViews | ResultTypes.SubForms)) != 0)
            {
                ControlTypeExplorer controlTypeExplorer = null;

                // Control type data is only needed to attach events, methods, parameters or
                // properties to control items, so the explorer call is skipped otherwise.
                if ((resultTypes & (ResultTypes.ControlTypeEvents | ResultTypes.ControlMethods | ResultTypes.ControlMethodParameters)) != 0 || ((resultTypes & ResultTypes.ControlProperties) != 0))
                {
                    controlTypeExplorer = GetControlTypeExplorer();
                }

                // With includeHidden and explicit GUIDs, each form is fetched by its own GetForm
                // call. Otherwise one explorer call returns the active forms, or all active forms
                // when targetGuids is null or empty.
                List<FormInfo> forms = new List<FormInfo>();

                // If hidden then we cannot use forms.GetForms() because it returns only active forms
                if (includeHidden && targetGuids != null)
                {
                    var manager = GetFormsManager();
                    forms.AddRange(targetGuids.Select(guid => manager.GetForm(guid)));
                }
                else
                {
                    forms = GetFormExplorer(targetGuids).Forms.ToList();
                }

                FormCollection formDetails = null;

                // Detailed Form objects carry the controls, panels and view instances, so they are
                // fetched in one batch only for those flags.
                if ((resultTypes & (ResultTypes.FormPanels | ResultTypes.FormViews | ResultTypes.FormControls | ResultTypes.FormListingControls)) != 0)
                {
                    // When no targets were given, the GUIDs of the listed forms are used so the
                    // batch matches the forms being built.
                    if (targetGuids == null)
                    {
                        targetGuids = forms.Select(f => f.Guid).ToArray();
                    }

                    formDetails = GetFormDetails(targetGuids);
                }

                foreach (var form in forms)
                {
                    Form formDetail = null;

                    if (formDetails != null)
                    {
                        // formDetails is indexed by GUID. This runs after GetFormsManager has
                        // created _wsManager, which GetSingleFormResults reads directly for
                        // sub-views and sub-forms.
                        formDetail = formDetails[form.Guid];
                    }

                    var resultItem = GetSingleFormResults(formDetail, form, resultTypes, controlTypeExplorer, includeHidden);
                    results.Add(resultItem);
                }
            }

            return results;
        }

        /// <summary>
        /// Builds a Form item with children chosen by resultTypes: parameters, nested states,
        /// form-level controls, panels, view instances, expressions, form events, sub-views and
        /// sub-forms. Controls, panels and views need formDetail; the others come from formInfo or
        /// the server.
        /// </summary>
        private Item GetSingleFormResults(Form formDetail, FormInfo formInfo, ResultTypes resultTypes, ControlTypeExplorer controlTypeExplorer, bool includeHidden)
        {
            var formItem = new Item();

            formItem.Guid = formInfo.Guid;
            formItem.Name = formInfo.Name;
            formItem.DisplayName = formInfo.DisplayName;
            formItem.Description = formInfo.Description;
            formItem.ItemType = ItemType.Form;
            // Value holds the GUID as a string, which matches the Value used for form items
            // elsewhere.
            formItem.Value = formInfo.Guid.ToString();

            // Parameter items use the parameter name as both DisplayName and Value. DefaultValue
            // is only added when it is non-empty.
            if ((resultTypes & ResultTypes.FormParameters) != 0)
            {
                foreach (FormParameter p in formInfo.Parameters)
                {
                    var paramItem = new Item();
                    paramItem.Guid = p.Guid;
                    paramItem.Name = p.Name;
                    paramItem.DisplayName = p.Name;
                    paramItem.SubType = p.DataType;
                    paramItem.ItemType = ItemType.FormParameter;
                    paramItem.Value = p.Name;

                    if (!String.IsNullOrEmpty(p.DefaultValue))
                    {
                        paramItem.Properties.Add("DefaultValue", p.DefaultValue);
                    }

                    if ((resultTypes & ResultTypes.FormParameterEvents) != 0)
                    {
                        paramItem.Items.AddRange(GetFormViewParameterResults(resultTypes));
                    }

                    formItem.Items.Add(paramItem);
                }
            }

            // States are added recursively, so child states appear under their parent state item.
            if ((resultTypes & ResultTypes.FormStates) != 0)
            {
                BuildStateItems(formInfo.States, formItem);
            }

            if ((resultTypes & (ResultTypes.FormPanels | ResultTypes.FormViews | ResultTypes.FormControls | ResultTypes.FormListingControls)) != 0 && formDetail != null)
            {
                // Build form controls
                if ((resultTypes & (ResultTypes.FormControls | ResultTypes.FormListingControls)) != 0)
                {
                    // Controls with a View belong to a view instance and are described through the
                    // view items, so only controls owned by the form itself are listed here.
                    foreach (Control c in formDetail.Controls)
                    {
                        if (c.View == null)
                        {
                            // The Listing-only filter applies when FormListingControls is set
                            // without FormControls. With FormControls set, alone or with
                            // FormListingControls, every form-level control is listed.
                            if (((resultTypes & (ResultTypes.FormControls | ResultTypes.FormListingControls)) != (ResultTypes.FormListingControls)) || (c.Type.Category == ControlTypeCategory.Listing))
                            {
                                var controlItem = new Item();

                                controlItem.Guid = c.Guid;
                                controlItem.Name = c.Name;

                                // The form's own root control is shown with the form's display
                                // name, not its control name.
                                if (c.Type.Name.ToLower() == "form")
                                {
                                    controlItem.DisplayName = formInfo.DisplayName;
                                }
                                else
                                {
                                    controlItem.DisplayName = c.Name;
                                }

                                controlItem.SubType = c.Type.Name;
                                controlItem.Value = c.Guid.ToString();

                                // AssociationMethod is copied only together with AssociationSO,
                                // and its value may be null if the control lacks it.
                                if (c.Properties["AssociationSO"] != null)
                                {
                                    controlItem.Properties.Add("AssociationSO", c.Properties["AssociationSO"]);
                                    controlItem.Properties.Add("AssociationMethod", c.Properties["AssociationMethod"]);
                                }

                                if (c.Properties["Tooltip"] != null)
                                {
                                    controlItem.Properties.Add("Tooltip", c.Properties["Tooltip"]);
                                }

                                if (c.Properties["WatermarkText"] != null)
                                {
                                    controlItem.Properties.Add("WatermarkText", c.Properties["WatermarkText"]);
                                }

                                if (c.Properties["Text"] != null)
                                {
                                    controlItem.Properties.Add("Text", c.Properties["Text"]);
                                }

                                if (c.Properties["Title"] != null)
                                {
                                    controlItem.Properties.Add("Title", c.Properties["Title"]);
                                }

                                controlItem.Properties.Add("Category", c.Type.Category.ToString());
                                controlItem.Properties.Add("ControlType", c.Type.Name);
                                controlItem.ItemType = ItemType.Control;

                                // Control events and methods come from the control's type
                                // definition, so they need the explorer and a matching type name.
                                // Unknown types get no such children.
                                if ((resultTypes & (ResultTypes.ControlTypeEvents | ResultTypes.ControlMethods | ResultTypes.ControlMethodParameters)) != 0 &&
                                    controlTypeExplorer != null &&
                                    controlTypeExplorer.ControlTypes.Contains(c.Type.Name))
                                {
                                    var ct = controlTypeExplorer.ControlTypes[c.Type.Name];
                                    if ((resultTypes & ResultTypes.ControlTypeEvents) != 0)
                                    {
                                        foreach (string eventName in ct.Events)
                                        {
                                            // The event's display name comes from the resource key
                                            // "ControlEventDisplayName_" plus the event name, and
                                            // Description holds the raw event name.
                                            controlItem.Items.Add(Guid.Empty, 0, eventName, SR.GetString("ControlEventDisplayName_" + eventName), eventName, null, ItemType.ControlEvent, context: null, value: eventName);
                                        }
                                    }

                                    if ((resultTypes & (ResultTypes.ControlMethods | ResultTypes.ControlMethodParameters)) != 0)
                                    {
                                        foreach (ControlTypeMethod method in ct.Methods)
                                        {
                                            var methodItem = new Item(method.Guid, 0, method.Name, method.DisplayName, method.Description, method.ReturnType, ItemType.ControlMethod);
                                            controlItem.Items.Add(methodItem);

                                            if ((resultTypes & ResultTypes.ControlMethodParameters) != 0)
                                            {
                                                foreach (ControlTypeMethodParameter parameter in method.Parameters)
                                                {
                                                    var methodParameterItem = new Item(parameter.Guid, 0, parameter.Name, parameter.DisplayName, parameter.Description, parameter.DataType, ItemType.ControlMethodParameter);
                                                    methodParameterItem.Properties.Add("IsRequired", parameter.IsRequired.ToString());
                                                    methodItem.Items.Add(methodParameterItem);
                                                }
                                            }
                                        }
                                    }
                                }

                                // GetControlProperties returns an empty list unless
                                // ControlProperties is set and the type is known, so this is
                                // harmless otherwise.
                                controlItem.Items.AddRange(GetControlProperties(controlTypeExplorer, resultTypes, c));

                                formItem.Items.Add(controlItem);
                            }
                        }
                    }
                }

                // Build form panels
                if ((resultTypes & ResultTypes.FormPanels) != 0)
                {
                    foreach (Panel p in formDetail.Panels)
                    {
                        var panelItem = new Item();
                        panelItem.Guid = p.Guid;
                        panelItem.Name = p.Name;
                        string title = p.Control.Properties["Title"];
                        string tooltip = p.Control.Properties["Tooltip"];

                        // An unnamed panel falls back to its Title property for the display name.
                        if (!string.IsNullOrEmpty(p.Name))
                        {
                            panelItem.DisplayName = p.Name;
                        }
                        else
                        {
                            panelItem.DisplayName = p.Control.Properties["Title"];
                        }

                        if (tooltip != null && tooltip != "")
                        {
                            panelItem.Properties.Add("Tooltip", p.Control.Properties["Tooltip"]);
                        }

                        if (title != null && title != "")
                        {
                            panelItem.Properties.Add("Title", p.Control.Properties["Title"]);
                        }

                        panelItem.ItemType = ItemType.Panel;
                        formItem.Items.Add(panelItem);
                    }
                }

                // Build form views
                if ((resultTypes & ResultTypes.FormViews) != 0)
                {

                    // identify views that are used more than once
                    // so we can suffix that content with the section/panel name
                    Dictionary<Guid, int> usageCounts = new Dictionary<Guid, int>();
                    // First pass counts how many instances of each view the form holds. Instances
                    // whose view failed to load are not counted.
                    foreach (ViewInstance vi in formDetail.ViewInstances)
                    {
                        if (vi.View != null)
                        {
                            if (usageCounts.ContainsKey(vi.View.Guid))
                            {
                                usageCounts[vi.View.Guid]++;
                            }
                            else
                            {
                                usageCounts.Add(vi.View.Guid, 1);
                            }
                        }
                    }

                    // Instances with a null View are skipped, so usageCounts always has an entry
                    // for the GUIDs looked up here.
                    foreach (ViewInstance viewInstance in formDetail.ViewInstances)
                    {
                        View v = viewInstance.View;
                        if (v == null) continue;
                        bool includeViewInstanceAreaTitle = usageCounts[viewInstance.View.Guid] > 1;

                        var viewItem = new Item();
                        // Each view instance triggers its own GetViewResults call with the same
                        // resultTypes, so a form with many views makes one view request per
                        // instance. The new Item() created just above is replaced by this result.
                        viewItem = GetViewResults(new Guid[] { v.Guid }, resultTypes, includeHidden)[0];
                        viewItem.Value = v.Guid.ToString();

                        // Only a view used more than once gets a qualified name. The area title is
                        // preferred, then the area control's name. For example, a view "Address"
                        // placed twice gets "Address" combined with "Billing" or "Shipping"
                        // through ViewInstanceDisplayFormat.
                        if (viewInstance.AreaItem != null && (!string.IsNullOrEmpty(viewInstance.AreaItem.Properties["Title"])) & includeViewInstanceAreaTitle)
                        {
                            viewItem.DisplayName = String.Format(Resources.FormsHelper.ViewInstanceDisplayFormat, v.DisplayName, viewInstance.AreaItem.Properties["Title"]);
                        }
                        else if (viewInstance.AreaItem != null && !string.IsNullOrEmpty(viewInstance.AreaItem.Control.Name) & includeViewInstanceAreaTitle)
                        {
                            viewItem.DisplayName = String.Format(Resources.FormsHelper.ViewInstanceDisplayFormat, v.DisplayName, viewInstance.AreaItem.Control.Name);
                        }
                        else
                        {
                            viewItem.DisplayName = v.DisplayName;
                        }

                        // InstanceID tells apart several items that share the same view GUID.
                        viewItem.Properties.Add("InstanceID", viewInstance.Guid.ToString());
                        formItem.Items.Add(viewItem);
                    }
                }
            }

            // Build form expressions
            if ((resultTypes & ResultTypes.FormExpressions) != 0 && formDetail != null)
            {
                // Expression items set no DisplayName here, unlike the view expressions, which
                // copy the name into it.
                foreach (ControlExpression e in formDetail.Expressions)
                {
                    var expressionItem = new Item();
                    expressionItem.Guid = e.Guid;
                    expressionItem.Name = e.Name;
                    expressionItem.ItemType = ItemType.Expression;
                    formItem.Items.Add(expressionItem);
                }
            }

            // Build form events
            if ((resultTypes & ResultTypes.FormEvents) == ResultTypes.FormEvents)
            {
                // Needs every FormEvents bit. The four events are the same fixed set for every
                // form.
                formItem.Items.AddRange(GetFormSystemEvents(resultTypes));
            }

            if ((resultTypes & ResultTypes.SubViews) == ResultTypes.SubViews)
            {
                // Uses _wsManager directly; by this point GetFormResults has created it through
                // GetFormsManager.
                foreach (ViewInfo p in _wsManager.GetSubViews(formItem.Guid).Views)
                {
                    formItem.Items.Add(p.Guid, p.Version, p.Name, p.DisplayName, p.Description, p.Type, ItemType.SubView, context: null, value: p.Guid.ToString());
                }
            }

            if ((resultTypes & ResultTypes.SubForms) == ResultTypes.SubForms)
            {
                foreach (FormInfo p in _wsManager.GetSubForms(formItem.Guid).Forms)
                {
                    formItem.Items.Add(p.Guid, p.Version, p.Name, p.DisplayName, p.Description, p.Type, ItemType.SubForm, context: null, value: p.Guid.ToString());
                }
            }

            return formItem;
        }

        /// <summary>
        /// Recursive, depth-first: each state item is filled with its own child states before it is
        /// added to the parent. The Is… flags are stored as "True" or "False" strings.
        /// </summary>
        private static void BuildStateItems(StateCollection states, Item parent)
        {
            foreach (State s in states)
            {
                var stateItem = new Item();
                stateItem.Guid = s.Guid;
                stateItem.Name = s.Name;
                stateItem.DisplayName = s.Name;
                stateItem.ItemType = ItemType.FormState;
                stateItem.Properties.Add("IsAttached", s.IsAttached.ToString());
                stateItem.Properties.Add("IsBase", s.IsBase.ToString());
                stateItem.Properties.Add("IsDefault", s.IsDefault.ToString());

                if (s.States.Count > 0)
                {
                    BuildStateItems(s.States, stateItem);
                }

                parent.Items.Add(stateItem);
            }
        }

        /// <summary>
        /// Builds one item per view, mirroring GetFormResults. With no matching views, the generic
        /// view system events are returned in their place. Detailed View objects are fetched in one
        /// batch only when sources, fields, controls, methods, events, expressions or sub-items are
        /// requested.
        /// </summary>
        private ItemCollection GetViewResults(Guid[] targetGuids, ResultTypes resultTypes, bool includeHidden)
        {
            var results = new ItemCollection();
            var views = new List<ViewInfo>();

            // If hidden then we cannot use views.GetViews() because it returns only active views
            if (includeHidden && targetGuids != null)
            {
                // One GetView call per GUID, so inactive views can be returned. This also creates
                // _wsManager, which GetSingleViewResults reads directly.
                var manager = GetFormsManager();
                views.AddRange(targetGuids.Select(guid => manager.GetView(guid)));
            }
            else
            {
                views = GetViewExplorer(targetGuids).Views.ToList();
            }

            ViewCollection viewDetails = null;

            if ((resultTypes & (ResultTypes.Objects | ResultTypes.ControlObjects | ResultTypes.ViewFields | ResultTypes.ViewControls | ResultTypes.ViewMethods | ResultTypes.ViewEvents | ResultTypes.SubViews | ResultTypes.SubForms | ResultTypes.ViewListingControls | ResultTypes.ViewExpressions)) != 0)
            {
                if (targetGuids == null)
                {
                    targetGuids = views.Select(f => f.Guid).ToArray();
                }

                viewDetails = GetViewDetails(targetGuids);
            }

            // An empty view list still yields the full set of system events for a null view type,
            // so callers get some method and event choices.
            if (views.Count == 0)
            {
                results.AddRange(GetViewSystemEvents(null, resultTypes));
            }

            foreach (var viewInfo in views)
            {
                View viewDetail = null;

                if (viewDetails != null)
                {
                    // The detail collection is indexed by GUID.
                    viewDetail = viewDetails[viewInfo.Guid];
                }

                var resultItem = GetSingleViewResults(viewDetail, viewInfo, resultTypes);
                results.Add(resultItem);
            }

            return results;
        }

        /// <summary>
        /// Builds a View item with children chosen by resultTypes: parameters, data sources with
        /// their fields, controls from the canvas layout, expressions, source object methods, view
        /// events, sub-views and sub-forms. Source, control and expression children need
        /// viewDetail; methods come from the view's source SmartObject.
        /// </summary>
        private Item GetSingleViewResults(View viewDetail, ViewInfo viewInfo, ResultTypes resultTypes)
        {
            var viewItem = new Item();
            viewItem.Guid = viewInfo.Guid;
            viewItem.Name = viewInfo.Name;
            viewItem.DisplayName = viewInfo.DisplayName;
            viewItem.Description = viewInfo.Description;
            viewItem.ItemType = ItemType.View;
            viewItem.Value = viewInfo.Guid.ToString();
            viewItem.SubType = viewInfo.Type;

            // Parameters come from ViewInfo, so they are listed even without a detailed View.
            if ((resultTypes & ResultTypes.ViewParameters) != 0)
            {
                foreach (ViewParameter p in viewInfo.Parameters)
                {
                    var paramItem = new Item();
                    paramItem.Guid = p.Guid;
                    paramItem.Name = p.Name;
                    paramItem.DisplayName = p.Name;
                    paramItem.SubType = p.DataType;
                    paramItem.ItemType = ItemType.ViewParameter;
                    paramItem.Value = p.Name;

                    if (!String.IsNullOrEmpty(p.DefaultValue))
                    {
                        paramItem.Properties.Add("DefaultValue", p.DefaultValue);
                    }

                    // Either parameter-event flag adds the OnChange event; which ItemType it gets
                    // is decided inside GetFormViewParameterResults.
                    if ((resultTypes & (ResultTypes.ViewParameterEvents | ResultTypes.FormParameterEvents)) != 0)
                    {
                        paramItem.Items.AddRange(GetFormViewParameterResults(resultTypes));
                    }

                    viewItem.Items.Add(paramItem);
                }
            }

            // Everything below, including methods, events and sub-views, runs only when at least
            // one of these flags is set.
            if ((resultTypes & (ResultTypes.Objects | ResultTypes.ControlObjects | ResultTypes.ViewFields | ResultTypes.ViewControls | ResultTypes.ViewMethods | ResultTypes.ViewEvents | ResultTypes.SubViews | ResultTypes.ViewListingControls | ResultTypes.ViewExpressions)) != 0)
            {
                if (viewDetail != null)
                {
                    if ((resultTypes & (ResultTypes.Objects | ResultTypes.ControlObjects | ResultTypes.ViewFields)) != 0)
                    {
                        // Each source becomes a SmartObject item, a placeholder, or a FieldContext
                        // grouping, and its fields are attached to whichever item results.
                        foreach (Source s in viewDetail.Sources)
                        {
                            var sourceCache = new Dictionary<string, Item>();
                            Item sourceItem = null;
                            Item fieldCollectionItem = null;
                            // Key built from context type and context ID, for example "Primary"
                            // followed by the SmartObject GUID.
                            string sourceKey = s.ContextType.ToString() + s.ContextID;

                            if (!sourceCache.TryGetValue(sourceKey, out sourceItem))
                            {
                                switch (s.ContextType)
                                {
                                    // Primary is the view's main data source. Local and Remote
                                    // sources are tied to a control whose GUID is the ContextID.
                                    case ViewSourceContextType.Primary:
                                        if (s.SourceType == SourceCode.Forms.Client.ViewSourceType.Object)
                                        {
                                            // The full SmartObject item is only built when Objects
                                            // is requested without ViewMethods; with ViewMethods
                                            // the source object is added later from
                                            // viewInfo.Source instead.
                                            if ((resultTypes & (ResultTypes.Objects)) == (ResultTypes.Objects) && ((resultTypes & ResultTypes.ViewMethods) == 0))
                                            {
                                                var objectNodeList = GetSmartObjectResults(new Guid(s.ContextID), resultTypes);
                                                if (objectNodeList.Count > 0)
                                                {
                                                    sourceItem = objectNodeList[0];
                                                    sourceItem.Value = sourceItem.Guid.ToString();
                                                }
                                                else
                                                {
                                                    // If the SmartObject can no longer be found, a
                                                    // placeholder is built from the names stored on the
                                                    // source, so the view still shows what it
                                                    // referenced.
                                                    sourceItem = new Item();
                                                    sourceItem.ItemType = ItemType.Object;
                                                    sourceItem.Version = s.SourceVersion;
                                                    sourceItem.Name = string.IsNullOrEmpty(s.SourceName) ? s.Name : s.SourceName;
                                                    sourceItem.DisplayName = string.IsNullOrEmpty(s.SourceDisplayName) ? sourceItem.Name : s.SourceDisplayName;
                                                    sourceItem.Value = s.ContextID;
                                                }
                                                // The item's Guid becomes the view source GUID,
                                                // while Value keeps the SmartObject GUID or
                                                // ContextID.
                                                sourceItem.Properties.Add("ContextType", "Primary");
                                                sourceItem.Guid = s.Guid;
                                            }

                                            // When ViewFields is also set, this second fetch
                                            // replaces any item built above with a lighter
                                            // Objects-only item, turned into a FieldContext that
                                            // will hold the fields.
                                            if ((resultTypes & ResultTypes.ViewFields) == ResultTypes.ViewFields)
                                            {
                                                var objectNodeList = GetSmartObjectResults(new Guid(s.ContextID), ResultTypes.Objects);
                                                if (objectNodeList.Count > 0)
                                                {
                                                    sourceItem = objectNodeList[0];
                                                    sourceItem.Value = sourceItem.Guid.ToString();
                                                }
                                                else
                                                {
                                                    sourceItem = new Item();
                                                    sourceItem.Version = s.SourceVersion;
                                                    sourceItem.Name = string.IsNullOrEmpty(s.SourceName) ? s.Name : s.SourceName;
                                                    sourceItem.DisplayName = string.IsNullOrEmpty(s.SourceDisplayName) ? sourceItem.Name : s.SourceDisplayName;
                                                    sourceItem.Value = s.ContextID;
                                                }
                                                sourceItem.ItemType = ItemType.FieldContext;
                                                sourceItem.Guid = s.Guid;
                                            }
                                        }
                                        else
                                        {
                                            // Non-SmartObject primary sources become a
                                            // FieldContext keyed by SourceID, with the source type
                                            // as SubType.
                                            sourceItem = new Item();
                                            sourceItem.Guid = new Guid(s.SourceID);
                                            sourceItem.Version = s.SourceVersion;
                                            sourceItem.Name = string.IsNullOrEmpty(s.SourceName) ? s.Name : s.SourceName;
                                            sourceItem.DisplayName = string.IsNullOrEmpty(s.SourceDisplayName) ? sourceItem.Name : s.SourceDisplayName;
                                            sourceItem.ItemType = ItemType.FieldContext;
                                            sourceItem.SubType = s.SourceType;
                                        }
                                        break;
                                    case ViewSourceContextType.Local:
                                    case ViewSourceContextType.Remote:
                                        Control c = viewDetail.Controls[new Guid(s.ContextID)];
                                        // The control named by ContextID must exist in the view;
                                        // otherwise the source adds nothing.
                                        if (c != null && (resultTypes & (ResultTypes.ControlObjects | ResultTypes.ViewFields)) != 0)
                                        {
                                            // ControlObjects lists the SmartObject bound to the
                                            // control, keyed by the source GUID and tagged with
                                            // its context type and control GUID.
                                            if ((resultTypes & ResultTypes.ControlObjects) == ResultTypes.ControlObjects)
                                            {
                                                sourceItem = new Item();

                                                var objectNodeList = GetSmartObjectResults(new Guid(s.SourceID), resultTypes);
                                                if (objectNodeList.Count > 0)
                                                {
                                                    sourceItem = objectNodeList[0];
                                                    sourceItem.Guid = s.Guid;
                                                    sourceItem.Properties.Add("ContextType", Convert.ToString(s.ContextType));
                                                    sourceItem.Properties.Add("ControlID", c.Guid.ToString());
                                                }
                                                else
                                                {
                                                    // break leaves the switch, not the loop. A missing
                                                    // SmartObject leaves sourceItem null, so this source
                                                    // is not added.
                                                    sourceItem = null;
                                                    break;
                                                }
                                            }

                                            // With ViewFields, sources bound to the same control
                                            // are grouped under one FieldContext item named after
                                            // that control.
                                            if ((resultTypes & ResultTypes.ViewFields) == ResultTypes.ViewFields)
                                            {
                                                // Looks for a grouping item already added to this
                                                // view for the same control.
                                                for (int i = 0; i < viewItem.Items.Count; i++)
                                                {
                                                    if (viewItem.Items[i].Guid == c.Guid && viewItem.Items[i].ItemType == ItemType.FieldContext)
                                                    {
                                                        fieldCollectionItem = viewItem.Items[i];
                                                        break;
                                                    }
                                                }

                                                if (fieldCollectionItem == null)
                                                {
                                                    fieldCollectionItem = new Item();
                                                    fieldCollectionItem.Guid = c.Guid;
                                                    fieldCollectionItem.Name = c.Name;
                                                    fieldCollectionItem.DisplayName = c.Name;
                                                    fieldCollectionItem.Properties.Add("ContextID", c.Guid.ToString());
                                                    fieldCollectionItem.ItemType = ItemType.FieldContext;
                                                }

                                                if ((resultTypes & ResultTypes.ViewFields) == ResultTypes.ViewFields)
                                                {
                                                    // Objects-only fetch: only the object header is
                                                    // wanted here, since the source's fields are added
                                                    // below.
                                                    var objectNodeList = GetSmartObjectResults(new Guid(s.SourceID), ResultTypes.Objects);
                                                    if (objectNodeList.Count > 0)
                                                    {
                                                        sourceItem = objectNodeList[0];
                                                        sourceItem.Guid = s.Guid;
                                                    }
                                                    else
                                                    {
                                                        sourceItem = null;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    sourceItem = new Item();
                                                    sourceItem.Name = s.Name;
                                                    sourceItem.DisplayName = s.Name;
                                                    sourceItem.Guid = s.Guid;
                                                    sourceItem.SubType = c.Type.Name;
                                                    sourceItem.ItemType = ItemType.Object;
                                                }

                                                // Value keeps the SmartObject GUID while Guid holds
                                                // the view source GUID, which lets callers map back
                                                // in both directions.
                                                sourceItem.Value = s.SourceID;
                                                fieldCollectionItem.Items.Add(sourceItem);
                                            }
                                        }
                                        break;
                                }

                                // A grouped source is attached through its FieldContext. Contains
                                // keeps an existing grouping from being added to the view twice;
                                // an ungrouped source is added to the view directly.
                                if (fieldCollectionItem != null)
                                {
                                    if (sourceItem != null)
                                    {
                                        sourceCache.Add(sourceKey, sourceItem);
                                    }

                                    if (!viewItem.Items.Contains(fieldCollectionItem))
                                    {
                                        viewItem.Items.Add(fieldCollectionItem);
                                    }
                                }
                                else if (sourceItem != null)
                                {
                                    sourceCache.Add(sourceKey, sourceItem);
                                    viewItem.Items.Add(sourceItem);
                                }
                            }

                            // Field items are added under the source item; for grouped sources
                            // that is the object inside the control's FieldContext.
                            if (sourceItem != null && (resultTypes & ResultTypes.ViewFields) == ResultTypes.ViewFields)
                            {
                                foreach (Field f in s.Fields)
                                {
                                    var fieldItem = new Item();
                                    fieldItem.Guid = f.Guid;
                                    fieldItem.Name = f.Name;
                                    fieldItem.DisplayName = f.Name;
                                    fieldItem.SubType = f.DataType;
                                    fieldItem.ItemType = ItemType.ViewField;
                                    fieldItem.Data = f.FieldName;
                                    fieldItem.Value = f.Guid.ToString();

                                    // Collects the GUIDs of Input or Listing controls bound to
                                    // this field, each once, so a field shown in two text boxes
                                    // gets both control GUIDs.
                                    var resultControls = new List<String>();
                                    foreach (Control c in viewDetail.Controls)
                                    {
                                        ControlTypeCategory categoryType = c.Type.Category;

                                        if (c.Field != null)
                                        {
                                            if (categoryType == ControlTypeCategory.Input || categoryType == ControlTypeCategory.Listing)
                                            {
                                                // the guid links back to a view field
                                                if (c.Field.Guid == fieldItem.Guid)
                                                {
                                                    if (!resultControls.Contains(c.Guid.ToString()))
                                                    {
                                                        resultControls.Add(c.Guid.ToString());
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // FieldObject is "<SourceID>_<FieldName>", the same format
                                    // GetControl writes to ControlField, so fields and controls
                                    // can be matched on it.
                                    fieldItem.Properties.Add("FieldObject", string.Format("{0}_{1}", f.Source.SourceID, f.FieldName));

                                    if (resultControls.Count > 0)
                                    {
                                        // Comma-separated control GUIDs; the key is left out when
                                        // no control is bound to the field.
                                        fieldItem.Properties.Add("FieldControl", string.Join(",", resultControls.ToArray()));
                                    }
                                    sourceItem.Items.Add(fieldItem);
                                }
                            }
                        }
                    }

                    // Controls come from walking the canvas layout tree, so they appear in layout
                    // order. Column headers, rows and cells all produce control items.
                    if ((resultTypes & (ResultTypes.ViewControls | ResultTypes.ViewListingControls)) != 0)
                    {
                        ControlTypeExplorer controlTypeExplorer = null;

                        if ((resultTypes & (ResultTypes.ControlTypeEvents | ResultTypes.ControlMethods | ResultTypes.ControlMethodParameters | ResultTypes.ControlFields | ResultTypes.ControlProperties)) != 0)
                        {
                            controlTypeExplorer = GetControlTypeExplorer();
                        }

                        // Listing-only mode applies when ViewListingControls is set without
                        // ViewControls.
                        bool listControlsOnly = (resultTypes & (ResultTypes.ViewControls | ResultTypes.ViewListingControls)) == ResultTypes.ViewListingControls;
                        // The canvas layout is cast directly to SectionLayout, so another layout
                        // type at the root throws InvalidCastException.
                        GetSectionLayout(controlTypeExplorer, resultTypes, viewItem, (SectionLayout)viewDetail.Canvas.Layout, string.Empty, listControlsOnly);
                    }

                    if ((resultTypes & ResultTypes.ViewExpressions) != 0)
                    {
                        foreach (ControlExpression e in viewDetail.Expressions)
                        {
                            var expressionItem = new Item();
                            expressionItem.Guid = e.Guid;
                            expressionItem.Name = e.Name;
                            expressionItem.DisplayName = e.Name;
                            expressionItem.ItemType = ItemType.Expression;
                            viewItem.Items.Add(expressionItem);
                        }
                    }
                }

                // Adds the view's source SmartObject with its methods, since GetSmartObjectResults
                // includes methods when ViewMethods is set.
                if ((resultTypes & ResultTypes.ViewMethods) == ResultTypes.ViewMethods && viewInfo.Source != null)
                {
                    if (viewInfo.Source.SourceType == SourceCode.Forms.Management.ViewSourceType.Object &&
                        !string.IsNullOrEmpty(viewInfo.Source.SourceID))
                    {
                        viewItem.Items.AddRange(GetSmartObjectResults(new Guid(viewInfo.Source.SourceID), resultTypes));

                        // For Capture and List views, only the first child is filtered, and only
                        // when it is an Object item.
                        if (viewInfo.Type == ViewType.Capture || viewInfo.Type == ViewType.List)
                        {
                            Item objectItem = null;
                            if (viewItem.Items.Count > 0 && viewItem.Items[0].ItemType == ItemType.Object)
                            {
                                objectItem = viewItem.Items[0];
                            }

                            if (objectItem != null)
                            {
                                var filteredList = new ItemCollection();
                                for (int i = 0; i < objectItem.Items.Count; i++)
                                {
                                    // Capture views drop methods whose SubType string is "list";
                                    // List views keep every method. Non-method children are always
                                    // kept.
                                    if (objectItem.Items[i].ItemType == ItemType.Method &&
                                        viewInfo.Type == ViewType.Capture &&
                                        objectItem.Items[i].SubType.ToString() != "list")
                                    {
                                        filteredList.Add(objectItem.Items[i]);
                                    }
                                    else if (objectItem.Items[i].ItemType == ItemType.Method &&
                                        viewInfo.Type == ViewType.List)
                                    {
                                        filteredList.Add(objectItem.Items[i]);
                                    }
                                    else if (objectItem.Items[i].ItemType == ItemType.Method &&
                                        viewInfo.Type == ViewType.CaptureList)
                                    {
                                        filteredList.Add(objectItem.Items[i]);
                                    }
                                    else if (objectItem.Items[i].ItemType != ItemType.Method)
                                    {
                                        filteredList.Add(objectItem.Items[i]);
                                    }
                                }

                                // The filtered list replaces the object's children in place,
                                // keeping their original order.
                                objectItem.Items.Clear();
                                objectItem.Items.AddRange(filteredList);
                            }
                        }
                    }
                }

                // View events depend on the view type. viewDetail is non-null here when the detail
                // batch returned this view, because ViewEvents is one of the flags that trigger
                // that batch.
                if ((resultTypes & ResultTypes.ViewEvents) == ResultTypes.ViewEvents)
                {
                    var viewType = viewInfo.Type;
                    // A List view with a non-empty ListEditable property is treated as
                    // CaptureList, so it also gets the list item added, removed, changed and row
                    // added events.
                    if (viewType == ViewType.List && !string.IsNullOrEmpty(viewDetail.Properties["ListEditable"]))
                    {
                        viewType = ViewType.CaptureList;
                    }

                    viewItem.Items.AddRange(GetViewSystemEvents(viewType, resultTypes));
                }

                // _wsManager was created by GetViewResults through GetFormsManager before this
                // method is called.
                if ((resultTypes & ResultTypes.SubViews) == ResultTypes.SubViews)
                {
                    foreach (var v in _wsManager.GetSubViews(viewInfo.Guid).Views)
                    {
                        viewItem.Items.Add(v.Guid, v.Version, v.Name, v.DisplayName, v.Description, v.Type, ItemType.SubView, context: null, value: v.Guid.ToString());
                    }
                }

                if ((resultTypes & ResultTypes.SubForms) == ResultTypes.SubForms)
                {
                    foreach (var f in _wsManager.GetSubForms(viewInfo.Guid).Forms)
                    {
                        viewItem.Items.Add(f.Guid, f.Version, f.Name, f.DisplayName, f.Description, f.Type, ItemType.SubForm, context: null, value: f.Guid.ToString());
                    }
                }
            }

            return viewItem;
        }

        /// <summary>
        /// Sends a layout node to the builder for its type. Flow, Grid and Section are handled and
        /// any other layout type adds nothing. Each builder calls back here for nested layouts, so
        /// the whole tree is walked depth-first.
        /// </summary>
        private void GetLayout(ControlTypeExplorer controlTypeExplorer, ResultTypes resultTypes, Item viewItem, ILayout layout, SectionType sectionType, string template, bool listControlsOnly)
        {
            // layout can be null if the designer is set to "New" but no design was created
            if (layout == null)
                return;

            switch (layout.LayoutType)
            {
                case LayoutType.Flow:
                    {
                        GetFlowLayout(controlTypeExplorer, resultTypes, viewItem, layout as FlowLayout, sectionType, template, listControlsOnly);
                    }
                    break;
                case LayoutType.Grid:
                    {
                        GetGridLayout(controlTypeExplorer, resultTypes, viewItem, layout as GridLayout, sectionType, template, listControlsOnly);
                    }
                    break;
                case LayoutType.Section:
                    {
                        GetSectionLayout(controlTypeExplorer, resultTypes, viewItem, layout as SectionLayout, template, listControlsOnly);
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds column header controls first, then, for each row, the row control, each cell's
        /// control and any layout nested in that cell.
        /// </summary>
        private void GetGridLayout(ControlTypeExplorer controlTypeExplorer, ResultTypes resultTypes, Item viewItem, GridLayout gridLayout, SectionType sectionType, string template, bool listControlsOnly)
        {
            // grid headers
            foreach (GridColumn c in gridLayout.Columns)
            {
                // Header controls get the template inherited from the parent layout, not a row
                // template.
                var controlItem = GetControl(controlTypeExplorer, resultTypes, c.Control, template, listControlsOnly);
                if (controlItem != null)
                {
                    viewItem.Items.Add(controlItem);
                }
            }

            int i = 0;
            foreach (GridRow r in gridLayout.Rows)
            {
                string rowTemplate = template;

                // In an Edit section, a row with no inherited template uses its own Template
                // property, and that value is passed to the row's cells and nested layouts. For
                // example, a row with Template "Add" tags every control inside it with Template
                // "Add".
                if (string.IsNullOrEmpty(rowTemplate) && sectionType == SectionType.Edit)
                    rowTemplate = r.Properties["Template"];

                var rowItem = GetControl(controlTypeExplorer, resultTypes, r.Control, rowTemplate, listControlsOnly);
                if (rowItem != null)
                {
                    viewItem.Items.Add(rowItem);
                }

                foreach (GridCell c in r.Cells)
                {
                    var controlItem = GetControl(controlTypeExplorer, resultTypes, c.Control, rowTemplate, listControlsOnly);

                    if (controlItem != null)
                    {
                        viewItem.Items.Add(controlItem);
                    }

                    // Nested cell layouts inherit the row template and the section type.
                    GetLayout(controlTypeExplorer, resultTypes, viewItem, c.Layout, sectionType, rowTemplate, listControlsOnly);
                }
                i++;
            }
        }

        /// <summary>
        /// Adds each flow item's control with the inherited template, then walks any nested layout.
        /// </summary>
        private void GetFlowLayout(ControlTypeExplorer controlTypeExplorer, ResultTypes resultTypes, Item viewItem, FlowLayout flowItem, SectionType sectionType, string template, bool listControlsOnly)
        {
            foreach (FlowItem i in flowItem.Items)
            {
                var controlItem = GetControl(controlTypeExplorer, resultTypes, i.Control, template, listControlsOnly);
                if (controlItem != null) viewItem.Items.Add(controlItem);
                // Nested layouts under a flow item get an empty template, so a template never
                // carries through a flow layout.
                GetLayout(controlTypeExplorer, resultTypes, viewItem, i.Layout, sectionType, string.Empty, listControlsOnly);
            }
        }

        /// <summary>
        /// Each section's own SectionType is passed down, which lets grid rows inside an Edit
        /// section pick up their row templates.
        /// </summary>
        private void GetSectionLayout(ControlTypeExplorer controlTypeExplorer, ResultTypes resultTypes, Item viewItem, SectionLayout sectionLayout, string template, bool listControlsOnly)
        {
            foreach (Section section in sectionLayout.Sections)
            {
                var sectionType = section.SectionType;

                foreach (FlowItem i in section.Items)
                {
                    var controlItem = GetControl(controlTypeExplorer, resultTypes, i.Control, template, listControlsOnly);
                    if (controlItem != null)
                    {
                        viewItem.Items.Add(controlItem);
                    }

                    GetLayout(controlTypeExplorer, resultTypes, viewItem, i.Layout, sectionType, template, listControlsOnly);
                }
            }
        }

        /// <summary>
        /// Describes one control as an Item, copying the designer properties present on it and,
        /// when the explorer allows, its type's events, methods and properties. Returns null for a
        /// null control or, in listing-only mode, for a control that is not a Listing control.
        /// </summary>
        private Item GetControl(ControlTypeExplorer controlTypeExplorer, ResultTypes resultTypes, Control control, string template, bool listControlsOnly)
        {
            // undefined control - view references deleted control
            if (control == null)
                return null;

            Item controlItem = null;

            if (listControlsOnly == false || control.Type.Category == ControlTypeCategory.Listing)
            {
                controlItem = new Item();
                controlItem.Guid = control.Guid;
                controlItem.Name = control.Name;
                controlItem.DisplayName = control.Name;
                controlItem.SubType = control.Type.Name;
                controlItem.Value = control.Guid.ToString();

                // Template is recorded only when a layout supplied a non-empty one.
                if (!String.IsNullOrEmpty(template))
                {
                    controlItem.Properties.Add("Template", template);
                }

                if (control.Properties["DataType"] != null)
                {
                    controlItem.Properties.Add("DataType", control.Properties["DataType"]);
                }

                if (control.Properties["Tooltip"] != null)
                {
                    controlItem.Properties.Add("Tooltip", control.Properties["Tooltip"]);
                }

                if (control.Properties["WatermarkText"] != null)
                {
                    controlItem.Properties.Add("WatermarkText", control.Properties["WatermarkText"]);
                }

                // Same "<SourceID>_<FieldName>" format as the FieldObject property on view field
                // items.
                if (control.Field != null)
                {
                    controlItem.Properties.Add("ControlField", $"{control.Field.Source.SourceID}_{control.Field.FieldName}");
                }

                if (control.Properties["AssociationSO"] != null)
                {
                    controlItem.Properties.Add("AssociationSO", control.Properties["AssociationSO"]);
                    controlItem.Properties.Add("AssociationMethod", control.Properties["AssociationMethod"]);
                }

                if (control.Properties["DisplaySO"] != null)
                {
                    controlItem.Properties.Add("DisplaySO", control.Properties["DisplaySO"]);
                    controlItem.Properties.Add("DisplayMethod", control.Properties["DisplayMethod"]);
                }

                if (control.Properties["IsComposite"] != null)
                {
                    controlItem.Properties.Add("IsComposite", control.Properties["IsComposite"]);
                }

                if (control.Properties["Text"] != null)
                {
                    controlItem.Properties.Add("Text", control.Properties["Text"]);
                }

                if (control.Properties["DataSourceType"] != null)
                {
                    controlItem.Properties.Add("DataSourceType", control.Properties["DataSourceType"]);
                }

                controlItem.Properties.Add("Category", control.Type.Category.ToString());
                controlItem.Properties.Add("ControlType", control.Type.Name);
                controlItem.ItemType = ItemType.Control;

                // Same event and method expansion as for form controls in GetSingleFormResults.
                if ((resultTypes & (ResultTypes.ControlTypeEvents | ResultTypes.ControlMethods | ResultTypes.ControlMethodParameters)) != 0 &&
                    controlTypeExplorer != null &&
                    controlTypeExplorer.ControlTypes.Contains(control.Type.Name))
                {
                    var ct = controlTypeExplorer.ControlTypes[control.Type.Name];
                    if ((resultTypes & ResultTypes.ControlTypeEvents) != 0)
                    {
                        foreach (string eventName in ct.Events)
                        {
                            controlItem.Items.Add(Guid.Empty, 0, eventName, SR.GetString("ControlEventDisplayName_" + eventName), eventName, null, ItemType.ControlEvent, context: null, value: eventName);
                        }
                    }

                    if ((resultTypes & (ResultTypes.ControlMethods | ResultTypes.ControlMethodParameters)) != 0)
                    {
                        foreach (ControlTypeMethod method in ct.Methods)
                        {
                            var methodItem = new Item(method.Guid, 0, method.Name, method.DisplayName, method.Description, method.ReturnType, ItemType.ControlMethod);
                            controlItem.Items.Add(methodItem);

                            if ((resultTypes & ResultTypes.ControlMethodParameters) != 0)
                            {
                                foreach (ControlTypeMethodParameter parameter in method.Parameters)
                                {
                                    var methodParameterItem = new Item(parameter.Guid, 0, parameter.Name, parameter.DisplayName, parameter.Description, parameter.DataType, ItemType.ControlMethodParameter);
                                    methodParameterItem.Properties.Add("IsRequired", parameter.IsRequired.ToString());
                                    methodItem.Items.Add(methodParameterItem);
                                }
                            }
                        }
                    }
                }

                // Property items are grouped by category.
                controlItem.Items.AddRange(GetControlProperties(controlTypeExplorer, resultTypes, control));

            }
            return controlItem;
        }

        /// <summary>
        /// Parses the control type's Properties XML and returns one category item per distinct
        /// category. Each category item holds one property item per Prop element. Nothing is
        /// returned unless ControlProperties is set and the control's type is in the explorer.
        /// </summary>
        private List<Item> GetControlProperties(ControlTypeExplorer controlTypeExplorer, ResultTypes resultTypes, Control control)
        {
            List<Item> results = new List<Item>();

            if ((resultTypes & ResultTypes.ControlProperties) != 0 &&
                controlTypeExplorer != null &&
                controlTypeExplorer.ControlTypes.Contains(control.Type.Name))
            {
                var controlType = controlTypeExplorer.ControlTypes[control.Type.Name];

                if (controlType.Properties != null)
                {
                    // Properties is an XML string with a /Properties/Prop element per designer
                    // property; each Prop is read through its attributes.
                    var nav = XmlHelper.CreateXPathDocument(new StringReader(controlType.Properties)).CreateNavigator();
                    var nodes = nav.Select("/Properties/Prop");

                    while (nodes.MoveNext())
                    {
                        var node = nodes.Current;
                        // XPathNavigator.GetAttribute returns an empty string for a missing
                        // attribute, so all of these values are empty rather than null when an
                        // attribute is absent.
                        string propID = node.GetAttribute("ID", node.NamespaceURI);
                        string propType = node.GetAttribute("type", node.NamespaceURI);
                        string propFriendlyName = node.GetAttribute("friendlyname", node.NamespaceURI);
                        string propCategory = node.GetAttribute("category", node.NamespaceURI);
                        string propMappable = node.GetAttribute("mappable", node.NamespaceURI);
                        string propDesignerSet = node.GetAttribute("DesignerSet", node.NamespaceURI);
                        string propRegexValidation = node.GetAttribute("ValidationPattern", node.NamespaceURI);
                        string propValidationErrorString = node.GetAttribute("ValidationMessage", node.NamespaceURI);
                        string propReadOnly = node.GetAttribute("ReadOnly", node.NamespaceURI) != null ? node.GetAttribute("ReadOnly", node.NamespaceURI) : "";
                        string propicon = node.GetAttribute("showIcon", node.NamespaceURI);
                        string propInitializeSeverControl = null;
                        string propServerControl = null;

                        // Server control attributes are read only when DesignerSet is empty.
                        // Otherwise they stay null and are stored as null property values.
                        if (propDesignerSet == "")
                        {
                            propInitializeSeverControl = node.GetAttribute("InitializeServerControl", node.NamespaceURI);
                            propServerControl = node.GetAttribute("ServerControl", node.NamespaceURI);
                        }

                        string readOnlyText = "";
                        string readOnlyType = "";
                        string selectionText = "";

                        // A read-only Field property shows the bound field's name and its
                        // lowercased data type. Every other property stores "no-icon" as
                        // ReadOnlyType.
                        if (propReadOnly == "true" && propID == "Field")
                        {
                            readOnlyText = control.Field != null ? control.Field.Name : "";
                            readOnlyType = control.Field != null ? control.Field.DataType.ToString().ToLower() : "";
                        }

                        // Options joins the two attributes with "+", so SelectionText "Yes|No"
                        // with SelectionValue "1|0" becomes "Yes|No+1|0". Options stays empty when
                        // SelectionValue is empty.
                        if (node.GetAttribute("SelectionValue", node.NamespaceURI) != null && node.GetAttribute("SelectionValue", node.NamespaceURI) != "")
                        {
                            selectionText = node.GetAttribute("SelectionText", node.NamespaceURI) + "+" + node.GetAttribute("SelectionValue", node.NamespaceURI);
                        }

                        // category items
                        Item catitem = results.Find(x => x.Name == propCategory);
                        // A category item is created on its first use and later properties with
                        // the same category name are appended to it. Props with no category share
                        // one category item whose Name is empty.
                        if (catitem == null)
                        {
                            catitem = new Item();
                            catitem.ItemType = ItemType.ControlProperty;
                            catitem.Name = propCategory;
                            catitem.DisplayName = propCategory;
                            results.Add(catitem);
                        }

                        // control properties
                        var citem = new Item();
                        // The name "<control GUID>_<property ID>" is unique per control, so
                        // properties of different controls don't clash.
                        citem.Name = control.Guid.ToString() + "_" + propID;
                        citem.DisplayName = propFriendlyName;
                        citem.Properties.Add("SubType", propType);
                        citem.Properties.Add("TargetID", propID);
                        citem.Properties.Add("TargetPath", control.Guid.ToString());
                        citem.Properties.Add("Mappable", propMappable);
                        citem.Properties.Add("Options", selectionText);
                        citem.Properties.Add("SetFunction", propDesignerSet);
                        citem.Properties.Add("ValidationPattern", propRegexValidation);
                        citem.Properties.Add("ValidationMessage", propValidationErrorString);
                        citem.Properties.Add("ReadOnly", propReadOnly);
                        citem.Properties.Add("ReadOnlyText", readOnlyText);
                        citem.Properties.Add("ReadOnlyType", readOnlyType == "" ? "no-icon" : readOnlyType);
                        citem.Properties.Add("InitializeServerControl", propInitializeSeverControl);
                        citem.Properties.Add("ServerControl", propServerControl);
                        citem.Properties.Add("ShowIcon", propicon);
                        citem.ItemType = ItemType.ControlProperty;
                        catitem.Items.Add(citem);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Returns one OnChange event item. FormParameterEvents takes priority, so when both
        /// parameter flags are set the item is a FormParameterEvent.
        /// </summary>
        private ItemCollection GetFormViewParameterResults(ResultTypes resultTypes)
        {
            var results = new ItemCollection();

            if ((resultTypes & ResultTypes.FormParameterEvents) != 0)
            {
                results.Add(Guid.Empty, 0, "OnChange", SR.GetString("ParameterEventDisplayName_OnChange"), null, null, ItemType.FormParameterEvent, null, "OnChange");
            }
            else
            {
                results.Add(Guid.Empty, 0, "OnChange", SR.GetString("ParameterEventDisplayName_OnChange"), null, null, ItemType.ViewParameterEvent, null, "OnChange");
            }

            return results;
        }

        /// <summary>
        /// Returns view system methods and list events for the given view type. A null type means
        /// the type is unknown and every group is included. With ViewMethods, a Capture view gets 6
        /// items, a List view 10, and a CaptureList or null type 14.
        /// </summary>
        private ItemCollection GetViewSystemEvents(ViewType? viewType, ResultTypes resultTypes)
        {
            var results = new ItemCollection();

            // The six basic methods need ViewMethods, and ListRefresh and ListExportExcel also
            // need a list-capable type.
            if ((resultTypes & ResultTypes.ViewMethods) == ResultTypes.ViewMethods)
            {
                results.Add(GetViewSystemItem("Init"));
                results.Add(GetViewSystemItem("Clear"));
                results.Add(GetViewSystemItem("Collapse"));
                results.Add(GetViewSystemItem("Expand"));
                results.Add(GetViewSystemItem("PostInit"));
                results.Add(GetViewSystemItem("OnError"));

                if (viewType == ViewType.List || viewType == ViewType.CaptureList || viewType == null)
                {
                    results.Add(GetViewSystemItem("ListRefresh"));
                    results.Add(GetViewSystemItem("ListExportExcel"));
                }
            }

            // Click events are added for list-capable types even without ViewMethods, so a Capture
            // view requested with ViewEvents only gets an empty collection.
            if (viewType == ViewType.List || viewType == ViewType.CaptureList || viewType == null)
            {
                results.Add(GetViewSystemItem("ListClick"));
                results.Add(GetViewSystemItem("ListDoubleClick"));
            }

            // Item-level list events only apply to editable lists, meaning a CaptureList or a null
            // type.
            if (viewType == null || viewType == ViewType.CaptureList)
            {
                results.Add(GetViewSystemItem("ListItemAdded"));
                results.Add(GetViewSystemItem("ListItemRemoved"));
                results.Add(GetViewSystemItem("ListItemChanged"));
                results.Add(GetViewSystemItem("ListRowAdded"));
            }

            return results;
        }

        /// <summary>
        /// Builds the Item for a view system method or event by exact, case-sensitive name. Every
        /// item, including list events, gets ItemType.ViewMethod, with the name as both Name and
        /// Value and a localized DisplayName. An unknown name returns null.
        /// </summary>
        internal Item GetViewSystemItem(string name)
        {
            switch (name)
            {
                case "Init":
                    return new Item(Guid.Empty, 0, "Init", SR.GetString("ViewMethodDisplayName_Init"), null, null, ItemType.ViewMethod, context: null, value: "Init");
                case "Clear":
                    return new Item(Guid.Empty, 0, "Clear", SR.GetString("ViewMethodDisplayName_Clear"), null, null, ItemType.ViewMethod, context: null, value: "Clear");
                case "Collapse":
                    return new Item(Guid.Empty, 0, "Collapse", SR.GetString("ViewMethodDisplayName_Collapse"), null, null, ItemType.ViewMethod, context: null, value: "Collapse");
                case "Expand":
                    return new Item(Guid.Empty, 0, "Expand", SR.GetString("ViewMethodDisplayName_Expand"), null, null, ItemType.ViewMethod, context: null, value: "Expand");
                case "PostInit":
                    return new Item(Guid.Empty, 0, "PostInit", SR.GetString("ViewMethodDisplayName_PostInit"), null, null, ItemType.ViewMethod, context: null, value: "PostInit");
                case "OnError":
                    {
                        // OnError carries three parameter items for the error message, detail and
                        // type, each with its name as context.
                        var item = new Item(Guid.Empty, 0, "OnError", SR.GetString("ViewMethodDisplayName_Error"), null, null, ItemType.ViewMethod, context: null, value: "OnError");
                        var parameters = new ItemCollection();
                        parameters.Add(Guid.Empty, 0, "ErrorMessage", SR.GetString("SystemEventErrorMessageParameter"), null, null, ItemType.MethodParameter, context: "ErrorMessage");
                        parameters.Add(Guid.Empty, 0, "ErrorDetail", SR.GetString("SystemEventErrorDetailParameter"), null, null, ItemType.MethodParameter, context: "ErrorDetail");
                        parameters.Add(Guid.Empty, 0, "ErrorType", SR.GetString("SystemEventErrorTypeParameter"), null, null, ItemType.MethodParameter, context: "ErrorType");
                        item.Items.AddRange(parameters);
                        return item;
                    }
                case "ListExportExcel":
                    {
                        // Export to Excel carries two optional properties: a numeric RowLimit and
                        // a yes/no AllPages.
                        var item = new Item(Guid.Empty, 0, "ListExportExcel", SR.GetString("ViewMethodDisplayName_ListExportExcel"), null, null, ItemType.ViewMethod, context: null, value: "ListExportExcel");
                        var properties = new ItemCollection();
                        properties.Add(Guid.Empty, 0, "RowLimit", SR.GetString("ViewMethodListExportExcel_RowLimitProperty"), null, SourceCode.Forms.Authoring.DataType.Number, ItemType.MethodOptionalProperty, context: "RowLimit");
                        properties.Add(Guid.Empty, 0, "AllPages", SR.GetString("ViewMethodListExportExcel_AllPagesProperty"), null, SourceCode.Forms.Authoring.DataType.YesNo, ItemType.MethodOptionalProperty, context: "AllPages");
                        item.Items.AddRange(properties);
                        return item;
                    }
                case "ListRefresh":
                    return new Item(Guid.Empty, 0, "ListRefresh", SR.GetString("ViewEventDisplayName_ListRefresh"), null, null, ItemType.ViewMethod, context: null, value: "ListRefresh");
                case "ListClick":
                    return new Item(Guid.Empty, 0, "ListClick", SR.GetString("ViewEventDisplayName_ListClick"), null, null, ItemType.ViewMethod, context: null, value: "ListClick");
                case "ListDoubleClick":
                    return new Item(Guid.Empty, 0, "ListDoubleClick", SR.GetString("ViewEventDisplayName_ListDoubleClick"), null, null, ItemType.ViewMethod, context: null, value: "ListDoubleClick");
                case "ListItemAdded":
                    return new Item(Guid.Empty, 0, "ListItemAdded", SR.GetString("ViewEventDisplayName_ListItemAdded"), null, null, ItemType.ViewMethod, context: null, value: "ListItemAdded");
                case "ListItemRemoved":
                    return new Item(Guid.Empty, 0, "ListItemRemoved", SR.GetString("ViewEventDisplayName_ListItemRemoved"), null, null, ItemType.ViewMethod, context: null, value: "ListItemRemoved");
                case "ListItemChanged":
                    return new Item(Guid.Empty, 0, "ListItemChanged", SR.GetString("ViewEventDisplayName_ListItemChanged"), null, null, ItemType.ViewMethod, context: null, value: "ListItemChanged");
                case "ListRowAdded":
                    return new Item(Guid.Empty, 0, "ListRowAdded", SR.GetString("ViewEventDisplayName_ListRowAdded"), null, null, ItemType.ViewMethod, context: null, value: "ListRowAdded");
                case "AddItem":
                    return new Item(Guid.Empty, 0, "AddItem", SR.GetString("ViewMethodDisplayName_AddItem"), null, null, ItemType.ViewMethod, context: null, value: "AddItem");
                case "EditItem":
                    return new Item(Guid.Empty, 0, "EditItem", SR.GetString("ViewMethodDisplayName_EditItem"), null, null, ItemType.ViewMethod, context: null, value: "EditItem");
                case "RemoveItem":
                    return new Item(Guid.Empty, 0, "RemoveItem", SR.GetString("ViewMethodDisplayName_RemoveItem"), null, null, ItemType.ViewMethod, context: null, value: "RemoveItem");
                case "AcceptItem":
                    return new Item(Guid.Empty, 0, "AcceptItem", SR.GetString("ViewMethodDisplayName_AcceptItem"), null, null, ItemType.ViewMethod, context: null, value: "AcceptItem");
                case "CancelItem":
                    return new Item(Guid.Empty, 0, "CancelItem", SR.GetString("ViewMethodDisplayName_CancelItem"), null, null, ItemType.ViewMethod, context: null, value: "CancelItem");
                case "Closed":
                    return new Item(Guid.Empty, 0, "Closed", SR.GetString("ViewMethodDisplayName_Closed"), null, null, ItemType.ViewMethod, context: null, value: "Closed");
                case "WorkflowActioned":
                    return new Item(Guid.Empty, 0, "WorkflowActioned", SR.GetString("ViewMethodDisplayName_WorkflowActioned"), null, null, ItemType.ViewMethod, context: null, value: "WorkflowActioned");
                case "WorkflowSubmit":
                    return new Item(Guid.Empty, 0, "WorkflowSubmit", SR.GetString("ViewMethodDisplayName_WorkflowSubmit"), null, null, ItemType.ViewMethod, context: null, value: "WorkflowSubmit");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Case-insensitive membership test against ViewSystemMethods.
        /// </summary>
        public static bool IsViewSystemMethod(string name)
        {
            bool result = false;

            if (ViewSystemMethods.Contains(name))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Adds Init, PostInit, OnError and Submit, in that order, when every FormEvents bit is
        /// set; otherwise returns an empty collection.
        /// </summary>
        private ItemCollection GetFormSystemEvents(ResultTypes resultTypes)
        {
            var results = new ItemCollection();

            if ((resultTypes & ResultTypes.FormEvents) == ResultTypes.FormEvents)
            {
                results.Add(GetFormSystemItem("Init"));
                results.Add(GetFormSystemItem("PostInit"));
                results.Add(GetFormSystemItem("OnError"));
                results.Add(GetFormSystemItem("Submit"));
            }

            return results;
        }

        /// <summary>
        /// Builds a form system event item by exact name. Unlike the view items, these set no
        /// Value. Unknown names return null.
        /// </summary>
        internal static Item GetFormSystemItem(string name)
        {
            switch (name)
            {
                case "Init":
                    return new Item(Guid.Empty, 0, "Init", SR.GetString("FormEventDisplayName_Init"), null, null, ItemType.FormEvent);
                case "PostInit":
                    return new Item(Guid.Empty, 0, "PostInit", SR.GetString("FormEventDisplayName_PostInit"), null, null, ItemType.FormEvent);
                case "OnError":
                    {
                        var item = new Item(Guid.Empty, 0, "OnError", SR.GetString("FormEventDisplayName_Error"), null, null, ItemType.FormEvent);
                        var parameters = new ItemCollection();
                        parameters.Add(Guid.Empty, 0, "ErrorMessage", SR.GetString("SystemEventErrorMessageParameter"), null, null, ItemType.MethodParameter, context: "ErrorMessage");
                        parameters.Add(Guid.Empty, 0, "ErrorDetail", SR.GetString("SystemEventErrorDetailParameter"), null, null, ItemType.MethodParameter, context: "ErrorDetail");
                        parameters.Add(Guid.Empty, 0, "ErrorType", SR.GetString("SystemEventErrorTypeParameter"), null, null, ItemType.MethodParameter, context: "ErrorType");
                        item.Items.AddRange(parameters);
                        return item;
                    }
                case "WorkflowActioned":
                    return new Item(Guid.Empty, 0, "WorkflowActioned", SR.GetString("FormMethodDisplayName_WorkflowActioned"), null, null, ItemType.FormEvent);
                case "WorkflowSubmit":
                    return new Item(Guid.Empty, 0, "WorkflowSubmit", SR.GetString("FormMethodDisplayName_WorkflowSubmit"), null, null, ItemType.FormEvent);
                case "Submit":
                    return new Item(Guid.Empty, 0, "Submit", SR.GetString("FormEventDisplayName_Submit"), null, null, ItemType.FormEvent);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Case-sensitive check of five fixed names. "Submit" has an item in GetFormSystemItem but
        /// returns false here.
        /// </summary>
        public static bool IsFormSystemMethod(string name)
        {
            if (name == "Init" || name == "PostInit" || name == "OnError" || name == "WorkflowActioned" || name == "WorkflowSubmit")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lists control types, optionally limited to exact, case-sensitive names. A null or empty
        /// name array means every type. Each item can carry its Style, its events and its methods
        /// with their parameters.
        /// </summary>
        private ItemCollection GetControlTypeResults(string[] targetNames, ResultTypes resultTypes)
        {
            var results = new ItemCollection();
            var controlTypes = GetControlTypeExplorer();
            List<string> restrictedTargetNames = null;

            if (targetNames != null && targetNames.Length > 0)
            {
                restrictedTargetNames = new List<string>(targetNames);
            }

            foreach (ControlTypeInfo controlType in controlTypes.ControlTypes)
            {
                // A requested name that matches no registered type just produces no item, without
                // an error.
                if (restrictedTargetNames == null || restrictedTargetNames.Contains(controlType.Name))
                {
                    var controlTypeItem = new Item();
                    controlTypeItem.Name = controlType.Name;
                    controlTypeItem.DisplayName = controlType.Name;
                    controlTypeItem.ItemType = ItemType.ControlType;

                    // Style is attached only for ControlTypes, so event-only or method-only
                    // requests get bare type items.
                    if ((resultTypes & ResultTypes.ControlTypes) != 0)
                    {
                        controlTypeItem.Properties.Add("Style", controlType.Styles);
                    }

                    results.Add(controlTypeItem);

                    if ((resultTypes & ResultTypes.ControlTypeEvents) != 0)
                    {
                        foreach (string eventName in controlType.Events)
                        {
                            controlTypeItem.Items.Add(Guid.Empty, 0, eventName, SR.GetString("ControlEventDisplayName_" + eventName), eventName, null, ItemType.ControlEvent, context: null, value: eventName);
                        }
                    }

                    if ((resultTypes & (ResultTypes.ControlMethods | ResultTypes.ControlMethodParameters)) != 0)
                    {
                        foreach (ControlTypeMethod method in controlType.Methods)
                        {
                            var methodItem = new Item(method.Guid, 0, method.Name, method.DisplayName, method.Description, method.ReturnType, ItemType.ControlMethod);
                            controlTypeItem.Items.Add(methodItem);

                            if ((resultTypes & ResultTypes.ControlMethodParameters) != 0)
                            {
                                foreach (ControlTypeMethodParameter parameter in method.Parameters)
                                {
                                    var methodParameterItem = new Item(parameter.Guid, 0, parameter.Name, parameter.DisplayName, parameter.Description, parameter.DataType, ItemType.ControlMethodParameter);
                                    methodParameterItem.Properties.Add("IsRequired", parameter.IsRequired.ToString());
                                    methodItem.Items.Add(methodParameterItem);
                                }
                            }
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Builds workflow folder, process set, process, activity and event trees. With
        /// ResultFlags.Client the data comes from the client connection and is limited to processes
        /// the user may start or view. Otherwise the management server lists default process set
        /// versions, filtered by the backslash path in targetNames. Nothing is built unless
        /// ProcessFolders, ProcessSets or Processes is set.
        /// </summary>
        private ItemCollection GetWorkflowResults(string[] targetNames, ResultTypes resultsTypes, ResultFlags resultFlags)
        {
            var results = new ItemCollection();

            if ((resultsTypes & (ResultTypes.ProcessFolders | ResultTypes.ProcessSets | ResultTypes.Processes)) != 0)
            {
                if ((resultFlags & ResultFlags.Client) != 0)
                {
                    var conn = GetWorkflowClient();
                    // Only processes the connected user holds Start or View rights on are
                    // returned.
                    var procRights = ProcRights.Start | ProcRights.View;
                    var procInstances = conn.GetProcesses(procRights);

                    foreach (SourceCode.Workflow.Client.Process procInstance in procInstances)
                    {
                        var resultItem = new Item();
                        resultItem.ItemType = ItemType.Process;
                        resultItem.Name = procInstance.FullName;
                        resultItem.DisplayName = procInstance.Name;
                        // The folder is the first backslash segment of the full name, so
                        // "Finance\Expenses" is grouped under "Finance". targetNames is not used
                        // on this path.
                        var procFolder = procInstance.FullName.Split('\\')[0];
                        // ToString followed by int.Parse turns the IDs into plain ints for the
                        // property strings and the definition request.
                        var procID = int.Parse(procInstance.ProcID.ToString());
                        var procSetID = int.Parse(procInstance.ProcSetID.ToString());
                        Item folderItem = null;
                        Item procSetItem = null;

                        // Linear, case-insensitive search for an existing folder item, so
                        // processes from the same folder share one folder item.
                        if (results.Count > 0)
                        {
                            for (int i = 0; i < results.Count; i++)
                            {
                                if (results[i].Name.Equals(procFolder, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    folderItem = results[i];
                                    break;
                                }
                            }
                        }

                        if (folderItem == null)
                        {
                            folderItem = new Item();
                            folderItem.ItemType = ItemType.ProcessFolder;
                            folderItem.Name = procFolder;
                            folderItem.DisplayName = procFolder;
                            results.Add(folderItem);
                        }

                        // With only ProcessFolders set, this path returns just folder items.
                        if ((resultsTypes & (ResultTypes.ProcessSets | ResultTypes.Processes)) != 0)
                        {
                            if (folderItem.Items.Count > 0)
                            {
                                for (int i = 0; i < folderItem.Items.Count; i++)
                                {
                                    if (folderItem.Items[i].Name.Equals(procInstance.FullName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        procSetItem = folderItem.Items[i];
                                        break;
                                    }
                                }
                            }

                            // One process set item per full name. Each process item is placed
                            // under it.
                            if (procSetItem == null)
                            {
                                procSetItem = new Item();
                                procSetItem.ItemType = ItemType.ProcessSet;
                                procSetItem.Name = procInstance.FullName;
                                procSetItem.DisplayName = procInstance.Name;
                                procSetItem.Properties.Add("ProcSetID", procSetID.ToString());
                                procSetItem.Properties.Add("ProcID", procID.ToString());
                                folderItem.Items.Add(procSetItem);
                            }

                            procSetItem.Items.Add(resultItem);
                        }

                        // Each process needs a ViewProcessDefinition call and an XML parse, so
                        // requesting Activities costs one extra round trip per process.
                        if ((resultsTypes & ResultTypes.Activities) != 0)
                        {
                            string procDef = conn.ViewProcessDefinition(procID);
                            var defDoc = new XmlDocument();
                            defDoc.LoadXml(procDef);

                            // The activity named Start is always left out on this path.
                            string xpath = "//Activities/Activity[@Name!='Start']";
                            string evenXPath = "//Events/Event";

                            // To keep only activities with client events (Type 2), the XPath gets
                            // an ID predicate. For example, client events on activities 5 and 9
                            // give "//Activities/Activity[@Name!='Start'][@ID=5 or @ID=9]". If no
                            // client events exist, no predicate is added and all activities except
                            // Start are listed.
                            if ((resultsTypes & ResultTypes.ActivitiesWithClientEvents) != 0)
                            {
                                XmlNodeList events = defDoc.SelectNodes(evenXPath + "[@Type=2]");
                                if (events.Count > 0)
                                {
                                    xpath += "[";

                                    for (int e = 0; e < events.Count; e++)
                                    {
                                        xpath += (e > 0 ? " or " : "") + "@ID=" + events[e].Attributes["ActID"].Value;
                                    }

                                    xpath += "]";
                                }
                            }

                            var activityNodeList = defDoc.SelectNodes(xpath);
                            foreach (XmlNode activity in activityNodeList)
                            {
                                var activityItem = new Item();
                                activityItem.ItemType = ItemType.Activity;
                                activityItem.Name = string.Format("{0}\\{1}", procInstance.FullName, activity.Attributes["Name"].Value);
                                activityItem.DisplayName = activity.Attributes["DisplayName"].Value;
                                activityItem.Properties.Add("ActID", activity.Attributes["ID"].Value);
                                activityItem.Properties.Add("ProcID", procID.ToString());
                                // IsStart is always "False" here, since the Start activity was
                                // excluded by the XPath.
                                activityItem.Properties.Add("IsStart", Boolean.FalseString);
                                resultItem.Items.Add(activityItem);

                                // Events are selected by their ActID attribute, so each activity
                                // only gets its own events.
                                if ((resultsTypes & ResultTypes.Events) != 0)
                                {
                                    var eventDocs = defDoc.SelectNodes(evenXPath + "[@ActID=" + activity.Attributes["ID"].Value + "]");

                                    foreach (XmlNode e in eventDocs)
                                    {
                                        string type = "";

                                        // Type codes 1, 2 and 3 map to server, client and IPC
                                        // events; any other code leaves SubType as an empty
                                        // string.
                                        switch (e.Attributes["Type"].Value)
                                        {
                                            case "1":
                                                type = "ServerEvent";
                                                break;
                                            case "2":
                                                type = "ClientEvent";
                                                break;
                                            case "3":
                                                type = "IPCEvent";
                                                break;
                                        }

                                        var eventItem = new Item();
                                        eventItem.ItemType = ItemType.Event;
                                        eventItem.SubType = type;
                                        eventItem.Name = e.Attributes["Name"].Value;
                                        eventItem.DisplayName = e.Attributes["DisplayName"].Value;
                                        eventItem.Description = e.Attributes["Description"].Value;
                                        eventItem.Properties.Add("ProcID", procID.ToString());
                                        eventItem.Properties.Add("ActID", e.Attributes["ActID"].Value);
                                        eventItem.Properties.Add("EventID", e.Attributes["ID"].Value);
                                        activityItem.Items.Add(eventItem);
                                    }
                                }
                            }
                        }
                    }
                }
                else //design rights for forms designer
                {
                    // Design path: folders come from the management server's default process set
                    // listing, optionally limited to sets with client events.
                    var manager = GetWorkflowManager();
                    ProcessFolders workflowFolders;

                    if ((resultsTypes & ResultTypes.ActivitiesWithClientEvents) != 0)
                    {
                        workflowFolders = manager.GetDefaultProcSetProcesses(EventTypes.ClientEvent);
                    }
                    else
                    {
                        workflowFolders = manager.GetDefaultProcSetProcesses();
                    }

                    foreach (ProcessFolder procFolder in workflowFolders)
                    {
                        Item folderItem = null;
                        ItemCollection folderItems = null;
                        // A folder path such as "A\B" is split so each segment becomes one level
                        // in the folder tree.
                        var folderNames = procFolder.FolderName.Split('\\');
                        // With no targetNames every folder is shown; otherwise the loop below must
                        // match every folder segment.
                        bool displayFolder = targetNames == null;

                        // A folder deeper than the target path can never match. For the target
                        // "A\B\Proc\Act", folder "A\B" matches, "A\C" fails on its second segment,
                        // and a five-level folder is skipped.
                        if (!displayFolder && folderNames.Length <= targetNames.Length)
                        {
                            // Each pass compares one segment of the folder path with the target
                            // segment at the same position, and the loop stops at the first
                            // mismatch.
                            for (int x = 0; x < folderNames.Length; x++)
                            {
                                displayFolder = string.Equals(targetNames[x], folderNames[x], StringComparison.InvariantCultureIgnoreCase);
                                if (!displayFolder) break;
                            }
                        }

                        // Walks the folder segments, reusing folders already in the tree and
                        // creating missing ones.
                        if (displayFolder)
                        {
                            Item currentFolder = null;
                            ItemCollection currentCollection = results;

                            for (int x = 0; x < folderNames.Length; x++)
                            {
                                currentFolder = null;

                                // No break, so if two sibling folders matched ignoring case, the
                                // last one would be reused.
                                foreach (var existingFolder in currentCollection)
                                {
                                    if (string.Equals(existingFolder.Name, folderNames[x], StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        currentFolder = existingFolder;
                                    }
                                }

                                if (currentFolder == null)
                                {
                                    currentFolder = new Item();
                                    currentFolder.Name = folderNames[x];
                                    currentFolder.DisplayName = folderNames[x];
                                    currentFolder.ItemType = ItemType.ProcessFolder;

                                    // The top-most newly created folder is held back instead of
                                    // being added. folderItems remembers where it belongs, and it
                                    // is attached only if a process set ends up shown, so empty
                                    // branches never appear. Deeper new folders are attached
                                    // straight away under it.
                                    if (folderItem == null)
                                    {
                                        folderItem = currentFolder;
                                        folderItems = currentCollection;
                                    }
                                    else
                                    {
                                        currentCollection.Add(currentFolder);
                                    }
                                }

                                // Descends into the folder just found or created, so after the
                                // loop currentFolder is the folder for the last path segment.
                                currentCollection = currentFolder.Items;
                            }

                            // The target segment right after the folder path names the process
                            // set. For target "A\B\Proc\Act" and folder "A\B", procName is "Proc"
                            // and activityName is "Act". Missing segments give empty strings,
                            // which match everything.
                            string procName = targetNames != null && targetNames.Length > folderNames.Length ? targetNames[folderNames.Length] : "";

                            string activityName = targetNames != null && targetNames.Length > (folderNames.Length + 1) ? targetNames[folderNames.Length + 1] : "";

                            bool displayProcessSet = false;

                            if ((resultsTypes & (ResultTypes.ProcessSets | ResultTypes.Processes)) != 0)
                            {
                                foreach (ProcessSet procSet in procFolder.ProcessSets)
                                {
                                    // A process set is kept when no name filter applies or its
                                    // short name equals procName exactly.
                                    if (targetNames == null || String.IsNullOrEmpty(procName) || procName == procSet.Name)
                                    {
                                        var procSetItem = new Item();
                                        procSetItem.Name = procSet.FullName;
                                        procSetItem.DisplayName = procSet.Name;
                                        procSetItem.Description = procSet.Description;
                                        procSetItem.ItemType = ItemType.ProcessSet;
                                        procSetItem.Properties.Add("ProcSetID", procSet.ProcSetID.ToString());
                                        procSetItem.Properties.Add("ProcID", procSet.ProcID.ToString());

                                        if ((resultsTypes & ResultTypes.Processes) != 0)
                                        {
                                            foreach (Process proc in procSet.Processes)
                                            {
                                                bool displayedProcess = false;

                                                // Only the default version of each process is
                                                // listed, carrying its version number.
                                                if (proc.DefaultVersion)
                                                {
                                                    if (targetNames == null || String.IsNullOrEmpty(procName) || procName == procSet.Name)
                                                    {
                                                        var procItem = new Item();
                                                        procItem.Name = procSet.FullName;
                                                        procItem.DisplayName = procSet.Name;
                                                        procItem.Version = proc.VersionNumber;
                                                        procItem.ItemType = ItemType.Process;

                                                        if ((resultsTypes & ResultTypes.Activities) != 0)
                                                        {
                                                            foreach (Activity activity in proc.Activities)
                                                            {
                                                                // Activities are filtered by exact name when the
                                                                // target path has an activity segment. Any shown
                                                                // activity marks the process as displayed.
                                                                if (targetNames == null || String.IsNullOrEmpty(activityName) || activityName == activity.Name)
                                                                {
                                                                    displayedProcess = true;
                                                                    var resultItem = new Item();
                                                                    resultItem.Name = string.Format("{0}\\{1}", procSet.FullName, activity.Name);
                                                                    resultItem.DisplayName = activity.DisplayName;
                                                                    resultItem.Description = activity.Description;
                                                                    resultItem.ItemType = ItemType.Activity;
                                                                    resultItem.Properties.Add("ActID", activity.ID.ToString());
                                                                    resultItem.Properties.Add("ProcID", activity.ProcID.ToString());
                                                                    resultItem.Properties.Add("IsStart", activity.IsStart.ToString());

                                                                    // Adds fixed worklist properties: SerialNumber typed
                                                                    // as a ProcessProperty, five ActivityProperty items
                                                                    // and a "getworkflowactions" Result item that points
                                                                    // at the Results action collection.
                                                                    if ((resultsTypes & ResultTypes.ActivityProperties) != 0)
                                                                    {
                                                                        var serialNumberItem = new Item();
                                                                        serialNumberItem.Name = "SerialNumber";
                                                                        serialNumberItem.DisplayName = Resources.FormsHelper.SerialNumber;
                                                                        serialNumberItem.ItemType = ItemType.ProcessProperty;
                                                                        resultItem.Items.Add(serialNumberItem);

                                                                        var actionNameItem = new Item();
                                                                        actionNameItem.Name = "ActionName";
                                                                        actionNameItem.DisplayName = Resources.FormsHelper.ActionName;
                                                                        actionNameItem.ItemType = ItemType.ActivityProperty;
                                                                        resultItem.Items.Add(actionNameItem);

                                                                        var displayNameItem = new Item();
                                                                        displayNameItem.Name = "DisplayName";
                                                                        displayNameItem.DisplayName = Resources.FormsHelper.DisplayName;
                                                                        displayNameItem.ItemType = ItemType.ActivityProperty;
                                                                        resultItem.Items.Add(displayNameItem);

                                                                        var dataItem = new Item();
                                                                        dataItem.Name = "Data";
                                                                        dataItem.DisplayName = Resources.FormsHelper.Data;
                                                                        dataItem.ItemType = ItemType.ActivityProperty;
                                                                        resultItem.Items.Add(dataItem);

                                                                        var descriptionItem = new Item();
                                                                        descriptionItem.Name = "Description";
                                                                        descriptionItem.DisplayName = Resources.FormsHelper.Description;
                                                                        descriptionItem.ItemType = ItemType.ActivityProperty;
                                                                        resultItem.Items.Add(descriptionItem);

                                                                        var instructionsItem = new Item();
                                                                        instructionsItem.Name = "Instructions";
                                                                        instructionsItem.DisplayName = Resources.FormsHelper.Instructions;
                                                                        instructionsItem.ItemType = ItemType.ActivityProperty;
                                                                        resultItem.Items.Add(instructionsItem);

                                                                        var priorityItem = new Item();
                                                                        priorityItem.Name = "Priority";
                                                                        priorityItem.DisplayName = Resources.FormsHelper.Priority;
                                                                        priorityItem.ItemType = ItemType.ActivityProperty;
                                                                        resultItem.Items.Add(priorityItem);

                                                                        var actionsItem = new Item();
                                                                        actionsItem.Name = "getworkflowactions";
                                                                        actionsItem.DisplayName = Resources.FormsHelper.Actions;
                                                                        actionsItem.ItemType = ItemType.Result;
                                                                        actionsItem.Properties.Add("ActionPropertyCollection", "Results");
                                                                        resultItem.Items.Add(actionsItem);
                                                                    }

                                                                    // Activity data and XML fields are fetched per
                                                                    // activity, and hidden fields are left out.
                                                                    if ((resultsTypes & ResultTypes.ActivityDataFields) != 0)
                                                                    {
                                                                        var actDataFields = manager.GetActivityDataFields(activity.ProcID, activity.ID);

                                                                        foreach (ActivityDataField actDataField in actDataFields)
                                                                        {
                                                                            if (!actDataField.Hidden)
                                                                            {
                                                                                var resultItem2 = new Item();
                                                                                resultItem2.Name = actDataField.Name;
                                                                                resultItem2.DisplayName = actDataField.Name;
                                                                                resultItem2.SubType = actDataField.Type;
                                                                                resultItem2.ItemType = ItemType.ActivityDataField;
                                                                                resultItem2.Properties.Add("ProcID", actDataField.ProcID.ToString());
                                                                                resultItem2.Properties.Add("ActID", actDataField.ActID.ToString());
                                                                                resultItem2.Properties.Add("Hidden", actDataField.Hidden.ToString());
                                                                                resultItem.Items.Add(resultItem2);
                                                                            }
                                                                        }
                                                                    }

                                                                    if ((resultsTypes & ResultTypes.ActivityXmlFields) != 0)
                                                                    {
                                                                        var actXmlFields = manager.GetActivityXmlFields(activity.ProcID, activity.ID);

                                                                        foreach (ActivityXMLField actXmlField in actXmlFields)
                                                                        {
                                                                            if (!actXmlField.Hidden)
                                                                            {
                                                                                var resultItem2 = new Item();
                                                                                resultItem2.Name = actXmlField.Name;
                                                                                resultItem2.DisplayName = actXmlField.Name;
                                                                                resultItem2.SubType = actXmlField.Type;
                                                                                resultItem2.ItemType = ItemType.ActivityXmlField;
                                                                                resultItem2.Properties.Add("ProcID", actXmlField.ProcID.ToString());
                                                                                resultItem2.Properties.Add("ActID", actXmlField.ActID.ToString());
                                                                                resultItem2.Properties.Add("Hidden", actXmlField.Hidden.ToString());
                                                                                resultItem.Items.Add(resultItem2);
                                                                            }
                                                                        }
                                                                    }

                                                                    // Events are fetched by activity ID alone and keep
                                                                    // their own EventType as SubType.
                                                                    if ((resultsTypes & ResultTypes.Events) != 0)
                                                                    {
                                                                        var events = manager.GetActivityEvents(activity.ID);

                                                                        foreach (SourceCode.Workflow.Management.Event e in events)
                                                                        {
                                                                            var resultItem2 = new Item();
                                                                            resultItem2.Name = e.Name;
                                                                            resultItem2.DisplayName = e.Name;
                                                                            resultItem2.Description = e.Description;
                                                                            resultItem2.SubType = e.EventType;
                                                                            resultItem2.ItemType = ItemType.Event;
                                                                            resultItem2.Properties.Add("ProcID", e.ProcID.ToString());
                                                                            resultItem2.Properties.Add("ActID", e.ActID.ToString());
                                                                            resultItem2.Properties.Add("EventID", e.ID.ToString());
                                                                            resultItem.Items.Add(resultItem2);
                                                                        }
                                                                    }
                                                                    procItem.Items.Add(resultItem);
                                                                }
                                                            }
                                                        }

                                                        // Process data fields are fetched per process ID,
                                                        // and hidden fields are left out.
                                                        if ((resultsTypes & ResultTypes.ProcessDataFields) != 0)
                                                        {
                                                            var procDataFields = manager.GetProcessDataFields(proc.ProcID);

                                                            foreach (ProcessDataField procDataField in procDataFields)
                                                            {
                                                                if (!procDataField.Hidden)
                                                                {
                                                                    var resultItem = new Item();
                                                                    resultItem.Name = procDataField.Name;
                                                                    resultItem.DisplayName = procDataField.Name;
                                                                    resultItem.SubType = procDataField.Type;
                                                                    resultItem.ItemType = ItemType.ProcessDataField;
                                                                    resultItem.Properties.Add("ProcID", procDataField.ProcID.ToString());
                                                                    resultItem.Properties.Add("Hidden", procDataField.Hidden.ToString());
                                                                    procItem.Items.Add(resultItem);
                                                                }
                                                            }
                                                        }

                                                        if ((resultsTypes & ResultTypes.ProcessXmlFields) != 0)
                                                        {
                                                            var procXmlFields = manager.GetProcessXMLFields(proc.ProcID);

                                                            foreach (ProcessXMLField procXmlField in procXmlFields)
                                                            {
                                                                // ItemReferences is excluded here because it is
                                                                // exposed separately through ProcessItemReferences.
                                                                if (!procXmlField.Hidden && procXmlField.Name != "ItemReferences")
                                                                {
                                                                    var resultItem = new Item();
                                                                    resultItem.Name = procXmlField.Name;
                                                                    resultItem.DisplayName = procXmlField.Name;
                                                                    resultItem.SubType = procXmlField.Type;
                                                                    resultItem.ItemType = ItemType.ProcessXmlField;
                                                                    resultItem.Properties.Add("ProcID", procXmlField.ProcID.ToString());
                                                                    resultItem.Properties.Add("Hidden", procXmlField.Hidden.ToString());
                                                                    procItem.Items.Add(resultItem);
                                                                }
                                                            }
                                                        }

                                                        // Reads the ItemReferences field's initial value as
                                                        // XML and turns each itemReferences/itemReference
                                                        // element into an item, using its name and falling
                                                        // back to the name when displayName is empty.
                                                        if ((resultsTypes & ResultTypes.ProcessItemReferences) != 0)
                                                        {
                                                            var procXmlFields = manager.GetProcessXMLFields(proc.ProcID);

                                                            foreach (ProcessXMLField procXmlField in procXmlFields)
                                                            {
                                                                if (procXmlField.Name == "ItemReferences")
                                                                {
                                                                    string val = procXmlField.InitialValue.ToString();

                                                                    foreach (XmlElement elm in XmlHelper.CreateXmlDocument(val).SelectNodes("itemReferences/itemReference"))
                                                                    {
                                                                        string referenceName = elm.GetAttribute("name");
                                                                        string referenceDisplayName = elm.GetAttribute("displayName");
                                                                        referenceDisplayName = String.IsNullOrEmpty(referenceDisplayName) ? referenceName : referenceDisplayName;

                                                                        var resultItem = new Item();
                                                                        resultItem.Name = referenceName;
                                                                        resultItem.DisplayName = referenceDisplayName;
                                                                        resultItem.SubType = procXmlField.Type;
                                                                        resultItem.ItemType = ItemType.ProcessItemReference;
                                                                        procItem.Items.Add(resultItem);
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // Adds a fixed ProcessInstance node whose children
                                                        // describe instance properties, with a nested
                                                        // Originator node for the originator's details. All
                                                        // display names come from resources.
                                                        if ((resultsTypes & ResultTypes.ProcessProperties) != 0)
                                                        {
                                                            // STD PROCESS PROPERTIES.....

                                                            // ProcInstance
                                                            Item procInstance = new Item();
                                                            procInstance.Name = "ProcessInstance";
                                                            procInstance.DisplayName = Resources.FormsHelper.ProcessInstance;
                                                            procInstance.ItemType = ItemType.ProcessInstance;
                                                            procItem.Items.Add(procInstance);

                                                            //ID
                                                            Item id = new Item();
                                                            id.Name = "ID";
                                                            id.DisplayName = Resources.FormsHelper.ID;
                                                            id.ItemType = ItemType.ProcessProperty;
                                                            procInstance.Items.Add(id);

                                                            //Name
                                                            Item name = new Item();
                                                            name.Name = "Name";
                                                            name.DisplayName = Resources.FormsHelper.Name;
                                                            name.ItemType = ItemType.ProcessProperty;
                                                            procInstance.Items.Add(name);

                                                            //Description
                                                            Item description = new Item();
                                                            description.Name = "Description";
                                                            description.DisplayName = Resources.FormsHelper.Description;
                                                            description.ItemType = ItemType.ProcessProperty;
                                                            procInstance.Items.Add(description);

                                                            // Guid
                                                            Item guid = new Item();
                                                            guid.Name = "Guid";
                                                            guid.DisplayName = Resources.FormsHelper.GUID;
                                                            guid.ItemType = ItemType.ProcessProperty;
                                                            procInstance.Items.Add(guid);

                                                            //ExpectedDuration
                                                            Item expectedDuration = new Item();
                                                            expectedDuration.Name = "ExpectedDuration";
                                                            expectedDuration.DisplayName = Resources.FormsHelper.ExpectedDuration;
                                                            expectedDuration.ItemType = ItemType.ProcessProperty;
                                                            procInstance.Items.Add(expectedDuration);

                                                            //Folio
                                                            Item folio = new Item();
                                                            folio.Name = "Folio";
                                                            folio.DisplayName = Resources.FormsHelper.Folio;
                                                            folio.ItemType = ItemType.ProcessProperty;
                                                            procInstance.Items.Add(folio);

                                                            //Originator
                                                            Item originator = new Item();
                                                            originator.Name = "Originator";
                                                            originator.DisplayName = Resources.FormsHelper.Originator;
                                                            originator.ItemType = ItemType.ProcessProperty;
                                                            procInstance.Items.Add(originator);

                                                            //Originator.Name
                                                            Item originatorName = new Item();
                                                            originatorName.Name = "OriginatorName";
                                                            originatorName.DisplayName = Resources.FormsHelper.Name;
                                                            originatorName.ItemType = ItemType.ProcessProperty;
                                                            originator.Items.Add(originatorName);

                                                            //Originator.DisplayName
                                                            Item originatorDisplayName = new Item();
                                                            originatorDisplayName.Name = "OriginatorDisplayName";
                                                            originatorDisplayName.DisplayName = Resources.FormsHelper.DisplayName;
                                                            originatorDisplayName.ItemType = ItemType.ProcessProperty;
                                                            originator.Items.Add(originatorDisplayName);

                                                            //Originator.Email
                                                            Item originatorEmail = new Item();
                                                            originatorEmail.Name = "OriginatorEmail";
                                                            originatorEmail.DisplayName = Resources.FormsHelper.Email;
                                                            originatorEmail.ItemType = ItemType.ProcessProperty;
                                                            originator.Items.Add(originatorEmail);

                                                            //Originator.Description
                                                            Item originatorDescription = new Item();
                                                            originatorDescription.Name = "OriginatorDescription";
                                                            originatorDescription.DisplayName = Resources.FormsHelper.Description;
                                                            originatorDescription.ItemType = ItemType.ProcessProperty;
                                                            originator.Items.Add(originatorDescription);

                                                            //Originator.Label
                                                            Item originatorLabel = new Item();
                                                            originatorLabel.Name = "OriginatorLabel";
                                                            originatorLabel.DisplayName = Resources.FormsHelper.Label;
                                                            originatorLabel.ItemType = ItemType.ProcessProperty;
                                                            originator.Items.Add(originatorLabel);

                                                            //Originator.FQN
                                                            Item originatorFQN = new Item();
                                                            originatorFQN.Name = "OriginatorFQN";
                                                            originatorFQN.DisplayName = Resources.FormsHelper.FQN;
                                                            originatorFQN.ItemType = ItemType.ProcessProperty;
                                                            originator.Items.Add(originatorFQN);

                                                            //Originator.Manager
                                                            Item originatorManager = new Item();
                                                            originatorManager.Name = "OriginatorManager";
                                                            originatorManager.DisplayName = Resources.FormsHelper.Manager;
                                                            originatorManager.ItemType = ItemType.ProcessProperty;
                                                            originator.Items.Add(originatorManager);

                                                            //Originator.ManagedUsers
                                                            Item originatorManagedUsers = new Item();
                                                            originatorManagedUsers.Name = "OriginatorManagedUsers";
                                                            originatorManagedUsers.DisplayName = Resources.FormsHelper.ManagedUsers;
                                                            originatorManagedUsers.ItemType = ItemType.ProcessProperty;
                                                            originator.Items.Add(originatorManagedUsers);

                                                            //Priority
                                                            Item priority = new Item();
                                                            priority.Name = "Priority";
                                                            priority.DisplayName = Resources.FormsHelper.Priority;
                                                            priority.ItemType = ItemType.ProcessProperty;
                                                            procInstance.Items.Add(priority);

                                                            //StartDate
                                                            Item startDate = new Item();
                                                            startDate.Name = "StartDate";
                                                            startDate.DisplayName = Resources.FormsHelper.StartDate;
                                                            startDate.ItemType = ItemType.ProcessProperty;
                                                            procInstance.Items.Add(startDate);

                                                            //ViewFlow
                                                            Item viewFlow = new Item();
                                                            viewFlow.Name = "ViewFlow";
                                                            viewFlow.DisplayName = Resources.FormsHelper.ViewFlow;
                                                            viewFlow.ItemType = ItemType.ProcessProperty;
                                                            procInstance.Items.Add(viewFlow);
                                                        }

                                                        // With ActivitiesWithClientEvents set, a process is
                                                        // only shown when at least one of its activities was
                                                        // added. This hides processes with no matching
                                                        // client-event activities.
                                                        if (((resultsTypes & ResultTypes.ActivitiesWithClientEvents) == 0) || displayedProcess)
                                                        {
                                                            procSetItem.Items.Add(procItem);
                                                            displayProcessSet = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // The process set is attached to the deepest folder of
                                        // this path once displayProcessSet has become true.
                                        if (displayProcessSet)
                                        {
                                            currentFolder.Items.Add(procSetItem);
                                        }
                                    }
                                }

                                // Only now is the held-back top folder attached to its parent
                                // collection, because something under it will be shown.
                                if (displayProcessSet && folderItem != null)
                                {
                                    folderItems.Add(folderItem);
                                }
                            }
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// One item per enum member name, with the name used as Name, DisplayName and Value. No
        /// numeric values are recorded.
        /// </summary>
        private ItemCollection GetEnumResults(Type enumType, ItemType itemType)
        {
            var results = new ItemCollection();

            foreach (var value in Enum.GetNames(enumType))
            {
                results.Add(Guid.Empty, 0, value, value, null, null, itemType, context: null, value: value);
            }

            return results;
        }
        #endregion

        #region Private support methods

        /// <summary>
        /// Lazy accessor: created once on the shared connection and reused. Public, unlike the
        /// other accessors.
        /// </summary>
        public SmartObjectManagementServer GetSmartObjectManagementServer()
        {
            if (_soManager == null)
            {
                _soManager = new SmartObjectManagementServer();
                _soManager.Connection = GetConnection();
            }

            return _soManager;
        }

        /// <summary>
        /// Client-side SmartObject server, used for detailed SmartObject objects with their methods
        /// and properties.
        /// </summary>
        SmartObjectClientServer GetSmartObjectClientServer()
        {
            if (_soClient == null)
            {
                _soClient = new SmartObjectClientServer();
                _soClient.Connection = GetConnection();
            }

            return _soClient;
        }

        /// <summary>
        /// Opens a BaseAPI connection from _connectionString on first use unless a connection was
        /// supplied. Every manager and client on this instance shares the result.
        /// </summary>
        SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection GetConnection()
        {
            if (_connection == null)
            {
                var baseAPI = new SourceCode.Hosting.Client.BaseAPI.BaseAPI();
                baseAPI.CreateConnection();
                baseAPI.Connection.Open(_connectionString);
                _connection = baseAPI.Connection;
            }

            return _connection;
        }

        /// <summary>
        /// Maps two class names, compared case-insensitively, to fixed class GUIDs. Any other name
        /// returns Guid.Empty.
        /// </summary>
        Guid GetDependencyClassID(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "smartobject":
                    return new Guid("9812F4EA-75C9-48C1-83DB-578FCCE0CBC7");
                case "smartobject service instance":
                    return new Guid("BB063376-0A7B-4849-BE59-49CDF511DC91");
            }

            return Guid.Empty;

        }

        /// <summary>
        /// A null or empty GUID array lists every SmartObject; otherwise only the listed ones.
        /// </summary>
        SmartObjectExplorer GetSmartObjectExplorer(Guid[] guids)
        {
            if (guids == null || guids.Length == 0)
            {
                return GetSmartObjectManagementServer().GetSmartObjects();
            }
            else
            {
                return GetSmartObjectManagementServer().GetSmartObjects(guids);
            }
        }

        /// <summary>
        /// Wraps any failure in a new Exception whose message names the GUID, keeping the original
        /// as InnerException.
        /// </summary>
        SmartObject GetSmartObjectDetails(Guid guid)
        {
            try
            {
                return GetSmartObjectClientServer().GetSmartObject(guid);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed to get details of SmartObject {0}", guid), ex);
            }
        }

        /// <summary>
        /// Fetches all definitions in one call as a single publish document, then parses it into
        /// separate SmartObjectDefinition objects.
        /// </summary>
        SmartObjectDefinition[] GetSmartObjectDefinitions(Guid[] guids)
        {
            string smartObjectsDefinition;
            smartObjectsDefinition = GetSmartObjectManagementServer().GetSmartObjectDefinitions(guids, false);
            var defs = SmartObjectDefinitionsPublish.Create(smartObjectsDefinition);
            return defs.SmartObjects.ToArray();
        }

        /// <summary>
        /// Batch fetch of detailed SmartObjects in one call.
        /// </summary>
        SmartObject[] GetSmartObjectDetails(Guid[] guids)
        {
            return GetSmartObjectClientServer().GetSmartObjects(guids);
        }

        /// <summary>
        /// Creates the FormsManager once. Code that reads _wsManager directly relies on this having
        /// run.
        /// </summary>
        FormsManager GetFormsManager()
        {
            if (_wsManager == null)
            {
                _wsManager = new FormsManager();
                _wsManager.Connection = GetConnection();
            }

            return _wsManager;
        }

        /// <summary>
        /// Client-side forms API, used for detailed Form and View objects and for validation
        /// patterns.
        /// </summary>
        FormsClient GetFormsClient()
        {
            if (_wsClient == null)
            {
                _wsClient = new FormsClient();
                _wsClient.Connection = GetConnection();
            }

            return _wsClient;
        }

        /// <summary>
        /// Uses the factory given at construction when there is one; otherwise opens a new workflow
        /// connection with _connectionString. Either way the connection is cached for later calls.
        /// </summary>
        SourceCode.Workflow.Client.Connection GetWorkflowClient()
        {
            if (_wfClient == null)
            {
                if (_wfClientFunction != null)
                {
                    _wfClient = _wfClientFunction.Invoke();
                }
                else
                {
                    _wfClient = new SourceCode.Workflow.Client.Connection();
                    _wfClient.Open(_connectionString);
                }
            }

            return _wfClient;
        }

        /// <summary>
        /// Lazily created workflow management server on the shared connection.
        /// </summary>
        WorkflowManagementServer GetWorkflowManager()
        {
            if (_wfManager == null)
            {
                _wfManager = new WorkflowManagementServer();
                _wfManager.Connection = GetConnection();
            }

            return _wfManager;
        }

        /// <summary>
        /// A null or empty array lists every form the explorer returns; otherwise only the given
        /// GUIDs.
        /// </summary>
        FormExplorer GetFormExplorer(Guid[] guids)
        {
            var manager = GetFormsManager();

            if (guids == null || guids.Length == 0)
            {
                return manager.GetForms();
            }
            else
            {
                return manager.GetForms(guids);
            }
        }

        /// <summary>
        /// Batch fetch of detailed Form objects for the given GUIDs.
        /// </summary>
        FormCollection GetFormDetails(Guid[] guids)
        {
            return GetFormsClient().GetForms(guids);
        }

        /// <summary>
        /// Same null-or-empty fallback as GetFormExplorer, for views.
        /// </summary>
        ViewExplorer GetViewExplorer(Guid[] guids)
        {
            var manager  = GetFormsManager();

            if (guids == null || guids.Length == 0)
            {
                return manager.GetViews();
            }
            else
            {
                return manager.GetViews(guids);
            }
        }

        /// <summary>
        /// Batch fetch of detailed View objects for the given GUIDs.
        /// </summary>
        ViewCollection GetViewDetails(Guid[] guids)
        {
            return GetFormsClient().GetViews(guids);
        }

        /// <summary>
        /// Not cached, so each call asks the server again for the control type list.
        /// </summary>
        ControlTypeExplorer GetControlTypeExplorer()
        {
            return GetFormsManager().GetControlTypes();
        }

        /// <summary>
        /// Sets a named design property under node, creating DesignProperties and the Property
        /// element when missing and replacing any existing Value. For example, Invalid set to true
        /// gives DesignProperties/Property with Name "Invalid" and Value "true", and calling it
        /// again leaves one Value.
        /// </summary>
        private void SetDesignProperty(XmlNode node, string propertyName, string propertyValue)
        {
            var dp = node.SelectSingleNode("DesignProperties");
            if (dp == null) dp = node.AppendChild(node.OwnerDocument.CreateElement("DesignProperties"));
            // The Property element is matched by the text of its Name child, built into the XPath
            // with the name inside single quotes.
            var p = dp.SelectSingleNode("Property[Name='" + propertyName + "']");
            if (p == null)
            {
                p = dp.AppendChild(node.OwnerDocument.CreateElement("Property"));

                p.AppendChild(node.OwnerDocument.CreateElement("Name"))
                 .AppendChild(node.OwnerDocument.CreateTextNode(propertyName));
            }
            // Removing the old Value first ensures the property never holds two values.
            var v = p.SelectSingleNode("Value");
            if (v != null) p.RemoveChild(v);
            p.AppendChild(node.OwnerDocument.CreateElement("Value"))
             .AppendChild(node.OwnerDocument.CreateTextNode(propertyValue));
        }

        #endregion
    }
}
