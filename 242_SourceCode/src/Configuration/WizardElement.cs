namespace SourceCode.Configuration
{
  using System.Configuration;
  using SourceCode.Framework;

  /// <summary>
  /// Defines a wizard configuration element.
  /// </summary>
  public class WizardElement : PropertyWizardElement
  {
    /// <summary>
    /// Initializes a new instance of the WizardElement class.
    /// </summary>
    public WizardElement() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the WizardElement class using the specified parameters.
    /// </summary>
    /// <param name="name">The name of the element.</param>
    /// <param name="type">The fully qualified name of the wizard type.</param>
    /// <param name="assembly">The location of the wizard assembly.</param>
    public WizardElement(string name, string type, string assembly) : base(name, type, assembly)
    {
    }

    /// <summary>
    /// Creates an instance of the type described by this instance.
    /// </summary>
    /// <returns>The created wizard, or null if the type is not a wizard.</returns>
    public override object CreateInstance()
    {
      // Licence checking and construction happen in the base class. A type that is not an IWizard
      // yields null here.
      IWizard wizard = base.CreateInstance() as IWizard;

      if (wizard != null)
      {
        if (wizard.Definition != null)
        {
          // The definition is tied back to this element before its property wizards are reset, so
          // the reset can see this element's registrations.
          wizard.Definition.RegisteredItem = this;
          wizard.Definition.ResetPropertyWizards();
        }
      }

      return wizard;
    }

    /// <summary>
    /// Gets or sets the default target designer type that this wizard opens.
    /// </summary>
    [ConfigurationProperty("targetDesigner", IsRequired = false, DefaultValue="Process")]
    public string TargetDesigner
    {
      get
      {
        return (string)this["targetDesigner"];
      }
      set
      {
        this["targetDesigner"] = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this wizard should be displayed in the toolbox or not.
    /// </summary>
    [ConfigurationProperty("showInToolbox", IsRequired = true)]
    public bool ShowInToolbox
    {
      get
      {
        return (bool)this["showInToolbox"];
      }
      set
      {
        this["showInToolbox"] = value;
      }
    }

    /// <summary>
    /// Gets or sets the property wizards registered for this wizard.
    /// </summary>
    [ConfigurationProperty("propertyWizards")]
    public NamedElementCollection PropertyWizards
    {
      get
      {
        // Creates an empty collection on first read so callers never get null.
        if (this["propertyWizards"] == null)
          this["propertyWizards"] = new NamedElementCollection();
        return (NamedElementCollection)this["propertyWizards"];
      }
      set
      {
        this["propertyWizards"] = value;
      }
    }
  }
}
