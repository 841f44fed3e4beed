/*
 * Draws one execution layer of a process as a rounded tab holding an editable name label. Every
 * layer except the process's default layer also gets a small delete button. Name edits in the
 * label flow into the model layer, resize the tab and ask the shared container to relayout. Name
 * changes made on the model flow back through its PropertyChanged handler and refresh the path
 * tooltip. Clicking the tab asks the container to bring it into the current-layer position, and
 * the delete button hands the layer to the process designer; Dispose removes the three handlers
 * the constructor added and releases its references.
 */
#region Using Directives

using System;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Workflow.Authoring;

#endregion

namespace SourceCode.Workflow.VisualDesigners
{
	/// <summary>
	/// Process Execution layer, used in Process Designer
	/// </summary>
	public class ProcessExecutionLayer : Canvas, IDisposable
	{
		#region Private Variables

		private SourceCode.Workflow.Authoring.ExecutionLayer _executionLayer = null;
		private ProcessDesigner _parentDesigner = null;
		private Canvas _deleteLayerButton = null;
		TextLabel _layerName = null;
		private bool _isSelected = false;
		/// <summary>
		/// Shared container that lays out the sibling layer tabs; name edits and clicks on a
		/// non-current tab are reported to it.
		/// </summary>
		private ProcessExecutionLayerContainer _container = null;
		/// <summary>
		/// Set by Show and cleared by Hide; Hide leaves it set while the name is being edited or
		/// the tab is selected.
		/// </summary>
		private bool _isShown = false;
		private bool _isDisposed = false;

		#endregion

		#region Constructors

		internal ProcessExecutionLayer( ProcessDesigner parentDesigner, ProcessExecutionLayerContainer container, SourceCode.Workflow.Authoring.ExecutionLayer executionLayer )
		{
			_container = container;
			_isSelected = false;
			_executionLayer = executionLayer;
			_parentDesigner = parentDesigner;

			Background = Brushes.WhiteSmoke;
			Cursor = System.Windows.Input.Cursors.Hand;

			// The label is created against the process view, so the parent designer must be ready
			// before layers are built.
			_layerName = new TextLabel( _executionLayer.Name, _parentDesigner.ProcessView );
			_layerName.DisableLocationChange();
			_layerName.Cursor = System.Windows.Input.Cursors.Hand;
            _layerName.TextChanged += new EventHandler(_layerName_TextChanged);
			_layerName.SetBackground( Colors.Transparent );
			
			Canvas.SetLeft( _layerName, 5 );
			Canvas.SetTop( _layerName, 5 );

			Children.Add( _layerName );
			// The label is sized against this canvas before UpdateWidth below reads its width and
			// height.
			_layerName.UpdateWidth( this );
			_layerName.UpdateHeight();

			_deleteLayerButton = GetDeleteLayerButton();
			_deleteLayerButton.Cursor = System.Windows.Input.Cursors.Hand;
			_deleteLayerButton.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler( _deleteLayerButton_MouseLeftButtonDown );
			
			Canvas.SetLeft( _deleteLayerButton, 0 );
			Canvas.SetTop( _deleteLayerButton, 6 );

			// Layers are compared by their braced GUID text, so the default layer never gets a
			// delete button even when the two objects are different instances.
			if( _executionLayer.Guid.ToString( "B" ) != _parentDesigner.View.Process.DefaultExecutionLayer.Guid.ToString( "B" ) )
			{
				Children.Add( _deleteLayerButton );
			}

			// The clip starts empty; UpdateWidth just below replaces it with the real rounded
			// rectangle.
			Clip = new RectangleGeometry( new System.Windows.Rect( 0, 0, 0, 0 ), 3, 3 );
			
			UpdateWidth();
			
			_executionLayer.PropertyChanged += new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>( _executionLayer_PropertyChanged );

			// This is a reference comparison, unlike the GUID text comparison used for the delete
			// button.
			if( _executionLayer == _parentDesigner.View.Process.CurrentExecutionLayer )
			{
				// Goes through the setter, so a selected tab is also marked as shown.
				IsSelected = true;
			}

			this.ToolTip = GetTooltip();
		}


