/*
 * Tree nodes for the process branch of the workflow context browser. ProcessRootItem lists process
 * fields as ProcessItem leaves, nests a ProcessOrigRootItem whose children are ProcessOrigItem
 * leaves for originator fields, and appends a ViewFlowItem. Each leaf keeps its
 * WorkflowContextProperties value as the enum name in WfProperty. On drag, it parses that name
 * back, asks WorkflowContextBrowserPlugin.GetWorkflowContextValueType for the value type, and
 * returns a WorkflowContextFieldPart serialized with CloneToStream under the persistable-object
 * clipboard format. Images are read by key from the plugin's Images collection during
 * construction, so those keys must already be registered.
 */
#region Using Directives

using System;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Properties;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;

#endregion

namespace SourceCode.Workflow.Plugins.WorkflowContextBrowser
{
    #region ProcessItem

    /// <summary>
    /// Draggable leaf for one process field, with querying disabled.
    /// </summary>
    internal class ProcessItem : ObjectBrowserItem
    {
        #region Constructor

        /// <summary>
        /// propertyName is only the display text; wfProps decides which field is dragged.
        /// </summary>
        public ProcessItem(ObjectBrowserPlugin plugin, string propertyName, WorkflowContextProperties wfProps)
            : base(plugin)
        {
            this.Text = propertyName;
            this.WfProperty = wfProps.ToString();
            InitializeItem();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the "WorkflowProcessItem" key, which WorkflowContextBrowserPlugin's constructor
        /// registers before any items are built.
        /// </summary>
        private void InitializeItem()
        {
            try
            {
                this.Image = ObjectBrowserPlugin.Images["WorkflowProcessItem"];
                this.AllowDrag = true;
                this.AllowQuery = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Holds the enum member name. DragData parses it with Enum.Parse, so setting any other
        /// string makes dragging throw ArgumentException.
        /// </summary>
        public string WfProperty { get; set; }

        #endregion

        #region Methods

        public override string DragDataFormat
        {
            get { return ClipBoardFormats.CF_PersistableObjectFormat; }
        }

        /// <summary>
        /// Builds a new field part on each read, so every drag gets its own serialized part.
        /// </summary>
        public override Object DragData
        {
            get
            {
                WorkflowContextFieldPart fieldPart = new WorkflowContextFieldPart();
                fieldPart.WfProps = this.WfProperty;
                fieldPart.DisplayText = this.Text;

                // Every property ProcessRootItem passes maps to a scalar type; for example,
                // ProcessAttachments has no case in GetWorkflowContextValueType and falls back to
                // string.
                fieldPart.ValueType = WorkflowContextBrowserPlugin.GetWorkflowContextValueType((WorkflowContextProperties)System.Enum.Parse(typeof(WorkflowContextProperties), this.WfProperty));

                return fieldPart.CloneToStream();
            }
        }

        #endregion
    }

    #endregion ProcessItem

    #region ProcessOrigItem

    /// <summary>
    /// Leaf for one originator field; unlike ProcessItem, it also keeps the enum value to choose
    /// its image.
    /// </summary>
    internal class ProcessOrigItem : ObjectBrowserItem
    {
        #region Constructor

        public ProcessOrigItem(ObjectBrowserPlugin plugin, string propertyName, WorkflowContextProperties wfProps)
            : base(plugin)
        {
            this.Text = propertyName;
            this.WfProperty = wfProps.ToString();
            this._wfProps = wfProps;
            InitializeItem();
        }

        #endregion

        #region Private Members

        private WorkflowContextProperties _wfProps;

        #endregion

        #region Private Methods

        private void InitializeItem()
        {
            try
            {
                // Email gets the email icon and Name or DisplayName gets the name icon. The other
                // originator fields (Description, UserLabel, FQN, Manager, ManagedUsers) use the
                // generic process icon.
                if (_wfProps == WorkflowContextProperties.ProcessOriginatorEmail)
                {
                    this.Image = ObjectBrowserPlugin.Images["WorkflowItemEmail"];
                }
                else if (_wfProps == WorkflowContextProperties.ProcessOriginatorName || _wfProps == WorkflowContextProperties.ProcessOriginatorDisplayName)
                {
                    this.Image = ObjectBrowserPlugin.Images["WorkflowItemName"];
                }
                else
                {
                    this.Image = ObjectBrowserPlugin.Images["WorkflowProcessItem"];
                }
                this.AllowDrag = true;
                this.AllowQuery = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Public Properties

        public string WfProperty { get; set; }

        #endregion

        #region Methods

        public override string DragDataFormat
        {
            get { return ClipBoardFormats.CF_PersistableObjectFormat; }
        }

        public override Object DragData
        {
            get
            {
                WorkflowContextFieldPart fieldPart = new WorkflowContextFieldPart();
                fieldPart.WfProps = this.WfProperty;
                fieldPart.DisplayText = this.Text;

                fieldPart.ValueType = WorkflowContextBrowserPlugin.GetWorkflowContextValueType((WorkflowContextProperties)System.Enum.Parse(typeof(WorkflowContextProperties), this.WfProperty));
                // Array types mark the part as a list: ProcessOriginatorManagedUsers maps to
                // string[], so its part gets IsList, while the other originator fields map to
                // string.
                if (fieldPart.ValueType.IsArray)
                    fieldPart.IsList = true;

                return fieldPart.CloneToStream();
            }
        }

        #endregion
    }

    #endregion ProcessOrigItem

    #region ProcessOrigRootItem

    /// <summary>
    /// Queryable folder for the originator fields that can itself be dragged, standing for the
    /// originator's FQN.
    /// </summary>
    internal class ProcessOrigRootItem : ObjectBrowserItem
    {
        #region Constructor

        public ProcessOrigRootItem(ObjectBrowserPlugin plugin)
            : base(plugin)
        {
            this.Text = Resources.WorkflowProcessOrigName;
            InitializeItem();
        }

        #endregion

        #region Private Methods

        private void InitializeItem()
        {
            try
            {
                this.Image = ObjectBrowserPlugin.Images["WorkflowProcessOrigRootItem"];
                this.AllowDrag = true;
                this.AllowQuery = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds eight originator leaves after the base load; the order of these calls is the order
        /// they take in Items.
        /// </summary>
        protected override void OnLoadItems()
        {
            base.OnLoadItems();
            Items.Add(new ProcessOrigItem(ObjectBrowserPlugin, Resources.WFProcessOrigName, WorkflowContextProperties.ProcessOriginatorName));
            Items.Add(new ProcessOrigItem(ObjectBrowserPlugin, Resources.WFProcessOrigDisplayName, WorkflowContextProperties.ProcessOriginatorDisplayName));
            Items.Add(new ProcessOrigItem(ObjectBrowserPlugin, Resources.WFProcessOrigEmail, WorkflowContextProperties.ProcessOriginatorEmail));
            Items.Add(new ProcessOrigItem(ObjectBrowserPlugin, Resources.WFProcessOrigDescription, WorkflowContextProperties.ProcessOriginatorDescription));
            Items.Add(new ProcessOrigItem(ObjectBrowserPlugin, Resources.WFProcessOrigUserLabel, WorkflowContextProperties.ProcessOriginatorUserLabel));
            Items.Add(new ProcessOrigItem(ObjectBrowserPlugin, Resources.WFProcessOrigFQN, WorkflowContextProperties.ProcessOriginatorFQN));
            Items.Add(new ProcessOrigItem(ObjectBrowserPlugin, Resources.WFProcessOrigManager, WorkflowContextProperties.ProcessOriginatorManager));
            Items.Add(new ProcessOrigItem(ObjectBrowserPlugin, Resources.WFProcessOrigManagedUsers, WorkflowContextProperties.ProcessOriginatorManagedUsers));
        }

        #endregion

        #region Properties

        public override string DragDataFormat
        {
            get { return ClipBoardFormats.CF_PersistableObjectFormat; }
        }

        /// <summary>
        /// Dragging the folder yields the ProcessOriginatorFQN field with a string value type.
        /// </summary>
        public override Object DragData
        {
            get
            {
                WorkflowContextFieldPart fieldPart = new WorkflowContextFieldPart();
                fieldPart.WfProps = WorkflowContextProperties.ProcessOriginatorFQN.ToString();
                // The display text is the enum name "ProcessOriginatorFQN", not a resource string
                // like the leaves use.
                fieldPart.DisplayText = fieldPart.WfProps.ToString();
                fieldPart.ValueType = WorkflowContextBrowserPlugin.GetWorkflowContextValueType(WorkflowContextProperties.ProcessOriginatorFQN);

                return fieldPart.CloneToStream();
            }
        }

        #endregion
    }

    #endregion ProcessOrigRootItem

    #region ProcessRootItem

    /// <summary>
    /// Top folder for process fields; it can be expanded but not dragged.
    /// </summary>
    internal class ProcessRootItem : ObjectBrowserItem
    {
        #region Contructor

        public ProcessRootItem(ObjectBrowserPlugin plugin)
            : base(plugin)
        {
            this.Text = Resources.WorkflowProcessName;
            // Taken once from the plugin at construction; this class does not refresh it
            // afterwards.
            this.Context = ObjectBrowserPlugin.Context;
            InitializeItem();
        }

        #endregion

        #region Public Properties

        public object Context { get; set; }

        public string ItemName { get; set; }

        #endregion

        #region Private Methods

        private void InitializeItem()
        {
            try
            {
                this.Image = ObjectBrowserPlugin.Images["WorkflowProcessRootItem"];
                this.AllowDrag = false;
                this.AllowQuery = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Methods

        protected override void OnLoadItems()
        {
            base.OnLoadItems();
            Items.Add(new ProcessItem(ObjectBrowserPlugin, Resources.WFProcessID, WorkflowContextProperties.ProcessId));
            Items.Add(new ProcessItem(ObjectBrowserPlugin, Resources.WFProcessName, WorkflowContextProperties.ProcessName));
            Items.Add(new ProcessItem(ObjectBrowserPlugin, Resources.WFProcessDesc, WorkflowContextProperties.ProcessDescription));
            Items.Add(new ProcessItem(ObjectBrowserPlugin, Resources.WFProcessGUID, WorkflowContextProperties.ProcessGuid));
            Items.Add(new ProcessItem(ObjectBrowserPlugin, Resources.WFProcessExpectedDuration, WorkflowContextProperties.ProcessExpectedDuration));
            Items.Add(new ProcessItem(ObjectBrowserPlugin, Resources.WFProcessFolio, WorkflowContextProperties.ProcessFolio));
            // The originator folder sits between Folio and Priority in the list.
            Items.Add(new ProcessOrigRootItem(ObjectBrowserPlugin));
            Items.Add(new ProcessItem(ObjectBrowserPlugin, Resources.WFProcessPriority, WorkflowContextProperties.ProcessPriority));
            Items.Add(new ProcessItem(ObjectBrowserPlugin, Resources.WFProcessStartDate, WorkflowContextProperties.ProcessStartDate));
            Items.Add(new ProcessItem(ObjectBrowserPlugin, Resources.WFProcessComments, WorkflowContextProperties.ProcessComments));
            Items.Add(new ProcessItem(ObjectBrowserPlugin, Resources.WFProcessAttachments, WorkflowContextProperties.ProcessAttachments));
            // The as-casts give null when the service is missing or of another type, and that null
            // is passed on to ViewFlowItem.
            IEnvironmentLibraryService service = ObjectBrowserPlugin.GetService(typeof(IEnvironmentLibraryService)) as IEnvironmentLibraryService;
            Items.Add(new ViewFlowItem(ObjectBrowserPlugin, service as EnvironmentLibraryService));
        }

        #endregion
    }

    #endregion ProcessRootItem
}
