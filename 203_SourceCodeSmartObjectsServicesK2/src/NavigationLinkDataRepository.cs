/*
 * Maps navigation links, link styles and target types between the Workspace stored procedures and
 * data objects, using the base class's ExecuteReader, ExecuteScalar and ExecuteNonQuery. Reads
 * pass a flat array of alternating parameter names and values, plus one of the three static
 * Populate methods that turns the rows into a list. Writes check IDs and required fields before
 * any database call, so bad input fails with an argument exception instead of at the procedure.
 */
namespace SourceCode.SmartObjects.Services.K2Management
{
  using System;
  using SourceCode.SmartObjects.Services.K2Management.Extensions;
  using SourceCode.SmartObjects.Services.K2Management.Properties;

  public class NavigationLinkDataRepository : DataRepositoryBase, INavigationLinkDataRepository
  {
    public NavigationLinkDataRepository(string connectionStringName) : base(connectionStringName)
    {
    }

    /// <summary>
    /// Each column ordinal is resolved once before the loop, and every row is then read by index. A
    /// missing column makes GetOrdinal throw before any row is consumed. Values go through the
    /// null-or-default reader extensions, and an empty result set gives an empty list, not null.
    /// </summary>
    private static System.Collections.Generic.List<NavigationLinkData> PopulateResultList(System.Data.IDataReader reader)
    {
      if (reader == null)
        throw new System.ArgumentNullException(nameof(reader));

      var resultList = new System.Collections.Generic.List<NavigationLinkData>();
      int ordinalId = reader.GetOrdinal("ID");
      int ordinalSchemeID = reader.GetOrdinal("SchemeID");
      int ordinalName = reader.GetOrdinal("Name");
      int ordinalDescription = reader.GetOrdinal("Description");
      int ordinalTooltip = reader.GetOrdinal("Tooltip");
      int ordinalStyleID = reader.GetOrdinal("StyleID");
      int ordinalStyleName = reader.GetOrdinal("StyleName");
      int ordinalSequence = reader.GetOrdinal("Sequence");
      int ordinalIsVisible = reader.GetOrdinal("IsVisible");
      int ordinalIcon = reader.GetOrdinal("Icon");
      int ordinalIconName = reader.GetOrdinal("IconName");
      int ordinalIconID = reader.GetOrdinal("IconID");
      int ordinalTargetTypeID = reader.GetOrdinal("TargetTypeID");
      int ordinalTargetTypeName = reader.GetOrdinal("TargetTypeName");
      int ordinalTargetPath = reader.GetOrdinal("TargetPath");
      int ordinalForceRefresh = reader.GetOrdinal("ForceRefresh");

      while (reader.Read())
      {
        resultList.Add(new NavigationLinkData
        {
          ID = reader.GetGuidOrNull(ordinalId),
          SchemeID = reader.GetGuidOrNull(ordinalSchemeID),
          Name = reader.GetStringOrDefault(ordinalName),
          Description = reader.GetStringOrDefault(ordinalDescription),
          Tooltip = reader.GetStringOrDefault(ordinalTooltip),
          StyleID = reader.GetGuidOrNull(ordinalStyleID),
          StyleName = reader.GetStringOrDefault(ordinalStyleName),
          Sequence = reader.GetInt32OrNull(ordinalSequence),
          IsVisible = reader.GetBooleanOrNull(ordinalIsVisible),
          Icon = reader.GetStringOrDefault(ordinalIcon),
          IconName = reader.GetStringOrDefault(ordinalIconName),
          IconID = reader.GetGuidOrNull(ordinalIconID),
          TargetTypeID = reader.GetGuidOrNull(ordinalTargetTypeID),
          TargetTypeName = reader.GetStringOrDefault(ordinalTargetTypeName),
          TargetPath = reader.GetStringOrDefault(ordinalTargetPath),
          ForceRefresh = reader.GetBooleanOrNull(ordinalForceRefresh)
        });
      }

      return resultList;
    }

    /// <summary>
    /// Follows the same pattern as PopulateResultList for the four style columns and feeds
    /// ListNavigationLinkStyles.
    /// </summary>
    private static System.Collections.Generic.List<NavigationLinkStyleData> PopulateStyleResultList(System.Data.IDataReader reader)
    {
      if (reader == null)
        throw new System.ArgumentNullException(nameof(reader));

      var resultList = new System.Collections.Generic.List<NavigationLinkStyleData>();
      int ordinalId = reader.GetOrdinal("ID");
      int ordinalName = reader.GetOrdinal("Name");
      int ordinalDescription = reader.GetOrdinal("Description");
      int ordinalIsSystem = reader.GetOrdinal("IsSystem");

      while (reader.Read())
      {
        resultList.Add(new NavigationLinkStyleData
        {
          ID = reader.GetGuidOrNull(ordinalId),
          Name = reader.GetStringOrDefault(ordinalName),
          Description = reader.GetStringOrDefault(ordinalDescription),
          IsSystem = reader.GetBooleanOrNull(ordinalIsSystem)
        });
      }

      return resultList;
    }

