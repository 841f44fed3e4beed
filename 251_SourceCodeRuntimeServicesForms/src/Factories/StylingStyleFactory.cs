/*
 * Links a style's font family and background image to model references. Generate records
 * references for both through the find-reference service. ApplyChanges looks them up in the root
 * type's references and writes the resolved font name and image id and name back into the style.
 * The find-reference service is imported by MEF and released on Dispose.
 */
using System;
using System.ComponentModel.Composition;
using SourceCode.Forms.Authoring.Styling;
using CMCT = SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IStylingStyleFactory))]
    public class StylingStyleFactory : BaseFactory<Style>, IStylingStyleFactory
    {
        #region Fields

        /// <summary>
        /// MEF composition sets this import, and Dispose clears it.
        /// </summary>
        [Import(typeof(IFormsFindReference))]
        private IFormsFindReference _findReference;

        private bool disposed;

        #endregion

        #region Constructors

        public StylingStyleFactory()
        { }

        #endregion

        #region Methods

        #region Generate
        
        public override void Generate(Style instance, CMCT.GetItemOptions options, ref CMCT.GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (itemResult == null) throw new ArgumentNullException(nameof(itemResult));

            if (instance != null)
            {
                // Font family lookups happen only under the combined Value, Schema, Description
                // and DescriptionEx mask. A null or empty family name is skipped.
                if (options.Contains(CMCT.GetOptionFlags.Value | CMCT.GetOptionFlags.Schema | CMCT.GetOptionFlags.Description | CMCT.GetOptionFlags.DescriptionEx))
                {
                    if (!string.IsNullOrEmpty(instance.FontFamily))
                    {
                        // ConstructDummyIfNotFound is passed for unknown names, and the null check
                        // still guards the add.
                        var i = _findReference.FindReferenceFontFamily(instance.FontFamily, options, FindOptionFlags.ConstructDummyIfNotFound);

                        if (i != null) itemResult.AddReference(i);
                    }
                }

                // With no background image the null-conditional yields null, and null > 0 is
                // false. So missing images and ids of zero or less are skipped. Unlike the font,
                // this reference is added without checking the option flags.
                if (instance.BackgroundImage?.ImageId > 0)
                {
                    int imageID = instance.BackgroundImage.ImageId;
                    var i = _findReference.FindReferenceImage(imageID, options, FindOptionFlags.ConstructDummyIfNotFound);

                    if (i != null) itemResult.AddReference(i);
                }
            }
        }

        #endregion
        #region ApplyChanges

        public override void ApplyChanges(SourceCode.ComponentModel.ComplexType rootComplexType, Style instance)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            if (rootComplexType == null) throw new ArgumentNullException(nameof(rootComplexType));

            if (instance != null)
            {
                if (!string.IsNullOrEmpty(instance.FontFamily))
                {
                    // When a match is found in the root's references, the family becomes that
                    // reference's string value. Otherwise it is left unchanged.
                    var v = _findReference.FindReferenceFontFamilyByValue(rootComplexType.References, instance.FontFamily);

                    if (v != null) instance.FontFamily = v.GetValue<string>();
                }

                // Only an image that already has a positive id is updated. Both the id and the
                // name are taken from the image reference found in the root's references.
                if (instance.BackgroundImage?.ImageId > 0)
                {
                    var i = _findReference.FindReferenceImageValue(rootComplexType.References);

                    if (i != null)
                    {
                        instance.BackgroundImage.ImageId = (int)i.ID;
                        instance.BackgroundImage.ImageName = i.Name;
                    }
                }
            }
        }

        #endregion
        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _findReference = null;
                
                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}
