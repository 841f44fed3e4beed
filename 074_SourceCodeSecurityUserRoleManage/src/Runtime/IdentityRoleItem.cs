/*
 * Holds one role entry tied to an identity: its fqn, item type, optional data string, id, owning
 * role id and a dynamic flag. All of these are plain properties with no checks.
 */
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.UserRoleManager.Runtime
{
    internal sealed class IdentityRoleItem :IRoleItem
    {
        int _id;
        int _roleId;
        RoleItemType _type;
        string _data;
        bool _dynamic;
        FQName _fqn;

        /// <summary>
        /// Id, RoleId and Dynamic start at 0, 0 and false. Data stays null unless the
        /// three-argument constructor or its setter supplies it.
        /// </summary>
        public IdentityRoleItem(FQName fqn, RoleItemType type)
        {
            _fqn = fqn;
            _type = type;
        }

        /// <summary>
        /// Runs the two-argument constructor first, then stores the data string.
        /// </summary>
        public IdentityRoleItem(FQName fqn, RoleItemType type, string data)
            : this(fqn, type)
        {
            _data = data;
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int RoleId
        {
            get
            {
                return _roleId;
            }
            set
            {
                _roleId = value;
            }
        }

        public RoleItemType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        
        public string Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        public FQName FullyQualifiedName
        {
            get
            {
                return _fqn;
            }
            set
            {
                _fqn = value;
            }
        }

        public bool Dynamic
        {
            get
            {
                return _dynamic;
            }
            set
            {
                _dynamic = value;
            }
        }


    }
}
