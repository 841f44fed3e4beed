/*
 * Defines a start rule for an activity that holds an optional start date, day, hour, minute and
 * second values, and a working-hours zone, each value held as a K2Field. Properties raise change
 * notifications. OnSave writes only non-default values, and OnLoad restores whatever entries
 * exist. At build time, PrepareConfigurationForBuild copies every value into the extender's
 * configuration with its runtime type, and PrepareCodeFiles loads the rule's code files from disk
 * once. Clone copies the fields, and Dispose releases them.
 */
using System;

using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.Framework.Utilities;
using SourceCode.XmlTools;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Design.WorkingHours;

namespace SourceCode.Workflow.Design.SimpleRules
{
	public class SimpleActivityStartRule : StartRule, IWorkingHoursZone
	{
		/// <summary>
		/// UseDate and UseTime are plain flags that this class saves, clones and passes into the
		/// build configuration.
		/// </summary>
		private bool _useDate;
		private bool _useTime;
		private K2Field _startDate;
		private K2Field _startDays;
		private K2Field _startHours;
		private K2Field _startMinutes;
		private K2Field _startSeconds;
		/// <summary>
		/// Set to true by the constructor; OnSave writes it only when it is false.
		/// </summary>
		private bool _useDefaultZone;
		private K2Field _zone;

		public SimpleActivityStartRule()
		{
			// The extender receives the build configuration and the code files filled in by
			// PrepareConfigurationForBuild and PrepareCodeFiles.
			this.Extender = new WindowsWorkflowExtender();
			UseDefaultZone = true;
		}

		public bool UseDate
		{
			get { return _useDate; }
			set { OnNotifyPropertyChanged("UseDate", ref _useDate, value); }
		}

		public bool UseTime
		{
			get { return _useTime; }
			set { OnNotifyPropertyChanged("UseTime", ref _useTime, value); }
		}

		/// <summary>
		/// On first read, the getter creates a K2Field owned by this rule, so callers never get
		/// null. StartDays through StartSeconds follow the same pattern. Code inside the class
		/// reads the backing fields instead, so saving, cloning and disposing do not create empty
		/// fields.
		/// </summary>
		public K2Field StartDate
		{
			get
			{
				if (_startDate == null)
				{
					_startDate = new K2Field(this);
				}
				return _startDate;
			}
			set { OnNotifyPropertyChanged("StartDate", ref _startDate, value); }
		}

		public K2Field StartDays
		{
			get
			{
				if (_startDays == null)
				{
					_startDays = new K2Field(this);
				}
				return _startDays;
			}
			set { OnNotifyPropertyChanged("StartDays", ref _startDays, value); }
		}

		public K2Field StartHours
		{
			get
			{
				if (_startHours == null)
				{
					_startHours = new K2Field(this);
				}
				return _startHours;
			}
			set { OnNotifyPropertyChanged("StartHours", ref _startHours, value); }
		}

		public K2Field StartMinutes
		{
			get
			{
				if (_startMinutes == null)
				{
					_startMinutes = new K2Field(this);
				}
				return _startMinutes;
			}
			set { OnNotifyPropertyChanged("StartMinutes", ref _startMinutes, value); }
		}

		public K2Field StartSeconds
		{
			get
			{
				if (_startSeconds == null)
				{
					_startSeconds = new K2Field(this);
				}
				return _startSeconds;
			}
			set { OnNotifyPropertyChanged("StartSeconds", ref _startSeconds, value); }
		}

		public bool UseDefaultZone
		{
			get { return _useDefaultZone; }
			set { OnNotifyPropertyChanged("UseDefaultZone", ref _useDefaultZone, value); }
		}

		/// <summary>
		/// The lazily created zone field is built without an owner and assigned through the setter,
		/// so creating it raises a change notification.
		/// </summary>
		public K2Field Zone
		{
			get
			{
				if (_zone == null)
				{
					Zone = new K2Field();
				}
				return _zone;
			}
			set { OnNotifyPropertyChanged("Zone", ref _zone, value); }
		}

		#region PersistableObject
		/// <summary>
		/// Each entry is written only when it differs from its default: the flags when true,
		/// UseDefaultZone when false, and each field when K2Field.IsNullOrEmpty reports that it has
		/// content. A field that was empty at save time is therefore absent on load and keeps its
		/// current value.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (_useDate)
				content.SetProperty("UseDate", _useDate);

			if (_useTime)
				content.SetProperty("UseTime", _useTime);

			if (!K2Field.IsNullOrEmpty(_startDate))
				content.SetProperty("StartDate", _startDate);

			if (!K2Field.IsNullOrEmpty(_startDays))
				content.SetProperty("StartDays", _startDays);

			if (!K2Field.IsNullOrEmpty(_startHours))
				content.SetProperty("StartHours", _startHours);

			if (!K2Field.IsNullOrEmpty(_startMinutes))
				content.SetProperty("StartMinutes", _startMinutes);

			if (!K2Field.IsNullOrEmpty(_startSeconds))
				content.SetProperty("StartSeconds", _startSeconds);

			if (!_useDefaultZone)
				content.SetProperty("UseDefaultZone", _useDefaultZone);

			if (!K2Field.IsNullOrEmpty(_zone))
				content.SetProperty("Zone", _zone);
		}

