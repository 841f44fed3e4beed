/*
 * Flattens category objects from the categories client into simple settable rows, and reads a
 * category ID out of an XML fragment. Convert copies fields one by one, takes DisplayName from the
 * metadata, and reduces the child list to a HasChildren flag. The GetEnumerable overloads pass a
 * manager's or explorer's categories through Convert lazily.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Categories.Client
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Xml.Linq;
  using System.Xml.XPath;
  using SourceCode.Categories.Client;
  using SourceCode.SmartObjects.Services.K2Management.Extensions;

  public class Category
  {
    public int CategoryId { get; set; }

    public Guid CategoryGuid { get; set; }

    public string DisplayName { get; set; }

    public bool HasChildren { get; set; }

    public string Name { get; set; }

    public int ParentCategoryId { get; set; }

    public string Path { get; set; }

    internal static Category Convert(SourceCode.Categories.Client.Category value) =>
      new Category
      {
        CategoryId = value.Id,
        CategoryGuid = value.Guid,
        Name = value.Name,
        DisplayName = value.Metadata.DisplayName,
        ParentCategoryId = value.ParentCatId,
        HasChildren = value.ChildCategoryIds.Any(),
        Path = value.Path,
      };

    /// <summary>
    /// Only the first field of the first object is read. Empty input, a missing path, a field not
    /// named CategoryId, or non-integer text all give -1. Malformed XML throws from Parse, and so
    /// does a field with no value element. For example, a field named CategoryId with value 12
    /// yields 12.
    /// </summary>
    internal static int GetCategoryId(string categoryXml)
    {
      if (!string.IsNullOrEmpty(categoryXml))
      {
        var element = XDocument.Parse(categoryXml).XPathSelectElement("collection/object/fields/field");
        if (element != null)
        {
          var attribute = element.Attribute("name");
          if (attribute != null && attribute.Value == "CategoryId" && int.TryParse(element.Element("value").Value, out var id))
          {
            return id;
          }
        }
      }

      return -1;
    }

    /// <summary>
    /// OfType keeps only the items that are client Category objects and skips everything else.
    /// </summary>
    internal static IEnumerable<Category> GetEnumerable(CategoryManager categoryManager) => GetEnumerable(categoryManager.Categories.OfType<SourceCode.Categories.Client.Category>());

    internal static IEnumerable<Category> GetEnumerable(CategoryExplorer categoryExplorer) => GetEnumerable(categoryExplorer.Categories.OfType<SourceCode.Categories.Client.Category>());

    internal static IEnumerable<Category> GetEnumerable(IEnumerable<SourceCode.Categories.Client.Category> values)
    {
      foreach (var value in values.EmptyIfNull())
      {
        // Each item is converted only when the caller reaches it during enumeration.
        yield return Convert(value);
      }
    }
  }
}
