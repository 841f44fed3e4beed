/*
 * Reads named properties of the broker's first service object into a filter map of value type T;
 * BuildStrategy creates the filter and converts each name in turn, in the order given.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    internal class ValueFilter<T> : FilterIndex<T> where T : struct, IComparable, IFormattable, IConvertible
    {
        private ServiceObject serviceObject;

        private ValueFilter(ServiceAssemblyBase broker)
        {
            this.serviceObject = broker.Service.ServiceObjects[0];
        }
        public static ValueFilter<T> BuildStrategy(ServiceAssemblyBase broker, params string[] propertyNames)
        {
            var strategy = new ValueFilter<T>(broker);
            foreach (var name in propertyNames)
                strategy.BuildFilter(name);

            return strategy;
        }

        /// <summary>
        /// A property TryGetPropertyValue cannot read gets default(T); a value already of type T is
        /// stored as is; for an enum T the text is parsed ignoring case; anything else goes through
        /// Convert.ChangeType. Example: for int, a stored "5" becomes 5. An InvalidCastException
        /// from that conversion is rethrown as ArgumentException naming the property.
        /// </summary>
        private void BuildFilter(string propertyName)
        {
            T convertedValue;
            object propValue;
            if (!serviceObject.TryGetPropertyValue(propertyName, out propValue))
            {
                this.AddFilter(propertyName, default(T));
            }
            else if (propValue is T)
            {
                this.AddFilter(propertyName, (T)propValue);
            }
            else if (typeof(T).IsEnum && Enum.TryParse(propValue.ToString(), true, out convertedValue))
            {
                this.AddFilter(propertyName, convertedValue);
            }
            else
            {
                try
                {
                    convertedValue = (T)Convert.ChangeType(propValue, typeof(T));
                    this.AddFilter(propertyName, convertedValue);
                }
                catch (InvalidCastException ex)
                {
                    throw new ArgumentException(propertyName + " " + Resources.exInputPropertyFormat, propertyName, ex);
                }
            }
        }
    }
}
