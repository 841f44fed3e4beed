/*
 * Provides a search button for people-picking controls. A click on the expanded button reads the
 * search text and domain choice from its parent and asks a web service for users, either in
 * general or within one domain. The parent must be set through SetParent first. The asynchronous
 * reply, or a failed start wrapped as a reply, goes through one completion path. That path clears
 * the busy state, shows messages and raises SearchCompleted or SearchException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Windows.Browser;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Carries the raw result string of a finished search. When a subscriber handles errors itself,
    /// this may be an XML error document.
    /// </summary>
    public class SearchCompletedEventArgs : EventArgs
    {
        private string _result;
        public SearchCompletedEventArgs(string result)
        {
            _result = result;
        }
        public string Result
        {
            get { return _result; }
        }
    }
    public partial class LookInButton : UserControl
    {
        /// <summary>
        /// Raised before the service call starts, once the search text is known to be non-blank.
        /// </summary>
        public event EventHandler SearchClicked;
        public event EventHandler<SearchCompletedEventArgs> SearchCompleted;
        /// <summary>
        /// Raised instead of SearchCompleted when the call fails or the reply cannot be parsed as
        /// XML.
        /// </summary>
        public event EventHandler SearchException;

        /// <summary>
        /// True from the start of a call until its completion handler runs, which blocks further
        /// clicks meanwhile.
        /// </summary>
        private bool _isSearching;
        /// <summary>
        /// Held as object because SetParent accepts five control types, but the readers below
        /// understand only three of them.
        /// </summary>
        private object _parent;
        private bool _addResultsToTopBar = true;
        /// <summary>
        /// Defaults sent to the service until SetSearchType replaces all three values.
        /// </summary>
        private string _searchType = "User";
        private string _label = "K2";
        private string _extraData = "";
        private bool _isExpanded;

        public LookInButton()
        {
            InitializeComponent();
        }

        #region Animation events
        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseOverAnim.Begin();
        }
        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            MouseLeaveAnim.Begin();
        }
        #endregion

        public bool AddResultsToTopBar
        {
            get
            {
                return _addResultsToTopBar;
            }
            set
            {
                _addResultsToTopBar = value;
            }
        }

        /// <summary>
        /// Reads the parent's search box. Any parent other than these three, including none, makes
        /// it throw a plain Exception.
        /// </summary>
        private string GetSearchString()
        {
            if (_parent is LookInControl)
                return ((LookInControl)_parent).textBox.SearchText.Text;
            else if (_parent is ActivityWhoControl)
                return ((ActivityWhoControl)_parent).textBox.SearchText.Text;
            else if (_parent is UserSearchControl)
                return ((UserSearchControl)_parent).textBox.SearchText.Text;
            else
                throw new Exception();
        }

        private bool IsDomainSearch()
        {
            if (_parent is LookInControl)
                return ((LookInControl)_parent).IsDomainSearch();
            else if (_parent is ActivityWhoControl)
                return ((ActivityWhoControl)_parent).IsDomainSearch();
            else if (_parent is UserSearchControl)
                return ((UserSearchControl)_parent).IsDomainSearch();
            else
                throw new Exception();
        }

        private string GetSelectedDomain()
        {
            if (_parent is LookInControl)
                return ((LookInControl)_parent).GetSelectedDomain();
            else if (_parent is ActivityWhoControl)
                return ((ActivityWhoControl)_parent).GetSelectedDomain();
            else if (_parent is UserSearchControl)
                return ((UserSearchControl)_parent).GetSelectedDomain();
            else
                throw new Exception();
        }

        /// <summary>
        /// A click starts a search only when the button is expanded and no search is running. The
        /// three parent reads run before DoSearch, so a wrong parent type throws even for blank
        /// text.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isExpanded)
                return;

            if (_isSearching)
                return;

            DoSearch(GetSearchString(), IsDomainSearch(), GetSelectedDomain());
        }

        /// <summary>
        /// Public entry point that can be called without a click, and it does not check
        /// _isSearching itself.
        /// </summary>
        public void DoSearch(string text, bool domainSearch, string domain)
        {
            // Blank or whitespace-only text returns before any event, busy flag or service call.
            if (string.IsNullOrEmpty(text.Trim()))
                return;

            if (SearchClicked != null)
                SearchClicked(this, EventArgs.Empty);

            // A LookInControl parent is also told directly, in addition to any SearchClicked
            // subscriber.
            if (_parent is LookInControl)
                ((LookInControl)_parent).OnSearchClicked();

            // The wait cursor and busy flag are cleared only in OnUserSearchCompleted.
            _isSearching = true;
            this.Cursor = Cursors.Wait;

            if (domainSearch)
            {
                try
                {
                    // A new client is obtained per search, and the completion handler is attached
                    // to it before the call starts.
                    var client = Page.GetFrameworkInteropSoapClient();
                    client.GetUsersPerDomainCompleted += new EventHandler<FrameworkInterop.GetUsersPerDomainCompletedEventArgs>(c_GetUsersPerDomainCompleted);
                    // The page's query string goes with every request, and the label is passed
                    // twice.
                    client.GetUsersPerDomainAsync(text, domain, _searchType, _label, _extraData, GetQueryString(), _label);
                }
                catch (Exception e)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Message, false);
                    // A failure to start the call becomes completed-event arguments carrying the
                    // exception. The same completion path then resets the busy state and raises
                    // SearchException, so the connection message is shown a second time there.
                    this.c_GetUsersPerDomainCompleted(null, new FrameworkInterop.GetUsersPerDomainCompletedEventArgs(new Object[] { "<Error>" + e.Message + "</Error>" }, e, false, null)); 
                }
            }
            else
            {
                try
                {
                    var client = Page.GetFrameworkInteropSoapClient();
                    client.GetUsersCompleted += new EventHandler<FrameworkInterop.GetUsersCompletedEventArgs>(c_GetUsersCompleted);
                    client.GetUsersAsync(text, _searchType, _label, _extraData, GetQueryString(), _label);
                }
                catch (Exception e)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Message, false);
                    this.c_GetUsersCompleted(null, new FrameworkInterop.GetUsersCompletedEventArgs(new Object[] { "<Error>" + e.Message + "</Error>" }, e, false, null));
                }
            }
        }

        /// <summary>
        /// Shared completion step for both search kinds. On success the result string is passed
        /// unchanged to SearchCompleted.
        /// </summary>
        private void OnUserSearchCompleted(string result, Exception exception)
        {
            // Reset first so the button works again whatever the outcome.
            _isSearching = false;
            this.Cursor = null;

            if (exception != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + exception.Message, false);
                if (SearchException != null)
                    SearchException(this, EventArgs.Empty);
                return;
            }

            try
            {
                // An empty result skips parsing and still reaches SearchCompleted as an empty
                // string.
                if (!string.IsNullOrEmpty(result))
                {
                    XDocument x = XDocument.Parse(result);
                    // A root named error or Error is a service-side failure. The message is shown
                    // only when nobody handles SearchCompleted; otherwise the subscriber gets the
                    // error XML as its result.
                    if (x.Root.Name == "error" || x.Root.Name == "Error")
                    {
                        if (this.SearchCompleted == null)
                            Page.MainPage.ShowMessage( Sourcecode.WebDesigner.Designer.Resources.Message_UnableToPerformSearch + "\r\r" + Page.GetErrorMessage(x), false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Text that is not well-formed XML ends here, and SearchCompleted is not raised.
                Page.MainPage.ShowMessage(ex.Message, false);
                
                if (SearchException != null)
                    SearchException(this, EventArgs.Empty);
                return;
            }

            if (SearchCompleted != null)
                SearchCompleted(this, new SearchCompletedEventArgs(result));
        }

        void c_GetUsersPerDomainCompleted(object sender, FrameworkInterop.GetUsersPerDomainCompletedEventArgs e)
        {
            var error = e.Error;
            // Result is read only when Error is null, because generated proxy arguments throw on
            // Result once an error is set.
            var result = e.Error == null ? e.Result : string.Empty;

            OnUserSearchCompleted(result, error);
        }

        private string GetQueryString()
        {
            var uri = HtmlPage.Document.DocumentUri.ToString();
            return uri.Substring(uri.IndexOf("?") + 1); 
        }

        void c_GetUsersCompleted(object sender, FrameworkInterop.GetUsersCompletedEventArgs e)
        {
            var error = e.Error;
            var result = e.Error == null ? e.Result : string.Empty;

            OnUserSearchCompleted(result, error);
        }

        internal void SetSearchType(string searchType, string label, string extraData)
        {
            _searchType = searchType;
            _label = label;
            _extraData = extraData;
        }

        /// <summary>
        /// Each overload just stores the control; see _parent for which types searches can read
        /// from.
        /// </summary>
        internal void SetParent(ShareProcessControl deployUserControl)
        {
            this._parent = deployUserControl;
        }

        internal void SetParent(LookInControl lookInControl)
        {
            this._parent = lookInControl;
        }

        internal void SetParent(ActivityWhoControl whoControl)
        {
            this._parent = whoControl;
        }

        internal void SetParent(ClientPeopleControl clientPeopleControl)
        {
            this._parent = clientPeopleControl;
        }

        internal void SetParent(UserSearchControl userSearchControl)
        {
            this._parent = userSearchControl;
        }

        /// <summary>
        /// Clicks are ignored while this is false.
        /// </summary>
        internal void SetIsExpanded(bool isExpanded)
        {
            _isExpanded = isExpanded;
        }
    }
}
