// Stand-in for the timed restart of an IIS application pool; 29 hours when none is set.
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ApplicationPoolPeriodicRestart : ConfigurationElement
    {
        internal ApplicationPoolPeriodicRestart(XElement element) : base(element)
        {
        }

        public TimeSpan Time
        {
            get { return GetTimeSpan("time", TimeSpan.FromHours(29)); }
            set { SetAttributeValue("time", value); }
        }
    }
}
