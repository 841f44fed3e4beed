using System;
using System.Collections.Generic;
using System.Windows;
using System.Drawing;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace SourceCode.Workflow.Common
{
    /// <summary>
    /// Decides whether a named item is enabled for the edition identified by the registry LoadKey.
    /// Only items listed in the entry table can be turned off; any other item stays supported.
    /// </summary>
    public class ProductComponent : IDisposable
    {
        #region Fields

        private string _item;
        private bool _supported;
        private List<ProductComponentEntry> _productComponentEntries;
        private bool _isDisposed;

        #endregion

        #region Public Methods

        /// <summary>
        /// This method returns true if the component is supported in
        /// the client's edition, otherwise it returns false.
        /// </summary>
        /// <param name="item"></param>
        public static bool IsSupported(string item)
        {
            // Defaults to true, but the constructor throws when the license key is missing or
            // malformed, so callers see the exception rather than a false result.
            bool supported = true;
            using (ProductComponent component = new ProductComponent(item))
            {
                supported = component.Supported;
            }

            return supported;
        }

        #endregion

        #region Constructors/Destructors

        /// <summary> 
        /// Constructor for the ProductComponent class. It initializes
        /// objects and variables needed for the instance of the class.
        /// </summary>
        /// <param name="item"></param>
        public ProductComponent(string item)
        {
            _item = item;
            // An item that matches no entry stays supported.
            _supported = true;
            // The entries must be built before CheckIfSupported walks them.
            this.InitializeProductComponentEntries();
            this.CheckIfSupported();
        }

        #endregion

        #region Properties

        /// <summary>
        /// This property returns true if the component is supported in
        /// the Studio edition, otherwise it returns false.
        /// </summary> 
        public bool Supported
        {
            get
            {
                return _supported;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// This method initializes the list of ProductComponentEntry objects.
        /// </summary>
        private void InitializeProductComponentEntries()
        {
            /***************************************************
             * NOTE: Do not modify this method
             ***************************************************/

            _productComponentEntries = new List<ProductComponentEntry>();

            // A key string can only match when it is exactly 20 characters long, because
            // GetLicensedApp rejects any other length. Both the key and the item name are compared
            // with ordinal, case-sensitive string equality.
            _productComponentEntries.Add(new ProductComponentEntry("106EEB58DC1E6B0E9700", "SourceCode.Workflow.Plugins.SmartObjectBrowser.LocalNode", false));
            _productComponentEntries.Add(new ProductComponentEntry("106EEB58DC1E6B0E9700", "SourceCode.Workflow.Plugins.SmartObjectBrowser.SaveToLocal", false));
            _productComponentEntries.Add(new ProductComponentEntry("106EEB58DC1E6B0E9700", "SourceCode.Workflow.Design.Escalations.Action.DefaultEscalationAction", false));
            _productComponentEntries.Add(new ProductComponentEntry("106EEB58DC1E6B0E9700", "SourceCode.Workflow.Wizards.References.ProjectTab", false));
            _productComponentEntries.Add(new ProductComponentEntry("106EEB58DC1E6B0E9700", "SourceCode.Workflow.Plugins.SharePointBrowser.PeopleGroupItem.OnlyStringValueForMossGroupDestinations", false));
        }

        /// <summary>
        /// This method retrieves the license key
        /// </summary>
        private string GetLicensedApp()
        {
            string loadKey = null;
            using (RegistryKey loadKeyKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SourceCode\\Studio"))
            {
                if (loadKeyKey == null)
                {
                    // The exception escapes the constructor and IsSupported, so a machine without
                    // this registry key cannot create a ProductComponent.
                    throw new InvalidProgramException("The license key is missing. Please contact Region support for assistance.");
                }

                loadKey = loadKeyKey.GetValue("LoadKey") as string;
                // The "as string" cast turns a non-string registry value, such as a DWORD, into
                // null, so it is treated the same as a missing value.
                if (loadKey == null || loadKey.Length != 20)
                {
                    throw new InvalidProgramException("The license key is missing. Please contact Region support for assistance.");
                }
            }

            return loadKey;
        }

        /// <summary>
        /// This method compares the license key with the 
        /// list of unsupported components stored in the 
        /// ProductComponentEntries list and sets the 
        /// class property Supported accordingly.
        /// </summary>
        private void CheckIfSupported()
        {
            string license = GetLicensedApp();

            /***************************************************
             * NOTE: Do not modify the if statement in this method
             ***************************************************/

            foreach (ProductComponentEntry item in _productComponentEntries)
            {
                // The loop has no break, so when entries repeat the same key and item, the last
                // match decides the result.
                if ((item.ClientVersion == license) && (item.Item == _item))
                {
                    _supported = item.Supported;
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Destructor of the class
        /// </summary>
        ~ProductComponent()
        {
            // The finalizer path only drops references. Entries are disposed individually only
            // from Dispose().
            this.Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// This method disposes of the object.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls to Dispose are no-ops.
            if (_isDisposed)
                return;

            this.Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// This method disposes all instantiantisted objects in the class in a
        /// safe manner
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Managed cleanup happens only on the explicit Dispose path. Each entry is disposed
            // before the list is cleared.
            if (disposing)
            {
                if (!String.IsNullOrEmpty(_item))
                {
                    _item = String.Empty;
                }

                if (_productComponentEntries != null)
                {
                    foreach (ProductComponentEntry entry in _productComponentEntries)
                    {
                        entry.Dispose();
                    }
                    _productComponentEntries.Clear();
                }
            }
            // Both paths null the fields. Supported keeps its cached value after disposal.
            _item = null;
            _productComponentEntries = null;
        }

        /// <summary>
        /// Returns true if the class has been disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion

        /// <summary>
        /// Class used to define the list of components that are
        /// supported in a specific version of the Studio
        /// </summary>
        private class ProductComponentEntry : IDisposable
        {
            #region Fields

            /// <summary>
            /// Holds one row of the support table: license key, item name and the support flag that
            /// applies when both match.
            /// </summary>
            private string _clientVersion;
            private string _item;
            private bool _supported;
            private bool _isDisposed;

            #endregion

            #region Constructors/Destructors

            /// <summary> 
            /// Constructor for the ProductComponentEntry class.
            /// </summary>
            public ProductComponentEntry(string clientVersion, string item, bool supported)
            {
                // Values are stored as given, without validation.
                _clientVersion = clientVersion;
                _item = item;
                _supported = supported;
            }

            #endregion

            #region Properties

            /// <summary>
            /// This property returns the client version
            /// </summary>
            public string ClientVersion
            {
                get
                {
                    return _clientVersion;
                }
            }

            /// <summary>
            /// This property returns the item
            /// </summary>
            public string Item
            {
                get
                {
                    return _item;
                }
            }

            /// <summary>
            /// This property returns true if the item is supported
            /// </summary>
            public bool Supported
            {
                get
                {
                    return _supported;
                }
            }

            #endregion

            #region IDisposable Members

            /// <summary>
            /// Destructor of the class
            /// </summary>
            ~ProductComponentEntry()
            {
                this.Dispose(false);
                _isDisposed = true;
            }

            /// <summary>
            /// This is the Dispose method of the class
            /// </summary>
            public void Dispose()
            {
                // Repeated calls to Dispose are no-ops.
                if (_isDisposed)
                    return;

                this.Dispose(true);
                GC.SuppressFinalize(this);
                _isDisposed = true;
            }

            /// <summary>
            /// This method disposes of any objects instantiatiated in the class in a
            /// safe manner
            /// </summary>        
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (!String.IsNullOrEmpty(_clientVersion))
                    {
                        _clientVersion = String.Empty;
                    }
                    if (!String.IsNullOrEmpty(_item))
                    {
                        _item = String.Empty;
                    }
                }
                // Runs on both the Dispose and the finalizer path.
                _clientVersion = null;
                _item = null;
            }

            /// <summary>
            /// This property returns true if the class has been disposed.
            /// </summary>
            public bool IsDisposed
            {
                get { return _isDisposed; }
            }

            #endregion
        }
    }
}
