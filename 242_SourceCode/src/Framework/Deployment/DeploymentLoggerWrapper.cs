/*
 * Acts as an MSBuild logger that relays every build event through a single parameterless callback.
 * Initialize subscribes one handler per event, and each handler hands its event name and arguments
 * to PerformCallBack. That method wraps them in a CrossDomainData, stores it in the current
 * AppDomain's "CurrentEvent" data slot and then invokes EventDelegate, which has to read the slot
 * to learn what happened. EventDelegate should be set before the build starts raising events, and
 * Initialize must run before Shutdown.
 */
using System;
using Microsoft.Build.Framework;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// Class that will house the events that occur while package is being deployed.
	/// </summary>
	/// <exclude/>
	[Serializable]
	internal class DeploymentLoggerWrapper : ILogger
	{
		#region Private Variables
		private IEventSource _eventSource;
		/// <summary>
		/// Takes no arguments, so the event it reports on travels through the "CurrentEvent"
		/// AppDomain data slot instead.
		/// </summary>
		private CrossAppDomainDelegate _eventDelegate;
		private string _parameters;
		private LoggerVerbosity _verbosity;
		#endregion
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentLoggerWrapper"/> class.
		/// </summary>
		public DeploymentLoggerWrapper(){}

		/// <summary>
		/// Gets or sets the event delegate.
		/// </summary>
		/// <value>The event delegate.</value>
		public CrossAppDomainDelegate EventDelegate
		{
			get
			{
				return _eventDelegate;
			}
			set
			{
				_eventDelegate = value;
			}
		}
		#endregion
		#region ILogger Members
		/// <summary>Initializes the logger by subscribing to events from the IEventSource object. </summary>
		/// <param name="eventSource">The source of the MSBuild events.</param>
		void ILogger.Initialize(IEventSource eventSource)
		{
			// Kept so that Shutdown can detach the same handlers from the same source.
			_eventSource = eventSource;
			// MSBuild raises AnyEventRaised alongside each specific event, so every build event
			// produces two callbacks: first one of these, then the matching specific one.
			_eventSource.AnyEventRaised += OnAnyEventRaised;
			_eventSource.BuildFinished += OnBuildFinished;
			_eventSource.BuildStarted += OnBuildStarted;
			_eventSource.CustomEventRaised += OnCustomEventRaised;
			_eventSource.ErrorRaised += OnErrorRaised;
			_eventSource.MessageRaised += OnMessageRaised;
			_eventSource.ProjectFinished += OnProjectFinished;
			_eventSource.ProjectStarted += OnProjectStarted;
			_eventSource.StatusEventRaised += OnStatusEventRaised;
			_eventSource.TargetFinished += OnTargetFinished;
			_eventSource.TargetStarted += OnTargetStarted;
			_eventSource.TaskFinished += OnTaskFinished;
			_eventSource.TaskStarted += OnTaskStarted;
			_eventSource.WarningRaised += OnWarningRaised;
		}

		private void OnWarningRaised(object sender, BuildWarningEventArgs e)
		{
			PerformCallBack(EventNames.WarningRaised, e);
		}

		private void OnTaskStarted(object sender, TaskStartedEventArgs e)
		{
			PerformCallBack(EventNames.TaskStarted, e);
		}

		private void OnTaskFinished(object sender, TaskFinishedEventArgs e)
		{
			PerformCallBack(EventNames.TaskFinished, e);
		}

		private void OnTargetStarted(object sender, TargetStartedEventArgs e)
		{
			PerformCallBack(EventNames.TargetStarted, e);
		}

		private void OnTargetFinished(object sender, TargetFinishedEventArgs e)
		{
			PerformCallBack(EventNames.TargetFinished, e);
		}

		private void OnStatusEventRaised(object sender, BuildStatusEventArgs e)
		{
			PerformCallBack(EventNames.StatusEventRaised, e);
		}

		private void OnProjectStarted(object sender, ProjectStartedEventArgs e)
		{
			PerformCallBack(EventNames.ProjectStarted, e);
		}

		private void OnProjectFinished(object sender, ProjectFinishedEventArgs e)
		{
			PerformCallBack(EventNames.ProjectFinished, e);
		}

		private void OnMessageRaised(object sender, BuildMessageEventArgs e)
		{
			PerformCallBack(EventNames.MessageRaised, e);
		}

		private void OnErrorRaised(object sender, BuildErrorEventArgs e)
		{
			PerformCallBack(EventNames.ErrorRaised, e);
		}

		private void OnCustomEventRaised(object sender, CustomBuildEventArgs e)
		{
			PerformCallBack(EventNames.CustomEventRaised, e);
		}

		private void OnBuildStarted(object sender, BuildStartedEventArgs e)
		{
			PerformCallBack(EventNames.BuildStarted, e);
		}

		private void OnBuildFinished(object sender, BuildFinishedEventArgs e)
		{
			PerformCallBack(EventNames.BuildFinished, e);
		}

		private void OnAnyEventRaised(object sender, BuildEventArgs e)
		{
			PerformCallBack(EventNames.AnyEventRaised, e);
		}

		/// <summary>Gets or sets command-line parameters for the logger.</summary>
		/// <returns>Default is null.</returns>
		string ILogger.Parameters
		{
			get
			{
				return _parameters;
			}
			set
			{
				_parameters = value;
			}
		}

		/// <summary>Directs the logger to perform cleanup activities.</summary>
		void ILogger.Shutdown()
		{
			// Depends on _eventSource having been set by Initialize; without that, the first
			// unsubscription dereferences null.
			_eventSource.AnyEventRaised -= OnAnyEventRaised;
			_eventSource.BuildFinished -= OnBuildFinished;
			_eventSource.BuildStarted -= OnBuildStarted;
			_eventSource.CustomEventRaised -= OnCustomEventRaised;
			_eventSource.ErrorRaised -= OnErrorRaised;
			_eventSource.MessageRaised -= OnMessageRaised;
			_eventSource.ProjectFinished -= OnProjectFinished;
			_eventSource.ProjectStarted -= OnProjectStarted;
			_eventSource.StatusEventRaised -= OnStatusEventRaised;
			_eventSource.TargetFinished -= OnTargetFinished;
			_eventSource.TargetStarted -= OnTargetStarted;
			_eventSource.TaskFinished -= OnTaskFinished;
			_eventSource.TaskStarted -= OnTaskStarted;
			_eventSource.WarningRaised -= OnWarningRaised;
		}

		/// <summary>Gets or sets the verbosity level that determines which events are forwarded to the logger. </summary>
		/// <returns>Default is <see cref="F:Microsoft.Build.Framework.LoggerVerbosity.Normal" />.</returns>
		LoggerVerbosity ILogger.Verbosity
		{
			get
			{
				return _verbosity;
			}
			set
			{
				_verbosity = value;
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// A null value counts as serializable. Otherwise the object must implement ISerializable
		/// or carry SerializableAttribute. With parent true, each public property value is also
		/// checked, but only with parent false, so the check goes just one level deep. For example,
		/// an args object marked [Serializable] whose property holds an instance of an unmarked
		/// class returns false.
		/// </summary>
		private bool IsSerializable(object obj, bool parent)
		{
			if (obj != null)
			{
				if(obj is System.Runtime.Serialization.ISerializable || Attribute.IsDefined(obj.GetType(), typeof(SerializableAttribute)))
				{
					if (parent)
					{
						foreach (System.Reflection.PropertyInfo pi in obj.GetType().GetProperties())
						{
							// One failing property value is enough to reject the whole object.
							if (IsSerializable(pi.GetValue(obj, null), false) == false)
								return false;
						}
					}
					return true;
				}
				else return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Runs once for every subscribed event, synchronously on the thread that raised it.
		/// </summary>
		private void PerformCallBack(EventNames eventname, EventArgs args)
		{
			CrossDomainData data = null;
			EventArgs testArgs = args;
			// Only BuildStartedEventArgs go through the serializability check; every other args
			// type is passed on unchanged.
			if(args != null && args is BuildStartedEventArgs && !IsSerializable(args, true))
			{
				// The replacement keeps only the message, help keyword and timestamp, so any other
				// data on the original args is dropped for this callback.
				testArgs = new BuildStartedEventArgs((args as BuildStartedEventArgs).Message, (args as BuildStartedEventArgs).HelpKeyword,
				                                     (args as BuildStartedEventArgs).Timestamp);
			}
			data = new CrossDomainData(eventname, testArgs);
			// Has to come before DoCallBack, because the callback reads this slot. Each event
			// overwrites the slot, so it only ever holds the event currently being reported.
			AppDomain.CurrentDomain.SetData("CurrentEvent", data);
			// Runs _eventDelegate through AppDomain.DoCallBack and returns only after it finishes.
			AppDomain.CurrentDomain.DoCallBack(_eventDelegate);
		}
		#endregion
	}
}
