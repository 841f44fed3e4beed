/*
 * Maps the rows that GetTreeCategoriesWithExclude reads into TreeCategory objects, one per row,
 * holding ID, CategoryID, Name and DisplayName. Enumeration is lazy and pulls from the live
 * reader, so it must finish before the reader is disposed.
 */
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using K2ManagementMetaData = SourceCode.SmartObjects.Services.K2Management.Attributes;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
  /// <summary>
  /// TreeCategory
  /// </summary>
  public class TreeCategory
  {

    /// <summary>
    /// Create
    /// </summary>
    /// <param name="reader"></param>
    internal static TreeCategory Create(IDataReader reader)
    {
      // Reads only the reader's current row; the caller controls advancing.
      return new TreeCategory()
      {
        ID = reader.GetValueOrDefault<long?>("ID"),
        CategoryID = reader.GetValueOrDefault<long?>("CategoryID"),
        Name = reader.GetValueOrDefault<string>("Name"),
        DisplayName = reader.GetValueOrDefault<string>("DisplayName")
      };
    }

    /// <summary>
    /// GetEnumerable
    /// </summary>
    /// <param name="reader"></param>
    internal static IEnumerable<TreeCategory> GetEnumerable(IDataReader reader)
    {
      // A reader with no rows gives an empty sequence.
      while (reader.Read())
      {
        yield return Create(reader);
      }
    }

    /// <summary>Gets or sets the CategoryID.</summary>
    public long? CategoryID { get; set; }
    /// <summary>Gets or sets the DisplayName.</summary>
    public string DisplayName { get; set; }
    /// <summary>Gets or sets the ID.</summary>
    public long? ID { get; set; }
    /// <summary>Gets or sets the Name.</summary>
    public string Name { get; set; }
  }
}
