/*
 * Holds a serializable copy of one activity instance of a work item: names, description, metadata,
 * priority, expected duration, start date, three identifiers and two lists of data fields. Apart
 * from the derived Overdue value it has only plain get/set properties, so the XML serializer used
 * for the work list can write and rebuild it. The containing work list item reads these values by
 * column name for display and sorting, and calls Dispose when it is itself disposed.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Workflow.TaskList.K2Factory.Serializable
{
	[Serializable()]
	public class SerializableActivityInstance
	{
		/// <summary>
		/// The number of hours after the expected end during which Overdue reports 1 rather than 2;
		/// as a public field it is also written to and read from XML.
		/// </summary>
		public int DurationHourVariation = 24;
		private string _description;
		private string _metaData;
		private string _name;
		private string _displayName;
		private int _priority;
		private int _expectedDuration;
		private int _procInstID;
		private int _actInstID;
		private int _actID;
		private DateTime _startDate;
		private System.Collections.Generic.List<SerializableDataField> _dataFields;
		private System.Collections.Generic.List<SerializableDataField> _xmlDataFields;

		/// <summary>
		/// Parameterless constructor the XML serializer needs in order to rebuild instances.
		/// </summary>
		public SerializableActivityInstance()
		{
		}

		/// <summary>
		/// Leaves ActID, ActInstID and ProcInstID at 0 and DisplayName null; both lists are stored
		/// by reference, not copied.
		/// </summary>
		public SerializableActivityInstance(string description, string metaData, string name, int priority, int expectedDuration, DateTime startDate, System.Collections.Generic.List<SerializableDataField> dataFields, System.Collections.Generic.List<SerializableDataField> xmlDataFields)
		{
			this._description = description;
			this._metaData = metaData;
			this._name = name;
			this._priority = priority;
			this._expectedDuration = expectedDuration;
			this._startDate = startDate;
			this._dataFields = dataFields;
			this._xmlDataFields = xmlDataFields;
		}

		public SerializableActivityInstance(string description, string metaData, string name, int priority, int expectedDuration, DateTime startDate, System.Collections.Generic.List<SerializableDataField> dataFields, System.Collections.Generic.List<SerializableDataField> xmlDataFields, int actID, int actInstID, int procInstID)
		{
			this._description = description;
			this._metaData = metaData;
			this._name = name;
			this._priority = priority;
			this._expectedDuration = expectedDuration;
			this._startDate = startDate;
			this._dataFields = dataFields;
			this._xmlDataFields = xmlDataFields;
			this._actID = actID;
			this._actInstID = actInstID;
			this._procInstID = procInstID;
		}

		/// <summary>
		/// Fullest overload; the three overloads differ only in how many trailing values they set.
		/// </summary>
		public SerializableActivityInstance(string description, string metaData, string name, int priority, int expectedDuration, DateTime startDate, System.Collections.Generic.List<SerializableDataField> dataFields, System.Collections.Generic.List<SerializableDataField> xmlDataFields, int actID, int actInstID, int procInstID, string displayName)
		{
			this._description = description;
			this._metaData = metaData;
			this._name = name;
			this._priority = priority;
			this._expectedDuration = expectedDuration;
			this._startDate = startDate;
			this._dataFields = dataFields;
			this._xmlDataFields = xmlDataFields;
			this._actID = actID;
			this._actInstID = actInstID;
			this._procInstID = procInstID;
			this._displayName = displayName;
		}

		public System.Collections.Generic.List<SerializableDataField> DataFields
		{
			get
			{
				return this._dataFields;
			}
			set
			{
				this._dataFields = value;
			}
		}

		public System.Collections.Generic.List<SerializableDataField> XMLDataFields
		{
			get
			{
				return this._xmlDataFields;
			}
			set
			{
				this._xmlDataFields = value;
			}
		}

		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				this._description = value;
			}
		}

		public string MetaData
		{
			get
			{
				return this._metaData;
			}
			set
			{
				this._metaData = value;
			}
		}

		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return this._displayName;
			}
			set
			{
				this._displayName = value;
			}
		}

		public int Priority
		{
			get
			{
				return this._priority;
			}
			set
			{
				this._priority = value;
			}
		}

		public int ExpectedDuration
		{
			get
			{
				return this._expectedDuration;
			}
			set
			{
				this._expectedDuration = value;
			}
		}

		public int ActID
		{
			get
			{
				return this._actID;
			}
			set
			{
				this._actID = value;
			}
		}

		public int ActInstID
		{
			get
			{
				return this._actInstID;
			}
			set
			{
				this._actInstID = value;
			}
		}

		public int ProcInstID
		{
			get
			{
				return this._procInstID;
			}
			set
			{
				this._procInstID = value;
			}
		}

		public DateTime StartDate
		{
			get
			{
				return this._startDate;
			}
			set
			{
				this._startDate = value;
			}
		}

		/// <summary>
		/// Returns 0 while the activity is not yet due, 1 from its expected end through the grace
		/// period, and 2 after that.
		/// </summary>
		public int Overdue
		{
			get
			{
				// ExpectedDuration is read here as seconds: a start of 09:00 with 3600 gives an
				// expected end of 10:00.
				DateTime expireDate = this._startDate.AddSeconds(this._expectedDuration);
				// CompareTo gives -1, 0 or 1, and the two comparisons agree only when now is
				// before the expected end (both -1, result 0) or past the end plus the grace hours
				// (both 1, result 2); with a 10:00 end and 24 hours, 09:30 gives 0 and 10:01 the
				// next day gives 2.
				if (DateTime.Now.CompareTo(expireDate.AddHours(this.DurationHourVariation)) == DateTime.Now.CompareTo(expireDate))
					return (DateTime.Now.CompareTo(expireDate) + 1);
				// Inside the window, both boundaries included, the comparisons differ and the
				// result is 1, as at 15:00 on the same day.
				return 1;
			}
		}

		/// <summary>
		/// Only drops the references to the two field lists; the lists themselves are not cleared,
		/// and the class does not implement IDisposable.
		/// </summary>
		public void Dispose()
		{
			if ((this._dataFields != null))
			{
				this._dataFields = null;
			}
			if ((this._xmlDataFields != null))
			{
				this._xmlDataFields = null;
			}
		}
	}
}
