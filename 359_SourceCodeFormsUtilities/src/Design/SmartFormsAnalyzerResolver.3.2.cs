/*
 * Walks a form-authoring object tree (layouts, sections, validation groups and their controls,
 * control expressions, filters, sorters and expression trees) and records each node as an item and
 * reference placed under its parent. Most overloads share one pattern: check arguments, call Reset
 * on the node, create or find the node's item and reference with EnsureCurrentItemAndReference,
 * then recurse into children with that new item and reference as their parent. A node missing a
 * required value gets an Error state and message; when its status is Error, AnnotateParent marks
 * its reference and its children are skipped. In GetReferences mode, validation group controls and
 * sorters also create outward references whose accessors and Rebind/Unbind delegates write
 * straight back into the node. Expressions go through a type-dispatching visit that threads
 * optional callbacks down the tree, which the filter visit uses to resolve property sources.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Framework;

namespace SourceCode.Forms.Utilities.Design
{
    public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
    {
        /// <summary>
        /// Records a layout as a Layout reference keyed by its Guid, with no name and its
        /// LayoutType text as display name. Its sections are then visited with the layout's own
        /// item and reference as their parent, so they nest under the layout rather than beside it.
        /// </summary>
        private void Visit(SectionLayout instance, Item parentItem, Reference parentReference)
        {
            // Validation
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            // parentReference may be null outside GetReferences mode; only the references pass
            // needs a chain to attach new references to.
            if (Mode == VisitorMode.GetReferences)
            {
                if (parentReference == null)
                {
                    throw new ArgumentNullException("parentReference");
                }
            }

            this.Reset(instance);

            // Check or create the item and reference to be added, directly under the same parent as this layout
            Item currentItem;
            Reference currentReference;

            // The out values become the parent for everything visited below; passing parentItem
            // instead would flatten the tree one level.
            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.Layout,
                instance.Guid,
                default,
                instance.LayoutType.ToString(),
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            // An empty Sections collection leaves the layout as a leaf item.
            foreach (var section in instance.Sections)
            {
                this.Visit(section, currentItem, currentReference);
            }
        }

        /// <summary>
        /// Records a section as a LayoutItem reference with its SectionType text as display name. A
        /// nested layout goes back through the layout visit, so layouts and sections can alternate
        /// to any depth.
        /// </summary>
        private void Visit(Section instance, Item parentItem, Reference parentReference)
        {
            // Validation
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

            // Check or create the item and reference to be added, directly under the same parent as this Section
            Item currentItem;
            Reference currentReference;

            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.LayoutItem,
                instance.Guid,
                default,
                instance.SectionType.ToString(),
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            // A null Layout means the section has no children and the visit ends here.
            if (instance.Layout != null)
            {
                this.Visit(instance.Layout, currentItem, currentReference);
            }
        }

        /// <summary>
        /// Records a validation group as a ValidationGroup reference named by the group's Name,
        /// then visits its conditions and its target controls beneath it.
        /// </summary>
        private void Visit(ValidationGroup instance, Item parentItem, Reference parentReference)
        {
            // Validation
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

            // Reset runs before the required-name check, so the state and message added by that
            // check come after it.
            this.Reset(instance);

            // Check or create the item and reference to be added, directly under the same parent as this ValidationGroup
            Item currentItem;
            Reference currentReference;

            // A null or empty Name marks the group as an error, but the item is still ensured
            // below so the faulty group shows up in the tree.
            if (string.IsNullOrEmpty(instance.Name))
            {
                var requiredMessage = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(requiredMessage);
            }

            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.ValidationGroup,
                instance.Guid,
                instance.Name,
                default,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            // Status is read after the item exists so AnnotateParent has a reference to mark. Any
            // Error status, whether from the name check or already on Validation, stops the visit,
            // and none of the group's conditions or controls are recorded.
            if (instance.Validation.Status == ValidationStatus.Error)
            {
                AnnotateParent(currentReference, ReferenceStatus.Error, currentItem);
                return;
            }

            // Conditions are visited before controls; both use the group's item and reference as
            // parent.
            foreach (var condition in instance.Conditions)
            {
                this.Visit(condition, currentItem, currentReference);
            }

            foreach (var targetControl in instance.Controls)
            {
                this.Visit(targetControl, currentItem, currentReference);
            }
        }

        /// <summary>
        /// Records one control entry of a validation group and, in GetReferences mode, a reference
        /// from it to the control it targets, which can later be rebound or unbound.
        /// </summary>
        private void Visit(ValidationGroupControl instance, Item parentItem, Reference parentReference)
        {
            // Validation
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

            // Check or create the item and reference to be added, directly under the same parent as this ValidationGroupControl
            Item currentItem;
            Reference currentReference;

            // An empty ControlGuid is a required-value error. The item is still ensured, and the
            // check at the status test ends the visit before any control reference is made.
            if (instance.ControlGuid.Equals(Guid.Empty))
            {
                var requiredMessage = BuildValidationErrorMessage("ControlGuid", VALIDATION_REQUIRED_TOKEN);
                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(requiredMessage);
            }

            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.ValidationGroupControl,
                instance.Guid,
                default,
                default,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            if (instance.Validation.Status == ValidationStatus.Error)
            {
                AnnotateParent(currentReference, ReferenceStatus.Error, currentItem);
                return;
            }

            #region References

            // ControlGuid is nullable here: a null value creates no control reference, and an
            // empty one has already returned as an error.
            if (Mode == VisitorMode.GetReferences)
            {
                if (instance.ControlGuid != null)
                {
                    if (!instance.ControlGuid.Equals(Guid.Empty))
                    {
                        // With no InstanceGuid the reference hangs from the root of the current
                        // reference chain; with an InstanceGuid, null is passed as parent and the
                        // instance guid is handed to EnsureReference instead.
                        var parent = (instance.InstanceGuid == Guid.Empty) ? currentReference.Root : null;
                        // The reference is of type Control, keyed by the control's Guid and
                        // carrying its name and display name as stored on this entry.
                        var reference = this.EnsureReference(SFReferenceAs.ValidationGroupControlControl, parent, currentItem, Guid.Empty, instance.InstanceGuid, ReferenceType.Control, instance.ControlGuid.Value, instance.ControlName, instance.ControlDisplayName);

                        // Each accessor reads and writes the live fields of this entry, so a
                        // change applied through the reference lands directly on the validation
                        // group control.
                        reference.GuidReference = new Accessor<Guid>(() => instance.ControlGuid.Value, value => instance.ControlGuid = value);
                        reference.NameReference = new Accessor<string>(() => instance.ControlName, value => instance.ControlName = value);
                        reference.DisplayNameReference = new Accessor<string>(() => instance.ControlDisplayName, value => instance.ControlDisplayName = value);
                        // Rebind copies the target's guid, name and display name in one step,
                        // keeping the three fields consistent with each other.
                        reference.Rebind = (to) =>
                        {
                            instance.ControlGuid = to.Guid;
                            instance.ControlName = to.Name;
                            instance.ControlDisplayName = to.DisplayName;
                        };
                        // Unbind resets ControlGuid to Guid.Empty, so the next visit of this entry
                        // fails the required ControlGuid check and records an error.
                        reference.Unbind = () =>
                        {
                            instance.ControlGuid = Guid.Empty;
                            instance.ControlName = null;
                            instance.ControlDisplayName = null;
                        };
                    }
                }
            }

            #endregion References

            // Conditions run only for a valid entry, after its control reference exists, and are
            // placed under this entry's item.
            foreach (var condition in instance.Conditions)
            {
                this.Visit(condition, currentItem, currentReference);
            }
        }

        /// <summary>
        /// Records a control expression as a ControlExpression reference with its name and display
        /// name, then visits its expression tree beneath it.
        /// </summary>
        private void Visit(ControlExpression instance, Item parentItem, Reference parentReference)
        {
            // Validation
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

            // Check or create the item and reference to be added, directly under the same parent as this ControlExpression
            Item currentItem;
            Reference currentReference;

            // A null or empty Name is an error; the item is still ensured so the error can be
            // annotated on it.
            if (string.IsNullOrEmpty(instance.Name))
            {
                var requiredMessage = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(requiredMessage);
            }

            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.ControlExpression,
                instance.Guid,
                instance.Name,
                instance.DisplayName,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            // An Error status stops the visit, so the expression tree under a nameless control
            // expression is never recorded.
            if (instance.Validation.Status == ValidationStatus.Error)
            {
                AnnotateParent(currentReference, ReferenceStatus.Error, currentItem);
                return;
            }

            // The expression goes through the dispatching visit with no callbacks, so only the
            // plain per-type handling applies.
            if (instance.Expression != null)
            {
                this.Visit(instance.Expression, currentItem, currentReference);
            }
        }

        /// <summary>
        /// Records a filter as a Filter reference with an empty guid and the FILTER_PROPERTY_NAME
        /// name, then walks its expression tree. The six extra references are candidate parents for
        /// resolving where each property expression reads its value from.
        /// </summary>
        private void Visit(Filter instance, Item parentItem, Reference parentReference, Reference objectReference, Reference methodReference, Reference formReference, Reference viewReference, Reference controlReference, Reference processReference)
        {
            // Validation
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

            Item currentItem;
            Reference currentReference;

            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.Filter,
                Guid.Empty,
                FILTER_PROPERTY_NAME,
                default,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            if (instance.Expression != null)
            {
                // The lambda is passed as onExpressionEnsured, which the operator and function
                // visits call once they have ensured their own item. It acts only when the ensured
                // expression is a filter PropertyExpression and ignores every other kind.
                this.Visit(
                    instance.Expression,
                    currentItem,
                    currentReference,
                    default,
                    default,
                    (expression, expressionItem, expressionReference) =>
                    {
                        var propertyExpression = expression as SourceCode.Forms.Authoring.Filters.PropertyExpression;
                        if (propertyExpression != null)
                        {
                            // The reference type is derived from the property's SourceType, and
                            // that type plus the six references captured from the filter call
                            // decide which parent the source reference is attached to.
                            var referenceType = this.GetReferenceType(propertyExpression.SourceType);
                            var referenceAs = SFReferenceAs.PropertyExpressionSource;
                            this.EnsureSourceReference<PropertyExpressionSourceType>(false, propertyExpression, expressionItem, expressionReference, referenceAs, referenceType, objectReference, methodReference, formReference, viewReference, controlReference, processReference);
                        }
                    });
            }
        }

        /// <summary>
        /// Records a sorter as an Order reference named ORDER_PROPERTY_NAME. In a GetReferences
        /// pass that is not error analysis, it also links the sorter to the method return property
        /// it sorts on, under methodReference.
        /// </summary>
        private void Visit(Sorter instance, Item parentItem, Reference parentReference, Reference methodReference)
        {
            // Validation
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

            // Check or create the item and reference to be added, directly under the same parent as this Sorter
            Item currentItem;
            Reference currentReference;

            // A null or empty SourceID is an error; the sorter item is still ensured so it can be
            // annotated below.
            if (string.IsNullOrEmpty(instance.SourceID))
            {
                var requiredMessage = BuildValidationErrorMessage("SourceID", VALIDATION_REQUIRED_TOKEN);
                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(requiredMessage);
            }

            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.Order,
                Guid.Empty,
                ORDER_PROPERTY_NAME,
                default,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            // An Error status ends the visit before any source reference is created.
            if (instance.Validation.Status == ValidationStatus.Error)
            {
                AnnotateParent(currentReference, ReferenceStatus.Error, currentItem);
                return;
            }

            // The source reference is built only when collecting references and skipped during
            // error analysis, so error analysis records just the Order item.
            if (Mode == VisitorMode.GetReferences && !this.Analyzer.IsErrorAnalysis)
            {
                var sourceIDIsGUID = false;
                Guid sourceIDAsGuid;
                string sourceIDAsString;

                // SourceID holds either a guid or a plain name. Example: if it parses, the guid is
                // used and SourceName supplies the name; if it is a bare name such as a property
                // name, SourceID itself is the name and the guid argument is whatever TryParse
                // left in its out value.
                if (GuidHelper.TryParse(instance.SourceID, out sourceIDAsGuid))
                {
                    sourceIDIsGUID = true;
                    sourceIDAsString = instance.SourceName;
                }
                else
                {
                    sourceIDAsString = instance.SourceID;
                }

                // The reference is an ObjectMethodReturn hung from methodReference, with empty
                // parent and instance guids.
                var reference = this.EnsureReference(SFReferenceAs.SorterSource, methodReference, currentItem, Guid.Empty, Guid.Empty, ReferenceType.ObjectMethodReturn, sourceIDAsGuid, sourceIDAsString, instance.SourceDisplayName);

                // In the guid form, the guid accessor parses SourceID on every read and writes
                // back the guid's string form, with the name kept separately in SourceName. In the
                // name form, no guid accessor is set, and a name write sets SourceID and
                // SourceName together so the two stay equal.
                if (sourceIDIsGUID)
                {
                    reference.GuidReference = new Accessor<Guid>(() => new Guid(instance.SourceID), value => instance.SourceID = value.ToString());
                    reference.NameReference = new Accessor<string>(() => instance.SourceName, value => instance.SourceName = value);
                }
                else
                {
                    reference.NameReference = new Accessor<string>(() => instance.SourceID, value =>
                    {
                        instance.SourceID = value;
                        instance.SourceName = value;
                    });
                }

                reference.DisplayNameReference = new Accessor<string>(() => instance.SourceDisplayName, value => instance.SourceDisplayName = value);
                // Rebind always writes the target's Name into SourceID. A sorter that held a guid
                // becomes name-based after rebinding, unless that name itself parses as a guid on
                // the next visit.
                reference.Rebind = (to) =>
                {
                    instance.SourceID = to.Name;
                    instance.SourceName = to.Name;
                    instance.SourceDisplayName = to.DisplayName;
                };
                // Unbind nulls SourceID, so the next visit of this sorter fails the required
                // SourceID check and records an error.
                reference.Unbind = () =>
                {
                    instance.SourceID = null;
                    instance.SourceName = null;
                    instance.SourceDisplayName = null;
                };
            }
        }

        /// <summary>
        /// Dispatches on the concrete expression type, testing operator, function, property and
        /// value expressions in that order, and forwards all three callbacks unchanged. Any other
        /// type throws NotSupportedException naming the type. parentItem is not checked here; the
        /// overload that handles the node checks it.
        /// </summary>
        internal void Visit(Expression instance, Item parentItem, Reference parentReference, Func<ReferenceType, Guid, string, Guid, Guid, Reference> getParentForExternalReference = default, Action<Expression, Item, Reference> onExpressionEnsured = default, Action<Expression, Item, Reference> ensureReferences = default)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (Mode == VisitorMode.GetReferences)
            {
                if (parentReference == null)
                {
                    throw new ArgumentNullException("parentReference");
                }
            }

            var logicalExpression = instance as OperatorExpression;
            if (logicalExpression != null)
            {
                this.Visit(logicalExpression, parentItem, parentReference, getParentForExternalReference, onExpressionEnsured, ensureReferences);
                return;
            }

            var functionExpression = instance as FunctionExpression;
            if (functionExpression != null)
            {
                this.Visit(functionExpression, parentItem, parentReference, getParentForExternalReference, onExpressionEnsured, ensureReferences);
                return;
            }

            var propertyExpression = instance as PropertyExpression;
            if (propertyExpression != null)
            {
                this.Visit(propertyExpression, parentItem, parentReference, getParentForExternalReference, onExpressionEnsured, ensureReferences);
                return;
            }

            var valueExpression = instance as ValueExpression;
            if (valueExpression != null)
            {
                this.Visit(valueExpression, parentItem, parentReference, getParentForExternalReference, onExpressionEnsured, ensureReferences);
                return;
            }

            throw new NotSupportedException(string.Format(Properties.Resources.ErrorUnsupportedType, instance.GetType().FullName));
        }

        /// <summary>
        /// Records an operator expression as an Expression reference named by its Operator text and
        /// visits each operand beneath it.
        /// </summary>
        private void Visit(OperatorExpression instance, Item parentItem, Reference parentReference, Func<ReferenceType, Guid, string, Guid, Guid, Reference> getParentForExternalReference = default, Action<Expression, Item, Reference> onExpressionEnsured = default, Action<Expression, Item, Reference> ensureReferences = default)
        {
            // Validation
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

            // Check or create the item and reference to be added, directly under the same parent as this expression
            Item currentItem;
            Reference currentReference;

            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.Expression,
                Guid.Empty,
                instance.Operator.ToString(),
                default,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            // The callback runs after this node's item is ensured but before its operands, so it
            // sees each parent before its children. The filter visit relies on this to resolve
            // property sources as they are reached.
            if (onExpressionEnsured != null)
            {
                onExpressionEnsured(instance, currentItem, currentReference);
            }

            // Each operand goes back through the dispatcher, so nested operators and functions
            // recurse to any depth with the same callbacks.
            foreach (var @operator in instance.Operands)
            {
                this.Visit(@operator, currentItem, currentReference, getParentForExternalReference, onExpressionEnsured, ensureReferences);
            }
        }

        /// <summary>
        /// Records a function expression named by its function name and visits its parameters
        /// beneath it. The parentReference check is left to the dispatcher that routes calls here.
        /// </summary>
        private void Visit(FunctionExpression instance, Item parentItem, Reference parentReference, Func<ReferenceType, Guid, string, Guid, Guid, Reference> getParentForExternalReference = default, Action<Expression, Item, Reference> onExpressionEnsured = default, Action<Expression, Item, Reference> ensureReferences = default)
        {
            // Validation
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            this.Reset(instance);

            // Check or create the item and reference to be added, directly under the same parent as this expression
            Item currentItem;
            Reference currentReference;

            // Handler functions get their own HandlerFunction reference type; every other function
            // is recorded as a generic Expression.
            this.EnsureCurrentItemAndReference(
                instance,
                instance is HandlerFunction ? ReferenceType.HandlerFunction : ReferenceType.Expression,
                Guid.Empty,
                instance.Name,
                default,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            // As with operators, the callback runs after the item is ensured and before any
            // parameter is visited.
            if (onExpressionEnsured != null)
            {
                onExpressionEnsured(instance, currentItem, currentReference);
            }

            // Parameters are visited in order through the dispatcher, each under this function's
            // item and reference.
            foreach (var parameter in instance.Parameters)
            {
                this.Visit(parameter, currentItem, currentReference, getParentForExternalReference, onExpressionEnsured, ensureReferences);
            }
        }
    }
}
