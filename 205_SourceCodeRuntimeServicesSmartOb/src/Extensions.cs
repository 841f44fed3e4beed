using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.IO;
using SourceCode.SmartObjects.Client;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Extensions helper class
    /// </summary>
    static class Extensions
    {
        /// <summary>
        /// Add the missing reference to the <paramref name="complexType" />.
        /// </summary>
        /// <param name="complexType">The complex type.</param>
        /// <param name="reference">The reference.</param>
        /// <exception cref="System.ArgumentNullException">complexType</exception>
        internal static void AddReference(this ComplexType complexType, RefBase reference)
        {
            if (complexType == null)
            {
                throw new ArgumentNullException("complexType");
            }

            // Check for null reference.
            if (reference == null)
            {
                return;
            }

            // Check if the reference already exist.
            if (complexType.References.Contains(reference))
            {
                return;
            }

            complexType.References.Add(reference);
        }

        /// <summary>
        /// Missing references of simple types (like Property or Method) does not say what namespaces and names are missing. Use this helper to get a user-friendly message for that.
        /// </summary>
        /// <param name="complexType">Type of the complex.</param>
        /// <returns>The user friendly message.</returns>
        /// <exception cref="System.ArgumentNullException">complexType</exception>
        internal static string MissingReferenceFriendlyName(this ComplexType complexType)
        {
            if (complexType == null)
            {
                throw new ArgumentNullException("complexType");
            }

            return string.Format(Resources.MissingReferenceFriendlyName_Namespace, complexType.Namespace) + string.Format(Resources.MissingReferenceFriendlyName_Name, complexType.Name);
        }

        /// <summary>
        /// Missing references of simple types (like Property or Method) does not say what namespaces and names are missing. Use this helper to get a user-friendly message for that.
        /// </summary>
        /// <param name="typeref">The typeref.</param>
        /// <returns>The user friendly message.</returns>
        /// <exception cref="System.ArgumentNullException">typeref</exception>
        internal static string MissingReferenceFriendlyName(this TypeRef typeref)
        {
            if (typeref == null)
            {
                throw new ArgumentNullException("typeref");
            }

            return (string.Format(Resources.MissingReferenceFriendlyName_Namespace, typeref.Namespace) + string.Format(Resources.MissingReferenceFriendlyName_Name, typeref.Name));
        }

        /// <summary>
        /// Missing references of simple types (like Property or Method) does not say what namespaces and names are missing. Use this helper to get a user-friendly message for that.
        /// </summary>
        /// <param name="propertyRef">The property reference.</param>
        /// <returns>The user friendly message.</returns>
        /// <exception cref="System.ArgumentNullException">propertyRef</exception>
        internal static string MissingReferenceFriendlyName(this PropertyRef propertyRef)
        {
            if (propertyRef == null)
            {
                throw new ArgumentNullException("propertyRef");
            }

            string msg = string.Format(Resources.MissingReferenceFriendlyName_Namespace, propertyRef.Namespace) + string.Format(Resources.MissingReferenceFriendlyName_Name, propertyRef.Name);

            // Resolving the value reference can fail for broken references. The value prefix is
            // then dropped and the name and namespace message is kept.
            try
            {
                if (propertyRef.Value != null && propertyRef.Value.GetValueRefFromReference() != null)
                {
                    // The value text is put in front of the namespace and name, and the return
                    // type is appended after.
                    msg = string.Format(Resources.MissingReferenceFriendlyName_Value, propertyRef.Value.GetValueRefFromReference().Value.ToString()) + msg;
                }
            }
            catch
            {
                // Don't do anything. Just continue
            }

            if (propertyRef.ReturnType != null)
            {
                msg = msg + string.Format(Resources.MissingReferenceFriendlyName_ReturnType, propertyRef.ReturnType.MissingReferenceFriendlyName());
            }

            return msg;
        }

        /// <summary>
        /// Adds the GUID property.
        /// </summary>
        /// <param name="complexType">Type of the complex.</param>
        /// <param name="guid">The GUID.</param>
        /// <param name="ns">The ns.</param>
        internal static void AddGuidProperty(this ComplexType complexType, Guid guid, string ns)
        {
            // Add guid.
            var property = new Property("Guid", ns, new TypeRef(DataType.Guid), AssignableModifiers.ReadOnly | AssignableModifiers.Static, new ValueRef(DataType.Guid, guid), true);
            // The property is read-only and static-read, and holds a fixed Guid. Calling this
            // twice adds two such members, since nothing checks for an existing one.
            complexType.Members.Add(property);
        }

        /// <summary>
        /// Determines whether the complex type has a member with the name and namespace of the return type.
        /// </summary>
        internal static bool Contains(this ComplexType smartObjectComplexType, ComplexType returnType)
        {
            // Only name and namespace are compared, exactly and case-sensitively. The kind of
            // member is ignored.
            return smartObjectComplexType.Members.Where(m => m.Name == returnType.Name && m.Namespace == returnType.Namespace).Any();
        }

        /// <summary>
        /// Finds members by name and namespace. Supports wildcards.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item">The item.</param>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="ns">The ns.</param>
        /// <returns></returns>
        internal static IEnumerable<T> FindMembers<T>(this ComplexType item, string memberName, string ns)
            where T : MemberItemBase
        {
            // A null item gives null rather than an empty sequence, so callers must check before
            // enumerating.
            if (item == null)
            {
                return null;
            }

            // Both name and namespace must match, case-insensitively, and the whole string must
            // match. A null member name or namespace never matches.
            return item.Members.Where(m => m is T && (m.Name.WildcardCompare(memberName) && m.Namespace.WildcardCompare(ns))).Select(m => (T)m);
        }

        /// <summary>
        /// Gets the changed property.
        /// </summary>
        /// <param name="complexType">Type of the complex.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="ns">The ns.</param>
        /// <returns></returns>
        static PropertyChangeInstruction GetChangedProperty(this ComplexType complexType, string propertyName, string ns)
        {
            if (complexType.Model == null)
            {
                return null;
            }

            // The return value is discarded; the call only makes sure the changeset service exists
            // and fails early if it does not.
            complexType.Model.GetRequiredService<IChangesetManagerService>();

            using (var visitor = new ChangesVisitor())
            {
                visitor.Begin(complexType);

                PropertyChangeInstruction change = null;

                // Find the change
                foreach (var modelChange in visitor.Changes)
                {
                    var propertyChange = modelChange as PropertyChangeInstruction;
                    if (propertyChange == null || propertyChange.Type != ChangeType.PropertyChange)
                    {
                        continue;
                    }

                    var valueRef = complexType.Model.GetModelItem<ValueRef>(modelChange.TargetItemId);
                    if (valueRef == null || valueRef.ParentItem == null)
                    {
                        continue;
                    }

                    var prop = valueRef.ParentItem as TypedItemBase;
                    // Name and namespace are compared case-insensitively. Only the first matching
                    // change is returned, in the visitor's order.
                    if (prop == null || string.Compare(prop.Name, propertyName, true) != 0 || string.Compare(prop.Namespace, ns, true) != 0)
                    {
                        continue;
                    }

                    // Found it!
                    change = modelChange as PropertyChangeInstruction;
                    break;
                }

                return change;
            }
        }

        /// <summary>
        /// Gets the default member value with the namespace of the first member / property in the complex type.
        /// </summary>
        /// <typeparam name="T">The value type that goes into the property value.</typeparam>
        /// <param name="item">The item type.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The property value of type T</returns>
        /// <exception cref="System.ArgumentNullException">
        /// item
        /// or
        /// propertyName
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">item</exception>
        internal static T GetDefaultMemberValue<T>(this ComplexType item, string propertyName)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            if (item.Members.Count == 0)
            {
                throw new ArgumentOutOfRangeException("item");
            }

            // The namespace of the first member stands in for every property. Properties held
            // under a different namespace are not found this way.
            return GetValue<T>(item, propertyName, item.Members[0].Namespace);
        }

        /// <summary>
        /// Gets the value of a simple type member
        /// </summary>
        /// <typeparam name="T">The value type that goes into the property value.</typeparam>
        /// <param name="item">The item type.</param>
        /// <param name="propertyName">The property name</param>
        /// <param name="ns">The property namespace.</param>
        /// <returns></returns>
        static T GetPropertyValue<T>(this ComplexType item, string propertyName, string ns)
        {
            var property = item.GetMember<Property>(propertyName, ns);
            if (property == null || property.Value == null)
            {
                return default(T);
            }

            // The reference is resolved on each access. A null resolved value yields default(T)
            // rather than throwing.
            if (property.Value.GetValueRefFromReference().Value == null)
            {
                return default(T);
            }

            // Special case: convert the value to a Guid
            if (typeof(Guid).IsAssignableFrom(typeof(T)))
            {
                return (T)(object)new Guid(property.Value.GetValueRefFromReference().Value.ToString());
            }

            // Any other T must match the stored runtime type exactly, since unboxing does no
            // conversion. For example, a stored int read as long throws.
            return (T)property.Value.GetValueRefFromReference().Value;
        }

        /// <summary>
        /// In a smartobject service type, gets the reference smartobject service type by name and guid
        /// </summary>
        /// <param name="complexType">The complex type.</param>
        /// <param name="queryContext">The design time query context.</param>
        /// <param name="sourceItemReference">Reference to the source item reference typeref, contains namespace/root namespace and name of the service type.</param>
        /// <param name="value">The value of the guid, provided externally.</param>
        /// <returns></returns>
        internal static ComplexType GetReferenceComplexType(this ComplexType complexType, IQueryContext queryContext, TypeRef sourceItemReference, Guid value)
        {
            // Get the root namespace.
            var sourceItemRootNamespace = FormalNamespace.Parse(sourceItemReference.Namespace).RootNamespace;

            // For all SmartObject service instance types.
            foreach (var mi in complexType.Model.Members)
            {
                if (mi == null || mi is ComplexType == false)
                {
                    continue;
                }

                // Only SmartObject types that are not excluded are searched for renames. A type
                // with an empty namespace is skipped, not treated as a match.
                if (string.IsNullOrEmpty(((ComplexType)mi).Namespace) || ((ComplexType)mi).Namespace.Contains("urn:SourceCode/SmartObjects") == false || ((ComplexType)mi).Exclude)
                {
                    continue;
                }

                // First pass: match the type whose "Guid" property used to hold the given value
                // before a recorded change. A Guid found this way wins over any match by name.
                using (var visitor = new ChangesVisitor())
                {
                    visitor.Begin((ComplexType)mi);

                    PropertyChangeInstruction change = null;

                    // Find the change
                    foreach (var modelChange in visitor.Changes)
                    {
                        var propertyChange = modelChange as PropertyChangeInstruction;
                        if (propertyChange == null || propertyChange.Type != ChangeType.PropertyChange)
                        {
                            continue;
                        }

                        var valueRef = ((ComplexType)mi).Model.GetModelItem<ValueRef>(modelChange.TargetItemId);
                        if (valueRef == null || valueRef.ParentItem == null)
                        {
                            continue;
                        }

                        var prop = valueRef.ParentItem as Property;
                        if (prop == null || string.Compare(prop.Name, "Guid", true) != 0 || prop.Namespace.Contains("urn:SourceCode/SmartObjects") == false)
                        {
                            continue;
                        }

                        change = modelChange as PropertyChangeInstruction;
                        // Only a Guid old value can match. A null or non-Guid old value leaves
                        // this type to the name pass.
                        if (change != null && change.OldValue is Guid)
                        {
                            if ((Guid)change.OldValue == value)
                            {
                                return mi as ComplexType;
                            }
                        }
                    }

                    // Second pass.
                    // Gets all member changes with old values that are the same as the required service type name.
                    // From that list, finds the member change with the same root namespace as the 
                    // required service type.
                    foreach (var sameNameId in visitor.Changes
                                                .OfType<PropertyChangeInstruction>()
                                                .Where(r => r.Property.Name == "Name"
                                                         && r.OldValue != null
                                                         && string.Compare(r.OldValue as string, sourceItemReference.Name) == 0
                                                         && ((complexType.Model.GetModelItem<TypeRef>(r.TargetItemId) != null
                                                         && string.Compare(FormalNamespace.Parse(complexType.Model.GetModelItem<TypeRef>(r.TargetItemId).Namespace).RootNamespace, sourceItemRootNamespace) == 0)
                                                         || (complexType.Model.GetModelItem<ComplexType>(r.TargetItemId) != null
                                                         && string.Compare(FormalNamespace.Parse(complexType.Model.GetModelItem<ComplexType>(r.TargetItemId).Namespace).RootNamespace, sourceItemRootNamespace) == 0)))
                                                .Select(r => r.TargetItemId)
                                                .Distinct())
                    {
                        // From the member with same name changes, find all namespace changes where the change is the reference namespace
                        var namespaceChanges = visitor.Changes
                                            .OfType<PropertyChangeInstruction>()
                                            .Where(r => r.Property.Name == "Namespace"
                                                     && r.TargetItemId == sameNameId
                                                     && string.Compare(r.OldValue as string, sourceItemReference.Namespace) == 0)
                                            .Distinct()
                                            .ToList();

                        string memberNamespace;

                        // With no namespace change recorded, the item's current namespace is used;
                        // otherwise the namespace it had before the change. The TypedItemBase
                        // lookup is not null-checked, so an id that resolves to neither type
                        // throws here.
                        if (namespaceChanges.Count == 0)
                        {
                            var memberRefBase = complexType.Model.GetModelItem<MemberRefBase>(sameNameId);
                            if (memberRefBase != null)
                            {
                                memberNamespace = memberRefBase.Namespace;
                            }
                            else
                            {
                                memberNamespace = complexType.Model.GetModelItem<TypedItemBase>(sameNameId).Namespace;
                            }
                        }
                        else
                        {
                            // Only the first matching namespace change is used when there are
                            // several.
                            memberNamespace = namespaceChanges.FirstOrDefault().OldValue as string;
                        }

                        // If the namespace is not the reference, means the member reference we found this time (in the ser namespace) is invalid.
                        // Keep iterating with the next member with the same name.
                        if (string.Compare(memberNamespace, sourceItemReference.Namespace) == 0)
                        {
                            // Get the source item reference as the complex type.
                            var ct = complexType.Model.GetModelItem<TypeRef>(sameNameId);
                            if (ct != null)
                            {
                                return queryContext.GetItem(GetItemOptions.Create(ct)).Result as ComplexType; // Returns it
                            }
                            else
                            {
                                return complexType.Model.GetModelItem<ComplexType>(sameNameId); // Returns it
                            }
                        }

                        // If the member reference namespace is not the namespace we want, we continue iterating with the next member with the same name.
                    }
                }
            }

            // Get the best reference for the source item reference
            return queryContext.GetItem(GetItemOptions.Create(sourceItemReference)).Result as ComplexType;
        }

        /// <summary>
        /// Gets the return type as a type reference item.
        /// </summary>
        /// <param name="propertyDefinitionType">Type of the property definition.</param>
        /// <returns></returns>
        internal static TypeRef GetReturnType(this PropertyDefinitionType propertyDefinitionType)
        {
            switch (propertyDefinitionType)
            {
                case PropertyDefinitionType.AutoGuid:
                case PropertyDefinitionType.Guid:
                    return new TypeRef(DataType.Guid);
                case PropertyDefinitionType.Autonumber:
                case PropertyDefinitionType.Number:
                    return new TypeRef(DataType.Int32);
                case PropertyDefinitionType.Date:
                    return new TypeRef(DataType.Date);
                case PropertyDefinitionType.DateTime:
                    return new TypeRef(DataType.DateTime);
                case PropertyDefinitionType.Decimal:
                    return new TypeRef(DataType.Decimal);
                case PropertyDefinitionType.File:
                case PropertyDefinitionType.Image:
                    return new TypeRef(DataType.BinaryData);
                case PropertyDefinitionType.HyperLink:
                // HyperLink and MultiValue share the Xml data type with XML.
                case PropertyDefinitionType.MultiValue:
                case PropertyDefinitionType.XML:
                    return new TypeRef(DataType.Xml);
                case PropertyDefinitionType.Memo:
                case PropertyDefinitionType.Text:
                    return new TypeRef(DataType.Text);
                case PropertyDefinitionType.Time:
                    return new TypeRef(DataType.Time);
                case PropertyDefinitionType.YesNo:
                    return new TypeRef(DataType.Boolean);
                // Any unlisted definition type falls back to Text, so new enum members never throw
                // here.
                default:
                    return new TypeRef(DataType.Text);
            }
        }

        /// <summary>
        /// Gets the smart object return type.
        /// </summary>
        /// <param name="methodDefinitionType">Type of the method definition.</param>
        /// <param name="smartObjectName">Name of the smart object.</param>
        /// <param name="smartMethodName">Name of the smart method.</param>
        /// <returns></returns>
        internal static ComplexType GetSmartObjectReturnType(this MethodDefinitionType methodDefinitionType, string smartObjectName, string smartMethodName)
        {
            // Get the return type
            return new ComplexType(methodDefinitionType.ToString(), Namespaces.GetSmartMethodReturnTypeNamespace(smartObjectName, smartMethodName));
        }

        /// <summary>
        /// Gets the service object return type.
        /// </summary>
        /// <param name="methodDefinitionType">Type of the method definition.</param>
        /// <param name="serviceObjectName">Name of the service object.</param>
        /// <param name="serviceMethodName">Name of the service method.</param>
        /// <returns></returns>
        internal static ComplexType GetServiceObjectReturnType(this MethodDefinitionType methodDefinitionType, string serviceObjectName, string serviceMethodName)
        {
            // Get the return type.
            return new ComplexType(methodDefinitionType.ToString(), Namespaces.GetServiceMethodReturnTypeNamespace(serviceObjectName, serviceMethodName));
        }

        /// <summary>
        /// Gets the unchanged value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="complexType">Type of the complex.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="ns">The ns.</param>
        /// <returns></returns>
        internal static T GetValue<T>(this ComplexType complexType, string propertyName, string ns)
        {
            // A pending change takes precedence over the stored value. Without a change, the value
            // comes straight from the model.
            var change = complexType.GetChangedProperty(propertyName, ns);
            if (change == null)
            {
                return complexType.GetPropertyValue<T>(propertyName, ns);
            }

            // Special case that happens when you remove the property value
            if (change.NewValue == null)
            {
                return (T)change.OldValue;
            }

            // This is a direct cast, so it throws InvalidCastException when T does not match the
            // stored type, with no Guid conversion here. A null new or old value cast to a
            // non-nullable T throws as well.
            return (T)change.NewValue;
        }

        /// <summary>
        /// Compares a value with a pattern object, supports wildcard.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="patternObject"></param>
        /// <returns></returns>
        internal static bool WildcardCompare(this TypeRef value, TypeRef patternObject)
        {
            if (value == null || patternObject == null)
            {
                return false;
            }

            return value.Name.WildcardCompare(patternObject.Name) && value.Namespace.WildcardCompare(patternObject.Namespace);
        }

        /// <summary>
        /// Compares two string values with a pattern, supports wildcard.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="patternObject"></param>
        /// <returns></returns>
        internal static bool WildcardCompare(this ValueRef value, ValueRef patternObject)
        {
            // Two missing references count as equal. Only one missing counts as a mismatch.
            if (value == null && patternObject == null)
            {
                return true;
            }

            if (value == null || patternObject == null)
            {
                return false;
            }

            object val1 = value.Value;
            object val2 = patternObject.Value;

            if (val1 == null && val2 == null)
            {
                return true;
            }

            if (val1 == null || val2 == null)
            {
                return false;
            }

            // An exact value match is tried first. Otherwise both sides are compared as text, with
            // the pattern's text treated as a wildcard pattern.
            if (val1.Equals(val2))
            {
                return true;
            }

            return val1.ToString().WildcardCompare(val2.ToString());
        }

        /// <summary>
        /// Compares the value with the pattern.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="pattern">Pattern with wildcards.</param>
        /// <returns>true if matches, false otherwise.</returns>
        internal static bool WildcardCompare(this string value, string pattern)
        {
            if (value == null || pattern == null)
            {
                return false;
            }

            // The options are set on an opened context and apply while it is open, so the pattern
            // is built inside it. Matching ignores case and culture and must cover the whole
            // value.
            using (Wildcard.OpenContext(WildcardOptions.IgnoreCase | WildcardOptions.Compiled | WildcardOptions.Singleline | WildcardOptions.CultureInvariant | WildcardOptions.GlobalMatching))
            {
                return Wildcard.Create(pattern).IsMatch(value);
            }
        }

        /// <summary>
        /// Computes the SHA of the smartobject.
        /// </summary>
        /// <param name="definition">The definition.</param>
        /// <returns></returns>
        internal static string ComputeSmartObjectSHA(this Stream definition)
        {
            // Any failure while reading, pruning or hashing the definition gives null rather than
            // an exception, so callers must treat null as "no hash available". Malformed XML, or a
            // missing smartobjectroot element or version attribute, ends up here.
            try
            {
                using (MemoryStream writeStream = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(writeStream, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    using (XmlReader reader = XmlReader.Create(definition))
                    {
                        // Only the first service element whose key is named "serviceinstance"
                        // (case-insensitive) is removed. The later "guid" and "maxsize" matches
                        // are case-sensitive.
                        var xml = XDocument.Load(reader);

                        // Remove servce instance from sha
                        var serviceInstanceKeyElement = xml.Elements("smartobjectroot").Elements("metadata").Elements("service").Where(x => x.Element("key") != null && x.Element("key").Attribute("name") != null && x.Element("key").Attribute("name").Value.Equals("serviceinstance", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        if (serviceInstanceKeyElement != null)
                        {
                            serviceInstanceKeyElement.Remove();
                        }

                        // remove the guid child element if it exists
                        xml.Descendants("key").Where(x => x.HasAttributes && x.Attribute("name").Value.ToString().Equals("guid") && x.HasElements).Remove();

                        // remove the maxsize element
                        xml.Descendants("key").Where(x => x.HasAttributes && x.Attribute("name").Value.ToString().Equals("maxsize")).Remove();

                        // remove the extendingobject elements
                        xml.Descendants("extendingobject").Remove();

                        // remove the version attribute
                        xml.Element("smartobjectroot").Attribute("version").Remove();

                        // save
                        xml.WriteTo(writer);
                    }

                    // go back to begin
                    writeStream.Seek(0, 0);

                    return SHACalculator.ComputeSHA(writeStream);
                }
            }
            catch 
            {
                return null;
            }
        }

        public static bool TryParse<T>(this T theEnum, object value, out T result) where T : struct
        {
            // Enum constraints are not available as a generic constraint here, so the check
            // happens at runtime.
            if (!typeof(T).IsEnum) { throw new ArgumentException("Type parameter must be an enum"); }

            // On failure, result keeps the receiver's value and does not become default(T).
            result = theEnum;

            // Strings are matched only by member name, ignoring case. Numeric text such as "1"
            // does not match.
            if ((value is string))
            {
                foreach (var name in Enum.GetNames(typeof(T)))
                {
                    if (name.Equals(value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = (T)Enum.Parse(typeof(T), name);

                        return true;
                    }
                }
            }
            else if (value != null && Enum.IsDefined(typeof(T), Convert.ChangeType(value, Enum.GetUnderlyingType(typeof(T)))))
            {
                result = (T)Enum.Parse(typeof(T), value.ToString());

                return true;
            }

            return false;
        }
    }
}
