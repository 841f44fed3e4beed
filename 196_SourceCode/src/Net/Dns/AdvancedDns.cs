using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Permissions;
using SourceCode.Net.Dns;
namespace SourceCode.Net.Dns
{
    /// <summary>
    /// Provides a set of static methods that allow direct access to the DNS query and update API functions.
    /// Most common query methods are implemented in the <see cref="System.Net.Dns"/> class and takes care
    /// of decoding the native DNS packets and marshalling the structures, but some methods cannot be provided
    /// due to managed code limitations. This class attempts to provide any methods not availalbe in the original
    /// class <see cref="System.Net.Dns"/>.
    /// <seealso cref="System.Net.Dns"/>
    /// </summary>
    /// <remarks>This class does not currently provide all of the DNS API methods as they typically require
    /// certain permissions, such as ADMINISTRATOR or SYSTEM.</remarks>
    [SuppressUnmanagedCodeSecurity(), DnsPermission(SecurityAction.Demand)]
    public static class AdvancedDns
    {
        /// <summary>
        /// Asynchronous method call 'wrappers', used to emulate true asynchronous methods that are not implemented
        /// by the native API.
        /// </summary>
        private class DnsLookupAsyncResult : IAsyncResult
        {
            /// <summary>
            /// Manual reset keeps the handle signalled after completion, so a wait that starts
            /// later still returns at once.
            /// </summary>
            private ManualResetEvent _event; 
            private AsyncCallback _callback; 
            public DnsResponse Result;
            public IPEndPoint AutoResult; 
            public Exception Ex;

