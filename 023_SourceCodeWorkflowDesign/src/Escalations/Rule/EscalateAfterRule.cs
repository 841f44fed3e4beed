/*
 * Escalation rule that holds a delay as four K2Field parts (days, hours, minutes and seconds), a
 * repeat flag with a repeat count, and working-hours zone settings. OnLoad and OnSave persist
 * these values, and Clone copies them; all three skip values equal to the constructor defaults.
 * During a build, PrepareCodeFiles fills the extender's code files from disk once.
 * PrepareConfigurationForBuild then writes every value into the extender's configuration as typed
 * settings and splits DefaultZoneMode into two bools. Validate adds checks only when the rule uses
 * the user's default zone, and those checks need an activity with destinations.
 */
using System;

using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Design;
using SourceCode.Framework.Resources;
using SourceCode.Framework.Serialization;
using SourceCode.Framework.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Escalations.Resources;
using SourceCode.Workflow.Design.ItemReferences.EnvironmentField;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design.WorkingHours;
using SourceCode.Workflow.Authoring.Framework.Design;

namespace SourceCode.Workflow.Design.Escalations.Rule
{
    /// <summary>
    /// Escalates after a set number of days, hours, minutes and seconds
    /// </summary>
    public class EscalateAfterRule : EscalationRule, IEscalationWorkingHoursZone, IEscalationTypeDescription
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public EscalateAfterRule()
        {
            // These defaults must stay in step with OnSave and Clone, which skip any value equal
            // to them. Changing a default here without changing those checks would lose
            // non-default values when saving or cloning.
            Extender = new WindowsWorkflowExtender();
            UseZones = true;
            UseDefaultZone = true;
            DefaultZoneMode = EscalationWorkingHoursZoneDefaultModes.UseServerDefault;
        }

        #endregion

        #region Public Properties

        private K2Field _escalateDays;

        public K2Field EscalateDays
        {
            // The lazy getter creates an empty K2Field through the setter, so notification fires.
            // The backing field can still be null, because OnSave, Clone, Dispose and the build
            // configuration read the fields directly.
            get
            {
                if (_escalateDays == null)
                    EscalateDays = new K2Field();
                return _escalateDays;
            }
            set { OnNotifyPropertyChanged("EscalateDays", ref _escalateDays, value); }
        }

        private K2Field _escalateHours;

        public K2Field EscalateHours
        {
            get
            {
                if (_escalateHours == null)
                    EscalateHours = new K2Field();
                return _escalateHours;
            }
            set { OnNotifyPropertyChanged("EscalateHours", ref _escalateHours, value); }
        }

        private K2Field _escalateMinutes;

        public K2Field EscalateMinutes
        {
            get
            {
                if (_escalateMinutes == null)
                    EscalateMinutes = new K2Field();
                return _escalateMinutes;
            }
            set { OnNotifyPropertyChanged("EscalateMinutes", ref _escalateMinutes, value); }
        }

        private K2Field _escalateSeconds;

        public K2Field EscalateSeconds
        {
            get
            {
                if (_escalateSeconds == null)
                    EscalateSeconds = new K2Field();
                return _escalateSeconds;
            }
            set { OnNotifyPropertyChanged("EscalateSeconds", ref _escalateSeconds, value); }
        }

        /// <summary>
        /// When false, this flag is neither saved nor copied by Clone.
        /// </summary>
        private bool _escalateRepeated;

        public bool EscalateRepeated
        {
            get { return _escalateRepeated; }
            set { OnNotifyPropertyChanged("EscalateRepeated", ref _escalateRepeated, value); }
        }

        private K2Field _escalateRepeatedTimes;

        public K2Field EscalateRepeatedTimes
        {
            get
            {
                if (_escalateRepeatedTimes == null)
                    EscalateRepeatedTimes = new K2Field();
                return _escalateRepeatedTimes;
            }
            set { OnNotifyPropertyChanged("EscalateRepeatedTimes", ref _escalateRepeatedTimes, value); }
        }

        /// <summary>
        /// Returns the parent only when the rule has a container and its parent is an Escalation;
        /// otherwise it returns null.
        /// </summary>
        private Escalation Escalation
        {
            get
            {
                if (Container != null && Parent != null && Parent is Escalation)
                    return Parent as Escalation;
                return null;
            }
        }

        #endregion

        #region Data Handling

