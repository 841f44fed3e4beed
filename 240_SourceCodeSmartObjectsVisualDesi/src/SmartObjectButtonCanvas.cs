/*
 * Draws a 24-pixel-high button as a Canvas inside a ContentControl: a filled background rectangle,
 * a clip that rounds some corners according to SmartObjectButtonStyles, and either a
 * SpecialWizardButton holding AccessText or, for the Info style, an image canvas. Mouse enter and
 * leave swap the brushes, or the whole info canvas. Focus on the inner button shows a dashed focus
 * rectangle. A click on the inner button and a left mouse-up on the control both raise Click
 * through DoClick. ChangeStyle and AddIcon change Width and then bring the widths of _content,
 * _filling, _focusRect, _button and the clip back in line with it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Input;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using System.Windows;
using System.IO;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

namespace SourceCode.SmartObjects.VisualDesigners
{
    /// <summary>
    /// This class contains the visual appearance of a wizard button and contains the following styles,
    /// Left Rounded Button, Right Rounded Button, No Rounded Corners, and Fully Rounded Buttons
    /// This canvas contains a special wizard button, and this can be exposed through the Click Event 
    /// </summary>
    /// 
    public class SmartObjectButtonCanvas : ContentControl, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Background rectangle as wide as the whole control; its Fill switches between the normal
        /// and hover gradients.
        /// </summary>
        private Rectangle _filling;
        /// <summary>
        /// Null for the Info style, so code that uses it first checks the style or null.
        /// </summary>
        private AccessText _accessText;
        private SmartObjectButtonStyles _style;
        /// <summary>
        /// Set only by AddIcon; its opacity follows IsEnabled.
        /// </summary>
        private Canvas _icon;
        /// <summary>
        /// In _content only while the inner button has keyboard focus.
        /// </summary>
        private Rectangle _focusRect;
        private Canvas _content;
        private Brush _normalBrush;
        private Brush _hoverBrush;
        private Brush _disabledBrush;
        /// <summary>
        /// Used only by the Info style; each mouse enter or leave puts a new canvas in its place.
        /// </summary>
        private Canvas _infoButton;
        /// <summary>
        /// Null for the Info style, so AddIcon and ChangeStyle to RightRounded need a non-Info
        /// button.
        /// </summary>
        private SpecialWizardButton _button;
        private Brush _buttonNormalColor;
        private Brush _buttonHoverColor;
        private bool _isDisposed;

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when the wizard button is clicked
        /// </summary>
        public event RoutedEventHandler Click;

        #endregion

        #region Constructor

        /// <summary>
        /// A width of NaN asks the constructor to size the button to fit its text.
        /// </summary>
        public SmartObjectButtonCanvas(string text, double width, SmartObjectButtonStyles style)
        {
            _style = style;

            _normalBrush = new SolidColorBrush(Color.FromRgb(210, 210, 210));
            _hoverBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            _disabledBrush = new SolidColorBrush(Color.FromRgb(150, 150, 150));


            _buttonNormalColor = new LinearGradientBrush(Color.FromRgb(45, 45, 45), Color.FromRgb(0, 0, 0), 90);
            _buttonHoverColor = new LinearGradientBrush(Color.FromRgb(54, 124, 51), Color.FromRgb(6, 47, 5), 90);


            if (_style != SmartObjectButtonStyles.Info)
            {
                _accessText = new AccessText();
                _accessText.OverridesDefaultStyle = true;
                // Picks the brush for the state IsEnabled has at construction; later changes go
                // through WizardButtonCanvas_IsEnabledChanged.
                _accessText.Foreground = (IsEnabled ? _normalBrush : _disabledBrush);
                _accessText.FontWeight = FontWeights.Normal;
                _accessText.FontSize = 12;
                _accessText.Text = text;

                // Measures the text with the AccessText's own font settings and adds 11.
                // RightRounded adds 6 more because its right 5 pixels are clipped off; for
                // example, text 40 wide gives 51, or 57 for RightRounded.
                if (Double.IsNaN(width))
                {
                    FormattedText f = new FormattedText(_accessText.Text, System.Globalization.CultureInfo.CurrentCulture, _accessText.FlowDirection,
                        new Typeface(_accessText.FontFamily, _accessText.FontStyle, _accessText.FontWeight, _accessText.FontStretch),
                        _accessText.FontSize, _accessText.Foreground);

                    width = f.WidthIncludingTrailingWhitespace + 11;

                    if (style == SmartObjectButtonStyles.RightRounded)
                        width = width + 6;
                }
            }

            // Info buttons, which have no text, and any width still NaN fall back to 73.
            if (Double.IsNaN(width))
                width = 7 * 10 + 3;

            Height = 24;

            Width = width;

            // Puts the control 10 pixels left of its parent canvas origin.
            Canvas.SetLeft(this, -10);

            Cursor = Cursors.Hand;
            Focusable = true;

            _content = new Canvas();
            _content.Width = Width;
            _content.Height = Height;

            Content = _content;

            _filling = new Rectangle();
            _filling.Width = Width;
            _filling.Height = Height;
            _filling.Fill = _buttonNormalColor;
            _content.Children.Add(_filling);

            _focusRect = new Rectangle();
            // Needs _style to be set already, because VisibleWidth depends on it; the rectangle is
            // inset 2 pixels on every side of the visible area.
            _focusRect.Width = (VisibleWidth - 4);
            _focusRect.Height = (Height - 4);
            _focusRect.RadiusX = 3;
            _focusRect.RadiusY = 3;
            _focusRect.Opacity = 0.3;
            _focusRect.Stroke = Brushes.LightGreen;
            _focusRect.StrokeDashArray = new DoubleCollection();
            _focusRect.StrokeDashArray.Add(3);
            _focusRect.StrokeDashArray.Add(3);

            Canvas.SetLeft(_focusRect, 2);
            Canvas.SetTop(_focusRect, 2);

            // LeftRounded clips from 0 to Width+5, so its right corners fall outside and only the
            // left ones show rounded. RightRounded clips from -5 to Width-5, which rounds only the
            // right corners and hides the last 5 pixels. AllRounds rounds all four. NoRounds and
            // Info get no clip. Example: Width 60 and LeftRounded gives Rect(0,0,65,24).
            switch (style)
            {
                case SmartObjectButtonStyles.LeftRounded:
                    Clip = new RectangleGeometry(new System.Windows.Rect(0, 0, Width + 5, Height), 4.0, 4.0);
                    break;
                case SmartObjectButtonStyles.RightRounded:
                    Clip = new RectangleGeometry(new System.Windows.Rect(-5, 0, Width, Height), 4.0, 4.0);
                    break;
                case SmartObjectButtonStyles.AllRounds:
                    Clip = new RectangleGeometry(new System.Windows.Rect(0, 0, Width, Height), 4.0, 4.0);
                    break;
            }

            if (style != SmartObjectButtonStyles.Info)
            {

                _button = new SpecialWizardButton();
                // The inner button is 4 smaller than the control so it sits 2 pixels inside each
                // edge.
                _button.Width = Width - 4;
                _button.Height = Height - 4;
                _button.Background = null;
                _button.BorderBrush = null;

                _button.GotFocus += new RoutedEventHandler(_button_GotFocus);
                _button.LostFocus += new RoutedEventHandler(_button_LostFocus);

                _button.Content = _accessText;

                if (style == SmartObjectButtonStyles.LeftRounded)
                {
                    // For Width 60 the inner button is 56 wide, so the rounded styles centre it
                    // over 55 at -0.5 and other styles place it at 60/2 - 28 - 1 = 1.
                    Canvas.SetLeft(_button, ((Width - 5) / 2) - _button.Width / 2);
                }
                else if (style == SmartObjectButtonStyles.RightRounded)
                {
                    Canvas.SetLeft(_button, ((Width - 5) / 2) - _button.Width / 2);
                }
                else
                {
                    Canvas.SetLeft(_button, (Width / 2) - _button.Width / 2 - 1);
                }

                // With heights 24 and 20 this puts the button 2 pixels from the top.
                Canvas.SetTop(_button, Height / 2 - _button.Height / 2);

                // Routed through DoClick so subscribers receive this canvas as the sender, not the
                // inner button.
                _button.Click += new RoutedEventHandler((d, e) =>
                    {
                        DoClick();
                    });

                _content.Children.Add(_button);
            }
            else
            {

                _infoButton = GetInfoButtonNormal();
                _content.Children.Add(_infoButton);
            }
            // Subscribed for every style; the handler checks for null text and icon.
            IsEnabledChanged += new DependencyPropertyChangedEventHandler(WizardButtonCanvas_IsEnabledChanged);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The focus rectangle shows only while the inner button is focused.
        /// </summary>
        void _button_LostFocus(object sender, RoutedEventArgs e)
        {
            _content.Children.Remove(_focusRect);
        }

        void _button_GotFocus(object sender, RoutedEventArgs e)
        {
            // The Contains check keeps the same rectangle from being added to the canvas twice.
            if (!_content.Children.Contains(_focusRect))
                _content.Children.Add(_focusRect);
        }

        /// <summary>
        /// Change this button's text color when the button is enabled or disables
        /// </summary>
        void WizardButtonCanvas_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The null checks are needed because Info buttons have no text and _icon exists only
            // after AddIcon.
            if (IsEnabled)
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

        /// <summary>
        /// Change the text color when the mouse enters the button
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Info buttons have no text or filling to recolour, so the whole image canvas is
            // swapped instead.
            if (_style != SmartObjectButtonStyles.Info)
            {
                // Uses the hover brush only when enabled, so a disabled button stays grey under
                // the mouse.
                _accessText.Foreground = (IsEnabled ? _hoverBrush : _disabledBrush);
                _filling.Fill = _buttonHoverColor;
            }
            else
            {
                // Removes the old canvas before adding the new one, so _content holds only one
                // info image.
                _content.Children.Remove(_infoButton);

                _infoButton = GetInfoButtonHover();

                _content.Children.Add(_infoButton);
            }
        }

        /// <summary>
        /// Change the text color when the mouse leaves the button
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (_style != SmartObjectButtonStyles.Info)
            {
                _accessText.Foreground = (IsEnabled ? _normalBrush : _disabledBrush);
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
        /// When the wizard button is clicked
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Marking the event handled stops it bubbling further up the element tree.
            base.OnMouseLeftButtonUp(e);

            DoClick();

            e.Handled = true;
        }

        /// <summary>
        /// Click carries this canvas as the sender and fresh RoutedEventArgs.
        /// </summary>
        private void DoClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Builds a 30 by 29 canvas painted with a VisualBrush of an Image showing the first
        /// decoded PNG frame.
        /// </summary>
        private Canvas GetInfoButtonNormal()
        {
            PngBitmapDecoder _decoder = new PngBitmapDecoder(new MemoryStream() { Position = 0 }, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            ImageSource _pngSource = _decoder.Frames[0];

            Canvas _canvas = new Canvas();
            Image _image = new Image();
            _image.Source = _pngSource;
            _canvas.Width = 30;
            _canvas.Height = 29;
            _canvas.Background = new VisualBrush(_image);

            return _canvas;
        }

        private Canvas GetInfoButtonHover()
        {
            PngBitmapDecoder _decoder = new PngBitmapDecoder(new MemoryStream() { Position = 0 }, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            ImageSource _pngSource = _decoder.Frames[0];

            Canvas _canvas = new Canvas();
            Image _image = new Image();
            _image.Source = _pngSource;
            _canvas.Width = 30;
            _canvas.Height = 29;
            _canvas.Background = new VisualBrush(_image);

            return _canvas;
        }

        /// <summary>
        /// Returns false when the style is unchanged, and true after the style has been applied.
        /// Switching a button to or from Info throws, because the text and the inner button cannot
        /// be turned into the info image, nor the info image into them.
        /// </summary>
        public bool ChangeStyle(SmartObjectButtonStyles newStyle)
        {
            // The Info checks come before the equality test, so Info to Info gets past them and
            // then returns false.
            if (newStyle == SmartObjectButtonStyles.Info && _style != SmartObjectButtonStyles.Info)
                throw new Exception("Can not change the style of a button to WizardButtonStyles.Info");

            if (_style == SmartObjectButtonStyles.Info && newStyle != SmartObjectButtonStyles.Info)
                throw new Exception("Can not change the style of a WizardButtonStyles.Info button");

            if (newStyle == _style)
                return false;

            _style = newStyle;

            switch (_style)
            {
                case SmartObjectButtonStyles.LeftRounded:
                    Clip = new RectangleGeometry(new System.Windows.Rect(0, 0, Width + 5, Height), 4.0, 4.0);
                    break;
                case SmartObjectButtonStyles.RightRounded:
                    // RightRounded hides its right 5 pixels, so the button grows by 6 as in the
                    // constructor, every dependent width follows, and the inner button moves 1
                    // pixel left.
                    Width = Width + 6;
                    _content.Width = Width;
                    _filling.Width = Width;
                    _focusRect.Width = (VisibleWidth - 4);
                    _button.Width = Width - 4;
                    Canvas.SetLeft(_button, Canvas.GetLeft(_button) - 1);
                    Clip = new RectangleGeometry(new System.Windows.Rect(-5, 0, Width, Height), 4.0, 4.0);
                    break;
                case SmartObjectButtonStyles.AllRounds:
                    Clip = new RectangleGeometry(new System.Windows.Rect(0, 0, Width, Height), 4.0, 4.0);
                    break;
                case SmartObjectButtonStyles.NoRounds:
                    // With no clip the focus rectangle is sized again from VisibleWidth.
                    _focusRect.Width = (VisibleWidth - 4);
                    Clip = null;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Widens the button by the icon width plus 6 and puts the icon 10 pixels from the chosen
        /// edge and 9 from the top. The inner button shifts away from it. Example: a 12-wide icon
        /// on a 60-wide button gives 78; on the Right it sits at 78-10-12 = 56 and the button moves
        /// 9 left, and on the Left it sits at 10 and the button moves 11 right.
        /// </summary>
        internal void AddIcon(Canvas icon, SmartObjectButtonIconLocations location)
        {
            Width += 6 + icon.Width;

            switch (location)
            {
                case SmartObjectButtonIconLocations.Left:
                    Canvas.SetLeft(icon, 10);
                    Canvas.SetLeft(_button, Canvas.GetLeft(_button) + icon.Width / 2 + 5);
                    break;

                case SmartObjectButtonIconLocations.Right:
                    Canvas.SetLeft(icon, Width - 10 - icon.Width);
                    Canvas.SetLeft(_button, Canvas.GetLeft(_button) - icon.Width / 2 - 3);
                    break;
            }

            Canvas.SetTop(icon, 9);

            _content.Children.Add(icon);
            // Kept so the IsEnabledChanged handler can dim it.
            _icon = icon;
            _content.Width = Width;
            _filling.Width = Width;
            _focusRect.Width = (VisibleWidth - 4);
            _button.Width = Width - 4;

            // The clip is rebuilt because its rectangle was made from the old Width.
            switch (_style)
            {
                case SmartObjectButtonStyles.LeftRounded:
                    Clip = new RectangleGeometry(new System.Windows.Rect(0, 0, Width + 5, Height), 4.0, 4.0);
                    break;
                case SmartObjectButtonStyles.RightRounded:
                    Clip = new RectangleGeometry(new System.Windows.Rect(-5, 0, Width, Height), 4.0, 4.0);
                    break;
                case SmartObjectButtonStyles.AllRounds:
                    Clip = new RectangleGeometry(new System.Windows.Rect(0, 0, Width, Height), 4.0, 4.0);
                    break;
                case SmartObjectButtonStyles.NoRounds:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Width minus what the clip hides: RightRounded clips its right 5 pixels, and every other
        /// style shows the full Width.
        /// </summary>
        internal double VisibleWidth
        {
            get
            {
                switch (_style)
                {
                    case SmartObjectButtonStyles.LeftRounded:
                        return Width;
                    case SmartObjectButtonStyles.RightRounded:
                        return Width - 5;
                    case SmartObjectButtonStyles.AllRounds:
                        return Width;
                    case SmartObjectButtonStyles.NoRounds:
                        return Width;
                    default:
                        return Width;
                }
            }
        }

        #region IDisposable Stuff

        /// <summary>Finalizer.</summary>
        ~SmartObjectButtonCanvas()
        {
            // Passing false skips detaching handlers but still clears every field.
            Dispose(false);

            // Indicate that this instance has been disposed.
            _isDisposed = true;
        }

        /// <summary>Call the dispose method.</summary>
        public void Dispose()
        {
            // Makes a second call to Dispose do nothing.
            if (_isDisposed) return;

            // Dispose of all resources by calling the protected dispose method.
            Dispose(true);

            // Indicate use of the finalize method.
            GC.SuppressFinalize(this);

            // Indicate that this instance has been disposed.
            _isDisposed = true;
        }

        /// <summary>Detaches the event handlers and releases the references held by this button.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_button != null)
                {
                    _button.Click -= new RoutedEventHandler((d, e) =>
                    {
                        if (Click != null)
                            Click(this, new RoutedEventArgs());
                    });

                    _button.GotFocus -= new RoutedEventHandler(_button_GotFocus);
                    _button.LostFocus -= new RoutedEventHandler(_button_LostFocus);
                }

                // Detached only when disposing is true, as with the inner button handlers above.
                IsEnabledChanged -= new DependencyPropertyChangedEventHandler(WizardButtonCanvas_IsEnabledChanged);
            }

            // Clearing the event drops every subscriber, and the fields below let go of the child
            // elements and brushes.
            Click = null;

            _button = null;
            _accessText = null;
            _buttonHoverColor = null;
            _buttonNormalColor = null;
            _content = null;
            _disabledBrush = null;
            _filling = null;
            _focusRect = null;
            _hoverBrush = null;
            _icon = null;
            _infoButton = null;
            _normalBrush = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
