/*
 * Checks that a SQL database holds the database master key, the SCHostServerCert certificate and
 * the SCSSOKey symmetric key, and creates any that are missing on repair. OnLoad picks the user
 * name from config variables and reads the database name and connection string from the element.
 * OnValidate runs checkSCSSOKeyExists, which passes only when all three objects exist. OnRepair
 * runs createSCSSOKey and then either re-validates or posts a failed result. Both helpers reset
 * and fill ErrorMessage, which MyResult shows in red under a failed check.
 */
using System;
using System.Xml;
using System.Management.Automation;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

using SourceCode.Install.Common;

using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Presentation;

using SourceCode.Install.Common.Classes;
using System.Web.Services.Description;

namespace SourceCode.Configuration.Checklist.Tasks
{
    class CheckSsoKey: Task
    {
        public string Username { get; set; }
        public string DatabaseName { get; set; }
		string ConnectionString { get; set; }
        /// <summary>
        /// Cleared at the start of every check and every create, then set from the last caught
        /// exception, with its inner exception's message appended on a new line.
        /// </summary>
        public string ErrorMessage { get; set; }

        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("Start CheckSsoKey Validate.");
            
            bool boolean = checkSCSSOKeyExists(ConnectionString, this.Username);
            new MyResult(this, boolean);

            SC_Trace.WriteUnindent("End CheckSsoKey Validate.");
		}

