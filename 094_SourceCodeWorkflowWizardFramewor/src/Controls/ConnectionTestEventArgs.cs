/*
 * Carries the outcome of a connection test from K2ConnectionBuilder to subscribers of its
 * OnConnectionTest event. It holds the builder that ran the test, the result code and any caught
 * exception. Values are set only through the three-argument constructor and are read-only
 * afterwards.
 */
namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// ConnectionTest Event Arguments
    /// </summary>
    public class ConnectionTestEventArgs : System.EventArgs
    {
        /*
         * Define variables to store data
         * */

        private System.Exception _connectionException;
        private ConnectionTestResult _connectionTestResult;
        private K2ConnectionBuilder _k2ConnectionBuilder;

        /*
         * Expose Public Ctors
         * */

        /// <param name="k2ConnectionBuilder"></param>
        /// <param name="connectionTestResult"></param>
        /// <param name="connectionException"></param>
        public ConnectionTestEventArgs(K2ConnectionBuilder k2ConnectionBuilder, ConnectionTestResult connectionTestResult, System.Exception connectionException)
        {
            _k2ConnectionBuilder = k2ConnectionBuilder;
            _connectionTestResult = connectionTestResult;
            _connectionException = connectionException;
        }

        /// <summary>
        /// Leaves all three values at their defaults; the shown builder code only uses the
        /// three-argument constructor.
        /// </summary>
        public ConnectionTestEventArgs()
        {

        }

        public K2ConnectionBuilder K2ConnectionBuilder
        {
            get { return _k2ConnectionBuilder; }
        }

        /// <summary>
        /// Null when the test succeeded or the bound text was empty.
        /// </summary>
        public System.Exception ConnectionException
        {
            get { return _connectionException; }
        }

        public ConnectionTestResult ConnectionTestResult
        {
            get { return _connectionTestResult; }
        }

    }
}
