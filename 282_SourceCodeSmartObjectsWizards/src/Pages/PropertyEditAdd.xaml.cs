/*
 * Provides a canvas for adding or editing one property. The constructor fills the label texts from
 * resources and binds the type picker to the given table of property types, hiding the type
 * controls for key properties. The owner must set Window before calling IsValid, because IsValid
 * shows its message in that window when the name is empty. Disposal clears the type table and
 * disposes the name field, then removes it from the grid; the _isDisposed flag makes later Dispose
 * calls do nothing.
 */
using System;
using System.Data;
using System.Windows;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.SmartObjects.Wizards.Associations.Resources;

namespace SourceCode.SmartObjects.Wizards.Pages
{
    /// <summary>
    /// Interaction logic for PropertyEditAdd.xaml
    /// </summary>
    public partial class PropertyEditAdd : System.Windows.Controls.Canvas, IDisposable
    {
        private DataTable _propertyTypes;
        /// <summary>
        /// Stored as given and handed back only through EditRow; nothing else in this class reads
        /// it.
        /// </summary>
        private int _editRow;
        private bool _isKey;
        private SourceCode.Framework.IModalWindow _window;
        private bool _isDisposed;

        #region Constructors

        public PropertyEditAdd(DataTable propertyTypes, int editRow, bool isKey)
        {
            InitializeComponent();
            //set values
            _isKey = isKey;
            LinkPropName.Text = Resource.LinkPropName;
            LinkPropDesc.Text = Resource.LinkPropDesc; ;
            LinkPropType.Text = Resource.LinkPropType; ;
            _propertyTypes = propertyTypes;
            // The picker takes its items from the same table that GetDisplayType searches.
            propType.DataContext = _propertyTypes;
            _editRow = editRow;
            // For a key property the type picker and its label are collapsed, so only the name and
            // description fields show.
            if (isKey)
            {
                propType.Visibility = System.Windows.Visibility.Collapsed;
                LinkPropType.Visibility = System.Windows.Visibility.Collapsed;
            }
            propName.OverrideInfoMessage = true;
            propName.InfoMessage = "";

            //validate proper property name
            propName.SingleField = true;
        }

        #endregion

        #region properties

        internal int EditRow
        {
            get { return _editRow; }
        }

        internal bool IsKey
        {
            get { return _isKey; }
        }

        internal Framework.IModalWindow Window
        {
            set { _window = value; }
        }

        #endregion

        #region Private Methods

        private string GetDisplayType(PropertyDefinitionType propertyDefinitionType)
        {
            // Finds rows whose name column equals the enum text and returns the second column of
            // the first match; for example, the value Text matches the row with name 'Text'. If no
            // row matches, indexing [0] throws.
            return _propertyTypes.Select("name = '" + propertyDefinitionType.ToString() + "'")[0][1].ToString();
        }

        #endregion

        #region Public Methods

        internal bool IsValid()
        {
            if (propName.IsEmpty)
            {
                // Uses _window.WindowHandle, so Window must have been set beforehand or this line
                // throws.
                WizardHost.ModalWindow.ShowMessage(_window.WindowHandle, Framework.ModalWindowIconTypes.Information, Resource.ErrorHead,
                    Resource.InvalidPropNameMessage, Framework.ModalWindowButtonTypes.OK);
                return false;
            }
            return true;
        }
        #endregion

        #region IDisposable
        ~PropertyEditAdd()
        {
            this.Dispose(false);
            this._isDisposed = true;
        }

        /// <summary>
        /// Clean up the disposable objects resources.
        /// </summary>
        public void Dispose()
        {
            if (this._isDisposed)
                return;

            //call the real function
            this.Dispose(true);
            // Cleanup has already run, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
            this._isDisposed = true;
        }

        /// <summary>
        /// Clean up the disposable objects resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Other objects are touched only on the Dispose() path; from the finalizer, only the
            // references below are dropped.
            if (disposing)
            {
                if (this._propertyTypes != null)
                {
                    this._propertyTypes.Clear();
                }
                if (this.propName != null)
                {
                    this.propName.Dispose();
                    if (this.mainGrid != null)
                    {
                        // Removing the disposed field from the grid keeps the layout from holding
                        // a control that is no longer usable.
                        this.mainGrid.Children.Remove(this.propName);
                    }
                }
            }
            this._propertyTypes = null;
            this.propName = null;
        }


        /// <summary>
        /// Goes TRUE after obj.Dispose() been called. 
        /// </summary>
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }

        #endregion

    }
}