		#endregion

		#region Private Methods

		private void _deleteLayerButton_MouseLeftButtonDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
			_parentDesigner.DeleteExecutionLayer( _executionLayer );
			// Handled is set so that handlers further along the event route see the click as
			// already consumed.
			e.Handled = true;
		}

		private Canvas GetDeleteLayerButton()
		{
			Canvas buttonContainer = new Canvas();
			System.Windows.Controls.Image img =
				Utilities.CreateBitmapFromResource( ProcessDesignerResources.DeleteExcecutionLayer.ToBitmap() );

			// The container takes the bitmap's own size, and the transform then scales it to
			// 10x10; for example, a 20x20 bitmap gets ScaleTransform(0.5, 0.5).
			buttonContainer.Width = img.Source.Width;
			buttonContainer.Height = img.Source.Height;

			buttonContainer.Background = new VisualBrush( img );
			buttonContainer.LayoutTransform = new ScaleTransform( 10 / img.Source.Width,
				10 / img.Source.Height );
			buttonContainer.ToolTip = KPREditorsContainer.CreateSimpleTooltip( ProcessDesignerResources.ToolTip_DeleteExecutionLayer );

			return buttonContainer;
		}

		internal string GetTooltip()
		{
			string tooltip = "";

			//Gets the ancestor execution layers and builds the string.
			for( ExecutionLayer eXLayer = _executionLayer.BaseLayer; eXLayer != null; eXLayer = eXLayer.BaseLayer )
			{
				// Each ancestor is prefixed, so for layer C based on B, which is based on A, the
				// loop yields "A \ B \ " and C's own name is appended below, giving "A \ B \ C".
				tooltip = eXLayer.Name + " \\ " + tooltip;
			}

			// A layer with no base layer shows the process's default layer name rather than its
			// own.
			if( tooltip == "" )
			{
				tooltip = _executionLayer.Process.DefaultExecutionLayer.Name;
			}
			else
			{
				tooltip += _executionLayer.Name;
			}

			return tooltip;
		}

		internal void SetAsCurrentExecutionLayer()
		{
			_parentDesigner.View.Process.CurrentExecutionLayer = _executionLayer;
		}

		private void _executionLayer_PropertyChanged( object sender, SourceCode.Framework.PropertyChangedEventArgs e )
		{
			// Only Name changes are mirrored; the tooltip is rebuilt because this layer's name
			// ends the path.
			if( e.PropertyName == "Name" )
			{
				_layerName.Text = e.NewValue as string;
				this.ToolTip = GetTooltip();
			}
		}

		protected override void OnMouseEnter( System.Windows.Input.MouseEventArgs e )
		{
			base.OnMouseEnter( e );
			Show();
		}

		internal void ShowAndEdit()
		{
			Show();
			_layerName.StartEditing();
		}

		private void Show()
		{
			_isShown = true;
		}

		private void Hide()
		{
			// A tab stays shown while its name is being edited or while it is selected.
			if( !_layerName.IsEditing )
			{
				if( !_isSelected )
				{
					_isShown = false;
				}
			}
		}


		#endregion

		#region Internal Properties

		internal bool IsSelected
		{
			set
			{
				_isSelected = value;

				if( _isSelected )
				{
					Show();
				}
				else if( !IsMouseOver )
				{
					// Deselecting while the mouse is over the tab leaves it shown; OnMouseLeave
					// hides it later.
					Hide();
				}
			}

			get
			{
				return _isSelected;
			}
		}

		#endregion

		#region Public Properties

		#endregion

		#region Internal Properties

		internal SourceCode.Workflow.Authoring.ExecutionLayer ExecutionLayer
		{
			get
			{
				return _executionLayer;
			}
		}

