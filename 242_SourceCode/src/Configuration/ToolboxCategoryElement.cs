/*
 * Describes a toolbox category with required display text, an optional default item name, its
 * toolbox items and nested subcategories. GetDefaultRegisteredWizard picks the default item,
 * falling back to the first item when no default is set. It then returns the wizard of the same
 * name from ConfigurationManager.Wizards.
 */
using System.Configuration;

namespace SourceCode.Configuration
{
  public sealed class ToolboxCategoryElement : NamedElement
  {
    public ToolboxCategoryElement() : base()
    {
    }

    public ToolboxCategoryElement(string name) : base(name)
    {
    }

    /// <summary>
    /// The @ prefix lets the C# keyword default serve as the parameter name.
    /// </summary>
    public ToolboxCategoryElement(string name, string @default)
      : base(name)
    {
      this.Default = @default;
    }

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

    [ConfigurationProperty("default")]
    public string Default
    {
      get
      {
        return (string)this["default"];
      }
      set
      {
        this["default"] = value;
      }
    }

    [ConfigurationProperty("toolboxItems")]
    public ToolboxItemCollection ToolboxItems
    {
      get
      {
        return (ToolboxItemCollection)this["toolboxItems"];
      }
      set
      {
        this["toolboxItems"] = value;
      }
    }

    /// <summary>
    /// Categories hold a collection of their own type, so categories can be nested to any depth.
    /// </summary>
    [ConfigurationProperty("toolboxCategories")]
    public ToolboxCategoryCollection ToolboxCategories
    {
      get
      {
        return (ToolboxCategoryCollection)this["toolboxCategories"];
      }
      set
      {
        this["toolboxCategories"] = value;
      }
    }

    public WizardElement GetDefaultRegisteredWizard()
    {
      WizardElement wizard = null;

      string toolboxItemName = null;

      // With Default empty and items [a, b], the name resolves to a; with Default empty and no
      // items, the name stays as Default.
      if (string.IsNullOrEmpty(this.Default) && this.ToolboxItems.Count > 0)
      {
        toolboxItemName = this.ToolboxItems[0].Name;
      }
      else {
        toolboxItemName = this.Default;
      }

      // The wizard is looked up only when this category's items yield an element for the chosen
      // name; otherwise null is returned.
      if (this.ToolboxItems[toolboxItemName] != null)
      {
        wizard = ConfigurationManager.Wizards[toolboxItemName];
      }

      return wizard;
    }
  }
}
