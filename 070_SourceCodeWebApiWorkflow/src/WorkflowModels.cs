/*
 * Gathers the string constants the workflow API uses: its version and Swagger paths, operation
 * groups and IDs, task action names, item field names, and the XPath and XML names for item
 * reference definitions. The Wrappers namespace adapts the client library's action collection to
 * IActions and IAction. ActionsWrapper wraps each client Action in an ActionWrapper when it is
 * constructed and keeps that array. ActionEnum walks the array, and ActionWrapper forwards
 * properties and Execute calls to the wrapped Action.
 */
using Newtonsoft.Json;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Resources;
using SourceCode.Web.Api.Workflow.Utils;
using System;

namespace SourceCode.Web.Api.Workflow
{
    /// <summary>
    /// Holds only constants; the internal ones are visible inside this assembly, the public ones to
    /// any caller.
    /// </summary>
    public class WorkflowApiConstants
    {
        internal const string Version = "v1";
        internal const string VersionDescription = "CALRELIO Workflow Api - V1";

        internal const string ServiceType = "workflow";
        internal const string SwaggerDocsUrlSegment = "swagger/docs";
        /// <summary>
        /// Concatenated at compile time into "workflow/v1/swagger/docs".
        /// </summary>
        internal const string SwaggerPathToCheck = ServiceType + "/" + Version + "/" + SwaggerDocsUrlSegment;
        /// <summary>
        /// The same path with the version segment doubled: "workflow/v1/v1/swagger/docs".
        /// </summary>
        internal const string SwaggerPathToRewrite = ServiceType + "/" + Version + "/" + Version + "/" + SwaggerDocsUrlSegment;

        internal const string OperationGroupTasks = "Tasks";
        internal const string OperationGroupWorkflowInstances = "Workflow Instances";
        internal const string OperationGroupWorkflows = "Workflows";
        internal const string OperationGroupServerEvents = "ServerEvents";
        internal const string OperationGroupOperations = "Operations";
        public const string OperationsController = "Operations";
        public const string ControllerSuffix = "Controller";
        public const string OperationRefresh = "refresh";
        public const string OperationIdGetWorkflows = "GetWorkflows";
        public const string OperationIdGetWorkflow = "GetWorkflow";
        public const string OperationIdGetWorkflowSchema = "GetWorkflowSchema";
        public const string ItemParameters = "Parameters";
        public const string XmlContent = "xmlContent";
        public const string OperationIdGetServerEvent = "GetServerEvent";
        public const string PostServerEventDescription = "Send a finish response to an async server task awaiting a response";
        public const string WorkflowSchemaName = "workflow";

        // task actions
        public const string ActionRedirectTask = "REDIRECT";
        public const string ActionShareTask = "SHARE";
        public const string ActionUnshareTask = "UNSHARE";
        public const string ActionAllocate = "ALLOCATE";
        public const string ActionReleaseTask = "RELEASE";
        public const string ActionWakeTask = "WAKE";
        public const string ActionSleepTask = "SLEEP";
        public const string ActionCustomActions = "CUSTOMACTIONS";

        public const string ActionAddComment = "COMMENT";
        public const string ActionAddAttachment = "ATTACHMENT";

        // item fields
        public const string InstanceDataFields = "INSTANCEDATAFIELDS";
        public const string InstanceXMLFields = "INSTANCEXMLFIELDS";
        public const string ActivityDataFields = "ACTIVITYDATAFIELDS";
        public const string ActivityXMLFields = "ACTIVITYXMLFIELDS";
        public const string ItemReferences = "ITEMREFERENCES";


        // item reference xml
        public const string XPathItemReferences = "itemReferences";
        public const string XPathItemReference = "itemReference";
        public const string XPathObjectName = "settings/method/objectName";
        public const string XPathObjectType = "settings/method/objectTypes/type";
        public const string XPathMethodName = "settings/method/methodName";
        public const string XPathMethodType = "settings/method/methodType";
        public const string XPathItems = "items";
        public const string Definition = "definition";
        public const string XPathItem = "items/item";
        public const string XPathItemProperties = "items/item/properties";
        public const string XPathItemProperty = "items/item/properties/property";
        public const string XPathItemParameters = "items/item/parameters";

        /// <summary>
        /// Plain attribute and element names with no path separators, unlike the XPath values
        /// above. Several share their text with XPath entries, such as "items" and "item".
        /// </summary>
        public const string ItemReferenceAttributeName = "name";
        public const string ItemReferenceAttributeDisplayName = "displayName";
        public const string ItemReferenceAttributeType = "type";
        public const string ItemReferenceAttributePrimary = "primary";
        public const string ItemReferenceAttributeId = "id";
        public const string ItemReferenceAttributeLastId = "lastId";
        public const string ItemReferenceXElementItem = "item";
        public const string ItemReferenceXElementItems = "items";
        public const string ItemReferenceXElementProperties = "properties";
        public const string ItemReferenceXElementProperty = "property";
    }

