/*
 * Observable list of ReferenceItem objects with two lookup rules and a virtual PopulateList that
 * derived collections can override to refill it. The base version of PopulateList only empties the
 * list.
 */
using System.Collections.ObjectModel;
using System;
using SourceCode.Workflow.Wizards.References.Project;

namespace SourceCode.Workflow.Wizards.References.Project
{
    /// <summary>
    /// Encapsulation of our References.
    /// </summary>
    public class ReferenceItemCollection : ObservableCollection<ReferenceItem>
    {
        public ReferenceItemCollection()
        {
            this.Clear();
            TypesLoaded = false;
        }

        /// <summary>
        /// Flag readable and settable only by this class and derived classes; the constructor
        /// starts it as false.
        /// </summary>
        private bool _typesLoaded;
        protected bool TypesLoaded
        {
            get { return _typesLoaded; }
            set { _typesLoaded = value; }
        }

        /// <summary>
        /// Compares name, version, runtime description and location, ignoring case, but a field
        /// counts as matching whenever either side is null or empty. versionIndependent skips the
        /// version check and pathIndependent skips the location check, while name and runtime
        /// always apply. For example, a stored Name "System" with Version "2.0" is found for a
        /// query "system" with Version "4.0" only when versionIndependent is true. Returns true at
        /// the first matching item.
        /// </summary>
        public bool Contains(ReferenceItem referenceItem, bool versionIndependent, bool pathIndependent)
        {
            foreach (ReferenceItem refItem in this)
            {
                bool name = true;
                if (!String.IsNullOrEmpty(refItem.Name) && !String.IsNullOrEmpty(referenceItem.Name))
                {
                    name = refItem.Name.Equals(referenceItem.Name, StringComparison.InvariantCultureIgnoreCase);
                }

                bool version = true;
                if (!String.IsNullOrEmpty(refItem.Version) && !String.IsNullOrEmpty(referenceItem.Version))
                {
                    version = refItem.Version.Equals(referenceItem.Version, StringComparison.InvariantCultureIgnoreCase);
                }

                bool runtime = true;
                if (!String.IsNullOrEmpty(refItem.RuntimeDescription) && !String.IsNullOrEmpty(referenceItem.RuntimeDescription))
                {
                    runtime = refItem.RuntimeDescription.Equals(referenceItem.RuntimeDescription, StringComparison.InvariantCultureIgnoreCase);
                }

                bool location = true;
                if (!String.IsNullOrEmpty(refItem.Location) && !String.IsNullOrEmpty(referenceItem.Location))
                {
                    location = refItem.Location.Equals(referenceItem.Location, StringComparison.InvariantCultureIgnoreCase);
                }

                if (
                    (
                        name &&
                        (versionIndependent || version)
                    )
                    &&
                    runtime
                    &&
                    (location || pathIndependent)
                    )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the List contains the given ReferenceItem.
        /// </summary>
        /// <param name="referenceItem">Reference Item that is the subject of the query.</param>
        /// <returns>boolean result.</returns>
        public bool Contains(ReferenceItem referenceItem)
        {
            // Uses ReferenceItem.Equals, so every field check applies with no version or path
            // exemption; the loop stops at the first match.
            bool retVal = false;
            foreach (ReferenceItem refItem in this)
            {
                if (refItem.Equals(referenceItem))
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Clear the list and populate it.
        /// </summary>
        public virtual void PopulateList()
        {
            this.Clear();
        }
    }
}
