/*
 * Builds SharePoint client-side read plans for groups, the users and members of a group,
 * principals, and whether a user belongs to any of a set of groups. Each public method reads
 * values from the input property list given at construction and writes selectors and parameters
 * into the PlanData of the shared ClientExecutionPlanContext. It then appends one or more commands
 * from ReadCommands, or from the SPUser or SPListItem command sets, to a new SPExecutionPlan and
 * returns it. Every method writes into the same PlanData object, so values set by one call stay
 * there for any later plan built on that context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans
{
  public class ReadPlanIndex
  {
    /// <summary>
    /// Input values for the current call; search-property lists derived from it are edited in place
    /// by the group-member methods.
    /// </summary>
    private readonly IList<Property> _inputProperties;
    /// <summary>
    /// Shared context whose PlanData every method fills; it is also attached to the returned plans.
    /// </summary>
    private readonly ClientExecutionPlanContext _clientExecutionPlanContext;

    public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
    {
      _inputProperties = inputProperties;
      _clientExecutionPlanContext = clientExecutionPlanContext;
    }

    #region Group Execution Plans

    /// <summary>
    /// Takes the group name from the Title input property and does not check it before building the
    /// lookup command.
    /// </summary>
    public IExecutionPlan GetGroupByNameExecutionPlan()
    {
      var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
      var planData = _clientExecutionPlanContext.PlanData;

      var groupName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);

      planData.GroupRetrievals = PropertyRetrievals.GetGroupRetrievals();

      var clientComman = ReadCommands.GetGroupByNameCommand(_clientExecutionPlanContext, groupName, true);
      executionPlan.Commands.Add(clientComman);

      executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;

      return executionPlan;
    }

    /// <summary>
    /// Non-numeric input such as "abc" fails TryParse and raises an ArgumentException naming the Id
    /// property, while "12" yields 12; negative numbers such as "-3" also parse and go on to the
    /// command.
    /// </summary>
    public IExecutionPlan GetGroupByIdExecutionPlan()
    {
      var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
      var planData = _clientExecutionPlanContext.PlanData;

      int id;

      if (!int.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name), out id))
      {
        throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.Id.DisplayName));
      }

      planData.GroupRetrievals = PropertyRetrievals.GetGroupRetrievals();

      var clientComman = ReadCommands.GetGroupByIdCommand(_clientExecutionPlanContext, id, true);
      executionPlan.Commands.Add(clientComman);

      executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;

      return executionPlan;
    }

    /// <summary>
    /// The search field named Title is treated as the group name and taken out of the filters, and
    /// a UserTitle field is renamed to Title so it filters users by their own title. For example,
    /// Title="Owners" and UserTitle="X" give groupName "Owners" and one remaining filter Title="X".
    /// </summary>
    public IExecutionPlan GetUsersForGroupByTitleExecutionPlan()
    {
      var searchProperties = _inputProperties.GetQueryFieldsFromSearchProperties();
      string groupName = null;
      if (searchProperties.Any())
      {
        var groupTitleQueryFieldIndex = -1;
        // If several Title fields are present, the last one sets the group name and only that one
        // is removed. Renaming a field to Title inside the loop is safe because each field is
        // tested once and the renamed field has already been passed.
        for (var i = 0; i < searchProperties.Count; i++)
        {
          var queryField = searchProperties[i];
          if (queryField.PropertyName.Equals("Title", StringComparison.OrdinalIgnoreCase))
          {
            groupName = queryField.PropertyValue.ToString();
            groupTitleQueryFieldIndex = i;
          }
          else
          {
            if (queryField.PropertyName.Equals("UserTitle", StringComparison.OrdinalIgnoreCase))
            {
              queryField.PropertyName = "Title";
            }
          }
        }

        // Removal happens after the loop so the stored index still points at the right element;
        // with no Title field, groupName stays null and all filters are kept.
        if (groupTitleQueryFieldIndex > -1)
        {
          searchProperties.RemoveAt(groupTitleQueryFieldIndex);
        }
      }

      var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
      var planData = _clientExecutionPlanContext.PlanData;
      // Records name-based lookup in PlanData, so later steps can tell this path apart from the
      // Id-based member plans, which set Id instead.
      planData.GroupByName = true;
      planData.GroupName = groupName;
      planData.UserRetrievals = Operations.SPUser.Plans.PropertyRetrievals.GetUserGroupsRetrievals();

      var clientCommand = ReadCommands.GetUsersFromGroupByNameCommand(_clientExecutionPlanContext, groupName, searchProperties, true);
      executionPlan.Commands.Add(clientCommand);

      return executionPlan;
    }

    /// <summary>
    /// Same Title and UserTitle handling as the users plan above, but the command it builds asks
    /// for the group's members.
    /// </summary>
    public IExecutionPlan GetMembersForGroupByTitleExecutionPlan()
    {
      var searchProperties = _inputProperties.GetQueryFieldsFromSearchProperties();
      string groupName = null;
      if (searchProperties.Any())
      {
        var groupTitleQueryFieldIndex = -1;
        for (var i = 0; i < searchProperties.Count; i++)
        {
          var queryField = searchProperties[i];
          if (queryField.PropertyName.Equals("Title", StringComparison.OrdinalIgnoreCase))
          {
            groupName = queryField.PropertyValue.ToString();
            groupTitleQueryFieldIndex = i;
          }
          else
          {
            if (queryField.PropertyName.Equals("UserTitle", StringComparison.OrdinalIgnoreCase))
            {
              queryField.PropertyName = "Title";
            }
          }
        }

        if (groupTitleQueryFieldIndex > -1)
        {
          searchProperties.RemoveAt(groupTitleQueryFieldIndex);
        }
      }

      var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
      var planData = _clientExecutionPlanContext.PlanData;
      planData.GroupByName = true;
      planData.GroupName = groupName;
      planData.UserRetrievals = Operations.SPUser.Plans.PropertyRetrievals.GetUserGroupsRetrievals();

      var clientCommand = ReadCommands.GetMembersFromGroupByNameCommand(_clientExecutionPlanContext, groupName, searchProperties, true);
      executionPlan.Commands.Add(clientCommand);

      return executionPlan;
    }

    /// <summary>
    /// The Id search field selects the group and is removed from the filters, and UserTitle is
    /// renamed to Title as in the title-based plans. int.Parse throws a FormatException for a
    /// non-numeric value.
    /// </summary>
    public IExecutionPlan GetMembersForGroupByIdExecutionPlan()
    {
      var searchProperties = _inputProperties.GetQueryFieldsFromSearchProperties();
      var id = -1;
      if (searchProperties.Any())
      {
        var groupIdQueryFieldIndex = -1;
        for (var i = 0; i < searchProperties.Count; i++)
        {
          var queryField = searchProperties[i];
          if (queryField.PropertyName.Equals("Id", StringComparison.OrdinalIgnoreCase))
          {
            id = int.Parse(queryField.PropertyValue.ToString());
            groupIdQueryFieldIndex = i;
          }
          else
          {
            if (queryField.PropertyName.Equals("UserTitle", StringComparison.OrdinalIgnoreCase))
            {
              queryField.PropertyName = "Title";
            }
          }
        }

        if (groupIdQueryFieldIndex > -1)
        {
          searchProperties.RemoveAt(groupIdQueryFieldIndex);
        }
      }

      // Missing Id leaves the default -1, so a call without an Id field, or with a negative Id,
      // ends here with an ArgumentOutOfRangeException.
      if (id < 0)
      {
        throw new ArgumentOutOfRangeException(string.Format(Properties.Resources.error_UserOrGroupWithIdNotFound, id));
      }

      var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
      var planData = _clientExecutionPlanContext.PlanData;
      // Only Id is set here; GroupByName and GroupName are left as they were in the shared
      // PlanData.
      planData.Id = id;
      planData.UserRetrievals = Operations.SPUser.Plans.PropertyRetrievals.GetUserGroupsRetrievals();

      var clientCommand = ReadCommands.GetMembersForGroupByIdCommmand(_clientExecutionPlanContext, id, searchProperties, true);
      executionPlan.Commands.Add(clientCommand);

      return executionPlan;
    }

    /// <summary>
    /// Mirrors the members-by-Id plan, differing only in the command it adds.
    /// </summary>
    public IExecutionPlan GetUsersForGroupByIdExecutionPlan()
    {
      var searchProperties = _inputProperties.GetQueryFieldsFromSearchProperties();
      var id = -1;
      if (searchProperties.Any())
      {
        var groupIdQueryFieldIndex = -1;
        for (var i = 0; i < searchProperties.Count; i++)
        {
          var queryField = searchProperties[i];
          if (queryField.PropertyName.Equals("Id", StringComparison.OrdinalIgnoreCase))
          {
            id = int.Parse(queryField.PropertyValue.ToString());
            groupIdQueryFieldIndex = i;
          }
          else
          {
            if (queryField.PropertyName.Equals("UserTitle", StringComparison.OrdinalIgnoreCase))
            {
              queryField.PropertyName = "Title";
            }
          }
        }

        if (groupIdQueryFieldIndex > -1)
        {
          searchProperties.RemoveAt(groupIdQueryFieldIndex);
        }
      }

      if (id < 0)
      {
        throw new ArgumentOutOfRangeException(string.Format(Properties.Resources.error_UserOrGroupWithIdNotFound, id));
      }

      var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
      var planData = _clientExecutionPlanContext.PlanData;
      planData.Id = id;
      planData.UserRetrievals = Operations.SPUser.Plans.PropertyRetrievals.GetUserGroupsRetrievals();

      var clientCommand = ReadCommands.GetUsersForGroupByIdCommmand(_clientExecutionPlanContext, id, searchProperties, true);
      executionPlan.Commands.Add(clientCommand);

      return executionPlan;
    }

    /// <summary>
    /// GroupIds is split on ';' with empty entries dropped, so "3;;7;" gives ids 3 and 7; any
    /// non-numeric entry stops the whole call with an ArgumentOutOfRangeException.
    /// </summary>
    public IExecutionPlan GetGroupTitlesForIdsExecutionPlan()
    {
      var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
      var planData = _clientExecutionPlanContext.PlanData;
      var groupIds = _inputProperties.GetPropertyStringValue(PropertyDefinitions.GroupIds.Name).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
      var ids = new List<int>();

      foreach (var groupId in groupIds)
      {
        int convertedId;
        if (!int.TryParse(groupId, out convertedId))
        {
          throw new ArgumentOutOfRangeException(Properties.Resources.error_InvalidIdFormat);
        }

        ids.Add(convertedId);
      }

      // Only Title and Id are loaded for each group, fewer fields than the shared group retrievals
      // used by the other group plans.
      planData.GroupRetrievals = new Expression<Func<Group, object>>[] { g => g.Title, g => g.Id };

      var clientCommand = ReadCommands.GetGroupsByIdsCommand(_clientExecutionPlanContext, ids, true);
      executionPlan.Commands.Add(clientCommand);

      executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;

      return executionPlan;
    }

    /// <summary>
    /// Builds the ordinary groups plan, then queues a load of the web's Title on the same client
    /// context so the site title comes back with the group results.
    /// </summary>
    public IExecutionPlan GetGroupsForSiteExecutionPlan()
    {
      var planContext = GetGroupsExecutionPlan();

      planContext.ClientExecutionPlanContext.Context.ClientContext.Load(planContext.ClientExecutionPlanContext.Context.ClientContext.Web, w => w.Title);

      return planContext;
    }

    /// <summary>
    /// Passes every search property unchanged as a filter to the groups command.
    /// </summary>
    public IExecutionPlan GetGroupsExecutionPlan()
    {
      var searchProperties = _inputProperties.GetQueryFieldsFromSearchProperties();

      var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
      var planData = _clientExecutionPlanContext.PlanData;

      planData.GroupRetrievals = PropertyRetrievals.GetGroupRetrievals();

      var clientComman = ReadCommands.GetGroupsCommand(_clientExecutionPlanContext, searchProperties, true);
      executionPlan.Commands.Add(clientComman);
      executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;

      return executionPlan;
    }

    #endregion Group Execution Plans

    #region Principal Execution Plans

    public IExecutionPlan GetPrincipalsExecutionPlan()
    {
      var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
      var planData = _clientExecutionPlanContext.PlanData;

      //Get relevant IDs
      planData.IDs = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);

      var clientComman = ReadCommands.GetPrincipalsCommmand(_clientExecutionPlanContext, _inputProperties);
      executionPlan.Commands.Add(clientComman);

      executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;

      return executionPlan;
    }

    /// <summary>
    /// Reads principals as items of the site user info list, with one ID filter per entry in
    /// GroupIds joined by Or, so an item matches if its ID equals any listed value.
    /// </summary>
    public IExecutionPlan GetPrincipalsByIdsExecutionPlan()
    {
      var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
      var planData = _clientExecutionPlanContext.PlanData;
      RuntimeHelper.BuildBasicRuntimeFieldListFromProperties(_inputProperties);

      var idQueryFields = new List<RuntimeField>();

      var groupIds = _inputProperties.GetPropertyStringValue(PropertyDefinitions.GroupIds.Name);

      // A null GroupIds becomes an empty string so the Split below cannot fail.
      if (groupIds == null)
        groupIds = string.Empty;

      // Without RemoveEmptyEntries, an empty string gives one empty ID filter, and "4;;9" gives
      // three filters, one of them empty.
      var ids = groupIds.Split(new[] { ';' });

      foreach (var id in ids)
      {
        idQueryFields.Add(new RuntimeField("ID", id));
      }

      // List retrievals load fields, base type and root folder URL, and item retrievals load Id
      // and FileSystemObjectType.
      planData.ListRetrievals = new Expression<Func<List, object>>[] { l => l.Fields, l => l.BaseType, l => l.RootFolder.ServerRelativeUrl };
      planData.List = _clientExecutionPlanContext.Context.ClientContext.Web.SiteUserInfoList;
      planData.ListItemRetrievals = new Expression<Func<ListItem, object>>[] { li => li.Id, li => li.FileSystemObjectType };

      // Only these four columns are requested from each user info list item.
      var viewFields = new List<string>(){
      "ID",
      "Name",
      "Title",
      "ContentTypeId"
      };
      // Flat read of a generic list, with the view fields above included in the query.
      planData.RecursiveAll = false;
      planData.IncludeViewFields = true;
      planData.ListBaseType = BaseType.GenericList;
      // Or makes the per-ID filters alternatives rather than requirements that must all hold.
      planData.FilterCombination = "Or";

      var clientComman = Operations.SPListItem.Plans.ReadCommands.GetListItemsCommand(
          _clientExecutionPlanContext,
          idQueryFields,
          null,
          viewFields,
          null,
          0,
          0,
          true);
      executionPlan.Commands.Add(clientComman);

      executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;

      return executionPlan;
    }

    #endregion
  

    /// <summary>
    /// Whether the user given by UserLogInName is in any of the groups given by GroupIds
    /// (separated by ';').
    /// </summary>
    public IExecutionPlan GetIsUserInAnyOneGroupExecutionPlan()
    {
      var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
      var loginName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.UserLogInName.Name);
      var ids = new List<int>();

      // A missing GroupIds is coalesced to an empty string, giving an empty id list instead of an
      // exception; empty entries are dropped, and a non-numeric entry throws.
      foreach (var groupId in (_inputProperties.GetPropertyStringValue(PropertyDefinitions.GroupIds.Name) ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
      {
        int convertedId;
        if (!int.TryParse(groupId, out convertedId))
        {
          throw new ArgumentOutOfRangeException(Properties.Resources.error_InvalidIdFormat);
        }

        ids.Add(convertedId);
      }

      // Sets the user property selectors in the shared PlanData before the user lookup command is
      // built.
      _clientExecutionPlanContext.PlanData.UserRetrievals = Operations.SPUser.Plans.PropertyRetrievals.GetUserGroupsRetrievals();

      // Adds three commands in order: load the listed groups, find the user by login name, then
      // run the any-group membership check, which is added last after both lookups.
      executionPlan.Commands.Add(ReadCommands.GetGroupsByIdsCommand(_clientExecutionPlanContext, ids, true));
      executionPlan.Commands.Add(Operations.SPUser.Plans.ReadCommands.GetUserByLoginNameCommand(_clientExecutionPlanContext, loginName, false));
      executionPlan.Commands.Add(Operations.SPUser.Plans.ReadCommands.IsUserInAnyGroupsCommand(_clientExecutionPlanContext, true));

      executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;

      return executionPlan;
    }
  }
}
