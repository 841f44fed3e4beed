using System;
using System.Collections.Generic;

namespace SourceCode.EventBus.Scheduler.Management
{
	/// <summary>
	/// Filters and sort fields of a schedule list. The server passes each filter to its list
	/// procedure as a parameter named after the field, and each sort field as a column name.
	/// </summary>
	[Serializable]
	public class ScheduleCriteria : Criteria
	{
		public enum FilterField
		{
			PatternType
		}

		public enum SortField
		{
			ActivationDate
		}

		[Serializable]
		public class Filter
		{
			public Filter(FilterField filterField, object value)
			{
				FilterField = filterField;
				Value = value;
			}

			public FilterField FilterField { get; private set; }

			public object Value { get; private set; }
		}

		[Serializable]
		public class Sort
		{
			public Sort(SortField sortField, SortOrder sortOrder)
			{
				SortField = sortField;
				SortOrder = sortOrder;
			}

			public SortField SortField { get; private set; }

			public SortOrder SortOrder { get; private set; }
		}

		private List<Filter> _filterFields = new List<Filter>();
		private List<Sort> _sortFields = new List<Sort>();

		public List<Filter> FilterFields
		{
			get { return _filterFields; }
		}

		public List<Sort> SortFields
		{
			get { return _sortFields; }
		}
	}
}
