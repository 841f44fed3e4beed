/*
 * Builds and runs the main body of one process activity in a WPF designer: a rounded card with
 * icon, name and description labels plus inline editors, resize grips, a floating label when
 * minimized, and collapsible toolbar, actions and events strips. The constructor reads layout
 * settings and saved per-activity view data, builds the children, applies colors (which builds the
 * buttons), then minimizes or sizes the card. The Check* methods take forwarded mouse, key and
 * drag input and choose between selecting, dragging, line drawing and editing. Strip toggles flip
 * a flag, animate ScaleY and restack the strips; completion handlers write final values.
 */
namespace SourceCode.Workflow.VisualDesigners
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Ink;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using System.Windows.Media.Effects;
	using System.Windows.Media.Imaging;
	using System.Windows.Shapes;
	using Line = System.Windows.Shapes.Line;

	using SourceCode.Framework;
	using SourceCode.Framework.Design;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design;
	using SourceCode.Workflow.VisualDesigners;
	using SourceCode.Workflow;
	using SourceCode.Workflow.WizardFramework.Controls;

	using MessageBox = System.Windows.MessageBox;

	/// <summary>
	/// Canvas that hosts every visual piece of one activity card. It implements IResizable through
	/// SetWidth and SetHeight, and IDisposable to detach the handlers it attached and drop its
	/// references to its children and its parent designer.
	/// </summary>
	internal class ProcessActivityDesignerMainArea : Canvas, IResizable, IDisposable
	{

        /// <summary>
        /// Duration in milliseconds of the actions strip open and close animations; the toolbar and
        /// events strips use 0 or 1 ms instead, so they change at once.
        /// </summary>
        private readonly double HeightAnimationSpeed = 100;

		#region Constructor

		/// <summary>
		/// Builds all children in a fixed z-order (shadow, filling, border, gradient, name row,
		/// description, grips, icon, buttons, breakpoint holder, strips, then the editors) and
		/// restores saved state. The parent's ParentDesigner must be a ProcessDesigner whose View
		/// is a SourceCode.Framework.View, because both casts are dereferenced without a null
		/// check.
		/// </summary>
		internal ProcessActivityDesignerMainArea(ProcessActivityDesigner parentActivityDesigner)
		{
            _forcedLineMode = false;

			// The card starts expanded and not overridden; a saved minimized state is applied at
			// the end of the constructor through MakeMinimized.
			_isMinimized = false;
			_isOverridden = false;
            // Line drawing and icon moves stay allowed until DisableLineDrawing or LockMovement
            // turns them off.
            _allowLineDrawing = true;
            _allowActivityMove = true;

			_eventsWasVisibleBeforeEventDragStarted = false;

			// Instance Loading

			_parentActivityDesigner = parentActivityDesigner;
			// Held true for the whole constructor, so ShowEvents returns at once and
			// ShowEventInsertLocation only records its point while the children are still being
			// built; the constructor's last line clears it.
			_isShowingEvents = true;
			_mustShowEventInsertIndicatorAfterEventsOpened = false;
			
			_whileShowingEventsDisableEventInsertIndicatorLocation = new Point();

			_isInLineMode = false;
			_mightGoIntoLineMode = false;

			// A transparent brush, unlike a null background, makes the whole canvas hit-testable,
			// so presses between the child shapes still reach this canvas.
			this.Background = new SolidColorBrush(Colors.Transparent);

			// These are new objects created for laying out the process activity designer.
			this.SnapsToDevicePixels = true;
			// Shared layout settings (offsets, fonts, grip sizes, default colors) read by every
			// element built below.
			ProcessActivityDesignerLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;
			// Only the width is set here; the height stays unset until SetHeight or MakeMinimized
			// runs at the end of the constructor.
			this.Width = layoutData.MinimumWidth;

			// These are the main components of the K2 Activity.  From left to right and top to bottom, these are for:
			// 1. the light grey drop-shadow rectangle
			// 2. the white filling of the activity
			// 3. the rectangle area around the activity
			// 4. the gradient line near the top of the activity
			_dropShaddow = new Rectangle();
			_dropShaddow.RadiusX = layoutData.MainAreaLayoutData.BorderRoundedCornerRadius;
			_dropShaddow.RadiusY = layoutData.MainAreaLayoutData.BorderRoundedCornerRadius;
			// The shadow is offset 3 px right and down, so it shows along the bottom and right of
			// the filling drawn over it.
			Canvas.SetTop(_dropShaddow, 3);
			Canvas.SetLeft(_dropShaddow, 3);
			this.Children.Add(_dropShaddow);
			
			// The white filling sits at the main-area offsets; SetWidth gives it the main-area
			// width and SetHeight the full card height.
			_overallFilling = new Rectangle();
			_overallFilling.Width = 20;
			_overallFilling.Height = this.Height;
			_overallFilling.RadiusX = layoutData.MainAreaLayoutData.BorderRoundedCornerRadius;
			_overallFilling.RadiusY = layoutData.MainAreaLayoutData.BorderRoundedCornerRadius;
			Canvas.SetLeft(_overallFilling, layoutData.MainAreaXOffset);
			Canvas.SetTop(_overallFilling, layoutData.MainAreaYOffset);
			this.Children.Add(_overallFilling);
			
			// Drawn over the filling; ChangeColor gives it a main-color stroke and a
			// half-transparent main-color fill, which tints the white filling below.
			_border = new Rectangle();
			_border.RadiusX = layoutData.MainAreaLayoutData.BorderRoundedCornerRadius;
			_border.RadiusY = layoutData.MainAreaLayoutData.BorderRoundedCornerRadius;
			_border.SnapsToDevicePixels = true;
			_border.Width = 20;
			_border.Height = 20;
			_border.StrokeThickness = layoutData.MainAreaLayoutData.BorderThickness;
			Canvas.SetLeft(_border, layoutData.MainAreaXOffset);
			Canvas.SetTop(_border, layoutData.MainAreaYOffset);
			this.Children.Add(_border);
			
			_topAreaGradient = new Rectangle();
			_topAreaGradient.Width = 0;
			_topAreaGradient.Height = 40;
			_topAreaGradient.RadiusX = layoutData.MainAreaLayoutData.BorderRoundedCornerRadius;
			_topAreaGradient.RadiusY = layoutData.MainAreaLayoutData.BorderRoundedCornerRadius;
			// Inset 1 px from the border's left and top; SetWidth makes it 2 px narrower than the
			// border, which leaves 1 px on each side.
			Canvas.SetLeft(_topAreaGradient, layoutData.MainAreaXOffset + 1);
			Canvas.SetTop(_topAreaGradient, layoutData.MainAreaYOffset + 1);
			this.Children.Add(_topAreaGradient);

			// These are four more components: the activity name and description.  They're both TextBlocks
			// because each one consists of only one line.  We add several layers to each one
			// in order to get the look that we are after.
			_displayName = new TextBlock();
			// Each label gets a TextBox over it; the editor stays hidden until EditLabel swaps the
			// visibilities, and UpdateNameAndDescription swaps them back.
			_displayNameEditor = new TextBox();
            _displayNameEditor.BorderThickness = new Thickness(0);

			_displayName.FontFamily = new FontFamily(layoutData.MainAreaLayoutData.NameFontName);
			_displayName.FontSize = layoutData.MainAreaLayoutData.NameFontSize;
			_displayName.FontWeight = layoutData.MainAreaLayoutData.NameFontWeight;

			// Long names end in an ellipsis at the MaxWidth that SetWidth computes from the card
			// width.
			_displayName.TextTrimming = TextTrimming.CharacterEllipsis;

			Canvas.SetLeft(_displayName, 0);
			Canvas.SetTop(_displayName, 0); // No margin necessary, the Canvas has a margin.

			_displayName.Text = _parentActivityDesigner.Activity.DisplayName;
			// The activity's Name is kept here separately; the commit paths write it back to the
			// activity after each display-name change, and UpdateName refreshes it.
			_name = _parentActivityDesigner.Activity.Name;

			_displayNameEditor.Margin = new Thickness(2);    
			_displayNameEditor.FontFamily = new FontFamily(layoutData.MainAreaLayoutData.NameFontName);
			_displayNameEditor.FontSize = layoutData.MainAreaLayoutData.NameFontSize;
			_displayNameEditor.FontWeight = layoutData.MainAreaLayoutData.NameFontWeight;
			_displayNameEditor.BorderBrush = new SolidColorBrush(Colors.Transparent);
			_displayNameEditor.Background = new SolidColorBrush(Colors.Transparent);
			// Return commits; Escape resets both editors to the shown labels and then commits (see
			// _nameEditor_KeyDown).
			_displayNameEditor.KeyDown += new KeyEventHandler(_nameEditor_KeyDown);
			// Limits typing in the inline name editor to 50 characters.
			_displayNameEditor.MaxLength = 50;

			// Shifted 5 px left and 3 px up from the label position, which together with the 2 px
			// margin set above brings the editor's text close to where the label draws it.
			Canvas.SetLeft(_displayNameEditor, layoutData.MainAreaLayoutData.NameXOffset - 5);
			Canvas.SetTop(_displayNameEditor, layoutData.MainAreaLayoutData.NameYOffset - 3); // No margin necessary, the Canvas has a margin.

			_displayNameEditor.Visibility = Visibility.Hidden;
			_displayNameEditor.Text = _parentActivityDesigner.Activity.DisplayName;

			// The name label and the toolbar toggle button share this 16 px high row; hovering it
			// fades the button in, and UpdateNameAndToolButtonContainerWidth places the button
			// after the text.
			_nameAndActionButtonContainer = new Canvas();
            _nameAndActionButtonContainer.Height = 16;
            _nameAndActionButtonContainer.Background = Brushes.Transparent;

			_nameAndActionButtonContainer.Children.Add(_displayName);
            _nameAndActionButtonContainer.MouseEnter += new MouseEventHandler(_nameAndActionButtonContainer_MouseEnter);
            _nameAndActionButtonContainer.MouseLeave += new MouseEventHandler(_nameAndActionButtonContainer_MouseLeave);
			Canvas.SetTop(_nameAndActionButtonContainer, layoutData.MainAreaLayoutData.NameYOffset);
			Canvas.SetLeft(_nameAndActionButtonContainer, layoutData.MainAreaLayoutData.NameXOffset);	

			this.Children.Add(_nameAndActionButtonContainer);

            

			// The description label sits directly on this canvas at the layout description
			// offsets, not inside a row container like the name.
			_description = new TextBlock();
			_descriptionEditor = new TextBox();
            _descriptionEditor.BorderThickness = new Thickness(0);

			_descriptionEditor.Margin = new Thickness(2);
			_description.FontFamily = new FontFamily(layoutData.MainAreaLayoutData.DescriptionFontName);
			_description.FontSize = layoutData.MainAreaLayoutData.DescriptionFontSize;
			_description.FontWeight = layoutData.MainAreaLayoutData.DescriptionFontWeight;

			// Wraps over several lines and ends in an ellipsis at the MaxHeight that SetHeight
			// derives from the space left above the open strips.
			_description.TextWrapping = TextWrapping.Wrap;

			_description.TextTrimming = TextTrimming.CharacterEllipsis;

			Canvas.SetLeft(_description, layoutData.MainAreaLayoutData.DescriptionXOffset);
			Canvas.SetTop(_description, layoutData.MainAreaLayoutData.DescriptionYOffset);

			this.Children.Add(_description);

			_description.Text = _parentActivityDesigner.Activity.Description;

			_descriptionEditor.FontFamily = new FontFamily(layoutData.MainAreaLayoutData.DescriptionFontName);
			_descriptionEditor.FontSize = layoutData.MainAreaLayoutData.DescriptionFontSize;
			_descriptionEditor.FontWeight = layoutData.MainAreaLayoutData.DescriptionFontWeight;
			_descriptionEditor.BorderBrush = new SolidColorBrush(Colors.Transparent);
			_descriptionEditor.Background = new SolidColorBrush(Colors.Transparent);
			// Return or Escape in the description commits both editors; unlike the name editor,
			// Escape here does not revert first.
			_descriptionEditor.KeyDown += new KeyEventHandler(_descriptionEditor_KeyDown);
			_descriptionEditor.TextWrapping = TextWrapping.Wrap;

			Canvas.SetLeft(_descriptionEditor, layoutData.MainAreaLayoutData.DescriptionXOffset - 5);
			Canvas.SetTop(_descriptionEditor, layoutData.MainAreaLayoutData.DescriptionYOffset - 3); // No margin necessary, the Canvas has a margin.

			_descriptionEditor.Visibility = Visibility.Hidden;
			// A preview handler runs before the TextBox takes the press, so a press outside the
			// description area can move focus to the name editor instead.
			_descriptionEditor.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(_descriptionEditor_PreviewMouseLeftButtonDown);

			_descriptionEditor.Text = _parentActivityDesigner.Activity.Description;

			// These are the resizing areas around the border of the activity
			_leftExpandArea = new Rectangle();
			_leftExpandArea.Width = layoutData.MainAreaLayoutData.ResizeAreaLeftAndRightSize;
			_leftExpandArea.Height = this.Height - layoutData.MainAreaYOffset;
			_leftExpandArea.Fill = new SolidColorBrush(Colors.Transparent);
			_leftExpandArea.Cursor = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsReadOnly ? Cursors.Arrow : Cursors.SizeWE;

			Canvas.SetLeft(_leftExpandArea, layoutData.MainAreaXOffset);
			Canvas.SetTop(_leftExpandArea, layoutData.MainAreaYOffset);
			_leftExpandArea.MouseLeftButtonDown += new MouseButtonEventHandler(_leftExpandArea_MouseLeftButtonDown);
			this.Children.Add(_leftExpandArea);
			
			_bottomExpandArea = new Rectangle();
			_bottomExpandArea.Height = layoutData.MainAreaLayoutData.ResizeAreaTopAndBottomSize;
			_bottomExpandArea.Width = this.Width - layoutData.MainAreaYOffset;
			_bottomExpandArea.Fill = new SolidColorBrush(Colors.Transparent);
			_bottomExpandArea.Cursor = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsReadOnly ? Cursors.Arrow : Cursors.SizeNS;

			Canvas.SetTop(_bottomExpandArea, this.Height - layoutData.MainAreaLayoutData.ResizeAreaTopAndBottomSize);
			Canvas.SetLeft(_bottomExpandArea, layoutData.MainAreaXOffset);
			_bottomExpandArea.MouseLeftButtonDown += new MouseButtonEventHandler(_bottomExpandArea_MouseLeftButtonDown);
			this.Children.Add(_bottomExpandArea);

			_topExpandArea = new Rectangle();
			_topExpandArea.Height = layoutData.MainAreaLayoutData.ResizeAreaTopAndBottomSize;
			_topExpandArea.Width = this.Width - layoutData.MainAreaXOffset;
			_topExpandArea.Fill = new SolidColorBrush(Colors.Transparent);
			_topExpandArea.Cursor = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsReadOnly ? Cursors.Arrow : Cursors.SizeNS;

			Canvas.SetTop(_topExpandArea, layoutData.MainAreaYOffset);
			Canvas.SetLeft(_topExpandArea, layoutData.MainAreaXOffset);
			_topExpandArea.MouseLeftButtonDown += new MouseButtonEventHandler(_topExpandArea_MouseLeftButtonDown);
			this.Children.Add(_topExpandArea);

			_rightExpandArea = new Rectangle();
			_rightExpandArea.Width = layoutData.MainAreaLayoutData.ResizeAreaLeftAndRightSize;
			_rightExpandArea.Height = this.Height - layoutData.MainAreaYOffset;
			_rightExpandArea.Fill = new SolidColorBrush(Colors.Transparent);
			_rightExpandArea.Cursor = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsReadOnly ? Cursors.Arrow : Cursors.SizeWE;

			Canvas.SetTop(_rightExpandArea, layoutData.MainAreaYOffset);
			Canvas.SetLeft(_rightExpandArea, this.Width - layoutData.MainAreaLayoutData.ResizeAreaLeftAndRightSize);
			_rightExpandArea.MouseLeftButtonDown += new MouseButtonEventHandler(_rightExpandArea_MouseLeftButtonDown);
			this.Children.Add(_rightExpandArea);
			
			// The corner grip covers the bottom-right ResizeAreaCornerSize square and resizes in
			// both directions at once.
			_bottomRightExpandArea = new Rectangle();
			_bottomRightExpandArea.Width = layoutData.MainAreaLayoutData.ResizeAreaCornerSize;
			_bottomRightExpandArea.Height = layoutData.MainAreaLayoutData.ResizeAreaCornerSize;
			_bottomRightExpandArea.Fill = new SolidColorBrush(Colors.Transparent);
			_bottomRightExpandArea.Cursor = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsReadOnly ? Cursors.Arrow : Cursors.SizeNWSE;

			Canvas.SetTop(_bottomRightExpandArea, this.Height - layoutData.MainAreaLayoutData.ResizeAreaCornerSize);
			Canvas.SetLeft(_bottomRightExpandArea, this.Width - layoutData.MainAreaLayoutData.ResizeAreaCornerSize);
			_bottomRightExpandArea.MouseLeftButtonDown += new MouseButtonEventHandler(_bottomRightExpandArea_MouseLeftButtonDown);
			this.Children.Add(_bottomRightExpandArea);

            // These are the components for the activity floating label.
            _floatingName = new TextLabel(_parentActivityDesigner.Activity.DisplayName, _parentActivityDesigner.ParentDesigner.View);
            _floatingName.TextChanged += new EventHandler(_floatingName_TextChanged);
            _floatingName.LocationChanged += new EventHandler(_floatingName_LocationChanged);

			// This is the inner border around the activity's round icon
			_iconBorder1 = new Rectangle();
			_iconBorder1.Width = layoutData.MainAreaLayoutData.IconWidth + 2;
			_iconBorder1.Height = layoutData.MainAreaLayoutData.IconHeight + 2;
			_iconBorder1.RadiusX = layoutData.MainAreaLayoutData.IconBorderRadius;
			_iconBorder1.RadiusY = layoutData.MainAreaLayoutData.IconBorderRadius;
			_iconBorder1.StrokeThickness = layoutData.MainAreaLayoutData.IconBorderThickness;
			_iconBorder1.SnapsToDevicePixels = true;
			Canvas.SetLeft(_iconBorder1, layoutData.MainAreaLayoutData.IconXOffset - 1);
			Canvas.SetTop(_iconBorder1, layoutData.MainAreaLayoutData.IconYOffset - 1);
			this.Children.Add(_iconBorder1);
			

			// Here we attempt to get the most appropriate icon for the activity.  The first thing we try to do is to
			// get the image directly from the Activity object.  If that fails, we build the icon from the activity's
			// image data, based on its type, falling back to a blank icon.
			FrameworkElement xamlContent = Utilities.GetK2Image(_parentActivityDesigner.Activity);
            if (xamlContent != null)
            {
                _icon = new Grid();

                // Elements with no declared size count as 32 and are left unscaled; a 64 × 48
                // element gets factors 0.5 and about 0.667, so it fits 32 × 32.
                double scalableXamlContentWidth = Double.IsNaN(xamlContent.Width) ? 32 : xamlContent.Width;
                double scalableXamlContentHeight = Double.IsNaN(xamlContent.Height) ? 32 : xamlContent.Height;
                xamlContent.LayoutTransform = new ScaleTransform(32 / scalableXamlContentWidth, 32 / scalableXamlContentHeight);

                _icon.Children.Add(xamlContent);
            }
            else
            {
                switch (_parentActivityDesigner.Activity.Image.Type)
                {
                    case SourceCode.Framework.K2ImageType.None:
                        {
                            // No image: a transparent 64 × 64 grid, resized to the layout icon
                            // size right after the switch.
                            _icon = GetBlankIcon();

                            break;
                        }
                    case SourceCode.Framework.K2ImageType.Icon:
                        {
                            _icon = new Grid();

                            Image iconSourceFromActivity = new Image();
                            // The stored icon is converted to a WPF BitmapSource so an Image can
                            // show it.
                            iconSourceFromActivity.Source = CommonMethods.CreateBitmapSourceFromBitmap(_parentActivityDesigner.Activity.Image.Icon);

                            _icon.Children.Add(iconSourceFromActivity);

                            break;
                        }
                    case SourceCode.Framework.K2ImageType.Xaml:
                    case SourceCode.Framework.K2ImageType.XamlBytes:
                        {
                            _icon = new Grid();
                            FrameworkElement xamlIconFromActivity = KPREditorsContainer.GetXAMLObject(_parentActivityDesigner.Activity.Image.XamlBytes) as FrameworkElement;
                            // Scaled to 32x32 from the element's declared width and height; a
                            // missing size counts as 32.
                            double xamlIconWidth = Double.IsNaN(xamlIconFromActivity.Width) ? 32 : xamlIconFromActivity.Width;
                            double xamlIconHeight = Double.IsNaN(xamlIconFromActivity.Height) ? 32 : xamlIconFromActivity.Height;
                            xamlIconFromActivity.LayoutTransform = new ScaleTransform(32 / xamlIconWidth, 32 / xamlIconHeight);

                            _icon.Children.Add(xamlIconFromActivity);

                            break;
                        }
                    case SourceCode.Framework.K2ImageType.PngStream:
                        {
                            // The PNG stream is fully decoded at load time (OnLoad cache) and only
                            // its first frame is used.
                            BitmapSource pngData = new PngBitmapDecoder(_parentActivityDesigner.Activity.Image.PngStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];

                            _icon = new Grid();
                            Image pngImage = new Image();
                            pngImage.Source = pngData;

                            _icon.Children.Add(pngImage);

                            break;
                        }
                }
            }

			// A transparent background makes the whole icon rectangle clickable, including gaps in
			// the image.
			_icon.Background = Brushes.Transparent;
            // The move cursor marks the icon as the drag handle; _icon_MouseLeftButtonDown turns
            // presses on it into selection and dragging.
            _icon.Cursor = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsReadOnly ? Cursors.Arrow : Cursors.ScrollAll;
			_icon.Width = layoutData.MainAreaLayoutData.IconWidth;
			_icon.Height = layoutData.MainAreaLayoutData.IconHeight;
			_icon.MouseLeftButtonDown += new MouseButtonEventHandler(_icon_MouseLeftButtonDown);
			Canvas.SetLeft(_icon, layoutData.MainAreaLayoutData.IconXOffset);
			Canvas.SetTop(_icon, layoutData.MainAreaLayoutData.IconYOffset);
			// The rotation comes from the layout settings; both ChangeIcon overloads later clear
			// it by setting RenderTransform to null.
			_icon.RenderTransform = new RotateTransform(layoutData.MainAreaLayoutData.IconRotateAngle);

			this.Children.Add(_icon);

			// This rectangle is constructed for switching the activity into line mode.  When in line mode,
			// the _lineRectangle is displayed exactly where the activity is so that it will be hit-test visible.
			// The _lineRectangle will receive the hit tests.  The _breakPoint object is the only other object that
			// must be clickable in line mode.  No other areas actually need to be hit-test visible, including the icon,
			// various borders, etc.
			_lineRectangle = new Rectangle();
			_lineRectangle.Fill = Brushes.Transparent;
			_lineRectangle.Cursor = Cursors.Pen;
			_lineRectangle.RadiusX = layoutData.MainAreaLayoutData.BorderRoundedCornerRadius;
			_lineRectangle.RadiusY = layoutData.MainAreaLayoutData.BorderRoundedCornerRadius;
			_lineRectangle.Width = 10;
			_lineRectangle.Height = 10;
			_lineRectangle.RadiusX = 3;
			_lineRectangle.RadiusY = 3;

			Canvas.SetTop(_lineRectangle, 3);

			// The _selectionRectangle will be displayed in different colors and repositioned as necessary
			// during activity selection.
			_selectionRectangle = new Rectangle();
			// One px rounder than the border, placed at -2, -2 and made 4 px larger by SetWidth
			// and SetHeight, so it rings the card with a 2 px margin on every side.
			_selectionRectangle.RadiusX = layoutData.MainAreaLayoutData.BorderRoundedCornerRadius + 1;
			_selectionRectangle.RadiusY = layoutData.MainAreaLayoutData.BorderRoundedCornerRadius + 1;

			Canvas.SetLeft(_selectionRectangle, -2);
			Canvas.SetTop(_selectionRectangle, -2);

			// The _buttonsArea is a backdrop area displayed beneath the icon that will contain the action buttons
			// and the helper buttons for the activity.
			_buttonsArea = new Canvas();
			_buttonsArea.SnapsToDevicePixels = true;
			// The area's left edge is set by SetWidth, ButtonsXOffsetFromRight plus ButtonsWidth
			// in from the right edge of the card.
			_buttonsArea.Width = layoutData.MainAreaLayoutData.ButtonsWidth;
			_buttonsArea.Height = layoutData.MainAreaLayoutData.ButtonsHeight;
			Canvas.SetTop(_buttonsArea, layoutData.MainAreaLayoutData.ButtonsYOffset);
			this.Children.Add(_buttonsArea);

			// The _breakPoint object will be used for adding and removing breakpoints.  It is hidden by default.
			_breakPoint = new Canvas();
			_breakPoint.Width = 20;
			_breakPoint.Height = 20;
			this.Children.Add(_breakPoint);
			
			// The _breakPointActual object will be displayed for activities that have had breakpoints set against them.
			Ellipse breakPointActual = _breakPointActual = new Ellipse();
			breakPointActual.Width = 10;
			breakPointActual.Height = 10;
			breakPointActual.Stroke = new SolidColorBrush(Colors.DarkRed);
			// A radial fill centered at (0.3, 0.3) gives the red dot an off-center highlight.
			RadialGradientBrush fillBrush = new RadialGradientBrush(Colors.Red, Colors.DarkRed);
			fillBrush.Center = new Point(0.3, 0.3);
			fillBrush.Opacity = 0.7d;
			breakPointActual.Fill = fillBrush;
			Canvas.SetTop(breakPointActual, 5);
			Canvas.SetLeft(breakPointActual, 5);
			
			// The _breakPointCurrent object will be displayed when an activity is currently executing a breakpoint.
			Ellipse breakPointCurrent = _breakPointCurrent = new Ellipse();
			breakPointCurrent.Width = 20;
			breakPointCurrent.Height = 20;
			breakPointCurrent.Stroke = new SolidColorBrush(Colors.Yellow);
			breakPointCurrent.StrokeThickness = 0;
			Canvas.SetTop(breakPointCurrent, 0);
			Canvas.SetLeft(breakPointCurrent, 0);

			// The breakpoint holder sits 23 px left of the card, outside its bounds, so the marks
			// appear in the margin beside the activity.
			Canvas.SetLeft(_breakPoint, -23);
			Canvas.SetTop(_breakPoint, 8);

			// Constructing the overridden icon that appears in the top left corner of this activity when
			// that activity has been overridden in the current layer.
			_overriddenIcon = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).GetOverriddenIcon(24);

			Canvas.SetLeft(_overriddenIcon, -8);
			Canvas.SetTop(_overriddenIcon, -8);

			// Constructing the locked icon that appears in the top right corner of this activity when
			// that activity has been locked by the client.
			_lockedIcon = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).GetLockedIcon(24);

			// The locked icon starts 20 px in; UpdateSpecialIconsLocations moves it to -8 when the
			// overridden icon is not shown.
			Canvas.SetLeft(_lockedIcon, 20);
			Canvas.SetTop(_lockedIcon, -8);

			// The toolbar area is where the comment field will appear for the activity.
			_toolbarArea = new ProcessActivityDesignerToolbarArea(_parentActivityDesigner);
			_toolbarArea.Opacity = 1;
			// ScaleY 0 collapses the strip to no visible height until ShowToolbar animates it to
			// 1; Opacity stays at 1 throughout.
			_toolbarArea.RenderTransform = new ScaleTransform(1, 0);
			Canvas.SetTop(_toolbarArea, 38);
			Canvas.SetLeft(_toolbarArea, layoutData.MainAreaLayoutData.IconXOffset);
			this.Children.Add(_toolbarArea);
			_isToolbarVisible = false;

			// The actions area is where all activity actions will appear under the activity's button area.
			_actionsArea = new ProcessActivityDesignerActionsArea(_parentActivityDesigner);
			_actionsArea.Opacity = 1;
			// The actions strip starts collapsed the same way; ShowActions opens it.
			_actionsArea.RenderTransform = new ScaleTransform(1, 0);
			Canvas.SetTop(_actionsArea, 38);
			Canvas.SetLeft(_actionsArea, layoutData.MainAreaLayoutData.IconXOffset);
			this.Children.Add(_actionsArea);
			_isActionsVisible = false;

			// The events area is where events will appear for the activity.  Notice that this is the bottommost visible element.
			_eventsArea = new ProcessActivityDesignerEventsArea(_parentActivityDesigner);
			_eventsArea.Opacity = 1;
			// The events strip also starts collapsed; SetHeight and ShowEvents set its top.
			_eventsArea.RenderTransform = new ScaleTransform(1, 0);
			Canvas.SetTop(_eventsArea, 0);
			Canvas.SetLeft(_eventsArea, layoutData.MainAreaLayoutData.IconXOffset - 1);
			this.Children.Add(_eventsArea);
			_isEventsVisible = false;

			// We need to construct this item ahead of time, but it won't get shown until we are performing a drag-drop operation.
			_eventInsertIndicator = new Canvas();
			// SetWidth resizes the indicator to the strip width, and ShowEventInsertLocation sets
			// its top each time it is shown.
			_eventInsertIndicator.Width = 10;
			_eventInsertIndicator.Height = 3;
			_eventInsertIndicator.Opacity = 0.8;
			Canvas.SetLeft(_eventInsertIndicator, 5);
			
			// Now we need to add the textboxes after the display name and description because we need them to display above the labels.
			this.Children.Add(_displayNameEditor);
			this.Children.Add(_descriptionEditor);

				// Saved view state of this activity in the current ProcessView: colors, strip
				// states, minimized flag and floating label position.
				ProcessViewActivityLayoutData iLayoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity);

			// Colors count as custom only when a main color was saved. The default branch also
			// writes the defaults back through SaveColorChanges; the custom branch falls back to
			// the default for each color still equal to Color.Empty, so a saved main color with no
			// saved font color still gets NameFontColor.
			if (! HasCustomColors())
				{
				// ChangeColor must run before SetHeight and MakeMinimized below: while the card is
				// expanded it calls BuildButtons, which creates _showEventsButton and the other
				// buttons those methods position, and then SetWidth.
				ChangeColor(layoutData.DefaultActivityColor, layoutData.MainAreaLayoutData.NameFontColor, layoutData.MainAreaLayoutData.DescriptionFontColor, layoutData.DefaultActivityButtonsColor, layoutData.DefaultActivitySelectionColor);
				_parentActivityDesigner.SaveColorChanges(layoutData.DefaultActivityColor, layoutData.MainAreaLayoutData.NameFontColor, layoutData.DefaultActivityButtonsColor, layoutData.DefaultActivitySelectionColor);
			}
			else
			{
				ChangeColor(!iLayoutData.MainColor.Equals(System.Drawing.Color.Empty) ? Utilities.ConvertToSystemWindowsMediaColor(iLayoutData.MainColor) : layoutData.DefaultActivityColor,
					!iLayoutData.FontColor.Equals(System.Drawing.Color.Empty) ? Utilities.ConvertToSystemWindowsMediaColor(iLayoutData.FontColor) : layoutData.MainAreaLayoutData.NameFontColor,
					!iLayoutData.FontColor.Equals(System.Drawing.Color.Empty) ? Utilities.ConvertToSystemWindowsMediaColor(iLayoutData.FontColor) : layoutData.MainAreaLayoutData.NameFontColor,
					!iLayoutData.ButtonsColor.Equals(System.Drawing.Color.Empty) ? Utilities.ConvertToSystemWindowsMediaColor(iLayoutData.ButtonsColor) : layoutData.DefaultActivityButtonsColor,
					!iLayoutData.SelectionColor.Equals(System.Drawing.Color.Empty) ? Utilities.ConvertToSystemWindowsMediaColor(iLayoutData.SelectionColor) : layoutData.DefaultActivitySelectionColor);
			}

            // A label that was moved away keeps its saved location instead of following the icon.
            if (iLayoutData.FloatingNameIsUnlocked)
            {
                _floatingName.UnlockFromParent();
                Canvas.SetLeft(_floatingName, iLayoutData.FloatingNameLocation.X);
                Canvas.SetTop(_floatingName, iLayoutData.FloatingNameLocation.Y);
            }
            
			// Restores the events strip flag only; the strip's ScaleY is still 0 here, and
			// SetHeight below stacks the strips using this flag.
			_isEventsVisible = iLayoutData.IsEventStripOpen;
            
            (_parentActivityDesigner.ParentDesigner.View as SourceCode.Framework.View).QueryCommand += new EventHandler<SourceCode.Framework.ViewQueryCommandEventArgs>(View_OnQueryCommand);

            // AllowDrop lets drag-and-drop reach this canvas; CheckOnDragOver and CheckOnDrop act
            // only while the designer reports an event drag.
            this.AllowDrop = true;

			// A saved minimized state shrinks the card to its icon; otherwise the card gets the
			// default height from ProcessViewActivityLayoutData.
			if (iLayoutData.IsMinimized)
			{
				MakeMinimized();
			}
			else
			{
				System.Drawing.Size defaultSize = ProcessViewActivityLayoutData.DefaultSize;
				SetHeight(defaultSize.Height);
			}

			// Ends the construction guard raised at the top, so ShowEvents works again.
			_isShowingEvents = false;
		}

        /// <summary>
        /// Fades the toolbar toggle button out over 100 ms when the pointer leaves the name row;
        /// start activities are skipped, and SetAsStartActivity takes that button out of the row.
        /// </summary>
        void _nameAndActionButtonContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_parentActivityDesigner == null)
            {
                return;
            }

            if (_parentActivityDesigner.Activity is StartActivity)
            {
                return;
            }

            // HoldEnd keeps the opacity at 0 after the animation ends, until the enter handler's
            // animation replaces it.
            DoubleAnimation animation = new DoubleAnimation(0d, new Duration(TimeSpan.FromMilliseconds(100d)), FillBehavior.HoldEnd);
            this._showToolbarButton.BeginAnimation(Canvas.OpacityProperty, animation);
        }

        /// <summary>
        /// Fades the toolbar toggle button back in over 100 ms when the pointer enters the name
        /// row.
        /// </summary>
        void _nameAndActionButtonContainer_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_parentActivityDesigner == null)
            {
                return;
            }

            if (_parentActivityDesigner.Activity is StartActivity)
            {
                return;
            }

            DoubleAnimation animation = new DoubleAnimation(1d, new Duration(TimeSpan.FromMilliseconds(100d)), FillBehavior.HoldEnd);
            this._showToolbarButton.BeginAnimation(Canvas.OpacityProperty, animation);
        }

        /// <summary>
        /// Cancels every command the view raises while either inline editor is visible, so view
        /// commands do not act while a name or description is being typed.
        /// </summary>
        private void View_OnQueryCommand(object sender, ViewQueryCommandEventArgs e)
        {
            if ((_descriptionEditor.Visibility == Visibility.Visible) || (_displayNameEditor.Visibility == Visibility.Visible))
            {
                e.CancelCommand = true;
            }
        }

		/// <summary>
		/// Saves the floating label's new canvas position, truncated to whole pixels, and marks it
		/// unlocked, so the constructor restores that spot on reload. Does nothing once Dispose has
		/// cleared the parent.
		/// </summary>
		void _floatingName_LocationChanged(object sender, EventArgs e)
		{
            if (_parentActivityDesigner == null)
            {
                return;
            }

			ProcessViewActivityLayoutData iLayoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity);
			iLayoutData.FloatingNameLocation = new System.Drawing.Point((Int32)Canvas.GetLeft(_floatingName), (Int32)Canvas.GetTop(_floatingName));
			iLayoutData.FloatingNameIsUnlocked = true;
		}

		/// <summary>
		/// Commits a floating-label edit to the activity inside an undoable designer transaction.
		/// Empty text is refused with a message and the label goes back to the current display
		/// name; if the write throws, the label is reset, the transaction cancelled and the error
		/// shown.
		/// </summary>
		void _floatingName_TextChanged(object sender, EventArgs e)
		{
            if (_floatingName == null)
            {
                return;
            }

			if (String.IsNullOrEmpty(_floatingName.Text))
			{
				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).ShowMessageForNullOrEmptyLabel(_parentActivityDesigner.Activity, false);
				_floatingName.Text = _parentActivityDesigner.Activity.DisplayName;
			}
			else
			{
				using (System.ComponentModel.Design.DesignerTransaction undoTransaction = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DesignerHost.CreateTransaction(String.Format(ProcessDesignerResources.UndoMessage_RenameActivity, _parentActivityDesigner.Activity.Name, _floatingName.Text)))
				{
					try
					{
						_parentActivityDesigner.Activity.DisplayName = _floatingName.Text;
						// Name is written back from _name after DisplayName, so the activity keeps
						// the Name this class tracks.
						_parentActivityDesigner.Activity.Name = _name;
						undoTransaction.Commit();
					}
					catch (Exception ex)
					{
						_floatingName.Text = _parentActivityDesigner.Activity.DisplayName;
						undoTransaction.Cancel();
						Utilities.DisplayError(ex);
					}
				}
			}
		}

		/// <summary>
		/// IsMouseOverObject tests the description editor against its MaxWidth and MaxHeight and
		/// ignores its top 6 px, so a press there or outside counts as outside; the event is then
		/// marked handled, so the TextBox does not take focus.
		/// </summary>
		void _descriptionEditor_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
            if (_descriptionEditor == null)
            {
                return;
            }

			if (! IsMouseOverObject(e, _descriptionEditor))
			{
				_displayNameEditor.Focus();
				e.Handled = true;
			}
		}

		#endregion

		#region Public Properties & Methods

		/// <summary>
		/// Whether the events strip ended open after the events button was last pressed; that
		/// handler writes it, and the setter lets other code change it.
		/// </summary>
		internal bool EventsWasVisibleBeforeEventDragStarted
		{
			get 
			{ 
				return _eventsWasVisibleBeforeEventDragStarted; 
			}

			set 
			{ 
				_eventsWasVisibleBeforeEventDragStarted = value; 
			}
		}

		/// <summary>
		/// Adds the red breakpoint dot to the holder; the Contains check means repeated calls add
		/// nothing.
		/// </summary>
		internal void ShowBreakpoint()
		{
			if (! _breakPoint.Children.Contains(_breakPointActual))
			{
				_breakPoint.Children.Add(_breakPointActual);
			}
		}

		internal void HideBreakpoint()
		{
			if (_breakPoint.Children.Contains(_breakPointActual))
			{
				_breakPoint.Children.Remove(_breakPointActual);
			}
		}

		/// <summary>
		/// Shows the yellow ring for a breakpoint that is executing now and selects this activity
		/// in the designer.
		/// </summary>
		internal void ShowBreakpointAsCurrent()
		{
			if (! _breakPoint.Children.Contains(_breakPointCurrent))
			{
				_breakPoint.Children.Add(_breakPointCurrent);
			}

			(_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);
		}

		internal void HideBreakpointAsCurrent()
		{
			if (_breakPoint.Children.Contains(_breakPointCurrent))
			{
				_breakPoint.Children.Remove(_breakPointCurrent);
			}
		}

		/// <summary>
		/// Toggles the toolbar strip and changes the parent designer's height with it.
		/// </summary>
		internal void ShowToolbar()
		{
			ShowToolbar(true);
		}

		/// <summary>
		/// Toggles the toolbar strip. _isShowingToolbar blocks re-entry until a completion handler
		/// clears it, and undo is disabled around the height and layout changes, then enabled again
		/// in finally. With updateParentHeight false the card keeps its height and only the strips
		/// are restacked against it.
		/// </summary>
		internal void ShowToolbar(bool updateParentHeight)
		{
			try
			{
                if (_isShowingToolbar)
                {
                    return;
                }

				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).DisableUndo();
				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).BringActivityForward(_parentActivityDesigner);

                _isShowingToolbar = true;

                // Commits any open inline edit first, so the labels are final before the layout
                // moves.
                UpdateNameAndDescription();

				// Hiding: the parent shrinks by the strip height plus 3, the strip collapses to
				// ScaleY 0 within 1 ms, and open actions and events strips move up by the strip
				// height plus 2.
				if (_isToolbarVisible)
				{
					_toolbarArea.Opacity = 0d;
					if (updateParentHeight)
					{
						_parentActivityDesigner.Height -= (_toolbarArea.Height + 3);
						_parentActivityDesigner.SaveHeight();
					}

					DoubleAnimation animation = new DoubleAnimation(0d, new Duration(TimeSpan.FromMilliseconds(1)), FillBehavior.HoldEnd);
					animation.Completed += new EventHandler(OnToolbarHidden);
					_toolbarArea.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
					// The flag flips before SetHeight below, so the description height computed
					// there already leaves out the closed toolbar.
					_isToolbarVisible = ! _isToolbarVisible;

					if (_isActionsVisible)
					{
                        // Stored so OnToolbarHidden can write the same top after lifting the
                        // animation; with a 30 px toolbar and the actions strip at 100, the stored
                        // top is 68.
                        _tmpActionsAreaNewTopPosition = Canvas.GetTop(_actionsArea) - _toolbarArea.Height - 2;
                        DoubleAnimation animation2 = new DoubleAnimation(_tmpActionsAreaNewTopPosition, new Duration(TimeSpan.FromMilliseconds(0)), FillBehavior.HoldEnd);
						_actionsArea.BeginAnimation(Canvas.TopProperty, animation2);
					}

					if (_isEventsVisible)
					{
                        _tmpEventsNewTopPosition = Canvas.GetTop(_eventsArea) - _toolbarArea.Height - 2;
                        DoubleAnimation animation3 = new DoubleAnimation(_tmpEventsNewTopPosition, new Duration(TimeSpan.FromMilliseconds(0)), FillBehavior.HoldEnd);
						_eventsArea.BeginAnimation(Canvas.TopProperty, animation3);
					}

					if (updateParentHeight)
					{
						// The card shrinks by the strip height plus 2, while the parent shrank by
						// the height plus 3 above.
						SetHeight(this.Height - _toolbarArea.Height - 2, true);
					}
				}
				else
				{
					// Showing: the strip is placed above any open actions and events strips at the
					// current bottom. A 100 px card with a 30 px actions strip open and events
					// closed gives -6 + 100 - 1 - 32 = 61; SetHeight then restacks every strip
					// against the grown height.
					Canvas.SetTop(_toolbarArea, -6 + this.Height - 1 - (_isActionsVisible ? _actionsArea.Height + 2 : 0) - (_isEventsVisible ? _eventsArea.Height + 2 : 0));
					
					if (updateParentHeight)
					{
						_parentActivityDesigner.Height += (_toolbarArea.Height + 3);
						_parentActivityDesigner.SaveHeight();
					}

					// Zero duration makes the strip appear at once; OnToolbarShowed then fixes
					// ScaleY at 1 and lifts the animation.
					DoubleAnimation animation = new DoubleAnimation(1d, new Duration(TimeSpan.FromMilliseconds(0)), FillBehavior.HoldEnd);
					animation.Completed += new EventHandler(OnToolbarShowed);
                    _toolbarArea.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
					_isToolbarVisible = ! _isToolbarVisible;

					if (_isActionsVisible)
					{
                        _tmpActionsAreaNewTopPosition = Canvas.GetTop(_actionsArea) + _toolbarArea.Height + 2;
                        DoubleAnimation animation2 = new DoubleAnimation(_tmpActionsAreaNewTopPosition, new Duration(TimeSpan.FromMilliseconds(0)), FillBehavior.HoldEnd);
						_actionsArea.BeginAnimation(Canvas.TopProperty, animation2);
					}

					if (_isEventsVisible)
					{
                        _tmpEventsNewTopPosition = Canvas.GetTop(_eventsArea) + _toolbarArea.Height + 2;
                        DoubleAnimation animation3 = new DoubleAnimation(_tmpEventsNewTopPosition, new Duration(TimeSpan.FromMilliseconds(0)), FillBehavior.HoldEnd);
						_eventsArea.BeginAnimation(Canvas.TopProperty, animation3);
					}
					if (updateParentHeight)
					{
						SetHeight(this.Height + _toolbarArea.Height + 2, true);
					}				
					_toolbarArea.Opacity = 1d;
				}

				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity).IsActivityStripOpen = _isToolbarVisible;
                // The open state was stored in the view data just above; without a parent height
                // change SetHeight did not run, so the strips are restacked here against the
                // current height.
                if (!updateParentHeight)
                {
                    UpdateExpandedAreasTopPositions();
                }
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
            finally
            {
                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).EnableUndo();
            }
		}

		/// <summary>
		/// Completion handler for hiding the toolbar. A HoldEnd animation keeps overriding local
		/// values, so ScaleY is set to 0 as a local value and the animation removed; the pending
		/// tops of open actions and events strips are applied the same way, but only when positive.
		/// Clears _isShowingToolbar so ShowToolbar can run again.
		/// </summary>
		private void OnToolbarHidden(Object sender, EventArgs e)
		{
            try
            {
                if (_toolbarArea == null)
                {
                    return;
                }

                (_toolbarArea.RenderTransform as ScaleTransform).ScaleY = 0;
                _toolbarArea.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);

                if (_isActionsVisible && _tmpActionsAreaNewTopPosition > 0)
                {
                    _actionsArea.BeginAnimation(Canvas.TopProperty, null);
                    Canvas.SetTop(_actionsArea, _tmpActionsAreaNewTopPosition);
                }

                if (_isEventsVisible && _tmpEventsNewTopPosition > 0)
                {
                    _eventsArea.BeginAnimation(Canvas.TopProperty, null);
                    Canvas.SetTop(_eventsArea, _tmpEventsNewTopPosition);
                }

                _isShowingToolbar = false;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		/// <summary>
		/// Completion handler for showing the toolbar, mirroring OnToolbarHidden. After the events
		/// strip is placed it is pushed below the toolbar if they overlap: toolbar top 40 and
		/// height 20 give a bottom of 60, so an events strip at 55 moves to 62.
		/// </summary>
		private void OnToolbarShowed(Object sender, EventArgs e)
		{
            try
            {
                if (_toolbarArea == null)
                {
                    return;
                }

                (_toolbarArea.RenderTransform as ScaleTransform).ScaleY = 1;
                _toolbarArea.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);

                if (_isActionsVisible && _tmpActionsAreaNewTopPosition > 0)
                {
                    _actionsArea.BeginAnimation(Canvas.TopProperty, null);
                    Canvas.SetTop(_actionsArea, _tmpActionsAreaNewTopPosition);
                }

                if (_isEventsVisible && _tmpEventsNewTopPosition > 0)
                {
                    _eventsArea.BeginAnimation(Canvas.TopProperty, null);
                    Canvas.SetTop(_eventsArea, _tmpEventsNewTopPosition);
                    double eventsAreaTopPosition = Canvas.GetTop(_eventsArea);
                    double toolbarAreaBottomPosition = Canvas.GetTop(_toolbarArea) + _toolbarArea.Height;
                    if (toolbarAreaBottomPosition > eventsAreaTopPosition)
                    {
                        Canvas.SetTop(this._eventsArea, (toolbarAreaBottomPosition + 2));
                    }
                }

                _isShowingToolbar = false;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		internal ProcessActivityDesignerToolbarArea ToolbarArea
		{
			get { return _toolbarArea; }
		}

		internal bool IsToolbarVisible
		{
			get { return _isToolbarVisible; }
		}

		internal void ShowActions()
		{
			ShowActions(true);
		}

		/// <summary>
		/// Toggles the actions strip like ShowToolbar, but animated over HeightAnimationSpeed (100
		/// ms) and without committing inline edits first; only an open events strip below it has to
		/// move.
		/// </summary>
		internal void ShowActions(bool updateParentHeight)
		{
			try
			{
                if (_isShowingActions)
                {
                    return;
                }

				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).DisableUndo();
				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).BringActivityForward(_parentActivityDesigner);

                _isShowingActions = true;

				if (_isActionsVisible)
				{
					if (updateParentHeight)
					{
						// The parent shrinks by the strip height plus 3; the card itself shrinks
						// by the height plus 2 at the end of this branch.
						_parentActivityDesigner.Height -= (_actionsArea.Height + 3);
						_parentActivityDesigner.SaveHeight();
					}

					DoubleAnimation animation = new DoubleAnimation(0d, new Duration(TimeSpan.FromMilliseconds(HeightAnimationSpeed)), FillBehavior.HoldEnd);
					animation.Completed += new EventHandler(OnActionsHidden);
					_actionsArea.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);

					if (_isEventsVisible)
					{
                        // Pending top of the events strip, written for good in OnActionsHidden; a
                        // 40 px actions strip moves an events strip at 150 up to 108.
                        _tmpEventsNewTopPosition = Canvas.GetTop(_eventsArea) - _actionsArea.Height - 2;
                        DoubleAnimation animation3 = new DoubleAnimation(_tmpEventsNewTopPosition, new Duration(TimeSpan.FromMilliseconds(HeightAnimationSpeed)), FillBehavior.HoldEnd);
						_eventsArea.BeginAnimation(Canvas.TopProperty, animation3);
					}

					// Flipped before SetHeight, so the description height computed there leaves
					// out the closed actions strip.
					_isActionsVisible = ! _isActionsVisible;
					if (updateParentHeight)
					{
						SetHeight(this.Height - _actionsArea.Height - 2, true);
					}				
				}
				else
				{
					// Placed at the current bottom above an open events strip: a 120 px card with
					// a 40 px events strip open gives -6 + 120 - 1 - 42 = 71.
					Canvas.SetTop(_actionsArea, -6 + this.Height - 1 - (_isEventsVisible ? _eventsArea.Height + 2 : 0));
					
					if (updateParentHeight)
					{
						_parentActivityDesigner.Height += (_actionsArea.Height + 3);
						_parentActivityDesigner.SaveHeight();
					}

					DoubleAnimation animation = new DoubleAnimation(1d, new Duration(TimeSpan.FromMilliseconds(HeightAnimationSpeed)), FillBehavior.HoldEnd);
					animation.Completed += new EventHandler(OnActionsShowed);
					_actionsArea.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);

					if (_isEventsVisible)
					{
                        _tmpEventsNewTopPosition = Canvas.GetTop(_eventsArea) + _actionsArea.Height + 2;
                        DoubleAnimation animation3 = new DoubleAnimation(_tmpEventsNewTopPosition, new Duration(TimeSpan.FromMilliseconds(HeightAnimationSpeed)), FillBehavior.HoldEnd);
						_eventsArea.BeginAnimation(Canvas.TopProperty, animation3);
					}

					_isActionsVisible = ! _isActionsVisible;
					if (updateParentHeight)
					{
						SetHeight(this.Height + _actionsArea.Height + 2, true);
					}
				}

				((_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity)).IsActionStripOpen = _isActionsVisible;
                // Without a parent height change SetHeight did not run, so the strips are
                // restacked against the current height; the open state was stored just above.
                if (!updateParentHeight)
                {
                    UpdateExpandedAreasTopPositions();
                }
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
            finally
            {
                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).EnableUndo();
            }
		}

		/// <summary>
		/// Completion handler for hiding actions: detaches itself from the animation, fixes ScaleY
		/// at 0 as a local value, lifts the animation, applies the pending events top when
		/// positive, and clears the re-entry flag.
		/// </summary>
		private void OnActionsHidden(Object sender, EventArgs e)
		{
			if (sender is DoubleAnimation)
			{
				(sender as DoubleAnimation).Completed -= new EventHandler(OnActionsHidden);
			}

            try
            {
                if (_actionsArea == null)
                {
                    return;
                }

                (_actionsArea.RenderTransform as ScaleTransform).ScaleY = 0;
                _actionsArea.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);

                if (_isEventsVisible && _tmpEventsNewTopPosition > 0)
                {
                    _eventsArea.BeginAnimation(Canvas.TopProperty, null);
                    Canvas.SetTop(_eventsArea, _tmpEventsNewTopPosition);
                }

                _isShowingActions = false;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		/// <summary>
		/// Completion handler for showing actions: the same steps as OnActionsHidden with ScaleY
		/// fixed at 1.
		/// </summary>
		private void OnActionsShowed(Object sender, EventArgs e)
		{
			if (sender is DoubleAnimation)
			{
				(sender as DoubleAnimation).Completed -= new EventHandler(OnActionsShowed);
			}

            try
            {
                if (_actionsArea == null)
                {
                    return;
                }

                (_actionsArea.RenderTransform as ScaleTransform).ScaleY = 1;
                _actionsArea.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);

                if (_isEventsVisible && _tmpEventsNewTopPosition > 0)
                {
                    _eventsArea.BeginAnimation(Canvas.TopProperty, null);
                    Canvas.SetTop(_eventsArea, _tmpEventsNewTopPosition);
                }

                _isShowingActions = false;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		internal ProcessActivityDesignerActionsArea ActionsArea
		{
			get { return _actionsArea; }
		}

		internal bool IsActionsVisible
		{
			get { return _isActionsVisible; }
		}

		/// <summary>
		/// True from the start of ShowActions until its animation completes.
		/// </summary>
		internal bool IsActionsVisibilityChanging
		{
			get { return _isShowingActions; }
		}

		/// <summary>
		/// Toggles the events strip with a parent height change; with onlyIfInvisible true an
		/// already open strip stays open.
		/// </summary>
		internal void ShowEvents(Boolean onlyIfInvisible)
		{
			ShowEvents(true, onlyIfInvisible);
		}

		internal void ShowEvents()
		{
			ShowEvents(true, false);
		}

		/// <summary>
		/// Toggles the events strip. It returns at once while minimized, when only opening was
		/// asked and the strip is open, while another toggle is running, or when the designer is
		/// loaded and the events button is disabled. Unlike the other strips, _isShowingEvents is
		/// cleared in finally, so its guard only spans this call.
		/// </summary>
		internal void ShowEvents(bool updateParentHeight, Boolean onlyIfInvisible)
		{
            try
            {
                if (IsMinimized)
                {
                    return;
                }

                if (onlyIfInvisible && _isEventsVisible)
                {
                    return;
                }

                if (_isShowingEvents)
                {
                    return;
                }

                if ((_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsLoaded && !_isEventsButtonEnabled)
                {
                    return;
                }

                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DisableUndo();
                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).BringActivityForward(_parentActivityDesigner);

                _isShowingEvents = true;

                // Commits any open inline edit before the layout changes.
                UpdateNameAndDescription();
                if (_isEventsVisible)
                {
                    if (updateParentHeight)
                    {
                        // Hiding: the parent shrinks by the strip height, and the card by the
                        // height plus 2 further down.
                        _parentActivityDesigner.Height -= _eventsArea.Height;
                    }

                    DoubleAnimation animation = new DoubleAnimation(0d, new Duration(TimeSpan.FromMilliseconds(1)), FillBehavior.HoldEnd);
                    animation.Completed += new EventHandler(OnEventsHidden);
                    _eventsArea.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
                    // The strip's own HideEvents runs right after the 1 ms collapse starts, and
                    // the tooltip then offers expanding again.
                    _eventsArea.HideEvents();

                    _isEventsVisible = !_isEventsVisible;
                    if (updateParentHeight)
                    {
                        SetHeight(this.Height - _eventsArea.Height - 2, true);
                    }

                    _showEventsButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToExpandEvents);
                }
                else
                {
                    // Showing: the strip top goes 7 px above the current bottom; SetHeight or
                    // UpdateExpandedAreasTopPositions then moves it to its stacked place.
                    Canvas.SetTop(_eventsArea, this.Height - 1 - 6);
                    if (updateParentHeight)
                    {
                        // The parent grows by the strip height minus 2, while SetHeight below
                        // grows the card by the height plus 2.
                        _parentActivityDesigner.Height += (_eventsArea.Height - 2);
                    }


                    if (!updateParentHeight)
                    {
                        // Without a height change SetHeight does not move the events button, so it
                        // is placed 13 px above the bottom here.
                        Canvas.SetTop(_showEventsButton, this.Height - 13);
                    }

                    DoubleAnimation animation = new DoubleAnimation(1d, new Duration(TimeSpan.FromMilliseconds(1)), FillBehavior.HoldEnd);
                    animation.Completed += new EventHandler(OnEventsShowed);
                    _eventsArea.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
                    _eventsArea.ShowEvents();
                    _isShowingEvents = false;

                    _isEventsVisible = !_isEventsVisible;
                    if (updateParentHeight)
                    {
                        SetHeight(this.Height + _eventsArea.Height + 2, true);
                    }

                    _showEventsButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToHideEvents);
                }

                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity).IsEventStripOpen = _isEventsVisible;
                // Without a parent height change the strips are restacked against the current
                // height; the note lines are then refreshed to follow the card's new outline.
                if (!updateParentHeight)
                {
                    UpdateExpandedAreasTopPositions();
                }

                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).RefreshNoteLinesLinks();
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
            finally
            {
                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).EnableUndo();
                _isShowingEvents = false;
            }
		}

		/// <summary>
		/// Completion handler for hiding events: fixes ScaleY at 0 as a local value, lifts the
		/// animation and clears the re-entry flag.
		/// </summary>
		private void OnEventsHidden(Object sender, EventArgs e)
		{
			if (sender is DoubleAnimation)
			{
				(sender as DoubleAnimation).Completed -= new EventHandler(OnEventsHidden);
			}

            try
            {
                if (sender is DoubleAnimation)
                {
                    (sender as DoubleAnimation).Completed -= new EventHandler(OnEventsHidden);
                }

                if (_eventsArea == null)
                {
                    return;
                }

                (_eventsArea.RenderTransform as ScaleTransform).ScaleY = 0;
                _eventsArea.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);

                _isShowingEvents = false;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		/// <summary>
		/// Completion handler for showing events. After ScaleY is fixed at 1, an insert indicator
		/// that ShowEventInsertLocation deferred while the strip opened is shown, unless a forced
		/// height set is pending, and the strip is pushed 2 px below the toolbar if the two
		/// overlap.
		/// </summary>
		private void OnEventsShowed(Object sender, EventArgs e)
		{
			if (sender is DoubleAnimation)
			{
				(sender as DoubleAnimation).Completed -= new EventHandler(OnEventsShowed);
			}

            try
            {
                if (sender is DoubleAnimation)
                {
                    (sender as DoubleAnimation).Completed -= new EventHandler(OnEventsShowed);
                }

                if (_eventsArea == null)
                {
                    return;
                }

                (_eventsArea.RenderTransform as ScaleTransform).ScaleY = 1;

                _eventsArea.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);

                if (_hasForcedHeightSet)
                {
                    _mustShowEventInsertIndicatorAfterEventsOpened = false;
                }

                if (_mustShowEventInsertIndicatorAfterEventsOpened)
                {
                    ShowEventInsertLocation(_whileShowingEventsDisableEventInsertIndicatorLocation);
                }

                double eventsAreaTopPosition = Canvas.GetTop(_eventsArea);
                double toolbarAreaBottomPosition = Canvas.GetTop(_toolbarArea) + _toolbarArea.Height;
                if (toolbarAreaBottomPosition > eventsAreaTopPosition)
                {
                    _eventsArea.BeginAnimation(Canvas.TopProperty, null);
                    Canvas.SetTop(this._eventsArea, (toolbarAreaBottomPosition + 2));
                }

                _isShowingEvents = false;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		internal ProcessActivityDesignerEventsArea EventsArea
		{
			get { return _eventsArea; }
		}

		internal Boolean IsEventsVisible
		{
			get { return _isEventsVisible; }
			// The setter changes only the flag; it neither animates nor restacks the strips.
			set { _isEventsVisible = value; }
		}

        /// <summary>
        /// Removes all five resize grips, so the card cannot be resized with the mouse; the
        /// Contains checks make repeated calls do nothing.
        /// </summary>
        internal void LockSize()
        {
            if (this.Children.Contains(_bottomExpandArea))
            {
                this.Children.Remove(_bottomExpandArea);
            }
            if (this.Children.Contains(_topExpandArea))
            {
                this.Children.Remove(_topExpandArea);
            }
            if (this.Children.Contains(_leftExpandArea))
            {
                this.Children.Remove(_leftExpandArea);
            }
            if (this.Children.Contains(_rightExpandArea))
            {
                this.Children.Remove(_rightExpandArea);
            }
            if (this.Children.Contains(_bottomRightExpandArea))
            {
                this.Children.Remove(_bottomRightExpandArea);
            }
        }

        /// <summary>
        /// Adds back any missing grip at the end of Children, which puts it above the other
        /// children.
        /// </summary>
        internal void UnlockSize()
        {
            if (!this.Children.Contains(_bottomExpandArea))
            {
                this.Children.Add(_bottomExpandArea);
            }
            if (!this.Children.Contains(_topExpandArea))
            {
                this.Children.Add(_topExpandArea);
            }
            if (!this.Children.Contains(_leftExpandArea))
            {
                this.Children.Add(_leftExpandArea);
            }
            if (!this.Children.Contains(_rightExpandArea))
            {
                this.Children.Add(_rightExpandArea);
            }
            if (!this.Children.Contains(_bottomRightExpandArea))
            {
                this.Children.Add(_bottomRightExpandArea);
            }
        }

        /// <summary>
        /// Reduces the card for a start activity: the toolbar, actions and events strips, all
        /// buttons and the events separator lines go, leaving the icon, labels and grips.
        /// </summary>
        internal void SetAsStartActivity()
        {
            try
            {
                _nameAndActionButtonContainer.Children.Remove(_showToolbarButton);

                this.Children.Remove(_toolbarArea);
                this.Children.Remove(_actionsArea);
                this.Children.Remove(_eventsArea);
                this.Children.Remove(_rotateButton);
                this.Children.Remove(_showToolbarButton);
                this.Children.Remove(_showEventsButton);
                this.Children.Remove(_showActionsButton);
                this.Children.Remove(_buttonsArea);

                this.Children.Remove(_eventsButtonLine);
                this.Children.Remove(_eventsButtonLineWhite);
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// For an interop activity the events strip and its button stay, while the toolbar, actions
        /// strip and the other buttons go.
        /// </summary>
        internal void SetAsInteropActivity()
        {
            try
            {
                _nameAndActionButtonContainer.Children.Remove(_showToolbarButton);

                this.Children.Remove(_toolbarArea);
                this.Children.Remove(_actionsArea);
                this.Children.Remove(_rotateButton);
                this.Children.Remove(_showToolbarButton);
                this.Children.Remove(_showActionsButton);
                this.Children.Remove(_buttonsArea);
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

		/// <summary>
		/// Commits both inline editors to the activity and returns to label view. A transaction
		/// runs only when an editor differs from the activity; an empty name is refused with a
		/// message and reset, and an exception shows an error box, restores every label and editor
		/// from the activity and cancels the transaction. The finally block always hides the
		/// editors, so this also ends edit mode.
		/// </summary>
		internal void UpdateNameAndDescription()
		{
            try
            {
                _parentActivityDesigner.DesignerChangedValue = true;
                if (_parentActivityDesigner.Activity.DisplayName != _displayNameEditor.Text || _parentActivityDesigner.Activity.Description != _descriptionEditor.Text)
                {
                    using (System.ComponentModel.Design.DesignerTransaction undoTransaction = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DesignerHost.CreateTransaction(String.Format(ProcessDesignerResources.UndoMessage_RenameActivity, _parentActivityDesigner.Activity.Name, _displayNameEditor.Text)))
                    {
                        try
                        {
                            if (String.IsNullOrEmpty(_displayNameEditor.Text))
                            {
                                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ShowMessageForNullOrEmptyLabel(_parentActivityDesigner.Activity, false);
                                _displayNameEditor.Text = _parentActivityDesigner.Activity.DisplayName;
                                _displayName.Text = _parentActivityDesigner.Activity.DisplayName;
                            }
                            else
                            {
                                _parentActivityDesigner.Activity.DisplayName = _displayNameEditor.Text;
                                _displayName.Text = _displayNameEditor.Text;
                            }

                            _parentActivityDesigner.Activity.Description = _descriptionEditor.Text;
                            _description.Text = _descriptionEditor.Text;

                            // Name is rewritten from _name after the display-name change, so it
                            // keeps the value this class tracks.
                            _parentActivityDesigner.Activity.Name = _name;

                            undoTransaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            // The error box is parented to the root editor's window handle when
                            // every link of the chain to it exists; otherwise IntPtr.Zero is
                            // passed.
                            IntPtr handle = IntPtr.Zero;
                            if (_parentActivityDesigner != null)
                            {
                                if (_parentActivityDesigner.ParentDesigner is ProcessDesigner)
                                {
                                    if (_parentActivityDesigner.ParentDesigner.KPRContainer != null)
                                    {
                                        if (_parentActivityDesigner.ParentDesigner.KPRContainer.RootEditor != null)
                                        {
                                            handle = _parentActivityDesigner.ParentDesigner.KPRContainer.RootEditor.ParentHandle;
                                        }
                                    }
                                }
                            }

                            DesignerFramework.K2MessageBox.ShowMessage(handle, "Process Designer", ex.Message, null, ModalWindowIconTypes.Error, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });

                            _displayNameEditor.Text = _parentActivityDesigner.Activity.DisplayName;
                            _displayName.Text = _parentActivityDesigner.Activity.DisplayName;
                            _name = _parentActivityDesigner.Activity.Name;
                            _descriptionEditor.Text = _parentActivityDesigner.Activity.Description;
                            _description.Text = _parentActivityDesigner.Activity.Description;
                            undoTransaction.Cancel();
                        }
                    }
                }

                // Re-measures the name, so the toolbar button follows the committed text.
                UpdateNameAndToolButtonContainerWidth();

                _parentActivityDesigner.DesignerChangedValue = false;

                this.Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
            finally
            {
                _displayNameEditor.Visibility = Visibility.Hidden;
                _displayName.Visibility = Visibility.Visible;

                _descriptionEditor.Visibility = Visibility.Hidden;
                _description.Visibility = Visibility.Visible;
            }
		}

		/// <summary>
		/// Pushes a display name changed elsewhere into the label, the editor and the floating
		/// label, then refreshes the icon tooltip, which shows the floating label's text.
		/// </summary>
		internal void UpdateDisplayName(String newValue)
		{
			_displayName.Text = newValue;
			_displayNameEditor.Text = newValue;
			_floatingName.Text = newValue;

			SetIconTooltip();
		}

		/// <summary>
		/// Updates the Name that the commit paths write back, then refreshes the icon tooltip.
		/// </summary>
		internal void UpdateName(String newValue)
		{
			_name = newValue;

			SetIconTooltip();
		}

		/// <summary>
		/// Pushes a description changed elsewhere into the label and the editor.
		/// </summary>
		internal void UpdateDescription(String newValue)
		{
			_description.Text = newValue;
			_descriptionEditor.Text = newValue;
		}

		private void _descriptionEditor_KeyDown(object sender, KeyEventArgs e)
		{
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                UpdateNameAndDescription();
            }
		}

		/// <summary>
		/// Return commits. Escape first copies the shown label texts back into both editors, so the
		/// commit that follows writes nothing when the labels match the activity, and edit mode
		/// still closes.
		/// </summary>
		private void _nameEditor_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				UpdateNameAndDescription();
			}
			
			else if (e.Key == Key.Escape)
			{
				_descriptionEditor.Text = _description.Text;
				_displayNameEditor.Text = _displayName.Text;
				UpdateNameAndDescription();
			}
		}

		/// <summary>
		/// Runs the activity's default wizard when the activity has a wizard definition and is not
		/// locked: selects only this activity, creates the wizard, and passes the activity's index
		/// in its process and the card's canvas position. Otherwise the press passes on unhandled.
		/// </summary>
		private void _rotateButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if ((_parentActivityDesigner.Activity.WizardDefinition != null) && (! _parentActivityDesigner.Activity.Locked))
				{
					(_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectAll();
					(_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);

					IWizard wiz = _parentActivityDesigner.Activity.WizardDefinition.CreateInstance();
					Int32 index = _parentActivityDesigner.Activity.Process.Activities.IndexOf(_parentActivityDesigner.Activity);
					WizardInitializeArgs args = new WizardInitializeArgs(_parentActivityDesigner.Activity, false, index);
					(_parentActivityDesigner.ParentDesigner as ProcessDesigner).RunWizard((IPropertyWizard)wiz, args, _parentActivityDesigner.Activity, false, new Point(Canvas.GetLeft(_parentActivityDesigner), Canvas.GetTop(_parentActivityDesigner)), false, true);

					e.Handled = true;
				}
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		/// <summary>
		/// Selects only this activity, toggles the events strip and records whether the strip ended
		/// open.
		/// </summary>
		private void _showEventsButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectAll();
				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);

				ShowEvents();
				
				_eventsWasVisibleBeforeEventDragStarted = _isEventsVisible;
				
				e.Handled = true;
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		/// <summary>
		/// Selects only this activity and toggles the toolbar strip with a parent height change.
		/// </summary>
		private void _showToolbarButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectAll();
				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);

				ShowToolbar();
				e.Handled = true;
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		/// <summary>
		/// Selects only this activity, commits any inline edit, then toggles between minimized and
		/// maximized.
		/// </summary>
		private void _showExpandedButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectAll();
				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);

				UpdateNameAndDescription();

				if (_isMinimized)
				{
					MakeMaximized();
				}
				else
				{
					MakeMinimized();
				}
				e.Handled = true;
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		/// <summary>
		/// Commits any inline edit and toggles the actions strip; unlike the other buttons it
		/// leaves the selection as it is.
		/// </summary>
		private void _showActionsButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				UpdateNameAndDescription();

				ShowActions();
				e.Handled = true;
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		/// <summary>
		/// Icon press. A single click brings the card to front, records the drag start for
		/// CheckMouseMovement and selects the activity, keeping a selection it already belongs to;
		/// with Ctrl held it returns right after bringing the card to front. A double click opens
		/// the properties. After Dispose the parent is null and the handler unhooks itself.
		/// </summary>
		private void _icon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
            if (_parentActivityDesigner == null)
            {
                _icon.MouseLeftButtonDown -= new MouseButtonEventHandler(_icon_MouseLeftButtonDown);
                return;
            }

			try
			{
                if (e.ClickCount == 1)
                {
                    (_parentActivityDesigner.ParentDesigner as ProcessDesigner).BringActivityToFront(_parentActivityDesigner);

                    if ((_parentActivityDesigner.ParentDesigner is ProcessDesigner) && (_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsControlCurrentlyPressed)
                    {
                        return;
                    }

                    // Stored in the parent designer's coordinates, because CheckMouseMovement
                    // compares it with positions in that same space.
                    _mouseDragStart = e.GetPosition(_parentActivityDesigner.ParentDesigner);
                    _hasStartedDragging = true;

                    if ((_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsControlCurrentlyPressed)
                    {
                        if (_parentActivityDesigner.IsSelected)
                        {
                            (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectObject(_parentActivityDesigner);
                        }
                        else
                        {
                            (_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);
                        }
                    }
                    else
                    {
                        // Pressing an unselected activity clears the other selections first;
                        // pressing one that is already selected keeps the existing selection.
                        if (!_parentActivityDesigner.IsSelected)
                        {
                            (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectAll();
                        }

                        (_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);
                    }

                    e.Handled = true;                    
                }
                else if (e.ClickCount == 2)
                {
                    (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ShowProperties();
                    e.Handled = true;
                }
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

		/// <summary>
		/// Each grip hands the resize to the ProcessDesigner with its direction and marks the press
		/// handled, so the routed event goes no further up the element tree.
		/// </summary>
		private void _bottomRightExpandArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
            (_parentActivityDesigner.ParentDesigner as ProcessDesigner).StartResizingActivity(_parentActivityDesigner, ResizeDirections.NWtoSE);
            e.Handled = true;
		}

		private void _topExpandArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			(_parentActivityDesigner.ParentDesigner as ProcessDesigner).StartResizingActivity(_parentActivityDesigner, ResizeDirections.BottomToTop);
			e.Handled = true;
		}

		private void _bottomExpandArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			(_parentActivityDesigner.ParentDesigner as ProcessDesigner).StartResizingActivity(_parentActivityDesigner, ResizeDirections.TopToBottom);
			e.Handled = true;
		}

		private void _leftExpandArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			(_parentActivityDesigner.ParentDesigner as ProcessDesigner).StartResizingActivity(_parentActivityDesigner, ResizeDirections.RightToLeft);
			e.Handled = true;
		}

		/// <summary>
		/// The right grip also commits open inline edits before the resize starts.
		/// </summary>
		private void _rightExpandArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			UpdateNameAndDescription();

			(_parentActivityDesigner.ParentDesigner as ProcessDesigner).StartResizingActivity(_parentActivityDesigner, ResizeDirections.LeftToRight);
			e.Handled = true;
		}

		/// <summary>
		/// Inserts the selection outline directly after the drop shadow, so it is drawn above the
		/// shadow but below the filling, border and content.
		/// </summary>
		internal void ShowSelected()
		{
			ProcessViewActivityLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity);

			Int32 index = this.Children.IndexOf(_dropShaddow);

			if (! this.Children.Contains(_selectionRectangle))
			{
				this.Children.Insert(index + 1, _selectionRectangle);
			}
		}

		internal void HideSelected()
		{
			ProcessViewActivityLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity);
			
			if (this.Children.Contains(_selectionRectangle))
			{
				this.Children.Remove(_selectionRectangle);
			}
		}

		internal void SetAsNonPrimarySelected()
		{
            try
            {
                _selectionRectangle.Opacity = 1d;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		internal void SetAsPrimarySelected()
		{
            try
            {
                _selectionRectangle.Opacity = 1d;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		/// <summary>
		/// Handles pointer moves forwarded for this card. The floating label gets the move first
		/// while the left button is down. If a line-mode press is pending and the pointer moves
		/// more than 1 px from it, a new line starts from this activity. Otherwise, after an icon
		/// press, a move over 3 px on either axis starts dragging the activity unless Shift or Ctrl
		/// is held; the event is marked handled either way.
		/// </summary>
		internal void CheckMouseMovement(MouseEventArgs e)
		{
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    _floatingName.CheckMouseMovement(e);                    
                }

                if (!e.Handled)
                {
                    Point mousePosition = e.GetPosition(this);

                    // Counts only while the line rectangle is a child, which means line mode is
                    // active and line drawing is allowed.
                    if ((Mouse.LeftButton == MouseButtonState.Pressed) && _mightGoIntoLineMode && this.Children.Contains(_lineRectangle))
                    {
                        // A press at (10, 10) followed by a move to (12, 10) changes X by 2 and
                        // starts the line; a move to (11, 11) does not.
                        if (Math.Abs(mousePosition.X - _mightGoIntoLineModeLocation.X) > 1 || Math.Abs(mousePosition.Y - _mightGoIntoLineModeLocation.Y) > 1)
                        {
                            _mightGoIntoLineMode = false;
                            (_parentActivityDesigner.ParentDesigner as ProcessDesigner).StartCreatingNewLine(_parentActivityDesigner);
                            e.Handled = true;
                            return;
                        }
                    }

                    mousePosition = e.GetPosition(_parentActivityDesigner.ParentDesigner);

                    if (((e.LeftButton == MouseButtonState.Pressed) && _hasStartedDragging))
                    {
                        // With the press at (50, 50), a move to (54, 50) starts the drag, but (53,
                        // 53) does not, because one axis alone must change by more than 3 px.
                        if (Math.Abs(mousePosition.X - _mouseDragStart.X) > 3 || Math.Abs(mousePosition.Y - _mouseDragStart.Y) > 3)
                        {
                            Boolean shouldStartActivityDrag = true;

                            if (_parentActivityDesigner != null && _parentActivityDesigner.ParentDesigner is ProcessDesigner)
                            {
                                if ((_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsShiftCurrentlyPressed ||
                                    (_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsControlCurrentlyPressed)
                                {
                                    shouldStartActivityDrag = false;
                                }
                            }

                            if (shouldStartActivityDrag)
                            {
                                _isDragging = true;
                                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).StartDraggingActivity(_parentActivityDesigner, _mouseDragStart);
                                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ClearAllDragDropFlags();
                                _hasStartedDragging = false; // This needs to be set after the icon drag has started
                            }

                            e.Handled = true;
                        }
                    }

                    // A pending line-mode press is dropped once the pointer is over the card with
                    // the left button up.
                    if (!e.Handled && IsMouseOver(e) && Mouse.LeftButton != MouseButtonState.Pressed && _mightGoIntoLineMode)
                    {
                        _mightGoIntoLineMode = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		/// <summary>
		/// True when the press lies inside the icon's set Width and Height, measured in the icon's
		/// own coordinates.
		/// </summary>
		private Boolean IsMouseOverIcon(MouseButtonEventArgs e)
		{
			Point mousePosition = e.GetPosition(_icon);

			if (mousePosition.X >= 0 && mousePosition.X <= _icon.Width && mousePosition.Y >= 0 && mousePosition.Y <= _icon.Height)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True when the press is over the activity designer but not over any open strip, so
		/// presses inside the toolbar, actions or events strips are left to those strips. With e
		/// null the current mouse position is used instead.
		/// </summary>
		private Boolean IsOverActivity(MouseButtonEventArgs e)
		{
            Boolean isMouseOverEvents = _isEventsVisible && _eventsArea.IsMouseOver;
            Boolean isMouseOverActions = _isActionsVisible && _actionsArea.IsMouseOver;
            Boolean isMouseOverToolbar = _isToolbarVisible && _toolbarArea.IsMouseOver;

			if (IsMouseOverObject(e, _parentActivityDesigner) && !isMouseOverActions && !isMouseOverToolbar && !isMouseOverEvents)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Bounds test for hit checks. Text elements are tested against MaxWidth and MaxHeight,
		/// which SetWidth and SetHeight keep current, because their Width and Height are never set
		/// here; the description editor also ignores its top 6 px. Other elements use Width and
		/// Height. With e null the position comes from Mouse.GetPosition.
		/// </summary>
		private Boolean IsMouseOverObject(MouseButtonEventArgs e, FrameworkElement @object)
		{
			if (@object is TextBlock || @object is TextBox)
			{
				if (@object == _descriptionEditor)
				{
					Point mousePosition = (e != null) ? e.GetPosition(@object) : Mouse.GetPosition(@object);
					if (mousePosition.X >= 0 && mousePosition.X <= @object.MaxWidth && mousePosition.Y >= 6 && mousePosition.Y <= @object.MaxHeight)
					{
						return true;
					}
				}
				else
				{
					Point mousePosition = (e != null) ? e.GetPosition(@object) : Mouse.GetPosition(@object);
					if (mousePosition.X >= 0 && mousePosition.X <= @object.MaxWidth && mousePosition.Y >= 0 && mousePosition.Y <= @object.MaxHeight)
					{
						return true;
					}
				}
			}
			else
			{
				Point mousePosition = (e != null) ? e.GetPosition(@object) : Mouse.GetPosition(@object);
				if (mousePosition.X >= 0 && mousePosition.X <= @object.Width && mousePosition.Y >= 0 && mousePosition.Y <= @object.Height)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Handles a left press forwarded for this card. Over the floating label it selects and
		/// passes the press to the label. Otherwise the toolbar strip sees the press first; a press
		/// on the card body then moves focus between editors while editing, or prepares line mode,
		/// commits edits, brings the card forward and updates the selection, with Ctrl toggling it.
		/// A double click edits the labels. A press outside the body only commits pending edits.
		/// </summary>
		internal void CheckMouseLeftButtonDown(MouseButtonEventArgs e)
		{
            try
            {
                if (_floatingName.IsMouseOver)
                {
                    if (!_parentActivityDesigner.IsSelected)
                    {
                        (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectAll();
                    }

                    (_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);
                    _floatingName.CheckMouseLeftButtonDown(e);
                    e.Handled = true;
                }
                else
                {
                    _toolbarArea.CheckMouseLeftButtonDown(e);

                    if (IsOverActivity(e))
                    {
                        if (e.ClickCount == 1)
                        {
                            if (_displayNameEditor.Visibility == Visibility.Visible)
                            {
                                if (IsMouseOverObject(e, _descriptionEditor))
                                {
                                    _displayNameEditor.Focus();
                                }
                                else
                                {
                                    _descriptionEditor.Focus();
                                }
                            }
                            else
                            {
                                // Ctrl on a card not yet in line mode switches it in, as forced
                                // mode when the designer itself is in line mode.
                                if (!_isInLineMode && (_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsControlCurrentlyPressed)
                                {
                                    this.SwitchToLineMode((_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsInLineMode);
                                }

                                if ((_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsControlCurrentlyPressed || (_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsInLineMode)
                                {
                                    // Remembers the press, so CheckMouseMovement can start a line
                                    // once the pointer moves away from it.
                                    _mightGoIntoLineMode = true;
                                    _mightGoIntoLineModeLocation = e.GetPosition(this);
                                }

                                UpdateNameAndDescription();

                                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).BringActivityToFront(_parentActivityDesigner);

                                if ((_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsControlCurrentlyPressed)
                                {
                                    if (_parentActivityDesigner.IsSelected)
                                    {
                                        (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectObject(_parentActivityDesigner);
                                    }
                                    else
                                    {
                                        (_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);
                                    }
                                }
                                else
                                {
                                    if (!_parentActivityDesigner.IsSelected)
                                    {
                                        (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectAll();
                                    }

                                    (_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);
                                }
                            }
                        }
                        else if (e.ClickCount == 2)
                        {
                            if (_floatingName.IsMouseOver)
                            {
                                _floatingName.StartEditing();
                            }
                            else
                            {
                                EditLabel(e);
                            }
                        }

                        e.Handled = true;
                    }
                    else
                    {
                        UpdateNameAndDescription();
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		/// <summary>
		/// Any left release ends both a pending icon press and an active drag, then lets the
		/// floating label see the release.
		/// </summary>
		internal void CheckMouseLeftButtonUp(MouseButtonEventArgs e)
		{
            try
            {
                _hasStartedDragging = false;
                _isDragging = false;

                if (_floatingName.IsMouseOver)
                {
                    _floatingName.CheckMouseLeftButtonUp(e);
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		/// <summary>
		/// Drop handling: a locked activity refuses drops (effect None, handled) unless it is the
		/// card being dragged. An event drag that ends over the card passes the drop point, in
		/// designer coordinates, to the ProcessDesigner before it handles the drop.
		/// </summary>
		internal void CheckOnDrop(DragEventArgs e)
		{
            if (!_isDragging && _parentActivityDesigner.Activity.Locked)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            if (IsMouseOverOnDrag(e) && (_parentActivityDesigner.ParentDesigner as ProcessDesigner).CurrentMouseAction == MouseLeftButtonActions.DraggingEvent)
            {
                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).UpdateEventDropPoint(e.GetPosition(_parentActivityDesigner.ParentDesigner));
                (_parentActivityDesigner.ParentDesigner as ProcessDesigner).HandleEventsDrag(e);

                e.Handled = true;
            }
		}

		/// <summary>
		/// Bounds test against this canvas's Width and Height, used by the drag-over and drop
		/// checks.
		/// </summary>
		internal Boolean IsMouseOverOnDrag(DragEventArgs e)
		{
			Point mousePosition = e.GetPosition(this);
			if (mousePosition.X >= 0 && mousePosition.X <= this.Width && mousePosition.Y >= 0 && mousePosition.Y <= this.Height)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The same bounds test for plain mouse events; CheckMouseMovement uses it to drop a
		/// pending line-mode press.
		/// </summary>
		internal Boolean IsMouseOver(MouseEventArgs e)
		{
			Point mousePosition = e.GetPosition(this);
			if (mousePosition.X >= 0 && mousePosition.X <= this.Width && mousePosition.Y >= 0 && mousePosition.Y <= this.Height)
			{
				return true;
			}

			return false;
		}

		internal Boolean IsMouseOver(MouseButtonEventArgs e)
		{
			Point mousePosition = e.GetPosition(this);
			if (mousePosition.X >= 0 && mousePosition.X <= this.Width && mousePosition.Y >= 0 && mousePosition.Y <= this.Height)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Drag-over mirrors CheckOnDrop: a locked card refuses unless it is the one being dragged,
		/// and an event drag over the card is passed to the designer.
		/// </summary>
		internal void CheckOnDragOver(DragEventArgs e)
		{
            if (!_isDragging && _parentActivityDesigner.Activity.Locked)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

			if (IsMouseOverOnDrag(e) && (_parentActivityDesigner.ParentDesigner as ProcessDesigner).CurrentMouseAction == MouseLeftButtonActions.DraggingEvent)
			{
				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).HandleEventsDrag(e);
			}
		}

		/// <summary>
		/// A right press over the floating label or over the card selects this activity, keeping a
		/// selection it already belongs to, and marks the press handled.
		/// </summary>
		internal void CheckMouseRightButtonDown(MouseButtonEventArgs e)
		{
			try
			{
                if (_floatingName.IsMouseOver)
                {
                    if (!_parentActivityDesigner.IsSelected)
                    {
                        (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectAll();
                    }

                    (_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);
                    _floatingName.CheckMouseRightButtonDown(e);
                    e.Handled = true;
                }
                else if (IsMouseOver(e))
                {
                    if (!_parentActivityDesigner.IsSelected)
                    {
                        (_parentActivityDesigner.ParentDesigner as ProcessDesigner).DeselectAll();
                    }

                    (_parentActivityDesigner.ParentDesigner as ProcessDesigner).SelectObject(_parentActivityDesigner);
                    e.Handled = true;
                }
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
		}

        /// <summary>
        /// Sizes the name row to the name's MaxWidth plus 4 plus the button width, then measures
        /// the name to place the toolbar button: at the row's right end when the text is within 20
        /// px of the label's ActualWidth or wider than the row minus 20, else 4 px after the text.
        /// MaxWidth 100 and an 11 px button give a 115 px row; text 40 px wide in a 98 px label
        /// puts the button at 44, text 100 px wide at 100.
        /// </summary>
        private void UpdateNameAndToolButtonContainerWidth()
        {
            _nameAndActionButtonContainer.Width = _displayName.MaxWidth + 4 + _showToolbarButton.Width;

            // FormattedText measures the string as the label would draw it in its font;
            // WidthIncludingTrailingWhitespace also counts trailing spaces.
            FormattedText tmpFormattedText = new FormattedText(
                _displayName.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                _displayName.FlowDirection,
                new Typeface(_displayName.FontFamily, _displayName.FontStyle, _displayName.FontWeight, _displayName.FontStretch),
                _displayName.FontSize,
                _displayName.Foreground);

            bool isMaximumSizeReached = tmpFormattedText.WidthIncludingTrailingWhitespace > _nameAndActionButtonContainer.Width - 20;
            if (Math.Abs(tmpFormattedText.WidthIncludingTrailingWhitespace - _displayName.ActualWidth) < 20 || isMaximumSizeReached)
            {
                Canvas.SetLeft(this._showToolbarButton, _nameAndActionButtonContainer.Width - _showToolbarButton.Width - 4);
            }
            else
            {
                Canvas.SetLeft(this._showToolbarButton, tmpFormattedText.WidthIncludingTrailingWhitespace + 4);
            }
        }

		#region IResizable

		/// <summary>
		/// Lays out every width-dependent element for a new card width; NaN falls back to the
		/// default width. The main area is the width minus MainAreaXOffset; labels get a MaxWidth
		/// that leaves room for the buttons area on the right, strips get the main width less twice
		/// their left offset, and the grips follow the edges. OnMainAreaResized reports the old and
		/// new sizes last.
		/// </summary>
		public void SetWidth(Double newWidth)
		{
            try
            {
                if (Double.IsNaN(newWidth))
                {
                    System.Drawing.Size tmpDefaultSize = ProcessViewActivityLayoutData.DefaultSize;
                    newWidth = tmpDefaultSize.Width;
                }

                Size originalSize = new Size(this.Width, this.Height);

                ProcessActivityDesignerLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;

                this.Width = newWidth;

                Double mainAreaWidth = this.Width - layoutData.MainAreaXOffset;
                _border.Width = mainAreaWidth;
                _overallFilling.Width = mainAreaWidth;
                _topAreaGradient.Width = mainAreaWidth - 2;

                // The name's width is the card width minus the name row's left, the buttons area
                // with its right offset, the toolbar button and 3 px. MinWidth is 2 less, so the
                // label's ActualWidth stays close to MaxWidth.
                _displayName.MaxWidth = this.Width - Canvas.GetLeft(_nameAndActionButtonContainer) - layoutData.MainAreaLayoutData.ButtonsXOffsetFromRight - 2 - layoutData.MainAreaLayoutData.ButtonsWidth - _showToolbarButton.Width - 1;
                _displayName.MinWidth = _displayName.MaxWidth - 2;

                _displayNameEditor.MaxWidth = this.Width - Canvas.GetLeft(_nameAndActionButtonContainer) - layoutData.MainAreaLayoutData.ButtonsXOffsetFromRight - 2 - layoutData.MainAreaLayoutData.ButtonsWidth - _showToolbarButton.Width - 1;
                _displayNameEditor.MinWidth = _displayNameEditor.MaxWidth - 2;
                UpdateNameAndToolButtonContainerWidth();

                _description.MaxWidth = this.Width - Canvas.GetLeft(_description) - layoutData.MainAreaLayoutData.ButtonsXOffsetFromRight - 2 - layoutData.MainAreaLayoutData.ButtonsWidth;
                _description.MinWidth = _description.MaxWidth - 2;

                _descriptionEditor.MaxWidth = this.Width - Canvas.GetLeft(_description) - layoutData.MainAreaLayoutData.ButtonsXOffsetFromRight - 2 - layoutData.MainAreaLayoutData.ButtonsWidth;
                _descriptionEditor.MinWidth = _descriptionEditor.MaxWidth - 2;

                Canvas.SetLeft(_buttonsArea, this.Width - layoutData.MainAreaLayoutData.ButtonsXOffsetFromRight - layoutData.MainAreaLayoutData.ButtonsWidth);

                // Centers the 60 px wide events button: a 200 px card puts it at 70.
                Canvas.SetLeft(_showEventsButton, (newWidth / 2) - _showEventsButton.Width / 2);
                _selectionRectangle.Width = newWidth + 4;

                _eventsButtonLine.X2 = newWidth;
                _eventsButtonLineWhite.X2 = newWidth - 2;

                _eventInsertIndicator.Width = (mainAreaWidth - (2 * Canvas.GetLeft(_toolbarArea)));
                // The line-mode rectangle sits 4 px to the left of the toolbar button offset
                // measured from the buttons area.
                Canvas.SetLeft(_lineRectangle, Canvas.GetLeft(_buttonsArea) + layoutData.MainAreaLayoutData.ShowToolbarButtonXOffset - 4 - _lineRectangle.Width);

                _dropShaddow.Width = newWidth;

                _bottomExpandArea.Width = this.Width - layoutData.MainAreaXOffset;

                _topExpandArea.Width = this.Width - layoutData.MainAreaXOffset;

                Canvas.SetLeft(_rightExpandArea, this.Width - layoutData.MainAreaLayoutData.ResizeAreaLeftAndRightSize);

                Canvas.SetLeft(_bottomRightExpandArea, this.Width - layoutData.MainAreaLayoutData.ResizeAreaCornerSize);

                // Each strip is as wide as the main area less its left offset on both sides, plus
                // 1, or plus 2 for the events strip.
                _toolbarArea.SetWidth(mainAreaWidth - (2 * Canvas.GetLeft(_toolbarArea)) + 1);
                _actionsArea.SetWidth(mainAreaWidth - (2 * Canvas.GetLeft(_actionsArea)) + 1);
                _eventsArea.SetWidth(mainAreaWidth - (2 * Canvas.GetLeft(_eventsArea)) + 2);   
                
                Size newSize = new Size(this.Width, this.Height);

                if (OnMainAreaResized != null)
                {
                    OnMainAreaResized(this, new ProcessActivityResizeEventArgs(originalSize, newSize));
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		/// <summary>
		/// IResizable entry point; sets the height without animation.
		/// </summary>
		public void SetHeight(Double newHeight)
		{
			SetHeight(newHeight, false);
		}

		/// <summary>
		/// Lays out every height-dependent element for a new card height; NaN falls back to the
		/// default height. The description's MaxHeight is what remains below its top after an 8 px
		/// margin (6 for the editor) and each open strip plus 1. The events button and separator
		/// lines follow the bottom edge, and the strips are stacked upward from it: events, then
		/// actions, then toolbar.
		/// </summary>
		internal void SetHeight(Double newHeight, Boolean useAnimation)
		{
            try
            {
                if (Double.IsNaN(newHeight))
                {
                    System.Drawing.Size tmpDefaultSize = ProcessViewActivityLayoutData.DefaultSize;
                    newHeight = tmpDefaultSize.Height;
                }


                ProcessActivityDesignerLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;
                Size originalSize = new Size(this.Width, this.Height);

                useAnimation = false;

                if (!useAnimation)
                {

                    this.Height = newHeight;
                    _border.Height = newHeight;
                    _overallFilling.Height = newHeight;

                    // A 150 px card with the description at 40 and only a 20 px toolbar open gives
                    // 150 - 40 - 8 - 21 = 81.
                    _description.MaxHeight = this.Height - Canvas.GetTop(_description) - 8 - (_isToolbarVisible ? (_toolbarArea.Height + 1) : 0) - (_isActionsVisible ? (_actionsArea.Height + 1) : 0) - (_isEventsVisible ? (_eventsArea.Height + 1) : 0);
                    _description.MinHeight = _description.MaxHeight - 2;

                    _descriptionEditor.MaxHeight = this.Height - Canvas.GetTop(_description) - 6 - (_isToolbarVisible ? (_toolbarArea.Height + 1) : 0) - (_isActionsVisible ? (_actionsArea.Height + 1) : 0) - (_isEventsVisible ? (_eventsArea.Height + 1) : 0);
                    _descriptionEditor.MinHeight = _descriptionEditor.MaxHeight - 2;

                    _selectionRectangle.Height = newHeight + 4;
                    _dropShaddow.Height = newHeight;

                    _eventsButtonLine.Y1 = newHeight - 7;
                    _eventsButtonLine.Y2 = newHeight - 7;
                    _eventsButtonLineWhite.Y1 = newHeight - 6;
                    _eventsButtonLineWhite.Y2 = newHeight - 6;

                    // The events button's arrow is turned 180 degrees while the strip is open;
                    // both branches place the button 13 px above the bottom.
                    if (_isEventsVisible)
                    {
                        this.SetEventButtonRotation(true);
                        Canvas.SetTop(_showEventsButton, newHeight - 13);
                    }
                    else
                    {
                        this.SetEventButtonRotation(false);
                        Canvas.SetTop(_showEventsButton, newHeight - 13);
                    }

                    _leftExpandArea.Height = this.Height - layoutData.MainAreaYOffset;

                    Canvas.SetTop(_bottomExpandArea, this.Height - layoutData.MainAreaLayoutData.ResizeAreaTopAndBottomSize);

                    _rightExpandArea.Height = this.Height - layoutData.MainAreaYOffset;

                    Canvas.SetTop(_bottomRightExpandArea, this.Height - layoutData.MainAreaLayoutData.ResizeAreaCornerSize);

                    // The strips stack upward from 9 px above the bottom with 2 px gaps. A 120 px
                    // card with toolbar 20, actions 30 and events 40 all open puts events at 71,
                    // actions at 39 and the toolbar at 17.
                    Canvas.SetTop(this._toolbarArea, -6 + newHeight - _toolbarArea.Height - 3 - (_isActionsVisible ? _actionsArea.Height + 2 : 0) - (_isEventsVisible ? _eventsArea.Height + 2 : 0));
                    Canvas.SetTop(this._actionsArea, -6 + newHeight - _actionsArea.Height - 3 - (_isEventsVisible ? _eventsArea.Height + 2 : 0));
                    Canvas.SetTop(this._eventsArea, -6 + newHeight - _eventsArea.Height - 3); 
                    Size newSize = new Size(this.Width, this.Height);

                    if (OnMainAreaResized != null)
                    {
                        OnMainAreaResized(this, new ProcessActivityResizeEventArgs(originalSize, newSize));
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
		}

		/// <summary>
		/// Commits the pending height values now and sets _hasForcedHeightSet, so the next
		/// FinalizeHeightChangeAnimation call is skipped, and OnEventsShowed drops a deferred
		/// insert indicator while the flag is set.
		/// </summary>
		internal void ForceHeightSetCompleteFromAnimation()
		{
			FinalizeHeightChangeAnimation();
			_hasForcedHeightSet = true;
		}

		/// <summary>
		/// Writes the stored _tmp target values as local values and removes each height-related
		/// animation, because an animation holding its end value would keep overriding the local
		/// value; then raises OnMainAreaResized from the stored original size. If a forced set
		/// already did all this, the call only clears the flag.
		/// </summary>
		internal void FinalizeHeightChangeAnimation()
		{
			if (! _hasForcedHeightSet)
			{
				this.Height = _tmpNewHeight;
				this.BeginAnimation(Canvas.HeightProperty, null);

				_border.BeginAnimation(Canvas.HeightProperty, null);
				_border.Height = _tmpNewHeight;

				_overallFilling.BeginAnimation(Canvas.HeightProperty, null);
				_overallFilling.Height = _tmpNewHeight;

				_dropShaddow.BeginAnimation(Canvas.HeightProperty, null);
				_dropShaddow.Height = _tmpNewHeight;

				_leftExpandArea.BeginAnimation(Canvas.HeightProperty, null);
				_leftExpandArea.Height = _tmpRealHeight;

				_rightExpandArea.BeginAnimation(Canvas.HeightProperty, null);
				_rightExpandArea.Height = _tmpRealHeight;

				_selectionRectangle.Height = _tmpNewHeight + 4;
				_selectionRectangle.BeginAnimation(Canvas.HeightProperty, null);

				_eventsButtonLine.BeginAnimation(Line.Y1Property, null);
				_eventsButtonLine.BeginAnimation(Line.Y2Property, null);
				_eventsButtonLineWhite.BeginAnimation(Line.Y1Property, null);
				_eventsButtonLineWhite.BeginAnimation(Line.Y2Property, null);
				
				_showEventsButton.BeginAnimation(Canvas.TopProperty, null);

				_eventsButtonLine.Y1 = _tmpNewHeight - 7;
				_eventsButtonLine.Y2 = _tmpNewHeight - 7;
				_eventsButtonLineWhite.Y1 = _tmpNewHeight - 6;
				_eventsButtonLineWhite.Y2 = _tmpNewHeight - 6;

				if (_isEventsVisible)
				{
					this.SetEventButtonRotation(true);
					Canvas.SetTop(_showEventsButton, _tmpNewHeight - 13);
				}
				else
				{
					this.SetEventButtonRotation(false);
					Canvas.SetTop(_showEventsButton, _tmpNewHeight - 13);
				}

				_description.BeginAnimation(FrameworkElement.MaxHeightProperty, null);
				_description.MaxHeight = _tmpTextHeight1;
				_description.MinHeight = _description.MaxHeight - 2;

				_descriptionEditor.BeginAnimation(FrameworkElement.MaxHeightProperty, null);
				_descriptionEditor.MaxHeight = _tmpTextHeight2;
				_descriptionEditor.MinHeight = _descriptionEditor.MaxHeight - 2;
				
				_bottomExpandArea.BeginAnimation(Canvas.TopProperty, null);
				Canvas.SetTop(_bottomExpandArea, _tmpBottomExpandArea);

				_bottomRightExpandArea.BeginAnimation(Canvas.TopProperty, null);
				Canvas.SetTop(_bottomRightExpandArea, _tmpBottomRightExpandArea);

				Size newSize = new Size(this.Width, this.Height);

				if (OnMainAreaResized != null)
				{
					OnMainAreaResized(this, new ProcessActivityResizeEventArgs(_tmpOriginalSize, newSize));
				}
			}
			else
			{
				_hasForcedHeightSet = false;
			}
		}

		#endregion

		internal Grid Icon
		{
			get { return _icon; }
		}

		/// <summary>
		/// Hides an open events strip by toggling it and records the closed state in the view data.
		/// </summary>
		internal void HideEvents()
		{
			if (_isEventsVisible)
			{
				this.ShowEvents();
				(_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity).IsEventStripOpen = false;
			}
		}

		#endregion

        #region Events

        /// <summary>
        /// Raised after SetWidth, SetHeight and a finalized height animation, with the old and new
        /// card sizes.
        /// </summary>
        public event EventHandler OnMainAreaResized;

        #endregion

		#region Protected Methods

		/// <summary>
		/// Rebuilds the buttons in the given color. Each old button is taken out of its parent and
		/// its press handler detached before the new one replaces it, so repeated calls from
		/// ChangeColor do not leave old buttons or handlers behind. The events button is enabled
		/// only when the activity has events and is not added for a start activity.
		/// </summary>
		private void BuildButtons(Color color)
		{
			// First, let's get our custom values.
			ProcessActivityDesignerLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;

			// Clearing drops the buttons added to this area by the previous build.
			_buttonsArea.Children.Clear();

			// This is our bottom border separating the button area from the rest of the activity
			Rectangle separationLine = new Rectangle();
			// A 1 px wide rectangle as tall as the buttons area forms the divider on its left
			// edge.
			separationLine.Width = 1;
			separationLine.Height = layoutData.MainAreaLayoutData.ButtonsHeight;
			separationLine.Stroke = new SolidColorBrush(color);
			_buttonsArea.Children.Add(separationLine);

			// These are our three main processing buttons

			if (this.Children.Contains(_rotateButton))
			{
				this.Children.Remove(_rotateButton);
				_rotateButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_rotateButton_MouseLeftButtonDown);
			}

			_rotateButton = GetShowWizardsButton(color);
			_rotateButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToRunDefaultWizard);
			Canvas.SetTop(_rotateButton, layoutData.MainAreaLayoutData.RotateButtonYOffset);
			Canvas.SetLeft(_rotateButton, layoutData.MainAreaLayoutData.RotateButtonXOffset);
			_rotateButton.MouseLeftButtonDown += new MouseButtonEventHandler(_rotateButton_MouseLeftButtonDown);

			_buttonsArea.Children.Add(_rotateButton);

			this.SetRotateButtonEnabled();

			if (_nameAndActionButtonContainer.Children.Contains(_showToolbarButton))
			{
				_nameAndActionButtonContainer.Children.Remove(_showToolbarButton);
				_showToolbarButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_showToolbarButton_MouseLeftButtonDown);
			}

			_showToolbarButton = GetShowActivityStripButton(color);
			_showToolbarButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToExpandActivityStrip);
			_showToolbarButton.Cursor = Cursors.Hand;
			Canvas.SetTop(_showToolbarButton, layoutData.MainAreaLayoutData.ShowToolbarButtonYOffset);
			Canvas.SetLeft(_showToolbarButton, layoutData.MainAreaLayoutData.ShowToolbarButtonXOffset);
			_showToolbarButton.MouseLeftButtonDown += new MouseButtonEventHandler(_showToolbarButton_MouseLeftButtonDown);

            _nameAndActionButtonContainer.Children.Add(_showToolbarButton);

			if (this.Children.Contains(_showActionsButton))
			{
				this.Children.Remove(_showActionsButton);
				_showActionsButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_showActionsButton_MouseLeftButtonDown);
			}

			_showActionsButton = GetShowActionsButton();
			_showActionsButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToExpandActions);
			_showActionsButton.Cursor = Cursors.Hand;
			Canvas.SetTop(_showActionsButton, layoutData.MainAreaLayoutData.ShowActionsButtonYOffset);
			Canvas.SetLeft(_showActionsButton, layoutData.MainAreaLayoutData.ShowActionsButtonXOffset);
			_showActionsButton.MouseLeftButtonDown += new MouseButtonEventHandler(_showActionsButton_MouseLeftButtonDown);

			if (this.Children.Contains(_showExpandedButton))
			{
				this.Children.Remove(_showExpandedButton);
				_showExpandedButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_showExpandedButton_MouseLeftButtonDown);
			}

			_showExpandedButton = GetShowExpandedButton(color);
			_showExpandedButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToMinimizeActivity);
			_showExpandedButton.Cursor = Cursors.Hand;
			Canvas.SetTop(_showExpandedButton, layoutData.MainAreaLayoutData.ShowExpandedButtonYOffset);
			Canvas.SetLeft(_showExpandedButton, layoutData.MainAreaLayoutData.ShowExpandedButtonXOffset);
			_showExpandedButton.MouseLeftButtonDown += new MouseButtonEventHandler(_showExpandedButton_MouseLeftButtonDown);
			_buttonsArea.Children.Add(_showExpandedButton);

			if (this.Children.Contains(_showEventsButton))
			{
				this.Children.Remove(_showEventsButton);
				_showEventsButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_showEventsButton_MouseLeftButtonDown);
			}

			_showEventsButton = GetShowEventsButton();
			_showEventsButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToExpandEvents);
			Canvas.SetTop(_showEventsButton, layoutData.MainAreaLayoutData.ShowEventsButtonYOffset - 1);
            _showEventsButton.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(_showEventsButton_MouseLeftButtonDown);

            // The button's opacity, cursor and tooltip follow from whether the activity has any
            // events.
            this.IsEventsButtonEnabled = _parentActivityDesigner.Activity.Events.Count > 0;

            if(!(_parentActivityDesigner.Activity is StartActivity))
            this.Children.Add(_showEventsButton);
		}

        internal void SetRotateButtonEnabled()
        {
            _rotateButton.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Setting false dims the events button to 0.3 opacity with an arrow cursor and a no-events
        /// tooltip; once the designer is loaded, ShowEvents then refuses to open the strip.
        /// </summary>
        internal Boolean IsEventsButtonEnabled
        {
            get { return _isEventsButtonEnabled; }
            set
            {
                _isEventsButtonEnabled = value;
                if (_isEventsButtonEnabled)
                {
                    _showEventsButton.Opacity = 1;
                    _showEventsButton.Cursor = Cursors.Hand;
                    _showEventsButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToExpandEvents);
                }
                else
                {
                    _showEventsButton.Opacity = 0.3;
                    _showEventsButton.Cursor = Cursors.Arrow;
                    _showEventsButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ThisActivityContainsNoEvents);
                }
            }
        }

		/// <summary>
		/// Colors count as custom exactly when a non-empty main color is saved; saved font, button
		/// or selection colors alone do not count.
		/// </summary>
		internal Boolean HasCustomColors()
		{
			if ((_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity).MainColor.Equals(System.Drawing.Color.Empty))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Recolors with a new main color and the saved font, button and selection colors converted
		/// as they are, without the default fallbacks the constructor applies.
		/// </summary>
		internal void ChangeColor(Color newColor)
		{
			ProcessViewActivityLayoutData iLayoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity);
			this.ChangeColor(newColor, Utilities.ConvertToSystemWindowsMediaColor(iLayoutData.FontColor), Utilities.ConvertToSystemWindowsMediaColor(iLayoutData.FontColor), Utilities.ConvertToSystemWindowsMediaColor(iLayoutData.ButtonsColor), Utilities.ConvertToSystemWindowsMediaColor(iLayoutData.SelectionColor));
		}

		/// <summary>
		/// Applies a color set to every part: main-color shadow at 0.4 and border fill at 0.5,
		/// white filling and top gradient, icon frame, label fonts, strips and selection outline.
		/// The two events separator lines are recreated each time and, when expanded, added for
		/// non-start activities; the buttons are rebuilt and SetWidth lays them out.
		/// </summary>
		internal void ChangeColor(Color newColor, Color fontNameColor, Color fontDescriptionColor, Color buttonsColor, Color newSelectionColor)
		{
			// Change the drop shaddow
			SolidColorBrush shaddowBrush = new SolidColorBrush(newColor);
			shaddowBrush.Opacity = 0.4;
			_dropShaddow.Fill = shaddowBrush;

			// Change the overall filling
			_overallFilling.Fill = new SolidColorBrush(Colors.White);

			// Change the border
			_border.Stroke = new SolidColorBrush(newColor);
			SolidColorBrush borderBrush = new SolidColorBrush(newColor);
			borderBrush.Opacity = 0.5;
			_border.Fill = borderBrush;

			// Change the gradient line
			LinearGradientBrush gradientBrush = new LinearGradientBrush(
				new GradientStopCollection(new GradientStop[]{new GradientStop(Colors.Transparent, 0),
																new GradientStop(Colors.White, 0.23),
																new GradientStop(Colors.White, 0.7),
																new GradientStop(Colors.Transparent, 1)
															}), 90);
			gradientBrush.Opacity = 0.8;
			_topAreaGradient.Fill = gradientBrush;

			// Change the color of the icon.
			UpdateIconColors(newColor, newSelectionColor);

			// Change the fonts for the label and description areas.
			_displayNameEditor.Foreground = new SolidColorBrush(fontNameColor);
			_displayName.Foreground = new SolidColorBrush(fontNameColor);
			
			_description.Foreground = new SolidColorBrush(fontDescriptionColor);
			_descriptionEditor.Foreground = new SolidColorBrush(fontDescriptionColor);

			// Need to set the color for the event insert indicator.
			_eventInsertIndicator.Background = _border.Stroke;

			// Change the remaining activity buttons' colors
			_toolbarArea.ChangeColor(newColor, buttonsColor); 
			_actionsArea.ChangeColor(newColor, buttonsColor); 
			_eventsArea.ChangeColor(newColor, fontNameColor, buttonsColor, newSelectionColor);

			SolidColorBrush selectionColor = new SolidColorBrush(newSelectionColor);
			_selectionRectangle.Stroke = selectionColor;
			
			// Finally, add in our separator areas to eliminate the unwanted intersecting line.
			if (this.Children.Contains(_eventsButtonLine))
			{
				this.Children.Remove(_eventsButtonLine);
			}

			if (this.Children.Contains(_eventsButtonLineWhite))
			{
				this.Children.Remove(_eventsButtonLineWhite);
			}
			
			// This is our bottom border separating the button area from the rest of the activity
			_eventsButtonLine = new System.Windows.Shapes.Line();
			_eventsButtonLine.X1 = 0;
			_eventsButtonLine.X2 = 0;
			_eventsButtonLine.Y1 = 0;
			_eventsButtonLine.Y2 = 0;
			_eventsButtonLine.Stroke = new SolidColorBrush(newColor);
			_eventsButtonLine.StrokeThickness = 1;

			if (! _isMinimized)
			{
				Canvas.SetLeft(_eventsButtonLine, 0);
				if (!(_parentActivityDesigner.Activity is StartActivity))
				this.Children.Add(_eventsButtonLine);
			}

			_eventsButtonLineWhite = new System.Windows.Shapes.Line();
			_eventsButtonLineWhite.X1 = 1;
			_eventsButtonLineWhite.X2 = 1;
			_eventsButtonLineWhite.Y1 = 0;
			_eventsButtonLineWhite.Y2 = 0;
			_eventsButtonLineWhite.Stroke = Brushes.White;
			_eventsButtonLineWhite.StrokeThickness = 1;

			if (! _isMinimized)
			{
				Canvas.SetLeft(_eventsButtonLineWhite, 0);
                if (!(_parentActivityDesigner.Activity is StartActivity))
				this.Children.Add(_eventsButtonLineWhite);
			}

			if (! _isMinimized)
			{
				BuildButtons(newColor);

				if (! Double.IsNaN(this.Height))
				{
					// The lines sit 7 and 6 px above the bottom and the events button 13 px above
					// it, matching SetHeight; this only happens once the height is set.
					_eventsButtonLine.Y1 = this.Height - 7;
					_eventsButtonLine.Y2 = this.Height - 7;
					_eventsButtonLineWhite.Y1 = this.Height - 6;
					_eventsButtonLineWhite.Y2 = this.Height - 6;

					Canvas.SetTop(_showEventsButton, this.Height - 13);
				}

				// SetWidth places the freshly built buttons and lines horizontally.
				SetWidth(this.Width);
			}
		}

		/// <summary>
		/// Turns the events button's arrow 180 degrees when true and clears the turn when false; an
		/// existing rotation is left as it is.
		/// </summary>
		private void SetEventButtonRotation(Boolean isRotated)
		{
			if (isRotated)
			{
				if (! ((_showEventsButton.Children[0] as Canvas).LayoutTransform is RotateTransform))
				{
					(_showEventsButton.Children[0] as Canvas).LayoutTransform = new RotateTransform(180);
				}
			}
			else
			{
				(_showEventsButton.Children[0] as Canvas).LayoutTransform = null;
			}
		}

		/// <summary>
		/// Builds the events toggle: a 7 × 4 arrow image painted through a VisualBrush at left 26
		/// and top 8 inside a transparent 60 × 10 canvas, so the full 60 px width takes presses.
		/// </summary>
		private Canvas GetShowEventsButton()
		{
			ImageSource imageSource = Utilities.CreateBitmapSourceFromBitmap(ProcessDesignerResources.ShowEventsIcon);
			Canvas colorCanvas = new Canvas();

			Image image = new Image();
			image.Source = imageSource;

			colorCanvas.Width = 7;
			colorCanvas.Height = 4;
			colorCanvas.Background = new VisualBrush(image);
			Canvas.SetLeft(colorCanvas, (30 - (colorCanvas.Width + 1)/2));
			Canvas.SetTop(colorCanvas, 8);

			Canvas canvas = new Canvas();
			canvas.Width = 60;
			canvas.Height = colorCanvas.Height + 6;
			canvas.Children.Add(colorCanvas);
			canvas.Background = Brushes.Transparent;

			return canvas;
		}
        
        /// <summary>
        /// Fades the run-wizard button in over 150 ms; it is built at opacity 0, so it shows only
        /// while the pointer is over the card.
        /// </summary>
        internal void ShowRunWizardButton()
        {
            DoubleAnimation animation = new DoubleAnimation(1d, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
            _rotateButton.BeginAnimation(Canvas.OpacityProperty, animation);
        }

        /// <summary>
        /// Fades the run-wizard button out over 150 ms; does nothing before BuildButtons has
        /// created it.
        /// </summary>
        internal void HideRunWizardButton()
        {
            if (_rotateButton == null)
            {
                return;
            }

            DoubleAnimation animation = new DoubleAnimation(0d, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
            _rotateButton.BeginAnimation(Canvas.OpacityProperty, animation);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            ShowRunWizardButton();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            HideRunWizardButton();
        }

		/// <summary>
		/// Run-wizard button: an 11 × 11 canvas painted with the icon resource and built invisible.
		/// A 15 × 15 frame at -2, -2 rings it with a 2 px margin and fades in and out over 150 ms
		/// on hover.
		/// </summary>
		private Canvas GetShowWizardsButton(Color hoverBorderColor)
		{
			Canvas canvas = new Canvas();
            canvas.SnapsToDevicePixels = true;
			canvas.Width = 11;
			canvas.Height = 11;
			
			Image backgroundImage = Utilities.CreateBitmapFromResource(ProcessDesignerResources.RunWizardsIcon);
            backgroundImage.SnapsToDevicePixels = true;

			canvas.Background = new VisualBrush(backgroundImage);
			canvas.Opacity = 0;

			Rectangle hoverBorder = new Rectangle();
			hoverBorder.Width = 15;
			hoverBorder.Height = 15;
			hoverBorder.Stroke = new SolidColorBrush(hoverBorderColor);
			hoverBorder.Opacity = 0;
			Canvas.SetLeft(hoverBorder, -2);
			Canvas.SetTop(hoverBorder, -2);
			canvas.Children.Add(hoverBorder);

			canvas.MouseEnter += delegate
			{
				DoubleAnimation animation = new DoubleAnimation(1d, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
				hoverBorder.BeginAnimation(Rectangle.OpacityProperty, animation);
			};
			canvas.MouseLeave += delegate
			{
				DoubleAnimation animation = new DoubleAnimation(0d, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
				hoverBorder.BeginAnimation(Rectangle.OpacityProperty, animation);
			};

			return canvas;
		}

		/// <summary>
		/// Toolbar toggle built like the run-wizard button, also starting at opacity 0; the name
		/// row's hover handlers fade it in.
		/// </summary>
		private Canvas GetShowActivityStripButton(Color hoverBorderColor)
		{
			Canvas canvas = new Canvas();
			Image backgroundImage = Utilities.CreateBitmapFromResource(ProcessDesignerResources.ShowActionStripIcon);
			canvas.Width = 11;
			canvas.Height = 11;
			canvas.Background = new VisualBrush(backgroundImage);
			canvas.Opacity = 0;

			Rectangle hoverBorder = new Rectangle();
			hoverBorder.Width = 15;
			hoverBorder.Height = 15;
			hoverBorder.Stroke = new SolidColorBrush(hoverBorderColor);
			hoverBorder.Opacity = 0;
			Canvas.SetLeft(hoverBorder, -2);
			Canvas.SetTop(hoverBorder, -2);
			canvas.Children.Add(hoverBorder);

			canvas.MouseEnter += delegate
			{
				DoubleAnimation animation = new DoubleAnimation(1d, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
				hoverBorder.BeginAnimation(Rectangle.OpacityProperty, animation);
			};
			canvas.MouseLeave += delegate
			{
				DoubleAnimation animation = new DoubleAnimation(0d, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
				hoverBorder.BeginAnimation(Rectangle.OpacityProperty, animation);
			};

			return canvas;
		}

		/// <summary>
		/// A plain 15 × 15 canvas showing the action strip icon, without a hover frame.
		/// </summary>
		private Canvas GetShowActionsButton()
		{
			Canvas canvas = new Canvas();
			Image backgroundImage = Utilities.CreateBitmapFromResource(ProcessDesignerResources.ShowActionStripIcon);
			canvas.BeginInit();
			canvas.Width = 15;
			canvas.Height = 15;
			canvas.Background = new VisualBrush(backgroundImage);
			canvas.EndInit();

			return canvas;
		}

		/// <summary>
		/// Minimize and maximize toggle with the same hover frame, fully visible from the start;
		/// BeginInit and EndInit group the property sets into one initialization.
		/// </summary>
		private Canvas GetShowExpandedButton(Color hoverBorderColor)
		{
			Canvas canvas = new Canvas();
			
			Image backgroundImage = Utilities.CreateBitmapFromResource(ProcessDesignerResources.MinimizeActivityIcon);

			canvas.BeginInit();
			canvas.Width = 11;
			canvas.Height = 11;
			canvas.Background = new VisualBrush(backgroundImage);

			Rectangle hoverBorder = new Rectangle();
			hoverBorder.Width = 15;
			hoverBorder.Height = 15;
			hoverBorder.Stroke = new SolidColorBrush(hoverBorderColor);
			hoverBorder.Opacity = 0;
			Canvas.SetLeft(hoverBorder, -2);
			Canvas.SetTop(hoverBorder, -2);
			canvas.Children.Add(hoverBorder);

			canvas.MouseEnter += delegate
			{
				DoubleAnimation animation = new DoubleAnimation(1d, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
				hoverBorder.BeginAnimation(Rectangle.OpacityProperty, animation);
			};
			canvas.MouseLeave += delegate
			{
				DoubleAnimation animation = new DoubleAnimation(0d, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
				hoverBorder.BeginAnimation(Rectangle.OpacityProperty, animation);
			};

			canvas.EndInit();

			return canvas;
		}

		/// <summary>
		/// Strokes the icon frame in the selection color when the activity is selected and in the
		/// main color otherwise; the frame's fill is always white.
		/// </summary>
		private void UpdateIconColors(Color newColor, Color newSelectionColor)
		{
			if (_parentActivityDesigner.IsSelected)
			{
				_iconBorder1.Stroke = new SolidColorBrush(newSelectionColor);
				GradientStopCollection gradientStopCollection = new GradientStopCollection();
				gradientStopCollection.Add(new GradientStop(Colors.White, 0));
				gradientStopCollection.Add(new GradientStop(newSelectionColor, 2));
			}
			else
			{
				_iconBorder1.Stroke = new SolidColorBrush(newColor);
				GradientStopCollection gradientStopCollection = new GradientStopCollection();
				gradientStopCollection.Add(new GradientStop(Colors.White, 0));
				gradientStopCollection.Add(new GradientStop(newColor, 2));
			}

            _iconBorder1.Fill = Brushes.White;
		}

		/// <summary>
		/// Replaces the icon with one parsed from XAML markup. Parse failures are reported and give
		/// the blank icon; an element with no declared size is set to 32 × 32, and the result is
		/// scaled to 32 × 32, so a 64 × 64 element gets factor 0.5. The new icon returns to the old
		/// icon's child index to keep its z-order, and gets the press handler only while moves are
		/// allowed.
		/// </summary>
		internal void ChangeIcon(String newIcon)
		{
			try
			{
				FrameworkElement xamlElement = null;
				try
				{
					xamlElement = KPREditorsContainer.GetXAMLObject(newIcon) as FrameworkElement;
				}
				catch (Exception ex)
				{
					Utilities.DisplayError(ex);
					xamlElement = null;
				}

				ProcessActivityDesignerLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;

				Int32 indexOfOldIcon = this.Children.IndexOf(_icon);
				if (indexOfOldIcon > -1)
				{
					_icon.MouseLeftButtonDown -= new MouseButtonEventHandler(_icon_MouseLeftButtonDown);
					this.Children.Remove(_icon);
				}
				else
				{
					// An icon that is not a child is inserted at index 0, beneath every other
					// child.
					indexOfOldIcon = 0;
				}

				if  (xamlElement == null)
				{
					_icon = GetBlankIcon();
					_icon.Width = layoutData.MainAreaLayoutData.IconWidth;
					_icon.Height = layoutData.MainAreaLayoutData.IconHeight;
				}
				else
				{
					if(Double.IsNaN(xamlElement.Width))
					{
						xamlElement.Width = 32;
					}

					if(Double.IsNaN(xamlElement.Height))
					{
						xamlElement.Height = 32;
					}

                    _icon = new Grid();
                    _icon.Children.Add(xamlElement);

					Double scaleX = 32 / xamlElement.Width;
					Double scaleY = 32 / xamlElement.Height;
					_icon.Width = xamlElement.Width;
					_icon.Height = xamlElement.Height;
					_icon.LayoutTransform = new ScaleTransform(scaleX, scaleY);
				}

				if (_allowActivityMove)
				{
					_icon.Cursor = Cursors.ScrollAll;
					_icon.MouseLeftButtonDown += new MouseButtonEventHandler(_icon_MouseLeftButtonDown);
				}

				Canvas.SetLeft(_icon, layoutData.MainAreaLayoutData.IconXOffset);
				Canvas.SetTop(_icon, layoutData.MainAreaLayoutData.IconYOffset);
				_icon.RenderTransform = null;

				this.Children.Insert(indexOfOldIcon, _icon);
			}
			catch
			{
				// Any other failure retries once through this overload with String.Empty; if
				// parsing throws or yields no element the blank icon is used. The counter counts
				// failures of both overloads, and no retry starts once it reaches 4.
				_iconChangeExceptionLoopCount++;
				if (_iconChangeExceptionLoopCount < 4)
				{
					ChangeIcon(String.Empty);
				}
			}
		}

		/// <summary>
		/// Failure counter shared by both ChangeIcon overloads; it bounds their fallback recursion.
		/// </summary>
		private Int32 _iconChangeExceptionLoopCount = 0;

		/// <summary>
		/// Replaces the icon with a bitmap Image: null gives the blank icon, an Image without a
		/// Source rebuilds the icon from the activity's own image, and otherwise the bitmap is
		/// scaled from its pixel size to 32 × 32, so a 16 px image is scaled by 2.
		/// </summary>
		internal void ChangeIcon(Image newIcon)
		{
			try
			{
				ProcessActivityDesignerLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;

				Int32 indexOfOldIcon = this.Children.IndexOf(_icon);
				if (indexOfOldIcon > -1)
				{
					_icon.MouseLeftButtonDown -= new MouseButtonEventHandler(_icon_MouseLeftButtonDown);
					this.Children.Remove(_icon);
				}
				else
				{
					indexOfOldIcon = 0;
				}

				if (newIcon == null)
				{
					_icon = GetBlankIcon();
					_icon.Width = layoutData.MainAreaLayoutData.IconWidth;
					_icon.Height = layoutData.MainAreaLayoutData.IconHeight;
				}
				else if (newIcon.Source == null)
				{
					FrameworkElement xamlContent = Utilities.GetK2Image(_parentActivityDesigner.Activity);
					_icon = new Grid();

                    double scalableXamlContentWidth = Double.IsNaN(xamlContent.Width) ? 32 : xamlContent.Width;
                    double scalableXamlContentHeight = Double.IsNaN(xamlContent.Height) ? 32 : xamlContent.Height;
                    xamlContent.LayoutTransform = new ScaleTransform(32 / scalableXamlContentWidth, 32 / scalableXamlContentHeight);

                    _icon.Children.Add(xamlContent);
				}
				else
				{
					_icon = new Grid();
					_icon.Children.Add(newIcon);

					Double scaleX = (Double)32 / (newIcon.Source as System.Windows.Media.Imaging.BitmapSource).PixelWidth;
					Double scaleY = (Double)32 / (newIcon.Source as System.Windows.Media.Imaging.BitmapSource).PixelHeight;
					_icon.Width = (newIcon.Source as System.Windows.Media.Imaging.BitmapSource).PixelWidth;
					_icon.Height = (newIcon.Source as System.Windows.Media.Imaging.BitmapSource).PixelHeight;
					_icon.LayoutTransform = new ScaleTransform(scaleX, scaleY);
				}

				if (_allowActivityMove)
				{
					_icon.Cursor = Cursors.ScrollAll;
					_icon.MouseLeftButtonDown += new MouseButtonEventHandler(_icon_MouseLeftButtonDown);
				}

				Canvas.SetLeft(_icon, layoutData.MainAreaLayoutData.IconXOffset);
				Canvas.SetTop(_icon, layoutData.MainAreaLayoutData.IconYOffset);
				_icon.RenderTransform = null;

				this.Children.Insert(indexOfOldIcon, _icon);
			}
			catch
			{
				_iconChangeExceptionLoopCount++;
				if (_iconChangeExceptionLoopCount < 4)
				{
					ChangeIcon(String.Empty);
				}
			}
		}

		/// <summary>
		/// Stores a bitmap icon as Base64 in the view data and marks it as a custom icon that is
		/// not XAML.
		/// </summary>
		internal void SaveIcon(Image newIcon)
		{
			ProcessViewActivityLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity);
			layoutData.HasCustomIcon = true;
			layoutData.IsCustomIconXAML = false;
			layoutData.Icon = Utilities.ConvertImageToBase64(newIcon);
		}

		/// <summary>
		/// Stores XAML icon markup as it is and marks it as a custom XAML icon.
		/// </summary>
		internal void SaveIcon(String newXamlIcon)
		{
			ProcessViewActivityLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity);
			layoutData.HasCustomIcon = true;
			layoutData.IsCustomIconXAML = true;
			layoutData.Icon = newXamlIcon;
		}

		/// <summary>
		/// Transparent 64 × 64 grid used wherever no icon image is available; its callers resize it
		/// to the layout icon size.
		/// </summary>
		internal Grid GetBlankIcon()
		{
			Grid blankIcon = new Grid();
			blankIcon.Background = new SolidColorBrush(Colors.Transparent);

			blankIcon.Width = 64;
			blankIcon.Height = 64;

			return blankIcon;
		}

        /// <summary>
        /// True while line mode was entered in forced form; an unforced SwitchToNonLineMode call
        /// then leaves line mode in place.
        /// </summary>
        Boolean _forcedLineMode;

		/// <summary>
		/// Enters line mode. When line drawing is allowed, the line rectangle's position and size
		/// are saved and it is stretched over the whole parent activity designer and added last, so
		/// it lies on top and takes every hit with the pen cursor.
		/// </summary>
		internal void SwitchToLineMode(Boolean forcedLineMode)
		{
            _forcedLineMode = forcedLineMode;

			_isInLineMode = true;

            if (_allowLineDrawing)
            {
			    _originalLineAreaIndex = this.Children.IndexOf(_lineRectangle);
                _originalLineAreaLocation = new Point(Canvas.GetLeft(_lineRectangle), Canvas.GetTop(_lineRectangle));
                _originalLineAreaSize = new Size(_lineRectangle.Width, _lineRectangle.Height);
                Canvas.SetLeft(_lineRectangle, 0);
                Canvas.SetTop(_lineRectangle, 0);
                _lineRectangle.Width = _parentActivityDesigner.Width;
                _lineRectangle.Height = _parentActivityDesigner.Height;
                this.Children.Add(_lineRectangle);
            }
		}

		/// <summary>
		/// Leaves line mode when the call is forced or the current mode is not forced: CheckKeyUp's
		/// unforced call ends a Ctrl-entered line mode, but a forced one needs a forced call. The
		/// rectangle gets back its saved position and size and is removed.
		/// </summary>
		internal void SwitchToNonLineMode(Boolean forcedLineMode)
		{
            if (forcedLineMode || !_forcedLineMode)
            {
                _forcedLineMode = false;

                _isInLineMode = false;

                if (_allowLineDrawing)
                {
                    Canvas.SetLeft(_lineRectangle, _originalLineAreaLocation.X);
                    Canvas.SetTop(_lineRectangle, _originalLineAreaLocation.Y);
                    _lineRectangle.Width = _originalLineAreaSize.Width;
                    _lineRectangle.Height = _originalLineAreaSize.Height;
                    this.Children.Remove(_lineRectangle);
                }
            }
		}

		internal Boolean IsActivityStripVisible
		{
			get { return _isToolbarVisible; }
		}

		/// <summary>
		/// Stacks the open strips upward from the bottom without changing the card height, with the
		/// same formula as SetHeight.
		/// </summary>
		internal void UpdateExpandedAreasTopPositions()
		{
			Canvas.SetTop(_toolbarArea, -6 + this.Height - _toolbarArea.Height - 3 - (_isActionsVisible ? _actionsArea.Height + 2 : 0) - (_isEventsVisible ? _eventsArea.Height + 2 : 0));
			Canvas.SetTop(_actionsArea, -6 + this.Height - _actionsArea.Height - 3 - (_isEventsVisible ? _eventsArea.Height + 2 : 0));
			Canvas.SetTop(_eventsArea, -6 + this.Height - _eventsArea.Height - 3); 
		}

		/// <summary>
		/// Starts label editing: a minimized card with its floating label visible edits that label
		/// in place; otherwise the inline editors open.
		/// </summary>
		internal void EditLabel()
		{
			ProcessViewActivityLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity);

				if (layoutData.IsMinimized && layoutData.IsMinimizedLabelVisible)
			{
				_floatingName.StartEditing();
			}
			else
			{
				EditLabel(null);
			}
		}

		/// <summary>
		/// Opens both inline editors over their labels with their text selected, unless the
		/// activity is locked. The description editor's MaxHeight leaves 5 px plus each open strip;
		/// focus goes to the description when the press landed on it, else to the name. View
		/// commands are cancelled while the editors show.
		/// </summary>
		internal void EditLabel(MouseButtonEventArgs e)
		{
            if (_parentActivityDesigner.Activity.Locked)
            {
                return;
            }

			_displayName.Visibility = Visibility.Hidden;
			_displayNameEditor.Visibility = Visibility.Visible;
			_displayNameEditor.SelectAll();

			_description.Visibility = Visibility.Hidden;
			_descriptionEditor.Visibility = Visibility.Visible;
			_descriptionEditor.SelectAll();
			_descriptionEditor.MaxHeight = this.Height - Canvas.GetTop(_description) - 5 - (_isToolbarVisible ? (_toolbarArea.Height + 1) : 0) - (_isActionsVisible ? (_actionsArea.Height + 1) : 0) - (_isEventsVisible ? (_eventsArea.Height + 1) : 0);

			this.Cursor = Cursors.IBeam;
			this.InvalidateVisual();

			if (e != null && IsMouseOverObject(e, _descriptionEditor))
			{
				_descriptionEditor.Focus();
			}
			else
			{
				_displayNameEditor.Focus();
			}
		}

		/// <summary>
		/// Shows the drop line for an event drag at point. While the events strip is still opening,
		/// the point is stored and OnEventsShowed shows it later. The line goes just below the
		/// event the strip finds for the point, or at the strip's top when none is found, and is
		/// added as a child only once.
		/// </summary>
		internal void ShowEventInsertLocation(Point point)
		{
			if (_isShowingEvents)
			{
				_mustShowEventInsertIndicatorAfterEventsOpened = true;
				_whileShowingEventsDisableEventInsertIndicatorLocation = point;
				return;
			}

			ProcessEventDesigner foundEvent = _eventsArea.GetEventInsertLocation(point);

			if (foundEvent != null)
			{
                Canvas.SetTop(_eventInsertIndicator, Canvas.GetTop(_eventsArea) + Canvas.GetTop(foundEvent) + foundEvent.Height);
			}
			else
			{
                Canvas.SetTop(_eventInsertIndicator, Canvas.GetTop(_eventsArea));
			}

			if (! this.Children.Contains(_eventInsertIndicator))
			{
				this.Children.Add(_eventInsertIndicator);
			}
		}

		/// <summary>
		/// Removes the drop line if it is shown.
		/// </summary>
		internal void HideEventInsertLocation()
		{
			if (this.Children.Contains(_eventInsertIndicator))
			{
				this.Children.Remove(_eventInsertIndicator);
			}
		}

		/// <summary>
		/// Any key release leaves unforced line mode and drops a pending line-mode press.
		/// </summary>
		internal void CheckKeyUp(KeyEventArgs e)
		{
            if (_isInLineMode)
            {
                this.SwitchToNonLineMode(false);
            }
            _mightGoIntoLineMode = false;
		}

		/// <summary>
		/// Ctrl held while the pointer is over the card body enters unforced line mode;
		/// IsOverActivity reads the current mouse position because no button event exists here.
		/// </summary>
		internal void CheckKeyDown(KeyEventArgs e)
		{
            if (this.IsOverActivity(null) && (_parentActivityDesigner.ParentDesigner as ProcessDesigner).IsControlCurrentlyPressed && !_isInLineMode)
			{
                SwitchToLineMode(false);
			}
		}

		internal Boolean IsShowingEvents
		{
			get { return _isShowingEvents; }
		}

		#endregion

		#region Destructor

		/// <summary>
		/// The finalizer calls Dispose(false), which releases nothing; all cleanup happens through
		/// Dispose().
		/// </summary>
		~ProcessActivityDesignerMainArea()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Detaches every handler this class attached, disposes the three strips and the floating
		/// label, and clears the references, including the parent; handlers that check for null
		/// then return early.
		/// </summary>
		protected void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				if (_toolbarArea != null)
				{
					_toolbarArea.Dispose();
				}

				if (_actionsArea != null)
				{
					_actionsArea.Dispose();
				}

				if (_eventsArea != null)
				{
					_eventsArea.Dispose();
				}

                if (_floatingName != null)
                {
                    _floatingName.TextChanged -= new EventHandler(_floatingName_TextChanged);
                    _floatingName.LocationChanged -= new EventHandler(_floatingName_LocationChanged);
                    _floatingName.Dispose();
                }

                if (_displayNameEditor != null)
                {
                    _displayNameEditor.KeyDown -= new KeyEventHandler(_nameEditor_KeyDown);
                }

                if (_descriptionEditor != null)
                {
                    _descriptionEditor.KeyDown -= new KeyEventHandler(_descriptionEditor_KeyDown);
                    _descriptionEditor.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(_descriptionEditor_PreviewMouseLeftButtonDown);
                }

                if (_nameAndActionButtonContainer != null)
                {
                    _nameAndActionButtonContainer.MouseEnter -= new MouseEventHandler(_nameAndActionButtonContainer_MouseEnter);
                    _nameAndActionButtonContainer.MouseLeave -= new MouseEventHandler(_nameAndActionButtonContainer_MouseLeave);
                }

				if (_leftExpandArea != null)
				{
					_leftExpandArea.MouseLeftButtonDown -= new MouseButtonEventHandler(_leftExpandArea_MouseLeftButtonDown);
				}

				if (_bottomRightExpandArea != null)
				{
					_bottomRightExpandArea.MouseLeftButtonDown -= new MouseButtonEventHandler(_bottomRightExpandArea_MouseLeftButtonDown);
				}

				if (_rightExpandArea != null)
				{
					_rightExpandArea.MouseLeftButtonDown -= new MouseButtonEventHandler(_rightExpandArea_MouseLeftButtonDown);
				}

				if (_topExpandArea != null)
				{
					_topExpandArea.MouseLeftButtonDown -= new MouseButtonEventHandler(_topExpandArea_MouseLeftButtonDown);
				}

				if (_bottomExpandArea != null)
				{
					_bottomExpandArea.MouseLeftButtonDown -= new MouseButtonEventHandler(_bottomExpandArea_MouseLeftButtonDown);
				}
				
				if (_icon != null)
				{
					_icon.MouseLeftButtonDown -= new MouseButtonEventHandler(_icon_MouseLeftButtonDown);
				}

                if (_parentActivityDesigner != null && _parentActivityDesigner.ParentDesigner != null && _parentActivityDesigner.ParentDesigner.View != null)
                {
                    (_parentActivityDesigner.ParentDesigner.View as SourceCode.Framework.View).QueryCommand -= new EventHandler<ViewQueryCommandEventArgs>(View_OnQueryCommand);
                }

				if (_showEventsButton != null)
				{
					_showEventsButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_showEventsButton_MouseLeftButtonDown);
				}
				
				if (_showActionsButton != null)
				{
					_showActionsButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_showActionsButton_MouseLeftButtonDown);
				}
				
				if (_showExpandedButton != null)
				{
					_showExpandedButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_showExpandedButton_MouseLeftButtonDown);
				}

				if (_showToolbarButton != null)
				{
					_showToolbarButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_showToolbarButton_MouseLeftButtonDown);
				}
				
				if (_rotateButton != null)
				{
					_rotateButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_rotateButton_MouseLeftButtonDown);
				}

				if (_parentActivityDesigner != null && _parentActivityDesigner.ParentDesigner != null && _parentActivityDesigner.ParentDesigner.View != null)
				{
					(_parentActivityDesigner.ParentDesigner.View as SourceCode.Framework.View).QueryCommand -= new EventHandler<ViewQueryCommandEventArgs>(View_OnQueryCommand);
				}

                _nameAndActionButtonContainer = null;
			    _parentActivityDesigner = null;

				_bottomRightExpandArea = null;
				_topExpandArea = null;
				_border = null;
				_topAreaGradient = null;
				_rightExpandArea = null;
				_leftExpandArea = null;
				_bottomExpandArea = null;
				_overallFilling = null;
				_eventsButtonLineWhite = null;
				_eventsButtonLine = null;
				_overriddenIcon = null;
				_lockedIcon = null;
				_selectionRectangle = null;
				_eventInsertIndicator = null;
				_breakPointActual = null;
				_breakPointCurrent = null;			
				_icon = null;
				_breakPoint = null;
				_toolbarArea = null;
				_dropShaddow = null;
				_buttonsArea = null;
				_displayName = null;
				_description = null;
				_lineRectangle = null;
				_actionsArea = null;
				_eventsArea = null;
				_floatingName = null;
				_displayNameEditor = null;
				_iconBorder1 = null;
				_descriptionEditor = null;
				_leftExpandArea = null;
				_bottomRightExpandArea = null;
				_rightExpandArea = null;
				_topExpandArea = null;
				_bottomExpandArea = null;
				_parentActivityDesigner = null;
				_showEventsButton = null;
				_showActionsButton = null;
				_showExpandedButton = null;
				_showToolbarButton = null;
				_rotateButton = null;

                OnMainAreaResized = null;
			}
		}

		#endregion

        /// <summary>
        /// Stops the icon from starting drags: arrow cursor, press handler removed, and ChangeIcon
        /// no longer attaches it.
        /// </summary>
        internal void LockMovement()
        {
            this._allowActivityMove = false;
            this._icon.Cursor = Cursors.Arrow;
            this._icon.MouseLeftButtonDown -= new MouseButtonEventHandler(_icon_MouseLeftButtonDown);
        }

        /// <summary>
        /// Removes the line rectangle and stops the line-mode switches from using it; they then
        /// only flip the flag.
        /// </summary>
        internal void DisableLineDrawing()
        {
            this._allowLineDrawing = false;
            this.Children.Remove(_lineRectangle);
        }

        /// <summary>
        /// Closes an open actions strip by toggling it with a parent height change.
        /// </summary>
        internal void HideActions()
        {
            if (_isActionsVisible)
            {
                this.ShowActions(true);
            }
        }

        /// <summary>
        /// Finish activities lose all strips, the buttons and the line rectangle; the events
        /// separator lines stay.
        /// </summary>
        internal void SetAsFinishActivity()
        {
            try
            {
                this.Children.Remove(_toolbarArea);
                this.Children.Remove(_actionsArea);
                this.Children.Remove(_eventsArea);
                this.Children.Remove(_rotateButton);
                this.Children.Remove(_showToolbarButton);
                this.Children.Remove(_showEventsButton);
                this.Children.Remove(_showActionsButton);
                this.Children.Remove(_buttonsArea);
                this.Children.Remove(_lineRectangle);
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

		/// <summary>
		/// Shows the overridden marker when isOverridden is true, hides it otherwise, and
		/// repositions the corner markers.
		/// </summary>
		internal void SetupForCurrentLayer(Boolean isOverridden)
		{
			_isOverridden = isOverridden;
			
			if (_isOverridden)
			{
				if (! this.Children.Contains(_overriddenIcon))
				{
					this.Children.Add(_overriddenIcon);
				}
			}
			else
			{
				if (this.Children.Contains(_overriddenIcon))
				{
					this.Children.Remove(_overriddenIcon);
				}
			}

			UpdateSpecialIconsLocations();
		}

		/// <summary>
		/// Clears the overridden state and marker and repositions the remaining corner marker.
		/// </summary>
		internal void HideOverriddenForCurrentLayer()
		{
			_isOverridden = false;
			
			if (this.Children.Contains(_overriddenIcon))
			{
				this.Children.Remove(_overriddenIcon);
			}

			UpdateSpecialIconsLocations();
		}

		/// <summary>
		/// Collapses the card to its icon. Returns at once while another state change is running;
		/// the guard is raised only while IsMinimized is written. Strips, grips, buttons area,
		/// separators, description and name row are removed, card and parent are sized to the icon
		/// plus 8 (a 32 px icon gives 40 × 40), and the expand button moves 4 px right of the card.
		/// The floating label is added when the view data says it is visible.
		/// </summary>
		internal void MakeMinimized()
		{
			if (_justChangedMinimizedMaximizedState)
			{
				return;
			}

			_isMinimized = true;
			_justChangedMinimizedMaximizedState = true;
			ProcessViewActivityLayoutData viewData = (this._parentActivityDesigner.ParentDesigner.View as ProcessView).ActivityLayoutData(_parentActivityDesigner.Activity);
			
			viewData.IsMinimized = true;
			_justChangedMinimizedMaximizedState = false;
			
			this.Children.Remove(_toolbarArea);
			this.Children.Remove(_actionsArea);
			this.Children.Remove(_eventsArea);
			this.Children.Remove(_buttonsArea);
			this.Children.Remove(_showEventsButton);
			this.Children.Remove(_leftExpandArea);
			this.Children.Remove(_rightExpandArea);
			this.Children.Remove(_topExpandArea);
			this.Children.Remove(_bottomExpandArea);
			this.Children.Remove(_bottomRightExpandArea);
			this.Children.Remove(_eventsButtonLine);
			this.Children.Remove(_eventsButtonLineWhite);
			this.Children.Remove(_description);
			this.Children.Remove(_nameAndActionButtonContainer);

			this.Width = _icon.Width + 8;
			this.Height = _icon.Height + 8;
			_dropShaddow.Width = this.Width;
			
			_parentActivityDesigner.Width = this.Width;
			_parentActivityDesigner.Height = this.Height;
			
            _border.Width = this.Width;
            _overallFilling.Width = this.Width;
            _topAreaGradient.Width = this.Width - 2;

			_border.Height = this.Height;
            _overallFilling.Height = this.Height;
            _topAreaGradient.Height = this.Height;

			_dropShaddow.Height = this.Height;

			_selectionRectangle.Height = this.Height + 4;
			_selectionRectangle.Width = this.Width + 4;
			
			_buttonsArea.Children.Remove(_showExpandedButton);
			Canvas.SetLeft(_showExpandedButton, this.Width + 4);
			Canvas.SetTop(_showExpandedButton, 4);
			if (!this.Children.Contains(_showExpandedButton))
			{
			this.Children.Add(_showExpandedButton);
			}
			_showExpandedButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToMaximizeActivity);

			// Show the floating label
			if (!this.Children.Contains(_floatingName) && viewData.IsMinimizedLabelVisible)
			{
				this.Children.Add(_floatingName);
			}

			// A label that was moved keeps its own position; only a label still locked to the card
			// is placed 4 px below it.
			if (_floatingName.IsLockedToParent)
			{
				Canvas.SetLeft(_floatingName, 4);
				Canvas.SetTop(_floatingName, this.Height + 4);
			}

			SetIconTooltip();

			(_parentActivityDesigner.ParentDesigner as ProcessDesigner).RefreshNoteLinesLinks();
			(_parentActivityDesigner.ParentDesigner as ProcessDesigner).RedrawAfterActivityMinimizedMaximized();
		}

		/// <summary>
		/// Restores the expanded card: grips, description and name row always, and for non-start
		/// activities the strips, separator lines, buttons area and events button, with the expand
		/// button back in the buttons area. The floating label is removed and the size comes from
		/// the saved user size plus the events height.
		/// </summary>
		internal void MakeMaximized()
		{
			if (_justChangedMinimizedMaximizedState)
			{
				return;
			}

			_isMinimized = false;
			_justChangedMinimizedMaximizedState = true;
			ProcessViewActivityLayoutData viewData = (this._parentActivityDesigner.ParentDesigner.View as ProcessView).ActivityLayoutData(_parentActivityDesigner.Activity);
			viewData.IsMinimized = false;
			_justChangedMinimizedMaximizedState = false;

			if (!this.Children.Contains(_leftExpandArea))
			{
				this.Children.Add(_leftExpandArea);
			}

			if (!this.Children.Contains(_rightExpandArea))
			{
				this.Children.Add(_rightExpandArea);
			}

			if (!this.Children.Contains(_topExpandArea))
			{
				this.Children.Add(_topExpandArea);
			}

			if (!this.Children.Contains(_bottomExpandArea))
			{
				this.Children.Add(_bottomExpandArea);
			}

			if (!this.Children.Contains(_bottomRightExpandArea))
			{
				this.Children.Add(_bottomRightExpandArea);
			}
			if (!this.Children.Contains(_description))
			{
				this.Children.Add(_description);
			}
			if (!this.Children.Contains(_nameAndActionButtonContainer))
			{
				this.Children.Add(_nameAndActionButtonContainer);
			}
			if (!(_parentActivityDesigner.Activity is StartActivity))
			{
			if (!this.Children.Contains(_toolbarArea))
			{
				this.Children.Add(_toolbarArea);
			}

			if (!this.Children.Contains(_actionsArea))
			{
				this.Children.Add(_actionsArea);
			}

			if (!this.Children.Contains(_eventsArea))
			{
				this.Children.Add(_eventsArea);
			}

			if (!this.Children.Contains(_eventsButtonLine))
			{
				this.Children.Add(_eventsButtonLine);
			}

			if (!this.Children.Contains(_eventsButtonLineWhite))
			{
				this.Children.Add(_eventsButtonLineWhite);
			}

			if (!this.Children.Contains(_buttonsArea))
			{
				this.Children.Add(_buttonsArea);
			}

			if (!this.Children.Contains(_showEventsButton))
			{
				this.Children.Add(_showEventsButton);
			}

			ProcessActivityDesignerLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;
			this.Children.Remove(_showExpandedButton);
			Canvas.SetTop(_showExpandedButton, layoutData.MainAreaLayoutData.ShowExpandedButtonYOffset);
			Canvas.SetLeft(_showExpandedButton, layoutData.MainAreaLayoutData.ShowExpandedButtonXOffset);
			_buttonsArea.Children.Add(_showExpandedButton);
			_showExpandedButton.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ClickToMinimizeActivity);
			}

			// Hide the floating label
			this.Children.Remove(_floatingName);

			_parentActivityDesigner.SetWidth((Double)viewData.UserSize.Width);
			_parentActivityDesigner.SetHeight(viewData.UserSize.Height + _parentActivityDesigner.GetEventsHeight());

			SetIconTooltip();

			(_parentActivityDesigner.ParentDesigner as ProcessDesigner).RefreshNoteLinesLinks();
			(_parentActivityDesigner.ParentDesigner as ProcessDesigner).RedrawAfterActivityMinimizedMaximized();

            // An open events strip is toggled twice, closing and reopening it, so it is laid out
            // again at the new height.
            if (this.IsEventsVisible)
            {
                this.ShowEvents();
                this.ShowEvents();
            }
		}

        internal void DoReadOnlyLoad()
        {
            this._eventsArea.DoReadOnlyLoad();
        }

		internal Boolean IsMinimized
		{
			get { return _isMinimized; }
		}

		/// <summary>
		/// Adds or removes the locked marker as needed, then repositions the corner markers.
		/// </summary>
		internal void SetLocked(Boolean isLocked)
		{
			if (isLocked && !this.Children.Contains(_lockedIcon))
			{
				this.Children.Add(_lockedIcon);
			}
			else if (!isLocked && this.Children.Contains(_lockedIcon))
			{
				this.Children.Remove(_lockedIcon);
			}
			UpdateSpecialIconsLocations();
		}

		/// <summary>
		/// Keeps the corner markers from overlapping: with both shown the overridden one sits at -8
		/// and the locked one at 20; a single marker takes the -8 spot.
		/// </summary>
		internal void UpdateSpecialIconsLocations()
		{
			if (this.Children.Contains(_lockedIcon) && this.Children.Contains(_overriddenIcon))
			{
				Canvas.SetLeft(_overriddenIcon, -8);
				Canvas.SetLeft(_lockedIcon, 20);
			}
			else if (this.Children.Contains(_lockedIcon))
			{
				Canvas.SetLeft(_lockedIcon, -8);
			}
			else if (this.Children.Contains(_overriddenIcon))
			{
				Canvas.SetLeft(_overriddenIcon, -8);
			}
		}

		internal Boolean IsDragging
		{
			get { return _isDragging; }
		}

		/// <summary>
		/// Clears the pending and active drag flags, the same as a left-button release.
		/// </summary>
		internal void StopDraggin()
		{
			_hasStartedDragging = false;
			_isDragging = false;
		}

		/// <summary>
		/// The icon tooltip shows the floating label's text only when the card is minimized and
		/// that label is hidden, so the name can still be read.
		/// </summary>
		internal void SetIconTooltip()
		{
			ProcessViewActivityLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity);

			if (layoutData.IsMinimized && !layoutData.IsMinimizedLabelVisible)
			{
				_icon.ToolTip = KPREditorsContainer.CreateSimpleTooltip(_floatingName.Text);
			}
			else
			{
				_icon.ToolTip = null;
			}
		}

		internal void HideFloatingLabel()
		{
			this.Children.Remove(_floatingName);
			SetIconTooltip();
		}

		/// <summary>
		/// The floating label is only added while the view data says the card is minimized.
		/// </summary>
		internal void ShowFloatingLabel()
		{
			if ((_parentActivityDesigner.ParentDesigner as ProcessDesigner).ProcessView.ActivityLayoutData(_parentActivityDesigner.Activity).IsMinimized && !this.Children.Contains(_floatingName))
			{
				this.Children.Add(_floatingName);
			}

			SetIconTooltip();
		}

		#region Private Members

		/// <summary>
		/// Owning activity designer; null after Dispose, which several handlers check.
		/// </summary>
		ProcessActivityDesigner _parentActivityDesigner;
		/// <summary>
		/// Press point in the parent designer's coordinates, compared by CheckMouseMovement against
		/// the 3 px drag threshold.
		/// </summary>
		Point _mouseDragStart;
		/// <summary>
		/// True from the moment this card starts dragging the activity until a left-button release
		/// or StopDraggin.
		/// </summary>
		Boolean _isDragging;
		/// <summary>
		/// True after an icon press that has not yet moved past the drag threshold.
		/// </summary>
		Boolean _hasStartedDragging;

		/// <summary>
		/// Activity Name as last known here; the commit paths write it back after each display-name
		/// change.
		/// </summary>
		String _name;

		ProcessActivityDesignerToolbarArea _toolbarArea;
		Boolean _isToolbarVisible;
		ProcessActivityDesignerActionsArea _actionsArea;
		Boolean _isActionsVisible;
		ProcessActivityDesignerEventsArea _eventsArea;
		Boolean _isEventsVisible;
		/// <summary>
		/// Re-entry guard for ShowEvents; it also makes ShowEventInsertLocation defer its
		/// indicator.
		/// </summary>
		Boolean _isShowingEvents;

		Rectangle _border;
		Rectangle _topAreaGradient;
		Rectangle _leftExpandArea;
		Rectangle _rightExpandArea;
		Rectangle _topExpandArea;
		Rectangle _bottomExpandArea;
		Rectangle _bottomRightExpandArea;
		Rectangle _overallFilling;
		Canvas _buttonsArea;
		Rectangle _dropShaddow;
		TextBlock _displayName;
		TextBlock _description;
		TextBox _displayNameEditor;
		TextBox _descriptionEditor;
		TextLabel _floatingName;
		Canvas _nameAndActionButtonContainer;

		Canvas _rotateButton;
		Canvas _showToolbarButton;
		Canvas _showEventsButton;
        Canvas _showActionsButton;
        Canvas _showExpandedButton;

		Grid _icon;
		Rectangle _lineRectangle;
        /// <summary>
        /// True between SwitchToLineMode and a SwitchToNonLineMode call that actually leaves line
        /// mode.
        /// </summary>
        Boolean _isInLineMode;
		Rectangle _iconBorder1;

		Boolean _isMinimized;
		/// <summary>
		/// Re-entry guard raised while MakeMinimized or MakeMaximized writes IsMinimized to the
		/// view data.
		/// </summary>
		Boolean _justChangedMinimizedMaximizedState;

		#region Breakpoint Members

		Canvas _breakPoint;
		Ellipse _breakPointActual;
		Ellipse _breakPointCurrent;

		#endregion

		Int32 _originalLineAreaIndex;
		/// <summary>
		/// Position and size of the line rectangle before line mode, restored when line mode ends.
		/// </summary>
		Point _originalLineAreaLocation;
		Size _originalLineAreaSize;

		Boolean _eventsWasVisibleBeforeEventDragStarted;

        /// <summary>
        /// Set when an insert location was asked for while the events strip was opening;
        /// OnEventsShowed replays the stored point.
        /// </summary>
        Boolean _mustShowEventInsertIndicatorAfterEventsOpened;
        Point _whileShowingEventsDisableEventInsertIndicatorLocation;

		/// <summary>
		/// Pending line-mode press and its point in this canvas's coordinates; CheckMouseMovement
		/// starts a line once the pointer moves more than 1 px from it.
		/// </summary>
		Boolean _mightGoIntoLineMode;
		Point _mightGoIntoLineModeLocation;

		Rectangle _selectionRectangle;

        Canvas _eventInsertIndicator;

        Boolean _allowActivityMove;
        Boolean _allowLineDrawing;

		#region Special Icon Members

		Boolean _isOverridden;
		Canvas _overriddenIcon;
		Canvas _lockedIcon;

		#endregion

		#region Expanded Members

		protected System.Windows.Shapes.Line _eventsButtonLine;
		protected System.Windows.Shapes.Line _eventsButtonLineWhite;

		#endregion

		/// <summary>
		/// Target top of the actions strip, written by the toolbar completion handlers after their
		/// animation ends.
		/// </summary>
		Double _tmpActionsAreaNewTopPosition;
		/// <summary>
		/// Re-entry guard for ShowToolbar, cleared by its completion handlers.
		/// </summary>
		Boolean _isShowingToolbar;

		/// <summary>
		/// Target top of the events strip, written by the toolbar and actions completion handlers.
		/// </summary>
		Double _tmpEventsNewTopPosition;
		/// <summary>
		/// Re-entry guard for ShowActions, cleared by its completion handlers.
		/// </summary>
		Boolean _isShowingActions;

		/// <summary>
		/// Target values that FinalizeHeightChangeAnimation writes as local values once the height
		/// animation is done.
		/// </summary>
		Double _tmpNewHeight;
		Double _tmpRealHeight;
		Double _tmpTextHeight1;
		Double _tmpTextHeight2;
		Double _tmpBottomExpandArea;
		Double _tmpBottomRightExpandArea;
		Size _tmpOriginalSize;
		/// <summary>
		/// Makes the next FinalizeHeightChangeAnimation call only clear this flag; set by
		/// ForceHeightSetCompleteFromAnimation.
		/// </summary>
		Boolean _hasForcedHeightSet;

        /// <summary>
        /// Whether the events button takes presses; set through IsEventsButtonEnabled.
        /// </summary>
        Boolean _isEventsButtonEnabled;

		#endregion
	}
}
