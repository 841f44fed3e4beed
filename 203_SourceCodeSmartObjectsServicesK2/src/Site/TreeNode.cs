/*
 * Maps the rows that GetTreeNodesWithExclude reads into TreeNode objects, one per row as the
 * reader advances. ParentNodeID and HasChildren let a caller rebuild and expand the tree level by
 * level. Enumeration is lazy over the live reader, so it must finish before disposal.
 */
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using K2ManagementMetaData = SourceCode.SmartObjects.Services.K2Management.Attributes;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
  /// <summary>
  /// TreeNode
  /// </summary>
  public class TreeNode
  {
    /// <summary>
    /// Create
    /// </summary>
    /// <param name="reader"></param>
    internal static TreeNode Create(IDataReader reader)
    {
      // The column is ParentNodeId while the property is ParentNodeID; HasChildren is read as a
      // non-nullable bool, unlike the other numeric fields.
      return new TreeNode()
      {
        ID = reader.GetValueOrDefault<long?>("ID"),
        Name = reader.GetValueOrDefault<string>("Name"),
        DisplayName = reader.GetValueOrDefault<string>("DisplayName"),
        CategoryID = reader.GetValueOrDefault<long?>("CategoryID"),
        ParentNodeID = reader.GetValueOrDefault<long?>("ParentNodeId"),
        HasChildren = reader.GetValueOrDefault<bool>("HasChildren"),
        IconID = reader.GetValueOrDefault<long?>("IconID")
      };
    }

    /// <summary>
    /// GetEnumerable
    /// </summary>
    /// <param name="reader"></param>
    internal static IEnumerable<TreeNode> GetEnumerable(IDataReader reader)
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
    /// <summary>Gets or sets the HasChildren.</summary>
    public bool HasChildren { get; set; }
    /// <summary>Gets or sets the IconID.</summary>
    public long? IconID { get; set; }
    /// <summary>Gets or sets the ID.</summary>
    public long? ID { get; set; }
    /// <summary>Gets or sets the Name.</summary>
    public string Name { get; set; }
    /// <summary>Gets or sets the ParentNodeID.</summary>
    public long? ParentNodeID { get; set; }
  }
}
