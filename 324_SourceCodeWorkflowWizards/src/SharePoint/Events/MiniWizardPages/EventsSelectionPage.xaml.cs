/*
 * Shows one checkbox per SharePoint event name that fits the current item's event source type, and
 * stores the checked names as a comma-separated string on the events definition's current item.
 * Each activation rebuilds the panel from enum names and then re-checks the names already saved.
 * Validation fails when no box is checked and otherwise writes the selection back; deactivation
 * saves nothing. Two ribbon items check or clear every box, and every panel loop expects each
 * child to be an SPK2CheckBox whose first child is a CheckBox.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

using SourceCode.SharePoint.WebServices;
using SourceCode.SpecialGUID;
using SourceCode.Workflow.Common.SharePoint.Events;
using SourceCode.Framework;
using SourceCode.Framework.ServiceManagement;

using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.VisualDesigners.CustomControls;
using SourceCode.Workflow.SharePoint.Common;


namespace SourceCode.Workflow.Wizards.SharePoint.Events.MiniWizardPages
{
    #region Partial Class EventsSelectionPage

    public partial class EventsSelectionPage : WizardPage
    {
        #region Private members

        /// <summary>
        /// Cache behind PropertyWizard; it is returned on its own only when Wizard is null and a
        /// value was assigned through the setter.
        /// </summary>
        private PropertyWizard _propertyWizard;
        private WizardData _wizardData;

        private ResManager _resMngr;

        /// <summary>
        /// Created once by SetupRibbon; a non-null _k2Ribbon is what stops later activations from
        /// adding a second ribbon.
        /// </summary>
        private K2Ribbon _k2Ribbon;
        private K2RibbonItem _selectAll;
        private K2RibbonItem _deselectAll;

        #endregion

        #region Public Properties
        /// <summary>
        /// Null whenever DataObject is not an EventsPropertyWizardDefinition; the load, save and
        /// fill methods dereference it without a check, so they need that type.
        /// </summary>
        private EventsPropertyWizardDefinition PropertyWizardDefinition
        {
            get
            {
                return this.DataObject as EventsPropertyWizardDefinition;
            }
        }

        /// <summary>
        /// Prefers the host Wizard, casting and re-caching it on every read, and falls back to the
        /// cached value only when Wizard is null; with neither it throws. A non-null Wizard that is
        /// not a PropertyWizard makes the cast throw InvalidCastException.
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            get
            {
                if (this._propertyWizard == null && this.Wizard == null)
                {
                    throw new NullReferenceException("PropertyWizard cannot be null.");
                }

                if (this.Wizard != null)
                {
                    this._propertyWizard = (PropertyWizard)this.Wizard;
                }
                return this._propertyWizard;
            }
            set
            {
                this._propertyWizard = value;
            }
        }
        public WizardData WizardData
        {
            get { return this._wizardData; }
            set { this._wizardData = value; }
        }

        /// <summary>
        /// Created on first use for the events resource set and disposed with the page.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (this._resMngr == null)
                {
                    this._resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources");
                }
                return this._resMngr;
            }
        }
        /// <summary>
        /// Read fresh on each access, so each checkbox label follows the thread's UI culture at the
        /// moment the box is built.
        /// </summary>
        public CultureInfo CI
        {
            get
            {
                return System.Threading.Thread.CurrentThread.CurrentUICulture;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Only the help index and wizard data are set here; page content waits for
        /// OnSetPluginContext or OnActivate, which need DataObject.
        /// </summary>
        public EventsSelectionPage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            this.InitializeComponent();
            this.PageHelpIndex = "03004";
            this._wizardData = wizardData;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Both the plugin-context hook and activation run the full rebuild, so the panel is
        /// refilled and reloaded each time either fires.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            this.InitializePageContent();
        }

        protected override bool OnActivate()
        {
            this.InitializePageContent();
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// The error is shown against FieldScroller and the page stays; SaveData runs only after
        /// the check passes.
        /// </summary>
        protected override bool OnValidate()
        {
            //Check if any of the checkboxes are checked
            if (!this.HasItemChecked())
            {
                this.ShowK2Error(this.FieldScroller, EventsResources.errorNoEventsSelected);
                return false;
            }
            else
            {
                this.SaveData();
                return true;
            }
        }

        #endregion

        #region Public Methods

        #region BindElements

        /// <summary>
        /// Backing field rewritten on every read of Events; it keeps no state between reads.
        /// </summary>
        private string _events = string.Empty;

        /// <summary>
        /// Rebuilt from the current checkbox states on each read, in panel order. With boxes named
        /// X and Y both checked, the loop yields "X, Y, " and the trim gives "X, Y"; with none
        /// checked the result is an empty string.
        /// </summary>
        public string Events
        {
            get
            {
                _events = string.Empty;
                for (int i = 0; i < pnlSPEvents.Children.Count; i++)
                {
                    var c = (pnlSPEvents.Children[i] as Grid).Children[0] as CheckBox;
                    if (c.IsChecked == true)
                    {
                        SPK2CheckBox s = pnlSPEvents.Children[i] as Grid as SPK2CheckBox;
                        _events += s.Name.ToString() + ", ";
                    }
                }

                //Remove trailing ", " in string
                if (_events.Length > 0)
                {
                    // Drops the final separator, which is two characters: a comma and a space.
                    _events = _events.Substring(0, _events.Length - 2);
                }

                return _events;
            }
        }

        #endregion
        #endregion

        #region Private methods
        #region Load and Save Methods

        /// <summary>
        /// Matches saved names against box Names after trimming, so the ", " separator written by
        /// Events splits back cleanly. It only ever checks boxes and never clears one, relying on
        /// FillPanelWithEvents having just replaced them; saved names with no matching box are
        /// ignored.
        /// </summary>
        private void LoadData()
        {
            string[] evArr = this.PropertyWizardDefinition.CurrentItem.SelectedEvents.Split(new char[] { ',' });
            // An empty saved string splits into one empty entry; this test skips the loop in that
            // case.
            if (this.PropertyWizardDefinition.CurrentItem.SelectedEvents.Length > 0)
            {
                foreach (string ev in evArr)
                {
                    for (int i = 0; i < pnlSPEvents.Children.Count; i++)
                    {
                        var c = (pnlSPEvents.Children[i] as Grid).Children[0] as CheckBox;
                        SPK2CheckBox s = pnlSPEvents.Children[i] as Grid as SPK2CheckBox;
                        if (ev.Trim() == s.Name.ToString())
                        {
                            c.IsChecked = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes only when at least one box is checked; with nothing checked the stored selection
        /// is left unchanged.
        /// </summary>
        private void SaveData()
        {
            if (this.Events.Length > 0)
            {
                this.PropertyWizardDefinition.CurrentItem.SelectedEvents = this.Events;
            }
        }

        #endregion
        #region Initialize Content

        /// <summary>
        /// Order matters: resources first, then the ribbon once, then the panel refill, and
        /// LoadData last, because it needs the new boxes to exist.
        /// </summary>
        private void InitializePageContent()
        {
            this.InitializeResources();
            // The ribbon is added to EventsRibbon once and reused on later activations.
            if (this._k2Ribbon == null)
            {
                this.SetupRibbon();
            }
            this.FillPanelWithEvents();
            this.LoadData();
        }
        private void InitializeResources()
        {
            this.ResMngr.InitializeResources(this);
        }

        /// <summary>
        /// Every previous box is cleared before refilling. The tab index counts only added boxes,
        /// so it stays contiguous from 0 even when a name is skipped. Web and List sources use
        /// their own enums, ListItem, BlogPost and DocumentLibrary share ListItemEvents, and any
        /// other source type leaves the panel empty, which makes validation fail.
        /// </summary>
        private void FillPanelWithEvents()
        {
            int i = 0;
                pnlSPEvents.Children.Clear();
                    switch (PropertyWizardDefinition.CurrentItem.EventSourceType)
                    {
                        case SourceCode.SharePoint.WebServices.K2SPObjectType.Web:
                            foreach (string s in System.Enum.GetNames(typeof(WebEvents)))
                            {
                                this.AddCheckBoxToPanel(s, i);
                                i += 1;
                            }
                            break;
                        case SourceCode.SharePoint.WebServices.K2SPObjectType.List:
                            foreach (string s in System.Enum.GetNames(typeof(ListEvents)))
                            {
                                this.AddCheckBoxToPanel(s, i);
                                i += 1;
                            }
                            break;
                        case SourceCode.SharePoint.WebServices.K2SPObjectType.ListItem:
                            foreach (string s in System.Enum.GetNames(typeof(ListItemEvents)))
                            {
                                this.AddCheckBoxToPanel(s, i);
                                i += 1;
                            }
                            break;
                        case SourceCode.SharePoint.WebServices.K2SPObjectType.BlogPost:
                            foreach (string s in System.Enum.GetNames(typeof(ListItemEvents)))
                            {
                                // Blog posts leave out the ContextEvent name; the lowercased
                                // comparison skips it in any casing.
                                if (s.ToLower() != "contextevent")
                                {
                                    this.AddCheckBoxToPanel(s, i);
                                    i += 1;
                                }
                            }
                            break;
                        case SourceCode.SharePoint.WebServices.K2SPObjectType.DocumentLibrary:
                            foreach (string s in System.Enum.GetNames(typeof(ListItemEvents)))
                            {
                                this.AddCheckBoxToPanel(s, i);
                                i += 1;
                            }
                            break;
                        default:
                            break;
                    }
        }
        /// <summary>
        /// Adds Select All, a separator and Deselect All in that order, then attaches the ribbon to
        /// EventsRibbon; Dispose later unhooks the two click handlers.
        /// </summary>
        private void SetupRibbon()
        {
            //Init the ribbon
            this._k2Ribbon = new K2Ribbon();

            //ItemA Select All
            string text = String.Empty;
            text = EventsResources.labelSelectAll;

            this._selectAll = new K2RibbonItem();
            this._selectAll.Header = text;
            this._selectAll.Click += new RoutedEventHandler(_selectAll_Click);

            this._k2Ribbon.Items.Add(this._selectAll);

            K2RibbonSeperator seperator = new K2RibbonSeperator();
            this._k2Ribbon.Items.Add(seperator);

            //ItemB Deselect All            
            text = EventsResources.labelDeselectAll;

            this._deselectAll = new K2RibbonItem();
            this._deselectAll.Header = text;
            this._deselectAll.Click += new RoutedEventHandler(_deselectAll_Click);

            this._k2Ribbon.Items.Add(this._deselectAll);

            this.EventsRibbon.Children.Add(this._k2Ribbon);
        }

        /// <summary>
        /// Resource keys are built from the event name: for a name X the label key is "labelX" and
        /// the description key is "labelXDescription", both looked up in the current UI culture.
        /// The same tab index is passed for both numeric arguments.
        /// </summary>
        private void AddCheckBoxToPanel(string spEvent, int tabIndex)
        {
            SPK2CheckBox cb = new SPK2CheckBox(spEvent, this.ResMngr.GetString("label" + spEvent, CI), 
                                               this.ResMngr.GetString("label" + spEvent + "Description", CI),tabIndex, tabIndex);

            pnlSPEvents.Children.Add(cb);
        }

        /// <summary>
        /// Stops at the first checked box; an empty panel returns false.
        /// </summary>
        private bool HasItemChecked()
        {
            for (int i = 0; i < pnlSPEvents.Children.Count; i++)
            {
                var c = (pnlSPEvents.Children[i] as Grid).Children[0] as CheckBox;
                if (c.IsChecked == true)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
        #endregion

        #region EventHandlers

        /// <summary>
        /// Only checkbox states change here; nothing reaches the definition until validation.
        /// </summary>
        private void _selectAll_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < pnlSPEvents.Children.Count; i++)
            {
                var c = (pnlSPEvents.Children[i] as Grid).Children[0] as CheckBox;
                c.IsChecked = true;
            }
        }

        private void _deselectAll_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < pnlSPEvents.Children.Count; i++)
            {
                var c = (pnlSPEvents.Children[i] as Grid).Children[0] as CheckBox;
                c.IsChecked = false;
            }
        }

        #endregion

        #region IDispose

        /// <summary>
        /// Handlers are removed with new delegate instances, which works because delegates compare
        /// equal by target and method. Named XAML elements and cached members are released, and the
        /// nulling after this block runs on either dispose path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._selectAll != null)
                {
                    this._selectAll.Click -= new RoutedEventHandler(_selectAll_Click);
                    this._selectAll.Dispose();
                    this._selectAll = null;
                }
                if (this._deselectAll != null)
                {
                    this._deselectAll.Click -= new RoutedEventHandler(_deselectAll_Click);
                    this._deselectAll.Dispose();
                    this._deselectAll = null;
                }
                if (this._resMngr != null)
                {
                    this._resMngr.Dispose();
                }
                this.EventsRibbon = null;
                this.FieldScroller = null;
                this.canEvents = null;
                this.gridMain = null;
                this.pnlSPEvents = null;
                this.pageEventsSelection = null;
            }
            this._k2Ribbon = null;
            this._wizardData = null;
            this._resMngr = null;
            this._propertyWizard = null;

            base.Dispose(disposing);
        }

        #endregion                
    }
    #endregion
}
