/*
 * Reads the layout settings for the main area of a process activity designer from one XML element
 * and exposes them as read-only values. The constructor finds one child element per visual part:
 * name and description text, border, buttons, icon, resize areas, drag and line rectangles, the
 * three strips, and several small buttons. It parses each child's attributes into private fields,
 * and the getters return those fields unchanged. Every read dereferences its child and attribute
 * directly. A missing element or attribute, or text that will not parse, therefore makes
 * construction throw rather than produce a partly filled object.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Holds layout values for one designer main area. Only the constructor assigns the fields, and
    /// every other member only reads them, so an instance does not change after it is built.
    /// </summary>
    internal class ProcessActivityDesignerMainAreaLayoutData
    {
        /// <summary>
        /// Placement and text style of the name label, taken from the attributes of the name child
        /// element. The description fields below mirror this set one for one.
        /// </summary>
        private double _nameXOffset;
        private double _nameYOffset;
        private string _nameFontName;
        private double _nameFontSize;
        /// <summary>
        /// Built from an integer OpenType weight, such as 700, rather than from a weight name such
        /// as Bold.
        /// </summary>
        private FontWeight _nameFontWeight;
        /// <summary>
        /// Converted from the fontColor attribute text by ProcessDesigner.GetColor.
        /// </summary>
        private Color _nameFontColor;

        private double _descriptionXOffset;
        private double _descriptionYOffset;
        private string _descriptionFontName;
        private double _descriptionFontSize;
        private FontWeight _descriptionFontWeight;
        private Color _descriptionFontColor;

        /// <summary>
        /// Both values come from the border child element, through its thickness and
        /// roundedCornerRadius attributes.
        /// </summary>
        private double _borderThickness;
        private double _borderRoundedCornerRadius;

        /// <summary>
        /// All five values come from the buttons element. The horizontal one is read from
        /// xOffsetFromRight, while every other x offset in this class is read from an attribute
        /// named xOffset.
        /// </summary>
        private double _buttonsXOffsetFromRight;
        private double _buttonsWidth;
        private double _buttonsHeight;
        private double _buttonsRadius;
        private double _buttonsYOffset;

        /// <summary>
        /// Seven icon values from the icon element. The rotate angle is kept as a plain number like
        /// the sizes.
        /// </summary>
        private double _iconXOffset;
        private double _iconYOffset;
        private double _iconRotateAngle;
        private double _iconWidth;
        private double _iconHeight;
        private double _iconBorderThickness;
        private double _iconBorderRadius;

        /// <summary>
        /// Filled from resizeAreas, whose attribute names differ from these field names:
        /// topBottomSize, leftRightSize and cornerRectangleSize.
        /// </summary>
        private double _resizeAreaTopAndBottomSize;
        private double _resizeAreaLeftAndRightSize;
        private double _resizeAreaCornerSize;

        private double _dragRectangleXOffset;
        private double _dragRectangleYOffset;

        private double _lineRectangleXOffset;
        private double _lineRectangleYOffset;

        /// <summary>
        /// The activity and actions strips each have a height and a radius. The events strip has
        /// only a radius, because its element supplies no height attribute.
        /// </summary>
        private double _activityStripHeight;
        private double _activityStripRadius;

        private double _eventsStripRadius;

        private double _actionsStripHeight;
        private double _actionsStripRadius;

        /// <summary>
        /// Each of these pairs comes from the xOffset and yOffset attributes of its own element:
        /// rotateButton, showToolbarButton, showActionsButton, showEventsButton and
        /// showExpandedButton.
        /// </summary>
        private double _rotateButtonXOffset;
        private double _rotateButtonYOffset;

        private double _showToolbarButtonXOffset;
        private double _showToolbarButtonYOffset;

        private double _showActionsButtonXOffset;
        private double _showActionsButtonYOffset;

        private double _showEventsButtonXOffset;
        private double _showEventsButtonYOffset;

        private double _showExpandedButtonXOffset;
        private double _showExpandedButtonYOffset;

        private double _selectionIndicatorWidth;
        private Color _selectionColor;

        /// <summary>
        /// Expects node to be the element whose direct children are name, description, border,
        /// buttons, icon, resizeAreas, dragRectangle, lineRectangle, activityStrip, eventsStrip,
        /// actionsStrip and the five button elements. SelectSingleNode with a bare name matches
        /// only direct children with that exact, case-sensitive name, and it takes the first in
        /// document order when there are duplicates. If a child is absent, SelectSingleNode returns
        /// null and the .Attributes access throws NullReferenceException. If an attribute is
        /// absent, GetNamedItem returns null and .InnerText throws the same way.
        /// </summary>
        internal ProcessActivityDesignerMainAreaLayoutData(XmlNode node)
        {
            // Dimensions
            XmlNode nameNode = node.SelectSingleNode("name");
            // double.Parse uses the invariant culture here. For example, "1.5" parses as 1.5
            // whatever the decimal separator of the culture that runs the designer, so the XML
            // numbers must use a point as the decimal separator.
            _nameXOffset = double.Parse(nameNode.Attributes.GetNamedItem("xOffset").InnerText, CultureInfo.InvariantCulture);
            // Offsets are stored exactly as parsed, with no scaling or clamping. For example,
            // yOffset="-3" reaches callers as -3.0.
            _nameYOffset = double.Parse(nameNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);
            // The font name is kept as raw attribute text, and nothing here checks that such a
            // font is installed.
            _nameFontName = nameNode.Attributes.GetNamedItem("fontName").InnerText;
            // Text that is not a number, for example fontSize="large", makes double.Parse throw
            // FormatException and aborts the whole constructor.
            _nameFontSize = double.Parse(nameNode.Attributes.GetNamedItem("fontSize").InnerText, CultureInfo.InvariantCulture);
            // int.Parse accepts only whole numbers here, so "700" works but "700.0" throws
            // FormatException. FromOpenTypeWeight then accepts 1 through 999 and throws
            // ArgumentOutOfRangeException outside that range. A value of 700 gives the same weight
            // as FontWeights.Bold.
            _nameFontWeight = FontWeight.FromOpenTypeWeight(int.Parse(nameNode.Attributes.GetNamedItem("fontWeight").InnerText));
            _nameFontColor = ProcessDesigner.GetColor(nameNode.Attributes.GetNamedItem("fontColor").InnerText);

            // The description element is read with the same six attributes and the same parsing as
            // the name element, so the failure cases above apply to it equally.
            XmlNode descriptionNode = node.SelectSingleNode("description");
            _descriptionXOffset = double.Parse(descriptionNode.Attributes.GetNamedItem("xOffset").InnerText, CultureInfo.InvariantCulture);
            _descriptionYOffset = double.Parse(descriptionNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);
            _descriptionFontName = descriptionNode.Attributes.GetNamedItem("fontName").InnerText;
            _descriptionFontSize = double.Parse(descriptionNode.Attributes.GetNamedItem("fontSize").InnerText, CultureInfo.InvariantCulture);
            _descriptionFontWeight = FontWeight.FromOpenTypeWeight(int.Parse(descriptionNode.Attributes.GetNamedItem("fontWeight").InnerText));
            _descriptionFontColor = ProcessDesigner.GetColor(descriptionNode.Attributes.GetNamedItem("fontColor").InnerText);

            // The element lookups are independent of each other. Their order only decides which
            // missing element is reported first when several are absent.
            XmlNode borderNode = node.SelectSingleNode("border");
            _borderThickness = double.Parse(borderNode.Attributes.GetNamedItem("thickness").InnerText, CultureInfo.InvariantCulture);
            _borderRoundedCornerRadius = double.Parse(borderNode.Attributes.GetNamedItem("roundedCornerRadius").InnerText, CultureInfo.InvariantCulture);

            // The local is called buttonNode, but the element it looks up is named buttons.
            XmlNode buttonNode = node.SelectSingleNode("buttons");
            _buttonsXOffsetFromRight = double.Parse(buttonNode.Attributes.GetNamedItem("xOffsetFromRight").InnerText, CultureInfo.InvariantCulture);
            _buttonsWidth = double.Parse(buttonNode.Attributes.GetNamedItem("width").InnerText, CultureInfo.InvariantCulture);
            _buttonsHeight = double.Parse(buttonNode.Attributes.GetNamedItem("height").InnerText, CultureInfo.InvariantCulture);
            _buttonsRadius = double.Parse(buttonNode.Attributes.GetNamedItem("radius").InnerText, CultureInfo.InvariantCulture);
            _buttonsYOffset = double.Parse(buttonNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);

            // The icon element must carry all seven attributes, including borderThickness and
            // borderRadius, even when no icon border is wanted.
            XmlNode iconNode = node.SelectSingleNode("icon");
            _iconXOffset = double.Parse(iconNode.Attributes.GetNamedItem("xOffset").InnerText, CultureInfo.InvariantCulture);
            _iconYOffset = double.Parse(iconNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);
            // The angle is not normalised. For example, rotateAngle="450" is stored as 450.0, not
            // 90.0, so callers receive whatever range the XML uses.
            _iconRotateAngle = double.Parse(iconNode.Attributes.GetNamedItem("rotateAngle").InnerText, CultureInfo.InvariantCulture);
            _iconWidth = double.Parse(iconNode.Attributes.GetNamedItem("width").InnerText, CultureInfo.InvariantCulture);
            _iconHeight = double.Parse(iconNode.Attributes.GetNamedItem("height").InnerText, CultureInfo.InvariantCulture);
            _iconBorderThickness = double.Parse(iconNode.Attributes.GetNamedItem("borderThickness").InnerText, CultureInfo.InvariantCulture);
            _iconBorderRadius = double.Parse(iconNode.Attributes.GetNamedItem("borderRadius").InnerText, CultureInfo.InvariantCulture);

            // The corner size is read first here, although it is declared last among the resize
            // fields. Each parse stands alone, so the order has no effect on the values.
            XmlNode resizeAreasNode = node.SelectSingleNode("resizeAreas");
            _resizeAreaCornerSize = double.Parse(resizeAreasNode.Attributes.GetNamedItem("cornerRectangleSize").InnerText, CultureInfo.InvariantCulture);
            _resizeAreaLeftAndRightSize = double.Parse(resizeAreasNode.Attributes.GetNamedItem("leftRightSize").InnerText, CultureInfo.InvariantCulture);
            _resizeAreaTopAndBottomSize = double.Parse(resizeAreasNode.Attributes.GetNamedItem("topBottomSize").InnerText, CultureInfo.InvariantCulture);

            // Only xOffset and yOffset are read for the drag and line rectangles. Their sizes are
            // not part of this element.
            XmlNode dragRectangleNode = node.SelectSingleNode("dragRectangle");
            _dragRectangleXOffset = double.Parse(dragRectangleNode.Attributes.GetNamedItem("xOffset").InnerText, CultureInfo.InvariantCulture);
            _dragRectangleYOffset = double.Parse(dragRectangleNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);

            XmlNode lineRectangleNode = node.SelectSingleNode("lineRectangle");
            _lineRectangleXOffset = double.Parse(lineRectangleNode.Attributes.GetNamedItem("xOffset").InnerText, CultureInfo.InvariantCulture);
            _lineRectangleYOffset = double.Parse(lineRectangleNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);

            XmlNode activityStripNode = node.SelectSingleNode("activityStrip");
            _activityStripHeight = double.Parse(activityStripNode.Attributes.GetNamedItem("height").InnerText, CultureInfo.InvariantCulture);
            _activityStripRadius = double.Parse(activityStripNode.Attributes.GetNamedItem("radius").InnerText, CultureInfo.InvariantCulture);

            // Only the radius attribute is read, and any height attribute on eventsStrip is
            // ignored.
            XmlNode eventsStripNode = node.SelectSingleNode("eventsStrip");
            _eventsStripRadius = double.Parse(eventsStripNode.Attributes.GetNamedItem("radius").InnerText, CultureInfo.InvariantCulture);

            XmlNode actionsStripNode = node.SelectSingleNode("actionsStrip");
            _actionsStripHeight = double.Parse(actionsStripNode.Attributes.GetNamedItem("height").InnerText, CultureInfo.InvariantCulture);
            _actionsStripRadius = double.Parse(actionsStripNode.Attributes.GetNamedItem("radius").InnerText, CultureInfo.InvariantCulture);

            // The remaining five elements each contribute just one xOffset and yOffset pair,
            // parsed the same way as every other number in this constructor.
            XmlNode rotateButtonNode = node.SelectSingleNode("rotateButton");
            _rotateButtonXOffset = double.Parse(rotateButtonNode.Attributes.GetNamedItem("xOffset").InnerText, CultureInfo.InvariantCulture);
            _rotateButtonYOffset = double.Parse(rotateButtonNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);

            XmlNode showToolbarButtonNode = node.SelectSingleNode("showToolbarButton");
            _showToolbarButtonXOffset = double.Parse(showToolbarButtonNode.Attributes.GetNamedItem("xOffset").InnerText, CultureInfo.InvariantCulture);
            _showToolbarButtonYOffset = double.Parse(showToolbarButtonNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);

            XmlNode showActionsButtonNode = node.SelectSingleNode("showActionsButton");
            _showActionsButtonXOffset = double.Parse(showActionsButtonNode.Attributes.GetNamedItem("xOffset").InnerText, CultureInfo.InvariantCulture);
            _showActionsButtonYOffset = double.Parse(showActionsButtonNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);

            XmlNode showEventsButtonNode = node.SelectSingleNode("showEventsButton");
            _showEventsButtonXOffset = double.Parse(showEventsButtonNode.Attributes.GetNamedItem("xOffset").InnerText, CultureInfo.InvariantCulture);
            _showEventsButtonYOffset = double.Parse(showEventsButtonNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);

            XmlNode showExpandedButtonNode = node.SelectSingleNode("showExpandedButton");
            _showExpandedButtonXOffset = double.Parse(showExpandedButtonNode.Attributes.GetNamedItem("xOffset").InnerText, CultureInfo.InvariantCulture);
            _showExpandedButtonYOffset = double.Parse(showExpandedButtonNode.Attributes.GetNamedItem("yOffset").InnerText, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The border getters return the parsed values unchanged. For example,
        /// roundedCornerRadius="4" yields 4.0.
        /// </summary>
        internal double BorderRoundedCornerRadius
        {
            get { return _borderRoundedCornerRadius; }
        }

        internal double BorderThickness
        {
            get { return _borderThickness; }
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

        /// <summary>
        /// The description getters mirror the name getters above, each returning its field exactly
        /// as the constructor parsed it.
        /// </summary>
        internal Color DescriptionFontColor
        {
            get { return _descriptionFontColor; }
        }

        internal string DescriptionFontName
        {
            get { return _descriptionFontName; }
        }

        internal double DescriptionFontSize
        {
            get { return _descriptionFontSize; }
        }

        internal FontWeight DescriptionFontWeight
        {
            get { return _descriptionFontWeight; }
        }

        internal double DescriptionXOffset
        {
            get { return _descriptionXOffset; }
        }

        internal double DescriptionYOffset
        {
            get { return _descriptionYOffset; }
        }

        /// <summary>
        /// Returns the value read from the xOffsetFromRight attribute of the buttons element. It is
        /// not derived from any other offset in this class.
        /// </summary>
        internal double ButtonsXOffsetFromRight
        {
            get { return _buttonsXOffsetFromRight; }
        }

        internal double ButtonsWidth
        {
            get { return _buttonsWidth; }
        }

        internal double ButtonsHeight
        {
            get { return _buttonsHeight; }
        }

        internal double ButtonsRadius
        {
            get { return _buttonsRadius; }
        }

        internal double ButtonsYOffset
        {
            get { return _buttonsYOffset; }
        }

        internal double LineRectangleXOffset
        {
            get { return _lineRectangleXOffset; }
        }

        internal double LineRectangleYOffset
        {
            get { return _lineRectangleYOffset; }
        }

        internal double DragRectangleXOffset
        {
            get { return _dragRectangleXOffset; }
        }

        internal double DragRectangleYOffset
        {
            get { return _dragRectangleYOffset; }
        }

        /// <summary>
        /// The three resize sizes map from cornerRectangleSize, topBottomSize and leftRightSize
        /// respectively, the attribute names used in the XML.
        /// </summary>
        internal double ResizeAreaCornerSize
        {
            get { return _resizeAreaCornerSize; }
        }

        internal double ResizeAreaTopAndBottomSize
        {
            get { return _resizeAreaTopAndBottomSize; }
        }

        internal double ResizeAreaLeftAndRightSize
        {
            get { return _resizeAreaLeftAndRightSize; }
        }

        internal double IconXOffset
        {
            get { return _iconXOffset; }
        }

        internal double IconYOffset
        {
            get { return _iconYOffset; }
        }

        /// <summary>
        /// Returns the angle as written in the XML, without wrapping into any range.
        /// </summary>
        internal double IconRotateAngle
        {
            get { return _iconRotateAngle; }
        }

        internal double IconWidth
        {
            get { return _iconWidth; }
        }

        internal double IconHeight
        {
            get { return _iconHeight; }
        }

        internal double IconBorderThickness
        {
            get { return _iconBorderThickness; }
        }

        internal double IconBorderRadius
        {
            get { return _iconBorderRadius; }
        }

        internal double ActivityStripHeight
        {
            get { return _activityStripHeight; }
        }

        internal double ActivityStripRadius
        {
            get { return _activityStripRadius; }
        }

        /// <summary>
        /// This is the only events strip value, because the constructor reads no height for that
        /// strip.
        /// </summary>
        internal double EventsStripRadius
        {
            get { return _eventsStripRadius; }
        }

        /// <summary>
        /// The actions strip height and radius come from the height and radius attributes of
        /// actionsStrip.
        /// </summary>
        internal double ActionsStripHeight
        {
            get { return _actionsStripHeight; }
        }

        internal double ActionsStripRadius
        {
            get { return _actionsStripRadius; }
        }

        /// <summary>
        /// The rotate button and show button getters each return one coordinate from the matching
        /// element's xOffset or yOffset attribute.
        /// </summary>
        internal double RotateButtonXOffset
        {
            get { return _rotateButtonXOffset; }
        }

        internal double RotateButtonYOffset
        {
            get { return _rotateButtonYOffset; }
        }

        internal double ShowToolbarButtonXOffset
        {
            get { return _showToolbarButtonXOffset; }
        }

        internal double ShowToolbarButtonYOffset
        {
            get { return _showToolbarButtonYOffset; }
        }

        internal double ShowActionsButtonXOffset
        {
            get { return _showActionsButtonXOffset; }
        }

        internal double ShowActionsButtonYOffset
        {
            get { return _showActionsButtonYOffset; }
        }

        internal double ShowEventsButtonXOffset
        {
            get { return _showEventsButtonXOffset; }
        }

        internal double ShowEventsButtonYOffset
        {
            get { return _showEventsButtonYOffset; }
        }

        internal double ShowExpandedButtonXOffset
        {
            get { return _showExpandedButtonXOffset; }
        }

        internal double ShowExpandedButtonYOffset
        {
            get { return _showExpandedButtonYOffset; }
        }

        internal Color SelectionColor
        {
            get { return _selectionColor; }
        }

        internal double SelectionIndicatorWidth
        {
            get { return _selectionIndicatorWidth; }
        }
    }
}
