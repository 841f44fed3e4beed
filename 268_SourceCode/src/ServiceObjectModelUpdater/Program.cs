/*
 * Brings an existing configuration database up to the schema and data this program expects, as a
 * one-shot command-line or interactive tool. Main picks a connection string, from the registry
 * helper when any argument is given, or from a connection dialog otherwise or when that string is
 * empty. It then runs UpdateDatabaseStructure on that string, followed by
 * UpdateDataBaseConfiguration, which goes through ServiceObjectModelCoordinatorLayer instead. The
 * structure step sends every statement through ExecuteSqlStatement, which logs and swallows
 * failures so one failing statement does not stop the rest. Main returns 0 on success and 1 on any
 * failure it reports.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Windows.Forms;
using SourceCode.ServiceObjectModel.Server.UI.Admin;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using System.Threading;
using SourceCode.ServiceObjectModel.Server.DataStorage;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Reporting;

namespace ServiceObjectModelUpdater
{
    static class Program
    {
        /// <summary>
        /// Set to true only when at least one command-line argument is present; it only decides
        /// whether the outer catch in Main shows a message box, and the inner catch ignores it.
        /// </summary>
        public static bool SilentMode = false;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
    

            // Both calls must come before any form is created, since
            // SetCompatibleTextRenderingDefault throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                string ConnectionString = string.Empty;
                // Only the count of arguments matters here; no argument value is read.
                if (args.Length > 0)
                {
                    SilentMode = true;
                    ConnectionString = SourceCode.ServiceObjectModel.Core.Configuration.Registry.GetSqlConnectionString();
                }
                GeneralProgressBar MyForm = null;
                // Reached both without arguments and when the registry helper yields an empty
                // string, so a run with arguments can still fall back to the interactive dialog.
                if (string.IsNullOrEmpty(ConnectionString))
                {
                    SourceCode.ServiceObjectModel.Server.UI.Admin.frmSQLConnection myForm = new frmSQLConnection();
                    // Cancelling the dialog throws, and the outer catch turns that into exit code
                    // 1 before any database work starts.
                    if (myForm.ShowDialog() == DialogResult.OK)
                        ConnectionString = myForm.ConnectionString;
                    else
                        throw new System.Exception("Update cannot be performed. Cancelled by User.");

                    // The progress bar exists only on the dialog path; for a run whose connection
                    // string comes from the registry, MyForm stays null and the finally block
                    // skips it.
                    MyForm = new GeneralProgressBar("Updating CALRELIO connect Configuration Database. Please wait...");
                }

                // The finally block stops the progress bar on every exit from this try, including
                // the early return 1 and exceptions from the configuration step.
                try
                {
                    try
                    {
                        // Failures inside individual statements are swallowed by
                        // ExecuteSqlStatement, so this catch mostly sees errors outside them, such
                        // as the connection failing to open.
                        UpdateDatabaseStructure(ConnectionString);
                    }
                    catch (System.Exception ex)
                    {
                        // This path writes only to standard error and shows no message box even in
                        // interactive mode; returning here skips UpdateDataBaseConfiguration.
                        Console.Error.WriteLine(ex.ToString());
                        return 1;
                    }
                    // Exceptions from this step are not caught locally and reach the outer catch,
                    // which reports them and returns 1.
                    UpdateDataBaseConfiguration();
                }
                finally
                {
                    if (MyForm != null)
                    {
                        // StopThread is followed by a 200 ms pause before Main continues to its
                        // return.
                        MyForm.StopThread();
                        Thread.Sleep(200);
                    }
                }
            }
            catch (System.Exception Y)
            {
                // The message box appears only in interactive runs, while the full exception text
                // always goes to standard error.
                if(!SilentMode)
                    MessageBox.Show(Y.Message, Information.MessageBoxHeader , MessageBoxButtons.OK, MessageBoxIcon.Error);
                Console.Error.WriteLine(Y.ToString());
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Runs one SQL batch on the already opened connection with the default SqlCommand timeout
        /// of 30 seconds; any exception, including SqlException, is passed to EventLog.WriteEvent
        /// and not rethrown, so the caller continues with its next statement.
        /// </summary>
        static void ExecuteSqlStatement(SqlConnection layer, string SQL)
        {
            try
            {
                SqlCommand create = new SqlCommand(SQL, layer);
                create.ExecuteNonQuery();
            }
            catch (System.Exception Ex)
            {
                EventLog.WriteEvent(Ex.Message);
            }

        }

        /// <summary>
        /// Performs the update on the database.
        /// 1 - Destinations table change
        /// 2 - ComponentTemplates table change
        /// </summary>
        static void UpdateDatabaseStructure(string ConnectionString)
        {
            // Open is outside the try below, so if it throws, Close is not called and the
            // exception goes straight to Main's inner catch.
            SqlConnection layer = new SqlConnection(ConnectionString);

            layer.Open();
            try
            {
                // Columns are added before the procedures that name them. With NULL and a DEFAULT
                // but no WITH VALUES, existing rows get NULL, and only inserts that omit the
                // column get 0.
                ExecuteSqlStatement(layer, "ALTER TABLE FrameworkConfiguration ADD Version nvarchar(50) NULL");
                ExecuteSqlStatement(layer, "ALTER TABLE Destinations ADD ShareWithOthers int NULL DEFAULT ((0))");
                ExecuteSqlStatement(layer, "ALTER TABLE ComponentTemplates ADD LockIndicator int NULL DEFAULT ((0))");

                // The Destinations procedures are altered to carry ShareWithOthers; ALTER
                // PROCEDURE requires each procedure to exist already, otherwise the error is only
                // logged. The insert returns the new key via SCOPE_IDENTITY as ID, and since it
                // always passes @ShareWithOthers, the column default never applies to it.
                ExecuteSqlStatement(layer, "ALTER PROCEDURE DestinationsInsert (\n    @HostID int,\n    @DestinationClassID int,\n    @DestinationName nvarchar(50),\n    @Description nvarchar(50),\n    @ChangeDate datetime,\n    @LastModifiedBy nvarchar(50),\n    @ShareWithOthers int\n)\nAS\nSET NOCOUNT ON\nINSERT INTO [Destinations] (\n    [HostID],\n    [DestinationClassID],\n    [DestinationName],\n    [Description],\n    [ChangeDate],\n    [LastModifiedBy],\n    [ShareWithOthers]\n) VALUES (\n    @HostID,\n    @DestinationClassID,\n    @DestinationName,\n    @Description,\n    @ChangeDate,\n    @LastModifiedBy,\n    @ShareWithOthers\n)\nSELECT SCOPE_IDENTITY() AS ID");
                ExecuteSqlStatement(layer, "ALTER PROCEDURE DestinationsSelect (\n    @ID int\n)\nAS\nSET NOCOUNT ON\nSELECT\n    [ID],\n    [HostID],\n    [DestinationClassID],\n    [DestinationName],\n    [Description],\n    [ChangeDate],\n    [LastModifiedBy],\n    [ShareWithOthers]\nFROM\n    [Destinations]\nWHERE\n    [ID] = @ID");
                ExecuteSqlStatement(layer, "ALTER PROCEDURE DestinationsSelectAll\nAS\nSET NOCOUNT ON\nSELECT\n    [ID],\n    [HostID],\n    [DestinationClassID],\n    [DestinationName],\n    [Description],\n    [ChangeDate],\n    [LastModifiedBy],\n    [ShareWithOthers]\nFROM\n    [Destinations]\n");
                ExecuteSqlStatement(layer, "ALTER PROCEDURE DestinationsSelectByDestinationClassID (\n    @DestinationClassID int\n)\nAS\nSET NOCOUNT ON\nSELECT\n    [ID],\n    [HostID],\n    [DestinationClassID],\n    [DestinationName],\n    [Description],\n    [ChangeDate],\n    [LastModifiedBy],\n    [ShareWithOthers]\nFROM\n    [Destinations]\nWHERE\n    [DestinationClassID] = @DestinationClassID");
                ExecuteSqlStatement(layer, "ALTER PROCEDURE DestinationsUpdate (\n    @ID int,\n    @HostID int,\n    @DestinationClassID int,\n    @DestinationName nvarchar(50),\n    @Description nvarchar(50),\n    @ChangeDate datetime,\n    @LastModifiedBy nvarchar(50),\n    @ShareWithOthers int\n)\nAS\nSET NOCOUNT ON\nUPDATE\n    [Destinations]\nSET\n    [HostID] = @HostID,\n    [DestinationClassID] = @DestinationClassID,\n    [DestinationName] = @DestinationName,\n    [Description] = @Description,\n    [ChangeDate] = @ChangeDate,\n    [LastModifiedBy] = @LastModifiedBy,\n    [ShareWithOthers] = @ShareWithOthers\nWHERE\n     [ID] = @ID");

                // Both template selects now also return LockIndicator, the column added above.
                ExecuteSqlStatement(layer, "ALTER PROCEDURE ComponentTemplateSelect (\n    @ID int\n)\nAS\nSET NOCOUNT ON\nSELECT\n    [ID],\n    [HostID],\n    [GUID],\n    [Filename],\n    [Metadata],\n    [ChangeDate],\n    [Description],\n    [LastModifiedBy],\n    [LockIndicator]\nFROM\n    [ComponentTemplates]\nWHERE\n    [ID] = @ID");
                ExecuteSqlStatement(layer, "ALTER PROCEDURE ComponentTemplateSelectByHostID (\n    @HostID int\n)\nAS\nSET NOCOUNT ON\nSELECT\n    [ID],\n    [HostID],\n    [GUID],\n    [Filename],\n    [Metadata],\n    [ChangeDate],\n    [Description],\n    [LastModifiedBy],\n    [LockIndicator]\nFROM\n    [ComponentTemplates]\nWHERE\n    [HostID] = @HostID");

                // Both parameters default to 0, so a call without arguments sets LockIndicator to
                // 0 on the row with ID 0, if one exists.
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ComponentTemplateSetLockIndicator\n    @ID int = 0, \n    @LockIndicator int = 0\nAS\nBEGIN\n    SET NOCOUNT ON;\nUPDATE\n    [ComponentTemplates]\nSET\n    [LockIndicator] = @LockIndicator\nWHERE\n     [ID] = @ID\nEND");

                // Reads and writes the Version column added at the start, one value per ServerID
                // row; the setter changes nothing when no row has the given ServerID.
                ExecuteSqlStatement(layer, "CREATE PROCEDURE FrameworkConfigurationGetCurrentVersion (\n    @ServerID int\n)\nAS\nSET NOCOUNT ON\nSELECT\n    [Version]\nFROM\n    [FrameworkConfiguration]\nWHERE\n    [ServerID] = @ServerID");
                ExecuteSqlStatement(layer, "CREATE PROCEDURE FrameworkConfigurationSetCurrentVersion (\n    @ServerID int,\n    @Version nvarchar(50)\n)\nAS\nSET NOCOUNT ON\nUPDATE\n    [FrameworkConfiguration]\nSET\n    [Version] = @Version\nWHERE\n    [ServerID] = @ServerID");

                // Columns are widened to 255 before the procedures below declare their parameters
                // with the same width.
                ExecuteSqlStatement(layer, "ALTER TABLE DeveloperFunctionFilter ALTER COLUMN Filtername nvarchar(255) NULL");
                ExecuteSqlStatement(layer, "ALTER TABLE DeveloperFunctionFilter ALTER COLUMN Functionname nvarchar(255) NULL");

                ExecuteSqlStatement(layer, "ALTER PROCEDURE DeveloperFunctionFilterUpdate (\n    @ID int,\n    @HostID int,\n    @Filtertype int,\n    @Filtername nvarchar(255),\n    @Functionname nvarchar(255),\n    @Groupname nvarchar(50),\n    @Workspace nvarchar(50),\n    @Variant nvarchar(50),\n    @Description nvarchar(50),\n    @LastModifiedBy nvarchar(50),\n    @ChangeDate datetime\n)\nAS\nSET NOCOUNT ON\nUPDATE\n    [DeveloperFunctionFilter]\nSET\n    [HostID] = @HostID,\n    [Filtertype] = @Filtertype,\n    [Filtername] = @Filtername,\n    [Functionname] = @Functionname,\n    [Groupname] = @Groupname,\n    [Workspace] = @Workspace,\n    [Variant] = @Variant,\n    [Description] = @Description,\n    [LastModifiedBy] = @LastModifiedBy,\n    [ChangeDate] = @ChangeDate\nWHERE\n     [ID] = @ID\n");
                ExecuteSqlStatement(layer, "ALTER PROCEDURE DeveloperFunctionFilterInsert (\n    @HostID int,\n    @Filtertype int,\n    @Filtername nvarchar(255),\n    @Functionname nvarchar(255),\n    @Groupname nvarchar(50),\n    @Workspace nvarchar(50),\n    @Variant nvarchar(50),\n    @Description nvarchar(50),\n    @LastModifiedBy nvarchar(50),\n    @ChangeDate datetime\n)\nAS\nSET NOCOUNT ON\nINSERT INTO [DeveloperFunctionFilter] (\n    [HostID],\n    [Filtertype],\n    [Filtername],\n    [Functionname],\n    [Groupname],\n    [Workspace],\n    [Variant],\n    [Description],\n    [LastModifiedBy],\n    [ChangeDate]\n) VALUES (\n    @HostID,\n    @Filtertype,\n    @Filtername,\n    @Functionname,\n    @Groupname,\n    @Workspace,\n    @Variant,\n    @Description,\n    @LastModifiedBy,\n    @ChangeDate\n)");

                 //Create table
                ExecuteSqlStatement(layer, "CREATE TABLE ApplicationInstanceMethods (\n    [ID] [int] IDENTITY(1,1) NOT NULL,\n    [HostID] [int] NOT NULL,\n    [DestinationID] [int] NOT NULL,\n    [MethodName] [nvarchar](255) NOT NULL,\n    [ApplicationInstanceModuleID] [int] NOT NULL,\n    [AccessEnabled] [tinyint] NOT NULL,\n    [Description] [nvarchar](50) NULL,\n    [ChangeDate] [datetime] NOT NULL,\n    [LastModifiedBy] [nvarchar](50) NOT NULL,\n CONSTRAINT [PK_ApplicationInstanceMethods] PRIMARY KEY CLUSTERED \n(\n    [ID] ASC\n) ON [PRIMARY]\n) ON [PRIMARY]");
                // Create Sprocs
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ApplicationInstanceMethodsDelete (\n    @ID int\n)\nAS\nSET NOCOUNT ON\nDELETE FROM\n    [ApplicationInstanceMethods]\nWHERE\n    [ID] = @ID");
                // Removes every method row belonging to one module in a single call, as opposed to
                // the delete by ID above.
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ApplicationInstanceMethodsDeleteByApplicationInstanceModuleID (\n    @ApplicationInstanceModuleID int\n)\nAS\nSET NOCOUNT ON\nDELETE FROM\n    [ApplicationInstanceMethods]\nWHERE\n    [ApplicationInstanceModuleID] = @ApplicationInstanceModuleID");
                // Unlike DestinationsInsert, this insert does not return the new identity value.
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ApplicationInstanceMethodsInsert (\n    @HostID int,\n    @DestinationID int,\n    @MethodName nvarchar(255),\n    @ApplicationInstanceModuleID int,\n    @AccessEnabled tinyint,\n    @Description nvarchar(50),\n    @ChangeDate datetime,\n    @LastModifiedBy nvarchar(50)\n)\nAS\nSET NOCOUNT ON\nINSERT INTO [ApplicationInstanceMethods] (\n    [HostID],\n    [DestinationID],\n    [MethodName],\n    [ApplicationInstanceModuleID],\n    [AccessEnabled],\n    [Description],\n    [ChangeDate],\n    [LastModifiedBy]\n) VALUES (\n    @HostID,\n    @DestinationID,\n    @MethodName,\n    @ApplicationInstanceModuleID,\n    @AccessEnabled,\n    @Description,\n    @ChangeDate,\n    @LastModifiedBy\n)");
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ApplicationInstanceMethodsSelect (\n    @ID int\n)\nAS\nSET NOCOUNT ON\nSELECT\n    [ID],\n    [HostID],\n    [DestinationID],\n    [MethodName],\n    [ApplicationInstanceModuleID],\n    [AccessEnabled],\n    [Description],\n    [ChangeDate],\n    [LastModifiedBy]\nFROM\n    [ApplicationInstanceMethods]\nWHERE\n    [ID] = @ID");
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ApplicationInstanceMethodsSelectAll\nAS\nSET NOCOUNT ON\nSELECT\n    [ID],\n    [HostID],\n    [DestinationID],\n    [MethodName],\n    [ApplicationInstanceModuleID],\n    [AccessEnabled],\n    [Description],\n    [ChangeDate],\n    [LastModifiedBy]\nFROM\n    [ApplicationInstanceMethods]");
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ApplicationInstanceMethodsSelectByApplicationInstanceModuleID (\n    @ApplicationInstanceModuleID int\n)\nAS\nSET NOCOUNT ON\nSELECT\n    [ID],\n    [HostID],\n    [DestinationID],\n    [MethodName],\n    [ApplicationInstanceModuleID],\n    [AccessEnabled],\n    [Description],\n    [ChangeDate],\n    [LastModifiedBy]\nFROM\n    [ApplicationInstanceMethods]\nWHERE\n    [ApplicationInstanceModuleID] = @ApplicationInstanceModuleID");
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ApplicationInstanceMethodsUpdate (\n    @ID int,\n    @HostID int,\n    @DestinationID int,\n    @MethodName nvarchar(255),\n    @ApplicationInstanceModuleID int,\n    @AccessEnabled tinyint,\n    @Description nvarchar(50),\n    @ChangeDate datetime,\n    @LastModifiedBy nvarchar(50)\n)\nAS\nSET NOCOUNT ON\nUPDATE\n    [ApplicationInstanceMethods]\nSET\n    [HostID] = @HostID,\n    [DestinationID] = @DestinationID,\n    [MethodName] = @MethodName,\n    [ApplicationInstanceModuleID] = @ApplicationInstanceModuleID,\n    [AccessEnabled] = @AccessEnabled,\n    [Description] = @Description,\n    [ChangeDate] = @ChangeDate,\n    [LastModifiedBy] = @LastModifiedBy\nWHERE\n     [ID] = @ID");

                 //Create table
                ExecuteSqlStatement(layer, "CREATE TABLE ClusterServers (\n    [ClusterName] [nvarchar](100) NOT NULL,\n    [ServerID] [tinyint] NOT NULL,\n    [ChangeDate] [datetime] NOT NULL,\n    [LastModifiedBy] [nvarchar](50) NOT NULL,\n    [ClusterID] [int] NOT NULL \n) ON [PRIMARY]");
                // Create Sprocs
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ClusterServersInsert (\n    @ClusterName nvarchar(100),\n    @ServerID int,\n    @ChangeDate datetime,\n    @LastModifiedBy nvarchar(50),\n    @ClusterID int\n)\nAS\nSET NOCOUNT ON\nINSERT INTO [ClusterServers] (\n    [ClusterName],\n    [ServerID],\n    [ChangeDate],\n    [LastModifiedBy],\n    [ClusterID]\n) VALUES (\n    @ClusterName,\n    @ServerID,\n    @ChangeDate,\n    @LastModifiedBy,\n    @ClusterID\n)");
                // Takes no parameter and empties the whole ClusterServers table.
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ClusterServersDelete \nAS\nSET NOCOUNT ON\nDELETE [ClusterServers]");
                // Returns at most one row; with no ORDER BY, SQL Server does not define which row
                // that is when several exist.
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ClusterServersSelect \nAS\nSET NOCOUNT ON\nSELECT TOP 1 \n    [ClusterName],\n    [ServerID],\n    [ChangeDate],\n    [LastModifiedBy],\n    [ClusterID]\n FROM [ClusterServers]");
                // The parameter is int while the column is tinyint, so a ServerID outside 0 to 255
                // matches nothing here and fails conversion in ClusterServersInsert.
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ClusterServersSelectHostID ( \n    @ServerID int\n)\nAS\nSET NOCOUNT ON\nSELECT \n    [ClusterName],\n    [ServerID],\n    [ChangeDate],\n    [LastModifiedBy],\n    [ClusterID]\n FROM [ClusterServers] \n WHERE [ServerID] = @ServerID");
                // Together with the next procedure, this splits Servers by membership in
                // ClusterServers: with servers 1, 2, 3 and only ServerID 2 listed, Assigned
                // returns 2.
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ClusterServersSelectAssigned \nAS\nSET NOCOUNT ON\n SELECT [ID],\n    [HostName],\n    [ChangeDate],\n    [LastModifiedBy],\n    [Description]\n FROM [Servers]\n WHERE Servers.[ID] IN (SELECT [ServerID] FROM ClusterServers)");
                // In the same example this returns 1 and 3, minus any row with the one excluded
                // HostName; since ServerID is NOT NULL, NOT IN is never emptied by NULLs.
                ExecuteSqlStatement(layer, "CREATE PROCEDURE ClusterServersSelectAvailable \nAS\nSET NOCOUNT ON\nSELECT [ID],\n    [HostName],\n    [ChangeDate],\n    [LastModifiedBy],\n    [Description]\n FROM [Servers]\n WHERE Servers.[ID] NOT IN (SELECT [ServerID] FROM ClusterServers) \n AND Servers.[Hostname] <> 'D0B0B12F-1FCA-414a-A3F6-227839EBAE74'");


                // The remaining scripts come from embedded resources whose text is not in this
                // method; each is run as one command through ExecuteSqlStatement, and the variable
                // is reused for procedure scripts too.
                string Tables = SourceCode.ServiceObjectModel.Updater.Properties.Resources.ProxyTaskComponents_table;
                ExecuteSqlStatement(layer, Tables);
                Tables = SourceCode.ServiceObjectModel.Updater.Properties.Resources.RemotingTaskComponents_table;
                ExecuteSqlStatement(layer, Tables);

                // These template procedures are run after the template and task-component changes
                // above.
                Tables = SourceCode.ServiceObjectModel.Updater.Properties.Resources.ComponentTemplateSelectModifiedByHostID_proc;
                ExecuteSqlStatement(layer, Tables);
                Tables = SourceCode.ServiceObjectModel.Updater.Properties.Resources.ComponentTemplateCreateProxyFlag_proc;
                ExecuteSqlStatement(layer, Tables);
                Tables = SourceCode.ServiceObjectModel.Updater.Properties.Resources.ComponentTemplateCreateRemotingFlag_proc;
                ExecuteSqlStatement(layer, Tables);
                Tables = SourceCode.ServiceObjectModel.Updater.Properties.Resources.ComponentTemplateResetProxyFlag_proc;
                ExecuteSqlStatement(layer, Tables);
                Tables = SourceCode.ServiceObjectModel.Updater.Properties.Resources.ComponentTemplateResetRemotingFlag_proc;
                ExecuteSqlStatement(layer, Tables);

            }
            finally 
            {
                // Closes the connection on every path once Open has succeeded, including
                // exceptions that escape ExecuteSqlStatement's own handling.
                layer.Close();
            }
        }
        /// <summary>
        /// Gives every component template a version GUID in its metadata if it has none; templates
        /// that already carry one are left unchanged, so repeated runs only touch new templates.
        /// </summary>
        static void UpdateDataBaseConfiguration()
        {
            // This layer is not given the connection string chosen in Main.
            SourceCode.ServiceObjectModel.Server.DataStorage.ServiceObjectModelCoordinatorLayer layer = new ServiceObjectModelCoordinatorLayer();
            try
            {
                layer.Open();

                SourceCode.ServiceObjectModel.Server.DataStorage.ServiceObjectModelIntegrator current = layer.GetServiceObjectModelServer(true);
                // When no server object is returned, the method does nothing and reports no error.
                if (current != null)
                {
                    foreach (ComponentTemplate Temp in current.FrameworkConfig.ComponentTemplateRepository.ComponentTemplates)
                    {
                        // Metadata is stored as UTF-8 bytes of XML; it is decoded to text here,
                        // then parsed into ComponentInformation.
                        ComponentInformation Info = ComponentInformation.SetXml(System.Text.Encoding.UTF8.GetString(Temp.Metadata));
                        if (Info.VersionGuid == Guid.Empty)
                        {
                            // Only an empty GUID is replaced, so a template is written back just
                            // once.
                            Info.VersionGuid = Guid.NewGuid();
                            // The metadata is re-encoded with the same UTF-8 encoding it was read
                            // with before Update writes the template back.
                            Temp.Metadata = System.Text.Encoding.UTF8.GetBytes(Info.GetXml());

                            Temp.Update();
                        }
                    }
                }
            }
            finally
            {
                // Close runs even when Open threw, so the layer is closed on every path out of the
                // try.
                layer.Close();
                layer = null;
            }
        }
    }
}
