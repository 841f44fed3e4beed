/*
 * Pairs a default method type with an optional link to a SmartMethodDefinition, and reports the
 * method's name from the linked method when one is set.
 */
using System;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class DefaultMethod : ContainerXmlTextSerializable
    {
        private SmartMethodDefinition _method;
        private DefaultMethodType _type;
        private string _methodName = string.Empty;
        private string _name = string.Empty;

        public DefaultMethod()
        {
        }

        public SmartMethodDefinition Method
        {
            get { return _method; }
            internal set { _method = value; }
        }

        /// <summary>
        /// Prefers the linked method's name, so renaming that method changes this value; with no
        /// link it falls back to the stored name, which is empty by default.
        /// </summary>
        public string MethodName
        {
            get
            {
                if (Method != null)
                {
                    return Method.Name;
                }
                return _methodName;
            }
        }

        /// <summary>
        /// Null when the container is anything other than a SmartObjectDefault.
        /// </summary>
        public SmartObjectDefault SmartObjectDefault
        {
            get { return Container as SmartObjectDefault; }
        }

        public DefaultMethodType Type
        {
            get { return _type; }
            internal set { _type = value; }
        }

        public override void ReadXml(XmlTextReader reader)
        {
            throw new Exception("Method not implemented");
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            throw new Exception("Method not implemented");
        }
    }
}
