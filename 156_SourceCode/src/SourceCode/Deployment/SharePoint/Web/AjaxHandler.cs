/*
 * Serves form POSTs from a deployment page: ProcessRequest reads an action and its arguments from
 * the form, dispatches to one private method per action, and writes that method's string result
 * back with caching disabled. Each action method checks the session name, gets one SmartObject by
 * system name from the lazily created SmartObjectClientServer, fills its input properties, runs a
 * list or scalar method, and either shapes the returned rows into JSON or returns a true/false
 * flag. The Assemble methods copy returned SmartObject properties into HTML-encoded Field, List
 * and BaseObject instances, and ObjectToToken turns those into JSON tokens. Action methods record
 * the response content type in the shared _contentType field, which ProcessRequest reads in its
 * finally block, and each one calls ConnectionClass.Cleanup on the connection when it ends,
 * whether it succeeded or threw.
 */
namespace SourceCode.Deployment.SharePoint.Web
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Web;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using SourceCode.Forms.Controls.Web.SDK.Attributes;
	using SourceCode.Forms.Controls.Web.Utilities;
	using SourceCode.Hosting.Client.BaseAPI;
	using SourceCode.SmartObjects.Client;

	[ValidateAntiXSRFToken]
	public class AjaxHandler : IHttpHandler
	{
		#region fields

		/// <summary>
		/// Response content type chosen by whichever action method ran. The action methods set it
		/// before calling the server, so it also applies to error text written after a failure.
		/// When it is left empty, ProcessRequest falls back to "text/xml". That happens when no
		/// action matches, when an argument fails to parse, or when the session is empty.
		/// </summary>
		private string _contentType = "";
		#endregion

		#region constant properties
		/// <summary>
		/// System names passed to GetSmartObject. The helper-methods object takes the session in
		/// its k2_Int_Result property. The checklist and complex-type objects take it in
		/// SessionName, and the session object takes it in Name.
		/// </summary>
		private const string SharePointIntegrationWorkflowHelperMethodsSmartObjectId = "SharePoint_Integration_Workflow_Helper_Methods";
		private const string ChecklistPackagingDeploymentServiceSmartObjectId = "Checklist_PackagingDeploymentService";
		private const string ComplexTypePackagingDeploymentServiceSmartObjectId = "ComplexType_PackagingDeploymentService";
		private const string SessionSmartObjectId = "Session_PackagingDeploymentService";

		#endregion

		#region properties

        /// <summary>
        /// Connection cached for the rest of the request; it stays null until the property is first
        /// read.
        /// </summary>
        private SmartObjectClientServer _smartObjectClientServer;
        private SmartObjectClientServer SmartObjectClientServer
        {
            get
            {
                if (_smartObjectClientServer != null) return _smartObjectClientServer;

                // GetBaseApi is called only while the cached field is null. Every later read in
                // the same request, including the read in each finally block, returns that same
                // instance.
                _smartObjectClientServer = ConnectionClass.GetBaseApi<SmartObjectClientServer>();
                return _smartObjectClientServer;
            }
        }

		/// <summary>
		/// False makes ASP.NET create a new handler for each request, so _contentType and the
		/// cached connection never carry over from an earlier request.
		/// </summary>
		public bool IsReusable => false;

		#endregion

		#region methods

		/// <summary>
		/// Dispatches one request. result starts as "&lt;result/&gt;", and that text is what gets
		/// written on any path that leaves it untouched. Those paths are: the method is not POST,
		/// the action is missing or unknown, or a numeric or enum argument fails to parse.
		/// </summary>
		public void ProcessRequest(HttpContext context)
		{
			string result = "<result/>";
			var action = string.Empty;
			var session = string.Empty;
			var id = string.Empty;
			var name = string.Empty;
			var nameSpace = string.Empty;
			var baseTypeName = string.Empty;
			var baseTypeNamespace = string.Empty;
			var jstring = string.Empty;
			var complextTypeId = string.Empty;
			var siteUrl = string.Empty;
			var listId = string.Empty;
			var filterBaseName = string.Empty;
			var filterBaseNamespace = string.Empty;
			var smartObjectType = string.Empty;
			// isSystemObject is not taken from the form, so GetTargetOutOfContextReferences and
			// FindItemsUsing receive false from here. They then keep only items whose IsSystem
			// text is "False".
			var isSystemObject = false;

			try
			{
		    if (context != null)
			    {
			        // Arguments are read only from a POST form. For any other method every
			        // argument stays empty, the switch matches no case, and "<result/>" is
			        // written. A missing form field becomes an empty string rather than null, so
			        // later IsNullOrEmpty checks treat absent and blank fields alike.
			        if (context.Request.HttpMethod == "POST")
			        {
			            action = context.Request.Form["action"] != null ? context.Request.Form["action"] : string.Empty;
			            session = context.Request.Form["session"] != null ? context.Request.Form["session"] : string.Empty;
			            id = context.Request.Form["id"] != null ? context.Request.Form["id"] : string.Empty;
			            name = context.Request.Form["name"] != null ? context.Request.Form["name"] : string.Empty;
			            nameSpace = context.Request.Form["namespace"] != null ? context.Request.Form["namespace"] : string.Empty;
			            baseTypeName = context.Request.Form["baseTypeName"] != null ? context.Request.Form["baseTypeName"] : string.Empty;
			            baseTypeNamespace = context.Request.Form["baseTypeNamespace"] != null ? context.Request.Form["baseTypeNamespace"] : string.Empty;
			            jstring = context.Request.Form["jstring"] != null ? context.Request.Form["jstring"] : string.Empty;
			            complextTypeId = context.Request.Form["complextTypeId"] != null ? context.Request.Form["complextTypeId"] : string.Empty;
			            siteUrl = context.Request.Form["siteUrl"] != null ? context.Request.Form["siteUrl"] : string.Empty;
			            listId = context.Request.Form["listId"] != null ? context.Request.Form["listId"] : string.Empty;
			            filterBaseName = context.Request.Form["filterBaseName"] != null ? context.Request.Form["filterBaseName"] : string.Empty;
			            filterBaseNamespace = context.Request.Form["filterBaseNamespace"] != null ? context.Request.Form["filterBaseNamespace"] : string.Empty;
			            smartObjectType = context.Request.Form["smartObjectType"] != null ? context.Request.Form["smartObjectType"] : string.Empty;
			        }
			    }

				uint uInt32;
				

				// Action names are matched case-sensitively. "getmodelFields" has a lower-case m,
				// so a client sending "getModelFields" matches no case and gets "<result/>". The
				// helper object serves getmodelFields, compareLists, compareSmartObjectSignature
				// and refreshGeneratedServiceObject, and closeSession uses the session object. The
				// remaining actions use the checklist or complex-type objects.
				switch (action)
				{
					case "getmodelFields":
						result = GetModelFields(session);
						break;
					// The action "useExisting" runs ResolveMultiple, while "useExistingNew" runs
					// UseExisting.
					case "useExisting":
						result = ResolveMultiple(session, jstring);
						break;
					case "useExistingNew":
						result = UseExisting(session, jstring);
						break;
					case "getModelOutOfContextReferences":
						result = GetModelOutOfContextReferences(session, baseTypeName, baseTypeNamespace);
						break;
					case "getTargetOutOfContextReferences":
						result = GetTargetOutOfContextReferences(session, nameSpace, baseTypeName, baseTypeNamespace, isSystemObject);
						break;
					case "getSourceObjectInformation":
						// complextTypeId must parse as an unsigned 32-bit integer. "-1", "abc" or
						// any value above 4294967295 makes TryParse fail, so the case breaks and
						// "<result/>" is returned without calling the server.
						if (!uint.TryParse(complextTypeId, out uInt32))
							break;

						result = GetSourceObjectInformation(session, uInt32);
						break;
					case "findItemsUsing":
						PndSmartObject pndSmartObjectType;
						// Enum.TryParse matches the member names "ComplexType" and "CheckList"
						// case-sensitively. An empty smartObjectType fails and leaves "<result/>".
						if (!Enum.TryParse(smartObjectType, out pndSmartObjectType))
							break;

						result = FindItemsUsing(session, name, nameSpace, baseTypeName, baseTypeNamespace, filterBaseName, filterBaseNamespace, isSystemObject, pndSmartObjectType);
						break;
					case "refreshGeneratedServiceObject":
						// The bool becomes "True" or "False" through ToString. An empty session
						// gives "False" under the text/xml default, because the content type is
						// only set once a connection is available.
						result = RefreshGeneratedServiceObject(session, siteUrl, listId).ToString();
						break;
					case "compareLists":
						if (!uint.TryParse(complextTypeId, out uInt32))
							break;

						result = CompareLists(session, uInt32, baseTypeName, baseTypeNamespace);
						break;
					case "compareSmartObjectSignature":
						result = CompareSmartObjectSignature(session, jstring);
						break;
					case "closeSession":
						// The text matches the refresh case: "False" appears only when the session
						// is empty or no connection was obtained, since otherwise the close either
						// completes or throws.
						result = CloseSession(session).ToString();
						break;
				}
			}
			
			catch (Exception ex)
			{
				// Only the status description is replaced with "ServerError"; the status code is
				// not set here. ExceptionHandler.ParseException supplies the body. When it yields
				// nothing, the exception is rethrown, and the finally block below still runs first
				// and writes that empty result.
				if (context != null)
					context.Response.StatusDescription = "ServerError";

				result = ExceptionHandler.ParseException(ex);
				if (string.IsNullOrEmpty(result))
					throw;
			}
			finally
			{
				if (context != null)
				{
					// The text/xml fallback matches the "<result/>" default. NoCache stops a
					// stored response from standing in for a fresh server lookup.
					context.Response.ContentType = string.IsNullOrEmpty(_contentType) ? "text/xml" : _contentType;
					context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
					context.Response.Write(result);
					context.Response.Flush();
				}
			}
		}

		#region SmartObjectClientServer API related
		/// <summary>
		/// Builds a Field from one returned row, HTML-encoding every copied value. sourceType must
		/// already be upper-case. "MISSINGFIELDNAME" fills only Name and DisplayName for
		/// CompareLists, while "MODELFIELD" and "SERVERFIELD" fill the full record. Any other value
		/// returns null, and GetModelFields uses that null to try the row as a list instead.
		/// </summary>
		private Field AssembleField(SmartPropertyCollection properties, string sourceType)
		{
			switch (sourceType)
			{
				case "MISSINGFIELDNAME":
					return new Field {
						Name = HttpContext.Current.Server.HtmlEncode(properties["FieldName"].Value.ToString()),
						DisplayName = HttpContext.Current.Server.HtmlEncode(properties["TargetItemDisplayName"].Value.ToString())
				};
				case "MODELFIELD":
				case "SERVERFIELD":
					Field field = new Field();
					field.Id = HttpContext.Current.Server.HtmlEncode(properties["TypeRefId"].Value.ToString());
					field.Name = HttpContext.Current.Server.HtmlEncode(properties["FieldName"].Value.ToString());
					field.DisplayName = HttpContext.Current.Server.HtmlEncode(properties["TargetItemDisplayName"].Value.ToString());
					field.Status = HttpContext.Current.Server.HtmlEncode(properties["FieldStatus"].Value.ToString());
					field.Type = Resources.FieldType;
					field.Namespace = HttpContext.Current.Server.HtmlEncode(properties["FieldNamespace"].Value.ToString());
					// Source keeps the row's original casing, so callers upper-case it again
					// before switching on it.
					field.Source = HttpContext.Current.Server.HtmlEncode(properties["SourceType"].Value.ToString());;

					// A blank or whitespace Hidden value becomes "False", the text of
					// false.ToString(). Any other value is passed through encoded, so the client
					// always receives a string here, never a JSON boolean.
					field.Hidden = string.IsNullOrWhiteSpace(properties["Hidden"].Value.ToString()) 
						? false.ToString()
						: HttpContext.Current.Server.HtmlEncode(properties["Hidden"].Value.ToString());
					return field;
			}

			return null;
		}

		/// <summary>
		/// Builds a List from a row whose upper-cased SourceType is "MODELLIST" or "SERVERLIST",
		/// and returns null for anything else, including field rows. Model lists take both name and
		/// display name from ComplexTypeName. Server lists take them from TargetItemName and also
		/// carry ListId.
		/// </summary>
		private List AssembleList(SmartPropertyCollection properties)
		{
			List list = new List();
			switch (properties["SourceType"].Value.ToString().ToUpper())
			{
				case "MODELLIST":
					list.Name = HttpContext.Current.Server.HtmlEncode(properties["ComplexTypeName"].Value.ToString());
					list.DisplayName = HttpContext.Current.Server.HtmlEncode(properties["ComplexTypeName"].Value.ToString());
					list.Namespace = HttpContext.Current.Server.HtmlEncode(properties["ComplexTypeNamespace"].Value.ToString());
					break;
				case "SERVERLIST":
					list.Name = HttpContext.Current.Server.HtmlEncode(properties["TargetItemName"].Value.ToString());
					list.DisplayName = HttpContext.Current.Server.HtmlEncode(properties["TargetItemName"].Value.ToString());
					list.Namespace = HttpContext.Current.Server.HtmlEncode(properties["TargetItemNamespace"].Value.ToString());
					list.ListId = HttpContext.Current.Server.HtmlEncode(properties["ListId"].Value.ToString());
					break;
				default:
					return null;
			}

			// Id, Source, Status and Type are shared by both list kinds. Status is always
			// Resources.MissingRef, so every list in the response carries that status.
			list.Id = HttpContext.Current.Server.HtmlEncode(properties["ComplexTypeId"].Value.ToString());
			list.Source = HttpContext.Current.Server.HtmlEncode(properties["SourceType"].Value.ToString());;
			list.Status = Resources.MissingRef;
			list.Type = Resources.ListType;
			return list;
		}

		/// <summary>
		/// Copies a row into a BaseObject using the property names of the SmartObject it came from.
		/// ComplexType rows use plain Name, Namespace and BaseType names, while CheckList rows use
		/// the Item-prefixed names plus the resolution fields. Every value is HTML-encoded, and
		/// ResolveMultiple and UseExisting decode names again before sending them back. Type holds
		/// BaseTypeName for complex types but ItemBaseDisplayName for checklist rows, so the filter
		/// and sort in GetModelOutOfContextReferences work on display text.
		/// </summary>
		private BaseObject AssembleOOCComplexType(SmartPropertyCollection properties, PndSmartObject pndSmartObject)
		{
			BaseObject bObj = new BaseObject();

			switch (pndSmartObject)
			{
				case PndSmartObject.ComplexType:
					bObj.Id = HttpContext.Current.Server.HtmlEncode(properties["Id"].Value.ToString());
					bObj.Name = HttpContext.Current.Server.HtmlEncode(properties["Name"].Value.ToString());
					bObj.DisplayName = HttpContext.Current.Server.HtmlEncode(properties["DisplayName"].Value.ToString());
					bObj.Namespace = HttpContext.Current.Server.HtmlEncode(properties["Namespace"].Value.ToString());
					bObj.BaseTypeName = HttpContext.Current.Server.HtmlEncode(properties["BaseTypeName"].Value.ToString());
					bObj.BaseTypeNamespace = HttpContext.Current.Server.HtmlEncode(properties["BaseTypeNamespace"].Value.ToString());
					bObj.Type = HttpContext.Current.Server.HtmlEncode(properties["BaseTypeName"].Value.ToString());
					bObj.IsSystem = HttpContext.Current.Server.HtmlEncode(properties["IsSystem"].Value.ToString());
					break;
				case PndSmartObject.CheckList:
					bObj.Id = HttpContext.Current.Server.HtmlEncode(properties["ComplexTypeId"].Value.ToString());
					bObj.Name = HttpContext.Current.Server.HtmlEncode(properties["ItemName"].Value.ToString());
					bObj.Namespace = HttpContext.Current.Server.HtmlEncode(properties["ItemNamespace"].Value.ToString());
					bObj.BaseTypeName = HttpContext.Current.Server.HtmlEncode(properties["ItemBaseTypeName"].Value.ToString());
					bObj.BaseTypeNamespace = HttpContext.Current.Server.HtmlEncode(properties["ItemBaseTypeNamespace"].Value.ToString());
					bObj.Type = HttpContext.Current.Server.HtmlEncode(properties["ItemBaseDisplayName"].Value.ToString());
					bObj.ConfigureUrl = HttpContext.Current.Server.HtmlEncode(properties["ConfigureUrl"].Value.ToString());
					bObj.DisplayName = HttpContext.Current.Server.HtmlEncode(properties["DisplayName"].Value.ToString());
					bObj.Resolved = HttpContext.Current.Server.HtmlEncode(properties["Resolved"].Value.ToString());
					
					bObj.BaseDisplayName = HttpContext.Current.Server.HtmlEncode(properties["ItemBaseDisplayName"].Value.ToString());
					bObj.HasTarget = HttpContext.Current.Server.HtmlEncode(properties["HasTarget"].Value.ToString());
					bObj.UseTarget = HttpContext.Current.Server.HtmlEncode(properties["UseTarget"].Value.ToString());
					bObj.ExistingItemDisplayName = HttpContext.Current.Server.HtmlEncode(properties["ExistingItemDisplayName"].Value.ToString());
					bObj.ExistingItemName = HttpContext.Current.Server.HtmlEncode(properties["ExistingItemName"].Value.ToString());
					bObj.ExistingItemNamespace = HttpContext.Current.Server.HtmlEncode(properties["ExistingItemNamespace"].Value.ToString());
					bObj.ItemImagePath = HttpContext.Current.Server.HtmlEncode(properties["ItemImagePath"].Value.ToString());
					bObj.MessageTypeImagePath = HttpContext.Current.Server.HtmlEncode(properties["MessageTypeImagePath"].Value.ToString());
					bObj.Message = HttpContext.Current.Server.HtmlEncode(properties["Message"].Value.ToString());
					bObj.AllowUseSource = HttpContext.Current.Server.HtmlEncode(properties["AllowUseSource"].Value.ToString());
					bObj.AllowUseTarget = HttpContext.Current.Server.HtmlEncode(properties["AllowUseTarget"].Value.ToString());

					bObj.IsExcluded = HttpContext.Current.Server.HtmlEncode(properties["IsExcluded"].Value.ToString());
					bObj.IsSystem = HttpContext.Current.Server.HtmlEncode(properties["IsSystem"].Value.ToString());
					bObj.TargetItemImagePath = HttpContext.Current.Server.HtmlEncode(properties["TargetItemImagePath"].Value.ToString());
					break;
			}
			
			// Status is not read from the row; both kinds get this fixed text after the switch.
			bObj.Status = "Select item to be used";

			return bObj;
		}

		/// <summary>
		/// Round-trips through a JSON string, and SerializeObject uses the object's runtime type. A
		/// Field or List passed in as a BaseObject therefore serialises with every public property
		/// it declares or inherits.
		/// </summary>
		private JToken ObjectToToken(BaseObject obj)
		{
			return JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(obj));
		}

		/// <summary>
		/// Method used to get a list model references that are unmapped for a given source mapping session.
		/// </summary>
		/// <param name="session">The session configuration.</param>
		/// <returns>fields </returns>
		private string GetModelFields(string session)
		{
			// An empty session returns string.Empty rather than JSON, and the content type stays
			// at text/xml. Otherwise the answer is an object with the arrays ModelFields,
			// ServerFields, ModelLists and ServerLists. All four are present, possibly empty,
			// whenever a connection was obtained; without one the text is "{}".
			var result = new JObject();
			if (!string.IsNullOrEmpty(session))
			{
				try
				{

					if (SmartObjectClientServer != null)
					{
                        JArray modelFields = new JArray();
                        JArray serverFields = new JArray();
                        JArray modelLists = new JArray();
                        JArray serverLists = new JArray();
					    // Set before the server call, so an exception raised by it is reported
					    // under the JSON content type.
					    _contentType = "application/json";

                        SourceCode.SmartObjects.Client.SmartObject smartObj = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);
                        smartObj.MethodToExecute = "GetListFields";
                        smartObj.Properties["k2_Int_Result"].Value = session;
                        SourceCode.SmartObjects.Client.SmartObjectList smartObjList = SmartObjectClientServer.ExecuteList(smartObj);
                        if (smartObjList.SmartObjectsList != null && smartObjList.SmartObjectsList.Count > 0)
                        {
                            foreach (SmartObject outputObject in smartObjList.SmartObjectsList)
                            {
                                // Each row is tried as a field first, and the list form is used
                                // only when AssembleField returns null. For example, a row with
                                // SourceType "ServerList" upper-cases to "SERVERLIST" and matches
                                // no field case. It therefore becomes a List and lands in
                                // ServerLists. A row matching neither kind is dropped.
                                Field field = AssembleField(outputObject.Properties, outputObject.Properties["SourceType"].Value.ToString().ToUpper());
                                List list = AssembleList(outputObject.Properties);

                                if (field != null)
                                {
                                    switch (field.Source.ToUpper())
                                    {
                                        case "MODELFIELD":
                                            modelFields.Add(ObjectToToken(field));
                                            break;
                                        case "SERVERFIELD":
                                            serverFields.Add(ObjectToToken(field));
                                            break;
                                    }
                                }
                                else if (list != null)
                                {
                                    switch (list.Source.ToUpper())
                                    {
                                        case "MODELLIST":
                                            modelLists.Add(ObjectToToken(list));
                                            break;
                                        case "SERVERLIST":
                                            serverLists.Add(ObjectToToken(list));
                                            break;
                                    }
                                }
                            }

                        }

						result.Add("ModelFields", modelFields);
                        result.Add("ServerFields", serverFields);
                        result.Add("ModelLists", modelLists);
                        result.Add("ServerLists", serverLists);
					}
				}
				finally
				{
					// Runs on success and on failure; on failure the exception still propagates to
					// ProcessRequest.
					ConnectionClass.Cleanup(SmartObjectClientServer);
				}

				return result.ToString();
			}
			return string.Empty;
		}


		/// <summary>
		/// Maps the source smartObject to the list of targets using the list of inputs.
		/// </summary>
		/// <param name="session">The session configuration.</param>
		/// <param name="jstring">Message to be resolved</param>
		/// <returns>An empty JSON object</returns>
		private string ResolveMultiple(string session, string jstring)
		{
			// The returned text is "{}" whenever the method completes, so the client learns of a
			// failure only through the exception path in ProcessRequest.
			var result = new JObject();
			if (!string.IsNullOrEmpty(session))
			{
				try
				{
					if (SmartObjectClientServer != null)
					{
                        _contentType = "application/json";

                        SourceCode.SmartObjects.Client.SmartObject smartObj = SmartObjectClientServer.GetSmartObject(ChecklistPackagingDeploymentServiceSmartObjectId);
                        smartObj.MethodToExecute = "ResolveMultiple";
                        smartObj.Properties["SessionName"].Value = session;
                        // jstring must be a JSON array of BaseObject, and its element order sets
                        // the order of entries in Inputs.
                        var baseObjCollection = (BaseObject[])JsonConvert.DeserializeObject(jstring, typeof(BaseObject[]));

                        // Inputs is a single string. Each item contributes
                        // ResolveType;Id;Name;Namespace;; with the last two fields always empty,
                        // and items are joined by "|" with no trailing separator. For example,
                        // items {R1,7,A,N} and {R2,9,B,M} give "R1;7;A;N;;|R2;9;B;M;;".
                        var inputs = new StringBuilder();
                        var i = 0;
                        foreach (var baseObj in baseObjCollection)
                        {
                            inputs.Append(baseObj.ResolveType);
                            inputs.Append(";");
                            inputs.Append(baseObj.Id);
                            inputs.Append(";");
                            // Names arrive HTML-encoded, as AssembleOOCComplexType produced them.
                            // Decoding restores the server's text, e.g. "a&amp;b" becomes "a&b"
                            // again.
                            inputs.Append(HttpContext.Current.Server.HtmlDecode(baseObj.Name));
                            inputs.Append(";");
                            inputs.Append(HttpContext.Current.Server.HtmlDecode(baseObj.Namespace));
                            inputs.Append(";");
                            inputs.Append(string.Empty);
                            inputs.Append(";");
                            inputs.Append(string.Empty);
                            i++;
                            // The counter places "|" only between items: after the last item i
                            // equals the array length, so no separator is added.
                            if (i != baseObjCollection.Length)
                                inputs.Append("|");
                        }

                        smartObj.Properties["Inputs"].Value = inputs.ToString();
                        SmartObjectClientServer.ExecuteScalar(smartObj);
					}
				}
				finally
				{
					ConnectionClass.Cleanup(SmartObjectClientServer);
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// Maps the first source item to the existing item it names.
		/// </summary>
		/// <param name="session">The session configuration.</param>
		/// <param name="jstring">Message to be resolved</param>
		/// <returns>An empty JSON object</returns>
		private string UseExisting(string session, string jstring)
		{
			// Like ResolveMultiple, this returns "{}" whenever it completes.
			var result = new JObject();
			if (!string.IsNullOrEmpty(session))
			{
				try
				{
					if (SmartObjectClientServer != null)
					{
                        _contentType = "application/json";

                        SourceCode.SmartObjects.Client.SmartObject smartObj = SmartObjectClientServer.GetSmartObject(ChecklistPackagingDeploymentServiceSmartObjectId);
                        smartObj.MethodToExecute = "UseExisting";
                        smartObj.Properties["SessionName"].Value = session;

                        var baseObjCollection = (BaseObject[])JsonConvert.DeserializeObject(jstring, typeof(BaseObject[]));
                        // An empty array skips the call entirely; only the first element is used
                        // and the rest are ignored. Values are HTML-decoded before being passed
                        // on, as in ResolveMultiple.
                        if (baseObjCollection.Length > 0)
					    {
                            smartObj.Properties["SourceItemName"].Value = HttpContext.Current.Server.HtmlDecode(baseObjCollection[0].Name);
					        smartObj.Properties["SourceItemNamespace"].Value = HttpContext.Current.Server.HtmlDecode(baseObjCollection[0].Namespace);
					        smartObj.Properties["ExistingItemName"].Value = HttpContext.Current.Server.HtmlDecode(baseObjCollection[0].ExistingItemName);
					        smartObj.Properties["ExistingItemNamespace"].Value = HttpContext.Current.Server.HtmlDecode(baseObjCollection[0].ExistingItemNamespace);
					        SmartObjectClientServer.ExecuteScalar(smartObj);
					    }

					}
				}
				finally
				{
					ConnectionClass.Cleanup(SmartObjectClientServer);
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// An item passes when its Type text is non-empty. For checklist rows that text is the
		/// encoded ItemBaseDisplayName.
		/// </summary>
		private bool FilterModelOutOfContextReferences(BaseObject baseObject)
		{
			var type = false;
			if (!string.IsNullOrEmpty(baseObject.Type))
			{
				type = true;
			}
			
			return type;
		}

		/// <summary>
		/// Lists the session's checklist items, passing the item base type name and namespace as
		/// inputs, and returns them as ModelOOCReference. Items with an empty Type are dropped in
		/// both branches below. When the server returns no rows the key is absent and the text is
		/// "{}". An empty session also gives "{}", but under text/xml.
		/// </summary>
		private string GetModelOutOfContextReferences(string session, string itemBaseTypeName, string itemBaseTypeNamespace)
		{
			var result = new JObject();
			if (!string.IsNullOrEmpty(session))
			{
				try
				{
					if (SmartObjectClientServer != null)
					{
                        var modelOOCReference = new Newtonsoft.Json.Linq.JArray();
                        var baseObjectCollection = new List<BaseObject>();

                        _contentType = "application/json";

                        SourceCode.SmartObjects.Client.SmartObject smartObj = SmartObjectClientServer.GetSmartObject(ChecklistPackagingDeploymentServiceSmartObjectId);
                        smartObj.MethodToExecute = "GetList";
                        smartObj.Properties["SessionName"].Value = session;
                        smartObj.Properties["ItemBaseTypeName"].Value = itemBaseTypeName;
                        smartObj.Properties["ItemBaseTypeNamespace"].Value = itemBaseTypeNamespace;
                        SourceCode.SmartObjects.Client.SmartObjectList smartObjList = SmartObjectClientServer.ExecuteList(smartObj);
                        if (smartObjList.SmartObjectsList != null && smartObjList.SmartObjectsList.Count > 0)
                        {
                            foreach (SmartObject outputObject in smartObjList.SmartObjectsList)
                            {
                                BaseObject item = AssembleOOCComplexType(outputObject.Properties, PndSmartObject.CheckList);
                                
                                if (string.IsNullOrWhiteSpace(itemBaseTypeName) || string.IsNullOrWhiteSpace(itemBaseTypeNamespace))
                                {
                                    if (FilterModelOutOfContextReferences(item))
                                    {
                                        baseObjectCollection.Add(item);
                                    }
                                }
                                else
                                {
                                    if (FilterModelOutOfContextReferences(item))
                                    {
                                        baseObjectCollection.Add(item);
                                    }
                                }

                            }

                            // OrderBy on a bool puts false first, so items whose Type starts with
                            // "Service Instance" (key false) come before all others, and each
                            // group is then ordered by Status. OrderBy is stable, so items with
                            // equal keys keep the server's order.
                            var baseObjectSource = baseObjectCollection.OrderBy(x => !x.Type.StartsWith("Service Instance")).ThenBy(x => x.Status).ToList();
                            baseObjectSource.ForEach(x => modelOOCReference.Add(ObjectToToken(x)));
                            result.Add("ModelOOCReference", modelOOCReference);
                        }
					}
				}
				finally
				{
					ConnectionClass.Cleanup(SmartObjectClientServer);
				}
				return result.ToString();
			}
			return result.ToString();
		}

		/// <summary>
		/// Finds complex types in itemNamespace with the given base type, sending "*" as the Name
		/// input. If any of the three arguments is empty, it returns string.Empty before touching
		/// the connection, and the client gets an empty text/xml body.
		/// </summary>
		private string GetTargetOutOfContextReferences(string session, string itemNamespace, string baseTypeName, string baseTypeNamespace, bool isSystemObject)
		{
			var result = new JObject();
			if (!string.IsNullOrEmpty(session))
			{
				if (string.IsNullOrEmpty(itemNamespace) || string.IsNullOrEmpty(baseTypeName) || string.IsNullOrEmpty(baseTypeNamespace))
					return string.Empty;

				try
				{
					if (SmartObjectClientServer != null)
					{
                        JArray targetOOCReference = new JArray();
					    _contentType = "application/json";

                        SourceCode.SmartObjects.Client.SmartObject smartObj = SmartObjectClientServer.GetSmartObject(ComplexTypePackagingDeploymentServiceSmartObjectId);
                        smartObj.MethodToExecute = "FindItems";
                        smartObj.Properties["SessionName"].Value = session;
                        smartObj.Properties["Name"].Value = "*";
                        smartObj.Properties["Namespace"].Value = itemNamespace;
                        smartObj.Properties["BaseTypeName"].Value = baseTypeName;
                        smartObj.Properties["BaseTypeNamespace"].Value = baseTypeNamespace;
                        SourceCode.SmartObjects.Client.SmartObjectList smartObjList = SmartObjectClientServer.ExecuteList(smartObj);
                        if (smartObjList.SmartObjectsList != null && smartObjList.SmartObjectsList.Count > 0)
                        {
                            foreach (SmartObject outputObject in smartObjList.SmartObjectsList)
                            {
                                BaseObject item = AssembleOOCComplexType(outputObject.Properties, PndSmartObject.ComplexType);
                                // IsSystem is compared as exact encoded text. "True" is kept in
                                // system mode and "False" otherwise. Any other spelling, such as
                                // "true", is dropped in both modes.
                                if (isSystemObject && item.IsSystem.Equals("True"))
                                {
                                    targetOOCReference.Add(ObjectToToken(item));
                                }
                                else if (!isSystemObject && item.IsSystem.Equals("False"))
                                {
                                    targetOOCReference.Add(ObjectToToken(item));
                                }
                            }
					        // The key is added whenever rows came back, so a filter that removes
					        // everything still yields an empty TargetOOCReference array.
					        result.Add("TargetOOCReference", targetOOCReference);
					    }
					}
				}
				finally
				{
					ConnectionClass.Cleanup(SmartObjectClientServer);
				}
				return result.ToString();
			}
			return result.ToString();
		}


		/// <summary>
		/// Finds items that use the named item, querying the checklist or the complex-type
		/// SmartObject according to smartObjectType. The two objects name the same four inputs
		/// differently, so each branch sets its own properties. Any of itemNamespace, baseTypeName
		/// or baseTypeNamespace being empty returns string.Empty, as in
		/// GetTargetOutOfContextReferences.
		/// </summary>
		private string FindItemsUsing(string session, string itemName, string itemNamespace, string baseTypeName, string baseTypeNamespace, string filterBaseName, string filterBaseNamespace, bool isSystemObject, PndSmartObject smartObjectType)
		{
			var result = new JObject();
			if (!string.IsNullOrEmpty(session))
			{
				if (string.IsNullOrEmpty(itemNamespace) || string.IsNullOrEmpty(baseTypeName) || string.IsNullOrEmpty(baseTypeNamespace))
					return string.Empty;

				try
				{
					if (SmartObjectClientServer != null)
					{
                        JArray modelReference = new JArray();
					    _contentType = "application/json";

					    SourceCode.SmartObjects.Client.SmartObject so = null;
					    if (smartObjectType == PndSmartObject.CheckList)
					    {
					        so = SmartObjectClientServer.GetSmartObject(ChecklistPackagingDeploymentServiceSmartObjectId);
					        so.Properties["ItemName"].Value = itemName;
					        so.Properties["ItemNamespace"].Value = itemNamespace;
					        so.Properties["ItemBaseTypeName"].Value = baseTypeName;
					        so.Properties["ItemBaseTypeNamespace"].Value = baseTypeNamespace;
					    }
					    else if(smartObjectType == PndSmartObject.ComplexType)
					    {
					        so = SmartObjectClientServer.GetSmartObject(ComplexTypePackagingDeploymentServiceSmartObjectId);
					        so.Properties["Name"].Value = itemName;
					        so.Properties["Namespace"].Value = itemNamespace;
					        so.Properties["BaseTypeName"].Value = baseTypeName;
					        so.Properties["BaseTypeNamespace"].Value = baseTypeNamespace;
					    }

                        // MethodToExecute must be set before the filter lines, because they look
                        // up the list method by this name.
                        so.MethodToExecute = "FindItemsUsing";
                        so.Properties["SessionName"].Value = session;
                        // Filters are sent when either one is non-blank, and then both are set, so
                        // a blank partner is passed through as given.
                        if (!string.IsNullOrWhiteSpace(filterBaseName) || !string.IsNullOrWhiteSpace(filterBaseNamespace))
					    {
					        so.ListMethods[so.MethodToExecute].Parameters["FindItemsUsingFilterBaseTypeName"].Value = filterBaseName;
					        so.ListMethods[so.MethodToExecute].Parameters["FindItemsUsingFilterBaseTypeNamespace"].Value = filterBaseNamespace;
					    }

                        SourceCode.SmartObjects.Client.SmartObjectList smartObjList = SmartObjectClientServer.ExecuteList(so);
                        if (smartObjList.SmartObjectsList != null && smartObjList.SmartObjectsList.Count > 0)
                        {
                            foreach (SmartObject outputObject in smartObjList.SmartObjectsList)
                            {
                                BaseObject item;

                                // Rows are assembled with the same kind as the queried object, so
                                // the property names read match the object that returned them.
                                item = AssembleOOCComplexType(outputObject.Properties, smartObjectType);
                                if (isSystemObject && item.IsSystem.Equals("True"))
                                {
                                    modelReference.Add(ObjectToToken(item));
                                }
                                else if (!isSystemObject && item.IsSystem.Equals("False"))
                                {
                                    modelReference.Add(ObjectToToken(item));
                                }
                                
                            }

                            // Sorted by the DisplayName token of each serialised item, which is
                            // its HTML-encoded display text. A new JArray is built because the
                            // sort produces a sequence rather than an array.
                            modelReference = new JArray(modelReference.OrderBy(obj => obj["DisplayName"]));
                            result.Add("ModelReference", modelReference);
                        }
					}
				}
				finally
				{
					ConnectionClass.Cleanup(SmartObjectClientServer);
				}
				return result.ToString();
			}
			return result.ToString();
		}

		/// <summary>
		/// Reads one checklist entry by id and wraps it in a one-element SourceObjectInformation
		/// array. A null scalar result leaves "{}".
		/// </summary>
		private string GetSourceObjectInformation(string session, uint complexTypeId)
		{
			var result = new JObject();
			if (!string.IsNullOrEmpty(session))
			{
				try
				{
					if (SmartObjectClientServer != null)
					{
                        JArray sourceObjectInformation = new JArray();
					    _contentType = "application/json";

                        SourceCode.SmartObjects.Client.SmartObject smartObj = SmartObjectClientServer.GetSmartObject(ChecklistPackagingDeploymentServiceSmartObjectId);
                        smartObj.MethodToExecute = "Get";
                        smartObj.Properties["SessionName"].Value = session;
                        // The id was parsed as uint in ProcessRequest and goes back to the server
                        // as decimal text, e.g. 42 becomes "42".
                        smartObj.Properties["ComplexTypeId"].Value = complexTypeId.ToString();
                        SourceCode.SmartObjects.Client.SmartObject smartObjOut = SmartObjectClientServer.ExecuteScalar(smartObj);
                        if (smartObjOut != null)
                        {
                            BaseObject item = AssembleOOCComplexType(smartObjOut.Properties, PndSmartObject.CheckList);
                            sourceObjectInformation.Add(ObjectToToken(item));
					        result.Add("SourceObjectInformation", sourceObjectInformation);
                        }
					    
					}
				}
				finally
				{
					ConnectionClass.Cleanup(SmartObjectClientServer);
				}
				return result.ToString();
			}
			return result.ToString();
		}

		/// <summary>
		/// Returns true once ExecuteScalar completes. False means the session was empty or no
		/// connection was obtained. Server errors are not caught here, so they reach
		/// ProcessRequest's catch instead of producing false.
		/// </summary>
		private bool RefreshGeneratedServiceObject(string session, string siteUrl, string targetListId)
		{
			if (!string.IsNullOrEmpty(session))
			{
				try
				{
					if (SmartObjectClientServer != null)
					{
                        _contentType = "text/plain";

					    SourceCode.SmartObjects.Client.SmartObject smartObj = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);
                        smartObj.MethodToExecute = "RefreshGeneratedServiceObject";
                        smartObj.Properties["k2_Int_Result"].Value = session;
					    smartObj.Properties["SiteURL"].Value = siteUrl;
					    smartObj.Properties["ListId"].Value = targetListId.ToString();
					    SmartObjectClientServer.ExecuteScalar(smartObj);
                        return true;
					}
				}
				finally
				{
					ConnectionClass.Cleanup(SmartObjectClientServer);
				}
			}
			return false;
		}

		/// <summary>
		/// Asks the helper object which target fields are missing for the complex type. Each row
		/// becomes a MISSINGFIELDNAME entry carrying only Name and DisplayName.
		/// DefaultContentTypeMatch and ListWarning come from the first row only. For example, three
		/// rows give three MissingFieldNames entries plus the two values of row 0, and no rows give
		/// "{}".
		/// </summary>
		private string CompareLists(string session, uint complexTypeId, string targetItemName, string targetItemNamespace)
		{
			var result = new JObject();
			if (!string.IsNullOrEmpty(session))
			{
				try
				{
					if (SmartObjectClientServer != null)
					{
                        JArray missingFieldNames = new JArray();
					    _contentType = "application/json";

                        SourceCode.SmartObjects.Client.SmartObject smartObj = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);
                        smartObj.MethodToExecute = "CompareLists";
                        smartObj.Properties["k2_Int_Result"].Value = session;
                        smartObj.Properties["ComplexTypeId"].Value = complexTypeId.ToString();
					    smartObj.Properties["TargetItemName"].Value = targetItemName.ToString();
					    smartObj.Properties["TargetItemNamespace"].Value = targetItemNamespace.ToString();
					    SourceCode.SmartObjects.Client.SmartObjectList smartObjList = SmartObjectClientServer.ExecuteList(smartObj);
                        if (smartObjList.SmartObjectsList != null && smartObjList.SmartObjectsList.Count > 0)
                        {
                            foreach (SmartObject outputObject in smartObjList.SmartObjectsList)
                            {
                                // The assignment compiles because Field is a BaseObject, the same
                                // fact that lets ObjectToToken accept it.
                                BaseObject item = AssembleField(outputObject.Properties, "MISSINGFIELDNAME");
                                missingFieldNames.Add(ObjectToToken(item));
                            }
                            result.Add("MissingFieldNames", missingFieldNames);

                            string defaultContentTypeMatch = string.Empty;
                            string listWarning = string.Empty;
                            if (smartObjList.SmartObjectsList.Count > 0)
                            {
                                // These two values are copied as returned, without the HTML
                                // encoding applied to the field names above.
                                defaultContentTypeMatch =
                                    smartObjList.SmartObjectsList[0].Properties["DefaultContentTypeMatch"].Value;
                                listWarning = smartObjList.SmartObjectsList[0].Properties["ListWarning"].Value;
                            }

                            result.Add("DefaultContentTypeMatch", defaultContentTypeMatch);
                            result.Add("ListWarning", listWarning);
                        }
					}
				}
				finally
				{
					ConnectionClass.Cleanup(SmartObjectClientServer);
				}
				return result.ToString();
			}
			return result.ToString();
		}

		/// <summary>
		/// Checks the signature of the first item in jstring against the target. jstring must be a
		/// JSON array with at least one element, and ToString is called on its Id, Name and
		/// Namespace. Unlike ResolveMultiple, the name and namespace are sent without HTML
		/// decoding.
		/// </summary>
		private string CompareSmartObjectSignature(string session, string jstring)
		{
			var result = new JObject();
			if (!string.IsNullOrEmpty(session))
			{
				try
				{
					if (SmartObjectClientServer != null)
					{
                        var baseObjCollection = (BaseObject[])JsonConvert.DeserializeObject(jstring, typeof(BaseObject[]));
                        _contentType = "application/json";

                        SourceCode.SmartObjects.Client.SmartObject smartObj = SmartObjectClientServer.GetSmartObject(SharePointIntegrationWorkflowHelperMethodsSmartObjectId);
                        smartObj.MethodToExecute = "CompareSmartObjectSignature";
                        smartObj.Properties["k2_Int_Result"].Value = session;
                        smartObj.Properties["ComplexTypeId"].Value = baseObjCollection[0].Id.ToString();
					    smartObj.Properties["TargetItemName"].Value = baseObjCollection[0].Name.ToString();
					    smartObj.Properties["TargetItemNamespace"].Value = baseObjCollection[0].Namespace.ToString();
					    SourceCode.SmartObjects.Client.SmartObjectList smartObjList = SmartObjectClientServer.ExecuteList(smartObj);
                        if (smartObjList.SmartObjectsList != null && smartObjList.SmartObjectsList.Count > 0)
                        {
                            foreach (SmartObject outputObject in smartObjList.SmartObjectsList)
                            {
                                // JObject.Add throws when the key already exists, so this loop
                                // completes only when the list has exactly one row. That row's
                                // MissingProperties and MissingMethods values are copied
                                // unencoded.
                                result.Add("MissingProperties", outputObject.Properties["MissingProperties"].Value);
                                result.Add("MissingMethods", outputObject.Properties["MissingMethods"].Value);
                            }
                        }
					}
				}
				finally
				{
					ConnectionClass.Cleanup(SmartObjectClientServer);
				}
				return result.ToString();
			}
			return result.ToString();
		}

		/// <summary>
		/// Closes the session by name through the session SmartObject. True and false mean the same
		/// here as in RefreshGeneratedServiceObject.
		/// </summary>
		private bool CloseSession(string session)
		{
			if (!string.IsNullOrEmpty(session))
			{
				try
				{
					if (SmartObjectClientServer != null)
					{
                        _contentType = "text/plain";

					    SourceCode.SmartObjects.Client.SmartObject smartObj = SmartObjectClientServer.GetSmartObject(SessionSmartObjectId);
                        smartObj.MethodToExecute = "Close";
                        smartObj.Properties["Name"].Value = session;
					    SmartObjectClientServer.ExecuteScalar(smartObj);
                        return true;
					}
				}
				finally
				{
					ConnectionClass.Cleanup(SmartObjectClientServer);
				}
			}
			return false;
		}
		#endregion


		/// <summary>
		/// Selects which SmartObject FindItemsUsing queries and which property names
		/// AssembleOOCComplexType reads. ProcessRequest parses it from the smartObjectType form
		/// field by member name.
		/// </summary>
		private enum PndSmartObject
		{
			ComplexType,
			CheckList
		}

		/// <summary>
		/// Names of SmartObject properties and list-method parameters, matching the literals used
		/// in the methods above. The two FindItemsUsedBy constants hold the parameter names that
		/// FindItemsUsing sets.
		/// </summary>
		private static class PropertyNames
		{
			public const string SessionName = "SessionName";
			public const string DisplayName = "DisplayName";
			public const string ItemName = "ItemName";
			public const string ItemNamespace = "ItemNamespace";
			public const string ItemBaseDisplayName = "ItemBaseDisplayName";
			public const string ItemBaseTypeName = "ItemBaseTypeName";
			public const string ItemBaseTypeNamespace = "ItemBaseTypeNamespace";
			public const string Name = "Name";
			public const string Namespace = "Namespace";
			public const string ExistingItemDisplayName = "ExistingItemDisplayName";
			public const string ExistingItemName = "ExistingItemName";
			public const string ExistingItemNamespace = "ExistingItemNamespace";
			public const string HasTarget = "HasTarget";
			public const string UseTarget = "UseTarget";
			public const string BaseTypeName = "BaseTypeName";
			public const string BaseTypeDisplayName = "BaseTypeDisplayName";
			public const string BaseTypeNamespace = "BaseTypeNamespace";
			public const string ConfigureUrl = "ConfigureUrl";
			public const string ComplexTypeId = "ComplexTypeId";
			public const string Id = "Id";
			public const string Resolved = "Resolved";
			public const string FindItemsUsedByFilterBaseTypeName = "FindItemsUsingFilterBaseTypeName";
			public const string FindItemsUsedByFilterBaseTypeNamespace = "FindItemsUsingFilterBaseTypeNamespace";
			public const string MessageTypeImagePath = "MessageTypeImagePath";
			public const string ItemImagePath = "ItemImagePath";
			public const string Message = "Message";
			public const string AllowUseSource = "AllowUseSource";
			public const string AllowUseTarget = "AllowUseTarget";
			public const string IsExcluded = "IsExcluded";
			public const string IsSystem = "IsSystem";
			public const string TargetItemImagePath = "TargetItemImagePath";
		}


		#endregion
	}
}
