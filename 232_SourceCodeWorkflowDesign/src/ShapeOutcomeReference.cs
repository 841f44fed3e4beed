/*
 * Extends a shape item with one flag, IsCustomTitle, which is persisted after the base data only
 * when it is true.
 */
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;



namespace SourceCode.Workflow.Design
{
    public class ShapeOutcomeReference : ShapeItemBase
    {

        public bool IsCustomTitle { get; set; }
     
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            //Only store true values since the majority will be false and big cost to storing them all.
            if (IsCustomTitle)
            {
                content.SetProperty("IsCustomTitle", IsCustomTitle);
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // A missing key leaves the current value, so a new instance reads false, while loading
            // into an object whose flag is already true keeps it true.
            if (content.HasProperty("IsCustomTitle"))
            {
                IsCustomTitle = content.GetPropertyAsBoolean("IsCustomTitle");
            }

        }

        public ShapeOutcomeReference()
            : base()
        {
        }
    }
}
