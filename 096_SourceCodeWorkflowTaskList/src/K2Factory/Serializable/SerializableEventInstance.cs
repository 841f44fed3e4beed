/*
 * Serializable copy of one event instance: name, description, metadata, priority, start date, ID
 * and expected duration, plus a derived Overdue value that the work list item reads for display
 * and sorting.
 */
using System;

namespace SourceCode.Workflow.TaskList.K2Factory.Serializable
{
	[Serializable()]
	public class SerializableEventInstance
	{
		/// <summary>
		/// Hours after the expected end during which Overdue reports 1 rather than 2.
		/// </summary>
		public int DurationHourVariation = 24;
		private string mName;
		private int mExpectedDuration;
		private string mDescription;
		private string mMetaData;
		private int mPriority;
		private DateTime mStartDate;
		private int mID;

		public SerializableEventInstance()
		{
		}

		public SerializableEventInstance(string pName, int pExpectedDuration, string pDescription, string pMetaData, int pPriority, DateTime pStartDate, int pID)
		{
			this.mName = pName;
			this.mExpectedDuration = pExpectedDuration;
			this.mDescription = pDescription;
			this.mMetaData = pMetaData;
			this.mPriority = pPriority;
			this.mStartDate = pStartDate;
			this.mID = pID;
		}

		/// <summary>
		/// Leaves ID at 0.
		/// </summary>
		public SerializableEventInstance(string pName, int pExpectedDuration, string pDescription, string pMetaData, int pPriority, DateTime pStartDate)
		{
			this.mName = pName;
			this.mExpectedDuration = pExpectedDuration;
			this.mDescription = pDescription;
			this.mMetaData = pMetaData;
			this.mPriority = pPriority;
			this.mStartDate = pStartDate;
		}

		public string Name
		{
			get
			{
				return this.mName;
			}
			set
			{
				this.mName = value;
			}
		}

		public int ExpectedDuration
		{
			get
			{
				return this.mExpectedDuration;
			}
			set
			{
				this.mExpectedDuration = value;
			}
		}

		public string Description
		{
			get
			{
				return this.mDescription;
			}
			set
			{
				this.mDescription = value;
			}
		}

		public string MetaData
		{
			get
			{
				return this.mMetaData;
			}
			set
			{
				this.mMetaData = value;
			}
		}

		public int Priority
		{
			get
			{
				return this.mPriority;
			}
			set
			{
				this.mPriority = value;
			}
		}

		public DateTime StartDate
		{
			get
			{
				return this.mStartDate;
			}
			set
			{
				this.mStartDate = value;
			}
		}

		public int ID
		{
			get
			{
				return this.mID;
			}
			set
			{
				this.mID = value;
			}
		}

		/// <summary>
		/// Same three-state result as the activity and process copies (0 not due, 1 within the
		/// grace period, 2 past it), but here ExpectedDuration counts minutes.
		/// </summary>
		public int Overdue
		{
			get
			{
				// A start of 09:00 with 60 gives an end of 10:00; at 09:30 the result is 0, at
				// 12:00 it is 1, and at 10:30 the next day it is 2.
				DateTime expireDate = this.mStartDate.AddMinutes(this.mExpectedDuration);
				if (DateTime.Now.CompareTo(expireDate.AddHours(this.DurationHourVariation)) == DateTime.Now.CompareTo(expireDate))
					return (DateTime.Now.CompareTo(expireDate) + 1);
				return 1;
			}
		}
	}
}
