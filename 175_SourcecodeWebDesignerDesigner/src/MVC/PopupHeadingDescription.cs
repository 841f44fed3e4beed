/*
 * Holds the parts of a popup heading: an image name, a prefix, a postfix and a list of parameter
 * strings. It is built either from plain values or from an XML element.
 */
using System.Xml.Linq;
using System.Collections.Generic;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public class PopupHeadingDescription
    {
        /// <summary>
        /// The parameter list starts empty with this constructor.
        /// </summary>
        public PopupHeadingDescription(string imageName, string prefix, string postFix)
            : base()
        {
            _parameters = new List<string>();
            _imageName = imageName;
            _prefix = prefix;
            _postfix = postFix;
        }

        /// <summary>
        /// Reads the Prefix, Postfix and ImageName children, so a missing one causes a
        /// NullReferenceException. Each Parameter child is added in document order, and if there
        /// are none the list stays empty.
        /// </summary>
        public PopupHeadingDescription(XElement element)
            : base()
        {
            _parameters = new List<string>();
            _prefix = element.Element("Prefix").Value;
            _postfix = element.Element("Postfix").Value;
            foreach (XElement par in element.Elements("Parameter"))
            {
                _parameters.Add(par.Value);
            }
            _imageName = element.Element("ImageName").Value;
        }

        private string _imageName;
        private string _prefix;
        private List<string> _parameters;
        private string _postfix;

        public string Prefix
        {
            get
            {
                return _prefix;
            }
        }

        public string Postfix
        {
            get
            {
                return _postfix;
            }
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that adds to it changes this object.
        /// </summary>
        public List<string> Parameters
        {
            get
            {
                return _parameters;
            }
        }

        public string ImageName
        {
            get
            {
                return _imageName;
            }
        }
    }
}
