#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;

#endregion

namespace SourceCode.Workflow.VisualDesigners
{
	#region DocumentAction

	/// <summary>
	/// The DocumentAction class represents an action on a specific
	/// document event.
	/// </summary>
	public sealed class DocumentAction : DocumentDesignerTreeViewItem, IDisposable
	{
		#region Members

		/// <summary>
		/// Holds a local reference to the action
		/// </summary>
		private EventAction _action;

		/// <summary>
		/// The parent designer
		/// </summary>
		private DocumentDesigner _parentDesigner;

		/// <summary>
		/// The parent activity
		/// </summary>
		private DocumentActivity _parentActivity;

		/// <summary>
		/// The parent event
		/// </summary>
		private DocumentEvent _parentEvent;

		internal readonly int EventsNumberindex = 1;

		private int _numberIndex;

		/// <summary>
		/// Holds the disposed status of this object
		/// </summary>
		private bool _isDisposed = false;

		#endregion

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the DocumentAction class.
		/// </summary>
		/// <param name="parentDesigner">The parent designer.</param>
		/// <param name="parentActivity">The parent activity.</param>
		/// <param name="parentEvent">The parent event.</param>
		/// <param name="action">The action.</param>
		public DocumentAction(DocumentDesigner parentDesigner, DocumentActivity parentActivity, DocumentEvent parentEvent, EventAction action)
		{
			_parentEvent = parentEvent;
			_parentActivity = parentActivity;
			_action = action;
			_parentDesigner = parentDesigner;
			// One-based position of this action within its event's action list; IndexOf returns -1
			// when the action is absent from the list, which gives 0. For the third action in the
			// list the value is 3.
			_numberIndex = _action.Event.Actions.IndexOf(_action) + 1;
			// The numbering prefix joins designer, activity, event and action indexes, for example
			// 2.1.1.3. followed by a space. The event part always comes from the activity's
			// EventsNumberindex, not from the parent event passed in.
			var header = new DocumentDesignerHeadingStackPanel(parentDesigner.View, _action.Name, _action.Description, _parentDesigner.ActivitiesNumberIndex + "." + _parentActivity.NumberIndex + "." + _parentActivity.EventsNumberindex + "." + _numberIndex + ". ", 60, GetIcon(), 12, false, true);
			this.Header = header;
			header.HeadingChanged += new EventHandler(_name_TextChanged);
			header.DescriptionChanged += new EventHandler(_description_TextChanged);
			header.TextboxAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_TextboxAdded);
			header.ImageAdded += new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ImageAdded);
			// Added text boxes and images are keyed by "ROOT," plus the action Guid in braces
			// format; the same key must be used in the ImageAdded and TextboxAdded handlers or
			// saved objects will not be found again.
			_parentDesigner.PopulateAdditionalObjects("ROOT," + _action.Guid.ToString("B"), header);

