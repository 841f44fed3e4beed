/*
 * Reads a join condition from a condition element. It keeps the name, propertyname and
 * frompropertyname attributes and skips any to and from child elements.
 */
using System.Xml;

namespace SourceCode.SmartObjects.Runtime
{
    public class ServiceJoinCondition : ContainerXmlTextSerializable
    {
        #region Properties

        public string PropertyName { get; private set; }

        public string FromPropertyname { get; private set; }

        /// <summary>
        /// Null unless the container is a ServiceJoin.
        /// </summary>
        public ServiceJoin ServiceJoin
        {
            get { return this.Container as ServiceJoin; }
        }

        #endregion Properties

        #region Constructor

        public ServiceJoinCondition()
        {
        }

        #endregion Constructor

        #region Methods

        public override void ReadXml(XmlTextReader reader)
        {
            if(reader.IsStartElement("condition"))
            {
                Name = reader.GetAttribute("name");
                PropertyName = reader.GetAttribute("propertyname");
                FromPropertyname = reader.GetAttribute("frompropertyname");

                // The attributes are taken before this check, so an empty condition element still
                // sets all three.
                if(reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("condition");
                    // The children are expected as to, then from. Any other content before the
                    // condition end tag makes ReadEndElement throw.
                    if(reader.IsStartElement("to"))
                    {
                        reader.Skip();
                    }
                    if(reader.IsStartElement("from"))
                    {
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }
        #endregion Methods
    }
}
