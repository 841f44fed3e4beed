/*
 * Describes one SharePoint list field used as a condition operand and converts it to and from XML.
 * Resolver keys its source values by FieldInternalName and picks the comparison from the type name
 * in FieldSmartObjectPropertyType. It uses FieldTypeAsString "Lookup" to try the "_Value" key, and
 * reads the before or after value according to BeforeProperty. Parse and ToXElement share one
 * layout: Title, BeforeProperty and IsReadOnly are attributes, and the rest are child elements.
 */
namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
  using System.Xml.Linq;
  public class SharePointField : IXmlParseable
  {
    #region Properties
    public string Title { get; set; }
    public string FieldTitle { get; set; }
    public string FieldTypeAsString { get; set; }
    public string FieldInternalName { get; set; }
    public string SourceId { get; set; }
    public string FieldSmartObjectPropertyType { get; set; }
    public bool BeforeProperty { get; set; }
    public bool IsReadOnly { get; set; }
    #endregion

    #region Constructor
    public SharePointField()
    {

    }

    /// <summary>
    /// SourceId and IsReadOnly keep their defaults, null and false.
    /// </summary>
    public SharePointField(string title, string fieldTitle, string fieldTypeAsString, string fieldInternalName, string entityPropertyName, string fieldSmartObjectPropertyType, bool beforeProperty)
    {
      Title = title;
      FieldTitle = fieldTitle;
      FieldTypeAsString = fieldTypeAsString;
      FieldInternalName = fieldInternalName;
      FieldSmartObjectPropertyType = fieldSmartObjectPropertyType;
      BeforeProperty = beforeProperty;
    }
    #endregion

    #region Methods
    public static SharePointField Parse(XElement element)
    {
      SharePointField sharePointField = new SharePointField();
      // Title, FieldTitle, FieldTypeAsString and FieldInternalName are required. If one is
      // missing, Attribute or Element returns null and the .Value access throws
      // NullReferenceException.
      sharePointField.Title = element.Attribute("Title").Value;
      sharePointField.FieldTitle = element.Element("FieldTitle").Value;
      sharePointField.FieldTypeAsString = element.Element("FieldTypeAsString").Value;
      sharePointField.FieldInternalName = element.Element("FieldInternalName").Value;

      if (element.Element("FieldSmartObjectPropertyType") != null)
      {
        sharePointField.FieldSmartObjectPropertyType = element.Element("FieldSmartObjectPropertyType").Value;
      }

      if (element.Element("SourceId") != null)
      {
        sharePointField.SourceId = element.Element("SourceId").Value;
      }

      if (element.Attribute("IsReadOnly") != null)
      {
        // bool.Parse accepts only true or false text, ignoring case and surrounding whitespace,
        // and throws FormatException on anything else, such as "1".
        sharePointField.IsReadOnly = bool.Parse(element.Attribute("IsReadOnly").Value);
      }

      if (element.Attribute("BeforeProperty") != null)
      {
        sharePointField.BeforeProperty = bool.Parse(element.Attribute("BeforeProperty").Value);
      }
      else
      {
        sharePointField.BeforeProperty = false;
      }

      return sharePointField;
    }

    /// <summary>
    /// Serializes this instance into <see cref="XElement"/>
    /// </summary>
    /// <returns><see cref="XElement"/> equivalent w.r.t <see cref="SharePointField"/></returns>
    public XElement ToXElement()
    {
      // Title must be non-null, because XAttribute rejects a null value with
      // ArgumentNullException.
      XElement element = new XElement("SharePointField");
      XAttribute title = new XAttribute("Title", Title);
      XElement fieldTitle = new XElement("FieldTitle", FieldTitle);
      XElement fieldTypeAsString = new XElement("FieldTypeAsString", FieldTypeAsString);
      XElement fieldInternalName = new XElement("FieldInternalName", FieldInternalName);
      // FieldSmartObjectPropertyType is always written. A null value gives an empty element, which
      // Parse reads back as "" rather than null.
      XElement entityProperty = new XElement("FieldSmartObjectPropertyType", FieldSmartObjectPropertyType);
      XAttribute isBeforeProperty = new XAttribute("BeforeProperty", BeforeProperty);
      XAttribute isReadOnly = new XAttribute("IsReadOnly", IsReadOnly);

      element.Add(title);
      element.Add(fieldTitle);
      element.Add(fieldTypeAsString);
      element.Add(fieldInternalName);
      element.Add(entityProperty);
      element.Add(isBeforeProperty);
      element.Add(isReadOnly);

      // SourceId is written only when it is set, which matches Parse leaving it null when the
      // element is absent.
      if (SourceId != null)
      {
        XElement sourceId = new XElement("SourceId", SourceId);
        element.Add(sourceId);
      }

      return element;
    }
    public string ToXml()
    {
      return this.ToXElement().ToString();
    }

    /// <summary>
    /// Make a copy of <see cref="SharePointField"/>
    /// </summary>
    /// <returns>dumb clone</returns>
    public SharePointField Clone()
    {
      // Copies all eight properties. They are strings and bools, so the copy shares nothing
      // mutable with the original.
      return new SharePointField()
      {
        Title = this.Title,
        FieldTitle = this.FieldTitle,
        FieldTypeAsString = this.FieldTypeAsString,
        FieldInternalName = this.FieldInternalName,
        SourceId = this.SourceId,
        FieldSmartObjectPropertyType = this.FieldSmartObjectPropertyType,
        IsReadOnly = this.IsReadOnly,
        BeforeProperty = this.BeforeProperty
      };
    }
    #endregion

    #region Method Overrides
    public override string ToString()
    {
      return Title;
    }
    #endregion
  }
}
