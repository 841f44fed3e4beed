using System;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using System.Windows.Controls.Primitives;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    /// <summary>
    /// Includes event data that will be returned when the event wizard assembly has been loaded.
    /// </summary>
    public class EventWizardAssemblyLoadedEventArgs : EventArgs
    {
		private XDocument _document = null;
		private WizardContainer _wizardContainer = null;
		private Activity _activity = null;
		private Popup _wizardPopup = null;
    	private EventWizardAssembly _eventWizardAssembly = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventWizardAssemblyLoadedEventArgs"/> class.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="wizardContainer">The wizard container.</param>
        /// <param name="activity">The activity.</param>
        /// <param name="wizardPopup">The wizard popup.</param>
        /// <param name="eventWizardAssembly">The event wizard assembly.</param>
        public EventWizardAssemblyLoadedEventArgs(XDocument document, WizardContainer wizardContainer, Activity activity, Popup wizardPopup, EventWizardAssembly eventWizardAssembly)
        {
        	// All fields are fixed at construction, so handlers receive a snapshot of the load
        	// context.
        	_eventWizardAssembly = eventWizardAssembly;
        	_wizardPopup = wizardPopup;
            _document = document;
            _activity = activity;
            _wizardContainer = wizardContainer;
        }

        /// <summary>
        /// Gets the wizard popup.
        /// </summary>
        /// <value>The wizard popup.</value>
        public Popup WizardPopup { get { return _wizardPopup; } }
        
        /// <summary>
        /// Gets the activity.
        /// </summary>
        /// <value>The activity.</value>
        public Activity Activity { get { return _activity; } }
        
        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <value>The document.</value>
        public XDocument Document { get { return _document; } }
        
        /// <summary>
        /// Gets the wizard container.
        /// </summary>
        /// <value>The wizard container.</value>
        public WizardContainer WizardContainer { get { return _wizardContainer; } }

		/// <summary>
		/// Gets the EventWizardAssembly object that was loaded.
		/// </summary>
		/// <value>The event wizard assembly.</value>
    	public EventWizardAssembly EventWizardAssembly
    	{
			get { return _eventWizardAssembly;  }
		}
    }
}
