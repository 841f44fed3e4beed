/*
 * Gives an organizational unit a name-keyed property bag seeded with its Name and Description, and
 * collects units in a Visual Basic Collection read by one-based position or by enumeration.
 */
using System;
using Microsoft.VisualBasic;
using System.Collections;
using System.Collections.Generic;

namespace ADUM
{
    public partial class K2UserManager2
    {
        public partial class OrganizationalUnit
        {
            #region Properties
            public IDictionary<string, object> Properties
            {
                get { return this.mProperties; }
                // Any assigned map must be a Dictionary<string, object> or the cast throws
                // InvalidCastException; null passes and clears the bag.
                set { this.mProperties = (Dictionary<string, object>)value; }
            }
            #endregion

            #region Private Functions
            private void InitializeProperties()
            {
                if (mProperties == null)
                    this.mProperties = new Dictionary<string, object>();

                // Dictionary.Add rejects existing keys, so a second call on an already filled bag
                // throws ArgumentException.
                this.mProperties.Add("Name", Name);
                this.mProperties.Add("Description", Description);
            }
            #endregion
        }
        public class OrganizationalUnits : IEnumerable
        {
            private Collection OUCollection;

            public OrganizationalUnits()
            {
                OUCollection = new Collection();
            }
            internal void Add(OrganizationalUnit o)
            {
                // Units are stored without a key, so the same unit may appear twice.
                OUCollection.Add(o);
            }
            public OrganizationalUnit this[int Index]
            {
                get { return (OrganizationalUnit)OUCollection[Index]; }
            } 

            public IEnumerator GetEnumerator()
            {
                return OUCollection.GetEnumerator();
            }

        }
    }
}
