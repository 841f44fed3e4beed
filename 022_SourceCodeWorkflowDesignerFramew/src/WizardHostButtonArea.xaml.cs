using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.DesignerFramework
{
    /// <summary>
    /// Interaction logic for WizardHostButtonArea.xaml
    /// </summary>
    public partial class WizardHostButtonArea : Grid, IDisposable
    {
        #region Fields

        /// <summary>
        /// Set only after a full Dispose or the finalizer has run, so a second Dispose call returns
        /// at once.
        /// </summary>
        private bool _isDisposed = false;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when info button is clicked
        /// </summary>
        public event EventHandler InfoButtonClicked;

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardHostButtonArea"/> class.
        /// </summary>
        public WizardHostButtonArea()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Forwards the original sender and routed args, so handlers see the info button as sender
        /// rather than this area.
        /// </summary>
        void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            if (InfoButtonClicked != null)
                InfoButtonClicked(sender, e);
        }
        
        /// <summary>
        /// The finalizer also marks the instance disposed, so IsDisposed reads true once it has
        /// run.
        /// </summary>
        ~WizardHostButtonArea()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed == true)
                return;

            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Managed parts are touched only when disposing is true, because on the finalizer thread
        /// the WPF children may already be gone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (InfoButton != null)
                    InfoButton.Click -= new RoutedEventHandler(InfoButton_Click);

                if (ButtonPanel != null)
                    ButtonPanel.Children.Clear();

                InfoButton = null;
                ButtonPanel = null;
            }

            // Dropping subscribers runs on both paths, so the area no longer keeps their targets
            // alive.
            InfoButtonClicked = null;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed { get { return _isDisposed; } }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rounds only the outer corners of the joined row: one button gets 3 on all corners; with
        /// three or more, the first gets 3,0,0,3, the last 0,3,3,0, the middle ones 0. Every button
        /// after the first gets a 1-pixel left gap. With an empty panel nothing changes.
        /// </summary>
        private void UpdateButtons()
        {
            // Every child is cast with "as", so any non-WizardHostButton child gives a null
            // reference here.
            if (ButtonPanel.Children.Count == 1)
            {
                (ButtonPanel.Children[0] as WizardHostButton).CornerRadius = new CornerRadius(3);
            }
            else if (ButtonPanel.Children.Count == 2)
            {
                (ButtonPanel.Children[0] as WizardHostButton).CornerRadius = new CornerRadius(3, 0, 0, 3);
                //final button
                WizardHostButton button2 = ButtonPanel.Children[ButtonPanel.Children.Count - 1] as WizardHostButton;
                button2.CornerRadius = new CornerRadius(0, 3, 3, 0);
                button2.Margin = new Thickness(1, 0, 0, 0);
            }
            else if (ButtonPanel.Children.Count > 2)
            {
                (ButtonPanel.Children[0] as WizardHostButton).CornerRadius = new CornerRadius(3, 0, 0, 3);

                //final button
                WizardHostButton button = ButtonPanel.Children[ButtonPanel.Children.Count - 1] as WizardHostButton;
                button.CornerRadius = new CornerRadius(0, 3, 3, 0);
                button.Margin = new Thickness(1, 0, 0, 0);

                //looping through middle buttons
                for (int i = 1; i < ButtonPanel.Children.Count - 1; i++)
                {
                    WizardHostButton middleButton = ButtonPanel.Children[i] as WizardHostButton;
                    middleButton.CornerRadius = new CornerRadius(0);
                    middleButton.Margin = new Thickness(1, 0, 0, 0);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the button.
        /// </summary>
        /// <param name="button">The button.</param>
        public void AddButton(WizardHostButton button)
        {
            ButtonPanel.Children.Add(button);
            UpdateButtons();
        }

        /// <summary>
        /// Inserts the button.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="button">The button.</param>
        public void InsertButton(int index, WizardHostButton button)
        {
            // Index follows UIElementCollection.Insert rules, from 0 to Count inclusive.
            ButtonPanel.Children.Insert(index, button);
            UpdateButtons();
        }

        /// <summary>
        /// Removes the button.
        /// </summary>
        /// <param name="button">The button.</param>
        public void RemoveButton(WizardHostButton button)
        {
            ButtonPanel.Children.Remove(button);
            UpdateButtons();
        }

        /// <summary>
        /// Clears the buttons.
        /// </summary>
        public void ClearButtons()
        {
            // Unlike the other edits this does not call UpdateButtons; with an empty panel there
            // are no corners to set.
            ButtonPanel.Children.Clear();
        }
        #endregion
    }
}
