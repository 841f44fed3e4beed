/*
 * Models a destination as named string properties held in the base object, read from and written
 * back to a Destination XML element. The XML constructor splits the element's value text into an
 * optional label before the first colon and a name after it, takes the other details from
 * attributes, and rejects an element whose name part is empty. GetXml reverses this, choosing
 * which attributes to write and how to form the Value text from the case-insensitive Type. Key,
 * Copy and IsTheSameAs build an identity string, a separate copy and a case-insensitive comparison
 * from the same properties.
 */
using System.Xml.Linq;
using System;
using System.Text;
using System.Linq;
namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    public class Destination : MVCBaseObject, IUnique
    {
        /// <summary>
        /// Label has no public setter, so this constructor and the XML one are the only places it
        /// is set; every other property starts as an empty string.
        /// </summary>
        public Destination(string label)
        {
            SetProperty("Label", label);
            SetProperty("Name", string.Empty);
            SetProperty("Type", string.Empty);
            SetProperty("DisplayType", string.Empty);
            SetProperty("DestinationType", string.Empty);
            SetProperty("Email", string.Empty);
            SetProperty("Resolver", string.Empty);
            SetProperty("DisplayName", string.Empty);
            SetProperty("Data", string.Empty);
            SetProperty("PluginData", string.Empty);
            SetProperty("ImageName", string.Empty);
        }

        /// <summary>
        /// Does not chain to the label constructor, so Email, Resolver and Data are assigned here
        /// only when their attributes are present.
        /// </summary>
        public Destination(XElement element)
        {
            System.Collections.Generic.IEnumerable<XAttribute> attributes = element.Attributes();
            // Uses the text of a single Value child when there is one, otherwise the element's
            // whole text; Single throws if more than one Value child exists.
            string value = element.Elements().Count(tmp => tmp.Name == "Value") > 0 ? element.Elements().Single(tmp => tmp.Name == "Value").Value : element.Value;

            // The label is the text before the first colon: for "Role:Dept\Manager" it is "Role",
            // and with no colon it is empty.
            string label = value.IndexOf(':') > -1 ? value.Substring(0, value.IndexOf(':')) : "";

            // A leading colon gives an empty label, so ":Sales" keeps its colon in the name.
            if (!string.IsNullOrEmpty(label))
            {
                value = value.Substring(value.IndexOf(':') + 1);
            }
            // An ImageName child, if present, supplies the image name; otherwise it is empty.
            ImageName = element.Elements().Count(tmp => tmp.Name == "ImageName") > 0 ? element.Elements().Single(tmp => tmp.Name == "ImageName").Value : string.Empty;
            // The whole ContextTemplatePlugin element, tags included, is kept as a string so
            // GetXml can parse it back.
            PluginData = element.Elements().Count(tmp => tmp.Name == "ContextTemplatePlugin") > 0 ? element.Elements().Single(tmp => tmp.Name == "ContextTemplatePlugin").ToString() : string.Empty;
            SetProperty("Label", label);

            // DisplayName defaults to the part after the last backslash: "Dept\Manager" gives
            // "Manager". Text without a backslash is used whole because LastIndexOf returns -1.
            DisplayName = value.Substring(value.LastIndexOf('\\') + 1);
            Name = value;

            // A displayname attribute overrides the default taken from the value text.
            if (attributes.Count(tmp => tmp.Name == "displayname") > 0)
            {
                DisplayName = attributes.First(tmp => tmp.Name == "displayname").Value;
            }

            // Attributes are read only for a non-empty name. An element whose value is empty, or
            // holds only a label and colon such as "Role:", goes to the exception below.
            if (!String.IsNullOrEmpty(Name))
            {
                if (attributes.Where(tmp => tmp.Name == "email").Count() > 0)
                {
                    Email = attributes.First(tmp => tmp.Name == "email").Value;
                }

                if (attributes.Count(tmp => tmp.Name == "type") > 0)
                {
                    Type = attributes.First(tmp => tmp.Name == "type").Value;
                }
                else
                {
                    // With no type attribute the destination is treated as ORIGINATOR.
                    Type = "ORIGINATOR";
                }

                if (attributes.Count(tmp => tmp.Name == "displayType") > 0)
                {
                    DisplayType = attributes.First(tmp => tmp.Name == "displayType").Value;
                }
                else
                {
                    // DisplayType falls back to the resolved Type, including the ORIGINATOR
                    // default.
                    DisplayType = Type;
                }

                if (attributes.Count(tmp => tmp.Name == "destinationType") > 0)
                {
                    DestinationType = attributes.First(tmp => tmp.Name == "destinationType").Value;
                }
                else
                {
                    DestinationType = DestinationType;
                }

                if (attributes.Count(tmp => tmp.Name == "resolver") > 0)
                {
                    Resolver = attributes.First(tmp => tmp.Name == "resolver").Value;
                }

                if (attributes.Count(tmp => tmp.Name == "data") > 0)
                {
                    Data = attributes.First(tmp => tmp.Name == "data").Value;
                }
            }
            else
            {
                throw new Exception("Invalid Destination: \r" + element.ToString());
            }
        }

        #region Public properties

        /// <summary>
        /// gets the value of the image name, if its specified in the xml
        /// </summary>
        public string ImageName
        {
            set
            {
                SetProperty("ImageName", value);
            }
            get
            {
                return GetPropertyAsString("ImageName");
            }
        }
        /// <summary>
        /// Read-only: it is set in the constructors through SetProperty, which is why Copy passes
        /// it to the constructor.
        /// </summary>
        public string Label
        {
            get
            {
                return GetPropertyAsString("Label");
            }
        }

        public string Name
        {
            set
            {
                SetProperty("Name", value);
            }
            get
            {
                return GetPropertyAsString("Name");
            }
        }

        public string Data
        {
            set
            {
                SetProperty("Data", value);
            }
            get
            {
                return GetPropertyAsString("Data");
            }
        }

        public string PluginData
        {
            set
            {
                SetProperty("PluginData", value);
            }
            get
            {
                return GetPropertyAsString("PluginData");
            }
        }
        public string Resolver
        {
            set
            {
                SetProperty("Resolver", value);
            }
            get
            {
                return GetPropertyAsString("Resolver");
            }
        }

        public string Email
        {
            set
            {
                SetProperty("Email", value);
            }
            get
            {
                return GetPropertyAsString("Email");
            }
        }

        public string DisplayName
        {
            set
            {
                SetProperty("DisplayName", value);
            }
            get
            {
                return GetPropertyAsString("DisplayName");
            }
        }

        public string Type
        {
            set
            {
                SetProperty("Type", value);
            }
            get
            {
                return GetPropertyAsString("Type");
            }
        }

        public string DisplayType
        {
            set
            {
                SetProperty("DisplayType", value);
            }
            get
            {
                return GetPropertyAsString("DisplayType");
            }
        }

        public string DestinationType
        {
            set
            {
                SetProperty("DestinationType", value);
            }
            get
            {
                return GetPropertyAsString("DestinationType");
            }
        }
        #endregion

        #region Helper functions
        /// <summary>
        /// Gets the destination xml.
        /// </summary>
        /// <returns></returns>
        public string GetXml()
        {
            StringBuilder strBuilder = new StringBuilder();
            
            // Create the XML element and their respective nodes
            XElement element = new XElement("Destination");
            XElement valueElement = new XElement("Value");
            XElement imagenameElement = new XElement("ImageName");
            XElement PluginDataElement = null;
            // Type is matched ignoring case, so "user" and "USER" both take this branch; it is the
            // only branch that writes the email attribute.
            if (string.Compare(Type, "User", true) == 0)
            {
                XAttribute label = new XAttribute("email", Email);
                element.Add(label);

                XAttribute type = new XAttribute("type", Type);
                element.Add(type);

                XAttribute displayName = new XAttribute("displayname", DisplayName);
                element.Add(displayName);

                XAttribute displayType = new XAttribute("displayType", DisplayType);
                element.Add(displayType);

                XAttribute destinationType = new XAttribute("destinationType", DestinationType);
                element.Add(destinationType);

                XAttribute resolver = new XAttribute("resolver", Resolver);
                element.Add(resolver);

                // The Value text is rebuilt as Label:Name so the XML constructor can split it
                // again; a blank or whitespace-only label writes the name alone.
                if (!string.IsNullOrEmpty(Label.Trim()))
                {
                    // A Name that already holds a colon is written as is, without a second label
                    // prefix.
                    if (!Name.Contains(':'))
                    {
                        valueElement.Value = Label + ":" + Name;
                    }
                    else //it means that bubble was converted from another changes
                    {
                        valueElement.Value = Name;
                    }
                }
                else 
                {
                    valueElement.Value = Name;
                }
                element.Add(valueElement);
            }
            else if (string.Compare(Type, "Data", true) == 0)
            {
                // Data destinations always write the data attribute, even when empty, and use
                // DisplayName rather than Name as the Value text.
                XAttribute type = new XAttribute("type", Type);
                element.Add(type);

                XAttribute displayName = new XAttribute("displayname", DisplayName);
                element.Add(displayName);

                XAttribute displayType = new XAttribute("displayType", DisplayType);
                element.Add(displayType);

                XAttribute destinationType = new XAttribute("destinationType", DestinationType);
                element.Add(destinationType);

                XAttribute resolver = new XAttribute("resolver", Resolver);
                element.Add(resolver);

                XAttribute data = new XAttribute("data", Data);
                element.Add(data);

                valueElement.Value = DisplayName;
                element.Add(valueElement);
            }
            else
            {
                // Every other Type, including the ORIGINATOR default, writes the common attributes
                // and adds the label prefix whenever the label is not blank.
                XAttribute type = new XAttribute("type", Type);
                element.Add(type);

                XAttribute displayName = new XAttribute("displayname", DisplayName);
                element.Add(displayName);

                XAttribute displayType = new XAttribute("displayType", DisplayType);
                element.Add(displayType);

                XAttribute destinationType = new XAttribute("destinationType", DestinationType);
                element.Add(destinationType);

                XAttribute resolver = new XAttribute("resolver", Resolver);
                element.Add(resolver);

                //Generic data has to be added explicitly
                if (!string.IsNullOrEmpty(Data))
                {
                    XAttribute data = new XAttribute("data", Data);
                    element.Add(data);
                }

                if (!string.IsNullOrEmpty(Label.Trim()))
                {
                    valueElement.Value = Label + ":" + Name;
                }
                else
                {
                    valueElement.Value = Name;
                }
                element.Add(valueElement);
            }
            
            //If PluginData is not null and not empty, it means that the destination is sending a plugin data
            if (!string.IsNullOrEmpty(PluginData))
            {
                // PluginData must hold one well-formed element, such as the string the XML
                // constructor takes from ContextTemplatePlugin; other text makes XElement.Parse
                // throw.
                PluginDataElement = XElement.Parse(PluginData);

                element.Add(PluginDataElement);
            }

            //If ImageName is not null and not empty, then it means that 
            //the destination is sending an imageName which will be used by 
            //the action 
            if (!string.IsNullOrEmpty(ImageName))
            {
                // ImageName is added as the text of an ImageName child, matching what the XML
                // constructor reads.
                imagenameElement.Add(ImageName);
                element.Add(imagenameElement);
            }

            // Attributes appear in the order they were added above, followed by the Value child,
            // any plugin element and any ImageName child.
            return element.ToString();
        }

        /// <summary>
        /// Joins the parts with underscores and leaves out an empty label: Label "Role", Name
        /// "Sales" and Type "Group" give "Role_Sales_Group", and with no label the result is
        /// "Sales_Group".
        /// </summary>
        public string Key
        {
            get
            {
                if (string.IsNullOrEmpty(Label))
                {
                    return Name + "_" + Type;
                }
                else
                {
                    return Label + "_" + Name + "_" + Type;
                }
            }
        }

        internal Destination Copy()
        {
            // Label can only be given through the constructor, so it is passed there and the other
            // ten properties are copied one by one.
            Destination destination = new Destination(Label);
            destination.Email = Email;
            destination.Name = Name;
            destination.Type = Type;
            destination.DisplayType = DisplayType;
            destination.DestinationType = DestinationType;
            destination.DisplayName = DisplayName;
            destination.Data = Data;
            destination.PluginData = PluginData;
            destination.Resolver = Resolver;
            destination.ImageName = ImageName;
            return destination;
        }

        internal bool IsTheSameAs(Destination destination)
        {
            // Compares the same eleven properties that Copy carries over, all ignoring case, and
            // stops at the first difference; the argument must not be null.
            Boolean copiesAreEqual = string.Compare(Label, destination.Label, true) == 0 &&
                                    string.Compare(Name, destination.Name, true) == 0 &&
                                    string.Compare(Type, destination.Type, true) == 0 &&
                                    string.Compare(DisplayType, destination.DisplayType, true) == 0 &&
                                    string.Compare(DestinationType, destination.DestinationType, true) == 0 &&
                                    string.Compare(Email, destination.Email, true) == 0 &&
                                    string.Compare(Resolver, destination.Resolver, true) == 0 &&
                                    string.Compare(DisplayName, destination.DisplayName, true) == 0 &&
                                    string.Compare(Data, destination.Data, true) == 0 && 
                                    string.Compare(PluginData, destination.PluginData, true) == 0 && 
                                    string.Compare(ImageName, destination.ImageName, true) == 0;

            return copiesAreEqual;
        }        
        #endregion        
    }
}
