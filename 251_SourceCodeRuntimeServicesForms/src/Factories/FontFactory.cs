/*
 * Maps a Font to a locked ComplexType and back. Generate builds the type named after the font and
 * adds Guid and FontFamily properties only when IncludeMembers is requested. ApplyChanges copies
 * the name and whichever of those properties are present back onto a Font. Both methods throw
 * ObjectDisposedException after Dispose.
 */
using System;
using System.ComponentModel.Composition;

using Core = SourceCode.ComponentModel;
using Fm = SourceCode.Forms.Management;
using Fa = SourceCode.Forms.Authoring;
using SourceCode.ComponentModel;
using System.Reflection;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IFontFactory))]
    public class FontFactory : BaseFactory<Fm.Font>, IFontFactory
    {
        private bool disposed;

        #region Generate

        /// <summary>
        /// A null itemResult is replaced with a new one, but one that already holds a Result
        /// throws, so each result carries at most one font. A null instance leaves the result empty
        /// and unlocked.
        /// </summary>
        public override void Generate(Fm.Font instance, SourceCode.ComponentModel.GetItemOptions options, ref SourceCode.ComponentModel.GetItemResult itemResult)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (options == null)
                throw new ArgumentNullException("options");

            if (itemResult == null)
                itemResult = new Core.GetItemResult();

            if (itemResult.Result != null)
                throw new Exception(Properties.Resources.GetItemResultAlreadySetException);

            if (instance != null)
            {
                itemResult.Result = new Core.ComplexType(instance.Name, "urn:SourceCode/SmartForms/Font", Constants.BaseTypes.FontBaseType);

                // IncludeMembers:
                //   Guid
                //   FontFamily
                if (options.Contains(Core.GetOptionFlags.IncludeMembers))
                {
                    // Both properties live in the type's child namespace; ApplyChanges reads them
                    // back by the same names and namespace.
                    itemResult.AddMember(new Core.Property("Guid", itemResult.Result<Core.ComplexType>().CreateChildNamespace(), new Core.TypeRef(Core.DataType.Guid), Core.AssignableModifiers.ReadWrite, new Core.ValueRef(instance.Guid)));
                    itemResult.AddMember(new Core.Property("FontFamily", itemResult.Result<Core.ComplexType>().CreateChildNamespace(), new Core.TypeRef(Core.DataType.Text), Core.AssignableModifiers.ReadWrite, new Core.ValueRef(instance.FontFamily)));
                }

                //Always lock as the font factory should never return a GetItemResult with RequiresChildren equal to true
                itemResult.Result<Core.ComplexType>().Flags |= SourceCode.ComplexTypeFlags.Locked;
            }
        }

        #endregion

        #region ApplyChanges

        /// <summary>
        /// The ComplexType's Name always overwrites the font name. Guid and FontFamily change only
        /// when their property exists, so a type generated without IncludeMembers updates just the
        /// name. Guid.Parse throws FormatException if the stored value is not GUID text.
        /// </summary>
        public override void ApplyChanges(Core.ComplexType rootComplexType, Fm.Font instance)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (rootComplexType == null)
                throw new ArgumentNullException("rootComplexType");

            if (instance != null)
            {
                instance.Name = rootComplexType.Name;

                Core.Property guidProperty = rootComplexType.GetMember<Core.Property>("Guid", rootComplexType.CreateChildNamespace());
                if (guidProperty != null)
                    instance.Guid = Guid.Parse(guidProperty.GetValue());

                Core.Property fontFamilyProperty = rootComplexType.GetMember<Core.Property>("FontFamily", rootComplexType.CreateChildNamespace());
                if (fontFamilyProperty != null)
                    instance.FontFamily = fontFamilyProperty.GetValue();
            }
        }

        #endregion

        /// <summary>
        /// Only sets the flag, since this factory holds no imported services to release.
        /// </summary>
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
