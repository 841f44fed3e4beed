/*
 * Relays web designer requests to a management server and returns its answers as strings, mostly
 * XML. Nearly every public method follows one path: GetManager opens a new connection using the
 * host connection string, ExecuteFrameworkMethod is called with the calling method's own name and
 * its arguments, the connection is disposed, and the result is cast to string. The server-calling
 * methods catch exceptions and turn them into an Error element through BuildErrorFromException.
 * Some of them map socket error code 10061 to the Resources.K2Server text instead.
 * CollectDesignerAddins and CollectDesignerData first build a string dictionary from input XML,
 * the query string and app settings, and pass it through SharePoint15.Methods before calling the
 * server. CollectSearchData, InitializeForm, ValidateForm, SoftwareImpromentProgram and GetGuides
 * answer without GetManager.
 */
namespace SourceCode.WebDesigner.Framework.Forms
{
	using System;
	using System.Collections.Specialized;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Compression;
	using System.Linq;
	using System.Security.Principal;
	using System.Text;
	using System.Web.UI;
	using System.Xml;
	using System.Xml.Linq;
	using System.Xml.XPath;
	using System.Configuration;
	using System.Reflection;
	using System.Xml.Serialization;
	/// <summary>
	/// Holds no open connection between calls; its only state is the connection string and the
	/// frameworkBase instance, both created when a Methods object is constructed. The connection
	/// string is read from the HostServerConnectionString app setting at that time, or is empty
	/// when the setting is missing.
	/// </summary>
	public class Methods
	{
		/// <summary>
		/// Created once per Methods instance and used only by GetGuides, which calls it directly
		/// instead of going through a server connection.
		/// </summary>
		private SourceCode.WebDesigner.FrameworkForms.FrameworkBase frameworkBase = new SourceCode.WebDesigner.FrameworkForms.FrameworkBase();
		
		/// <summary>
		/// The host server's connection
		/// </summary>
		private string _hostServerConn = ConfigurationManager.AppSettings["HostServerConnectionString"] != null ? ConfigurationManager.AppSettings["HostServerConnectionString"].ToString() : string.Empty;
		/// <summary>
		/// GetManager reads the backing field at the moment of each call, so a value set here
		/// redirects every later call on this instance. GetProcessRightsFromServer, Buildprocess
		/// and SaveStartRights also send the same string to the server as a payload argument.
		/// </summary>
		public string HostServerConnection
		{
			get
			{
				return _hostServerConn;
			}
			set
			{
				_hostServerConn = value;
			}
		}

		/// <summary>
		/// Builds Error message out of an exception.
		/// </summary>
		/// <param name="exception"></param>
		/// <returns></returns>
		public static string BuildErrorFromException(Exception exception)
		{
			// Recursion walks down the InnerException chain, so only the innermost message is
			// reported and every outer message is dropped. For example, a wrapper exception around
			// one whose message is "disk full" yields <Error><![CDATA[disk full]]></Error>.
			if (exception.InnerException != null)
			{
				return BuildErrorFromException(exception.InnerException);
			}

			StringBuilder builder = new StringBuilder();
			// The StringWriter writes into builder. Disposing both writers at the end of their
			// using blocks leaves builder's content in place, so reading it after the blocks
			// returns the complete element.
			using (StringWriter stringWriter = new StringWriter(builder))
			{
				using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
				{
					xmlWriter.WriteStartElement("Error");
					// The message goes into a CDATA section, so characters such as < and & appear
					// as written instead of as entities. This is different from the 10061
					// branches, which escape their text.
					xmlWriter.WriteCData(exception.Message.ToString());
					xmlWriter.WriteEndElement();
				}
			}
			// No XML declaration is written because WriteStartDocument is never called, so the
			// result is just the single Error element.
			return builder.ToString();
		}

		/// <summary>
		/// Sends the identity's Name string, not the identity object, along with the raw query
		/// string. A null userIdentity raises NullReferenceException inside the try and comes back
		/// as Error XML.
		/// </summary>
		public string GetLoggedInUserName(IIdentity userIdentity, string queryString)
		{
			string outputData = "";
			try
			{
				// GetManager is called inside the try, so failures while constructing or opening
				// the connection are caught below. The using disposes manager.Connection when the
				// block ends, whether the call succeeds or throws.
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// MethodInfo.GetCurrentMethod().Name evaluates to "GetLoggedInUserName", and
					// that name selects the server operation. Renaming this public method
					// therefore changes what the server is asked to run. The "as string" cast
					// yields null when the server returns anything other than a string.
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, userIdentity.Name, queryString) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				// Only a SocketException whose ErrorCode is 10061 gets the fixed
				// Resources.K2Server text. Every other socket error code is reported with its
				// innermost exception message like any other failure.
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					// Setting InnerText escapes markup in the resource text. For example, a text
					// "A & B" becomes <Error>A &amp; B</Error>, unlike the CDATA form
					// BuildErrorFromException produces.
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				// Catches everything not handled above, including XML and argument errors, so
				// callers get a string back from the server call instead of an exception.
				outputData = BuildErrorFromException(ex);
			}
			// Returns the server's string, null when the server result is not a string, or the
			// Error XML from one of the catch blocks.
			return outputData;

		}

