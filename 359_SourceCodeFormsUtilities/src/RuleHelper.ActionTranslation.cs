/*
 * Turns a rule action into the names used in its natural-language sentence. It fills a shared
 * Context and records the parts it had to look up. ResolveAction chooses the form or view rule
 * definition XML and finds the action's entry by name. For each Part it either copies names from
 * an object already on the context or reads the matching action property and takes names from its
 * validation messages through GetValidationMessageParts. Parts taken the lookup route go into
 * Context.InvalidPartsDictionary, which ValidatePartValues later writes onto the matching Part
 * nodes as Invalid and ValidationMessages attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using SourceCode.Clients.Authorization;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities.Design;
using SourceCode.Framework;
using SourceCode.Hosting.Client.SessionManagement;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.CategoryChangeHelper;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Event = SourceCode.Forms.Authoring.Eventing.Event;

using SR = SourceCode.Forms.Management.SR;
namespace SourceCode.Forms.Utilities {
    /// <summary>
    /// Class for helping the process of translating rules to natural language. 
    /// </summary>
    public partial class RuleHelper : IDisposable {

        #region Methodes for translating rules

        /// <summary>
        /// Resolves the specified action.
        /// </summary>
        /// <param name="context">The context.</param>
        private void ResolveAction(Context context) {

            ValidationMessageParts valMessageParts;
            // The event that owns the action decides which definition set applies. An event with a
            // Form uses the form definitions, and any other event uses the view definitions.
            ContextType contextType = GetEvent(context.Action).Form != null ? ContextType.FORM : ContextType.VIEW;
            XmlNode ruleDefinitions = GetRuleDefinition(contextType);

            // The action name is encoded before it goes into the XPath predicate, so quotes in the
            // name cannot break the expression. An action with no definition is left untouched: no
            // names are set and no parts are marked.
            XmlNode ruleTypeNode = ruleDefinitions.SelectSingleNode("SourceCode.Forms/RuleDefinitions/Actions/Action[@Name=" + XmlHelper.XPathParameterEncode(context.RuleActionName) + "]");
            if (ruleTypeNode == null) {
                return;
            }

            XmlNodeList actionParts = ruleTypeNode.SelectNodes("Parts/Part");
            // The definition's Message text is used only to build the fallback friendly name
            // below. The code expects every Action definition to have a Message child.
            var actionMessage = ruleTypeNode.SelectSingleNode("Message").InnerText;

            // A friendly name that the caller already set is kept. Only an empty one is replaced
            // with the formatted "not resolved" text, which includes the definition's message.
            if (string.IsNullOrEmpty(context.ActionFriendlyName)) {
                context.ActionFriendlyName = string.Format(Resources.Rules.ErrorActionFriendlyNameNotResolved, actionMessage);
            }
            // Each part starts with the Display text from the definition as its default label. A
            // case replaces that label with the property's DisplayValue when the property exists
            // and its DisplayValue is not empty.
            foreach (XmlNode part in actionParts) {
                var partName = part.Attributes["Name"].Value;
                var partDisplayValue = part.SelectSingleNode("Display").InnerText;

                ReferenceType[] refTypes;
                // Part names that match no case are skipped, so they leave the context and the
                // invalid-parts list unchanged.
                switch (partName) {
                    //View
                    case "View":
                        // The lookup route runs only when no View object is on the context. A part
                        // may refer to a view, a view instance or a subform, so all three
                        // reference types are accepted when searching the validation messages.
                        if (context.View == null) {
                            refTypes = new ReferenceType[] { ReferenceType.View, ReferenceType.ViewInstance, ReferenceType.SubForm };
                            var viewIDProp = GetPropertyByName(context.Action.Properties, "ViewID");
                            if (viewIDProp != null && !string.IsNullOrEmpty(viewIDProp.DisplayValue)) {
                                partDisplayValue = viewIDProp.DisplayValue;
                                Guid viewGuid = Guid.Empty;
                                // If the property's Value does not parse as a GUID, viewGuid keeps
                                // whatever it held before.
                                if (Guid.TryParse(viewIDProp.Value, out viewGuid)) {
                                    context.viewGuid = viewGuid;
                                }
                            }
                            valMessageParts = GetValidationMessageParts(viewIDProp != null ? viewIDProp.Validation : null, refTypes, partDisplayValue);
                            // viewMviName and viewName both get the same resolved display name.
                            // The later AreaItem case reads viewMviName when a Control is present.
                            context.viewMviName = valMessageParts.RefDisplayName;
                            context.viewName = valMessageParts.RefDisplayName;
                            context.viewSystemName = valMessageParts.RefName;
                            // A GUID parsed from the ViewID property wins. Only an empty viewGuid
                            // takes the GUID from the validation message. For example, a property
                            // value that parses to a GUID keeps that GUID even if the message
                            // carries another one.
                            context.viewGuid = context.viewGuid.Equals(Guid.Empty) ? valMessageParts.RefGuid : context.viewGuid;

                            // This entry is added every time the lookup route runs, whether or not
                            // a matching validation error was found. ValidatePartValues marks
                            // every listed part as invalid.
                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.viewName, valMessageParts.SourceError));

                        } else {
                            // With a View present, the display name comes from viewMviName, which
                            // must already be set on the context. The system name comes from the
                            // View itself.
                            context.viewName = context.viewMviName;
                            context.viewSystemName = context.View.Name;
                        }
                        break;
                    //Form
                    case "Form":
                        if (context.Form == null) {
                            // A form reference may point to a form or a subform, so both reference
                            // types are searched.
                            refTypes = new ReferenceType[] { ReferenceType.Form, ReferenceType.SubForm };
                            var formIDProp = GetPropertyByName(context.Action.Properties, "FormID");
                            if (formIDProp != null && !string.IsNullOrEmpty(formIDProp.DisplayValue)) {
                                partDisplayValue = formIDProp.DisplayValue;
                            }
                            valMessageParts = GetValidationMessageParts(formIDProp != null ? formIDProp.Validation : null, refTypes, partDisplayValue);
                            context.formName = valMessageParts.RefDisplayName;
                            context.formSystemName = valMessageParts.RefName;
                            context.formGuid = valMessageParts.RefGuid;

                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.formName, valMessageParts.SourceError));

                        } else {
                            context.formName = context.Form.DisplayName;
                            context.formSystemName = context.Form.Name;
                            context.formGuid = context.Form.Guid;
                        }
                        break;

                    //Area item
                    case "AreaItem":
                        // In the lookup route for an area item, only the name and system name are
                        // set. controlGuid is not filled here, unlike the FormControl, ViewControl
                        // and Control cases.
                        if (context.Control == null) {
                            var con = GetPropertyByName(context.Action.Properties, "ControlID");
                            if (con != null && !string.IsNullOrEmpty(con.DisplayValue)) {
                                partDisplayValue = con.DisplayValue;
                            }
                            valMessageParts = GetValidationMessageParts(con != null ? con.Validation : null, ReferenceType.Control, partDisplayValue);
                            context.controlName = valMessageParts.RefDisplayName;
                            context.controlSystemName = valMessageParts.RefName;

                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.controlName, valMessageParts.SourceError));
                        } else {
                            context.controlGuid = context.Control.Guid;
                            // When a Control is present, the area item's display name comes from
                            // viewMviName rather than from the control.
                            context.controlName = context.viewMviName;
                            context.controlSystemName = context.Control.Name;
                        }
                        break;
                    //Form Control
                    //ViewControl
                    //Control
                    case "FormControl":
                    case "ViewControl":
                    case "Control":
                        if (context.Control == null) {
                            var con = GetPropertyByName(context.Action.Properties, "ControlID");
                            if (con != null && !string.IsNullOrEmpty(con.DisplayValue)) {
                                partDisplayValue = con.DisplayValue;
                            }
                            valMessageParts = GetValidationMessageParts(con != null ? con.Validation : null, ReferenceType.Control, partDisplayValue);
                            context.controlName = valMessageParts.RefDisplayName;
                            context.controlSystemName = valMessageParts.RefName;
                            context.controlGuid = valMessageParts.RefGuid;

                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.controlName, valMessageParts.SourceError));

                        } else {
                            context.controlGuid = context.Control.Guid;
                            // When the control has an empty DisplayName, its system Name is shown
                            // instead.
                            context.controlName = string.IsNullOrEmpty(context.Control.DisplayName) ? context.Control.Name : context.Control.DisplayName;
                            context.controlSystemName = context.Control.Name;
                        }
                        break;
                    //Panel
                    case "Panel":
                        if (context.Panel == null) {
                            var con = GetPropertyByName(context.Action.Properties, "PanelID");
                            if (con != null && !string.IsNullOrEmpty(con.DisplayValue)) {
                                partDisplayValue = con.DisplayValue;
                            }
                            valMessageParts = GetValidationMessageParts(con != null ? con.Validation : null, ReferenceType.Panel, partDisplayValue);
                            context.panelName = valMessageParts.RefDisplayName;
                            context.panelSystemName = valMessageParts.RefName;
                            context.panelGuid = valMessageParts.RefGuid;

                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.panelName, valMessageParts.SourceError));

                        } else {
                            // When the panel has no DisplayName, its Title property is shown.
                            if (!string.IsNullOrEmpty(context.Panel.DisplayName)) {
                                context.panelName = context.Panel.DisplayName;
                            } else {
                                context.panelName = context.Panel.Properties["Title"];
                            }
                            context.panelSystemName = context.Panel.Name;
                            context.panelGuid = context.Panel.Guid;
                        }
                        break;
                    //ViewMethod
                    case "ViewMethod":
                        var meth = GetPropertyByName(context.Action.Properties, "Method");
                        // The method name starts as the property's DisplayValue, or its raw Value
                        // when DisplayValue is null. It stays that way unless the validation flags
                        // below call for the lookup.
                        context.methodDisplayName = meth != null ? (meth.DisplayValue ?? meth.Value) : null;
                        // Status is a flag set. Each test masks one flag, so having either
                        // RequiresUpdate or Unresolvable set is enough to enter the lookup route,
                        // whatever other flags are also set.
                        if (meth != null && ((meth.Validation.Status & ValidationStatus.RequiresUpdate) == ValidationStatus.RequiresUpdate || (meth.Validation.Status & ValidationStatus.Unresolvable) == ValidationStatus.Unresolvable)) {
                            refTypes = new ReferenceType[] { ReferenceType.ObjectMethod, ReferenceType.ViewMethod };
                            if (meth != null && !string.IsNullOrEmpty(meth.DisplayValue)) {
                                partDisplayValue = meth.DisplayValue;
                            }
                            // A view method part can match a message about either a SmartObject
                            // method or a view method.
                            valMessageParts = GetValidationMessageParts(meth.Validation, refTypes, partDisplayValue);
                            context.methodDisplayName = valMessageParts.RefDisplayName;

                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.methodDisplayName, valMessageParts.SourceError));
                        }
                        break;
                    //Object
                    case "Object":
                        // The object is looked up only when ObjectName is still empty. The
                        // ObjectGuid set here is later read by GetMethodDisplayName, so a
                        // FormMethod part listed after the Object part can use it.
                        if (string.IsNullOrEmpty(context.ObjectName)) {
                            var con = GetPropertyByName(context.Action.Properties, "ObjectID");
                            if (con != null && !string.IsNullOrEmpty(con.DisplayValue)) {
                                partDisplayValue = con.DisplayValue;
                            }
                            valMessageParts = GetValidationMessageParts(con != null ? con.Validation : null, ReferenceType.Object, partDisplayValue);
                            context.ObjectName = valMessageParts.RefDisplayName;
                            context.ObjectSystemName = valMessageParts.RefName;
                            context.ObjectGuid = valMessageParts.RefGuid;

                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.ObjectName, valMessageParts.SourceError));
                        }
                        break;
                    //ObjectMethod
                    case "ObjectMethod":
                        var meth1 = GetPropertyByName(context.Action.Properties, "Method");
                        // Unlike the ViewMethod case, there is no fallback to the raw Value. A
                        // null DisplayValue leaves methodDisplayName null unless the lookup below
                        // replaces it.
                        context.methodDisplayName = meth1 != null ? meth1.DisplayValue : null;
                        if (meth1 != null && ((meth1.Validation.Status & ValidationStatus.RequiresUpdate) == ValidationStatus.RequiresUpdate || (meth1.Validation.Status & ValidationStatus.Unresolvable) == ValidationStatus.Unresolvable)) {
                            if (meth1 != null && !string.IsNullOrEmpty(meth1.DisplayValue)) {
                                partDisplayValue = meth1.DisplayValue;
                            }
                            valMessageParts = GetValidationMessageParts(meth1.Validation, ReferenceType.ObjectMethod, partDisplayValue);
                            context.methodDisplayName = valMessageParts.RefDisplayName;
                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.methodDisplayName, valMessageParts.SourceError));
                        }
                        break;
                    //FormMethod
                    case "FormMethod":
                        // The form method name is resolved through the method lookup chain rather
                        // than from a property. If nothing is found, the definition's Display text
                        // is used, and the part is recorded with an error built from an empty
                        // string.
                        context.methodDisplayName = GetMethodDisplayName(context, context.Action.Method);
                        if (string.IsNullOrEmpty(context.methodDisplayName)) {
                            context.methodDisplayName = partDisplayValue;
                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.methodDisplayName, new ValidationError("")));
                        }
                        break;
                    //Rule
                    case "Rule":
                        // The Rule part is resolved only when RuleFriendlyName is still empty.
                        // This lets an earlier step, such as a subform friendly-name lookup,
                        // supply it first.
                        if (string.IsNullOrEmpty(context.RuleFriendlyName)) {
                            var con = GetPropertyByName(context.Action.Properties, "EventID");
                            if (con != null && !string.IsNullOrEmpty(con.DisplayValue)) {
                                partDisplayValue = con.DisplayValue;
                            }
                            valMessageParts = GetValidationMessageParts(con != null ? con.Validation : null, ReferenceType.Event, partDisplayValue);
                            // Quotes at either end of the resolved name are trimmed. For example,
                            // "Save Rule" in quotes becomes Save Rule without them.
                            context.RuleFriendlyName = valMessageParts.RefDisplayName.TrimStart('"').TrimEnd('"');

                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.RuleFriendlyName, valMessageParts.SourceError));
                        }
                        break;
                    case "Process":
                        // The process is resolved again when it has no display name, or when the
                        // ProcessName property is flagged RequiresUpdate or Unresolvable. The
                        // result goes into processFullName, not processDisplayName.
                        if (string.IsNullOrEmpty(context.processDisplayName) || (context.Action.Properties.Get("ProcessName").Validation.Status & ValidationStatus.RequiresUpdate) == ValidationStatus.RequiresUpdate || (context.Action.Properties.Get("ProcessName").Validation.Status & ValidationStatus.Unresolvable) == ValidationStatus.Unresolvable) {
                            var prop = GetPropertyByName(context.Action.Properties, "ProcessName");
                            if (prop != null && !string.IsNullOrEmpty(prop.DisplayValue)) {
                                partDisplayValue = prop.DisplayValue;
                            }
                            valMessageParts = GetValidationMessageParts(prop != null ? prop.Validation : null, ReferenceType.WorkflowProcessProperty, partDisplayValue);
                            context.processFullName = valMessageParts.RefDisplayName;
                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.processFullName, valMessageParts.SourceError));
                        }
                        break;
                    case "Activity":
                        // This case follows the same rule as the Process case, using the
                        // ActivityFullName property. Its result is written to activityName.
                        if (string.IsNullOrEmpty(context.activityDisplayName) || (context.Action.Properties.Get("ActivityFullName").Validation.Status & ValidationStatus.RequiresUpdate) == ValidationStatus.RequiresUpdate || (context.Action.Properties.Get("ActivityFullName").Validation.Status & ValidationStatus.Unresolvable) == ValidationStatus.Unresolvable) {
                            var prop = GetPropertyByName(context.Action.Properties, "ActivityFullName");
                            if (prop != null && !string.IsNullOrEmpty(prop.DisplayValue)) {
                                partDisplayValue = prop.DisplayValue;
                            }
                            valMessageParts = GetValidationMessageParts(prop != null ? prop.Validation : null, ReferenceType.WorkflowActivityProperty, partDisplayValue);
                            context.activityName = valMessageParts.RefDisplayName;
                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.activityName, valMessageParts.SourceError));
                        }
                        break;
                    //ControlMethod
                    case "ControlMethod":
                        var meth2 = GetPropertyByName(context.Action.Properties, "Method");
                        context.methodDisplayName = meth2 != null ? meth2.DisplayValue : null;
                        if (meth2 != null && ((meth2.Validation.Status & ValidationStatus.RequiresUpdate) == ValidationStatus.RequiresUpdate ||
                            (meth2.Validation.Status & ValidationStatus.Unresolvable) == ValidationStatus.Unresolvable)) {
                            // A control method part matches only messages whose reference type is
                            // ControlMethod.
                            refTypes = new ReferenceType[] { ReferenceType.ControlMethod };
                            if (meth2 != null && !string.IsNullOrEmpty(meth2.DisplayValue)) {
                                partDisplayValue = meth2.DisplayValue;
                            }
                            valMessageParts = GetValidationMessageParts(meth2.Validation, refTypes, partDisplayValue);
                            context.methodDisplayName = valMessageParts.RefDisplayName;
                            context.InvalidPartsDictionary.Add(partName, new InvalidPart(context.methodDisplayName, valMessageParts.SourceError));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Gets the expression by source type from operands.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <returns></returns>
        private PropertyExpression GetExpressionBySourceTypeFromOperands(Context context, PropertyExpressionSourceType sourceType) {
            // Looks through each condition expression's operands in order and returns the first
            // PropertyExpression whose SourceType matches. It returns null when none matches.
            // Every top-level expression is cast to OperatorExpression, so any other kind would
            // throw InvalidCastException.
            PropertyExpression propExpr = null;
            for (int i = 0; i < context.Condition.Expressions.Count && propExpr == null; i++) {
                ExpressionCollection operands = ((OperatorExpression)context.Condition.Expressions[i]).Operands;
                for (int j = 0; j < operands.Count && propExpr == null; j++) {
                    PropertyExpression pExpr = operands[j] as PropertyExpression;
                    if (pExpr != null && pExpr.SourceType == sourceType) {
                        propExpr = pExpr;
                    }
                }
            }
            return propExpr;
        }

        /// <summary>
        /// Gets the property by name.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="name">Name of the property.</param>
        /// <returns></returns>
        private Authoring.Property GetPropertyByName(Authoring.PropertyCollection properties, string name) {
            Authoring.Property prop = null;
            // Names are compared case-insensitively with invariant culture, and the loop stops at
            // the first match. For example, "viewid" finds a property named "ViewID". The method
            // returns null when no property has the name.
            for (int i = 0; i < properties.Count && prop == null; i++) {
                if (properties[i].Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)) {
                    prop = properties[i];
                }
            }

            return prop;
        }

        private PropertyExpression GetPropertyExpressionBySourceType(ExpressionCollection expressions, PropertyExpressionSourceType sourceType) {
            PropertyExpression propExpr = null;
            // Every element is cast to PropertyExpression, so a collection holding any other
            // expression type throws. The first element with the matching SourceType is returned,
            // or null if none matches.
            for (int j = 0; j < expressions.Count && propExpr == null; j++) {
                if (((PropertyExpression)expressions[j]).SourceType == sourceType) {
                    propExpr = (PropertyExpression)expressions[j];
                }
            }
            return propExpr;
        }

        /// <summary>
        /// Gets the validation message parts.
        /// </summary>
        /// <param name="validation">The validation.</param>
        /// <returns></returns>
        private ValidationMessageParts GetValidationMessageParts(ValidationResult validation, ReferenceType[] refType, string defaultDisplayValue, bool useDefaultInsteadOfSystemName = false) {
            var valMessageParts = new ValidationMessageParts();
            // Without a validation result there is nothing to resolve. The caller's default label
            // is returned with an empty GUID.
            if (validation == null) {
                valMessageParts.RefDisplayName = defaultDisplayValue;
                valMessageParts.RefGuid = Guid.Empty;
                return valMessageParts;
            }

            ValidationError sourceError = null;
            // The messages are scanned in order until one has a reference type in refType.
            // valMessageParts is rebuilt on every pass, so after the loop it holds the parts of
            // the matching message.
            for (int i = 0; i < validation.Messages.Count && sourceError == null; i++) {
                valMessageParts = new ValidationMessageParts(validation.Messages[i]);
                if (refType.Contains(valMessageParts.RefType)) {
                    sourceError = validation.Messages[i];
                }
            }
            // When no message matches, the default label and an empty GUID are returned, the same
            // as for a null validation.
            if (sourceError == null) {
                valMessageParts = new ValidationMessageParts();
                valMessageParts.RefDisplayName = defaultDisplayValue;
                valMessageParts.RefGuid = Guid.Empty;
                return valMessageParts;
            }
            var name = string.Empty;
            // The name is chosen in this order: the message's display name, then its system name
            // (skipped when useDefaultInsteadOfSystemName is true), then the default. For example,
            // an empty display name with system name Customer gives Customer. With the flag set,
            // the same message gives the default label.
            if (!string.IsNullOrEmpty(valMessageParts.RefDisplayName)) {
                name = valMessageParts.RefDisplayName;
            }
            if (string.IsNullOrEmpty(name) && useDefaultInsteadOfSystemName == false) {
                name = valMessageParts.RefName;
            }
            if (string.IsNullOrEmpty(name)) {
                name = defaultDisplayValue;
            }
            valMessageParts.RefDisplayName = name;

            return valMessageParts;
        }

        /// <summary>
        /// This overload matches one reference type instead of a set, with the same fallback and
        /// naming order.
        /// </summary>
        private ValidationMessageParts GetValidationMessageParts(ValidationResult validation, ReferenceType refType, string defaultDisplayValue, bool useDefaultInsteadOfSystemName = false) {
            var valMessageParts = new ValidationMessageParts();
            if (validation == null) {
                valMessageParts.RefDisplayName = defaultDisplayValue;
                valMessageParts.RefGuid = Guid.Empty;
                return valMessageParts;
            }

            ValidationError sourceError = null;
            for (int i = 0; i < validation.Messages.Count && sourceError == null; i++) {
                valMessageParts = new ValidationMessageParts(validation.Messages[i]);
                
                if (refType == valMessageParts.RefType) {
                    sourceError = validation.Messages[i];
                }
            }
            if (sourceError == null) {
                valMessageParts = new ValidationMessageParts();
                valMessageParts.RefDisplayName = defaultDisplayValue;
                valMessageParts.RefGuid = Guid.Empty;
                return valMessageParts;
            }
            var name = string.Empty;
            if (!string.IsNullOrEmpty(valMessageParts.RefDisplayName)) {
                name = valMessageParts.RefDisplayName;
            }
            if (string.IsNullOrEmpty(name) && useDefaultInsteadOfSystemName == false) {
                name = valMessageParts.RefName;
            }
            if (string.IsNullOrEmpty(name)) {
                name = defaultDisplayValue;
            }
            valMessageParts.RefDisplayName = name;

            return valMessageParts;
        }

        /// <summary>
        /// Validates the part values.
        /// </summary>
        /// <param name="partsNode">The parts node.</param>
        /// <param name="context">The context.</param>
        private void ValidatePartValues(XmlNode partsNode, Context context) {
            // Only entries whose names match a Part node under partsNode change the XML. Entries
            // with no matching Part are skipped, and the Part name is encoded before it goes into
            // the XPath predicate.
            if (context.InvalidPartsDictionary != null && context.InvalidPartsDictionary.Count > 0) {
                foreach (KeyValuePair<string, InvalidPart> kvp in context.InvalidPartsDictionary) {
                    XmlNode part = partsNode.SelectSingleNode("Part[@Name=" + XmlHelper.XPathParameterEncode(kvp.Key) + "]");
                    if (part != null) {
                        if (partsNode.Attributes["Invalid"] == null) {
                            part.Attributes.Append(part.OwnerDocument.CreateAttribute("Invalid"));
                        }
                        // Every listed part is marked with Invalid set to true, even when no error
                        // message is attached.
                        part.Attributes["Invalid"].Value = "true";
                        // A message is written only when the entry has an error with non-empty
                        // text.
                        if (kvp.Value.Error != null && !string.IsNullOrEmpty(kvp.Value.Error.Message)) {
                            if (partsNode.Attributes["ValidationMessages"] == null) {
                                part.Attributes.Append(part.OwnerDocument.CreateAttribute("ValidationMessages"));
                                part.Attributes["ValidationMessages"].Value = kvp.Value.Error.Message;
                            } else {
                                // This branch joins the new message onto the part's existing
                                // ValidationMessages with a semicolon. For example, A followed by
                                // B gives A;B.
                                part.Attributes["ValidationMessages"].Value = string.Format("{0};{1}", part.Attributes["ValidationMessages"].Value, kvp.Value.Error.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the name of the method display.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="force">if set to <c>true</c> [force].</param>
        /// <returns></returns>
        private string GetMethodDisplayName(Context context, string methodName, bool force = false) {
            // Methods e.g. Done/Cancel/Close/Save/LookupButton etc are not ObjectMethods/SmartMethods
            string name = string.Empty;
            string methodDisplayName;
            // The lookup tries sources in order and stops at the first non-empty name. It starts
            // with SmartObject methods of ObjectGuid, when that GUID is set. It returns an empty
            // string when nothing matches.
            if (!context.ObjectGuid.Equals(Guid.Empty) && InfoProvider.TryGetSmartMethodDisplayName(context.ObjectGuid, methodName, out methodDisplayName)) {
                name = methodDisplayName;
            }
            // The view sources are tried only when a View is on the context or force is true. With
            // force and no View, only the FormsHelper lookup runs for view methods and events.
            if (force || context.View != null) {
                if (string.IsNullOrEmpty(name)) {
                    if (context.View != null && context.View.Source != null) {
                        // The view's SourceID must be a GUID string. Otherwise the Guid
                        // constructor throws FormatException.
                        Guid dataView = new Guid(context.View.Source.SourceID);
                        if (!dataView.Equals(Guid.Empty) && InfoProvider.TryGetSmartMethodDisplayName(dataView, methodName, out methodDisplayName)) {
                            name = methodDisplayName;
                        }
                    }
                    // compare the method name with items from FormsHelper for Methods and ViewEvents, because ViewEvents are not SmartMethods
                    if (string.IsNullOrEmpty(name)) {
                        // Each fallback creates a new FormsHelper on the current connection. Item
                        // names are compared with ==, which is case-sensitive, and the first
                        // match's DisplayName wins.
                        FormsHelper helper = new FormsHelper(GetConnection(), _enabledFeatures);
                        foreach (Item item in helper.GetItems(ResultTypes.ViewMethods | ResultTypes.ViewEvents)) {
                            if (item.Name == methodName) {
                                name = item.DisplayName;
                                break;
                            }
                        }
                    }
                }
            }
            // Form events are tried last, and only when a Form is on the context or force is true.
            if (force || context.Form != null) {
                if (string.IsNullOrEmpty(name)) {
                    // compare the method name with items from FormsHelper for FormEvents, because FormEvents are not SmartMethods
                    FormsHelper helper = new FormsHelper(GetConnection(), _enabledFeatures);
                    foreach (Item item in helper.GetItems(ResultTypes.FormEvents)) {
                        if (item.Name == methodName) {
                            name = item.DisplayName;
                            break;
                        }
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Gets the GUID string.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <returns></returns>
        private string GetGuidString(Guid guid) {
            // An empty GUID becomes an empty string instead of a string of zeros.
            return guid == Guid.Empty ? "" : guid.ToString();
        }

        /// <summary>
        /// Gets the sub form action for the property based event
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="subformGuid">The subform GUID.</param>
        /// <param name="event">The event.</param>
        /// <returns></returns>
        private Action GetSubFormAction(Context context, Guid subformGuid, Event @event) {
            //For situation when there ara two actions with event that point to the same subform action
            //we need just one of them which point to the instance action with the guids of the same form and 
            //subform and action in the instance branch
            var targetActions = @event.State.FindSubActions(action => false, action => action.SubFormGuid == subformGuid, true);

            // When several actions point at the subform and the event has an instance GUID, the
            // list is narrowed to actions with the same instance. The narrowing is applied only if
            // it keeps at least one action.
            if (targetActions.Count > 1 && @event.InstanceGuid != Guid.Empty) {
                var instaceActions = targetActions.Where(action => action.InstanceGuid == @event.InstanceGuid).ToList();
                if (instaceActions.Count > 0) {
                    targetActions = instaceActions;
                }
            }
            // If several actions still remain, actions that are not references are preferred.
            // Again, the narrowing applies only if some remain.
            if (targetActions.Count > 1) {
                var actionsNoReferences = targetActions.Where(action => !action.IsReference).ToList();
                if (actionsNoReferences.Count > 0) {
                    targetActions = actionsNoReferences;
                }
            }

            // The first remaining action is returned and, when a context is given, also stored as
            // its SubItemAction. The method returns null when no action points at the subform.
            if (targetActions != null && targetActions.Count > 0) {
                if (context != null) {
                    context.SubItemAction = targetActions[0];
                }
                return targetActions[0];
            }
            return null;
        }

        private string GetEventFriendlyNameForSubForm(Event @event) {
            //2.1 (subform owner event with EventFriendlyName) The natural language format is as “In <sub form’s display name in Data Item’s repository> <event’s FriendlyName>”
            string ruleFriendlyName = string.Empty;
            // An event with neither a Form nor a View has no states to search, so the result is an
            // empty string.
            if(@event.Form == null && @event.View == null) {
                return ruleFriendlyName;
            }
                
            Guid subformGuid = @event.SubFormGuid;

            // The search uses the form's states when the event has a Form, and otherwise the
            // view's states.
            var targetActions = (@event.Form != null ? @event.Form.States : @event.View.States)
                .FindSubActions(action => false, action => action.SubFormGuid == subformGuid);

            // As in GetSubFormAction, a matching instance GUID narrows the list only when some
            // action matches it. Reference actions are not filtered out here.
            if (targetActions.Count > 1 && @event.InstanceGuid != Guid.Empty) {
                var instaceActions = targetActions.Where(action => action.InstanceGuid == @event.InstanceGuid).ToList();
                if (instaceActions.Count > 0) {
                    targetActions = instaceActions;
                }
            }
            Action targetAction = null;
            if (targetActions != null && targetActions.Count > 0) {
                targetAction = targetActions[0];
            }

            if (targetAction != null) {
                var targetEvent = targetAction.Handler.Event;
                // When the target event has no stored RuleFriendlyName, a context is built for it.
                // The result is saved back into its properties, so later calls read the stored
                // value instead of building the context again.
                if (string.IsNullOrEmpty(targetEvent.Properties["RuleFriendlyName"])) {
                    ruleFriendlyName = BuildContext(targetEvent).RuleFriendlyName;
                    //There is case when objects are recreated when rules are read from form or view 
                    //that RuleFriendlyName isn't set but __ViewID and __FormID could be set
                    //in that situation connection could be obtained from event.Form || event.View
                    //in that situation we set property to avoid rereading it next time
                    targetEvent.Properties.Set("RuleFriendlyName", ruleFriendlyName);
                }
                else {
                    ruleFriendlyName = targetEvent.Properties["RuleFriendlyName"];
                }
            }

            return ruleFriendlyName;
        }

        /// <summary>
        /// Returns the friendly name of the event that owns the given action, building the event's
        /// context when needed.
        /// </summary>
        private string GetEventFriendlyNameForSubForm(Action action) {
            //2.1 (subform owner event with EventFriendlyName) The natural language format is as “In <sub form’s display name in Data Item’s repository> <event’s FriendlyName>”
            string ruleFriendlyName = string.Empty;
            Event targetEvent = GetEvent(action);
            // The name is rebuilt when none is stored or the action is a reference. Events listed
            // in _eventBuildContextPerformed are not built again. For those, the stored property
            // is returned, which may still be empty.
            if (string.IsNullOrEmpty(targetEvent.Properties["RuleFriendlyName"]) || action.IsReference) {
                if (!_eventBuildContextPerformed.Contains(targetEvent.Guid)) {
                    ruleFriendlyName = BuildContext(targetEvent).RuleFriendlyName;
                }
                else {
                    ruleFriendlyName = targetEvent.Properties["RuleFriendlyName"];//we can't reset context, this should have been filled already (actions are usually processed in order)
                }
            } else {
                ruleFriendlyName = targetEvent.Properties["RuleFriendlyName"];
            }
            return ruleFriendlyName;
        }
        private string GetResource(string resourceName, string value) {
            // The resource key is made by inserting value into resourceName. For example,
            // "Key_{0}" with "Save" looks up "Key_Save". When the lookup returns null or empty,
            // value itself is returned.
            string content = SR.GetString(string.Format(resourceName, value));

            if (string.IsNullOrEmpty(content)) {
                return value;
            }

            return content;
        }
        #endregion
    }
}
