/*
 * Describes one publishing page layout: a Title held as a K2Field, plus strings for the layout,
 * its preview image URL and its server-relative URL. The constructor gives every value a starting
 * value. OnSave writes only the values that are non-empty, and OnLoad replaces only the values it
 * finds. So an empty value skipped on save comes back on load as the constructor's default. Clone
 * copies the same non-empty values and gives the copy its own Title.
 */
using System.Collections;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    public class PublishingPageLayout : PersistableContainerObject
    {
        #region Private Fields
        private K2Field _title;
        private string _pageLayout;
        private string _previewImageUrl;
        private string _serverRelativeUrl;
        #endregion
        #region ctor
        public PublishingPageLayout()
        {
            Title = new K2Field(this);
            _pageLayout = string.Empty;
            _previewImageUrl = string.Empty;
            _serverRelativeUrl = string.Empty;
        }
        /// <summary>
        /// Runs the parameterless constructor first so every field has its starting value, then
        /// attaches this layout to its owner.
        /// </summary>
        public PublishingPageLayout(PersistableContainerObject Parent)
            : this()
        {
            Container = Parent;
        }
        #endregion
        #region load/save
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // Each property is read only when present, and a missing one keeps the constructor
            // default. For example, a PageLayout left empty was never saved, so it stays
            // string.Empty. If the stored Title is not a K2Field, the as cast yields null and the
            // Title getter later creates a fresh one.
            if (content.HasProperty("Title"))
            {
                Title = content.GetPropertyAsPersistableObject("Title") as K2Field;
            }
            if (content.HasProperty("PageLayout"))
            {
                _pageLayout = content.GetPropertyAsString("PageLayout");
            }
            if (content.HasProperty("PreviewImageUrl"))
            {
                _previewImageUrl = content.GetPropertyAsString("PreviewImageUrl");
            }
            if (content.HasProperty("ServerRelativeUrl"))
            {
                _serverRelativeUrl = content.GetPropertyAsString("ServerRelativeUrl");
            }
        }
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Empty values are not written, which matches the presence checks in OnLoad.
            if (!K2Field.IsNullOrEmpty(_title))
            {
                content.SetProperty("Title", _title);
            }
            if (!string.IsNullOrEmpty(_pageLayout))
            {
                content.SetProperty("PageLayout", _pageLayout);
            }
            if (!string.IsNullOrEmpty(_previewImageUrl))
            {
                content.SetProperty("PreviewImageUrl", _previewImageUrl);
            }
            if (!string.IsNullOrEmpty(_serverRelativeUrl))
            {
                content.SetProperty("ServerRelativeUrl", _serverRelativeUrl);
            }
        }
        #endregion
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            // Only the Title holds a disposable object; the strings are simply dropped. All
            // references are cleared whether or not disposing is true, and this happens before the
            // base class does its own cleanup.
            if (disposing)
            {
                if (_title != null)
                {
                    _title.Dispose();
                }
            }
            _title = null;
            _pageLayout = null;
            _previewImageUrl = null;
            _serverRelativeUrl = null;
            base.Dispose(disposing);
        }
        #endregion
        #region public properties
        public K2Field Title
        {
            get
            {
                // The getter never returns a null Title. A missing one is replaced by a new
                // K2Field owned by this layout, assigned through the setter so it goes through
                // OnNotifyPropertyChanged like any other change.
                if (_title == null)
                {
                    Title = new K2Field(this);
                }
                return _title;
            }

            set
            {
                OnNotifyPropertyChanged<K2Field>("Title", ref _title, value);
            }
        }
        public string PageLayout
        {
            get { return _pageLayout; }
            set { OnNotifyPropertyChanged<string>("PageLayout", ref _pageLayout, value); }
        }
        public string PreviewImageUrl
        {
            get { return _previewImageUrl; }
            set { OnNotifyPropertyChanged<string>("PreviewImageUrl", ref _previewImageUrl, value); }
        }
        public string ServerRelativeUrl
        {
            get { return _serverRelativeUrl; }
            set { OnNotifyPropertyChanged<string>("ServerRelativeUrl", ref _serverRelativeUrl, value); }
        }
        #endregion
        #region ContainedList
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // A layout reports no containing list, unlike the web part and zone types.
                return null;
            }
        }
        #endregion
        #region Clone
        /// <summary>
        /// Starts from base.Clone and then copies only the non-empty values, so an empty value
        /// keeps whatever base.Clone produced. The Title is cloned rather than shared, so editing
        /// the copy's Title leaves this one alone. The final as cast returns null if T is not
        /// compatible with PublishingPageLayout.
        /// </summary>
        public override T Clone<T>()
        {
            PublishingPageLayout clone = base.Clone<PublishingPageLayout>();

            if (!K2Field.IsNullOrEmpty(_title))
            {
                clone.Title = _title.Clone<K2Field>();
            }
            if (!string.IsNullOrEmpty(_pageLayout))
            {
                clone.PageLayout = _pageLayout;
            }
            if (!string.IsNullOrEmpty(_previewImageUrl))
            {
                clone.PreviewImageUrl = _previewImageUrl;
            }
            if (!string.IsNullOrEmpty(_serverRelativeUrl))
            {
                clone.ServerRelativeUrl = _serverRelativeUrl;
            }

            return clone as T;
        }
        #endregion
    }
}
