/*
 * Rewrites a workflow process XML tree in place so that it reflects a list of renamed or
 * re-identified items: environment fields, smart object fields, data fields, roles, forms pages,
 * rules, handlers and Active Directory variables. ResolveConflicts walks every activity's Event
 * element and each activity subsection named by a change's XPath, then the process-level
 * WebWorkflowView. The recursive element walker picks a resolver by element name. Each resolver
 * filters the shared change list by type, old value and scope, then edits text, attributes or
 * embedded serialized XML. A change with an empty ActivityName applies in every section; otherwise
 * the section name must match.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.Runtime.Services.WebDesigner
{
    internal class ChangesResolver
    {
        private XElement _elProcessXml;
        private Changes _changes;
        internal static bool ItemReferencesResolved = false;

        /// <summary>
        /// Keeps references to the caller's element and change list, so ResolveConflicts edits the
        /// caller's tree directly and returns that same instance.
        /// </summary>
        public ChangesResolver(XElement processXml, Changes changes)
        {
            _elProcessXml = processXml;
            _changes = changes;
        }

        /// <summary>
        /// Expects an Activities element whose Activity children each carry a displayname
        /// attribute; that name is the section used to scope the changes.
        /// </summary>
        public XElement ResolveConflicts()
        {
            //Iterate every activity to resolve
            foreach (var activity in _elProcessXml.Element("Activities").Elements("Activity"))
            {
                if (activity.Element("Event") != null)
                {
                    // The Event walk passes an empty subsection path. Resolvers that check
                    // SubSectionXPath therefore apply only changes without a path here; changes
                    // with a path are handled by the loop below.
                    ResolveChildrenElementConflicts(activity.Element("Event"), activity.Attribute("displayname").Value, string.Empty);
                }

                // Only changes with a subsection path are taken here, and the activity name must
                // match displayname exactly, including case.
                foreach (var change in _changes.Where(x => !string.IsNullOrEmpty(x.SubSectionXPath) && string.Equals(x.ActivityName, activity.Attribute("displayname").Value)))
                {
                    // itemReferences is matched ignoring case and looked up as a child of the
                    // process root, not of the activity.
                    if (change.SubSectionXPath.Equals("itemReferences", StringComparison.InvariantCultureIgnoreCase))
                    {
                        //process data
                        ResolveItemReferenceConflicts(_elProcessXml.Element(change.SubSectionXPath), change);
                    }
                    else
                    {
                        if (activity.XPathSelectElement(change.SubSectionXPath) != null || string.IsNullOrEmpty(change.ActivityName))
                        {
                            // A subsection whose DestinationSet is named myfields holds wizard
                            // properties. These get the direct value swap in
                            // ResolveSmartWizardConflicts instead of the generic walk.
                            if (activity.XPathSelectElement(change.SubSectionXPath).Element("DestinationSet") != null && activity.XPathSelectElement(change.SubSectionXPath).Element("DestinationSet").Element("Name") != null)
                            {
                                if (activity.XPathSelectElement(change.SubSectionXPath).Element("DestinationSet").Element("Name").Value.Equals("myfields"))
                                {
                                    ResolveSmartWizardConflicts(activity.XPathSelectElement(change.SubSectionXPath), change);
                                    // Skips the generic walk below, so a myfields subsection is
                                    // not edited twice for the same change.
                                    continue;
                                }
                            }
                        }

                        //activity data
                        if (activity.XPathSelectElement(change.SubSectionXPath) != null || string.IsNullOrEmpty(change.ActivityName))
                        {
                            // The change's own XPath is passed as the subsection, so path-scoped
                            // SmartObject, Role and FormsPage changes that carry that exact path
                            // (ignoring case) can match inside it.
                            ResolveChildrenElementConflicts(activity.XPathSelectElement(change.SubSectionXPath), activity.Attribute("displayname").Value, change.SubSectionXPath);
                        }
                    }
                }
            }

            //catch environment fields present on process properties
            ResolveChildrenElementConflicts(_elProcessXml.Element("WebWorkflowView"), "ProcessSettings", string.Empty);

            // The same root element passed to the constructor, now modified.
            return _elProcessXml;
        }

        /// <summary>
        /// Acts only when both old and new values are SmartObjectFieldPart. Each Property's Value
        /// is compared exactly with the old Value (the guid) first, then the old Name, and is
        /// replaced by the new value of the same kind. For example, a Value equal to the old Name
        /// becomes the new Name.
        /// </summary>
        private XElement ResolveSmartWizardConflicts(XElement element, Change change)
        {
            foreach (XElement property in element.Elements("Property"))
            {
                if (change.OldValue is SmartObjectFieldPart && change.NewValue is SmartObjectFieldPart)
                {
                    if (property.Element("Value").Value.Equals((change.OldValue as SmartObjectFieldPart).Value))
                    {
                        property.Element("Value").Value = (change.NewValue as SmartObjectFieldPart).Value;
                    }
                    else if (property.Element("Value").Value.Equals((change.OldValue as SmartObjectFieldPart).Name))
                    {
                        property.Element("Value").Value = (change.NewValue as SmartObjectFieldPart).Name;
                    }
                }
            }
            return element;
        }

        internal XElement ResolveItemReferenceConflicts(XElement element, Change change)
        {
            return null;
        }

        /// <summary>
        /// Recursive dispatch on element name, followed by recursion into every child, except an
        /// Expression's ExpressionField children, which its own branch visits once. A matched
        /// element's children are visited again, so nested Value or DestinationSet elements are
        /// handled too.
        /// </summary>
        private XElement ResolveChildrenElementConflicts(XElement element, string sectionName, string subSectionXpath)
        {
            #region Expression

            if (element.Name == "Expression")
            {
                foreach (var el in element.Elements("ExpressionField"))
                {
                    ResolveChildrenElementConflicts(el, sectionName, subSectionXpath);
                }
            }

            #endregion

            #region Value

            else if (element.Name == "Value")
            {
                // A Value that starts with "<" is treated as serialized XML kept as text, not as
                // child elements.
                if (element.Value.StartsWith("<"))
                {
                    try
                    {
                        // This parse only checks that the text is well-formed. Any parse failure
                        // falls into the empty catch, and the value is left unchanged.
                        XElement.Parse(element.Value);

                        // Only embedded XML that contains the token separators "~" or "|" is
                        // walked. The parsed copy is edited by the recursion and then written back
                        // as text.
                        if (element.Value.Contains("~") || element.Value.Contains("|"))
                        {
                            var newElement = ResolveChildrenElementConflicts(XElement.Parse(element.Value), sectionName, subSectionXpath);
                            element.Value = newElement.ToString();
                        }
                    }
                    catch { }
                }
                else if (element.Elements().Count() < 1)
                {
                    // The three resolvers run in order on the same leaf text. Each one reads the
                    // value the previous one may already have rewritten.
                    ResolveEnvironmentField(element, sectionName);
                    ResolveSmartObjectFieldPart(element, sectionName, subSectionXpath);
                    ResolveDataField(element, sectionName);
                }
            }

            #endregion

            #region InitData

            else if (element.Name == "InitData" || element.Name == "LeftField" || element.Name == "RightField" || element.Name == "Template" || element.Name == "ExtraData")
            {
                // A leaf can get both environment and data field handling. Because the else below
                // pairs with the DataFieldContext check, a leaf without DataFieldContext goes to
                // the smart object resolver, even if it had environment fields.
                if (element.Value.Contains("EnvironmentFields"))
                {
                    if (element.Elements().Count() < 1)
                    {
                        ResolveEnvironmentField(element, sectionName);
                    }
                }
                if (element.Value.Contains("DataFieldContext"))
                {
                    if (element.Elements().Count() < 1)
                    {
                        ResolveDataField(element, sectionName);
                    }
                }
                else
                {
                    if (element.Elements().Count() < 1)
                    {
                        ResolveSmartObjectFieldPart(element, sectionName, subSectionXpath);
                    }
                }
            }

            #endregion

            #region DestinationSet

            else if (string.Equals(element.Name.LocalName, "DestinationSet"))
            {
                // Every DestinationSet is offered to both resolvers. Smart object destinations and
                // role destinations are told apart inside each resolver by their type attribute.
                ResolveSmartObjectDestinationSet(element, sectionName, subSectionXpath);
                ResolveRoleDestinationSet(element, sectionName, subSectionXpath);
            }

            #endregion

            #region Forms

            else if (string.Equals(element.Name.LocalName, "Form", StringComparison.OrdinalIgnoreCase) || string.Equals(element.Name.LocalName, "FormsForms", StringComparison.OrdinalIgnoreCase))
            {
                ResolveFormsPageConflict(element, sectionName, subSectionXpath);
            }

            #endregion

            #region Rule

            else if (string.Equals(element.Name.LocalName, "Rule"))
            {
                ResolveRuleConflict(element, sectionName);
            }

            #endregion

            #region Handler

            else if (string.Equals(element.Name.LocalName, "HandlerGuid"))
            {
                ResolveHandlerConflict(element, sectionName);
            }

            #endregion

            #region DataField

            else if (string.Equals(element.Name.LocalName, "DataField", StringComparison.OrdinalIgnoreCase))
            {
                // DataField elements are always resolved in the ProcessData section. A change
                // applies here only if its ActivityName is empty or ProcessData, whatever activity
                // is being walked.
                ResolveDataField(element, "ProcessData");
            }

            #endregion

            #region Variables

            else if (string.Equals(element.Name.LocalName, "EventItemProperties", StringComparison.OrdinalIgnoreCase))
            {
                ResolveVariables(element, sectionName);
            }
            
            #endregion

            // Children are walked after the element's own handling, so they see any text the
            // parent branch has already rewritten.
            foreach (var el in element.Elements().Where(x => element.Name != "Expression" || x.Name != "ExpressionField"))
            {
                ResolveChildrenElementConflicts(el, sectionName, subSectionXpath);
            }

            return element;
        }

        /// <summary>
        /// Applies every ActiveDirectory change in scope, in list order. Each change's new variable
        /// name chooses which property under the EventItemProperties element is edited.
        /// </summary>
        private void ResolveVariables(XElement el, string activityName)
        {
            foreach (var change in _changes.Where(x => x.Type == Change.ChangeType.ActiveDirectory
                && (string.IsNullOrEmpty(x.ActivityName) || (!string.IsNullOrEmpty(x.ActivityName) && string.Equals(x.ActivityName, activityName, StringComparison.OrdinalIgnoreCase)))))
            {
                var oldVariable = (Variable)change.OldValue;
                var newVariable = (Variable)change.NewValue;
                var propertyName = string.Empty;

                // Maps the variable name to the property name. For example, "Active Directory
                // Location" edits the property whose Name is Location. Any other name throws
                // NotImplementedException and stops the whole resolve.
                switch (newVariable.Name)
                {
                    case "Active Directory Domain":
                        {
                            propertyName = "Domain";
                            break;
                        }
                    case "Active Directory Location":
                        {
                            propertyName = "Location";
                            break;
                        }
                    default:
                        {
                            throw new NotImplementedException();
                        }
                }

                // Only direct children whose Name child equals the mapped property name exactly
                // are edited.
                foreach (var property in el.Elements())
                {
                    if (property.Element("Name") != null && string.Equals(property.Element("Name").Value, propertyName))
                    {
                        // When old and new values are equal (ignoring case), the Value is treated
                        // as a possible token. In that case the new value is written into its Text
                        // and Default parts instead of a text replace.
                        if (oldVariable.Value.Equals(newVariable.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            XElement parsedValue = null;
                            try
                            {
                                parsedValue = XElement.Parse(property.Element("Value").Value);
                            }
                            catch
                            {
                                // If the Value text is not XML, the Value element itself is parsed
                                // instead. HasElements then tells whether Value has child
                                // elements.
                                parsedValue = XElement.Parse(property.Element("Value").ToString());
                            }
                            if (parsedValue != null)
                            {

                                if (parsedValue.HasElements)
                                {
                                    //replace values on the parsed token
                                    if (parsedValue.Element("Text") != null)
                                    {
                                        parsedValue.Element("Text").Value = newVariable.Value;
                                    }
                                    if (parsedValue.Element("Default") != null)
                                    {
                                        parsedValue.Element("Default").Value = newVariable.Value;
                                    }

                                    // The edited token is written back as text, indented and
                                    // without an XML declaration, replacing the Value content.
                                    StringBuilder xml2 = new StringBuilder();
                                    var settings = new XmlWriterSettings();
                                    settings.OmitXmlDeclaration = true;
                                    settings.Indent = true;
                                    using (XmlWriter writer = XmlWriter.Create(xml2, settings))
                                    {
                                        parsedValue.WriteTo(writer);
                                        writer.Flush();
                                    }

                                    property.Element("Value").Value = xml2.ToString();
                                }
                                else
                                {
                                    // Replaces every occurrence of the old value, including inside
                                    // longer words. For example, old "corp" and new "corp2" turn
                                    // "dc=corp" into "dc=corp2".
                                    property.Element("Value").Value = property.Element("Value").Value.Replace(oldVariable.Value, newVariable.Value);
                                }
                            }
                        }
                        else
                        {
                            property.Element("Value").Value = property.Element("Value").Value.Replace(oldVariable.Value, newVariable.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SingleOrDefault throws if two in-scope environment changes both have old values found in
        /// this text, so at most one may match a given element.
        /// </summary>
        private void ResolveEnvironmentField(XElement elEnvironmentField, string activityName)
        {
            var change = _changes.SingleOrDefault(x => x.Type == Change.ChangeType.EnvironmentFieldPart && elEnvironmentField.Value.Contains((x.OldValue as EnvironmentFieldPart).Value)
                && (string.IsNullOrEmpty(x.ActivityName) || (!string.IsNullOrEmpty(x.ActivityName) && string.Equals(x.ActivityName, activityName, StringComparison.OrdinalIgnoreCase))));
            if (change != null)
            {
                var changedEnvironmentField = change.NewValue as EnvironmentFieldPart;

                // Replaces the old field value inside the text. The surrounding elements are then
                // aligned with it.
                elEnvironmentField.Value = elEnvironmentField.Value.Replace((change.OldValue as EnvironmentFieldPart).Value, changedEnvironmentField.Value);

                //initdata attr
                if (elEnvironmentField.Parent.Parent.Element("Default") != null)
                {
                    elEnvironmentField.Parent.Parent.Element("Default").Value = changedEnvironmentField.Url;
                }
                //control element
                if (elEnvironmentField.Parent.Element("DesigntimeValue") != null)
                {
                    elEnvironmentField.Parent.Element("DesigntimeValue").Value = changedEnvironmentField.Url;
                }
                //template & text elements
                if (elEnvironmentField.Parent.Element("TemplateName") != null)
                {
                    elEnvironmentField.Parent.Element("TemplateName").Value = changedEnvironmentField.Value;
                }
                if (elEnvironmentField.Parent.Element("Text") != null)
                {
                    elEnvironmentField.Parent.Element("Text").Value = changedEnvironmentField.Value;
                }
            }
        }

        private void ResolveStaticUserConflict(XElement elUser, string sectionName)
        {
            var staticUserChange = _changes.SingleOrDefault(x => x.Type == Change.ChangeType.User && string.Equals((x.OldValue as User).Value, elUser.Value, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(x.ActivityName) || (!string.IsNullOrEmpty(x.ActivityName) && string.Equals(x.ActivityName, sectionName, StringComparison.OrdinalIgnoreCase))));
            if (staticUserChange != null)
            {
                var newUser = staticUserChange.NewValue as User;
                elUser.Attribute("email").Value = newUser.Email;
                elUser.Attribute("displayname").Value = newUser.DisplayName;
                elUser.Attribute("resolver").Value = newUser.Resolver;
                elUser.Element("Value").Value = newUser.Value;
            }
        }

        /// <summary>
        /// Uses Where, so several role renames in scope are applied one after another to the same
        /// set. A change with an empty SubSectionXPath applies under any path.
        /// </summary>
        private void ResolveRoleDestinationSet(XElement elDestinationSet, string sectionName, string subSectionXPath)
        {
            foreach (var change in _changes.Where(x => x.Type == Change.ChangeType.Role && (string.IsNullOrEmpty(x.ActivityName) || (!string.IsNullOrEmpty(x.ActivityName) && string.Equals(x.ActivityName, sectionName, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(x.SubSectionXPath) || (!string.IsNullOrEmpty(x.SubSectionXPath) && string.Equals(x.SubSectionXPath, subSectionXPath, StringComparison.OrdinalIgnoreCase)))
                )))
            {
                var originalRole = (change.OldValue as Role);
                var changedRole = (change.NewValue as Role);
                foreach (var destination in elDestinationSet.Elements("Destination"))
                {
                    // Only destinations whose type attribute is exactly "role" and whose Value
                    // equals the old role name are renamed. Both the display name and the value
                    // are set to the new name.
                    if (string.Equals(destination.Attribute("type").Value, "role") && string.Equals(destination.Element("Value").Value, originalRole.Name))
                    {
                        destination.Attribute("displayname").Value = changedRole.Name;
                        destination.Element("Value").Value = changedRole.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the field part resolver, FirstOrDefault is used here. Only the first in-scope
        /// change whose old name occurs anywhere in the set's text is applied.
        /// </summary>
        private void ResolveSmartObjectDestinationSet(XElement elDestinationSet, string sectionName, string subSectionXPath)
        {
            var change = _changes.FirstOrDefault(x => x.Type == Change.ChangeType.SmartObjectFieldPart && elDestinationSet.Value.Contains((x.OldValue as SmartObjectFieldPart).Name)
                && (string.IsNullOrEmpty(x.ActivityName) || (!string.IsNullOrEmpty(x.ActivityName) && string.Equals(x.ActivityName, sectionName, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(x.SubSectionXPath) || (!string.IsNullOrEmpty(x.SubSectionXPath) && string.Equals(x.SubSectionXPath, subSectionXPath, StringComparison.OrdinalIgnoreCase)))));
            if (change != null)
            {
                var originalSmo = change.OldValue as SmartObjectFieldPart;
                var changedSmo = change.NewValue as SmartObjectFieldPart;
                foreach (var destination in elDestinationSet.Elements("Destination"))
                {
                    if (string.Equals(destination.Attribute("type").Value, "SmartObject"))
                    {
                        // The data attribute holds a serialized SmartObjectDataObject. The
                        // destination is rewritten only if it parses and its Name equals the old
                        // name exactly.
                        SmartObjectDataObject data = SmartObjectDataObject.FromString(destination.Attribute("data").Value);
                        if (data != null && data.Name.Equals(originalSmo.Name))
                        {
                            //replace displayname inside the whole destination
                            destination.Attribute("displayname").Value = destination.Attribute("displayname").Value.Replace(originalSmo.DisplayName, changedSmo.DisplayName);
                            //replace smo name inside the whole destination
                            destination.Element("Value").Value = destination.Element("Value").Value.Replace(originalSmo.Name, changedSmo.Name);

                            //replace contents of data attr
                            data.Title = data.Title.Replace(originalSmo.DisplayName, changedSmo.DisplayName);
                            // Name, Displayname and Guid are replaced outright. Guid takes the new
                            // part's Value, and the object is serialized back into the data
                            // attribute.
                            data.Name = changedSmo.Name;
                            data.Displayname = changedSmo.DisplayName;
                            data.Guid = changedSmo.Value;
                            destination.Attribute("data").Value = data.ToString();
                            //replace contents of initdata attr
                            var initDataElement = destination.XPathSelectElement("ContextTemplatePlugin/InitData");
                            var initData2 = SmartObjectDataObject.FromString(initDataElement.Value);
                            if (initData2 != null)
                            {
                                initData2.Name = changedSmo.Name;
                                initData2.Displayname = changedSmo.DisplayName;
                                initData2.Guid = changedSmo.Value;
                                initDataElement.Value = initData2.ToString();
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Every in-scope change whose old name occurs in the element text is applied in list
        /// order, so a later change sees the text an earlier one produced.
        /// </summary>
        private void ResolveSmartObjectFieldPart(XElement elSmartObjectFieldPart, string sectionName, string subSectionXPath)
        {
            foreach (var change in _changes.Where(x => x.Type == Change.ChangeType.SmartObjectFieldPart && elSmartObjectFieldPart.Value.Contains((x.OldValue as SmartObjectFieldPart).Name)
                && (string.IsNullOrEmpty(x.ActivityName) || (!string.IsNullOrEmpty(x.ActivityName) && string.Equals(x.ActivityName, sectionName, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(x.SubSectionXPath) || (!string.IsNullOrEmpty(x.SubSectionXPath) && string.Equals(x.SubSectionXPath, subSectionXPath, StringComparison.OrdinalIgnoreCase))))))
            {
                var originalSmo = change.OldValue as SmartObjectFieldPart;
                var changedSmo = change.NewValue as SmartObjectFieldPart;
                // The whole element text is parsed as a data object. When parsing yields null, the
                // text is not rewritten, but the token handling below still runs.
                SmartObjectDataObject data = SmartObjectDataObject.FromString(elSmartObjectFieldPart.Value);
                if (data != null)
                {
                    if (data.Name.Equals(originalSmo.Name))
                    {
                        // Only non-empty new fields overwrite, so a change can update just some
                        // fields. The Title swaps only the display name part. For example,
                        // "Customer Details" with old "Customer" and new "Client" becomes "Client
                        // Details".
                        if (!string.IsNullOrEmpty(changedSmo.Value))
                        {
                            data.Guid = changedSmo.Value;
                        }
                        if (!string.IsNullOrEmpty(changedSmo.Name))
                        {
                            data.Name = changedSmo.Name;
                        }
                        if (!string.IsNullOrEmpty(changedSmo.DisplayName))
                        {
                            data.Displayname = changedSmo.DisplayName;
                            if (!string.IsNullOrEmpty(data.Title))
                            {
                                data.Title = data.Title.Replace(originalSmo.DisplayName, changedSmo.DisplayName);
                            }
                        }
                    }
                    // The data object is written back even when its name did not match. This
                    // re-serializes the text through ToString.
                    elSmartObjectFieldPart.Value = data.ToString();
                }
                //catch values inside "TEXT" TOKEN (verify a token is inserted)
                if (elSmartObjectFieldPart.Parent != null && elSmartObjectFieldPart.Parent.Element("Name") != null && string.Equals(elSmartObjectFieldPart.Parent.Element("Name").Value, "Name"))
                {
                    // When the parent is the Name entry of a token, its siblings named Name,
                    // DisplayName and Guid are looked up. Each one found gets the new name,
                    // display name or value.
                    var nameToken = elSmartObjectFieldPart.Parent.Parent.Elements().SingleOrDefault(x => x.Element("Name").Value == "Name");
                    var displayNameToken = elSmartObjectFieldPart.Parent.Parent.Elements().SingleOrDefault(x => x.Element("Name").Value == "DisplayName");
                    var valueToken = elSmartObjectFieldPart.Parent.Parent.Elements().SingleOrDefault(x => x.Element("Name").Value == "Guid");
                    if (nameToken != null)
                    {
                        nameToken.Element("Value").Value = changedSmo.Name;
                    }
                    if (displayNameToken != null)
                    {
                        displayNameToken.Element("Value").Value = changedSmo.DisplayName;
                    }
                    if (valueToken != null)
                    {
                        valueToken.Element("Value").Value = changedSmo.Value;
                    }
                }

                //catch smo expression-token attribute
                if (string.Equals(elSmartObjectFieldPart.Parent.Name.LocalName, "ExpressionField"))
                {
                    // An ExpressionField's visible Text has the old display name replaced by the
                    // new one.
                    if (elSmartObjectFieldPart.Parent.Element("Text") != null)
                    {
                        elSmartObjectFieldPart.Parent.Element("Text").Value = elSmartObjectFieldPart.Parent.Element("Text").Value.Replace(originalSmo.DisplayName, changedSmo.DisplayName);
                    }
                }
            }
        }

        /// <summary>
        /// Matches a data field change when the old Name occurs anywhere in the text.
        /// SingleOrDefault throws if more than one in-scope change matches.
        /// </summary>
        private void ResolveDataField(XElement elDataField, string sectionName)
        {
            var lookupChange = _changes.SingleOrDefault(x => x.Type == Change.ChangeType.DataField && elDataField.Value.Contains((x.OldValue as DataField).Name)
                && (string.IsNullOrEmpty(x.ActivityName) || (!string.IsNullOrEmpty(x.ActivityName) && string.Equals(x.ActivityName, sectionName, StringComparison.OrdinalIgnoreCase))));
            if (lookupChange != null)
            {
                var originalLookup = lookupChange.OldValue as DataField;
                var currentLookup = lookupChange.NewValue as DataField;
                // The sibling TemplateName and Text are set to the bare new name, while the
                // element's own text only has the name swapped in place.
                if (elDataField.Parent.Element("TemplateName") != null)
                {
                    elDataField.Parent.Element("TemplateName").Value = currentLookup.Name;
                }
                if (elDataField.Parent.Element("Text") != null)
                {
                    elDataField.Parent.Element("Text").Value = currentLookup.Name;
                }

                elDataField.Value = elDataField.Value.Replace(originalLookup.Name, currentLookup.Name);
            }
        }

        /// <summary>
        /// Finds the first in-scope page change whose old Guid occurs in the element text, scoped
        /// by section and, if set, by subsection path.
        /// </summary>
        private void ResolveFormsPageConflict(XElement elPage, string sectionName, string subSectionXPath)
        {
            var pageChange = _changes.FirstOrDefault(x => ((x.Type == Change.ChangeType.FormsPage && elPage.Value.Contains((x.OldValue as FormsPage).Guid)))
                && (string.IsNullOrEmpty(x.ActivityName) || (!string.IsNullOrEmpty(x.ActivityName) && string.Equals(x.ActivityName, sectionName, StringComparison.OrdinalIgnoreCase)))
                && (string.IsNullOrEmpty(x.SubSectionXPath) || (!string.IsNullOrEmpty(x.SubSectionXPath) && string.Equals(x.SubSectionXPath, subSectionXPath, StringComparison.OrdinalIgnoreCase))));
            if (pageChange != null)
            {
                var changedPage = pageChange.NewValue as FormsPage;
                // A "~" marks a serialized ExpressionField token. Text without it is treated as a
                // plain guid reference and only has the guid swapped.
                if (elPage.Value.Contains("~"))
                {
                    XElement page = XElement.Parse(elPage.Value);
                    page.XPathSelectElement("ExpressionField/Text").Value = changedPage.Name;
                    page.XPathSelectElement("ExpressionField/TemplateName").Value = changedPage.Name;

                    // The Template must split into at least five "~" parts, and the fifth into at
                    // least three "|" parts. Any later parts are dropped. For example,
                    // "a~b~c~d~e|f|g" becomes "a~b~New~New~e|New|guid".
                    var template = page.XPathSelectElement("ExpressionField/Template").Value.Split('~');
                    template[2] = changedPage.Name;
                    template[3] = changedPage.Name;

                    var initdata = template[4].Split('|');
                    initdata[1] = changedPage.Name;
                    initdata[2] = changedPage.Guid;

                    var newTemplateString = template[0] + "~" + template[1] + "~" + template[2] + "~" + template[3] + "~" + initdata[0] + "|" + initdata[1] + "|" + initdata[2];
                    page.XPathSelectElement("ExpressionField/Template").Value = newTemplateString;

                    elPage.Value = page.ToString();
                }
                else
                {
                    elPage.Value = elPage.Value.Replace((pageChange.OldValue as FormsPage).Guid, (pageChange.NewValue as FormsPage).Guid);
                }
            }
        }

        private void ResolveRuleConflict(XElement elRule, string sectionName)
        {
            // A rule matches when its id attribute contains the old rule Guid. Rules without an id
            // are skipped.
            var ruleChange = _changes.SingleOrDefault(x => (x.Type == Change.ChangeType.FormsRule && elRule.Attribute("id") != null && elRule.Attribute("id").Value.Contains((x.OldValue as FormsRule).Guid))
                && (string.IsNullOrEmpty(x.ActivityName) || (!string.IsNullOrEmpty(x.ActivityName) && string.Equals(x.ActivityName, sectionName, StringComparison.OrdinalIgnoreCase))));
            if (ruleChange != null)
            {
                var changedRule = ruleChange.NewValue as FormsRule;
                // The id and each listed child element are overwritten from the new rule, so each
                // of those children must exist.
                elRule.Attribute("id").Value = changedRule.Guid;
                elRule.Element("DisplayName").Value = changedRule.DisplayName;
                elRule.Element("Name").Value = changedRule.Name;
                elRule.Element("SourceID").Value = changedRule.SourceId;
                elRule.Element("SourceType").Value = changedRule.SourceType;
                elRule.Element("Type").Value = changedRule.Type;
                elRule.Element("InstanceGuid").Value = changedRule.InstanceGuid;
                elRule.Element("SubFormGuid").Value = changedRule.SubFormGuid;
            }
        }

        /// <summary>
        /// Unlike the other resolvers, the whole element text is set to the new handler Guid rather
        /// than swapping a substring.
        /// </summary>
        private void ResolveHandlerConflict(XElement elHandlerGuid, string sectionName)
        {
            var handlerRule = _changes.SingleOrDefault(x => (x.Type == Change.ChangeType.FormsHandler && elHandlerGuid.Value.Contains((x.OldValue as FormsHandler).Guid))
                && (string.IsNullOrEmpty(x.ActivityName) || (!string.IsNullOrEmpty(x.ActivityName) && string.Equals(x.ActivityName, sectionName, StringComparison.OrdinalIgnoreCase))));
            if (handlerRule != null)
            {
                var changedHandler = handlerRule.NewValue as FormsHandler;
                elHandlerGuid.Value = changedHandler.Guid;
            }
        }
    }

    /// <summary>
    /// In the resolver, Name is the matching key. It is searched as a substring of element text,
    /// and it is the only member of DataField read there.
    /// </summary>
    public class DataField
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string DisplayType { get; set; }
        public DataField(string name)
        {
            Name = name;
        }
        public DataField(string name, string type, string displayType)
        {
            Name = name;
            Type = type;
            DisplayType = displayType;
        }
    }
}
