/*
 * Maps a SmartForms Form to a ComplexType model and back. Generate needs a GetItemResult with no
 * Result yet. It creates the root ComplexType in the Form namespace and can add metadata
 * properties and theme or style-profile references. It then passes the same itemResult to the
 * imported factories for controls, expressions, validation groups, panels, states and parameters,
 * so each adds its parts under that root. ApplyChanges runs the reverse path: it copies the root's
 * name, display name and properties onto the Form, resolves references back to values, then lets
 * the same child factories, in the same order, apply their parts.
 */
using SourceCode.ComponentModel;
using Property = SourceCode.ComponentModel.Property;
using DataType = SourceCode.ComponentModel.DataType;
using SourceCode.ComponentModel.Design;
using SourceCode.Forms.Authoring;
using SourceCode.Logging;
using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    /// <summary>
    /// An export of IFormFactory, the contract BaseFactory imports to route friendly error messages
    /// for types in the Form namespace.
    /// </summary>
    [Export(typeof(IFormFactory))]
    public class FormFactory : BaseFactory<Form>, IFormFactory
    {
        #region Imports

        /// <summary>
        /// All imported factories are set by MEF composition. Generate and ApplyChanges use these
        /// fields directly, so imports must be satisfied before either method is called.
        /// </summary>
        [Import(typeof(IControlCollectionFactory))]
        private IControlCollectionFactory _controlsFactory;

        [Import(typeof(IControlExpressionCollectionFactory))]
        private IControlExpressionCollectionFactory _expressionsFactory;

        [Import(typeof(IValidationGroupCollectionFactory))]
        private IValidationGroupCollectionFactory _validationGroupsFactory;

        [Import(typeof(IPanelCollectionFactory))]
        private IPanelCollectionFactory _panelsFactory;

        [Import(typeof(IEventingStateCollectionFactory))]
        private IEventingStateCollectionFactory _statesFactory;

        [Import(typeof(IFormParameterCollectionFactory))]
        private IFormParameterCollectionFactory _formParametersFactory;

        /// <summary>
        /// Resolves theme and style-profile references in both directions: Generate builds
        /// references from stored values, and ApplyChanges reads values back out of the root's
        /// References.
        /// </summary>
        [Import(typeof(IFormsFindReference))]
        private IFormsFindReference _findReference;

        #endregion

        /// <summary>
        /// Separate from BaseFactory's own private flag; it is set by the Dispose override below
        /// and checked at the start of Generate and ApplyChanges.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Creates a new FormFactory
        /// </summary>
        public FormFactory()
        {
        }

        /// <summary>
        /// Root of generation: this method must be the first writer of itemResult, and every child
        /// factory then adds to the ComplexType it creates. A null form leaves itemResult without a
        /// Result rather than throwing.
        /// </summary>
        public override void Generate(Form instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            if (options == null) throw new ArgumentNullException("options");
            // A null result is replaced with a new one, which reaches the caller through the ref
            // parameter. A result whose Result is already set is rejected, because this method is
            // the one that creates the root.
            if (itemResult == null) itemResult = new GetItemResult();
            if (itemResult.Result != null) throw new Exception(Properties.Resources.GetItemResultAlreadySetException);

            if (instance != null)
            {
                // The root type takes the form's Name and DisplayName. Child factories reach this
                // ComplexType through itemResult, so it must exist before they run.
                itemResult.Result = new ComplexType(instance.Name, "urn:SourceCode/SmartForms/Form", Constants.BaseTypes.FormBaseType) { DisplayName = instance.DisplayName };
                if (options.Contains(GetOptionFlags.Metadata))
                {
                    // Only Guid and Description are ReadWrite. Type and Layout are exported as
                    // Read, holding enum ToString names so ApplyChanges can turn them back into
                    // enums with Enum.Parse.
                    itemResult.AddMember(new Property("Guid", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.Guid), AssignableModifiers.ReadWrite, new ValueRef(instance.Guid), true));
                    itemResult.AddMember(new Property("Description", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.String), AssignableModifiers.ReadWrite, new ValueRef(instance.Description)));
                    itemResult.AddMember(new Property("Type", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.String), AssignableModifiers.Read, new ValueRef(instance.Type.ToString())));
                    itemResult.AddMember(new Property("Layout", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.String), AssignableModifiers.Read, new ValueRef(instance.Layout.ToString())));
                }
                if (options.Contains(GetOptionFlags.Dependencies))
                {
                    if (!string.IsNullOrEmpty(instance.Theme))
                    {
                        // ConstructDummyIfNotFound is passed so that a theme which is not found
                        // can still yield a reference; a null return adds nothing.
                        var theme = _findReference.FindReferenceTheme(instance.Theme, options, FindOptionFlags.ConstructDummyIfNotFound);
                        if (theme != null) itemResult.AddReference(theme);
                    }
                    // The style profile is kept in the form's property bag as a Guid string. A
                    // value that does not parse as a Guid is skipped without any error being
                    // recorded.
                    var profileStyle = instance.Properties["StyleProfile"];
                    if (!string.IsNullOrEmpty(profileStyle))
                    {
                        Guid id;
                        if (Guid.TryParse(profileStyle, out id))
                        {
                            var reference = _findReference.FindReferenceStyleProfile(id, options, FindOptionFlags.ConstructDummyIfNotFound);
                            if (reference != null) itemResult.AddReference(reference);
                        }
                    }
                }

                // Each child factory gets the same itemResult by ref and adds its parts under the
                // root created above; ApplyChanges calls the same factories in the same sequence.
                _controlsFactory.Generate(instance.Controls, options, ref itemResult);
                _expressionsFactory.Generate(instance.Expressions, options, ref itemResult);
                _validationGroupsFactory.Generate(instance.ValidationGroups, options, ref itemResult);
                _panelsFactory.Generate(instance.Panels, options, ref itemResult);
                _statesFactory.Generate(instance.States, options, ref itemResult);
                _formParametersFactory.Generate(instance.Parameters, options, ref itemResult);

                // Exactly one of External and Runtime is left set: system forms are External and
                // all others are Runtime. ApplyChanges derives IsSystem from the External flag, so
                // the value round-trips.
                if (instance.IsSystem)
                {
                    itemResult.Result<ComplexType>().Flags |= ComplexTypeFlags.External;
                    itemResult.Result<ComplexType>().Flags &= ~ComplexTypeFlags.Runtime;
                }
                else
                {
                    itemResult.Result<ComplexType>().Flags |= ComplexTypeFlags.Runtime;
                    itemResult.Result<ComplexType>().Flags &= ~ComplexTypeFlags.External;
                }
            }
        }

        /// <summary>
        /// Writes an edited model back onto the form. rootComplexType is required, but a null form
        /// makes the call a no-op.
        /// </summary>
        public override void ApplyChanges(ComplexType rootComplexType, Form instance)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            if (rootComplexType == null) throw new ArgumentNullException("rootComplexType");

            if (instance != null)
            {
                // Rename control model items if the control name changed
                if (instance.Name != rootComplexType.Name)
                {
                    // The form's context control node in the model is renamed to the new name
                    // inside a changeset named "Form Control Name Change", and that is committed
                    // before the form itself is renamed. Example: model name "Sales" against form
                    // name "Orders" renames the control node to "Sales", then calls
                    // SetName("Sales").
                    var control = instance.GetContextControl();
                    if (control != null)
                    {
                        using (var transaction = rootComplexType.Model.GetService<IChangesetManagerService>().Create("Form Control Name Change"))
                        {
                            var control_node = rootComplexType.GetComplexType(control);
                            if (control_node != null) control_node.Name = rootComplexType.Name;
                            transaction.Commit();
                        }
                    }
                    instance.SetName(rootComplexType.Name);
                }

                // An empty or null display name falls back to the name; for example, DisplayName
                // "" with Name "Sales" sets DisplayName to "Sales".
                instance.DisplayName = !string.IsNullOrEmpty(rootComplexType.DisplayName) ? rootComplexType.DisplayName : rootComplexType.Name;
                var member_desc = rootComplexType.GetMember<Property>("Description", rootComplexType.CreateChildNamespace());
                if (member_desc != null) instance.Description = member_desc.GetValue();
                // Type and Layout are parsed by enum name; Enum.Parse throws if the stored string
                // is not a member name of FormType or FormLayout.
                var member_type = rootComplexType.GetMember<Property>("Type", rootComplexType.CreateChildNamespace());
                if (member_type != null) instance.Type = (FormType)Enum.Parse(typeof(FormType), member_type.GetValue());
                var member_layout = rootComplexType.GetMember<Property>("Layout", rootComplexType.CreateChildNamespace());
                if (member_layout != null) instance.Layout = (FormLayout)Enum.Parse(typeof(FormLayout), member_layout.GetValue());

                // The stored Guid is used to find the matching reference in
                // rootComplexType.References, and the property is overwritten with that
                // reference's value. When nothing matches, the original string stays.
                var styleProfile = instance.Properties["StyleProfile"];
                if (!string.IsNullOrEmpty(styleProfile))
                {
                    Guid id;
                    if (Guid.TryParse(styleProfile, out id))
                    {
                        var reference = _findReference.FindReferenceStyleProfileByValue(rootComplexType.References, id);
                        if (reference != null) instance.Properties["StyleProfile"] = reference.GetValue<string>();
                    }
                }

                // Theme is resolved the same way, by its current value, and is kept unchanged when
                // no reference matches.
                if (!string.IsNullOrEmpty(instance.Theme))
                {
                    var reference = _findReference.FindReferenceThemeByValue(rootComplexType.References, instance.Theme);
                    if (reference != null) instance.Theme = reference.GetValue<string>();
                }

                // Inverse of the flag step in Generate: only the External flag decides IsSystem.
                instance.IsSystem = rootComplexType.Flags.Contains(ComplexTypeFlags.External);

                // Runs after the form's own properties are set, and passes the same root type to
                // each child factory.
                _controlsFactory.ApplyChanges(rootComplexType, instance.Controls);
                _expressionsFactory.ApplyChanges(rootComplexType, instance.Expressions);
                _validationGroupsFactory.ApplyChanges(rootComplexType, instance.ValidationGroups);
                _panelsFactory.ApplyChanges(rootComplexType, instance.Panels);
                _statesFactory.ApplyChanges(rootComplexType, instance.States);
                _formParametersFactory.ApplyChanges(rootComplexType, instance.Parameters);
            }
        }

        /// <summary>
        /// Nulls the imported factories and marks this level disposed once, then calls the base
        /// implementation on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _controlsFactory = null;
                _expressionsFactory = null;
                _validationGroupsFactory = null;
                _panelsFactory = null;
                _statesFactory = null;
                _formParametersFactory = null;

                _findReference = null;

                disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