    /// <summary>
    /// Reads the three target type columns the same way and is used only by
    /// ListNavigationTargetTypes.
    /// </summary>
    private static System.Collections.Generic.List<NavigationTargetTypeData> PopulateTargetTypeResultList(System.Data.IDataReader reader)
    {
      if (reader == null)
        throw new System.ArgumentNullException(nameof(reader));

      var resultList = new System.Collections.Generic.List<NavigationTargetTypeData>();
      int ordinalId = reader.GetOrdinal("ID");
      int ordinalName = reader.GetOrdinal("Name");
      int ordinalDescription = reader.GetOrdinal("Description");

      while (reader.Read())
      {
        resultList.Add(new NavigationTargetTypeData
        {
          ID = reader.GetGuidOrNull(ordinalId),
          Name = reader.GetStringOrDefault(ordinalName),
          Description = reader.GetStringOrDefault(ordinalDescription)
        });
      }

      return resultList;
    }

    /// <summary>
    /// A null filter sends an empty parameter array. Otherwise every filter property goes as a
    /// name/value pair, with null values passed as they are. For example, index 0 holds "ID" and
    /// index 1 holds the filter's ID. How unset values act as filters is up to the select
    /// procedure.
    /// </summary>
    public System.Collections.Generic.IList<NavigationLinkData> List(NavigationLinkData navigationLinkDataFilter)
    {
      var parameters = navigationLinkDataFilter != null ? new object[]
      {
        nameof(NavigationLinkData.ID), navigationLinkDataFilter.ID,
        nameof(NavigationLinkData.SchemeID), navigationLinkDataFilter.SchemeID,
        nameof(NavigationLinkData.Name), navigationLinkDataFilter.Name,
        nameof(NavigationLinkData.Description), navigationLinkDataFilter.Description,
        nameof(NavigationLinkData.Tooltip), navigationLinkDataFilter.Tooltip,
        nameof(NavigationLinkData.StyleID), navigationLinkDataFilter.StyleID,
        nameof(NavigationLinkData.StyleName), navigationLinkDataFilter.StyleName,
        nameof(NavigationLinkData.Sequence), navigationLinkDataFilter.Sequence,
        nameof(NavigationLinkData.IsVisible), navigationLinkDataFilter.IsVisible,
        nameof(NavigationLinkData.Icon), navigationLinkDataFilter.Icon,
        nameof(NavigationLinkData.IconName), navigationLinkDataFilter.IconName,
        nameof(NavigationLinkData.IconID), navigationLinkDataFilter.IconID,
        nameof(NavigationLinkData.TargetTypeID), navigationLinkDataFilter.TargetTypeID,
        nameof(NavigationLinkData.TargetTypeName), navigationLinkDataFilter.TargetTypeName,
        nameof(NavigationLinkData.TargetPath), navigationLinkDataFilter.TargetPath,
        nameof(NavigationLinkData.ForceRefresh), navigationLinkDataFilter.ForceRefresh
      } : new object[0];

      // PopulateResultList is the delegate that turns the returned reader into the list given back
      // to the caller.
      return ExecuteReader("[Workspace].[NavigationLinkDataSelect]", PopulateResultList, parameters);
    }

    /// <summary>
    /// Reuses the list procedure with only the ID parameter and returns the first row, or null when
    /// no row comes back. Guid.Empty is rejected up front.
    /// </summary>
    public NavigationLinkData Load(System.Guid id)
    {
      if (id.Equals(System.Guid.Empty))
        throw new ArgumentOutOfRangeException(nameof(id));

      var navigationLinkData = ExecuteReader(
          commandText: "[Workspace].[NavigationLinkDataSelect]",
          generatorDelegate: PopulateResultList,
          parameters: new object[]
          {
            nameof(NavigationLinkData.ID), id
          });

      // The null-conditional also covers a null list: null?.Count > 0 evaluates to false, so the
      // method returns null instead of throwing.
      if (navigationLinkData?.Count > 0)
        return navigationLinkData[0];

      return null;
    }

