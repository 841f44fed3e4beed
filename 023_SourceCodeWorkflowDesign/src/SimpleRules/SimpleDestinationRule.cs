/*
 * Defines a destination rule that holds an ordered collection of destination sets plus queue, slot
 * and instance options. It saves and loads those options, checks that the destinations are
 * configured, deep-copies them and lists the role names used in them. At build time it turns each
 * set into configuration entries on a WindowsWorkflowExtender, numbered from 1 per set. Each set
 * contributes four entries: its rule as a field, a table of typed destinations, a list of user or
 * group destinations and a list of queue destinations. It also loads the runtime code files from
 * disk once the extender belongs to a process. The sets are created lazily, so code that only
 * reads them checks the field for null instead of using the property.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.ComponentModel;
using SourceCode.Configuration;
using SourceCode.Framework.Design;
using SourceCode.Framework.Collections;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SimpleRules
{
    /// <summary>
    /// Destination rule whose sets are built at design time and turned into numbered extender
    /// configuration entries when the process is built.
    /// </summary>
    public class SimpleDestinationRule : DestinationRule
    {
        #region Fields
        /// <summary>
        /// Stays null until the DestinationSets getter first runs. OnSave, Validate, GetRoles and
        /// Dispose read the field directly so that they do not create an empty collection as a side
        /// effect.
        /// </summary>
        private DestinationSetCollection _destinationSets;
        /// <summary>
        /// These flags default to false and the slot fields to null; OnSave writes them only when
        /// they differ from those defaults.
        /// </summary>
        private bool _resolveQueuesToUsers = false;
        private bool _dynamicQueues = false;
        private bool _singleInstance = false;
        /// <summary>
        /// Holds either a fixed number wrapped in a ValueTypePart or another field; OnLoad accepts
        /// both stored forms.
        /// </summary>
        private K2Field _slots = null;
        private K2Field _slotInstanceData = null;
        private bool _dynamicSlots = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Swaps in a WindowsWorkflowExtender so the build step writes its configuration and code
        /// files to that extender.
        /// </summary>
        public SimpleDestinationRule()
            : base()
        {
            //Change the Extender to a WindowsWorkflowExtender
            Extender = new WindowsWorkflowExtender();

            // Clears the modified state after the extender assignment, so a newly constructed rule
            // does not start out flagged as changed.
            SetModified(false);
        }
        #endregion // Constructors;

        #region PersistableObject Method Overrides (Protected)
        /// <summary>
        /// Only non-default values are written; OnLoad skips absent properties, so an unsaved flag
        /// such as DynamicQueues=false comes back as its default false.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (_destinationSets != null && _destinationSets.Count > 0)
                content.SetListProperty("DestinationSets", _destinationSets);

            if (_resolveQueuesToUsers)
                content.SetProperty("ResolveQueuesToUsers", _resolveQueuesToUsers);

            if (_dynamicQueues)
                content.SetProperty("DynamicQueues", _dynamicQueues);

            if (_singleInstance)
                content.SetProperty("SingleInstance", _singleInstance);

            if (!K2Field.IsNullOrEmpty(_slots))
                content.SetProperty("Slots", _slots);

            if (_dynamicSlots)
                content.SetProperty("DynamicSlots", _dynamicSlots);

            if (!K2Field.IsNullOrEmpty(_slotInstanceData))
                content.SetProperty("SlotInstanceData", _slotInstanceData);
        }
        /// <summary>
        /// Values are assigned through the public setters, so each one raises a property-changed
        /// notification as it is read.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Going through the DestinationSets getter creates the collection before
            // GetListProperty fills it.
            if (content.HasProperty("DestinationSets"))
                content.GetListProperty("DestinationSets", DestinationSets);

            if (content.HasProperty("ResolveQueuesToUsers"))
                ResolveQueuesToUsers = content.GetPropertyAsBoolean("ResolveQueuesToUsers");

            if (content.HasProperty("DynamicQueues"))
                DynamicQueues = content.GetPropertyAsBoolean("DynamicQueues");

            if (content.HasProperty("SingleInstance"))
                SingleInstance = content.GetPropertyAsBoolean("SingleInstance");

            if (content.HasProperty("Slots"))
            {
                int result;
                // Slots may be stored as a plain integer string. For example, "3" becomes a field
                // with a single ValueTypePart(3), and anything that does not parse is read as a
                // persisted field object.
                if (int.TryParse(content.GetPropertyAsString("Slots"), out result))
                    Slots = new K2Field(new ValueTypePart(result));
                else
                    Slots = (K2Field)content.GetPropertyAsPersistableObject("Slots");
            }

            if (content.HasProperty("DynamicSlots"))
                DynamicSlots = content.GetPropertyAsBoolean("DynamicSlots");

            if (content.HasProperty("SlotInstanceData"))
                SlotInstanceData = (K2Field)content.GetPropertyAsPersistableObject("SlotInstanceData");

            //Check for OldVersion
            //when loading the dragged in fields when upgrading from a prior version
            //we want to do a little clean up.  We want to make sure that a any field that
            //came in from the responsible user field is set to multi-valued list if it is only a User field part
            //this may occur for a Group field as the Smart object group is implemented as a SmartObject not a 
            //List of strings
            if (content.Version < 1)
            {
                // Runs after DestinationSets has been filled above, so it walks the loaded sets;
                // destinations with zero or several parts are left untouched.
                foreach (DestinationSet destinationSet in DestinationSets)
                {
                    foreach (Destination destination in destinationSet.Destinations)
                    {
                        if (destination.Value.Parts.Count == 1 && destination.Value.Parts[0] is UserFieldPart)
                        {
                            UserFieldPart userFieldPart = destination.Value.Parts[0] as UserFieldPart;
                            if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group && !userFieldPart.IsValueType && userFieldPart.SmartObjectFieldPart != null)
                                userFieldPart.IsValueType = true;
                        }
                    }
                }
            }
            
        }
        /// <summary>
        /// Adds up to three destination errors to the base errors, and only when the parent
        /// activity has a client event. The set scan stops at the first set with no destinations or
        /// the first destination with an empty value. For example, with a client event and sets [{}
        /// , {A}] the scan breaks on the first set while atLeastOneDestinationSet is still false,
        /// so both the empty-set error and the not-configured error are added.
        /// </summary>
        protected override ValidationErrorCollection Validate()
        {
            ValidationErrorCollection baseErrors = base.Validate();

            bool raiseErrorHit = false;
            bool atLeastOneDestinationSet = false;
            bool destinationEmptyHit = false;
            bool destinationSetEmptyHit = false;

            //First see if there is an event that raises the error flag hit
            foreach (Event evt in ((Activity)this.Parent).Events)
            {
                // One client event is enough; the remaining events are not examined.
                if (evt.Type == EventTypes.Client)
                {
                    raiseErrorHit = true;
                    break;
                }
            }

            // Destinations are only checked when the activity has a client event; without one no
            // destination errors are reported.
            if (raiseErrorHit && _destinationSets != null)
            {
                //Run through the destination sets
                foreach (DestinationSet destinationSet in _destinationSets)
                {
                    if (destinationSet.Destinations.Count > 0)
                    {
                        atLeastOneDestinationSet = true;
                        foreach (Destination destination in destinationSet.Destinations)
                        {
                            if (destination.Value.Parts.Count == 0)
                            {
                                destinationEmptyHit = true;
                                break;
                            }
                        }
                        if (destinationEmptyHit)
                            break;
                    }
                    else
                    {
                        destinationSetEmptyHit = true;
                        break;
                    }
                }
            }

            // Each message names the parent, or Resources.UnknownParent when there is no parent.
            if (destinationSetEmptyHit)
                baseErrors.Add(new ValidationError(string.Format(Resources.ValidationErrorDestinationSetWithNoDestination, Parent != null ? Parent.Name : Resources.UnknownParent), this));

            if (destinationEmptyHit)
                baseErrors.Add(new ValidationError(string.Format(Resources.ValidationErrorDestinationIsEmpty, Parent != null ? Parent.Name : Resources.UnknownParent), this));

            if (raiseErrorHit && !atLeastOneDestinationSet)
                baseErrors.Add(new ValidationError(string.Format(Resources.ValidationErrorDestinationRuleNotConfigured, Parent != null ? Parent.Name : Resources.UnknownParent), this));

            return baseErrors;
        }

        /// <summary>
        /// The base clone is filled with a deep copy of every destination set. A null or empty slot
        /// field becomes null in the clone instead of being copied. Reading DestinationSets here
        /// creates an empty collection on the source if it had none.
        /// </summary>
        public override T Clone<T>()
        {
            SimpleDestinationRule clone = base.Clone<T>() as SimpleDestinationRule;

            // Each set is cloned individually, so the copy does not share DestinationSet instances
            // with the source.
            foreach (DestinationSet set in DestinationSets)
                clone.DestinationSets.Add(set.Clone<DestinationSet>());

            clone.DynamicQueues = _dynamicQueues;
            clone.DynamicSlots = _dynamicSlots;
            clone.ResolveQueuesToUsers = _resolveQueuesToUsers;
            clone.SingleInstance = _singleInstance;
            clone.SlotInstanceData = K2Field.IsNullOrEmpty(_slotInstanceData) ? null : _slotInstanceData.Clone<K2Field>();
            clone.Slots = K2Field.IsNullOrEmpty(_slots) ? null : _slots.Clone<K2Field>();

            return clone as T;
        }
        /// <summary>
        /// The IsDisposed guard makes repeated calls a no-op. Child objects are disposed only when
        /// disposing is true, but the references are cleared on both paths before the base cleanup
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
   		        return;

            if (disposing)
            {
                //Cleanup Managed Resources
                if (_destinationSets != null && _destinationSets.Count > 0)
                {
                    _destinationSets.Dispose();
                    _destinationSets = null;
                }
                if (_slotInstanceData != null)
                    _slotInstanceData.Dispose();
                if (_slots != null)
                    _slots.Dispose();
            }
            _destinationSets = null;
            _slotInstanceData = null;
            _slots = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Collects the distinct names of Role user parts found anywhere in any destination value.
        /// Every value is an empty string, and ContainsKey skips a name that has already been seen.
        /// If there are no sets, an empty dictionary is returned.
        /// </summary>
        protected override Dictionary<string, string> GetRoles()
        {
            Dictionary<string, string> roles = new Dictionary<string, string>();
            //Run through the config export and search for all roles as user parts
            //and add them to the role list
            if (_destinationSets != null)
            {
                foreach(DestinationSet destinationSet in _destinationSets)
                {
                    foreach (Destination destination in destinationSet.Destinations)
                    {
                        foreach (K2FieldPart fieldPart in destination.Value.Parts)
                        {
                            if (fieldPart is UserFieldPart)
                            {
                                UserFieldPart userFieldPart = fieldPart as UserFieldPart;
                                if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Role)
                                {
                                    if (!roles.ContainsKey(userFieldPart.UserName))
                                        roles.Add(userFieldPart.UserName, string.Empty);
                                }
                            }
                        }
                    }
                }
            }
            return roles;
        }

        /// <summary>
        /// Writes the option flags, the slot fields and SetCount, then four entries per set. For
        /// example, two sets produce SetCount=2 and keys DestinationSetRuleResult1 through
        /// DestinationSetDestinationQueues2. Reading DestinationSets here creates the collection if
        /// needed, so SetCount is 0 when nothing was configured.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            Extender.Configuration["SingleInstance"] = ConfigSettingFactory.CreateField<bool>(_singleInstance);
            Extender.Configuration["DynamicSlots"] = ConfigSettingFactory.CreateField<bool>(_dynamicSlots);
            Extender.Configuration["DynamicQueues"] = ConfigSettingFactory.CreateField<bool>(_dynamicQueues);
            Extender.Configuration["ResolveQueuesToUsers"] = ConfigSettingFactory.CreateField<bool>(_resolveQueuesToUsers);
            Extender.Configuration["Slots"] = ConfigSettingFactory.CreateField<int>(_slots);
            Extender.Configuration["SlotInstanceData"] = ConfigSettingFactory.CreateField<string>(_slotInstanceData, true);
            Extender.Configuration["SetCount"] = ConfigSettingFactory.CreateField<int>(DestinationSets.Count);

            //pump in the destination sets rules
            int setCount = 0;
            foreach (DestinationSet set in this.DestinationSets)
            {
                // Incrementing before use makes the key suffixes run from 1 to SetCount, matching
                // the count written above.
                setCount++;
                // SimpleRuleFactory converts the set's rule into a field that the runtime
                // evaluates to decide whether this set applies.
                K2Field setRule = SimpleRuleFactory.CreateSimpleRuleField(set.Rule);
                Extender.Configuration[string.Format("DestinationSetRuleResult{0}", setCount)] = setRule;
                //pump in a unique destination table per set
                Extender.Configuration[string.Format("DestinationSetDestinationTable{0}", setCount)] = GetDestinationTable(set);
                //pump in a unique destination "destinations field" per set
                Extender.Configuration[string.Format("DestinationSetDestinations{0}", setCount)] = GetDestinationSetDestinationsField(set);
                //pump in a unique destination "queues field" per set
                Extender.Configuration[string.Format("DestinationSetDestinationQueues{0}", setCount)] = GetDestinationSetDestinationQueuesField(set);
            }
        }

        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            #region SimpleRule Extender Code Files
            // Code files are loaded only once the extender belongs to a process and still has
            // none, so repeated build preparation does not add duplicates.
            if (Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                CodeFileResolver _codeFileResolver = new CodeFileResolver(
                    Extender,
                    "SimpleRules.SimpleDestinationRule\\DestinationRule");
                foreach (CodeFile codeFile in _codeFileResolver.GetCodeFilesFromDisk())
                    Extender.CodeFiles.Add(codeFile);
            }
            #endregion
        }

        #endregion

        #region Properties
        /// <summary>
        /// This allows multiple destination sets to be configured.  Each destination set
        /// has rules that will let it be evaluated when the rule is actually activated.
        /// 
        /// This evaulation happens at runtime
        /// </summary>
        public DestinationSetCollection DestinationSets
        {
            // Creates the collection on first access with this rule as its owner, which lets
            // callers add sets without a null check.
            get
            {
                if (_destinationSets == null)
                    _destinationSets = new DestinationSetCollection(this);
                
                return _destinationSets;
            }
        }

        /// <summary>
        /// These setters go through OnNotifyPropertyChanged so that listeners are told about
        /// changes; OnLoad and Clone use them as well.
        /// </summary>
        public bool ResolveQueuesToUsers
        {
            get { return _resolveQueuesToUsers; }
            set { OnNotifyPropertyChanged<bool>("ResolveQueuesToUsers", ref _resolveQueuesToUsers, value); }
        }

        public bool DynamicQueues
        {
            get { return _dynamicQueues; }
            set { OnNotifyPropertyChanged<bool>("DynamicQueues", ref _dynamicQueues, value); }
        }

        public bool SingleInstance
        {
            get { return _singleInstance; }
            set { OnNotifyPropertyChanged<bool>("SingleInstance", ref _singleInstance, value); }
        }

        /// <summary>
        /// Setting null or an empty field clears the slot value: OnSave then omits it and Clone
        /// copies it as null.
        /// </summary>
        public K2Field Slots
        {
            get { return _slots; }
            set { OnNotifyPropertyChanged<K2Field>("Slots", ref _slots, value); }
        }

        public K2Field SlotInstanceData
        {
            get { return _slotInstanceData; }
            set { OnNotifyPropertyChanged<K2Field>("SlotInstanceData", ref _slotInstanceData, value); }
        }

        public bool DynamicSlots
        {
            get { return _dynamicSlots; }
            set { OnNotifyPropertyChanged<bool>("DynamicSlots", ref _dynamicSlots, value); }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// This routine creates a string destination table for a users to collect the result of running the 
        /// rule
        /// 
        /// For example:
        /// 
        /// Insert Each Destination's configuration type
        /// followed by the actual destinations
        /// </summary>
        /// <returns></returns>
        private K2Field GetDestinationTable(DestinationSet destinationSet)
        {
            // Builds a multi-value string list with one record per destination. Each record is a
            // simple list holding a type label and then a copy of the destination value. For
            // example, a destination whose value is a single Role user part becomes ["Queue",
            // copy]. A destination whose value is a single UserFieldPart is labelled by that
            // part's UserPartType; any other destination is labelled by destination.Type.
            K2Field destinationTable = new K2Field();
            destinationTable.ValueType = typeof(string);
            destinationTable.IsList = true;
            destinationTable.ListType = Framework.Data.ListType.MultiValue;

            //run through the destinations
            if (destinationSet != null)
            {
                foreach (Destination destination in destinationSet.Destinations)
                {
                    bool multiPartDestination = false;
                    K2Field destinationRecord = new K2Field();
                    destinationRecord.IsList = true;
                    destinationRecord.ListType = Framework.Data.ListType.Simple;
                    destinationRecord.ValueType = typeof(string);

                    K2Field destinationRow = null;
                    ValueTypePart destinationTypePart = null;
                    //Run through the destination
                    if (destination.Value.Parts.Count == 1 && destination.Value.Parts[0] is UserFieldPart)
                    {
                        multiPartDestination = true;
                        UserFieldPart userFieldPart = destination.Value.Parts[0] as UserFieldPart;
                        switch (userFieldPart.UserPartType)
                        {
                            case UserFieldPart.UserPartTypes.User:
                                destinationTypePart = new ValueTypePart("User");
                                break;
                            case UserFieldPart.UserPartTypes.Role:
                                // A role user part is labelled "Queue", the same label that the
                                // DestinationTypes.Queue case uses below.
                                destinationTypePart = new ValueTypePart("Queue");
                                break;
                            case UserFieldPart.UserPartTypes.Group:
                                destinationTypePart = new ValueTypePart("Group");
                                break;
                        }
                        destinationRow = destination.Value.Clone<K2Field>();
                    }
                    //If it is a single part destination then use the destination type to 
                    //create the destination part
                    if (!multiPartDestination)
                    {
                        switch (destination.Type)
                        {
                            case DestinationTypes.User:
                                destinationTypePart = new ValueTypePart("User");
                                break;
                            case DestinationTypes.Queue:
                                destinationTypePart = new ValueTypePart("Queue");
                                break;
                            case DestinationTypes.Group:
                                destinationTypePart = new ValueTypePart("Group");
                                break;
                        }
                        // Reached only when the value is not a single UserFieldPart, so
                        // destinationRow is always assigned exactly once.
                        destinationRow = destination.Value.Clone<K2Field>();
                    }

                    // The copied value is typed as string so the record matches the string type of
                    // the table it is added to.
                    destinationRow.ValueType = typeof(string);

                    //Add the destination and type to the row
                    destinationRecord.Parts.Add(destinationTypePart);
                    destinationRecord.Parts.Add(destinationRow);
                    //add the row to the K2Field
                    destinationTable.Parts.Add(destinationRecord);
                }
            }
            return destinationTable;
        }

        /// <summary>
        /// Creates a K2Field that contain simple a list of users that were selected in this destination.
        /// 
        /// Selected users or groups are included.  Any strictly role type destinations are not included
        /// </summary>
        /// <param name="destinationSet"></param>
        /// <returns></returns>
        private K2Field GetDestinationSetDestinationsField(DestinationSet destinationSet)
        {
            // Returns a flat list of copies of the user and group destination values; roles and
            // queues are left out. A value that is a single UserFieldPart is judged by its
            // UserPartType, and any other value by destination.Type. For example, a single User
            // part is included even if destination.Type is Queue.
            K2Field destinationSetDestinationsField = new K2Field();
            destinationSetDestinationsField.ValueType = typeof(string);
            destinationSetDestinationsField.IsList = true;
            destinationSetDestinationsField.ListType = Framework.Data.ListType.Simple;

            //run through the destinations
            if (destinationSet != null)
            {
                foreach (Destination destination in destinationSet.Destinations)
                {
                    if (destination.Value.Parts.Count == 1)
                    {

                        if (destination.Value.Parts[0] is UserFieldPart)
                        {
                            UserFieldPart userFieldPart = destination.Value.Parts[0] as UserFieldPart;
                            if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.User ||
                                userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group)
                            {
                                destinationSetDestinationsField.Parts.Add(destination.Value.Clone<K2Field>());
                            }
                            
                        }
                        else
                        {
                            if (destination.Type == DestinationTypes.User || destination.Type == DestinationTypes.Group)
                                destinationSetDestinationsField.Parts.Add(destination.Value.Clone<K2Field>());
                        }
                    }
                    else
                    {
                        if (destination.Type == DestinationTypes.User || destination.Type == DestinationTypes.Group)
                            destinationSetDestinationsField.Parts.Add(destination.Value.Clone<K2Field>());
                    }
                }
            }
            return destinationSetDestinationsField;
        }

        /// <summary>
        /// Creates a K2Field that contain simple a list of queues that were selected in this destination.
        /// 
        /// Only queues are include
        /// </summary>
        /// <param name="destinationSet"></param>
        /// <returns></returns>
        private K2Field GetDestinationSetDestinationQueuesField(DestinationSet destinationSet)
        {
            // Returns copies of the queue destination values. Only destinations with exactly one
            // value part are considered: a single Role UserFieldPart is included, and any other
            // single part is included only when destination.Type is Queue. Destinations with zero
            // or several parts never appear here.
            K2Field destinationSetDestinationQueuesField = new K2Field();
            destinationSetDestinationQueuesField.ValueType = typeof(string);
            destinationSetDestinationQueuesField.IsList = true;
            destinationSetDestinationQueuesField.ListType = Framework.Data.ListType.Simple;

            //run through the destinations
            if (destinationSet != null)
            {
                foreach (Destination destination in destinationSet.Destinations)
                {
                    if (destination.Value.Parts.Count == 1)
                    {

                        if (destination.Value.Parts[0] is UserFieldPart)
                        {
                            UserFieldPart userFieldPart = destination.Value.Parts[0] as UserFieldPart;
                            if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Role)
                            {
                                destinationSetDestinationQueuesField.Parts.Add(destination.Value.Clone<K2Field>());
                            }
                        }
                        else
                        {
                            if (destination.Type == DestinationTypes.Queue)
                                destinationSetDestinationQueuesField.Parts.Add(destination.Value.Clone<K2Field>());
                        }
                    }
                }
            }
            return destinationSetDestinationQueuesField;
        }
        #endregion
    }
}
