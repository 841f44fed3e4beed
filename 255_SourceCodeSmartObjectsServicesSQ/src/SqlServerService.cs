/*
 * SmartObject service assembly for SQL Server. It hands schema discovery, configuration and
 * execution to a DataAccess object that is created for each call and disposed at its end, with
 * this service set as its broker. Failures are caught and added to ServicePackage as error
 * messages instead of being passed on. The transaction callbacks do nothing beyond completing the
 * enlistment. The hosting hooks capture the security manager exposed through SecurityManager and
 * later release it.
 */
namespace SourceCode.SmartObjects.Services.SQL
{
    using System;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using System.Security.Principal;
    using System.Transactions;
    using SourceCode.Hosting.Server.Interfaces;

    public class SqlServerService : ServiceAssemblyBase, IHostableType
    {
        private ISecurityManager _securityManager;
        public ISecurityManager SecurityManager
        {
            get { return _securityManager; }
        }

        public SqlServerService()
        {
            // Tells the host that bulk inserts are accepted.
            CanBulkInsert = true;
        }

        /// <summary>
        /// Loads the configuration before either step. An unnamed service is set up from scratch,
        /// and a named one has its schema described. The base result is returned whether or not
        /// this succeeded; IsSuccessful tells the two cases apart.
        /// </summary>
        public override string DescribeSchema()
        {
            try
            {
                using (DataAccess da = new DataAccess(this))
                {
                    da.ServiceBroker = this;
                    da.Connector.GetConfiguration();
                    if (string.IsNullOrEmpty(Service.Name))
                    {
                        da.Connector.SetupService();
                    }
                    else
                    {
                        da.Connector.DescribeSchema();
                    }
                }
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error, ex.ToString());
                ServicePackage.IsSuccessful = false;
            }
            return base.DescribeSchema();
        }

        /// <summary>
        /// Errors are recorded, but IsSuccessful is left unchanged here.
        /// </summary>
        public override string GetConfigSection()
        {
            try
            {
                using (DataAccess da = new DataAccess(this))
                {
                    da.ServiceBroker = this;
                    da.Connector.SetupConfiguration();
                }
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error, ex.ToString());
            }
            return base.GetConfigSection();
        }

        /// <summary>
        /// Reads the configuration before calling Execute on the same DataAccess instance. Any
        /// exception marks the package unsuccessful and records both the message and the full
        /// exception text.
        /// </summary>
        public override void Execute()
        {
            try
            {
                using (DataAccess da = new DataAccess(this))
                {
                    da.ServiceBroker = this;
                    da.Connector.GetConfiguration();
                    da.Execute();
                }
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error, ex.ToString());
                ServicePackage.IsSuccessful = false;
            }
        }

        public override void Extend()
        {
        }

        /// <summary>
        /// Commit, InDoubt and Rollback only mark a non-null enlistment as done; Prepare passes to
        /// the base class.
        /// </summary>
        public override void Commit(Enlistment enlistment)
        {
            if (enlistment != null)
            {
                enlistment.Done();
            }
        }

        public override void InDoubt(Enlistment enlistment)
        {
            if (enlistment != null)
            {
                enlistment.Done();
            }
        }

        public override void Prepare(PreparingEnlistment preparingEnlistment)
        {
            base.Prepare(preparingEnlistment);
        }

        public override void Rollback(Enlistment enlistment)
        {
            if (enlistment != null)
            {
                enlistment.Done();
            }
        }

        #region IHostableType Impl

        /// <summary>
        /// Takes the security manager from the service marshalling context, so serviceMarshalling
        /// must not be null. Unload clears it again, so SecurityManager is null before Init and
        /// after Unload.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _securityManager = serviceMarshalling.GetSecurityManagerContext();
        }

        public void Unload()
        {
            _securityManager = null;
        }

        #endregion
    }
}
