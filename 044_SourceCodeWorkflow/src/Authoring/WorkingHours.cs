using System.Collections;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Provides methods for setting the working hours for a process or activity.
	/// </summary>
	public sealed class WorkingHours : PersistableContainerObject, IWorkingHours
	{
		private bool _useParentSettings;
		private ExceptionDayCollection _exceptionDays;
		private bool _supportDayLightSavings;
		private short _timeZone;
		private WeekDay _sunday;
		private WeekDay _monday;
		private WeekDay _tuesday;
		private WeekDay _wednesday;
		private WeekDay _thursday;
		private WeekDay _friday;
		private WeekDay _saturday;

		/// <summary>
		/// Internal constructor, this object is created automatically with either a <see cref="Process"/> or <see cref="Activity"/>.  
		/// Use the property <see cref="Process.WorkingHours"/> or <see cref="Activity.WorkingHours"/> to access the object.
		/// </summary>
		internal WorkingHours()
		{
			// A new WorkingHours inherits from its parent and observes daylight saving until it is
			// told otherwise.
			_useParentSettings = true;
			_supportDayLightSavings = true;
			IsPublicCreatable = false;
			SetModified(false);
		}

		/// <summary>
		/// The parent of this working hours object.
		/// </summary>
		public PersistableContainerObject Parent
		{
			get { return Container; }
		}

		/// <summary>
		/// List of exceptions to definde special days during the day in which the normal working day is variable or not work at all.
		/// </summary>
		public ExceptionDayCollection ExceptionDays
		{
			get
			{
				if (_exceptionDays == null)
				{
					_exceptionDays = new ExceptionDayCollection(this);

				}
				return _exceptionDays;
			}
		}

		/// <summary>
		/// Flags if this working hours supportes day light savings.
		/// </summary>
		public bool SupportDayLightSavings
		{
			get
			{
				return _supportDayLightSavings;
			}
			set
			{
				OnNotifyPropertyChanged("SupportDayLightSavings", ref _supportDayLightSavings, value);
			}
		}
		/// <summary>
		/// The time zone to evaluate time expressed by this working hours.
		/// </summary>
		public short TimeZone
		{
			get
			{
				return _timeZone;
			}
			set
			{
				OnNotifyPropertyChanged("TimeZone", ref _timeZone, value);
			}
		}

		/// <summary>
		/// Flags to use the settings defined for the process when an activity does not have a <see cref="WorkingHours">WorkingHours</see> defined.
		/// </summary>
		public bool UseParentSettings
		{
			get
			{
				return _useParentSettings;
			}
			set
			{
				OnNotifyPropertyChanged("UseParentSettings", ref _useParentSettings, value);
			}
		}

		/// <summary>
		/// The wee day information for when Sunday occurs.
		/// </summary>
		public WeekDay Sunday
		{
			get
			{
				// The day is created on first read and assigned through the private setter, so
				// even reading a day can raise a change notification.
				if (_sunday == null) Sunday = new WeekDay();
				return _sunday;
			}
			private set
			{
				OnNotifyPropertyChanged("Sunday", ref _sunday, value);
			}
		}

		/// <summary>
		/// The wee day information for when Monday occurs.
		/// </summary>
		public WeekDay Monday
		{
			get
			{
				if (_monday == null) Monday = new WeekDay();
				return _monday;
			}
			private set
			{
				OnNotifyPropertyChanged("Monday", ref _monday, value);
			}
		}

		/// <summary>
		/// The wee day information for when Tuesday occurs.
		/// </summary>
		public WeekDay Tuesday
		{
			get
			{
				if (_tuesday == null) Tuesday = new WeekDay();
				return _tuesday;
			}
			private set
			{
				OnNotifyPropertyChanged("Tuesday", ref _tuesday, value);
			}
		}

		/// <summary>
		/// The wee day information for when Wednesday occurs.
		/// </summary>
		public WeekDay Wednesday
		{
			get
			{
				if (_wednesday == null) Wednesday = new WeekDay();
				return _wednesday;
			}
			private set
			{
				OnNotifyPropertyChanged("Wednesday", ref _wednesday, value);
			}
		}

		/// <summary>
		/// The week day information for when Thursday occurs.
		/// </summary>
		public WeekDay Thursday
		{
			get
			{
				if (_thursday == null) Thursday = new WeekDay();
				return _thursday;
			}
			private set
			{
				OnNotifyPropertyChanged("Thursday", ref _thursday, value);
			}
		}

		/// <summary>
		/// The week day information for when Friday occurs.
		/// </summary>
		public WeekDay Friday
		{
			get
			{
				if (_friday == null) Friday = new WeekDay();
				return _friday;
			}
			private set
			{
				OnNotifyPropertyChanged("Friday", ref _friday, value);
			}
		}

		/// <summary>
		/// The week day information for when Saturday occurs.
		/// </summary>
		public WeekDay Saturday
		{
			get
			{
				if (_saturday == null) Saturday = new WeekDay();
				return _saturday;
			}
			private set
			{
				OnNotifyPropertyChanged("Saturday", ref _saturday, value);
			}
		}

		PersistableContainerObject IWorkingHours.Parent
		{
			get { return Parent; }
		}

		/// <summary>
		/// See <see cref="PersistableObject.OnLoad"/> for more information.
		/// </summary>
		/// <param name="content">See <see cref="PersistableObject.OnLoad"/> for more information.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("UseParentSettings"))
				UseParentSettings = content.GetPropertyAsBoolean("UseParentSettings");

			// When parent settings are in use nothing else is read, even if the stored content
			// holds day or time zone values.
			if (!UseParentSettings)
			{
				if (content.HasProperty("SupportDayLightSavings"))
					SupportDayLightSavings = content.GetPropertyAsBoolean("SupportDayLightSavings");

				if (content.HasProperty("TimeZone"))
					TimeZone = content.GetPropertyAsShort("TimeZone");

				// The existing day, created here if needed, is passed in as the target, and the
				// returned object replaces the field through the setter.
				if (content.HasProperty("Sunday"))
					Sunday = (WeekDay)content.GetPropertyAsPersistableObject("Sunday", Sunday);

				if (content.HasProperty("Monday"))
					Monday = (WeekDay)content.GetPropertyAsPersistableObject("Monday", Monday);

				if (content.HasProperty("Tuesday"))
					Tuesday = (WeekDay)content.GetPropertyAsPersistableObject("Tuesday", Tuesday);

				if (content.HasProperty("Wednesday"))
					Wednesday = (WeekDay)content.GetPropertyAsPersistableObject("Wednesday", Wednesday);

				if (content.HasProperty("Thursday"))
					Thursday = (WeekDay)content.GetPropertyAsPersistableObject("Thursday", Thursday);

				if (content.HasProperty("Friday"))
					Friday = (WeekDay)content.GetPropertyAsPersistableObject("Friday", Friday);

				if (content.HasProperty("Saturday"))
					Saturday = (WeekDay)content.GetPropertyAsPersistableObject("Saturday", Saturday);

				// Exception days are read into the lazily created collection, so merely loading
				// them creates it.
				if (content.HasProperty("ExceptionDays"))
					content.GetListProperty("ExceptionDays", ExceptionDays);
			}

			SetModified(false);
		}

		/// <summary>
		/// See <see cref="PersistableObject.CreateNonPublicInstance"/> for more information.
		/// </summary>
		/// <param name="name">See <see cref="PersistableObject.CreateNonPublicInstance"/> for more information.</param>
		/// <returns>See <see cref="PersistableObject.CreateNonPublicInstance"/> for more information.</returns>
		protected override PersistableObject CreateNonPublicInstance(string name)
		{
			// Days and exception days cannot be created publicly, so the serializer has to ask
			// here for them by name.
			switch (name)
			{
				case "ExceptionDay": return new ExceptionDay();
				case "WeekDay": return new WeekDay();
				default: return base.CreateNonPublicInstance(name);
			}
		}

		/// <summary>
		/// See <see cref="PersistableObject.OnSave"/> for more information.
		/// </summary>
		/// <param name="content">See <see cref="PersistableObject.OnSave"/> for more information.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// With parent settings in use only the base content is written; on reload the flag
			// then keeps its default of true.
			if (!UseParentSettings)
			{
				content.SetProperty("UseParentSettings", UseParentSettings);

				if (_timeZone != 0)
					content.SetProperty("TimeZone", _timeZone);

				content.SetProperty("SupportDayLightSavings", _supportDayLightSavings);

				// The backing fields are tested so that saving does not create days that were
				// never read.
				if (_sunday != null)
					content.SetProperty("Sunday", _sunday);

				if (_monday != null)
					content.SetProperty("Monday", _monday);

				if (_tuesday != null)
					content.SetProperty("Tuesday", _tuesday);

				if (_wednesday != null)
					content.SetProperty("Wednesday", _wednesday);

				if (_thursday != null)
					content.SetProperty("Thursday", _thursday);

				if (_friday != null)
					content.SetProperty("Friday", _friday);

				if (_saturday != null)
					content.SetProperty("Saturday", _saturday);

				// An empty exception list is skipped, so reloading leaves the collection
				// uncreated.
				if ((_exceptionDays != null) && (_exceptionDays.Count > 0))
					content.SetListProperty("ExceptionDays", ExceptionDays);

			}
			SetModified(false);
		}

		/// <summary>
		/// See <see cref="PersistableObject.Dispose(bool)"/> for more information.
		/// </summary>
		/// <param name="disposing">See <see cref="PersistableObject.Dispose(bool)"/> for more information.</param>
		protected override void Dispose(bool disposing)
		{
			// Child objects are disposed only on an explicit dispose; the references are cleared
			// in both cases.
			if (disposing)
			{
				if (_exceptionDays != null) _exceptionDays.Dispose();

				if (_sunday != null) _sunday.Dispose();
				if (_monday != null) _monday.Dispose();
				if (_tuesday != null) _tuesday.Dispose();
				if (_wednesday != null) _wednesday.Dispose();
				if (_thursday != null) _thursday.Dispose();
				if (_friday != null) _friday.Dispose();
				if (_saturday != null) _saturday.Dispose();
			}
			_exceptionDays = null;

			_sunday = null;
			_monday = null;
			_tuesday = null;
			_wednesday = null;
			_thursday = null;
			_friday = null;
			_saturday = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// See <see cref="PersistableObject.Clone&lt;T&gt;"/> for more information.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public override T Clone<T>()
		{
			WorkingHours hours = base.Clone<WorkingHours>();

			hours.UseParentSettings = UseParentSettings;
			hours.TimeZone = TimeZone;
			hours.SupportDayLightSavings = SupportDayLightSavings;

			// Only days that exist are cloned. The copy's days stay null and are created on first
			// access.
			if (_sunday != null) hours.Sunday = Sunday.Clone<WeekDay>();
			if (_monday != null) hours.Monday = Monday.Clone<WeekDay>();
			if (_tuesday != null) hours.Tuesday = Tuesday.Clone<WeekDay>();
			if (_wednesday != null) hours.Wednesday = Wednesday.Clone<WeekDay>();
			if (_thursday != null) hours.Thursday = Thursday.Clone<WeekDay>();
			if (_friday != null) hours.Friday = Friday.Clone<WeekDay>();
			if (_saturday != null) hours.Saturday = Saturday.Clone<WeekDay>();

			if (_exceptionDays != null)
			{
				// The copy's collection is cleared before the items are added, so anything the
				// base clone placed in it is not duplicated.
				hours.ExceptionDays.Clear();
				foreach (ExceptionDay day in ExceptionDays)
				{
					hours.ExceptionDays.Add(day.Clone<ExceptionDay>());
				}
			}
			return hours as T;
		}

		/// <summary>
		/// See <see cref="PersistableObject.ContainedList"/> for more information.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get { return null; }
		}
	}
}