			// The constructor fails with InvalidOperationException when the process offers no
			// IComponentChangeService. By then the header handlers are already attached, but the
			// action's PropertyChanged handler is not yet.
			if (_parentDesigner.KPRContainer.RootEditor.Process.GetService(typeof(System.ComponentModel.Design.IComponentChangeService)) is System.ComponentModel.Design.IComponentChangeService == false)
			{
				throw new InvalidOperationException(string.Format(VisualDesigners.Resources.MissingServiceException, typeof(System.ComponentModel.Design.IComponentChangeService).FullName));
			}
			// Changes made to the action outside this view flow back into the header through this
			// subscription; Dispose removes it again so the action does not keep this item alive.
			_action.PropertyChanged += new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(_action_PropertyChanged);
			this.MyMouseDoubleClicked += new EventHandler<MouseButtonEventArgs>(DocumentEvent_MyMouseDoubleClicked);
		}

		/// <summary>
		/// Handles the ImageAdded event of the DocumentDesigner control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SourceCode.Workflow.VisualDesigners.ObjectAddedEventArgs"/> instance containing the event data.</param>
		private void DocumentDesigner_ImageAdded(object sender, ObjectAddedEventArgs e)
		{
			_parentDesigner.ProcessObjectAdded("ROOT," + _action.Guid.ToString("B"), e);
		}

		/// <summary>
		/// Handles the TextboxAdded event of the DocumentDesigner control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SourceCode.Workflow.VisualDesigners.ObjectAddedEventArgs"/> instance containing the event data.</param>
		private void DocumentDesigner_TextboxAdded(object sender, ObjectAddedEventArgs e)
		{
			_parentDesigner.ProcessObjectAdded("ROOT," + _action.Guid.ToString("B"), e);
		}

		/// <summary>
		/// Handles the PropertyChanged event of the _action control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SourceCode.Framework.PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void _action_PropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Name":
					(this.Header as DocumentDesignerHeadingStackPanel).Heading = (string)e.NewValue;
					(this.Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
					(this.Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
					break;
				case "Description":
					(this.Header as DocumentDesignerHeadingStackPanel).Description = (string)e.NewValue;
					(this.Header as DocumentDesignerHeadingStackPanel).UpdateHeights();
					(this.Header as DocumentDesignerHeadingStackPanel).UpdateWidths();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Gets the blank icon.
		/// </summary>
		/// <returns></returns>
		internal Grid GetBlankIcon()
		{
			Grid grid = new Grid();
			grid.Background = new SolidColorBrush(Colors.Transparent);
			grid.Width = 64;
			grid.Height = 64;
			return grid;
		}

		/// <summary>
		/// Gets the icon.
		/// </summary>
		/// <returns></returns>
		private Grid GetIcon()
		{
			object icon = null;
			switch (_action.Image.Type)
			{
				case K2ImageType.None:
					icon = GetBlankIcon();
					break;

				case K2ImageType.Icon:
					Grid objectContainer = new Grid();
					Image image1 = new Image();
					image1.Source = Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapSourceFromBitmap(_action.Image.Icon);
					objectContainer.Children.Add(image1);
					icon = objectContainer;
					break;

				case K2ImageType.Xaml:
				case K2ImageType.XamlBytes:
					Grid objectContainer1 = new Grid();

					FrameworkElement element = KPREditorsContainer.GetXAMLObject(_action.Image.XamlBytes);
					// Scales the XAML icon so its declared width and height become 16 units each.
					// An element with zero or unset Width or Height gives an infinite or NaN scale
					// factor.
					element.LayoutTransform = new ScaleTransform(16.0 / element.Width, 16.0 / element.Height);
					objectContainer1.Children.Add(element);
					icon = objectContainer1;
					break;

				case K2ImageType.Png:
					// OnLoad reads the whole PNG stream while decoding, so the frame does not
					// depend on the stream staying open afterwards; only the first frame is used.
					BitmapSource source = new PngBitmapDecoder(_action.Image.PngStream, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad).Frames[0];
					Grid objectContainer2 = new Grid();
					Image image = new Image();
					image.Source = source;
					objectContainer2.Children.Add(image);
					icon = objectContainer2;
					break;
			}
			// Every icon branch builds a Grid; an image type not listed leaves icon null and the
			// following line then throws NullReferenceException. A blank icon is created at 64 by
			// 64 but is resized to 16 by 16 here.
			Grid control = icon as Grid;
			control.Background = Brushes.Transparent;
			control.Width = 16;
			control.Height = 16;
			return control;
		}

		/// <summary>
		/// Handles the MyMouseDoubleClicked event of the DocumentEvent control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
		private void DocumentEvent_MyMouseDoubleClicked(object sender, MouseButtonEventArgs e)
		{
			// Editing starts only when the double click lands on the header; marking the event
			// handled stops it from reaching other handlers.
			if ((this.Header as DocumentDesignerHeadingStackPanel).IsMouseOver == true)
			{
				(this.Header as DocumentDesignerHeadingStackPanel).StartEditing();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Handles the TextChanged event of the _description control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _description_TextChanged(object sender, EventArgs e)
		{
			_action.Description = (sender as TextLabel).Text;
		}

		/// <summary>
		/// Handles the TextChanged event of the _name control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _name_TextChanged(object sender, EventArgs e)
		{
			try
			{
				// Assigning the name can throw, for example when the model rejects the value; the
				// error is shown and the label is put back to its previous text so the view and
				// the action stay in agreement.
				_action.Name = (sender as TextLabel).Text;
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex, false);
				(sender as TextLabel).Text = (sender as TextLabel).PreviousTextValue;
			}
		}

		/// <summary>
		/// Gets the Numeric Index of the action
		/// </summary>
		internal int NumberIndex
		{
			get
			{
				return _numberIndex;
			}
		}

		#endregion

		#region Finalize / Dispose

		#region MSDN Dispose / Finalize Pattern
		/// <summary>
		/// Destructor with Finalizer Code
		/// </summary>
		~DocumentAction()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
			// The flag is set after Dispose(false), which does nothing with the false argument, so
			// the finalizer only marks the object as disposed.
			_isDisposed = true;
		}
		#endregion

		#region IDisposable implementation
		/// <summary>
		/// Dispose method
		/// </summary>
		public void Dispose()
		{
			// Only dispose once!
			if (_isDisposed == true)
				return;
			Dispose(true);
			// After a full dispose the finalizer would have nothing left to do, so finalization is
			// suppressed.
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Dispose method
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				//
				// Event Components
				//
				if (this.Header != null)
				{
					DocumentDesignerHeadingStackPanel header = this.Header as DocumentDesignerHeadingStackPanel;
					// Removal works with a new delegate because delegates to the same method on
					// the same target compare equal.
					header.HeadingChanged -= new EventHandler(_name_TextChanged);
					header.DescriptionChanged -= new EventHandler(_description_TextChanged);
					header.TextboxAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_TextboxAdded);
					header.ImageAdded -= new EventHandler<ObjectAddedEventArgs>(DocumentDesigner_ImageAdded);
					header.Dispose();
				}
				if (_action != null)
				{
					_action.PropertyChanged -= new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(_action_PropertyChanged);
				}
				this.MyMouseDoubleClicked -= new EventHandler<MouseButtonEventArgs>(DocumentEvent_MyMouseDoubleClicked);

				//
				// Local Variable
				//
				_parentDesigner = null;
				_parentEvent = null;
				_parentActivity = null;
				// Clearing the parent and action references drops this item's links to the
				// designer tree and the model, so any later call that uses them throws.
				_action = null;
			}
		}
		#endregion

		/// <summary>
		/// Gets if the class has been disposed or not
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		#endregion

		#region Designer Related Methods

		/// <summary>
		/// Returns all the list of paragraphs for this document wrapped up in this object.
		/// </summary>
		/// <returns>Paragraph list</returns>
		internal override List<Paragraph> GetAllParagraphs(int indentIndex)
		{
			List<Paragraph> newParagraphs = base.GetAllParagraphs(indentIndex);
			// A line break paragraph is added after the base paragraphs only when the header is
			// checked.
			if ((this.Header as DocumentDesignerHeadingStackPanel).Checked == true)
			{
				newParagraphs.Add(DocumentDesigner.GetLineBreakParagraph());
			}
			return newParagraphs;
		}
		#endregion
	}
	#endregion
}
