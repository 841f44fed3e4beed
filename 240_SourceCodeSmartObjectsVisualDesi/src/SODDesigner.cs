/*
 * Acts as the root designer for a SmartObjectDefinition: the scroll viewer itself is the design
 * view, and Initialize fills it with an SODContentDesigner that receives the same component.
 * Initialize must run before any command arrives, because ExecuteCommand and QueryCommandStatus
 * take their target from Content. Commands whose Guid matches StandardCommands.SODDesigner are
 * routed by ID to methods on that content, and all others are ignored. The filter methods hide
 * every event and all properties except Name and Metadata from the properties window, and Dispose
 * releases both the content and the component.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Controls;
using System.Drawing.Design;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.VisualDesigners
{
    /// <summary>
    /// The debugger steps over this class's code instead of stopping inside it.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public class SODDesigner : ScrollViewer, IRootDesigner, IDesignerHostView, IToolboxUser, ICommandHandler, IDesignerFilter
    {
        /// <summary>
        /// Stays IntPtr.Zero until SetParentHandle is called, and is then read through
        /// DialogHandle.
        /// </summary>
        private IntPtr _dialogHandle = IntPtr.Zero;
        private IComponent _component;
        private bool _isDisposed;

        public SODDesigner()
        {
        }

        #region IRootDesigner methods

        /// <summary>
        /// The requested technology is never checked, so any request gets this control.
        /// </summary>
        object IRootDesigner.GetView(ViewTechnology technology)
        {
            return this;
        }

        ViewTechnology[] IRootDesigner.SupportedTechnologies
        {
            get
            {
                // Default is the only technology advertised.
                return new[] { ViewTechnology.Default };
            }
        }

        #endregion

        #region IDesigner methods

        IComponent IDesigner.Component
        {
            get { return _component; }
        }

        void IDesigner.DoDefaultAction()
        {
            //there is no default action
        }

        void IDesigner.Initialize(IComponent component)
        {
            // A null component also fails the is test, so null throws here as well.
            if (component is SmartObjectDefinition == false)
            {
                throw new InvalidOperationException();
            }

            // Stored before the content is created because the content is initialized with this
            // same component.
            _component = component;

            //set the content of the designer (this control) to our custom control
            Content = new SODContentDesigner();
            ((SODContentDesigner)Content).Initialize(_component);

            //modify the scroll bar visibility (defaults)
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        DesignerVerbCollection IDesigner.Verbs
        {
            get
            {
                return new DesignerVerbCollection();
            }
        }

        #endregion

        #region IDisposable methods

        /// <summary>
        /// With disposing false, Dispose(bool) touches nothing, so finalization only sets the flag.
        /// </summary>
        ~SODDesigner()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// A second call returns at once; SuppressFinalize keeps the finalizer from running after
        /// an explicit dispose.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Managed objects are released only on an explicit Dispose, since during finalization
            // they may already have been finalized.
            if (disposing)
            {
                //need to remove the content
                if (Content != null && Content is IDisposable)
                {
                    ((IDisposable)Content).Dispose();
                    // Cleared so the disposed control is no longer hosted, and a later Dispose
                    // call cannot reach it again.
                    Content = null;
                }

                //dispose of the component
                if (_component != null)
                {
                    // The designer disposes the component it was given, so the caller must not use
                    // it afterwards.
                    _component.Dispose();
                    _component = null;
                }
            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

        internal IntPtr DialogHandle
        {
            get { return _dialogHandle; }
        }

        #region ICommandHandler methods

        public void ExecuteCommand(DesignerCommandId commandId,
            ExecuteCommandEventArgs e)
        {
            // Commands with any other Guid fall through without effect.
            if (((CommandID)commandId).Guid == StandardCommands.SODDesigner)
            {
                // This is null if Initialize has not run, so Initialize must have run before any
                // matching command is executed.
                var content = Content as SODContentDesigner;

                // IDs from four enums share one switch, so their values must not collide; a
                // duplicate constant label would not compile.
                switch (((CommandID)commandId).ID)
                {
                    #region Standard
                    case (int)StandardMenu.SwitchViews:
                        content.ChangeMode(true);
                        break;
                    case (int)StandardMenu.SwitchViewsBack:
                        content.ChangeMode(false);
                        break;
                    case (int)StandardMenu.Associations:
                        content.Associations();
                        break;
                    case (int)StandardMenu.DesignerSettings:
                        content.Settings();
                        break;
                    #endregion

                    #region Properites
                    case (int)PropertyMenu.Add:
                        content.AddProperty();
                        break;
                    case (int)PropertyMenu.Edit:
                        content.EditProperty();
                        break;
                    case (int)PropertyMenu.Remove:
                        content.RemoveProperty();
                        break;
                    case (int)PropertyMenu.RemoveAll:
                        content.RemoveAllProperties();
                        break;
                    case (int)PropertyMenu.SettingsSmartBox:
                        content.SmartBoxPropertySettings();
                        break;
                    case (int)PropertyMenu.MoveUp:
                        content.MovePropertyUp();
                        break;
                    case (int)PropertyMenu.MoveDown:
                        content.MovePropertyDown();
                        break;
                    #endregion

                    #region Methods
                    case (int)MethodMenu.Add:
                        content.AddMethod();
                        break;
                    case (int)MethodMenu.Edit:
                        content.EditMethod();
                        break;
                    case (int)MethodMenu.Remove:
                        content.RemoveMethod();
                        break;
                    case (int)MethodMenu.RemoveAll:
                        content.RemoveAllMethods();
                        break;
                    case (int)MethodMenu.CreateSmartBoxMethods:
                        content.CreateSmartBoxMethods();
                        break;
                    #endregion

                    #region Hide/Show ToggleToolbars

                    // Each toggle passes false to its content method.
                    case (int)SODDesignerToggleControlsMenu.ToggleAssociations:
                        content.ToggleTopToolbar(false);
                        break;
                    case (int)SODDesignerToggleControlsMenu.TogglePropertySettings:
                        content.TogglePropertyToolbar(false);
                        break;
                    case (int)SODDesignerToggleControlsMenu.ToggleMethodSettings:
                        content.ToggleMethodToolbar(false);
                        break;
                    #endregion

                    #region We do not handle Help
                    // Help commands are matched but do nothing, the same outcome as an ID with no
                    // case at all.
                    case (int)StandardMenu.HelpForm:
                        break;
                    case (int)StandardMenu.DesignerHelp:
                        break;
                    #endregion
                }
            }
        }

        /// <summary>
        /// Only the root component is offered, or null before Initialize.
        /// </summary>
        public object[] GetObjectsAvailableForSelection()
        {
            return new object[] { _component };
        }

        public QueryCommandResult QueryCommandStatus(
            DesignerCommandId commandId)
        {
            // Commands from other Guids are reported as Ignored without consulting the content.
            if (((CommandID)commandId).Guid != StandardCommands.SODDesigner)
            {
                return QueryCommandResult.Ignored;
            }

            var content = Content as SODContentDesigner;

            // Any exception from CheckStatus, including one from a null content before Initialize,
            // is turned into Ignored rather than propagated.
            try
            {
                return content.CheckStatus(commandId);
            }
            catch
            {
                return QueryCommandResult.Ignored;
            }
        }

        /// <summary>
        /// Returns false for every selection, and the selection is left unchanged.
        /// </summary>
        public bool SelectObjects(object[] selectedObjects)
        {
            return false;
        }

        #endregion

        #region IToolboxUser methods

        public void SelectedToolboxItemChanged(ToolboxItem item)
        {
            //the designer does not participate in this event
        }

        /// <summary>
        /// The handle is only stored; DialogHandle exposes it to internal callers.
        /// </summary>
        public void SetParentHandle(IntPtr parentHandle)
        {
            _dialogHandle = parentHandle;
        }

        /// <summary>
        /// Every toolbox item is reported as unsupported.
        /// </summary>
        public bool GetToolSupported(ToolboxItem tool)
        {
            //no items are supported by this designer
            return false;
        }

        public void ToolPicked(ToolboxItem tool)
        {
            //the designer does not participate in this event
        }

        #endregion

        #region IDesignerFilter Methods

        void IDesignerFilter.PostFilterAttributes(System.Collections.IDictionary attributes)
        {
        }

        /// <summary>
        /// Clearing after the designer host has filled the dictionary leaves the properties window
        /// with no events.
        /// </summary>
        void IDesignerFilter.PostFilterEvents(System.Collections.IDictionary events)
        {
            //do not allow any events to surface in the properties window.
            events.Clear();
        }

        /// <summary>
        /// Any value for the FilterProperties key, even an empty string, skips filtering, because
        /// only a missing key yields null.
        /// </summary>
        void IDesignerFilter.PostFilterProperties(System.Collections.IDictionary properties)
        {
            //this little bit is used to enable testcases to make sure that it is returning the correct 
            //properties. 
            if ((System.Configuration.ConfigurationManager.AppSettings["FilterProperties"] != null))
                return;

            //filter all properties except for Name and Metadata
            var removeList = new System.Collections.Generic.List<string>();

            // Keys are collected first and removed afterwards, since removing entries from the
            // dictionary while enumerating it would invalidate the enumerator. For example, keys
            // Name, Metadata, Site and Tag leave only Name and Metadata.
            foreach (System.Collections.DictionaryEntry entry in properties)
            {
                // The comparison ignores case under the current culture, so name or METADATA are
                // kept too; the cast assumes every key is a string.
                if (String.Compare((string)entry.Key, "Name", StringComparison.CurrentCultureIgnoreCase) != 0 &&
                    String.Compare((string)entry.Key, "Metadata", StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    removeList.Add((string)entry.Key);
                }
            }

            // Removing by key deletes only the names gathered above, so the kept entries are not
            // affected.
            foreach (string entry in removeList)
            {
                properties.Remove(entry);
            }
        }

        void IDesignerFilter.PreFilterAttributes(System.Collections.IDictionary attributes)
        {
            //We are not using this one.
        }

        void IDesignerFilter.PreFilterEvents(System.Collections.IDictionary events)
        {
            //We are not using this one.
        }

        void IDesignerFilter.PreFilterProperties(System.Collections.IDictionary properties)
        {
            //We are not using this one.
        }

        #endregion
    }
}