		/// <summary>
		/// Restores only the entries present in the content; missing entries leave current values
		/// alone, so UseDefaultZone stays as the constructor set it unless a false value was saved.
		/// Each cast throws InvalidCastException if the stored object is not a K2Field.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("UseDate"))
				UseDate = content.GetPropertyAsBoolean("UseDate");

			if (content.HasProperty("UseTime"))
				UseTime = content.GetPropertyAsBoolean("UseTime");

			if (content.HasProperty("StartDate"))
				StartDate = (K2Field)content.GetPropertyAsPersistableObject("StartDate");

			if (content.HasProperty("StartDays"))
				StartDays = (K2Field)content.GetPropertyAsPersistableObject("StartDays");

			if (content.HasProperty("StartHours"))
				StartHours = (K2Field)content.GetPropertyAsPersistableObject("StartHours");

			if (content.HasProperty("StartSeconds"))
				StartSeconds = (K2Field)content.GetPropertyAsPersistableObject("StartSeconds");

			if (content.HasProperty("StartMinutes"))
				StartMinutes = (K2Field)content.GetPropertyAsPersistableObject("StartMinutes");

			if (content.HasProperty("UseDefaultZone"))
				UseDefaultZone = content.GetPropertyAsBoolean("UseDefaultZone");

			if (content.HasProperty("Zone"))
				Zone = (K2Field)content.GetPropertyAsPersistableObject("Zone");

		}

		#endregion
		#region IBuildableObject

		/// <summary>
		/// Unlike OnSave, this writes every value, defaults included, converted to a type: DateTime
		/// for StartDate, int for the four counts, bool for the flags and string for Zone. Backing
		/// fields are read directly, so a field never accessed is passed as null.
		/// </summary>
		protected override void PrepareConfigurationForBuild()
		{
			base.PrepareConfigurationForBuild();

			Extender.Configuration["UseDate"] = ConfigSettingFactory.CreateField<bool>(_useDate);
			Extender.Configuration["UseTime"] = ConfigSettingFactory.CreateField<bool>(_useTime);
			Extender.Configuration["StartDate"] = ConfigSettingFactory.CreateField<DateTime>(_startDate);
			Extender.Configuration["StartDays"] = ConfigSettingFactory.CreateField<int>(_startDays);
			Extender.Configuration["StartHours"] = ConfigSettingFactory.CreateField<int>(_startHours);
			Extender.Configuration["StartMinutes"] = ConfigSettingFactory.CreateField<int>(_startMinutes);
			Extender.Configuration["StartSeconds"] = ConfigSettingFactory.CreateField<int>(_startSeconds);
			Extender.Configuration["UseDefaultZone"] = ConfigSettingFactory.CreateField<bool>(_useDefaultZone);
			Extender.Configuration["Zone"] = ConfigSettingFactory.CreateField<string>(_zone);
		}

		protected override void PrepareCodeFiles()
		{
			base.PrepareCodeFiles();

			// Loading runs only after a process is attached and while no code files exist yet, so
			// repeated builds do not add the same files twice.
			if (Extender.Process != null && Extender.CodeFiles.Count == 0)
			{
				CodeFileResolver codeFileResolver = new CodeFileResolver(Extender, "SimpleRules.SimpleActivityStartRule\\StartRule");
				foreach (CodeFile file in codeFileResolver.GetCodeFilesFromDisk())
					Extender.CodeFiles.Add(file);
			}
		}
		#endregion
		#region IPersistableObject

		public override T Clone<T>()
		{
			SimpleActivityStartRule clone = base.Clone<T>() as SimpleActivityStartRule;
			clone.StartDate = (_startDate == null) ? null : _startDate.Clone<K2Field>();
			clone.StartDays = (_startDays == null) ? null : _startDays.Clone<K2Field>();
			clone.StartHours = (_startHours == null) ? null : _startHours.Clone<K2Field>();
			clone.StartMinutes = (_startMinutes == null) ? null : _startMinutes.Clone<K2Field>();
			clone.StartSeconds = (_startSeconds == null) ? null : _startSeconds.Clone<K2Field>();
			clone.UseDate = _useDate;
			clone.UseTime = _useTime;
			// UseDefaultZone is copied only when it is false, and Zone only when it has content;
			// otherwise the clone keeps the values it already holds.
			if (!_useDefaultZone)
				clone.UseDefaultZone = _useDefaultZone;
			if (!K2Field.IsNullOrEmpty(_zone))
				clone.Zone = _zone.Clone<K2Field>();
			return clone as T;
		}
		#endregion
		#region IDisposable
		/// <summary>
		/// On the disposing path, every owned field is disposed. All references are then cleared on
		/// either path, so a later getter call would create a fresh field. The IsDisposed guard
		/// turns repeated calls into no-ops.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing)
			{
				if (_startDays != null)
					_startDays.Dispose();
				if (_startHours != null)
					_startHours.Dispose();
				if (_startMinutes != null)
					_startMinutes.Dispose();
				if (_startSeconds != null)
					_startSeconds.Dispose();
				if (_startDate != null)
					_startDate.Dispose();
				if (_zone != null)
					_zone.Dispose();
			}
			_startDays = null;
			_startHours = null;
			_startMinutes = null;
			_startSeconds = null;
			_startDate = null;
			_zone = null;

			base.Dispose(disposing);
		}
		#endregion
	}
}
