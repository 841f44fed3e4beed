/*
 * Presents one row of a property-mapping screen: it lists the properties of a given SmartObject
 * definition, sorted by display name, and checks whether the picked property can be joined to a
 * property of the type passed in. The constructor copies the properties into a bound DataTable and
 * applies the caller's selected value. SetDefault fills in a choice only when none is set, and
 * CheckIfValid runs the type checks, showing error and warning dialogs owned by the window
 * supplied through Window. Window must therefore be set before CheckIfValid runs, and Dispose only
 * drops the held definition and window references.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.SmartObjects.Wizards
{
    public partial class MapAssocProp : Canvas, IDisposable
    {
        private Int32 _rowNumber;
        /// <summary>
        /// Type of the property on the other side of the join, which CheckIfValid compares with the
        /// type of the property picked here.
        /// </summary>
        private PropertyDefinitionType _currentproptype;
        private SmartObjectDefinition _soDef;
        /// <summary>
        /// Owner of every dialog this row shows. It can only be set from outside and is read only
        /// as _window.WindowHandle, inside CheckIfValid and CheckIncompatibleWithString.
        /// </summary>
        private ModalWindow _window;

        internal ModalWindow Window
        {
            set {_window = value; }
        }

        private Boolean _isDisposed;

        public MapAssocProp(Int32 rowNumber, SmartObjectDefinition soDef, String selectedValue, PropertyDefinitionType currentPropType)
        {
            

            _rowNumber = rowNumber;
            
            InitializeComponent();

            this.soName.Text = soDef.Metadata.DisplayName;
            DataSet set = new DataSet();
            DataTable propertylist = new DataTable("propertylist");
            propertylist.Columns.Add("name");
            propertylist.Columns.Add("displayname");
            propertylist.Columns.Add("type");
            set.Tables.Add(propertylist);
            InitializeTable(propertylist, soDef);
        
            // Unlike the method row, the DataContext here is the whole DataSet rather than the
            // table.
            this.propertyList.DataContext = set;            
            this.propertyList.SelectedValue = selectedValue;

            this.SmartObjectName.Text = Associations.Resources.Resource.SmartObjectName;
            this.PropertyName.Text = Associations.Resources.Resource.PropertyName;

            // CheckIfValid uses this definition to look up the selected property's type by name.
            this._soDef = soDef;
            this._currentproptype = currentPropType;
        }

        internal Int32 RowNumber
        {
            get { return _rowNumber; }
        }

        internal void SetDefault(string defaultProp)
        {
            // Only an empty selection is filled, so a value given to the constructor or picked by
            // the user is never overwritten. Both a null and an empty-string SelectedValue count
            // as empty.
            if (this.propertyList.SelectedValue == null || string.IsNullOrEmpty(this.propertyList.SelectedValue.ToString()))
            {
                this.propertyList.SelectedValue = defaultProp;
            }
        }

        internal Boolean CheckIfValid()
        {
            PropertyDefinitionType currenttype;
            
            // With nothing selected, an error dialog is shown and validation stops before any type
            // lookup.
            if (this.propertyList.SelectedItem == null)
            {
                ModalWindowButtonTypes[] _ok = new ModalWindowButtonTypes[1];
                _ok[0] = ModalWindowButtonTypes.Yes;
                ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Error, Associations.Resources.Resource.ErrorHead,
                    Associations.Resources.Resource.NoSelectedValue, _ok);
                return false;
            }

            // Column 0 of the selected row holds the property name, which indexes the definition's
            // properties to get the picked property's type.
            currenttype = this._soDef.Properties[((DataRowView)this.propertyList.SelectedItem).Row.ItemArray[0].ToString()].Type;
            // The compatibility test runs in both directions. Whenever one side is a Guid or
            // Autonumber, the other side's type is passed first to CheckIncompatibleWithString and
            // fails if that method refuses it. For example, a current type of Autonumber with a
            // picked Number property calls it with Number first, which shows the error and returns
            // false.
            if(this._currentproptype == PropertyDefinitionType.Guid || 
                this._currentproptype == PropertyDefinitionType.Autonumber)
            {
                if (!CheckIncompatibleWithString(currenttype, this._currentproptype))
                    return false;
            }
            if(currenttype == PropertyDefinitionType.Guid ||
                currenttype == PropertyDefinitionType.Autonumber)
            {
                if (!CheckIncompatibleWithString(_currentproptype, currenttype))
                    return false;
            }
            
            // Two Number properties pass the earlier checks but still ask the user to confirm with
            // Yes or Cancel. Only Cancel fails validation; any other answer moves on to the next
            // check.
            if (currenttype == PropertyDefinitionType.Number && _currentproptype == PropertyDefinitionType.Number)
            {
                ModalWindowButtonTypes[] _temp = new ModalWindowButtonTypes[2];
                    _temp[0]=ModalWindowButtonTypes.Yes;
                    _temp[1]=ModalWindowButtonTypes.Cancel;
                ModalWindowButtonTypes _choice= ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Warning, Associations.Resources.Resource.WarningHead,
                    Associations.Resources.Resource.JoiningOnAutoNumber, _temp); 
                if (_choice == ModalWindowButtonTypes.Cancel)
                {
                    return false;
                }
            }
            // The same confirmation applies to two AutoGuid properties. AutoGuid paired with Guid
            // or Autonumber has already failed above.
            if (currenttype == PropertyDefinitionType.AutoGuid && _currentproptype == PropertyDefinitionType.AutoGuid)
            {
                ModalWindowButtonTypes[] _temp = new ModalWindowButtonTypes[2];
                _temp[0] = ModalWindowButtonTypes.Yes;
                _temp[1] = ModalWindowButtonTypes.Cancel;
                ModalWindowButtonTypes _choice = ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Warning, Associations.Resources.Resource.WarningHead,
                    Associations.Resources.Resource.JoiningOnAutoGuid, _temp);
                if (_choice == ModalWindowButtonTypes.Cancel)
                {
                    return false;
                }
            }
            
            // Reached when no check failed and no warning was cancelled. Pairs with neither side a
            // Guid or Autonumber, such as two String properties, pass straight through.
            return true;
        }

        private void InitializeTable(DataTable table, SmartObjectDefinition soDef)
        {
            // Properties go into a scratch table first so they can be sorted before they reach the
            // bound table.
            DataTable propToBind = new DataTable();
            propToBind.Columns.Add("name");
            propToBind.Columns.Add("displayname");
            propToBind.Columns.Add("type");
            for (int i = 0; i < soDef.Properties.Count; i++)
            {
                DataRow prop = propToBind.NewRow();
                prop["name"] = soDef.Properties[i].Name;
                prop["displayname"] = soDef.Properties[i].Metadata.DisplayName;
                prop["type"] = soDef.Properties[i].Type;
                propToBind.Rows.Add(prop);
            }
            DataRow[] foundProps;
            // An empty filter selects every row, and the sort argument orders them by display name
            // ascending; their values are then appended to the bound table in that order. For
            // example, properties with display names Name and Age are listed as Age, then Name.
            foundProps = propToBind.Select("","displayname");
            for (int count = 0; count < foundProps.Length; count++)
            {
                table.Rows.Add(foundProps[count].ItemArray);
            }
        }

        /// <summary>
        /// Checks if one object is incompatible with AutoNumber or Datetime,String
        /// </summary>
        private Boolean CheckIncompatibleWithString(PropertyDefinitionType type, PropertyDefinitionType othertype)
        {
            ModalWindowButtonTypes[] _buttons = new ModalWindowButtonTypes[2];
            _buttons[0] = ModalWindowButtonTypes.Yes;
            String _message = "";

            // All seven refused types get the same InvalidType error, formatted with the refused
            // type and the other type, in a dialog owned by _window, which must already be set.
            if (type == PropertyDefinitionType.AutoGuid || type == PropertyDefinitionType.XML)
            {
                 _message = String.Format(Associations.Resources.Resource.InvalidType, type, othertype);
                ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Error, Associations.Resources.Resource.ErrorHead,
                    _message, _buttons);
                return false;
            }
            if (type == PropertyDefinitionType.Number || type == PropertyDefinitionType.DateTime)
            {
                _message = String.Format(Associations.Resources.Resource.InvalidType, type, othertype);
                ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Error, Associations.Resources.Resource.ErrorHead,
                    _message, _buttons);
                return false;
            }
            if (type == PropertyDefinitionType.File)
            {
                _message = String.Format(Associations.Resources.Resource.InvalidType, type, othertype);
                ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Error, Associations.Resources.Resource.ErrorHead,
                    _message, _buttons);
                return false;
            }
            if (type == PropertyDefinitionType.Memo)
            {
                _message = String.Format(Associations.Resources.Resource.InvalidType, type, othertype);
                ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Error, Associations.Resources.Resource.ErrorHead,
                    _message, _buttons);
                return false;
            }
            if (type == PropertyDefinitionType.Decimal)
            {
                _message = String.Format(Associations.Resources.Resource.InvalidType, type, othertype);
                ModalWindow.ShowMessage(_window.WindowHandle, ModalWindowIconTypes.Error, Associations.Resources.Resource.ErrorHead,
                    _message, _buttons);
                return false;
            }
            // Every other type, including String, Guid and Autonumber, is accepted without a
            // dialog.
            return true;
            
        }


        /// <summary>
		/// Destructor
		/// </summary>
		~MapAssocProp()
        {
            this.Dispose(false);
            this._isDisposed = true;
        }

        /// <summary>
        /// Cleans up the allocations made in this instance
        /// </summary>
        public void Dispose()
        {
            // Returns at once after the first call, so the references are dropped and finalization
            // is suppressed only once.
            if (this._isDisposed) return;
            this.Dispose(true);
            GC.SuppressFinalize(this);
            // do not re-order
            this._isDisposed = true;
        }

        /// <summary>
        /// Cleans up the allocations
        /// </summary>
        /// <param name="disposing">A boolean indicating whether this method is called
        /// from the Dispose or Finalize methods</param>
        protected virtual void Dispose(Boolean disposing)
        {
            // Both paths only drop references, because the row holds nothing it disposes.
            // CheckIfValid reads both fields, so it must not be called after disposal.
            _soDef = null;
            _window = null;
            
        }

        /// <summary>
        /// Returns whether to this instance is disposed or not
        /// </summary>
        public Boolean IsDisposed
        {
            get { return this._isDisposed; }
        }
 
    }
}
