/*
 * Generates the fixed text anySimpleType as the value for that schema type.
 */
namespace SourceCode.Workflow.Common.Xml
{
    class Generator_anySimpleType : XmlValueGenerator
    {
        string value = "anySimpleType";
        public override string GenerateValue()
        {
            return value;
        }
    }
}
