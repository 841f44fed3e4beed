/*
 * Configures a destination rule from queue flags, slot fields and destination sets, and turns them
 * into build configuration for an execution extender. The constructor and OnLoad both bind the
 * extender to the SimpleDestinationRule2 execution type. OnSave writes only non-default values,
 * and OnLoad reads only the values that are present. PrepareConfigurationForBuild then fills each
 * configuration key with a typed K2Field, supplying defaults for empty values. Validate and
 * GetRoles both walk the destination sets and the destinations inside them.
 */
using System;
using System.Collections.Generic;

using SourceCode.Workflow.Authoring;
using System.Windows.Forms;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using System.Xml.XPath;

namespace SourceCode.Workflow.Design.Shapes
{
    public class SimpleDestinationRule : DestinationRule
    {
        private bool _resolveQueuesToUsers = false;
        private bool _dynamicQueues = false;
        private K2Field _slots;
        private K2Field _slotInstanceData;
        private bool _dynamicSlots = false;
        /// <summary>
        /// Created in the constructor with this rule as its parent, so the collection exists before
        /// any load or clone adds to it.
        /// </summary>
        private UserTaskDestinationSetCollection _destinationSets;

        public bool ResolveQueuesToUsers
        {
            get { return (_resolveQueuesToUsers); }
            set { OnNotifyPropertyChanged<bool>("ResolveQueuesToUsers", ref _resolveQueuesToUsers, value); }
        }

        public bool DynamicQueues
        {
            get { return (_dynamicQueues); }
            set { OnNotifyPropertyChanged<bool>("DynamicQueues", ref _dynamicQueues, value); }
        }

        public K2Field Slots
        {
            get { return (_slots); }
            set { OnNotifyPropertyChanged<K2Field>("Slots", ref _slots, value); }
        }

        public K2Field SlotInstanceData
        {
            get { return (_slotInstanceData); }
            set { OnNotifyPropertyChanged<K2Field>("SlotInstanceData", ref _slotInstanceData, value); }
        }

        public bool DynamicSlots
        {
            get { return (_dynamicSlots); }
            set { OnNotifyPropertyChanged<bool>("DynamicSlots", ref _dynamicSlots, value); }
        }

        public UserTaskDestinationSetCollection DestinationSets
        {
            get { return (_destinationSets); }
            set 
            { 
                OnNotifyPropertyChanged<UserTaskDestinationSetCollection>("DestinationSets", ref _destinationSets, value);
            }
        }

        public SimpleDestinationRule()
        {
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.SimpleDestinationRule2));
            // Parenting the collection to this rule matters: UserTaskDestinationSet.ContainedList
            // finds its sibling list by reading a DestinationSets property of this type from its
            // container through reflection.
            _destinationSets = new UserTaskDestinationSetCollection(this);

