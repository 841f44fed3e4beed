/*
 * Maps the rows of a recent-items query to RecentItem objects. GetEnumerable yields one object per
 * row as the reader advances, so callers must finish enumerating before disposing the reader, as
 * ManagementService does by calling ToArray inside its using blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using K2ManagementMetaData = SourceCode.SmartObjects.Services.K2Management.Attributes;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
  /// <summary>
  /// RecentItem
  /// </summary>
  public class RecentItem
  {
    /// <summary>
    /// Create
    /// </summary>
    /// <param name="dataReader"></param>
    internal static RecentItem Create(IDataReader dataReader)
    {
      // Reads the reader's current row; the column is Created_At while the property is CreatedAt.
      return new RecentItem()
      {
        ID = dataReader.GetValueOrDefault<long?>("ID"),
        FQN = dataReader.GetValueOrDefault<string>("FQN"),
        Type = dataReader.GetValueOrDefault<string>("Type"),
        Value = dataReader.GetValueOrDefault<string>("Value"),
        CreatedAt = dataReader.GetValueOrDefault<DateTime?>("Created_At")
      };
    }

    /// <summary>
    /// GetEnumerable
    /// </summary>
    /// <param name="reader"></param>
    internal static IEnumerable<RecentItem> GetEnumerable(IDataReader reader)
    {
      // Each yield reads the row the reader has just moved to; a reader with no rows gives an
      // empty sequence.
      while (reader.Read())
      {
        yield return Create(reader);
      }
    }

    /// <summary>Gets or sets the CreatedAt.</summary>
    public DateTime? CreatedAt { get; set; }
    /// <summary>Gets or sets the FQN.</summary>
    public string FQN { get; set; }
    /// <summary>Gets or sets the ID.</summary>
    public long? ID { get; set; }
    /// <summary>Gets or sets the Type.</summary>
    public string Type { get; set; }
    /// <summary>Gets or sets the Value.</summary>
    public string Value { get; set; }
  }
}