        protected override void OnRepair()
        {
            SC_Trace.WriteIndent("Start CheckSsoKey Repair.");

            // On failure a MyResult is posted directly instead of calling Validate. Validate would
            // clear ErrorMessage and hide the reason the create step failed.
            if (this.createSCSSOKey(ConnectionString, this.Username))
                {
                    Validate();
                }
                else
                {
                new MyResult(this, false);
                }

            SC_Trace.WriteUnindent("End CheckSsoKey Repair.");
        }

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);

            // Defaults to the [USERSNAME] variable and switches to [ADMINUSER] for the SQL user
            // manager type. The empty catch keeps the default if that lookup throws.
            this.Username = Instances.ConfigVariables["[USERSNAME]"];
            try
            {
                if (Instances.ConfigVariables["[USRMGRTYPE]"] == "UMTYPE_SQLUM")
                {
                    this.Username = Instances.ConfigVariables["[ADMINUSER]"];
                }
            }
            catch
            {
            } 


            // DatabaseName appears only in messages; the queries use ConnectionString.
            this.DatabaseName = new Resolvers.Resolver((XmlAttribute)element.SelectSingleNode("@database")).ToString();
            ConnectionString = new Resolvers.Resolver((XmlAttribute)element.SelectSingleNode("@connectionString")).ToString();
		}
        
        private bool checkSCSSOKeyExists(string connectionString, string sUser)
        {
			
            SC_Trace.WriteIndent("Start checkSSOKeyExists");

			bool CheckMasterKeyexists = false;
			bool checkKeyexists = false;
			bool checkCertexists = false;

            ErrorMessage = string.Empty;
            // Each query returns one row holding the string 'true' or 'false', which bool.Parse
            // reads. A parse failure records ErrorMessage and counts that object as absent.
            string cmdText_MasterKeyCheck = "IF EXISTS (SELECT * FROM sys.symmetric_keys WHERE name = '##MS_DatabaseMasterKey##') BEGIN SELECT 'true' END ELSE BEGIN SELECT 'false' END";
            string cmdText_KeyCheck = "IF EXISTS (SELECT * FROM sys.symmetric_keys WHERE name = 'SCSSOKey') BEGIN SELECT 'true' END ELSE BEGIN SELECT 'false' END";
            string cmdText_CertificateCheck = "IF EXISTS (SELECT * FROM Sys.certificates WHERE name = 'SCHostServerCert') BEGIN SELECT 'true' END ELSE BEGIN SELECT 'false' END";

			// All three queries share one connection. Each reader is closed before the next
			// ExecuteReader, since a SqlConnection without multiple active result sets allows only
			// one open reader. Exceptions from Open or ExecuteReader are not caught here and leave
			// the method.
			using (System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                //Checking existence of MASTER KEY
				System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand(cmdText_MasterKeyCheck, cn);
				cn.Open();
				System.Data.SqlClient.SqlDataReader reader1 = cmd1.ExecuteReader();

				while (reader1.Read())
				{
					try
					{
                        CheckMasterKeyexists = bool.Parse(reader1[0].ToString());
                        SC_Trace.Write("SQL command for '##MS_DatabaseMasterKey##'. Command: '{0}'.", cmdText_MasterKeyCheck);
                        SC_Trace.Write("'##MS_DatabaseMasterKey##' parsed result: '{0}'", CheckMasterKeyexists);
                   }
					catch (Exception ex)
					{
                        ErrorMessage = ex.Message;
                        if(ex.InnerException != null)
                        {
                            ErrorMessage = ErrorMessage + Environment.NewLine + ex.InnerException.Message;
                        }
                        SC_Trace.Write("There was an error parsing the result for command '{0}'.", cmdText_MasterKeyCheck);
                        SC_Trace.Write("Exception Message: '{0}'.", ex.Message);   
						CheckMasterKeyexists = false;
					}
				}
				reader1.Close();


                //Checking existence of SYM KEY (SCSSOKey)
				System.Data.SqlClient.SqlCommand cmd2 = new System.Data.SqlClient.SqlCommand(cmdText_KeyCheck, cn);
				reader1 = cmd2.ExecuteReader();

				while (reader1.Read())
				{
					try
					{
                        checkKeyexists = bool.Parse(reader1[0].ToString());
                        SC_Trace.Write("SQL command for 'SCSSOKey'. Command: '{0}'.", cmdText_KeyCheck);
                        SC_Trace.Write("'SCSSOKey' parsed result: '{0}'.", checkKeyexists);
                    }
					catch (Exception ex)
                    {
                        ErrorMessage = ex.Message;
                        if (ex.InnerException != null)
                        {
                            ErrorMessage = ErrorMessage + Environment.NewLine + ex.InnerException.Message;
                        }
                        SC_Trace.Write("There was an error parsing the result for command '{0}'.", cmdText_KeyCheck);
                        SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                        checkKeyexists = false;
					}

					
				}
				reader1.Close();

                //Checking existence of CERT  (SCHostServerCert)
				System.Data.SqlClient.SqlCommand cmd3 = new System.Data.SqlClient.SqlCommand(cmdText_CertificateCheck, cn);
				reader1 = cmd3.ExecuteReader();

				while (reader1.Read())
				{
					
                    try
                    {
                        checkCertexists = bool.Parse(reader1[0].ToString());
                        SC_Trace.Write("SQL command for 'SCHostServerCert'. Command: '{0}'.", cmdText_CertificateCheck);
                        SC_Trace.Write("'SCHostServerCert' parsed result: '{0}'.", checkCertexists);
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage = ex.Message;
                        if (ex.InnerException != null)
                        {
                            ErrorMessage = ErrorMessage + Environment.NewLine + ex.InnerException.Message;
                        }
                        SC_Trace.Write("There was an error parsing the result for command '{0}'.", cmdText_CertificateCheck);
                        SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                        checkCertexists = false; 
					}
				}
				reader1.Close();


			}

            SC_Trace.WriteUnindent("End checkSSOKeyExists");
            // All three must exist. For example, with the master key and certificate present but
            // no SCSSOKey, the result is true && false && true, which is false.
            return CheckMasterKeyexists && checkKeyexists && checkCertexists;
           
        }

        private bool createSCSSOKey(string sCon, string sUser)
        {
            SC_Trace.WriteIndent("Start createSSOKey");

            var sql = new SQLExecuter();
            string cmdText_CreateMasterKey = string.Empty;
            // Doubling ']' keeps the name inside the bracketed identifier used in GRANT: "a]b"
            // becomes [a]]b].
            string quotedUser = (sUser ?? string.Empty).Replace("]", "]]");
            // Doubling single quotes keeps the environment id inside the quoted KEY_SOURCE
            // literal.
            string keySource = (Instances.ConfigVariables["[EnvironmentId]"] ?? string.Empty).Replace("'", "''");

            ErrorMessage = string.Empty;

            try
            {
                // Opening can fail, for instance when no master key exists yet. The failure is
                // only traced and creation continues.
                cmdText_CreateMasterKey = "OPEN MASTER KEY DECRYPTION BY PASSWORD = '<MASTER_KEY_PASSWORD>'";
                sql.ExecuteSQLScript(cmdText_CreateMasterKey, sCon);
            }
            catch (Exception e)
            {
                SC_Trace.Write("Unable to open key: {0}", e.ToString());
            }

            try
            {

				// Creates the master key only if absent, then grants the user CONTROL on it when
				// it exists. A failure sets ErrorMessage and returns false before the certificate
				// and key are attempted.
				cmdText_CreateMasterKey = "IF NOT EXISTS (SELECT 1 FROM Sys.Symmetric_Keys WHERE name = '##MS_DatabaseMasterKey##') " +
                          "BEGIN " +
                          "CREATE MASTER KEY ENCRYPTION BY PASSWORD = '<MASTER_KEY_PASSWORD>' " +
                          "END " +
                          "IF EXISTS (SELECT 1 FROM Sys.Symmetric_Keys WHERE name = '##MS_DatabaseMasterKey##') " +
                          "BEGIN " +
                          "GRANT CONTROL ON SYMMETRIC KEY::##MS_DatabaseMasterKey## to [" + quotedUser + "] END";

                sql.ExecuteSQLScript(cmdText_CreateMasterKey, sCon);
                SC_Trace.Write("SQL command to create '##MS_DatabaseMasterKey##' symmetric key executed.");
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {
                    ErrorMessage = ErrorMessage + Environment.NewLine + ex.InnerException.Message;
                }
                SC_Trace.Write("An error occurred executing the SQL command to create '##MS_DatabaseMasterKey##'.");
                SC_Trace.Write("Exception: '{0}'.", ex.Message);
                return false;
            }

            try
            {
                // Creates the certificate if absent, then the symmetric key encrypted by it if
                // absent, and grants the user CONTROL on the key. The IF NOT EXISTS guards let the
                // script run again when some objects already exist. In SQL Server, KEY_SOURCE and
                // IDENTITY_VALUE together determine the generated key material.
                cmdText_CreateMasterKey = "IF NOT EXISTS (SELECT 1 FROM sys.certificates WHERE name = 'SCHostServerCert') " +
                                            "BEGIN CREATE CERTIFICATE SCHostServerCert WITH SUBJECT = 'Host Server Certificate', START_DATE = '01/01/2007', EXPIRY_DATE = '01/01/2017' END IF EXISTS " +
                                            "(SELECT 1 FROM sys.certificates WHERE name = 'SCHostServerCert') BEGIN IF NOT EXISTS (SELECT 1 FROM sys.symmetric_keys WHERE name = 'SCSSOKey') BEGIN CREATE SYMMETRIC KEY SCSSOKey WITH ALGORITHM = AES_256, IDENTITY_VALUE = 'CALRELIO', " +
                                            "KEY_SOURCE = '" + keySource + "' " + "ENCRYPTION BY CERTIFICATE SCHostServerCert END END " +
                                            "IF EXISTS (SELECT 1 FROM sys.symmetric_keys WHERE name = 'SCSSOKey') BEGIN " +
                                            "GRANT CONTROL ON SYMMETRIC KEY::scssokey TO [" + quotedUser + "] END ";

                sql.ExecuteSQLScript(cmdText_CreateMasterKey, sCon);
                SC_Trace.Write("SQL command to create 'SCHostServerCert' certificate and 'SCSSOKey'. Command: '{0}'.", cmdText_CreateMasterKey);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                if (ex.InnerException != null)
                {
                    ErrorMessage = ErrorMessage + Environment.NewLine + ex.InnerException.Message;
                }
                SC_Trace.Write("An error occurred executing SQL command '{0}'.", cmdText_CreateMasterKey);
                SC_Trace.Write("Exception: '{0}'.", ex.Message);
                return false;
            }

            SC_Trace.WriteUnindent("End createSSOKey");
            return true;
        }

        class MyResult: Result
        {   
			public MyResult(Task parent, bool success)
                : base(parent, success)
            {

				Initialize();
                // Set after Initialize, so all repair of this check is enabled for both outcomes.
                this.CanRepairAll = true;
            }
            
            public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);
				
				CheckSsoKey task = (CheckSsoKey)Parent;

				if(this.IsSuccess)
				{
			    	view.CreateText(Properties.Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
			    	view.CreateText(String.Format(TaskResources.sso_detected, task.DatabaseName));			    	
                    // CanRepair is cleared on a pass and set on any failure, whether the objects
                    // are missing or a query errored.
                    this.CanRepair = false;
                }
				else
                {
			    	view.CreateText(Properties.Resources.Line1Fail).ForeColor = System.Drawing.Color.Red;
			    	view.CreateText(String.Format(TaskResources.sso_not_detected, task.DatabaseName));
			    	

			    	if(!string.IsNullOrEmpty(task.ErrorMessage))
			    	{
			    		// An empty text entry separates the failure message from the red error
			    		// text.
			    		view.CreateText();
				    	view.CreateText(task.ErrorMessage).ForeColor = System.Drawing.Color.Red;  
			    	}

			    	
			    	this.CanRepair = true;
			    }
			}			
		}
	}
}
