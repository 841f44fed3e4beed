/*
 * Builds the wizard host's main canvas: a clipped page area on top and, below it, a rounded strip
 * holding the info, save, previous, next, finish and cancel buttons. Button clicks go to
 * NextClicked, PreviousClicked, FinishClicked and CancelClicked. These call the parent
 * WizardHost's current wizard and, on success, ask the host's PageArea to show the wizard's
 * current page. Finish and Cancel record the enabled state of the four navigation buttons, disable
 * them, and restore that state if the wizard refuses or throws. Next and Previous instead
 * recompute Next/Previous enablement from the wizard's page list. The info button opens help
 * through an IHelpService taken from the host's service provider.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Shapes;
using System.Windows.Input;
using SourceCode.Workflow.DesignerFramework;
using System.Windows.Media.Animation;

using SourceCode.Framework;

namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    internal class WizardHostMainArea : Canvas, IDisposable
    {
        #region Members

        /// <summary>
        /// Rounded strip at the bottom that holds all six buttons; it is as wide as the client area
        /// and sits at the same left offset of 7.
        /// </summary>
        private Canvas _standardButtonsContainer;
        /// <summary>
        /// Canvas that pages are placed into (exposed as PageContainer); it is clipped to the
        /// client area.
        /// </summary>
        private Canvas _actualPageContainer;
        private WizardButtonCanvas _nextButton;
        private WizardButtonCanvas _previousButton;
        private WizardButtonCanvas _cancelButton;
        private WizardButtonCanvas _finishButton;
        private WizardButtonCanvas _saveButton;
        private WizardButtonCanvas _infoButton;
        private WizardHost _parentWizardHost;
        /// <summary>
        /// These four flags are written by DisableAllButtons and read by ReenableAllButtons, so
        /// they only hold meaningful values after a disable has run.
        /// </summary>
        private bool _oldFinishIsEnabled;
        private bool _oldBackIsEnabled;
        private bool _oldNextIsEnabled;
        private bool _oldCancelIsEnabled;
        /// <summary>
        /// Tip overlay; null whenever no tip is shown, and set back to null when HideInfoTip's fade
        /// completes.
        /// </summary>
        private Canvas _infoCanvas;

        internal delegate void OnPreviousNavDelegate();
        /// <summary>
        /// Raised only after a successful Back has shown the new page.
        /// </summary>
        internal event OnPreviousNavDelegate OnPreviousNav;

        /// <summary>
        /// Default client size, kept whenever the constructor's size has a zero or negative
        /// dimension.
        /// </summary>
        internal double ClientAreaWidth = 560;
        internal double ClientAreaHeight = 380;

        #endregion

        #region Main

        /// <summary>
        /// Example: Size(600,400) gives a 613 x 442 canvas with a 600 x 33 button strip at top
        /// 442-33-5 = 404. Size(0,0) keeps the defaults, giving 573 x 422 with the strip at 384, 4
        /// units below the 380-high page area.
        /// </summary>
        internal WizardHostMainArea(WizardHost parentWizardHost, Size size)
        {
            if (size.Width > 0)
                ClientAreaWidth = size.Width;
            if (size.Height > 0)
                ClientAreaHeight = size.Height;
            
            _parentWizardHost = parentWizardHost;
            WizardHostLayoutData lyt_data = WizardHost.LayoutData;

            // The extra 13 covers the left offset of 7 plus a right margin. The extra 42 is the
            // 33-high strip, a 5-unit bottom gap and a 4-unit gap above the strip.
            this.Width = (ClientAreaWidth + 13);
            this.Height = (ClientAreaHeight + 42);

            #region WIZARD BUTTONS
                _standardButtonsContainer = new Canvas();
                    _standardButtonsContainer.Width = this.Width - 13;
                    _standardButtonsContainer.Height = 33;
                    Canvas.SetTop(_standardButtonsContainer, this.Height - _standardButtonsContainer.Height - 5);
                    Canvas.SetLeft(_standardButtonsContainer, 7);
                // The backdrop rectangle is added to the strip before any button, so the buttons
                // draw on top of it.
                Rectangle backRect = new Rectangle();
                    backRect.Width = _standardButtonsContainer.Width;
                    backRect.Height = _standardButtonsContainer.Height;
                    backRect.RadiusX = 4;
                    backRect.RadiusY = 4;
                backRect.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(179, 179, 179));
                LinearGradientBrush gradBrush = new LinearGradientBrush(System.Windows.Media.Color.FromRgb(244, 244, 244), System.Windows.Media.Color.FromRgb(225, 226, 225), 90);
                backRect.Fill = gradBrush;
                _standardButtonsContainer.Children.Add(backRect);
            Children.Add(_standardButtonsContainer);
            #endregion

            #region Set Up Message & Page Areas
                _actualPageContainer = new Canvas();
                Children.Add(_actualPageContainer);
                Canvas.SetLeft(_actualPageContainer, 7);
                Canvas.SetTop(_actualPageContainer, 0);

                // The clip keeps page content inside the rounded client area, even when a page is
                // larger.
                _actualPageContainer.Clip = new RectangleGeometry(new Rect(0, 0, ClientAreaWidth, ClientAreaHeight), 3.0, 3.0);

                // The border rectangle is added to this canvas after the page container, at the
                // same offset, so it draws over page content.
                Rectangle boundsRect = new Rectangle();
                    boundsRect.Width = ClientAreaWidth;
                    boundsRect.Height = ClientAreaHeight;
                    boundsRect.RadiusX = 3;
                    boundsRect.RadiusY = 3;
                SolidColorBrush brush = new SolidColorBrush(lyt_data.BorderColor);
                    boundsRect.Stroke = brush;
                    Canvas.SetLeft(boundsRect, 7);
                    Canvas.SetTop(boundsRect, 0);
                Children.Add(boundsRect);
            #endregion

            #region Set Up The Buttons
            // Buttons are chained right to left. Cancel's left edge is the strip width minus its
            // own width plus 3, and each following button ends 1 unit left of the previous one.
            // The left-to-right order is therefore previous, next, finish, cancel, with the outer
            // ends rounded.
            _cancelButton = KPREditorsContainer.CreateWizardButton(WizardHostResources.WizardHost_CancelButtonText, double.NaN, WizardButtonStyles.RightRounded);
            _cancelButton.Cursor = Cursors.Hand;
            // Lower TabIndex values come first in tab order, so the chain tabs previous (-10),
            // next (-9), finish (-8), cancel (-7).
            _cancelButton.TabIndex = -7;
            Canvas.SetLeft(_cancelButton, _standardButtonsContainer.Width - _cancelButton.Width + 3);
            Canvas.SetTop(_cancelButton, 2);
            _cancelButton.Click += new RoutedEventHandler(_cancelButton_MouseLeftButtonUp);

            _finishButton = KPREditorsContainer.CreateWizardButton(WizardHostResources.WizardHost_FinishButtonText, double.NaN, WizardButtonStyles.NoRounds);
            _finishButton.Cursor = Cursors.Hand;
            _finishButton.TabIndex = -8;
            Canvas.SetLeft(_finishButton, Canvas.GetLeft(_cancelButton) - 1 - _finishButton.Width);
            Canvas.SetTop(_finishButton, 2);
            _finishButton.Click += new RoutedEventHandler(_finishButton_MouseLeftButtonUp);

            _nextButton = KPREditorsContainer.CreateWizardButton(WizardHostResources.WizardHost_NextButtonText, double.NaN, WizardButtonStyles.NoRounds);
            _nextButton.AddIcon(GetNextButtonIcon(), WizardButtonIconLocations.Right);
            _nextButton.Cursor = Cursors.Hand;
            _nextButton.TabIndex = -9;
            Canvas.SetLeft(_nextButton, Canvas.GetLeft(_finishButton) - 1 - _nextButton.Width);
            Canvas.SetTop(_nextButton, 2);
            _nextButton.Click += new RoutedEventHandler(_nextButton_MouseLeftButtonUp);

            _previousButton = KPREditorsContainer.CreateWizardButton(WizardHostResources.WizardHost_PreviousButtonText, double.NaN, WizardButtonStyles.LeftRounded);
            _previousButton.AddIcon(GetPreviousButtonIcon(), WizardButtonIconLocations.Left);
            _previousButton.Cursor = Cursors.Hand;
            _previousButton.TabIndex = -10;
            Canvas.SetLeft(_previousButton, Canvas.GetLeft(_nextButton) - 1 - _previousButton.Width);
            Canvas.SetTop(_previousButton, 2);
            _previousButton.Click += new RoutedEventHandler(_previousButton_MouseLeftButtonUp);

            // Save is positioned just right of the 30-wide info button, but it is created disabled
            // and hidden, and no Click handler is attached here.
            _saveButton = KPREditorsContainer.CreateWizardButton(WizardHostResources.WizardHost_SaveButtonText, double.NaN, WizardButtonStyles.AllRounds);
            _saveButton.Cursor = Cursors.Hand;
            _saveButton.TabIndex = -10;
            Canvas.SetLeft(_saveButton, 34);
            Canvas.SetTop(_saveButton, 2);
            _saveButton.IsEnabled = false;
            _saveButton.Visibility = System.Windows.Visibility.Hidden;

            // The info button reuses the save text, with a fixed width of 30 and the Info style;
            // its position is the strip's left edge.
            _infoButton = KPREditorsContainer.CreateWizardButton(WizardHostResources.WizardHost_SaveButtonText, 30, WizardButtonStyles.Info);
            _infoButton.Cursor = Cursors.Hand;
            _infoButton.TabIndex = -10;
            Canvas.SetLeft(_infoButton, 2);
            Canvas.SetTop(_infoButton, 2);

            _infoButton.Click += new RoutedEventHandler(_infoButton_MouseLeftButtonUp);

            _standardButtonsContainer.Children.Add(_infoButton);
            _standardButtonsContainer.Children.Add(_saveButton);
            _standardButtonsContainer.Children.Add(_previousButton);
            _standardButtonsContainer.Children.Add(_nextButton);
            _standardButtonsContainer.Children.Add(_finishButton);
            _standardButtonsContainer.Children.Add(_cancelButton);
            #endregion
        }
        #endregion

        #region Wizard Button Icon Stuff

        /// <summary>
        /// Returns a new 20 x 13 canvas painted with the previous-arrow bitmap through a
        /// VisualBrush. Each call builds a fresh canvas, so each button owns its own icon element.
        /// </summary>
        internal static Canvas GetPreviousButtonIcon()
        {
            Canvas iconHost = new Canvas();
            iconHost.Width = 20;
            iconHost.Height = 13;
            iconHost.Background = new VisualBrush(Utilities.CreateBitmapFromResource(WizardHostResources.PreviousButtonIcon));
            return iconHost;
        }

        /// <summary>
        /// Same as GetPreviousButtonIcon, but uses the next-arrow bitmap.
        /// </summary>
        internal static Canvas GetNextButtonIcon()
        {
            Canvas iconHost = new Canvas();
            iconHost.Width = 20;
            iconHost.Height = 13;
            iconHost.Background = new VisualBrush(Utilities.CreateBitmapFromResource(WizardHostResources.NextButtonIcon));
            return iconHost;
        }
        #endregion
        #region Button Clicked Events 
        // this is where we call .Cancel
        private void _closeButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Routes a close to the same path as the Cancel button; MouseButtonEventArgs is passed
            // through as plain EventArgs.
            this._cancelButton_MouseLeftButtonUp(sender, e);
        }

        /// <summary>
        /// Ignores the request while the host is still showing a page, then runs the cancel with
        /// the host's close check.
        /// </summary>
        internal void CancelClicked()
        {
            if (this._parentWizardHost.IsStillShowingPage)
                return;
            this.CancelClicked(false);
        }

        /// <summary>
        /// Passing true skips the host's IsOKToClose check. The wizard's Cancel decides the
        /// outcome: true closes the host with Cancelled, and false restores the buttons as they
        /// were before DisableAllButtons.
        /// </summary>
        internal void CancelClicked(bool isAlreadyClosing)
        {
            if (!isAlreadyClosing)
                if (!this._parentWizardHost.IsOKToClose())
                    return;
            Mouse.Capture(this._parentWizardHost.Window);
            _parentWizardHost.Window.Cursor = Cursors.Wait;
            try
            {
                DisableAllButtons();
                if (this._parentWizardHost.CurrentWizard.Cancel(this._parentWizardHost))
                    this._parentWizardHost.Close(WizardHostResults.Cancelled);
                else
                    ReenableAllButtons();
            }
            catch (System.Exception ex)
            {
                Utilities.DisplayError(ex);
                // _finishButton is null once Dispose has run; in that case the restore is skipped,
                // because the other button fields are null too.
                if (this._finishButton != null)
                    ReenableAllButtons();
            }
            // The catch handles every exception, so this release runs on both the success and the
            // error path.
            Mouse.Capture(null);
        }

        private void _cancelButton_MouseLeftButtonUp(object sender, EventArgs e)
        {
            this.CancelClicked();
        }

        /// <summary>
        /// Default-button action. It prefers Next when Next is in the strip and enabled, and falls
        /// back to Finish only when Next is absent or disabled. A focused default button is left
        /// alone here.
        /// </summary>
        internal void CheckDefaultButtonClicked()
        {
            if (this._standardButtonsContainer.Children.Contains(_nextButton) && this._nextButton.IsEnabled)
            {
                if (!this._nextButton.IsFocused)
                    this.NextClicked();
                else
                    return;
            }
            else if (this._standardButtonsContainer.Children.Contains(_finishButton) && this._finishButton.IsEnabled)
            {
                if (!this._finishButton.IsFocused)
                    this.FinishClicked();
            }
        }



        /// <summary>
        /// Can also be called without a click, so it checks Finish's enabled and visible state
        /// itself before doing anything. This method uses Mouse.OverrideCursor, which the finally
        /// block always clears.
        /// </summary>
        internal void FinishClicked()
        {
            if (this._parentWizardHost.IsStillShowingPage)
                return;
            if (!(this._finishButton.IsEnabled && this._finishButton.IsVisible))
                return;
            Mouse.Capture(this._parentWizardHost.Window);
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                DisableAllButtons();
                // The page is recorded before Finish so that, if Finish returns false but has
                // moved the wizard to another page, that page gets shown.
                IWizardPage formerPage = this._parentWizardHost.CurrentWizard.CurrentPage;
                if (this._parentWizardHost.CurrentWizard.Finish(this._parentWizardHost))
                {
                    // With the Close behaviour a successful finish ends the host with OK.
                    // Otherwise the host tries to advance to its next wizard and closes with OK
                    // only when there is none.
                    if (this._parentWizardHost.FinishButtonBehaviour == WizardHostFinishBehaviour.Close)
                        this._parentWizardHost.Close(WizardHostResults.OK);
                    else
                    {
                        if (!this._parentWizardHost.GotoNextWizard())
                            this._parentWizardHost.Close(WizardHostResults.OK);
                        else
                        {
                            this._parentWizardHost.PageArea.ShowPage(this._parentWizardHost.CurrentWizard.CurrentPage);
                            this.ReenableAllButtons();
                        }
                    }
                }
                else
                {
                    if (formerPage != this._parentWizardHost.CurrentWizard.CurrentPage)
                        this._parentWizardHost.PageArea.ShowPage(this._parentWizardHost.CurrentWizard.CurrentPage);
                    ReenableAllButtons();
                }
            }
            catch (System.Exception ex)
            {
                Utilities.DisplayError(ex);
                // After an error the current page is shown again, whatever page the wizard is on
                // now.
                this._parentWizardHost.PageArea.ShowPage(this._parentWizardHost.CurrentWizard.CurrentPage);
                ReenableAllButtons();
            }
            finally
            {
                Mouse.OverrideCursor = null;
                Mouse.Capture(null);
            }
        }

        private void _finishButton_MouseLeftButtonUp(object sender, EventArgs e)
        {
            this.FinishClicked();
        }

        /// <summary>
        /// Records the enabled state before disabling the buttons; save and info are not touched. A
        /// second call before ReenableAllButtons would record the disabled state, so every call
        /// must be paired with one restore.
        /// </summary>
        private void DisableAllButtons()
        {
            this._oldFinishIsEnabled = this._finishButton.IsEnabled;
            this._oldNextIsEnabled = this._nextButton.IsEnabled;
            this._oldBackIsEnabled = this._previousButton.IsEnabled;
            this._oldCancelIsEnabled = this._cancelButton.IsEnabled;
            this._finishButton.IsEnabled = false;
            this._nextButton.IsEnabled = false;
            this._previousButton.IsEnabled = false;
            this._cancelButton.IsEnabled = false;
        }

        /// <summary>
        /// Puts back the exact states recorded by the last DisableAllButtons.
        /// </summary>
        private void ReenableAllButtons()
        {
            this._finishButton.IsEnabled = this._oldFinishIsEnabled;
            this._nextButton.IsEnabled = this._oldNextIsEnabled;
            this._previousButton.IsEnabled = this._oldBackIsEnabled;
            this._cancelButton.IsEnabled = this._oldCancelIsEnabled;
        }

        /// <summary>
        /// When Back succeeds, the page is shown and OnPreviousNav is raised. Button states are
        /// recomputed whenever Back returns, true or false, but not after an exception. The cursor
        /// is set back to Arrow afterwards.
        /// </summary>
        internal void PreviousClicked()
        {
            if (this._parentWizardHost.IsStillShowingPage)
                return;
            Mouse.Capture(this._parentWizardHost.Window);
            this._parentWizardHost.Window.Cursor = Cursors.Wait;
            try
            {
                if (this._parentWizardHost.CurrentWizard.Back(this._parentWizardHost))
                {
                    this._parentWizardHost.PageArea.ShowPage(this._parentWizardHost.CurrentWizard.CurrentPage);
                    if (OnPreviousNav != null)
                        OnPreviousNav.Invoke();
                }
                UpdateButtonEnabledAppearances();
            }
            catch (System.Exception ex)
            {
                Utilities.DisplayError(ex);
            }
            Mouse.Capture(null);
            this._parentWizardHost.Window.Cursor = Cursors.Arrow;
        }
        #endregion

        #region Handle the Info Button


        /// <summary>
        /// The info button opens help rather than the tip overlay.
        /// </summary>
        private void _infoButton_MouseLeftButtonUp(object sender, EventArgs e)
        {
            ShowHelp();
        }

        /// <summary>
        /// Any mouse press on the host outside the tip's text box dismisses the tip.
        /// </summary>
        private void _parentWizardHost_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsOverInfoTip(e))
                HideInfoTip();
        }

        /// <summary>
        /// Mouse capture is released even when no tip is shown. Handlers are detached first so the
        /// fade cannot be triggered again by clicks. The fade takes opacity to 0 over 100 ms and
        /// holds it there until the canvas is removed.
        /// </summary>
        internal void HideInfoTip()
        {
            Mouse.Capture(null);
            if (_infoCanvas == null)
                return;

            _infoCanvas.MouseDown -= new MouseButtonEventHandler(_infoCanvas_MouseDown);
            _parentWizardHost.PreviewMouseDown -= new MouseButtonEventHandler(_parentWizardHost_PreviewMouseDown);

            DoubleAnimation _fadeAnimation = new DoubleAnimation(0, new System.Windows.Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
            _fadeAnimation.Completed += delegate(object senderr, EventArgs ee)
            {
                // The completion runs later, so _infoCanvas is checked again; it may already be
                // null, for example after Dispose.
                if (_infoCanvas == null)
                    return;
                else
                    Children.Remove(_infoCanvas);
                _infoCanvas = null;
            };

            this._infoCanvas.BeginAnimation(OpacityProperty, _fadeAnimation);
        }

        void _infoCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HideInfoTip();
        }

        private void ShowHelp()
        {
            if (_parentWizardHost != null
                && _parentWizardHost.ServiceProvider != null)
            {
                IHelpService helpService =
                   _parentWizardHost.ServiceProvider.GetService(
                   typeof(IHelpService)) as IHelpService;

                if (helpService != null
                    && _parentWizardHost.CurrentWizard != null
                    && _parentWizardHost.CurrentWizard.CurrentPage != null)
                    helpService.ShowHelpForID(
                        _parentWizardHost.CurrentWizard.CurrentPage.PageHelpIndex, true);
                helpService = null;
            }
        }

        /// <summary>
        /// Treats the tip canvas's last child as its text box. Only points strictly inside count:
        /// for a 200 x 50 box, (0,10) or (200,10) is outside and (1,10) is inside.
        /// </summary>
        private bool IsOverInfoTip(MouseButtonEventArgs e)
        {
            if (_infoCanvas == null)
                return false;

            TextBox tb = this._infoCanvas.Children[_infoCanvas.Children.Count - 1] as TextBox;

            // find the position of the cursor in the tb
            Point p = e.GetPosition(tb);

            // if it's inside the bounds, return true
            if (p.X > 0 &&
                p.X < tb.Width &&
                p.Y > 0 &&
                p.Y < tb.Height)
                return true;
            return false;
        }

        /// <summary>
        /// Uses the same inside test as the host preview handler and hides the tip when the press
        /// falls outside the text.
        /// </summary>
        private void infoText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            Point p = e.GetPosition(tb);
            if (!IsOverInfoTip(e))
                HideInfoTip();
        }

        #endregion
        #region Previous, Cancel, Finish, Next Button handlers
        private void _previousButton_MouseLeftButtonUp(object sender, EventArgs e)
        {
            PreviousClicked();
        }
        /// <summary>
        /// Scans from the end and returns the last page that is both Enabled and Visible, or null
        /// when no page qualifies.
        /// </summary>
        private IWizardPage GetLastPage()
        {
            for (int i = _parentWizardHost.CurrentWizard.Pages.Length - 1; i >= 0; i--)
                if (_parentWizardHost.CurrentWizard.Pages[i].Enabled && _parentWizardHost.CurrentWizard.Pages[i].Visible)
                    return _parentWizardHost.CurrentWizard.Pages[i];
            return null;
        }

        /// <summary>
        /// Scans from the start and returns the first page that is both Enabled and Visible, or
        /// null.
        /// </summary>
        private IWizardPage GetFirstPage()
        {
            for (int i = 0; i < _parentWizardHost.CurrentWizard.Pages.Length; i++)
                if (_parentWizardHost.CurrentWizard.Pages[i].Enabled && _parentWizardHost.CurrentWizard.Pages[i].Visible)
                    return _parentWizardHost.CurrentWizard.Pages[i];
            return null;
        }

        /// <summary>
        /// Compares references and returns -1 when the page is not in the list, including when it
        /// is null.
        /// </summary>
        private int GetPageIndex(IWizardPage page)
        {
            for (int i = 0; i < _parentWizardHost.CurrentWizard.Pages.Length; i++)
                if (_parentWizardHost.CurrentWizard.Pages[i] == page)
                    return i;
            return -1;
        }

        /// <summary>
        /// Returns false once any Enabled page follows the current one; Visible is ignored here.
        /// Example: pages A, B (current) and a disabled C give true. If the current page is not in
        /// the list, the result is also true.
        /// </summary>
        private bool IsLastEnabledPage()
        {
            bool ifound = false;
            foreach (IWizardPage item in _parentWizardHost.CurrentWizard.Pages)
            {
                if (item == _parentWizardHost.CurrentWizard.CurrentPage)
                    ifound = true;
                else if (ifound && item.Enabled)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Both buttons are disabled first, so with no wizard they stay off; Finish and Cancel are
        /// not touched. Example: pages A, B, C all enabled and visible with B current gives Next on
        /// (1 &lt; 2, and C is enabled) and Previous on (1 &gt; 0). With A current, Previous stays
        /// off.
        /// </summary>
        internal void UpdateButtonEnabledAppearances()
        {
            this._nextButton.IsEnabled = false;
            this._previousButton.IsEnabled = false;
            if (_parentWizardHost.CurrentWizard == null)
                return;

            // If there is no enabled, visible last page, GetPageIndex(null) is -1 and no index is
            // below it, so Next stays disabled.
            if (_parentWizardHost.CurrentWizard.CurrentPage != GetLastPage() &&
                GetPageIndex(_parentWizardHost.CurrentWizard.CurrentPage) < GetPageIndex(this.GetLastPage()) &&
                    !this.IsLastEnabledPage())

                this._nextButton.IsEnabled = true;
            if (_parentWizardHost.CurrentWizard.CurrentPage != GetFirstPage() &&
                GetPageIndex(_parentWizardHost.CurrentWizard.CurrentPage) > GetPageIndex(GetFirstPage()))
                this._previousButton.IsEnabled = true;
        }

        /// <summary>
        /// Mirrors PreviousClicked. The page is shown only when Next returns true, and button
        /// states are recomputed whenever no exception occurs.
        /// </summary>
        internal void NextClicked()
        {
            if (this._parentWizardHost.IsStillShowingPage)
                return;
            Mouse.Capture(this._parentWizardHost.Window);
            this._parentWizardHost.Window.Cursor = Cursors.Wait;
            try
            {
                if (this._parentWizardHost.CurrentWizard.Next(this._parentWizardHost))
                    this._parentWizardHost.PageArea.ShowPage(this._parentWizardHost.CurrentWizard.CurrentPage);

                this.UpdateButtonEnabledAppearances();
            }
            catch (System.Exception ex)
            {
                Utilities.DisplayError(ex);
            }
            Mouse.Capture(null);
            this._parentWizardHost.Window.Cursor = Cursors.Arrow;
        }
        private void _nextButton_MouseLeftButtonUp(object sender, EventArgs e)
        {
            NextClicked();
        }
        #endregion

        #region Properties

        /// <summary>
        /// The clipped canvas that the host's pages are placed into.
        /// </summary>
        internal Canvas PageContainer
        {
            get { return _actualPageContainer; }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Edges count as inside here, unlike IsOverInfoTip's strict test.
        /// </summary>
        internal bool IsMouseOverPageContainerOnDrag(DragEventArgs e)
        {
            Point pt = e.GetPosition(_actualPageContainer);
            if (pt.X >= 0 && pt.X <= this._actualPageContainer.Width &&
                pt.Y >= 0 && pt.Y <= this._actualPageContainer.Height)
                return true;
            return false;
        }

        /// <summary>
        /// Gives keyboard focus to Next, which CheckDefaultButtonClicked treats as already handling
        /// the default action.
        /// </summary>
        internal void DoFocus()
        {
            this._nextButton.Focus();
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// With disposing true, click handlers are detached and the buttons disposed; save has no
        /// handler to detach. The field clearing below runs on both paths.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                #region Clean up your managed instance.
                if (_previousButton != null)
                {
                    this._previousButton.Click -= new RoutedEventHandler(_previousButton_MouseLeftButtonUp);
                    this._previousButton.Dispose();
                }
                if (_nextButton != null)
                {
                    this._nextButton.Click -= new RoutedEventHandler(_nextButton_MouseLeftButtonUp);
                    this._nextButton.Dispose();

                }
                if (_cancelButton != null)
                {
                    this._cancelButton.Click -= new RoutedEventHandler(_cancelButton_MouseLeftButtonUp);
                    this._cancelButton.Dispose();
                }
                if (_finishButton != null)
                {
                    this._finishButton.Click -= new RoutedEventHandler(_finishButton_MouseLeftButtonUp);
                    this._finishButton.Dispose();
                }
                if (_saveButton != null)
                    this._saveButton.Dispose();

                if (_infoButton != null)
                {
                    _infoButton.Click -= new RoutedEventHandler(_infoButton_MouseLeftButtonUp); 
                    _infoButton.Dispose();
                }
                #endregion
            }
            #region Clean up any resources being held.
            // Clearing the fields and OnPreviousNav drops references to the host and the child
            // elements.
            _actualPageContainer = null;
            _infoCanvas = null;
            _infoButton = null;
            _saveButton = null;
            _nextButton = null;
            _previousButton = null;
            _finishButton = null;
            _cancelButton = null;
            _parentWizardHost = null;
            _standardButtonsContainer = null;
            _actualPageContainer = null;
            OnPreviousNav = null;
            #endregion
        }

        /// <summary>
        /// The finalizer passes false, so only the reference clearing runs.
        /// </summary>
        ~WizardHostMainArea()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // After a full dispose the finalizer is suppressed, so it will not repeat the
            // clearing.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
