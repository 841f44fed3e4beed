/*
 * Object browser plugin that exposes workflow context fields for a process being designed. The
 * constructor registers the image keys the browser items look up, declares
 * WorkflowContextFieldPart as the contained type, and creates the root item, whose children are
 * the process, activity, destination, event, line and worklist branches. OnContextChanged makes
 * the plugin visible only when the context is a process, an array whose first element is a
 * process, or an object inside a process. It sets QueryItem on each handled change and
 * ResetPending when it accepts a new process context. GetWorkflowContextValueType is the shared
 * map from a context property to the CLR type carried by dragged field parts.
 */
#region Namespaces

using System;
using System.IO.IsolatedStorage;
using System.ComponentModel.Design;
using SourceCode.Workflow.Design.Properties;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
#endregion

namespace SourceCode.Workflow.Plugins.WorkflowContextBrowser
{
    /// <summary>
    /// The plugin object used to provide the workflow context browser.
    /// </summary>
    [PluginDescription("Workflow Context Browser")]
    public class WorkflowContextBrowserPlugin : ObjectBrowserPlugin
    {
        #region Constructor

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        public WorkflowContextBrowserPlugin()
            : base()
        {
            // Items index Images by these keys; for example, ProcessItem reads
            // "WorkflowProcessItem" and ProcessOrigItem reads "WorkflowItemEmail" or
            // "WorkflowItemName". Renaming a key here means changing its lookup too.
            Images.Add("WorkflowContextBrowserItem", new ObjectBrowserImage(Resources.WorkflowContextBrowserItem));
            Images.Add("WorkflowProcessRootItem", new ObjectBrowserImage(Resources.WorkflowProcessRootItem));
            Images.Add("WorkflowProcessItem", new ObjectBrowserImage(Resources.WorkflowProcessItem));
            Images.Add("WorkflowProcessOrigRootItem", new ObjectBrowserImage(Resources.WorkflowProcessOrigRootItem));
            Images.Add("WorkflowProcessOrigItem", new ObjectBrowserImage(Resources.WorkflowProcessOrigItem));
            Images.Add("WorkflowActivityRootItem", new ObjectBrowserImage(Resources.WorkflowActivityRootItem));
            Images.Add("WorkflowActivityItem", new ObjectBrowserImage(Resources.WorkflowActivityItem));
            Images.Add("WorkflowActivityDestRootItem", new ObjectBrowserImage(Resources.WorkflowActivityDestRootItem));
            Images.Add("WorkflowActivityDestItem", new ObjectBrowserImage(Resources.WorkflowActivityDestItem));
            Images.Add("WorkflowActivityDestUserRootItem", new ObjectBrowserImage(Resources.WorkflowActivityDestUserRootItem));
            Images.Add("WorkflowActivityDestUserItem", new ObjectBrowserImage(Resources.WorkflowActivityDestRootItem));
            Images.Add("WorkflowEventRootItem", new ObjectBrowserImage(Resources.WorkflowEventRootItem));
            Images.Add("WorkflowEventItem", new ObjectBrowserImage(Resources.WorkflowEventItem));
            Images.Add("WorkflowLineRootItem", new ObjectBrowserImage(Resources.WorkflowLineRootItem));
            Images.Add("WorkflowLineItem", new ObjectBrowserImage(Resources.WorkflowLineItem));
            Images.Add("WorkflowItemName", new ObjectBrowserImage(Resources.WorkflowProcessOriginatorName));
            Images.Add("WorkflowItemEmail", new ObjectBrowserImage(Resources.WorkflowProcessOriginatorEmail));
            Images.Add("WorklistItemInstanceRootItem", new ObjectBrowserImage(Resources.WorklistItemInstanceRootItem));   
            // Matches the type the browser items serialize in DragData.
            base.ContainedTypes = new Type[]{typeof(SourceCode.Workflow.Design.WorkflowContextFieldPart)};

            // Created only after the images are registered, because WorkflowContextBrowserItem
            // reads Images["WorkflowContextBrowserItem"] in its constructor.
            RootItem = new WorkflowContextBrowserItem(this, Resources.PluginName_WorkflowContextBrowser);
            // Hidden while there is no context; OnContextChanged sets IsVisible once a context
            // arrives.
            IsVisibleWithNoContext = false;
            RequiresContext = true;
        }

