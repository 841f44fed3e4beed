/*
 * Holds DefaultMethod items for one SmartObjectDefault, with the generic XML-serializable
 * collection base supplying the storage and the link back to that owner.
 */
using System;
using System.Xml;
using SourceCode.Data;
using SourceCode.SmartObjects.Authoring;


namespace SourceCode.SmartObjects.Runtime
{
    public class DefaultMethodCollection : CollectionBaseXmlTextSerializable<DefaultMethod, SmartObjectDefault>
    {

        #region Constructors

        /// <summary>
        /// Internal, so only code in this assembly creates the collection; the given
        /// SmartObjectDefault is handed to the base as the container without a null check here.
        /// </summary>
        internal DefaultMethodCollection(SmartObjectDefault smartObjectDefault)
            : base(smartObjectDefault)
        {
        }

        #endregion

        #region Methods
        #region Xml Serializable

        public override void WriteXml(XmlTextWriter writer)
        {
            throw new NotImplementedException("Method not implemented");
        }

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns></returns>
        public override void ReadXml(XmlTextReader reader)
        {
            throw new NotImplementedException("Method not implemented");
        }

        #endregion
        #endregion
    }
}
