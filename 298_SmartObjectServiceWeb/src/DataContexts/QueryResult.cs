/*
 * Holds one page of query results: the items, the total count and how many records were skipped.
 */
using System.Collections.Generic;

namespace SmartObjectService.Web.DataContexts
{
	public class QueryResult<T>
	{
		public QueryResult()
		{
		}

		public int TotalCount { get; set; }

		public List<T> Items { get; set; }

		public int ItemCount => Items.Count;
		public int SkippedRecords { get; set; }
	}
}
