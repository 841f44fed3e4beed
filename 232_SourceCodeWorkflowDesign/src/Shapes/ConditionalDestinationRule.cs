/*
 * Holds the design-time settings of a destination rule and moves them between the designer, the
 * saved form and the build configuration. The settings are a destinations field, queue and slot
 * settings, and a collection of user task destination sets. Property setters go through
 * OnNotifyPropertyChanged, and the constructor clears the modified flag once the set collection
 * exists. OnLoad reads each setting only when its key is present, while OnSave leaves out false
 * flags, empty fields and an empty set collection, so a missing key loads back as the default.
 * PrepareConfigurationForBuild picks the execution type from the destinations' value type and
 * fills the extender configuration with typed fields, using defaults for empty slot settings.
 * GetRoles gathers user names from the destination sets.
 */
using SourceCode.Workflow.Authoring;
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    /// ConditionalDestinationRule
    /// </summary>
    public class ConditionalDestinationRule : DestinationRule
    {
        #region Fields
        /// <summary>
        /// token with destinations
        /// </summary>
        private K2Field _destinations;

        /// <summary>
        /// resolve queues to users
        /// </summary>
        private bool _resolveQueuesToUsers;

        /// <summary>
        /// Saved only when true; at build it becomes a bool-typed field holding "true" or "false".
        /// </summary>
        private bool _dynamicQueues;

        /// <summary>
        /// Saved only when not empty; at build an empty value is replaced by an int-typed field
        /// holding 0.
        /// </summary>
        private K2Field _slots;

        /// <summary>
        /// At build an empty value is replaced by an empty string-typed list field.
        /// </summary>
        private K2Field _slotInstanceData;

        private bool _dynamicSlots;

        /// <summary>
        /// Created in the constructor with this rule passed in; Clone, OnLoad, OnSave, the build
        /// step and GetRoles all work on it.
        /// </summary>
        private UserTaskDestinationSetCollection _destinationSets;
        #endregion

        #region Properties
        /// <summary>
        /// Its value type decides the build path: a string-typed field becomes a string list with
        /// one execution type, anything else an int list with the other.
        /// </summary>
        public K2Field Destinations
        {
            get
            {
                return _destinations;
            }

            set
            {
                OnNotifyPropertyChanged("Destinations", ref this._destinations, value);
            }
        }

        public bool ResolveQueuesToUsers
        {
            get
            {
                return _resolveQueuesToUsers;
            }

            set
            {
                OnNotifyPropertyChanged("ResolveQueuesToUsers", ref this._resolveQueuesToUsers, value);
            }
        }

        public bool DynamicQueues
        {
            get
            {
                return _dynamicQueues;
            }
            set
            {
                OnNotifyPropertyChanged("DynamicQueues", ref _dynamicQueues, value);
            }
        }

        public K2Field Slots
        {
            get
            {
                return _slots;
            }

            set
            {
                OnNotifyPropertyChanged("Slots", ref this._slots, value);
            }
        }

        public K2Field SlotInstanceData
        {
            get { return _slotInstanceData; }
            set { OnNotifyPropertyChanged("SlotInstanceData", ref _slotInstanceData, value); }
        }

        public bool DynamicSlots
        {
            get { return _dynamicSlots; }
            set { OnNotifyPropertyChanged("DynamicSlots", ref _dynamicSlots, value); }
        }

        public UserTaskDestinationSetCollection DestinationSets
        {
            get
            {
                return _destinationSets;
            }
            set
            {
                OnNotifyPropertyChanged("DestinationSets", ref _destinationSets, value);
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionalDestinationRule"/> class.
        /// </summary>
        public ConditionalDestinationRule()
            : base()
        {
            // The extender starts on ConditionalDestinationRule2; PrepareConfigurationForBuild may
            // switch its execution type later.
            Extender = new AssemblyExtender(typeof(Workflow.Shapes.Execution.Core.ConditionalDestinationRule2));
            this._destinationSets = new UserTaskDestinationSetCollection(this);
            // Called after the set collection is created, so a freshly constructed rule starts out
            // unmodified.
            SetModified(false);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Owned fields and the set collection are released only on the managed path, each
            // null-checked because any of them may never have been assigned.
            if (disposing)
            {
                if (_destinations != null)
                    _destinations.Dispose();
                if (_slots != null)
                    _slots.Dispose();
                if (_slotInstanceData != null)
                    _slotInstanceData.Dispose();
                if (_destinationSets != null)
                    _destinationSets.Dispose();
            }
            base.Dispose(disposing);
        }

        public override T Clone<T>()
        {
            // The base clone supplies the copy; below, only non-empty fields are cloned onto it,
            // so an empty source field leaves the copy's value as the base clone made it.
            ConditionalDestinationRule instance = (base.Clone<T>()) as ConditionalDestinationRule;
            if (!K2Field.IsNullOrEmpty(Destinations))
            {
                instance.Destinations = Destinations.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(Slots))
            {
                instance.Slots = Slots.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(SlotInstanceData))
            {
                instance.SlotInstanceData = SlotInstanceData.Clone<K2Field>();
            }
            // The flags are plain bools and are copied directly.
            instance.ResolveQueuesToUsers = ResolveQueuesToUsers;
            instance.DynamicQueues = DynamicQueues;
            instance.DynamicSlots = DynamicSlots;

            // A null or empty collection skips this block. Otherwise the copy's collection is
            // cleared and refilled with clones, so the two rules share no set objects.
            if (this._destinationSets?.Count > 0)
            {
                instance.DestinationSets.Clear();
                foreach (UserTaskDestinationSet set in this.DestinationSets)
                {
                    instance.DestinationSets.Add(set.Clone<UserTaskDestinationSet>());
                }
            }

            return instance as T;
        }

        /// <summary>
        /// Adds one error to the base errors when Destinations is null or empty; no other setting
        /// is checked here.
        /// </summary>
        protected override ValidationErrorCollection Validate()
        {
            ValidationErrorCollection errors = base.Validate();

            if (K2Field.IsNullOrEmpty(Destinations))
            {
                errors.Add(new ValidationError("No Destinations configured for the rule."));
            }
            return errors;
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Recreated after base.OnLoad, so a loaded rule always starts on
            // ConditionalDestinationRule2 until the build step decides.
            Extender = new AssemblyExtender(typeof(Workflow.Shapes.Execution.Core.ConditionalDestinationRule2));
            // Each key is read only if present, so an absent key keeps the constructor default.
            // Values are assigned through the setters, which go through OnNotifyPropertyChanged.
            if (content.HasProperty("Destinations"))
                Destinations = content.GetPropertyAsPersistableObject("Destinations") as K2Field;
            if (content.HasProperty("ResolveQueuesToUsers"))
                ResolveQueuesToUsers = content.GetPropertyAsBoolean("ResolveQueuesToUsers");
            if (content.HasProperty("DynamicQueues"))
                DynamicQueues = content.GetPropertyAsBoolean("DynamicQueues");
            if (content.HasProperty("Slots"))
                Slots = content.GetPropertyAsPersistableObject("Slots") as K2Field;
            if (content.HasProperty("SlotInstanceData"))
                SlotInstanceData = content.GetPropertyAsPersistableObject("SlotInstanceData") as K2Field;
            if (content.HasProperty("DynamicSlots"))
                DynamicSlots = content.GetPropertyAsBoolean("DynamicSlots");
            // Fills the existing DestinationSets collection instead of replacing it.
            if (content.HasProperty("DestinationSets"))
                content.GetListProperty("DestinationSets", DestinationSets);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Defaults are not written; because OnLoad skips missing keys, a false flag or an
            // empty field still comes back the same.
            if (!K2Field.IsNullOrEmpty(Destinations))
                content.SetProperty("Destinations", Destinations);
            if (ResolveQueuesToUsers)
                content.SetProperty("ResolveQueuesToUsers", ResolveQueuesToUsers);
            if (DynamicQueues)
                content.SetProperty("DynamicQueues", DynamicQueues);
            if (!K2Field.IsNullOrEmpty(Slots))
                content.SetProperty("Slots", Slots);
            if (!K2Field.IsNullOrEmpty(SlotInstanceData))
                content.SetProperty("SlotInstanceData", SlotInstanceData);
            if (DynamicSlots)
                content.SetProperty("DynamicSlots", DynamicSlots);

            if (this._destinationSets?.Count > 0)
                content.SetListProperty("DestinationSets", this.DestinationSets);
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            // Example: a string-typed Destinations gives a string list and the
            // ConditionalDestinationRule execution type. A null Destinations, or any other value
            // type, gives an int list and ConditionalDestinationRule2. The helpers change and
            // store the Destinations object itself, not a copy.
            if (Destinations != null && Destinations.ValueType == typeof(string))
            {
                Extender.Configuration["Destinations"] = ToStringArray(Destinations);
                (base.Extender as AssemblyExtender).ExecutionType = typeof(SourceCode.Workflow.Shapes.Execution.Core.ConditionalDestinationRule);
            }
            else
            {
                Extender.Configuration["Destinations"] = ToIntArray(Destinations);
                (base.Extender as AssemblyExtender).ExecutionType = typeof(SourceCode.Workflow.Shapes.Execution.Core.ConditionalDestinationRule2);
            }

            // Booleans become lowercase text, so true becomes "true", held in a bool-typed part
            // inside a bool-typed field.
            Extender.Configuration["ResolveQueuesToUsers"] = new K2Field(new ValueTypePart(ResolveQueuesToUsers.ToString().ToLower()) { ValueType = typeof(bool) }) { ValueType = typeof(bool) };
            Extender.Configuration["DynamicQueues"] = new K2Field(new ValueTypePart(DynamicQueues.ToString().ToLower()) { ValueType = typeof(bool) }) { ValueType = typeof(bool) };
            // A non-empty Slots is stored as the designer's own field object, not a copy.
            Extender.Configuration["Slots"] = K2Field.IsNullOrEmpty(Slots) ? new K2Field(new ValueTypePart(0) { ValueType = typeof(int) }) { ValueType = typeof(int) } : Slots;
            Extender.Configuration["SlotInstanceData"] = K2Field.IsNullOrEmpty(SlotInstanceData) ? new K2Field() { ValueType = typeof(string), IsList = true } : SlotInstanceData;
            Extender.Configuration["DynamicSlots"] = new K2Field(new ValueTypePart(DynamicSlots.ToString().ToLower()) { ValueType = typeof(bool) }) { ValueType = typeof(bool) };

            // A null collection still produces a DestinationSets entry, as an empty field.
            if (DestinationSets != null)
            {
                Extender.Configuration["DestinationSets"] = DestinationSets.AsK2Field();
            }
            else
            {
                Extender.Configuration["DestinationSets"] = new K2Field();
            }
        }

        /// <summary>
        /// Sets IsList and the string value type on the field passed in and returns that same
        /// object; a null argument yields a new empty field.
        /// </summary>
        internal K2Field ToStringArray(K2Field field)
        {
            if (field == null)
                field = new K2Field();

            field.IsList = true;
            field.ValueType = typeof(string);

            return field;
        }

        /// <summary>
        /// Same as ToStringArray but for int, and it also resets ListType to its default enum value
        /// before marking the field as a list.
        /// </summary>
        internal K2Field ToIntArray(K2Field field)
        {
            if (field == null)
                field = new K2Field();

            field.ListType = default(ListType);
            field.IsList = true;
            field.ValueType = typeof(int);

            return field;
        }

        /// <summary>
        /// Walks every set and every destination of type User. It adds the destination value's full
        /// text as a key with an empty value when any part's runtime type name matches
        /// UserFieldPart. A null set collection gives an empty dictionary.
        /// </summary>
        protected override Dictionary<string, string> GetRoles()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if (_destinationSets != null)
            {
                foreach (UserTaskDestinationSet tds in _destinationSets)
                {
                    foreach (UserTaskDestination ud in tds.Destinations)
                    {
                        if (ud.Type == DestinationTypes.User)
                        {
                            foreach (K2FieldPart part in ud.Value.Parts)
                            {
                                //eww the type... fragile..
                                if (part.GetType().FullName == "SourceCode.Workflow.Design.UserFieldPart")
                                {
                                    // The key is the whole value's text, not the matching part.
                                    // The ContainsKey check stops Dictionary.Add from throwing
                                    // when the same user appears twice, for example in two sets or
                                    // through two matching parts.
                                    string user = ud.Value.Text.ToString();
                                    if (!dictionary.ContainsKey(user))
                                    {
                                        dictionary.Add(user, string.Empty);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return dictionary;
        }
        #endregion
    }
}