    namespace Wrappers
    {
        /// <summary>
        /// Presents a client Actions collection through IActions. The constructor wraps every
        /// action once into _actions for enumeration, while the indexers and Count go back to the
        /// client collection on each call.
        /// </summary>
        public class ActionsWrapper : IActions
        {
            #region Class variables

            /// <summary>
            /// A snapshot of wrapped actions taken at construction; GetEnumerator hands this array
            /// to ActionEnum.
            /// </summary>
            private IAction[] _actions;

            #endregion Class variables

            #region Properties

            internal SourceCode.Workflow.Client.Actions Actions { get; set; }

            #endregion Properties

            #region Constructors

            /// <summary>
            /// Leaves Actions and _actions null, so Count, the indexers and enumeration fail with
            /// NullReferenceException.
            /// </summary>
            public ActionsWrapper()
            { }

            public ActionsWrapper(SourceCode.Workflow.Client.Actions actions)
            {
                this.Actions = actions;
                // Sized from the client count; for three actions the loop fills slots 0 to 2
                // through the int indexer. Storing an ActionWrapper[] in an IAction[] field relies
                // on array covariance.
                _actions = new ActionWrapper[Actions.Count];

                for (int item = 0; item < Actions.Count; item++)
                {
                    _actions[item] = this[item];
                }
            }

            #endregion Constructors

            #region Indexers

            /// <summary>
            /// Returns a new ActionWrapper on every call, so two reads of the same index give
            /// different wrapper objects over the same client Action.
            /// </summary>
            public IAction this[int value]
            {
                get
                {
                    return new ActionWrapper(Actions[value]);
                }
            }

            /// <summary>
            /// Looks the action up by name in the client collection and wraps the match the same
            /// way.
            /// </summary>
            public IAction this[string value]
            {
                get
                {
                    return new ActionWrapper(Actions[value]);
                }
            }

            #endregion Indexers

            /// <summary>
            /// Reads the client count at call time rather than the length of _actions.
            /// </summary>
            public int Count
            {
                get
                {
                    return Actions.Count;
                }
            }

            #region Methods

            /// <summary>
            /// Each call creates a fresh ActionEnum, so separate foreach loops keep separate
            /// positions over the same array.
            /// </summary>
            public System.Collections.IEnumerator GetEnumerator()
            {
                return new ActionEnum(_actions);
            }

            #endregion Methods
        }

        /// <summary>
        /// A forward-only cursor over an IAction array, following the non-generic IEnumerator
        /// pattern.
        /// </summary>
        public class ActionEnum : System.Collections.IEnumerator
        {
            /// <summary>
            /// Refers to the caller's array rather than a copy.
            /// </summary>
            public IAction[] _actions;


            // Enumerators are positioned before the first element
            // until the first MoveNext() call.
            int position = -1;

            public ActionEnum(IAction[] list)
            {
                _actions = list;
            }

            /// <summary>
            /// With two actions, successive calls move position to 0, 1 and 2 and return true,
            /// true, then false. Further calls keep raising position and keep returning false.
            /// </summary>
            public bool MoveNext()
            {
                position++;
                return (position < _actions.Length);
            }

            public void Reset()
            {
                position = -1;
            }

            /// <summary>
            /// The non-generic interface property returns the typed Current, so both behave the
            /// same way.
            /// </summary>
            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            /// <summary>
            /// Valid only after MoveNext returned true. At position -1, or at or past the end, the
            /// array index throws IndexOutOfRangeException.
            /// </summary>
            public IAction Current
            {
                get
                {
                    return _actions[position];
                }
            }
        }

        /// <summary>
        /// Forwards IAction members to a client Action. Every property read goes to the client
        /// object, and nothing is cached.
        /// </summary>
        public class ActionWrapper : IAction
        {
            #region Properties

            internal SourceCode.Workflow.Client.Action Action { get; set; }

            #endregion Properties

            #region Constructors

            /// <summary>
            /// Leaves Action null, so every member then throws NullReferenceException.
            /// </summary>
            public ActionWrapper()
            { }

            public ActionWrapper(SourceCode.Workflow.Client.Action action)
            {
                this.Action = action;
            }

            #endregion Constructors

            #region Properties

            public bool Batchable
            {
                get
                {
                    return Action.Batchable;
                }
            }

            public string MetaData
            {
                get
                {
                    return Action.MetaData;
                }
            }

            public string Name
            {
                get
                {
                    return Action.Name;
                }
            }

            #endregion Properties

            #region Methods

            public void Execute()
            {
                Action.Execute();
            }

            /// <summary>
            /// Hands the Sync flag to the client's Execute unchanged; the parameterless overload
            /// uses the client's own default.
            /// </summary>
            public void Execute(bool Sync)
            {
                Action.Execute(Sync);
            }

            #endregion Methods
        }
    }
}
