/*
 * Creates the designer client used by the legacy providers. The thread identity is adjusted around
 * client creation and then put back.
 */
using Autofac.Integration.Web;
using SourceCode.BeltaTia.Model;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.ServerProvider;
using System;
using System.Security.Principal;
using System.Web;
using Autofac;
using SourceCode.WebDesigner.Interfaces.Clients;
using SourceCode.WebDesigner.Management;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public static class DesignerClientProvider
    {
        /// <summary>   Creates the designer client. </summary>
        ///
        /// <returns>   The new designer client. </returns>

        public static IDesignerClient GetDesignerClient()
        {
            IPrincipal oldIdentity = null;
            try
            {
                // Keeps the principal it replaced so the finally block can restore it.
                oldIdentity = Utilities.EnsureThreadIdentity();

                var designerClient = ConnectionClass.GetBaseApi<BeltaTiaManagementClient>();

                return designerClient;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success and failure alike, so the previous principal is restored before
                // the client is returned or the exception leaves the method.
                Utilities.EnsureThreadIdentity(oldIdentity);
            }
        }
    }
}
