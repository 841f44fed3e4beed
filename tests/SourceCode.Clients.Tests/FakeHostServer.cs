using System;
using System.Collections.Generic;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;

namespace SourceCode.Clients.Tests
{
    /// <summary>
    /// The test's own host server at the far end of a client's connection. It reads each call off
    /// the host wire format (16-byte header, then the call archive), hands the method name and
    /// arguments to a handler, and sends back its answer, or the exception it throws. The
    /// SmartObject and event bus tests share it.
    /// </summary>
    internal sealed class FakeHostServer : BaseAPIConnection
    {
        private const ushort GeneralComplete = 0x0100;
        private const ushort GeneralException = 0xFF00;

        private readonly Func<string, object[], object> _handler;
        private readonly Queue<byte[]> _replies = new Queue<byte[]>();
        private ushort? _messageType;

        public readonly List<Call> Calls = new List<Call>();

        public sealed class Call
        {
            public string Type;
            public string Method;
            public object[] Args;
            public ushort MessageType;
        }

        public FakeHostServer(Func<string, object[], object> handler, bool authenticated = true)
            : base(null)
        {
            _handler = handler;
            IsConnected = true;
            IsAuthenticated = authenticated;
        }

        public Call Last => Calls[Calls.Count - 1];

        /// <summary>
        /// A client API object whose calls all go to the handler.
        /// </summary>
        public static T Connect<T>(Func<string, object[], object> handler, out FakeHostServer server) where T : BaseAPI, new()
        {
            server = new FakeHostServer(handler);
            return new T { Connection = server };
        }

        /// <summary>
        /// Finishes an answer archive the way the server does and returns its bytes.
        /// </summary>
        public static byte[] Answer(Action<ArchiveX> write)
        {
            ArchiveX ax = new ArchiveX();
            write(ax);
            ax.Update();
            return ax.GetBytes();
        }

        protected override int OnSendBuffer(byte[] sendBuff, int buffSize)
        {
            // The header comes first and says which kind of call follows.
            if (_messageType == null)
            {
                _messageType = BitConverter.ToUInt16(sendBuff, 6);
                return buffSize;
            }

            byte[] data = new byte[buffSize];
            Buffer.BlockCopy(sendBuff, 0, data, 0, buffSize);
            ArchiveX request = new ArchiveX(data);
            Call call = new Call { Type = request.GetString(), Method = request.GetString(), MessageType = _messageType.Value };
            _messageType = null;
            call.Args = new object[request.GetInt32()];
            if (call.Args.Length > 0)
            {
                Type[] types = request.GetTypeArray();
                for (int i = 0; i < types.Length; i++)
                    call.Args[i] = request.GetTypeOf(types[i]);
            }
            Calls.Add(call);

            ArchiveX reply = new ArchiveX();
            ushort type = GeneralComplete;
            try
            {
                object result = _handler(call.Method, call.Args);
                reply.AddBool(result != null);
                if (result != null)
                    reply.AddObject(result);
            }
            catch (Exception e)
            {
                type = GeneralException;
                reply.AddObject(e);
            }
            reply.Update();

            byte[] header = new byte[16];
            BitConverter.GetBytes(0x44484353u).CopyTo(header, 0);
            BitConverter.GetBytes((ushort)1).CopyTo(header, 4);
            BitConverter.GetBytes(type).CopyTo(header, 6);
            BitConverter.GetBytes((uint)reply.Size).CopyTo(header, 12);
            _replies.Enqueue(header);
            _replies.Enqueue(reply.GetBytes());
            return buffSize;
        }

        protected override int OnReceiveBuffer(ref byte[] recvBuff)
        {
            byte[] next = _replies.Dequeue();
            Buffer.BlockCopy(next, 0, recvBuff, 0, next.Length);
            return next.Length;
        }

        protected override OpenResult OnOpen(SCConnectionStringBuilder connectionStringBuilder)
        {
            throw new NotSupportedException();
        }

        protected override void OnClose()
        {
        }

        protected override BaseAPIConnection OnCreateConnection()
        {
            throw new NotSupportedException();
        }
    }
}
