/*
 * Public entry points that generate apps and workflows, grant process permissions, delete views
 * and report failures. The app-generation paths share one sequence: build an AppCreator, set its
 * debug mode from the mode string, check that the broker user matches the configured account or is
 * a listed administrator, and then run the creation work through RunOnThread, which blocks until a
 * dedicated thread finishes. ThreadCount tracks these threads. Depending on the entry point,
 * failures come back as string arrays of message, source and trace, or as rethrown exceptions.
 */
using Newtonsoft.Json;
using SourceCode.Data;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Services.ServiceSDK.ServiceBroker;
using System;
using System.Data.SqlClient;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation;

public static class AppOverseer
{
  #region Variables
  private static string _getAdminsQuery = "SELECT [UniqueName] FROM [AppWizard].[Administrator] WHERE [UniqueName] =  @Username;";

  /// <summary>
  /// Returns one configured value, which CheckAccessK2ServiceOrAdmin compares with the broker user
  /// name.
  /// </summary>
  private static string _getServiceAccountQuery = "SELECT [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] = '[SERVICEACCOUNTK2FQN]';";

  /// <summary>
  /// Passed as CommandTimeout to both access-check queries.
  /// </summary>
  private static int commandTimeout = 30;
  public static Object CloneLock = new Object();
  /// <summary>
  /// Incremented before each RunOnThread thread starts and decremented after it joins, so it counts
  /// threads still in progress.
  /// </summary>
  public static int ThreadCount = 0;
  #endregion

  public static string[] GenerateAppFromDatabase(string appHeaderId, string mode, BrokerDefinition broker)
  {
    AppCreator appCreator = null;
    try
    {
      appCreator = new AppCreator();
      SetupDebugging(mode, appCreator);

      // The access check sits inside the try, so a denied user gets the error array instead of an
      // exception.
      if (CheckAccessK2ServiceOrAdmin(broker) == false)
        throw new Exception("User " + broker.ServiceConfiguration.ServiceAuthentication.UserName + " is not authorized to perform this action, you need to be an App Wizard Administrator.");

      var dbAppCreator = new CreateXMLFromDatabase();
      XmlAppObject oApp = dbAppCreator.GenerateAppObject(Guid.Parse(appHeaderId));

      return RunOnThread(() => appCreator.AppCreationWrapper(oApp));

    }
    catch (Exception ex)
    {
      // The exception is logged first and then returned as seven strings: message, source, trace,
      // two empty slots, "-1" and the empty Guid.
      appCreator.DebugOutput.SerializeException(ex.Message, ex.Source, ex.StackTrace);
      string[] res2 = new string[7];
      res2[0] = ex.Message;
      res2[1] = ex.Source;
      res2[2] = ex.StackTrace;
      res2[3] = "";
      res2[4] = "";
      res2[5] = "-1";
      res2[6] = Guid.Empty.ToString();
      return res2;
    }
    finally
    {
      // Runs only after RunOnThread has joined, so the AppCreator is disposed once its work has
      // ended.
      appCreator.Dispose();
    }
  }

  public static string[] GenerateAppFromDefinition(string definition, string mode, BrokerDefinition broker)
  {
    AppCreator appCreator = new AppCreator();

    SetupDebugging(mode, appCreator);

    // Unlike the database path, a denied user or a generation error is thrown to the caller here,
    // not returned as an array.
    if (CheckAccessK2ServiceOrAdmin(broker) == false)
      throw new Exception("User " + broker.ServiceConfiguration.ServiceAuthentication.UserName + " is not authorized to perform this action, you need to be an App Wizard Administrator.");

    // The definition is parsed inside the lambda, so a parsing error is raised on the worker
    // thread and then rethrown by RunOnThread.
    return RunOnThread(() => appCreator.AppCreationWrapper(SchemaParser.DeserializeString(definition)));

  }

  public static string GetAppDefinition(string appHeaderId)
  {
    var dbAppCreator = new CreateXMLFromDatabase();
    // Builds the stored app's XML from its header id; a malformed id makes Guid.Parse throw
    // FormatException.
    return dbAppCreator.GenerateAppXML(Guid.Parse(appHeaderId));
  }

  public static string[] GenerateAppFromXmlDev(string xml, string nameSystem, string mode)
  {
    AppCreator appCreator = null;

    appCreator = new AppCreator();
    SetupDebugging(mode, appCreator);

    try
    {
      return RunOnThread(() => appCreator.DevCreateApp(xml, nameSystem));
    }
    finally
    {
      // Disposes the creator after the worker thread has finished, whether it returned or threw.
      appCreator.Dispose();
    }
  }

  /// <summary>
  /// Runs the work on a thread of its own and waits for it. An exception on that thread is
  /// rethrown here, on the calling thread.
  /// </summary>
  private static string[] RunOnThread(Func<string[]> work)
  {
    // Stays an empty array if work throws, but in that case the captured error is rethrown and
    // nothing is returned.
    string[] res = new string[0];
    Exception threadError = null;
    Thread newThread = new Thread(() =>
    {
      try
      {
        res = work();
      }
      catch (Exception ex)
      {
        threadError = ex;
      }
    });
    ThreadCount++;

    newThread.Start();
    // Join blocks the caller until work ends, so res and threadError are complete when read
    // afterwards.
    newThread.Join();

    ThreadCount--;
    if (threadError != null)
      ExceptionDispatchInfo.Capture(threadError).Throw();
    return res;
  }

  private static void SetupDebugging(string mode, AppCreator appCreator)
  {
    // Matching ignores case: "Debug" turns on verbose logging, and any other value, "standard"
    // included, turns on lite logging; a null mode throws here.
    switch (mode.ToLower())
    {
      case "debug":
        appCreator.DebugOutput.Enable(true);
        break;
      case "standard":
      default:
        appCreator.DebugOutput.Enable(false);
        break;
    }
  }

