/*
 * Plain group record for the IK2Group interface: name, display name and description as settable
 * properties, plus a Properties dictionary that each constructor fills once through InitProps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SourceCode.K2UMI;

namespace SourceCode.Security.ADManager
{
  [CLSCompliant(true)]
  public class K2Group : IK2Group
  {
    public String Name { get; set; }

    public String Description { get; set; }

    public String DisplayName { get; set; }

    public System.Collections.Generic.Dictionary<string, object> Properties { get; set; }

    public K2Group()
    {
      this.InitProps();
    }

    public K2Group(string name)
    {
      this.InitProps();
      this.Name = name;
    }

    public K2Group(string name, string displayName)
    {
      this.InitProps();
      this.Name = name;
      this.DisplayName = displayName;
    }

    public K2Group(string name, string displayName, string description)
    {
      this.InitProps();
      this.Name = name;
      this.DisplayName = displayName;
      this.Description = description;
    }

    /// <summary>
    /// Runs before the constructors assign Name, DisplayName and Description, so the three entries
    /// are added with null values and later property sets do not update them; Add would throw if
    /// this ran a second time.
    /// </summary>
    private void InitProps()
    {
      if (this.Properties == null)
      {
        this.Properties = new System.Collections.Generic.Dictionary<string, object>();
      }
      this.Properties.Add("Name", this.Name);
      this.Properties.Add("DisplayName", this.DisplayName);
      this.Properties.Add("Description", this.Description);
    }
  }
}
