/*
 * Builds a SmartObject instance schema from a definition XML string and returns it as XML text.
 * GetSmartObjectInstanceDefinition parses the definition and writes a new smartobjectroot document
 * in this order: root attributes, metadata, categories, types, properties, methods, defaults,
 * associations. It hands each method node to DiscoverMethodElement. That method calls the private
 * Get... helpers, which walk the method's serviceinstances/objects/methods tree and collect the
 * names found in mapping elements whose type is property. The class has no fields and each helper
 * builds its own lists on every call, so no state is shared between calls and no call order is
 * needed.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Client
{
	///<summary>Helper class to obtain the smartobject instance schema from the smartobject definition</summary>
	internal class SmartObjectXmlHelper
	{
		/// <summary>
		/// Constructor
		/// </summary>
		internal SmartObjectXmlHelper()
		{
		}

		/// <summary>
		/// Get smartobject instance schema from the smartobject definition
		/// </summary>
		/// <param name="smartObjectDefinitionSchema"></param>
		/// <returns></returns>
		internal string GetSmartObjectInstanceDefinition(string smartObjectDefinitionSchema)
		{
			// The source definition is parsed into its own document; every node copied into the
			// result has to be imported first, because XmlNode instances belong to the document
			// that created them.
			XmlDocument XMLDef = new XmlDocument();
			// With no resolver, LoadXml does not fetch external DTDs or entities that the
			// definition references.
			XMLDef.XmlResolver = null;
			XMLDef.LoadXml(smartObjectDefinitionSchema);

			if (XMLDef != null)
			{
				XmlDocument result = new XmlDocument();
				XmlElement resultRoot = result.CreateElement("smartobjectroot");
				// The definition root must carry name, guid and version attributes. If any of them
				// is absent, the indexer returns null and reading Value throws before the result
				// is built.
				resultRoot.SetAttribute("name", XMLDef.DocumentElement.Attributes["name"].Value);
				resultRoot.SetAttribute("guid", XMLDef.DocumentElement.Attributes["guid"].Value);
				resultRoot.SetAttribute("version", XMLDef.DocumentElement.Attributes["version"].Value);
				result.AppendChild(resultRoot);

				try
				{
					// isextendible is optional. When it is absent, reading Value on the null
					// attribute throws, and the catch below writes "false" instead.
					resultRoot.SetAttribute("isextendible", XMLDef.DocumentElement.Attributes["isextendible"].Value);
				}
				catch
				{
					resultRoot.SetAttribute("isextendible", "false");
				}

				// metadata
				XmlElement metadataElement = result.CreateElement("metadata");

				// display section
				XmlElement displayElement = result.CreateElement("display");
				// Each display child, such as a name or description, is recreated under the same
				// local name holding only its text, so any attributes or nested markup in the
				// source are flattened.
				foreach (XmlNode displayTagNode in XMLDef.SelectNodes("smartobjectroot/metadata/display/*"))
				{
					XmlElement displayDataItemElement = result.CreateElement(displayTagNode.LocalName);
					displayDataItemElement.InnerText = displayTagNode.InnerText;
					displayElement.AppendChild(displayDataItemElement);
				}

				metadataElement.AppendChild(displayElement);

				// service section
				XmlNode serviceTypeNode = XMLDef.SelectSingleNode("smartobjectroot/metadata/service");
				if (serviceTypeNode != null)
				{
					XmlElement serviceElement = result.CreateElement("service");

					// Each child of the service element becomes an element of the same local name
					// with its name attribute and its inner XML. Every child therefore needs a
					// name attribute.
					foreach (XmlNode serviceBaseTypeNode in serviceTypeNode.ChildNodes)
					{
						XmlElement serviceNodeElement = result.CreateElement(serviceBaseTypeNode.LocalName);
						serviceNodeElement.SetAttribute("name", serviceBaseTypeNode.Attributes["name"].Value);
						serviceNodeElement.InnerXml = serviceBaseTypeNode.InnerXml;
						serviceElement.AppendChild(serviceNodeElement);
					}

					metadataElement.AppendChild(serviceElement);
				}

				// Metadata is appended after the root attributes are set, so it always comes first
				// among the root's children, even when it holds only an empty display element.
				resultRoot.AppendChild(metadataElement);

				// category section
				XmlNode categoriesData = XMLDef.SelectSingleNode("smartobjectroot/categories");
				// Categories are copied whole with a deep import, and only when the element exists
				// and has children. An empty categories element is left out of the result.
				if (categoriesData != null && categoriesData.HasChildNodes)
				{
					XmlNode catDataImported = result.ImportNode(categoriesData, true);
					resultRoot.AppendChild(catDataImported);
				}

				// types section
				XmlNode typesData = XMLDef.SelectSingleNode("smartobjectroot/types");
				// Types follow the same rule as categories: deep-copied only when present and
				// non-empty.
				if (typesData != null && typesData.HasChildNodes)
				{
					XmlNode typesDataImported = result.ImportNode(typesData, true);
					resultRoot.AppendChild(typesDataImported);
				}

				// property section
				XmlElement propertiesElement = result.CreateElement("properties");
				XmlNode propertiesNode = XMLDef.SelectSingleNode("smartobjectroot/properties");
				// The definition must contain a properties element. Its children are reduced to
				// name, type, unique, system and the metadata subtree.
				if (propertiesNode.ChildNodes.Count > 0)
				{
					foreach (XmlNode propertyTypeNode in propertiesNode.ChildNodes)
					{
						XmlElement propElement = result.CreateElement("property");
						propElement.SetAttribute("name", propertyTypeNode.Attributes["name"].Value);
						propElement.SetAttribute("type", propertyTypeNode.Attributes["type"].Value);
						// Each property must carry name, type and unique attributes. Only system
						// falls back to a default.
						propElement.SetAttribute("unique", propertyTypeNode.Attributes["unique"].Value);

						try
						{
							// A missing system attribute is caught the same way as isextendible
							// and written as "false".
							propElement.SetAttribute("system", propertyTypeNode.Attributes["system"].Value);
						}
						catch
						{
							propElement.SetAttribute("system", "false");
						}

						// The property's metadata child is deep-imported as is. Each property is
						// expected to have one, since ImportNode is given the node that
						// SelectSingleNode returns.
						XmlNode propMetadata = propertyTypeNode.SelectSingleNode("./metadata");
						XmlNode propMetadataImported = result.ImportNode(propMetadata,true);
						propElement.AppendChild(propMetadataImported);
						propertiesElement.AppendChild(propElement);
					}
				}

				resultRoot.AppendChild(propertiesElement);

				// method section
				XmlElement methodsElement = result.CreateElement("methods");

				// Iterating the XmlNode returned for the methods element enumerates its child
				// nodes, so each method definition is passed in turn to DiscoverMethodElement, in
				// document order.
				foreach (XmlNode methodNode in XMLDef.SelectSingleNode("smartobjectroot/methods"))
				{
					XmlElement methodElement = DiscoverMethodElement(methodNode, result);
					methodsElement.AppendChild(methodElement);
				}

				resultRoot.AppendChild(methodsElement);

				// defaults section
				XmlNode defaultsData = XMLDef.SelectSingleNode("smartobjectroot/defaults");
				// Unlike categories and types, defaults is copied whenever the element exists,
				// even when it is empty.
				if (defaultsData != null)
				{
					XmlNode defaultsDataImported = result.ImportNode(defaultsData, true);
					resultRoot.AppendChild(defaultsDataImported);
				}

				//association section
				StringBuilder associations = new StringBuilder("<root><associations>");
				// Only associations whose associationtype is onetomany or onetoone are kept. The
				// attribute comparison in XPath is case-sensitive, so an associationtype of
				// "OneToMany" is dropped.
				XmlNodeList relatedObjects = XMLDef.SelectNodes("smartobjectroot/associations/association[@associationtype='onetomany' or @associationtype='onetoone']");
				if (relatedObjects != null)
				{
					foreach (XmlNode relatedObject in relatedObjects)
					{
						associations.Append(relatedObject.OuterXml);
					}
				}
				associations.Append("</associations></root>");

				XmlDocument temp = new XmlDocument();
				temp.LoadXml(associations.ToString());
				// The first child of the temporary root is the associations element. It is
				// appended even when no association matched, which gives an empty associations
				// element.
				XmlNode assocnode = temp.DocumentElement.FirstChild;
				XmlNode asscnodeImported = result.ImportNode(assocnode, true);
				resultRoot.AppendChild(asscnodeImported);

				// The result is the root element's outer XML, so no XML declaration is written.
				return result.DocumentElement.OuterXml;
			}
			else
			{
				throw new Exception(Properties.Resources.ErrorSoDefNotFound);
			}
		}

		/// <summary>
		/// Dsicovers the methodElement from smartobject definition
		/// </summary>
		/// <param name="methodNode"></param>
		/// <param name="resultDoc"></param>
		/// <returns></returns>
		private XmlElement DiscoverMethodElement(XmlNode methodNode, XmlDocument resultDoc)
		{
			//Method
			XmlElement methodElement = resultDoc.CreateElement("method");
			// The method definition must carry name, type and transaction attributes, which are
			// copied to the output method element.
			methodElement.SetAttribute("name", methodNode.Attributes["name"].Value);
			methodElement.SetAttribute("type", methodNode.Attributes["type"].Value);
			methodElement.SetAttribute("transaction", methodNode.Attributes["transaction"].Value);
			//Meta
			XmlElement metadataElement = resultDoc.CreateElement("metadata");
			XmlElement displayElement = resultDoc.CreateElement("display");
			// The method's first child must be the element that holds display, normally metadata.
			// Each display child is copied as text only, the same way as the object-level display
			// section.
			foreach (XmlNode methodTagNode in methodNode.FirstChild["display"].ChildNodes)
			{
				XmlElement methodDataItemElement = resultDoc.CreateElement(methodTagNode.LocalName);
				methodDataItemElement.InnerText = methodTagNode.InnerText;
				displayElement.AppendChild(methodDataItemElement);
			}

			metadataElement.AppendChild(displayElement);
			methodElement.AppendChild(metadataElement);
			// Params
			XmlNode methodParamsElement = GetUsedMethodParameters(methodNode);
			if (methodParamsElement != null)
			{
				XmlNode methodParamsElementImported = resultDoc.ImportNode(methodParamsElement, true);
				methodElement.AppendChild(methodParamsElementImported);
			}
			//requiredproperties -> validation
			XmlElement reqPropsElement = resultDoc.CreateElement("requiredproperties");
			// Required properties are the mapped service property names taken from validation
			// rules and from parameters that are not marked optional, with duplicates removed.
			List<string> requiredProps = GetMethodRequiredProperties(methodNode);
			if (requiredProps.Count > 0)
			{
				foreach (string requiredProp in requiredProps)
				{
					XmlElement propElement = resultDoc.CreateElement("property");
					propElement.SetAttribute("name", requiredProp);
					reqPropsElement.AppendChild(propElement);
				}
			}

			methodElement.AppendChild(reqPropsElement);

			// input data
			XmlElement inputPropsElement = resultDoc.CreateElement("input");
			// The input section starts with the mapped names from each method instance's input
			// list and from property-typed parameter mappings.
			List<string> inputProperties = GetInputProperties(methodNode);
			if (inputProperties.Count > 0)
			{
				foreach (string inputProp in inputProperties)
				{
					XmlElement propElement = resultDoc.CreateElement("property");
					propElement.SetAttribute("name", inputProp);
					inputPropsElement.AppendChild(propElement);
				}
			}

			// Method Parameters
			List<string> methodParams = GetMethodParameters(methodNode);
			// Names from parameters' mappings/mapping elements are added after the input names.
			// ContainsProperty skips any name already listed, so each name appears in input only
			// once. For example, input [A, B] and parameters [B, C] give A, B, C.
			if (methodParams.Count > 0)
			{
				foreach (string paramProp in methodParams)
				{
					// This better ensure the parameter is being considered
					// as method param at anywhere of the definition
					// and not as an input property
					if (!ContainsProperty(inputPropsElement, paramProp))
					{
						XmlElement propElement = resultDoc.CreateElement("property");
						propElement.SetAttribute("name", paramProp);
						inputPropsElement.AppendChild(propElement);
					}
				}
			}

			// The output method element therefore contains metadata, an optional parameters
			// element, requiredproperties, input and returnproperties, in that order.
			methodElement.AppendChild(inputPropsElement);

			//return properties
			XmlElement returnPropsElement = resultDoc.CreateElement("returnproperties");
			// The return properties come from each method instance's return list, resolved through
			// the object's property mappings.
			List<string> returnProperties = GetMethodReturnProperties(methodNode);
			if (returnProperties.Count > 0)
			{
				foreach (string returnProp in returnProperties)
				{
					XmlElement propElement = resultDoc.CreateElement("property");
					propElement.SetAttribute("name", returnProp);
					returnPropsElement.AppendChild(propElement);
				}
			}

			methodElement.AppendChild(returnPropsElement);

			return methodElement;
		}

		/// <summary>
		/// Get the required properties for a method element from the smartobject definition
		/// </summary>
		/// <param name="methodNode"></param>
		/// <returns></returns>
		private List<string> GetMethodRequiredProperties(XmlNode methodNode)
		{
			// requiredProperties is the result. inputProperties only collects the names mapped by
			// return properties, and it keeps those names out of requiredProperties when they show
			// up in later validation matches.
			List<string> requiredProperties = new List<string>();
			List<string> inputProperties = new List<string>();

			// The walk goes over service instances, then their objects, then each method instance
			// run on that object. The object's properties element is what validation and return
			// names are looked up in.
			foreach (XmlNode serviceInstanceNode in methodNode.SelectNodes("./serviceinstances/serviceinstance"))
			{
				foreach (XmlNode soInstanceNode in serviceInstanceNode.SelectNodes("./objects/object"))
				{
					XmlNode soPropertiesNode = soInstanceNode["properties"];
					foreach (XmlNode methodInstanceNode in soInstanceNode.SelectNodes("./methods/method"))
					{
						// We must use a validation node as the point of
						// what required propeties are really required
						// for proper execution.
						if (methodInstanceNode["validation"].HasChildNodes)
						{
							foreach (XmlNode inputPropertyNode in methodInstanceNode["validation"]["requiredproperties"].ChildNodes)
							{
								foreach (XmlNode soPropertyNode in soPropertiesNode)
								{
									// The name is reset for each object property, so only the
									// property whose name matches in this pass can add a name
									// below.
									string inputPropMappingProperty = string.Empty;
									if (soPropertyNode.Attributes["name"].Value == inputPropertyNode.Attributes["name"].Value)
									{
										// We have a property; check mappings.
										XmlNode mappings = soPropertyNode.SelectSingleNode("mappings");
										if (mappings != null)
										{
											// A property with sotype xml (in any letter case) can
											// map to several service properties, and all of its
											// property-typed mappings are added. Any other sotype
											// reads only the first mapping.
											if (soPropertyNode.Attributes["sotype"].Value.ToLowerInvariant() == "xml")
											{
												// Iterate all
												foreach (XmlNode mapping in mappings.SelectNodes("mapping"))
												{
													if (mapping.Attributes["type"].Value.ToLowerInvariant() == "property")
													{
														string inputMappingProperty = mapping.SelectSingleNode("property").Attributes["name"].Value.ToString();
														if (!requiredProperties.Contains(inputMappingProperty) && !inputProperties.Contains(inputMappingProperty))
														{
															// For example, if validation requires Address, and
															// the xml-typed property Address maps to Street and
															// City, then both Street and City are added.
															requiredProperties.Add(inputMappingProperty);
														}
													}
												}
											}
											else
											{
												// Single
												XmlNode mapping = mappings.SelectSingleNode("mapping");
												if (mapping.Attributes["type"].Value.ToLowerInvariant() == "property")
												{
													inputPropMappingProperty = mapping.SelectSingleNode("property").Attributes["name"].Value.ToString();
												}
											}
										}
										else
										{
											// A property with no mappings wrapper only counts when
											// it has more than one child node. The code expects a
											// direct mapping child in that case.
											if (soPropertyNode.ChildNodes.Count > 1)
											{
												XmlNode soPropertyMapping = soPropertyNode.SelectSingleNode("./mapping");
												if (soPropertyMapping.Attributes["type"].Value.ToLowerInvariant() == "property")
												{
													inputPropMappingProperty = soPropertyMapping["property"].Attributes["name"].Value;
												}
											}
										}
									}

									// This should ensure doubles are not added
									if (inputPropMappingProperty != string.Empty && !requiredProperties.Contains(inputPropMappingProperty) && !inputProperties.Contains(inputPropMappingProperty))
									{
										requiredProperties.Add(inputPropMappingProperty);
									}
								}
							}
						}

						// Every property-typed mapping anywhere under a parameter counts as
						// required unless the parameter's isrequired attribute parses as false. A
						// missing or unparsable value such as "yes" is treated as true.
						foreach (XmlNode parameterNode in methodInstanceNode.SelectNodes("./parameters/parameter"))
						{
							// select all property mapped mapping
							foreach (XmlNode mapping in parameterNode.SelectNodes(".//mapping[@type='property']"))
							{
								bool isRequired;
								XmlAttribute requiredper = parameterNode.Attributes["isrequired"];
								if (requiredper == null || !bool.TryParse(requiredper.Value, out isRequired))
								{
									// had a attribute but wasn't 'isrequired', then we should treat as TRUE OR no attribute found, then it should default to TRUE
									isRequired = true;
								}

								if (isRequired == true)
								{
									// check if exists
									String arg_mapping_property = mapping.FirstChild.Attributes["name"].Value;
									if (!String.IsNullOrEmpty(arg_mapping_property) && !requiredProperties.Contains(arg_mapping_property))
									{
										requiredProperties.Add(arg_mapping_property);
									}
								}
							}
						}

						// Each method instance must have a return element. Each returned name is
						// looked up among the object's properties by an exact attribute match.
						foreach (XmlNode methodReturnNode in methodInstanceNode.SelectSingleNode("return").ChildNodes)
						{
							XmlNode soPropertyReturnNode = soPropertiesNode.SelectSingleNode("property[@name='" + methodReturnNode.Attributes["name"].Value + "']");
							if (soPropertyReturnNode != null)
							{
								// We have a property; check mappings.
								if (soPropertyReturnNode.SelectSingleNode("mappings") != null)
								{
									// Return mappings are resolved with the same xml, single and
									// direct-mapping rules as validation, but the names go into
									// inputProperties. Because this runs after the validation pass
									// of the same instance, it only affects later instances.
									if (soPropertyReturnNode.Attributes["sotype"].Value.ToLowerInvariant() == "xml")
									{
										// Iterate all
										XmlNode mapping = soPropertyReturnNode.SelectSingleNode("mappings");
										foreach (XmlNode subMapping in mapping.ChildNodes)
										{
											if (subMapping.Attributes["type"].Value.ToLowerInvariant() == "property")
											{
												string mappingProperty = subMapping.SelectSingleNode("property").Attributes["name"].Value.ToString();
												if (!inputProperties.Contains(mappingProperty))
												{
													inputProperties.Add(mappingProperty);
												}
											}
										}
									}
									else
									{
										// Single
										XmlNode mapping = soPropertyReturnNode.SelectSingleNode("mappings").SelectSingleNode("mapping");
										if (mapping.Attributes["type"].Value.ToLowerInvariant() == "property")
										{
											string mappingProperty = mapping.SelectSingleNode("property").Attributes["name"].Value.ToString();
											if (!inputProperties.Contains(mappingProperty))
											{
												inputProperties.Add(mappingProperty);
											}
										}
									}
								}
								else if (soPropertyReturnNode.SelectSingleNode("mapping") != null && soPropertyReturnNode.SelectSingleNode("mapping").Attributes["type"].Value == "property")
								{
									string mappingProperty = soPropertyReturnNode.SelectSingleNode("mapping").SelectSingleNode("property").Attributes["name"].Value.ToString();
									if (!inputProperties.Contains(mappingProperty))
									{
										inputProperties.Add(mappingProperty);
									}
								}
							}
						}
					}
				}
			}

			return requiredProperties;
		}

		/// <summary>
		/// Get Input properties for the required method element from smartobject definition 
		/// </summary>
		/// <param name="methodNode"></param>
		/// <returns></returns>
		private List<string> GetInputProperties(XmlNode methodNode)
		{
			// inputProperties is the result. returnProperties collects names mapped by return
			// properties so that later input matches and mappings/mapping parameters can skip
			// them.
			List<string> inputProperties = new List<string>();
			List<string> returnProperties = new List<string>();

			foreach (XmlNode serviceInstanceNode in methodNode.SelectNodes("./serviceinstances/serviceinstance"))
			{
				foreach (XmlNode soInstanceNode in serviceInstanceNode.SelectNodes("./objects/object"))
				{
					XmlNode soPropertiesNode = soInstanceNode["properties"];
					foreach (XmlNode methodInstanceNode in soInstanceNode.SelectNodes("./methods/method"))
					{
						// Each method instance must have an input element. Its children name
						// SmartObject properties, and those properties are resolved to their
						// mapped service property names.
						if (methodInstanceNode["input"].HasChildNodes)
						{
							foreach (XmlNode inputPropertyNode in methodInstanceNode["input"].ChildNodes)
							{
								foreach (XmlNode soPropertyNode in soPropertiesNode)
								{
									string inputPropMappingProperty = string.Empty;
									if (soPropertyNode.Attributes["name"].Value == inputPropertyNode.Attributes["name"].Value)
									{
										// We have a property; check mappings.
										XmlNode mappings = soPropertyNode.SelectSingleNode("mappings");
										if (mappings != null)
										{
											// The xml sotype adds every property-typed mapping
											// directly. Those additions do not check
											// returnProperties, while single and direct mappings
											// do, at the final check below.
											if (soPropertyNode.Attributes["sotype"].Value.ToLowerInvariant() == "xml")
											{
												// Iterate all
												foreach (XmlNode mapping in mappings.SelectNodes("mapping"))
												{
													if (mapping.Attributes["type"].Value.ToLowerInvariant() == "property")
													{
														string inputMappingProperty = mapping.SelectSingleNode("property").Attributes["name"].Value.ToString();
														if (!inputProperties.Contains(inputMappingProperty))
														{
															inputProperties.Add(inputMappingProperty);
														}
													}
												}
											}
											else
											{
												// Single
												XmlNode mapping = mappings.SelectSingleNode("mapping");
												if (mapping.Attributes["type"].Value.ToLowerInvariant() == "property")
												{
													inputPropMappingProperty = mapping.SelectSingleNode("property").Attributes["name"].Value.ToString();
												}
											}
										}
										else
										{
											// As in the required pass, an unwrapped property needs
											// more than one child node before its mapping child is
											// read.
											if (soPropertyNode.ChildNodes.Count > 1)
											{
												XmlNode soPropertyMapping = soPropertyNode.SelectSingleNode("./mapping");
												if (soPropertyMapping.Attributes["type"].Value.ToLowerInvariant() == "property")
												{
													inputPropMappingProperty = soPropertyMapping["property"].Attributes["name"].Value;
												}
											}
										}
									}

									// This should ensure doubles are not added
									if (inputPropMappingProperty != string.Empty && !inputProperties.Contains(inputPropMappingProperty) && !returnProperties.Contains(inputPropMappingProperty))
									{
										inputProperties.Add(inputPropMappingProperty);
									}
								}
							}
						}

						// method parameters for input properties
						XmlNode paramNode = methodInstanceNode.SelectSingleNode("./parameters");
						if (paramNode != null && paramNode.HasChildNodes)
						{
							foreach (XmlNode parameterNode in methodInstanceNode["parameters"].ChildNodes)
							{
								// A parameter may have a single mapping child or a mappings list.
								// The single form adds its property name without consulting
								// returnProperties.
								if (parameterNode.SelectSingleNode("./mapping") != null)
								{
									if (parameterNode.SelectSingleNode("./mapping").Attributes["type"].Value.ToLowerInvariant() == "property")
									{
										string parameterMappingProperty = parameterNode.SelectSingleNode("./mapping/property").Attributes["name"].Value;
										if (parameterMappingProperty != string.Empty && !inputProperties.Contains(parameterMappingProperty))
										{
											inputProperties.Add(parameterMappingProperty);
										}
									}
								}
								else
								{
									foreach (XmlNode mapping in parameterNode.SelectNodes("./mappings/mapping"))
									{
										if (mapping.Attributes["type"].Value.ToString().ToLowerInvariant() == "property")
										{
											string requiredProperty = mapping.SelectSingleNode("./property").Attributes["name"].Value;
											// In the list form, names already gathered from return
											// mappings are left out.
											if (requiredProperty != string.Empty && !returnProperties.Contains(requiredProperty) && !inputProperties.Contains(requiredProperty))
											{
												inputProperties.Add(requiredProperty);
											}
										}
									}
								}
							}
						}
						
						// Return mappings are collected after the input and parameter passes of
						// the same instance, so they only exclude names found in later method
						// instances.
						foreach (XmlNode methodReturnNode in methodInstanceNode.SelectSingleNode("return").ChildNodes)
						{
							XmlNode soPropertyReturnNode = soPropertiesNode.SelectSingleNode("property[@name='" + methodReturnNode.Attributes["name"].Value + "']");
							if (soPropertyReturnNode != null)
							{
								// We have a property; check mappings.
								if (soPropertyReturnNode.SelectSingleNode("mappings") != null)
								{
									if (soPropertyReturnNode.Attributes["sotype"].Value.ToLowerInvariant() == "xml")
									{
										// Iterate all
										XmlNode mapping = soPropertyReturnNode.SelectSingleNode("mappings");
										foreach (XmlNode subMapping in mapping.ChildNodes)
										{
											if (subMapping.Attributes["type"].Value.ToLowerInvariant() == "property")
											{
												string mappingProperty = subMapping.SelectSingleNode("property").Attributes["name"].Value.ToString();
												if (!returnProperties.Contains(mappingProperty))
												{
													returnProperties.Add(mappingProperty);
												}
											}
										}
									}
									else
									{
										// Single
										XmlNode mapping = soPropertyReturnNode.SelectSingleNode("mappings").SelectSingleNode("mapping");
										if (mapping.Attributes["type"].Value.ToLowerInvariant() == "property")
										{
											string mappingProperty = mapping.SelectSingleNode("property").Attributes["name"].Value.ToString();
											if (!returnProperties.Contains(mappingProperty))
											{
												returnProperties.Add(mappingProperty);
											}
										}
									}
								}
								else if (soPropertyReturnNode.SelectSingleNode("mapping") != null && soPropertyReturnNode.SelectSingleNode("mapping").Attributes["type"].Value == "property")
								{
									string mappingProperty = soPropertyReturnNode.SelectSingleNode("mapping").SelectSingleNode("property").Attributes["name"].Value.ToString();
									if (!returnProperties.Contains(mappingProperty))
									{
										returnProperties.Add(mappingProperty);
									}
								}
							}
						}
					}
				}
			}
			return inputProperties;
		}

		/// <summary>
		/// Gets List of method parameters for which Return is required 
		/// </summary>
		/// <param name="methodNode"></param>
		/// <returns></returns>
		private List<string> GetMethodParameters(XmlNode methodNode)
		{
			// methodParameters is the result and holds property names mapped through a parameter's
			// mappings/mapping list. returnProperties plays the same excluding role as in
			// GetInputProperties.
			List<string> methodParameters = new List<string>();
			List<string> returnProperties = new List<string>();

			foreach (XmlNode serviceInstanceNode in methodNode.SelectNodes("./serviceinstances/serviceinstance"))
			{
				foreach (XmlNode soInstanceNode in serviceInstanceNode.SelectNodes("./objects/object"))
				{
					XmlNode SoProperties = soInstanceNode["properties"];
					foreach (XmlNode methodInstanceNode in soInstanceNode.SelectNodes("./methods/method"))
					{
						XmlNode paramNode = methodInstanceNode.SelectSingleNode("./parameters");
						// Only the mappings/mapping form of a parameter is read here. A parameter
						// with a single direct mapping child adds nothing.
						if (paramNode != null && paramNode.HasChildNodes)
						{
							foreach (object CurrentMethodInstanceFlowParamNode in methodInstanceNode["parameters"].ChildNodes)
							{
								XmlNodeList mappingNodes = ((XmlNode)CurrentMethodInstanceFlowParamNode).SelectNodes("./mappings/mapping");
								if (mappingNodes != null)
								{
									foreach (XmlNode mapping in mappingNodes)
									{
										if (mapping.Attributes["type"].Value.ToLowerInvariant() == "property")
										{
											string requiredProperty = mapping["property"].Attributes["name"].Value;
											if (!returnProperties.Contains(requiredProperty) && !methodParameters.Contains(requiredProperty))
											{
												// This reads the same name as requiredProperty, so
												// the value added equals the one just checked.
												methodParameters.Add(mapping["property"].Attributes["name"].Value);
											}
										}
									}
								}
							}
						}

						// The return pass repeats the resolution used in the other helpers. Its
						// names only exclude parameter mappings of later method instances.
						foreach (XmlNode methodReturnNode in methodInstanceNode.SelectSingleNode("return").ChildNodes)
						{
							XmlNode soPropertyNode = SoProperties.SelectSingleNode("property[@name='" + methodReturnNode.Attributes["name"].Value + "']");
							if (soPropertyNode != null)
							{
								if (soPropertyNode.SelectSingleNode("mappings") != null)
								{
									if (soPropertyNode.Attributes["sotype"].Value.ToLowerInvariant() == "xml")
									{
										XmlNode mapping = soPropertyNode.SelectSingleNode("mappings");
										foreach (XmlNode subMapping in mapping.ChildNodes)
										{
											if (subMapping.Attributes["type"].Value.ToLowerInvariant() == "property")
											{
												string arg_mappingProperty = subMapping.SelectSingleNode("property").Attributes["name"].Value.ToString();
												if (!returnProperties.Contains(arg_mappingProperty))
												{
													returnProperties.Add(arg_mappingProperty);
												}
											}
										}
									}
									else
									{
										XmlNode mapping = soPropertyNode.SelectSingleNode("mappings").SelectSingleNode("mapping");
										if (mapping.Attributes["type"].Value.ToLowerInvariant() == "property")
										{
											string arg_mappingProperty = mapping.SelectSingleNode("property").Attributes["name"].Value.ToString();
											if (!returnProperties.Contains(arg_mappingProperty))
											{
												returnProperties.Add(arg_mappingProperty);
											}
										}
									}
								}
								else if (soPropertyNode.SelectSingleNode("mapping") != null && soPropertyNode.SelectSingleNode("mapping").Attributes["type"].Value == "property")
								{
									string arg_mappingProperty = soPropertyNode.SelectSingleNode("mapping").SelectSingleNode("property").Attributes["name"].Value.ToString();
									if (!returnProperties.Contains(arg_mappingProperty))
									{
										returnProperties.Add(arg_mappingProperty);
									}
								}
							}
						}
					}
				}
			}
			return methodParameters;
		}

		/// <summary>
		/// Check whether our Input Properties Element Contains that Property
		/// </summary>
		/// <param name="inputPropsElement"></param>
		/// <param name="paramProp"></param>
		/// <returns></returns>
		private bool ContainsProperty(XmlElement inputPropsElement, string paramProp)
		{
			// The check is a linear, case-sensitive scan of the name attributes of the property
			// elements already appended to input.
			foreach (XmlNode prop in inputPropsElement.ChildNodes)
			{
				// For example, with input holding Name and Id, a parameter name of "id" does not
				// match and is appended as a separate entry.
				if (prop.Attributes["name"].Value == paramProp)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Get the return properties for a method element from the smartobject definition
		/// </summary>
		/// <param name="methodNode"></param>
		/// <returns></returns>
		private List<string> GetMethodReturnProperties(XmlNode methodNode)
		{
			// Names are collected in the order they are first met, one per distinct mapped service
			// property. Unlike the other helpers, there is no exclusion list.
			List<string> returnProperies = new List<string>();
			foreach (object CurrentMethodServiceInstanceNode in methodNode.SelectNodes("./serviceinstances/serviceinstance"))
			{
				foreach (XmlNode soInstanceNode in ((XmlNode)CurrentMethodServiceInstanceNode).SelectNodes("./objects/object"))
				{
					XmlNode SoProperties = soInstanceNode["properties"];
					foreach (XmlNode methodInstanceNode in soInstanceNode.SelectNodes("./methods/method"))
					{
						// Each method instance must have a return element. Its children are
						// matched by name against the object's properties.
						if (methodInstanceNode["return"].HasChildNodes)
						{
							foreach (XmlNode outputPropertyNode in methodInstanceNode["return"].ChildNodes)
							{
								foreach (XmlNode soPropertyNode in SoProperties)
								{
									string outPropMappingProperty = string.Empty;
									if (soPropertyNode.Attributes["name"].Value == outputPropertyNode.Attributes["name"].Value)
									{
										// We have a property; check mappings.
										XmlNode mappings = soPropertyNode.SelectSingleNode("mappings");
										if (mappings != null)
										{
											// The xml sotype adds every property-typed mapping.
											// Any other sotype resolves to its first mapping only.
											if (soPropertyNode.Attributes["sotype"].Value.ToLowerInvariant() == "xml")
											{
												// Iterate all
												foreach (XmlNode mapping in mappings.SelectNodes("mapping"))
												{
													if (mapping.Attributes["type"].Value.ToLowerInvariant() == "property")
													{
														string inputMappingProperty = mapping.SelectSingleNode("property").Attributes["name"].Value.ToString();
														if (!returnProperies.Contains(inputMappingProperty))
														{
															returnProperies.Add(inputMappingProperty);
														}
													}
												}
											}
											else
											{
												// Single
												XmlNode mapping = mappings.SelectSingleNode("mapping");
												if (mapping.Attributes["type"].Value.ToLowerInvariant() == "property")
												{
													outPropMappingProperty = mapping.SelectSingleNode("property").Attributes["name"].Value.ToString();
												}
											}
										}
										else
										{
											// Without a mappings element a direct mapping child is
											// used when present; an unmapped property is skipped.
											XmlNode propertyMappingsNode = soPropertyNode.SelectSingleNode("./mapping");
											if (propertyMappingsNode != null && propertyMappingsNode.Attributes["type"].Value.ToLowerInvariant() == "property")
											{
												outPropMappingProperty = propertyMappingsNode["property"].Attributes["name"].Value;
											}
										}
									}

									// This should ensure doubles are not added
									if (outPropMappingProperty != string.Empty && !returnProperies.Contains(outPropMappingProperty))
									{
										// For example, if return lists Name and the property Name
										// maps to FULL_NAME, then FULL_NAME is added once, however
										// many method instances return it.
										returnProperies.Add(outPropMappingProperty);
									}
								}
							}
						}
					}
				}
			}

			return returnProperies;
		}

		/// <summary>
		/// Method to extract the parameters used by the method
		/// </summary>
		/// <param name="methodNode"></param>
		/// <returns></returns>
		private XmlNode GetUsedMethodParameters(XmlNode methodNode)
		{
			// The element is created in the source definition's document, so the caller must
			// import it before placing it in another document.
			XmlElement methodParamsElement = methodNode.OwnerDocument.CreateElement("parameters");
			// Names are stored upper-cased, so a parameter is emitted at most once even when
			// several mappings refer to it with different letter case.
			HashSet<String> considerations = new HashSet<String>();

			// Loop all method Parameters
			foreach (XmlNode methodParameterNode in methodNode.SelectNodes("parameters/parameter"))
			{
				// Each declared method parameter is kept only if some mapping anywhere under the
				// method names it, ignoring case. Parameters that are never mapped are left out.
				String paramName = methodParameterNode.Attributes["name"].Value;
				// navigate through all mappings / mapping / parameter
				// which has the same name yet has a different lower 
				// case entry of the same parameter value that's 
				// defined by the methodParameterNode.Attributes["name"].Value;

				foreach (XmlNode mappedParameterNode in methodNode.SelectNodes(".//mapping/parameter"))
				{
					String mappedParameterName = mappedParameterNode.Attributes["name"].Value;

					// For example, a parameter declared as "OrderId" matches a mapping parameter
					// named "orderid".
					if (String.Compare(mappedParameterName, paramName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						if (considerations.Contains(mappedParameterName.ToUpperInvariant()) == false)
						{
							considerations.Add(mappedParameterName.ToUpperInvariant());
							// A deep copy of the declared parameter is appended. The required
							// attribute below is rewritten on that copy, not on the definition.
							XmlNode methodParameter = methodParamsElement.AppendChild(methodNode.OwnerDocument.ImportNode(methodParameterNode, true));

							// First, get the required attribute.
							XmlAttribute paramRequirementAttribute = methodParameter.Attributes["required"];
							if (paramRequirementAttribute == null)
							{
								// This attribute is not bothered by the serializtion logic, thus the
								// attribute does not exist, it has to be created in order for any update
								// to happen to at later stage. We must create this attribute manually.
								paramRequirementAttribute = methodParameter.OwnerDocument.CreateAttribute("required");
								// The attribute is created empty when it is missing. An empty
								// value falls through to the rules in the else branch below.
								methodParameter.Attributes.Append(paramRequirementAttribute);
							}
							// Explicit values are normalised: "required" becomes "true" and
							// "optional" becomes "false". Any other value is worked out from the
							// first mapping that matched.
							if (paramRequirementAttribute.Value == "required")
							{
								paramRequirementAttribute.Value = "true";
							}
							else if (paramRequirementAttribute.Value == "optional")
							{
								paramRequirementAttribute.Value = "false";
							}
							else
							{
								// If it's directly mapped from the property; it's required.
								if (mappedParameterNode.ParentNode.ParentNode.ParentNode.Name == "property")
								{
									// We need to check the parents for 'required' status.
									String propName = mappedParameterNode.ParentNode.ParentNode.ParentNode.Attributes["name"].Value;

									// The parameter defaults to "false" and becomes "true" only if
									// the property is named in a validation rule of the object
									// that owns it.
									paramRequirementAttribute.Value = "false";
									// Five levels up is the object element, reached from property
									// through properties. Its method instances' validation lists
									// are searched for the property name.
									foreach (XmlNode propNode in mappedParameterNode.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.SelectNodes("methods/method/validation/requiredproperties/property"))
									{
										if (propNode.Attributes["name"].Value == propName)
										{
											paramRequirementAttribute.Value = "true";
											break;
										}
									}								
								}
								else
								{
									// When the owner is not a property, such as a method instance
									// parameter, only an explicit isrequired of "false" makes the
									// parameter optional. A missing attribute or any other value
									// gives "true".
									XmlAttribute isParamRequired = mappedParameterNode.ParentNode.ParentNode.ParentNode.Attributes["isrequired"];
									if (isParamRequired != null && isParamRequired.Value == "false")
									{
										paramRequirementAttribute.Value = "false";
									}
									else
									{
										paramRequirementAttribute.Value = "true";
									}
								}			
							}
						}
					}
				}
			}
			
			// The element always exists and may be empty. Its parameters keep the order in which
			// they are declared on the method.
			return methodParamsElement;
		}
	}
}
