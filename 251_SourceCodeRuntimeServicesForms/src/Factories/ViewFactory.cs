/*
 * Converts a View to and from a ComplexType model and hands its child collections to six imported
 * collection factories. Generate creates the root ComplexType with the view's name and display
 * name, optionally adds Guid, Description and Type members, then passes the same itemResult to
 * each child factory in turn. ApplyChanges reverses this, handling renames, the display name
 * fallback, description, type and the system flag before delegating to the same six factories. The
 * child factories arrive through MEF imports and are cleared again by Dispose.
 */
using SourceCode.ComponentModel;
using Property = SourceCode.ComponentModel.Property;
using DataType = SourceCode.ComponentModel.DataType;
using SourceCode.ComponentModel.Design;
using SourceCode.Forms.Authoring;
using SourceCode.Runtime.Services.Forms.Properties;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IViewFactory))]
    public class ViewFactory : BaseFactory<View>, IViewFactory
    {
        #region Constructors and Destructors
        public ViewFactory()
            : base()
        {
        }
        #endregion

        /// <summary>
        /// Filled by MEF into this private field. Generate and ApplyChanges call it and the other
        /// imported factories without a null check, so composition must have run before either
        /// method is used.
        /// </summary>
        [Import(typeof(IControlCollectionFactory))]
        private IControlCollectionFactory _controlsFactory;

        [Import(typeof(IControlExpressionCollectionFactory))]
        private IControlExpressionCollectionFactory _expressionsFactory;

        [Import(typeof(IValidationGroupCollectionFactory))]
        private IValidationGroupCollectionFactory _validationGroupsFactory;

        [Import(typeof(ISourceCollectionFactory))]
        private ISourceCollectionFactory _sourcesFactory;

        [Import(typeof(IEventingEventCollectionFactory))]
        private IEventingEventCollectionFactory _eventsFactory;

        [Import(typeof(IViewParameterCollectionFactory))]
        private IViewParameterCollectionFactory _viewParametersFactory;

        /// <summary>
        /// Set once by Dispose; while true, Generate and ApplyChanges throw
        /// ObjectDisposedException.
        /// </summary>
        private bool disposed;

        #region Public Methods and Operators
        /// <summary>
        /// Generates the supplied instance from form management.
        /// </summary>
        /// <param name="instance">
        /// The instance.
        /// </param>
        /// <param name="options">
        /// The options.
        /// </param>
        /// <param name="itemResult">
        /// The item result.
        /// </param>
        /// <exception cref="System.ObjectDisposedException">
        /// </exception>
        /// <exception cref="System.ArgumentNullException">options</exception>
        /// <exception cref="System.Exception"></exception>
        public override void Generate(
            View instance,
            GetItemOptions options,
            ref GetItemResult itemResult)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // A null result is replaced with a new one, which the caller sees through the ref
            // parameter. A result that already holds a Result is rejected, so an existing root is
            // never overwritten.
            if (itemResult == null)
            {
                itemResult = new GetItemResult();
            }

            if (itemResult.Result != null)
            {
                throw new Exception(Resources.GetItemResultAlreadySetException);
            }

            if (instance != null)
            {
                itemResult.Result = 
                    new ComplexType(instance.Name, "urn:SourceCode/SmartForms/View", Constants.BaseTypes.ViewBaseType)
                        { DisplayName = instance.DisplayName };
                if (options.Contains(GetOptionFlags.FullyPopulated))
                {
                    itemResult.AddMember(new Property("Guid", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.Text), AssignableModifiers.DescendantsReadWriteSettable, new ValueRef(instance.Guid), true));
                    itemResult.AddMember(new Property("Description", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.Memo), AssignableModifiers.DescendantsReadWriteSettable, new ValueRef(instance.Description), false));
                    // Type is exported as the enum's name text and marked ReadableOnly;
                    // ApplyChanges parses that same text back into a ViewType.
                    itemResult.AddMember(new Property("Type", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.Memo), AssignableModifiers.ReadableOnly, new ValueRef(instance.Type.ToString()), false));
                }

                // Each child factory receives itemResult by reference after its Result has been
                // set to the view's ComplexType. They run in this fixed order whether or not
                // FullyPopulated was requested.
                _controlsFactory.Generate(instance.Controls, options, ref itemResult);
                _expressionsFactory.Generate(instance.Expressions, options, ref itemResult);
                _validationGroupsFactory.Generate(instance.ValidationGroups, options, ref itemResult);
                _sourcesFactory.Generate(instance.Sources, options, ref itemResult);
                _eventsFactory.Generate(instance.Events, options, ref itemResult);
                _viewParametersFactory.Generate(instance.Parameters, options, ref itemResult);

                // The two flags are mutually exclusive here: a system view gets System and not
                // KeyData. ApplyChanges restores IsSystem from the System flag alone, so the value
                // round-trips.
                if (instance.IsSystem)
                {
                    itemResult.Result<ComplexType>().Flags |= ComplexTypeFlags.System;
                }
                else
                {
                    itemResult.Result<ComplexType>().Flags |= ComplexTypeFlags.KeyData;
                }
            }
        }

        /// <summary>
        /// Applies all changes to the form management instance.
        /// </summary>
        /// <param name="rootComplexType">
        /// Type of the root complex.
        /// </param>
        /// <param name="instance">
        /// The instance.
        /// </param>
        /// <exception cref="System.ObjectDisposedException">
        /// </exception>
        /// <exception cref="System.ArgumentNullException">rootComplexType</exception>
        public override void ApplyChanges(ComplexType rootComplexType, View instance)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (rootComplexType == null)
            {
                throw new ArgumentNullException("rootComplexType");
            }

            // A null instance is ignored. Otherwise the root's name, display name, members and
            // flags are written onto it, and the result is then passed to the child factories.
            if (instance != null)
            {
                // On a rename, the complex type of the view's context control is renamed to the
                // new view name inside a changeset before the view itself is renamed. The
                // changeset is committed even when no matching complex type is found. Without a
                // context control, only the view is renamed.
                if (instance.Name != rootComplexType.Name)
                {
                    Control contextControl = instance.GetContextControl();
                    if (contextControl != null)
                    {
                        using (var changeset = rootComplexType.Model.GetService<IChangesetManagerService>().Create("View Control Name Change"))
                        {
                            ComplexType contextControlComplexType = rootComplexType.GetComplexType(contextControl);
                            if (contextControlComplexType != null)
                            {
                                contextControlComplexType.Name = rootComplexType.Name;
                            }

                            changeset.Commit();
                        }
                    }

                    instance.SetName(rootComplexType.Name);
                }

                // Falls back to Name when DisplayName is null or empty; for example, an empty
                // DisplayName with Name "OrderView" gives "OrderView".
                instance.DisplayName = !String.IsNullOrEmpty(rootComplexType.DisplayName) ? rootComplexType.DisplayName : rootComplexType.Name;

                Property descriptionProperty = rootComplexType.GetMember<Property>("Description", rootComplexType.CreateChildNamespace());
                if (descriptionProperty != null)
                {
                    instance.Description = descriptionProperty.GetValue();
                }

                Property typeProperty = rootComplexType.GetMember<Property>("Type", rootComplexType.CreateChildNamespace());
                if (typeProperty != null)
                {
                    // Enum.Parse throws ArgumentException for text that names no ViewType member,
                    // and the IsSystem and child collection steps below are then skipped.
                    instance.Type = (ViewType)Enum.Parse(typeof(ViewType), typeProperty.GetValue());
                }

                // Read from the flags rather than from a member, so it mirrors the
                // System-or-KeyData choice made in Generate.
                instance.IsSystem = rootComplexType.Flags.Contains(ComplexTypeFlags.System);                

                // Children are applied in a different order than Generate uses, with sources
                // first.
                _sourcesFactory.ApplyChanges(rootComplexType, instance.Sources);
                _controlsFactory.ApplyChanges(rootComplexType, instance.Controls);
                _expressionsFactory.ApplyChanges(rootComplexType, instance.Expressions);
                _validationGroupsFactory.ApplyChanges(rootComplexType, instance.ValidationGroups);
                _eventsFactory.ApplyChanges(rootComplexType, instance.Events);
                _viewParametersFactory.ApplyChanges(rootComplexType, instance.Parameters);
            }
        }
        #endregion

        #region Disposers
        
        /// <summary>
        /// Drops the six imported factory references and marks the factory disposed on the first
        /// call only; base.Dispose runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                this._controlsFactory = null;
                this._expressionsFactory = null;
                this._validationGroupsFactory = null;
                this._sourcesFactory = null;
                this._viewParametersFactory = null;
                this._eventsFactory = null;
                this.disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