		/// <summary>
		/// Uses the same pipeline as GetLoggedInUserName. The caller's user name and InputData are
		/// forwarded unchanged as two strings, and the server operation is selected by the name
		/// "CheckAccess".
		/// </summary>
		public string CheckAccess(IIdentity userIdentity, string InputData)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, userIdentity.Name, InputData) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				// Same 10061 mapping as above, so a refused connection reports the
				// Resources.K2Server text instead of the socket message.
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Expects inputData to be XML whose root element has Property children, each with Name and
		/// Value elements. It builds a dictionary holding AutoConfigure and ContextType, lets the
		/// SharePoint15 hook see it, optionally adds IsAnyFormsInCategory, and sends only the
		/// dictionary to the server.
		/// </summary>
		public string CollectDesignerAddins(Page Page, string inputData)
		{
			string outputData = "";
			try
			{
				// Initialize params collection
				Dictionary<string, string> paramList = new Dictionary<string, string>();

				// Load the XML data in the input parameter as an xml element
				System.Xml.Linq.XElement xml = System.Xml.Linq.XElement.Parse(inputData);

				// Read out the context type value, we need this 
				string contextType = xml.Elements("Property").SingleOrDefault(x => string.Equals(x.Element("Name").Value, "ContextType")).Element("Value").Value; ;

				// Get the workflow name
				System.Xml.Linq.XNode workflowName = xml.XPathSelectElement("Property[Name='WorkflowName']");

				// Only the presence of a ProcessId Property counts, whatever its Value, even an
				// empty one. For example, a root containing
				// <Property><Name>ProcessId</Name><Value>12</Value></Property> gives AutoConfigure
				// "false"; without that property it is "true".
				if (xml.XPathSelectElement("Property[Name='ProcessId']") != null)
				{
					paramList.Add("AutoConfigure", "false");
				}
				else
				{
					paramList.Add("AutoConfigure", "true");
				}

				// contextType comes from SingleOrDefault above. A missing ContextType property
				// makes the following .Element call throw NullReferenceException, and two
				// ContextType properties throw InvalidOperationException. Both end in the general
				// catch as Error XML.
				paramList.Add("ContextType", contextType);
				// The dictionary is passed by reference, so any entries the SharePoint15 hook adds
				// are included in what the server receives. The hook also gets the raw input XML.
				SharePoint15.Methods.CollectDesignerAddinsForSharePoint(Page, paramList, inputData);

				var addFormData = xml.XPathSelectElement("Property[Name='IsAnyFormsInCategory']");
				// The key is added only when the property exists; otherwise it is omitted rather
				// than sent empty.
				if (addFormData != null)
				{
					// Dictionary.Add throws ArgumentException if the key already exists, so
					// IsAnyFormsInCategory must not have been added earlier, including by the
					// SharePoint15 hook. Such a failure would surface as Error XML.
					paramList.Add("IsAnyFormsInCategory", addFormData.Element("Value").Value);
				}

				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// This call uses the overload that takes only the dictionary, so no user name
					// or raw input is sent with it.
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, paramList) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Builds one dictionary from the page URL, selected query-string values, the signed-in
		/// identity and app settings, plus a second dictionary of version exceptions from
		/// configuration. It sends both to the server after the SharePoint15 hook has seen the
		/// first.
		/// </summary>
		public string CollectDesignerData(Page Page)
		{
			string outputData = "";
			try
			{
				Dictionary<string, string> paramList = new Dictionary<string, string>();
				// The whole URL, query string included, is lowercased so the search for the page
				// name below matches regardless of case.
				string url = Page.Request.Url.ToString().ToLower();
				// Keeps everything before the page segment. For example, …/a/WebDesigner.aspx?id=5
				// becomes …/a. If the segment is absent, IndexOf returns -1, Substring throws
				// ArgumentOutOfRangeException, and the method returns Error XML.
				url = url.Substring(0, url.IndexOf("/webdesigner.aspx"));
				paramList.Add("SiteUrl", url);

				// Read out querystring
				if (!(string.IsNullOrEmpty(Page.Request.QueryString["ReadOnly"])))
				{
					// Query values are copied verbatim and only when non-empty. QueryString
					// lookups ignore case, so "readonly=1" is found too.
					paramList.Add("ReadOnly", Page.Request.QueryString["ReadOnly"]);
				}
				if (!(string.IsNullOrEmpty(Page.Request.QueryString["ProcessId"])))
				{
					paramList.Add("ProcessId", Page.Request.QueryString["ProcessId"]);
				}
				// Id is added even when the id parameter is absent, in which case its value is
				// null; Dictionary accepts null values.
				paramList.Add("Id", Page.Request.QueryString["id"]);

				if (!(string.IsNullOrEmpty(Page.Request.QueryString["ObjectId"])))
				{
					paramList.Add("ObjectId", Page.Request.QueryString["ObjectId"]);
				}

				// Read from "categoryid" but stored under the key "CategoryId"; the server sees
				// only the dictionary key.
				if(!string.IsNullOrEmpty(Page.Request.QueryString["categoryid"]))
				{
					paramList.Add("CategoryId", Page.Request.QueryString["categoryid"]);
				}
					
				Page.Server.UrlDecode(Page.Request.QueryString.ToString());

				// Get the current logged in user
				paramList.Add("LoggedInUser", Page.User.Identity.Name);

				// The "share" query value is stored under the key "ShareType".
				if (!(string.IsNullOrEmpty(Page.Request.QueryString["share"])))
				{
					paramList.Add("ShareType", Page.Request.QueryString["share"]);
				}

				if (!(string.IsNullOrEmpty(Page.Request.QueryString["WorkflowName"])))
				{
					paramList.Add("WorkflowName", Page.Request.QueryString["WorkflowName"]);
				}

				if (!(string.IsNullOrEmpty(Page.Request.QueryString["NameReadOnly"])))
				{
					paramList.Add("NameReadOnly", Page.Request.QueryString["NameReadOnly"]);
				}

				if (!(string.IsNullOrEmpty(Page.Request.QueryString["FormRequired"])))
				{
					paramList.Add("FormRequired", Page.Request.QueryString["FormRequired"]);
				}

				if (!(string.IsNullOrEmpty(Page.Request.QueryString["DataFields"])))
				{
					paramList.Add("DataFields", Page.Request.QueryString["DataFields"]);
				}

				if (!(string.IsNullOrEmpty(Page.Request.QueryString["TemplateName"])))
				{
					paramList.Add("TemplateName", Page.Request.QueryString["TemplateName"]);
				}

				if (ConfigurationManager.AppSettings["SecurityAssembly"] != null)
				{
					// App settings are tested only for null, so a setting defined with an empty
					// value is still copied, unlike the query-string checks that use
					// IsNullOrEmpty.
					paramList.Add("SecurityAssembly", ConfigurationManager.AppSettings["SecurityAssembly"].ToString());
				}

				if (ConfigurationManager.AppSettings["SecurityClass"] != null)
				{
					paramList.Add("SecurityClass", ConfigurationManager.AppSettings["SecurityClass"].ToString());
				}

				if (ConfigurationManager.AppSettings["SecurityMethod"] != null)
				{
					paramList.Add("SecurityMethod", ConfigurationManager.AppSettings["SecurityMethod"].ToString());
				}

				if (ConfigurationManager.AppSettings["FrameworkAssembly"] != null)
				{
					paramList.Add("FrameworkAssembly", ConfigurationManager.AppSettings["FrameworkAssembly"].ToString());
				}

				if (ConfigurationManager.AppSettings["FrameworkClass"] != null)
				{
					paramList.Add("FrameworkClass", ConfigurationManager.AppSettings["FrameworkClass"].ToString());
				}

				if (ConfigurationManager.AppSettings["SiteRoot"] != null)
				{
					paramList.Add("SiteRoot", ConfigurationManager.AppSettings["SiteRoot"].ToString());
				}

				if (ConfigurationManager.AppSettings["DefaultSPRuntimeRelativeUrl"] != null)
				{
					// Stored under the key SPDefaultRelativeRuntimeUrl, which differs from the
					// setting name DefaultSPRuntimeRelativeUrl.
					paramList.Add("SPDefaultRelativeRuntimeUrl", ConfigurationManager.AppSettings["DefaultSPRuntimeRelativeUrl"]);
				}

				if (ConfigurationManager.AppSettings["ReportingSmartObjects"] != null)
				{
					paramList.Add("ReportingSmartObjects", ConfigurationManager.AppSettings["ReportingSmartObjects"].ToString());
				}

				if (ConfigurationManager.AppSettings["ProcessApprovalTaskFormUrl"] != null)
				{
					paramList.Add("ProcessApprovalTaskFormUrl", ConfigurationManager.AppSettings["ProcessApprovalTaskFormUrl"].ToString());
				}

				if (ConfigurationManager.AppSettings["SiteURLEnvironmentField"] != null)
				{
					paramList.Add("SiteURLEnvironmentField", ConfigurationManager.AppSettings["SiteURLEnvironmentField"].ToString());
				}

				if (ConfigurationManager.AppSettings["CurrentEnvironment"] != null)
				{
					paramList.Add("CurrentEnvironment", ConfigurationManager.AppSettings["CurrentEnvironment"].ToString());
				}

				if (ConfigurationManager.AppSettings["ProcessApprovalEnabled"] != null)
				{
					paramList.Add("ProcessApprovalEnabled", ConfigurationManager.AppSettings["ProcessApprovalEnabled"].ToString());
				}

				if (ConfigurationManager.AppSettings["ProcessApprovalProcess"] != null)
				{
					paramList.Add("ProcessApprovalProcess", ConfigurationManager.AppSettings["ProcessApprovalProcess"].ToString());
				}

				if (ConfigurationManager.AppSettings["ProcessApprovers"] != null)
				{
					paramList.Add("ProcessApprovers", ConfigurationManager.AppSettings["ProcessApprovers"].ToString());
				}

				if (ConfigurationManager.AppSettings["RuntimeServer"] != null)
				{
					paramList.Add("RuntimeServer", ConfigurationManager.AppSettings["RuntimeServer"].ToString());
				}

				if (ConfigurationManager.AppSettings["K2WebOutputPath"] != null)
				{
					paramList.Add("K2WebOutputPath", ConfigurationManager.AppSettings["K2WebOutputPath"].ToString());
				}

				if (!(string.IsNullOrEmpty(Page.Request.QueryString["SPOffice365"])))
				{
					// These two query values are added after the app settings. Order does not
					// matter to the dictionary, but each key may be added only once because Add
					// throws on duplicates.
					paramList.Add("SPOffice365", Page.Request.QueryString["SPOffice365"]);
				}

				if (!(string.IsNullOrEmpty(Page.Request.QueryString["Source"])))
				{
					paramList.Add("Source", Page.Request.QueryString["Source"]);
				}

				if (ConfigurationManager.AppSettings["SmartFormsRuntimeSP2013"] != null)
				{
					paramList.Add("SmartFormsRuntimeSP2013", ConfigurationManager.AppSettings["SmartFormsRuntimeSP2013"].ToString());
				}

				if (ConfigurationManager.AppSettings["RouteCountLimit"] != null)
				{
					// The limit is passed as raw text; nothing here parses it, so a non-numeric
					// value reaches the server unchanged.
					paramList.Add("RouteCountLimit", ConfigurationManager.AppSettings["RouteCountLimit"]);
				}
                        
				// Runs after all local keys are present and receives the connection string as
				// well. Any entries it adds to paramList travel with the request.
				SharePoint15.Methods.CollectDesignerDataForSharePoint(Page, paramList, _hostServerConn);

				//Read version exception configuration
				System.Collections.Specialized.NameValueCollection ExceptionCollection = new System.Collections.Specialized.NameValueCollection();
				// GetSection returns null when the VersionExceptions/Exception section is not
				// declared, which the null check below handles. The cast throws
				// InvalidCastException if the section's handler produces another type, and that
				// failure ends as Error XML.
				ExceptionCollection = (System.Collections.Specialized.NameValueCollection)ConfigurationManager.GetSection("VersionExceptions/Exception");

				Dictionary<string, string> VersionExceptionCollection = new Dictionary<string, string>();
				if(ExceptionCollection != null)
				{
					for(int i = 0; i < ExceptionCollection.Count; i++)
					{
						// Copies each key with only its first value, so a key holding two values
						// contributes only the first to the dictionary.
						VersionExceptionCollection.Add(ExceptionCollection.Keys[i], ExceptionCollection.GetValues(i)[0]);
					}
				}

				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Passes the literal true followed by the two dictionaries. When the
					// configuration section is absent, an empty version-exception dictionary is
					// still sent.
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, true, paramList, VersionExceptionCollection) as string;
				}



			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Ignores ConfigData and makes no server call. It returns a fixed SearchData document with
		/// one UserSearch property listing three destination types: User, Group and Role.
		/// </summary>
		public string CollectSearchData(string ConfigData)
		{
			StringBuilder outPutString = new StringBuilder();
			outPutString.AppendLine("<SearchData>");
			outPutString.AppendLine("<Property><Name>UserSearch</Name><Value><DestTypes>");
			// All three entries share the same Label and an empty ExtraData; only the Type
			// attribute and the display text from Resources differ.
			outPutString.AppendLine("<DestType Label=\"CALRELIO\" Type=\"User\" ExtraData=\"\">" + Resources.DestSearchPeople + "</DestType>");
			outPutString.AppendLine("<DestType Label=\"CALRELIO\" Type=\"Group\" ExtraData=\"\">" + Resources.DestSearchGroups + "</DestType>");
			outPutString.AppendLine("<DestType Label=\"CALRELIO\" Type=\"Role\" ExtraData=\"\">" + Resources.DestSearchRoles + "</DestType>");
			// AppendLine adds a line break after each fragment, so the returned text spans six
			// lines, with the elements closed in reverse order of opening.
			outPutString.AppendLine("</DestTypes></Value></Property></SearchData>");

			return outPutString.ToString();
		}

		/// <summary>
		/// Besides using the connection string to connect, this method forwards it as the first
		/// payload argument, followed by the parameters in declared order with the bool boxed.
		/// </summary>
		public string GetProcessRightsFromServer(string ProcessName, string ProjectName, string CurrentUserLoginName, string InputData, bool GetK2ProcessRights, string queryString)
		{
			string outputData = "";
			try
			{

				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, _hostServerConn, ProcessName, ProjectName, CurrentUserLoginName, InputData, GetK2ProcessRights, queryString) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;

		}

		/// <summary>
		/// Returns an empty string whatever InputData holds, with no server call.
		/// </summary>
		public string InitializeForm(string InputData)
		{
			string configureData = "";
			return configureData;
		}

		/// <summary>
		/// Returns the text "false", not a bool, so callers compare strings.
		/// </summary>
		public string SoftwareImpromentProgram()
		{
			return "false";
		}

		/// <summary>
		/// Like InitializeForm, returns an empty string without reading InputData.
		/// </summary>
		public string ValidateForm(string InputData)
		{
			string configureData = "";
			return configureData;
		}

		/// <summary>
		/// Forwards the five strings in declared order, and the server operation is chosen by the
		/// name "DestinationSearch".
		/// </summary>
		public string DestinationSearch(string SearchValue, string Type, string Label, string ExtraData, string queryString)
		{
			string outputData = "";
			try
			{
				// Get collection of destinations from server
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, SearchValue, Type, Label, ExtraData, queryString) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}

			return outputData;
		}

		public string GetContextData(string InputData, string Implementation)
		{
			string outputData = "";
			try
			{
				// Get colleciton of context plugins from server
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// The literal false precedes InputData and Implementation; how the flag is
					// used rests inside ExecuteFrameworkMethod.
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, false, InputData, Implementation) as string;
				}

			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Passes false and then seven strings. Their order must match what the server operation
		/// expects, since the arguments are positional.
		/// </summary>
		public string GetOnDemandContextData(string QueryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type)
		{
			string outputData = "";
			try
			{
				// Get colleciton of context plugins from server
				var manager = GetManager(_hostServerConn);

				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, false, QueryString, Data,
																ContextAssembly, ContextClass, ContextMethod,
																Name, Type) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}

			return outputData;
		}

		/// <summary>
		/// Same argument list as GetOnDemandContextData with ContextParameter appended; the
		/// different method name selects a separate server operation.
		/// </summary>
		public string GetOnDemandContextDataWithParameter(string QueryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type, string ContextParameter)
		{
			string outputData = "";
			try
			{
				// Get colleciton of context plugins from server
				var manager = GetManager(_hostServerConn);

				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, false, QueryString, Data,
																ContextAssembly, ContextClass, ContextMethod,
																Name, Type, ContextParameter) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}

			return outputData;
		}

		/// <summary>
		/// Omits QueryString, Data, Name and Type, and places InputData between ContextMethod and
		/// ContextParameter.
		/// </summary>
		public string GetOnDemandContextDataWithInputData(string ContextAssembly, string ContextClass, string ContextMethod, string InputData, string ContextParameter)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);

				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, false, ContextAssembly, ContextClass, ContextMethod,
																InputData, ContextParameter) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}

			return outputData;
		}

		public String GetOutcomeTemplates()
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Sends only the operation name, with no payload arguments.
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Id arrives at the server as a boxed int, followed by five strings in declared order.
		/// </summary>
		public string SaveProcessTemplate(int Id, string UserName, string Template, string Description, string TemplateXML, string Type)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Id, UserName, Template, Description, TemplateXML, Type) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends UserName and Type as the only two arguments, and the server operation is named
		/// "GetProcessTemplates".
		/// </summary>
		public string GetProcessTemplates(string UserName, string Type)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, Type) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends the boxed template Id alone.
		/// </summary>
		public String GetProcessTemplate(int Id)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Id) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends the boxed Id and then UserName.
		/// </summary>
		public string DeleteProcessTemplates(int Id, string UserName)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Id, UserName) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends ContextType and UserName in that order.
		/// </summary>
		public string GetProcessEvents(String ContextType,string UserName)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, ContextType, UserName) as string;
				}

			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends the boxed EventId and then wizardType.
		/// </summary>
		public string GetProcessEventItem(int EventId, string wizardType)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, EventId, wizardType) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends the boxed Id, InputData and UserName in declared order.
		/// </summary>
		public String GetProcessXMLHistoryList(int Id, string InputData, string UserName)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Id, InputData, UserName) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends two boxed ints, Id and HistoryId, and then UserName.
		/// </summary>
		public string GetProcessXMLHistoryXml(int Id, int HistoryId, string UserName)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Id, HistoryId, UserName) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// GetPersonalProcesses, GetSharedProcesses and GetReusableProcesses send identical
		/// arguments; only the method name distinguishes the server operation.
		/// </summary>
		public String GetPersonalProcesses(string UserName, string InputData)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, InputData) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Identical argument list to GetPersonalProcesses, routed by the name
		/// "GetSharedProcesses".
		/// </summary>
		public String GetSharedProcesses(string UserName, string InputData)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, InputData) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Identical argument list again, routed by the name "GetReusableProcesses".
		/// </summary>
		public String GetReusableProcesses(string UserName, string InputData)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, InputData) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends InputData and ExtraData unchanged.
		/// </summary>
		public String GetSmartObjectInputs(string InputData, string ExtraData)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, InputData, ExtraData) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Same arguments as GetSmartObjectInputs, dispatched under a different name.
		/// </summary>
		public String GetSmartObjectFields(string InputData, string ExtraData)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, InputData, ExtraData) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends only the operation name.
		/// </summary>
		public String GetCategories()
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends the boxed CategoryId, then the name and description strings.
		/// </summary>
		public String AddCategory(int CategoryId, String CategoryName, String CategoryDescription)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					outputData = manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, CategoryId, CategoryName, CategoryDescription) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		public string Buildprocess(string UserName, int ProcessID, string InputData, string ProcessXML, string AuthoringAssembly, string AuthoringClass, string AuthoringGenerateMethod)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Returning from inside the using still disposes the connection before the
					// value reaches the caller, so outputData is used only on the error paths. The
					// literal true and the connection string precede the process arguments.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, true, _hostServerConn, UserName, ProcessID, InputData, ProcessXML, AuthoringAssembly, AuthoringClass, AuthoringGenerateMethod) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Takes the same arguments as Buildprocess but sends no connection string after the
		/// literal true.
		/// </summary>
		public string Exportprocess(string UserName, int ProcessID, string InputData, string ProcessXML, string AuthoringAssembly, string AuthoringClass, string AuthoringExportMethod)
		{

			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, true, UserName, ProcessID, InputData, ProcessXML, AuthoringAssembly, AuthoringClass, AuthoringExportMethod) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends Exportprocess's argument list with Status appended, under the name
		/// "DeployprocessWithStatus".
		/// </summary>
		public string DeployprocessWithStatus(string UserName, int ProcessID, string InputData, string ProcessXML, string AuthoringAssembly, string AuthoringClass, string AuthoringExportMethod, string Status)
		{

			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, true, UserName, ProcessID, InputData, ProcessXML, AuthoringAssembly, AuthoringClass, AuthoringExportMethod, Status) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends the boxed Id and SaveVersion ints, then UserName and ShareType.
		/// </summary>
		public string GetProcessXML(int Id, int SaveVersion, string UserName, string ShareType)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Id, SaveVersion, UserName, ShareType) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends only the two ints, with no user name.
		/// </summary>
		public string GetProcessXMLById(int Id, int SaveVersion)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Id, SaveVersion) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Id is a long here, so it arrives at the server as a boxed long rather than the int used
		/// by most process methods.
		/// </summary>
		public string DeleteProcess(long Id, string UserName)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Id, UserName) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends UserName, the boxed ProcessID and four strings in declared order.
		/// </summary>
		public string SaveProcessXml(string UserName, int ProcessID, string ProcessName, string InputData, string ProcessXML, string Status)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, ProcessID, ProcessName, InputData, ProcessXML, Status) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends no user name: the boxed ProcessID, ProcessName and ProcessXML only.
		/// </summary>
		public string SaveProcessXmlNoUserName(int ProcessID, string ProcessName, string ProcessXML)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, ProcessID, ProcessName, ProcessXML) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		public string SaveStartRights(string ProcessName, string InputData, string StartRights, string LoggedInUser)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Like GetProcessRightsFromServer, this forwards the connection string as the
					// first payload argument.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, _hostServerConn, ProcessName, InputData, StartRights, LoggedInUser) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		public String OutcomeRuleDropdownData()
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Sends only the operation name.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		public String GetOutcomeXML(int templateId)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Sends the boxed templateId alone.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, templateId) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		// Sharing
		public string SaveProcessSharing(string UserName, int ProcessId, string xmlDocument, string ShareContext)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Sends UserName, the boxed ProcessId, the XML text and ShareContext.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, ProcessId, xmlDocument, ShareContext) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		public string GetProcessSharing(int ProcessId, string InputData, string ShareContext)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Sends the boxed ProcessId, InputData and ShareContext; no user name is
					// passed.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, ProcessId,
						InputData, ShareContext) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Like DeleteProcess, Id is sent as a boxed long.
		/// </summary>
		public string DeleteFavorites(long Id, string UserName)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Id, UserName) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends Xml, FullName, UserName and Type in declared order.
		/// </summary>
		public string SaveFavorites(string Xml, string FullName, string UserName, string Type)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Xml, FullName, UserName, Type) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends UserName and Type.
		/// </summary>
		public string GetFavorites(string UserName, string Type)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, Type) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		// Guides - used for designer help
		public string GetGuides(string Type, string Url)
		{
			string outputData = "";
			try
			{
				// Impersonate with a zero token makes the thread run as the process identity for
				// the block, and disposing the returned context restores the previous identity.
				// GetGuides therefore runs without the caller's identity.
				using (WindowsIdentity.Impersonate(IntPtr.Zero))
				{
					// A local call through frameworkBase with no server connection; the socket
					// handler below applies only if GetGuides itself raises a SocketException.
					outputData = frameworkBase.GetGuides(Type, Url);
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		// Shared object
		public string SaveObjectsForLaterUse(string UserName, string Name, string Description, string ThinClientData, string ThickClientData, int Type, string Client, string Icon, string ReturnType, string SecurityLabel)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Sends ten values in declared order, with Type boxed as an int.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, Name, Description,
						ThinClientData, ThickClientData, Type, Client, Icon, ReturnType, SecurityLabel) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends UserName, the boxed Type, Client and SecurityLabel.
		/// </summary>
		public String GetObjectsForLaterUse(string UserName, int Type, string Client, string SecurityLabel)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, Type, Client, SecurityLabel) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends UserName, Name, the boxed Type and SecurityLabel.
		/// </summary>
		public String GetObjectForLaterUse(string UserName, string Name, int Type, string SecurityLabel)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, Name, Type, SecurityLabel) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Same argument list as GetObjectForLaterUse, selected by the name
		/// "DeleteObjectForLaterUse".
		/// </summary>
		public string DeleteObjectForLaterUse(string UserName, string Name, int Type, string SecurityLabel)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, Name, Type, SecurityLabel) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends UserName, Password and SecurityLabel as plain string arguments.
		/// </summary>
		public string GetSecurityToken(string UserName, string Password, string SecurityLabel)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, Password, SecurityLabel) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		public string StartApprovalProcess(string UserName, int ProcessID, string QueryString, string InputData, string ProcessXML, string serviceUrl, string ApprovalComments)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Sends UserName, the boxed ProcessID and five strings in declared order.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, ProcessID,
						QueryString, InputData, ProcessXML, serviceUrl, ApprovalComments) as string;
				}
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				if (socketException.ErrorCode == 10061)
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml("<Error></Error>");
					xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					outputData = xmlDoc.OuterXml;
				}
				else
				{
					outputData = BuildErrorFromException(socketException);
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// From here on there is no SocketException handler, so error code 10061 is reported with
		/// the innermost exception message instead of the Resources.K2Server text.
		/// </summary>
		public String SaveProcessStatus(string UserName, int ProcessID, string Status)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, ProcessID, Status) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// The whole int array is handed to ExecuteFrameworkMethod as one argument.
		/// </summary>
		public String GetProcessStatus(int[] ProcessIds)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, ProcessIds) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends SaveData unchanged.
		/// </summary>
		public string SaveWizardRestrictions(string SaveData)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, SaveData) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		public string GetWizardRestrictions()
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Sends only the operation name.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Will save a category restriction to the wizard restrictions collection.
		/// </summary>
		/// <param name="restricted">True to restrict, false otherwise.</param>
		/// <param name="categoryName">The category name.</param>
		/// <returns></returns>
		public string SaveWizardCategoryRestriction(bool restricted, string categoryName)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Sends the boxed bool followed by categoryName.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, restricted, categoryName) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends the boxed ProcessID alone.
		/// </summary>
		public string UnlockSharedProcess(int ProcessID)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, ProcessID) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends the expression text unchanged; any checking happens in the server operation.
		/// </summary>
		public string ValidateExpression(string expression)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, expression) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		#region Smart Objects

		/// <summary>
		/// Get all the SmartObjects lists
		/// </summary>
		/// <returns></returns>
		public String GetAllSmartObjects(string SqlConnectionString, string Scope)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Forwards the caller's SQL connection string as data. The connection itself
					// still uses the host connection string.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, SqlConnectionString, Scope) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Get all the saved SmartObjects lists
		/// </summary>
		/// <returns></returns>
		public String GetSmartObjectAllSaved(string Scope)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Sends only Scope.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Scope) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends the GUID list as a single string together with Scope; any splitting is done by the
		/// server.
		/// </summary>
		public String GetSmartObjectByGuids(string SmartObjectGuids, string Scope)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, SmartObjectGuids, Scope) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends the SmartObject XML text and Scope.
		/// </summary>
		public String GetSmartObjectMethodProperties(string SmartObjectXml, string Scope)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, SmartObjectXml, Scope) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// LinkSmartObject, UnLinkSmartObject and IsSmartObjectLinked send the same two strings;
		/// only the method name differs.
		/// </summary>
		public String LinkSmartObject(string SmartObjectGuid, string Scope)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, SmartObjectGuid, Scope) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Same arguments as LinkSmartObject, dispatched under "UnLinkSmartObject".
		/// </summary>
		public String UnLinkSmartObject(string SmartObjectGuid, string Scope)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, SmartObjectGuid, Scope) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}


		/// <summary>
		/// Determines whether [is smart object linked] [the specified smart object GUID].
		/// </summary>
		/// <param name="SmartObjectGuid">The smart object GUID.</param>
		/// <param name="Scope">The scope.</param>
		/// <returns></returns>
		public string IsSmartObjectLinked(string SmartObjectGuid, string Scope)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Returns the server's answer as a string rather than a bool, so callers
					// compare its text.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, SmartObjectGuid, Scope) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Gets a list of extended events for a user and a particular scope.
		/// </summary>
		/// <param name="UserName">The user name.</param>
		/// <param name="Scope">The scope.</param>
		/// <returns></returns>
		public string GetExtendedEvents(string UserName, string Scope)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Sends UserName and Scope.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, UserName, Scope) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}


		/// <summary>
		/// Saves methods and properties for smart objects
		/// </summary>
		/// <param name="SmOXml">Xml Collection of smartobject information.</param>
		/// <returns></returns>
		public string SaveSmartObjectsMethodsAndProperties(string SmOXml, string Scope, bool SaveAll)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					// Sends the XML, Scope and the boxed SaveAll flag.
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, SmOXml, Scope, SaveAll) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends the boxed Id, seven strings and the boxed ExtendType int in declared order.
		/// </summary>
		public string SaveExtendedEvent(int Id, string Name, string Description, string Xml, string Image, string DropImage, string WizardImage, string TooltipImage, int ExtendType)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Id, Name, Description, Xml, Image, DropImage, WizardImage, TooltipImage, ExtendType) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Sends the boxed Id alone.
		/// </summary>
		public string DeleteExtendedEvent(int Id)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Id) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		/// <summary>
		/// Same argument as DeleteExtendedEvent, dispatched under "ExcludeIncludeExtendedEvent".
		/// </summary>
		public string ExcludeIncludeExtendedEvent(int Id)
		{
			string outputData = "";
			try
			{
				var manager = GetManager(_hostServerConn);
				using (manager.Connection)
				{
					return manager.ExecuteFrameworkMethod(MethodInfo.GetCurrentMethod().Name, Id) as string;
				}
			}
			catch (Exception ex)
			{
				outputData = BuildErrorFromException(ex);
			}
			return outputData;
		}

		#endregion

		/// <summary>
		/// Builds a fresh proxy for every call with no caching, so each public method opens and
		/// closes its own connection. Exceptions from here propagate to the caller's try block.
		/// </summary>
		private SourceCode.WebDesigner.Management.WebDesignerManagementServer GetManager(string connectionString)
		{
			SourceCode.WebDesigner.Management.WebDesignerManagementServer webDesignerManagementServerProxy = new SourceCode.WebDesigner.Management.WebDesignerManagementServer();
			// CreateConnection runs before Connection is touched, and the next line opens that
			// connection.
			webDesignerManagementServerProxy.CreateConnection();
			// Opens with whatever string the caller passes, including an empty one when the app
			// setting was missing.
			webDesignerManagementServerProxy.Connection.Open(connectionString);
			// Returns the proxy with its connection already open; the caller's using disposes that
			// connection.
			return webDesignerManagementServerProxy;
		}
	}
}
