/*
 * Base Web API controller that receives an IDesignerClient through its constructor and exposes it
 * as a settable property for derived controllers, alongside two connection-string key constants.
 */
using System.Net.Http;
using System.Web.Http;
using SourceCode.Designer.Client;

namespace SourceCode.BeltaTia.Controllers
{
    public abstract class ApiControllerBase : ApiController
    {
        public const string C_HostServerConnectionStringToken = "HostServerConnectionString";
        public const string C_K2SqlConnectionString = "K2SqlConnectionString";        

        public IDesignerClient designerClient
        {
            get; set;
        }

        /// <summary>
        /// Constructor for dependency injection
        /// </summary>
        public ApiControllerBase(IDesignerClient designerClient)
        {
            this.designerClient = designerClient;
        }
    }
}
