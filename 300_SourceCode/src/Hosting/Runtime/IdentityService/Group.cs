/*
 * Represents a group identity whose Name property is kept in step with its fully qualified name.
 * Both constructors seed empty Name, Description and Email properties. GroupID and GroupName
 * rewrite the name and copy its full form into Name, and the explicit IGroup.Properties passes
 * through to the shared dictionary.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Runtime.IdentityService
{
    internal class Group : Identity, IGroup
    {
        internal Group(FQName fqn)
            : base(fqn, IdentityType.Group)
        {
            Properties["Name"] = "";
            Properties["Description"] = "";
            Properties["Email"] = "";
        }

        /// <summary>
        /// Used by OnCreateInstance; it sets only the three default properties.
        /// </summary>
        protected Group()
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
                // Unlike GroupName, this builds a whole new FQName from the value.
                FullyQualifiedName = new FQName(value);
                Properties["Name"] = FullyQualifiedName.FullName;
            }
        }

        public string GroupName
        {
            get { return FullyQualifiedName.FullName; }
            // Only the Name part of the current FQName changes; the Name property follows it, as
            // in GroupID.
            set
            {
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
            get { return Properties; }
            set { Properties = value; }
        }
    }
}
