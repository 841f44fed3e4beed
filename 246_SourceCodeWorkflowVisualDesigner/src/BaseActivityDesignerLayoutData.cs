/*
 * Loads the sizes, offsets, fonts and default colors used to draw a process activity designer from
 * the XML text in ProcessDesignerResources.ProcessDesignerActivityLayoutData. The public layout
 * class parses the root element's attributes itself. It hands the "mainArea" and "event" child
 * elements to nested layout classes, and turns each child of "defaultColors" into a Color with
 * ProcessDesigner.GetColor. All values are read once, in the constructors, and then exposed
 * through read-only properties. Dispose only releases the two nested layout objects.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Windows;
using System.Windows.Media;


namespace SourceCode.Workflow.VisualDesigners
{
	#region ProcessActivityDesignerEventLayoutData

	/// <summary>
	/// Holds the layout for the event strip: its own height and offsets, plus values from the child
	/// elements name, runWizardButton, selectionIndicator and prettyDivider. Every element and
	/// attribute read here must be present, because GetNamedItem or SelectSingleNode returns null
	/// for a missing one and the following member access then throws.
	/// </summary>
	class ProcessActivityDesignerEventLayoutData
	{
		double _nameXOffset;
		double _nameYOffset;
		string _nameFontName;
		double _nameFontSize;
		FontWeight _nameFontWeight;
		Color _nameFontColor;
		double _height;
		double _xOffset;
		double _yOffset;
		double _runWizardButtonXOffsetFromRight;
		double _runWizardButtonYOffset;
		double _selectionIndicatorThickness;
		Color _selectionColor;
		double _selectionYOffset;
		double _selectionHeight;
		double _prettyDividerYOffset;


		internal ProcessActivityDesignerEventLayoutData(XmlNode node)
		{
			// Numbers are parsed with the invariant culture, so "12.5" means twelve and a half
			// whatever the user's regional settings are.
			_height = Double.Parse(node.Attributes.GetNamedItem("height").InnerText, CultureInfo.InvariantCulture);
			_xOffset = Double.Parse(node.Attributes.GetNamedItem("xOffset").InnerText, CultureInfo.InvariantCulture);
			_yOffset = Double.Parse(node.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);

			XmlNode nameNode = node.SelectSingleNode("name");
			_nameXOffset = Double.Parse(nameNode.Attributes.GetNamedItem("xOffset").InnerText, CultureInfo.InvariantCulture);
			_nameYOffset = Double.Parse(nameNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);
			_nameFontName = nameNode.Attributes.GetNamedItem("fontName").InnerText;
			_nameFontSize = Double.Parse(nameNode.Attributes.GetNamedItem("fontSize").InnerText, CultureInfo.InvariantCulture);
			// The weight is an OpenType number that FromOpenTypeWeight maps to a FontWeight; for
			// example 400 gives Normal and 700 gives Bold.
			_nameFontWeight = FontWeight.FromOpenTypeWeight(Int32.Parse(nameNode.Attributes.GetNamedItem("fontWeight").InnerText));
			// The colour text is converted by ProcessDesigner.GetColor, the same helper used for
			// every colour in this file.
			_nameFontColor = ProcessDesigner.GetColor(nameNode.Attributes.GetNamedItem("fontColor").InnerText);

			XmlNode runWizardNode = node.SelectSingleNode("runWizardButton");
			// This offset is stored as read; the code here does no arithmetic with it.
			_runWizardButtonXOffsetFromRight = Double.Parse(runWizardNode.Attributes.GetNamedItem("xOffsetFromRight").InnerText, CultureInfo.InvariantCulture);
			_runWizardButtonYOffset = Double.Parse(runWizardNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);

			XmlNode selectionIndicatorNode = node.SelectSingleNode("selectionIndicator");
			_selectionIndicatorThickness = Double.Parse(selectionIndicatorNode.Attributes.GetNamedItem("thickness").InnerText, CultureInfo.InvariantCulture);
			_selectionHeight = Double.Parse(selectionIndicatorNode.Attributes.GetNamedItem("height").InnerText, CultureInfo.InvariantCulture);
			_selectionYOffset = Double.Parse(selectionIndicatorNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);
			_selectionColor = ProcessDesigner.GetColor(selectionIndicatorNode.Attributes.GetNamedItem("color").InnerText);

			XmlNode prettyDividerNode = node.SelectSingleNode("prettyDivider");
			_prettyDividerYOffset = Double.Parse(prettyDividerNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);
		}

		#region properties

		internal double PrettyDividerYOffset
		{
			get { return _prettyDividerYOffset; }
		}


		internal Color SelectionColor
		{
			get { return _selectionColor; }
		}

		internal double SelectionIndicatorThickness
		{
			get { return _selectionIndicatorThickness; }
		}

		internal double SelectionHeight
		{
			get { return _selectionHeight; }
		}

		internal double SelectionYOffset
		{
			get { return _selectionYOffset; }
		}

		internal double RunWizardXOffsetFromRight
		{
			get { return _runWizardButtonXOffsetFromRight; }
		}

		internal double RunWizardYOffset
		{
			get { return _runWizardButtonYOffset; }
		}

		internal double XOffset
		{
			get { return _xOffset; }
		}

		internal double YOffset
		{
			get { return _yOffset; }
		}

		internal double Height
		{
			get { return _height; }
		}


		internal Color NameFontColor
		{
			get { return _nameFontColor; }
		}

		internal string NameFontName
		{
			get { return _nameFontName; }
		}

		internal double NameFontSize
		{
			get { return _nameFontSize; }
		}

		internal FontWeight NameFontWeight
		{
			get { return _nameFontWeight; }
		}

		internal double NameXOffset
		{
			get { return _nameXOffset; }
		}

		internal double NameYOffset
		{
			get { return _nameYOffset; }
		}
		#endregion
	}

	#endregion

	/// <summary>
	/// LayoutData class for the <see cref="ProcessActivityDesigner"/>
	/// </summary>
	public class ProcessActivityDesignerLayoutData : IDisposable
	{
		#region Fields

		/* note: _defaultWidth and _defaultHeight are for the ProcessActivityDesigner when it is placed in the ProcessDesigner drawing canvas.
		 * Not to be confused with the default width and height for the ProcessDesigner in design mode, etc. */
		double _defaultWidth;
		double _defaultHeight;
		double _minimumHeight;
		double _minimumWidth;
		double _mainAreaXOffset;
		double _mainAreaYOffset;
		/// <summary>
		/// Built from the "mainArea" and "event" child elements in the constructor, and set to null
		/// by Dispose(true).
		/// </summary>
		ProcessActivityDesignerMainAreaLayoutData _mainAreaLayoutData;
		ProcessActivityDesignerEventLayoutData _eventLayoutData;
		Color _defaultActivityColor;
		Color _defaultLineColor;
		Color _defaultActivityButtonsColor;
		Color _defaultActivitySelectionColor;

		/// <summary>
		/// Set by both Dispose and the finalizer, so cleanup runs at most once from Dispose.
		/// </summary>
		bool _isDisposed;

		#endregion

		/// <summary>
		/// Constructor. Initializes all layout data fields.
		/// </summary>
		public ProcessActivityDesignerLayoutData()
		{
			// clone the XML string so that we don't accidentally manipulate the string that represents our layout data
			XmlDocument xmlDoc = new XmlDocument();
			// A malformed resource makes LoadXml throw an XmlException, and no layout object is
			// created.
			xmlDoc.LoadXml(ProcessDesignerResources.ProcessDesignerActivityLayoutData);

			XmlNode xmlNode = xmlDoc.DocumentElement;
			// These attributes sit on the document element itself, unlike the colours below, which
			// come from child elements.
			_defaultWidth = Double.Parse(xmlNode.Attributes.GetNamedItem("defaultWidth").InnerText, CultureInfo.InvariantCulture);
			_defaultHeight = Double.Parse(xmlNode.Attributes.GetNamedItem("defaultHeight").InnerText, CultureInfo.InvariantCulture);
			_minimumHeight = Double.Parse(xmlNode.Attributes.GetNamedItem("minimumHeight").InnerText, CultureInfo.InvariantCulture);
			_minimumWidth = Double.Parse(xmlNode.Attributes.GetNamedItem("minimumWidth").InnerText, CultureInfo.InvariantCulture);
			_mainAreaXOffset = Double.Parse(xmlNode.Attributes.GetNamedItem("mainAreaXOffset").InnerText, CultureInfo.InvariantCulture);
			_mainAreaYOffset = Double.Parse(xmlNode.Attributes.GetNamedItem("mainAreaYOffset").InnerText, CultureInfo.InvariantCulture);
			// SelectSingleNode takes relative XPath, so only direct children of the root named
			// "mainArea" and "event" are found.
			_mainAreaLayoutData = new ProcessActivityDesignerMainAreaLayoutData(xmlNode.SelectSingleNode("mainArea"));
			_eventLayoutData = new ProcessActivityDesignerEventLayoutData(xmlNode.SelectSingleNode("event"));


			#region default colors

			// The xmlNode variable is reused here and now points at "defaultColors". Every read
			// from the root element must therefore come before this line.
			xmlNode = xmlNode.SelectSingleNode("defaultColors");

			XmlNode childNode = xmlNode.SelectSingleNode("activity");
			_defaultActivityColor = ProcessDesigner.GetColor(childNode.Attributes.GetNamedItem("color").InnerText);

			childNode = xmlNode.SelectSingleNode("line");
			_defaultLineColor = ProcessDesigner.GetColor(childNode.Attributes.GetNamedItem("color").InnerText);

			childNode = xmlNode.SelectSingleNode("activityButtons");
			_defaultActivityButtonsColor = ProcessDesigner.GetColor(childNode.Attributes.GetNamedItem("color").InnerText);

			childNode = xmlNode.SelectSingleNode("activitySelectionColor");
			_defaultActivitySelectionColor = ProcessDesigner.GetColor(childNode.Attributes.GetNamedItem("color").InnerText);

			#endregion
		}


		#region public properties
		public double DefaultWidth
		{
			get { return _defaultWidth; }
		}

		public double DefaultHeight
		{
			get { return _defaultHeight; }
		}

		public double MinimumHeight
		{
			get { return _minimumHeight; }
		}

		public double MinimumWidth
		{
			get { return _minimumWidth; }
		}

		public double MainAreaXOffset
		{
			get { return _mainAreaXOffset; }
		}

		public double MainAreaYOffset
		{
			get { return _mainAreaYOffset; }
		}

		/// <summary>
		/// Returns null once Dispose has run; callers that keep the layout data after disposal must
		/// allow for that.
		/// </summary>
		internal ProcessActivityDesignerMainAreaLayoutData MainAreaLayoutData
		{
			get { return _mainAreaLayoutData; }
		}

		internal ProcessActivityDesignerEventLayoutData EventLayoutData
		{
			get { return _eventLayoutData; }
		}

		public Color DefaultActivityColor
		{
			get { return _defaultActivityColor; }
		}

		public Color DefaultLineColor
		{
			get { return _defaultLineColor; }
		}

		public Color DefaultActivityButtonsColor
		{
			get { return _defaultActivityButtonsColor; }
		}

		public Color DefaultActivitySelectionColor
		{
			get { return _defaultActivitySelectionColor; }
		}
		#endregion

		/// <summary>
		/// Dispose(false) clears nothing, because the fields are only reset when disposing is true;
		/// the finalizer mainly records the disposed state.
		/// </summary>
		~ProcessActivityDesignerLayoutData()
		{
			Dispose(false);
			_isDisposed = true;
		}

		#region IDisposable Members

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Makes repeated calls to Dispose harmless; later calls return at once.
			if (_isDisposed)
			{
				return;
			}

			Dispose(true);
			// The managed cleanup has already been done, so the finalizer is suppressed and the
			// object is not queued for finalization.
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// The disposing argument is true only when called from Dispose and false when called from
		/// the finalizer. Only the two nested layout references are cleared. The double and Color
		/// properties keep returning their parsed values after disposal. Derived classes can
		/// override this method to release their own state.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_mainAreaLayoutData = null;
				_eventLayoutData = null;
			}
		}

		
		/// <summary>
		/// True after Dispose or the finalizer has run; the other properties do not check it.
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}
		#endregion
	}
}
