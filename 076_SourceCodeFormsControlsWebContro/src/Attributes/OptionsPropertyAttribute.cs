using System;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes
{
    /// <summary>
    /// Names the property of the control that lists the values a drop-down property offers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionsPropertyAttribute : Attribute
    {
        public OptionsPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }
    }
}
