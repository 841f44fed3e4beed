/*
 * Exception thrown by the forms client; besides the usual message and inner-exception overloads,
 * two overloads store extra error strings in the exception's Data dictionary so handlers can read
 * them by key.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;

namespace SourceCode.Forms.Client
{
    [Serializable]
    public class FormsClientException : Exception
    {
        /// <summary>
        /// Allocates and initializes an instance of the FormsClientException class.
        /// </summary>
        public FormsClientException(string reason, Exception inner) : base(reason, inner)
        {
            _innerException = inner;
        }

        /// <summary>
        /// Allocates and initializes an instance of the FormsClientException class.
        /// </summary>
        public FormsClientException(string reason)
            : base(reason)
        {
            
        }

        System.Exception _innerException = null;

        public FormsClientException(string reason, string error, string description)
            : base(reason)
        {
            // The error argument is stored under "Type" and the description argument under
            // "Source"; each key is added once per instance, so Data.Add never meets a duplicate
            // key here.
            Data.Add("Type", error);
            Data.Add("Source", description);
        }

        public FormsClientException(string reason, string error, string description, string detail)
            : base(reason)
        {
            Data.Add("Type", error);
            Data.Add("Source", description);
            Data.Add("Description", detail);
        }
    }
}
