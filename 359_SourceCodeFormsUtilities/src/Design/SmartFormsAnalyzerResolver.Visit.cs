/*
 * Walks authored SmartForms objects recursively: layouts and sections, validation groups and their
 * controls, control expressions, filters, sorters and expression trees. Each typed Visit checks
 * its arguments, calls Reset on the instance and then EnsureCurrentItemAndReference. The item and
 * reference it gets back become the parent for that object's children. Where an object fails its
 * own validation, AnnotateParent marks its reference as Error and the visit does not go below it.
 * In GetReferences mode, visitors for validation-group controls and sorters register outward
 * references whose accessors and Rebind/Unbind delegates write back into the authored object.
 * Expressions are dispatched by runtime type, and optional callbacks are threaded unchanged down
 * the whole tree.
 */
namespace SourceCode.Forms.Utilities.Design
{
    using Property = SourceCode.Forms.Authoring.Property;
    using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;

    using System;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Authoring.Eventing;
    using SourceCode.Forms.Authoring.Filters;
    using SourceCode.Framework;

    public partial class SmartFormsAnalyzerResolver
    {
        #region Layout

        /// <summary>
        /// Registers a section layout as a Layout reference, using its own Guid and its LayoutType
        /// text as the display name, then visits each section beneath it. parentReference may be
        /// null outside GetReferences mode, which is why that check depends on Mode.
        /// </summary>
        private void Visit(
            SectionLayout instance,
            Item parentItem,
            Reference parentReference)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            if (this.Mode == VisitorMode.GetReferences &&
                parentReference == null)
            {
                throw new ArgumentNullException("parentReference");
            }

            // Reset is called before anything is ensured or recorded for this instance, matching
            // the order every typed Visit here uses.
            this.Reset(instance);

            Item currentItem;
            Reference currentReference;

            // No reference name is given; the layout type text is the only label. currentItem and
            // currentReference come back as out values and are used only as the parent for the
            // sections.
            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.Layout,
                instance.Guid,
                null,
                instance.LayoutType.ToString(),
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            // The Section overload visits a nested layout when a section has one, so these two
            // overloads recurse as deep as the authored layout nests.
            foreach (Section section in instance.Sections)
            {
                this.Visit(section, currentItem, currentReference);
            }
        }

        /// <summary>
        /// Registers a section as a LayoutItem reference labelled by its SectionType, then descends
        /// into its nested layout, if any.
        /// </summary>
        private void Visit(
            Section instance,
            Item parentItem,
            Reference parentReference)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            if (this.Mode == VisitorMode.GetReferences &&
                parentReference == null)
            {
                throw new ArgumentNullException("parentReference");
            }

            this.Reset(instance);

            Item currentItem;
            Reference currentReference;

            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.LayoutItem,
                instance.Guid,
                null,
                instance.SectionType.ToString(),
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            // A section with no layout is a leaf, and the walk stops here for that branch.
            if (instance.Layout != null)
            {
                this.Visit(instance.Layout, currentItem, currentReference);
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks that a validation group is named and registers it. If it has no error, the visit
        /// then covers its conditions and then its member controls, each with the group as parent.
        /// </summary>
        private void Visit(
            ValidationGroup instance,
            Item parentItem,
            Reference parentReference)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            if (this.Mode == VisitorMode.GetReferences &&
                parentReference == null)
            {
                throw new ArgumentNullException("parentReference");
            }

            this.Reset(instance);

            // A null or empty name is recorded as an Error state plus a message on the group's own
            // Validation, not thrown. The reference is still ensured below so the error has
            // something to attach to.
            if (string.IsNullOrEmpty(instance.Name))
            {
                string message = BuildValidationErrorMessage(
                    NAME,
                    VALIDATION_REQUIRED_TOKEN);

                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(message);
            }

            Item currentItem;
            Reference currentReference;

            // The group's name is used as the reference name and no display name is given.
            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.ValidationGroup,
                instance.Guid,
                instance.Name,
                null,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            // Status is checked only after the item and reference exist, so an invalid group still
            // appears in the results, marked Error. Its conditions and controls are then skipped
            // entirely.
            if (instance.Validation.Status == ValidationStatus.Error)
            {
                this.AnnotateParent(
                    currentReference,
                    ReferenceStatus.Error,
                    currentItem);
                return;
            }

            // Conditions are typed as LogicalExpression but cast to OperatorExpression, so an
            // entry of any other runtime type raises InvalidCastException here.
            foreach (LogicalExpression operatorExpression in instance.Conditions)
            {
                this.Visit(
                    (OperatorExpression)operatorExpression,
                    currentItem,
                    currentReference);
            }

            foreach (ValidationGroupControl control in instance.Controls)
            {
                this.Visit(
                    control,
                    currentItem,
                    currentReference);
            }
        }

