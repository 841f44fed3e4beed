/*
 * Two composition-exported factories handle eventing states. The collection factory forwards each
 * State to the imported per-state factory. With IncludeVariables, the per-state factory adds a
 * ComplexType for the state under a nested "States" type, plus metadata properties when
 * IncludeMetadata is set. ApplyChanges reads Description, IsDefault and IsBase back from that type
 * by the same property names. Both directions always pass the state's Events on to the imported
 * event collection factory. After Dispose, Generate and ApplyChanges throw
 * ObjectDisposedException.
 */
namespace SourceCode.Runtime.Services.Forms.Factories
{
    using System;
    using System.ComponentModel.Composition;
    using SourceCode.ComponentModel;
    using Constants = SourceCode.Runtime.Services.Forms.Constants;
    using SourceCode.Forms.Authoring.Eventing;

    [Export(typeof(IEventingStateCollectionFactory))]
    public class EventingStateCollectionFactory : BaseFactory<StateCollection>, IEventingStateCollectionFactory
    {
        /// <summary>
        /// Supplied by composition and used for every state in both directions; set to null by
        /// Dispose.
        /// </summary>
        [Import]
        private IEventingStateFactory _stateFactory;

        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventingStateCollectionFactory"/> class
        /// </summary>
        public EventingStateCollectionFactory()
        {
        }

        /// <inheritdoc/>
        public override void Generate(StateCollection instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // itemResult is checked before the null-instance return; options is passed through
            // unchecked and is validated by the per-state factory only when a non-null state
            // reaches it.
            if (itemResult == null) { throw new ArgumentNullException(nameof(itemResult)); }

            // A null collection produces nothing and is not an error.
            if (instance == null) { return; }

            foreach (State member in instance.EnumerateSafely())
            {
                this._stateFactory.Generate(member, options, ref itemResult);
            }
        }

        /// <inheritdoc/>
        public override void ApplyChanges(ComplexType rootComplexType, StateCollection instance)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // rootComplexType is not checked here and goes unchanged to every state.
            if (instance == null) { return; }

            foreach (State member in instance.EnumerateSafely())
            {
                this._stateFactory.ApplyChanges(rootComplexType, member);
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                this._stateFactory = null;
                disposed = true;
            }

            base.Dispose(disposing);
        }
    }

    [Export(typeof(IEventingStateFactory))]
    public class EventingStateFactory : BaseFactory<State>, IEventingStateFactory
    {
        /// <summary>
        /// Called for every non-null state in both Generate and ApplyChanges, whatever the option
        /// flags.
        /// </summary>
        [Import]
        private IEventingEventCollectionFactory _eventsFactory;

        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventingStateFactory"/> class
        /// </summary>
        public EventingStateFactory()
        {
        }

        /// <inheritdoc/>
        public override void Generate(State instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (itemResult == null) { throw new ArgumentNullException(nameof(itemResult)); }
            // Both arguments are required even for a null state, because these checks come before
            // the null-instance return.
            if (options == null) { throw new ArgumentNullException(nameof(options)); }

            if (instance == null) { return; }

            if (options.Contains(GetOptionFlags.IncludeVariables))
            {
                // Each state's type is added as a member of the nested "States" type, which is
                // taken from the ComplexType held in itemResult.
                var parentComplex = itemResult.Result<ComplexType>().GetNestedComplexType("States", true, MemberScope.Instance);
                // The type is named by GetStateName and is based on the state base type, so a
                // state becomes a typed member under "States".
                var member = new ComplexType(instance.GetStateName(), parentComplex.CreateChildNamespace(), Constants.BaseTypes.StateBaseType);
                if (options.Contains(GetOptionFlags.IncludeMetadata))
                {
                    // Guid is static; the other three properties are named with nameof, so
                    // ApplyChanges finds them as "Description", "IsDefault" and "IsBase".
                    member.AddMember(new Property("Guid", member.CreateChildNamespace(), new TypeRef(DataType.Guid), AssignableModifiers.ReadWrite, new ValueRef(instance.Guid), true) { Scope = MemberScope.Static });
                    member.AddMember(new Property(nameof(instance.Description), member.CreateChildNamespace(), new TypeRef(DataType.Text), AssignableModifiers.ReadWrite, new ValueRef(instance.Description)));
                    member.AddMember(new Property(nameof(instance.IsDefault), member.CreateChildNamespace(), new TypeRef(DataType.YesNo), AssignableModifiers.ReadWrite, new ValueRef(instance.IsDefault)));
                    member.AddMember(new Property(nameof(instance.IsBase), member.CreateChildNamespace(), new TypeRef(DataType.YesNo), AssignableModifiers.ReadWrite, new ValueRef(instance.IsBase)));
                }

                // The state type is attached only after its metadata members, if any, have been
                // added.
                parentComplex.AddMember(member);
            }

            // Events are generated even when IncludeVariables is off, so references from a state's
            // events are still gathered.
            this._eventsFactory.Generate(instance.Events, options, ref itemResult);
        }

        /// <inheritdoc/>
        public override void ApplyChanges(ComplexType rootComplexType, State instance)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (instance == null) { return; }

            // If no ComplexType matches the state, its own fields stay unchanged, but its events
            // are still applied below.
            var complex = rootComplexType.GetComplexType(instance);
            if (complex != null)
            {
#pragma warning disable 618
                // Description is copied whenever the property exists, while the two flags below
                // are assigned only when the parsed value differs.
                var descriptionProperty = complex.GetMember<Property>(nameof(instance.Description), complex.CreateChildNamespace());
                if (descriptionProperty != null)
                {
                    instance.Description = descriptionProperty.GetValue();
                }

                var isDefaultProperty = complex.GetMember<Property>(nameof(instance.IsDefault), complex.CreateChildNamespace());
                if (isDefaultProperty != null)
                {
                    // bool.Parse accepts "True" or "False" in any letter case and throws on any
                    // other text, so a malformed value stops the update before IsBase and the
                    // events are reached.
                    var defaultValue = bool.Parse(isDefaultProperty.GetValue());
                    if (instance.IsDefault != defaultValue) { instance.IsDefault = defaultValue; }
                }

                var isBaseProperty = complex.GetMember<Property>(nameof(instance.IsBase), complex.CreateChildNamespace());
                if (isBaseProperty != null)
                {
                    var isBaseValue = bool.Parse(isBaseProperty.GetValue());
                    if (instance.IsBase != isBaseValue) { instance.IsBase = isBaseValue; }
                }
#pragma warning restore 618
            }

            // Events are applied after the state's own properties and use the same root.
            this._eventsFactory.ApplyChanges(rootComplexType, instance.Events);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                this._eventsFactory = null;
                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
