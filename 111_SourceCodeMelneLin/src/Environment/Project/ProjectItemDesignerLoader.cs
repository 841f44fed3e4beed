/*
 * Loads a project item file into a design surface and tracks edits and command state for it.
 * Create binds the project and file, FileName resolves the file's path, and GetReader and
 * GetWriter open it as text. While the loader is not loading, any item that is added, changed or
 * removed marks the shared K2Environment dirty. The constructor collects every public static
 * CommandID from StandardCommandIdentifiers. QueryCommands asks the root designer's host view for
 * the status of each one and raises CommandQueried, and it drops any command whose query throws.
 * ApplicationManager must be set before Initialize, before Dispose once a root is loaded, and
 * before any change handler runs outside loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.Reflection;
using System.Text;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.ProjectSystem;
using SourceCode.Workflow.Authoring;

namespace SourceCode.MelneLin.Environment.Project
{
    public abstract class ProjectItemDesignerLoader : SourceCode.Framework.Design.DesignerLoader
    {
        private SourceCode.ProjectSystem.Project _project;
        /// <summary>
        /// Only exposed through Dirty. The change handlers set K2Environment.IsDirty, not this
        /// field.
        /// </summary>
        private bool _dirty;
        private string _itemName;
        private K2ApplicationManager _applicationManager;

        /// <summary>
        /// Raised once per queried command and carries that command's status result.
        /// </summary>
        public event EventHandler<SourceCode.Workflow.Authoring.QueryCommandEventArgs> CommandQueried;
       
        public SourceCode.ProjectSystem.Project Project
        {
            get { return _project; }
            set { _project = value; }
        }

        public bool Dirty
        {
            get { return _dirty; }
            set { _dirty = value; }
        }

        public override void Flush()
        {
            base.Flush();
        }

        public string ItemName
        {
            get { return _itemName; }
            set { _itemName = value; }
        }

        public K2ApplicationManager ApplicationManager
        {
            get { return _applicationManager; }
            set { _applicationManager = value; }
        }

        /// <summary>
        /// Re-exposes the base loader's root component publicly, typed as
        /// PersistableContainerObject.
        /// </summary>
        public PersistableContainerObject RootComponent
        {
            get { return base.RootComponent;  }
        }

        #region Command Queries

        /// <summary>
        /// Filled once by the constructor with no duplicates; it only shrinks afterwards, when a
        /// command's query throws.
        /// </summary>
        private List<System.ComponentModel.Design.CommandID> _commandFields = new List<System.ComponentModel.Design.CommandID>();

        public ProjectItemDesignerLoader()
        {
            // The field initializer has already run, so the list exists before EnrollFields fills
            // it.
            EnrollFields();
        }
        #endregion

        protected override void Initialize()
        {
            base.Initialize();
            // Prepares the application's service provider against this loader's host, which needs
            // ApplicationManager to be assigned first.
            ApplicationManager.ServiceProvider.Prepare(LoaderHost);
        }

        public override void Dispose()
        {
            // Services are unloaded, undo is turned off and the base is disposed only when a root
            // component was loaded; the selection handler is detached either way.
            if (RootComponent != null)
            {
                ApplicationManager.ServiceProvider.UnloadServices(LoaderHost);
                this.DisableUndo();
                base.Dispose();
            }

            if (SelectionService != null)
            {
                SelectionService.SelectionChanged -= SelectionService_SelectionChanged;
            }
        }

        protected override void AddComponentToContainer(IComponent component)
        {
            // Before a Process joins the container, EnsureComponentHasViews runs with Process and
            // WorkflowView as type arguments; other components are added unchanged.
            if (component is SourceCode.Workflow.Authoring.Process)
            {
                this.EnsureComponentHasViews<Process, WorkflowView>((Process)component);
            }

            base.AddComponentToContainer(component);
        }

        protected override TextReader GetReader(string fileName)
        {
            // StreamReader picks the encoding from a byte order mark and otherwise falls back to
            // UTF-8.
            return new StreamReader(fileName);
        }
        
        protected override TextWriter GetWriter(string fileName)
        {
            // Overwrites the file rather than appending, and writes UTF-8 with a byte order mark.
            return new StreamWriter(fileName, false, Encoding.UTF8);
        }

        protected override void OnAnyItemAdded(object sender, ItemChangeEventArgs e)
        {
            base.OnAnyItemAdded(sender, e);

            // Items created while the file is being read must not mark the environment as edited,
            // so only changes made after loading count.
            if (!this.Loading)
            {
                this.K2Environment.IsDirty = true;
            }
        }

        protected override void OnAnyItemPropertyChanging(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
        {
            base.OnAnyItemPropertyChanging(sender, e);

            if (!this.Loading)
            {
                this.K2Environment.IsDirty = true;
            }
        }

        protected override void OnAnyItemPropertyChanged(System.Object sender, SourceCode.Framework.PropertyChangedEventArgs e)
        {
            base.OnAnyItemPropertyChanged(sender, e);

            if (!this.Loading)
            {
                this.K2Environment.IsDirty = true;
            }
        }

        protected override void OnItemRemoving(object sender, ItemChangeEventArgs e)
        {
            base.OnAnyItemRemoving(sender, e);
            if (!this.Loading)
            {
                this.K2Environment.IsDirty = true;
            }
        }

        protected override void OnAnyItemRemoving(object sender, ItemChangeEventArgs e)
        {
            base.OnAnyItemRemoving(sender, e);

            if (!this.Loading)
            {
                this.K2Environment.IsDirty = true;
            }
        }

        public override void BeginLoad(global::System.ComponentModel.Design.Serialization.IDesignerLoaderHost host)
        {
            base.BeginLoad(host);
        }

        protected override string FileName
        {
            get
            {
                // A rooted file name is returned unchanged, and a missing ProjectFile gives an
                // empty string. Otherwise the name is joined to the project folder; for example,
                // folder C:\P and name Items\a give C:\P\Items\a. That last case needs Create to
                // have set the project.
                if ((ProjectFile != null) && System.IO.Path.IsPathRooted(this.ProjectFile.FileName))
                {
                    return this.ProjectFile.FileName;
                }
                else if (this.ProjectFile == null)
                {
                    return string.Empty;
                }
                else
                {
                    return System.IO.Path.Combine(
                        _project.FolderPath, 
                        this.ProjectFile.FileName);
                }
            }
        }

        protected override Type GetDesignerType(object component)
        {
            bool foundHandler = false;
            // The call has three outcomes: a designer type is used directly; no handler means
            // null, so there is no designer; a handler that returns null falls back to the base
            // lookup.
            Type designerType = ApplicationManager.ActiveFileTypeHandler.DesignerType(component, out foundHandler);

            // yep we found the right handler, so use it
            if (designerType != null)
                return designerType;

            // no file type handler was found, so there is no designer for this component.
            if (!foundHandler)
                return designerType;

            return base.GetDesignerType(component);
        }

        protected override void PerformLoad(IDesignerSerializationManager serializationManager)
        {
            try
            {
                base.PerformLoad(serializationManager);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        protected override void OnEndLoad(bool successful, ICollection errors)
        {
            base.OnEndLoad(successful, errors);
        }

        /// <summary>
        /// Must run before loading, because FileName and the relative-path case depend on both the
        /// project and the file set here.
        /// </summary>
        public virtual void Create(SourceCode.ProjectSystem.Project project, ProjectFile file)
        {
            _project = project;
            this.ProjectFile = file;
        }
        
        #region Private Helper Methods

        private void EnrollFields()
        {
            EnrollType(typeof(StandardCommandIdentifiers));
        }

        private void EnrollType(Type t)
        {
            FieldInfo[] fields;
            object value;

            // FlattenHierarchy also brings in public static fields declared on base classes of the
            // scanned type.
            fields = t.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);

            for (int i = 0; i < fields.Length; i++)
            {
                if (typeof(CommandID).IsAssignableFrom(fields[i].FieldType))
                {
                    value = fields[i].GetValue(null);

                    // CommandID equality compares both Guid and ID, so a pair that is already in
                    // the list is skipped.
                    if (!_commandFields.Contains((CommandID)value))
                    {
                        _commandFields.Add((CommandID)value);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Resolved through the loader's own GetService, so it can be null when the host offers no
        /// selection service.
        /// </summary>
        public ISelectionService SelectionService
        {
            get
            {
                return (ISelectionService)GetService(typeof(ISelectionService));
            }
        }
        public K2ExceptionManager K2ExceptionManager
        {
            get
            {
                return (K2ExceptionManager)GetService(typeof(IExceptionManager));
            }
        }

        public K2Environment K2Environment
        {
            get
            {
                // Looked up from ApplicationManager rather than from the loader host, unlike the
                // two services above.
                return (K2Environment)this.ApplicationManager.GetService(typeof(IK2Environment));
            }
        }

        public K2Ribbon K2RibbonService
        {
            get
            {
                return (K2Ribbon)this.ApplicationManager.GetService(typeof(SourceCode.MelneLin.Common.IRibbon));
            }
        }
        #region Command Query Methods
        private void SelectionService_SelectionChanged(object sender, EventArgs e)
        {
            this.QueryCommands();
        }

        public void QueryCommands()
        {
            // After RemoveAt, i-- makes the next pass revisit the same index, which now holds the
            // following command. For example, with [A,B,C], if B throws at i=1 it is removed and C
            // is queried next at i=1.
            for (int i = 0; i < _commandFields.Count; i++)
            {
                try
                {
                    this.QueryCommand(_commandFields[i]);
                }
                catch
                {
                    _commandFields.RemoveAt(i--);
                }
            }
        }

        public void QueryCommand(CommandID command)
        {
            try
            {
                // Before a root component is loaded there is no host view, so nothing is queried
                // and no event is raised.
                if (this.HostView == null)
                    return;

                DesignerCommandId cmd = new DesignerCommandId(command.Guid, command.ID);

                // If the host view is not an ICommandHandler the cast throws, and QueryCommands
                // then drops that command.
                OnQueryCommand(command, ((ICommandHandler)this.HostView).QueryCommandStatus(cmd));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        public IDesignerHostView HostView
        {
            get
            {
                // The host view is the designer the loader host holds for the root component.
                if (RootComponent != null)
                {
                    return (IDesignerHostView)LoaderHost.GetDesigner(RootComponent);
                }
                return null;
            }
        }
        private void OnQueryCommand(CommandID command, QueryCommandResult result)
        {
            var e = new SourceCode.Workflow.Authoring.QueryCommandEventArgs(command);
            e.Result = result;
            // Raised only when at least one handler is attached.
            if (CommandQueried != null)
                this.CommandQueried(this, e);
        }
        #endregion

    }
}
