using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// Represents a button, which supports multiple actions. It contains a default primary
    /// action; and a popup-based, set of alternative actions.
    /// </summary>
    [TemplatePart(Name = "PART_SplitButtonPart", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ActionButtonPart", Type = typeof(Button))]
    public class SplitButton : ContentControl, IDisposable
    {
        #region Fields
        private Button _splitButton;
        private Button _actionButton;
        private bool _isDisposed;
        #endregion

        #region Events

        /// <summary>
        /// Occurs when this button is clicked.
        /// </summary>
        public event RoutedEventHandler Click;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes static members of the <see cref="SplitButton"/> class.
        /// </summary>
        static SplitButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));
        }
        #endregion

        #region Methods

        /// <overloads>
        /// <summary>
        /// Applies the template that is currently in use to the current object.
        /// </summary>
        /// </overloads>
        /// <summary>
        /// Invoked when the <see cref="P:System.Windows.Controls.Control.Template"/> property changes.
        /// </summary>
        /// <remarks>
        /// When deriving from <see cref="T:System.Windows.Controls.Control"/>, you can override this method
        /// to examine the <see cref="T:System.Windows.Controls.ControlTemplate"/> that has just been
        /// applied to this instance of <see cref="T:SplitButton"/>. Use the overridden method, 
        /// <see cref="M:System.Windows.Controls.Control.OnApplyTemplate"/>, to query an element
        /// named in the <see cref="T:System.Windows.Controls.ControlTemplate"/> as a part.
        /// </remarks>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Both parts must exist in the template and be Buttons. A missing part leaves null and
            // the subscription below throws, and a part of another type makes the cast throw.
            this._splitButton = (Button)this.GetTemplateChild("PART_SplitButtonPart");
            this._actionButton = (Button)this.GetTemplateChild("PART_ActionButtonPart");
            this._splitButton.Click += this.splitButton_Click;
            this._actionButton.Click += this.actionButton_Click;
        }

        private void actionButton_Click(object sender, RoutedEventArgs e)
        {
            // Bubble up the click event.
            if (this.Click != null)
            {
                // Passes this control as the sender, so handlers see the SplitButton while
                // receiving the inner button's event data.
                this.Click(this, e);
            }
        }

        private void splitButton_Click(object sender, RoutedEventArgs e)
        {
            // Placement is set before opening, so the menu drops below the whole control rather
            // than appearing at the mouse position.
            this.SetupContextMenuPlacement();

            this.DisplayContextMenu();
        }

        /// <summary>
        /// Called before the <see cref="E:ContextMenuOpening"/> event occurs.
        /// </summary>
        /// <param name="e">
        /// The data for the event.
        /// </param>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            this.SetupContextMenuPlacement();

            // Marking the event handled stops WPF from opening the menu at the pointer. The menu
            // is opened below the control instead.
            e.Handled = true;

            this.DisplayContextMenu();

            base.OnContextMenuOpening(e);
        }

        private void SetupContextMenuPlacement()
        {
            if (this.ContextMenu != null)
            {
                this.ContextMenu.Placement = PlacementMode.Bottom;
                this.ContextMenu.PlacementTarget = this;
            }
        }

        /// <summary>
        /// Displays the context menu for the button.
        /// </summary>
        public void DisplayContextMenu()
        {
            // Does nothing when no ContextMenu is assigned.
            if (this.ContextMenu != null)
            {
                this.ContextMenu.IsOpen = true;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, 
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        ~SplitButton()
        {
            // Passes false so the finalizer leaves the template parts alone and only clears Click.
            this.Dispose(false);
            this._isDisposed = true;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, 
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls return here, so cleanup runs once.
            if (this._isDisposed)
            {
                return;
            }

            this.Dispose(true);

            // Cleanup has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);

            this._isDisposed = true;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, 
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">
        /// Specifies whether or not managed resources should be released.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Clean managed disposable objects...
            if (disposing)
            {
                // Cleanup custom events...
                if (this._actionButton != null)
                {
                    // A new delegate still removes the one added in OnApplyTemplate, because
                    // delegates compare equal by target and method.
                    this._actionButton.Click -= 
                        new RoutedEventHandler(this.actionButton_Click);
                }

                // Cleanup custom events...
                if (this._splitButton != null)
                {
                    this._splitButton.Click -= 
                        new RoutedEventHandler(this.splitButton_Click);
                }

                // Set objects to null...
                this._actionButton = null;
                this._splitButton = null;
            }

            // Cleanup default events...
            this.Click = null;
        }

        /// <summary>
        /// Used to determine if the instance is disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return this._isDisposed;
            }
        }
        #endregion
    }
}