        /// <summary>
        /// Handles one control entry of a validation group. It checks that a control is identified,
        /// registers the entry and, when references are being collected, links it to the target
        /// control. It then visits its conditions.
        /// </summary>
        private void Visit(
            ValidationGroupControl instance,
            Item parentItem,
            Reference parentReference)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            if (this.Mode == VisitorMode.GetReferences &&
                parentReference == null)
            {
                throw new ArgumentNullException("parentReference");
            }

            this.Reset(instance);

            // ControlGuid is a nullable Guid. A null value does not equal Guid.Empty, so only an
            // explicitly empty Guid is reported as a missing ControlGuid here.
            if (instance.ControlGuid.Equals(Guid.Empty))
            {
                string message = BuildValidationErrorMessage(
                    @"ControlGuid",
                    VALIDATION_REQUIRED_TOKEN);

                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(message);
            }

            Item currentItem;
            Reference currentReference;

            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.ValidationGroupControl,
                instance.Guid,
                null,
                null,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            // As with groups, an entry with errors is annotated and its link and conditions are
            // skipped.
            if (instance.Validation.Status == ValidationStatus.Error)
            {
                this.AnnotateParent(
                    currentReference,
                    ReferenceStatus.Error,
                    currentItem);
                return;
            }

            // The outward link to the control is built only when collecting references; other
            // modes go straight to the conditions.
            if (this.Mode == VisitorMode.GetReferences)
            {
                // Both the null check and the empty check must pass, which keeps the .Value calls
                // below from throwing.
                if (instance.ControlGuid != null)
                {
                    if (!instance.ControlGuid.Equals(Guid.Empty))
                    {
                        // When InstanceGuid is empty, the control reference is placed under the
                        // root of the current reference. When InstanceGuid is set, rootReference
                        // is null and the InstanceGuid is passed to EnsureReference instead.
                        Reference rootReference = instance.InstanceGuid == Guid.Empty ?
                            currentReference.Root : null;

                        // The target control is identified by ControlGuid, ControlName and
                        // ControlDisplayName. The returned reference is then given accessors that
                        // point back at this entry.
                        var controlReference = this.EnsureReference(
                            SFReferenceAs.ValidationGroupControlControl,
                            rootReference,
                            currentItem,
                            Guid.Empty,
                            instance.InstanceGuid,
                            ReferenceType.Control,
                            instance.ControlGuid.Value,
                            instance.ControlName,
                            instance.ControlDisplayName);

                        // These accessors read and write the entry's properties when invoked, so a
                        // change made through the reference lands directly on the authored
                        // ValidationGroupControl.
                        controlReference.GuidReference = new Accessor<Guid>(
                            () => instance.ControlGuid.Value,
                            value => instance.ControlGuid = value);

                        controlReference.NameReference = new Accessor<string>(
                            () => instance.ControlName,
                            value => instance.ControlName = value);

                        controlReference.DisplayNameReference = new Accessor<string>(
                            () => instance.ControlDisplayName,
                            value => instance.ControlDisplayName = value);

                        // Rebind copies Guid, Name and DisplayName from the new target onto the
                        // entry.
                        controlReference.Rebind = to =>
                        {
                            instance.ControlGuid = to.Guid;
                            instance.ControlName = to.Name;
                            instance.ControlDisplayName = to.DisplayName;
                        };

                        // Unbind clears all three values and resets the guid to Guid.Empty, which
                        // this method reports as a missing ControlGuid if the entry is visited
                        // again.
                        controlReference.Unbind = () =>
                        {
                            instance.ControlGuid = Guid.Empty;
                            instance.ControlName = null;
                            instance.ControlDisplayName = null;
                        };
                    }
                }
            }

