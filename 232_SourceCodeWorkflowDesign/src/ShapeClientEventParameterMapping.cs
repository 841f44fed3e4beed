/*
 * A shape item that carries an optional custom title, persisted under "CustomTitle" after the base
 * item data.
 */
using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
    public class ShapeClientEventParameterMapping : ShapeItemBase
    {
        public string CustomTitle { get; set; }

        public ShapeClientEventParameterMapping() : base() { }

        public ShapeClientEventParameterMapping(string customTitle)
        {
            CustomTitle = customTitle;
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Empty titles are skipped, so an empty string saved here loads back as null.
            if (!String.IsNullOrEmpty(CustomTitle))
                content.SetProperty("CustomTitle", CustomTitle);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Without the key, the current title is left untouched.
            if (content.HasProperty("CustomTitle"))
                this.CustomTitle = content.GetPropertyAsString("CustomTitle");
        }
    }
}
