/*
 * Builds the root complex type for a theme. Generate must start from an empty result, sets a
 * theme-named type as the result, optionally adds a Guid property, and clears the Users flag on
 * that type. Applying changes back to a theme is not supported. There are no imports, so Dispose
 * only marks the instance.
 */
using System;
using System.ComponentModel.Composition;

using SourceCode.Forms.Management;

using CMCT = SourceCode.ComponentModel;
using SRFP = SourceCode.Runtime.Services.Forms.Properties;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IThemeFactory))]
    public class ThemeFactory : BaseFactory<Theme>, IThemeFactory
    {
        #region Fields

        private bool disposed;

        #endregion

        #region Constructors

        public ThemeFactory()
        { }

        #endregion

        #region Methods

        #region Generate

        public override void Generate(Theme instance, CMCT.GetItemOptions options, ref CMCT.GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            if (options == null) throw new ArgumentNullException(nameof(options));
            // A null result is replaced with a new one, and the caller receives it through ref. An
            // existing result must still be empty, otherwise an exception carrying the resource
            // message is thrown.
            if (itemResult == null) itemResult = new CMCT.GetItemResult();
            if (itemResult.Result != null) throw new Exception(SRFP.Resources.GetItemResultAlreadySetException);

            if (instance != null)
            {
                // This becomes the root type for the theme, named after it and placed under the
                // fixed theme namespace.
                itemResult.Result = new SourceCode.ComponentModel.ComplexType(instance.Name, "urn:SourceCode/SmartForms/Theme", Constants.BaseTypes.ThemeBaseType);

                if (options.Contains(SourceCode.ComponentModel.GetOptionFlags.Value))
                {
                    // With the Value flag, the theme Guid is added as a property marked both
                    // read-only and editable.
                    itemResult.AddMember(new SourceCode.ComponentModel.Property("Guid", itemResult.Result<CMCT.ComplexType>().CreateChildNamespace(), new SourceCode.ComponentModel.TypeRef(SourceCode.ComponentModel.DataType.Guid), SourceCode.ComponentModel.AssignableModifiers.ReadOnly | SourceCode.ComponentModel.AssignableModifiers.Editable, new SourceCode.ComponentModel.ValueRef(instance.Guid), true));
                }

                // Clears only the Users bit of the root type's flags and keeps every other bit.
                itemResult.Result<CMCT.ComplexType>().Flags &= ~(SourceCode.ComplexTypeFlags.Users);
            }
        }

        #endregion
        #region ApplyChanges

        public override void ApplyChanges(SourceCode.ComponentModel.ComplexType rootComplexType, Theme instance)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                // Any non-null theme throws NotSupportedException, while a null theme returns
                // quietly.
                throw new NotSupportedException();
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// There are no imports to release, so only the flag is set before base.Dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}
