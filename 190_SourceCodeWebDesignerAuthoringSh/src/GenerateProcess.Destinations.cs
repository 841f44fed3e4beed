/*
 * Builds the destination rule for one workflow activity from its XML markup, which decides who
 * receives the activity's work. CreateDestinations does nothing if the activity already has a
 * rule. A first block runs when Destination elements sit directly under Destinations. A second
 * block builds one unconditioned Default set when there are zero or one DestinationSet elements,
 * and a third builds one named, rule-guarded set per DestinationSet when there are several. In
 * each block the frontend attribute chooses between fixing destination values now and reading them
 * at runtime from the WorkflowMetadata process XML field. Field resolution goes through
 * _dynamicEvents and the shared SetInlineFunctionFieldPartValue, SetSmartObjectFieldPartValue and
 * GetFieldType helpers, with SmartObjectServer cloned for every call.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design;
using System.Xml;
using SourceCode.Workflow.Design.Filters;
using SourceCode.Workflow.Design.SmartFormat.Filters;
using System.Xml.Linq;
using SourceCode.SmartObjects.Client;
using SourceCode.Framework.Design;
using SourceCode.Framework.Data;

namespace SourceCode.WebDesigner.Authoring.SharePoint
{
	/// <summary>
	/// Container to generate processes from given DOM.
	/// </summary>
	public partial class GenerateProcess
	{
		/// <summary>
		/// Assigns newActivity.DestinationRule from the activity element. Needs a numeric Slots
		/// child, and, on every path that builds a rule, a Destinations element with a frontend
		/// attribute. A missing node makes SelectSingleNode return null, and the property access
		/// after it throws. Parse and enum errors are not caught, so a malformed destination ends
		/// the call. An exception in a later block leaves in place any rule that an earlier block
		/// already assigned.
		/// </summary>
		private void CreateDestinations(XmlNode activity, Activity newActivity, XmlDocument xmlProcess, Process newProcess)
        {
            // Slots is parsed once and copied into whichever rule is built below, so
            // <Slots>3</Slots> gives every rule Slots 3. Non-integer text throws FormatException.
            // No range check is made, so 0 or a negative number passes through unchanged.
            int slots = int.Parse(activity.SelectSingleNode("Slots").InnerText);
            // All the work below is skipped when a rule already exists, so a second call on the
            // same activity leaves the first rule untouched.
            if (newActivity.DestinationRule == null)
            {
                // Counts only Destination elements that are direct children of Destinations.
                // DestinationSet children are counted separately further down to pick the
                // single-set or multi-set form.
                if (activity.SelectNodes("Destinations/Destination").Count > 0)
                {
                    // Every rule this method builds sets ResolveQueuesToUsers to true and
                    // SingleInstance to false.
                    SimpleDestinationRule rule = new SimpleDestinationRule();
                    rule.ResolveQueuesToUsers = true;
                    // All destinations in this block go into one set named Default that carries no
                    // condition.
                    DestinationSet dSet = new DestinationSet("Default");
                    // The comparison ignores case, so True or TRUE also selects the runtime branch
                    // below. Any other value, including an empty one, takes this design-time
                    // branch, which fixes each destination value now.
                    if (activity.SelectSingleNode("Destinations").Attributes["frontend"].Value.ToLower() != "true")
                    {
                        // Each destination node yields at most one Destination. SmartObject and
                        // unrecognised types hit the default case and are dropped here;
                        // SmartObject ones are picked up by the dedicated loop near the end of
                        // this block.
                        foreach (XmlNode destinationNode in activity.SelectNodes("Destinations/DestinationSet/Destination"))
                        {
                            // Prefers the Value child. Without one, a deep clone of the
                            // destination element is used, so InnerText is the element's own text:
                            // <Destination type="user">user1</Destination> gives user1, and one
                            // holding <Value>user2</Value> gives user2.
                            XmlNode valueNode = destinationNode.SelectSingleNode("Value");
                            if (valueNode == null)
                            {
                                valueNode = destinationNode.CloneNode(true);
                            }
                            // The type attribute is required; without it Attributes["type"] is
                            // null and the read throws. The switch is case-sensitive, so
                            // type="User" matches no case and the destination is silently dropped.
                            string type = destinationNode.Attributes["type"].Value;
                            switch (type)
                            {
                                // user, group and role store the text as a fixed literal value and
                                // set the matching destination type, differing only in that type.
                                case "user":
                                    Destination userNode = new Destination();
                                    userNode.Value = new K2Field(new ValueTypePart(valueNode.InnerText));
                                    userNode.Type = DestinationTypes.User;
                                    dSet.Destinations.Add(userNode);
                                    break;
                                case "group":
                                    Destination groupNode = new Destination();
                                    groupNode.Value = new K2Field(new ValueTypePart(valueNode.InnerText));
                                    groupNode.Type = DestinationTypes.Group;
                                    dSet.Destinations.Add(groupNode);
                                    break;
                                case "role":
                                    Destination roleNode = new Destination();
                                    roleNode.Value = new K2Field(new ValueTypePart(valueNode.InnerText));
                                    roleNode.Type = DestinationTypes.Role;
                                    dSet.Destinations.Add(roleNode);
                                    break;
                                // ORIGINATOR and ORIGINATORMANAGER hold a workflow context
                                // reference that is resolved when the process runs. Their Type is
                                // left at the Destination default.
                                case "ORIGINATOR":
                                    Destination originatorNode = new Destination();
                                    WorkflowContextFieldPart originatorPart = new WorkflowContextFieldPart(WorkflowContextProperty.Originator);
                                    originatorNode.Value = new K2Field(originatorPart);
                                    dSet.Destinations.Add(originatorNode);
                                    break;
                                case "ORIGINATORMANAGER":
                                    Destination originatormanagerNode = new Destination();
                                    WorkflowContextFieldPart originatormanagerPart = new WorkflowContextFieldPart(WorkflowContextProperty.OriginatorManager);
                                    originatormanagerNode.Value = new K2Field(originatormanagerPart);
                                    dSet.Destinations.Add(originatormanagerNode);
                                    break;
                                // data resolves the data attribute into a field part through
                                // _dynamicEvents. destinationType is parsed ignoring case and
                                // defaults to user, so "group" yields Group, while an unknown word
                                // throws ArgumentException.
                                case "data":
                                    Destination dataNode = new Destination();
                                    dataNode.Value = new K2Field(_dynamicEvents.GetResolverValue(destinationNode.Attributes["data"].Value, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                    dataNode.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), destinationNode.Attributes["destinationType"] != null ? destinationNode.Attributes["destinationType"].Value : "user", true);
                                    dSet.Destinations.Add(dataNode);
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Runtime branch: no values are fixed now. Each destination reads a list
                        // from the WorkflowMetadata process XML field through an XPath that
                        // selects this activity by display name. XPathLiteral quotes the name so
                        // that quotes inside it keep the expression valid.
                        Destination safeUsersNode = new Destination();
                        // Matches user destinations (no type attribute, or type='user') that have
                        // no Value child, so each matched element's own text is one user.
                        XmlFieldPart userPart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(not(@type) or @type='user') and not(Value)]", "");
                        // IsList on both the part and the field lets the query return several
                        // nodes, each becoming a separate recipient.
                        userPart.IsList = true;
                        K2Field valueField = new K2Field(new K2FieldPart[] { userPart });
                        valueField.IsList = true;
                        safeUsersNode.Value = valueField;
                        safeUsersNode.Type = DestinationTypes.User;
                        dSet.Destinations.Add(safeUsersNode);

                        // Pairs with the previous query for user elements that do carry a Value
                        // child. The path ends in /Value so the child's text is used rather than
                        // the whole element.
                        Destination safeUserValueNode = new Destination();
                        XmlFieldPart userValuePart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(not(@type) or @type='user') and (Value)]/Value", "");
                        userValuePart.IsList = true;
                        K2Field valueUserField = new K2Field(new K2FieldPart[] { userValuePart });
                        valueUserField.IsList = true;
                        safeUserValueNode.Value = valueUserField;
                        safeUserValueNode.Type = DestinationTypes.User;
                        dSet.Destinations.Add(safeUserValueNode);

                        // Only groups with no resolver attribute, or resolver='K2', are read here;
                        // groups with resolver='SO' go through the SharePoint group lookup further
                        // down. This part alone passes a second path, built with local-name() so
                        // it matches regardless of namespace; the neighbouring parts pass an empty
                        // string there.
                        Destination safeSmartObjectGroupNode = new Destination();
                        XmlFieldPart smartObjectGroupPart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(@type='group') and ((not(@resolver)) or @resolver='K2') and not(Value)]", "/*[local-name()='Destinations']/*[local-name()='Destination'][(@type='group') and ((not(@resolver)) or @resolver='K2') and not(Value)]");
                        smartObjectGroupPart.IsList = true;
                        K2Field valueSmartObjectGroupField = new K2Field(new K2FieldPart[] { smartObjectGroupPart });
                        valueSmartObjectGroupField.IsList = true;
                        safeSmartObjectGroupNode.Value = valueSmartObjectGroupField;
                        safeSmartObjectGroupNode.Type = DestinationTypes.Group;
                        dSet.Destinations.Add(safeSmartObjectGroupNode);

                        // Same K2 group filter as the previous query, applied to elements that
                        // carry a Value child and reading that child.
                        Destination safeSmartObjectGroupWithUsersNode = new Destination();
                        XmlFieldPart smartObjectGroupWithUsersPart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(@type='group') and ((not(@resolver)) or @resolver='K2') and (Value)]/Value", "");
                        smartObjectGroupWithUsersPart.IsList = true;
                        K2Field valueSmartObjectGroupWithUsersField = new K2Field(new K2FieldPart[] { smartObjectGroupWithUsersPart });
                        valueSmartObjectGroupWithUsersField.IsList = true;
                        safeSmartObjectGroupWithUsersNode.Value = valueSmartObjectGroupWithUsersField;
                        safeSmartObjectGroupWithUsersNode.Type = DestinationTypes.Group;
                        dSet.Destinations.Add(safeSmartObjectGroupWithUsersNode);

                        // Roles follow the same pairing: one query for bare role elements, read
                        // whole, and one for role elements with a Value child.
                        Destination safeRolesNode = new Destination();
                        XmlFieldPart rolePart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(@type='role') and not(Value)]", "");
                        rolePart.IsList = true;
                        K2Field valueRoleField = new K2Field(new K2FieldPart[] { rolePart });
                        valueRoleField.IsList = true;
                        safeRolesNode.Value = valueRoleField;
                        safeRolesNode.Type = DestinationTypes.Role;
                        dSet.Destinations.Add(safeRolesNode);

                        Destination safeRoleValueNode = new Destination();
                        XmlFieldPart rolevaluePart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(@type='role') and (Value)]/Value", "");
                        rolevaluePart.IsList = true;
                        K2Field valueRoleValueField = new K2Field(new K2FieldPart[] { rolevaluePart });
                        valueRoleValueField.IsList = true;
                        safeRoleValueNode.Value = valueRoleValueField;
                        safeRoleValueNode.Type = DestinationTypes.Role;
                        dSet.Destinations.Add(safeRoleValueNode);

                        // Originator and originator manager have nothing to read from the
                        // metadata, so one context destination is added if any such element
                        // exists. Two ORIGINATOR elements still give a single destination.
                        if (activity.SelectSingleNode("Destinations/Destination[(@type='ORIGINATOR')]") != null)
                        {
                            Destination safeOriginatorNode = new Destination();
                            WorkflowContextFieldPart originatorPart = new WorkflowContextFieldPart(WorkflowContextProperty.Originator);
                            safeOriginatorNode.Value = new K2Field(originatorPart);
                            dSet.Destinations.Add(safeOriginatorNode);
                        }

                        if (activity.SelectSingleNode("Destinations/Destination[(@type='ORIGINATORMANAGER')]") != null)
                        {
                            Destination safemanagerNode = new Destination();
                            WorkflowContextFieldPart originatormanagerPart = new WorkflowContextFieldPart(WorkflowContextProperty.OriginatorManager);
                            safemanagerNode.Value = new K2Field(originatormanagerPart);
                            dSet.Destinations.Add(safemanagerNode);
                        }

                        #region Data Destinations

                        // data destinations are resolved now even in the runtime branch, because
                        // their value comes from the resolver and not from the WorkflowMetadata
                        // XML.
                        foreach (XmlNode destinationNode in activity.SelectNodes("Destinations/Destination[(@type='data')]"))
                        {
                            Destination dataNode = new Destination();
                            dataNode.Value = new K2Field(_dynamicEvents.GetResolverValue(destinationNode.Attributes["data"].Value, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                            dataNode.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), destinationNode.Attributes["destinationType"] != null ? destinationNode.Attributes["destinationType"].Value : "user", true);
                            dSet.Destinations.Add(dataNode);
                        }

                        #endregion
                    }

                    // A non-null procDefWFI turns on SharePoint group expansion. Groups marked
                    // resolver='SO' are passed to the SharePoint_Groups SmartObject, and its list
                    // method returns the users in those groups, added as one User destination.
                    if (procDefWFI != null)
                    {
                        // addValidResult stops the lookup from joining the set when no group name
                        // would be sent to it.
                        bool addValidResult = false;
                        Destination safeResultNode = new Destination();
                        // safegroupField is filled only in the runtime branch, where it collects
                        // the XML parts that feed the GroupName input. In the design-time branch
                        // it stays empty and unused.
                        K2Field safegroupField = new K2Field();
                        safegroupField.IsList = true;
                        safegroupField.ListType = ListType.MultiValue;
                        SmartObjectFieldPart safegroupPart = new SmartObjectFieldPart();
                        safegroupPart.Name = new K2Field(new ValueTypePart("SharePoint_Groups"));
                        safegroupPart.Server = SmartObjectServer.Clone<K2Field>();
                        safegroupPart.MethodDisplayName = new K2Field(new ValueTypePart("Get Users In Groups with K2 Labels"));
                        safegroupPart.MethodType = new K2Field(new ValueTypePart("list"));
                        safegroupPart.DisplayName = new K2Field(new ValueTypePart("SharePoint Groups"));
                        safegroupPart.IsListMethod = true;
                        // The SmartObject is addressed by this fixed GUID together with the system
                        // name and method name set around it. These must match the deployed
                        // SmartObject for the lookup to resolve.
                        safegroupPart.SmartObjectGuid = new Guid("BEC8254E-2EF9-4AFC-95EF-977EC3964419");
                        safegroupPart.MethodName = new K2Field(new ValueTypePart("GetUsersInGroupsWithLabels"));
                        // Runtime branch: the group names are read from WorkflowMetadata when the
                        // process runs. The count cannot be known now, so addValidResult is set
                        // unconditionally and the lookup is always added.
                        if (activity.SelectSingleNode("Destinations").Attributes["frontend"].Value.ToLower() == "true")
                        {
                            // Two queries again cover SO groups without and with a Value child,
                            // both collected into safegroupField so they feed a single input.
                            XmlFieldPart userPart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(@type='group') and (@resolver='SO') and not(Value)]", "");
                            userPart.IsList = true;
                            safegroupField.Parts.Add(userPart);

                            XmlFieldPart valuePart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(@type='group') and (@resolver='SO') and (Value)]/Value", "");
                            valuePart.IsList = true;
                            safegroupField.Parts.Add(valuePart);

                            addValidResult = true;
                            // The decorator wraps both XML parts and emits their nodes as one text
                            // value for GroupName. Its AdditionalData names root Groups, row
                            // element Group, and child Name written as an attribute over multiple
                            // rows. That is the same shape the design-time branch builds by hand.
                            DecoratorPart customGroupNamePart = new DecoratorPart(safegroupField);
                            customGroupNamePart.DecoratorPartOption = DecoratorPartOptions.NoEncoding;
                            customGroupNamePart.AdditionalData = "rootname=Groups;elementname=Group;childelementnames=Name;childasattribute=true;multiplerows=true";
                            // The decorated part is a single value, not a list, because all group
                            // names travel together in one XML string.
                            customGroupNamePart.IsList = false;

                            // GroupName is a required Text input, whichever branch supplies its
                            // value.
                            Input safeInput = new Input("GroupName", new K2Field(customGroupNamePart));
                            safeInput.Type = "Text";
                            safeInput.IsRequired = true;

                            safegroupPart.Properties.Inputs["GroupName"] = safeInput;
                        }
                        else
                        {
                            // Design-time branch: each SO group name is written now into a Groups
                            // element. For example, Sales and HR give a Groups root holding <Group
                            // Name="Sales" /> and <Group Name="HR" />, indented by
                            // XElement.ToString.
                            XElement groups = new XElement("Groups");
                            // Elements without a Value child contribute their whole text. The next
                            // loop handles elements with a Value child and takes only that child's
                            // text.
                            foreach (XmlNode userNode in activity.SelectNodes("Destinations/Destination[(@type='group') and (@resolver='SO') and not(Value)]"))
                            {
                                XElement group = new XElement("Group", new XAttribute("Name", userNode.InnerText));
                                groups.Add(group);
                                addValidResult = true;
                            }

                            foreach (XmlNode userNode in activity.SelectNodes("Destinations/Destination[(@type='group') and (@resolver='SO') and (Value)]/Value"))
                            {
                                XElement group = new XElement("Group", new XAttribute("Name", userNode.InnerText));
                                groups.Add(group);                                
                                addValidResult = true;
                            }
                            // With no SO group, the Groups element stays empty and addValidResult
                            // stays false, so the lookup built below is discarded.
                            Input safeInput = new Input("GroupName", new K2Field(new ValueTypePart(groups.ToString())));
                            safeInput.Type = "Text";
                            safeInput.IsRequired = true;

                            safegroupPart.Properties.Inputs["GroupName"] = safeInput;
                        }

                        Input spUrlInput = null;
                        // The site URL is read at runtime from Items/Item/SiteURL, in
                        // WFIListItemProcessField when the process defines it and in
                        // WFIProcessField otherwise. Each part also gets a namespace-independent
                        // form of that path.
                        if(newProcess.XmlFields.Contains("WFIListItemProcessField"))
                            spUrlInput = new Input("SharePointSiteURL", new K2Field(new XmlFieldPart("Process", "WFIListItemProcessField", "Items/Item/SiteURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='SiteURL']")));
                        else
                            spUrlInput = new Input("SharePointSiteURL", new K2Field(new XmlFieldPart("Process", "WFIProcessField", "Items/Item/SiteURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='SiteURL']")));
                        // SharePointSiteURL is a required Text input alongside GroupName.
                        spUrlInput.Type = "Text";
                        spUrlInput.IsRequired = true;

                        safegroupPart.Properties.Inputs["SharePointSiteURL"] = spUrlInput;

                        // FQDN is the only return marked selected, so the lookup yields one FQDN
                        // value for each user it finds.
                        Return safeReturn = new Return("FQDN");
                        safeReturn.Type = "Text";

                        safegroupPart.Properties.Returns["FQDN"] = safeReturn;
                        safegroupPart.Properties.Returns["FQDN"].IsSelected = true;

                        // Email, FQDN and Name are declared as Text properties of the part. Add
                        // throws on a repeated key, which cannot occur on this freshly created
                        // part.
                        Property safeProp = new Property();
                        safeProp.Name = "Email";
                        safeProp.DisplayName = "Email";
                        safeProp.Type = "Text";

                        safegroupPart.Properties.Properties.Add("Email", safeProp);

                        Property safeProp2 = new Property();
                        safeProp2.Name = "FQDN";
                        safeProp2.DisplayName = "FQDN";
                        safeProp2.Type = "Text";

                        safegroupPart.Properties.Properties.Add("FQDN", safeProp2);

                        Property safeProp3 = new Property();
                        safeProp3.Name = "Name";
                        safeProp3.DisplayName = "Name";
                        safeProp3.Type = "Text";

                        safegroupPart.Properties.Properties.Add("Name", safeProp3);

                        // The lookup becomes a list-valued User destination. It is added to the
                        // set only when addValidResult was set above.
                        K2Field safeGroupField = new K2Field(new K2FieldPart[] { safegroupPart });
                        safeGroupField.IsList = true;
                        safeResultNode.Value = safeGroupField;
                        safeResultNode.Type = DestinationTypes.User;
                        if (addValidResult)
                            dSet.Destinations.Add(safeResultNode);
                    }

                    #region SmartObject Destinations

                    // Each SmartObject destination becomes a SmartObject method call whose
                    // selected return property supplies the recipients. This loop runs after both
                    // the runtime and design-time branches.
                    foreach (XmlNode destinationNode in activity.SelectNodes("Destinations/Destination[(@type='SmartObject')]"))
                    {
                        Destination safeGroupNode = new Destination();

                        string serverName = "";
                        string SOName = "";
                        string SOMethod = "";
                        string MethodDisplayName = "";
                        Guid SOGuid;

                        //Get InitData out
                        XmlNode initData = destinationNode.SelectSingleNode("ContextTemplatePlugin/InitData");

                        // A destination without ContextTemplatePlugin/InitData is skipped entirely
                        // and adds nothing to the set.
                        if (initData != null)
                        {
                            // InitData is split on '|' into: GUID, serverName, SmartObject name,
                            // method name, method display name. Fewer than five tokens throws
                            // IndexOutOfRangeException, and a first token that is not a GUID
                            // throws FormatException.
                            string[] initParam = initData.InnerText.Split('|');
                            SOGuid = new Guid(initParam[0]);
                            serverName = initParam[1];
                            SOName = initParam[2];
                            SOMethod = initParam[3];
                            MethodDisplayName = initParam[4];

                            SmartObjectFieldPart soPart = new SmartObjectFieldPart();
                            // The second token, serverName, is stored as the part's Name. Server
                            // comes from a clone of the shared SmartObjectServer field.
                            soPart.Name = new K2Field(new ValueTypePart(serverName));
                            soPart.Server = SmartObjectServer.Clone<K2Field>();
                            soPart.DisplayName = new K2Field(new ValueTypePart(SOName));
                            soPart.SmartObjectGuid = SOGuid;
                            soPart.MethodDisplayName = new K2Field(new ValueTypePart(MethodDisplayName));
                            soPart.MethodName = new K2Field(new ValueTypePart(SOMethod));
                            soPart.ListType = ListType.None;
                            // The method counts as a list method unless there are exactly eight
                            // tokens and the eighth is not "list" in any case. So
                            // a|b|c|d|e|f|g|read makes it a single-item method, while five-token
                            // InitData stays a list method.
                            soPart.IsListMethod = true;
                            if (initParam.Length == 8 && initParam[7].ToLower() != "list")
                            {
                                soPart.IsListMethod = false;
                            }
                            
                            // The return option defaults to None and is read only for list
                            // methods, so a single-item method always keeps None. It is parsed
                            // ignoring case, so "first" works, but an unknown name throws.
                            string returnOption = "None";
                            if (soPart.IsListMethod && destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return") != null)
                                returnOption = destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return").InnerText;
                                        
                            soPart.SingleItemOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption), returnOption, true);
                            // Any option other than None asks the list method for one item. The
                            // field is marked not-a-list and the list options are marked set.
                            if (soPart.SingleItemOption != SingleItemOption.None)
                            {
                                soPart.IsListOptionsSet = true;
                                soPart.IsList = false;
                            }

                            // FirstOrLast needs the Index setting, resolved as an expression into
                            // a new field. A missing Index node makes SelectSingleNode return null
                            // and throws.
                            if (soPart.SingleItemOption == SingleItemOption.FirstOrLast)
                            {
                                K2Field indexField = new K2Field();
                                _dynamicEvents.GetResolverValueForExpression(destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Index").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, indexField, false, _CurrentEnvironment, false);
                                soPart.SingleItemIndex = indexField;
                            }

                            // Sort settings apply only to list methods. Order gives the direction,
                            // parsed ignoring case. OrderProp/Field/Name gives the property and
                            // must exist once Order does.
                            if (soPart.IsListMethod && destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order") != null)
                            {
                                soPart.OrderBy = (SourceCode.SmartObjects.Client.OrderByDirection)Enum.Parse(typeof(SourceCode.SmartObjects.Client.OrderByDirection), destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order").InnerText, true);
                                soPart.OrderByPropertyName = destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/OrderProp/Field/Name").InnerText;
                            }

                            // A MethodFilter is created only when at least one SOFilter row
                            // exists. Filters, groupings and inputs are read under
                            // ContextTemplatePlugin, not under TemplatePluginData like the
                            // settings above.
                            MethodFilter algFilter = null;
                            XmlNodeList fRows = destinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Filters/SOFilter");
                            if (fRows.Count > 0)
                            {
                                algFilter = new MethodFilter();
                            }
                            foreach (XmlNode fNode in fRows)
                            {
                                // A non-empty LogicOperator puts an operator item before this
                                // row's comparison. Rows A (empty), B (And), C (Or) give Items A,
                                // And, B, Or, C. The operator is parsed case-sensitively, and the
                                // LogicOperator element must be present.
                                if (fNode.SelectSingleNode("LogicOperator").InnerText != "")
                                {
                                    FilterOperatorItem opItem = new FilterOperatorItem((FilterOperator)Enum.Parse(typeof(FilterOperator), fNode.SelectSingleNode("LogicOperator").InnerText));
                                    algFilter.Items.Add(opItem);
                                }

                                FilterValue fItem = new FilterValue();
                                // The left side is a property of this same SmartObject, linked
                                // through ParentPart.
                                SmartObjectPropertyFieldPart fpart = new SmartObjectPropertyFieldPart();
                                fpart.Name = fNode.SelectSingleNode("Left/Field/Name").InnerText;
                                fpart.ParentPart = soPart;
                                // Type.GetType turns the stored type name into a System.Type,
                                // returning null when the name cannot be resolved.
                                fpart.ValueType = Type.GetType(fNode.SelectSingleNode("Left/Field/Type").InnerText);
                                fItem.Left = new K2Field(fpart);
                                // Operator is parsed case-sensitively into FilterOperation, so its
                                // text must match an enum name exactly.
                                fItem.Operation = (FilterOperation)Enum.Parse(typeof(FilterOperation), fNode.SelectSingleNode("Operator").InnerText);
                                // When Right holds an ExpressionField, the right side is an
                                // expression resolved into a new field. Otherwise Right/Value is
                                // taken as literal text, and that node must exist.
                                if (fNode.SelectSingleNode("Right/ExpressionField") != null)
                                {
                                    K2Field rightField = new K2Field();
                                    _dynamicEvents.GetResolverValueForExpression(fNode.SelectSingleNode("Right").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, rightField, false, _CurrentEnvironment, false);
                                    fItem.Right = rightField;
                                }
                                else
                                {
                                    fItem.Right = new K2Field(new ValueTypePart(fNode.SelectSingleNode("Right/Value").InnerText));
                                }

                                algFilter.Items.Add(fItem);
                            }

                            //get filter grouping here
                            XmlNodeList grows = destinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Groupings/Grouping");
                            // The filter is attached only if rows created one, so a SmartObject
                            // with no filter rows keeps whatever Filter the part starts with.
                            if (algFilter != null)
                            {
                                soPart.Filter = algFilter;
                            }
                            // The Groups container is created only when at least one Grouping
                            // element exists.
                            if (grows.Count > 0)
                            {
                                soPart.Filter.Groups = new GroupData();
                            }
                            foreach (XmlNode gNode in grows)
                            {
                                GroupData group = new GroupData();
                                // Each Grouping stores its startIndex and stopIndex as given.
                                // int.Parse throws on a missing or non-numeric attribute, and the
                                // values are not checked against the number of items.
                                group.Start = int.Parse(gNode.Attributes["startIndex"].Value);
                                group.End = int.Parse(gNode.Attributes["stopIndex"].Value);
                                soPart.Filter.Groups.Groups.Add(group);
                            }

                            // Each input's Value text must itself be XML, or XElement.Parse
                            // throws. Only inputs whose root has a Text or ExpressionField child
                            // are set; any other input is skipped silently.
                            foreach (XmlNode childNode in destinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Inputs/Input"))
                            {
                                XElement inputXml = XElement.Parse(childNode.SelectSingleNode("Value").InnerText);
                                if (inputXml.Element("Text") != null || inputXml.Element("ExpressionField") != null)
                                {
                                    K2Field inputfield = new K2Field();
                                    // GetValue resolves the same XML text into the field used as
                                    // the input's value.
                                    inputfield = _dynamicEvents.GetValue(childNode.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);

                                    Input input = new Input(childNode.SelectSingleNode("Name").InnerText, inputfield);
                                    input.Type = childNode.SelectSingleNode("Type").InnerText;
                                    // Inputs are stored through the indexer, so a repeated input
                                    // name keeps only the last one.
                                    soPart.Properties.Inputs[childNode.SelectSingleNode("Name").InnerText] = input;                                   
                                }
                            }
                            

                            // The data attribute is split on '~', and its third token names the
                            // return property; a~b~Email selects Email. Fewer than three tokens
                            // throws IndexOutOfRangeException.
                            string[] returnP = destinationNode.Attributes["data"].Value.Split('~');
                            Return returnProp = new Return(returnP[2]);
                            returnProp.Type = "Text";

                            soPart.Properties.Returns[returnP[2]] = returnProp;
                            soPart.Properties.Returns[returnP[2]].IsSelected = true;

                            // The selected return is also registered as a Text property under the
                            // same name.
                            Property prop = new Property();
                            prop.Name = returnP[2];
                            prop.DisplayName = returnP[2];
                            prop.Type = "Text";

                            soPart.Properties.Properties.Add(returnP[2], prop);

                            // In this block every SmartObject destination is typed User. The
                            // single-set and multi-set blocks read destinationType instead.
                            K2Field safeSOField = new K2Field(new K2FieldPart[] { soPart });
                            safeSOField.IsList = true;
                            safeGroupNode.Value = safeSOField;
                            safeGroupNode.Type = DestinationTypes.User;
                            dSet.Destinations.Add(safeGroupNode);
                        }
                    }

                    #endregion

                    // The Default set becomes the activity's rule here, though the code right
                    // after may still replace it.
                    rule.DestinationSets.Add(dSet);
                    rule.Slots = new K2Field(new ValueTypePart(slots));
                    rule.SingleInstance = false;
                    newActivity.DestinationRule = rule;
                }
                
                // Counts only DestinationSet children of Destinations; Destination elements placed
                // directly under Destinations are not included.
                int setCount = activity.SelectNodes("Destinations/DestinationSet").Count;
                // Zero or one DestinationSet yields a single unconditioned "Default" set. With no
                // DestinationSet this runs only when the previous block built no rule. With one,
                // the rule assigned here replaces any earlier rule.
                if (setCount == 1 || (setCount == 0 && newActivity.DestinationRule == null))
                {
                    // Single-set mode repeats the first block's steps, but every query reaches
                    // into Destinations/DestinationSet, and Expression and InlineFunction
                    // destinations are also handled.
                    SimpleDestinationRule rule = new SimpleDestinationRule();
                    rule.ResolveQueuesToUsers = true;
                    DestinationSet dSet = new DestinationSet("Default");
                    // With no DestinationSet this block still runs when no rule exists yet, so
                    // Destinations and its frontend attribute must be present. The design-time
                    // loop then finds nothing to add.
                    if (activity.SelectSingleNode("Destinations").Attributes["frontend"].Value.ToLower() != "true")
                    {
                        // Reads every Destination inside the DestinationSet. Text comes from the
                        // Value child or the element itself, as in the first block.
                        foreach (XmlNode destinationNode in activity.SelectNodes("Destinations/DestinationSet/Destination"))
                        {
                            XmlNode valueNode = destinationNode.SelectSingleNode("Value");
                            if (valueNode == null)
                            {
                                valueNode = destinationNode.CloneNode(true);
                            }
                            string type = destinationNode.Attributes["type"].Value;
                            switch (type)
                            {
                                case "user":
                                    Destination userNode = new Destination();
                                    userNode.Value = new K2Field(new ValueTypePart(valueNode.InnerText));
                                    userNode.Type = DestinationTypes.User;
                                    dSet.Destinations.Add(userNode);
                                    break;
                                case "group":
                                    Destination groupNode = new Destination();
                                    groupNode.Value = new K2Field(new ValueTypePart(valueNode.InnerText));
                                    groupNode.Type = DestinationTypes.Group;
                                    dSet.Destinations.Add(groupNode);
                                    break;
                                case "role":
                                    Destination roleNode = new Destination();
                                    roleNode.Value = new K2Field(new ValueTypePart(valueNode.InnerText));
                                    roleNode.Type = DestinationTypes.Role;
                                    dSet.Destinations.Add(roleNode);
                                    break;
                                case "ORIGINATOR":
                                    Destination originatorNode = new Destination();
                                    WorkflowContextFieldPart originatorPart = new WorkflowContextFieldPart(WorkflowContextProperty.Originator);
                                    originatorNode.Value = new K2Field(originatorPart);
                                    dSet.Destinations.Add(originatorNode);
                                    break;
                                case "ORIGINATORMANAGER":
                                    Destination originatormanagerNode = new Destination();
                                    WorkflowContextFieldPart originatormanagerPart = new WorkflowContextFieldPart(WorkflowContextProperty.OriginatorManager);
                                    originatormanagerNode.Value = new K2Field(originatormanagerPart);
                                    dSet.Destinations.Add(originatormanagerNode);
                                    break;
                                case "data":
                                    Destination dataNode = new Destination();
                                    dataNode.Value = new K2Field(_dynamicEvents.GetResolverValue(destinationNode.Attributes["data"].Value, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                    dataNode.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), destinationNode.Attributes["destinationType"] != null ? destinationNode.Attributes["destinationType"].Value : "user", true);
                                    dSet.Destinations.Add(dataNode);
                                    break;
                                // Expression resolves the UserData XML of the context plugin and
                                // passes the new Destination's own Value to the resolver as the
                                // field to fill. Type is left at its default.
                                case "Expression":
                                    Destination expressionNode = new Destination();
                                    _dynamicEvents.GetResolverValueForExpression(destinationNode.SelectSingleNode("ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, expressionNode.Value, false, _CurrentEnvironment, false);
                                    dSet.Destinations.Add(expressionNode);
                                    break;
                                // InlineFunction builds its value through
                                // SetInlineFunctionFieldPartValue with an empty prefix. The rule
                                // code below passes Left or Right in that position instead.
                                case "InlineFunction":
                                    Destination functionNode = new Destination();
                                    functionNode.Value = SetInlineFunctionFieldPartValue(destinationNode, newProcess, newActivity, "");
                                    dSet.Destinations.Add(functionNode);
                                    break;

                                default:
                                    break;

                            }
                        }
                    }
                    else
                    {
                        Destination safeUsersNode = new Destination();
                        // Runtime queries match the first block's, with DestinationSet added to
                        // each path because these elements sit inside the set.
                        XmlFieldPart userPart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/DestinationSet/Destination[(not(@type) or @type='user') and not(Value)]", "");
                        userPart.IsList = true;
                        K2Field valueField = new K2Field(new K2FieldPart[] { userPart });
                        valueField.IsList = true;
                        safeUsersNode.Value = valueField;
                        safeUsersNode.Type = DestinationTypes.User;
                        dSet.Destinations.Add(safeUsersNode);

                        Destination safeUserValueNode = new Destination();
                        XmlFieldPart userValuePart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/DestinationSet/Destination[(not(@type) or @type='user') and (Value)]/Value", "");
                        userValuePart.IsList = true;
                        K2Field valueUserField = new K2Field(new K2FieldPart[] { userValuePart });
                        valueUserField.IsList = true;
                        safeUserValueNode.Value = valueUserField;
                        safeUserValueNode.Type = DestinationTypes.User;
                        dSet.Destinations.Add(safeUserValueNode);

                        Destination safeSmartObjectGroupNode = new Destination();
                        // The namespace-independent second path includes the DestinationSet step
                        // as well.
                        XmlFieldPart smartObjectGroupPart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/DestinationSet/Destination[(@type='group') and ((not(@resolver)) or @resolver='K2') and not(Value)]", "/*[local-name()='Destinations']/*[local-name()='DestinationSet']/*[local-name()='Destination'][(@type='group') and ((not(@resolver)) or @resolver='K2') and not(Value)]");
                        smartObjectGroupPart.IsList = true;
                        K2Field valueSmartObjectGroupField = new K2Field(new K2FieldPart[] { smartObjectGroupPart });
                        valueSmartObjectGroupField.IsList = true;
                        safeSmartObjectGroupNode.Value = valueSmartObjectGroupField;
                        safeSmartObjectGroupNode.Type = DestinationTypes.Group;
                        dSet.Destinations.Add(safeSmartObjectGroupNode);

                        Destination safeSmartObjectGroupWithUsersNode = new Destination();
                        XmlFieldPart smartObjectGroupWithUsersPart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/DestinationSet/Destination[(@type='group') and ((not(@resolver)) or @resolver='K2') and (Value)]/Value", "");
                        smartObjectGroupWithUsersPart.IsList = true;
                        K2Field valueSmartObjectGroupWithUsersField = new K2Field(new K2FieldPart[] { smartObjectGroupWithUsersPart });
                        valueSmartObjectGroupWithUsersField.IsList = true;
                        safeSmartObjectGroupWithUsersNode.Value = valueSmartObjectGroupWithUsersField;
                        safeSmartObjectGroupWithUsersNode.Type = DestinationTypes.Group;
                        dSet.Destinations.Add(safeSmartObjectGroupWithUsersNode);

                        Destination safeRolesNode = new Destination();
                        XmlFieldPart rolePart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/DestinationSet/Destination[(@type='role') and not(Value)]", "");
                        rolePart.IsList = true;
                        K2Field valueRoleField = new K2Field(new K2FieldPart[] { rolePart });
                        valueRoleField.IsList = true;
                        safeRolesNode.Value = valueRoleField;
                        safeRolesNode.Type = DestinationTypes.Role;
                        dSet.Destinations.Add(safeRolesNode);

                        Destination safeRoleValueNode = new Destination();
                        XmlFieldPart rolevaluePart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/DestinationSet/Destination[(@type='role') and (Value)]/Value", "");
                        rolevaluePart.IsList = true;
                        K2Field valueRoleValueField = new K2Field(new K2FieldPart[] { rolevaluePart });
                        valueRoleValueField.IsList = true;
                        safeRoleValueNode.Value = valueRoleValueField;
                        safeRoleValueNode.Type = DestinationTypes.Role;
                        dSet.Destinations.Add(safeRoleValueNode);

                        // Finding one such element anywhere in the set adds one context
                        // destination, however many elements match.
                        if (activity.SelectSingleNode("Destinations/DestinationSet/Destination[(@type='ORIGINATOR')]") != null)
                        {
                            Destination safeOriginatorNode = new Destination();
                            WorkflowContextFieldPart originatorPart = new WorkflowContextFieldPart(WorkflowContextProperty.Originator);
                            safeOriginatorNode.Value = new K2Field(originatorPart);
                            dSet.Destinations.Add(safeOriginatorNode);
                        }

                        if (activity.SelectSingleNode("Destinations/DestinationSet/Destination[(@type='ORIGINATORMANAGER')]") != null)
                        {
                            Destination safemanagerNode = new Destination();
                            WorkflowContextFieldPart originatormanagerPart = new WorkflowContextFieldPart(WorkflowContextProperty.OriginatorManager);
                            safemanagerNode.Value = new K2Field(originatormanagerPart);
                            dSet.Destinations.Add(safemanagerNode);
                        }

                        #region Data Destinations

                        // In the runtime branch, data, Expression and InlineFunction destinations
                        // are still resolved now, each in its own loop instead of a switch.
                        foreach (XmlNode destinationNode in activity.SelectNodes("Destinations/DestinationSet/Destination[(@type='data')]"))
                        {
                            Destination dataNode = new Destination();
                            dataNode.Value = new K2Field(_dynamicEvents.GetResolverValue(destinationNode.Attributes["data"].Value, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                            dataNode.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), destinationNode.Attributes["destinationType"] != null ? destinationNode.Attributes["destinationType"].Value : "user", true);
                            dSet.Destinations.Add(dataNode);
                        }

                        // Each Expression element resolves its UserData XML into the new
                        // destination's Value, as in the design-time switch.
                        foreach (XmlNode destinationNode in activity.SelectNodes("Destinations/DestinationSet/Destination[(@type='Expression')]"))
                        {
                            Destination expressionNode = new Destination();
                            _dynamicEvents.GetResolverValueForExpression(destinationNode.SelectSingleNode("ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, expressionNode.Value, false, _CurrentEnvironment, false);
                            dSet.Destinations.Add(expressionNode);
                        }

                        // Each InlineFunction element is resolved with an empty prefix, as in the
                        // design-time switch.
                        foreach (XmlNode destinationNode in activity.SelectNodes("Destinations/DestinationSet/Destination[(@type='InlineFunction')]"))
                        {
                            Destination functionNode = new Destination();
                            functionNode.Value = SetInlineFunctionFieldPartValue(destinationNode, newProcess, newActivity, "");
                            dSet.Destinations.Add(functionNode);
                        }
                        #endregion
                    }

                    // Same SharePoint group expansion as the first block, with every group query
                    // scoped to DestinationSet.
                    if (procDefWFI != null)
                    {
                        bool addValidResult = false;
                        Destination safeResultNode = new Destination();
                        K2Field safegroupField = new K2Field();
                        safegroupField.IsList = true;
                        safegroupField.ListType = ListType.MultiValue;
                        SmartObjectFieldPart safegroupPart = new SmartObjectFieldPart();
                        safegroupPart.Name = new K2Field(new ValueTypePart("SharePoint_Groups"));
                        safegroupPart.Server = SmartObjectServer.Clone<K2Field>();
                        safegroupPart.MethodDisplayName = new K2Field(new ValueTypePart("Get Users In Groups with K2 Labels"));
                        safegroupPart.MethodType = new K2Field(new ValueTypePart("list"));
                        safegroupPart.DisplayName = new K2Field(new ValueTypePart("SharePoint Groups"));
                        safegroupPart.IsListMethod = true;
                        safegroupPart.SmartObjectGuid = new Guid("BEC8254E-2EF9-4AFC-95EF-977EC3964419");
                        safegroupPart.MethodName = new K2Field(new ValueTypePart("GetUsersInGroupsWithLabels"));
                        // In the runtime branch the lookup is added even if no SO group exists,
                        // because the names are known only when the process runs.
                        if (activity.SelectSingleNode("Destinations").Attributes["frontend"].Value.ToLower() == "true")
                        {
                            XmlFieldPart userPart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/DestinationSet/Destination[(@type='group') and (@resolver='SO') and not(Value)]", "");
                            userPart.IsList = true;
                            safegroupField.Parts.Add(userPart);

                            XmlFieldPart valuePart = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/DestinationSet/Destination[(@type='group') and (@resolver='SO') and (Value)]/Value", "");
                            valuePart.IsList = true;
                            safegroupField.Parts.Add(valuePart);

                            addValidResult = true;
                            DecoratorPart customGroupNamePart = new DecoratorPart(safegroupField);
                            customGroupNamePart.DecoratorPartOption = DecoratorPartOptions.NoEncoding;
                            customGroupNamePart.AdditionalData = "rootname=Groups;elementname=Group;childelementnames=Name;childasattribute=true;multiplerows=true";
                            customGroupNamePart.IsList = false;

                            Input safeInput = new Input("GroupName", new K2Field(customGroupNamePart));
                            safeInput.Type = "Text";
                            safeInput.IsRequired = true;

                            safegroupPart.Properties.Inputs["GroupName"] = safeInput;
                        }
                        else
                        {
                            // Design-time branch: the Groups XML is built now from the set's SO
                            // groups. The lookup is added only if at least one group was written.
                            XElement groups = new XElement("Groups");
                            foreach (XmlNode userNode in activity.SelectNodes("Destinations/DestinationSet/Destination[(@type='group') and (@resolver='SO') and not(Value)]"))
                            {
                                XElement group = new XElement("Group", new XAttribute("Name", userNode.InnerText));
                                groups.Add(group);
                                addValidResult = true;
                            }

                            foreach (XmlNode userNode in activity.SelectNodes("Destinations/DestinationSet/Destination[(@type='group') and (@resolver='SO') and (Value)]/Value"))
                            {
                                XElement group = new XElement("Group", new XAttribute("Name", userNode.InnerText));
                                groups.Add(group);
                                addValidResult = true;
                            }
                            Input safeInput = new Input("GroupName", new K2Field(new ValueTypePart(groups.ToString())));
                            safeInput.Type = "Text";
                            safeInput.IsRequired = true;

                            safegroupPart.Properties.Inputs["GroupName"] = safeInput;
                        }

                        Input spUrlInput = null;
                        // Site URL source chosen by whether the process defines
                        // WFIListItemProcessField, as above.
                        if (newProcess.XmlFields.Contains("WFIListItemProcessField"))
                            spUrlInput = new Input("SharePointSiteURL", new K2Field(new XmlFieldPart("Process", "WFIListItemProcessField", "Items/Item/SiteURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='SiteURL']")));
                        else
                            spUrlInput = new Input("SharePointSiteURL", new K2Field(new XmlFieldPart("Process", "WFIProcessField", "Items/Item/SiteURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='SiteURL']")));
                        spUrlInput.Type = "Text";
                        spUrlInput.IsRequired = true;

                        safegroupPart.Properties.Inputs["SharePointSiteURL"] = spUrlInput;

                        Return safeReturn = new Return("FQDN");
                        safeReturn.Type = "Text";

                        safegroupPart.Properties.Returns["FQDN"] = safeReturn;
                        safegroupPart.Properties.Returns["FQDN"].IsSelected = true;

                        Property safeProp = new Property();
                        safeProp.Name = "Email";
                        safeProp.DisplayName = "Email";
                        safeProp.Type = "Text";

                        safegroupPart.Properties.Properties.Add("Email", safeProp);

                        Property safeProp2 = new Property();
                        safeProp2.Name = "FQDN";
                        safeProp2.DisplayName = "FQDN";
                        safeProp2.Type = "Text";

                        safegroupPart.Properties.Properties.Add("FQDN", safeProp2);

                        Property safeProp3 = new Property();
                        safeProp3.Name = "Name";
                        safeProp3.DisplayName = "Name";
                        safeProp3.Type = "Text";

                        safegroupPart.Properties.Properties.Add("Name", safeProp3);

                        K2Field safeGroupField = new K2Field(new K2FieldPart[] { safegroupPart });
                        safeGroupField.IsList = true;
                        safeResultNode.Value = safeGroupField;
                        safeResultNode.Type = DestinationTypes.User;
                        if (addValidResult)
                            dSet.Destinations.Add(safeResultNode);
                    }

                    #region SmartObject Destinations

                    // SmartObject destinations inside the set are built as in the first block,
                    // except that the destination type is read from destinationType.
                    foreach (XmlNode destinationNode in activity.SelectNodes("Destinations/DestinationSet/Destination[(@type='SmartObject')]"))
                    {
                        Destination safeGroupNode = new Destination();

                        string serverName = "";
                        string SOName = "";
                        string SOMethod = "";
                        string MethodDisplayName = "";
                        Guid SOGuid;

                        //Get InitData out
                        XmlNode initData = destinationNode.SelectSingleNode("ContextTemplatePlugin/InitData");

                        // Without InitData the destination is skipped.
                        if (initData != null)
                        {
                            string[] initParam = initData.InnerText.Split('|');
                            SOGuid = new Guid(initParam[0]);
                            serverName = initParam[1];
                            SOName = initParam[2];
                            SOMethod = initParam[3];
                            MethodDisplayName = initParam[4];

                            SmartObjectFieldPart soPart = new SmartObjectFieldPart();
                            soPart.Name = new K2Field(new ValueTypePart(serverName));
                            soPart.Server = SmartObjectServer.Clone<K2Field>();
                            soPart.DisplayName = new K2Field(new ValueTypePart(SOName));
                            soPart.SmartObjectGuid = SOGuid;
                            soPart.MethodDisplayName = new K2Field(new ValueTypePart(MethodDisplayName));
                            soPart.MethodName = new K2Field(new ValueTypePart(SOMethod));
                            soPart.ListType = ListType.None;
                            soPart.IsListMethod = true;
                            // Exactly eight tokens with an eighth other than "list" makes a
                            // single-item method; any other count keeps the list form.
                            if (initParam.Length == 8 && initParam[7].ToLower() != "list")
                            {
                                soPart.IsListMethod = false;
                            }

                            string returnOption = "None";
                            // In this block the return option is read from TemplatePluginData, as
                            // the index is.
                            if (soPart.IsListMethod && destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return") != null)
                                returnOption = destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return").InnerText;
                            
                            // Parsing ignores case; an unknown option name throws
                            // ArgumentException.
                            soPart.SingleItemOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption), returnOption, true);
                            if (soPart.SingleItemOption != SingleItemOption.None)
                            {
                                soPart.IsListOptionsSet = true;
                                soPart.IsList = false;
                            }

                            if (soPart.SingleItemOption == SingleItemOption.FirstOrLast)
                            {
                                K2Field indexField = new K2Field();
                                // The index expression is read from TemplatePluginData, as the
                                // return option is.
                                _dynamicEvents.GetResolverValueForExpression(destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Index").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, indexField, false, _CurrentEnvironment, false);
                                soPart.SingleItemIndex = indexField;
                            }

                            if (soPart.IsListMethod && destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order") != null)
                            {
                                soPart.OrderBy = (SourceCode.SmartObjects.Client.OrderByDirection)Enum.Parse(typeof(SourceCode.SmartObjects.Client.OrderByDirection), destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order").InnerText, true);
                                soPart.OrderByPropertyName = destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/OrderProp/Field/Name").InnerText;
                            }

                            // Filter rows, operators and groupings follow the first block's rules.
                            // A non-empty LogicOperator precedes its row's comparison in Items.
                            MethodFilter algFilter = null;
                            XmlNodeList fRows = destinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Filters/SOFilter");
                            if (fRows.Count > 0)
                            {
                                algFilter = new MethodFilter();
                            }
                            foreach (XmlNode fNode in fRows)
                            {
                                if (fNode.SelectSingleNode("LogicOperator").InnerText != "")
                                {
                                    FilterOperatorItem opItem = new FilterOperatorItem((FilterOperator)Enum.Parse(typeof(FilterOperator), fNode.SelectSingleNode("LogicOperator").InnerText));
                                    algFilter.Items.Add(opItem);
                                }

                                FilterValue fItem = new FilterValue();
                                SmartObjectPropertyFieldPart fpart = new SmartObjectPropertyFieldPart();
                                fpart.Name = fNode.SelectSingleNode("Left/Field/Name").InnerText;
                                fpart.ParentPart = soPart;
                                fpart.ValueType = Type.GetType(fNode.SelectSingleNode("Left/Field/Type").InnerText);
                                fItem.Left = new K2Field(fpart);
                                fItem.Operation = (FilterOperation)Enum.Parse(typeof(FilterOperation), fNode.SelectSingleNode("Operator").InnerText);
                                if (fNode.SelectSingleNode("Right/ExpressionField") != null)
                                {
                                    K2Field rightField = new K2Field();
                                    _dynamicEvents.GetResolverValueForExpression(fNode.SelectSingleNode("Right").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, rightField, false, _CurrentEnvironment, false);
                                    fItem.Right = rightField;
                                }
                                else
                                {
                                    fItem.Right = new K2Field(new ValueTypePart(fNode.SelectSingleNode("Right/Value").InnerText));
                                }

                                algFilter.Items.Add(fItem);
                            }

                            //get filter grouping here
                            XmlNodeList grows = destinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Groupings/Grouping");
                            // Filter attached only when at least one row built it.
                            if (algFilter != null)
                            {
                                soPart.Filter = algFilter;
                            }
                            if (grows.Count > 0)
                            {
                                soPart.Filter.Groups = new GroupData();
                            }
                            // Each Grouping keeps its parsed start and stop indexes without range
                            // checks.
                            foreach (XmlNode gNode in grows)
                            {
                                GroupData group = new GroupData();
                                group.Start = int.Parse(gNode.Attributes["startIndex"].Value);
                                group.End = int.Parse(gNode.Attributes["stopIndex"].Value);
                                soPart.Filter.Groups.Groups.Add(group);
                            }

                            // Only inputs whose parsed XML root has a Text or ExpressionField
                            // child are set, keyed by Name.
                            foreach (XmlNode childNode in destinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Inputs/Input"))
                            {
                                XElement inputXml = XElement.Parse(childNode.SelectSingleNode("Value").InnerText);
                                if (inputXml.Element("Text") != null || inputXml.Element("ExpressionField") != null)
                                {
                                    K2Field inputfield = new K2Field();
                                    inputfield = _dynamicEvents.GetValue(childNode.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);

                                    Input input = new Input(childNode.SelectSingleNode("Name").InnerText, inputfield);
                                    input.Type = childNode.SelectSingleNode("Type").InnerText;
                                    soPart.Properties.Inputs[childNode.SelectSingleNode("Name").InnerText] = input;                                    
                                }
                            }

                            // The third '~'-separated token of the data attribute names the
                            // selected return property.
                            string[] returnP = destinationNode.Attributes["data"].Value.Split('~');
                            Return returnProp = new Return(returnP[2]);
                            returnProp.Type = "Text";

                            soPart.Properties.Returns[returnP[2]] = returnProp;
                            soPart.Properties.Returns[returnP[2]].IsSelected = true;

                            Property prop = new Property();
                            prop.Name = returnP[2];
                            prop.DisplayName = returnP[2];
                            prop.Type = "Text";

                            soPart.Properties.Properties.Add(returnP[2], prop);

                            K2Field safeSOField = new K2Field(new K2FieldPart[] { soPart });
                            safeSOField.IsList = true;
                            safeGroupNode.Value = safeSOField;
                            // destinationType defaults to user and is parsed ignoring case. So a
                            // SmartObject that returns group names can be typed Group here, unlike
                            // in the first block.
                            safeGroupNode.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), destinationNode.Attributes["destinationType"] != null ? destinationNode.Attributes["destinationType"].Value : "user", true);
                            dSet.Destinations.Add(safeGroupNode);
                        }
                    }

                    #endregion

                    rule.DestinationSets.Add(dSet); //sets single set
                    // Slots, ResolveQueuesToUsers and SingleInstance are set the same way in every
                    // block.
                    rule.Slots = new K2Field(new ValueTypePart(slots));
                    rule.SingleInstance = false;
                    newActivity.DestinationRule = rule;
                }
                else if (setCount > 1)
                {
                    /*There are multiple sets, run this*/
                    SimpleDestinationRule rule = new SimpleDestinationRule();
                    // Multi-set mode replaces any rule from the first block with one named set per
                    // DestinationSet, each guarded by its own condition.
                    rule.ResolveQueuesToUsers = true;
                    // Sets are added in document order. Each one is built completely before it is
                    // added.
                    foreach (XmlNode setNode in activity.SelectNodes("Destinations/DestinationSet"))
                    {
                        // Each set is named from its required Name child; duplicate names are not
                        // checked.
                        DestinationSet dSet = new DestinationSet(setNode.SelectSingleNode("Name").InnerText);
                        // rNode is the set's own rule object, filled in place with the expressions
                        // built below.
                        SimpleRule rNode = dSet.Rule;

                        //build up rules
                        foreach(XmlNode ruleNode in setNode.SelectNodes("Rule"))
                        {
                            // A non-empty BoolOp joins this comparison to the previous one. Rules
                            // R1 (empty) and R2 (And) give expressions R1, And, R2. Parsing is
                            // case-sensitive, and the BoolOp element must be present.
                            if (ruleNode.SelectSingleNode("BoolOp").InnerText != "")
                            {                                
                                LogicalOperator lOp = (LogicalOperator)System.Enum.Parse(typeof(LogicalOperator), ruleNode.SelectSingleNode("BoolOp").InnerText);
                                rNode.Expressions.Add(new ExpressionLevelPair(lOp));
                            }

                            ComparisonExpression c = new ComparisonExpression();

                            K2Field leftField = null;
                            // LeftField is '~'-separated text whose second token picks the
                            // resolver; x~SmartObjects~y sends the split tokens to
                            // SetSmartObjectFieldPartValue. Text without a '~' throws
                            // IndexOutOfRangeException.
                            string[] leftFieldType = ruleNode.SelectSingleNode("LeftField").InnerText.Split('~');
                            switch (leftFieldType[1])
                            {
                                case "SmartObjects":
                                    leftField = SetSmartObjectFieldPartValue(leftFieldType, ruleNode, newProcess, newActivity, "Left");
                                    break; 
                                case "InlineFunctions":
                                    leftField = SetInlineFunctionFieldPartValue(ruleNode, newProcess, newActivity, "Left");
                                    break;
                                // ExpressionBuilder resolves LeftFieldPluginData UserData XML into
                                // a new field.
                                case "ExpressionBuilder":
                                    leftField = new K2Field();
                                    _dynamicEvents.GetResolverValueForExpression(ruleNode.SelectSingleNode("LeftFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, leftField, false, _CurrentEnvironment, false);
                                    break;
                                // Any other second token resolves the whole LeftField text through
                                // _dynamicEvents.
                                default:
                                    leftField = new K2Field(_dynamicEvents.GetResolverValue(ruleNode.SelectSingleNode("LeftField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                    break;
                            }
                            
                            K2Field rightField = null;
                            // A RightField of type "drop" is a picked field, resolved like the
                            // left side with Right prefixes. Any other type is literal text, so 5
                            // becomes the constant "5". The type attribute is required.
                            if (ruleNode.SelectSingleNode("RightField").Attributes["type"].Value == "drop")
                            {
                                string[] rightFieldType = ruleNode.SelectSingleNode("RightField").InnerText.Split('~');
                                switch (rightFieldType[1])
                                {
                                    case "SmartObjects":
                                        rightField = SetSmartObjectFieldPartValue(rightFieldType, ruleNode, newProcess, newActivity, "Right");
                                        break;
                                    case "InlineFunctions":
                                        rightField = SetInlineFunctionFieldPartValue(ruleNode, newProcess, newActivity, "Right");
                                        break;
                                    // ExpressionBuilder on the right reads RightFieldPluginData
                                    // rather than LeftFieldPluginData.
                                    case "ExpressionBuilder":
                                        rightField = new K2Field();
                                        _dynamicEvents.GetResolverValueForExpression(ruleNode.SelectSingleNode("RightFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, rightField, false, _CurrentEnvironment, false);
                                        break;
                                    default:
                                        rightField = new K2Field(_dynamicEvents.GetResolverValue(ruleNode.SelectSingleNode("RightField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                        break;
                                }
                            }
                            else
                            {
                                rightField = new K2Field(new ValueTypePart(ruleNode.SelectSingleNode("RightField").InnerText));
                            }


                            // GetFieldType gets both fields by reference plus the raw LeftField
                            // text, so it may replace either field. It runs before the fields are
                            // wrapped in ValueExpressions.
                            GetFieldType(ref rightField, ref leftField, ruleNode.SelectSingleNode("LeftField").InnerText);
                            c.Left = new ValueExpression(leftField);
                            // FieldOperator is parsed case-sensitively into ComparisonOperator.
                            ComparisonOperator op = (ComparisonOperator)System.Enum.Parse(typeof(ComparisonOperator), ruleNode.SelectSingleNode("FieldOperator").InnerText);
                            c.Operator = op;
                            c.Right = new ValueExpression(rightField);
                            // Each comparison is appended after any operator pair, keeping
                            // expressions in document order.
                            rNode.Expressions.Add(new ExpressionLevelPair(c));
                        }

                        // Destinations are read from this set node only, so each set keeps its own
                        // recipients.
                        foreach (XmlNode destinationNode in setNode.SelectNodes("Destination"))
                        {
                            XmlNode valueNode = destinationNode.SelectSingleNode("Value");
                            if (valueNode == null)
                            {
                                valueNode = destinationNode.CloneNode(true);
                            }
                            string type = destinationNode.Attributes["type"].Value;
                            switch (type)
                            {
                                // In this mode user, group and role values are added as a part and
                                // the field is marked IsList, unlike the single-set forms, which
                                // set only a literal value.
                                case "user":
                                    Destination userNode = new Destination();
                                    K2Field k2UserField = new K2Field();
                                    ValueTypePart valueUserTypePart = new ValueTypePart();
                                    valueUserTypePart.Value = valueNode.InnerText;
                                    k2UserField.Parts.Add(valueUserTypePart);
                                    k2UserField.IsList = true; 
                                    userNode.Value = k2UserField;
                                    userNode.Type = DestinationTypes.User;
                                    dSet.Destinations.Add(userNode);
                                    break;
                                case "group":
                                    Destination groupNode = new Destination();
                                    K2Field k2GroupField = new K2Field();
                                    ValueTypePart valueGroupTypePart = new ValueTypePart();
                                    valueGroupTypePart.Value = valueNode.InnerText;
                                    k2GroupField.Parts.Add(valueGroupTypePart);
                                    k2GroupField.IsList = true; 
                                    groupNode.Value = k2GroupField;
                                    groupNode.Type = DestinationTypes.Group;
                                    dSet.Destinations.Add(groupNode);
                                    break;
                                case "role":
                                    Destination roleNode = new Destination();
                                    K2Field k2RoleField = new K2Field();
                                    ValueTypePart valueRoleTypePart = new ValueTypePart();
                                    valueRoleTypePart.Value = valueNode.InnerText;
                                    k2RoleField.Parts.Add(valueRoleTypePart);
                                    k2RoleField.IsList = true; 
                                    roleNode.Value = k2RoleField;
                                    roleNode.Type = DestinationTypes.Role;
                                    dSet.Destinations.Add(roleNode);
                                    break;
                                case "ORIGINATOR":
                                    Destination originatorNode = new Destination();
                                    WorkflowContextFieldPart originatorPart = new WorkflowContextFieldPart(WorkflowContextProperty.Originator);
                                    originatorNode.Value = new K2Field(originatorPart);
                                    dSet.Destinations.Add(originatorNode);
                                    break;
                                case "ORIGINATORMANAGER":
                                    Destination originatormanagerNode = new Destination();
                                    WorkflowContextFieldPart originatormanagerPart = new WorkflowContextFieldPart(WorkflowContextProperty.OriginatorManager);
                                    originatormanagerNode.Value = new K2Field(originatormanagerPart);
                                    dSet.Destinations.Add(originatormanagerNode);
                                    break;
                                // data resolves its attribute and defaults its type to user, as in
                                // the other blocks.
                                case "data":
                                    Destination dataNode = new Destination();
                                    dataNode.Value = new K2Field(_dynamicEvents.GetResolverValue(destinationNode.Attributes["data"].Value, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                    dataNode.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), destinationNode.Attributes["destinationType"] != null ? destinationNode.Attributes["destinationType"].Value : "user", true);
                                    dSet.Destinations.Add(dataNode);
                                    break;
                                // Expression fills the new destination's Value from the plugin
                                // UserData XML.
                                case "Expression":
                                    Destination expressionNode = new Destination();
                                    _dynamicEvents.GetResolverValueForExpression(destinationNode.SelectSingleNode("ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, expressionNode.Value, false, _CurrentEnvironment, false);
                                    dSet.Destinations.Add(expressionNode);
                                    break;
                                // InlineFunction is resolved with an empty prefix.
                                case "InlineFunction":
                                    Destination inlineFunctionNode = new Destination();
                                    inlineFunctionNode.Value = SetInlineFunctionFieldPartValue(destinationNode, newProcess, newActivity, "");
                                    dSet.Destinations.Add(inlineFunctionNode);
                                    break;

                                default:
                                    break;
                            }
                        }
                   

                        #region SmartObject Destinations

                        // In multi-set mode the group lookup is added when the set has at least
                        // one SO group, with or without a Value child.
                        if (procDefWFI != null && setNode.SelectSingleNode("Destination[(@type='group') and (@resolver='SO')]") != null)
                        {
                            // Multi-set mode always sends design-time XML to the lookup; there is
                            // no runtime WorkflowMetadata form here, whatever frontend says.
                            Destination safeResultNode = new Destination();
                            SmartObjectFieldPart safegroupPart = new SmartObjectFieldPart();
                            safegroupPart.Name = new K2Field(new ValueTypePart("SharePoint_Groups"));
                            safegroupPart.Server = SmartObjectServer.Clone<K2Field>();
                            safegroupPart.MethodDisplayName = new K2Field(new ValueTypePart("Get Users In Groups with K2 Labels"));
                            safegroupPart.MethodType = new K2Field(new ValueTypePart("list"));
                            safegroupPart.DisplayName = new K2Field(new ValueTypePart("SharePoint Groups"));
                            safegroupPart.IsListMethod = true;
                            safegroupPart.SmartObjectGuid = new Guid("BEC8254E-2EF9-4AFC-95EF-977EC3964419");
                            safegroupPart.MethodName = new K2Field(new ValueTypePart("GetUsersInGroupsWithLabels"));
                            XElement groups = new XElement("Groups");
                            // Group names come from this set only. Elements with a Value child
                            // contribute that child's text.
                            foreach (XmlNode userNode in setNode.SelectNodes("Destination[(@type='group') and (@resolver='SO') and not(Value)]"))
                            {
                                XElement group = new XElement("Group", new XAttribute("Name", userNode.InnerText));
                                groups.Add(group);                                
                            }

                            foreach (XmlNode userNode in setNode.SelectNodes("Destination[(@type='group') and (@resolver='SO') and (Value)]/Value"))
                            {
                                XElement group = new XElement("Group", new XAttribute("Name", userNode.InnerText));
                                groups.Add(group);                                
                            }

                            // GroupName holds the Groups XML built above as fixed text.
                            Input safeInput = new Input("GroupName", new K2Field(new ValueTypePart(groups.ToString())));
                            safeInput.Type = "Text";
                            safeInput.IsRequired = true;

                            safegroupPart.Properties.Inputs["GroupName"] = safeInput;

                            Input spUrlInput = null;
                            // Site URL source chosen by whether WFIListItemProcessField exists, as
                            // in the other blocks.
                            if (newProcess.XmlFields.Contains("WFIListItemProcessField"))
                                spUrlInput = new Input("SharePointSiteURL", new K2Field(new XmlFieldPart("Process", "WFIListItemProcessField", "Items/Item/SiteURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='SiteURL']")));
                            else
                                spUrlInput = new Input("SharePointSiteURL", new K2Field(new XmlFieldPart("Process", "WFIProcessField", "Items/Item/SiteURL", "/*[local-name()='Items']/*[local-name()='Item']/*[local-name()='SiteURL']")));
                            spUrlInput.Type = "Text";
                            spUrlInput.IsRequired = true;

                            safegroupPart.Properties.Inputs["SharePointSiteURL"] = spUrlInput;

                            // FQDN is the selected return, with Email, FQDN and Name declared as
                            // Text properties below.
                            Return safeReturn = new Return("FQDN");
                            safeReturn.Type = "Text";

                            safegroupPart.Properties.Returns["FQDN"] = safeReturn;
                            safegroupPart.Properties.Returns["FQDN"].IsSelected = true;

                            Property safeProp = new Property();
                            safeProp.Name = "Email";
                            safeProp.DisplayName = "Email";
                            safeProp.Type = "Text";

                            safegroupPart.Properties.Properties.Add("Email", safeProp);

                            Property safeProp2 = new Property();
                            safeProp2.Name = "FQDN";
                            safeProp2.DisplayName = "FQDN";
                            safeProp2.Type = "Text";

                            safegroupPart.Properties.Properties.Add("FQDN", safeProp2);

                            Property safeProp3 = new Property();
                            safeProp3.Name = "Name";
                            safeProp3.DisplayName = "Name";
                            safeProp3.Type = "Text";

                            safegroupPart.Properties.Properties.Add("Name", safeProp3);

                            K2Field safeGroupField = new K2Field(new K2FieldPart[] { safegroupPart });
                            safeGroupField.IsList = true;
                            safeResultNode.Value = safeGroupField;
                            safeResultNode.Type = DestinationTypes.User;
                            // Added without an addValidResult check, since the enclosing condition
                            // already guarantees at least one SO group in this set.
                            dSet.Destinations.Add(safeResultNode);
                        }

                        // SmartObject destinations of this set are built as in the single-set
                        // block, with the type taken from destinationType.
                        foreach (XmlNode destinationNode in setNode.SelectNodes("Destination[(@type='SmartObject')]"))
                        {
                            Destination safeGroupNode = new Destination();

                            string serverName = "";
                            string SOName = "";
                            string SOMethod = "";
                            string MethodDisplayName = "";
                            Guid SOGuid;

                            //Get InitData out
                            XmlNode initData = destinationNode.SelectSingleNode("ContextTemplatePlugin/InitData");

                            // A destination without InitData adds nothing to this set.
                            if (initData != null)
                            {
                                string[] initParam = initData.InnerText.Split('|');
                                // A first token that is not a GUID throws FormatException, and
                                // fewer than five tokens throws IndexOutOfRangeException.
                                SOGuid = new Guid(initParam[0]);
                                
                                serverName = initParam[1];
                                SOName = initParam[2];
                                SOMethod = initParam[3];
                                MethodDisplayName = initParam[4];

                                SmartObjectFieldPart soPart = new SmartObjectFieldPart();
                                soPart.Name = new K2Field(new ValueTypePart(serverName));
                                soPart.Server = SmartObjectServer.Clone<K2Field>();
                                soPart.DisplayName = new K2Field(new ValueTypePart(SOName));
                                soPart.SmartObjectGuid = SOGuid;
                                soPart.MethodDisplayName = new K2Field(new ValueTypePart(MethodDisplayName));
                                soPart.MethodName = new K2Field(new ValueTypePart(SOMethod));
                                soPart.ListType = ListType.None;
                                soPart.IsListMethod = true;
                                // Exactly eight tokens with an eighth other than "list" switches
                                // to a single-item method.
                                if (initParam.Length == 8 && initParam[7].ToLower() != "list")
                                {
                                    soPart.IsListMethod = false;
                                }

                                string returnOption = "None";
                                if (soPart.IsListMethod && destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return") != null)
                                    returnOption = destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return").InnerText;

                                // Any option other than None switches the part to single-item
                                // output.
                                soPart.SingleItemOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption), returnOption, true);
                                if (soPart.SingleItemOption != SingleItemOption.None)
                                {
                                    soPart.IsListOptionsSet = true;
                                    soPart.IsList = false;
                                }

                                // FirstOrLast needs an Index node under TemplatePluginData
                                // settings.
                                if (soPart.SingleItemOption == SingleItemOption.FirstOrLast)
                                {
                                    K2Field indexField = new K2Field();
                                    _dynamicEvents.GetResolverValueForExpression(destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Index").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, indexField, false, _CurrentEnvironment, false);
                                    soPart.SingleItemIndex = indexField;
                                }

                                // Order and OrderProp are read only for list methods.
                                if (soPart.IsListMethod && destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order") != null)
                                {
                                    soPart.OrderBy = (SourceCode.SmartObjects.Client.OrderByDirection)Enum.Parse(typeof(SourceCode.SmartObjects.Client.OrderByDirection), destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order").InnerText, true);
                                    soPart.OrderByPropertyName = destinationNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/OrderProp/Field/Name").InnerText;
                                }

                                // A MethodFilter exists only when at least one SOFilter row is
                                // present.
                                MethodFilter algFilter = null;
                                XmlNodeList fRows = destinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Filters/SOFilter");
                                if (fRows.Count > 0)
                                {
                                    algFilter = new MethodFilter();
                                }
                                foreach (XmlNode fNode in fRows)
                                {
                                    // A non-empty LogicOperator places its operator item before
                                    // the row's comparison.
                                    if (fNode.SelectSingleNode("LogicOperator").InnerText != "")
                                    {
                                        FilterOperatorItem opItem = new FilterOperatorItem((FilterOperator)Enum.Parse(typeof(FilterOperator), fNode.SelectSingleNode("LogicOperator").InnerText));
                                        algFilter.Items.Add(opItem);
                                    }

                                    FilterValue fItem = new FilterValue();
                                    SmartObjectPropertyFieldPart fpart = new SmartObjectPropertyFieldPart();
                                    fpart.Name = fNode.SelectSingleNode("Left/Field/Name").InnerText;
                                    fpart.ParentPart = soPart;
                                    // An unresolvable type name leaves ValueType null.
                                    fpart.ValueType = Type.GetType(fNode.SelectSingleNode("Left/Field/Type").InnerText);
                                    fItem.Left = new K2Field(fpart);
                                    fItem.Operation = (FilterOperation)Enum.Parse(typeof(FilterOperation), fNode.SelectSingleNode("Operator").InnerText);
                                    // In this branch the expression is resolved from the Right
                                    // node's inner XML into a new field.
                                    if (fNode.SelectSingleNode("Right/ExpressionField") != null)
                                    {
                                        K2Field rightField = new K2Field();
                                        _dynamicEvents.GetResolverValueForExpression(fNode.SelectSingleNode("Right").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, rightField, false, _CurrentEnvironment, false);
                                        fItem.Right = rightField;
                                    }
                                    else
                                    {
                                        fItem.Right = new K2Field(new ValueTypePart(fNode.SelectSingleNode("Right/Value").InnerText));
                                    }

                                    algFilter.Items.Add(fItem);
                                }

                                //get filter grouping here
                                XmlNodeList grows = destinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Groupings/Grouping");
                                // The filter is attached only if rows created one.
                                if (algFilter != null)
                                {
                                    soPart.Filter = algFilter;
                                }
                                if (grows.Count > 0)
                                {
                                    soPart.Filter.Groups = new GroupData();
                                }
                                // Grouping indexes are stored as parsed.
                                foreach (XmlNode gNode in grows)
                                {
                                    GroupData group = new GroupData();
                                    group.Start = int.Parse(gNode.Attributes["startIndex"].Value);
                                    group.End = int.Parse(gNode.Attributes["stopIndex"].Value);
                                    soPart.Filter.Groups.Groups.Add(group);
                                }

                                foreach (XmlNode childNode in destinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Inputs/Input"))
                                {
                                    // Input values must parse as XML, and only those with a Text
                                    // or ExpressionField child are set.
                                    XElement inputXml = XElement.Parse(childNode.SelectSingleNode("Value").InnerText);
                                    if (inputXml.Element("Text") != null || inputXml.Element("ExpressionField") != null)
                                    {
                                        K2Field inputfield = new K2Field();
                                        inputfield = _dynamicEvents.GetValue(childNode.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);

                                        Input input = new Input(childNode.SelectSingleNode("Name").InnerText, inputfield);
                                        input.Type = childNode.SelectSingleNode("Type").InnerText;
                                        soPart.Properties.Inputs[childNode.SelectSingleNode("Name").InnerText] = input;
                                    }
                                }

                                // The third token of the data attribute names the return; fewer
                                // than three tokens throws.
                                string[] returnP = destinationNode.Attributes["data"].Value.Split('~');
                                Return returnProp = new Return(returnP[2]);
                                returnProp.Type = "Text";

                                soPart.Properties.Returns[returnP[2]] = returnProp;
                                soPart.Properties.Returns[returnP[2]].IsSelected = true;

                                Property prop = new Property();
                                prop.Name = returnP[2];
                                prop.DisplayName = returnP[2];
                                prop.Type = "Text";

                                soPart.Properties.Properties.Add(returnP[2], prop);

                                K2Field safeSOField = new K2Field(new K2FieldPart[] { soPart });
                                safeSOField.IsList = true;
                                safeGroupNode.Value = safeSOField;
                                // destinationType defaults to user and is parsed ignoring case.
                                safeGroupNode.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), destinationNode.Attributes["destinationType"] != null ? destinationNode.Attributes["destinationType"].Value : "user", true);
                                dSet.Destinations.Add(safeGroupNode);
                            }
                        }

                        #endregion
                        // The set is added even with no destinations or rules, so an empty
                        // DestinationSet still appears in the rule.
                        rule.DestinationSets.Add(dSet); 
                    }
                    // Slots apply to the rule as a whole, after all sets have been added.
                    rule.Slots = new K2Field(new ValueTypePart(slots));
                    rule.SingleInstance = false;
                    // This assignment replaces any rule the first block built.
                    newActivity.DestinationRule = rule;
                }
            }
        }

	}
}
