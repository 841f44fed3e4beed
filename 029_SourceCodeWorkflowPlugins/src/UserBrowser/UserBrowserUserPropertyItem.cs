/*
 * Leaf node for one return property of a user, created by the user node. Dragging it builds the
 * same GetUser call as the user node: the same method, the default server and the copied input
 * values. The part has IsValueType set to false and selects the property this node stands for
 * instead of the fixed one. The node has no menu verbs and no children.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Windows.Forms;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Plugins.UserBrowser
{
    public class UserBrowserUserPropertyItem : ObjectBrowserItem
    {
        private SmartObject _usersmartobject;
        /// <summary>
        /// The return property name chosen in the dropped field, for example the name of a
        /// display-name property.
        /// </summary>
        private string _selectedproperty;
        private string _selecteduser;

        public UserBrowserUserPropertyItem(ObjectBrowserPlugin plugin, string itemname, SmartObject usersmartobject, string selecteduser, string selectedproperty)
            : base(plugin)
        {
            // Leaf node: AllowQuery is false, so it never loads children.
            this.AllowQuery = false;
            this.AllowDrag = true;
            this.Text = itemname;
            this.Image = base.ObjectBrowserPlugin.Images["Property"];
            this.UserSmartObject = usersmartobject;
            this.SelectedProperty = selectedproperty;
            this.SelectedUser = selecteduser;
        }

        /// <summary>
        /// The body is empty and the base is not called, so no verbs appear.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
        }

        private object GetDragDataObject()
        {
            MemoryStream stream = null;
            try
            {
                // Uses the two-argument constructor with the user only. IsValueType is false,
                // unlike the user node, which sets it true.
                SourceCode.Workflow.Design.UserFieldPart part = new SourceCode.Workflow.Design.UserFieldPart(this.SelectedUser, SourceCode.Workflow.Design.UserFieldPart.UserPartTypes.User) {
                    IsValueType = false
                };
                part.SmartObjectFieldPart.Initialize(this.UserSmartObject, UserBrowserHelper.cGetUserMethod, false);
                part.SmartObjectFieldPart.Server = SourceCode.Workflow.Design.DesignHelper.GetDefaultFieldFromEnvironment(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField));
                // Copies each GetUser input's current value into its first value slot, so the
                // dropped field looks up this same user.
                foreach (SmartProperty property in this.UserSmartObject.Methods[UserBrowserHelper.cGetUserMethod].InputProperties)
                {
                    part.SmartObjectFieldPart.Properties.Inputs[property.Name].Values[0] = new K2Field(new K2FieldPart[] { new SourceCode.Workflow.Design.ValueTypePart(property.Value) });
                }
                // If SelectedProperty is not among the method's returns, the lookup throws, the
                // error is shown, and null is returned.
                part.SmartObjectFieldPart.Properties.Returns[this.SelectedProperty].IsSelected = true;
                stream = part.CloneToStream();
            }
            catch (Exception exception)
            {
                ModalWindow.ShowMessage(base.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, exception.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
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

        private SmartObject UserSmartObject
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

        private string SelectedProperty
        {
            get
            {
                return this._selectedproperty;
            }
            set
            {
                this._selectedproperty = value;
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
