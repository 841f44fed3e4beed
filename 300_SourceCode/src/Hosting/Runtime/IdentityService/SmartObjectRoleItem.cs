/*
 * Describes a SmartObject call used as a role item: the object, its connection, the method, the
 * result property, the expected identity type and a set of named input values. GetProviderData
 * writes this as an XML string and FromReader parses such a string back. Inputs that are
 * themselves SmartObject items are written and read recursively as nested smartobject elements.
 * RoleItem uses GetProviderData to fill its Data for SmartObject items.
 */
using SourceCode.Hosting.Server.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SourceCode.Hosting.Runtime.IdentityService
{
  public sealed class SmartObjectRoleItem
  {
    /// <summary>
    /// Namespace of the smartobject element and, through the writer's default namespace, of its
    /// inputs and input children. FromDocument looks those children up in this namespace, while
    /// attributes carry no namespace.
    /// </summary>
    private const string NS = "http://schemas.k2.com/roles/smartObjectdefinition";

    public SmartObjectRoleItem()
    {
      // Inputs starts empty. FromDocument fills it with Add, so a repeated input name in the XML
      // throws.
      Inputs = new Dictionary<string, InputValue>();
    }

    public Guid SmartObjectGuid { get; set; }

    public string ConnectionString { get; set; }

    public string SmartObjectName { get; set; }

    public string MethodName { get; set; }

    public string PropertyName { get; set; }

    public IdentityType ExpectedType { get; set; }

    public bool IsListMethod { get; set; }

    public IDictionary<string, InputValue> Inputs
    {
      get;
      internal set;
    }

    public string GetProviderData()
    {
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.OmitXmlDeclaration = true;
      settings.Encoding = Encoding.UTF8;
      StringBuilder sb = new StringBuilder();
      // The writer must be disposed before sb is read, because disposing flushes the buffered XML
      // into it. Omitting the declaration leaves a bare element.
      using (XmlWriter writer = XmlWriter.Create(sb, settings))
      {
        GetProviderData(writer);
      }

      return sb.ToString();
    }

    public static SmartObjectRoleItem FromReader(string providerData)
    {
      // providerData must hold XML in the form written by GetProviderData; a null string makes the
      // StringReader constructor throw.
      using (XmlReader reader = XmlReader.Create(new StringReader(providerData)))
      {
        return SmartObjectRoleItem.FromDocument(XDocument.Load(reader));
      }
    }

    private static SmartObjectRoleItem FromDocument(XDocument document)
    {
      SmartObjectRoleItem item = new SmartObjectRoleItem();
      // All of these attributes are required, because a missing one returns null from Attribute
      // and the Value access then throws. The guid text is in the default Guid format written by
      // GetProviderData, and isListMethod is the True or False text from bool.ToString.
      item.SmartObjectName = document.Root.Attribute(XName.Get("name")).Value;
      item.SmartObjectGuid = new Guid(document.Root.Attribute(XName.Get("guid")).Value);
      item.ConnectionString = document.Root.Attribute(XName.Get("connectionString")).Value;
      item.MethodName = document.Root.Attribute(XName.Get("methodName")).Value;
      item.IsListMethod = bool.Parse(document.Root.Attribute(XName.Get("isListMethod")).Value);
      item.PropertyName = document.Root.Attribute(XName.Get("propertyName")).Value;

      // expectedType is optional and defaults to User. It is written as a number, which Enum.Parse
      // accepts as well as a member name; the same holds for each input's type.
      if (document.Root.Attribute(XName.Get("expectedType")) != null)
      {
        item.ExpectedType = (IdentityType)Enum.Parse(typeof(IdentityType), document.Root.Attribute(XName.Get("expectedType")).Value);
      }
      else
      {
        item.ExpectedType = IdentityType.User;
      }

      // Without an inputs element, the item keeps an empty Inputs dictionary.
      if (document.Root.Element(XName.Get("inputs", SmartObjectRoleItem.NS)) != null)
      {
        foreach (var node in document.Root.Element(XName.Get("inputs", SmartObjectRoleItem.NS)).Elements(XName.Get("input", SmartObjectRoleItem.NS)))
        {
          RoleItemType itemtype = (RoleItemType)Enum.Parse(typeof(RoleItemType), node.Attribute(XName.Get("type")).Value);
          // Input types that match no case below are skipped, so they are dropped on a read.
          switch (itemtype)
          {
            case RoleItemType.SmartObject:
              // The nested smartobject element becomes the root of its own document because
              // FromDocument reads every field from document.Root.
              XDocument child = XDocument.Parse(node.FirstNode.ToString()); // Fixes namespace issues
              item.Inputs.Add(node.Attribute(XName.Get("name")).Value, new InputValue(FromDocument(child)));
              break;

            case RoleItemType.Sid:
            case RoleItemType.DistributionListName:
            case RoleItemType.Domain:
              item.Inputs.Add(node.Attribute(XName.Get("name")).Value, new InputValue(node.Value, itemtype));
              break;

            case RoleItemType.K2Group:
              item.Inputs.Add(node.Attribute(XName.Get("name")).Value, new InputValue(node.Value));
              break;
          }
        }
      }

      return item;
    }

    private void GetProviderData(XmlWriter writer)
    {
      // Writes one smartobject element. It is called for the root item and again for each
      // SmartObject input, so elements nest to any depth.
      writer.WriteStartElement("smartobject", SmartObjectRoleItem.NS);
      writer.WriteAttributeString("name", SmartObjectName);
      writer.WriteAttributeString("guid", SmartObjectGuid.ToString());
      writer.WriteAttributeString("connectionString", ConnectionString);
      writer.WriteAttributeString("methodName", MethodName);
      writer.WriteAttributeString("isListMethod", IsListMethod.ToString());
      writer.WriteAttributeString("propertyName", PropertyName);
      // Enum values are written in their integer form.
      writer.WriteAttributeString("expectedType", ((int)ExpectedType).ToString());
      // No namespace is given, so inputs and input take the default namespace declared on
      // smartobject, which is where FromDocument looks for them.
      writer.WriteStartElement("inputs");
      foreach (KeyValuePair<string, InputValue> kvPair in this.Inputs)
      {
        writer.WriteStartElement("input");
        writer.WriteAttributeString("name", kvPair.Key);
        writer.WriteAttributeString("type", ((int)kvPair.Value.Type).ToString());
        // Types not listed here produce an input element with only its name and type attributes.
        switch (kvPair.Value.Type)
        {
          // The item of a SmartObject input must be a SmartObjectRoleItem, and its element is
          // written inside this input.
          case RoleItemType.SmartObject:
            ((SmartObjectRoleItem)kvPair.Value.Item).GetProviderData(writer);
            break;

          case RoleItemType.K2Group:
          case RoleItemType.Sid:
          case RoleItemType.DistributionListName:
          case RoleItemType.Domain:
            // These items must be strings, and each is written as the element's text.
            writer.WriteString((string)kvPair.Value.Item);
            break;
        }

        writer.WriteEndElement();
      }

      // Closes inputs, then smartobject.
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
  }
}
