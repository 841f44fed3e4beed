/*
 * Shows, as information only, the stored ExpireOn time for the identity used when smart actions
 * are enabled. Loading copies configuration variables and the host server database name into
 * properties. Validation builds an identity name from them and, when one is built, queries the
 * Identity table for that name's ExpireOn value. The result's view reads Username and ExpireTime
 * back from the parent task: it shows one message when the lookup gave "NA" and a message with the
 * time otherwise. Repair only validates again.
 */
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using System;
using System.Data.SqlClient;
using System.Drawing;

namespace SourceCode.Configuration.Checklist.Tasks
{
    internal class UserManagerCaching : Task
    {
        #region Private Properties

        private string SmartActionsEnabled { get; set; }
        private string K2Label { get; set; }
        private string SMTPUser { get; set; }
        private string K2ServicAccount { get; set; }
        private string Username { get; set; }
        private string ConnectionString { get; set; }
        private string HostServerDBName { get; set; }
        private string ErrorMessage { get; set; }
        private string ExpireTime { get; set; }
        private string UserCacheTimeoutPeriod { get; set; }

        #endregion
        #region Methods

        protected override void OnLoad(System.Xml.XmlElement element, System.Xml.XmlNamespaceManager mgr)
        {
            // this is required to be first, OnValidate needs information from base Object
            base.OnLoad(element, mgr);

            // Get the SmartActions Enabled Value
            try
            {
                // Each variable is read in its own try block, so one failed lookup empties only
                // that property and the rest still load.
                SmartActionsEnabled = Instances.ConfigVariables["[SMARTACTIONSENABLED]"];
            }
            catch
            {
                SmartActionsEnabled = string.Empty;
            }

            // Get the CALRELIO Label value
            try
            {
                K2Label = Instances.ConfigVariables["[INST_Label]"];
            }
            catch
            {
                K2Label = string.Empty;
            }

            // Get the SMTP Service User Name value
            try
            {
                SMTPUser = Instances.ConfigVariables["[SMTPUSER]"];
            }
            catch
            {
                SMTPUser = string.Empty;
            }

            // Get the CALRELIO service account 
            try
            {
                K2ServicAccount = Instances.ConfigVariables["[USERSNAME]"];
            }
            catch
            {
                K2ServicAccount = string.Empty;
            }

            // Get HOSTSERVERCONNECTIONSTRING
            try
            {
                ConnectionString = Instances.ConfigVariables["[HOSTSERVERCONNECTIONSTRING]"];
            }
            catch
            {
                ConnectionString = string.Empty;
            }

            // Get the host server database name
            try
            {
                // The database name comes from the element's database attribute through a
                // Resolver. Any failure leaves it empty.
                HostServerDBName = new Resolvers.Resolver(element.SelectSingleNode("@database") as System.Xml.XmlAttribute).ToString();
            }
            catch
            {
                HostServerDBName = string.Empty;
            }
        }

        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("Start UserManagerCaching Validate.");

            // ExpireTime is refreshed only when a name was built. Otherwise it keeps its previous
            // value, null before any lookup, which is not "NA", so the view takes the refresh
            // branch.
            if (GetIdentityUser())
            {
                ExpireTime = GetIdentityExpireOnValue(Username);
            }

            // The false argument does not affect the outcome, since MyResult passes true to its
            // base and always marks itself as information.
            var r = new MyResult(this, false);

            SC_Trace.WriteUnindent("End UserManagerCaching Validate.");
        }

        protected override void OnRepair()
        {
            Validate();
        }

        private bool GetIdentityUser()
        {
            SC_Trace.Write("Get identity user");

            var status = false;

            try
            {
                // Only "true", in any case, builds a name. A null value makes Equals throw, and
                // the catch then clears Username and returns false.
                if (SmartActionsEnabled.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    SC_Trace.Write("SmartActions enabled.");

                    // The name has the form label:user. It prefers the SMTP user and falls back to
                    // the service account when that is empty.
                    if (!string.IsNullOrEmpty(SMTPUser))
                    {
                        Username = $"{K2Label}:{SMTPUser}";
                    }
                    else
                    {
                        Username = $"{K2Label}:{K2ServicAccount}";
                    }

                    SC_Trace.Write("Identity User: '{0}'", Username);

                    status = true;
                }
            }
            catch (Exception ex)
            {
                Username = string.Empty;
                status = false;

                SC_Trace.Write("An error occurred getting identity user. Setting 'Username' equal to empty string.");
                SC_Trace.Write("Exception Message: {0}", ex.Message);
            }

            return status;
        }

        private string GetIdentityExpireOnValue(string Username)
        {
            var data = string.Empty;
            var sqlCmdString = string.Empty;

            if (!string.IsNullOrEmpty(Username))
            {
                // The database name is bracket-quoted with each ] doubled, so it cannot end the
                // identifier early. The user name is passed as the @FQN parameter, not inserted
                // into the text.
                sqlCmdString = $"SELECT [ExpireOn] FROM [{HostServerDBName?.Replace("]", "]]")}].[Identity].[Identity] WHERE [FQN] = @FQN";

                SC_Trace.Write("SQL command to get identity expire value.");
                SC_Trace.Write("SQL Command: '{0}'", sqlCmdString);

                using (var connection = new SqlConnection(ConnectionString))
                {
                    var command = new SqlCommand(sqlCmdString, connection);
                    command.Parameters.AddWithValue("@FQN", Username);
                    // Failures opening the connection or running the command are not caught in
                    // this method or in OnValidate.
                    connection.Open();

                    var reader = command.ExecuteReader();

                    // Every row is read and the last one wins. An exception reading a value is
                    // recorded in ErrorMessage and resets the data to empty.
                    while (reader.Read())
                    {
                        try
                        {
                            data = reader[0].ToString();
                        }
                        catch (Exception ex)
                        {
                            ErrorMessage = ex.Message;

                            if (ex.InnerException != null)
                            {
                                ErrorMessage += Environment.NewLine + ex.InnerException.Message;
                            }

                            data = string.Empty;

                            SC_Trace.Write("Exception trying to execute SQL command '{0}'.", sqlCmdString);
                            SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                        }
                    }

                    reader.Close();

                    // No rows, or a null ExpireOn (DBNull converts to an empty string), give "NA",
                    // which makes the view pick the UserManagerCache_Info message.
                    if (string.IsNullOrEmpty(data))
                    {
                        data = "NA";
                    }

                    SC_Trace.Write("Identity expire date: {0}", data);
                }

            }
            else
            {
                // An empty name skips the query and returns an empty string, not "NA".
                data = string.Empty;
            }

            return data;
        }
        #endregion
        #region Task Result

        public class MyResult : Result
        {
            public MyResult(Task parent, bool success)
                : base(parent, true)
            {
                IsInformation = true;
                IsWarning = false;
                CanRepair = false;
                CanRepairAll = false;

                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);

                // Reads state set by the parent's last OnValidate, so the view reflects the most
                // recent validation.
                var taskParent = (UserManagerCaching) Parent;

                view.CreateText(Properties.Resources.Line1Information).ForeColor = Color.Blue;

                if (taskParent.ExpireTime == "NA")
                {
                    view.CreateText(string.Format(TaskResources.UserManagerCache_Info, taskParent.Username));
                }
                else
                {
                    view.CreateText(string.Format(TaskResources.UserManagerCacheRefresh_Info, taskParent.Username,
                        taskParent.ExpireTime));
                }
            }
        }
        #endregion
    }
}
