/*
 * Represents one destination inside a destination set: a name, a value field and a destination
 * type. Setters report changes through OnNotifyPropertyChanged. OnSave writes only a non-empty
 * name, a non-empty value and a type other than None, and OnLoad reads only what is present.
 * ContainedList points at the owning set's Destinations collection, and ToK2Field turns the
 * destination into a two-part string list that the set nests in its own runtime field.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Data;

using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Serialization;

namespace SourceCode.Workflow.Design.Shapes
{
    public class UserTaskDestination : PersistableContainerObject
    {
        string _name;
        K2Field _value = null;
        DestinationTypes _type;

        public UserTaskDestination()
            : base()
        {
            // Starts with an empty name rather than null; OnSave treats both the same and writes
            // no Name entry.
            _name = String.Empty;
        }

        public string Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged<string>("Name", ref _name, value); }
        }
        public K2Field Value
        {
            get
            {
                return _value;
            }
            set { this.OnNotifyPropertyChanged<K2Field>("Value", ref _value, value); }
        }
        public DestinationTypes Type
        {
            get
            {
                return _type;
            }
            set { this.OnNotifyPropertyChanged<DestinationTypes>("Type", ref _type, value); }
        }

        #region Serialization

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!String.IsNullOrEmpty(this._name))
            {
                content.SetProperty("Name", this._name);
            }
            if (!K2Field.IsNullOrEmpty(this._value))
            {
                content.SetProperty("Value", this._value);
            }
            // DestinationTypes.None is the value left out on save; when DestinationType is missing
            // on load, Type keeps its current value.
            if (this._type != DestinationTypes.None)
            {
                content.SetProperty("DestinationType", this._type);
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("Name"))
            {
                this.Name = content.GetPropertyAsString("Name");
            }
            if (content.HasProperty("Value"))
            {
                this.Value = (K2Field)content.GetPropertyAsPersistableObject("Value");
            }
            if (content.HasProperty("DestinationType"))
            {
                this.Type = (DestinationTypes)content.GetPropertyAsEnum("DestinationType", typeof(DestinationTypes));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create clone of this item
        /// </summary>
        /// <returns>New cloned item</returns>
        public override T Clone<T>()
        {
            // Name and type are copied. The value is cloned only when it is non-empty; otherwise
            // the clone keeps whatever value the base clone gave it.
            UserTaskDestination tempItem = base.Clone<UserTaskDestination>();
            tempItem.Name = this.Name;
            tempItem.Type = this.Type;
            if (!K2Field.IsNullOrEmpty(this.Value))
            {
                tempItem.Value = this.Value.Clone<K2Field>();
            }
            return (tempItem as T);
        }

        /// <summary>
        /// Returns the owning set's Destinations collection, or null when there is no container or
        /// the container is not a UserTaskDestinationSet.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (this.Container != null)
                {
                    return (this.Container as UserTaskDestinationSet)?.Destinations;
                }
                else
                {
                    return null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Returns early when already disposed, so the value field is not disposed a second
            // time.
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                _value?.Dispose();
            }

            base.Dispose(disposing);

        }

        #endregion

        #region GetRuntimeData

        /// <summary>
        /// Builds a string-list field of two parts: the destination type name, then the value
        /// prepared as a string list. For example, a Role destination gives "Role" followed by its
        /// value list.
        /// </summary>
        internal K2Field ToK2Field()
        {
            K2Field k2Field = new K2Field()
            {
                IsList = true,
                ValueType = typeof(string)
            };
            k2Field.Parts.Add(this._type.ToString());
            k2Field.Parts.Add(PrepareField<string>(this._value));
            return (k2Field);
        }

        /// <summary>
        /// A null field is replaced by a new empty list of T. Otherwise the given field itself is
        /// changed in place to a list of T and returned, so ToK2Field alters the destination's own
        /// Value object.
        /// </summary>
        internal K2Field PrepareField<T>(K2Field field)
        {
            if (field == null)
            {
                return new K2Field()
                {
                    ValueType = typeof(T),
                    IsList = true
                };
            }
            else
            {
                field.IsList = true;
                field.ValueType = typeof(T);
                return field;
            }
        }
        #endregion
    }
}