        #endregion

        #region Private Members

        SourceCode.Workflow.Authoring.Process _processContext;
        SourceCode.Workflow.Authoring.Activity _activityContext;
        SourceCode.Workflow.Authoring.Line _lineContext;
        /// <summary>
        /// Last accepted context object, compared by reference so that a repeated notification for
        /// the same process returns early.
        /// </summary>
        Object _context;

        #endregion

        #region Methods

        /// <summary>
        /// Three shapes of context are handled in turn: an array (its first element decides), a
        /// process itself, and any other object, for which the enclosing process is searched with
        /// DataBrowserPlugin.FindContainer.
        /// </summary>
        protected override void OnContextChanged(Object sender, ContextChangedEventArgs e)
        {
            // An empty array fails this test and is handled by the later branches as a non-process
            // object.
            if (e.Context is object[] && ((e.Context as object[]).Length > 0))
            {
                if ((e.Context as object[])[0] is SourceCode.Workflow.Authoring.Process)
                {
                    IsVisible = true;
                    // Same process as before: returns without setting QueryItem or ResetPending
                    // and without calling base.OnContextChanged.
                    if (_context == (e.Context as object[])[0])
                        return;
                    _context = (e.Context as object[])[0];
                    e.QueryItem = true;
                    ResetPending = true;
                }
                else
                {
                    // First element is not a process: hide the plugin, forget the context, and
                    // still request a requery.
                    IsVisible = false;
                    _context = null;
                    e.QueryItem = true;
                }
            }
            else if (e.Context is SourceCode.Workflow.Authoring.Process)
            {
                IsVisible = true;
                if (_context == e.Context)
                    return;
                _context = e.Context;
                e.QueryItem = true;
                ResetPending = true;
            }
            else if (!(e.Context is SourceCode.Workflow.Authoring.Process))
            {
                // _context briefly holds whatever FindContainer returns; the is-test below treats
                // any non-process result as meaning no process was found.
                _context = SourceCode.Workflow.Plugins.DataBrowser.DataBrowserPlugin.FindContainer<SourceCode.Workflow.Authoring.Process>(e.Context);
                if (_context is SourceCode.Workflow.Authoring.Process)
                {
                    IsVisible = true;
                    if (_context == e.Context)
                        return;
                    // On success, _context is set to the context object itself rather than the
                    // containing process.
                    _context = e.Context;
                    e.QueryItem = true;
                    ResetPending = true;
                }
                else
                {
                    // No enclosing process: hide the plugin, clear the stored context and request
                    // a requery.
                    IsVisible = false;
                    _context = null;
                    e.QueryItem = true;
                }
            }
            else
            {
                IsVisible = false;
                _context = null;
                e.QueryItem = true;
            }
            // Reached by every path except the early returns for an unchanged context.
            base.OnContextChanged(sender, e);
        }

        /// <summary>
        /// On activation, the root item loads its children.
        /// </summary>
        protected override void OnActivate()
        {
			RootItem.LoadItems();
        }

