using System;
using System.Runtime.Serialization;
using System.Runtime.Remoting;
using Microsoft.Build.Framework;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// Internal class that gets events from AppDomain to where files were loaded from.
	/// </summary>
	/// <exclude/>
	[Serializable]
	internal class DeploymentCallTranslator : MarshalByRefObject, IDisposable
	{
		#region Variables
		private AppDomain _domain;

		/// <summary>
		/// Will hold the engine that was calling Deployment Project. <see cref="IEngineProxy"/>
		/// </summary>
		public static IEngineProxy Engine = null;
		private bool _isdisposed = false;
		#endregion

		#region Constructors

		/// <summary>
		/// Obtains a lifetime service object to control the lifetime policy for this instance.
		/// </summary>
		/// <returns>
		/// An object of type <see cref="T:System.Runtime.Remoting.Lifetime.ILease"/> used to control the lifetime policy for this instance. This is the current lifetime service object for this instance if one exists; otherwise, a new lifetime service object initialized to the value of the <see cref="P:System.Runtime.Remoting.Lifetime.LifetimeServices.LeaseManagerPollTime"/> property.
		/// </returns>
		/// <exception cref="T:System.Security.SecurityException">The immediate caller does not have infrastructure permission. </exception><PermissionSet><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="Infrastructure"/></PermissionSet>
		public override object InitializeLifetimeService()
		{
			// Returning null gives an infinite lease, so the remote proxy stays valid for the
			// whole deployment until it is disposed.
			return null;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DeploymentCallTranslator"/> class.
		/// </summary>
		/// <param name="domain">The domain.</param>
		public DeploymentCallTranslator(AppDomain domain)
		{
			_domain = domain;
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Receives the event call back.
		/// </summary>
		public void ReceiveEventCallBack()
		{
			if(Engine != null)
			{
				// The data is read from the domain passed in, under the same key the logger
				// wrapper writes.
				CrossDomainData data = _domain.GetData("CurrentEvent") as CrossDomainData;
				try
				{
					// The name decides the cast; an argument of another type throws
					// InvalidCastException, which is not caught here.
					switch (data.Name)
					{
						case EventNames.AnyEventRaised:
							Engine.OnAnyEventRaised(data, (BuildEventArgs)data.Args);
							break;
						case EventNames.BuildFinished:
							Engine.OnBuildFinished(data, (BuildFinishedEventArgs)data.Args);
							break;
						case EventNames.BuildStarted:
							Engine.OnBuildStarted(data, (BuildStartedEventArgs)data.Args);
							break;
						case EventNames.CustomEventRaised:
							Engine.OnCustomEventRaised(data, (CustomBuildEventArgs)data.Args);
							break;
						case EventNames.ErrorRaised:
							Engine.OnErrorRaised(data, (BuildErrorEventArgs)data.Args);
							break;
						case EventNames.MessageRaised:
							Engine.OnMessageRaised(data, (BuildMessageEventArgs)data.Args);
							break;
						case EventNames.ProjectFinished:
							Engine.OnProjectFinished(data, (ProjectFinishedEventArgs)data.Args);
							break;
						case EventNames.ProjectStarted:
							Engine.OnProjectStarted(data, (ProjectStartedEventArgs)data.Args);
							break;
						case EventNames.StatusEventRaised:
							Engine.OnStatusEventRaised(data, (BuildStatusEventArgs)data.Args);
							break;
						case EventNames.TargetFinished:
							Engine.OnTargetFinished(data, (TargetFinishedEventArgs)data.Args);
							break;
						case EventNames.TargetStarted:
							Engine.OnTargetStarted(data, (TargetStartedEventArgs)data.Args);
							break;
						case EventNames.TaskFinished:
							Engine.OnTaskFinished(data, (TaskFinishedEventArgs)data.Args);
							break;
						case EventNames.TaskStarted:
							Engine.OnTaskStarted(data, (TaskStartedEventArgs)data.Args);
							break;
						case EventNames.WarningRaised:
							Engine.OnWarningRaised(data, (BuildWarningEventArgs)data.Args);
							break;
					}
				}
				catch (SerializationException ex)
				{
					Engine.OnMessageRaised(null, new BuildMessageEventArgs(string.Format("Unable to perform/complete '{0}' Event. Compile/Deploy will still continue. Error that occurred: {1}", 
																									data.Name.ToString(), ex.Message), 
																									string.Empty, "DeploymentCallTranslator - ReceiveEventCallBack()",MessageImportance.High));
				}
			}
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			if(_isdisposed)return;
			Dispose(true);
			_isdisposed = true;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				// Disconnecting ends remoting access to this object, so proxies held elsewhere
				// stop working.
				RemotingServices.Disconnect(this);
			}
		}

		/// <summary>
		/// Gets a value indicating if this instance has been disposed of.
		/// </summary>
		/// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
		public bool IsDisposed { get { return _isdisposed; } }
		#endregion
	}
}
