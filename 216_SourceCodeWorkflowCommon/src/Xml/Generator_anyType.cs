/*
 * Generates the fixed text anyType as the value for that type.
 */
namespace SourceCode.Workflow.Common.Xml
{
    class Generator_anyType: XmlValueGenerator
    {
        string value = "anyType";
        public override string GenerateValue()
        {
            return value;
        }
    }
}
