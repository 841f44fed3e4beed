// Stand-in for PowerShell's object wrapper: the object a command returned.
namespace System.Management.Automation
{
    public class PSObject
    {
        /// <summary>
        /// Accepts null here, whereas PowerShell's constructor throws ArgumentNullException for it.
        /// </summary>
        public PSObject(object obj)
        {
            BaseObject = obj;
        }

        public object BaseObject { get; }

        public PSMemberInfoCollection<PSPropertyInfo> Properties => new PSMemberInfoCollection<PSPropertyInfo>(BaseObject);

        public PSMemberInfoCollection<PSMemberInfo> Members => new PSMemberInfoCollection<PSMemberInfo>(BaseObject);

        public override string ToString()
        {
            return BaseObject.ToString();
        }
    }
}
