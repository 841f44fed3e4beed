/*
 * Shows the standard ASP.NET layouts in a list and writes the chosen layout name into the K2Field
 * given to the constructor. LoadData runs on activation and when the plugin context is set. It
 * fills the list and preselects the entry whose name matches the field's design-time value,
 * falling back to the first entry. On deactivation or validation, SaveData replaces the field's
 * parts with one value part that holds the selected name. Page resources are bound once during
 * initialization through a resource manager that is created lazily.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Design;


namespace SourceCode.Workflow.Wizards.SharePoint  
{
    /// <summary>
    /// Interaction logic for LayoutSelectionPage.xaml
    /// </summary>
    public partial class LayoutSelectionPage : WizardPage
    {
        #region class level
        /// <summary>
        /// Stays null until ResMngr is first read, then is reused.
        /// </summary>
        private ResManager _resMngr;
        /// <summary>
        /// Field that receives the chosen layout name; LoadData reads its DesignTimeValue and
        /// SaveData overwrites its parts.
        /// </summary>
        private K2Field _layout;
        #endregion

        #region public Properties
       public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {

                    // Created on first access only, so later reads return the same manager.
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.FormsGeneration.Resources.Resource");
                }
                return _resMngr;
            }
        }

       /// <summary>
       /// Reads the current UI culture each time; nothing is cached.
       /// </summary>
       public System.Globalization.CultureInfo CI
       {
           get
           {
               return System.Globalization.CultureInfo.CurrentUICulture;
           }
       }

        public K2Field Layout
        {
            get { return _layout; }
            set { _layout = value; }
        }

        #endregion
        private List<ASPNETLayout> _listLayouts = new List<ASPNETLayout>();
        #region constructor
        public LayoutSelectionPage(SourceCode.Framework.PersistableContainerObject obj, K2Field layout)
            : base(obj)
        {
            Layout = layout;
            InitializeComponent();

        }
        #endregion

        #region methods
        internal void LoadData()
        {
            List<ASPNETLayout> listLayouts = new List<ASPNETLayout>(); ;
            // Replaces the empty list created on the line above.
            listLayouts = ASPNETHelper.GetStandardASPNETLayouts();
            int selectedLayout = -1;
            this.lstLayouts.Items.Clear();
            // Names are added in the order the helper returns them, so list indexes line up with
            // listLayouts.
            for (int i = 0; i <= listLayouts.Count - 1; i++)
            {
                lstLayouts.Items.Add(listLayouts[i].Name);
                // The match ignores case and surrounding spaces, so a stored " MyLayout " selects
                // an entry named "mylayout"; if several names match, the last one wins.
                if (listLayouts[i].Name.ToLower().Trim().Equals(Layout.DesignTimeValue.ToLower().Trim()))
                {
                    selectedLayout = i;
                }
            }
            // When no name matches, the first entry is selected.
            if (selectedLayout == -1)
            {
                selectedLayout = 0;
            }
            lstLayouts.SelectedIndex = selectedLayout;
        }

        private bool SaveData()
        {
            // With nothing selected, the field keeps its previous parts.
            if ((lstLayouts.SelectedItem != null))
            {
                // Clearing first leaves the field with exactly one part.
                Layout.Parts.Clear();
                Layout.Parts.Add(new ValueTypePart(lstLayouts.SelectedItem.ToString()));
            }
            // Always reports success, so saving never blocks navigation.
            return true;
        }

        private void InitializeResources()
        {
            // Create a resource manager and initialize the given resources related to this page
            ResMngr.InitializeResources(this);
        }

        private void lstLayouts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int icurent = lstLayouts.SelectedIndex;
        }
        #endregion

        # region wizard functions
         protected override void OnSetPluginContext()
        {
            // Fills the list as soon as the page gets its context, before the base handling runs.
            OnActivate();
            base.OnSetPluginContext();
        }

        protected override bool OnActivate()
        {
            LoadData();
            return true;
        }

        protected override bool OnDeactivate()
        {
            // Leaving the page stores the current selection.
            SaveData();
            return true;
        }

        protected override bool OnValidate()
        {
            // Validation also stores the selection, so the field is current even if deactivation
            // does not follow.
            SaveData();
            return true;
        }

        protected override void OnInitialized(EventArgs e)
        {
            InitializeResources();
            _listLayouts = ASPNETHelper.GetStandardASPNETLayouts();
            this.lstLayouts.SelectionChanged += new SelectionChangedEventHandler(lstLayouts_SelectionChanged);
            base.OnInitialized(e);
        }
        #endregion
    }
}
