/*
 * Walks SmartForms mappings, nested source mappings and properties, and builds two trees. An item
 * tree is always built into Items. A reference tree is built into _references and
 * Analyzer.ReferenceContext, but only when Mode is GetReferences. Each Visit method validates its
 * instance, records any errors, and creates its item and reference through
 * EnsureCurrentItemAndReference. It then either stops and annotates the parent, or links the
 * source and target through EnsureSourceReference and EnsureTargetReference. The many
 * EnsureReference overloads fill in defaults and funnel into two implementations, one keyed by
 * subform and view-instance guids and one keyed by a global rule path. Both find an existing
 * reference or create and register a new one, then hang a fresh ReferenceItem on it.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.WorkflowDesignItems;

namespace SourceCode.Forms.Utilities.Design
{
    public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
    {
        /// <summary>
        /// Handles a parameter or result mapping. It validates the IDs, creates the mapping's item
        /// and reference, and for navigate or focus mappings adds a view-instance reference. Then,
        /// if there are no errors, it resolves the source side (possibly recursing into nested
        /// source mappings) and the target side. Validation errors are recorded on
        /// instance.Validation, but the item is still created before the method returns.
        /// </summary>
        private void Visit(Mapping instance, ReferenceType mappingReferenceType, Item parentItem, Reference parentReference, Reference objectReference, Reference methodReference, Reference formReference, Reference viewReference, Reference controlReference, Reference processReference, bool isNavigateOrFocus)
        {
            // instance and parentItem are always required; parentReference is required only when
            // references are being collected, because in other modes no reference tree exists.
            if (instance == null) throw new ArgumentNullException("instance");
            if (parentItem == null) throw new ArgumentNullException("parentItem");
            if (Mode == VisitorMode.GetReferences && parentReference == null)
                throw new ArgumentNullException("parentReference");

            // Only the two mapping kinds are accepted; later steps use this value to pick the
            // Input/Return reference types and the Source/Target roles.
            if (mappingReferenceType != ReferenceType.ParameterMapping && mappingReferenceType != ReferenceType.ResultMapping)
                throw new ArgumentOutOfRangeException("mappingReferenceType");

            // Reset runs before any of the validation checks below add state to
            // instance.Validation.
            Reset(instance);

            // A missing SourceID is an error unless the source type is NotApplicable. Processing
            // continues after the error so that the mapping still gets an item in the tree.
            if (String.IsNullOrEmpty(instance.SourceID) && instance.SourceType != MappingSourceType.NotApplicable)
            {
                var message = BuildValidationErrorMessage("SourceID", VALIDATION_REQUIRED_TOKEN);
                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(message);
            }
            // TargetID is required in every case.
            if (String.IsNullOrEmpty(instance.TargetID))
            {
                var message = BuildValidationErrorMessage("TargetID", VALIDATION_REQUIRED_TOKEN);
                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(message);
            }

            Item mappingItem;
            Reference mappingReference;
            // The mapping's own Guid is used here, so the reference is looked up by type and guid.
            // This happens before the error check, so invalid mappings still appear in both trees.
            EnsureCurrentItemAndReference(instance, mappingReferenceType, instance.Guid, null, null, parentItem, parentReference, out mappingItem, out mappingReference);

            Reference viewInstanceReference = null;
            // A view-instance reference is made only for navigate or focus mappings that name a
            // target instance. It is made while mappingItem still carries the mapping's Guid.
            if (Mode == VisitorMode.GetReferences && isNavigateOrFocus && instance.TargetInstanceGuid != Guid.Empty)
            {
                ReferenceItem viewInstanceRefItem;
                viewInstanceReference =
                    EnsureViewInstanceReference(new SFReferenceAs(mappingReferenceType), mappingItem, formReference,
                                                Guid.Empty, instance.TargetInstanceGuid, out viewInstanceRefItem);
            }

            // Reset the guid & name after all the references to the item are created.
            mappingItem.Guid = Guid.Empty;
            // After this, every mapping item of one kind has an empty guid and the same name,
            // namely the mapping type's __Value.
            mappingItem.Name = mappingReferenceType.__Value;
            // mappingReference is null outside GetReferences mode, which is why both conditions
            // are checked.
            if (mappingReference != null && Mode == VisitorMode.GetReferences)
            {
                mappingReference.Guid = Guid.Empty;
                mappingReference.Name = mappingReferenceType.__Value;
            }

            // An invalid mapping is marked on its parent and gets no source or target references.
            if (instance.Validation.Status == ValidationStatus.Error)
            {
                // Annotate the parent reference.
                AnnotateParent(mappingReference, ReferenceStatus.Error, mappingItem);
                return;
            }
            // Linking needs both IDs. A NotApplicable source with an empty SourceID passes
            // validation but is not linked here.
            if (Mode == VisitorMode.GetReferences && !String.IsNullOrEmpty(instance.SourceID) && !String.IsNullOrEmpty(instance.TargetID))
            {
                var sourceReferenceType = GetReferenceType(instance.SourceType, instance.SourceID);
                if (sourceReferenceType == ReferenceType.SourceValue)
                {
                    // SourceValue holds XML for nested source mappings; when it is empty, no
                    // source reference is made for this mapping.
                    if (!String.IsNullOrEmpty(instance.SourceValue))
                    {
                        // The collection is built with the mapping as its argument before it is
                        // filled from the XML.
                        var sourceSourceMappings = new SourceMappingCollection(instance);

                        sourceSourceMappings.FromXml(instance.SourceValue);

                        // Non-empty: the nested mappings become the item's content, and each one
                        // that has a source type is visited under this mapping's item and
                        // reference with useSfiid set to true.
                        if (sourceSourceMappings.Count > 0)
                        {
                            mappingItem.Content = new ItemContent(ReferenceType.SourceValue, sourceSourceMappings);
                            foreach (SourceMapping map in sourceSourceMappings)
                            {
                                if (map.SourceType != MappingSourceType.NotApplicable)
                                Visit(true, map, mappingItem, mappingReference, objectReference, methodReference, formReference, viewReference, controlReference, processReference);
                            }
                            
                            // The collection is written back to SourceValue after the visits, so
                            // any changes the visits made to the nested mappings persist in the
                            // mapping.
                            instance.SourceValue = sourceSourceMappings.ToXml();
                            
                        }
                        else
                        {
                            // With no nested mappings, analysis is handed to a control-specific
                            // analyzer chosen by TargetPathType. Nothing happens if no such
                            // analyzer exists.
                            if (!string.IsNullOrEmpty(instance.TargetPathType))
                            {
                                var controlAnalyzer = GetControlAnalyzer(instance.TargetPathType);
                                if (controlAnalyzer != null)
                                {
                                    controlAnalyzer.Analyze(instance, mappingReference, mappingItem);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The role records whether this source belongs to a parameter mapping or a
                    // result mapping.
                    var sourceReferenceAs = mappingReferenceType == ReferenceType.ParameterMapping ? SFReferenceAs.ParameterMappingSource : SFReferenceAs.ResultMappingSource;

                    // A SmartObject property on the source side becomes a method input for
                    // parameter mappings and a method return for result mappings; the same rule is
                    // applied to the target below.
                    if (sourceReferenceType == ReferenceType.ObjectProperty)
                        sourceReferenceType = mappingReferenceType == ReferenceType.ParameterMapping ? ReferenceType.ObjectMethodInput : ReferenceType.ObjectMethodReturn;

                    EnsureSourceReference(true, instance, mappingItem, mappingReference, sourceReferenceAs, sourceReferenceType, objectReference, methodReference, formReference, viewReference, controlReference, processReference);
                }

                // Example: a view-level method mapping with formReference null, methodReference
                // set and viewReference set gives true, so the target is resolved without the
                // object reference.
                var reuseParentReferences = (formReference == null && methodReference != null && (viewReference != null || controlReference != null));
                var targetReferenceType = GetReferenceType(instance.TargetType, instance.TargetID);
                if (targetReferenceType == ReferenceType.ObjectProperty)
                    targetReferenceType = mappingReferenceType == ReferenceType.ParameterMapping ? ReferenceType.ObjectMethodInput : ReferenceType.ObjectMethodReturn;

                var targetReferenceAs = mappingReferenceType == ReferenceType.ParameterMapping ? SFReferenceAs.ParameterMappingTarget : SFReferenceAs.ResultMappingTarget;

                var targetObjectReference = reuseParentReferences ? null : objectReference;

                Reference targetFormReference = null;
                // When a view-instance reference was created, the target is resolved under it and
                // with no form. Otherwise the caller's form and view are used.
                Reference targetViewReference = viewInstanceReference;
                if (viewInstanceReference == null)
                {
                    targetFormReference = formReference;
                    targetViewReference = viewReference;
                }

                // The method, control and process references pass through unchanged; only the
                // object, form and view references may have been replaced above.
                EnsureTargetReference(instance, mappingItem, mappingReference, targetReferenceAs, targetReferenceType, targetObjectReference, methodReference, targetFormReference, targetViewReference, controlReference, processReference);
            }
        }

        /// <summary>
        /// Handles one nested source mapping. A missing SourceID is an error. It creates a "Source"
        /// item under the given parent, and in GetReferences mode recurses into further nested XML
        /// or ensures a source reference in the PropertyExpressionSource role.
        /// </summary>
        private void Visit(bool useSfiid, SourceMapping instance, Item parentItem, Reference parentReference, Reference objectReference, Reference methodReference, Reference formReference, Reference viewReference, Reference controlReference, Reference processReference)
        {
            if (instance == null) throw new ArgumentNullException("instance");
            if (parentItem == null) throw new ArgumentNullException("parentItem");

            Reset(instance);

            // Unlike the Mapping overload, there is no NotApplicable exemption here; an empty
            // SourceID is always an error.
            if (String.IsNullOrEmpty(instance.SourceID))
            {
                var message = BuildValidationErrorMessage("SourceID", VALIDATION_REQUIRED_TOKEN);
                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(message);
            }

            Item sourceMappingItem;
            Reference sourceMappingReference;
            // An empty guid makes EnsureCurrentItemAndReference look the reference up by the
            // parent reference and the name "Source" instead of by guid.
            EnsureCurrentItemAndReference(instance, ReferenceType.SourceValue, Guid.Empty, "Source", null, parentItem, parentReference, out sourceMappingItem, out sourceMappingReference);

            // On error, the parent is annotated and no source reference is created.
            if (instance.Validation.Status == ValidationStatus.Error)
            {
                // Annotate the parent reference.
                AnnotateParent(sourceMappingReference, ReferenceStatus.Error, sourceMappingItem);
                return;
            }
            if (Mode == VisitorMode.GetReferences)
            {
                // Process source mappings generically.
                if (String.IsNullOrEmpty(instance.SourceID))
                {
                    if (!String.IsNullOrEmpty(instance.SourceValue))
                    {
                        var sourceSourceMappings = new SourceMappingCollection();

                        sourceSourceMappings.FromXml(instance.SourceValue);

                        foreach (SourceMapping map in sourceSourceMappings)
                        {
                            Visit(useSfiid, map, parentItem, parentReference, objectReference, methodReference, formReference, viewReference, controlReference, processReference);
                        }
                    }
                }
                else
                {
                    // The source type alone decides the reference type; no ID is passed.
                    var sourceReferenceType = GetReferenceType(instance.SourceType, null);
                    var sourceReferenceAs = SFReferenceAs.PropertyExpressionSource;

                    // useSfiid is passed through unchanged from the caller, so nested mappings
                    // keep the choice made at the top level.
                    EnsureSourceReference(useSfiid, instance, sourceMappingItem, sourceMappingReference, sourceReferenceAs, sourceReferenceType, objectReference, methodReference, formReference, viewReference, controlReference, processReference);
                }
            }
        }

        /// <summary>
        /// Handles one form, view or event property. It creates an item and reference named after
        /// the property. It then treats two property names specially: a view ID on an event
        /// property becomes an external View reference, and a serial-number property's value is
        /// parsed as nested source-mapping XML and visited.
        /// </summary>
        private void Visit(bool useSfiid, SourceCode.Forms.Authoring.Property instance, ReferenceType targetType, Item parentItem, Reference parentReference)
        {
            if (instance == null) throw new ArgumentNullException("instance");
            if (parentItem == null) throw new ArgumentNullException("parentItem");
            // parentReference is only needed when a reference tree is being built.
            if (Mode == VisitorMode.GetReferences && parentReference == null) throw new ArgumentNullException("parentReference");

            Reset(instance);

            Item newParentItem;
            Reference newParentReference;
            // The item gets Analyzer.NotApplicableGuid rather than an id of its own, along with
            // the property's name and display value.
            EnsureCurrentItemAndReference(instance, targetType, Analyzer.NotApplicableGuid, instance.Name, instance.DisplayValue, parentItem, parentReference, out newParentItem, out newParentReference);

            // Property-specific processing.

            // Some parameter mapping properties can contain nested mappings,
            // but if it is not a form or control property, create a new SourceMapping.
            if (!(string.Equals(instance.Name, FORM_ID_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase) || string.Equals(instance.Name, CONTROL_ID_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase) || string.Equals(instance.Name, GROUP_ID_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase) || string.Equals(instance.Name, METHOD_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase) || string.Equals(instance.Name, FILTER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase) || string.Equals(instance.Name, ORDER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase)))
            {
                // This branch is reached only when the name matches none of the six names listed
                // in the enclosing condition; all names are compared ignoring case.
                if (string.Equals(instance.Name, VIEW_ID_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    Guid viewGuid;
                    // The external reference is made only in GetReferences mode, only for event
                    // properties, and only when the value parses as a guid.
                    if (Mode == VisitorMode.GetReferences && targetType == ReferenceType.EventProperty && GuidHelper.TryParse(instance.Value, out viewGuid))
                    {
                        Reference viewPropertyReference;
                        // The reference is created in the EventView role with a default
                        // GlobalRule; the out reference is not used afterwards.
                        EnsurePropertyExternalReference(out viewPropertyReference, instance, null, ReferenceType.View, SFReferenceAs.EventView, newParentItem, default(GlobalRule));
                    }
                }
                else if (string.Equals(instance.Name, SERIAL_NUMBER_PROPERTY_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    // An empty value means there are no nested mappings, so nothing more is done.
                    if (!String.IsNullOrEmpty(instance.Value))
                    {
                        var sourceSourceMappings = new SourceMappingCollection();

                        sourceSourceMappings.FromXml(instance.Value);

                        if (sourceSourceMappings.Count > 0)
                        {
                            // The parsed mappings become the property item's content, in the same
                            // way as for a mapping's SourceValue.
                            newParentItem.Content = new ItemContent(ReferenceType.SourceValue, sourceSourceMappings);
                            Reference currentForm = null;
                            Reference currentView = null;
                            // The root of the property's reference decides the context: a Form
                            // root is passed as formReference and a View root as viewReference.
                            // newParentReference is null outside GetReferences, and the Mode test
                            // guards against that.
                            if (Mode == VisitorMode.GetReferences && newParentReference.Root != null)
                            {
                                if (newParentReference.Root.ReferenceType == ReferenceType.Form) currentForm = newParentReference.Root;
                                if (newParentReference.Root.ReferenceType == ReferenceType.View) currentView = newParentReference.Root;
                            }
                            foreach (SourceMapping map in sourceSourceMappings)
                            {
                                // Nested mappings here have no object, method, control or process
                                // context; only the root form or view is supplied.
                                Visit(useSfiid, map, newParentItem, newParentReference, objectReference: null, methodReference: null, formReference: currentForm, viewReference: currentView, controlReference: null, processReference: null);
                            }
                            // The value is rewritten from the collection after the visits, so any
                            // changes the visits made to the mappings are stored back on the
                            // property.
                            instance.Value = sourceSourceMappings.ToXml();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only checks the argument for null; the method does nothing else.
        /// </summary>
        private void EnsureControlForInstance(BaseControlObject instance)
        {
            if (instance == null) throw new ArgumentNullException("instance");
        }

        /// <summary>
        /// Only checks the argument for null; the method does nothing else.
        /// </summary>
        private void EnsureControlIsUsed(Control instance)
        {
            if (instance == null) throw new ArgumentNullException("instance");
        }

        /// <summary>
        /// Forwards with no property collection and no subtype.
        /// </summary>
        private void EnsureCurrentItemAndReference(object instance, ReferenceTypeBase type, Guid guid, string name, string displayName, Item parentItem, Reference parentReference, out Item item, out Reference reference)
        {
            this.EnsureCurrentItemAndReference(instance, type, null, guid, name, displayName, parentItem, parentReference, out item, out reference);
        }

        /// <summary>
        /// Forwards with a null subtype.
        /// </summary>
        private void EnsureCurrentItemAndReference(object instance, PropertyCollection instanceProperties, ReferenceTypeBase type, Guid guid, string name, string displayName, Item parentItem, Reference parentReference, out Item item, out Reference reference)
        {
            EnsureCurrentItemAndReference(instance, instanceProperties, type, null, guid, name, displayName, parentItem, parentReference, out item, out reference);
        }

        /// <summary>
        /// Forwards with no property collection.
        /// </summary>
        private void EnsureCurrentItemAndReference(object instance, ReferenceTypeBase type, object subType, Guid guid, string name, string displayName, Item parentItem, Reference parentReference, out Item item, out Reference reference)
        {
            EnsureCurrentItemAndReference(instance, null, type, subType, guid, name, displayName, parentItem, parentReference, out item, out reference);
        }

        /// <summary>
        /// Ensure that the current item and references exist and possibly have instance's state.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="type"></param>
        /// <param name="guid"></param>
        /// <param name="name"></param>
        /// <param name="displayName"></param>
        /// <param name="parentItem"></param>
        /// <param name="parentReference"></param>
        /// <param name="item"></param>
        /// <param name="reference"></param>
        internal void EnsureCurrentItemAndReference(object instance, PropertyCollection instanceProperties, ReferenceTypeBase type, object subType, Guid guid, string name, string displayName, Item parentItem, Reference parentReference, out Item item, out Reference reference)
        {
            // The item is always created and linked into the item tree; a reference is only
            // created or updated in GetReferences mode. The instance's properties, if any, are
            // copied onto both the item and the reference, and at the end item.Reference points at
            // the reference, or at null.
            item = new Item
            {
                ReferenceType = type,
                Guid = guid,
                Name = name,
                DisplayName = displayName,
                Target = instance,
                SubType = subType
            };

            // Item tree.
            if (parentItem == null)
            {
                // Without a parent, the item becomes a top-level entry in Items.
                Items.Add(item);
            }
            else
            {
                parentItem.Children.Add(item);
            }

            // Reference tree.
            if (Mode == VisitorMode.GetReferences)
            {
                if (!guid.Equals(Guid.Empty))
                {
                    // With a guid, the lookup is by type and guid, using an empty context path.
                    reference = Analyzer.ReferenceContext.Get(type, guid, new Guid[0]);
                }
                else
                {
                    // EnsureCurrentItemAndReference may be used to update an existing item & reference.
                    reference = Analyzer.ReferenceContext.Get(parentReference, type, name, new Guid[0]);
                }

                if (reference == null)
                {
                    // A newly created reference is constructed from the item and starts as
                    // Resolved.
                    reference = new Reference(item) {ReferenceStatus = ReferenceStatus.Resolved};
                }
                else
                {
                    // A reference found in the context is marked Resolved and takes the item's
                    // identity, replacing its earlier guid, name, display name and subtype. This
                    // differs from EnsureReference, which only fills in blank fields.
                    reference.ReferenceStatus = ReferenceStatus.Resolved;
                    reference.Guid = item.Guid;
                    reference.Name = item.Name;
                    reference.DisplayName = item.DisplayName;
                    reference.SubType = item.SubType;
                }

                if (parentReference == null)
                {
                    // A reference with no parent becomes a top-level entry in _references.
                    _references.Add(reference);
                }
                else if (reference.Parent != parentReference)
                {
                    // The reference is added only when its Parent is not already parentReference,
                    // so visiting the same element again does not add it a second time.
                    parentReference.Children.Add(reference);
                }

                // The reference is registered under its parent with an empty path, which is the
                // same key the lookups above use, so later calls for the same element find it.
                Analyzer.ReferenceContext.Set(parentReference, reference, new Guid[0]);
            }
            else
            {
                // Outside GetReferences mode there is no reference, so item.Reference ends up
                // null.
                reference = null;
            }

            if (instanceProperties != null)
            {
                // Each property is copied by name, display value and value, first to the item and
                // then to the reference when there is one.
                foreach (Property property in instanceProperties)
                {
                    item.Properties.Add(property.Name, property.DisplayValue, property.Value);
                    if (reference != null)
                    {
                        reference.Properties.Add(property.Name, property.DisplayValue, property.Value);
                    }
                }
            }

            // Cross-link the item and reference.
            item.Reference = reference;
        }

        /// <summary>
        /// The EnsureReference overloads that follow only supply defaults and forward. Those taking
        /// subFormGuid and viewInstanceGuid end in the subform/view-instance implementation. The
        /// others pass either the given GlobalRule or default(GlobalRule) to the global-rule
        /// implementation, with a null parent reference where none is given.
        /// </summary>
        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Item item, ReferenceTypeBase type, Guid guid, string name, string displayName)
        {
            Reference reference;
            return this.EnsureReference(out reference, referenceAs, null, item, default(GlobalRule), type, guid, name, displayName);
        }

        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Item item, ReferenceTypeBase type, Guid guid, string name, string displayName)
        {
            return EnsureReference(out reference, referenceAs, null, item, default(GlobalRule), type, guid, name, displayName);
        }

        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Reference parentReference, Item item, ReferenceTypeBase type, Guid guid, string name, string displayName)
        {
            Reference reference;
            return EnsureReference(out reference, referenceAs, parentReference, item, default(GlobalRule), type, guid, name, displayName);
        }

        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Reference parentReference, Item item, ReferenceTypeBase type, Guid guid, string name, string displayName)
        {
            return EnsureReference(out reference, referenceAs, parentReference, item, default(GlobalRule), type, guid, name, displayName);
        }

        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name)
        {
            Reference reference;
            return EnsureReference(out reference, referenceAs, item, subFormGuid, viewInstanceGuid, type, guid, name);
        }

        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name)
        {
            return EnsureReference(out reference, referenceAs, null, item, subFormGuid, viewInstanceGuid, type, guid, name);
        }

        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name, string displayName)
        {
            return EnsureReference(out reference, referenceAs, null, item, subFormGuid, viewInstanceGuid, type, guid, name, displayName);
        }

        /// <summary>
        /// Ensures an item & reference is set for the specified type, guid/name and global rule.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="globalRule"></param>
        /// <param name="type"></param>
        /// <param name="guid"></param>
        /// <param name="name"></param>
        /// <param name="displayName"></param>
        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Item item, GlobalRule globalRule, ReferenceTypeBase type, Guid guid, string name, string displayName)
        {
            return EnsureReference(out reference, referenceAs, null, item, globalRule, type, guid, name, displayName);
        }

        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Reference parentReference, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name, string displayName = null)
        {
            Reference reference;
            return EnsureReference(out reference, referenceAs, parentReference, item, subFormGuid, viewInstanceGuid, type, guid, name, displayName);
        }

        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Reference parentReference, Item item, GlobalRule globalRule, ReferenceTypeBase type, Guid guid, string name, string displayName = null)
        {
            Reference reference;
            return EnsureReference(out reference, referenceAs, parentReference, item, globalRule, type, guid, name, displayName);
        }

        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Reference parentReference, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name, string displayName = null)
        {
            return EnsureReference(out reference, referenceAs, parentReference, item, subFormGuid, viewInstanceGuid, type, guid, name, displayName, null);
        }

        private ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Reference parentReference, Item item, GlobalRule globalRule, ReferenceTypeBase type, Guid guid, string name, string displayName = null)
        {
            return EnsureReference(out reference, referenceAs, parentReference, item, globalRule, type, guid, name, displayName, null);
        }

        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Reference parentReference, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name, string displayName, object subType)
        {
            Reference reference;
            return EnsureReference(out reference, referenceAs, parentReference, item, subFormGuid, viewInstanceGuid, type, guid, name, displayName, subType);
        }

        private ReferenceItem EnsureReference(ReferenceAsBase referenceAs, Reference parentReference, Item item, GlobalRule globalRule, ReferenceTypeBase type, Guid guid, string name, string displayName, object subType)
        {
            Reference reference;
            return EnsureReference(out reference, referenceAs, parentReference, item, globalRule, type, guid, name, displayName, subType);
        }

        /// <summary>
        /// The subform/view-instance implementation. It first ensures that the subform and
        /// view-instance chain exists, then finds or creates the reference by guid or by name
        /// within that context, and always adds a new ReferenceItem for the item. It throws when
        /// Mode is None.
        /// </summary>
        internal ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Reference parentReference, Item item, Guid subFormGuid, Guid viewInstanceGuid, ReferenceTypeBase type, Guid guid, string name, string displayName, object subType)
        {
            if (Mode == VisitorMode.None) throw new NotSupportedException(Mode.ToString());

            // Ensure referenced subform & view instance are part of reference tree.
            Reference parentReferenceSub = EnsureViewInstanceOrSubformReference(referenceAs, item, subFormGuid, viewInstanceGuid);
            // The subform/view-instance chain is built before this check, so it gets its reference
            // items even when the reference itself is global. For global types, all context is
            // dropped so the reference lives at the root.
            if (IsGlobalReferenceType(type))
            {
                parentReference = null;
                viewInstanceGuid = Guid.Empty;
                subFormGuid = Guid.Empty;
                parentReferenceSub = null;
            }

            // Find an existing reference.
            if (!guid.Equals(Guid.Empty))
            {
                // A non-empty guid is looked up by type and guid within the subform and
                // view-instance context.
                reference = GetGlobalRulesParentReference(type, guid, subFormGuid, viewInstanceGuid);
            }
            else
            {
                // Name lookups search the subform or view instance's ContextDefinition first, then
                // the subform or view instance itself, then the caller's parent.
                var lookupReference = (parentReferenceSub != null ? parentReferenceSub.ContextDefinition : null) ?? parentReferenceSub ?? parentReference;
                reference = GetGlobalRulesParentReference(lookupReference, type, name, subFormGuid, viewInstanceGuid);
            }

            if (reference == null)
            {
                // Create a new reference and store it.
                reference = new Reference() { ReferenceType = type, Guid = guid, Name = name, DisplayName = displayName, SubType = subType };

                if (parentReference != null)
                {
                    parentReference.Children.Add(reference);
                }
                else if (parentReferenceSub != null)
                {
                    parentReferenceSub.Children.Add(reference);
                    // parentReference is set to the subform or view instance so that the context
                    // registration below records that reference as the parent.
                    parentReference = parentReferenceSub;
                }
                else
                {
                    _references.Add(reference);
                }

                // Example: with subFormGuid S and viewInstanceGuid V, the reference is registered
                // under path [S, V], and again under [V] alone because S is not empty.
                Analyzer.ReferenceContext.Set(parentReference, reference, new[] { subFormGuid, viewInstanceGuid });
                if (subFormGuid != Guid.Empty)
                {
                    Analyzer.ReferenceContext.Set(parentReference, reference, new[] { viewInstanceGuid });
                }
            }
            else
            {
                // Tidy up the existing reference.
                if (reference.ReferenceStatus == default(ReferenceStatus))
                {
                    // Only references still in the default status are touched, and only their
                    // blank fields are filled; values that are already set are never overwritten.
                    // NotApplicableSubtype is never copied in.
                    if (reference.Guid == Guid.Empty && guid != Guid.Empty) reference.Guid = guid;

                    if (reference.Name == null && name != null) reference.Name = name;

                    if (reference.DisplayName == null && displayName != null) reference.DisplayName = displayName;

                    if (reference.SubType == null && subType != null && subType != Analyzer.NotApplicableSubtype) reference.SubType = subType;
                }
            }

            // Create reference item off the reference off the item..
            var referenceItem = new ReferenceItem(referenceAs, item, null, null, null, null, null, null);
            // A new ReferenceItem is added on every call, so the same item reaching one reference
            // twice gives it two entries.
            reference.Items.Add(referenceItem);

            return referenceItem;
        }

        /// <summary>
        /// The global-rule implementation. Non-global types are placed under the rule's reference,
        /// and the rule's path is used as the context key. If nothing is found under that path and
        /// the rule's context is the root reference, the lookup is tried again with an empty path.
        /// It throws when Mode is None.
        /// </summary>
        internal ReferenceItem EnsureReference(out Reference reference, ReferenceAsBase referenceAs, Reference parentReference, Item item, GlobalRule globalRule, ReferenceTypeBase type, Guid guid, string name, string displayName, object subType)
        {
            if (Mode == VisitorMode.None) throw new NotSupportedException(Mode.ToString());

            reference = null;

            // Avoid use of subform/view instance & typical parent reference for global rules.
            Reference parentReferenceSub;
            Reference lookupParentReference;
            GlobalRule globalRuleTemp;
            if (IsGlobalReferenceType(type))
            {
                // Global types ignore the caller's parent and the rule, so they are always looked
                // up and stored at the root level.
                lookupParentReference = null;
                parentReference = null;
                globalRuleTemp = default(GlobalRule);
                parentReferenceSub = null;
            }
            else
            {
                lookupParentReference = parentReference;
                globalRuleTemp = globalRule;
                // For non-global types, the rule's reference item supplies the reference that acts
                // as the rule's parent, if there is one.
                var globalRuleReferenceItem = EnsureGlobalRuleReference(referenceAs, item, globalRuleTemp);
                parentReferenceSub = globalRuleReferenceItem != null ? globalRuleReferenceItem.Target : null;
            }
            // This path keys both the lookups below and the registration of any new reference.
            var globalRulePath = globalRuleTemp.ToPath();
            var contextDefinition = parentReferenceSub != null ? parentReferenceSub.ContextDefinition : null;

            if (!guid.Equals(Guid.Empty))
            {
                reference = Analyzer.ReferenceContext.Get(type, guid, globalRulePath);
                // The fallback lets a reference registered with an empty path, for example by
                // EnsureCurrentItemAndReference, be found when the rule's context is the root.
                if (reference == null && contextDefinition == _rootReference)
                {
                    reference = Analyzer.ReferenceContext.Get(type, guid, new Guid[0]);
                }
            }
            else if (!String.IsNullOrEmpty(name))
            {
                // As in the other implementation, the lookup searches the rule's context
                // definition first, then the rule's reference, then the caller's parent. With both
                // guid and name empty, no lookup happens and a new reference is always created.
                var lookupReference = contextDefinition ?? parentReferenceSub ?? lookupParentReference;
                reference = Analyzer.ReferenceContext.Get(lookupReference, type, name, globalRulePath);
                if (reference == null && contextDefinition == _rootReference)
                {
                    reference = Analyzer.ReferenceContext.Get(lookupReference, type, name, new Guid[0]);
                }
            }

            // An explicit parent takes priority; the rule's reference is used only when the caller
            // gave none.
            parentReference = parentReference ?? parentReferenceSub;

            if (reference == null)
            {
                // Create a new reference and store it.
                reference = new Reference { ReferenceType = type, Guid = guid, Name = name, DisplayName = displayName, SubType = subType };

                if (parentReference != null)
                {
                    parentReference.Children.Add(reference);
                }
                else
                {
                    _references.Add(reference);
                }

                // The new reference is registered under the same rule path that the lookup used,
                // so a repeat call finds it.
                Analyzer.ReferenceContext.Set(parentReference, reference, globalRulePath);
            }
            else
            {
                // Tidy up the existing reference.
                if (reference.ReferenceStatus == default(ReferenceStatus))
                {
                    // As above, only references still in the default status have their blank
                    // fields filled from the arguments.
                    if (reference.Guid == Guid.Empty && guid != Guid.Empty) reference.Guid = guid;

                    if (reference.Name == null && name != null) reference.Name = name;

                    if (reference.DisplayName == null && displayName != null) reference.DisplayName = displayName;

                    if (reference.SubType == null && subType != null && subType != Analyzer.NotApplicableSubtype) reference.SubType = subType;
                }
            }

            // Create reference item off the reference off the item.
            var referenceItem = new ReferenceItem(referenceAs, item, null, null, null, null, null, null);
            // As in the other implementation, every call adds its own ReferenceItem to the
            // reference.
            reference.Items.Add(referenceItem);

            return referenceItem;
        }

        /// <summary>
        /// Convenience overload that discards the two reference items.
        /// </summary>
        private Reference EnsureViewInstanceOrSubformReference(ReferenceAsBase referenceAs, Item item, Guid subFormGuid, Guid instanceGuid)
        {
            ReferenceItem subFormRefItem, viewInstanceRefItem;
            return this.EnsureViewInstanceOrSubformReference(referenceAs, item, subFormGuid, instanceGuid, out subFormRefItem, out viewInstanceRefItem);
        }

        /// <summary>
        /// Returns the subform or view-instance reference that a reference for item should hang
        /// under, creating the chain below _rootReference when the context does not already hold
        /// it. It also records ReferenceItems on that reference and on its parent, returned through
        /// the out parameters. It returns null when both guids are empty.
        /// </summary>
        private Reference EnsureViewInstanceOrSubformReference(ReferenceAsBase referenceAs, Item item, Guid subFormGuid, Guid instanceGuid, out ReferenceItem subFormRefItem, out ReferenceItem viewInstanceRefItem)
        {
            if (Mode == VisitorMode.None) throw new NotSupportedException(Mode.ToString());

            subFormRefItem = null;
            viewInstanceRefItem = null;
            // With neither guid there is no subform or view-instance context, and no reference
            // items are created.
            if (subFormGuid == Guid.Empty && instanceGuid == Guid.Empty) return null;

            EnsureSubItems(item);

            // An existing chain found in the reference context is reused as it is, and all the
            // creation logic below is skipped.
            var parentReference = GetViewInstanceOrSubFormReferenceFromReferenceContext(subFormGuid, instanceGuid);
            if (parentReference == null)
            {
                // Determine an appropriate parent.
                var containingReference = _rootReference;

                // Both guids: the view instance belongs to a subform, which leads to the scenarios
                // described below.
                if (subFormGuid != Guid.Empty && instanceGuid != Guid.Empty)
                {
                    // Cannot create new ViewInstance in the following scenarios:
                    // 1) The ViewInstance belongs to another Form.
                    // 2) The ViewInstance belongs to a subform (and is therefore in the child reference branch for the subform).
                    // In both these cases the stored ViewInstance does not actually exist, but we need
                    // a placeholder so that we can offer options like 'autogenerate' parameter mappings for a SubForm execute.

                    // Scenario #1, check the Items content for view instances.
                    Form current = null;
                    if (item != null)
                    {
                        // The current form is the target of the item's root, if that target is a
                        // Form.
                        if (item.Root != null && item.Root.Target != null)
                        {
                            current = item.Root.Target as Form;
                        }
                    }
                    // If the current form holds this view instance, a view-instance reference is
                    // ensured under the root and a subform reference under it; that subform
                    // reference becomes the parent.
                    if (current != null && GetViewInstance(current, instanceGuid) != null)
                    {
                        var parentFormReference = EnsureViewInstanceReference(containingReference, subFormGuid, instanceGuid);
                        parentReference = EnsureSubformReference(parentFormReference, subFormGuid, instanceGuid, null, null, null);
                    }
                    else
                    {

                        // Check if there's an existing sub form and view instance in reference to determine if we're in scenario #2.
                        var existingSubFormReference = Analyzer.ReferenceContext.Get(ReferenceType.SubForm, subFormGuid, instanceGuid);
                        // The two lookups use opposite keys: the subform is keyed by the instance
                        // guid, and the view instance by the subform guid.
                        var existingViewInstanceReference = Analyzer.ReferenceContext.Get(ReferenceType.ViewInstance, instanceGuid, subFormGuid);
                        // A known subform with no known view instance points to scenario #2.
                        if (existingSubFormReference != null && existingViewInstanceReference == null)
                        {
                            // Scenario #2 but check the Item structure for the subform's view instances.
                            current = GetSubItem(existingSubFormReference) as Form;
                            // If the subform's own form holds the view instance, the chain is
                            // built under that form's reference instead of under the root.
                            if (current != null && GetViewInstance(current, instanceGuid) != null)
                            {
                                // Scenario #1 for case of current existing sub form reference.

                                var existsInContainingReference = Analyzer.ReferenceContext.Get(ReferenceType.Form, current.Guid);
                                // The containing form's reference is looked up by the subform's
                                // Form guid alone, with no context path.
                                var parentFormReference = EnsureViewInstanceReference(existsInContainingReference, subFormGuid, instanceGuid);
                                parentReference = EnsureSubformReference(parentFormReference, subFormGuid, instanceGuid, null, null, null);
                            }
                            else
                            {
                                // Otherwise the view instance is placed directly under the
                                // existing subform reference.
                                parentReference = EnsureViewInstanceReference(existingSubFormReference, subFormGuid, instanceGuid);
                            }
                        }

                        // When nothing was found, a subform reference is created under the root
                        // with an empty instance guid.
                        if (parentReference == null)
                        {
                            // No suitable sub form is available so create the Sub Form and necessary References to View Instance & containing View/Form.

                            // Scenario #3 - Create the correct views subform reference.
                            var subFormReference = EnsureSubformReference(containingReference, subFormGuid, Guid.Empty, null, null, null);
                            // containingReference is _rootReference here, so this branch applies
                            // only when the root is a View and the new subform's SubType is also
                            // View. In that case the subform itself is the parent.
                            if (containingReference != null && containingReference.ReferenceType == ReferenceType.View && (subFormReference.SubType as ReferenceType == ReferenceType.View))
                            {
                                // Special case: Check the existingViewInstanceReference because its parent might be a form and not already point to the correct view.
                                // Assume the containing reference is the point of execution.
                                parentReference = subFormReference;
                            }
                            else
                            {
                                // Continue with default processing.
                                parentReference = EnsureViewInstanceReference(subFormReference, subFormGuid, instanceGuid);
                            }
                        }
                    }
                }
                else if (subFormGuid != Guid.Empty)
                {
                    // Subform only: the subform reference goes under the root.
                    parentReference = EnsureSubformReference(containingReference, subFormGuid, Guid.Empty, null, null, null);
                }
                else if (instanceGuid != Guid.Empty)
                {
                    // View instance only: it goes under the root when the root is a Form;
                    // otherwise a null container is passed.
                    parentReference = EnsureViewInstanceReference(containingReference.ReferenceType == ReferenceType.Form ? containingReference : null,
                        subFormGuid, instanceGuid);
                }
            }


            // The role of each new ReferenceItem is the caller's role value followed by the string
            // form of the reference's type.
            if (parentReference != null)
            {
                if (parentReference.ReferenceType == ReferenceType.ViewInstance)
                {
                    // A ViewInstance parent fills viewInstanceRefItem; any other type fills
                    // subFormRefItem.
                    viewInstanceRefItem = new ReferenceItem(new SFReferenceAs(referenceAs.__Value + (string)parentReference.ReferenceType), item);
                    parentReference.Items.Add(viewInstanceRefItem);
                }
                else
                {
                    subFormRefItem = new ReferenceItem(new SFReferenceAs(referenceAs.__Value + (string)parentReference.ReferenceType), item);
                    parentReference.Items.Add(subFormRefItem);
                }

                // When the parent is itself under a ViewInstance or SubForm, that reference also
                // gets an item. This overwrites the matching out parameter, so both out parameters
                // can end up set, for example a SubForm under a ViewInstance.
                if (parentReference.Parent != null)
                {
                    // Create the accompanying reference item on the parent.
                    ReferenceItem parentRefItem = null;
                    if (parentReference.Parent.ReferenceType == ReferenceType.ViewInstance)
                    {
                        viewInstanceRefItem = new ReferenceItem(new SFReferenceAs(referenceAs.__Value + (string)parentReference.Parent.ReferenceType), item);
                        parentRefItem = viewInstanceRefItem;
                    }
                    else if (parentReference.Parent.ReferenceType == ReferenceType.SubForm)
                    {
                        subFormRefItem = new ReferenceItem(new SFReferenceAs(referenceAs.__Value + (string)parentReference.Parent.ReferenceType), item);
                        parentRefItem = subFormRefItem;
                    }

                    if (parentRefItem != null)
                    {
                        parentReference.Parent.Items.Add(parentRefItem);
                    }
                }
            }

            // Returns null only when both guids were empty or when the scenarios above produced no
            // reference.
            return parentReference;
        }
    }
}
