/*
 * Represents one group in the user browser tree. Expanding it lists each return property of the
 * group SmartObject's groups list method as a UserBrowserGroupPropertyItem child. Dragging it
 * produces a serialized UserFieldPart that describes the group as a list of users, built from the
 * group-user SmartObject, so a drop target can resolve the group's members. Both paths show
 * failures in a modal error window instead of throwing.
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
    public class UserBrowserGroupItem : ObjectBrowserItem
    {
        /// <summary>
        /// Source of the property names listed as children; it is not used to build drag data.
        /// </summary>
        SmartObject _groupSmartObject;
        /// <summary>
        /// Source of the list method and input values for drag data; it is not used when loading
        /// children.
        /// </summary>
        SmartObject _groupUserSmartObject;
        
        /// <summary>
        /// Passed to each child and used as the name of the dragged user part; it may differ from
        /// Text, which is the item name shown in the tree.
        /// </summary>
        string _selectedGroup;
        string _groupLabel;

        
        public UserBrowserGroupItem(ObjectBrowserPlugin plugin, string itemName, SmartObject groupSmartObject, string selectedGroup, string groupLabel, SmartObject groupUserSmartObject)
            :
            base(plugin)
        {
            AllowQuery = true;
            AllowDrag = true;
            Text = itemName;
            Image = ObjectBrowserPlugin.Images["Group"];

            GroupSmartObject = groupSmartObject;
            GroupUserSmartObject = groupUserSmartObject;
            SelectedGroup = selectedGroup;
            GroupLabel = groupLabel;
        }

        private SmartObject GroupSmartObject
        {
            get { return _groupSmartObject; }
            set { _groupSmartObject = value; }
        }
        
        private SmartObject GroupUserSmartObject
        {
            get { return _groupUserSmartObject; }
            set { _groupUserSmartObject = value; }
        }

        private string SelectedGroup
        {
            get { return _selectedGroup; }
            set { _selectedGroup = value; }
        }

        private string GroupLabel
        {
            get { return _groupLabel; }
            set { _groupLabel = value; }
        }


        #region Methods

        protected override void OnLoadItems()
        {
            try
            {
                // Each child gets the property's display name as its label and its system name,
                // which the child later selects as the only return value in its own drag data. If
                // an exception occurs part way through, the children already added stay in place.
                foreach (SourceCode.SmartObjects.Client.SmartProperty sp in GroupSmartObject.ListMethods[UserBrowserHelper.cGetGroupsMethod].ReturnProperties)
                {
                    Items.Add(new UserBrowserGroupPropertyItem(ObjectBrowserPlugin, sp.Metadata.DisplayName, GroupSmartObject, SelectedGroup, sp.Name), true);
                }
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(
                    ObjectBrowserPlugin.WindowHandle, 
                    F.ModalWindowIconTypes.Error,
                    Properties.Resources.MessageBoxTitle_General,
                    ex.Message, F.ModalWindowButtonTypes.OK);
            }
        }
        #endregion
        #region QueryMenu

        /// <summary>
        /// Empty override, so this item offers no context menu verbs.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
        }
        #endregion

        #region DragData

        /// <summary>
        /// Gets the format of the data that is dragged from the given tree node and dropped on a SOM item.
        /// </summary>
        public override string DragDataFormat
        {
            get
            {
                // The drop target must read DragData as a stream in this persistable-object
                // format.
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
            // Stays null if building fails, so DragData yields null after the error message has
            // been shown.
            MemoryStream memStrm = null;

            try
            {
                UserFieldPart userDragData = new UserFieldPart(SelectedGroup, UserFieldPart.UserPartTypes.Group);
                // Marks the part as a list, because the group-users method returns one row per
                // member.
                userDragData.IsList = true;
                userDragData.SmartObjectFieldPart.Initialize(GroupUserSmartObject, UserBrowserHelper.cGetGroupUsersMethod, true);
                userDragData.SmartObjectFieldPart.Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField));

                // Copies the current value of each input of the group-users list method into the
                // first value slot of the matching input on the field part, so the dropped field
                // repeats the same query.
                foreach (SourceCode.SmartObjects.Client.SmartProperty sp in GroupUserSmartObject.ListMethods[UserBrowserHelper.cGetGroupUsersMethod].InputProperties)
                    userDragData.SmartObjectFieldPart.Properties.Inputs[sp.Name].Values[0] = new K2Field(new ValueTypePart(sp.Value));

                // The label and the group name are stored as inputs on the user part itself; the
                // group name comes from Text, not from SelectedGroup.
                userDragData.Properties.Inputs[UserBrowserHelper.cGroupLabelNameProperty].Values[0] = new K2Field(new ValueTypePart(GroupLabel));
                userDragData.Properties.Inputs[UserBrowserHelper.cGroupNameProperty].Values[0] = new K2Field(new ValueTypePart(this.Text));
                // Only the FQN return is selected, so each member resolves to its fully qualified
                // name.
                userDragData.SmartObjectFieldPart.Properties.Returns[UserBrowserHelper.cFqnProperty].IsSelected = true;

                // The finished part is serialized into a new stream, which becomes the drag
                // payload.
                memStrm = userDragData.CloneToStream();
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(
                    ObjectBrowserPlugin.WindowHandle, 
                    F.ModalWindowIconTypes.Error,
                    Properties.Resources.MessageBoxTitle_General,
                    ex.Message, F.ModalWindowButtonTypes.OK);
            }

            return memStrm;
        }
        #endregion
    }
}
