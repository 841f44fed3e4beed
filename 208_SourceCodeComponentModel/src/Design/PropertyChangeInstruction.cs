/*
 * Records one property edit on a named model item as a PropertyInfo plus old and new values.
 * Applying and reverting look the item up by id and read the property's current value through
 * reflection. They return None when that value already equals the one to set, and otherwise assign
 * it, passing RefBase values through CreateClone first. Property, old value and new value are
 * persisted after the base fields, both as ISerializable entries and through Save/Load.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using SourceCode.ComponentModel;
using SourceCode.Collections.Generic;
using SourceCode.IO;

namespace SourceCode.ComponentModel.Design
{
    [Serializable]
    public class PropertyChangeInstruction : ModelChange
    {
        object _oldValue;
        object _newValue;
        PropertyInfo _property;
        // Constructor for serialization
        internal PropertyChangeInstruction()
        { }

        /// <summary>
        /// Sets only the two values; the target id stays 0, the unique name null and the property
        /// null.
        /// </summary>
        internal PropertyChangeInstruction(object oldValue, object newValue)
        {
            _oldValue = oldValue;
            _newValue = newValue;
        }

        /// <summary>
        /// Takes the target id and unique name from the edited item. ModelChangeset passes the
        /// PropertyInfo it resolved by name.
        /// </summary>
        internal PropertyChangeInstruction(IModelChangeset changeset, INamedItem item, PropertyInfo property, object oldValue, object newValue)
            : base(changeset, item.Id, item.UniqueName)
        {
            _oldValue = oldValue;
            _newValue = newValue;
            _property = property;
        }

        protected PropertyChangeInstruction(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _property = (PropertyInfo)info.GetValue("PropertyInfo", typeof(PropertyInfo));
            _oldValue = info.GetValue("OldValue", typeof(object));
            _newValue = info.GetValue("NewValue", typeof(object));
        }

        public object OldValue { get { return _oldValue; } }
        public object NewValue { get { return _newValue; } }
        public PropertyInfo Property { get { return _property; } }

        #region ModelChange Overrides

        public override ChangeType Type
        {
            get { return ChangeType.PropertyChange; }
        }

        public override InstructionResult OnApply(IModel model)
        {
            INamedItem target = model.GetModelItem<INamedItem>(TargetItemId);

            if (target != null)
            {
                var newValue = NewValue;
                // Compares against the live value, not the recorded old value, so applying twice
                // returns None the second time. Example: new value 5 with the property already at
                // 5 gives None and no setter call.
                var oldValue = _property.GetValue(target, null);

                // Uses the current value's Equals, so types without their own value equality
                // compare by reference.
                if ((oldValue == null && newValue == null) ||
                    (oldValue != null && oldValue.Equals(newValue)))
                    return new InstructionResult(ResultStatus.None);


                AssignValue(target, newValue);

                return new InstructionResult(ResultStatus.Success);
            }
            else
                return new InstructionResult(ResultStatus.Error, string.Format(Resources.ErrorMissingModelItem, TargetItemUniqueName, TargetItemId, model.Name));
        }

        public override InstructionResult OnRevert(IModel model)
        {
            INamedItem target = model.GetModelItem<INamedItem>(TargetItemId);

            if (target != null)
            {
                var oldValue = OldValue;
                // Same short-circuit as in OnApply, but checked against the recorded old value.
                var currentValue = _property.GetValue(target, null);
                if ((currentValue == null && oldValue == null) ||
                    (currentValue != null && currentValue.Equals(oldValue)))
                    return new InstructionResult(ResultStatus.None);

                AssignValue(target, oldValue);
                return new InstructionResult(ResultStatus.Success);
            }
            else
                return new InstructionResult(ResultStatus.Error, string.Format(Resources.ErrorMissingModelItem, TargetItemUniqueName, TargetItemId, model.Name));
        }

        /// <summary>
        /// Sets the value through the stored PropertyInfo. A RefBase value is replaced by the
        /// result of its CreateClone before it is set.
        /// </summary>
        private void AssignValue(INamedItem target, object value)
        {
            if (value is RefBase)
                _property.SetValue(target, ((RefBase)value).CreateClone(), null);
            else
                _property.SetValue(target, value, null);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("PropertyInfo", _property, typeof(PropertyInfo));
            info.AddValue("OldValue", _oldValue);
            info.AddValue("NewValue", _newValue);
        }

        /// <summary>
        /// Related only to another property change on the same property name and declaring type and
        /// on the same target id. Any other kind of change is unrelated.
        /// </summary>
        public override bool IsRelatedChange(IModelChange item)
        {
            if (item is PropertyChangeInstruction)
            {
                var inst = item as PropertyChangeInstruction;
                return _property.Name == inst._property.Name &&
                    _property.DeclaringType == inst._property.DeclaringType &&
                    base.IsRelatedChange(item);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(
                base.GetHashCode(),
                _property,
                OldValue,
                NewValue
                );
        }

        /// <summary>
        /// Adds a comparison of property, old value and new value, each via IsEqual, to the base
        /// identity check.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as PropertyChangeInstruction;

            return item != null && base.Equals(obj) &&
                _property.IsEqual(item._property) &&
                OldValue.IsEqual(item.OldValue) &&
                NewValue.IsEqual(item.NewValue);
        }

        #region Persistance
        /// <summary>
        /// Order matters: base name and id first, then property, old value and new value. Load
        /// reads them back in the same sequence.
        /// </summary>
        public override void Save(Stream stream)
        {
            base.Save(stream);
            using (var writer = new BinaryWriter(new ProtectedStream(stream)))
            {
                writer.SerializeToWriter(_property);
                writer.SerializeToWriter(_oldValue);
                writer.SerializeToWriter(_newValue);
            }
        }

        public override void Load(Stream stream)
        {
            base.Load(stream);
            using (var reader = new BinaryReader(new ProtectedStream(stream)))
            {
                _property = reader.DeserializeFromReader<PropertyInfo>();
                _oldValue = reader.DeserializeFromReader<object>();
                _newValue = reader.DeserializeFromReader<object>();
            }
        }
        #endregion

        #endregion
    }
}
