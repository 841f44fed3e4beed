using System;
using System.Collections.Generic;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;

// The tests start host engines, which share their log file: they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Security.UserRoleManager.Tests
{
    /// <summary>
    /// A client's connection whose far end is the test: it reads each call off the host wire
    /// format (16-byte header, then the call archive), hands the type, method and arguments to a
    /// handler (the host's broker, or the test), and sends back its answer or the exception it
    /// throws.
    /// </summary>
    internal sealed class Wire : BaseAPIConnection
    {
        private const ushort GeneralComplete = 0x0100;
        private const ushort GeneralException = 0xFF00;

        private readonly Func<string, string, object[], object> _handler;
        private readonly Queue<byte[]> _replies = new Queue<byte[]>();
        private bool _headerRead;

        public Wire(Func<string, string, object[], object> handler)
            : base(null)
        {
            _handler = handler;
            IsConnected = true;
            IsAuthenticated = true;
        }

        protected override int OnSendBuffer(byte[] sendBuff, int buffSize)
        {
            if (!_headerRead)
            {
                _headerRead = true;
                return buffSize;
            }
            _headerRead = false;

            byte[] data = new byte[buffSize];
            Buffer.BlockCopy(sendBuff, 0, data, 0, buffSize);
            ArchiveX request = new ArchiveX(data);
            string type = request.GetString();
            string method = request.GetString();
            object[] args = new object[request.GetInt32()];
            if (args.Length > 0)
            {
                Type[] types = request.GetTypeArray();
                for (int i = 0; i < types.Length; i++)
                    args[i] = request.GetTypeOf(types[i]);
            }

            ArchiveX reply = new ArchiveX();
            ushort answer = GeneralComplete;
            try
            {
                object result = _handler(type, method, args);
                reply.AddBool(result != null);
                if (result != null)
                    reply.AddObject(result);
            }
            catch (Exception e)
            {
                answer = GeneralException;
                reply.AddObject(e);
            }
            reply.Update();

            byte[] header = new byte[16];
            BitConverter.GetBytes(0x44484353u).CopyTo(header, 0);
            BitConverter.GetBytes((ushort)1).CopyTo(header, 4);
            BitConverter.GetBytes(answer).CopyTo(header, 6);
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
