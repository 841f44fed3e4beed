namespace SourceCode.Workflow.Design.Shapes
{
    using System;
    using SourceCode.Framework;
    using SourceCode.Framework.Collections;
    using SourceCode.Workflow.Authoring;

    public class EscalateAfterRule : EscalationRule
    {
        private K2Field _escalateDays;
        private K2Field _escalateHours;
        private K2Field _escalateMinutes;
        private K2Field _escalateSeconds;
        private Boolean _escalateRepeated;
        private K2Field _escalateRepeatedTimes;
        private Boolean _useDefaultZone;
        private K2Field _zone;
        private Boolean _useZones;
        private EscalationWorkingHoursZoneDefaultModes _defaultZoneMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="EscalateAfterRule"/> class.
        /// </summary>
        public EscalateAfterRule()
        {
            // The extender binds this design rule to the runtime EscalateAfterRule type, which
            // receives the values set in PrepareConfigurationForBuild.
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.EscalateAfterRule));
            // These three defaults must stay in step with OnSave and Clone. Those methods skip any
            // value equal to its default, so changing a default here changes what saved and cloned
            // rules mean.
            UseZones = true;
            UseDefaultZone = true;
            DefaultZoneMode = EscalationWorkingHoursZoneDefaultModes.UseServerDefault;
        }

        /// <summary>
        /// Gets or sets the escalate days.
        /// </summary>
        /// <value>The escalate days.</value>
        public K2Field EscalateDays
        {
            get
            {
                // The getter creates the empty field through the setter rather than the backing
                // field, so change notification fires on first read. Reading the property is
                // therefore enough to give the rule a non-null field.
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

        // <summary>
        // Gets or sets a value indicating if the work zone should be used when calculating escalation working hours times.
        // If set to false then the transparent 24 hours work zone will be used.
        // </summary>
        // <value>The UseDefaultZone.</value>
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
                // Escalation, so callers must allow for a missing parent.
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
            // Values absent from the stored content keep their constructor defaults. This relies
            // on OnSave leaving out default values; for example, a missing UseZones loads as true.
            base.OnLoad(content);

            // The extender is assigned again after the base load, so a loaded rule is bound to the
            // runtime EscalateAfterRule type.
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.EscalateAfterRule));

            // Each value is read only when present, so content written by OnSave, which omits
            // empty and default values, loads back without error.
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
                // The stored enum is converted back to EscalationWorkingHoursZoneDefaultModes.
                // When it is absent, the mode stays at UseServerDefault.
                DefaultZoneMode = (EscalationWorkingHoursZoneDefaultModes)content.GetPropertyAsEnum("DefaultZoneMode", typeof(EscalationWorkingHoursZoneDefaultModes));
            }
        }

        /// <summary>
        /// This method is invoked when the object is about to be saved to the underlying data store.
        /// </summary>
        /// <param name="content">The serialization container used to persist an object's state.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            // Backing fields are read here instead of properties, so saving never creates empty
            // K2Field instances through the lazy getters.
            base.OnSave(content);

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
            // Only true is written, because false is the default of a new rule.
            if (_escalateRepeated)
            {
                content.SetProperty("EscalateRepeated", _escalateRepeated);
            }
            if (!K2Field.IsNullOrEmpty(_escalateRepeatedTimes))
            {
                content.SetProperty("EscalateRepeatedTimes", _escalateRepeatedTimes);
            }
            // Only false is written for the zone flags, because both default to true in the
            // constructor. Load treats absence as true.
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
            // The mode is written only when it differs from UseServerDefault, the constructor
            // default.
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
            // The values go to the runtime through the extender configuration. Duration parts and
            // the repeat count are typed as Int32, the zone as String.
            base.PrepareConfigurationForBuild();

            // The backing fields may still be null here if the properties were never read or
            // loaded.
            Extender.Configuration["EscalateDays"] = K2FieldCreator.CreateField<Int32>(_escalateDays);
            Extender.Configuration["EscalateHours"] = K2FieldCreator.CreateField<Int32>(_escalateHours);
            Extender.Configuration["EscalateMinutes"] = K2FieldCreator.CreateField<Int32>(_escalateMinutes);
            Extender.Configuration["EscalateSeconds"] = K2FieldCreator.CreateField<Int32>(_escalateSeconds);
            Extender.Configuration["EscalateRepeatedTimes"] = K2FieldCreator.CreateField<Int32>(_escalateRepeatedTimes);
            Extender.Configuration["UseZones"] = new K2Field(new ValueTypePart(_useZones)) { ValueType = typeof(Boolean) };
            Extender.Configuration["UseDefaultZone"] = new K2Field(new ValueTypePart(_useDefaultZone)) { ValueType = typeof(Boolean) };

            Extender.Configuration["Zone"] = K2FieldCreator.CreateField<String>(_zone);

            // Only a server-default flag is sent to the runtime. Any mode other than
            // UseServerDefault becomes false here.
            Boolean useServerDefaultZone = (_defaultZoneMode == EscalationWorkingHoursZoneDefaultModes.UseServerDefault);
            Extender.Configuration["UseServerDefaultZone"] = new K2Field(new ValueTypePart(useServerDefaultZone)) { ValueType = typeof(Boolean) };
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public override T Clone<T>()
        {
            // The clone starts from its own constructor defaults. Only values that differ from
            // those defaults are copied over.
            var clone = base.Clone<EscalateAfterRule>();

            // Each K2Field is cloned rather than shared, so editing the copy does not change this
            // rule. Empty fields are left for the clone's lazy getters to create.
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
            // The zone flags are copied only when false, because the clone already starts with
            // true.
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

            // The "as" cast returns null when T is not compatible with EscalateAfterRule.
            return clone as T;
        }

        /// <summary>
        /// Releases resources used by this <see cref="EscalateAfterRule"/> object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Backing fields are used so that disposing never creates fields through the lazy
            // getters. Fields that were never created are skipped.
            if (disposing)
            {
                _escalateDays?.Dispose();
                _escalateHours?.Dispose();
                _escalateMinutes?.Dispose();
                _escalateSeconds?.Dispose();
                _escalateRepeatedTimes?.Dispose();

                _zone?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
