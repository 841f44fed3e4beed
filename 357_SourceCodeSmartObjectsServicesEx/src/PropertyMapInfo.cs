/*
 * Describes how one SmartObject property maps to an EWS property. It holds the definition to load,
 * a function that converts a loaded value for output, and a function that builds a search filter
 * from an input value. The constructors chain, so an omitted converter defaults to returning the
 * value unchanged and an omitted filter defaults to an IsEqualTo on the definition. Instances are
 * made only through the Create overloads.
 */
using System;
using EwsSchema = Microsoft.Exchange.WebServices.Data;

namespace SourceCode.SmartObjects.Services.Exchange
{
    internal class PropertyMapInfo
    {
        private readonly Func<object, object> _valueFunc;
        private readonly Func<object, EwsSchema.SearchFilter> _filterFunc;

        internal EwsSchema.PropertyDefinitionBase PropertyDefinition { get; }

        private PropertyMapInfo(EwsSchema.PropertyDefinitionBase propertyDefinition)
            : this(propertyDefinition, o => o)
        {
        }

        /// <summary>
        /// Runs the converter. Both mappers call it on each loaded value before storing it in a
        /// row.
        /// </summary>
        internal object GetValue(object valueObject)
        {
            return _valueFunc(valueObject);
        }

        /// <summary>
        /// Mappers skip an input whose filter comes back null.
        /// </summary>
        internal EwsSchema.SearchFilter GetFilter(object valueObject)
        {
            return _filterFunc(valueObject);
        }

        /// <summary>
        /// The default filter compares against the raw input value, not the converted one.
        /// </summary>
        private PropertyMapInfo(EwsSchema.PropertyDefinitionBase propertyDefinition, Func<object, object> valueExpression)
            : this(propertyDefinition, valueExpression, o => new EwsSchema.SearchFilter.IsEqualTo(propertyDefinition, o))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyMapInfo"/> class.
        /// Note: Result should always be of same type as for PropertyDefinition Type
        /// </summary>
        /// <param name="propertyDefinition">propertyDefinition</param>
        /// <param name="filterExpression">Func which returns Search Filter based on the provided input</param>
        private PropertyMapInfo(EwsSchema.PropertyDefinitionBase propertyDefinition, Func<object, EwsSchema.SearchFilter> filterExpression)
            : this(propertyDefinition, o => o, filterExpression)
        {
        }

        private PropertyMapInfo(EwsSchema.PropertyDefinitionBase propertyDefinition, Func<object, object> valueFunc, Func<object, EwsSchema.SearchFilter> filterFunc)
        {
            this.PropertyDefinition = propertyDefinition;
            this._valueFunc = valueFunc;
            this._filterFunc = filterFunc;
        }

        internal static PropertyMapInfo Create(EwsSchema.PropertyDefinitionBase propertyDefinition)
        {
            return new PropertyMapInfo(propertyDefinition);
        }

        internal static PropertyMapInfo Create(EwsSchema.PropertyDefinitionBase propertyDefinition, Func<object, EwsSchema.SearchFilter> filterExpression)
        {
            return new PropertyMapInfo(propertyDefinition, filterExpression);
        }

        internal static PropertyMapInfo Create<T>(EwsSchema.PropertyDefinitionBase propertyDefinition, Func<T, object> valueExpression)
        {
            // Wraps the typed converter with a cast to T. A value of another type throws
            // InvalidCastException when GetValue runs, not when the entry is created.
            return new PropertyMapInfo(propertyDefinition, c => valueExpression((T)c));
        }

        internal static PropertyMapInfo Create<T>(EwsSchema.PropertyDefinitionBase propertyDefinition, Func<T, object> valueExpression, Func<object, EwsSchema.SearchFilter> filterExpression)
        {
            return new PropertyMapInfo(propertyDefinition, c => valueExpression((T)c), filterExpression);
        }
    }
}
