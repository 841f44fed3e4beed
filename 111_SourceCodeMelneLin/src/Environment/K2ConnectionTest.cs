/*
 * Checks whether the K2 server can be reached using two connection strings taken from an
 * EnvironmentPlugin. Pass 0 uses the current environment's default WorkflowServerField value and
 * opens a Workflow.Client Connection to the builder's host. Pass 1 uses the settings manager's
 * ConnectionString and opens a connection through BaseAPI. TestK2Connection reports each pass as a
 * ConnectionTestResult, and DoTest turns both results into resource messages and returns one of
 * them, where an empty string means no failure.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.WizardFramework.Controls;
using Connection = SourceCode.Workflow.Client.Connection;

namespace SourceCode.MelneLin.Environment
{
    public class K2ConnectionTest : IDisposable
    {
        /// <summary>
        /// A single plugin instance supplies both connection strings for the life of this object.
        /// </summary>
        private readonly EnvironmentPlugin _environmentPlugin = new EnvironmentPlugin();
        private K2ApplicationManager _applicationManager;
        private EnvironmentField _envorifield;

        #region Constructor

        public K2ConnectionTest(K2ApplicationManager K2ApplicationManager)
        {
            _applicationManager = K2ApplicationManager;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Get The Connection String
        /// </summary>
        /// <returns></returns>
        string GetConnectionStringDefualt()
        {
            // Keeps the field it read in _envorifield. Exceptions from the environment lookup
            // propagate to TestK2Connection, whose outer catch reports them as
            // ConnectionTestFailed.
            try
            {
                _envorifield = _environmentPlugin.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(WorkflowServerField));
                return _envorifield.Value;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Follows the same rule as the default lookup: any exception propagates and ends up as
        /// ConnectionTestFailed.
        /// </summary>
        string GetConnectionStringLocal()
        {
            try
            {
                return _environmentPlugin.EnvironmentSettingsManager.ConnectionString;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }


        /// <summary>
        /// Test Connection
        /// </summary>
        /// <returns></returns>
        ConnectionTestResult TestK2Connection(int iDefualt)
        {
            // iDefualt 0 selects the default server field and any other value selects the settings
            // manager's connection string; the getter is called again at each use rather than
            // cached. Checks run in order: a null or empty string, or one that
            // SCConnectionStringBuilder cannot parse, gives InvalidConnectionString; a failed open
            // gives ConnectionTestFailed; a successful open gives ConnectionTestSuccessful.
            var connectionTestResult = ConnectionTestResult.Null;
            try
            {
                if (iDefualt == 0)
                {
                    if (string.IsNullOrEmpty(GetConnectionStringDefualt()))
                    {
                        connectionTestResult = ConnectionTestResult.InvalidConnectionString;
                        return connectionTestResult;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(GetConnectionStringLocal()))
                    {
                        connectionTestResult = ConnectionTestResult.InvalidConnectionString;
                        return connectionTestResult;
                    }
                }


                // Make sure the connection string is valid.
                SCConnectionStringBuilder builder = null;
                // Trim strips surrounding whitespace before parsing. The parse exception is caught
                // here so a malformed string counts as invalid rather than as a failed connection.
                try
                {
                    if (iDefualt == 0)
                    {
                        builder = new SCConnectionStringBuilder(GetConnectionStringDefualt().Trim());
                    }
                    else
                    {
                        builder = new SCConnectionStringBuilder(GetConnectionStringLocal().Trim());
                    }
                }
                catch
                {
                    connectionTestResult = ConnectionTestResult.InvalidConnectionString;
                    return connectionTestResult;
                }

                // Test the connection
                if (iDefualt == 0)
                {
                    Connection con = null;
                    try
                    {
                        con = new Connection();
                        // Wait shows a status text only during the open and is cleared on both
                        // success and failure. The finally block closes and disposes the
                        // connection whether or not Open succeeded.
                        _applicationManager.Wait = "Connecting to K2 Server";
                        con.Open(builder.Host, builder.ConnectionString);
                        _applicationManager.Wait = string.Empty;
                        connectionTestResult = ConnectionTestResult.ConnectionTestSuccessful;
                    }
                    catch
                    {
                        _applicationManager.Wait = string.Empty;
                        connectionTestResult = ConnectionTestResult.ConnectionTestFailed;
                    }
                    finally
                    {
                        if (con != null)
                        {
                            con.Close();
                            con.Dispose();
                        }
                    }
                }
                else
                {
                    BaseAPI con = null;
                    try
                    {
                        con = new BaseAPI();
                        con.CreateConnection();
                        // This pass opens with the builder's rebuilt string instead of a host plus
                        // string. The finally block closes and disposes the connection only when
                        // BaseAPI actually created one.
                        con.Connection.Open(builder.ToString());
                        connectionTestResult = ConnectionTestResult.ConnectionTestSuccessful;
                    }
                    catch
                    {
                        connectionTestResult = ConnectionTestResult.ConnectionTestFailed;
                    }
                    finally
                    {
                        if (con != null && con.Connection != null)
                        {
                            con.Connection.Close();
                            con.Connection.Dispose();
                            con = null;
                        }
                    }
                }
            }
            catch
            {
                // Catches anything the inner blocks did not handle, including exceptions rethrown
                // by the connection string getters.
                connectionTestResult = ConnectionTestResult.ConnectionTestFailed;
            }

            return connectionTestResult;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Start the Connection Test
        /// Return the Result
        /// </summary>
        /// <returns></returns>
        public string DoTest()
        {
            // Runs TestK2Connection for pass 0 and then pass 1, maps each result to a resource
            // message and stores it for that pass. The default pass's message takes precedence,
            // and the local one is returned only when the default one is empty. For example,
            // InvalidConnectionString on pass 0 and ConnectionTestFailed on pass 1 return the
            // invalid-string message.
            var connectionres = string.Empty;
            var defualtbool = false;
            var localbool = false;
            var defualtstr = string.Empty;
            var localstr = string.Empty;
            var iconnctiontest = string.Empty;
            for (int i = 0; i < 2; i++)
            {
                switch (TestK2Connection(i))
                {
                    case ConnectionTestResult.Null:
                        iconnctiontest = SourceCode.MelneLin.Resources.Resource2.String_K2ConnectionTest_OPNull;
                        break;
                    case ConnectionTestResult.InvalidConnectionString:
                        iconnctiontest = SourceCode.MelneLin.Resources.Resource2.String_K2ConnectionTest_InvalidString;
                        break;
                    case ConnectionTestResult.ConnectionTestFailed:
                        iconnctiontest = SourceCode.MelneLin.Resources.Resource2.String_K2ConnectionTest_PingFailed;
                        break;
                    case ConnectionTestResult.ConnectionTestSuccessful:
                        connectionres = string.Empty;
                        break;
                }
                if (i == 0)
                {
                    defualtstr = iconnctiontest;
                }
                else
                {
                    localstr = iconnctiontest;
                }
            }
            if (!defualtbool && !localbool)
            {
                if (defualtstr != string.Empty)
                {
                    connectionres = defualtstr;
                }
                else if (localstr != string.Empty)
                {
                    connectionres = localstr;
                }
            }
            else
            {
                connectionres = string.Empty;
            }
            return connectionres;
        }
        #endregion

        #region IDisposable Members

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
            }
        }

        #endregion
    }
}