  public static string[] GenerateProcess(string appDefinition)
  {
    var K2Work = new WorkflowCreator();
    // Json.NET binds the JSON definition to WorkflowCreatorInput before the workflow is generated.
    WorkflowCreatorInput inputData = JsonConvert.DeserializeObject<WorkflowCreatorInput>(appDefinition);
    SourceCode.Designer.Client.DeploymentResult r = K2Work.GenerateWorkflow(inputData);
    string[] res = new string[3];
    res[0] = "";
    res[1] = "";
    res[2] = "";
    // On success all three strings stay empty; on failure only the first exception is reported, as
    // message and stack trace, plus the inner message and trace joined by " - " when an inner
    // exception exists.
    if (r.Success == false)
    {
      res[0] = r.Exceptions[0].Message;
      res[1] = r.Exceptions[0].StackTrace;
      if (r.Exceptions[0].InnerException != null)
      {
        res[2] = r.Exceptions[0].InnerException.Message + " - " + r.Exceptions[0].InnerException.StackTrace;
      }
    }
    return res;
  }

  public static string[] DeleteView(string InputID)
  {
    try
    {
      // new Guid throws FormatException inside the try for a malformed id, so that failure also
      // comes back as the message, source and trace array.
      DevelopmentAid.DeleteView(new Guid(InputID));
      return new string[] { "View deleted." };
    }
    catch (Exception ex)
    {
      return SerializeException(ex);
    }
  }

  public static void GiveOwnerPermissions(string ProcessFullName)
  {
    SmartObjectClientServer c = new SmartObjectClientServer();
    try
    {
      // JSON array with one group entry that grants Everyone Start and View on the process set,
      // without Admin, ViewPart or ServerEvent rights.
      string ownerGroupPermissions = "[{" +
        "\"DisplayName\":\"Everyone\"," +
        "\"Admin\":false," +
        "\"Start\":true," +
        "\"View\":true," +
        "\"ViewPart\":false," +
        "\"ServerEvent\":false," +
        "\"Name\":\"Everyone\"," +
        "\"ProcSetID\":0," +
        "\"Type\":\"Group\"," +
        "\"ProcSetPermissionsType__ProcSetPermissionsType_\":\"\"," +
        "\"Permissions__ProcSetPermissions___\":\"\"," +
        "\"UserGroups__UserGroup___\":\"\"," +
        "\"ProcSetPermissions__ProcSetPermissions_\":\"\"" +
        "}]";

      c.CreateConnection();
      c.Connection.Open(ConnectionSettings.HostServerConnection.ConnectionString);

      SmartObject getId = c.GetSmartObject("com_K2_System_Workflow_SmartObject_ProcessSet");
      getId.MethodToExecute = "Read";
      getId.Properties["FullName"].Value = ProcessFullName;
      // Reads the process set by its full name to get its ProcSetID.
      getId = c.ExecuteScalar(getId);

      // An empty ProcSetID skips the update and leaves permissions as they were.
      if ((getId.Properties["ProcSetID"].Value.ToString().Length) > 0)
      {
        int processSetId = int.Parse(getId.Properties["ProcSetID"].Value.ToString());

        SmartObject setPermission = c.GetSmartObject("com_K2_System_Workflow_SmartObject_ProcSetPermissions");
        setPermission.MethodToExecute = "Update_From_Array";
        setPermission.Properties["ProcSetID"].Value = processSetId.ToString();
        setPermission.Properties["Permissions__ProcSetPermissions___"].Value = ownerGroupPermissions;

        // Update_From_Array applies the whole JSON array to the process set in one call.
        setPermission = c.ExecuteScalar(setPermission);
        bool r = bool.Parse(setPermission.Properties["Success"].Value);
      }
    }
    catch (SmartObjectException ex)
    {
      string broker = ex.BrokerData.ToString();
    }
    finally
    {
      // Closes only a connection that was actually opened, so a failure before Open does not raise
      // a second error here.
      if (c.Connection != null && c.Connection.IsConnected)
        c.Connection.Close();
    }
  }

  private static string[] SerializeException(Exception ex)
  {
    return new[] { ex.Message, ex.Source, ex.StackTrace };
  }

  private static bool CheckAccessK2ServiceOrAdmin(BrokerDefinition broker)
  {
    bool isAdmin = false;
    string brokerUser = broker.ServiceConfiguration.ServiceAuthentication.UserName;

    //Check if the thread user is the CALRELIO service account
    var settings = new DacSettings()
    {
      ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString,
      CommandTimeout = commandTimeout,
      UseThreadUserForConnection = true
    };

    // Both queries use the HostServerDB connection string under the thread user. The first
    // compares the broker user with the configured value, ignoring case, and a match grants access
    // without reading the admin table.
    using (Dac dac = settings.Create())
    {
      object objServiceAccount = dac.ExecuteScalar(System.Data.CommandType.Text, _getServiceAccountQuery, Array.Empty<object>());
      isAdmin = string.Equals(brokerUser, objServiceAccount.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    if (!isAdmin)
    {
      //If the user isn't the service account, check the Admins table
      using (Dac dac = settings.Create())
      {
        // The user name is bound as a parameter matching @Username; any returned row counts as
        // admin, and no row leaves access denied.
        SqlParameter parmUsername = new SqlParameter("Username", broker.ServiceConfiguration.ServiceAuthentication.UserName);

        object obj = dac.ExecuteScalar(System.Data.CommandType.Text, _getAdminsQuery, new object[]
        {
            parmUsername
        });

        isAdmin = obj != null;
      }
    }

    return isAdmin;
  }
}
