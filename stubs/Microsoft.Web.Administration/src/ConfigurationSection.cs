// Stand-in for a section of IIS configuration; a typed section class derives from it and is bound to
// its element when GetSection is asked for that type.
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ConfigurationSection : ConfigurationElement
    {
        protected ConfigurationSection() : base(null)
        {
        }

        internal ConfigurationSection(XElement element) : base(element)
        {
        }

        public OverrideMode OverrideMode
        {
            get
            {
                var mode = (string)Element.Attribute("overrideMode");
                return mode == null ? OverrideMode.Inherit : (OverrideMode)Enum.Parse(typeof(OverrideMode), mode);
            }
            set { Element.SetAttributeValue("overrideMode", value); }
        }
    }
}
