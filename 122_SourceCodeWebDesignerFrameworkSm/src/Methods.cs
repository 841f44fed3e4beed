/*
 * Reads form, category and SmartObject data through the forms manager and wrappers from an
 * IFormsServiceProvider, and turns it into designer objects such as asset trees, states, rules,
 * handlers and item references. GetCategoryForms and GetForm build an asset tree in three steps:
 * GetRootAssetPath, then GetChildCategories, then the category's forms. GetFormContent, GetRules
 * and GetRuleHandlersConditionsAndActions walk each form's State → Event → Handler → Action tree
 * and match Process actions against a workflow name (fqn) by method name and property values.
 * GetItemReferences derives references from the SmartObject sources of the form's views.
 * PublishClientEvent and UpateForm fill a single key/value resource dictionary and hand it to a
 * publisher, and PublishClientEvent sets up _formsField before its first use.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Filters;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Plugins.Forms;
using SourceCode.WebDesigner.ServerProvider;
using SourceCode.Forms.Client;
using SourceCode.Forms.Deployment.Publish;
using SourceCode.Forms.Utilities;
using static SourceCode.Categories.Client.CategoryServer;
using SourceCode.SharePoint15.WorkflowIntegration;
using SourceCode.SmartObjects.Management;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.SmartForms;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.WebDesigner.Framework.SmartForms.Interfaces;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.SmartObjects.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Resource = SourceCode.WebDesigner.Framework.SmartForms.Resource;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using ActionType = SourceCode.Forms.Authoring.Eventing.ActionType;
using Condition = SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.Condition;
using Event = SourceCode.Forms.Authoring.Eventing.Event;
using Expression = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression;
using Form = SourceCode.Forms.Authoring.Form;
using FormParameter = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.FormParameter;
using Handler = SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.Handler;
using HandlerType = SourceCode.Forms.Authoring.Eventing.HandlerType;
using Rule = SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.Rule;
using State = SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.State;
using ViewType = SourceCode.Forms.Management.ViewType;

namespace SourceCode.WebDesigner.Framework.SmartForms
{
    public partial class Methods
    {
        /// <summary>
        /// Resolved once in the constructor and used for every form, view and definition lookup.
        /// Its Connection is also reused by each RuleHelper, FormsClient, SmartObjectClientServer,
        /// SmartObjectManagementServer and FormsHelper that this class creates.
        /// </summary>
        private readonly IFormsManagerWrapper _formsManager;
        /// <summary>
        /// Kept so the category and SmartObject management wrappers can be resolved on first access
        /// instead of at construction.
        /// </summary>
        private readonly IFormsServiceProvider _formsServiceProvider;

        /// <summary>
        /// Backing field for CategoryServerWrapper; it stays null until that property is first
        /// read.
        /// </summary>
        private ICategoryServerWrapper _categoryServerWrapper;
        /// <summary>
        /// Backing field for SmartObjectManagementServerWrapper, filled on first read of the
        /// property.
        /// </summary>
        private ISmartObjectManagementServerWrapper _smartObjectManagementServerWrapper;
        /// <summary>
        /// Method name written onto the attachment item references built in the List-view branch of
        /// GetItemReferences.
        /// </summary>
        private const string GetAttachments = "GetAttachments";

        /// <summary>
        /// Method type string written onto attachment item references, next to the GetAttachments
        /// method name.
        /// </summary>
        private const string List = "list";
        /// <summary>
        /// GetStartWorkflowForms and GetFormContent compare this name after ToLower on both sides.
        /// GetAction compares it with exact, case-sensitive equality.
        /// </summary>
        private const string StartWorkflowMethodName = "StartProcess";
        /// <summary>
        /// Name of the action method that opens a worklist item for an activity. It is matched
        /// together with the action's ActivityFullName property in GetFormContent and GetAction.
        /// </summary>
        private const string LoadProcessAction = "LoadProcess";
        /// <summary>
        /// Only GetAction uses this, to flag actions whose ActivityFullName equals the given FQN as
        /// submit actions.
        /// </summary>
        private const string SubmitProcessAction = "ActionProcess";
        /// <summary>
        /// Event name that makes a start rule the default in GetRules when its source is a Button
        /// named "save button".
        /// </summary>
        private const string OnClick = "OnClick";
        /// <summary>
        /// Name shown for the base state in place of its own name, in GetFormContent, GetFormStates
        /// and GetRules.
        /// </summary>
        private const string BaseState = "(Base State)";
        private K2Field _smartObjectServer;
        /// <summary>
        /// PublishClientEvent calls SetupEnvironmentFields when this is null. Its DesignTimeValue
        /// is the base to which "/Form/" and a form name are appended in the navigateto branch.
        /// </summary>
        private K2Field _formsField;
        private K2Field _mailServer;

        private ArtifactLibraryFieldPart _formsServerArtifact;

        /// <summary>
        /// Only the forms manager is resolved here. The direct cast throws InvalidCastException if
        /// the provider returns an object of another type, whereas the two wrapper properties use
        /// as and yield null in that case.
        /// </summary>
        public Methods(IFormsServiceProvider formsServiceProvider)
        {
            _formsServiceProvider = formsServiceProvider;
            _formsManager = (IFormsManagerWrapper)_formsServiceProvider.GetService(typeof(IFormsManagerWrapper));
        }

        /// <summary>
        /// Lazy getter that asks the provider once and caches the result. If the provider returns
        /// null or an object of another type, the field stays null and the lookup runs again on the
        /// next read.
        /// </summary>
        public ICategoryServerWrapper CategoryServerWrapper
        {
            get
            {
                if(_categoryServerWrapper == null)
                {
                    _categoryServerWrapper = _formsServiceProvider.GetService(typeof(ICategoryServerWrapper)) as ICategoryServerWrapper;
                }
                return _categoryServerWrapper;
            }
        }

        /// <summary>
        /// Same lazy pattern as CategoryServerWrapper. GetItemReferences and
        /// IsSharePointIntegrationForm read SmartObject definitions through this wrapper.
        /// </summary>
        public ISmartObjectManagementServerWrapper SmartObjectManagementServerWrapper
        {
            get
            {
                if(_smartObjectManagementServerWrapper == null)
                {
                    _smartObjectManagementServerWrapper = _formsServiceProvider.GetService(typeof(ISmartObjectManagementServerWrapper)) as ISmartObjectManagementServerWrapper;
                }
                return _smartObjectManagementServerWrapper;
            }
        }

        /// <summary>
        /// Gets the assets i.e. Categories and Forms
        /// </summary>
        /// <returns>AssetItem aggregate object</returns>
        public AssetItem GetCategoryForms(int CategoryId = 0)
        {
            // Categories come from the manager for dataType.Workflow. GetForm and
            // GetFormCategoryAndName read from the same manager.
            var categoryManager = CategoryServerWrapper.GetCategoryManager((int)dataType.Workflow, false, true);
            // Any CategoryId below 1, including the default 0, falls back to the root category. So
            // a caller passing 0 or -5 gets the tree from the top.
            var id = CategoryId < 1 ? categoryManager.RootCategory.Id : CategoryId;
            var category = categoryManager.Categories.GetCategoryById(id);

            // The returned asset is the requested category itself; a category whose Id is 1 is
            // titled "*" instead of its metadata display name. The three calls below then fill its
            // path, its direct children and its forms, in that order, all on rootAsset.
            var rootAsset = CreateAsset(category.Name, category.Id == 1 ? "*" : category.Metadata.DisplayName, category.Id.ToString(), AssetItemTypes.Category);

            GetRootAssetPath(category, rootAsset);
            GetChildCategories(category, rootAsset);
            GetCategoryForms(category.Id, rootAsset);
            return rootAsset;
        }

        /// <summary>
        /// Gets the forms for each category
        /// </summary>
        public void GetCategoryForms(int categoryId, AssetItem rootAsset)
        {
            // Loads category data for forms (dataType.Form) and keeps only the entries attached to
            // categoryId. Each entry's Data is parsed with new Guid below, which throws
            // FormatException for any text that is not a Guid.
            var categoryData = CategoryServerWrapper.GetCategoryManagerData((int)dataType.Workflow, true, dataType.Form, true).Categories.GetCategoryById(categoryId).CategoryDataList.ToList();

           // With no data entries no forms query is made, and rootAsset keeps only the child
           // categories added before.
           if(categoryData.Count > 0)
           {
                var ids = new Guid[categoryData.Count];
                for(var i=0;i<categoryData.Count;i++)
                {
                    ids[i]=new Guid(categoryData[i].Data);
                }
                // All forms of the category are fetched in one batch call by their Guids, not with
                // one call per id.
                var forms = _formsManager.GetForms(ids);
                if(forms.Forms.Count > 0)
                {
                    foreach (FormInfo frm in forms.Forms)
                    {
                        // System forms are left out. Every other form becomes a leaf asset keyed
                        // by its Guid and is appended after the child category assets already in
                        // rootAsset.items.
                        if (!frm.IsSystem)
                        {
                            rootAsset.items.Add(CreateAsset(frm.Name.ToString(), frm.DisplayName, frm.Guid.ToString(), AssetItemTypes.Leaf));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the start event rules for a specific process
        /// </summary>
        /// <param name="processName">The name of the process to get the start event rules for</param>
        /// <returns></returns>
        public List<StartWorkflow> GetStartWorkflowForms(string processName, string[] intendedForms)
        {
            // Criteria: forms whose FolioData equals processName, And-ed with SubFormGuid equal to
            // false, grouped by FolioData. The Or holds a single predicate, so it filters exactly
            // like that one Equals.
            var orFilter = new Or();
            orFilter.Predicates.Add(new Equals(new PropertyExpression(FilterProperty.FolioData), new ValueExpression(processName)));

            var isStartEventPredicate = new Equals(new PropertyExpression(FilterProperty.SubFormGuid), new ValueExpression(false));
            var mainFilter = new And(isStartEventPredicate, orFilter);
            var criteria = new Criteria(FilterComponent.FormInfo, DetailType.None, mainFilter);
            criteria.Groupers.Add(new Grouper(GroupProperty.FolioData));

            // Each returned form's full definition is loaded and walked state by state to find
            // Start Workflow actions for processName.
            var forms = _formsManager.GetForms(criteria);
            var formRuleHelper = new RuleHelper(_formsManager.Connection);
            var startWorkflows = new List<StartWorkflow>();

            foreach (FormInfo form in forms.Forms)
            {
                // ruleName is reset per form and recomputed for each matching action, so one
                // form's name never leaks into the next.
                string ruleName = string.Empty;
                var formDefinition = _formsManager.GetFormDefinition(form.Guid);
                var formObject = new Form(formDefinition);

                foreach (SourceCode.Forms.Authoring.Eventing.State state in formObject.States)
                {
                    var stateNode = state;
                    foreach (Event ev in stateNode.Events)
                    {
                        var eventNode = ev;
                        // Only On events are searched; Constants events such as Init are skipped.
                        if (eventNode.EventType == EventType.On)
                        {
                            foreach (SourceCode.Forms.Authoring.Eventing.Handler handler in eventNode.Handlers)
                            {
                                foreach (Action action in handler.Actions)
                                {

                                    // A match needs a Process action whose method equals
                                    // StartProcess ignoring case. On the next line, its
                                    // ProcessName property must equal processName ignoring case,
                                    // and the action must not be a reference action.
                                    if (action.ActionType == ActionType.Process && action.Method.ToLower().CompareTo(StartWorkflowMethodName.ToLower()) == 0)
                                    {
                                        /*START: Check for the action properties for Start Workflow Action*/
                                        if (action.Properties["ProcessName"].Equals(processName, StringComparison.InvariantCultureIgnoreCase) && !action.IsReference)
                                        {
                                            // The rule name defaults to the event's friendly name.
                                            // The friendly rule name replaces it only when it is
                                            // non-empty and the event carries an IsCustomName
                                            // property, the same rule GetRules uses for
                                            // displayName.
                                            ruleName = formRuleHelper.GetEventFriendlyName(eventNode, false);

                                            var customRuleName = formRuleHelper.GetRuleFriendlyName(eventNode);
                                            if (!string.IsNullOrEmpty(customRuleName))
                                            {
                                                if (eventNode.Properties.Contains("IsCustomName"))
                                                    ruleName = customRuleName;
                                            }

                                            // One StartWorkflow entry is made per matching action.
                                            // A form with start actions in two rules or states
                                            // therefore yields two entries with the same formId
                                            // but different ruleId, state and actionId.
                                            var workFlowForm = new StartWorkflow
                                            {
                                                formId = form.Guid.ToString(),
                                                formDisplayName = form.DisplayName,
                                                formSystemName = form.Name.ToString(),
                                                ruleId = eventNode.DefinitionGuid.ToString(),
                                                ruleName = ruleName,
                                                state = new State()
                                                {
                                                    id = stateNode.Guid.ToString(),
                                                    name = stateNode.Name,
                                                    isBase = stateNode.IsBase,
                                                },
                                                actionId = action.Guid.ToString()
                                            };

                                            //fetch all the action options
                                            for (var p = 0; p < action.Parameters.Count; p++)
                                            {
                                                // Only parameters that target a Result are kept.
                                                // Each becomes an item reference named by TargetID,
                                                // with SourceID as the SmartObject source id;
                                                // Property targets such as Folio are not collected
                                                // here.
                                                var actionParams = action.Parameters[p];
                                                if (actionParams.TargetType == MappingTargetType.Result)
                                                {
                                                    var itemReference = new ItemReference()
                                                    {
                                                        name = actionParams.TargetID,
                                                        smartObjectSourceID = actionParams.SourceID
                                                    };
                                                    workFlowForm.itemReferences.collection.Add(itemReference);
                                                }
                                            }

                                            startWorkflows.Add(workFlowForm);
                                        }
                                        /*END: Check for the action properties for Start Workflow Action*/
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Fallback that runs only when no form has a matching start action and intendedForms
            // is given. Each intended form name is looked up directly and becomes an entry without
            // rule, state or action ids; names that resolve to no form are skipped.
            if(intendedForms != null && (startWorkflows.Any() == false))
            {
                var intendedFormsFolio = intendedForms.Length;
                for(var intendedFormFolio = 0; intendedFormFolio < intendedFormsFolio; intendedFormFolio++)
                {
                    var form = _formsManager.GetForm(intendedForms[intendedFormFolio]);
                    if(form != null)
                    {
                        var workFlowForm = new StartWorkflow
                        {
                            formId = form.Guid.ToString(),
                            formDisplayName = form.DisplayName,
                            formSystemName = form.Name
                        };
                        // The entry's item references are replaced by those GetItemReferences
                        // builds from the form's views. GetFormById must find the form again for
                        // this to work.
                        workFlowForm.itemReferences.collection = GetItemReferences(GetFormById(form.Guid), workFlowForm.itemReferences.collection.ToList()).collection;
                        startWorkflows.Add(workFlowForm);
                    }
                }
            }

            return startWorkflows;
        }

        /// <summary>
        /// Gets the category asset that holds the form
        /// </summary>
        /// <param name="formIdentifier"></param>
        /// <returns>AssetItem</returns>
        public AssetItem GetForm(string formIdentifier)
        {
           // The identifier is tried as a Guid, then as a name. It must name an existing form,
           // because form.Guid is read on the next line without a null check.
           var form = GetFormDefinitionByNameOrId(formIdentifier);
          
            // A return value of -1 means the form is in no category, and then the method returns
            // null. It also returns null when the category id is not in the Workflow category
            // list.
            var categoryId = CategoryServerWrapper.GetCategoryDataById(form.Guid.ToString(), dataType.Form.ToString());
            if (categoryId!=-1)
            {
                var category = CategoryServerWrapper.GetCategoryManager((int)dataType.Workflow, false, true).CategoryList.FirstOrDefault(c => { return c.Id == categoryId; });
                
                if (category != null)
                {
                    // From here the asset is built as in GetCategoryForms(int). The caller gets
                    // the form's own category as root, with its path, child categories and all its
                    // forms, not the form alone.
                    var rootAsset = CreateAsset(category.Name, category.Id == 1 ? "*" : category.Metadata.DisplayName, category.Id.ToString(), AssetItemTypes.Category);
                    GetRootAssetPath(category, rootAsset);
                    GetChildCategories(category, rootAsset);
                    GetCategoryForms(category.Id, rootAsset);
                    return rootAsset;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the Forms content
        /// </summary>
        /// <param name="formIdentifier"></param>
        /// <returns>FormContent</returns>
        public FormContent GetFormContent(string formIdentifier, string fqn, bool isStartEvent, Guid ruleId)
        {
            // formIdentifier may be a Guid string or a form name (see GetFormInfo). An unknown
            // form throws with the FormNotExists resource message.
            var form = GetFormInfo(formIdentifier);
            var itemReferenceMappings = new List<ItemReference>();

            if(form == null)
                throw new Exception(Resource.FormNotExists);

            var formObject = GetFormById(form.Guid);
            var formRuleHelper = new RuleHelper(_formsManager.Connection);
            // Defaults that hold when no matching rule is found: command showmessage and
            // workflowAllocate true. checkedOutBy is filled only while the form is checked out.
            var content = new FormContent()
            {
                actionCommand = "showmessage",
                checkedOutBy = form.IsCheckedOut ? form.CheckedOutBy : string.Empty,
                workflowAllocate = true
            };

            // GetFormById returns null if the form no longer exists. In that case only the
            // defaults above are returned, with no states, item references or parameters.
            if(formObject != null)
            {
                var ruleFound = false;

                //get states collections
                foreach(SourceCode.Forms.Authoring.Eventing.State state in formObject.States)
                {
                    // First pass lists every state and renames the base state to BaseState. Unlike
                    // GetFormStates, it does not set isBase.
                    var formsState = new State();
                    formsState.id = state.Guid.ToString();
                    if(state.IsBase)
                    {
                        formsState.name = BaseState;
                    }
                    else
                    {
                        formsState.name = state.Name;
                    }
                    content.states.Add(formsState);
                }

                // Second pass looks for the first action that matches. The ruleFound breaks below
                // stop all four nested loops at that action.
                foreach(SourceCode.Forms.Authoring.Eventing.State state in formObject.States)
                {
                    foreach(Event ev in state.Events)
                    {
                        if(ev.EventType == EventType.On)
                        {
                            foreach(SourceCode.Forms.Authoring.Eventing.Handler handler in ev.Handlers)
                            {
                                foreach(Action action in handler.Actions)
                                {
                                    // Both branches need a Process action and compare names
                                    // ignoring case. Start mode: method StartProcess, ProcessName
                                    // equal to fqn, and ruleId either Guid.Empty or equal to the
                                    // event's DefinitionGuid. Otherwise: method LoadProcess with
                                    // ActivityFullName equal to fqn. Example: isStartEvent false
                                    // and fqn "Folder\\Proc\\Act" match a LoadProcess action whose
                                    // ActivityFullName is "folder\\proc\\act".
                                    if((action.ActionType == ActionType.Process && action.Method.ToLower().CompareTo(StartWorkflowMethodName.ToLower()) == 0 && action.Properties["ProcessName"].Equals(fqn, StringComparison.InvariantCultureIgnoreCase) && isStartEvent && (ruleId == Guid.Empty || ruleId == ev.DefinitionGuid))  || (action.ActionType == ActionType.Process && action.Method.ToLower().CompareTo(LoadProcessAction.ToLower()) == 0 && action.Properties["ActivityFullName"].Equals(fqn, StringComparison.InvariantCultureIgnoreCase) && !isStartEvent))
                                    {
                                        var workflowAction = new SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.Action();
                                        // The rule is identified by the event's Guid, the action
                                        // by its DefinitionGuid. The following lines record the
                                        // action's predecessor, its handler and that handler's
                                        // predecessor.
                                        var ruleObj = new Rule()
                                        {
                                            id = ev.Guid.ToString()
                                        };

                                        workflowAction.id = action.DefinitionGuid.ToString();
                                        workflowAction.actionType = SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.ActionType.AddWorkflowActivityAction;
                                        workflowAction.previousActionId = action.PredecessorGuid.ToString();
                                        workflowAction.handlerId = action.Handler.Guid.ToString();
                                        workflowAction.previousHandlerId = action.Handler.PredecessorGuid.ToString();
                                        var itemReference = new ItemReference();
                                        // Parameter scan. A Folio property target sets
                                        // content.folio only when its source is a non-empty
                                        // literal Value. For StartProcess actions, each Result
                                        // target adds an item reference mapping.
                                        for(var i = 0; i < action.Parameters.Count; i++)
                                        {

                                            //folio
                                            if(action.Parameters[i].TargetType == MappingTargetType.Property && action.Parameters[i].TargetID == "Folio")
                                            {
                                                if(!string.IsNullOrEmpty(action.Parameters[i].SourceValue))
                                                {
                                                    if((action.Parameters[i].SourceType == MappingSourceType.Value))
                                                    {
                                                        content.folio = action.Parameters[i].SourceValue;
                                                    }
                                                }
                                            }
                                            else if(action.Parameters[i].TargetType == MappingTargetType.Result && action.Method.ToLower().CompareTo(StartWorkflowMethodName.ToLower()) == 0)
                                            {
                                                itemReference.name = action.Parameters[i].TargetID;
                                                itemReference.smartObjectSourceID = action.Parameters[i].SourceID;
                                                itemReferenceMappings.Add(itemReference);
                                            }
                                        }

                                        // For LoadProcess actions the mapping runs the other way:
                                        // a result whose source is a workflow Result takes its
                                        // name from SourceID and its SmartObject source id from
                                        // TargetID.
                                        if(action.Method.ToLower().CompareTo(LoadProcessAction.ToLower()) == 0)
                                        {
                                            for(var r = 0; r < action.Results.Count; r++)
                                            {
                                                if(action.Results[r].SourceType == MappingSourceType.Result)
                                                {
                                                    itemReference.name = action.Results[r].SourceID;
                                                    itemReference.smartObjectSourceID = action.Results[r].TargetID;
                                                    itemReferenceMappings.Add(itemReference);
                                                }
                                            }
                                        }
                                        // Records which rule, action and state hold the workflow
                                        // action, and whether that state is the form's default
                                        // state.
                                        content.workflowActionRule = ruleObj;
                                        content.workflowAction = workflowAction;
                                        content.workflowActionStateId = state.Guid.ToString();
                                        content.isWorkflowActionStateDefault = state.IsDefault;
                                        // Only worklist (LoadProcess) matches read the strip
                                        // location and after-submit settings; start-event matches
                                        // keep the defaults set above.
                                        if(!isStartEvent)
                                        {
                                            SetWorkflowStripDetails(content, action, state, formRuleHelper);
                                        }
                                        ruleFound = true;
                                        break;
                                    }
                                }
                                if(ruleFound) break;
                            }
                        }
                        if(ruleFound) break;
                    }
                    if(ruleFound) break;
                }
                // With no LoadProcess match, the mappings come from the process's start actions.
                // The process name is fqn up to its last backslash, so "Folder\\Proc\\Act" gives
                // "Folder\\Proc". fqn must contain a backslash, or Substring receives length -1
                // and throws.
                if(!isStartEvent && !ruleFound)
                {
                    var startWorkFlows = GetStartWorkflowForms(fqn.Substring(0, fqn.LastIndexOf('\\')), null);
                    foreach(var startWorkFlow in startWorkFlows)
                    {
                        foreach(var itemReference in startWorkFlow.itemReferences.collection)
                        {
                            itemReferenceMappings.Add(itemReference);
                        }
                    }
                }
                // Item references are always rebuilt from the form's views. Parameters are looked
                // up by form name, which reloads the definition in GetFormParameters.
                content.itemReferences = GetItemReferences(formObject, itemReferenceMappings).collection;
                content.parameters = GetFormParameters(formObject.Name);
            }
            return content;
        }

        /// <summary>
        /// Gets the form parameters of a given form
        /// </summary>
        /// <param name="formIdentifier">name string of the form to get the parameters for</param>
        /// <returns></returns>
        public VariantListCollection<FormParameter> GetFormParameters(string formIdentifier, Form formDefinition = null)
        {
            // A caller that already holds a Form can pass it to skip the reload. Otherwise
            // formIdentifier is resolved by Guid or name, and an unknown form gives an empty
            // collection.
            var formObject = formDefinition;
            if (formDefinition == null)
            {
                formObject = GetFormDefinitionByNameOrId(formIdentifier);
            }

            var formParameters = new VariantListCollection<FormParameter>();
            if (formObject != null)
            {
                // Each form parameter becomes a name/value pair of text expressions: the name
                // holds the parameter's name and the value an empty text field. Example:
                // parameters "Id" and "Mode" give two FormParameter items in that order.
                for (var p = 0; p < formObject.Parameters.Count; p++)
                {
                    //Create left expression for a form parameter
                    var leftExpression = new Expression();
                    var leftTextField = new TextField
                    {
                        text = formObject.Parameters[p].Name,
                        returnType = ConfiguredSmartFieldTypes.Text,  // only this type is supported
                        componentId = 10004  //reserved
                    };
                    leftExpression.smartFields.Add(leftTextField);

                    //Blank value; use default value
                    var rightTextField = new TextField
                    {
                        text = string.Empty,
                        returnType = ConfiguredSmartFieldTypes.Text,// only this type is supported
                        componentId = 10004 //reserved
                    };

                    var rightExpression2 = new Expression();
                    rightExpression2.smartFields.Add(rightTextField);

                    var formParameter = new FormParameter
                    {
                        name = leftExpression,
                        value = rightExpression2
                    };
                    formParameters.Add(formParameter);
                }
            }
            return formParameters;
        }

        /// <summary>
        /// Gets the states of a given form
        /// </summary>
        /// <param name="formIdentifier">Form Name to get formstates for</param>
        /// <returns></returns>
        public List<State> GetFormStates(string formIdentifier)
        {
            var formRuleHelper = new RuleHelper(_formsManager.Connection);
            var states = new List<State>();
            // An unknown form gives an empty list. The base state is named BaseState and flagged
            // isBase; other states keep their own names with isBase left at its default.
            var formObject = GetFormDefinitionByNameOrId(formIdentifier);
            if (formObject != null)
            {
                foreach (SourceCode.Forms.Authoring.Eventing.State stateNode in formObject.States)
                {
                    var formsState = new State
                    {
                        id = stateNode.Guid.ToString()
                    };

                    if (stateNode.IsBase)
                    {
                        formsState.name = BaseState;
                        formsState.isBase = true;
                    }
                    else
                    {
                        formsState.name = stateNode.Name;
                    }

                    states.Add(formsState);
                }
            }
            return states;
        }

        /// <summary>
        /// Gets all rules related to the given state
        /// </summary>
        /// <param name="formIdentifier">string name or guid of the form to get the rules for</param>
        /// <param name="stateId">guid of the state to get the rules for</param>
        /// <param name="isStartEvent">boolean value indicating if rule is a start event</param>
        /// <returns>List<RulsProperties></returns>
        public List<Rule> GetRules(string formIdentifier, string stateId, bool isStartEvent)
        {

            // Returns one Rule per enabled On event of the chosen state, with at most one rule
            // flagged isDefault. GetRuleHandlersConditionsAndActions can then be called with a
            // rule's id and instanceGuid.
            var rulesProperties = new List<Rule>();
            var ruleHelper = new RuleHelper(_formsManager.Connection);
            var formObject = GetFormDefinitionByNameOrId(formIdentifier);

            // An empty stateId means the base state. The form must exist, since formObject is used
            // without a null check.
            if (string.IsNullOrEmpty(stateId))
            {
                stateId = formObject.BaseState.Guid.ToString();
            }

            SourceCode.Forms.Authoring.Eventing.State state = null;
            // A non-empty stateId must be Guid text, or Guid.Parse throws. It must also name a
            // state of this form, because state is read right after this block.
            if (formObject.States.Contains(Guid.Parse(stateId)))
            {
                state = formObject.States[Guid.Parse(stateId)];
            }

            var stateproperties = new State();
            stateproperties.id = state.Guid.ToString();
            if (state.IsBase)
            {
                stateproperties.name = BaseState;
            }
            else
            {
                stateproperties.name = state.Name;
            }

            // This flag is shared by all events of the state. Once set, the non-start Init check
            // is not applied again, and the view/list start checks stop matching.
            var addViewEventExists = false;

            // if isStartEvent, the workflow action is on the load item view of the first outer most panel/area.
            // the rules in smart item reference list created firstly during a workflow integrate with forms are on the clonedview. These rules should not be navigated 
            // the rules in smart item reference list created firstly during a workflow add as form action and associated with a form view are on the form view. 
            // These rules should not be navigated
            var firstAddViewGuid = getFirstItemViewGuid(formObject);

            foreach (Event formEvent in state.Events)
            {
                //exclude constant event
                if (formEvent.EventType == EventType.On && formEvent.IsEnabled)
                {
                    var rule = new Rule()
                    {
                        id = formEvent.Guid.ToString(),
                        definitionGuid = formEvent.DefinitionGuid.ToString()
                    };

                    //get rules name based on the localization property
                    var eventNameInLocaleForLanguage = ruleHelper.GetEventFriendlyName(formEvent, false);
                    // displayName may be replaced by a custom friendly name below, but name always
                    // keeps the event's own friendly name.
                    var ruleDisplayName = eventNameInLocaleForLanguage;

                    // get FriendlyName for event
                    var friendlyNameforEvent = ruleHelper.GetRuleFriendlyName(formEvent);
                    if (!string.IsNullOrEmpty(friendlyNameforEvent))
                    {
                        if (formEvent.Properties.Contains("IsCustomName"))
                            ruleDisplayName = friendlyNameforEvent;
                    }

                    // If form fetches the start rule and there is a load action on a view within the form, set the default rule to that rule.
                    // Else set the default rule to be the constants OnInit rule
                    // In the smart forms, the load view data actions are either placed on the whenform.onLoad, whenform.onstateChanged or whenform.save.onclick event
                    // The load actions are added to empty activity if a tasklist or form needs to be allocated from the start workflow.
                    // Hence the below check is applied.
                    if (isStartEvent)
                    {
                        // Looping on event handlers actions for start rule to see if we have a default load data which might not always be on the first view
                        foreach (object handler in formEvent.Handlers)
                        {
                            foreach (Action action in ((SourceCode.Forms.Authoring.Eventing.Handler)handler).Actions)
                            {
                                // && binds tighter than ||, so the view and list-item checks apply
                                // only while no default exists, while a save button OnClick event
                                // always takes the default. Example: a rule with a Create action
                                // on firstAddViewGuid becomes default. A later CreateListItem rule
                                // is ignored, but a later save button rule takes over.
                                if ((!addViewEventExists)
                                    && ((
                                             string.Equals(action.Properties["ViewId"], firstAddViewGuid.ToString(),
                                                 StringComparison.OrdinalIgnoreCase)
                                             && (string.Equals(action.Method, "Create", StringComparison.OrdinalIgnoreCase) || string.Equals(action.Method, "UpdateDocumentMetadataById", StringComparison.OrdinalIgnoreCase)))
                                         || (string.Equals(action.Method, "CreateListItem", StringComparison.OrdinalIgnoreCase) || string.Equals(action.Method, "UpdateListItem", StringComparison.OrdinalIgnoreCase))
                                           )
                                    || (formEvent.SourceType == EventSourceType.Button && string.Equals(formEvent.Name, OnClick, StringComparison.OrdinalIgnoreCase) && string.Equals(formEvent.SourceName, "save button", StringComparison.OrdinalIgnoreCase))
                                    )
                                {
                                    // Clearing the earlier default keeps at most one rule flagged
                                    // isDefault in the returned list.
                                    var defaultRule = rulesProperties.FirstOrDefault(x => { return x.isDefault; });
                                    if(defaultRule!=null)
                                    {
                                        defaultRule.isDefault = false;
                                    }
                                    addViewEventExists = true;
                                    rule.isDefault = true;
                                }
                            }
                        }
                    }

                    // Outside start mode, the default is the first enabled On event whose source
                    // is Constants and whose name is Init, ignoring case.
                    if (!isStartEvent && !addViewEventExists)
                    {
                        if ((formEvent.SourceType == EventSourceType.Constants) && (string.Equals(formEvent.Name, "Init", StringComparison.OrdinalIgnoreCase)))
                        {
                            addViewEventExists = true;
                            rule.isDefault = true;
                        }
                    }

                    // Source, instance and subform Guids are copied as text. PublishClientEvent
                    // parses its rule's instanceGuid and subFormGuid as Guids, and
                    // GetRuleHandlersConditionsAndActions matches on an instance Guid.
                    rule.displayName = ruleDisplayName;
                    rule.name = eventNameInLocaleForLanguage;
                    rule.sourceGuid = formEvent.SourceGuid.ToString();
                    rule.instanceGuid = formEvent.InstanceGuid.ToString();
                    rule.subFormGuid = formEvent.SubFormGuid.ToString();
                    rulesProperties.Add(rule);
                }
            }
            return rulesProperties;
        }

        /// <summary>
        /// Gets the Rule associated with the action Condition
        /// </summary>
        /// <param name="formIdentifier">string name or guid of the form to get the rules for</param>
        /// <param name="formsStateId">string guid of the state to get the rules for</param>
        /// <param name="ruleGuid">rule's guid</param>
        /// <param name="ruleName">rule's name</param>
        /// <param name="instanceGuid">rule's intance guid</param>
        /// <param name="isStartEvent">boolean value indicating if rule is a start event</param>
        /// <returns>List<Handlers></returns>
        public List<Handler> GetRuleHandlersConditionsAndActions(string formIdentifier, string formsStateId,
            Guid ruleGuid, string ruleName, Guid instanceGuid, string fqn, bool isStartEvent)
        {
            // The form must exist, since BaseState is read unguarded. The state defaults to the
            // base state and is replaced only by a state whose Guid equals formsStateId; a
            // non-empty formsStateId must be Guid text.
            var formObject = GetFormDefinitionByNameOrId(formIdentifier);
            var handlers = new List<Handler>();
            var state = formObject.BaseState;

            if (!string.IsNullOrEmpty(formsStateId))
            {
                foreach (SourceCode.Forms.Authoring.Eventing.State formState in formObject.States)
                {
                    if (formState.Guid == Guid.Parse(formsStateId))
                    {
                        state = formState;
                        break;
                    }
                }
            }

            if (state != null)
            {
                HandlerCollection handlerCollection = null;
                var formRuleHelper = new RuleHelper(_formsManager.Connection);

                // The first event that is not a Constants event and has the same InstanceGuid is
                // picked if its Guid equals ruleGuid or its friendly name equals ruleName,
                // ignoring case. If none matches, handlers stays empty and only a placeholder may
                // be added below.
                foreach (Event ev in state.Events)
                {
                    if (ev.EventType != EventType.Constants)
                    {
                        if (ev.Guid == ruleGuid || string.Equals(ruleName, formRuleHelper.GetEventFriendlyName(ev, false), StringComparison.OrdinalIgnoreCase))
                        {
                            if (ev.InstanceGuid == instanceGuid)
                            {
                                handlerCollection = ev.Handlers;
                                break;
                            }
                        }
                    }
                }
                if (handlerCollection != null)
                {
                    // Each form handler is converted with its conditions and actions, and actions
                    // that start, load, submit or navigate are flagged against fqn.
                    UpdateHandlers(handlers, handlerCollection, formRuleHelper, fqn);
                }
            }

            // Start mode with no start action: a placeholder start action goes into the first
            // handler, before its first navigation action or at the end. If there are no handlers,
            // or the first one is a ForEach, a new handler holding that action is appended.
            if (isStartEvent)
            {
                if (handlers.Any(x => x.actions.Any(y => y.isStartWorkflowAction)) == false)
                {
                    var defaultHandler = handlers.FirstOrDefault();
                    if (defaultHandler != null && defaultHandler.type != HandlerType.ForEach)
                    {
                        // The title uses the second segment of fqn, so "Folder\\Proc" gives
                        // "Proc". fqn must contain a backslash, or the index [1] throws.
                        var startWorkflowAction = new SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.Action
                        {
                            isStartWorkflowAction = true,
                            title = string.Format(Resource.StartWorkflowAction, fqn.Split('\\')[1]),
                            handlerId = defaultHandler.id
                        };

                        var navigateAction = defaultHandler.actions.FirstOrDefault(x => x.isNavigateAction);

                        if (navigateAction != null)
                        {
                            defaultHandler.actions.Insert(defaultHandler.actions.IndexOf(navigateAction), startWorkflowAction);
                        }
                        else
                        {
                            defaultHandler.actions.Add(startWorkflowAction);
                        }

                        // previousActionId is set only when the placeholder is not the first
                        // action; at index 0 it stays unset.
                        if (defaultHandler.actions.IndexOf(startWorkflowAction) > 0)
                        {
                            // The previous action is the one just before startWorkflowAction.
                            startWorkflowAction.previousActionId = defaultHandler.actions[defaultHandler.actions.IndexOf(startWorkflowAction) - 1].id;
                        }
                    }
                    else
                    {
                        CreateEmptyHandlerWithWorkflowAction(handlers, fqn.Split('\\')[1]);
                    }
                }
            }
            else
            {
                // Worklist mode with no LoadProcess action: a new handler is put first, with a
                // current-activity condition and a LoadProcess placeholder. The placeholder is
                // titled by the third fqn segment, so "Folder\\Proc\\Act" gives "Act", and fqn
                // needs at least two backslashes.
                if (handlers.Any(x => x.actions.Any(y => y.isLoadProcessAction)) == false)
                {
                    CreateEmptyHandlerWithWorkflowAction(handlers, fqn.Split('\\')[2], isStartEvent);
                }
            }
            return handlers;
        }

        /// <summary>
        /// Calls the webservice to update the forms clientevent (integration points)
        /// </summary>
        /// <param name="clientEventPublishInfo"></param>
        public void PublishClientEvent(ClientEventPublish clientEventPublishInfo, string connectionString)
        {
            // Locals not assigned later are published with these starting values. Most are
            // Guid.Empty or empty strings, the serial number parameter is "SerialNo", and the load
            // action and load condition ids are fresh Guids on every call.
            var loadRuleId = Guid.Empty;
            var loadRuleInstanceId = Guid.Empty;
            var loadRuleSubformId = Guid.Empty;
            var actionId = Guid.NewGuid();
            var loadActionId = Guid.NewGuid();
            var itemoverrides = string.Empty;
            var handlerId = Guid.Empty;
            var previousHandlerId = Guid.Empty;
            var precedingActionId = Guid.Empty;
            var followingActionId = Guid.Empty;
            var workflowAfterSubmitID = Guid.Empty;

            var submitItemOverrides = string.Empty;
            var loadViewActionHandlerId = Guid.Empty;
            var loadViewActionPrecedingActionId = Guid.Empty;
            var loadViewActionFollowingActionId = Guid.Empty;
            var loadViewActionViewGuid = Guid.Empty;
            var loadViewActionViewMethod = string.Empty;
            var loadViewActionInstanceId = Guid.Empty;
            var loadViewActionparameters = string.Empty;
            var loadViewActionresults = string.Empty;
            var workflowStripLocation = string.Empty;
            var outcomesControl = string.Empty;
            var serialNoParameter = "SerialNo";
            var submitRuleId = Guid.Empty;
            var submitRuleInstanceId = Guid.Empty;
            var submitRuleSubformId = Guid.Empty;
            var submitActionId = Guid.Empty;
            var submitHandlerId = Guid.Empty;
            var submitPreviousHandlerId = Guid.Empty;
            var submitPrecedingActionId = Guid.Empty;
            var workflowMessage = string.Empty;

            // The rule's definition, instance and subform strings must be Guid text, or the Guid
            // constructor throws. They feed both the Load and the Submit rule resources, so those
            // pairs carry the same values.
            var definitionGuid = new Guid(clientEventPublishInfo.rule.definitionGuid);
            var ruleName = clientEventPublishInfo.rule.name;
            var sourceGuid = new Guid(clientEventPublishInfo.rule.sourceGuid);
            var sourceType = clientEventPublishInfo.rule.sourceType;
            var ruletype = clientEventPublishInfo.rule.type;
            var instanceGuid = new Guid(clientEventPublishInfo.rule.instanceGuid);
            var subFormGuid = new Guid(clientEventPublishInfo.rule.subFormGuid);
            loadRuleId = new Guid(clientEventPublishInfo.rule.definitionGuid);
            loadRuleInstanceId = new Guid(clientEventPublishInfo.rule.instanceGuid);
            loadRuleSubformId = new Guid(clientEventPublishInfo.rule.subFormGuid);

            // The environment fields are set up on the first publish only. _formsField provides
            // the forms base URL used by the navigateto branch.
            if(this._formsField == null)
            {
                SetupEnvironmentFields(connectionString, "");
            }

            // Every value reaches the publisher through one dictionary in ResourceList. Keys are
            // added below and are read when Publish runs at the end.
            var clientEventPublisher = new ClientEventPublisher
            {
                SmartObjectConnectionString = connectionString
            };

            var resources = new Dictionary<string, object>();
            clientEventPublisher.ResourceList.Add(resources);

            // Optional ids: an empty or null string leaves Guid.Empty, except actionId, which
            // keeps its new Guid when none is given.
            if(!string.IsNullOrEmpty(clientEventPublishInfo.handlerGuid))
            {
                handlerId = new Guid(clientEventPublishInfo.handlerGuid);
            }

            if(!string.IsNullOrEmpty(clientEventPublishInfo.previousHandlerGuid))
            {
                previousHandlerId = new Guid(clientEventPublishInfo.previousHandlerGuid);
            }

            if(!string.IsNullOrEmpty(clientEventPublishInfo.previousActionGuid))
            {
                precedingActionId = new Guid(clientEventPublishInfo.previousActionGuid);
            }

            if(!string.IsNullOrEmpty(clientEventPublishInfo.actionId))
                actionId = new Guid(clientEventPublishInfo.actionId);

            var wfAction = new WorkflowAction();
            // Only the first item reference that is a primary "capture" view, ignoring case,
            // becomes a mapping: the form item reference field is the Source and the view source
            // is the Target. Its smartObjectSourceID, viewID and instanceId must be Guid text.
            if(clientEventPublishInfo.itemReferences.Count > 0)
            {
                for(var i = 0; i < clientEventPublishInfo.itemReferences.Count; i++)
                {
                    if(string.Equals(clientEventPublishInfo.itemReferences[i].viewType, "capture", StringComparison.OrdinalIgnoreCase) && clientEventPublishInfo.itemReferences[i].primary)
                    {
                        var wfMapping = new WorkflowMapping
                        {
                            Source = new K2Field(new FormsItemReferencePart(
                                clientEventPublishInfo.itemReferences[i].name,
                                clientEventPublishInfo.itemReferences[i].displayName,
                                clientEventPublishInfo.itemReferences[i].smartObjectName,
                                clientEventPublishInfo.itemReferences[i].smartObjectMethodName)),
                            Target = new K2Field(new ViewSourcePart(
                                clientEventPublishInfo.itemReferences[i].smartObjectName,
                                Guid.Parse(clientEventPublishInfo.itemReferences[i].smartObjectSourceID),
                                clientEventPublishInfo.itemReferences[i].viewDisplayName,
                                Guid.Parse(clientEventPublishInfo.itemReferences[i].viewID),
                                Guid.Parse(clientEventPublishInfo.itemReferences[i].instanceId)))
                        };

                        wfAction.Mappings.Add(wfMapping);
                        break;
                    }
                }
            }

            // For the workflowview action type, the after-submit command decides the extra
            // resource. showmessage adds WorkflowMessage, callarule sets WorkflowAfterSubmitID,
            // and navigateto adds WorkflowNavigateUrl. Any other command adds nothing, and the
            // strip location is taken from viewAt.
            if(string.Equals("workflowview", clientEventPublishInfo.actionType, StringComparison.OrdinalIgnoreCase))
            {
                workflowStripLocation = clientEventPublishInfo.viewAt;

                switch(clientEventPublishInfo.actionCommand.ToLower())
                {
                    case "showmessage":
                        // The message is wrapped in a value part, and its DesignTimeValue is what
                        // gets published.
                        var k2Field = new K2Field(new ValueTypePart(clientEventPublishInfo.actionMessage));
                        workflowMessage = k2Field != null ? k2Field.DesignTimeValue : string.Empty;
                        resources.Add("WorkflowMessage", workflowMessage);
                        break;
                    case "callarule":
                        // afterSubmitRuleId must be Guid text here, or the Guid constructor
                        // throws.
                        workflowAfterSubmitID = new Guid(clientEventPublishInfo.afterSubmitRuleId);
                        break;
                    case "navigateto":
                        if(!string.IsNullOrEmpty(clientEventPublishInfo.afterSubmitNavigateToForm))
                        {
                            var runtimeUrl = this._formsField.DesignTimeValue;
                            // A base value B and form F give "B/Form/F". When no form is chosen,
                            // the raw afterSubmitNavigateToUrl is published instead, even if
                            // empty.
                            resources.Add("WorkflowNavigateUrl", runtimeUrl + "/Form/" + clientEventPublishInfo.afterSubmitNavigateToForm);
                        }
                        else
                        {
                            resources.Add("WorkflowNavigateUrl", clientEventPublishInfo.afterSubmitNavigateToUrl);
                        }
                        break;
                }
                // Submit ids: handler and preceding action are Guid.Empty and the action id is
                // new, so SubmitActionID changes on every publish. Outside workflowview all three
                // stay Guid.Empty.
                wfAction.HandlerID = Guid.Empty;
                wfAction.PrecedingActionID = Guid.Empty;
                wfAction.FollowingActionID = Guid.Empty;
                wfAction.ActionID = Guid.NewGuid();
                submitHandlerId = wfAction.HandlerID;
                submitPrecedingActionId = wfAction.PrecedingActionID;
                submitActionId = wfAction.ActionID;

            }

            submitRuleId = Guid.Parse(clientEventPublishInfo.rule.definitionGuid);
            submitRuleInstanceId = Guid.Parse(clientEventPublishInfo.rule.instanceGuid);
            submitRuleSubformId = Guid.Parse(clientEventPublishInfo.rule.subFormGuid);
            // The form is looked up by system name, and its Guid is published as FormID.
            var form = _formsManager.GetForm(clientEventPublishInfo.formSystemName);

            // ModifiedDate uses local time. StateID falls back to Guid.Empty when no state id is
            // given.
            resources.Add("Version", "Latest");
            resources.Add("ModifiedDate", DateTime.Now);
            resources.Add("FormID", form.Guid);
            resources.Add("FormName", clientEventPublishInfo.formName);
            resources.Add("StateID", string.IsNullOrEmpty(clientEventPublishInfo.stateId) ? Guid.Empty : Guid.Parse(clientEventPublishInfo.stateId));
            resources.Add("StateName", clientEventPublishInfo.stateName);
            resources.Add("LoadRuleID", loadRuleId);
            resources.Add("LoadRuleInstanceID", loadRuleInstanceId);
            resources.Add("LoadRuleSubformID", loadRuleSubformId);
            resources.Add("SubmitRuleID", submitRuleId);
            resources.Add("SubmitRuleInstanceID", submitRuleInstanceId);
            resources.Add("SubmitRuleSubformID", submitRuleSubformId);
            resources.Add("SubmitActionID", submitActionId);
            resources.Add("LoadActionID", actionId);
            resources.Add("LoadConditionID", loadActionId);
            resources.Add("WorkflowStripLocation", workflowStripLocation);
            resources.Add("OutcomesControl", outcomesControl);
            resources.Add("SerialNumberParameter", serialNoParameter);
            resources.Add("LoadHandlerID", handlerId);
            resources.Add("PreviousHandlerID", previousHandlerId);
            resources.Add("LoadPrecedingActionID", precedingActionId);
            resources.Add("LoadFollowingActionID", followingActionId);
            resources.Add("SubmitHandlerID", submitHandlerId);
            resources.Add("SubmitPreviousHandlerID", submitPreviousHandlerId);
            resources.Add("SubmitPrecedingActionID", submitPrecedingActionId);
            resources.Add("SubmitActionParameters", string.Empty);
            resources.Add("WorkflowAfterSubmitID", workflowAfterSubmitID);
            // The mappings built above are written as LoadActionResults. If no primary capture
            // reference was found, the collection holds no mapping.
            resources.Add("LoadActionResults", wfAction.Mappings.Write());
            resources.Add("LoadItemOverrides", itemoverrides);
            resources.Add("SubmitItemOverrides", submitItemOverrides);
            resources.Add("LoadViewActionHandlerID", loadViewActionHandlerId);
            resources.Add("LoadViewActionPrecedingActionID", loadViewActionPrecedingActionId);
            resources.Add("LoadViewActionFollowingActionID", loadViewActionFollowingActionId);
            resources.Add("LoadViewActionViewGuid", loadViewActionViewGuid);
            resources.Add("LoadViewActionViewMethod", loadViewActionViewMethod);
            resources.Add("LoadViewActionInstanceID", loadViewActionInstanceId);
            resources.Add("LoadViewActionParameters", loadViewActionparameters);
            resources.Add("LoadViewActionResults", loadViewActionresults);

            resources.Add("ActivityName", clientEventPublishInfo.activityName);
            resources.Add("ActivityDisplayName", clientEventPublishInfo.activityDisplayName);

            // For this publisher SkipFormUpdate is always false and MoveAction always true;
            // UpateForm takes MoveAction from its input.
            resources.Add("AllocateWorkflow", clientEventPublishInfo.allocateWorkflow);
            resources.Add("SkipFormUpdate", false);
            resources.Add("MoveAction", true);

            // Sends the whole resource dictionary; nothing is published before this call.
            clientEventPublisher.Publish();
        }

        /// <summary>
        /// Calls the webservice that updates the form with the fqn
        /// </summary>
        /// <param name="processPublishInfo"></param>
        public void UpateForm(ProcessPublish processPublishInfo, string connectionString)
        {

            // Same pattern as PublishClientEvent: one resource dictionary handed to a
            // ProcessPublisher, filled below, then published.
            var formProcessPublisher = new ProcessPublisher();
            formProcessPublisher.SmartObjectConnectionString = connectionString;

            var resources = new Dictionary<string, object>();
            formProcessPublisher.ResourceList.Add(resources);
            
            // Each optional id stays Guid.Empty when its string is null or empty. A non-empty
            // string must be Guid text, or Guid.Parse throws FormatException.
            var stateId = Guid.Empty;
            var ruleId = Guid.Empty;
            var ruleInstanceId = Guid.Empty;
            var ruleSubformId = Guid.Empty;
            var actionId = Guid.Empty;
            var handlerId = Guid.Empty;
            var precedingActionId = Guid.Empty;
            var followingActionId = Guid.Empty;

            if (!string.IsNullOrEmpty(processPublishInfo.stateId))
            {
                stateId = Guid.Parse(processPublishInfo.stateId);
            }

            if (!string.IsNullOrEmpty(processPublishInfo.ruleId))
            {
                ruleId = Guid.Parse(processPublishInfo.ruleId);
            }

            if (!string.IsNullOrEmpty(processPublishInfo.ruleInstanceId))
            {
                ruleInstanceId = Guid.Parse(processPublishInfo.ruleInstanceId);
            }

            if (!string.IsNullOrEmpty(processPublishInfo.ruleSubFormId))
            {
                ruleSubformId = Guid.Parse(processPublishInfo.ruleSubFormId);
            }

            if (!string.IsNullOrEmpty(processPublishInfo.actionId))
            {
                actionId = Guid.Parse(processPublishInfo.actionId);
            }

            if (!string.IsNullOrEmpty(processPublishInfo.handlerId))
            {
                handlerId = Guid.Parse(processPublishInfo.handlerId);
            }

            if (!string.IsNullOrEmpty(processPublishInfo.precedingActionId))
            {
                precedingActionId = Guid.Parse(processPublishInfo.precedingActionId);
            }

            if (!string.IsNullOrEmpty(processPublishInfo.followingActionId))
            {
                followingActionId = Guid.Parse(processPublishInfo.followingActionId);
            }

            // Item references become workflow mappings. actionParameters on the input is
            // overwritten with the written mappings, so any value the caller put there is
            // replaced.
            var workflowAction = new WorkflowAction();
            if (processPublishInfo.itemReferences != null)
            {
                WriteItemReferenceBinding(workflowAction, processPublishInfo.itemReferences);
            }
            processPublishInfo.actionParameters = (workflowAction.Mappings != null) ? workflowAction.Mappings.Write() : string.Empty;
            var form = _formsManager.GetForm(processPublishInfo.formSystemName);
          
            // The form check comes after the mappings are built, so an unknown form still changes
            // processPublishInfo.actionParameters before the exception.
            if(form == null)
                throw new Exception(Resource.FormNotExists);

            resources.Add("Version", "Latest");
            resources.Add("ModifiedDate", DateTime.Now);
            resources.Add("FormID", form.Guid);
            resources.Add("FormName", processPublishInfo.formName);
            resources.Add("StateName", processPublishInfo.stateName);
            resources.Add("MakeDefaultState", processPublishInfo.makeDefaultState);

            // Folio is published only when the first smart field has a non-empty title. That title
            // is wrapped as a value and written in folio mapping form, and any later smart fields
            // are not read.
            if (processPublishInfo.folio.smartFields.Count > 0 && !String.IsNullOrEmpty(processPublishInfo.folio.smartFields[0].title))
            {
                var folioMapping = new K2Field(new ValueTypePart(processPublishInfo.folio.smartFields[0].title));
                resources.Add("Folio", folioMapping.WriteFolioMapping());
            }

            // ItemOverrides is passed through from the input unchanged.
            resources.Add("ItemOverrides", processPublishInfo.itemOverrides);
            resources.Add("ActionParameters", processPublishInfo.actionParameters);
            resources.Add("ProcessName", processPublishInfo.processName);
            resources.Add("SkipFormUpdate", false);
            resources.Add("MoveAction", processPublishInfo.moveAction);
            resources.Add("StateID", stateId);
            resources.Add("RuleInstanceID", ruleInstanceId);
            resources.Add("RuleSubformID", ruleSubformId);
            resources.Add("ActionID", actionId);
            resources.Add("HandlerID", handlerId);
            resources.Add("PrecedingActionID", precedingActionId);
            resources.Add("FollowingActionID", followingActionId);
            resources.Add("RuleID", ruleId);
            formProcessPublisher.Publish();
        }

        /// <summary>
        /// Tries the string as a Guid first. When TryParse fails, guidForm stays Guid.Empty and the
        /// lookup goes by name; for example, "Leave Request" is looked up as a name.
        /// </summary>
        private FormInfo GetFormInfo(string form)
        {
            var guidForm = Guid.Empty;
            Guid.TryParse(form, out guidForm);
            FormInfo formInfo;
            if(guidForm != Guid.Empty)
            {
                formInfo = _formsManager.GetForm(guidForm);
            }
            else
            {
                formInfo = _formsManager.GetForm(form);
            }
            return formInfo;
        }

        /// <summary>
        /// Returns only identity, category and item reference data, with no states or rules.
        /// formInfo is used for the category lookup before its null check, so the form must exist.
        /// </summary>
        public FormContent GetFormCategoryAndName(string form)
        {
            var content = new FormContent();
            var formInfo = GetFormInfo(form);
            // The category lookup mirrors GetForm. -1, or a category missing from the Workflow
            // list, leaves categoryName and categoryId unset.
            var categoryId = CategoryServerWrapper.GetCategoryDataById(formInfo.Guid.ToString(), dataType.Form.ToString());
            if (categoryId!=-1)
            {
                var category = CategoryServerWrapper.GetCategoryManager((int)dataType.Workflow, false, true).CategoryList.Where(x => x.Id.Equals(categoryId)).FirstOrDefault();
                if (category != null)
                {
                    content.categoryName = category.Name;
                    content.categoryId = category.Id;
                }
            }
            if (formInfo != null)
            {
                // runtimeName is the form name passed through UrlHelper.VanityEncode, while
                // systemName keeps it unencoded.
                content.runtimeName = UrlHelper.VanityEncode(formInfo.Name);
                content.systemName = formInfo.Name;
                content.displayName = formInfo.DisplayName;
            }
            content.id = formInfo.Guid.ToString();
            // Item references are built from the form's current views, as in GetFormContent.
            content.itemReferences = GetItemReferences(GetFormById(formInfo.Guid), null).collection;
            return content;
        }

        /// <summary>
        /// With deleteState, the whole state is removed. Otherwise the first action with actionId
        /// in each handler is deleted (deleteAction) or loses its Result-target parameters
        /// (deleteItemReferenceMappings). Nothing happens for an unknown form or stateId. The
        /// definition is deployed whenever the state exists, even if nothing changed, and the
        /// SharePoint workflow is removed only after a state or action deletion.
        /// </summary>
        public void RemoveWorkflowIntegration(string formIdentifier, Guid actionId, Guid stateId, bool deleteAction, bool deleteState, bool deleteItemReferenceMappings, string workflowName)
        {
            var formObject = GetFormDefinitionByNameOrId(formIdentifier);
            var formChanged = false;
            if (formObject != null)
            {
                var form = GetFormInfo(formIdentifier);
                if(!form.IsCheckedOut)
                {
                    // After checkout the form info is reloaded, so CheckedOutBy reflects the new
                    // checkout.
                    _formsManager.CheckOutForm(formObject.Guid);
                    form = GetFormInfo(formIdentifier);
                }

                // The checkout owner must equal the current user's FQN, ignoring case, or the
                // method throws FormCheckedOutByAnotherUser before any change is made.
                var currentUser = this._formsManager.GetUser(null,true).FQN;
                if (!String.Equals(form.CheckedOutBy, currentUser, StringComparison.OrdinalIgnoreCase))
                    throw new Exception(Resource.FormCheckedOutByAnotherUser);

                if (formObject.States.Contains(stateId))
                {
                    if (deleteState)
                    {
                        formObject.States.Remove(stateId);
                        formChanged = true;
                    }
                    else
                    {
                        // Nested indexed loops over events, handlers and actions. The break leaves
                        // only the action loop, so the remaining handlers and events are still
                        // searched for the same actionId.
                        var state = formObject.States[stateId];
                        for (var e = 0; e < state.Events.Count; e++)
                        {
                            for (var h = 0; h < state.Events[e].Handlers.Count; h++)
                            {
                                for (var act = 0; act < state.Events[e].Handlers[h].Actions.Count; act++)
                                {
                                    if (state.Events[e].Handlers[h].Actions[act].Guid == actionId)
                                    {
                                        if (deleteAction)
                                        {
                                            state.Events[e].Handlers[h].Actions.Remove(actionId);
                                            formChanged = true;
                                        }
                                        else if (deleteItemReferenceMappings)
                                        {
                                            // Guids are collected first and removed in a second
                                            // loop, so the parameter collection is not changed
                                            // while it is being indexed.
                                            var listOfParameterGuidsToRemove = new List<Guid>();
                                            for (var itm = 0; itm < state.Events[e].Handlers[h].Actions[act].Parameters.Count; itm++)
                                            {
                                                if (state.Events[e].Handlers[h].Actions[act].Parameters[itm].TargetType == MappingTargetType.Result)
                                                {
                                                    listOfParameterGuidsToRemove.Add(state.Events[e].Handlers[h].Actions[act].Parameters[itm].Guid);
                                                }
                                            }
                                            for (var i = 0; i < listOfParameterGuidsToRemove.Count; i++)
                                            {
                                                state.Events[e].Handlers[h].Actions[act].Parameters.Remove(listOfParameterGuidsToRemove[i]);
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Deploy receives the whole definition as XML, including the in-memory
                    // removals made above.
                    this._formsManager.Deploy(formObject.ToXml());

                    if(formChanged)
                    {
                        // The SharePoint check runs on the form's Guid. Cleanup uses a
                        // WorkflowIntegrationManager on the host server connection, disposed by
                        // the using block, and workflowName selects the workflow to remove.
                        if(IsSharePointIntegrationForm(form.Guid))
                        {
                            using(var workflowIntegrationManager = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
                            {
                                workflowIntegrationManager.RemoveSharePointWorkflow(workflowName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks panels, areas and area items in order. It returns the primary source view Guid of
        /// the first Form-type view that has a primary source, or Guid.Empty when there is none.
        /// Form views without a primary source are passed over.
        /// </summary>
        private Guid getFirstItemViewGuid(Form form)
        {
            foreach(Panel formPanel in form.Panels)
            {
                foreach(Area formArea in formPanel.Areas)
                {
                    foreach(AreaItem formAreaItem in formArea.Items)
                    {
                        if(formAreaItem.ViewGuid != Guid.Empty)
                        {
                            // Each view is fetched from the manager to check its type, then
                            // fetched again by name through a FormsClient on the same connection
                            // to read its sources.
                            var view = _formsManager.GetView(formAreaItem.ViewGuid);
                            if(view.Type == ViewType.Form)
                            {
                                var formClient = new FormsClient();
                                formClient.Connection = _formsManager.Connection;
                                var token = formClient.GetView(view.Name);
                                foreach(Source tokenSource in token.Sources)
                                {
                                    if(tokenSource.IsPrimary)
                                    {
                                        return tokenSource.View.Guid;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Turns a form's views into item references. Sources of Form-type views, or ReadForm
        /// client views, give one reference each when a usable SmartObject method is found. Primary
        /// sources of attachments List views give an attachments reference. Afterwards the first
        /// primary reference's name is copied into primaryReference on every other reference.
        /// </summary>
        private ItemReferences GetItemReferences(Form form, List<ItemReference> itemReferenceMappings)
        {
            var itemReferences = new ItemReferences();
            // Client-side SmartObject server on the forms connection, used to resolve each view
            // source's SourceID to a SmartObject.
            var smartObjectServer = new SmartObjectClientServer();
            smartObjectServer.Connection = _formsManager.Connection;
            // Two lists built side by side. The first pairs each view Guid with its ViewType; the
            // second pairs it with the area item Guid, which later becomes instanceId, taken from
            // the first area item that shows that view.
            var viewInfoList = new List<KeyValuePair<Guid, ViewType>>();
            var viewInfoIdList = new List<KeyValuePair<Guid, Guid>>();
            foreach(Panel formPanel in form.Panels)
            {
                foreach(Area formArea in formPanel.Areas)
                {
                    foreach(AreaItem formAreaItem in formArea.Items)
                    {
                        if(formAreaItem.ViewGuid != Guid.Empty)
                        {
                            // Only area items that hold a view are collected; items with an empty
                            // ViewGuid are skipped.
                            var view = _formsManager.GetView(formAreaItem.ViewGuid);
                            viewInfoList.Add(new KeyValuePair<Guid, ViewType>(view.Guid, view.Type));
                            viewInfoIdList.Add(new KeyValuePair<Guid, Guid>(view.Guid, formAreaItem.Guid));
                        }
                    }
                }
            }

            var formsClient = new FormsClient();
            formsClient.Connection = _formsManager.Connection;
            // Views are processed sorted by ViewType value, not by layout order. OrderBy is
            // stable, so views of the same type keep their layout order, and this order decides
            // which primary source is found first.
            foreach(var viewItem in viewInfoList.OrderBy(x => x.Value))
            {
                var formView = formsClient.GetView(viewItem.Key);
                foreach(var viewSource in formView.Sources)
                {
                    // A source qualifies when the view is Form-type or its client type is
                    // ReadForm. Views whose name ends with the AttachmentsViewPostFix resource are
                    // excluded here.
                    if(viewItem.Value == ViewType.Form || formView.Type == SourceCode.Forms.Client.ViewType.ReadForm)
                    {
                        if(!formView.Name.EndsWith(Resource.AttachmentsViewPostFix, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // SourceID must be Guid text. Sources whose SmartObject is not found
                            // are skipped.
                            var smartObject = smartObjectServer.GetSmartObject(new Guid(viewSource.SourceID));
                            if(smartObject != null)
                            {
                                var itemReference = new ItemReference();
                                var displayName = string.Empty;
                                // Primary sources keep the SmartObject name. Other sources may get
                                // a field-qualified name, so several references to one SmartObject
                                // stay distinct.
                                itemReference.name = CreateSecondaryItemReferenceName(itemReferences.collection, formView, smartObject, out displayName, viewSource.IsPrimary);
                                itemReference.displayName = displayName;
                                itemReference.smartObjectName = smartObject.Name;
                                itemReference.smartObjectDisplayName = smartObject.Metadata.DisplayName;
                                itemReference.smartObjectID = smartObject.Guid.ToString();
                                itemReference.smartObjectSourceID = viewSource.Guid.ToString();
                                itemReference.disabled = false;
                                // Only the first primary source that reaches the collection
                                // becomes primary, with start mode smartForms; later primary
                                // sources stay non-primary.
                                if(viewSource.IsPrimary)
                                {
                                    if(itemReferences.collection.Any(x => x.primary) == false)
                                    {
                                        itemReference.primary = true;
                                        itemReference.startMode = "smartForms";
                                    }
                                }

                                // Method choice, first match wins. A default Create method is used
                                // for a CapturexForm view, else a default Read method for ReadForm
                                // or ReadOnlyFormASPSite views. Then the same search runs over all
                                // methods with Create and List. Example: a ReadForm view over a
                                // SmartObject without defaults gets its first List method.
                                var smartObjectDefaultMethodCollection = smartObject.Default.DefaultMethods;
                                var itemReferenceMethodSet = false;
                                if(smartObjectDefaultMethodCollection.Count > 0)
                                {
                                    foreach(SourceCode.SmartObjects.Client.DefaultMethod methods in smartObjectDefaultMethodCollection)
                                    {
                                        if(methods.Type == DefaultsMethodType.Create && formView.Type == SourceCode.Forms.Client.ViewType.CapturexForm)
                                        {
                                            itemReference.smartObjectMethodName = methods.Method.Name;
                                            itemReference.smartObjectMethodDisplyName = methods.Method.Metadata.DisplayName;
                                            itemReference.smartObjectMehtodType = methods.Type.ToString();
                                            itemReferenceMethodSet = true;
                                            break;
                                        }
                                    }

                                    if(itemReferenceMethodSet == false)
                                    {
                                        foreach(SourceCode.SmartObjects.Client.DefaultMethod methods in smartObjectDefaultMethodCollection)
                                        {
                                            if(methods.Type == DefaultsMethodType.Read)
                                            {
                                                if(formView.Type == SourceCode.Forms.Client.ViewType.ReadForm ||
                                                    formView.Type == SourceCode.Forms.Client.ViewType.ReadOnlyFormASPSite)
                                                {
                                                    itemReference.smartObjectMethodName = methods.Method.Name;
                                                    itemReference.smartObjectMethodDisplyName = methods.Method.Metadata.DisplayName;
                                                    itemReference.smartObjectMehtodType = methods.Type.ToString();
                                                    itemReferenceMethodSet = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // This fallback also runs when the SmartObject has no default
                                // methods at all.
                                if(itemReferenceMethodSet == false)
                                {
                                    var smartObjectMethods = smartObject.AllMethods;
                                    if(smartObjectMethods.Count > 0)
                                    {
                                        foreach(var methods in smartObjectMethods)
                                        {
                                            if(methods.Type == SourceCode.SmartObjects.Client.MethodType.Create && formView.Type == SourceCode.Forms.Client.ViewType.CapturexForm)
                                            {
                                                itemReference.smartObjectMethodName = methods.Name;
                                                itemReference.smartObjectMethodDisplyName = methods.Metadata.DisplayName;
                                                itemReference.smartObjectMehtodType = methods.Type.ToString();
                                                itemReferenceMethodSet = true;
                                                break;
                                            }
                                        }

                                        if(itemReferenceMethodSet == false)
                                        {
                                            foreach(var methods in smartObjectMethods)
                                            {
                                                if(methods.Type == SourceCode.SmartObjects.Client.MethodType.List)
                                                {
                                                    if(formView.Type == SourceCode.Forms.Client.ViewType.ReadForm || formView.Type == SourceCode.Forms.Client.ViewType.ReadOnlyFormASPSite)
                                                    {
                                                        itemReference.smartObjectMethodName = methods.Name;
                                                        itemReference.smartObjectMethodDisplyName = methods.Metadata.DisplayName;
                                                        itemReference.smartObjectMehtodType = methods.Type.ToString();
                                                        itemReferenceMethodSet = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                itemReference.viewName = formView.Name;
                                itemReference.viewDisplayName = formView.DisplayName;
                                itemReference.viewID = formView.Guid.ToString();
                                itemReference.viewType = formView.Type.ToString();
                                // Every reference of this kind gets mapping type Input, the Create
                                // display label and location outside.
                                itemReference.instanceId = viewInfoIdList.Where(x => x.Key == viewItem.Key).FirstOrDefault().Value.ToString();
                                itemReference.mappingType = MappingTypes.Input;
                                itemReference.mappingTypeDisplayName = Resource.Create;
                                itemReference.location = Location.outside;

                                //add objecttype (need for namespace)
                                var smartObjectDefinition = SmartObjectManagementServerWrapper.GetSmartObjectDefinition(smartObject.Name);
                                if(!string.IsNullOrEmpty(smartObjectDefinition))
                                {
                                    var element = XElement.Parse(smartObjectDefinition);
                                    if (!string.IsNullOrEmpty(itemReference.smartObjectMethodName))
                                    {
                                        var methodElement = element.XPathSelectElement("methods/method[@name='" + itemReference.smartObjectMethodName + "']");
                                        if (methodElement != null)
                                        {
                                            var serviceInstanceList = methodElement.XPathSelectElements("serviceinstances/serviceinstance");
                                            if (serviceInstanceList != null && serviceInstanceList.Count() > 0)
                                            {
                                                var serviceTypeList = new List<string>();
                                                foreach (var serviceInstance in serviceInstanceList)
                                                {
                                                    if (serviceInstance.Attribute("type") != null)
                                                    {
                                                        serviceTypeList.Add(serviceInstance.Attribute("type").Value);
                                                    }
                                                }
                                                itemReference.serviceTypes = serviceTypeList;
                                            }

                                            var oNode = methodElement.XPathSelectElements("serviceinstances/serviceinstance/objects/object");
                                            if (oNode != null && oNode.Count() > 0)
                                            {
                                                var objectTypeList = new List<string>();
                                                var objectNameList = new List<string>();
                                                foreach (var oNodeInstance in oNode)
                                                {
                                                    if (oNodeInstance.Attribute("type") != null && !string.IsNullOrEmpty(oNodeInstance.Attribute("type").Value))
                                                    {
                                                        objectTypeList.Add(oNodeInstance.Attribute("type").Value);
                                                    }
                                                    if (oNodeInstance.Attribute("name") != null)
                                                    {
                                                        objectNameList.Add(oNodeInstance.Attribute("name").Value);
                                                    }
                                                }
                                                itemReference.objectTypes = objectTypeList;
                                                itemReference.objectNames = objectNameList;
                                            }

                                        }
                                    }
                                }

                                // Add the item reference when a method was found and the name is not taken yet
                                if(itemReferenceMethodSet && !itemReferences.collection.Any(x => x.name == itemReference.name))
                                {
                                    // References with no usable method or a name already taken are
                                    // dropped. Since primary is checked against the collection, a
                                    // dropped primary does not block a later primary source.
                                    itemReferences.collection.Add(itemReference);
                                }
                            }
                        }
                    }

                    // Runs for every source of a List-type view. Only the source with Primary
                    // context in a view whose name ends with the attachments postfix, ignoring
                    // case, yields a reference.
                    if(viewItem.Value == ViewType.List)
                    {
                        var attachmentsViewPostfix = string.Empty;
                        var attachmentsSmartObjectNamePostFix = string.Empty;

                        attachmentsViewPostfix = Resource.AttachmentsViewPostFix;

                        if(formView.Name.EndsWith(attachmentsViewPostfix, StringComparison.InvariantCultureIgnoreCase)
                            && (viewSource.ContextType == ViewSourceContextType.Primary))
                        {
                            var instanceId = "";
                            var smartObject = smartObjectServer.GetSmartObject(new Guid(viewSource.SourceID));
                            if(smartObject != null && smartObject.Name.EndsWith(attachmentsSmartObjectNamePostFix, StringComparison.InvariantCultureIgnoreCase))
                            {
                                var primaryViewSource = viewInfoIdList.Where(x => x.Key == viewItem.Key).FirstOrDefault().Value;
                                instanceId = primaryViewSource.ToString();

                                // Attachment references use the SmartObject name as is, the fixed
                                // GetAttachments method and the list method type. They are added
                                // without the duplicate-name check used above.
                                var itemReference = new ItemReference();
                                itemReference.name = smartObject.Name;
                                itemReference.displayName = smartObject.Metadata.DisplayName;
                                itemReference.smartObjectName = smartObject.Name;
                                itemReference.smartObjectDisplayName = smartObject.Metadata.DisplayName;
                                itemReference.smartObjectID = smartObject.Guid.ToString();
                                itemReference.smartObjectSourceID = viewSource.Guid.ToString();
                                itemReference.smartObjectMethodName = GetAttachments;
                                itemReference.smartObjectMethodDisplyName = Resource.GetAttachments;
                                itemReference.smartObjectMehtodType = List;
                                itemReference.viewName = formView.Name;
                                itemReference.viewDisplayName = formView.DisplayName;
                                itemReference.viewID = formView.Guid.ToString();
                                itemReference.viewType = formView.Type.ToString();
                                itemReference.instanceId = instanceId;
                                itemReference.mappingType = MappingTypes.Input;
                                itemReference.mappingTypeDisplayName = Resource.Create;
                                itemReference.location = Location.outside;
                                itemReferences.collection.Add(itemReference);

                                // This branch reads the definition through its own
                                // SmartObjectManagementServer on the forms connection; the XML
                                // handling matches the branch above.
                                var smartObjectManagementServer = new SmartObjectManagementServer() { Connection = _formsManager.Connection };

                                //add objecttype (need for namespace)
                                var smartObjectDefinition = smartObjectManagementServer.GetSmartObjectDefinition(smartObject.Name);
                                if (!string.IsNullOrEmpty(smartObjectDefinition))
                                {
                                    var element = XElement.Parse(smartObjectDefinition);
                                    if (!string.IsNullOrEmpty(itemReference.smartObjectMethodName))
                                    {
                                        var methodElement = element.XPathSelectElement("methods/method[@name='" + itemReference.smartObjectMethodName + "']");
                                        if (methodElement != null)
                                        {
                                            var serviceTypeNode = methodElement.XPathSelectElements("serviceinstances/serviceinstance");
                                            if (serviceTypeNode != null && serviceTypeNode.Count() > 0)
                                            {
                                                var serviceTypeList = new List<string>();
                                                foreach (var serviceTypeInstance in serviceTypeNode)
                                                {
                                                    if (serviceTypeInstance.Attribute("type") != null)
                                                    {
                                                        serviceTypeList.Add(serviceTypeInstance.Attribute("type").Value);
                                                    }
                                                }
                                                itemReference.serviceTypes = serviceTypeList;
                                            }

                                            var oNode = methodElement.XPathSelectElements("serviceinstances/serviceinstance/objects/object");
                                            if (oNode != null && oNode.Count() > 0)
                                            {
                                                var objectTypeList = new List<string>();
                                                var objectNameList = new List<string>();
                                                foreach (var oNodeInstance in oNode)
                                                {
                                                    if (oNodeInstance.Attribute("type") != null && !string.IsNullOrEmpty(oNodeInstance.Attribute("type").Value))
                                                    {
                                                        objectTypeList.Add(oNodeInstance.Attribute("type").Value);
                                                    }
                                                    if (oNodeInstance.Attribute("name") != null)
                                                    {
                                                        objectNameList.Add(oNodeInstance.Attribute("name").Value);
                                                    }
                                                }
                                                itemReference.objectTypes = objectTypeList;
                                                itemReference.objectNames = objectNameList;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            viewInfoList = null;
            viewInfoIdList = null;
            // If there is no primary reference, primaryReference is left unset on every item.
            var primaryReferenceItem = itemReferences.collection.FirstOrDefault(x => x.primary);
            if(primaryReferenceItem != null)
            {
                foreach(var secondaryReferenceItem in itemReferences.collection)
                {
                    if(!secondaryReferenceItem.primary)
                    {
                        secondaryReferenceItem.primaryReference = primaryReferenceItem.name;
                    }
                }
            }
            return itemReferences;
        }

        /// <summary>
        /// Create user readable names for secondary references, with multiple views, for the same SO
        /// </summary>
        /// <param name="secondaryItemReferences"></param>
        /// <param name="view"></param>
        /// <param name="smartObject"></param>
        /// <param name="displayName"></param>
        /// <param name="isPrimary"></param>
        /// <returns></returns>
        private string CreateSecondaryItemReferenceName(VariantListCollection<ItemReference> secondaryItemReferences,
            Forms.Client.View view, SmartObject smartObject, out string displayName, bool isPrimary)
        {
            //The first one can use display name only
            var name = smartObject.Name;
            // displayName starts as the SmartObject display name with "~" and "|" replaced by "_".
            // It keeps that value for primary sources and whenever no new name is chosen.
            displayName = smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_");
            if(isPrimary)
            {
                return name;
            }

            // Finds controls in the view that have an AssociationSO property, name compared
            // ignoring case, whose value is this SmartObject's Guid text, also ignoring case.
            var associationSOControl =
                view.Controls.SelectMany(control => control.Properties,
                        (control, property) => new { control, property })
                    .Where(c => c.property.Equals("AssociationSO", StringComparison.OrdinalIgnoreCase))
                    .Where(c => c.control.Properties[c.property].Equals(smartObject.Guid.ToString(), StringComparison.OrdinalIgnoreCase))
                    .Select(c => c.control);
            // The first such control whose generated name is not yet taken wins. Example:
            // SmartObject Orders, display name "Orders", with a control on field "Customer Id"
            // gives "Orders_CustomerIdField" and "Orders - Customer Id". A control without a Field
            // ends the search with null; if every name is taken, the plain SmartObject name is
            // returned.
            foreach(var control in associationSOControl)
            {
                var newName = string.Empty;
                if(control.Field == null) return null; //Not sure if this will happen, but just in case
                newName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}Field", name, control.Field.Name.Replace(" ", string.Empty));
                if(!secondaryItemReferences.Any(x => x.name == newName))
                {
                    displayName = string.Format(CultureInfo.InvariantCulture, "{0} - {1}", displayName, control.Field.Name);
                    return newName;
                }
            }
            return name;
        }

        /// <summary>
        /// Creates a empty handler with Load Process action if one does not exist
        /// </summary>
        /// <param name="handlers"></param>
        /// <param name="fqn"></param>
        private void CreateEmptyHandlerWithWorkflowAction(List<Handler> handlers, string fqn, bool isStartEvent = true)
        {
            // Start mode: the action starts the workflow, previousHandlerId is the last existing
            // handler's id (null if there is none), and the handler is appended. Otherwise the
            // handler gets a current-activity condition and a LoadProcess placeholder and is
            // inserted first. fqn here is the name segment already chosen by the caller.
            var emptyHandler = new Handler();
            emptyHandler.id = Guid.NewGuid().ToString();
            var workflowAction = new SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.Action();
            workflowAction.id = Guid.NewGuid().ToString();
            if (isStartEvent)
            {
                workflowAction.previousHandlerId = handlers.LastOrDefault()?.id;
                workflowAction.isStartWorkflowAction = true;
                workflowAction.title = string.Format(Resource.StartWorkflowAction, fqn);
            }
            else
            {
                var condition = new Condition();
                condition.isCurrentActivityContextCondition = true;
                condition.id = System.Guid.NewGuid().ToString();
                condition.title = string.Format(Resource.CurrentActivityCondition, fqn);
                emptyHandler.conditions.Add(condition);

                workflowAction.isLoadProcessAction = true;
                workflowAction.title = string.Format(Resource.OpenWorklistAction, fqn);
            }
            emptyHandler.actions.Add(workflowAction);
            if (isStartEvent)
                handlers.Add(emptyHandler);
            else
                handlers.Insert(0, emptyHandler);
        }

        /// <summary>
        /// Gets the forms definition either by ID or name
        /// </summary>
        /// <param name="form"></param>
        /// <returns>form object</returns>
        private Form GetFormDefinitionByNameOrId(string form)
        {
            // The Guid lookup is used only when the string parses to a non-empty Guid of an
            // existing form. Otherwise the same string is checked as a name, and null is returned
            // when neither exists.
            var guidForm = Guid.Empty;
            Guid.TryParse(form, out guidForm);

            if(guidForm != Guid.Empty && _formsManager.CheckFormExists(guidForm))
            {
                return new Form(_formsManager.GetFormDefinition(guidForm));
            }
            else
            {
                if(_formsManager.CheckFormExists(form))
                {
                    return new Form(_formsManager.GetFormDefinition(form));
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the forms definition by id
        /// </summary>
        /// <param name="formId"></param>
        /// <returns>form object</returns>
        private Form GetFormById(Guid formId)
        {
            // Returns null instead of loading a definition when the form does not exist.
            Form form = null;
            if(_formsManager.CheckFormExists(formId))
            {
                form = new Form(_formsManager.GetFormDefinition(formId));
            }

            return form;
        }

        private void SetWorkflowStripDetails(FormContent formContent, SourceCode.Forms.Authoring.Eventing.Action actionItem, SourceCode.Forms.Authoring.Eventing.State state, RuleHelper ruleHelper)
        {
            // Fills worklist settings from the LoadProcess action's properties. actionCommand is
            // set to showmessage, then callarule if WFAfterSubmitEventID is present, then
            // navigateto if WFNavigateURL is non-empty, so the last setting wins. A missing strip
            // location or message becomes an empty string.
            formContent.workflowStripLocation = actionItem.Properties["WorkflowStripLocation"] != null
                ? actionItem.Properties["WorkflowStripLocation"]
                : "";
            formContent.afterSubmitMessage = actionItem.Properties["WFMessage"] != null
                ? actionItem.Properties["WFMessage"]
                : "";
            formContent.actionCommand = "showmessage";
            // When present, WorkflowAllocate must be "true" or "false" in any letter case for
            // bool.Parse; when absent, the value is false.
            formContent.workflowAllocate = actionItem.Properties["WorkflowAllocate"] != null ? bool.Parse(actionItem.Properties["WorkflowAllocate"]) : false;

            if (actionItem.Properties["WFAfterSubmitEventID"] != null)
            {

                // Copies the event in this state whose DefinitionGuid equals WFAfterSubmitEventID,
                // which must be Guid text. If none matches, afterSubmitRule stays unset but the
                // command still becomes callarule.
                foreach (Event eventNode in state.Events)
                {
                    if (eventNode.DefinitionGuid == new Guid(actionItem.Properties["WFAfterSubmitEventID"]))
                    {
                        var afterSubmitRule = new Rule()
                        {
                            id = eventNode.Guid.ToString(),
                            definitionGuid = eventNode.DefinitionGuid.ToString(),
                            displayName = ruleHelper.GetEventFriendlyName(eventNode, false),
                            name = ruleHelper.GetEventFriendlyName(eventNode, false),
                            sourceGuid = eventNode.SourceGuid.ToString(),
                            sourceType = eventNode.SourceType.ToString(),
                            type = eventNode.EventType.ToString(),
                            instanceGuid = eventNode.InstanceGuid.ToString(),
                            subFormGuid = eventNode.SubFormGuid.ToString()
                        };
                        formContent.afterSubmitRule = afterSubmitRule;

                        break;
                    }
                }
                formContent.actionCommand = "callarule";
            }

            var afterSubmitNavigateToUrl = actionItem.Properties["WFNavigateURL"] != null
                ? actionItem.Properties["WFNavigateURL"]
                : "";

            if (!string.IsNullOrEmpty(afterSubmitNavigateToUrl))
            {
                var urlContainsRuntimeFormPath = false;
                var id = "";

                // URLs that contain the runtime form path, ignoring case, are treated as pointing
                // at a form, whose identifier is taken from the URL.
                if (afterSubmitNavigateToUrl.ToLower().Contains("/runtime/runtime/form/"))
                {
                    // The id is the last non-empty segment after splitting on '/', then decoded by
                    // the replacements below. Trace: "Leave_20Request" → "Leave%20Request" →
                    // "Leave Request"; "a__b" → "a%%b" → "a_b". A "+" first becomes "_20" and so
                    // decodes to a space.
                    id = afterSubmitNavigateToUrl.Split(new char[] {'/'}, StringSplitOptions.RemoveEmptyEntries)
                        .Last();
                    //When form is opened using new UI URL (study) it does not have VanityEncoding,
                    //so here we are just handling that case
                    id = Uri.UnescapeDataString(id.Replace("+", "_20").Replace("_", "%").Replace("%%", "_"));
                    if (!string.IsNullOrEmpty(id))
                    {
                        urlContainsRuntimeFormPath = true;
                    }
                }

                if (urlContainsRuntimeFormPath)
                {
                    // If the decoded id resolves to a form by Guid or name, the response carries
                    // that id and the form's display name; otherwise the raw URL is kept. A null
                    // result is allowed by using, and Dispose is then skipped.
                    using (var formObject = GetFormDefinitionByNameOrId(id))
                    {
                        if (formObject != null)
                        {
                            var form = new SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.Form();
                            form.id = id;
                            form.name = formObject.DisplayName;
                            formContent.afterSubmitNavigateToForm = form;
                        }
                        else
                        {
                            formContent.afterSubmitNavigateToURL = afterSubmitNavigateToUrl;
                        }
                    }
                }
                else
                {
                    formContent.afterSubmitNavigateToURL = afterSubmitNavigateToUrl;
                }
                
                formContent.actionCommand = "navigateto";
            }
        }

        ///<summary>
        /// Write item reference out to a given action
        /// </summary>
        /// <param name="action"></param>
        /// <param name="itemReferences"></param>
        private void WriteItemReferenceBinding(WorkflowAction action,
            VariantListCollection<ItemReference> itemReferences)
        {
            // Each item reference becomes one mapping with the form item reference field as Target
            // and the view source as Source. This is the reverse of the mapping direction in
            // PublishClientEvent.
            var primaryItemReference = itemReferences.FirstOrDefault(x => x.primary);
            for (var i = 0; i < itemReferences.Count; i++)
            {
                var wfMapping = new WorkflowMapping
                {
                    Target = new K2Field(new FormsItemReferencePart(
                        itemReferences[i].name,
                        itemReferences[i].displayName,
                        itemReferences[i].smartObjectName,
                        itemReferences[i].smartObjectMethodName))
                };

                // For a view whose name ends with "attachmentsview", ignoring case, the primary
                // reference's viewID is written when a primary exists; other references keep their
                // own viewID. viewName must not be null, and the id strings must be Guid text.
                if ((itemReferences[i].viewName.ToLower().EndsWith("attachmentsview")) && (primaryItemReference != null))
                {
                    wfMapping.Source = new K2Field(new ViewSourcePart(
                        itemReferences[i].smartObjectName,
                        Guid.Parse(itemReferences[i].smartObjectSourceID),
                        itemReferences[i].viewDisplayName,
                        Guid.Parse(primaryItemReference.viewID),
                        Guid.Parse(itemReferences[i].instanceId)));

                }
                else
                {
                    wfMapping.Source = new K2Field(new ViewSourcePart(
                        itemReferences[i].smartObjectName,
                        Guid.Parse(itemReferences[i].smartObjectSourceID),
                        itemReferences[i].viewDisplayName,
                        Guid.Parse(itemReferences[i].viewID),
                        Guid.Parse(itemReferences[i].instanceId)));
                }

                action.Mappings.Add(wfMapping);
            }
        }

        /// <summary>
        /// Adds only the direct children, as drill-down category assets. Deeper levels come from a
        /// later GetCategoryForms call with a child's id.
        /// </summary>
        private void GetChildCategories(ICategoryWrapper category, AssetItem rootAsset)
        {
            var categories = category.GetChildCategories();
            if(category.GetChildCategories().Any())
            {
                foreach(var cat in categories)
                {
                    rootAsset.items.Add(CreateAsset(cat.Name, cat.Metadata.DisplayName, cat.Id.ToString(), AssetItemTypes.Category));
                }
            }
        }

        /// <summary>
        /// Recursively inserts the category and then each ancestor at the front of path, stopping
        /// at a category whose ParentCatId is 0 or below. Example: root R, A under R, B under A;
        /// for B the path becomes [A, B], and for R it stays empty.
        /// </summary>
        private void GetRootAssetPath(ICategoryWrapper category, AssetItem rootAsset)
        {
            //since the root category can not be shown no need to add it to the path

            if(category.ParentCatId > 0)
            {
                var asset = CreateAsset(category.Name, category.Metadata.DisplayName, category.Id.ToString(), AssetItemTypes.Category);
                rootAsset.path.Insert(0, asset);
                GetRootAssetPath(category.ParentCategory, rootAsset);
            }
        }

        /// <summary>
        /// Creates either a category or form as per Tree Structure requirements
        /// </summary>
        /// <param name="name"></param>
        /// <param name="displayName"></param>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="metaData">Only used for view</param>
        /// <returns></returns>
        private AssetItem CreateAsset(string name, string displayName, string id, AssetItemTypes type, string metaData = "")
        {
            // Categories allow drill-down and get the category icon classes; every other type is a
            // leaf with the form icon. All assets share the same placeholder sprite image path.
            bool assetAllowDrillDown = type == AssetItemTypes.Category ? true : false;

            string assetImage = type == AssetItemTypes.Category ? "icon icon-set-assetbrowser icon-size16 ic-categoryserver" : "icon icon-set-steps icon-size16 ic-form";

            var asset = new AssetItem()
            {
                name = name,
                key = id.ToString(),
                title = displayName,
                type = type,
                spriteImageLocation = "images/placeholder32.JPG",
                spriteClass = assetImage,
                allowDrillDown = assetAllowDrillDown,
                metaData = metaData
            };
            return asset;
        }

        /// <summary>
        /// Builds a handler for each handler in the collection, with its conditions
        /// and actions.
        /// </summary>
        /// <param name="handlers"></param>
        /// <param name="handlerCollection"></param>
        /// <param name="ruleHelper"></param>
        /// <param name="FQN"></param>
        /// <param name="currentHandler"></param>
        private void UpdateHandlers(List<Handler> handlers, HandlerCollection handlerCollection,
            RuleHelper ruleHelper, string FQN, Handler currentHandler = null)
        {
            // Each form handler becomes one Handler keyed by its DefinitionGuid, with conditions
            // and actions converted in order. The Handler is added to the list before its actions
            // are filled, which is fine because the list holds the same object.
            foreach (SourceCode.Forms.Authoring.Eventing.Handler handler in handlerCollection)
            {
                currentHandler = new Handler();
                currentHandler.id = handler.DefinitionGuid.ToString();
                currentHandler.type = handler.HandlerType;
                foreach (SourceCode.Forms.Authoring.Eventing.Condition condition in handler.Conditions)
                {
                    currentHandler.conditions.Add(GetCondition(ruleHelper, condition, handler, FQN));
                }

                // ForEach, Error and else handlers get a title: RuleHelper's friendly name after
                // BuildContext, or a resource fallback when that name is empty. Other handler
                // types get no title here.
                if (handler.HandlerType == HandlerType.ForEach ||
                    handler.HandlerType == HandlerType.Error ||
                    handler.HandlerType == HandlerType.else_tag)
                {
                    ruleHelper.BuildContext(handler);
                    var ruleText = ruleHelper.GetHandlerFriendlyName(handler);
                    if(handler.HandlerType == HandlerType.ForEach)
                    {
                        currentHandler.title = !string.IsNullOrEmpty(ruleText) ? ruleText : Resource.ForEach;
                    }
                    else if(handler.HandlerType == HandlerType.Error)
                    {
                        currentHandler.title = !string.IsNullOrEmpty(ruleText) ? ruleText : Resource.ErrorOccur;
                    }
                    else{
                        currentHandler.title = !string.IsNullOrEmpty(ruleText) ? ruleText : Resource.Else;
                    }
                }

                handlers.Add(currentHandler);

                for (var x = 0; x < handler.Actions.Count; x++)
                {
                    currentHandler.actions.Add(GetAction(ruleHelper, handler.Actions[x], handler, FQN));
                }
            }
        }

        /// <summary>
        /// Creates the condition for the given form condition
        /// </summary>
        /// <param name="ruleHelper"></param>
        /// <param name="condition"></param>
        /// <param name="handler"></param>
        private Condition GetCondition(RuleHelper ruleHelper, Forms.Authoring.Eventing.Condition condition, Forms.Authoring.Eventing.Handler handler, string FQN)
        {
            // The condition is flagged only when its Name is IsCurrentActivityContextCondition and
            // it has exactly one Equals between two property expressions. The left must be the
            // Constants CurrentWorkflowActivityName and the right's SourceID must equal FQN with
            // exact case. New handlers from CreateEmptyHandlerWithWorkflowAction carry this flag.
            var formCondition = new Condition();
            formCondition.id = condition.DefinitionGuid.ToString();
            formCondition.title = ruleHelper.GetConditionFriendlyName(condition);

            //Fetch the isCurrentActivityPropert
            if (condition.Properties.Contains("Name") && string.Equals("IsCurrentActivityContextCondition", condition.Properties["Name"]))
            {
                if (condition.Expressions.Count == 1 && condition.Expressions[0] is SourceCode.Forms.Authoring.Filters.Equals)
                {
                    var equalsExpression = (SourceCode.Forms.Authoring.Filters.Equals)condition.Expressions[0];
                    if (equalsExpression.Left is SourceCode.Forms.Authoring.Filters.PropertyExpression && equalsExpression.Right is SourceCode.Forms.Authoring.Filters.PropertyExpression)
                    {
                        var left = (SourceCode.Forms.Authoring.Filters.PropertyExpression)equalsExpression.Left;
                        var right = (SourceCode.Forms.Authoring.Filters.PropertyExpression)equalsExpression.Right;
                        if (left.SourceType == SourceCode.Forms.Authoring.Filters.PropertyExpressionSourceType.Constants && left.SourceID == "CurrentWorkflowActivityName" && right.SourceID == FQN)
                        {
                            formCondition.isCurrentActivityContextCondition = true;
                            formCondition.currentActivityName = right.SourceID;
                        }
                    }
                }
            }
            return formCondition;
        }

        /// <summary>
        /// Tags the Action with an endpoint to identify it later, after the it has been
        /// saved to a webservice and re-loaded back
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="action"></param>
        private SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.Action GetAction(
            RuleHelper helper,
            SourceCode.Forms.Authoring.Eventing.Action action, 
            SourceCode.Forms.Authoring.Eventing.Handler handler, 
            string FQN)
            {
            // The flags are set by independent checks on the same action. Method names compare
            // with exact case and property values ignoring case. Any Navigation action gets
            // isNavigateAction, which GetRuleHandlersConditionsAndActions uses to place the start
            // placeholder before it.
            var formAction = new SourceCode.WebDesigner.Framework.ObjectModel.SmartForms.Action();
            formAction.title = helper.GetActionFriendlyName(action);
            formAction.id = action.DefinitionGuid.ToString();

            //Fetch the StartWorkflow ProcessName property
            if (action.ActionType == ActionType.Process 
                && action.Method == StartWorkflowMethodName 
                && action.Properties.Contains("ProcessName")
                && string.Equals(action.Properties["ProcessName"], FQN, StringComparison.OrdinalIgnoreCase))
            {
                formAction.isStartWorkflowAction = true;
            }

            // Fetch the LoadProcess ActivityFullName property
            if (action.ActionType == ActionType.Process
                && action.Method == LoadProcessAction
                && action.Properties.Contains("ActivityFullName")
                && string.Equals(action.Properties["ActivityFullName"], FQN, StringComparison.OrdinalIgnoreCase))
            {
                formAction.isLoadProcessAction = true;
            }

            if (action.ActionType == ActionType.Navigation)
            {
                formAction.isNavigateAction = true;
            }

            // Fetch the submit ActivityFullName property
            if (action.ActionType == ActionType.Process
                && action.Method == SubmitProcessAction
                && action.Properties.Contains("ActivityFullName")
                && string.Equals(action.Properties["ActivityFullName"], FQN, StringComparison.OrdinalIgnoreCase))
            {
                formAction.isSubmitAction = true;
            }

            return formAction;
        }

        /// <summary>
        /// Walks form → views → sources. For each source with Primary context, it loads the
        /// SmartObject definition by the Guid in the item's Value and returns true at the first
        /// execution block using the SharePoint service type, compared ignoring case. Returns false
        /// when no primary source uses it.
        /// </summary>
        private bool IsSharePointIntegrationForm(Guid formGuid)
        {
            var formsHelper = new FormsHelper(_formsManager.Connection);
            // The first query returns the form's items with their views. Each view is then queried
            // with ResultTypes.Source.
            var items = formsHelper.GetItems(TargetType.Form, formGuid, ResultTypes.Form);
            foreach(var item in items)
            {
                // Get All The Views Inside the Form    
                foreach(var viewItem in item.Items)
                {
                    var viewItems = formsHelper.GetItems(TargetType.View, viewItem.Guid, ResultTypes.Source);
                    foreach(var view in viewItems)
                    {
                        // Intrestingly if we get the items with resultType as Smartobject it will retunr the Primary view smartobject and not the one mapped manually.
                        // Hence getting the items with ResultType as Source
                        foreach(var primaryViewSourceItem in view.Items)
                        {
                            if(primaryViewSourceItem.ItemType == ItemType.Source)
                            {
                                if(primaryViewSourceItem.Properties["ContextType"] != null && primaryViewSourceItem.Properties["ContextType"] == "Primary")
                                {
                                    // If we cannot get an object that means an Smart Object with GetAttachment method does not exists.
                                    // Source code has added the method in Source Item not directly as an Primary SO.
                                    var smartObject = SmartObjectDefinition.Create(SmartObjectManagementServerWrapper.GetSmartObjectDefinition(new Guid(primaryViewSourceItem.Value)));
                                    var smartMethods = smartObject.Methods;
                                    foreach(SmartMethodDefinition smartMethodDefinition in smartMethods)
                                    {
                                        foreach(ExecutionBlock objExecutionBlock in smartMethodDefinition.ExecutionBlocks)
                                        {
                                            if(objExecutionBlock != null)
                                            {
                                                if(objExecutionBlock.ServiceInstance?.ServiceType != null)
                                                {
                                                    if(string.Equals(objExecutionBlock.ServiceInstance.ServiceType, "SourceCode.SmartObjects.Services.SharePoint.SharePointService", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        return true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// SharePoint-backed forms can integrate only if workflowName has no SharePoint integration
        /// yet. Any other form can integrate only when form.Events holds at least one On event, so
        /// the Guid must name an existing form on that path.
        /// </summary>
        public bool CanIntegrateWithForm(Guid formGuid, string workflowName)
        {
            var canIntegrate = true;
            if(IsSharePointIntegrationForm(formGuid))
            {
                using(var workflowIntegrationManager = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
                {
                    canIntegrate = !workflowIntegrationManager.CheckIfSharePointIntegrationExists(workflowName);
                }
            }
            else
            {
                canIntegrate = false;
                var form = GetFormDefinitionByNameOrId(formGuid.ToString());
                foreach(Event formEvent in form.Events)
                {
                    if(formEvent.EventType == EventType.On)
                    {
                        return true;
                    }
                }
            }
            return canIntegrate;
        }

        /// <summary>
        /// Opens a WorkflowIntegrationManager on the host server connection, asks whether
        /// workflowName has a SharePoint integration, and disposes the manager. The initial true is
        /// replaced by the returned answer.
        /// </summary>
        public bool CheckIfSharePointIntegrationExists(string workflowName)
        {
            var sharePointIntegrationExists=true;
            using (var workflowIntegrationManager = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                sharePointIntegrationExists = workflowIntegrationManager.CheckIfSharePointIntegrationExists(workflowName);
            }
            return sharePointIntegrationExists;

        }


    }
}
