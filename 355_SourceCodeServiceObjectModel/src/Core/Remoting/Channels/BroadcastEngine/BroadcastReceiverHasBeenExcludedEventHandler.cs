/*
 * Callback signature for a broadcast receiver being excluded, with its receiver info.
 */
using System;

namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels.BroadcastEngine
{
	 public delegate void BroadcastReceiverHasBeenExcludedEventHandler(MarshalByRefObject marshalByRefObject, ReceiverInfo receiverInfo);
}
