#region Usings

using System;
using System.Windows;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using SourceCode.Framework;

#endregion

namespace SourceCode.Workflow.Authoring.Design
{
    /// <summary>
    /// This class holds a workflow menu item
    /// </summary>
    public sealed class WorkflowMenuCommand : DesignerVerb
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public WorkflowMenuCommand(string text, EventHandler handler, CommandID startCommandID)
            : base(text, handler, startCommandID)
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public WorkflowMenuCommand(string text, EventHandler handler)
            : base(text, handler)
        {
        }
    }


    #region ClipBoardFormats

    /// <summary>
    /// Clipboard formats used by Principal
    /// </summary>
    public class ClipBoardFormats : SourceCode.Framework.Design.ClipBoardFormats
    {
        /// <summary>
        /// Clipboard format for K2Objects
        /// </summary>
        public static readonly string CF_K2Object = "CF_K2OBJECT";
        /// <summary>
        /// Clipboard format for Activities
        /// </summary>
        public static readonly string CF_Activity = "CF_ACTIVITY";
        /// <summary>
        /// Clipboard format for Lines
        /// </summary>
        public static readonly string CF_Line = "CF_LINES";
        /// <summary>
        /// Clipboard format for Events
        /// </summary>
        public static readonly string CF_Event = "CF_EVENT";
        /// <summary>
        /// Clipboard format for a list of copied K2Objects (mixed)
        /// </summary>
        public static readonly string CF_CopiedK2ObjectList = "CF_COPIEDK2OBJECTLIST";
    }
    #endregion


    #region NameGenerationService
    /// <summary>
    /// This class implements the Principal name creation logic.
    /// </summary>
    public sealed class NameGenerationService : SourceCode.Framework.Design.NameCreationService
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NameGenerationService()
            : base()
        {

        }

        internal static string GenerateUniqueName(System.Collections.IEnumerable list, IK2Object item, string prefix)
        {
            // An empty or null item name falls back to the type name, so the null check that
            // follows can never be true.
            string itemName = item.Name;
            if (string.IsNullOrEmpty(itemName))
                itemName = item.GetType().Name;
            string itemIndex = "";
            int index = 0;

            if (itemName == null)
                itemName = SourceCode.Framework.Design.NameCreationService.GenerateValidNameFromText(item.GetType().Name);

            string baseItemName = itemName;

            // The item's own current name counts as unique, so renaming an item to its existing
            // name keeps it unchanged.
            while (!IsNameUnique(list, item, itemName))
            {
                index++;
                itemIndex = index.ToString();
                // The prefix is added only to numbered candidates. With prefix "P", base "Task"
                // and "Task" taken, the candidates are "PTask1", "PTask2" and so on.
                itemName = prefix + baseItemName + itemIndex;

            }
            return itemName;

        }

        internal static string GenerateUniqueName(System.Collections.IEnumerable list, IK2Object item)
        {
            return GenerateUniqueName(list, item, String.Empty);
        }

        private static bool IsNameUnique(System.Collections.IEnumerable list, string nameToCheck)
        {

            foreach (IK2Object _item in list)
            {
                // Case-insensitive comparison, so "Task" and "task" collide.
                if (String.Compare(nameToCheck, _item.Name, true) == 0)
                {
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// This method does the actual name checking for unique names. 
        /// It will conduct the check in such a way that if
        /// people are modifying existing activity/eventual names in such a way,
        /// that they are not breaking or changing the uniqueness of the item
        /// after the name change, then this name change can be accepted safely.
        /// This is important so that we can support renaming of shapes in the 
        /// canvas by users.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="item"></param>
        /// <param name="nameToCheck"></param>
        /// 
        /// <returns></returns>
        private static bool IsNameUnique(System.Collections.IEnumerable list, IK2Object item, string nameToCheck)
        {
            foreach (IK2Object _item in list)
            {
                if (String.Compare(nameToCheck, _item.Name, true) == 0)
                {
                    // A name match on the item itself is ignored, so an item never conflicts with
                    // its own name.
                    if (!Object.ReferenceEquals(item, _item))
                        return false; // Not the the same object as the one we are renaming, so we have breached uniqueness
                }

                ISystemNameSyncable syncItem = _item as ISystemNameSyncable;

                // For items that keep a separate display name, that name must also be unique,
                // apart from the item's own.
                if (syncItem != null)
                    if (String.Compare(nameToCheck, syncItem.DisplayName, true) == 0)
                        if (!Object.ReferenceEquals(item, _item))
                            return false;
            }
            return true;
        }

        /// <summary>
        /// This method generates a unique name based on the provided basename parameter 
        /// and checking whether it does not already exist in the provided list.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="baseName"></param>
        /// <returns></returns>
        public static string GenerateUniqueName(System.Collections.IEnumerable list, string baseName)
        {
            // A null or empty base name is returned unchanged with no uniqueness check.
            if (String.IsNullOrEmpty(baseName))
                return baseName;

            string newItemName = SourceCode.Framework.Design.NameCreationService.GenerateValidNameFromText(baseName);
            string itemIndex = "";
            int index = 0;

            string baseItemName = newItemName;

            while (!IsNameUnique(list, newItemName))
            {
                index++;
                itemIndex = index.ToString();
                // The numbers are appended straight to the base name: with "Activity" and
                // "Activity1" taken, the result is "Activity2".
                newItemName = baseItemName + itemIndex;
            }

            return newItemName;
        }
    }
    #endregion


    #region WorkflowDesignerVerb, WorkflowDesignerVerbCollection
    /// <summary>
    /// Represents a designer verb to be shown in the shell context menu.
    /// </summary>
    public class WorkflowDesignerVerb : DesignerVerb
    {
        private int _id;
        private WorkflowDesignerVerbGroups _groupId;
        private bool _ignoreGroup;

        /// <summary>
        /// Constructs a workflow designer verb instance.
        /// </summary>
        /// <param name="text">The localized name of the verb (ex: "Paste")</param>
        /// <param name="commandId">The command ID of the standard shell command to execute.</param>
        public WorkflowDesignerVerb(string text, CommandID commandId)
            : base(text, null, commandId)
        {
            // Verbs built with a shell command id keep that id and skip the group numbering in the
            // collection.
            _ignoreGroup = true;
        }

        /// <summary>
        /// Constructs a workflow designer verb instance.
        /// </summary>
        /// <param name="text">The localized name of the verb (ex: "Paste")</param>
        /// <param name="handler">The event handler to invoke when the command is executed.</param>
        public WorkflowDesignerVerb(string text, EventHandler handler)
            : base(text, handler)
        {
            // Verbs with a handler and no group go to the selected-item group.
            _groupId = WorkflowDesignerVerbGroups.SelectedItemVerbsGroup;
        }

        /// <summary>
        /// Constructs a workflow designer verb instance.
        /// </summary>
        /// <param name="text">The localized name of the verb (ex: "Paste")</param>
        /// <param name="handler">The event handler to invoke when the command is executed.</param>
        /// <param name="groupId">The ID of the context menu group this menu item should appear.</param>
        public WorkflowDesignerVerb(string text, EventHandler handler, WorkflowDesignerVerbGroups groupId)
            : base(text, handler)
        {
            _groupId = groupId;
        }


        /// <summary>
        /// Gets the command identifier.
        /// </summary>
        /// <value>The command identifier.</value>
        public override CommandID CommandID
        {
            get
            {
                if (_ignoreGroup)
                {
                    return base.CommandID;
                }
                else
                {
                    // Grouped verbs get a fresh command id from the group's base id plus their
                    // position. The number is 0 until the collection assigns one in OnValidate.
                    return new CommandID(StandardCommandIdentifiers.guidStandardCommandsProjectSystem, _id);
                }
            }
        }

        /// <summary>
        /// Sets the unique id of the menu item.
        /// </summary>
        /// <value>The id.</value>
        internal int Id
        {
            set { _id = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the verb is ignoring a grouping.
        /// </summary>
        /// <value><c>true</c> if the verb is ignoring grouping; otherwise, <c>false</c>.</value>
        internal bool IgnoreGroup
        {
            get { return _ignoreGroup; }
        }

        /// <summary>
        /// Gets or sets the group ID.
        /// </summary>
        /// <value>The group ID.</value>
        public WorkflowDesignerVerbGroups GroupId
        {
            // Only code in this assembly can read the group; outside code can set it but not read
            // it.
            internal get { return _groupId; }
            set { _groupId = value; }
        }
    }

    /// <summary>
    /// Represents a collection of designer verbs.
    /// </summary>
    public class WorkflowDesignerVerbCollection : DesignerVerbCollection
    {
        /// <summary>
        /// One counter per group, so each group numbers its verbs from its own base id. Counters
        /// only grow, so removing verbs never frees a number.
        /// </summary>
        private int _counterSelectedItemVerbsGroup;
        private int _counterShowCodeGroup;
        private int _counterEventActionsGroup;
        private int _counterZoomingGroup;
        private int _counterShowGroup;
        private int _counterLabelGroup;
        private int _counterAlignGroup;
        private int _counterDynamicSubGroup;
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowDesignerVerbCollection"/> class.
        /// </summary>
        public WorkflowDesignerVerbCollection()
            : base()
        { }

        /// <summary>
        /// Called right before a designer verb will be added to the simulated "menu".  Used 
        /// for validation purposes and associating menu items with commands.
        /// </summary>
        /// <param name="value">A designer verb item.</param>
        protected override void OnValidate(object value)
        {
            // Plain designer verbs and grouped verbs that ignore grouping take the base validation
            // with no id assignment.
            if (!(value is WorkflowDesignerVerb) || (value is WorkflowDesignerVerb && ((WorkflowDesignerVerb)value).IgnoreGroup))
            {
                //If the verb being added is not a WorkflowDesignerVerb, or if the verb is 
                //a WorkflowDesignerVerb that wants to ignore grouping, then simply call the
                //base class for this method.
                base.OnValidate(value);
                return;
            }

            WorkflowDesignerVerb verb = (WorkflowDesignerVerb)value;
            Guid guidStandardCommandsProjectSystem = StandardCommandIdentifiers.guidStandardCommandsProjectSystem;
            // The guid check reads CommandID, which for a grouped verb always returns the standard
            // project-system guid, so this test only excludes verbs whose type overrides that
            // property.
            if (verb.CommandID.Guid.Equals(guidStandardCommandsProjectSystem))
            {
                // The id is the group's base id plus the number of verbs already added to that
                // group. With a base of 100, the third verb in the group gets 102.
                switch (verb.GroupId)
                {
                    case WorkflowDesignerVerbGroups.SelectedItemVerbsGroup:
                        verb.Id = StandardCommandIdentifiers.SelectedItemVerbsCtxMenuItem.ID + _counterSelectedItemVerbsGroup;
                        ++_counterSelectedItemVerbsGroup;
                        break;
                    case WorkflowDesignerVerbGroups.ShowCodeGroup:
                        verb.Id = StandardCommandIdentifiers.ViewCodeCtxMenuItem.ID + _counterShowCodeGroup;
                        ++_counterShowCodeGroup;
                        break;
                    case WorkflowDesignerVerbGroups.EventActionsGroup:
                        verb.Id = StandardCommandIdentifiers.ViewActionCodeCtxMenuItem.ID + _counterEventActionsGroup;
                        ++_counterEventActionsGroup;
                        break;
                    case WorkflowDesignerVerbGroups.LabelGroup:
                        verb.Id = StandardCommandIdentifiers.ViewLabelCtxMenuItem.ID + _counterLabelGroup;
                        ++_counterLabelGroup;
                        break;
                    case WorkflowDesignerVerbGroups.ShowGroup:
                        verb.Id = StandardCommandIdentifiers.ShowCtxMenuItem.ID + _counterShowGroup;
                        ++_counterShowGroup;
                        break;
                    case WorkflowDesignerVerbGroups.ZoomingGroup:
                        verb.Id = StandardCommandIdentifiers.ZoomCtxMenuItem.ID + _counterZoomingGroup;
                        ++_counterZoomingGroup;
                        break;
                    case WorkflowDesignerVerbGroups.AlignGroup:
                        verb.Id = StandardCommandIdentifiers.AlignCtxMenuItem.ID + _counterAlignGroup;
                        ++_counterAlignGroup;
                        break;
                    case WorkflowDesignerVerbGroups.Dynamic:
                        verb.Id = StandardCommandIdentifiers.DynamicCtxMenuItem.ID + _counterDynamicSubGroup;
                        ++_counterDynamicSubGroup;
                        break;
                }
            }
        }
    }

    #endregion
}
