namespace SourceCode.BeltaTia.Controllers
{
    using System;
    using System.ComponentModel;
    using System.Web.Http;
    using Pipeline.Http;
    using Serilog;
    using SourceCode.WebDesigner.Interfaces.Providers;

    /// <summary>
    /// ShapesController
    /// </summary>
    [AuthorizeK2]
    public class ShapesController : ApiController
    {
        /// <summary>
        /// Used only to record failures from the shapes provider before they are rethrown.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Gets or sets the Shapes data provider.
        /// </summary>
        readonly IShapesDataProvider ShapesDataProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapesController"/> class.
        /// </summary>
        /// <param name="shapesDataProvider">The shapesDataProvider instance.</param>
        public ShapesController(IShapesDataProvider shapesDataProvider, ILogger logger)
        {
            ShapesDataProvider = shapesDataProvider;
            _logger = logger;
        }

        /// <summary>
        /// Get all the shapes.
        /// </summary>
        /// <param name="host">The server host address.</param>
        /// <param name="hashes">The hashes.</param>
        /// <returns>
        /// returns all the shapes
        /// </returns>
        [HttpGet]
        [Route("api/shapes/getshapes")]
        [ActionName("GetShapes")]
        [Description("Get all the shapes.")]
        public string GetShapes(string host, string hashes)
        {
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            // The exception is logged and then rethrown with a bare throw. This keeps the original
            // stack trace, and the caller still sees the failure.
            try
            {
                return ShapesDataProvider.GetShapes(host);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error retrieving all shapes");
                throw;
            }
        }
    }
}