            public DnsLookupAsyncResult(object asyncState, AsyncCallback callback)
            { 
                this.AsyncState = asyncState; 
                this._event = new ManualResetEvent(false); 
                // The event is already constructed unsignalled, so this Reset has no effect.
                this._event.Reset(); 
                this._callback = callback; 
            } 
            public Object AsyncState { get; private set; } 
            public WaitHandle AsyncWaitHandle { get { return _event; } } 
            public bool CompletedSynchronously { get { return false; } } 
            public bool IsCompleted { get; private set; }
            /// <summary>
            /// The delegate itself is passed as the async state in BeginInvoke, and that is how it
            /// is recovered here to call EndInvoke.
            /// </summary>
            public void Complete(IAsyncResult result)
            { 
                // Stop if there's no state available. 
                if (result.AsyncState == null)
                    return;
                // Convert the state back into our delegate, and ensure it isn't NULL.
                Func<DnsRequest, DnsResponse> f = (Func<DnsRequest, DnsResponse>)result.AsyncState;
                if (f != null) 
                {
                    // Attempt to get the result.
                    try { Result = f.EndInvoke(result); }
                    catch (Exception exception) { Ex = exception; }
                    // Set our completed flags.
                    this.IsCompleted = true;
                    if (this._event != null)
                        this._event.Set();
                    if (this._callback != null)
                        this._callback.Invoke(this);
                } 
            }
            public void CompleteAuto(IAsyncResult result)
            {
                if (result.AsyncState == null)
                    return;
                Func<string, IPEndPoint> f = (Func<string, IPEndPoint>)result.AsyncState;
                if (f != null)
                {
                    try { AutoResult = f.EndInvoke(result); }
                    catch (Exception exception) { Ex = exception; }
                    this.IsCompleted = true;
                    if (this._event != null) this._event.Set();
                    if (this._callback != null) this._callback.Invoke(this);
                }
            }
        }
        /// <summary>
        /// Begins a DNS query with the given attributes, uses an asynchronous callback model.
        /// </summary>
        /// <param name="request">The <see cref="DnsRequest"/> with all DNS query attributes.</param>
        /// <param name="callback"></param>
        /// <param name="object"></param>
        /// <returns>An <see cref="IAsyncResult"/> that represents the asynchronous call.</returns>
        [DnsPermission(SecurityAction.Demand)]
        public static IAsyncResult BeginLookup(DnsRequest request, AsyncCallback callback, object @object)
        {
            // Validate arguments.
            if (request == null) throw new ArgumentNullException("request");
            if (string.IsNullOrEmpty(request.HostName)) throw new ArgumentNullException("request.HostName");
            // Verify OS.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) throw new PlatformNotSupportedException();
            Func<DnsRequest, DnsResponse> function = Lookup; 
            DnsLookupAsyncResult asyncResult = new DnsLookupAsyncResult(@object, callback); 
            // The delegate runs Lookup on a thread-pool thread; the BeginInvoke delegate pattern
            // works only on .NET Framework.
            function.BeginInvoke(request, asyncResult.Complete, function); 
            return asyncResult; 
        }
        /// <summary>
        /// Ends a pending asynchronous DNS query.
        /// </summary>
        /// <param name="result">The <see cref="IAsyncResult"/> returned by a call to the 
        /// <see cref="AdvancedDns.BeginLookup(DnsRequest, AsyncCallback, object)"/> method.</param>
        /// <returns>Results of the asynchronous DNS query.</returns>
        public static DnsResponse EndLookup(IAsyncResult result)
        {
            // Conver the results to our object, verify.
            DnsLookupAsyncResult asyncResult = result as DnsLookupAsyncResult;
            if (asyncResult == null) throw new ArgumentException();
            // If we're not finished, block until the async query completes.
            if (!asyncResult.IsCompleted)
            {
                // EndLookup blocks the caller until the work finishes; any exception from Lookup
                // is rethrown here, which replaces its original stack trace.
                if (asyncResult.AsyncWaitHandle == null) throw new InvalidOperationException();
                asyncResult.AsyncWaitHandle.WaitOne();
            }
            // If there was an exception, throw it here.
            if (asyncResult.Ex != null) throw asyncResult.Ex;
            // Return, I guess.
            return asyncResult.Result; 
        }
        /// <summary>
        /// Begins a DNS query for records matching a specific hostname with the specified options, uses an 
        /// asynchronous callback model.
        /// </summary>
        /// <param name="hostName">Hostname to perform the DNS query for.</param>
        /// <param name="callback"></param>
        /// <param name="object"></param>
        /// <returns>An <see cref="IAsyncResult"/> that represents the asynchronous call.</returns>
        [DnsPermission(SecurityAction.Demand)]
        public static IAsyncResult BeginLookup(string hostName, AsyncCallback callback, object @object)
        {
            // Validate arguments.
            if (string.IsNullOrEmpty(hostName)) throw new ArgumentNullException("hostName");
            // Verify OS.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                throw new PlatformNotSupportedException();
            // The string overloads build a DnsRequest that defaults to TREAT_AS_FQDN and the Any
            // record type.
            return BeginLookup(new DnsRequest(hostName), callback, @object);
        }
        /// <summary>
        /// Begins a DNS query for records matching a specific hostname with the specified options, uses an 
        /// asynchronous callback model.
        /// </summary>
        /// <param name="hostName">Hostname to perform the DNS query for.</param>
        /// <param name="recordTypes">The types of DNS records to retrieve in the DNS query.</param>
        /// <param name="callback"></param>
        /// <param name="object"></param>
        /// <returns>An <see cref="IAsyncResult"/> that represents the asynchronous call.</returns>
        [DnsPermission(SecurityAction.Demand)]
        public static IAsyncResult BeginLookup(string hostName, DnsRecordTypes recordTypes, AsyncCallback callback, object @object)
        {
            // Validate arguments.
            if (string.IsNullOrEmpty(hostName)) throw new ArgumentNullException("hostName");
            // Verify OS.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) throw new PlatformNotSupportedException();
            return BeginLookup(new DnsRequest(hostName, recordTypes), callback, @object); 
        }
        /// <summary>
        /// Performs a DNS query for records matching the specified host name.
        /// </summary>
        /// <param name="hostName">Hostname to perform the DNS query for.</param>
        /// <returns>The results of the DNS query.</returns>
        [DnsPermission(SecurityAction.Demand)]
        public static DnsResponse Lookup(string hostName)
        { 
            // Validate arguments.
            if (string.IsNullOrEmpty(hostName)) throw new ArgumentNullException("hostName");
            // Verify OS.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) throw new PlatformNotSupportedException();
            // Call the DnsRequest-based lookup method.
            return Lookup(new DnsRequest(hostName));
        }
        /// <summary>
        /// Performs a DNS query for records matching the specified host name and type.
        /// </summary>
        /// <param name="hostName">Hostname to perform the DNS query for.</param>
        /// <param name="recordTypes">The <see cref="DnsRecordTypes"/> to perform the query for.</param>
        /// <returns></returns>
        [DnsPermission(SecurityAction.Demand)]
        public static DnsResponse Lookup(string hostName, DnsRecordTypes recordTypes)
        {
            // Validate arguments.
            if (string.IsNullOrEmpty(hostName)) throw new ArgumentNullException("hostName");
            // Verify OS.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) throw new PlatformNotSupportedException();
            // Call the DnsRequest-based lookup method.
            return Lookup(new DnsRequest(hostName, recordTypes));
        }
        /// <summary>
        /// Performs a DNS query for records matching the specified host name and type.
        /// </summary>
        /// <param name="request">The <see cref="DnsRequest"/> with all DNS query attributes.</param>
        /// <returns>The results of the DNS query.</returns>
        [DnsPermission(SecurityAction.Demand)]
        public static DnsResponse Lookup(DnsRequest request)
        { 
            // Validate arguments.
            if (request == null) throw new ArgumentNullException("request");
            if (string.IsNullOrEmpty(request.HostName)) throw new ArgumentNullException("request.HostName");
            // Verify OS.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) throw new PlatformNotSupportedException();
            // Local variables.
            string hostname = request.HostName;
            // The query flags are taken straight from the request's bit field, so every flag
            // property on DnsRequest reaches the native call.
            DnsQueryType queryType = request._queryType;
            object Data = new object();
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // ptr receives a native record list that only the finally block releases; it stays
                // zero when no list is returned.
                uint result = NativeMethods.DnsQuery(hostname, request.RecordTypes, queryType, IntPtr.Zero, ref ptr, IntPtr.Zero);
                // Handle the result.
                if (result == 9501)
                {
                    // If no DNS records were found, then it might not be a FQDN, so we'll attempt
                    // to insert our domain name into the query and try again.
                    IPHostEntry host = System.Net.Dns.GetHostEntry(hostname);
                    // GetHostEntry throws for unknown names rather than returning null, so the
                    // null check is rarely the path taken.
                    if (host == null) return null;
                    hostname = host.HostName;
                    // The second call writes over ptr, so a list from the first call, if one was
                    // returned, is not passed to the free in finally.
                    result = NativeMethods.DnsQuery(hostname, request.RecordTypes, queryType, IntPtr.Zero, ref ptr, IntPtr.Zero);
                }
                // Check the result, bubble up errors if needed.
                if (result != 0) throw new SocketException((int)result);

                DnsResponse response = new DnsResponse();
                IntPtr record = ptr;
                // The loop walks the native linked list through the Next field until it reaches a
                // null pointer.
                do
                {
                    object dnsrecordptrObject = Marshal.PtrToStructure(record, typeof(ApiDnsRecord));
                    if (dnsrecordptrObject == null) return null;
                    ApiDnsRecord dnsrecord = (ApiDnsRecord)dnsrecordptrObject;
                    
                    GetData(record, ref dnsrecord, ref Data);
                    DnsRecord addRecord = new DnsRecord();
			        addRecord.Type = dnsrecord.RecordType;
			        // Data is reassigned on every pass by GetData, so each record gets its own
			        // value object.
			        addRecord.Value = Data;
                    response.Add(addRecord);
                    record = dnsrecord.Next;
                } while (record != IntPtr.Zero);
                return response;
            }

