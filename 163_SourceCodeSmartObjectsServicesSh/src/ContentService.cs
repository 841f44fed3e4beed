/*
 * Exposes SharePoint site content through a service broker that both describes and runs
 * SmartObject methods. GetConfigSection registers the configuration keys with their defaults.
 * DescribeSchema reads them into Settings, opens a client context on the site, has SmoSPWeb build
 * the service objects, then names the service from the site title and host. Execute reads the
 * settings again, opens a context, and passes the called method to the list item, document,
 * document set or taxonomy handler picked by the object's "Type" property; the handler's table
 * becomes the result. Failures are added to ServicePackage messages and mark the package
 * unsuccessful.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Common;
using SourceCode.Web.Utilities;
using Field = Microsoft.SharePoint.Client.Field;
using FieldCollection = Microsoft.SharePoint.Client.FieldCollection;
using List = Microsoft.SharePoint.Client.List;
using ListCollection = Microsoft.SharePoint.Client.ListCollection;

namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
	public class ContentService : ServiceAssemblyBase
	{
		#region constants

		private const string AssignmentOperator = " = ";
		private const string LogicalOperation = " AND ";
		private const string NullMarker = "NULL";
		private const string Separator = ", ";
		private const string VariableMarker = "@";
		private const string ObjectDelimeterLeft = "[";
		private const string ObjectDelimeterRight = "]";
		private const string DataType = "DataType";
		private const string ReplaceChar = "_";

		#endregion constants

		#region global object

		/// <summary>
		/// Shared state for one call: getConfiguration fills it before any context is opened, and
		/// describeObjects adds SiteTitle, which setupService then reads.
		/// </summary>
		internal Settings Settings = new Settings();

		#endregion global object

		#region constructor(s)

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentService"/> class.
		/// </summary>
		public ContentService() { }

		#endregion constructor(s)

		#region public implementation

		#region DescribeSchema

		/// <summary>
		/// Order matters: describeObjects needs the URL and credentials from getConfiguration, and
		/// setupService needs the SiteTitle set by describeObjects. Any exception is logged and
		/// IsSuccessful set to false, but the XML is still returned.
		/// </summary>
		public override string DescribeSchema()
		{
			try
			{
				getConfiguration();
				describeObjects();
				setupService();

				ServicePackage.IsSuccessful = true;
			}
			catch (Exception ex)
			{
				ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
				ServicePackage.IsSuccessful = false;
			}

			return ToXml();
		}

		/// <summary>
		/// Gets the configuration section.
		/// </summary>
		/// <returns></returns>
		public override string GetConfigSection()
		{
			try
			{
				// A failure here is only logged; the base section is returned either way.
				setupConfiguration();
			}
			catch (Exception ex)
			{
				ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
			}

			return base.GetConfigSection();
		}

		#endregion DescribeSchema

		#region Execute

		public override void Execute()
		{
			try
			{
				ServiceObject serviceObject = Service.ServiceObjects[0]; //we know there is only 1 serviceObject being called
				Method method = serviceObject.Methods[0]; //we know there is only 1 method being callled

				//initialize input / return variables
				Property[] inputs = new Property[method.InputProperties.Count];
				Property[] returns = new Property[method.ReturnProperties.Count];

				// Looks up each property by the name the method lists, so inputs[i] lines up with
				// method.InputProperties[i]; returns are filled the same way.
				for (int i = 0; i < method.InputProperties.Count; i++)
				{
					inputs[i] = serviceObject.Properties[method.InputProperties[i]];
				}
				for (int r = 0; r < method.ReturnProperties.Count; r++)
				{
					returns[r] = serviceObject.Properties[method.ReturnProperties[r]];
				}

				// Settings are reloaded on every call, before execute opens a context with them.
				getConfiguration();

				execute(inputs, method.Validation.RequiredProperties, returns, method, serviceObject);

				ServicePackage.IsSuccessful = true;
			}
			catch (Exception ex)
			{
				ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
				ServicePackage.IsSuccessful = false;
			}
		}

		/// <summary>
		/// Extends this instance.
		/// </summary>
		public override void Extend()
		{
		}

		#endregion Execute

		#endregion public implementation

		#region private

		#region private functions

		#region getConfiguration

		/// <summary>
		/// Keys read with true throw ArgumentNullException when missing; the rest come back as an
		/// empty string. Of those, only TermStoreId handles empty, mapping it to Guid.Empty; the
		/// others go through bool.Parse or int.Parse and so need a value.
		/// </summary>
		private void getConfiguration()
		{
			string id = getServiceConfigurationValue(Resources.TermStoreId, false);
			Settings.SiteUrl = getServiceConfigurationValue(Resources.SiteUrl, true);
			// Comes from the file version of the running assembly, not from configuration.
			Settings.Version = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
			Settings.Dynamic = bool.Parse(getServiceConfigurationValue(Resources.Dynamic, true));
			Settings.Office365 = bool.Parse(getServiceConfigurationValue(Resources.Office365, false));
			Settings.ServiceTimeOut =
				int.Parse(getServiceConfigurationValue(Resources.ServiceTimeOut, true));
			Settings.IncludeHiddenLists =
				bool.Parse(getServiceConfigurationValue(Resources.IncludeHiddenLists, false));
			Settings.IncludeHiddenLibraries =
				bool.Parse(getServiceConfigurationValue(Resources.IncludeHiddenLibraries, false));
			Settings.DocumentsThrottle =
				int.Parse(getServiceConfigurationValue(Resources.ThrottleDocuments, false));
			Settings.ListItemsThrottle =
				int.Parse(getServiceConfigurationValue(Resources.ThrottleListItems, false));
			Settings.UseInternalFieldNames =
				bool.Parse(getServiceConfigurationValue(Resources.UseInternalFieldNames, false));
			Settings.ParseLookupFieldValues =
				bool.Parse(getServiceConfigurationValue(Resources.ParseLookupFieldValues, false));
			Settings.TermStoreId = string.IsNullOrEmpty(id) ? Guid.Empty : new Guid(id);
			Settings.LocaleId =
				int.Parse(getServiceConfigurationValue(Resources.DefaultLocaleId, true));

			// Credentials are reset on each call, so outside SSO and Static modes Username stays
			// empty and initializeContext uses the constructor without credentials.
			Settings.Username = "";
			Settings.Password = null;

			//set the username and password
			if (Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode.Equals(SourceCode.SmartObjects.Services.ServiceSDK.Types.AuthenticationMode.SSO) ||
				Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode.Equals(SourceCode.SmartObjects.Services.ServiceSDK.Types.AuthenticationMode.Static))
			{
				if (Service.ServiceConfiguration.ServiceAuthentication.UserName.Contains(":"))
				{
					// Keeps only the text after the first colon and before any second: "a:b" gives
					// "b", "a:b:c" also gives "b".
					Settings.Username = Service.ServiceConfiguration.ServiceAuthentication.UserName.Split(':')[1];
				}
				else
				{
					Settings.Username = Service.ServiceConfiguration.ServiceAuthentication.UserName;
				}

				Settings.Password = K2SecureString.FromString(Service.ServiceConfiguration.ServiceAuthentication.Password);
			}

		}

		/// <summary>
		/// Gets a service configuration value.
		/// </summary>
		/// <param name="serviceConfigObjectName"></param>
		/// <param name="throwExceptionIfNull"></param>
		/// <returns></returns>
		private string getServiceConfigurationValue(string serviceConfigObjectName, bool throwExceptionIfNull)
		{
			// Missing key: throws when the caller marks it required, otherwise returns
			// string.Empty.
			if (Service.ServiceConfiguration[serviceConfigObjectName] == null)
			{
				if (throwExceptionIfNull)
				{
					throw new ArgumentNullException(serviceConfigObjectName);
				}

				return string.Empty;
			}

			return Service.ServiceConfiguration[serviceConfigObjectName].ToString();
		}
		#endregion getConfiguration

		#region setupConfiguration

		/// <summary>
		/// Each key is added with its name, a boolean flag and a default value.
		/// </summary>
		private void setupConfiguration()
		{
			Service.ServiceConfiguration.Add(Resources.SiteUrl, true,
				"http://");
			Service.ServiceConfiguration.Add(Resources.Dynamic, true, "false");
			Service.ServiceConfiguration.Add(Resources.Office365, true, "false");
			// In milliseconds as initializeContext passes it to the context: 120000 is two
			// minutes.
			Service.ServiceConfiguration.Add(Resources.ServiceTimeOut, true, "120000");
			Service.ServiceConfiguration.Add(Resources.IncludeHiddenLists, false, "false");
			Service.ServiceConfiguration.Add(Resources.IncludeHiddenLibraries, false, "false");
			Service.ServiceConfiguration.Add(Resources.ThrottleDocuments, true, "50");
			Service.ServiceConfiguration.Add(Resources.ThrottleListItems, true, "2000");
			Service.ServiceConfiguration.Add(Resources.UseInternalFieldNames, false, "false");
			Service.ServiceConfiguration.Add(Resources.ParseLookupFieldValues, false, "true");
			Service.ServiceConfiguration.Add(Resources.TermStoreId, false, string.Empty);
			// Defaults to the server's current culture, e.g. 1033 under en-US.
			Service.ServiceConfiguration.Add(Resources.DefaultLocaleId, false,
				System.Globalization.CultureInfo.CurrentCulture.LCID.ToString());
		}
		#endregion setupConfiguration

		#region setupService

		private void setupService()
		{
			// Only spaces in the title are replaced. A title "Team Site" on host "srv01" gives
			// "Team_Site_srv01_Content". new Uri throws if SiteUrl is not absolute.
			Service.Name = string.Format("{0}_{1}_Content", Settings.SiteTitle.Replace(" ", "_"), new Uri(Settings.SiteUrl).Host);
			Service.MetaData.DisplayName = string.Format("{0} ({1})", Settings.SiteTitle, Settings.SiteUrl);
			Service.MetaData.Description = Resources.Service_Description;
		}
		#endregion setupService

		#region describeObjects

		private void describeObjects()
		{
			// The context lives only while SmoSPWeb reads the title and creates the service
			// objects, and is disposed afterwards.
			using (SourceCode.SharePoint.Client.Context context = initializeContext(Settings.SiteUrl))
			{
				SmoSPWeb web = new SmoSPWeb(this, context);

				Settings.SiteTitle = web.Title;

				web.CreateServiceObjects();
			}
		}

		#endregion describeObjects

		#region execute

		/// <summary>
		/// Opens a context for the URL chosen below and hands the inputs, required list, returns
		/// and method to the handler for the object's type.
		/// </summary>
		private void execute(Property[] inputs, RequiredProperties required, Property[] returns, Method method, ServiceObject serviceObject)
		{
			//NOTE: overriding the sitecollection Url here if required..
			string siteurl = ServiceObjectHelper.GetMethodParameterValue("SiteUrl", method.MethodParameters, string.Empty);

			// if dynamic is false then what are we going to do with a dynamic paramater
			if (!Settings.Dynamic && string.IsNullOrEmpty(siteurl))
			{
				siteurl = Settings.SiteUrl;
			}

			using (SourceCode.SharePoint.Client.Context context = initializeContext(siteurl))
			{
				try
				{
					// A type matching no case leaves ResultTable unchanged and raises no error.
					string type = serviceObject.MetaData.ServiceProperties["Type"].ToString();

					serviceObject.Properties.FormatProperties();

					switch (type)
					{
						case "ListItem":
							SmoSPListItem item = new SmoSPListItem(this, context, serviceObject);
							ServicePackage.ResultTable = item.Execute(inputs, required, returns, method);
							break;
						case "Document":
							SmoSPDocument document = new SmoSPDocument(this, context, serviceObject);
							ServicePackage.ResultTable = document.Execute(inputs, required, returns, method);
							break;
						case "DocumentSet":
							SmoSPDocumentSet set = new SmoSPDocumentSet(this, context, serviceObject);
							ServicePackage.ResultTable = set.Execute(inputs, required, returns, method);
							break;
						case "Taxonomy":
							SmoSPTaxonomy taxonomy = new SmoSPTaxonomy(this, context, serviceObject); ;
							ServicePackage.ResultTable = taxonomy.Execute(inputs, required, returns, method);
							break;
					}
				}
				catch (Exception ex)
				{
					// Logs the inner message when there is one, since it usually carries the
					// detail. The rethrow then reaches Execute, which logs the outer message as
					// well.
					if (ex.InnerException == null)
					{
						ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
					}
					else
					{
						ServicePackage.ServiceMessages.Add(ex.InnerException.Message, MessageSeverity.Error);
					}

					throw;
				}
			}
		}

		/// <summary>
		/// Initializes the context.
		/// </summary>
		/// <returns></returns>
		private SourceCode.SharePoint.Client.Context initializeContext(string siteUrl)
		{
			SourceCode.SharePoint.Client.Context context = null;

			try
			{
				// A non-empty Username selects the credentialed constructor, which also takes the
				// Office365 flag.
				if (Settings.Username.Length > 0)
				{
					context = new SourceCode.SharePoint.Client.Context(
						siteUrl,
						Settings.Username,
						Settings.Password, Settings.Office365, Settings.ServiceTimeOut);
				}
				else
				{
					context = new SourceCode.SharePoint.Client.Context(
						siteUrl,
						Settings.ServiceTimeOut);
				}
			}
			catch (Exception ex)
			{
				// The new message lists URL, username (or the blank label) and the first error's
				// message. Only that message is kept, not the original exception.
				StringBuilder msgbuilder = new StringBuilder(Resources.error_ContextInitializationFailed)
					.Append(Environment.NewLine)
					.Append(string.Format(Resources.error_Url,
										  string.IsNullOrEmpty(siteUrl)
											  ? Resources.label_Blank
											  : siteUrl))
					.Append(Environment.NewLine)
					.Append(string.Format(Resources.error_Username,
										  string.IsNullOrEmpty(Settings.Username)
											  ? Resources.label_Blank
											  : Settings.Username))
					.Append(Environment.NewLine)
					.Append(Environment.NewLine)
					.Append(string.Format(Resources.error_ErrorDetails, ex.Message));
				throw new Exception(msgbuilder.ToString());
			}

			// The caller owns the context and disposes it with its using block.
			return context;
		}

		#endregion execute

		#endregion private functions
		#endregion private
	}
}
