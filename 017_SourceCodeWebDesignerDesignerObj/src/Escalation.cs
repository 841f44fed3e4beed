/*
 * Keeps one escalation's settings in the base object's property store and converts them to and
 * from an Escalation element. GetXml writes the fire mode, repeat count and action type as
 * attributes, then name, description, an On or After timing part, any redirect destinations and
 * the stored mail markup. Load reads that layout back and overwrites every property, so GetXml
 * followed by Load keeps the values. Timing values and mail travel as raw markup both ways, while
 * name, description and type are escaped as text.
 */
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    /// <summary>
    /// One of an activity's escalations (MultiEscalations): when it fires, after a time or on a
    /// date, how often it repeats, and what it does (escType: email, redirect or expire). It is
    /// written as one child of the activity's MultiEscal element, the layout the process
    /// generator reads. Times and dates hold their control's XML or a plain value.
    /// </summary>
    public class Escalation : MVCBaseObject
    {
        /// <summary>
        /// Every property starts with a value: empty strings, both timing flags false, repeat 0 and
        /// an empty list. This list is the only one the object ever has, since RedirectDestinations
        /// has no setter and Load refills it in place.
        /// </summary>
        public Escalation()
        {
            SetProperty("EscalationName", string.Empty);
            SetProperty("EscalationDescription", string.Empty);
            SetProperty("EscalationType", string.Empty);
            SetProperty("EscalateAfter", false);
            SetProperty("EscalateOn", false);
            SetProperty("EscalateOnDateAfter", false);
            SetProperty("EscalateRepeat", 0L);
            SetProperty("EscalateAfterValue", string.Empty);
            SetProperty("EscalateAfterValueUnit", string.Empty);
            SetProperty("EscalateDate", string.Empty);
            SetProperty("EscalateTimeValue", string.Empty);
            SetProperty("EscalateTimeValueUnit", string.Empty);
            SetProperty("EscalationMail", string.Empty);
            SetProperty("RedirectDestinations", new EventedList<Destination>());
        }

        public string EscalationName
        {
            get { return GetPropertyAsString("EscalationName"); }
            set { SetProperty("EscalationName", value); }
        }

        public string EscalationDescription
        {
            get { return GetPropertyAsString("EscalationDescription"); }
            set { SetProperty("EscalationDescription", value); }
        }

        public string EscalationType
        {
            get { return GetPropertyAsString("EscalationType"); }
            set { SetProperty("EscalationType", value); }
        }

        public bool EscalateAfter
        {
            get { return GetPropertyAsBoolean("EscalateAfter"); }
            set { SetProperty("EscalateAfter", value); }
        }

        public bool EscalateOn
        {
            get { return GetPropertyAsBoolean("EscalateOn"); }
            set { SetProperty("EscalateOn", value); }
        }

        public bool EscalateOnDateAfter
        {
            get { return GetPropertyAsBoolean("EscalateOnDateAfter"); }
            set { SetProperty("EscalateOnDateAfter", value); }
        }

        public long EscalateRepeat
        {
            get { return GetPropertyAsLong("EscalateRepeat"); }
            set { SetProperty("EscalateRepeat", value); }
        }

        public string EscalateAfterValue
        {
            get { return GetPropertyAsString("EscalateAfterValue"); }
            set { SetProperty("EscalateAfterValue", value); }
        }

        public string EscalateAfterValueUnit
        {
            get { return GetPropertyAsString("EscalateAfterValueUnit"); }
            set { SetProperty("EscalateAfterValueUnit", value); }
        }

        public string EscalateDate
        {
            get { return GetPropertyAsString("EscalateDate"); }
            set { SetProperty("EscalateDate", value); }
        }

        public string EscalateTimeValue
        {
            get { return GetPropertyAsString("EscalateTimeValue"); }
            set { SetProperty("EscalateTimeValue", value); }
        }

        public string EscalateTimeValueUnit
        {
            get { return GetPropertyAsString("EscalateTimeValueUnit"); }
            set { SetProperty("EscalateTimeValueUnit", value); }
        }

        /// <summary>
        /// The mail element (Mail or SilverlightEmail) as XML text.
        /// </summary>
        public string EscalationMail
        {
            get { return GetPropertyAsString("EscalationMail"); }
            set { SetProperty("EscalationMail", value); }
        }

        public EventedList<Destination> RedirectDestinations
        {
            get { return GetPropertyAsObject("RedirectDestinations") as EventedList<Destination>; }
        }

        public string GetXml()
        {
            StringBuilder xml = new StringBuilder();
            // The type is "after" whenever EscalateOn is false, even if EscalateAfter is false
            // too. andafter comes from bool.ToString as "True" or "False", which Load compares
            // ignoring case.
            xml.Append("<Escalation type=\"" + (EscalateOn ? "on" : "after") + "\" repeat=\"" + EscalateRepeat +
                "\" andafter=\"" + EscalateOnDateAfter + "\" escType=\"" + SecurityElement.Escape(EscalationType ?? string.Empty) + "\">");
            xml.Append("<Name>" + SecurityElement.Escape(EscalationName ?? string.Empty) + "</Name>");
            xml.Append("<Description>" + SecurityElement.Escape(EscalationDescription ?? string.Empty) + "</Description>");
            // On wins when both flags are set, and its nested After uses the EscalateTime values,
            // not the EscalateAfter ones. With neither flag set, no timing part is written.
            if (EscalateOn)
            {
                // Date, time and unit go in unescaped so that a control's XML stays markup; Load
                // hands text back in escaped form, so the pair round-trips.
                xml.Append("<On><Date>" + EscalateDate + "</Date>");
                if (EscalateOnDateAfter)
                    xml.Append("<After><Time>" + EscalateTimeValue + "</Time><Unit>" + EscalateTimeValueUnit + "</Unit></After>");
                xml.Append("</On>");
            }
            else if (EscalateAfter)
                xml.Append("<After><Time>" + EscalateAfterValue + "</Time><Unit>" + EscalateAfterValueUnit + "</Unit></After>");
            if (RedirectDestinations.Count > 0)
            {
                xml.Append("<Redirect>");
                foreach (Destination destination in RedirectDestinations)
                    xml.Append(destination.GetXml());
                xml.Append("</Redirect>");
            }
            if (!string.IsNullOrEmpty(EscalationMail))
                xml.Append(EscalationMail);
            xml.Append("</Escalation>");
            return xml.ToString();
        }

        /// <summary>
        /// Reads what GetXml writes, replacing every setting of this escalation.
        /// </summary>
        public void Load(XElement element)
        {
            // A missing type attribute gives null, which string.Compare orders before "on", so the
            // escalation reads as after.
            string type = Attribute(element, "type");
            EscalateOn = string.Compare(type, "on", true) == 0;
            // Derived, not read: an element saved with neither flag set comes back with
            // EscalateAfter true.
            EscalateAfter = !EscalateOn;
            EscalateOnDateAfter = string.Compare(Attribute(element, "andafter"), "true", true) == 0;
            string repeat = Attribute(element, "repeat");
            // An empty or missing value means 0. A value that is not a whole number makes
            // long.Parse throw after the flags above have already been changed.
            EscalateRepeat = string.IsNullOrEmpty(repeat) ? 0 : long.Parse(repeat);
            EscalationType = Attribute(element, "escType");
            // .Value unescapes, undoing the escaping GetXml applied to name and description.
            EscalationName = element.Element("Name") != null ? element.Element("Name").Value : string.Empty;
            EscalationDescription = element.Element("Description") != null ? element.Element("Description").Value : string.Empty;

            // Both timing parts are read whatever the flags say, and a missing part resets its
            // values to empty.
            XElement on = element.Element("On");
            EscalateDate = on != null ? Inner(on.Element("Date")) : string.Empty;
            XElement onAfter = on != null ? on.Element("After") : null;
            EscalateTimeValue = onAfter != null ? Inner(onAfter.Element("Time")) : string.Empty;
            EscalateTimeValueUnit = onAfter != null ? Inner(onAfter.Element("Unit")) : string.Empty;
            XElement after = element.Element("After");
            EscalateAfterValue = after != null ? Inner(after.Element("Time")) : string.Empty;
            EscalateAfterValueUnit = after != null ? Inner(after.Element("Unit")) : string.Empty;

            // Only Destination children of Redirect are taken; with no Redirect element the list
            // stays empty.
            RedirectDestinations.Clear();
            if (element.Element("Redirect") != null)
                foreach (XElement destination in element.Element("Redirect").Elements("Destination"))
                    RedirectDestinations.Add(new Destination(destination));

            // Mail is preferred over SilverlightEmail, and the whole element, tags included, is
            // kept as its XML string.
            XElement mail = element.Element("Mail") ?? element.Element("SilverlightEmail");
            EscalationMail = mail != null ? mail.ToString() : string.Empty;
        }

        /// <summary>
        /// Matches only an attribute without a namespace, since the string converts to a
        /// namespace-less name; null means the attribute is absent.
        /// </summary>
        static string Attribute(XElement element, string name)
        {
            XAttribute attribute = element.Attributes().FirstOrDefault(tmp => tmp.Name == name);
            return attribute != null ? attribute.Value : null;
        }

        /// <summary>
        /// Returns an element's content as markup rather than text: each child node is serialized
        /// and the results are joined, so child elements keep their tags and text x&amp;y comes
        /// back as x&amp;amp;y. A missing element gives an empty string.
        /// </summary>
        static string Inner(XElement element)
        {
            return element == null ? string.Empty : string.Concat(element.Nodes().Select(tmp => tmp.ToString()));
        }
    }
}
