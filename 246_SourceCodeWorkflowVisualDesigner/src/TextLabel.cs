/*
 * Implements a label for a WPF design canvas that shows text, can be edited in place, and can
 * carry a check box, an icon, a prefix and a resizable dashed border. A TextBlock shows the text
 * while a hidden TextBox stands ready. StartEditing swaps them, and UpdateNameAndDescription or
 * CancelEdit swaps them back and raises TextChanged. The host forwards mouse events to the
 * CheckMouse methods, which move or resize the label inside designer-host transactions so each
 * gesture can be undone. One font-editor popup is shared by every live label, and its Tag tells
 * which label its font changes are for. Width and height follow the text and the parent layout
 * until CreateBorder switches to fixed, user-sized mode.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.VisualDesigners;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Framework;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel.Design;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Canvas that holds a display TextBlock, an edit TextBox and optional extras, positioned by
    /// hand. It keeps shared static font-editor state, so instances must be disposed to release
    /// their handler on the shared editor and lower the live count.
    /// </summary>
    public class TextLabel : Canvas, IDisposable
    {
        /// <summary>
        /// Shows the text whenever the label is not being edited.
        /// </summary>
        private TextBlock _description;
        /// <summary>
        /// Edit surface that replaces _description while editing. Its text is copied back only when
        /// editing ends.
        /// </summary>
        private TextBox _descriptionEditor;

        /// <summary>
        /// False means the label is locked to its parent: a drag must first pass a 5-pixel
        /// threshold. The first real move sets it to true.
        /// </summary>
        private bool _freeCoordinates;
        private bool _isDragging;
        /// <summary>
        /// Mouse position, in the label's own coordinates, at the press that began the drag.
        /// </summary>
        private Point _dragOffset;
        /// <summary>
        /// Set when the pointer leaves the label with the button held during a drag, so
        /// CheckMouseMovement keeps moving it even though IsMouseOver is false.
        /// </summary>
        private bool _draggingLeftObject;
        private View _parentView;
        private bool _allowLocationChange;
        private TextBlock _prefix;
        private double _iconWidth;
        private double _originalIconWidth;
        private double _iconHeight;
        private double _originalIconHeight;

        private Grid _icon;
        private CheckBox _checkBox;
        private bool _isChecked;
        private Canvas _resizeArea;
        private K2Button _buttonClose;
        private bool _readyToResize;
        private Point _resizeMousePos;
        private Size _resizeOrigSize;
        private double _rotateAngle;
        private bool _isReadonly;
        private bool _isEditing;
        private bool _canEditFont;
        /// <summary>
        /// Static: one popup and one font editor serve all labels, and they are handed to whichever
        /// label starts editing.
        /// </summary>
        private static System.Windows.Controls.Primitives.Popup _fontEditorPopup;
        private static TextLabelFontEditor _fontEditor;
        /// <summary>
        /// Counts constructed labels minus labels disposed through Dispose(). The shared font
        /// editor is disposed when it reaches zero.
        /// </summary>
        private static int _liveLabelCount;
        private Rectangle _border;
        /// <summary>
        /// Undo unit for the current move or resize gesture. It is created lazily and committed on
        /// mouse-up.
        /// </summary>
        private System.ComponentModel.Design.DesignerTransaction _currentTransaction;
        private bool _isSingleLineWithBorder;
        private Brush _oldBorderBrush;
        /// <summary>
        /// Text captured by StartEditing, which CancelEdit restores.
        /// </summary>
        private string _previousValue = "";
        private bool _allowEdit = true;
        private bool _isDisposed = false;
        /// <summary>
        /// Cleared by CreateBorder, after which UpdateWidth and UpdateHeight do nothing and the
        /// size comes only from SetWidth and SetHeight.
        /// </summary>
        private bool _autoUpdateWidthAndHeight = true;
        private bool _isSingleClickEditEnabled = false;
        public event EventHandler TextChanged;
        public event EventHandler<FontChangedEventArgs> FontChanged;
        public event EventHandler LocationChanged;
        public event EventHandler SizeChanged;
        public event EventHandler CloseButtonClicked;
        internal event EventHandler WidthUpdated;
        public event EventHandler BeforeStartEditing;
        
        /// <summary>
        /// Creates a label with no parent view. Move and resize gestures then cannot get a designer
        /// host, because DesignerHost reads it from the view.
        /// </summary>
        public TextLabel(string text) : this(text, null)
        {
        }

        /// <summary>
        /// Both text elements start at Arial 12 black on white. Only the TextBlock is visible, and
        /// the TextBox is collapsed until StartEditing.
        /// </summary>
        public TextLabel(string text, View parentView)
        {
            _readyToResize = false;
            _isChecked = true;
            _allowLocationChange = true;
            _parentView = parentView;
            _isDragging = false;
            _freeCoordinates = false;
            _draggingLeftObject = false;
            // The move cursor is the default. AddPrefix and DisableLocationChange replace it with
            // an arrow.
            this.Cursor = Cursors.ScrollAll;

            _description = new TextBlock();
            _descriptionEditor = new TextBox();

            _description.FontFamily = new FontFamily("Arial");
            _description.FontSize = 12;
            _description.FontWeight = FontWeights.Normal;
            _description.Foreground = new SolidColorBrush(Colors.Black);
            _description.TextWrapping = TextWrapping.Wrap;
            _description.TextTrimming = TextTrimming.CharacterEllipsis;
            _description.MouseLeftButtonDown += new MouseButtonEventHandler(_description_MouseLeftButtonDown);

            this.Children.Add(_description);
            _description.Text = text;
            _description.Background = Brushes.White;

            _descriptionEditor.FontFamily = new FontFamily("Arial");
            _descriptionEditor.FontSize = 12;
            _descriptionEditor.FontWeight = FontWeights.Normal;
            _descriptionEditor.Foreground = new SolidColorBrush(Colors.Black);
            _descriptionEditor.BorderBrush = new SolidColorBrush(Colors.Transparent);
            _descriptionEditor.BorderThickness = new Thickness(0);
            _descriptionEditor.Background = new SolidColorBrush(Colors.Transparent);
            _descriptionEditor.PreviewKeyDown += new KeyEventHandler(_descriptionEditor_PreviewKeyDown);
            _descriptionEditor.PreviewKeyUp += new KeyEventHandler(_descriptionEditor_PreviewKeyUp);
            _descriptionEditor.KeyDown += new KeyEventHandler(_descriptionEditor_KeyDown);

            _descriptionEditor.TextWrapping = TextWrapping.Wrap;
            _descriptionEditor.Visibility = Visibility.Collapsed;
            _descriptionEditor.Text = text;
            _descriptionEditor.LostFocus += new RoutedEventHandler(_descriptionEditor_LostFocus);
            _descriptionEditor.Background = Brushes.White;

            // Starts the editor 7 left and 3 above the text. UpdateAllPositions later places it 5
            // pixels left of the text.
            SetLeft(_descriptionEditor, -7);
            SetTop(_descriptionEditor, -3);
            Children.Add(_descriptionEditor);

            // The popup and font editor are static and created when none exists. Each later label
            // reuses them and only adds its own FontChangedEvent handler.
            if (_fontEditorPopup==null)
            {
                _fontEditorPopup = new System.Windows.Controls.Primitives.Popup();
                _fontEditorPopup.AllowsTransparency = true;
                _fontEditorPopup.StaysOpen = true;
                _fontEditorPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                _fontEditorPopup.VerticalOffset = 30;
                _fontEditorPopup.HorizontalOffset = 30;
                _fontEditorPopup.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade;
                _fontEditorPopup.BringIntoView();
            }

            if (_fontEditor==null)
            {
                _fontEditor = new TextLabelFontEditor();
            }

            // Every label subscribes to the shared editor. _fontEditor_FontChangedEvent checks Tag
            // so that only the label being edited reacts.
            _fontEditor.FontChangedEvent += new EventHandler(_fontEditor_FontChangedEvent);
            _liveLabelCount++;

            // Lets the label veto the view's delete command while its editor is visible.
            if (_parentView != null)
            {
                _parentView.QueryCommandDelete += new EventHandler<ViewQueryCommandEventArgs>(View_OnQueryCommandDelete);
            }

            // At construction Parent is still null, so UpdateWidth changes nothing and only the
            // height is measured from the text.
            UpdateHeight();
            UpdateWidth();
        }

        /// <summary>
        /// Runs on every label for each change in the shared font editor. It applies the new font
        /// only when the editor's Tag is this label, then re-measures and raises FontChanged.
        /// </summary>
        void _fontEditor_FontChangedEvent(object sender, EventArgs e)
        {
            if (_fontEditor.Tag == this)
            {
                if (_prefix != null)
                    _prefix.FontFamily = _fontEditor.SelectedFontFamily;
                _descriptionEditor.FontFamily = _fontEditor.SelectedFontFamily;
                _description.FontFamily = _fontEditor.SelectedFontFamily;

                if (_prefix != null)
                    _prefix.FontSize = _fontEditor.SelectedFontSize;
                _descriptionEditor.FontSize = _fontEditor.SelectedFontSize;
                _description.FontSize = _fontEditor.SelectedFontSize;

                if (_prefix != null)
                    _prefix.FontWeight = _fontEditor.IsBold ? FontWeights.Bold : FontWeights.Normal;
                _descriptionEditor.FontWeight = _fontEditor.IsBold ? FontWeights.Bold : FontWeights.Normal;
                _description.FontWeight = _fontEditor.IsBold ? FontWeights.Bold : FontWeights.Normal;

                if (_prefix != null)
                    _prefix.FontStyle = _fontEditor.IsItalic ? FontStyles.Italic : FontStyles.Normal;
                _descriptionEditor.FontStyle = _fontEditor.IsItalic ? FontStyles.Italic : FontStyles.Normal;
                _description.FontStyle = _fontEditor.IsItalic ? FontStyles.Italic : FontStyles.Normal;

                UpdateHeight();
                UpdateWidth();

                // Focus returns to the TextBox because using the popup may have taken it.
                if (_isEditing)
                    _descriptionEditor.Focus();

                // The event values are read back from _description after the update, not from the
                // editor.
                if (FontChanged != null) FontChanged(this, new FontChangedEventArgs(_description.FontFamily, _description.FontSize, _description.FontWeight == FontWeights.Bold, _description.FontStyle == FontStyles.Italic));
            }
        }

        internal bool CanEditFont
        {
            get { return _canEditFont; }
            set { _canEditFont = value; }
        }

        internal bool IsReadonly
        {
            get { return _isReadonly; }
            set { _isReadonly = value; }
        }

        /// <summary>
        /// Lays the parts out left to right: check box, icon plus 2, prefix plus 2, then text plus
        /// 2. For example, a 15 check box, a 16-wide icon and a 40-wide prefix put the text at
        /// 15+18+42+2 = 77 and the editor at 72.
        /// </summary>
        internal void UpdateAllPositions()
        {
            double checkSize = 0;
            double prefixSize = 0;
            double imageSize = 0;

            if (_checkBox != null)
            {
                checkSize = _checkBox.Width;
            }
            if (_icon != null)
            {
                // Uses the scaled icon width from SetIconWidthHeight, not the Grid's own Width,
                // which stays at its original size.
                imageSize = _iconWidth + 2;
                Canvas.SetLeft(_icon, checkSize);
            }

            if (_prefix != null)
            {
                prefixSize = _prefix.Width + 2;
                Canvas.SetLeft(_prefix, checkSize + imageSize);
            }

            Canvas.SetLeft(_description, checkSize + imageSize + prefixSize + 2);
            // The editor sits 5 pixels left of the text, matching the offset given to the
            // TextBlock.
            Canvas.SetLeft(_descriptionEditor, checkSize + imageSize + prefixSize - 5 + 2);
        }

        /// <summary>
        /// Adds an empty, transparent 16x16 icon, so this label's text lines up with labels that
        /// have real icons. GetParagraph renders no image for it because the grid has no children.
        /// </summary>
        internal void AddIconPlaceHolder()
        {
            Grid icon = new Grid();
            icon.Width = 16;
            icon.Height = 16;
            icon.Background = Brushes.Transparent;
            AddIcon(icon);
        }

        /// <summary>
        /// Resets the icon to its original size and then scales it with a LayoutTransform. For
        /// example, an original 16x16 icon asked to be 24x24 gets a scale of 1.5 in each direction,
        /// and later layout uses 24 as the icon width.
        /// </summary>
        internal void SetIconWidthHeight(double width, double height)
        {
            _iconWidth = width;
            _iconHeight = height;

            _icon.Width = _originalIconWidth;
            _icon.Height = _originalIconHeight;

            _icon.LayoutTransform = new ScaleTransform(_iconWidth / _icon.Width, _iconHeight / _icon.Height);

            UpdateAllPositions();
        }

        /// <summary>
        /// Adds an invisible 15-wide check box that reserves the same space as a real one. No
        /// handlers are attached, so it never changes _isChecked.
        /// </summary>
        internal void AddCheckboxPlaceHolder()
        {
            _checkBox = new CheckBox();
            _checkBox.Width = 15;
            _checkBox.IsChecked = true;
            _checkBox.Opacity = 0;
            Children.Add(_checkBox);
            UpdateAllPositions();
        }

        /// <summary>
        /// Adds a visible, checked check box whose Checked and Unchecked events keep _isChecked in
        /// step.
        /// </summary>
        internal void AddCheckbox()
        {
            _checkBox = new CheckBox();
            _checkBox.Width = 15;
            _checkBox.IsChecked = true;
            _checkBox.Checked += new RoutedEventHandler(_checkBox_Checked);
            _checkBox.Unchecked += new RoutedEventHandler(_checkBox_Unchecked);
            _isChecked = true;
            Children.Add(_checkBox);
            UpdateAllPositions();
        }

        public bool IsEditing
        {
            get { return _isEditing; }
        }

        public bool IsDragging
        {
            get { return _isDragging; }
        }

        void _checkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            _isChecked = false;
        }

        void _checkBox_Checked(object sender, RoutedEventArgs e)
        {
            _isChecked = true;
        }

        /// <summary>
        /// Setting this also updates the check box if one exists, which fires its handler and
        /// writes the same value again.
        /// </summary>
        internal bool Checked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                if (_checkBox != null)
                {
                    _checkBox.IsChecked = value;
                }
            }
        }

        /// <summary>
        /// Keeps the icon's starting size as the reference for later scaling. The first
        /// SetIconWidthHeight call uses that same size, so the scale starts at 1.
        /// </summary>
        internal void AddIcon(Grid icon)
        {
            _icon = icon;
            _originalIconWidth = _icon.Width;
            _originalIconHeight = _icon.Height;
            Children.Add(_icon);
            SetIconWidthHeight(icon.Width, icon.Height);
        }

        /// <summary>
        /// The prefix copies the text's font, colour, wrapping and background at the time of the
        /// call. Only the font-change paths keep it in step afterwards.
        /// </summary>
        internal void AddPrefix(string prefix, double width)
        {
            this.Cursor = Cursors.Arrow;
            _prefix = new TextBlock();
            _prefix.FontFamily = _description.FontFamily;
            _prefix.FontSize = _description.FontSize;
            _prefix.FontWeight = _description.FontWeight;
            _prefix.Foreground = _description.Foreground;
            _prefix.TextWrapping = _description.TextWrapping;
            _prefix.TextTrimming = _description.TextTrimming;
            _prefix.Text = prefix;
            _prefix.Width = width;
            _prefix.Background = _description.Background;
            // This initial left position is overwritten straight away by UpdateAllPositions.
            if (_icon != null)
                Canvas.SetLeft(_prefix, _icon.Width);
            else
                Canvas.SetLeft(_prefix, 0);

            Children.Add(_prefix);
            UpdateAllPositions();
            UpdateHeight();
        }

        /// <summary>
        /// Blocks dragging. CheckMouseLeftButtonDown then never sets _isDragging, and
        /// CheckMouseMovement skips moving.
        /// </summary>
        internal void DisableLocationChange()
        {
            _allowLocationChange = false;
            this.Cursor = Cursors.Arrow;
        }
        
        internal int RotateAngle
        {
            // Convert.ToInt32 rounds to the nearest integer and sends halves to even.
            get { return Convert.ToInt32(_rotateAngle); }
        }


        /// <summary>
        /// Only the text rotates. The prefix, icon and editor keep their orientation.
        /// </summary>
        internal void Rotate(double angle)
        {
            _rotateAngle = angle;
            _description.LayoutTransform = new RotateTransform(_rotateAngle);
        }


        /// <summary>
        /// Steps the angle by quarter turns, 0 → 90 → 180 → 270 → 0. Any other angle, such as 45
        /// set by Rotate(double), is left unchanged and reapplied.
        /// </summary>
        internal void Rotate()
        {
            if (_rotateAngle==0)
            {
                _rotateAngle = 90;
            }
            else if (_rotateAngle == 90)
            {
                _rotateAngle = 180;
            }
            else if (_rotateAngle == 180)
            {
                _rotateAngle = 270;
            }
            else if (_rotateAngle == 270)
            {
                _rotateAngle = 0;
            }

            _description.LayoutTransform = new RotateTransform(_rotateAngle);
        }

        /// <summary>
        /// Cancels the view's delete command while the editor is visible.
        /// </summary>
        private void View_OnQueryCommandDelete(object sender, ViewQueryCommandEventArgs e)
        {
            if (_descriptionEditor.Visibility == Visibility.Visible)
            {
                e.CancelCommand = true;
            }
        }

        /// <summary>
        /// Ends a drag if the button was already released. Otherwise, during a drag, it moves the
        /// label under the pointer and flags it so movement continues outside the label.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
          base.OnMouseLeave(e);
          
          if (e.LeftButton == MouseButtonState.Released)
          {
            _isDragging = false;
            _draggingLeftObject = false;
          }
          else if (_isDragging)
          {
            Point pos = Mouse.GetPosition(this);

            // New left = old left + (pointer X − press X). For example, left 100, pressed at 10
            // and pointer now at 16 gives a left of 106.
            SetLocation(new Point(Canvas.GetLeft(this) - (_dragOffset.X - pos.X), Canvas.GetTop(this) - (_dragOffset.Y - pos.Y)));
            _draggingLeftObject = true;
          }
        }

        public void UnlockFromParent()
        {
          _freeCoordinates = true;
        }

        public void LockToParent()
        {
          _freeCoordinates = false;
        }

        public bool IsLockedToParent
        {
          get
          {
            return !_freeCoordinates;
          }
        }
        /// <summary>
        /// Leaving the TextBox commits the edit. UpdateNameAndDescription ignores this while the
        /// font popup has focus, so using the popup does not end editing.
        /// </summary>
        void _descriptionEditor_LostFocus(object sender, RoutedEventArgs e)
        {
          UpdateNameAndDescription();
        }
        void _descriptionEditor_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }
        void _descriptionEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        void _descriptionEditor_KeyDown(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// Commits without forcing, so it does nothing while the font editor holds focus.
        /// </summary>
        internal void UpdateNameAndDescription()
        {
            UpdateNameAndDescription(false);
        }
        /// <summary>
        /// Ends editing by closing and emptying the popup, copying the editor text into the
        /// TextBlock, swapping visibility, raising TextChanged and re-measuring. It does nothing
        /// when no edit is open.
        /// </summary>
        internal void UpdateNameAndDescription(bool forcedEscape)
        {
          // The shared editor is nulled when the last label is disposed. After that, no label can
          // commit through this path.
          if (_fontEditor == null)
          {
            return;
          }

          // forcedEscape, passed by CancelEdit, ends editing even while the font editor has focus.
          if (_fontEditor.HasFocus() && !forcedEscape)
            return;

          if (_descriptionEditor.Visibility != Visibility.Collapsed)
          {
            // Clearing Child detaches the shared font editor, so another label's popup can host it
            // next.
            _fontEditorPopup.IsOpen = false;
            _fontEditorPopup.Child = null;

            _description.Text = _descriptionEditor.Text;
            _descriptionEditor.Visibility = Visibility.Collapsed;
            _description.Visibility = Visibility.Visible;
            _isEditing = false;

            // TextChanged is raised on every commit, even when the text did not change.
            if (TextChanged != null)
            {
              TextChanged(this, EventArgs.Empty);
            }

            // Width is measured before height. UpdateHeight also forces the editor to no wrapping.
            UpdateWidth();
            UpdateHeight();
          }
        }
        internal string PreviousTextValue
        {
            get { return _previousValue; }
        }
        internal bool AllowEdit
        {
            get { return _allowEdit; }
            set { _allowEdit = value; }
        }
        /// <summary>
        /// Enters edit mode unless the label is read-only, editing is disallowed or the editor is
        /// already shown. When font editing is allowed, it first opens the shared font popup,
        /// loaded with this label's current font.
        /// </summary>
        internal void StartEditing()
        {
            if (_isReadonly)
                return;

            if (!_allowEdit)
                return;

            if (_descriptionEditor.Visibility == Visibility.Visible)
                return;

            if (_canEditFont)
            {
                // The cast assumes the editor's only parent is a Popup, which is how this class
                // hosts it. Detaching it lets it join the static popup.
                if (_fontEditor.Parent!=null)
                {
                    ((System.Windows.Controls.Primitives.Popup)_fontEditor.Parent).Child = null;
                }
                _fontEditorPopup.PlacementTarget = _description;
                _fontEditor.SelectedFontFamily =  _descriptionEditor.FontFamily;
                _fontEditor.SelectedFontSize = _descriptionEditor.FontSize;
                _fontEditor.IsBold = _descriptionEditor.FontWeight == FontWeights.Bold;
                _fontEditor.IsItalic = _descriptionEditor.FontStyle == FontStyles.Italic;
                _fontEditor.Opacity = 0.9;
                // Marks this label as the owner of the shared editor, so font changes are applied
                // here only.
                _fontEditor.Tag = this;
                _fontEditorPopup.Child = _fontEditor;
                _fontEditorPopup.IsOpen = true;
                _fontEditorPopup.Focus();
            }
            // Raised before the previous value is captured, so a handler that changes the text
            // affects what CancelEdit restores.
            if (BeforeStartEditing != null)
                BeforeStartEditing(this, EventArgs.Empty);
            // Saved for CancelEdit, which restores this text if the edit is abandoned.
            _previousValue = _description.Text;
            _isEditing = true;
            _description.Visibility = Visibility.Collapsed;
            _descriptionEditor.Visibility = Visibility.Visible;
            _descriptionEditor.ScrollToHome();
            _descriptionEditor.SelectAll();
            _descriptionEditor.Focus();
            
        }

        /// <summary>
        /// Returns focus to the editor after something else took it. It does nothing when not
        /// editing.
        /// </summary>
        internal void ContinueEditing()
        {
            if (_isEditing) _descriptionEditor.Focus();
        }

        /// <summary>
        /// A double-click always starts editing. A single click does so only when
        /// IsSingleClickEditEnabled is set, and the click is then marked handled.
        /// </summary>
        void _description_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount of 2 or more covers double and triple clicks.
            if (e.ClickCount > 1 || (IsSingleClickEditEnabled && e.ClickCount == 1))
            {
                StartEditing();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Setting the text updates both elements and the height but not the width, and raises
        /// TextChanged even during an edit.
        /// </summary>
        internal string Text
        {
            get
            {
                return _description.Text;
            }
            set
            {
                _description.Text = value;
                _descriptionEditor.Text = value;
                UpdateHeight();
                if (TextChanged != null)
                {
                    TextChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Called by the host on mouse move. It resizes when a resize began on the grip; otherwise
        /// it moves the label while the button is pressed and the pointer is over it, or while the
        /// drag has left it.
        /// </summary>
        internal void CheckMouseMovement(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (_readyToResize)
                {
                    //Get new dimensions
                    Point pos = e.GetPosition(this);
                    // Size grows by the pointer's travel since the press. For example, original
                    // 120x60, pressed at (115,55) and now at (135,45) gives 140x50; SetWidth and
                    // SetHeight then raise anything below 50 to 50 unless the label is
                    // single-line.
                    double width = _resizeOrigSize.Width + (pos.X - _resizeMousePos.X);
                    double height = _resizeOrigSize.Height + (pos.Y - _resizeMousePos.Y);
                    SetWidth(width);
                    SetHeight(height);
                }
                else
                {
                    _readyToResize = false;
                    //Move the rectangle
                    if (this.IsMouseOver || _draggingLeftObject)
                    {
                        if (_allowLocationChange)
                        {
                            // An unlocked label follows the pointer with no threshold. A
                            // transaction is opened on the first move of each gesture.
                            if (_freeCoordinates && _isDragging)
                            {
                                // DesignerHost throws InvalidOperationException when the parent
                                // view gives no IDesignerHost, including when there is no parent
                                // view.
                                if (_currentTransaction == null)
                                {
                                    _currentTransaction = DesignerHost.CreateTransaction(VisualDesigners.Resources.UndoMessage_MoveObject);
                                }

                                Point pos = Mouse.GetPosition(this);

                                SetLocation(new Point(Canvas.GetLeft(this) - (_dragOffset.X - pos.X), Canvas.GetTop(this) - (_dragOffset.Y - pos.Y)));
                            }
                            else
                            {
                                // A locked label moves only after the pointer travels more than 5
                                // pixels on either axis from the press point. Then it unlocks, so
                                // later moves take the branch above.
                                Point pos = Mouse.GetPosition(this);
                                if (_isDragging)
                                {
                                    if ((Math.Abs(_dragOffset.X - pos.X) > 5) || (Math.Abs(_dragOffset.Y - pos.Y) > 5))
                                    {
                                        if (_currentTransaction == null)
                                        {
                                            _currentTransaction = DesignerHost.CreateTransaction(VisualDesigners.Resources.UndoMessage_MoveObject);
                                        }

                                        _freeCoordinates = true;
                                        SetLocation(new Point(Canvas.GetLeft(this) - (_dragOffset.X - pos.X), Canvas.GetTop(this) - (_dragOffset.Y - pos.Y)));
                                    }
                                }
                            }
                        }
                      // Marked handled whenever the pointer is over the label or the drag has left
                      // it, even if moving is disallowed.
                      e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Positions the label on its parent Canvas and raises LocationChanged. Drags call this for
        /// each mouse move.
        /// </summary>
        internal void SetLocation(Point newlocation)
        {
            Canvas.SetLeft(this, newlocation.X);
            Canvas.SetTop(this, newlocation.Y);

            if (LocationChanged != null)
            {
                LocationChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the designer host from the parent view cast to IServiceProvider. Any failure, and a
        /// null result, become InvalidOperationException with the missing-service message.
        /// </summary>
        private IDesignerHost DesignerHost
        {
          get
          {
            try
            {
              IDesignerHost host = (IDesignerHost)((IServiceProvider)_parentView).GetService(typeof(IDesignerHost));
              if (host != null)
              {
                return host;
              }
            }
            catch
            {
            }

            throw new InvalidOperationException(
              string.Format(VisualDesigners.Resources.MissingServiceException, typeof(IDesignerHost).FullName));
          }
        }

      /// <summary>
      /// Called by the host on mouse down. It cancels any leftover transaction, then starts a
      /// resize if the pointer is on the grip, a drag if it is on a movable label, and otherwise
      /// commits any open edit.
      /// </summary>
      internal void CheckMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (_currentTransaction != null)
            {
                _currentTransaction.Cancel();
                _currentTransaction = null;
            }

            // The grip exists only after CreateBorder without singleLine, so other labels never
            // resize by mouse.
            if (_resizeArea != null && _resizeArea.IsMouseOver)
            {
                //Start resizing
                _currentTransaction = DesignerHost.CreateTransaction(VisualDesigners.Resources.UndoMessage_ResizeObject);
                _readyToResize = true;
                _resizeMousePos = e.GetPosition(this);
                // Width and Height must be set, as CreateBorder does through SetWidth and
                // SetHeight, for the size arithmetic in CheckMouseMovement.
                _resizeOrigSize = new Size(this.Width, this.Height);
                e.Handled = true;
            }
            else if (this.IsMouseOver && _allowLocationChange)
            {
                //Start dragging
                _isDragging = true;
                _dragOffset = Mouse.GetPosition(this);
                e.Handled = true;
            }
            else
            {
                //Clicking somewhere else. Make sure editing has stopped..
                UpdateNameAndDescription();
            }
        }

      /// <summary>
      /// Called by the host on mouse up. It commits the gesture's transaction, raises SizeChanged
      /// after a resize, and ends a drag when released over the label.
      /// </summary>
      internal void CheckMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_currentTransaction != null)
            {
                _currentTransaction.Commit();
            }

            if (_readyToResize)
            {
                if (SizeChanged != null)
                {
                    SizeChanged(this, EventArgs.Empty);
                }
            }

            _readyToResize = false;
            // If released away from the label, _isDragging stays set until OnMouseLeave sees the
            // button released.
            if (this.IsMouseOver)
            {
                _isDragging = false;
                _draggingLeftObject = false;
                e.Handled = true;
            }

            // Cleared after the commit, so the next press starts a fresh transaction.
            _currentTransaction = null;
        }

        internal void CheckMouseRightButtonDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Colours only the text and editor backgrounds. SetBackground also colours the canvas and
        /// the prefix.
        /// </summary>
        internal void ChangeBackground(Color color)
        {
            _description.Background = new SolidColorBrush(color);
            _descriptionEditor.Background = _description.Background;
        }

        /// <summary>
        /// A maximum of zero or less makes this do nothing. Otherwise the label and both text
        /// elements take the maximum as their height, and the minimum is lowered by 1. For example,
        /// (20, 40) gives height 40 with MinHeight 19.
        /// </summary>
        internal void UpdateMinMaxHeights(double newMinimumHeight, double newMaximumHeight)
        {
            if (newMaximumHeight > 0)
            {
                Height = newMaximumHeight;
                _description.MinHeight = newMinimumHeight - 1;
                _description.MaxHeight = newMaximumHeight;
                _description.Height = newMaximumHeight;
                _descriptionEditor.MinHeight = newMinimumHeight - 1;
                _descriptionEditor.MaxHeight = newMaximumHeight;
                _descriptionEditor.Height = newMaximumHeight;
                if (_border != null && _isSingleLineWithBorder)
                {
                    _border.Height = Height;
                }
            }
        }

        /// <summary>
        /// Applies only when the maximum is over 5. The label takes the maximum, the text is 5
        /// narrower and the editor takes the full maximum. For example, (50, 200) gives text 195,
        /// label 200 and editor MinWidth 49.
        /// </summary>
        internal void UpdateMinMaxWidths(double newMinimumWidth, double newMaximumWidth)
        {
            if (newMaximumWidth - 5 > 0)
            {
                _description.Width = newMaximumWidth - 5;
                this.Width = newMaximumWidth;
                _description.MinWidth = 0;
                _description.MaxWidth = newMaximumWidth;
                _descriptionEditor.MinWidth = newMinimumWidth - 1;
                _descriptionEditor.MaxWidth = newMaximumWidth;
                _descriptionEditor.Width = newMaximumWidth;
                if (_border != null && _isSingleLineWithBorder)
                {
                    // A single-line border extends 5 past the label's width.
                    _border.Width = Width + 5;
                }
            }
        }
        
        /// <summary>
        /// UpdateHeight sets the editor back to no wrapping on its own. This also stops the
        /// TextBlock from wrapping.
        /// </summary>
        internal void DisableWrapping()
        {
          _descriptionEditor.TextWrapping = TextWrapping.NoWrap;
          _description.TextWrapping = TextWrapping.NoWrap;
        }

        /// <summary>
        /// Returns the first name in the family's language-to-name map, or an empty string when the
        /// map has no entries.
        /// </summary>
        internal string FontName
        {
            get {
                foreach (KeyValuePair<XmlLanguage, string> pair in _description.FontFamily.FamilyNames)
                {
                    return pair.Value;
                }
                return "";
            }
        }

        internal double EditorFontSize
        {
            set
            {
                _description.FontSize = value;
                _descriptionEditor.FontSize = value;
            }
        }
        internal FontWeight EditorFontWeight
        {
            set
            {
                _description.FontWeight = value;
                _descriptionEditor.FontWeight = value;
            }
        }

        internal double FontSize
        {
            get { return _description.FontSize; }
        }

        internal bool FontIsBold
        {
            get { return _description.FontWeight == FontWeights.Bold; }
        }
        internal bool FontIsItalic
        {
            get { return _description.FontStyle == FontStyles.Italic; }
        }

        /// <summary>
        /// Applies one font to the text, the editor and the prefix, sets a 30-pixel minimum width
        /// on both text elements, and re-measures the height only. It raises no FontChanged event.
        /// </summary>
        internal void ChangeFont(FontFamily newFont, double size, bool bold, bool italic)
        {
            _description.FontFamily = newFont;
            _description.FontSize = size;
            _description.FontWeight = bold ? FontWeights.Bold : FontWeights.Normal;
            _description.FontStyle = italic ? FontStyles.Italic : FontStyles.Normal;
            _description.MinWidth = 30;

            _descriptionEditor.FontFamily = newFont;
            _descriptionEditor.FontSize = size;
            _descriptionEditor.FontWeight = bold ? FontWeights.Bold : FontWeights.Normal;
            _descriptionEditor.FontStyle = italic ? FontStyles.Italic : FontStyles.Normal;
            _descriptionEditor.MinWidth = 30;

            if (_prefix != null)
            {
                _prefix.FontFamily = _description.FontFamily;
                _prefix.FontSize = _description.FontSize;
                _prefix.FontWeight = _description.FontWeight;
                _prefix.FontStyle = italic ? FontStyles.Italic : FontStyles.Normal;
            }

            UpdateHeight();            
        }

        /// <summary>
        /// Colours the whole label, with text, editor and prefix sharing one brush.
        /// </summary>
        internal void SetBackground(Color newColor)
        {
            this.Background = new SolidColorBrush(newColor);
            _description.Background = this.Background;
            _descriptionEditor.Background = _description.Background;
            if (_prefix != null)
            {
                _prefix.Background = _description.Background;
            }
        }

        /// <summary>
        /// Uses the label's current Parent as the starting point.
        /// </summary>
        internal void UpdateWidth()
        {
            UpdateWidth(null);
        }

        /// <summary>
        /// Sizes the label from its layout context. Under a ProcessExecutionLayer it fits the
        /// text's measured width. Otherwise it climbs through known container types to a TreeView
        /// and fills the width left there. Any other container stops the climb with no change.
        /// </summary>
        internal void UpdateWidth(object firstParent)
        {
            // Disabled once CreateBorder has fixed the size.
            if (!_autoUpdateWidthAndHeight)
                return;

            FrameworkElement parent;
            // firstParent lets a caller name the starting element instead of this.Parent. Passing
            // a non-FrameworkElement becomes null and changes nothing.
            if (firstParent == null)
                parent = this.Parent as FrameworkElement;
            else
                parent = firstParent as FrameworkElement;

            if (parent is ProcessExecutionLayer)
            {
                // FormattedText without a maximum width measures the text as one line, broken only
                // at explicit line breaks.
                FormattedText tempText = new FormattedText(_description.Text, System.Globalization.CultureInfo.CurrentCulture, _description.FlowDirection, new Typeface(_description.FontFamily, _description.FontStyle, _description.FontWeight, _description.FontStretch), _description.FontSize, _description.Foreground);
                this.Width = tempText.Width;
                _description.Width = this.Width;
                // The editor is 12 wider than the text.
                _descriptionEditor.Width = this.Width + 12;                
            }
            else
            {
                // Holds the nearest DocumentDesignerTreeViewItem found as a parent of another tree
                // view item during the climb. Its offset inside the tree is taken off the width.
                DocumentDesignerTreeViewItem tvi = null;
                while (parent != null)
                {
                    if (parent is TreeView)
                    {
                        // Canvas.GetLeft returns NaN when no left was set, and that case counts as
                        // 0.
                        double DPIcorrectionX =
                          (double.IsNaN(Canvas.GetLeft(this))) ? 0 : Canvas.GetLeft(this);

                        // Width = tree width − item offset − 30 − own left. For example, a 400
                        // tree, an item at x 40 and a label at left 10 give 320.
                        this.Width = (parent as TreeView).Width - ((tvi != null) ? tvi.TranslatePoint(new Point(0, 0), parent).X : 0) - 30 - DPIcorrectionX;
                        // The text is narrowed further by its own left offset and 20. For example,
                        // with the text at 77 it gets 320 − 77 − 20 = 223.
                        _description.Width = this.Width - Canvas.GetLeft(_description) - 20;
                        _descriptionEditor.Width = this.Width - Canvas.GetLeft(_description) - 20;
                        if (WidthUpdated != null)
                            WidthUpdated(this, EventArgs.Empty);
                        break;
                    }
                    else if (parent is DocumentDesignerHeadingStackPanel)
                    {
                        parent = (parent as DocumentDesignerHeadingStackPanel).Parent as FrameworkElement;
                    }
                    else if (parent is DocumentDesignerTreeViewItem)
                    {
                        parent = (parent as DocumentDesignerTreeViewItem).Parent as FrameworkElement;
                        // Only set when the next parent up is itself a tree view item. Otherwise
                        // it becomes null.
                        tvi = parent as DocumentDesignerTreeViewItem;
                    }
                    else if (parent is Canvas)
                    {
                        parent = (parent as Canvas).Parent as FrameworkElement;
                    }
                    else if (parent is StackPanel)
                    {
                        parent = (parent as StackPanel).Parent as FrameworkElement;
                    }
                    else
                    {
                        // Any unknown container ends the climb without changing the width.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the label height to the measured line height of the text. The editor is 13 taller
        /// and is forced to no wrapping. Disabled after CreateBorder.
        /// </summary>
        internal void UpdateHeight()
        {
            if (!_autoUpdateWidthAndHeight)
                return;

            // Blank or whitespace-only text is measured with a line of capitals, so an empty label
            // still keeps one line's height in the current font.
            FormattedText tempText = _description.Text.Trim().Length > 0 
                                    ?   new FormattedText(
                                            _description.Text,
                                            System.Globalization.CultureInfo.CurrentCulture,
                                            _description.FlowDirection,
                                            new Typeface(_description.FontFamily, _description.FontStyle, _description.FontWeight, _description.FontStretch),
                                            _description.FontSize,
                                            _description.Foreground)
                                    :   new FormattedText(
                                            "ABCDEFGHIJKLMNOPQRSTUVWXYZ",
                                            System.Globalization.CultureInfo.CurrentCulture,
                                            _description.FlowDirection,
                                            new Typeface(_description.FontFamily, _description.FontStyle, _description.FontWeight, _description.FontStretch),
                                            _description.FontSize,
                                            _description.Foreground);
            this.Height = tempText.Height;
            _descriptionEditor.Height = this.Height + 13;
            // Runs on every call, so DisableWrapping or wrapping set in the constructor does not
            // survive for the editor.
            _descriptionEditor.TextWrapping = TextWrapping.NoWrap;
            _description.Height = this.Height;
        }

        /// <summary>
        /// Builds the paragraph with no indent.
        /// </summary>
        internal Paragraph GetParagraph()
        {
            return GetParagraph(0);
        }

        /// <summary>
        /// Converts the label into a flow-document Paragraph: indent tabs, an image of the icon,
        /// the prefix followed by a tab, then the text. Font family, size, weight and colour are
        /// copied; italic is not.
        /// </summary>
        internal Paragraph GetParagraph(int indentIndex)
        {
            Paragraph para = new Paragraph();

            para.FontFamily = _description.FontFamily;
            para.FontSize = _description.FontSize;
            para.FontWeight = _description.FontWeight;
            para.Foreground = _description.Foreground;

            if (indentIndex>0)
            {
                // One tab per indent level. For example, 2 gives two leading tab characters.
                para.Inlines.Add(new string('\t',indentIndex));
            }

            // Only the icon's first child is rendered, so the empty placeholder icon produces no
            // image.
            if (_icon != null && _icon.Children.Count > 0)
            {
                // Renders at the icon's unscaled size at 96 DPI. The casts drop any fractional
                // pixels.
                System.Windows.Media.Imaging.RenderTargetBitmap rtb = new System.Windows.Media.Imaging.RenderTargetBitmap((int)_icon.Width, (int)_icon.Height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                rtb.Render(_icon.Children[0]);

                Image image = new Image();
                image.Source = rtb;
                image.Width = image.Source.Width;
                image.Height = image.Source.Height;
                // Reuses the icon's scale transform, so the image matches its on-screen size.
                image.RenderTransform = _icon.LayoutTransform;

                para.Inlines.Add(new InlineUIContainer(image, para.ContentEnd));
            }

            if (_prefix != null)
            {
                // A tab separates the prefix from the text, like the gap in the visual layout.
                para.Inlines.Add(_prefix.Text + "\t");
            }
            para.Inlines.Add(_description.Text);

            return para;
        }

        /// <summary>
        /// Creates a multi-line border with a close button and a resize grip.
        /// </summary>
        internal void CreateBorder(double width, double height)
        {
            CreateBorder(width, height, false);
        }

        /// <summary>
        /// Switches the label to fixed-size note mode: a dashed, rounded, translucent frame sized
        /// through SetWidth and SetHeight. It also adds a close button and a resize grip unless
        /// singleLine is set, and turns off automatic width and height.
        /// </summary>
        internal void CreateBorder(double width, double height, bool singleLine)
        {
            _isSingleLineWithBorder = singleLine;
            _border = new Rectangle();
            _border.RadiusX = 5;
            _border.RadiusY = 5;
            _border.Stroke = Brushes.DarkGray;
            // Two entries of 4 give equal dashes and gaps.
            _border.StrokeDashArray.Add(4);
            _border.StrokeDashArray.Add(4);
            SolidColorBrush fillBrush = new SolidColorBrush(Colors.WhiteSmoke);
            fillBrush.Opacity = 0.8;
            _border.Fill = fillBrush;
            SetLeft(_border, -5);
            // The frame starts 5 above the label, or 2 above it for single-line labels.
            SetTop(_border, 0 - 5 + (_isSingleLineWithBorder ? 3:0));

            if (!singleLine)
            {
                Canvas buttoncanvas = new Canvas();
                buttoncanvas.Width = 11;
                buttoncanvas.Height = 11;
                buttoncanvas.Background = Brushes.Transparent;
                TextBlock theX = new TextBlock();
                theX.FontFamily = new FontFamily("Arial");
                theX.FontSize = 8;
                theX.Foreground = Brushes.Gray;
                theX.Text = "X";
                Canvas.SetLeft(theX, 1);
                buttoncanvas.Children.Add(theX);

                _buttonClose = new K2Button(buttoncanvas);
                _buttonClose.Click += new K2Button.OnClick(_buttonClose_Click);
                _buttonClose.Cursor = Cursors.Hand;
                Children.Add(_buttonClose);
            }

            // After this, text changes no longer resize the label, and only SetWidth, SetHeight or
            // UpdateMinMax calls do.
            _autoUpdateWidthAndHeight = false;

            if (!singleLine)
            {
                _resizeArea = new Canvas();
                _resizeArea.Width = 10;
                _resizeArea.Height = 10;
                _resizeArea.Background = Brushes.Transparent;
                _resizeArea.Cursor = Cursors.SizeNWSE;
                // Six 2-pixel dots in a 10x10 box form a triangle of rows with 1, 2 and 3 dots
                // toward the bottom-right corner.
                _resizeArea.Children.Add(GetResizeDot(new Point(9, 9)));
                _resizeArea.Children.Add(GetResizeDot(new Point(6, 9)));
                _resizeArea.Children.Add(GetResizeDot(new Point(9, 6)));
                _resizeArea.Children.Add(GetResizeDot(new Point(3, 9)));
                _resizeArea.Children.Add(GetResizeDot(new Point(6, 6)));
                _resizeArea.Children.Add(GetResizeDot(new Point(9, 3)));
                Children.Add(_resizeArea);
            }

            // Sized before the frame is inserted. _border is already set, so these calls size it
            // as well.
            SetWidth(width);
            SetHeight(height);

            // Inserted first among the children, so it is drawn behind the text and controls.
            Children.Insert(0, _border);
        }

        /// <summary>
        /// Replaces the frame fill with pale yellow and remembers the previous fill for
        /// UnhighlighWithBorder. Needs a border from CreateBorder.
        /// </summary>
        internal void HighlighWithBorder()
        {
           // Saved on each call, so the matching unhighlight restores whatever fill was current at
           // the latest highlight.
           _oldBorderBrush = _border.Fill;
            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xC0));
            _border.Fill = brush;
        }

        internal void UnhighlighWithBorder()
        {
            _border.Fill = _oldBorderBrush;
        }

        /// <summary>
        /// Marks the frame as a drop target with an outer glow, which UnhighlighWithBorderForDrop
        /// removes.
        /// </summary>
        internal void HighlighWithBorderForDrop()
        {
            _border.BitmapEffect = new System.Windows.Media.Effects.OuterGlowBitmapEffect();
        }

        internal void UnhighlighWithBorderForDrop()
        {
            _border.BitmapEffect = null;
        }

        /// <summary>
        /// Builds one grip dot: a gray 2-pixel ring with a 1-pixel dark gray centre, placed at the
        /// given point inside the grip.
        /// </summary>
        private Canvas GetResizeDot(Point location)
        {
            Canvas dotcanvas = new Canvas();
            dotcanvas.Width = 2;
            dotcanvas.Height = 2;
            dotcanvas.Background = Brushes.Transparent;

            Ellipse ellipse = new Ellipse();
            ellipse.Width = 2;
            ellipse.Height = 2;
            ellipse.Stroke = Brushes.Gray;
            dotcanvas.Children.Add(ellipse);
            ellipse = new Ellipse();
            ellipse.Width = 1;
            ellipse.Height = 1;
            ellipse.Stroke = Brushes.DarkGray;
            Canvas.SetLeft(ellipse, 1);
            Canvas.SetTop(ellipse, 1);
            dotcanvas.Children.Add(ellipse);  

            Canvas.SetLeft(dotcanvas, location.X);
            Canvas.SetTop(dotcanvas, location.Y);
            return dotcanvas;
        }

        /// <summary>
        /// Passes the close button's click to CloseButtonClicked.
        /// </summary>
        void _buttonClose_Click(object sender, EventArgs e)
        {
            if (CloseButtonClicked != null)
            {
                CloseButtonClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Applies a height to the label, both text elements and the frame, then moves the grip to
        /// the bottom edge. Labels that are not single-line have a minimum height of 50.
        /// </summary>
        private void SetHeight(double height)
        {
            if (!_isSingleLineWithBorder)
            {
                // For example, SetHeight(30) on a multi-line note gives 50, a frame of 60 and the
                // grip at top 40.
                if (height < 50) height = 50;
            }

            Height = height;
            _description.Height = this.Height;
            _description.MaxHeight = this.Height;
            _descriptionEditor.Height = this.Height;
            _descriptionEditor.MaxHeight = this.Height;
            if (_border != null)
            {
                // The frame is 10 taller than a multi-line label (5 above, 5 below) and the same
                // height as a single-line label.
                _border.Height = this.Height + 10 - (_isSingleLineWithBorder ? 10:0);
            }
            if (_resizeArea != null)
            {
                // Keeps the 10x10 grip in the bottom-right corner.
                Canvas.SetTop(_resizeArea, this.Height - 10);
            }
            if (_buttonClose != null)
            {
                Canvas.SetTop(_buttonClose, -2);
            }
        }

        /// <summary>
        /// Applies a width to the label, both text elements and the frame, and moves the grip and
        /// close button to the right edge. Labels that are not single-line have a minimum width of
        /// 50.
        /// </summary>
        private void SetWidth(double width)
        {
            if (!_isSingleLineWithBorder)
            {
                if (width < 50)
                    width = 50;
            }
            
            this.Width = width;
            _description.Width = this.Width;
            _description.MaxWidth = this.Width;
            _descriptionEditor.Width = this.Width;
            _descriptionEditor.MaxWidth = this.Width;
            if (_border != null)
            {
                // 5 on each side, matching the frame's left of −5.
                _border.Width = this.Width + 10;
            }
            if (_resizeArea != null)
            {
                // The grip and close button both sit 10 in from the right edge.
                Canvas.SetLeft(_resizeArea, this.Width - 10);
            }
            if (_buttonClose != null)
            {
                Canvas.SetLeft(_buttonClose, this.Width - 10);
            }
        }
        /// <summary>
        /// Lets Enter insert line breaks in the editor, and places it 5 left and 3 above the canvas
        /// origin.
        /// </summary>
        internal void EnableMultilineEdit()
        {
            _descriptionEditor.AcceptsReturn = true;
            Canvas.SetLeft(_descriptionEditor, -5);
            Canvas.SetTop(_descriptionEditor, -3);
        }
        /// <summary>
        /// Sets both dimensions, with the 50 minimum for labels that are not single-line, and
        /// raises SizeChanged once.
        /// </summary>
        internal void SetSize(Size size)
        {
            SetWidth(size.Width);
            SetHeight(size.Height);
            if (SizeChanged != null)
            {
                SizeChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Two labels created in a row share one font editor and one popup, both static. The shared
        /// editor is disposed and its static field nulled only when the last live label is
        /// disposed, so the remaining labels can still commit edits.
        /// </summary>
        ~TextLabel()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// A second call returns at once. The first releases handlers and the shared-editor count,
        /// then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Provides the implementation of the Dispose pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
          // Handler removal, the live-count decrement and disposal of the shared editor happen
          // only on an explicit Dispose, not from the finalizer.
          if (disposing)
          {
            if(_description != null)
            {
              _description.MouseLeftButtonDown -= new MouseButtonEventHandler(_description_MouseLeftButtonDown);
            }
            if (_descriptionEditor != null)
            {
              _descriptionEditor.PreviewKeyDown -= new KeyEventHandler(_descriptionEditor_PreviewKeyDown);
              _descriptionEditor.PreviewKeyUp -= new KeyEventHandler(_descriptionEditor_PreviewKeyUp);
              _descriptionEditor.KeyDown -= new KeyEventHandler(_descriptionEditor_KeyDown);
              _descriptionEditor.LostFocus -= new RoutedEventHandler(_descriptionEditor_LostFocus);
            }
            if(_checkBox != null)
            {
              _checkBox.Checked -= new RoutedEventHandler(_checkBox_Checked);
              _checkBox.Unchecked -= new RoutedEventHandler(_checkBox_Unchecked);
            }
            if(_parentView != null)
            {
              _parentView.QueryCommandDelete -= new EventHandler<ViewQueryCommandEventArgs>(View_OnQueryCommandDelete);
            }
            if (_fontEditor != null)
            {
              _fontEditor.FontChangedEvent -= new EventHandler(_fontEditor_FontChangedEvent);
            }
            // The shared font editor is disposed and nulled only when this count reaches zero.
            // After that, the next new label creates a fresh one while the static popup is reused.
            _liveLabelCount--;
            if (_fontEditor != null && _liveLabelCount <= 0)
            {
              _fontEditor.Dispose();
              _fontEditor = null;
            }
            if (_buttonClose != null)
            {
              _buttonClose.Click -= new K2Button.OnClick(_buttonClose_Click);
            }
            // Nulling the parts makes later calls that use them, such as Text or StartEditing,
            // throw NullReferenceException.
            _description = null;
            _descriptionEditor = null;
            _parentView = null;
            _checkBox = null;
            _border = null;
            _buttonClose = null;
            _icon = null;
            _oldBorderBrush = null;
            _prefix = null;
            _resizeArea = null;
          }
          // Clears the open transaction and all event handlers, so nothing is raised after
          // disposal.
          _currentTransaction = null;
          BeforeStartEditing = null;
          CloseButtonClicked = null;
          FontChanged = null;
          LocationChanged = null;
          SizeChanged = null;
          TextChanged = null;
          WidthUpdated = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Returns the left position set by UpdateAllPositions, or NaN if it was never called.
        /// </summary>
        internal double GetTextLeftPosition()
        {
            return Canvas.GetLeft(this._description);
        }

        /// <summary>
        /// Restores the text saved by StartEditing and ends editing by force, even while the font
        /// editor has focus. TextChanged is still raised.
        /// </summary>
        internal void CancelEdit()
        {
            _description.Text = _previousValue;
            _descriptionEditor.Text = _previousValue;
            // Forced, so the font popup closes too.
            UpdateNameAndDescription(true);
        }

        public FontFamily FontFamily
        {
            get { return this._description.FontFamily; }
        }

        public FontStyle FontStyle
        {
            get { return this._description.FontStyle; }
        }

        public FontWeight FontWeight
        {
            get { return this._description.FontWeight; }   
        }

        public FontStretch FontStretch
        {
            get { return this._description.FontStretch; }
        }

        public Brush Foreground
        {
            get { return this._description.Foreground; }
        }

        /// <summary>
        /// Null restores the gray dashed stroke. Any other brush draws a solid line in that colour.
        /// Needs a border from CreateBorder.
        /// </summary>
        internal void SetBorderBrush(SolidColorBrush newBrush)
        {
            // Two dash entries are added on each call, and nothing is cleared first.
            if (newBrush == null)
            {
                _border.Stroke = Brushes.DarkGray;
                _border.StrokeDashArray.Add(4);
                _border.StrokeDashArray.Add(4);
            }
            else
            {
                _border.Stroke = newBrush;
                _border.StrokeDashArray.Clear();
            }
        }
        /// <summary>
        /// Colours the text and the editor but not the prefix.
        /// </summary>
        internal void ChangeFontBrush(SolidColorBrush newBrush)
        {
            _description.Foreground = newBrush;
            _descriptionEditor.Foreground = newBrush;
        }

        /// <summary>
        /// When true, one click on the text starts editing instead of needing a double-click.
        /// </summary>
        public bool IsSingleClickEditEnabled
        {
            get { return _isSingleClickEditEnabled; }
            set { _isSingleClickEditEnabled = value; }
        }      
    }
}
