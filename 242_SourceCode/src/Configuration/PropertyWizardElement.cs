namespace SourceCode.Configuration
{
  using System;
  using System.Configuration;

  /// <summary>
  /// Defines a wizard configuration element.
  /// </summary>
  public class PropertyWizardElement : TypeElementBase
  {
    /// <summary>
    /// Initializes a new instance of the PropertyWizardElement class.
    /// </summary>
    public PropertyWizardElement() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the PropertyWizardElement class using the specified parameters.
    /// </summary>
    /// <param name="name">The name of the element.</param>
    /// <param name="type">The fully qualified name of the wizard type.</param>
    /// <param name="assembly">The location of the wizard assembly.</param>
    public PropertyWizardElement(string name, string type, string assembly) : base(name, type, assembly)
    {
    }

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
    /// Gets the configuration name declared on the reflected type.
    /// </summary>
    /// <returns>The configuration name, or null if the type declares none.</returns>
    public string GetConfigurationNameFromType()
    {
      Type type = this.GetReflectedType();

      if (type != null)
      {
        // Only attributes declared on the type itself are read; inherited ones are ignored because
        // inherit is false.
        ConfigurationNameAttribute[] names = (ConfigurationNameAttribute[])type.GetCustomAttributes(typeof(ConfigurationNameAttribute), false);
        // Exactly one attribute is required. None, or more than one when multiple use is allowed,
        // gives null.
        if (names.Length == 1)
        {
          return names[0].Name;
        }
      }

      return null;
    }

    /// <summary>
    /// Gets or sets the text displayed in the wizard drop down menu.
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
    /// Gets or sets the (optional) description of this wizard to be displayed in the wizard description area of the System Settings screen. 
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
  }
}
