/*
 * Serves stored form images over HTTP and renders the image element that requests them.
 * ProcessRequest reads ImID and tries the in-process cache. On a miss it runs a SmartObject Load
 * call, parses the returned XML into a name and base64 data, caches the result and writes the
 * bytes with client cache headers. An empty id gets an embedded placeholder PNG instead. As a
 * control, CreateChildControls builds an image pointing at Image.ashx plus a PictureExtender
 * carrying its state, while RenderControl draws a standalone image in Design or View state. Cache
 * settings are read from app settings once into static fields shared by every instance.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Configuration;
using System.Xml;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.Exceptions;

namespace SourceCode.Forms.Controls.Web
{
  /// <summary>
  /// Control to host images.
  /// </summary>
  [Serializable]
  public class Picture : BaseControl, IHttpHandler 
  {
    #region Members

    /// <summary>
    /// Configured in the constructor to emit only border, padding and background styles; applied to
    /// the image in both rendering paths.
    /// </summary>
    private WebStyleBuilder _webStyleBuilder;
    private ClientScriptManager cm;
    private Type rsType; //resource type
    /// <summary>
    /// Nullable statics hold the parsed app settings; null means not yet read, and once set they
    /// are reused for the life of the AppDomain.
    /// </summary>
    private static bool? _cacheEnabled;
    private static int? _cacheDuration;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    public Picture() : base()
    {
      // Registers the client behaviour script under the key "PictureBehaviour"; the resource name
      // is built from the namespace, giving
      // "SourceCode.Forms.Controls.Web.Picture.JS.PictureBehavior.js".
      ControlHelper.HandleExtraPaths(
        this, null,
        new string[] { 
          String.Format("{0}:{1}", "PictureBehaviour", 
          String.Format("{0}.Picture.JS.PictureBehavior.js", typeof(SourceCode.Forms.Controls.Web.Picture).Namespace)) },
        null, null);
      this.Name = "Picture";
      this.FriendlyName = "Picture";

      _webStyleBuilder = new WebStyleBuilder();
      _webStyleBuilder.DoBorders = true;
      _webStyleBuilder.DoColumnSpacing = false;
      _webStyleBuilder.DoFonts = false;
      _webStyleBuilder.DoMargins = false;
      _webStyleBuilder.DoPadding = true;
      _webStyleBuilder.DoTextAlign = false;
      _webStyleBuilder.DoVerticalAlign = false;
      _webStyleBuilder.DoBackground = true;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets/sets the tab index of the control
    /// </summary>
    public short TabIndex { get; set; }

    /// <summary>
    /// Reusable returns true
    /// </summary>
    public new bool IsReusable
    {
      // Returning true lets ASP.NET reuse one handler instance across requests; ProcessRequest
      // keeps its per-request data in locals.
      get { return true; }
    }

    //Custom properties

    private string _source = String.Empty;
    /// <summary>
    /// Gets or sets the image source (image id).
    /// </summary>
    public string Source
    {
      get { return _source; }
      set { _source = value; }
    }

    private string _alternateText = String.Empty;
    /// <summary>
    /// Gets or sets the alternate text of the control.
    /// </summary>
    public string AlternateText
    {
      get { return _alternateText; }
      set { _alternateText = value; }
    }

    private bool _isVisible = true;
    /// <summary>
    /// Gets or sets the visible property of the control.
    /// </summary>
    public bool IsVisible
    {
      get { return _isVisible; }
      set { _isVisible = value; }
    }

    /// <summary>
    /// A zero size counts as unset: both render paths copy it onto the image only when it is
    /// nonzero.
    /// </summary>
    private Unit _width = new Unit(0, UnitType.Pixel);
    /// <summary>
    /// Gets or sets the width of the control.
    /// </summary>
    public Unit Width
    {
      get { return _width; }
      set { _width = value; }
    }

    private Unit _height = new Unit(0, UnitType.Pixel);
    /// <summary>
    /// Gets or sets the height of the control.
    /// </summary>
    public Unit Height
    {
      get { return _height; }
      set { _height = value; }
    }

    private string _toolTip = String.Empty;
    /// <summary>
    /// Gets or sets the tool tip of the control.
    /// </summary>
    public string Tooltip
    {
      get { return _toolTip; }
      set { _toolTip = value; }
    }

    /// <summary>
    /// Gets if cache is enabled on the web server application settings.
    /// </summary>
    public bool CacheEnabled
    {
      get
      {
        if (_cacheEnabled == null)
        {
          // A missing setting defaults to "true". It is lowercased because XmlConvert.ToBoolean
          // accepts only lowercase words, so "True" still parses. Any other text throws, which
          // inside ProcessRequest becomes a 500 response.
          _cacheEnabled = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Controls.Picture.Cache.Enabled"] ?? "true").ToLowerInvariant());
        }

        return _cacheEnabled.Value;
      }
    }

    /// <summary>
    /// Gets the cache absolute duration.
    /// </summary>
    public int CacheDuration
    {
      get
      {
        if (_cacheDuration == null)
        {
          // The value is used with AddSeconds, so the default 60000 means about 16.7 hours of
          // absolute expiry. A non-numeric setting throws a FormatException.
          _cacheDuration = int.Parse(ConfigurationManager.AppSettings["Forms.Controls.Picture.Cache.AbsoluteDuration"] ?? "60000");
        }

        return _cacheDuration.Value;
      }
    }

    #endregion

    #region IHttpHandler Members

    public void ProcessRequest(HttpContext context)
    {
      try
      {
        string id = context.Request.QueryString["ImID"]; //image id

        // An empty ImID, which the control emits when no source is set, selects the placeholder
        // branch below.
        if (id != "")
        {
          // Keys are prefixed so image ids stay apart from other cache entries, e.g. id 42 is
          // stored under "PI42".
          string cacheKey = "PI" + id;
          PictureImage image = LoadCachedImage(context, cacheKey);

          if (image == null)
          {
            // On a cache miss without app-pool connection and without an authenticated user, the
            // request is forwarded to UserImage.ashx with the same query. Passing false does not
            // end the response, so the explicit return is required.
            if (!ConnectionClass.ConnectAsAppPool && !context.User.Identity.IsAuthenticated)
            {
              // Redirect to old end point.
              context.Response.Redirect("UserImage.ashx?" + context.Request.QueryString, false);
              return;
            }

            image = new PictureImage();

            // Declared outside the try so the finally block can release it even when
            // GetSmartObject throws and it is still null.
            SmartObjectClientServer server = null;

            try
            {
              server = ConnectionClass.GetSmartObjectClient();
              // If this returns null, image keeps null Data, and the check further down writes
              // nothing.
              SmartObject imageSmartObject = server.GetSmartObject("FormsImage"); //specific type to load image
              
              if (imageSmartObject != null)
              {
                //necessary to return the data
                imageSmartObject.ResultName = imageSmartObject.Guid.ToString();
                
                //method to use
                imageSmartObject.MethodToExecute = "Load";
                // The requested id becomes the ID input of the Load method chosen just above.
                imageSmartObject.Methods[imageSmartObject.MethodToExecute].InputProperties["ID"].Value = id;

                // ExecuteScalar returns the object with its properties filled from the single
                // result row.
                imageSmartObject = server.ExecuteScalar(imageSmartObject);
                
                //xml containing the image content and name
                string content = imageSmartObject.Properties["Image"].Value;

                XmlDocument xmlDoc = XmlHelper.CreateXmlDocument(content);
                XmlNode imageContent = xmlDoc.SelectSingleNode("image/content");
                XmlNode imageName = xmlDoc.SelectSingleNode("image/name");

                // If either node is missing, SelectSingleNode returns null, InnerText throws, and
                // the catch turns that into a 500 response.
                image.Name = imageName.InnerText;
                image.Data = Convert.FromBase64String(imageContent.InnerText);

                // The entry is cached before the UserImage.ashx redirect below, so the redirected
                // Image.ashx request can find it under the same key. Expiry is absolute, not
                // sliding.
                if (CacheEnabled)
                {
                  context.Cache.Add(cacheKey, image, null,
                    DateTime.Now.AddSeconds(CacheDuration), System.Web.Caching.Cache.NoSlidingExpiration,
                    System.Web.Caching.CacheItemPriority.Normal, null);
                }

                // A request that arrived at the old endpoint is sent on to Image.ashx with the
                // same query string once the image is loaded.
                if (context.Request.Url.AbsolutePath.EndsWith("UserImage.ashx"))
                {
                  // Redirect to new end point.
                  context.Response.Redirect("Image.ashx?" + context.Request.QueryString, false);
                  return;
                }
              }
            }
            finally
            {
              ConnectionClass.Cleanup(server);
            }
          }
          
          // Reached with either a cached entry or a freshly loaded one.
          if (image != null && image.Data != null)
          { 
            // Buffering holds the output so the header added after BinaryWrite can still be sent.
            context.Response.Buffer = true;

            if (CacheEnabled)
            {
              // ServerAndPrivate allows caching on the server and in the browser but not in shared
              // proxies. Omitting "Vary: *" keeps the response cacheable.
              context.Response.Cache.SetCacheability(HttpCacheability.ServerAndPrivate);
              context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(CacheDuration));
              context.Response.Cache.SetOmitVaryStar(true);
            }
            else
            {
              context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            }


            // The content type is inferred from the stored file name's extension.
            FormImageHelper.SetResponseContentType(image.Name, context.Response);
            context.Response.BinaryWrite(image.Data);
            // The sandbox policy restricts what the served file can do if it is opened directly in
            // the browser.
            context.Response.Headers.Add("Content-Security-Policy", "sandbox");
          }
        }
        else
        {
          // Load default image
          var image = LoadCachedImage(context, "PIDefaultImage");
          byte[] b = null;

          if (image == null)
          {
            using (var m = new MemoryStream())
            {
              // Encodes the embedded bitmap as PNG into memory to produce the response bytes.
              Properties.NoImage._46pxNoImage.Save(m, ImageFormat.Png);
              b = m.ToArray();
            }

            if (CacheEnabled)
            {
              context.Cache.Add("PIDefaultImage", b, null,
                DateTime.Now.AddSeconds(CacheDuration), System.Web.Caching.Cache.NoSlidingExpiration,
                System.Web.Caching.CacheItemPriority.Normal, null);
            }
          }

          context.Response.Buffer = true;

          if (CacheEnabled)
          {
            context.Response.Cache.SetCacheability(HttpCacheability.ServerAndPrivate);
            context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(CacheDuration));
            context.Response.Cache.SetOmitVaryStar(true);
          }
          else
          {
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
          }

          FormImageHelper.SetResponseContentType("image.png", context.Response); //sending default image
          context.Response.BinaryWrite(b);
          context.Response.Headers.Add("Content-Security-Policy", "sandbox");
        }
      }
      catch (Exception ex)
      {
        // Clearing content and headers discards any partly written image. The client then gets an
        // XML error body with status 500 and no caching.
        context.Response.ClearContent();
        context.Response.ClearHeaders();
        context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
        context.Response.ContentType = "application/xml";
        context.Response.StatusCode = 500;

        context.Response.Write(ExceptionHandler.ParseException(ex, null));
      }
    }

    /// <summary>
    /// Returns null when caching is disabled, the key is absent, or the stored entry is not a
    /// PictureImage.
    /// </summary>
    private PictureImage LoadCachedImage(HttpContext context, string cacheKey)
    {
      PictureImage image = null;

      if (CacheEnabled)
      {
        image = context.Cache[cacheKey] as PictureImage;
      }

      return image;
    }

    #endregion

    #region Page Event Handlers

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // The script manager and type are captured once the page is available. EnsureChildControls
      // then forces CreateChildControls to run during load.
      cm = Page.ClientScript;
      rsType = this.GetType();

      EnsureChildControls();
    }

    /// <summary>
    /// Creates the child controls of the picture.
    /// </summary>
    protected override void CreateChildControls()
    {
      //creating the image control

      ImageInternal image = new ImageInternal();
      // The "_Picture" suffix must match the extender's TargetControlID below so the client
      // behaviour attaches to this element.
      image.ControlID = this.ControlID + "_Picture";
      
      image.CssClass = "picture-control-inline";
      // The name is HTML-attribute-encoded because ControlName is copied into markup.
      image.Attributes.Add("name", HttpUtility.HtmlAttributeEncode(this.ControlName));
      image.Attributes.Add("TabIndex", TabIndex.ToString());

      // For a root application the virtual path is "/", so it is replaced with "" to avoid
      // "//Image.ashx". For "/Forms" and source 7 the URL becomes "/Forms/Image.ashx?ImID=7".
      string appVirtualPath = HttpRuntime.AppDomainAppVirtualPath == "/" ? "" : HttpRuntime.AppDomainAppVirtualPath;
      
      // With no source, the handler returns the placeholder, so the element is sized 46 by 46 to
      // match it.
      if (this._source == "")
      {
        image.ImageUrl = string.Format("{0}/Image.ashx?ImID=", appVirtualPath);
        image.Width = new Unit(46);
        image.Height = new Unit(46);
      }
      else
      {
        image.ImageUrl = string.Format("{0}/Image.ashx?ImID={1}", appVirtualPath, _source);
      }
      
      image.AlternateText = _alternateText;
      image.ToolTip = _toolTip;

      if (!this.IsEnabled || !this.IsParentEnabled)
        image.CssClass += " disabled";

      // An explicit width or height replaces the 46-pixel placeholder size set above.
      if (_width != 0) 
        image.Width = _width;

      if (_height != 0) 
        image.Height = _height;

      _webStyleBuilder.SetStyles(this.Styles, image);

      // A hidden picture is still rendered into the markup, hidden with CSS rather than omitted.
      if (!this.IsVisible)
        image.Style.Add("display", "none");

      //add the image control
      this.Controls.Add(image);

      PictureExtender ext = new PictureExtender();

      ext.TargetControlID = this.ControlID + "_Picture";
      ext.ControlID = this.ControlID;
      ext.IsVisible = this.IsVisible;
      ext.IsParentVisible = this.IsParentVisible;
      ext.IsEnabled = IsEnabled;
      ext.IsParentEnabled = this.IsParentEnabled;
      // An empty Unit is sent as an empty string; any other value is sent as its text form, such
      // as "120px".
      ext.Width = this.Width != Unit.Empty ? this.Width.ToString() : String.Empty;
      ext.Height = this.Height != Unit.Empty ? this.Height.ToString() : String.Empty;
      ext.TabIndex = TabIndex;

      this.Controls.Add(ext);

      // The base call comes after both children are added to the control tree.
      base.CreateChildControls();
    }

    #endregion

    #region Render Methods

    /// <summary>
    /// Renders the control.
    /// </summary>
    /// <param name="writer">HtmlTextWriter object.</param>
    public override void RenderControl(HtmlTextWriter writer)
    {
      // After the base output, Design and View states also get a standalone image built and
      // rendered here.
      base.RenderControl(writer);
      if (this.State == ControlState.Design || this.State == ControlState.View)
      {
        //creating and rendering the image control
        using (ImageInternal image = new ImageInternal())
        {
          image.ControlID = this.ControlID + "_Picture";

          image.CssClass = "picture-control-inline";
          image.Attributes.Add("name", HttpUtility.HtmlAttributeEncode(this.ControlName));

          if (this._source == "")
          {
            // Unlike CreateChildControls, this URL is relative, with no application path prefix.
            image.ImageUrl = "Image.ashx?ImID=";
            image.Width = new Unit(46);
            image.Height = new Unit(46);
          }
          else
            image.ImageUrl = "Image.ashx?ImID=" + _source;

          image.AlternateText = _alternateText;

          if (_width != 0) image.Width = _width;

          if (_height != 0) image.Height = _height;

          // View state always adds the disabled class, whatever the enabled flags say.
          if (this.State == ControlState.View || (!this.IsEnabled || !this.IsParentEnabled))
            image.CssClass += " disabled";

          if (this.State != ControlState.View) //skip styles in run-time env due to security issues (because styles are saved in the form itsef)
            _webStyleBuilder.SetStyles(this.Styles, image);

          // The temporary control is rendered straight to the writer and disposed by the using
          // block afterwards.
          image.RenderControl(writer);
        }
      }
    }

    #endregion
  }
}
