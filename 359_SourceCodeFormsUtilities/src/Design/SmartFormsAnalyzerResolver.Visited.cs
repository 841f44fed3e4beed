/*
 * Builds the analyzer's reference graph for rule mapping sources and targets, for form properties
 * that point at outside items, and for single references. While the visitor is collecting
 * references, it finds or creates a reference item for each linked instance, subform, control and
 * mapped item. It then attaches getter and setter accessors plus Rebind and Unbind callbacks that
 * write straight back into the visited authoring object. Through these callbacks a later rename,
 * rebind or unbind on a reference item edits the form definition itself. EnsureReference either
 * creates a new reference under its parent or at the top level, or fills in missing fields of one
 * marked NotFound.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using System;
using System.Collections.Generic;
using System.Linq;
using Eventing = SourceCode.Forms.Authoring.Eventing;
using Filters = SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Utilities.Design
{
    using Property = SourceCode.Forms.Authoring.Property;
    using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;

    public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
    {
        /// <summary>
        /// Registers everything a mapping source points at and wires callbacks that edit the
        /// instance's Source* fields. It does nothing unless Mode is GetReferences. The useSfiid
        /// flag picks one of two ways to resolve the instance and subform context. Only the
        /// global-rule path can also yield a subform-instance item.
        /// </summary>
        private void EnsureSourceReference<TSourceType>(bool useSfiid, ISource<TSourceType> instance, Item item, Reference reference, SFReferenceAs sourceReferenceAs,
            ReferenceType sourceType, Reference objectReference, Reference methodReference, Reference formReference, Reference viewReference, Reference controlReference, Reference processReference)
        {
            if (Mode != VisitorMode.GetReferences)
                return;


            // The three context GUIDs come straight from the instance; any of them may be
            // Guid.Empty, and the GlobalRule built from them carries that as it is.
            Guid instanceGuid = instance.SourceInstanceGuid == Guid.Empty ? Guid.Empty : instance.SourceInstanceGuid;
            Guid subFormGuid = instance.SourceSubFormGuid == Guid.Empty ? Guid.Empty : instance.SourceSubFormGuid;
            Guid subFormInstanceGuid = instance.SourceSubFormInstanceGuid == Guid.Empty ? Guid.Empty : instance.SourceSubFormInstanceGuid;

            GlobalRule globalRule = new GlobalRule(instanceGuid, subFormGuid, subFormInstanceGuid);

            // These stay null when the chosen lookup below finds nothing. The wiring blocks that
            // follow are then skipped.
            ReferenceItem instanceReference = null;
            ReferenceItem subFormReference = null;
            ReferenceItem subFormInstanceReference = null;

            if (useSfiid)
            {
                // The global-rule lookup returns one holder with instance, subform and
                // subform-instance items, or null; a null holder leaves all three locals null.
                var references = EnsureGlobalRuleReference(sourceReferenceAs, item, globalRule);
                if (references != null)
                {
                    instanceReference = references.InstanceRefItem;
                    subFormReference = references.SubFormRefItem;
                    subFormInstanceReference = references.SubFormInstanceRefItem;
                }
            }
            else
            {
                // Here only the instance and subform items are produced, so
                // subFormInstanceReference stays null and its wiring block never runs on this
                // path.
                EnsureViewInstanceOrSubformReference(sourceReferenceAs, item, globalRule.SubFormGuid, globalRule.InstanceGuid, out subFormReference, out instanceReference);
            }

            // Callbacks are attached only when the instance actually carries this GUID. An empty
            // GUID leaves the item without accessors, so a later rebind cannot write into a field
            // the instance never set.
            if (instanceReference != null && instance.SourceInstanceGuid != Guid.Empty)
            {
                instanceReference.GuidReference = new Accessor<Guid>(
                    getter: () => instance.SourceInstanceGuid,
                    setter: (value) => instance.SourceInstanceGuid = value
                );
                // Rebind copies the new target's GUID in, and Unbind resets the field to
                // Guid.Empty instead of null, because the field is a Guid.
                instanceReference.Rebind = to => { instance.SourceInstanceGuid = to.Guid; };
                instanceReference.Unbind = () => { instance.SourceInstanceGuid = Guid.Empty; };
            }

            // Same wiring as for the instance GUID, applied to the subform GUID and only when it
            // is set.
            if (subFormReference != null && instance.SourceSubFormGuid != Guid.Empty)
            {
                subFormReference.GuidReference = new Accessor<Guid>(
                    getter: () => instance.SourceSubFormGuid,
                    setter: (value) => instance.SourceSubFormGuid = value
                );
                subFormReference.Rebind = to => { instance.SourceSubFormGuid = to.Guid; };
                subFormReference.Unbind = () => { instance.SourceSubFormGuid = Guid.Empty; };
            }

            // Only reachable on the global-rule path, since only that path can fill
            // subFormInstanceReference.
            if (subFormInstanceReference != null && instance.SourceSubFormInstanceGuid != Guid.Empty)
            {
                subFormInstanceReference.GuidReference = new Accessor<Guid>(
                    getter: () => instance.SourceSubFormInstanceGuid,
                    setter: (value) => instance.SourceSubFormInstanceGuid = value
                );
                subFormInstanceReference.Rebind = to => { instance.SourceSubFormInstanceGuid = to.Guid; };
                subFormInstanceReference.Unbind = () => { instance.SourceSubFormInstanceGuid = Guid.Empty; };
            }


            Guid path;
            // A control-property source keeps its owning control's GUID in SourcePath. When
            // SourcePath parses as a GUID, the control is registered first. This also overwrites
            // the controlReference parameter, so the mapping references below are built under that
            // control.
            if (sourceType == ReferenceType.ControlProperty && GuidHelper.TryParse(instance.SourcePath, out path))
            {
                // The two EnsureReference overloads mirror the earlier split: one takes the whole
                // GlobalRule, the other only its subform and instance GUIDs.
                ReferenceItem controlRefItem = useSfiid
                    ? EnsureReference(out controlReference, sourceReferenceAs, item, globalRule, ReferenceType.Control, path, instance.SourcePathName, instance.SourcePathDisplayName)
                    : EnsureReference(out controlReference, sourceReferenceAs, item, globalRule.SubFormGuid, globalRule.InstanceGuid, ReferenceType.Control, path, instance.SourcePathName, instance.SourcePathDisplayName);
                // The getter yields Guid.Empty when SourcePath does not parse. The setter writes
                // only while SourcePath still holds a GUID, so a path holding something else is
                // never replaced by a GUID string.
                controlRefItem.GuidReference = new Accessor<Guid>(
                   getter: () => GuidHelper.TryParse(instance.SourcePath, out Guid guid) ? guid : Guid.Empty,
                   setter: (value) =>
                   {
                       if (GuidHelper.TryParse(instance.SourcePath, out Guid guid))
                       {
                           instance.SourcePath = value.ToString();
                       }
                   }
                );
                controlRefItem.NameReference = new Accessor<string>(
                    getter: () => instance.SourcePathName,
                    setter: (to) => instance.SourcePathName = to
                );
                controlRefItem.DisplayNameReference = new Accessor<string>(
                    getter: () => instance.SourcePathDisplayName,
                    setter: (value) => instance.SourcePathDisplayName = value
                );
            }


            // Hands the current ID, name and display values to the shared mapping routine along
            // with callbacks. In order these are the GUID, name and display-name accessors, a
            // rebind, an unbind, and a callback that wires a path reference item. Through these
            // the routine can edit the instance without knowing its concrete type.
            EnsureMappingReferences(useSfiid, sourceReferenceAs, reference, item, sourceType,
                   instance.SourcePath, instance.SourcePathName, instance.SourcePathDisplayName,
                   instance.SourceID, instance.SourceName, instance.SourceDisplayName,
                   globalRule, objectReference, methodReference, formReference, viewReference, controlReference, processReference,
                new Accessor<Guid>(
                   getter: () => GuidHelper.TryParse(instance.SourceID, out Guid guid) ? guid : Guid.Empty,
                   setter: (to) =>
                   {
                       if (GuidHelper.TryParse(instance.SourceID, out Guid guid))
                       {
                           instance.SourceID = to.ToString();
                       }
                   }),
                new Accessor<string>(
                   getter: () => instance.SourceName,
                   setter: (to) =>
                   {
                       // When SourceID is not a GUID it holds the name itself, so renaming also
                       // moves the ID. For example, ID "Total" with name "Total" renamed to "Sum"
                       // makes both "Sum"; a GUID ID stays as it was.
                       instance.SourceName = to;
                       if (!GuidHelper.TryParse(instance.SourceID, out Guid guid))
                       {
                           instance.SourceID = to;
                       }
                   }),
                new Accessor<string>(
                   getter: () => instance.SourceDisplayName,
                   setter: (to) => instance.SourceDisplayName = to),
                (to) =>
                {
                    // The ID keeps its current style: a GUID ID gets the new target's GUID string,
                    // and any other ID gets the target's Name.
                    instance.SourceID = GuidHelper.TryParse(instance.SourceID, out Guid id) ? to.Guid.ToString() : to.Name;
                    // Name and display name are copied only when the new target's Name is not this
                    // exact literal. The ID above is assigned before this check, so it changes in
                    // both cases.
                    if (!string.Equals(to.Name, "___(N\\A)___"))
                    {
                        instance.SourceName = to.Name;
                    }

                    if (!string.Equals(to.Name, "___(N\\A)___"))
                    {
                        instance.SourceDisplayName = to.DisplayName;
                    }

                    // When rebinding to a control property whose parent is known, the path fields
                    // move to that parent control so the source points at the new control as well.
                    if (to.ReferenceType == ReferenceType.ControlProperty && to.Parent != null)
                    {
                        instance.SourcePath = to.Parent.Guid.ToString();
                        instance.SourcePathName = to.Parent.Name;
                        instance.SourcePathDisplayName = to.Parent.DisplayName;
                    }
                },
               () =>
               {
                   // Unbinding clears every source field to null, including the path that names
                   // the control.
                   instance.SourceID = null;
                   instance.SourcePath = null;
                   instance.SourcePathName = null;
                   instance.SourcePathDisplayName = null;
                   instance.SourceName = null;
                   instance.SourceDisplayName = null;
                   // Clearing a filter expression also resets its expression type to Unknown, so no
                   // typed expression is left with empty operands.
                   Filters.Expression expression = instance as Filters.Expression;
                   if (expression != null)
                   {
                       expression.ExpressionType = Filters.ExpressionType.Unknown;
                   }
               }, (pathReference, refItem) =>
               {
                   // Wires the path item to SourcePath, which this getter parses with the Guid
                   // constructor on every read.
                   refItem.GuidReference = new Accessor<Guid>(
                       getter: () => new Guid(instance.SourcePath),
                       setter: value => instance.SourcePath = value.ToString()
                   );
                   refItem.NameReference = new Accessor<string>(
                       getter: () => instance.SourcePathName,
                       setter: value => instance.SourcePathName = value
                   );
                   refItem.DisplayNameReference = new Accessor<string>(
                       getter: () => instance.SourcePathDisplayName,
                       setter: value => instance.SourcePathDisplayName = value
                   );

                   // Rebinding the path rewrites all three path fields from the new item;
                   // unbinding nulls them together so they never disagree.
                   refItem.Rebind = to =>
                   {
                       instance.SourcePath = to.Guid.ToString();
                       instance.SourcePathName = to.Name;
                       instance.SourcePathDisplayName = to.DisplayName;
                   };
                   refItem.Unbind = () =>
                   {
                       instance.SourcePath = null;
                       instance.SourcePathName = null;
                       instance.SourcePathDisplayName = null;
                   };
               });
        }

        /// <summary>
        /// Target-side twin of EnsureTargetReference's source counterpart, working on Target*
        /// fields. It always resolves context through the global rule, so a subform instance can be
        /// linked. The path item it wires also tracks TargetPathType as the reference's subtype. It
        /// does nothing unless Mode is GetReferences.
        /// </summary>
        private void EnsureTargetReference<TTargetType>(ITarget<TTargetType> instance, Item item, Reference reference, SFReferenceAs targetReferenceAs,
            ReferenceType targetType, Reference objectReference, Reference methodReference, Reference formReference, Reference viewReference, Reference controlReference, Reference processReference)
        {
            if (Mode != VisitorMode.GetReferences)
                return;

            // As on the source side, any of the three GUIDs may be empty, and the GlobalRule keeps
            // them as they are.
            Guid instanceGuid = instance.TargetInstanceGuid == Guid.Empty ? Guid.Empty : instance.TargetInstanceGuid;
            Guid subFormGuid = instance.TargetSubFormGuid == Guid.Empty ? Guid.Empty : instance.TargetSubFormGuid;
            Guid subFormInstanceGuid = instance.TargetSubFormInstanceGuid == Guid.Empty ? Guid.Empty : instance.TargetSubFormInstanceGuid;

            GlobalRule globalRule = new GlobalRule(instanceGuid, subFormGuid, subFormInstanceGuid);

            ReferenceItem instanceReference = null;
            ReferenceItem subFormReference = null;
            ReferenceItem subFormInstanceReference = null;

            // Unlike the source side there is no useSfiid switch here. The global-rule lookup
            // always runs, and a null result leaves all three items unwired.
            var references = EnsureGlobalRuleReference(targetReferenceAs, item, globalRule);
            if (references != null)
            {
                instanceReference = references.InstanceRefItem;
                subFormReference = references.SubFormRefItem;
                subFormInstanceReference = references.SubFormInstanceRefItem;
            }

            // Callbacks are attached only for GUIDs the target actually sets; Unbind resets to
            // Guid.Empty.
            if (instanceReference != null && instance.TargetInstanceGuid != Guid.Empty)
            {
                instanceReference.GuidReference = new Accessor<Guid>(
                    getter: () => instance.TargetInstanceGuid,
                    setter: (value) => instance.TargetInstanceGuid = value
                );
                instanceReference.Rebind = to => { instance.TargetInstanceGuid = to.Guid; };
                instanceReference.Unbind = () => { instance.TargetInstanceGuid = Guid.Empty; };
            }

            // target may have empty subform but set instance
            if (subFormReference != null && instance.TargetSubFormGuid != Guid.Empty)
            {
                subFormReference.GuidReference = new Accessor<Guid>(
                    getter: () => instance.TargetSubFormGuid,
                    setter: (value) => instance.TargetSubFormGuid = value
                );
                subFormReference.Rebind = to => { instance.TargetSubFormGuid = to.Guid; };
                subFormReference.Unbind = () => { instance.TargetSubFormGuid = Guid.Empty; };
            }

            // Links the subform-instance GUID so that rebinding a subform instance rewrites this
            // target too.
            if (subFormInstanceReference != null && instance.TargetSubFormInstanceGuid != Guid.Empty)
            {
                subFormInstanceReference.GuidReference = new Accessor<Guid>(
                    getter: () => instance.TargetSubFormInstanceGuid,
                    setter: (value) => instance.TargetSubFormInstanceGuid = value
                );
                subFormInstanceReference.Rebind = to => { instance.TargetSubFormInstanceGuid = to.Guid; };
                subFormInstanceReference.Unbind = () => { instance.TargetSubFormInstanceGuid = Guid.Empty; };
            }

            // Passes true as the first argument, matching the global-rule resolution used above,
            // and then the same set of accessors and callbacks as on the source side.
            this.EnsureMappingReferences(true, targetReferenceAs, reference, item, targetType,
                   instance.TargetPath, instance.TargetPathName, instance.TargetPathDisplayName,
                   instance.TargetID, instance.TargetName, instance.TargetDisplayName,
                   globalRule, objectReference, methodReference, formReference, viewReference, controlReference, processReference,
                new Accessor<Guid>(
                   getter: () => GuidHelper.TryParse(instance.TargetID, out Guid guid) ? guid : Guid.Empty,
                   setter: (to) =>
                   {
                       if (GuidHelper.TryParse(instance.TargetID, out Guid guid))
                       {
                           instance.TargetID = to.ToString();
                       }
                   }),
                new Accessor<string>(
                   getter: () => instance.TargetName,
                   setter: (to) =>
                   {
                       // A name-style TargetID is kept equal to TargetName, so both change
                       // together on rename.
                       instance.TargetName = to;
                       if (!GuidHelper.TryParse(instance.TargetID, out Guid guid))
                       {
                           instance.TargetID = to;
                       }
                   }),
                new Accessor<string>(
                   getter: () => instance.TargetDisplayName,
                   setter: (to) => instance.TargetDisplayName = to),
                (to) =>
                {
                    // The ID keeps its style on rebind: a GUID stays a GUID (the new target's),
                    // and a name becomes the new Name.
                    instance.TargetID = GuidHelper.TryParse(instance.TargetID, out Guid id) ? to.Guid.ToString() : to.Name;
                    if (!string.Equals(to.Name, "___(N\\A)___"))
                    {
                        instance.TargetName = to.Name;
                    }

                    if (!string.Equals(to.Name, "___(N\\A)___"))
                    {
                        instance.TargetDisplayName = to.DisplayName;
                    }

                    // For a control-property target with a known parent, the path moves to the
                    // parent control.
                    if (to.ReferenceType == ReferenceType.ControlProperty && to.Parent != null)
                    {
                        instance.TargetPath = to.Parent.Guid.ToString();
                        instance.TargetPathName = to.Parent.Name;
                        instance.TargetPathDisplayName = to.Parent.DisplayName;
                    }
                },
               () =>
               {
                   // Unbinding nulls every target field. No ExpressionType reset is done here,
                   // unlike on the source side.
                   instance.TargetID = null;
                   instance.TargetPath = null;
                   instance.TargetPathName = null;
                   instance.TargetPathDisplayName = null;
                   instance.TargetName = null;
                   instance.TargetDisplayName = null;
               }, (pathReference, refItem) =>
               {
                   refItem.GuidReference = new Accessor<Guid>(
                       getter: () => new Guid(instance.TargetPath),
                       setter: value => instance.TargetPath = value.ToString()
                   );
                   refItem.NameReference = new Accessor<string>(
                       getter: () => instance.TargetPathName,
                       setter: value => instance.TargetPathName = value
                   );
                   refItem.DisplayNameReference = new Accessor<string>(
                       getter: () => instance.TargetPathDisplayName,
                       setter: value => instance.TargetPathDisplayName = value
                   );
                   // The path item's subtype is bound to TargetPathType as a string. Assigning
                   // null stores null, and any other value is stored through ToString.
                   refItem.SubTypeReference = new Accessor<object>(
                       getter: () => instance.TargetPathType,
                       setter: value => instance.TargetPathType = value?.ToString()
                   );

                   // Rebind writes all four path fields from the new item, including its SubType
                   // as a string, so the path and its type stay consistent.
                   refItem.Rebind = to =>
                   {
                       instance.TargetPath = to.Guid.ToString();
                       instance.TargetPathName = to.Name;
                       instance.TargetPathDisplayName = to.DisplayName;
                       instance.TargetPathType = to.SubType?.ToString();
                   };
                   refItem.Unbind = () =>
                   {
                       instance.TargetPath = null;
                       instance.TargetPathName = null;
                       instance.TargetPathDisplayName = null;
                       instance.TargetPathType = null;
                   };
               });
        }

        /// <summary>
        /// Registers the item named by a form property's value. The value may be a GUID or a plain
        /// key. Returns the reference item, or null with a null reference when the value is an
        /// explicit empty GUID. With no property item it registers only the bare reference and
        /// returns null.
        /// </summary>
        internal ReferenceItem EnsurePropertyExternalReference(out Reference reference, Authoring.Property property, Reference parentReference,
            ReferenceTypeBase referenceType, ReferenceAsBase referenceAs, Item propertyItem, GlobalRule globalRule = default)
        {
            // When Value does not parse, guid is left at Guid.Empty and hasGuid is false. That
            // means "look up by name" rather than "no reference".
            bool hasGuid = GuidHelper.TryParse(property.Value, out Guid guid);
            if (hasGuid && guid == Guid.Empty)
            {
                reference = null;
                return null;
            }

            // The lookup key is the property's NameValue for a GUID value, and the raw Value
            // otherwise. For example, Value "Orders" gives key "Orders" with an empty GUID.
            string key = hasGuid ? property.NameValue : property.Value;

            if (propertyItem == null)
            {
                // Without a property item there is nothing to attach callbacks to, so only the
                // Reference is created or found, and the method falls through to return null.
                reference = EnsureReference(parentReference, referenceType, guid, key, property.DisplayValue, null);
            }
            else
            {
                var refItem = EnsureReference(out reference, referenceAs, parentReference, propertyItem, globalRule, referenceType, guid, key, property.DisplayValue);
                // Callbacks need the owning property container to write back into. If the parent
                // is not one, the item is returned with no accessors.
                if (!(((BaseObject)property).Parent is IPropertyContainer container))
                    return refItem;

                if (hasGuid)
                {
                    // A GUID accessor is added only for GUID-valued properties. Its getter yields
                    // Guid.Empty when the property holds no GUID.
                    refItem.GuidReference = new Accessor<Guid>(
                        getter: () => container.Properties.GetGuid(property.Name, Guid.Empty),
                        setter: value => container.Properties.Set(property.Name, value)
                    );
                }

                refItem.NameReference = new Accessor<string>(
                    getter: () => container.Properties.GetNameValue(property.Name),
                    setter: value =>
                    {
                        // For a plain-key property the value itself is the name, so renaming also
                        // overwrites the value and keeps the two equal.
                        container.Properties.SetNameValue(property.Name, value);
                        if (!hasGuid)
                            container.Properties[property.Name] = value;
                    }
                );
                refItem.DisplayNameReference = new Accessor<string>(
                    getter: () => container.Properties.GetDisplayValue(property.Name),
                    setter: value => container.Properties.SetDisplayValue(property.Name, value)
                );
                // Rebind stores the new GUID string as the value for GUID properties, or the new
                // Name otherwise, along with the name and display values.
                refItem.Rebind = to => container.Properties.Set(property.Name, hasGuid ? to.Guid.ToString() : to.Name, to.Name, to.DisplayName);
                // Unbinding removes the property from its container entirely instead of blanking
                // it.
                refItem.Unbind = () => container.Properties.Remove(property.Name);
                return refItem;
            }

            return null;
        }

        /// <summary>
        /// Finds or creates one Reference while collecting references. Calling it in
        /// ResolveReferences mode throws NotSupportedException with the mode's name.
        /// </summary>
        internal Reference EnsureReference(Reference parentReference, ReferenceTypeBase type, Guid guid, string name, string displayName, object subType)
        {
            if (Mode != VisitorMode.ResolveReferences)
            {
                // Global reference types are never nested, so their parent is forced to null and
                // they go into the top-level list.
                var parent = IsGlobalReferenceType(type) ? null : parentReference;
                // A non-empty GUID is looked up by type and GUID alone. An empty GUID falls back
                // to parent, type and name, so named-only items under different parents stay
                // apart.
                Reference reference = guid.Equals(Guid.Empty)
                    ? Analyzer.ReferenceContext.Get(parent, type, name)
                    : Analyzer.ReferenceContext.Get(type, guid);

                if (reference == null)
                {
                    reference = new Reference()
                    {
                        ReferenceType = type,
                        Guid = guid,
                        Name = name,
                        DisplayName = displayName,
                        SubType = subType
                    };
                    // A new reference goes under its parent's Children when it has a parent, and
                    // into the top-level _references otherwise. It is then registered in the
                    // context so the next lookup returns this same object.
                    if (parent != null)
                        parent.Children.Add(reference);
                    else
                        _references.Add(reference);

                    Analyzer.ReferenceContext.Set(parent, reference);
                }
                else if (reference.ReferenceStatus == ReferenceStatus.NotFound)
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

                    // The analyzer's not-applicable subtype is never stored, so a later call can
                    // still supply a real subtype.
                    if (reference.SubType == null && subType != null && subType != Analyzer.NotApplicableSubtype)
                    {
                        reference.SubType = subType;
                    }

                }

                return reference;
            }

            throw new NotSupportedException(Mode.ToString());
        }

        /// <summary>
        /// Maps a mapping source type to a reference type. Ignored type and ID pairs (ID compared
        /// without case) and the workflow process, activity and event property types give Unknown;
        /// an unlisted type throws.
        /// </summary>
        internal ReferenceType GetReferenceType(Eventing.MappingSourceType type, string sourceID = null)
        {
            ReferenceType result = ReferenceType.Unknown;
            // When the type and ID pair is on the ignore list, Unknown is returned before the
            // switch. The ID is compared without case, so "Foo" matches a listed "foo". An empty
            // or null ID skips this check.
            if (!string.IsNullOrEmpty(sourceID) && MappingSourcesToIgnore.Contains(new Tuple<Eventing.MappingSourceType, string>(type, sourceID),
                    new TupleEqualityComparer<Eventing.MappingSourceType, string>(null, StringComparer.OrdinalIgnoreCase)))
            {
                return result;
            }
            switch (type)
            {
                case Eventing.MappingSourceType.ViewField:
                    result = ReferenceType.SourceField;
                    break;

                case Eventing.MappingSourceType.ObjectProperty:
                    result = ReferenceType.ObjectProperty;
                    break;

                case Eventing.MappingSourceType.MethodParameter:
                    result = ReferenceType.ObjectMethodParameter;
                    break;

                case Eventing.MappingSourceType.Control:
                    result = ReferenceType.Control;
                    break;

                case Eventing.MappingSourceType.ControlField:
                    result = ReferenceType.ControlField;
                    break;

                case Eventing.MappingSourceType.ControlProperty:
                    result = ReferenceType.ControlProperty;
                    break;

                case Eventing.MappingSourceType.SystemVariable:
                    result = ReferenceType.SystemVariable;
                    break;

                case Eventing.MappingSourceType.WorkflowProcessDataField:
                    result = ReferenceType.WorkflowProcessDataField;
                    break;

                case Eventing.MappingSourceType.WorkflowProcessXmlField:
                    result = ReferenceType.WorkflowProcessXmlField;
                    break;

                // These workflow-side types all map to Unknown; they are listed here so that they
                // do not reach the throwing default.
                case Eventing.MappingSourceType.WorkflowProcessProperty:
                case Eventing.MappingSourceType.WorkflowActivityProperty:
                case Eventing.MappingSourceType.WorkflowActivityDataField:
                case Eventing.MappingSourceType.WorkflowActivityXmlField:
                case Eventing.MappingSourceType.WorkflowEventProperty:
                    result = ReferenceType.Unknown;
                    break;

                case Eventing.MappingSourceType.FormParameter:
                    result = ReferenceType.FormParameter;
                    break;

                case Eventing.MappingSourceType.Expression:
                    result = ReferenceType.ControlExpression;
                    break;

                case Eventing.MappingSourceType.SourceValue:
                    result = ReferenceType.SourceValue;
                    break;

                // Returns right away, with the same result as assigning and breaking would give.
                case Eventing.MappingSourceType.ProcessItemReference:
                    return ReferenceType.WorkflowProcessItemReference;

                case Eventing.MappingSourceType.ViewSource:
                    result = ReferenceType.Source;
                    break;

                case Eventing.MappingSourceType.ControlMethodResult:
                    result = ReferenceType.ControlTypeMethodResult;
                    break;

                case Eventing.MappingSourceType.ViewParameter:
                    result = ReferenceType.ViewParameter;
                    break;

                case Eventing.MappingSourceType.EnvironmentField:
                    result = ReferenceType.EnvironmentField;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(type.ToString());
            }
            return result;
        }
    }
}
