/*
 * Reads and writes navigation scheme rows through stored procedures in the Workspace schema, using
 * the connection string name passed to the base class. Most public methods validate their
 * arguments first. Each then builds a flat object array that alternates parameter names with
 * values and hands it to a base-class execute helper. Queries share PopulateResultList as the row
 * mapper, which turns reader rows into NavigationSchemeData objects. Save and Create return the
 * Guid produced by the update procedure, while Delete, SetDefaultItem and SetItemVisible return
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;

using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Properties;

namespace SourceCode.SmartObjects.Services.K2Management
{
  public class NavigationSchemeDataRepository
    : DataRepositoryBase, INavigationSchemeDataRepository
  {
    public NavigationSchemeDataRepository(string connectionStringName)
      : base(connectionStringName)
    {
    }

    /// <summary>
    /// Maps every remaining row of the reader into a NavigationSchemeData. A null reader throws
    /// ArgumentNullException, and a reader with no rows yields an empty list rather than null.
    /// </summary>
    private static List<NavigationSchemeData> PopulateResultList(IDataReader reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException(nameof(reader));
      }

      var results = new List<NavigationSchemeData>();

      // Column ordinals are looked up once before the loop so each row is read by index.
      // GetOrdinal throws if the result set lacks any of these fourteen columns, so every
      // procedure that uses this mapper must return all of them.
      int idIndex = reader.GetOrdinal("ID");
      int nameIndex = reader.GetOrdinal("Name");
      int descriptionIndex = reader.GetOrdinal("Description");
      int tooltipIndex = reader.GetOrdinal("Tooltip");
      int isDefaultIndex = reader.GetOrdinal("IsDefault");
      int isSystemIndex = reader.GetOrdinal("IsSystem");
      int isVisibleIndex = reader.GetOrdinal("IsVisible");
      int iconIndex = reader.GetOrdinal("Icon");
      int iconNameIndex = reader.GetOrdinal("IconName");
      int iconIdIndex = reader.GetOrdinal("IconID");
      int targetTypeIdIndex = reader.GetOrdinal("TargetTypeID");
      int targetTypeNameIndex = reader.GetOrdinal("TargetTypeName");
      int targetPathIndex = reader.GetOrdinal("TargetPath");
      int forceRefreshIndex = reader.GetOrdinal("ForceRefresh");

      while (reader.Read())
      {
        var navigationSchemeData = new NavigationSchemeData
        {
          ID = reader.GetGuidOrNull(idIndex),
          Name = reader.GetStringOrDefault(nameIndex),
          Description = reader.GetStringOrDefault(descriptionIndex),
          Tooltip = reader.GetStringOrDefault(tooltipIndex),
          IsDefault = reader.GetBooleanOrNull(isDefaultIndex),
          IsSystem = reader.GetBooleanOrNull(isSystemIndex),
          IsVisible = reader.GetBooleanOrNull(isVisibleIndex),
          Icon = reader.GetStringOrDefault(iconIndex),
          IconName = reader.GetStringOrDefault(iconNameIndex),
          IconID = reader.GetGuidOrNull(iconIdIndex),
          TargetTypeID = reader.GetGuidOrNull(targetTypeIdIndex),
          TargetTypeName = reader.GetStringOrDefault(targetTypeNameIndex),
          TargetPath = reader.GetStringOrDefault(targetPathIndex),
          ForceRefresh = reader.GetBooleanOrNull(forceRefreshIndex)
        };

        results.Add(navigationSchemeData);
      }

      return results;
    }

    /// <summary>
    /// Passes the filter's fields as procedure parameters, every mapped field except
    /// TargetTypeName, with null fields passed as they are. A null filter sends no parameters at
    /// all.
    /// </summary>
    public IList<NavigationSchemeData> List(NavigationSchemeData navigationSchemeDataFilter)
    {
      object[] parameters;

      if (navigationSchemeDataFilter != null)
      {
        // Names and values alternate in one array, so each value must directly follow its name;
        // inserting a single item would shift every pair after it.
        parameters = new object[]
        {
          "ID", navigationSchemeDataFilter.ID,
          "Name", navigationSchemeDataFilter.Name,
          "Description", navigationSchemeDataFilter.Description,
          "Tooltip", navigationSchemeDataFilter.Tooltip,
          "IsDefault", navigationSchemeDataFilter.IsDefault,
          "IsSystem", navigationSchemeDataFilter.IsSystem,
          "IsVisible", navigationSchemeDataFilter.IsVisible,
          "Icon", navigationSchemeDataFilter.Icon,
          "IconName", navigationSchemeDataFilter.IconName,
          "IconID", navigationSchemeDataFilter.IconID,
          "TargetTypeID", navigationSchemeDataFilter.TargetTypeID,
          "TargetPath", navigationSchemeDataFilter.TargetPath,
          "ForceRefresh", navigationSchemeDataFilter.ForceRefresh,
        };
      }
      else
      {
        parameters = new object[0];
      }

      return ExecuteReader<NavigationSchemeData>("[Workspace].[NavigationSchemeDataSelect]", PopulateResultList, parameters);
    }

    /// <summary>
    /// Rejects Guid.Empty with ArgumentOutOfRangeException, then returns the first row the by-ID
    /// procedure yields, or null when the list is null or empty.
    /// </summary>
    public NavigationSchemeData Load(Guid id)
    {
      if (id.Equals(Guid.Empty))
      {
        throw new ArgumentOutOfRangeException(nameof(id));
      }

      var navigationSchemeList = ExecuteReader<NavigationSchemeData>(
        "[Workspace].[NavigationSchemeDataSelectByID]",
        PopulateResultList,
        new object[]
        {
          "ID", id,
        });

      if (navigationSchemeList != null && navigationSchemeList.Count > 0)
      {
        return navigationSchemeList[0];
      }

      return null;
    }

    /// <summary>
    /// Validates before touching the database: a null object, a null or empty Name, or a TargetPath
    /// that IsTargetPathValid rejects each throws. IsSystem and TargetTypeName are not sent, so
    /// they cannot be changed through Save.
    /// </summary>
    public Guid Save(NavigationSchemeData navigationSchemeData)
    {
      if (navigationSchemeData == null)
      {
        throw new ArgumentNullException(nameof(navigationSchemeData));
      }

      if (String.IsNullOrEmpty(navigationSchemeData.Name))
      {
        throw new ArgumentOutOfRangeException("Name", Resources.ErrorWorkspaceNameNotSpecified);
      }

      if (!navigationSchemeData.IsTargetPathValid())
      {
        throw new ArgumentOutOfRangeException("TargetPath", Resources.ErrorInvalidUrl);
      }

      var parameters = new object[]
      {
         "ID", navigationSchemeData.ID,
         "Name", navigationSchemeData.Name,
         "Description", navigationSchemeData.Description,
         "Tooltip", navigationSchemeData.Tooltip,
         "IsDefault", navigationSchemeData.IsDefault == null ? false : navigationSchemeData.IsDefault,
         "IsVisible", navigationSchemeData.IsVisible == null ? false : navigationSchemeData.IsVisible,
         "Icon", navigationSchemeData.Icon,
         "IconName", navigationSchemeData.IconName,
         "IconID", navigationSchemeData.IconID,
         "TargetTypeID", navigationSchemeData.TargetTypeID,
         "TargetPath", navigationSchemeData.TargetPath,
         "ForceRefresh", navigationSchemeData.ForceRefresh == null ? false : navigationSchemeData.ForceRefresh,
      };

      // The result is the Guid the update procedure produces.
      return ExecuteScalar<Guid>("[Workspace].[NavigationSchemeDataUpdate]", parameters);
    }

    /// <summary>
    /// Runs the same checks and false defaults as Save against the same update procedure, differing
    /// only in leaving ID out of the parameters.
    /// </summary>
    public Guid Create(NavigationSchemeData navigationSchemeData)
    {
      if (navigationSchemeData == null)
      {
        throw new ArgumentNullException(nameof(navigationSchemeData));
      }

      if (String.IsNullOrEmpty(navigationSchemeData.Name))
      {
        throw new ArgumentOutOfRangeException("Name", Resources.ErrorWorkspaceNameNotSpecified);
      }

      if (!navigationSchemeData.IsTargetPathValid())
      {
        throw new ArgumentOutOfRangeException("TargetPath", Resources.ErrorInvalidUrl);
      }

      var parameters = new object[]
      {
         "Name", navigationSchemeData.Name,
         "Description", navigationSchemeData.Description,
         "Tooltip", navigationSchemeData.Tooltip,
         "IsDefault", navigationSchemeData.IsDefault == null ? false : navigationSchemeData.IsDefault,
         "IsVisible", navigationSchemeData.IsVisible == null ? false : navigationSchemeData.IsVisible,
         "Icon", navigationSchemeData.Icon,
         "IconName", navigationSchemeData.IconName,
         "IconID", navigationSchemeData.IconID,
         "TargetTypeID", navigationSchemeData.TargetTypeID,
         "TargetPath", navigationSchemeData.TargetPath,
         "ForceRefresh", navigationSchemeData.ForceRefresh == null ? false : navigationSchemeData.ForceRefresh,
      };

      return ExecuteScalar<Guid>("[Workspace].[NavigationSchemeDataUpdate]", parameters);
    }

    /// <summary>
    /// Deletes by ID after rejecting Guid.Empty; nothing is returned, so a call for an ID with no
    /// row gives no signal here.
    /// </summary>
    public void Delete(Guid id)
    {
      if (id.Equals(Guid.Empty))
      {
        throw new ArgumentOutOfRangeException(nameof(id));
      }

      ExecuteNonQuery(
        "[Workspace].[NavigationSchemeDataDelete]",
        new object[]
        {
          "ID", id,
        });
    }

    /// <summary>
    /// Rejects Guid.Empty, then leaves the choice of default row to the set-default procedure.
    /// </summary>
    public void SetDefaultItem(Guid id)
    {
      if (id.Equals(Guid.Empty))
      {
        throw new ArgumentOutOfRangeException(nameof(id));
      }

      ExecuteNonQuery(
        "[Workspace].[NavigationSchemeDataSetDefault]",
        new object[]
        {
          "ID", id,
        });
    }

    /// <summary>
    /// Sends the flag under the parameter name Visible, not IsVisible as used elsewhere in this
    /// class.
    /// </summary>
    public void SetItemVisible(Guid id, bool visible)
    {
      if (id.Equals(Guid.Empty))
      {
        throw new ArgumentOutOfRangeException(nameof(id));
      }

      ExecuteNonQuery(
        "[Workspace].[NavigationSchemeDataSetVisible]",
        new object[]
        {
          "ID", id,
          "Visible", visible,
        });
    }
  }
}
