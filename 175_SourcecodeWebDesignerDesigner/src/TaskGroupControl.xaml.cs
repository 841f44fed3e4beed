/*
 * Visual group of users inside a ClientPeopleControl, with a name, a rule summary and an
 * expandable list of UserSearchResultControl items. Left clicks always select the group through
 * the parent. A 200 ms DispatcherTimer separates single clicks from double clicks, and a double
 * click asks the parent to edit the group. AddUser and RemoveUser move result controls in and out
 * of UsersList and toggle the drag hint text. TaskRules holds the group's conditions, and
 * UpdateRulesText reflects whether there are any.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Collections.Generic;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Browser;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class TaskGroupControl : UserControl, IDisposable
    {
        private string _taskGroupName = string.Empty;
        private bool _isSelected = false;
        /// <summary>
        /// Must be set before the first left click, because TaskGroup_MouseLeftButtonDown calls
        /// into it without a null check.
        /// </summary>
        private ClientPeopleControl _parentControl;

        private DispatcherTimer _doubleClickTimer;

        public List<ContextRule> TaskRules
        {
            get
            {
                return this._taskRules;
            }
            set
            {
                this._taskRules = value;
            }
        }

        public string TaskGroupName
        {
            get
            {
                return this._taskGroupName;
            }
            // Only stores the value; NameText and the tooltip set in the constructor are not
            // refreshed here.
            set
            {
                this._taskGroupName = value;
            }
        }

        internal ClientPeopleControl ParentControl
        {
            get
            {
                return this._parentControl;
            }
            set
            {
                _parentControl = value;
            }
        }

        private List<ContextRule> _taskRules;

        internal bool IsSelected
        {
            get
            {
               return this._isSelected;
            }
            set
            {
                // Acts only on a real change, so setting the same value again does not replay the
                // Select or DeSelect storyboard.
                if ((value != this._isSelected) == true)
                {
                    this._isSelected = value;
                    if( this._isSelected == true )
                        this.Select.Begin();
                    else
                        this.DeSelect.Begin();
                }
            }
        }
        
        
        public TaskGroupControl()
        {
            InitializeComponent();
            
            this.NameText.Text = Sourcecode.WebDesigner.Designer.Resources.TaskGroupDefaultName;
            this.TaskGroupName = Sourcecode.WebDesigner.Designer.Resources.TaskGroupDefaultName;
            // The tooltip is taken from the default name at construction time.
            ToolTipService.SetToolTip(this.stackPanelHeader, this.TaskGroupName);
            this.RuleText.Text = Sourcecode.WebDesigner.Designer.Resources.TaskGroupAlwaysRule;
            this.DragUserText.Text = Sourcecode.WebDesigner.Designer.Resources.TaskGroupDragText;

            this._taskRules = new List<ContextRule>();

            //Need to set up a timer for double clicks because:
            //Silverlight on Chrome and browser on Mac doesn't support Storyboards for the UIElement.MouseLeftButtonDown and DoubleClick Events.
            this._doubleClickTimer = new DispatcherTimer();
            // 200 ms is the window in which a second left click counts as a double click.
            this._doubleClickTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            this._doubleClickTimer.Tick += new EventHandler(doubleClick_Timer);

            // On every browser except Internet Explorer, right button presses are marked handled,
            // so the default Silverlight menu does not open.
            if ((HtmlPage.BrowserInformation.ProductName != "MSIE") == true)
            {
                //Right clicking shortcut menu not required so just handle everything to stop Silverlight menu appearing.
                this.TaskGroup.MouseRightButtonDown += (s, e) =>
                                                       {
                                                           e.Handled = true;
                                                       };
            }
        }

        void ExpanderButton_Click(object sender, RoutedEventArgs e)
        {
            //Show or hide the encompassed UserSearchResultControl objects
            //depending on the Visibility of the expander content, this is set
            //using an animation
            if (this.ExpanderContent.Visibility == Visibility.Visible)
            {
                this.Collapse.Begin();
                // The height is set right away while the storyboard runs, 23 when collapsed and 78
                // when expanded, so layout follows the new state at once.
                this.Height = 23;
            }
            else
            {
                this.Expand.Begin();
                this.Height = 78;
            }
        }

        private void TaskGroup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selection happens on every press, so a double click also selects the group first.
            this._parentControl.SelectTaskGroup(this);

            // An enabled timer means a first click happened within the last 200 ms. Stopping it
            // means a third click starts a new cycle instead of firing another edit.
            if(this._doubleClickTimer.IsEnabled == true)
            {
                //Conduct double click actions
                this._doubleClickTimer.Stop();

                this._parentControl.EditTaskGroup();

                e.Handled = true;
            }
            else
            {
                this._doubleClickTimer.Start();
            }
        }


        public void Dispose()
        {
            this._taskRules.Clear();
            this._taskRules = null;
            this._parentControl = null;
            this._doubleClickTimer.Stop();
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            this._doubleClickTimer.Tick -= new EventHandler(doubleClick_Timer);
            this._doubleClickTimer = null;
        }

        internal void RemoveUser(UserSearchResultControl awr)
        {
            this.UsersList.Children.Remove(awr);
            if (this.UsersList.Children.Count == 0)
                this.DragUserText.Visibility = System.Windows.Visibility.Visible;
        }

        internal void AddUser(UserSearchResultControl rc)
        {
            // An element can only have one parent, so it is detached from its previous panel
            // first; adding it while still attached would throw.
            if (rc.Parent != null && rc.Parent is Panel)
                (rc.Parent as Panel).Children.Remove(rc);
            this.UsersList.Children.Add(rc);
            // After an Add the count is at least one, so the drag hint is always hidden here.
            if (this.UsersList.Children.Count > 0)
                this.DragUserText.Visibility = System.Windows.Visibility.Collapsed;
        }

        internal void UpdateRulesText()
        {
            // Any rule at all switches the summary to the conditions text; an empty list shows the
            // always text.
            if (this.TaskRules.Count > 0)
                this.RuleText.Text = Sourcecode.WebDesigner.Designer.Resources.TaskGroupConditionsRule;
            else
                this.RuleText.Text = Sourcecode.WebDesigner.Designer.Resources.TaskGroupAlwaysRule;
        }

        /// <summary>
        /// Fires once 200 ms after a first click. Stopping the timer closes the double-click
        /// window, so the next click is treated as a new first click.
        /// </summary>
        void doubleClick_Timer(object sender, EventArgs e)
        {
            //Stop timing and carry on with the normal left button click
            this._doubleClickTimer.Stop();
        }
    }
}
