/*
 * A tree view item that carries a check box and pushes its checked state down to every descendant.
 * Checked reads and writes the template's check box, or a buffered value before OnApplyTemplate
 * has found it; OnApplyTemplate then copies that buffered value into the check box. Clicking the
 * item's border toggles and expands it, while clicking the check box itself only propagates; both
 * paths walk the children through SetSelection. Dispose detaches the two template event handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class CheckableTreeItem : TreeViewItem, IDisposable
    {
        private Border PART_Border;

        #region IconProperty (DependencyProperty)

        /// <summary>
        /// Identifies the <see cref="Icon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(CheckableTreeItem), new UIPropertyMetadata(null));
        #endregion

        private CheckBox PART_CheckBox;
        /// <summary>
        /// Holds the checked state until the template is applied; the constructor seeds it with
        /// false, so reading Checked early returns false rather than failing on a null value.
        /// </summary>
        private bool? _pendingIsChecked;

        static CheckableTreeItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckableTreeItem), new FrameworkPropertyMetadata(typeof(CheckableTreeItem)));
        }
        public CheckableTreeItem()
        {
            this._pendingIsChecked = false;
        }
        /// <summary>
        /// Copies item's state to each child and recurses depth-first, so a whole subtree of any
        /// depth ends up with the same state; every entry in Items must be a CheckableTreeItem or
        /// the foreach cast throws.
        /// </summary>
        private void SetSelection(CheckableTreeItem item)
        {
            foreach (CheckableTreeItem childItem in item.Items)
            {
                childItem.Checked = item.Checked;
                if (childItem.Items.Count > 0)
                    SetSelection(childItem);
            }
        }
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must supply a Border named Bd and a CheckBox named PART_CheckBox;
            // Dispose later unhooks the handlers attached here.
            this.PART_Border = (Border)GetTemplateChild("Bd");
            PART_Border.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(PART_Border_PreviewMouseLeftButtonUp);
            PART_CheckBox = (CheckBox)GetTemplateChild("PART_CheckBox");
            // Pushes a value that was set before the template existed into the check box.
            if (this._pendingIsChecked != null)
                (PART_CheckBox as CheckBox).IsChecked = this._pendingIsChecked;
            PART_CheckBox.Click += this.PART_CheckBox_Click;
        }

        /// <summary>
        /// A left-button release anywhere on the border expands the item, flips its state and then
        /// forces all descendants to the new state.
        /// </summary>
        private void PART_Border_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsExpanded)
                this.IsExpanded = true;

            this.Checked = !this.Checked;

            // alles eronder ook => Checked
            if (this.Items.Count > 0)
            {
                // Any exception during propagation, such as a child failing the cast to
                // CheckableTreeItem, is swallowed and leaves the later children unchanged.
                try
                {
                    foreach (CheckableTreeItem child in this.Items)
                    {
                        child.Checked = (PART_CheckBox as CheckBox).IsChecked.Value;
                        if (this.Items.Count > 0)
                        {
                            this.SetSelection(child);
                        }
                    }
                }
                catch
                { }
            }
        }
        /// <summary>
        /// The check box has already toggled itself by the time Click fires, so only the children
        /// need updating.
        /// </summary>
        private void PART_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (this.Items.Count > 0)
            {
                try
                {
                    foreach (CheckableTreeItem child in this.Items)
                    {
                        child.Checked = (PART_CheckBox as CheckBox).IsChecked.Value;
                        if (this.Items.Count > 0)
                        {
                            this.SetSelection(child);
                        }
                    }
                }
                catch
                { }
            }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool Checked
        {
            set
            {
                // Before OnApplyTemplate there is no check box, so the value is buffered.
                if (PART_CheckBox == null)
                {
                    this._pendingIsChecked = value;
                }
                else
                {
                    PART_CheckBox.IsChecked = value;
                }
            }
            get
            {
                if (PART_CheckBox == null)
                {
                    return this._pendingIsChecked.Value;
                }
                return ((bool)PART_CheckBox.IsChecked);
            }
        }

        #region #region Destructor

        /// <summary>
        /// Destructor
        /// </summary>
        ~CheckableTreeItem()
        {
            this.Dispose(false);
            this._isDisposed = true;
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            //Remove the object from finalization queue
            if (this._isDisposed)
                return;

            this.Dispose(true);
            GC.SuppressFinalize(this);
            this._isDisposed = true;
        }



        protected virtual void Dispose(bool disposing)
        {
            // Handler removal runs only on an explicit Dispose; the finalizer path skips it.
            if (disposing)
            {
                //Free all resource
                if (this.PART_CheckBox != null)
                    this.PART_CheckBox.Click -= this.PART_CheckBox_Click;
                if (this.PART_Border != null)
                    this.PART_Border.PreviewMouseLeftButtonUp -= this.PART_Border_PreviewMouseLeftButtonUp;
                this.PART_Border = null;
                this.PART_CheckBox = null;
                this.PART_Border = null;
                this.PART_CheckBox = null;
            }
        }
        private bool _isDisposed = false;
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }
        #endregion
    }
}
