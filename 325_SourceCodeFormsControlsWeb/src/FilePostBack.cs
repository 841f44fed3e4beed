namespace SourceCode.Forms.Controls.Web
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using SDK;
    using Shared;
    using Shared.Base.Common;
    using Shared.Contracts;
    using Utilities;
    using Properties;
    using Forms.Utility;
    using BaseControl = SourceCode.Forms.Controls.Web.Shared.BaseControl;

    #endregion

    /// <summary>
    /// Render the User Control on designer or Runtime mode
    /// </summary>
    public class FilePostBack : BaseControl
    {
        private const int _defaultPadding = 22;
        private const int _defaultThumbnailSize = 32;
        internal static IHttpContextItems _httpContextItem = new HttpContextItems();
        private bool _isVisible = true;
        private Unit _width = Unit.Percentage(100);
        private string _toolTip = "";
        private string _thumbnailSize = "small";
        private string _watermarkText = FileAttachmentResources.AttachAFile;
        private bool _showInformation = true;
        private string _maxSize = "0 KB";
        private string _allowedTypes = "";
        private string _restrictedFileExtensionsValidator = "";
        private string _fileNameFormatValidator = "";
        private string _fileInputAccepts = "";
        /// <summary>
        /// Initializes a new instance of the FilePostBack class
        /// </summary>
        public FilePostBack()
            : base()
        {
            // Registers the client behaviour script by resource name so it is emitted with the
            // page. The resource name must match the embedded script's manifest name, or the
            // script is never served.
            ControlHelper.HandleExtraPaths(this, null, new string[] { "AttachmentBehaviour:SourceCode.Forms.Controls.Web.AttachmentPostBack.JS.AttachmentBehaviour.js" }, null, null);
            StyleSheetName = "File";
        }

        private ClientScriptManager _scriptManager;
        private Forms.Controls.Web.Shared.Base.Common.WebStyleBuilder _webStyleBuilder;
        /// <summary>
        /// Gets the script manager.
        /// </summary>
        /// <value>The script manager.</value>
        protected ClientScriptManager ScriptManager
        {
            get
            {
                // Created lazily because Page is not yet assigned when the constructor runs.
                // Reading this property before the control has been added to a page would fail.
                if (_scriptManager == null)
                {
                    _scriptManager = Page.ClientScript;
                }
                return _scriptManager;
            }
        }

        /// <summary>
        /// Gets the web style builder.
        /// </summary>
        /// <value>The web style builder.</value>
        protected Shared.Base.Common.WebStyleBuilder WebStyleBuilder
        {
            get
            {
                if (_webStyleBuilder == null)
                {
                    // Built once per instance, so every render reuses the same border, margin,
                    // padding and width flags.
                    _webStyleBuilder = new Shared.Base.Common.WebStyleBuilder();
                    // the following line to correct HTML code for sizable controls in Firefox, so we're hard cording these lines for this control
                    _webStyleBuilder.DoBorders = true;
                    _webStyleBuilder.DoMargins = true;
                    _webStyleBuilder.DoPadding = true;
                    _webStyleBuilder.DoWidth = true;
                }
                return _webStyleBuilder;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
            }
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        public Unit Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        /// <summary>
        /// Gets or sets the tooltip.
        /// </summary>
        public string Tooltip
        {
            get
            {
                return _toolTip;
            }
            set
            {
                _toolTip = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is border less.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is border less; otherwise, <c>false</c>.
        /// </value>
        public bool IsBorderless { get; set; }

        /// <summary>
        /// Show Information
        /// </summary>
        /// <value><c>true</c> if [show information]; otherwise, <c>false</c>.</value>
        public bool ShowInformation
        {
            get
            {
                return _showInformation;
            }
            set
            {
                _showInformation = value;
            }
        }

        /// <summary>
        /// Gets or sets the watermark text.
        /// </summary>
        /// <value>The watermark text.</value>
        public virtual string WatermarkText
        {
            get
            {
                return _watermarkText;
            }
            set
            {
                _watermarkText = value;
            }
        }

        /// <summary>
        /// Gets or sets the index of the tab.
        /// </summary>
        /// <value>The index of the tab.</value>
        public Int16 TabIndex { get; set; }
        /// <summary>
        /// Gets or sets the size of the thumbnail.
        /// </summary>
        /// <value>The size of the thumbnail.</value>
        public string ThumbnailSize
        {
            get { return _thumbnailSize; }
            set { _thumbnailSize = value; }
        }

        /// <summary>
        /// Gets the maximum file size.
        /// </summary>
        /// <value>The maximum file size.</value>
        public static int MaxFileSize { get; private set; }

        /// <summary>
        /// Gets the upload poll interval.
        /// </summary>
        /// <value>The poll interval.</value>
        public static int UploadPollInterval { get; private set; }

        /// <summary>
        /// Get the Control ID String
        /// </summary>
        public virtual string ControlIDString
        {
            get
            {
                return "_FilePanel";
            }
        }

        /// <summary>
        /// Gets the remove tool tip.
        /// </summary>
        /// <value>The remove tool tip.</value>
        public virtual string RemoveToolTip
        {
            get
            {
                return FileAttachmentResources.RemoveFile;
            }
        }

        /// <summary>
        /// Gets the file type tool tip.
        /// </summary>
        /// <value>The file type tool tip.</value>
        public virtual string FileTypeToolTip
        {
            get
            {
                return FileAttachmentResources.FileTypeAlternateText;
            }
        }

        /// <summary>
        /// Max size that can be attached.
        /// </summary>
        /// <value>The maximum file size.</value>
        public string MaxSize
        {
            get { return _maxSize; }
            set { _maxSize = value; }
        }

        /// <summary>
        /// Gets or sets the allowed types.
        /// </summary>
        /// <value>The allowed types.</value>
        public string AllowedTypes
        {
            get { return _allowedTypes; }
            set { _allowedTypes = value; }
        }
        /// <summary>
        /// Gets or sets the restricted file extensions validator.
        /// </summary>
        /// <value>The restricted file extensions validator.</value>
        public string RestrictedFileExtensionsValidator
        {
            get { return _restrictedFileExtensionsValidator; }
            set { _restrictedFileExtensionsValidator = value; }
        }
        /// <summary>
        /// Gets or sets the file name format validator.
        /// </summary>
        /// <value>The file name format validator.</value>
        public string FileNameFormatValidator
        {
            get { return _fileNameFormatValidator; }
            set { _fileNameFormatValidator = value; }
        }
        private string _errorState = "";
        /// <summary>
        /// Gets or sets the error state of the control.
        /// </summary>
        /// <value>The error state of the control.</value>
        public string ErrorState
        {
            get { return _errorState; }
            set { _errorState = value; }
        }

        /// <summary>
        /// Gets the Blacklist.
        /// </summary>
        public static string BlackList { get; private set; }

        /// <summary>
        /// Gets or sets the files input accepts.
        /// </summary>
        /// <value>The files input accepts.</value>
        public string FilesInputAccepts
        {
            get { return _fileInputAccepts; }
            set { _fileInputAccepts = value; }
        }

        #region Functions

        /// <summary>
        /// Ensures the child controls are created when the control loads.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Forces the child tree and the extender to exist during Load. Postback handling and
            // the client script can then find the panel whose ID is ControlID plus
            // ControlIDString.
            EnsureChildControls();
        }

        /// <summary>
        /// Gets the width the thumbnail image.
        /// </summary>
        /// <returns></returns>
        public virtual Unit GetThumbnailWidth()
        {
            return Unit.Pixel(_defaultThumbnailSize);
        }

        /// <summary>
        /// Gets the height the thumbnail image.
        /// </summary>
        /// <returns></returns>
        public virtual Unit GetThumbnailHeight()
        {
            return Unit.Pixel(_defaultThumbnailSize);
        }

        /// <summary>
        /// Adds the extender.
        /// </summary>
        /// <param name="controls">The controls.</param>
        public virtual void AddExtender(ControlCollection controls)
        {
            var fpe = new FilePostBackExtender();
            fpe.ControlID = ControlID;
            fpe.IsEnabled = IsEnabled;
            fpe.IsVisible = IsVisible;
            fpe.IsParentVisible = IsParentVisible;
            fpe.IsParentReadOnly = IsParentReadOnly;
            fpe.IsReadOnly = IsReadOnly;
            // The extender targets the wrapper panel. This must produce the same ID that
            // CreateWrapperAndInnerControls assigns to the wrapper.
            fpe.TargetControlID = ControlID + ControlIDString;
            // An empty Width falls back to "100%", which is the same default the field starts
            // with.
            fpe.Width = (!Width.IsEmpty) ? Width.ToString() : "100%";
            // This is set because IsParentEnabled relies on Layout state
            fpe.IsParentEnabled = IsParentEnabled;
            fpe.IsEnabled = IsEnabled;
            fpe.ShowInformation = ShowInformation;
            fpe.IsBorderless = IsBorderless;
            fpe.TabIndex = TabIndex;
            fpe.Tooltip = Tooltip;

            // The request limit, poll interval and blocked list come from global settings, not
            // from this instance. Every attachment control therefore gets the same values.
            fpe.MaxFileSize = AttachmentPostBackSettings.GetMaxRequestLength();
            fpe.UploadPollInterval = AttachmentPostBackSettings.GetInterval();
            fpe.BlackList = AttachmentPostBackSettings.GetBlacklist();
            fpe.AllowedTypes = AllowedTypes;
            // No MIME groups are passed, so the input's accept list is built only from the file
            // extensions in AllowedTypes.
            fpe.FileInputAccepts = GetFileInputAccepts(String.Empty, AllowedTypes);

            // MaxSize makes a round trip from text to a number to text. For example, "5 MB"
            // becomes 5120, CalculateMaxSize adjusts that number, and GetFileSizeString turns the
            // result back into text such as "5 MB".
            var generalFileSizeMargin = GetActualFileSize(MaxSize);
            var fileSizeMargin = AttachmentPostBackSettings.CalculateMaxSize(generalFileSizeMargin);
            fpe.MaxSize = GetFileSizeString(fileSizeMargin);

            fpe.ErrorState = ErrorState;
            controls.Add(fpe);
        }

        /// <summary>
        /// Builds the thumb nail.
        /// </summary>
        /// <param name="isRunTime">if set to <c>true</c> [is run time].</param>
        /// <returns></returns>
        public virtual ImageInternal BuildThumbNail(bool isRunTime)
        {
            // The thumbnail's pixel size comes from the overridable getters, so subclasses change
            // both the image and the cell by overriding them.
            var thumbnail = new ImageInternal();
            thumbnail.ControlID = ControlID + "_FileThumbnail";
            thumbnail.CssClass = "file-thumbnail";
            thumbnail.Style.Add("width", GetThumbnailWidth().ToString());
            thumbnail.Style.Add("height", GetThumbnailHeight().ToString());
            if (isRunTime)
            {
                thumbnail.AlternateText = FileTypeToolTip;
            }
            // When details are shown, the cell holding the image is hidden and the URL is left
            // empty. The paperclip image and class are used only in the compact mode, where no
            // details are shown.
            if (!ShowInformation)
            {
                if (isRunTime)
                {
                    // Runtime does not show information at all
                    thumbnail.ImageUrl = ScriptManager.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.AttachmentPostBack.Resources.attachment32.png");
                }
                else
                {
                    // Designer version shows a smaller image but with modified css class.
                    thumbnail.ImageUrl = ScriptManager.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.AttachmentPostBack.Resources.Attach16pxSVG.svg");
                }
                thumbnail.CssClass += " paperclip";
            }
            else
            {
                // We're Showing information so we don't want an image.
                thumbnail.ImageUrl = "";
            }
            return thumbnail;
        }

        /// <summary>
        /// Builds the error icon which will show if we've got an error.
        /// </summary>
        /// <returns></returns>
        public virtual ImageInternal BuildErrorIcon()
        {
            var thumbnail = new ImageInternal();
            thumbnail.ControlID = ControlID + "_FileThumbnailError";
            thumbnail.CssClass = "file-thumbnail-error";
            thumbnail.Style.Add("width", GetThumbnailWidth().ToString());
            thumbnail.Style.Add("height", GetThumbnailHeight().ToString());
            thumbnail.ImageUrl = ScriptManager.GetWebResourceUrl(GetType(), "SourceCode.Forms.Controls.Web.AttachmentPostBack.Resources.Error32.png");
            thumbnail.AlternateText = FileTypeToolTip;
            // Starts hidden. The client script reveals it when an error state applies, and its
            // fixed ID suffix is how the script finds it.
            thumbnail.Style.Add("display", "none");
            return thumbnail;
        }

        /// <summary>
        /// Builds the image caching controls.
        /// </summary>
        /// <param name="tdTN">The TN.</param>
        public virtual void BuildImageCachingControls(HtmlTableCell tdTN)
        {
            #region Working hidden Images - Caching images
            // This is a per-request flag in the HTTP context items. The first attachment control
            // rendered in a request emits the hidden preload images, and any later controls in the
            // same request skip this step. A missing entry counts as not yet cached.
            if (_httpContextItem.Items["AttachmentControlImagesCached"] as bool? == null || (bool)_httpContextItem.Items["AttachmentControlImagesCached"] == false)
            {
                // The flag is set before the images are built, so only one control adds them even
                // if several are built in the same request.
                _httpContextItem.Items["AttachmentControlImagesCached"] = true;
                var sResources = "SourceCode.Forms.Controls.Web.AttachmentPostBack.Resources.";
                var executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                var hidden = new HtmlGenericControlInternal();

                hidden.TagName = "div";
                hidden.Style.Add("display", "none");

                foreach (string name in executingAssembly.GetManifestResourceNames())
                {
                    // Every embedded PNG or SVG under the attachment resource prefix is preloaded,
                    // whether or not this control uses it. The prefix and extension checks ignore
                    // case.
                    if ((name.StartsWith(sResources, StringComparison.InvariantCultureIgnoreCase)
                        && (name.EndsWith(".svg", StringComparison.InvariantCultureIgnoreCase)
                            || name.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))))
                    {
                        var thumbnail = new ImageInternal();
                        thumbnail.ImageUrl = ScriptManager.GetWebResourceUrl(GetType(), name);
                        hidden.Controls.Add(thumbnail);
                    }
                }
                // The hidden div goes into the thumbnail cell, so it is only emitted when that
                // cell is rendered.
                tdTN.Controls.Add(hidden);
            }
            #endregion
        }

        /// <summary>
        /// Builds the SVG progress.
        /// </summary>
        /// <returns></returns>
        public PanelInternal BuildProgressSVG()
        {
            var thumbnail = new PanelInternal();

            var thumbWithPadding = new HtmlGenericControl("svg");
            // We have to set the width and height together for IE 11.  Having a css class will not work unless the inline style is set
            if (!ThumbnailSize.ToLower().Equals("verysmall"))
            {
                if (ShowInformation)
                {
                    thumbnail.Style.Add("width", ((int)GetThumbnailWidth().Value) + "px");
                }
                else
                {
                    // Without details the wrapper is the thumbnail plus padding. With the default
                    // size that is 32 + 22 = 54px.
                    thumbnail.Style.Add("width", ((int)GetThumbnailWidth().Value + _defaultPadding) + "px");
                }
                thumbnail.Style.Add("height", GetThumbnailHeight().ToString());

                // The larger thumbnail side is used, with a floor of 10. The icon is drawn at 66%
                // of it, so 32 gives round(21.12) = 21px and the floor of 10 gives 7px.
                double svgSizeToUse = GetThumbnailWidth().Value;
                if (svgSizeToUse < GetThumbnailHeight().Value)
                {
                    svgSizeToUse = GetThumbnailHeight().Value;
                }
                if (svgSizeToUse < 10)
                {
                    svgSizeToUse = 10;
                }
                double svgSize = Math.Round(svgSizeToUse * 66 / 100);
                thumbWithPadding.Style.Add("width", svgSize + "px");
                thumbWithPadding.Style.Add("height", svgSize + "px");
            }

            thumbnail.CssClass = "file-progress-wrapper";
            thumbWithPadding.Attributes.Add("class", "file-progress");
            // The viewBox stays at the default thumbnail size because the drawing below is centred
            // at 16,16 with radius 16. The artwork then scales with the width and height instead
            // of being clipped.
            thumbWithPadding.Attributes.Add("viewBox", String.Format("0 0 {0} {0}", _defaultThumbnailSize));
            thumbWithPadding.Attributes.Add("width", GetThumbnailWidth().ToString());
            thumbWithPadding.Attributes.Add("height", GetThumbnailHeight().ToString());

            var innerPath = @"
                        <circle fill=""#e6e9e0"" stroke=""none"" cx=""16"" cy=""16"" r=""16"" fill-opacity=""1""/>
                        <path class=""piePath""/>
                        <circle cx=""16"" cy=""16"" r=""16"" class=""piePath"" display=""none"" />	
                        <circle fill=""none"" stroke=""#ffffff"" stroke-width=""2"" fill-opacity=""0"" cx=""16"" cy=""16"" r=""15""/>
                        <circle r=""5"" cy=""16"" cx=""16"" stroke-width=""2"" stroke=""#ffffff"" fill=""none""/>
                        <line stroke=""#ffffff"" y2=""1"" x2=""16"" y1=""12"" x1=""16"" stroke-width=""2"" fill=""none""/>
                        <line stroke=""#ffffff"" y2=""20"" x2=""16"" y1=""31"" x1=""16"" stroke-width=""2"" fill=""none""/>
                        <line fill=""none"" stroke=""#ffffff"" stroke-width=""2"" stroke-dasharray=""null"" stroke-linejoin=""null"" stroke-linecap=""null"" x1=""1"" y1=""16"" x2=""11"" y2=""16""/>
                        <line fill=""none"" stroke=""#ffffff"" stroke-width=""2"" stroke-dasharray=""null"" stroke-linejoin=""null"" stroke-linecap=""null"" x1=""20"" y1=""16"" x2=""32"" y2=""16""/>
                        <line fill=""none"" stroke=""#ffffff"" stroke-width=""2"" stroke-dasharray=""null"" stroke-linejoin=""null"" stroke-linecap=""null"" x1=""5"" y1=""27"" x2=""13"" y2=""19""/>
                        <line fill=""none"" stroke=""#ffffff"" stroke-width=""2"" stroke-dasharray=""null"" stroke-linejoin=""null"" stroke-linecap=""null"" x1=""19"" y1=""13"" x2=""27"" y2=""5""/>
                        <line fill=""none"" stroke=""#ffffff"" stroke-width=""2"" stroke-dasharray=""null"" stroke-linejoin=""null"" stroke-linecap=""null"" x1=""13"" y1=""13"" x2=""5"" y2=""5""/>
                        <line fill=""none"" stroke=""#ffffff"" stroke-width=""2"" stroke-dasharray=""null"" stroke-linejoin=""null"" stroke-linecap=""null"" x1=""19"" y1=""19"" x2=""27"" y2=""27""/>
                    ";

            thumbWithPadding.InnerHtml = innerPath;
            thumbnail.Controls.Add(thumbWithPadding);
            return thumbnail;
        }

        /// <summary>
        /// Gets the class name used for Info Cell Template.
        /// </summary>
        /// <returns></returns>
        public virtual string GetFileInfoClass()
        {
            return "file-info-cell file-ellipsis";
        }

        /// <summary>
        /// Gets the class name used for Thumb Nail Cell Template.
        /// </summary>
        /// <param name="isRunTime">if set to <c>true</c> [is run time].</param>
        /// <returns></returns>
        public virtual string GetFileThumbNailCellClass(bool isRunTime)
        {
            return "file-tn-cell";
        }

        /// <summary>
        /// Gets the CSS class for the control wrapper.
        /// </summary>
        /// <returns></returns>
        private string GetWrapperClass()
        {
            // Both this control and its parent must be enabled, or the disabled class is added.
            // Read-only applies if either one is read-only.
            var disabled = (IsParentEnabled && IsEnabled) ? "" : " disabled-attachment";
            var borderless = (IsBorderless) ? " borderless" : "";
            var showInfo = (ShowInformation) ? " showinfo" : " no-info";
            // Choose the set read only locally or the global set for parent
            var readonlyStyle = (!IsReadOnly && !IsParentReadOnly) ? "" : " read-only";
            // The order is fixed: base class, then disabled, borderless, info mode and read-only.
            // Each part after the first is empty or begins with a space.
            return string.Format("file-wrapper{0}{1}{2}{3}", disabled, borderless, showInfo, readonlyStyle);
        }

        ///<summary>
        /// Method that convert file size string to number of bytes.
        /// converts MaxSize string to the number of bytes
        ///</summary>
        ///<param name="fileSize"></param>
        public int GetActualFileSize(string fileSize)
        {
            // The result is in kilobytes. "KB" and text with no unit keep the number as it is,
            // "MB" multiplies by 1024, "GB" by 1024² and "TB" by 1024³. For example, "2 GB" gives
            // 2 × 1048576 = 2097152.
            var actualMaxSize = 0;
            var numberString = AttachmentPostBackSettings.ExtractedNumbers.Match(fileSize).Value;
            // Only the digits matched by ExtractedNumbers are parsed. An empty string, or a number
            // of zero, returns 0.
            var size = (fileSize.Length == 0 ? 0 : int.Parse(numberString));
            if (size == 0 || fileSize.Length == 0)
            {
                return 0;
            }

            // The unit checks run from the largest unit down. The first pattern that matches
            // decides the multiplier.
            if (AttachmentPostBackSettings.TerabyteFormat.IsMatch(fileSize))
            {
                actualMaxSize = size * (int)Math.Pow(1024, 3);
            }
            else if (AttachmentPostBackSettings.GigabyteFormat.IsMatch(fileSize))
            {
                actualMaxSize = size * (int)Math.Pow(1024, 2);
            }
            else if (AttachmentPostBackSettings.MegabyteFormat.IsMatch(fileSize))
            {
                actualMaxSize = size * (int)Math.Pow(1024, 1);
            }
            else if (AttachmentPostBackSettings.KilobyteFormat.IsMatch(fileSize))
            {
                actualMaxSize = size;
            }
            else
            {
                actualMaxSize = size;
            }
            return actualMaxSize;
        }

        /// <summary>
        /// Method that converts file size in bytes to human readable file size.
        /// </summary>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        public string GetFileSizeString(int fileSize)
        {
            // The input is in kilobytes, the same unit that GetActualFileSize produces. Zero or a
            // negative value gives an empty string.
            decimal fileSizeTemp = fileSize;
            var name = 0;
            var count = "";
            var countPrefix = "KB";
            var fileSizeString = "";

            if (!(fileSize > 0))
            {
                return fileSizeString;
            }

            // The loop tries the largest power first and stops at the first power whose whole
            // quotient is above zero. The quotient is floored, so 5120 gives "5 MB", 1536 gives "1
            // MB" and 500 gives "500 KB".
            for (var i = 4; i >= 0; i--)
            {
                var pow = ((decimal)Math.Pow(1024, i));
                var divideByPow = decimal.Divide(fileSizeTemp, pow);
                name = (int)Math.Floor(divideByPow);
                if (name > 0)
                {
                    // When i is 0 the default "KB" label is kept.
                    switch (i)
                    {
                        case 1:
                            countPrefix = "MB";
                            break;
                        case 2:
                            countPrefix = "GB";
                            break;
                        case 3:
                            countPrefix = "TB";
                            break;
                    }
                }

                count = name.ToString();
                if (name > 0)
                {
                    break;
                }
            }
            fileSizeString = String.Format("{0} {1}", count, countPrefix);
            return fileSizeString;
        }

        /// <summary>
        /// Creates the wrapper and inner controls for this control.
        /// </summary>
        /// <param name="isRunTime">if set to <c>true</c> [is run time].</param>
        /// <returns></returns>
        private PanelInternal CreateWrapperAndInnerControls(bool isRunTime)
        {
            var wrapper = new PanelInternal();
            // This ID must match the extender's TargetControlID and the "name" attribute, because
            // the client behaviour binds to this element.
            wrapper.ControlID = ControlID + ControlIDString;
            wrapper.Attributes.Add("name", ControlName);
            wrapper.CssClass = GetWrapperClass();

            // Width should only apply for preview and runtime.  We'll use percentage if show info, otherwise we will use the
            // thumbnail width and add a little bit of padding.  This allows us to limit the size for borderless controls.
            if (isRunTime)
            {
                // Only add a tooltip for run mode.
                wrapper.ToolTip = Tooltip;
                // A hidden control is still rendered, only styled with display:none, so the client
                // script can show it later without a postback.
                if (!IsVisible)
                {
                    wrapper.Style.Add("display", "none");
                }

            }
            
            // The watermark is written to an attribute as well as to the visible div, so the
            // client script can restore it after a file is removed.
            wrapper.Attributes.Add("data-watermark", WatermarkText);
            wrapper.TabIndex = TabIndex;

            var thumbNailHeight = (int)GetThumbnailHeight().Value + _defaultPadding;
            var thumbNailWidth = (int)GetThumbnailWidth().Value + _defaultPadding;

            // An explicit width applies only when details are shown. In compact mode the wrapper
            // is always the thumbnail width plus padding, whatever Width is set to.
            if (!Width.Equals(new Unit("100%")) && ShowInformation)
            {
                wrapper.Style.Add("width", Width.ToString());
            }
            else if (!ShowInformation)
            {
                wrapper.Style["width"] = thumbNailWidth + "px";

            }
            
            // The "small" size leaves the wrapper height to CSS. Any other value fixes it at the
            // thumbnail height plus 22px. This comparison ignores case.
            if (!ThumbnailSize.ToLower().Equals("small"))
            {
                wrapper.Style.Add("height", thumbNailHeight + "px");
            }

            var table = new HtmlTable();
            table.Attributes.Add("class", "file-table");
            table.CellPadding = 0;
            table.CellSpacing = 0;
            table.Style.Add("height", thumbNailHeight + "px");

            var row = new HtmlTableRow();

            #region Column 1
            var tdTN = new HtmlTableCell();
            tdTN.Attributes.Add("class", GetFileThumbNailCellClass(isRunTime));
            tdTN.ID = ControlID + "_ThumbNail";
            tdTN.Style.Add("width", thumbNailWidth.ToString() + "px");
            tdTN.Align = "center";
            if (ShowInformation)
            {
                // The thumbnail cell is kept in the markup but hidden, because the error icon and
                // the progress indicator live inside it.
                tdTN.Style.Add("display", "none");
            }
            tdTN.Controls.Add(BuildThumbNail(isRunTime));
            // The error icon, the progress indicator and the image preloading are added only at
            // runtime. Designer markup has the thumbnail alone.
            if (isRunTime)
            {
                #region Column 1.1 : Error Icon
                tdTN.Controls.Add(BuildErrorIcon());
                #endregion Column 1.1

                #region Column 1.2 : Progress SVG
                tdTN.Controls.Add(BuildProgressSVG());
                #endregion Column 1.2 = Progress SVG
                BuildImageCachingControls(tdTN);
            }
            #endregion Column 1

            #region Column 2
            var tdInfo = new HtmlTableCell();
            tdInfo.Align = "left";
            var divWatermark = new HtmlGenericControlInternal();
            divWatermark.TagName = "div";
            divWatermark.Attributes.Add("class", "file-watermark file-ellipsis");
            divWatermark.InnerText = WatermarkText;
            var divInfo = new HtmlGenericControlInternal();
            divInfo.TagName = "div";
            divInfo.Attributes.Add("class", "file-info file-ellipsis");
            // This is set as a plain attribute, not as a style, so the client script controls
            // whether the info div is shown.
            divInfo.Attributes.Add("display", "none");
            divInfo.InnerText = string.Empty;

            tdInfo.Controls.Add(divWatermark);
            tdInfo.Controls.Add(divInfo);
            if (!ShowInformation)
            {
                tdInfo.Style.Add("display", "none");
            }

            tdInfo.Attributes.Add("class", GetFileInfoClass());
            #endregion COlumn 2

            #region Column 3

            var imgDelete = new PanelInternal();
            imgDelete.Attributes.Add("class", "file-delete-img");

            // The remove button and its tooltip are only built at runtime, so designer markup has
            // no remove button.
            if (isRunTime)
            {
                imgDelete.Attributes.Add("title", RemoveToolTip);
            }

            var tdDelete = new PanelInternal();
            tdDelete.Attributes.Add("class", "file-delete");

            if (isRunTime)
            {
                tdDelete.Controls.Add(imgDelete);
            }
            #endregion Column 3

            row.Cells.Add(tdTN);
            row.Cells.Add(tdInfo);
            table.Rows.Add(row);

            wrapper.Controls.Add(table);
            if (isRunTime)
            {
                var label = new HtmlGenericControlInternal();
                label.TagName = "label";
                // The label's "for" must match the ID of the file input created by the client
                // script. Clicking anywhere on the label then opens the file picker.
                label.Attributes.Add("for", ControlID + "_file-inputId");
                label.Style.Add("height", thumbNailHeight + "px");
                label.InnerHtml = "&nbsp;";
                label.Attributes.Add("class", "file-label");
                wrapper.Controls.Add(label);
            }
            // The remove panel is added after the table and the label, outside the table row.
            wrapper.Controls.Add(tdDelete);
            Controls.Add(wrapper);

            return wrapper;
        }

        /// <summary>
        /// Create the child control for this control
        /// </summary>
        protected override void CreateChildControls()
        {
            // The runtime markup is built here, and the extender is placed inside the wrapper so
            // that it renders with it.
            var controls = CreateWrapperAndInnerControls(true);
            AddExtender(controls.Controls);
            base.CreateChildControls();
        }

        /// <summary>
        /// Renders the control to the specified HTML writer.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the control content.</param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            base.RenderControl(writer);

            // Outside the preview design state, a second non-runtime copy is built and written
            // after the base output. Preview adds a "preview" class, and other states apply the
            // designer styles.
            if (State != ControlState.PreviewDesignTime)
            {
                // Regular/Preview designer/Runtime - Base picker
                var controls = CreateWrapperAndInnerControls(false);
                if (State == ControlState.Preview)
                {
                    controls.CssClass += " preview";
                }
                else
                {
                    WebStyleBuilder.SetStyles(Styles, controls);
                }
                controls.RenderControl(writer);
            }
        }

        /// <summary>
        /// Convert the mime type groups into something that the file input will understand
        /// </summary>
        /// <param name="mimeTypeString"></param>
        /// <returns></returns>
        public string ConvertMimeTypeGroupsToInputFileAccepts(string mimeTypeString)
        {
            var mimeTypeStringFormatted = string.Empty;
            if (mimeTypeString.Length > 0)
            {
                var mimeTypeArray = mimeTypeString.Split(',');
                var mimeTypeCollection = new string[mimeTypeArray.Length];
                mimeTypeArray.CopyTo(mimeTypeCollection, 0);
                mimeTypeStringFormatted = String.Join(",", mimeTypeCollection);
            }
            return mimeTypeStringFormatted;
        }

        /// <summary>
        /// Convert the allow types into something that the input file will understand
        /// </summary>
        /// <param name="allowTypeString"></param>
        /// <returns></returns>
        public string ConvertAllowTypesToInputFileAccepts(string allowTypeString)
        {
            var allowTypeCollection = new string[0];
            var allowTypeStringFormatted = String.Empty;

            if (allowTypeString.Length > 0)
            {
                // Only the parts matched by ValidMimeTypeExtension are kept, and empty matches are
                // dropped. For example, a match of "pdf" and "docx" gives ".pdf,.docx".
                var allowTypeArray = AttachmentPostBackSettings.ValidMimeTypeExtension
                    .Matches(allowTypeString)
                    .OfType<Match>()
                    .Select(m => m.Groups[0].Value)
                    .Where(m => m.Length > 0)
                    .ToArray();
                allowTypeCollection = new string[allowTypeArray.Length];
                allowTypeArray.CopyTo(allowTypeCollection, 0);
                // A dot goes before the first entry and the join adds one before each of the
                // others. If nothing matches, the result is just ".".
                allowTypeStringFormatted = ".";
                allowTypeStringFormatted += string.Join(",.", allowTypeCollection);
            }

            return allowTypeStringFormatted;
        }

        /// <summary>
        /// Get the file inputs accepts
        /// </summary>
        /// <param name="mimeTypeString">String of Mime Type Groupings</param>
        /// <param name="allowTypeString">String of File Extensions</param>
        /// <returns></returns>
        public string GetFileInputAccepts(string mimeTypeString, string allowTypeString)
        {
            var inputFileAccepts = String.Empty;
            if (mimeTypeString.Length > 0)
            {
                inputFileAccepts = ConvertMimeTypeGroupsToInputFileAccepts(mimeTypeString);
            }
            if (allowTypeString.Length > 0)
            {
                // The comma is added only when both the MIME part and the extension part are
                // present, so the list never starts with a comma.
                if (inputFileAccepts.Length > 0)
                {
                    inputFileAccepts += ",";
                }
                inputFileAccepts += ConvertAllowTypesToInputFileAccepts(allowTypeString);
            }
            return inputFileAccepts;
        }
        #endregion
    }
}
