/*
 * Serves API calls in-process, without a socket, when the client runs inside the host server.
 * LocalBaseAPIConnection collects a header and then packet data through OnSendBuffer. When the
 * packet reaches the size named in the header, it wraps both in a LocalConnectionRequest and hands
 * it to a dedicated worker thread. The caller blocks until the server's marshaling service has
 * answered, and the response is buffered in a memory stream that OnReceiveBuffer drains piece by
 * piece. OnOpen must run first to start the worker and get a session cookie; OnClose ends the
 * session and stops the worker with a null request.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;
using SourceCode.Hosting.Common;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Client.BaseAPI
{
    internal partial class LocalConnectionRequest
    {
        /// <summary>
        /// The marshaling service and session cookie the request is run against.
        /// </summary>
        private IServerMarshalingService m_Context;
        private string m_SessionCookie;

        /// <summary>
        /// These hold the request until Execute runs and the response afterwards.
        /// </summary>
        private byte[] m_HeaderData;
        private byte[] m_PacketData;

        internal LocalConnectionRequest(IServerMarshalingService context, string sessionCookie,
            byte[] headerData, byte[] packetData)
        {
            m_Context = context;
            m_SessionCookie = sessionCookie;
            m_HeaderData = headerData;
            m_PacketData = packetData;
        }

        internal byte[] HeaderData { get { return m_HeaderData; } }
        internal byte[] PacketData { get { return m_PacketData; } }

        /// <summary>
        /// Non-null after Execute caught a failure; header and packet then still hold the request.
        /// </summary>
        private Exception m_Exception;

        /// <summary>
        /// Set when the service failed; the worker thread must not throw.
        /// </summary>
        internal Exception Exception { get { return m_Exception; } }

        /// <summary>
        /// Hands the request to the server's marshaling service; the response replaces the
        /// request's header and packet.
        /// </summary>
        internal void Execute()
        {
            try
            {
                byte[] responseHeaderData;
                byte[] responsePacketData;
                m_Context.ProcessMessage(m_SessionCookie, m_HeaderData, m_PacketData, out responseHeaderData, out responsePacketData);
                m_HeaderData = responseHeaderData;
                // A null packet becomes an empty array, so the sender can write it to the receive
                // stream without a null check.
                m_PacketData = responsePacketData ?? new byte[0];
            }
            catch (Exception e)
            {
                // Stored instead of thrown so the worker thread keeps running; OnSendBuffer
                // rethrows it on the calling thread.
                m_Exception = e;
            }
        }
    }

    internal class LocalBaseAPIConnection : BaseAPIConnection
    {
        #region Fields

        /// <summary>
        /// OnSendBuffer's two states: expecting a header, or collecting packet data.
        /// </summary>
        private const int State_Header = 0;
        private const int State_Data = 1;

        /// <summary>
        /// True only while a send or receive holds the lock.
        /// </summary>
        private bool m_Busy = false;

        private System.IO.MemoryStream m_SendStream = null;
        private System.IO.MemoryStream m_ReceiveStream = null;

        /// <summary>
        /// The header parsed from m_HeaderBuffer, held boxed and cast back to DataHeader to read
        /// DataSize.
        /// </summary>
        private System.ValueType m_DataHeader = null;

        private byte[] m_HeaderBuffer = null;

        private int m_State = State_Header;

        /// <summary>
        /// Packet bytes collected so far for the current message.
        /// </summary>
        private int m_SendTotalDataReceived = 0;

        /// <summary>
        /// Read position within the pending response and its total length. A total of zero means no
        /// response is waiting.
        /// </summary>
        private int m_ReceiveDataProcessed = 0;
        private ulong m_ReceiveStreamTotalLength = 0L;

        /// <summary>
        /// m_WorkerHandle wakes the worker when work is queued, and m_WaitHandle tells the sender
        /// that a request has finished. The queue carries requests, with null as the stop signal.
        /// </summary>
        private Thread m_ExecutionThread = null;
        private EventWaitHandle m_WaitHandle = null;
        private EventWaitHandle m_WorkerHandle = null;
        private Queue<LocalConnectionRequest> m_WorkerQueue = null;

        #endregion

        #region Construction/Destruction

        internal LocalBaseAPIConnection(object baseAPI)
            : base(baseAPI)
        {
            bool blnFinalizeCalled = false;

            try
            {
                m_SendStream = new MemoryStream();
                m_ReceiveStream = new MemoryStream();
                m_State = 0;

                m_WorkerQueue = new Queue<LocalConnectionRequest>();

                blnFinalizeCalled = true;
            }
            finally
            {
                if (blnFinalizeCalled == false) { Dispose(true); }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called from Dispose, so disposing an open connection still runs Close.
        /// </summary>
        private void OnExit()
        {
            if (base.IsConnected) Close();
        }


        #endregion

        protected internal override int OnReceiveBuffer(ref byte[] recvBuff)
        {
            int dataLength;

            // Takes the same lock as OnSendBuffer, so a receive never sees a half-written
            // response.
            Monitor.Enter(this);

            try
            {
                m_Busy = true;

                if (m_ReceiveStreamTotalLength != 0L)
                {
                    //
                    // Copy data from the receive buffer
                    //
                    int receive = m_ReceiveStream.Read(recvBuff, 0, recvBuff.Length);
                    // Returns at most recvBuff.Length bytes. For example, a 100-byte response read
                    // with a 64-byte buffer gives 64 and then 36.
                    int currDataProcessed = m_ReceiveDataProcessed + receive;
                    m_ReceiveDataProcessed = currDataProcessed;

                    // Once every byte has been handed out, the stream and counters reset, so later
                    // calls return 0 until another response arrives.
                    if (currDataProcessed == (long)m_ReceiveStreamTotalLength)
                    {
                        m_ReceiveStream.Seek(0, SeekOrigin.Begin);
                        m_ReceiveDataProcessed = 0;
                        m_ReceiveStreamTotalLength = 0L;
                    }

                    dataLength = receive;
                    return dataLength;
                }

                // With no pending response it reports 0 bytes instead of blocking.
                dataLength = 0;
                return dataLength;
            }
            finally
            {
                m_Busy = false;
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Takes the header, then the packet. Once the packet is complete it is run on the worker
        /// thread against the server's marshaling service, and the response waits in the receive
        /// stream.
        /// </summary>
        protected internal override int OnSendBuffer(byte[] sendBuff, int buffSize)
        {
            Monitor.Enter(this);

            try
            {
                m_Busy = true;

                if (m_State == State_Header)
                {
                    // Each call in header state is taken whole as the header, so the header must
                    // arrive in a single buffer.
                    m_HeaderBuffer = new byte[buffSize];
                    Buffer.BlockCopy(sendBuff, 0, m_HeaderBuffer, 0, buffSize);
                    m_DataHeader = (ValueType)ReadDataHeader(m_HeaderBuffer);
                    // Clears the previous packet so its bytes don't carry into this message.
                    m_SendStream.SetLength(0);
                    m_SendTotalDataReceived = 0;
                    m_State = State_Data;
                }
                else
                {
                    m_SendStream.Write(sendBuff, 0, buffSize);
                    m_SendTotalDataReceived += buffSize;
                }

                // Also true right after the header when DataSize is 0, so a header with no packet
                // is dispatched at once.
                if (m_State == State_Data && m_SendTotalDataReceived == ((DataHeader)m_DataHeader).DataSize)
                {
                    m_State = State_Header;

                    // Needs HostServerContext.Current, which the broker checks is non-null before
                    // creating this class.
                    IServerMarshalingService context = (IServerMarshalingService)HostServerContext.Current.GetService(typeof(IServerMarshalingService));
                    LocalConnectionRequest request = new LocalConnectionRequest(context, SessionCookie, m_HeaderBuffer, m_SendStream.ToArray());
                    // Blocks until the worker has run the request, so the response is ready on the
                    // following lines.
                    EnqueueWork(request);
                    if (request.Exception != null)
                        throw request.Exception;

                    // Replaces any unread earlier response with this header followed by the
                    // packet, rewound for reading.
                    m_ReceiveStream.SetLength(0);
                    m_ReceiveStream.Write(request.HeaderData, 0, request.HeaderData.Length);
                    m_ReceiveStream.Write(request.PacketData, 0, request.PacketData.Length);
                    m_ReceiveStream.Seek(0, SeekOrigin.Begin);
                    m_ReceiveStreamTotalLength = (ulong)m_ReceiveStream.Length;
                    m_ReceiveDataProcessed = 0;
                }

                // Reports the whole buffer as accepted.
                return buffSize;
            }
            finally
            {
                m_Busy = false;
                Monitor.Exit(this);
            }
        }

        #region Overriden BaseObject members

        protected internal override BaseAPIConnection OnCreateConnection()
        {
            return new LocalBaseAPIConnection(null);
        }

        protected internal override OpenResult OnOpen(SCConnectionStringBuilder connectionStringBuilder)
        {
            OpenResult result = OpenResult.Unknown;

            IsConnected = true;
            // Every later send waits on this worker, and OnClose stops it again.
            StartExecutionWorker();

            result = OpenResult.Connected;

            //Get a session
            Uri uri = new Uri(GetSessionCookie());
            // Uses the second segment of the URI path, the first after the root "/", as the
            // session cookie.
            base.SessionCookie = uri.Segments[1];


            if (connectionStringBuilder.Authenticate)
            {
                // A false return leaves the result at Connected without the Authenticated flag.
                if (Authenticate(connectionStringBuilder.ToString()))
                {
                    result = result | OpenResult.Authenticated;
                }
            }
            return result;
        }

        protected internal override void OnClose()
        {
            //Close the session.
            if (this.SessionCookie != null)
            {
                // A session is ended only when a cookie was obtained in OnOpen; the worker is
                // stopped afterwards.
                this.EndSession(this.SessionCookie);
            }
			
            StopExecutioWorker();
        }


        #endregion


        #region private methods
        protected internal void StartExecutionWorker()
        {
            // Auto-reset events clear themselves after releasing one waiter, so each Set pairs one
            // queued request with one completion.
            m_WaitHandle = new AutoResetEvent(false);
            m_WorkerHandle = new AutoResetEvent(false);

            Thread worker = new Thread(new ThreadStart(this.ExecuteWorker));

            m_ExecutionThread = worker;
            m_ExecutionThread.Start();
        }


        /// <summary>
        /// Queues the null stop request, waits for the worker to acknowledge it and exit, then
        /// frees both events. It must follow StartExecutionWorker, which creates the thread and
        /// events.
        /// </summary>
        protected internal void StopExecutioWorker()
        {
            EnqueueWork(null);

            m_ExecutionThread.Join();

            if (m_WaitHandle != null) { m_WaitHandle.Dispose(); }
            if (m_WorkerHandle != null) { m_WorkerHandle.Dispose(); }
        }


        /// <summary>
        /// Writes a DataHeader with BinaryWriter in little-endian order: signature, version,
        /// message type as 16 bits, flags as 32 bits, then data size.
        /// </summary>
        private static byte[] ToByteArray(ValueType header)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(((DataHeader)header).HeaderSignature);
                writer.Write(((DataHeader)header).HeaderVersion);
                writer.Write((UInt16)(((DataHeader)header).MessageType));
                writer.Write((UInt32)(((DataHeader)header).MessageFlags));
                writer.Write(((DataHeader)header).DataSize);

                writer.Flush();

                return stream.ToArray();
            }
        }

		
        /// <summary>
        /// Checks the queue under its lock but runs the request outside it, so EnqueueWork isn't
        /// held up by a slow call. Without a signal it still wakes every 100 ms and checks again.
        /// </summary>
        private void ExecuteWorker()
        {
            bool running = true;
            while (running)
            {
                LocalConnectionRequest localRequest = null;

                lock (m_WorkerQueue)
                {
                    if (m_WorkerQueue.Count > 0)
                    {
                        localRequest = m_WorkerQueue.Dequeue();
                        if (localRequest == null)
                        {
                            // Acknowledges the stop request, so StopExecutioWorker's EnqueueWork
                            // returns and Join can proceed.
                            m_WaitHandle.Set();
                            break;
                        }
                    }
                }

                if (localRequest != null)
                {
                    try
                    {
                        localRequest.Execute();
                    }
                    finally
                    {
                        // Set in finally so the waiting sender resumes even if Execute threw.
                        m_WaitHandle.Set();
                    }
                }
                else
                {
                    // Wait for work to arrive
                    m_WorkerHandle.WaitOne(100);
                }
            }
        }


        /// <summary>
        /// Runs a request synchronously on the worker: it queues the request, wakes the worker and
        /// blocks until completion is signalled.
        /// </summary>
        private void EnqueueWork(LocalConnectionRequest request)
        {
            lock (m_WorkerQueue)
            {
                m_WorkerQueue.Enqueue(request);
            }

            m_WorkerHandle.Set();
            m_WaitHandle.WaitOne();
        }


        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // When disposing, it closes an open connection first; base disposal runs even if that
            // fails.
            if (disposing)
            {
                try
                {
                    OnExit();

                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }




        #endregion
    }
}
