/*
 * Serves Smart Form forms and views to a model-based service layer. It moves between three
 * representations: authoring objects taken from the shared forms session data, info objects used
 * for searching and check-out state, and XML definitions carried on complex types.
 * GetItemDefinition, GetComplexType and FindComplexTypes read authoring objects under the cache's
 * dispose lock, because merging and deploying work on the same objects. Deploy merges the incoming
 * complex type into an authoring object through a MergeProvider that is created lazily and stored
 * on the session data, deploys the result, and in a finally block asks that provider to dispose
 * the definition. Validation and comparison turn check-out state into warnings or errors, and
 * upgrading rewrites old definitions in place. Concrete subclasses supply the factory, namespace,
 * item type and base type, and the generic type arguments select the Form or View branch of each
 * helper at run time.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;

namespace SourceCode.Runtime.Services.Forms.Services
{
    using SourceCode.ComponentModel;
    using IStateContainer = SourceCode.Forms.Authoring.Eventing.IStateContainer;
    using Constants = SourceCode.Runtime.Services.Forms.Constants;
    using Resources = SourceCode.Runtime.Services.Forms.Properties.Resources;
    using State = SourceCode.Forms.Authoring.Eventing.State;
    using ValidationResult = SourceCode.ComponentModel.ValidationResult;
    using View = SourceCode.Forms.Authoring.View;
    using SourceCode.ComponentModel.Design;
    using SourceCode.ComponentModel.Services;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Authoring.Eventing;
    using SourceCode.Forms.Design.Upgrading;
    using SourceCode.Forms.Management;
    using SourceCode.Forms.Management.Filters;
    using SourceCode.Framework;
    using SourceCode.Logging;
    using SourceCode.Runtime.Services.Forms.Properties;
    using SourceCode.Text.RegularExpressions;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Represents the base Forms service for all Smart Form view objects.
    /// </summary>
    public abstract class BaseFormViewService<AuthoringType, InfoType, FactoryType> : BaseService, ISupportDefinition, ISupportDeployment, ISupportPackaging, IDisposable
        where AuthoringType : BaseObject
        where InfoType : SourceCode.Forms.Management.IBaseNamedObject
        where FactoryType : IBaseFactory<AuthoringType>
    {
        /// <summary>
        /// Set by Dispose and never cleared; CheckDisposed reads it at the start of most entry
        /// points and throws ObjectDisposedException once it is true.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Null until the first get or set; the DefinitionProvider getter fills it with a default
        /// provider on first read.
        /// </summary>
        private IDefinitionProvider _definitionProvider;

        /// <summary>
        /// Filled by composition through the Import attribute; only EnsureMergeProvider reads it,
        /// when it builds the MergeProvider.
        /// </summary>
        [Import(typeof(IFormFactory))]
        private IFormFactory _formFactory;

        /// <summary>
        /// Filled by composition through the Import attribute; used in the same place as the form
        /// factory.
        /// </summary>
        [Import(typeof(IViewFactory))]
        private IViewFactory _viewFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseFormViewService{AuthoringType, MetaType, FactoryType}"/> class.
        /// </summary>
        protected BaseFormViewService() : base()
        {
        }

        /// <summary>
        /// Gets/sets the definition provider.
        /// </summary>
        public IDefinitionProvider DefinitionProvider
        {
            get
            {
                // Setting the property to null does not leave it null, because the next read
                // builds a new default ComplexTypeDefinitionProvider.
                if (_definitionProvider == null)
                {
                    _definitionProvider = new ComplexTypeDefinitionProvider();
                }

                return _definitionProvider;
            }

            set
            {
                _definitionProvider = value;
            }
        }

        /// <summary>
        /// Gets the factory that creates Form/View objects.
        /// </summary>
        internal abstract FactoryType Factory { get; }

        /// <summary>
        /// Gets the Forms namespace of this object type.
        /// </summary>
        internal abstract string InstanceNamespace { get; }

        /// <summary>
        /// Gets the type of item this object represents.
        /// </summary>
        internal abstract string InstanceItemType { get; }

        /// <summary>
        /// Gets a reference to the base type of the item this object represents.
        /// </summary>
        internal abstract TypeRef InstanceBaseType { get; }

        /// <summary>
        /// Reads straight from the session data, so it is null until EnsureMergeProvider has run;
        /// call Merge or EnsureMergeProvider before using it.
        /// </summary>
        internal MergeProvider MergeProvider => _formsSessionData.MergeProvider;

        /// <summary>
        /// Returns the definition stream for a given item.
        /// </summary>
        /// <param name="memberRef">The <see cref="T:SourceCode.ComponentModel.MemberRefBase"/>MemberRef.</param>
        /// <returns>The <see cref="T:System.IO.Stream"/>Stream object corresponding to the item's definition file.</returns>
        public override Stream GetItemDefinition(MemberRefBase memberRef)
        {
            // Throws ObjectDisposedException after Dispose, before the argument is checked.
            CheckDisposed();

            if (memberRef == null)
            {
                throw new ArgumentNullException("memberRef");
            }

            // A MemberRefBase that is not a TypeRef makes this cast throw InvalidCastException
            // rather than fall through to the base lookup.
            var typeRef = (TypeRef)memberRef;

            if (typeRef == null)
            {
                throw new ObjectNullException("typeRef");
            }

            //NOTE: Forms and Views have the following architecture: _Authoring_ (e.g. SourceCode.Forms.Authoring.Form/View) => _Info_ (e.g. SourceCode.Forms.Management.FormInfo/ViewInfo) => _Definition_ (e.g. XML).
            //NOTE: This GetItemDefinition method should be synchronized at the moment since it interacts with the Authoring object directly (the object is a common resource across Merge() and Deploy()).
            lock (Cache.DisposeLockObject)
            {
                // Check out the Authoring object
                // If there is no such object in the saved Definition then return the export
                IXmlSerializableObject instance = (IXmlSerializableObject)GetAuthoringInstance(typeRef.Name);

                // A live authoring object takes priority over any stored definition; the base
                // lookup is used only when the session data has no object under this name.
                if (instance != null)
                {
                    var xml = instance.ToXml();
                    if (!string.IsNullOrEmpty(xml))
                    {
                        // The XML is parsed and written out again through XDocument, which gives a
                        // consistently formatted document. For example, a single-line export comes
                        // back indented, and malformed XML throws here instead of reaching the
                        // caller as a stream.
                        return XDocument.Parse(xml).ToString().ConvertToStream();
                    }

                    // An authoring object that exists but serializes to null or empty is treated
                    // as an error and does not fall back to the base definition.
                    throw new Exception(Resources.NoDefinitionXmlException);
                }
            }

            // Runs outside the lock, so the base lookup does not hold Cache.DisposeLockObject.
            return base.GetItemDefinition(memberRef);
        }

        /// <summary>
        /// Returns the <see cref="T:SourceCode.ComponentModel.ComplexType"/> for a specified type reference.
        /// </summary>
        /// <param name="options">The item <see cref="T:SourceCode.ComponentModel.GetItemOptions"/>GetItemOptions.</param>
        /// <param name="includeReferenceInfo">A <see cref="T:System.Boolean"/>Boolean flag indicating whether to include reference info.</param>
        /// <returns>A <see cref="T:SourceCode.ComponentModel.GetItemResult"/>GetItemResult.</returns>
        /// <exception cref="ObjectNullException">typeRef is null.</exception>
        internal override GetItemResult GetComplexType(GetItemOptions options, bool includeReferenceInfo)
        {
            // Throws ObjectDisposedException after Dispose; no other argument checks run first.
            CheckDisposed();

            // options.Item must be a TypeRef or null; any other item type throws
            // InvalidCastException here.
            var typeRef = (TypeRef)options.Item;

            if (typeRef == null)
            {
                throw new ObjectNullException("typeRef");
            }

            // The base result is built first and outside the lock. Factory.Generate then changes
            // it through its ref parameter, so when no authoring object exists the base result is
            // returned unchanged.
            var result = base.GetComplexType(options, includeReferenceInfo);

            //NOTE: Forms and Views have the following architecture: _Authoring_ (e.g. SourceCode.Forms.Authoring.Form/View) => _Info_ (e.g. SourceCode.Forms.Management.FormInfo/ViewInfo) => _Definition_ (e.g. XML).
            //NOTE: This GetComplexType method should be synchronized at the moment since it interacts with the Authoring object directly (the object is a common resource across Merge() and Deploy()).
            lock (Cache.DisposeLockObject)
            {
                // Check out the Authoring object
                var instance = GetAuthoringInstance(typeRef.Name);
                if (instance != null)
                {
                    // Passes a snapshot of the authoring object to WriteToFile, tagged with the
                    // calling method and the type name, before the factory adds to the result.
                    WriteToFile((IXmlSerializableObject)instance, string.Format("[GetComplexType]{0}", typeRef.Name));

                    //NOTE: The Factory was not fully refactored to use the options
                    Factory.Generate(instance, options, ref result);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the available/subordinate type references for a specified type reference.
        /// </summary>
        /// <param name="options"><see cref="T:SourceCode.ComponentModel.QueryItemOptions"/>QueryItemOptions.</param>
        /// <returns>A collection of available <see cref="T:SourceCode.ComponentModel.TypedItemRefBase"/>TypedItemRefBase items.</returns>
        internal override IEnumerable<TypedItemRefBase> FindComplexTypes(QueryItemOptions options)
        {
            // This is an iterator method, so this check and the argument check below run only when
            // enumeration starts, not when FindComplexTypes is called.
            CheckDisposed();

            if (options.Item == null)
            {
                // A missing item is reported as ArgumentOutOfRangeException, not
                // ArgumentNullException.
                throw new ArgumentOutOfRangeException("options.Item");
            }

            var paramTypeRef = (TypeRef)options.Item;

            // All wildcard matching below uses invariant culture and ignores case. The context
            // stays open until enumeration finishes or the enumerator is disposed.
            using (Wildcard.OpenContext(WildcardOptions.InvariantCultureIgnoreCase))
            {
                // The requested namespace is split into a root namespace, an object name and
                // property atoms, for example a States atom and then a Rules atom. The flags below
                // test these parts.
                var paramNamespace = FormalNamespace.Parse(paramTypeRef.Namespace);

                // When the request has no base type, "*" is used for both its namespace and its
                // name, so every base type test below passes.
                var bt = paramTypeRef.BaseType != null ? paramTypeRef.BaseType : new TypeRef("*", "*");
                // The request supplies the pattern and the constant is the subject. A requested
                // base namespace of "*" or the exact SmartForms URN passes, and an unrelated
                // namespace turns off every branch.
                bool isSmartFormsOrWild = Wildcard.Create(bt.Namespace).IsMatch("urn:SourceCode/SmartForms");
                // Compares the requested root namespace pattern with this service's
                // InstanceNamespace, so a form service ignores view namespaces and the reverse.
                bool isMatchingNamespace = Wildcard.Create(paramNamespace.RootNamespace).IsMatch(InstanceNamespace);
                // A top-level form or view request: the base type name pattern must match
                // InstanceItemType.
                bool isMatchingType = isMatchingNamespace && isSmartFormsOrWild && Wildcard.Create(bt.Name).IsMatch(InstanceItemType);
                // A state request: either the root namespace is literally "*", or the first atom's
                // property name matches "States" (an empty property name counts as "*"). The base
                // type name must also match "State".
                bool isStateItem = isMatchingNamespace && (paramNamespace.RootNamespace.Equals("*") || (paramNamespace.AtomCount > 0 && Wildcard.Create(!string.IsNullOrEmpty(paramNamespace[0].PropertyName) ? paramNamespace[0].PropertyName : "*").IsMatch("States"))) && isSmartFormsOrWild && Wildcard.Create(bt.Name).IsMatch("State");
                // A control request follows the same rule as a state request, with "Controls" in
                // the first atom and "Control" as the base type name.
                bool isControlItem = isMatchingNamespace && (paramNamespace.RootNamespace.Equals("*") || (paramNamespace.AtomCount > 0 && Wildcard.Create(!string.IsNullOrEmpty(paramNamespace[0].PropertyName) ? paramNamespace[0].PropertyName : "*").IsMatch("Controls"))) && isSmartFormsOrWild && Wildcard.Create(bt.Name).IsMatch("Control");
                // A rule request needs a second atom whose property name matches "Rules" after the
                // "States" atom, or a root of "*". The flags are not exclusive: with root "*" and
                // base type "*", all four are true, so types, states, rules and controls are all
                // yielded and the final fallback is skipped.
                bool isRuleItem = isMatchingNamespace && (paramNamespace.RootNamespace.Equals("*") || (paramNamespace.AtomCount > 0 && Wildcard.Create(!string.IsNullOrEmpty(paramNamespace[0].PropertyName) ? paramNamespace[0].PropertyName : "*").IsMatch("States") && paramNamespace.AtomCount > 1 && Wildcard.Create(!string.IsNullOrEmpty(paramNamespace[1].PropertyName) ? paramNamespace[1].PropertyName : "*").IsMatch("Rules"))) && isSmartFormsOrWild && Wildcard.Create(bt.Name).IsMatch("Rule");

                // - TypeRef corresponding to the Form/View stored in the database
                if (isMatchingType)
                {
                    // Searches the stored forms or views by the requested name pattern through
                    // GetInstances. CreateCriteria turns that pattern into an equality, prefix,
                    // suffix or contains filter.
                    IEnumerable<InfoType> items = GetInstances(paramTypeRef.Name);
                    if (items != null)
                    {
                        foreach (var item in items)
                        {
                            yield return item.GetTypeRef();
                        }
                    }
                }

                // - TypeRefs corresponding to the States/Rules of Form/View objects
                if (isStateItem || isRuleItem)
                {
                    // Finds this service's own forms or views whose object name and root namespace
                    // match the request. Each part defaults to "*" when empty and the base type is
                    // InstanceBaseType. Each result is then opened as an authoring object to read
                    // its states.
                    IEnumerable<TypeRef> typeRefs = FindItems(QueryItemOptions.Create(new TypeRef(string.IsNullOrEmpty(paramNamespace.ObjectName) ? "*" : paramNamespace.ObjectName, string.IsNullOrEmpty(paramNamespace.RootNamespace) ? "*" : paramNamespace.RootNamespace, InstanceBaseType))).Result.Cast<TypeRef>();
                    if (typeRefs != null)
                    {
                        // One name pattern filters both state names and rule names, so a request
                        // for "*" returns every state and every rule.
                        var typeRefMatcher = Wildcard.Create(paramTypeRef.Name);
                        foreach (var typeRef in typeRefs)
                        {
                            // The lock is taken per parent type reference. Because yield return
                            // happens inside it, the lock stays held while the caller handles each
                            // yielded reference, until the iterator moves on to the next parent.
                            lock (Cache.DisposeLockObject)
                            {
                                // The authoring object must implement IStateContainer; otherwise
                                // this cast throws InvalidCastException.
                                IStateContainer stateContainer = (IStateContainer)GetAuthoringInstance(typeRef.Name);
                                if (stateContainer != null)
                                {
                                    // States
                                    foreach (State state in stateContainer.States.EnumerateSafely())
                                    {
                                        // A state with no name is reported as "_base", the same
                                        // name UpgradeComplexType gives to a legacy "Base State".
                                        string stateName = "_base";
                                        if (!string.IsNullOrEmpty(state.Name))
                                        {
                                            stateName = state.Name;
                                        }

                                        if (isStateItem && typeRefMatcher.IsMatch(stateName))
                                        {
                                            var stateTypeRefNamespace = FormalNamespace.Parse(typeRef.CreateChildNamespace());
                                            // A state's namespace is the parent type's child
                                            // namespace with a "States" atom added, and its base
                                            // type is the state base type constant.
                                            yield return new TypeRef(stateName, new FormalNamespace(stateTypeRefNamespace, "States").ToString(), Constants.BaseTypes.StateBaseType);
                                        }

                                        if (isRuleItem)
                                        {
                                            // Rules
                                            foreach (Event evt in state.Events.EnumerateSafely().Where(e => !e.Exclude()))
                                            {
                                                string ruleName = evt.GetRuleName(true);
                                                if (typeRefMatcher.IsMatch(ruleName))
                                                {
                                                    // Rules nest one level deeper than states: parent
                                                    // child namespace, then States, then the state's own
                                                    // child namespace, then Rules. The state TypeRef is
                                                    // rebuilt here only to derive that nested namespace.
                                                    var stateTypeRefNamespace = FormalNamespace.Parse(typeRef.CreateChildNamespace());
                                                    var stateTypeRef = new TypeRef(stateName, new FormalNamespace(stateTypeRefNamespace, "States").ToString(), Constants.BaseTypes.StateBaseType);
                                                    var stateTypeRefNamespaceParsed = FormalNamespace.Parse(stateTypeRef.CreateChildNamespace());
                                                    yield return new TypeRef(ruleName, new FormalNamespace(stateTypeRefNamespaceParsed, "Rules").ToString(), Constants.BaseTypes.RuleBaseType);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // - TypeRefs corresponding to the Controls of Form/View objects
                if (isControlItem)
                {
                    // Uses the same parent lookup as the state and rule branch, this time reading
                    // the controls of each matching form or view.
                    IEnumerable<TypeRef> typeRefs = FindItems(QueryItemOptions.Create(new TypeRef(string.IsNullOrEmpty(paramNamespace.ObjectName) ? "*" : paramNamespace.ObjectName, string.IsNullOrEmpty(paramNamespace.RootNamespace) ? "*" : paramNamespace.RootNamespace, InstanceBaseType))).Result.Cast<TypeRef>();
                    if (typeRefs != null)
                    {
                        var typeRefMatcher = Wildcard.Create(paramTypeRef.Name);
                        foreach (var typeRef in typeRefs)
                        {
                            lock (Cache.DisposeLockObject)
                            {
                                // The authoring object must implement IControlContainer; otherwise
                                // this cast throws InvalidCastException.
                                IControlContainer controlContainer = (IControlContainer)GetAuthoringInstance(typeRef.Name);
                                if (controlContainer != null)
                                {
                                    // Controls
                                    foreach (var control in controlContainer.Controls.EnumerateSafely())
                                    {
                                        if (typeRefMatcher.IsMatch(control.Name))
                                        {
                                            var typeRefNamespace = FormalNamespace.Parse(typeRef.CreateChildNamespace());
                                            // Unlike state and rule references, control references
                                            // also carry the control's display name.
                                            yield return new TypeRef(control.Name, new FormalNamespace(typeRefNamespace, "Controls").ToString(), control.DisplayName, Constants.BaseTypes.ControlBaseType);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // - Other metadata e.g. links to the associated Forms/Views
                if (isMatchingNamespace && isSmartFormsOrWild && !isMatchingType && !isStateItem && !isControlItem && !isRuleItem)
                {
                    // The base lookup is used only for requests in this namespace that none of the
                    // specialised flags matched, such as links to associated forms or views.
                    foreach (var reference in base.FindComplexTypes(options))
                    {
                        yield return reference;
                    }
                }
            }
        }

        /// <summary>
        /// Deploys a complex type to the model.
        /// </summary>
        /// <param name="context">The deployment <see cref="T:SourceCode.ComponentModel.Services.IDeploymentContext"/>IDeploymentContext.</param>
        public override void Deploy(IDeploymentContext context)
        {
            // Throws ObjectDisposedException after Dispose, before base.Deploy runs.
            CheckDisposed();

            // Make sure that base.Deploy() is not wrapped in a try/catch so that any problem validating the Item will still be handled by the base type
            base.Deploy(context);
            try
            {
                // When the item is not a ComplexType or has no definition, nothing more happens
                // and context.Result keeps whatever base.Deploy set.
                ComplexType complexType = context.Item as ComplexType;
                if (complexType != null && complexType.Definition != null)
                {
                    //NOTE: Forms and Views have the following architecture: _Authoring_ (e.g. SourceCode.Forms.Authoring.Form/View) => _Info_ (e.g. SourceCode.Forms.Management.FormInfo/ViewInfo) => _Definition_ (e.g. XML).
                    //NOTE: This Deploy method should be synchronized at the moment since it interacts with the Authoring object directly (the object is a common resource across Merge() and Deploy()).
                    bool isSystem = context.Model.GetService<IDeployOptions>()?.DeployAsSystem ?? false;

                    // The lock covers the whole try/finally. A failure in Merge or
                    // DeployAuthoringInstance runs the finally block and releases the lock before
                    // the outer catch records it.
                    lock (Cache.DisposeLockObject)
                    try
                    {
                        // The merge builds the authoring object from the complex type's
                        // definition. The as cast gives null if the merged object is not of the
                        // service's authoring type.
                        var instance = Merge(context.Model, complexType, isSystem) as AuthoringType;
                        WriteToFile((IXmlSerializableObject)instance, string.Format("[Deploy]{0}[1-Original]", complexType.Name));

                        DeployAuthoringInstance(instance);
                        WriteToFile((IXmlSerializableObject)instance, string.Format("[Deploy]{0}[2-Deployed]", complexType.Name));

                        // Success is recorded only after the authoring object has been deployed;
                        // any exception before this point leads to a Failed result instead.
                        context.Result = new DeploymentResult(DeploymentResultStatus.Successful);
                    }
                    finally
                    {
                        // The MergeProvider property reads the session data and may be null, so a
                        // provider is made sure to exist before the definition is disposed through
                        // it.
                        EnsureMergeProvider(context.Model, isSystem);
                        MergeProvider.TryDisposeDefinition(complexType);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is stored in the result and logged, not rethrown, so callers learn
                // of the failure only through context.Result.
                context.Result = new DeploymentResult(DeploymentResultStatus.Failed, ex.Message, ex);
                _logger.LogExceptionInfo(ServiceLogEventIds.ServiceDeploymentError, ex);
            }
        }

        /// <summary>
        /// The returned flag reflects only the base upgrade and the Base-to-_base rename. The
        /// definition rewrite at the end reports isUpgraded, but that value does not change the
        /// result.
        /// </summary>
        internal override bool UpgradeComplexType(ComplexType complexType)
        {
            var result = base.UpgradeComplexType(complexType);

            if (complexType != null)
            {
                // Turn Base into _base
                if (typeof(AuthoringType).IsAssignableFrom(typeof(Form)))
                {
                    // A missing HostVersion counts as old. Versions are compared part by part, so
                    // only definitions from hosts below the fixed version are renamed.
                    if (complexType.HostVersion == null || complexType.HostVersion < new Version("4.12165.108.0"))
                    {
                        var ctNamespace = FormalNamespace.Parse(complexType.CreateChildNamespace());
                        // Looks for a state named "Base State" in the form's States namespace and
                        // renames only the first match.
                        var baseState = complexType.FindMembers<ComplexType>("Base State", new FormalNamespace(ctNamespace, "States").ToString()).FirstOrDefault();
                        if (baseState != null)
                        {
                            using (IModelChangeset changeset = complexType.Model.GetService<IChangesetManagerService>()
                                // Upgrade Form
                                .Create(Resources.ChangeServiceUpgradeComplexType))
                            {
                                // The rename happens inside a changeset and is committed at once.
                                // "_base" matches the name FindComplexTypes uses for an unnamed
                                // state.
                                baseState.Name = "_base";
                                changeset.Commit();

                                result = true;
                            }
                        }
                    }
                }

                // The info provider is disposed as soon as the definition upgrade finishes,
                // whether or not anything changed.
                using (var infoProvider = new UpgradeInfoProvider(complexType.Model, DefinitionProvider, _formsSessionData))
                {
                    bool isUpgraded;
                    UpgradeComplexType(infoProvider, complexType, out isUpgraded);
                }
            }

            return result;
        }

        /// <summary>
        /// Validates the form/view.
        /// </summary>
        /// <param name="context">The validation <see cref="T:SourceCode.ComponentModel.Services.IValidationContext"/>IValidationContext.</param>
        internal override void OnValidate(IValidationContext context)
        {
            // Throws ObjectDisposedException after Dispose, before the context is checked.
            CheckDisposed();

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // guid holds the item's Name string, so overload resolution picks
            // CheckCheckOutStatus(string, out string). An item without a name skips the check-out
            // test.
            var guid = context.Item != null ? context.Item.Name : string.Empty;
            if (!string.IsNullOrEmpty(guid))
            {
                // Check if the form/view has any outstanding check outs
                string checkedOutBy;
                // A check-out by the current user or by another user gives a warning, and a design
                // that has never been checked in gives an error. CheckedIn and Unknown add
                // nothing.
                switch (CheckCheckOutStatus(guid, out checkedOutBy))
                {
                    case CheckOutStatus.CheckedOutByCurrentUser:
                        context.Results.Add(new ValidationResult(context.Item, FormsValidationCodes.ItemCheckedOut, string.Format(Resources.ValidationItemCheckedOutLatestCheckoutUsed, checkedOutBy), ValidationResultType.Warning));
                        break;
                    case CheckOutStatus.CheckedOutByOtherUser:
                        context.Results.Add(new ValidationResult(context.Item, FormsValidationCodes.ItemCheckedOut, string.Format(Resources.ValidationItemCheckedOutLatestCheckinUsed, checkedOutBy), ValidationResultType.Warning));
                        break;
                    case CheckOutStatus.NewDesignNotCheckedin:
                        context.Results.Add(new ValidationResult(context.Item, FormsValidationCodes.ItemCheckedOut, Resources.ValidationItemNewDesignNoCheckin, ValidationResultType.Error));
                        break;
                }
            }

            // Check for metadata for errors
            if (context.Item != null)
            {
                //NOTE: _typeRef is not always the reference that corresponds to the complex type (eg. as TypedComponent typeRef), so we need to cast to ComplexType.
                var complexType = (ComplexType)context.Item;
                // The cast throws InvalidCastException if the item is not a ComplexType. The
                // factory's stored error messages for this type are reported as errors.
                var errors = Factory.GetErrorMessages(complexType);
                if (errors != null && errors.Count > 0)
                {
                    foreach (var error in errors)
                    {
                        context.Results.Add(new ValidationResult(context.Item, FormsValidationCodes.ReferenceInformation, error, ValidationResultType.Error));
                    }

                    // Errors are cleared once they have been reported, so a later validation of
                    // the same type does not report them again.
                    Factory.RemoveErrorMessages(complexType);
                }
            }
        }

        /// <summary>
        /// Compare a form/view from the source to the target model.
        /// </summary>
        /// <param name="context">The comparison <see cref="T:SourceCode.ComponentModel.Services.IComparisonContext"/>IComparisonContext.</param>
        internal override void OnCompare(IComparisonContext context)
        {
            // Throws ObjectDisposedException after Dispose, before the context is checked.
            CheckDisposed();

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (context.Item == null)
            {
                throw new ArgumentOutOfRangeException("context.Item");
            }

            var guid = context.Item != null ? context.Item.Name : string.Empty;
            if (!string.IsNullOrEmpty(guid))
            {
                // Check if the form/view has any outstanding check outs
                string checkedOutBy;
                // Uses the same check-out rules as OnValidate, but sets a single context.Result
                // instead of adding to a list. A check-out by another user is an error here, not a
                // warning, and every case is a soft conflict paired with the target item.
                switch (CheckCheckOutStatus(guid, out checkedOutBy))
                {
                    case CheckOutStatus.CheckedOutByCurrentUser:
                        context.Result = new ComparisonResult(context.Item.Id, FormsValidationCodes.ItemCheckedOut, string.Format(Resources.ValidationItemCheckedOutCurrentUserOverride, checkedOutBy), ValidationResultType.Warning, ConflictType.Soft, GetTargetForCurrentItem(context.Item));
                        break;
                    case CheckOutStatus.CheckedOutByOtherUser:
                        context.Result = new ComparisonResult(context.Item.Id, FormsValidationCodes.ItemCheckedOut, string.Format(Resources.ValidationItemCheckedOutCancelOrCheckin, checkedOutBy), ValidationResultType.Error, ConflictType.Soft, GetTargetForCurrentItem(context.Item));
                        break;
                    case CheckOutStatus.NewDesignNotCheckedin:
                        context.Result = new ComparisonResult(context.Item.Id, FormsValidationCodes.ItemCheckedOut, Resources.ValidationItemNewDesignNoCheckin, ValidationResultType.Error, ConflictType.Soft, GetTargetForCurrentItem(context.Item));
                        break;
                }
            }
        }

        /// <summary>
        /// Turns a ComplexType or a TypeRef into a reference and fetches the matching complex type
        /// with no extra options. For any other item kind, typeRef stays null and is passed on as
        /// it is.
        /// </summary>
        private ComplexType GetTargetForCurrentItem(ITypedItem item)
        {
            var typeRef = default(TypeRef);
            if (item is ComplexType)
            {
                typeRef = ((ComplexType)item).GetReference();
            }
            else if (item is TypeRef)
            {
                typeRef = (TypeRef)item;
            }

            return (ComplexType)GetItem(GetItemOptions.CreateInclude(typeRef, GetOptionFlags.None)).Result;
        }

        #region Count outstanding check outs
        /// <summary>
        /// Looks up by Guid. The info object's check-out fields decide the status when it exists.
        /// When there is no info object but the form or view exists, it counts as a new design not
        /// yet checked in; otherwise it counts as checked in.
        /// </summary>
        private CheckOutStatus CheckCheckOutStatus(Guid guid, out string checkedOutBy)
        {
            CheckDisposed();
            checkedOutBy = string.Empty;

            //NOTE: Forms and Views have the following architecture: _Authoring_ (e.g. SourceCode.Forms.Authoring.Form/View) => _Info_ (e.g. SourceCode.Forms.Management.FormInfo/ViewInfo) => _Definition_ (e.g. XML).
            //NOTE: This CheckCheckOutStatus method should be synchronized at the moment since it has interacts with the Authoring object directly (the object is a common resource across Merge() and Deploy()).
            var instance = (IVersioningObject)GetInfoInstance(guid);
            if (instance != null)
            {
                return CheckCheckOutStatus(instance, out checkedOutBy);
            }
            else
            {
                // If there is no instance of the metadata, we still need to check for outstanding check outs because the metadata's authoring object will still be checked out
                if (CheckInstanceExists(guid))
                {
                    return CheckOutStatus.NewDesignNotCheckedin;
                }
            }

            return CheckOutStatus.CheckedIn;
        }

        /// <summary>
        /// Looks up by name, following the same three-way rule as the Guid overload.
        /// </summary>
        private CheckOutStatus CheckCheckOutStatus(string name, out string checkedOutBy)
        {
            CheckDisposed();
            checkedOutBy = string.Empty;

            //NOTE: Forms and Views have the following architecture: _Authoring_ (e.g. SourceCode.Forms.Authoring.Form/View) => _Info_ (e.g. SourceCode.Forms.Management.FormInfo/ViewInfo) => _Definition_ (e.g. XML).
            //NOTE: This CheckCheckOutStatus method should be synchronized at the moment since it has interacts with the Authoring object directly (the object is a common resource across Merge() and Deploy()).
            var instance = (IVersioningObject)GetInfoInstance(name);
            if (instance != null)
            {
                return CheckCheckOutStatus(instance, out checkedOutBy);
            }
            else
            {
                // If there is no instance of the metadata, we still need to check for outstanding check outs because the metadata's authoring object will still be checked out
                if (CheckInstanceExists(name))
                {
                    return CheckOutStatus.NewDesignNotCheckedin;
                }
            }

            return CheckOutStatus.CheckedIn;
        }

        /// <summary>
        /// Shared by both lookups: checkedOutBy stays empty unless the object is checked out.
        /// </summary>
        private CheckOutStatus CheckCheckOutStatus(IVersioningObject instance, out string checkedOutBy)
        {
            CheckDisposed();

            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            checkedOutBy = string.Empty;
            if (instance.IsCheckedOut)
            {
                checkedOutBy = instance.CheckedOutBy;
                // Compares the check-out owner with the session owner's FQN using ordinal,
                // case-insensitive matching. Two names that differ only in letter case count as
                // the current user, and any other owner counts as another user.
                var status = checkedOutBy.Equals(_serverMarshaling.GetSessionManagerContext().CurrentSessionOwner.FQN, StringComparison.OrdinalIgnoreCase) ? CheckOutStatus.CheckedOutByCurrentUser : CheckOutStatus.CheckedOutByOtherUser;
                return status;
            }

            return CheckOutStatus.CheckedIn;
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Called at the start of most public and internal entry points, so a disposed service
        /// fails fast with its full type name in the exception.
        /// </summary>
        private void CheckDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Chooses the Form or View lookup from AuthoringType. Form is tested first, and types that
        /// fit neither throw NotSupportedException.
        /// </summary>
        private AuthoringType GetAuthoringInstance(string name)
        {
            if (typeof(AuthoringType).IsAssignableFrom(typeof(Form)))
            {
                return GetAuthoringInstance<Form>(name).TryConvert<AuthoringType>();
            }
            else if (typeof(AuthoringType).IsAssignableFrom(typeof(View)))
            {
                return GetAuthoringInstance<View>(name).TryConvert<AuthoringType>();
            }

            throw new NotSupportedException();
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "The large amount of branches in this method are caused by the extensive type checking between View and Form objects, switch statements may be used in future refactoring to try reduce this cyclomatic spike.")]
        private T GetAuthoringInstance<T>(string name) where T : SourceCode.Forms.Authoring.IBaseNamedObject
        {
            // Unlike the non-generic wrapper, this helper needs an exact type match. The second
            // argument passed to GetForm and GetView is passed unchanged.
            if (typeof(T) == typeof(Form))
            {
                return (T)(object)_formsSessionData.GetForm(name, -1);
            }
            else if (typeof(T) == typeof(View))
            {
                return (T)(object)_formsSessionData.GetView(name, -1);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Chooses the info lookup by name from InfoType, testing FormInfo before ViewInfo. Other
        /// types throw NotSupportedException.
        /// </summary>
        private InfoType GetInfoInstance(string name)
        {
            if (typeof(InfoType).IsAssignableFrom(typeof(FormInfo)))
            {
                return _formsSessionData.GetFormInfo(name).TryConvert<InfoType>();
            }
            else if (typeof(InfoType).IsAssignableFrom(typeof(ViewInfo)))
            {
                return _formsSessionData.GetViewInfo(name).TryConvert<InfoType>();
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Chooses the info lookup by Guid from InfoType, testing FormInfo before ViewInfo. Other
        /// types throw NotSupportedException.
        /// </summary>
        private InfoType GetInfoInstance(Guid guid)
        {
            if (typeof(InfoType).IsAssignableFrom(typeof(FormInfo)))
            {
                return _formsSessionData.GetFormInfo(guid).TryConvert<InfoType>();
            }
            else if (typeof(InfoType).IsAssignableFrom(typeof(ViewInfo)))
            {
                return _formsSessionData.GetViewInfo(guid).TryConvert<InfoType>();
            }

            throw new NotSupportedException();
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private bool CheckInstanceExists(string name)
        {
            if (typeof(InfoType).IsAssignableFrom(typeof(FormInfo)))
            {
                return _formsSessionData.CheckFormExists(name);
            }
            else if (typeof(InfoType).IsAssignableFrom(typeof(ViewInfo)))
            {
                return _formsSessionData.CheckViewExists(name);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks by Guid whether the form or view exists, following the same rule as the name
        /// overload.
        /// </summary>
        private bool CheckInstanceExists(Guid guid)
        {
            if (typeof(InfoType).IsAssignableFrom(typeof(FormInfo)))
            {
                return _formsSessionData.CheckFormExists(guid);
            }
            else if (typeof(InfoType).IsAssignableFrom(typeof(ViewInfo)))
            {
                return _formsSessionData.CheckViewExists(guid);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Forms are filtered on Name but views on FriendlyName, so the same pattern may match
        /// different fields depending on the service.
        /// </summary>
        private IEnumerable<InfoType> GetInstances(string searchName)
        {
            if (typeof(InfoType).IsAssignableFrom(typeof(FormInfo)))
            {
                return _formsSessionData.GetForms(CreateCriteria(searchName, FilterProperty.Name)).Cast<InfoType>();
            }
            else if (typeof(InfoType).IsAssignableFrom(typeof(ViewInfo)))
            {
                return _formsSessionData.GetViews(CreateCriteria(searchName, FilterProperty.FriendlyName)).Cast<InfoType>();
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a one-condition filter from a wildcard pattern. "abc" gives Equals "abc", "*abc"
        /// gives EndsWith "abc", "abc*" gives StartsWith "abc", and "*abc*" or "a*c" gives Contains
        /// with every star removed ("abc", "ac"). A null or empty value, or a lone "*", returns
        /// null.
        /// </summary>
        private static Criteria CreateCriteria(string searchValue, FilterProperty filterProperty)
        {
            if (!string.IsNullOrEmpty(searchValue))
            {
                LogicalExpression whereFilter = null;

                // Whether or not there is a wildcard char: starts with, contains, ends with 
                Expression whereFilterLHSExpression = new PropertyExpression(filterProperty);
                // A value with no star is matched exactly, including its case as given.
                if (!searchValue.Contains('*'))
                {
                    Expression whereFilterRHSExpression = new ValueExpression(searchValue);
                    whereFilter = new SourceCode.Forms.Management.Filters.Equals(whereFilterLHSExpression, whereFilterRHSExpression);
                }
                else if (searchValue.Length > 1)
                {
                    Expression whereFilterRHSExpression = new ValueExpression(searchValue.Replace("*", string.Empty));
                    if (searchValue.StartsWith("*", StringComparison.Ordinal) && !searchValue.EndsWith("*", StringComparison.Ordinal))
                    {
                        whereFilter = new SourceCode.Forms.Management.Filters.EndsWith(whereFilterLHSExpression, whereFilterRHSExpression);
                    }

                    // This test and the one above are mutually exclusive, so at most one of them
                    // sets the filter. Anything left over falls through to Contains.
                    if (searchValue.EndsWith("*", StringComparison.Ordinal) && !searchValue.StartsWith("*", StringComparison.Ordinal))
                    {
                        whereFilter = new SourceCode.Forms.Management.Filters.StartsWith(whereFilterLHSExpression, whereFilterRHSExpression);
                    }

                    if (whereFilter == null)
                    {
                        whereFilter = new SourceCode.Forms.Management.Filters.Contains(whereFilterLHSExpression, whereFilterRHSExpression);
                    }
                }

                if (whereFilter != null)
                {
                    return new Criteria(CriteriaConversion.None, CriteriaComparison.None, whereFilter);
                }
            }

            return null;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Instance argument pre-validated during setter cycle.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void DeployAuthoringInstance(AuthoringType instance)
        {
            if (typeof(AuthoringType).IsAssignableFrom(typeof(Form)))
            {
                _formsSessionData.DeployForm(instance as Form, true, true);
            }

            if (typeof(AuthoringType).IsAssignableFrom(typeof(View)))
            {
                _formsSessionData.DeployView(instance as View, true, true);
            }
        }

        /// <summary>
        /// The provider is created once per session data. Later calls reuse it even if they pass a
        /// different model or isSystem value, so the first caller's settings stick.
        /// </summary>
        private void EnsureMergeProvider(IModel model, bool isSystem)
        {
            if (_formsSessionData.MergeProvider == null)
            {
                _formsSessionData.MergeProvider = new MergeProvider(this, _formsSessionData, _logger, model, DefinitionProvider, _formFactory, _viewFactory, isSystem);
            }
        }

        /// <summary>
        /// Creates the provider if needed and merges the complex type into an authoring object.
        /// Deploy calls this while holding Cache.DisposeLockObject.
        /// </summary>
        internal SourceCode.Forms.Authoring.IBaseNamedObject Merge(IModel model, ComplexType complexType, bool isSystem)
        {
            EnsureMergeProvider(model, isSystem);
            return MergeProvider.Merge(complexType);
        }
        #endregion

        #region Implementation of IDisposable
        /// <summary>
        /// Only sets the flag the first time, but base.Dispose is called on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Implementation of ISupportPackaging

        /// <summary>
        /// Fetches the item through the package's query context. The as cast stores null when the
        /// result is not a ComplexType.
        /// </summary>
        public void Package(IPackageContext context)
        {
            context.Result = context.QueryContext.GetItem(context.Options).Result as ComplexType;
        }

        #endregion

        #region Implementation of upgrading

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "ct argument prevalidated through the property setter")]
        private void UpgradeComplexType(IInfoProvider infoProvider, ComplexType complexType, out bool isUpgraded)
        {
            if (infoProvider == null)
            {
                throw new ArgumentNullException("infoProvider");
            }

            if (complexType == null)
            {
                throw new ArgumentNullException("complexType");
            }

            isUpgraded = false;
            // Complex types that are neither views nor forms are left unchanged, and isUpgraded
            // stays false.
            var isView = complexType.IsView();
            var isForm = complexType.IsForm();

            if (isView || isForm)
            {
                // get the definition of this broken form
                string strDefinition = GetDefinition(complexType);

                // A missing or empty definition is skipped, so nothing is loaded or written.
                if (!string.IsNullOrEmpty(strDefinition))
                {
                    IXmlSerializableObject newForm;

                    if (isForm)
                    {
                        newForm = DefinitionUtility.LoadForm(_formsSessionData.SessionConnection, strDefinition, infoProvider, out isUpgraded);
                    }
                    else
                    {
                        newForm = DefinitionUtility.LoadView(_formsSessionData.SessionConnection, strDefinition, infoProvider, out isUpgraded);
                    }

                    // if the forms was updated we will save the upgraded and updated forms from here
                    if (isUpgraded && newForm != null)
                    {
                        var newFormXml = newForm.ToXml();
                        // The upgraded XML is copied into the stream returned by OpenWrite. Both
                        // streams are disposed when the copy ends or fails.
                        using (Stream streamNewForm = complexType.Definition.OpenWrite())
                        {
                            using (var memStreamForm = newFormXml.ConvertToStream())
                            {
                                memStreamForm.CopyTo(streamNewForm);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method fetches the definition of the given complex type and returns it as a string.
        /// </summary>
        /// <param name="ct">The complex type to open</param>
        /// <returns>The defintion as string.</returns>
        [SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings", Justification = "The method is clearly defined and needs no change")]
        private string GetDefinition(ComplexType ct)
        {
            // Returns the whole definition as a string, or null when the complex type has no
            // definition attached.
            if (ct == null)
            {
                throw new ArgumentNullException("ct");
            }

            string definition;
            if (ct.Definition != null)
            {
                // get the definition into a string
                using (Stream streamDef = ct.Definition.OpenRead())
                {
                    definition = streamDef.ConvertToString();
                }
            }
            else
            {
                return null;
            }

            return definition;
        }
        #endregion

        /// <summary>
        /// The status that OnValidate and OnCompare turn into results. CheckedIn and Unknown
        /// produce no result in either method.
        /// </summary>
        private enum CheckOutStatus
        {
            Unknown = 0,
            CheckedIn = 1,
            CheckedOutByCurrentUser = 2,
            CheckedOutByOtherUser = 3,
            NewDesignNotCheckedin = 4,
        }
    }
}
