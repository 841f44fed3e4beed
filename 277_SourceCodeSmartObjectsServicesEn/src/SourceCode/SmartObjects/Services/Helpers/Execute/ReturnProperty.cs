/*
 * Wraps a service object property as an output column and fixes its .NET data type from the
 * SmartObject type at construction.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Helpers.Execute
{
    public class ReturnProperty : IProperty
    {
        private readonly Property _property;

        public ReturnProperty(Property property, ValueConverter valueConverter)
        {
            if (property == null)
                throw new ArgumentNullException("property");
            if (valueConverter == null)
                throw new ArgumentNullException("valueConverter");
            _property = property;
            DataType = valueConverter.GetDotNetType(property.SoType);
        }

        public Type DataType { get; private set; }

        /// <summary>
        /// Settable so the creator can assign the column and row-slot position after construction;
        /// it stays 0 until then.
        /// </summary>
        public int Index { get; set; }

        public string Name
        {
            get { return _property.Name; }
        }

        public SoType SoType
        {
            get { return _property.SoType; }
        }
    }
}
