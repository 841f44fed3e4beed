/*
 * Reads one prerequisite from an XML element and tests it against the machine. The test either
 * looks for an installed product or compares the hosting database's stored version. The
 * configuration variables are only used for the database test.
 */
using System.Collections.Generic;
using System.Xml;
using SourceCode.Install.Common.Helpers;
using Services = SourceCode.Install.Common.Helpers.Services;

namespace SourceCode.Install.Common.Classes
{
    public class Prerequisite
    {
        public string Name;
        private string _value;

        private PrerequisiteType _type;

        public Prerequisite(XmlNode prereqnode)
        {
            Name = prereqnode.Attributes["name"].Value;
            // Enum.Parse is case-sensitive, so a type attribute that is not an exact member name
            // throws here. A missing name or type attribute fails on .Value.
            _type = (PrerequisiteType)System.Enum.Parse(typeof(PrerequisiteType), prereqnode.Attributes["type"].Value);

            if (prereqnode.Attributes["value"] != null)
            {
                _value = prereqnode.Attributes["value"].Value;
            }
            else
            {
                // Without a value attribute, the name doubles as the text to match.
                _value = Name;
            }
        }

        public bool Met(Dictionary<string,string> configVars)
        {
            bool ret = false;
            // Any type other than the two handled leaves the result false.
            switch (_type)
            {
                case PrerequisiteType.Installed:
                    ret = InstallChecker.IsProductInstalledfromNamePart(_value);
                    break;
                case PrerequisiteType.DBVersion:
                    // configVars must contain this key, or the dictionary lookup throws before the
                    // query runs.
                    var query = DBQuery.RunQuery("SELECT Value FROM _Setting WHERE Name='VERSION'", configVars["[HOSTSERVERCONNECTIONSTRING]"], true);
                    // Exact, case-sensitive string comparison, so a version stored as "4.7" does
                    // not match a value of "4.70".
                    ret = query.FirstResult == _value;
                    break;
            }
            return ret;
        }
    }
}
