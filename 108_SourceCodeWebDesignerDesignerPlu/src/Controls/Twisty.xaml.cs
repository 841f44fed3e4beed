using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using static Sourcecode.WebDesigner.Designer.MainApplication;


namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class Twisty : UserControl, IDisposable
    {
        public delegate void TwistyStateChanged(bool isExpanded);

        #region Class Variables

        private bool _expanded;

        //controls that need to be expanded/collapsed by the twisty.
        private List<UIElement> _associatedControls;

        //Flags used to determine when the user has clicked the twisty.
        private bool _mouseDown;
        private bool _mouseEntered;

        #endregion

        #region Events

        public event TwistyStateChanged OnTwistyStateChanged;
        #endregion

        public Twisty()
        {
            this.InitializeComponent();

            _associatedControls = new List<UIElement>();

            // The twisty starts collapsed with the down image. The associated controls are not
            // touched until Expand or Collapse is called.
            Uri TwistyImageUri = new Uri(MainApplicationControl.RootURL + "/Images/TwistyDown.png", UriKind.RelativeOrAbsolute);
            TwistyImage.Source = new BitmapImage(TwistyImageUri);
            _expanded = false;
            
            _mouseDown = false;
            _mouseEntered = false;

            TwistyImage.MouseLeftButtonDown += new MouseButtonEventHandler(TwistyMouseDown);
            TwistyImage.MouseLeftButtonUp += new MouseButtonEventHandler(TwistyMouseUp);
            TwistyImage.MouseLeave += new MouseEventHandler(TwistyMouseLeave);
            TwistyImage.MouseEnter += new MouseEventHandler(TwistyMouseEnter);
        }
        #region Accessors
        /// <summary>
        /// Replacing the list swaps which controls are toggled from then on. A null list makes
        /// Expand and Collapse throw.
        /// </summary>
        public List<UIElement> AssociatedControls
        {
            get
            {
                return _associatedControls;
            }
            set
            {
                _associatedControls = value;
            }
        }
        public Boolean Expanded
        {
            get
            {
                return _expanded;
            }
        }
        /// <summary>
        /// This hides the base IsEnabled, so the fade to 0.5 opacity happens only when set through
        /// a Twisty reference. Setting it through a Control reference changes enabled state without
        /// the fade.
        /// </summary>
        public new Boolean IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                base.IsEnabled = value;
                //If the twisty is disabled set the opacity to 50% so it is faded out.
                if (value)
                    TwistyImage.Opacity = 1;
                else
                    TwistyImage.Opacity = 0.5;
            }
        }
        #endregion
        #region External Interface
        /// <summary>
        /// Expands the behind the twisty;
        /// </summary>
        public void Expand()
        {
            // The state and the event are updated before the controls are shown, so handlers see
            // Expanded as true while the controls are still in their old visibility. The event is
            // raised even if the twisty was already expanded.
            _expanded = true;
            if (OnTwistyStateChanged != null)
                OnTwistyStateChanged(_expanded);
            //For each associated control set it to visible.
            foreach (UIElement control in _associatedControls)
                control.Visibility = Visibility.Visible;

            //Point the twisty upwards
            Uri TwistyImageUri = new Uri(MainApplicationControl.RootURL + "/Images/TwistyUp.png");
            // Unlike the constructor, this Uri is built without UriKind, so RootURL must form an
            // absolute address or the constructor throws.
            TwistyImage.Source = new BitmapImage(TwistyImageUri);
            // The size is set back to 16 by 16 after each image swap, matching the XAML size.
            TwistyImage.Width = 16;
            TwistyImage.Height = 16;
        }

        /// <summary>
        /// Collapses behind the twisty.
        /// </summary>
        public void Collapse()
        {
            // Mirrors Expand: the event is raised before the controls collapse, and again even if
            // the twisty was already collapsed.
            _expanded = false;
            if (OnTwistyStateChanged != null)
                OnTwistyStateChanged(_expanded);
            //For each associated control set it to collapsed.
            foreach (UIElement control in _associatedControls)
                control.Visibility = Visibility.Collapsed;

            //Point the twisty downwards
            Uri TwistyImageUri = new Uri(MainApplicationControl.RootURL + "/Images/TwistyDown.png");
            TwistyImage.Source = new BitmapImage(TwistyImageUri);
            TwistyImage.Width = 16;
            TwistyImage.Height = 16;
        }

        /// <summary>
        /// Toggles the twisty, this automatically determines if the twisty expands or collapses.
        /// </summary>
        /// <returns>Returns true when the twisty is expanded and false when it is collapsed.</returns>
        public Boolean Toggle()
        {
            // Returns the new state. For example, calling it on a collapsed twisty expands it and
            // returns true.
            if (_expanded)
                Collapse();
            else
                Expand();
            
            return _expanded;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Assigned to the Twisty image, when the user clicks the twisty.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        private void TwistyMouseDown(object source, MouseButtonEventArgs args)
        {
            // Only a press that starts on the image arms the toggle.
            _mouseDown = true;
        }

        /// <summary>
        /// Assigned to the Twisty image, when the mouse is released over the twisty,
        /// if the mouse was also pressed down the toggle method is called to show or hide the
        /// associated controls.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        private void TwistyMouseUp(object source, MouseButtonEventArgs args)
        {
            // The toggle fires only when the press and the release both happen on the image. The
            // flag is cleared on every release, so a press made elsewhere and released here does
            // not toggle.
            if (_mouseDown)
            {
                Toggle();
            }
            _mouseDown = false;
        }

        /// <summary>
        /// Called when the mouse leaves the bounds of the twisty.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        private void TwistyMouseLeave(object source, MouseEventArgs args)
        {
            _mouseEntered = false;
        }

        /// <summary>
        /// Called when the mouse enters the bounds of the twisty.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        private void TwistyMouseEnter(object source, MouseEventArgs args)
        {
            _mouseEntered = true;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Removing new delegate instances works because delegates for the same target and method
        /// compare equal.
        /// </summary>
        public void Dispose()
        {
            //Make sure all yours events have been unsubscribed from.
            TwistyImage.MouseLeftButtonDown -= new MouseButtonEventHandler(TwistyMouseDown);
            TwistyImage.MouseLeftButtonUp -= new MouseButtonEventHandler(TwistyMouseUp);
            TwistyImage.MouseLeave -= new MouseEventHandler(TwistyMouseLeave);
            TwistyImage.MouseEnter -= new MouseEventHandler(TwistyMouseEnter);
        }

        #endregion
    }
}
