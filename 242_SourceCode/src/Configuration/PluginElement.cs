namespace SourceCode.Configuration
{
  using System.Configuration;

  /// <summary>
  /// Defines a plugin configuration element.
  /// </summary>
  public sealed class PluginElement : TypeElementBase
  {

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the PluginElement class.
    /// </summary>
    public PluginElement() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the PluginElement class using the specified parameters.
    /// </summary>
    /// <param name="name">The name of the element.</param>
    /// <param name="type">The fully qualified name of the plugin type.</param>
    /// <param name="assembly">The location of the plugin assembly.</param>
    public PluginElement(string name, string type, string assembly) : base(name, type, assembly)
    {
    }

    #endregion

    /// <summary>
    /// Gets or sets the configurable settings for the instance.
    /// </summary>
    [ConfigurationProperty("settings")]
    public KeyValueConfigurationCollection Settings
    {
      get
      {
        return (KeyValueConfigurationCollection)this["settings"];
      }
      set
      {
        this["settings"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the text displayed in the plugin drop down menu.
    /// </summary>
    /// <value>The text.</value>
    [ConfigurationProperty("text", IsRequired = true)]
    public string Text
    {
      get
      {
        return (string)this["text"];
      }
      set
      {
        this["text"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the (optional) description of this plug-in to be displayed in the plugin description area of the System Settings screen. 
    /// </summary>
    /// <value>The description.</value>
    [ConfigurationProperty("description")]
    public string Description
    {
      get
      {
        return (string)this["description"];
      }
      set
      {
        this["description"] = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [make available offline].
    /// </summary>
    /// <value>
    /// <c>true</c> if [make available offline] should be set; otherwise, <c>false</c>.
    /// </value>
    [ConfigurationProperty("makeAvailableOffline")]
    public bool MakeAvailableOffline
    {
      get
      {
        // The attribute is optional, so a missing one reads as the default boolean, false.
        return (bool)this["makeAvailableOffline"];
      }
      set
      {
        this["makeAvailableOffline"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the minimum version required (optional attribute).
    /// </summary>
    /// <value>The min version required.</value>
    [ConfigurationProperty("minVersionRequired")]
    public string MinVersionRequired
    {
      get
      {
        return (string)this["minVersionRequired"];
      }
      set
      {
        this["minVersionRequired"] = value;
      }
    }

    /// <summary>
    /// One instance is shared per element. It is created on first access and kept for the life of
    /// the element.
    /// </summary>
    private object _instance;
    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public object Instance
    {
      get 
      {
        if (_instance == null)
        {
          // CreateInstance checks the licence and throws when the plugin is not licensed. It
          // returns null when the type cannot be found, and in that case a later access tries
          // again.
          _instance = base.CreateInstance();
        }
        return _instance;
      }
    }
  }
}
