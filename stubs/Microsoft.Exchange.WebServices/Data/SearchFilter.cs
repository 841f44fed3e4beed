// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A restriction of a find request, written as its Restriction element.</summary>
    public abstract class SearchFilter
    {
        internal abstract void WriteTo(XmlWriter writer);

        public class IsEqualTo : SearchFilter
        {
            private readonly PropertyDefinitionBase _property;
            private readonly object _value;

            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
                _property = propertyDefinition;
                _value = value;
            }

            public PropertyDefinitionBase PropertyDefinition
            {
                get { return _property; }
            }

            public object Value
            {
                get { return _value; }
            }

            internal override void WriteTo(XmlWriter writer)
            {
                writer.WriteStartElement("IsEqualTo", ExchangeService.TypesNamespace);
                ServiceObject.WriteFieldUri(writer, _property);
                writer.WriteStartElement("FieldURIOrConstant", ExchangeService.TypesNamespace);
                writer.WriteStartElement("Constant", ExchangeService.TypesNamespace);
                writer.WriteAttributeString("Value", ServiceObject.ToText(_value));
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        public class ContainsSubstring : SearchFilter
        {
            private readonly PropertyDefinitionBase _property;
            private readonly string _value;
            private readonly ContainmentMode _containmentMode;
            private readonly ComparisonMode _comparisonMode;

            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value)
                : this(propertyDefinition, value, ContainmentMode.Substring, ComparisonMode.IgnoreCase)
            {
            }

            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value, ContainmentMode containmentMode, ComparisonMode comparisonMode)
            {
                _property = propertyDefinition;
                _value = value;
                _containmentMode = containmentMode;
                _comparisonMode = comparisonMode;
            }

            internal override void WriteTo(XmlWriter writer)
            {
                writer.WriteStartElement("Contains", ExchangeService.TypesNamespace);
                writer.WriteAttributeString("ContainmentMode", _containmentMode.ToString());
                writer.WriteAttributeString("ContainmentComparison", _comparisonMode.ToString());
                ServiceObject.WriteFieldUri(writer, _property);
                writer.WriteStartElement("Constant", ExchangeService.TypesNamespace);
                writer.WriteAttributeString("Value", _value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        public class SearchFilterCollection : SearchFilter, IEnumerable<SearchFilter>
        {
            private readonly Collection<SearchFilter> _filters = new Collection<SearchFilter>();

            public SearchFilterCollection()
                : this(LogicalOperator.And)
            {
            }

            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters)
            {
                LogicalOperator = logicalOperator;
                foreach (var filter in searchFilters)
                    _filters.Add(filter);
            }

            public LogicalOperator LogicalOperator { get; set; }

            public int Count
            {
                get { return _filters.Count; }
            }

            public void Add(SearchFilter searchFilter)
            {
                _filters.Add(searchFilter);
            }

            public IEnumerator<SearchFilter> GetEnumerator()
            {
                return _filters.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            internal override void WriteTo(XmlWriter writer)
            {
                if (_filters.Count == 1)
                {
                    _filters[0].WriteTo(writer);
                    return;
                }
                writer.WriteStartElement(LogicalOperator.ToString(), ExchangeService.TypesNamespace);
                foreach (var filter in _filters)
                    filter.WriteTo(writer);
                writer.WriteEndElement();
            }
        }
    }
}
