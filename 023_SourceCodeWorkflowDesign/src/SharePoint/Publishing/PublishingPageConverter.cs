/*
 * Holds the settings of a publishing page converter: a Guid id, a plain string name, three K2Field
 * values for display name, file name and list item, and a PublishingServer, each owned by this
 * object. OnSave writes the id as text and skips empty K2Field values, an empty name and a null
 * server. OnLoad reads each key only when present, so skipped keys fall back to the defaults the
 * constructor set. Clone and Dispose walk the same members, and ContainedList reports null.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI.WebControls.WebParts;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Interfaces;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.Controls;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    /// <summary>
    /// PublishingPageConverter.
    /// </summary>
    public class PublishingPageConverter: PersistableContainerObject
    {
        #region Fields (6) 

        /// <summary>
        /// An empty Guid until it is set through ConverterId or loaded from the ConverterId key.
        /// </summary>
        private Guid _converterId;

        private K2Field _displayName;

        private K2Field _fileName;

        /// <summary>
        /// A plain string, not a K2Field; empty after construction and null after Dispose.
        /// </summary>
        private string _name;

        private PublishingServer _publishingServer;

        private K2Field _sharePointListItem;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Initializes a new instance of the <see cref="PublishingPageConverter"/> class.
        /// </summary>
        public PublishingPageConverter()
        {
            // Each K2Field and the server are created with this as owner and assigned through
            // their properties, while the Guid and the name are written straight to their fields.
            _converterId = Guid.Empty;
            this.DisplayName = new K2Field(this);
            this.FileName = new K2Field(this);
            _name = string.Empty;
            this.PublishingServer = new PublishingServer(this);
            this.SharePointListItem = new K2Field(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PublishingPageConverter"/> class.
        /// </summary>
        /// <param name="Parent">The parent.</param>
        public PublishingPageConverter(PersistableContainerObject Parent)
            : this()
        {
            // Container is assigned after this() has created every member.
            Container = Parent;
        }

        #endregion Constructors 

        #region Methods (4) 

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("ConverterId"))
            {
                // The id is parsed from the text that OnSave produced with Guid.ToString; text
                // that is not a valid Guid makes the Guid constructor throw a FormatException out
                // of OnLoad.
                _converterId = new Guid(content.GetPropertyAsString("ConverterId"));
            }

            if (content.HasProperty("DisplayName"))
            {
                DisplayName = (K2Field)content.GetPropertyAsPersistableObject("DisplayName");
            }

            if (content.HasProperty("FileName"))
            {
                FileName = (K2Field)content.GetPropertyAsPersistableObject("FileName");
            }

            if (content.HasProperty("Name"))
            {
                _name = content.GetPropertyAsString("Name");
            }

            if (content.HasProperty("PublishingServer"))
            {
                // Unlike the other members, the existing PublishingServer instance is passed to
                // GetPropertyAsPersistableObject along with the key, and the returned object is
                // assigned back through the property.
                PublishingServer = (PublishingServer)content.GetPropertyAsPersistableObject("PublishingServer", PublishingServer);
            }

            if (content.HasProperty("SharePointListItem"))
            {
                SharePointListItem = (K2Field)content.GetPropertyAsPersistableObject("SharePointListItem");
            }
        }

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // The id is written on every save in Guid.ToString form, while the other keys are
            // written only when they hold something: a non-empty K2Field, a non-empty name or a
            // non-null server.
            content.SetProperty("ConverterId", _converterId.ToString());

            if (!K2Field.IsNullOrEmpty(_displayName))
            {
                content.SetProperty("DisplayName", _displayName);
            }

            if (!K2Field.IsNullOrEmpty(_fileName))
            {
                content.SetProperty("FileName", _fileName);
            }

            if (!string.IsNullOrEmpty(_name))
            {
                content.SetProperty("Name", _name);
            }

            if (_publishingServer != null)
            {
                content.SetProperty("PublishingServer", _publishingServer);
            }

            if (!K2Field.IsNullOrEmpty(_sharePointListItem))
            {
                content.SetProperty("SharePointListItem", _sharePointListItem);
            }
        }

        /// <summary>
        /// Called when [dispose].
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            // Owned members are disposed only on an explicit dispose; all references, the name
            // included, are cleared in both cases before the base class runs.
            if (disposing)
            {
                if (_displayName != null)
                {
                    _displayName.Dispose();
                }
                if (_fileName != null)
                {
                    _fileName.Dispose();
                }
                if (_publishingServer != null)
                {
                    _publishingServer.Dispose();
                }
                if (_sharePointListItem != null)
                {
                    _sharePointListItem.Dispose();
                }
            }

            // Once cleared, the getters hand out fresh empty K2Field and server objects instead of
            // null, while Name returns null.
            _displayName = null;
            _fileName = null;
            _publishingServer = null;
            _sharePointListItem = null;
            _name = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Clones the specified object into T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Clone<T>()
        {
            // The id is copied as a value. K2Field members and the name are copied only when
            // non-empty, so for an empty one the clone keeps whatever base.Clone gave it.
            PublishingPageConverter toReturn = (PublishingPageConverter)base.Clone<PublishingPageConverter>();

            toReturn.ConverterId = _converterId;

            if (!K2Field.IsNullOrEmpty(_displayName))
            {
                toReturn.DisplayName = _displayName.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_fileName))
            {
                toReturn.FileName = _fileName.Clone<K2Field>();
            }

            if (!string.IsNullOrEmpty(_name))
            {
                toReturn.Name = _name;
            }

            // The server is cloned on every call, read straight from the field rather than through
            // the getter that would rebuild it.
            toReturn.PublishingServer = _publishingServer.Clone<PublishingServer>();

            if (!K2Field.IsNullOrEmpty(_sharePointListItem))
            {
                toReturn.SharePointListItem = _sharePointListItem.Clone<K2Field>();
            }

            // as returns null when T is not compatible with PublishingPageConverter.
            return (object)toReturn as T;
        }

        #endregion Methods 

        #region Properties (7) 

        /// <summary>
        /// Gets or sets the converter id.
        /// </summary>
        /// <value>The converter id.</value>
        public Guid ConverterId
        {
            get
            {
                return _converterId;
            }
            set
            {
                this.OnNotifyPropertyChanged<Guid>("ConverterId", ref _converterId, value);
            }
        }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public K2Field DisplayName
        {
            get
            {
                // A null field is replaced by a new K2Field owned by this converter and assigned
                // through the setter before it is returned.
                if (_displayName == null)
                    DisplayName = new K2Field(this);

                return this._displayName;
            }
            set
            {
                this.OnNotifyPropertyChanged("DisplayName", ref _displayName, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public K2Field FileName
        {
            get
            {
                if (_fileName == null)
                    FileName = new K2Field(this);

                return this._fileName;
            }
            set
            {
                this.OnNotifyPropertyChanged("FileName", ref _fileName, value);
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                // No lazy default here: the value may be empty, or null after Dispose.
                return _name;
            }
            set
            {
                this.OnNotifyPropertyChanged("Name", ref _name, value);
            }
        }

        /// <summary>
        /// Gets or sets the publishing server.
        /// </summary>
        /// <value>The publishing server.</value>
        public PublishingServer PublishingServer
        {
            get
            {
                // A null field is replaced by a new PublishingServer owned by this converter
                // before it is returned.
                if (_publishingServer == null)
                    PublishingServer = new PublishingServer(this);

                return this._publishingServer;
            }
            set
            {
                this.OnNotifyPropertyChanged("PublishingServer", ref _publishingServer, value);
            }
        }

        /// <summary>
        /// Gets or sets the share point list item.
        /// </summary>
        /// <value>The share point list item.</value>
        public K2Field SharePointListItem
        {
            get
            {
                // A null field is replaced by a new K2Field owned by this converter before it is
                // returned.
                if (_sharePointListItem == null)
                    SharePointListItem = new K2Field(this);

                return this._sharePointListItem;
            }
            set
            {
                this.OnNotifyPropertyChanged("SharePointListItem", ref _sharePointListItem, value);
            }
        }

        /// <summary>
        /// Gets the contained list.
        /// </summary>
        /// <value>The contained list.</value>
        protected override IEnumerable ContainedList
        {
            get 
            { 
                // Returns null, so this container reports no contained list.
                return null;
            }
        }

        #endregion Properties 
    }
}