            // Conditions are visited in every mode, with the control entry as their parent.
            foreach (LogicalExpression expression in instance.Conditions)
            {
                this.Visit(
                    (OperatorExpression)expression,
                    currentItem,
                    currentReference);
            }
        }

        #endregion

        #region Control Expression

        /// <summary>
        /// Registers a control expression under its name and display name. A missing name is
        /// recorded as a validation error. If the expression is valid, the visit continues into the
        /// wrapped expression through the expression dispatcher.
        /// </summary>
        private void Visit(
            ControlExpression instance,
            Item parentItem,
            Reference parentReference)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            if (this.Mode == VisitorMode.GetReferences &&
                parentReference == null)
            {
                throw new ArgumentNullException("parentReference");
            }

            this.Reset(instance);

            if (string.IsNullOrEmpty(instance.Name))
            {
                string message = BuildValidationErrorMessage(
                    NAME,
                    VALIDATION_REQUIRED_TOKEN);

                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(message);
            }

            Item currentItem;
            Reference currentReference;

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

            // An invalid control expression is annotated as Error, and its inner expression is not
            // visited.
            if (instance.Validation.Status == ValidationStatus.Error)
            {
                this.AnnotateParent(
                    currentReference,
                    ReferenceStatus.Error,
                    currentItem);
                return;
            }

            // The wrapped expression is optional; without one, the control expression is a leaf.
            if (instance.Expression != null)
            {
                this.Visit(
                    instance.Expression,
                    currentItem,
                    currentReference);
            }
        }

        #endregion

        #region Filter

        /// <summary>
        /// Registers a filter under the fixed FILTER_PROPERTY_NAME with an empty Guid and walks its
        /// expression tree. The six trailing references are not used directly. They are captured by
        /// the callback below and forwarded for every property expression the walk reaches.
        /// </summary>
        private void Visit(
            Filter instance,
            Item parentItem,
            Reference parentReference,
            Reference objectReference,
            Reference methodReference,
            Reference formReference,
            Reference viewReference,
            Reference controlReference,
            Reference processReference)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            if (this.Mode == VisitorMode.GetReferences &&
                parentReference == null)
            {
                throw new ArgumentNullException("parentReference");
            }

            this.Reset(instance);

            Item currentItem;
            Reference currentReference;

            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.Filter,
                Guid.Empty,
                FILTER_PROPERTY_NAME,
                null,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            if (instance.Expression != null)
            {
                // The two nulls leave getParentForExternalReference and onExpressionEnsured unset,
                // and the lambda becomes ensureReferences. The operator and function overloads
                // here only pass that callback further down.
                this.Visit(
                    instance.Expression,
                    currentItem,
                    currentReference,
                    null,
                    null,
                    (expression, expressionItem, expressionReference) =>
                    {
                        // Only property expressions receive a source reference; the callback
                        // ignores every other expression kind.
                        PropertyExpression propertyExpression = expression as PropertyExpression;

                        if (propertyExpression != null)
                        {
                            // The property expression's SourceType decides the ReferenceType. The
                            // six context references captured from the filter call are passed on
                            // unchanged, and the leading false is the first argument
                            // EnsureSourceReference takes.
                            ReferenceType referenceType = GetReferenceType(
                                propertyExpression.SourceType);

                            SFReferenceAs referenceAs = SFReferenceAs.PropertyExpressionSource;

                            this.EnsureSourceReference<PropertyExpressionSourceType>(
                                false,
                                propertyExpression,
                                expressionItem,
                                expressionReference,
                                referenceAs,
                                referenceType,
                                objectReference,
                                methodReference,
                                formReference,
                                viewReference,
                                controlReference,
                                processReference);
                        }
                    });
            }
        }

        /// <summary>
        /// Registers a sorter as an Order reference under ORDER_PROPERTY_NAME with an empty Guid,
        /// and requires a SourceID. When collecting references for something other than error
        /// analysis, it links the sort source to a method return under methodReference.
        /// </summary>
        private void Visit(
            Sorter instance,
            Item parentItem,
            Reference parentReference,
            Reference methodReference)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            if (this.Mode == VisitorMode.GetReferences &&
                parentReference == null)
            {
                throw new ArgumentNullException("parentReference");
            }

            this.Reset(instance);

            // A null or empty SourceID is recorded as an error, and the reference is still ensured
            // so the error can be annotated on it.
            if (string.IsNullOrEmpty(instance.SourceID))
            {
                string message = BuildValidationErrorMessage(
                    @"SourceID",
                    VALIDATION_REQUIRED_TOKEN);

                instance.Validation.AddState(ValidationStatus.Error);
                instance.Validation.AddMessage(message);
            }

            Item currentItem;
            Reference currentReference;

            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.Order,
                Guid.Empty,
                ORDER_PROPERTY_NAME,
                null,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            if (instance.Validation.Status == ValidationStatus.Error)
            {
                this.AnnotateParent(
                    currentReference,
                    ReferenceStatus.Error,
                    currentItem);
                return;
            }

            // The source link is built only when collecting references and not during error
            // analysis; in every other case the sorter ends here.
            if (this.Mode == VisitorMode.GetReferences &&
                !this.Analyzer.IsErrorAnalysis)
            {
                bool hasGuid = false;
                Guid id;
                string name;

                // SourceID can hold either a Guid or a plain name. If SourceID parses as a Guid,
                // that Guid identifies the source and SourceName supplies the name. If SourceID is
                // a plain name such as "Total", then "Total" itself becomes the reference name.
                if (GuidHelper.TryParse(instance.SourceID, out id))
                {
                    hasGuid = true;
                    name = instance.SourceName;
                }
                else
                {
                    name = instance.SourceID;
                }

                // The source is registered as an ObjectMethodReturn under methodReference, with
                // the parsed id, the chosen name and the sorter's display name.
                var sourceReference = this.EnsureReference(
                    SFReferenceAs.SorterSource,
                    methodReference,
                    currentItem,
                    Guid.Empty,
                    Guid.Empty,
                    ReferenceType.ObjectMethodReturn,
                    id,
                    name,
                    instance.SourceDisplayName);

                if (hasGuid)
                {
                    // A Guid accessor is attached only for Guid-based sources. Its getter
                    // re-parses SourceID with the Guid constructor each time, and its setter
                    // stores the Guid's string form back into SourceID.
                    sourceReference.GuidReference = new Accessor<Guid>(
                        () => new Guid(instance.SourceID),
                        value => instance.SourceID = value.ToString());

                    sourceReference.NameReference = new Accessor<string>(
                        () => instance.SourceName,
                        value => instance.SourceName = value);
                }
                else
                {
                    // For name-based sources the name lives in SourceID, so setting it writes both
                    // SourceID and SourceName and keeps the two equal.
                    sourceReference.NameReference = new Accessor<string>(
                        () => instance.SourceID,
                        value =>
                        {
                            instance.SourceID = value;
                            instance.SourceName = value;
                        });
                }

                sourceReference.DisplayNameReference = new Accessor<string>(
                    () => instance.SourceDisplayName,
                    value => instance.SourceDisplayName = value);

                // Rebind stores the target's name, not its Guid, in SourceID, so a rebound sorter
                // becomes name-based on the next visit.
                sourceReference.Rebind = to =>
                {
                    instance.SourceID = to.Name;
                    instance.SourceName = to.Name;
                    instance.SourceDisplayName = to.DisplayName;
                };

                // Unbind nulls all three properties, which the SourceID check above reports as
                // missing if the sorter is visited again.
                sourceReference.Unbind = () =>
                {
                    instance.SourceID = null;
                    instance.SourceName = null;
                    instance.SourceDisplayName = null;
                };
            }
        }

        #endregion

        #region Expression

        /// <summary>
        /// Dispatches an expression to the overload for its runtime type: operator, function,
        /// property or value. All three callbacks are forwarded unchanged. The first matching type
        /// wins and returns. Any other expression type raises NotSupportedException naming its full
        /// type. This method does not check parentItem; the typed overloads do.
        /// </summary>
        internal void Visit(
            Expression instance,
            Item parentItem,
            Reference parentReference,
            Func<ReferenceType, Guid, string, Guid, Guid, Reference> getParentForExternalReference = null,
            Action<Expression, Item, Reference> onExpressionEnsured = null,
            Action<Expression, Item, Reference> ensureReferences = null)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (this.Mode == VisitorMode.GetReferences &&
                parentReference == null)
            {
                throw new ArgumentNullException("parentReference");
            }

            // The as-casts are tried in a fixed order. An instance matching more than one type is
            // handled by the first overload that matches.
            OperatorExpression operatorExpression = instance as OperatorExpression;

            if (operatorExpression != null)
            {
                this.Visit(
                    operatorExpression,
                    parentItem,
                    parentReference,
                    getParentForExternalReference,
                    onExpressionEnsured,
                    ensureReferences);
                return;
            }

            FunctionExpression functionExpression = instance as FunctionExpression;

            if (functionExpression != null)
            {
                this.Visit(
                    functionExpression,
                    parentItem,
                    parentReference,
                    getParentForExternalReference,
                    onExpressionEnsured,
                    ensureReferences);
                return;
            }

            PropertyExpression propertyExpression = instance as PropertyExpression;

            if (propertyExpression != null)
            {
                this.Visit(
                    propertyExpression,
                    parentItem,
                    parentReference,
                    getParentForExternalReference,
                    onExpressionEnsured,
                    ensureReferences);
                return;
            }

            ValueExpression valueExpression = instance as ValueExpression;

            if (valueExpression != null)
            {
                this.Visit(
                    valueExpression,
                    parentItem,
                    parentReference,
                    getParentForExternalReference,
                    onExpressionEnsured,
                    ensureReferences);
                return;
            }

            // Reached only when none of the four casts matched; the message is built from the
            // ErrorUnsupportedType resource and the instance's full type name.
            throw new NotSupportedException(
                string.Format(
                    SourceCode.Forms.Utilities.Properties.Resources.ErrorUnsupportedType,
                    instance.GetType().FullName));
        }

        /// <summary>
        /// Registers an operator expression as an Expression with an empty Guid, named by its
        /// Operator value. It then visits each operand beneath it.
        /// </summary>
        private void Visit(
            OperatorExpression instance,
            Item parentItem,
            Reference parentReference,
            Func<ReferenceType, Guid, string, Guid, Guid, Reference> getParentForExternalReference = null,
            Action<Expression, Item, Reference> onExpressionEnsured = null,
            Action<Expression, Item, Reference> ensureReferences = null)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (parentItem == null)
            {
                throw new ArgumentNullException("parentItem");
            }

            if (this.Mode == VisitorMode.GetReferences &&
                parentReference == null)
            {
                throw new ArgumentNullException("parentReference");
            }

            this.Reset(instance);

            Item currentItem;
            Reference currentReference;

            this.EnsureCurrentItemAndReference(
                instance,
                ReferenceType.Expression,
                Guid.Empty,
                instance.Operator.ToString(),
                null,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            // onExpressionEnsured fires after this node's reference exists but before any operand
            // is visited, so callers see each parent before its children.
            if (onExpressionEnsured != null)
            {
                onExpressionEnsured(instance, currentItem, currentReference);
            }

            // Operands go back through the dispatcher with the same callbacks, so nested
            // operators, functions and leaves at any depth get identical treatment.
            foreach (Expression operand in instance.Operands)
            {
                this.Visit(
                    operand,
                    currentItem,
                    currentReference,
                    getParentForExternalReference,
                    onExpressionEnsured,
                    ensureReferences);
            }
        }

        /// <summary>
        /// Registers a function expression by name and visits its parameters beneath it, firing
        /// onExpressionEnsured for this node before any parameter.
        /// </summary>
        private void Visit(
            FunctionExpression instance,
            Item parentItem,
            Reference parentReference,
            Func<ReferenceType, Guid, string, Guid, Guid, Reference> getParentForExternalReference = null,
            Action<Expression, Item, Reference> onExpressionEnsured = null,
            Action<Expression, Item, Reference> ensureReferences = null)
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

            // A HandlerFunction instance is registered as ReferenceType.HandlerFunction, and any
            // other function as a plain Expression.
            ReferenceType referenceType = instance is HandlerFunction ? ReferenceType.HandlerFunction : ReferenceType.Expression;

            Item currentItem;
            Reference currentReference;

            this.EnsureCurrentItemAndReference(
                instance,
                referenceType,
                Guid.Empty,
                instance.Name,
                null,
                parentItem,
                parentReference,
                out currentItem,
                out currentReference);

            if (onExpressionEnsured != null)
            {
                onExpressionEnsured(instance, currentItem, currentReference);
            }

            // Parameters are visited through the dispatcher like operands, carrying the same three
            // callbacks down to their own children.
            foreach (Expression parameter in instance.Parameters)
            {
                this.Visit(
                    parameter,
                    currentItem,
                    currentReference,
                    getParentForExternalReference,
                    onExpressionEnsured,
                    ensureReferences);
            }
        }

        #endregion
    }
}
