/*
 * Translates escalation settings from the designer's XML into workflow escalation actions on an
 * activity. CreateRedirectEscalation reads every Redirect/Destination node and turns each
 * recognised type into a Destination whose Value is a K2Field; it collects them in one
 * DestinationSet on the redirect action. CreateMailEscalation fills the sender, recipients,
 * subject, body and an optional attachment of an email action. Both methods change the action
 * object the caller passes in and do not create a new one. Most values are resolved through the
 * shared _dynamicEvents helper, which is given the process, activity, a SmartObjectServer clone,
 * _ContextType and _CurrentEnvironment, so those fields must be set before either method runs.
 */
using System;
using System.Linq;
using System.Data;
using System.Xml;
using SourceCode.Forms.Management;
using SourceCode.Forms.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.Authoring;
using ActionInput = SourceCode.Workflow.Authoring.ActionInput;
using ActionInputs = SourceCode.Workflow.Authoring.ActionInputs;
using ActionMethod = SourceCode.Workflow.Authoring.ActionMethod;
using SourceCode.Categories.Client;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design.Escalations.Action;
using SourceCode.WebDesigner.UtilsForms;
using System.Xml.Linq;
using SourceCode.HostClientAPI;
using SourceCode.Workflow.Design.Filters;
using SmartObjectPropertyFieldPart = SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart;
using GroupData = SourceCode.Workflow.Design.SmartFormat.Filters.GroupData;
using SourceCode.SmartObjects.Client;

namespace SourceCode.WebDesigner.Authoring.Forms
{
    public partial class GenerateProcess
    {
        #region Escalations