        /// <summary>
        /// Turns querying back on for the root before the base reset runs.
        /// </summary>
        protected override void OnReset(Object sender, EventArgs e)
        {
            RootItem.AllowQuery = true;
            base.OnReset(sender, e);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Defaults to string, so any property without a case, such as ProcessComments,
        /// ProcessAttachments or ProcessOriginatorDisplayName, yields string.
        /// </summary>
        public static Type GetWorkflowContextValueType(WorkflowContextProperties contextProperty)
        {
            System.Type valueType = typeof(string);

            switch (contextProperty)
            {
                case WorkflowContextProperties.ProcessId:
                    valueType = typeof(int);
                    break;
                case WorkflowContextProperties.ProcessName:
                    valueType = typeof(string);
                    break;
                case WorkflowContextProperties.ProcessDescription:
                    valueType = typeof(string);
                    break;
                case WorkflowContextProperties.ProcessGuid:
                    valueType = typeof(System.Guid);
                    break;
                case WorkflowContextProperties.ProcessFolio:
                    valueType = typeof(string);
                    break;
                case WorkflowContextProperties.ProcessPriority:
                    valueType = typeof(int);
                    break;
                case WorkflowContextProperties.ProcessExpectedDuration:
                    valueType = typeof(int);
                    break;

                // Start and finish dates for process, activity, destination and event instances
                // all map to DateTime.
                case WorkflowContextProperties.ProcessStartDate:
                    valueType = typeof(DateTime);
                    break;
                case WorkflowContextProperties.ProcessOriginatorName:
                case WorkflowContextProperties.ProcessOriginatorEmail:
                case WorkflowContextProperties.ProcessOriginatorDescription:
                case WorkflowContextProperties.ProcessOriginatorFQN:
                case WorkflowContextProperties.ProcessOriginatorManager:
                case WorkflowContextProperties.ProcessOriginatorUserLabel:
                    valueType = typeof(string);
                    break;
                // The two ManagedUsers properties are the only ones mapped to string[];
                // ProcessOrigItem turns this array type into IsList on the dragged part.
                case WorkflowContextProperties.ProcessOriginatorManagedUsers:
                    valueType = typeof(string[]);
                    break;
                case WorkflowContextProperties.ActivityInstanceId:
                    valueType = typeof(int);
                    break;
                case WorkflowContextProperties.ActivityInstanceName:
                    valueType = typeof(string);
                    break;
                case WorkflowContextProperties.ActivityInstanceDescription:
                    valueType = typeof(string);
                    break;
                case WorkflowContextProperties.ActivityInstanceExpectedDuration:
                    valueType = typeof(int);
                    break;
                case WorkflowContextProperties.ActivityInstancePriority:
                    valueType = typeof(string);
                    break;
                case WorkflowContextProperties.ActivityInstanceStartDate:
                    valueType = typeof(DateTime);
                    break;
                case WorkflowContextProperties.ActivityInstanceFinishDate:
                    valueType = typeof(DateTime);
                    break;
                case WorkflowContextProperties.ActivityInstanceSlots:
                    valueType = typeof(int);
                    break;
                case WorkflowContextProperties.ActivityInstanceDestId:
                    valueType = typeof(int);
                    break;
                case WorkflowContextProperties.ActivityInstanceDestStartDate:
                    valueType = typeof(DateTime);
                    break;
                case WorkflowContextProperties.ActivityInstanceDestFinishDate:
                    valueType = typeof(DateTime);
                    break;
                case WorkflowContextProperties.ActivityInstanceDestUserEmail:
                case WorkflowContextProperties.ActivityInstanceDestUserName:
                case WorkflowContextProperties.ActivityInstanceDestUserDescription:
                case WorkflowContextProperties.ActivityInstanceDestUserFQN:
                case WorkflowContextProperties.ActivityInstanceDestUserManager:
                    valueType = typeof(string);
                    break;
                case WorkflowContextProperties.ActivityInstanceDestUserManagedUsers:
                    valueType = typeof(string[]);
                    break;
                case WorkflowContextProperties.ActivityInstanceDestUserLabel:
                    valueType = typeof(string);
                    break;
                case WorkflowContextProperties.ActivityInstanceDestInstanceData:
                    valueType = typeof(string);
                    break;
                case WorkflowContextProperties.EventInstanceId:
                    valueType = typeof(int);
                    break;
                case WorkflowContextProperties.EventInstanceName:
                    valueType = typeof(string);
                    break;
                case WorkflowContextProperties.EventInstanceDescription:
                    valueType = typeof(string);
                    break;
                case WorkflowContextProperties.EventInstanceExpectedDuration:
                    valueType = typeof(int);
                    break;
                case WorkflowContextProperties.EventInstancePriority:
                    valueType = typeof(int);
                    break;
                case WorkflowContextProperties.EventInstanceStartDate:
                    valueType = typeof(DateTime);
                    break;
                case WorkflowContextProperties.EventInstanceFinishDate:
                    valueType = typeof(DateTime);
                    break;
                case WorkflowContextProperties.LineInstanceId:
                    valueType = typeof(int);
                    break;
                case WorkflowContextProperties.LineInstanceName:
                    valueType = typeof(string);
                    break;
                case WorkflowContextProperties.LineInstanceDescription:
                    valueType = typeof(string);
                    break;
                default:
                    break;

            }
            return valueType;
        }

        #endregion

    }
}