    /// <summary>
    /// Inserts or updates one link after requiring a non-empty Name and a SchemeID that is present
    /// and not Guid.Empty.
    /// </summary>
    public System.Guid Save(NavigationLinkData navigationLinkData)
    {
      if (navigationLinkData == null)
        throw new System.ArgumentNullException(nameof(navigationLinkData));

      if (string.IsNullOrEmpty(navigationLinkData.Name))
        throw new ArgumentOutOfRangeException(nameof(NavigationLinkData.Name), Resources.ErrorWorkspaceNavigationItemNameNotSpecified);

      if (navigationLinkData.SchemeID is null || navigationLinkData.SchemeID.Value.Equals(System.Guid.Empty))
        throw new ArgumentOutOfRangeException(nameof(navigationLinkData.SchemeID), Resources.ErrorNavigationLinkSchemeIDNotSpecified);

      // A missing or empty ID gets a new Guid written back onto the caller's object, so after the
      // call the object carries the ID that was sent.
      if (navigationLinkData.ID is null || navigationLinkData.ID.Equals(System.Guid.Empty))
        navigationLinkData.ID = System.Guid.NewGuid();

      // StyleName and TargetTypeName, which List returns, are not sent; only the related IDs are.
      // A null IsVisible or ForceRefresh is sent as false, so a link saved with IsVisible unset is
      // stored with false.
      var parameters = new object[]
      {
        nameof(NavigationLinkData.ID), navigationLinkData.ID,
        nameof(NavigationLinkData.SchemeID), navigationLinkData.SchemeID,
        nameof(NavigationLinkData.Name), navigationLinkData.Name,
        nameof(NavigationLinkData.Description), navigationLinkData.Description,
        nameof(NavigationLinkData.Tooltip), navigationLinkData.Tooltip,
        nameof(NavigationLinkData.StyleID), navigationLinkData.StyleID,
        nameof(NavigationLinkData.Sequence), navigationLinkData.Sequence,
        nameof(NavigationLinkData.IsVisible), navigationLinkData.IsVisible ?? false,
        nameof(NavigationLinkData.Icon), navigationLinkData.Icon,
        nameof(NavigationLinkData.IconName), navigationLinkData.IconName,
        nameof(NavigationLinkData.IconID), navigationLinkData.IconID,
        nameof(NavigationLinkData.TargetTypeID), navigationLinkData.TargetTypeID, 
        nameof(NavigationLinkData.TargetPath), navigationLinkData.TargetPath,
        nameof(NavigationLinkData.ForceRefresh), navigationLinkData.ForceRefresh ?? false
      };

      // The return value is the procedure's scalar result read as a Guid, not the ID assigned
      // above.
      return ExecuteScalar<System.Guid>("[Workspace].[NavigationLinkDataUpdate]", parameters);
    }

    /// <summary>
    /// Rejects Guid.Empty before calling the delete procedure. The method returns nothing, so it
    /// does not report whether a row was removed.
    /// </summary>
    public void Delete(System.Guid id)
    {
      if (id.Equals(System.Guid.Empty))
        throw new System.ArgumentOutOfRangeException(nameof(id));

      ExecuteNonQuery(
        commandText: "[Workspace].[NavigationLinkDataDelete]",
        parameters: new object[]
        {
          nameof(NavigationLinkData.ID), id
        });
    }

    /// <summary>
    /// Asks whether a link named linkName exists under the header headerName in the given scheme,
    /// with StyleType fixed to "Header". Unlike the other methods, no argument is checked, and the
    /// parameter names are literal strings.
    /// </summary>
    public bool ExistsInHeader(System.Guid schemeID, string headerName, string linkName)
    {
      var parameters = new object[]
      {
        "SchemeID", schemeID,
        "HeaderName", headerName,
        "LinkName", linkName,
        "StyleType", "Header"
      };

      bool result = ExecuteScalar<bool>("[Workspace].[NavigationLinkExistsInHeader]", parameters);
      return result;
    }

    /// <summary>
    /// Changes only the visibility flag of one link. The value is sent as a parameter named
    /// "Visible", not IsVisible as in Save.
    /// </summary>
    public void SetItemVisible(System.Guid id, bool visible)
    {
      if (id.Equals(System.Guid.Empty))
        throw new System.ArgumentOutOfRangeException(nameof(id));

      ExecuteNonQuery(
          commandText: "[Workspace].[NavigationLinkDataSetVisible]",
          parameters: new object[]
          {
            nameof(NavigationLinkData.ID), id,
            "Visible", visible
          });
    }

    /// <summary>
    /// Uses the same null-filter rule as List: null sends no parameters, and otherwise all four
    /// style properties are sent as pairs.
    /// </summary>
    public System.Collections.Generic.IList<NavigationLinkStyleData> ListNavigationLinkStyles(NavigationLinkStyleData navigationLinkStyleDataFilter)
    {
      var parameters = navigationLinkStyleDataFilter != null ? new object[]
      {
        nameof(NavigationLinkStyleData.ID), navigationLinkStyleDataFilter.ID,
        nameof(NavigationLinkStyleData.Name), navigationLinkStyleDataFilter.Name,
        nameof(NavigationLinkStyleData.Description), navigationLinkStyleDataFilter.Description,
        nameof(NavigationLinkStyleData.IsSystem), navigationLinkStyleDataFilter.IsSystem
      } : new object[0];

      return ExecuteReader("[Workspace].[NavigationLinkStyleDataSelect]", PopulateStyleResultList, parameters);
    }

    /// <summary>
    /// Applies the same rule to the three target type properties; the trailing comma in the
    /// initializer adds no element.
    /// </summary>
    public System.Collections.Generic.IList<NavigationTargetTypeData> ListNavigationTargetTypes(NavigationTargetTypeData navigationTargetTypeDataFilter)
    {
      var parameters = navigationTargetTypeDataFilter != null ? new object[]
      {
        nameof(NavigationTargetTypeData.ID), navigationTargetTypeDataFilter.ID,
        nameof(NavigationTargetTypeData.Name), navigationTargetTypeDataFilter.Name,
        nameof(NavigationTargetTypeData.Description), navigationTargetTypeDataFilter.Description,
      } : new object[0];

      return ExecuteReader("[Workspace].[NavigationTargetTypeDataSelect]", PopulateTargetTypeResultList, parameters);
    }
  }
}
