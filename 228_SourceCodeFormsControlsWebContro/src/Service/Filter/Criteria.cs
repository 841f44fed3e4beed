using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SourceCode.Workflow.Client;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Filter
{
	/// <summary>
	/// A worklist query as the worklist's filter picker posts it: the filters, in order, joined by their
	/// logical operators, and the sort order, as the workflow client's WorklistCriteria takes them.
	/// </summary>
	[XmlRoot(ElementName = "Criteria", Namespace = Uris.Worklist)]
	[DataContract(Name = "Criteria", Namespace = Uris.Worklist)]
	public class Criteria
	{
		[DataMember(Name = "Filters")]
		public CriteriaFilterCollection Filters { get; set; }

		[DataMember(Name = "Sorts")]
		public CriteriaSortCollection Sorts { get; set; }

		[XmlAttribute(AttributeName = "Platform")]
		[DataMember(Name = "Platform")]
		public string Platform { get; set; }

		public static Criteria Deserialize(string xml)
		{
			using (var reader = new StringReader(xml))
			{
				return (Criteria)new XmlSerializer(typeof(Criteria)).Deserialize(reader);
			}
		}

		/// <summary>
		/// Fields map to the workflow client's by name; each filter value is read as its ValueType in the
		/// invariant culture.
		/// </summary>
		internal WorklistCriteria ToApi()
		{
			var criteria = new WorklistCriteria();
			if (!string.IsNullOrEmpty(Platform))
				criteria.Platform = Platform;

			if (Filters != null)
			{
				foreach (CriteriaFilter filter in Filters)
					criteria.AddFilterField((WCLogical)filter.Logical, ToApi(filter.Field), filter.SubField, (WCCompare)filter.Comparison, ToValue(filter.Value, filter.ValueType));
			}

			if (Sorts != null)
			{
				foreach (CriteriaSort sort in Sorts)
					criteria.AddSortField(ToApi(sort.Field), sort.SubField, (WCSortOrder)sort.SortOrder);
			}

			return criteria;
		}

		private static WCField ToApi(CriteriaField field)
		{
			return (WCField)Enum.Parse(typeof(WCField), field.ToString());
		}

		private static object ToValue(string value, ValueType valueType)
		{
			if (value == null)
				return null;

			switch (valueType)
			{
				case ValueType.Boolean:
					return bool.Parse(value);
				case ValueType.Date:
					return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				case ValueType.Decimal:
					return decimal.Parse(value, CultureInfo.InvariantCulture);
				case ValueType.Double:
					return double.Parse(value, CultureInfo.InvariantCulture);
				case ValueType.Integer:
					return int.Parse(value, CultureInfo.InvariantCulture);
				case ValueType.Long:
					return long.Parse(value, CultureInfo.InvariantCulture);
				default:
					return value;
			}
		}
	}
}
