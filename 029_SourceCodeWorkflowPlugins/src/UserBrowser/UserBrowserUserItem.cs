/*
 * Represents one user returned from a user smart object. Expanding the node lists one property
 * child per return property of the helper's GetUsers list method. Each child is passed the same
 * smart object and user. Dragging the node serializes a user-type UserFieldPart that is set up to
 * call the helper's GetUser method. The part copies the smart object's current input values into
 * that call and selects the return property named by cFqnProperty.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Windows.Forms;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Plugins.UserBrowser
{
    public class UserBrowserUserItem : ObjectBrowserItem
    {
        /// <summary>
        /// Its current property values supply the GetUser inputs when a drag starts.
        /// </summary>
        private SmartObject _usersmartobject;
        private string _selecteduser;

        public UserBrowserUserItem(ObjectBrowserPlugin plugin, string itemname, SmartObject usersmartobject, string selecteduser)
            : base(plugin)
        {
            this.AllowQuery = true;
            this.AllowDrag = true;
            this.Text = itemname;
            this.Image = this.ObjectBrowserPlugin.Images["User"];
            this.UserSmartObject = usersmartobject;
            this.SelectedUser = selecteduser;
        }

        protected override void OnLoadItems()
        {
            try
            {
                // Children come from the return properties of the list method keyed by
                // cGetUsersMethod. Each child gets the property's display name as its label and
                // its system name as the value to select.
                foreach (SmartProperty property in this.UserSmartObject.ListMethods[UserBrowserHelper.cGetUsersMethod].ReturnProperties)
                {
                    this.Items.Add(new UserBrowserUserPropertyItem(this.ObjectBrowserPlugin, property.Metadata.DisplayName, this.UserSmartObject, this.SelectedUser, property.Name), true);
                }
            }
            catch (Exception exception)
            {
                ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, exception.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
        }

        /// <summary>
        /// The body is empty and base.QueryMenu is not called, so this node adds no menu verbs.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
        }

        private object GetDragDataObject()
        {
            MemoryStream stream = null;
            try
            {
                // SelectedUser is passed as both of the first two constructor arguments.
                // IsValueType is true here, while the property item sets it false.
                UserFieldPart part = new UserFieldPart(this.SelectedUser, this.SelectedUser, UserFieldPart.UserPartTypes.User) {
                    IsValueType = true
                };
                // Binds the part to the GetUser method of this same smart object.
                part.SmartObjectFieldPart.Initialize(this.UserSmartObject, UserBrowserHelper.cGetUserMethod, false);
                // The smart object server is taken from the environment's default SmartObjectField
                // setting.
                part.SmartObjectFieldPart.Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField));
                foreach (SmartProperty property in this.UserSmartObject.Methods[UserBrowserHelper.cGetUserMethod].InputProperties)
                {
                    // Each input's current value is written into the first value slot as a single
                    // ValueTypePart. The dropped field therefore repeats the lookup for this
                    // particular user.
                    part.SmartObjectFieldPart.Properties.Inputs[property.Name].Values[0] = new K2Field(new K2FieldPart[] { new ValueTypePart(property.Value) });
                }
                // Only the return property named by cFqnProperty is selected.
                part.SmartObjectFieldPart.Properties.Returns[UserBrowserHelper.cFqnProperty].IsSelected = true;
                stream = part.CloneToStream();
            }
            catch (Exception exception)
            {
                // When any step throws, stream stays null and the drag carries null.
                ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, exception.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
            return stream;
        }

        public override string DragDataFormat
        {
            get
            {
                return ClipBoardFormats.CF_PersistableObjectFormat;
            }
        }

        public override object DragData
        {
            get
            {
                return this.GetDragDataObject();
            }
        }

        public SmartObject UserSmartObject
        {
            get
            {
                return this._usersmartobject;
            }
            set
            {
                this._usersmartobject = value;
            }
        }

        private string SelectedUser
        {
            get
            {
                return this._selecteduser;
            }
            set
            {
                this._selecteduser = value;
            }
        }
    }
}
