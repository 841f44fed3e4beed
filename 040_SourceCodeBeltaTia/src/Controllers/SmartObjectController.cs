namespace SourceCode.BeltaTia.Controllers
{
    using System.ComponentModel;
    using System.Web.Http;
    using Newtonsoft.Json.Linq;
    using Pipeline.Http;
    using SourceCode.WebDesigner.Interfaces.Providers;

    /// <summary>
    /// The class associated with the connecting to the api for SmartObjects
    /// </summary>
    [AuthorizeK2]
    public class SmartObjectController : ApiController
    {
        /// <summary>
        /// The Id of the config item provider used by the SmartObjectServices code base.
        /// </summary>
        const string ID = "config";

        /// <summary>
        /// The class Id of the config item provider used by the SmartObjectServices code base.
        /// </summary>
        const string CLASS_ID = "ExecuteSmartObject";

        /// <summary>
        /// The Smart Object Data Provider
        /// </summary>
        ISmartObjectDataProvider SmartObjectDataProvider { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectController" /> class.
        /// </summary>
        /// <param name="smartObjectDataProvider">The smart object data provider.</param>
        public SmartObjectController(ISmartObjectDataProvider smartObjectDataProvider)
        {
            // The provider is only reachable through this private property, which the constructor
            // sets.
            this.SmartObjectDataProvider = smartObjectDataProvider;
        }

        /// <summary>
        /// Get an updated External Reference Field collection in JSON format from passed argument in the same format.
        /// </summary>
        /// <param name="param">A string containing a JSON format of External Reference Field.</param>
        /// <returns>A string containing the External Reference Field collection in JSON format.</returns>
        [HttpPost]
        [Route("api/smartobject/getsmartobjectreferences")]
        [ActionName("GetSmartObjectReferences")]
        [Description("Get an updated External Reference Field collection in JSON format from passed argument in the same format.")]
        public string GetSmartObjectReferences([FromBody]JObject param)
        {
            // The body must be a JSON object with "host" and "source" keys. A missing key makes
            // the indexer return null, and calling ToObject on that throws.
            string host = param["host"].ToObject<string>();
            string source = param["source"].ToObject<string>();

            return this.SmartObjectDataProvider.GetSmartObjectReferences(host, source);
        }

        /// <summary>
        /// Get SmartObject Field JSON format. Request input(source) must be a JSON format of SmartObjectField.
        /// </summary>
        /// <param name="host">The URL or host for the API</param>
        /// <param name="source">A string containing a JSON format of SmartObjectField</param>
        /// <returns>A string containing the External Reference Field collection in JSON format.</returns>
        [HttpGet]
        [Route("api/smartobject/getsmartobjectfields")]
        [ActionName("GetSmartObjectFields")]
        [Description("Get SmartObject Field JSON format. Request input(source) must be a JSON format of SmartObjectField.")]
        public string GetSmartObjectFields(string host, string source)
        {
            // No host check is made here, so empty values go straight to the provider.
            return this.SmartObjectDataProvider.GetSmartObjectFields(host, source);
        }

        /// <summary>
        /// Searches for SmartObjects based on user input
        /// </summary>
        /// <param name="search">The text the user wants to search for</param>
        /// <param name="host">the environment</param>
        /// <returns>
        /// The File name of the SmartObject
        /// </returns>
        [HttpGet]
        [Route("api/smartobject/searchSmartObjects")]
        [ActionName("SearchSmartObjects")]
        [Description("Searches for SmartObjects based on user input")]
        public string SmartObjectsSearch(string search, string host)
        {
            // Note the argument order: the provider takes search first and host second.
            return SmartObjectDataProvider.SearchSmartObjectsNoCategory(search, host);
        }
    }
}
