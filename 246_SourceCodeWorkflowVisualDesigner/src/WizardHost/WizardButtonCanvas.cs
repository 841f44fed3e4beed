/*
 * Builds a clickable wizard button as a ContentControl whose content is a Canvas holding a
 * gradient filling rectangle plus one of two things: an inner SpecialWizardButton showing bold
 * AccessText, or, for the Info style, a 30×29 image canvas. The style given to the constructor
 * fixes which kind is built. ChangeStyle can later switch only among the non-Info styles, and
 * AddIcon widens a text button to fit an icon. Mouse enter and leave swap the fill and text
 * brushes or the cached info image, and IsEnabledChanged greys the text and dims the icon. Click
 * is raised from the inner button's click and from a left-button release anywhere on the control.
 * Dispose unhooks the handlers and nulls the parts, after which the mouse overrides return early.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Input;

namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    /// <summary>
    /// Here you have a button, shown by a canvas with text on it.
    /// 
    /// Sample: <code>
    ///             WizardButtonCanvas bc_help = new WizardButtonCanvas(WizardHostResources.WizardHost_Button_Help, double.NaN, WizardButtonStyles.AllRounds);
    ///             bc_help.Click += new RoutedEventHandler(bc_help_Click);
    ///             canvas.Children.Add(bc_help);
    ///             Canvas.SetLeft(bc_help, 500);
    ///             Canvas.SetTop(bc_help, 400);
    ///             
    /// </code>
    /// </summary>
    public class WizardButtonCanvas: ContentControl, IDisposable
    {
        /// <summary>
        /// Background of the whole button; its Fill is switched between the normal and hover
        /// gradients on mouse enter and leave.
        /// </summary>
        Rectangle _filling;
        AccessText _accessText;
        /// <summary>
        /// Decides the clip shape, VisibleWidth and the button layout; whether the button is Info
        /// cannot change after construction.
        /// </summary>
        WizardButtonStyles _style;
        /// <summary>
        /// Set only by AddIcon and only to the most recent icon, which the enable handler dims.
        /// </summary>
        Canvas _icon;
        /// <summary>
        /// Every stream in this list is disposed by Dispose(true).
        /// </summary>
        List<System.IO.Stream> _allStreams;
        /// <summary>
        /// Dashed focus cue that sits in _content only while the inner button has keyboard focus.
        /// </summary>
        Rectangle _focusRect;
        Canvas _content;

        /// <summary>
        /// Event is fired when button is clicked.
        /// </summary>
        public event RoutedEventHandler Click;

        #region Colors
        /// <summary>
        /// Text foregrounds: light grey normally, white on hover, darker grey when disabled.
        /// </summary>
        Brush _normalBrush,
            _hoverBrush,
            _disabledBrush;
        #endregion

        /// <summary>
        /// Creates a new button
        /// </summary>
        /// <param name="text">What is shown on the button</param>
        /// <param name="width">Width of button</param>
        /// <param name="style">Button style</param>
        public WizardButtonCanvas(string text, double width, WizardButtonStyles style)
            : base()
        {
            //First init buttoncolors
            _normalBrush = new SolidColorBrush(Color.FromRgb(210, 210, 210));
            _hoverBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            _disabledBrush = new SolidColorBrush(Color.FromRgb(150, 150, 150));

            //Preset colors
            _buttonNormalColor = new LinearGradientBrush(Color.FromRgb(45, 45, 45), Color.FromRgb(0, 0, 0), 90);
            // Hover background, a vertical green gradient that replaces the dark normal gradient.
            _buttonHoverColor = new LinearGradientBrush(Color.FromRgb(54, 124, 51), Color.FromRgb(6, 47, 5), 90);

            //then create the button
            _style = style;

            _allStreams = new List<System.IO.Stream>();

            if (_style != WizardButtonStyles.Info)
            {
                _accessText = new AccessText();
                _accessText.OverridesDefaultStyle = true;
                // IsEnabled is read before the control has a parent; the IsEnabledChanged handler
                // attached at the end of the constructor keeps the colour current afterwards.
                _accessText.Foreground = (IsEnabled) ? _normalBrush : _disabledBrush;
                _accessText.FontWeight = FontWeights.Bold;
                _accessText.FontSize = 12;
                // AccessText treats the character after an underscore as the access key and does
                // not display the underscore.
                _accessText.Text = text;

                //calculate a correct width of the button if NaN
                if (double.IsNaN(width))
                {
                    var formattedText = new FormattedText(_accessText.Text, System.Globalization.CultureInfo.CurrentCulture, _accessText.FlowDirection, new Typeface(_accessText.FontFamily, _accessText.FontStyle, _accessText.FontWeight, _accessText.FontStretch), _accessText.FontSize, _accessText.Foreground);
                    // Auto width is the measured text plus 11 pixels of padding; text measuring 40
                    // gives 51, or 57 for RightRounded, whose extra 6 makes up for the 5 pixels
                    // its clip hides on the right.
                    width = formattedText.WidthIncludingTrailingWhitespace + 11;
                    if (style == WizardButtonStyles.RightRounded)
                        width += 6;
                }
            }
            // Only an Info button can still have NaN here, since the text branch always replaces
            // NaN, so Info buttons default to 73.
            if (double.IsNaN(width))
                width = 73;

            Height = 29;
            Width = width;
            Canvas.SetLeft(this, -10); //There is a bug in Wizard Designer causing the WizardButtons to be cut off, this "fixes" it (probably hides it...)
            Cursor = Cursors.Hand;
            Focusable = true; //#134974


            // The inner canvas has the same size as the control, so all children are positioned in
            // its coordinates.
            _content = new Canvas();
            _content.Width = Width;
            _content.Height = Height;
            Content = _content;

            //Paint the button
            _filling = new Rectangle();
            _filling.Width = Width;
            _filling.Height = Height;
            _filling.Fill = _buttonNormalColor;
            _content.Children.Add(_filling);

            //Both info and normal buttons get a focusrect
            _focusRect = new Rectangle();
            // Uses VisibleWidth, which depends on _style set above, so a RightRounded focus
            // rectangle stays inside the part the clip leaves visible.
            _focusRect.Width = VisibleWidth - 4;
            _focusRect.Height = Height - 4;
            _focusRect.RadiusX = 3;
            _focusRect.RadiusY = 3;
            _focusRect.Opacity = 0.3;
            _focusRect.Stroke = Brushes.LightGreen;
            _focusRect.StrokeDashArray = new DoubleCollection();
            _focusRect.StrokeDashArray.Add(3);
            _focusRect.StrokeDashArray.Add(3);
            Canvas.SetLeft(_focusRect, 2);
            Canvas.SetTop(_focusRect, 2);


            //this is to give the button rounded corners
            switch (style)
            {
                // The clip reaches 5 pixels past the right edge, so its right-hand rounded corners
                // fall outside the control and only the left corners appear rounded.
                case WizardButtonStyles.LeftRounded:
                    Clip = new RectangleGeometry(new Rect(0, 0, Width + 5, Height), 4, 4);
                    break;
                // The clip starts 5 pixels left of the control, so only the right corners are
                // rounded, and the rightmost 5 pixels are cut off, which is why VisibleWidth
                // subtracts 5.
                case WizardButtonStyles.RightRounded:
                    Clip = new RectangleGeometry(new Rect(-5, 0, Width, Height), 4, 4);
                    break;
                // Info and NoRounds have no case, so those buttons get no clip and keep square
                // corners.
                case WizardButtonStyles.AllRounds:
                    Clip = new RectangleGeometry(new Rect(0, 0, Width, Height), 4, 4);
                    break;
            }



            if (style != WizardButtonStyles.Info)
            {
                // The transparent background and border let the filling show through the inner
                // button.
                _button = new SpecialWizardButton();
                _button.Width = Width - 4;
                _button.Height = Height - 4;
                _button.Background = null;
                _button.BorderBrush = null;
                _button.GotFocus += new RoutedEventHandler(_button_GotFocus);
                _button.LostFocus += new RoutedEventHandler(_button_LostFocus);
                _button.Content = _accessText;

                // Both rounded sides give the same offset: with Width 51 the button is 47 wide and
                // Left = 46/2 − 47/2 = −0.5; the other styles give 51/2 − 47/2 − 1 = 1.
                if (_style == WizardButtonStyles.LeftRounded)
                    Canvas.SetLeft(_button, (Width - 5) / 2 - _button.Width / 2);
                else if (_style == WizardButtonStyles.RightRounded)
                    Canvas.SetLeft(_button, (Width - 5) / 2 - _button.Width / 2);
                else
                    Canvas.SetLeft(_button, Width / 2 - _button.Width / 2 - 1);
                // Centres the button vertically: 29/2 − 25/2 = 2.
                Canvas.SetTop(_button, Height / 2 - _button.Height / 2);
                _button.Click += new RoutedEventHandler(_button_Click);
                _content.Children.Add(_button);
            }
            else
            {
                // Info buttons have no AccessText and no inner button, so _accessText and _button
                // stay null, which the enable handler, AddIcon and Dispose depend on.
                _infoButton = GetInfoButtonNormal();
                _content.Children.Add(_infoButton);
            }

            IsEnabledChanged += new DependencyPropertyChangedEventHandler(WizardButtonCanvas_IsEnabledChanged);


        }




        /// <summary>
        /// Routes the inner button's own click to the control's Click event.
        /// </summary>
        void _button_Click(object sender, RoutedEventArgs e)
        {
            DoClick();
        }

        /// <summary>
        /// Removing the rectangle when it is absent does nothing.
        /// </summary>
        void _button_LostFocus(object sender, RoutedEventArgs e)
        {
            _content.Children.Remove(_focusRect);
        }

        void _button_GotFocus(object sender, RoutedEventArgs e)
        {
            // The Contains check avoids adding the same rectangle twice, which would throw.
            if (!_content.Children.Contains(_focusRect))
                _content.Children.Add(_focusRect);
        }

        /// <summary>
        /// If button is disabled, paint accordingly
        /// </summary>
        void WizardButtonCanvas_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The null checks cover Info buttons, which have no text, and buttons that never
            // received an icon.
            if (this.IsEnabled)
            {
                if (_accessText != null)
                    _accessText.Foreground = _normalBrush;
                if (_icon != null)
                    _icon.Opacity = 1;
            }
            else
            {
                if (_accessText != null)
                    _accessText.Foreground = _disabledBrush;
                if (_icon != null)
                    _icon.Opacity = 0.5;
            }

        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Dispose nulls the fields read below, so a disposed button ignores mouse movement
            // instead of failing.
            if (_isDisposed)
                return;

            if (_style != WizardButtonStyles.Info)
            {
                // A disabled button keeps its grey text on hover, while its fill still turns
                // green.
                _accessText.Foreground = (IsEnabled)? _hoverBrush: _disabledBrush;
                _filling.Fill = _buttonHoverColor;
            }
            else
            {
                // Swaps the cached normal and hover canvases; the same two instances are reused on
                // every hover.
                _content.Children.Remove(_infoButton);
                _infoButton = GetInfoButtonHover();
                _content.Children.Add(_infoButton);
            }

        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (_isDisposed)
                return;

            if (_style != WizardButtonStyles.Info)
            {
                _accessText.Foreground = (IsEnabled)? _normalBrush: _disabledBrush;
                _filling.Fill = _buttonNormalColor;
            }
            else
            {
                _content.Children.Remove(_infoButton);
                _infoButton = GetInfoButtonNormal();
                _content.Children.Add(_infoButton);
            }

        }

        /// <summary>
        /// Click events. Fix so DoClick is called no matter where you click on the canvas
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            
            // After Dispose, Click is null and the parts are gone, so releases are ignored.
            if (_isDisposed)
                return;

            //do click always, even if click was made next to button.
            DoClick();
            // Marks the release handled so ancestors do not also react to it as a routed event.
            e.Handled = true;
        }


        /// <summary>
        /// General click event for outside callers
        /// </summary>
        private void DoClick()
        {
            // Raised with this control as sender and a plain RoutedEventArgs; does nothing when no
            // handler is attached.
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }

        #region Info Button Stuff

        Canvas _infoButton;
        SpecialWizardButton _button;

        private Canvas GetInfoButtonNormal()
        {
            // Builds the image canvas on first use and caches it, so hover swaps never rebuild it.
            if (_getInfoButtonNormal == null)
            {
                //Now convert image into an image
                Canvas tmpInnerCanvas = new Canvas();
                tmpInnerCanvas.Width = 30;
                tmpInnerCanvas.Height = 29;
                // The canvas is painted by a VisualBrush over the object
                // Utilities.CreateBitmapFromResource returns for the resource.
                tmpInnerCanvas.Background = new VisualBrush(Utilities.CreateBitmapFromResource(WizardHostResources.InfoButtonNormal));
                _getInfoButtonNormal = tmpInnerCanvas;
            }

            return _getInfoButtonNormal;
        }

        private Canvas GetInfoButtonHover()
        {
            // Same lazy caching as GetInfoButtonNormal, using the hover resource.
            if (_getInfoButtonHover == null)
            {
                //Now convert image into an image
                Canvas tmpInnerCanvas = new Canvas();
                tmpInnerCanvas.Width = 30;
                tmpInnerCanvas.Height = 29;
                tmpInnerCanvas.Background = new VisualBrush(Utilities.CreateBitmapFromResource(WizardHostResources.InfoButton));
                _getInfoButtonHover = tmpInnerCanvas;
            }
            return _getInfoButtonHover;
        }


        Canvas _getInfoButtonNormal;
        Canvas _getInfoButtonHover;

        #endregion

        /// <summary>
        /// Changes the style of the button
        /// </summary>
        /// <returns>true if style was changed, false if no changes were made</returns>
        public bool ChangeStyle(WizardButtonStyles newStyle)
        {
            // Info cannot be entered or left later because the constructor alone decides between the text
            // button and the info image.
            if (newStyle == WizardButtonStyles.Info && _style != WizardButtonStyles.Info)
                throw new System.Exception("Can not change the style of a button to WizardButtonStyles.Info");
            if (_style == WizardButtonStyles.Info && newStyle != WizardButtonStyles.Info)
                throw new System.Exception("Can not change the style of a WizardButtonStyles.Info button");

            // Asking for the current style changes nothing and returns false.
            if (newStyle == _style)
                return false;    //no change made

            _style = newStyle;

            //remove old rounded corners
            switch (_style)
            {
                // For LeftRounded and AllRounds only the clip is replaced; widths and positions
                // stay as they were.
                case WizardButtonStyles.LeftRounded:
                    Clip = new RectangleGeometry(new Rect(0, 0, Width + 5, Height), 4, 4);
                    break;
                case WizardButtonStyles.RightRounded:
                    // RightRounded widens everything by 6, as the constructor's auto width does,
                    // and moves the inner button 1 pixel left; Width 51 becomes 57, giving a focus
                    // rectangle of 57 − 5 − 4 = 48.
                    Width += 6;
                    _content.Width = Width;
                    _filling.Width = Width;
                    _focusRect.Width = VisibleWidth - 4;
                    _button.Width = Width - 4;
                    Canvas.SetLeft(_button, Canvas.GetLeft(_button) - 1);
                    Clip = new RectangleGeometry(new Rect(-5, 0, Width, Height), 4, 4);
                    break;
                case WizardButtonStyles.AllRounds:
                    Clip = new RectangleGeometry(new Rect(0, 0, Width, Height), 4, 4);
                    break;
                case WizardButtonStyles.NoRounds:
                    _focusRect.Width = VisibleWidth - 4;
                    // With no clip the whole rectangle shows, with square corners.
                    Clip = null;
                    break;
            }


            return true;
        }

        internal void AddIcon(Canvas icon, WizardButtonIconLocations location)
        {
            // Requires a text button, because it repositions _button, which is null for Info. The
            // button grows by the icon width plus 6; a 16-wide icon on a 51-wide button gives 73.
            Width += 6 + icon.Width;
            switch (location)
            {
                case WizardButtonIconLocations.Left:
                    // Icon at 10 from the left; the inner button shifts right by half the icon
                    // width plus 5, so 13 for a 16-wide icon.
                    Canvas.SetLeft(icon, 10);
                    Canvas.SetLeft(_button, Canvas.GetLeft(_button) + icon.Width / 2 + 5);
                    break;
                case WizardButtonIconLocations.Right:
                    // Uses the already widened Width, so a 16-wide icon on a 73-wide button sits
                    // at 47 and the button shifts left by 11.
                    Canvas.SetLeft(icon, Width - 10 - icon.Width);
                    Canvas.SetLeft(_button, Canvas.GetLeft(_button) - icon.Width / 2 - 3);
                    break;
            }
            Canvas.SetTop(icon, 9);
            _content.Children.Add(icon);
            // Calling AddIcon again adds a second icon, but only the latest is remembered for
            // dimming.
            _icon = icon;

            _content.Width = Width;
            _filling.Width = Width;
            _focusRect.Width = VisibleWidth - 4;
            _button.Width = Width - 4;


            // The clip is rebuilt because Width changed; a NoRounds button keeps having no clip.
            switch (_style)
            {
                case WizardButtonStyles.LeftRounded:
                    Clip = new RectangleGeometry(new Rect(0, 0, Width + 5, Height), 4, 4);
                    break;
                case WizardButtonStyles.RightRounded:
                    Clip = new RectangleGeometry(new Rect(-5, 0, Width, Height), 4, 4);
                    break;
                case WizardButtonStyles.AllRounds:
                    Clip = new RectangleGeometry(new Rect(0, 0, Width, Height), 4, 4);
                    break;
                case WizardButtonStyles.NoRounds:
                    break;
            }


        }

        /// <summary>
        /// width of the visible button, that users can click with mouse
        /// </summary>
        internal double VisibleWidth
        {
            get
            {
                //comsider the twist on some buttons
                switch (_style)
                {
                    // Only RightRounded differs, because its clip hides the rightmost 5 pixels;
                    // every other style, including Info through default, reports the full Width.
                    case WizardButtonStyles.LeftRounded:
                        return Width;
                    case WizardButtonStyles.RightRounded:
                        return Width - 5;
                    case WizardButtonStyles.AllRounds:
                        return Width;
                    case WizardButtonStyles.NoRounds:
                        return Width;
                    default:
                        return Width;
                }

            }
        }

        /// <summary>
        /// Set at the end of Dispose and checked by the mouse overrides.
        /// </summary>
        bool _isDisposed = false;

        #region Colors
        /// <summary>
        /// Background gradients assigned to _filling.Fill for the normal and hover states.
        /// </summary>
        Brush _buttonNormalColor,
            _buttonHoverColor;
        #endregion
        #region IDisposable Members

        ~WizardButtonCanvas()
        {
            // From the finalizer only references are dropped; streams are not disposed and
            // handlers are not unhooked.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because Dispose(true) has already done its work.
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null checks make a second Dispose call harmless, since the first call nulls
                // _allStreams and _button.
                if (_allStreams != null)
                {
                    foreach (System.IO.Stream stream in _allStreams)
                    {
                        stream.Dispose();
                    }
                    _allStreams.Clear();
                }

                if (_button != null)
                {
                    _button.GotFocus -= _button_GotFocus;
                    _button.LostFocus -= _button_LostFocus;
                    _button.Click -= _button_Click;
                }

                IsEnabledChanged -= WizardButtonCanvas_IsEnabledChanged;

            }

            // Runs for both the explicit and the finalizer path, so the button's parts are
            // unusable afterwards.
            _allStreams = null;
            _filling = null;
            _accessText = null;
            Click = null;

            _icon = null;
            _focusRect = null;
            _content = null;
            _normalBrush = null;
            _hoverBrush = null;
            _disabledBrush = null;
            _infoButton = null;
            _button = null;
            _buttonNormalColor = null;
            _buttonHoverColor = null;


            _isDisposed = true;

        }

        #endregion
    }
}
