/*
 * Exposes two service methods over a named deployment session: a per-item list of deployment
 * outcomes and a single-row summary of success and failure counts with a log download URL.
 * DescribeSchema registers the properties and methods with the service instance, and Execute maps
 * the requested method name onto the enum and dispatches. Each method reads SessionName from the
 * broker's service object, opens the session through a manager from the broker, fills a DataTable
 * and hands it to broker.ServicePackage.ResultTable. GetDeploymentLog renders a session's results
 * as CSV or text and is called by FileHandler's log download.
 */
namespace SourceCode.SmartObjects.Services.Deployment
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Linq;
	using System.Text;
	using SourceCode.ComponentModel;
	using SourceCode.Deployment.Management;
	using SourceCode.SmartObjects.Management;
	using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
	using SourceCode.SmartObjects.Services.ServiceSDK.Service;
	using SourceCode.SmartObjects.Services.ServiceSDK.Types;
	using ModelComplexType = SourceCode.ComponentModel.ComplexType;

	/// <summary>
	/// Class used to describe the DeploymentResult Service Object
	/// </summary>
	internal class DeploymentResult
	{
		/// <summary>
		/// The name of service object DeploymentResult
		/// </summary>
		public const string Name = "DeploymentResult";
		public const string SmartObjectType = Name;

		/// <summary>
		/// Property names to use within the <see cref="DeploymentResult"/> service object
		/// </summary>
		private static class PropertyNames
		{
			/// <summary>
			/// These strings serve both as schema property names in DescribeSchema and as DataTable
			/// column names in GetResults and GetSummary, so renaming one changes both.
			/// </summary>
			public const string SessionName = "SessionName";
			public const string ComplexTypeId = "ComplexTypeId";
			public const string DisplayName = "DisplayName";
			public const string ItemName = "ItemName";
			public const string ItemNamespace = "ItemNamespace";
			public const string ItemBaseTypeName = "ItemBaseTypeName";
			public const string ItemBaseTypeNamespace = "ItemBaseTypeNamespace";
			public const string ItemImagePath = "ItemImagePath";
			public const string MessageTypeImagePath = "MessageTypeImagePath";
			public const string Message = "Message";
			public const string SuccessfulDeploymentCount = "SuccessfulDeploymentCount";
			public const string FailedDeploymentCount = "FailedDeploymentCount";
			public const string DeploymentLogDownloadUrl = "DeploymentLogDownloadUrl";
		}

		/// <summary>
		/// supported methods
		/// </summary>
		private enum DeploymentResultMethods
		{
			/// <summary>
			/// The member names are the method names registered by the builder, and Execute matches
			/// incoming names against them case-sensitively.
			/// </summary>
			GetResults,
			GetSummary
		}

		/// <summary>
		/// describe method used to create the service object model
		/// </summary>
		/// <param name="serviceInstance"></param>
		/// <param name="serviceFolders"></param>
		public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
		{
			// SessionName is the only input and is marked required on both methods; GetResults is
			// a List method returning one row per deployment result, while GetSummary is a Read
			// method returning a single row.
			var builder = new ServiceObjectBuilder<DeploymentResultMethods>(Name)
				.WithServiceType(Name)

				.WithProperty(PropertyNames.SessionName, SoType.Text) // Input property

				// Output properties
				.WithProperty(PropertyNames.ComplexTypeId, SoType.Number)
				.WithProperty(PropertyNames.DisplayName, SoType.Text)
				.WithProperty(PropertyNames.ItemName, SoType.Text)
				.WithProperty(PropertyNames.ItemNamespace, SoType.Text)
				.WithProperty(PropertyNames.ItemBaseTypeName, SoType.Text)
				.WithProperty(PropertyNames.ItemBaseTypeNamespace, SoType.Text)
				.WithProperty(PropertyNames.ItemImagePath, SoType.Text)
				.WithProperty(PropertyNames.MessageTypeImagePath, SoType.Text)
				.WithProperty(PropertyNames.Message, SoType.Text)
				.WithProperty(PropertyNames.SuccessfulDeploymentCount, SoType.Number)
				.WithProperty(PropertyNames.FailedDeploymentCount, SoType.Number)
				.WithProperty(PropertyNames.DeploymentLogDownloadUrl, SoType.Text)

				.WithMethodBuilder(DeploymentResultMethods.GetResults, MethodType.List)
				.WithInput(true, PropertyNames.SessionName)
				.WithReturn(
					PropertyNames.ComplexTypeId,
					PropertyNames.DisplayName,
					PropertyNames.ItemName,
					PropertyNames.ItemNamespace,
					PropertyNames.ItemBaseTypeName,
					PropertyNames.ItemBaseTypeNamespace,
					PropertyNames.ItemImagePath,
					PropertyNames.MessageTypeImagePath,
					PropertyNames.Message)
				.EndMethod()
				.WithMethodBuilder(DeploymentResultMethods.GetSummary, MethodType.Read)
				.WithInput(true, PropertyNames.SessionName)
				.WithReturn(
					PropertyNames.SuccessfulDeploymentCount,
					PropertyNames.FailedDeploymentCount,
					PropertyNames.DeploymentLogDownloadUrl)
				.EndMethod();

			builder.Service.Version = "";
			serviceInstance.ServiceObjects.Create(builder.Service);
		}

		/// <summary>
		/// Run the <see cref="DeploymentResult"/> service object
		/// </summary>
		/// <param name="broker"></param>
		/// <param name="method"></param>
		public static void Execute(DeploymentService broker, string method)
		{
			DeploymentResultMethods requestedMethod;

			// Enum.TryParse is called without ignoreCase, so "getresults" throws
			// NotImplementedException; a numeric string such as "1" also parses and selects
			// GetSummary, while a number outside the enum parses but matches no case, so nothing
			// runs.
			if (!Enum.TryParse<DeploymentResultMethods>(method, out requestedMethod)) { throw new NotImplementedException(string.Format(Resources.MethodNotSupportedError, Name, method)); }
			switch (requestedMethod)
			{
				case DeploymentResultMethods.GetResults:
					GetResults(broker);
					break;
				case DeploymentResultMethods.GetSummary:
					GetSummary(broker);
					break;
			}
		}

		/// <summary>
		/// Writes the session's deployment results through a StringWriter into a StringBuilder and
		/// returns the collected text, which FileHandler then Base64-encodes for download.
		/// </summary>
		internal static string GetDeploymentLog(DeploymentService broker, ClientSession clientSession)
		{
			var sb = new StringBuilder();

			using (var log = new System.IO.StringWriter(sb))
			{
				// The format comes from FileHandler's DeploymentLogOutputFormat property, not this
				// object's; only ".csv", compared case-insensitively, selects CSV, and every other
				// value, ".log" included, falls through to the text writer.
				if (((string)broker.Service.ServiceObjects[FileHandler.Name].Properties["DeploymentLogOutputFormat"].Value).Equals(FileHandler.DeploymentLogFileExtensionCsv, StringComparison.OrdinalIgnoreCase))
				{
					var writer = new CSVDeploymentResultWriter();

					writer.WriteResults(log, clientSession.DeploymentResults);
				}
				else
				{
					// Only the text writer receives the session model name, the configured service
					// user name and the current UTC time; the CSV writer receives just the
					// results.
					var writer = new TextDeploymentResultWriter(clientSession.Model.Name, broker.Service.ServiceConfiguration.ServiceAuthentication.UserName, DateTime.UtcNow);

					writer.WriteResults(log, clientSession.DeploymentResults);
				}
			}

			// The StringWriter has been disposed by now, but the StringBuilder it wrote into still
			// holds the full output.
			return sb.ToString();
		}
		#region Methods
		/// <summary>
		/// Get the results of the deployment session
		/// </summary>
		/// <param name="broker"></param>
		private static void GetResults(DeploymentService broker)
		{
			var requestedMethod = DeploymentResultMethods.GetResults.ToString();
			var serviceObject = broker.Service.ServiceObjects[Name];
			var sessionName = (string)serviceObject.Properties[PropertyNames.SessionName].Value;

			// Create result table
			var tb = new DataTable();  // output results datatable 
			// ComplexTypeId is the only typed column; the others default to string, and this
			// column order fixes where positional Rows.Add values land.
			tb.Columns.Add(PropertyNames.ComplexTypeId, typeof(Int32));
			tb.Columns.Add(PropertyNames.DisplayName);
			tb.Columns.Add(PropertyNames.ItemName);
			tb.Columns.Add(PropertyNames.ItemNamespace);
			tb.Columns.Add(PropertyNames.ItemBaseTypeName);
			tb.Columns.Add(PropertyNames.ItemBaseTypeNamespace);
			tb.Columns.Add(PropertyNames.ItemImagePath);
			tb.Columns.Add(PropertyNames.MessageTypeImagePath);
			tb.Columns.Add(PropertyNames.Message);
			using (var manager = broker.GetManagerInstance())
			{
				// The manager and session are disposed only after the loop ends, so every row is
				// copied into the table while the session is open.
				using (var clientSession = Session.OpenSession(manager, sessionName))
				{
					// Fill the data table
					foreach (var deploymentResult in clientSession.DeploymentResults)
					{
						// The source is cast to the model complex type and handed to
						// Checklist.ExtractSourceInformation, which fills the item name, namespace
						// and image out-values below.
						var complexType = deploymentResult.Source as ModelComplexType;
						var itemImagePath = ImagePath.GetReadyStatusImagePath();

						// Only Failed results get the error image; every other status keeps the
						// ready image.
						if (deploymentResult.Result == DeploymentResultStatus.Failed)
						{
							itemImagePath = ImagePath.GetErrorStatusImagePath();
						}

						var itemName = string.Empty;
						var itemNamespace = string.Empty;
						var itemBaseTypeName = string.Empty;
						var itemBaseTypeNamespace = string.Empty;
						var exclude = false;
						string subNamespace = string.Empty;
						var smartFormImage = string.Empty;
						var smartTaskImage = string.Empty;

						Checklist.ExtractSourceInformation(clientSession, complexType, out itemName, out itemNamespace, out itemBaseTypeName, out itemBaseTypeNamespace, out smartFormImage, out smartTaskImage, out subNamespace, out exclude);

						// Rows.Add fills columns by position, not by name, so these nine values
						// must follow the column order added above.
						tb.Rows.Add(
								deploymentResult.Source.Id, // COmplexTypeId
								itemName,                   // itemName
								itemNamespace,              // itemNamespace 
								itemBaseTypeName,           // itemBaseType
								smartFormImage,
								complexType.BaseType.Namespace,      // base type namespace
								itemBaseTypeNamespace,
								itemImagePath,
								deploymentResult.Message);
					}
				}
			}

			// Give results back to broker
			broker.ServicePackage.ResultTable = tb;
		}

		/// <summary>
		/// Get the summary of the deployment session
		/// </summary>
		/// <param name="broker"></param>
		private static void GetSummary(DeploymentService broker)
		{
			var requestedMethod = DeploymentResultMethods.GetSummary.ToString();
			// The input SessionName is read from the property values the broker set on this
			// service object before calling Execute.
			var serviceObject = broker.Service.ServiceObjects[Name];
			var sessionName = (string)serviceObject.Properties[PropertyNames.SessionName].Value;

			// Create result table
			var tb = new DataTable();  // output results datatable 
			// Count returns int, and the DataTable converts each value to the declared UInt32
			// column type when the row is added.
			tb.Columns.Add(PropertyNames.SuccessfulDeploymentCount, typeof(UInt32));
			tb.Columns.Add(PropertyNames.FailedDeploymentCount, typeof(UInt32));
			// The download URL always requests the ".log" extension, which GetDeploymentLog treats
			// as text because only ".csv" selects CSV.
			tb.Columns.Add(PropertyNames.DeploymentLogDownloadUrl);

			using (var manager = broker.GetManagerInstance())
			{
				// Success and Failed are counted in two separate passes, so results with any other
				// status appear in neither count; for example, 3 successes, 1 failure and 1 other
				// result give 3 and 1.
				using (var clientSession = Session.OpenSession(manager, sessionName))
				{
					// Fill the data table
					tb.Rows.Add(
						clientSession.DeploymentResults.Count(x => x.Result == DeploymentResultStatus.Success),
						clientSession.DeploymentResults.Count(x => x.Result == DeploymentResultStatus.Failed),
						FileHandler.GetDeploymentLogDownloadUrl(clientSession.Name, FileHandler.DeploymentLogFileExtensionTxt));
				}
			}

			// Give results back to broker
			broker.ServicePackage.ResultTable = tb;
		}
		#endregion
	}
}