        /// <summary>
        /// Create the redirect escalation, including the redirect destinations
        /// </summary>
        /// <param name="newProcess">The new process.</param>
        /// <param name="newActivity">The new activity.</param>
        /// <param name="escalNode">The escal node.</param>
        /// <param name="newRedirectAction">New redirect action.</param>
        private void CreateRedirectEscalation(Process newProcess, Activity newActivity, XmlNode escalNode, ref RedirectEscalationAction newRedirectAction)
        {
            // When there are no Destination nodes, the method returns without adding anything, so
            // the redirect action keeps whatever DestinationSets it already had.
            if (escalNode.SelectNodes("Redirect/Destination").Count > 0)
            {
                // The rule object is created and flagged to resolve queues to users, but within
                // this method it is never attached to the action or the set.
                SimpleDestinationRule sdr = new SourceCode.Workflow.Design.SimpleRules.SimpleDestinationRule();
                sdr.ResolveQueuesToUsers = true;
                // All destinations go into a single set named "Default", which is added to the
                // action only after the loop has finished.
                DestinationSet ds = new DestinationSet("Default");
                // The type checks below are separate ifs, not else-ifs, but they compare against
                // distinct literals with case-sensitive ==, so at most one branch runs per node. A
                // node whose type matches none of them, for example "User" with a capital U, is
                // skipped without any error.
                foreach (XmlNode mailDestinationNode in escalNode.SelectNodes("Redirect/Destination"))
                {
                    // The user and group branches need both a type and a resolver attribute. The
                    // literal Value child text becomes the destination value, and the Type is set
                    // explicitly.
                    if (mailDestinationNode.Attributes["type"].Value == "user" && mailDestinationNode.Attributes["resolver"].Value == "K2")
                    {
                        Destination newDestinationAD = new Destination();
                        K2Field destinationValue = new K2Field(new ValueTypePart(mailDestinationNode.SelectSingleNode("Value").InnerText));
                        newDestinationAD.Value = destinationValue;
                        newDestinationAD.Type = DestinationTypes.User;
                        ds.Destinations.Add(newDestinationAD);				
                    }
                    if (mailDestinationNode.Attributes["type"].Value == "group" && mailDestinationNode.Attributes["resolver"].Value == "K2")
                    {
                        Destination newDestinationAD = new Destination();
                        K2Field destinationValue = new K2Field(new ValueTypePart(mailDestinationNode.SelectSingleNode("Value").InnerText));
                        newDestinationAD.Value = destinationValue;
                        newDestinationAD.Type = DestinationTypes.Group;
                        ds.Destinations.Add(newDestinationAD);				
                    }
                    // Role destinations ignore the resolver attribute and take the Value child
                    // text as the role name.
                    if (mailDestinationNode.Attributes["type"].Value == "role")
                    {
                        Destination newDestinationAD = new Destination();
                        K2Field destinationValue = new K2Field(new ValueTypePart(mailDestinationNode.SelectSingleNode("Value").InnerText));
                        newDestinationAD.Value = destinationValue;
                        newDestinationAD.Type = DestinationTypes.Role;
                        ds.Destinations.Add(newDestinationAD);	
                    }
                    // The originator and originator-manager branches take no value from the XML.
                    // They bind to a workflow context property and leave the destination Type at
                    // its default.
                    if (mailDestinationNode.Attributes["type"].Value == "ORIGINATOR")
                    {
                        Destination newDestinationAD = new Destination();
                        WorkflowContextFieldPart workflowContextField = new WorkflowContextFieldPart(WorkflowContextProperty.Originator);
                        newDestinationAD.Value = new K2Field(workflowContextField);
                        ds.Destinations.Add(newDestinationAD);	
                    }
                    if (mailDestinationNode.Attributes["type"].Value == "ORIGINATORMANAGER")
                    {
                        Destination newDestinationAD = new Destination();
                        WorkflowContextFieldPart workflowContextField = new WorkflowContextFieldPart(WorkflowContextProperty.OriginatorManager);
                        newDestinationAD.Value = new K2Field(workflowContextField);
                        ds.Destinations.Add(newDestinationAD);	
                    }
                    // For "data", the data attribute string is passed to GetResolverValue, and
                    // whatever part it returns is wrapped in a new K2Field.
                    if (mailDestinationNode.Attributes["type"].Value == "data")
                    {
                        Destination newDestinationAD = new Destination();
                        newDestinationAD.Value = new K2Field(this._dynamicEvents.GetResolverValue(mailDestinationNode.Attributes["data"].Value, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, this._CurrentEnvironment));
                        ds.Destinations.Add(newDestinationAD);	
                    }
                    // The expression XML is the inner markup of ContextTemplatePlugin/UserData.
                    // The call's return value is not used; the destination's own Value is passed
                    // as the target argument, the same way Index and Right fields are passed
                    // below.
                    if (mailDestinationNode.Attributes["type"].Value == "Expression")
                    {
                        Destination newDestinationAD = new Destination();
                        this._dynamicEvents.GetResolverValueForExpression(mailDestinationNode.SelectSingleNode("ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, newDestinationAD.Value, false, this._CurrentEnvironment, false);
                        ds.Destinations.Add(newDestinationAD);                
                    }
                    // An empty string is passed as the last argument to
                    // SetInlineFunctionFieldPartValue, which builds the value from the whole
                    // destination node.
                    if (mailDestinationNode.Attributes["type"].Value == "InlineFunction")
                    {
                        Destination newDestinationAD = new Destination();
                        newDestinationAD.Value = SetInlineFunctionFieldPartValue(mailDestinationNode,newProcess,newActivity,"");
                        ds.Destinations.Add(newDestinationAD);	
                    }
                    if (mailDestinationNode.Attributes["type"].Value == "SmartObjectItem")
                    {
                        Destination newDestinationAD = new Destination();
                        // string.Equals is ordinal and case-sensitive, so "group" maps to Group
                        // and "queue" maps to Role. Any other value, including "Group" or a
                        // missing match, falls through to User.
                        if (string.Equals(mailDestinationNode.Attributes["destinationType"].Value, "group"))
                        {
                            newDestinationAD.Type = DestinationTypes.Group;
                            // DynamicTypeForDestinationItem is shared state on _dynamicEvents. It
                            // is set here so that it is in effect during the GetValue call below,
                            // and it is cleared after the destination is added.
                            _dynamicEvents.DynamicTypeForDestinationItem = "Group";
                        }
                        else if (string.Equals(mailDestinationNode.Attributes["destinationType"].Value, "queue"))
                        {
                            newDestinationAD.Type = DestinationTypes.Role;
                            _dynamicEvents.DynamicTypeForDestinationItem = "Role";
                        }
                        else
                        {
                            newDestinationAD.Type = DestinationTypes.User;
                            _dynamicEvents.DynamicTypeForDestinationItem = "User";
                        }
                        // ResolveUserGroup is switched on only for the duration of this one
                        // GetValue call and then switched off, so later destinations and the mail
                        // escalation do not run with it set.
                        if (_dynamicEvents != null)
                        {
                            _dynamicEvents.ResolveUserGroup = true;
                        }
                        newDestinationAD.Value = this._dynamicEvents.GetValue(mailDestinationNode.Attributes["data"].Value, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, false, this._CurrentEnvironment);

                        if (_dynamicEvents != null)
                        {
                            _dynamicEvents.ResolveUserGroup = false;
                        }
                        ds.Destinations.Add(newDestinationAD);
                        // The item type is reset to empty so the next destination, or any later
                        // caller of _dynamicEvents, does not inherit "Group", "Role" or "User".
                        _dynamicEvents.DynamicTypeForDestinationItem = string.Empty;
                    }
                    // A SmartObject destination is built only when ContextTemplatePlugin/InitData
                    // exists. Without it, the Destination is created but never added to the set.
                    if (mailDestinationNode.Attributes["type"].Value == "SmartObject")
                    {
                        Destination newDestinationAD = new Destination();
                        string InitValue = "";
                        string OOMeth = "";
                        string OOMethDisplay = "";
                        string OOObjDisplay = "";
                        Guid SOGuid;
                        var InitValNode = mailDestinationNode.SelectSingleNode("ContextTemplatePlugin/InitData");
                        if (InitValNode != null)
                        {
                            // InitData is a pipe-separated list that needs at least five parts: a
                            // Guid, the name, a display name, the method name and another display
                            // name. For example, "guid|Name|Disp|Method|ObjDisp" yields five
                            // parts. Fewer than five throws IndexOutOfRangeException, and a first
                            // part that is not a Guid throws FormatException.
                            var Parts = InitValNode.InnerText.Split(new char[] { '|' });
                            SOGuid = new Guid(Parts[0]);
                            InitValue = Parts[1];
                            OOMethDisplay = Parts[2];
                            OOMeth = Parts[3];
                            OOObjDisplay = Parts[4];

                            SmartObjectFieldPart OOMethod = new SmartObjectFieldPart();
                            OOMethod.Name = new K2Field(new ValueTypePart(InitValue));
                            OOMethod.Server = this.SmartObjectServer.Clone<K2Field>();
                            OOMethod.DisplayName = new K2Field(new ValueTypePart(OOMethDisplay));
                            OOMethod.SmartObjectGuid = SOGuid;
                            OOMethod.MethodDisplayName = new K2Field(new ValueTypePart(OOObjDisplay));
                            OOMethod.MethodName = new K2Field(new ValueTypePart(OOMeth));
                            OOMethod.ListType = SourceCode.Framework.Data.ListType.None;
                            OOMethod.IsListMethod = true;
                            // Only an eight-part InitData can turn the list flag off. If the
                            // eighth part is "List" in any case, the method stays a list method;
                            // if it is "load", for example, it does not. With five to seven parts,
                            // the method is always treated as a list method.
                            if (Parts.Length == 8)
                            {
                                if (Parts[7].ToLower() != "list") OOMethod.IsListMethod = false;
                            }
                            // The single-item option defaults to "None". It is read from
                            // Settings/Return only for list methods, and it is parsed
                            // case-insensitively, so "first" and "First" both work. Any value that
                            // is not a SingleItemOption name throws ArgumentException.
                            string optionsValue = "None";
                            if (OOMethod.IsListMethod)
                            {
                                if (mailDestinationNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Return") != null) optionsValue = mailDestinationNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Return").InnerText;
                            }
                            // Any option other than None marks the list options as set and turns
                            // the method into a single-item result.
                            OOMethod.SingleItemOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption), optionsValue, true);
                            if (OOMethod.SingleItemOption != SingleItemOption.None)
                            {
                                OOMethod.IsListOptionsSet = true;
                                OOMethod.IsList = false;
                                // Index is the only option that needs a value. Settings/Index must
                                // then be present, and its inner XML is resolved as an expression
                                // into the new K2Field.
                                if (OOMethod.SingleItemOption == SingleItemOption.Index)
                                {
                                    K2Field Index = new K2Field();
                                    // The Index setting is read from the same mailDestinationNode
                                    // path used by the other settings.
                                    this._dynamicEvents.GetResolverValueForExpression(mailDestinationNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Index").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, Index, false, this._CurrentEnvironment, false);
                                    OOMethod.SingleItemIndex = Index;
                                }
                            }
                            // Ordering applies only to list methods and only when Settings/Order
                            // exists. In that case OrderProp/Field/Name must also be present. The
                            // direction name is parsed case-insensitively.
                            if (OOMethod.IsListMethod)
                            {
                                if (mailDestinationNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Order") != null)
                                {
                                    OOMethod.OrderBy = (OrderByDirection)Enum.Parse(typeof(OrderByDirection), mailDestinationNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Order").InnerText, true);
                                    OOMethod.OrderByPropertyName = mailDestinationNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/OrderProp/Field/Name").InnerText;
                                }
                            }
                            //Filters
                            MethodFilter filter = null;
                            // A MethodFilter is created only when at least one SOFilter node
                            // exists, so filter stays null for methods without filters.
                            var sofilterNodes = mailDestinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Filters/SOFilter");
                            if (sofilterNodes.Count > 0) filter = new MethodFilter();

                            foreach (XmlNode filterNode in sofilterNodes)
                            {
                                // Every filter node must have a LogicOperator child. A non-empty
                                // value inserts an operator item before the comparison, so a list
                                // such as A, And B, Or C becomes value, operator, value, operator,
                                // value. This Enum.Parse is case-sensitive.
                                if (filterNode.SelectSingleNode("LogicOperator").InnerText != "")
                                {
                                    FilterOperatorItem filterOperator = new FilterOperatorItem((FilterOperator)Enum.Parse(typeof(FilterOperator),filterNode.SelectSingleNode("LogicOperator").InnerText));
                                    filter.Items.Add(filterOperator);
                                }
                                FilterValue filterValue = new FilterValue();
                                SmartObjectPropertyFieldPart sopfp = new SmartObjectPropertyFieldPart();
                                sopfp.Name = filterNode.SelectSingleNode("Left/Field/Name").InnerText;
                                sopfp.ParentPart = OOMethod;
                                // Type.GetType returns null when the type name cannot be resolved,
                                // and the property part then carries a null ValueType.
                                sopfp.ValueType = Type.GetType(filterNode.SelectSingleNode("Left/Field/Type").InnerText);
                                filterValue.Left = new K2Field(sopfp);
                                // The comparison operator name is parsed case-sensitively into
                                // FilterOperation, so it must match a member name exactly.
                                filterValue.Operation = (FilterOperation)Enum.Parse(typeof(FilterOperation), filterNode.SelectSingleNode("Operator").InnerText);
                                // The right-hand side is an expression when Right/ExpressionField
                                // exists, and it is resolved from Right's inner XML. Otherwise
                                // Right/Value must exist, and its text is used as a literal.
                                if (filterNode.SelectSingleNode("Right/ExpressionField") != null)
                                {
                                    K2Field Right = new K2Field();
                                    this._dynamicEvents.GetResolverValueForExpression(filterNode.SelectSingleNode("Right").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, Right, false, this._CurrentEnvironment, false);
                                    filterValue.Right = Right;
                                }
                                else
                                {
                                    filterValue.Right = new K2Field(
                                                            new ValueTypePart(filterNode.SelectSingleNode("Right/Value").InnerText)
                                                        );
                                }
                                filter.Items.Add(filterValue);                                
                            }
                            // Grouping nodes are read here, but Groups can be assigned only after
                            // the filter has been attached to the method on the next line.
                            var soGroupingNodes = mailDestinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Groupings/Grouping");
                            if (filter != null) OOMethod.Filter = filter;
                            // Groups is created only when groupings exist. At least one SOFilter
                            // must also exist, because otherwise OOMethod.Filter was never set
                            // here.
                            if (soGroupingNodes.Count > 0) OOMethod.Filter.Groups = new GroupData();

                            foreach (XmlNode groupNode in soGroupingNodes)
                            {
                                GroupData groupData = new GroupData();
                                // startIndex and stopIndex are parsed with Int32.Parse, so a
                                // missing attribute or non-numeric text throws instead of being
                                // skipped.
                                groupData.Start = Int32.Parse((groupNode.Attributes["startIndex"].Value));
                                groupData.End = Int32.Parse((groupNode.Attributes["stopIndex"].Value));
                                OOMethod.Filter.Groups.Groups.Add(groupData);
                            }

                            // Each input's Value text must itself be well-formed XML, because
                            // XElement.Parse throws otherwise. Only inputs whose root has a Text
                            // or ExpressionField child are resolved and stored. Others are
                            // ignored, and a repeated Name overwrites the earlier input.
                            foreach (XmlNode inputNode in mailDestinationNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Inputs/Input"))
                            {
                                XElement value = XElement.Parse(inputNode.SelectSingleNode("Value").InnerText);
                                if (value.Element("Text") != null || value.Element("ExpressionField") != null)
                                {
                                    K2Field ValueField = new K2Field();
                                    ValueField = this._dynamicEvents.GetValue(inputNode.SelectSingleNode("Value").InnerText, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, false, this._CurrentEnvironment);
                                    Input input = new Input(inputNode.SelectSingleNode("Name").InnerText, new K2Field[] { ValueField });
                                    input.Type = inputNode.SelectSingleNode("Type").InnerText;
                                    OOMethod.Properties.Inputs[inputNode.SelectSingleNode("Name").InnerText] = input;
                                }
                            }
                            // The data attribute is split on '~', and its third segment names the
                            // return property. For example, "a~b~Email" selects "Email". Fewer
                            // than three segments throws IndexOutOfRangeException.
                            var Step1 = (mailDestinationNode.Attributes["data"].Value).Split(new char[]{'~'});
                            Return OOReturn = new Return(Step1[2]);
                            OOReturn.Type = "Text";
                            OOMethod.Properties.Returns[Step1[2]] = OOReturn;
                            OOMethod.Properties.Returns[Step1[2]].IsSelected = true;
                            SourceCode.Workflow.Design.Property prop = new SourceCode.Workflow.Design.Property();
                            prop.Name = Step1[2];
                            prop.DisplayName = Step1[2];
                            prop.Type = "Text";
                            // Properties.Add is used rather than the indexer, so two destinations
                            // never share this method object, but the same name cannot be added
                            // twice to one method.
                            OOMethod.Properties.Properties.Add(Step1[2], prop);
                            
                            // The whole SmartObject method becomes the destination value and is
                            // marked as a list, so the destination can resolve to several
                            // recipients.
                            K2Field SOValue = new K2Field(OOMethod);
                            SOValue.IsList = true;
                            newDestinationAD.Value = SOValue;
                            // destinationType is parsed case-insensitively here and defaults to
                            // "user" when the attribute is absent. Unlike the SmartObjectItem
                            // branch, an absent attribute does not throw.
                            newDestinationAD.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), mailDestinationNode.Attributes["destinationType"]!=null? mailDestinationNode.Attributes["destinationType"].Value:"user",true);
                            ds.Destinations.Add(newDestinationAD);
                        }
                    }
                }
                // The set is added even when no node matched a known type, so the action can
                // receive an empty "Default" set.
                newRedirectAction.DestinationSets.Add(ds);
            }
            
        }

        /// <summary>
        /// Create the selected mail escalation.
        /// </summary>
        /// <param name="newProcess">The new process.</param>
        /// <param name="newActivity">The new activity.</param>
        /// <param name="activity">The activity node.</param>
        /// <param name="newEmailAction">The new email action.</param>
        private void CreateMailEscalation(Process newProcess, Activity newActivity, XmlNode activity, ref EmailEscalationAction newEmailAction)
        {
            // The Escalation/Mail node takes precedence, and SilverlightEmail is read only when it
            // is missing. If neither exists, the action is left unchanged.
            XmlNode escalNode = activity.SelectSingleNode("Escalation/Mail");
            if (escalNode == null)
            {
                escalNode = activity.SelectSingleNode("SilverlightEmail");
            }
            if (escalNode != null)
            {
                // The SMTP server is set from MailServer before any other field is filled.
                newEmailAction.SMTPServer = this.MailServer.Clone<K2Field>();
                // The HTML flag comes from messagetype when that attribute is present; "HTML" in
                // any case means true, and any other value means false. sendAsHtml is consulted
                // only when messagetype is absent. If neither attribute exists, HTMLEmail keeps
                // its existing value.
                if (escalNode.Attributes["messagetype"] != null)
                {
                    if (escalNode.Attributes["messagetype"].Value.ToLower() == "html")
                    {
                        newEmailAction.HTMLEmail = true;
                    }
                    else
                    {
                        newEmailAction.HTMLEmail = false;
                    }
                }
                else if (escalNode.Attributes["sendAsHtml"] != null)
                {
                    if (escalNode.Attributes["sendAsHtml"].Value.ToLower() == "true")
                    {
                        newEmailAction.HTMLEmail = true;
                    }
                    else
                    {
                        newEmailAction.HTMLEmail = false;
                    }
                }
                // When SendToParticipants is present, SendToOriginator is read in the same
                // condition and must also be present.
                if (escalNode.Attributes["SendToParticipants"] != null)
                {
                    // If either flag is "true", the matching recipient flags are set, and the To
                    // node adds explicit recipients only when its text is non-empty. If both flags
                    // are false, the branch falls back to explicit recipients.
                    if (escalNode.Attributes["SendToParticipants"].Value.ToLower() == "true" || escalNode.Attributes["SendToOriginator"].Value.ToLower() == "true")
                    {
                        if (escalNode.Attributes["SendToParticipants"].Value.ToLower() == "true")
                        {
                            newEmailAction.ToDestinationUser = true;
                        }
                        if (escalNode.Attributes["SendToOriginator"].Value.ToLower() == "true")
                        {
                            newEmailAction.ToOriginator = true;
                        }
                        // The To node must exist even when only participants or the originator are
                        // selected, because its text is read here to decide ToSpecify.
                        if (!string.IsNullOrEmpty(escalNode.SelectSingleNode("To").InnerText))
                        {
                            newEmailAction.ToSpecify = true;
                            newEmailAction.To = this._dynamicEvents.GetValue(escalNode.SelectSingleNode("To").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, false, this._CurrentEnvironment);
                        }
                        else
                        {
                            newEmailAction.ToSpecify = false;
                        }
                    }
                    else
                    {
                        // With both flags false, or with no SendToParticipants attribute at the
                        // branch below, explicit recipients are the only target, so To is always
                        // resolved.
                        newEmailAction.ToSpecify = true;
                        newEmailAction.To = this._dynamicEvents.GetValue(escalNode.SelectSingleNode("To").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, false, this._CurrentEnvironment);
                    }
                }
                else
                {
                    newEmailAction.ToSpecify = true;
                    newEmailAction.To = this._dynamicEvents.GetValue(escalNode.SelectSingleNode("To").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, false, this._CurrentEnvironment);
                }
                // Missing Cc and Bcc nodes produce fields holding an empty literal rather than
                // null.
                if (escalNode.SelectSingleNode("Cc") != null)
                {
                    newEmailAction.Cc = this._dynamicEvents.GetValue(escalNode.SelectSingleNode("Cc").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, false, this._CurrentEnvironment);
                }
                else
                {
                    newEmailAction.Cc = new K2Field(new ValueTypePart(""));
                }
                if (escalNode.SelectSingleNode("Bcc") != null)
                {
                    newEmailAction.Bcc = this._dynamicEvents.GetValue(escalNode.SelectSingleNode("Bcc").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, false, this._CurrentEnvironment);
                }
                else
                {
                    newEmailAction.Bcc = new K2Field(new ValueTypePart(""));
                }
                // At most one attachment is created, from the first Attachment node, and its
                // content is resolved from that node's inner XML. The file name is a fixed
                // literal.
                if (escalNode.SelectSingleNode("Attachment") != null)
                {
                    MailAttachmentItem newAttacthItem = new MailAttachmentItem();
                    newAttacthItem.FileName = new K2Field(new ValueTypePart("{B5EEFC50-FDC9-4AE5-BDA8-4535A414887A}"));
                    newAttacthItem.Content = this._dynamicEvents.GetValue(escalNode.SelectSingleNode("Attachment").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, false, this._CurrentEnvironment);
                    newEmailAction.Attachments.Add(newAttacthItem);
                }
                // From has no null check, so every mail node must contain a From element.
                newEmailAction.From = this._dynamicEvents.GetValue(escalNode.SelectSingleNode("From").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, false, this._CurrentEnvironment);
                if (escalNode.SelectSingleNode("Subject") != null)
                {
                    newEmailAction.Subject = this._dynamicEvents.GetValue(escalNode.SelectSingleNode("Subject").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, false, this._CurrentEnvironment);
                    // The resolved subject is forced to a string value type after resolution.
                    newEmailAction.Subject.ValueType = typeof(string);
                }
                else
                {
                    newEmailAction.Subject = new K2Field(new ValueTypePart(""));
                }

                // The body is filled only when a Message node exists. Otherwise, a single empty
                // literal part is added.
                if (escalNode.SelectSingleNode("Message") != null)
                {
                    if (newEmailAction.HTMLEmail)
                    {
                        // In HTML mode, Message/Expression must exist. The template flag is only
                        // ever set to true here, never back to false.
                        if (escalNode.SelectSingleNode("Message/Expression").Attributes["MailTemplate"] != null)
                        {
                            if (escalNode.SelectSingleNode("Message/Expression").Attributes["MailTemplate"].Value.ToLower() == "true")
                            {
                                newEmailAction.IsHTMLTemplate = true;
                            }
                        }
                        // The HTML path passes true as the sixth argument to GetValue. It then
                        // clears the body and copies each resolved part across, so the body holds
                        // the message parts directly.
                        K2Field tmpField = this._dynamicEvents.GetValue(escalNode.SelectSingleNode("Message").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, true, this._CurrentEnvironment);
                        newEmailAction.Body.Parts.Clear();
                        for (int counter = 0; counter < tmpField.Parts.Count; counter++)
                        {
                            newEmailAction.Body.Parts.Add(tmpField.Parts[counter]);
                        }
                    }
                    else
                    {
                        // The plain-text path adds the whole resolved K2Field as one body part and
                        // does not clear any parts already in the body.
                        newEmailAction.Body.Parts.Add(this._dynamicEvents.GetValue(escalNode.SelectSingleNode("Message").InnerXml, newProcess, newActivity, this.SmartObjectServer.Clone<K2Field>(), this._ContextType, false, this._CurrentEnvironment));
                    }
                }
                else
                {
                    newEmailAction.Body.Parts.Add(new K2Field(new ValueTypePart("")));
                }

            }
        }
        #endregion
    }
}
