using Newtonsoft.Json;
using Serilog;
using SourceCode.Designer.Client.EventPlatform;
using SourceCode.BeltaTia.Pipeline.Http;
using System;
using System.Web.Http;

namespace SourceCode.BeltaTia.Controllers
{
    /// <summary>
    /// The Event Platform controller
    /// </summary>
    [AuthorizeK2]
    public class EventPlatformController : ApiController
    {
        /// <summary>
        /// Class to execute tasks of the event platform.
        /// </summary>
        public IEventPlatformManager eventPlatformManager;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventPlatformController"/> class.
        /// </summary>
        /// <param name="manager">The Event Platform Service manager.</param>
        /// <param name="logger">The Logger</param>
        public EventPlatformController(IEventPlatformManager manager, ILogger logger)
        {
            this.eventPlatformManager = manager;
            // ForContext tags every log entry with this controller's type.
            this._logger = logger.ForContext<EventPlatformController>();
        }

        // GET api/eventplatform/geteventsobjects
        /// <summary>
        /// This service will retrieve a list of event subscription objects
        /// </summary>
        /// <returns>A string containing all results </returns> 
        [HttpGet]
        [Route("api/eventplatform/geteventsobjects")]
        [ActionName("GetEventsObjects")]
        public string GetEventsObjects()
        {
            try
            {
                return this.eventPlatformManager.GetEventsObjects();
            }
            catch (Exception ex)
            {
                this._logger.Error(ex, "Exception on retrieval of Event objects.");
                throw;
            }
        }
        
        // GET api/eventplatform/getevent
        /// <summary>
        /// This service will retrieve the event of the corresponding id.
        /// </summary>
        /// <param name="id">The event id to be retrieved.</param>
        /// <returns>A string containing result </returns> 
        [HttpGet]
        [Route("api/eventplatform/getevent")]
        [ActionName("GetEvent")]
        public string GetEvent(string id)
        {
            try
            {
                ISubscriptionResult result = this.eventPlatformManager.GetSubscription(id);
                // Any status other than 200 returns null, which Web API sends as an empty success
                // response, not an error.
                if (result.StatusCode == 200)
                {
                    return result.Data;
                }

                return null;

            }
            catch (Exception ex)
            {
                this._logger.Error(ex, "Exception on retrieval of Event.");
                throw;
            }
        }
    }
}
