/*
 * A XAML user control for one entry in a rule list, showing a header text, one icon picked from a
 * location string, and a selection highlight. It keeps a reference to its parent RuleControl. A
 * left click asks the parent to select the item, and changing Enable also switches the parent's
 * btnEnable and btnDisable buttons. The constructor must call InitializeComponent first and store
 * the parent before setting Enable, because the Header, Icon and Enable setters reach named XAML
 * elements and the parent.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Icons;
    using SourceCode.WebDesigner.DesignerPlugin.Forms;
    using System.ServiceModel;
    /// <summary>
    /// Represents a Rule Item control 
    /// </summary>
    public partial class RuleItemControl : UserControl, IDisposable
    {
        #region Member Variables
        string _location = string.Empty;
        RuleControl _parentControl;
        protected bool _enable = true;
        bool _isDisposed;
        bool _isSelected;
        string _systemName = string.Empty;
        string _displayName = string.Empty;
        IconType _icon;
        #endregion

        #region Constructor

        /// <summary>
        /// The parameter Header shadows the XAML element of the same name, so the element is
        /// reached through this.Header. The parent must not be null, since the Enable assignment at
        /// the end dereferences it.
        /// </summary>
        public RuleItemControl(string Header, string systemName, string displayName, RuleControl parent, bool IsProcessAction, bool Enabled, string id, string location, string handlerId, Type type)
        {
            // Must run before Header, ImageStack or SelectionRectangle are used, as these named
            // elements are created here.
            this.InitializeComponent();
            this.MethodType = ActionMethodType.Default;
            this.IsProcessActionItem = IsProcessAction;
            this.Id = id;
            this.HandlerId = handlerId;
            this.ItemType = type;
            
            this._location = location;
            // Stored before Enable is assigned below, because the Enable setter writes to the
            // parent's buttons.
            this._parentControl = parent;
            this._systemName = systemName;
            this._displayName = displayName;

            this.Header.Text = Header;


            // The static string.Equals is ordinal and case-sensitive, and it accepts null. So
            // "view" gives ViewIcon, "action" gives ActionIcon, and anything else, such as "View",
            // "form" or null, falls to FormIcon.
            if (string.Equals(location, "view"))
                Icon = IconType.ViewIcon;
            else if (string.Equals(location, "action"))
                Icon = IconType.ActionIcon;
            else
                Icon = IconType.FormIcon;

            // This always runs the Enable setter, so building an item resets the parent's Enable
            // and Disable buttons to match this item's state.
            Enable = Enabled;
            
        }

        #endregion

        #region UserControl events
        void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover animations are skipped while selected so they do not override the selection
            // look.
            if(!_isSelected)
                this.MouseEnterAnimation.Begin();
        }

        void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
                this.MouseLeaveAnimation.Begin();
        }

        void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selection is left to the parent control, which receives this item.
            _parentControl.SelectRule(this);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns an empty string for every item, whatever its state.
        /// </summary>
        internal string GetXml()
        {
            return string.Empty;
        }
        #endregion

        #region Public Properties
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Only sets the flag read by IsDisposed. No other resource is released here.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
        }

        /// <summary>
        /// Set if the process action control is for an handler or for a result with a true or false boolean value
        /// </summary>
        public bool IsProcessActionItem { get; set; }

        public bool IsWorkflowAction { get; set; }

        public bool IsActionCondition { get; set; }

        public string Id { get; set; }
        public bool IsHandlerItem { get; set; }
        public bool IsNewHandlerItem { get; set; }
        public string HandlerType { get; set; }

        public bool Enable
        {
            get { return _enable; }
            // An enabled item shows at full opacity and leaves only the parent's Disable button
            // active. A disabled item shows at half opacity and leaves only the Enable button
            // active, so only the opposite action can be chosen.
            set 
            {
                _enable = value;

                if (_enable)
                {
                    this.Header.Opacity = 1;

                    _parentControl.btnDisable.IsEnabled = true;
                    _parentControl.btnEnable.IsEnabled = false;

                }
                else
                {
                    this.Header.Opacity = 0.5;

                    _parentControl.btnDisable.IsEnabled = false;
                    _parentControl.btnEnable.IsEnabled = true;
                }
            }
        }

        public string HandlerId { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Assigning the current value does nothing, so repeated assignments neither
                // restart the animation nor reapply the margin.
                if (value != _isSelected)
                {
                    _isSelected = value;

                    // The -16 left margin is set only for non-Handler items and is never reset, so
                    // it stays after the item is deselected.
                    if (ItemType != Type.Handler)
                        SelectionRectangle.Margin = new System.Windows.Thickness(-16, 0, 0, 0);
                    
                    SelectionRectangle.Visibility = (_isSelected) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                    // On deselection the leave animation returns the item to its unhovered look,
                    // since hover animations were skipped while it was selected.
                    if (!_isSelected)
                        this.MouseLeaveAnimation.Begin();
                }
            }
        }

        /// <summary>
        /// Enumeration of all the item types 
        /// </summary>
        public Type ItemType { get; set; }

        public bool isDeploy
        {
            // The constructor never picks DeployIcon, so this is true only after Icon has later
            // been set to DeployIcon.
            get { return _icon == IconType.DeployIcon; }
        }

        /// <summary>
        /// Gets or Sets the Icon of the rule item control 
        /// </summary>
        public IconType Icon
        {
            get { return _icon; }
            set 
            {
                _icon = value;
                //Remove if there is any icons being show
                this.ImageStack.Children.Clear();

                if (value == IconType.ViewIcon)
                    this.ImageStack.Children.Add(new ViewIcon());
                else if (value == IconType.ActionIcon)
                    this.ImageStack.Children.Add(new ActionIcon());
                else if (value == IconType.DeployIcon)
                    this.ImageStack.Children.Add(new DeployIcon());
                else
                    this.ImageStack.Children.Add(new FormIcon());
            }
        }

        /// <summary>
        /// Sets the text for the tool tip
        /// </summary>
        public string ToolTipText
        {
            // Write-only: the text is attached to this control through ToolTipService and cannot
            // be read back here.
            set { ToolTipService.SetToolTip(this, value); }
        }

        /// <summary>
        /// Gets or sets the level of the rule item control
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// Gets or Sets the method type for if its an action
        /// </summary>
        public ActionMethodType MethodType { get; set; }

        /// <summary>
        /// Enumeration for the possible icons
        /// </summary>
        public enum IconType : int
        {
            ViewIcon = 0,
            ActionIcon = 1,
            FormIcon = 2,
            DeployIcon = 3

        }

        /// <summary>
        /// Enumeration for all the types of items within the rule control
        /// </summary>
        public enum Type : int
        {
            Handler = 0,
            Condition = 1,
            Action = 2,
            StartProcessAction = 3,
            Mapped = 4
        }

        /// <summary>
        /// The method type that the action is performing
        /// </summary>
        public enum ActionMethodType : int
        {
            Default = 0,
            StartWorkflow = 1,
            LoadProcessAction = 2,
            SubmitProcessAction = 3,
        }
        #endregion

    }
}
