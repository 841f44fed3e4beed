/*
 * Gathers the string names the server provider shares with its SQL database: a connection string
 * name, schema-qualified stored procedure names, procedure parameter names and result column
 * names. Each group sits in its own nested class, so callers write Constants.Sprocs.GetProcess or
 * Constants.ColumnNames.Owner. Every member is a const, so its value is copied into each calling
 * assembly at build time, and changing one means rebuilding those callers. None of the parameter
 * names carries an @ prefix or a type, so the code that builds commands supplies those.
 */
namespace SourceCode.WebDesigner.ServerProvider
{
  public class Constants
  {
    /// <summary>
    /// This is a plain name without schema brackets, separate from Sprocs.CleanupProcessHistory,
    /// which holds the bracketed procedure name made of the same words.
    /// </summary>
    public const string CleanupProcessHistoryKey = "CleanupProcessHistory";
    #region Nested type: ConnectionStrings
    /// <summary>
    /// This class holds names of configuration entries, not connection strings themselves.
    /// </summary>
    public class ConnectionStrings
    {
      /// <summary>
      /// The value is matched as text against a configuration entry, so renaming that entry means
      /// changing this value too.
      /// </summary>
      public const string WorkflowDesignerSql = "WebWorkflowDB";
    }
    #endregion

    #region Nested type: Sprocs
    /// <summary>
    /// All of the Sprocs used in this project.
    /// </summary>
    public class Sprocs
    {
      #region Toolbox Sprocs
      /// <summary>
      /// Each value is in [schema].[name] form, so it can be used as stored procedure command text
      /// as it stands.
      /// </summary>
      public const string GetShapes = "[Designer].[GetShapes]";
      public const string GetContextHash = "[Designer].[GetContextHash]";
      public const string GetEnvironmentId = "[Designer].[GetEnvironmentId]";
      public const string GetHash = "[Designer].[GetHash]";
      public const string GetEnvironmentWizardCategories = "[Designer].[GetEnvironmentWizardCategories]";
      public const string GetEnvironmentWizardParentCategories = "[Designer].[GetEnvironmentWizardParentCategories]";
      public const string GetCategoryWizards = "[Designer].[GetCategoryWizards]";
      public const string GetEnvironmentWizards = "[Designer].[GetEnvironmentWizards]";
      public const string GetEnvironmentWizardsConfig = "[Designer].[GetEnvironmentWizardsConfig]";
      public const string GetWizardInfo = "[Designer].[GetWizardInfo]";
      public const string GetWizardUrlInfo = "[Designer].[GetWizardUrlInfo]";
      public const string CheckCategoryForHash = "[Designer].[CheckCategoryForHash]";
      public const string InsertContextHash = "[Designer].[InsertContextHash]";
      #endregion

      #region Designer Sprocs

      /// <summary>
      /// Everything in this group sits in the Designer schema except ErrorLogCreate.
      /// </summary>
      public const string SaveProcess = "[Designer].[SaveProcess]";
      public const string SaveKprx = "[Designer].[SaveKprx]";
      public const string DeleteProcessById = "[Designer].[DeleteProcessById]";
      public const string DeleteProcessByName = "[Designer].[DeleteProcessByName]";
      public const string SaveProcessSharing = "[Designer].[SaveProcessSharing]";
      public const string GetProcess = "[Designer].[GetProcess]";
      public const string GetProcessPerId = "[Designer].[GetProcessPerId]";
      public const string GetProcessKprxPerId = "[Designer].[GetProcessKprxPerId]";
      public const string GetProcessPerProcId = "[Designer].[GetProcessPerProcId]";
      public const string GetProcessPerUsername = "[Designer].[GetProcessPerUsername]";
      public const string GetProcessUserProcessName = "[Designer].[GetProcessUserProcessName]";
      public const string GetProcessSharing = "[Designer].[GetProcessSharing]";
      public const string GetProcessStatus = " [Designer].[GetProcessStatus]";
      public const string UnlockSharedProcess = "[Designer].[UnlockSharedProcess]";
      public const string UpdateProcessStatus = "[Designer].[UpdateProcessStatus]";
      /// <summary>
      /// This procedure lives in the Server schema, and its procedure name differs from the
      /// constant name.
      /// </summary>
      public const string ErrorLogCreate = "[Server].[kErrorLogCreate]";
      public const string SaveProcessFunction = "[Designer].[SaveProcessFunction]";
      public const string GetProcessFunctionPerUsername = "[Designer].[GetProcessFunctionPerUsername]";
      public const string GetProcessesPerUser = "[Designer].[GetProcessesPerUser]";
      public const string GetProcessesPerLimit = "[Designer].[GetProcessesPerLimit]";
      public const string GetProcessesPerIds = "[Designer].[GetProcessesPerIds]";
      public const string GetProcessesPerNames = "[Designer].[GetProcessesPerNames]";
      public const string GetProcessNameById = "[Designer].[GetProcessNameById]";
      public const string GetAllProcessNames = "[Designer].[GetAllProcessNames]";
      public const string GetUserOptionsTips = "[Designer].[GetUserOptionsTips]";
      public const string GetUserOptions = "[Designer].[GetUserOptions]";
      public const string SetUserOptions = "[Designer].[SetUserOptions]";
      public const string SetUserOptionsTips = "[Designer].[SetUserOptionsTips]";
      public const string SetAllUserOptionsTips = "[Designer].[SetAllUserOptionsTips]";
      public const string UserOptionsInsertMissingData = "[Designer].[UserOptionsInsertMissingData]";
      public const string ConfirmProcessByName = "[Designer].[ConfirmProcessByName]";
      public const string UpdateStepActivationStatus = "[Designer].[UpdateStepActivationStatus]";
      public const string UpdateStepActivationStatusPerCategory = "[Designer].[UpdateStepActivationStatusPerCategory]";
      public const string UnlockProcess = "[Designer].[UnlockProcess]";
      public const string CheckCollabKprx = "[Designer].[CheckCollabKprx]";
      public const string GetProcessIDByName = "[Designer].[GetProcessIDByName]";
      public const string CreateCustomWizardCategory = "[Designer].[CreateCustomWizardCategory]";
      public const string CreateCustomWizardAndLink = "[Designer].[CreateCustomWizardAndLink]";
      public const string RemoveCustomWizardAndUnlink = "[Designer].[RemoveCustomWizardAndUnlink]";
      public const string RemoveCustomWizardCategories = "[Designer].[RemoveCustomWizardCategories]";
      public const string GetCustomStep = "[Designer].[GetCustomStep]";
      public const string GetCustomSteps = "[Designer].[GetCustomSteps]";
      /// <summary>
      /// The constant name and the procedure name differ in wording, so search by value when
      /// tracing calls to this procedure.
      /// </summary>
      public const string GetCustomStepToolboxPathByWizardId = "[Designer].[GetCustomStepsToolboxPathsAndIds]";
      public const string CleanupProcessHistory = "[Designer].[CleanupProcessHistory]";

