/*
 * Collects MSBuild build events into a DeploymentResults object: errors and warnings become
 * CompilerError entries in Errors, and logged messages are appended to Output. Events arrive
 * either through Initialize, which subscribes to an IEventSource, or through the IEngineProxy
 * methods; both routes reach the same private handlers. Most handlers first ask LogAtImportance,
 * which maps the current verbosity to an importance threshold and may read that verbosity from the
 * current user's registry unless a value was already set. Initialize creates a results object and
 * every build start replaces it, so DeploymentResults reflects only the latest build. The public
 * events let subscribers receive errors, warnings and messages as they are recorded.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Text;

using Microsoft.Build.Framework;
using Microsoft.Build.Logging;
using Microsoft.Build.Utilities;
using Microsoft.Win32;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;

namespace SourceCode.ProjectSystem
{
	/// <summary>
	/// This logger collects build output, errors and warnings into deployment results.
	/// </summary  >
	[ Serializable ]
	public sealed class ProjectLogger : Logger, IEngineProxy
	{		
		#region Constructors

		/// <summary>
		/// Overridden constructor used by the MSBuild engine.
		/// </summary>
		public ProjectLogger() : base()
		{
		}

        public override void Initialize (IEventSource eventSource)
		{
			// A null source throws immediately, before any handler is attached.
			if (eventSource == null)
			{
				throw new ArgumentNullException ("eventSource");
			}

			_eventSource = eventSource;
            // Subscribes all twelve handlers; Dispose removes the same twelve.
            _eventSource.BuildStarted += new BuildStartedEventHandler(BuildStartedHandler);
            _eventSource.BuildFinished += new BuildFinishedEventHandler(BuildFinishedHandler);
            _eventSource.ProjectStarted += new ProjectStartedEventHandler(ProjectStartedHandler);
            _eventSource.ProjectFinished += new ProjectFinishedEventHandler(ProjectFinishedHandler);
            _eventSource.TargetStarted += new TargetStartedEventHandler(TargetStartedHandler);
            _eventSource.TargetFinished += new TargetFinishedEventHandler(TargetFinishedHandler);
            _eventSource.TaskStarted += new TaskStartedEventHandler(TaskStartedHandler);
            _eventSource.TaskFinished += new TaskFinishedEventHandler(TaskFinishedHandler);
            _eventSource.CustomEventRaised += new CustomBuildEventHandler(CustomHandler);
            _eventSource.ErrorRaised += new BuildErrorEventHandler(ErrorHandler);
            _eventSource.WarningRaised += new BuildWarningEventHandler(WarningHandler);
            _eventSource.MessageRaised += new BuildMessageEventHandler(MessageHandler);
            // Created here so that DeploymentResults is not null even before the first
            // BuildStarted event.
            _results = new DeploymentResults();
		}

		#endregion
		#region Properties

		private string WarningString
		{
			get
			{
				return _warningString;
			}
			set
			{
				_warningString = value;
			}
		}

		private string ErrorString
		{
			get
			{
				return _errorString;
			}
			set
			{
				_errorString = value;
			}
		}

		/// <summary>
		/// While false (the field's default), TargetFinishedHandler and TaskFinishedHandler log
		/// nothing.
		/// </summary>
		private bool IsLogTaskDone
		{
			get
			{
				return _isLogTaskDone;
			}
			set
			{
				_isLogTaskDone = value;
			}
		}

		/// <summary>
		/// Root key under HKEY_CURRENT_USER; SetVerbosity appends the "General" subkey to it.
		/// </summary>
		internal string BuildVerbosityRegistryRoot
		{
			get
			{
				return _buildVerbosityRegistryRoot;
			}
			set
			{
				_buildVerbosityRegistryRoot = value;
			}
		}

		/// <summary>
		/// Gets and updates Verbosity.
		/// Setting it directly keeps the registry setting from overriding it.
		/// </summary >
		public override LoggerVerbosity Verbosity
		{
			get
			{
				return base.Verbosity;
			}

			set
			{
				// The flag stops SetVerbosity from overwriting this value. Because SetVerbosity
				// itself assigns through this setter, the registry is read successfully at most
				// once.
				base.Verbosity = value;
				_verbosityHasBeenSet = true;
			}
		}

		#endregion

		#region Event Handlers

		private void ErrorHandler (object sender, BuildErrorEventArgs errorEvent)
		{
			// Errors and warnings share one path, so both carry code, file, line and column into
			// the results.
			AddToErrorList (errorEvent, errorEvent.Code, errorEvent.File, errorEvent.LineNumber, errorEvent.ColumnNumber);
		}

		private void WarningHandler (object sender, BuildWarningEventArgs errorEvent)
		{
			AddToErrorList (errorEvent, errorEvent.Code, errorEvent.File, errorEvent.LineNumber, errorEvent.ColumnNumber);
		}

		/// <summary>
		/// Builds a CompilerError, records it in Errors, writes its message to Output, and raises
		/// the matching public event.
		/// </summary>
		private void AddToErrorList (BuildEventArgs errorEvent,
			string errorCode,
			string file,
			int line,
			int column)
		{
			// At Quiet verbosity warnings are dropped entirely, while errors are always recorded.
			if (Verbosity != LoggerVerbosity.Quiet || errorEvent is BuildErrorEventArgs)
			{
				// errors are recorded even in quiet verbosity
				string formattedMessage = FormatMessage (errorEvent.Message);

				CompilerError error = new CompilerError (file,
					line,
					column,
					errorCode,
					formattedMessage);

				// Errors and warnings live in the same Errors list, so this flag is the only thing
				// that tells them apart.
				error.IsWarning = errorEvent is BuildWarningEventArgs;
				_results.Errors.Add ( error );			

				// Called directly rather than through LogAtImportance, so a recorded error or
				// warning with a message always reaches Output as well.
				this.LogEvent (this, errorEvent);
					
				//Notify any subscribers
				if (errorEvent is BuildErrorEventArgs && ErrorRaised != null )
				{
					ErrorRaised (this,(errorEvent as BuildErrorEventArgs));
				}
				else if ( errorEvent is BuildWarningEventArgs && WarningRaised != null )
				{
					WarningRaised ( this,(errorEvent as BuildWarningEventArgs) );
				}
			}
		}

		private void MessageHandler (object sender, BuildMessageEventArgs messageEvent)
		{
			// Messages are filtered by their own importance, e.g. a Low message is kept only at
			// Diagnostic verbosity.
			if (LogAtImportance (messageEvent.Importance))
			{
				LogEvent (sender, messageEvent);
			}
		}

		private void BuildStartedHandler (object sender, BuildStartedEventArgs buildEvent)
		{
			// Replaces the results, discarding everything collected during the previous build.
			_results = new DeploymentResults();
			if (LogAtImportance (Microsoft.Build.Framework.MessageImportance.Low))
			{
				LogEvent (sender, buildEvent);
			}
		}

		private void BuildFinishedHandler (object sender, BuildFinishedEventArgs buildEvent)
		{
			// A failed build is logged at High importance, so it shows even at Minimal verbosity,
			// while a successful one (Low) shows only at Diagnostic.
			if ( LogAtImportance ( buildEvent.Succeeded ? Microsoft.Build.Framework.MessageImportance.Low : Microsoft.Build.Framework.MessageImportance.High ) )
			{
				LogEvent ( sender, buildEvent );
			}
		}

		private void ProjectStartedHandler (object sender, ProjectStartedEventArgs buildEvent)
		{
            if (LogAtImportance(Microsoft.Build.Framework.MessageImportance.Low))
			{
				LogEvent ( sender, buildEvent );
			}
		}

		private void ProjectFinishedHandler (object sender, ProjectFinishedEventArgs buildEvent)
		{
            if (LogAtImportance(buildEvent.Succeeded ? Microsoft.Build.Framework.MessageImportance.Low : Microsoft.Build.Framework.MessageImportance.High))
			{
				LogEvent ( sender, buildEvent );
			}
		}

		private void TargetStartedHandler (object sender, TargetStartedEventArgs buildEvent)
		{
            if (LogAtImportance(Microsoft.Build.Framework.MessageImportance.Normal))
			{
				LogEvent ( sender, buildEvent );
			}
		}

		private void TargetFinishedHandler (object sender, TargetFinishedEventArgs buildEvent)
		{
            // Besides the importance check, this also requires IsLogTaskDone, so target
            // completions stay silent while that flag is false.
            if (_isLogTaskDone && LogAtImportance(buildEvent.Succeeded ? Microsoft.Build.Framework.MessageImportance.Low : Microsoft.Build.Framework.MessageImportance.High))
			{
				LogEvent ( sender, buildEvent );
			}
		}

		public SourceCode.Framework.Deployment.DeploymentResults DeploymentResults
		{
			get
			{
				return  _results;
			}
		}

		private void TaskStartedHandler (object sender, TaskStartedEventArgs buildEvent)
		{
            if (LogAtImportance(Microsoft.Build.Framework.MessageImportance.Normal))
			{
				LogEvent ( sender, buildEvent );
			}
		}

		private void TaskFinishedHandler (object sender, TaskFinishedEventArgs buildEvent)
		{
			//We log from task finished and from message because finished dont give us the messages of the task
			//only task finished sends the actual task statement that got executed.
            if (_isLogTaskDone && LogAtImportance(buildEvent.Succeeded ? Microsoft.Build.Framework.MessageImportance.Normal : Microsoft.Build.Framework.MessageImportance.High))
			{
				LogEvent ( sender, buildEvent );
			}
		}

		private void CustomHandler (object sender, CustomBuildEventArgs buildEvent)
		{
			//To be honest, custom events seems to be normal events....
			LogEvent ( sender, buildEvent );
		}

        #region IEngineProxy Members

        void IEngineProxy.OnWarningRaised(object sender, BuildWarningEventArgs e)
        {
            WarningHandler(sender,e);
        }

        void IEngineProxy.OnTaskStarted(object sender, TaskStartedEventArgs e)
        {
            TaskStartedHandler(sender, e);
        }

        void IEngineProxy.OnTaskFinished(object sender, TaskFinishedEventArgs e)
        {
            TaskFinishedHandler(sender, e);
        }

        void IEngineProxy.OnTargetStarted(object sender, TargetStartedEventArgs e)
        {
            TargetStartedHandler(sender, e);
        }

        void IEngineProxy.OnTargetFinished(object sender, TargetFinishedEventArgs e)
        {
            TargetFinishedHandler(sender, e);
        }

        /// <summary>
        /// Status events are ignored, and so are events passed to OnAnyEventRaised.
        /// </summary>
        void IEngineProxy.OnStatusEventRaised(object sender, BuildStatusEventArgs e)
        {
        }

        void IEngineProxy.OnProjectStarted(object sender, ProjectStartedEventArgs e)
        {
            ProjectStartedHandler(sender, e);
        }

        void IEngineProxy.OnProjectFinished(object sender, ProjectFinishedEventArgs e)
        {
            ProjectFinishedHandler(sender, e);
        }

        void IEngineProxy.OnMessageRaised(object sender, BuildMessageEventArgs e)
        {
            // Each proxy method forwards to the same handler that the event-source subscription
            // uses, so both routes filter and record identically.
            MessageHandler(sender, e);
        }

        void IEngineProxy.OnErrorRaised(object sender, BuildErrorEventArgs e)
        {
            ErrorHandler(sender, e);
        }

        void IEngineProxy.OnCustomEventRaised(object sender, CustomBuildEventArgs e)
        {
            CustomHandler(sender, e);
        }

        void IEngineProxy.OnBuildStarted(object sender, BuildStartedEventArgs e)
        {
            BuildStartedHandler(sender, e);
        }

        void IEngineProxy.OnBuildFinished(object sender, BuildFinishedEventArgs e)
        {
            BuildFinishedHandler(sender, e);
        }

        void IEngineProxy.OnAnyEventRaised(object sender, BuildEventArgs e)
        {
        }

        #endregion IEngineProxy Members

        #endregion Event Handlers

        #region Events

        /// <summary>
		/// Raised when a build error is logged.
		/// </summary  >
        public event EventHandler<Microsoft.Build.Framework.BuildErrorEventArgs> ErrorRaised;
		/// <summary>
		/// Raised when a build warning is logged.
		/// </summary  >
        public event EventHandler<Microsoft.Build.Framework.BuildWarningEventArgs> WarningRaised;
		/// <summary>
		/// Raised when a build message is logged.
		/// </summary  >
        public event EventHandler<Microsoft.Build.Framework.BuildMessageEventArgs> MessageRaised;
		#endregion Events

		#region Default methods
		/// <summary>
		/// Maps verbosity to accepted importances: Quiet accepts none, Minimal only High, Normal
		/// and Detailed High and Normal, and Diagnostic all. For example, a successful
		/// ProjectFinished (Low) is logged only at Diagnostic.
		/// </summary>
		private bool LogAtImportance(MessageImportance importance)
		{
			bool returnValue = false;

			// Refreshes verbosity from the registry on every check until a value has been set.
			SetVerbosity();

			switch ( Verbosity )
			{
				case LoggerVerbosity.Quiet:
					returnValue = false;
					break;
				case LoggerVerbosity.Minimal:
					// minimal - log all high importance messages, which were not suppressed by ! in the task XML
					returnValue = importance == MessageImportance.High;
					break;
				case LoggerVerbosity.Normal:
				case LoggerVerbosity.Detailed:
					// normal / detailed
					returnValue = importance != MessageImportance.Low;
					break;
				case LoggerVerbosity.Diagnostic:
					// diagnostic - log all messages
					returnValue = true;
					break;
			}

			return returnValue;
		}

		private void LogEvent (object sender, BuildEventArgs buildEvent)
		{
			// Events without a message add nothing to Output and raise no event.
			if (String.IsNullOrEmpty (buildEvent.Message) == false)
			{
				StringBuilder outputMessage;

				outputMessage = new StringBuilder (currentIndent + buildEvent.Message.Length + 1);
				if (currentIndent > 0)
				{
					outputMessage.Append ('\t', currentIndent);
				}
				outputMessage.AppendLine (buildEvent.Message);
				// The raw message is stored, without the tab indentation prepended to the builder
				// above.
				_results.Output.Add ( buildEvent.Message );
				
				// Only message events raise MessageRaised; errors, warnings and lifecycle events
				// reach Output silently.
				if (MessageRaised != null && buildEvent is BuildMessageEventArgs)
				{
					MessageRaised (this ,buildEvent as BuildMessageEventArgs);
				}
			}
		}

		private void ShutdownLogger ()
		{
			Dispose ();
		}


		/// <summary >
		/// Stops listening to the event source.
		/// </summary>
		public void Dispose()
		{
			// Unsubscribes from the event source and suppresses finalization.
			Dispose ( true );
			System.GC.SuppressFinalize (this);
		}

		/// <summary >
		/// Dispose method.
		/// </summary >
		/// <param name="disposing" >
		/// If true, unsubscribes from the events of the event source.
		/// </param >
		private void Dispose ( bool disposing )
		{
			if (disposing)
			{
				if (_eventSource != null)
				{
					// Stop listening to events (although the event source
					// will probably no longer be sending us any).
                    _eventSource.BuildStarted -= new BuildStartedEventHandler(BuildStartedHandler);
                    _eventSource.BuildFinished -= new BuildFinishedEventHandler(BuildFinishedHandler);
                    _eventSource.ProjectStarted -= new ProjectStartedEventHandler(ProjectStartedHandler);
                    _eventSource.ProjectFinished -= new ProjectFinishedEventHandler(ProjectFinishedHandler);
                    _eventSource.TargetStarted -= new TargetStartedEventHandler(TargetStartedHandler);
                    _eventSource.TargetFinished -= new TargetFinishedEventHandler(TargetFinishedHandler);
                    _eventSource.TaskStarted -= new TaskStartedEventHandler(TaskStartedHandler);
                    _eventSource.TaskFinished -= new TaskFinishedEventHandler(TaskFinishedHandler);
                    _eventSource.CustomEventRaised -= new CustomBuildEventHandler(CustomHandler);
                    _eventSource.ErrorRaised -= new BuildErrorEventHandler(ErrorHandler);
                    _eventSource.WarningRaised -= new BuildWarningEventHandler(WarningHandler);
                    _eventSource.MessageRaised -= new BuildMessageEventHandler(MessageHandler);
                }
			}
			// Cleared even when not disposing, so a second Dispose finds no source and skips
			// unsubscribing.
			_eventSource = null;

		}

		private string GetFormattedErrorMessage (CompilerError e)
		{
			if (e == null)
			{
				return String.Empty;
			}

			string errorOrWarning = e.IsWarning ? _warningString : _errorString;

			StringBuilder message = new StringBuilder ();
			if (String.IsNullOrEmpty (e.FileName) == false)
			{
				message.AppendFormat (
					CultureInfo.CurrentUICulture,
					"{0}({1},{2})",
					e.FileName,
					e.Line,
					e.Column);
			}

			message.AppendFormat (CultureInfo.CurrentUICulture, "{0} {1}: ", errorOrWarning, e.ErrorNumber, e.ErrorText);

			return message.ToString();
		}

		/// <summary>
		/// This method formats messages to ensure proper line endings.
		/// </summary>
		/// <param name="message">The message to format.</param>
		private string FormatMessage (string message)
		{
			// when the message is empty, we want to print
			// a newline...
			if (String.IsNullOrEmpty (message))
			{
				// An empty or null message becomes a bare line break.
				return Environment.NewLine;
			}

			// when there is a message, we have to make sure
			// it is NL terminated.
			StringBuilder msgBuilder = new StringBuilder (message.Length + Environment.NewLine.Length);
			// E.g. "done" becomes "done" followed by Environment.NewLine.
			msgBuilder.AppendLine (message);

			return msgBuilder.ToString();
		}

		#endregion Default methods

		/// <summary>
		/// Reads "{root}\General" under HKEY_CURRENT_USER. A missing key or value leaves verbosity
		/// unchanged, and the value is unboxed as an int, so only a DWORD value converts.
		/// </summary>
		private void SetVerbosity ()
		{
			// Don't update the user setting if it has already been set directly by the user
			if (_verbosityHasBeenSet == false)
			{
				string userVerbosityRegistryPath = String.Format ( "{0}\\{1}", _buildVerbosityRegistryRoot, buildVerbosityRegistrySubKey);
                using (RegistryKey verbosityKey = Registry.CurrentUser.OpenSubKey(userVerbosityRegistryPath))
                {
                    if (verbosityKey != null)
                    {
                        object registryVerbosityValue = verbosityKey.GetValue(buildVerbosityRegistryKey);

                        if (registryVerbosityValue != null)
                        {
                            Verbosity = (LoggerVerbosity) (int) registryVerbosityValue;
                        }
                    }
                }
            }
		}

		private const string buildVerbosityRegistrySubKey = "General";
		private const string buildVerbosityRegistryKey = "MSBuildLoggerVerbosity";

		/// <summary>
		/// Kept so that Dispose can unsubscribe from the same source that Initialize attached to.
		/// </summary>
		private IEventSource    _eventSource;
		private int currentIndent;
		private bool _isLogTaskDone;
		private string _buildVerbosityRegistryRoot = @"Software\Microsoft\VisualStudio\10.0";
		private string _errorString = "Error";
		private string _warningString = "Warning";

		/// <summary>
		/// Replaced at Initialize and at each BuildStarted, and exposed through DeploymentResults.
		/// </summary>
		private DeploymentResults _results;
		private bool _verbosityHasBeenSet;
	}
}
