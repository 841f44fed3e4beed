/*
 * Provides a menu item whose template holds a search text box and a search icon. After typing
 * stops, it raises OnSearching with the item's DataField and the typed text. OnApplyTemplate finds
 * the template's TextBox and Image and wires them up. A text change starts a 700 ms
 * DispatcherTimer, and the timer's tick raises the search event. The text "Search..." acts as a
 * placeholder: it is cleared on the first mouse press, restored by ClearSearch, and reported as an
 * empty search value. SearchEventArgs and SortEventArgs carry a data field together with a search
 * value or a sort direction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Media;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class K2SearchMenuItem : MenuItem, IDisposable
    {
        #region Events
        /// <summary>
        /// Only ever set to null, in Dispose.
        /// </summary>
        private EventHandler _headerChangedEvent;
        public event SearchEventHandler OnSearching;
        #endregion

        #region Fields

        // Instance
        private DispatcherTimer dispatcherTimer;

        // static
        private static FontFamily _fontFamily = new FontFamily("Arial");

        protected TextBox txtSearchBox;
        protected Image imgSearch;

        private Popup _subMenu;
        private ScrollViewer _itemHost;
        private bool _mouseDown;
        private bool _isDisposed;

        #endregion

        #region Constructor

        /// <summary>
        /// Points the default style key at this type, so WPF looks up a theme style keyed by
        /// K2SearchMenuItem. That style must supply the TextBox and Image that OnApplyTemplate
        /// expects.
        /// </summary>
        static K2SearchMenuItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(K2SearchMenuItem), new FrameworkPropertyMetadata(typeof(K2SearchMenuItem)));
        }

        public K2SearchMenuItem()
        {
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            // 700 ms delay between a text change and the search. The timer is created here, but
            // nothing starts it until the text changes.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 700);
        }
        
        public K2SearchMenuItem(string text) : this()
        {
            Header = text;
        }
        #endregion

        #region Getters & Setters

        /// <summary>
        /// Copied into every SearchEventArgs, so handlers can tell which field this search box
        /// filters.
        /// </summary>
        public string DataField { get; set; }

        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            // init the text box
            txtSearchBox = (TextBox)Helpers.FindElementOfType(this, typeof(TextBox));
            // Template parts are only available once the template is applied. Until then
            // txtSearchBox is null, and ClearSearch and the timer tick have no text box to use.
            txtSearchBox.TextChanged += txtSearchBox_TextChanged;
            txtSearchBox.PreviewMouseDown += txtSearchBox_PreviewMouseDown;

            // init the image
            imgSearch = (Image)Helpers.FindElementOfType(this, typeof(Image));
            imgSearch.Source = CommonMethods.CreateBitmapSourceFromBitmap(WizardFramework.Resources.Search16);
            imgSearch.Width = 16;
            imgSearch.Height = 16;
        }

        void txtSearchBox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clears the text only on the first press after construction or after ClearSearch.
            // This removes the placeholder without wiping text the user has typed since. Clearing
            // also raises TextChanged, which starts the timer, so an empty search is sent 700 ms
            // later.
            if (!_mouseDown)
            {
                ((TextBox)sender).Text = "";
                _mouseDown = true;
            }
        }

        void txtSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            dispatcherTimer.Start();
        }

        /// <summary>
        /// The timer stops only when OnSearching has a subscriber. With none, it keeps ticking
        /// every 700 ms and does nothing.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (OnSearching != null)
            {
                // The placeholder counts as no filter. For example, after ClearSearch the text
                // becomes "Search...", TextChanged starts the timer, and subscribers receive a
                // SearchValue of "".
                if (txtSearchBox.Text == "Search...")
                {
                    OnSearching(this, new SearchEventArgs(DataField, ""));
                }
                else
                {
                    OnSearching(this, new SearchEventArgs(DataField, txtSearchBox.Text));
                }

                dispatcherTimer.Stop();
            }
        }

        /// <summary>
        /// Resets _mouseDown so the next mouse press clears the placeholder again.
        /// </summary>
        public void ClearSearch()
        {
            _mouseDown = false;
            txtSearchBox.Text = "Search...";
        }

        ~K2SearchMenuItem()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Dispose the object and de-allocate the resources.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Method to dispose of the object and clean up
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
#pragma warning disable 162
            //Dispose managed resources
            _headerChangedEvent = null;
            _fontFamily = null;
            _itemHost = null;
            _subMenu = null;
#pragma warning restore 162
        }

        /// <summary>
        /// Checks if the object has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        #endregion
    }

    public class SearchEventArgs : EventArgs
    {
        public SearchEventArgs(string dataField, object searchValue)
        {
            SearchValue = searchValue;
            DataField = dataField;
        }

        public string DataField { get; set; }
        public object SearchValue { get; set; }
    }

    /// <summary>
    /// Pairs a data field with a ListSortDirection (Ascending or Descending).
    /// </summary>
    public class SortEventArgs : EventArgs
    {
        public SortEventArgs(string dataField, System.ComponentModel.ListSortDirection sortDirection)
        {
            SortDirection = sortDirection;
            DataField = dataField;
        }

        public string DataField { get; set; }
        public System.ComponentModel.ListSortDirection SortDirection { get; set; }
    }
}
