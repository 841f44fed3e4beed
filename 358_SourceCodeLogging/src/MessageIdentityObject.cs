using System;
using System.Security.Principal;


namespace SourceCode.Logging
{
    /// <summary>
    /// This class is used to accomodate the ID of the current user, and IP Address of the client PC
    /// </summary>
    [Serializable]
    public struct MessageIdentityObject
    {
        public string MessageUser;
        public string MessageUserIP;

        /// <summary>
        /// Both values are stored as given, with no check for null or format.
        /// </summary>
        public MessageIdentityObject(string messageUser, string messageUserIP)
        {
            MessageUser = messageUser;
            MessageUserIP = messageUserIP;

        }
    }
}
