// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The service refused to add one or more attachments to an item.</summary>
    public class CreateAttachmentException : Exception
    {
        internal CreateAttachmentException(IEnumerable<CreateAttachmentResponse> serviceResponses, string message)
            : base(message)
        {
            ServiceResponses = new List<CreateAttachmentResponse>(serviceResponses);
        }

        public IEnumerable<CreateAttachmentResponse> ServiceResponses { get; private set; }
    }
}
