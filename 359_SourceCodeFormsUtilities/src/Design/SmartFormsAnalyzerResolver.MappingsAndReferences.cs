using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Design;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Framework;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Forms.Utilities.Design
{
    using Property = SourceCode.Forms.Authoring.Property;
    using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;

    /// <summary>
    /// Provides critical services of for resolve references on a smartform definition.
    /// </summary>
    public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
    {
        /// <summary>
        /// Visits the specified mapping.
        /// </summary>
        /// <param name="instance">The mapping.</param>
        /// <param name="mappingReferenceType">Type of the mapping reference.</param>
        /// <param name="parentItem">The parent.</param>
        /// <param name="parentReference">The parent reference.</param>
        private void Visit(Mapping instance, ReferenceType mappingReferenceType, Item parentItem, Reference parentReference, Reference objectReference, Reference methodReference, Reference formReference, Reference viewReference, Reference controlReference, Reference processReference, bool isNavigateOrFocus)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            // parentReference is required only when references are built. In other modes only the
            // item tree is built and it may be null.
            if (Mode == VisitorMode.GetReferences)
            {
                if (parentReference == null)
                {
                    throw new ArgumentNullException("parentReference");
                }
            }

            // Only ParameterMapping and ResultMapping are accepted. Source and target roles and
            // types below are chosen from these two.
            if (mappingReferenceType != ReferenceType.ParameterMapping && mappingReferenceType != ReferenceType.ResultMapping)
            {
                throw new ArgumentOutOfRangeException("mappingReferenceType");
            }

            this.Reset(instance);
            // SourceID may be empty only for Variable sources. TargetID is always required.
            if (String.IsNullOrEmpty(instance.SourceID) && instance.SourceType != MappingSourceType.Variable)
            {
                string messageFormat = BuildValidationErrorMessage("SourceID", VALIDATION_REQUIRED_TOKEN);
                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(messageFormat);
            }

            if (String.IsNullOrEmpty(instance.TargetID))
            {
                string messageFormat = BuildValidationErrorMessage("TargetID", VALIDATION_REQUIRED_TOKEN);
                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(messageFormat);
            }

            Item item;
            Reference reference;
            // The lookup inside this call uses instance.Guid. The item and reference are only
            // renamed below, after that lookup has run.
            this.EnsureCurrentItemAndReference(instance, mappingReferenceType, instance.Guid, null, null, parentItem, parentReference, out item, out reference);

            Reference viewInstanceReference = null;
            // The view instance reference is made only for navigate or focus mappings that name a
            // target instance. When made, it replaces the form and view context for the target
            // below.
            if (Mode == VisitorMode.GetReferences && isNavigateOrFocus && instance.TargetInstanceGuid != Guid.Empty)
            {
                ReferenceItem viewInstanceRefItem;
                viewInstanceReference = this.EnsureViewInstanceReference(new SFReferenceAs(mappingReferenceType), item, formReference, Guid.Empty, instance.TargetInstanceGuid, out viewInstanceRefItem);
            }

            // After the lookup the mapping item and reference drop the mapping's guid and take the
            // mapping type's value as their name.
            item.Guid = Guid.Empty;
            item.Name = mappingReferenceType.Value;
            if (reference != null && Mode == VisitorMode.GetReferences)
            {
                reference.Guid = Guid.Empty;
                reference.Name = mappingReferenceType.Value;
            }

            // when validation error stop parsing
            if (instance.Validation.Status == ValidationStatus.Error)
            {
                AnnotateParent(reference, ReferenceStatus.Error, item);
                return;
            }

            // Both ids are needed to resolve references. A Variable mapping with an empty SourceID
            // passes validation but gets no source or target references.
            if (Mode == VisitorMode.GetReferences && !String.IsNullOrEmpty(instance.SourceID) && !String.IsNullOrEmpty(instance.TargetID))
            {
                ReferenceType sourceReferenceType = this.GetReferenceType(instance.SourceType, instance.SourceID);

                if (sourceReferenceType == ReferenceType.SourceValue)
                {
                    if (!String.IsNullOrEmpty(instance.SourceValue))
                    {
                        SourceMappingCollection mappings = new SourceMappingCollection(instance);
                        mappings.FromXml(instance.SourceValue);

                        // when source value has mappings - add them
                        if (mappings.Count > 0)
                        {
                            item.Content = new ItemContent(ReferenceType.SourceValue, mappings);
                            foreach (SourceMapping mapping in mappings)
                            {
                                // Nested Variable sources are skipped entirely and get neither an
                                // item nor a reference.
                                if (mapping.SourceType != MappingSourceType.Variable)
                                {
                                    this.Visit(true, mapping, item, reference, objectReference, methodReference, formReference, viewReference, controlReference, processReference);
                                }
                            }

                            // The collection is written back to SourceValue only when it parsed to
                            // at least one mapping, keeping any changes the nested visits made to
                            // it.
                            instance.SourceValue = mappings.ToXml();
                        }
                        // when source value has a path instead of sourcemapping parse it with controlanalyzer
                        else if (!string.IsNullOrEmpty(instance.TargetPathType))
                        {
                            ControlAnalyzer controlAnalyzer = this.GetControlAnalyzer(instance.TargetPathType);
                            if (controlAnalyzer != null)
                            {
                                controlAnalyzer.Analyze(instance, reference, item);
                            }
                        }
                    }
                }
                else
                {
                    SFReferenceAs sourceAs = mappingReferenceType == ReferenceType.ParameterMapping ? SFReferenceAs.ParameterMappingSource : SFReferenceAs.ResultMappingSource;

                    // Contextual Getter Method
                    if (sourceReferenceType == ReferenceType.ObjectProperty)
                    {
                        sourceReferenceType = mappingReferenceType == ReferenceType.ParameterMapping ? ReferenceType.ObjectMethodInput : ReferenceType.ObjectMethodReturn;
                    }

                    this.EnsureSourceReference(true, instance, item, reference, sourceAs, sourceReferenceType, objectReference, methodReference, formReference, viewReference, controlReference, processReference);
                }

                // Outside a form, with a method and a view or control context, the target is not
                // tied to the object reference. The target below is then resolved with a null
                // object reference.
                bool forceRefToMethodObject = formReference == null && methodReference != null && (viewReference != null || controlReference != null);

                ReferenceType targetReferenceType = this.GetReferenceType(instance.TargetType, instance.TargetID);
                SFReferenceAs targetAs = mappingReferenceType == ReferenceType.ParameterMapping ? SFReferenceAs.ParameterMappingTarget : SFReferenceAs.ResultMappingTarget;
                if (targetReferenceType == ReferenceType.ObjectProperty)
                {
                    targetReferenceType = mappingReferenceType == ReferenceType.ParameterMapping ? ReferenceType.ObjectMethodInput : ReferenceType.ObjectMethodReturn;
                }

                Reference parObjectReference = forceRefToMethodObject ? null : objectReference;
                Reference parFormReference = null;
                Reference parViewReference = viewInstanceReference;

                // The form and view context is used only when no view instance reference was made.
                // With a view instance, the form reference is passed as null.
                if (viewInstanceReference == null)
                {
                    parFormReference = formReference;
                    parViewReference = viewReference;
                }

                this.EnsureTargetReference(instance, item, reference, targetAs, targetReferenceType, parObjectReference, methodReference, parFormReference, parViewReference, controlReference, processReference);
            }
        }

        /// <summary>
        /// Visits the specified mapping.
        /// </summary>
        /// <param name="useSfiid">Whether Sfiid functions can be used.</param>
        /// <param name="instance">The mapping.</param>
        /// <param name="parentItem">The parent.</param>
        /// <param name="parentReference">The parent reference.</param>
        private void Visit(bool useSfiid, SourceMapping instance, Item parentItem, Reference parentReference, Reference objectReference, Reference methodReference, Reference formReference, Reference viewReference, Reference controlReference, Reference processReference)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            this.Reset(instance);

            if (String.IsNullOrEmpty(instance.SourceID))
            {
                string messageFormat = BuildValidationErrorMessage("SourceID", VALIDATION_REQUIRED_TOKEN);
                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(messageFormat);
            }

            Item item;
            Reference reference;
            // The guid is empty and the name is always "Source", so all source mappings under the
            // same parent reference resolve to one shared reference.
            this.EnsureCurrentItemAndReference(instance, ReferenceType.SourceValue, Guid.Empty, "Source", null, parentItem, parentReference, out item, out reference);

            // when validation error stop parsing
            if (instance.Validation.Status == ValidationStatus.Error)
            {
                AnnotateParent(reference, ReferenceStatus.Error, item);
                return;
            }

            if (Mode == VisitorMode.GetReferences)
            {
                if (String.IsNullOrEmpty(instance.SourceID))
                {
                    if (!String.IsNullOrEmpty(instance.SourceValue))
                    {
                        SourceMappingCollection mappings = new SourceMappingCollection();
                        mappings.FromXml(instance.SourceValue);
                        foreach (SourceMapping mapping in mappings)
                        {
                            // Nested mappings are attached to the caller's parent item and
                            // reference, at the same level as this mapping, and not under its own
                            // item.
                            this.Visit(useSfiid, mapping, parentItem, parentReference, objectReference, methodReference, formReference, viewReference, controlReference, processReference);
                        }
                    }

                    return;
                }

                // Unlike the mapping overload, the type is found from the source type alone, with
                // no id.
                ReferenceType sourceReferenceType = this.GetReferenceType(instance.SourceType, null);
                SFReferenceAs sourceAs = SFReferenceAs.PropertyExpressionSource;

                this.EnsureSourceReference(useSfiid, instance, item, reference, sourceAs, sourceReferenceType, objectReference, methodReference, formReference, viewReference, controlReference, processReference);
            }
        }

        /// <summary>
        /// Visits the specified property.
        /// </summary>
        /// <param name="instance">The property.</param>
        /// <param name="parentItem">The parent.</param>
        /// <param name="parentReference">The parent reference.</param>
        private void Visit(bool useSfiid, Authoring.Property instance, ReferenceType targetType, Item parentItem, Reference parentReference)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            if (Mode == VisitorMode.GetReferences)
            {
                if (parentReference == null)
                {
                    throw new ArgumentNullException("parentReference");
                }
            }

            this.Reset(instance);

            Item item;
            Reference reference;
            this.EnsureCurrentItemAndReference(instance, targetType, Analyzer.NotApplicableGuid, instance.Name, instance.DisplayValue, parentItem, parentReference, out item, out reference);

            // Properties with these names, compared ordinally and ignoring case, get only an item
            // and no further analysis.
            if (!FORM_ID_PROPERTY_NAME.Equals(instance.Name, StringComparison.OrdinalIgnoreCase)
                && !CONTROL_ID_PROPERTY_NAME.Equals(instance.Name, StringComparison.OrdinalIgnoreCase)
                && !GROUP_ID_PROPERTY_NAME.Equals(instance.Name, StringComparison.OrdinalIgnoreCase)
                && !METHOD_PROPERTY_NAME.Equals(instance.Name, StringComparison.OrdinalIgnoreCase)
                && !FILTER_PROPERTY_NAME.Equals(instance.Name, StringComparison.OrdinalIgnoreCase)
                && !ORDER_PROPERTY_NAME.Equals(instance.Name, StringComparison.OrdinalIgnoreCase))
            {
                // Event View
                if (VIEW_ID_PROPERTY_NAME.Equals(instance.Name, StringComparison.OrdinalIgnoreCase))
                {
                    Guid value;
                    // The parsed guid is only a check. Only an event property whose value parses
                    // as a guid gets a view reference, and only when references are built.
                    if (Mode == VisitorMode.GetReferences && targetType == ReferenceType.EventProperty && GuidHelper.TryParse(instance.Value, out value))
                    {
                        Reference viewRef;
                        this.EnsurePropertyExternalReference(out viewRef, instance, null, ReferenceType.View, SFReferenceAs.EventView, item);
                    }
                }

                // Source Value
                else if (SERIAL_NUMBER_PROPERTY_NAME.Equals(instance.Name, StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(instance.Value))
                {
                    SourceMappingCollection mappings = new SourceMappingCollection();
                    mappings.FromXml(instance.Value);

                    if (mappings.Count > 0)
                    {
                        item.Content = new ItemContent(ReferenceType.SourceValue, mappings);

                        Reference parentFormReference = null;
                        Reference parentViewReference = null;
                        // reference is null outside GetReferences, so the root is read only in
                        // that mode.
                        if (Mode == VisitorMode.GetReferences)
                        {
                            // A Form root becomes the form context and a View root the view
                            // context. Any other root leaves both null.
                            if (reference.Root != null)
                            {
                                if (reference.Root.ReferenceType == ReferenceType.Form)
                                {
                                    parentFormReference = reference.Root;
                                }
                                else if (reference.Root.ReferenceType == ReferenceType.View)
                                {
                                    parentViewReference = reference.Root;
                                }
                            }
                        }

                        foreach (SourceMapping mapping in mappings)
                        {
                            // Object, method, control and process contexts are passed as null, so
                            // nested sources resolve only against the form or view root.
                            this.Visit(useSfiid, mapping, item, reference, null, null, parentFormReference, parentViewReference, null, null);
                        }

                        // The collection is written back to the property value only when it parsed
                        // to at least one mapping.
                        instance.Value = mappings.ToXml();
                    }
                }
            }
        }

        /// <summary>
        /// Ensures the control: a form, view, panel, area or area item is backed by a control of
        /// its own guid among the controls of its form or view, made (named after it, of the
        /// kind's control type) when the definition has none.
        /// </summary>
        /// <param name="instance">The instance.</param>
        private void EnsureControlForInstance(BaseControlObject instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            ControlCollection controls = (instance as Form)?.Controls ?? (instance as Authoring.View)?.Controls ?? (instance as Panel)?.Form?.Controls
                ?? (instance as Area)?.Panel?.Form?.Controls ?? (instance as AreaItem)?.Area?.Panel?.Form?.Controls;
            if (controls == null || controls[instance.Guid] != null)
            {
                return;
            }

            string name = (instance as Form)?.Name ?? (instance as Authoring.View)?.Name ?? (instance as Panel)?.Name ?? (instance as AreaItem)?.Name ?? instance.GetType().Name;
            controls.Add(name, instance.GetType().Name).SetGuid(instance.Guid);
        }

        /// <summary>
        /// Ensures the control is used.
        /// </summary>
        /// <param name="instance">The instance.</param>
        private void EnsureControlIsUsed(Authoring.Control instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
        }

        /// <summary>
        /// Ensures the current item and reference.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="type">The reference type.</param>
        /// <param name="guid">The guid.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="parentItem">The parent item.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="reference">The reference.</param>
        private void EnsureCurrentItemAndReference(object instance, ReferenceTypeBase type, Guid guid, string name, string displayName, Item parentItem, Reference parentReference, out Item item, out Reference reference)
        {
            this.EnsureCurrentItemAndReference(instance, type, null, guid, name, displayName, parentItem, parentReference, out item, out reference);
        }

        /// <summary>
        /// Ensures the current item and reference.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="type">The reference type.</param>
        /// <param name="guid">The guid.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="parentItem">The parent item.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="reference">The reference.</param>
        private void EnsureCurrentItemAndReference(object instance, PropertyCollection instanceProperties, ReferenceTypeBase type, Guid guid, string name, string displayName, Item parentItem, Reference parentReference, out Item item, out Reference reference)
        {
            this.EnsureCurrentItemAndReference(instance, instanceProperties, type, null, guid, name, displayName, parentItem, parentReference, out item, out reference);
        }

        /// <summary>
        /// Ensures the current item and reference.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="type">The type.</param>
        /// <param name="subType">The sub type.</param>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="parentItem">The parent item.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="reference">The reference.</param>
        private void EnsureCurrentItemAndReference(object instance, ReferenceTypeBase type, object subType, Guid guid, string name, string displayName, Item parentItem, Reference parentReference, out Item item, out Reference reference)
        {
            this.EnsureCurrentItemAndReference(instance, null, type, subType, guid, name, displayName, parentItem, parentReference, out item, out reference);
        }

        internal void EnsureCurrentItemAndReference(object instance, PropertyCollection instanceProperties, ReferenceTypeBase type, object subType, Guid guid, string name, string displayName, Item parentItem, Reference parentReference, out Item item, out Reference reference)
        {
            // An item is always created and attached, to the parent item's children or to the
            // top-level Items list when there is no parent item.
            item = new Item
            {
                ReferenceType = type,
                Guid = guid,
                Name = name,
                DisplayName = displayName,
                Target = instance,
                SubType = subType
            };

            if (parentItem != null)
            {
                parentItem.Children.Add(item);
            }
            else
            {
                this.Items.Add(item);
            }

            // References are built only in GetReferences mode. In other modes the out reference
            // and item.Reference are null, and only the item tree is built.
            if (Mode == VisitorMode.GetReferences)
            {
                // With an empty guid the reference is looked up by parent, type and name, so the
                // name identifies it only within its parent. With a guid it is looked up globally
                // by type and guid.
                if (guid.Equals(Guid.Empty))
                {
                    reference = this.Analyzer.ReferenceContext.Get(parentReference, type, name);
                }
                else
                {
                    reference = this.Analyzer.ReferenceContext.Get(type, guid);
                }

                if (reference == null)
                {
                    reference = new Reference(item);
                    reference.ReferenceStatus = ReferenceStatus.Resolved;
                }
                else
                {
                    // A reference found here may have been created earlier by EnsureReference.
                    // Marking it Resolved and copying the item's identity means later
                    // EnsureReference calls, which only fill gaps while Unresolved, leave it as
                    // set here.
                    reference.ReferenceStatus = ReferenceStatus.Resolved;
                    reference.Guid = item.Guid;
                    reference.Name = item.Name;
                    reference.DisplayName = item.DisplayName;
                    reference.SubType = item.SubType;
                }

                if (parentReference == null)
                {
                    this._references.Add(reference);
                }
                else
                {
                    // The reference is added as a child only when its Parent is not already
                    // parentReference, so visiting the same definition twice does not add it
                    // twice.
                    if (reference.Parent != parentReference)
                    {
                        parentReference.Children.Add(reference);
                    }
                }

                // The context registration is what lets later Get calls, here and in
                // EnsureReference, find this reference instead of creating another.
                this.Analyzer.ReferenceContext.Set(parentReference, reference);
            }
            else
            {
                reference = null;
            }

            if (instanceProperties != null)
            {
                foreach (Property instanceProperty in instanceProperties)
                {
                    item.Properties.Add(instanceProperty.Name, instanceProperty.DisplayValue, instanceProperty.Value);
                    if (reference != null)
                    {
                        reference.Properties.Add(instanceProperty.Name, instanceProperty.DisplayValue, instanceProperty.Value);
                    }
                }
            }

            item.Reference = reference;
        }

        #region EnsureReference

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="item">The item.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The guid.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Item item, ReferenceTypeBase type, Guid guid, string name, string displayName)
        {
            Reference reference;
            return this.EnsureReference(out reference, referenceAs, null, item, GlobalRule.None, type, guid, name, displayName);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="item">The item.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The guid.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Item item, ReferenceTypeBase type, Guid guid, string name, string displayName)
        {
            return this.EnsureReference(out reference, referenceAs, null, item, GlobalRule.None, type, guid, name, displayName);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The guid.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Reference parentReference, Item item, ReferenceTypeBase type, Guid guid, string name, string displayName)
        {
            Reference reference;
            return this.EnsureReference(out reference, referenceAs, parentReference, item, GlobalRule.None, type, guid, name, displayName);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The guid.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Reference parentReference, Item item, ReferenceTypeBase type, Guid guid, string name, string displayName)
        {
            return this.EnsureReference(out reference, referenceAs, parentReference, item, GlobalRule.None, type, guid, name, displayName);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="item">The item.</param>
        /// <param name="subFormGuid">The sub form unique identifier.</param>
        /// <param name="viewInstanceGuid">The view instance unique identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The guid.</param>
        /// <param name="name">The name.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name)
        {
            Reference reference;
            return this.EnsureReference(out reference, referenceAs, item, subFormGuid, viewInstanceGuid, type, guid, name);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="item">The item.</param>
        /// <param name="subFormGuid">The sub form unique identifier.</param>
        /// <param name="viewInstanceGuid">The view instance unique identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The guid.</param>
        /// <param name="name">The name.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name)
        {
            return this.EnsureReference(out reference, referenceAs, null, item, subFormGuid, viewInstanceGuid, type, guid, name, null);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="item">The item.</param>
        /// <param name="subFormGuid">The sub form unique identifier.</param>
        /// <param name="viewInstanceGuid">The view instance unique identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The guid.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name, string displayName)
        {
            return this.EnsureReference(out reference, referenceAs, null, item, subFormGuid, viewInstanceGuid, type, guid, name, displayName);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="item">The item.</param>
        /// <param name="globalRule">The global rule.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The guid.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Item item, GlobalRule globalRule, ReferenceTypeBase type, Guid guid, string name, string displayName)
        {
            return this.EnsureReference(out reference, referenceAs, null, item, globalRule, type, guid, name, displayName);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="subFormGuid">The sub form unique identifier.</param>
        /// <param name="viewInstanceGuid">The view instance unique identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Reference parentReference, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name, string displayName = null)
        {
            Reference reference;
            return this.EnsureReference(out reference, referenceAs, parentReference, item, subFormGuid, viewInstanceGuid, type, guid, name, displayName, null);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="globalRule">The global rule.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Reference parentReference, Item item, GlobalRule globalRule, ReferenceTypeBase type, Guid guid, string name, string displayName = null)
        {
            Reference reference;
            return this.EnsureReference(out reference, referenceAs, parentReference, item, globalRule, type, guid, name, displayName, null);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="subFormGuid">The sub form unique identifier.</param>
        /// <param name="viewInstanceGuid">The view instance unique identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Reference parentReference, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name, string displayName = null)
        {
            return this.EnsureReference(out reference, referenceAs, parentReference, item, subFormGuid, viewInstanceGuid, type, guid, name, displayName, null);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="globalRule">The global rule.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Reference parentReference, Item item, GlobalRule globalRule, ReferenceTypeBase type, Guid guid, string name, string displayName = null)
        {
            return this.EnsureReference(out reference, referenceAs, parentReference, item, globalRule, type, guid, name, displayName, null);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="subFormGuid">The sub form unique identifier.</param>
        /// <param name="viewInstanceGuid">The view instance unique identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="subType">The sub type.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Reference parentReference, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name, string displayName, object subType)
        {
            Reference reference;
            return this.EnsureReference(out reference, referenceAs, parentReference, item, subFormGuid, viewInstanceGuid, type, guid, name, displayName, subType);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="globalRule">The global rule.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="subType">The sub type.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Reference parentReference, Item item, GlobalRule globalRule, ReferenceTypeBase type, Guid guid, string name, string displayName, object subType)
        {
            Reference reference;
            return this.EnsureReference(out reference, referenceAs, parentReference, item, globalRule, type, guid, name, displayName, subType);
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="subFormGuid">The sub form unique identifier.</param>
        /// <param name="viewInstanceGuid">The view instance unique identifier.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="subType">The sub type.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        internal ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Reference parentReference, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name, string displayName, object subType)
        {
            // Only VisitorMode.None is rejected, so this also runs in modes other than
            // GetReferences.
            if (Mode == VisitorMode.None)
            {
                throw new NotSupportedException(this.Mode.ToString());
            }

            // context reference
            Reference viewInstanceOrSubFormReference = this.EnsureViewInstanceOrSubformReference(referenceAs, item, subFormGuid, viewInstanceGuid);

            // Global Reference Types
            bool isGlobalReferenceType = this.IsGlobalReferenceType(type);

            // Global reference types are keyed only by type and guid or name, so the parent, sub
            // form and view instance context is dropped for them.
            if (isGlobalReferenceType)
            {
                parentReference = null;
                viewInstanceGuid = Guid.Empty;
                subFormGuid = Guid.Empty;
                viewInstanceOrSubFormReference = null;
            }

            Reference refFromRules;
            if (!guid.Equals(Guid.Empty))
            {
                refFromRules = this.GetGlobalRulesParentReference(type, guid, subFormGuid, viewInstanceGuid);
            }
            else
            {
                // A name lookup is scoped to the context definition of the view instance or sub
                // form reference if it has one, then to that reference itself, then to the
                // caller's parent.
                Reference ruleParentReference = viewInstanceOrSubFormReference?.ContextDefinition ?? (viewInstanceOrSubFormReference ?? parentReference);
                refFromRules = this.GetGlobalRulesParentReference(ruleParentReference, type, name, subFormGuid, viewInstanceGuid);
            }

            reference = refFromRules;

            if (reference == null)
            {
                reference = new Reference
                {
                    ReferenceType = type,
                    Guid = guid,
                    Name = name,
                    DisplayName = displayName,
                    SubType = subType
                };

                // Attach order: the explicit parent, then the view instance or sub form context,
                // then the top-level list. In the second case parentReference is replaced so the
                // registration below uses the same parent.
                if (parentReference != null)
                {
                    parentReference.Children.Add(reference);
                }
                else if (viewInstanceOrSubFormReference != null)
                {
                    viewInstanceOrSubFormReference.Children.Add(reference);
                    parentReference = viewInstanceOrSubFormReference;
                }
                else
                {
                    this._references.Add(reference);
                }

                // The new reference is registered under the key path [subFormGuid,
                // viewInstanceGuid]. Inside a sub form it is also registered under
                // [viewInstanceGuid] alone. For sub form S and view instance V, lookups by [S, V]
                // and by [V] both find it.
                this.Analyzer.ReferenceContext.Set(parentReference, reference, new[] { subFormGuid, viewInstanceGuid });

                if (subFormGuid != Guid.Empty)
                {
                    this.Analyzer.ReferenceContext.Set(parentReference, reference, new[] { viewInstanceGuid });
                }
            }
            else
            {
                // Gaps are filled only while the reference is Unresolved, and only into empty or
                // null fields. Values already set are never overwritten, and NotApplicableSubtype
                // is never copied in.
                if (reference.ReferenceStatus == ReferenceStatus.Unresolved)
                {
                    if (reference.Guid == Guid.Empty && guid != Guid.Empty)
                    {
                        reference.Guid = guid;
                    }

                    if (reference.Name == null && name != null)
                    {
                        reference.Name = name;
                    }

                    if (reference.DisplayName == null && displayName != null)
                    {
                        reference.DisplayName = displayName;
                    }

                    if (reference.SubType == null && subType != null && subType != Analyzer.NotApplicableSubtype)
                    {
                        reference.SubType = subType;
                    }
                }
            }

            // Every call adds a new ReferenceItem, even for a reference that already existed, so a
            // reference collects one item per use with its role.
            ReferenceItem referenceItem = new ReferenceItem(referenceAs, item);
            reference.Items.Add(referenceItem);
            return referenceItem;
        }

        /// <summary>
        /// Ensures the reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="parentReference">The parent reference.</param>
        /// <param name="item">The item.</param>
        /// <param name="globalRule">The global rule.</param>
        /// <param name="type">The type.</param>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="subType">The sub type.</param>
        /// <returns>Returns with ReferenceItem.</returns>
        internal ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Reference parentReference, Item item, GlobalRule globalRule, ReferenceTypeBase type, Guid guid, string name, string displayName, object subType)
        {
            if (Mode == VisitorMode.None)
            {
                throw new NotSupportedException(this.Mode.ToString());
            }

            reference = null;

            // Global Reference Types
            Reference globalReference;
            Reference parentGlobalRuleReference;
            GlobalRule currentGlobalRule;
            bool isGlobalReferenceType = this.IsGlobalReferenceType(type);
            // Global types get no global rule and no parent, so their reference goes to the
            // top-level list unless one is found.
            if (isGlobalReferenceType)
            {
                parentGlobalRuleReference = null;
                parentReference = null;
                globalReference = null;
                currentGlobalRule = GlobalRule.None;
            }
            else
            {
                parentGlobalRuleReference = parentReference;
                currentGlobalRule = globalRule;

                // For other types the global rule reference's target, which may be null, is used
                // as the scope and as the fallback parent.
                GlobalRuleRefInfo globalRuleReferenceItem = this.EnsureGlobalRuleReference(referenceAs, item, currentGlobalRule);
                globalReference = globalRuleReferenceItem?.Target;
            }

            var globalRulesPath = currentGlobalRule.ToPath();
            // With neither a guid nor a name no lookup is made, and a new reference is always
            // created.
            if (guid != Guid.Empty)
            {
                // The lookup is first by the global rules path. It falls back to a lookup without
                // the path only when the global rule reference's context definition is the root
                // reference.
                reference = this.Analyzer.ReferenceContext.Get(type, guid, globalRulesPath);

                if (reference == null && globalReference?.ContextDefinition == this._rootReference)
                {
                    reference = this.Analyzer.ReferenceContext.Get(type, guid);
                }
            }
            else if (!String.IsNullOrEmpty(name))
            {
                // A name lookup is scoped to the global rule reference's context definition, then
                // to that reference, then to the caller's parent.
                Reference resRules = globalReference?.ContextDefinition ?? (globalReference ?? parentGlobalRuleReference);
                reference = this.Analyzer.ReferenceContext.Get(resRules, type, name, globalRulesPath);
                if (reference == null && globalReference?.ContextDefinition == this._rootReference)
                {
                    reference = this.Analyzer.ReferenceContext.Get(resRules, type, name);
                }
            }

            // An explicit parent wins. Otherwise the new reference hangs under the global rule
            // reference.
            parentReference = parentReference ?? globalReference;

            if (reference == null)
            {
                reference = new Reference
                {
                    ReferenceType = type,
                    Guid = guid,
                    Name = name,
                    DisplayName = displayName,
                    SubType = subType
                };

                if (parentReference != null)
                {
                    parentReference.Children.Add(reference);
                }
                else
                {
                    this._references.Add(reference);
                }

                // The new reference is registered under the same global rules path the lookup
                // used, so the next lookup for this rule finds it.
                this.Analyzer.ReferenceContext.Set(parentReference, reference, globalRulesPath);
            }
            else
            {
                // As in the other overload, only Unresolved references have empty fields filled,
                // and NotApplicableSubtype is never copied.
                if (reference.ReferenceStatus == ReferenceStatus.Unresolved)
                {
                    if (reference.Guid == Guid.Empty && guid != Guid.Empty)
                    {
                        reference.Guid = guid;
                    }

                    if (reference.Name == null && name != null)
                    {
                        reference.Name = name;
                    }

                    if (reference.DisplayName == null && displayName != null)
                    {
                        reference.DisplayName = displayName;
                    }

                    if (reference.SubType == null && subType != null && subType != Analyzer.NotApplicableSubtype)
                    {
                        reference.SubType = subType;
                    }
                }
            }

            ReferenceItem referenceItem = new ReferenceItem(referenceAs, item);
            reference.Items.Add(referenceItem);
            return referenceItem;
        }

        #endregion

        #region EnsureViewInstanceOrSubformReference

        /// <summary>
        /// Ensures the view instance or subform reference.
        /// </summary>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="item">The item.</param>
        /// <param name="subFormGuid">The sub form unique identifier.</param>
        /// <param name="instanceGuid">The instance unique identifier.</param>
        /// <returns>Returns with Reference.</returns>
        private Reference EnsureViewInstanceOrSubformReference(ReferenceAsBase referenceAs, Item item, Guid subFormGuid, Guid instanceGuid)
        {
            ReferenceItem subFormRefItem;
            ReferenceItem viewInstanceRefItem;
            return this.EnsureViewInstanceOrSubformReference(referenceAs, item, subFormGuid, instanceGuid, out subFormRefItem, out viewInstanceRefItem);
        }

        /// <summary>
        /// Ensures the view instance or subform reference.
        /// </summary>
        /// <param name="referenceAs">The reference role.</param>
        /// <param name="item">The item.</param>
        /// <param name="subFormGuid">The sub form unique identifier.</param>
        /// <param name="instanceGuid">The instance unique identifier.</param>
        /// <param name="subFormRefItem">The subform reference item.</param>
        /// <param name="viewInstanceRefItem">The view instance reference item.</param>
        /// <returns>Returns with Reference.</returns>
        private Reference EnsureViewInstanceOrSubformReference(ReferenceAsBase referenceAs, Item item, Guid subFormGuid, Guid instanceGuid, out ReferenceItem subFormRefItem, out ReferenceItem viewInstanceRefItem)
        {
            if (Mode == VisitorMode.None)
            {
                throw new NotSupportedException(this.Mode.ToString());
            }

            subFormRefItem = null;
            viewInstanceRefItem = null;
            // With neither a sub form nor a view instance there is no context. null is returned
            // and no items are added.
            if (subFormGuid == Guid.Empty && instanceGuid == Guid.Empty)
            {
                return null;
            }

            this.EnsureSubItems(item);

            // A context reference already registered is reused. New ones are built under the root
            // reference.
            Reference contextReference = this.GetViewInstanceOrSubFormReferenceFromReferenceContext(subFormGuid, instanceGuid);
            if (contextReference == null)
            {
                Reference parentReference = this._rootReference;                

                // With both guids set, the view instance is first sought on the form at the root
                // of the current item. If found, the sub form is nested under that view instance.
                if (subFormGuid != Guid.Empty && instanceGuid != Guid.Empty)
                {
                    Form subForm = null;
                    if (item != null)
                    {                    
                        subForm = item.Root?.Target as Form;
                    }

                    if (subForm != null && GetViewInstance(subForm, instanceGuid) != null)
                    {
                        Reference subFormRef = this.EnsureViewInstanceReference(parentReference, subFormGuid, instanceGuid);
                        contextReference = this.EnsureSubformReference(subFormRef, subFormGuid, instanceGuid, null, null, null);
                    }
                    else
                    {
                        // Otherwise an existing sub form with no matching view instance is
                        // checked. If its own form holds the view instance, the chain is rebuilt
                        // from that form's reference.
                        Reference existingSubForm = this.Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid, instanceGuid);
                        Reference existingView = this.Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid, subFormGuid);

                        if (existingSubForm != null && existingView == null)
                        {
                            subForm = GetSubItem(existingSubForm) as Form;
                            if (subForm != null && GetViewInstance(subForm, instanceGuid) != null)
                            {
                                Reference root = this.Analyzer.ReferenceContext.Get(ReferenceType.Form, subForm.Guid);
                                Reference subFormRef = this.EnsureViewInstanceReference(root, subFormGuid, instanceGuid);
                                contextReference = this.EnsureSubformReference(subFormRef, subFormGuid, instanceGuid, null, null, null);
                            }
                            else
                            {
                                contextReference = this.EnsureViewInstanceReference(existingSubForm, subFormGuid, instanceGuid);
                            }
                        }

                        // As a last resort the sub form is made under the root without its
                        // instance. A view instance is then made under it, unless both the root
                        // and the sub form's subtype are View.
                        if (contextReference == null)
                        {                        
                            Reference subFormRef = this.EnsureSubformReference(parentReference, subFormGuid, Guid.Empty, null, null, null);
                            if (parentReference?.ReferenceType == ReferenceType.View && (subFormRef.SubType as ReferenceType) == ReferenceType.View)
                            {
                                contextReference = subFormRef;
                            }
                            else
                            {
                                contextReference = this.EnsureViewInstanceReference(subFormRef, subFormGuid, instanceGuid);
                            }
                        }
                    }
                }
                else if (subFormGuid != Guid.Empty)
                {
                    contextReference = this.EnsureSubformReference(parentReference, subFormGuid, Guid.Empty, null, null, null);
                }
                else if (instanceGuid != Guid.Empty)
                {
                    // A view instance on its own is parented to the root only when the root is a
                    // Form.
                    contextReference = this.EnsureViewInstanceReference(parentReference.ReferenceType == ReferenceType.Form ? parentReference : null, subFormGuid, instanceGuid);
                }
            }

            if (contextReference != null)
            {
                // The role used on the context reference is the caller's role value with the
                // reference type's string form appended.
                SFReferenceAs contextReferenceAs = new SFReferenceAs(referenceAs.Value + (string)contextReference.ReferenceType);
                if (contextReference.ReferenceType == ReferenceType.ViewInstance)
                {
                    viewInstanceRefItem = new ReferenceItem(contextReferenceAs, item);
                    contextReference.Items.Add(viewInstanceRefItem);
                }
                else
                {
                    subFormRefItem = new ReferenceItem(contextReferenceAs, item);
                    contextReference.Items.Add(subFormRefItem);
                }

                // Only one level up is annotated. A ViewInstance or SubForm parent also gets an
                // item, which then replaces the matching out item set above.
                if(contextReference.Parent != null)
                {
                    ReferenceItem parContextReferenceItem = null;
                    SFReferenceAs parContextReferenceAs = new SFReferenceAs(referenceAs.Value + (string)contextReference.Parent.ReferenceType);
                    if (contextReference.Parent.ReferenceType == ReferenceType.ViewInstance)
                    {
                        viewInstanceRefItem = new ReferenceItem(parContextReferenceAs, item);
                        parContextReferenceItem = viewInstanceRefItem;
                    }
                    else if (contextReference.Parent.ReferenceType == ReferenceType.SubForm)
                    {
                        subFormRefItem = new ReferenceItem(parContextReferenceAs, item);
                        parContextReferenceItem = subFormRefItem;
                    }

                    if(parContextReferenceItem != null)
                    {
                        contextReference.Parent.Items.Add(parContextReferenceItem);
                    }
                }
            }

            return contextReference;
        }

        #endregion EnsureViewInstanceOrSubformReference
    }
}
