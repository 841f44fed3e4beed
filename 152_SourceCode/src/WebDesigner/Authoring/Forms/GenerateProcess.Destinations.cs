/*
 * Builds a SimpleDestinationRule for a workflow activity from the activity's XML description and
 * stores it on newActivity, doing nothing more when the activity already has a rule. Destination
 * nodes placed directly under Destinations go into one set named Default, either as literal users,
 * groups and roles or, when the frontend attribute is "true", as list fields that read the same
 * selections from the WorkflowMetadata XML field at run time. DestinationSet nodes are read next:
 * a single set is rebuilt into one Default set, while two or more become named sets, each guarded
 * by comparison rules built from its Rule nodes. Data, SmartObjectItem, SmartObject and expression
 * destinations are resolved through _dynamicEvents, whose DynamicTypeForDestinationItem and
 * ResolveUserGroup flags are set around each SmartObjectItem lookup and reset afterwards. Every
 * rule built here gets the slot count from the activity's Slots node and resolves queues to users.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Framework.Serialization;
using SourceCode.WebDesigner.Utils;
using SourceCode.WebDesigner.Utils.Forms;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Filters;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design.SmartFormat.Filters;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Plugins.Forms;
using SourceCode.Categories.Client;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework;
using SourceCode.WebDesigner.Framework.Forms;
using SourceCode.WebDesigner.Framework.Framework;
using SourceCode.WebDesigner.UtilsForms;

namespace SourceCode.WebDesigner.Authoring.Forms
{
    public partial class GenerateProcess
    {
        #region Destinations

        /// <summary>
        /// Reads the activity's XML and, when newActivity has no DestinationRule yet, assigns one
        /// built from it. Nothing is returned, so the caller sees the result only through
        /// newActivity.DestinationRule. newProcess and newActivity are passed to every
        /// _dynamicEvents resolver call so references resolve against the process being generated.
        /// The instance members _ContextType, _CurrentEnvironment and SmartObjectServer supply the
        /// remaining resolver arguments.
        /// </summary>
        private void CreateDestinations(
            XmlNode activity,
            Activity newActivity,
            XmlDocument xmlProcess,
            Process newProcess)
        {
            // Parsed before the rule is checked, so a malformed Slots value throws even when the
            // activity already has a DestinationRule.
            int slots = int.Parse(activity.SelectSingleNode("Slots").InnerText);
            // For a process named "Leave", processFullName becomes "WebWorkflowLeave", while
            // processName keeps the bare name.
            string processFullName = "WebWorkflow" + newProcess.Name;
            string processName = newProcess.Name;

            // Nothing is built when the activity already carries a destination rule. Everything
            // below fills in only a rule that is missing.
            if (newActivity.DestinationRule == null)
            {
                // Only Destination elements that are direct children of Destinations count here.
                // Destinations nested inside a DestinationSet do not match this path, so an
                // activity that uses only sets skips to the set handling further down.
                if (activity.SelectNodes("Destinations/Destination").Count > 0)
                {
                    // Collects every flat destination into one rule with a single set. The rule is
                    // assigned to newActivity only after all destination kinds have been added.
                    SimpleDestinationRule destinationRule = new SimpleDestinationRule();
                    // Every rule built here resolves queues to users and leaves SingleInstance
                    // false.
                    destinationRule.ResolveQueuesToUsers = true;
                    // Nothing in this block adds conditions to the set's Rule, unlike the named
                    // sets built further down, so all flat destinations share one unconditioned
                    // set.
                    DestinationSet destinationSet = new DestinationSet("Default");
                    // The frontend attribute is read without a null check, so a Destinations node
                    // that lacks it throws here. Only the exact value "true", in any letter case,
                    // switches to the runtime form.
                    if (activity.SelectSingleNode("Destinations").Attributes["frontend"].Value.ToLower() != "true")
                    {
                        // Plain Destination nodes with no type attribute count as users. Nodes
                        // with a Value child are left to the next loop, so each destination is
                        // taken once, either from its own text or from its Value children.
                        foreach (XmlNode group in activity.SelectNodes("Destinations/Destination[(not(@type) or @type='user') and not(Value)]"))
                        {
                            Destination dest = new Destination();
                            // InnerText joins the text of the node and all of its descendants, and
                            // nothing trims it. For a node holding the text user1, the literal
                            // stored is "user1".
                            dest.Value = new K2Field(new ValueTypePart(group.InnerText));
                            dest.Type = DestinationTypes.User;
                            destinationSet.Destinations.Add(dest);
                        }
                    }
                    else
                    {
                        // In frontend mode no fixed names are copied into the rule. One
                        // list-valued field instead reads the matching Destination nodes from the
                        // WorkflowMetadata XML field when the process runs. The query picks the
                        // activity by its display name, so this works only while the reference XML
                        // uses the same name as newActivity.Name.
                        Destination dest5 = new Destination();
                        // The empty last argument leaves this part with no namespace-agnostic
                        // path. Only the group-without-Value part below supplies one.
                        XmlFieldPart xfp5 = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(not(@type) or @type='user') and not(Value)]", "");
                        // IsList must be set on both the part and the K2Field so the field is
                        // treated as a list of names rather than a single value.
                        xfp5.IsList = true;
                        K2Field k2f5 = new K2Field(xfp5);
                        k2f5.IsList = true;
                        dest5.Value = k2f5;
                        dest5.Type = DestinationTypes.User;
                        // Exactly one destination is added here, however many matching nodes the
                        // activity has at design time. The entries of the list come from whatever
                        // the path matches when the field is read.
                        destinationSet.Destinations.Add(dest5);
                    }

                    // The frontend attribute is read again for every destination kind, so every
                    // pair of branches runs in the same mode. In literal mode one destination is
                    // copied per node, and in frontend mode one list field is added per kind.
                    if (activity.SelectSingleNode("Destinations").Attributes["frontend"].Value.ToLower() != "true")
                    {
                        // One destination is added per Value child, so a single Destination node
                        // may give several users.
                        foreach (XmlNode group in activity.SelectNodes("Destinations/Destination[(not(@type) or @type='user') and (Value)]/Value"))
                        {
                            Destination dest = new Destination();
                            // Each Value child contributes its own text, so a user Destination
                            // with Value children "a" and "b" yields two user destinations, "a"
                            // and "b".
                            dest.Value = new K2Field(new ValueTypePart(group.InnerText));
                            dest.Type = DestinationTypes.User;
                            destinationSet.Destinations.Add(dest);
                        }
                    }
                    else
                    {
                        // Across the six user, group and role kinds, frontend mode adds six list
                        // destinations in all, two per type, even when the activity's XML has no
                        // node of a given kind.
                        Destination dest6 = new Destination();
                        // The path ends at the Value elements themselves, so at run time each
                        // matching Value becomes one entry of this list field. This matches the
                        // per-Value loop used in literal mode.
                        XmlFieldPart xfp6 = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(not(@type) or @type='user') and (Value)]/Value", "");
                        xfp6.IsList = true;
                        K2Field k2f6 = new K2Field(xfp6);
                        k2f6.IsList = true;
                        dest6.Value = k2f6;
                        dest6.Type = DestinationTypes.User;
                        destinationSet.Destinations.Add(dest6);
                    }

                    if (activity.SelectSingleNode("Destinations").Attributes["frontend"].Value.ToLower() != "true")
                    {
                        // Groups are taken only when they have no resolver attribute or have
                        // resolver "K2". Groups with any other resolver are never added by this
                        // block.
                        foreach (XmlNode group in activity.SelectNodes("Destinations/Destination[(@type='group') and ((not(@resolver)) or @resolver='K2') and not(Value)]"))
                        {
                            // Group literals are typed Group. The resolver attribute decides only
                            // whether a node is picked up and is not stored on the destination.
                            Destination dest = new Destination();
                            dest.Value = new K2Field(new ValueTypePart(group.InnerText));
                            dest.Type = DestinationTypes.Group;
                            destinationSet.Destinations.Add(dest);
                        }
                    }
                    else
                    {
                        Destination dest3 = new Destination();
                        // Unlike the other frontend parts, this one also passes a second path
                        // written with local-name() tests. That path matches Destinations and
                        // Destination elements whatever their namespace.
                        XmlFieldPart xfp3 = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(@type='group') and ((not(@resolver)) or @resolver='K2') and not(Value)]", "/*[local-name()='Destinations']/*[local-name()='Destination'][(@type='group') and ((not(@resolver)) or @resolver='K2') and not(Value)]");
                        xfp3.IsList = true;
                        K2Field k2f3 = new K2Field(xfp3);
                        k2f3.IsList = true;
                        dest3.Value = k2f3;
                        dest3.Type = DestinationTypes.Group;
                        destinationSet.Destinations.Add(dest3);
                    }
                    if (activity.SelectSingleNode("Destinations").Attributes["frontend"].Value.ToLower() != "true")
                    {
                        // Applies the same resolver filter as the loop above, but to the Value
                        // children of group destinations. Each Value gives one Group destination.
                        foreach (XmlNode group in activity.SelectNodes("Destinations/Destination[(@type='group') and ((not(@resolver)) or @resolver='K2') and (Value)]/Value"))
                        {
                            Destination dest = new Destination();
                            dest.Value = new K2Field(new ValueTypePart(group.InnerText));
                            dest.Type = DestinationTypes.Group;
                            destinationSet.Destinations.Add(dest);
                        }
                    }
                    else
                    {
                        Destination dest4 = new Destination();
                        // This is the runtime counterpart of the group Value loop. Unlike the
                        // group path just above, it passes no local-name() alternative.
                        XmlFieldPart xfp4 = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(@type='group') and ((not(@resolver)) or @resolver='K2') and (Value)]/Value", "");
                        xfp4.IsList = true;
                        K2Field k2f4 = new K2Field(xfp4);
                        k2f4.IsList = true;
                        dest4.Value = k2f4;
                        dest4.Type = DestinationTypes.Group;
                        destinationSet.Destinations.Add(dest4);
                    }

                    if (activity.SelectSingleNode("Destinations").Attributes["frontend"].Value.ToLower() != "true")
                    {
                        // Roles have no resolver filter, so every role node without Value children
                        // is taken, whatever its other attributes.
                        foreach (XmlNode group in activity.SelectNodes("Destinations/Destination[(@type='role') and not(Value)]"))
                        {
                            Destination dest = new Destination();
                            dest.Value = new K2Field(new ValueTypePart(group.InnerText));
                            dest.Type = DestinationTypes.Role;
                            destinationSet.Destinations.Add(dest);
                        }
                    }
                    else
                    {
                        Destination dest1 = new Destination();
                        // Uses the same role selection as the literal loop, read at run time from
                        // WorkflowMetadata for the activity whose displayname equals
                        // newActivity.Name.
                        XmlFieldPart xfp1 = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(@type='role') and not(Value)]", "");
                        xfp1.IsList = true;
                        K2Field k2f1 = new K2Field(xfp1);
                        k2f1.IsList = true;
                        dest1.Value = k2f1;
                        dest1.Type = DestinationTypes.Role;
                        destinationSet.Destinations.Add(dest1);
                    }
                    if (activity.SelectSingleNode("Destinations").Attributes["frontend"].Value.ToLower() != "true")
                    {
                        foreach (XmlNode group in activity.SelectNodes("Destinations/Destination[(@type='role') and (Value)]/Value"))
                        {
                            Destination dest = new Destination();
                            // Adds one Role destination per Value child of a role node, each
                            // holding that Value's text as a literal.
                            dest.Value = new K2Field(new ValueTypePart(group.InnerText));
                            dest.Type = DestinationTypes.Role;
                            destinationSet.Destinations.Add(dest);
                        }
                    }
                    else
                    {
                        Destination dest2 = new Destination();
                        // Reads role Value elements at run time, with one list entry per matching
                        // Value, for the same activity display name as the other frontend paths.
                        XmlFieldPart xfp2 = new XmlFieldPart("Process", "WorkflowMetadata", "/ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/Destinations/Destination[(@type='role') and (Value)]/Value", "");
                        xfp2.IsList = true;
                        K2Field k2f2 = new K2Field(xfp2);
                        k2f2.IsList = true;
                        dest2.Value = k2f2;
                        dest2.Type = DestinationTypes.Role;
                        destinationSet.Destinations.Add(dest2);
                    }

                    // However many ORIGINATOR nodes are present, at most one originator
                    // destination is added. Its Type is left at the Destination default.
                    if (activity.SelectSingleNode("Destinations/Destination[(@type='ORIGINATOR')]") != null)
                    {
                        // The value is a WorkflowContextFieldPart for the originator, so the
                        // node's own text and attributes are never read.
                        Destination dest = new Destination();
                        WorkflowContextFieldPart wcfp = new WorkflowContextFieldPart(WorkflowContextProperty.Originator);
                        dest.Value = new K2Field(wcfp);
                        destinationSet.Destinations.Add(dest);
                    }

                    // As with the originator, duplicate ORIGINATORMANAGER nodes still give only
                    // one destination.
                    if (activity.SelectSingleNode("Destinations/Destination[(@type='ORIGINATORMANAGER')]") != null)
                    {
                        // Built the same way as the originator destination, using the
                        // OriginatorManager property of the workflow context.
                        Destination dest = new Destination();
                        WorkflowContextFieldPart wcfp = new WorkflowContextFieldPart(WorkflowContextProperty.OriginatorManager);
                        dest.Value = new K2Field(wcfp);
                        destinationSet.Destinations.Add(dest);
                    }

                    // The data attribute is required and is resolved by _dynamicEvents into a
                    // field part. destinationType is optional, defaults to "user" and is matched
                    // ignoring case. Any other value that is not a DestinationTypes name throws.
                    foreach (XmlNode destNode in activity.SelectNodes("Destinations/Destination[(@type='data')]"))
                    {
                        // Data destinations are added after the fixed kinds and the originator
                        // entries. The set's order therefore follows the order of these blocks
                        // rather than the order of the nodes in the XML.
                        Destination dds = new Destination();
                        // GetResolverValue turns the data attribute text into a single field part,
                        // and the new K2Field wraps that one part.
                        dds.Value = new K2Field(_dynamicEvents.GetResolverValue(destNode.Attributes["data"].Value, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                        // For example, destinationType="GROUP" parses to DestinationTypes.Group
                        // because the last argument makes Enum.Parse ignore case. A missing
                        // attribute gives DestinationTypes.User.
                        dds.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), destNode.Attributes["destinationType"] != null ? destNode.Attributes["destinationType"].Value : "user", true);
                        destinationSet.Destinations.Add(dds);
                    }
                    // SmartObject destinations without a ContextTemplatePlugin/InitData node are
                    // skipped silently.
                    foreach (XmlNode destNode in activity.SelectNodes("Destinations/Destination[(@type='SmartObject')]"))
                    {
                        // Only type exactly "SmartObject" is matched here. The SmartObjectItem
                        // kind is handled only in the DestinationSet branches.
                        Destination destObject = new Destination();
                        // These hold the InitData items. When InitData is absent they stay empty
                        // and no destination is added for this node.
                        string name = "";
                        string displayName = "";
                        string methodName = "";
                        string methodDisplayName = "";
                        // soguid is assigned only inside the InitData branch, which is also the
                        // only place it is read.
                        System.Guid soguid;
                        XmlNode initData = destNode.SelectSingleNode("ContextTemplatePlugin/InitData");
                        if (initData != null)
                        {
                            // InitData is a '|'-separated list: [0] SmartObject GUID, [1] name,
                            // [2] display name, [3] method name, [4] method display name. Fewer
                            // than five items throws, and [0] must parse as a Guid.
                            string[] soinit = initData.InnerText.Split(new char[] { '|' });
                            // The Guid constructor throws a FormatException when the first item is
                            // not GUID text in one of its accepted formats.
                            soguid = new System.Guid(soinit[0]);
                            name = soinit[1];
                            displayName = soinit[2];
                            methodName = soinit[3];
                            methodDisplayName = soinit[4];
                            // The part describes one SmartObject method call: the object's name,
                            // display name and GUID, the method to call, and the server field to
                            // call it on.
                            SmartObjectFieldPart sofp = new SmartObjectFieldPart();
                            sofp.Name = new K2Field(new ValueTypePart(name));
                            sofp.Server = SmartObjectServer.Clone<K2Field>();
                            sofp.DisplayName = new K2Field(new ValueTypePart(displayName));
                            sofp.SmartObjectGuid = soguid;
                            sofp.MethodDisplayName = new K2Field(new ValueTypePart(methodDisplayName));
                            sofp.MethodName = new K2Field(new ValueTypePart(methodName));
                            // Every part starts out as a list method over all items. Only the
                            // eighth InitData item can turn IsListMethod off.
                            sofp.ListType = ListType.All;
                            sofp.IsListMethod = true;
                            // Only when exactly eight items are present is [7] checked. Any value
                            // other than "list", in any letter case, marks the method as returning
                            // a single item.
                            if (soinit.Length == 8 && soinit[7].ToLower() != "list") { sofp.IsListMethod = false; }
                            // retValue stays "None" for a non-list method, because the Return
                            // setting is looked up only when IsListMethod is true. For example,
                            // InitData with eight items whose last item is "item" sets
                            // IsListMethod to false, so Return is never read.
                            string retValue = "None";
                            // This path starts with TemplatePluginData, while the filters below
                            // read ContextTemplatePlugin directly under the destination. A Return
                            // setting counts only for list methods.
                            if (sofp.IsListMethod && destNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return") != null)
                            {
                                retValue = destNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return").InnerText;
                            }
                            // "None" keeps the whole list. Any other SingleItemOption name turns
                            // the field into a single item, so IsList is cleared and
                            // IsListOptionsSet is raised.
                            sofp.SingleItemOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption), retValue, true);
                            if (sofp.SingleItemOption != SingleItemOption.None) { sofp.IsListOptionsSet = true; sofp.IsList = false; }

                            // With the Index option, an Index setting node is required and is
                            // resolved as an expression into SingleItemIndex. A missing node
                            // throws.
                            if (sofp.SingleItemOption == SingleItemOption.Index)
                            {
                                // k2f4 is created empty and filled in place by
                                // GetResolverValueForExpression, which receives it as an argument.
                                // Only afterwards is it stored as SingleItemIndex.
                                K2Field k2f4 = new K2Field();
                                _dynamicEvents.GetResolverValueForExpression(destNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Index").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, k2f4, false, _CurrentEnvironment);
                                sofp.SingleItemIndex = k2f4;
                            }

                            // An Order node also needs OrderProp/Field/Name, which is read without
                            // a check. The direction is matched ignoring case.
                            if (sofp.IsListMethod && destNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order") != null)
                            {
                                // OrderBy and OrderByPropertyName are left unassigned here when
                                // there is no Order node or when the method was marked non-list
                                // above.
                                sofp.OrderBy = (OrderByDirection?)Enum.Parse(typeof(OrderByDirection), destNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order").InnerText, true);
                                sofp.OrderByPropertyName = destNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/OrderProp/Field/Name").InnerText;
                            }

                            #region Filtering Conditions

                            // The MethodFilter is created only when at least one SOFilter exists.
                            // With no filters, sofp.Filter is never assigned here.
                            MethodFilter mf = null;
                            System.Xml.XmlNodeList filters = destNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Filters/SOFilter");
                            if (filters.Count > 0)
                            {
                                mf = new MethodFilter();
                            }
                            // Each SOFilter becomes one FilterValue, preceded by a
                            // FilterOperatorItem when it has a logic operator. For filters A and
                            // B, with an operator only on B, the items end up as A, operator, B.
                            foreach (System.Xml.XmlNode filterNode in filters)
                            {
                                // Every SOFilter must have a LogicOperator node, even an empty
                                // one. A non-empty operator is added before its condition, so the
                                // items alternate between condition and operator, and the first
                                // filter normally has none. FilterOperator and FilterOperation
                                // names are matched with exact case.
                                if (filterNode.SelectSingleNode("LogicOperator").InnerText != "")
                                {
                                    FilterOperatorItem foi = new FilterOperatorItem((FilterOperator)Enum.Parse(typeof(FilterOperator), filterNode.SelectSingleNode("LogicOperator").InnerText));
                                    mf.Items.Add(foi);
                                }
                                FilterValue lv = new FilterValue();
                                SmartObjectPropertyFieldPart spfp = new SmartObjectPropertyFieldPart();
                                // Name is the SmartObject property being filtered. ParentPart
                                // links the property part back to sofp, the method call it
                                // filters.
                                spfp.Name = filterNode.SelectSingleNode("Left/Field/Name").InnerText;
                                spfp.ParentPart = sofp;
                                // Type.GetType resolves the stored type name. A name it cannot
                                // resolve leaves ValueType null and does not throw.
                                spfp.ValueType = Type.GetType(filterNode.SelectSingleNode("Left/Field/Type").InnerText);
                                lv.Left = new K2Field(spfp);
                                lv.Operation = (FilterOperation)Enum.Parse(typeof(FilterOperation), filterNode.SelectSingleNode("Operator").InnerText);
                                // When the right side has an ExpressionField, the whole Right node
                                // is resolved as an expression. Otherwise the Right/Value text is
                                // used as a literal.
                                if (filterNode.SelectSingleNode("Right/ExpressionField") != null)
                                {
                                    // The resolver receives Right's inner XML, which includes the
                                    // ExpressionField element, and writes the resolved expression
                                    // into k2f.
                                    K2Field k2f = new K2Field();
                                    _dynamicEvents.GetResolverValueForExpression(filterNode.SelectSingleNode("Right").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, k2f, false, _CurrentEnvironment);
                                    lv.Right = k2f;
                                }
                                else
                                {
                                    // In this case Right/Value must exist. Its text is stored as a
                                    // literal and is not converted to the property's ValueType
                                    // here.
                                    lv.Right = new K2Field(new ValueTypePart(filterNode.SelectSingleNode("Right/Value").InnerText));
                                }
                                // The condition is appended after any operator item added for the
                                // same SOFilter.
                                mf.Items.Add(lv);
                            }

                            #endregion Filtering Conditions

                            #region Grouiping Conditions

                            System.Xml.XmlNodeList groupings = destNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Groupings/Grouping");

                            // The filter must be assigned before the groupings are read, because
                            // the grouping code writes to sofp.Filter.Groups.
                            if (mf != null)
                            {
                                sofp.Filter = mf;
                            }

                            // The grouping code relies on a filter having been set above.
                            // Groupings present without any SOFilter reach a null Filter. Each
                            // grouping needs integer startIndex and stopIndex attributes.
                            if (groupings.Count > 0)
                            {
                                // Groups is first set to an empty GroupData container, and each
                                // Grouping adds a child GroupData to its Groups list. For example,
                                // groupings 0 to 2 and 4 to 6 give children with Start 0, End 2
                                // and Start 4, End 6.
                                sofp.Filter.Groups = new GroupData();
                                foreach (System.Xml.XmlNode gr in groupings)
                                {
                                    GroupData g = new GroupData();
                                    g.Start = int.Parse(gr.Attributes["startIndex"].Value);
                                    g.End = int.Parse(gr.Attributes["stopIndex"].Value);
                                    sofp.Filter.Groups.Groups.Add(g);
                                }
                            }

                            #endregion Grouiping Conditions

                            #region Input Mapping

                            // Each Input node needs a Value child. Name and Type are read only for
                            // inputs that pass the Text or ExpressionField check below.
                            foreach (System.Xml.XmlNode inputs in destNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Inputs/Input"))
                            {
                                // The Value text is itself XML and is parsed here, so text that is
                                // not well-formed XML throws. Inputs whose parsed value has
                                // neither a Text nor an ExpressionField child are skipped.
                                XElement x = XElement.Parse(inputs.SelectSingleNode("Value").InnerText);

                                if (x.Element("Text") != null || x.Element("ExpressionField") != null)
                                {
                                    K2Field k2f = new K2Field();
                                    // The empty K2Field assigned just above is discarded. GetValue
                                    // parses the same Value text and returns the field that
                                    // becomes the input's single value.
                                    k2f = _dynamicEvents.GetValue(inputs.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    // The input is given a one-element array holding the resolved
                                    // field.
                                    SourceCode.Workflow.Design.Input inp = new SourceCode.Workflow.Design.Input(inputs.SelectSingleNode("Name").InnerText, new K2Field[] { k2f });
                                    inp.Type = inputs.SelectSingleNode("Type").InnerText;
                                    // Inputs are keyed by name, so a later Input with the same
                                    // name replaces an earlier one.
                                    sofp.Properties.Inputs[inputs.SelectSingleNode("Name").InnerText] = inp;
                                }
                            }

                            #endregion Input Mapping

                            #region Output Mapping

                            // The data attribute is split on '~' and its third segment names the
                            // returned property. For example, "a~b~Email" selects "Email". Fewer
                            // than three segments throws.
                            string[] sponame = destNode.Attributes["data"].Value.Split(new char[] { '~' });
                            Return ret = new Return(sponame[2]);
                            ret.Type = "Text";
                            // The property is registered both as a selected return and as a
                            // property, each typed as Text. Properties.Add is used, so adding the
                            // same name twice depends on that collection's duplicate handling.
                            sofp.Properties.Returns[sponame[2]] = ret;
                            // IsSelected is set through the indexer after storing, so it applies
                            // to the entry now held under that name.
                            sofp.Properties.Returns[sponame[2]].IsSelected = true;
                            Property p = new Property();
                            p.Name = sponame[2];
                            p.DisplayName = sponame[2];
                            p.Type = "Text";
                            sofp.Properties.Properties.Add(sponame[2], p);

                            // k2s holds sofp as its only part.
                            K2Field k2s = new K2Field(sofp);
                            // This marks the field as a list even when the SingleItemOption above
                            // cleared IsList on the part.
                            k2s.IsList = true;

                            #endregion Output Mapping

                            // Flat SmartObject destinations are always typed User. The
                            // destinationType attribute is not read here, unlike the SmartObject
                            // handling in the DestinationSet branches.
                            destObject.Value = k2s;
                            destObject.Type = DestinationTypes.User;
                            destinationSet.Destinations.Add(destObject);
                        }
                    }

                    // The set is added once every kind has been processed. Even a set left with no
                    // destinations, for example when every SmartObject node lacks InitData, is
                    // still added.
                    destinationRule.DestinationSets.Add(destinationSet);
                    // All branches give the rule the same slot count, parsed from the activity's
                    // Slots node at the start. A missing or non-numeric Slots node throws before
                    // any destination is built.
                    destinationRule.Slots = new K2Field(new ValueTypePart(slots));
                    destinationRule.SingleInstance = false;
                    // Assigning the rule here does not end the method. The DestinationSet checks
                    // below still run and may replace this rule.
                    newActivity.DestinationRule = destinationRule;
                }

                // This branch runs after the block above, not instead of it, whenever the activity
                // has zero or one DestinationSet node. When that set holds at least one
                // Destination, the assignment near the end of its loop replaces any rule the block
                // above already put on newActivity. With no DestinationSet at all, the loop body
                // never runs and the earlier rule stays.
                if (activity.SelectNodes("Destinations/DestinationSet").Count <= 1)
                {
                    // singleSetRule is built fresh even when the block above produced a rule. It
                    // reaches newActivity only if the loop below runs at least once.
                    SimpleDestinationRule singleSetRule = new SimpleDestinationRule();
                    singleSetRule.ResolveQueuesToUsers = true;
                    // The lone set is named "Default", as in the flat block. On this path the
                    // DestinationSet's Name and Rule nodes, if present, are not read.
                    DestinationSet defaultSet = new DestinationSet("Default");
                    // With zero DestinationSet nodes this selects nothing. With one set, every
                    // Destination child is visited in document order, so unlike the flat block,
                    // the order of destinations follows the XML.
                    foreach (XmlNode setDestNode in activity.SelectNodes("Destinations/DestinationSet/Destination"))
                    {
                        // A destination with a Value child uses that child's text. Otherwise a
                        // deep copy of the destination node stands in for it, so its full inner
                        // text is used.
                        XmlNode valueNode = setDestNode.SelectSingleNode("Value");
                        if (valueNode == null)
                        {
                            valueNode = setDestNode.CloneNode(true);
                        }

                        // Every destination in a set must carry a type attribute, or this lookup
                        // throws. Types not listed here, such as SmartObject, are ignored by the
                        // switch.
                        switch (setDestNode.Attributes["type"].Value)
                        {
                            // Case labels compare the type attribute with exact case, so "User" or
                            // "GROUP" match no case and add nothing in this switch.
                            case "user":
                                {
                                    Destination dest = new Destination();
                                    // For a node with several Value children only the first one is
                                    // used, since SelectSingleNode returns the first match. The
                                    // flat block instead adds one destination per Value.
                                    dest.Value = new K2Field(new ValueTypePart(valueNode.InnerText));
                                    dest.Type = DestinationTypes.User;
                                    defaultSet.Destinations.Add(dest);
                                    break;
                                }
                            case "group":
                                {
                                    Destination dest = new Destination();
                                    dest.Value = new K2Field(new ValueTypePart(valueNode.InnerText));
                                    dest.Type = DestinationTypes.Group;
                                    defaultSet.Destinations.Add(dest);
                                    break;
                                }
                            case "role":
                                {
                                    Destination dest = new Destination();
                                    dest.Value = new K2Field(new ValueTypePart(valueNode.InnerText));
                                    dest.Type = DestinationTypes.Role;
                                    defaultSet.Destinations.Add(dest);
                                    break;
                                }
                            // Each ORIGINATOR node here adds its own destination, so two such
                            // nodes in the set give two originator destinations, unlike in the
                            // flat block.
                            case "ORIGINATOR":
                                {
                                    Destination dest = new Destination();
                                    WorkflowContextFieldPart wcfp = new WorkflowContextFieldPart(WorkflowContextProperty.Originator);
                                    dest.Value = new K2Field(wcfp);
                                    defaultSet.Destinations.Add(dest);
                                    break;
                                }
                            case "ORIGINATORMANAGER":
                                {
                                    Destination dest = new Destination();
                                    WorkflowContextFieldPart wcfp = new WorkflowContextFieldPart(WorkflowContextProperty.OriginatorManager);
                                    dest.Value = new K2Field(wcfp);
                                    defaultSet.Destinations.Add(dest);
                                    break;
                                }
                            // Resolved as in the flat block, with GetResolverValue on the data
                            // attribute and an optional, case-insensitive destinationType that
                            // defaults to user.
                            case "data":
                                {
                                    Destination dest = new Destination();
                                    dest.Value = new K2Field(_dynamicEvents.GetResolverValue(setDestNode.Attributes["data"].Value, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                    dest.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), setDestNode.Attributes["destinationType"] != null ? setDestNode.Attributes["destinationType"].Value : "user", true);
                                    defaultSet.Destinations.Add(dest);
                                    break;
                                }
                            case "Expression":
                                {
                                    Destination dest = new Destination();
                                    // The expression result is written into dest.Value in place,
                                    // so this relies on a new Destination already holding a usable
                                    // Value instance. Type is not set for expression or
                                    // inline-function destinations.
                                    _dynamicEvents.GetResolverValueForExpression(setDestNode.SelectSingleNode("ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, dest.Value, false, _CurrentEnvironment);
                                    defaultSet.Destinations.Add(dest);
                                    break;
                                }
                            case "InlineFunction":
                                {
                                    Destination dest = new Destination();
                                    // The empty last argument is what destinations pass to this
                                    // helper, while rule conditions pass "Left" or "Right". The
                                    // helper's result becomes the destination value directly, and
                                    // Type is left unset.
                                    dest.Value = SetInlineFunctionFieldPartValue(setDestNode, newProcess, newActivity, "");
                                    defaultSet.Destinations.Add(dest);
                                    break;
                                }
                            case "SmartObjectItem":
                                {
                                    Destination dest = new Destination();
                                    // Here destinationType is required, and its matching is
                                    // case-sensitive. "group" maps to Group, "queue" maps to Role,
                                    // and anything else maps to User.
                                    if (string.Equals(setDestNode.Attributes["destinationType"].Value, "group"))
                                    {
                                        dest.Type = DestinationTypes.Group;
                                        // DynamicTypeForDestinationItem and ResolveUserGroup are
                                        // shared state on _dynamicEvents that GetValue reads. They
                                        // are set just before the call and reset after it, so
                                        // later resolutions are not affected. The reset must stay
                                        // after the Add, and the same order must be kept in the
                                        // named-set loop.
                                        _dynamicEvents.DynamicTypeForDestinationItem = "Group";
                                    }
                                    else if (string.Equals(setDestNode.Attributes["destinationType"].Value, "queue"))
                                    {
                                        dest.Type = DestinationTypes.Role;
                                        _dynamicEvents.DynamicTypeForDestinationItem = "Role";
                                    }
                                    else
                                    {
                                        dest.Type = DestinationTypes.User;
                                        _dynamicEvents.DynamicTypeForDestinationItem = "User";
                                    }
                                    if (_dynamicEvents != null)
                                    {
                                        _dynamicEvents.ResolveUserGroup = true;
                                    }
                                    // GetValue is called on the data attribute while both flags
                                    // are set, and its result replaces dest.Value.
                                    dest.Value = _dynamicEvents.GetValue(setDestNode.Attributes["data"].Value, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                    if (_dynamicEvents != null)
                                    {
                                        _dynamicEvents.ResolveUserGroup = false;
                                    }
                                    defaultSet.Destinations.Add(dest);
                                    _dynamicEvents.DynamicTypeForDestinationItem = string.Empty;
                                    break;
                                }
                        }

                        // Each SmartObject destination is handled here, on its own pass of the loop.
                        // SmartObject nodes fall through the switch without a match, so this block
                        // is the only place they are handled.
                        if (setDestNode.Attributes["type"].Value == "SmartObject")
                        {
                            // soNode is the same node as setDestNode. The SmartObject build below
                            // follows the flat block, except for the differences noted in its
                            // comments.
                            XmlNode soNode = setDestNode;
                            Destination soDest = new Destination();
                            string soName = "";
                            string soDisplayName = "";
                            string soMethodName = "";
                            string soMethodDisplayName = "";
                            System.Guid soGuid;
                            // Without InitData nothing is added for this node, and this pass of
                            // the loop continues to the rule assignment below.
                            XmlNode soInitData = soNode.SelectSingleNode("ContextTemplatePlugin/InitData");
                            if (soInitData != null)
                            {
                                // Items are split on '|' as in the flat block, and at least five
                                // are needed. The item count also decides below whether [7] is
                                // checked and whether DoSPWrapping is used.
                                string[] soInit = soInitData.InnerText.Split(new char[] { '|' });
                                soGuid = new System.Guid(soInit[0]);
                                soName = soInit[1];
                                soDisplayName = soInit[2];
                                soMethodName = soInit[3];
                                soMethodDisplayName = soInit[4];
                                SmartObjectFieldPart soPart = new SmartObjectFieldPart();
                                soPart.Name = new K2Field(new ValueTypePart(soName));
                                soPart.Server = SmartObjectServer.Clone<K2Field>();
                                soPart.DisplayName = new K2Field(new ValueTypePart(soDisplayName));
                                soPart.SmartObjectGuid = soGuid;
                                soPart.MethodDisplayName = new K2Field(new ValueTypePart(soMethodDisplayName));
                                soPart.MethodName = new K2Field(new ValueTypePart(soMethodName));
                                soPart.ListType = ListType.All;
                                soPart.IsListMethod = true;
                                // This copy checks [7] whenever eight or more items exist, while
                                // the other two SmartObject blocks require exactly eight.
                                if (soInit.Length >= 8 && soInit[7].ToLower() != "list") { soPart.IsListMethod = false; }
                                string returnOption = "None";
                                // Here Return, Index, Order and OrderProp are read from
                                // ContextTemplatePlugin directly under the destination.
                                if (soPart.IsListMethod && soNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Return") != null)
                                {
                                    // With eight or more items and [7] other than "list", this
                                    // block is skipped. Return then stays "None", so the Index and
                                    // Order handling that depends on it is skipped as well.
                                    returnOption = soNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Return").InnerText;
                                }
                                // The text "none", in any letter case, keeps the full list. A name
                                // outside SingleItemOption makes Enum.Parse throw.
                                soPart.SingleItemOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption), returnOption, true);
                                if (soPart.SingleItemOption != SingleItemOption.None) { soPart.IsListOptionsSet = true; soPart.IsList = false; }

                                if (soPart.SingleItemOption == SingleItemOption.Index)
                                {
                                    K2Field indexField = new K2Field();
                                    _dynamicEvents.GetResolverValueForExpression(soNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Index").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, indexField, false, _CurrentEnvironment);
                                    soPart.SingleItemIndex = indexField;
                                }

                                if (soPart.IsListMethod && soNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Order") != null)
                                {
                                    soPart.OrderBy = (OrderByDirection?)Enum.Parse(typeof(OrderByDirection), soNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/Order").InnerText, true);
                                    soPart.OrderByPropertyName = soNode.SelectSingleNode("ContextTemplatePlugin/UserData/Settings/OrderProp/Field/Name").InnerText;
                                }

                                // Filters and groupings follow the same rules as in the flat
                                // block. Items alternate between condition and operator, and the
                                // filter is set before groupings are added to it.
                                MethodFilter soFilter = null;
                                System.Xml.XmlNodeList soFilters = soNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Filters/SOFilter");
                                if (soFilters.Count > 0)
                                {
                                    soFilter = new MethodFilter();
                                }
                                foreach (System.Xml.XmlNode filterNode in soFilters)
                                {
                                    if (filterNode.SelectSingleNode("LogicOperator").InnerText != "")
                                    {
                                        FilterOperatorItem operatorItem = new FilterOperatorItem((FilterOperator)Enum.Parse(typeof(FilterOperator), filterNode.SelectSingleNode("LogicOperator").InnerText));
                                        soFilter.Items.Add(operatorItem);
                                    }
                                    FilterValue filterValue = new FilterValue();
                                    SmartObjectPropertyFieldPart propertyPart = new SmartObjectPropertyFieldPart();
                                    propertyPart.Name = filterNode.SelectSingleNode("Left/Field/Name").InnerText;
                                    propertyPart.ParentPart = soPart;
                                    propertyPart.ValueType = Type.GetType(filterNode.SelectSingleNode("Left/Field/Type").InnerText);
                                    filterValue.Left = new K2Field(propertyPart);
                                    filterValue.Operation = (FilterOperation)Enum.Parse(typeof(FilterOperation), filterNode.SelectSingleNode("Operator").InnerText);
                                    if (filterNode.SelectSingleNode("Right/ExpressionField") != null)
                                    {
                                        K2Field rightField = new K2Field();
                                        _dynamicEvents.GetResolverValueForExpression(filterNode.SelectSingleNode("Right").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, rightField, false, _CurrentEnvironment);
                                        filterValue.Right = rightField;
                                    }
                                    else
                                    {
                                        filterValue.Right = new K2Field(new ValueTypePart(filterNode.SelectSingleNode("Right/Value").InnerText));
                                    }
                                    soFilter.Items.Add(filterValue);
                                }

                                System.Xml.XmlNodeList soGroupings = soNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Groupings/Grouping");
                                if (soFilter != null)
                                {
                                    soPart.Filter = soFilter;
                                }
                                if (soGroupings.Count > 0)
                                {
                                    soPart.Filter.Groups = new GroupData();
                                    foreach (System.Xml.XmlNode groupingNode in soGroupings)
                                    {
                                        GroupData groupData = new GroupData();
                                        groupData.Start = int.Parse(groupingNode.Attributes["startIndex"].Value);
                                        groupData.End = int.Parse(groupingNode.Attributes["stopIndex"].Value);
                                        soPart.Filter.Groups.Groups.Add(groupData);
                                    }
                                }

                                foreach (System.Xml.XmlNode inputNode in soNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Inputs/Input"))
                                {
                                    // The Value text is parsed as XML only to check for a Text or
                                    // ExpressionField child. GetValue receives the original
                                    // unparsed text.
                                    XElement inputValue = XElement.Parse(inputNode.SelectSingleNode("Value").InnerText);
                                    if (inputValue.Element("Text") != null || inputValue.Element("ExpressionField") != null)
                                    {
                                        K2Field inputField = new K2Field();
                                        inputField = _dynamicEvents.GetValue(inputNode.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                        SourceCode.Workflow.Design.Input input = new SourceCode.Workflow.Design.Input(inputNode.SelectSingleNode("Name").InnerText, new K2Field[] { inputField });
                                        input.Type = inputNode.SelectSingleNode("Type").InnerText;
                                        soPart.Properties.Inputs[inputNode.SelectSingleNode("Name").InnerText] = input;
                                    }
                                }

                                // Only the third '~' segment of the data attribute is used. It
                                // becomes both the selected return and a Text property of the same
                                // name.
                                string[] returnName = soNode.Attributes["data"].Value.Split(new char[] { '~' });
                                Return soReturn = new Return(returnName[2]);
                                soReturn.Type = "Text";
                                soPart.Properties.Returns[returnName[2]] = soReturn;
                                soPart.Properties.Returns[returnName[2]].IsSelected = true;
                                Property soProperty = new Property();
                                soProperty.Name = returnName[2];
                                soProperty.DisplayName = returnName[2];
                                soProperty.Type = "Text";
                                soPart.Properties.Properties.Add(returnName[2], soProperty);

                                K2Field soValue = new K2Field();
                                // soValue starts as an empty list field. The wrapping branch may
                                // replace it, while the other branch adds soPart as its only part.
                                soValue.IsList = true;
                                // More than nine InitData items route the part through
                                // DoSPWrapping with the destination's destinationType, which must
                                // then be present. Otherwise the part is added to a list field
                                // directly.
                                if (soInit.Length > 9)
                                {
                                    // For example, InitData with ten '|'-separated items has
                                    // Length 10, which is more than nine. DoSPWrapping then
                                    // receives the whole soInit array, the destinationType text,
                                    // the empty list field and the built part, and its return
                                    // value becomes soValue.
                                    soValue = DoSPWrapping(newActivity, xmlInputData, soInit, soNode.Attributes["destinationType"].Value, soValue, soPart);
                                }
                                else
                                {
                                    soValue.Parts.Add(soPart);
                                    // IsList is set on the field again after the part is added, so
                                    // the field is a list even when a single-item Return option
                                    // cleared IsList on the part.
                                    soValue.IsList = true;
                                }

                                soDest.Value = soValue;
                                // The type is parsed ignoring case and defaults to "user" when the
                                // attribute is absent.
                                soDest.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), soNode.Attributes["destinationType"] != null ? soNode.Attributes["destinationType"].Value : "user", true);
                                defaultSet.Destinations.Add(soDest);
                            }
                        }

                        // These steps sit inside the per-destination loop, so they run once
                        // for every destination in the set. The defaultSet is added to the rule
                        // only on the first pass, and the rule is assigned again on each pass.
                        if (singleSetRule.DestinationSets.Count == 0)
                        {
                            singleSetRule.DestinationSets.Add(defaultSet);
                        }
                        singleSetRule.Slots = new K2Field(new ValueTypePart(slots));
                        singleSetRule.SingleInstance = false;
                        newActivity.DestinationRule = singleSetRule;
                    }
                }
                else
                {
                    // Reached only with two or more DestinationSet nodes. This branch always
                    // assigns multiSetRule at its end, so any rule set by the flat block above is
                    // replaced.
                    SimpleDestinationRule multiSetRule = new SimpleDestinationRule();
                    multiSetRule.ResolveQueuesToUsers = true;
                    // Sets are added in document order, one DestinationSet per node, each with its
                    // own conditions and destinations.
                    foreach (XmlNode setNode in activity.SelectNodes("Destinations/DestinationSet"))
                    {
                        // Each set needs a Name node, which becomes the set's name. The conditions
                        // go into the SimpleRule the set already owns.
                        DestinationSet namedSet = new DestinationSet(setNode.SelectSingleNode("Name").InnerText);
                        // setRule refers to namedSet.Rule, so adding expressions to it changes the
                        // set's own rule. No new SimpleRule is assigned.
                        SimpleRule setRule = namedSet.Rule;

                        foreach (XmlNode ruleNode in setNode.SelectNodes("Rule"))
                        {
                            // Each Rule needs a BoolOp node, even an empty one. A non-empty BoolOp
                            // adds a logical operator before this rule's comparison, so the first
                            // rule normally leaves it empty. LogicalOperator names are matched
                            // with exact case.
                            if (ruleNode.SelectSingleNode("BoolOp").InnerText != "")
                            {
                                // The operator is stored as its own ExpressionLevelPair ahead of
                                // the comparison. For two Rule nodes, where only the second has a
                                // non-empty BoolOp, Expressions ends as comparison, operator,
                                // comparison.
                                LogicalOperator logicalOperator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), ruleNode.SelectSingleNode("BoolOp").InnerText);
                                setRule.Expressions.Add(new ExpressionLevelPair(logicalOperator));
                            }

                            // One ComparisonExpression is built per Rule node, with Left, Operator
                            // and Right filled in below.
                            ComparisonExpression comparison = new ComparisonExpression();
                            K2Field leftField = null;
                            // LeftField is '~'-separated, and its second segment picks the source.
                            // For example, "x~SmartObjects~y" uses the SmartObject builder. Values
                            // with no '~' throw, and unknown sources fall to the general resolver.
                            string[] leftParts = ruleNode.SelectSingleNode("LeftField").InnerText.Split(new char[] { '~' });
                            // Only the second segment is switched on, with exact case. The whole
                            // split array is handed to the SmartObject helper together with the
                            // Rule node.
                            switch (leftParts[1])
                            {
                                case "SmartObjects":
                                    leftField = SetSmartObjectFieldPartValue(leftParts, ruleNode, newProcess, newActivity, "Left");
                                    break;
                                case "InlineFunctions":
                                    leftField = SetInlineFunctionFieldPartValue(ruleNode, newProcess, newActivity, "Left");
                                    break;
                                case "ExpressionBuilder":
                                    leftField = new K2Field();
                                    // Expression sources read their definition from
                                    // LeftFieldPluginData under the Rule, and the resolver writes
                                    // it into the new leftField in place.
                                    _dynamicEvents.GetResolverValueForExpression(ruleNode.SelectSingleNode("LeftFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, leftField, false, _CurrentEnvironment);
                                    break;
                                default:
                                    // The general resolver receives the complete LeftField text,
                                    // not a single segment of it.
                                    leftField = new K2Field(_dynamicEvents.GetResolverValue(ruleNode.SelectSingleNode("LeftField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                    break;
                            }

                            K2Field rightField = null;
                            // RightField needs a type attribute. "drop" means a field reference
                            // resolved like the left side, and any other type is taken as a
                            // literal value.
                            if (ruleNode.SelectSingleNode("RightField").Attributes["type"].Value == "drop")
                            {
                                // Uses the same source switch as the left side, with
                                // RightFieldPluginData for expressions and "Right" passed to the
                                // helpers.
                                string[] rightParts = ruleNode.SelectSingleNode("RightField").InnerText.Split(new char[] { '~' });
                                switch (rightParts[1])
                                {
                                    case "SmartObjects":
                                        rightField = SetSmartObjectFieldPartValue(rightParts, ruleNode, newProcess, newActivity, "Right");
                                        break;
                                    case "InlineFunctions":
                                        rightField = SetInlineFunctionFieldPartValue(ruleNode, newProcess, newActivity, "Right");
                                        break;
                                    case "ExpressionBuilder":
                                        rightField = new K2Field();
                                        _dynamicEvents.GetResolverValueForExpression(ruleNode.SelectSingleNode("RightFieldPluginData/ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, rightField, false, _CurrentEnvironment);
                                        break;
                                    default:
                                        rightField = new K2Field(_dynamicEvents.GetResolverValue(ruleNode.SelectSingleNode("RightField").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                                        break;
                                }
                            }
                            else
                            {
                                // A literal right side keeps the raw RightField text as a
                                // ValueTypePart, so "5" is stored as the string "5" before
                                // GetFieldType receives both fields.
                                rightField = new K2Field(new ValueTypePart(ruleNode.SelectSingleNode("RightField").InnerText));
                            }

                            // Both fields are passed by reference and may be replaced, so they are
                            // read for the comparison only after this call.
                            GetFieldType(ref rightField, ref leftField, ruleNode.SelectSingleNode("LeftField").InnerText);
                            // ValueExpression wraps leftField as it stands after GetFieldType,
                            // which may have replaced it.
                            comparison.Left = new ValueExpression(leftField);
                            // ComparisonOperator names are matched with exact case.
                            comparison.Operator = (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), ruleNode.SelectSingleNode("FieldOperator").InnerText);
                            comparison.Right = new ValueExpression(rightField);
                            // The comparison is appended after any operator added above for the
                            // same Rule.
                            setRule.Expressions.Add(new ExpressionLevelPair(comparison));
                        }

                        // In named sets every fixed user, group and role value is stored as a
                        // one-part list field, unlike the single default set, which uses plain
                        // fields.
                        foreach (XmlNode userNode in setNode.SelectNodes("Destination[(not(@type) or @type='user') and not(Value)]"))
                        {
                            // Named-set destinations are added by kind in a fixed order: users,
                            // user Values, groups, group Values, roles, role Values, originator,
                            // manager, expressions, inline functions, data, SmartObjectItem, then
                            // SmartObject. Each fixed user is a K2Field with one ValueTypePart and
                            // IsList set to true.
                            Destination dest = new Destination();
                            K2Field field = new K2Field();
                            ValueTypePart part = new ValueTypePart();
                            part.Value = userNode.InnerText;
                            field.Parts.Add(part);
                            field.IsList = true;
                            dest.Value = field;
                            dest.Type = DestinationTypes.User;
                            namedSet.Destinations.Add(dest);
                        }

                        // Value children of user nodes are taken one per Value, as in the flat
                        // block's literal mode, but each is wrapped in a one-part list field.
                        foreach (XmlNode userNode in setNode.SelectNodes("Destination[(not(@type) or @type='user') and (Value)]/Value"))
                        {
                            Destination dest = new Destination();
                            K2Field field = new K2Field();
                            ValueTypePart part = new ValueTypePart();
                            part.Value = userNode.InnerText;
                            field.Parts.Add(part);
                            field.IsList = true;
                            dest.Value = field;
                            dest.Type = DestinationTypes.User;
                            namedSet.Destinations.Add(dest);
                        }

                        // Group nodes are filtered by resolver as in the flat block. The role
                        // loops below have no resolver filter.
                        foreach (XmlNode groupNode in setNode.SelectNodes("Destination[(@type='group') and ((not(@resolver)) or @resolver='K2') and not(Value)]"))
                        {
                            Destination dest = new Destination();
                            K2Field field = new K2Field();
                            ValueTypePart part = new ValueTypePart();
                            part.Value = groupNode.InnerText;
                            field.Parts.Add(part);
                            field.IsList = true;
                            dest.Value = field;
                            dest.Type = DestinationTypes.Group;
                            namedSet.Destinations.Add(dest);
                        }

                        foreach (XmlNode groupNode in setNode.SelectNodes("Destination[(@type='group') and ((not(@resolver)) or @resolver='K2') and (Value)]/Value"))
                        {
                            Destination dest = new Destination();
                            K2Field field = new K2Field();
                            ValueTypePart part = new ValueTypePart();
                            part.Value = groupNode.InnerText;
                            field.Parts.Add(part);
                            field.IsList = true;
                            dest.Value = field;
                            dest.Type = DestinationTypes.Group;
                            namedSet.Destinations.Add(dest);
                        }

                        foreach (XmlNode roleNode in setNode.SelectNodes("Destination[(@type='role') and not(Value)]"))
                        {
                            Destination dest = new Destination();
                            K2Field field = new K2Field();
                            ValueTypePart part = new ValueTypePart();
                            part.Value = roleNode.InnerText;
                            field.Parts.Add(part);
                            field.IsList = true;
                            dest.Value = field;
                            dest.Type = DestinationTypes.Role;
                            namedSet.Destinations.Add(dest);
                        }

                        foreach (XmlNode roleNode in setNode.SelectNodes("Destination[(@type='role') and (Value)]/Value"))
                        {
                            Destination dest = new Destination();
                            K2Field field = new K2Field();
                            ValueTypePart part = new ValueTypePart();
                            part.Value = roleNode.InnerText;
                            field.Parts.Add(part);
                            field.IsList = true;
                            dest.Value = field;
                            dest.Type = DestinationTypes.Role;
                            namedSet.Destinations.Add(dest);
                        }

                        // As in the flat block, a set gets at most one originator destination,
                        // whatever the number of ORIGINATOR nodes it holds.
                        if (setNode.SelectSingleNode("Destination[(@type='ORIGINATOR')]") != null)
                        {
                            Destination dest = new Destination();
                            WorkflowContextFieldPart wcfp = new WorkflowContextFieldPart(WorkflowContextProperty.Originator);
                            dest.Value = new K2Field(wcfp);
                            namedSet.Destinations.Add(dest);
                        }

                        // At most one originator-manager destination is added per set, built from
                        // the OriginatorManager workflow context property.
                        if (setNode.SelectSingleNode("Destination[(@type='ORIGINATORMANAGER')]") != null)
                        {
                            Destination dest = new Destination();
                            WorkflowContextFieldPart wcfp = new WorkflowContextFieldPart(WorkflowContextProperty.OriginatorManager);
                            dest.Value = new K2Field(wcfp);
                            namedSet.Destinations.Add(dest);
                        }

                        // The expression result is written into the Destination's existing Value,
                        // as in the single-set branch.
                        foreach (XmlNode expressionNode in setNode.SelectNodes("Destination[(@type='Expression')]"))
                        {
                            Destination dest = new Destination();
                            _dynamicEvents.GetResolverValueForExpression(expressionNode.SelectSingleNode("ContextTemplatePlugin/UserData").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, dest.Value, false, _CurrentEnvironment);
                            namedSet.Destinations.Add(dest);
                        }

                        // InlineFunction destinations call the helper with an empty side argument
                        // and leave Type unset, as in the single-set branch.
                        foreach (XmlNode functionNode in setNode.SelectNodes("Destination[(@type='InlineFunction')]"))
                        {
                            Destination dest = new Destination();
                            dest.Value = SetInlineFunctionFieldPartValue(functionNode, newProcess, newActivity, "");
                            namedSet.Destinations.Add(dest);
                        }

                        // Data destinations use the same resolution and the same destinationType
                        // default as the other branches.
                        foreach (XmlNode dataNode in setNode.SelectNodes("Destination[(@type='data')]"))
                        {
                            Destination dest = new Destination();
                            dest.Value = new K2Field(_dynamicEvents.GetResolverValue(dataNode.Attributes["data"].Value, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, _CurrentEnvironment));
                            dest.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), dataNode.Attributes["destinationType"] != null ? dataNode.Attributes["destinationType"].Value : "user", true);
                            namedSet.Destinations.Add(dest);
                        }

                        // SmartObjectItem destinations use the same flag sequence as the
                        // single-set branch: set DynamicTypeForDestinationItem and
                        // ResolveUserGroup, call GetValue, clear ResolveUserGroup, add the
                        // destination, then clear the type.
                        foreach (XmlNode itemNode in setNode.SelectNodes("Destination[(@type='SmartObjectItem')]"))
                        {
                            Destination dest = new Destination();
                            // For example, destinationType "Group" with a capital G matches
                            // neither test and produces a User destination with
                            // DynamicTypeForDestinationItem "User".
                            if (string.Equals(itemNode.Attributes["destinationType"].Value, "group"))
                            {
                                dest.Type = DestinationTypes.Group;
                                _dynamicEvents.DynamicTypeForDestinationItem = "Group";
                            }
                            else if (string.Equals(itemNode.Attributes["destinationType"].Value, "queue"))
                            {
                                dest.Type = DestinationTypes.Role;
                                _dynamicEvents.DynamicTypeForDestinationItem = "Role";
                            }
                            else
                            {
                                dest.Type = DestinationTypes.User;
                                _dynamicEvents.DynamicTypeForDestinationItem = "User";
                            }
                            if (_dynamicEvents != null)
                            {
                                _dynamicEvents.ResolveUserGroup = true;
                            }
                            dest.Value = _dynamicEvents.GetValue(itemNode.Attributes["data"].Value, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                            if (_dynamicEvents != null)
                            {
                                _dynamicEvents.ResolveUserGroup = false;
                            }
                            namedSet.Destinations.Add(dest);
                            _dynamicEvents.DynamicTypeForDestinationItem = string.Empty;
                        }

                        // Named-set SmartObject destinations read Return, Index, Order and
                        // OrderProp under TemplatePluginData, like the flat block, and check [7]
                        // only with exactly eight items. The rest follows the single-set block,
                        // including the DoSPWrapping route and the parsed destinationType.
                        foreach (XmlNode soNode in setNode.SelectNodes("Destination[(@type='SmartObject')]"))
                        {
                            Destination soDest = new Destination();
                            string soName = "";
                            string soDisplayName = "";
                            string soMethodName = "";
                            string soMethodDisplayName = "";
                            System.Guid soGuid;
                            XmlNode soInitData = soNode.SelectSingleNode("ContextTemplatePlugin/InitData");
                            if (soInitData != null)
                            {
                                string[] soInit = soInitData.InnerText.Split(new char[] { '|' });
                                soGuid = new System.Guid(soInit[0]);
                                soName = soInit[1];
                                soDisplayName = soInit[2];
                                soMethodName = soInit[3];
                                soMethodDisplayName = soInit[4];
                                SmartObjectFieldPart soPart = new SmartObjectFieldPart();
                                soPart.Name = new K2Field(new ValueTypePart(soName));
                                soPart.Server = SmartObjectServer.Clone<K2Field>();
                                soPart.DisplayName = new K2Field(new ValueTypePart(soDisplayName));
                                soPart.SmartObjectGuid = soGuid;
                                soPart.MethodDisplayName = new K2Field(new ValueTypePart(soMethodDisplayName));
                                soPart.MethodName = new K2Field(new ValueTypePart(soMethodName));
                                soPart.ListType = ListType.All;
                                soPart.IsListMethod = true;
                                if (soInit.Length == 8 && soInit[7].ToLower() != "list") { soPart.IsListMethod = false; }
                                string returnOption = "None";
                                if (soPart.IsListMethod && soNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return") != null)
                                {
                                    returnOption = soNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Return").InnerText;
                                }
                                // When IsListMethod is false, returnOption stays "None", so
                                // IsListOptionsSet is not raised and IsList is not cleared on the
                                // part.
                                soPart.SingleItemOption = (SingleItemOption)Enum.Parse(typeof(SingleItemOption), returnOption, true);
                                if (soPart.SingleItemOption != SingleItemOption.None) { soPart.IsListOptionsSet = true; soPart.IsList = false; }

                                if (soPart.SingleItemOption == SingleItemOption.Index)
                                {
                                    K2Field indexField = new K2Field();
                                    _dynamicEvents.GetResolverValueForExpression(soNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Index").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, indexField, false, _CurrentEnvironment);
                                    soPart.SingleItemIndex = indexField;
                                }

                                if (soPart.IsListMethod && soNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order") != null)
                                {
                                    soPart.OrderBy = (OrderByDirection?)Enum.Parse(typeof(OrderByDirection), soNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/Order").InnerText, true);
                                    soPart.OrderByPropertyName = soNode.SelectSingleNode("TemplatePluginData/ContextTemplatePlugin/UserData/Settings/OrderProp/Field/Name").InnerText;
                                }

                                MethodFilter soFilter = null;
                                // Filters are still read from ContextTemplatePlugin directly under
                                // the destination, while the settings above came from
                                // TemplatePluginData.
                                System.Xml.XmlNodeList soFilters = soNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Filters/SOFilter");
                                if (soFilters.Count > 0)
                                {
                                    soFilter = new MethodFilter();
                                }
                                foreach (System.Xml.XmlNode filterNode in soFilters)
                                {
                                    if (filterNode.SelectSingleNode("LogicOperator").InnerText != "")
                                    {
                                        FilterOperatorItem operatorItem = new FilterOperatorItem((FilterOperator)Enum.Parse(typeof(FilterOperator), filterNode.SelectSingleNode("LogicOperator").InnerText));
                                        soFilter.Items.Add(operatorItem);
                                    }
                                    FilterValue filterValue = new FilterValue();
                                    SmartObjectPropertyFieldPart propertyPart = new SmartObjectPropertyFieldPart();
                                    propertyPart.Name = filterNode.SelectSingleNode("Left/Field/Name").InnerText;
                                    propertyPart.ParentPart = soPart;
                                    propertyPart.ValueType = Type.GetType(filterNode.SelectSingleNode("Left/Field/Type").InnerText);
                                    filterValue.Left = new K2Field(propertyPart);
                                    filterValue.Operation = (FilterOperation)Enum.Parse(typeof(FilterOperation), filterNode.SelectSingleNode("Operator").InnerText);
                                    if (filterNode.SelectSingleNode("Right/ExpressionField") != null)
                                    {
                                        // As in the other two SmartObject blocks, the Right
                                        // inner XML is passed to the expression resolver.
                                        K2Field rightValue = new K2Field();
                                        _dynamicEvents.GetResolverValueForExpression(filterNode.SelectSingleNode("Right").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, rightValue, false, _CurrentEnvironment);
                                        filterValue.Right = rightValue;
                                    }
                                    else
                                    {
                                        filterValue.Right = new K2Field(new ValueTypePart(filterNode.SelectSingleNode("Right/Value").InnerText));
                                    }
                                    soFilter.Items.Add(filterValue);
                                }

                                System.Xml.XmlNodeList soGroupings = soNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Groupings/Grouping");
                                if (soFilter != null)
                                {
                                    soPart.Filter = soFilter;
                                }
                                if (soGroupings.Count > 0)
                                {
                                    soPart.Filter.Groups = new GroupData();
                                    foreach (System.Xml.XmlNode groupingNode in soGroupings)
                                    {
                                        GroupData groupData = new GroupData();
                                        groupData.Start = int.Parse(groupingNode.Attributes["startIndex"].Value);
                                        groupData.End = int.Parse(groupingNode.Attributes["stopIndex"].Value);
                                        soPart.Filter.Groups.Groups.Add(groupData);
                                    }
                                }

                                foreach (System.Xml.XmlNode inputNode in soNode.SelectNodes("ContextTemplatePlugin/UserData/SOFilters/Inputs/Input"))
                                {
                                    XElement inputValue = XElement.Parse(inputNode.SelectSingleNode("Value").InnerText);
                                    if (inputValue.Element("Text") != null || inputValue.Element("ExpressionField") != null)
                                    {
                                        K2Field inputField = new K2Field();
                                        inputField = _dynamicEvents.GetValue(inputNode.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                        SourceCode.Workflow.Design.Input input = new SourceCode.Workflow.Design.Input(inputNode.SelectSingleNode("Name").InnerText, new K2Field[] { inputField });
                                        input.Type = inputNode.SelectSingleNode("Type").InnerText;
                                        soPart.Properties.Inputs[inputNode.SelectSingleNode("Name").InnerText] = input;
                                    }
                                }

                                // The data attribute needs at least three '~' segments, and the
                                // third names the returned Text property.
                                string[] returnName = soNode.Attributes["data"].Value.Split(new char[] { '~' });
                                Return soReturn = new Return(returnName[2]);
                                soReturn.Type = "Text";
                                soPart.Properties.Returns[returnName[2]] = soReturn;
                                soPart.Properties.Returns[returnName[2]].IsSelected = true;
                                Property soProperty = new Property();
                                soProperty.Name = returnName[2];
                                soProperty.DisplayName = returnName[2];
                                soProperty.Type = "Text";
                                soPart.Properties.Properties.Add(returnName[2], soProperty);

                                K2Field soValue = new K2Field();
                                soValue.IsList = true;
                                // As in the single-set branch, more than nine InitData items route
                                // through DoSPWrapping, and destinationType must then be present.
                                if (soInit.Length > 9)
                                {
                                    soValue = DoSPWrapping(newActivity, xmlInputData, soInit, soNode.Attributes["destinationType"].Value, soValue, soPart);
                                }
                                else
                                {
                                    soValue.Parts.Add(soPart);
                                    soValue.IsList = true;
                                }

                                soDest.Value = soValue;
                                // Parsed as in the single-set branch: the match ignores case and
                                // the type defaults to user when the attribute is absent.
                                soDest.Type = (DestinationTypes)Enum.Parse(typeof(DestinationTypes), soNode.Attributes["destinationType"] != null ? soNode.Attributes["destinationType"].Value : "user", true);
                                namedSet.Destinations.Add(soDest);
                            }
                        }

                        // The named set is added even when it ends up with no destinations or no
                        // rule expressions.
                        multiSetRule.DestinationSets.Add(namedSet);
                    }

                    // One slot count applies to all named sets.
                    multiSetRule.Slots = new K2Field(new ValueTypePart(slots));
                    multiSetRule.SingleInstance = false;
                    // This is the last write to DestinationRule on this path, and the rule holds
                    // one DestinationSet per DestinationSet node.
                    newActivity.DestinationRule = multiSetRule;
                }
            }
        }
        #endregion
    }
}
