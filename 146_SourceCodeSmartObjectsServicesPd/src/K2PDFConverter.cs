/*
 * Turns an HTML string or a web address into PDF bytes with one configured converter instance, and
 * hands the result back to the SmartObject host. The result is either saved into a file property
 * of another SmartObject or returned as a file value. Every service method first runs ReadInputs,
 * which copies the incoming properties onto this object and pushes margins, delay and page
 * geometry into the converter. CreatePDFString then picks the HTML or URL path, optionally cleans
 * iframes and mobile CSS, and returns Base64 text. Failures are reported by adding messages to
 * ServicePackage and either clearing IsSuccessful or rethrowing. The navigation timeout is read
 * once per process; page-break and warm-up settings are read once per instance.
 */
namespace SourceCode.SmartObjects.Services.PdfConverter
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Security.Principal;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using ExpertPdf.HtmlToPdf;
    using Interface;
    using Properties;
    using ServiceSDK.Attributes;
    using ServiceSDK.Objects;
    using ServiceSDK.Types;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.SmartObjects.Client;
    using SourceCode.SmartObjects.Client.BaseClasses;

    using SoType = ServiceSDK.Types.SoType;
    using MethodType = ServiceSDK.Types.MethodType;

    /// <summary>
    /// Service object used to convert an HTML string to a PDF and either save it to a Smart Object or 
    /// return it a a property.
    /// </summary>
    [ServiceObject("PDFConverter", "PDFConverter", "Converts an html string to a PDF")]
    internal class K2PdfConverter
    {
        /// <summary>
        /// The navigation timeout read from the config
        /// </summary>
        private static int _navigationTimeout;

        /// <summary>
        /// The DEFAUL t_ DPI
        /// </summary>
        private const int DEFAULT_DPI = 96;

        /// <summary>
        /// The _pdf convert
        /// </summary>
        private PdfConverter _pdfConverter;

        /// <summary>
        /// The _use webkit
        /// </summary>
        private bool _useWebkit;

        /// <summary>
        /// The cached DPI
        /// </summary>
        private int _dpi;

        /// <summary>
        /// The _warm up conversion delay
        /// </summary>
        private int _warmUpConversionDelay;

        /// <summary>
        /// The _optimize pdf page breaks
        /// </summary>
        private bool _optimizePdfPageBreaks;

        /// <summary>
        /// Gets or sets the configuration provider.
        /// </summary>
        /// <value>
        /// The configuration provider.
        /// </value>
        internal IConfigurationProvider ConfigProvider { get; set; }

        /// <summary>
        /// Gets or sets the CALRELIO Smart Object services Connection String
        /// </summary>
        public string SmoConnectionString { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use the newer webkit browser or the older MSHTML browser
        /// </summary>
        public bool UseWebkit
        {
            get
            {
                return _useWebkit;
            }

            set
            {
                // The converter is created in InitK2PdfConverter, which both constructors run, so
                // this setter can always reach it.
                _useWebkit = value;
                if (_useWebkit)
                {
                    _pdfConverter.RenderingEngine = RenderingEngine.WebKit;
                }
                else
                {
                    // Choosing the older engine also turns off selectable text in the output.
                    // Switching back to WebKit doesn't turn it on again, so that flag stays off
                    // until something else sets it.
                    _pdfConverter.RenderingEngine = RenderingEngine.InternetExplorer;
                    _pdfConverter.PdfDocumentOptions.GenerateSelectablePdf = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [serialize resources]. Dictacates if to serialize the html resources or have the convertor do it.
        /// </summary>
        /// <value>
        /// <c>true</c> if [serialize resources]; otherwise, <c>false</c>.
        /// </value>
        public bool SerializeResources { get; set; }

        /// <summary>
        /// Gets or sets the service configuration which contains the informations on where we are executing
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the service package which will be returned to the SmartObject Service
        /// </summary>
        public ServicePackage ServicePackage { get; set; }

        /// <summary>
        /// Gets the pdf documwent option.
        /// </summary>
        /// <value>The pdf documwent option.</value>
        public PdfDocumentOptions PdfDocumentOption
        {
            get
            {
                // Returns the converter's live options object, so changes made through it apply to
                // the next conversion. PageSetup writes the page orientation through this
                // property.
                return _pdfConverter.PdfDocumentOptions;
            }
        }

        /// <summary>
        /// Gets the pdf security options.
        /// </summary>
        /// <value>The pdf security options.</value>
        public PdfSecurityOptions PdfSecurityOptions
        {
            get
            {
                return _pdfConverter.PdfSecurityOptions;
            }
        }

        /// <summary>
        /// Gets the pdf document info.
        /// </summary>
        /// <value>The pdf document info.</value>
        public PdfDocumentInfo PdfDocumentInfo
        {
            get
            {
                return _pdfConverter.PdfDocumentInfo;
            }
        }

        /// <summary>
        /// Gets the pdf bookmark options.
        /// </summary>
        /// <value>The pdf bookmark options.</value>
        public PdfBookmarkOptions PdfBookmarkOptions
        {
            get
            {
                return _pdfConverter.PdfBookmarkOptions;
            }
        }

        /// <summary>
        /// Gets the HTML excluded regions options.
        /// </summary>
        /// <value>The HTML excluded regions options.</value>
        public HtmlExcludedRegionsOptions HtmlExcludedRegionsOptions
        {
            get
            {
                return _pdfConverter.HtmlExcludedRegionsOptions;
            }
        }

        /// <summary>
        /// Gets the DPI.
        /// </summary>
        /// <value>The DPI.</value>
        private int Dpi
        {
            get
            {
                // Zero marks the value as not yet computed. It is fixed on first read and kept for
                // the life of the instance, so it reflects HTML as it was at that moment.
                // PageSetup reads it right after ReadInputs, so a non-empty HTML input gives 96.
                // URL or HtmlOrUrl inputs take the other branch, because HTML is filled from
                // HtmlOrUrl only later, in CheckConvertionArguments.
                if (_dpi == 0)
                {
                    // The library's unit converter supplies the value used when no HTML is
                    // present, cast to int; otherwise DEFAULT_DPI applies.
                    _dpi = string.IsNullOrEmpty(HTML) ? (int)UnitsConverter.PointsToPixels(72) : DEFAULT_DPI;
                }

                return _dpi;
            }
        }

        /// <summary>
        /// Gets or sets the size of the paper.
        /// </summary>
        /// <value>The size of the paper.</value>
        public PdfPageSize PaperSize
        {
            get
            {
                return _pdfConverter.PdfDocumentOptions.PdfPageSize;
            }

            set
            {
                _pdfConverter.PdfDocumentOptions.PdfPageSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the compression level.
        /// </summary>
        /// <value>The compression level.</value>
        public PdfCompressionLevel CompressionLevel
        {
            get
            {
                return _pdfConverter.PdfDocumentOptions.PdfCompressionLevel;
            }

            set
            {
                _pdfConverter.PdfDocumentOptions.PdfCompressionLevel = value;
            }
        }

        /// <summary>
        /// Gets or sets the width of the page.
        /// </summary>
        /// <value>The width of the page.</value>
        public int PageWidth
        {
            get
            {
                return _pdfConverter.PageWidth;
            }

            set
            {
                // PageSetup overwrites this with the orientation-dependent pixel width on every
                // ReadInputs, so a value set here before a service call doesn't survive it.
                _pdfConverter.PageWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets the height of the page.
        /// </summary>
        /// <value>The height of the page.</value>
        public int PageHeight
        {
            get
            {
                return _pdfConverter.PageHeight;
            }

            set
            {
                // PageSetup doesn't touch the height, so whatever value the converter holds stays
                // in effect for every conversion.
                _pdfConverter.PageHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show footer].
        /// </summary>
        /// <value><c>true</c> if [show footer]; otherwise, <c>false</c>.</value>
        public bool ShowFooter
        {
            get
            {
                return _pdfConverter.PdfDocumentOptions.ShowFooter;
            }

            set
            {
                _pdfConverter.PdfDocumentOptions.ShowFooter = value;
            }
        }

        /// <summary>
        /// Gets the pdf footer options.
        /// </summary>
        /// <value>The pdf footer options.</value>
        public PdfFooterOptions PdfFooterOptions
        {
            get
            {
                return _pdfConverter.PdfFooterOptions;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show header].
        /// </summary>
        /// <value><c>true</c> if [show header]; otherwise, <c>false</c>.</value>
        public bool ShowHeader
        {
            get
            {
                return _pdfConverter.PdfDocumentOptions.ShowHeader;
            }

            set
            {
                _pdfConverter.PdfDocumentOptions.ShowHeader = value;
            }
        }

        /// <summary>
        /// Gets the pdf header options.
        /// </summary>
        /// <value>The pdf header options.</value>
        public PdfHeaderOptions PdfHeaderOptions
        {
            get
            {
                return _pdfConverter.PdfHeaderOptions;
            }
        }

        /// <summary>
        /// Gets or sets the name of the smart object.
        /// </summary>
        /// <value>The name of the smart object.</value>
        [Property("SmartObjectName", SoType.Text, "Smart Object Name", "Name of the SmartObject to create file entry for PDF file")]
        public string SmartObjectName { get; set; }

        /// <summary>
        /// Gets or sets the HTML.
        /// </summary>
        /// <value>The HTML.</value>
        [Property("HTML", SoType.Text, "HTML String", "HTML  String To Convert To PDF")]
        public string HTML { get; set; }

        /// <summary>
        /// Gets or sets the URL base.
        /// </summary>
        /// <value>The URL base.</value>
        [Property("URLBase", SoType.Text, "URL Base", "URL Base used to help with css, images and script files.")]
        public string URLBase { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        [Property("URL", SoType.Text, "URL String", "URL String To Convert To PDF")]
        public string URL { get; set; }

        /// <summary>
        /// Gets or sets the HTML or URL.
        /// </summary>
        /// <value>The HTML or URL.</value>
        [Property("HtmlOrUrl", SoType.Text, "HTML or URL String", "HTML or URL String To Convert To PDF")]
        public string HtmlOrUrl { get; set; }

        /// <summary>
        /// Gets or sets the smart object association method to execute.
        /// </summary>
        /// <value>The smart object association method to execute.</value>
        [Property("AssociationMethod", SoType.Text, "Smart Object Method", "Smart Object Method To Execute")]
        public string AssociationMethod { get; set; }

        /// <summary>
        /// Gets or sets the name of the smart object file property.
        /// </summary>
        /// <value>The name of the smart object file property.</value>
        [Property("SmartObjectFilePropertyName", SoType.Text, "Smart Object File Property Name", "Output PDF File Name")]
        public string SmartObjectFilePropertyName { get; set; }

        /// <summary>
        /// Gets or sets the name of the key property.
        /// </summary>
        /// <value>The name of the key property.</value>
        [Property("KeyPropertyName", SoType.Text, "ID Property Name", "Smart ID Property Name")]
        public string KeyPropertyName { get; set; }

        /// <summary>
        /// Gets or sets the key property value.
        /// </summary>
        /// <value>The key property value.</value>
        [Property("KeyPropertyValue", SoType.Text, "ID Property Value", "Smart ID Property Value")]
        public string KeyPropertyValue { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        [Property("FileName", SoType.Text, "File Name", "File Name")]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the size of the page.
        /// </summary>
        /// <value>The size of the page.</value>
        [Property("PageSize", SoType.Text, "Page Size", "Page Size")]
        public string PageSize { get; set; }

        /// <summary>
        /// Gets or sets the page orientation.
        /// </summary>
        /// <value>The page orientation.</value>
        [Property("PageOrientation", SoType.Text, "Page Orientation", "Page Orientation")]
        public string PageOrientation { get; set; }          

        /// <summary>
        /// Gets or sets the conversion delay.
        /// </summary>
        /// <value>The conversion delay.</value>
        [Property("ConversionDelay", SoType.Number, "Conversion Delay", "Conversion Delay ")]
        public int ConversionDelay { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [clean i frames].
        /// </summary>
        /// <value><c>true</c> if [clean i frames]; otherwise, <c>false</c>.</value>
        [Property("CleanIFrames", SoType.YesNo, "Clean IFrames", "Clean IFrames")]
        public bool CleanIFrames { get; set; }
               
        /// <summary>
        /// Gets or sets the left margin.
        /// </summary>
        /// <value>The left margin.</value>
        [Property("LeftMargin", SoType.Text, "Left Margin", "Left Margin")]
        public string LeftMargin { get; set; }

        /// <summary>
        /// Gets or sets the right margin.
        /// </summary>
        /// <value>The right margin.</value>
        [Property("RightMargin", SoType.Text, "Right Margin", "Right Margin")]
        public string RightMargin { get; set; }

        /// <summary>
        /// Gets or sets the top margin.
        /// </summary>
        /// <value>The top margin.</value>
        [Property("TopMargin", SoType.Text, "Top Margin", "Top Margin")]
        public string TopMargin { get; set; }

        /// <summary>
        /// Gets or sets the bottom margin.
        /// </summary>
        /// <value>The bottom margin.</value>
        [Property("BottomMargin", SoType.Text, "Bottom Margin", "Bottom Margin")]
        public string BottomMargin { get; set; }

        /// <summary>
        /// Gets or sets the PDF file.
        /// </summary>
        /// <value>The PDF file.</value>
        [Property("PDFFile", SoType.File, "PDF File", "PDF File")]
        public string PDFFile { get; set; }

        /// <summary>
        /// Gets or sets the remove mobile styling.
        /// </summary>
        /// <value><c>true</c> if [remove mobile styling]; otherwise, <c>false</c>.</value>
        [Property("RemoveMobileStyling", SoType.YesNo, "Remove Mobile Device Styling", "Remove Mobile Device Styling from HTML before printing")]
        public bool RemoveMobileStyling { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [warm up PDF call].
        /// </summary>
        /// <value><c>true</c> if [warm up PDF call]; otherwise, <c>false</c>.</value>
        [Property("WarmUpPDFCall", SoType.YesNo, "Precall PDF URL", "Call the PDF URL before doing the actual PDF Generation")]
        public bool WarmUpPDFCall { get; internal set; }

        /// <summary>
        /// Gets or sets the warm up conversion delay.
        /// </summary>
        /// <value>The warm up conversion delay.</value>
        internal int WarmUpConversionDelay 
        { 
            get 
            {
                return _warmUpConversionDelay;
            }

            set 
            {
                // Loaded from configuration in InitK2PdfConverter. CreatePDFString applies it to
                // the converter only for the warm-up pass, then restores ConversionDelay.
                _warmUpConversionDelay = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [optimize PDF page breaks].
        /// </summary>
        /// <value><c>true</c> if [optimize PDF page breaks]; otherwise, <c>false</c>.</value>
        internal bool OptimizePdfPageBreaks
        {
            get
            {
                return _optimizePdfPageBreaks;
            }
            
            set
            {
                // Copied into the converter once, during InitK2PdfConverter, so changing it
                // afterwards doesn't reach the converter.
                _optimizePdfPageBreaks = value;
            }
        }

        /// <summary>
        /// Initializes static members of the <see cref="K2PdfConverter"/> class.
        /// </summary>
        static K2PdfConverter()
        {
            try
            {
                // Static, so it is read once per process and shared by all instances. A missing
                // setting becomes "-1", and the text is parsed with the invariant culture. Only a
                // positive value is later handed to the converter, so -1 or 0 leaves the
                // converter's own default in place.
                _navigationTimeout = int.Parse(System.Configuration.ConfigurationManager.AppSettings["SourceCode.SmartObjects.Services.PdfConverter.NavigationTimeout"] ?? "-1", CultureInfo.InvariantCulture);
            }
            catch
            {
                // Any parse failure, such as non-numeric or out-of-range text, falls back to the
                // same -1 "not configured" value instead of failing the type initializer.
                _navigationTimeout = -1;
            }            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="K2PdfConverter"/> class.
        /// </summary>
        public K2PdfConverter()
        {
            // ConfigProvider must be set before InitK2PdfConverter runs, because that method reads
            // the page-break and warm-up settings through it.
            ConfigProvider = new ConfigurationProvider();
            InitK2PdfConverter();
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="K2PdfConverter"/> class.
        /// </summary>
        /// <param name="configProvider">The configuration provider.</param>
        internal K2PdfConverter(IConfigurationProvider configProvider)
        {
            // The supplied provider must be non-null, because InitK2PdfConverter calls it straight
            // away.
            this.ConfigProvider = configProvider;
            InitK2PdfConverter();
        }

        /// <summary>
        /// Initializes this instance of the <see cref="K2PdfConverter" /> class.
        /// </summary>
        private void InitK2PdfConverter()
        {
            LogMessage("Ctr", "Started");

            // A missing key defaults to false. A value Convert.ToBoolean can't read, such as
            // "yes", throws FormatException and aborts construction.
            OptimizePdfPageBreaks = Convert.ToBoolean(ConfigProvider.GetConfigurationValue("SourceCode.SmartObjects.Services.PdfConverter.OptimizePdfPageBreaks") ?? "false");
            // short.Parse uses the current culture. It throws on non-numeric text or anything
            // outside -32768 to 32767, so a bad setting also aborts construction; a missing key
            // means 0.
            WarmUpConversionDelay = short.Parse(ConfigProvider.GetConfigurationValue("SourceCode.SmartObjects.Services.PdfConverter.WarmupConversionDelay") ?? "0");

            // The converter is created here and owned by this instance. Every options property of
            // this class delegates to it, so none of them may be used before this line runs.
            _pdfConverter = new PdfConverter();
            _pdfConverter.LicenseKey = "YOUR_EXPERTPDF_LICENSE_KEY";
            // Defaults are: fonts embedded, content scaled to the page width, links not clickable,
            // the older IE engine (UseWebkit can switch it), and print stylesheets applied.
            _pdfConverter.PdfDocumentOptions.EmbedFonts = true;                                    
            _pdfConverter.PdfDocumentOptions.FitWidth = true;
            _pdfConverter.PdfDocumentOptions.LiveUrlsEnabled = false;
            _pdfConverter.RenderingEngine = RenderingEngine.InternetExplorer;
            _pdfConverter.UsePrintCSSMediaType = true;
            _pdfConverter.OptimizePdfPageBreaks = OptimizePdfPageBreaks;

            // The static timeout is applied only when it is positive; see the static constructor.
            if (_navigationTimeout > 0)
            {
                _pdfConverter.NavigationTimeout = _navigationTimeout;
            }
            
            // Iframe cleaning is on by default. ReadInputs may change it when a CleanIFrames input
            // is supplied.
            CleanIFrames = true;

            LogMessage("Ctr", "Finished");
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="Method">The method.</param>
        /// <param name="Message">The message.</param>
        private static void LogMessage(string Method, string Message)
        {
            // Null arguments become the text "null", so the format call and Replace below never
            // see null.
            Message = Message ?? "null";
            Method = Method ?? "null";
            // Line breaks in the message are escaped to a literal backslash-r backslash-n, so one
            // call writes a header line and a single body line. The thread id tells concurrent
            // calls apart.
            string message = string.Format(CultureInfo.InvariantCulture,
                "{0}, {1} , ThreadID: {2}:\r\n{3}\r\n",
                "K2PdfConverter",
                Method,
                Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture),
                Message.Replace("\r\n", "\\r\\n"));

            ErrorMessageLogger.Log(message);
        }

        /// <summary>
        /// Creates the pdf URL or HTML.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="serviceObject">The service object.</param>
        [Method("CreatePDFUrlOrHTML", MethodType.Create, "Create PDF From Html or URL", "Create PDF From Html or URL", new[] { "HtmlOrUrl", "SmartObjectName", "AssociationMethod", "SmartObjectFilePropertyName", "KeyPropertyName", "FileName", "PageSize", "PageOrientation" }, new[] { "HtmlOrUrl", "SmartObjectName", "AssociationMethod", "SmartObjectFilePropertyName", "KeyPropertyName", "FileName", "PageSize", "PageOrientation", "URLBase", "CleanIFrames", "LeftMargin", "RightMargin", "TopMargin", "BottomMargin" }, new[] { "KeyPropertyValue" })]
        public void CreatePDFUrlOrHTML(Property[] inputs, ServiceObject serviceObject)
        {
            // All three Create methods share CreatePDF and differ only in their attribute lists,
            // which declare required inputs, optional inputs and the returned KeyPropertyValue.
            // This one takes HtmlOrUrl, which CheckConvertionArguments later sorts into URL or
            // HTML.
            CreatePDF(inputs, serviceObject);
        }

        /// <summary>
        /// Creates the PDF from HTML.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="serviceObject">The service object.</param>
        [Method("CreatePDFFromHTML", MethodType.Create, "Create PDF From Html", "Create PDF From Html", new[] { "HTML", "SmartObjectName", "AssociationMethod", "SmartObjectFilePropertyName", "KeyPropertyName", "FileName", "PageSize", "PageOrientation" }, new[] { "HTML", "SmartObjectName", "AssociationMethod", "SmartObjectFilePropertyName", "KeyPropertyName", "FileName", "PageSize", "PageOrientation", "URLBase", "CleanIFrames", "LeftMargin", "RightMargin", "TopMargin", "BottomMargin" }, new[] { "KeyPropertyValue" })]
        public void CreatePDFFromHTML(Property[] inputs, ServiceObject serviceObject)
        {
            // Same pipeline as CreatePDFUrlOrHTML, fed through the HTML input.
            CreatePDF(inputs, serviceObject);
        }

        /// <summary>
        /// Creates the PDF from URL.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="serviceObject">The service object.</param>
        [Method("CreatePDFFromURL", MethodType.Create, "Create PDF From URL", "Create PDF From URL", new[] { "URL", "SmartObjectName", "AssociationMethod", "SmartObjectFilePropertyName", "KeyPropertyName", "FileName", "PageSize", "PageOrientation" }, new[] { "URL", "SmartObjectName", "AssociationMethod", "SmartObjectFilePropertyName", "KeyPropertyName", "FileName", "PageSize", "PageOrientation", "URLBase", "ConversionDelay", "LeftMargin", "RightMargin", "TopMargin", "BottomMargin" }, new[] { "KeyPropertyValue" })]
        public void CreatePDFFromURL(Property[] inputs, ServiceObject serviceObject)
        {
            // Same pipeline, fed through URL. This is the only variant that lists ConversionDelay
            // and omits CleanIFrames among its optional inputs.
            CreatePDF(inputs, serviceObject);
        }

        /// <summary>
        /// Gets the PDF from HTML.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="serviceObject">The service object.</param>
        [Method("GetPDFFromHTML", MethodType.Create, "Get PDF From Html", "Get PDF From Html", new[] { "HTML", "FileName", "PageSize", "PageOrientation" }, new[] { "HTML", "FileName", "PageSize", "PageOrientation", "URLBase", "CleanIFrames", "LeftMargin", "RightMargin", "TopMargin", "BottomMargin" }, new[] { "PDFFile" })]
        internal void GetPDFFromHTML(Property[] inputs, ServiceObject serviceObject)
        {
            // Returns the PDF as a file value instead of saving it to another SmartObject, so no
            // SmartObject server connection is opened.
            GetPDF(inputs, serviceObject);
        }

        /// <summary>
        /// Creates the PDF.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="serviceObject">The service object.</param>
        private void CreatePDF(Property[] inputs, ServiceObject serviceObject)
        {
            // Order matters here. Inputs are read first; then the target SmartObject, its file
            // property, key property and method are all checked before any conversion. A bad
            // configuration therefore fails without rendering a PDF.
            LogMessage("CreatePDF", "Started");

            // ----------------------------------------
            // Process inputs, map, or raise exceptions
            // ----------------------------------------
            ReadInputs(inputs);

            // ----------------------------------------
            // try and get create the connection to smart object services
            // ----------------------------------------
            SmartObjectClientServer so_server = new SmartObjectClientServer();
            try
            {
                // The connection is created, then opened with the stored connection string passed
                // through the builder. The finally block below closes it on every path, including
                // the early returns.
                so_server.CreateConnection();
                SCConnectionStringBuilder connectionString = new SCConnectionStringBuilder(this.SmoConnectionString);
                so_server.Connection.Open(connectionString.ToString());

                // ----------------------------------------
                // get the smart object
                // ---------------------------------------- 
                SmartObject smartObject;
                try
                {
                    Guid serviceInstanceGuid = Guid.Empty;
                    // SmartObjectName may hold either a GUID or a name. A value that parses as a
                    // GUID is looked up by id, anything else by name.
                    if (GuidHelper.TryParse(this.SmartObjectName, out serviceInstanceGuid))
                    {
                        smartObject = so_server.GetSmartObject(serviceInstanceGuid);
                    }
                    else
                    {
                        smartObject = so_server.GetSmartObject(this.SmartObjectName);
                    }
                }
                catch 
                {
                    // A lookup exception is reported and rethrown. The outer catch then sees a
                    // message already present and doesn't add the generic connection message.
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(string.Format(CultureInfo.CurrentCulture, Properties.Resources.CouldNotFindSMO, this.SmartObjectName), MessageSeverity.Error));
                    throw;
                }

                // A null result, unlike an exception, is treated as a handled failure:
                // IsSuccessful is cleared and the method returns normally.
                if (smartObject == null)
                {
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(string.Format(CultureInfo.CurrentCulture, Properties.Resources.CouldNotFindSMO, this.SmartObjectName), MessageSeverity.Error));
                    ServicePackage.IsSuccessful = false;
                    return;
                }
         
                // ----------------------------------------
                // get the file name && check if it's a file property
                // also get and check the key property
                // ---------------------------------------- 
                SmartProperty keyProperty = null;
                SmartProperty fileProperty = null;
                try
                {
                    // An indexer exception and a null result are both reported with the same
                    // not-found message, and no exception escapes.
                    fileProperty = smartObject.Properties[this.SmartObjectFilePropertyName];
                }
                catch
                {
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(string.Format(CultureInfo.CurrentCulture, Properties.Resources.CouldNotFindProperty, this.SmartObjectFilePropertyName, this.SmartObjectName), MessageSeverity.Error));
                    ServicePackage.IsSuccessful = false;
                    return;
                }

                if (fileProperty == null)
                {
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(string.Format(CultureInfo.CurrentCulture, Properties.Resources.CouldNotFindProperty, this.SmartObjectFilePropertyName, this.SmartObjectName), MessageSeverity.Error));
                    ServicePackage.IsSuccessful = false;
                    return;
                }

                // Only File or Image properties can hold the generated document; a property of any
                // other type stops the call here.
                if (fileProperty.Type != PropertyType.File && fileProperty.Type != PropertyType.Image)
                {
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(string.Format(CultureInfo.CurrentCulture, Properties.Resources.MissingFileProperty, this.SmartObjectFilePropertyName, this.SmartObjectName), MessageSeverity.Error));
                    ServicePackage.IsSuccessful = false;
                    return;
                }

                try
                {
                    // The key property is checked the same way as the file property: a missing
                    // name, whether it throws or returns null, ends the call with IsSuccessful
                    // cleared.
                    keyProperty = smartObject.Properties[this.KeyPropertyName];
                }
                catch
                {
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(string.Format(CultureInfo.CurrentCulture, Properties.Resources.CouldNotFindProperty, this.KeyPropertyName, this.SmartObjectName), MessageSeverity.Error));
                    ServicePackage.IsSuccessful = false;
                    LogMessage("CreatePDF", "Check if the id property can be read and the type...error. CreatePDF Returning.");
                    return;
                }

                if (keyProperty == null)
                {
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(string.Format(CultureInfo.CurrentCulture, Properties.Resources.CouldNotFindProperty, this.KeyPropertyName, this.SmartObjectName), MessageSeverity.Error));
                    ServicePackage.IsSuccessful = false;
                    LogMessage("CreatePDF", "keyProperty == null. CreatePDF Returning.");
                    return;
                }

                // The key must be a simple value that can be returned as text, so file, image,
                // multi-value, structured and blank-enumeration types are rejected.
                if (keyProperty.Type == PropertyType.File || keyProperty.Type == PropertyType.Image || keyProperty.Type == PropertyType.MultiValue || keyProperty.Type == PropertyType.Structured || keyProperty.Type == PropertyType.BlankEnumeration)
                {
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(string.Format(CultureInfo.CurrentCulture, Properties.Resources.MissingKeyProperty, this.KeyPropertyName, this.SmartObjectName), MessageSeverity.Error));
                    ServicePackage.IsSuccessful = false;
                    LogMessage("CreatePDF", "keyProperty.Type is wrong. CreatePDF Returning.");
                    return;
                }

                // AssociationMethod is the method executed later to store the file, so its absence
                // is caught before the costly conversion.
                if (!smartObject.Methods.Contains(this.AssociationMethod))
                {
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(string.Format(CultureInfo.CurrentCulture, Properties.Resources.CouldNotFindMethod, this.AssociationMethod, this.SmartObjectName), MessageSeverity.Error));
                    ServicePackage.IsSuccessful = false;
                    LogMessage("CreatePDF", " check if the method exists failed. CreatePDF Returning.");
                    return;
                }

                // ----------------------------------------
                // Convert HTML to PDF
                // ---------------------------------------- 
                string base64String;
                try
                {
                    // CreatePDFString can report a failure by clearing IsSuccessful without
                    // throwing; in that case nothing is saved.
                    base64String = CreatePDFString();
                    if (!ServicePackage.IsSuccessful)
                    {
                        LogMessage("CreatePDF", "ServicePackage was not successfull! CreatePDF Returning.");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Conversion exceptions are logged, get a URL-conversion message and propagate
                    // to the outer catch.
                    LogMessage("CreatePDF", string.Format("Error in CreatePDFString: {0}.", ex.Message));
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(Properties.Resources.FailedConvertURLPDF, MessageSeverity.Error));
                    throw;
                }

                // ----------------------------------------
                // Save the PDF to the SmartObject
                // ----------------------------------------
                try
                {
                    ((SmartFileProperty)fileProperty).Content = base64String;
                    ((SmartFileProperty)fileProperty).FileName = string.Format(CultureInfo.CurrentCulture, "{0}.pdf", this.FileName);
                    // File content and name are set on the property first, then the association
                    // method runs with them. The name always gets ".pdf" added here, so "Report"
                    // is stored as "Report.pdf"; GetPDF appends it only when it is missing.
                    smartObject.MethodToExecute = this.AssociationMethod; 
                    so_server.ExecuteScalar(smartObject);
                }
                catch (Exception ex)
                {
                    LogMessage("CreatePDF", string.Format("Error in save the PDF the the SmartObject and execute method: {0}.", ex.Message));
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(Properties.Resources.FailedToExecuteSMO, MessageSeverity.Error));
                    throw;
                }

                // ----------------------------------------
                // Get and Return the ID Property
                // ----------------------------------------
                try
                {
                    serviceObject.Properties.InitResultTable();
                    // The key value is read after ExecuteScalar, so it returns whatever the
                    // executed method left in the key property. It is written to the service's
                    // single result row.
                    serviceObject.Properties["KeyPropertyValue"].Value = keyProperty.Value;
                    serviceObject.Properties.BindPropertiesToResultTable();
                }
                catch (Exception ex)
                {
                    LogMessage("CreatePDF", string.Format("Error in Get return property and set return service object property.: {0}.", ex.Message));
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(Properties.Resources.FailedRecordID, MessageSeverity.Error));
                    throw;
                }
            }
            catch (Exception ex)
            {              
                LogMessage("CreatePDF", string.Format("Error in main try(SO Connection): {0}.", ex.Message));
                // The generic connection-failure message is added only when no earlier step has
                // already explained the failure, so a specific message isn't buried.
                if (ServicePackage.ServiceMessages.Count == 0)
                {
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(Properties.Resources.SMOConnectionfailed, MessageSeverity.Error));
                }

                throw;
            }
            finally
            {
                // Runs after early returns and exceptions alike, closing and disposing the
                // connection opened above.
                if (so_server.Connection != null)
                {
                    so_server.Connection.Close();
                    so_server.Connection.Dispose();
                }
            }

            // Reached only on the success path; early returns and rethrows skip this log line.
            LogMessage("CreatePDF", "Finished");
        }

        /// <summary>
        /// Gets the PDF.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="serviceObject">The service object.</param>
        private void GetPDF(Property[] inputs, ServiceObject serviceObject)
        {
            // ----------------------------------------
            // Process inputs, map, or raise exceptions
            // ----------------------------------------
            ReadInputs(inputs);

            // ----------------------------------------
            // Convert HTML to PDF
            // ----------------------------------------
            string base64String;
            try
            {
                // Same conversion as CreatePDF, without any SmartObject checks. A cleared
                // IsSuccessful ends the call with no result row.
                base64String = CreatePDFString();

                if (!ServicePackage.IsSuccessful)
                {
                    return;
                }
            }
            catch
            {
                // Any conversion exception gets the HTML-conversion message and propagates to the
                // host.
                ServicePackage.ServiceMessages.Add(new ServiceMessage(Properties.Resources.FailedConvertHTMLPDF, MessageSeverity.Error));
                throw;
            }

            FileProperty fp = new FileProperty();

            // The check is case-sensitive. "Report.pdf" is kept as is, while "Report" becomes
            // "Report.pdf" and "Report.PDF" becomes "Report.PDF.pdf". A FileName that never
            // arrived leaves the property null, and the call throws here.
            if (this.FileName.EndsWith(".pdf"))
            {
                fp.FileName = this.FileName;
            }
            else
            {
                fp.FileName = string.Format(CultureInfo.CurrentCulture, "{0}.pdf", this.FileName);
            }
        
            // Content is the Base64 text from CreatePDFString; fp.Value is what the host receives
            // as the PDFFile output.
            fp.Content = base64String;

            // Same three-step pattern as the key result in CreatePDF: open the result table, set
            // the output, then bind.
            serviceObject.Properties.InitResultTable();
            serviceObject.Properties["PDFFile"].Value = fp.Value;
            serviceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Determines whether [is valid URL] [the specified URL].
        /// </summary>
        /// <param name="URL">The URL.</param>
        /// <returns></returns>
        internal static async Task<bool> IsValidUrlAsync(string URL)
        {
            // The cheap syntax check runs first, so plainly malformed text never causes a network
            // request. RelativeOrAbsolute means relative strings also pass this check.
            if (!Uri.IsWellFormedUriString(URL, UriKind.RelativeOrAbsolute))
            {
                return false;
            }

            try
            {
                // Uses the shared cookie jar through CloneSharedCookieJar when one exists,
                // otherwise a fresh empty container.
                CookieContainer cookieContainer = new CookieContainer();
                if (WebRequestTask.SharedCookieJar != null)
                {
                    cookieContainer = WebRequestTask.CloneSharedCookieJar();
                }

                Uri uri;
                // The result of TryCreate is ignored; for a string that is only a valid relative
                // URI, uri stays null and is passed on as is.
                Uri.TryCreate(URL, UriKind.Absolute, out uri);

                using (HttpWebResponse httpWebResponse = await AuthenticatedUrlHtmlHelper.GetHtmlStreamFromUri(uri, cookieContainer))
                {
                    // Any non-null response counts as valid. The response is disposed at once,
                    // since only reachability is being tested.
                    return httpWebResponse != null;
                }
            }
            catch (WebException ex)
            {
                // The request failed
                StringBuilder logMsg = new StringBuilder();
                // In these format strings {0} is the newline and {1} the value, so the URL and the
                // message each end their own line.
                logMsg.AppendFormat("Error validating url: {1}{0}", Environment.NewLine, URL);
                logMsg.AppendFormat("Error Message: {1}{0}{0}", Environment.NewLine, ex.Message);

                // For HTTP error statuses, such as 404 or 500, the server's response body is
                // appended to the log to show why the page failed.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)ex.Response)
                    {
                        Stream responseStream = httpWebResponse.GetResponseStream();
                        if (responseStream != null)
                        {
                            using (StreamReader streamReader = new StreamReader(responseStream))
                            {
                                logMsg.AppendFormat("Response:{0}{1}{0}{0}", Environment.NewLine, streamReader.ReadToEnd());
                            }
                        }
                    }
                }

                // The log is written and flushed, then false is returned: a failed request is a
                // normal "not a usable URL" answer, not an error for the caller.
                ErrorMessageLogger.Log(logMsg);
                ErrorMessageLogger.FlushContent();
                return false;
            }
            catch (Exception ex)
            {
                // Every other failure is logged and also reported as false, so this method answers
                // false rather than throwing.
                ErrorMessageLogger.Log(string.Format(CultureInfo.CurrentCulture, "Error validating url: {1}{0}", Environment.NewLine, URL));
                ErrorMessageLogger.Log(ex);
                return false;
            }
        }

        /// <summary>
        /// Determines whether [is valid URL] [the specified URL].
        /// </summary>
        /// <param name="URL">The URL.</param>
        /// <returns></returns>
        internal static bool IsValidURL(string URL)
        {
            // Blocks the calling thread until the asynchronous check completes. IsValidUrlAsync
            // catches its own exceptions, so this yields false on failure instead of surfacing
            // them.
            return IsValidUrlAsync(URL).Result;
        }

        /// <summary>
        /// Cleans the iframes.
        /// Exapand router issue will return a badly formed Html, 
        /// therefore we need to ignore any iframes that do not work (we account for it below)
        /// </summary>
        /// <param name="cleanedHTML">The cleaned HTML.</param>
        internal static void CleanAllIframes(StringBuilder cleanedHTML)
        {
            // We need tasks so that we are able to test them in parallel
            const string iframePattern = @"(?<=<iframe[^<>]*?src\s*?=\s*?\"")([^\""]*?)(?=\""[^<>]*?>)|(?<=<iframe[^<>]*?src\s*?=\s*?')([^']*?)(?='[^<>]*?>)";

            MatchCollection matches = Regex.Matches(cleanedHTML.ToString(), iframePattern, RegexOptions.IgnoreCase);

            // tasks and source are filled in step, so tasks[i] always checks source[i].
            List<Task<bool>> tasks = new List<Task<bool>>();

            // We need the source so that we are able to remove it when we get the result from the task that validates if the URL is valid or not
            List<Match> source = new List<Match>();

            // We try and access all the URL asynchronous, for this to work we need to get a bool[] from all the tasks
            foreach (Match match in matches)
            {
                // Empty src values and about:blank, in any letter case, are left alone and never
                // requested.
                if (!string.IsNullOrEmpty(match.Value))
                {
                    // skip about:blank
                    if (match.Value.ToUpperInvariant() != "ABOUT:BLANK")
                    {
                        // Each URL is checked on its own long-running task, so slow pages are
                        // waited on in parallel instead of one after another. The inner .Result
                        // blocks only that task's thread.
                        tasks.Add(
                            Task.Factory.StartNew(
                                () =>
                                    {
                                        return IsValidUrlAsync(match.Value).Result;
                                    },
                                TaskCreationOptions.LongRunning));
                        source.Add(match);
                    }
                }
            }

            // This returns after we have gotten a result from all the Urls,
            for (int i = tasks.Count - 1; i > -1; i--)
            {
                // Walking from the last match to the first means each replacement shifts only the
                // text after it, so every earlier match's Index is still correct. Replacing a
                // 10-character src at index 50 with the 11-character ABOUT:BLANK moves later text
                // by one, but nothing before index 50.
                Match match = source[i];
                // Result waits for that task, so the loop finishes only after every check has
                // completed.
                if (!tasks[i].Result)
                {
                    // Remove bad iframe and add about:blank
                    cleanedHTML = cleanedHTML.Remove(match.Index, match.Length);
                    // Remove and Insert edit the caller's StringBuilder in place, which is how the
                    // result reaches the caller. A later pass over the same HTML skips
                    // ABOUT:BLANK, because the skip test compares in upper case.
                    cleanedHTML.Insert(match.Index, "ABOUT:BLANK");
                }
            }
        }

        /// <summary>
        /// Removes the mobile device styling CSS.
        /// Some sites like MSFT.com have responsive designs that show Mobile styling if the width is w 800px or smaller.
        /// We need to remove any mobile styling from the CSS Classes attachted to the HTML element
        /// </summary>
        /// <param name="rawHtml">The raw HTML from the URL.</param>
        internal static void RemoveMobileStylingCSSClasses(StringBuilder rawHtml)
        {
            // Matches only the class value of an html tag, quoted either way, without the quotes
            // themselves.
            const string htmlPattern = @"(?<=<html[^<>]*?class\s*?=\s*?\"")([^<>\""])*?(?=\""[^<>]*?>)|(?<=<html[^<>]*?class\s*?=\s*?')([^<>'])*?(?='[^<>]*?>)";

            MatchCollection matches = Regex.Matches(rawHtml.ToString(), htmlPattern, RegexOptions.IgnoreCase);
            // Only the first match is considered. If its value contains MOBILE in any case, the
            // whole class list is replaced, so class="js mobile touch" becomes class="webkit
            // desktop"; a list without MOBILE is kept.
            if (matches.Count > 0)
            {
                // the first index should be the match
                Match match = matches[0];

                // we do a explicit check if we have Mobile
                if (!string.IsNullOrEmpty(match.Value) && match.Value.ToUpperInvariant().Contains("MOBILE"))
                {
                    // Edits the caller's builder in place; the assignments only rebind the local
                    // parameter to the same object.
                    rawHtml = rawHtml.Remove(match.Index, match.Length);

                    // we need to add a CSS class to identify the Display size when laid out
                    rawHtml = rawHtml.Insert(match.Index, "webkit desktop");
                }
            }
        }

        /// <summary>
        /// Checks the convertion arguments.
        /// </summary>
        private void CheckConvertionArguments()
        {
            // When present, HtmlOrUrl overrides whatever URL or HTML already hold. Text that
            // passes IsValidURL (well-formed and answering a request) becomes URL; anything else,
            // including an unreachable address, becomes HTML. Each call costs a network request,
            // so a warm-up run makes the check twice.
            if (!string.IsNullOrEmpty(HtmlOrUrl))
            {
                if (IsValidURL(HtmlOrUrl))
                {
                    // CreatePDFStringInternal tests HTML before URL, so an HTML value already
                    // present still wins over a URL set here.
                    URL = HtmlOrUrl;
                }
                else
                {
                    HTML = HtmlOrUrl;
                }
            }
        }

        /// <summary>
        /// Formats the margin value.
        /// We need to remove any pt thatmight be included in the input so we dont get parse exceptions from the PDF CONVERT DLL
        /// </summary>
        /// <param name="value">The margin value.</param>
        /// <returns></returns>
        private string FormatMarginValue(string value)
        {
            // Lowercasing lets "PT" be removed too; then all spaces and every "pt" are stripped,
            // so " 12 pt " gives "12". Text that ends up empty becomes "0". "12.5pt" gives "12.5",
            // which int.TryParse in ReadInputs rejects, so that margin becomes 0.
            StringBuilder result = new StringBuilder(value.ToLower());
            result.Replace(" ", string.Empty);
            result.Replace("pt", string.Empty);
            if (result.ToString().Equals(string.Empty))
            {
                result.Append("0");
            }

            return result.ToString();
        }

        /// <summary>
        /// Toogles all scripts enabled.
        /// </summary>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        private void ToogleScriptEnabled(bool enabled)
        {
            // The HTML-string path passes false and the URL path true, so scripts and ActiveX
            // controls run only when a live page is rendered.
            _pdfConverter.ActiveXEnabledInImage = enabled;
            _pdfConverter.ActiveXEnabled = enabled;
            _pdfConverter.ScriptsEnabled = enabled;
            _pdfConverter.ScriptsEnabledInImage = enabled;
        }
       
        /// <summary>
        /// Creates the PDF string.
        /// </summary>
        /// <returns></returns>
        internal string CreatePDFString()
        {
            LogMessage("CreatePDFString", "Starting");
            // The warm-up pass renders the same input once with WarmUpConversionDelay and discards
            // the bytes. Its failures are logged, added as error messages and swallowed, so the
            // real pass still runs.
            if (WarmUpPDFCall)
            {
                LogMessage("CreatePDFString", "Doing WarmUpPDFCall");
                ServicePackage.ServiceMessages.Add(new ServiceMessage("Doing PDF Warmup Call", MessageSeverity.Information));
                try
                {
                    _pdfConverter.ConversionDelay = WarmUpConversionDelay;
                    CreatePDFStringInternal();
                }
                catch (Exception ex)
                {
                    string message = string.Format("PDF LOG MESSAGE: {0}HTML: {1}{2}Exception Message:{3}{4}{5}", Environment.NewLine, HTML, Environment.NewLine, Environment.NewLine, ex, Environment.NewLine);
                    LogMessage("CreatePDFString", message);
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(message, MessageSeverity.Error));
                }
                finally
                {
                    // Restores the delay from the ConversionDelay property (0 unless ReadInputs
                    // parsed one), so the warm-up delay never carries into the real pass.
                    _pdfConverter.ConversionDelay = ConversionDelay;
                }
            }

            // The real pass runs CreatePDFStringInternal again. That re-evaluates HtmlOrUrl and
            // re-cleans HTML that the warm-up may already have rewritten.
            byte[] outPdfBuffer = CreatePDFStringInternal();
            LogMessage("CreatePDFString", "Finished");
            return Convert.ToBase64String(outPdfBuffer);
        }

        /// <summary>
        /// Creates the PDF string.
        /// </summary>
        /// <returns></returns>
        internal byte[] CreatePDFStringInternal()
        {
            LogMessage("CreatePDFStringInternal", "Started");
            // check if the user gave a URL for a PDF input
            CheckConvertionArguments();

            byte[] outPdfBuffer = null;
            try
            {
                // HTML is checked before URL, so when both are set the HTML string wins and URL is
                // ignored.
                if (!string.IsNullOrEmpty(HTML))
                {
                    // Inline HTML is rendered with scripts and ActiveX disabled.
                    ToogleScriptEnabled(false);

                    // Mobile styling is stripped before iframe cleaning and before any base-URL
                    // handling, so every HTML branch below sees the stripped text.
                    if (RemoveMobileStyling)
                    {
                        StringBuilder rawHtml = new StringBuilder(HTML);
                        RemoveMobileStylingCSSClasses(rawHtml);
                        HTML = rawHtml.ToString();
                    }

                    // convert the HTML to PDF
                    if (String.IsNullOrEmpty(URLBase))
                    {
                        // With no base URL, iframe sources are checked and broken ones replaced
                        // before the string is handed to the converter.
                        if (CleanIFrames)
                        {
                            StringBuilder cleanedHTML = new StringBuilder(HTML);
                            CleanAllIframes(cleanedHTML);
                            HTML = cleanedHTML.ToString();
                        }

                        // Impersonate with a zero token reverts to the process identity for the
                        // duration of the using block, and disposing it restores the caller's
                        // identity. Every converter call in this method runs inside such a block.
                        using (WindowsIdentity.Impersonate(IntPtr.Zero))
                        {
                            // Convert the web page to into a PDF document bytes
                            outPdfBuffer = _pdfConverter.GetPdfBytesFromHtmlString(HTML);
                        }
                    }
                    else
                    {
                        // SerializeResources decides who resolves relative resources. When it is
                        // set, ResourceParser rewrites the HTML against URLBase and takes over
                        // iframe cleaning through its own flag, and the converter gets the HTML
                        // without a base URL.
                        if (SerializeResources)
                        {
                            ResourceParser urp = new ResourceParser();
                            urp.CleanIFrames = CleanIFrames;
                            HTML = urp.ProcessHtmlString(HTML, URLBase);

                            using (WindowsIdentity.Impersonate(IntPtr.Zero))
                            {
                                // Convert the web page to into a PDF document bytes
                                outPdfBuffer = _pdfConverter.GetPdfBytesFromHtmlString(HTML);
                            }
                        }
                        else
                        {
                            // Otherwise iframes are cleaned here, and URLBase is passed to the
                            // converter to resolve relative links.
                            if (CleanIFrames)
                            {
                                StringBuilder cleanedHTML = new StringBuilder(HTML);
                                CleanAllIframes(cleanedHTML);
                                HTML = cleanedHTML.ToString();
                            }

                            using (WindowsIdentity.Impersonate(IntPtr.Zero))
                            {
                                // Convert the web page to into a PDF document bytes
                                outPdfBuffer = _pdfConverter.GetPdfBytesFromHtmlString(HTML, URLBase);
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(URL))
                {
                    // A live URL is rendered with scripts enabled; URLBase, when given, is passed
                    // along as the base address.
                    ToogleScriptEnabled(true);
                    if (String.IsNullOrEmpty(URLBase))
                    {
                        // Convert the web page to into a PDF document bytes
                        using (WindowsIdentity.Impersonate(IntPtr.Zero))
                        {
                            outPdfBuffer = _pdfConverter.GetPdfBytesFromUrl(URL);
                        }
                    }
                    else
                    {
                        // Convert the web page to into a PDF document bytes                       
                        using (WindowsIdentity.Impersonate(IntPtr.Zero))
                        {
                            outPdfBuffer = _pdfConverter.GetPdfBytesFromUrl(URL, URLBase);
                        }
                    }
                }
                else
                {
                    // With neither input set, the failure is reported through IsSuccessful instead
                    // of an exception, and the buffer stays null.
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(Properties.Resources.NoUrlOrHtmlSpecified, MessageSeverity.Error));
                    ServicePackage.IsSuccessful = false;
                }
            }
            catch (Exception ex)
            {
                LogMessage("CreatePDFStringInternal", string.Format("Error: {0}", ex.Message));
                ServicePackage.ServiceMessages.Add(new ServiceMessage(Properties.Resources.FailedConvertHTMLPDF, MessageSeverity.Error));
                // Rethrown after logging. Callers add their own message, so one failure can leave
                // two messages.
                throw;
            }

            LogMessage("CreatePDFStringInternal", "Finished");
            return outPdfBuffer;
        }

        /// <summary>
        /// Reads the inputs
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        internal void ReadInputs(Property[] inputs)
        {
            LogMessage("ReadInputs", "Started");

            // Collects every received name/value pair and each parse problem, and writes them to
            // the log once after the loop.
            StringBuilder inputBuilder = new StringBuilder();
            // input handling & assignment
            foreach (Property i in inputs)
            {
                // Null entries are skipped, and so are properties with a null name or value. An
                // input that isn't sent therefore keeps the value this instance already had.
                if (i != null)
                {
                    inputBuilder.AppendLine(string.Format("p: Name={0}; Value={1}", i.Name ?? "null", i.Value ?? "null"));

                    if (i.Value != null && i.Name != null)
                    {
                        string propertyName = i.Name;
                        string propertyValue = i.Value.ToString();

                        // Names match case-sensitively. Names with no case here, such as
                        // KeyPropertyValue or PDFFile, are only logged.
                        switch (propertyName)
                        {
                            case "HtmlOrUrl":
                                HtmlOrUrl = propertyValue;
                                break;

                            case "HTML":
                                HTML = propertyValue;
                                break;

                            case "URL":
                                URL = propertyValue;
                                break;

                            case "SmartObjectName":
                                SmartObjectName = propertyValue;
                                break;

                            case "AssociationMethod":
                                AssociationMethod = propertyValue;
                                break;

                            case "SmartObjectFilePropertyName":
                                SmartObjectFilePropertyName = propertyValue;
                                break;

                            case "KeyPropertyName":
                                KeyPropertyName = propertyValue;
                                break;

                            case "FileName":
                                FileName = propertyValue;

                                // An empty file name falls back to today's date, formatted with
                                // the current culture's short date pattern.
                                if (FileName.Length < 1)
                                {
                                    FileName = DateTime.Now.ToShortDateString();
                                }

                                break;

                            case "PageSize":
                                PageSize = propertyValue;
                                break;

                            case "PageOrientation":
                                PageOrientation = propertyValue;
                                break;

                            case "URLBase":
                                URLBase = propertyValue;
                                break;

                            case "ConversionDelay":
                                int delay = 0;

                                // An unparseable delay is noted in the log and replaced by 0,
                                // which still reaches the converter.
                                if (!int.TryParse(propertyValue, out delay))
                                {
                                    inputBuilder.AppendLine(Properties.Resources.CouldNotParseConversionDelay);
                                }

                                ConversionDelay = delay;

                                // Pushed to the converter right away. CreatePDFString later resets
                                // the converter to this same value after any warm-up pass.
                                _pdfConverter.ConversionDelay = ConversionDelay;

                                break;

                            case "CleanIFrames":
                                bool cleanIFrames = true;

                                // bool.TryParse sets the out value to false on failure. Text other
                                // than true or false, in any case, therefore turns iframe cleaning
                                // off rather than keeping the default of true.
                                if (!bool.TryParse(propertyValue, out cleanIFrames))
                                {
                                    inputBuilder.AppendLine(Properties.Resources.CouldNotParseCleanIFrames);
                                }

                                // Need to validate that the iframe holds a valid URL (If not add a about:blank as the src)
                                CleanIFrames = cleanIFrames;

                                break;

                            case "LeftMargin":
                                int leftMargin = 0;
                                // Each margin goes through FormatMarginValue, then int.TryParse; a
                                // failure logs a note and applies 0. The property keeps the parsed
                                // number as text, so "15pt" is stored as "15" and 15 goes to the
                                // converter.
                                if (!int.TryParse(this.FormatMarginValue(propertyValue), out leftMargin))
                                {
                                    inputBuilder.AppendLine(Properties.Resources.CouldNotParseLeftMargin);
                                }

                                LeftMargin = leftMargin.ToString();
                                _pdfConverter.PdfDocumentOptions.LeftMargin = leftMargin;
                                break;

                            case "RightMargin":
                                int rightMargin = 0;
                                if (!int.TryParse(FormatMarginValue(propertyValue), out rightMargin))
                                {
                                    inputBuilder.AppendLine(Properties.Resources.CouldNotParseRightMargin);
                                }

                                RightMargin = rightMargin.ToString();
                                _pdfConverter.PdfDocumentOptions.RightMargin = rightMargin;
                                break;

                            case "TopMargin":
                                int topMargin = 0;
                                if (!int.TryParse(FormatMarginValue(propertyValue), out topMargin))
                                {
                                    inputBuilder.AppendLine(Properties.Resources.CouldNotParseTopMargin);
                                }

                                TopMargin = topMargin.ToString();
                                _pdfConverter.PdfDocumentOptions.TopMargin = topMargin;
                                break;

                            case "BottomMargin":
                                int bottomMargin = 0;
                                if (!int.TryParse(FormatMarginValue(propertyValue), out bottomMargin))
                                {
                                    inputBuilder.AppendLine(Properties.Resources.CouldNotParseBottomMargin);
                                }

                                BottomMargin = bottomMargin.ToString();
                                _pdfConverter.PdfDocumentOptions.BottomMargin = bottomMargin;
                                break;
                        }
                    }
                }
            }

            LogMessage("ReadInputs", inputBuilder.ToString());

            // setup the Page uniform sizing 
            LogMessage("ReadInputs", "About to call PageSetup");
            // Page geometry is set after all inputs are applied. It needs PageSize and
            // PageOrientation, and it reads Dpi, which depends on HTML.
            PageSetup();
            LogMessage("ReadInputs", "Finshed");
        }

        /// <summary>
        /// Pages the setup.
        /// </summary>
        private void PageSetup()
        {
            LogMessage("PageSetup", "Started");
            int pageWidth = 0;
            int pageHeight = 0;
            // PageSize is matched case-insensitively; a null PageSize throws here, and any unknown
            // name falls to the Letter default. Millimetre sizes go through
            // GetPixelsFromMillimeters, inch sizes through GetPixelsFromInches.
            switch (PageSize.ToUpperInvariant())
            {
                // Each case sets the converter's named paper size and computes two pixel lengths
                // at the current Dpi. Only one of them reaches the converter, chosen by
                // orientation below.
                case "A0":
                    /* 1189 × 841 mm (46.8 × 33.1 in) */
                    PaperSize = PdfPageSize.A0;
                    pageWidth = GetPixelsFromMillimeters(1189);
                    pageHeight = GetPixelsFromMillimeters(841);
                    break;

                case "A1":
                    /* 841 × 594 mm (33.1 × 23.4 in) */
                    PaperSize = PdfPageSize.A1;
                    pageWidth = GetPixelsFromMillimeters(841);
                    pageHeight = GetPixelsFromMillimeters(594);
                    break;

                case "A2":
                    /* 594 × 420 mm (23.4 × 16.5 in) */
                    PaperSize = PdfPageSize.A2;
                    pageWidth = GetPixelsFromMillimeters(594);
                    pageHeight = GetPixelsFromMillimeters(420);
                    break;

                case "A3":
                    /* 420 × 297 mm (16.5 × 11.7 in) */
                    pageWidth = GetPixelsFromMillimeters(420);
                    pageHeight = GetPixelsFromMillimeters(297);
                    PaperSize = PdfPageSize.A3;
                    break;

                // At 96 DPI, 297 mm gives floor(297 / 25.4 × 96) = floor(1122.5) = 1122, and 210
                // mm gives floor(793.7) = 793. Portrait therefore sets a page width of 793,
                // landscape 1122.
                case "A4":
                    /* 297 × 210 mm (11.7 × 8.3 in) */
                    pageWidth = GetPixelsFromMillimeters(297);
                    pageHeight = GetPixelsFromMillimeters(210);
                    PaperSize = PdfPageSize.A4;
                    break;

                case "A5":
                    /* A5	210 × 148 mm (8.3 × 5.8 in) */
                    pageWidth = GetPixelsFromMillimeters(210);
                    pageHeight = GetPixelsFromMillimeters(148);
                    PaperSize = PdfPageSize.A5;
                    break;

                case "A6":
                    /* 148 × 105 mm (5.83 × 4.13 in) */
                    pageWidth = GetPixelsFromMillimeters(148);
                    pageHeight = GetPixelsFromMillimeters(105);
                    PaperSize = PdfPageSize.A6;
                    break;

                case "A7":
                    /* 105 × 74 mm (4.13 × 2.91 in) */
                    pageWidth = GetPixelsFromMillimeters(105);
                    pageHeight = GetPixelsFromMillimeters(74);
                    PaperSize = PdfPageSize.A7;
                    break;

                case "A8":
                    /* 74 × 52 mm (2.91 × 2.05 in) */
                    pageWidth = GetPixelsFromMillimeters(74);
                    pageHeight = GetPixelsFromMillimeters(52);
                    PaperSize = PdfPageSize.A8;
                    break;

                case "A9":
                    /* 52 × 37 mm (2.05 × 1.46 in) */
                    pageWidth = GetPixelsFromMillimeters(52);
                    pageHeight = GetPixelsFromMillimeters(37);
                    PaperSize = PdfPageSize.A9;
                    break;

                case "A10":
                    /* 37 × 26 mm (1.46 × 1.02 in) */
                    pageWidth = GetPixelsFromMillimeters(37);
                    pageHeight = GetPixelsFromMillimeters(26);
                    PaperSize = PdfPageSize.A10;
                    break;
                case "ARCHA":
                    /* 9 x 12 in */
                    pageWidth = GetPixelsFromInches(12);
                    pageHeight = GetPixelsFromInches(9);
                    PaperSize = PdfPageSize.ArchA;
                    break;
                case "ARCHB":
                    /* 12 x 18 in */
                    pageWidth = GetPixelsFromInches(18);
                    pageHeight = GetPixelsFromInches(12);
                    PaperSize = PdfPageSize.ArchB;
                    break;
                case "ARCHC":
                    /* 18 x 24 in */
                    pageWidth = GetPixelsFromInches(24);
                    pageHeight = GetPixelsFromInches(18);
                    PaperSize = PdfPageSize.ArchC;
                    break;
                case "ARCHD":
                    /* 22 x 34 in */
                    pageWidth = GetPixelsFromInches(34);
                    pageHeight = GetPixelsFromInches(22);
                    PaperSize = PdfPageSize.ArchD;
                    break;
                case "ARCHE":
                    /* 34 x 44 in */
                    pageWidth = GetPixelsFromInches(44);
                    pageHeight = GetPixelsFromInches(34);
                    PaperSize = PdfPageSize.ArchE;
                    break;
                case "B0":
                    /* 39.37 × 55.7 in */
                    pageWidth = GetPixelsFromInches(55.7);
                    pageHeight = GetPixelsFromInches(39.4);
                    PaperSize = PdfPageSize.B0;
                    break;
                case "B1":
                    /* 27.8 × 39.4 in */
                    pageWidth = GetPixelsFromInches(39.4);
                    pageHeight = GetPixelsFromInches(27.8);
                    PaperSize = PdfPageSize.B1;
                    break;
                case "B2":
                    /* 19.7 × 27.8 in */
                    pageWidth = GetPixelsFromInches(27.8);
                    pageHeight = GetPixelsFromInches(19.7);
                    PaperSize = PdfPageSize.B2;
                    break;
                case "B3":
                    /* 13.9 × 19.7 in */
                    pageWidth = GetPixelsFromInches(19.7);
                    pageHeight = GetPixelsFromInches(13.9);
                    PaperSize = PdfPageSize.B3;
                    break;
                case "B4":
                    /* 9.8 × 13.9 in */
                    pageWidth = GetPixelsFromInches(13.9);
                    pageHeight = GetPixelsFromInches(9.8);
                    PaperSize = PdfPageSize.B4;
                    break;
                case "B5":
                    /* 6.9 × 9.8 in */
                    pageWidth = GetPixelsFromInches(9.8);
                    pageHeight = GetPixelsFromInches(6.9);
                    PaperSize = PdfPageSize.B5;
                    break;
                case "FLSA":
                    /* 8.5 × 13 in */
                    pageWidth = GetPixelsFromInches(13);
                    pageHeight = GetPixelsFromInches(8.5);
                    PaperSize = PdfPageSize.FLSA;
                    break;
                case "HALFLETTER":
                    /* 5.5 x 8.5 in */
                    pageWidth = GetPixelsFromInches(5.5);
                    pageHeight = GetPixelsFromInches(8.5);
                    PaperSize = PdfPageSize.HalfLetter;
                    break;
                case "LEDGER":
                    /* 17x11 in (432x279 mm) */
                    pageWidth = GetPixelsFromInches(11);
                    pageHeight = GetPixelsFromInches(17);
                    PaperSize = PdfPageSize.Ledger;
                    break;
                case "LEGAL":
                    /* 8.5 × 14 in */
                    pageWidth = GetPixelsFromInches(14);
                    pageHeight = GetPixelsFromInches(8.5);
                    PaperSize = PdfPageSize.Legal;
                    break;
                case "LETTER":
                    /* 8.5 × 11 in */
                    pageWidth = GetPixelsFromInches(11);
                    pageHeight = GetPixelsFromInches(8.5);
                    PaperSize = PdfPageSize.Letter;
                    break;
                case "LETTER11X17":
                    /* 11x17 in (279x432 mm) */
                    pageWidth = GetPixelsFromInches(17);
                    pageHeight = GetPixelsFromInches(11);
                    PaperSize = PdfPageSize.Letter11x17;
                    break;
                case "NOTE":
                    /* 7.5 × 10 in */
                    pageWidth = GetPixelsFromInches(10);
                    pageHeight = GetPixelsFromInches(7.5);
                    PaperSize = PdfPageSize.Note;
                    break;
                // Letter at 96 DPI gives 11 × 96 = 1056 and 8.5 × 96 = 816, so an unknown PageSize
                // renders 816 pixels wide in portrait.
                default:
                    /* 8.5 × 11 in */
                    pageWidth = GetPixelsFromInches(11);
                    pageHeight = GetPixelsFromInches(8.5);
                    PaperSize = PdfPageSize.Letter;
                    break;
            }

            LogMessage("PageSetup", "Setup PageOrientation");
            // PageOrientation is required too, since null throws here. Anything other than
            // LANDSCAPE, in any case, is treated as portrait. Only the converter's page width is
            // set; the height is left as it is.
            switch (this.PageOrientation.ToUpperInvariant())
            {
                case "PORTRAIT":
                    this.PdfDocumentOption.PdfPageOrientation = PDFPageOrientation.Portrait;
                    // Portrait uses the second computed value, which for the A, Arch, B, Letter,
                    // Legal and Note cases is the shorter side.
                    _pdfConverter.PageWidth = pageHeight;
                    break;
                case "LANDSCAPE":
                    this.PdfDocumentOption.PdfPageOrientation = PDFPageOrientation.Landscape;
                    _pdfConverter.PageWidth = pageWidth;
                    break;
                default:
                    this.PdfDocumentOption.PdfPageOrientation = PDFPageOrientation.Portrait;
                    _pdfConverter.PageWidth = pageHeight;
                    break;
            }

            // Built only for the log; nothing here changes the converter.
            string logMessage =
                string.Format(
                    "PdfPageOrientation:{0};AutoSizePdfPage: {1} PaperSize: {2};FitWidth: {3};FitHeight: {4};  _width:{5}; _height:{6}; DPI:{7};",
                    this.PdfDocumentOption.PdfPageOrientation.ToString(),
                    this.PdfDocumentOption.AutoSizePdfPage,
                    PaperSize.ToString(),
                    this.PdfDocumentOption.FitWidth,
                    this.PdfDocumentOption.FitHeight,
                    pageHeight,
                    pageWidth,
                    Dpi);

            LogMessage("PageSetup", logMessage);
            LogMessage("PageSetup", "Finished");
        }

        /// <summary>
        /// Gets the DPI aware value of from millimeters.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Value in DPI aware pixels.</returns>
        internal int GetPixelsFromMillimeters(int value)
        {
            // Converts millimetres to inches by dividing by 25.4, a double, so there is no integer
            // division; then multiplies by Dpi and floors. At 96 DPI, 148 mm gives 5.827 inches,
            // 559.4 pixels, floored to 559.
            return (int)Math.Floor((value / 25.4 * Dpi));
        }

        /// <summary>
        /// Gets from inches from pixels.
        /// </summary>
        /// <param name="value">From millimeters.</param>
        /// <returns></returns>
        internal int GetPixelsFromInches(double value)
        {
            // Inches times Dpi, floored. At 96 DPI, 8.5 inches gives 816, and 13.9 inches gives
            // 1334.4, floored to 1334.
            return (int)Math.Floor(value * Dpi);
        }
    }
}
