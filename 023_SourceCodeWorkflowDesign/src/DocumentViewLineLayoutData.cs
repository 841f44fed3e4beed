using SourceCode.Framework;
using SourceCode.Workflow.Design.Properties;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{

    /// <summary>
    /// A class containing task layout data for a given view.
    /// </summary>
    /// <remarks></remarks>
    public class DocumentViewLineLayoutData : PersistableContainerObject
    {

        #region Fields
        /// <summary>
        /// Never set or read in the code shown.
        /// </summary>
        private Dictionary<Event, string> _events;
        private string _inheritanceAreaHeading;
        private string _inheritanceAreaDescription;
        private string _startActivityAreaHeading;
        private string _startActivityAreaDescription;
        private string _finishActivityAreaHeading;
        private string _finishActivityAreaDescription;
        private string _name;
        #endregion

        #region Constructors

		/// <summary>
		/// CTOR
		/// </summary>
		/// <remarks></remarks>
        public DocumentViewLineLayoutData()
        {
            //The constructors use the Resource class, for resource names please see that class.
            _name = "";
            // Headings and descriptions start from the resource strings, so an unsaved line shows
            // the default texts.
            _startActivityAreaHeading = Resources.DocumentView_StartActivityAreaHeading;
            _startActivityAreaDescription = Resources.DocumentView_StartActivityAreaDescription;
            _finishActivityAreaHeading = Resources.DocumentView_FinishActivityAreaHeading;
            _finishActivityAreaDescription = Resources.DocumentView_FinishActivityAreaDescription;
            _inheritanceAreaHeading = Resources.DocumentView_InheritanceAreaHeading;
            _inheritanceAreaDescription = Resources.DocumentView_InheritanceAreaDescription;
        }

		/// <summary>
		/// Alternative Constructor
		/// </summary>
		/// <param name="line"></param>
		/// <remarks></remarks>
        internal DocumentViewLineLayoutData(Line line) : this()
        {
            //cannot make dependent on Event objects, as they will be changed
            _name = line.Name;
        }

        #endregion

        #region Protected Methods
		/// <summary>
		/// Sets all the properties from storage into the class.
		/// </summary>
		/// <param name="content"></param>
		/// <remarks></remarks>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Name"))
            {
                _name = content.GetPropertyAsString("Name");
            }
            if (content.HasProperty("StartActivityAreaHeading"))
            {
                _startActivityAreaHeading = content.GetPropertyAsString("StartActivityAreaHeading");
            }
            if (content.HasProperty("StartActivityAreaDescription"))
            {
                _startActivityAreaDescription = content.GetPropertyAsString("StartActivityAreaDescription");
            }
            if (content.HasProperty("FinishActivityAreaHeading"))
            {
                _finishActivityAreaHeading = content.GetPropertyAsString("FinishActivityAreaHeading");
            }
            if (content.HasProperty("FinishActivityAreaDescription"))
            {
                _finishActivityAreaDescription = content.GetPropertyAsString("FinishActivityAreaDescription");
            }
            if (content.HasProperty("InheritanceAreaHeading"))
            {
                _inheritanceAreaHeading = content.GetPropertyAsString("InheritanceAreaHeading");
            }
            if (content.HasProperty("InheritanceAreaDescription"))
            {
                _inheritanceAreaDescription = content.GetPropertyAsString("InheritanceAreaDescription");
            }
        }

		/// <summary>
		/// Set all the properties into the persisted object storage
		/// </summary>
		/// <param name="content"></param>
		/// <remarks></remarks>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Empty strings are not written, so a text the user cleared reverts to the resource
            // default on the next load.
            if (!string.IsNullOrEmpty(_name))
            {
                content.SetProperty("Name", _name);
            }
            if (!string.IsNullOrEmpty(_startActivityAreaHeading))
            {
                content.SetProperty("StartActivityAreaHeading", _startActivityAreaHeading);
            }
            if (!string.IsNullOrEmpty(_startActivityAreaDescription))
            {
                content.SetProperty("StartActivityAreaDescription", _startActivityAreaDescription);
            }
            if (!string.IsNullOrEmpty(_finishActivityAreaHeading))
            {
                content.SetProperty("FinishActivityAreaHeading", _finishActivityAreaHeading);
            }
            if (!string.IsNullOrEmpty(_finishActivityAreaDescription))
            {
                content.SetProperty("FinishActivityAreaDescription", _finishActivityAreaDescription);
            }
            if (!string.IsNullOrEmpty(_inheritanceAreaHeading))
            {
                content.SetProperty("InheritanceAreaHeading", _inheritanceAreaHeading);
            }
            if (!string.IsNullOrEmpty(_inheritanceAreaDescription))
            {
                content.SetProperty("InheritanceAreaDescription", _inheritanceAreaDescription);
            }
        }
        #endregion

        #region Public Properties.

		/// <summary>
		/// The typed heading of the inheritance region user has customized for the task. Otherwise, Null.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string InheritanceAreaHeading
        {
            get { return _inheritanceAreaHeading; }
            set { OnNotifyPropertyChanged("InheritanceAreaHeading", ref _inheritanceAreaHeading, value); }
        }

		/// <summary>
		/// The typed description of the rule region user has customized for the task. Otherwise, Null.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string InheritanceAreaDescription
        {
            get { return _inheritanceAreaDescription; }
            set { OnNotifyPropertyChanged("InheritanceAreaDescription", ref _inheritanceAreaDescription, value); }
        }

		/// <summary>
		/// The typed heading of the rule region user has customized for the task. Otherwise, Null.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string StartActivityAreaHeading
        {
            get { return _startActivityAreaHeading; }
            set { OnNotifyPropertyChanged("StartActivityAreaHeading", ref _startActivityAreaHeading, value); }
        }

		/// <summary>
		/// The typed description of the rule region user has customized for the task. Otherwise, Null.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string StartActivityAreaDescription
        {
            get { return _startActivityAreaDescription; }
            set { OnNotifyPropertyChanged("StartActivityAreaDescription", ref _startActivityAreaDescription, value); }
        }

		/// <summary>
		/// The typed heading of the Actions region user has customized for the task. Otherwise, Null.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string FinishActivityAreaHeading
        {
            get { return _finishActivityAreaHeading; }
            set { OnNotifyPropertyChanged("FinishActivityAreaHeading", ref _finishActivityAreaHeading, value); }
        }

		/// <summary>
		/// The typed description of the Actions region user has customized for the task. Otherwise, Null.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string FinishActivityAreaDescription
        {
            get { return _finishActivityAreaDescription; }
            set { OnNotifyPropertyChanged("FinishActivityAreaDescription", ref _finishActivityAreaDescription, value); }
        }
        #endregion
        #region Internal Properties.
	
        //This container's view.
        internal DocumentView ParentView
        {
            get { return (DocumentView) Container; }
            // No cast is applied on set, but the getter throws if the container is not a
            // DocumentView.
            set { Container = value; }
        }
        #endregion


		/// <summary>
		/// This task's typed name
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
                //gets the collection that contains this instance.
                if (ParentView != null)
                {
                    // Null when the item is not attached to a view.
                    return ParentView.LinesLayoutData;
                }
                else { return null; }
            }
        }
    }
}
