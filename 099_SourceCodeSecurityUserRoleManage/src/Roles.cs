/*
 * A list of Role objects with lookup by position or by name, and enumeration in insertion order.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Security.UserRoleManager.Management
{
    public class Roles : System.Collections.IEnumerable
    {
        private List<Role> list = new List<Role>();

        public Role this[int index]
        {
            get { return list[index]; }
        }

        public Role this[string roleName]
        {
            get 
            {
                if(this.list != (List<Role>)null)
                {
                    foreach (Role role in this.list)
                    {
                        // Both names are lowercased and compared ignoring case under the invariant
                        // culture, so "Admin" matches "ADMIN". The first match in insertion order
                        // is returned, and a null roleName or role name throws
                        // NullReferenceException.
                        if (String.Compare(role.Name.ToLower(), roleName.ToLower(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return role;
                        }
                    }
                    // An unknown name throws KeyNotFoundException instead of returning null, which
                    // differs from RoleItemCollection's name indexer.
                    throw new System.Collections.Generic.KeyNotFoundException("");
                }
                throw new NullReferenceException("");
            }
        }

        public void Add(Role role)
        {
            this.list.Add(role);
        }

        public void Remove(Role role)
        {
            this.list.Remove(role);
        }

        public void RemoveAt(int index)
        {
            this.list.RemoveAt(index);
        }
        
        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        #endregion
    }
}
