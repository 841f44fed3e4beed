namespace SourceCode.Management.Controls.Framework
{
    /// <summary>
    /// Values are grouped by hundreds or thousands and are not in declaration order. Sorting by
    /// value therefore gives a different order from the source.
    /// </summary>
    public enum StandardCommandId
    {
        /// <summary>
        /// Includes all of the active nodes.
        /// </summary>
        IncludeAll = 100,
        /// <summary>
        /// Excludes all of the active nodes.
        /// </summary>
        ExcludeAll = 200,
        /// <summary>
        /// Sits at 300, between the include and exclude group and the variable commands.
        /// </summary>
        AnalyzeAll = 300,
        /// <summary>
        /// Shows the variables.
        /// </summary>
        ShowVariables = 400,
        /// <summary>
        /// Methods the variable.
        /// </summary>
        AssignVariable = 500,
        /// <summary>
        /// Methods the filter.
        /// </summary>
        Filter = 900,

        /// <summary>
        /// 1700 is kept apart from the package group, which uses 1101 to 1304.
        /// </summary>
        AddItemToPackage = 1700,
        /// <summary>
        /// Uses the source.
        /// </summary>
        UseSource = 2000,
        /// <summary>
        /// Uses the target.
        /// </summary>
        UseTarget = 2100,
        /// <summary>
        /// Not package.
        /// </summary>
        Exclude = 2200,
        /// <summary>
        /// The package is included.
        /// </summary>
        Include = 2300,
        /// <summary>
        /// Methods the set as default.
        /// </summary>
        SetAsDefault = 2400,
        /// <summary>
        /// The change value
        /// </summary>
        ChangeValue = 2500,

        #region Standard commands id's
        /// <summary>
        /// The low ids 17 and 28 lie far below all the other groups, so they cannot clash with
        /// them.
        /// </summary>
        RemoveItem = 17,
        /// <summary>
        /// The calls the configure action command id
        /// </summary>
        Configure = 28,
        #endregion

        #region Package group commands
        /// <summary>
        /// The removes the package item command
        /// </summary>
        Remove = 1101,
        /// <summary>
        /// The remove all package items
        /// </summary>
        RemoveAll = 1102,
        /// <summary>
        /// The remove with dependencies.
        /// </summary>
        RemoveWithDependencies = 1103,
        /// <summary>
        /// The package data item
        /// </summary>
        IncludeData = 1201,
        /// <summary>
        /// Excludes the data item
        /// </summary>
        ExcludeData = 1202,
        /// <summary>
        /// Package item commands use 1301 to 1304, one per packaging variant.
        /// </summary>
        PackageItem = 1301,
        /// <summary>
        /// The package item with dependency
        /// </summary>
        PackageItemWithDep = 1302,
        /// <summary>
        /// The package item with dependency reference
        /// </summary>
        PackageItemWithDepRef = 1303,
        /// <summary>
        /// The package item by reference
        /// </summary>
        PackageByReference = 1304,
        #endregion
        /// <summary>
        /// The filter options use 601 to 606. Filter, at 900, is a separate id.
        /// </summary>
        FilterShowAll = 601,
        FilterShowDeploy = 602,
        FilterShowUse = 603,
        FilterShowConflictErrors = 604,
        FilterShowDefault = 605,
        FilterShowConflictIndirectErrors = 606,
        #region Analyze
        /// <summary>
        /// The analyze command id.
        /// </summary>
        Analyze = 1000,
        /// <summary>
        /// The auto analyze enable command id.
        /// </summary>
        AutoAnalyzeOn = 1001,
        /// <summary>
        /// The auto analyze disable command id.
        /// </summary>
        AutoAnalyzeOff = 1002,
        /// <summary>
        /// The analyze and reset command id
        /// </summary>
        AnalyzeAndReset = 1003,
        #endregion
    }
}
