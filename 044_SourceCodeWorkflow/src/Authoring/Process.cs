/*
 * Models one workflow process for the authoring tools, and owns its activities, lines, data and
 * XML fields, escalations, views, execution layers, references and extender projects. Collections
 * are created the first time they are read. The OnAnyItem hooks keep executable items registered
 * in the default execution layer, write extender code into generated extender projects, and mirror
 * references between the process and those projects. OnLoad and OnSave persist the model through
 * SerializationInfoProvider, and OnLoad may refactor and re-save when the process file has moved.
 * Compile regenerates context code and builds each extender project. Deployment runs
 * CreateDeploymentPackage, then PrepareForDeployment, then CreateExportTask, which calls Compress
 * and BuildExportFile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Drawing.Design;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Deployment;
using SourceCode.Framework.Design;
using SourceCode.Framework.Interfaces;
using SourceCode.ProjectSystem;
using SourceCode.Common.KPZip;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Authoring.Design.Serialization;
using SourceCode.Workflow.Authoring.Revision;
using System.Reflection;
using System.Diagnostics;
using WF = SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// Process
    /// </summary>
    public abstract class Process : K2Object, IProcess, IRequireReferences, IDeployable, IServiceProvider, IReferenceContainer, IProjectFileContent, IValidationContainer, IExecutableItemContainer, IWizardConfigurable, IDeploymentContainer, IUnloadableFileContent, ISubProjectContainer, IRepairValidationError, ISupportViews<WF.WorkflowView>
    {
        /// <summary>
        /// Format for the context code file added to each new extender project. GetExtenderProject
        /// fills the placeholder with the CodeDom provider's FileExtension, so a provider whose
        /// extension is "cs" gives "KOServerContext.cs".
        /// </summary>
        internal const string ContextFileName = "KOServerContext.{0}";
        /// <summary>
        /// The collection backing fields stay null until their properties are first read. OnSave,
        /// Clone and Dispose test these fields directly so that collections nobody touched are
        /// neither created nor written.
        /// </summary>
        private ActivityCollection _activities;
        private DataFieldCollection _dataFields;
        private LineCollection _lines;
        private XmlFieldCollection _xmlFields;
        private WorkingHours _workingHours;
        private string _businessOwner;
        private string _technicalOwner;
        /// <summary>
        /// Used only while the process is not inside a project file, because FolderPath prefers
        /// ProjectFile.FolderPath. It starts empty in the constructor, and OnLoad fills it from the
        /// serializer's CurrentDirectory when it is still empty.
        /// </summary>
        private string _folderPath;

        /// <summary>
        /// The constructor sets this to 1, and OnSave writes Priority only when it differs from 1,
        /// so 1 is the value a file without a Priority property loads as.
        /// </summary>
        private int _priority;

        private WizardDefinition _wizardDefinition;

        private SourceCode.Framework.SupportedLanguages _defaultLanguage;
        private int _expectedDuration;
        /// <summary>
        /// Cached rule instances. The Exception, StartRule and FinishRule getters replace each
        /// cache whenever the guid lookup across execution layers finds a different instance, and
        /// return the cache unchanged when the lookup finds nothing.
        /// </summary>
        private ExceptionRule _exceptionRule;
        private ProcessStartRule _startRule;
        private ProcessFinishRule _finishRule;

        private ViewCollection _views;

        private EscalationCollection _escalations;
        private ExecutionLayerCollection _executionLayers;
        private ProcessDependencies _dependencies;
        private ExtenderProjectCollection _extenderProjects;
        /// <summary>
        /// The current layer is the one the designer edits. The default layer receives every
        /// executable item that AddExecutableItemToLayer registers, and the Verbs property offers
        /// override and reset only when the two differ.
        /// </summary>
        private ExecutionLayer _currentExecutionLayer;
        private ExecutionLayer _defaultExecutionLayer;
        private WorkflowView _currentView;
        /// <summary>
        /// Created in the constructor and kept at index 0 of Activities. OnSave stores it apart
        /// from the other activities, and OnLoad reinserts it at the front.
        /// </summary>
        private StartActivity _startActivity;
        private ReferenceCollection _references;
        /// <summary>
        /// Guids returned by SetLayeredExecutableItem that identify each process rule inside the
        /// execution layers. OnSave writes them as the "...Guid" properties when the rule is owned
        /// by a container instead of being stored inline.
        /// </summary>
        private Guid _finishRuleGuid;
        private Guid _startRuleGuid;
        private Guid _exceptionGuid;

        /// <summary>
        /// Event generated when the current view changes.
        /// </summary>
        public event EventHandler CurrentViewChanged;

        /// <summary>
        /// Event generated when the current execution layer changes.
        /// </summary>
        public event EventHandler CurrentExecutionLayerChanged;

        private ProcessCodeGenerator _codeGenerator;
        /// <summary>
        /// Starts as true, and OnSave always writes it, unlike most other scalar properties.
        /// </summary>
        private bool _deployToCategory = true;
        /// <summary>
        /// The project build item's EvaluatedInclude as last recorded. If OnLoad finds a different
        /// include for the containing project file, the file has been moved or renamed, and OnLoad
        /// calls Refactor.
        /// </summary>
        private string _originalPath;
        /// <summary>
        /// A guid in "N" format, which is 32 hex digits with no dashes. The constructor and OnLoad
        /// derive it from this.Guid, while Refactor and Clone replace it with a fresh guid so that
        /// extender code gets a new namespace.
        /// </summary>
        private string _extenderNamespace;
        /// <summary>
        /// Set by Refactor during OnLoad and consumed at the end of OnLoad, which marks the process
        /// modified, saves it, and clears the flag.
        /// </summary>
        private bool _refactorOccurred;
        /// <summary>
        /// Errors the SerializationInfoProvider collected while loading, exposed through
        /// LoadErrors.
        /// </summary>
        private ObjectLoadException[] _errors;

        private string _categoryPath;
        /// <summary>
        /// Cached server program folder. ProcSetFolderName fills it from ServerFolderPath while it
        /// is empty, and the setter can override it.
        /// </summary>
        private string _procSetFolderName;
        /// <summary>
        /// The project found on the serializer's container stack during OnLoad. Project falls back
        /// to it while the process's own container chain is not linked yet, and it is cleared at
        /// the end of OnLoad.
        /// </summary>
        private IProject _projectOnLoad;

        /// <summary>
        /// Initializes a new instance of the <see cref="Process"/> class.
        /// </summary>
        public Process()
            : base()
        {
            // Matches the default that OnSave skips writing.
            this._priority = 1;

            // Create the default execution layer and make it current before anything else.
            // AddExecutableItemToLayer, Verbs and OnSave all dereference DefaultExecutionLayer or
            // CurrentExecutionLayer.
            if (this._defaultExecutionLayer == null)
            {
                _defaultExecutionLayer = new ExecutionLayer();
                _defaultExecutionLayer.Name = Resources.DefaultExecutionLayerName;
                _defaultExecutionLayer.Description = Resources.DefaultExecutionLayerDescription;
                this.ExecutionLayers.Add(this._defaultExecutionLayer);
            }

            this._currentExecutionLayer = this._defaultExecutionLayer;
            this._folderPath = string.Empty;


            // The start activity is added before any other activity, so it takes index 0. Validate
            // treats an Activities count of 1 as a process that holds only this start activity.
            if (this._startActivity == null)
            {
                this._startActivity = new StartActivity();
                this._startActivity.Name = Resources.StartActivityDefaultName;
                this.Activities.Add(this._startActivity);
            }

            // The generator is bound to this instance, and every UpdateCustomContextCode call
            // delegates to it.
            this._codeGenerator = new ProcessCodeGenerator(this);

            // Default extender namespace: this.Guid as 32 hex digits. OnLoad replaces it when the
            // file stores one.
            _extenderNamespace = this.Guid.ToString("N");
            _originalPath = null;
            // Events are switched off while the standard references are added. SetModified(false)
            // then marks the new instance unmodified, so construction alone never makes Save write
            // a file.
            DisableEvents();
            EnsureRequiredReferences();
            EnableEvents();
            this.SetModified(false);

        }

        /// <summary>
        /// Gets the category path.
        /// </summary>
        /// <value>The category path.</value>
        public string CategoryPath
        {
            get { return _categoryPath; }
            set { base.OnNotifyPropertyChanged("CategoryPath", ref _categoryPath, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the process is deployed to its category.
        /// </summary>
        /// <value><c>true</c> to deploy to the category; otherwise <c>false</c>.</value>
        public bool DeployToCategory
        {
            get { return _deployToCategory; }
            set { base.OnNotifyPropertyChanged("DeployToCategory", ref _deployToCategory, value); }
        }

        /// <summary>
        /// Gets the dependencies.
        /// </summary>
        /// <value>The dependencies.</value>
        public ProcessDependencies Dependencies
        {
            // Created on first read, bound to this process.
            get
            {
                if (_dependencies == null)
                {
                    _dependencies = new ProcessDependencies(this);
                }
                return _dependencies;
            }
        }

        /// <summary>
        /// Gets the name that is used in the serialization data for an object.
        /// </summary>
        /// <value></value>
        /// <returns>This is the name of the serialized object.</returns>
        protected sealed override string SerializationName
        {
            // Fixed element name used when the process is serialized.
            get { return "Process"; }
        }

        /// <summary>
        /// Gets the name of the compressed file.
        /// </summary>
        /// <value>The name of the compressed file.</value>
        internal string CompressionFileName
        {
            // Built as "zip_" followed by this.Guid as 32 hex digits and ".exe". CreateExportTask
            // writes the self-extracting archive under this name and uses the name without
            // extension as the package resource name.
            get { return new StringBuilder().Append("zip_").Append(this.Guid.ToString("N")).Append(".exe").ToString(); }
        }

        /// <summary>
        /// Adds every file of a project folder to the archive recursively and depth-first, handling
        /// a folder's files before its subfolders.
        /// </summary>
        private void ProcessFolders(ProjectFolder parentFolder, KPZipFile zf)
        {
            foreach (ProjectFile file in parentFolder.Files)
            {
                zf.Add(file.FullFileName);
            }

            foreach (ProjectFolder folder in parentFolder.Folders)
            {
                this.ProcessFolders(folder, zf);
            }
        }

        /// <summary>
        /// Compress the process package to the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void Compress(string fileName, bool makeSelfExtract)
        {
            // FileMode.Create creates the file or truncates an existing one. The inner Compress
            // also closes the stream through its BinaryWriter.
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                Compress(stream, makeSelfExtract);
            }
        }

        /// <summary>
        /// Compress the current process to the specified stream.
        /// </summary>
        /// <param name="stream">The destination stream.</param>
        public void Compress(Stream stream, bool makeSelfExtract)
        {
            // Captured for the branch without a project, where archive entry names are made
            // relative to the process folder.
            string folderPath = this.FolderPath;
            byte[] byteArray;
            int length;

            // The archive is assembled in memory first, so its byte length is known before
            // anything is written to the destination stream.
            using (var ms = new MemoryStream())
            {
                using (KPZipFile zf = new KPZipFile(ms))
                {
                    // With a containing project, a temporary project is built that lists only this
                    // process file and the files its extender configuration needs. That project
                    // file is stored in the archive beside them.
                    if (this.Project != null)
                    {
                        Project project = new Project();
                        // The framework argument is "v" plus the version text, so a project on 4.5
                        // gives "v4.5".
                        Microsoft.Build.Evaluation.Project nProject = project.CreateProjectCore(this.Project.Name, "v" + this.GetProjectTargetFrameworkVersion().ToString());
                        // Random folder under the system temp path that holds the temporary
                        // project file. It is deleted after packaging, and failures to delete are
                        // ignored.
                        var tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                        nProject.FullPath = Path.Combine(tempFolder, this.Project.FileName);

                        if (!Directory.Exists(tempFolder))
                        {
                            Directory.CreateDirectory(tempFolder);
                        }

                        // The new project is written to its temp path before being loaded into the
                        // Project wrapper that the folder and file lookups below operate on.
                        nProject.Save(nProject.FullPath);
                        project.Load(nProject, true);
                        // Entry names are computed relative to the real project's folder. A "/" in
                        // the transformed name means the process sits in a subfolder, so the file
                        // is registered under the matching folder of the temporary project rather
                        // than at its root.
                        zf.NameTransform = new KPZipNameTransform(true, this.Project.FolderPath);

                        var pathName = zf.NameTransform.TransformFile(FullFileName);

                        if (pathName.IndexOf("/") != -1)
                        {
                            var folder = project.GetFolderFromPath(Path.GetDirectoryName(pathName), true);
                            folder.Files.Add(new ProjectFile(Path.GetFileName(pathName)));
                        }
                        else
                        {
                            project.Files.Add(new ProjectFile(pathName));
                        }

                        // Collects every source of packaging dependencies: wizard property
                        // definitions that implement IExtenderConfigProvider, and every executable
                        // item in every layer. The cast on items throws InvalidCastException for
                        // an item that does not implement the interface.
                        var configProviders = new List<IExtenderConfigProvider>();

                        if (this.WizardDefinition != null)
                        {
                            foreach (PropertyWizardDefinition wizardDefinition in this.WizardDefinition.PropertyWizardDefinitions)
                            {
                                if (wizardDefinition is IExtenderConfigProvider)
                                {
                                    configProviders.Add(wizardDefinition as IExtenderConfigProvider);
                                }
                            }
                        }

                        foreach (ExecutionLayer layer in this.ExecutionLayers)
                        {
                            foreach (ExecutableItem item in layer.ExecutableItems)
                            {
                                configProviders.Add((IExtenderConfigProvider)item);
                            }
                        }

                        foreach (var configProvider in configProviders)
                        {
                            // Each dependency path is registered once per folder by file name and
                            // added to the archive. If two dependencies share a file name and map
                            // to the same folder, only the first is packed.
                            foreach (var dependency in configProvider.PrepareForPackaging())
                            {
                                var nPathName = zf.NameTransform.TransformFile(dependency);
                                var folder = project.GetFolderFromPath(Path.GetDirectoryName(nPathName), true);
                                var fileName = Path.GetFileName(dependency);

                                // A null folder means the dependency maps to the project root.
                                if (folder == null)
                                {
                                    if (!project.Files.Contains(fileName))
                                    {
                                        project.Files.Add(new ProjectFile(fileName));
                                        zf.Add(dependency);
                                    }
                                }
                                else
                                {
                                    if (!folder.Files.Contains(fileName))
                                    {
                                        folder.Files.Add(new ProjectFile(fileName));
                                        zf.Add(dependency);
                                    }
                                }
                            }
                        }

                        // The temporary project's XML is written to memory and stored under the
                        // real project's LongFileName, with the real project file's last write
                        // time as the entry's timestamp.
                        using (var msProj = new MemoryStream())
                        {
                            using (var writerProj = new StreamWriter(msProj, Encoding.UTF8))
                            {
                                nProject.Save(writerProj);
                                zf.Add(this.Project.LongFileName, new MemoryStream(msProj.ToArray()), File.GetLastWriteTime(this.Project.FullFileName));
                            }
                        }

                        // Release the temporary project before trying to delete its folder.
                        project.Unload();

                        try
                        {
                            if (Directory.Exists(tempFolder))
                            {
                                Directory.Delete(tempFolder, true);
                            }
                        }
                        catch
                        {
                            //do nothing
                        }
                    }
                    else
                    {
                        // Without a project, entry names are relative to the process's own folder.
                        zf.NameTransform = new KPZipNameTransform(true, folderPath);
                    }

                    // The process definition file itself is added last, in both branches.
                    zf.Add(this.FullFileName);
                }

                // The bytes and their count are read after the zip object's using block ends and
                // before the memory stream is disposed.
                byteArray = ms.ToArray();
                length = byteArray.Length;
            }

            // Disposing this BinaryWriter also closes the destination stream, so the caller's
            // stream cannot be used after Compress returns.
            using (var bw = new BinaryWriter(stream, Encoding.UTF8))
            {
                // Self-extracting layout: the ExtractDefinition resource, then the archive bytes,
                // then the archive length as a 4-byte little-endian integer at the very end. A
                // reader can take the last four bytes and seek back that far; a 1000-byte archive
                // ends with the value 1000.
                if (makeSelfExtract)
                {
                    var extractDefinition = Resources.ExtractDefinition;
                    bw.Write(extractDefinition);
                    bw.Write(byteArray);
                    bw.Write(length);
                }
                else
                {
                    bw.Write(byteArray);
                }
            }
        }

        /// <summary>
        /// Updates the custom context code.
        /// </summary>
        public void UpdateCustomContextCode(GenerationOptions options)
        {
            // OnLoad asks for GenerationOptions.Structure only. Compile goes through the
            // parameterless overload, which asks for Complete.
            this._codeGenerator.Generate(options);
        }

        /// <summary>
        /// Updates the custom context code.
        /// </summary>
        /// <remarks>
        /// Calls <see cref="UpdateCustomContextCode(GenerationOptions)"/> with <see cref="GenerationOptions.Complete"/>
        /// </remarks>
        public void UpdateCustomContextCode()
        {
            this.UpdateCustomContextCode(GenerationOptions.Complete);
        }

        /// <summary>
        /// Gives an unnamed item a unique name generated against the collection that matches its
        /// type. Items that already have a name are left alone. The item must implement
        /// ISupportName or the cast throws, and an item that matches none of the listed types stays
        /// unnamed.
        /// </summary>
        internal void EnsureName(IK2Object item)
        {
            if (string.IsNullOrEmpty(((ISupportName)item).Name))
            {
                if (item is Escalation)
                {
                    ((ISupportName)item).Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(this.Escalations, item);
                }

                if (item is DataField)
                {
                    ((ISupportName)item).Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(this.DataFields, item);
                }

                if (item is XmlField)
                {
                    ((ISupportName)item).Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(this.XmlFields, item);
                }

                if (item is SourceCode.Framework.View)
                {
                    ((ISupportName)item).Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(this.Views, item);
                }

                if (item is Activity)
                {
                    ((ISupportName)item).Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(this.Activities, item);
                }

                if (item is Line)
                {
                    ((ISupportName)item).Name = SourceCode.Workflow.Authoring.Design.NameGenerationService.GenerateUniqueName(this.Lines, item);
                }
            }
        }

        /// <summary>
        /// Gets a reference to the default start activity.
        /// </summary>
        /// <value>The start activity.</value>
        public StartActivity StartActivity
        {
            get { return this._startActivity; }
        }

        /// <summary>
        /// Gets or sets the name of this instance.
        /// </summary>
        /// <value></value>
        /// <returns>Type: <see cref="System.String"/> The name of this instance.</returns>
        public override string Name
        {
            get { return base.Name; }
            // Renaming also renames the containing project file to value + ".kprx". It records the
            // build item's include as _originalPath, so the next OnLoad sees no path change and
            // does not refactor.
            set
            {
                string fullFileName = this.FullFileName;

                base.Name = value;
                var file = this.ProjectFile as ProjectFile;

                if (file != null)
                {
                    file.FileName = value + ".kprx";

                    if (file.BuildItem != null)
                    {
                        this._originalPath = file.BuildItem.EvaluatedInclude;
                    }
                }
                else
                {
                    base.Name = value;
                }
            }
        }

        /// <summary>
        /// Gets the activities.
        /// </summary>
        /// <value>The activities.</value>
        public ActivityCollection Activities
        {
            get
            {
                if (this._activities == null)
                {
                    this._activities = new ActivityCollection(this);
                }
                return this._activities;
            }
        }

        /// <summary>
        /// Gets the execution layers.
        /// </summary>
        /// <value>The execution layers.</value>
        public ExecutionLayerCollection ExecutionLayers
        {
            get
            {
                if (_executionLayers == null)
                {
                    _executionLayers = new ExecutionLayerCollection(this);
                }

                return _executionLayers;
            }
        }

        /// <summary>
        /// Gets or sets the default language.
        /// </summary>
        /// <value>The default language.</value>
        public SupportedLanguages DefaultLanguage
        {
            get { return this._defaultLanguage; }
            set
            {
                // Once any extender project exists, the language can change only while loading,
                // because extender projects are generated for one language. With one extender
                // project outside a load, any assignment throws InvalidOperationException.
                if (_extenderProjects != null && _extenderProjects.Count > 0 && !IsLoading)
                {
                    throw new InvalidOperationException(Resources.ErrorCannotChangeLanguage);
                }

                base.OnNotifyPropertyChanged("DefaultLanguage", ref _defaultLanguage, value);
            }
        }

        /// <summary>
        /// Gets the escalations collection.
        /// </summary>
        /// <value>The escalation collection.</value>
        public EscalationCollection Escalations
        {
            get
            {
                if (_escalations == null)
                {
                    _escalations = new EscalationCollection(this);
                }
                return _escalations;
            }
        }

        /// <summary>
        /// Gets the data fields.
        /// </summary>
        /// <value>The data fields.</value>
        public DataFieldCollection DataFields
        {
            get
            {
                if (_dataFields == null)
                {
                    _dataFields = new DataFieldCollection(this);
                }
                return _dataFields;
            }
        }

        /// <summary>
        /// Gets or sets the business owner.
        /// </summary>
        /// <value>The business owner.</value>
        public string BusinessOwner
        {
            get { return _businessOwner; }
            set { base.OnNotifyPropertyChanged("BusinessOwner", ref _businessOwner, value); }
        }

        private Guid FinishRuleGuid
        {
            get { return _finishRuleGuid; }
            set { _finishRuleGuid = value; }
        }
        private Guid StartRuleGuid
        {
            get { return _startRuleGuid; }
            set { _startRuleGuid = value; }
        }
        private Guid ExceptionGuid
        {
            get { return _exceptionGuid; }
            set { _exceptionGuid = value; }
        }

        /// <summary>
        /// Gets or sets the default process exception rule.
        /// </summary>
        /// <value>The process exception rule.</value>
        public ExceptionRule Exception
        {
            // GetLayeredExecutableItem resolves ExceptionGuid against this process's layers. A hit
            // that differs from the cache replaces it; otherwise the cached rule, possibly null,
            // is returned.
            get
            {
                var rule = ExecutableItem.GetLayeredExecutableItem(this, ExceptionGuid) as ExceptionRule;

                if (rule != null && _exceptionRule != rule)
                {
                    _exceptionRule = rule;
                }

                return _exceptionRule;
            }
            set
            {
                // SetLayeredExecutableItem receives the new rule and the rule the getter returns
                // at that moment, and its returned guid lets later reads find the rule. The guid
                // is stored only after the end notification, so handlers that read Exception
                // during the change still resolve the old guid.
                OnNotifyBeginPropertyChanged("Exception", ref _exceptionRule, value, true);
                var guid = ExecutableItem.SetLayeredExecutableItem(this, value, Exception);
                OnNotifyEndPropertyChanged("Exception", ref _exceptionRule, value, true);
                ExceptionGuid = guid;
            }
        }

        /// <summary>
        /// Gets or sets the start rule.
        /// </summary>
        /// <value>The start rule.</value>
        public ProcessStartRule StartRule
        {
            get
            {
                // Same lookup and caching pattern as Exception, keyed by StartRuleGuid.
                var rule = ExecutableItem.GetLayeredExecutableItem(this, StartRuleGuid) as ProcessStartRule;

                if (rule != null && _startRule != rule)
                {
                    _startRule = rule;
                }

                return _startRule;
            }
            set
            {
                // Same ordering as the Exception setter: the guid is updated only after both
                // notifications have run.
                OnNotifyBeginPropertyChanged("StartRule", ref _startRule, value, true);
                var guid = ExecutableItem.SetLayeredExecutableItem(this, value, StartRule);
                OnNotifyEndPropertyChanged("StartRule", ref _startRule, value, true);
                StartRuleGuid = guid;
            }
        }

        /// <summary>
        /// Gets or sets the finish rule.
        /// </summary>
        /// <value>The finish rule.</value>
        public ProcessFinishRule FinishRule
        {
            get
            {
                // Same lookup and caching pattern as Exception, keyed by FinishRuleGuid.
                var rule = ExecutableItem.GetLayeredExecutableItem(this, FinishRuleGuid) as ProcessFinishRule;

                if (rule != null && _finishRule != rule)
                {
                    _finishRule = rule;
                }

                return _finishRule;
            }
            set
            {
                // Same ordering as the Exception setter: FinishRuleGuid changes only after both
                // notifications.
                OnNotifyBeginPropertyChanged("FinishRule", ref _finishRule, value, true);
                var guid = ExecutableItem.SetLayeredExecutableItem(this, value, FinishRule);
                OnNotifyEndPropertyChanged("FinishRule", ref _finishRule, value, true);
                FinishRuleGuid = guid;
            }
        }

        /// <summary>
        /// Gets or sets the expected duration.
        /// </summary>
        /// <value>The expected duration.</value>
        public int ExpectedDuration
        {
            get { return this._expectedDuration; }
            set { base.OnNotifyPropertyChanged("ExpectedDuration", ref _expectedDuration, value); }
        }

        /// <summary>
        /// Gets the lines collection.
        /// </summary>
        /// <value>The lines collection.</value>
        public LineCollection Lines
        {
            get
            {
                if (_lines == null)
                {
                    _lines = new LineCollection(this);
                }
                return _lines;
            }
        }

        /// <summary>
        /// Gets or sets the priority assigned for the process.
        /// </summary>
        /// <value>The priority.</value>
        public int Priority
        {
            get { return this._priority; }
            set { base.OnNotifyPropertyChanged("Priority", ref _priority, value); }
        }

        /// <summary>
        /// Removes the first case-insensitive occurrence of baseString, plus a trailing backslash,
        /// and everything before it. For example, "C:\Work\Sales" with "C:\Work\Sales\Orders\Sub"
        /// gives "Orders\Sub". A full path equal to the base without the slash, such as
        /// "C:\Work\Sales", has no match and is returned unchanged.
        /// </summary>
        private static string MakeRelative(string baseString, string fullString)
        {
            if (!baseString.EndsWith("\\"))
            {
                baseString += "\\";
            }

            int index = fullString.IndexOf(baseString, StringComparison.InvariantCultureIgnoreCase);

            if (index > -1)
            {
                return fullString.Substring(index + baseString.Length);
            }
            else
            {
                return fullString;
            }
        }

        /// <summary>
        /// Returns the process file name.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            // A name "Approve" gives "Approve.kprx". An empty name gives an empty string.
            get
            {
                if(!string.IsNullOrEmpty(this.Name))
                    return this.Name + ".kprx";

                return string.Empty;
            }
        }

        /// <summary>
        /// Called when the container changes for this object.
        /// </summary>
        protected override void OnContainerChanged()
        {
            // After the process moves to a new container, its name is re-synced from the project
            // file. The references and extender framework versions are then rechecked, because the
            // containing project, and with it the target framework, may have changed.
            base.OnContainerChanged();

            if (ProjectFile != null)
            {
                this.Name = this.ProjectFile.Name;
            }

            EnsureRequiredReferences();
            EnsureExtenderProjectsTargetFrameworkVersion();
        }

        /// <summary>
        /// Returns the folder path as it is reported on the server.
        /// </summary>
        /// <value>The server folder path.</value>
        public string ServerFolderPath
        {
            // Project name joined with the folder path relative to the project folder. A project
            // "Sales" at "C:\Work\Sales" with the process in "C:\Work\Sales\Orders" gives
            // "Sales\Orders". Without an enclosing folder it is "Sales", and without a project it
            // is empty.
            get
            {
                if (this.Project != null)
                {
                    if (Folder != null)
                    {
                        return Path.Combine(this.Project.Name, MakeRelative(this.Project.FolderPath, Folder.FolderPath));
                    }
                    else
                    {
                        return this.Project.Name;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the "Program Name \ Process name".
        /// </summary>
        /// <value>The full path.</value>
        public string FullName
        {
            // A program folder "Sales\Orders" and the name "Approve" give "Sales\Orders\Approve".
            // Without a program folder, only the name is returned.
            get
            {
                string folderName = this.ProcSetFolderName;

                if (!string.IsNullOrEmpty(folderName))
                {
                    return Path.Combine(folderName, Name);
                }
                else
                {
                    return this.Name;
                }
            }
        }

        /// <summary>
        /// Gets the folder where this process is stored.
        /// </summary>
        /// <value>The folder path.</value>
        public string FolderPath
        {
            get
            {
                if (ProjectFile != null)
                {
                    return this.ProjectFile.FolderPath;
                }
                else
                {
                    return _folderPath;
                }

            }
            private set
            {
                this._folderPath = value;
            }
        }

        /// <summary>
        /// Gets the name of the server Program Name should have use for this process.
        /// </summary>
        /// <value>The name of the server Program Name.</value>
        public string ProcSetFolderName
        {
            get
            {
                // The value is cached only once ServerFolderPath is non-empty. An empty result is
                // recomputed on every read, and assigning null or empty restores the computed
                // value.
                if (string.IsNullOrEmpty(this._procSetFolderName))
                {
                    this._procSetFolderName = this.ServerFolderPath;
                }

                return this._procSetFolderName;
            }
            set
            {
                this._procSetFolderName = value;
            }
        }

        /// <summary>
        /// Returns the project file this process is contained in.
        /// </summary>
        /// <value>The project file.</value>
        public IProjectFile ProjectFile
        {
            // Null whenever the direct container is not an IProjectFile, for example before the
            // process is attached to a project.
            get { return Container as IProjectFile; }
        }

        /// <summary>
        /// Unload all the extender projects and their dependency assemblies.
        /// </summary>
        public void UnloadExtenderProjects()
        {
            // Remove extender project dependencies
            if (ExtenderProjects != null)
            {
                // Unloads each extender project. IUnloadableFileContent.Unload routes here as
                // well.
                foreach (ExtenderProject project in ExtenderProjects)
                {
                    project.Unload();
                }
            }
        }

        void IUnloadableFileContent.Unload()
        {
            UnloadExtenderProjects();
        }

        /// <summary>
        /// Compiles the process to ensure that all code is valid and that no errors exist in any rules.
        /// </summary>
        /// <returns>Returns a <see cref="DeploymentResults"/> instance containing all the results of the compilation.</returns>
        public DeploymentResults Compile()
        {
            // Runs under a lock on this instance. It regenerates the full context code, calls
            // Save, which writes only when Modified, then saves and compiles each extender project
            // in turn, merging the results. The Project cast requires a containing Project
            // whenever extender projects exist.
            DeploymentResults results = new DeploymentResults();

            lock (this)
            {
                // update the source code
                UpdateCustomContextCode();

                // Save extender projects
                Save();

                // Create extender directories if they don't exist.
                if (!Directory.Exists(Path.GetTempPath()))
                {
                    Directory.CreateDirectory(Path.GetTempPath());
                }

                // Compile extender projects
                foreach (ExtenderProject extender in ExtenderProjects)
                {
                    // The host object and logger are attached only for the duration of each
                    // extender's build and are cleared afterwards.
                    extender.SetHostObject("WorkflowCompilation", "CompileWorkflowTask", new HostObj());
                    extender.SetOutputLogger(BuildLogger);
                    extender.Verbosity = ((Project)Project).Verbosity;
                    extender.Save();
                    results.Merge(extender.Compile());
                    extender.SetHostObject("WorkflowCompilation", "CompileWorkflowTask", null);
                    extender.SetOutputLogger(null);
                }

                return results;
            }
        }
        IProjectFile IProjectFileContent.ProjectFile
        {
            get { return this.ProjectFile; }
            // Assigning a value that is not a PersistableContainerObject sets Container to null.
            set { this.Container = value as PersistableContainerObject; }
        }

        void IProjectFileContent.ExcludedChanged(bool excluded)
        {
        }

        /// <summary>
        /// The sub-projects of the process are its extender projects, rooted at the process folder.
        /// </summary>
        ISubProjectCollection ISubProjectContainer.SubProjects
        {
            get { return this.ExtenderProjects; }
        }
        string ISubProjectContainer.Folder
        {
            get { return this.FolderPath; }
        }

        /// <summary>
        /// Returns a reference to the folder this object is contained in, or null if this container is not contained in a folder.
        /// </summary>
        /// <value></value>
        /// <returns>Type: <see cref="IProjectFolder"/> A <see cref="IProjectFolder"/> object this object is contained in, or null if is not contained in a folder.</returns>
        public IProjectFolder Folder
        {
            get
            {
                // Walks up the container chain to the nearest IProjectFolder. The result is null
                // when the chain has none.
                PersistableObject objectContainer = Container;

                while (objectContainer is IProjectFolder == false && objectContainer != null)
                    objectContainer = objectContainer.Container;

                return objectContainer as IProjectFolder;
            }
        }

        /// <summary>
        /// Gets the name of the full file as reported by the server.
        /// </summary>
        /// <value>The the full file name.</value>
        public string FullFileName
        {
            get
            {
                // Empty unless both the folder and the name are known. Otherwise it is, for
                // example, "C:\Work\Sales\Orders\Approve.kprx".
                if (string.IsNullOrEmpty(FolderPath) || string.IsNullOrEmpty(Name))
                {
                    return string.Empty;
                }
                return Path.Combine(FolderPath, FileName);
            }
        }

        /// <summary>
        /// Gets a reference to the project this process is contained in, or null if is is not contained in a project.
        /// </summary>
        /// <value>The project.</value>
        public IProject Project
        {
            get
            {
                // Walks up the container chain to the nearest IProject. While OnLoad runs, before
                // the chain is linked, it falls back to _projectOnLoad.
                PersistableObject objContainer = Container;

                while (objContainer is IProject == false && objContainer != null)
                {
                    objContainer = objContainer.Container;
                }

                IProject project = objContainer as IProject;

                if (project == null && _projectOnLoad != null)
                {
                    return _projectOnLoad;
                }
                else
                {
                    return project;
                }
            }
        }

        /// <summary>
        /// Gets or sets the technical owner.
        /// </summary>
        /// <value>The technical owner.</value>
        public string TechnicalOwner
        {
            get { return _technicalOwner; }
            set { base.OnNotifyPropertyChanged("TechnicalOwner", ref _technicalOwner, value); }
        }

        /// <summary>
        /// Gets the process working hours.
        /// </summary>
        /// <value>The working hours.</value>
        public WorkingHours WorkingHours
        {
            get
            {
                // Created through the private setter, so even first-time creation raises a
                // property change notification.
                if (_workingHours == null)
                {
                    WorkingHours = new WorkingHours();
                }
                return _workingHours;
            }
            private set { base.OnNotifyPropertyChanged("WorkingHours", ref _workingHours, value); }
        }

        /// <summary>
        /// Gets a collection of Xml Fields defined for this process.
        /// </summary>
        /// <value>The xml fields.</value>
        public XmlFieldCollection XmlFields
        {
            get
            {
                if (_xmlFields == null)
                {
                    _xmlFields = new XmlFieldCollection(this);
                }
                return _xmlFields;
            }
        }

        /// <summary>
        /// Gets the verbs.
        /// </summary>
        /// <value>The verbs.</value>
        public override global::SourceCode.Workflow.Authoring.Design.WorkflowDesignerVerbCollection Verbs
        {
            get
            {
                // The update-templates verb is always added. The rule verbs need an
                // IDocumentService. For each rule with an extender, a view-code verb is added when
                // the extender has code files and a licensing check allows code editing. Outside
                // the default layer, the rule also gets either a reset verb, when the current
                // layer already holds it, or an override verb.
                var verbs = base.Verbs;

                verbs.Add(new WorkflowDesignerVerb(Resources.UpdateDesignTemplatesMenuItem,
                    new EventHandler(UpdateDesignTemplates_Click)));

                if (this.GetService(typeof(IDocumentService)) != null)
                {
                    var defaultExecutionLayer = this.DefaultExecutionLayer == this.CurrentExecutionLayer;
                    var allowCodeEditing = K2LicenseProvider.IsFeatureEnabled("Allow Code Editing");

                    if (this.StartRule != null && this.StartRule.Extender != null)
                    {
                        if (this.StartRule.Extender.CodeFiles.Count > 0 && allowCodeEditing)
                        {
                            verbs.Add(new WorkflowDesignerVerb(Resources.ViewProcessStartRuleCodeDesignerVerb, new EventHandler(ShowStartRuleCode), WorkflowDesignerVerbGroups.ShowCodeGroup));
                        }

                        if (!defaultExecutionLayer)
                        {
                            if (this.CurrentExecutionLayer.ExecutableItems.Contains(this.StartRule))
                            {
                                verbs.Add(new WorkflowDesignerVerb(Resources.ResetProcessStartRuleDesignerVerb, new EventHandler(ResetStartRule)));
                            }
                            else
                            {
                                verbs.Add(new WorkflowDesignerVerb(Resources.OverrideProcessStartRuleDesignerVerb, new EventHandler(OverrideStartRule)));
                            }
                        }
                    }

                    if (this.FinishRule != null && this.FinishRule.Extender != null)
                    {
                        if (this.FinishRule.Extender.CodeFiles.Count > 0 && allowCodeEditing)
                        {
                            verbs.Add(new WorkflowDesignerVerb(Resources.ViewProcessFinishRuleCodeDesignerVerb, new EventHandler(ShowFinishRuleCode), WorkflowDesignerVerbGroups.ShowCodeGroup));
                        }

                        if (!defaultExecutionLayer)
                        {
                            if (this.CurrentExecutionLayer.ExecutableItems.Contains(this.FinishRule))
                            {
                                verbs.Add(new WorkflowDesignerVerb(Resources.ResetProcessFinishRuleDesignerVerb, new EventHandler(ResetFinishRule)));
                            }
                            else
                            {
                                verbs.Add(new WorkflowDesignerVerb(Resources.OverrideProcessFinishRuleDesignerVerb, new EventHandler(OverrideFinishRule)));
                            }
                        }
                    }

                    if (this.Exception != null && this.Exception.Extender != null)
                    {
                        if (this.Exception.Extender.CodeFiles.Count > 0 && allowCodeEditing)
                        {
                            verbs.Add(new WorkflowDesignerVerb(Resources.ViewExceptionCodeDesignerVerb, new EventHandler(ShowExceptionCode), WorkflowDesignerVerbGroups.ShowCodeGroup));
                        }

                        if (!defaultExecutionLayer)
                        {
                            if (this.CurrentExecutionLayer.ExecutableItems.Contains(this.Exception))
                            {
                                verbs.Add(new WorkflowDesignerVerb(Resources.ResetProcessExceptionRuleDesignerVerb, new EventHandler(ResetExceptionRule)));
                            }
                            else
                            {
                                verbs.Add(new WorkflowDesignerVerb(Resources.OverrideProcessExceptionRuleDesignerVerb, new EventHandler(OverrideExceptionRule)));
                            }
                        }
                    }
                }

                return verbs;
            }
        }

        private void UpdateDesignTemplates_Click(object sender, EventArgs e)
        {
            // Looks up a fixed property wizard in configuration and creates it from its assembly
            // and type name. Unwrap is needed because this Activator overload returns an
            // ObjectHandle. The wizard runs only if an IWizardService is available; otherwise
            // nothing happens.
            var element = ConfigurationManager.PropertyWizards["1BFA6D7E-31BA-4407-A5C2-7DD48C626D84"];

            var wizard = Activator.CreateInstance(element.Assembly, element.Type).Unwrap() as IPropertyWizard;
            var args = new WizardInitializeArgs(this, true);

            var minimalElement = new PropertyWizardElement();
            minimalElement.Text = "Upgrade Design Templates";
           
            wizard.Definition.RegisteredItem = minimalElement;
            
            var wizardService = (IWizardService)this.GetService(typeof(IWizardService));

            if (wizardService != null)
            {
                wizardService.RunWizard(IntPtr.Zero, wizard, args, this, true, "Update Design Templates");
            }
                        
        }

        /// <summary>
        /// Reset removes the rule from the current layer's executable items, and Override adds it
        /// there. Verbs offers exactly one of the pair, depending on whether the current layer
        /// already contains the rule.
        /// </summary>
        private void ResetExceptionRule(object sender, EventArgs e)
        {
            this.CurrentExecutionLayer.ExecutableItems.Remove(this.Exception);
        }

        private void OverrideExceptionRule(object sender, EventArgs e)
        {
            this.CurrentExecutionLayer.ExecutableItems.Add(this.Exception);
        }

        private void ResetFinishRule(object sender, EventArgs e)
        {
            this.CurrentExecutionLayer.ExecutableItems.Remove(this.FinishRule);
        }

        private void OverrideFinishRule(object sender, EventArgs e)
        {
            this.CurrentExecutionLayer.ExecutableItems.Add(this.FinishRule);
        }

        private void ResetStartRule(object sender, EventArgs e)
        {
            this.CurrentExecutionLayer.ExecutableItems.Remove(this.StartRule);
        }

        private void OverrideStartRule(object sender, EventArgs e)
        {
            this.CurrentExecutionLayer.ExecutableItems.Add(this.StartRule);
        }

        private void ShowStartRuleCode(object sender, EventArgs e)
        {
            // Opens the extender's code window only when the rule and its extender both exist. The
            // finish and exception handlers below follow the same pattern.
            if (this.StartRule != null && this.StartRule.Extender != null)
            {
                this.StartRule.Extender.OpenWindow();
            }
        }

        private void ShowFinishRuleCode(object sender, EventArgs e)
        {
            if (this.FinishRule != null && this.FinishRule.Extender != null)
            {
                this.FinishRule.Extender.OpenWindow();
            }
        }

        private void ShowExceptionCode(object sender, EventArgs e)
        {
            if (this.Exception != null && this.Exception.Extender != null)
            {
                this.Exception.Extender.OpenWindow();
            }
        }

        /// <summary>
        /// Saves the file as the specified filename.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void SaveAs(string fileName)
        {
            // An empty string is rejected with ArgumentNullException, just like null.
            if (fileName == null || fileName.Length == 0)
            {
                throw new ArgumentNullException("fileName");
            }

            IDocumentService service = this.GetService(typeof(IDocumentService)) as IDocumentService;

            // When the file is open in an editor window, the window saves its own content and this
            // object is not serialized. Otherwise the process's current FullFileName, not
            // fileName, is checked out if needed, and the file is overwritten as UTF-8.
            if (service != null && service.IsWindowOpen(fileName))
            {
                service.SaveWindow(fileName);
            }
            else
            {
                if (service != null && !service.IsDocumentEditable(FullFileName))
                {
                    service.CheckOutDocument(FullFileName);
                }

                using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8))
                {
                    this.Save(sw);
                }
            }

        }

        /// <summary>
        /// Saves the modified state of the current object.
        /// </summary>
        public void Save()
        {
            // Writes only when Modified, to the folder path combined with FileName.
            if (this.Modified)
            {
                this.SaveAs(Path.Combine(this.FolderPath, this.FileName));
            }
        }

        /// <summary>
        /// Delete the process from the file system.
        /// </summary>
        public void Delete()
        {
            // Deletes extender projects from last to first, which keeps the remaining indexes
            // valid if a Delete call removes its project from the collection.
            for (var i = ExtenderProjects.Count - 1; i >= 0; i--)
            {
                ExtenderProjects[i].Delete();
            }

            var extenderFolder = System.IO.Path.Combine(FolderPath, "ExtenderProjects");

            // The shared "ExtenderProjects" folder is removed only once it holds no files and no
            // subfolders.
            if (Directory.Exists(extenderFolder) &&
                Directory.GetFiles(extenderFolder).Length == 0 &&
                Directory.GetDirectories(extenderFolder).Length == 0)
            {
                Directory.Delete(extenderFolder);
            }
        }

        /// <summary>
        /// Gets the load errors.
        /// </summary>
        /// <value>The load errors.</value>
        public ObjectLoadException[] LoadErrors
        {
            get { return this._errors; }
        }

        private static Process Load(XmlReader reader, string fileName)
        {
            Process process = null;

            try
            {
                // Normal path: deserialize with CurrentDirectory set to the file's folder, which
                // OnLoad uses as the folder path. The name is then taken from the file name, every
                // extender project is saved, the loader's errors are kept, and the process is
                // marked unmodified.
                if (!reader.EOF)
                {
                    using (SerializationInfoProvider info = new SerializationInfoProvider())
                    {
                        info.CurrentDirectory = Path.GetDirectoryName(fileName);
                        process = (Process)info.Load(reader);
                        process.Name = Path.GetFileNameWithoutExtension(fileName);

                        // Save alll the extenders after the load.
                        foreach (ExtenderProject extender in process.ExtenderProjects)
                        {
                            extender.SaveAll();
                        }

                        process._errors = info.Errors;
                        process.SetModified(false);
                    }
                }
                else
                {
                    // If the file is an empty process definition, create a default process here.
                    process = new SourceCode.Workflow.Design.DefaultProcess();

                    var configElement = ConfigurationManager.Wizards[Resources.DefaultProcessWizardConfigurationName];
                    var wizard = (IWizard)configElement.CreateInstance();

                    process.WizardDefinition = wizard.Definition.Clone<WizardDefinition>();
                    process.Name = Path.GetFileNameWithoutExtension(fileName);
                    process.SaveAs(fileName);
                }
            }
            catch
            {
                throw;
            }

            return process;
        }

        /// <summary>
        /// Loads the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public static Process Load(string fileName)
        {
            Process process = null;

            try
            {
                // The XmlReader is disposed once the private overload returns.
                using (XmlReader reader = XmlReader.Create(fileName))
                {   
                    process = Load(reader, fileName);
                }

                return process;
            }
            catch
            {
                throw;
            }
            finally
            {
                process = null;
            }
        }

        /// <summary>
        /// Provides methodology for loading additional content for a specific object.
        /// </summary>
        /// <param name="content">A <see cref="ISerializationInfo"/> object to read additional content from.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Finds the enclosing project on the serializer's container stack before anything
            // else. Project, and therefore the target framework used by EnsureRequiredReferences,
            // then works during the load.
            PersistableObject container = content.CurrentContainer;

            while (container != null && (container is IProject == false))
            {
                container = container.Container;
            }

            this._projectOnLoad = container as IProject;

            if (string.IsNullOrEmpty(this._folderPath))
            {
                this._folderPath = content.CurrentDirectory;
            }

            base.OnLoad(content);

            if (content.HasProperty("ExtenderNamespace"))
            {
                this._extenderNamespace = content.GetPropertyAsString("ExtenderNamespace");
            }
            else
            {
                // Without a stored namespace, falls back to this.Guid as 32 hex digits, as the
                // constructor does.
                this._extenderNamespace = this.Guid.ToString("N");
            }

            if (content.HasProperty("OriginalPath"))
            {
                _originalPath = content.GetPropertyAsString("OriginalPath");
            }

            // Load the references

            if (content.HasProperty("References"))
            {
                content.GetListProperty("References", References);
            }

            // WORKAROUND
            // Version 3 of the schema doesn't save the Context Reference and Runtime Reference anymore but rather as the default execution layer.
            // Previously the runtime was saved in the ~Runtime.cs file because the reference got saved in the reference collection.
            // This workaround will ensure that we remove any previous reference to the context.
            if (content.Version == 1)
            {
                string contextRef = "Context-" + this.Guid.ToString("N");
                if (References.Contains(contextRef))
                {
                    References.Remove(References[contextRef]);
                }

                if (References.Contains("SourceCode.Workflow.Runtime"))
                {
                    References.Remove(References["SourceCode.Workflow.Runtime"]);
                }
            }

            // The standard references are re-added for the current target framework, and every
            // reference's build item is resolved.
            EnsureRequiredReferences();

            foreach (SourceCode.ProjectSystem.Reference reference in References)
            {
                reference.ResolveBuildItem();
            }

            // Before version 3, only the default layer is read, into the existing default layer
            // object. If it ends up with no items and the file lists ExecutionLayers, the layer
            // collection is cleared with checks disabled. A layer with the default name is then
            // ensured at index 0.
            if (content.Version < 3)
            {
                if (content.HasProperty("DefaultExecutionLayer"))
                {
                    content.GetPropertyAsPersistableObject("DefaultExecutionLayer", _defaultExecutionLayer);
                }

                if (_defaultExecutionLayer != null && _defaultExecutionLayer.ExecutableItems.Count == 0)
                {
                    if (content.HasProperty("ExecutionLayers"))
                    {
                        try
                        {
                            ExecutionLayers.DisableChecks = true;
                            ExecutionLayers.Clear();
                        }
                        finally
                        {
                            ExecutionLayers.DisableChecks = false;
                        }
                    }
                }

                if (!ExecutionLayers.Contains(Resources.DefaultExecutionLayerName))
                {
                    ExecutionLayers.Insert(0, DefaultExecutionLayer);
                }
            }
            else
            {
                // From version 3 on, the full layer list is loaded with checks disabled. Layers
                // that have no name and no items are then removed, walking backwards so indexes
                // stay valid.
                if (content.HasProperty("ExecutionLayers"))
                {
                    try
                    {
                        ExecutionLayers.DisableChecks = true;
                        content.GetListProperty("ExecutionLayers", ExecutionLayers);

                        for (int i = ExecutionLayers.Count - 1; i >= 0; i--)
                        {
                            if (string.IsNullOrEmpty(ExecutionLayers[i].Name) && ExecutionLayers[i].ExecutableItems.Count == 0)
                            {
                                ExecutionLayers.Remove(ExecutionLayers[i]);
                            }
                        }
                    }
                    finally
                    {
                        ExecutionLayers.DisableChecks = false;
                    }
                }


                if (!ExecutionLayers.Contains(Resources.DefaultExecutionLayerName))
                {
                    ExecutionLayers.Insert(0, DefaultExecutionLayer);
                }

                // Set the default execution layer as the one specified in the file, or default to the first one
                DefaultExecutionLayer = null;

                string layerName = Resources.DefaultExecutionLayerName;

                if (content.HasProperty("DefaultExecutionLayer"))
                {
                    layerName = content.GetPropertyAsString("DefaultExecutionLayer");

                    if (string.IsNullOrEmpty(layerName) || !this.ExecutionLayers.Contains(layerName))
                    {
                        layerName = Resources.DefaultExecutionLayerName;
                    }
                }

                if (!string.IsNullOrEmpty(layerName) && ExecutionLayers.Contains(layerName))
                {
                    this.DefaultExecutionLayer = ExecutionLayers[layerName];
                    this.CurrentExecutionLayer = this.DefaultExecutionLayer;
                }
            }

            // A stored current layer name overrides the current layer only when it names an
            // existing layer.
            if (content.HasProperty("CurrentExecutionLayer"))
            {
                string layerName = content.GetPropertyAsString("CurrentExecutionLayer");

                if (!string.IsNullOrEmpty(layerName) && ExecutionLayers.Contains(layerName))
                {
                    CurrentExecutionLayer = ExecutionLayers[layerName];
                }
            }

            ProjectFile projectFile = null;

            if (content.CurrentContainer is ProjectFile)
            {
                projectFile = content.CurrentContainer as ProjectFile;
            }
            else
            {
                // The loop runs from the end of the array to the start and keeps overwriting, so
                // the ProjectFile at the lowest array index wins.
                object[] objects = content.ContainerStack.ToArray();

                for (int i = objects.Length - 1; i >= 0; i--)
                {
                    if (objects[i] is ProjectFile)
                    {
                        projectFile = (ProjectFile)objects[i];
                    }
                }
            }

            if (projectFile != null && projectFile.BuildItem != null)
            {
                if (!content.HasProperty("Name"))
                {
                    this.Name = Path.GetFileNameWithoutExtension(projectFile.FileName);
                }

                // A case-insensitive mismatch means the process file was moved or renamed since
                // the last save. For example, "Old\Approve.kprx" saved and "New\Approve.kprx" now.
                // The new include is recorded and Refactor flags a save at the end of the load.
                if (string.Compare(_originalPath, projectFile.BuildItem.EvaluatedInclude, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    _originalPath = projectFile.BuildItem.EvaluatedInclude;
                    Refactor();
                }
            }

            // Every executable item in every layer gets its code files written into extender
            // projects, creating those projects where needed.
            foreach (ExecutionLayer layer in ExecutionLayers)
            {
                foreach (ExecutableItem item in layer.ExecutableItems)
                {
                    EnsureExecutableItem(item);
                }
            }

            // The start activity is loaded into the existing instance and put back at index 0,
            // because OnSave stores it separately from the "Activities" list.
            content.GetPropertyAsPersistableObject("StartActivity", StartActivity);

            if (content.HasProperty("Activities"))
            {
                content.GetListProperty("Activities", Activities);
            }

            Activities.Insert(0, StartActivity);

            if (content.HasProperty("Lines"))
            {
                content.GetListProperty("Lines", Lines);
            }

            if (content.HasProperty("BusinessOwner"))
            {
                BusinessOwner = content.GetPropertyAsString("BusinessOwner");
            }

            if (content.HasProperty("ExpectedDuration"))
            {
                ExpectedDuration = content.GetPropertyAsInteger("ExpectedDuration");
            }

            if (content.HasProperty("Priority"))
            {
                Priority = content.GetPropertyAsInteger("Priority");
            }

            if (content.HasProperty("TechnicalOwner"))
            {
                TechnicalOwner = content.GetPropertyAsString("TechnicalOwner");
            }

            if (content.HasProperty("Dependencies"))
            {
                content.GetListProperty("Dependencies", Dependencies);
            }

            if (content.HasProperty("CustomConfigurationSettings"))
            {
                content.GetListOfNonPublicPersitableObject("CustomConfigurationSettings", CustomConfigurationSettings, new SourceCode.Framework.CreateNonPublicInstance(PersistableObjectDictionary<K2Field>.GetInstanceHandler));
            }

            if (content.HasProperty("DataFields"))
            {
                content.GetListProperty("DataFields", DataFields);
            }

            if (content.HasProperty("XmlFields"))
            {
                content.GetListProperty("XmlFields", XmlFields);
            }

            if (content.HasProperty("Escalations"))
            {
                content.GetListProperty("Escalations", Escalations);
            }

            // Each rule is either stored inline, when it had no container at save time, or
            // referenced by guid. In the guid case, SetExecutableItemParent links the rule through
            // the container stack.
            if (content.HasProperty("Exception"))
            {
                Exception = (ExceptionRule)content.GetPropertyAsPersistableObject("Exception");
            }
            else if (content.HasProperty("ExceptionGuid"))
            {
                ExceptionGuid = content.GetPropertyAsGuid("ExceptionGuid");
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, ExceptionGuid);
            }

            if (content.HasProperty("StartRule"))
            {
                this.StartRule = (ProcessStartRule)content.GetPropertyAsPersistableObject("StartRule");
            }
            else if (content.HasProperty("StartRuleGuid"))
            {
                this.StartRuleGuid = content.GetPropertyAsGuid("StartRuleGuid");
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, StartRuleGuid);
            }

            if (content.HasProperty("FinishRule"))
            {
                this.FinishRule = (ProcessFinishRule)content.GetPropertyAsPersistableObject("FinishRule");
            }
            else if (content.HasProperty("FinishRuleGuid"))
            {
                this.FinishRuleGuid = content.GetPropertyAsGuid("FinishRuleGuid");
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, FinishRuleGuid);
            }

            if (content.HasProperty("WorkingHours"))
            {
                content.GetPropertyAsPersistableObject("WorkingHours", WorkingHours);
            }

            if (content.HasProperty("WizardDefinition"))
            {
                WizardDefinition = (WizardDefinition)content.GetPropertyAsPersistableObject("WizardDefinition");
            }

            // Views are always read. The current view is restored only when its stored name
            // matches a loaded view.
            content.GetListProperty("Views", this.Views);

            string viewName = content.GetPropertyAsString("CurrentView");

            if (!string.IsNullOrEmpty(viewName) && Views.Contains(viewName))
            {
                CurrentView = Views[viewName];
            }

            if (content.HasProperty("DefaultLanguage"))
            {
                // The setter's guard against changing the language with existing extender projects
                // does not apply while IsLoading is true.
                this.DefaultLanguage = (SupportedLanguages)content.GetPropertyAsEnum("DefaultLanguage", typeof(SupportedLanguages));
            }

            // Cleared before code generation, so that on an error-free load only a refactor leads
            // to Modify and Save. Save writes only a modified process.
            SetModified(false);

            // Context code is regenerated only when the load produced no errors.
            if (content.Errors.Length == 0)
            {
                UpdateCustomContextCode(GenerationOptions.Structure);

                if (this._refactorOccurred)
                {
                    Modify();
                    Save();
                    this._refactorOccurred = false;
                }
            }

            if (content.HasProperty("CategoryPath"))
            {
                CategoryPath = content.GetPropertyAsString("CategoryPath");
            }

            if (content.HasProperty("DeployToCategory"))
            {
                DeployToCategory = content.GetPropertyAsBoolean("DeployToCategory");
            }

            // After loading, Project relies only on the real container chain.
            this._projectOnLoad = null;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.ComponentModel.Component"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Owned collections are disposed only when disposing is true. In both cases every
            // field, the event handlers and the logger are cleared before the base disposes.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (this._activities != null)
                    {
                        this._activities.Dispose();
                    }

                    if (this._customConfigurationSettings != null)
                    {
                        this._customConfigurationSettings.Dispose();
                    }

                    if (this._dataFields != null)
                    {
                        this._dataFields.Dispose();
                    }

                    if (this._dependencies != null)
                    {
                        this._dependencies.Dispose();
                    }

                    if (this._escalations != null)
                    {
                        this._escalations.Dispose();
                    }

                    if (this._lines != null)
                    {
                        this._lines.Dispose();
                    }

                    if (this._xmlFields != null)
                    {
                        this._xmlFields.Dispose();
                    }

                    if (this._views != null)
                    {
                        this._views.Dispose();
                    }

                    if (this._references != null)
                    {
                        this._references.Dispose();
                    }

                    if (this._executionLayers != null)
                    {
                        this._executionLayers.Dispose();
                    }

                    if (this._extenderProjects != null)
                    {
                        this._extenderProjects.Dispose();
                    }

                    this._errors = null;
                }

                this._activities = null;
                this._customConfigurationSettings = null;
                this._errors = null;
                this._dataFields = null;
                this._escalations = null;
                this._lines = null;
                this._dependencies = null;
                this._xmlFields = null;
                this._views = null;
                this._references = null;
                this._executionLayers = null;
                this._extenderProjects = null;
                this._codeGenerator = null;
                this._currentExecutionLayer = null;
                this._startActivity = null;
                this.BuildLogger = null;
                this._businessOwner = null;
                this._currentView = null;
                this._defaultExecutionLayer = null;
                this._exceptionRule = null;
                this._finishRule = null;
                this._folderPath = null;
                this._startRule = null;
                this._workingHours = null;
                this._wizardDefinition = null;
                this._technicalOwner = null;

                this.CurrentExecutionLayerChanged = null;
                this.CurrentViewChanged = null;
                this.RepairError = null;

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Creates an instance of a nonpublic <see cref="PersistableObject"/>.
        /// </summary>
        /// <param name="name">Name of the property being de-serialized.</param>
        /// <returns>An instance of a nonpublic <see cref="PersistableObject"/>.</returns>
        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            // Maps the element names found while deserializing to the nonpublic types they create.
            // Unknown names go to the base class.
            switch (name)
            {
                case "AssemblyReference":
                    return new AssemblyReference();
                case "COMReference":
                    return new COMReference();
                case "ProjectReference":
                    return new ProjectReference();
                case "StartActivity":
                    return new StartActivity();
                case "ExecutionLayer":
                    return new ExecutionLayer();
                case "WorkingHours":
                    return new WorkingHours();
                case "ProcessDependency":
                    return new ProcessDependency();
                case "ExtenderProject":
                    return new ExtenderProject();
                default:
                    return base.CreateNonPublicInstance(name);
            }
        }

        /// <summary>
        /// Returns a list of inner components instanced components if any.
        /// </summary>
        /// <value></value>
        /// <returns>Type: <see cref="System.ComponentModel.ComponentCollection"/> A <see cref="ComponentCollection"/> of sited components if any, otherwise an empty collection.</returns>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override ComponentCollection SitedChildren
        {
            get
            {
                // Views first, then activities, then lines. ToArray throws InvalidCastException if
                // an element is not an IComponent.
                ArrayList list = new ArrayList();
                list.AddRange(this.Views);
                list.AddRange(this.Activities);
                list.AddRange(this.Lines);
                return new ComponentCollection((IComponent[])list.ToArray(typeof(IComponent)));
            }
        }

        /// <summary>
        /// Provides methodology for saving additional content for a specific object.
        /// </summary>
        /// <param name="content">A <see cref="ISerializationInfo"/> object to add additional content to.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            // Most properties are written only when they differ from the default that OnLoad
            // assumes: empty owners, a duration of 0, a priority of 1, and empty collections.
            // ExtenderNamespace and DeployToCategory are always written.
            base.OnSave(content);

            if (!string.IsNullOrEmpty(BusinessOwner))
            {
                content.SetProperty("BusinessOwner", BusinessOwner);
            }

            content.SetProperty("ExtenderNamespace", _extenderNamespace);

            if (!string.IsNullOrEmpty(_originalPath))
            {
                content.SetProperty("OriginalPath", _originalPath);
            }

            if (this.ExpectedDuration != 0)
            {
                content.SetProperty("ExpectedDuration", this.ExpectedDuration.ToString());
            }

            if (this.Priority != 1)
            {
                content.SetProperty("Priority", this.Priority.ToString());
            }

            if (!string.IsNullOrEmpty(this.TechnicalOwner))
            {
                content.SetProperty("TechnicalOwner", this.TechnicalOwner);
            }

            if (_customConfigurationSettings != null && _customConfigurationSettings.Count > 0)
            {
                content.SetListProperty("CustomConfigurationSettings", CustomConfigurationSettings);
            }

            if (_dependencies != null && _dependencies.Count > 0)
            {
                content.SetListProperty("Dependencies", Dependencies);
            }


            if (_references != null && _references.Count > 0)
            {
                content.SetListProperty("References", References);
            }

            // A rule with no container is written inline. Otherwise only its non-empty guid is
            // written, which matches the two forms OnLoad accepts.
            if (this.Exception != null && this.Exception.Container == null)
            {
                content.SetProperty("Exception", this.Exception);
            }
            else
            {
                if (!ExceptionGuid.Equals(Guid.Empty))
                {
                    content.SetProperty("ExceptionGuid", ExceptionGuid.ToString());
                }
            }

            if (this.StartRule != null && this.StartRule.Container == null)
            {
                content.SetProperty("StartRule", this.StartRule);
            }
            else
            {
                if (!StartRuleGuid.Equals(Guid.Empty))
                {
                    content.SetProperty("StartRuleGuid", StartRuleGuid.ToString());
                }
            }

            if (this.FinishRule != null && this.FinishRule.Container == null)
            {
                content.SetProperty("FinishRule", this.FinishRule);
            }
            else
            {
                if (!FinishRuleGuid.Equals(Guid.Empty))
                {
                    content.SetProperty("FinishRuleGuid", FinishRuleGuid.ToString());
                }
            }

            // Reads the field, so untouched working hours are not created. They are written only
            // when they do not use the parent settings.
            if (this._workingHours != null && !this._workingHours.UseParentSettings)
            {
                content.SetProperty("WorkingHours", WorkingHours);
            }

            if (this._escalations != null && this._escalations.Count > 0)
            {
                content.SetListProperty("Escalations", Escalations);
            }

            // Both layer names and the whole layer list are always written, so
            // DefaultExecutionLayer and CurrentExecutionLayer must be non-null when saving.
            content.SetProperty("DefaultExecutionLayer", DefaultExecutionLayer.Name);
            content.SetListProperty("ExecutionLayers", ExecutionLayers);
            content.SetProperty("CurrentExecutionLayer", CurrentExecutionLayer.Name);

            if (_lines != null && _lines.Count > 0)
            {
                content.SetListProperty("Lines", Lines);
            }

            if (_activities != null && _activities.Count > 0)
            {
                // Save the activities without the start activity in one list.
                ArrayList newActivities = new ArrayList(_activities);
                newActivities.Remove(this.StartActivity);
                content.SetListProperty("Activities", newActivities);
                newActivities.Clear();
                newActivities = null;

                // Save the start activity separately.
                content.SetProperty("StartActivity", this.StartActivity);
            }

            if (_dataFields != null && _dataFields.Count > 0)
            {
                content.SetListProperty("DataFields", DataFields);
            }

            if (_xmlFields != null && _xmlFields.Count > 0)
            {
                content.SetListProperty("XmlFields", XmlFields);
            }

            // The CurrentView getter already falls back to the first view. An empty string is
            // written when there are no views.
            if (this.CurrentView != null)
            {
                content.SetProperty("CurrentView", this.CurrentView.Name);
            }
            else if (this.Views.Count > 0)
            {
                content.SetProperty("CurrentView", Views[0].Name);
            }
            else
            {
                content.SetProperty("CurrentView", string.Empty);
            }

            content.SetListProperty("Views", Views);

            // Unknown is the default and is not persisted.
            if (_defaultLanguage != SupportedLanguages.Unknown)
            {
                content.SetProperty("DefaultLanguage", this.DefaultLanguage);
            }

            if (this._wizardDefinition != null)
            {
                content.SetProperty("WizardDefinition", this.WizardDefinition);
            }

            if (!string.IsNullOrEmpty(this.CategoryPath))
            {
                content.SetProperty("CategoryPath", this.CategoryPath);
            }

            content.SetProperty("DeployToCategory", this.DeployToCategory);

            SetModified(false);
        }
        /// <summary>
        /// Creates a deep copy of this process, including its extender projects, execution layers, rules and collections.
        /// </summary>
        /// <typeparam name="T">The type of the returned copy.</typeparam>
        /// <returns>The cloned process.</returns>
        public override T Clone<T>()
        {
            // Copies scalar fields and gives the clone a fresh extender namespace, so its
            // generated extender code does not share the original's namespace.
            Process process = base.Clone<Process>();
            process.BusinessOwner = this.BusinessOwner;
            process.ExpectedDuration = this.ExpectedDuration;
            process.Priority = this.Priority;
            process.TechnicalOwner = this.TechnicalOwner;
            process._extenderNamespace = Guid.NewGuid().ToString("N");
            process._originalPath = this._originalPath;
            process._deployToCategory = this._deployToCategory;
            process._categoryPath = this._categoryPath;

            if (this._extenderProjects != null)
            {
                process.ExtenderProjects.Clear();

                foreach (ExtenderProject loopExtenderProject in this.ExtenderProjects)
                {
                    ExtenderProject clonedExtenderProj = loopExtenderProject.Clone<ExtenderProject>();

                    // Occurrences of this process's 32-digit guid in the project name are replaced
                    // with the clone's namespace. The root namespace becomes "ExtenderProject_"
                    // plus that namespace, and ProjectGuid becomes the clone's guid in braced "B"
                    // format.
                    clonedExtenderProj.Name = loopExtenderProject.GetMSBuildProperty("Name").Replace(this.Guid.ToString("N"), process.ExtenderNamespace);
                    clonedExtenderProj.SetMSBuildProperty("RootNamespace", "ExtenderProject_" + process.ExtenderNamespace);
                    clonedExtenderProj.SetMSBuildProperty("ProjectGuid", clonedExtenderProj.Guid.ToString("B"));

                    process.ExtenderProjects.Add(clonedExtenderProj);

                    var projFile = clonedExtenderProj.FullFileName;

                    // When the project file exists on disk, the clone is saved, unloaded and
                    // reloaded from it.
                    if (File.Exists(projFile))
                    {
                        clonedExtenderProj.Save();
                        clonedExtenderProj.Unload();
                        clonedExtenderProj.Load(projFile);
                    }
                }
            }

            if (this._executionLayers != null && this._executionLayers.Count > 0)
            {
                // Layers are cloned with checks disabled. The default and current layers are then
                // looked up by name in the clone, and the clone's default layer gets no base
                // layer.
                process.ExecutionLayers.DisableChecks = true;
                process.ExecutionLayers.Clear();

                foreach (ExecutionLayer layer in this.ExecutionLayers)
                {
                    process.ExecutionLayers.Add(layer.Clone<ExecutionLayer>());
                }
            }

            if (this._defaultExecutionLayer != null)
            {
                process._defaultExecutionLayer = process.ExecutionLayers[this.DefaultExecutionLayer.Name];
            }

            process.DefaultExecutionLayer.BaseLayer = null;

            if (this._currentExecutionLayer != null)
            {
                process.CurrentExecutionLayer = process.ExecutionLayers[this.CurrentExecutionLayer.Name];
            }

            process.ExecutionLayers.DisableChecks = false;

            // Rules are assigned through the property setters, so the clone records its own guids
            // for them.
            if (this.Exception != null)
            {
                process.Exception = EnsureClonedInstance<ExceptionRule>(this.Exception);
            }

            if (this.StartRule != null)
            {
                process.StartRule = EnsureClonedInstance<ProcessStartRule>(this.StartRule);
            }

            if (this.FinishRule != null)
            {
                process.FinishRule = EnsureClonedInstance<ProcessFinishRule>(this.FinishRule);
            }

            if (this._escalations != null)
            {
                process.Escalations.Clear();

                foreach (Escalation escalation in this.Escalations)
                {
                    process.Escalations.Add(escalation.Clone<Escalation>());
                }
            }

            if (this._workingHours != null)
            {
                process.WorkingHours = this.WorkingHours.Clone<WorkingHours>();
            }

            if (this._customConfigurationSettings != null)
            {
                process.CustomConfigurationSettings.Clear();

                foreach (PersistableObjectDictionaryEntry customEntry in CustomConfigurationSettings)
                {
                    process.CustomConfigurationSettings.Add(customEntry.Key, customEntry.Value.Clone<K2Field>());
                }
            }

            if (this._dependencies != null)
            {
                process.Dependencies.Clear();

                foreach (ProcessDependency dependency in this.Dependencies)
                {
                    process.Dependencies.Add(dependency.Clone<ProcessDependency>());
                }
            }

            if (this._activities != null && this._activities.Count > 0)
            {
                // Activities are cloned with checks disabled, including the start activity. The
                // clone's start activity reference is then found by name.
                process._activities.DisableChecks = true;
                process._activities.Clear();

                foreach (Activity activity in this.Activities)
                {
                    process.Activities.Add(activity.Clone<Activity>());
                }

                process._activities.DisableChecks = false;
                process._startActivity = (StartActivity)process.Activities[this.StartActivity.Name];
            }

            if (this._lines != null)
            {
                process.Lines.Clear();

                foreach (Line line in this.Lines)
                {
                    process.Lines.Add(line.Clone<Line>());
                }
            }

            if (this._dataFields != null)
            {
                process.DataFields.Clear();

                foreach (DataField dataField in this.DataFields)
                {
                    process.DataFields.Add(dataField.Clone<DataField>());
                }
            }

            if (this._xmlFields != null)
            {
                process.XmlFields.Clear();

                foreach (XmlField xmlField in this.XmlFields)
                {
                    process.XmlFields.Add(xmlField.Clone<XmlField>());
                }
            }

            if (this._views != null)
            {
                process.Views.Clear();
                foreach (SourceCode.Framework.View view in Views)
                {
                    process.Views.Add(view.Clone<WorkflowView>());
                }
            }

            // The clone's current view is matched by name among the cloned views.
            if (this._currentView != null)
            {
                process.CurrentView = process.Views[this.CurrentView.Name];
            }

            if (this._wizardDefinition != null)
            {
                process.WizardDefinition = this.WizardDefinition.Clone<WizardDefinition>();
            }

            // If T is not compatible with Process, the "as" cast yields null.
            return process as T;
        }

        private CustomConfigurationSettings _customConfigurationSettings;

        /// <summary>
        /// Gets the custom configuration settings.
        /// </summary>
        /// <value>The custom configuration settings.</value>
        public CustomConfigurationSettings CustomConfigurationSettings
        {
            get
            {
                if (_customConfigurationSettings == null)
                    _customConfigurationSettings = new CustomConfigurationSettings(this);

                return _customConfigurationSettings;
            }
        }

        /// <summary>
        /// Called when an item is being removed from any collection in this instance or any of its components.
        /// </summary>
        /// <param name="e">Informs the object of an item being removed.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="e"/> is null.</exception>
        protected override void OnAnyItemRemoving(ItemChangeEventArgs e)
        {
            // Ignored while loading. When a container of executable items is removed, each item is
            // taken out of every layer and disposed. The loop works on a copy so these changes
            // cannot disturb the enumeration.
            base.OnAnyItemRemoving(e);

            if (IsLoading)
            {
                return;
            }

            if (e.Item is IExecutableItemContainer)
            {
                var removedExecutableItems = new ArrayList(((IExecutableItemContainer)e.Item).ExecutableItems);

                foreach (ExecutableItem removedItem in removedExecutableItems)
                {
                    this.RemoveExecutableItemFromLayers(removedItem);

                    if (removedItem != null)
                    {
                        removedItem.Dispose();
                    }
                }
            }

            if (e.Item is ExecutableItem)
            {
                var executableItem = e.Item as ExecutableItem;

                // Uses GetExtenderProject without creation, so code files are removed only from an
                // extender project that already exists.
                if (executableItem.Extender != null && GetExtenderProject(executableItem.Extender, false) != null)
                {
                    foreach (CodeFile codeFile in executableItem.Extender.CodeFiles)
                    {
                        RemoveCodeFile(codeFile);
                    }
                }
            }
            else if (e.Item is CodeFile)
            {
                this.RemoveCodeFile(e.Item as CodeFile);
            }
            else if (e.Item is SourceCode.ProjectSystem.Reference)
            {
                SourceCode.ProjectSystem.Reference item = e.Item as SourceCode.ProjectSystem.Reference;

                // Only references owned by the process are mirrored out to the extender projects.
                if (item.Parent == this)
                {
                    RemoveReference(item);
                }
            }
        }

        private void RemoveCodeFile(CodeFile codeFile)
        {
            // Looks up the extender container without creating it, removes the file by name, then
            // prunes the folders and projects that become empty.
            var container = GetExtenderFilesContainer(codeFile.Extender, false);

            if (container != null && container.Files.Contains(codeFile.FileName))
            {
                container.Files.Remove(container.Files[codeFile.FileName]);
            }

            RemoveExtenderFolder(container as IProjectFoldersContainer);
        }

        private void RemoveExtenderFolder(IProjectFoldersContainer container)
        {
            if (container == null)
                return;

            IProjectFoldersContainer parent = null;

            // A folder with no files is removed from its parent folder, or from its project when
            // it is top-level. The method then recurses on that parent. An extender project with
            // no files and no folders is removed from ExtenderProjects, which ends the recursion.
            if (container is IProjectFolder)
            {
                var folder = container as IProjectFolder;

                if (folder.ParentFolder != null)
                {
                    parent = folder.ParentFolder;
                }
                else if (folder.Project != null)
                {
                    parent = folder.Project;
                }

                if (folder.Files.Count == 0)
                    parent.Folders.Remove(folder);

            }
            else if (container is ExtenderProject)
            {
                var extenderProject = container as ExtenderProject;

                if (extenderProject.Files.Count == 0 && extenderProject.Folders.Count == 0)
                {
                    ExtenderProjects.Remove(extenderProject);
                }
            }

            if (parent != null)
            {
                RemoveExtenderFolder(parent);
            }
        }

        /// <summary>
        /// Called after a property of an item within this instance or any of its components changes.
        /// </summary>
        /// <param name="e">Informs the object that an item's property has changed.</param>
        /// <exception cref="InvalidOperationException">A property in <paramref name="e"/> is trying to change although the item being changed is not in <see cref="Container"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="e"/> is null.</exception>
        protected override void OnAnyItemPropertyChanged(SourceCode.Framework.PropertyChangedEventArgs e)
        {
            // Ignored while loading. When a container swaps one executable item for another, the
            // old item leaves every layer and the new one joins the default layer.
            base.OnAnyItemPropertyChanged(e);

            if (IsLoading)
                return;

            if (e.Item is IExecutableItemContainer)
            {
                if (e.OldValue is ExecutableItem)
                {
                    foreach (ExecutionLayer layer in ExecutionLayers)
                    {
                        RemoveExecutableItemFromLayers((ExecutableItem)e.OldValue);
                    }
                }

                if (e.NewValue is ExecutableItem)
                {
                    AddExecutableItemToLayer((ExecutableItem)e.NewValue);
                }
            }
            else if (e.Item is SourceCode.ProjectSystem.Reference)
            {
                SourceCode.ProjectSystem.Reference item = e.Item as SourceCode.ProjectSystem.Reference;

                // A CopyLocal change on a process reference is copied to every extender project
                // reference with the same name, compared case-insensitively.
                if (item.Parent == this && e.PropertyName == "CopyLocal")
                {
                    foreach (ExtenderProject project in ExtenderProjects)
                    {
                        foreach (SourceCode.ProjectSystem.Reference reference in project.References)
                        {
                            if (string.Compare(reference.Name, item.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                reference.CopyLocal = item.CopyLocal;
                            }
                        }
                    }
                }
            }
        }

        private void RemoveExecutableItemFromLayers(ExecutableItem item)
        {
            if (item != null)
            {
                // Walks the layers backwards and removes the item from each layer that holds it.
                // Null is ignored.
                for (int i = ExecutionLayers.Count - 1; i >= 0; i--)
                {
                    if (ExecutionLayers[i].ExecutableItems.Contains(item))
                    {
                        ExecutionLayers[i].ExecutableItems.Remove(item);
                    }
                }
            }
        }

        private void AddExecutableItemToLayer(ExecutableItem item)
        {
            // New executable items are registered only in the default layer, at most once.
            if (!DefaultExecutionLayer.ExecutableItems.Contains(item))
            {
                DefaultExecutionLayer.ExecutableItems.Add(item);
            }
        }

        /// <summary>
        /// Called when a new item is being added to any collection in this instance or in any of its components.
        /// </summary>
        /// <param name="e">Informs the object of an item being added.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="e"/> is null.</exception>
        protected override void OnAnyItemAdding(ItemChangeEventArgs e)
        {
            // Ignored while loading. A container's executable items are registered in the default
            // layer before the container finishes being added.
            base.OnAnyItemAdding(e);

            if (IsLoading)
            {
                return;
            }

            if (e.Item is IExecutableItemContainer && !IsLoading)
            {
                ArrayList addedExecutableItems = new ArrayList(((IExecutableItemContainer)e.Item).ExecutableItems);

                foreach (ExecutableItem addedItem in addedExecutableItems)
                {
                    AddExecutableItemToLayer(addedItem);
                }

                addedExecutableItems.Clear();
                addedExecutableItems = null;
            }

            if (e.Item is IWizardConfigurable)
            {
                IWizardConfigurable configurable = e.Item as IWizardConfigurable;

                if (configurable.WizardDefinition != null)
                {
                    // Assigning the definition to itself runs the item's WizardDefinition setter
                    // again for the newly added item.
                    configurable.WizardDefinition = configurable.WizardDefinition;
                }
            }
        }

        /// <summary>
        /// Gets the Extender Projects Collection.
        /// </summary>
        /// <value>The extender projects.</value>
        public ExtenderProjectCollection ExtenderProjects
        {
            get
            {
                if (_extenderProjects == null)
                {
                    _extenderProjects = new ExtenderProjectCollection(this);
                }

                return this._extenderProjects;
            }
        }

        private ExtenderProject GetExtenderProject(Extender extender, bool create)
        {
            // Extenders that do not need compilation never get a project, and callers receive
            // null.
            if (!extender.RequireCompilation)
                return null;

            EnsureExtenderProjectsTargetFrameworkVersion();

            ExtenderProject extenderProject = null;
            // Projects are looked up by the extender's project name without its file extension.
            string extenderProjectName = Path.GetFileNameWithoutExtension(extender.ExtenderProjectName);

            if (ExtenderProjects.Contains(extenderProjectName))
            {
                extenderProject = ExtenderProjects[extenderProjectName];
            }
            else if (create)
            {
                // New projects are written under the system temp path, in
                // ExtenderProjects\<project name>, after checking out the file and clearing any
                // read-only attribute.
                string extenderFolder = Path.Combine(Path.Combine(Path.GetTempPath(), "ExtenderProjects"), extenderProjectName);
                string extenderProjectFile = Path.Combine(extenderFolder, extender.ExtenderProjectName);
                string template = extender.ExtenderProjectTemplate;

                if (!Directory.Exists(extenderFolder))
                {
                    Directory.CreateDirectory(extenderFolder);
                }

                StringBuilder extenderProjectContent = new StringBuilder(extender.ExtenderProjectContent);

                var service = GetService(typeof(IDocumentService)) as IDocumentService;

                if (service != null)
                {
                    if (!service.IsDocumentEditable(extenderProjectFile))
                    {
                        service.CheckOutDocument(extenderProjectFile);
                    }
                }

                if (File.Exists(extenderProjectFile) && (File.GetAttributes(extenderProjectFile) & FileAttributes.ReadOnly)
                   == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(extenderProjectFile, FileAttributes.Normal);
                }

                using (StreamWriter sw = new StreamWriter(extenderProjectFile, false, Encoding.UTF8))
                {
                    Guid guid = Guid.NewGuid();

                    // Template tokens: the root namespace and name become the project name. The
                    // two guid tokens take one new guid in braced "B" form and in 32-digit "N"
                    // form. The framework token takes the version without a "v", such as "4.5".
                    extenderProjectContent = extenderProjectContent.Replace("$rootnamespace$", extenderProjectName);
                    extenderProjectContent = extenderProjectContent.Replace("$guid1$", guid.ToString("B"));
                    extenderProjectContent = extenderProjectContent.Replace("$guidN1$", guid.ToString("N"));
                    extenderProjectContent = extenderProjectContent.Replace("$name$", extenderProjectName);
                    extenderProjectContent = extenderProjectContent.Replace("$targetframeworkversion$", this.GetProjectTargetFrameworkVersion().ToString());

                    sw.Write(extenderProjectContent.ToString());
                    sw.Flush();
                    sw.Close();
                }

                extenderProject = new ExtenderProject();
                extenderProject.Name = extenderProjectName;
                extenderProject.ProjectTemplateData = template;
                extenderProject.ProjectContent = extenderProjectContent.ToString();
                extenderProject.Load(extenderProjectFile, true);

                // The new project receives a clone of each process reference it does not already
                // contain.
                foreach (SourceCode.ProjectSystem.Reference reference in References)
                {
                    SourceCode.ProjectSystem.Reference cloneReference = reference.Clone<SourceCode.ProjectSystem.Reference>();

                    if (!extenderProject.References.Contains(cloneReference))
                    {
                        extenderProject.References.Add(cloneReference);
                    }
                }

                // The template must define a Language property. CreateProvider uses it to pick the
                // context file's extension, and throws for a language it does not recognise.
                string language = extenderProject.GetMSBuildProperty("Language");

                if (string.IsNullOrEmpty(language))
                {
                    throw new Exception(string.Format(Resources.ErrorLanguageCannotBeRetrievedFromExtenderProject, extenderProject.FileName));
                }

                using (CodeDomProvider provider = CodeDomProvider.CreateProvider(language))
                {
                    // create the Context file.
                    var projectFile = string.Format(Process.ContextFileName, provider.FileExtension);

                    if (!extenderProject.Files.Contains(projectFile))
                    {
                        var contextPath = extenderProject.CreateNewFile() as ProjectFile;
                        contextPath.FileName = projectFile;
                        contextPath.Type = FileTypes.DependentUpon;
                        extenderProject.Files.Add(contextPath);
                    }
                }

                // Adding the project to the collection runs OnAnyItemAdded, which copies any
                // missing process references into it before it is saved.
                ExtenderProjects.Add(extenderProject);
                extenderProject.Save();
            }

            return extenderProject;
        }

        private void EnsureExecutableItem(ExecutableItem executableItem)
        {
            // Only extenders that need compilation are handled. Code files are prepared first if
            // the extender has none yet.
            if (executableItem.Extender != null && executableItem.Extender.RequireCompilation)
            {
                Extender extender = executableItem.Extender;

                if (extender.CodeFiles.Count == 0)
                {
                    ((IExtenderConfigProvider)executableItem).PrepareCodeFiles();
                }

                if (extender.CodeFiles.Count != 0)
                {
                    ExtenderProject extenderProject = GetExtenderProject(executableItem.Extender, true);

                    if (extenderProject != null)
                    {
                        // Each assembly the item requires is added to the process references when
                        // no reference of that name exists yet.
                        foreach (string dependency in ((IRequireReferences)executableItem).References)
                        {
                            SourceCode.ProjectSystem.Reference reference = new AssemblyReference(dependency);
                            reference.ResolveBuildItem();

                            if (!References.Contains(reference.Name))
                            {
                                References.Add(reference);
                            }
                        }

                        foreach (CodeFile codeFile in extender.CodeFiles)
                        {
                            var codeFileData = codeFile.Content;
                            ProjectFile file = null;

                            if (extenderProject.Files.Contains(codeFile.FileName))
                            {
                                file = extenderProject.Files[codeFile.FileName];
                            }
                            else
                            {
                                file = new ProjectFile(codeFile.FileName);
                                extenderProject.Files.Add(file);
                            }

                            // A non-primary file depends on the primary file only if the primary's
                            // ProjectFile is already set. The primary must therefore come earlier
                            // in CodeFiles or have been linked by an earlier call.
                            if (!codeFile.Primary)
                            {
                                var primaryCodeFile = codeFile.Extender.PrimaryCodeFile;

                                if (primaryCodeFile != null && primaryCodeFile.ProjectFile != null)
                                {
                                    file.DependsOn = primaryCodeFile.ProjectFile as ProjectFile;
                                }
                            }

                            // The code file is linked to its project file, and the content is
                            // written to disk and the file closed.
                            codeFile.ProjectFile = file;
                            file.Content = codeFileData;
                            file.Save();
                            file.Close();
                        }
                    }
                }
            }
        }

        private void AddExecutableItem(ExecutableItem executableItem)
        {
            // Differs from EnsureExecutableItem: it does not test RequireCompilation or resolve
            // the new references. It writes content through the existing project file when one is
            // present and only creates a project file for new entries.
            if (executableItem.Extender != null)
            {
                if (executableItem.Extender.CodeFiles.Count == 0)
                {
                    ((IExtenderConfigProvider)executableItem).PrepareCodeFiles();
                }

                if (executableItem.Extender.CodeFiles.Count != 0)
                {
                    ExtenderProject extenderProject = GetExtenderProject(executableItem.Extender, true);

                    foreach (string dependency in ((IRequireReferences)executableItem).References)
                    {
                        SourceCode.ProjectSystem.Reference reference = new AssemblyReference(dependency);

                        if (!References.Contains(reference.Name))
                        {
                            References.Add(reference);
                        }
                    }

                    foreach (CodeFile codeFile in executableItem.Extender.CodeFiles)
                    {
                        var codeFileData = codeFile.Content;

                        if (extenderProject.Files.Contains(codeFile.FileName))
                        {
                            codeFile.ProjectFile = extenderProject.Files[codeFile.FileName];

                            codeFile.ProjectFile.Content = codeFileData;
                            codeFile.ProjectFile.Save();
                            codeFile.ProjectFile.Close();
                        }
                        else
                        {
                            ProjectFile projectFile = new ProjectFile(codeFile.FileName);

                            if (!codeFile.Primary)
                            {
                                CodeFile primaryCodeFile = codeFile.Extender.PrimaryCodeFile;

                                if (primaryCodeFile != null && primaryCodeFile.ProjectFile != null)
                                {
                                    projectFile.DependsOn = primaryCodeFile.ProjectFile as ProjectFile;
                                }
                            }

                            projectFile.Content = codeFileData;
                            extenderProject.Files.Add(projectFile);
                            projectFile.Save();
                            codeFile.ProjectFile = projectFile;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Called when a new item is added to any collection in this instance or in any of its components.
        /// </summary>
        /// <param name="e">Informs the object of an item being added.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="e"/> is null.</exception>
        protected override void OnAnyItemAdded(ItemChangeEventArgs e)
        {
            // Ignored while loading. Newly added items are routed to the matching handler:
            // executable items get their code written, orphaned executable items of a container
            // are attached, and code files, references and extender projects are synced.
            base.OnAnyItemAdded(e);

            if (IsLoading)
                return;

            if (e.Item is ExecutableItem)
            {
                ExecutableItem executableItem = e.Item as ExecutableItem;
                EnsureExecutableItem(executableItem);
            }

            if (e.Item is IExecutableItemContainer)
            {
                ArrayList executableItems = new ArrayList(((IExecutableItemContainer)e.Item as IExecutableItemContainer).ExecutableItems);
                foreach (ExecutableItem existingExecutableItem in executableItems)
                {
                    // Items of the added container that have no container yet are attached through
                    // SetLayeredExecutableItem, with no previous item to replace.
                    if (existingExecutableItem.Container == null && e.Item is K2Object)
                    {
                        ExecutableItem.SetLayeredExecutableItem((K2Object)e.Item, existingExecutableItem, null);
                    }
                }

                executableItems.Clear();
                executableItems = null;
            }

            if (e.Item is CodeFile)
            {
                CodeFile codeFile = e.Item as CodeFile;
                AddCodeFile(codeFile);

            }
            else if (e.Item is SourceCode.ProjectSystem.Reference)
            {
                SourceCode.ProjectSystem.Reference item = e.Item as SourceCode.ProjectSystem.Reference;
                AddReference(item);

            }
            else if (e.Item is ExtenderProject)
            {
                ExtenderProject project = (ExtenderProject)e.Item;
                try
                {
                    // A new extender project receives a clone of each process reference it lacks,
                    // with events disabled around the additions.
                    DisableEvents();

                    foreach (SourceCode.ProjectSystem.Reference reference in this.References)
                    {
                        if (!project.References.Contains(reference.Name))
                        {
                            project.References.Add(reference.Clone<SourceCode.ProjectSystem.Reference>());
                        }
                    }
                }
                finally
                {
                    EnableEvents();
                }

            }

        }

        private void RemoveReference(SourceCode.ProjectSystem.Reference reference)
        {
            // Removing a process-owned reference removes the same-named reference from every
            // extender project. A reference owned elsewhere removes the same-named process
            // reference instead.
            if (reference.Parent == this)
            {
                foreach (ExtenderProject extenderProject in ExtenderProjects)
                {
                    if (extenderProject.References.Contains(reference.Name))
                    {
                        extenderProject.References.Remove(extenderProject.References[reference.Name]);
                    }
                }
            }
            else
            {
                if (this.References.Contains(reference.Name))
                {
                    this.References.Remove(this.References[reference.Name]);
                }
            }
        }

        private void AddReference(SourceCode.ProjectSystem.Reference reference)
        {
            if (IsLoading)
            {
                return;
            }

            // A process-owned reference is resolved and cloned into every extender project that
            // lacks it. A reference owned elsewhere is cloned into the process list if missing.
            if (reference.Parent == this)
            {
                reference.ResolveBuildItem();

                foreach (ExtenderProject extenderProject in ExtenderProjects)
                {
                    if (!extenderProject.References.Contains(reference.Name))
                    {
                        SourceCode.ProjectSystem.Reference item = reference.Clone<SourceCode.ProjectSystem.Reference>();
                        extenderProject.References.Add(item);
                        item.ResolveBuildItem();
                    }
                }
            }
            else
            {
                if (!this.References.Contains(reference.Name))
                {
                    this.References.Add(reference.Clone<SourceCode.ProjectSystem.Reference>());
                }
            }
        }

        private string GetExtenderFolderName(IProjectFolder folder, string name)
        {
            // Returns name unchanged; the folder is not consulted.
            return name;
        }

        private IProjectFilesContainer GetExtenderFilesContainer(Extender extender, bool create)
        {
            // The container for extender code files is the extender project itself.
            return GetExtenderProject(extender, create);
        }

        private void AddCodeFile(CodeFile codeFile)
        {
            ProjectFile file = null;
            IProjectFilesContainer container = GetExtenderFilesContainer(codeFile.Extender, true);

            // Null means the extender needs no compilation, so no file is written.
            if (container == null)
            {
                return;
            }

            if (!container.Files.Contains(codeFile.FileName))
            {
                string extenderFolder = string.Empty;

                if (container is ExtenderProject)
                {
                    extenderFolder = ((ExtenderProject)container).FolderPath;
                }
                else if (container is IProjectFolder)
                {
                    extenderFolder = ((IProjectFolder)container).FolderPath;
                }

                file = new ProjectFile(codeFile.FileName);
                container.Files.Add(file);

                if (!codeFile.Primary)
                {
                    // A new non-primary file depends on the primary's project file once that is
                    // set. PrimaryCodeFile itself must not be null here.
                    if (codeFile.Extender.PrimaryCodeFile.ProjectFile != null)
                    {
                        file.DependsOn = codeFile.Extender.PrimaryCodeFile.ProjectFile as ProjectFile;
                    }
                }
            }
            else
            {
                file = container.Files[codeFile.FileName] as ProjectFile;
            }

            codeFile.ProjectFile = file;
            file.Content = codeFile.Content;
            file.Save();
            // Content is saved to disk and then dropped from memory.
            file.Content = null; // Clear the memory of the contained object.
        }

        private void RemoveFromContainer(System.ComponentModel.Design.IDesignerHost host, PersistableContainerObject item)
        {
            // Depth-first, removing sited children from the designer host container before the
            // item itself. Each child must be a PersistableContainerObject or the loop's cast
            // throws.
            if (item.SitedChildren != null && item.SitedChildren.Count > 0)
            {
                foreach (PersistableContainerObject child in item.SitedChildren)
                {
                    RemoveFromContainer(host, child);
                }
            }

            host.Container.Remove(item);
        }

		private void OnExecutionLayerChanged()
		{
			// Raised only when there are subscribers and events are enabled.
			if (CurrentExecutionLayerChanged!=null && IsEventsEnabled)
			{
				CurrentExecutionLayerChanged(this, EventArgs.Empty);
			}
		}
    
		private void OnViewChanged()
		{
			if(CurrentViewChanged != null && IsEventsEnabled)
			{
				CurrentViewChanged(this, EventArgs.Empty);
			}
		}
    
		/// <summary>
		/// Gets the process default execution layer
		/// </summary>
		public ExecutionLayer DefaultExecutionLayer
		{
			get {return this._defaultExecutionLayer;}
			private set {OnNotifyPropertyChanged("DefaultExecutionLayer", ref this._defaultExecutionLayer, value, true);}
		}

		/// <summary>
		/// Gets or sets the current execution layer
		/// </summary>
		public ExecutionLayer CurrentExecutionLayer
		{
			get {return this._currentExecutionLayer;}
			set 
			{
                // Compared before notifying, because the notification assigns the field through
                // ref. The change event fires only for a real change.
                bool t = this._currentExecutionLayer != value;
				OnNotifyPropertyChanged("CurrentExecutionLayer", ref this._currentExecutionLayer, value, true);
                if (t) OnExecutionLayerChanged();
			}
		}

        /// <summary>
        /// Remembers the currently selected view
        /// </summary>
        public WorkflowView CurrentView
        {
            get
            {
                // Lazily selects the first view when none is current.
                if (_currentView == null && Views.Count > 0)
                    _currentView = Views[0];

                return this._currentView;
            }
            set 
            {
                // Same change detection as CurrentExecutionLayer: CurrentViewChanged fires only
                // when the view actually differs.
                bool t = this._currentView != value;
                OnNotifyPropertyChanged("CurrentView", ref this._currentView, value, true); 
                if (t) OnViewChanged();
            }
        }

        /// <summary>
        /// Gets the Views collection.
        /// </summary>
        public ViewCollection Views
        {
            get
            {
                if (_views == null)
                {
                    _views = new ViewCollection(this);
                }

                return this._views;
            }
        }

        /// <summary>
        /// Collects the activities, their child objects, the lines and the escalations of this process.
        /// </summary>
        /// <param name="list">The list the objects are added to.</param>
        internal override void CollectWorkflowObjects(ArrayList list)
        {
            // Copy
            foreach (Activity activity in Activities)
            {
                // Each activity is followed by the objects it collects itself. Lines and then
                // escalations follow all activities.
                list.Add(activity);
                activity.CollectWorkflowObjects(list);
            }

            // Copy the lines
            list.AddRange(Lines);

            // Copy the escalations
            list.AddRange(Escalations);
        }

        /// <summary>
        /// Gets the execuatable Items.
        /// </summary>
        public ExecutableItem[] ExecutableItems
        {
            get
            {
                // Flattens the items of every layer in layer order, so an item held by several
                // layers appears once per layer. The temporary list is cleared after the array has
                // been built.
                ArrayList list = new ArrayList();

                try
                {
                    foreach (ExecutionLayer layer in ExecutionLayers)
                        list.AddRange(layer.ExecutableItems);

                    return (ExecutableItem[])list.ToArray(typeof(ExecutableItem));
                }
                finally
                {
                    if (list != null)
                        list.Clear();
                    list = null;
                }
            }
        }

        /// <summary>
        /// Gets the wizard configuration element
        /// </summary>
        public WizardDefinition WizardDefinition
        {
            get { return this._wizardDefinition; }
            set { OnNotifyPropertyChanged("WizardDefinition", ref this._wizardDefinition, value); }
        }

        /// <summary>
        /// Gets the collection that the implementation of <see cref="ContainedList" /> represents.
        /// </summary>
        /// <value></value>
        protected sealed override IEnumerable ContainedList
        {
            get { return null; }
        }

        /// <summary>
        /// Gets service container object or <see cref="IExObject.Site" /> <c>IDesignerHost.GetService(type)</c>.
        /// </summary>
        /// <param name="serviceType">The service <see cref="System.Type"/>.</param>
        /// <returns>The requested Service.</returns>
        public object GetService(System.Type serviceType)
        {
            // Tries the designer site first, then the containing project. With neither, the result
            // is null, and features such as extra verbs, check-out and wizards silently do
            // nothing.
            if (Site != null)
                return Site.GetService(serviceType);
            if (Project != null)
                return ((IServiceProvider)Project).GetService(serviceType);
            return null;
        }
 
        /// <summary>
        /// Returns the Reference Collection of this Process
        /// </summary>
        public ReferenceCollection References
        {
            get
            {
                if (this._references == null)
                {
                    this._references = new ReferenceCollection(this);
                }

                return this._references;
            }
        }

        /// <summary>
        /// Gets the Process Target framework version of the Parent Project.
        /// </summary>
        /// <returns></returns>
        public Version GetProjectTargetFrameworkVersion()
        {
            if (Project != null)
            {
                // "v4.5" parses to 4.5. Without a project or a version, MSBuild's
                // ProjectCollection.Version is used.
                string version = Project.GetTargetFrameworkVersion();

                if (!string.IsNullOrEmpty(version))
                {
                    return Version.Parse(version.Replace("v", string.Empty));
                }
            }

            return Microsoft.Build.Evaluation.ProjectCollection.Version;
        }

        /// <summary>
        /// Ensures that all extender projects have the correct target framework version.
        /// </summary>
        private void EnsureExtenderProjectsTargetFrameworkVersion()
        {
            foreach (ExtenderProject extender in ExtenderProjects)
            {
                // A missing TargetFrameworkVersion counts as 0.0. With a process on 4.5, an
                // extender on v3.5 passes both tests (3 ≠ 4 and 3 ≠ 5) and is rewritten to "v4.5",
                // saved and reloaded. An extender on v4.0 keeps its version because the majors
                // match.
                Version extenderTargetVersion = new Version();
                Version processTargetVersion = GetProjectTargetFrameworkVersion();
                string strTargetVersion = extender.GetMSBuildProperty("TargetFrameworkVersion");

                if (!string.IsNullOrEmpty(strTargetVersion))
                {
                    extenderTargetVersion = Version.Parse(strTargetVersion.Replace("v", string.Empty));
                }

                if (extenderTargetVersion.Major != processTargetVersion.Major && extenderTargetVersion.Major != extenderTargetVersion.Minor)
                {
                    extender.SetMSBuildProperty("TargetFrameworkVersion", "v" + processTargetVersion.ToString());
                    extender.Save();
                    extender.Unload();
                    extender.Load(extender.FullFileName, true);

                }
            }
        }

        private void EnsureRequiredReferences()
        {
            // System is always required.
            if (!this.References.Contains("System"))
            {
                this.References.Add(new AssemblyReference("System"));
            }

            Version targerFrameworkVersion = GetProjectTargetFrameworkVersion();

            // On framework 4 or later, the .NET 4 assembly set is added. On any other version,
            // that set is removed again.
            if (targerFrameworkVersion.Major >= 4 && targerFrameworkVersion.Minor >= 0)
            {
                if (!this.References.Contains("Microsoft.CSharp"))
                {
                    this.References.Add(new AssemblyReference("Microsoft.CSharp"));
                }

                if (!this.References.Contains("System.Activities"))
                {
                    this.References.Add(new AssemblyReference("System.Activities"));
                }

                if (!this.References.Contains("System.Core"))
                {
                    this.References.Add(new AssemblyReference("System.Core"));
                }

                if (!this.References.Contains("System.ServiceModel"))
                {
                    this.References.Add(new AssemblyReference("System.ServiceModel"));
                }

                if (!this.References.Contains("System.ServiceModel.Activities"))
                {
                    this.References.Add(new AssemblyReference("System.ServiceModel.Activities"));
                }

                if (!this.References.Contains("System.Xaml"))
                {
                    this.References.Add(new AssemblyReference("System.Xaml"));
                }

                if (!this.References.Contains("System.Xml.Linq"))
                {
                    this.References.Add(new AssemblyReference("System.Xml.Linq"));
                }
            }
            else
            {
                if (this.References.Contains("Microsoft.CSharp"))
                {
                    this.References.Remove(this.References["Microsoft.CSharp"]);
                }

                if (this.References.Contains("System.Activities"))
                {
                    this.References.Remove(this.References["System.Activities"]);
                }

                if (this.References.Contains("System.Core"))
                {
                    this.References.Remove(this.References["System.Core"]);
                }

                if (this.References.Contains("System.ServiceModel"))
                {
                    this.References.Remove(this.References["System.ServiceModel"]);
                }

                if (this.References.Contains("System.ServiceModel.Activities"))
                {
                    this.References.Remove(this.References["System.ServiceModel.Activities"]);
                }

                if (this.References.Contains("System.Xaml"))
                {
                    this.References.Remove(this.References["System.Xaml"]);
                }

                if (this.References.Contains("System.Xml.Linq"))
                {
                    this.References.Remove(this.References["System.Xml.Linq"]);
                }
            }

            // Version 3 and later need System.Core and System.Xml.Linq, marked as requiring 3.5
            // when they are added here. For example, a 3.5 project loses them in the branch above
            // and gets them back here; a 2.0 project has neither.
            if (targerFrameworkVersion.Major >= 3 && targerFrameworkVersion.Minor >= 0)
            {
                if (!this.References.Contains("System.Core"))
                {
                    AssemblyReference reference = new AssemblyReference("System.Core");
                    reference.RequiredFramework = "3.5";
                    this.References.Add(reference);
                }

                if (!this.References.Contains("System.Xml.Linq"))
                {
                    AssemblyReference reference = new AssemblyReference("System.Xml.Linq");
                    reference.RequiredFramework = "3.5";
                    this.References.Add(reference);
                }
            }

            if (!this.References.Contains("System.Drawing"))
            {
                this.References.Add(new AssemblyReference("System.Drawing"));
            }

            if (!this.References.Contains("System.Windows.Forms"))
            {
                this.References.Add(new AssemblyReference("System.Windows.Forms"));
            }

            if (!this.References.Contains("System.Data"))
            {
                this.References.Add(new AssemblyReference("System.Data"));
            }

            if (!this.References.Contains("System.Xml"))
            {
                this.References.Add(new AssemblyReference("System.Xml"));
            }

            if (!this.References.Contains("System.Design"))
            {
                this.References.Add(new AssemblyReference("System.Design"));
            }

            if (!this.References.Contains("System.Web"))
            {
                this.References.Add(new AssemblyReference("System.Web"));
            }

            if (!this.References.Contains("System.Web.Services"))
            {
                this.References.Add(new AssemblyReference("System.Web.Services"));
            }

            if (!this.References.Contains("System.Transactions"))
            {
                this.References.Add(new AssemblyReference("System.Transactions"));
            }

            if (!this.References.Contains("System.ServiceModel"))
            {
                this.References.Add(new AssemblyReference("System.ServiceModel"));
            }

            if (!this.References.Contains("System.Drawing.Design"))
            {
                this.References.Add(new AssemblyReference("System.Drawing.Design"));
            }

            // Each of the three assemblies taken from the configuration folder is replaced when
            // its stored path differs from that folder (compared case-insensitively). It is added
            // with CopyLocal off, so every process points at the configured copy.
            if (this.References.Contains("SourceCode.Workflow.Common")
                && String.Compare(this.References["SourceCode.Workflow.Common"].Path, Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.Common.dll"), StringComparison.OrdinalIgnoreCase) != 0)
            {
                this.References.Remove(this.References["SourceCode.Workflow.Common"]);
            }

            if (!this.References.Contains("SourceCode.Workflow.Common"))
            {
                var reference = new AssemblyReference(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.Common.dll"));
                reference.CopyLocal = false;
                this.References.Add(reference);
            }

            // Ensure the latest version of SourceCode.ResolverFramework (which contains the CALRELIO Claims Enabled
            // IIdentity Implementations) is referenced within the Process. This will ensure no API breaks.
            if (this.References.Contains("SourceCode.ResolverFramework")
                && String.Compare(this.References["SourceCode.ResolverFramework"].Path, Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.ResolverFramework.dll"), StringComparison.OrdinalIgnoreCase) != 0)
            {
                this.References.Remove(this.References["SourceCode.ResolverFramework"]);
            }

            if (!this.References.Contains("SourceCode.ResolverFramework"))
            {
                var reference = new AssemblyReference(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.ResolverFramework.dll"));
                reference.CopyLocal = false;
                this.References.Add(reference);
            }

            if (this.References.Contains("KO")
                && String.Compare(this.References["KO"].Path, Path.Combine(ConfigurationManager.ConfigurationFolder, "KO.dll"), StringComparison.OrdinalIgnoreCase) != 0)
            {
                this.References.Remove(this.References["KO"]);
            }

            if (!this.References.Contains("KO"))
            {
                var reference = new AssemblyReference(Path.Combine(ConfigurationManager.ConfigurationFolder, "KO.dll"));
                reference.CopyLocal = false;
                this.References.Add(reference);
            }


            // Every reference's build item is resolved after the list changes.
            foreach (SourceCode.ProjectSystem.Reference reference in References)
            {
                reference.ResolveBuildItem();
            }
        }

        string[] IRequireReferences.References
        {
            get
            {
                // Merges the names required by all executable items with those required by the
                // wizard definitions of the collected workflow objects. A name is added when a
                // case-insensitive BinarySearch does not find it.
                var references = new List<string>();

                foreach (var item in new List<IRequireReferences>(this.ExecutableItems))
                {
                    foreach (var reference in item.References)
                    {
                        if (references.BinarySearch(reference, StringComparer.CurrentCultureIgnoreCase) < 0)
                        {
                            references.Add(reference);
                        }
                    }
                }

                ArrayList children = new ArrayList();
                CollectWorkflowObjects(children);

                foreach (var item in children)
                {
                    if (item is IWizardConfigurable && ((IWizardConfigurable)item).WizardDefinition != null)
                    {
                        var wiz = ((IWizardConfigurable)item).WizardDefinition;

                        if (wiz is IRequireReferences)
                        {
                            foreach (var reference in ((IRequireReferences)wiz).References)
                            {
                                if (references.BinarySearch(reference, StringComparer.CurrentCultureIgnoreCase) < 0)
                                {
                                    references.Add(reference);
                                }
                            }
                        }
                    }
                }

                children.Clear();
                children = null;

                return references.ToArray();
            }
        }

        void IProcess.Save(string fileName)
        {
            this.SaveAs(fileName);
        }

        /// <summary>
        /// Occurs when a validation error is invoked on the current process.
        /// </summary>
        public event EventHandler<RepairValidationErrorEventArgs> RepairError;

        private PersistableObject FindSitedParent(PersistableObject owner)
        {
            // Returns the owner itself or its nearest ancestor that has a designer site, or null
            // if none has one.
            var item = owner;
            while (item != null && item.Site == null)
            {
                item = item.Container;
            }

            return item;
        }

        bool IRepairValidationError.RepairValidationError(ValidationError error)
        {
            // Selects the sited owner of the error in the designer, then lets RepairError
            // subscribers try the repair. The returned value is the Handled flag they set.
            var item = FindSitedParent(error.Owner);

            ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;

            if (selectionService != null)
            {
                selectionService.SetSelectedComponents(new[] { item });
            }

            var args = new RepairValidationErrorEventArgs(error);

            if (RepairError != null)
            {
                RepairError(this, args);
            }

            return args.Handled;
        }

        private void ResolveAllReferences()
        {
            // Resolve all the build items for the references
            foreach (SourceCode.ProjectSystem.Reference reference in References)
            {
                if (!reference.Resolved)
                {
                    reference.ResolveBuildItem();
                }
            }

            // Resolve all the build items for the extender project references
            foreach (ExtenderProject extender in ExtenderProjects)
            {
                foreach (SourceCode.ProjectSystem.Reference reference in extender.References)
                {
                    if (!reference.Resolved)
                    {
                        reference.ResolveBuildItem();
                    }
                }
            }
        }

        /// <summary>
        /// Validates the properties for the object.
        /// </summary>
        /// <returns>Type: <see cref="ValidationErrorCollection"/> A list of errors.</returns>
        protected override ValidationErrorCollection Validate()
        {
            ResolveAllReferences();

            var errors = base.Validate();

            // A count of 1 means only the start activity exists.
            if (Activities.Count == 1)
            {
                errors.Add(new ValidationError(Resources.ValidationErrorProcessHasNoActivities, this));
            }

            // A process needs at least one executable item across all layers.
            if (!ExecutableItems.Any())
            {
                errors.Add(new ValidationError(Resources.ErrorProcessHasNoExecutionLayer, this));
            }

            return errors;
        }

        IBuildProject IProjectFileContent.Project
        {
            get { return this.Project; }
        }

        /// <summary>
        /// Creates the export task.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="defaultVersion">Will deploy to the default version</param>
        public void CreateExportTask(DeploymentPackage package, bool defaultVersion)
        {
            // The one-argument overload below passes true for defaultVersion, and this one passes
            // no revision result.
            CreateExportTask(package, null, defaultVersion);
        }

        /// <summary>
        /// Creates the export task.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="revisionResult">The RevisionResult instance containing the revision values used for the deployment packages.</param>
        /// <param name="defaultVersion">Will deploy to the default version</param>
        public void CreateExportTask(DeploymentPackage package, SourceCode.Workflow.Authoring.Revision.RevisionResult revisionResult, bool defaultVersion)
        {
            DeploymentTarget target = null;
            string targetName = "Deploy Processes";

            // Create the deployment target where the export task will go.
            if (!package.Targets.Contains(targetName))
            {
                target = new DeploymentTarget(this);
                target.Text = targetName;
                target.Description = "This target will export all processes to CALRELIO.net Server as well as run any additional tasks defined by objects in the process.";
                target.ExecutionOrder = 15;
                package.Targets.Add(target);
            }
            else
            {
                target = package.Targets["Deploy Processes"];
            }

            // Create the deployment task
            DeploymentTask task = null;
            string taskName = "Deploy Processes";

            if (!target.Tasks.Contains(taskName))
            {
                task = new DeploymentTask();
                task.Text = taskName;
                task.Description = "This task will connect to CALRELIO.net Server and export all the Processes.";
                task.AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.DeploymentTasks.dll");
                task.Type = "SourceCode.DeploymentTasks.ExportProcessTask";
                task.ExecutionOrder = 15;
                target.Tasks.Add(task);
            }
            else
            {
                task = target.Tasks[taskName];
            }

            string intermediateOutputPath = string.Empty;

            // The intermediate output path should be off the build path
            if (Project != null)
            {
                string val = this.Project.GetProperty("IntermediateOutputPath");
                intermediateOutputPath = Path.Combine(this.Project.FolderPath, val);
            }
            else
            {
                intermediateOutputPath = Path.Combine(this.FolderPath, "obj\\" + this.Name);
            }

            if (!Directory.Exists(intermediateOutputPath))
            {
                Directory.CreateDirectory(intermediateOutputPath);
            }

            // Written as a self-extracting archive named by CompressionFileName.
            this.Compress(Path.Combine(intermediateOutputPath, this.CompressionFileName), true);

            // Create the export file
            BuildExportFile buildExportFile = new BuildExportFile();
            buildExportFile.DeploymentPackage = package;
            buildExportFile.Process = this;
            buildExportFile.CompressedFileName = Path.Combine(intermediateOutputPath, this.CompressionFileName);
            buildExportFile.DefaultVersion = defaultVersion;
            buildExportFile.RevisionResult = revisionResult;

            // Execute the build export file.
            if (buildExportFile.Execute())
            {
                package.Resources.Add(new DeploymentPackageResource(ResourceGroups.Processes, Path.GetFileNameWithoutExtension(CompressionFileName), buildExportFile.Content));
                package.Dependencies.Add(new DeploymentPackageDependency(buildExportFile.CompressedFileName));
                package.Dependencies.Add(new DeploymentPackageDependency(System.IO.Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll")));
                package.Dependencies.Add(new DeploymentPackageDependency(System.IO.Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.Management.dll")));
                package.Dependencies.Add(new DeploymentPackageDependency(System.IO.Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.Client.dll")));
            }
        }

        /// <summary>
        /// Creates the export task.
        /// </summary>
        /// <param name="package">The package.</param>
        public void CreateExportTask(DeploymentPackage package)
        {
            this.CreateExportTask(package, true);
        }

        private void CreateNotificationTask(DeploymentPackage package)
        {
            // Notifications are on unless the "Notification Enabled" setting exists and parses
            // false. bool.Parse throws FormatException for any value other than true or false.
            bool enableNotification = true;

            if (ConfigurationManager.Settings["Notification Enabled"] != null)
            {
                enableNotification = bool.Parse(ConfigurationManager.Settings["Notification Enabled"].Value);
            }

            if (enableNotification)
            {
                DeploymentTarget target = null;
                string targetName = "Create Notifications";

                // Create the deployment target where the export task will go.
                if (!package.Targets.Contains(targetName))
                {
                    target = new DeploymentTarget(this);
                    target.Text = targetName;
                    target.Description = "This target will deploy the notifications to the notification server.";
                    // Execution order 16 places this target after the process export target, which
                    // uses 15.
                    target.ExecutionOrder = 16;
                    package.Targets.Add(target);
                }
                else
                {
                    target = package.Targets[targetName];
                }

                SourceCode.Workflow.Design.Notification.Deployment nDeployment = new SourceCode.Workflow.Design.Notification.Deployment();
                nDeployment.GetDeploymentTask(this, target);
                nDeployment.SetPackageResource(this, package);

                package.Dependencies.Add(new DeploymentPackageDependency(System.IO.Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll")));
                package.Dependencies.Add(new DeploymentPackageDependency(System.IO.Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Workflow.Common.dll")));
                package.Dependencies.Add(new DeploymentPackageDependency(System.IO.Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.EventBus.ClientAPI.dll")));
                package.Dependencies.Add(new DeploymentPackageDependency(System.IO.Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.EventBus.Common.dll")));
            }
        }

        /// <summary>
        /// Provides method for overriding the prepare for deployment methodology.
        /// </summary>
        /// <param name="package">The <see cref="DeploymentPackage"/> that is the process for deployment.</param>
        /// <remarks>
        /// This method should override <see cref="IDeployable.PrepareForDeployment(DeploymentPackage)"/>, which should be invoke first
        /// when overriding the functionality.
        /// </remarks>
        protected virtual void OnPrepareForDeployment(DeploymentPackage package)
        {
            
        }

        void IDeployable.PrepareForDeployment(DeploymentPackage package)
        {
            // Order: export and compress the process, add notifications, run the hook, then
            // prepare each executable item, the wizard definitions of the collected workflow
            // objects, the process wizard and every view. Each cast throws if the object is not
            // IDeployable.
            this.CreateExportTask(package);
            this.CreateNotificationTask(package);

            this.OnPrepareForDeployment(package);

            foreach (var deployable in this.ExecutableItems)
            {
                if (deployable != null)
                    ((IDeployable)deployable).PrepareForDeployment(package);
            }
            
            ArrayList children = new ArrayList();
            CollectWorkflowObjects(children);

            foreach (var temp in children)
            {
                var obj = temp as IWizardConfigurable;

                if (obj != null && obj.WizardDefinition != null)
                {
                    ((IDeployable)obj.WizardDefinition).PrepareForDeployment(package);
                }

                var isnsObj = temp as ISystemNameSyncable;

                if (isnsObj != null)
                {
                    // System name sync is switched off on each collected object that supports it.
                    isnsObj.EnableSystemNameSync = false;
                }
            }

            children.Clear();
            children = null;

            if (this.WizardDefinition != null)
            {
                ((IDeployable)this.WizardDefinition).PrepareForDeployment(package);
            }

            foreach (SourceCode.Framework.View view in Views)
            {
                ((IDeployable)view).PrepareForDeployment(package);
            }
        }

        /// <summary>
        /// Saves this instance to the specified <see cref="TextWriter"/>.
        /// </summary>
        /// <param name="writer">The specified <see cref="TextWriter"/> to save this instance to.</param>
        public void Save(TextWriter writer)
        {
            try
            {
                // Extender projects are saved unless a designer loader is present whose
                // SaveOptions lacks SaveChildren.
                var designerLoader = GetService(typeof(SourceCode.Framework.Design.DesignerLoader)) as SourceCode.Framework.Design.DesignerLoader;

                if (designerLoader == null || (designerLoader.SaveOptions & SourceCode.Framework.Design.SaveOptions.SaveChildren) == SourceCode.Framework.Design.SaveOptions.SaveChildren)
                {
                    // Save the extender projects
                    foreach (ExtenderProject project in ExtenderProjects)
                    {
                        project.SaveAll();
                    }
                }

                using (SerializationInfoProvider info = new SerializationInfoProvider())
                {
                    info.Save(this, writer, false);
                    SetModified(false);
                }
            }
            catch
            {
                throw;
            }
        }

        bool SourceCode.Framework.IProjectFileContent.ContainedByProjectFile
        {
            get { return true; }
        }

        /// <summary>
        /// Deploys the package to the server.
        /// </summary>
        /// <returns>The <see cref="DeploymentResults"/> from the deployment, or <c>null</c> if no deployment took place.</returns>
        public DeploymentResults Deploy()
        {
            // Builds a fresh package through PrepareForDeployment, then saves and executes it.
            DeploymentPackage package = this.CreateDeploymentPackage();
            return this.Deploy(package);
        }

        /// <summary>
        /// Receives build and deployment output. Compile hands it to each extender project, Deploy
        /// passes it to the package, and Dispose clears it.
        /// </summary>
        private IEngineProxy BuildLogger;

        /// <summary>
        /// Sets the logger that receives build and deployment output.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public void SetOutputLogger(IEngineProxy logger)
        {
            this.BuildLogger = logger;
        }



        /// <summary>
        /// Deploys the package to the server.
        /// </summary>
        /// <param name="package">The <see cref="DeploymentPackage"/> to be deployed.</param>
        /// <returns>The <see cref="DeploymentResults"/> from the deployment, or <c>null</c> if no deployment took place.</returns>
        public DeploymentResults Deploy(SourceCode.Framework.Deployment.DeploymentPackage package)
        {
            // The package is saved to Deployment\<Name> under the process folder, for example
            // "C:\Work\Sales\Orders\Deployment\Approve", and then executed.
            string deployFolder = Path.Combine(this.FolderPath, "Deployment");
            deployFolder = Path.Combine(deployFolder, this.Name);
            package.Save(deployFolder, this.Name);
            return package.Execute(BuildLogger);
        }

        /// <summary>
        /// Creates a new deployment package.
        /// </summary>
        /// <returns>The <see cref="DeploymentPackage"/> that represents this item.</returns>
        public DeploymentPackage CreateDeploymentPackage()
        {
            DeploymentPackage package = new DeploymentPackage();
            ((IDeployable)this).PrepareForDeployment(package);
            return package;
        }

        /// <summary>
        /// Creates the new deployment package, updates all the files in the process to prepare for deployment.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <remarks>
        /// <para><strong>NOTE : </strong>Use this to create a new deployment package where you have full control over the deployment package to setup custom deployment options.</para>
        /// </remarks>
        public void CreateDeploymentPackage(DeploymentPackage package)
        {
            ((IDeployable)this).PrepareForDeployment(package);
        }

        /// <summary>
        /// Gets the extender namespace.
        /// </summary>
        /// <value>The extender namespace.</value>
        internal string ExtenderNamespace
        {
            get { return this._extenderNamespace; }
        }

        /// <summary>
        /// Refactors this instance. This instance will be part of a save action.
        /// </summary>
        private void Refactor()
        {
            // Every extender starts its refactor before the namespace is replaced and ends it
            // afterwards. The flag makes OnLoad save the refactored process.
            foreach (ExecutionLayer layer in ExecutionLayers)
            {
                foreach (ExecutableItem item in layer.ExecutableItems)
                {
                    if (item.Extender != null)
                    {
                        item.Extender.StartRefactor();
                    }
                }
            }

            this._extenderNamespace = Guid.NewGuid().ToString("N");

            foreach (ExecutionLayer layer in ExecutionLayers)
            {
                foreach (ExecutableItem item in layer.ExecutableItems)
                {
                    if (item.Extender != null)
                    {
                        item.Extender.EndRefactor();
                    }
                }
            }

            this._refactorOccurred = true;
        }

        SourceCode.Framework.Collections.ViewCollection<WF.WorkflowView> ISupportViews<WF.WorkflowView>.Views
        {
            get { return Views; }
        }

        /// <summary>
        /// Empty task host object that Compile attaches to each extender project's compile task for
        /// the duration of its build.
        /// </summary>
        private class HostObj : Microsoft.Build.Framework.ITaskHost
        {
        }
    }
}
