/*
 * Describes a named toolbox item with optional display text; a category matches its items by name
 * against the registered wizards.
 */
using System.Configuration;

namespace SourceCode.Configuration
{
  public sealed class ToolboxItemElement : NamedElement
  {
    public ToolboxItemElement()
      : base()
    {
    }

    public ToolboxItemElement(string name) : base(name)
    {
    }

    public ToolboxItemElement(string name, string text) : base(name)
    {
      this.Text = text;
    }

    [ConfigurationProperty("text")]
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
  }
}
