/*
 * Deploys, finds and describes SmartObjects by converting between server-side SmartObject
 * definitions and the model's ComplexType and TypeRef items. DeployItem reads the incoming XML and
 * patches it with the model's pending renames of fields, service instances and service objects. It
 * then runs pre-deployment annotations, sends the definition through ServerLayer and runs
 * post-deployment annotations. The Find, FindMethods, FindProperties and FindReferences overrides
 * parse the item's namespace with FormalNamespace and query ServerLayer, handing other namespace
 * shapes to the base class. GetItem and Package build their ComplexType through GetComplexItem,
 * whose members and references depend on the requested GetOptionFlags.
 */
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Deployment item handler created with DeploymentItemType.SmartObject; server access goes
    /// through the inherited ServerLayer and RuntimeService members and it keeps no state of its
    /// own.
    /// </summary>
    internal class SmartObjectDeploymentItem : DeploymentItemBase
    {
        /// <summary>
        /// Hands the runtime service and the SmartObject item type to the base class; nothing else
        /// is set up here.
        /// </summary>
        public SmartObjectDeploymentItem(
          RuntimeService runtimeService)
          : base(runtimeService, DeploymentItemType.SmartObject)
        {
        }

        /// <summary>
        /// Deploys one SmartObject whose serialized definition is in stream and whose model view,
        /// including pending renames, is complexType. The steps run in a fixed order: patch the XML
        /// for renamed fields, parse it into a SmartObjectDefinition, run pre-deployment
        /// annotations, align names and Guids with the model, create missing extend objects, send
        /// the definition, then run post-deployment annotations. The first Fail annotation from
        /// either check becomes the result; otherwise Success is returned.
        /// </summary>
        public override SourceCode.ComponentModel.DeploymentResult DeployItem(
          IQueryContext queryContext,
          Stream stream,
          ComplexType complexType)
        {
            // The definition is kept as a string so the field-rename step can reparse and replace
            // it before the final parse below.
            string xml = string.Empty;
            using (XmlTextReader xmlReader = new XmlTextReader(stream))
            {
                // With the reader and document resolvers both null, DTDs and external entities are
                // not fetched while the stream is loaded.
                xmlReader.XmlResolver = null;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load((XmlReader)xmlReader);
                // The stream is consumed here; every later parse in this method works from this
                // string.
                xml = doc.InnerXml;
            }

            // Access the current context being deployed
            foreach (TypeRef reference in complexType.References.OfType<TypeRef>().Where(x => x.BaseType.Name.Equals("ServiceObject")))
            {
                if (reference is null)
                {
                    continue;
                }

                // The service object is loaded with its references, because the checks below read
                // serviceObject.References; a reference the model does not resolve to a
                // ComplexType is skipped.
                if (!(complexType.Model.GetItem(GetItemOptions.CreateInclude(reference, GetOptionFlags.References)).Result is ComplexType serviceObject))
                {
                    continue;
                }

                // The workflow-scope value is only computed when the SmartObject declares this
                // property; SmartObjects without it skip the list lookup entirely.
                Property allowUseInWorkflow = complexType.GetMember<Property>("Allow Use In Workflow Scope");
                if (allowUseInWorkflow is not null)
                {
                    // Only the first list-setting reference of the service object is used; with
                    // none, the property keeps its current value.
                    TypeRef listSetting = serviceObject.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint")).FirstOrDefault();
                    if (listSetting is not null)
                    {
                        // Ask locally
                        ComplexType listSettingComplexType = this.RuntimeService.QueryContext.GetItem(GetItemOptions.CreateInclude(listSetting, GetOptionFlags.Properties)).Result as ComplexType;
                        if (listSettingComplexType is null)
                        {
                            // Ask the Model at the end in case its been defined earlier in the process
                            listSettingComplexType = complexType.Model.GetItem(GetItemOptions.CreateInclude(listSetting, GetOptionFlags.Properties)).Result as ComplexType;
                        }

                        // If neither the query context nor the model returns the list setting, the
                        // property is left as it is.
                        if (!(listSettingComplexType is null))
                        {
                            // GetMember is dereferenced directly, so the list setting type is
                            // expected to declare both ListID and SiteURL properties.
                            string listID = listSettingComplexType.GetMember<Property>("ListID").GetValue();
                            string siteURL = listSettingComplexType.GetMember<Property>("SiteURL").GetValue();

                            // ListID and Site URL cannot be empty - throwing exception here when empty causes issue when processing deployment from SmartObject designer
                            if (!string.IsNullOrEmpty(listID) && !string.IsNullOrEmpty(siteURL))
                            {
                                // The value is the site URL with every trailing slash removed, a
                                // pipe, then the list ID; for example a SiteURL of "sites/hr//"
                                // and a ListID of "42" give "sites/hr|42".
                                allowUseInWorkflow.Value = new ValueRef($"{siteURL.TrimEnd('/')}|{listID}");
                            }
                        }
                    }
                }

                // Field renames are applied only when the service object's first reference in the
                // ServiceInstance namespace has a base type whose name equals
                // Resources.SharePointServiceType, ignoring case.
                if (serviceObject.References.OfType<TypeRef>().Where(x => x.Namespace.Equals("urn:SourceCode/SmartObjects/ServiceInstance")).FirstOrDefault().BaseType.Name.Equals(Resources.SharePointServiceType, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // Each qualifying service object parses the current xml string, so renames
                        // from earlier service objects in the loop are kept; PreserveWhitespace
                        // keeps the original whitespace nodes in the tree.
                        XDocument smoDefinition = XDocument.Parse(xml, LoadOptions.PreserveWhitespace);

                        // Each InternalName property whose target is a TypeRef with base type
                        // Field is inspected for a pending change to its value.
                        foreach (var propertyRef in serviceObject.References.OfType<PropertyRef>().Where(x => x.Name.Equals("InternalName", StringComparison.OrdinalIgnoreCase) && x.Target is TypeRef && ((TypeRef)x.Target).BaseType.Name.Equals("Field")))
                        {
                            // A separate disposable visitor is started on each property; Begin
                            // runs on the property before its Changes are read.
                            using (var visitor = new ChangesVisitor())
                            {
                                visitor.Begin(propertyRef);
                                // Only changes to the Value member count; other changes on the
                                // same InternalName property are ignored.
                                foreach (var propChanges in visitor.Changes.OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Value")))
                                {
                                    // Check if the proeprty was changed
                                    if (propChanges.NewValue is not null && propChanges.NewValue is ValueRef && propChanges.OldValue is not null && propChanges.OldValue is ValueRef)
                                    {
                                        // Both values are known to be ValueRef here, so the old
                                        // and new field names are their underlying values as
                                        // strings.
                                        string newFieldname = ((ValueRef)propChanges.NewValue).Value.ToString();
                                        string oldFieldname = ((ValueRef)propChanges.OldValue).Value.ToString();

                                        // Check we actually need to do something
                                        if (!newFieldname.Equals(oldFieldname))
                                        {
                                            var xDocumentNavigator = smoDefinition.CreateNavigator();

                                            // Update the property definition on the service object
                                            foreach (var propElement in smoDefinition.XPathSelectElements($"//property[@name='{oldFieldname}']"))
                                            {
                                                // The attribute is compared again with an ordinal,
                                                // case-sensitive Equals before it is rewritten.
                                                if ((propElement.Attribute("name")).Value.Equals(oldFieldname))
                                                {
                                                    propElement.SetAttributeValue("name", newFieldname);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The patched document replaces xml after each qualifying service object,
                        // so the next service object and the final parse below both see the
                        // renamed property elements.
                        xml = smoDefinition.ToString();
                    }
                    catch
                    {
                        throw;
                    }
                }
            }

            // The definition is parsed from the possibly patched string rather than from the
            // original stream.
            SmartObjectDefinition definition = new SmartObjectDefinition();
            using (var xmlReader = new XmlTextReader(new StringReader(xml)))
            {
                // External resources are again not resolved during this second parse.
                xmlReader.XmlResolver = null;
                definition.ReadXml(xmlReader);
            }

            // Pre-deployment annotations run before any definition field is overwritten or
            // anything reaches the server; the first Fail result is returned and deployment stops
            // there.
            var preAnnotations = this.RuntimeService.DeployingSmartObjectAnnotations(complexType);
            var preAnnotation = preAnnotations.FirstOrDefault(x => x.Result == DeploymentResultStatus.Fail);
            if (preAnnotation is not null)
            {
                return preAnnotation;
            }

            // The model's name, Guid and display name replace what the XML carried, so renames
            // made in the model take precedence over the stored definition.
            definition.UpdateSmartObjectSystemName(complexType.Name);
            definition.Guid = complexType.GetDefaultMemberValue<Guid>("Guid");
            definition.DisplayName = complexType.DisplayName;

            // A System flag on the model item adds the System type to the definition; without the
            // flag, the types listed in the XML are kept unchanged.
            if (complexType.Flags.Contains(ComplexTypeFlags.System) == true)
            {
                definition.Types.Add(SmartObjectDefinitionType.System);
            }

            // Each service instance in the definition is matched to a Service Instance reference
            // of the model, either by equal name ignoring case or by a pending property change
            // whose old value equals the instance name, which covers renamed instances; the first
            // matching reference wins.
            foreach (var serviceInstance in definition.GetAllServiceInstances())
            {
                ComplexType modifiedServiceObject = null;
                foreach (var reference in complexType.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")))
                {
                    if (serviceInstance.Name.Equals(reference.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // GetReferenceComplexType turns the matched reference into a ComplexType,
                        // and the definition's own instance Guid is passed along with it.
                        modifiedServiceObject = complexType.GetReferenceComplexType(queryContext, reference, serviceInstance.Guid);
                        break;
                    }

                    // Check if the service name has changes
                    if (reference.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.OldValue.ToString().Equals(serviceInstance.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault() is not null)
                    {
                        modifiedServiceObject = complexType.GetReferenceComplexType(queryContext, reference, serviceInstance.Guid);
                        break;
                    }
                }

                // A service instance with no matching model reference keeps the name, Guid and
                // service name it had in the XML.
                if (!(modifiedServiceObject is null))
                {
                    string memberName = string.Empty;
                    // The service name is taken from the object part of the reference's namespace,
                    // falling back to the base type's name when that part is empty.
                    FormalNamespace typeBasedOnName = FormalNamespace.Parse(modifiedServiceObject.Namespace);
                    if (string.IsNullOrEmpty(typeBasedOnName.ObjectName))
                    {
                        memberName = modifiedServiceObject.BaseType.Name;
                    }
                    else
                    {
                        memberName = typeBasedOnName.ObjectName;
                    }

                    // An empty member name leaves the service instance exactly as read from the
                    // XML.
                    if (!string.IsNullOrEmpty(memberName))
                    {
                        // Cater for instance name changes
                        string oldName = serviceInstance.Name;
                        serviceInstance.Name = modifiedServiceObject.Name;

                        // Update base service instance - cater for renamed instances
                        if (definition.BaseServiceInstanceGuid != Guid.Empty)
                        {
                            if (serviceInstance.Guid.Equals(definition.BaseServiceInstanceGuid))
                            {
                                // This has to run before serviceInstance.Guid is overwritten
                                // below, because the comparison relies on the old Guid read from
                                // the XML.
                                definition.BaseServiceInstanceGuid = modifiedServiceObject.GetDefaultMemberValue<Guid>("Guid");
                            }
                        }

                        // From here on, the instance carries the model's Guid, display name and
                        // service name, and its old name survives only in oldName.
                        serviceInstance.Guid = modifiedServiceObject.GetDefaultMemberValue<Guid>("Guid");
                        serviceInstance.DisplayName = modifiedServiceObject.DisplayName;
                        serviceInstance.ServiceName = memberName;

                        // Each service object under the instance is renamed or versioned according
                        // to its service type.
                        foreach (var serviceObject in serviceInstance.ServiceObjects)
                        {
                            // With CRM 6.0, the CRM entity service references changes from the old CRM4SO to new CRMSO. Update these SO references in SMO.
                            if (serviceInstance.ServiceName == "SourceCode.SmartObjects.CRMEntity.CRMEntityService" ||
                                serviceInstance.ServiceName == "SourceCode.SmartObjects.CRM5Entity.CRMEntityService")
                            {
                                // For the two entity service types in the condition, the dotted
                                // old instance name is replaced; for example with old name "Sales"
                                // and new name "SalesNew", "Entity.Sales.Account" becomes
                                // "Entity.SalesNew.Account".
                                serviceObject.Name = serviceObject.Name.Replace(string.Format(".{0}.", oldName), string.Format(".{0}.", modifiedServiceObject.Name));
                            }

                            // For the SmartBox service, each service object other than the one
                            // named after this SmartObject takes the name of the SmartObject the
                            // model resolves for it; if nothing is resolved, the name stays.
                            if (serviceInstance.ServiceName.Equals("SourceCode.SmartObjects.Services.SmartBox.SBService", StringComparison.OrdinalIgnoreCase) == true)
                            {
                                if (complexType.Name == serviceObject.Name)
                                {
                                    // Skip base service SMO as it has already been applied with all updated names
                                    continue;
                                }

                                // Here a fresh Guid is passed, unlike the instance lookups above,
                                // which pass the instance's own Guid.
                                ComplexType smartObject = complexType.GetReferenceComplexType(queryContext, new TypeRef(serviceObject.Name, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects")), Guid.NewGuid());
                                if (smartObject is null)
                                {
                                    continue;
                                }

                                serviceObject.Name = smartObject.Name;
                            }

                            // Service objects that already record a version get the server's
                            // current version for the updated name and instance Guid; a null from
                            // the server keeps the XML version.
                            if (!string.IsNullOrEmpty(serviceObject.Version))
                            {
                                string version = ServerLayer.GetServiceObjectVersion(serviceObject.Name, serviceInstance.Guid);
                                if (version is not null)
                                {
                                    serviceObject.Version = version;
                                }
                            }
                        }
                    }
                }
            }

            // Each association extender's extend objects are checked against the server before the
            // associations are cleared below.
            foreach (AssociationDefinition association in definition.Associations)
            {
                if (association.AssociationObjectExtender is not null)
                {
                    foreach (ExtendObject extendObject in association.AssociationObjectExtender.ExtendObjects)
                    {
                        // Only extend objects that the server does not yet list as service objects
                        // are created; existing ones are left alone.
                        if (!ServerLayer.FindServiceObjects(extendObject.Name, "*").Any())
                        {
                            // The extend object first takes on any pending rename from the model,
                            // so it is created under its new name.
                            ExtendObject defDefinition = ApplyChangesToExtendObject(complexType, extendObject);
                            ServerLayer.ExtendService(defDefinition);
                        }
                    }
                }
            }

            // Pending property changes on service object references are applied as renames across
            // the definition: the base service object name, the listed service objects and the
            // extending object, each matched on the old value ignoring case. Any property change
            // is used this way, not only changes to Name.
            foreach (var reference in complexType.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")))
            {
                foreach (PropertyChangeInstruction typeBasedOnNameChange in reference.GetChanges().OfType<PropertyChangeInstruction>())
                {
                    // If the service object name changes and we are extended, update the extender, and its extenders
                    if (definition.BaseServiceObjectName.Equals(typeBasedOnNameChange.OldValue.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // For example, a change from "Customer" to "Client" turns a
                        // BaseServiceObjectName of "customer" into "Client".
                        definition.BaseServiceObjectName = typeBasedOnNameChange.NewValue.ToString();
                    }

                    // Every service object of the definition carrying the old name takes the new
                    // one, in addition to the base service object name above.
                    foreach (var serviceObject in definition.ServiceObjects)
                    {
                        if (serviceObject.Name.Equals(typeBasedOnNameChange.OldValue.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            serviceObject.Name = typeBasedOnNameChange.NewValue.ToString();
                        }
                    }

                    // ExtendingObject is only accessed when the definition is extendible and has one.
                    if (definition.IsExtendible && definition.ExtendingObject != null && definition.ExtendingObject.Name.Equals(typeBasedOnNameChange.OldValue.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // The extending object is renamed only when the definition is extendible,
                        // has one, and that object carries the old name.
                        definition.ExtendingObject.Name = typeBasedOnNameChange.NewValue.ToString();
                    }
                }
            }

            // Associations are cleared before the server call, so this deployment sends none; the
            // extend objects they needed were created above.
            definition.Associations.Clear();
            // The definition is sent only after every rename and Guid update above has been
            // applied to it.
            ServerLayer.DeploySmartObject(definition);

            // Post-deployment annotations run after the server call, so a Fail result here is
            // returned even though the definition has already been sent.
            var annotations = this.RuntimeService.DeployedSmartObjectAnnotations(complexType);
            var annotation = annotations.FirstOrDefault(x => x.Result == DeploymentResultStatus.Fail);
            if (annotation is not null)
            {
                return annotation;
            }

            return new DeploymentResult(DeploymentResultStatus.Success);
        }

        /// <summary>
        /// Returns the same extendObject, renamed in place whenever a service object in the model
        /// has a pending Name change starting from the extend object's current name, ignoring case.
        /// Because later changes compare against the updated name, renames A to B and then B to C
        /// both apply when they come in that order.
        /// </summary>
        private ExtendObject ApplyChangesToExtendObject(ComplexType complexType, ExtendObject extendObject)
        {
            // Only references whose base type name is exactly ServiceObject are examined, and each
            // is loaded from the model without extra options.
            foreach (TypeRef reference in complexType.References.OfType<TypeRef>().Where(x => x.BaseType.Name == "ServiceObject"))
            {
                ComplexType serviceObject = complexType.Model.GetItem(
                  GetItemOptions.Create(reference)).Result as ComplexType;

                if (serviceObject is not null)
                {
                    foreach (IModelChange change in serviceObject.GetChanges())
                    {
                        // Only property changes are handled; other change types fall through the
                        // switch without effect.
                        switch (change.Type)
                        {
                            case ChangeType.PropertyChange:
                                PropertyChangeInstruction propInstruction = change as PropertyChangeInstruction;
                                // The change is cast to PropertyChangeInstruction, which a
                                // PropertyChange type is expected to be; its old value is compared
                                // to the extend object name as a string, ignoring case.
                                if (propInstruction.Property.Name == "Name" && extendObject.Name.Equals(propInstruction.OldValue.ToString(), StringComparison.OrdinalIgnoreCase))
                                {
                                    extendObject.Name = propInstruction.NewValue.ToString();
                                }
                                break;
                        }
                    }
                }
            }
            return extendObject;
        }

        /// <summary>
        /// Resolves a SmartObject TypeRef to matching TypeRefs. When the namespace has no object
        /// part, the name is either a wildcard pattern matched against cached definitions or an
        /// exact name looked up directly on the server; otherwise the request is for a member and
        /// goes to FindReferences.
        /// </summary>
        public override IEnumerable<TypeRef> Find(TypeRef typeRef)
        {
            string smartObjectName = typeRef.Name;
            if (string.IsNullOrEmpty(FormalNamespace.Parse(typeRef.Namespace).ObjectName))
            {
                // A name containing * is treated as a pattern and checked with WildcardCompare
                // against each cached definition name, while a plain name is fetched from the
                // server with the Direct option.
                if (smartObjectName.Contains("*"))
                {
                    IEnumerable<ISmartObjectDefinition> definitions = this.ServerLayer.GetSmartObjectDefinitions(SmartObjectDefinitionOptions.Cached);
                    foreach (ISmartObjectDefinition definition in definitions)
                    {
                        if (definition.Name.WildcardCompare(smartObjectName))
                        {
                            // Each match becomes a TypeRef in the SmartObject namespace with the
                            // SmartObject base type and the definition's display name, flagged
                            // System for system definitions.
                            TypeRef childtype = new TypeRef(definition.Name, "urn:SourceCode/SmartObjects/SmartObject", definition.DisplayName, new TypeRef("SmartObject", "urn:SourceCode/SmartObjects"));

                            if (definition.Types.Contains(SmartObjectDefinitionType.System))
                            {
                                childtype.Flags = ComplexTypeFlags.System;
                            }

                            yield return childtype;
                        }
                    }
                }
                else
                {
                    ISmartObjectDefinition definition = this.ServerLayer.GetSmartObjectDefinition(smartObjectName, SmartObjectDefinitionOptions.Direct);
                    // An unknown name yields an empty sequence rather than an error.
                    if (!definition.Exists)
                    {
                        yield break;
                    }

                    // The result carries the requested name rather than the name stored on the
                    // server.
                    TypeRef childtype = new TypeRef(smartObjectName, "urn:SourceCode/SmartObjects/SmartObject", definition.DisplayName, new TypeRef("SmartObject", "urn:SourceCode/SmartObjects"));

                    if (definition.Types.Contains(SmartObjectDefinitionType.System))
                    {
                        childtype.Flags = ComplexTypeFlags.System;
                    }

                    yield return childtype;
                }
            }
            else
            {
                // A namespace with an object part has to have the Methods and ReturnType shape,
                // otherwise FindReferences throws FormatException once this sequence is
                // enumerated.
                foreach (TypeRef reference in this.FindReferences(typeRef))
                {
                    yield return reference;
                }
            }
        }

        /// <summary>
        /// Answers method queries whose namespace is a SmartObject's Methods namespace by asking
        /// the server, filtering by return type name and parameter types; any other query goes to
        /// the base class.
        /// </summary>
        public override IEnumerable<MemberRefBase> FindMethods(QueryItemOptions options)
        {
            // The item is cast to MethodRef, so options.Item has to be a MethodRef or null; null
            // and empty namespaces fall through to the base class.
            MethodRef methodRef = (MethodRef)options.Item;
            if (methodRef is not null && !string.IsNullOrEmpty(methodRef.Namespace))
            {
                FormalNamespace formalNamespace = FormalNamespace.Parse(methodRef.Namespace);
                // Only namespaces with exactly one atom named Methods are handled here, and the
                // namespace's object name selects the SmartObject.
                if (formalNamespace.AtomCount == 1 && formalNamespace[0].PropertyName == "Methods")
                {
                    // A missing return type becomes the wildcard *, so methods with any return
                    // type are returned.
                    string methodReturnTypeName = "*";
                    if (methodRef.ReturnType is not null)
                    {
                        methodReturnTypeName = methodRef.ReturnType.Name;
                    }

                    foreach (MethodRef method in this.FindSmoMethods(formalNamespace.ObjectName, methodRef.Name, methodReturnTypeName))
                    {
                        // With requested parameters, a method is kept only if its parameters match
                        // them position by position by return type, and extra parameters on the
                        // method are allowed; a request of (String, Number) keeps a method with
                        // (String, Number, Boolean) but drops one with (String) or (Number,
                        // String).
                        if (methodRef.Parameters.Count > 0)
                        {
                            bool include = true;
                            for (int i = 0; i < methodRef.Parameters.Count; i++)
                            {
                                if (method.Parameters.Count > i)
                                {
                                    // Each requested parameter is compared only with the method
                                    // parameter at the same index.
                                    ParameterRef mRef = methodRef.Parameters[i];
                                    if (method.Parameters[i].ReturnType.IsEqual(mRef.ReturnType))
                                    {
                                        continue;
                                    }

                                    include = false;
                                }
                                else
                                {
                                    include = false;
                                }

                                // This break is reached only after a type mismatch or a missing
                                // parameter, because every match continues the loop.
                                break;
                            }

                            if (include)
                            {
                                yield return method;
                            }
                        }
                        else
                        {
                            yield return method;
                        }
                    }

                    // Handled queries end here and never reach the base class.
                    yield break;
                }
            }

            foreach (MemberRefBase memberRef in base.FindMethods(options))
            {
                yield return memberRef;
            }
        }

        /// <summary>
        /// Wraps each method the server finds in a MethodRef targeting the SmartObject TypeRef, in
        /// that SmartObject's method namespace, with the method's generated return ComplexType as
        /// its return type.
        /// </summary>
        private IEnumerable<MethodRef> FindSmoMethods(string smartObjectName, string methodName, string methodReturnTypeName)
        {
            foreach (ISmartMethodDefinition method in ServerLayer.FindSmartObjectMethods(smartObjectName, methodName, methodReturnTypeName))
            {
                ComplexType methodReturnType = method.Type.GetSmartObjectReturnType(method.SmartObjectName, method.Name);
                TypeRef smartObjectNameTypeRef = new TypeRef(method.SmartObjectName, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects"));
                yield return new MethodRef(smartObjectNameTypeRef, method.Name, Namespaces.GetSmartMethodNamespace(method.SmartObjectName), methodReturnType);
            }
        }

        /// <summary>
        /// Answers property queries whose namespace has one atom named Properties, a SmartObject
        /// object name and a non-empty property name by asking the server; every other case,
        /// including a null item, goes to the base class. options.Item has to be a PropertyRef or
        /// null for the cast to succeed.
        /// </summary>
        public override IEnumerable<MemberRefBase> FindProperties(QueryItemOptions options)
        {
            PropertyRef propertyReference = (PropertyRef)options.Item;
            if (propertyReference is not null && !string.IsNullOrEmpty(propertyReference.Namespace))
            {
                FormalNamespace formalNamespace = FormalNamespace.Parse(propertyReference.Namespace);
                if (!string.IsNullOrEmpty(formalNamespace.ObjectName) && !string.IsNullOrEmpty(propertyReference.Name) && formalNamespace.AtomCount == 1 && formalNamespace[0].PropertyName == "Properties")
                {
                    foreach (PropertyRef typeBasedOnNameRef in this.FindSmoProperties(formalNamespace.ObjectName, propertyReference.Name))
                    {
                        yield return typeBasedOnNameRef;
                    }

                    yield break;
                }
            }

            foreach (MemberRefBase memberRef in base.FindProperties(options))
            {
                yield return memberRef;
            }
        }

        /// <summary>
        /// Wraps each server property in a PropertyRef on its SmartObject, with the property's
        /// display name and return type, flagging the target System when the server marks the
        /// property as a system property.
        /// </summary>
        private IEnumerable<PropertyRef> FindSmoProperties(string smartObjectName, string propertyName)
        {
            foreach (ISmartPropertyDefinition property in ServerLayer.FindSmartObjectProperties(smartObjectName, propertyName))
            {
                TypeRef smartObjectNameTypeRef = new TypeRef(property.SmartObjectName, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects"));
                if (property.IsSystem)
                {
                    smartObjectNameTypeRef.Flags |= ComplexTypeFlags.System;
                }

                PropertyRef propertyRef = new PropertyRef(smartObjectNameTypeRef, property.Name, Namespaces.GetSmartPropertyNamespace(property.SmartObjectName), property.Type.GetReturnType())
                {
                    DisplayName = property.DisplayName,
                };

                yield return propertyRef;
            }
        }

        /// <summary>
        /// Returns the return types of the SmartObject methods named in the namespace, filtered by
        /// itemRef.Name as the return type name. A non-empty namespace that is not exactly two
        /// atoms, Methods then ReturnType, under the SmartObject root throws FormatException; a
        /// null item or empty namespace goes to the base class.
        /// </summary>
        public override IEnumerable<SourceCode.ComponentModel.TypeRef> FindReferences(
          SourceCode.ComponentModel.TypeRef itemRef)
        {
            if (itemRef is not null && !string.IsNullOrEmpty(itemRef.Namespace))
            {
                FormalNamespace formalNamespace = FormalNamespace.Parse(itemRef.Namespace);
                if (formalNamespace.AtomCount != 2 || !formalNamespace.RootNamespace.Equals("urn:SourceCode/SmartObjects/SmartObject", StringComparison.OrdinalIgnoreCase) || (!formalNamespace[0].PropertyName.Equals("Methods", StringComparison.OrdinalIgnoreCase) || !formalNamespace[1].PropertyName.Equals("ReturnType", StringComparison.OrdinalIgnoreCase)))
                {
                    throw new FormatException(Resources.ErrorInvalidReturnTypeFind);
                }

                // The first atom's item name gives the method name and the namespace's object name
                // gives the SmartObject.
                foreach (MethodRef method in this.FindSmoMethods(formalNamespace.ObjectName, formalNamespace[0].ItemName, itemRef.Name))
                {
                    yield return method.ReturnType;
                }
            }
            else
            {
                foreach (TypeRef reference in base.FindReferences(itemRef))
                {
                    yield return reference;
                }
            }
        }

        /// <summary>
        /// Loads the SmartObject named by the namespace's object part or, when there is none, by
        /// the TypeRef name. With no object part, the whole SmartObject ComplexType is returned;
        /// otherwise isReturnType is true so methods and return types are built, and the member
        /// matching the TypeRef's name and namespace is picked out of the result.
        /// </summary>
        public override ComplexType GetItem(GetItemOptions getOptions)
        {
            // getOptions.Item is cast to TypeRef, so it has to be a TypeRef for the namespace to
            // be parsed.
            TypeRef parameterReference = (TypeRef)getOptions.Item;
            FormalNamespace formalNamespace = FormalNamespace.Parse(parameterReference.Namespace);
            bool flag = !string.IsNullOrEmpty(formalNamespace.ObjectName);
            string objectName = flag ? formalNamespace.ObjectName : parameterReference.Name;
            // Direct asks the server rather than the cached definitions, so GetItem sees the
            // current state.
            ISmartObjectDefinition smartObject = this.ServerLayer.GetSmartObjectDefinition(objectName, SmartObjectDefinitionOptions.Direct);
            ComplexType complexItem = this.GetComplexItem(smartObject, getOptions, flag);
            if (!flag)
            {
                return complexItem;
            }

            // A SmartObject that does not exist yields null here instead of throwing.
            return complexItem?.GetMember<ComplexType>(parameterReference.Name, parameterReference.Namespace);
        }

        /// <summary>
        /// Returns the stored definition stream of the cached SmartObject whose name matches the
        /// TypeRef.
        /// </summary>
        public override Stream GetItemDefinition(TypeRef typeRef)
        {
            string name = typeRef.Name;
            return this.ServerLayer.GetSmartObjectDefinition(name, SmartObjectDefinitionOptions.Cached).GetItemDefinition();
        }

        /// <summary>
        /// Maps a SmartObject Guid to an immutable, static Guid property on that SmartObject; when
        /// the server returns no name for the Guid, null is returned.
        /// </summary>
        public override PropertyRef GetPropertyRef(Guid guid)
        {
            string smartObjectName = this.ServerLayer.GetSmartObjectName(guid);
            if (string.IsNullOrEmpty(smartObjectName))
            {
                return null;
            }

            return
              new PropertyRef(
                target: new TypeRef(smartObjectName, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects")),
                propertyName: "Guid",
                returnType: new TypeRef(DataType.Guid),
                value: new ValueRef(guid))
            { ModifierAttributes = AssignableModifiers.Immutable | AssignableModifiers.Static };
        }

        /// <summary>
        /// Builds a ComplexType from one server definition, adding parts by flag: Properties adds
        /// the Guid and data properties, Methods or isReturnType add return types and methods,
        /// References adds links to service instances, service objects, workflows, data and
        /// associations, and Definition adds a hashed file item. A definition that does not exist
        /// yields null.
        /// </summary>
        internal ComplexType GetComplexItem(
          ISmartObjectDefinition smartObject,
          GetItemOptions getOptions,
          bool isReturnType)
        {
            if (!smartObject.Exists)
            {
                return null;
            }

            ComplexType complexItem = new ComplexType(smartObject.Name, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects"));

            // Only the name, namespace, base type and display name are set unconditionally;
            // everything else depends on the flags below.
            complexItem.DisplayName = smartObject.DisplayName;

            if (getOptions.Contains(GetOptionFlags.Properties))
            {
                // The Guid property is added in the SmartObject's member namespace, next to the
                // data properties.
                complexItem.AddGuidProperty(smartObject.Guid, Namespaces.GetSmartObjectMemberNamespace(smartObject.Name));

                if (smartObject.Types.Contains(SmartObjectDefinitionType.System))
                {
                    complexItem.Flags |= ComplexTypeFlags.System;
                }

                // Each server property becomes a read-write, non-unique Property without a value;
                // only the name, type and display name come from the server.
                foreach (ISmartPropertyDefinition property in smartObject.Properties)
                {
                    Property smoProperty =
                      new Property(
                        name: property.Name,
                        ns: Namespaces.GetSmartPropertyNamespace(smartObject.Name),
                        returnType: property.Type.GetReturnType(),
                        modifierAttributes: AssignableModifiers.ReadWrite,
                        value: null,
                        unique: false)
                    {
                        DisplayName = property.DisplayName,
                    };
                    complexItem.Members.Add(smoProperty);
                }
            }

            // isReturnType forces methods to be built, because GetItem needs them to pick out a
            // method member.
            if (getOptions.Contains(GetOptionFlags.Methods) || isReturnType == true)
            {
                foreach (ISmartMethodDefinition smartMethodDefinition in smartObject.Methods)
                {
                    // Each method gets its own generated return ComplexType, and with Properties
                    // requested that type receives both return and input properties, each in its
                    // own namespace.
                    ComplexType returnType = smartMethodDefinition.Type.GetSmartObjectReturnType(smartObject.Name, smartMethodDefinition.Name);
                    if (getOptions.Contains(GetOptionFlags.Properties))
                    {
                        // Return properties come from the server per method and are added to the
                        // return type.
                        foreach (ISmartPropertyDefinition smartPropertyDefinition in this.ServerLayer.GetSmartObjectReturnProperties(smartObject, smartMethodDefinition.Name))
                        {
                            Property property =
                              new Property(
                                name: smartPropertyDefinition.Name,
                                ns: Namespaces.GetSmartMethodReturnTypePropertyNamespace(smartObject.Name, smartMethodDefinition.Name, returnType.Name),
                                returnType: smartPropertyDefinition.Type.GetReturnType(),
                                modifierAttributes: AssignableModifiers.ReadWrite,
                                value: null,
                                unique: false)
                            {
                                DisplayName = smartPropertyDefinition.DisplayName,
                            };
                            returnType.Members.Add(property);
                        }

                        // Input properties are added to the same return type, distinguished only
                        // by their input namespace.
                        foreach (ISmartPropertyDefinition smartPropertyDefinition in this.ServerLayer.GetSmartObjectInputProperties(smartObject, smartMethodDefinition.Name))
                        {
                            string methodTypeNamespace = Namespaces.GetSmartMethodInputTypePropertyNamespace(smartObject.Name, smartMethodDefinition.Name, returnType.Name);
                            TypeRef returnTypeRef = smartPropertyDefinition.Type.GetReturnType();
                            Property property =
                              new Property(
                                name: smartPropertyDefinition.Name,
                                ns: methodTypeNamespace,
                                returnType: returnTypeRef,
                                modifierAttributes: AssignableModifiers.ReadWrite,
                                value: null,
                                unique: false)
                            {
                                DisplayName = smartPropertyDefinition.DisplayName,
                            };
                            returnType.Members.Add(property);
                        }
                    }

                    // Contains keeps the same return type from being added to the members twice.
                    if (!complexItem.Contains(returnType))
                    {
                        complexItem.Members.Add(returnType);
                    }

                    Method method = new Method(name: smartMethodDefinition.Name, ns: Namespaces.GetSmartMethodNamespace(smartObject.Name), returnType: returnType)
                    {
                        DisplayName = smartMethodDefinition.DisplayName,
                    };
                    // Parameters take as their namespace the method's namespace joined with the
                    // method name.
                    string str = new FormalNamespace(method.Namespace, method.Name).ToString();
                    foreach (KeyValuePair<string, PropertyDefinitionType> keyValuePair in this.ServerLayer.GetSmartObjectMethodParameters(smartObject, smartMethodDefinition.Name))
                    {
                        KeyValuePair<string, PropertyDefinitionType> metadata = keyValuePair;
                        // Each parameter gets its name and type from the server's parameter list
                        // and no value.
                        Parameter parameter = new Parameter(metadata.Key, str, metadata.Value.GetReturnType(), null);
                        method.Parameters.Add(parameter);
                    }

                    complexItem.Members.Add(method);
                }
            }

            if (getOptions.Contains(GetOptionFlags.References))
            {
                // serviceInstanceGuids records each distinct instance that has a service name, so
                // an instance shared by several service objects gets one instance reference in the
                // first branch; the list is also used below for the data reference.
                List<Guid> serviceInstanceGuids = new List<Guid>();
                foreach (IServiceInstance serviceInstance in smartObject.ServiceInstances)
                {
                    // Cater for same service instance using multiple service objects
                    bool includeServiceInstance;
                    if (!serviceInstanceGuids.Contains(serviceInstance.Guid) && !string.IsNullOrEmpty(serviceInstance.ServiceName))
                    {
                        serviceInstanceGuids.Add(serviceInstance.Guid);
                        includeServiceInstance = true;
                    }
                    else
                    {
                        includeServiceInstance = false;
                    }

                    // For the service types listed here, references are added only when the
                    // SmartObject is deployable: one per service object, plus one for the instance
                    // on its first occurrence. Any other service type gets a service instance
                    // reference each time it occurs.
                    if (serviceInstance.ServiceType.Equals("SourceCode.SmartObjects.Services.SharePoint.SharePointService", StringComparison.OrdinalIgnoreCase) ||
                        serviceInstance.ServiceType.Equals("SourceCode.SmartObjects.Services.Deployment.DeploymentService", StringComparison.OrdinalIgnoreCase) ||
                        serviceInstance.ServiceType.Equals("SourceCode.SmartObjects.Services.SharePoint.Integration.IntegrationService", StringComparison.OrdinalIgnoreCase) ||
                        serviceInstance.ServiceType.Equals("SourceCode.SmartObjects.Services.K2Management.K2ManagementBroker", StringComparison.OrdinalIgnoreCase) ||
                        serviceInstance.ServiceType.Equals("SourceCode.SmartObjects.Services.Workflow.WorkflowService", StringComparison.OrdinalIgnoreCase) ||
                        serviceInstance.ServiceType.Equals("SourceCode.SmartObjects.Services.MobileService.MobileServiceBroker", StringComparison.OrdinalIgnoreCase))
                    {
                        // A SmartObject that is not deployable gets no service object or instance
                        // references for these service types.
                        if (smartObject.IsDeployable)
                        {
                            foreach (IServiceObject serviceObject in serviceInstance.ServiceObjects)
                            {
                                TypeRef soTypeRef = new TypeRef(serviceObject.Name, Namespaces.GetServiceObjectNamespace(serviceInstance.Name));
                                // An existing item found by the query context is preferred over
                                // the newly built TypeRef; if none is found, the new one is still
                                // added and logged as a missing reference.
                                if (this.RuntimeService.QueryContext.FindItems(QueryItemOptions.CreateInclude(soTypeRef, QueryItemOptionFlags.None)).Result.FirstOrDefault() is TypeRef existingSOTypeRef)
                                {
                                    complexItem.AddReference(existingSOTypeRef);
                                }
                                else
                                {
                                    complexItem.AddReference(soTypeRef);
                                    this.RuntimeService.Logger.LogMissingReference("SmartObjectDeploymentItem.GetComplexItem()", soTypeRef.MissingReferenceFriendlyName(), complexItem.MissingReferenceFriendlyName());
                                }

                                if (includeServiceInstance)
                                {
                                    // The instance reference is built in the ServiceInstance
                                    // namespace and then given a base type.
                                    TypeRef serviceInstanceReference = new TypeRef(serviceInstance.Name, "urn:SourceCode/SmartObjects/ServiceInstance");
                                    if (string.IsNullOrEmpty(serviceInstance.ServiceName))
                                    {
                                        serviceInstanceReference.BaseType = new TypeRef("Service Instance", "urn:SourceCode/SmartObjects");
                                    }
                                    else
                                    {
                                        // The base type comes from the runtime service's mapping
                                        // of the service name.
                                        serviceInstanceReference.BaseType = this.RuntimeService.GetServiceInstanceBaseTypeOfService(serviceInstance.ServiceName);
                                    }

                                    if (this.RuntimeService.QueryContext.FindItems(QueryItemOptions.CreateInclude(serviceInstanceReference, QueryItemOptionFlags.None)).Result.FirstOrDefault() is TypeRef existingServiceInstanceTypeRef)
                                    {
                                        complexItem.AddReference(existingServiceInstanceTypeRef);
                                    }
                                    else
                                    {
                                        complexItem.AddReference(serviceInstanceReference);
                                        this.RuntimeService.Logger.LogMissingReference("SmartObjectDeploymentItem.GetComplexItem()", serviceInstanceReference.MissingReferenceFriendlyName(), complexItem.MissingReferenceFriendlyName());
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other service types go straight to an instance reference, with no check
                        // on IsDeployable or on earlier occurrences.
                        TypeRef serviceInstanceReference = new TypeRef(serviceInstance.Name, "urn:SourceCode/SmartObjects/ServiceInstance");
                        if (string.IsNullOrEmpty(serviceInstance.ServiceName))
                        {
                            serviceInstanceReference.BaseType = new TypeRef("Service Instance", "urn:SourceCode/SmartObjects");
                        }
                        else
                        {
                            serviceInstanceReference.BaseType = this.RuntimeService.GetServiceInstanceBaseTypeOfService(serviceInstance.ServiceName);
                        }

                        // As above, an existing instance item is preferred and a newly built one
                        // is logged as missing.
                        if (this.RuntimeService.QueryContext.FindItems(QueryItemOptions.CreateInclude(serviceInstanceReference, QueryItemOptionFlags.None)).Result.FirstOrDefault() is TypeRef existingServiceInstanceTypeRef)
                        {
                            complexItem.AddReference(existingServiceInstanceTypeRef);
                        }
                        else
                        {
                            complexItem.AddReference(serviceInstanceReference);
                            this.RuntimeService.Logger.LogMissingReference("SmartObjectDeploymentItem.GetComplexItem()", serviceInstanceReference.MissingReferenceFriendlyName(), complexItem.MissingReferenceFriendlyName());
                        }
                    }
                }

                // Reference to any OOB CALRELIO Workflow's
                foreach (IServiceInstance workflowProcessInstance in smartObject.ServiceInstances.Where(x => x.ServiceType.Equals("SourceCode.SmartObjects.Services.Workflow.WorkflowService", StringComparison.OrdinalIgnoreCase)))
                {
                    // Only the first service object's metadata is read; its ProcessFullName
                    // element names the process to reference.
                    IServiceElementDefinition workflowNameMetadata = workflowProcessInstance.ServiceObjects.First().Metadata.ServiceElements.FirstOrDefault(x => x.Name.Equals("ProcessFullName", StringComparison.OrdinalIgnoreCase));
                    if (workflowNameMetadata is not null)
                    {
                        // The process reference is added without first checking that the process
                        // exists.
                        TypeRef soTypeRef = new TypeRef(workflowNameMetadata.Value, Namespaces.GetWorkflowProcessNamespace(), new TypeRef("Process", "urn:SourceCode/Workflow"));
                        complexItem.AddReference(soTypeRef);
                    }
                }

                // Reference to any OOB CALRELIO Workflow Reporting Instances's
                foreach (IServiceInstance workflowReportingInstances in smartObject.ServiceInstances.Where(x => x.ServiceType.Equals("SourceCode.SmartObjects.Services.WorkflowReporting.WorkflowReportingService")))
                {
                    // The reference depends on which metadata elements exist: without ActivityName
                    // the process is referenced, with ActivityName but no EventName the activity
                    // under the process, and with both the event under that activity.
                    IServiceElementDefinition workflowNameMetadata = workflowReportingInstances.ServiceObjects.First().Metadata.ServiceElements.FirstOrDefault(x => x.Name.Equals("ProcessFullName", StringComparison.OrdinalIgnoreCase));
                    if (workflowNameMetadata is not null)
                    {
                        // we need to lookup the ser objects method to determine the correct reference to return
                        TypeRef processTypeRef = new TypeRef(workflowNameMetadata.Value, "urn:SourceCode/Workflows", new TypeRef("Process", "urn:SourceCode/Workflow"));

                        IServiceElementDefinition eventActivityNameMetadata = workflowReportingInstances.ServiceObjects.First().Metadata.ServiceElements.FirstOrDefault(x => x.Name.Equals("ActivityName", StringComparison.OrdinalIgnoreCase));
                        if (eventActivityNameMetadata is null)
                        {
                            // If we cannot find an activity event name, then get the process instead
                            if (this.RuntimeService.QueryContext.FindItems(QueryItemOptions.Create(processTypeRef, 1)).Result.FirstOrDefault() is TypeRef existingTypeRef)
                            {
                                complexItem.AddReference(existingTypeRef);
                            }
                            else
                            {
                                complexItem.AddReference(processTypeRef);
                                this.RuntimeService.Logger.LogMissingReference("SmartObjectDeploymentItem.GetComplexItem()", processTypeRef.MissingReferenceFriendlyName(), complexItem.MissingReferenceFriendlyName());
                            }
                        }
                        else
                        {
                            // Adding in Processes/{ProcessName}/Activities/{ActivityName}, this might not be fully correct!!!!
                            FormalNamespace activityParentNamespace = new FormalNamespace(
                                processTypeRef.Namespace,
                                processTypeRef.Name,
                                new FormalNamespaceAtom("Activity"));

                            // This activity reference supplies the activity name for the event
                            // namespace below; when there is no event, it is rebuilt under
                            // activityParentNamespace.
                            TypeRef activityTypeRef = new TypeRef(eventActivityNameMetadata.Value, Namespaces.GetWorkflowActivityNamespace(processTypeRef.Name), new TypeRef("Activity", "urn:SourceCode/Workflow"));

                            IServiceElementDefinition eventNamaeMetadata = workflowReportingInstances.ServiceObjects.First().Metadata.ServiceElements.FirstOrDefault(x => x.Name.Equals("EventName", StringComparison.OrdinalIgnoreCase));
                            if (eventNamaeMetadata is null)
                            {
                                // Adding in Processes/{ProcessName}/Activities/{ActivityName}, this might not be fully correct!!!!
                                activityTypeRef = new TypeRef(eventActivityNameMetadata.Value, activityParentNamespace.ToString(), new TypeRef("Activity", "urn:SourceCode/Workflow"));
                                complexItem.AddReference(activityTypeRef);
                            }
                            else
                            {
                                // Adding in Processes/{ProcessName}/Activities/ActivityName/Events/{EventName}, this might not be fully correct!!!!
                                TypeRef eventTypeRef = new TypeRef(eventNamaeMetadata.Value, Namespaces.GetWorkflowEventNamespace(processTypeRef.Name, activityTypeRef.Name), new TypeRef("EventItem", "urn:SourceCode/Workflow"));
                                // With an event name, only the event is referenced, not the
                                // activity or the process.
                                complexItem.AddReference(eventTypeRef);
                            }
                        }
                    }
                }

                // Each SmartBox service object other than the base one is referenced as a
                // SmartObject when one with that name is found, otherwise as a service object.
                foreach (string smartBoxServiceObjectName in smartObject.SmartBoxServiceObjectNames)
                {
                    // Reference Base is SO
                    if (string.Compare(smartBoxServiceObjectName, smartObject.BaseServiceObjectName, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        if (this.RuntimeService.FindItems(QueryItemOptions.Create(new TypeRef(smartBoxServiceObjectName, "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects")))).Result.FirstOrDefault() is TypedItemRefBase typedItemRefBase)
                        {
                            complexItem.AddReference(typedItemRefBase);
                        }
                        else
                        {
                            // If no SmartObject of that name is found, the name is retried as a
                            // service object in the ServiceObject namespace.
                            TypeRef serviceObjectTypeRef = new TypeRef(smartBoxServiceObjectName, "urn:SourceCode/SmartObjects/ServiceObject", new TypeRef("ServiceObject", "urn:SourceCode/SmartObjects"));

                            // A found service object is preferred; otherwise the built one is
                            // added and logged as missing.
                            if (this.RuntimeService.FindItems(QueryItemOptions.Create(serviceObjectTypeRef)).Result.FirstOrDefault() is TypedItemRefBase serviceObjectTypedItemRefBase)
                            {
                                complexItem.AddReference(serviceObjectTypedItemRefBase);
                            }
                            else
                            {
                                complexItem.AddReference(serviceObjectTypeRef);
                                this.RuntimeService.Logger.LogMissingReference("SmartObjectDeploymentItem.GetComplexItem()", serviceObjectTypeRef.MissingReferenceFriendlyName(), complexItem.MissingReferenceFriendlyName());
                            }
                        }
                    }
                }

                // Determine data ref
                if (smartObject.CanDataDeploy && serviceInstanceGuids.Count == 1 && serviceInstanceGuids.Contains(new Guid("e5609413-d844-4325-98c3-db3cacbd406d")))
                {
                    // The data reference needs every condition: data deploy allowed, exactly one
                    // recorded instance and that one with the fixed Guid, plus at least one row on
                    // the server; a count of 0 leaves it out.
                    bool isData = this.ServerLayer.GetDataRowCount(smartObject) > 0;
                    // The data reference is created with Required false; Package later makes it
                    // required unless the package options exclude SmartObjectData types.
                    TypeRef soDataReferenceType = new TypeRef($"{smartObject.Name} Data", null)
                    {
                        Namespace = Namespaces.GetSmartObjectDataNamespace(smartObject.Name),
                        BaseType = new TypeRef("SmartObjectData", "urn:SourceCode/SmartObjects"),
                        DisplayName = $"{smartObject.DisplayName} Data",
                        Required = false,
                    };

                    if (isData)
                    {
                        complexItem.AddReference(soDataReferenceType);
                    }
                }

                // Association references are only added for deployable SmartObjects, and only for
                // associations the server layer reports as consistent.
                if (smartObject.IsDeployable)
                {
                    foreach (IAssociationDefinition association in smartObject.Associations)
                    {
                        // IsSpSMO reads the service instance references already added to
                        // complexItem above, so this block depends on coming after them; for such
                        // SmartObjects, many-to-one associations are skipped.
                        if (association.IsConsistent(this.ServerLayer))
                        {
                            // Work in order to exclude junior links
                            if (!this.IsSpSMO(complexItem) || association.AssociationType != AssociationType.ManyToOne)
                            {
                                // Each kept association becomes a reference in the Association
                                // namespace with the SmartObject Association base type.
                                TypeRef smoAssociationTypeRef = new TypeRef(association.Name, "urn:SourceCode/SmartObjects/Association", new TypeRef("SmartObject Association", "urn:SourceCode/SmartObjects"));
                                complexItem.AddReference(smoAssociationTypeRef);
                            }
                        }
                    }
                }
            }

            // System SmartObjects get no file item even when Definition is requested; the System
            // flag checked here is set above only when Properties was requested.
            if (getOptions.Contains(GetOptionFlags.Definition) && !complexItem.Flags.Contains(ComplexTypeFlags.System))
            {
                using (Stream fileStream = smartObject.GetItemDefinition())
                {
                    FormalNamespace folder = new FormalNamespace(new FormalNamespace(complexItem.Namespace, complexItem.Name), "FileDefinitions");
                    // The hash comes from ComputeSmartObjectSHA, and SHACalculator over the same
                    // stream is the fallback when that returns an empty value.
                    var hash = fileStream.ComputeSmartObjectSHA();
                    if (string.IsNullOrEmpty(hash))
                    {
                        hash = SHACalculator.ComputeSHA(fileStream);
                    }

                    // The file item takes the item's name and lives in a FileDefinitions folder
                    // under the item's own namespace and name.
                    complexItem.Definition = new FileItem(complexItem.Name, folder.ToString(), hash);
                }
            }

            // Deployable SmartObjects are marked Serializable whatever flags were requested.
            if (smartObject.IsDeployable)
            {
                complexItem.Flags |= ComplexTypeFlags.Serializable;
            }

            // Annotations are added only when Properties was requested and the built item's
            // namespace-and-name path equals that of the requested item.
            if (getOptions.Contains(GetOptionFlags.Properties) && new FormalNamespace(new FormalNamespace(complexItem.Namespace), complexItem.Name).ToString().Equals(new FormalNamespace(new FormalNamespace(getOptions.Item.Namespace), getOptions.Item.Name).ToString()))
            {
                this.RuntimeService.AnnotateSmartObjectAnnotations(complexItem, getOptions);
            }

            return complexItem;
        }

        /// <summary>
        /// Builds the SmartObject for the package options and stores it in context.Result; a
        /// missing SmartObject leaves the result untouched.
        /// </summary>
        public override void Package(IPackageContext context)
        {
            ComplexType itemType = this.GetItem(context.Options);

            if (itemType is not null)
            {
                context.Result = itemType;

                // Only the first reference inheriting from SmartObjectData is considered.
                var dataReference = itemType.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects")).FirstOrDefault();
                if (dataReference is not null)
                {
                    // The data reference becomes required unless the package options exclude
                    // SmartObjectData base types; otherwise it stays optional as GetComplexItem
                    // created it.
                    if (!context.PackageOptions.ExcludedBaseTypes.Any(x => x.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects")))
                    {
                        dataReference.Required = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the item has at least one Service Instance reference and all of
        /// them have the service base type named in the condition; the first reference with another
        /// base type returns false at once, and an item with no such references gives false.
        /// </summary>
        private bool IsSpSMO(ComplexType smartObjectComplexType)
        {
            bool result = false;
            foreach (TypeRef serviceReference in smartObjectComplexType.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")))
            {
                // The base type name is compared ignoring case.
                if (serviceReference.BaseType.Name.Equals("SourceCode.SmartObjects.Services.SharePoint.SharePointService", StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
                else
                {
                    return false;
                }
            }

            return result;
        }
    }
}
