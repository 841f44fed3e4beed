namespace SourceCode.BeltaTia.Controllers
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Principal;
    using System.Text;
    using System.Web.Http;
    using Interfaces;
    using Model;
    using Pipeline.Http;
    using Properties;
    using Serilog;
    using WebDesigner.Interfaces.Providers;

    /// <summary>
    /// WizardController
    /// </summary>
    public class WizardController : ApiController
    {
        private readonly ILogger _logger;

        private IIsolatedFileStore _store;

        /// <summary>
        /// The store is created on first use only when none was injected. After that, every caller
        /// shares the same instance.
        /// </summary>
        public IIsolatedFileStore Store
        {
            get
            {
                if (_store == null)
                {
                    _store = new IsolatedFileStore();
                }

                return _store;
            }
        }

        /// <summary>
        /// Gets or sets the wizard data provider.
        /// </summary>
        public IWizardDataProvider WizardDataProvider { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardController"/> class.
        /// </summary>
        /// <param name="wizardDataProvider">The wizardDataProvider instance.</param>
        /// <param name="store">The installation store provider.</param>
        /// <param name="logger">The logger instance.</param>
        public WizardController(IWizardDataProvider wizardDataProvider, IIsolatedFileStore store, ILogger logger)
        {
            WizardDataProvider = wizardDataProvider;
            _store = store;
            // The logger is scoped to this controller, so its entries carry this class as the
            // source context.
            _logger = logger.ForContext<WizardController>();
        }

        /// <summary>
        /// Gets the environment wizards config ItemProvider items.
        /// </summary>
        /// <returns>
        /// returns Wizards
        /// </returns>
        [AuthorizeK2]
        [HttpGet]
        [Route("api/wizard/getenvironmentwizardsconfig")]
        [ActionName("GetEnvironmentWizardsConfig")]
        [Description("Gets the Environment Wizards Config ItemProvider Items")]
        public string GetEnvironmentWizardsConfig()
        {
            return this.WizardDataProvider.GetEnvironmentWizardsConfig();
        }

        /// <summary>
        /// Gets the categories.
        /// </summary>
        /// <param name="host">the host/url of the server</param>
        /// <param name="hashes">ETags</param>
        /// <returns>
        /// returns a list of categories
        /// </returns>
        [AuthorizeK2]
        [HttpGet]
        [Route("api/wizard/getcategories")]
        [ActionName("GetCategories")]
        [Description("Gets the categories")]

        public string GetCategories(string host, string hashes)
        {
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            // The current context user is resolved and passed on, so the categories that come back
            // depend on who is calling.
            var user = Utilities.GetContextUser(null);
            return this.WizardDataProvider.GetCategories(host, hashes, user);
        }

        /// <summary>
        /// Gets the smart object wizards.
        /// </summary>
        /// <param name="data">The object data containing Source and Item</param>
        /// <returns>
        /// returns a list of wizards for the corresponding category / form
        /// </returns>
        [AuthorizeK2]
        [HttpPost]
        [Route("api/wizard/getsmartobjectwizards")]
        [ActionName("GetSmartObjectWizards")]
        [Description("Gets the smart object wizards")]
        public string GetSmartObjectWizards(ObjectData data)
        {
            string host = data.Host;
            // A null SourceItem becomes an empty string, so the provider never receives null for
            // it.
            string sourceItem = data.SourceItem == null ? "" : data.SourceItem;

            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            return this.WizardDataProvider.GetSmartObjectWizards(host, sourceItem);
        }

        /// <summary>
        /// Gets list of Custom Step Canvas Icons
        /// </summary>
        /// <returns> returns items </returns>
        [AuthorizeK2]
        [Route("api/wizard/getCustomStepCanvasIcons")]
        [ActionName("GetCustomStepCanvasIcons")]
        [Description("Gets the list of custom steps canvas icons")]
        public string GetCustomStepCanvasIcons(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            return this.WizardDataProvider.GetCustomStepCanvasIcons(host);
        }

        /// <summary>
        /// Gets the sprite image of all custom steps canvas images
        /// </summary>
        /// <returns> the sprite image (svg) of all canvas images</returns>
        [Route("api/wizard/getCustomStepSymbols")]
        [ActionName("GetCustomStepSymbols")]
        [Description("Gets the sprite image of all custom steps canvas icons")]
        public HttpResponseMessage GetCustomStepSymbols()
        {
            HttpResponseMessage response = null;
            IPrincipal priorPrincipal = null;
            try
            {
                // EnsureThreadIdentity returns the principal that was active before the call. The
                // finally block puts it back, so the thread identity is restored on both the
                // success path and the error path.
                priorPrincipal = Utilities.EnsureThreadIdentity(null);
                if (Store.FileExists("CustomWizardStepIcons.svg"))
                {
                    var content = Store.GetContent("CustomWizardStepIcons.svg");
                    response = new HttpResponseMessage(HttpStatusCode.OK)
                    {
                        Content = new ByteArrayContent(content)
                    };
                    // _store is non-null at this point, because reading Store two lines above
                    // created it if it was missing.
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue(_store.GetMimeType("CustomWizardStepIcons.svg"));
                }
                else
                {
                    // A missing sprite file returns 400 with a plain-text message, not an empty
                    // SVG.
                    response = new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        Content = new ByteArrayContent(Encoding.UTF8.GetBytes(Exceptions.IsolatedStorageController_FileNotFound))
                    };
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                }
            }
            finally
            {
                Utilities.EnsureThreadIdentity(priorPrincipal);
            }

            return response;
        }
    }
}
