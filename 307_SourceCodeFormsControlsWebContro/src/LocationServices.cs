namespace SourceCode.Forms.Controls.Web.ControlPack
{
  using System;
  using System.Web.UI;
  using SourceCode.Forms.Controls.Web.SDK.Attributes;
  using SourceCode.Forms.Controls.Web.Shared;

  [DefaultBundleName("SourceCode.Forms.Controls.Web.ControlPack.InputControls")]

  // XML file which defines the runtime model and design time extender of the control type.
  [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Register.xml")]

  // Control Specific CSS for the client
  [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Styles.LocationServices.css")]

  // Control type specific JS for the client
  [ClientScript(@"SourceCode.Forms.Controls.Web.ControlPack.Scripts.LocationServicesType.js")]

  // Define control specific Java scripts
  [ClientScript(@"SourceCode.Forms.Controls.Web.ControlPack.Scripts.LocationServices.js")]

  // this control is also using the resources and defines the resource file path
  [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.LocationServices")]
  public class LocationServices : ControlPackBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="LocationServices"/> class.
    /// </summary>
    public LocationServices()
      : base("SFCLocationServices", false)
    {
    }

    /// <summary>
    /// Gets or sets the id of the control.
    /// </summary>
    public string Id
    {
      get
      {
        // The option key is case sensitive; "Id" here differs from the camel-cased keys such as
        // "controlName" and "timeStamp" below.
        return this.GetOption("Id", string.Empty);
      }

      set
      {
        this.SetOption("Id", value, string.Empty);
      }
    }

    /// <summary>
    /// Gets or sets the control name of the LocationServices control.
    /// </summary>
    public string ControlName
    {
      get
      {
        return this.GetOption("controlName", string.Empty);
      }

      set
      {
        this.SetOption("controlName", value, string.Empty);
      }
    }

    /// <summary>
    /// Gets or sets the latitude used to determine location.
    /// </summary>
    public string Latitude
    {
      get
      {
        // Readings are kept as strings with "0" as the default, so an unset value cannot be told
        // apart from a real zero.
        return this.GetOption("Latitude", "0");
      }

      set
      {
        this.SetOption("Latitude", value, "0");
      }
    }

    /// <summary>
    /// Gets or sets the longitude used to determine location.
    /// </summary>
    public string Longitude
    {
      get
      {
        return this.GetOption("Longitude", "0");
      }

      set
      {
        this.SetOption("Longitude", value, "0");
      }
    }

    /// <summary>
    /// Gets or sets the altitude used to determine location
    /// </summary>
    public string Altitude
    {
      get
      {
        return this.GetOption("Altitude", "0");
      }

      set
      {
        this.SetOption("Altitude", value, "0");
      }
    }

    /// <summary>
    /// Gets or sets the accuracy level of location determine.
    /// </summary>
    public string Accuracy
    {
      get
      {
        return this.GetOption("Accuracy", "0");
      }

      set
      {
        this.SetOption("Accuracy", value, "0");
      }
    }

    /// <summary>
    /// Gets or sets the accuracy of the altitude determined.
    /// </summary>
    public string AltitudeAccuracy
    {
      get
      {
        return this.GetOption("altitudeAccuracy", "0");
      }

      set
      {
        this.SetOption("altitudeAccuracy", value, "0");
      }
    }

    /// <summary>
    /// Gets or sets the defined control headers.
    /// </summary>
    public string Header
    {
      get
      {
        // Header falls back to "0" like the numeric readings, not to an empty string as the text
        // options do.
        return this.GetOption("Header", "0");
      }

      set
      {
        this.SetOption("Header", value, "0");
      }
    }

    /// <summary>
    /// Gets or sets the speed at which the user is moving.
    /// </summary>
    public string Speed
    {
      get
      {
        return this.GetOption("Speed", "0");
      }

      set
      {
        this.SetOption("Speed", value, "0");
      }
    }

    /// <summary>
    /// Gets or sets the timestamp when the location is determined.
    /// </summary>
    public DateTime TimeStamp
    {
      get
      {
        // The fallback is read at call time, so an unset TimeStamp returns the current UTC time
        // and two reads can differ.
        return this.GetOption("timeStamp", DateTime.UtcNow);
      }

      set
      {
        // The default passed here is computed at the moment of the set, so it almost never equals
        // the value being stored.
        this.SetOption("timeStamp", value, DateTime.UtcNow);
      }
    }

    /// <summary>
    /// Gets or sets the error message when determining location.
    /// </summary>
    public string ErrorMessage
    {
      get
      {
        return this.GetOption("errorMessage", string.Empty);
      }

      set
      {
        this.SetOption("errorMessage", value, string.Empty);
      }
    }

    /// <summary>
    /// Gets or sets the error code when determining location.
    /// </summary>
    public int ErrorCode
    {
      get
      {
        return this.GetOption("errorCode", 0);
      }

      set
      {
        this.SetOption("errorCode", value, 0);
      }
    }

    /// <summary>
    /// Gets or sets the location age value.
    /// </summary>
    public long LocationAge
    {
      get
      {
        // The int literal 0 is passed while the property is long; the setter uses 0L, so keep both
        // defaults equal if either changes.
        return this.GetOption("locationAge", 0);
      }

      set
      {
        this.SetOption("locationAge", value, 0L);
      }
    }

    /// <summary>
    /// Gets or sets the timeout value when determining location.
    /// </summary>
    public long Timeout
    {
      get
      {
        // Default timeout is 300000, which is five minutes if the unit is milliseconds; keep this
        // literal in step with the setter's default.
        return this.GetOption("timeout", 300000);
      }

      set
      {
        this.SetOption("timeout", value, 300000L);
      }
    }

    /// <inheritDoc/>
    protected override void CreateChildControls()
    {
      // Outside edit mode each render gets a fresh GUID as its ID, so two instances on one page
      // never share an element id; in edit mode the designer's ID is kept.
      if (this.State != ControlState.Edit)
      {
        this.ID = Guid.NewGuid().ToString();
      }

      var outerElement = new HtmlGenericControlInternal
      {
        TagName = "div",
      };

      // The container is left empty; client scripts locate it by this class name and fill it in,
      // so renaming it breaks them.
      outerElement.Attributes.Add("class", "locationServicesControlContainer");

      if (!this.Enabled)
      {
        // The disabled class is added to the control itself, not to the inner container div.
        this.CssClass.Add("disabled");
      }

      this.Controls.Add(outerElement);
    }
  }
}
