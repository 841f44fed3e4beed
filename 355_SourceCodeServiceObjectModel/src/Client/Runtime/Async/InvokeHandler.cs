/*
 * Runs a service item's invoke method on a thread-pool thread through a delegate, then collects
 * its object array result. BeginInvoke starts the call, and EndInvoke must be given the
 * IAsyncResult from that same start, usually inside the callback.
 */
using System;
using SourceCode.ServiceObjectModel.Core.Remoting.Interfaces;
using System.Runtime.Remoting.Messaging;

namespace SourceCode.ServiceObjectModel.Client.Runtime.Async
{
    /// <summary>
    /// Summary description for InvokeHandler.
    /// </summary>
    public class InvokeHandler
    {
        public delegate object[] ServiceObjectModelInvokeDelegate(object Class, string Method,
            SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation ConnectionInformation, object[] Parameters);

        /// <summary>
        /// The connection information is fetched here on the caller's thread, before the
        /// asynchronous call starts. The callback receives a null AsyncState.
        /// </summary>
        public static void BeginInvoke(IServiceItem Service, string Method, object[] Parameters, AsyncCallback CallBackFunc)
        {
            ServiceObjectModelInvokeDelegate svcObjMdlInvkDele = new ServiceObjectModelInvokeDelegate(Service.ServiceObjectModelAsyncInvoke);

            svcObjMdlInvkDele.BeginInvoke(Service, Method, Service.GetCommunicationInformation(),
                Parameters, CallBackFunc, null);
        }

        public static object[] EndInvoke(IAsyncResult asyncResult)
        {
            AsyncResult asyncResultInstance = (AsyncResult)asyncResult;

            // The cast works only when the result came from BeginInvoke above. EndInvoke blocks
            // until the call finishes and rethrows any exception it threw.
            ServiceObjectModelInvokeDelegate svcObjInvkDelegt = (ServiceObjectModelInvokeDelegate)asyncResultInstance.AsyncDelegate;

            return svcObjInvkDelegt.EndInvoke(asyncResultInstance);
        }
    }
}
