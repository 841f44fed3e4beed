/*
 * Holds one start right for a destination as named values in the property store inherited from
 * MVCBaseObject. It is built either from an XElement or from a Destination with every flag set to
 * false, and GetXml writes it back out as a StartRight element.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    public class ProcessStartRight : MVCBaseObject
    {
        /// <summary>
        /// The Destination, Start, View, ViewParticipate and Admin child elements must all be
        /// present. A missing element fails when its Value is read, and bool.Parse throws on
        /// anything but "true" or "false" in any letter case. The action attribute is optional;
        /// when it is absent, Action is never set here.
        /// </summary>
        public ProcessStartRight(XElement element)
        {
            var destination = new Destination(element.Element("Destination"));
            SetProperty("Destination", destination);
            SetProperty("Start", bool.Parse(element.Element("Start").Value));
            SetProperty("View", bool.Parse(element.Element("View").Value));
            SetProperty("ViewParticipate", bool.Parse(element.Element("ViewParticipate").Value));
            SetProperty("Admin", bool.Parse(element.Element("Admin").Value));
            if (element.Attribute("action") != null)
                SetProperty("Action", element.Attribute("action").Value);

        }

        /// <summary>
        /// Builds a start right that grants nothing: all four flags are false and no Action is set.
        /// </summary>
        public ProcessStartRight(Destination destination)
        {
            SetProperty("Destination", destination);
            SetProperty("Start", false);
            SetProperty("View", false);
            SetProperty("ViewParticipate", false);
            SetProperty("Admin", false);
        }
        public Destination Destination
        {
            get { return GetPropertyAsObject("Destination") as Destination; }
        }

        public bool Start
        {
            get { return GetPropertyAsBoolean("Start"); }
            set { SetProperty("Start", value); }
        }

        public bool View
        {
            get { return GetPropertyAsBoolean("View"); }
            set { SetProperty("View", value); }
        }

        public bool ViewParticipate
        {
            get { return GetPropertyAsBoolean("ViewParticipate"); }
            set { SetProperty("ViewParticipate", value); }
        }

        public bool Admin
        {
            get { return GetPropertyAsBoolean("Admin"); }
            set { SetProperty("Admin", value); }
        }

        public string Action
        {
            get { return GetPropertyAsString("Action"); }
            set { SetProperty("Action", value); }
        }

        /// <summary>
        /// The flags are written with bool.ToString, which gives "True" or "False", and the
        /// XElement constructor parses those back. For example, Start = true produces
        /// &lt;Start&gt;True&lt;/Start&gt;.
        /// </summary>
        public string GetXml()
        {
            StringBuilder xml = new StringBuilder();
            // An empty Action produces a bare <StartRight> with no action attribute. Otherwise the
            // value is placed between the attribute quotes exactly as stored.
            if (Action.Length == 0)
                xml.Append("<StartRight>");
            else
                xml.Append("<StartRight action=\"" + Action + "\">");

            xml.Append(Destination.GetXml());
            xml.Append("<Start>" + Start.ToString() + "</Start>");
            xml.Append("<View>" + View.ToString() + "</View>");
            xml.Append("<ViewParticipate>" + ViewParticipate.ToString() + "</ViewParticipate>");
            xml.Append("<Admin>" + Admin.ToString() + "</Admin>");
            xml.Append("</StartRight>");
            return xml.ToString();
        }
    }
}
