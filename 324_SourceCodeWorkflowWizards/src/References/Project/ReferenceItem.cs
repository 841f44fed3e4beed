using System;
using System.Collections.Generic;
using SourceCode.ProjectSystem;
using System.ComponentModel;
using SourceCode.Workflow.Wizards.References.Project.Resources;

namespace SourceCode.Workflow.Wizards.References.Project
{
    /// <summary>
    /// An encapsulation for a project-system reference.
    /// </summary>
    public class ReferenceItem : INotifyPropertyChanged
    {
        private String _name;
        private String _version;
        private String _location;
        private RuntimeTypes _runtime;
        private Guid _referenceGuid;
        private bool? _copyLocal;
        private Dictionary<string, object> _additionalInfo;

        public ReferenceItem()
        {
            // Created up front so AdditionalInfo is never null unless replaced through the
            // internal setter.
            _additionalInfo = new Dictionary<string, object>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copy Local - Indicates whether or not we need to copy the local assembly.
        /// </summary>
        public bool? CopyLocal
        {
            get { return _copyLocal; }
            // Unlike the other properties, setting this raises no PropertyChanged.
            set { _copyLocal = value; }
        }

        /// <summary>
        /// Friendly name used by binding to indicate the name of the reference.
        /// </summary>
        public String Name
        {
            get { return _name; }
            set { _name = value; NotifyPropertyChanged("Name"); }
        }

        /// <summary>
        /// Reference Guid (Used for identifying COM References).
        /// </summary>
        public Guid ReferenceGuid
        {
            get { return _referenceGuid; }
            set { _referenceGuid = value; NotifyPropertyChanged("ReferenceGuid"); }
        }

        /// <summary>
        /// Reference Version (Used for identifying COM References)
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; NotifyPropertyChanged("Version"); }
        }

        /// <summary>
        /// Fully qualified path to the reference.
        /// </summary>
        public String Location
        {
            get { return _location; }
            set { _location = value; NotifyPropertyChanged("Location"); }
        }

        /// <summary>
        /// Reference Runtime type.
        /// </summary>
        public RuntimeTypes Runtime
        {
            get { return _runtime; }
            // This raises RuntimeDescription rather than Runtime, because bindings show the
            // description text. A binding to Runtime itself gets no notice.
            set { _runtime = value; NotifyPropertyChanged("RuntimeDescription"); }
        }

        /// <summary>
        /// Runtime Type description.
        /// </summary>
        public String RuntimeDescription
        {
            get
            {
                // Values other than Net and Com give an empty string, which Equals and Contains
                // then treat as matching anything.
                switch (_runtime)
                {
                    case RuntimeTypes.Net:
                        return Resources.Resources.lblNET.ToString();
                    case RuntimeTypes.Com:
                        return Resources.Resources.lblCOM.ToString();
                    default:
                        return String.Empty;
                }
            }
        }

        /// <summary>
        /// AdditionalInfo - Used to store backing objects; Reference-specific metadata and other context info pertaining to the 
        /// reference that may or may not be required. Up to the reference control to deal with its Additional data.
        /// </summary>
        public Dictionary<string, object> AdditionalInfo
        {
            get { return _additionalInfo; }
            // The internal setter lets this assembly replace the whole dictionary. Outside code
            // can only change its entries.
            internal set { _additionalInfo = value; }
        }

        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Each field is compared only when both sides have it, ignoring case under the invariant
        /// culture. A null or empty field on either side matches anything. Example: Name "A" with
        /// Version "1.0" equals Name "a" with no Version.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ReferenceItem)
            {
                ReferenceItem refItem = obj as ReferenceItem;
                bool name = true;
                if (!String.IsNullOrEmpty(this.Name) && !String.IsNullOrEmpty(refItem.Name))
                {
                    name = this.Name.Equals(refItem.Name, StringComparison.InvariantCultureIgnoreCase);
                }


                bool version = true;
                if (!string.IsNullOrEmpty(this.Version) && !string.IsNullOrEmpty(refItem.Version))
                {
                    version = Version.Equals(refItem.Version, StringComparison.InvariantCultureIgnoreCase);
                }

                bool runtime = true;
                if (!String.IsNullOrEmpty(this.RuntimeDescription) && !String.IsNullOrEmpty(refItem.RuntimeDescription))
                {
                    runtime = RuntimeDescription.Equals(refItem.RuntimeDescription, StringComparison.InvariantCultureIgnoreCase);
                }

                bool location = true;
                if (!String.IsNullOrEmpty(Location) && !String.IsNullOrEmpty(refItem.Location))
                {
                    location = Location.Equals(refItem.Location, StringComparison.InvariantCultureIgnoreCase);
                }

                if (
                    name &&
                    version &&
                    runtime &&
                    location)
                    return true;

                return false;
            }
            // Any argument that is not a ReferenceItem, including null, falls back to reference
            // equality.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The hash is per instance, so hashed lookups match by instance, not by the field-wise
            // Equals above.
            return base.GetHashCode();
        }
    }
}
