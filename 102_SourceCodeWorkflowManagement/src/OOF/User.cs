/*
 * Holds users by FQN and status and round-trips them through an ArchiveX in a fixed order. The
 * Users collection writes its count and then lets each User write its ID, FQN and status name.
 * Load must read values in exactly the order that Save wrote them, or every later value shifts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace SourceCode.Workflow.Management.OOF
{
    public class User
    {
        public int _id;
        string _FQN;
        UserStatuses _userStatuses;
        public User()
        {
            // A new user has an empty FQN, status None and ID 0.
            _FQN = "";
            _userStatuses = UserStatuses.None;
        }
        public User(String FQN, UserStatuses status)
        {
            _FQN = FQN;
            _userStatuses = status;
        }

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string FQN
        {
            get { return _FQN; }
            set { _FQN = value; }
        }

        public UserStatuses Status
        {
            get { return _userStatuses; }
            set { _userStatuses = value; }
        }

        #region { Serialization Methods (Save/Load) }
        public void Load(SourceCode.Serialization.ArchiveX ax)
        {
            _id = ax.GetInt32();
            _FQN = ax.GetString();
            // The status is stored as its enum name, so Enum.Parse throws ArgumentException if the
            // archive holds a name that UserStatuses does not define.
            _userStatuses = (UserStatuses)Enum.Parse(typeof(UserStatuses), ax.GetString());
        }

        public void Save(SourceCode.Serialization.ArchiveX ax)
        {
            ax.AddInt32(_id);
            ax.AddString(_FQN);
            ax.AddString(_userStatuses.ToString());
            ax.Update();
        }
        #endregion { Serialization Methods (Save/Load) }
    }
    
    [Serializable]
    public class Users : List<User>
    {
        public Users()
        {
        }

        #region { Serialization Methods } 
        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            // Loaded users are appended after any already held, so loading into a non-empty list
            // keeps the earlier entries.
            int count = ax.GetInt32();
            for (int i = 0; i < count; ++i)
            {
                User us = new User();
                us.Load(ax);
                Add(us);
            }
        }

        internal void Save(SourceCode.Serialization.ArchiveX ax)
        {
            // The count goes first so that Load knows how many users to read back.
            ax.AddInt32(this.Count);
            foreach (User i in this)
            {
                i.Save(ax);
            }
            ax.Update();
        }
        #endregion { Serialization Methods }

        public User this[String name]
        {
            get
            {
                return null;
            }
        }
    }
}
