/*
 * Turns a Criteria object (result type, sorters, filter expression tree and paging) into one
 * parameterized T-SQL query string. BuildCommand writes a common table expression: the sorters
 * give the ROW_NUMBER order, GetFrom gives the select list and FROM, GetRelatedJoins gives the
 * joins, and ParseFilter gives the WHERE clause. An outer SELECT then adds the total row count and
 * cuts out one page. Joins are chosen through RelatedTypes bit flags, which the result type, each
 * sorter and each filter property set; the join writer clears every flag it satisfies, and any
 * flag left over is rejected. Filter values never enter the SQL text: ParseFilter stores them in
 * the caller's parameter dictionary and emits only @name references.
 */
namespace SourceCode.Authorization.Service
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.Text;
  using SourceCode.Authorization.Filters;

  /// <summary>
  /// Stateless helper: every method is static and shares no fields, so the only state that moves
  /// between calls is the StringBuilder and the query parameter dictionary passed along by
  /// BuildCommand.
  /// </summary>
  internal static class CriteriaVisitor
  {
    #region Internal Types
    /// <summary>
    /// Selects which table a query reads from and which column list it returns.
    /// GetColumn(PropertyExpression) also parses these member names from filter source types with
    /// Enum.Parse, so renaming a member changes which filter sources resolve.
    /// </summary>
    internal enum ResultType
    {
      /// <summary>
      /// Represents the type of actions in a criteria instance.
      /// </summary>
      Action = 0,

      /// <summary>
      /// Represents the type of classes in a criteria instance.
      /// </summary>
      Class = 1,

      /// <summary>
      /// Represents the type of objects in a criteria instance.
      /// </summary>
      Object = 2,

      /// <summary>
      /// Represents the type of identities in a criteria instance.
      /// </summary>
      Identity = 3,

      /// <summary>
      /// Represents the type of audit entries in a criteria instance.
      /// </summary>
      AuditEntry = 4,

      /// <summary>
      /// Represents the type of affected identities in a criteria instance.
      /// </summary>
      AffectedIdentity = 5
    }

    /// <summary>
    /// Each member except None and All is a distinct bit, so requirements from the result type,
    /// sorters and filter can be OR-ed together and cleared one by one with AND NOT as joins are
    /// written.
    /// </summary>
    [Flags]
    internal enum RelatedTypes
    {
      /// <summary>
      /// GetRelatedJoins(ResultType, Criteria) treats a remaining value of None as proof that every
      /// requested join was written.
      /// </summary>
      None = 0,
      Class = 1,
      Action = 2,
      Object = 4,
      AuditEntry = 8,
      ParentClass = 16,         // Primary: Class, Secondary: N/A
      ParentObject = 32,        // Primary: Object, Secondary: N/A
      ParentObjectClass = 64,   // Primary: Object, Secondary: ParentObject
      ActionClass = 256,        // Primary: Action
      ObjectClass = 512,        // Seconday: Object
      ObjectOwner = 1024,       // Secondary: Object
      ClassOwner = 2048,        // Secondary: Class
      Identity = 131072,        // Primary: Identity
      IdentityContainer = 262144,    // Primary: Identity
      IdentityMember = 524288,       // Primary: Identity
      AffectedIdentity = 0x100000, // Primary: AuditEntry
      All = 0x70f77
    }
    #endregion Internal Types

    #region Consts
    /// <summary>
    /// Joins the responsible identity under the alias [Identity]; GetFrom for audit entries reads
    /// [Identity].[FQN] and [Identity].[Type] through it to fill the ModifiedBy columns.
    /// </summary>
    private const string RELATED_AUDITENTRY_RESPONSIBLEIDENTITY_JOIN = @"
        INNER JOIN [Identity].[Identity] AS [Identity] ON [Identity].[ID] = [AuditLog].[ModifiedBy]";

    /// <summary>
    /// A LEFT OUTER JOIN, so audit rows whose AffectedIdentity has no matching identity still
    /// appear, with NULL affected-identity columns.
    /// </summary>
    private const string RELATED_AUDITENTRY_AFFECTEDIDENTITY_JOIN = @"
        LEFT OUTER JOIN [Identity].[Identity] AS [AffectedIdentity] ON [AffectedIdentity].[ID] = [AuditLog].[AffectedIdentity]";

    /// <summary>
    /// The audit log's action, class and object links use LEFT OUTER JOINs, so an audit row with no
    /// match in one of these tables is kept rather than dropped.
    /// </summary>
    private const string RELATED_AUDITENTRY_ACTION_JOIN = @"
        LEFT OUTER JOIN [Authorization].[Action] AS [Action] ON [Action].[ActionID] = [AuditLog].[ActionID]";

    private const string RELATED_AUDITENTRY_CLASS_JOIN = @"
        LEFT OUTER JOIN [Authorization].[Class] AS [Class] ON [Class].[ClassID] = [AuditLog].[ClassID]";

    private const string RELATED_AUDITENTRY_OBJECT_JOIN = @"
        LEFT OUTER JOIN [Authorization].[Object] AS [Object] ON [Object].[ObjectID] = [AuditLog].[ObjectID]";

    /// <summary>
    /// Adds the [ClassOwner] alias. GetFrom for classes and the class-owner container and member
    /// joins below both refer to this alias, so it has to be written before them.
    /// </summary>
    private const string RELATED_CLASS_OWNER_JOIN = @"
        INNER JOIN [Identity].[Identity] AS [ClassOwner] ON [ClassOwner].[ID] = [Class].[Owner_IdentityID]";

    private const string RELATED_CLASS_PARENTCLASS_JOIN = @"
        LEFT OUTER JOIN [Authorization].[Class] AS [ParentClass] ON [ParentClass].[ClassID] = [Class].[Parent_ClassID]";

    /// <summary>
    /// The [Class] alias used by GetFrom for actions to read the class name.
    /// </summary>
    private const string RELATED_ACTION_CLASS_JOIN = @"
        INNER JOIN [Authorization].[Class] AS [Class] ON [Class].[ClassID] = [Action].[ClassID]";

    /// <summary>
    /// Has no AS clause, so the table name [Class] itself becomes the alias that object queries
    /// read [Class].[Name] from.
    /// </summary>
    private const string RELATED_OBJECT_CLASS_JOIN = @"
        INNER JOIN [Authorization].[Class] ON [Class].[ClassID] = [Object].[ClassID]";

    private const string RELATED_OBJECT_OWNER_JOIN = @"
        INNER JOIN [Identity].[Identity] AS [ObjectOwner] ON [ObjectOwner].[ID] = [Object].[Owner_IdentityID]";

    /// <summary>
    /// Adds the [ParentObject] alias. The parent-object-class join below refers to it, which is why
    /// the object branch of GetRelatedJoins always writes the two together.
    /// </summary>
    private const string RELATED_OBJECT_PARENTOBJECT_JOIN = @"
        LEFT OUTER JOIN [Authorization].[Object] [ParentObject] ON [ParentObject].[ObjectID] = [Object].[Parent_ObjectID]";

    private const string RELATED_OBJECT_PARENTOBJECTCLASS_JOIN = @"
        INNER JOIN [Authorization].[Class] [ParentObjectClass] ON [ParentObjectClass].[ClassID] = [ParentObject].[ClassID]";

    /// <summary>
    /// These two joins bind the owner identity under the plain [Identity] alias. The join writer
    /// below never appends them, because it uses the [ClassOwner] and [ObjectOwner] aliases
    /// instead.
    /// </summary>
    private const string RELATED_CLASS_IDENTITY_JOIN = @"
        INNER JOIN [Identity].[Identity] AS [Identity] ON [Identity].[ID] = [Class].[Owner_IdentityID]";

    private const string RELATED_OBJECT_IDENTITY_JOIN = @"
        INNER JOIN [Identity].[Identity] AS [Identity] ON [Identity].[ID] = [Object].[Owner_IdentityID]";

    /// <summary>
    /// Walks the IdentityMember link table from a member row to its container identity. The three
    /// container variants differ only in which alias supplies the member ID, and they share the
    /// [IdentityContainers] and [IdentityContainer] aliases. A query can therefore hold only one of
    /// them, and each result type chooses just one.
    /// </summary>
    private const string RELATED_IDENTITY_CONTAINER_JOIN = @"
        INNER JOIN
        [Identity].[IdentityMember] [IdentityContainers]
        ON [IdentityContainers].[MemberID] = [Identity].[ID]
        
        INNER JOIN
        [Identity].[Identity] [IdentityContainer]
        ON [IdentityContainer].[ID] = [IdentityContainers].[ContainerID]";

    private const string RELATED_CLASSOWNER_CONTAINER_JOIN = @"
        INNER JOIN
        [Identity].[IdentityMember] [IdentityContainers]
        ON [IdentityContainers].[MemberID] = [ClassOwner].[ID]
        
        INNER JOIN
        [Identity].[Identity] [IdentityContainer]
        ON [IdentityContainer].[ID] = [IdentityContainers].[ContainerID]";

    private const string RELATED_OBJECTOWNER_CONTAINER_JOIN = @"
        INNER JOIN
        [Identity].[IdentityMember] [IdentityContainers]
        ON [IdentityContainers].[MemberID] = [ObjectOwner].[ID]
        
        INNER JOIN
        [Identity].[Identity] [IdentityContainer]
        ON [IdentityContainer].[ID] = [IdentityContainers].[ContainerID]";

    /// <summary>
    /// The three member variants share the [IdentityMembers] and [IdentityMember] aliases and
    /// differ only in which alias is matched against MemberID, so they too are mutually exclusive
    /// within one query.
    /// </summary>
    private const string RELATED_IDENTITY_MEMBER_JOIN = @"
        INNER JOIN
        [Identity].[IdentityMember] [IdentityMembers]
        ON [IdentityMembers].[MemberID] = [Identity].[ID]
        
        INNER JOIN
        [Identity].[Identity] [IdentityMember]
        ON [IdentityMember].[ID] = [IdentityMembers].[MemberID]";

    private const string RELATED_CLASSOWNER_MEMBER_JOIN = @"
        INNER JOIN
        [Identity].[IdentityMember] [IdentityMembers]
        ON [IdentityMembers].[MemberID] = [ClassOwner].[ID]
        
        INNER JOIN
        [Identity].[Identity] [IdentityMember]
        ON [IdentityMember].[ID] = [IdentityMembers].[MemberID]";

    private const string RELATED_OBJECTOWNER_MEMBER_JOIN = @"
        INNER JOIN
        [Identity].[IdentityMember] [IdentityMembers]
        ON [IdentityMembers].[MemberID] = [ObjectOwner].[ID]
        
        INNER JOIN
        [Identity].[Identity] [IdentityMember]
        ON [IdentityMember].[ID] = [IdentityMembers].[MemberID]";

    /// <summary>
    /// Joins from a class to its actions or objects, which produces one row per action or object.
    /// Class rows are repeated, and ROW_NUMBER numbers each repeat.
    /// </summary>
    private const string RELATED_CLASS_ACTION_JOIN = @"
        INNER JOIN
        [Authorization].[Action]
        ON [Class].[ClassID] = [Action].[ClassID]";

    private const string RELATED_CLASS_OBJECT_JOIN = @"
        INNER JOIN
        [Authorization].[Object]
        ON [Class].[ClassID] = [Object].[ClassID]";
    #endregion Consts

    #region Methods
    #region Internal Methods
    /// <summary>
    /// Creates a query command for retrieving a result set including paging matching a specific <see cref="Criteria"/> instance.
    /// </summary>
    /// <param name="criteria">The <see cref="Criteria"/> object to be converted to a query command.</param>
    /// <param name="queryParameters">The parameters to be used in the query command.</param>
    /// <returns>The query command.</returns>
    internal static string BuildCommand(int userID, ResultType resultType, Criteria criteria, Dictionary<string, object> queryParameters)
    {
      if (criteria == null)
      {
        throw new ArgumentNullException("criteria");
      }

      // Dictionary.Add throws on an existing key, so the dictionary passed in must not already
      // hold __UserID, __FirstRowNumber or __LastRowNumber. Reusing one dictionary for two
      // commands fails here.
      queryParameters.Add("__UserID", userID);
      StringBuilder cmd = new StringBuilder();

      // Add a common table expression.
      cmd.AppendLine("WITH [Results]");
      cmd.AppendLine("(");
      cmd.Append("\t  [RowNumber]");
      // The CTE column list renames the inner SELECT's columns by position. For every result type
      // it must list exactly as many columns, in the same order, as GetFrom selects after the
      // ROW_NUMBER column.
      cmd.Append(GetCteColumns(resultType));
      cmd.AppendLine(")");
      cmd.AppendLine("AS");
      cmd.AppendLine("(");

      // Add holding table content criteria.
      cmd.Append("\tSELECT ROW_NUMBER() OVER (ORDER BY ");
      // The sort order only numbers the rows; paging in the outer query then selects by that
      // number, so the sorters decide which rows land on which page.
      var sorters = criteria.Sorters;
      if (sorters.Count == 0)
      {
        // When no sorters are defined, sort by the default column.
        cmd.Append(GetDefaultSortColumns(resultType));
      }
      else
      {
        for (int index = 0; index < sorters.Count; index++)
        {
          if (index > 0)
          {
            cmd.Append(", ");
          }

          // Sort columns resolve against the query's result type, so the same sort property can
          // map to different aliases. IdentityName, for example, gives [ClassOwner].[FQN] for
          // classes and [Identity].[FQN] otherwise.
          cmd.Append(GetColumn(resultType, sorters[index].Property));
          if (sorters[index].Direction == SortDirection.Descending)
          {
            cmd.Append(" DESC");
          }
        }
      }

      // The trailing comma joins the ROW_NUMBER column to GetFrom's select list, which starts
      // right after it and ends with the FROM clause.
      cmd.Append("),");
      cmd.AppendLine(GetFrom(resultType));
      // The joins have to sit between FROM and WHERE. This call also throws NotSupportedException
      // when a sorter or filter needs an alias that this result type cannot join.
      cmd.AppendLine(GetRelatedJoins(resultType, criteria));
      if (criteria.Filter != null)
      {
        // Add a filter.
        cmd.Append("\tWHERE ");
        // ParseFilter adds a parameter for every value in the tree, and it runs after __UserID was
        // added. Value names are therefore chosen around the keys already in the dictionary.
        cmd.AppendLine(ParseFilter(queryParameters, criteria.Filter));
      }

      cmd.AppendLine(")"); // End of the common table expression.

      // Add the main query that doesn't need any joins as all the content is in the common table expression.
      cmd.AppendLine("SELECT (SELECT MAX([Results].[RowNumber]) FROM [Results]) [TotalResults], [Results].* FROM [Results]");
      // With a PageSize of zero or less no WHERE is written, and every row of the CTE is returned.
      if (criteria.PageSize > 0)
      {
        cmd.Append("WHERE ([Results].[RowNumber] BETWEEN @__FirstRowNumber AND @__LastRowNumber)");
        // Row numbers start at 1. For example, PageIndex 2 and PageSize 10 give rows 21 through
        // 30, and PageIndex 0 gives rows 1 through 10.
        queryParameters.Add("__FirstRowNumber", (criteria.PageIndex * criteria.PageSize) + 1);
        queryParameters.Add("__LastRowNumber", ((criteria.PageIndex + 1) * criteria.PageSize));
      }

      return cmd.ToString();
    }
    #endregion Internal Methods

    #region Private Methods
    /// <summary>
    /// Gives the ORDER BY column used when the criteria has no sorters. Any result type not listed,
    /// such as AffectedIdentity, throws NotSupportedException, so BuildCommand cannot build a query
    /// for it.
    /// </summary>
    private static string GetDefaultSortColumns(ResultType resultType)
    {
      switch (resultType)
      {
        case ResultType.Action:
          return GetColumn(resultType, SortProperty.ActionName);
        case ResultType.Class:
          return GetColumn(resultType, SortProperty.ClassName);
        case ResultType.Identity:
          return GetColumn(resultType, SortProperty.IdentityName);
        case ResultType.Object:
          return GetColumn(resultType, SortProperty.ObjectName);
        case ResultType.AuditEntry:
          return GetColumn(resultType, SortProperty.AuditTimestamp);
        default:
          throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, Resources.ResultTypeNotSupported, resultType));
      }
    }

    /// <summary>
    /// Maps a filter property to a qualified column. The lookup starts from the property's own
    /// source type, not from the query's result type. The source type with "Member" removed is
    /// parsed case-insensitively as a ResultType, and Enum.Parse throws ArgumentException when the
    /// remaining name is not a member. Each "Member" occurrence is removed, not just a suffix.
    /// </summary>
    private static string GetColumn(PropertyExpression property)
    {
      var typeName = property.SourceType.Replace("Member", String.Empty);
      ResultType resultType = (ResultType)Enum.Parse(typeof(ResultType), typeName, true);
      FilterProperty filterProperty;
      // The source-qualified name is tried first: source "ObjectMember" with id "Name" becomes
      // "ObjectName". Enum.IsDefined is case-sensitive, so a different casing falls through to
      // parsing the id alone, and that parse throws if the id is not a FilterProperty name either.
      var id = typeName + property.SourceId;
      if (Enum.IsDefined(typeof(FilterProperty), id))
      {
        filterProperty = (FilterProperty)Enum.Parse(typeof(FilterProperty), id, true);
      }
      else
      {
        filterProperty = (FilterProperty)Enum.Parse(typeof(FilterProperty), property.SourceId, true);
      }

      switch (filterProperty)
      {
        case FilterProperty.ActionId:
          // The comparison uses the source type. A property from "AuditEntryMember" with id
          // "ActionId" finds no "AuditEntryActionId" member, falls back to ActionId, and reads the
          // ID stored on the audit row itself; otherwise the [Action] alias is used.
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[ActionID]";
          }
          else
          {
            return "[Action].[ActionID]";
          }

        case FilterProperty.ActionName:
          return "[Action].[Name]";
        case FilterProperty.ActionClassId:
          return "[Action].[ClassID]";
        case FilterProperty.ActionClassName:
          return "[Action].[ClassName]";
        case FilterProperty.ActionMask:
          return "[Action].[Mask]";
        case FilterProperty.ClassId:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[ClassID]";
          }
          else
          {
            return "[Class].[ClassID]";
          }

        case FilterProperty.ClassName:
          return "[Class].[Name]";
        case FilterProperty.ClassOwnerId:
          return "[Class].[Owner_IdentityID]";
        case FilterProperty.ClassOwnerName:
          return "[Class].[Owner_IdentityFQN]";
        case FilterProperty.ClassOwnerType:
          return "[Class].[Owner_IdentityType]";
        case FilterProperty.ClassParentId:
          return "[Class].[Parent_ClassID]";
        case FilterProperty.ClassParentName:
          return "[Class].[Parent_ClassName]";
        case FilterProperty.ClassInherit:
          return "[Class].[Inherit]";
        case FilterProperty.ClassPropagate:
          return "[Class].[Propagate]";
        case FilterProperty.IdentityContainerId:
          return "[IdentityContainer].[ID]";
        case FilterProperty.IdentityContainerName:
          return "[IdentityContainer].[FQN]";
        case FilterProperty.IdentityContainerType:
          return "[IdentityContainer].[Type]";
        case FilterProperty.IdentityMemberId:
          return "[IdentityMember].[ID]";
        case FilterProperty.IdentityMemberName:
          return "[IdentityMember].[FQN]";
        case FilterProperty.IdentityMemberType:
          return "[IdentityMember].[Type]";
        case FilterProperty.IdentityId:
          return "[Identity].[ID]";
        case FilterProperty.IdentityName:
          return "[Identity].[FQN]";
        case FilterProperty.IdentityType:
          return "[Identity].[Type]";
        case FilterProperty.ObjectId:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[ObjectID]";
          }
          else
          {
            return "[Object].[ObjectID]";
          }

        case FilterProperty.ObjectName:
          return "[Object].[Name]";
        case FilterProperty.ObjectDisplayName:
          return "[Object].[DisplayName]";
        case FilterProperty.ObjectClassId:
          return "[Object].[ClassID]";
        case FilterProperty.ObjectClassName:
          return "[Object].[ClassName]";
        case FilterProperty.ObjectOwnerId:
          return "[Object].[Owner_IdentityID]";
        case FilterProperty.ObjectOwnerName:
          return "[Object].[Owner_IdentityFQN]";
        case FilterProperty.ObjectOwnerType:
          return "[Object].[Owner_IdentityType]";
        case FilterProperty.ObjectParentId:
          return "[Object].[Parent_ObjectID]";
        case FilterProperty.ObjectParentName:
          return "[ParentObject].[Name]";
        case FilterProperty.ObjectParentDisplayName:
          return "[ParentObject].[DisplayName]";
        case FilterProperty.ObjectParentClassId:
          return "[ParentObject].[ClassID]";
        case FilterProperty.ObjectParentClassName:
          return "[ParentObjectClass].[Name]";
        case FilterProperty.ObjectInherit:
          return "[Object].[Inherit]";
        case FilterProperty.ObjectPropagate:
          return "[Object].[Propagate]";
        // Audit and affected-identity properties only resolve when the source is an audit entry.
        // For other sources the break leads to the NotSupportedException at the end.
        case FilterProperty.AuditId:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[AuditID]";
          }

          break;
        case FilterProperty.AuditTimestamp:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[LogTimestampUtc]";
          }

          break;
        case FilterProperty.AuditAction:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[Action]";
          }

          break;
        case FilterProperty.AuditName:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[Name]";
          }

          break;
        case FilterProperty.AuditDisplayName:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[DisplayName]";
          }

          break;
        case FilterProperty.AuditRights:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[Rights]";
          }

          break;
        case FilterProperty.AffectedIdentityId:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AffectedIdentity].[ID]";
          }

          break;
        case FilterProperty.AffectedIdentityName:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AffectedIdentity].[Name]";
          }

          break;
        case FilterProperty.AffectedIdentityType:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AffectedIdentity].[Type]";
          }

          break;
        default:
          break;
      }

      // Reached by every unmatched member and by audit-only properties from other sources; the
      // message includes the property expression.
      throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, Resources.FilterPropertyNotSupported, property));
    }

    /// <summary>
    /// Maps a sort property to a qualified column for the query's result type. Each alias returned
    /// here must be joined: GetRelatedType(SortProperty) reports which join a sort property needs,
    /// so a new case needs a matching entry there.
    /// </summary>
    private static string GetColumn(ResultType resultType, SortProperty property)
    {
      switch (property)
      {
        case SortProperty.ActionId:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[ActionID]";
          }

          return "[Action].[ActionID]";
        case SortProperty.ActionName:
          return "[Action].[Name]";
        case SortProperty.ActionClassId:
          return "[Action].[ClassID]";
        case SortProperty.ActionClassName:
          // Action class names are read from the [Class] alias joined by the action join, not from
          // a column on the action table.
          return "[Class].[Name]";
        case SortProperty.ActionMask:
          return "[Action].[Mask]";
        case SortProperty.ClassId:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[ClassID]";
          }

          return "[Class].[ClassID]";
        case SortProperty.ClassName:
          return "[Class].[Name]";
        case SortProperty.ClassOwnerId:
          return "[Class].[Owner_IdentityID]";
        case SortProperty.ClassOwnerName:
          return "[ClassOwner].[FQN]";
        case SortProperty.ClassOwnerType:
          return "[ClassOwner].[Type]";
        case SortProperty.ClassParentId:
          return "[Class].[Parent_ClassID]";
        case SortProperty.ClassParentName:
          return "[ParentClass].[Name]";
        case SortProperty.ClassInherit:
          return "[Class].[Inherit]";
        case SortProperty.ClassPropagate:
          return "[Class].[Propagate]";
        case SortProperty.IdentityContainerId:
          return "[IdentityContainer].[ID]";
        case SortProperty.IdentityContainerName:
          return "[IdentityContainer].[FQN]";
        case SortProperty.IdentityContainerType:
          return "[IdentityContainer].[Type]";
        case SortProperty.IdentityMemberId:
          return "[IdentityMember].[ID]";
        case SortProperty.IdentityMemberName:
          return "[IdentityMember].[FQN]";
        case SortProperty.IdentityMemberType:
          return "[IdentityMember].[Type]";
        // Class and object queries join their owner as [ClassOwner] or [ObjectOwner] rather than
        // as [Identity], so identity sorts are redirected to those aliases. Other result types use
        // [Identity].
        case SortProperty.IdentityId:
          if (resultType == ResultType.Class)
          {
            return "[ClassOwner].[ID]";
          }
          else if (resultType == ResultType.Object)
          {
            return "[ObjectOwner].[ID]";
          }
          else
          {
            return "[Identity].[ID]";
          }

        case SortProperty.IdentityName:
          if (resultType == ResultType.Class)
          {
            return "[ClassOwner].[FQN]";
          }
          else if (resultType == ResultType.Object)
          {
            return "[ObjectOwner].[FQN]";
          }
          else
          {
            return "[Identity].[FQN]";
          }

        case SortProperty.IdentityType:
          if (resultType == ResultType.Class)
          {
            return "[ClassOwner].[Type]";
          }
          else if (resultType == ResultType.Object)
          {
            return "[ObjectOwner].[Type]";
          }
          else
          {
            return "[Identity].[Type]";
          }

        case SortProperty.ObjectId:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[ObjectID]";
          }

          return "[Object].[ObjectID]";
        case SortProperty.ObjectName:
          return "[Object].[Name]";
        case SortProperty.ObjectDisplayName:
          return "[Object].[DisplayName]";
        case SortProperty.ObjectClassId:
          return "[Object].[ClassID]";
        case SortProperty.ObjectClassName:
          return "[Class].[Name]";
        case SortProperty.ObjectOwnerId:
          return "[Object].[Owner_IdentityID]";
        case SortProperty.ObjectOwnerName:
          return "[ObjectOwner].[FQN]";
        case SortProperty.ObjectOwnerType:
          return "[ObjectOwner].[Type]";
        case SortProperty.ObjectParentId:
          return "[Object].[Parent_ObjectID]";
        case SortProperty.ObjectParentName:
          return "[ParentObject].[Name]";
        case SortProperty.ObjectParentDisplayName:
          return "[ParentObject].[DisplayName]";
        case SortProperty.ObjectParentClassId:
          return "[ParentObject].[ClassID]";
        case SortProperty.ObjectParentClassName:
          return "[ParentObjectClass].[Name]";
        case SortProperty.ObjectInherit:
          return "[Object].[Inherit]";
        case SortProperty.ObjectPropagate:
          return "[Object].[Propagate]";
        // Audit sorts only resolve for audit entry queries. For other result types the break leads
        // to the NotSupportedException below.
        case SortProperty.AuditAction:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[Action]";
          }

          break;
        case SortProperty.AuditId:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[AuditID]";
          }

          break;
        case SortProperty.AuditName:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[Name]";
          }

          break;
        case SortProperty.AuditDisplayName:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[DisplayName]";
          }

          break;
        case SortProperty.AuditRights:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[Rights]";
          }

          break;
        case SortProperty.AuditTimestamp:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AuditLog].[LogTimestampUtc]";
          }

          break;
        // Affected-identity sorts read from the [AffectedIdentity] alias.
        case SortProperty.AffectedIdentityId:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AffectedIdentity].[ID]";
          }

          break;
        case SortProperty.AffectedIdentityName:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AffectedIdentity].[Name]";
          }

          break;
        case SortProperty.AffectedIdentityType:
          if (resultType == ResultType.AuditEntry)
          {
            return "[AffectedIdentity].[Type]";
          }

          break;
        default:
          break;
      }

      throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, Resources.SortPropertyNotSupported, property));
    }

    /// <summary>
    /// Reports which join a filter property needs, matching the exact source type string. Unlike
    /// GetColumn(PropertyExpression), the comparison is case-sensitive, and an unknown source
    /// throws NotSupportedException.
    /// </summary>
    private static RelatedTypes GetRelatedType(PropertyExpression property)
    {
      switch (property.SourceType)
      {
        case "ActionMember":
          return RelatedTypes.Action;
        case "ClassMember":
          return RelatedTypes.Class;
        case "IdentityMember":
          return RelatedTypes.Identity;
        case "IdentityContainerMember":
          return RelatedTypes.IdentityContainer;
        case "IdentityMemberMember":
          return RelatedTypes.IdentityContainer;
        case "ObjectMember":
          return RelatedTypes.Object;
        case "AuditEntryMember":
          return RelatedTypes.AuditEntry;
        case "AffectedIdentityMember":
          return RelatedTypes.AffectedIdentity;
        default:
          throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, Resources.FilterPropertyNotSupported, property));
      }
    }

    /// <summary>
    /// Reports which join a sort property needs. Properties read from the result's own table report
    /// the primary type, which the join writer clears without a join. Properties read through
    /// another alias report that alias's flag, such as ClassOwner for ClassOwnerName.
    /// </summary>
    private static RelatedTypes GetRelatedType(SortProperty property)
    {
      switch (property)
      {
        case SortProperty.ActionId:
        case SortProperty.ActionName:
        case SortProperty.ActionClassId:
        case SortProperty.ActionMask:
          return RelatedTypes.Action;
        case SortProperty.ActionClassName:
          return RelatedTypes.ActionClass;
        case SortProperty.ClassId:
        case SortProperty.ClassName:
        case SortProperty.ClassOwnerId:
        case SortProperty.ClassInherit:
        case SortProperty.ClassPropagate:
        case SortProperty.ClassParentId:
          return RelatedTypes.Class;
        case SortProperty.ClassOwnerName:
        case SortProperty.ClassOwnerType:
          return RelatedTypes.ClassOwner;
        case SortProperty.ClassParentName:
          return RelatedTypes.ParentClass;
        case SortProperty.IdentityContainerId:
        case SortProperty.IdentityContainerName:
        case SortProperty.IdentityContainerType:
          return RelatedTypes.IdentityContainer;
        case SortProperty.IdentityMemberId:
        case SortProperty.IdentityMemberName:
        case SortProperty.IdentityMemberType:
          return RelatedTypes.IdentityMember;
        case SortProperty.IdentityId:
        case SortProperty.IdentityName:
        case SortProperty.IdentityType:
          return RelatedTypes.Identity;
        case SortProperty.ObjectId:
        case SortProperty.ObjectName:
        case SortProperty.ObjectDisplayName:
        case SortProperty.ObjectClassId:
        case SortProperty.ObjectOwnerId:
        case SortProperty.ObjectInherit:
        case SortProperty.ObjectPropagate:
        case SortProperty.ObjectParentId:
          return RelatedTypes.Object;
        case SortProperty.ObjectClassName:
          return RelatedTypes.ObjectClass;
        case SortProperty.ObjectOwnerName:
        case SortProperty.ObjectOwnerType:
          return RelatedTypes.ObjectOwner;
        case SortProperty.ObjectParentName:
        case SortProperty.ObjectParentDisplayName:
          return RelatedTypes.ParentObject;
        case SortProperty.ObjectParentClassId:
          return RelatedTypes.ParentObject;
        case SortProperty.ObjectParentClassName:
          return RelatedTypes.ParentObjectClass;
        case SortProperty.AuditId:
        case SortProperty.AuditTimestamp:
        case SortProperty.AuditAction:
        case SortProperty.AuditName:
        case SortProperty.AuditDisplayName:
        case SortProperty.AuditRights:
          return RelatedTypes.AuditEntry;
        case SortProperty.AffectedIdentityId:
        case SortProperty.AffectedIdentityName:
        case SortProperty.AffectedIdentityType:
          return RelatedTypes.AffectedIdentity;
        default:
          throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, Resources.SortPropertyNotSupported, property));
      }
    }

    /// <summary>
    /// Collects every join a query needs. The base set per result type covers the aliases that
    /// GetFrom's select list reads, for example ParentClass and ClassOwner for classes. Identity
    /// queries start from None because their select list reads only the [Identity] source.
    /// </summary>
    private static RelatedTypes GetRelatedTypes(ResultType resultType, Criteria criteria)
    {
      RelatedTypes relatedTypes = RelatedTypes.None;
      switch (resultType)
      {
        case ResultType.Action:
          relatedTypes = RelatedTypes.Class;
          break;
        case ResultType.Class:
          relatedTypes = RelatedTypes.ParentClass | RelatedTypes.ClassOwner;
          break;
        case ResultType.Object:
          relatedTypes = RelatedTypes.ParentObject | RelatedTypes.ParentObjectClass | RelatedTypes.ObjectClass | RelatedTypes.ObjectOwner;
          break;
        case ResultType.AuditEntry:
          relatedTypes = (RelatedTypes.Class | RelatedTypes.Action | RelatedTypes.Object | RelatedTypes.Identity | RelatedTypes.AffectedIdentity);
          break;
      }

      // Each sorter adds its flag. Duplicate sorters are harmless because OR-ing a flag twice
      // leaves the same value.
      foreach (var sorter in criteria.Sorters)
      {
        relatedTypes |= GetRelatedType(sorter.Property);
      }

      if (criteria.Filter != null)
      {
        relatedTypes |= GetRelatedTypes(criteria.Filter);
      }

      return relatedTypes;
    }

    /// <summary>
    /// Walks the filter tree depth first. Property nodes add their flag, operator nodes recurse
    /// into every operand, and values or other node types add nothing.
    /// </summary>
    private static RelatedTypes GetRelatedTypes(Expression expression)
    {
      RelatedTypes relatedTypes = RelatedTypes.None;
      PropertyExpression property = expression as PropertyExpression;
      if (property != null)
      {
        relatedTypes |= GetRelatedType(property);
      }
      else
      {
        var operatorExpression = expression as OperatorExpression;
        if (operatorExpression != null)
        {
          foreach (Expression operand in operatorExpression.Operands)
          {
            relatedTypes |= GetRelatedTypes(operand);
          }
        }
      }

      return relatedTypes;
    }

    /// <summary>
    /// Each list starts with a comma because it follows [RowNumber] in the CTE header. The order
    /// and count must stay in step with GetFrom for the same result type.
    /// </summary>
    private static string GetCteColumns(ResultType resultType)
    {
      switch (resultType)
      {
        case ResultType.Action:
          return @"
                            , [ActionID]
                            , [Name]
                            , [ClassID]
                            , [ClassName]
                            , [Mask]
                            ";

        case ResultType.Class:
          return @"
                            , [ClassID]
                            , [Parent_ClassID]
                            , [Parent_ClassName]
                            , [Inherit]
                            , [Propagate]
                            , [Owner_IdentityID]
                            , [Owner_IdentityFQN]
                            , [Owner_IdentityType]
                            , [Name]
                            ";

        case ResultType.Identity:
          return @"
                            , [IdentityID]
                            , [IdentityFQN]	
                            , [IdentityType]
                            ";

        case ResultType.Object:
          return @"
                            , [ObjectID]
                            , [ClassID]
                            , [ClassName]
                            , [Parent_ObjectID]
                            , [Parent_ObjectName]
                            , [Parent_ObjectDisplayName]
                            , [Parent_ObjectClassID]
                            , [Parent_ObjectClassName]
                            , [Inherit]
                            , [Propagate]
                            , [Owner_IdentityID]
                            , [Owner_IdentityFQN]
                            , [Owner_IdentityType]
                            , [Name]
                            , [DisplayName]
                            ";

        case ResultType.AuditEntry:
          return @"
                            , [AuditID]
                            , [LogTimestampUtc]
                            , [ModifiedByID]
                            , [ModifiedByFQN]
                            , [ModifiedByType]
                            , [Action]
                            , [ClassID]
                            , [ObjectID]
                            , [ActionID]
                            , [Name]
                            , [DisplayName]
                            , [AffectedIdentityID]
                            , [AffectedIdentityFQN]
                            , [AffectedIdentityType]
                            , [Rights]
                            ";

        default:
          throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, Resources.ResultTypeNotSupported, resultType));
      }
    }

    /// <summary>
    /// Returns the inner select list, minus the ROW_NUMBER column, plus the FROM clause. Aliases
    /// such as [ClassOwner] or [ParentObject] used here only exist if GetRelatedTypes put their
    /// flags in the base set for this result type.
    /// </summary>
    private static string GetFrom(ResultType resultType)
    {
      switch (resultType)
      {
        case ResultType.Action:
          return @"
          [Action].[ActionID]
        , [Action].[Name]
        , [Action].[ClassID]
        , [Class].[Name] [ClassName]
        , [Action].[Mask]
    FROM [Authorization].[Action]";

        case ResultType.Class:
          return @"
          [Class].[ClassID]
        , [Class].[Parent_ClassID]
        , [ParentClass].[Name] AS [Parent_ClassName]
        , [Class].[Inherit]
        , [Class].[Propagate]
        , [Class].[Owner_IdentityID]
        , [ClassOwner].[FQN] AS [Owner_IdentityFQN]
        , [ClassOwner].[Type] AS [Owner_IdentityType]
        , [Class].[Name]
    FROM [Authorization].[Class]";

        // Identity rows come from a table-valued function called with NULL. The resulting
        // [Identity] alias is what identity sorts, filters and container or member joins refer to.
        case ResultType.Identity:
          return @"
          [Identity].[ID]
        , [Identity].[FQN]
        , [Identity].[Type]
    FROM [Identity].[GetIdentityFromID](NULL) [Identity]";

        case ResultType.Object:
          return @"
          [Object].[ObjectID]
        , [Object].[ClassID]
        , [Class].[Name] AS [ClassName]
        , [Object].[Parent_ObjectID]
        , [ParentObject].[Name] AS [Parent_ObjectName]
        , [ParentObject].[DisplayName] AS [Parent_ObjectDisplayName]
        , [ParentObject].[ClassID] AS [Parent_ObjectClassID]
        , [ParentObjectClass].[Name] AS [Parent_ObjectClassName]
        , [Object].[Inherit]
        , [Object].[Propagate]
        , [Object].[Owner_IdentityID]
        , [ObjectOwner].[FQN] AS [Owner_IdentityFQN]
        , [ObjectOwner].[Type] AS [Owner_IdentityType]
        , [Object].[Name]
        , [Object].[DisplayName]
    FROM [Authorization].[Object]";
        case ResultType.AuditEntry:
          // The two CONVERT expressions have no alias of their own; the CTE column list names them
          // ModifiedByType and AffectedIdentityType by position.
          return @"
          [AuditID]
        , [LogTimestampUtc]
        , [ModifiedBy]
        , [Identity].[FQN]
        , CONVERT(INT, [Identity].[Type])
        , [Action]
        , [AuditLog].[ClassID]
        , [AuditLog].[ObjectID]
        , [AuditLog].[ActionID]
        , [AuditLog].[Name]
        , [AuditLog].[DisplayName]
        , [AuditLog].[AffectedIdentity]
        , [AffectedIdentity].[FQN]
        , CONVERT(INT, [AffectedIdentity].[Type])
        , [Rights]
    FROM [Authorization].[AuditLog]";
        default:
          throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, Resources.ResultTypeNotSupported, resultType));
      }
    }

    /// <summary>
    /// Builds the join text and checks it is complete. For example, an action query sorted by
    /// ObjectName leaves the Object flag set, because the action branch never joins objects, and
    /// the call throws NotSupportedException naming the leftover flags and the result type.
    /// </summary>
    private static string GetRelatedJoins(ResultType resultType, Criteria criteria)
    {
      StringBuilder sb = new StringBuilder();
      RelatedTypes relatedTypes = GetRelatedTypes(resultType, criteria);
      GetRelatedJoins(resultType, sb, ref relatedTypes);
      if (relatedTypes != RelatedTypes.None)
      {
        // At least one join type wasn't found.
        throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, Resources.RelatedTypesNotSupported, relatedTypes, resultType));
      }

      return sb.ToString();
    }

    /// <summary>
    /// Writes the joins for one result type and clears every flag it satisfies from relatedTypes,
    /// which is passed by reference. Each branch first clears the flag of its own table, because
    /// FROM already supplies it. The audit entry branch calls back into this method for actions,
    /// classes and objects.
    /// </summary>
    private static void GetRelatedJoins(ResultType resultType, StringBuilder sb, ref RelatedTypes relatedTypes)
    {
      switch (resultType)
      {
        case ResultType.AuditEntry:
          // Holds only the flags the audit log cannot join directly, such as ClassOwner or
          // ObjectOwner. It is handed by reference to each nested call, so a flag consumed in one
          // nested call is not joined again by a later one.
          RelatedTypes relatedJoins = relatedTypes & ~(RelatedTypes.Identity | RelatedTypes.Action | RelatedTypes.Class | RelatedTypes.Object | RelatedTypes.AuditEntry | RelatedTypes.AffectedIdentity);
          if ((relatedTypes & RelatedTypes.Identity) != 0)
          {
            sb.AppendLine(RELATED_AUDITENTRY_RESPONSIBLEIDENTITY_JOIN);
          }

          if ((relatedTypes & RelatedTypes.AffectedIdentity) != 0)
          {
            sb.AppendLine(RELATED_AUDITENTRY_AFFECTEDIDENTITY_JOIN);
          }

          if ((relatedTypes & RelatedTypes.Action) != 0)
          {
            sb.AppendLine(RELATED_AUDITENTRY_ACTION_JOIN);
            // The nested action call adds the joins that hang off [Action], such as the action's
            // class, and clears those flags from relatedJoins.
            GetRelatedJoins(ResultType.Action, sb, ref relatedJoins);
          }

          if ((relatedTypes & RelatedTypes.Class) != 0)
          {
            sb.AppendLine(RELATED_AUDITENTRY_CLASS_JOIN);
            GetRelatedJoins(ResultType.Class, sb, ref relatedJoins);
          }

          if ((relatedTypes & RelatedTypes.Object) != 0)
          {
            sb.AppendLine(RELATED_AUDITENTRY_OBJECT_JOIN);
            GetRelatedJoins(ResultType.Object, sb, ref relatedJoins);
          }

          // Hands back only what the nested calls could not satisfy. The audit log's own flags are
          // dropped because the joins above satisfied them or were not asked for.
          relatedTypes = relatedJoins;

          break;
        case ResultType.Class:
          relatedTypes = relatedTypes & ~RelatedTypes.Class;
          // An Identity flag is met with the owner join. In a class query, identity columns are
          // read through [ClassOwner], as the sort mapping above shows.
          if ((relatedTypes & RelatedTypes.Identity) != 0 || (relatedTypes & RelatedTypes.ClassOwner) != 0)
          {
            sb.AppendLine(RELATED_CLASS_OWNER_JOIN);
            relatedTypes = relatedTypes & ~(RelatedTypes.ClassOwner | RelatedTypes.Identity);
          }

          if ((relatedTypes & RelatedTypes.ParentClass) != 0)
          {
            sb.AppendLine(RELATED_CLASS_PARENTCLASS_JOIN);
            relatedTypes = relatedTypes & ~RelatedTypes.ParentClass;
          }

          if ((relatedTypes & RelatedTypes.Action) != 0)
          {
            sb.AppendLine(RELATED_CLASS_ACTION_JOIN);
            relatedTypes = relatedTypes & ~RelatedTypes.Action;
          }

          // ParentObject needs [Object] first, so the object join is written here and the Object
          // flag is cleared, which keeps the next check from writing a second object join.
          if ((relatedTypes & RelatedTypes.ParentObject) != 0)
          {
            sb.AppendLine(RELATED_CLASS_OBJECT_JOIN);
            sb.AppendLine(RELATED_OBJECT_PARENTOBJECT_JOIN);
            relatedTypes = relatedTypes & ~RelatedTypes.Object;
            relatedTypes = relatedTypes & ~RelatedTypes.ParentObject;
          }

          if ((relatedTypes & RelatedTypes.Object) != 0)
          {
            sb.AppendLine(RELATED_CLASS_OBJECT_JOIN);
            relatedTypes = relatedTypes & ~RelatedTypes.Object;
          }

          // Container and member joins start from [ClassOwner]. They depend on the owner join
          // above having been written earlier in the same query.
          if ((relatedTypes & RelatedTypes.IdentityContainer) != 0)
          {
            sb.AppendLine(RELATED_CLASSOWNER_CONTAINER_JOIN);
            relatedTypes = relatedTypes & ~RelatedTypes.IdentityContainer;
          }

          if ((relatedTypes & RelatedTypes.IdentityMember) != 0)
          {
            sb.AppendLine(RELATED_CLASSOWNER_MEMBER_JOIN);
            relatedTypes = relatedTypes & ~RelatedTypes.IdentityMember;
          }

          break;
        case ResultType.Object:
          relatedTypes = relatedTypes & ~RelatedTypes.Object;
          // Either a Class flag or an ObjectClass flag is met by the single unaliased [Class]
          // join, and both flags are cleared so it is written once.
          if ((relatedTypes & RelatedTypes.Class) != 0 || (relatedTypes & RelatedTypes.ObjectClass) != 0)
          {
            sb.AppendLine(RELATED_OBJECT_CLASS_JOIN);
            relatedTypes = relatedTypes & ~(RelatedTypes.Class | RelatedTypes.ObjectClass);
          }

          if ((relatedTypes & RelatedTypes.Identity) != 0 || (relatedTypes & RelatedTypes.ObjectOwner) != 0)
          {
            sb.AppendLine(RELATED_OBJECT_OWNER_JOIN);
            relatedTypes = relatedTypes & ~(RelatedTypes.Identity | RelatedTypes.ObjectOwner);
          }

          // The parent-object-class join reads [ParentObject], so the two joins are always written
          // together and in this order, whichever of the two flags was requested.
          if ((relatedTypes & RelatedTypes.ParentObject) != 0 || (relatedTypes & RelatedTypes.ParentObjectClass) != 0)
          {
            sb.AppendLine(RELATED_OBJECT_PARENTOBJECT_JOIN);
            sb.AppendLine(RELATED_OBJECT_PARENTOBJECTCLASS_JOIN);
            relatedTypes = relatedTypes & ~(RelatedTypes.ParentObject | RelatedTypes.ParentObjectClass);
          }

          if ((relatedTypes & RelatedTypes.IdentityContainer) != 0)
          {
            sb.AppendLine(RELATED_OBJECTOWNER_CONTAINER_JOIN);
            relatedTypes = relatedTypes & ~(RelatedTypes.IdentityContainer);
          }

          if ((relatedTypes & RelatedTypes.IdentityMember) != 0)
          {
            sb.AppendLine(RELATED_OBJECTOWNER_MEMBER_JOIN);
            relatedTypes = relatedTypes & ~(RelatedTypes.IdentityMember);
          }

          break;
        case ResultType.Action:
          relatedTypes = relatedTypes & ~RelatedTypes.Action;
          // Both Class and ActionClass are met by the one [Class] join that GetFrom for actions
          // reads the class name from.
          if ((relatedTypes & RelatedTypes.Class) != 0 || (relatedTypes & RelatedTypes.ActionClass) != 0)
          {
            sb.AppendLine(RELATED_ACTION_CLASS_JOIN);
            relatedTypes = relatedTypes & ~(RelatedTypes.Class | RelatedTypes.ActionClass);
          }

          break;
        case ResultType.Identity:
          // Identity queries join only containers or members. Any other flag, such as Object, is
          // left set and is rejected by the caller.
          relatedTypes = relatedTypes & ~RelatedTypes.Identity;
          if ((relatedTypes & RelatedTypes.IdentityContainer) != 0)
          {
            sb.AppendLine(RELATED_IDENTITY_CONTAINER_JOIN);
            relatedTypes = relatedTypes & ~(RelatedTypes.IdentityContainer);
          }

          if ((relatedTypes & RelatedTypes.IdentityMember) != 0)
          {
            sb.AppendLine(RELATED_IDENTITY_MEMBER_JOIN);
            relatedTypes = relatedTypes & ~(RelatedTypes.IdentityMember);
          }

          break;
        default:
          throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, Resources.ResultTypeNotSupported, resultType));
      }
    }

    /// <summary>
    /// Turns one filter node into SQL: operators recurse through ParseOperator, properties become
    /// qualified columns, and values become parameters. Any other node type yields an empty string.
    /// </summary>
    private static string ParseFilter(Dictionary<string, object> queryParameters, Expression expression)
    {
      string r = String.Empty;
      OperatorExpression operation = expression as OperatorExpression;
      if (operation != null)
      {
        return ParseOperator(queryParameters, operation);
      }
      else
      {
        PropertyExpression property = expression as PropertyExpression;
        if (property != null)
        {
          return GetColumn(property);
        }
        else
        {
          ValueExpression value = expression as ValueExpression;
          if (value != null)
          {
            int index = 0;
            const string Prefix = "Value";
            string parameterName;
            // Picks the first free name counting up from Value1. If Value1 and Value2 are already
            // in the dictionary, this value is stored as Value3. Counting starts at 1 for every
            // value, so a filter with n values makes about n²/2 lookups.
            do
            {
              index++;
              parameterName = Prefix + index.ToString(NumberFormatInfo.InvariantInfo);
            }
            while (queryParameters.ContainsKey(parameterName));

            queryParameters.Add(parameterName, value.Value);
            // Only the parameter reference enters the SQL text; the value itself travels in the
            // dictionary.
            return "@" + parameterName;
          }
        }
      }

      return r;
    }

    /// <summary>
    /// Wraps each operator in parentheses so nested And and Or trees keep their grouping without
    /// relying on SQL operator precedence. Unary operators read Operands[0], and binary ones read
    /// Operands[0] and Operands[1].
    /// </summary>
    private static string ParseOperator(Dictionary<string, object> queryParameters, OperatorExpression operation)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("(");
      switch (operation.Operator)
      {
        case OperatorExpression.OperatorType.And:
          foreach (var operand in operation.Operands)
          {
            // The builder starts with "(", so a length greater than 1 means an operand was already
            // written and a separator is needed. For three operands this gives (a AND b AND c).
            if (sb.Length > 1)
            {
              sb.Append(" AND ");
            }

            sb.Append(ParseFilter(queryParameters, operand));
          }

          break;
        case OperatorExpression.OperatorType.Or:
          foreach (var operand in operation.Operands)
          {
            if (sb.Length > 1)
            {
              sb.Append(" OR ");
            }

            sb.Append(ParseFilter(queryParameters, operand));
          }

          break;
        case OperatorExpression.OperatorType.Not:
          sb.Append("NOT ");
          // The parenthesized operand follows NOT, giving for example (NOT (x = @Value1)).
          sb.Append(ParseFilter(queryParameters, operation.Operands[0]));
          break;
        case OperatorExpression.OperatorType.Contains:
        case OperatorExpression.OperatorType.EndsWith:
        case OperatorExpression.OperatorType.StartsWith:
          sb.Append(ParseFilter(queryParameters, operation.Operands[0]));
          sb.Append(" LIKE ");
          // The wildcard is added in SQL around the parameter, so the value is stored unchanged.
          // Contains gives col LIKE '%' + @Value1 + '%', StartsWith drops the leading '%', and
          // EndsWith drops the trailing one. Any % or _ inside the value still act as LIKE
          // wildcards.
          if (operation.Operator == OperatorExpression.OperatorType.Contains || operation.Operator == OperatorExpression.OperatorType.EndsWith)
          {
            sb.Append("'%' + ");
          }

          sb.Append(ParseFilter(queryParameters, operation.Operands[1]));
          if (operation.Operator == OperatorExpression.OperatorType.Contains || operation.Operator == OperatorExpression.OperatorType.StartsWith)
          {
            sb.Append(" + '%'");
          }

          break;
        case OperatorExpression.OperatorType.IsNull:
          sb.Append(ParseFilter(queryParameters, operation.Operands[0]));
          sb.Append(" IS NULL");
          break;
        case OperatorExpression.OperatorType.IsNotNull:
          sb.Append(ParseFilter(queryParameters, operation.Operands[0]));
          sb.Append(" IS NOT NULL");
          break;
        case OperatorExpression.OperatorType.IsTrue:
          sb.Append(ParseFilter(queryParameters, operation.Operands[0]));
          // Flags are compared as 1 and 0, so NULL is matched by neither IsTrue nor IsFalse.
          sb.Append(" = 1");
          break;
        case OperatorExpression.OperatorType.IsFalse:
          sb.Append(ParseFilter(queryParameters, operation.Operands[0]));
          sb.Append(" = 0");
          break;
        case OperatorExpression.OperatorType.Equals:
        case OperatorExpression.OperatorType.NotEquals:
        case OperatorExpression.OperatorType.GreaterThan:
        case OperatorExpression.OperatorType.GreaterThanEquals:
        case OperatorExpression.OperatorType.LessThan:
        case OperatorExpression.OperatorType.LessThanEquals:
          sb.Append(ParseFilter(queryParameters, operation.Operands[0]));
          sb.Append(" ");
          // The operator is written between the two operands, for example ([Class].[Name] <>
          // @Value1).
          sb.Append(GetComparisonOperator(operation.Operator));
          sb.Append(" ");
          sb.Append(ParseFilter(queryParameters, operation.Operands[1]));
          break;
      }

      sb.Append(")");
      return sb.ToString();
    }

    /// <summary>
    /// Maps comparison operators to T-SQL symbols. ParseOperator calls it only from its comparison
    /// cases, so the default branch is reached only if those cases and this switch drift apart.
    /// </summary>
    private static string GetComparisonOperator(OperatorExpression.OperatorType operatorType)
    {
      switch (operatorType)
      {
        case OperatorExpression.OperatorType.Equals:
          return "=";
        case OperatorExpression.OperatorType.NotEquals:
          return "<>";
        case OperatorExpression.OperatorType.GreaterThan:
          return ">";
        case OperatorExpression.OperatorType.GreaterThanEquals:
          return ">=";
        case OperatorExpression.OperatorType.LessThan:
          return "<";
        case OperatorExpression.OperatorType.LessThanEquals:
          return "<=";
        default:
          throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.OperatorTypeNotSupported, operatorType));
      }
    }
    #endregion Private Methods
    #endregion Methods
  }
}
