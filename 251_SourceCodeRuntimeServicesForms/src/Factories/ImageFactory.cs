/*
 * Converts an Image into a root ComplexType in the Image namespace and copies edited values back.
 * Like the form factory, Generate owns the root of itemResult: it creates one when null, rejects
 * one that is already filled, and marks the type Runtime. ApplyChanges copies the name,
 * Description and ImageCheckSum from the root type onto the image.
 */
using SourceCode.ComponentModel;
using Property = SourceCode.ComponentModel.Property;
using DataType = SourceCode.ComponentModel.DataType;
using SourceCode.Forms.Authoring;
using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IImageFactory))]
    public class ImageFactory : BaseFactory<Image>, IImageFactory
    {
        private bool disposed;

        /// <summary>
        /// Initializes a new ImageFactory
        /// </summary>
        public ImageFactory()
        {
        }

        public override void Generate(Image instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            if (options == null) throw new ArgumentNullException("options");

            // The new result reaches the caller through the ref parameter. A Result that is
            // already set means another factory has produced the root, so the call throws.
            if (itemResult == null) itemResult = new GetItemResult();
            if (itemResult.Result != null) throw new Exception(Properties.Resources.GetItemResultAlreadySetException);

            if (instance != null)
            {
                itemResult.Result = new ComplexType(instance.Name, "urn:SourceCode/SmartForms/Image", Constants.BaseTypes.ImageBaseType);
                if (options.Contains(GetOptionFlags.Metadata))
                {
                    itemResult.AddMember(new Property("Description", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.String), AssignableModifiers.ReadWrite, new ValueRef(instance.Description)));
                    // ImageCheckSum is exported as a read-only, instance-scoped Integer property;
                    // ApplyChanges turns its string value back into a number with int.Parse.
                    itemResult.AddMember(new Property("ImageCheckSum", itemResult.Result<ComplexType>().CreateChildNamespace(), new TypeRef(DataType.Integer), AssignableModifiers.Read, new ValueRef(instance.ImageCheckSum), true) { Scope = MemberScope.Instance });
                }
                // Runtime is set whatever the options are; the External flag is not touched here,
                // unlike in the form factory.
                itemResult.Result<ComplexType>().Flags |= ComplexTypeFlags.Runtime;
            }
        }

        public override void ApplyChanges(ComplexType rootComplexType, Image instance)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            if (rootComplexType == null) throw new ArgumentNullException("rootComplexType");

            if (instance != null)
            {
                // The image name is always replaced with the model name, and no other model node
                // is renamed.
                instance.Name = rootComplexType.Name;

                var member_desc = rootComplexType.GetMember<Property>("Description", rootComplexType.CreateChildNamespace());
                if (member_desc != null) instance.Description = member_desc.GetValue();
                var member_imageCheckSum = rootComplexType.GetMember<Property>("ImageCheckSum", rootComplexType.CreateChildNamespace());
                // A missing ImageCheckSum member is skipped, but int.Parse throws on a value that
                // is not an integer string, which ends the call.
                if (member_imageCheckSum != null) instance.ImageCheckSum = int.Parse(member_imageCheckSum.GetValue());
            }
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
