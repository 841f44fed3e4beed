using SourceCode.Deployment.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Data;
using System.Linq;

namespace SourceCode.SmartObjects.Services.Deployment
{
	/// <summary>
	/// Represents a deployment session. Known as <see cref="Session"/> deep down inside Atlas methods and management .dll's
	/// </summary>
	internal static class Session
	{
		/// <summary>
		/// The name of the Session service object
		/// </summary>
		public const string Name = "Session";
		public const string SmartObjectType = Name;

		/// <summary>
		/// Defines the methods available
		/// </summary>
		private enum SessionMethods
		{
			Open,
			Create,
			Close,
			RefreshCache,
			GetDownloadUrl,
			Deploy,
			Validate,
			Compare
		}


		/// <summary>
		/// Describes the Session object
		/// </summary>
		public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
		{
			var inputList = new[] { PropertyNames.Name };

			var returnList = new[]
			{
				PropertyNames.Name,
				PropertyNames.Owner,
				PropertyNames.DownloadUrl,
			};

			var sessionObject = new ServiceObjectBuilder<SessionMethods>(Name, null, null)
				   .WithServiceType(Name)

				   .WithProperty(PropertyNames.Name, SoType.Text)
				   .WithProperty(PropertyNames.Owner, SoType.Text)
				   .WithProperty(PropertyNames.DownloadUrl, SoType.Text)

				   .WithMethodBuilder(SessionMethods.Open, MethodType.Read)
						.WithInput(required: true, properties: inputList)
						.WithReturn(returnList)
						.EndMethod()

                   .WithMethodBuilder(SessionMethods.RefreshCache, MethodType.Execute)
						.WithInput(required: true, properties: inputList)
						.EndMethod()

                   .WithMethodBuilder(SessionMethods.Create, MethodType.Create)
						.WithInput(required: true, properties: inputList)
						.WithReturn(returnList)
						.EndMethod()

                   .WithMethodBuilder(SessionMethods.Validate, MethodType.Execute)
						.WithInput(required: true, properties: inputList)
						.EndMethod()

					.WithMethodBuilder(SessionMethods.Compare, MethodType.Execute)
						.WithInput(required: true, properties: inputList)
						.EndMethod()

					.WithMethodBuilder(SessionMethods.Close, MethodType.Delete)
						.WithInput(required: true, properties: inputList)
						.EndMethod()

					.WithMethodBuilder(SessionMethods.GetDownloadUrl, MethodType.Read)
						.WithInput(required: true, properties: inputList)
						.WithReturn(PropertyNames.DownloadUrl)
						.EndMethod()

                .WithMethodBuilder(SessionMethods.Deploy, MethodType.Execute)
					.WithInput(required: true, properties: inputList)
					.EndMethod();

			// The version is left empty so the registered service object carries no version value.
			sessionObject.Service.Version = string.Empty;

			serviceInstance.ServiceObjects.Create(sessionObject.Service);
		}

		/// <summary>
		/// Route the requests to the specific method
		/// </summary>
		public static void Execute(DeploymentService broker, string method)
		{
			// Matching is case-insensitive, so "open" and "Open" both reach the same method; any
			// name outside the enum is reported as unsupported.
			if (!Enum.TryParse(method, true, out SessionMethods selectedMethod))
			{
				throw new NotImplementedException(string.Format(Resources.MethodNotSupportedError, Session.Name, method));
			}

            switch (selectedMethod)
			{
				case SessionMethods.Open:

					Open(broker);
					break;
				case SessionMethods.RefreshCache:

					RefreshCache(broker);
					break;
				case SessionMethods.Create:

					Create(broker);
					break;
				case SessionMethods.Validate:

					Validate(broker);
					break;
				case SessionMethods.Compare:

					Compare(broker);
					break;
				case SessionMethods.Close:

					Close(broker);
					break;
				case SessionMethods.GetDownloadUrl:

					GetDownloadUrl(broker);
					break;
				case SessionMethods.Deploy:

					Deploy(broker);
					break;
			}
		}