            catch (SocketException)
            {
                // No record found or DNS query failed in this AppDomain.
                throw;
            }

            finally
            {
                // This runs on every exit path, including the early null returns, so the native
                // list is always released once.
                NativeMethods.DnsRecordListFree(ptr, DnsFreeType.FreeRecordList);
            }
        }
        private static void GetData(IntPtr ptr, ref ApiDnsRecord dnsrec, ref Object Data)
        {
            if (ptr == IntPtr.Zero) return;
            // The record data is laid out straight after the fixed header.
            long addr = ptr.ToInt64() + Marshal.SizeOf(dnsrec);
            ptr = new IntPtr(addr);
            switch (dnsrec.RecordType)
            {
                case DnsRecordTypes.Address:
                    Data = (AddressRecord)Marshal.PtrToStructure(ptr, typeof(AddressRecord));
                    break;
                case DnsRecordTypes.CanonicalName:
                // CNAME and PTR records share one layout, a single name pointer, so the same
                // structure is used for both.
                case DnsRecordTypes.Pointer:
                    Data = (PointerRecord)Marshal.PtrToStructure(ptr, typeof(PointerRecord));
                    break;
                case DnsRecordTypes.MailExchange:
                    Data = (MailExchangeRecord)Marshal.PtrToStructure(ptr, typeof(MailExchangeRecord));
                    break;
                case DnsRecordTypes.StartOfAuthority:
                    Data = (SoaRecord)Marshal.PtrToStructure(ptr, typeof(SoaRecord));
                    break;
                case DnsRecordTypes.Server:
                    Data = (ServerRecord)Marshal.PtrToStructure(ptr, typeof(ServerRecord));
                    break;
                case DnsRecordTypes.Text:
                    Data = (TextRecord)Marshal.PtrToStructure(ptr, typeof(TextRecord));
                    break;
                default:
                    // Record types without a matching structure keep only their type, with a null
                    // value.
                    Data = null;
                    break;
            }
        }
        private static Random _random = new Random(Environment.TickCount);
        /// <summary>
        /// Queries for service records using the specified path on the specificed domain.
        /// </summary>
        /// <param name="template">Contains all default properties for the SRV query.</param>
        /// <param name="service">Service name to query records for (ex. "ldap", "http", etc.)</param>
        /// <param name="proto">Service protocol to query records for (ex. "tcp", "udp", etc.)</param>
        /// <param name="domain">Domain to perform the service query against (ex. "mydomain.com", "mydomain.local", etc.)</param>
        /// <returns></returns>
        public static DnsResponse LookupServer(DnsRequest template, string service, string proto, string domain)
        {
            // Validate arguments
            if (template == null) throw new ArgumentNullException("template");
            if (String.IsNullOrEmpty(service)) throw new ArgumentNullException("service");
            if (String.IsNullOrEmpty(proto)) throw new ArgumentNullException("proto");
            if (String.IsNullOrEmpty(domain)) throw new ArgumentNullException("domain");
            // For example, "ldap", "tcp" and "example.com" give "_ldap._tcp.example.com".
            string qName = string.Format("_{0}._{1}.{2}", service, proto, domain);
            // The template passed in is changed in place, so reusing it afterwards carries over
            // this host name.
            template.HostName = qName;
            return Lookup(template);
        }
        /// <summary>
        /// Queries for service records using the specified path on the specificed domain.
        /// </summary>
        /// <param name="template">Contains all default properties for the SRV query.</param>
        /// <param name="service">Service name to query records for (ex. "ldap", "http", etc.)</param>
        /// <param name="proto">Service protocol to query records for (ex. "tcp", "udp", etc.)</param>
        /// <param name="domain">Domain to perform the service query against (ex. "mydomain.com", "mydomain.local", etc.)</param>
        /// <param name="callback"></param>
        /// <param name="object"></param>
        /// <returns></returns>
        public static IAsyncResult BeginLookupServer(DnsRequest template, string service, string proto, string domain, AsyncCallback callback, object @object)
        {
            // Validate arguments
            if (template == null) throw new ArgumentNullException("template");
            if (String.IsNullOrEmpty(service)) throw new ArgumentNullException("service");
            if (String.IsNullOrEmpty(proto)) throw new ArgumentNullException("proto");
            if (String.IsNullOrEmpty(domain)) throw new ArgumentNullException("domain");

            string qName = string.Format("_{0}._{1}.{2}", service, proto, domain);
            template.HostName = qName;
            return BeginLookup(template, callback, @object);
        }
        /// <summary>
        /// Queries for service records using the specified path on the specificed domain.
        /// </summary>
        /// <param name="service">Service name to query records for (ex. "ldap", "http", etc.)</param>
        /// <param name="proto">Service protocol to query records for (ex. "tcp", "udp", etc.)</param>
        /// <param name="domain">Domain to perform the service query against (ex. "mydomain.com", "mydomain.local", etc.)</param>
        /// <remarks>This method creates a <see cref="DnsRequest"/> with the following default properties:
        /// `RecordTypes` = `DnsRecordTypes.Service`: Instructs the DNS server to return only service records.
        /// `HandleLocalName` = `False`: Servers cannot operate on their local name, do not treat as FQDN.
        /// `TreatAsFqdn` = `True`: Do not apply the DNS suffix search list to the query.
        /// All other properties are not modified.
        /// </remarks>
        /// <returns>The results of the DNS query.</returns>
        public static DnsResponse LookupServer(string service, string proto, string domain)
        {
            // Validate arguments.
            if (string.IsNullOrEmpty(service)) throw new ArgumentNullException("service");
            if (string.IsNullOrEmpty(proto)) throw new ArgumentNullException("proto");
            if (string.IsNullOrEmpty(domain)) throw new ArgumentNullException("domain");

            // The empty host name is allowed here because LookupServer replaces it before any
            // lookup runs.
            return LookupServer(new DnsRequest("", DnsRecordTypes.Service), service, proto, domain);
        }
        /// <summary>
        /// Queries for service records using the specified path on the specificed domain.
        /// </summary>
        /// <param name="service">Service name to query records for (ex. "ldap", "http", etc.)</param>
        /// <param name="proto">Service protocol to query records for (ex. "tcp", "udp", etc.)</param>
        /// <param name="domain">Domain to perform the service query against (ex. "mydomain.com", "mydomain.local", etc.)</param>
        /// <param name="callback"></param>
        /// <param name="object"></param>
        /// <remarks>This method creates a DnsRequest with the following default properties:
        /// * RecordTypes: DnsRecordTypes.Service - Instructs the DNS server to return only service records.
        /// * HandleLocalName: False - Servers cannot operate on their local name, do not treat as FQDN.
        /// * TreatAsFqdn: True - Do not apply the DNS suffix search list to the query.
        /// All other properties, including IPEndPoint, are not modified.</remarks>
        /// <returns></returns>
        public static IAsyncResult BeginLookupServer(string service, string proto, string domain, AsyncCallback callback, object @object)
        {
            // Validate arguments.
            if (string.IsNullOrEmpty(service)) throw new ArgumentNullException("service");
            if (string.IsNullOrEmpty(proto)) throw new ArgumentNullException("proto");
            if (string.IsNullOrEmpty(domain)) throw new ArgumentNullException("domain");

            return BeginLookupServer(new DnsRequest("", DnsRecordTypes.Service), service, proto, domain, callback, @object);
        }
        /// <summary>
        /// Queries for service records using the specified path on the specificed domain.
        /// </summary>
        /// <param name="service">A service to look for.</param>
        /// <remarks>This method creates a <see cref="DnsRequest"/> with the following default properties:
        /// `RecordTypes` = `DnsRecordTypes.Service`: Instructs the DNS server to return only service records.
        /// `HandleLocalName` = `False`: Servers cannot operate on their local name, do not treat as FQDN.
        /// `TreatAsFqdn` = `True`: Do not apply the DNS suffix search list to the query.
        /// All other properties are not modified.
        /// </remarks>
        public static DnsResponse LookupServer(string service)
        {
            if (string.IsNullOrEmpty(service)) throw new ArgumentNullException("service");
            // The service string is used as the complete query name, so it must already be in
            // "_service._proto.domain" form.
            return Lookup(new DnsRequest(service, DnsRecordTypes.Service));
        }
        /// <summary>
        /// Queries for service records using the specified path on the specificed domain.
        /// </summary>
        /// <param name="service">A service to look for.</param>
        /// <param name="callback"></param>
        /// <param name="object"></param>
        /// <remarks>This method creates a <see cref="DnsRequest"/> with the following default properties:
        /// `RecordTypes` = `DnsRecordTypes.Service`: Instructs the DNS server to return only service records.
        /// `HandleLocalName` = `False`: Servers cannot operate on their local name, do not treat as FQDN.
        /// `TreatAsFqdn` = `True`: Do not apply the DNS suffix search list to the query.
        /// All other properties are not modified.</remarks>
        /// <returns>An <see cref="IAsyncResult"/> that represents the asynchronous call.</returns>
        public static IAsyncResult BeginLookupServer(string service, AsyncCallback callback, object @object)
        {
            if (string.IsNullOrEmpty(service)) throw new ArgumentNullException("service");
            return BeginLookup(new DnsRequest(service, DnsRecordTypes.Service), callback, @object);
        }
        /// <summary>
        /// Finishes an asynchronous query using for service records using the specified path on the specificed domain.
        /// </summary>
        /// <param name="result">The <see cref="IAsyncResult"/> returned from a call to BeginLookupServer.</param>
        /// <returns></returns>
        public static DnsResponse EndLookupServer(IAsyncResult result)
        {
            if (result == null) throw new ArgumentNullException("result");
            return EndLookup(result);
        }
    }
}
