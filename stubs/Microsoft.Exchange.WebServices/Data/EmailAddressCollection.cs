// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public class EmailAddressCollection : List<EmailAddress>
    {
    }
}
