/*
 * Holds K2 user objects in a Visual Basic Collection that code in this assembly fills through Add
 * and callers read by enumeration or index.
 */
using System;

using System.Collections;
using SourceCode.K2UMI;
using SQLUM;
using Microsoft.VisualBasic;

namespace SQLUM
{
	public class K2Users : IK2Users
	{
		Collection colUsers;


		public K2Users()
		{
			colUsers = new Microsoft.VisualBasic.Collection();
		}


        #region "IK2Users Members"

        public IEnumerator GetEnumerator()
        {
            return this.colUsers.GetEnumerator();
        }

        public IK2User get_Item(int Index)
        {
            // A Visual Basic Collection counts from 1, so Index 1 returns the first user added.
            return (IK2User) this.colUsers[Index];
        }
        #endregion
        #region Internal Stuff
        /// <summary>
        /// Being internal, only this assembly can add users; they keep the order they were added
        /// in.
        /// </summary>
        internal void Add(IK2User2 Item)
        {
            colUsers.Add(Item);
        }
        #endregion
    }
}
