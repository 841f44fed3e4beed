namespace SourceCode.Configuration
{
  using System;
  using System.Configuration;

  /// <summary>
  /// Defines a collection of wizards within a wizards configuration section.
  /// </summary>
  public sealed class WizardCollection : ConfigurationElementCollection
  {

    #region Public Properties

    /// <summary>
    /// Gets an wizard configuration element from the wizard collection at the specified index.
    /// </summary>
    /// <param name="index">The index of the element to retrieve from the collection.</param>
    /// <returns>The wizard configuration element at the specified index.</returns>
    public WizardElement this[int index]
    {
      get
      {
        // The as cast returns null when the element is not a WizardElement. An index out of range
        // still throws.
        return this.BaseGet(index) as WizardElement;
      }
    }

    /// <summary>
    /// Gets an wizard configuration element from the wizard collection of the specified name.
    /// </summary>
    /// <param name="name">The name of the element to retrieve from the collection.</param>
    /// <returns>The wizard configuration element of the specified name.</returns>
    public new WizardElement this[string name]
    {
      get
      {
        // Returns null when no wizard has this name.
        return this.BaseGet(name) as WizardElement;
      }
    }

    /// <summary>
    /// When overridden in a derived class, gets the <see cref="ConfigurationElementCollectionType"/> of this collection.
    /// </summary>
    /// <value>The collection type.</value>
    public override ConfigurationElementCollectionType CollectionType
    {
      get
      {
        // BasicMap takes plain wizard elements without add, remove or clear tags, so the list
        // cannot be changed by inheritance.
        return ConfigurationElementCollectionType.BasicMap;
      }
    }

    /// <summary>
    /// Gets the name used to identify this collection of elements in the configuration file.
    /// </summary>
    /// <value>The name of the element.</value>
    protected override string ElementName
    {
      get
      {
        return "wizard";
      }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Adds the specified wizard to the collection.
    /// </summary>
    /// <param name="wizard">The wizard.</param>
    public void Add(WizardElement wizard)
    {
      // The key is the Name, so adding a second wizard with an existing name goes through the base
      // collection's duplicate handling.
      this.BaseAdd(wizard);
    }
    #endregion

    #region Protected Methods

    /// <summary>
    /// Creates a new instance of the WizardElement class.
    /// </summary>
    /// <returns>The new wizard element.</returns>
    protected override ConfigurationElement CreateNewElement()
    {
      return new WizardElement();
    }

    /// <summary>
    /// Gets the element key for a specified configuration element.
    /// </summary>
    /// <param name="element">The ConfigurationElement to return the key for.</param>
    /// <returns>An Object that acts as the key for the specified ConfigurationElement.</returns>
    protected override object GetElementKey(ConfigurationElement element)
    {
      // Wizards are keyed and looked up by Name.
      return ((WizardElement)element).Name;
    }
    #endregion
  }
}
