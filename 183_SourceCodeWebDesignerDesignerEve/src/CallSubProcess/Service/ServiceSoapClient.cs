/*
 * Lets callers run four remote SOAP queries through a WCF ClientBase and get their results through
 * events: a process list and a process field list, each in a plain and an on-demand form. It also
 * lets callers open and close the channel without blocking. Each public ...Async method creates
 * its three delegates on first use and packs its arguments into an object array for
 * ClientBase.InvokeAsync. The begin delegate unpacks that array into a request message and sends
 * it through the explicit interface Begin method to base.Channel. On completion, the end delegate
 * pulls the body's string result into a one-element array, and the completed callback turns the
 * InvokeAsync event args into the operation's own args and raises its public event. The nested
 * channel class carries out every Begin/End pair by passing the operation name to
 * ChannelBase.BeginInvoke/EndInvoke.
 */
namespace SourceCode.WebDesigner.Designer.Events.CallSubProcess.Service
{
    /// <summary>
    /// The class offers no blocking operation call of its own: every service result reaches callers
    /// only through one of the ...Completed events below.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ServiceSoapClient : System.ServiceModel.ClientBase<ServiceSoap>, ServiceSoap
    {
        
        /// <summary>
        /// Each operation has three delegate fields: begin, end and completed. They stay null until
        /// that operation's ...Async method first runs, and the same instances are then reused for
        /// every later call.
        /// </summary>
        private System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate onBegingetIPCProcessesDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate onEndgetIPCProcessesDelegate;
        
        private System.Threading.SendOrPostCallback ongetIPCProcessesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate onBegingetIPCProcessesOnDemandDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate onEndgetIPCProcessesOnDemandDelegate;
        
        private System.Threading.SendOrPostCallback ongetIPCProcessesOnDemandCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate onBegingetIPCProcessFieldsDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate onEndgetIPCProcessFieldsDelegate;
        
        private System.Threading.SendOrPostCallback ongetIPCProcessFieldsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate onBegingetIPCProcessFieldsOnDemandDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate onEndgetIPCProcessFieldsOnDemandDelegate;
        
        private System.Threading.SendOrPostCallback ongetIPCProcessFieldsOnDemandCompletedDelegate;
        
        /// <summary>
        /// Open and close follow the same three-delegate pattern as the service operations, but
        /// their begin and end delegates wrap ICommunicationObject calls instead of channel
        /// operations.
        /// </summary>
        private System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        /// <summary>
        /// Leaves the choice of endpoint entirely to the ClientBase default, which reads it from
        /// application configuration.
        /// </summary>
        public ServiceSoapClient()
        {
        }
        
        /// <summary>
        /// Picks a named endpoint element from configuration, for when more than one is defined for
        /// this contract.
        /// </summary>
        public ServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        /// <summary>
        /// Takes binding settings from the named configuration entry but replaces its address with
        /// the given string.
        /// </summary>
        public ServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public ServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        /// <summary>
        /// Needs no configuration at all: the caller supplies both binding and address in code.
        /// </summary>
        public ServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        /// <summary>
        /// Reaches the HTTP cookie store through the inner channel's IHttpCookieContainerManager
        /// property, which exists only when the binding allows cookie handling. Reading
        /// InnerChannel makes the base class create the channel if it has not done so yet.
        /// </summary>
        public System.Net.CookieContainer CookieContainer
        {
            get
            {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null))
                {
                    return httpCookieContainerManager.CookieContainer;
                }
                else
                {
                    // Without cookie support in the binding, reading gives null rather than an
                    // error, so callers must null-check before adding cookies.
                    return null;
                }
            }
            set
            {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null))
                {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else
                {
                    // Setting, unlike getting, fails loudly, because a cookie container handed to
                    // a binding that cannot use it would be silently ignored.
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains a" +
                            "n HttpCookieContainerBindingElement.");
                }
            }
        }
        
        /// <summary>
        /// Each event is raised by its completed callback after InvokeAsync finishes. If no handler
        /// is attached when the call completes, the outcome, including any error, is dropped.
        /// </summary>
        public event System.EventHandler<getIPCProcessesCompletedEventArgs> getIPCProcessesCompleted;
        
        public event System.EventHandler<getIPCProcessesOnDemandCompletedEventArgs> getIPCProcessesOnDemandCompleted;
        
        public event System.EventHandler<getIPCProcessFieldsCompletedEventArgs> getIPCProcessFieldsCompleted;
        
        public event System.EventHandler<getIPCProcessFieldsOnDemandCompletedEventArgs> getIPCProcessFieldsOnDemandCompleted;

        /// <summary>
        /// Open and close produce no data, so their handlers receive only Error, Cancelled and
        /// UserState.
        /// </summary>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;

        /// <summary>
        /// Passes the request message straight to base.Channel, which ClientBase obtains from the
        /// CreateChannel override below, so the call lands in ServiceSoapClientChannel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BegingetIPCProcesses(getIPCProcessesRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BegingetIPCProcesses(request, callback, asyncState);
        }
        
        /// <summary>
        /// Kept private so that getIPCProcessesAsync stays the public entry. It wraps the one
        /// connection string into a new request body before dispatch.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetIPCProcesses(string hostserverConnectionString, System.AsyncCallback callback, object asyncState)
        {
            getIPCProcessesRequest inValue = new getIPCProcessesRequest();
            inValue.Body = new getIPCProcessesRequestBody();
            inValue.Body.hostserverConnectionString = hostserverConnectionString;
            // The cast to ServiceSoap is needed because the Begin method taking a request message
            // is an explicit interface member and cannot be reached through this.
            return ((ServiceSoap)(this)).BegingetIPCProcesses(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getIPCProcessesResponse ServiceSoap.EndgetIPCProcesses(System.IAsyncResult result)
        {
            return base.Channel.EndgetIPCProcesses(result);
        }

        /// <summary>
        /// Returns only the body's string result. An exception from the channel End call propagates
        /// into InvokeAsync, which reports it through the event's Error instead of throwing to the
        /// caller.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetIPCProcesses(System.IAsyncResult result)
        {
            getIPCProcessesResponse retVal = ((ServiceSoap)(this)).EndgetIPCProcesses(result);
            return retVal.Body.getIPCProcessesResult;
        }

        /// <summary>
        /// Slot 0 of inValues must hold the connection string, because that is the order in which
        /// getIPCProcessesAsync builds the array.
        /// </summary>
        private System.IAsyncResult OnBegingetIPCProcesses(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string hostserverConnectionString = ((string)(inValues[0]));
            return this.BegingetIPCProcesses(hostserverConnectionString, callback, asyncState);
        }

        /// <summary>
        /// Wrapping the result in a one-element array makes Results[0] in the completed event args
        /// the returned string.
        /// </summary>
        private object[] OnEndgetIPCProcesses(System.IAsyncResult result)
        {
            string retVal = this.EndgetIPCProcesses(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// InvokeAsync posts this callback through the SynchronizationContext that was current when
        /// the call started, so a call begun on a UI thread raises its event back on that thread.
        /// The state argument is always the InvokeAsyncCompletedEventArgs built by InvokeAsync.
        /// </summary>
        private void OngetIPCProcessesCompleted(object state)
        {
            if ((this.getIPCProcessesCompleted != null))
            {
                System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getIPCProcessesCompleted(this, new getIPCProcessesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Sends null as user state, so a handler cannot tell this call's completion apart from
        /// another call of the same operation.
        /// </summary>
        public void getIPCProcessesAsync(string hostserverConnectionString)
        {
            this.getIPCProcessesAsync(hostserverConnectionString, null);
        }
        
        /// <summary>
        /// userState passes through InvokeAsync untouched and comes back as UserState on the
        /// completed event args.
        /// </summary>
        public void getIPCProcessesAsync(string hostserverConnectionString, object userState)
        {
            if ((this.onBegingetIPCProcessesDelegate == null))
            {
                this.onBegingetIPCProcessesDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate(this.OnBegingetIPCProcesses);
            }
            if ((this.onEndgetIPCProcessesDelegate == null))
            {
                this.onEndgetIPCProcessesDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate(this.OnEndgetIPCProcesses);
            }
            if ((this.ongetIPCProcessesCompletedDelegate == null))
            {
                this.ongetIPCProcessesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetIPCProcessesCompleted);
            }
            // The order of values in this array fixes the indices that OnBegingetIPCProcesses
            // reads back.
            base.InvokeAsync(this.onBegingetIPCProcessesDelegate, new object[] {
                        hostserverConnectionString}, this.onEndgetIPCProcessesDelegate, this.ongetIPCProcessesCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BegingetIPCProcessesOnDemand(getIPCProcessesOnDemandRequest request, System.AsyncCallback callback, object asyncState)
        {
            // Same pass-through as the other explicit Begin methods: the request message goes
            // unchanged to the channel built by CreateChannel.
            return base.Channel.BegingetIPCProcessesOnDemand(request, callback, asyncState);
        }
        
        /// <summary>
        /// Copies all four values into the request body, and the onDemand flag travels as a bool
        /// field next to the strings. For example, ("conn", true, "ctx", "user") becomes one body
        /// with those four members set.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetIPCProcessesOnDemand(string hostserverConnectionString, bool onDemand, string context, string username, System.AsyncCallback callback, object asyncState)
        {
            getIPCProcessesOnDemandRequest inValue = new getIPCProcessesOnDemandRequest();
            inValue.Body = new getIPCProcessesOnDemandRequestBody();
            inValue.Body.hostserverConnectionString = hostserverConnectionString;
            inValue.Body.onDemand = onDemand;
            inValue.Body.context = context;
            inValue.Body.username = username;
            return ((ServiceSoap)(this)).BegingetIPCProcessesOnDemand(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getIPCProcessesOnDemandResponse ServiceSoap.EndgetIPCProcessesOnDemand(System.IAsyncResult result)
        {
            // The typed response comes back from the channel's EndInvoke; any fault raised there
            // surfaces here first.
            return base.Channel.EndgetIPCProcessesOnDemand(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetIPCProcessesOnDemand(System.IAsyncResult result)
        {
            // Only the body's string result leaves this method; any other part of the response
            // message is discarded.
            getIPCProcessesOnDemandResponse retVal = ((ServiceSoap)(this)).EndgetIPCProcessesOnDemand(result);
            return retVal.Body.getIPCProcessesOnDemandResult;
        }

        /// <summary>
        /// The casts depend on the exact slot order set by getIPCProcessesOnDemandAsync: string,
        /// bool, string, string. Slot 1 holds a boxed bool, and unboxing it with a cast would throw
        /// if anything else were there.
        /// </summary>
        private System.IAsyncResult OnBegingetIPCProcessesOnDemand(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            string hostserverConnectionString = ((string)(inValues[0]));
            bool onDemand = ((bool)(inValues[1]));
            string context = ((string)(inValues[2]));
            string username = ((string)(inValues[3]));
            return this.BegingetIPCProcessesOnDemand(hostserverConnectionString, onDemand, context, username, callback, asyncState);
        }
        
        /// <summary>
        /// Same single-result packing as the other operations, so Results[0] is the string from the
        /// on-demand call.
        /// </summary>
        private object[] OnEndgetIPCProcessesOnDemand(System.IAsyncResult result)
        {
            string retVal = this.EndgetIPCProcessesOnDemand(result);
            return new object[] {
                    retVal};
        }

        private void OngetIPCProcessesOnDemandCompleted(object state)
        {
            // The null check keeps an unsubscribed event from throwing when the call completes.
            if ((this.getIPCProcessesOnDemandCompleted != null))
            {
                System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getIPCProcessesOnDemandCompleted(this, new getIPCProcessesOnDemandCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Convenience overload that starts the on-demand query with a null user state.
        /// </summary>
        public void getIPCProcessesOnDemandAsync(string hostserverConnectionString, bool onDemand, string context, string username)
        {
            this.getIPCProcessesOnDemandAsync(hostserverConnectionString, onDemand, context, username, null);
        }
        
        public void getIPCProcessesOnDemandAsync(string hostserverConnectionString, bool onDemand, string context, string username, object userState)
        {
            // The three delegates are bound to this instance's On... methods, so completions
            // always route back through this client object.
            if ((this.onBegingetIPCProcessesOnDemandDelegate == null))
            {
                this.onBegingetIPCProcessesOnDemandDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate(this.OnBegingetIPCProcessesOnDemand);
            }
            if ((this.onEndgetIPCProcessesOnDemandDelegate == null))
            {
                this.onEndgetIPCProcessesOnDemandDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate(this.OnEndgetIPCProcessesOnDemand);
            }
            if ((this.ongetIPCProcessesOnDemandCompletedDelegate == null))
            {
                this.ongetIPCProcessesOnDemandCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetIPCProcessesOnDemandCompleted);
            }
            // The bool onDemand is boxed into the object array here and unboxed in
            // OnBegingetIPCProcessesOnDemand.
            base.InvokeAsync(this.onBegingetIPCProcessesOnDemandDelegate, new object[] {
                        hostserverConnectionString,
                        onDemand,
                        context,
                        username}, this.onEndgetIPCProcessesOnDemandDelegate, this.ongetIPCProcessesOnDemandCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BegingetIPCProcessFields(getIPCProcessFieldsRequest request, System.AsyncCallback callback, object asyncState)
        {
            // Forwards the field-list request message unchanged to the channel.
            return base.Channel.BegingetIPCProcessFields(request, callback, asyncState);
        }
        
        /// <summary>
        /// Parameter order here is int first, then string, the reverse of the
        /// connection-string-first order used by the process-list calls. Callers and
        /// OnBegingetIPCProcessFields must keep this order.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetIPCProcessFields(int processSetId, string hostserverConnectionString, System.AsyncCallback callback, object asyncState)
        {
            getIPCProcessFieldsRequest inValue = new getIPCProcessFieldsRequest();
            inValue.Body = new getIPCProcessFieldsRequestBody();
            inValue.Body.processSetId = processSetId;
            inValue.Body.hostserverConnectionString = hostserverConnectionString;
            return ((ServiceSoap)(this)).BegingetIPCProcessFields(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getIPCProcessFieldsResponse ServiceSoap.EndgetIPCProcessFields(System.IAsyncResult result)
        {
            // Hands the async result back to the channel to collect the typed response.
            return base.Channel.EndgetIPCProcessFields(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetIPCProcessFields(System.IAsyncResult result)
        {
            // Extracts the string result from the response body for the end delegate.
            getIPCProcessFieldsResponse retVal = ((ServiceSoap)(this)).EndgetIPCProcessFields(result);
            return retVal.Body.getIPCProcessFieldsResult;
        }

        /// <summary>
        /// Slot 0 must hold a boxed int and slot 1 the connection string. Swapping them when
        /// building the array would throw InvalidCastException here.
        /// </summary>
        private System.IAsyncResult OnBegingetIPCProcessFields(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            int processSetId = ((int)(inValues[0]));
            string hostserverConnectionString = ((string)(inValues[1]));
            return this.BegingetIPCProcessFields(processSetId, hostserverConnectionString, callback, asyncState);
        }
        
        /// <summary>
        /// Packs the string result for InvokeAsync, which exposes it as Results on the completed
        /// args.
        /// </summary>
        private object[] OnEndgetIPCProcessFields(System.IAsyncResult result)
        {
            string retVal = this.EndgetIPCProcessFields(result);
            return new object[] {
                    retVal};
        }

        private void OngetIPCProcessFieldsCompleted(object state)
        {
            // Runs through the posted synchronization context and does nothing if no handler is
            // attached.
            if ((this.getIPCProcessFieldsCompleted != null))
            {
                System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getIPCProcessFieldsCompleted(this, new getIPCProcessFieldsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Starts the field query with a null user state.
        /// </summary>
        public void getIPCProcessFieldsAsync(int processSetId, string hostserverConnectionString)
        {
            this.getIPCProcessFieldsAsync(processSetId, hostserverConnectionString, null);
        }
        
        /// <summary>
        /// Lazily creates the delegate trio on first use, then reuses it for every later call.
        /// </summary>
        public void getIPCProcessFieldsAsync(int processSetId, string hostserverConnectionString, object userState)
        {
            if ((this.onBegingetIPCProcessFieldsDelegate == null))
            {
                this.onBegingetIPCProcessFieldsDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate(this.OnBegingetIPCProcessFields);
            }
            if ((this.onEndgetIPCProcessFieldsDelegate == null))
            {
                this.onEndgetIPCProcessFieldsDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate(this.OnEndgetIPCProcessFields);
            }
            if ((this.ongetIPCProcessFieldsCompletedDelegate == null))
            {
                this.ongetIPCProcessFieldsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetIPCProcessFieldsCompleted);
            }
            // processSetId is boxed into slot 0 and the connection string goes into slot 1,
            // matching OnBegingetIPCProcessFields.
            base.InvokeAsync(this.onBegingetIPCProcessFieldsDelegate, new object[] {
                        processSetId,
                        hostserverConnectionString}, this.onEndgetIPCProcessFieldsDelegate, this.ongetIPCProcessFieldsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ServiceSoap.BegingetIPCProcessFieldsOnDemand(getIPCProcessFieldsOnDemandRequest request, System.AsyncCallback callback, object asyncState)
        {
            // Forwards the on-demand field request message unchanged to the channel.
            return base.Channel.BegingetIPCProcessFieldsOnDemand(request, callback, asyncState);
        }
        
        /// <summary>
        /// Combines the field-query arguments with the onDemand flag. The body gets processSetId,
        /// the connection string and the bool in that order.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BegingetIPCProcessFieldsOnDemand(int processSetId, string hostserverConnectionString, bool onDemand, System.AsyncCallback callback, object asyncState)
        {
            getIPCProcessFieldsOnDemandRequest inValue = new getIPCProcessFieldsOnDemandRequest();
            inValue.Body = new getIPCProcessFieldsOnDemandRequestBody();
            inValue.Body.processSetId = processSetId;
            inValue.Body.hostserverConnectionString = hostserverConnectionString;
            inValue.Body.onDemand = onDemand;
            return ((ServiceSoap)(this)).BegingetIPCProcessFieldsOnDemand(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getIPCProcessFieldsOnDemandResponse ServiceSoap.EndgetIPCProcessFieldsOnDemand(System.IAsyncResult result)
        {
            // Returns the typed on-demand fields response from the channel.
            return base.Channel.EndgetIPCProcessFieldsOnDemand(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private string EndgetIPCProcessFieldsOnDemand(System.IAsyncResult result)
        {
            // Keeps only the body's string result for the completed event.
            getIPCProcessFieldsOnDemandResponse retVal = ((ServiceSoap)(this)).EndgetIPCProcessFieldsOnDemand(result);
            return retVal.Body.getIPCProcessFieldsOnDemandResult;
        }

        /// <summary>
        /// Reads three slots in the order built by getIPCProcessFieldsOnDemandAsync: int, string,
        /// bool. The int and bool slots need boxed values of exactly those types.
        /// </summary>
        private System.IAsyncResult OnBegingetIPCProcessFieldsOnDemand(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            int processSetId = ((int)(inValues[0]));
            string hostserverConnectionString = ((string)(inValues[1]));
            bool onDemand = ((bool)(inValues[2]));
            return this.BegingetIPCProcessFieldsOnDemand(processSetId, hostserverConnectionString, onDemand, callback, asyncState);
        }

        /// <summary>
        /// Single-element results array, so handlers read Results[0] as the string.
        /// </summary>
        private object[] OnEndgetIPCProcessFieldsOnDemand(System.IAsyncResult result)
        {
            string retVal = this.EndgetIPCProcessFieldsOnDemand(result);
            return new object[] {
                    retVal};
        }

        private void OngetIPCProcessFieldsOnDemandCompleted(object state)
        {
            // Raises the on-demand fields event only when a handler is attached; otherwise the
            // result is dropped.
            if ((this.getIPCProcessFieldsOnDemandCompleted != null))
            {
                System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.getIPCProcessFieldsOnDemandCompleted(this, new getIPCProcessFieldsOnDemandCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        /// <summary>
        /// Convenience overload that passes a null user state.
        /// </summary>
        public void getIPCProcessFieldsOnDemandAsync(int processSetId, string hostserverConnectionString, bool onDemand)
        {
            this.getIPCProcessFieldsOnDemandAsync(processSetId, hostserverConnectionString, onDemand, null);
        }
        
        /// <summary>
        /// Same lazy delegate setup as the other operations, with its own three dedicated fields.
        /// </summary>
        public void getIPCProcessFieldsOnDemandAsync(int processSetId, string hostserverConnectionString, bool onDemand, object userState)
        {
            if ((this.onBegingetIPCProcessFieldsOnDemandDelegate == null))
            {
                this.onBegingetIPCProcessFieldsOnDemandDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate(this.OnBegingetIPCProcessFieldsOnDemand);
            }
            if ((this.onEndgetIPCProcessFieldsOnDemandDelegate == null))
            {
                this.onEndgetIPCProcessFieldsOnDemandDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate(this.OnEndgetIPCProcessFieldsOnDemand);
            }
            if ((this.ongetIPCProcessFieldsOnDemandCompletedDelegate == null))
            {
                this.ongetIPCProcessFieldsOnDemandCompletedDelegate = new System.Threading.SendOrPostCallback(this.OngetIPCProcessFieldsOnDemandCompleted);
            }
            // The three values are boxed into the array in the slot order that
            // OnBegingetIPCProcessFieldsOnDemand unpacks.
            base.InvokeAsync(this.onBegingetIPCProcessFieldsOnDemandDelegate, new object[] {
                        processSetId,
                        hostserverConnectionString,
                        onDemand}, this.onEndgetIPCProcessFieldsOnDemandDelegate, this.ongetIPCProcessFieldsOnDemandCompletedDelegate, userState);
        }

        /// <summary>
        /// Ignores inValues, since OpenAsync passes null for them. It opens this client through
        /// ICommunicationObject so that the open runs asynchronously.
        /// </summary>
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        /// <summary>
        /// Returns null because opening yields no data, which is why OnOpenCompleted builds plain
        /// AsyncCompletedEventArgs with no results.
        /// </summary>
        private object[] OnEndOpen(System.IAsyncResult result)
        {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }

        /// <summary>
        /// Passes only Error, Cancelled and UserState on to the handler, so a failed open appears
        /// as a non-null Error.
        /// </summary>
        private void OnOpenCompleted(object state)
        {
            if ((this.OpenCompleted != null))
            {
                System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }

        public void OpenAsync()
        {
            this.OpenAsync(null);
        }

        /// <summary>
        /// Reuses the same InvokeAsync path as the service operations, so OpenCompleted is raised
        /// through the same synchronization context.
        /// </summary>
        public void OpenAsync(object userState)
        {
            if ((this.onBeginOpenDelegate == null))
            {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null))
            {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null))
            {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            // No argument array is passed because opening needs no inputs.
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }
        
        /// <summary>
        /// Starts an asynchronous close of this client object and also ignores inValues.
        /// </summary>
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        /// <summary>
        /// Completes the close and returns null, since closing produces no result either.
        /// </summary>
        private object[] OnEndClose(System.IAsyncResult result)
        {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state)
        {
            // Checks for a handler first, so a close completed with no subscriber is simply
            // dropped.
            if ((this.CloseCompleted != null))
            {
                System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync()
        {
            this.CloseAsync(null);
        }
        
        /// <summary>
        /// Mirrors OpenAsync, with its own delegate trio created on first use.
        /// </summary>
        public void CloseAsync(object userState)
        {
            if ((this.onBeginCloseDelegate == null))
            {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null))
            {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<ServiceSoap>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null))
            {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        /// <summary>
        /// ClientBase calls this to produce the object behind base.Channel, so every explicit
        /// interface method above ends up in ServiceSoapClientChannel.
        /// </summary>
        protected override ServiceSoap CreateChannel()
        {
            return new ServiceSoapClientChannel(this);
        }
        
        /// <summary>
        /// Implements the contract by name-based dispatch. Each Begin puts the single request
        /// message into a one-element args array for ChannelBase.BeginInvoke, and each End casts
        /// the object returned by EndInvoke to the response type.
        /// </summary>
        private class ServiceSoapClientChannel : ChannelBase<ServiceSoap>, ServiceSoap
        {
            public ServiceSoapClientChannel(System.ServiceModel.ClientBase<ServiceSoap> client) : 
                    base(client)
            {
            }
            
            public System.IAsyncResult BegingetIPCProcesses(getIPCProcessesRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                // The string names the contract operation to invoke, and the base class uses it to
                // find that operation's message description.
                System.IAsyncResult _result = base.BeginInvoke("getIPCProcesses", _args, callback, asyncState);
                return _result;
            }
            
            public getIPCProcessesResponse EndgetIPCProcesses(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                // Passes an empty args array because the operation returns no out or ref values.
                getIPCProcessesResponse _result = ((getIPCProcessesResponse)(base.EndInvoke("getIPCProcesses", _args, result)));
                return _result;
            }

            public System.IAsyncResult BegingetIPCProcessesOnDemand(getIPCProcessesOnDemandRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                // The request is the only argument, so the args array has exactly one slot.
                System.IAsyncResult _result = base.BeginInvoke("getIPCProcessesOnDemand", _args, callback, asyncState);
                return _result;
            }
            
            public getIPCProcessesOnDemandResponse EndgetIPCProcessesOnDemand(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                // The operation name must match the one used in BegingetIPCProcessesOnDemand so
                // that EndInvoke completes the same operation.
                getIPCProcessesOnDemandResponse _result = ((getIPCProcessesOnDemandResponse)(base.EndInvoke("getIPCProcessesOnDemand", _args, result)));
                return _result;
            }

            public System.IAsyncResult BegingetIPCProcessFields(getIPCProcessFieldsRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                // Dispatches the field-list request message by its operation name.
                System.IAsyncResult _result = base.BeginInvoke("getIPCProcessFields", _args, callback, asyncState);
                return _result;
            }
            
            public getIPCProcessFieldsResponse EndgetIPCProcessFields(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                // Casts the completed result to the field response type the outer End method
                // expects.
                getIPCProcessFieldsResponse _result = ((getIPCProcessFieldsResponse)(base.EndInvoke("getIPCProcessFields", _args, result)));
                return _result;
            }

            public System.IAsyncResult BegingetIPCProcessFieldsOnDemand(getIPCProcessFieldsOnDemandRequest request, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = request;
                // The on-demand field request goes out as the only argument of its operation.
                System.IAsyncResult _result = base.BeginInvoke("getIPCProcessFieldsOnDemand", _args, callback, asyncState);
                return _result;
            }
            
            public getIPCProcessFieldsOnDemandResponse EndgetIPCProcessFieldsOnDemand(System.IAsyncResult result)
            {
                object[] _args = new object[0];
                // Completes the on-demand field call and returns the typed response to the
                // explicit End method of the outer client.
                getIPCProcessFieldsOnDemandResponse _result = ((getIPCProcessFieldsOnDemandResponse)(base.EndInvoke("getIPCProcessFieldsOnDemand", _args, result)));
                return _result;
            }
        }
    }
}
