using System;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.ActivityDefinitionsGrid;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes
{
    /// <summary>
    /// Names the designer property a reporting control property is set from, and what it configures.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ControlPropertyAttribute : Attribute
    {
        public ControlPropertyAttribute(string name)
            : this(name, ConfigurationType.Propety)
        {
        }

        public ControlPropertyAttribute(string name, ConfigurationType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }

        public ConfigurationType Type { get; private set; }
    }
}
