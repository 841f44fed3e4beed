/*
 * Builds and drives the six pages of a SharePoint list-and-library property wizard for one event,
 * using the event, property wizard and shared wizard data passed to the constructor.
 * InitializePages creates the pages and appends them to the wizard in a fixed order, and the
 * index-based code later on relies on that order. InitializePagesForDisplay hides the pages from
 * index 3 onward and then shows the detail and finish pages that fit the selected action and list
 * template type. NavPages turns a requested move into the page actually shown, skipping disabled
 * pages. Dispose releases the pages and the wizard data.
 */
using System;
using System.Windows;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.Common.SharePoint.ListsAndLibraries;
using SourceCode.Workflow.Design.SharePoint.ListsAndLibraries;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries
{
    public class ListsAndLibrariesCommon : IDisposable
    {
        #region Objects
        private readonly ListAndLibraryEvent _event;
        private readonly ListAndLibraryEventItem _eventItem;
        private readonly ListAndLibraryPropertyWizardDefinition _propertyWizardDefintion;
        private readonly PropertyWizard _propertyWizard;
        private readonly WizardData _wizardData;

        // Wizard Pages
        private WelcomePage _welcomePage;
        private ActionSelectionPage _actionSelectionPage;
        private SettingsPage _settingsPage;
        private StdDetailsPage _stdDetailsPage;
        private AdvDetailsPage _advDetailsPage;
        private FinishPage _summaryPage;
        #endregion

        #region Constructor
        public ListsAndLibrariesCommon(ListAndLibraryEvent evnt, ListAndLibraryPropertyWizardDefinition propertyWizardDefinition, PropertyWizard wizard, WizardData wizardData)
        {
            _event = evnt;
            _eventItem = _event.EventItem;
            _propertyWizardDefintion = propertyWizardDefinition;
            _propertyWizard = wizard;
            _wizardData = wizardData;
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization; passing
        /// false skips the page cleanup.
        /// </summary>
        ~ListsAndLibrariesCommon()
        {
            Dispose(false);
            _isDisposed = true;
        }
        #endregion

        /// <summary>
        /// Requires InstantiatePages to have run first, or these fields are null; the welcome,
        /// action selection and finish pages hold nothing to clear.
        /// </summary>
        public void ClearWizardPageData()
        {
            _settingsPage.ClearData();
            _stdDetailsPage.ClearData();
            _advDetailsPage.ClearData();
        }

        public void InitializePages(Boolean setStartupPage)
        {
            InstantiatePages();

            // add pages to the wizard
            AddPagesToWizard();

            // set the startup page if the wizard mode is not EditOneClass
            // no need to do this if we are editing from canvas
            if (setStartupPage && _propertyWizard.WizardMode != WizardModes.EditOneClass)
            {
                _propertyWizard.StartupPage = _actionSelectionPage;
            }
        }

        /// <summary>
        /// The action selection page gets this instance through a property and the standard details
        /// page through its constructor, so both can reach it; every data page shares the same
        /// event and wizard data.
        /// </summary>
        public void InstantiatePages()
        {
            _welcomePage = new WelcomePage();
            _actionSelectionPage = new ActionSelectionPage(_event, _wizardData);
            _actionSelectionPage.ListsAndLibrariesCommon = this;
            _settingsPage = new SettingsPage(_event, _wizardData);
            _stdDetailsPage = new StdDetailsPage(_event, _wizardData, this);
            _advDetailsPage = new AdvDetailsPage(_event, _wizardData);
            _summaryPage = new FinishPage();
        }

        /// <summary>
        /// The order fixes the indices: 0 welcome, 1 action selection, 2 settings, 3 standard
        /// details, 4 advanced details, 5 finish. DisableAndHideAllPages and NavPages both depend
        /// on these positions.
        /// </summary>
        private void AddPagesToWizard()
        {
            _propertyWizard.Pages.Add(_welcomePage);
            _propertyWizard.Pages.Add(_actionSelectionPage);
            _propertyWizard.Pages.Add(_settingsPage);
            _propertyWizard.Pages.Add(_stdDetailsPage);
            _propertyWizard.Pages.Add(_advDetailsPage);
            _propertyWizard.Pages.Add(_summaryPage);
        }

        /// <summary>
        /// Returns the page the wizard should show for a requested move; page starts as the
        /// original request and is replaced only by the cases below.
        /// </summary>
        public WizardPage NavPages(WizardPage destinationPage, Direction direction)
        {
            // used by the custom navigation in the PropertyWizard
            try
            {
                WizardPage page = destinationPage;
                // Going from standard details straight to finish is rerouted through advanced
                // details whenever that page is enabled.
                if (destinationPage.GetType().Equals(typeof(FinishPage)) && _propertyWizard.CurrentPage.GetType().Equals(typeof(StdDetailsPage)) && _advDetailsPage.Enabled)
                {
                    destinationPage = _advDetailsPage;
                }

                if (direction == Direction.Forward)
                {
                    // Handles a one-step move forward. Example: current index 3, destination index
                    // 4 disabled; the loop checks 4, then 5, and returns the finish page. If no
                    // later page is enabled, page stays as the original destination.
                    if (_propertyWizard.CurrentPageIndex + 1 == GetPageIndex(destinationPage))
                    {
                        // true if next page
                        if (destinationPage.IsEnabled)
                        {
                            // is page enabled
                            page = destinationPage;
                        }
                        else
                        {
                            // move to the next enabled page
                            for (int i = _propertyWizard.CurrentPageIndex + 1; i < _propertyWizard.Pages.Count; i++)
                            {
                                // find the first enabled page moving forward
                                if (_propertyWizard.Pages[i].IsEnabled)
                                {
                                    page = _propertyWizard.Pages[i];
                                    break;
                                }
                            }
                        }
                    }
                    else 
                    { 
                        // A jump of more than one page is allowed only onto an enabled page;
                        // otherwise the wizard stays where it is.
                        if (destinationPage.IsEnabled)
                        {
                            page = destinationPage;
                        }
                        else
                        {
                            page = _propertyWizard.CurrentPage;
                        }
                    }
                }
                else if (direction == Direction.Backward)
                {
                    // Handles a one-step move back. Example: current index 5, destination index 4
                    // disabled; the loop checks 4, then 3, and returns standard details. An
                    // enabled previous page is kept through the value set at the top.
                    if (_propertyWizard.CurrentPageIndex - 1 == GetPageIndex(destinationPage))
                    {
                        // true if previous page
                        if (!destinationPage.IsEnabled)
                        {
                            // move to the previous enabled page
                            for (int i = _propertyWizard.CurrentPageIndex - 1; i >= 0; i--)
                            {
                                // find the first enabled page moving backward
                                if (_propertyWizard.Pages[i].IsEnabled)
                                {
                                    page = _propertyWizard.Pages[i];
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (destinationPage.IsEnabled)
                        {
                            page = destinationPage;
                        }
                        else
                        {
                            page = _propertyWizard.CurrentPage;
                        }
                    }
                }
                return page;
            }
            catch
            {
                // Any exception, such as a null destination, sends the wizard back to its first
                // page.
                return _propertyWizard.Pages[0];
            }
        }

        /// <summary>
        /// Matches by reference and returns -1 when the page is not in the wizard, so the adjacency
        /// checks in NavPages fall through to their jump branches.
        /// </summary>
        private Int32 GetPageIndex(WizardPage page)
        {
            for (Int32 i = 0; i < _propertyWizard.Pages.Count; i++)
            {
                if (page == _propertyWizard.Pages[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private void DisableAndHideAllPages()
        {
            // Starts at 3, so the welcome, action selection and settings pages keep their own
            // state.
            for (Int32 i = 3; i < _propertyWizard.Pages.Count; i++)
            {
                _propertyWizard.Pages[i].Enabled = false;
                _propertyWizard.Pages[i].Visible = false;
            }
        }
        
        /// <summary>
        /// Requires the event's WizardDefinition to be a ListAndLibraryWizardDefinition; the as
        /// cast gives null otherwise and the next check throws.
        /// </summary>
        public void InitializePagesForDisplay()
        {
            // toggle pages for display
            ListAndLibraryWizardDefinition wizardDefinition = _event.WizardDefinition as ListAndLibraryWizardDefinition;
            DisableAndHideAllPages();

            // Any action other than Event needs the standard details page.
            if (!wizardDefinition.SelectedAction.Equals(ActionTypes.Event))
            {
                _stdDetailsPage.Enabled = true;
                _stdDetailsPage.Visible = true;

                // An empty template type leaves advanced details hidden; a non-empty value that is
                // not a K2SPListTemplateType name makes Enum.Parse throw.
                if (_event.EventItem.SPListTemplateType.DesignTimeValue != String.Empty)
                {
                    // Only a document library template enables the advanced details page.
                    if (((K2SPListTemplateType)Enum.Parse(typeof(K2SPListTemplateType), _event.EventItem.SPListTemplateType.DesignTimeValue)).Equals(K2SPListTemplateType.DocumentLibrary))
                    {
                        _advDetailsPage.Enabled = true;
                        _advDetailsPage.Visible = true;
                    }
                }
            }

            // The finish page is shown on every path, even when the Event action leaves both
            // detail pages hidden.
            _summaryPage.Enabled = true;
            _summaryPage.Visible = true;
        }

        public void ToggleActionSelectionPageItems()
        {
            _actionSelectionPage.ToggleActionSelectorItems();
        }

        /// <summary>
        /// Initializes only the pages currently enabled, so calling it after
        /// InitializePagesForDisplay limits the work to the pages the selected action uses; the
        /// advanced page uses InitScreen rather than InitPage.
        /// </summary>
        public void InitPagesForDisplay()
        {
            if (_settingsPage.Enabled)
            {
                _settingsPage.InitPage();
            }

            if (_stdDetailsPage.Enabled)
            {
                _stdDetailsPage.InitPage();
            }

            if (_advDetailsPage.Enabled)
            {
                _advDetailsPage.InitScreen();
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Set by both Dispose and the finalizer, and read by Dispose to stop a second cleanup.
        /// </summary>
        Boolean _isDisposed;

        /// <summary>
        /// Disposes of resources
        /// </summary>
        public void Dispose()
        {
            // only dispose once!
            if (_isDisposed)
            {
                return;
            }

            Dispose(true);
            // The full cleanup is done, so the finalizer must not run it again.
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Free up any resources
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            // Pages are disposed and set to null only on the explicit path; each null check skips
            // pages that were never created.
            if (disposing)
            {
                // Clean up any managed resources
                if (_welcomePage != null)
                {
                    _welcomePage.Dispose();
                    _welcomePage = null;
                }

                if (_actionSelectionPage != null)
                {
                    _actionSelectionPage.Dispose();
                    _actionSelectionPage = null;
                }

                if (_settingsPage != null)
                {
                    _settingsPage.Dispose();
                    _settingsPage = null;
                }

                if (_stdDetailsPage != null)
                {
                    _stdDetailsPage.Dispose();
                    _stdDetailsPage = null;
                }

                if (_advDetailsPage != null)
                {
                    _advDetailsPage.Dispose();
                    _advDetailsPage = null;
                }

                if (_summaryPage != null)
                {
                    _summaryPage.Dispose();
                    _summaryPage = null;
                }
            }

            // Runs on both paths, including from the finalizer; the field is readonly and is not
            // set to null, and the data pages were given this same instance.
            if (_wizardData != null)
            {
                _wizardData.Dispose();
            }
        }

        /// <summary>
        /// Gets whether the object has been disposed
        /// </summary>
        public Boolean IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        #endregion
    }
}
