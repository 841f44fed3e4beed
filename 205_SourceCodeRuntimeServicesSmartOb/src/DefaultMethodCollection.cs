using System;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Collection of DefaultMethods.
    /// </summary>
    public class DefaultMethodCollection : CollectionBaseXmlTextSerializable<DefaultMethod, SmartObjectDefault>
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the DefaultMethodCollection class with a reference to the owning SmartObjectDefault.
        /// </summary>
        /// <param name="smartObjectDefault">SmartObjectDefault that owns the collection of DefaultMethods.</param>
        internal DefaultMethodCollection(SmartObjectDefault smartObjectDefault)
            : base(smartObjectDefault)
        {
        }
        #endregion

        #region Methods

        #region ReadXml
        /// <summary>
        /// Xml reading method
        /// </summary>
        /// <param name="reader">XmlTextReader object</param>
        public override void ReadXml(XmlTextReader reader)
        {
            // This collection has no XML form. Both reading and writing always throw.
            throw new System.Exception("Method not implemented");
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Xml writing method
        /// </summary>
        /// <param name="writer">XmlTextWriter object</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            throw new System.Exception("Method not implemented");
        }
        #endregion

        #endregion
    }
}
