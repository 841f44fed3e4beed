/*
 * Hosts a collapsible strip in the process designer that shows the current execution layer and its
 * direct child layers, with buttons to add a child or move up to the base layer. The constructor
 * wraps every execution layer of the process in a ProcessExecutionLayer and subscribes to the
 * process's add, remove and current-layer events. Each of those events ends in
 * RefreshExecutionLayersLayout, which rebuilds the canvas from the current layer. Layers are
 * matched by their Guid rather than by reference. Show and Hide animate the ScaleTransform that
 * UpdateWidth installs while the strip is hidden. Dispose detaches the event handlers; later
 * animation callbacks check for the nulled fields and return early.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.VisualDesigners
{
    public class ProcessExecutionLayerContainer : Canvas, IDisposable
    {
        /// <summary>
        /// One wrapper per execution layer of the process, whether or not it is on the canvas; only
        /// the current layer and its direct children are added as children.
        /// </summary>
        protected List<ProcessExecutionLayer> _executionLayers;
        private ProcessDesigner _parentDesigner;
        private double _layersTopOffset;
        Canvas _levelUpButton;
        Canvas _addLayerButton;
        Rectangle _border;
        /// <summary>
        /// Guards Show and Hide so each animation starts only on an actual state change.
        /// </summary>
        bool _isShown;

        /// <summary>
        /// Wrapper for the process's current execution layer, recomputed by every
        /// RefreshExecutionLayersLayout call; drawn at the parent position.
        /// </summary>
        ProcessExecutionLayer _currentParent;

        /// <summary>
        /// Layer being animated into the parent slot, kept until
        /// OnCurrentLayerBroughtIntoPositionCompleted makes it current.
        /// </summary>
        ProcessExecutionLayer _tmpExecutionLayer;


        /// <summary>
        /// Canvas coordinates: the current layer at (20, 5), and children in a row starting at x =
        /// 50, y = 25.
        /// </summary>
        readonly double DefaultParentLeftLocation = 20;
        readonly double DefaultParentTopLocation = 5;
        readonly double DefaultFirstChildLeftLocation = 50;
        readonly double DefaultFirstChildTopLocation = 25;

        internal ProcessExecutionLayerContainer(ProcessDesigner parentDesigner)
        {
            // Starts tiny and fully transparent; UpdateWidth sets the real width and Show fades it
            // in.
            Width = 10;
            Height = 50;
            Opacity = 0;

            this.Background = Brushes.WhiteSmoke;

            _parentDesigner = parentDesigner;

            _levelUpButton = GetLevelUpButton();
            _levelUpButton.Cursor = Cursors.Hand;
            _levelUpButton.MouseLeftButtonDown += new MouseButtonEventHandler(_levelUpButton_MouseLeftButtonDown);
            SetLeft(_levelUpButton, 5);
            SetTop(_levelUpButton, 5);

            _addLayerButton = GetAddLayerButton();
            _addLayerButton.Cursor = Cursors.Hand;
            _addLayerButton.MouseLeftButtonDown += new MouseButtonEventHandler(_addLayerButton_MouseLeftButtonDown);
            SetLeft(_addLayerButton, 0);
            SetTop(_addLayerButton, 2);
            // Only the add button is added here; the level-up button is added or removed by
            // RefreshExecutionLayersLayout depending on whether the current layer is the default
            // one.
            this.Children.Add(_addLayerButton);

            _border = new Rectangle();
            _border.Width = 0;
            _border.Height = this.Height;
            _border.RadiusX = 5;
            _border.RadiusY = 5;
            _border.Stroke = Brushes.DarkGray;

            this.Children.Add(_border);

            _isShown = false;

            _executionLayers = new List<ProcessExecutionLayer>();
            foreach (ExecutionLayer executionLayer in _parentDesigner.View.Process.ExecutionLayers)
            {
                // refreshLayout is false so the layout is computed once after all layers are
                // wrapped rather than once per layer.
                AddExecutionLayer(executionLayer, false);
            }

            RefreshExecutionLayersLayout();


            _parentDesigner.View.Process.CurrentExecutionLayerChanged += new EventHandler(Process_CurrentExecutionLayerChanged);
            _parentDesigner.View.Process.AnyItemAdded += new EventHandler<ItemChangeEventArgs>(Process_AnyItemAdded);
            _parentDesigner.View.Process.AnyItemRemoved += new EventHandler<ItemChangeEventArgs>(Process_AnyItemRemoved);
        }

        private void _levelUpButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // At a top-level layer there is nothing to go up to, so the click is ignored.
            if (_currentParent.ExecutionLayer.BaseLayer != null)
            {
                // Slides the current layer down into the first child slot (50, 25) over 150 ms.
                // When the top animation completes, OnLevelUpAnimationCompleted switches the
                // process to the base layer.
                DoubleAnimation animation = new DoubleAnimation(DefaultFirstChildLeftLocation, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
                _currentParent.BeginAnimation(LeftProperty, animation);


                animation = new DoubleAnimation(DefaultFirstChildTopLocation, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
                animation.Completed += new EventHandler(this.OnLevelUpAnimationCompleted);
                _currentParent.BeginAnimation(TopProperty, animation);
            }
        }

        private void _addLayerButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ExecutionLayer newLayer = new ExecutionLayer();
            // The new layer is parented to the layer now shown, so it appears among that layer's
            // children.
            newLayer.BaseLayer = _currentParent.ExecutionLayer;
            _parentDesigner.View.Process.ExecutionLayers.Add(newLayer);
            _parentDesigner.View.Process.CurrentExecutionLayer = newLayer;
        }

        private Canvas GetLevelUpButton()
        {
            Canvas canvas = new Canvas();
            Image content = Utilities.CreateBitmapFromResource(ProcessDesignerResources.ParentExecutionLayer.ToBitmap());

            canvas.Width = content.Source.Width;
            canvas.Height = content.Source.Height;
            canvas.Background = new VisualBrush(content);

            // Scales the bitmap to a 16 by 16 icon whatever its pixel size; the add button below
            // uses 10 by 10.
            canvas.LayoutTransform = new ScaleTransform(16.0 / content.Source.Width, 16.0 / content.Source.Height);
            canvas.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_ParentExecutionLayer);

            return canvas;
        }

        private Canvas GetAddLayerButton()
        {
            Canvas canvas = new Canvas();
            Image content = Utilities.CreateBitmapFromResource(ProcessDesignerResources.AdExcecutionLayer.ToBitmap());

            canvas.Width = content.Source.Width;
            canvas.Height = content.Source.Height;
            canvas.Background = new VisualBrush(content);

            canvas.LayoutTransform = new ScaleTransform(10.0 / content.Source.Width, 10.0 / content.Source.Height);
            canvas.ToolTip = KPREditorsContainer.CreateSimpleTooltip(ProcessDesignerResources.ToolTip_AddNewExecutionLayer);

            return canvas;
        }

        private void OnLevelUpAnimationCompleted(object sender, EventArgs e)
        {
            if (sender is DoubleAnimation)
            {
                ((DoubleAnimation)sender).Completed -= new EventHandler(this.OnLevelUpAnimationCompleted);
            }
            // The container may have been disposed while the animation ran; Dispose nulls
            // _parentDesigner.
            if (_parentDesigner == null)
            {
                return;
            }

            // Passing null removes the held animation values so the layout's SetLeft and SetTop
            // take effect again.
            _currentParent.BeginAnimation(Canvas.TopProperty, null);
            _currentParent.BeginAnimation(Canvas.LeftProperty, null);
            if (_currentParent.ExecutionLayer.BaseLayer != null)
            {
                _parentDesigner.View.Process.CurrentExecutionLayer = _currentParent.ExecutionLayer.BaseLayer;
            }
        }

        internal double ScaleFactorX
        {
            get
            {
                // Evaluates to 0 for any nonzero width, so Hide and the hidden ScaleTransform
                // collapse the strip to zero size.
                return 0 / this.Width;
            }
        }

        internal double ScaleFactorY
        {
            get
            {
                return 0 / this.Height;
            }
        }

        internal void Show()
        {
            if (!_isShown)
            {
                // Scales both axes back to 1 in 150 ms while opacity reaches 1 in 100 ms.
                DoubleAnimation showAnimation = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
                this.LayoutTransform.BeginAnimation(ScaleTransform.ScaleYProperty, showAnimation);
                this.LayoutTransform.BeginAnimation(ScaleTransform.ScaleXProperty, showAnimation);

                showAnimation = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
                this.BeginAnimation(OpacityProperty, showAnimation);
            }

            _isShown = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Stays open while any layer is being edited, so moving the pointer out does not
            // collapse an active edit.
            bool toHide = true;
            foreach (ProcessExecutionLayer processExecutionLayer in _executionLayers)
            {
                if (processExecutionLayer.IsEditing)
                {
                    toHide = false;
                    break;
                }
            }

            if (toHide)
            {
                Hide();
            }
        }

        internal void Hide()
        {
            if (_isShown)
            {
                // Shrinks both axes to the ScaleFactor values and fades out over 200 ms; HoldEnd
                // keeps the collapsed state afterwards.
                DoubleAnimation hideAnimation = new DoubleAnimation(ScaleFactorX, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
                this.LayoutTransform.BeginAnimation(ScaleTransform.ScaleXProperty, hideAnimation);

                hideAnimation = new DoubleAnimation(ScaleFactorY, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
                this.LayoutTransform.BeginAnimation(ScaleTransform.ScaleYProperty, hideAnimation);

                hideAnimation = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(200)), FillBehavior.HoldEnd);
                this.BeginAnimation(OpacityProperty, hideAnimation);
            }

            _isShown = false;
        }

        internal void CheckMouseLeaveEvent()
        {
            // For callers that need the hide-on-leave behaviour when the pointer may already be
            // outside, without a MouseLeave event.
            if (!this.IsMouseOver)
            {
                Hide();
            }
        }

        internal ProcessExecutionLayer GetExecutionLayer(ExecutionLayer executionLayer)
        {
            foreach (ProcessExecutionLayer processExecutionLayer in _executionLayers)
            {
                // Matches by Guid text, so a different ExecutionLayer instance with the same Guid
                // still finds its wrapper. Returns null when none matches.
                if (processExecutionLayer.ExecutionLayer.Guid.ToString("B") == executionLayer.Guid.ToString("B"))
                {
                    return processExecutionLayer;
                }
            }

            return null;
        }

        void Process_CurrentExecutionLayerChanged(object sender, EventArgs e)
        {
            ProcessExecutionLayer executionLayer = GetExecutionLayer(_parentDesigner.View.Process.CurrentExecutionLayer);

            if (executionLayer != null)
            {
                // Exactly one wrapper ends up selected: the one for the new current layer.
                executionLayer.IsSelected = true;
                foreach (ProcessExecutionLayer otherExecutionLayer in _executionLayers)
                {
                    if (otherExecutionLayer != executionLayer)
                    {
                        otherExecutionLayer.IsSelected = false;
                    }
                }

                // Rebuilds the strip around the new current layer before the designer switches its
                // surface to that layer.
                RefreshExecutionLayersLayout();
                _parentDesigner.ShowLayer(executionLayer.ExecutionLayer);
            }
        }

        void Process_AnyItemRemoved(object sender, ItemChangeEventArgs e)
        {
            if (e.Item is ExecutionLayer)
            {
                if(_executionLayers != null)
                {
                    foreach(ProcessExecutionLayer existingProcessExecutionLayer in _executionLayers)
                    {
                        // Clears every selection before removing; nothing is reselected here.
                        existingProcessExecutionLayer.IsSelected = false;
                    }
                    foreach (ProcessExecutionLayer existingProcessExecutionLayer in _executionLayers)
                    {
                        if (existingProcessExecutionLayer.ExecutionLayer.Guid.ToString("B") == (e.Item as ExecutionLayer).Guid.ToString("B"))
                        {
                            // The wrapper may be off the canvas when it is not a child of the
                            // current layer, so only a placed wrapper is detached from its panel.
                            if (existingProcessExecutionLayer.Parent != null)
                            {
                                (existingProcessExecutionLayer.Parent as Panel).Children.Remove(existingProcessExecutionLayer);
                            }

                            _executionLayers.Remove(existingProcessExecutionLayer);
                            RefreshExecutionLayersLayout();

                            // Required after Remove: continuing a foreach over a list that was
                            // just changed would throw.
                            break;
                        }
                    }
                }
            }
        }

        void Process_AnyItemAdded(object sender, ItemChangeEventArgs e)
        {
            if (e.Item is ExecutionLayer)
            {
                // Deselects all existing wrappers so only the new one, put into edit mode next,
                // stands out.
                foreach (ProcessExecutionLayer processExecutionLayer in _executionLayers)
                {
                    processExecutionLayer.IsSelected = false;
                }

                AddExecutionLayer(e.Item as ExecutionLayer).ShowAndEdit();
            }

        }

        private ProcessExecutionLayer AddExecutionLayer(ExecutionLayer executionLayer)
        {
            // Overload used for layers added later, which refreshes the layout right away.
            return AddExecutionLayer(executionLayer, true);
        }

        ~ProcessExecutionLayerContainer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            // Only the explicit Dispose path detaches handlers; the finalizer path passes false
            // and does nothing.
            if (disposing)
            {
                if (_parentDesigner != null)
                {
                    if (_parentDesigner.View != null)
                    {
                        if (_parentDesigner.View.Process != null)
                        {
                            // Fresh delegates over the same instance method compare equal, so
                            // these removals detach the handlers added in the constructor.
                            _parentDesigner.View.Process.AnyItemRemoved -= new EventHandler<ItemChangeEventArgs>(Process_AnyItemRemoved);
                            _parentDesigner.View.Process.AnyItemAdded -= new EventHandler<ItemChangeEventArgs>(Process_AnyItemAdded);
                            _parentDesigner.View.Process.CurrentExecutionLayerChanged -= new EventHandler(Process_CurrentExecutionLayerChanged);
                        }
                    }
                }

                if (_levelUpButton != null)
                {
                    _levelUpButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_levelUpButton_MouseLeftButtonDown);
                }

                if (_addLayerButton != null)
                {
                    _addLayerButton.MouseLeftButtonDown -= new MouseButtonEventHandler(_addLayerButton_MouseLeftButtonDown);
                }

                if (_executionLayers != null)
                {
                    _executionLayers.Clear();
                }

                _parentDesigner = null;
                _executionLayers = null;
                _parentDesigner = null;
                _levelUpButton = null;
                _addLayerButton = null;
                _border = null;
                _currentParent = null;
                _tmpExecutionLayer = null;
            }
        }
        #region KPREditorsContainer methods

        private KPREditorsContainer KPRContainer
        {
            get
            {
                return _parentDesigner.KPRContainer;
            }
        }

        internal void KPRContainerSet()
        {
            _layersTopOffset = 50;
            RefreshExecutionLayersLayout();
        }

        private ProcessExecutionLayer AddExecutionLayer(ExecutionLayer executionLayer, bool refreshLayout)
        {
            ProcessExecutionLayer processExecutionLayer = new ProcessExecutionLayer(_parentDesigner, this, executionLayer);
            _executionLayers.Add(processExecutionLayer);

            // Layout is skipped while the designer has no KPR container; KPRContainerSet triggers
            // it later.
            if (KPRContainer != null)
            {
                if (refreshLayout)
                {
                    RefreshExecutionLayersLayout();
                }
            }

            return processExecutionLayer;
        }

        internal void RefreshExecutionLayersLayout()
        {
            if (_parentDesigner != null)
            {
                if (_parentDesigner.View != null)
                {
                    if (_parentDesigner.View.Process != null)
                    {
                        // Everything below assumes the current layer has a wrapper in
                        // _executionLayers.
                        _currentParent = GetExecutionLayer(_parentDesigner.View.Process.CurrentExecutionLayer);
                        // The default layer has no level-up target, so its button is removed; any
                        // other layer gets it back.
                        if (_parentDesigner.View.Process.CurrentExecutionLayer == _parentDesigner.View.Process.DefaultExecutionLayer)
                        {
                            if (this.Children.Contains(_levelUpButton))
                            {
                                this.Children.Remove(_levelUpButton);
                            }
                        }
                        else
                        {
                            if (!this.Children.Contains(_levelUpButton))
                                this.Children.Add(_levelUpButton);
                        }
                        // The current layer is pinned at the parent position on every refresh,
                        // even if it was shown as a child before.
                        SetLeft(_currentParent, DefaultParentLeftLocation);
                        SetTop(_currentParent, DefaultParentTopLocation);
                        if (!this.Children.Contains(_currentParent))
                            this.Children.Add(_currentParent);

                        double leftCoord = DefaultFirstChildLeftLocation;
                        double topCoord = DefaultFirstChildTopLocation;


                        DoubleAnimation animation = null;

                        foreach (ProcessExecutionLayer existingProcessExecutionLayer in _executionLayers)
                        {
                            // Clears held animations on every wrapper so earlier slide animations
                            // no longer override the positions set below.
                            existingProcessExecutionLayer.BeginAnimation(Canvas.LeftProperty, null);
                            existingProcessExecutionLayer.BeginAnimation(Canvas.TopProperty, null);

                            // Selects direct children of the current layer by comparing
                            // BaseLayer's Guid with the current layer's Guid; wrappers not yet on
                            // the canvas start at x = 50.
                            if (existingProcessExecutionLayer.ExecutionLayer.BaseLayer != null && existingProcessExecutionLayer != _currentParent)
                            {
                                if (existingProcessExecutionLayer.ExecutionLayer.BaseLayer.Guid.ToString("B") == _currentParent.ExecutionLayer.Guid.ToString("B"))
                                {
                                    if (!this.Children.Contains(existingProcessExecutionLayer))
                                    {
                                        this.Children.Add(existingProcessExecutionLayer);
                                        SetLeft(existingProcessExecutionLayer, DefaultFirstChildLeftLocation);
                                    }
                                }
                            }
                        }


                        // Second pass positions the children and takes every other wrapper, except
                        // the current layer, off the canvas.
                        foreach (ProcessExecutionLayer existingProcessExecutionLayer in _executionLayers)
                        {
                            if (existingProcessExecutionLayer.ExecutionLayer.BaseLayer != null && existingProcessExecutionLayer != _currentParent)
                            {
                                if (existingProcessExecutionLayer.ExecutionLayer.BaseLayer.Guid.ToString("B") == _currentParent.ExecutionLayer.Guid.ToString("B"))
                                {
                                        if (!this.Children.Contains(existingProcessExecutionLayer))
                                        {
                                            SetLeft(existingProcessExecutionLayer, 0);
                                        }
                                        SetTop(existingProcessExecutionLayer, DefaultFirstChildTopLocation);

                                        // Slides the child to its slot in 100 ms. With child
                                        // widths 80 and 60, the first goes to x = 50 and the
                                        // second to 50 + 80 + 10 = 140.
                                        animation = new DoubleAnimation(leftCoord, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
                                        existingProcessExecutionLayer.BeginAnimation(Canvas.LeftProperty, animation);

                                        // Each slot starts 10 pixels after the previous child's
                                        // right edge; after the loop leftCoord is the first free
                                        // x.
                                        leftCoord = leftCoord + existingProcessExecutionLayer.Width + 10;
                                    continue;
                                }
                            }

                            if (existingProcessExecutionLayer != _currentParent)
                            {
                                if (this.Children.Contains(existingProcessExecutionLayer))
                                {
                                    this.Children.Remove(existingProcessExecutionLayer);
                                }
                            }
                        }

                        // The add button follows the last child. In the example above it moves to
                        // 140 + 60 + 10 = 210, at y = 25 + 6 = 31.
                        animation = new DoubleAnimation(leftCoord, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
                        _addLayerButton.BeginAnimation(Canvas.LeftProperty, animation);

                        animation = new DoubleAnimation(topCoord + 6, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
                        _addLayerButton.BeginAnimation(Canvas.TopProperty, animation);
                    }
                }
            }
        }
        internal void UpdateWidth(double newContainerWidth)
        {
            // Widths below 100 are raised to 100, so the strip is never narrower than 70.
            if (newContainerWidth < 100)
            {
                newContainerWidth = 100;
            }

            // Leaves a 30-pixel margin; for example, 400 gives a strip and border 370 wide.
            Width = newContainerWidth - 30;
            _border.Width = Width;

            // Clips children to a rounded rectangle the size of the strip, matching the border's
            // 5-pixel corner radius.
            this.Clip = new RectangleGeometry(new Rect(0, 0, Width, Height), 5, 5);
            // While hidden, the new transform keeps the strip collapsed at zero scale; Show later
            // animates this transform back to 1.
            if (!_isShown)
            {
                this.LayoutTransform = new ScaleTransform(ScaleFactorX, ScaleFactorY);
            }
        }

        internal void BringIntoCurrentLayerPosition(ProcessExecutionLayer processExecutionLayer)
        {
            // Stored so the completion handler knows which layer to make current.
            _tmpExecutionLayer = processExecutionLayer;
            // Moves the chosen child onto the current layer's position and fades the current layer
            // out, all within 100 ms.
            DoubleAnimation doubleAnimation = new DoubleAnimation(Canvas.GetLeft(_currentParent), new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
            processExecutionLayer.BeginAnimation(Canvas.LeftProperty, doubleAnimation);
            doubleAnimation = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
            _currentParent.BeginAnimation(Canvas.OpacityProperty, doubleAnimation);
            doubleAnimation = new DoubleAnimation(Canvas.GetTop(_currentParent), new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
            // Only the top animation signals completion; it runs as long as the left and opacity
            // animations, so all have finished by then.
            doubleAnimation.Completed += new EventHandler(this.OnCurrentLayerBroughtIntoPositionCompleted);
            processExecutionLayer.BeginAnimation(Canvas.TopProperty, doubleAnimation);
        }

        private void OnCurrentLayerBroughtIntoPositionCompleted(object sender, EventArgs e)
        {
            if (sender is DoubleAnimation)
            {
                ((DoubleAnimation)sender).Completed -= new EventHandler(this.OnCurrentLayerBroughtIntoPositionCompleted);
            }
            // Dispose nulls _currentParent, so a callback arriving afterwards does nothing.
            if (_currentParent == null)
            {
                return;
            }
            // Restores the faded layer's opacity by removing the held animation.
            _currentParent.BeginAnimation(Canvas.OpacityProperty, null);
            _tmpExecutionLayer.SetAsCurrentExecutionLayer();
            RefreshExecutionLayersLayout();

            // Drops the held slide values so the moved layer takes the position set by the layout.
            _tmpExecutionLayer.BeginAnimation(Canvas.LeftProperty, null);
            _tmpExecutionLayer.BeginAnimation(Canvas.TopProperty, null);
        }
        #endregion

    }
}
