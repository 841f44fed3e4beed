using System.Collections;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Provides API support for a specific day of the week in which time is expressed
	/// </summary>
	public sealed class WeekDay : PersistableContainerObject
	{
		private short _fromHour;
		private short _fromMinute;
		private string _metaData;
		private short _toHour;
		private short _toMinute;
		private bool _isWorkingDay;

		/// <summary>
		/// Default constructor
		/// </summary>
		internal WeekDay()
		{
			// Days are created only by the owning WorkingHours, lazily or during load, never by
			// callers directly.
			IsPublicCreatable = false;
		}

		/// <summary>
		/// The working hours this day belongs to.
		/// </summary>
		public WorkingHours Parent
		{
			// The cast assumes the container is always a WorkingHours; a day placed in any other
			// container makes this throw.
			get { return (WorkingHours)Container; }
		}

		/// <summary>
		/// The hours when the day starts.
		/// </summary>
		public short FromHour
		{
			get
			{
				return _fromHour;
			}
			set
			{
				OnNotifyPropertyChanged("FromHour", ref _fromHour, value);
			}
		}

		/// <summary>
		/// The minute when the day starts.
		/// </summary>
		public short FromMinute
		{
			get
			{
				return _fromMinute;
			}
			set
			{
				OnNotifyPropertyChanged("FromMinute", ref _fromMinute, value);
			}
		}

		/// <summary>
		/// Support property for future expansion
		/// </summary>
		public string MetaData
		{
			get
			{
				return _metaData;
			}
			set
			{
				OnNotifyPropertyChanged("MetaData", ref _metaData, value);
			}
		}

		/// <summary>
		/// The hour when the day ends.
		/// </summary>
		public short ToHour
		{
			get
			{
				return _toHour;
			}
			set
			{
				OnNotifyPropertyChanged("ToHour", ref _toHour, value);
			}
		}

		/// <summary>
		/// The minute when the day ends.
		/// </summary>
		public short ToMinute
		{
			get
			{
				return _toMinute;
			}
			set
			{
				OnNotifyPropertyChanged("ToMinute", ref _toMinute, value);
			}
		}

		/// <summary>
		/// Flags if the day is considered working.
		/// </summary>
		public bool IsWorkingDay
		{
			get
			{
				return _isWorkingDay;
			}
			set
			{
				OnNotifyPropertyChanged("IsWorkingDay", ref _isWorkingDay, value);
			}
		}

		/// <summary>
		/// See <see cref="PersistableObject.OnLoad"/> for more infomration.
		/// </summary>
		/// <param name="content">See <see cref="PersistableObject.OnLoad"/> for more infomration.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("FromHour"))
				FromHour = content.GetPropertyAsShort("FromHour");

			if (content.HasProperty("FromMinute"))
				FromMinute = content.GetPropertyAsShort("FromMinute");

			if (content.HasProperty("ToHour"))
				ToHour = content.GetPropertyAsShort("ToHour");

			if (content.HasProperty("ToMinute"))
				ToMinute = content.GetPropertyAsShort("ToMinute");

			if (content.HasProperty("IsWorkingDay"))
				IsWorkingDay = content.GetPropertyAsBoolean("IsWorkingDay");

			if (content.HasProperty("MetaData"))
				MetaData = content.GetPropertyAsString("MetaData");

			// Assigning through the setters raises change notifications and marks the day
			// modified; loading is not an edit, so the flag is reset afterwards.
			SetModified(false);
		}

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// A second Dispose call returns early, so the base dispose runs only once.
			if (IsDisposed)
				return;

			_metaData = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// See <see cref="PersistableObject.OnSave"/> for more information.
		/// </summary>
		/// <param name="content">See <see cref="PersistableObject.OnSave"/> for more information.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Zero values and a false flag are not written, so a saved day holds only the fields
			// that differ from the defaults; OnLoad leaves missing keys at their default values.
			if (_fromHour != 0)
				content.SetProperty("FromHour", _fromHour);

			if (_fromMinute != 0)
				content.SetProperty("FromMinute", _fromMinute);

			if (!string.IsNullOrEmpty(_metaData))
				content.SetProperty("MetaData", _metaData);

			if (_toHour != 0)
				content.SetProperty("ToHour", _toHour);

			if (_toMinute != 0)
				content.SetProperty("ToMinute", _toMinute);

			if (_isWorkingDay)
				content.SetProperty("IsWorkingDay", _isWorkingDay);

			SetModified(false);
		}

		/// <summary>
		/// See <see cref="PersistableObject.Clone&lt;T&gt;"/> for more information.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public override T Clone<T>()
		{
			// Every property is copied through its setter, so the copy raises change notifications
			// and may report itself modified.
			WeekDay day = base.Clone<WeekDay>();

			day.FromHour = FromHour;
			day.FromMinute = FromMinute;
			day.MetaData = MetaData;
			day.ToHour = ToHour;
			day.ToMinute = ToMinute;
			day.IsWorkingDay = IsWorkingDay;

			return day as T;
		}

		/// <summary>
		/// See <see cref="PersistableObject.ContainedList"/> for more information.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			// A day is not kept in a list of siblings, so it reports no contained list.
			get { return null; }
		}
	}
}
