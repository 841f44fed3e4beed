/*
 * Merges live SmartObject method and property definitions into an XML description and then writes
 * that description to SQL Server through stored procedures. It works in two phases. The first
 * phase runs only when SaveAll is set: it fetches from the SmartObject server each listed
 * SmartObject that has no Methods element and fills in its methods, inputs and returns. The second
 * phase walks the XML, saves each method and its properties, and for every method whose type is
 * not "list" builds an extended-event XML from a resource template and saves it too. Errors do not
 * escape; they come back as an <Error> XML string.
 */
namespace SourceCode.WebDesigner.Framework.Forms
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Linq;
	using System.Net.Sockets;
	using System.Xml;
	using System.Xml.Linq;

	using SourceCode.SmartObjects.Client;

	using FrameworkFormsResources = SourceCode.WebDesigner.FrameworkForms.Resources;

	public partial class Implementation
	{
		#region SmartObjects

		#region ESB

		/// <summary>
		/// Returns an empty string when everything is saved, or an &lt;Error&gt; element holding a
		/// message when any step throws. SmOXml must parse as XML whose child elements each carry a
		/// Guid element. Scope is passed unchanged to every stored procedure that takes it.
		/// </summary>
		public string SaveSmartObjectsMethodsAndProperties(string SmOXml, string Scope, bool SaveAll)
		{
			// Only the catch blocks assign this, so an empty result means no exception was thrown.
			string responseMessage = "";
			XElement rootNode = null;
			SmartObjectClientServer cli = null;
			List<Guid> ids = null;

			try
			{
				rootNode = XElement.Parse(SmOXml);

				#region Save All Methods & Properties

				// Enrichment from the server. Without SaveAll, the XML is saved exactly as
				// supplied.
				if (SaveAll)
				{
					cli = new SmartObjectClientServer();
					cli.Connection = this.HostServerConnection;

					ids = new List<Guid>();

					// Only SmartObjects that arrive without a Methods element are fetched. Nodes
					// that already list methods keep them as sent.
					foreach (XElement c in rootNode.Elements())
					{
						if (c.Element("Methods") == null)
							ids.Add(new Guid(c.Element("Guid").Value));
					}

					// The using block disposes the server connection at its end. The finally block
					// closes it only if it is still connected.
					using (cli.Connection)
					{
						// GetSmartObjects is not called when every node already has Methods.
						if (ids.Count > 0)
						{
							SmartObject[] objs = cli.GetSmartObjects(ids.ToArray());

							foreach (SmartObject obj in objs)
							{
								var newly = false;

								// A fetched SmartObject that has neither methods nor list methods
								// is left untouched, with no IsList and no Methods element.
								if (obj.Methods.Count > 0 || obj.ListMethods.Count > 0)
								{
									// Matches on Guid.ToString(), which gives lowercase hyphenated
									// text, so a Guid sent in another format finds no node. Only
									// elements named SmartObject are searched, and SingleOrDefault
									// throws if two of them share the Guid.
									var existingNode = rootNode.Elements("SmartObject").SingleOrDefault(tmp => tmp.Element("Guid").Value == obj.Guid.ToString());

									// A node created here holds only a Guid. Because newly is set,
									// the method-building block below is skipped for it.
									if (existingNode == null)
									{
										existingNode = new XElement("SmartObject");
										var _objectToAdd = new XElement("Guid");
										_objectToAdd.Value = obj.Guid.ToString();
										existingNode.Add(_objectToAdd);

										rootNode.Add(existingNode);
										newly = true;
									}
									else
									{
										// The value is bool.ToString(), so it is "True" or
										// "False". The extended event later copies it from this
										// element.
										var _objectToAdd = new XElement("IsList");
										_objectToAdd.Value = obj.IsListSmartObject.ToString();
										existingNode.Add(_objectToAdd);
									}

									var methodsRootNode = existingNode.Element("Methods");

									// SaveAll is always true inside this branch, so in effect the
									// test is whether the node was already in the XML.
									if (!newly && SaveAll)
									{
										#region Methods

										foreach (SmartMethod _method in obj.Methods)
										{
											XElement soMethodElement = null;

											// A method already present under Methods, matched by
											// Name, is reused instead of being added again.
											// SingleOrDefault throws if two methods share a name.
											if (existingNode.Element("Methods") != null && existingNode.Element("Methods").Elements().Count() > 0)
											{
												soMethodElement = existingNode.Element("Methods").Elements().SingleOrDefault(tmp => tmp.Element("Name").Value == _method.Name);
											}

											if (soMethodElement == null)
											{
												soMethodElement = new XElement("Method");

												var _itemoName = new XElement("Name");
												_itemoName.Value = _method.Name;
												soMethodElement.Add(_itemoName);

												var _itemoDisplayName = new XElement("DisplayName");
												_itemoDisplayName.Value = _method.Metadata.DisplayName;
												soMethodElement.Add(_itemoDisplayName);

												var _itemoDescription = new XElement("Description");
												_itemoDescription.Value = _method.Metadata.Description;
												soMethodElement.Add(_itemoDescription);

												var _itemoType = new XElement("Type");
												_itemoType.Value = _method.Type.ToString();
												soMethodElement.Add(_itemoType);

												var _category = new XElement("Category");
												// Category is the SmartObject's display name after
												// RemoveSpecialCharacters, and every method of one
												// SmartObject gets the same value.
												_category.Value = RemoveSpecialCharacters(obj.Metadata.DisplayName);
												soMethodElement.Add(_category);

												var _customDisplayName = new XElement("CustomDisplayName");
												// Joins the method display name, a space and the
												// processed SmartObject name. For example, "Load" on
												// a SmartObject shown as "Customer" becomes "Load
												// Customer" if RemoveSpecialCharacters leaves that
												// name as it is. This text later names the extended
												// event.
												_customDisplayName.Value = _method.Metadata.DisplayName + " " + RemoveSpecialCharacters(obj.Metadata.DisplayName);
												soMethodElement.Add(_customDisplayName);

												// The Methods container is created on the first new
												// method, so a node that gains no new methods gets
												// no Methods element from this code.
												methodsRootNode = existingNode.Element("Methods");
												if (methodsRootNode == null)
												{
													methodsRootNode = new XElement("Methods");
													existingNode.Add(methodsRootNode);
												}

												methodsRootNode.Add(soMethodElement);
											}

											// Marks which inputs are required. The Required flag
											// below is true only for inputs found in this
											// collection.
											var _requiredProperties = _method.RequiredProperties;

											#region Inputs

											// A new Inputs element is built and appended on every
											// pass, whether the Method element was just created or
											// matched by name.
											var inputsRootNode = new XElement("Inputs");
											var _inputs = _method.InputProperties;

											for (int _inputs_i = 0; _inputs_i < _inputs.Count; _inputs_i++)
											{
												XElement inputItemElement = new XElement("Input");

												var _itemiName = new XElement("Name");
												_itemiName.Value = _inputs[_inputs_i].Name;
												inputItemElement.Add(_itemiName);

												var _itemiDisplayName = new XElement("DisplayName");
												_itemiDisplayName.Value = _inputs[_inputs_i].Metadata.DisplayName;
												inputItemElement.Add(_itemiDisplayName);

												var _itemiType = new XElement("Type");
												_itemiType.Value = _inputs[_inputs_i].Type.ToString();
												inputItemElement.Add(_itemiType);

												var _itemiRequired = new XElement("Required");
												// bool.ToString() gives "True"/"False", which is
												// lowercased here to "true"/"false". bool.Parse
												// reads it back in the SQL phase.
												_itemiRequired.Value = _requiredProperties.Contains(_inputs[_inputs_i]).ToString().ToLower();
												inputItemElement.Add(_itemiRequired);

												var _itemiExposed = new XElement("Exposed");
												// Every input is written as exposed, with an empty
												// DefaultValue for the caller to fill.
												_itemiExposed.Value = "true";
												inputItemElement.Add(_itemiExposed);

												var _itemiDefaulValue = new XElement("DefaultValue");
												inputItemElement.Add(_itemiDefaulValue);

												inputsRootNode.Add(inputItemElement);
											}

											soMethodElement.Add(inputsRootNode);

											#endregion

											#region Returns

											XElement returnsRootNode = new XElement("Returns");
											var _returns = _method.ReturnProperties;

											for (int _returns_i = 0; _returns_i < _returns.Count; _returns_i++)
											{
												XElement returnItemElement = new XElement("Return");

												var _itemrName = new XElement("Name");
												_itemrName.Value = _returns[_returns_i].Name;
												returnItemElement.Add(_itemrName);

												var _itemrDisplayName = new XElement("DisplayName");
												_itemrDisplayName.Value = _returns[_returns_i].Metadata.DisplayName;
												returnItemElement.Add(_itemrDisplayName);

												var _itemrType = new XElement("Type");
												_itemrType.Value = _returns[_returns_i].Type.ToString();
												returnItemElement.Add(_itemrType);

												var _itemrRequired = new XElement("Required");
												// Return properties are always recorded as not
												// required and exposed.
												_itemrRequired.Value = "false";
												returnItemElement.Add(_itemrRequired);

												var _itemrExposed = new XElement("Exposed");
												_itemrExposed.Value = "true";
												returnItemElement.Add(_itemrExposed);

												var _itemrDefaulValue = new XElement("DefaultValue");
												returnItemElement.Add(_itemrDefaulValue);

												returnsRootNode.Add(returnItemElement);
											}

											soMethodElement.Add(returnsRootNode);

											#endregion
										}

										#endregion

										#region List Methods

										// List methods are turned into Method elements of the same
										// shape as ordinary methods. They share the Methods
										// container and the name lookup, so a list method with the
										// same name as an ordinary method reuses that element.
										foreach (SmartListMethod _listMethod in obj.ListMethods)
										{
											XElement soMethodElement = null;

											if (existingNode.Element("Methods") != null && existingNode.Element("Methods").Elements().Count() > 0)
											{
												soMethodElement = existingNode.Element("Methods").Elements().SingleOrDefault(tmp => tmp.Element("Name").Value == _listMethod.Name);
											}

											if (soMethodElement == null)
											{
												soMethodElement = new XElement("Method");

												var _itemoName = new XElement("Name");
												_itemoName.Value = _listMethod.Name;
												soMethodElement.Add(_itemoName);

												var _itemoDisplayName = new XElement("DisplayName");
												_itemoDisplayName.Value = _listMethod.Metadata.DisplayName;
												soMethodElement.Add(_itemoDisplayName);

												var _itemoDescription = new XElement("Description");
												_itemoDescription.Value = _listMethod.Metadata.Description;
												soMethodElement.Add(_itemoDescription);

												var _itemoType = new XElement("Type");
												_itemoType.Value = _listMethod.Type.ToString();
												soMethodElement.Add(_itemoType);

												var _category = new XElement("Category");
												_category.Value = RemoveSpecialCharacters(obj.Metadata.DisplayName);
												soMethodElement.Add(_category);

												var _customDisplayName = new XElement("CustomDisplayName");
												_customDisplayName.Value = _listMethod.Metadata.DisplayName + " " + RemoveSpecialCharacters(obj.Metadata.DisplayName);
												soMethodElement.Add(_customDisplayName);

												methodsRootNode = existingNode.Element("Methods");
												if (methodsRootNode == null)
												{
													methodsRootNode = new XElement("Methods");
													existingNode.Add(methodsRootNode);
												}

												methodsRootNode.Add(soMethodElement);
											}

											// Same required-property check as for ordinary
											// methods, this time against the list method's own
											// RequiredProperties.
											var _requiredProperties = _listMethod.RequiredProperties;

											#region Inputs

											var inputsRootNode = new XElement("Inputs");
											var _inputs = _listMethod.InputProperties;

											for (int _inputs_i = 0; _inputs_i < _inputs.Count; _inputs_i++)
											{
												XElement inputItemElement = new XElement("Input");

												var _itemiName = new XElement("Name");
												_itemiName.Value = _inputs[_inputs_i].Name;
												inputItemElement.Add(_itemiName);

												var _itemiDisplayName = new XElement("DisplayName");
												_itemiDisplayName.Value = _inputs[_inputs_i].Metadata.DisplayName;
												inputItemElement.Add(_itemiDisplayName);

												var _itemiType = new XElement("Type");
												_itemiType.Value = _inputs[_inputs_i].Type.ToString();
												inputItemElement.Add(_itemiType);

												var _itemiRequired = new XElement("Required");
												_itemiRequired.Value = _requiredProperties.Contains(_inputs[_inputs_i]).ToString().ToLower();
												inputItemElement.Add(_itemiRequired);

												var _itemiExposed = new XElement("Exposed");
												_itemiExposed.Value = "true";
												inputItemElement.Add(_itemiExposed);

												var _itemiDefaulValue = new XElement("DefaultValue");
												inputItemElement.Add(_itemiDefaulValue);

												inputsRootNode.Add(inputItemElement);
											}
											// Appended to the method element in the same way as
											// for ordinary methods, including one that was matched
											// by name.
											soMethodElement.Add(inputsRootNode);

											#endregion

											#region Returns

											XElement returnsRootNode = new XElement("Returns");
											var _returns = _listMethod.ReturnProperties;

											for (int _returns_i = 0; _returns_i < _returns.Count; _returns_i++)
											{
												XElement returnItemElement = new XElement("Return");

												var _itemrName = new XElement("Name");
												_itemrName.Value = _returns[_returns_i].Name;
												returnItemElement.Add(_itemrName);

												var _itemrDisplayName = new XElement("DisplayName");
												_itemrDisplayName.Value = _returns[_returns_i].Metadata.DisplayName;
												returnItemElement.Add(_itemrDisplayName);

												var _itemrType = new XElement("Type");
												_itemrType.Value = _returns[_returns_i].Type.ToString();
												returnItemElement.Add(_itemrType);

												var _itemrRequired = new XElement("Required");
												_itemrRequired.Value = "false";
												returnItemElement.Add(_itemrRequired);

												var _itemrExposed = new XElement("Exposed");
												_itemrExposed.Value = "true";
												returnItemElement.Add(_itemrExposed);

												var _itemrDefaulValue = new XElement("DefaultValue");
												returnItemElement.Add(_itemrDefaulValue);

												returnsRootNode.Add(returnItemElement);
											}
											soMethodElement.Add(returnsRootNode);

											#endregion
										}

										#endregion
									}
								}
							}
						}
					}
				}

				#endregion

				// Second phase. One connection and one command object are reused for every stored
				// procedure call, so parameters are cleared before each call. No transaction is
				// opened here, so calls that ran before an exception are not undone by this
				// method.
				using (SqlConnection conn = new SqlConnection(SqlConnectionString))
				using (SqlCommand cmd = new SqlCommand())
				{
				cmd.Connection = conn;
				cmd.CommandType = CommandType.StoredProcedure;

				conn.Open();

				using (conn)
				{
					try
					{
						// Walks every child of the root, including any SmartObject nodes added in
						// the first phase.
						foreach (XElement c in rootNode.Elements())
						{
							#region Save SmartObjects

							// A node still without Methods is saved with only scope and
							// SmartObject id. Nothing more is saved for it, because the loop below
							// finds no Method elements.
							if (c.Element("Methods") == null)
							{
								cmd.CommandText = "ProcessSaveSmartObjectMethod";
								cmd.Parameters.Clear();

								cmd.Parameters.AddWithValue("@Scope", Scope);
								cmd.Parameters.AddWithValue("@SmartObjectId", c.Element("Guid").Value);

								using (SqlDataReader rdr = cmd.ExecuteReader())
								{
									if (rdr.Read())
									{
										string Id = rdr["SmartObjectMethodId"].ToString();
									}
								}
							}

							#endregion

							#region Save SmartObject Methods

							// Nodes may have both kinds of method here, since the first phase puts
							// ordinary and list methods into one container.
							foreach (XElement method in c.Elements("Methods").Elements("Method"))
							{
								// Id stays empty if the procedure returns no row, and then the
								// property and event saving below is skipped for this method.
								// Reading Name here throws if the method has no Name element.
								var Id = "";
								var Name = method.Element("Name").Value;

								#region Method

								cmd.CommandText = "ProcessSaveSmartObjectMethod";
								cmd.Parameters.Clear();

								cmd.Parameters.AddWithValue("@Scope", Scope);
								cmd.Parameters.AddWithValue("@SmartObjectId", c.Element("Guid").Value);
								// Optional elements that are missing are left out of the call
								// rather than sent as null, so the procedure receives only the
								// parameters present.
								if (method.Element("Name") != null)
									cmd.Parameters.AddWithValue("@MethodName", method.Element("Name").Value);
								if (method.Element("CustomDisplayName") != null)
									cmd.Parameters.AddWithValue("@MethodCustomDisplayName", method.Element("CustomDisplayName").Value);
								if (method.Element("Type") != null)
									cmd.Parameters.AddWithValue("@MethodType", method.Element("Type").Value);
								if (method.Element("Category") != null)
									cmd.Parameters.AddWithValue("@MethdoCategory", method.Element("Category").Value);
								if (method.Element("Category") != null)
									cmd.Parameters.AddWithValue("@MethdoCategoryDescription", method.Element("Category").Value + " " + FrameworkFormsResources.WorkflowSteps);

								using (SqlDataReader rdr = cmd.ExecuteReader())
								{
									if (rdr.Read())
									{
										Id = rdr["SmartObjectMethodId"].ToString();
									}
								}

								#endregion

								#region Save Event

								// From here on the returned Id is parsed with long.Parse, so it
								// must be numeric text.
								if (!string.IsNullOrEmpty(Id))
								{
									int paginamenAantal = 1;
									// The template is parsed again for each method, so values
									// filled in for one method do not carry over to the next.
									XElement extendedEventNode = XElement.Parse(FrameworkFormsResources.SoEventXml);

									// The flag is true for every method type except "list",
									// compared without regard to case. Only those methods get the
									// extended-event fields filled and an event saved.
									var isListMethod = method.Element("Type").Value.ToLower() == "list" ? false : true;

									if (isListMethod)
									{
										extendedEventNode.Attribute("name").Value = method.Element("CustomDisplayName").Value;
										extendedEventNode.Attribute("description").Value = method.Element("CustomDisplayName").Value;
										// Each Local in the template is found by its Name child
										// and its Value overwritten. method.Parent.Parent is the
										// SmartObject node, so that node must have Name,
										// DisplayName and IsList elements, or these lines throw.
										// Nodes added in the first phase carry only Guid and
										// IsList.
										extendedEventNode.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local").SingleOrDefault(tmp => tmp.Element("Name").Value == "Guid").Element("Value").Value = method.Parent.Parent.Element("Guid").Value;
										extendedEventNode.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local").SingleOrDefault(tmp => tmp.Element("Name").Value == "Name").Element("Value").Value = method.Parent.Parent.Element("Name").Value;
										extendedEventNode.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local").SingleOrDefault(tmp => tmp.Element("Name").Value == "DisplayName").Element("Value").Value = method.Parent.Parent.Element("DisplayName").Value;
										extendedEventNode.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local").SingleOrDefault(tmp => tmp.Element("Name").Value == "IsList").Element("Value").Value = method.Parent.Parent.Element("IsList").Value;

										extendedEventNode.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local").SingleOrDefault(tmp => tmp.Element("Name").Value == "MethodName").Element("Value").Value = method.Element("Name").Value;
										extendedEventNode.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local").SingleOrDefault(tmp => tmp.Element("Name").Value == "MethodDisplayName").Element("Value").Value = method.Element("DisplayName").Value;
										extendedEventNode.Elements("EventItemProperties").Elements("SmartObject").Elements("Locals").Elements("Local").SingleOrDefault(tmp => tmp.Element("Name").Value == "MethodType").Element("Value").Value = method.Element("Type").Value;
									}

									// The template must contain EventPageDetails with DropImage
									// and WizardImage. Both images are set for every method, even
									// when no event is saved.
									XElement ImagesNode = extendedEventNode.Element("EventPageDetails").Element("DropImage");
									XElement WizardImagesNode = extendedEventNode.Element("EventPageDetails").Element("WizardImage");
									string normalImg = "";
									string bigImg = "";

									// Picks a 32- and a 64-pixel image by method type, for example
									// "read" gives ReadSmartObject32.png and
									// ReadSmartObject64.png. Any other type, including "list",
									// falls to the generic wizard images.
									switch (method.Element("Type").Value.ToLower())
									{
										case "create":
											ImagesNode.Value = "CreateSmartObject32.png";
											WizardImagesNode.Value = "CreateSmartObject64.png";
											normalImg = "CreateSmartObject32.png";
											bigImg = "CreateSmartObject64.png";
											break;

										case "delete":
											ImagesNode.Value = "DeleteSmartObject32.png";
											WizardImagesNode.Value = "DeleteSmartObject64.png";
											normalImg = "DeleteSmartObject32.png";
											bigImg = "DeleteSmartObject64.png";
											break;

										case "update":
											ImagesNode.Value = "UpdateSmartObject32.png";
											WizardImagesNode.Value = "UpdateSmartObject64.png";
											normalImg = "UpdateSmartObject32.png";
											bigImg = "UpdateSmartObject64.png";
											break;

										case "read":
											ImagesNode.Value = "ReadSmartObject32.png";
											WizardImagesNode.Value = "ReadSmartObject64.png";
											normalImg = "ReadSmartObject32.png";
											bigImg = "ReadSmartObject64.png";
											break;

										default:
											ImagesNode.Value = "SmartObjectWizard32.png";
											WizardImagesNode.Value = "SmartObjectWizard64.png";
											normalImg = "SmartObjectWizard32.png";
											bigImg = "SmartObjectWizard64.png";
											break;
									}

									// Removes the method's stored properties before they are
									// written again. Saving the same XML twice therefore replaces
									// them and does not duplicate them.
									cmd.CommandText = "ProcessDeleteSmartObjectMethodProperties";
									cmd.Parameters.Clear();
									cmd.Parameters.AddWithValue("@SmartObjectMethodId", long.Parse(Id));
									cmd.CommandType = CommandType.StoredProcedure;
									cmd.ExecuteNonQuery();

									#region SmartObjects

									XElement InputsPageNode = null;
									XElement parentInputs = null;
									if (isListMethod)
									{
										// Takes the single SmartObject element under
										// EventItemProperties. The Inputs and Returns pages for
										// the event are attached to it.
										parentInputs = extendedEventNode.Elements("EventItemProperties").Elements("SmartObject").SingleOrDefault(tmp => tmp.Name == "SmartObject");
										if (method.Element("Inputs") != null)
										{
											// The Inputs page is created only when the method has
											// an Inputs element. When it has none, the loop below
											// has nothing to add.
											InputsPageNode = new XElement("Inputs");
											parentInputs.Add(InputsPageNode);
										}
									}

									#endregion

									#region Input

									// Every input is stored with PropertyType 1, whatever the
									// method type.
									foreach (XElement input in method.Elements("Inputs").Elements("Input"))
									{
										cmd.CommandText = "ProcessSaveSmartObjectMethodProperty";
										cmd.Parameters.Clear();
										cmd.Parameters.AddWithValue("@SmartObjectMethodId", long.Parse(Id));
										cmd.Parameters.AddWithValue("@PropertyName", input.Element("Name").Value);
										cmd.Parameters.AddWithValue("@DisplayName", input.Element("DisplayName").Value);
										cmd.Parameters.AddWithValue("@Type", input.Element("Type").Value);
										// bool.Parse accepts "true"/"false" in any case, but
										// throws on an empty or missing value. The catch block
										// then turns that into the error response.
										cmd.Parameters.AddWithValue("@Required", bool.Parse(input.Element("Required").Value));
										cmd.Parameters.AddWithValue("@Exposed", bool.Parse(input.Element("Exposed").Value));
										// Turns the escaped forms &lt; and &gt; back into angle
										// brackets before storing the default value.
										cmd.Parameters.AddWithValue("@DefaultValue", input.Element("DefaultValue").Value.ToString().Replace("&lt;", "<").Replace("&gt;", ">"));
										cmd.Parameters.AddWithValue("@PropertyType", 1);
										cmd.Parameters.AddWithValue("@Scope", Scope);
										cmd.CommandType = CommandType.StoredProcedure;
										cmd.ExecuteNonQuery();

										if (isListMethod)
										{
											#region extended event

											// A "file" input becomes two event inputs. An input
											// named Attachment yields Attachment.FileName and
											// Attachment.Content, and each display name gets the
											// FileName or FileContent resource text appended.
											if (input.Element("Type").Value.ToLower() == "file")
											{
												XElement inputNode = XElement.Parse(FrameworkFormsResources.Input);
												inputNode.Element("Name").Value = input.Element("Name").Value + ".FileName";
												inputNode.Element("SOType").Value = input.Element("Type").Value;
												inputNode.Element("Required").Value = input.Element("Required").Value;
												inputNode.Element("Exposed").Value = input.Element("Exposed").Value;
												inputNode.Element("Value").Value = input.Element("DefaultValue").Value.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
												inputNode.Element("DisplayName").Value = input.Element("DisplayName").Value + " " + FrameworkFormsResources.FileName;
												InputsPageNode.Add(inputNode);

												inputNode = XElement.Parse(FrameworkFormsResources.Input);
												inputNode.Element("Name").Value = input.Element("Name").Value + ".Content";
												inputNode.Element("SOType").Value = input.Element("Type").Value;
												inputNode.Element("Required").Value = input.Element("Required").Value;
												inputNode.Element("Exposed").Value = input.Element("Exposed").Value;
												inputNode.Element("Value").Value = input.Element("DefaultValue").Value.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
												inputNode.Element("DisplayName").Value = input.Element("DisplayName").Value + " " + FrameworkFormsResources.FileContent;
												InputsPageNode.Add(inputNode);
											}
											else
											{
												// Any other input type maps one to one onto a copy
												// of the Input template.
												XElement inputNode = XElement.Parse(FrameworkFormsResources.Input);
												inputNode.Element("Name").Value = input.Element("Name").Value;
												inputNode.Element("SOType").Value = input.Element("Type").Value;
												inputNode.Element("Required").Value = input.Element("Required").Value;
												inputNode.Element("Exposed").Value = input.Element("Exposed").Value;
												inputNode.Element("Value").Value = input.Element("DefaultValue").Value.ToString().Replace("&lt;", "<").Replace("&gt;", ">");
												inputNode.Element("DisplayName").Value = input.Element("DisplayName").Value;
												InputsPageNode.Add(inputNode);
											}

											#endregion
										}
									}

									#endregion

									#region Return

									XElement ReturnsPageNode = null;
									// paginamenAantal starts at 1 and becomes 2 only when a
									// Returns element exists. That value decides below whether the
									// event gets one wizard page or two.
									if (isListMethod && method.Element("Returns") != null)
									{
										ReturnsPageNode = new XElement("Returns");
										parentInputs.Add(ReturnsPageNode);
										paginamenAantal++;
									}

									// Return properties are stored with PropertyType 2. Their
									// default value is saved without the &lt;/&gt; unescaping
									// applied to inputs.
									foreach (XElement returns in method.Elements("Returns").Elements("Return"))
									{
										cmd.CommandText = "ProcessSaveSmartObjectMethodProperty";
										cmd.Parameters.Clear();
										cmd.Parameters.AddWithValue("@SmartObjectMethodId", long.Parse(Id));
										cmd.Parameters.AddWithValue("@PropertyName", returns.Element("Name").Value);
										cmd.Parameters.AddWithValue("@DisplayName", returns.Element("DisplayName").Value);
										cmd.Parameters.AddWithValue("@Type", returns.Element("Type").Value);
										cmd.Parameters.AddWithValue("@Required", bool.Parse(returns.Element("Required").Value));
										cmd.Parameters.AddWithValue("@Exposed", bool.Parse(returns.Element("Exposed").Value));
										cmd.Parameters.AddWithValue("@DefaultValue", returns.Element("DefaultValue").Value);
										cmd.Parameters.AddWithValue("@PropertyType", 2);
										cmd.Parameters.AddWithValue("@Scope", Scope);
										cmd.CommandType = CommandType.StoredProcedure;
										cmd.ExecuteNonQuery();

										#region Extended Event

										if (isListMethod)
										{
											// Same file split as for inputs, giving .FileName and
											// .Content return entries.
											if (returns.Element("Type").Value.ToLower() == "file")
											{
												XElement returnNode = XElement.Parse(FrameworkFormsResources.Return);
												returnNode.Element("Name").Value = returns.Element("Name").Value + ".FileName";
												returnNode.Element("SOType").Value = returns.Element("Type").Value;
												returnNode.Element("Required").Value = returns.Element("Required").Value;
												returnNode.Element("Exposed").Value = returns.Element("Exposed").Value;
												returnNode.Element("Value").Value = returns.Element("DefaultValue").Value;
												returnNode.Element("DisplayName").Value = returns.Element("DisplayName").Value + " " + FrameworkFormsResources.FileName;
												ReturnsPageNode.Add(returnNode);

												returnNode = XElement.Parse(FrameworkFormsResources.Return);
												returnNode.Element("Name").Value = returns.Element("Name").Value + ".Content";
												returnNode.Element("SOType").Value = returns.Element("Type").Value;
												returnNode.Element("Required").Value = returns.Element("Required").Value;
												returnNode.Element("Exposed").Value = returns.Element("Exposed").Value;
												returnNode.Element("Value").Value = returns.Element("DefaultValue").Value;
												returnNode.Element("DisplayName").Value = returns.Element("DisplayName").Value + " " + FrameworkFormsResources.FileContent;
												ReturnsPageNode.Add(returnNode);
											}
											else
											{
												XElement returnNode = XElement.Parse(FrameworkFormsResources.Return);
												returnNode.Element("Name").Value = returns.Element("Name").Value;
												returnNode.Element("SOType").Value = returns.Element("Type").Value;
												returnNode.Element("Required").Value = returns.Element("Required").Value;
												returnNode.Element("Exposed").Value = returns.Element("Exposed").Value;
												returnNode.Element("Value").Value = returns.Element("DefaultValue").Value;
												returnNode.Element("DisplayName").Value = returns.Element("DisplayName").Value;
												ReturnsPageNode.Add(returnNode);
											}
										}

										#endregion

									}

									#endregion

									// Finishes and saves the extended event only for the method
									// types flagged above.
									if (isListMethod)
									{
										extendedEventNode.Element("EventPageDetails").Element("PageCount").Value = paginamenAantal.ToString();

										XElement PagesNode = extendedEventNode.Element("EventPageDetails").Element("SilverlightWizard").Element("Pages");
										// With one page only the first wizard page is listed. With
										// two, the first and second pages are added in that order.
										if (paginamenAantal == 1)
										{
											XElement PageNode = new XElement("Page");
											PageNode.Value = "SourceCode.WebDesigner.DesignerPlugin.General.SmartObjectsWizard.Page1";
											PagesNode.Add(PageNode);
										}
										else
										{
											XElement PageNode = new XElement("Page");
											PageNode.Value = "SourceCode.WebDesigner.DesignerPlugin.General.SmartObjectsWizard.Page1";
											PagesNode.Add(PageNode);

											PageNode = new XElement("Page");
											PageNode.Value = "SourceCode.WebDesigner.DesignerPlugin.General.SmartObjectsWizard.Page2";
											PagesNode.Add(PageNode);
										}

										// The whole filled-in template is stored as the event XML.
										string extendedEvent = extendedEventNode.ToString();

										cmd.CommandText = "ProcessSaveExtendedEvent";
										cmd.CommandType = CommandType.StoredProcedure;
										cmd.Parameters.Clear();
										// The event name attribute, which holds the method's
										// CustomDisplayName, is passed as both Name and
										// Description.
										cmd.Parameters.AddWithValue("@Name", extendedEventNode.Attribute("name").Value);
										cmd.Parameters.AddWithValue("@Description", extendedEventNode.Attribute("name").Value);
										cmd.Parameters.AddWithValue("@Xml", extendedEvent);
										// The 32-pixel image is used for the plain, drop and
										// tooltip images, and the 64-pixel image for the wizard
										// image.
										cmd.Parameters.AddWithValue("@Image", normalImg);
										cmd.Parameters.AddWithValue("@DropImage", normalImg);
										cmd.Parameters.AddWithValue("@WizardImage", bigImg);
										cmd.Parameters.AddWithValue("@TooltipImage", normalImg);
										cmd.Parameters.AddWithValue("@ExtendType", 1);
										cmd.Parameters.AddWithValue("@Scope", Scope);
										cmd.Parameters.AddWithValue("@SmartObjectMethodId", long.Parse(Id));
										cmd.ExecuteNonQuery();
									}
								}
								#endregion
							}
							#endregion
						}
					}
					catch
					{
						// Rethrows with the original stack, so SQL errors reach the outer catch
						// blocks and become the error XML.
						throw;
					}
				}
				}
			}
			#region Exceptions
			catch (SocketException ex)
			{
				// A refused connection is reported with a fixed resource message instead of the
				// socket's own text. Any other socket error reports its message.
				if (ex.ErrorCode == (int)SocketError.ConnectionRefused)
				{
					// The message is set through InnerText, so characters that are special in XML
					// are escaped in the returned string.
					XmlDocument exceptionXmlDoc = new XmlDocument();
					exceptionXmlDoc.LoadXml("<Error></Error>");
					exceptionXmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
					responseMessage = exceptionXmlDoc.OuterXml;
				}
				else
				{
					XmlDocument exceptionXmlDoc = new XmlDocument();
					exceptionXmlDoc.LoadXml("<Error></Error>");
					exceptionXmlDoc.SelectSingleNode("/Error").InnerText = ex.Message;
					responseMessage = exceptionXmlDoc.OuterXml;
				}
			}
			catch (Exception ex)
			{
				// Every other exception, including XML parse, lookup and SQL errors, is reduced to
				// its message inside an <Error> element.
				XmlDocument exceptionXmlDoc = new XmlDocument();
				exceptionXmlDoc.LoadXml("<Error></Error>");
				exceptionXmlDoc.SelectSingleNode("/Error").InnerText = ex.Message;
				responseMessage = exceptionXmlDoc.OuterXml;
			}
			#endregion
			finally
			{
				rootNode = null;
				ids = null;

				// cli is set only when SaveAll was true. Its connection is closed here if the
				// earlier using block did not already leave it disconnected.
				if (cli != null)
				{
					if (cli.Connection != null && cli.Connection.IsConnected)
						cli.Connection.Close();

					cli = null;
				}
			}

			// Either an empty string for success or the serialized <Error> element built above.
			return responseMessage;
		}

		#endregion

		#endregion
	}
}
