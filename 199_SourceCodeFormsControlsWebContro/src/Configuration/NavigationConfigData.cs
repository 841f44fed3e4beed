/*
 * Holds settings for two navigation sources, one for links and one for schemes, each as a plain
 * class of settable strings. Each class carries a SmartObjectId and ListMethod plus a set of
 * settings whose names end in Property. No code here reads, checks or connects these values, so
 * whatever consumes them decides what they mean.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Xml.Serialization;

namespace SourceCode.Forms.Controls.Web.ControlPack.Configuration
{
    public class NavigationLinkSource
    {
        public string Type { get; set; }
        public string SmartObjectId { get; set; }
        public string ListMethod { get; set; }

        public string IDProperty { get; set; }
        /// <summary>
        /// Nothing in these classes ties this value to NavigationSchemeSource; any matching of
        /// links to schemes happens outside them.
        /// </summary>
        public string SchemeIDProperty { get; set; }
        public string SystemNameProperty { get; set; }
        public string DisplayNameProperty { get; set; }
        public string DescriptionProperty { get; set; }
        public string TooltipProperty { get; set; }
        public string URLProperty { get; set; }
        public string IsRelativeURLProperty { get; set; }

        public string TypeProperty { get; set; }
        public string IconIDProperty { get; set; }
        public string IconProperty { get; set; }
        public string ParentProperty { get; set; }
        public string SequenceProperty { get; set; }

        /// <summary>
        /// ShowCount and IsImportant are strings, not bools, so any parsing into flags is left to
        /// the caller.
        /// </summary>
        public string ShowCount { get; set; }
        public string IsImportant { get; set; }
    }

    public class NavigationSchemeSource
    {
        public string SmartObjectId { get; set; }
        public string ListMethod { get; set; }

        public string IDProperty { get; set; }
        public string SystemNameProperty { get; set; }
        public string DisplayNameProperty { get; set; }
        public string DescriptionProperty { get; set; }
        public string TooltipProperty { get; set; }
        public string IconIDProperty { get; set; }
        public string IconProperty { get; set; }
        public string StartURLProperty { get; set; }
        /// <summary>
        /// Both StartLinkProperty and UseStartLinkProperty are plain strings, with no rule here on
        /// which one takes precedence over StartURLProperty.
        /// </summary>
        public string StartLinkProperty { get; set; }
        public string UseStartLinkProperty { get; set; }
        public string IsRelativeURLProperty { get; set; }

    }

}
