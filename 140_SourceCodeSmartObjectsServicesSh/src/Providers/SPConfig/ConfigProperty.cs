/*
 * Represents one filter rule: a property name, the scope it applies to, a value to test, an
 * include flag and a comparison operator. Two rules are equal only when all five members match.
 * Name, Value and the scope's enum name are compared ignoring case under the invariant culture,
 * and the flag and operator are compared exactly.
 */
using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig
{
    public class ConfigProperty : IEquatable<ConfigProperty>
    {
        //e.g. DefaultValue or Name
        public string Name { get; set; }

        //e.g. web, site, list, et cetera, i.e. current, parent, all, etc.
        public SharePointConfigObjectType SharePointConfigObjectType { get; set; }

        //e.g. whether the field is hidden or it's url is...whatever
        public string Value { get; set; }

        public bool Included { get; set; }

        //Equals, contains, does not contain, etc.
        public InclusionOperator ConfigOperator { get; set; }

        public bool Equals(ConfigProperty otherProperty)
        {
            // After this check, Name and Value are called as instances, so both must be non-null
            // on this rule. On the other rule a null simply fails the match.
            if (otherProperty == null)
                return false;
            else if (Name.Equals(otherProperty.Name, StringComparison.InvariantCultureIgnoreCase))
                if (SharePointConfigObjectType.ToString().Equals(otherProperty.SharePointConfigObjectType.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    if (Value.Equals(otherProperty.Value, StringComparison.InvariantCultureIgnoreCase))
                        if (Included.Equals(otherProperty.Included))
                            return ConfigOperator.Equals(otherProperty.ConfigOperator);
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // An argument that is not a ConfigProperty becomes null through the as cast, and the
            // typed overload turns that null into false.
            return Equals(obj as ConfigProperty);
        }

        public override int GetHashCode()
        {
            return
                Name.GetHashCode() ^
                SharePointConfigObjectType.GetHashCode() ^
                Value.GetHashCode() ^
                Included.GetHashCode() ^
                ConfigOperator.GetHashCode();

        }
    }
}
