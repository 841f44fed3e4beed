/*
 * Callback signature taking the dispatcher, the remoting message and the result collector once a
 * broadcast call finishes.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Runtime.Remoting.Messaging;

namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels.BroadcastEngine
{
	public delegate void BroadcastCallFinishedHandler(Dispatcher dispatcher, IMessage message, ResultCollector resultCollector);
}
