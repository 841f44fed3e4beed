/*
 * Downloads one plugin assembly in the background, loads it, and builds wizard, validator and
 * control instances from it by type name. The constructor reads the optional Initialize element
 * and starts the download. OnPluginLoaded then loads the bytes and either raises
 * EventWizardAssemblyLoaded at once or sets _mustLoad to defer it. The event needs both a loaded
 * assembly and a popup, so whichever of OnPluginLoaded, Load or SetWizardPopup completes that pair
 * raises it. OverrideLoadInfo swaps the document, container and activity that a pending raise will
 * carry, and the Create methods work only after a successful load.
 */
using System;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Reflection;
using System.Net;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public class EventWizardAssembly
    {
        private bool _isLoaded;
        private Assembly _assembly;
        private string _initializer;
        private XDocument _document;
        private WizardContainer _wizardContainer;
        private Activity _activity;
        private Popup _wizardPopup;
        private bool _hasSetWizardPopup;

        public event EventHandler<EventWizardAssemblyLoadedEventArgs> EventWizardAssemblyLoaded;

        public EventWizardAssembly(string file, XDocument document, WizardContainer wizardContainer, Activity activity)
            : base()
        {
            _wizardPopup = null;
            _activity = activity;
            _document = document;
            _wizardContainer = wizardContainer;

            // Takes the text of the root's Initialize child as the initializer type name, or an
            // empty string when there is none. Single throws when the root has more than one
            // Initialize child.
            _initializer = document.Root.Elements().Count((XElement tmp) => { return tmp.Name == "Initialize"; }) > 0 ?
                document.Root.Elements().Single((XElement tmp) => { return tmp.Name == "Initialize"; }).Value : string.Empty;

            // The file name is requested as a relative URI. OnPluginLoaded runs when the read
            // finishes, whether it succeeded or failed, and gets this instance as the user token.
            WebClient wc = new WebClient();
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(OnPluginLoaded);
            wc.OpenReadAsync(new Uri(file, UriKind.Relative), this);
        }

        private void OnPluginLoaded(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                AssemblyPart p = new System.Windows.AssemblyPart();
                // e.Result throws when the download failed, which sends control to the catch below
                // with e.Error set.
                _assembly = p.Load(e.Result);
                _isLoaded = true;
                // No popup has been supplied yet, so raising waits for SetWizardPopup. Because
                // _hasSetWizardPopup is also checked, a popup explicitly set to null still lets
                // the event be raised here, with a null popup.
                if (_wizardPopup == null && !_hasSetWizardPopup)
                {
                    _mustLoad = true;
                }
                else
                {
                    if (EventWizardAssemblyLoaded != null)
                    {
                        EventWizardAssemblyLoaded(this, new EventWizardAssemblyLoadedEventArgs(_document, _wizardContainer, _activity, _wizardPopup, this));
                    }
                    // The document and container are released once they have been handed to the
                    // event; the activity reference is kept.
                    _document = null;
                    _wizardContainer = null;
                }
            }
            catch (Exception ex)
            {
                // On any failure _isLoaded stays false, so the Create methods later refuse to
                // build instances. The message joins the exception text and the download error
                // details, separated by "\r".
                if (e.Error != null)
                {
                    Page.MainPage.ShowMessage(
                    Resources.Message_UnableToLoadPlugin + "\r" + ex.Message + "\r" +
                        e.Error.Message + "\r" + (e.Error.InnerException != null ? e.Error.InnerException.Message : ""),
                        false);
                }
                else
                {
                    Page.MainPage.ShowMessage(
                    Resources.Message_UnableToLoadPlugin + "\r" + ex.Message + "\r" +
                        e.Result + "\r" + (ex.InnerException != null ? ex.InnerException.Message : ""),
                        false);
                }
            }
        }

        public Assembly Assembly
        {
            get
            {
                return _assembly;
            }
        }

        public bool IsLoaded
        {
            get
            {
                return _isLoaded;
            }
        }

        /// <summary>
        /// Instantiates classToCreate from the loaded assembly by full type name, using its
        /// parameterless constructor. A type that is not found gives null and the first exception,
        /// a type of the wrong kind gives the second, and calling before a successful load gives
        /// the last one.
        /// </summary>
        public IEventWizardValidator CreateEnhancedValidator(string classToCreate)
        {
            if (_isLoaded)
            {
                object o = _assembly.CreateInstance(classToCreate);
                if (o == null)
                {
                    throw new Exception("Unable to create event wizard validator: \"" + classToCreate + "\"");
                }
                if (!(o is IEventWizardValidator))
                {
                    throw new Exception("Unable to create event wizard validator - class does not implement IEventWizardValidator: \"" + classToCreate + "\"");
                }
                return (o as IEventWizardValidator);
            }
            throw new Exception("Event wizard not yet loaded: \"" + classToCreate + "\"");
        }

        /// <summary>
        /// Unlike the other Create methods, this returns null instead of throwing when the assembly
        /// is not loaded, and also returns null when the type is missing. A type that is found but
        /// is not a UserControl makes the cast throw.
        /// </summary>
        public UserControl CreateEnhancedClass(string classToCreate)
        {
            if (_isLoaded)
            {
                return (UserControl)_assembly.CreateInstance(classToCreate);
            }
            return null;
        }

        /// <summary>
        /// Returns null when the document had no Initialize element, even after loading. Otherwise
        /// it builds the named type and requires it to implement IEventWizardControl, throwing when
        /// it is missing or of the wrong kind, or when the assembly is not loaded yet.
        /// </summary>
        public IEventWizardControl CreateEnhancedInitializer()
        {
            if (_isLoaded)
            {
                if (string.IsNullOrEmpty(_initializer))
                {
                    return null;
                }
                object o = _assembly.CreateInstance(_initializer);
                if (o == null)
                {
                    throw new Exception("Unable to create event wizard: \"" + _initializer + "\"");
                }
                if (!(o is IEventWizardControl))
                {
                    throw new Exception("Unable to create event wizard: \"" + _initializer + "\" -  class does not implement IEventWizardControl");
                }
                return (o as IEventWizardControl);
            }
            throw new Exception("Event wizard not yet loaded: \"" + _initializer + "\"");
        }

        /// <summary>
        /// Set when the assembly is ready but no popup exists to raise the event with;
        /// SetWizardPopup consumes and clears it.
        /// </summary>
        private bool _mustLoad;

        /// <summary>
        /// Does nothing while the download is still running, because OnPluginLoaded will later
        /// raise with the info held from the constructor or OverrideLoadInfo. Once loaded, it
        /// raises at once with these arguments when a popup exists, or stores them and defers to
        /// SetWizardPopup. It tests only _wizardPopup, so here a popup set to null still defers.
        /// </summary>
        internal void Load(XDocument document, WizardContainer wizardContainer, Activity activity)
        {
            if (_isLoaded)
            {
                if (_wizardPopup == null)
                {
                    _mustLoad = true;
                    _document = document;
                    _wizardContainer = wizardContainer;
                    _activity = activity;
                }
                else
                {
                    if (EventWizardAssemblyLoaded != null)
                    {
                        EventWizardAssemblyLoaded(this, new EventWizardAssemblyLoadedEventArgs(document, wizardContainer, activity, _wizardPopup, this));
                    }
                }
            }
        }

        /// <summary>
        /// Any deferred load is raised here with the popup just passed in. _mustLoad is cleared, so
        /// later calls do not raise the event again.
        /// </summary>
        internal void SetWizardPopup(Popup wizPopup)
        {
            _wizardPopup = wizPopup;
            // Records that a popup was supplied, even a null one, for the check in OnPluginLoaded.
            _hasSetWizardPopup = true;
            if (_mustLoad)
            {
                _mustLoad = false;
                if (EventWizardAssemblyLoaded != null)
                {
                    EventWizardAssemblyLoaded(this, new EventWizardAssemblyLoadedEventArgs(_document, _wizardContainer, _activity, wizPopup, this));
                }
            }
        }

        /// <summary>
        /// Replaces the data that a pending or deferred raise will carry. EventWizardManager calls
        /// this when an already known file is requested again.
        /// </summary>
        internal void OverrideLoadInfo(XDocument document, WizardContainer wizardContainer, Activity activity)
        {
            _activity = activity;
            _document = document;
            _wizardContainer = wizardContainer;
        }
    }
}
