namespace SourceCode.SmartObjects.Services.Deployment
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Xml;
	using SourceCode.ComponentModel;
	using SourceCode.Deployment.Management;
	using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
	using SourceCode.SmartObjects.Services.ServiceSDK.Service;
	using SourceCode.SmartObjects.Services.ServiceSDK.Types;
	using ModelComplexType = SourceCode.ComponentModel.ComplexType;

	/// <summary>
	/// Class used to describe the FileHanlder Service Object
	/// </summary>
	internal static class FileHandler
	{
		/// <summary>
		/// The name of service object FileHandler
		/// </summary>
		public const string Name = "FileHandler";
		public const string SmartObjectType = Name;
		/// <summary>
		/// The Smart Object GUID
		/// </summary>
		public const string SmartObjectGuid = "371B5438-2CEB-4434-A475-4B62ECB00171";
		/// <summary>
		/// Postfix for deployment log file name
		/// </summary>
		public const string DeploymentLogPostfix = "_log";
		/// <summary>
		/// File extension to be used with deployment log files as .txt
		/// </summary>
		public const string DeploymentLogFileExtensionTxt = ".log";
		/// <summary>
		/// File extension to be used with deployment log files as .csv
		/// </summary>
		public const string DeploymentLogFileExtensionCsv = ".csv";

		/// <summary>
		/// Property names to use within the <see cref="FileHandler"/> service object
		/// </summary>
		private static class PropertyNames
		{
			public const string SessionName = "SessionName";
			public const string DeploymentLogOutputFormat = "DeploymentLogOutputFormat";
			public const string FileContent = "FileContent";
			public const string DeploymentLog = "DeploymentLog";
		}


		/// <summary>
		/// supported methods
		/// </summary>
		private enum FileHandlerMethods
		{
			Download,
			CreateSessionFromFile,
			DownloadDeploymentLog,
		}

		/// <summary>
		/// describe method used to create the service object model
		/// </summary>
		/// <param name="serviceInstance"></param>
		/// <param name="serviceFolders"></param>
		public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
		{
			var builder = new ServiceObjectBuilder<FileHandlerMethods>(Name)
				.WithServiceType(Name)
				.WithProperty(PropertyNames.SessionName, SoType.Text) // Input property
				.WithProperty(PropertyNames.DeploymentLogOutputFormat, SoType.Text) // Input property
				.WithProperty(PropertyNames.FileContent, SoType.Memo) // Output property
				.WithProperty(PropertyNames.DeploymentLog, SoType.Memo) // Output property
				.WithMethodBuilder(FileHandlerMethods.Download, SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Read)
				.WithInput(true, PropertyNames.SessionName)
				.WithReturn(PropertyNames.FileContent)
				.EndMethod()
				.WithMethodBuilder(FileHandlerMethods.DownloadDeploymentLog, SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Read)
				.WithInput(true, PropertyNames.SessionName)
				.WithInput(true, PropertyNames.DeploymentLogOutputFormat)
				.WithReturn(PropertyNames.DeploymentLog)
				.EndMethod()
				.WithMethodBuilder(FileHandlerMethods.CreateSessionFromFile, SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Create)
				.WithInput(true, PropertyNames.SessionName)
				.WithInput(true, PropertyNames.FileContent)
				.EndMethod() as ServiceObjectBuilder<FileHandlerMethods>;

			builder.Service.Version = "";
			serviceInstance.ServiceObjects.Create(builder.Service);
		}

		/// <summary>
		/// Run the <see cref="FileHandler"/> service object
		/// </summary>
		/// <param name="broker"></param>
		/// <param name="method"></param>
		public static void Execute(DeploymentService broker, string method)
		{
			FileHandlerMethods requestedMethod;

			// Method names are parsed case-insensitively, so "download" and "Download" both work.
			// An unknown name throws NotImplementedException.
			if (!Enum.TryParse<FileHandlerMethods>(method, true, out requestedMethod)) { throw new NotImplementedException(string.Format(Resources.MethodNotSupportedError, Name, method)); }
			switch (requestedMethod)
			{
				case FileHandlerMethods.Download:
					Download(broker);
					break;
				case FileHandlerMethods.DownloadDeploymentLog:
					DownloadDeploymentLog(broker);
					break;
				case FileHandlerMethods.CreateSessionFromFile:
					CreateSessionFromFile(broker);
					break;
			}
		}

		/// <summary>
		/// Url to download a serialized deployment session
		/// </summary>
		/// <param name="sessionName"></param>
		/// <returns></returns>
		internal static string GetDownloadUrl(string sessionName)
		{
			// Both values are URI-escaped so that spaces or '&' in a session name cannot break the
			// query string. _ReturnProperty names the property whose value is served as the file.
			return "/File.ashx?_SOID=" + Uri.EscapeDataString(SmartObjectGuid) + "&" +
				PropertyNames.SessionName + "=" + Uri.EscapeDataString(sessionName) + "&_ReturnProperty=FileContent&_controlType=file";
		}

		/// <summary>
		/// Url to download a serialized deployment session
		/// </summary>
		/// <param name="clientSession"></param>
		/// <returns></returns>
		internal static string GetDownloadUrl(ClientSession clientSession)
		{
			return GetDownloadUrl(clientSession.Name);
		}

		/// <summary>
		/// Url to download deployment session log
		/// </summary>
		/// <param name="sessionName"></param>
		/// <param name="extension"></param>
		/// <returns></returns>
		internal static string GetDeploymentLogDownloadUrl(string sessionName, string extension)
		{
			// For session "My Deploy" and ".log", the query ends with
			// SessionName=My%20Deploy&DeploymentLogOutputFormat=.log&_ReturnProperty=DeploymentLog&_controlType=file.
			return "/File.ashx?_SOID=" + Uri.EscapeDataString(SmartObjectGuid) + "&" +
				PropertyNames.SessionName + "=" + Uri.EscapeDataString(sessionName) + "&" +
				PropertyNames.DeploymentLogOutputFormat + "=" + Uri.EscapeDataString(extension) + "&_ReturnProperty=DeploymentLog&_controlType=file";
		}

		#region Service Methods
		private static void CreateSessionFromFile(DeploymentService broker)
		{
			var requestedMethod = FileHandlerMethods.Download.ToString();
			var directoryServiceObject = broker.Service.ServiceObjects[Name];
			var sessionName = (string)directoryServiceObject.Properties[PropertyNames.SessionName].Value;
			var fileContent = (string)directoryServiceObject.Properties[PropertyNames.FileContent].Value;
			// File content contains a serialized manifest
			// In the XML <file><content> element
			string content = null;

			using (XmlReader oSrc = XmlReader.Create(new System.IO.StringReader(fileContent)))
			{
				oSrc.MoveToContent();
				// If there is no content element, content stays null. Convert.FromBase64String
				// then throws before any session is created.
				if (oSrc.ReadToFollowing("content"))
				{
					if (oSrc.Read())
					{
						content = oSrc.Value;
					}
				}
			}


			using (var manager = broker.GetManagerInstance())
			{
				using (var inputStream = new MemoryStream(Convert.FromBase64String(content)))
				{
					// The session is created from the decoded package bytes. Setting
					// DisconnectOnClose before the using block ends makes disposal release the
					// session from this connection.
					using (var clientSession = manager.CreateSession(sessionName, inputStream))
					{
						// This will cause the current client connection to release the session when it is complete.
						clientSession.DisconnectOnClose = true;
					}
				}
			}

			// Give results back to broker
			broker.ServicePackage.ResultTable = null;
		}

		/// <summary>
		/// Download the serialized deployment session
		/// </summary>
		/// <param name="broker"></param>
		private static void Download(DeploymentService broker)
		{
			var requestedMethod = FileHandlerMethods.Download.ToString();
			var sessionName = broker.Service.ServiceObjects[Name].Properties[PropertyNames.SessionName].Value.ToString();

			// Create result table
			var tb = new DataTable();  // output results datatable 
			tb.Columns.Add(PropertyNames.FileContent);

			using (var manager = broker.GetManagerInstance())
			{
				using (var clientSession = Session.OpenSession(manager, OpenSessionOptions.Model, sessionName))
				{

					// Remove BAPI instances and SmartObject Association complex types
					// they are technically not deployable and cause issues on export/import
					var bapiTypes = new List<ITypedItem>();
					// Matches are collected first and removed afterwards, because removing from
					// Members while enumerating it would break the enumeration.
					foreach (var member in clientSession.Model.Members.OfType<ModelComplexType>().Where(item => item.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects") && item.Exclude))
					{
						bapiTypes.Add(member);
					}
					foreach (var type in bapiTypes)
					{
						clientSession.Model.Members.Remove(type);
					}

					var excludeTypes = new List<ModelComplexType>();
					// An association is kept only when at least one typed property reference
					// points to a complex type in this model that is not flagged SystemTypes.
					// Associations without such a reference, including ones with no references at
					// all, are removed.
					foreach (var member in clientSession.Model.Members.OfType<ModelComplexType>().Where(item => item.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects")))
					{
						bool removeType = true;
						// Iterate through smart object associations, check if they reference a complex type not part of the manifest
						// If they do, just remove it because it's no longer relevant and will cause exceptions when trying to import
						foreach (var refNode in member.References.OfType<PropertyRef>().Where(x => x.Target is ITypedItem))
						{
							var refTarget = refNode.Target as ITypedItem;
							if (refTarget != null)
							{
								var model = clientSession.Model;
								var models = model.Members.OfType<ModelComplexType>();
								// The match uses both Name and Namespace, so a type with the same
								// name in another namespace does not count.
								var where = models.Where(item => (item.Name == refTarget.Name && item.Namespace == refTarget.Namespace));
								var complexType = where.FirstOrDefault();
								if (complexType != null)
								{
									// it is a reference to a type that is being deployed from this manifest so it should stay 
									if (!complexType.Flags.Contains(ComplexTypeFlags.System))
									{
										removeType = false;
										break;
									}
								}
							}
						}

						if (removeType)
						{
							excludeTypes.Add(member);
						}

					}
					foreach (var type in excludeTypes)
					{
						clientSession.Model.Members.Remove(type);
					}

					var file = new MemoryStream();
					clientSession.Model.Save(file);

					// Return file from service
					file.Seek(0, SeekOrigin.Begin);

					// ToArray copies the whole buffer regardless of the stream position, so the
					// preceding Seek does not change the exported bytes.
					var exportString = Convert.ToBase64String(file.ToArray());


					var exportedFileSb = new StringBuilder();
					XmlWriterSettings xmlSettings = new XmlWriterSettings();
					xmlSettings.OmitXmlDeclaration = true;
					xmlSettings.Encoding = Encoding.UTF8;

					using (var writer = XmlWriter.Create(exportedFileSb, xmlSettings))
					{
						writer.WriteStartElement("file");
						// Spaces become underscores in the file name, so session "My Deploy"
						// downloads as "My_Deploy.kspx".
						writer.WriteElementString("name", clientSession.Name.Replace(' ', '_') + ".kspx");
						writer.WriteElementString("content", exportString);
						writer.WriteEndElement();
					}

					tb.Rows.Add(exportedFileSb.ToString());
				}
			}

			// Give results back to broker
			broker.ServicePackage.ResultTable = tb;
		}

		/// <summary>
		/// Download deployment session log
		/// </summary>
		/// <param name="broker"></param>
		private static void DownloadDeploymentLog(DeploymentService broker)
		{
			var requestedMethod = FileHandlerMethods.DownloadDeploymentLog.ToString();
			var serviceObject = broker.Service.ServiceObjects[Name];
			var sessionName = (string)serviceObject.Properties[PropertyNames.SessionName].Value;
			var logOutputFormatExtension = (string)serviceObject.Properties[PropertyNames.DeploymentLogOutputFormat].Value;

			// Create result table
			var tb = new DataTable();  // output results datatable 
			// The DeploymentLog column receives one row holding the XML envelope, not the raw log
			// text.
			tb.Columns.Add(PropertyNames.DeploymentLog);

			using (var manager = broker.GetManagerInstance())
			{
				// Only the deployment results are loaded for this session, which is all the log
				// writers read besides the model name.
				using (var clientSession = Session.OpenSession(manager, OpenSessionOptions.DeploymentResults, sessionName))
				{
					var exportedFileSb = new StringBuilder();
					XmlWriterSettings xmlSettings = new XmlWriterSettings();
					xmlSettings.OmitXmlDeclaration = true;
					xmlSettings.Encoding = Encoding.UTF8;
					// The log text is UTF-8 encoded and then base64-encoded, so any characters it
					// contains survive inside the XML content element.
					var exportString = Convert.ToBase64String(Encoding.UTF8.GetBytes(DeploymentResult.GetDeploymentLog(broker, clientSession)));

					using (var writer = XmlWriter.Create(exportedFileSb, xmlSettings))
					{
						writer.WriteStartElement("file");
						// The file extension is chosen from the same property that
						// GetDeploymentLog reads to pick the writer, so the name and the content
						// format agree. A null format value throws here. For session "S" with
						// ".csv", the file is named "S_log.csv", and any other value gives
						// "S_log.log".
						if (logOutputFormatExtension.Equals(FileHandler.DeploymentLogFileExtensionCsv, StringComparison.OrdinalIgnoreCase))
						{
							writer.WriteElementString("name", clientSession.Name + FileHandler.DeploymentLogPostfix + FileHandler.DeploymentLogFileExtensionCsv);
						}
						else
						{
							writer.WriteElementString("name", clientSession.Name + FileHandler.DeploymentLogPostfix + FileHandler.DeploymentLogFileExtensionTxt);
						}

						writer.WriteElementString("content", exportString);
						writer.WriteEndElement();
					}

					tb.Rows.Add(exportedFileSb.ToString());
				}
			}

			// Give results back to broker
			broker.ServicePackage.ResultTable = tb;
		}
		#endregion
	}
}
