using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    /// <summary>
    /// A named task group of an activity: the destinations that get the task, and the rules under
    /// which the group applies. It is written as a DestinationSet element inside Destinations.
    /// </summary>
    public class DestinationSet : MVCBaseObject, IUnique
    {
        public DestinationSet(string name)
        {
            SetProperty("Name", name);
            SetProperty("Destinations", new EventedList<Destination>());
            SetProperty("Rules", new EventedList<Rule>());
        }

        /// <summary>
        /// Reads what GetXml writes. A Rule of type "standard" is an ActionRule, any other a
        /// ContextRule, as for outcome rules.
        /// </summary>
        public DestinationSet(XElement element)
            : this(element.Element("Name") != null ? element.Element("Name").Value : string.Empty)
        {
            foreach (XElement child in element.Elements())
            {
                if (child.Name == "Destination")
                    Destinations.Add(new Destination(child));
                else if (child.Name == "Rule")
                {
                    XAttribute type = child.Attributes().FirstOrDefault(tmp => tmp.Name == "type");
                    if (type != null && type.Value == "standard")
                        Rules.Add(new ActionRule(child));
                    else
                        Rules.Add(new ContextRule(child));
                }
            }
        }

        public string Name
        {
            get { return GetPropertyAsString("Name"); }
            set { SetProperty("Name", value); }
        }

        public EventedList<Destination> Destinations
        {
            get { return GetPropertyAsObject("Destinations") as EventedList<Destination>; }
        }

        public EventedList<Rule> Rules
        {
            get { return GetPropertyAsObject("Rules") as EventedList<Rule>; }
        }

        public string Key
        {
            get { return Name; }
        }

        internal string GetXml()
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<DestinationSet>");
            xml.Append("<Name>" + SecurityElement.Escape(Name ?? string.Empty) + "</Name>");
            foreach (Rule rule in Rules)
                xml.Append(rule.GetXml());
            foreach (Destination destination in Destinations)
                xml.Append(destination.GetXml());
            xml.Append("</DestinationSet>");
            return xml.ToString();
        }

        internal DestinationSet Copy()
        {
            DestinationSet copy = new DestinationSet(Name);
            foreach (Destination destination in Destinations)
                copy.Destinations.Add(destination.Copy());
            foreach (Rule rule in Rules)
                copy.Rules.Add(rule.Copy());
            return copy;
        }

        /// <summary>
        /// Same name, ignoring case, and the same destinations and rules in the same order.
        /// </summary>
        internal bool IsTheSameAs(DestinationSet destinationSet)
        {
            if (string.Compare(Name, destinationSet.Name, true) != 0 ||
                Destinations.Count != destinationSet.Destinations.Count ||
                Rules.Count != destinationSet.Rules.Count)
                return false;

            for (int i = 0; i < Destinations.Count; i++)
                if (!Destinations[i].IsTheSameAs(destinationSet.Destinations[i]))
                    return false;

            for (int i = 0; i < Rules.Count; i++)
                if (!Rules[i].IsTheSameAs(destinationSet.Rules[i]))
                    return false;

            return true;
        }
    }
}
