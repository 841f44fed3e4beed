/*
 * Attribute that tags a member with a ContentType; the constructor sets it, and
 * ContentAttributeType reads or replaces it later.
 */
using System;

namespace SourceCode.SmartObjects.Client.Attributes
{
    public class ContentAttribute : Attribute
    {
        private ContentType _contentType;
        public ContentType ContentAttributeType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }

        /// <summary>
        /// Public Constructor.
        /// </summary>
        /// <param name="contentType"></param>
        public ContentAttribute(ContentType contentType)
        {
            _contentType = contentType;
        }
    }
}
