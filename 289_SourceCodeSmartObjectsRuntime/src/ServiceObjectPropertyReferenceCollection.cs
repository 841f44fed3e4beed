using System;
using System.Xml;
using SourceCode.Data;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Runtime
{
    /// <remarks> 
    /// Contains references to existing service properties for the use in a service method
    /// </remarks>
    public class ServiceObjectPropertyReferenceCollection : CollectionBaseXmlTextSerializable<ServiceObjectProperty,ContainerXmlTextSerializable>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceObjectPropertyReferenceCollection"/> class.
        /// </summary>
        internal ServiceObjectPropertyReferenceCollection(ContainerXmlTextSerializable containerObject)
            : base(containerObject)
        {
        }

        #endregion

        #region Methods
        #region Xml Serializable

       
		/// <summary>
		/// Reads nothing and leaves the reader where it is; references are filled in by the owner
		/// instead.
		/// </summary>
		public override void ReadXml(XmlTextReader reader)
		{
		}			

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <returns></returns>
        public override void WriteXml(XmlTextWriter writer)
        {
            // Writes each referenced property in full, not just its name.
            foreach (ServiceObjectProperty property in InnerList)
            {
                property.WriteXml(writer);
            }
        }

        #endregion
        #endregion
    }
}
