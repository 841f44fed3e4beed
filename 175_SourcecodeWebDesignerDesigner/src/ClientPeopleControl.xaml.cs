/*
 * Lets the user arrange an activity's recipients into task groups of destination rows, each row
 * being a user, role, group, runtime entry or an entry built from a context rule. The constructor
 * rebuilds the groups from existing destination sets, drag and drop from the context browser or
 * between groups adds, moves or deletes rows, and ApplyToActivity writes the groups back as
 * destination sets. One drag is tracked across OnStartDragging, OnDragOver, OnDragOverTaskGroup,
 * OnDrop and OnFinishDragging through shared fields such as _tryingToDelete, _deleteOnDrop and
 * _droppingTaskGroup. The wizard container must be set before the page is activated or groups are
 * added or removed, because those paths call into it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Xml.Linq;

namespace Sourcecode.WebDesigner.Designer
{
	public partial class ClientPeopleControl : UserControl, IDragDrop, IKeyboardReceiver, IWizardControl, IContextMenu, IDisposable
    {
        /// <summary>
        /// Longest group name shown in a header; a 30-character name is displayed as its first 27
        /// characters plus "...", with the full name in the tooltip.
        /// </summary>
        private const int taskNameLength = 27;

        /// <summary>
        /// Panel handed to every row so it can show its drag visual; it is set later through
        /// SetDragPanel, so rows built in the constructor receive null until then.
        /// </summary>
        private Panel _dragPanel;
        private TaskGroupControl _selectedTaskGroup;
        /// <summary>
        /// Group under the pointer during the latest drag-over. OnDrop, the one-argument
        /// AddDestination and plugin cancellation all act on it, so it must be set by a drag-over
        /// before they run.
        /// </summary>
        private TaskGroupControl _droppingTaskGroup;
        /// <summary>
        /// Drag icon saved before it is swapped for the delete icon, so it can be put back when the
        /// pointer re-enters a task group.
        /// </summary>
        private UserControl _oldDragUserControl;
        private bool _mustUpdateDragIcon;
        /// <summary>
        /// Set when an existing row is dragged outside every group; OnDrop then deletes the row
        /// instead of moving it.
        /// </summary>
        private bool _deleteOnDrop;
        /// <summary>
        /// Whether cancelling the open plugin removes the row it was opened for, which is true for
        /// rows created by a drop.
        /// </summary>
        private bool _deleteOnCancel;
        private UserSearchResultControl _currentPluginDestination;
        private bool _isMinMaxButtonEnabled;
        private WizardContainer _wizardContainer;
        private IWizardControl _emailScreen;
        private bool _thisIsActivePage;
        /// <summary>
        /// Existing row being dragged, set by OnStartDragging; it stays null when the drag comes
        /// from the context browser.
        /// </summary>
        private UserSearchResultControl _currentDragItem;
        /// <summary>
        /// True from OnStartDragging until a drop or the end of the drag; it is what lets a drag
        /// outside the groups become a delete.
        /// </summary>
        private bool _tryingToDelete;
        private bool _isDisposed;
        /// <summary>
        /// Base page height reported through RequiredHeight; one group height is added for each
        /// group beyond the first, up to three groups.
        /// </summary>
        private double _requiredHeight = 245;
        private bool _showRuntimeParticipants = true;
        private bool _replaceDragIcon = true;
        /// <summary>
        /// Cleared while a destination plugin is open, so OnDragOver refuses every drop until
        /// OnPluginFinished runs.
        /// </summary>
        private bool _allowDragDrop = true;

        public bool ShowRuntimeParticipants
        {
            get
            {
                return this._showRuntimeParticipants;
            }
            set
            {
                this._showRuntimeParticipants = value;
            }
        }

        /// <summary>
        /// Same as the four-argument constructor, then records whether runtime participants should
        /// be shown.
        /// </summary>
        public ClientPeopleControl(bool serial, bool runtime, bool notify, SourceCode.WebDesigner.Designer.ObjectModel.EventedList<SourceCode.WebDesigner.Designer.ObjectModel.DestinationSet> destinationSets, bool showRuntimeParticipants)
            : this(serial, runtime, notify, destinationSets)
        {
            this._showRuntimeParticipants = showRuntimeParticipants;
        }
        
        /// <summary>
        /// Builds the page from existing destination sets. The default task group declared in
        /// markup is kept only when destinationSets is empty; otherwise one group control is
        /// created per set.
        /// </summary>
        public ClientPeopleControl(bool serial, bool runtime, bool notify, SourceCode.WebDesigner.Designer.ObjectModel.EventedList<SourceCode.WebDesigner.Designer.ObjectModel.DestinationSet> destinationSets)
		{
			this.InitializeComponent();

            this.MainFrame.Text = Sourcecode.WebDesigner.Designer.Resources.ClientPeopleHeading;

			this.ClientPeopleParticipantName.Text = Sourcecode.WebDesigner.Designer.Resources.ClientPeopleName;
			this.ClientPeopleParticipantType.Text = Sourcecode.WebDesigner.Designer.Resources.ClientPeopleType;
			this.ClientPeopleTaskRoute.Text = Sourcecode.WebDesigner.Designer.Resources.ClientPeopleRoute;
			RuntimeUsers.Content = Sourcecode.WebDesigner.Designer.Resources.ClientPeopleRuntime;
            AddToFavorites.Content = Sourcecode.WebDesigner.Designer.Resources.ClientPeopleFavorites;
			NotifyUsers.Content = Sourcecode.WebDesigner.Designer.Resources.ClientPeopleNotify;
			RouteAllAtOnce.Content = Sourcecode.WebDesigner.Designer.Resources.ClientPeopleRunAtOnce;
			RouteOneAtATime.Content = Sourcecode.WebDesigner.Designer.Resources.ClientPeopleOneAtATime;

            // Buttons
            this.AddButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.AddIcon14(), Sourcecode.WebDesigner.Designer.Resources.ClientPeopleAddTaskGroup);
            this.EditButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.EditIcon14(), Sourcecode.WebDesigner.Designer.Resources.ClientPeopleEditTaskGroup);
            this.RemoveButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.DeleteIcon14(), Sourcecode.WebDesigner.Designer.Resources.ClientPeopleRemoveTaskGroup);

			// Runtime participants are shown as a row inside a group rather than through this
			// checkbox.
			RuntimeUsers.Visibility = Visibility.Collapsed;
            NotifyUsers.IsChecked = notify;
			// The two route options come from the one serial flag, so exactly one of them starts
			// checked.
			RouteAllAtOnce.IsChecked = !serial;
			RouteOneAtATime.IsChecked = serial;

			this.KeyDown += this.ClientPeopleControl_KeyDown;

			this.DefaultTaskGroupControl.ParentControl = this;

            // The page grows by one group height for two sets and by two for three or more, so up
            // to three groups fit without scrolling; for example, three sets add two group heights
            // to both the layout and _requiredHeight.
            if (destinationSets.Count > 0)
            {
                if (destinationSets.Count == 2)
                {
                    this.LayoutRoot.Height += this.DefaultTaskGroupControl.Height;
                    _requiredHeight += this.DefaultTaskGroupControl.Height;
                }
                else if (destinationSets.Count >= 3)
                {
                    this.LayoutRoot.Height += (this.DefaultTaskGroupControl.Height * 2);
                    _requiredHeight += (this.DefaultTaskGroupControl.Height * 2);
                }
                
                // The markup default group is removed only here, so with no sets it stays in place
                // and later receives the runtime row.
                this.TaskGroupList.Children.Clear();
            }
            foreach(SourceCode.WebDesigner.Designer.ObjectModel.DestinationSet destSet in destinationSets )
            {
                TaskGroupControl theTaskGroup = new TaskGroupControl();
                if (!string.IsNullOrEmpty(destSet.Name))
                {
                    string taskGroupName = string.Empty;
                    // Long names are shortened for display only; TaskGroupName keeps the full
                    // name, and that is what ApplyToActivity writes back.
                    if (destSet.Name.Length > taskNameLength)
                        taskGroupName = destSet.Name.Substring(0, taskNameLength) + "...";
                    else
                        taskGroupName = destSet.Name;
                    theTaskGroup.NameText.Text = taskGroupName;
                    ToolTipService.SetToolTip(theTaskGroup.stackPanelHeader, destSet.Name);
                    theTaskGroup.TaskGroupName = destSet.Name;
                }
                theTaskGroup.ParentControl = this;
                foreach (SourceCode.WebDesigner.Designer.ObjectModel.ContextRule rule in destSet.Rules)
                {
                    theTaskGroup.TaskRules.Add(rule);
                }
                // Refreshes the header's rule summary after all the set's rules have been copied
                // in.
                theTaskGroup.UpdateRulesText();
                this.TaskGroupList.Children.Add(theTaskGroup);
                // Rows are rebuilt without opening their plugins (showPlugin false); plugin data,
                // when present, is wrapped again so later edits and saves can use it.
                foreach (SourceCode.WebDesigner.Designer.ObjectModel.Destination dest in destSet.Destinations)
                {
                    this.AddDestination(theTaskGroup, new DestinationTemplate(-1, dest.Name, 
                            dest.DisplayName, dest.Type, dest.DisplayType, dest.DestinationType, 
                            dest.Email, dest.Label, dest.Resolver, dest.Data,
                            !string.IsNullOrEmpty(dest.PluginData) ? new ContextTemplatePlugin(dest.PluginData) : null, 
                            dest.ImageName), false, false);
                }
            }

			// The runtime entry goes into the first group, which is the markup default when no
			// sets were supplied. Its type is "RUNTIME", and that is how ApplyToActivity later
			// recognises it.
			if (runtime)
				this.AddDestination((this.TaskGroupList.Children[0] as TaskGroupControl), new DestinationTemplate(-1, Sourcecode.WebDesigner.Designer.Resources.Destination_RuntimeUser,
						Sourcecode.WebDesigner.Designer.Resources.Destination_RuntimeUser, "RUNTIME", Sourcecode.WebDesigner.Designer.Resources.Destination_RuntimeUser, "", "", "", "", "", null, ""), false, false);
		}

		private void ClientPeopleControl_KeyDown(object sender, KeyEventArgs e)
		{
		}

		public void OnKeyDown(Key key)
		{
		}

		/// <summary>
		/// When an existing row leaves this control during a drag, switches the drag icon to the
		/// delete icon and marks it for restoring if the pointer comes back. The swap is skipped
		/// when the last drag-over refused the drop.
		/// </summary>
		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{
            if (this._replaceDragIcon)
            {
                if (this._tryingToDelete)
                {
                    Page.MainPage.ReplaceDragDropIcon(new Sourcecode.WebDesigner.Designer.ActivityPopupIcons.DeleteActivityIcon(), true);
                    this._mustUpdateDragIcon = true;
                }
            }
		}

		/// <summary>
		/// Decides whether this control accepts the current drag and returns itself as the drop
		/// target, or null to refuse. Only destination and context-rule templates are considered.
		/// </summary>
		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
            if (!_allowDragDrop)
            {
                return null;
            }
            // Reset on every drag-over; the task-group checks clear it again when they refuse a
            // drop.
            this._replaceDragIcon = true;

            if (dragData is DestinationTemplate || dragData is SourceCode.WebDesigner.Designer.ObjectModel.ContextRuleTemplate)
            {
                bool isInTaskGroup = false;

                foreach (TaskGroupControl taskGroup in this.TaskGroupList.Children)
                {
                    // Hit-tests each group's expander rectangle in its own coordinates; the strict
                    // comparisons leave out the exact border pixels.
                    Point p = e.GetPosition(taskGroup.ExpanderRect);
                    if ((p.X > 0) && (p.X < taskGroup.ExpanderRect.ActualWidth) && (p.Y > 0) && (p.Y < taskGroup.ExpanderRect.ActualHeight))
                    {
                        isInTaskGroup = true;
                        this._droppingTaskGroup = taskGroup;
                        return this.OnDragOverTaskGroup(dragData, e);
                    }
                }

                if (!isInTaskGroup)
                {
                    if (dragData is DestinationTemplate)
                    {
                      
                        // An existing row dragged outside every group becomes a pending delete:
                        // the current icon is saved, the delete icon is shown and OnDrop will
                        // remove the row. The check on the current icon keeps this from happening
                        // again on every mouse move.
                        if (this._tryingToDelete)
                        {
                            if (!(Page.MainPage.CurrentDragIcon is Sourcecode.WebDesigner.Designer.ActivityPopupIcons.DeleteActivityIcon))
                            {
                                this._deleteOnDrop = true;
                                this._oldDragUserControl = Page.MainPage.CurrentDragIcon;
                                Page.MainPage.ReplaceDragDropIcon(new Sourcecode.WebDesigner.Designer.ActivityPopupIcons.DeleteActivityIcon(), true);
                                this._mustUpdateDragIcon = true;
                            }
                        }
                        // Outside the groups only a drag of an existing row is accepted, as a
                        // delete; new templates from the context browser must land on a group.
                        if (this._currentDragItem != null)
                            return this;
                    }
                }
            }

            return null;
		}

        /// <summary>
        /// Decides whether the group under the pointer accepts the drag, and restores the normal
        /// drag icon if it had been swapped for the delete icon.
        /// </summary>
        private IDragDrop OnDragOverTaskGroup(object dragData, MouseEventArgs e)
        {
            // A runtime entry may only be dropped while there is a single task group.
            if (this.TaskGroupList.Children.Count > 1 && dragData is DestinationTemplate && 
               (dragData as DestinationTemplate).Type == "RUNTIME")
            {
                this._replaceDragIcon = false;
                return null;
            }

            // The first group drag-over remembers the current icon. If a delete icon was shown
            // since then, the saved icon is put back and forgotten, and the pending delete is
            // cancelled below.
            if (this._oldDragUserControl == null)
            {
                this._oldDragUserControl = Page.MainPage.CurrentDragIcon;
            }
            else if (this._mustUpdateDragIcon)
            {
                Page.MainPage.ReplaceDragDropIcon(this._oldDragUserControl, true);
                this._oldDragUserControl = null;
            }
            this._mustUpdateDragIcon = false;
            this._deleteOnDrop = false;

            if (dragData is DestinationTemplate)
            {
                DestinationTemplate destination = dragData as DestinationTemplate;
                // A destination already in the target group, matched on name, resolver, label,
                // email and type, is refused, so a group never holds two identical rows through
                // dragging.
                foreach (UserSearchResultControl child in this._droppingTaskGroup.UsersList.Children)
                {
                    if (child.DestinationTemplate.Name == destination.Name &&
                        child.DestinationTemplate.Resolver == destination.Resolver &&
                        child.DestinationTemplate.Label == destination.Label &&
                        child.DestinationTemplate.Email == destination.Email &&
                        child.DestinationTemplate.Type == destination.Type)
                    {
                        this._replaceDragIcon = false;
                        return null;
                    }
                }

                return this;
            }
            else if (dragData is SourceCode.WebDesigner.Designer.ObjectModel.ContextRuleTemplate)
            {
                // Context rules are wrapped as destination templates so they can be compared with
                // the group's rows through IsTheSameAs.
                DestinationTemplate template = new DestinationTemplate(dragData as SourceCode.WebDesigner.Designer.ObjectModel.ContextRuleTemplate);
                foreach (UserSearchResultControl child in this._droppingTaskGroup.UsersList.Children)
                {
                    if (template.IsTheSameAs(child.DestinationTemplate))
                    {
                        this._replaceDragIcon = false;
                        return null;
                    }
                }
                return this;
            }


            return null;
        }

		/// <summary>
		/// Completes a drag accepted by OnDragOver: it deletes a row dragged outside the groups,
		/// moves an existing row between groups, or adds a new row from the context browser to
		/// _droppingTaskGroup.
		/// </summary>
		public void OnDrop(object dragData, MouseEventArgs e)
		{
            _tryingToDelete = false;

            if (this._deleteOnDrop)
            {
                if (dragData is DestinationTemplate)
                {
                    DestinationTemplate destinationData = dragData as DestinationTemplate;
                    TaskGroupControl originalTaskGroup = null;
                    // Finds the group that holds the dragged row, then removes the first row in
                    // that group whose name, resolver, label, email and type match the drag data.
                    foreach (TaskGroupControl taskGroup in this.TaskGroupList.Children)
                    {
                        foreach (UserSearchResultControl userResult in taskGroup.UsersList.Children)
                        {
                            if (userResult == this._currentDragItem)
                            {
                                originalTaskGroup = taskGroup;
                                break;
                            }
                        }

                        if (originalTaskGroup != null)
                        {
                            foreach (UserSearchResultControl userResult in originalTaskGroup.UsersList.Children)
                            {
                                if (userResult.DestinationTemplate.Name == destinationData.Name &&
                                    userResult.DestinationTemplate.Resolver == destinationData.Resolver &&
                                    userResult.DestinationTemplate.Label == destinationData.Label &&
                                    userResult.DestinationTemplate.Email == destinationData.Email &&
                                    userResult.DestinationTemplate.Type == destinationData.Type)
                                {
                                    originalTaskGroup.RemoveUser(userResult);
                                    break;
                                }
                            }

                            break;
                        }
                    }
                }

                this._deleteOnDrop = false;
            }
            else
            {
                // Locates the dragged row's current group, if any. For a drag from the context
                // browser _currentDragItem is null and no group is found.
                TaskGroupControl currentTaskGroup = null;
                foreach (TaskGroupControl taskGroup in this.TaskGroupList.Children)
                {
                    if (taskGroup.UsersList.Children.Contains(this._currentDragItem))
                    {
                        currentTaskGroup = taskGroup;
                        break;
                    }
                }

                if (dragData is DestinationTemplate)
                {
                    // Drops whose type is exactly "<RUNTIME>" are ignored; every other destination
                    // is moved or added.
                    if ((dragData as DestinationTemplate).Type != "<RUNTIME>")
                    {
                        if (this._currentDragItem != null)
                        {
                            if (currentTaskGroup != null)
                            {
                                currentTaskGroup.RemoveUser(this._currentDragItem);

                            }
                            this._droppingTaskGroup.AddUser(this._currentDragItem);
                        }
                        else
                        {
                            // New destinations are added without opening their plugin but marked
                            // to be deleted if a plugin later opened on them is cancelled.
                            this.AddDestination(dragData as DestinationTemplate, false, true);
                        }
                    }
                }
                else if (dragData is SourceCode.WebDesigner.Designer.ObjectModel.ContextRuleTemplate)
                {
                    if (this._currentDragItem != null)
                    {
                        if (currentTaskGroup != null)
                        {
                            currentTaskGroup.RemoveUser(this._currentDragItem);
                        }
                        this._droppingTaskGroup.AddUser(this._currentDragItem);
                    }
                    else
                    {
                        // Rows created from a context rule open their plugin immediately, and
                        // cancelling it removes the new row again.
                        this.AddDestination(new DestinationTemplate(dragData as SourceCode.WebDesigner.Designer.ObjectModel.ContextRuleTemplate), true, true);
                    }
                }
            }

            // Clears the dragged row so the next drag from the context browser is not taken for a
            // move.
            this._currentDragItem = null;
		}

        /// <summary>
        /// Opens the destination's plugin editor and disables drag and drop until OnPluginFinished
        /// runs. The row and the delete-on-cancel choice are recorded only when ShowPlugin reports
        /// that it opened.
        /// </summary>
        internal void ShowUserPlugin(UserSearchResultControl item, DestinationTemplate destination, bool deleteOnCancel)
		{
            this._allowDragDrop = false;
            if (MainApplication.MainApplicationControl.ShowPlugin(destination, destination.Plugin, string.Empty,
                false, this.OnPluginFinished, false, string.Empty, string.Empty, true))
            {
                this._deleteOnCancel = deleteOnCancel;
                this._currentPluginDestination = item;
            }
		}

		/// <summary>
		/// Plugin callback. On success it puts the returned display value on the row and its
		/// template; on cancel it can remove the row that opened the plugin.
		/// </summary>
		private void OnPluginFinished(ContextTemplatePlugin plugin, DestinationTemplate template, string updatedDisplayValue, string[] updatedReturnValues, bool isCancelled)
		{
            this._allowDragDrop = true;

            if (!isCancelled)
            {
                if (!string.IsNullOrEmpty(updatedDisplayValue))
                {
                    this._currentPluginDestination.DestinationTemplate.DisplayName = updatedDisplayValue;
                    this._currentPluginDestination.NameText.Text = updatedDisplayValue;
					// Reads the plugin's user data as XML (XElement.Parse throws if it is not well
					// formed); a root element named InlineFunction, in any letter case, changes
					// the template type to "InlineFunction", which ApplyToActivity treats
					// specially.
					if (string.Equals(XElement.Parse(plugin.UserData).Name.LocalName, "InlineFunction", StringComparison.OrdinalIgnoreCase))
						template.Type = "InlineFunction";
                }
            }
            else
            {
                // Removes the row from _droppingTaskGroup, the group of the latest drag, which is
                // where new rows are dropped.
                if (this._deleteOnCancel && this._droppingTaskGroup != null)
                    this._droppingTaskGroup.RemoveUser(this._currentPluginDestination);
            }
		}
 
        /// <summary>
        /// Adds to the group of the latest drag, so it depends on a preceding drag-over having set
        /// _droppingTaskGroup.
        /// </summary>
        public void AddDestination(DestinationTemplate destination, bool showPlugin, bool deleteOnCancel)
        {
            this.AddDestination(this._droppingTaskGroup, destination, showPlugin, deleteOnCancel);
        }
        
        /// <summary>
        /// Builds a row for the destination in the given group, choosing its icon from the type,
        /// and opens the plugin when asked and the destination has one.
        /// </summary>
        public void AddDestination(TaskGroupControl taskGroup, DestinationTemplate destination, bool showPlugin, bool deleteOnCancel)
        {
            UserControl image = null;
            UserControl icon = null;

            // Type must not be null, since ToUpper is called on it. Types not listed, such as data
            // or expression entries, fall to the default icon.
            switch (destination.Type.ToUpper())
            {
                case "RUNTIME":
                    image = new PeopleIcons.RuntimeUserIcon();
                    icon = new PeopleIcons.RuntimeUserIcon();
                    break;
                case "ROLE":
                    image = new PeopleIcons.RoleIcon();
                    icon = new PeopleIcons.RoleIcon();
                    break;
                case "GROUP":
                    image = new PeopleIcons.UserGroupIcon();
                    icon = new PeopleIcons.UserGroupIcon();
                    break;
                case "USER":
                    image = new PeopleIcons.UserIcon();
                    icon = new PeopleIcons.UserIcon();
                    break;
                case "ORIGINATORMANAGER":
                    image = new PeopleIcons.OriginatorManagerIcon();
                    icon = new PeopleIcons.OriginatorManagerIcon();
                    break;
                default:
                    image = new PeopleIcons.OriginatorIcon();
                    icon = new PeopleIcons.OriginatorIcon();
                    break;
            }

            // Two controls are built, each with its own icon instance, because one visual element
            // cannot sit in two places; the first is handed to the row that is actually added to
            // the group.
            UserSearchResultControl destinationResult = new UserSearchResultControl(this, icon, null, 
                destination, null);
            UserSearchResultControl result = new UserSearchResultControl(this, image, destinationResult, 
                destination, this._dragPanel, true);

            taskGroup.AddUser(result);

            ToolTipService.SetToolTip(result, destination.Name);

            if (destination.Plugin != null && showPlugin)
            {
                this.ShowUserPlugin(result, destination, deleteOnCancel);
            }
        }

		public bool IsMinMaxButtonEnabled
		{
			get
			{
				return this._isMinMaxButtonEnabled;
			}
			set
			{
				this._isMinMaxButtonEnabled = value;
			}
		}

		public bool ShowDataFieldsInContextBrowser 
		{
			get
			{
				return true;
			}
		}

		public bool ShowReferenceFieldsInContextBrowser 
		{
			get
			{
				return true;
			}
		}

        /// <summary>
        /// Validates the page before leaving it: it must be active, have at least one group, every
        /// group must have a row, and a lone group must not carry rules. Each failing check shows
        /// its message and returns false only when showMessages is true; otherwise checking carries
        /// on to the next test.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            if (!this._thisIsActivePage)
                return false;

            if (this.TaskGroupList.Children.Count == 0)
            {
                if (showMessages)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.ClientPeopleControl_InvalidTaskGroups1, false);
                    return false;
                }
            }

            bool isMissingUsers = false;
            int taskGroupsMissingNames = 0;
            // Stops at the first group without rows; groups that have rows but no rules are only
            // counted.
            foreach (TaskGroupControl taskGroup in this.TaskGroupList.Children)
            {
                if (taskGroup.UsersList.Children.Count == 0)
                {
                    isMissingUsers = true;
                    break;
                }
                else if (taskGroup.TaskRules.Count == 0)
                {
                    taskGroupsMissingNames++;
                }
            }

            if (isMissingUsers)
            {
                if (showMessages)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.ClientPeopleControl_InvalidTaskGroups2, false);
                    return false;
                }
            }

            // With a single group, rules have nothing to choose between, so a single group with
            // rules fails validation.
            if (this.TaskGroupList.Children.Count == 1 && (this.TaskGroupList.Children[0] as TaskGroupControl).TaskRules.Count > 0)
            {
                if (showMessages)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.ClientPeopleControl_InvalidTaskGroups4, false);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the page's settings onto the activity and replaces its destination sets with one
        /// set per task group, in display order. IsChecked.Value is read directly, so the
        /// checkboxes and radio buttons must not be in the indeterminate state.
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {

            activity.SerialActivity = this.RouteOneAtATime.IsChecked.Value;
            // Reset first and set again only if some group holds a runtime row.
            activity.SpecifyUsersAtRuntime = false;
            activity.Notification = this.NotifyUsers.IsChecked.Value;

            SourceCode.WebDesigner.Designer.ObjectModel.EventedList<SourceCode.WebDesigner.Designer.ObjectModel.DestinationSet> taskGroups = 
                new SourceCode.WebDesigner.Designer.ObjectModel.EventedList<SourceCode.WebDesigner.Designer.ObjectModel.DestinationSet>();

            foreach (TaskGroupControl taskGroup in this.TaskGroupList.Children)
            {
                SourceCode.WebDesigner.Designer.ObjectModel.DestinationSet set = new SourceCode.WebDesigner.Designer.ObjectModel.DestinationSet(taskGroup.TaskGroupName);
                foreach (SourceCode.WebDesigner.Designer.ObjectModel.Rule rule in taskGroup.TaskRules)
                {
                    set.Rules.Add(rule);
                }
                foreach (UserSearchResultControl user in taskGroup.UsersList.Children)
                {
                    // Runtime rows are not written as destinations; they only turn on
                    // SpecifyUsersAtRuntime.
                    if (user.DestinationTemplate.Type == "RUNTIME")
                    {
                        activity.SpecifyUsersAtRuntime = true;
                    }
                    else
                    {
                        SourceCode.WebDesigner.Designer.ObjectModel.Destination destination = new SourceCode.WebDesigner.Designer.ObjectModel.Destination(user.DestinationTemplate.Label);
                        destination.Name = user.DestinationTemplate.Name;
                        destination.Email = user.DestinationTemplate.Email;
                        destination.Resolver = user.DestinationTemplate.Resolver;
                        destination.Type = user.DestinationTemplate.Type;

                        // For data, expression, inline-function and SmartObject rows the
                        // destination type comes from the type chosen in the row's combo box; all
                        // other rows reuse the template type.
                        if (user.DestinationTemplate.Type.ToLower() == "data" || user.DestinationTemplate.Type.ToLower() == "expression" || user.DestinationTemplate.Type.ToLower() == "inlinefunction" || user.DestinationTemplate.Type.ToLower() == "smartobject" || string.Equals(user.DestinationTemplate.Type, "smartobjectitem", StringComparison.OrdinalIgnoreCase))
                            destination.DestinationType = user.TypeCombo.SelectedItemData.ToString();
                        else
                            destination.DestinationType = user.DestinationTemplate.Type;
                        destination.DisplayType = user.DestinationTemplate.DisplayType;
                        destination.DisplayName = user.DestinationTemplate.DisplayName;
                        destination.ImageName = user.DestinationTemplate.ImageName;
                        destination.Data = user.DestinationTemplate.Data;
                        // Plugin settings are saved as XML so the constructor can rebuild the
                        // plugin from PluginData.
                        destination.PluginData = user.DestinationTemplate.Plugin != null ? user.DestinationTemplate.Plugin.GetXml() : string.Empty;

                        set.Destinations.Add(destination);

                        // With the favourites option ticked, every non-runtime destination of
                        // every group is saved as a favourite.
                        if (this.AddToFavorites.IsChecked.Value)
                        {
                            MainApplication.MainApplicationControl.TopRibbon.SaveFavourite(destination);
                        }
                    }
                }

                taskGroups.Add(set);
            }

            activity.DestinationSets = taskGroups;
        }

        /// <summary>
        /// Stores the container. When more than one group already exists it applies the same search
        /// defaults AddTaskGroup sets on reaching two groups.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;

            if (this.TaskGroupList != null && this.TaskGroupList.Children.Count > 1)
            {
                this._wizardContainer.SetUserSearchDefaults(false, true, true, false);                
            }
        }

        /// <summary>
        /// Keeps the email notification page in the wizard only while notification is ticked;
        /// nothing happens until OnActivated has found that page.
        /// </summary>
        private void CheckEmailScreen()
        {
            if (this._emailScreen != null)
            {
                if (!this.NotifyUsers.IsChecked.Value)
                {
                    this._wizardContainer.RemovePage(this._emailScreen);
                }
                else
                {
                    this._wizardContainer.AddPage(this._emailScreen);
                }
            }
        }

        /// <summary>
        /// Runs each time the page is shown. It marks the page active, which IsComplete requires,
        /// shows the context browser and finds the email notification page so the notify checkbox
        /// can add or remove it.
        /// </summary>
        public void OnActivated()
        {
            this._thisIsActivePage = true;
            this._wizardContainer.ResetButtonStates();

			// Display the context browser
			this._wizardContainer.ShowContextBrowser();

			// The first wizard page, when it is a ClientWizardControl on its first run, is flagged
			// as batch processed.
			ClientWizardControl addNewActivityScreen = this._wizardContainer.Pages.Count > 0 ? this._wizardContainer.Pages[0] as ClientWizardControl : null;

			if (addNewActivityScreen != null)
			{
				if (addNewActivityScreen.FirstRun)
					addNewActivityScreen.BatchProcessed = true;
			}

			if (this._emailScreen == null)
			{
				// The email page is recognised by the full type name of its top plugin; the search
				// runs until found, and if several pages match the last one is kept.
				foreach (IWizardControl screen in this._wizardContainer.Pages)
				{
					PluginContainer pc = screen as PluginContainer;
					if (pc != null)
					{
						if (pc.TopPlugin != null && pc.TopPlugin.GetType().FullName == "SourceCode.WebDesigner.DesignerPlugin.General.Client.EmailNotifications")
						{
							this._emailScreen = screen;
						}
					}
				}
			}

			this.CheckEmailScreen();
        }

        #region "IWizardControl Properties"

        public string PageTitle
        {
            get
            {
                return Sourcecode.WebDesigner.Designer.Resources.ClientPeople_Title;
            }
        }

        /// <summary>
        /// The heading is whatever step name the container reports, so it needs the container to be
        /// set.
        /// </summary>
        public string PageHeading
        {
            get
            {
                string stepName = this._wizardContainer.GetStepName();

                return stepName;
            }
        }

        public string ContextBrowserHeading
        {
            get
            {
                return string.Empty;
            }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool RequiresUsersSearch
        {
            get
            {
                return true;
            }
        }

        public double RequiredHeight
        {
            get
            {
                return this._requiredHeight;
            }
        }

        public void OnDeactivated()
        {
        }

        public bool TryFinish()
        {
			// When on this page and the user tries to finish the designer wizard
			// this method gets called
            return true;
        }

        public double RequiredWidth
        {
            get
            {
                return 460;
            }
        }

        public bool BeforeNext()
        {
            return true;
        }        

        /// <summary>
        /// Going back deactivates the page, so IsComplete returns false until OnActivated runs
        /// again.
        /// </summary>
        public bool BeforeBack()
        {
            this._thisIsActivePage = false;
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public Point Location
        {
            get
            {
                return new Point(0, 0);
            }
            set
            {
            }
        }

        public void OnClose()
        {
        }

        public bool RequiresIcon
        {
            get
            {
                return true;
            }
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }
        
        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true;
            }
        }

        public string ContextBrowserType
        {
            get
            {
                return "Destinations";
            }
        }

        #endregion

        /// <summary>
        /// Stores the panel and passes it to every existing row, since rows built earlier were
        /// given the previous panel.
        /// </summary>
        public void SetDragPanel(Panel panel)
        {
            this._dragPanel = panel;
            foreach (TaskGroupControl taskGroup in this.TaskGroupList.Children)
            {
                foreach (UserSearchResultControl user in taskGroup.UsersList.Children)
                {
                    user.SetDragPanel(this._dragPanel);
                }
            }
        }

		/// <summary>
		/// Called when an existing row starts to be dragged. It records the row and arms the
		/// delete-by-dragging-out behaviour used by OnDragOver and OnDrop.
		/// </summary>
		internal void OnStartDragging(UserSearchResultControl item)
        {
			this._tryingToDelete = true;
            this._mustUpdateDragIcon = false;
            this._currentDragItem = item;
		}

		/// <summary>
		/// Shows a context menu for the group header or the row under the pointer; the event is
		/// always marked handled, even when nothing is hit.
		/// </summary>
		public void OnContextMenu(ContextMenuEventArgs e)
		{
			e.Handled = true;
            
            bool handledMenu = false;

            foreach (TaskGroupControl taskGroup in this.TaskGroupList.Children)
            {
                // The pointer's position relative to the element is found by subtracting the
                // element's offset within the main page from the event location.
                MatrixTransform transform = taskGroup.ExpanderRect.TransformToVisual(Page.MainPage) as MatrixTransform;

                Point p = new Point(e.Location.X - transform.Matrix.OffsetX, e.Location.Y - transform.Matrix.OffsetY);

                // Only the top 22 pixels of a group, its header band, open the group menu, which
                // then selects that group so Delete and Edit act on it.
                if ((p.X > 0) && (p.X < taskGroup.ExpanderRect.ActualWidth) && (p.Y > 0) && (p.Y < 22))
                {
                    this.SelectTaskGroup(taskGroup);
                    RightClickControl control = new RightClickControl();
                    control.SetDeleteEditOnly(true);
                    System.Windows.Controls.Primitives.Popup pop = Page.MainPage.ShowPopup(control, null, false, e.Location);
                    handledMenu = true;

                    EventHandler del = null;
                    // The close handler runs once: it applies the chosen action, disposes the menu
                    // and unsubscribes itself so the closure no longer keeps the menu and popup
                    // alive.
                    del = delegate(object sender, EventArgs args)
                    {
                        pop.IsOpen = false;
                        if (control.Result == RightClickMenuResults.Delete)
                            this.RemoveTaskGroup();
                        else if (control.Result == RightClickMenuResults.Edit)
                            this.EditTaskGroup();

                        control.Dispose();
                        control.Closed -= del;
                        control = null;
                        pop = null;
                        del = null;
                    };
                    control.Closed += del;
                    break;
                }
            }

            if (!handledMenu)
            {
                // With no header hit, rows are tested; the first row containing the pointer gets
                // the menu, and the outer loop stops once a row has been handled.
                foreach (TaskGroupControl taskGroup in this.TaskGroupList.Children)
                {
                    foreach (UserSearchResultControl userSearchResultControl in taskGroup.UsersList.Children)
                    {
                        MatrixTransform transform = userSearchResultControl.TransformToVisual(Page.MainPage) as MatrixTransform;

                        Point p = new Point(e.Location.X - transform.Matrix.OffsetX, e.Location.Y - transform.Matrix.OffsetY);

                        if ((p.X > 0) && (p.X < userSearchResultControl.ActualWidth) && (p.Y > 0) && (p.Y < userSearchResultControl.ActualHeight))
                        {
                            userSearchResultControl.EnsureSelected();
                            handledMenu = true;
                            RightClickControl control = new RightClickControl();
                            control.SetDeleteEditOnly(userSearchResultControl.DestinationTemplate.Plugin != null);
                            System.Windows.Controls.Primitives.Popup pop = Page.MainPage.ShowPopup(control, null, false, e.Location);
                            EventHandler del = null;
                            del = delegate(object sender, EventArgs args)
                            {
                                userSearchResultControl.ResetSelected();
                                pop.IsOpen = false;
                                // Deleting a row also clears the dragged-row field, so a later
                                // drop does not try to move a row that is gone.
                                if (control.Result == RightClickMenuResults.Delete)
                                {
                                    taskGroup.RemoveUser(userSearchResultControl);
                                    this._currentDragItem = null;
                                }
                                else if (control.Result == RightClickMenuResults.Edit)
                                {
                                    // Edit reopens the row's plugin without delete-on-cancel, so
                                    // cancelling keeps the row.
                                    this.ShowUserPlugin(userSearchResultControl, userSearchResultControl.DestinationTemplate, false);
                                }

                                control.Dispose();
                                control.Closed -= del;
                                control = null;
                                pop = null;
                                del = null;
                            };
                            control.Closed += del;
                            break;
                        }
                    }

                    if (handledMenu)
                        break;
                }                
            }
		}

		/// <summary>
		/// Ends the drag: a later drag outside the groups no longer deletes, and the saved drag
		/// icon is forgotten.
		/// </summary>
		internal void OnFinishDragging(UserSearchResultControl userSearchResultControl)
		{
			this._tryingToDelete = false;
			this._oldDragUserControl = null;
		}

        public bool IsDisposed
        {
            get
            {
                return this._isDisposed;
            }
        }

		/// <summary>
		/// Drops references to the container, panels and rows, disposes every group and empties the
		/// list, after which the page should not be used.
		/// </summary>
		public void Dispose()
		{
            this._isDisposed = true;
            this._currentDragItem = null;
            this._currentPluginDestination = null;
            this._dragPanel = null;
            this._oldDragUserControl = null;
            this._wizardContainer = null;
            this._selectedTaskGroup = null;
            this._droppingTaskGroup = null;

            foreach (TaskGroupControl taskGroup in this.TaskGroupList.Children)
            {
                taskGroup.Dispose();
            }

            this.TaskGroupList.Children.Clear();
		}

        private void NotifyUsers_Checked(object sender, RoutedEventArgs e)
        {
            this.CheckEmailScreen();
        }

        private void NotifyUsers_Unchecked(object sender, RoutedEventArgs e)
        {
            this.CheckEmailScreen();
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			this.AddTaskGroup();
        }

        /// <summary>
        /// Builds a default name from the resource pattern and the number, and if any group already
        /// has that name, ignoring case, tries the next number. For example, with default names for
        /// 2 and 3 taken, a call with 2 recurses to 3 and returns the name for 4.
        /// </summary>
        private string CreateUniqueDefaultTaskListName(int taskNumber)
        {
            bool nameFound = true;
            string taskGroupName = string.Format(Sourcecode.WebDesigner.Designer.Resources.TaskGroupDefaultNameWithNumber, taskNumber);

            foreach (TaskGroupControl tgControl in this.TaskGroupList.Children)
            {
                if (tgControl.TaskGroupName.ToLower() == taskGroupName.ToLower())
                {
                    nameFound = false;
                    break;
                }
            }

            if (!nameFound)
                return CreateUniqueDefaultTaskListName(taskNumber += 1);
            else
                return taskGroupName;
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            this.EditTaskGroup();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveTaskGroup();
            this.UpdateLayout();
        }

        /// <summary>
        /// Marks exactly the given group as selected, clears the flag on all the others and updates
        /// the button states.
        /// </summary>
        internal void SelectTaskGroup(TaskGroupControl taskGroupControl)
        {
            this._selectedTaskGroup = taskGroupControl;
            foreach (TaskGroupControl tgControl in this.TaskGroupList.Children)
            {
                if (tgControl == this._selectedTaskGroup)
                    tgControl.IsSelected = true;
                else
                    tgControl.IsSelected = false;
            }

            this.CheckButtons();
        }

		/// <summary>
		/// Removes the selected group and shrinks the page by one group height when one or two
		/// groups remain, mirroring the growth in AddTaskGroup: going from 3 to 2 groups shrinks,
		/// going from 4 to 3 does not.
		/// </summary>
		private void RemoveTaskGroup()
        {
            if (this._selectedTaskGroup != null)
            {
                this._selectedTaskGroup.Dispose();
                this.TaskGroupList.Children.Remove(this._selectedTaskGroup);
                this._selectedTaskGroup = null;
                this.CheckButtons();
                if (this.TaskGroupList.Children.Count < 3 && this.TaskGroupList.Children.Count > 0)
                {
                    TaskGroupControl ctrl = new TaskGroupControl();
                    this.LayoutRoot.Height -= ctrl.Height;
                    this._requiredHeight -= ctrl.Height;
					this._wizardContainer.RefreshCurrentPageSize();
                }
                // One remaining group restores the single-group search defaults; removing the last
                // group adds a fresh default group, so the page always keeps at least one.
                if (this.TaskGroupList.Children.Count == 1)
                    this._wizardContainer.SetUserSearchDefaults(true, true, true, false);
                else if (this.TaskGroupList.Children.Count == 0)
                {
                    this.AddTaskGroup();
                }
            }
        }

        /// <summary>
        /// Opens the selected group in an edit popup inside its own wizard container; the group
        /// changes only if the popup is finished and passes its own validation.
        /// </summary>
        internal void EditTaskGroup()
        {
            if (this._selectedTaskGroup != null)
            {
                string taskGroupName = string.Empty;
                // A group without a stored name takes the name shown in its header, which may be
                // the shortened display form.
                if (this._selectedTaskGroup.TaskGroupName.Length == 0)
                    this._selectedTaskGroup.TaskGroupName = this._selectedTaskGroup.NameText.Text;

                List<SourceCode.WebDesigner.Designer.ObjectModel.ContextRule> rules = new List<SourceCode.WebDesigner.Designer.ObjectModel.ContextRule>();
                if (this._selectedTaskGroup.TaskRules != null)
                {
                    foreach (SourceCode.WebDesigner.Designer.ObjectModel.ContextRule rule in this._selectedTaskGroup.TaskRules)
                    {
                        // Rules are deep copies, so edits made in the popup do not reach the group
                        // unless UpdateTaskGroup applies them.
                        rules.Add((SourceCode.WebDesigner.Designer.ObjectModel.ContextRule)rule.Copy(true));
                    }
                }
                else
                {
                    rules = null;
                }
                // The last argument tells the editor whether this is the only group.
                TaskGroupEditControl taskGroupEditPopup = new TaskGroupEditControl(this._selectedTaskGroup.TaskGroupName, rules, this.TaskGroupList.Children.Count == 1);
                WizardContainer popContainer = new WizardContainer();
                popContainer.AddPage(taskGroupEditPopup);
                System.Windows.Controls.Primitives.Popup popup = Page.MainPage.ShowPopup(popContainer, null, true);
                Panel popDragPanel = Page.MainPage.GetPopupDragPanel(popup);
                popContainer.SetDragPanel(popDragPanel);
                EventHandler closedDel = null;
                // On close the popup is disposed and hidden, and the handler unsubscribes itself;
                // the group is updated only when the popup finished and is complete.
                closedDel = delegate(object sender, EventArgs args)
                {
                    if (popContainer.Finished && taskGroupEditPopup.IsComplete(true))
                    {
                        taskGroupEditPopup.UpdateTaskGroup(this._selectedTaskGroup);
                        taskGroupEditPopup.Dispose();
                        taskGroupEditPopup = null;
                    }

                    popContainer.Dispose();

                    popup.IsOpen = false;
                    popup.Child = null;
                    popContainer.Closed -= closedDel;
                    closedDel = null;
                    popContainer = null;
                    popup = null;
                };
                popContainer.Closed += closedDel;
            }
        }

        /// <summary>
        /// Appends a group with the first free default name, shortened for display like loaded
        /// names, and grows the page for the second and third groups only.
        /// </summary>
        private void AddTaskGroup()
		{
            TaskGroupControl taskGroup = new TaskGroupControl();
            int taskCount = this.TaskGroupList.Children.Count + 1;
            taskGroup.NameText.Text = this.CreateUniqueDefaultTaskListName(taskCount);
            string taskGroupName = this.CreateUniqueDefaultTaskListName(taskCount);
            if (taskGroupName.Length > taskNameLength)
                taskGroup.NameText.Text = taskGroupName.Substring(0, taskNameLength) + "...";
            else
                taskGroup.NameText.Text = taskGroupName;

            ToolTipService.SetToolTip(taskGroup.stackPanelHeader, taskGroupName);
            taskGroup.TaskGroupName = taskGroupName;
            taskGroup.TaskGroupName = this.CreateUniqueDefaultTaskListName(taskCount);
            taskGroup.ParentControl = this;
            this.TaskGroupList.Children.Add(taskGroup);
            if (this.TaskGroupList.Children.Count <= 3 && this.TaskGroupList.Children.Count > 1)
            {
                this.LayoutRoot.Height +=taskGroup.Height;
                this._requiredHeight += taskGroup.Height;
				this._wizardContainer.RefreshCurrentPageSize();
            }
            // Reaching two groups switches the user search to the multi-group defaults;
            // RemoveTaskGroup switches back when one group remains.
            if (this.TaskGroupList.Children.Count == 2)
                this._wizardContainer.SetUserSearchDefaults(false, true, true, false);
        }

        /// <summary>
        /// Checks the add, edit, remove buttons based on whether a task group is selected or not
        /// </summary>
        private void CheckButtons()
        {
            // Add is always enabled; Edit and Remove need a selected group.
            this.AddButton.IsEnabled = true;
            this.RemoveButton.IsEnabled = false;
            this.EditButton.IsEnabled = false;

            if (this._selectedTaskGroup != null)
            {
                this.EditButton.IsEnabled = true;
                this.RemoveButton.IsEnabled = true;
            }
        }

        public int HelpId 
        { 
            get 
            {
                return 10109;
            } 
        }

        /// <summary>
        /// Enter moves the wizard on and Escape cancels it; the key handlers below all forward
        /// here.
        /// </summary>
        private void OnKeyPress(Key key)
        {
            if (key == Key.Enter)
            {
                this._wizardContainer.InvokeNext();
            }
            else if (key == Key.Escape)
            {
                this._wizardContainer.InvokeCancel();
            }
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            this.OnKeyPress(e.Key);
        }

        private void AddButton_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyPress(e.Key);
        }

        private void EditButton_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyPress(e.Key);
        }

        private void RemoveButton_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyPress(e.Key);
        }

        private void RuntimeUsers_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyPress(e.Key);
        }

        private void AddToFavorites_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyPress(e.Key);
        }

        private void NotifyUsers_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyPress(e.Key);
        }

        private void RouteAllAtOnce_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyPress(e.Key);
        }

        private void RouteOneAtATime_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyPress(e.Key);
        }

        #region IWizardControl Members


        /// <summary>
        /// This page validates synchronously, so the asynchronous completion check is never used.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        #endregion

        /// <summary>
        /// The page is ready as soon as it is built, so the host is notified at once, on the
        /// calling thread.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }
    }
}
