/*
 * Turns the Redirect/Destination entries of an escalation's XML definition into one destination
 * set named "Default" and appends it to a redirect escalation action. Each Destination node is
 * matched on its type attribute, and for user and group also on its resolver attribute. It then
 * becomes a literal name, a workflow context field, a value built by the shared _dynamicEvents
 * resolver, or a SmartObject list call whose rows supply users. Every SmartObject part and
 * resolver call gets its own clone of SmartObjectServer, and resolver calls also receive
 * _ContextType and _CurrentEnvironment.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using System.Linq;
using System.Diagnostics;
using SourceCode.Workflow.Authoring;
using Process = SourceCode.Workflow.Authoring.Process;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Utils;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Escalations;
using SourceCode.Workflow.Design.Escalations.Action;
using SourceCode.Workflow.Design.Filters;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design.SmartFormat;
using SourceCode.Workflow.Design.SmartFormat.Filters;
using SourceCode.WebDesigner.DynamicEvents;


namespace SourceCode.WebDesigner.Authoring.SharePoint
{
	public partial class GenerateProcess
	{
		/// <summary>
		/// newRedirectAction is never reassigned here; the method only adds to its DestinationSets,
		/// so the caller must pass an action that already exists.
		/// </summary>
		void CreateRedirectEscalation(Process newProcess,Activity newActivity, XmlNode escalNode, ref RedirectEscalationAction newRedirectAction)
		{
			// When the escalation has no Destination nodes, nothing is added, not even an empty
			// set.
			if (escalNode.SelectNodes("Redirect/Destination").Count > 0)
			{
				SimpleDestinationRule defaultDestinationRule = new SimpleDestinationRule();
				defaultDestinationRule.ResolveQueuesToUsers = true;

				DestinationSet destinationSet = new DestinationSet("Default");
				// The type checks below are separate ifs, but their type strings differ and the
				// two group branches need different resolvers, so at most one branch runs per
				// node; a node whose type or resolver matches none is skipped. The resolver
				// attribute is read only for user and group types, because && stops before it
				// otherwise.
				foreach (XmlNode destinationNode in escalNode.SelectNodes("Redirect/Destination"))
				{
					// A user resolved by CALRELIO becomes a literal user name taken from the
					// node's Value text.
					if (destinationNode.Attributes["type"].Value == "user" && destinationNode.Attributes["resolver"].Value == "CALRELIO")
					{
						Destination destination = new Destination();
						K2Field destinationField = new K2Field(new ValueTypePart(destinationNode.SelectSingleNode("Value").InnerText));
						destination.Value = destinationField;
						destination.Type = DestinationTypes.User;
						destinationSet.Destinations.Add(destination);
					}
					if (destinationNode.Attributes["type"].Value == "group" && destinationNode.Attributes["resolver"].Value == "CALRELIO")
					{
						Destination destination = new Destination();
						K2Field destinationField = new K2Field(new ValueTypePart(destinationNode.SelectSingleNode("Value").InnerText));
						destination.Value = destinationField;
						destination.Type = DestinationTypes.Group;
						destinationSet.Destinations.Add(destination);
					}
					// Role destinations ignore the resolver attribute entirely.
					if (destinationNode.Attributes["type"].Value == "role") 
					{
						Destination destination = new Destination();
						K2Field destinationField = new K2Field(new ValueTypePart(destinationNode.SelectSingleNode("Value").InnerText));
						destination.Value = destinationField;
						destination.Type = DestinationTypes.Role;
						destinationSet.Destinations.Add(destination);
					}
					// A group resolved through SmartObjects becomes a runtime list call on the
					// SharePoint_Groups object, whose FQDN return yields one user per row.
					if (destinationNode.Attributes["type"].Value == "group" && destinationNode.Attributes["resolver"].Value == "SO")
					{
						Destination destination = new Destination();
						SmartObjectFieldPart smartObjectPart = new SmartObjectFieldPart();
						smartObjectPart.Name =  new K2Field(new ValueTypePart("SharePoint_Groups"));
                        smartObjectPart.Server = SmartObjectServer.Clone<K2Field>();
						smartObjectPart.MethodDisplayName = new K2Field(new ValueTypePart("Get Users In Groups with CALRELIO Labels"));
						smartObjectPart.MethodType = new K2Field(new ValueTypePart("list"));
						smartObjectPart.DisplayName = new K2Field(new ValueTypePart("SharePoint Groups"));
						smartObjectPart.IsListMethod = true;
						smartObjectPart.SmartObjectGuid = new Guid("BEC8254E-2EF9-4AFC-95EF-977EC3964419");
						smartObjectPart.MethodName = new K2Field(new ValueTypePart("GetUsersInGroupsWithLabels"));
						// LINQ to XML escapes the group name inside the Name attribute, so
						// characters such as & or quotes in it do not break the XML sent as input.
						XElement groupsXML = new XElement("Groups",new XElement("Group",new XAttribute("Name",destinationNode.SelectSingleNode("Value").InnerText)));
						// The GroupName input carries the group name, wrapped in groupsXML.
						Input inGroupName = new Input("GroupName", new K2Field(new ValueTypePart(groupsXML.ToString())));
						inGroupName.Type = "Text";
						inGroupName.IsRequired = true;
						smartObjectPart.Properties.Inputs["GroupName"] = inGroupName;
						Input inSiteUrl = null;
						// The site URL is read at runtime from a process XML field.
						// WFIListItemProcessField is used when the process has it, and
						// WFIProcessField otherwise. The local-name() XPath matches
						// Items/Item/SiteURL whatever namespace those elements carry.
						if (newProcess.XmlFields.Contains("WFIListItemProcessField"))
						{
							inSiteUrl = new Input("SharePointSiteURL", new K2Field(new XmlFieldPart("Process", "WFIListItemProcessField", "Items/Item/SiteURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='SiteURL']")));
						}
						else
						{
							inSiteUrl = new Input("SharePointSiteURL", new K2Field(new XmlFieldPart("Process", "WFIProcessField", "Items/Item/SiteURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='SiteURL']")));
						}
                        inSiteUrl.Type = "Text";
					    inSiteUrl.IsRequired = true;
					    smartObjectPart.Properties.Inputs["SharePointSiteURL"] = inSiteUrl;
						// FQDN is both declared as a return and marked selected, and Email, FQDN
						// and Name are registered as the object's Text properties.
						Return inFQDN = new Return("FQDN");
                        inFQDN.Type = "Text";
						smartObjectPart.Properties.Returns["FQDN"] = inFQDN;
                        smartObjectPart.Properties.Returns["FQDN"].IsSelected = true;

						Property pemail = new Property();
						pemail.Name="Email";
						pemail.DisplayName="Email";
						pemail.Type="Text";
						smartObjectPart.Properties.Properties.Add("Email", pemail);

						Property pfqdn = new Property();
						pfqdn.Name = "FQDN";
						pfqdn.DisplayName = "FQDN";
						pfqdn.Type = "Text";
                        smartObjectPart.Properties.Properties.Add("FQDN", pfqdn);

						Property pname = new Property();
						pname.Name="Name";
						pname.DisplayName="Name";
						pname.Type="Text";
						smartObjectPart.Properties.Properties.Add("Name", pname);

						// IsList marks the field as producing several values, so every user
						// returned by the group lookup becomes a recipient.
						K2Field kfield = new K2Field(smartObjectPart);
						kfield.IsList = true;
						destination.Value = kfield;
						destination.Type = DestinationTypes.User;
						destinationSet.Destinations.Add(destination);
					}
					// The originator's user name comes from the workflow context at runtime. No
					// destination Type is set here or in the manager branch, so the Destination's
					// default applies.
					if (destinationNode.Attributes["type"].Value == "ORIGINATOR")
					{
						Destination destination = new Destination();
						WorkflowContextFieldPart workflowContextPart = new WorkflowContextFieldPart(WorkflowContextProperty.UserName);
						destination.Value = new K2Field(workflowContextPart);
						destinationSet.Destinations.Add(destination);
					}
					if (destinationNode.Attributes["type"].Value == "ORIGINATORMANAGER")
					{
						Destination destination = new Destination();
						WorkflowContextFieldPart workflowContextPart = new WorkflowContextFieldPart(WorkflowContextProperty.ManagerUserName);
						destination.Value = new K2Field(workflowContextPart);
						destinationSet.Destinations.Add(destination);
					}
					// The data attribute holds the resolver's description of the field, which
					// _dynamicEvents turns into the field part wrapped here.
					if (destinationNode.Attributes["type"].Value == "data")
					{
						Destination destination = new Destination();
                        destination.Value = new K2Field(_dynamicEvents.GetResolverValue(destinationNode.Attributes["data"].Value, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(),_ContextType, _CurrentEnvironment));
						destinationSet.Destinations.Add(destination);
					}
					if (destinationNode.Attributes["type"].Value == "Expression")
					{
						Destination destination = new Destination();                        
                        // Unlike the data branch, nothing is assigned from a return value.
                        // destination.Value itself is passed to the resolver as its target
                        // argument.
                        _dynamicEvents.GetResolverValueForExpression(destinationNode.SelectSingleNode("ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, destination.Value, false, _CurrentEnvironment, false);
						destinationSet.Destinations.Add(destination);
					}
					if (destinationNode.Attributes["type"].Value == "InlineFunction")
					{
                        Destination destination = new Destination();
                        // The empty string is passed as the last argument to the inline-function
                        // builder.
                        destination.Value = SetInlineFunctionFieldPartValue(destinationNode, newProcess, newActivity, "");
						destinationSet.Destinations.Add(destination);
					}

					if (destinationNode.Attributes["type"].Value == "SmartObject")
					{
						Destination destination = new Destination();
						string type = "";
						string path = "";
						string methodName = "";
						string methodDisplayName = "";
						Guid guid;
						// Without ContextTemplatePlugin/InitData, this SmartObject node adds no
						// destination.
						XmlNode nodeInitData = destinationNode.SelectSingleNode("ContextTemplatePlugin/InitData");
						if (nodeInitData != null)
						{
							// InitData is pipe-separated: index 0 is the object GUID, 1 its name,
							// 2 its display path, 3 the method name, 4 the method display name,
							// and 7, when present, the method type. Indexes 5 and 6 are not read.
							// Fewer than five parts throws IndexOutOfRangeException, and a
							// malformed GUID throws FormatException.
							string[] initData = nodeInitData.InnerText.Split('|');
							guid = new Guid(initData[0]);
							type = initData[1];
							path = initData[2];
							methodName = initData[3];
							methodDisplayName = initData[4];

							
							SmartObjectFieldPart smartObjectPart = new SmartObjectFieldPart();
							smartObjectPart.Name =  new K2Field(new ValueTypePart(type));
						    smartObjectPart.Server = SmartObjectServer.Clone<K2Field>();
						    smartObjectPart.DisplayName = new K2Field(new ValueTypePart(path));
							smartObjectPart.SmartObjectGuid = guid;
							smartObjectPart.MethodDisplayName = new K2Field(new ValueTypePart(methodDisplayName));
							smartObjectPart.MethodName = new K2Field(new ValueTypePart(methodName));
							smartObjectPart.ListType = ListType.Unknown;
							smartObjectPart.IsListMethod = true;
							// The method counts as a list method unless there are exactly eight
							// parts and the eighth is not "list" in any letter case. So "…|list"
							// and any seven- or nine-part string stay list methods, while "…|read"
							// turns list off.
							if (initData.Length == 8 && initData[7].ToLower() != "list")
							{
								smartObjectPart.IsListMethod = false;
							}
							// The Return setting is honoured only for list methods, so non-list
							// methods always get SingleItemOption.None. The parse ignores case but
							// throws on a name that is not a SingleItemOption member.
							string returnValue = "None";
							if (smartObjectPart.IsListMethod && destinationNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Return") != null)
							{
								returnValue = destinationNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Return").InnerText;
							}
							smartObjectPart.SingleItemOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption), returnValue, true);
							// Choosing a single-item option makes the part return one item rather
							// than a list, and records that list options were set.
							if (smartObjectPart.SingleItemOption != SingleItemOption.None)
							{
								smartObjectPart.IsListOptionsSet = true;
								smartObjectPart.IsList = false;
							}
							// AtPosition needs a Settings/Index node; its expression is resolved
							// into the field holding the item position.
							if (smartObjectPart.SingleItemOption == SingleItemOption.AtPosition)
							{
								K2Field indexField = new K2Field();
								_dynamicEvents.GetResolverValueForExpression(destinationNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Index").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, indexField, false, _CurrentEnvironment, false);
								smartObjectPart.SingleItemIndex = indexField;
							}
							// Sorting is applied only for list methods, and needs both Order and
							// OrderProp/Field/Name. Order is parsed case-insensitively into an
							// OrderByDirection.
							if (smartObjectPart.IsListMethod && destinationNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Order") != null)
							{
								smartObjectPart.OrderBy = (OrderByDirection)Enum.Parse(typeof(OrderByDirection), destinationNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Order").InnerText, true);
								smartObjectPart.OrderByPropertyName = destinationNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/OrderProp/Field/Name").InnerText;
							}
							// A filter object exists only when at least one SOFilter node is
							// present, so a SmartObject with no filters keeps whatever Filter it
							// had by default.
							MethodFilter mFilter = null;
							XmlNodeList filtersNodes = destinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Filters/SOFilter");
							if (filtersNodes.Count > 0)
							{
								mFilter = new MethodFilter();
							}
							foreach (XmlNode filterNode in filtersNodes)
							{
								// Filters are flattened in document order. A non-empty
								// LogicOperator adds an operator item before its condition, giving
								// sequences such as condition, And, condition. These Enum.Parse
								// calls are case-sensitive.
								if (filterNode.SelectSingleNode("LogicOperator").InnerText != "")
								{
									MethodFilterItem methodFilterLogic = new FilterOperatorItem((FilterOperator)Enum.Parse(typeof(FilterOperator), filterNode.SelectSingleNode("LogicOperator").InnerText));
									mFilter.Items.Add(methodFilterLogic);
								}
								FilterValue methodFilterItem = new FilterValue();
								SmartObjectPropertyFieldPart leftPart = new SmartObjectPropertyFieldPart();
								leftPart.Name = filterNode.SelectSingleNode("Left/Field/Name").InnerText;
								leftPart.ParentPart = smartObjectPart;
								// Type.GetType returns null rather than throwing for a type name
								// it cannot resolve, so the left value type stays null in that
								// case.
								leftPart.ValueType = System.Type.GetType(filterNode.SelectSingleNode("Left/Field/Type").InnerText);
								methodFilterItem.Left = new K2Field(leftPart);
								methodFilterItem.Operation = (FilterOperation)Enum.Parse(typeof(FilterOperation), filterNode.SelectSingleNode("Operator").InnerText);
								// The right side is resolved as an expression when an
								// ExpressionField element exists; otherwise the Right/Value text
								// is used as a literal.
								if (filterNode.SelectSingleNode("Right/ExpressionField") != null)
								{
									K2Field rightField = new K2Field();
									_dynamicEvents.GetResolverValueForExpression(filterNode.SelectSingleNode("Right").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, rightField, false, _CurrentEnvironment, false);
									methodFilterItem.Right = rightField;
								}
								else
								{
									methodFilterItem.Right = new K2Field(new ValueTypePart(filterNode.SelectSingleNode("Right/Value").InnerText));
								}
								mFilter.Items.Add(methodFilterItem);
							}
							// Groupings are stored on the same Filter as the conditions, in a
							// GroupData container whose Groups list holds one GroupData per
							// Grouping.
							XmlNodeList groupsNodes = destinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Groupings/Grouping");
							if (mFilter != null)
							{
								smartObjectPart.Filter = mFilter;
							}
							if (groupsNodes.Count > 0)
							{
								smartObjectPart.Filter.Groups = new GroupData();
							}
							foreach (XmlNode groupNode in groupsNodes)
							{
								GroupData group = new GroupData();
								// startIndex and stopIndex go through Int32.Parse, which throws on
								// missing or non-numeric text.
								group.Start = Int32.Parse(groupNode.Attributes["startIndex"].Value);
								group.End = Int32.Parse(groupNode.Attributes["stopIndex"].Value);
								smartObjectPart.Filter.Groups.Groups.Add(group);
							}

							// Each input's Value text must itself be XML, since XElement.Parse
							// throws otherwise. Only inputs with a Text or ExpressionField child
							// are mapped; any other input is left unset.
							foreach (XmlNode propertyNode in destinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Inputs/Input"))
							{
								XElement xeInput = XElement.Parse(propertyNode.SelectSingleNode("Value").InnerText);
								if (xeInput.Element("Text") != null || xeInput.Element("ExpressionField") != null)
								{
									K2Field methodInputField = new K2Field();
									methodInputField = _dynamicEvents.GetValue(propertyNode.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
									Input methodInput = new Input(propertyNode.SelectSingleNode("Name").InnerText, methodInputField);
									methodInput.Type = propertyNode.SelectSingleNode("Type").InnerText;
									smartObjectPart.Properties.Inputs[propertyNode.SelectSingleNode("Name").InnerText] = methodInput;
								}
							}

							// The data attribute is split on '~', and its third segment names the
							// return property to read users from. For example, "x~y~Email" selects
							// Email and registers it as a Text property. Fewer than three segments
							// throws IndexOutOfRangeException.
							string[] returnProperties = destinationNode.Attributes["data"].Value.Split('~');
							Return methodReturn = new Return(returnProperties[2]);
                            methodReturn.Type = "Text";
                            smartObjectPart.Properties.Returns[returnProperties[2]] = methodReturn;
							smartObjectPart.Properties.Returns[returnProperties[2]].IsSelected = true;
							Property methodProperty = new Property();
							methodProperty.Name = returnProperties[2];
							methodProperty.DisplayName = returnProperties[2];
							methodProperty.Type = "Text";
							smartObjectPart.Properties.Properties.Add(returnProperties[2], methodProperty);

							K2Field kfield = new K2Field(smartObjectPart);
							kfield.IsList = true;
							destination.Value = kfield;
							// destinationType is optional and defaults to "user". It is parsed
							// case-insensitively, so "Group" and "group" both give
							// DestinationTypes.Group.
							destination.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), (destinationNode.Attributes["destinationType"] != null) ? destinationNode.Attributes["destinationType"].Value : "user", true);
							destinationSet.Destinations.Add(destination);
						}
					}
				}
				// All destinations built above, in node order, go into this single set.
				newRedirectAction.DestinationSets.Add(destinationSet);
			}
		}

	}
}
