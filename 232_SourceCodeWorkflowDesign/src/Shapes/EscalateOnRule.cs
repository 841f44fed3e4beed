namespace SourceCode.Workflow.Design.Shapes
{
    using System;
    using SourceCode.Framework;
    using SourceCode.Framework.Collections;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.Shapes.Properties;

    /// <summary>
    /// Escalation rule that fires at a given date and time, and may then repeat after a duration.
    /// At least one date or duration part must be set, as checked in Validate.
    /// </summary>
    public class EscalateOnRule : EscalationRule
    {
        private EscalationWorkingHoursZoneDefaultModes _defaultZoneMode;
        private K2Field _escalateDateTime;
        private K2Field _escalateDays;
        private K2Field _escalateHours;
        private K2Field _escalateMinutes;
        private K2Field _escalateSeconds;
        private K2Field _escalateRepeatedTimes;
        private K2Field _zone;

        private Boolean _escalateThenAfter;
        private Boolean _escalateRepeated;
        private Boolean _useDefaultZone;
        private Boolean _useZones;

        /// <summary>
        /// Initializes a new instance of the <see cref="EscalateOnRule"/> class.
        /// </summary>
        public EscalateOnRule()
        {
            // The extender binds this design rule to the runtime EscalateOnRule type, which
            // receives the values set in PrepareConfigurationForBuild.
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.EscalateOnRule));

            // These defaults must stay in step with OnSave and Clone, which skip values equal to
            // them. Changing a default here changes the meaning of saved rules.
            UseZones = true;
            UseDefaultZone = true;

            DefaultZoneMode = EscalationWorkingHoursZoneDefaultModes.UseServerDefault;
        }

        /// <summary>
        /// Gets or sets the escalate date time.
        /// </summary>
        /// <value>The escalate date time.</value>
        public K2Field EscalateDateTime
        {
            get
            {
                // The getter creates the empty field through the setter, so change notification
                // fires on first read.
                if (_escalateDateTime == null)
                {
                    EscalateDateTime = new K2Field();
                }

                return _escalateDateTime;
            }
            set
            {
                OnNotifyPropertyChanged(ref _escalateDateTime, value);
            }
        }

        /// <summary>
        /// Gets or sets the escalate then after.
        /// </summary>
        /// <value>The escalate then after.</value>
        public Boolean EscalateThenAfter
        {
            get
            {
                return _escalateThenAfter;
            }
            set
            {
                OnNotifyPropertyChanged(ref _escalateThenAfter, value);
            }
        }

        /// <summary>
        /// Gets or sets the escalate days.
        /// </summary>
        /// <value>The escalate days.</value>
        public K2Field EscalateDays
        {
            get
            {
                if (_escalateDays == null)
                {
                    EscalateDays = new K2Field();
                }

                return _escalateDays;
            }
            set
            {
                OnNotifyPropertyChanged(ref _escalateDays, value);
            }
        }

        /// <summary>
        /// Gets or sets the escalate hours.
        /// </summary>
        /// <value>The escalate hours.</value>
        public K2Field EscalateHours
        {
            get
            {
                if (_escalateHours == null)
                {
                    EscalateHours = new K2Field();
                }

                return _escalateHours;
            }
            set
            {
                OnNotifyPropertyChanged(ref _escalateHours, value);
            }
        }

        /// <summary>
        /// Gets or sets the escalate minutes.
        /// </summary>
        /// <value>The escalate minutes.</value>
        public K2Field EscalateMinutes
        {
            get
            {
                if (_escalateMinutes == null)
                {
                    EscalateMinutes = new K2Field();
                }

                return _escalateMinutes;
            }
            set
            {
                OnNotifyPropertyChanged(ref _escalateMinutes, value);
            }
        }

        /// <summary>
        /// Gets or sets the escalate seconds.
        /// </summary>
        /// <value>The escalate seconds.</value>
        public K2Field EscalateSeconds
        {
            get
            {
                if (_escalateSeconds == null)
                {
                    EscalateSeconds = new K2Field();
                }

                return _escalateSeconds;
            }
            set
            {
                OnNotifyPropertyChanged(ref _escalateSeconds, value);
            }
        }

        /// <summary>
        /// Gets or sets the escalate repeatedly.
        /// </summary>
        /// <value>The escalate repeatedly.</value>
        public Boolean EscalateRepeated
        {
            get
            {
                return _escalateRepeated;
            }
            set
            {
                OnNotifyPropertyChanged(ref _escalateRepeated, value);
            }
        }

        /// <summary>
        /// Gets or sets the number of times to escalate repeatedly.
        /// </summary>
        /// <value>The escalate repeated times.</value>
        public K2Field EscalateRepeatedTimes
        {
            get
            {
                if (_escalateRepeatedTimes == null)
                {
                    EscalateRepeatedTimes = new K2Field();
                }

                return _escalateRepeatedTimes;
            }
            set
            {
                OnNotifyPropertyChanged(ref _escalateRepeatedTimes, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the work zone should be used when calculating escalation working hours times.
        /// If set to false then the transparent 24 hours work zone will be used.
        /// </summary>
        /// <value>The UseDefaultZone.</value>
        public Boolean UseDefaultZone
        {
            get
            {
                return _useDefaultZone;
            }
            set
            {
                OnNotifyPropertyChanged(ref _useDefaultZone, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the zone to use when calculating escalation working hours times.
        /// </summary>
        /// <value>The zone to use</value>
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
            set
            {
                OnNotifyPropertyChanged(ref _zone, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if a work zone should be used when calculating escalation working hours times.
        /// If set to false then the transparent 24 hours work zone will be used.
        /// </summary>
        /// <value>The UseZones.</value>
        public Boolean UseZones
        {
            get
            {
                return _useZones;
            }
            set
            {
                OnNotifyPropertyChanged(ref _useZones, value);
            }
        }

        /// <summary>
        /// Gets or sets the DefaultMode to calculate escalation working hours in, when no work zone is specified.
        /// </summary>
        /// <value>The DefaultZoneMode.</value>
        public EscalationWorkingHoursZoneDefaultModes DefaultZoneMode
        {
            get
            {
                return _defaultZoneMode;
            }
            set
            {
                OnNotifyPropertyChanged(ref _defaultZoneMode, value);
            }
        }

        /// <summary>
        /// Gets the parent <see cref="Escalation"/> of this rule.
        /// </summary>
        /// <value>The escalation.</value>
        private Escalation Escalation
        {
            get
            {
                // Returns null when the rule is not in a container or its parent is not an
                // Escalation.
                if (Container != null && Parent != null && Parent is Escalation)
                {
                    return Parent as Escalation;
                }

                return null;
            }
        }

        /// <summary>
        /// This method is invoked when the object is about to be loaded into memory.
        /// </summary>
        /// <param name="content">The serialization container used to read property values into the object's memory state.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Unlike EscalateAfterRule, this load does not assign the extender again, so the rule
            // keeps the extender set by the constructor.
            base.OnLoad(content);

            // Each value is read only when present. Missing values keep their constructor
            // defaults, which matches OnSave leaving out defaults.
            if (content.HasProperty("EscalateDateTime"))
            {
                EscalateDateTime = (K2Field)content.GetPropertyAsPersistableObject("EscalateDateTime");
            }
            if (content.HasProperty("EscalateThenAfter"))
            {
                EscalateThenAfter = content.GetPropertyAsBoolean("EscalateThenAfter");
            }
            if (content.HasProperty("EscalateDays"))
            {
                EscalateDays = (K2Field)content.GetPropertyAsPersistableObject("EscalateDays");
            }
            if (content.HasProperty("EscalateHours"))
            {
                EscalateHours = (K2Field)content.GetPropertyAsPersistableObject("EscalateHours");
            }
            if (content.HasProperty("EscalateMinutes"))
            {
                EscalateMinutes = (K2Field)content.GetPropertyAsPersistableObject("EscalateMinutes");
            }
            if (content.HasProperty("EscalateSeconds"))
            {
                EscalateSeconds = (K2Field)content.GetPropertyAsPersistableObject("EscalateSeconds");
            }
            if (content.HasProperty("EscalateRepeated"))
            {
                EscalateRepeated = content.GetPropertyAsBoolean("EscalateRepeated");
            }
            if (content.HasProperty("EscalateRepeatedTimes"))
            {
                EscalateRepeatedTimes = (K2Field)content.GetPropertyAsPersistableObject("EscalateRepeatedTimes");
            }
            if (content.HasProperty("UseZones"))
            {
                UseZones = content.GetPropertyAsBoolean("UseZones");
            }
            if (content.HasProperty("UseDefaultZone"))
            {
                UseDefaultZone = content.GetPropertyAsBoolean("UseDefaultZone");
            }
            if (content.HasProperty("Zone"))
            {
                Zone = (K2Field)content.GetPropertyAsPersistableObject("Zone");
            }
            if (content.HasProperty("DefaultZoneMode"))
            {
                DefaultZoneMode = (EscalationWorkingHoursZoneDefaultModes)content.GetPropertyAsEnum("DefaultZoneMode", typeof(EscalationWorkingHoursZoneDefaultModes));
            }
        }

        /// <summary>
        /// This method is invoked when the object is about to be saved to the underlying data store.
        /// </summary>
        /// <param name="content">The serialization container used to persist an object's state.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            // Backing fields are read here so that saving does not create empty fields through the
            // lazy getters.
            base.OnSave(content);

            if (!K2Field.IsNullOrEmpty(_escalateDateTime))
            {
                content.SetProperty("EscalateDateTime", _escalateDateTime);
            }
            // Only true is written, because false is the default.
            if (_escalateThenAfter)
            {
                content.SetProperty("EscalateThenAfter", _escalateThenAfter);
            }
            if (!K2Field.IsNullOrEmpty(_escalateDays))
            {
                content.SetProperty("EscalateDays", _escalateDays);
            }
            if (!K2Field.IsNullOrEmpty(_escalateHours))
            {
                content.SetProperty("EscalateHours", _escalateHours);
            }
            if (!K2Field.IsNullOrEmpty(_escalateMinutes))
            {
                content.SetProperty("EscalateMinutes", _escalateMinutes);
            }
            if (!K2Field.IsNullOrEmpty(_escalateSeconds))
            {
                content.SetProperty("EscalateSeconds", _escalateSeconds);
            }
            if (_escalateRepeated)
            {
                content.SetProperty("EscalateRepeated", _escalateRepeated);
            }
            if (!K2Field.IsNullOrEmpty(_escalateRepeatedTimes))
            {
                content.SetProperty("EscalateRepeatedTimes", _escalateRepeatedTimes);
            }
            // The zone flags are written only when false, because both default to true.
            if (!_useZones)
            {
                content.SetProperty("UseZones", _useZones);
            }
            if (!_useDefaultZone)
            {
                content.SetProperty("UseDefaultZone", _useDefaultZone);
            }
            if (!K2Field.IsNullOrEmpty(_zone))
            {
                content.SetProperty("Zone", _zone);
            }
            // The mode is written only when it differs from UseServerDefault.
            if (_defaultZoneMode != EscalationWorkingHoursZoneDefaultModes.UseServerDefault)
            {
                content.SetProperty("DefaultZoneMode", _defaultZoneMode);
            }
        }

        /// <summary>
        /// Prepares the configuration for build.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            // The date goes to the runtime as DateTime, the duration parts and repeat count as
            // Int32, and the zone as String.
            base.PrepareConfigurationForBuild();

            Extender.Configuration["EscalateDateTime"] = K2FieldCreator.CreateField<DateTime>(_escalateDateTime);
            Extender.Configuration["EscalateDays"] = K2FieldCreator.CreateField<Int32>(_escalateDays);
            Extender.Configuration["EscalateHours"] = K2FieldCreator.CreateField<Int32>(_escalateHours);
            Extender.Configuration["EscalateMinutes"] = K2FieldCreator.CreateField<Int32>(_escalateMinutes);
            Extender.Configuration["EscalateSeconds"] = K2FieldCreator.CreateField<Int32>(_escalateSeconds);
            Extender.Configuration["EscalateRepeatedTimes"] = K2FieldCreator.CreateField<Int32>(_escalateRepeatedTimes);
            Extender.Configuration["UseZones"] = new K2Field(new ValueTypePart(_useZones)) { ValueType = typeof(Boolean) };
            Extender.Configuration["UseDefaultZone"] = new K2Field(new ValueTypePart(_useDefaultZone)) { ValueType = typeof(Boolean) };

            // Both flags start false, so any mode not matched by the switch sends false for both.
            // This leaves the choice to Zone and the other zone flags.
            Boolean useServerDefaultZone = false;
            Boolean useUserDefaultZone = false;

            // Only one of the two flags can be true: UseServerDefault sets the server flag, and
            // UseUserDefault sets the user flag.
            switch (_defaultZoneMode)
            {
                case EscalationWorkingHoursZoneDefaultModes.UseServerDefault:
                    {
                        useServerDefaultZone = true;
                        break;
                    }

                case EscalationWorkingHoursZoneDefaultModes.UseUserDefault:
                    {
                        useUserDefaultZone = true;
                        break;
                    }
            }
            Extender.Configuration["UseServerDefaultZone"] = new K2Field(new ValueTypePart(useServerDefaultZone)) { ValueType = typeof(Boolean) };
            Extender.Configuration["UseUserDefaultZone"] = new K2Field(new ValueTypePart(useUserDefaultZone)) { ValueType = typeof(Boolean) };

            Extender.Configuration["Zone"] = K2FieldCreator.CreateField<String>(_zone);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public override T Clone<T>()
        {
            // The clone starts from constructor defaults. Only non-empty fields and non-default
            // flags are copied.
            var clone = base.Clone<EscalateOnRule>();

            // Fields are cloned, not shared, so the copy can be edited independently.
            if (!K2Field.IsNullOrEmpty(_escalateDateTime))
            {
                clone.EscalateDateTime = _escalateDateTime.Clone<K2Field>();
            }
            if (_escalateThenAfter)
            {
                clone.EscalateThenAfter = _escalateThenAfter;
            }
            if (!K2Field.IsNullOrEmpty(_escalateDays))
            {
                clone.EscalateDays = _escalateDays.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_escalateHours))
            {
                clone.EscalateHours = _escalateHours.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_escalateMinutes))
            {
                clone.EscalateMinutes = _escalateMinutes.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_escalateSeconds))
            {
                clone.EscalateSeconds = _escalateSeconds.Clone<K2Field>();
            }
            if (_escalateRepeated)
            {
                clone.EscalateRepeated = _escalateRepeated;
            }
            if (!K2Field.IsNullOrEmpty(_escalateRepeatedTimes))
            {
                clone.EscalateRepeatedTimes = _escalateRepeatedTimes.Clone<K2Field>();
            }
            // Copied only when false, because the clone already starts with true.
            if (!_useZones)
            {
                clone.UseZones = _useZones;
            }
            if (!_useDefaultZone)
            {
                clone.UseDefaultZone = _useDefaultZone;
            }
            if (!K2Field.IsNullOrEmpty(_zone))
            {
                clone.Zone = _zone.Clone<K2Field>();
            }
            if (_defaultZoneMode != EscalationWorkingHoursZoneDefaultModes.UseServerDefault)
            {
                clone.DefaultZoneMode = _defaultZoneMode;
            }

            // Returns null when T is not compatible with EscalateOnRule.
            return clone as T;
        }

        /// <summary>
        /// Releases resources used by this <see cref="EscalateOnRule"/> object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Backing fields are used so that disposing does not create fields that were never
            // used.
            if (disposing)
            {
                _escalateDateTime?.Dispose();
                _escalateDays?.Dispose();
                _escalateHours?.Dispose();
                _escalateMinutes?.Dispose();
                _escalateSeconds?.Dispose();
                _escalateRepeatedTimes?.Dispose();

                _zone?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Validates this object.
        /// </summary>
        /// <returns>A collection of <see cref="ValidationError"/> objects.</returns>
        protected override ValidationErrorCollection Validate()
        {
            ValidationErrorCollection validationErrors = base.Validate();

            // The date is checked through its backing field, but the duration parts are checked
            // through their getters. Those getters create empty fields as a side effect.
            Boolean escalateUsingDateTime = !K2Field.IsNullOrEmpty(_escalateDateTime);
            Boolean escalateUsingDays = !K2Field.IsNullOrEmpty(EscalateDays);
            Boolean escalateUsingHours = !K2Field.IsNullOrEmpty(EscalateHours);
            Boolean escalateUsingMinutes = !K2Field.IsNullOrEmpty(EscalateMinutes);
            Boolean escalateUsingSeconds = !K2Field.IsNullOrEmpty(EscalateSeconds);

            // A rule is valid when any one of the date or duration parts is set. For example,
            // hours alone or a date alone passes. The repeat count and zone are not checked here.
            if (!(escalateUsingDateTime || escalateUsingDays || escalateUsingHours || escalateUsingMinutes || escalateUsingSeconds))
            {
                // The message is formatted with the parent escalation's name, read through the
                // Escalation property.
                validationErrors.Add(new ValidationError(String.Format(Resources.validation_Missing_Required_Inputs, Escalation.Name), this));
            }

            return validationErrors;
        }
    }
}
