using SourceCode.Framework;
using SourceCode.Workflow.Design.Properties;
using SourceCode.Workflow.Authoring;
using System.Collections.Generic;

namespace SourceCode.Workflow.Design
{

    /// <summary>
    /// A class containing event layout data for a given view.
    /// </summary>
	/// <remarks></remarks>
    public class DocumentViewEventLayoutData : PersistableContainerObject
    {

        #region Fields		
        private string _actionsAreaHeading;
        private string _inheritanceAreaHeading;
        private string _inheritanceAreaDescription;
        private string _actionsAreaDescription;
        private string _wizardAreaHeading;
        private string _wizardAreaDescription;
        private string _name;
        #endregion

        #region Constructors

		/// <summary>
		/// Ctor
		/// </summary>
		/// <remarks></remarks>
        public DocumentViewEventLayoutData()
        {
            //The constructors use the Resource class, for resource names please see that class.
            _name = "";
            // Resource defaults apply until stored values overwrite them in OnLoad.
            _actionsAreaHeading = Resources.DocumentView_ActionsAreaHeading;
            _actionsAreaDescription = Resources.DocumentView_ActionsAreaDescription;
            _wizardAreaHeading = Resources.DocumentView_WizardAreaHeading;
            _wizardAreaDescription = Resources.DocumentView_WizardAreaDescription;
            _inheritanceAreaHeading = Resources.DocumentView_InheritanceAreaHeading;
            _inheritanceAreaDescription = Resources.DocumentView_InheritanceAreaDescription;
        }

		/// <summary>
		/// Event Constructor
		/// </summary>
		/// <param name="event"></param>
		/// <remarks></remarks>
        internal DocumentViewEventLayoutData(Event @event) : this()
        {
            //cannot make dependent on Event objects, as they will be changed
            _name = @event.Name;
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

            //set properties if they exist.
            if (content.HasProperty("ActionsAreaHeading")) _actionsAreaHeading = content.GetPropertyAsString("ActionsAreaHeading");
            if (content.HasProperty("Name")) _name = content.GetPropertyAsString("Name");
            if (content.HasProperty("ActionsAreaDescription")) _actionsAreaDescription = content.GetPropertyAsString("ActionsAreaDescription");
            if (content.HasProperty("WizardAreaHeading")) _wizardAreaHeading = content.GetPropertyAsString("WizardAreaHeading");
            if (content.HasProperty("WizardAreaDescription")) _wizardAreaDescription = content.GetPropertyAsString("WizardAreaDescription");
            if (content.HasProperty("InheritanceAreaHeading")) _inheritanceAreaHeading = content.GetPropertyAsString("InheritanceAreaHeading");
            if (content.HasProperty("InheritanceAreaDescription")) _inheritanceAreaDescription = content.GetPropertyAsString("InheritanceAreaDescription");
        }


		/// <summary>
		/// Set all the properties into the persisted object storage
		/// </summary>
		/// <param name="content"></param>
		/// <remarks></remarks>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            //set properties if the contain data.
            if (!string.IsNullOrEmpty(_actionsAreaHeading)) content.SetProperty("ActionsAreaHeading", _actionsAreaHeading);
            if (!string.IsNullOrEmpty(_actionsAreaDescription)) content.SetProperty("ActionsAreaDescription", _actionsAreaDescription);
            if (!string.IsNullOrEmpty(_wizardAreaHeading)) content.SetProperty("WizardAreaHeading", _wizardAreaHeading);
            if (!string.IsNullOrEmpty(_wizardAreaDescription)) content.SetProperty("WizardAreaDescription", _wizardAreaDescription);
            // Empty texts are skipped, so a cleared text returns to its resource default after
            // reload.
            if (!string.IsNullOrEmpty(_name)) content.SetProperty("Name", _name);
            if (!string.IsNullOrEmpty(_inheritanceAreaHeading)) content.SetProperty("InheritanceAreaHeading", _inheritanceAreaHeading);
            // Written without the empty check used for the other texts, so an empty or null
            // description is still stored.
            content.SetProperty("InheritanceAreaDescription", _inheritanceAreaDescription);
        }
        #endregion

        #region Public Properties		

		/// <summary>
		/// The typed heading of the Actions region user has customized for the task. Otherwise, Null.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string ActionsAreaHeading
        {
            get { return _actionsAreaHeading; }
            set { OnNotifyPropertyChanged("ActionsAreaHeading", ref _actionsAreaHeading, value); }
        }

		/// <summary>
		/// The typed heading of the Inheritance region user has customized for the task. Otherwise, Null.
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
		/// The typed description of the Inheritance region user has customized for the task. Otherwise, Null.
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
		/// The typed description of the Actions region user has customized for the task. Otherwise, Null.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string ActionsAreaDescription
        {
            get { return _actionsAreaDescription; }
            set { OnNotifyPropertyChanged("ActionsAreaDescription", ref _actionsAreaDescription, value); }
        }

		/// <summary>
		/// The typed heading of the Redirect region user has customized for the task. Otherwise, Null.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string WizardAreaHeading
        {
            get { return _wizardAreaHeading; }
            set { OnNotifyPropertyChanged("WizardAreaHeading", ref _wizardAreaHeading, value); }
        }

		/// <summary>
		/// The typed description of the Redirect region user has customized for the task. Otherwise, Null.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        public string WizardAreaDescription
        {
            get { return _wizardAreaDescription; }
            set { OnNotifyPropertyChanged("WizardAreaDescription", ref _wizardAreaDescription, value); }
        }
        #endregion
        #region Internal Properties.
	
		/// <summary>
		/// This task layout data's task layout data collection.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
        internal DocumentViewActivityLayoutData ParentContainer
        {
            // The container is an activity layout, not a view; the cast throws for any other
            // container type.
            get { return (DocumentViewActivityLayoutData) Container; }
            set { Container = value; }
        }
        #endregion


		/// <summary>
		/// This Event's Typed name.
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
                if (ParentContainer != null)
                {
                    // Null when the item is not attached to an activity layout.
                    return ParentContainer.EventsLayoutData;
                }
                else { return null; }
            }
        }
	}
}