      #endregion

    }
    #endregion

    #region Nested type: SprocsParamNames
    /// <summary>
    /// Several entries share a value, so the same parameter can be reached under different constant
    /// names.
    /// </summary>
    public class SprocsParamNames
    {
      /// <summary>
      /// The value is "Id", so the all-capitals casing of the constant name does not carry over.
      /// </summary>
      public const string ID = "Id";
      public const string ProcessId = "ProcessId";
      public const string UserName = "UserName";
      public const string Limit = "Limit";
      public const string JsonId = "JsonId";
      public const string ProcessName = "ProcessName";
      public const string ProcessJson = "ProcessJson";
      public const string Status = "Status";
      public const string DesignerVersion = "DesignerVersion";
      /// <summary>
      /// ProcID and ProcessId have different values, so they name different parameters.
      /// </summary>
      public const string ProcID = "ProcID";
      public const string Environment = "Environment";
      public const string PlugId = "PlugId";
      public const string EnvId = "EnvId";
      public const string Check = "Check";
      public const string CatName = "CatName";
      public const string Name = "Name";
      /// <summary>
      /// Env and Environment have different values and name different parameters.
      /// </summary>
      public const string Env = "Env";
      public const string Unlock = "Unlock";
      public const string ProcessVersionNumber = "ProcessVersionNumber";
      public const string ClientIdentifier = "ClientIdentifier";
      public const string ToolboxPath = "ToolboxPath";
      public const string Guid = "Guid";
      public const string Description = "Description";
      public const string CategoryId = "CategoryId";
      /// <summary>
      /// This has the same value as Name, so both constants reach the same parameter, and changing
      /// one without the other splits them.
      /// </summary>
      public const string CustomStepName = "Name";
      /// <summary>
      /// This has the same value as ToolboxPath, so the two constants are interchangeable at run
      /// time.
      /// </summary>
      public const string CustomStepToolboxPath = "ToolboxPath";
      public const string UpdateHistory = "UpdateHistory";
    }
    #endregion

    #region Nested type: ColumnNames
    // ReSharper disable InconsistentNaming
    public class ColumnNames
    {
      /// <summary>
      /// These names suit the columnName argument of DataReaderExt.SafeGetString and SafeGetInt,
      /// which return string.Empty or int.MinValue when the column holds DBNull.
      /// </summary>
      public const string ProcessName = "ProcessName";
      public const string SaveDate = "SaveDate";
      /// <summary>
      /// Several names repeat SprocsParamNames values, such as ProcessId, JsonId and
      /// ClientIdentifier, but they belong to the result side, so the two classes can change
      /// independently.
      /// </summary>
      public const string ProcessId = "ProcessId";
      public const string JsonId = "JsonId";
      public const string Owner = "Owner";
      public const string Count = "Count";
      public const string LastModifiedBy = "LastModifiedBy";
      public const string LastModifiedDate = "LastModifiedDate";
      public const string ClientIdentifier = "ClientIdentifier";
      public const string Name = "Name";
      public const string DesignerVersion = "DesignerVersion";
    }
    // ReSharper restore InconsistentNaming
    #endregion
  }
}
