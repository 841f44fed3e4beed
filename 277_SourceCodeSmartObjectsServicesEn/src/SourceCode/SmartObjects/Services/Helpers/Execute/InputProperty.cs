/*
 * Wraps either a service object property or a method parameter as an execution input, exposing a
 * common name, type, value and typed read whichever one backs it. The .NET data type is fixed at
 * construction from the SmartObject type. The wrapped value is normalized in place by the value
 * converter before it is stored.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Helpers.Execute
{
    public class InputProperty : IProperty
    {
        private readonly MethodParameter _methodParameter;
        private readonly Property _property;
        private readonly ValueConverter _valueConverter;

        public InputProperty(Property property, ValueConverter valueConverter)
            : this(valueConverter, property != null ? property.SoType : default(SoType))
        {
            if (property == null)
                throw new ArgumentNullException("property");
            // Rewrites the property's value in place before the property is wrapped.
            valueConverter.FormatValue(property);
            _property = property;
        }

        public InputProperty(MethodParameter parameter, ValueConverter valueConverter)
            : this(valueConverter, parameter != null ? parameter.SoType : default(SoType))
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            valueConverter.FormatValue(parameter);
            _methodParameter = parameter;
        }

        private InputProperty(ValueConverter valueConverter, SoType soType)
        {
            if (valueConverter == null)
                throw new ArgumentNullException("valueConverter");
            _valueConverter = valueConverter;
            DataType = valueConverter.GetDotNetType(soType);
        }

        public Type DataType { get; private set; }

        public MethodParameter MethodParameter
        {
            get { return _methodParameter; }
        }

        public string Name
        {
            // Only one of the two backing fields is set, so these members read from the property
            // when it is present and otherwise from the parameter.
            get { return _property != null ? _property.Name : _methodParameter.Name; }
        }

        public Property Property
        {
            get { return _property; }
        }

        public SoType SoType
        {
            get { return _property != null ? _property.SoType : _methodParameter.SoType; }
        }

        public object Value
        {
            get { return _property != null ? _property.Value : _methodParameter.Value; }
        }

        /// <summary>
        /// Converts the current, already formatted Value to T through the shared converter.
        /// </summary>
        public T GetConvertedValue<T>()
        {
            return _valueConverter.GetValue<T>(this);
        }
    }
}
