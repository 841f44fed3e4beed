/*
 * Builds the reference list of a filter expression tree, and in the other direction rewrites the
 * tree's source IDs and names from the references already resolved in a root ComplexType. Generate
 * and ApplyChanges both dispatch on the runtime expression type. Function, operator and value
 * expressions pass their child collections to the imported collection factory. Property
 * expressions do the real work through the imported find-reference service, with the branch chosen
 * by the expression's source type. Both imported services must be composed before any call, and
 * every public Generate and ApplyChanges overload throws ObjectDisposedException once Dispose has
 * run.
 */
using System;
using System.ComponentModel.Composition;

using System.Linq;

using Core = SourceCode.ComponentModel;
using Fm = SourceCode.Forms.Management;
using Fa = SourceCode.Forms.Authoring;
using SourceCode.ComponentModel;
using SourceCode.Logging;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    /// <summary>
    /// MEF export under IFiltersExpressionFactory; the type switches below handle four Expression
    /// subclasses and reject any other.
    /// </summary>
    [Export(typeof(IFiltersExpressionFactory))]
    public class FiltersExpressionFactory : BaseFactory<Fa.Filters.Expression>, IFiltersExpressionFactory
    {
        #region Variables

        /// <summary>
        /// Filled by MEF composition, null before that and cleared again by Dispose; every
        /// reference lookup and reverse lookup in the property-expression paths goes through it.
        /// </summary>
        [Import(typeof(IFormsFindReference))]
        private IFormsFindReference _findReference = null;

        /// <summary>
        /// Receives the child expression collections (function parameters, operator operands, value
        /// items); null before composition and after Dispose, like the find-reference service.
        /// </summary>
        [Import(typeof(IFiltersExpressionCollectionFactory))]
        private IFiltersExpressionCollectionFactory _expressionsFactory = null;

        /// <summary>
        /// Set once by Dispose; each public Generate and ApplyChanges overload tests it before
        /// doing anything else.
        /// </summary>
        private bool disposed;
        #endregion

        #region Generate

        /// <summary>
        /// Base-factory entry point: validates, then delegates to the container-aware overload with
        /// no container, so GetField can only use the expression's own Container.
        /// </summary>
        public override void Generate(Fa.Filters.Expression instance, Core.GetItemOptions options, ref Core.GetItemResult itemResult)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (itemResult == null)
                throw new ArgumentNullException("itemResult");

            Generate(instance, options, ref itemResult, null);
        }

        /// <summary>
        /// Type switch tested in the order FunctionExpression, OperatorExpression,
        /// PropertyExpression, ValueExpression, so the first matching test wins; any other subtype
        /// throws NotImplementedException naming its runtime type. A null instance is accepted and
        /// adds nothing. The container is forwarded unchanged so that Field lookups further down
        /// can fall back to it.
        /// </summary>
        public void Generate(Fa.Filters.Expression instance, Core.GetItemOptions options, ref Core.GetItemResult itemResult, SourceCode.Framework.PersistableObject container)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (itemResult == null)
                throw new ArgumentNullException("itemResult");

            if (instance != null)
            {
                if (instance is Fa.Filters.FunctionExpression functionExpression)
                {
                    this.Generate(functionExpression, options, ref itemResult, container);
                }
                else if (instance is Fa.Filters.OperatorExpression operatorExpression)
                {
                    this.Generate(operatorExpression, options, ref itemResult, container);
                }
                else if (instance is Fa.Filters.PropertyExpression propertyExpression)
                {
                    this.Generate(propertyExpression, options, ref itemResult, container);
                }
                else if (instance is Fa.Filters.ValueExpression valueExpression)
                {
                    this.Generate(valueExpression, options, ref itemResult, container);
                }
                else
                {
                    throw new NotImplementedException(string.Format("Expression: {0}", instance.GetType().ToString()));
                }
            }
        }

        /// <summary>
        /// Function expressions add no references of their own; their Parameters go to the
        /// collection factory with the same options and result, and the container is not passed on.
        /// </summary>
        public void Generate(Fa.Filters.FunctionExpression instance, Core.GetItemOptions options, ref Core.GetItemResult itemResult, SourceCode.Framework.PersistableObject container)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (itemResult == null)
                throw new ArgumentNullException("itemResult");

            if (instance != null)
            {
                this._expressionsFactory.Generate(instance.Parameters, options, ref itemResult);
            }
        }

        /// <summary>
        /// Same pattern as function expressions, applied to Operands.
        /// </summary>
        public void Generate(Fa.Filters.OperatorExpression instance, Core.GetItemOptions options, ref Core.GetItemResult itemResult, SourceCode.Framework.PersistableObject container)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (itemResult == null)
                throw new ArgumentNullException("itemResult");

            if (instance != null)
            {
                this._expressionsFactory.Generate(instance.Operands, options, ref itemResult);
            }
        }

        /// <summary>
        /// References are collected only when options contain IsReferences. Each source type below
        /// adds at most one reference, except a workflow activity expression, which adds one for
        /// its compared value and one for its process fact, and may also match one of the later
        /// source types.
        /// </summary>
        public void Generate(Fa.Filters.PropertyExpression instance, Core.GetItemOptions options, ref Core.GetItemResult itemResult, SourceCode.Framework.PersistableObject container)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (itemResult == null)
                throw new ArgumentNullException("itemResult");

            // Unlike the other Generate overloads, this one also requires options, because every
            // branch below calls options.Contains.
            if (options == null)
                throw new ArgumentNullException("options");

            if (instance != null)
            {
                // When both a compared FullName value and a process fact SourceID exist, an
                // activity reference is added for each of them.
                if ((options.Contains(GetOptionFlags.IsReferences)) && (instance.IsWorkflowActivityExpression()))
                {
                    // Holds only the process-fact reference; the compared-value reference is added
                    // at once, so when both exist the value reference comes first. Example: for a
                    // ProcessFact expression whose SourceID is FullName and which is compared in
                    // an Equals to a value, both lookups run and two references are added.
                    Core.TypeRef typeRef = null;

                    Fa.Filters.ValueExpression valueExpression = GetWorkflowActivityValueExpression(instance);
                    if (valueExpression != null && valueExpression.Value != null)
                    {
                        // The compared value is converted to string and looked up as a process
                        // activity; a null lookup result adds nothing.
                        Core.TypeRef valueTypeRef = this._findReference.FindReferenceProcessActivity(valueExpression.Value.TryConvert<string>(), options, FindOptionFlags.ConstructDummyIfNotFound);
                        if (valueTypeRef != null)
                        {
                            itemResult.AddReference(valueTypeRef);
                        }
                    }

                    // The helper returns this same instance when it is a ProcessFact expression
                    // with a non-empty SourceID, and otherwise null.
                    Fa.Filters.PropertyExpression propertyExpression = GetWorkflowActivityPropertyExpression(instance);
                    if (propertyExpression != null)
                    {
                        if (!string.IsNullOrEmpty(propertyExpression.SourceID))
                        {
                            typeRef = this._findReference.FindReferenceProcessActivity(propertyExpression.SourceID, options, FindOptionFlags.ConstructDummyIfNotFound);
                        }
                    }

                    if (typeRef != null)
                    {
                        itemResult.AddReference(typeRef);
                    }
                }
                // SourceID must be GUID text here; Guid.Parse throws FormatException otherwise,
                // and the exception leaves Generate.
                if ((options.Contains(GetOptionFlags.IsReferences)) && (instance.SourceType == Fa.Filters.PropertyExpressionSourceType.EnvironmentField))
                {
                    Core.PropertyRef propertyRef = this._findReference.FindReferenceEnvironmentField(Guid.Parse(instance.SourceID), options, FindOptionFlags.ConstructDummyIfNotFound);
                    if (propertyRef != null)
                    {
                        itemResult.AddReference(propertyRef);
                    }
                }
                // Only fields whose source is a SmartObject produce a reference: the SmartObject
                // is found by the source GUID, its owning TypeRef is taken, and the property named
                // by SourceID is looked up under that type.
                if ((options.Contains(GetOptionFlags.IsReferences)) && (instance.SourceType == Fa.Filters.PropertyExpressionSourceType.Field))
                {
                    // GetField can return null, for example when the control's field name differs
                    // and no view source has that name; then this branch adds nothing.
                    Fa.Field field = this.GetField(instance, container);

                    if (field != null)
                    {
                        if (field.Source != null)
                        {
                            if (field.Source.SourceType == Fa.ViewSourceType.SmartObject)
                            {
                                // This lookup passes no find flags, and a null result skips the
                                // reference; Guid.Parse throws if the field source ID is not GUID
                                // text.
                                Core.PropertyRef sourcePropertyRef = this._findReference.FindReferenceSmartObject(Guid.Parse(field.Source.SourceID), options);
                                if (sourcePropertyRef != null)
                                {
                                    // The property lookup needs the owning TypeRef, taken from the
                                    // SmartObject reference through FindParentTargetOfType; if
                                    // none is found, no reference is added.
                                    Core.TypeRef propertyValueTypeRef = sourcePropertyRef.FindParentTargetOfType<TypeRef>();
                                    if ((propertyValueTypeRef != null))
                                    {
                                        Core.PropertyRef sourceRef = this._findReference.FindReferenceSmartObjectProperty(propertyValueTypeRef, instance.SourceID, null, options, FindOptionFlags.ConstructDummyIfNotFound, instance.SourceDisplayName);
                                        if (sourceRef != null)
                                        {
                                            itemResult.AddReference(sourceRef);
                                        }
                                    }

                                }
                            }

                        }
                    }
                }
                if ((options.Contains(GetOptionFlags.IsReferences)) && (instance.SourceType == Fa.Filters.PropertyExpressionSourceType.FormDataItems))
                {
                    // itemResult.Result is cast to ComplexType for TryParseGuid, so here it must
                    // be null or a ComplexType, or the cast throws InvalidCastException.
                    System.Guid fieldId = TryParseGuid((Core.ComplexType)itemResult.Result, instance, "Generate(SF.Filters.PropertyExpression instance, GetItemOptions options, ref GetItemResult itemResult, SourceCode.Framework.PersistableObject container)", "SourceID", instance.SourceID);
                    Tuple<Guid, FormsArtifactType> artifactTypeAndGuid = null;
                    // The nearest Condition container decides below whether a source artifact is
                    // looked up at all.
                    Fa.Eventing.Condition condition = instance.FindContainerOfType<Fa.Eventing.Condition>();

                    //Only set the source form if the condition isn't part of a reference or if it's not inherited.
                    //If it's inherited from a reference then it's SubFormGuid is populated during purse engine for value reference
                    if (instance.SourceSubFormGuid.Equals(Guid.Empty) && instance.SourceInstanceGuid.Equals(Guid.Empty)
                        && condition != null && condition.IsReference && condition.IsInherited)
                    {
                        //set the source form to null so all controls can be found
                    }
                    else
                    {
                        // Reached unless both source GUIDs are empty and the Condition is an
                        // inherited reference; in that excluded case the tuple stays null and this
                        // block adds no control reference.
                        artifactTypeAndGuid = _findReference.FindSourceArtifactTypeAndGuid(instance, instance.SourceSubFormGuid, instance.SourceInstanceGuid);
                    }

                    // Item1 is the artifact GUID and Item2 its kind. View selects a view-control
                    // lookup and Form a form-control lookup, both keyed by the field GUID and
                    // given the source name and display name.
                    if(artifactTypeAndGuid != null)
                    {
                        Core.PropertyRef propertyRef = null;
                        if (artifactTypeAndGuid.Item2 == FormsArtifactType.View)
                        {
                            propertyRef = this._findReference.FindReferenceViewControl(artifactTypeAndGuid.Item1, fieldId, options, FindOptionFlags.ConstructDummyIfNotFound, instance.SourceName, instance.SourceDisplayName);
                        }
                        else if (artifactTypeAndGuid.Item2 == FormsArtifactType.Form)
                        {
                            propertyRef = this._findReference.FindReferenceFormControl(artifactTypeAndGuid.Item1, fieldId, options, FindOptionFlags.ConstructDummyIfNotFound, instance.SourceName, instance.SourceDisplayName);
                        }
                        itemResult.AddReference(propertyRef);
                    }
                }


                // The Source can either be a Form Parameter or View Parameter
                if ((options.Contains(GetOptionFlags.IsReferences)))
                {
                    // The parameter lookup follows the resolved artifact's kind, not the
                    // SourceType, so a ViewParameter expression whose artifact resolves to a Form
                    // is looked up as a form parameter.
                    if ((instance.SourceType == Fa.Filters.PropertyExpressionSourceType.FormParameter) || (instance.SourceType == Fa.Filters.PropertyExpressionSourceType.ViewParameter))
                    {
                        Tuple<Guid, FormsArtifactType> artifactTypeAndGuid = null;
                        // Same inherited-reference exclusion as the FormDataItems branch: with
                        // both source GUIDs empty inside an inherited reference Condition, no
                        // parameter reference is added.
                        Fa.Eventing.Condition condition = instance.FindContainerOfType<Fa.Eventing.Condition>();

                        //Only set the source form if the condition isn't part of a reference or if it's not inherited.
                        //If it's inherited from a reference then it's SubFormGuid is populated during purse engine for value reference
                        if (instance.SourceSubFormGuid.Equals(Guid.Empty) && instance.SourceInstanceGuid.Equals(Guid.Empty)
                            && condition != null && condition.IsReference && condition.IsInherited)
                        {
                            //set the source form to null so all controls can be found
                        }
                        else
                        {
                            artifactTypeAndGuid = _findReference.FindSourceArtifactTypeAndGuid(instance, instance.SourceSubFormGuid, instance.SourceInstanceGuid);
                        }

                        if (artifactTypeAndGuid != null)
                        {
                            Guid parameterId = Guid.Empty;
                            Core.PropertyRef sourceRef = null;

                            if (artifactTypeAndGuid.Item2 == FormsArtifactType.Form)
                            {
                                // SourceID may be GUID text or a parameter name. GUID text uses
                                // the Guid overload; anything else, such as a plain name, uses the
                                // string overload.
                                if (Guid.TryParse(instance.SourceID, out parameterId))
                                {
                                    sourceRef = this._findReference.FindReferenceFormParameter(artifactTypeAndGuid.Item1, parameterId, options, FindOptionFlags.ConstructDummyIfNotFound);
                                }
                                else
                                {
                                    sourceRef = this._findReference.FindReferenceFormParameter(artifactTypeAndGuid.Item1, instance.SourceID, options, FindOptionFlags.ConstructDummyIfNotFound);
                                }
                            }
                            else if (artifactTypeAndGuid.Item2 == FormsArtifactType.View)
                            {
                                // Same GUID-or-name split, for view parameters.
                                if (Guid.TryParse(instance.SourceID, out parameterId))
                                {
                                    sourceRef = this._findReference.FindReferenceViewParameter(artifactTypeAndGuid.Item1, parameterId, options, FindOptionFlags.ConstructDummyIfNotFound);
                                }
                                else
                                {
                                    sourceRef = this._findReference.FindReferenceViewParameter(artifactTypeAndGuid.Item1, instance.SourceID, options, FindOptionFlags.ConstructDummyIfNotFound);
                                }
                            }
                            itemResult.AddReference(sourceRef);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Value expressions add references only through their Items; a null instance or null Items
        /// adds nothing.
        /// </summary>
        public void Generate(Fa.Filters.ValueExpression instance, Core.GetItemOptions options, ref Core.GetItemResult itemResult, SourceCode.Framework.PersistableObject container)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (itemResult == null)
                throw new ArgumentNullException("itemResult");

            if ((instance != null) && (instance.Items != null))
            {
                this._expressionsFactory.Generate(instance.Items, options, ref itemResult);
            }
        }

        #endregion

        #region ApplyChanges

        /// <summary>
        /// Base-class entry point for the reverse direction; it forwards with no container, so
        /// Field sources can only use the expression's own Container.
        /// </summary>
        public override void ApplyChanges(Core.ComplexType rootComplexType, Fa.Filters.Expression instance)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            ApplyChanges(rootComplexType, instance, null);
        }

        /// <summary>
        /// Same type switch and NotImplementedException fallback as Generate. rootComplexType is
        /// checked for null only in the PropertyExpression overload.
        /// </summary>
        public void ApplyChanges(Core.ComplexType rootComplexType, Fa.Filters.Expression instance, SourceCode.Framework.PersistableObject container)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                if (instance is Fa.Filters.FunctionExpression functionExpression)
                {
                    this.ApplyChanges(rootComplexType, functionExpression, container);
                }
                else if (instance is Fa.Filters.OperatorExpression operatorExpression)
                {
                    this.ApplyChanges(rootComplexType, operatorExpression, container);
                }
                else if (instance is Fa.Filters.PropertyExpression propertyExpression)
                {
                    this.ApplyChanges(rootComplexType, propertyExpression, container);
                }
                else if (instance is Fa.Filters.ValueExpression valueExpression)
                {
                    this.ApplyChanges(rootComplexType, valueExpression, container);
                }
                else
                {
                    throw new NotImplementedException(string.Format("Expression: {0}", instance.GetType().ToString()));
                }
            }
        }

        /// <summary>
        /// Pushes the reverse mapping down to Parameters through the collection factory.
        /// </summary>
        public void ApplyChanges(Core.ComplexType rootComplexType, Fa.Filters.FunctionExpression instance, SourceCode.Framework.PersistableObject container)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                this._expressionsFactory.ApplyChanges(rootComplexType, instance.Parameters);
            }
        }

        /// <summary>
        /// Same, applied to Operands.
        /// </summary>
        public void ApplyChanges(Core.ComplexType rootComplexType, Fa.Filters.OperatorExpression instance, SourceCode.Framework.PersistableObject container)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                this._expressionsFactory.ApplyChanges(rootComplexType, instance.Operands);
            }
        }

        /// <summary>
        /// Rewrites this expression's identifiers from the references in
        /// rootComplexType.References. The branches mirror those of the PropertyExpression Generate
        /// overload and change the instance in place, so running it twice on the same tree works on
        /// the already-rewritten values.
        /// </summary>
        public void ApplyChanges(Core.ComplexType rootComplexType, Fa.Filters.PropertyExpression instance, SourceCode.Framework.PersistableObject container)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (rootComplexType == null)
                throw new ArgumentNullException("rootComplexType");

            if (instance != null)
            {
                if (instance.IsWorkflowActivityExpression())
                {
                    // referenceId is reused for the second lookup; each result is applied only
                    // when it is non-empty, so a failed lookup leaves the old value.
                    string referenceId = string.Empty;
                    Fa.Filters.ValueExpression valueExpression = GetWorkflowActivityValueExpression(instance);
                    if (valueExpression != null && valueExpression.Value != null)
                    {
                        referenceId = this._findReference.FindReferenceProcessActivityValue(rootComplexType.References, valueExpression.Value.TryConvert<string>());
                        if (!string.IsNullOrEmpty(referenceId))
                        {
                            // Replaces the compared operand's Value with the string the lookup
                            // returned; the Equals operand changes, not this property expression.
                            valueExpression.Value = referenceId;
                        }
                    }

                    Fa.Filters.PropertyExpression propertyExpression = GetWorkflowActivityPropertyExpression(instance);
                    if (propertyExpression != null)
                    {
                        if (!string.IsNullOrEmpty(propertyExpression.SourceID))
                        {
                            referenceId = this._findReference.FindReferenceProcessActivityValue(rootComplexType.References, propertyExpression.SourceID);
                            if (!string.IsNullOrEmpty(referenceId))
                            {
                                // propertyExpression is this same instance here, so this
                                // overwrites the instance's own SourceID; SourceType is untouched,
                                // so the checks below see the same source type.
                                propertyExpression.SourceID = referenceId;
                            }
                        }
                    }
                }

                if (instance.SourceType == Fa.Filters.PropertyExpressionSourceType.EnvironmentField)
                {
                    // Guid.Parse requires GUID text in SourceID and throws FormatException
                    // otherwise. The lookup result goes to Extensions.TryUpdate with setters for
                    // SourceID, SourceName and SourceDisplayName.
                    Extensions.TryUpdate(this._findReference.FindReferenceEnvironmentFieldByValue(rootComplexType.References, Guid.Parse(instance.SourceID)),
                                         (id) => instance.SourceID = id,
                                         (n) => instance.SourceName = n,
                                         (dn) => instance.SourceDisplayName = dn);
                }

                if (instance.SourceType == Fa.Filters.PropertyExpressionSourceType.Field)
                {
                    // Stays Guid.Empty when no field is found, when the source is not a
                    // SmartObject, or when its SourceID is not GUID text, since TryParse also
                    // writes Guid.Empty on failure.
                    Guid smartObjectGuidValue = Guid.Empty;
                    Fa.Field field = this.GetField(instance, container);

                    if (field != null)
                    {
                        if (field.Source != null)
                        {
                            if (field.Source.SourceType == Fa.ViewSourceType.SmartObject)
                            {
                                Guid.TryParse(field.Source.SourceID, out smartObjectGuidValue);
                            }
                        }
                    }

                    // Unlike the Field branch of Generate, the reverse lookup runs even without a
                    // SmartObject source, with Guid.Empty passed as the SmartObject GUID in that
                    // case.
                    Extensions.TryUpdate(this._findReference.FindReferenceSmartObjectPropertyByValue(rootComplexType.References, instance.SourceID, null, smartObjectGuidValue),
                                                     (id) => instance.SourceID = id,
                                                     (n) => instance.SourceName = n,
                                                     (dn) => instance.SourceDisplayName = dn,
                                                     true);
                }

                // Only SourceIDs that parse to a non-empty GUID are remapped; a plain name or
                // Guid.Empty skips the branch. The lookup is for a Control item and also receives
                // the source instance, sub-form and sub-form instance GUIDs.
                if ((instance.SourceType == Fa.Filters.PropertyExpressionSourceType.FormDataItems) && (Guid.TryParse(instance.SourceID, out System.Guid inputFieldGuid)) && (inputFieldGuid != Guid.Empty))
                {
                    Extensions.TryUpdate(this._findReference.FindReferenceItemByValue(rootComplexType.References,
                                                                                    instance,
                                                                                    FormsItemType.Control,
                                                                                    inputFieldGuid,
                                                                                    instance.SourceInstanceGuid,
                                                                                    instance.SourceSubFormGuid,
                                                                                    instance.SourceSubFormInstanceGuid,
                                                                                    true),
                                                     (id) => instance.SourceID = id,
                                                     (n) => instance.SourceName = n,
                                                     (dn) => instance.SourceDisplayName = dn);
                }
            }
        }

        /// <summary>
        /// Mirrors Generate: only Items is passed on, and a null instance or null Items does
        /// nothing.
        /// </summary>
        public void ApplyChanges(Core.ComplexType rootComplexType, Fa.Filters.ValueExpression instance, SourceCode.Framework.PersistableObject container)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if ((instance != null) && (instance.Items != null))
            {
                this._expressionsFactory.ApplyChanges(rootComplexType, instance.Items);
            }
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Returns the value operand compared against a FullName property inside an Equals
        /// operator, or null. Example: for Equals with Left a property whose SourceID is FullName
        /// and Right a value expression with a non-null Value, Right is returned. The result is
        /// null if the property is on neither side, the other side is not a ValueExpression, or its
        /// Value is null. SourceID must be non-null, since Equals is called on it.
        /// </summary>
        private static Fa.Filters.ValueExpression GetWorkflowActivityValueExpression(Fa.Filters.PropertyExpression propertyExpression)
        {
            if (propertyExpression.SourceID.Equals("FullName"))
            {
                if (propertyExpression.Container is Fa.Filters.Equals operatorExpression)
                {
                    Fa.Filters.ValueExpression valueExpression = null;
                    if (propertyExpression.Equals(operatorExpression.Left))
                    {
                        valueExpression = operatorExpression.Right as Fa.Filters.ValueExpression;
                    }
                    if (propertyExpression.Equals(operatorExpression.Right))
                    {
                        valueExpression = operatorExpression.Left as Fa.Filters.ValueExpression;
                    }
                    if ((valueExpression != null) && (valueExpression.Value != null))
                    {
                        return valueExpression;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the expression itself when it reads a process fact with a non-empty SourceID,
        /// otherwise null. Callers use the result both as a test and as the object whose SourceID
        /// they read or overwrite.
        /// </summary>
        private static Fa.Filters.PropertyExpression GetWorkflowActivityPropertyExpression(Fa.Filters.PropertyExpression propertyExpression)
        {
            if ((propertyExpression.SourceType == Fa.Filters.PropertyExpressionSourceType.ProcessFact)
                && (!string.IsNullOrEmpty(propertyExpression.SourceID)))
            {
                return propertyExpression;
            }
            return null;
        }

        /// <summary>
        /// Finds the Field an expression refers to. It first takes the enclosing Control's own
        /// field when that field's FieldName equals SourceID (ordinal, case-sensitive). Failing
        /// that, it takes the matching field of the View found by FindContainerOfType. The
        /// expression's own Container is preferred over the passed container; with neither, null is
        /// returned.
        /// </summary>
        private Fa.Field GetField(Fa.Filters.PropertyExpression instance, SourceCode.Framework.PersistableObject container)
        {
            Fa.Field field = null;
            SourceCode.Framework.PersistableObject parentContainer = (instance.Container != null ? instance.Container : container);

            if (parentContainer != null)
            {
                // Only controls have an associated field, so we just need to check if the parentContainer is a control and then grab the field from there.
                if (parentContainer is Fa.Control && (parentContainer as Fa.Control).Field != null && (parentContainer as Fa.Control).Field.FieldName.Equals(instance.SourceID))
                    field = (parentContainer as Fa.Control).Field;

                // If the field hasn't been found up to here then it's almost certainly 
                // a view related issue; fetch it by going down the view tree from the 
                // view itself
                if (field == null)
                {
                    Fa.View view = parentContainer.FindContainerOfType<Fa.View>();
                    if (view != null)
                    {
                        // Sources are searched in order and the first field found stops the loop,
                        // so a name shared by two sources resolves to the earlier one.
                        foreach (Fa.Source source in view.Sources)
                        {
                            field = source.Fields.GetItemByFieldName(instance.SourceID);
                            if (field != null)
                                break;
                        }
                    }
                }
            }
            return field;
        }

        #endregion

        /// <summary>
        /// Drops both imported services and marks the instance disposed once; repeated calls skip
        /// the clearing but still reach base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                this._findReference = null;
                this._expressionsFactory = null;

                this.disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
