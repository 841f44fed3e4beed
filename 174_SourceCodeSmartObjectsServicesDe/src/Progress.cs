/*
 * Defines the read-only "Progress" service object and answers its single read method.
 * DescribeSchema registers the object with its properties and the GetProgress method. Execute maps
 * the requested method name onto the private enum and dispatches to GetProgress. GetProgress reads
 * the session name and type from the service object, asks the deployment manager for that
 * session's progress and returns it as a one-row table. The property names declared in the schema
 * must match those GetProgress reads and the result table's column names.
 */
using System;
using System.Data;

using SourceCode.Deployment.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Deployment
{
	#region Service Type: Progress

	internal class Progress
	{
		#region Service Type metadata

		public const string Name = "Progress";
		public const string SmartObjectType = Name;

		public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
		{
			var progress = new ServiceObjectBuilder<ProgressMethods>(Name, null, null)
				.WithServiceType(Name)
				.WithProperty(PropertyNames.SessionName, SoType.Text, null, null)
				.WithProperty(PropertyNames.Type, SoType.Text, null, null)
				.WithProperty(PropertyNames.TotalNumberOfItemsToProcess, SoType.Number, null, null)
				.WithProperty(PropertyNames.NumberOfItemsProcessed, SoType.Number, null, null)
				.WithProperty(PropertyNames.State, SoType.Text, null, null)
				.WithMethodBuilder(ProgressMethods.GetProgress, MethodType.Read, null, null)
					.WithInput(true, PropertyNames.SessionName)
					.WithInput(true, PropertyNames.Type)
					.WithReturn(PropertyNames.NumberOfItemsProcessed, PropertyNames.TotalNumberOfItemsToProcess, PropertyNames.State)
				.EndMethod();

			progress.Service.Version = "";

			serviceInstance.ServiceObjects.Create(progress.Service);
		}

		private enum ProgressMethods
		{
			GetProgress
		}

		private static class PropertyNames
		{
			public const string SessionName = "SessionName";
			public const string Type = "Type";
			public const string TotalNumberOfItemsToProcess = "TotalNumberOfItemsToProcess";
			public const string NumberOfItemsProcessed = "NumberOfItemsProcessed";
			public const string State = "State";
		}

		#endregion

		#region Methods

		public static void Execute(DeploymentService broker, string method)
		{
			ProgressMethods progressMethod;
			// Enum.TryParse is case-sensitive here and also accepts numeric strings, so "0" parses
			// to GetProgress; any other unknown name throws.
			if (!Enum.TryParse(method, out progressMethod))
				throw new NotImplementedException(String.Format(Resources.MethodNotSupportedError, Name, method));

			switch (progressMethod)
			{
				case ProgressMethods.GetProgress:
					GetProgress(broker);
					break;
			}
		}

		private static void GetProgress(DeploymentService broker)
		{
			var serviceObject = broker.Service.ServiceObjects[Name];

			// These casts assume both inputs arrive as strings; the schema marks both as required
			// inputs.
			var sessionName = (string)serviceObject.Properties[PropertyNames.SessionName].Value;
			var type = (string)serviceObject.Properties[PropertyNames.Type].Value;

			DataTable resultTable = CreateProgressResultTable();

			using (var deploymentManager = broker.GetManagerInstance())
			{
				SessionMode mode;

				// The Type input must name a SessionMode member, for example the member name
				// itself; otherwise an error naming the bad value is thrown.
				if (!Enum.TryParse(type, out mode))
				{
					throw new NotImplementedException(string.Format(Resources.InvalidTypeError, type));
				}

				// A row and result table are set only when the manager reports success; otherwise
				// the package gets no result table.
				if (deploymentManager.GetProgress(sessionName, mode, out var progress))
				{
						resultTable.Rows.Add(progress.ProcessedItemCount, progress.TotalItemCount, progress.State.ToString());
						broker.ServicePackage.ResultTable = resultTable;
				}

				// A recorded error is thrown even when a row was already set.
				if (progress != null && progress.Error != null)
					throw progress.Error;
			}
		}

		/// <summary>
		/// Column order matches the Rows.Add call: processed, total, state.
		/// </summary>
		private static DataTable CreateProgressResultTable()
		{
			return new DataTable
			{
				Columns =
				{
					{ PropertyNames.NumberOfItemsProcessed, typeof(int) },
					{ PropertyNames.TotalNumberOfItemsToProcess, typeof(int) },
					{ PropertyNames.State, typeof(string) }
				}
			};
		}

		#endregion
	}

	#endregion
}