		/// <summary>
		/// Gets information about a specific session
		/// </summary>
		private static void Open(DeploymentService broker)
		{
			SessionMethods.Open.ToString();

			// Only Open and Validate-style callers reject a null or empty name here; Create, Close
			// and Deploy pass the value on without this check.
			var name = broker.Service.ServiceObjects[Session.Name].Properties[PropertyNames.Name].Value as string;
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentException(SessionResources.ErrorInvalidSessionName);
			}

			var resultTable = new DataTable();
			resultTable.Columns.Add(PropertyNames.Name);
			resultTable.Columns.Add(PropertyNames.Owner);
			resultTable.Columns.Add(PropertyNames.DownloadUrl);

			using (var manager = broker.GetManagerInstance())
			using (var session = OpenSession(manager, name, false))
			{
				// With throwError false, a missing session gives null rather than an exception,
				// and the result table is replaced by null so the caller receives no rows instead
				// of an empty table.
				if (session == null)
				{
					resultTable = null;
				}
				else
				{
					resultTable.Rows.Add(session.Name, session.SessionOwner, FileHandler.GetDownloadUrl(session));
				}
			}


			broker.ServicePackage.ResultTable = resultTable;
		}

        /// <summary>
		/// Reads the session name; no further work is done
		/// </summary>
		private static void RefreshCache(DeploymentService broker)
		{
			SessionMethods.RefreshCache.ToString();

			var name = broker.Service.ServiceObjects[Session.Name].Properties[PropertyNames.Name].Value.ToString();
		}

		/// <summary>
		/// Opens a deployment session by the specified <paramref name="sessionName"/>
		/// </summary>
		/// <param name="manager">The deployment manager.</param>
		/// <param name="sessionName">Name of the session to open.</param>
		/// <param name="throwError">Whether an exception should be thrown if <paramref name="sessionName"/> was not found.</param>
		/// <returns>The deployment client session.</returns>
		/// <exception cref="System.InvalidOperationException">Is thrown when the session does not exist an <paramref name="throwError"/> is set to <see langword="True" />.</exception>
		public static ClientSession OpenSession(PackageDeploymentManager manager, string sessionName, bool throwError = true)
		{
			// Loads the model, validation results and dependencies together; callers such as
			// Validate and Compare read the model, and the validation result methods read
			// session.ValidationResults.
			return OpenSession(manager, OpenSessionOptions.Model | OpenSessionOptions.ValidationResults, sessionName, throwError);
		}

		/// <summary>
		/// Opens a deployment session by the specified <paramref name="sessionName"/>
		/// </summary>
		/// <param name="manager">The deployment manager.</param>
		/// <param name="options">Options.</param>
		/// <param name="sessionName">Name of the session to open.</param>
		/// <param name="throwError">Whether an exception should be thrown if <paramref name="sessionName"/> was not found.</param>
		/// <returns>The deployment client session.</returns>
		/// <exception cref="System.InvalidOperationException">Is thrown when the session does not exist an <paramref name="throwError"/> is set to <see langword="True" />.</exception>
		public static ClientSession OpenSession(PackageDeploymentManager manager, OpenSessionOptions options, string sessionName, bool throwError = true)
		{
			// The manager returns null for an unknown name, so both the throwing and the
			// non-throwing paths below rely on that null check.
			var sess = manager.OpenSession(sessionName, options);
			if (sess == null && throwError)
			{
				throw new InvalidOperationException(Resources.SessionDoesNotExistError);
			}

			if (sess != null)
			{
				// Every opened session is set to disconnect when disposed, so the using blocks in
				// the callers end the connection as well as the object.
				sess.DisconnectOnClose = true;
			}

			return sess;
		}

