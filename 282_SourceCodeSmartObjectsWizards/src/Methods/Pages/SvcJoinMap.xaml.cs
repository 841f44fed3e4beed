using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow;
using SourceCode.Workflow.Authoring;

using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Wizards.Methods.Resources;
using SourceCode.Framework;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using System.Windows.Controls.Primitives;
using System.Data;
using System.IO;
using SourceCode.Workflow.Design;
using System.Xml.XPath;
using System.Xml.Xsl;

using System.Runtime.InteropServices;



namespace SourceCode.SmartObjects.Wizards.Methods.Pages
{
    #region Map
    public partial class SvcJoinMap : Canvas,IDisposable
    {
        #region Fields

        /// <summary>
        /// Null until the Window property is set; every ShowMessage call in this class dereferences
        /// it for the owner handle.
        /// </summary>
        private ModalWindow _window = null;
        private ExecutionBlock _exec;
        private DataTable _execTable;

        private ServiceObjectProperty _currentProp;
        bool _isDisposed;

        #endregion Fields

        #region Properties

        internal ExecutionBlock Exec { get { return _exec; } }
        internal ServiceObjectProperty CurrentProp { get { return _currentProp; } }
        internal ModalWindow Window { set { _window = value; } }

        #endregion Properties

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="currentProp">The property to be joined</param>
        /// <param name="exec">The execution block whose service object properties can be joined on</param>
        /// <param name="selectedValue">The name of the initially selected property</param>
        public SvcJoinMap(ServiceObjectProperty currentProp, ExecutionBlock exec, string selectedValue)
        {

            InitializeComponent();
            this._exec = exec;
            this._currentProp = currentProp;
            // The table is built and bound before the selection is set, so the preselected name
            // can match a row already in the bound data.
            InitializeDataSet();
            MappedValue.SelectedValue = selectedValue;


        }
        #endregion Constructors

        #region Internal Methods

