/*
 * Flattens an authorization audit record into a plain row of nullable values, and turns query
 * inputs into authorization filter criteria and sorters. The constructor copies each field of an
 * IAuthorizationAuditEntry and leaves null where the referenced identity, class, object or action
 * is absent. BuildCriteria has two forms. One builds an equality test for each supplied argument
 * and joins the tests with AND. The other deserializes an XML FilterExp and converts it.
 * AddSorters maps a column-to-direction dictionary onto Sorter objects through GetSortProperty and
 * GetSortDirection, and both of those throw on names they do not recognise.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Categories.Authorization
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Xml.Serialization;
  using SourceCode.Authorization.Filters;
  using SourceCode.Authorization.Interfaces;
  using SourceCode.Hosting.Server.Interfaces;
  using SourceCode.SmartObjects.Services.Service.Filters;

  /// <summary>
  /// Every property is nullable or a string, so an entry can carry gaps. Each property name,
  /// ignoring case, is a key that GetSortProperty accepts.
  /// </summary>
  public class AuditEntry
  {
    public AuditEntry()
    {
    }

    /// <summary>
    /// entry must not be null. The null-conditional reads turn a missing ModifiedBy, Class, Object,
    /// Action or AffectedIdentity into null for the matching names and IDs instead of throwing.
    /// </summary>
    public AuditEntry(IAuthorizationAuditEntry entry)
    {
      AuditID = entry.Id;
      LogTimeStampUtc = entry.Timestamp;
      ModifiedBy = entry.ModifiedBy?.FullyQualifiedName.FQN;
      // Identity types are kept as text. BuildCriteria turns such text back into a number by
      // parsing it as IdentityType, ignoring case.
      ModifiedByType = entry.ModifiedBy?.Type.ToString();
      AuditActionName = entry.AuditAction.ToString();
      ClassName = entry.Class?.Name;
      ClassID = entry.Class?.ID;
      ObjectName = entry.Object?.Name;
      ObjectDisplayName = entry.Object?.DisplayName;
      ObjectID = entry.Object?.ID;
      ActionName = entry.Action?.Name;
      ActionID = entry.Action?.ID;
      AffectedIdentity = entry.AffectedIdentity?.FullyQualifiedName.FQN;
      AffectedIdentityType = entry.AffectedIdentity?.Type.ToString();
      Rights = entry.Rights;
    }

    public int? AuditID { get; set; }

    public DateTime? LogTimeStampUtc { get; set; }

    public string ModifiedBy { get; set; }

    public string ModifiedByType { get; set; }

    public string AuditActionName { get; set; }

    public string ClassName { get; set; }

    public Guid? ClassID { get; set; }

    public string ObjectName { get; set; }

    public string ObjectDisplayName { get; set; }

    public Guid? ObjectID { get; set; }

    public string ActionName { get; set; }

    public Guid? ActionID { get; set; }

    public string AffectedIdentity { get; set; }

    public string AffectedIdentityType { get; set; }

    public long? Rights { get; set; }

    /// <summary>
    /// Each argument that carries a value adds one equality test between that value and its audit
    /// property. A value means non-null, or for strings non-empty. Null and empty arguments add
    /// nothing, so they do not narrow the result. For example, auditId 5 with className "X" gives
    /// AND(AuditId = 5, ClassName = "X"), and all-null arguments return a Criteria whose Filter is
    /// never set.
    /// </summary>
    public static Criteria BuildCriteria(int? auditId, DateTime? timestamp, string modifiedBy, string modifiedByType, string auditActionName, string className, Guid? classId, string objectName, string objectDisplayName, Guid? objectId, string actionName, Guid? actionId, string affectedIdentity, string affectedIdentityType, long? rights)
    {
      var criteria = new Criteria();
      var list = new List<LogicalExpression>();

      if (auditId.HasValue)
      {
        list.Add(new EqualsExpression(
            new ValueExpression(auditId.Value),
            new PropertyExpression(FilterProperty.AuditId) { SourceId = "AuditId", SourceType = "AuditEntryMember" }));
      }

      if (timestamp.HasValue)
      {
        list.Add(new EqualsExpression(
            new ValueExpression(timestamp.Value),
            new PropertyExpression(FilterProperty.AuditTimestamp) { SourceId = "AuditTimestamp", SourceType = "AuditEntryMember" }));
      }

      if (!string.IsNullOrEmpty(modifiedBy))
      {
        list.Add(new EqualsExpression(
            new ValueExpression(modifiedBy),
            new PropertyExpression(FilterProperty.ModifiedBy) { SourceId = "IdentityName", SourceType = "AuditEntryMember" }));
      }

      if (!string.IsNullOrEmpty(modifiedByType))
      {
        // Text that does not name an IdentityType, ignoring case, is not skipped. It falls back to
        // the enum's default value, so the filter still tests against that default.
        if (!Enum.TryParse(modifiedByType, true, out IdentityType type))
        {
          type = default(IdentityType);
        }

        // The identity type is compared by its integer value, not by its name.
        list.Add(new EqualsExpression(
            new ValueExpression((int)type),
            new PropertyExpression(FilterProperty.ModifiedByType) { SourceId = "IdentityType", SourceType = "AuditEntryMember" }));
      }

      if (!string.IsNullOrEmpty(auditActionName))
      {
        // An unrecognised action name falls back to the default AuditAction in the same way, and
        // is then compared as an integer.
        if (!Enum.TryParse(auditActionName, true, out AuditAction action))
        {
          action = default(AuditAction);
        }

        list.Add(new EqualsExpression(
            new ValueExpression((int)action),
            new PropertyExpression(FilterProperty.AuditAction) { SourceId = "AuditAction", SourceType = "AuditEntryMember" }));
      }

      if (!string.IsNullOrEmpty(className))
      {
        list.Add(new EqualsExpression(
            new ValueExpression(className),
            new PropertyExpression(FilterProperty.ClassName) { SourceId = "ClassName", SourceType = "AuditEntryMember" }));
      }

      if (classId.HasValue)
      {
        list.Add(new EqualsExpression(
            new ValueExpression(classId.Value),
            new PropertyExpression(FilterProperty.ClassId) { SourceId = "ClassId", SourceType = "AuditEntryMember" }));
      }

      if (!string.IsNullOrEmpty(objectName))
      {
        list.Add(new EqualsExpression(
            new ValueExpression(objectName),
            new PropertyExpression(FilterProperty.ObjectName) { SourceId = "ObjectName", SourceType = "AuditEntryMember" }));
      }

      if (!string.IsNullOrEmpty(objectDisplayName))
      {
        list.Add(new EqualsExpression(
            new ValueExpression(objectDisplayName),
            new PropertyExpression(FilterProperty.ObjectDisplayName) { SourceId = "ObjectDisplayName", SourceType = "AuditEntryMember" }));
      }

      if (objectId.HasValue)
      {
        list.Add(new EqualsExpression(
            new ValueExpression(objectId.Value),
            new PropertyExpression(FilterProperty.ObjectId) { SourceId = "ObjectId", SourceType = "AuditEntryMember" }));
      }

      if (!string.IsNullOrEmpty(actionName))
      {
        list.Add(new EqualsExpression(
            new ValueExpression(actionName),
            new PropertyExpression(FilterProperty.ActionName) { SourceId = "ActionName", SourceType = "AuditEntryMember" }));
      }

      if (actionId.HasValue)
      {
        list.Add(new EqualsExpression(
            new ValueExpression(actionId.Value),
            new PropertyExpression(FilterProperty.ActionId) { SourceId = "ActionId", SourceType = "AuditEntryMember" }));
      }

      if (!string.IsNullOrEmpty(affectedIdentity))
      {
        list.Add(new EqualsExpression(
            new ValueExpression(affectedIdentity),
            new PropertyExpression(FilterProperty.AffectedIdentity) { SourceId = "AffectedIdentityName", SourceType = "AuditEntryMember" }));
      }

      if (!string.IsNullOrEmpty(affectedIdentityType))
      {
        if (!Enum.TryParse(affectedIdentityType, true, out IdentityType type))
        {
          type = default(IdentityType);
        }

        list.Add(new EqualsExpression(
            new ValueExpression((int)type),
            new PropertyExpression(FilterProperty.AffectedIdentityType) { SourceId = "AffectedIdentityType", SourceType = "AuditEntryMember" }));
      }

      if (rights.HasValue)
      {
        list.Add(new EqualsExpression(
            new ValueExpression(rights.Value),
            new PropertyExpression(FilterProperty.AuditRights) { SourceId = "AuditRights ", SourceType = "AuditEntryMember" }));
      }

      // A single test becomes the filter directly, and two or more are wrapped in one
      // AndExpression.
      if (list.Count == 1)
      {
        criteria.Filter = list[0];
      }
      else if (list.Count > 1)
      {
        var andExpression = new AndExpression();
        foreach (var logicalExpression in list)
        {
          andExpression.Predicates.Add(logicalExpression);
        }

        criteria.Filter = andExpression;
      }

      return criteria;
    }

    /// <summary>
    /// The text must be XML that XmlSerializer can read as a FilterExp, otherwise Deserialize
    /// throws. The converted result is cast to LogicalExpression, so a result of any other type
    /// throws InvalidCastException.
    /// </summary>
    public static Criteria BuildCriteria(string filter)
    {
      FilterExp filterExp;
      using (var stringReader = new StringReader(filter))
      {
        var serializer = new XmlSerializer(typeof(FilterExp));
        filterExp = serializer.Deserialize(stringReader) as FilterExp;
      }

      return new Criteria
      {
        Filter = (LogicalExpression)FilterConverter.Convert(filterExp),
      };
    }

    /// <summary>
    /// Adds one Sorter per key to the given collection. An unknown column or direction throws
    /// NotImplementedException partway through, and the sorters already added stay in the
    /// collection.
    /// </summary>
    internal static void AddSorters(SorterCollection sorters, Dictionary<string, string> orderBy)
    {
      foreach (var key in orderBy.Keys)
      {
        var sortProperty = GetSortProperty(key);
        var sortDirection = GetSortDirection(orderBy[key]);
        var sorter = new Sorter(sortProperty, sortDirection);

        sorters.Add(sorter);
      }
    }

    /// <summary>
    /// Matching ignores case, so "ASC" and "asc" both give Ascending. Any other text, including
    /// empty, throws, and a null direction fails at ToLowerInvariant.
    /// </summary>
    internal static SortDirection GetSortDirection(string direction)
    {
      switch (direction.ToLowerInvariant())
      {
        case "asc":
          return SortDirection.Ascending;
        case "desc":
          return SortDirection.Descending;
        default:
          throw new NotImplementedException($"Sorter direction '{direction}' not found.");
      }
    }

    /// <summary>
    /// Property names match in any case, for example "ClassID" lowercases to "classid" and gives
    /// ClassId. Some names map to differently named properties: LogTimeStampUtc maps to
    /// AuditTimestamp, AuditActionName to AuditAction, and Rights to AuditRights.
    /// </summary>
    internal static SortProperty GetSortProperty(string sorter)
    {
      switch (sorter.ToLowerInvariant())
      {
        case "auditid":
          return SortProperty.AuditId;
        case "logtimestamputc":
          return SortProperty.AuditTimestamp;
        case "modifiedby":
          return SortProperty.ModifiedBy;
        case "modifiedbytype":
          return SortProperty.ModifiedByType;
        case "auditactionname":
          return SortProperty.AuditAction;
        case "classname":
          return SortProperty.ClassName;
        case "classid":
          return SortProperty.ClassId;
        case "objectname":
          return SortProperty.ObjectName;
        case "objectdisplayname":
          return SortProperty.ObjectDisplayName;
        case "objectid":
          return SortProperty.ObjectId;
        case "actionname":
          return SortProperty.ActionName;
        case "actionid":
          return SortProperty.ActionId;
        case "affectedidentity":
          return SortProperty.AffectedIdentity;
        case "affectedidentitytype":
          return SortProperty.AffectedIdentityType;
        case "rights":
          return SortProperty.AuditRights;
        default:
          throw new NotImplementedException($"Sorter property '{sorter}' not found.");
      }
    }
  }
}
