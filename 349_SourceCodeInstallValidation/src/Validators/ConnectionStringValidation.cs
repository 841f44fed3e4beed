/*
 * Checks that a SQL connection string is well formed and can connect. It also checks that the
 * login holds every required server role and that the database meets a minimum compatibility
 * level. If the target database cannot be reached, the checks run against the master connection
 * derived from it, so validation can pass even when the named database itself is unreachable. Any
 * failure is caught and its text stored in Error, while Message keeps its fixed default.
 */
using System;
using System.Xml.Serialization;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Common;

namespace SourceCode.Install.Validation.Validators
{
    [Serializable]
    public class ConnectionStringValidation : ValidatorBase
    {
        public override string Message { get; set; } = "Unable to connect to the database.";

        internal string Error;

        internal ConnectionStringValidation()
        {
            InputType = ValidatorType.ConnectionString;
        }



        public string ConnectionString { get; set; }
        public int MinCompatiblityLevel { get; set; }
        public string RequiredRoles { get; set; }
        public string DefaultDatabaseName { get; set; }
        public string ServiceAccount { get; set; }


        public override void Commit()
        {
            Store.SetVariable(OutputVariable, ConnectionString, VariableType.Normal);
        }

        public override void Tokenize()
        {
            // Only these two properties get variable replacement; RequiredRoles,
            // MinCompatiblityLevel and DefaultDatabaseName are used as loaded.
            ConnectionString = Store.Variables.ReplaceVariables(ConnectionString);
            ServiceAccount = Store.Variables.ReplaceVariables(ServiceAccount);
        }

        public override bool Validate()
        {
            try
            {
               
                if (!DBQuery.IsValidConnectionString(ConnectionString))
                    throw new Exception("Connection String Invalid");

                if (!DBQuery.TestConnection(ConnectionString))
                {
                    string masterConnStr = DBQuery.GetMasterConnectionString(ConnectionString);
                    if (!DBQuery.TestConnection(masterConnStr))
                    {
                        // Both connections failed, so the last database error becomes the Error
                        // text.
                        throw new Exception(DBQuery.LastExceptionMessage);
                    }
                    else
                    {
                        CheckRoles(masterConnStr);
                        CheckCompatiblity(masterConnStr);

                       
                    }
                }
                else
                {
                    CheckRoles(ConnectionString);
                    CheckCompatiblity(ConnectionString);

                }

				return true;
            }
            catch (Exception ex)
            {
                this.Error = ex.Message;
            }

			return false;
        }

        private void CheckCompatiblity(string connectionString)
        {
            // Azure databases skip the level check entirely.
            if (!DatabaseFunctions.IsAzure(connectionString))
            {
                int compLevel = DBQuery.GetCompatiblityLevel(connectionString);
                // For example, a level of 100 with MinCompatiblityLevel 110 throws; with the
                // property left at 0, no level fails.
                if (compLevel < MinCompatiblityLevel)
                {
                    throw new Exception(string.Format("Database Compatiblity level {0} is less than minimum supported {1}", compLevel, MinCompatiblityLevel));
                }
            }
        }

        private void CheckRoles(string connectionString)
        {
            // Roles are split on commas without trimming, so "a, b" checks " b" with its leading
            // space. A null RequiredRoles throws, which Validate reports as a failure.
            string[] requiredRoles = RequiredRoles.Split(',');

            foreach (string requiredRole in requiredRoles)
            {
                if (!SqlHelper.UserInServerRole(connectionString, requiredRole))
                {
                    throw new Exception(string.Format("User does not have {0} Rights", requiredRole));
                }
            }
        }
    }
}
