/*
 * Keeps users in a Visual Basic Collection keyed by name, read back by position or by enumeration.
 */
using System;
using System.Collections;

namespace ADUM
{
    public partial class K2UserManager2
    {
        internal class K2Users : SourceCode.K2UMI.IK2Users
        {

            #region " Private member variables "

            private Microsoft.VisualBasic.Collection colUsers;

            #endregion

            #region " Public Methods "

            internal K2User Add(string Name, K2User Item)
            {
                try
                {
                    // A duplicate name makes the collection throw; the catch drops that error, so
                    // the item is not stored but is still returned to the caller.
                    colUsers.Add(Item, Name);
                }
                catch (Exception)
                {

                }
                return Item;
            }

            public SourceCode.K2UMI.IK2User get_Item(int Index)
            {
                // Collection positions start at 1, so the first user is Index 1 and Index 0
                // throws.
                return (SourceCode.K2UMI.IK2User)colUsers[Index];
            }

            public IEnumerator GetEnumerator()
            {
                return colUsers.GetEnumerator();
            }

            #endregion

            #region " New & Dispose "

            public K2Users()
            {
                colUsers = new Microsoft.VisualBasic.Collection();
            }

            #endregion

        }
    }
}
