using SourceCode.Workflow.Design.Properties;
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{

    /// <summary>
    /// A class for holding the layout data for additional objects.
    /// </summary>
    /// <remarks></remarks>
    public class DocumentViewAdditionalObjectLayoutData : PersistableContainerObject
    {

        #region Fields
        /// <summary>
        /// Name is the lookup key used by the collection, compared without regard to case.
        /// </summary>
        private string _name;
        private string _data;
        private string _fontData;
        private bool _isImage;
        private bool _isAbove;
        private int _index;
        private double _tabIndent;
        #endregion

        #region Constructors

		/// <summary>
		/// CTOR
		/// </summary>
		/// <remarks></remarks>
        public DocumentViewAdditionalObjectLayoutData()
        {
            // Defaults apply whenever a property is missing from storage, because OnLoad only
            // overwrites what it finds.
            _name = "";
            _data = "";
            _fontData = "";
            _isImage = false;
            _isAbove = false;
            _index = 0;
            _tabIndent = 0;
        }

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="key"></param>
		/// <remarks></remarks>
        internal DocumentViewAdditionalObjectLayoutData(string key) : this()
        {
            // Only the name is taken from the key; every other value keeps its default.
            _name = key;
        }
        #endregion

        #region Base Overrides

		/// <summary>
		/// Override for loading of properties
		/// </summary>
		/// <param name="content"></param>
		/// <remarks></remarks>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Each value is read only when present, so older saved data without a property keeps
            // the constructor default.
            if (content.HasProperty("Name"))
            {
                _name = content.GetPropertyAsString("Name");
            }
            if (content.HasProperty("Data"))
            {
                _data = content.GetPropertyAsString("Data");
            }
            if (content.HasProperty("FontData"))
            {
                _fontData = content.GetPropertyAsString("FontData");
            }
            if (content.HasProperty("IsImage"))
            {
                _isImage = content.GetPropertyAsBoolean("IsImage");
            }
            if (content.HasProperty("IsAbove"))
            {
                _isAbove = content.GetPropertyAsBoolean("IsAbove");
            }
            if (content.HasProperty("TabIndent"))
            {
                _tabIndent = content.GetPropertyAsDouble("TabIndent");
            }
            if (content.HasProperty("Index"))
            {
                _index = content.GetPropertyAsInteger("Index");
            }
        }

		/// <summary>
		/// Override for onsave, saves all properties for this task
		/// </summary>
		/// <param name="content"></param>
		/// <remarks></remarks>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Empty strings are not written; on load they come back as the constructor default of
            // an empty string, so the round trip is lossless.
            if (!string.IsNullOrEmpty(_name))
            {
                content.SetProperty("Name", _name);
            }
            if (!string.IsNullOrEmpty(_data))
            {
                content.SetProperty("Data", _data);
            }
            if (!string.IsNullOrEmpty(_fontData))
            {
                content.SetProperty("FontData", _fontData);
            }
            // Flags and numbers are always written, even at their default values.
            content.SetProperty("IsImage", IsImage);
            content.SetProperty("TabIndent", TabIndent);
            content.SetProperty("IsAbove", IsAbove);
            content.SetProperty("Index", Index);
        }
        #endregion

        #region Public Properties


        /// <summary>
        /// Unlike the other setters this one assigns the field directly, so no property change
        /// notification is raised.
        /// </summary>
        public bool IsAbove
        {
            get { return _isAbove; }
            set { _isAbove = value; }
        }

		/// <summary>
		/// The Z-Order
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public int Index
        {
            get { return _index; }
            set { OnNotifyPropertyChanged("Index", ref _index, value); }
        }

		/// <summary>
		/// Determines if the stored Data is an image
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public bool IsImage
        {
            get { return _isImage; }
            set { OnNotifyPropertyChanged("IsImage", ref _isImage, value); }
        }

		/// <summary>
		/// The tab indent
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public double TabIndent
        {
            get { return _tabIndent; }
            set { OnNotifyPropertyChanged("TabIndent", ref _tabIndent, value); }
        }

		/// <summary>
		/// Stores any fonting information as a serialized FontInfo class
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string FontData
        {
            get { return _fontData; }
            set { OnNotifyPropertyChanged("FontData", ref _fontData, value); }
        }

		/// <summary>
		/// The data stored for this task
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string Data
        {
            get { return _data; }
            set { OnNotifyPropertyChanged("Data", ref _data, value); }
        }
        #endregion

        #region Internal Properties.        

		/// <summary>
		/// The view this instance rests on.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        internal DocumentView ParentView
        {
            // Throws InvalidCastException if the container is set to something that is not a
            // DocumentView.
            get { return (DocumentView) Container; }
            set { Container = (PersistableContainerObject)value; }
        }
        #endregion

		/// <summary>
		/// This tasks typed name
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged("Name", ref _name, value); } 
        }

		/// <summary>
		/// For Internal Use.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                if (ParentView != null)
                {
                    // Returns the view's activity layout list, not a list of additional objects.
                    return ParentView.ActivitiesLayoutData;
                }
                else { return null; }
            }
        }
    }
}
