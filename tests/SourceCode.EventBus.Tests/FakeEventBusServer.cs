using System;
using System.Collections.Generic;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;

namespace SourceCode.EventBus.Tests
{
    /// <summary>
    /// The test's own event bus server at the far end of a client's connection. It reads each call
    /// off the host wire format (16-byte header, then the call archive), records it, hands the
    /// method name and arguments to a handler, and sends back its answer, or the exception it throws.
    /// </summary>
    internal sealed class FakeEventBusServer : BaseAPIConnection
    {
        private const ushort GeneralComplete = 0x0100;
        private const ushort GeneralException = 0xFF00;

        private readonly Func<string, object[], object> _handler;
        private readonly Queue<byte[]> _replies = new Queue<byte[]>();
        private ushort? _messageType;

        public string TypeName;
        public string Method;
        public object[] Args;
        public ushort MessageType;

        private FakeEventBusServer(Func<string, object[], object> handler)
            : base(null)
        {
            _handler = handler;
            IsConnected = true;
        }

        /// <summary>
        /// A client API object whose calls all go to the handler.
        /// </summary>
        public static T Connect<T>(Func<string, object[], object> handler, out FakeEventBusServer server) where T : BaseAPI, new()
        {
            server = new FakeEventBusServer(handler);
            return new T { Connection = server };
        }

        protected override int OnSendBuffer(byte[] sendBuff, int buffSize)
        {
            // The header comes first and says which kind of call follows.
            if (_messageType == null)
            {
                _messageType = BitConverter.ToUInt16(sendBuff, 6);
                return buffSize;
            }
            MessageType = _messageType.Value;
            _messageType = null;

            byte[] data = new byte[buffSize];
            Buffer.BlockCopy(sendBuff, 0, data, 0, buffSize);
            ArchiveX call = new ArchiveX(data);
            TypeName = call.GetString();
            Method = call.GetString();
            int count = call.GetInt32();
            Args = new object[count];
            if (count > 0)
            {
                Type[] types = call.GetTypeArray();
                for (int i = 0; i < count; i++)
                    Args[i] = call.GetTypeOf(types[i]);
            }

            ArchiveX reply = new ArchiveX();
            ushort type = GeneralComplete;
            try
            {
                object result = _handler(Method, Args);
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
