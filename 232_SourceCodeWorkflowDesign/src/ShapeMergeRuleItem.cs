/*
 * Adds a left title, a left reference and a right operand to a rule item and persists them after
 * the base data.
 */
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;



namespace SourceCode.Workflow.Design
{
    public class ShapeMergeRuleItem : ShapeRuleItem
    {
       

        public string LeftTitle { get; set; }


        public string LeftReference { get; set; }


        public MergeRuleRightOperand Right { get; set; }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // All three are written unconditionally, so a null title or reference goes to
            // SetProperty as it is. OnLoad reads each only when its key exists.
            content.SetProperty("LeftTitle", LeftTitle);
            content.SetProperty("LeftReference", LeftReference);
            content.SetProperty("Right", Right);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("LeftTitle"))
            {
                LeftTitle = content.GetPropertyAsString("LeftTitle");
            }
            if (content.HasProperty("LeftReference"))
            {
                LeftReference = content.GetPropertyAsString("LeftReference");
            }
            if (content.HasProperty("Right"))
            {
                // Right is an enum and is read back through GetPropertyAsEnum with its type.
                Right = (MergeRuleRightOperand)content.GetPropertyAsEnum("Right", typeof(MergeRuleRightOperand));
            }
        }


    }
}
