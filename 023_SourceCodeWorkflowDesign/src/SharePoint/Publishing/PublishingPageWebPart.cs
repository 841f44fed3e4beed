/*
 * Describes one web part on a publishing page. It has plain strings such as Name, Url and
 * TypeAsString, a Guid list item id, three K2Field values (Title, ZoneIndex and K2Field) and a
 * list of web part properties. Its parent can be either a PublishingPage or a
 * PublishingPageWebPartZone, and ContainedList picks the matching PublishingPageWebParts list.
 * Loading, saving and cloning follow one pattern: strings and K2Fields are written or copied only
 * when non-empty, IsValueType and ListItemUniqueId are always written, and the property list is
 * carried item by item. Dispose releases the K2Fields and each property before dropping the
 * references.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    public class PublishingPageWebPart : PersistableContainerObject
    {
        #region Private Fields
        /// <summary>
        /// The flag and the Guid are value types with no empty state, so OnSave and Clone always
        /// carry them.
        /// </summary>
        private bool _bIsValueType;
        private string _name;
        private K2Field _title;
        private string _uniqueId;
        private Guid _listItemUniqueId;
        private string _typeAsString;
        private string _url;
        private K2Field _zoneIndex;
        private K2Field _k2Field;
        /// <summary>
        /// Each item in this collection is treated as a PublishingPageWebPartProperty when
        /// disposing and cloning.
        /// </summary>
        private PublishingPageWebPartProperties _publishingPageWebPartProperties;
        #endregion
        #region ctor
        /// <summary>
        /// Gives every field a usable value, creating the three K2Fields and the property list with
        /// this web part as their owner. The getters then do not need to create them on first use.
        /// </summary>
        public PublishingPageWebPart()
        {
            _bIsValueType = false;
            _name = string.Empty;
            Title = new K2Field(this);
            _uniqueId = string.Empty;
            _listItemUniqueId = Guid.Empty;
            _typeAsString = string.Empty;
            _url = string.Empty;
            ZoneIndex = new K2Field(this);
            K2Field = new K2Field(this);
            PublishingPageWebPartProperties = new PublishingPageWebPartProperties(this);
        }
        /// <summary>
        /// Chains to the parameterless constructor so every field has a value before the owner is
        /// set.
        /// </summary>
        public PublishingPageWebPart(PersistableContainerObject Parent)
            : this()
        {
            Container = Parent;
        }
        #endregion
        #region load/save
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Each entry is read only when present, so anything OnSave skipped keeps the
            // constructor default.
            if (content.HasProperty("IsValueType"))
            {
                _bIsValueType = content.GetPropertyAsBoolean("IsValueType");
            }
            if (content.HasProperty("Name"))
            {
                _name = content.GetPropertyAsString("Name");
            }
            if (content.HasProperty("Title"))
            {
                Title = content.GetPropertyAsPersistableObject("Title") as K2Field;
            }
            if (content.HasProperty("UniqueId"))
            {
                _uniqueId = content.GetPropertyAsString("UniqueId");
            }
            if (content.HasProperty("ListItemUniqueId"))
            {
                // The Guid was saved as its string form, and new Guid parses it back. A string
                // that is not in Guid form makes the constructor throw, and the rest of OnLoad is
                // skipped.
                _listItemUniqueId = new Guid(content.GetPropertyAsString("ListItemUniqueId"));
            }
            if (content.HasProperty("TypeAsString"))
            {
                _typeAsString = content.GetPropertyAsString("TypeAsString");
            }
            if (content.HasProperty("Url"))
            {
                _url = content.GetPropertyAsString("Url");
            }
            if (content.HasProperty("ZoneIndex"))
            {
                ZoneIndex = content.GetPropertyAsPersistableObject("ZoneIndex") as K2Field;
            }
            if (content.HasProperty("K2Field"))
            {
                K2Field = content.GetPropertyAsPersistableObject("K2Field") as K2Field;
            }
            if (content.HasProperty("PublishingPageWebPartProperties"))
            {
                // The stored items are read into the existing collection returned by the getter,
                // not into a new one, so the list's owner stays this web part.
                content.GetListProperty("PublishingPageWebPartProperties", PublishingPageWebPartProperties);
            }
        }
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Written even when false, so a saved web part always carries the flag.
            content.SetProperty("IsValueType", _bIsValueType);
            if (!string.IsNullOrEmpty(_name))
            {
                content.SetProperty("Name", _name);
            }
            if (!K2Field.IsNullOrEmpty(_title))
            {
                content.SetProperty("Title", _title);
            }
            if (!string.IsNullOrEmpty(_uniqueId))
            {
                content.SetProperty("UniqueId", _uniqueId);
            }
            // Always written, including when no list item id was set; OnLoad parses it back with
            // new Guid.
            content.SetProperty("ListItemUniqueId", _listItemUniqueId.ToString());
            if (!string.IsNullOrEmpty(_typeAsString))
            {
                content.SetProperty("TypeAsString", _typeAsString);
            }
            if (!string.IsNullOrEmpty(_url))
            {
                content.SetProperty("Url", _url);
            }
            if (!K2Field.IsNullOrEmpty(_zoneIndex))
            {
                content.SetProperty("ZoneIndex", _zoneIndex);
            }
            if (!K2Field.IsNullOrEmpty(_k2Field))
            {
                content.SetProperty("K2Field", _k2Field);
            }
            // The list is saved whenever it exists, even when it is empty.
            if (_publishingPageWebPartProperties != null)
            {
                content.SetListProperty("PublishingPageWebPartProperties", _publishingPageWebPartProperties);
            }       
        }
        #endregion
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            // Every property in the list is disposed and then the list is cleared, followed by the
            // three K2Fields. The references themselves are set to null even when disposing is
            // false, and base.Dispose runs last.
            if (disposing)
            {
                if (_publishingPageWebPartProperties != null && _publishingPageWebPartProperties.Count > 0)
                {
                    foreach (object o in _publishingPageWebPartProperties)
                    {
                        (o as PublishingPageWebPartProperty).Dispose();
                    }
                    _publishingPageWebPartProperties.Clear();
                }                
                if (_title != null)
                {
                    _title.Dispose();
                }
                if (_zoneIndex != null)
                {
                    _zoneIndex.Dispose();
                }
                if (_k2Field != null)
                {
                    _k2Field.Dispose();
                }
            }
            _title = null;
            _zoneIndex = null;
            _k2Field = null;
            _publishingPageWebPartProperties = null;
            _name = null;
            _uniqueId = null;
            _typeAsString = null;
            _url = null;
            base.Dispose(disposing);
        }
        #endregion
        #region public properties   
        public bool IsValueType
        {
            get { return _bIsValueType; }
            set { OnNotifyPropertyChanged<bool>("IsValueType", ref _bIsValueType, value); }
        }
        public string Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged<string>("Name", ref _name, value); }
        }
        public K2Field Title
        {
            get 
            {
                // This getter and the ZoneIndex, K2Field and PublishingPageWebPartProperties
                // getters share one pattern. A null value is replaced through the setter with a
                // new object owned by this web part, so callers can use the result without a null
                // check.
                if (_title == null)
                {
                    Title = new K2Field(this);
                }
                return _title;
            }

            set { OnNotifyPropertyChanged<K2Field>("Title", ref _title, value); }
        }
        public string UniqueId
        {
            get { return _uniqueId; }
            set { OnNotifyPropertyChanged<string>("UniqueId", ref _uniqueId, value); }
        }
        public Guid ListItemUniqueId
        {
            get { return _listItemUniqueId; }
            set { OnNotifyPropertyChanged<Guid>("ListItemUniqueId", ref _listItemUniqueId, value); }
        }
        public string TypeAsString
        {
            get { return _typeAsString; }
            set { OnNotifyPropertyChanged<string>("TypeAsString", ref _typeAsString, value); }
        }
        public string Url
        {
            get { return _url; }
            set { OnNotifyPropertyChanged<string>("Url", ref _url, value); }
        }
        public K2Field ZoneIndex
        {
            get
            {
                if (_zoneIndex == null)
                {
                    ZoneIndex = new K2Field(this);
                }
                return _zoneIndex;
            }
            set { OnNotifyPropertyChanged<K2Field>("ZoneIndex", ref _zoneIndex, value); }
        }
        public K2Field K2Field
        {
            get
            {
                if (_k2Field == null)
                {
                    K2Field = new K2Field(this);
                }
                return _k2Field;
            }
            set { OnNotifyPropertyChanged<K2Field>("K2Field", ref _k2Field, value); }
        }
        public PublishingPageWebPartProperties PublishingPageWebPartProperties
        {
            get
            {
                if (_publishingPageWebPartProperties == null)
                {
                    PublishingPageWebPartProperties = new PublishingPageWebPartProperties(this);
                }
                return _publishingPageWebPartProperties;
            }
            set { OnNotifyPropertyChanged<PublishingPageWebPartProperties>("PublishingPageWebPartProperties", ref _publishingPageWebPartProperties, value); }
        }
        #endregion
        #region ContainedList
        /// <summary>
        /// Returns the list this web part belongs to, chosen by the type of its container: a page's
        /// PublishingPageWebParts or a zone's PublishingPageWebParts. Any other container gives
        /// null. Any exception while reading it also gives null instead of propagating.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                try
                {
                    if (Container is PublishingPage)
                    {
                        return (Container as PublishingPage).PublishingPageWebParts;
                    }
                    else if (Container is PublishingPageWebPartZone)
                    {
                        return (Container as PublishingPageWebPartZone).PublishingPageWebParts;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
        }
        #endregion
        #region Clone
        /// <summary>
        /// Builds the copy from base.Clone. IsValueType and ListItemUniqueId are always copied,
        /// strings only when non-empty, and each non-empty K2Field is cloned rather than shared.
        /// Each property is cloned and appended to the copy's own list, so the copy ends up with
        /// one new property per property here. The final as cast returns null when T does not fit
        /// PublishingPageWebPart.
        /// </summary>
        public override T Clone<T>()
        {
            PublishingPageWebPart clone = base.Clone<PublishingPageWebPart>();

            clone.IsValueType = _bIsValueType;
            if (!string.IsNullOrEmpty(_name))
            {
                clone.Name = _name;
            }
            if (!K2Field.IsNullOrEmpty(_title))
            {
                clone.Title = _title.Clone<K2Field>();
            }
            if (!string.IsNullOrEmpty(_uniqueId))
            {
                clone.UniqueId = _uniqueId;
            }
            clone.ListItemUniqueId = _listItemUniqueId;
            if (!string.IsNullOrEmpty(_typeAsString))
            {
                clone.TypeAsString = _typeAsString;
            }
            if (!string.IsNullOrEmpty(_url))
            {
                clone.Url = _url;
            }
            if (!K2Field.IsNullOrEmpty(_zoneIndex))
            {
                clone.ZoneIndex = _zoneIndex.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_k2Field))
            {
                clone.K2Field = _k2Field.Clone<K2Field>();
            }
            foreach (object o in _publishingPageWebPartProperties)
            {
                clone.PublishingPageWebPartProperties.Add((o as PublishingPageWebPartProperty).Clone<PublishingPageWebPartProperty>());
            }
            return clone as T;
        }
        #endregion
    }
}
