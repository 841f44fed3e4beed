using System;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Shapes.Execution.Core;

namespace SourceCode.Workflow.Design.Shapes.Rules
{
    /// <summary>
    /// Represents a special type of rule that is used to capture exceptions that are thrown within a process that is started by KCL.
    /// </summary>
    public class BasicExceptionRule : ExceptionRule
    {
        private bool _isServerLog;
        private bool _isErrorLog;

        public BasicExceptionRule() : base()
        {
            this.Extender = new AssemblyExtender(typeof(global::SourceCode.Workflow.Shapes.Execution.Core.BasicExceptionRule));
        }

        /// <summary>
        /// Gets or sets if the exception should be logged in the server log.
        /// </summary>
        public bool IsServerLog
        {
            get { return _isServerLog; }
            // The property name is a string literal and must match the key that OnSave and OnLoad
            // use.
            set { OnNotifyPropertyChanged("IsServerLog", ref _isServerLog, value); }
        }

        /// <summary>
        /// Gets or sets if the exception should be logged in the error log table.
        /// </summary>
        public bool IsErrorLog
        {
            get { return _isErrorLog; }
            set { OnNotifyPropertyChanged("IsErrorLog", ref _isErrorLog, value); }
        }

        #region Property Serialization

        /// <summary>
        /// Performs the logic to save the class instance properties to persistable storage.
        /// </summary>
        /// <param name="content"><see cref="ISerializationInfo" /> instance to write the class' properties to.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Only true flags are saved, so a missing property loads as false.
            if (_isServerLog)
            {
                content.SetProperty("IsServerLog", _isServerLog);
            }
            if (_isErrorLog)
            {
                content.SetProperty("IsErrorLog", _isErrorLog);
            }
        }

        /// <summary>
        /// Performs the logic to load the class instance properties from persistable storage.
        /// </summary>
        /// <param name="content"><see cref="ISerializationInfo" /> instance to read the class' properties from.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // The extender is rebuilt after the base load so it always targets the execution-side
            // exception rule type.
            this.Extender = new AssemblyExtender(typeof(global::SourceCode.Workflow.Shapes.Execution.Core.BasicExceptionRule));

            if (content.HasProperty("IsServerLog"))
            {
                // Load writes the backing fields directly, so it raises no change notification.
                _isServerLog = content.GetPropertyAsBoolean("IsServerLog");
            }
            if (content.HasProperty("IsErrorLog"))
            {
                _isErrorLog = content.GetPropertyAsBoolean("IsErrorLog");
            }
        }

        #endregion

        #region Configuration for Build
        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();
        }
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            // Both flags are always written to the build configuration as typed bools, including
            // when false.
            this.Extender.Configuration["IsServerLog"] = new K2Field(new ValueTypePart(this._isServerLog)) { ValueType = typeof(bool) };
            this.Extender.Configuration["IsErrorLog"] = new K2Field(new ValueTypePart(this._isErrorLog)) { ValueType = typeof(bool) };
        }
        #endregion

        #region Clone Members

        /// <summary>
        /// Clones the current instance including all its properties.
        /// </summary>
        /// <returns>A clone of the current instance.</returns>
        public override T Clone<T>()
        {
            BasicExceptionRule result = base.Clone<T>() as BasicExceptionRule;

            // Only true flags are copied. This gives the right result only if the base clone
            // leaves both flags false.
            if (_isServerLog)
            {
                result.IsServerLog = _isServerLog;
            }
            if (_isErrorLog)
            {
                result.IsErrorLog = _isErrorLog;
            }

            return result as T;
        }

        /// <summary>
        /// Used internally to clean up after the re-use of this object
        /// </summary>
        /// <param name="disposing">If this is a dispose event/sequence</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion
    }
}
