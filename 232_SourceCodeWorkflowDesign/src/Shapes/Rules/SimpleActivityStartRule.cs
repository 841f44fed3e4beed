using System;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Shapes.Execution.Core;

namespace SourceCode.Workflow.Design.Shapes.Rules
{
    /// <summary>
    /// Designer-side start rule whose settings are saved, loaded, cloned and copied into the
    /// runtime rule's configuration by the extender built in the constructor and again in OnLoad.
    /// </summary>
    public class SimpleActivityStartRule : StartRule
	{		
		private bool _useDate;
		private bool _useTime;
		private K2Field _startDate;
		private K2Field _startDays;
		private K2Field _startHours;
		private K2Field _startMinutes;
		private K2Field _startSeconds;
        private bool _useDefaultZone;
        private K2Field _zone;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleActivityStartRule"/> class.
        /// </summary>
        public SimpleActivityStartRule()
		{
			Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.SimpleActivityStartRule));
			// UseDefaultZone starts true, so OnSave only writes it when false and a document
			// without the key loads back as true.
			UseDefaultZone = true;
		}

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether [use date].
        /// </summary>
        /// <value><c>true</c> if [use date]; otherwise, <c>false</c>.</value>
        public bool UseDate
		{
			get { return _useDate; }
			set { OnNotifyPropertyChanged("UseDate", ref _useDate, value); }
		}

        /// <summary>
        /// Gets or sets a value indicating whether [use time].
        /// </summary>
        /// <value><c>true</c> if [use time]; otherwise, <c>false</c>.</value>
        public bool UseTime
		{
			get { return _useTime; }
			set { OnNotifyPropertyChanged("UseTime", ref _useTime, value); }
		}

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>The start date.</value>
        public K2Field StartDate
		{
			// Lazily creates a field owned by this rule, so reading the property never returns
			// null, but OnSave, Clone and Dispose read the backing field and skip one that was
			// never touched.
			get { return _startDate ?? (_startDate = new K2Field(this)); }
			set { OnNotifyPropertyChanged("StartDate", ref _startDate, value); }
		}

        /// <summary>
        /// Gets or sets the start days.
        /// </summary>
        /// <value>The start days.</value>
        public K2Field StartDays
		{
			get { return _startDays ?? (_startDays = new K2Field(this)); }
			set { OnNotifyPropertyChanged("StartDays", ref _startDays, value); }
		}

        /// <summary>
        /// Gets or sets the start hours.
        /// </summary>
        /// <value>The start hours.</value>
        public K2Field StartHours
		{
			get { return _startHours ?? (_startHours = new K2Field(this)); }
			set { OnNotifyPropertyChanged("StartHours", ref _startHours, value); }
		}

		/// <summary>
		/// Gets or sets the start minutes.
		/// </summary>
		/// <value>The start minutes.</value>
		public K2Field StartMinutes
		{
			get { return _startMinutes ?? (_startMinutes = new K2Field(this)); }
			set { OnNotifyPropertyChanged("StartMinutes", ref _startMinutes, value); }
		}

		/// <summary>
		/// Gets or sets the start seconds.
		/// </summary>
		/// <value>The start seconds.</value>
		public K2Field StartSeconds
		{
			get { return _startSeconds ?? (_startSeconds = new K2Field(this)); }
			set { OnNotifyPropertyChanged("StartSeconds", ref _startSeconds, value); }
		}


        /// <summary>
        /// Gets or sets a value indicating whether [use default zone].
        /// </summary>
        /// <value><c>true</c> if [use default zone]; otherwise, <c>false</c>.</value>
        public bool UseDefaultZone
        {
            get { return _useDefaultZone; }
            set { OnNotifyPropertyChanged("UseDefaultZone", ref _useDefaultZone, value); }
        }

        /// <summary>
        /// Gets or sets the zone.
        /// </summary>
        /// <value>The zone.</value>
        public K2Field Zone
        {
            get 
            {
                // Unlike the other fields, the zone is created without this rule as owner and is
                // assigned through the setter, so the first read also raises a change notification
                // for "Zone".
                if (_zone == null)
                    Zone = new K2Field();

                return _zone;
            }
            set 
            { 
                OnNotifyPropertyChanged("Zone", ref _zone, value); 
            }
        }

        #endregion

        #region Load/Save

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Only non-default values are written: false flags and null or empty fields leave no
			// key, and OnLoad then keeps whatever the constructor set.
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
			// The zone flag is inverted compared with the others because its default is true.
			if (!_useDefaultZone)
				content.SetProperty("UseDefaultZone", _useDefaultZone);
			if (!K2Field.IsNullOrEmpty(_zone))
				content.SetProperty("Zone", _zone);
		}

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// The extender is rebuilt on load so it always targets the runtime
			// SimpleActivityStartRule type, whatever base.OnLoad restored.
			Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.SimpleActivityStartRule));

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
			// Seconds are read before minutes here; the keys are independent, so the order has no
			// effect on the result.
			if (content.HasProperty("StartSeconds"))
				StartSeconds = (K2Field)content.GetPropertyAsPersistableObject("StartSeconds");
			if (content.HasProperty("StartMinutes"))
				StartMinutes = (K2Field)content.GetPropertyAsPersistableObject("StartMinutes");
			if (content.HasProperty("UseDefaultZone"))
				UseDefaultZone = content.GetPropertyAsBoolean("UseDefaultZone");
			if (content.HasProperty("Zone"))
				Zone = (K2Field)content.GetPropertyAsPersistableObject("Zone");
		}


        /// <summary>
        /// Called when [prepare configuration for build].
        /// </summary>
        protected override void PrepareConfigurationForBuild()
		{
			// Every key is written on each build, including defaults and empty fields, so the
			// runtime always finds all nine configuration entries even when OnSave omitted them.
			base.PrepareConfigurationForBuild();

            //Specify the fields current value so that we are sure we have a valid value when running inside a process instance
            Extender.Configuration["UseDate"] = new K2Field(new ValueTypePart(_useDate)) { ValueType = typeof(Boolean) };

            Extender.Configuration["UseTime"] = new K2Field(new ValueTypePart(_useTime)) { ValueType = typeof(Boolean) };
			
            // Each field is converted to its runtime type: a DateTime for the start date, Int32
            // for the four delay parts and String for the zone.
            Extender.Configuration["StartDate"] = K2FieldCreator.CreateField<DateTime>(_startDate);

            Extender.Configuration["StartDays"] = K2FieldCreator.CreateField<Int32>(_startDays);

            Extender.Configuration["StartHours"] = K2FieldCreator.CreateField<Int32>(_startHours);
			
            Extender.Configuration["StartMinutes"] = K2FieldCreator.CreateField<Int32>(_startMinutes);
			
            Extender.Configuration["StartSeconds"] = K2FieldCreator.CreateField<Int32>(_startSeconds);

			Extender.Configuration["UseDefaultZone"] = new K2Field(new ValueTypePart(_useDefaultZone)) { ValueType = typeof(Boolean) };

			Extender.Configuration["Zone"] = K2FieldCreator.CreateField<String>(_zone);
		}

        #endregion

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public override T Clone<T>()
		{
			// The base clone must be a SimpleActivityStartRule; otherwise the as-cast yields null
			// and the next line throws NullReferenceException.
			var simpleClone	= base.Clone<T>() as SimpleActivityStartRule;
			
			// Each field is cloned deeply so that editing the copy never changes the original; a
			// null field stays null and is lazily created on the copy.
			simpleClone.StartDate	= _startDate	== null	? null : _startDate.Clone<K2Field>();
			simpleClone.StartDays	= _startDays	== null	? null : _startDays.Clone<K2Field>();
			simpleClone.StartHours	= _startHours	== null	? null : _startHours.Clone<K2Field>();
			simpleClone.StartMinutes= _startMinutes == null	? null : _startMinutes.Clone<K2Field>();
			simpleClone.StartSeconds= _startSeconds == null	? null : _startSeconds.Clone<K2Field>();
			simpleClone.Zone		= _zone			== null	? null : _zone.Clone<K2Field>();

			simpleClone.UseDate	= _useDate;
			simpleClone.UseTime	= _useTime;
			simpleClone.UseDefaultZone = _useDefaultZone;

			return simpleClone as T;
		}
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Returns early so the owned fields are disposed at most once when Dispose is called
            // repeatedly.
            if (IsDisposed) 
                return;

            if (disposing)
            {
                // Only fields that were actually created are disposed; the getters are not used
                // here because they would create new fields.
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
           
            base.Dispose(disposing);
        }
    }
}
