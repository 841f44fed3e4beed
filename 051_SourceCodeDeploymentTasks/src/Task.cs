using System;

namespace SourceCode.DeploymentTasks
{
    /// <summary>
    /// Provides a base class to inherit from when creating a task
    /// </summary>
    [Serializable()]
    public abstract class Task : Microsoft.Build.Framework.ITask
    {
        private Microsoft.Build.Framework.IBuildEngine buildEngine;
        private Microsoft.Build.Framework.ITaskHost hostObject;
        private TaskLogger log;
        private System.Resources.ResourceManager taskResources;

        /// <summary>
        /// Derived classes must implement this.  This is the main method of the task.
        /// It is where the work of the task gets done.
        /// </summary>
        public abstract bool Execute();

        /// <summary>
        /// Base-class constructor.  Derived classes should specify this explicitly and
        /// should not just rely on the compiler-generated constructor.
        /// </summary>
        protected Task()
        {
            this.log = new TaskLogger(this);
        }

        /// <summary>
        /// Constructs a base task class to use and uses the overridden
        /// constructor to include task resources for error/warning message lookups.
        /// </summary>
        protected Task(System.Resources.ResourceManager taskResources) : this()
        {
            this.TaskResources = taskResources;
        }

        /// <summary>
        /// Constructs a base task class to use and uses the overridden
        /// constructor to include task resources for error/warning message lookups.
        /// </summary>
        protected Task(System.Resources.ResourceManager taskResources, string helpKeywordPrefix) : this(taskResources)
        {
        }

      


        /// <summary>
        /// Called by the engine before executing the task.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        #region Properties
        public Microsoft.Build.Framework.IBuildEngine BuildEngine
        {
            set
            {
                this.buildEngine = value;
                // Setting BuildEngine runs Initialize at once, so derived setup can rely on the
                // engine but runs before any other task properties are set.
                this.Initialize();
            }

            get
            {
                return this.buildEngine;
            }
        }

        public Microsoft.Build.Framework.ITaskHost HostObject
        {
            get
            {
                return this.hostObject;
            }
            set
            {
                this.hostObject = value;
            }
        }

        /// <summary>
        /// Returns the TaskLogger helper
        /// </summary>
        public TaskLogger Log
        {
            get
            {
                return this.log;
            }
        }

        protected System.Resources.ResourceManager TaskResources
        {
            get
            {
                return this.taskResources;
            }
            set
            {
                this.taskResources = value;
            }
        }
        #endregion
    }
}
