/*
 * Answers the event wizard's AJAX posts. Page_Load reads the "request" form field, hands the other
 * form fields to one private handler, and always writes that handler's string to the response: raw
 * XML, HTML from a compiled XSLT type, or an "id|payload" pair. Lookup handlers open a short-lived
 * Assemblies or EventAuthoring connection built from the EventBusServer and EventBusServerPort app
 * settings, and dispose of it in finally. Tree handlers instead create the object browser named in
 * the "eventbusobjectbrowsers" configuration section. Unless authenticationMode is Forms, the tree
 * and authoring handlers impersonate the Windows caller and undo it in finally. Saving an event
 * goes through EventBusUtils, and the returned ID is then filed in a category tree.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using SourceCode.Categories.Client;
using System.Web.Configuration;
using System.Collections.Generic;
using SourceCode.Data.SmartObjectsClient;

public partial class EventBus_EventBus_Wizard_Ajax : System.Web.UI.Page
{
	/// <summary>
	/// Joins and splits the parallel lists posted by the client (assemblyList, classList,
	/// methodList) and the XSLT parameter name/value lists, so no item may contain it. For example,
	/// "A☺B" splits into "A" and "B". The same character also sits between the two drop-data values
	/// in the hyperlink template.
	/// </summary>
	private const char separator = '☺';

	/// <summary>
	/// With no form fields, strReturn stays "" and an empty body is written. Otherwise exactly one
	/// handler runs, and its result or the packed error text is written in finally.
	/// </summary>
	protected void Page_Load(object sender, System.EventArgs e)
	{
		string strReturn = "";
		string strRequest = "";

		try
		{
			if (Request.Form.Count > 0)
			{
				// A post without a "request" field leaves strRequest null, so the IndexOf call
				// below throws, and the catch reports it as a packed exception.
				strRequest = Request.Form["request"];

				// When a form key is posted more than once, ASP.NET joins the values with commas.
				// Only the text after the last comma is kept, so "populateTreeNode,getAssemblies"
				// dispatches to getAssemblies.
				if (strRequest.IndexOf(",") > -1)
				{
					strRequest = strRequest.Substring(strRequest.LastIndexOf(",") + 1);
				}

				switch (strRequest)
				{
					case "populateTreeNode":
						// int.Parse throws when currentIndent is missing or not numeric. That
						// error reaches the catch, so no tree HTML is returned.
						strReturn = populateTreeNode(Request.Form["data"], int.Parse(Request.Form["currentIndent"]), Request.Form["childDivID"], Request.Form["activeStepRowID"], Request.Form["eventtypeid"]);
						break;
					case "saveCustomEventCriteria":
						strReturn = saveCustomEventCriteria(Request.Form["dataToSave"]);
						break;
					case "getCustomEventWithMappings":
						strReturn = getCustomEventWithMappings(int.Parse(Request.Form["customEventId"]));
						break;
					case "locateObjectInTree":
						strReturn = locateObjectInTree(Request.Form["data"], int.Parse(Request.Form["currentIndent"]), Request.Form["childDivID"], Request.Form["activeStepRowID"]);
						break;
					case "savePolicyMapping":
						strReturn = savePolicyMapping(Request.Form["sfMappingData"], int.Parse(Request.Form["customEventID"]), Request.Form["stepRowID"]);
						break;
					case "saveCustomEventWithMappings":
						string treetype = Request.Form["treetype"];
						string catID = Request.Form["catid"];
						//determine if Mail Web Service Event
						string eventtypeid = Request.Form["eventtypeid"];
						// Passes both the target category/tree and the category/tree the event was
						// edited from, so that saveEventToCategory can move the entry when they
						// differ.
						strReturn = saveCustomEventWithMappings(Request.Form["dataToSave"], catID, treetype, Request.Form["editcatid"], Request.Form["edittreetype"], Request.Form["action"], eventtypeid);
						break;
					case "getAssemblies":
						string filter = Request.Form["filter"];
						string xml = getAssemblies(filter);
						// The server returns assembly XML, and the compiled stylesheet type turns
						// it into the HTML list the wizard shows. A malformed or empty XML string
						// makes LoadXml throw.
						strReturn = RenderHTMLFromXML(xml, typeof(SourceCode.WorkSpace.Web.Xslt.EventAssemblyList));
						break;
					case "getAssemblyClasses":
						string assemblyname = Request.Form["assemblyname"];
						string xml1 = getAssemblyClasses(assemblyname);
						strReturn = RenderHTMLFromXML(xml1, typeof(SourceCode.WorkSpace.Web.Xslt.EventAssemblyClassList));
						break;
					case "getAssemblyClassMethods":
						string assemblyname1 = Request.Form["assemblyname"];
						string classname = Request.Form["classname"];
						string xml2 = getAssemblyClassMethods(assemblyname1, classname);
						strReturn = RenderHTMLFromXML(xml2, typeof(SourceCode.WorkSpace.Web.Xslt.EventAssemblyClassMethodList));
						break;
					case "getAssemblyMethodParams":
						string assemblyname2 = Request.Form["assemblyname"];
						string classname1 = Request.Form["classname"];
						string method = Request.Form["method"];
						// Unlike the other assembly requests, this one returns the raw parameter
						// XML. The client later posts that XML back through
						// getAssemblyMethodParamsHTML to get it rendered.
						strReturn = getAssemblyMethodParams(assemblyname2, classname1, method);
						break;
					case "getAssemblyMethodParamsHTML":
						string assemblyname3 = Request.Form["assemblyname"];
						string classname2 = Request.Form["classname"];
						string method1 = Request.Form["method"];
						string xml3 = Request.Form["xml"];

						// Names and values are built in the same order, because
						// RenderHTMLFromXMLwithParams pairs them by index. Here the stylesheet
						// receives assemblyname, classname and method as parameters.
						string paramNames = "assemblyname" + separator.ToString() + "classname" + separator.ToString() + "method";
						string paramValues = assemblyname3 + separator.ToString() + classname2 + separator.ToString() + method1;

						strReturn = RenderHTMLFromXMLwithParams(xml3, typeof(SourceCode.WorkSpace.Web.Xslt.EventAssemblyMethodParamList), paramNames, paramValues);
						break;
					case "getAssemblyMethodsHTML":
						string assemblyList = Request.Form["assemblyList"];
						string classList = Request.Form["classList"];
						string methodList = Request.Form["methodList"];

						// If any list is empty, no server calls are made. An empty table is
						// returned with the same id that the full render produces, so the client
						// can swap it in the same way.
						if (assemblyList == "" || classList == "" || methodList == "")
							strReturn = "<table id=\"tblEventAssemblyActionList\" style=\"width: 96%\" cellpadding=\"0\" cellspacing=\"0\"></table>";
						else
							strReturn = getAssemblyMethodsHTML(assemblyList, classList, methodList);

						break;
					case "getEventLoadedMethodParams":
						string xml4 = Request.Form["xml"];
						strReturn = getEventLoadedMethodParams(xml4);
						break;

					default:
						// invalid parameter was passed in the request
						throw new Exception(String.Format("Parameter: request ('{0}') is invalid.", Server.HtmlEncode(strRequest)));
				}
			}
		}
		catch (Exception ex)
		{
			// something went wrong
			strReturn = EventBusUtils.packException("System Exception", "Server", ex.Message.ToString());
		}
		finally
		{
			// send the response back to the client
			Response.Write(strReturn);
		}
	}

	/// <summary>
	/// Parses the XML, loads the stylesheet from its compiled type, and transforms it with no
	/// parameters into a StringBuilder through a StringWriter. The HTML text is returned.
	/// </summary>
	private string RenderHTMLFromXML(string xml, Type xsltType)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		XmlDocument xdoc = new XmlDocument();
		xdoc.LoadXml(xml);
		XsltArgumentList argList = new XsltArgumentList();
		XslCompiledTransform xslt = new XslCompiledTransform();
		xslt.Load(xsltType);
		StringWriter writer = new StringWriter(sb);
		xslt.Transform(xdoc, argList, writer);
		writer.Flush();
		return sb.ToString();
	}

	/// <summary>
	/// Works like RenderHTMLFromXML, but first turns two separator-joined lists into XSLT
	/// parameters.
	/// </summary>
	private string RenderHTMLFromXMLwithParams(string xml, Type xsltType, string ParamNames, string ParamValues)
	{
		XmlDocument xdoc = new XmlDocument();
		// No external resolver is used while loading, so DTDs and external entities are not
		// fetched.
		xdoc.XmlResolver = null;
		xdoc.LoadXml(xml);
		XsltArgumentList argList = new XsltArgumentList();
		// Names and values are paired by position. Both lists must have the same number of items,
		// or indexing the values array throws. A value that itself contains the separator would
		// shift every later pair.
		string[] mappingDetailParams = ParamNames.Split(new char[] { separator });
		string[] mappingDetailValues = ParamValues.Split(new char[] { separator });

		for (int i = 0; i < mappingDetailParams.Length; i++)
		{
			// The empty namespace URI matches top-level xsl:param declarations that have no
			// namespace prefix.
			argList.AddParam(mappingDetailParams[i], "", mappingDetailValues[i]);
		}
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		XslCompiledTransform xslt = new XslCompiledTransform();
		xslt.Load(xsltType);
		StringWriter writer = new StringWriter(sb);
		xslt.Transform(xdoc, argList, writer);
		writer.Flush();
		return sb.ToString();
	}

	/// <summary>
	/// Opens a connection for this one call, fetches the assembly list XML for the filter, and
	/// disposes of the connection in finally. The three methods that follow repeat this pattern
	/// with a different query.
	/// </summary>
	private string getAssemblies(string filter)
	{
		string x = "";

        SourceCode.EventBus.ClientAPI.Assemblies ass = null;
		try
		{
            ass = new SourceCode.EventBus.ClientAPI.Assemblies();
			ass.CreateConnection();
			// The port setting goes through uint.Parse, so a missing or non-numeric
			// EventBusServerPort makes the call throw before any connection opens.
			ass.Connection.Open(ConnectionClass.GetConnectionString(System.Configuration.ConfigurationManager.AppSettings["EventBusServer"], uint.Parse(System.Configuration.ConfigurationManager.AppSettings["EventBusServerPort"])));
			x = ass.GetAssembliesXml(filter);
		}
		catch (Exception ex)
		{
			// The error goes back up to Page_Load, whose catch sends only its message to the
			// client.
			throw ex;
		}
		finally
		{
            // Also reached when the constructor or CreateConnection throws; ass can still be null
            // at that point.
            ConnectionClass.DisposeOfBaseApi(ass);
		}
		return x;
	}

	private string getAssemblyClasses(string assemblyname)
	{
		string x = "";

		SourceCode.EventBus.ClientAPI.Assemblies ass = null;
		try
		{
			ass = new SourceCode.EventBus.ClientAPI.Assemblies();
			ass.CreateConnection();
			ass.Connection.Open(ConnectionClass.GetConnectionString(System.Configuration.ConfigurationManager.AppSettings["EventBusServer"], uint.Parse(System.Configuration.ConfigurationManager.AppSettings["EventBusServerPort"])));
			x = ass.GetAssemblyClassesXml(assemblyname, true);
		}
		catch (Exception ex)
		{
			throw ex;
		}
		finally
		{
			ConnectionClass.DisposeOfBaseApi(ass);
		}
		return x;
	}

	private string getAssemblyClassMethods(string assemblyname, string classname)
	{
		string x = "";

		SourceCode.EventBus.ClientAPI.Assemblies ass = null;
		try
		{
			ass = new SourceCode.EventBus.ClientAPI.Assemblies();
			ass.CreateConnection();
			ass.Connection.Open(ConnectionClass.GetConnectionString(System.Configuration.ConfigurationManager.AppSettings["EventBusServer"], uint.Parse(System.Configuration.ConfigurationManager.AppSettings["EventBusServerPort"])));
			// Returns the methods XML for one class. getAssemblyMethodsHTML later searches this
			// XML for a methodinfo element by its methodsignature attribute.
			x = ass.GetMethodsXml(assemblyname, classname, true, true);
		}
		catch (Exception ex)
		{
			throw ex;
		}
		finally
		{
			ConnectionClass.DisposeOfBaseApi(ass);
		}
		return x;
	}

	private string getAssemblyMethodParams(string assemblyname, string classname, string method)
	{
		string x = "";

		SourceCode.EventBus.ClientAPI.Assemblies ass = null;
		try
		{
			ass = new SourceCode.EventBus.ClientAPI.Assemblies();
			ass.CreateConnection();
			ass.Connection.Open(ConnectionClass.GetConnectionString(System.Configuration.ConfigurationManager.AppSettings["EventBusServer"], uint.Parse(System.Configuration.ConfigurationManager.AppSettings["EventBusServerPort"])));
			// The parameter XML returned here is sent to the client as is, or spliced into a
			// method element by getEventLoadedMethodParams.
			x = ass.GetParametersXml(assemblyname, classname, method);
		}
		catch (Exception ex)
		{
			throw ex;
		}
		finally
		{
			ConnectionClass.DisposeOfBaseApi(ass);
		}
		return x;
	}

	/// <summary>
	/// Renders one level of the object-browser tree as HTML. The data string selects what is shown.
	/// An empty string lists every configured browser as a root item. "id" with no ":.:" keeps only
	/// the browser ID and loads nothing into xmlDoc. ":.:id" opens the root of browser "id".
	/// "id:.:node" asks browser "id" for the children of "node". The result is prefixed with
	/// childDivID and "|".
	/// </summary>
	private string populateTreeNode(string data, int currentIndent, string childDivID, string activeStepRowID, string eventtypeid)
	{
		SourceCode.EventBus.Common.ObjectBrowser.TreeData node = null;
		XmlDocument xmlDoc = null;
		SourceCode.EventBus.Common.ObjectBrowsersInfo obsInfo = null;
		SourceCode.EventBus.Common.ObjectBrowserInfo objBrowsInfo = null;
		string strObjectBrowserID = "";
		WindowsImpersonationContext impersonatedUser = null;
		XsltArgumentList argList = null;

		try
		{
			obsInfo = (SourceCode.EventBus.Common.ObjectBrowsersInfo)System.Configuration.ConfigurationManager.GetSection("eventbusobjectbrowsers");

			// The cast needs the request to be Windows-authenticated; under any other non-Forms
			// identity type it throws before impersonating.
			if (WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
			{
				WindowsIdentity identity = (WindowsIdentity)System.Web.HttpContext.Current.User.Identity;
				impersonatedUser = identity.Impersonate();
			}
			xmlDoc = new XmlDocument();

			if (data == "")
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><data>");
				// Each configured browser becomes one li element whose id, eventidentifier and
				// returndata are all the browser ID. Attribute values are inserted as they are,
				// without escaping.
				foreach (SourceCode.EventBus.Common.ObjectBrowserInfo objBrowInfo in obsInfo)
				{
					sb.Append("<li id=\"" + objBrowInfo.ID + "\"");
					// A new GUID is generated on every call, so each rendered node gets a distinct
					// uiid even when the same browser is expanded twice.
					sb.Append(" uiid=\"" + Guid.NewGuid().ToString() + "\"");
					sb.Append(" displayname=\"" + objBrowInfo.DisplayName + "\"");
					sb.Append(" eventidentifier=\"" + objBrowInfo.ID + "\"");
					sb.Append(" returndata=\"" + objBrowInfo.ID + "\"");
					sb.Append(" imageclosed=\"" + objBrowInfo.ImageClosed + "\"");
					sb.Append(" imageopen=\"" + objBrowInfo.ImageOpen + "\"");
					sb.Append(" listtype=\"List\"/>");
				}
				sb.Append("</data>");

				xmlDoc.LoadXml(sb.ToString());
			}
			else
			{
				// No ":.:" marker: the whole string is taken as the browser ID and no tree is
				// fetched for it.
				if (data.IndexOf(":.:") == -1)
				{
					strObjectBrowserID = data;
					data = "";
				}
				else
				{
					// A marker at index 0 means the ID follows the marker and there is no node
					// data. For example, ":.:abc" gives the ID "abc" and empty data, which GetTree
					// treats as the request for the browser's root.
					if (data.IndexOf(":.:") == 0)
					{
						strObjectBrowserID = data.Substring(data.IndexOf(":.:") + 3);
						data = "";
					}
					else
					{
						// A marker further in splits the string. For example, "abc:.:node1" gives
						// the ID "abc" and the data "node1".
						strObjectBrowserID = data.Substring(0, data.IndexOf(":.:"));
						data = data.Substring(data.IndexOf(":.:") + 3);
					}

					//Get the Object browser from configuration
					objBrowsInfo = obsInfo.Item(strObjectBrowserID);
					//Get object browser Type & connection string
					object objBrowser = SourceCode.EventBus.Utils.Reflection.ReflectionUtils.GetAssemblyTypeInstance(objBrowsInfo.AssemblyFullName, objBrowsInfo.AssemblyTypeProvider);

					// These two configured browsers store their ConnectionString as "server,port",
					// which is expanded into a full connection string. For example, "host,5555"
					// gives the server "host" and the port 5555. A value without a comma throws on
					// servePort[1]. All other browsers get their configured string unchanged.
					if (objBrowsInfo.ID == "61012dd2-ebfd-4dde-8639-340befc0f974" || objBrowsInfo.ID == "bc76ec99-6acd-4e9a-8dd8-db05b6be30ee")
					{
						//Set Connection String
						string[] servePort = objBrowsInfo.ConnectionString.Split(new char[] { ',' });
						((SourceCode.EventBus.Interfaces.IObjectBrowser)objBrowser).ConnectionString = ConnectionClass.GetConnectionString(servePort[0], uint.Parse(servePort[1]));
					}
					else
					{
						//Set Connection String
						((SourceCode.EventBus.Interfaces.IObjectBrowser)objBrowser).ConnectionString = objBrowsInfo.ConnectionString;
					}
					//Get Tree
					node = ((SourceCode.EventBus.Interfaces.IObjectBrowser)objBrowser).GetTree(data);
					//Get XML 
					xmlDoc.LoadXml(node.ToXml());
				}
			}

			//Retrieve all neccessary parameters for the stylesheet transform
			string altExpand = Resources.EventBus.AltExpand;
			// Each level indents four more than its parent. With a currentIndent of 8, this
			// level's prefix is eight &#160; entities and its children receive 12.
			int nextIndent = currentIndent + 4;
			string currentIndentString = getIndentString("Image", currentIndent);
			// The stylesheet needs the bare ID. For example, "childCont_ab12" becomes "ab12".
			string clickedDivID = childDivID.Replace("childCont_", "");
			argList = new XsltArgumentList();
			argList.AddParam("currentIndentString", "", currentIndentString);
			argList.AddParam("nextIndent", "", nextIndent);
			argList.AddParam("altExpand", "", altExpand);
			argList.AddParam("objectBrowserID", "", strObjectBrowserID);
			argList.AddParam("activeStepRowID", "", activeStepRowID);
			argList.AddParam("clickedDivID", "", clickedDivID);
			//Determine if Event is Mail or Custom
			argList.AddParam("eventType", "", eventtypeid == "3" ? "Mail" : "Custom");
			string strReturn = EventBusUtils.writeXslToString(xmlDoc, typeof(SourceCode.WorkSpace.Web.Xslt.PopulateTreeNode), argList);
			// Putting the container ID before the "|" tells the caller which div the returned HTML
			// fills.
			return (childDivID + "|" + strReturn);
		}
		finally
		{
			// Reverts to the process identity even if building the tree threw. impersonatedUser is
			// non-null only when impersonation actually happened.
			if (impersonatedUser != null)
			{
				impersonatedUser.Undo();
			}

			argList = null;
			node = null;
			xmlDoc = null;
			objBrowsInfo = null;
			obsInfo = null;
		}
	}

	/// <summary>
	/// Only the "Image" type produces output: currentIndent copies of the &amp;#160; entity, so 3
	/// gives three of them. Zero, a negative count or any other type returns "".
	/// </summary>
	private string getIndentString(string indentType, int currentIndent)
	{
		string retVal = "";
		switch (indentType)
		{
			case "Image":
				for (int i = 0; i < currentIndent; i++)
				{
					retVal += "&#160;";
				}
				break;
		}
		return retVal;
	}

	/// <summary>
	/// Loads one custom event with its condition and action policy mappings, and writes them as XML
	/// for the wizard. The root is data; a customevent element comes first, then
	/// smartfunctionmappings holding one smartfunctionmapping per policy, conditions first and then
	/// actions. If the event is not found, only an empty data element is returned.
	/// </summary>
	private string getCustomEventWithMappings(int customEventId)
	{
		System.Text.StringBuilder stb = new System.Text.StringBuilder();
		XmlWriter xmlWriter = null;
		SourceCode.EventBus.Authoring.SourceField sField = null;
		WindowsImpersonationContext impersonatedUser = null;
		SourceCode.EventBus.ClientAPI.EventAuthoring eventAuthoring = null;
		try
		{
			if (WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
			{
				WindowsIdentity identity = (WindowsIdentity)System.Web.HttpContext.Current.User.Identity;
				impersonatedUser = identity.Impersonate();
			}
			eventAuthoring = new SourceCode.EventBus.ClientAPI.EventAuthoring();
			eventAuthoring.CreateConnection();
			eventAuthoring.Connection.Open(ConnectionClass.GetConnectionString(System.Configuration.ConfigurationManager.AppSettings["EventBusServer"], uint.Parse(System.Configuration.ConfigurationManager.AppSettings["EventBusServerPort"])));
			SourceCode.EventBus.Authoring.CustomEvent customEvent = eventAuthoring.GetCustomEventWithMappings(customEventId);
			// The connection is closed once the event is fetched. The rest of the method only
			// reads the in-memory object, and finally still disposes of eventAuthoring.
			eventAuthoring.Connection.Close();
			string objectName = "kkk";

			// A writer over a StringBuilder is UTF-16, so its XML declaration says
			// encoding="utf-16". That declaration is rewritten once the document is complete.
			xmlWriter = XmlWriter.Create(stb);
			xmlWriter.WriteStartElement("data");
			if (customEvent != null)
			{
				xmlWriter.WriteStartElement("customevent");
				xmlWriter.WriteAttributeString("objectbrowserid", customEvent.SystemID);
				xmlWriter.WriteAttributeString("customeventid", customEvent.ID.ToString());
				xmlWriter.WriteAttributeString("customeventname", customEvent.Name);
				xmlWriter.WriteAttributeString("customeventdescription", customEvent.Description);
				xmlWriter.WriteAttributeString("eventlistguid", customEvent.EventIdentifier);
				xmlWriter.WriteAttributeString("objectname", objectName);
				xmlWriter.WriteAttributeString("eventtypeid", customEvent.EventTypeID.ToString());


				// The event type chooses which fields fill the action mapping attributes, and it
				// decides whether Mail body text needs paragraph conversion.
				int eventTypeId = customEvent.EventTypeID;
				xmlWriter.WriteAttributeString("data", customEvent.EventData);
				xmlWriter.WriteEndElement();
				xmlWriter.WriteStartElement("smartfunctionmappings");
				foreach (SourceCode.EventBus.Authoring.PolicyMapping pMap in customEvent.ConditionalPolicyMappings)
				{
					xmlWriter.WriteStartElement("smartfunctionmapping");
					xmlWriter.WriteAttributeString("sfname", pMap.PolicyName);
					xmlWriter.WriteAttributeString("sfnamespace", pMap.PolicyNameSpace);
					xmlWriter.WriteAttributeString("sfmajorversion", pMap.PolicyMajorVersion.ToString());
					xmlWriter.WriteAttributeString("epmid", pMap.ID.ToString());
					// Every mapping is written with loaded="false", whatever its actual state.
					xmlWriter.WriteAttributeString("loaded", "false");
					xmlWriter.WriteStartElement("policytype");
					xmlWriter.WriteString("Condition");
					xmlWriter.WriteEndElement();
					// The mappings wrapper is opened only when there are input mappings, and it is
					// closed under the same test. Without input mappings, a return mapping is
					// written directly inside smartfunctionmapping.
					if (pMap.InputMappings.Count > 0)
					{
						xmlWriter.WriteStartElement("mappings");
					}
					foreach (SourceCode.EventBus.Authoring.InputMapping iMap in pMap.InputMappings)
					{
						// Condition mappings use only the first source field, and this throws if a
						// mapping has none.
						sField = ((SourceCode.EventBus.Authoring.InputMapping)iMap).SourceFields[0];
						xmlWriter.WriteStartElement("mapping");
						xmlWriter.WriteStartElement("mapped");
						xmlWriter.WriteString(iMap.PolicyField.Name);
						xmlWriter.WriteEndElement();
						// Each part writes six sibling elements. A field with several parts
						// repeats the group inside one mapping element.
						foreach (SourceCode.EventBus.Authoring.SourceFieldPart sFieldPart in sField.SourceFieldParts)
						{
							xmlWriter.WriteStartElement("mappedto");
							xmlWriter.WriteString(sFieldPart.DataProviderData);
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("mappedtodisplayname");
							xmlWriter.WriteString(sFieldPart.DisplayName);
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("mappedtodataprovider");
							xmlWriter.WriteAttributeString("value", sFieldPart.DataProvider);
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("mappedtodataproviderdata");
							xmlWriter.WriteAttributeString("value", sFieldPart.DataProviderData);
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("islist");
							xmlWriter.WriteAttributeString("value", sFieldPart.IsList.ToString());
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("providertype");
							xmlWriter.WriteAttributeString("value", (sFieldPart.IsValueType) ? "ValueType" : "Other");
							xmlWriter.WriteEndElement();
						}
						xmlWriter.WriteEndElement();
					}
					// An empty Return adds nothing. Otherwise the return target goes into its own
					// mapping element holding a return child.
					if (pMap.Return != "")
					{
						xmlWriter.WriteStartElement("mapping");
						xmlWriter.WriteStartElement("return");
						xmlWriter.WriteString(pMap.Return);
						xmlWriter.WriteEndElement();
						xmlWriter.WriteEndElement();
					}
					if (pMap.InputMappings.Count > 0)
					{
						xmlWriter.WriteEndElement();
					}
					xmlWriter.WriteEndElement();
				}
				foreach (SourceCode.EventBus.Authoring.PolicyMapping pMap in customEvent.ActionPolicyMappings)
				{
					xmlWriter.WriteStartElement("smartfunctionmapping");
					// Type 1 action mappings reuse the sf attribute names for an assembly call:
					// sfname holds the assembly full name, sfnamespace the type name, and
					// sfmajorversion the method signature. Types 2 and 3 use the policy fields.
					// Any other type writes no sf attributes.
					switch (eventTypeId)
					{
						case 1:
							xmlWriter.WriteAttributeString("sfname", pMap.AssemblyFullName);
							xmlWriter.WriteAttributeString("sfnamespace", pMap.AssemblyTypeName);
							xmlWriter.WriteAttributeString("sfmajorversion", pMap.MethodSignature);
							break;
						case 2:
                        case 3://EventType "Mail Web Service event"
							xmlWriter.WriteAttributeString("sfname", pMap.PolicyName);
							xmlWriter.WriteAttributeString("sfnamespace", pMap.PolicyNameSpace);
							xmlWriter.WriteAttributeString("sfmajorversion", pMap.PolicyMajorVersion.ToString());
							break;
					}
					xmlWriter.WriteAttributeString("epmid", pMap.ID.ToString());
					xmlWriter.WriteAttributeString("loaded", "false");
					xmlWriter.WriteStartElement("policytype");
					xmlWriter.WriteString("Action");
					xmlWriter.WriteEndElement();
					if (pMap.InputMappings.Count > 0)
					{
						xmlWriter.WriteStartElement("mappings");
					}

					// Hyperlink token template. Argument {0} is the URL data and {1} the display
					// data, joined by the separator in EventDropData. The visible text shows {3},
					// the display name, and {2}, the URL name.
					string hyperLinkTextFormat = "<SPAN contentEditable=false style=\"BACKGROUND-COLOR: #6db43f\" sel=\"false\" unselectable=\"on\" EventDropType=\"MULTIPARTHYPERLINK\"EventDropData=\"{0}☺{1}\">[Hyperlink] Display: [{3}] URL: [{2}] </SPAN>"; foreach (SourceCode.EventBus.Authoring.InputMapping iMap in pMap.InputMappings)
					{
						string data = "";
						// The combined path is taken when there is more than one source field,
						// when the first part is not a plain value, or when the field is a
						// hyperlink. It rebuilds the whole mapping as one HTML string. A single
						// literal value goes to the simple path below. A mapping with no source
						// fields or parts throws on the [0] index.
						if (iMap.SourceFields.Count > 1 || iMap.SourceFields[0].SourceFieldParts[0].DataProvider != "SourceCode.EventBus.Mapping.ValueTypeDataProvider"
									|| iMap.SourceFields[0].DesignData == "FormatToURL")
						{
							System.Text.StringBuilder stb1 = new System.Text.StringBuilder();
							foreach (SourceCode.EventBus.Authoring.SourceField eField in iMap.SourceFields)
							{
								int sourceFieldPartsCount = eField.SourceFieldParts.Count;
								//Events hyperlink support
								switch (eField.DesignData)
								{
									// Hyperlink parts alternate: positions 1, 3 and so on set the
									// URL side, and positions 2, 4 and so on set the display side,
									// with later parts overwriting earlier ones. For example, two
									// parts give part 1 as the URL and part 2 as the display text.
									// A single part serves as both.
									case "FormatToURL":
										int sFieldPartIndex = 0;
										string strDataForDisplay = "";
										string strDataForURL = "";
										string strDispNameForEnd = "";
										string strDispNameForStart = "";
										foreach (SourceCode.EventBus.Authoring.SourceFieldPart sFieldPart in eField.SourceFieldParts)
										{
											sFieldPartIndex++;
											if (eField.DesignData == "FormatToURL")
											{
												if (sourceFieldPartsCount == 1)
												{
													// Drop data for a field token is seven "~"-separated
													// values: SystemID, provider, provider data, the
													// display name twice, "False", and the data type.
													strDataForDisplay = string.Format("{0}~{1}~{2}~{3}~{4}~{5}~{6}", customEvent.SystemID, sFieldPart.DataProvider, sFieldPart.DataProviderData, sFieldPart.DisplayName, sFieldPart.DisplayName, "False", sFieldPart.DataType);
													strDispNameForEnd = string.Format("{0}", sFieldPart.DisplayName.Replace(" ", "&nbsp;"));

													strDataForURL = string.Format("{0}~{1}~{2}~{3}~{4}~{5}~{6}", customEvent.SystemID, sFieldPart.DataProvider, sFieldPart.DataProviderData, sFieldPart.DisplayName, sFieldPart.DisplayName, "False", sFieldPart.DataType);
													strDispNameForStart = string.Format("{0}", sFieldPart.DisplayName.Replace(" ", "&nbsp;"));
												}
												else
												{
													if (sFieldPartIndex % 2 == 0)
													{
														// A literal value part adds its display text, with
														// spaces turned into &nbsp;, instead of a field
														// token.
														if (sFieldPart.DataProvider == "SourceCode.EventBus.Mapping.ValueTypeDataProvider")
														{
															strDataForDisplay = sFieldPart.DisplayName.Replace(" ", "&nbsp;");
														}
														else
														{
															strDataForDisplay = string.Format("{0}~{1}~{2}~{3}~{4}~{5}~{6}", customEvent.SystemID, sFieldPart.DataProvider, sFieldPart.DataProviderData, sFieldPart.DisplayName, sFieldPart.DisplayName, "False", sFieldPart.DataType);
														}
														strDispNameForEnd = string.Format("{0}", sFieldPart.DisplayName.Replace(" ", "&nbsp;"));
													}
													else
													{
														if (sFieldPart.DataProvider == "SourceCode.EventBus.Mapping.ValueTypeDataProvider")
														{
															strDataForURL = sFieldPart.DisplayName.Replace(" ", "&nbsp;");
														}
														else
														{
															strDataForURL = string.Format("{0}~{1}~{2}~{3}~{4}~{5}~{6}", customEvent.SystemID, sFieldPart.DataProvider, sFieldPart.DataProviderData, sFieldPart.DisplayName, sFieldPart.DisplayName, "False", sFieldPart.DataType);
														}
														strDispNameForStart = string.Format("{0}", sFieldPart.DisplayName.Replace(" ", "&nbsp;"));
													}
												}
											}
											// The hyperlink string is formatted only once, after
											// the last part has set both sides.
											if (sFieldPartIndex == sourceFieldPartsCount)
											{
												if (eField.DesignData == "FormatToURL")
												{
													data = string.Format(hyperLinkTextFormat, strDataForURL, strDataForDisplay, strDispNameForStart, strDispNameForEnd);
												}
											}
										}
										stb1.Append(data);
										break;
									default:
										// Outside hyperlinks, only the first part of each field is
										// used. A field reference becomes a green, non-editable
										// SPAN token carrying its drop data. A literal value is
										// appended as its raw data.
										if (eField.SourceFieldParts[0].DataProvider != "SourceCode.EventBus.Mapping.ValueTypeDataProvider")
										{
											string dataProvider = string.Empty;
											string dataProviderData = string.Empty;
											string displayName = string.Empty;
											// RuntimeData must parse as an XML element with an id
											// attribute; otherwise Parse or the Value access
											// throws.
											System.Xml.Linq.XElement element = System.Xml.Linq.XElement.Parse(eField.SourceFieldParts[0].RuntimeData);
											if (element.Attribute("id").Value == "BC27DFC2-A4ED-4A54-99FE-9A0C69FAE13C")
											{
												//Custom "User" event ID = BC27DFC2-A4ED-4A54-99FE-9A0C69FAE13C
												var placeholder = System.Xml.Linq.XElement.Parse(((System.Xml.Linq.XText)element.Nodes().First()).Value).Elements("Resolver").First();
												displayName = placeholder.Value;
												dataProvider = "SourceCode.Workflow.Design.WorkflowContextFieldPart";
												dataProviderData = placeholder.Value;
											}
											else
											{
												dataProvider = eField.SourceFieldParts[0].DataProvider;
												// Null provider data or a null display name becomes
												// empty, and spaces become &nbsp; so the token text
												// does not wrap.
												dataProviderData = eField.SourceFieldParts[0].DataProviderData == null ? string.Empty : eField.SourceFieldParts[0].DataProviderData.Replace(" ", "&nbsp;");
												displayName = eField.SourceFieldParts[0].DisplayName == null ? string.Empty : eField.SourceFieldParts[0].DisplayName.Replace(" ", "&nbsp;");
											}
											stb1.Append("<SPAN contentEditable=false style=\"BACKGROUND-COLOR: #6db43f\" sel=\"false\" unselectable=\"on\" EventDropData=\"" + customEvent.SystemID.ToString() + "~" + dataProvider.ToString() + "~" + dataProviderData +
																				"~" + displayName + "~" + displayName + "~False~" + eField.SourceFieldParts[0].DataType + "\">" + displayName + "</SPAN>");
										}
										else
										{
											stb1.Append(eField.SourceFieldParts[0].DataProviderData);
										}
										break;
								}
							}

							// The combined HTML is stored as if it were one value: mappedto is
							// empty, the provider is forced to ValueTypeDataProvider, the same
							// CDATA goes into both displayname and providerdata, islist is False,
							// and providertype is "True".
							xmlWriter.WriteStartElement("mapping");
							xmlWriter.WriteStartElement("mapped");
							xmlWriter.WriteString(iMap.PolicyField.Name);
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("mappedto");
							xmlWriter.WriteString("");
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("mappedtodisplayname");
							// For Mail events (type 3), the body follows the sibling "ishtml"
							// mapping, matched case-insensitively, and defaults to true when there
							// is none. bool.Parse throws unless that value is "true" or "false".
							// Plain-text bodies become paragraphs. For example, "Hi", a newline, "
							// ", a newline, "Bye" becomes <P>Hi</P><P>&nbsp;</P><P>Bye</P>. Only
							// Environment.NewLine sequences split paragraphs.
							switch (eventTypeId)
							{
								case 3:
									if (iMap.PolicyField.Name.ToLower() == "body")
									{
										bool isHtml = true;
										foreach (SourceCode.EventBus.Authoring.InputMapping eventMap in pMap.InputMappings)
										{
											if (String.Equals(eventMap.PolicyField.Name, "ishtml", StringComparison.OrdinalIgnoreCase))
												isHtml = bool.Parse(eventMap.SourceFields[0].SourceFieldParts[0].DataProviderData);
										}
										if (isHtml)
										{
											xmlWriter.WriteCData(stb1.ToString());
										}
										else
										{
											xmlWriter.WriteCData("<P>" + stb1.ToString().Replace(Environment.NewLine, "</P><P>").Replace("<P> </P>", "<P>&nbsp;</P>") + "</P>");
										}
									}
									else
									{
										xmlWriter.WriteCData(stb1.ToString());
									}
									break;
								default:
									xmlWriter.WriteCData(stb1.ToString());
									break;
							}
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("mappedtodataprovider");
							xmlWriter.WriteAttributeString("value", "SourceCode.EventBus.Mapping.ValueTypeDataProvider");
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("mappedtodataproviderdata");
							// This repeats the display-name logic so that both elements hold
							// identical content. A change to one switch must be made to the other.
							switch (eventTypeId)
							{
								case 3:
									if (iMap.PolicyField.Name.ToLower() == "body")
									{
										bool isHtml = true;
										foreach (SourceCode.EventBus.Authoring.InputMapping eventMap in pMap.InputMappings)
										{
											if (String.Equals(eventMap.PolicyField.Name, "ishtml", StringComparison.OrdinalIgnoreCase))
												isHtml = bool.Parse(eventMap.SourceFields[0].SourceFieldParts[0].DataProviderData);
										}
										if (isHtml)
										{
											xmlWriter.WriteCData(stb1.ToString());
										}
										else
										{
											xmlWriter.WriteCData("<P>" + stb1.ToString().Replace(Environment.NewLine, "</P><P>").Replace("<P> </P>", "<P>&nbsp;</P>") + "</P>");
										}
									}
									else
									{
										xmlWriter.WriteCData(stb1.ToString());
									}
									break;
								default:
									xmlWriter.WriteCData(stb1.ToString());
									break;
							}
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("islist");
							xmlWriter.WriteAttributeString("value", "False");
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("providertype");
							xmlWriter.WriteAttributeString("value", "True");
							xmlWriter.WriteEndElement();
							xmlWriter.WriteEndElement();
						}
						else
						{
							// Simple path: one source field whose first part is a literal value,
							// written from that part alone.
							sField = ((SourceCode.EventBus.Authoring.InputMapping)iMap).SourceFields[0];
							xmlWriter.WriteStartElement("mapping");
							xmlWriter.WriteStartElement("mapped");
							xmlWriter.WriteString(iMap.PolicyField.Name);
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("mappedto");
							xmlWriter.WriteString("");
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement("mappedtodisplayname");
							// A display name of exactly one space is written as the &nbsp; entity
							// text in both display and data elements.
							if (sField.SourceFieldParts[0].DisplayName == " ")
							{
								xmlWriter.WriteCData("&nbsp;");
							}
							else
							{
								xmlWriter.WriteCData(sField.SourceFieldParts[0].DisplayName);
							}
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("mappedtodataprovider");
							xmlWriter.WriteAttributeString("value", sField.SourceFieldParts[0].DataProvider);
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("mappedtodataproviderdata");
							if (sField.SourceFieldParts[0].DisplayName == " ")
							{
								xmlWriter.WriteCData("&nbsp;");
							}
							else
							{
								// This applies the same Mail body and ishtml rule as the combined
								// path, but to the literal's DataProviderData.
								switch (eventTypeId)
								{
									case 3:
										//SendEmail body data : convert plain text to HTML paragraphs
										if (iMap.PolicyField.Name.ToLower() == "body")
										{
											bool isHtml = true;
											foreach (SourceCode.EventBus.Authoring.InputMapping eventMap in pMap.InputMappings)
											{
												if (String.Equals(eventMap.PolicyField.Name, "ishtml", StringComparison.OrdinalIgnoreCase))
													isHtml = bool.Parse(eventMap.SourceFields[0].SourceFieldParts[0].DataProviderData);
											}
											if (isHtml)
											{
												xmlWriter.WriteCData(sField.SourceFieldParts[0].DataProviderData);
											}
											else
											{
												xmlWriter.WriteCData("<P>" + sField.SourceFieldParts[0].DataProviderData.Replace(Environment.NewLine, "</P><P>").Replace("<P> </P>", "<P>&nbsp;</P>") + "</P>");
											}
										}
										else
										{
											xmlWriter.WriteCData(sField.SourceFieldParts[0].DataProviderData);
										}
										break;
									default:
										xmlWriter.WriteCData(sField.SourceFieldParts[0].DataProviderData);
										break;
								}
							}
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("islist");
							xmlWriter.WriteAttributeString("value", sField.SourceFieldParts[0].IsList.ToString());
							xmlWriter.WriteEndElement();
							xmlWriter.WriteStartElement("providertype");
							xmlWriter.WriteAttributeString("value", (sField.SourceFieldParts[0].IsValueType) ? "ValueType" : "Other");
							xmlWriter.WriteEndElement();
							xmlWriter.WriteEndElement();
						}
					}
					// Closes the mappings wrapper under the same condition that opened it, so the
					// elements stay balanced.
					if (pMap.InputMappings.Count > 0)
					{
						xmlWriter.WriteEndElement();
					}
					xmlWriter.WriteEndElement();
				}
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
			xmlWriter.Flush();
			// Only the declaration text changes; the returned string's characters stay as they
			// are.
			stb = stb.Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"");
			return stb.ToString();
		}
		finally
		{
			// Impersonation is undone and the connection disposed even when the fetch or XML
			// building threw.
			if (impersonatedUser != null)
			{
				impersonatedUser.Undo();
			}

			ConnectionClass.DisposeOfBaseApi(eventAuthoring);
		}
	}

	private string savePolicyMapping(string sfMappingData, int customEventID, string stepRowID)
	{
		int epmId = 0;

		// Saving is left to EventBusUtils. The returned policy mapping ID lets the client tie the
		// saved mapping to its step row.
		epmId = EventBusUtils.savePolicyMapping(customEventID, sfMappingData);

		// For example, row "row3" saved as mapping 42 returns "row3|42".
		return stepRowID + "|" + epmId;  // return the stepRowID, and all others that will be needed
	}

	/// <summary>
	/// Rebuilds a custom event from the posted XML and updates it on the server, returning the
	/// server's result as text. Impersonation and connection setup match
	/// getCustomEventWithMappings.
	/// </summary>
	private string saveCustomEventCriteria(string dataToSave)
	{
		SourceCode.EventBus.ClientAPI.EventAuthoring eventAuthoring = null;
		SourceCode.EventBus.Authoring.CustomEvent cEvent = null;
		XmlDocument doc = null;
		WindowsImpersonationContext impersonatedUser = null;
		
		try
		{
			if (WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
			{
				WindowsIdentity identity = (WindowsIdentity)System.Web.HttpContext.Current.User.Identity;
				impersonatedUser = identity.Impersonate();
			}
			eventAuthoring = new SourceCode.EventBus.ClientAPI.EventAuthoring();
			eventAuthoring.CreateConnection();
			eventAuthoring.Connection.Open(ConnectionClass.GetConnectionString(System.Configuration.ConfigurationManager.AppSettings["EventBusServer"], uint.Parse(System.Configuration.ConfigurationManager.AppSettings["EventBusServerPort"])));

			// build the custom event from xml
			doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(dataToSave);

			// All values are read from attributes of the root element's first child node. The
			// customeventid, customeventname, customeventdescr, eventidentifier and eventdata
			// attributes must all exist, or GetNamedItem returns null and .Value throws. A
			// non-numeric customeventid makes int.Parse throw.
			cEvent = new SourceCode.EventBus.Authoring.CustomEvent(int.Parse(doc.DocumentElement.ChildNodes[0].Attributes.GetNamedItem("customeventid").Value), doc.DocumentElement.ChildNodes[0].Attributes.GetNamedItem("customeventname").Value, doc.DocumentElement.ChildNodes[0].Attributes.GetNamedItem("customeventdescr").Value, doc.DocumentElement.ChildNodes[0].Attributes.GetNamedItem("eventidentifier").Value, doc.DocumentElement.ChildNodes[0].Attributes.GetNamedItem("eventdata").Value, 1);
			cEvent.SystemID = doc.DocumentElement.ChildNodes[0].Attributes.GetNamedItem("objectbrowserid").Value;

			int intReturn = eventAuthoring.UpdateCustomEvent(cEvent);

			return intReturn.ToString();
		}
		catch
		{
			// The bare throw keeps the original stack trace while finally still runs its cleanup.
			throw;
		}
		finally
		{
			if (impersonatedUser != null)
			{
				impersonatedUser.Undo();
			}

			ConnectionClass.DisposeOfBaseApi(eventAuthoring);
			doc = null;
			cEvent = null;
		}
	}

	/// <summary>
	/// Renders a single object-browser node found by its identifier, using the same stylesheet and
	/// parameters as populateTreeNode except eventType. The data must look like "id:.:value".
	/// Without the marker, IndexOf returns -1 and Substring throws.
	/// </summary>
	private string locateObjectInTree(string data, int currentIndent, string childDivID, string activeStepRowID)
	{
		SourceCode.EventBus.Common.ObjectBrowser.TreeData node = null;
		XmlDocument xmlDoc = null;
		SourceCode.EventBus.Common.ObjectBrowsersInfo obsInfo = null;
		SourceCode.EventBus.Common.ObjectBrowserInfo objBrowsInfo = null;
		string strObjectBrowserID = "";
		WindowsImpersonationContext impersonatedUser = null;

		try
		{
			obsInfo = (SourceCode.EventBus.Common.ObjectBrowsersInfo)System.Configuration.ConfigurationManager.GetSection("eventbusobjectbrowsers");

			if (WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
			{
				WindowsIdentity identity = (WindowsIdentity)System.Web.HttpContext.Current.User.Identity;
				impersonatedUser = identity.Impersonate();
			}

			xmlDoc = new XmlDocument();
			strObjectBrowserID = data.Substring(0, data.IndexOf(":.:"));
			data = data.Substring(data.IndexOf(":.:") + 3);

			//Get the Object browser from configuration
			objBrowsInfo = obsInfo.Item(strObjectBrowserID);
			//Get object browser Type & connection string
			object objBrowser = SourceCode.EventBus.Utils.Reflection.ReflectionUtils.GetAssemblyTypeInstance(objBrowsInfo.AssemblyFullName, objBrowsInfo.AssemblyTypeProvider);

			if (objBrowsInfo.ID == "61012dd2-ebfd-4dde-8639-340befc0f974" || objBrowsInfo.ID == "bc76ec99-6acd-4e9a-8dd8-db05b6be30ee")
			{
				//Set Connection String
				string[] servePort = objBrowsInfo.ConnectionString.Split(new char[] { ',' });
				((SourceCode.EventBus.Interfaces.IObjectBrowser)objBrowser).ConnectionString = ConnectionClass.GetConnectionString(servePort[0], uint.Parse(servePort[1]));
			}
			else
			{
				//Set Connection String
				((SourceCode.EventBus.Interfaces.IObjectBrowser)objBrowser).ConnectionString = objBrowsInfo.ConnectionString;
			}

			//Get Tree Node
			node = ((SourceCode.EventBus.Interfaces.IObjectBrowser)objBrowser).GetListObject(data, "EventIdentifier");
			//Get XML
			xmlDoc.LoadXml(node.ToXml());

			//Retrieve all neccessary parameters for the stylesheet transform
			string altExpand = Resources.EventBus.AltExpand;
			int nextIndent = currentIndent + 4;
			string currentIndentString = getIndentString("Image", currentIndent);
			string clickedDivID = childDivID.Replace("childCont_", "");
			XsltArgumentList argList = new XsltArgumentList();
			argList.AddParam("currentIndentString", "", currentIndentString);
			argList.AddParam("nextIndent", "", nextIndent);
			argList.AddParam("altExpand", "", altExpand);
			argList.AddParam("objectBrowserID", "", strObjectBrowserID);
			argList.AddParam("activeStepRowID", "", activeStepRowID);
			argList.AddParam("clickedDivID", "", clickedDivID);
			string strReturn = EventBusUtils.writeXslToString(xmlDoc, typeof(SourceCode.WorkSpace.Web.Xslt.PopulateTreeNode), argList);
			argList = null;
			return (childDivID + "|" + strReturn);
		}
		finally
		{
			if (impersonatedUser != null)
			{
				impersonatedUser.Undo();
			}

			// clean up any resources
			obsInfo = null;
			obsInfo = null;
			node = null;
			xmlDoc = null;
		}
	}

	/// <summary>
	/// The event is saved first, and only then filed in a category under the new ID. If filing
	/// throws, the saved event remains without a category entry.
	/// </summary>
	private string saveCustomEventWithMappings(string dataToSave, string CategoryId, string treetype, string editCatID, string editTreeType, string action, string eventtypeid)
	{
		int EventBusID = EventBusUtils.saveCustomEventWithMappings(dataToSave, Page, eventtypeid);
		saveEventToCategory(CategoryId, EventBusID.ToString(), treetype, editCatID, editTreeType, action, dataToSave, eventtypeid);

		return EventBusID.ToString();
	}

	/// <summary>
	/// Files or refiles a saved event in a category tree. The event name comes from
	/// data/customevent in the posted XML. "publicTree" selects category manager 1, and anything
	/// else selects the current user's tree. A category ID of "0" means the tree's root. action
	/// "edit" moves the entry when the category changed, or renames it in place. Any other action
	/// adds a new entry.
	/// </summary>
	public void saveEventToCategory(string catID, string EventBusID, string treeType, string editCatID, string editTreeType, string action, string dataToSave, string eventtypeid)
	{
		XmlDocument doc = null;
		XmlNode node = null;
		SourceCode.Categories.Client.CategoryServer cat = null;

		doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml(dataToSave);
		node = doc.SelectSingleNode("data/customevent");
		string customEventName = node.Attributes.GetNamedItem("customeventname").Value.ToString();
        string user = "";

        // The user name comes from the "_globalUser" session value, loaded on demand. With no
        // session, the user stays "" and is passed as the owner of non-public trees.
        if (System.Web.HttpContext.Current.Session != null)
        {
            //load in the details if they do not exist. without a session (a page handler who cannot
            //access the session variables) there is nowhere to load them, so the user stays empty
            if (System.Web.HttpContext.Current.Session["_globalUser"] == null)
            {
                SourceCode.WorkSpace.Web.Generic.loadUserAndSessionDetail();
            }

            if (System.Web.HttpContext.Current.Session["_globalUser"] != null)
            {
                user = System.Web.HttpContext.Current.Session["_globalUser"].ToString();
            }
        }

		try
		{
			//Retrieve existing object and clone it
			cat = new SourceCode.Categories.Client.CategoryServer();
			cat.CreateConnection();
            cat.Connection.Open(SourceCode.WorkSpace.Web.ConnectionClass.GetConnectionString());

			SourceCode.Categories.Client.CategoryManager catMgr = new SourceCode.Categories.Client.CategoryManager();
			SourceCode.Categories.Client.CategoryManager editCatMgr = new SourceCode.Categories.Client.CategoryManager();
			SourceCode.Categories.Client.Category catInfo = null;
			SourceCode.Categories.Client.CategoryData catData = null;

			//If public tree set id to 1 else use the current user
			if (treeType == "publicTree")
			{
				// The tree the event goes into and the tree it was edited from are resolved
				// separately, because an edit can move the event between the public tree and a
				// private one.
				catMgr = cat.GetCategoryManager(1, false);
			}
			else
			{
                catMgr = cat.GetCategoryManager(user, false);
			}


			if (editTreeType == "publicTree")
			{
				editCatMgr = cat.GetCategoryManager(1, true);
			}
			else
			{
                editCatMgr = cat.GetCategoryManager(user, true);
			}

			//Add an object -> add it to the category manager in branch's.
			if (action == "edit")
			{
				SourceCode.Categories.Client.Category editCatInfo = null;
				if (editCatID == "0")
				{
					// A "0" edit category is replaced by the root's real ID, so the comparison
					// below uses real IDs on both sides.
					editCatID = editCatMgr.RootCategory.Id.ToString();
					editCatInfo = editCatMgr.RootCategory;
				}
				else
				{
					editCatInfo = editCatMgr.Categories.GetCategoryById(int.Parse(editCatID));
				}

				//Check if folder changed, if so remove from old category + Add to new category.

				if (catID != null)
				{
					// The target ID is resolved the same way before comparing. For example,
					// editCatID "0" and catID "0" both become the root's ID, so nothing moves and
					// only the name is updated.
					if (editCatID != (catID == "0" ? catMgr.RootCategory.Id.ToString() : catID))
					{
						// Moving means deleting the existing entry, found by event ID, from the
						// old category and adding a new one under the target category.
						catData = editCatInfo.DataList[EventBusID.ToString()];
                        // For event type 2, the name is taken from the existing category entry
                        // instead of the posted XML.
                        if (eventtypeid == "2")
                            customEventName = catData.Name;

						cat.DeleteCategoryData(catData);
						if (catID == "0")
						{
							catInfo = catMgr.RootCategory;
						}
						else
						{
							catInfo = catMgr.Categories.GetCategoryById(int.Parse(catID));
						}
                            cat.AddCategoryData(catInfo, EventBusID, CategoryServer.dataType.EventBus, customEventName);
						cat.Connection.Close();
					}
                    else if (eventtypeid != "2") //custom events are Source Created only
					{
                        cat.UpdateCategoryDataName(EventBusID, customEventName, CategoryServer.dataType.EventBus);
						cat.Connection.Close();
					}
				}
			}
			else
			{
				if (catID == "0")
				{
					catInfo = catMgr.RootCategory;
				}
				else
				{
					catInfo = catMgr.Categories.GetCategoryById(int.Parse(catID));
				}
			}

            // New events are added only here. In the edit branch, catInfo is used just for a move,
            // which has already added the entry.
            if (action != "edit")
            {
                if (catInfo != null)
                {
                    cat.AddCategoryData(catInfo, EventBusID, CategoryServer.dataType.EventBus, customEventName);
                    cat.Connection.Close();
                }
            }
		}
		finally
		{
			ConnectionClass.DisposeOfBaseApi(cat);
		}
	}

	/// <summary>
	/// Re-renders the wizard's selected assembly methods. The three lists are matched by index, so
	/// item i of each describes one method. For example, "A☺B", "C1☺C2" and "m1☺m2" trigger two
	/// lookups. Each lookup opens its own connection, fetches the class's methods, and keeps the
	/// methodinfo whose methodsignature matches. Signatures that match nothing are skipped.
	/// classList and methodList need at least as many items as assemblyList.
	/// </summary>
	private string getAssemblyMethodsHTML(string assemblyList, string classList, string methodList)
	{
		XmlDocument allMethodInfo = new XmlDocument();
		string allMethodsXml = "";

		XmlDocument selMethodInfo = new XmlDocument();

		string[] assemblies = assemblyList.Split(new char[] { separator });
		string[] classes = classList.Split(new char[] { separator });
		string[] methods = methodList.Split(new char[] { separator });

		for (int i = 0; i < assemblies.Length; i++)
		{
			string sAssemblyName = assemblies[i];
			string sAssemblyClassName = classes[i];
			string sAssemblyMethod = methods[i];
			string sOne = "";

			SourceCode.EventBus.ClientAPI.Assemblies ass = null;
			try
			{

				ass = new SourceCode.EventBus.ClientAPI.Assemblies();
				ass.CreateConnection();
				ass.Connection.Open(ConnectionClass.GetConnectionString(System.Configuration.ConfigurationManager.AppSettings["EventBusServer"], uint.Parse(System.Configuration.ConfigurationManager.AppSettings["EventBusServerPort"])));
				sOne = ass.GetMethodsXml(sAssemblyName, sAssemblyClassName, true, true);

				// The same document is reused; each LoadXml replaces the previous class's methods.
				selMethodInfo.LoadXml(sOne);
				XmlElement xe = (XmlElement)selMethodInfo.SelectSingleNode(string.Format("data/methodinfo[@methodsignature='{0}']", sAssemblyMethod).ToString());
				if (xe != null)
				{
					// The assembly and class names are stamped onto the element so the stylesheet
					// can show where each method comes from.
					xe.SetAttribute("assemblyname", sAssemblyName);
					xe.SetAttribute("classname", sAssemblyClassName);

					allMethodsXml = allMethodsXml + xe.OuterXml;
				}
			}
			finally
			{
                ConnectionClass.DisposeOfBaseApi(ass);
			}


		}

		// With no matches, the document is just an empty data element, and the stylesheet renders
		// it like any other.
		allMethodInfo.LoadXml("<data>" + allMethodsXml + "</data>");

		return RenderHTMLFromXML(allMethodInfo.OuterXml, typeof(SourceCode.WorkSpace.Web.Xslt.EventAssemblyMethodsHTMLList));
	}

	/// <summary>
	/// Fills in parameter details for methods the client already has. Each method element under
	/// "methods" gives its assembly, assemblyclass and methodsignature attributes. Its content is
	/// replaced by that method's parameter XML, with one server connection per method, and the
	/// whole document is returned.
	/// </summary>
	private string getEventLoadedMethodParams(string xml)
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml(xml);

		XmlNodeList methods = doc.SelectNodes("methods/method");

		foreach (XmlElement method in methods)
		{

			string assembly = method.GetAttribute("assembly");
			string assemblyclass = method.GetAttribute("assemblyclass");
			string methodsignature = method.GetAttribute("methodsignature");

			// Setting InnerXml parses the server's XML as a fragment and discards the element's
			// previous children.
			method.InnerXml = getAssemblyMethodParams(assembly, assemblyclass, methodsignature);
		}
		return doc.OuterXml;
	}
}
