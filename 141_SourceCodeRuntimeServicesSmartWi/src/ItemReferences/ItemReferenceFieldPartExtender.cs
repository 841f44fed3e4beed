/*
 * Models item-reference field parts of two persisted object types and rewrites them when the
 * objects they point at are remapped. Shred finds the part's itemReference element in the
 * process-scoped ItemReferences XML field. It then defers building a complex type that holds the
 * reference type, the name, a child type with references to a SmartObject method and property, and
 * a display-name template. Alter reads those members back by name, so the names written in Shred
 * and read in Alter must stay in step. RefactorSmartObjectItemReferenceNode then writes the new
 * object, method and property names into the process XML, the part's Settings XML and its display
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.Workflow;
using SourceCode.Runtime.Services.Workflow.Extenders;
using SourceCode.Runtime.Services.Extensibility;

using static SourceCode.Runtime.Services.PersistableObjects.ComponentModelExtensions;
using static SourceCode.Runtime.Services.PersistableObjects.PoShreddingExtensions;


namespace SourceCode.Runtime.Services.SmartWizards.ItemReferences
{
    /// <summary>
    /// One extender is registered for both persisted types, the workflow design part and the forms
    /// part. DetermineMode and GetPropertyNames tell them apart at run time.
    /// </summary>
    [WorkflowExtenderExport]
    [HandlesPoType("SourceCode.Workflow.Design.ItemReferenceFieldPart", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d"), HandlesPoType("SourceCode.Workflow.Design.Forms.FieldParts.FormsItemReferencePart", "SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesType(nameof(ItemReferenceFieldPart), "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
    class ItemReferenceFieldPartExtender : FieldPartExtenderBase
    {
        /// <summary>
        /// Both assemblies are built from full assembly-qualified strings. The PoType values below
        /// are formed by adding a type name to them.
        /// </summary>
        private static readonly PoAssembly AssemblyWorkflowDesign = "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
        private static readonly PoAssembly AssemblyWorkflowDesignForms = "SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
        /// <summary>
        /// DetermineMode compares an object's type with this value to pick the property names.
        /// </summary>
        internal static readonly PoType ItemReferenceFieldPart = AssemblyWorkflowDesign + "SourceCode.Workflow.Design.ItemReferenceFieldPart";
        internal static readonly PoType FormsItemReferencePart = AssemblyWorkflowDesignForms + "SourceCode.Workflow.Design.Forms.FieldParts.FormsItemReferencePart";
        /// <summary>
        /// Holds the exact names of the ItemReferenceType members, compared case-sensitively. Shred
        /// and Alter check a stored type string against this set before calling Enum.Parse, so an
        /// unknown string skips the work instead of throwing.
        /// </summary>
        static readonly HashSet<string> ItemReferenceTypes = new HashSet<string>(Enum.GetNames(typeof(ItemReferenceType)));

        /// <summary>
        /// Names the modelled type ItemReferenceFieldPart in the urn:SourceCode/Workflow namespace
        /// and derives it from the base extender's type, matching the HandlesType attribute above.
        /// </summary>
        protected override TypeRef CreateBaseType()
        {
            return new TypeRef(nameof(ItemReferenceFieldPart), "urn:SourceCode/Workflow", base.CreateBaseType());
        }

        /// <summary>
        /// Every object that is not exactly the ItemReferenceFieldPart type is treated as a forms
        /// part, including any other type routed here.
        /// </summary>
        protected ItemReferenceBaseType DetermineMode(PoObject obj)
        {
            if (obj.ObjectType == ItemReferenceFieldPart)
                return ItemReferenceBaseType.ItemReferenceFieldPart;
            else
                return ItemReferenceBaseType.FormsItemReferencePart;
        }

        /// <summary>
        /// Forms parts store the reference name in Value and its label in DisplayName. The workflow
        /// design part uses the longer ItemReference-prefixed names. Both Shred and Alter read and
        /// write through these names.
        /// </summary>
        static void GetPropertyNames(ItemReferenceBaseType type, out string itemReferenceNamePropertyName, out string itemReferenceDisplayNamePropertyName)
        {
            if (type == ItemReferenceBaseType.FormsItemReferencePart)
            {
                itemReferenceNamePropertyName = "Value";
                itemReferenceDisplayNamePropertyName = "DisplayName";
            }
            else
            {
                itemReferenceNamePropertyName = "ItemReferenceName";
                itemReferenceDisplayNamePropertyName = "ItemReferenceDisplayName";
            }
        }

        /// <summary>
        /// Produces nothing unless the process XML holds an itemReference element with both the
        /// part's name and type. The complex type itself is built later, in the CompletesWith
        /// callback.
        /// </summary>
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            var obj = information.PoObject;
            var mode = DetermineMode(obj);

            GetPropertyNames(mode, out var itemReferenceNamePropertyName, out var itemReferenceDisplayNamePropertyName);

            // The name comes from the mode-specific property, so forms parts read Value here.
            var itemReferenceName = (string)obj.PropertyValue(itemReferenceNamePropertyName);
            // A part with no stored type is treated as a SmartObjectItem reference.
            var itemReferenceTypeString = (string)obj.PropertyValue(nameof(ItemReferenceType)) ?? nameof(ItemReferenceType.SmartObjectItem);
            var runtimeProperty = (string)obj.PropertyValue("RuntimeProperty");
            // A missing ValueType falls back to System.Object before the CLR type is resolved and
            // mapped to a data type.
            var valueType = Type.GetType((string)obj.PropertyValue("ValueType") ?? "System.Object");
            var valueTypeRef = new TypeRef(TypeRef.GetDataType(valueType));

            // The value is taken from the first XmlField named ItemReferences with Process scope.
            // Without one, the "<null />" fallback parses to a document whose root is not
            // itemReferences, so the lookup below finds nothing and the shred is skipped.
            var processItemReferencesValue = XDocument.Parse((string)obj.Document.Properties("Process")
                .Properties("XmlFields").Properties("XmlField")
                .Where(x => (string)x.PropertyValue("Name") == "ItemReferences" && (string)x.PropertyValue("Scope") == "Process")
                .Properties("Value")
                .Values()
                .FirstOrDefault() ?? "<null />");

            // Matches on both the name and the type attributes. A reference whose name exists
            // under a different type is not found.
            var itemReferencesNode = processItemReferencesValue.Elements("itemReferences")
                .Elements("itemReference")
                .Where(x => (string)x.Attribute("name") == itemReferenceName && (string)x.Attribute("type") == itemReferenceTypeString)
                .FirstOrDefault();

            // The set check keeps the Enum.Parse below from failing on an unknown type string.
            if (itemReferencesNode != null && !string.IsNullOrEmpty(itemReferenceName)
                && ItemReferenceTypes.Contains(itemReferenceTypeString))
            {
                // The stored displayName attribute is the source that CreateTemplate later turns
                // into a template.
                var refDisplayName = (string)itemReferencesNode.Attribute("displayName");

                var itemReferenceType = (ItemReferenceType)Enum.Parse(typeof(ItemReferenceType), itemReferenceTypeString);

                // Existing children are captured now and attached to the new type at the end of
                // the callback.
                var children = information.GetChildren();

                information.CompletesWith(ifo =>
                {
                    // Create a CT for all ItemReferences
                    var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
                    // The ForceUpdate call on the new type pairs with Alter, which only acts when
                    // the changed item reports IsForcedUpdate.
                    var ctNs = ct.CreateNamespace();

                    ct.ForceUpdate();

                    // Alter reads this value back through GetMember("ItemReferenceType") to find
                    // the child type and choose how to alter it.
                    ct.Members.Add(new Property(nameof(ItemReferenceType), ctNs, new TypeRef(DataType.Text), AssignableModifiers.ReadOnly, new ValueRef(itemReferenceTypeString), false));
                    // This is stored under the fixed name ItemReferenceName in both modes, because
                    // Alter reads it by that name.
                    ct.Members.Add(new Property("ItemReferenceName", ctNs, new TypeRef(DataType.Text), AssignableModifiers.ReadOnly, new ValueRef(itemReferenceName), false));

                    // The child type is named after the reference type string, so Alter can find
                    // it with GetMember using the same string. The type-specific references are
                    // added to it.
                    var childCt = new ComplexType(itemReferenceTypeString, ctNs, new TypeRef("K2Field", "urn:SourceCode/Workflow"));
                    ct.Members.Add(childCt);

                    // Stays null for any type without a case below. CreateTemplate then escapes
                    // the stored display name as plain text.
                    string refDisplayNameFormat = null;

                    // Start shredding references depending on the type
                    switch (itemReferenceType)
                    {
                        case ItemReferenceType.SmartObjectItem:
                            // Returns the display name of the referenced SmartObject, or null when
                            // it cannot be resolved.
                            refDisplayNameFormat = ShredSmartObjectItem(ifo, childCt, itemReferenceName, runtimeProperty, valueTypeRef, itemReferencesNode, itemReferenceNamePropertyName, itemReferenceDisplayNamePropertyName);
                            break;
                    }

                    // Example: a stored name "Customer Details" with object display name "Customer
                    // Details" becomes the template "^". A missing stored name also gives "^", so
                    // the label later follows the object's display name exactly.
                    refDisplayName = CreateTemplate(refDisplayName, refDisplayNameFormat);
                 
                    // Alter reads this template back and applies it to the new object's display
                    // name.
                    ct.Members.Add(new Property("ItemReferenceDisplayNameTemplate", ctNs, new TypeRef(DataType.Text), AssignableModifiers.ReadOnly, new ValueRef(refDisplayName), false));

                    // Make sure customers that used to reference this field can find their references.
                    children.AddTo(ct);

                    return ct;
                });
            }
        }

        /// <summary>
        /// Runs only for forced updates. The item-reference complex type is taken as the
        /// grandparent of the changed item, so the cast assumes that nesting.
        /// </summary>
        public override void Alter(PoAlterInformation alterInfo)
        {
            if (alterInfo.ChangedItem.IsForcedUpdate())
            {
                var context = ItemReferenceProcessFeature.GetRemappingContext(alterInfo);
                var ct = (ComplexType)alterInfo.ChangedItem.ParentItem.ParentItem;

                GetPropertyNames(
                    DetermineMode(alterInfo.Reference),
                    out string itemReferenceNamePropertyName,
                    out string itemReferenceDisplayNamePropertyName);

                // The old name is read from the unchanged reference object, because the process
                // XML still lists the reference under that name.
                var oldItemReferenceName = (string)alterInfo.Reference.PropertyValue(itemReferenceNamePropertyName);
                // Reads the type, name and template from the members that Shred's callback wrote.
                var itemReferenceTypeString = ct.GetMember<Property>("ItemReferenceType").GetValue();
                var itemReferenceName = ct.GetMember<Property>("ItemReferenceName").GetValue();
                var displayNameTemplate = ct.GetMember<Property>("ItemReferenceDisplayNameTemplate").GetValue();
                var childCt = ct.GetMember<ComplexType>(itemReferenceTypeString);

                // Get a reference to the original ItemReferences node
                var processItemReferencesValue = alterInfo.Reference.Document.Properties("Process")
                    .Properties("XmlFields").Properties("XmlField").Where(x => (string)x.PropertyValue("Name") == "ItemReferences" && (string)x.PropertyValue("Scope") == "Process")
                    .Properties("Value").FirstOrDefault();

                // Falls back to "<null />" the same way Shred does, leaving itemReferencesNode
                // null when there is no process field or value.
                var originalProcessItemReferencesValue = (processItemReferencesValue == null ? null : (string)processItemReferencesValue.Values().FirstOrDefault()) ?? "<null />";
                var itemReferencesNode = XDocument.Parse(originalProcessItemReferencesValue).Elements("itemReferences").Elements("itemReference")
                    .Where(x => (string)x.Attribute("name") == oldItemReferenceName && (string)x.Attribute("type") == itemReferenceTypeString)
                    .FirstOrDefault();

                // The child type and a known type string are required. itemReferencesNode may
                // still be null; the refactoring then skips the process XML and still updates the
                // part's own properties.
                if (childCt != null
                    && !string.IsNullOrEmpty(itemReferenceName)
                    && !string.IsNullOrEmpty(itemReferenceTypeString)
                    && ItemReferenceTypes.Contains(itemReferenceTypeString))
                {
                    var itemReferenceType = (ItemReferenceType)Enum.Parse(typeof(ItemReferenceType), itemReferenceTypeString);

                    // The replacement's Settings XML is parsed once, edited in place by the
                    // type-specific step, and serialized back below.
                    var replacementSettings = (string)alterInfo.Replacement.PropertyValue("Settings");
                    var settings = replacementSettings == null ? null : XDocument.Parse(replacementSettings).Root;

                    // Start altering references depending on the type
                    switch (itemReferenceType)
                    {
                        case ItemReferenceType.SmartObjectItem:
                            AlterSmartObjectItem(alterInfo, childCt, itemReferenceName, itemReferencesNode, settings, itemReferenceNamePropertyName, itemReferenceDisplayNamePropertyName, context, displayNameTemplate);
                            break;
                    }

                    // Save the changed settings
                    if (settings != null)
                    {
                        // Replaces the whole Settings value with the edited XML.
                        var settingsValue = alterInfo.Replacement.Property("Settings");
                        settingsValue.Clear();
                        settingsValue.Append(new PoValue(settings.ToString()));
                    }

                    // Writes back the root of the whole parsed document, as CDATA. Any other
                    // itemReference elements stay in place and only the matched one carries
                    // changes.
                    if (processItemReferencesValue != null && itemReferencesNode != null)
                    {
                        processItemReferencesValue.Clear();
                        processItemReferencesValue.Append(new PoValue(itemReferencesNode.Document.Root.ToString()) { IsCData = true });
                    }
                }
            }
        }

        /// <summary>
        /// Expands a template made by CreateTemplate. '^' becomes the value, and a backslash makes
        /// the next character literal. Example: "Order ^ Item" with "Invoice" gives "Order Invoice
        /// Item", and "\^" gives "^". A trailing lone backslash is dropped. An empty template or
        /// value returns null, which keeps callers from overwriting the display name.
        /// </summary>
        static string ApplyTemplate(string template, string value)
        {
            if (string.IsNullOrEmpty(template))
                return null;

            if (string.IsNullOrEmpty(value))
                return null;

            var output = new System.Text.StringBuilder(value.Length);
            var escaping = false;

            for (int i = 0; i < template.Length; i++)
            {
                char c = template[i];

                if (escaping)
                {
                    output.Append(c);
                    escaping = false;
                }
                else if (c == '\\')
                {
                    escaping = true;
                }
                else if (c == '^')
                {
                    output.Append(value);
                }
                else
                {
                    output.Append(c);
                }
            }

            return output.ToString();
        }

        /// <summary>
        /// Turns a display name into a template by putting '^' where the SmartObject display name
        /// occurs and escaping every literal backslash and caret.
        /// </summary>
        static string CreateTemplate(string source, string value)
        {
            // Without a stored display name, the whole label becomes the object display name.
            if (string.IsNullOrEmpty(source))
                return "^";

            // Without an object display name, the result has no placeholder and ApplyTemplate just
            // returns the original text.
            if (string.IsNullOrEmpty(value))
                return source.Replace("\\", "\\\\").Replace("^", "\\^");

            // Values longer than three characters that contain a non-letter-or-digit, or more than
            // one capital plus a lowercase letter (such as "Customer Details" or "OrderItem"), are
            // replaced anywhere in the source. Other values are only replaced inside word
            // segments.
            if ((value.Any(x => !char.IsLetterOrDigit(x))
                || value.Count(x => char.IsLetter(x) && char.IsUpper(x)) > 1 && value.Any(x => char.IsLetter(x) && char.IsLower(x)))
                && value.Length > 3) 
                return CreateSimpleTemplate(source, value);

            var output = new System.Text.StringBuilder();

            // Example: source "OrderItem" with value "Order" splits into "Order" and "Item". Only
            // the first segment matches, so the template is "^Item". The match is
            // case-insensitive, but the Replace inside is not, so a segment such as "order" stays
            // unchanged.
            foreach (var segment in SplitBoundary(source))
            {
                if (segment.StartsWith(value, StringComparison.InvariantCultureIgnoreCase) || segment.EndsWith(value, StringComparison.InvariantCultureIgnoreCase))
                {
                    output.Append(CreateSimpleTemplate(segment, value));
                }
                else
                {
                    // Non-matching segments are escaped so their literal characters survive
                    // ApplyTemplate.
                    output.Append(segment.Replace("\\", "\\\\").Replace("^", "\\^"));
                }
            }

            return output.ToString();
        }

        /// <summary>
        /// Escapes the value the same way as the source before replacing it, so the replacement
        /// still matches when the value contains backslashes or carets. Every case-sensitive
        /// occurrence becomes '^'.
        /// </summary>
        static string CreateSimpleTemplate(string source, string value)
        {
            var escapedValue = value.Replace("\\", "\\\\").Replace("^", "\\^");

            return source.Replace("\\", "\\\\").Replace("^", "\\^").Replace(escapedValue, "^");
        }

        /// <summary>
        /// Splits text into word segments whose concatenation is the input, so no character is
        /// lost. State 0 collects runs of non-letters and non-digits. State 3 classifies the next
        /// character. State 1 collects capitals. State 2 collects lowercase letters and digits. A
        /// 'pending' flag makes the same character be handled again after a state change.
        /// </summary>
        static IEnumerable<string> SplitBoundary(string value)
        {
            int state = 0;
            var result = new System.Text.StringBuilder();

            for (int i = 0; i < value.Length; i++)
            {
                var c = value[i];
                var pending = true;

                while (pending)
                {
                    pending = false;

                    switch (state)
                    {
                        case 0:
                            if (char.IsLetterOrDigit(c))
                            {
                                // A letter or digit ends the current separator run, which is
                                // emitted as its own segment.
                                if (result.Length > 0)
                                    yield return result.ToString();

                                result.Clear();
                                state = 3;
                                pending = true;
                            }
                            else
                            {
                                result.Append(c);
                            }
                            break;

                        case 1:
                            // A lowercase letter or digit after capitals moves to state 2 without
                            // emitting anything. "XMLParser" therefore stays one segment, while
                            // "OrderID" splits into "Order" and "ID".
                            if (char.IsLetterOrDigit(c) && !char.IsUpper(c))
                            {
                                state = 2;
                                pending = true;
                            }
                            else if (char.IsLetter(c) && char.IsUpper(c))
                            {
                                result.Append(c);
                            }
                            else
                            {
                                if (result.Length > 0)
                                    yield return result.ToString();

                                result.Clear();
                                state = 0;
                                pending = true;
                            }
                            break;

                        case 2:
                            // A capital or separator ends the lowercase run. Digits stay in it, so
                            // "Item2" is one segment.
                            if (char.IsLetterOrDigit(c) && !char.IsUpper(c))
                            {
                                result.Append(c);
                            }
                            else
                            {
                                if (result.Length > 0)
                                    yield return result.ToString();

                                result.Clear();
                                state = 3;
                                pending = true;
                            }
                            break;

                        case 3:
                            if (char.IsLetter(c) && char.IsUpper(c))
                                state = 1;
                            else if (char.IsLetterOrDigit(c))
                                state = 2;
                            else
                                state = 0;

                            pending = true;
                            break;
                    }
                }
            }

            // Emits the last segment, which was never followed by a boundary.
            if (result.Length > 0)
                yield return result.ToString();
        }

        /// <summary>
        /// Reads the object name, method name and method type from the reference's settings/method
        /// XML and records a property-on-method reference on the child type. It returns the
        /// resolved object's display name, or null.
        /// </summary>
        string ShredSmartObjectItem(PoShredInformation information, ComplexType childCt, string itemReferenceName, string runtimeProperty, TypeRef valueType, XElement itemReferencesNode, string itemReferenceNamePropertyName, string itemReferenceDisplayNamePropertyName)
        {
            #region Do shred
            var settings = (string)itemReferencesNode.Elements("settings").Elements("method").Elements("objectName").FirstOrDefault();
            var methodName = (string)itemReferencesNode.Elements("settings").Elements("method").Elements("methodName").FirstOrDefault();
            var methodType = (string)itemReferencesNode.Elements("settings").Elements("method").Elements("methodType").FirstOrDefault();

            // A reference is only recorded when the part names a runtime property.
            if (!string.IsNullOrEmpty(runtimeProperty))
            {
                // Strips the .XML, .FileName, .Content, .Display and .Link markers wherever they
                // appear, leaving the bare property name. RefactorSmartObjectItemReferenceNode
                // re-appends the matching suffix from the replacement's own value.
                if (runtimeProperty.Contains(".XML"))
                    runtimeProperty = runtimeProperty.Replace(".XML", "");
                if (runtimeProperty.Contains(".FileName"))
                    runtimeProperty = runtimeProperty.Replace(".FileName", "");
                if (runtimeProperty.Contains(".Content"))
                    runtimeProperty = runtimeProperty.Replace(".Content", "");
                if (runtimeProperty.Contains(".Display"))
                    runtimeProperty = runtimeProperty.Replace(".Display", "");
                if (runtimeProperty.Contains(".Link"))
                    runtimeProperty = runtimeProperty.Replace(".Link", "");

                // With no object name and no definition element text, the dependency is recorded
                // against the placeholder name UnknownSmartObject. A non-empty definition records
                // no reference at all.
                if (string.IsNullOrEmpty(settings))
                {
                    var hasDefinition = false;
                    var definition = itemReferencesNode.Element("definition");
                    if (definition != null && !string.IsNullOrEmpty(definition.Value))
                        hasDefinition = true;

                    // Register a dependency we cannot resolve
                    if (!hasDefinition)
                    {
                        var smoName = "UnknownSmartObject";
                        childCt.References.Add(ReferenceBuilder.CreateSmartObjectPropertyReferenceOnMethod(
                            smoName,
                            methodName,
                            methodType,
                            runtimeProperty,
                            valueType));
                    }
                }
                else
                {
                    childCt.References.Add(ReferenceBuilder.CreateSmartObjectPropertyReferenceOnMethod(
                        settings,
                        methodName,
                        methodType,
                        runtimeProperty,
                        valueType));
                }
            }

            if (!string.IsNullOrEmpty(settings))
            {
                // The display name is looked up only when an object name is present, even if no
                // runtime property led to a reference.
                var smoSmartObject = information.PoShredContext.GetItem<ComplexType>(ReferenceBuilder.CreateSmartObjectReference(settings));

                if (smoSmartObject != null)
                    return smoSmartObject.DisplayName;

                return null;
            }
            #endregion

            return null;
        }

        void AlterSmartObjectItem(PoAlterInformation information, ComplexType childCt, string itemReferenceName, XElement itemReferencesNode, XElement settings, string itemReferenceNamePropertyName, string itemReferenceDisplayNamePropertyName, ItemReferenceRemappingSubContext remap, string displayNameTemplate)
        {
            // Only the first property reference and first method reference of the child type are
            // used.
            var propRef = childCt.References.OfType<PropertyRef>().FirstOrDefault();
            var methodRef = childCt.References.OfType<MethodRef>().FirstOrDefault();

            // Without a method reference there is no target object to take new names from, so
            // nothing is changed.
            if (methodRef == null)
            {
                return;
            }

            RefactorSmartObjectItemReferenceNode(
                information,
                itemReferencesNode,
                settings,
                itemReferenceNamePropertyName,
                itemReferenceDisplayNamePropertyName,
                propRef,
                methodRef,
                remap,
                displayNameTemplate);
        }

        /// <summary>
        /// Copies the remapped object, method and property names into the process XML, the part's
        /// Settings XML and the replacement's properties. methodRef must not be null, while propRef
        /// may be.
        /// </summary>
        public static void RefactorSmartObjectItemReferenceNode(PoAlterInformation information, XElement itemReferencesNode, XElement settings,
            string itemReferenceNamePropertyName, string itemReferenceDisplayNamePropertyName, PropertyRef propRef, MethodRef methodRef, ItemReferenceRemappingSubContext remap, string displayNameTemplate = null)
        {
            var propertyName = propRef?.Name;
            // The method's return type name serves as the methodType value and its target's name
            // as the object name.
            var methodName = methodRef.Name;
            var methodType = methodRef.ReturnType.Name;
            var newSmoName = methodRef.Target.Name;

            // Resolves the target object so its display name can be fed through the template. When
            // it resolves to null, displayName stays null and no display name is written.
            var smoSmartObject = information.AlterContext.GetItem<ComplexType>(
                (TypeRef)methodRef.Target,
                GetOptionFlags.LoadFromSourceIfMissing | GetOptionFlags.ThrowIfFormNotFound | GetOptionFlags.TypedPropertyNotFound | GetOptionFlags.MemberForTypeNotFound | GetOptionFlags.TypedFormNotFound);

            var childProperty = propRef == null ? null : information.AlterContext.GetItem<Property>(
                propRef,
                GetOptionFlags.LoadFromSourceIfMissing | GetOptionFlags.ThrowIfFormNotFound | GetOptionFlags.TypedPropertyNotFound | GetOptionFlags.MemberForTypeNotFound | GetOptionFlags.TypedFormNotFound);

            var displayName = smoSmartObject == null ? null : ApplyTemplate(displayNameTemplate, smoSmartObject.DisplayName);

            if (itemReferencesNode != null)
            {
                var objectNameValue = itemReferencesNode.Elements("settings").Elements("method").Elements("objectName").FirstOrDefault();
                var methodValue = itemReferencesNode.Elements("settings").Elements("method").Elements("methodName").FirstOrDefault();
                var methodTypeValue = itemReferencesNode.Elements("settings").Elements("method").Elements("methodType").FirstOrDefault();

                // Only elements that already exist are updated; missing elements are not created.
                if (objectNameValue != null)
                    objectNameValue.Value = newSmoName;
                if (methodValue != null)
                    methodValue.Value = methodName;
                if (methodTypeValue != null)
                    methodTypeValue.Value = methodType;

                // The displayName attribute is changed only when the template produced a name.
                if (!string.IsNullOrEmpty(displayName))
                {
                    itemReferencesNode.SetAttributeValue("displayName", displayName);
                }
            }

            // The part's own Settings get the same object name, method name and type as the
            // process XML.
            if (settings != null)
            {
                var objectNameValue = settings.Elements("method").Elements("objectName").FirstOrDefault();
                var methodValue = settings.Elements("method").Elements("methodName").FirstOrDefault();
                var methodTypeValue = settings.Elements("method").Elements("methodType").FirstOrDefault();

                if (objectNameValue != null)
                    objectNameValue.Value = newSmoName;

                if (methodValue != null)
                    methodValue.Value = methodName;
                if (methodTypeValue != null)
                    methodTypeValue.Value = methodType;
            }

            // These are read from the replacement, and the display property name depends on the
            // part's mode.
            var reference = information.Replacement.Property(itemReferenceDisplayNamePropertyName);
            var runtimeProperty = information.Replacement.Property("RuntimeProperty");
            var runtimePropertyDisplayName = information.Replacement.Property("RuntimePropertyFriendlyName");

            if (runtimeProperty != null)
            {
                var runtimePropertyValue = (string)runtimeProperty;
                if (!string.IsNullOrEmpty(runtimePropertyValue))
                {
                    // Re-appends the suffix that Shred stripped. For example, an old value
                    // "Amount.Link" and a new property "Total" give "Total.Link".
                    if (runtimePropertyValue.EndsWith(".XML"))
                        propertyName = string.Format("{0}.XML", propertyName);
                    if (runtimePropertyValue.EndsWith(".FileName"))
                        propertyName = string.Format("{0}.FileName", propertyName);
                    if (runtimePropertyValue.EndsWith(".Content"))
                        propertyName = string.Format("{0}.Content", propertyName);
                    if (runtimePropertyValue.EndsWith(".Display"))
                        propertyName = string.Format("{0}.Display", propertyName);
                    if (runtimePropertyValue.EndsWith(".Link"))
                        propertyName = string.Format("{0}.Link", propertyName);
                }
                // The runtime property is replaced even when its old value was empty.
                runtimeProperty.Clear();
                runtimeProperty.Append(propertyName);
            }

            if (reference != null && !string.IsNullOrEmpty(displayName))
            {
                reference.Clear();
                reference.Append(displayName);
            }

            // The friendly name follows the resolved property's display name only when that
            // property exists and has one.
            if (childProperty != null && !string.IsNullOrEmpty(childProperty.DisplayName) && runtimePropertyDisplayName != null)
            {
                runtimePropertyDisplayName.Clear();
                runtimePropertyDisplayName.Append(childProperty.DisplayName);
            }
        }
    }
}
