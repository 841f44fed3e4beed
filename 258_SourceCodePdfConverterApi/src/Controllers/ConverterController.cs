using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using SourceCode.PdfConverter.Api.Controllers.Models;
using SourceCode.PdfConverter.Api.Converter;
using SourceCode.PdfConverter.Api.NetworkSecurity;
using SourceCode.PdfConverter.Api.Services;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.PdfConverter.Api.Controllers
{
    /// <summary>
    /// Converter Controller
    /// </summary>
    [ApiVersion("1")]
    [Authorize(Policy = Constants.EnvironmentOwnerPolicy)]
    [ApiController]
    [Route("api/v{version:apiVersion}/convert")]
    [Consumes("application/json")]
    public class ConverterController : ControllerBase
    {
        private readonly IConverterFactory _converterFactory;
        private readonly ILocaleService _localeService;
        private readonly IConfiguration _config;
        private readonly INetworkSecurityFilterProvider _networkSecurityFilterProvider;

        /// <summary>
        /// Initialize Converter Controller
        /// </summary>
        /// <param name="config">The application configuration data.</param>
        /// <param name="converterFactory">Factory class for Converters. A Factory object is expected to be shared by all connections</param>
        /// <param name="localeService">Service providing the Browser/desktop locales</param>
        /// <param name="networkSecurityFilterProvider">Injected network security filter provider</param>
        /// <returns>Converter Controller</returns>
        public ConverterController(IConfiguration config, IConverterFactory converterFactory, ILocaleService localeService, INetworkSecurityFilterProvider networkSecurityFilterProvider)
        {
            // Every dependency is checked here, so the action never sees a null service.
            _converterFactory = converterFactory ?? throw new ArgumentNullException(nameof(converterFactory));
            _localeService = localeService ?? throw new ArgumentNullException(nameof(localeService));
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _networkSecurityFilterProvider = networkSecurityFilterProvider ?? throw new ArgumentNullException(nameof(networkSecurityFilterProvider));
        }

        /// <summary>
        /// Create a pdf from the html or URL provided
        /// </summary>
        /// <param name="convertRequest">HTTP POST body<br />
        /// <br />
        /// All margins are expected to be provided in points. A "Point" is 1/72nd of an inch.</param>
        /// <param name="cancellationToken">A cancellation token representing the pending requests</param>
        /// <returns>The generated PDF file</returns>
        /// <response code="400">When some of the request parameters are invalid</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="403">The user is not Environment Owner</response>

        [HttpPost]
        [SwaggerOperation(OperationId = "Convert")]
        [ProducesResponseType(typeof(ProblemDetails), (int)System.Net.HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)System.Net.HttpStatusCode.OK)]
        [ProducesResponseType((int)System.Net.HttpStatusCode.Unauthorized)]
        [ProducesResponseType((int)System.Net.HttpStatusCode.Forbidden)]
        [Produces("application/pdf")]
        public async Task<ActionResult> ConvertAsync([FromBody, Required] ConvertRequest convertRequest, CancellationToken cancellationToken = default)
        {
            // The @ operator makes Serilog destructure the request, logging its properties as
            // structured fields.
            Serilog.Log.Information("ConvertAsync start pdf conversion processing request: {@ConvertRequest}", convertRequest);

            // Throws if the side margins leave no printable width, before any browser work starts.
            var printSettings = new PrintSettings(convertRequest);
            // The same token goes to the converter and to CreatePdf, so cancelling the request
            // reaches both.
            var converter = new CefPdfConverter(_config, _localeService, printSettings, cancellationToken, _networkSecurityFilterProvider)
            {
                ConversionDelay = convertRequest.ConversionDelay
            };

            var factory = _converterFactory.GetConverter(converter, convertRequest, _networkSecurityFilterProvider);

            // ASP.NET Core has no synchronization context, so the continuation runs on any thread
            // pool thread.
            var conversionResult = await factory.CreatePdf(cancellationToken).ConfigureAwait(false);

            Serilog.Log.Information($"ConvertAsync end pdf conversion - pdf generated with {conversionResult.Length} bytes");

            // The PDF bytes are returned as the body with the application/pdf content type.
            return new FileContentResult(conversionResult, "application/pdf");
        }
    }
}
