using System.Xml;
using System.IO;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Data.Resolvers.SmartObjectFilters;
using System.Xml.Serialization;
using System.Text;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers
{
    public sealed class SmartWizardFieldPartResolver : RuntimeDataResolverBase
    {
       

        public SmartWizardFieldPartResolver()
            : base()
        {
        }

        public override object OnGetValue(string data)
        {
            SmartObjectFilterBuilder builder = new SmartObjectFilterBuilder(ResolverManager);
            // The fragment is wrapped in a Filters root because BuildFilter looks for a Filter
            // child element.
            SourceCode.SmartObjects.Client.Filters.Filter filter = builder.BuildFilter(string.Format("<Filters>{0}</Filters>",data));

            //The object we get back from the builder implements the IXmlSerializable
            //which if we were to pass it into some WCF stack then it would essentially
            //get serialized as a session rather than with the root element we choose.
            //The following code is to enable us to create a filter expression string
            //with a root element. However this will break if the filterexpression element
            //is ever updated, com we need to rethink this.
            if (filter is IXmlSerializable)
            {
                StringBuilder sb = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(sb))
                {
                    // The filter writes only its inner content, so a filterexp root is added
                    // around it. When the builder returns null, the result is an empty string.
                    writer.WriteStartElement("filterexp");
                        ((IXmlSerializable)filter).WriteXml(writer);
                    writer.WriteEndElement();
                }

                return sb.ToString();
            }
            else
                return string.Empty;
        }

        public override string Id
        {
            get { return "D9A575D9-3296-4209-B238-C79A8429A02E"; }
        }
    }
}
