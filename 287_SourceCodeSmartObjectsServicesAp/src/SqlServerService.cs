/*
 * Service host entry point for the SQL Server service: construction enables bulk insert, schema
 * description, configuration and prepare are left to ServiceAssemblyBase, and the transaction
 * callbacks just acknowledge completion. As an IHostableType it keeps the security manager handed
 * over by the host between Init and Unload.
 */
namespace SourceCode.SmartObjects.Services.AppWizard
{
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;


    public class SqlServerService : ServiceSDK.ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// Null until Init runs and again after Unload.
        /// </summary>
        private ISecurityManager _securityManager;

        public ISecurityManager SecurityManager
        {
            get { return _securityManager; }
        }

        // ReSharper disable once UnusedMember.Global
        public SqlServerService()
        {
            // Set before the host uses the instance, so bulk insert is advertised from creation.
            CanBulkInsert = true;
        }

        public override string DescribeSchema()
        {
            return base.DescribeSchema();
        }

        // ReSharper disable once RedundantOverridenMember
        public override string GetConfigSection()
        {
            return base.GetConfigSection();
        }

        /// <summary>
        /// Execute and Extend do no work for this service.
        /// </summary>
        public override void Execute()
        {
        }

        public override void Extend()
        {
        }

        // ReSharper disable once RedundantOverridenMember
        public override void Commit(System.Transactions.Enlistment enlistment)
        {
            // Marks the enlistment done without further work; a null enlistment is ignored, and
            // InDoubt and Rollback below do the same.
            if (enlistment != null)
            {
                enlistment.Done();
            }
        }

        // ReSharper disable once RedundantOverridenMember
        public override void InDoubt(System.Transactions.Enlistment enlistment)
        {
            if (enlistment != null)
            {
                enlistment.Done();
            }
        }

        public override void Prepare(System.Transactions.PreparingEnlistment preparingEnlistment)
        {
            base.Prepare(preparingEnlistment);
        }

        // ReSharper disable once RedundantOverridenMember
        public override void Rollback(System.Transactions.Enlistment enlistment)
        {
            if (enlistment != null)
            {
                enlistment.Done();
            }
        }

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            // serviceMarshalling must not be null, as it is called directly.
            _securityManager = serviceMarshalling.GetSecurityManagerContext();
        }

        public void Unload()
        {
            _securityManager = null;
        }
    }
}
