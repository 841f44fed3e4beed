using System;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes
{
    /// <summary>
    /// Names the client option a reporting control property is passed on as.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ControlOptionAttribute : Attribute
    {
        public ControlOptionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
