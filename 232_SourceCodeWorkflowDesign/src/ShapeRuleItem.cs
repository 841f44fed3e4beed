/*
 * Base for rule items such as the merge and voting rules; it adds no data or behaviour to
 * ShapeItemBase.
 */
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;



namespace SourceCode.Workflow.Design
{
    public class ShapeRuleItem : ShapeItemBase
    {
        public ShapeRuleItem()
            : base()
        {
        }
    }
}
