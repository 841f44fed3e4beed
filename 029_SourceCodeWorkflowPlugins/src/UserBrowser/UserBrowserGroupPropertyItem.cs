/*
 * Represents one property of a group, shown beneath UserBrowserGroupItem. Dragging it yields a
 * serialized UserFieldPart whose SmartObject field calls the single-result group method, keyed on
 * the selected group's FQN, and returns only the chosen property, so a drop target gets that one
 * value for that group. Errors while building are shown in a modal window and produce null drag
 * data.
 */
using System;
using System.IO;
using SmartObject = SourceCode.SmartObjects.Client.SmartObject;
using SourceCode.SmartObjects.Client;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using F = SourceCode.Framework;

using D = SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Plugins.UserBrowser
{
    public class UserBrowserGroupPropertyItem : ObjectBrowserItem
    {
        SmartObject _groupSmartObject;
        /// <summary>
        /// System name of the return property to select, which the parent supplies from
        /// SmartProperty.Name.
        /// </summary>
        string _selectedProperty;
        string _selectedGroup;

        public UserBrowserGroupPropertyItem(ObjectBrowserPlugin plugin, string itemName, SmartObject groupSmartObject, string selectedGroup, string selectedProperty)
            :
            base(plugin)
        {
            // Query is off, and this class has no OnLoadItems override, so it loads no children of
            // its own.
            AllowQuery = false;
            AllowDrag = true;
            Text = itemName;
            Image = ObjectBrowserPlugin.Images["Property"];

            GroupSmartObject = groupSmartObject;
            SelectedProperty = selectedProperty;
            SelectedGroup = selectedGroup;
        }

        private SmartObject GroupSmartObject
        {
            get { return _groupSmartObject; }
            set { _groupSmartObject = value; }
        }

        private string SelectedProperty
        {
            get { return _selectedProperty; }
            set { _selectedProperty = value; }
        }

        private string SelectedGroup
        {
            get { return _selectedGroup; }
            set { _selectedGroup = value; }
        }

        #region DragData

        /// <summary>
        /// Gets the format of the data that is dragged from the given tree node and dropped on a SOM item.
        /// </summary>
        public override string DragDataFormat
        {
            get
            {
                return ClipBoardFormats.CF_PersistableObjectFormat;
            }
        }

        /// <summary>
        /// Inherited from ObjectBrowserItem.
        /// </summary>
        public override object DragData
        {
            get
            {
                return GetDragDataObject();
            }
        }

        private object GetDragDataObject()
        {
            MemoryStream memStrm = null;
            try
            {
                D.UserFieldPart userDragData = new D.UserFieldPart(SelectedGroup, UserFieldPart.UserPartTypes.Group);
                // Unlike the group item's part, this one is neither a list nor a value type; it
                // reads one property of one group.
                userDragData.IsValueType = false;
                // Uses the non-list group method together with false, matching the Methods
                // collection read below, whereas the group item uses ListMethods with true.
                userDragData.SmartObjectFieldPart.Initialize(GroupSmartObject, UserBrowserHelper.cGetGroupMethod, false);
                userDragData.SmartObjectFieldPart.Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField));

                // Copies each input's current value onto the field part first; the FQN input is
                // then overwritten below.
                foreach (SourceCode.SmartObjects.Client.SmartProperty sp in GroupSmartObject.Methods[UserBrowserHelper.cGetGroupMethod].InputProperties)
                    userDragData.SmartObjectFieldPart.Properties.Inputs[sp.Name].Values[0] = new K2Field(new ValueTypePart(sp.Value));
                
                // Must come after the copy loop, because if FQN is one of the method's inputs the
                // loop would otherwise replace this value with the SmartObject's stored one.
                userDragData.SmartObjectFieldPart.Properties.Inputs[UserBrowserHelper.cFqnProperty].Values[0] = new K2Field(new ValueTypePart(SelectedGroup));
                // Selects only the one return property this item stands for.
                userDragData.SmartObjectFieldPart.Properties.Returns[SelectedProperty].IsSelected = true;

                memStrm = userDragData.CloneToStream();
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(
                    ObjectBrowserPlugin.WindowHandle, F.ModalWindowIconTypes.Error,
                    Properties.Resources.MessageBoxTitle_General,
                    ex.Message, F.ModalWindowButtonTypes.OK);
            }
            return memStrm;
        }
        #endregion
    }
}
