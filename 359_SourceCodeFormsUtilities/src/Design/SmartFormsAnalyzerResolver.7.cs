/*
 * Records, for one analyzer/resolver pass, which references the rule sources, rule targets and
 * property values in a form design point at, and lets each recorded item be rewritten or cleared
 * later. EnsureSourceReference and EnsureTargetReference work only in GetReferences mode. They
 * pack an instance's instance, subform and subform-instance Guids into a GlobalRule and obtain
 * reference items for them. They then attach Accessor getters and setters plus Rebind and Unbind
 * closures that write straight back into the captured instance. Finally they pass the mapping
 * fields and closures to EnsureMappingReferences. EnsureReference finds or creates the shared
 * Reference nodes in Analyzer.ReferenceContext, and GetReferenceType translates a mapping source
 * type into the reference type used for lookups.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Utilities.Design;
using System.Linq;
using SourceCode.Forms.Client;
using SoInstance = SourceCode.SmartObjects.Client.SmartObjects;
using Property = SourceCode.Forms.Authoring.Property;
using ViewParameter = SourceCode.Forms.Authoring.ViewParameter;
using View = SourceCode.Forms.Authoring.View;
using SourceCode.Forms.Utilities.Helpers;

namespace SourceCode.Forms.Utilities.Design
{
    using SourceCode.Forms.Authoring.Eventing;
    using SourceCode.Forms.Authoring.Filters;
    using SourceCode.SmartObjects.Authoring;
    using SourceCode.SmartObjects.Client;

    public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
    {
        #region Ensure References

        /// <summary>
        /// Records the references made by a source (an object exposing the ISource members) and
        /// wires each reference item back to that source's fields. It does this only in
        /// GetReferences mode. useSfiid selects the lookup route: true goes through the global-rule
        /// entry, which can yield instance, subform and subform-instance items. false goes through
        /// the view-instance/subform lookup, which yields only the subform and instance items, so
        /// subFormInstanceRefItem stays null on that route.
        /// </summary>
        private void EnsureSourceReference<TSourceType>(bool useSfiid, ISource<TSourceType> instance, Item item,
            Reference reference, SFReferenceAs sourceReferenceAs, ReferenceType sourceType,
            Reference objectReference, Reference methodReference,
            Reference formReference, Reference viewReference, Reference controlReference, Reference processReference)
        {
            if (this.Mode != VisitorMode.GetReferences)
            {
                return;
            }
            var instanceGuid = instance.SourceInstanceGuid == Guid.Empty ? Guid.Empty : instance.SourceInstanceGuid;
            var subFormGuid = instance.SourceSubFormGuid == Guid.Empty ? Guid.Empty : instance.SourceSubFormGuid;
            var subFormInstanceGuid = instance.SourceSubFormInstanceGuid == Guid.Empty ? Guid.Empty : instance.SourceSubFormInstanceGuid;
            var globalRule = new GlobalRule(instanceGuid, subFormGuid, subFormInstanceGuid);
            ReferenceItem instanceRefItem = null, subFormRefItem = null, subFormInstanceRefItem = null;
            if (useSfiid)
            {
                // entry may be null; all three items then stay null and no Guid accessors are
                // attached below.
                var entry = EnsureGlobalRuleReference(sourceReferenceAs, item, globalRule);
                if (entry != null)
                {
                    instanceRefItem = entry.InstanceRefItem;
                    subFormRefItem = entry.SubFormRefItem;
                    subFormInstanceRefItem = entry.SubFormInstanceRefItem;
                }
            }
            else
            {
                EnsureViewInstanceOrSubformReference(sourceReferenceAs, item, globalRule.SubFormGuid, globalRule.InstanceGuid, out subFormRefItem, out instanceRefItem);
            }

            // Accessors are attached only when the source actually holds a non-empty instance
            // Guid. Rebind copies the new reference's Guid into the source, and Unbind resets it
            // to Guid.Empty rather than null.
            if (instanceRefItem != null && instance.SourceInstanceGuid != Guid.Empty)
            {
                instanceRefItem.GuidReference = new Accessor<Guid>(() => instance.SourceInstanceGuid,
                    to => instance.SourceInstanceGuid = to);
                instanceRefItem.Rebind = (to) => instance.SourceInstanceGuid = to.Guid;
                instanceRefItem.Unbind = () => instance.SourceInstanceGuid = Guid.Empty;
            }

            if (subFormRefItem != null && instance.SourceSubFormGuid != Guid.Empty)
            {
                subFormRefItem.GuidReference = new Accessor<Guid>(() => instance.SourceSubFormGuid,
                    to => instance.SourceSubFormGuid = to);
                subFormRefItem.Rebind = (to) => instance.SourceSubFormGuid = to.Guid;
                subFormRefItem.Unbind = () => instance.SourceSubFormGuid = Guid.Empty;
            }

            if (subFormInstanceRefItem != null && instance.SourceSubFormInstanceGuid != Guid.Empty)
            {
                subFormInstanceRefItem.GuidReference = new Accessor<Guid>(() => instance.SourceSubFormInstanceGuid,
                    to => instance.SourceSubFormInstanceGuid = to);
                subFormInstanceRefItem.Rebind = (to) => instance.SourceSubFormInstanceGuid = to.Guid;
                subFormInstanceRefItem.Unbind = () => instance.SourceSubFormInstanceGuid = Guid.Empty;
            }

            // For a control-property source whose SourcePath holds a Guid, that path names the
            // owning control. A Control reference is ensured for it, and the out argument replaces
            // the caller's controlReference. That replaced value is what EnsureMappingReferences
            // receives below as the parent control.
            if (sourceType == ReferenceType.ControlProperty && GuidHelper.TryParse(instance.SourcePath, out var sourcePathGuid))
            {
                ReferenceItem sourcePathRefItem;
                if (useSfiid)
                {
                    sourcePathRefItem = EnsureReference(out controlReference, sourceReferenceAs, item, globalRule, ReferenceType.Control,
                        sourcePathGuid, instance.SourcePathName, instance.SourcePathDisplayName);
                }
                else
                {
                    sourcePathRefItem = EnsureReference(out controlReference, sourceReferenceAs, item, globalRule.SubFormGuid, globalRule.InstanceGuid, ReferenceType.Control,
                        sourcePathGuid, instance.SourcePathName, instance.SourcePathDisplayName);
                }

                // The getter yields Guid.Empty when SourcePath does not parse. The setter writes
                // only when SourcePath currently parses as a Guid, so a non-Guid path is never
                // replaced by a Guid string.
                sourcePathRefItem.GuidReference = new Accessor<Guid>(() =>
                        GuidHelper.TryParse(instance.SourcePath, out var guid) ? guid : Guid.Empty,
                    value =>
                    {
                        if (GuidHelper.TryParse(instance.SourcePath, out _))
                        {
                            instance.SourcePath = value.ToString();
                        }
                    });
                sourcePathRefItem.NameReference = new Accessor<string>(() => instance.SourcePathName,
                    to => instance.SourcePathName = to);
                sourcePathRefItem.DisplayNameReference = new Accessor<string>(() => instance.SourcePathDisplayName,
                    value => instance.SourcePathDisplayName = value);
            }
            // Hands the source's path, ID, name and display name to EnsureMappingReferences
            // together with accessors and closures over the same instance. The arguments that
            // follow are, in order: the ID accessor, the name accessor, the display-name accessor,
            // Rebind, Unbind, and a callback that binds the path reference item.
            EnsureMappingReferences(useSfiid, sourceReferenceAs, reference, item, sourceType, instance.SourcePath,
                instance.SourcePathName, instance.SourcePathDisplayName,
                instance.SourceID, instance.SourceName, instance.SourceDisplayName,
                globalRule, objectReference, methodReference, formReference, viewReference, controlReference, processReference,
                new Accessor<Guid>(() => GuidHelper.TryParse(instance.SourceID, out var to) ? to : Guid.Empty, to =>
                {
                    // SourceID may hold either a Guid or a plain name. Only the Guid form is
                    // overwritten with a new Guid, so a name-keyed ID keeps its name.
                    if (GuidHelper.TryParse(instance.SourceID, out _))
                    {
                        instance.SourceID = to.ToString();
                    }
                }),
                new Accessor<string>(() => instance.SourceName, to =>
                {
                    instance.SourceName = to;
                    // When SourceID is name-keyed, renaming must update the ID too, or the ID
                    // would still point at the old name. For example, with SourceID "Total",
                    // setting the name to "Sum" makes both SourceName and SourceID "Sum".
                    if (!GuidHelper.TryParse(instance.SourceID, out _))
                    {
                        instance.SourceID = to;
                    }
                }),
                new Accessor<string>(() => instance.SourceDisplayName, to => instance.SourceDisplayName = to),
                (to) =>
                {
                    // Rebind keeps the ID in its existing form. A Guid-shaped SourceID becomes the
                    // new reference's Guid string; anything else becomes the new reference's name.
                    instance.SourceID = GuidHelper.TryParse(instance.SourceID, out _) ? to.Guid.ToString() : to.Name;
                    // When the new reference's name equals the marker string "___(N\\A)___", the
                    // stored name and display name are left as they were. Only the ID, and the
                    // path when a parent exists, is rewritten.
                    if (!string.Equals(to.Name, "___(N\\A)___"))
                    {
                        instance.SourceName = to.Name;
                    }
                    if (!string.Equals(to.Name, "___(N\\A)___"))
                    {
                        instance.SourceDisplayName = to.DisplayName;
                    }
                    // A control-property reference's parent is its control, so the source path
                    // fields are moved to that control's Guid, name and display name to match the
                    // new property.
                    if (to.ReferenceType == ReferenceType.ControlProperty && to.Parent != null)
                    {
                        instance.SourcePath = to.Parent.Guid.ToString();
                        instance.SourcePathName = to.Parent.Name;
                        instance.SourcePathDisplayName = to.Parent.DisplayName;
                    }
                }, () =>
                {
                    // Unbinding clears every source field to null. An Expression also has its
                    // ExpressionType set to Unknown, so it is no longer treated as its former kind
                    // of expression.
                    instance.SourceID = null;
                    instance.SourcePath = null;
                    instance.SourcePathName = null;
                    instance.SourcePathDisplayName = null;
                    instance.SourceName = null;
                    instance.SourceDisplayName = null;
                    if (instance is Expression expression)
                    {
                        expression.ExpressionType = ExpressionType.Unknown;
                    }
                }, (pathReference, refItem) =>
                {
                    // Binds a path reference item to SourcePath. The getter constructs a Guid from
                    // SourcePath on each read, and Rebind and Unbind move or clear the path, name
                    // and display name together so the three stay consistent.
                    refItem.GuidReference = new Accessor<Guid>(() => new Guid(instance.SourcePath),
                        value => instance.SourcePath = value.ToString());
                    refItem.NameReference = new Accessor<string>(() => instance.SourcePathName,
                        value => instance.SourcePathName = value);
                    refItem.DisplayNameReference = new Accessor<string>(() => instance.SourcePathDisplayName,
                        value => instance.SourcePathDisplayName = value);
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
        /// The target counterpart of EnsureSourceReference. It always uses the global-rule lookup
        /// and passes true as useSfiid to EnsureMappingReferences. Unlike the source version, it
        /// has no separate control-path step, and its path binding also carries TargetPathType as
        /// the item's subtype.
        /// </summary>
        private void EnsureTargetReference<TTargetType>(ITarget<TTargetType> instance, Item item, Reference reference,
            SFReferenceAs targetReferenceAs, ReferenceType targetType,
            Reference objectReference, Reference methodReference,
            Reference formReference, Reference viewReference, Reference controlReference, Reference processReference)
        {
            if (this.Mode != VisitorMode.GetReferences)
            {
                return;
            }
            var instanceGuid = instance.TargetInstanceGuid == Guid.Empty ? Guid.Empty : instance.TargetInstanceGuid;
            var subFormGuid = instance.TargetSubFormGuid == Guid.Empty ? Guid.Empty : instance.TargetSubFormGuid;
            var subFormInstanceGuid = instance.TargetSubFormInstanceGuid == Guid.Empty ? Guid.Empty : instance.TargetSubFormInstanceGuid;
            var globalRule = new GlobalRule(instanceGuid, subFormGuid, subFormInstanceGuid);
            ReferenceItem instanceRefItem = null, subFormRefItem = null, subFormInstanceRefItem = null;
            // A null entry leaves all three items null, so no target Guid accessors are attached.
            var entry = EnsureGlobalRuleReference(targetReferenceAs, item, globalRule);
            if (entry != null)
            {
                instanceRefItem = entry.InstanceRefItem;
                subFormRefItem = entry.SubFormRefItem;
                subFormInstanceRefItem = entry.SubFormInstanceRefItem;
            }

            // Accessors are attached only when the target actually holds a non-empty Guid. Unbind
            // resets the Guid to Guid.Empty.
            if (instanceRefItem != null && instance.TargetInstanceGuid != Guid.Empty)
            {
                instanceRefItem.GuidReference = new Accessor<Guid>(() => instance.TargetInstanceGuid,
                    value => instance.TargetInstanceGuid = value);
                instanceRefItem.Rebind = (to) => instance.TargetInstanceGuid = to.Guid;
                instanceRefItem.Unbind = () => instance.TargetInstanceGuid = Guid.Empty;
            }

            if (subFormRefItem != null && instance.TargetSubFormGuid != Guid.Empty)
            {
                subFormRefItem.GuidReference = new Accessor<Guid>(() => instance.TargetSubFormGuid,
                    value => instance.TargetSubFormGuid = value);
                subFormRefItem.Rebind = (to) => instance.TargetSubFormGuid = to.Guid;
                subFormRefItem.Unbind = () => instance.TargetSubFormGuid = Guid.Empty;
            }

            if (subFormInstanceRefItem != null && instance.TargetSubFormInstanceGuid != Guid.Empty)
            {
                subFormInstanceRefItem.GuidReference = new Accessor<Guid>(() => instance.TargetSubFormInstanceGuid,
                    value => instance.TargetSubFormInstanceGuid = value);
                subFormInstanceRefItem.Rebind = (to) => instance.TargetSubFormInstanceGuid = to.Guid;
                subFormInstanceRefItem.Unbind = () => instance.TargetSubFormInstanceGuid = Guid.Empty;
            }

            EnsureMappingReferences(true, targetReferenceAs, reference, item, targetType, instance.TargetPath,
                instance.TargetPathName, instance.TargetPathDisplayName,
                instance.TargetID, instance.TargetName, instance.TargetDisplayName,
                globalRule, objectReference, methodReference, formReference, viewReference, controlReference, processReference,
                new Accessor<Guid>(() => GuidHelper.TryParse(instance.TargetID, out var to) ? to : Guid.Empty, to =>
                {
                    // Only a Guid-shaped TargetID is overwritten with a Guid, so a name-keyed ID
                    // keeps its name.
                    if (GuidHelper.TryParse(instance.TargetID, out _))
                    {
                        instance.TargetID = to.ToString();
                    }
                }),
                new Accessor<string>(() => instance.TargetName, to =>
                {
                    instance.TargetName = to;
                    // A name-keyed TargetID follows renames, keeping the ID and the name equal.
                    if (!GuidHelper.TryParse(instance.TargetID, out _))
                    {
                        instance.TargetID = to;
                    }
                }),
                new Accessor<string>(() => instance.TargetDisplayName, to => instance.TargetDisplayName = to),
                (to) =>
                {
                    // The ID keeps its current form: a Guid-shaped TargetID takes the new
                    // reference's Guid, and any other value takes its name. The marker name leaves
                    // TargetName and TargetDisplayName untouched.
                    instance.TargetID = GuidHelper.TryParse(instance.TargetID, out _) ? to.Guid.ToString() : to.Name;
                    if (!string.Equals(to.Name, "___(N\\A)___"))
                    {
                        instance.TargetName = to.Name;
                    }
                    if (!string.Equals(to.Name, "___(N\\A)___"))
                    {
                        instance.TargetDisplayName = to.DisplayName;
                    }
                    if (to.ReferenceType == ReferenceType.ControlProperty && to.Parent != null)
                    {
                        instance.TargetPath = to.Parent.Guid.ToString();
                        instance.TargetPathName = to.Parent.Name;
                        instance.TargetPathDisplayName = to.Parent.DisplayName;
                    }
                }, () =>
                {
                    // Unlike the source version, unbinding a target only clears its fields and
                    // does not change any expression type.
                    instance.TargetID = null;
                    instance.TargetPath = null;
                    instance.TargetPathName = null;
                    instance.TargetPathDisplayName = null;
                    instance.TargetName = null;
                    instance.TargetDisplayName = null;
                }, (pathReference, refItem) =>
                {
                    refItem.GuidReference = new Accessor<Guid>(() => new Guid(instance.TargetPath),
                        value => instance.TargetPath = value.ToString());
                    refItem.NameReference = new Accessor<string>(() => instance.TargetPathName,
                        value => instance.TargetPathName = value);
                    refItem.DisplayNameReference = new Accessor<string>(() => instance.TargetPathDisplayName,
                        value => instance.TargetPathDisplayName = value);
                    // The subtype is stored as a string: the setter and Rebind write the value's
                    // ToString(), and a null subtype stores null.
                    refItem.SubTypeReference = new Accessor<object>(() => instance.TargetPathType,
                        value => instance.TargetPathType = value?.ToString());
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
        /// Records the reference held in a property value and, when the property sits in an
        /// IPropertyContainer, lets that value be rewritten or removed. A value that parses to
        /// Guid.Empty returns null for both the item and the reference. Without a propertyItem,
        /// only the Reference node is ensured and the returned item is null.
        /// </summary>
        internal ReferenceItem EnsurePropertyExternalReference(out Reference reference, Property property, Reference parentReference,
            ReferenceTypeBase referenceType, ReferenceAsBase referenceAs, Item propertyItem, GlobalRule globalRule = default)
        {
            var hasGuid = GuidHelper.TryParse(property.Value, out var guid);
            if (hasGuid && guid == Guid.Empty)
            {
                reference = null;
                return null;
            }

            // A Guid-valued property keeps its readable name in NameValue, while a name-valued
            // property keeps the name in Value itself. For example, Value "Orders" gives name
            // "Orders" with guid left as Guid.Empty.
            var name = hasGuid ? property.NameValue : property.Value;

            if (propertyItem == null)
            {
                reference = EnsureReference(parentReference, referenceType, guid, name, property.DisplayValue, null);
                return null;
            }

            var refItem = EnsureReference(out reference, referenceAs, parentReference, propertyItem, globalRule, referenceType, guid, name, property.DisplayValue);
            // When the property's parent is not a container, there is nothing to write back
            // through, so the item is returned without any accessors.
            if (!(property.Parent is IPropertyContainer container))
            {
                return refItem;
            }

            if (hasGuid)
            {
                refItem.GuidReference = new Accessor<Guid>(
                    () => container.Properties.GetGuid(property.Name, Guid.Empty),
                    value => container.Properties.Set(property.Name, value));
            }

            refItem.NameReference = new Accessor<string>(() => container.Properties.GetNameValue(property.Name),
                value =>
                {
                    container.Properties.SetNameValue(property.Name, value);
                    // For a name-valued property, the value is the name, so renaming must also
                    // overwrite the value. Otherwise the value would still point at the old name.
                    if (!hasGuid)
                    {
                        container.Properties[property.Name] = value;
                    }
                });
            refItem.DisplayNameReference = new Accessor<string>(() => container.Properties.GetDisplayValue(property.Name),
                value =>
                {
                    container.Properties.SetDisplayValue(property.Name, value);
                });
            // Rebind writes the new Guid string or the new name as the value, matching the form
            // the property held when it was analyzed, and updates the name and display name in the
            // same call. Unbind removes the whole property from the container.
            refItem.Rebind = to => container.Properties.Set(property.Name, hasGuid ? to.Guid.ToString() : to.Name, to.Name, to.DisplayName);
            refItem.Unbind = () => container.Properties.Remove(property.Name);
            return refItem;
        }

        /// <summary>
        /// Finds or creates the shared Reference node for a type, using the Guid when one is given
        /// and the name under the parent otherwise. Mode None is rejected with
        /// NotSupportedException.
        /// </summary>
        internal Reference EnsureReference(Reference parentReference, ReferenceTypeBase type, Guid guid, string name, string displayName, object subType)
        {
            if (this.Mode == VisitorMode.None)
            {
                throw new NotSupportedException(this.Mode.ToString());
            }

            // Global reference types are stored without a parent. They are therefore looked up and
            // registered once, independent of where they were found.
            var parent = IsGlobalReferenceType(type) ? null : parentReference;
            // With Guid.Empty, the lookup is by parent, type and name. For example, two distinct
            // name-only references under the same parent with the same type and name resolve to
            // one node.
            var reference = guid.Equals(Guid.Empty) ? this.Analyzer.ReferenceContext.Get(parent, type, name)
                : this.Analyzer.ReferenceContext.Get(type, guid);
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
                // A new node is added to its parent's Children, or to the root _references list
                // when it has no parent. It is then registered in the context so later lookups
                // return this same node.
                if (parent != null)
                {
                    parent.Children.Add(reference);
                }
                else
                {
                    _references.Add(reference);
                }

                this.Analyzer.ReferenceContext.Set(parent, reference);
            }
            else if (reference.ReferenceStatus == ReferenceStatus.NotSet)
            {
                // An existing node that is still NotSet only has its empty fields filled in;
                // values it already has are never overwritten. Nodes with any other status are
                // returned unchanged.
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

                // Analyzer.NotApplicableSubtype is never stored as a subtype, so a later call can
                // still supply a real one.
                if (reference.SubType == null && subType != null && subType != Analyzer.NotApplicableSubtype)
                {
                    reference.SubType = subType;
                }
            }

            return reference;
        }

        /// <summary>
        /// Maps a mapping source type to the reference type it points at. Returns Unknown when the
        /// pair of source type and source ID is listed in MappingSourcesToIgnore. Several workflow
        /// message and step types also map to Unknown.
        /// </summary>
        internal ReferenceType GetReferenceType(MappingSourceType type, string sourceID = null)
        {
            var referenceType = ReferenceType.Unknown;
            if (!string.IsNullOrEmpty(sourceID))
            {
                // The ignore check runs only for a non-empty sourceID, and that ID is compared
                // ignoring case.
                if (MappingSourcesToIgnore.Contains(new Tuple<MappingSourceType, string>(type, sourceID),
                    new TupleEqualityComparer<MappingSourceType, string>(null, StringComparer.OrdinalIgnoreCase)))
                {
                    return referenceType;
                }
            }

            switch (type)
            {
                case MappingSourceType.SourceFields:
                    referenceType = ReferenceType.SourceField;
                    break;
                case MappingSourceType.ObjectProperty:
                    referenceType = ReferenceType.ObjectProperty;
                    break;
                case MappingSourceType.ObjectMethodParameter:
                    referenceType = ReferenceType.ObjectMethodParameter;
                    break;
                case MappingSourceType.ControlContainer:
                    referenceType = ReferenceType.Control;
                    break;
                case MappingSourceType.ControlTypeEvent:
                    referenceType = ReferenceType.ControlTypeProperty;
                    break;
                case MappingSourceType.ControlFieldValue:
                    referenceType = ReferenceType.ControlField;
                    break;
                case MappingSourceType.ControlProperty:
                // Browser HTML and attribute sources are control properties as well, so they share
                // the ControlProperty reference type.
                case MappingSourceType.BrowserHtml:
                case MappingSourceType.BrowserAttributes:
                    referenceType = ReferenceType.ControlProperty;
                    break;
                case MappingSourceType.SmartformsSystemVariable:
                    referenceType = ReferenceType.SystemVariable;
                    break;
                case MappingSourceType.WorkflowProcessDataField:
                    referenceType = ReferenceType.WorkflowProcessDataField;
                    break;
                case MappingSourceType.WorkflowProcessXmlField:
                    referenceType = ReferenceType.WorkflowProcessXmlField;
                    break;
                case MappingSourceType.WorkflowStepProperty:
                case MappingSourceType.WorkflowStepResultProperty:
                case MappingSourceType.WorkflowMessageProperty:
                case MappingSourceType.EventRoutingMessageProperty:
                    referenceType = ReferenceType.Unknown;
                    break;
                case MappingSourceType.FormParameter:
                    referenceType = ReferenceType.FormParameter;
                    break;
                case MappingSourceType.EventParameter:
                    referenceType = ReferenceType.ControlExpression;
                    break;
                case MappingSourceType.AdHoc:
                    referenceType = ReferenceType.SourceValue;
                    break;
                case MappingSourceType.XmlObject:
                    referenceType = ReferenceType.Object;
                    break;
                case MappingSourceType.WorkflowProcessItem:
                    return ReferenceType.WorkflowProcessItemReference;
                case MappingSourceType.Source:
                    referenceType = ReferenceType.Source;
                    break;
                case MappingSourceType.WorkflowStepResultMethod:
                    referenceType = ReferenceType.ControlTypeMethodResult;
                    break;
                case MappingSourceType.View:
                    referenceType = ReferenceType.ViewParameter;
                    break;
                case MappingSourceType.EnvironmentField:
                    referenceType = ReferenceType.EnvironmentField;
                    break;
                default:
                    // Any enum value not listed above throws ArgumentOutOfRangeException rather
                    // than falling back to Unknown.
                    throw new ArgumentOutOfRangeException(type.ToString());
            }

            return referenceType;
        }
        #endregion
    }
}
