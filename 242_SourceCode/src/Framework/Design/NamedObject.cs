/*
 * Holds a name, display name, description and metadata string for an object kept in a container,
 * and checks names as they are set. Name and DisplayName are validated on assignment against
 * length, file-name characters, emptiness and case-insensitive clashes with the other entries of
 * ContainedList. A first non-null Name also fills an empty DisplayName. OnSave writes only
 * non-empty values, and OnLoad and Clone restore them through the same validating setters.
 */
using System;
using System.IO;

using SourceCode.Framework.Serialization;

namespace SourceCode.Framework.Design
{
    public abstract class NamedObject : PersistableContainerObject, INamedObject, ISupportName, ISupportDisplayName
    {
        /// <summary>
        /// Fields start as empty strings rather than null, so OnSave skips them and the Name setter
        /// treats DisplayName as unset.
        /// </summary>
        protected NamedObject() 
        {
            _name = string.Empty;
            _metaData = string.Empty;
            _description = string.Empty;
            _displayName = string.Empty;
        }

        /// <summary>
        /// Drops the string references before base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _name = null;
            _metaData = null;
            _description = null;
            _displayName = null;

            base.Dispose(disposing);
        }

        private string _name;
        private string _metaData;
        private string _description;
        private string _displayName;

        #region Properties

        public string MetaData
        {
            get { return _metaData; }
            set 
            {
                OnNotifyPropertyChanged("MetaData", ref _metaData, value);
            }
        }

        public string Description
        {
            get { return _description; }
            set 
            {
                OnNotifyPropertyChanged("Description", ref _description, value);
            }
        }
  
        #endregion

        #region INamedObject Members

        /// <summary>
        /// Null skips validation but is still stored. Example: on a new object, Name = "Order" also
        /// sets DisplayName to "Order", while a later Name = "Invoice" leaves DisplayName as
        /// "Order".
        /// </summary>
        public virtual string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (value != null )
                {
                    ValidateName(value);
                }

                OnNotifyPropertyChanged("Name", ref _name, value);
                // This runs after the assignment, so the display name goes through
                // ValidateDisplayName, and a clash there throws only once Name has already
                // changed.
                if (value != null && string.IsNullOrEmpty(_displayName))
                {
                    DisplayName = value;
                }
            }
        }

        /// <summary>
        /// Checks run on the trimmed text, but the setter stores the untrimmed value. Checks run in
        /// this order, so a 129-character name reports the length error, while "   " passes the
        /// first two checks and fails as empty.
        /// </summary>
        public virtual void ValidateName(string name)
        { 
            if (name.Trim().Length > 128)
            {
                throw new Exception(string.Format(Resources.ErrorMaximumCharactersReached, 128));
            }
            
            if (name.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
            { 
                throw new Exception(Resources.ErrorNameInvalidChars);
            }
            
            if (name.Trim().Length == 0)
            {
                throw new Exception(Resources.ErrorNameCannotBeEmpty);
            }
            
            // The loop compares the untrimmed candidate and skips this object itself. "order"
            // clashes with a sibling named "Order" under a current-culture, case-insensitive
            // compare.
            if (ContainedList != null)
            {
                foreach (NamedObject item in ContainedList)
                {
                    if (item != this && string.Compare(item.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        throw new DuplicateNameException( Resources.ErrorDuplicateNameExists);
                    }
                }
            }
        }

        #endregion

        #region ISupportName Members

        public virtual string DisplayName
        {
            get
            {
                return _displayName;
            }

            set
            {
                if (value != null)
                {
                    ValidateDisplayName(value);
                }

                OnNotifyPropertyChanged("DisplayName", ref _displayName, value);
            }
        }

        /// <summary>
        /// Mirrors ValidateName but compares against the DisplayName of each contained entry and
        /// uses display-name error messages.
        /// </summary>
        public virtual void ValidateDisplayName(string name)
        { 
            if (name.Trim().Length > 128)
            {
                throw new Exception(string.Format(Resources.ErrorMaximumCharactersReached, 128));
            }
            
            if (name.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
            { 
                throw new Exception(Resources.ErrorDisplayNameInvalidChars);
            }
            
            if (name.Trim().Length == 0)
            {
                throw new Exception(Resources.ErrorDisplayNameCannotBeEmpty);
            }
            
            if (ContainedList != null)
            {
                foreach (NamedObject item in ContainedList)
                {
                    if (item != this && string.Compare(item.DisplayName, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        throw new DuplicateNameException(Resources.ErrorDuplicateDisplayNameExists);
                    }
                }
            }
        }

        #endregion


        #region Persistable Members

        /// <summary>
        /// Values pass through the public setters, so loaded data is validated and can throw. Name
        /// is applied before DisplayName, so a stored DisplayName overwrites whatever the Name
        /// setter copied in.
        /// </summary>
        protected internal override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Name"))
            {
                Name = content.GetPropertyAsString("Name");
            }

            if (content.HasProperty("Description"))
            {
                Description = content.GetPropertyAsString("Description");
            }

            if (content.HasProperty("MetaData"))
            {
                MetaData = content.GetPropertyAsString("MetaData");
            }

            // When no display name was saved, it falls back to the loaded or current Name, which
            // overwrites any display name already held.
            if (content.HasProperty("DisplayName"))
            {
                DisplayName = content.GetPropertyAsString("DisplayName");
            }
            else
            {
                if (!string.IsNullOrEmpty(Name))
                {
                    DisplayName = Name;
                }
            }
        }

        /// <summary>
        /// Empty or null values are not written, so after a load those properties keep their
        /// constructor value of an empty string.
        /// </summary>
        protected internal override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!string.IsNullOrEmpty(_name))
            {
                content.SetProperty("Name", _name);
            }

            if (!string.IsNullOrEmpty(_description))
            {
                content.SetProperty("Description", _description);
            }

            if (!string.IsNullOrEmpty(_metaData))
            {
                content.SetProperty("MetaData", _metaData);
            }

            if (!string.IsNullOrEmpty(_displayName))
            {
                content.SetProperty("DisplayName", _displayName);
            }
        }

        /// <summary>
        /// Creates a copy of the <see cref="NamedObject"/> and returns a reference to the copy.
        /// </summary>
        /// <typeparam name="T">The type of object to be returned. You must specify a valid NamedObject Type, otherwise the copy will fail.</typeparam>
        /// <returns>A reference to the newly created copy.</returns>
        public override T Clone<T>()
        {
            // The base copy is taken as a NamedObject, and the fields of this level are then
            // copied through the validating setters.
            NamedObject clone = base.Clone<NamedObject>();

            // An empty name is not copied, because ValidateName would throw on empty text.
            if (!string.IsNullOrEmpty(_name))
            {
                clone.Name = _name;
            }

            // Setting Name above may already have filled the clone's empty DisplayName, so the
            // explicit copy below overwrites it with this object's value.
            clone.Description = _description;
            clone.MetaData = _metaData;
            if (!string.IsNullOrEmpty(_displayName))
            {
                clone.DisplayName = _displayName;
            }

            // The as cast yields null when T is not a type the clone can be cast to.
            return clone as T;
        }

        #endregion
    }
}
