using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Diagnostics;
using System.Windows;
using System.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    /// <summary>
    /// Strongly typed collection of EventWizardAssembly objects.
    /// </summary>
    public class EventWizardAssemblyList
    {
        /// <summary>
        /// List of EventWizardAssembly objects.
        /// </summary>
        private List<EventWizardAssembly> _assemblies;

        /// <summary>
        /// List of EventWizardAssemblyLoadedEventArgs objects.
        /// </summary>
        private List<EventWizardAssemblyLoadedEventArgs> _loadedEvents;
		
        /// <summary>
        /// EventWizardAssemblyLoadedEventArgs objects representing the lastloaded wizard.
        /// </summary>
		private EventWizardAssemblyLoadedEventArgs LastLoadedEventArgs;

		///<summary>
		/// Raised when all asseblies specified in the EventWizard have been loaded.
		///</summary>
		public event EventHandler AllAssembliesLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventWizardAssemblyList"/> class.
        /// </summary>
        public EventWizardAssemblyList()
        {
            _assemblies = new List<EventWizardAssembly>();
            _loadedEvents = new List<EventWizardAssemblyLoadedEventArgs>();
        }

        /// <summary>
        /// Adds the specified event wizard assembly to the collection.
        /// </summary>
		/// <param name="eventWizardAssembly">event wizard assembly object to be loaded.</param>
        internal void Add(EventWizardAssembly eventWizardAssembly)
        {
            // The list subscribes to each added assembly so it can count completions. Adding an
            // assembly during a load changes the target count.
            eventWizardAssembly.EventWizardAssemblyLoaded += new EventHandler<EventWizardAssemblyLoadedEventArgs>(eventWizardAssembly_EventWizardAssemblyLoaded);
            _assemblies.Add(eventWizardAssembly);
        }

        /// <summary>
        /// Triggered when an event wizard assembly has finished loading.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Event data for the event.</param>
        private void eventWizardAssembly_EventWizardAssemblyLoaded(object sender, EventWizardAssemblyLoadedEventArgs e)
        {
            _loadedEvents.Add(e);
			// This relies on each assembly reporting exactly once per load. A duplicate report
			// could fire the event early, and once the lists are cleared, later reports would
			// count toward the next batch.
			if(_loadedEvents.Count == _assemblies.Count)
            {
				// Handlers must read MainAssemblyLoadedEventArgs and AssemblyLoadedEventArgs here,
				// because both lists are cleared right after.
				if (AllAssembliesLoaded != null)
					AllAssembliesLoaded(this, EventArgs.Empty);

				// clear events
				_loadedEvents.Clear();

            	// unsubscribe from events
            	foreach (EventWizardAssembly assembly in _assemblies)
            	    assembly.EventWizardAssemblyLoaded -= new EventHandler<EventWizardAssemblyLoadedEventArgs>(eventWizardAssembly_EventWizardAssemblyLoaded);
				
				// Emptying the list ends any Load or SetWizardPopup loop in progress through its
				// Count check.
				_assemblies.Clear();
            }
        }

        /// <summary>
        /// Gets the main assembly that was loaded.
        /// </summary>
        /// <value>The main assembly.</value>
        public EventWizardAssemblyLoadedEventArgs MainAssemblyLoadedEventArgs
        {
			get
			{ 
				// locate the last loaded event arg for the main assembly
				foreach (EventWizardAssemblyLoadedEventArgs args in _loadedEvents)
				{
					// The main assembly is taken to be the one added last. If the list is empty,
					// this indexing throws, but only when there are loaded events to loop over.
					if (args.EventWizardAssembly == _assemblies[_assemblies.Count - 1])
					{
						return args;
					}
				}
				// Null is returned when the main assembly has not reported yet.
				return null;
			}
        }

        /// <summary>
        /// Gets the assembly loaded event args.
        /// </summary>
        /// <value>The assembly loaded event args.</value>
        public List<EventWizardAssemblyLoadedEventArgs> AssemblyLoadedEventArgs
        {
            get { return _loadedEvents; }
        }

        /// <summary>
        /// Gets the assemblies.
        /// </summary>
        /// <value>The assemblies.</value>
        public List<EventWizardAssembly> Assemblies
        {
            get { return _assemblies; }
        }

        /// <summary>
        /// Loads the specified doc.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="wizardContainer">The wizard container.</param>
        /// <param name="activity">The activity.</param>
        internal void Load(XDocument doc, WizardContainer wizardContainer, Activity activity)
        {
			foreach (EventWizardAssembly assem in _assemblies)
			{
				assem.Load(doc, wizardContainer, activity);
				// A synchronous load can complete the whole batch and clear _assemblies inside
				// this loop. Stopping here avoids iterating a list that has been modified.
				if (_assemblies.Count == 0)
					break;
			}
        }

        /// <summary>
        /// Sets the wizard popup.
        /// </summary>
        /// <param name="wizPopup">The wiz popup.</param>
        internal void SetWizardPopup(System.Windows.Controls.Primitives.Popup wizPopup)
        {
            foreach (EventWizardAssembly assem in _assemblies)
            {
                assem.SetWizardPopup(wizPopup);
                // Same guard as in Load, in case setting the popup triggers completion and clears
                // the list.
                if (_assemblies.Count == 0)
                    break;
            }
        }
    }
}
