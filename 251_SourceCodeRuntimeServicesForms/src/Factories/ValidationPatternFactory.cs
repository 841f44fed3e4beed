/*
 * Converts a validation pattern object to and from a ComplexType model. Generate builds a
 * ComplexType named after the pattern and, when the options ask for full population, adds Guid,
 * Example, Message, Pattern and Flags members. ApplyChanges reads those members back by name and
 * copies them onto the pattern. Both methods refuse to run once the factory is disposed, and the
 * class is exported through MEF as IValidationPatternFactory.
 */
using SourceCode.ComponentModel;
using Resources = SourceCode.Runtime.Services.Forms.Properties.Resources;
using DataType = SourceCode.ComponentModel.DataType;
using SourceCode.Forms.Management;
using SourceCode.Runtime.Services.Forms.Properties;
using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IValidationPatternFactory))]
    public class ValidationPatternFactory : BaseFactory<ValidationPattern>, IValidationPatternFactory
    {
        /// <summary>
        /// Set once by Dispose and checked first by Generate and ApplyChanges; nothing resets it to
        /// false.
        /// </summary>
        private bool disposed;

        public ValidationPatternFactory()
            : base()
        {
        }

        /// <summary>
        /// Fills itemResult in place. A null reference is replaced with a fresh GetItemResult, but
        /// one whose Result is already set is rejected rather than overwritten. A null instance is
        /// not an error and leaves Result unset.
        /// </summary>
        public override void Generate(ValidationPattern instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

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
                itemResult.Result = new ComplexType(instance.Name, "urn:SourceCode/SmartForms/ValidationPattern", Constants.BaseTypes.ValidationPatternBaseType);

                // Without FullyPopulated only the bare named ComplexType is produced, and the five
                // members are added only in this branch. Only Guid passes true as the last
                // Property argument.
                if (options.Contains(GetOptionFlags.FullyPopulated))
                {
                    itemResult.AddMember(new Property("Guid", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.Text), AssignableModifiers.DescendantsReadWriteSettable, new ValueRef(instance.Guid), true));
                    itemResult.AddMember(new Property("Example", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.Memo), AssignableModifiers.DescendantsReadWriteSettable, new ValueRef(instance.Example), false));
                    itemResult.AddMember(new Property("Message", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.Memo), AssignableModifiers.DescendantsReadWriteSettable, new ValueRef(instance.Message), false));
                    itemResult.AddMember(new Property("Pattern", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.Memo), AssignableModifiers.DescendantsReadWriteSettable, new ValueRef(instance.Pattern), false));
                    itemResult.AddMember(new Property("Flags", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.Number), AssignableModifiers.DescendantsReadWriteSettable, new ValueRef(instance.Flags), false));
                }

                // Applied whether or not the members were added, so every generated pattern type
                // carries KeyData.
                itemResult.Result<ComplexType>().Flags |= ComplexTypeFlags.KeyData;
            }
        }

        /// <summary>
        /// Copies values back member by member. A missing member leaves the matching field on
        /// instance unchanged, while the name is always overwritten from rootComplexType. A null
        /// instance is ignored.
        /// </summary>
        public override void ApplyChanges(ComplexType rootComplexType, ValidationPattern instance)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (rootComplexType == null)
            {
                throw new ArgumentNullException("rootComplexType");
            }

            if (instance != null)
            {
                instance.Name = rootComplexType.Name;
                Property guidProperty = rootComplexType.GetMember<Property>("Guid", rootComplexType.CreateChildNamespace());
                if (guidProperty != null)
                {
                    // Guid.Parse throws FormatException if the stored text is not a valid GUID,
                    // and the fields after it are then not applied.
                    instance.Guid = Guid.Parse(guidProperty.GetValue());
                }

                Property exampleProperty = rootComplexType.GetMember<Property>("Example", rootComplexType.CreateChildNamespace());
                if (exampleProperty != null)
                {
                    instance.Example = exampleProperty.GetValue();
                }

                Property messageProperty = rootComplexType.GetMember<Property>("Message", rootComplexType.CreateChildNamespace());
                if (messageProperty != null)
                {
                    instance.Message = messageProperty.GetValue();
                }

                Property patternProperty = rootComplexType.GetMember<Property>("Pattern", rootComplexType.CreateChildNamespace());
                if (patternProperty != null)
                {
                    instance.Pattern = patternProperty.GetValue();
                }

                Property flagsProperty = rootComplexType.GetMember<Property>("Flags", rootComplexType.CreateChildNamespace());
                if (flagsProperty != null)
                {
                    // Flags travels as a Number member, so text such as "3" parses to 3.
                    // Non-integer text throws FormatException and out-of-range text throws
                    // OverflowException.
                    instance.Flags = Int32.Parse(flagsProperty.GetValue());
                }
            }
        }

        /// <summary>
        /// Only flips the flag; base.Dispose is still called on every invocation, including
        /// repeats.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                this.disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
