/*
 * Groups destinations into a named, numbered set that belongs to a rule's set collection. The
 * constructor creates the destination collection with the set as its parent, so each
 * UserTaskDestination can reach this set as its container. Persistence writes the name, the
 * destinations and a positive identifier only when each has a value. ToK2Field nests each
 * destination's field into one list, which UserTaskDestinationSetCollection.AsK2Field wraps in XML
 * tagged with Identifier.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Data;
using System.Reflection;

namespace SourceCode.Workflow.Design.Shapes
{
    public class UserTaskDestinationSet : PersistableContainerObject
    {
        string _name;
        UserTaskDestinationCollection _destinations;
        int _identifier;

        public UserTaskDestinationSet()
        {
            this._name = String.Empty;
            this._destinations = new UserTaskDestinationCollection(this);
        }

        public string Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged<string>("Name", ref _name, value); }
        }

        /// <summary>
        /// used to uniquely identify a set
        /// </summary>
        public int Identifier
        {
            get { return _identifier; }
            set { OnNotifyPropertyChanged<int>("Identifier", ref _identifier, value); }
        }

        /// <summary>
        /// Has no setter: the collection is created once in the constructor and filled in place by
        /// OnLoad and Clone.
        /// </summary>
        public UserTaskDestinationCollection Destinations
        {
            get{ return this._destinations; }
        }

        public PersistableContainerObject Parent
        {
            get { return (this.Container); }
        }

        #region Serialization

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!String.IsNullOrEmpty(this._name))
            {
                content.SetProperty("Name", this._name);
            }
            if (this._destinations != null && this._destinations.Count > 0)
            {
                content.SetListProperty("Destinations", this._destinations);
            }
            // Identifiers of 0 or below are not saved, so after loading such a set, Identifier
            // keeps its current value.
            if (this.Identifier > 0)
            {
                content.SetProperty("Identifier", this.Identifier);
            }
        }
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("Name"))
            {
                this.Name = content.GetPropertyAsString("Name");
            }
            if (content.HasProperty("Destinations"))
            {
                content.GetListProperty("Destinations", this.Destinations);
            }
            if (content.HasProperty("Identifier"))
            {
                this.Identifier = content.GetPropertyAsInteger("Identifier");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Finds the sibling list through reflection by asking the container's type for a readable
        /// DestinationSets property of type UserTaskDestinationSetCollection and returning its
        /// value. SimpleDestinationRule has such a property; any other container, or no container,
        /// gives null.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                if (this.Parent != null)
                {
                    PropertyInfo property = this.Container.GetType().GetProperty("DestinationSets", typeof(UserTaskDestinationSetCollection));
                    if (property != null && property.CanRead)
                    {
                        return (UserTaskDestinationSetCollection)property.GetGetMethod().Invoke(this.Container, null);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Create clone of this item
        /// </summary>
        /// <returns>New cloned item</returns>
        public override T Clone<T>()
        {
            // Each destination is cloned and appended to the clone's own collection, after the
            // name and identifier are copied.
            UserTaskDestinationSet tempItem = base.Clone<UserTaskDestinationSet>();
            tempItem.Name = this._name;
            tempItem.Identifier = this._identifier;
            if (this._destinations != null)
            {
                foreach (UserTaskDestination destination in this._destinations)
                {
                    tempItem.Destinations.Add(destination.Clone<UserTaskDestination>());
                }
            }
            return (tempItem as T);
        }

        protected override void Dispose(bool disposing)
        {
            // Returns early when already disposed, so the destination collection is not disposed
            // twice.
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                _destinations?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region GetRuntimeData

        internal K2Field ToK2Field()
        {
            // Builds a string-list field owned by the parent, whose parts are the destinations'
            // own two-part fields. For example, a set with two destinations gives a list of two
            // nested lists.
            K2Field k2Field = new K2Field(this.Parent)
            {
                IsList = true,
                ListType = ListType.List,
                ValueType = typeof(string)
            };
            if (this._destinations != null)
            {
                foreach (UserTaskDestination destination in this._destinations)
                {
                    k2Field.Parts.Add(destination.ToK2Field());
                }
            }
            return (k2Field);
        }

        #endregion
    }
}
