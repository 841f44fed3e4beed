/*
 * Holds the settings for an escalation rule that escalates either at a set date and time or after
 * a duration of days, hours, minutes and seconds, with optional repeats and a working-hours zone
 * choice. Most settings are K2Field values created empty on first read, and the date is also
 * exposed as six integer parts that read and rebuild one shared field. OnLoad, OnSave and Clone
 * handle only values that differ from the constructor's defaults, so a missing entry always means
 * the default. Before a build, PrepareCodeFiles loads code files from disk once and
 * PrepareConfigurationForBuild turns the settings into extender configuration entries. Validate
 * checks destination setup when the user default zone is chosen.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Web.Services.Protocols;
using SourceCode.Design.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Design;
using SourceCode.Framework.Design.ComponentModel;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Escalations.Resources;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design.WorkingHours;
using SR=SourceCode.Workflow.Design.Escalations.Resources;

namespace SourceCode.Workflow.Design.Escalations.Rule
{
	/// <summary>
	/// Escalation rule that escalates on a specific date and time or after a specified duration.
	/// </summary>
	/// <className>EscalateOnRule</className>
    public class EscalateOnRule : EscalationRule, IEscalationWorkingHoursZone, IWorkingHoursZone, IEscalationTypeDescription
    {
        /// <summary>
        /// Backing store shared by EscalateDateTime and the six date and time part properties; the
        /// part setters write it directly, without going through OnNotifyPropertyChanged.
        /// </summary>
        private K2Field _escalateDateTime;
        /// <summary>
        /// Plain flag with no lazy creation; false unless loaded or set, and saved or cloned only
        /// when true.
        /// </summary>
        private bool _escalateThenAfter;

        /// <summary>
        /// Stays null until EscalateDays is first read, set or loaded; OnSave, Clone, Dispose and
        /// build preparation use the field itself, so they can see null here.
        /// </summary>
        private K2Field _escalateDays;
        /// <summary>
        /// EscalateDays
        /// </summary>
        public K2Field EscalateDays
        {
            get
            {
                // Lazy creation assigns through the property setter rather than the field, so the
                // new empty field passes through OnNotifyPropertyChanged like any other
                // assignment.
                if (_escalateDays == null)
                    EscalateDays = new K2Field();
                return _escalateDays;
            }
            set
            {
                // OnNotifyPropertyChanged takes the field by ref along with the property name, so
                // every assignment, including lazy creation, goes through the same path.
                OnNotifyPropertyChanged<K2Field>("EscalateDays", ref _escalateDays, value);
            }
        }

        private K2Field _escalateHours;
        /// <summary>
        /// EscalateHours
        /// </summary>
        public K2Field EscalateHours
        {
            get
            {
                // Same pattern as EscalateDays: an empty K2Field is made on first read, and
                // because it stays empty OnSave still skips it.
                if (_escalateHours == null)
                    EscalateHours = new K2Field();
                return _escalateHours;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("EscalateHours", ref _escalateHours, value);
            }
        }

        private K2Field _escalateMinutes;
        /// <summary>
        /// EscalateMinutes
        /// </summary>
        public K2Field EscalateMinutes
        {
            get
            {
                if (_escalateMinutes == null)
                    EscalateMinutes = new K2Field();
                return _escalateMinutes;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("EscalateMinutes", ref _escalateMinutes, value);
            }
        }

        private K2Field _escalateSeconds;
        /// <summary>
        /// EscalateSeconds
        /// </summary>
        public K2Field EscalateSeconds
        {
            get
            {
                if (_escalateSeconds == null)
                    EscalateSeconds = new K2Field();
                return _escalateSeconds;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("EscalateSeconds", ref _escalateSeconds, value);
            }
        }

        /// <summary>
        /// Saved and cloned only when true, so false is what a reloaded or copied rule has unless
        /// this was set.
        /// </summary>
        private bool _escalateRepeated;
        /// <summary>
        /// EscalateRepeated
        /// </summary>
        public bool EscalateRepeated
        {
            get
            {
                return _escalateRepeated;
            }
            set
            {
                OnNotifyPropertyChanged<bool>("EscalateRepeated", ref _escalateRepeated, value);
            }
        }
        
        /// <summary>
        /// Count of repetitions as a K2Field; the build configuration writes it as an int field
        /// whether or not EscalateRepeated is set.
        /// </summary>
        private K2Field _escalateRepeatedTimes;
        /// <summary>
        /// EscalateRepeatedTimes
        /// </summary>
        public K2Field EscalateRepeatedTimes
        {
            get
            {
                if (_escalateRepeatedTimes == null)
                    EscalateRepeatedTimes = new K2Field();
                return _escalateRepeatedTimes;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("EscalateRepeatedTimes", ref _escalateRepeatedTimes, value);
            }
        }

        /// <summary>
        /// The constructor sets this, _useZones and _defaultZoneMode to true, true and
        /// UseServerDefault; OnSave, OnLoad and Clone treat exactly those values as the ones to
        /// omit.
        /// </summary>
        private bool _useDefaultZone;
        /// <summary>
        /// Named zone as a K2Field, written to build configuration as a string field.
        /// </summary>
        private K2Field _zone;
        private bool _useZones;
        /// <summary>
        /// Separate flag from _useZones; no code here keeps the two in step, and both are written
        /// to the build configuration.
        /// </summary>
        private bool _useNoZones;
        private EscalationWorkingHoursZoneDefaultModes _defaultZoneMode;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public EscalateOnRule()
		{
            // Each rule owns its own extender; PrepareCodeFiles and PrepareConfigurationForBuild
            // fill its code files and configuration.
            Extender = new WindowsWorkflowExtender();

		    //determine appropriate defaults
            UseZones = true;
		    // These three values are the ones OnSave leaves out, so a saved rule that omits them
		    // reloads to the same state.
		    UseDefaultZone = true; 
            DefaultZoneMode = EscalationWorkingHoursZoneDefaultModes.UseServerDefault;
		}

        #region Properties

        #region EscalateDateFields
        /// <summary>
        /// EscalateTime
        /// </summary>
        public int EscalateDateYear
        {
            get
            {
                // Falls back to the current clock year when the field is null or empty, and also
                // when the conversion throws, because the catch swallows the error; a value that
                // doesn't convert to a DateTime reads as now.
                int returnValue = DateTime.Now.Year;
                try
                {
                    if (K2Field.IsNullOrEmpty(_escalateDateTime) == false)
                    {
                        returnValue = Convert.ToDateTime(_escalateDateTime.DesignTimeValue).Year;
                    }                    
                }
                catch { }

                return returnValue;
            }
            set
            {
                // Every date part setter rebuilds the whole field from the other five getters, so
                // setting one part throws away any non-value parts and replaces them with a single
                // ValueTypePart. If the field is empty, the other parts take the current clock
                // values. The day is kept within the number of days in the resulting month.
                _escalateDateTime = new K2Field(
                    new ValueTypePart(
                        new DateTime(
                            value,
                            EscalateDateMonth,
                            Math.Min(EscalateDateDay, DateTime.DaysInMonth(value, EscalateDateMonth)),
                            EscalateTimeHour,
                            EscalateTimeMin,
                            EscalateTimeSec)));
            }
        }

        /// <summary>
        /// EscalateTime
        /// </summary>
        public int EscalateDateMonth
        {
            get
            {
                // Same fallback as EscalateDateYear, using the current month.
                int returnValue = DateTime.Now.Month;
                try
                {
                    if (K2Field.IsNullOrEmpty(_escalateDateTime) == false)
                    {
                        returnValue = Convert.ToDateTime(_escalateDateTime.DesignTimeValue).Month;
                    }
                }
                catch { }

                return returnValue;
            }
            set
            {
                // Keeps the day inside the new month: with a stored 31 January 2024, setting 2
                // gives DaysInMonth(2024, 2) = 29, so the result is 29 February 2024.
                _escalateDateTime = new K2Field(
                    new ValueTypePart(
                        new DateTime(
                            EscalateDateYear,
                            value,
                            Math.Min(EscalateDateDay, DateTime.DaysInMonth(EscalateDateYear, value)),
                            EscalateTimeHour,
                            EscalateTimeMin,
                            EscalateTimeSec)));
            }
        }

        /// <summary>
        /// EscalateTime
        /// </summary>
        public int EscalateDateDay
        {
            get
            {
                int returnValue = DateTime.Now.Day;
                try
                {
                    if (K2Field.IsNullOrEmpty(_escalateDateTime) == false)
                    {
                        returnValue = Convert.ToDateTime(_escalateDateTime.DesignTimeValue).Day;
                    }
                }
                catch { }

                return returnValue;
            }
            set
            {
                // Days above the month's length are clamped rather than rejected, so setting 35 in
                // April gives 30; a value below 1 still makes the DateTime constructor throw.
                _escalateDateTime = new K2Field(
                    new ValueTypePart(
                        new DateTime(
                            EscalateDateYear,
                            EscalateDateMonth,
                            Math.Min(value, DateTime.DaysInMonth(EscalateDateYear, EscalateDateMonth)),
                            EscalateTimeHour,
                            EscalateTimeMin,
                            EscalateTimeSec)));
            }
        }

        /// <summary>
        /// EscalateTime
        /// </summary>
        public int EscalateTimeHour
        {
            get
            {
                int returnValue = DateTime.Now.Hour;
                try
                {
                    if (K2Field.IsNullOrEmpty(_escalateDateTime) == false)
                    {
                        returnValue = Convert.ToDateTime(_escalateDateTime.DesignTimeValue).Hour;
                    }
                }
                catch { }

                return returnValue;
            }
            set
            {
                // Hour, minute and second setters pass the value straight to the DateTime
                // constructor, so anything outside its ranges (0 to 23 for hours) throws
                // ArgumentOutOfRangeException before the stored field is replaced.
                _escalateDateTime = new K2Field(
                    new ValueTypePart(
                        new DateTime(
                            EscalateDateYear,
                            EscalateDateMonth,
                            EscalateDateDay,
                            value,
                            EscalateTimeMin,
                            EscalateTimeSec)));
            }
        }

        /// <summary>
        /// EscalateTime
        /// </summary>
        public int EscalateTimeMin
        {
            get
            {
                int returnValue = DateTime.Now.Minute;
                try
                {
                    if (K2Field.IsNullOrEmpty(_escalateDateTime) == false)
                    {
                        returnValue = Convert.ToDateTime(_escalateDateTime.DesignTimeValue).Minute;
                    }
                }
                catch { }

                return returnValue;
            }
            set
            {
                // Each part getter re-reads and converts the stored field, so one setter call
                // converts it five times before building the new value.
                _escalateDateTime = new K2Field(
                    new ValueTypePart(
                        new DateTime(
                            EscalateDateYear,
                            EscalateDateMonth,
                            EscalateDateDay,
                            EscalateTimeHour,
                            value,
                            EscalateTimeSec)));

            }
        }

        /// <summary>
        /// EscalateTime
        /// </summary>
        public int EscalateTimeSec
        {
            get
            {
                int returnValue = DateTime.Now.Second;
                try
                {
                    if (K2Field.IsNullOrEmpty(_escalateDateTime) == false)
                    {
                        returnValue = Convert.ToDateTime(_escalateDateTime.DesignTimeValue).Second;
                    }
                }
                catch { }

                return returnValue;
            }
            set
            {
                // Because the new field holds one ValueTypePart, DateTimeOnlyHasValueTypeParts is
                // true after any part setter runs.
                _escalateDateTime = new K2Field(
                    new ValueTypePart(
                        new DateTime(
                            EscalateDateYear,
                            EscalateDateMonth,
                            EscalateDateDay,
                            EscalateTimeHour,
                            EscalateTimeMin,
                            value)));
            }
        }
        
        /// <summary>
        /// Only ValueTypeParts are valid for EscalateDateTime. If the value is true then you can
        /// interrogate the fields directly and individually by using the properties.
        /// </summary>
        /// <value><c>true</c> if ValueTypeParts; otherwise, <c>false</c>.</value>
        public bool DateTimeOnlyHasValueTypeParts
        {
            get 
            {
                // A null or empty field counts as value-only, so callers may use the part
                // properties, which then report the current clock.
                bool returnValue = true;

                if (K2Field.IsNullOrEmpty(_escalateDateTime) == false)
                {
                    foreach (K2FieldPart part in _escalateDateTime.Parts)
                    {
                        // Stops at the first non-value part; a field mixing a value part and a
                        // method part returns false.
                        if ((part is ValueTypePart) == false)
                        {
                            returnValue = false;
                            break;
                        }
                    }                    
                }

                return returnValue;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the escalate date time.
        /// </summary>
        /// <remarks>Only ValueTypeField and MethodField types are valid field types for EscalateOnRule.EscalateDateTime. If you need to 
        /// have a method field, then ensure the value of the DateTime fields in the Escalation Rule are valid as they will be used as 
        /// defaults.</remarks>
        public K2Field EscalateDateTime
        {
            get
            {
                // Lazy creation through the setter, as for the duration fields; a field made here
                // is empty, so the date part getters still report the clock.
                if (this._escalateDateTime == null)
                    this.EscalateDateTime = new K2Field();
                return this._escalateDateTime;
            }
            set
            {
                OnNotifyPropertyChanged("EscalateDateTime", ref _escalateDateTime, value);
            }
        }

        /// <summary>
        /// EscalateThenAfter
        /// </summary>
        public bool EscalateThenAfter
        {
            get
            {
                return _escalateThenAfter;
            }
            set
            {
                OnNotifyPropertyChanged("EscalateThenAfter", ref _escalateThenAfter, value);
            }
        }

        /// <summary>
        /// Use default zones
        /// </summary>
        public bool UseDefaultZone
        {
            get
            {
                return _useDefaultZone;
            }
            set
            {
                OnNotifyPropertyChanged("UseDefaultZone", ref _useDefaultZone, value);
            }
        }

        /// <summary>
        /// Specific zone to use. Only used when UseZone == true
        /// </summary>
        public K2Field Zone
        {
            get
            {
                // Created empty on first read like the other K2Field settings, so an unset zone is
                // neither saved nor cloned.
                if (_zone == null)
                    Zone = new K2Field();
                return _zone;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("Zone", ref _zone, value);
            }
        }
        #endregion

        /// <summary>
        /// Account for changes to domain impl
        /// </summary>
        private Escalation Escalation
        {
            get
            {
                // Returns the parent as an Escalation only when both Container and Parent are set
                // and the parent is of that type; otherwise null.
                if (Container != null && Parent != null)
                    if ((Parent is Escalation))
                        return Parent as Escalation;
                return null;
            }
        }

        #region Component Implementation
        /// <summary>
        /// Loads the component contents.
        /// </summary>
        /// <param name="content">A <see cref="ISerializationInfo"/> object that holds the state of the component.</param>
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            // Base state loads first; properties absent from content keep their constructor
            // defaults or stay null until first read.
            base.OnLoad(content);

            // Content may store the whole date as one field; if the six separate parts below are
            // also present, they overwrite it.
            if(content.HasProperty("EscalateDateTime"))
                this.EscalateDateTime = (K2Field)content.GetPropertyAsPersistableObject("EscalateDateTime");
            // For legacy rules.
            if (content.HasProperty("EscalateDateYear") && content.HasProperty("EscalateDateMonth") && content.HasProperty("EscalateDateDay") && 
                content.HasProperty("EscalateTimeHour") && content.HasProperty("EscalateTimeMin") && content.HasProperty("EscalateTimeSec"))
            {
                // Clearing the code files makes the next PrepareCodeFiles call, which loads only
                // when the list is empty, fetch them again from disk.
                Extender.CodeFiles.Clear();
                // The six stored integers become one ValueTypePart; stored values outside
                // DateTime's ranges make the constructor throw and stop the load.
                EscalateDateTime = new K2Field(new ValueTypePart(new DateTime(
                    content.GetPropertyAsInteger("EscalateDateYear"),
                    content.GetPropertyAsInteger("EscalateDateMonth"),
                    content.GetPropertyAsInteger("EscalateDateDay"),
                    content.GetPropertyAsInteger("EscalateTimeHour"),
                    content.GetPropertyAsInteger("EscalateTimeMin"),
                    content.GetPropertyAsInteger("EscalateTimeSec"))));
            }

            // Booleans are saved only when true, so a missing entry leaves the field at false.
            if (content.HasProperty("EscalateThenAfter"))
                EscalateThenAfter = content.GetPropertyAsBoolean("EscalateThenAfter");

            if (content.HasProperty("EscalateDays"))
                this.EscalateDays = (K2Field)content.GetPropertyAsPersistableObject("EscalateDays");
            if (content.HasProperty("EscalateHours"))
                this.EscalateHours = (K2Field)content.GetPropertyAsPersistableObject("EscalateHours");
            if (content.HasProperty("EscalateMinutes"))
                this.EscalateMinutes = (K2Field)content.GetPropertyAsPersistableObject("EscalateMinutes");
            if (content.HasProperty("EscalateSeconds"))
                this.EscalateSeconds = (K2Field)content.GetPropertyAsPersistableObject("EscalateSeconds"); 
            
            if (content.HasProperty("EscalateRepeated"))
                EscalateRepeated = content.GetPropertyAsBoolean("EscalateRepeated");
            if (content.HasProperty("EscalateRepeatedTimes"))
                this.EscalateRepeatedTimes = (K2Field)content.GetPropertyAsPersistableObject("EscalateRepeatedTimes");
            
            #region Working hours zone members

            // UseNoZones is saved only when true and UseZones only when false, so each missing
            // entry keeps the constructor or field default it was compared against.
            if (content.HasProperty("UseNoZones"))
                UseNoZones = content.GetPropertyAsBoolean("UseNoZones");
            if (content.HasProperty("UseZones"))
                UseZones = content.GetPropertyAsBoolean("UseZones");

            if (content.HasProperty("UseDefaultZone"))
                UseDefaultZone = content.GetPropertyAsBoolean("UseDefaultZone");

            if (content.HasProperty("Zone"))
                Zone = (K2Field)content.GetPropertyAsPersistableObject("Zone");
            // The enum is saved only when it isn't UseServerDefault, so an absent entry keeps the
            // constructor's UseServerDefault.
            if(content.HasProperty("DefaultZoneMode"))
                DefaultZoneMode = (EscalationWorkingHoursZoneDefaultModes)content.GetPropertyAsEnum("DefaultZoneMode", typeof(EscalationWorkingHoursZoneDefaultModes));

            #endregion
        }

        /// <summary>
        /// Saves the component's contents.
        /// </summary>
        /// <param name="content">A <see cref="ISerializationInfo"/> object to fill with the component's state.</param>
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);

            // Null or empty fields are skipped, so an unused duration or date adds nothing to the
            // saved content and reloads as null until first read.
            if (K2Field.IsNullOrEmpty(_escalateDateTime) == false)
                content.SetProperty("EscalateDateTime", _escalateDateTime);
            // Flags are saved only when they differ from the default that the constructor or field
            // initial value supplies on load.
            if (_escalateThenAfter)
                content.SetProperty("EscalateThenAfter", _escalateThenAfter);

            if (K2Field.IsNullOrEmpty(_escalateDays) == false)
                content.SetProperty("EscalateDays", _escalateDays);
            if (K2Field.IsNullOrEmpty(_escalateHours) == false)
                content.SetProperty("EscalateHours", _escalateHours);
            if (K2Field.IsNullOrEmpty(_escalateMinutes) == false)
                content.SetProperty("EscalateMinutes", _escalateMinutes);
            if (K2Field.IsNullOrEmpty(_escalateSeconds) == false)
                content.SetProperty("EscalateSeconds", _escalateSeconds);
            
            if (_escalateRepeated)
                content.SetProperty("EscalateRepeated", _escalateRepeated);
            if (K2Field.IsNullOrEmpty(_escalateRepeatedTimes) == false)
                content.SetProperty("EscalateRepeatedTimes", _escalateRepeatedTimes);

            #region Working hours zone members
            
            // The zone flags are saved in opposite senses: UseNoZones when true, UseZones and
            // UseDefaultZone when false, each matching its default.
            if (_useNoZones) 
                content.SetProperty("UseNoZones", _useNoZones);
            if (!_useZones)
                content.SetProperty("UseZones", _useZones);

            if (!_useDefaultZone)
                content.SetProperty("UseDefaultZone", _useDefaultZone);
            if (K2Field.IsNullOrEmpty(_zone) == false)
                content.SetProperty("Zone", _zone);
            if(_defaultZoneMode != EscalationWorkingHoursZoneDefaultModes.UseServerDefault)
                content.SetProperty("DefaultZoneMode", _defaultZoneMode);

            #endregion
        }
        #endregion

        #region Designer Prep

	    /// <summary>
		/// Prepare the code files.
		/// </summary>
		protected override void PrepareCodeFiles()
		{
            base.PrepareCodeFiles();
			// Loads code files only once per extender: when the list already holds files or no
			// process is attached, disk isn't read, so repeated builds don't add duplicates.
			if( Extender.Process != null && Extender.CodeFiles.Count == 0 )
			{
				// The resolver is given the extender and a fixed relative location and returns the
				// files found there, each added to the extender.
				CodeFile[] cfs = new CodeFileResolver( Extender, "Escalation.EscalationItem\\EscalateOnRule" ).GetCodeFilesFromDisk();
				foreach( CodeFile cf in cfs )
					Extender.CodeFiles.Add( cf );
			}
		}

		/// <summary>
		/// Prepare the configuration for build.
		/// </summary>
		protected override void PrepareConfigurationForBuild()
		{
			base.PrepareConfigurationForBuild();

            // Each K2Field becomes a typed configuration setting under the same key as its
            // property, the date as a DateTime and the duration and repeat parts as int.
            Extender.Configuration["EscalateDateTime"] = ConfigSettingFactory.CreateField<DateTime>(_escalateDateTime);
            Extender.Configuration["EscalateDays"] = ConfigSettingFactory.CreateField<int>(_escalateDays);
            Extender.Configuration["EscalateHours"] = ConfigSettingFactory.CreateField<int>(_escalateHours);
            Extender.Configuration["EscalateMinutes"] = ConfigSettingFactory.CreateField<int>(_escalateMinutes);
            Extender.Configuration["EscalateSeconds"] = ConfigSettingFactory.CreateField<int>(_escalateSeconds);
            Extender.Configuration["EscalateRepeatedTimes"] = ConfigSettingFactory.CreateField<int>(_escalateRepeatedTimes);

            #region Working hours zone members
            // Zone choices go in as booleans; UseNoZones is written beside UseZones so each state
            // can be read from configuration directly.
            Extender.Configuration["UseZones"] = ConfigSettingFactory.CreateField<bool>(_useZones);
            // use to make parse easy
            Extender.Configuration["UseNoZones"] = ConfigSettingFactory.CreateField<bool>(_useNoZones);

            Extender.Configuration["UseDefaultZone"] = ConfigSettingFactory.CreateField<bool>(_useDefaultZone);

            // use to make parse easy
            var useServerDefaultZone = false;
            var useUserDefaultZone = false;
            // The mode is spread over two booleans: UseServerDefault sets only
            // UseServerDefaultZone, UseUserDefault sets only UseUserDefaultZone, and any other
            // mode leaves both false.
            switch(_defaultZoneMode)
            {
                case EscalationWorkingHoursZoneDefaultModes.UseServerDefault:
                    useServerDefaultZone = true;
                    break;
                case EscalationWorkingHoursZoneDefaultModes.UseUserDefault:
                    useUserDefaultZone = true;
                    break;
            }
            Extender.Configuration["UseServerDefaultZone"] = ConfigSettingFactory.CreateField<bool>(useServerDefaultZone);
            Extender.Configuration["UseUserDefaultZone"] = ConfigSettingFactory.CreateField<bool>(useUserDefaultZone);

            // The named zone is passed as a string field whatever UseDefaultZone holds.
            Extender.Configuration["Zone"] = ConfigSettingFactory.CreateField<string>(_zone);
            #endregion
        }
        #endregion

		/// <summary>
		/// Creates a copy of this rule.
		/// </summary>
        public override T Clone<T>()
        {
            // Base cloning makes the new rule; this method then copies only the values that OnSave
            // would write, so anything at its default is left as base cloning produced it.
            var rule = base.Clone<EscalateOnRule>();

            // K2Field values are copied with their own Clone, so the copy doesn't share field
            // objects with this rule.
            if (K2Field.IsNullOrEmpty(_escalateDateTime) == false)
                rule.EscalateDateTime = _escalateDateTime.Clone<K2Field>();
            if (_escalateThenAfter)
                rule.EscalateThenAfter = _escalateThenAfter;

            if (K2Field.IsNullOrEmpty(_escalateDays) == false)
                rule.EscalateDays = _escalateDays.Clone<K2Field>();
            if (K2Field.IsNullOrEmpty(_escalateHours) == false)
                rule.EscalateHours = _escalateHours.Clone<K2Field>();
            if (K2Field.IsNullOrEmpty(_escalateMinutes) == false)
                rule.EscalateMinutes = _escalateMinutes.Clone<K2Field>();
            if (K2Field.IsNullOrEmpty(_escalateSeconds) == false)
                rule.EscalateSeconds = _escalateSeconds.Clone<K2Field>();

            if (_escalateRepeated)
                rule.EscalateRepeated = _escalateRepeated;
            if (K2Field.IsNullOrEmpty(_escalateRepeatedTimes) == false)
                rule.EscalateRepeatedTimes = _escalateRepeatedTimes.Clone<K2Field>();

            #region Working hours zone members

            // Zone flags follow the same default checks as OnSave, in reverse sense for UseZones
            // and UseDefaultZone.
            if (!_useZones)
                rule.UseZones = _useZones;
            if (_useNoZones)
                rule.UseNoZones = _useNoZones;

            if (!_useDefaultZone)
                rule.UseDefaultZone = _useDefaultZone;
            if (K2Field.IsNullOrEmpty(_zone) == false)
                rule.Zone = _zone.Clone<K2Field>();
            if(_defaultZoneMode != EscalationWorkingHoursZoneDefaultModes.UseServerDefault)
                rule.DefaultZoneMode = _defaultZoneMode;

            #endregion

            // The result is cast with as, so asking for a T that EscalateOnRule can't be cast to
            // returns null.
            return rule as T;
        }

		/// <summary>
		/// Disposes of component resources.
		/// </summary>
		/// <param name="disposing">Determines whether to dispose of all managed and unmanaged resources or just unmanaged resources.</param>
		protected override void Dispose( bool disposing )
		{
			// Field objects are disposed only on an explicit dispose; on the other path they are
			// only dropped.
			if( disposing )
			{
                if (_escalateDateTime != null)
                    _escalateDateTime.Dispose();

	            if (_escalateDays != null)
                    _escalateDays.Dispose();
	            if (_escalateHours != null)
                    _escalateHours.Dispose();
	            if (_escalateMinutes != null)
                    _escalateMinutes.Dispose();
	            if (_escalateSeconds != null)
                    _escalateSeconds.Dispose();
	            if (_escalateRepeatedTimes != null)
	                _escalateRepeatedTimes.Dispose();

	            if (_zone != null)
                    _zone.Dispose();
			}

            // Nulling happens in both paths; a later property read would lazily create fresh empty
            // fields.
            _escalateDateTime = null;

            _escalateDays = null;
            _escalateHours = null;
            _escalateMinutes = null;
            _escalateSeconds = null;
            _escalateRepeatedTimes = null;

            _zone = null;

			base.Dispose( disposing );
		}

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns>A collection of validation errors.</returns>
        protected override ValidationErrorCollection Validate()
        {
            // All checks below apply only when the rule uses the user default zone; other modes
            // return the base errors unchanged.
            ValidationErrorCollection errors = base.Validate();

            if (_defaultZoneMode == EscalationWorkingHoursZoneDefaultModes.UseUserDefault)
            {
                // A user default zone at process level gets an error, since the escalation is
                // attached directly to the process.
                if (Escalation.Parent is Process)
                {
                    errors.Add(new ValidationError(
                        string.Format(SR.Resource.Validation_ActivityInstanceDest_UserDefaultZone_ProcessActivityLevel,
                                      Escalation.Name), this));
                }
                else
                {
                    // The activity is found either as the escalation's parent or through an
                    // event's activity.
                    Activity destinationActivity = null;
                    if (Escalation.Parent is Activity)
                        destinationActivity = ((Activity) ((Escalation) Parent).Parent);

                    if (((Escalation) Parent).Parent is Event)
                        destinationActivity = ((Event) Escalation.Parent).Activity;

                    if (destinationActivity != null)
                    {
                        // Parallel destination-instance activities get their own user default zone
                        // error instead of the destination checks.
                        if (destinationActivity.Type != ActivityTypes.DestinationInstanceParralel)
                        {
                            //Validate using the simple rule as loosely given its completely generic
                            SimpleDestinationRule destinationRule = null;

                            // Only SimpleDestinationRule is checked further; any other non-null
                            // rule type passes without checks.
                            if (destinationActivity.DestinationRule is SimpleDestinationRule)
                                destinationRule = (SimpleDestinationRule) destinationActivity.DestinationRule;

                            if (destinationRule == null)
                            {
                                if (destinationActivity.DestinationRule == null)
                                {
                                    errors.Add(new ValidationError(
                                        string.Format(SR.Resource.validation_NoDestinationRule, destinationActivity.Name,
                                                      Escalation.Name), this));
                                }
                            }
                            else
                            {
                                // A simple rule with no destination sets at all gives one error.
                                if (destinationRule.DestinationSets.Count == 0)
                                {
                                    errors.Add(new ValidationError(
                                        string.Format(SR.Resource.validation_NoDestinationUsers, destinationActivity.Name,
                                                      Escalation.Name), this));
                                }
                                else
                                {
                                    // Each empty destination set adds its own error with the same
                                    // message; three sets with two empty give two errors.
                                    foreach (DestinationSet destinationSet in destinationRule.DestinationSets)
                                    {
                                        if (destinationSet.Destinations.Count == 0)
                                        {
                                            errors.Add(
                                                new ValidationError(
                                                    string.Format(SR.Resource.validation_NoDestinationUsers,
                                                                  destinationActivity.Name, Escalation.Name), this));
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            errors.Add(new ValidationError(
                                string.Format(SR.Resource.Validation_ActivityInstanceDest_UserDefaultZone,
                                              Escalation.Name), this));
                        }
                    }
                    else
                    {
                        // When neither parent type yields an activity, a single error names the
                        // escalation.
                        errors.Add(
                            new ValidationError(
                                string.Format(SR.Resource.validation_NoActivity, Escalation.Name), this));
                    }
                }
            }
            // Errors are added, never thrown, so callers see every problem in one pass.
            return errors;
        }


        #region Work Hour Members
        /// <summary>
        /// Gets the description of this escalation rule type.
        /// </summary>
        /// <value>The description of this escalation rule type.</value>
        public string TypeDescription
        {
            get
            {
                // Returned from the resource class rather than stored on the rule, so it is
                // neither saved nor cloned.
                return Resource.TypeDescription_EscalateOnRule;
            }
        }

        /// <summary>
        /// UseZones
        /// </summary>
        public bool UseZones
        {
            get
            {
                return this._useZones;
            }
            set
            {
                // Saved and cloned only when false, because the constructor sets it to true.
                OnNotifyPropertyChanged("UseZones", ref _useZones, value);
            }
        }

        /// <summary>
        /// UseNoZones
        /// </summary>
        public bool UseNoZones
        {
            get
            {
                return this._useNoZones;
            }
            set
            {
                // Saved and cloned only when true; the setter doesn't change UseZones.
                OnNotifyPropertyChanged("UseNoZones", ref _useNoZones, value);
            }
        }

        /// <summary>
        /// Property for choosing the default zone mode to use when calculating the escalation time.
        /// </summary>
        public EscalationWorkingHoursZoneDefaultModes DefaultZoneMode
        {
            get
            {
                return this._defaultZoneMode;
            }
            set
            {
                // Changing the mode affects Validate, which checks destinations only for
                // UseUserDefault, and the two booleans built in PrepareConfigurationForBuild.
                OnNotifyPropertyChanged("DefaultZoneMode", ref _defaultZoneMode, value);
            }
        }
	    #endregion
    }
}
