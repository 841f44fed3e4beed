/*
 * Offers several ways to read SharePoint list items. One runs a paged and sorted CAML query over
 * the client object model, and another picks a base query overload according to whether a content
 * type is set. The REST variants route their arguments, or values unpacked from an execution plan,
 * into one shared REST overload.
 */
namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Microsoft.SharePoint.Client;
  using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
  using SourceCode.SharePoint15.Client.Shared;

  public partial class ListItemFunctions : ListItemBaseFunctions
  {
    /// <summary>
    /// Makes two server round trips. The first loads the fields of this.List. The second runs the
    /// CAML query that was built from the internal names of the list parameter's fields.
    /// </summary>
    public IList<ListItem> GetPagedAndSortedListItems(List list, IList<RuntimeField> fields, bool includeFile, string folderPath, uint pageNumber, uint pageSize, bool recursiveAll, uint? pagingIndexStartingPosition, IDictionary<uint, uint> pagingAndSortingIdCollection)
    {
      //Get the list fields
      this.Context.ClientContext.Load(this.List, l => l.Fields);
      this.Context.ClientContext.ExecuteQuery();

      // The subtraction mixes a uint and an int, so C# evaluates it as a long and it cannot wrap
      // around. For example, page 3 with a size of 10 and 5 collected IDs gives 30 - 5 = 25, which
      // is more than 10, so the method returns null; page 2 with 10 IDs gives 10 and goes on.
      if (pageNumber * pageSize - pagingAndSortingIdCollection.Count > pageSize)
        return null;

      IList<string> fieldInternalNames = list.Fields.Select(field => field.InternalName).ToList();

      CamlQuery camlQuery = CamlQueryFunctions.CreatePagingAndSortingCamlQuery(null, pageSize, list, folderPath, true, pagingIndexStartingPosition, fieldInternalNames, pagingAndSortingIdCollection);

      var query = this.List.GetItems(camlQuery)
                            .IncludeWithDefaultProperties(li => li.ContentType,
                                                          li => li.ParentList.RootFolder.Name,
                                                          li => li.ContentType.Id,
                                                          li => li.ParentList.RootFolder.ServerRelativeUrl,
                                                          li => li.ParentList.Id
                                                          );


      // With files requested, File is included on the same items.
      if (includeFile)
        query = query.Include(li => li.File);

      IList<ListItem> listItems = this.Context.ClientContext.LoadQuery(query).ToList();

      // The query is only sent to the server here, after LoadQuery has registered it.
      this.Context.ClientContext.ExecuteQuery();

      // Date and time values are formatted in place on each returned item before the list is
      // handed back.
      foreach (ListItem listItem in listItems)
        this.FormatDateTimeFieldValues(listItem);

      return listItems;
    }

    public IList<ListItem> GetListItems(IList<RuntimeField> fields, string folder, uint rowLimit, bool recursiveAll, uint? pagingIdStartingPosition, Dictionary<string, string> orderByFields = null)
    {
      // With no content type, the overload that takes FileSystemObjectType.File is used. Otherwise
      // the overload without a file system object type is used. Both pass false for the third
      // argument.
      if (this.ContentType == null)
        return base.GetListItems(fields, folder, false, rowLimit, FileSystemObjectType.File, recursiveAll, pagingIdStartingPosition, orderByFields);
      else
        return base.GetListItems(fields, folder, false, rowLimit, recursiveAll, pagingIdStartingPosition, orderByFields);
    }

    public List<Dictionary<string, object>> GetListItemsViaREST(Guid listId, string listServerRelativeUrl, string siteUrl, List<RuntimeField> selectFields, List<RuntimeField> expandFields, List<RuntimeField> filterFields, string folderName, bool includeFolder, bool? recursive, uint? pagingItemStartingPosition, uint pageSize, string methodFilter, IList<RuntimeField> inputPropertyRuntimeFields, Dictionary<string, string> orderByFields, int serviceTimeout, string oAuthToken, bool isLookupThresholdSafe)
    {
      // Inserts null as the tenth argument, the rowLimit position, so this overload never caps
      // rows itself.
      return this.GetListItemsViaREST(listId, listServerRelativeUrl, siteUrl, selectFields, expandFields, filterFields, folderName, includeFolder, recursive, null, pagingItemStartingPosition, pageSize, methodFilter, inputPropertyRuntimeFields, orderByFields, serviceTimeout, oAuthToken, isLookupThresholdSafe);
    }

    public List<Dictionary<string, object>> GetListItemsWithoutLookupValuesViaREST(IClientExecutionPlanContext clientExecutionPlanContext)
    {
      var v = clientExecutionPlanContext.PlanData;
      Guid listId = v.ListId;
      uint? rowLimit = v.RowLimit;
      string siteUrl = v.SiteUrl;
      bool recursiveAll = v.Recursive;
      List<RuntimeField> selectFields = v.SelectFields;
      List<RuntimeField> expandFields = v.ExpandFields;
      List<RuntimeField> filterFields = v.FilterFields;
      string folder = v.Folder;
      int serviceTimeout = v.ServiceTimeOut;
      string oAuthToken = v.OAuthToken;
      string listServerRelativeUrl = v.ListServerRelativeUrl;
      var includeFolder = false;
      // The cast throws unless the context is a ClientExecutionPlanContext. IncludeFolders is read
      // only when the plan data has it, so includeFolder stays false when it is absent.
      if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("IncludeFolders"))
        includeFolder = v.IncludeFolders;

      // Passes a zero and nulls where the other overload passes its paging start, page size,
      // method filter, input fields and ordering, and passes true as the last flag.
      return this.GetListItemsViaREST(listId, listServerRelativeUrl, siteUrl, selectFields, expandFields, filterFields, folder, includeFolder, recursiveAll, rowLimit, 0, null, null, null, null, serviceTimeout, oAuthToken, true);
    }
  }
}
