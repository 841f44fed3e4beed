// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The try, catch and finally actions of an ExceptionHandlingScope.</summary>
    internal class ClientActionExceptionHandlingScope : ClientAction
    {
        internal ClientActionExceptionHandlingScope(ClientRuntimeContext context)
            : base(context, null, null)
        {
        }

        internal List<ClientAction> Try { get; } = new List<ClientAction>();
        internal List<ClientAction> Catch { get; } = new List<ClientAction>();
        internal List<ClientAction> Finally { get; } = new List<ClientAction>();

        internal override XElement ToXml()
        {
            return new XElement(ClientRuntimeContext.Ns + "ExceptionHandlingScope", new XAttribute("Id", Id));
        }
    }
}
