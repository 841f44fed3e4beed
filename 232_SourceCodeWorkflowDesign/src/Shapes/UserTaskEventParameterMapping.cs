/*
 * Pairs a string key with a K2Field value as one parameter of a user task event. It persists,
 * clones and disposes the value, and converts the pair into a two-part list field for the build
 * configuration. The parent item is held as the Container, which gives access to the collection
 * the mapping belongs to.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System;
using System.Collections;

namespace SourceCode.Workflow.Design.Shapes
{
    public class UserTaskEventParameterMapping : PersistableContainerObject
    {
        private string _key;
        private K2Field _value;

        public UserTaskEventParameterMapping() : base() { }
        /// <summary>
        /// A parent must be supplied; it becomes the Container, which ContainedList uses to reach
        /// the parent's Parameters.
        /// </summary>
        public UserTaskEventParameterMapping(UserTaskEventItem parent)
            : this()
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }
            Container = parent;
        }

        public string Key
        {
            get => _key;
            set => OnNotifyPropertyChanged(nameof(Key), ref _key, value);
        }

        public K2Field Value
        {
            get => _value;
            set => OnNotifyPropertyChanged(nameof(Value), ref _value, value, false);
        }

        /// <summary>
        /// Produces a list whose first part is Key and whose second part is Value. If either is
        /// missing it throws ArgumentNullException. For example, key "Amount" with an empty value
        /// throws, which aborts the parent's whole Parameters conversion.
        /// </summary>
        internal K2Field AsK2Field()
        {
            var result = new K2Field();
            result.IsList = true;
            result.ValueType = typeof(string);
            if (!string.IsNullOrEmpty(Key))
            {
                result.Parts.Add(Key);
            }
            else
            {
                throw new ArgumentNullException($"{nameof(Key)} property can not be null or empty.");
            }
            if (!K2Field.IsNullOrEmpty(Value))
            {
                result.Parts.Add(Value);
            }
            else
            {
                throw new ArgumentNullException($"{nameof(Value)} property can not be null.");
            }
            return result;
        }

        protected override IEnumerable ContainedList
        {
            get
            {
                // Yields the owning item's Parameters only when the Container is a
                // UserTaskEventItem. With no container, or a container of another type, it yields
                // null.
                if (Container != null)
                {
                    return (Container is UserTaskEventItem item) ? item.Parameters : null;
                }
                return null;
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty(nameof(Key)))
            {
                Key = content.GetPropertyAsString(nameof(Key));
            }
            if (content.HasProperty(nameof(Value)))
            {
                Value = (K2Field)content.GetPropertyAsPersistableObject(nameof(Value));
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // The key is always written, even when null; the value is written only when it is not
            // null or empty.
            content.SetProperty(nameof(Key), _key);
            if (!K2Field.IsNullOrEmpty(Value))
            {
                content.SetProperty(nameof(Value), _value);
            }
        }

        public override T Clone<T>()
        {
            var result = base.Clone<UserTaskEventParameterMapping>();
            result.Key = _key;
            if (!K2Field.IsNullOrEmpty(_value))
            {
                // The value is deep-copied; an empty value leaves the copy's Value unassigned by
                // this method.
                result.Value = _value.Clone<K2Field>();
            }
            return result as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _value?.Dispose();
                // Drops the reference to the disposed field, so the mapping no longer holds it.
                _value = null;
            }
            base.Dispose(disposing);
        }
    }
}