        /// <summary>
        /// Each value is restored only if present, and it is assigned through the public setter, so
        /// change notification is raised. Absent values keep whatever the constructor or an earlier
        /// assignment set.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("EscalateDays"))
                EscalateDays = (K2Field)content.GetPropertyAsPersistableObject("EscalateDays");
            if (content.HasProperty("EscalateHours"))
                EscalateHours = (K2Field)content.GetPropertyAsPersistableObject("EscalateHours");
            if (content.HasProperty("EscalateMinutes"))
                EscalateMinutes = (K2Field)content.GetPropertyAsPersistableObject("EscalateMinutes");
            if (content.HasProperty("EscalateSeconds"))
                EscalateSeconds = (K2Field)content.GetPropertyAsPersistableObject("EscalateSeconds");
            if (content.HasProperty("EscalateRepeated"))
                EscalateRepeated = content.GetPropertyAsBoolean("EscalateRepeated");
            if (content.HasProperty("EscalateRepeatedTimes"))
                EscalateRepeatedTimes = (K2Field)content.GetPropertyAsPersistableObject("EscalateRepeatedTimes");


            // Zone settings follow the same pattern. An absent UseZones or UseDefaultZone keeps
            // the constructor's true.
            if (content.HasProperty("UseNoZones"))
                UseNoZones = content.GetPropertyAsBoolean("UseNoZones");
            if (content.HasProperty("UseZones"))
                UseZones = content.GetPropertyAsBoolean("UseZones");
            if (content.HasProperty("UseDefaultZone"))
                UseDefaultZone = content.GetPropertyAsBoolean("UseDefaultZone");
            if (content.HasProperty("Zone"))
                Zone = (K2Field)content.GetPropertyAsPersistableObject("Zone");
            // The stored enum is read back by type and cast to the zone mode.
            if (content.HasProperty("DefaultZoneMode"))
                DefaultZoneMode = (EscalationWorkingHoursZoneDefaultModes)content.GetPropertyAsEnum("DefaultZoneMode", typeof(EscalationWorkingHoursZoneDefaultModes));
        }

        /// <summary>
        /// Reads the backing fields rather than the getters, so saving never creates empty
        /// K2Fields. Null or empty fields are left out.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!K2Field.IsNullOrEmpty(_escalateDays))
                content.SetProperty("EscalateDays", _escalateDays);
            if (!K2Field.IsNullOrEmpty(_escalateHours))
                content.SetProperty("EscalateHours", _escalateHours);
            if (!K2Field.IsNullOrEmpty(_escalateMinutes))
                content.SetProperty("EscalateMinutes", _escalateMinutes);
            if (!K2Field.IsNullOrEmpty(_escalateSeconds))
                content.SetProperty("EscalateSeconds", _escalateSeconds);
            if (_escalateRepeated)
                content.SetProperty("EscalateRepeated", _escalateRepeated);
            if (!K2Field.IsNullOrEmpty(_escalateRepeatedTimes))
                content.SetProperty("EscalateRepeatedTimes", _escalateRepeatedTimes);

            // Each zone value is written only when it differs from the constructor default.
            // UseNoZones is written when true, UseZones and UseDefaultZone when false, and the
            // mode when it is not UseServerDefault.
            if (_useNoZones)
                content.SetProperty("UseNoZones", _useNoZones);
            if (!_useZones)
                content.SetProperty("UseZones", _useZones);
            if (!_useDefaultZone)
                content.SetProperty("UseDefaultZone", _useDefaultZone);
            if (!K2Field.IsNullOrEmpty(_zone))
                content.SetProperty("Zone", _zone);
            if (_defaultZoneMode != EscalationWorkingHoursZoneDefaultModes.UseServerDefault)
                content.SetProperty("DefaultZoneMode", _defaultZoneMode);
        }

        /// <summary>
        /// Code files are loaded only once a process is attached and the extender has none yet.
        /// Calling this again therefore never adds the disk files a second time.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            if (Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                // The resolver reads the files for this rule from the given relative path.
                CodeFileResolver resolver = new CodeFileResolver(Extender, @"Escalation.EscalationItem\EscalateAfterRule");
                CodeFile[] files = resolver.GetCodeFilesFromDisk();

                foreach (CodeFile file in files)
                    Extender.CodeFiles.Add(file);
            }
        }

        /// <summary>
        /// Passes the backing fields directly, so a value never touched through a getter reaches
        /// CreateField as null. The time parts and the repeat count are typed as int, the zone
        /// flags as bool, and Zone as string.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            Extender.Configuration["EscalateDays"] = ConfigSettingFactory.CreateField<int>(_escalateDays);
            Extender.Configuration["EscalateHours"] = ConfigSettingFactory.CreateField<int>(_escalateHours);
            Extender.Configuration["EscalateMinutes"] = ConfigSettingFactory.CreateField<int>(_escalateMinutes);
            Extender.Configuration["EscalateSeconds"] = ConfigSettingFactory.CreateField<int>(_escalateSeconds);
            Extender.Configuration["EscalateRepeatedTimes"] = ConfigSettingFactory.CreateField<int>(_escalateRepeatedTimes);

            Extender.Configuration["UseZones"] = ConfigSettingFactory.CreateField<bool>(_useZones);
            Extender.Configuration["UseNoZones"] = ConfigSettingFactory.CreateField<bool>(_useNoZones);
            Extender.Configuration["UseDefaultZone"] = ConfigSettingFactory.CreateField<bool>(_useDefaultZone);
            // Both flags start false, and the switch sets at most one of them. For example,
            // UseUserDefault gives UseServerDefaultZone false and UseUserDefaultZone true. Any
            // mode other than the two named leaves both false.
            bool useServerDefaultZone = false;
            bool useUserDefaultZone = false;
            switch (_defaultZoneMode)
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

            Extender.Configuration["Zone"] = ConfigSettingFactory.CreateField<string>(_zone);
        }

        /// <summary>
        /// Starts from the base clone, then gives the copy its own K2Field instances through
        /// Clone&lt;K2Field&gt;, so edits to the copy don't touch this rule's fields. Plain values
        /// are assigned only when they differ from the constructor defaults.
        /// </summary>
        public override T Clone<T>()
        {
            EscalateAfterRule newObject = base.Clone<EscalateAfterRule>();

            if (!K2Field.IsNullOrEmpty(_escalateDays))
                newObject.EscalateDays = _escalateDays.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_escalateHours))
                newObject.EscalateHours = _escalateHours.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_escalateMinutes))
                newObject.EscalateMinutes = _escalateMinutes.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_escalateSeconds))
                newObject.EscalateSeconds = _escalateSeconds.Clone<K2Field>();
            if (_escalateRepeated)
                newObject.EscalateRepeated = _escalateRepeated;
            if (!K2Field.IsNullOrEmpty(_escalateRepeatedTimes))
                newObject.EscalateRepeatedTimes = _escalateRepeatedTimes.Clone<K2Field>();


            if (!_useZones)
                newObject.UseZones = _useZones;
            if (_useNoZones)
                newObject.UseNoZones = _useNoZones;
            if (!_useDefaultZone)
                newObject.UseDefaultZone = _useDefaultZone;
            if (!K2Field.IsNullOrEmpty(_zone))
                newObject.Zone = _zone.Clone<K2Field>();
            if (_defaultZoneMode != EscalationWorkingHoursZoneDefaultModes.UseServerDefault)
                newObject.DefaultZoneMode = _defaultZoneMode;

            // The as cast yields null when T is not compatible with EscalateAfterRule.
            return newObject as T;
        }

        /// <summary>
        /// The K2Fields are disposed only when disposing is true. The references are cleared in
        /// both cases before base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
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

            _escalateDays = null;
            _escalateHours = null;
            _escalateMinutes = null;
            _escalateSeconds = null;
            _escalateRepeatedTimes = null;

            _zone = null;
            base.Dispose(disposing);
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks run only for UseUserDefault. They reach the escalation through the Escalation
        /// property and its parent. Each problem adds one error to the base result, and the
        /// collection is returned either way.
        /// </summary>
        protected override ValidationErrorCollection Validate()
        {
            ValidationErrorCollection result = base.Validate();
            SimpleDestinationRule destinationRule = null;
            Activity activity = null;

            // A process-level escalation has no activity destinations to take a user's zone from,
            // so it gets one error and nothing further is checked.
            if (_defaultZoneMode == EscalationWorkingHoursZoneDefaultModes.UseUserDefault)
            {
                // Validate process level
                if (Escalation.Parent is Process)
                {
                    result.Add(new ValidationError(string.Format(Resource.Validation_ActivityInstanceDest_UserDefaultZone_ProcessActivityLevel, Escalation.Name), this));
                }

                // Validate activity level
                else
                {
                    // Try get the destination rule
                    if (((Escalation)Parent).Parent is Activity)
                        activity = (Activity)(((Escalation)Parent).Parent);
                    // The activity comes either from a direct Activity parent or from an Event
                    // parent's Activity. With neither, activity stays null and the no-activity
                    // error is added.
                    if (((Escalation)Parent).Parent is SourceCode.Workflow.Authoring.Event)
                        activity = (((Escalation)Parent).Parent as SourceCode.Workflow.Authoring.Event).Activity;

                    if (activity != null)
                    {
                        // A single-instance activity gets its own error and skips the destination
                        // checks.
                        if (activity.Type != ActivityTypes.SingleInstance)
                        {
                            if (activity.DestinationRule is SimpleDestinationRule)
                                destinationRule = (SimpleDestinationRule)(activity.DestinationRule);

                            if (destinationRule != null)
                            {
                                if (destinationRule.DestinationSets.Count == 0)
                                {
                                    result.Add(new ValidationError(string.Format(Resource.validation_NoDestinationUsers, activity.Name, Escalation.Name), this));
                                }
                                else
                                {
                                    // Adds one error per empty set. For example, three sets with
                                    // two of them empty add two identical errors.
                                    foreach (DestinationSet ds in destinationRule.DestinationSets)
                                    {
                                        if (ds.Destinations.Count == 0)
                                        {
                                            result.Add(new ValidationError(string.Format(Resource.validation_NoDestinationUsers, activity.Name, Escalation.Name), this));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A non-null destination rule that is not a SimpleDestinationRule
                                // adds no error; only a missing rule does.
                                if (activity.DestinationRule == null)
                                {
                                    result.Add(new ValidationError(string.Format(Resource.validation_NoDestinationRule, activity.Name, Escalation.Name), this));
                                }
                            }
                        }
                        else
                        {
                            result.Add(new ValidationError(string.Format(Resource.Validation_ActivityInstanceDest_UserDefaultZone, Escalation.Name), this));
                        }
                    }
                    else
                    {
                        result.Add(new ValidationError(string.Format(Resource.validation_NoActivity, Escalation.Name), this));
                    }
                }
            }

            return result;
        }

        #endregion

        #region Work Hours

        /// <summary>
        /// Starts as true from the constructor and is saved only when false.
        /// </summary>
        private bool _useDefaultZone;
        public bool UseDefaultZone
        {
            get { return _useDefaultZone; }
            set { OnNotifyPropertyChanged("UseDefaultZone", ref _useDefaultZone, value); }
        }

        /// <summary>
        /// Like the delay fields, Zone is created lazily through the setter. OnSave, Clone, Dispose
        /// and the build read the backing field directly.
        /// </summary>
        private K2Field _zone;
        public K2Field Zone
        {
            get
            {
                if (_zone == null)
                    Zone = new K2Field();
                return _zone;
            }
            set { OnNotifyPropertyChanged("Zone", ref _zone, value); }
        }

        #endregion Work Hours

        #region Mutexes

        /// <summary>
        /// A fixed text from the resources, the same for every instance.
        /// </summary>
        public string TypeDescription
        {
            get { return Resource.TypeDescription_EscalateAfterRule; }
        }

        /// <summary>
        /// Nothing here enforces that only one of UseZones and UseNoZones is set. Both go to the
        /// build configuration exactly as they are.
        /// </summary>
        private bool _useZones;
        public bool UseZones
        {
            get { return _useZones; }
            set { OnNotifyPropertyChanged("UseZones", ref _useZones, value); }
        }
        private bool _useNoZones;
        public bool UseNoZones
        {
            get { return _useNoZones; }
            set { OnNotifyPropertyChanged("UseNoZones", ref _useNoZones, value); }
        }

        /// <summary>
        /// Zero-initialised by the field, then set to UseServerDefault by the constructor. It
        /// decides which default-zone flag the build receives and whether Validate runs its checks.
        /// </summary>
        private EscalationWorkingHoursZoneDefaultModes _defaultZoneMode;
        public EscalationWorkingHoursZoneDefaultModes DefaultZoneMode
        {
            get { return _defaultZoneMode; }
            set { OnNotifyPropertyChanged("DefaultZoneMode", ref _defaultZoneMode, value); }
        }
        #endregion
    }
}
