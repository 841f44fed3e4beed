#region Namespaces.

using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SourceCode.Workflow.Client;

#endregion

namespace SourceCode.Services.DataContracts.Filter
{
	/// <summary>
	/// A worklist query: the filters, in order, joined by their logical operators, and the sort
	/// order, as the workflow client's WorklistCriteria takes them. It arrives as the body of a
	/// filtered request or as the XML of a filter query option.
	/// </summary>
	[DataContract(Name = "Criteria", Namespace = "http://schemas.k2.com/worklist/d1")]
	[XmlRoot(ElementName = "Criteria", Namespace = "http://schemas.k2.com/worklist/d1")]
	public class Criteria
	{
		#region Public Properties.

		[DataMember(Name = "Filters")]
		[XmlElement(ElementName = "Filters")]
		public CriteriaFilterCollection Filters { get; set; }

		[DataMember(Name = "Sorts")]
		[XmlElement(ElementName = "Sorts")]
		public CriteriaSortCollection Sorts { get; set; }

		[DataMember(Name = "Platform")]
		[XmlAttribute(AttributeName = "Platform")]
		public string Platform { get; set; }

		#endregion

		public static Criteria Deserialize(string xml)
		{
			using (var reader = new StringReader(xml))
			{
				return (Criteria)new XmlSerializer(typeof(Criteria)).Deserialize(reader);
			}
		}

		/// <summary>
		/// Each filter value is read as its ValueType with the invariant culture.
		/// </summary>
		internal WorklistCriteria ToApi()
		{
			var criteria = new WorklistCriteria();
			if (!String.IsNullOrEmpty(Platform))
				criteria.Platform = Platform;

			if (Filters != null)
			{
				foreach (CriteriaFilter filter in Filters)
					criteria.AddFilterField((WCLogical)filter.Logical, (WCField)filter.Field, filter.SubField, (WCCompare)filter.Comparison, ToValue(filter.Value, filter.ValueType));
			}

			if (Sorts != null)
			{
				foreach (CriteriaSort sort in Sorts)
					criteria.AddSortField((WCField)sort.Field, sort.SubField, (WCSortOrder)sort.SortOrder);
			}

			return criteria;
		}

		private static object ToValue(string value, ValueType valueType)
		{
			if (value == null)
				return null;

			switch (valueType)
			{
				case ValueType.Boolean:
					return Boolean.Parse(value);
				case ValueType.Date:
					return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				case ValueType.Decimal:
					return Decimal.Parse(value, CultureInfo.InvariantCulture);
				case ValueType.Double:
					return Double.Parse(value, CultureInfo.InvariantCulture);
				case ValueType.Integer:
					return Int32.Parse(value, CultureInfo.InvariantCulture);
				case ValueType.Long:
					return Int64.Parse(value, CultureInfo.InvariantCulture);
				default:
					return value;
			}
		}
	}
}
