using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Context menu item for the ObjectBrowser
    /// </summary>
    public class ObjectBrowserMenuItem
    {
        #region Private Members

        private string _text;
        private Hashtable _properties;
        private List<ObjectBrowserMenuItem> _menuItems;

        #endregion

        #region Constructors

        /// <summary>
        /// Text starts as an empty string and Properties is never null. Child items are created
        /// only when first read.
        /// </summary>
        public ObjectBrowserMenuItem()
        {
            this.Text = String.Empty;
            this._properties = new Hashtable();
        }

        public ObjectBrowserMenuItem(string text):this()
        {
            this.Text = text;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// occurs when the menu item is clicked.
        /// </summary>
        public event EventHandler<MenuItemClickEventArgs> Click;

        #endregion

        #region Public Properties

        /// <summary>
        /// Text string to be displayed for the menu
        /// </summary>
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        /// <summary>
        /// call this function to simulate a click by the user
        /// </summary>
        public virtual void OnClick()
        {
            // Click is raised with null event args, so handlers must not read from e.
            if (Click != null) Click(this, null);
        }

        /// <summary>
        /// Hashtable for storing name value pairs.
        /// </summary>
        public Hashtable Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// Child menu items
        /// </summary>
        public List<ObjectBrowserMenuItem> MenuItems
        {
            // The setter accepts null. The next read then replaces it with a new empty list.
            get { if (_menuItems == null)_menuItems = new List<ObjectBrowserMenuItem>(); return _menuItems; }
            set { _menuItems = value; }
        }

        #endregion
    }
}