        internal bool CheckIfValid()
        {
            PropertyDefinitionType oldType;
            string oldName;

            if (MappedValue.SelectedValue != null)
            {
                // The selected value is used as a property name key into the first service
                // object's properties, the same collection the list was filled from.
                oldType = this.Exec.ServiceInstance.ServiceObjects[0].Properties[MappedValue.SelectedValue.ToString()].Type;
                // The two checks below run in opposite directions. For example, if the current
                // property is Text and the selected one is Guid, the first check calls
                // CheckIncompatibleWithString(Guid, Text, ...), which hits the Guid branch, shows
                // an error and returns false. If the current property is Guid and the selected one
                // is Text, the second check catches it instead.
                oldName = this.Exec.ServiceInstance.ServiceObjects[0].Properties[MappedValue.SelectedValue.ToString()].Metadata.DisplayName;

                //Check if exposed property type is incompatible with string value
                if (this.CurrentProp.Type == PropertyDefinitionType.Memo || this.CurrentProp.Type == PropertyDefinitionType.MultiValue || this.CurrentProp.Type == PropertyDefinitionType.DateTime ||
               this.CurrentProp.Type == PropertyDefinitionType.Number || this.CurrentProp.Type == PropertyDefinitionType.YesNo || this.CurrentProp.Type == PropertyDefinitionType.Text)
                {
                    //Check whether conversion will be possible
                    if (!this.CheckIncompatibleWithString(oldType, this.CurrentProp.Type, oldName, this.CurrentProp.Metadata.DisplayName))
                    {
                        //Tell the method to stop.
                        return false;
                    }
                }


                //Check would-be property type for incompatibility with string value
                if (oldType == PropertyDefinitionType.Memo || oldType == PropertyDefinitionType.MultiValue ||
                oldType == PropertyDefinitionType.DateTime || oldType == PropertyDefinitionType.Number ||
                oldType == PropertyDefinitionType.YesNo || oldType == PropertyDefinitionType.Text)
                {
                    //Check whether conversion will be possible
                    if (!this.CheckIncompatibleWithString(this.CurrentProp.Type, oldType, this.CurrentProp.Metadata.DisplayName, oldName))
                    {
                        //Tell the method to stop.
                        return false;
                    }
                }
                //Check if warning should be given to exposure of Autonumber types
                if ((oldType == PropertyDefinitionType.Autonumber && this.CurrentProp.Type == PropertyDefinitionType.Autonumber) 
                    || (oldType == PropertyDefinitionType.AutoGuid && this.CurrentProp.Type == PropertyDefinitionType.AutoGuid))
                {

                    // This is reached only when both sides are Autonumber or both are AutoGuid.
                    // Pressing OK falls through to return true, and Cancel rejects the mapping.
                    ModalWindowButtonTypes[] btnType = new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel };
                    if (ModalWindow.ShowMessage(_window.WindowHandle,
                                            ModalWindowIconTypes.Warning,
                                            Resource.WarningHead,
                                            Resource.JoiningOnAutoNumber, btnType) == ModalWindowButtonTypes.Cancel)
                    {
                        return false;
                    }

                
                }

                // Both compatibility checks passed, and any autonumber warning was accepted.
                return true;

            }
            else
            {
                // With nothing selected, the user only gets an OK button and the result is always
                // false.
                ModalWindowButtonTypes[] btnTypes = new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK };
                ModalWindow.ShowMessage(_window.WindowHandle,
                                        ModalWindowIconTypes.Warning,
                                        Resource.WarningHead,
                                        Resource.NoPropertySelected, btnTypes);
                return false;
            }

            
        }
        #endregion Internal Methods

        #region Private Methods
        /// <summary>
        /// Initialize the DataTable of property names used as the data source of the mapped value list
        /// </summary>
        private void InitializeDataSet()
        {

            //create the propert names datatables
            _execTable = new DataTable();
            // One row per property, in collection order, with the internal name and the display
            // name kept side by side.
            _execTable.Columns.Add("name");
            _execTable.Columns.Add("display");

            // Only the first service object is listed, matching the index that CheckIfValid uses
            // to look up the selected property.
            for (int i = 0; i < _exec.ServiceInstance.ServiceObjects[0].Properties.Count; i++)
            {

                DataRow row = _execTable.NewRow();
                row["name"] = _exec.ServiceInstance.ServiceObjects[0].Properties[i].Name;
                row["display"] = _exec.ServiceInstance.ServiceObjects[0].Properties[i].Metadata.DisplayName;
                _execTable.Rows.Add(row);

            }
            // The list binds to the table through its data context.
            MappedValue.DataContext = _execTable;
        }

        /// <summary>
        /// Determines if a conversion is possible between two values where one of the values has a value which means the value is incapatiable with string
        /// </summary>
        private bool CheckIncompatibleWithString(PropertyDefinitionType type, PropertyDefinitionType othertype, string name, string othername)
        {
            // This table is used only to turn type enum values into display text for the error
            // message.
            DataTable types = Common.CreatePropertyTypes();
            // Only OK is assigned, and it is the only button the error dialogs need.
            ModalWindowButtonTypes[] btnType = new ModalWindowButtonTypes[2];
            btnType[0] = ModalWindowButtonTypes.OK;
             string InvalidType = "";

             // The message is built before any type test, so it is formatted even when the method
             // returns true. Its arguments are the display names of both types followed by both
             // property names, in that order.
             InvalidType = string.Format(Resource.InvalidType, new string[] { GetDisplayType(type, types), 
                                                                              GetDisplayType(othertype, types), 
                                                                              name, 
                                                                              othername });

            // Each branch below shows the same error and returns false. Together they reject
            // AutoGuid, Guid, Autonumber, Decimal, HyperLink, File and Image as the first
            // argument.
            if (type == PropertyDefinitionType.AutoGuid || type == PropertyDefinitionType.Guid)
            {
                ModalWindow.ShowMessage(_window.WindowHandle,
                                        ModalWindowIconTypes.Error,
                                        Resource.ErrorHead,
                                        InvalidType,
                                        btnType);
                return false;
            }

            else if (type == PropertyDefinitionType.Autonumber || type == PropertyDefinitionType.Decimal)
            {
                ModalWindow.ShowMessage(_window.WindowHandle,
                                        ModalWindowIconTypes.Error,
                                        Resource.ErrorHead,
                                        InvalidType,
                                        btnType);
                return false;
            }
            else if (type == PropertyDefinitionType.HyperLink)
            {
                ModalWindow.ShowMessage(_window.WindowHandle,
                                        ModalWindowIconTypes.Error,
                                        Resource.ErrorHead,
                                        InvalidType,
                                        btnType);
               
                return false;
            }

            else if (type == PropertyDefinitionType.File)
            {
                ModalWindow.ShowMessage(_window.WindowHandle,
                                       ModalWindowIconTypes.Error,
                                       Resource.ErrorHead,
                                        InvalidType,
                                       btnType);
                return false;
            }
            else if (type == PropertyDefinitionType.Image)
            {
                ModalWindow.ShowMessage(_window.WindowHandle,
                                       ModalWindowIconTypes.Error,
                                       Resource.ErrorHead,
                                        InvalidType,
                                       btnType);
                return false;
            }

            // Any other type, including the string-like ones the caller tests for, counts as
            // convertible.
            return true;
        }

        private string GetDisplayType(PropertyDefinitionType propertyDefinitionType, DataTable propertyTypes)
        {
            // The filter matches the "name" column against the enum's ToString text and returns
            // column index 1 of the first match. If no row matches, indexing the empty array
            // throws IndexOutOfRangeException.
            return propertyTypes.Select("name = '" + propertyDefinitionType.ToString() + "'")[0][1].ToString();
        }

        #endregion Private Methods

        #region Destructors

        /// <summary>
        /// The finalizer path passes false, so the table is not touched, but the references are
        /// still cleared.
        /// </summary>
        ~SvcJoinMap()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Dispose Method
        /// </summary>
        public void Dispose()
        {
            //If we have already disposed of this object then don't dispose again
            if (_isDisposed)
                return;
            // Dispose(true) releases the table, and SuppressFinalize keeps the finalizer from
            // running afterwards. The _isDisposed guard above turns any repeat call into a no-op.
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">True when called from Dispose, false when called from the finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
            // The DataTable is cleared and disposed only on the explicit Dispose path.
            if (disposing)
            {
                if (_execTable != null)
                {
                    _execTable.Rows.Clear();
                    _execTable.Dispose();
                }
            }
            // These are cleared on both paths, so Exec and CurrentProp return null after disposal.
            _window = null;
            _exec = null;
            _currentProp = null;
            _execTable = null;
        }
        #endregion Destructors


        #region IDisposable Members

        /// <summary>
        /// Reports the flag set by either Dispose or the finalizer.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }

    #endregion Implementation

}