		#endregion

		#region Public Methods		


		#endregion

		#region Protected Methods

		protected override void OnMouseLeave( System.Windows.Input.MouseEventArgs e )
		{
			base.OnMouseLeave( e );
			Hide();
		}


		#endregion

		#region Event Handlers


        private void _layerName_TextChanged( object sender, EventArgs e )
		{
            // The order is model name, then this tab's size, then the container relayout, so the
            // container works with the tab's new width.
            _executionLayer.Name = _layerName.Text;
            UpdateWidth();
            _container.RefreshExecutionLayersLayout();
            _container.CheckMouseLeaveEvent();
            // The pointer may have moved away while editing, so the tab hides itself here rather
            // than waiting for a mouse-leave.
            if( !IsMouseOver )
            {
               Hide();
            }
        }

		#endregion

		#region Internal Methods

		internal void UpdateWidth()
		{
            _layerName.UpdateWidth( this );
			// The tab is the label plus 10 units in each direction: a 60x20 label gives a 70x30
			// tab.
			this.Width = _layerName.Width + 10;
            this.Height = _layerName.Height + 10;

			// The delete button sits 3 units inside the right edge and, at its scaled 10-unit
			// size, reaches 7 units past it; the clip below is 10 units wider than the tab, so the
			// button stays visible.
			Canvas.SetLeft( _deleteLayerButton, this.Width - 3 );

			this.Clip = new RectangleGeometry( new System.Windows.Rect( 0, 0, this.Width + 10, this.Height ), 5, 5 );
		}

		#endregion

        protected override void OnMouseLeftButtonDown( System.Windows.Input.MouseButtonEventArgs e )
        {
            base.OnMouseLeftButtonDown( e );
            // Clicking the current layer does nothing; any other layer is handed to the container
            // to be moved into the current-layer slot.
            if( _parentDesigner.View.Process.CurrentExecutionLayer.Guid.ToString( "B" ) != _executionLayer.Guid.ToString( "B" ) )
            {
                _container.BringIntoCurrentLayerPosition( this );
            }
        }

        internal bool IsEditing
        {
            get
            {
                return _layerName.IsEditing;
            }
        }

        #region IDisposable Members

        ~ProcessExecutionLayer()
        {
            // The finalizer path only marks the instance as disposed.
            Dispose( false );
            _isDisposed = true;
        }

        public void Dispose()
        {
            // Repeat calls return at once, so handlers are removed and the label is disposed at
            // most once.
            if( _isDisposed )
            {
                return;
            }

            Dispose( true ); // Dispose our stuff.
            GC.SuppressFinalize( this ); // Tells GC not to call the Finalizer. 
            _isDisposed = true;
        }

        protected virtual void Dispose( bool disposing )
        {
            // Only the explicit Dispose path unhooks handlers and disposes the label.
            if( disposing )
            {
                // Turn off our event handlers
                if( _executionLayer != null )
                {
                    _executionLayer.PropertyChanged -= new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>( _executionLayer_PropertyChanged );
                }
               
				if( _layerName != null )
				{
				   _layerName.TextChanged -= new EventHandler( _layerName_TextChanged );
				   _layerName.Dispose();
				}
               
				// The delete button only has its handler removed; it has no Dispose call.
				if( _deleteLayerButton != null )
				{
					_deleteLayerButton.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler( _deleteLayerButton_MouseLeftButtonDown );
				}
               
				_container = null;
				_parentDesigner = null;
				_layerName = null;
				_deleteLayerButton = null;
				_executionLayer = null;
				
				
            }
        }

        /// <summary>
        /// Used to determine if the Dispose method has been called for this class instance.
        /// </summary>
        ///<DevNote>Due to the fact that developers will forget to manually call
        ///Dispose before removing any contained items from the old Parent, we need 
        ///to check that handlers are not firing after Dispose has been called</DevNote>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        #endregion
    }
}
