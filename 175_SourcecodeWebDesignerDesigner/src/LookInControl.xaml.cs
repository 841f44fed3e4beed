using System;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// A look in control for searching for an item by type, for example Rules, Folders or Objects.This control can filter its contents based on a schema/domain selection.
    /// </summary>
    public partial class LookInControl
    {
        #region Private Fields

        /// <summary>
        /// Tracks whether the panel is rolled out; every click on the roll-out button flips it and
        /// drives which storyboard runs.
        /// </summary>
        bool _isExpanded = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LookInControl"/> class.
        /// </summary>
        public LookInControl()
        {
            // Required to initialize variables
            InitializeComponent();

            // Both child controls receive this instance so they can call back into it, for example
            // OnSearchClicked.
            searchBTN.SetParent(this);
            DropDown.SetParent(this);
            textBox.SearchInvoked += new EventHandler(textBox_SearchInvoked);
        }

        #endregion

        #region Public Events
        /// <summary>
        /// Occurs when [show clicked].
        /// </summary>
        public event EventHandler ShowClicked;
        /// <summary>
        /// Occurs when [hide clicked]
        /// </summary>
        public event EventHandler HideClicked;
        /// <summary>
        /// Occurs when [search invoked]
        /// </summary>
        public event EventHandler SearchInvoked;
        #endregion

        #region Private Methods
        /// <summary>
        /// Handles the SearchInvoked event of the textBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void textBox_SearchInvoked(object sender, EventArgs e)
        {
            // Typing a search only filters the drop-down locally; it does not raise SearchInvoked,
            // which is raised only through OnSearchClicked.
            DropDown.DoSearch(textBox.SearchText.Text, false, String.Empty);
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Sets the type of the search.
        /// </summary>
        /// <param name="display">The display.</param>
        /// <param name="searchType">Type of the search.</param>
        /// <param name="label">The label.</param>
        /// <param name="extraData">The data.</param>
        internal void SetSearchType(string display, string searchType, string label, string extraData)
        {
            // The old search text is cleared before the type changes so a term from the previous
            // type is not carried over.
            textBox.SearchText.Text = "";
            textBox.SetSearchType(display);
            DropDown.SetSearchType(searchType, label, extraData);
        }

        /// <summary>
        /// Called when [search clicked].
        /// </summary>
        internal void OnSearchClicked()
        {
            if (SearchInvoked != null)
            {
                SearchInvoked(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Determines whether [is domain search].
        /// </summary>
        /// <returns>
        /// True if it is a domain search; otherwise, false.
        /// </returns>
        internal bool IsDomainSearch()
        {
            // Domain filtering is never active here, so callers always get false and an empty
            // domain from GetSelectedDomain.
            return false;
        }
        /// <summary>
        /// Gets the selected domain.
        /// </summary>
        /// <returns>The selected domain</returns>
        internal string GetSelectedDomain()
        {
            return string.Empty;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Handles the Click event of the searchRollOutBTN control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void searchRollOutBTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // ShowClicked and HideClicked are raised before the storyboard starts and before the
            // flag and children are updated, so listeners still see the old state.
            if (!_isExpanded)
            {
                if (ShowClicked != null)
                {
                    ShowClicked(this, EventArgs.Empty);
                }

                OnRollOut.Begin();

                _isExpanded = true;

                // The button and drop-down are kept in step with _isExpanded after each toggle.
                searchBTN.SetIsExpanded(_isExpanded);
                DropDown.SetIsExpanded(_isExpanded);
            }
            else
            {
                if (HideClicked != null)
                {
                    HideClicked(this, EventArgs.Empty);
                }

                OnRollBack.Begin();

                _isExpanded = false;

                searchBTN.SetIsExpanded(_isExpanded);
                DropDown.SetIsExpanded(_isExpanded);
            }
        }
        #endregion
    }
}