            // Clears the modified flag so that a newly constructed rule starts as unmodified after
            // the assignments above.
            SetModified(false);
        }

        /// <summary>
        /// Releases both slot fields and the destination sets, then lets the base class finish its
        /// own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _slots?.Dispose();
                _slotInstanceData?.Dispose();
                _destinationSets?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Methods


        public override T Clone<T>()
        {
            // Casts the base clone to this type. Each slot field is cloned only when non-empty;
            // otherwise the clone keeps whatever value the base clone gave it.
            SimpleDestinationRule tempItem = (base.Clone<T>() as SimpleDestinationRule);

            if (!K2Field.IsNullOrEmpty(Slots))
            {
                tempItem.Slots = Slots.Clone<K2Field>();
            }
            
            if (!K2Field.IsNullOrEmpty(SlotInstanceData))
            {
                tempItem.SlotInstanceData = SlotInstanceData.Clone<K2Field>();
            }

            tempItem.ResolveQueuesToUsers = ResolveQueuesToUsers;
            tempItem.DynamicQueues = DynamicQueues;
            tempItem.DynamicSlots = DynamicSlots;

            // When this rule has sets, the clone's collection is cleared and then refilled with
            // one clone of each set, so it ends with exactly those sets whatever it held after the
            // base clone. With no sets, the clone's collection is left untouched.
            if (this._destinationSets?.Count > 0)
            {
                tempItem.DestinationSets.Clear();
                foreach(UserTaskDestinationSet set in this.DestinationSets)
                {
                    tempItem.DestinationSets.Add(set.Clone<UserTaskDestinationSet>());
                }
            }

            return (tempItem as T);
        }

        /// <summary>
        /// Adds one error unless at least one set holds at least one destination. For example, sets
        /// holding 0 and 3 destinations pass, while two empty sets, no sets or a null collection
        /// each fail.
        /// </summary>
        protected override ValidationErrorCollection Validate()
        {
            ValidationErrorCollection validationErrors = base.Validate();

            bool containsDestinations = false;
            if (DestinationSets?.Count > 0)
            {
                foreach (UserTaskDestinationSet dest in DestinationSets)
                {
                    if (dest.Destinations.Count > 0)
                    {
                        containsDestinations = true;
                        break;
                    }
                }
            }

            if (!containsDestinations)
            {
                validationErrors.Add(new ValidationError("No Destinations configured for the rule."));
            }

            return (validationErrors);
        }

        #endregion

        #region Serialization


        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // The extender is set again here as in the constructor, so a loaded rule is bound to
            // the same execution type after the base load.
            Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.SimpleDestinationRule2));

            // Each value is read only when present, so a missing entry keeps its current value
            // (false for the flags, null for the slot fields).
            if (content.HasProperty("ResolveQueuesToUsers"))
            {
                ResolveQueuesToUsers = content.GetPropertyAsBoolean("ResolveQueuesToUsers");
            }
            if (content.HasProperty("DynamicQueues"))
            {
                DynamicQueues = content.GetPropertyAsBoolean("DynamicQueues");
            }
            if (content.HasProperty("Slots"))
            {
                Slots = (K2Field)content.GetPropertyAsPersistableObject("Slots");
            }
            if (content.HasProperty("SlotInstanceData"))
            {
                SlotInstanceData = (K2Field)content.GetPropertyAsPersistableObject("SlotInstanceData");
            }
            if (content.HasProperty("DynamicSlots"))
            {
                DynamicSlots = content.GetPropertyAsBoolean("DynamicSlots");
            }
            if (content.HasProperty("DestinationSets"))
            {
                // Sets are read into the existing collection rather than replacing the property,
                // so the collection keeps this rule as its parent.
                content.GetListProperty("DestinationSets", DestinationSets);
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Only true flags, non-empty slot fields and a non-empty set list are written;
            // anything left out is restored by OnLoad as its current value.
            if (ResolveQueuesToUsers)
            {
                content.SetProperty("ResolveQueuesToUsers", ResolveQueuesToUsers);
            }
            if (DynamicQueues)
            {
                content.SetProperty("DynamicQueues", DynamicQueues);
            }
            if (!K2Field.IsNullOrEmpty(Slots))
            {
                content.SetProperty("Slots", Slots);
            }
            if (!K2Field.IsNullOrEmpty(SlotInstanceData))
            {
                content.SetProperty("SlotInstanceData", SlotInstanceData);
            }
            if (DynamicSlots)
            {
                content.SetProperty("DynamicSlots", DynamicSlots);
            }
            if (this.DestinationSets?.Count > 0)
            {
                content.SetListProperty("DestinationSets", this.DestinationSets);
            }
        }

        /// <summary>
        /// Every key is written on each build. Booleans become the lower-case text "true" or
        /// "false" in a bool-typed field, and a null or empty Slots becomes an int field holding 0.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            Extender.Configuration["ResolveQueuesToUsers"] = new K2Field(new ValueTypePart(this.ResolveQueuesToUsers.ToString().ToLower()) { ValueType = typeof(bool) }) { ValueType = typeof(bool) };
            Extender.Configuration["DynamicQueues"] = new K2Field(new ValueTypePart(this.DynamicQueues.ToString().ToLower()) { ValueType = typeof(bool) }) { ValueType = typeof(bool) };
            Extender.Configuration["Slots"] = (this.Slots == null || K2Field.IsNullOrEmpty(this.Slots)) ? new K2Field(new ValueTypePart(0) { ValueType = typeof(int) }) { ValueType = typeof(int) } : this.Slots;
            // A null or empty SlotInstanceData becomes an empty string-list field; otherwise the
            // rule's own field is passed on.
            Extender.Configuration["SlotInstanceData"] = (this.SlotInstanceData == null || K2Field.IsNullOrEmpty(this.SlotInstanceData)) ? new K2Field() { ValueType = typeof(string), IsList = true } : this.SlotInstanceData;
            Extender.Configuration["DynamicSlots"] = new K2Field(new ValueTypePart(this.DynamicSlots.ToString().ToLower()) { ValueType = typeof(bool) }) { ValueType = typeof(bool) };
            // The destination sets are flattened by AsK2Field into a single string field of XML,
            // and a null collection gives an empty K2Field.
            Extender.Configuration["DestinationSets"] = this.DestinationSets == null ? new K2Field() : this.DestinationSets.AsK2Field();
        }

        #endregion
        /// <summary>
        /// Collects, as dictionary keys with empty values, the text of each Role destination whose
        /// value contains a part whose runtime type name is
        /// SourceCode.Workflow.Design.UserFieldPart. The key is the whole value's text, not the
        /// part's text. ContainsKey keeps each text once, even when several parts or destinations
        /// match.
        /// </summary>
        protected override Dictionary<string, string> GetRoles()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            if (this._destinationSets != null)
            {
                foreach (UserTaskDestinationSet destinationSet in this._destinationSets)
                {
                    foreach (UserTaskDestination destination in destinationSet.Destinations)
                    {
                        if (destination.Type == DestinationTypes.Role)
                        {
                            foreach (K2FieldPart part in destination.Value.Parts)
                            {
                                if (part.GetType().FullName == "SourceCode.Workflow.Design.UserFieldPart")
                                {
                                    string str = destination.Value.Text.ToString();
                                    if (!dictionary.ContainsKey(str))
                                    {
                                        dictionary.Add(str, String.Empty);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return dictionary;
        }

    }
}
