/*
 * Describes and runs a SmartObject service that exposes two licensing reports. DescribeSchema
 * names the service, sets its display text from resources, and lets AuditReport and
 * ServerUsage.Report add their objects to one shared folder collection before the base class
 * builds the schema. Execute sends each requested service object to the matching report and passes
 * along the server marshaling that Init stored. Init must therefore run before Execute, and Unload
 * clears what Init stored.
 */
using System;
using SourceCode.Hosting.Server.Interfaces;
using SMOSsdk = SourceCode.SmartObjects.Services.ServiceSDK;

namespace SourceCode.SmartObjects.Services.Licensing
{
    public class LicensingService : SMOSsdk.ServiceAssemblyBase, IHostableType
    {
        const string ServiceName = "LicensingService";
        IServerMarshaling _serverMarshal;

        /// <summary>
        /// Both arguments must be non-null, or an ArgumentNullException is thrown; only the server
        /// marshaling is kept for later report calls.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            if (serviceMarshalling == null)
                throw new ArgumentNullException("serviceMarshalling");
            if (serverMarshaling == null)
                throw new ArgumentNullException("serverMarshaling");
            _serverMarshal = serverMarshaling;
        }

        public LicensingService() { }

        public override string DescribeSchema()
        {
            this.Service.Name = ServiceName;

            Service.MetaData.DisplayName = Properties.Resources.DisplayNameLicenseService;
            Service.MetaData.Description = Properties.Resources.DescriptionLicenseService;

            // One folder collection is filled by both reports and is assigned to the service only
            // after both have added to it.
            var folders = new SMOSsdk.Objects.ServiceFolders();
            AuditReport.DescribeSchema(this.Service, folders);
            ServerUsage.Report.DescribeSchema(this.Service, folders);
            Service.ServiceFolders = folders;
            return base.DescribeSchema();
        }

        public override void Execute()
        {
            foreach (SMOSsdk.Objects.ServiceObject serviceObject in Service.ServiceObjects)
            {
                // Service objects whose type matches neither case are skipped without error.
                switch (serviceObject.Type)
                {
                    case "AuditReport":
                        foreach (SMOSsdk.Objects.Method method in serviceObject.Methods)
                        {
                            AuditReport.Execute(this, method.Name, _serverMarshal);
                        }
                        break;
                    case "ServerUsageReport":
                        foreach (SMOSsdk.Objects.Method method in serviceObject.Methods)
                        {
                            ServerUsage.Report.Execute(this, method.Name, _serverMarshal);
                        }
                        break;
                }
            }
            // Reached only after every method of each matched object has run; if a report throws,
            // the service is never marked successful.
            ServicePackage.IsSuccessful = true;
        }

        public void Unload()
        {
            // After this, Execute would pass null marshaling to the reports until Init runs again.
            _serverMarshal = null;
        }

        public override void Extend()
        {
        }
    }
}
