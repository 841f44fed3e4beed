/*
 * Default exception rule that carries two logging flags, IsServerLog and IsErrorLog, through
 * editing, persistence, cloning and build. The setters raise change notification through
 * OnNotifyPropertyChanged. OnSave writes a flag only when it is true, and OnLoad reads it only
 * when present, so an absent property means false. Before a build, PrepareCodeFiles fills an empty
 * extender code-file list from disk, and PrepareConfigurationForBuild copies both flags into the
 * extender configuration.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Exceptions 
{
	public class ExceptionDefault : ExceptionRule
	{
        private bool _isServerLog;
        private bool _isErrorLog;

		/// <summary>
        /// Initializes a new instance of the <see cref="ExceptionDefault"/> class.
		/// </summary>
        public ExceptionDefault()
            : base()
        {
            // Each instance gets its own extender, which receives the code files and configuration
            // settings before a build.
            Extender = new WindowsWorkflowExtender();
		}

        public bool IsServerLog
        {
            get { return _isServerLog; }
            set { OnNotifyPropertyChanged("IsServerLog", ref _isServerLog, value); }
        }

        public bool IsErrorLog
        {
            get { return _isErrorLog; }
            set { OnNotifyPropertyChanged("IsErrorLog", ref _isErrorLog, value); }
        }
        #region Save/Load

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // False is the load default, so only true values are written. For example, IsServerLog
            // false leaves no property and loads back as false.
            if (_isServerLog) content.SetProperty("IsServerLog", _isServerLog);
            if (_isErrorLog) content.SetProperty("IsErrorLog", _isErrorLog);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("IsServerLog")) _isServerLog = content.GetPropertyAsBoolean("IsServerLog");
            if (content.HasProperty("IsErrorLog")) _isErrorLog = content.GetPropertyAsBoolean("IsErrorLog");
        }




        #endregion

        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            // Files are fetched only when a process is attached and the list is still empty, so
            // repeated builds do not add them twice.
            if (Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                CodeFileResolver codeFiles = new CodeFileResolver(Extender, @"Exception.ExceptionItem\DefaultException");
                foreach (CodeFile file in codeFiles.GetCodeFilesFromDisk())
                    Extender.CodeFiles.Add(file);
            }
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            if (Extender != null)
            {
                Extender.Configuration["IsServerLog"] = ConfigSettingFactory.CreateField(_isServerLog);
                Extender.Configuration["IsErrorLog"] = ConfigSettingFactory.CreateField(_isErrorLog);
            }
            else
            {
                // Without an extender, a new one is created and both keys are still written, each
                // with the value false.
                bool blank = false;
                Extender = new WindowsWorkflowExtender();
                Extender.Configuration["IsServerLog"] = ConfigSettingFactory.CreateField(blank);
                Extender.Configuration["IsErrorLog"] = ConfigSettingFactory.CreateField(blank);
            }
        }

        public override T Clone<T>()
        {
            ExceptionDefault obj = base.Clone<ExceptionDefault>();
            // Only true flags are set on the copy, and they go through the setters.
            if (_isServerLog) obj.IsServerLog = _isServerLog;
            if (_isErrorLog) obj.IsErrorLog = _isErrorLog;
            return obj as T;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
	}
}