		/// <summary>
		/// Creates a new deployment session
		/// </summary>
		private static void Create(DeploymentService broker)
		{
			SessionMethods.Create.ToString();

			var name = broker.Service.ServiceObjects[Session.Name].Properties[PropertyNames.Name].Value as string;

			var resultTable = new DataTable();
			resultTable.Columns.Add(PropertyNames.Name);
			resultTable.Columns.Add(PropertyNames.Owner);
			resultTable.Columns.Add(PropertyNames.DownloadUrl);

			using (var manager = broker.GetManagerInstance())
			using (var session = manager.CreateSession(name))
			{
				// Set here as well because CreateSession does not go through OpenSession, where
				// this flag is otherwise applied.
				session.DisconnectOnClose = true;
				resultTable.Rows.Add(session.Name, session.SessionOwner, FileHandler.GetDownloadUrl(session));
			}

			broker.ServicePackage.ResultTable = resultTable;
		}

		/// <summary>
		/// Validates a session
		/// </summary>
		private static void Validate(DeploymentService broker)
		{
			SessionMethods.Validate.ToString();

			var name = broker.Service.ServiceObjects[Session.Name].Properties[PropertyNames.Name].Value as string;
			using ( var manager = broker.GetManagerInstance() )
			using ( var session = OpenSession(manager, name, true) )
			{
				// Only model members that are complex types carrying the Package flag are
				// validated; a session with no such members completes without doing anything.
				foreach ( var package in session.Model.Members.OfType<SourceCode.ComponentModel.ComplexType>().Where(x => EnumExtensions.Contains(x.Flags, ComplexTypeFlags.ProcessPackage)) )
				{
					session.Validate(package);
				}
		    }

			// Execute-type methods return no rows, so the result table is cleared explicitly.
			broker.ServicePackage.ResultTable = null;
		}

		/// <summary>
		/// Compares a session
		/// </summary>
		private static void Compare(DeploymentService broker)
		{
			SessionMethods.Compare.ToString();

			var name = broker.Service.ServiceObjects[Session.Name].Properties[PropertyNames.Name].Value as string;
			using ( var manager = broker.GetManagerInstance() )
			using ( var session = OpenSession(manager, name, true) )
			{
				// Uses the same package filter as Validate, so both methods act on the same set of
				// members.
				foreach ( var package in session.Model.Members.OfType<SourceCode.ComponentModel.ComplexType>().Where(x => EnumExtensions.Contains(x.Flags, ComplexTypeFlags.ProcessPackage)) )
				{
					session.Compare(package);
				}
		    }

			broker.ServicePackage.ResultTable = null;
		}

		/// <summary>
		/// Closes an existing session
		/// </summary>
		private static void Close(DeploymentService broker)
		{
			SessionMethods.Close.ToString();

			// ToString on the raw value throws when no name was supplied, unlike the "as string"
			// reads used elsewhere.
			var name = broker.Service.ServiceObjects[Session.Name].Properties[PropertyNames.Name].Value.ToString();

			using (var manager = broker.GetManagerInstance())
			{
				manager.CloseSession(name);
			}
		}

		/// <summary>
		/// Gets the download URL for an existing session
		/// </summary>
		private static void GetDownloadUrl(DeploymentService broker)
		{
			SessionMethods.GetDownloadUrl.ToString();

			var name = broker.Service.ServiceObjects[Session.Name].Properties[PropertyNames.Name].Value as string;

			var resultTable = new DataTable();
			resultTable.Columns.Add(PropertyNames.DownloadUrl);
			// The URL is built from the name alone, without opening the session, so no existence
			// check is made for this method.
			resultTable.Rows.Add(FileHandler.GetDownloadUrl(name));
			
			broker.ServicePackage.ResultTable = resultTable;
		}

		/// <summary>
		/// Deploys the specified session
		/// </summary>
		private static void Deploy(DeploymentService broker)
		{
			SessionMethods.Deploy.ToString();

			var name = broker.Service.ServiceObjects[Session.Name].Properties[Session.PropertyNames.Name].Value as string;

			using (var manager = broker.GetManagerInstance())
			using (var session = OpenSession(manager, name, true))
			{
				session.Deploy();
			}
		}

		/// <summary>
		/// Holds constants for property names defined for this service object
		/// </summary>
		private static class PropertyNames
		{
			public const string Name = "Name";
			public const string Owner = "Owner";
			public const string DownloadUrl = "DownloadUrl";
		}
	}
}
