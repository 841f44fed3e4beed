namespace SourceCode.Runtime.Services.Forms.Factories
{
    using System;
    using System.ComponentModel.Composition;
    using SourceCode.ComponentModel;
    using Constants = SourceCode.Runtime.Services.Forms.Constants;
    using Resources = SourceCode.Runtime.Services.Forms.Properties.Resources;
    using DataType = SourceCode.ComponentModel.DataType;
    using SourceCode.Forms.Management;
    using SourceCode.Runtime.Services.Forms.Properties;

    /// <summary>
    /// Defines the factory used to create ControlTypeInfo objects.
    /// </summary>
    [Export(typeof(IControlTypeInfoFactory))]
    public class ControlTypeInfoFactory : BaseFactory<ControlTypeInfo>, IControlTypeInfoFactory
    {
        private bool _disposed;

        /// <summary>
        /// Generates a complex type from a control type
        /// </summary>
        /// <param name="instance">The control type object</param>
        /// <param name="options">The options to use while creating the object</param>
        /// <param name="itemResult">The resulting generation object</param>
        /// <exception cref="System.ObjectDisposedException">If the factory is disposed</exception>
        /// <exception cref="System.ArgumentNullException">If the options is null</exception>
        /// <exception cref="System.Exception">If the itemResult already has a Result</exception>
        public override void Generate(ControlTypeInfo instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (options == null) { throw new ArgumentNullException(nameof(options)); }
            // Unlike the collection factories, a null itemResult is replaced with a new one, since
            // this factory produces the root result itself.
            if (itemResult == null) { itemResult = new GetItemResult(); }
            // A result already present means another item was generated into this object;
            // overwriting it would lose that item, so it throws.
            if (itemResult.Result != null)
            {
                throw new Exception(Resources.GetItemResultAlreadySetException);
            }

            if (instance != null)
            {
                // Reconstruct the control type complex type
                var result = new ComplexType(instance.Name, "urn:SourceCode/SmartForms/Control", Constants.BaseTypes.ControlBaseType)
                {
                    DisplayName = instance.DisplayName
                };
                itemResult.Result = result;

                if (options.Contains(GetOptionFlags.Properties))
                {
                    // FullName and Group are read-only members, so ApplyChanges reads back only
                    // Group and never FullName.
                    itemResult.AddMember(new Property("FullName", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.String), AssignableModifiers.ReadOnly, new ValueRef(instance.FullName), false));
                    itemResult.AddMember(new Property("Group", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.String), AssignableModifiers.ReadOnly, new ValueRef(instance.Group), false));
                }

                // Flags
                if (instance.IsSystem())
                {
                    itemResult.Result<ComplexType>().Flags |= ComplexTypeFlags.IsSystem;
                }
                else
                {
                    itemResult.Result<ComplexType>().Flags |= ComplexTypeFlags.IsCustom;
                }
            }
        }

        /// <summary>
        /// Applies the changes from an IComplexItem to a control type
        /// </summary>
        /// <param name="rootComplexType">The item from which to apply the changes</param>
        /// <param name="instance">The control type object to apply the changes to</param>
        /// <exception cref="System.ObjectDisposedException">If the factory is disposed</exception>
        /// <exception cref="System.ArgumentNullException">If the item is null</exception>
        public override void ApplyChanges(ComplexType rootComplexType, ControlTypeInfo instance)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (rootComplexType == null) { throw new ArgumentNullException(nameof(rootComplexType)); }

            if (instance != null)
            {
                instance.Name = rootComplexType.Name;
                instance.DisplayName = rootComplexType.DisplayName;

                // Group is optional on the incoming type; when absent the instance keeps its
                // current group.
                var group = rootComplexType.GetMember<Property>("Group", rootComplexType.CreateChildNamespace());
                if (group != null)
                {
                    instance.Group = group.GetValue();
                }

                // Flags
                instance.IsSystem(rootComplexType.Flags.Contains(ComplexTypeFlags.IsSystem));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
