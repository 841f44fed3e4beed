/*
 * Hosts a wizard page for building an ordered list of filter lines, each joined to the previous
 * one by And/Or, with optional bracket groupings that span ranges of lines. Initialize starts two
 * asynchronous service calls, one for the available fields and one for the inputs. Their
 * completion handlers restore saved lines, groupings and input values from the object data, and
 * the loader animation stops only after both have cleared their loading flag. Toolbar handlers
 * edit the line stack and the grouping list, then call CheckButtons and RenderGroupings so that
 * the buttons and brackets match the new state. GetResultXml and GetFilterXml serialize the lines
 * back out in two different XML shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.CommonButtonIcons;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
	public partial class FilterControl : UserControl, IPlugin, IDisposable, IDragDrop
	{
		#region Variables


		/// <summary>
		/// Pipe-delimited initialization string. It is sent unchanged to both service calls and
		/// returned by InitData; its segment count decides the read-only loader case and the
		/// dropped item type.
		/// </summary>
		string _extraData = string.Empty;
		/// <summary>
		/// Previously saved XML. Its root is either SOFilters or an element that contains
		/// SOFilters; the completion handlers read Filters, Groupings and Inputs from it.
		/// </summary>
		string _objectData = string.Empty;
		/// <summary>
		/// Root of the fields response, kept for the filter lines through FilterFields; Dispose
		/// sets it back to null.
		/// </summary>
		XElement _filterFields;
		/// <summary>
		/// Groupings in creation order. Every line between a grouping's Start and Stop also holds
		/// that grouping through AddGroup, and both sides must be kept in step when lines or
		/// groupings change.
		/// </summary>
		List<SmartObjectGrouping> _groupings = new List<SmartObjectGrouping>();

		/// <summary>
		/// Cleared once loading has finished or failed. OnActivate and later Loaded events use it
		/// to decide whether Add may be enabled and the loader hidden.
		/// </summary>
		bool _showLoaderAnimation = true;
		string _droppedType = string.Empty;
		/// <summary>
		/// Each of the two service callbacks clears its own flag, and CheckFinishedLoading acts
		/// only when both are false, so the replies may arrive in either order.
		/// </summary>
		bool _isLoadingInputs = false;
		bool _isLoadingFields = false;

		/// <summary>
		/// Null until the inputs reply has been processed without error; GetResultXml writes an
		/// empty Inputs element while it is null.
		/// </summary>
		private List<SmartObjectInput> inputs;

		bool _isDesignTimeValueOptional = true;

		private bool _isDisposed = false;

		bool _loaded = false;

		/// <summary>
		/// Wizard pages passed to OnActivate, used by SetLoadScreenDefaults; it stays null until
		/// activation and is reset by Dispose.
		/// </summary>
		object[] _allPages = null;


		#endregion


		#region Properties

		internal XElement FilterFields
		{
			get
			{
				return _filterFields;
			}
		}



		#endregion


		#region Init

		/// <summary>
		/// Builds the toolbar content and disables the buttons. Move up and move down stay
		/// collapsed, so only the editing and grouping buttons are ever shown.
		/// </summary>
		public FilterControl()
		{
			InitializeComponent();

			AddButton.Content = new IconTextContentControlSmall(new AddIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Add);
			RemoveButton.Content = new IconTextContentControlSmall(new DeleteIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Remove);
			InsertButton.Content = new IconTextContentControlSmall(new AddIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Insert);
			GroupButton.Content = new IconTextContentControlSmall(new GroupIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Group);
			UngroupButton.Content = new IconTextContentControlSmall(new UngroupIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Ungroup);

			AddButton.IsEnabled = RemoveButton.IsEnabled = MoveDownButton.IsEnabled = MoveUpButton.IsEnabled = UngroupButton.IsEnabled = GroupButton.IsEnabled = false;

			MoveUpButton.Visibility = System.Windows.Visibility.Collapsed;
			MoveDownButton.Visibility = System.Windows.Visibility.Collapsed;
			MoveUpSeparator.Visibility = System.Windows.Visibility.Collapsed;
			UngroupSeparator.Visibility = System.Windows.Visibility.Collapsed;

			CheckButtons();
		}




		#endregion

		/// <summary>
		/// Appends a new line at the bottom. The very first line gets its And/Or disabled because
		/// nothing comes before it to join to.
		/// </summary>
		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			SmartObject.SmartObjectFilterLine line = new SmartObject.SmartObjectFilterLine(this);
			if (ItemsStack.Children.Count == 0)
			{
				line.DisableAndOr();
			}
			ItemsStack.Children.Add(line);

			// The layout must be updated before scrolling; otherwise ScrollableHeight would not
			// yet include the new line.
			this.UpdateLayout();

			MainScroller.ScrollToVerticalOffset(MainScroller.ScrollableHeight);

			CheckButtons();

		}

		/// <summary>
		/// Removes every selected line. Any grouping whose Start or Stop is a removed line is
		/// dissolved across its whole span. A grouping in which the removed line is only a middle
		/// line survives without it.
		/// </summary>
		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			List<SmartObject.SmartObjectFilterLine> linesToBeRemoved = new List<SmartObject.SmartObjectFilterLine>();
			foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
			{
				if (line.IsSelected)
				{
					linesToBeRemoved.Add(line);
				}
			}
			// Groupings are dissolved while all lines are still in the stack, because IndexOf on
			// Start and Stop must find them to walk the span.
			foreach (SmartObject.SmartObjectFilterLine line in linesToBeRemoved)
			{
				// The list is iterated over a copy because matching groupings are removed from
				// _groupings inside the loop.
				foreach (var group in _groupings.ToList())
				{
					if (group.Start == line || group.Stop == line)
					{
						int start = ItemsStack.Children.IndexOf(group.Start);
						int stop = ItemsStack.Children.IndexOf(group.Stop);
						for (int y = start; y <= stop; y++)
							((SmartObject.SmartObjectFilterLine)ItemsStack.Children[y]).RemoveGroup(group);
						_groupings.Remove(group);
					}
				}
				line.Dispose();
			}
			// Lines are taken out in a separate pass so that the children collection is never
			// changed while it is being enumerated.
			foreach (var line in linesToBeRemoved)
			{
				ItemsStack.Children.Remove(line);
			}
			linesToBeRemoved.Clear();

			CheckButtons();
			RenderGroupings();
		}

		/// <summary>
		/// Inserts a new line above the first selected line; nothing happens when no line is
		/// selected.
		/// </summary>
		private void InsertButton_Click(object sender, RoutedEventArgs e)
		{
			int linenumber = -1;
			foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
			{
				if (line.IsSelected)
				{
					linenumber = ItemsStack.Children.IndexOf(line);
					break;
				}
			}
			if (linenumber > -1)
			{
				SmartObject.SmartObjectFilterLine newline = new SmartObject.SmartObjectFilterLine(this);
				ItemsStack.Children.Insert(linenumber, newline);

				// At index 0 the former first line moves to index 1 and must now show And/Or,
				// while the new first line must not.
				if (linenumber == 0)
				{
					((SmartObject.SmartObjectFilterLine)ItemsStack.Children[linenumber + 1]).EnableAndOr();
					newline.DisableAndOr();
				}
				else
				{
					// Add new line to groupings where the new line inside start and stop indexes of the grouping settings
					// We have to use the indexes, because the lines might have been scrolled
					foreach (var group in _groupings)
					{
						int groupStart = ItemsStack.Children.IndexOf(group.Start);
						int groupStop = ItemsStack.Children.IndexOf(group.Stop);
						if (groupStart < linenumber && groupStop > linenumber)
						{
							newline.AddGroup(group);
						}
					}
				}
				this.UpdateLayout();

				RenderGroupings();
			}
			CheckButtons();
		}

		/// <summary>
		/// Groups the span from the lowest to the highest selected index, including any unselected
		/// lines in between. At least two distinct lines are needed (stop &gt; start), and
		/// CheckButtons enables this only for a contiguous selection.
		/// </summary>
		private void GroupButton_Click(object sender, RoutedEventArgs e)
		{
			int start = int.MaxValue;
			int stop = 0;

			foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
			{
				if (line.IsSelected)
				{
					int linenumber = ItemsStack.Children.IndexOf(line);
					if (linenumber < start)
					{
						start = linenumber;
					}
					if (linenumber > stop)
					{
						stop = linenumber;
					}
				}
			}

			if (stop > start)
			{
                SmartObject.SmartObjectFilterLine startline = (SmartObject.SmartObjectFilterLine)ItemsStack.Children[start];
                SmartObject.SmartObjectFilterLine stopline = (SmartObject.SmartObjectFilterLine)ItemsStack.Children[stop];
				SmartObjectGrouping groupings = new SmartObjectGrouping(startline, stopline);
				_groupings.Add(groupings);

				for (int y = start; y <= stop; y++)
					((SmartObject.SmartObjectFilterLine)ItemsStack.Children[y]).AddGroup(groupings);
			}
			RenderGroupings();
			CheckButtons();
		}

		/// <summary>
		/// Redraws all brackets from scratch: it clears every line, then draws each grouping over
		/// its current index range and finally gives every line the same group column width.
		/// </summary>
		internal void RenderGroupings()
		{
			foreach (var filter in ItemsStack.Children)
			{
				((SmartObject.SmartObjectFilterLine)filter).ClearRenderedGroupings();
			}
			// For each grouping, the largest GroupRenderCount found on any line in its span is
			// used for the start, middle and end of the bracket, so the whole bracket is drawn at
			// one depth.
			foreach (var grouping in _groupings)
			{
				int groupCount = 0;
				for (int i = ItemsStack.Children.IndexOf(grouping.Start); i <= ItemsStack.Children.IndexOf(grouping.Stop); i++)
				{
					var gr = ((SmartObject.SmartObjectFilterLine)(ItemsStack.Children[i])).GroupRenderCount;
					if (gr > groupCount)
					{
						groupCount = gr;
					}
				}
				grouping.Start.RenderGroupStart(groupCount);
				// Middle lines are those strictly between Start and Stop. A grouping of two
				// adjacent lines draws only a start and an end.
				for (int i = ItemsStack.Children.IndexOf(grouping.Start) + 1; i <= ItemsStack.Children.IndexOf(grouping.Stop) - 1; i++)
					((SmartObject.SmartObjectFilterLine)(ItemsStack.Children[i])).RenderGroupMiddle(groupCount);
				grouping.Stop.RenderGroupEnd(groupCount);
			}

			// Takes the widest group canvas found on any line, skipping NaN, and applies it to all
			// lines and to heading column 1 so that the columns line up. When no width is
			// positive, nothing is changed.
			double sw = 0;
			foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
			{
				if ((!double.IsNaN(line.GroupCanvasWidth)) && line.GroupCanvasWidth > sw)
				{
					sw = line.GroupCanvasWidth;
				}
			}
			if (sw > 0)
			{
				foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
				{
					line.GroupCanvasWidth = sw;
				}
				HeadingGrid.ColumnDefinitions[1].Width = new GridLength(sw);
			}
		}

		/// <summary>
		/// Removes only the grouping whose Start and Stop are exactly the first and last selected
		/// lines; a selection that only partly covers a grouping leaves it alone.
		/// </summary>
		private void UngroupButton_Click(object sender, RoutedEventArgs e)
		{
			int start = int.MaxValue;
			int stop = 0;
			foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
			{
				if (line.IsSelected)
				{
					int linenumber = ItemsStack.Children.IndexOf(line);
					if (linenumber < start)
					{
						start = linenumber;
					}
					if (linenumber > stop)
					{
						stop = linenumber;
					}
				}
			}
			if (start <= stop)
			{
				foreach (var group in _groupings)
				{
					if (group.Start == ((SmartObject.SmartObjectFilterLine)ItemsStack.Children[start]) && group.Stop == ((SmartObject.SmartObjectFilterLine)ItemsStack.Children[stop]))
					{
						_groupings.Remove(group);
						foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
						{
							line.RemoveGroup(group);
						}
						// The loop must end here, because _groupings was changed inside the
						// foreach and the next iteration step would throw.
						break;
					}
				}
			}
			RenderGroupings();
			CheckButtons();
		}

		private void MoveUpButton_Click(object sender, RoutedEventArgs e)
		{

		}

		private void MoveDownButton_Click(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Recomputes the enabled state of every button from the current selection and groupings,
		/// then sets the And/Or column layout. It is called after every edit and selection change.
		/// </summary>
		public void CheckButtons()
		{
			AddButton.IsEnabled = RemoveButton.IsEnabled = InsertButton.IsEnabled = GroupButton.IsEnabled = UngroupButton.IsEnabled = MoveUpButton.IsEnabled = MoveDownButton.IsEnabled = false;

			AddButton.IsEnabled = true;



			int selectedLines = 0;
			bool groupedLine = false;
			bool firstItem = false;
			bool lastItem = false;
			int firstIndex = -1;
			int lastIndex = -1;
			bool justSelected = true;

			foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
			{
				if (line.IsSelected)
				{
					int linenumber = ItemsStack.Children.IndexOf(line);
					if (firstIndex == -1)
					{
						firstIndex = linenumber;
					}
					if (linenumber >= lastIndex)
					{
						lastIndex = linenumber;
					}
					selectedLines++;
					if (selectedLines > 1 && !((ItemsStack.Children[linenumber - 1]) as SmartObject.SmartObjectFilterLine).IsSelected)
					{
						justSelected = false;
					}


				}
				// This is checked for every line, selected or not, so one grouped line anywhere
				// enables Ungroup and blocks moving.
				if (line.IsItemGrouped)
				{
					groupedLine = true;
				}
				if (line == ItemsStack.Children[0] && line.IsSelected)
				{
					firstItem = true;
				}
				if (line == ItemsStack.Children[ItemsStack.Children.Count - 1] && line.IsSelected)
				{
					lastItem = true;
				}
			}

			if (selectedLines > 0)
			{
				RemoveButton.IsEnabled = true;
				InsertButton.IsEnabled = true;
			}


			// For a contiguous multi-line selection: if a grouping spans it exactly, Ungroup is
			// enabled; otherwise Group is enabled.
			if (selectedLines > 1 & justSelected)
			{
				bool alreadyGrouped = true;
				foreach (var group in _groupings)
				{
					if (group.Start == (SmartObject.SmartObjectFilterLine)ItemsStack.Children[firstIndex] && group.Stop == (SmartObject.SmartObjectFilterLine)ItemsStack.Children[lastIndex])
					{
						alreadyGrouped = false;
						UngroupButton.IsEnabled = true;
						break;
					}
				}
				if (alreadyGrouped)
				{
					GroupButton.IsEnabled = true;
				}
			}


			if (groupedLine)
			{
				UngroupButton.IsEnabled = true;
			}

			if (!firstItem && selectedLines == 1 && !groupedLine)
			{
				MoveUpButton.IsEnabled = true;
			}
			if (!lastItem && selectedLines == 1 && !groupedLine)
			{
				MoveDownButton.IsEnabled = true;
			}







			// With two or more lines the And/Or column is shown at 60 units wide. Only the first
			// line is told it is first, presumably so it can hide its operator.
			if (ItemsStack.Children.Count > 1)
			{
				AndOrLabel.Visibility = AndOrSeparator.Visibility = System.Windows.Visibility.Visible;
				HeadingGrid.ColumnDefinitions[2].Width = new GridLength(60);

				int index = 0;
				foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
				{
					if (index == 0)
					{
						line.UpdateColumns(true, true);
					}
					else
					{
						line.UpdateColumns(true, false);
					}
					index++;
				}
			}
			else
			{
				AndOrLabel.Visibility = AndOrSeparator.Visibility = System.Windows.Visibility.Collapsed;
				// With one line or none, the group and And/Or heading columns are collapsed to
				// zero width.
				HeadingGrid.ColumnDefinitions[1].Width = new GridLength(0);
				HeadingGrid.ColumnDefinitions[2].Width = new GridLength(0);
				foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
				{
					line.UpdateColumns(false, false);
				}
			}



		}

		public string InitData
		{
			get { return _extraData; }
		}

		public string PropertyName { get; set; }

		public string PropertyDisplayName { get; set; }

		/// <summary>
		/// Resets the state and starts both service requests. The loader is hidden straight away
		/// when the data string has exactly eight pipe segments and the last one is "read",
		/// ignoring case.
		/// </summary>
		public void Initialize(string xmlData, string objectData)
		{
			AddButton.IsEnabled = false;
			RemoveButton.IsEnabled = false;
			MoveDownButton.IsEnabled = false;
			MoveUpButton.IsEnabled = false;
			GroupButton.IsEnabled = false;
			UngroupButton.IsEnabled = false;

			PropertyName = string.Empty;
			PropertyDisplayName = string.Empty;

			if (xmlData.Split(new char[] { '|' }).Length == 8 && xmlData.Split(new char[] { '|' })[7].ToLower() == "read")
			{
				LoaderAnimation2.Visibility = System.Windows.Visibility.Collapsed;
			}
			LoaderAnimation2.StartAnimation();

			_objectData = objectData;

			_extraData = xmlData;

			_isLoadingFields = true;
			_isLoadingInputs = true;

			try
			{
				Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient broker = Page.GetFrameworkInteropSoapClient();
				broker.GetSmartObjectFieldsCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetSmartObjectFieldsCompletedEventArgs>(client_GetSmartObjectFieldsCompleted);
				broker.GetSmartObjectFieldsAsync(MainApplicationControl.InputData, _extraData);
			}
			catch (Exception ex)
			{
				Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
				// A synchronous failure is passed to the completion handler as a synthetic reply
				// that carries the exception, so the same error path handles it.
				client_GetSmartObjectFieldsCompleted(null, new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetSmartObjectFieldsCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
				DisableButtons();
			}

			try
			{
				Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient broker = Page.GetFrameworkInteropSoapClient();
				broker.GetSmartObjectInputsCompleted += new EventHandler<Sourcecode.WebDesigner.Designer.FrameworkInterop.GetSmartObjectInputsCompletedEventArgs>(client_GetSmartObjectInputsCompleted);
				broker.GetSmartObjectInputsAsync(MainApplicationControl.InputData, _extraData);
			}
			catch (Exception ex)
			{
				Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
				client_GetSmartObjectInputsCompleted(null, new Sourcecode.WebDesigner.Designer.FrameworkInterop.GetSmartObjectInputsCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
			}
		}

		/// <summary>
		/// Builds the list of inputs from the reply and pairs each one with a saved value whose
		/// Name matches. It then clears _isLoadingInputs and checks whether loading has finished.
		/// </summary>
		private void client_GetSmartObjectInputsCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetSmartObjectInputsCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				_showLoaderAnimation = false;

				Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
				DisableButtons();
				return;
			}

			bool error = false;
			XElement root = null;
			if (!string.IsNullOrEmpty(e.Result))
			{
				if (!string.IsNullOrEmpty(_objectData))
				{
					XDocument.Parse(_objectData);
				}
				XDocument inputs = XDocument.Parse(e.Result);
				// The service reports failure as a document whose root is "error" or "Error"; the
				// message text is taken from it by Page.GetErrorMessage.
				if (inputs.Root.Name == "error" || inputs.Root.Name == "Error")
				{
					error = true;
					Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_UnableToLoadSharepointColumsData + "\r\r" + Page.GetErrorMessage(inputs), false);
				}
				else
				{
					root = inputs.Root;
				}
			}
			if (!error)
			{
				XDocument doc = null;
				IEnumerable<XElement> inputValues = null;
				// Saved inputs are looked for under SOFilters/Inputs, with SOFilters either as the
				// root or as a child of the root.
				if (!string.IsNullOrEmpty(_objectData))
				{
					doc = XDocument.Parse(_objectData);
					if (doc.Root.Name.LocalName == "SOFilters" && doc.Root.Element("Inputs") != null)
					{
						inputValues = doc.Root.Element("Inputs").Elements();
					}
					else if (doc.Root.Element("SOFilters") != null && doc.Root.Element("SOFilters").Element("Inputs") != null)
					{
						inputValues = doc.Root.Element("SOFilters").Element("Inputs").Elements();
					}
				}

				inputs = new List<SmartObjectInput>();
				foreach (XElement element in (root != null ? root.Elements() : Enumerable.Empty<XElement>()))
				{
					XElement savedInput = null;
					if (inputValues != null)
					{
						// SingleOrDefault throws if two saved inputs share a name. The saved Value
						// text is itself parsed as an XML element.
						XElement foundInput = inputValues.SingleOrDefault(tmp => tmp.Element("Name").Value == element.Element("Name").Value);
						if (foundInput != null)
						{
							savedInput = XElement.Parse(foundInput.Element("Value").Value);
						}
					}
					SmartObjectInput inputField = new SmartObjectInput { Element = element, Value = savedInput };
					inputs.Add(inputField);

					// PropertyName and PropertyDisplayName take the Name and Title of the first
					// input only.
					if (string.IsNullOrEmpty(PropertyName))
					{
						PropertyName = element.Element("Name").Value;
					}
					if (string.IsNullOrEmpty(PropertyDisplayName))
					{
						PropertyDisplayName = element.Element("Title").Value;
					}
				}
			}
			_isLoadingInputs = false;

			CheckFinishedLoading();
		}

		public string DroppedItemType
		{
			get
			{
				return _droppedType;
			}
		}

		/// <summary>
		/// Handles the fields reply. It stores the fields root, sets the dropped item type and,
		/// when no lines exist yet, rebuilds the lines and groupings from the saved XML. Afterwards
		/// it refreshes the buttons and brackets and clears _isLoadingFields.
		/// </summary>
		private void client_GetSmartObjectFieldsCompleted(object sender, Sourcecode.WebDesigner.Designer.FrameworkInterop.GetSmartObjectFieldsCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				_showLoaderAnimation = false;
				LoaderAnimation2.StopAnimation();

				Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
				DisableButtons();
				return;
			}

			bool error = false;

			if (!string.IsNullOrEmpty(e.Result))
			{
				if (!string.IsNullOrEmpty(_objectData))
				{
					XDocument.Parse(_objectData);
				}
				XDocument fields = XDocument.Parse(e.Result);
				if (fields.Root.Name == "error" || fields.Root.Name == "Error")
				{
					error = true;
					Page.MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_UnableToLoadSharepointColumsData + "\r\r" + Page.GetErrorMessage(fields), false);
				}
				else
				{
					_filterFields = fields.Root;
				}
			}
			if (!error)
			{

				string[] types = _extraData.Split(new char[] { '|' });
				// The dropped type is the sixth pipe segment, and only when the string has exactly
				// six segments.
				if (types.Length == 6)
				{
					_droppedType = types[5];
				}
				else
				{
					_droppedType = string.Empty;
				}

				if (!string.IsNullOrEmpty(_objectData))
				{
					XDocument doc = XDocument.Parse(_objectData);
					IEnumerable<XElement> filters = null;
					IEnumerable<XElement> groupings = null;
					if (doc.Root.Name.LocalName == "SOFilters")
					{
						filters = doc.Root.Element("Filters").Elements();
						groupings = doc.Root.Element("Groupings").Elements();
					}
					else
					{
						filters = doc.Root.Element("SOFilters").Element("Filters").Elements();
						groupings = doc.Root.Element("SOFilters").Element("Groupings").Elements();
					}

					// Restoring only into an empty stack keeps a second reply from adding the
					// saved lines a second time.
					if (ItemsStack.Children.Count == 0)
					{
						foreach (XElement filter in filters)
						{
							SmartObject.SmartObjectFilterLine line = new SmartObject.SmartObjectFilterLine(this, filter);
							ItemsStack.Children.Add(line);
						}
						foreach (XElement grouping in groupings)
						{
							// Saved groupings hold line indexes, as written by GetResultXml; they
							// are turned back into line references here, so Filters must be
							// restored before Groupings.
							int start = int.Parse(grouping.Attribute("startIndex").Value);
							int stop = int.Parse(grouping.Attribute("stopIndex").Value);
                            SmartObject.SmartObjectFilterLine startline = (SmartObject.SmartObjectFilterLine)ItemsStack.Children[start];
                            SmartObject.SmartObjectFilterLine stopline = (SmartObject.SmartObjectFilterLine)ItemsStack.Children[stop];
							SmartObjectGrouping group = new SmartObjectGrouping(startline, stopline);
							for (int y = start; y <= stop; y++)
								((SmartObject.SmartObjectFilterLine)ItemsStack.Children[y]).AddGroup(group);
							_groupings.Add(group);
						}
					}
				}
				CheckButtons();

				RenderGroupings();

			}
			else
			{
				DisableButtons();
			}

			SetLoadScreenDefaults();

			_isLoadingFields = false;
			CheckFinishedLoading();
		}

		/// <summary>
		/// Stops the loader animation once neither request is still pending.
		/// </summary>
		private void CheckFinishedLoading()
		{
			if (!_isLoadingInputs && !_isLoadingFields)
			{
				_showLoaderAnimation = false;
				if (!_isLoadingFields)
				{
					LoaderAnimation2.StopAnimation();
				}
			}
		}

		/// <summary>
		/// Unlike the reset at the top of CheckButtons, this leaves InsertButton untouched.
		/// </summary>
		private void DisableButtons()
		{
			AddButton.IsEnabled = false;
			RemoveButton.IsEnabled = false;
			GroupButton.IsEnabled = false;
			UngroupButton.IsEnabled = false;
			MoveUpButton.IsEnabled = false;
			MoveDownButton.IsEnabled = false;
		}

		public event EventHandler<KeyEventArgs> KeyDown;

		/// <summary>
		/// Returns false on the first line that cannot finish and does not ask any later lines; an
		/// empty list can always finish.
		/// </summary>
		public bool CanFinish(bool showMessage)
		{
			foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
			{
				if (!line.CanFinish(showMessage))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Writes SOFilters with one entry per line in Filters, the current index pairs of each
		/// grouping in Groupings, and the inputs. The grouping indexes are what the fields handler
		/// later reads back.
		/// </summary>
		public string GetResultXml()
		{
			StringBuilder resultXml = new StringBuilder();
			resultXml.Append("<SOFilters>");

			resultXml.Append("<Filters>");
			foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
			{
				resultXml.Append(line.GetXml());
			}
			resultXml.Append("</Filters>");

			resultXml.Append("<Groupings>");
			foreach (SmartObjectGrouping group in _groupings)
			{
				resultXml.Append("<Grouping startIndex=\"" + ItemsStack.Children.IndexOf(group.Start) + "\" stopIndex=\"" + ItemsStack.Children.IndexOf(group.Stop) + "\" />");
			}
			resultXml.Append("</Groupings>");

			resultXml.Append("<Inputs>");
			if (inputs != null)
			{
				// Each input's saved value is passed through the expression builder with the
				// input's Type, and its XML is stored as the text of the Value element.
				var expr = new Expressions.WatermarkExpressionBuilder();

				expr.EnableSimpleExpressions();
				foreach (SmartObjectInput input in inputs)
				{
					string proName = input.Element.Element("Name").Value;
					string SOType = input.Element.Element("SOType").Value;
					string proType = input.Element.Element("Type").Value;
					XElement inputElement = new XElement(XName.Get("Input", string.Empty));
					inputElement.Add(new XElement(XName.Get("Name", string.Empty)) { Value = proName });
					inputElement.Add(new XElement(XName.Get("Type", string.Empty)) { Value = SOType });

					expr.ExpressionType = proType;
					expr.SetValue(input.Value);

					inputElement.Add(new XElement(XName.Get("Value", string.Empty)) { Value = expr.GetXml() });
					resultXml.Append(inputElement.ToString());
				}
			}
			resultXml.Append("</Inputs>");

			resultXml.Append("</SOFilters>");
			return resultXml.ToString();
		}

		/// <summary>
		/// Turns one line's XML into a comparison element named after its lower-cased operator. The
		/// left side is always a property; the right side is a property, an expression field or a
		/// literal value. For notequals it builds equals and wraps it: not &gt; predicate &gt;
		/// equals.
		/// </summary>
		private XElement GetRightExpression(XElement lXml)
		{
			XElement xml = null;
			if (StringComparer.OrdinalIgnoreCase.Equals(lXml.Element("Operator").Value, "notequals"))
			{
				xml = new XElement("equals");
			}
			else
			{
				xml = new XElement(lXml.Element("Operator").Value.ToLower());
			}

			XElement left = new XElement("left");
			XElement leftprop = new XElement("propertyexp");
			leftprop.Add(new XAttribute("name", lXml.Element("Left").Element("Field").Element("Name").Value));
			leftprop.Add(new XAttribute("sotype", lXml.Element("Left").Element("Field").Element("SOType").Value));
			left.Add(leftprop);
			xml.Add(left);
			XElement right = new XElement("right");
			XElement rightprop;
			if (lXml.Element("Right").Element("Field") != null)
			{
				rightprop = new XElement("propertyexp");
				rightprop.Add(new XAttribute("name", lXml.Element("Right").Element("Field").Element("Name").Value));
				rightprop.Add(new XAttribute("sotype", lXml.Element("Right").Element("Field").Element("SOType").Value));
			}
			else if(lXml.Element("Right").Element("ExpressionField") != null)
			{
				rightprop = new XElement("valueexp");
				rightprop.Add(new XAttribute("sotype", lXml.Element("Left").Element("Field").Element("SOType").Value));
				rightprop.Add(new XElement("Split"));
				rightprop.Add(lXml.Element("Right").Element("ExpressionField"));
				rightprop.Add(new XElement("Split"));
			}
			else
			{
				rightprop = new XElement("valueexp");
				// A literal right side takes its sotype from the left field.
				rightprop.Add(new XAttribute("sotype", lXml.Element("Left").Element("Field").Element("SOType").Value));
				rightprop.Value = lXml.Element("Right").Element("Value").Value;
			}
			right.Add(rightprop);
			xml.Add(right);

			if (StringComparer.OrdinalIgnoreCase.Equals(lXml.Element("Operator").Value, "notequals"))
			{
				XElement nXml = new XElement("not");
				XElement predicate = new XElement("predicate");
				predicate.Add(xml);
				nXml.Add(predicate);

				xml = nXml;
			}

			return xml;
		}

		/// <summary>
		/// Folds the lines from left to right: each line that has a LogicOperator wraps everything
		/// built so far as left and its own comparison as right. Example: A, B(and), C(or) gives
		/// or(left: and(left: A, right: B), right: C). A line with no operator replaces whatever
		/// was accumulated.
		/// </summary>
		public XElement GetFilterXml()
		{
			XElement filter = null;

			foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
			{
				XElement lineElement = XElement.Parse(line.GetXml());

				if (!string.IsNullOrEmpty(lineElement.Element("LogicOperator").Value))
				{
					XElement Left = new XElement("left");
					Left.Add(filter);
					filter = new XElement(lineElement.Element("LogicOperator").Value.ToLower());
					filter.Add(Left);

					XElement right = new XElement("right");

					right.Add(GetRightExpression(lineElement));

					filter.Add(right);
				}
				else
				{
					filter = GetRightExpression(lineElement);
				}
			}
			string result = filter == null ? string.Empty : filter.ToString();

			// The result is an Expression element. Its body is the filter serialized as CDATA
			// text, split into separate parts wherever a Split marker sits around an expression
			// field.
			filter = new XElement("Expression");
			filter.Add(new XAttribute("Simple", "True"));
			filter.Add(new XAttribute("Name", string.Empty));
			filter.Add(new XAttribute("ReturnType", "system.string"));
			filter.Add(new XAttribute("RichText", "False"));
			filter.Add(new XAttribute("MailTemplate", "False"));

			if (result.Contains("<Split />"))
			{
				// Pieces containing an ExpressionField are parsed back into real elements; all
				// other pieces, including empty ones, become CDATA Text.
				string[] resultBits = result.Split(new string[] { "<Split />" }, StringSplitOptions.None);

				foreach (var bit in resultBits)
				{
					if (bit.Contains("<ExpressionField"))
					{
						filter.Add(XElement.Parse(bit));
					}
					else
					{
						filter.Add(new XElement("Text", new XCData(bit)));
					}
				}
			}
			else
			{
				filter.Add(new XElement("Text", new XCData(result)));
			}

			return filter;
		}

		public string GetResultDisplayText()
		{
			return string.Empty;
		}

		public int HelpId
		{
			get
			{
				return 10163;
			}
		}

		public string ContextBrowserType
		{
			get
			{
				return "Plugin";
			}
		}

		public bool RequiresContextBrowser
		{
			get
			{
				return true;
			}
		}

		#region IDisposable Members

		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}

		/// <summary>
		/// Disposes every line before clearing the stack and drops the references to pages and
		/// fields; the grouping list is left as it is.
		/// </summary>
		public void Dispose()
		{
			_isDisposed = true;

			_allPages = null;

			foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
			{
				line.Dispose();
			}
			ItemsStack.Children.Clear();

			_filterFields = null;
		}

		#endregion

		/// <summary>
		/// Asks the lines in order and returns the first drop target found, or null.
		/// </summary>
		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			IDragDrop result = null;
			if (result == null)
			{
				foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
				{
					result = line.OnDragOver(dragData, e);
					if (result != null)
					{
						break;
					}
				}
			}
			return result;
		}

		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{
			foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
			{
				line.OnDragLeave(dragdata, e);
			}
		}

		public void OnDrop(object dragData, MouseEventArgs e)
		{

		}

		/// <summary>
		/// A plain click selects only the clicked line. With Ctrl held down, the click toggles the
		/// clicked line and leaves the others as they are. Lines that get deselected recheck their
		/// mouse-over state.
		/// </summary>
		internal void Select(SmartObject.SmartObjectFilterLine smartObjectFilterLine, MouseEventArgs e)
		{
			bool ctrlpressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
			foreach (SmartObject.SmartObjectFilterLine line in ItemsStack.Children)
			{
				if (line != smartObjectFilterLine && !ctrlpressed)
				{
					line.IsSelected = false;
					line.CheckMouseOver(e);
				}
				if (line == smartObjectFilterLine)
				{
					if (line.IsSelected && ctrlpressed)
					{
						line.IsSelected = false;
						line.CheckMouseOver(e);
					}
					else
					{
						line.IsSelected = true;
					}
				}
			}
			CheckButtons();
		}

		#region IPlugin Members


		public bool IsMinMaxButtonEnabled
		{
			get 
			{
				return false;
			}
		}

		public void OnPageSizeMaximized(Size newSize)
		{

		}

		public void OnPageSizeRestored()
		{

		}

		public bool ShowDataFieldsInContextBrowser
		{
			get 
			{
				return true;
			}
		}

		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}
		public bool RequiresUsersSearch
		{
			get { return false; }
		}

		/// <summary>
		/// On the first Loaded event Add stays disabled while loading continues. On later Loaded
		/// events Add is enabled and the loader hidden once loading has finished.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (!_loaded)
			{
				_loaded = true;

				CheckButtons();

				AddButton.IsEnabled = false;

				RenderGroupings();
			}
			else
			{
				if (!_showLoaderAnimation)
				{
					AddButton.IsEnabled = true;
					LoaderAnimation2.Visibility = System.Windows.Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Calls LoadCombos on the first filter options page among the wizard pages; nothing
		/// happens if OnActivate has not yet supplied them.
		/// </summary>
		private void SetLoadScreenDefaults()
		{
			if (_allPages != null)
			{
				foreach (object page in _allPages)
				{
					if (page is SmartObject.SmartObjectFilterOptions)
					{
						(page as SmartObject.SmartObjectFilterOptions).LoadCombos(_allPages);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Stores the pages for SetLoadScreenDefaults and, if loading is already done, enables Add
		/// and stops the loader.
		/// </summary>
		public void OnActivate(object wizardContainer, object parent, object[] allPages)
		{
			_allPages = allPages;

			if (!_showLoaderAnimation)
			{
				AddButton.IsEnabled = true;
				LoaderAnimation2.StopAnimation();
			}
		}

		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
		{

		}

		#endregion

		#region IPlugin Members


		public string GetResultReturnType()
		{
			return string.Empty;
		}

		public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
		{

		}
		#region IPlugin Members


		/// <summary>
		/// Calls the host's callback at once. The argument must be an
		/// OnPluginInitializationCompleted; anything else casts to null and the call throws.
		/// </summary>
		public void NotifyHostWhenInitialized(object onInitializationCompleted)
		{
			var completed = onInitializationCompleted as OnPluginInitializationCompleted;
			completed();
		}

		#endregion
		#endregion

		/// <summary>
		/// Holds a grouping as references to its first and last lines, so it follows those lines
		/// when others are inserted or removed. Index positions are worked out with IndexOf
		/// whenever they are needed.
		/// </summary>
		internal class SmartObjectGrouping
		{
			SmartObject.SmartObjectFilterLine _start;
			SmartObject.SmartObjectFilterLine _stop;
			public SmartObjectGrouping(SmartObject.SmartObjectFilterLine start, SmartObject.SmartObjectFilterLine stop)
			{
				_start = start;
				_stop = stop;
			}
			public SmartObject.SmartObjectFilterLine Start { get { return _start; } }
			public SmartObject.SmartObjectFilterLine Stop { get { return _stop; } }
		}

		/// <summary>
		/// Element is the input description from the service (Name, Title, SOType, Type). Value is
		/// the saved value element, or null when none matched.
		/// </summary>
		class SmartObjectInput
		{
			public XElement Element
			{
				get;
				set;
			}

			public XElement Value
			{
				get;
				set;
			}
		}

		public bool IsDesignTimeValueOptional
		{
			get
			{
				return _isDesignTimeValueOptional;
			}

			set
			{
				_isDesignTimeValueOptional = value;
			}
		}

		/// <summary>
		/// Removes text on Backspace key-up. With no selection and the caret past the start, it
		/// removes the character before the caret: "abc" with the caret at 2 becomes "ac" with the
		/// caret at 1. Otherwise it removes the selected range, which does nothing at position 0
		/// with no selection.
		/// </summary>
		private void Backspace_KeyUp(object sender, KeyEventArgs e)
		{
			TextBox objTextBox = (TextBox)sender;
			if ((e.Key == Key.Back) && (objTextBox.Text.Length > 0))
			{
				int pos = objTextBox.SelectionStart;
				if (objTextBox.SelectionLength == 0 && objTextBox.SelectionStart != 0)
				{
					objTextBox.Text = objTextBox.Text.Remove(pos - 1, 1);
					objTextBox.SelectionStart = pos - 1;
				}
				else
				{
					objTextBox.Text = objTextBox.Text.Remove(pos, objTextBox.SelectionLength);
					objTextBox.SelectionStart = pos;
				}
			}
		}


	}
}
