/*
 * Describes a named web part zone on a publishing page: the zone name plus the
 * PublishingPageWebParts list of web parts it holds. The list is created in the constructor with
 * this zone as owner. OnLoad fills that same list, and OnSave writes it whenever it exists.
 * Dispose disposes each web part before dropping the list, and Clone gives the copy its own clone
 * of every web part.
 */
using System.Collections;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    public class PublishingPageWebPartZone : PersistableContainerObject
    {
        #region Private Fields
        private PublishingPageWebParts _publishingPageWebParts;
        private string _zone;
        #endregion
        #region ctor
        public PublishingPageWebPartZone()
        {
            PublishingPageWebParts = new PublishingPageWebParts(this);
            _zone = string.Empty;
        }
        public PublishingPageWebPartZone(PersistableContainerObject Parent)
            : this()
        {
            Container = Parent;
        }
        #endregion
        #region load/save
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("PublishingPageWebParts"))
            {
                // Reads the stored web parts into the list created by the constructor, so each web
                // part's container stays this zone.
                content.GetListProperty("PublishingPageWebParts", PublishingPageWebParts);
            }
            if (content.HasProperty("Zone"))
            {
                _zone = content.GetPropertyAsString("Zone");
            }
        }
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // The list is written whenever it exists, even if it is empty; the zone name is left
            // out when empty.
            if (_publishingPageWebParts != null)
            {
                content.SetListProperty("PublishingPageWebParts", _publishingPageWebParts);
            }
            if (!string.IsNullOrEmpty(_zone))
            {
                content.SetProperty("Zone", _zone);
            }
        }
        #endregion
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each contained web part is disposed, which in turn disposes its own properties
                // and K2Fields, and then the list is cleared. The reference is set to null in
                // every case before base.Dispose runs.
                if (_publishingPageWebParts != null && _publishingPageWebParts.Count > 0)
                {
                    foreach (object o in _publishingPageWebParts)
                    {
                        (o as PublishingPageWebPart).Dispose();
                    }
                    _publishingPageWebParts.Clear();
                }
            }
            _publishingPageWebParts = null;
            base.Dispose(disposing);
        }
        #endregion
        #region public properties
        public PublishingPageWebParts PublishingPageWebParts
        {
            get
            {
                if (_publishingPageWebParts == null)
                {
                    PublishingPageWebParts = new PublishingPageWebParts(this);
                }
                return _publishingPageWebParts;
            }

            set
            {
                OnNotifyPropertyChanged<PublishingPageWebParts>("PublishingPageWebParts", ref _publishingPageWebParts, value);
            }
        }

        public string Zone
        {
            get { return _zone; }
            set { OnNotifyPropertyChanged<string>("Zone", ref _zone, value); }
        }
        #endregion
        #region ContainedList
        /// <summary>
        /// A zone can only be listed under a PublishingPage, whose PublishingPageWebPartZones list
        /// is returned. Any other container, or an exception while reading it, gives null.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                try
                {
                    if (Container is PublishingPage)
                    {
                        return (Container as PublishingPage).PublishingPageWebPartZones;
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
        /// Each web part is cloned and appended to the copy's list rather than shared, so changing
        /// a web part in the copy leaves this zone alone. The name is copied only when non-empty.
        /// </summary>
        public override T Clone<T>()
        {
            PublishingPageWebPartZone clone = base.Clone<PublishingPageWebPartZone>();
            
            foreach (object o in _publishingPageWebParts)
            {
                clone.PublishingPageWebParts.Add((o as PublishingPageWebPart).Clone<PublishingPageWebPart>());
            }
            if (!string.IsNullOrEmpty(_zone))
            {
                clone.Zone = _zone;
            }

            return clone as T;
        }
        #endregion
    }
}
