/*
 * Adds one form parameter to the model built during form generation. Under a nested "Parameters"
 * type of the root ComplexType, it creates a type named after the parameter, and adds Guid and
 * Name properties when a definition is requested. Applying changes copies nothing from the model
 * onto the parameter.
 */
using SourceCode.ComponentModel;
using Property = SourceCode.ComponentModel.Property;
using DataType = SourceCode.ComponentModel.DataType;
using SourceCode.Forms.Authoring;
using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IFormParameterFactory))]
    public class FormParameterFactory : BaseFactory<FormParameter>, IFormParameterFactory
    {
        private bool disposed;

        /// <summary>
        /// Creates a new FormParameterFactory
        /// </summary>
        public FormParameterFactory()
        {
        }

        public override void Generate(FormParameter instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            if (itemResult == null) throw new ArgumentNullException("itemResult");

            // Work is done only when options include UIMetadata. itemResult.Result must already
            // hold the form's ComplexType, because the parameter types are nested beneath it.
            if (instance != null && options.Contains(GetOptionFlags.UIMetadata))
            {
                var formParamsType = itemResult.Result<ComplexType>().GetNestedComplexType("Parameters", true);
                // Each parameter gets its own ComplexType, in the child namespace of "Parameters"
                // and with the parameter base type. Guid and Name are added only with the
                // Definition flag, and both are read-only and instance-scoped.
                var formParamType = new ComplexType(instance.Name, formParamsType.CreateChildNamespace(), Constants.BaseTypes.ParameterBaseType);
                if (options.Contains(GetOptionFlags.Definition))
                {
                    formParamType.AddMember(new Property("Guid", formParamType.CreateChildNamespace(), new TypeRef(DataType.Guid), AssignableModifiers.Read, new ValueRef(instance.Guid), true) { Scope = MemberScope.Instance });
                    formParamType.AddMember(new Property("Name", formParamType.CreateChildNamespace(), new TypeRef(DataType.String), AssignableModifiers.Read, new ValueRef(instance.Name), true) { Scope = MemberScope.Instance });
                }
                //add form param obj
                formParamsType.AddMember(formParamType);
            }
        }

        public override void ApplyChanges(ComplexType rootComplexType, FormParameter instance)
        {
            // Only the disposal check runs here; no model values are read.
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
