// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// A server-side try/catch/finally around the actions queued inside StartTry, StartCatch and
    /// StartFinally: a server error inside the try runs the catch instead of failing the request,
    /// and the answer says whether one happened.
    /// </summary>
    public class ExceptionHandlingScope : IFromJson
    {
        private readonly ClientRuntimeContext _context;
        private ClientActionExceptionHandlingScope _action;

        public ExceptionHandlingScope(ClientRuntimeContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            _context = context;
        }

        public bool HasException { get; private set; }
        public string ErrorMessage { get; private set; }
        public int ServerErrorCode { get; private set; }
        public string ServerErrorTypeName { get; private set; }
        public string ServerErrorValue { get; private set; }
        public string ServerStackTrace { get; private set; }

        public IDisposable StartScope()
        {
            _action = new ClientActionExceptionHandlingScope(_context);
            _context.AddQuery(_action);
            _context.AddQueryIdAndResultObject(_action.Id, this);
            // Disposing the returned scope does nothing in this stub, whereas in SharePoint's
            // client library disposing it marks where the scope ends.
            return new Scope(() => { });
        }

        public IDisposable StartTry()
        {
            return _context.PushActions(_action.Try);
        }

        public IDisposable StartCatch()
        {
            return _context.PushActions(_action.Catch);
        }

        public IDisposable StartFinally()
        {
            return _context.PushActions(_action.Finally);
        }

        void IFromJson.FromJson(JToken json)
        {
            HasException = (bool?)json["HasException"] ?? false;
            ErrorMessage = (string)json["ErrorMessage"];
            ServerErrorCode = (int?)json["ServerErrorCode"] ?? 0;
            ServerErrorTypeName = (string)json["ServerErrorTypeName"];
            ServerErrorValue = (string)json["ServerErrorValue"];
            ServerStackTrace = (string)json["ServerStackTrace"];
        }

        internal class Scope : IDisposable
        {
            private readonly Action _end;

            internal Scope(Action end)
            {
                _end = end;
            }

            public void Dispose()
            {
                _end();
            }
        }
    }
}
