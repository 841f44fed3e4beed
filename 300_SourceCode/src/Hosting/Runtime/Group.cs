/*
 * Represents a group identity whose Name property mirrors its fully qualified name. Both
 * constructors seed Name, Description and Email with empty strings, and the setters of GroupID and
 * GroupName rewrite Properties["Name"] after changing the name. OnCreateInstance gives the
 * Identity base a blank Group, and the explicit IGroup.Properties exposes the base property
 * dictionary.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Runtime
{
    internal class Group : Identity, IGroup
    {
        internal Group(FQName fqn) : base(fqn, IdentityType.Group)
        {
            Properties["Name"] = "";
            Properties["Description"] = "";
            Properties["Email"] = "";
        }

        protected Group()
            : base()
        {
            Properties["Name"] = "";
            Properties["Description"] = "";
            Properties["Email"] = "";
        }

        public string GroupID
        {
            get { return FullyQualifiedName.FQN; }
            set
            {
                // Replaces the whole qualified name, whereas GroupName only reassigns the Name of
                // the existing one.
                FullyQualifiedName = new FQName(value);
                
                Properties["Name"] = FullyQualifiedName.FullName;
            }
        }

        public string GroupName
        {
            get { return FullyQualifiedName.FullName; }
            set
            {
                // The value is parsed as an FQN, and only its FullName is kept, stored as the Name
                // of the current qualified name.
                FullyQualifiedName.Name = new FQName(value).FullName;

                Properties["Name"] = FullyQualifiedName.FullName;
            }
        }

        protected override Identity OnCreateInstance()
        {
            return new Group();
        }

        IDictionary<string, object> IGroup.Properties
        {
            get
            {
                return Properties;
            }
            set
            {
                Properties = value;
            }
        }
    }
}
