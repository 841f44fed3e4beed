/*
 * Models a user task event at design time. It holds instruction and task URL fields, a smartform
 * flag, a keyed parameter list and the due date settings, and writes them into the extender's
 * build configuration. OnSave writes each setting under its property name only when it is set.
 * OnLoad reads a setting only when its key is present, so omitted settings keep their defaults of
 * false or null. Clone deep-copies the fields and gives the copied parameter list the clone as its
 * parent. Dispose releases every owned field and each parameter mapping.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Shapes.Execution.Core;
using System;

namespace SourceCode.Workflow.Design.Shapes
{
    public class UserTaskEventItem : EventItem
    {
        private K2Field _instructionField;
        private K2Field _taskUrlBase;
        private bool _isSmartform;
        private UserTaskEventParameterCollection _parameters;
        /// <summary>
        /// Chooses whether a due date is produced at build time: when false, only this flag is
        /// written to the configuration.
        /// </summary>
        private bool _dueDateSpecified;
        /// <summary>
        /// Consulted only when _dueDateSpecified is true: true means the absolute _dueDate is used,
        /// false means the four offset fields (days, hours, minutes, seconds) are used.
        /// </summary>
        private bool _dueDateDateSpecified;
        private K2Field _dueDate;
        private K2Field _dueDateDays;
        private K2Field _dueDateHours;
        private K2Field _dueDateMinutes;
        private K2Field _dueDateSeconds;

        public UserTaskEventItem()
        {
            // The extender points at the runtime UserTaskEventItem type;
            // PrepareConfigurationForBuild fills its Configuration dictionary.
            Extender = new AssemblyExtender(typeof(global::SourceCode.Workflow.Shapes.Execution.Core.UserTaskEventItem));
            // The collection is created with this item as its parent, so each mapping's
            // ContainedList can reach it through Parameters.
            Parameters = new UserTaskEventParameterCollection(this);
            // Clears the modified state, so a newly constructed item starts out unmodified.
            SetModified(false);
        }

        public K2Field InstructionField
        {
            get => _instructionField;
            set => OnNotifyPropertyChanged(nameof(InstructionField), ref _instructionField, value);
        }



        public bool DueDateSpecified
        {
            get => _dueDateSpecified;
            set => OnNotifyPropertyChanged(nameof(DueDateSpecified), ref _dueDateSpecified, value);
        }

        public bool DueDateDateSpecified
        {
            get => _dueDateDateSpecified;
            set => OnNotifyPropertyChanged(nameof(DueDateDateSpecified), ref _dueDateDateSpecified, value);
        }

        public K2Field DueDate
        {
            get => _dueDate;
            set => OnNotifyPropertyChanged(nameof(DueDate), ref _dueDate, value);
        }

        public K2Field DueDateDays
        {
            get => _dueDateDays;
            set => OnNotifyPropertyChanged(nameof(DueDateDays), ref _dueDateDays, value);
        }

        public K2Field DueDateHours
        {
            get => _dueDateHours;
            set => OnNotifyPropertyChanged(nameof(DueDateHours), ref _dueDateHours, value);
        }

        public K2Field DueDateMinutes
        {
            get => _dueDateMinutes;
            set => OnNotifyPropertyChanged(nameof(DueDateMinutes), ref _dueDateMinutes, value);
        }

        public K2Field DueDateSeconds
        {
            get => _dueDateSeconds;
            set => OnNotifyPropertyChanged(nameof(DueDateSeconds), ref _dueDateSeconds, value);
        }

        public K2Field TaskUrlBase
        {
            get => _taskUrlBase;
            set => OnNotifyPropertyChanged(nameof(TaskUrlBase), ref _taskUrlBase, value);
        }

        public bool IsSmartform
        {
            get => _isSmartform;
            set => OnNotifyPropertyChanged(nameof(IsSmartform), ref _isSmartform, value);
        }

        public UserTaskEventParameterCollection Parameters
        {
            get => _parameters;
            // The setter is private; only the constructor and Clone, which sets it on the copy,
            // assign a new collection.
            private set => OnNotifyPropertyChanged(nameof(Parameters), ref _parameters, value);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // Recreates the extender after base loading, so a loaded item again targets the
            // runtime UserTaskEventItem type whatever base.OnLoad left in place.
            Extender = new AssemblyExtender(typeof(global::SourceCode.Workflow.Shapes.Execution.Core.UserTaskEventItem));
            if (content.HasProperty(nameof(InstructionField)))
            {
                InstructionField = (K2Field)content.GetPropertyAsPersistableObject(nameof(InstructionField));
            }
            if (content.HasProperty(nameof(TaskUrlBase)))
            {
                TaskUrlBase = (K2Field)content.GetPropertyAsPersistableObject(nameof(TaskUrlBase));
            }
            if (content.HasProperty(nameof(IsSmartform)))
            {
                IsSmartform = content.GetPropertyAsBoolean(nameof(IsSmartform));
            }
            if (content.HasProperty(nameof(Parameters)))
            {
                // Reads the saved list into the collection the constructor created, so the
                // mappings keep this item as their parent.
                content.GetListProperty(nameof(Parameters), Parameters);
            }
            if (content.HasProperty(nameof(DueDateSpecified)))
            {
                DueDateSpecified = content.GetPropertyAsBoolean(nameof(DueDateSpecified));
            }
            if (content.HasProperty(nameof(DueDateDateSpecified)))
            {
                DueDateDateSpecified = content.GetPropertyAsBoolean(nameof(DueDateDateSpecified));
            }
            if (content.HasProperty(nameof(DueDate)))
            {
                DueDate = (K2Field)content.GetPropertyAsPersistableObject(nameof(DueDate));
            }
            if (content.HasProperty(nameof(DueDateDays)))
            {
                DueDateDays = (K2Field)content.GetPropertyAsPersistableObject(nameof(DueDateDays));
            }
            if (content.HasProperty(nameof(DueDateHours)))
            {
                DueDateHours = (K2Field)content.GetPropertyAsPersistableObject(nameof(DueDateHours));
            }
            if (content.HasProperty(nameof(DueDateMinutes)))
            {
                DueDateMinutes = (K2Field)content.GetPropertyAsPersistableObject(nameof(DueDateMinutes));
            }
            if (content.HasProperty(nameof(DueDateSeconds)))
            {
                DueDateSeconds = (K2Field)content.GetPropertyAsPersistableObject(nameof(DueDateSeconds));
            }
        }

        /// <summary>
        /// Booleans are written only when true and K2Fields only when not null or empty. Omitted
        /// keys fail the HasProperty checks in OnLoad, and those settings keep their defaults.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (!K2Field.IsNullOrEmpty(_instructionField))
            {
                content.SetProperty(nameof(InstructionField), _instructionField);
            }
            if (!K2Field.IsNullOrEmpty(_taskUrlBase))
            {
                content.SetProperty(nameof(TaskUrlBase), _taskUrlBase);
            }
            if (_isSmartform)
            {
                content.SetProperty(nameof(IsSmartform), _isSmartform);
            }
            if (_parameters != null)
            {
                content.SetListProperty(nameof(Parameters), _parameters);
            }
            if (_dueDateSpecified)
            {
                content.SetProperty(nameof(DueDateSpecified), _dueDateSpecified);
            }
            if (_dueDateDateSpecified)
            {
                content.SetProperty(nameof(DueDateDateSpecified), _dueDateDateSpecified);
            }
            if (!K2Field.IsNullOrEmpty(_dueDate))
            {
                content.SetProperty(nameof(DueDate), _dueDate);
            }
            if (!K2Field.IsNullOrEmpty(_dueDateDays))
            {
                content.SetProperty(nameof(DueDateDays), _dueDateDays);
            }
            if (!K2Field.IsNullOrEmpty(_dueDateHours))
            {
                content.SetProperty(nameof(DueDateHours), _dueDateHours);
            }
            if (!K2Field.IsNullOrEmpty(_dueDateMinutes))
            {
                content.SetProperty(nameof(DueDateMinutes), _dueDateMinutes);
            }
            if (!K2Field.IsNullOrEmpty(_dueDateSeconds))
            {
                content.SetProperty(nameof(DueDateSeconds), _dueDateSeconds);
            }
        }

        public override T Clone<T>()
        {
            // The base clone is requested as UserTaskEventItem so the typed setters below can be
            // used; the result is cast to T on return.
            var result = base.Clone<UserTaskEventItem>();
            if (!K2Field.IsNullOrEmpty(_instructionField))
            {
                // Each non-empty K2Field is deep-copied with Clone<K2Field>, so later edits on the
                // original do not reach the copy; null or empty fields are not copied.
                result.InstructionField = _instructionField.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_taskUrlBase))
            {
                result.TaskUrlBase = _taskUrlBase.Clone<K2Field>();
            }
            // The booleans are copied unconditionally, false included.
            result.IsSmartform = _isSmartform;
            if (_parameters != null)
            {
                // The mappings are cloned into a new collection whose parent is the copy, not this
                // item.
                result.Parameters = _parameters.Clone(result);
            }
            result.DueDateSpecified = _dueDateSpecified;
            result.DueDateDateSpecified = _dueDateDateSpecified;
            if (!K2Field.IsNullOrEmpty(_dueDate))
            {
                result.DueDate = _dueDate.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_dueDateDays))
            {
                result.DueDateDays = _dueDateDays.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_dueDateHours))
            {
                result.DueDateHours = _dueDateHours.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_dueDateMinutes))
            {
                result.DueDateMinutes = _dueDateMinutes.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_dueDateSeconds))
            {
                result.DueDateSeconds = _dueDateSeconds.Clone<K2Field>();
            }
            return result as T;
        }

        /// <summary>
        /// Writes the values into the extender configuration under their property names. For
        /// example, with DueDateSpecified true, DueDateDateSpecified false, two days and four
        /// hours, the keys written are DueDateSpecified, DueDateDateSpecified and the four int
        /// offsets, and no DueDate key. With DueDateSpecified false, only DueDateSpecified is
        /// written.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            if (Extender != null)
            {
                // A null or empty instruction or URL is replaced by a new empty K2Field, so these
                // keys are always present in the configuration.
                Extender.Configuration[nameof(InstructionField)] = !K2Field.IsNullOrEmpty(_instructionField) ? _instructionField : new K2Field();
                Extender.Configuration[nameof(TaskUrlBase)] = !K2Field.IsNullOrEmpty(_taskUrlBase) ? _taskUrlBase : new K2Field();
                // The flag is stored as lower-case text: true.ToString() gives "True", which
                // becomes "true". It is not a typed bool field like the due date flags.
                Extender.Configuration[nameof(IsSmartform)] = new K2Field(new ValueTypePart(_isSmartform.ToString().ToLower()));
                // AsK2Field throws ArgumentNullException when any mapping has an empty key or
                // value, so preparing the build fails on an incomplete mapping.
                Extender.Configuration[nameof(Parameters)] = Parameters.AsK2Field();
                Extender.Configuration[nameof(DueDateSpecified)] = K2FieldCreator.CreateField<bool>(new K2Field(new ValueTypePart(_dueDateSpecified)));
                if (_dueDateSpecified)
                {
                    Extender.Configuration[nameof(DueDateDateSpecified)] = K2FieldCreator.CreateField<bool>(new K2Field(new ValueTypePart(_dueDateDateSpecified)));
                    // Only one due date form reaches the configuration: the absolute DateTime or
                    // the four int offsets.
                    if (_dueDateDateSpecified)
                    {
                        Extender.Configuration[nameof(DueDate)] = K2FieldCreator.CreateField<DateTime>(_dueDate);
                    }
                    else
                    {
                        Extender.Configuration[nameof(DueDateDays)] = K2FieldCreator.CreateField<int>(_dueDateDays);
                        Extender.Configuration[nameof(DueDateHours)] = K2FieldCreator.CreateField<int>(_dueDateHours);
                        Extender.Configuration[nameof(DueDateMinutes)] = K2FieldCreator.CreateField<int>(_dueDateMinutes);
                        Extender.Configuration[nameof(DueDateSeconds)] = K2FieldCreator.CreateField<int>(_dueDateSeconds);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Managed members are released only on an explicit dispose; base.Dispose runs in both
            // cases.
            if (disposing)
            {
                _instructionField?.Dispose();
                _taskUrlBase?.Dispose();
                if (_parameters != null)
                {
                    // Each mapping is disposed before the collection is cleared; clearing first
                    // would leave nothing to enumerate.
                    foreach (UserTaskEventParameterMapping item in _parameters)
                    {
                        item.Dispose();
                    }
                    _parameters.Clear();
                    _parameters.Dispose();
                }
                _dueDate?.Dispose();
                _dueDateDays?.Dispose();
                _dueDateHours?.Dispose();
                _dueDateMinutes?.Dispose();
                _dueDateSeconds?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
