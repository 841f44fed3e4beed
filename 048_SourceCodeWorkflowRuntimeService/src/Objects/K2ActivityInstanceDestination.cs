/*
 * Carries one activity instance destination as plain properties. The constructor starts both field
 * lists empty, so callers can add or enumerate fields without null checks.
 */
using System.Collections.Generic;

namespace SourceCode.Workflow.RuntimeServices.Objects
{
	/// <summary>
	/// The activity instance destination of a worklist item, with its fields.
	/// </summary>
	public class K2ActivityInstanceDestination
	{
		public K2ActivityInstanceDestination()
		{
			DataFields = new List<K2DataField>();
			XmlFields = new List<K2XmlField>();
		}

		public int ID { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public string MetaData { get; set; }

		public int Priority { get; set; }

		public int ExpectedDuration { get; set; }

		public string StartDate { get; set; }

		public List<K2DataField> DataFields { get; set; }

		public List<K2XmlField> XmlFields { get; set; }
	}
}
